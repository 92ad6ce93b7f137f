using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Start
{
	/// <summary>The start as host/ runs it: GameManager, BootLoad, Logo, OpMovie, Entry, Title.</summary>
	[Collection("Engine")]
	public class StartTest
	{
		[Fact]
		public void GameManagerReachesTitleOnAFreshDataRoot()
		{
			string oldRoot = Environment.GetEnvironmentVariable("GALVAREX_DATA");
			string root = Path.Combine(Path.GetTempPath(), "gx-start-" + Guid.NewGuid().ToString("N"));
			var loaded = new List<string>();
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => loaded.Add(scene.name);
			Environment.SetEnvironmentVariable("GALVAREX_DATA", root);
			try {
				Engine.Reset();
				Scenes.Register();
				SceneManager.sceneLoaded += onLoaded;
				SceneManager.LoadScene("GameManager");
				// 100 s of game time at most; the logo and the opening movie take a few seconds.
				for (int i = 0; i < 3000 && !loaded.Contains("Title"); i++) Engine.Frame();
				Engine.Frame();

				Assert.Equal(new[] { "GameManager", "BootLoad", "Logo", "OpMovie", "Entry", "Title" }, loaded);
				Assert.NotNull(Galvarex.Title.CTitle.m_Instance);
				Assert.NotNull(GameObject.Find("Title_Objects/Btn_start"));
			}
			finally {
				SceneManager.sceneLoaded -= onLoaded;
				Engine.Reset();
				Environment.SetEnvironmentVariable("GALVAREX_DATA", oldRoot);
				try { Directory.Delete(root, true); } catch (IOException) { }
			}
		}
	}
}
