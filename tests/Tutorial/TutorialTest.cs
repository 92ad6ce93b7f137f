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

		/// <summary>
		/// After the tutorial, with the first quest cleared and tutorial_battle03 not yet done: the quest whose battle is
		/// tutorial_battle_guide3's (qq_01_01_05) opens the support list's guide (CHomeSupport: tutorial_1001, the first
		/// support picked, tutorial_battle03 registered), then the preparation, and the battle's guide (CBattleTutorial
		/// Part 4) shows its first line.
		/// </summary>
		[Fact]
		public void TheTutorialQuestGuidesTheSupportPickThenItsBattle()
		{
			var server = new StandInServer();
			string root = GameRun.NewRoot();
			using (var run = new GameRun(root, server)) { run.SignUp("Rena"); run.Until("LoginBonus"); }
			Account a = server.Accounts.Last();
			a.Tutorials.Remove("tutorial_battle03");
			a.Tutorials.Remove("tutorial_battle04");
			a.Quest("qq_01_01_01").Cleared = 1;
			using (var run = new GameRun(root, server))
			{
				run.Click(GameRun.StartButton);
				run.Click("Information/Header/Btn_Back");
				run.Frames(200);
				run.Click("Home/m_FooterSafeArea/GlobalMenu_new/Btn/Quest");
				run.Click("Home/m_SubMenuSafeArea/Window_Quest/Object/Window_Quest_List_Home/ScrollViewChapter/Viewport/Content/List_Quest_Chapter0");
				run.Frames(300);
				run.Click("HomeWorldMap/m_StageSymbolTrans/Icon_Quest_Stage_field/Object/Button_Symbol");
				run.Frames(200);
				run.Click("HomeWorldMap/m_InfoCanvasTrans/SafeArea/Quest_Top/Object/Window_Quest_List_Field/Scroll View/Viewport/Content/List_Quest_Sub[4]/Release/Base");
				run.Frames(200);
				run.Click("HomeWorldMap/m_InfoCanvasTrans/SafeArea/Quest_Top/Object/Window_Quest_Info/Base/Btn_Challange");
				Assert.Equal(TutorialPack.FirstLine("tutorial_1001"), Line(run, TutorialPack.FirstLine("tutorial_1001")));
				run.Click(Mes + "MojiSendBtn");
				run.Frames(300);
				run.Click("HomeSupport/m_SafeArea/Object_Support_Select/Support_List/Base/Scroll View/Viewport/Content/List_Support_Guest/Object");
				run.Until("HomePreparation");
				Assert.Contains("tutorial_battle03", a.Tutorials);
				run.Frames(300);
				run.Click("HomePreparation/m_SafeArea/Battle_Preparation/Btn_Start");
				run.Until("Battle");
				Assert.Equal(TutorialPack.FirstLine("tutorial_1406"), Line(run, TutorialPack.FirstLine("tutorial_1406")));
			}
		}
	}
}
