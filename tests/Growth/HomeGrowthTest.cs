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

		/// <summary>The enhancement scripts the app ships (app/StreamingAssets/enhancement.bytes), one a character of the
		/// master data, named by its id as CAdv.SceneSettingCharaEnhance looks it up: each ends the enhancement talk
		/// (SetEnhanceAdvEnd) and stays until the result screen closes it.</summary>
		internal static byte[] EnhancementPack()
		{
			var files = new System.Collections.Generic.List<(string, byte[])>();
			foreach (string id in new[] { "chr_gc03a", "chr_gc03b", "chr_gc04", "chr_gc05", "chr_kai", "chr_rena", "hrn_01", "frb_ende_001" })
				files.Add((id + ".bin", new Galvarex.Tests.Home.AdvScript().Command(133).Label("stay").VWait(30).JumpUnless(0, 1, "stay").Build()));
			return Galvarex.Tests.Home.AdvScript.Pack(files.ToArray());
		}

		[Fact]
		public void CharacterEnhancementFromHome()
		{
			using var server = new StandInServer();
			GrowthSession.AddRows(server);
			using var run = new GameRun(GameRun.NewRoot(), server);
			Assert.Equal(EnhancementPack(), System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.streamingAssetsPath, "enhancement.bytes")));
			run.SignUp("Rei");
			Account a = server.Accounts[server.Accounts.Count - 1];
			// the login bonus closed as host/ closes it
			run.CloseLoginBonus();
			run.Frames(300);
			// what the player holds by now (a search's exp books): the tutorial's chr_gc03a, exp books, coins
			string pid = null;
			foreach (var ch in a.Characters.Values) if ((string)ch["character_id"] == "chr_gc03a") pid = (string)ch["possession_id"];
			Assert.NotNull(pid);
			a.AddItem("mat02010001", 5);
			a.Coins = 100000;
			CNetworkRequest.ReqApiPlayerGets();
			for (int i = 0; i < 3000 && CNetworkRequest.isStatusConnecting; i++) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			run.Click("Home/m_FooterCanvasTrans/SafeArea/GlobalMenu_new/Btn/Strengthen");
			run.Click("Home/m_SubMenuCanvasTrans/SafeArea/Window_SubMenu/Strengthen/Object/Base/Frame/Btn/CharacterEnhancement");
			run.Frames(300);
			// the roster: all held, the character at level 1 of its first cap (the exp table and rarity rows)
			const string list = "CanvasList/SafeArea/Object_List/";
			Assert.Equal("所持 " + a.Characters.Count, run.Text(list + "Title_List_Chara/Base_possession/Text_possession"));
			Assert.Equal("Lv.1/5", run.Text(list + "Scroll View/Viewport/Content/chr_gc03a/chr_gc03a/Object/Text_Sort"));
			// picked: its materials as held and its stats on the growth curve, as the server's record has them
			run.Click(list + "Scroll View/Viewport/Content/chr_gc03a/chr_gc03a");
			const string panel = "Canvas/SafeArea/Object_Chara_Strengthen/Chara_Strengthen/";
			const string row = panel + "Material_List/Content_Chara_Strengthen/Base/Scroll View/Viewport/Content/mat02010001/Object/";
			Assert.Equal("経験の書", run.Text(row + "Text_Name_Material"));
			Assert.Equal("5", run.Text(row + "Text_Possesion/Num_Possesion"));
			Transform stats = Program.Find(panel + "Character_Info/Content_Chara_Information").transform;
			Assert.Equal(a.Characters[pid]["current_hp_max"].ToString(), TextUnder(stats, "HP", "Num_Total_Before"));
			Assert.Equal("1/5", TextUnder(stats, "Lv", "Num_Total_Before"));
			// two books by the row's add button (250 × 1.2 = 300 exp each): level 4 ahead, then enhanced
			run.Click(row + "Area_Count/Btn_Add");
			run.Click(row + "Area_Count/Btn_Add");
			Assert.Equal("2", run.Text(row + "Area_Count/Use_Count/Num_Use"));
			Assert.Equal("<color=#FDE247>4</color>/5", TextUnder(stats, "Lv", "Num_Total_After"));
			// the Adv scene's windows, there as it loads (GrowthSession registers the scenes' parts; its menu ends the script's scene)
			EnhanceAndClose(run, a, pid);
		}

		static void EnhanceAndClose(GameRun run, Account a, string pid)
		{
			run.Click("Canvas/SafeArea/Object_Chara_Strengthen/Chara_Strengthen/Material_List/Content_Total/Btn_Strengthen");
			Assert.Equal(600L, (long)a.Characters[pid]["exp"]);
			Assert.Equal(4L, (long)a.Characters[pid]["lv"]);
			Assert.Equal(3L, a.Item("mat02010001"));
			// the result runs with the character's enhancement script (the app's pack): its gauge reaches level 4
			const string result = "Canvas/SafeArea/Strengthen_Result_Character/Contents_R/Base/Results/";
			const string after = result + "Contents_02/Content_Paramater/Lv/Base/Content_Status/Num_Total_After";
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (run.Text(after) != "<color=#FDE247>4</color>/5" && watch.ElapsedMilliseconds < 10000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			Assert.Equal("600", run.Text(result + "Contents_01/Img_Txt_Get_Exp/Num_Get_Exp_Num"));
			Assert.Equal("<color=#FDE247>4</color>/5", run.Text(after));
			// taps (the first ends the gauge) close it, and the script's scene ends with it
			watch.Restart();
			for (int i = 0; Galvarex.Adv.CAdv.IsPlaying() && watch.ElapsedMilliseconds < 10000; i++) {
				if (i % 30 == 0 && Program.Find(result + "Img_Txt_Next") != null) UnityEngine.EventSystems.HostInput.Click(Program.Find("Canvas/SafeArea/Strengthen_Result_Character"));
				Engine.Frame(); System.Threading.Thread.Sleep(1);
			}
			Assert.False(Galvarex.Adv.CAdv.IsPlaying());
		}
	}
}
