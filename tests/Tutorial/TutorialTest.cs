using System.IO;
using System.Linq;
using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Tests.Start;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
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

		/// <summary>A new account at Home after the login bonus (the tutorial skipped), with these steps undone again, on the
		/// stand-in and in the game's progress, so their guides run.</summary>
		static Account AtHomeWithout(GameRun run, StandInServer server, params string[] steps)
		{
			run.SignUp("Rena");
			run.CloseLoginBonus();
			run.Frames(300);
			Account a = server.Accounts.Last();
			foreach (string id in steps) { a.Tutorials.Remove(id); CGameWork.m_TutorialProgress.Remove(id); }
			return a;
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
		/// The world map's guide before the second battle (CHomeWorld.TutorialCoroutine1) puts its cursor on the stage's first
		/// quest, then plays tutorial_battle_02001 (qq_00_01_02): the cleared qq_00_01_01 has left the list (its after-clear
		/// condition "delete"), so that first quest is the one played.
		/// </summary>
		[Fact]
		public void TheWorldGuidesCursorStandsOnTheQuestItPlays()
		{
			var server = new StandInServer();
			string root = GameRun.NewRoot();
			using (var run = new GameRun(root, server)) run.SignUp("Rena");
			Account a = server.Accounts.Last();
			a.Tutorials.Clear();
			a.Tutorials.UnionWith(new[] { "tutorial_start", "tutorial_battle01_adv_before", "tutorial_battle01", "tutorial_battle01_adv_after" });
			a.Quest("qq_00_01_01").Cleared = 1;
			using (var run = new GameRun(root, server))
			{
				run.Click(GameRun.StartButton);
				Assert.Equal(TutorialPack.FirstLine("tutorial_0201"), Line(run, TutorialPack.FirstLine("tutorial_0201")));
				run.Click(Mes + "MojiSendBtn");
				run.Frames(200);
				run.Click("HomeWorldMap/m_StageSymbolTrans/Icon_Quest_Stage_field/Object/Button_Symbol");
				string first = "HomeWorldMap/m_InfoCanvasTrans/SafeArea/Quest_Top/Object/Window_Quest_List_Field/Scroll View/Viewport/Content/List_Quest_Sub";
				run.WaitFor(first + "/TutorialCursor");
				Assert.Equal("First Steps", run.Text(first + "/Release/Base/Text_QuestName"));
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
			Next("tutorial_0104");
			var eye = run.WaitFor("Battle/m_Bg/Camera_set/Camera/CameraOrigin").GetComponent<Camera>();
			UnityEngine.EventSystems.HostInput.Tap(run.WaitFor("Battle/m_EnemySpines/en_tutorial_01"), eye, () => run.Frames(1));   // the marked enemy
			Next("tutorial_0105"); Next("tutorial_0106");
			Tap(Panel + "2/Button");
			Next("tutorial_0107"); Next("tutorial_0108");
			run.WaitFor(Window + "Skill_02/On/SkillIcon/Icon_Su_200x200/Tutorial_Cursor");
			Tap(Window + "Skill_02/On/SkillIcon/Icon_Su_200x200");
			Next("tutorial_0109");
			Tap(Panel + "1/Button");
			run.WaitFor(Window + "Skill_01/On/SkillIcon/Icon_Ac_200x200/Tutorial_Cursor");
		}

		/// <summary>
		/// After the tutorial, with the first quest cleared and tutorial_battle03 not yet done: the quest whose battle is
		/// tutorial_battle_guide3's (qq_01_01_05) opens the support list's guide (CHomeSupport: tutorial_1001, the first
		/// support picked, tutorial_battle03 registered), then the preparation, and the battle's guide (CBattleTutorial
		/// Part 4) plays to the battle's end: the archer marked by a tap (1407), then the slime (1409), the support's panel
		/// (standing in front, as the played tutorial's party has it) readies it, All Attack; in wave 2 the enemy's and the
		/// support's status opened by long presses (1411, 1413); the won battle registers tutorial_battle04.
		/// </summary>
		[Fact]
		public void TheTutorialQuestGuidesTheSupportPickThenItsBattle()
		{
			var server = new StandInServer();
			string root = GameRun.NewRoot();
			using (var run = new GameRun(root, server))
			{
				run.SignUp("Rena");
				run.Until("LoginBonus");
				// the played tutorial's party, then Home's party guide's pick in its slot 2 (here the character the party keeps in 6)
				CNetworkRequest.ReqApiTutorialRegister("tutorial_dl_start");
				CNetworkRequest.ReqApiPartyGets();
				run.Frames(60);
				CPartyData party = CGameWork.m_PartyData[0];
				(party.m_Formation[2], party.m_Formation[6]) = (party.m_Formation[6], party.m_Formation[2]);
				CNetworkRequest.ReqApiPartySets(0, true, new CNetworkRequest.Party { m_No = 0, m_Name = party.m_Name, m_Formation = party.m_Formation });
				run.Frames(60);
			}
			Account a = server.Accounts.Last();
			a.Tutorials.Remove("tutorial_battle03");
			a.Tutorials.Remove("tutorial_battle04");
			a.Quest("qq_01_01_01").Cleared = 1;
			using (var run = new GameRun(root, server))
			{
				run.Click(GameRun.StartButton);
				run.CloseInformation();
				run.Frames(200);
				run.Click("Home/m_FooterCanvasTrans/SafeArea/GlobalMenu_new/Btn/Quest");
				run.Click("Home/m_SubMenuCanvasTrans/SafeArea/Window_Quest/Object/Window_Quest_List_Home/ScrollViewChapter/Viewport/Content/List_Quest_Chapter0");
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
				Step(run, "tutorial_1406");
				Step(run, "tutorial_1407");
				Tap(run, "en_slime_shooter");
				Tap(run, "en_slime_shooter");
				Step(run, "tutorial_1408");
				Assert.Equal("type_shooter", CTarget.m_MarkingUnit.m_Param.m_TypeID);
				Step(run, "tutorial_1409");
				Tap(run, "en_slime");
				Tap(run, "en_slime");
				Step(run, "tutorial_1410");
				run.Click(Panel);
				run.Click(Panel);
				Step(run, "tutorial_1415");
				run.Click(AllAttack);
				Step(run, "tutorial_1416");
				run.Frames(300);
				run.Click(AllAttack);
				Step(run, "tutorial_1411");
				Tap(run, "en_slime", 40);
				Step(run, "tutorial_1412");
				run.Click("BtlPlayerInfoTask/m_SafeAreaObj/Btn_Back_Horizontal");
				Step(run, "tutorial_1413");
				HostInput.Hold(run.WaitFor(Panel), 40, Engine.Frame);
				Step(run, "tutorial_1414");
				run.Click("BtlPlayerInfoTask/m_SafeAreaObj/Btn_Back_Horizontal");
				run.Click(AllAttack);
				run.Until("BtlResult");
				Assert.Contains("tutorial_battle04", a.Tutorials);
			}
		}

		const string Panel = "Battle/m_CanvasObj/m_BtlUiRotationPanelGroup/RotationPanel3/Button", AllAttack = "Battle/BattleUI/m_SafeArea/AllAttackButtonNew";

		/// <summary>The guide's line shown, read on, and its window gone.</summary>
		static void Step(GameRun run, string id)
		{
			Assert.Equal(TutorialPack.FirstLine(id), Line(run, TutorialPack.FirstLine(id)));
			run.Click(Mes + "MojiSendBtn");
			run.Frames(60);
		}

		/// <summary>A finger where the battle camera draws the enemy, then a wait.</summary>
		static void Tap(GameRun run, string enemy, int frames = 1)
		{
			HostInput.Tap(run.WaitFor("Battle/m_EnemySpines/" + enemy), run.WaitFor("Battle/m_Bg/Camera_set/Camera/CameraOrigin").GetComponent<Camera>(), Engine.Frame, frames);
			run.Frames(30);
		}

		/// <summary>
		/// Home's enhancement guide as the played tutorial reaches it: "tutorial_dl_start" gives what the guide asks (the
		/// stand-in's reward group of that step: frb_ende_001, 夢の実 and 叡智の書). The list's cursor stands on frb_ende_001;
		/// the screen's guide (CCharacterEnhancement.ChrTutorial) puts it on 夢の実's Max, then (0803) on 叡智の書's, each
		/// enhanced, and registers the guide done.
		/// </summary>
		[Fact]
		public void EnhancementGuideEnhancesItsCharacterWithItsMaterials()
		{
			var server = new StandInServer();
			using var run = new GameRun(GameRun.NewRoot(), server);
			// back to Home's enhancement guide of the played tutorial: its step not done, tutorial_dl_start registered now
			Account a = AtHomeWithout(run, server, "tutorial_dl_start", "tutorial_character_enhancement");
			CNetworkRequest.ReqApiTutorialRegister("tutorial_dl_start");
			run.Frames(60);
			CNetworkRequest.ReqApiPlayerGets();
			run.Frames(60);
			string pid = a.Characters.Values.First(c => (string)c["character_id"] == "frb_ende_001")["possession_id"].ToString();
			run.Click("Home/m_FooterCanvasTrans/SafeArea/GlobalMenu_new/Btn/Strengthen");
			run.Click("Home/m_SubMenuCanvasTrans/SafeArea/Window_SubMenu/Strengthen/Object/Base/Frame/Btn/CharacterEnhancement");
			const string icon = "CanvasList/SafeArea/Object_List/Scroll View/Viewport/Content/frb_ende_001/frb_ende_001";
			run.WaitFor(icon + "/TutorialCursor");
			run.Click(icon);
			const string panel = "Canvas/SafeArea/Object_Chara_Strengthen/Chara_Strengthen/Material_List/";
			const string rows = panel + "Content_Chara_Strengthen/Base/Scroll View/Viewport/Content/";
			foreach (var (step, material) in new[] { ("tutorial_0802", "mat05050009"), ("tutorial_0803", "mat06050041") })
			{
				Assert.Equal(TutorialPack.FirstLine(step), Line(run, TutorialPack.FirstLine(step)));
				run.Click(Mes + "MojiSendBtn");
				run.WaitFor(rows + material + "/Object/Area_Count/Btn_Max/TutorialCursor");
				run.Click(rows + material + "/Object/Area_Count/Btn_Max");
				run.WaitFor(panel + "Content_Total/Btn_Strengthen/TutorialCursor");
				run.Click(panel + "Content_Total/Btn_Strengthen");
				run.Frames(60);
				Assert.Equal(0L, a.Item(material));
				// the result (its enhancement script's scene) closed by taps, as HomeGrowthTest closes it
				run.WaitFor("Canvas/SafeArea/Strengthen_Result_Character/Contents_R/Base/Results/Img_Txt_Next");
				var watch = System.Diagnostics.Stopwatch.StartNew();
				for (int i = 0; Galvarex.Adv.CAdv.IsPlaying() && watch.ElapsedMilliseconds < 10000; i++)
				{
					if (i % 30 == 0) UnityEngine.EventSystems.HostInput.Click(Program.Find("Canvas/SafeArea/Strengthen_Result_Character"));
					Engine.Frame(); System.Threading.Thread.Sleep(1);
				}
			}
			Assert.Equal(15L, (long)a.Characters[pid]["enhanced_hp"]);
			Assert.Equal(3L, (long)a.Characters[pid]["lv"]);
			Assert.Contains("tutorial_character_enhancement", a.Tutorials);
			Assert.Equal(TutorialPack.FirstLine("tutorial_0804"), Line(run, TutorialPack.FirstLine("tutorial_0804")));
		}

		/// <summary>
		/// Home's search guide (CSearch) on the first visit with tutorial_search not done: tutorial_1501, a cursor on each of the
		/// first three characters, then on Start; the start registers tutorial_search, and its production, once tapped, gives
		/// way to tutorial_1502.
		/// </summary>
		[Fact]
		public void SearchGuideSendsThreeAlliesOut()
		{
			var server = new StandInServer();
			using var run = new GameRun(GameRun.NewRoot(), server);
			Account a = AtHomeWithout(run, server, "tutorial_search");
			run.Click("Home/m_FooterCanvasTrans/SafeArea/GlobalMenu_new/Btn/Search");
			Assert.Equal(TutorialPack.FirstLine("tutorial_1501"), Line(run, TutorialPack.FirstLine("tutorial_1501")));
			run.Click(Mes + "MojiSendBtn");
			const string basic = "Canvas/SafeArea/Object_Search_Basic/Set_Search/";
			Transform list = run.WaitFor(basic + "Content_Right/Scroll View_Select_Member/Viewport/Content").transform;
			for (int i = 1; i <= 3; i++)
			{
				string icon = basic + "Content_Right/Scroll View_Select_Member/Viewport/Content/" + list.GetChild(i).name + "/" + list.GetChild(i).name;
				run.WaitFor(icon + "/TutorialCursor");
				run.Click(icon);
			}
			run.WaitFor(basic + "Content_Left/Information/Base/Btn_Start/TutorialCursor");
			run.Click(basic + "Content_Left/Information/Base/Btn_Start");
			run.Frames(300);
			Assert.Contains("tutorial_search", a.Tutorials);
			Assert.Equal(3, a.Searches["search_gr_regular"].Party.Count);
			UnityEngine.EventSystems.HostInput.Click(run.WaitFor("Canvas/SafeArea/Object_Search_Act"));
			Assert.Equal(TutorialPack.FirstLine("tutorial_1502"), Line(run, TutorialPack.FirstLine("tutorial_1502")));
		}
	}
}
