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
				run.Click(GameRun.StartButton);
				run.Click(GameRun.Terms + "Btn_Agreement/button_agreement");
				run.Click(GameRun.Terms + "Btn/button_ok");
				run.Type(GameRun.NameWindow + "Object/Window_HeroName/Input_Field", "Rena");
				run.Click(GameRun.NameWindow + "Object/Window_HeroName/button_OK");
				run.Click(GameRun.NameWindow + "Window_NameInput_Complete/window/Btn/button_ok");
				run.Click("GameManager/Dialog/Dialog/window/Btn/button_cancel");   // はじめる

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
	}
}
