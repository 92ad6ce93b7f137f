using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
		/// <summary>Stands in for the entry server: /pass/entry/index answers with the API url.</summary>
		sealed class EntryServer : IDisposable
		{
			readonly HttpListener m_Listener = new HttpListener();
			public readonly string Url;
			public readonly List<string> Paths = new List<string>();
			/// <summary>HTTP status of the entry answer; 200 answers with the url.</summary>
			public volatile int EntryStatus = 200;

			public EntryServer()
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				m_Listener.Prefixes.Add(Url + "/");
				m_Listener.Start();
				new Thread(Serve) { IsBackground = true }.Start();
			}

			void Serve()
			{
				while (m_Listener.IsListening) {
					HttpListenerContext context;
					try { context = m_Listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
					lock (Paths) Paths.Add(context.Request.Url.AbsolutePath);
					bool entry = context.Request.Url.AbsolutePath == "/pass/entry/index";
					byte[] body = Encoding.UTF8.GetBytes(!entry ? "{}" : EntryStatus == 200 ? "{\"url\":\"" + Url + "\"}" : "{\"error_code\":\"SYS_500\"}");
					context.Response.StatusCode = entry ? EntryStatus : 200;
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}

			public void Dispose() { m_Listener.Stop(); m_Listener.Close(); }
		}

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

		/// <summary>Runs the start as host/ does, on a fresh data root, up to the Entry scene, then
		/// the check; the player skips the opening movie (not on this machine: no StreamingAssets)
		/// with a tap, which COpMovie takes after two seconds. Objects are looked up as host/ does
		/// (Program.Find: existing active objects only).</summary>
		static void RunStart(EntryServer server, Action<List<string>> check)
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
				Scenes.Register();
				SceneManager.sceneLoaded += onLoaded;
				SceneManager.LoadScene("GameManager");

				Assert.True(RunUntil(loaded, "OpMovie"), string.Join(",", loaded));
				for (int i = 0; i < 70; i++) Engine.Frame();
				Assert.True(HostInput.Click(Program.Find("OpMovie/m_TapBtn")));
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
			using var server = new EntryServer { EntryStatus = 500 };
			RunStart(server, loaded => {
				// The entry request fails: Entry holds behind the retry dialog.
				for (int i = 0; i < 150; i++) Engine.Frame();
				Assert.DoesNotContain("Title", loaded);
				GameObject retry = Program.Find("GameManager/Dialog/Dialog/window/Btn/button_ok");
				Assert.NotNull(retry);

				server.EntryStatus = 200;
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
