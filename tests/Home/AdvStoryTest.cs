using System.Collections.Generic;
using System.IO;
using Galvarex.Adv;
using Galvarex.Game;
using SelbeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Home
{
	[Collection("Engine")]
	public class AdvStoryTest
	{
		private const string MesPath = "Window_Message/Panel/Content_Message/";

		/// <summary>
		/// A story of our own, played by CAdv in the "Adv" scene: two lines, a choice of two,
		/// the line of the branch taken, then the end, which removes the scene and calls back.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task StoryPlaysMessagesInOrderTakesChoiceAndEnds()
		{
			return Play(() => PlayStory(Opening(), 1, 2, "Content_Select_Answer2", "We went right."));
		}

		/// <summary>
		/// Choice ids need not be 1, 2, ... in slot order: with ids 0 and 1, pressing the first
		/// button plays its effect on that button and the story goes on.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task ChoiceWithZeroBasedIdsTakesThePressedOne()
		{
			return Play(() => PlayStory(Opening(), 0, 1, "Content_Select_Answer1", "We went left."));
		}

		/// <summary>
		/// A voice wait (command 45) with no voice playing goes on at once, and the line after it
		/// is shown.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task LineAfterAVoiceWaitIsShown()
		{
			var opening = new AdvScript().Mes("Rena", "The gate opens.").Command(45).Mes("Rena", "Which way?");
			return Play(() => PlayStory(opening, 1, 2, "Content_Select_Answer2", "We went right."));
		}

		/// <summary>
		/// A message added to the one shown (MesAdd) appears after it in the same window.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task AddedMessageIsShownAfterTheFirst()
		{
			var opening = new AdvScript().Mes("Rena", "The gate opens.").MesAdd("Rena", "Which").MesAdd("Rena", " way?").Command(49);
			return Play(() => PlayStory(opening, 1, 2, "Content_Select_Answer2", "We went right."));
		}

		private const string StillPath = "Still/still_001/timeline_root/bg_root";

		/// <summary>
		/// A still zoomed to 150% stands half a unit nearer; an endless shake stopped, then a shake
		/// of 10 frames, leave it where it stood, at its depth, once the timed one has ended.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task ShakesOfAZoomedStillEndWhereItStood()
		{
			var story = new AdvScript().StillOpen("still_001").Command(StillZoom, 150, 0).VWait(2)
				.Command(StillShake, 20, 0, 0).VWait(10).Command(StillShake, 0, -1, 0)
				.Command(StillShake, 20, 10, 0).VWait(20).Mes("Rena", "Still.").Exit();
			return Play(() => PlayStill(story, new Dictionary<string, System.Action> {
				{ "Still.", () => AssertAt(new Vector3(0, 0, -0.5f), StillPath) } }));
		}

		/// <summary>
		/// A still standing 5 back moves by its offsets over 50, opposite to them, each move at
		/// its own depth; the two-stage ease (INTERNAL_Custom) goes as far as a plain one.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task StillMovesByItsOffsetsAtItsDepth()
		{
			var story = new AdvScript().Mes("Rena", "Look.").StillOpen("still_001")
				.Command(StillLocalMove, 75, -25, 0, -1).Command(StillLocalMove, 75, -25, 10, (int)DG.Tweening.Ease.INTERNAL_Custom)
				.VWait(20).Mes("Rena", "Moved.").Exit();
			return Play(() => PlayStill(story, new Dictionary<string, System.Action> {
				{ "Look.", () => InAdv("Still").transform.localPosition = new Vector3(0, 0, 5) },
				{ "Moved.", () => AssertAt(new Vector3(-3, 1, 0), StillPath) } }));
		}

		/// <summary>
		/// A still closed while it shakes takes its shake with it: the still opened next stands still.
		/// </summary>
		[Fact]
		public System.Threading.Tasks.Task StillClosedWhileShakingTakesItsShake()
		{
			var story = new AdvScript().StillOpen("still_001").Command(StillShake, 20, 0, 0).VWait(3)
				.Command(StillClose).StillOpen("still_002").VWait(5).Mes("Rena", "Still.").Exit();
			return Play(() => PlayStill(story, new Dictionary<string, System.Action> {
				{ "Still.", () => AssertAt(Vector3.zero, "Still/still_002/timeline_root/bg_root") } }));
		}

		private const byte StillClose = 67, StillShake = 69, StillLocalMove = 71, StillZoom = 72;

		private static void AssertAt(Vector3 expected, string path)
		{
			Vector3 at = InAdv(path).transform.localPosition;
			Assert.Equal(expected.x, at.x, 3);
			Assert.Equal(expected.y, at.y, 3);
			Assert.Equal(expected.z, at.z, 3);
		}

		// Plays the story; when a line is shown, runs its action (by the line's text), then taps on.
		private void PlayStill(AdvScript story, Dictionary<string, System.Action> atLine)
		{
			System.Func<bool> ended = StartStory(story.Build());
			var done = new List<string>();
			for (int frame = 0; frame < 3000 && !ended(); frame++)
			{
				Engine.Frame();
				GameObject text = InAdv(MesPath + "Text_Message_Mask/Text_Message");
				if (text != null && CAdvMes.IsNextJudge())
				{
					string line = HostInput.TextOf(text).Replace("\n", "");
					if (!done.Contains(line)) { done.Add(line); atLine[line](); }
					HostInput.Click(InAdv(MesPath + "MojiSendBtn"));
				}
			}
			Assert.Equal(atLine.Keys, done);
			Assert.True(ended());
		}

		private static AdvScript Opening()
		{
			return new AdvScript().Mes("Rena", "The gate opens.").Mes("Rena", "Which way?");
		}

		private static async System.Threading.Tasks.Task Play(System.Action story)
		{
			// Played on a worker thread so a story that never ends fails the test instead of
			// stopping the run.
			var play = System.Threading.Tasks.Task.Run(story);
			var first = await System.Threading.Tasks.Task.WhenAny(play, System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(120)));
			Assert.True(first == play, "the story did not end");
			await play;
		}

		// The active object at the end of path in the Adv scene.
		internal static GameObject InAdv(string path)
		{
			foreach (var t in Object.FindObjectsOfType<Transform>())
			{
				if (t.root.name != "Adv" || !t.gameObject.activeInHierarchy) continue;
				string full = t.name;
				for (var p = t.parent; p != null; p = p.parent) full = p.name + "/" + full;
				if (full.EndsWith("/" + path)) return t.gameObject;
			}
			return null;
		}

		private void PlayStory(AdvScript opening, int leftId, int rightId, string answer, string taken)
		{
			byte[] script = opening
				.Choice(leftId, "Left")
				.Choice(rightId, "Right")
				.ChoiceStart(1)
				.JumpUnless(1, rightId, "left")
				.Mes("Rena", "We went right.")
				.Exit()
				.Label("left")
				.Mes("Rena", "We went left.")
				.Exit()
				.Build();
			System.Func<bool> ended = StartStory(script);

			var shown = new List<string>();
			bool chose = false;
			for (int frame = 0; frame < 3000 && !ended(); frame++)
			{
				Engine.Frame();
				GameObject text = InAdv(MesPath + "Text_Message_Mask/Text_Message");
				if (text != null && CAdvMes.IsNextJudge())
				{
					// the window wraps long lines itself; the line as written is the text without breaks
					string line = HostInput.TextOf(text).Replace("\n", "");
					if (shown.Count == 0 || shown[shown.Count - 1] != line) shown.Add(line);
					HostInput.Click(InAdv(MesPath + "MojiSendBtn"));
				}
				GameObject pick = InAdv("Window_Select/Content_Select_Answer_List/" + answer);
				if (!chose && pick != null && pick.activeInHierarchy)
				{
					chose = HostInput.Click(pick);
				}
			}

			Assert.True(chose);
			Assert.Equal(new[] { "The gate opens.", "Which way?", taken }, shown);
			Assert.True(ended());
			Assert.False(CAdv.IsPlaying());
		}

		// Boots the game's manager and starts the script in the "Adv" scene; the function tells whether it has ended.
		private static System.Func<bool> StartStory(byte[] script)
		{
			Engine.Reset();
			Engine.RegisterScene("Adv", typeof(CAdv));
			// the game's resident manager first, as at boot (sound, fade, scenes, frame rate, input)
			Engine.RegisterScene("GameManager", typeof(CGameManager));
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			SceneManager.LoadScene("GameManager");
			Engine.Frame();

			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "adv_test.bytes"), AdvScript.Pack("test.bin", script));

			CGameWork.m_AdvScriptPack		= new CPack("adv_test.bytes", UtDefine.EAssetBundleType.AdvScript);
			CGameWork.m_AdvScriptFileName	= "test.bin";
			CGameWork.m_AdvNextMode			= CGameWork.EAdvNextMode.Remove;

			bool ended = false;
			CAdv.SceneSetting(0, true, () => ended = true);
			return () => ended;
		}
	}
}
