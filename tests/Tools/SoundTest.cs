using System.Collections.Generic;
using System.IO;
using Galvarex.Game;
using Galvarex.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Tools
{
	/// <summary>Sound through CSound and the CRI stand-in: cue sheets from the app's Sound/ folder, each cue's
	/// length from its sheet, the volume from the player's saved settings.</summary>
	[Collection("Engine")]
	public class SoundTest
	{
		private readonly List<(string cue, long length, float volume)> m_Started = new List<(string, long, float)>();

		/// <summary>Cue sheets as the app ships them in StreamingAssets/Sound (.acb/.awb, listed in the app's
		/// StreamingAssetFileList), each with the stand-in's list of its cue and length.</summary>
		internal static void Sheets(params (string name, string cue, long lengthMs)[] sheets)
		{
			string dir = Path.Combine(Application.streamingAssetsPath, "Sound");
			Directory.CreateDirectory(dir);
			var list = new List<string>();
			foreach (var (name, cue, lengthMs) in sheets)
			{
				File.WriteAllBytes(Path.Combine(dir, name + ".acb"), new byte[0]);
				File.WriteAllBytes(Path.Combine(dir, name + ".awb"), new byte[0]);
				File.WriteAllText(Path.Combine(dir, name + ".acb.json"), "{\"cues\":[{\"name\":\"" + cue + "\",\"id\":0,\"length\":" + lengthMs + "}]}");
				list.Add("Sound/" + name + ".acb");
				list.Add("Sound/" + name + ".awb");
			}
			Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "Resources"));
			File.WriteAllLines(Path.Combine(Engine.DataRoot, "Resources", "StreamingAssetFileList.txt"), list);
		}

		private static void Boot(params (string name, string cue, long lengthMs)[] more)
		{
			Engine.Reset();
			var sheets = new List<(string, string, long)> { ("BGM", "BGM_000060", 90000), ("dal_kagya_001_01", "dal_kagya_001_01_sys01_001", 1500) };
			sheets.AddRange(more);
			Sheets(sheets.ToArray());
			Engine.RegisterScene("GameManager", typeof(CGameManager));
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			SceneManager.LoadScene("GameManager");
			Engine.Frame();
			CResident.LoadSound();
		}

		[Fact]
		public void BgmAndVoicePlayForTheirLengthAtTheSavedVolume()
		{
			string oldRoot = System.Environment.GetEnvironmentVariable("GALVAREX_DATA");
			System.Environment.SetEnvironmentVariable("GALVAREX_DATA", Path.Combine(Path.GetTempPath(), "gx-sound-" + System.Guid.NewGuid().ToString("N")));
			Boot();
			// the player's settings, saved and read back as at start (the save folder as Title makes it)
			SelbeDex.CFile.MakeDirectory(SelbeDex.CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY);
			CGameWork.m_OptionData.Default();
			CGameWork.m_OptionData.m_BgmVolume = 0.3f;
			CGameWork.m_OptionData.m_VoiceVolume = 0.8f;
			CGameWork.SaveOptionData();
			CGameWork.m_OptionData.Default();
			CGameWork.LoadOptionData();
			System.Action<string, long, float> onStart = (cue, length, volume) => m_Started.Add((cue, length, volume));
			CriAtomExPlayer.Started += onStart;
			try
			{
				CSound.PlayBGM(0, 60);
				long sheet = CSound.LoadVoice("dal_kagya_001_01");
				long voice = CSound.PlayVoice(sheet, "dal_kagya_001_01_sys01_001");
				Engine.RunFrames(2);
				Assert.Equal(new[] { ("BGM_000060", 90000L, 0.3f), ("dal_kagya_001_01_sys01_001", 1500L, 0.8f) }, m_Started);
				Assert.Equal(1500, CSound.GetLengthVoice(sheet, "dal_kagya_001_01_sys01_001"));
				Assert.True(CSound.IsPlayingVoice(voice));

				// 1.5 s of game time (45 frames at 30 per second): the voice has ended, the looping BGM plays on
				Engine.RunFrames(46);
				Assert.False(CSound.IsPlayingVoice(voice));
				Assert.True(CSound.IsPlayingBGM(0));
			}
			finally
			{
				CriAtomExPlayer.Started -= onStart;
				CSound.AllStop();
				Engine.Reset();
				System.Environment.SetEnvironmentVariable("GALVAREX_DATA", oldRoot);
			}
		}

		[Fact]
		public void BgmOnTheSecondChannelLeavesTheFirstPlaying()
		{
			string oldRoot = System.Environment.GetEnvironmentVariable("GALVAREX_DATA");
			System.Environment.SetEnvironmentVariable("GALVAREX_DATA", Path.Combine(Path.GetTempPath(), "gx-sound-" + System.Guid.NewGuid().ToString("N")));
			Boot(("BGM_Boot", "BGM_000061", 60000));
			try
			{
				// as a special skill plays its music on channel 1 over the muted battle music, then stops it
				CSound.PlayBGM(0, 60);
				CSound.SetVolumeBGM(0, 0);
				CSound.PlayBGM(1, "BGM_000061", 100, true);
				Engine.RunFrames(2);
				Assert.True(CSound.IsPlayingBGM(1));
				CSound.SetVolumeBGM(0, 1);
				CSound.StopBGM(1);
				Engine.RunFrames(2);
				Assert.True(CSound.IsPlayingBGM(0));
				Assert.False(CSound.IsPlayingBGM(1));
			}
			finally
			{
				CSound.AllStop();
				Engine.Reset();
				System.Environment.SetEnvironmentVariable("GALVAREX_DATA", oldRoot);
			}
		}
	}
}
