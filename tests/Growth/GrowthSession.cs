using System;
using System.Collections.Generic;
using JsonArray = System.Text.Json.Nodes.JsonArray;
using JsonObject = System.Text.Json.Nodes.JsonObject;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using GameServer;
using SelbeDex;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Growth
{
	/// <summary>
	/// The game's network manager (CNetworkRequest) signed in to a StandInServer whose clock follows game time, the
	/// game's tables loaded from the server's master data, and the player's state read into the game as
	/// /api/player/gets hands it on (CCharacters.Set, CFragments.Set, items, coins). Requests are the game's own.
	/// </summary>
	internal sealed class GrowthSession : IDisposable
	{
		public readonly StandInServer Server = new StandInServer();
		public readonly Account Account;
		private readonly string m_OldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
		private readonly string m_OldRoot = Environment.GetEnvironmentVariable("GALVAREX_DATA");
		private readonly string m_Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gx-growth-" + Guid.NewGuid().ToString("N"));
		private readonly DateTime m_Start = new DateTime(2030, 1, 1, 12, 0, 0);

		/// <summary>A character of the tests: three-star rarity, its growth rows, a rotation skill and a voice pack
		/// with one voice free and one released at level 4.</summary>
		internal static readonly string[] Rows = {
			"character_intimacy_exp.json|{\"id\":\"chr901\",\"name\":\"intimacy\",\"intimacy_exp_table\":[0,20,60,120,200,300,420,560,720,900]}",
			"character.json|{\"id\":\"chr901\",\"kind_id\":\"\",\"chara_set_id_table\":[\"st_chr901_01_1\",\"st_chr901_01_1\",\"st_chr901_01_1\",\"st_chr901_01_1\",\"st_chr901_01_1\"],\"rarity_id\":\"chara_rarity_3\",\"type_id\":\"type_braver\",\"sex_id\":\"\",\"int_exp_id\":\"chr901\",\"chara_exp_id\":\"chara_exp_1\",\"growt_crv\":\"growth_crv_1\",\"hp_max\":1000,\"phy_atk_max\":500,\"phy_def_max\":400,\"spe_atk_max\":300,\"spe_def_max\":200,\"ex_hp_max\":1200,\"ex_phy_atk_max\":600,\"ex_phy_def_max\":480,\"ex_spe_atk_max\":360,\"ex_spe_def_max\":240,\"rs_id\":\"rot_chr901\",\"rebuild_material_id\":\"chr901\",\"atk_cat\":\"phy\",\"int_reward_table\":[\"\",\"chr_gc03a\"]}",
			"character_setting.json|{\"id\":\"st_chr901_01_1\",\"name\":\"テスト\",\"vo_pack_id\":\"vo_pack_chr901\",\"add_vo_pack_id_table\":[],\"vo_act_id_table\":[]}",
			"character_rebuild_material.json|{\"id\":\"chr901\",\"matl_id_table\":[[{\"matl_id\":\"mat04010001\",\"matl_val\":3}],[{\"matl_id\":\"mat04010001\",\"matl_val\":5}]]}",
			"skill_setting.json|{\"id\":\"rot_chr901_lv01\",\"skill_name\":\"回転斬り\",\"skill_ow_id\":\"\"}",
			"skill_setting.json|{\"id\":\"rot_chr901_lv02\",\"skill_name\":\"回転斬り\",\"skill_ow_id\":\"\"}",
			"skill_level_up_material.json|{\"id\":\"rot_chr901_lv02\",\"matl_id_table\":[{\"matl_id\":\"mat05010001\",\"req_num\":2}],\"req_ep\":1000}",
			"character_voice_pack.json|{\"id\":\"vo_pack_chr901\",\"disp_priority\":1,\"voice_table\":[\"vo_chr901_home\",\"vo_chr901_lv4\"]}",
			"character_voice.json|{\"id\":\"vo_chr901_home\",\"voice_category\":\"home\",\"voice_file_table\":[{\"voice_file\":\"chr901_home_01\",\"voice_pack_file\":\"chr901\"}],\"voice_rel_cond_table\":[],\"disp_category\":\"ホーム\"}",
			"character_voice.json|{\"id\":\"vo_chr901_lv4\",\"voice_category\":\"enhance\",\"voice_file_table\":[{\"voice_file\":\"chr901_enh_01\",\"voice_pack_file\":\"chr901\"}],\"voice_rel_cond_table\":[\"cond_chr901_lv4\"],\"disp_category\":\"強化\"}",
			"character_release_condition.json|{\"id\":\"cond_chr901_lv4\",\"total_point\":1,\"point_table\":[{\"point\":1,\"type\":\"chara_lv\",\"arg1\":\"4\"}]}",
			"heroine.json|{\"id\":\"hrn901\",\"heroine_set_id_table\":[\"st_hrn901_01_1\"],\"type_id\":\"type_mystic\",\"growt_crv\":\"growth_crv_1\",\"hp_max\":900,\"phy_atk_max\":300,\"phy_def_max\":300,\"spe_atk_max\":500,\"spe_def_max\":400,\"rs_id\":\"rot_chr901\",\"atk_cat\":\"spe\"}",
			"heroine_setting.json|{\"id\":\"st_hrn901_01_1\",\"name\":\"ヒロイン\",\"rarity_id\":\"chara_rarity_3\",\"chara_img\":\"hrn901_01\",\"vo_pack_id\":\"\",\"add_vo_pack_id_table\":[],\"vo_act_id_table\":[]}",
			"fragment.json|{\"id\":\"fra901\",\"fragm_name\":\"テストの記憶\",\"fragm_rarity\":\"frag_rarity_3\",\"hp_min\":100,\"phy_atk_min\":50,\"phy_def_min\":40,\"spe_atk_min\":30,\"spe_def_min\":20,\"hp_max\":500,\"phy_atk_max\":250,\"phy_def_max\":200,\"spe_atk_max\":150,\"spe_def_max\":100,\"exp_id\":\"frag_exp_1\",\"fs_id_table\":[]}",
		};

		/// <summary>Exceptions and errors the game logged.</summary>
		public readonly List<string> Log = new List<string>();
		private void OnLogged(LogType type, string message) { if (type == LogType.Exception || type == LogType.Error) Log.Add(message); }

		public GrowthSession()
		{
			Environment.SetEnvironmentVariable("GALVAREX_DATA", m_Root);
			Engine.Reset();
			Program.InstallApp();   // the app's own files (its enhancement scripts), as host/ installs them
			// what lives as long as the process starts empty, as in a new one: the player's tutorials and CScene's list
			CGameWork.m_TutorialProgress.Clear();
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			((System.Collections.IList)typeof(CScene).GetField("m_DataList", flags).GetValue(null)).Clear();
			((System.Collections.IList)typeof(CScene).GetField("m_DeleteWork", flags).GetValue(null)).Clear();
			typeof(CScene).GetField("m_ModeChangeAddTaskNg", flags).SetValue(null, false);
			CScene.IsModeChangePlaying = false;
			Engine.Logged += OnLogged;
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", Server.Url);
			Server.Now = () => m_Start.AddSeconds(Time.time);
			AddRows(Server);
			// the GameManager scene's residents (network, dialogs), and the game's tables from the server's master data
			CAssetBundleMgr.CloseAll(true, true);
			Engine.RegisterScene("GameManager", typeof(CGameManager));
			Engine.RegisterScene("BootLoad", null);   // the residents only: no start, whatever an earlier test registered
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			UnityEngine.SceneManagement.SceneManager.LoadScene("GameManager");
			Engine.Frame();
			Engine.Frame();
			CFile.MakeDirectory(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY);
			CFile.MakeDirectory(CFile.EAccessType.Persisten, CMasterData.MASTER_SAVE_DIRECTORY);
			foreach (string file in Server.Master.Files)
				CMasterData.ReLoad(file, SelbeDex.CSecurity.Encry(Server.Master.Rows(file).ToJsonString()));

			// signed in as the title does: the device registers and takes its access token, then signs up
			var web = UnityEngine.Object.FindObjectOfType<WebRequest>();
			web.Init(Server.Url, "growth_test");
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!WebRequest.isInitDone && watch.ElapsedMilliseconds < 10000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			Assert.False(WebRequest.isInitError);
			Assert.Equal("", Run(CNetworkRequest.ReqApiSignUp()));
			Account = Server.Accounts[Server.Accounts.Count - 1];
			Account.Coins = 100000;
		}

		/// <summary>The tests' rows added to the server's master data (before the game reads it).</summary>
		internal static void AddRows(StandInServer server)
		{
			foreach (string row in Rows) {
				string[] parts = row.Split('|', 2);
				server.Master.Rows(parts[0]).Add(System.Text.Json.Nodes.JsonNode.Parse(parts[1]));
			}
		}

		/// <summary>A character record of the account, derived from its exp as the server keeps it.</summary>
		public JsonObject AddCharacter(string id, long exp = 0, int heroine = 0) { return NewCharacter(Server, Account, id, exp, heroine); }

		internal static JsonObject NewCharacter(StandInServer server, Account account, string id, long exp = 0, int heroine = 0)
		{
			var Account = account;
			var Server = server;
			string pid = Account.NewPossessionId();
			var ch = new JsonObject {
				["player_id"] = Account.PlayerId, ["possession_id"] = pid, ["character_id"] = id, ["heroine"] = heroine, ["exp"] = exp, ["lv_max"] = heroine != 0 ? 50 : 0,
				["rebuild"] = 0, ["ex_lv"] = 0, ["intimacy"] = 0, ["int_exp"] = 0, ["obtain"] = 1,
				["rs"] = new JsonObject { ["skill_group_id"] = "rot_chr901", ["lv"] = 1, ["enh"] = new JsonArray(0), ["skill_candidate"] = new JsonArray() },
				["as"] = new JsonArray(), ["ps"] = new JsonArray(),
			};
			GameServer.Growth.Derive(Server.Master, ch);
			Account.Characters[pid] = ch;
			return ch;
		}

		public JsonObject AddFragment(string id, long exp = 0)
		{
			string pid = Account.NewPossessionId();
			var f = new JsonObject { ["fragm_id"] = id, ["possession_id"] = pid, ["fragm_exp"] = exp, ["fragm_release"] = 0, ["prtc_flag"] = 0, ["fs"] = new JsonArray() };
			Server.FragmentDerive(f);
			Account.Fragments[pid] = f;
			return f;
		}

		/// <summary>The player's state read into the game: /api/player/gets.</summary>
		public void ToGame() { Assert.Equal("", Run(CNetworkRequest.ReqApiPlayerGets())); }

		/// <summary>The tutorials done (the skip the Title offers) and read into the game.</summary>
		public void SkipTutorials()
		{
			Assert.Equal("", Run(CNetworkRequest.ReqApiTutorialSkip()));
			Assert.Equal("", Run(CNetworkRequest.ReqApiTutorialList()));
		}

		/// <summary>A Home screen's scene opened over Home as its menu opens it: the scene's root with its class,
		/// the other roots its script finds by name (as host/'s Scenes declares them), and Home's menu button root.</summary>
		public void Open(string scene, System.Type root, params string[] roots)
		{
			Engine.RegisterScene("Home", null);   // Home's scene stands by, blank: only the root the screen looks up
			Engine.RegisterSceneRoots("Home", "Canvas_MenuBtn");
			UnityEngine.SceneManagement.SceneManager.LoadScene("Home", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			Engine.RegisterScene(scene, root);
			Engine.RegisterSceneRoots(scene, roots);
			UnityEngine.SceneManagement.SceneManager.LoadScene(scene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			Settle();
		}

		/// <summary>Frames until the requests are answered, then a few more for the screen to follow.</summary>
		public void Settle()
		{
			Engine.RunFrames(3);
			Run(null);
			Engine.RunFrames(10);
		}

		/// <summary>A tap on the object at PATH (as host/ clicks).</summary>
		public void Click(string path)
		{
			Obdanor.Feature.CButtonCtr.ClearMultiPush();   // as CGameManager does each frame
			Assert.True(UnityEngine.EventSystems.HostInput.Click(Program.Find(path)), path);
			Engine.RunFrames(2);
		}

		/// <summary>A tap on the screen where nothing but the screen's own touch check listens.</summary>
		public void Tap(string path)
		{
			for (int i = 0; i < 600 && Program.Find(path) == null; i++) Engine.Frame();
			Assert.NotNull(Program.Find(path));
			UnityEngine.EventSystems.HostInput.Click(Program.Find(path));
			Engine.RunFrames(2);
		}

		/// <summary>Taps a production through, as a player does once its animation waits for the tap (CSearchProduction).</summary>
		public void TapThrough(Galvarex.Home.CSearchProduction production)
		{
			for (int i = 0; i < 60 && !production.IsEnd(); i++) {
				Engine.RunFrames(10);
				UnityEngine.EventSystems.HostInput.Click(production.gameObject);
				Engine.RunFrames(2);
			}
			Assert.True(production.IsEnd());
			Settle();
		}

		/// <summary>The active objects under PATH with their text, as host/'s tree prints them.</summary>
		public string Tree(string path)
		{
			var dump = new System.Text.StringBuilder();
			void Walk(Transform t, int d)
			{
				if (!t.gameObject.activeSelf) return;
				var tm = t.GetComponent<TMPro.TextMeshProUGUI>();
				dump.Append(new string(' ', d) + t.name + (tm != null && tm.text != "" ? "  \"" + tm.text + "\"" : "") + "\n");
				foreach (Transform c in t) Walk(c, d + 1);
			}
			GameObject go = Program.Find(path);
			if (go != null) Walk(go.transform, 0);
			return dump.ToString();
		}

		public string Text(string path) { return Program.Find(path)?.GetComponent<TMPro.TextMeshProUGUI>().text; }

		public long GameItem(string id)
		{
			CPossessionItem item = CGameWork.m_PossessionItems.Find(i => i.m_Data.m_sID == id);
			return item == null ? 0 : item.m_Count;
		}

		/// <summary>Runs frames until the request is answered; returns its error code ("" when it went through).</summary>
		public string Run(CNetworkRequest.STACK_WEBREQ req)
		{
			var logs = new List<string>();
			System.Action<LogType, string> log = (t, m) => { if (t == LogType.Exception || t == LogType.Error) logs.Add(m); };
			Engine.Logged += log;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (CNetworkRequest.isStatusConnecting && watch.ElapsedMilliseconds < 10000) {
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
			}
			Engine.Logged -= log;
			Assert.False(CNetworkRequest.isStatusConnecting, "no answer: " + CNetworkRequest.errorCode + " dialog " + CDialogMgr.IsOpen() + " " + string.Join("\n", logs));
			return req == null ? CNetworkRequest.errorCode ?? "" : req.errorCode ?? "";
		}

		/// <summary>Runs a request the server refuses, until the game shows its error dialog (the network_info row of
		/// the code), whose OK the player taps. Returns the code and the dialog's text.</summary>
		public string Refused(CNetworkRequest.STACK_WEBREQ req, out string message)
		{
			const string ok = "GameManager/Dialog/Dialog/window/Btn/button_ok";
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (Program.Find(ok) == null && watch.ElapsedMilliseconds < 10000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			string code = CNetworkRequest.errorCode;
			message = Program.Find("GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details")?.GetComponent<TMPro.TextMeshProUGUI>().text;
			Assert.True(UnityEngine.EventSystems.HostInput.Click(Program.Find(ok)), "no error dialog");
			Run(req);
			Assert.False(CDialogMgr.IsOpen());
			return code;
		}

		/// <summary>The player taps OK on the game's dialog (a confirmation) once it shows.</summary>
		public void Ok()
		{
			const string ok = "GameManager/Dialog/Dialog/window/Btn/button_ok";
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (Program.Find(ok) == null && watch.ElapsedMilliseconds < 10000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			Engine.Frame();
			Assert.True(UnityEngine.EventSystems.HostInput.Click(Program.Find(ok)), "no dialog");
			Engine.RunFrames(2);
		}

		public string Refused(CNetworkRequest.STACK_WEBREQ req) { string message; return Refused(req, out message); }

		/// <summary>Game time passes: frames until the game's clock has gone on by the seconds.</summary>
		public void Wait(double seconds)
		{
			float until = Time.time + (float)seconds;
			for (int i = 0; i < 100000 && Time.time < until; i++) Engine.Frame();
		}

		public void Dispose()
		{
			Engine.Logged -= OnLogged;
			CGameWork.m_TutorialProgress.Clear();
			Engine.Reset();
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", m_OldServer);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", m_OldRoot);
			try { System.IO.Directory.Delete(m_Root, true); } catch (System.IO.IOException) { }
			Server.Dispose();
		}
	}
}
