using System.Collections.Generic;
using System.IO;
using Galvarex.Adv;
using Galvarex.Game;
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestStoryTest
	{
		/// <summary>The story the story quest plays, as the app ships it (app/StreamingAssets/adv_main01.bytes).</summary>
		internal static byte[] StoryPack()
		{
			byte[] script = new Galvarex.Tests.Home.AdvScript()
				.Mes("Rena", "A voice calls from beyond the gate.")
				.Mes("Rena", "Do we answer it?")
				.Choice(1, "Answer")
				.Choice(2, "Stay silent")
				.ChoiceStart(1)
				.JumpUnless(1, 1, "silent")
				.Mes("Kai", "We answer, and the gate opens.")
				.Exit()
				.Label("silent")
				.Mes("Kai", "We keep quiet and wait.")
				.Exit()
				.Build();
			return Galvarex.Tests.Home.AdvScript.Pack("story_01_01_02.bin", script);
		}

		private const string MesPath = "Window_Message/Panel/Content_Message/";

		/// <summary>
		/// The story quest from the world map: no battle, so its story plays in the Adv scene from
		/// the app's script pack (two lines, a choice, the line of the branch taken, the end), then
		/// the quest clear, the story quest cleared on the server with its exp, and the story in the library.
		/// </summary>
		[Fact]
		public void StoryQuestPlaysItsScriptWithAChoiceAndIsCleared()
		{
			using var f = new QuestFixture();
			Assert.Equal(StoryPack(), File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "adv_main01.bytes")));
			// The quest detail's decision for a quest with no battle, then Home's battle start mode.
			Scenes.Register();
			Pick(StoryQuest, "qb_01_01_02");
			Galvarex.Home.CHome.GoBattleContinueData(false);
			Galvarex.Home.CHome.GoBattleSceneSetting(false);

			var shown = new List<string>();
			bool chose = false;
			for (int frame = 0; frame < 6000 && f.Account.Quest(StoryQuest).Cleared == 0; frame++)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
				GameObject text = f.Active(MesPath + "Text_Message_Mask/Text_Message");
				if (text != null && CAdvMes.IsNextJudge())
				{
					string line = UnityEngine.EventSystems.HostInput.TextOf(text).Replace("\n", "");
					if (shown.Count == 0 || shown[shown.Count - 1] != line) shown.Add(line);
					UnityEngine.EventSystems.HostInput.Click(f.Active(MesPath + "MojiSendBtn"));
				}
				GameObject answer = f.Active("Window_Select/Content_Select_Answer_List/Content_Select_Answer1");
				if (!chose && answer != null)
				{
					chose = UnityEngine.EventSystems.HostInput.Click(answer);
				}
			}

			Assert.True(chose, "shown: " + string.Join(" | ", shown) + "\n" + string.Join("\n", f.Log));
			Assert.Equal(new[] { "A voice calls from beyond the gate.", "Do we answer it?", "We answer, and the gate opens." }, shown);
			Assert.Equal(1, f.Account.Quest(StoryQuest).Cleared);
			Assert.Equal(20, f.Account.RankExp);
			// The story library then lists the story the quest played (its book row, released by the story seen).
			Assert.True(f.Request(Galvarex.Network.CNetworkRequest.ReqApiBookStory()));
			Assert.Contains(Galvarex.Home.CStoryLibrary.mRegisteredStories, b => b.id == "story_01_01_02");
		}
	}
}
