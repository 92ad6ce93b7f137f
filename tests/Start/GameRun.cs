using System;
using System.Collections.Generic;
using System.IO;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Start
{
	/// <summary>One start of the game as host/ runs it, on a data root and against a stand-in server, driven as a
	/// player drives host/: click and type on existing active objects (Program.Find), frames between.</summary>
	sealed class GameRun : IDisposable
	{
		public const string StartButton = "Title/m_MainTrans/Title_Base/Title_Objects/Btn_start";
		public const string DialogOk = "GameManager/Dialog/Dialog/window/Btn/button_ok";
		public const string Terms = "TermsOfService/Window_Dialg_Agreement/window/";
		public const string NameWindow = "UserCheck/Titl_PlayerName/";

		public readonly List<string> Loaded = new List<string>();
		readonly string m_OldRoot = Environment.GetEnvironmentVariable("GALVAREX_DATA");
		readonly string m_OldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
		readonly UnityEngine.Events.UnityAction<Scene, LoadSceneMode> m_OnLoaded;

		/// <summary>A fresh data root under the temp folder.</summary>
		public static string NewRoot() { return Path.Combine(Path.GetTempPath(), "gx-run-" + Guid.NewGuid().ToString("N")); }

		/// <summary>Starts the game on the data root and runs it to Title.</summary>
		public GameRun(string root, StandInServer server)
		{
			m_OnLoaded = (scene, mode) => Loaded.Add(scene.name);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", root);
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", server.Url);
			Engine.Reset();
			FreshStatics();
			Program.InstallApp();
			Scenes.Register();
			SceneManager.sceneLoaded += m_OnLoaded;
			SceneManager.LoadScene("GameManager");
			Until("Title");
		}

		/// <summary>What lives as long as a Unity player process starts empty, as in a new process: CScene's list,
		/// the master tables, the player's data, the download lists and the login bonuses to show.</summary>
		static void FreshStatics()
		{
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			((System.Collections.IList)typeof(SelbeDex.CScene).GetField("m_DataList", flags).GetValue(null)).Clear();
			((System.Collections.IList)typeof(SelbeDex.CScene).GetField("m_DeleteWork", flags).GetValue(null)).Clear();
			typeof(SelbeDex.CScene).GetField("m_ModeChangeAddTaskNg", flags).SetValue(null, false);
			SelbeDex.CScene.IsModeChangePlaying = false;
			for (int i = 0; i < Galvarex.MD.CMasterData.GetInitializeLoadMax; i++)
				Galvarex.MD.CMasterData.GetWork(i)?.Initialize(SelbeDex.Json.JsonNode.Parse("[]"));
			((System.Collections.IList)typeof(Galvarex.Title.CLoginBonus).GetField("mAvailableLoginBonus", flags).GetValue(null)).Clear();
			typeof(Galvarex.Title.CLoginBonus).GetField("mLoginBonusIsRunning", flags).SetValue(null, false);
			Galvarex.Game.CGameWork.m_PlayerData = new Galvarex.Game.CPlayerData();
			Galvarex.Game.CGameWork.m_TutorialProgress.Clear();
			Galvarex.DL.CDownloadData.m_MasterFileList.Clear();
			Galvarex.DL.CDownloadData.m_MasterServerList.Clear();
			Galvarex.DL.CDownloadData.m_MasterUpdateList.Clear();
		}

		/// <summary>Runs frames until the scene has loaded (again, if it loaded before); one frame more for its Start.</summary>
		public void Until(string scene, int max = 9000)
		{
			int before = Loaded.FindAll(s => s == scene).Count;
			for (int i = 0; i < max && Loaded.FindAll(s => s == scene).Count == before; i++) Engine.Frame();
			Assert.True(Loaded.FindAll(s => s == scene).Count > before, scene + " not reached: " + string.Join(",", Loaded));
			Engine.Frame();
		}

		public void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

		/// <summary>Runs frames until the active object at the path exists.</summary>
		public GameObject WaitFor(string path, int max = 3000)
		{
			GameObject go = null;
			for (int i = 0; i < max && (go = Program.Find(path)) == null; i++) Engine.Frame();
			Assert.True(go != null, path + " not shown: " + string.Join(",", Loaded));
			return go;
		}

		public void Click(string path) { Assert.True(HostInput.Click(WaitFor(path))); Frames(10); }
		public void Type(string path, string text) { Assert.True(HostInput.Type(WaitFor(path), text)); Frames(5); }

		/// <summary>The text shown at the path (HostInput.TextOf), once it shows.</summary>
		public string Text(string path) { return HostInput.TextOf(WaitFor(path)); }

		/// <summary>Title's start on a new account: terms agreed, a name entered and confirmed, the tutorial skipped,
		/// the download agreed, to the login bonus over Home.</summary>
		public void SignUp(string name)
		{
			Click(StartButton);
			Click(Terms + "Btn_Agreement/button_agreement");
			Click(Terms + "Btn/button_ok");
			Name(name);
		}

		/// <summary>The name entered and confirmed, the tutorial skipped, the download agreed, to Home.</summary>
		public void Name(string name)
		{
			Type(NameWindow + "Object/Window_HeroName/Input_Field", name);
			Click(NameWindow + "Object/Window_HeroName/button_OK");
			Click(NameWindow + "Window_NameInput_Complete/window/Btn/button_ok");
			ClickDialog();   // the tutorial: skip
			ClickDialog();   // the download: OK
			Until("Home");
		}

		/// <summary>The login bonus over Home closed as host/ closes it: its screen tapped, its page played to the total's
		/// dialog, that dialog's OK, then Information's Back.</summary>
		public void CloseLoginBonus()
		{
			Click("LoginBonus/mCanvasBase/TouchScreen");
			Frames(90);
			Click("LoginBonus/mCanvasDialog/SafeArea/Window_Dialog_Total_Bonus_Confirm/window/Btn/button_ok");
			CloseInformation();
		}

		/// <summary>Information, over Home's top on its first visit, left by its Back once its list has come.</summary>
		public void CloseInformation() { WaitFor("Information/Header/Btn_Back"); Frames(30); Click("Information/Header/Btn_Back"); }

		/// <summary>Clicks the first button of the game's dialog and runs frames until it has closed.</summary>
		public void ClickDialog()
		{
			Click(DialogOk);
			for (int i = 0; i < 300 && Program.Find(DialogOk) != null; i++) Engine.Frame();
		}

		public void Dispose()
		{
			SceneManager.sceneLoaded -= m_OnLoaded;
			Engine.Reset();
			Environment.SetEnvironmentVariable("GALVAREX_DATA", m_OldRoot);
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", m_OldServer);
		}
	}
}
