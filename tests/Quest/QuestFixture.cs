using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Unit;
using GameServer;
using SelbeDex;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Quest
{
	/// <summary>
	/// A signed-up player against the server stand-in, as the game leaves it at Home: the game's
	/// network resident signed in (register, access token, sign-up), the stand-in's master data
	/// loaded into the game's tables the way its download does (encrypted text, CMasterData.ReLoad),
	/// the player record, parties and quest list fetched.
	/// </summary>
	internal sealed class QuestFixture : IDisposable
	{
		public const string BattleQuest = "qq_01_01_01", StoryQuest = "qq_01_01_02", NextQuest = "qq_01_01_03";
		public const string Group = "qg_main_01", World = "qw_01", Stage = "qs_01_01";

		public readonly StandInServer Server = new StandInServer();
		public Account Account;
		public readonly List<string> Log = new List<string>();
		private readonly string m_OldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
		private readonly string m_OldRoot = Environment.GetEnvironmentVariable("GALVAREX_DATA");
		private readonly string m_Root = Path.Combine(Path.GetTempPath(), "gx-quest-" + Guid.NewGuid().ToString("N"));

		private void OnLogged(LogType i_Type, string i_Message)
		{
			if (i_Type == LogType.Exception || i_Type == LogType.Error) Log.Add(i_Message);
		}

		public QuestFixture()
		{
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", Server.Url);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", m_Root);
			s_Diagnose = () => string.Join("\n", Log) + "\npaths: " + string.Join(" ", Server.Paths);
			Engine.Reset();
			// CScene keeps its scene list for the whole process (a Unity player starts once): begin from an empty one.
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			((System.Collections.IList)typeof(CScene).GetField("m_DataList", flags).GetValue(null)).Clear();
			((System.Collections.IList)typeof(CScene).GetField("m_DeleteWork", flags).GetValue(null)).Clear();
			typeof(CScene).GetField("m_ModeChangeAddTaskNg", flags).SetValue(null, false);
			CScene.IsModeChangePlaying = false;
			// Nor the continue data a battle of an earlier test left (its quest sure, its wave): a new process has none.
			typeof(CGameWork).GetProperty("m_SaveData").SetValue(null, new CContinueData());
			CAssetBundleMgr.CloseAll(true, true);
			Engine.Logged += OnLogged;
			Program.InstallApp();
			// The game's residents, as at Home; the boot's own scenes (BootLoad, Logo, Title: done before Home) stay
			// blank, whatever an earlier test registered for them.
			Engine.RegisterScene("GameManager", typeof(CGameManager));
			Engine.RegisterScene("BootLoad", null);
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			UnityEngine.SceneManagement.SceneManager.LoadScene("GameManager");
			Engine.Frame();
			Engine.Frame();
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, CGameDefine.SAVE_DATA_DIRECTORY));
			CFile.MakeDirectory(CFile.EAccessType.Persisten, Galvarex.MD.CMasterData.MASTER_SAVE_DIRECTORY);
			foreach (string file in Server.Master.Files)
			{
				Galvarex.MD.CMasterData.ReLoad(file, CSecurity.Encry(Server.Master.Text(file)));
			}

			// Sign in as the title does: the device registers and takes its access token, then signs up.
			var web = UnityEngine.Object.FindObjectOfType<WebRequest>();
			web.Init(Server.Url, "quest_test");
			RunUntil(() => WebRequest.isInitDone);
			Assert.False(WebRequest.isInitError, string.Join("\n", Log));
			Request(CNetworkRequest.ReqApiSignUp());
			Account = Server.Accounts[Server.Accounts.Count - 1];
			// The party's two characters, as the player holds them after the tutorial's draw.
			foreach (string id in new[] { "chr_rena", "chr_kai" })
			{
				string poss = Account.NewPossessionId();
				Account.Characters[poss] = new System.Text.Json.Nodes.JsonObject
				{
					["player_id"] = Account.PlayerId, ["possession_id"] = poss, ["character_id"] = id,
					["lv"] = 1, ["lv_max"] = 50, ["exp"] = 0, ["next_exp"] = 100, ["intimacy"] = 1, ["obtain"] = true,
					["current_hp_max"] = 1000, ["current_phy_atk"] = 300, ["current_phy_def"] = 100, ["current_spe_atk"] = 100, ["current_spe_def"] = 100,
				};
			}
			Request(CNetworkRequest.ReqApiPlayerGets());
			Request(CNetworkRequest.ReqApiGetBntry());
			Request(CNetworkRequest.ReqApiPartyGets());
			Request(CNetworkRequest.ReqApiQuestList(false));
		}

		public void Dispose()
		{
			// The game's last requests are answered before the stand-in closes.
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (CNetworkRequest.isStatusConnecting && watch.ElapsedMilliseconds < 3000)
			{
				Engine.Frame();
				Thread.Sleep(1);
			}
			Engine.Logged -= OnLogged;
			Engine.Reset();
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", m_OldServer);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", m_OldRoot);
			Server.Dispose();
			try { Directory.Delete(m_Root, true); } catch (IOException) { }
		}

		private static Func<string> s_Diagnose;

		public static void RunUntil(Func<bool> i_Done, int i_MaxMs = 20000)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!i_Done() && watch.ElapsedMilliseconds < i_MaxMs)
			{
				Engine.Frame();
				Thread.Sleep(1);
			}
			Assert.True(i_Done(), "timed out\n" + (s_Diagnose == null ? "" : s_Diagnose()));
		}

		/// <summary>The error code of the last refused request, as the game's error dialog showed it.</summary>
		public string Refusal = "";

		/// <summary>Runs one request to its answer; false if it was refused: the game's error dialog
		/// is shown and the player taps its OK.</summary>
		public bool Request(CNetworkRequest.STACK_WEBREQ i_Request)
		{
			Assert.NotNull(i_Request);
			RunUntil(() => !CNetworkRequest.isStatusConnecting || CDialogMgr.IsOpen());
			bool ok = !CDialogMgr.IsOpen() && !CNetworkRequest.isStatusError;
			Refusal = ok ? "" : CNetworkRequest.errorCode;
			if (CDialogMgr.IsOpen())
			{
				Assert.True(UnityEngine.EventSystems.HostInput.Click(Program.Find("GameManager/Dialog/Dialog/window/Btn/button_ok")));
				for (int i = 0; i < 60; i++) Engine.Frame();
				RunUntil(() => !CNetworkRequest.isStatusConnecting && !CDialogMgr.IsOpen());
			}
			CNetworkRequest.StatusClear();
			return ok;
		}

		/// <summary>The active object whose path ends with i_Path; null if none.</summary>
		public GameObject Active(string i_Path)
		{
			foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				string full = t.name;
				for (var p = t.parent; p != null; p = p.parent) full = p.name + "/" + full;
				if (full.EndsWith("/" + i_Path)) return t.gameObject;
			}
			return null;
		}

		/// <summary>The player taps the object at i_Path once it shows.</summary>
		public void Tap(string i_Path)
		{
			RunUntil(() => Active(i_Path) != null);
			for (int i = 0; i < 10; i++) Engine.Frame();
			Assert.True(UnityEngine.EventSystems.HostInput.Click(Active(i_Path)), i_Path);
		}

		/// <summary>A quest cleared on the server without its battle on screen (the start, then the clear).</summary>
		public void ClearWithoutBattle(string i_Quest, string i_Battle)
		{
			Pick(i_Quest, i_Battle);
			Assert.True(Request(CNetworkRequest.ReqApiQuestStart(0, -1)));
			Assert.True(Request(CNetworkRequest.ReqApiQuestClear()));
		}

		/// <summary>The quest the player picked on the world map, as the quest detail leaves it in the battle work.</summary>
		public static void Pick(string i_Quest, string i_Battle)
		{
			CGameWork.m_BattleData = new CBattleData();
			CGameWork.m_BattleData.m_QuestGroupID = Group;
			CGameWork.m_BattleData.m_WorldID = World;
			CGameWork.m_BattleData.m_StageID = Stage;
			CGameWork.m_BattleData.m_QuestID = i_Quest;
			CGameWork.m_BattleData.m_BtlID = i_Battle;
		}

		/// <summary>
		/// From the quest detail to the battle, as Home runs it: the battle scene data (quest start,
		/// player record, units from the party, quest sure), the Battle scene, until its units stand; with the support the
		/// player took (an index of the support list), if any.
		/// </summary>
		public CBattle StartBattle(string i_Quest, string i_Battle, int i_Support = -1)
		{
			Pick(i_Quest, i_Battle);
			string bundles = Path.Combine(Application.persistentDataPath, "AssetBundles");
			Directory.CreateDirectory(bundles);
			File.WriteAllBytes(Path.Combine(bundles, "ene_slime_a_001.arc"), new byte[0]);
			File.WriteAllBytes(Path.Combine(bundles, "common_effects.arc"), new byte[0]);
			// The boot's resident bundles (common effects among them) are open, as after the boot.
			bool resident = false;
			CoroutineHandler.StartStaticCoroutine(Until(CResident.AssetLoad(), () => resident = true));
			RunUntil(() => resident);
			if (UnityEngine.Object.FindObjectOfType<Galvarex.DL.CAssetDownloader>() == null)
			{
				var downloader = new GameObject("AssetDownloader");
				UnityEngine.Object.DontDestroyOnLoad(downloader);
				downloader.AddComponent<Galvarex.DL.CAssetDownloader>();
			}
			Scenes.Register();
			// Home's battle setup (quest start, player record, units from the party, quest sure); Home's mode then
			// goes to the battle, whose scene is loaded here as the battle tests load it.
			CoroutineHandler.StartStaticCoroutine(Galvarex.Home.CHome.SetBattleSceneData(i_Support, false, false));
			RunUntil(() => CGameWork.m_SaveData != null && CGameWork.m_SaveData.m_bQuestSure);
			UnityEngine.SceneManagement.SceneManager.LoadScene("Battle", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			RunUntil(() => CBattle.m_Instance != null && CUnitManager.m_Instance != null && CUnitManager.m_Instance.m_bInitializeEnd);
			return CBattle.m_Instance;
		}

		/// <summary>The quest a clear unlocks, against an enemy the party can't stand (the first quest cleared
		/// beforehand): played to the defeat and the continue screen.</summary>
		public CBattle LoseBattle()
		{
			ClearWithoutBattle(BattleQuest, "qb_01_01_01");
			Assert.True(Request(CNetworkRequest.ReqApiQuestList(false)));
			var battle = StartBattle(NextQuest, "qb_01_01_03");
			Fight(battle);
			Assert.Equal(CWinCondition.BattleCondition.Lose, battle.m_WinCondition.m_NowCondition);
			RunUntil(() => Active("window/Btn/Btn_Retire") != null);
			return battle;
		}

		private static System.Collections.IEnumerator Until(System.Collections.IEnumerator i_Work, Action i_Done)
		{
			yield return i_Work;
			i_Done();
		}

		/// <summary>The player taps all-attack at each command until the battle ends (frames paced as the game's
		/// own waits on the wall clock need).</summary>
		public void Fight(CBattle i_Battle)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!(i_Battle.m_PvESequence.m_State is BattleEndState) && watch.ElapsedMilliseconds < 30000)
			{
				if (i_Battle.m_PvESequence.m_State is PlayerCommandState)
				{
					UnityEngine.EventSystems.HostInput.Click(Galvarex.Battle.UI.CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject);
				}
				Engine.Frame();
				Thread.Sleep(1);
			}
			Assert.True(i_Battle.m_PvESequence.m_State is BattleEndState, (i_Battle.m_PvESequence.m_State?.GetType().Name ?? "no state") + "\n" + s_Diagnose());
		}
	}
}
