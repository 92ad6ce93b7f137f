using System.IO;
using System.Linq;
using Galvarex.Tests.Start;
using GameServer;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Tutorial
{
	[Collection("Engine")]
	public class TutorialTest
	{
		const string Mes = "Adv/Mes/m_SafeArea/Window_Message/Panel/Content_Message/";

		/// <summary>The line the Adv scene's message window shows (its wrapping dropped), once it shows the whole line.</summary>
		static string Line(GameRun run, string expected)
		{
			string text = null;
			for (int i = 0; i < 3000 && text != expected; i++) { run.Frames(1); text = Program.Find(Mes + "Text_Message_Mask/Text_Message") == null ? null : run.Text(Mes + "Text_Message_Mask/Text_Message").Replace("\n", ""); }
			return text;
		}

		/// <summary>はじめる on a new account, to the first battle's guide (tutorial_0101).</summary>
		static void ToTheGuide(GameRun run)
		{
			run.Click(GameRun.StartButton);
			run.Click(GameRun.Terms + "Btn_Agreement/button_agreement");
			run.Click(GameRun.Terms + "Btn/button_ok");
			run.Type(GameRun.NameWindow + "Object/Window_HeroName/Input_Field", "Rena");
			run.Click(GameRun.NameWindow + "Object/Window_HeroName/button_OK");
			run.Click(GameRun.NameWindow + "Window_NameInput_Complete/window/Btn/button_ok");
			run.Click("GameManager/Dialog/Dialog/window/Btn/button_cancel");   // はじめる
		}

		/// <summary>
		/// はじめる on a new account (CTitle's tutorial dialog, second button): tutorial_start registered, the first battle's
		/// fixed party lent (CTutorial.FixedBattleStart: /api/quest/fixed), its quest started and its story played from the
		/// app's tutorial pack (CPlayCallAdv.BattleStart); the story's end registers its step (CAdv) and the battle's guide
		/// (CBattleTutorial) shows its first line. Started again on the same data root and account, the title resumes the
		/// unfinished tutorial battle from its continue data, at the guide's first step.
		/// </summary>
		[Fact]
		public void StartButtonPlaysTheStoryThenTheBattleGuideAndAStartAgainResumesIt()
		{
			var server = new StandInServer();
			string root = GameRun.NewRoot();
			using (var run = new GameRun(root, server))
			{
				Assert.Equal(TutorialPack.Pack(), File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "tutorial.bytes")));
				ToTheGuide(run);
				Assert.Equal(TutorialPack.FirstLine("battle01_before"), Line(run, TutorialPack.FirstLine("battle01_before")));
				Account a = server.Accounts.Last();
				Assert.Equal(new[] { "tutorial_start" }, a.Tutorials.ToArray());
				run.Frames(100);
				run.Click(Mes + "MojiSendBtn");
				run.Until("Battle");
				Assert.Equal(TutorialPack.FirstLine("tutorial_0101"), Line(run, TutorialPack.FirstLine("tutorial_0101")));
				Assert.Equal(new[] { "tutorial_start", "tutorial_battle01_adv_before" }, a.Tutorials.OrderBy(t => t.Length).ToArray());
			}
			using (var again = new GameRun(root, server))
			{
				again.Click(GameRun.StartButton);
				again.Until("Battle");
				Assert.Equal(TutorialPack.FirstLine("tutorial_0101"), Line(again, TutorialPack.FirstLine("tutorial_0101")));
			}
		}

		/// <summary>
		/// The guide's skill window steps (CBattleTutorial): the panel's tap opens the skill choice (CBtlUiSkillChoice, made in
		/// the panel button's Update), whose Start lays out the icons the guide reads on that frame (0107, its cursor on the
		/// support skill); the skill's tap closes the window, and the guide takes its cursor back before the window goes
		/// (0109), to point into the next window.
		/// </summary>
		[Fact]
		public void TheSkillWindowStepsPointIntoEachWindow()
		{
			const string Panel = "Battle/m_CanvasObj/m_BtlUiRotationPanelGroup/RotationPanel";
			const string Window = "Battle/BattleUI/SkillChoiceWindow/CharaSkill/Window/";
			using var run = new GameRun(GameRun.NewRoot(), new StandInServer());
			void Next(string step) { Assert.Equal(TutorialPack.FirstLine(step), Line(run, TutorialPack.FirstLine(step))); run.Click(Mes + "MojiSendBtn"); run.Frames(110); }
			void Tap(string path) { run.Click(path); run.Frames(50); }
			ToTheGuide(run);
			run.Frames(100);
			run.Click(Mes + "MojiSendBtn");
			run.Until("Battle");
			Next("tutorial_0101");
			Tap(Panel + "1/Button"); Tap(Panel + "1/Button");
			Next("tutorial_0102");
			foreach (var n in "2233") Tap(Panel + n + "/Button");
			Next("tutorial_0104"); Next("tutorial_0105"); Next("tutorial_0106");
			Tap(Panel + "2/Button");
			Next("tutorial_0107"); Next("tutorial_0108");
			run.WaitFor(Window + "Skill_02/On/SkillIcon/Icon_Su_200x200/Tutorial_Cursor");
			Tap(Window + "Skill_02/On/SkillIcon/Icon_Su_200x200");
			Next("tutorial_0109");
			Tap(Panel + "1/Button");
			run.WaitFor(Window + "Skill_01/On/SkillIcon/Icon_Ac_200x200/Tutorial_Cursor");
		}
	}
}
