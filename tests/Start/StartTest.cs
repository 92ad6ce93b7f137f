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
	/// <summary>The start as host/ runs it: GameManager, BootLoad, Logo, OpMovie, Entry, Title.</summary>
	[Collection("Engine")]
	public class StartTest
	{
		static bool RunUntil(List<string> loaded, string scene)
		{
			for (int i = 0; i < 9000 && !loaded.Contains(scene); i++) Engine.Frame();
			return loaded.Contains(scene);
		}

		/// <summary>CScene keeps its scene list for the whole process (a Unity player starts once):
		/// the start begins from an empty one, as other tests may have left theirs.</summary>
		static void FreshSceneList()
		{
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			((System.Collections.IList)typeof(SelbeDex.CScene).GetField("m_DataList", flags).GetValue(null)).Clear();
			((System.Collections.IList)typeof(SelbeDex.CScene).GetField("m_DeleteWork", flags).GetValue(null)).Clear();
			typeof(SelbeDex.CScene).GetField("m_ModeChangeAddTaskNg", flags).SetValue(null, false);
			SelbeDex.CScene.IsModeChangePlaying = false;
		}

		/// <summary>Runs the start as host/ does, on a fresh data root with the app installed and the
		/// stand-in server, up to the Entry scene, then the check. Objects are looked up as host/ does
		/// (Program.Find: existing active objects only).</summary>
		static void RunStart(StandInServer server, Action<List<string>> check)
		{
			string oldRoot = Environment.GetEnvironmentVariable("GALVAREX_DATA");
			string oldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
			string root = Path.Combine(Path.GetTempPath(), "gx-start-" + Guid.NewGuid().ToString("N"));
			var loaded = new List<string>();
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => loaded.Add(scene.name);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", root);
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", server.Url);
			try {
				Engine.Reset();
				FreshSceneList();
				Program.InstallApp();
				Scenes.Register();
				SceneManager.sceneLoaded += onLoaded;
				SceneManager.LoadScene("GameManager");

				Assert.True(RunUntil(loaded, "Entry"), string.Join(",", loaded));
				check(loaded);
			}
			finally {
				SceneManager.sceneLoaded -= onLoaded;
				Engine.Reset();
				Environment.SetEnvironmentVariable("GALVAREX_DATA", oldRoot);
				Environment.SetEnvironmentVariable("GALVAREX_SERVER", oldServer);
				try { Directory.Delete(root, true); } catch (IOException) { }
			}
		}

		// One start a process: the game's statics (CScene's list, the managers' instances) live as
		// long as the process, as in a Unity player.
		[Fact]
		public void GameManagerReachesTitleOnAFreshDataRoot_EntryRetriesAfterAServerError()
		{
			using var server = new StandInServer();
			server.Faults["/pass/entry/index"] = 500;
			RunStart(server, loaded => {
				// The entry request fails: Entry holds behind the retry dialog.
				for (int i = 0; i < 150; i++) Engine.Frame();
				Assert.DoesNotContain("Title", loaded);
				GameObject retry = Program.Find("GameManager/Dialog/Dialog/window/Btn/button_ok");
				Assert.NotNull(retry);

				server.Faults.Clear();
				Assert.True(HostInput.Click(retry));
				Assert.True(RunUntil(loaded, "Title"), string.Join(",", loaded));
				Engine.Frame();

				Assert.Equal(new[] { "GameManager", "BootLoad", "Logo", "OpMovie", "Entry", "Title" }, loaded);
				lock (server.Paths) Assert.Equal(2, server.Paths.FindAll(p => p == "/pass/entry/index").Count);
				Assert.NotNull(Galvarex.Title.CTitle.m_Instance);
				Assert.NotNull(Program.Find("Title/m_MainTrans/Title_Base/Title_Objects/Btn_start"));
			});
		}
	}
}
