using System.Collections.Generic;
using System.IO;
using Galvarex.Adv;
using Galvarex.AdvTester;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.Tests.Home;
using Galvarex.Tests.Quest;
using SelbeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Tools
{
	/// <summary>The ADV script tester: a story's ScriptTester command (123) loads Adv_ScriptTester into the Adv scene;
	/// its command buttons (ModeChange, wired in the prefab) slide the panels; the script reloads from its start.</summary>
	[Collection("Engine")]
	public class AdvScriptTesterTest
	{
		private const string MesPath = "Window_Message/Panel/Content_Message/";

		private static float PanelX(CAdvScriptTester tester, string field) =>
			((Transform)typeof(CAdvScriptTester).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.GetValue(tester)).localPosition.x;

		/// <summary>Plays frames, reading each line shown and sending it on, until the given line is shown.</summary>
		private static void PlayUntilShown(List<string> shown, string line)
		{
			for (int frame = 0; frame < 600 && (shown.Count == 0 || shown[shown.Count - 1] != line); frame++)
			{
				Engine.Frame();
				GameObject text = AdvStoryTest.InAdv(MesPath + "Text_Message_Mask/Text_Message");
				if (text == null || !CAdvMes.IsNextJudge()) continue;
				string s = HostInput.TextOf(text).Replace("\n", "");
				if (shown.Count == 0 || shown[shown.Count - 1] != s) shown.Add(s);
				if (s != line) HostInput.Click(AdvStoryTest.InAdv(MesPath + "MojiSendBtn"));
			}
		}

		/// <summary>The developers' story the app ships (app/StreamingAssets/adv_debug.bytes): a line, the tester's
		/// command, a line, the end. The quest "Script Tester" (qq_01_01_04) plays it.</summary>
		internal static byte[] TesterPack()
		{
			byte[] script = new AdvScript()
				.Mes("Rena", "Before the tester.")
				.Command(123)
				.Mes("Rena", "With the tester.")
				.Exit()
				.Build();
			return AdvScript.Pack("script_tester.bin", script);
		}

		[Fact]
		public void ScriptCommandOpensTheTesterItsPanelsSwitchAndTheScriptReloads()
		{
			using var f = new QuestFixture();
			try { PlayWithTester(f); }
			finally
			{
				CAdv.m_isDebugMode = false;
				CSound.AllStop();
			}
		}

		private void PlayWithTester(QuestFixture f)
		{
			Assert.Equal(TesterPack(), File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "adv_debug.bytes")));
			Scenes.Register();
			// The quest detail's decision for the story quest, then Home's battle start mode.
			QuestFixture.Pick("qq_01_01_04", "qb_01_01_04");
			CHome.GoBattleContinueData(false);
			CHome.GoBattleSceneSetting(false);

			var errors = new List<string>();
			System.Action<LogType, string> onLog = (type, message) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(message); };
			Engine.Logged += onLog;
			QuestFixture.RunUntil(() => AdvStoryTest.InAdv(MesPath + "Text_Message_Mask/Text_Message") != null);
			var shown = new List<string>();
			PlayUntilShown(shown, "With the tester.");
			Engine.Logged -= onLog;
			Assert.True(shown.Count == 2, string.Join("\n", errors));
			Assert.Equal(new[] { "Before the tester.", "With the tester." }, shown);

			// loaded under the Adv scene's root, in debug mode
			var tester = Object.FindObjectOfType<CAdvScriptTester>();
			Assert.NotNull(tester);
			Assert.Equal("Adv_ScriptTester", tester.name);
			Assert.Equal("Adv", tester.transform.root.name);
			Assert.True(CAdv.m_isDebugMode);

			// the bust command from none open: its panel slides in, the others park
			tester.ModeChange(2);
			Engine.RunFrames(30);
			Assert.Equal(350f, PanelX(tester, "m_Bust_Panel"), 1);
			Assert.Equal(-300f, PanelX(tester, "m_BG_Panel"), 1);
			// another command while one is open: all park
			tester.ModeChange(3);
			Engine.RunFrames(30);
			Assert.Equal(-300f, PanelX(tester, "m_Bust_Panel"), 1);
			Assert.Equal(-300f, PanelX(tester, "m_Screen_Panel"), 1);
			// the same command again: all close
			tester.ModeChange(3);
			Engine.RunFrames(30);
			Assert.Equal(0f, PanelX(tester, "m_Screen_Panel"), 1);
			Assert.Equal(0f, PanelX(tester, "m_Bust_Panel"), 1);

			// the voice panel plays its first entry's voice (the app's sheet Sound/dal_kagya_001_01), for its length
			tester.PlayVoice();
			Engine.RunFrames(2);
			Assert.True(CAdvVoice.IsPlaying());
			Engine.RunFrames(46);
			Assert.False(CAdvVoice.IsPlaying());

			// the screen move (the story's screen command): the map's camera moves 1/35 of the offset from its base
			CAdvScreen.ScreenMove(70, 35, 0.5f, DG.Tweening.Ease.Linear);
			Engine.RunFrames(20);
			Assert.Equal(new Vector3(2, 5, -10), CAdvMapMgr.GetCameraTrs().localPosition);

			// the builder's list: a new cell goes in above its add button
			tester.AddBuilderCell();
			Transform content = tester.transform.Find("Canvas/MainPanel/Builder/Panel/Image/Scroll View/Viewport/Content");
			Assert.Equal(2, content.childCount);
			Assert.Equal("AddButton", content.GetChild(1).name);

			// the tester's reload: the script plays again from its start
			CAdv.ScriptReload("");
			shown.Clear();
			PlayUntilShown(shown, "Before the tester.");
			Assert.Equal(new[] { "Before the tester." }, shown);
		}
	}
}
