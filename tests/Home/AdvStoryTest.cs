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
		public async System.Threading.Tasks.Task StoryPlaysMessagesInOrderTakesChoiceAndEnds()
		{
			// Played on a worker thread so a story that never ends fails the test instead of
			// stopping the run.
			var play = System.Threading.Tasks.Task.Run(PlayStory);
			var first = await System.Threading.Tasks.Task.WhenAny(play, System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(120)));
			Assert.True(first == play, "the story did not end");
			await play;
		}

		private void PlayStory()
		{
			Engine.Reset();
			Engine.RegisterScene("Adv", typeof(CAdv));

			byte[] script = new AdvScript()
				.Mes("Rena", "The gate opens.")
				.Mes("Rena", "Which way?")
				.Choice(1, "Left")
				.Choice(2, "Right")
				.ChoiceStart(1)
				.JumpUnless(1, 2, "left")
				.Mes("Rena", "We went right.")
				.Exit()
				.Label("left")
				.Mes("Rena", "We went left.")
				.Exit()
				.Build();
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "adv_test.bytes"), AdvScript.Pack("test.bin", script));

			CGameWork.m_AdvScriptPack		= new CPack("adv_test.bytes", UtDefine.EAssetBundleType.AdvScript);
			CGameWork.m_AdvScriptFileName	= "test.bin";
			CGameWork.m_AdvNextMode			= CGameWork.EAdvNextMode.Remove;

			// What the Adv scene holds besides CAdv: its message, screen message, choice, log,
			// menu, bust and monologue parts, there before the scene starts.
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> addParts = (scene, mode) =>
			{
				if (scene.name != "Adv") return;
				GameObject root = scene.GetRootGameObjects()[0];
				root.AddComponent<CAdvMes>();
				root.AddComponent<CAdvMesScreen>();
				root.AddComponent<CAdvChoice>();
				root.AddComponent<CAdvLog>();
				root.AddComponent<CAdvMenu>();
				root.AddComponent<CAdvBustMgr>();
				root.AddComponent<CAdvMonologue>();
			};
			SceneManager.sceneLoaded += addParts;
			bool ended = false;
			CAdv.SceneSetting(0, true, () => ended = true);

			var shown = new List<string>();
			bool chose = false;
			for (int frame = 0; frame < 3000 && !ended; frame++)
			{
				Engine.Frame();
				GameObject text = GameObject.Find(MesPath + "Text_Message_Mask/Text_Message");
				if (text != null && CAdvMes.IsNextJudge())
				{
					string line = HostInput.TextOf(text);
					if (shown.Count == 0 || shown[shown.Count - 1] != line) shown.Add(line);
					HostInput.Click(GameObject.Find(MesPath + "MojiSendBtn"));
				}
				GameObject right = GameObject.Find("Window_Select/Content_Select_Answer_List/Content_Select_Answer2");
				if (!chose && right != null && right.activeInHierarchy)
				{
					chose = HostInput.Click(right);
				}
			}

			SceneManager.sceneLoaded -= addParts;
			Assert.True(chose);
			Assert.Equal(new[] { "The gate opens.", "Which way?", "We went right." }, shown);
			Assert.True(ended);
			Assert.False(CAdv.IsPlaying());
		}
	}
}
