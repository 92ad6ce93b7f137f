using System.Collections.Generic;
using System.IO;
using Galvarex.Adv;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Home
{
	/// <summary>Home top's character talk (CHome.CharaTalk -> CAdv.SceneSettingCharaPlay): the Adv scene plays the talk
	/// script of the character's voice pack from chara.bytes.</summary>
	[Collection("Engine")]
	public class HomeTalkTest
	{
		/// <summary>The talk pack the app ships (app/StreamingAssets/chara.bytes): the script of the voice pack the
		/// characters and the heroine share, one line of the talk's category.</summary>
		internal static byte[] TalkPack()
		{
			return AdvScript.Pack("vo_pack_gc.bin", new AdvScript().TalkVoice(1).Exit().Build());
		}

		[Fact]
		public void TheHeroinesTalkPlaysHerHomeLineFromTheAppsPackAndEnds()
		{
			string root = Path.Combine(Path.GetTempPath(), "gx-talk-" + System.Guid.NewGuid().ToString("N"));
			string oldRoot = System.Environment.GetEnvironmentVariable("GALVAREX_DATA");
			System.Environment.SetEnvironmentVariable("GALVAREX_DATA", root);
			var started = new List<string>();
			System.Action<string, long, float> onStart = (cue, length, volume) => started.Add(cue);
			CriAtomExPlayer.Started += onStart;
			try
			{
				Program.InstallApp();
				Assert.Equal(TalkPack(), File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "chara.bytes")));
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
				((System.Collections.IList)typeof(SelbeDex.CScene).GetField("m_DataList", flags).GetValue(null)).Clear();
				using var f = new Galvarex.Tests.Gacha.StoreFixture();
				foreach (string table in new[] { "heroine.json", "heroine_setting.json", "character_voice_pack.json", "character_voice.json" })
					CMasterData.ReLoad(table, SelbeDex.CSecurity.Encry(f.Server.Master.Text(table)));
				Engine.RegisterScene("Adv", typeof(CAdv));

				// As Home top's talk does for the heroine (hrn_01, a fresh player's first character): her voice packs.
				var packs = new List<string> { DHeroineSetting.GetData(DHeroine.GetData("hrn_01").m_sHeroineSetID[0]).m_sVoPackID };
				CAdv.SceneSettingCharaPlay(0, "hrn_01", 0, packs, CGameVoice.Category.home, new List<(string, string, bool)>());
				bool played = false;
				for (int frame = 0; frame < 300 && !(played && !CAdv.IsPlaying()); frame++)
				{
					Engine.Frame();
					played |= CAdv.IsPlaying();
				}
				Assert.True(played, string.Join("\n", f.Log));
				Assert.Contains("vo_pack_gc_home_001", started);
				Assert.True(f.Log.Count == 0, string.Join("\n", f.Log));
			}
			finally
			{
				CriAtomExPlayer.Started -= onStart;
				System.Environment.SetEnvironmentVariable("GALVAREX_DATA", oldRoot);
			}
		}
	}
}
