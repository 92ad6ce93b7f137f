/*
 * Sends character growth requests through CNetworkRequest to a GrowthSession and checks two
 * things: the client state filled by the game's response handlers, and the server-side account.
 * The requests cover enhancement, skill up, rebuild, ex rebuild, voice release, image choice and
 * expiry. Each test builds a session, adds characters and items to its account, and then calls
 * ToGame to hand that state to the client. Run sends a request expecting success, while Refused
 * returns the error code. The expected numbers follow from the master data the session loads: exp
 * per material, the level table, caps and coin costs.
 */
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.Network;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Growth
{
	/// <summary>The character jobs through the game's own requests and response handlers, against the stand-in.</summary>
	[Collection("Engine")]
	public class CharacterGrowthTest
	{
		[Fact]
		public void EnhancementSpendsExpMaterialsAndCoinsAndLevelsUpOnTheExpTable()
		{
			using var s = new GrowthSession();
			// AddCharacter returns the server record; its possession_id is the key every client
			// request uses.
			string pid = (string)s.AddCharacter("chr901")["possession_id"];
			s.Account.AddItem("mat02010001", 5);
			s.ToGame();

			// The material list names one entry per unit spent, so passing the ID twice uses two
			// of the five owned.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterReinforce(pid, new[] { "mat02010001", "mat02010001" })));

			// 250 qty × 1.2 ("type_all") = 300 a unit: 600 exp reaches level 4 (50·4·3); 100 OP a unit at level 1
			Assert.Equal(1, CCharacterEnhancement.m_BeforeCharacter.m_Lv);
			Assert.Equal(4, CCharacterEnhancement.m_AfterCharacter.m_Lv);
			Assert.Equal(600, CCharacterEnhancement.m_AfterCharacter.m_Exp);
			Assert.Equal(4, CCharacters.Get_ByPossID(pid).m_Lv);
			// The client's item count and the server account must both drop from 5 to 3; a
			// mismatch means the response handler and the server disagree.
			Assert.Equal(3, s.GameItem("mat02010001"));
			Assert.Equal(100000 - 200, CGameWork.m_PlayerData.m_Coins);
			Assert.Equal(3, s.Account.Item("mat02010001"));

			// the result screen as the enhancement screen opens it, on its (blank) prefab
			bool chr, skill, rebuild, ex;
			CCharacterEnhancement.CheckEnhancement(out chr, out skill, out rebuild, out ex);
			// The result prefab is loaded by name and bundle type. CEnhancementResult is then
			// attached and initialised with the character ID and the success text recorded by the
			// last enhancement.
			GameObject ui = SelbeDex.CResource.LoadPrefab("Strengthen_Result_Character.prefab", "Strengthen_Result_Character", null, SelbeDex.UtDefine.EAssetBundleType.UI_Chara_Strength);
			var result = ui.AddComponent<CEnhancementResult>();
			result.InitCharacter(new CEnhancementResult.CharaParam { m_strID = "chr901", m_strSuccess = CCharacterEnhancement.m_strSuccess }, null);
			result.Open();
			Engine.RunFrames(2);
			// what it shows as it opens: the exp gained and the level before, of its cap (the gauge to the level
			// after runs with the character's voice scene)
			string results = "Strengthen_Result_Character/Contents_R/Base/Results/";
			Assert.Equal("600", Program.Find(results + "Contents_01/Img_Txt_Get_Exp/Num_Get_Exp_Num").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("1/5", Program.Find(results + "Contents_02/Content_Paramater/Lv/Base/Content_Status/Num_Total_Before").GetComponent<TMPro.TextMeshProUGUI>().text);

			// the heroine's costs are those of her setting's rarity (heroine_set_id_table), as the screen previews them
			string heroine = (string)s.AddCharacter("hrn901", heroine: 1)["possession_id"];
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterReinforce(heroine, new[] { "mat02010001" })));
			Assert.Equal(100000 - 200 - 100, CGameWork.m_PlayerData.m_Coins);
		}

		[Fact]
		public void SkillUpRebuildAndExRebuildSpendTheirStepsMaterials()
		{
			using var s = new GrowthSession();
			string pid = (string)s.AddCharacter("chr901", exp: 1000)["possession_id"];   // level 5: the first cap
			// The second copy is pushed to rebuild 4 with a large exp. Derive then recomputes its
			// derived fields from master data, which is why its cap reads 60 before the ex
			// rebuild.
			var last = s.AddCharacter("chr901");
			last["rebuild"] = 4; last["exp"] = 500000;
			GameServer.Growth.Derive(s.Server.Master, last);
			s.Account.AddItem("mat05010001", 2);
			s.Account.AddItem("mat04010001", 3);
			s.Account.AddItem("mat04020001", 1);
			s.ToGame();

			// Skill up spends both units of mat05010001 and lifts the skill to level 2.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterSkillup(pid, "rot_chr901")));
			Assert.Equal(2, CCharacterEnhancement.m_AfterCharacter.m_RSkill.m_Lv);
			Assert.Equal(0, s.GameItem("mat05010001"));

			// Rebuilding at the first cap uses all three rebuild materials and raises the cap from
			// 5 to 10.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterRebuild(pid)));
			Assert.Equal(1, CCharacterEnhancement.m_AfterCharacter.m_Rebuild);
			Assert.Equal(10, CCharacterEnhancement.m_AfterCharacter.m_LvMax);
			Assert.Equal(0, s.GameItem("mat04010001"));

			// Ex rebuild on the fully rebuilt copy sets ex level 1 and raises the cap from 60 to
			// 62, using its single material.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterExRebuild((string)last["possession_id"])));
			Assert.Equal(60, CCharacterEnhancement.m_BeforeCharacter.m_LvMax);
			Assert.Equal(1, CCharacterEnhancement.m_AfterCharacter.m_ExLv);
			Assert.Equal(62, CCharacterEnhancement.m_AfterCharacter.m_LvMax);
			Assert.Equal(0, s.GameItem("mat04020001"));
			// The three steps cost 1000, 5000 and 50000 coins between them, taken from the 100000
			// start.
			Assert.Equal(100000 - 1000 - 5000 - 50000, CGameWork.m_PlayerData.m_Coins);
		}

		[Fact]
		public void VoiceIsReleasedOnceItsConditionHolds()
		{
			using var s = new GrowthSession();
			var ch = s.AddCharacter("chr901");
			s.ToGame();
			// The release results are read from CCharacterDetail.m_Param, so it is pointed at the
			// client's record before the request is sent.
			CCharacterDetail.m_Param = CCharacters.Get_ByPossID((string)ch["possession_id"]);

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterVoiceRelease("chr901")));
			var released = new Dictionary<string, bool>();
			foreach (var v in CCharacterDetail.m_Param.m_lstVoiceRelease) released[v.m_strID] = v.m_bRelease;
			Assert.True(released["vo_chr901_home"]);
			Assert.False(released["vo_chr901_lv4"]);

			// 600 exp reaches level 4, as the first test shows, which satisfies the lv4 voice's
			// condition, so a second release request now reports that voice as released.
			GameServer.Growth.AddExp(s.Server.Master, ch, 600);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterVoiceRelease("chr901")));
			Assert.Contains(CCharacterDetail.m_Param.m_lstVoiceRelease, v => v.m_strID == "vo_chr901_lv4" && v.m_bRelease);

			// the released voice plays from its pack's cue sheet (downloaded: the stand-in's sheet with one 2 s cue)
			string sound = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "Sound");
			System.IO.Directory.CreateDirectory(sound);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(sound, "chr901.acb"), new byte[0]);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(sound, "chr901.awb"), new byte[0]);
			System.IO.File.WriteAllText(System.IO.Path.Combine(sound, "chr901.acb.json"), "{\"cues\":[{\"name\":\"chr901_enh_01\",\"id\":0,\"length\":2000}]}");
			var started = new List<string>();
			System.Action<string, long, float> onStart = (cue, length, volume) => started.Add(cue);
			// The Started handler is removed in finally, so a failing assertion cannot leave it
			// attached for later tests.
			CriAtomExPlayer.Started += onStart;
			try {
				Assert.NotEqual(-1, CGameVoice.PlayVoiceID_Direct(CCharacterDetail.m_Param.m_lstVoicePackID, "vo_chr901_lv4"));
				UnityEngine.Engine.RunFrames(2);
				Assert.Equal(new[] { "chr901_enh_01" }, started);
			}
			finally { CriAtomExPlayer.Started -= onStart; }

			var result = new List<(string, string, bool)>();
			// Conditions are requested as (character, condition) pairs, and the results come back
			// one per pair in the same order. The unknown character chr999 comes back false.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiConditionCharacter(new List<(string, string)> { ("chr901", "cond_chr901_lv4"), ("chr999", "") }, result)));
			Assert.Equal(new[] { ("chr901", "cond_chr901_lv4", true), ("chr999", "", false) }, result);
		}

		[Fact]
		public void ImageChoiceAndExpiredCharactersFollowTheState()
		{
			using var s = new GrowthSession();
			string pid = (string)s.AddCharacter("chr901")["possession_id"];
			// The second copy gets a limit date, so the expiry request has a character to remove.
			s.AddCharacter("chr901")["limit_date"] = "2029-12-31 00:00:00";
			s.ToGame();

			// The second argument, 2, is what ends up as the client's m_CharacterPanel.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterImage(pid, 1, 2, 1)));
			Assert.Equal(2, CCharacters.Get_ByPossID(pid).m_CharacterPanel);

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiCharacterExpired()));
			// After expiry the removal notice is raised, and the server keeps only the copy
			// without a limit: pid is still there, and no record with a limit date remains.
			Assert.True(CEventRemoveNotification.HasRemoveCharacter());
			Assert.True(s.Account.Characters.ContainsKey(pid));
			Assert.DoesNotContain(s.Account.Characters.Values, c => c["limit_date"] != null);
		}

		[Fact]
		public void EnhancementIsRefusedWhenMaterialsOrTheCapSayNo()
		{
			using var s = new GrowthSession();
			string pid = (string)s.AddCharacter("chr901", exp: 1000)["possession_id"];
			s.Account.AddItem("mat02010001", 1);
			s.ToGame();

			Assert.Equal("CHA_403", s.Refused(CNetworkRequest.ReqApiCharacterReinforce(pid, new[] { "mat02010001" })));   // at the cap
			Assert.Equal("CHA_401", s.Refused(CNetworkRequest.ReqApiCharacterRebuild(pid)));                              // no rebuild materials
			// Both refusals leave the account as it was: one material and the full 100000 coins.
			Assert.Equal(1, s.Account.Item("mat02010001"));
			Assert.Equal(100000, s.Account.Coins);
		}

		[Fact]
		public void TheEnhancementScreensOwnChecksAgreeWithTheServersRecords()
		{
			using var s = new GrowthSession();
			s.AddCharacter("chr901", exp: 1000);   // level 5: the first cap
			var ex = s.AddCharacter("chr901");
			// This copy already has ex level 1 on top of rebuild 4, and with no ex material owned
			// it cannot ex rebuild again.
			ex["rebuild"] = 4; ex["ex_lv"] = 1; ex["exp"] = 500000;
			GameServer.Growth.Derive(s.Server.Master, ex);
			s.Account.AddItem("mat04010001", 3);
			s.ToGame();

			bool chr, skill, rebuild, exRebuild;
			CCharacterEnhancement.CheckEnhancement(out chr, out skill, out rebuild, out exRebuild);
			Assert.False(chr);      // no exp material
			Assert.True(rebuild);   // at the cap with the step's materials and coins
			Assert.False(exRebuild);   // no ex material
			// Every non-heroine entry on the screen's list must agree with its server record on
			// the cap and next-level exp. After CalcParam it must also agree on the three stats
			// compared.
			foreach (var p in CEnhancementCharacters.GetList()) {
				if (p.m_CParam.m_Heroine != 0) continue;   // the heroine's level follows heroine_level
				var record = s.Account.Characters[p.m_strPossessionID];
				Assert.Equal((long)record["lv_max"], p.GetLevelLimit());
				Assert.Equal((long)record["next_exp"], p.m_CParam.GetNextLevelExp());
				p.CalcParam();
				Assert.Equal(new[] { (long)record["current_hp_max"], (long)record["current_phy_atk"], (long)record["current_spe_def"] }, new long[] { p.m_Hp, p.m_PhyAtk, p.m_SpeDef });
			}
		}
	}
}
