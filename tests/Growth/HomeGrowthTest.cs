using System.Text.Json.Nodes;
using Galvarex.Network;
using Galvarex.Tests.Start;
using GameServer;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Growth
{
	/// <summary>The jobs from Home as a player runs them, from the start on a fresh data root (GameRun).</summary>
	[Collection("Engine")]
	public class HomeGrowthTest
	{
		/// <summary>The text of the first active object named NAME under the first active PART under ROOT.</summary>
		static string TextUnder(Transform root, string part, string name)
		{
			Transform Find(Transform t, string n)
			{
				if (!t.gameObject.activeSelf) return null;
				if (t.name == n) return t;
				foreach (Transform c in t) { var f = Find(c, n); if (f != null) return f; }
				return null;
			}
			Transform found = Find(root, part);
			found = found == null ? null : Find(found, name);
			return found == null ? null : found.GetComponent<TMPro.TextMeshProUGUI>().text;
		}

		[Fact]
		public void CharacterEnhancementFromHome()
		{
			using var server = new StandInServer();
			GrowthSession.AddRows(server);
			using var run = new GameRun(GameRun.NewRoot(), server);
			run.SignUp("Rei");
			Account a = server.Accounts[server.Accounts.Count - 1];
			// the login bonus closed as host/ closes it
			run.Click("LoginBonus/mCanvasBase/TouchScreen");
			run.Click("LoginBonus/mCanvasDialog/SafeArea/Window_Dialog_Bonus_Information/window/Btn/button_ok");
			run.Click("LoginBonus/mCanvasDialog/SafeArea/Window_Dialog_Total_Bonus_Confirm/window/Btn/button_ok");
			run.Frames(300);
			// the tests' rows in the game's tables too (the download serves the tables' files)
			foreach (string file in new[] { "character.json", "character_setting.json", "heroine.json", "heroine_setting.json", "skill_setting.json", "character_rebuild_material.json", "skill_level_up_material.json", "character_voice_pack.json", "character_voice.json", "character_release_condition.json", "fragment.json", "item_reward_group.json" })
				Galvarex.MD.CMasterData.ReLoad(file, SelbeDex.CSecurity.Encry(server.Master.Rows(file).ToJsonString()));
			// what the player holds by now (drawn and dropped in the game): a character, exp books, coins
			string pid = (string)GrowthSession.NewCharacter(server, a, "chr901")["possession_id"];
			a.AddItem("mat02010001", 5);
			a.Coins = 100000;
			CNetworkRequest.ReqApiPlayerGets();
			for (int i = 0; i < 3000 && CNetworkRequest.isStatusConnecting; i++) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			// the scene's other roots, as host/ declares roots (Scenes.Roots) for the scenes that look theirs up
			Engine.RegisterSceneRoots("CharacterEnhancement", "Canvas", "CanvasList", "Canvas_Dialog");
			run.Click("Home/m_FooterSafeArea/GlobalMenu_new/Btn/Strengthen");
			run.Click("Home/m_SubMenuSafeArea/Window_SubMenu/Strengthen/Object/Base/Frame/Btn/CharacterEnhancement");
			run.Frames(300);
			// the roster: all held (the heroine and what sign-up gives too), the character at level 1 of its first cap (the exp table and rarity rows)
			const string list = "CanvasList/SafeArea/Object_List/";
			Assert.Equal("所持 " + a.Characters.Count, run.Text(list + "Title_List_Chara/Base_possession/Text_possession"));
			Assert.Equal("Lv.1/5", run.Text(list + "Scroll View/Viewport/Content/chr901/chr901/Object/Text_Sort"));
			// picked: its materials as held and its stats on the growth curve, as the server's record has them
			run.Click(list + "Scroll View/Viewport/Content/chr901/chr901");
			const string panel = "Canvas/SafeArea/Object_Chara_Strengthen/Chara_Strengthen/";
			Assert.Equal("経験の書", run.Text(panel + "Material_List/Content_Chara_Strengthen/Base/Scroll View/Viewport/Content/mat02010001/Object/Text_Name_Material"));
			Assert.Equal("5", run.Text(panel + "Material_List/Content_Chara_Strengthen/Base/Scroll View/Viewport/Content/mat02010001/Object/Text_Possesion/Num_Possesion"));
			Transform stats = Program.Find(panel + "Character_Info/Content_Chara_Information").transform;
			Assert.Equal(a.Characters[pid]["current_hp_max"].ToString(), TextUnder(stats, "HP", "Num_Total_Before"));
			Assert.Equal("1/5", TextUnder(stats, "Lv", "Num_Total_Before"));
		}
	}
}
