using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex.Json;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Battle
{
	/// <summary>
	/// A small battle set up from master data of the tests' own: two allies (slots 2 and 3, the
	/// front row; a third in slot 5, the back row, when asked) against two slimes in one wave, with
	/// a normal attack for each side, a max-HP-up skill effect and an attack skill.
	/// </summary>
	internal static class BattleFixture
	{
		public const string AllyNormalAttack = "natk_ally";
		public const string EnemyNormalAttack = "natk_enemy";
		public const string HpUpDetail = "sed_hp_up";
		public const string StrikeDetail = "sed_strike";
		public const string StrikeSkill = "as_strike";
		public const string DeathDetail = "sed_death";
		public const string DeathSkill = "as_death";
		public const string BackHpUpSkill = "as_back_hp_up";
		public const string TrueDmgTakenUpStrikeSkill = "as_true_taken_up_strike";

		private const string StartResponse =
			"{\"exec_id\":\"x\",\"waves\":[{\"wave_id\":\"wave_1\",\"groups\":[{\"enemy_gr\":\"g1\","
			+ "\"grids\":[{\"grid_id\":\"pos_1\",\"enemy_id\":\"en_slime\",\"generate_id\":\"e1\",\"reward\":[]},"
			+ "{\"grid_id\":\"pos_2\",\"enemy_id\":\"en_slime\",\"generate_id\":\"e2\",\"reward\":[]}],"
			+ "\"waits\":[]}]}]}";

		/// <summary>Errors and exceptions logged while the battle runs, shown when a step fails.</summary>
		public static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

		private static void OnLogged(LogType i_Type, string i_Message)
		{
			if (i_Type == LogType.Exception || i_Type == LogType.Error)
			{
				Log.Add(i_Message);
			}
		}

		private static void Table(CMasterRoot i_Table, string i_Json)
		{
			i_Table.Initialize(JsonNode.Parse(i_Json));
		}

		public static void LoadMasterData(long i_EnemyAttack)
		{
			// Battle constants (coefficients 1 where a neutral value keeps the rule plain).
			Table(DConstDef.m_Instance, "[{\"id\":\"critical_amplification\",\"cast\":\"小数点\",\"value\":\"1.5\"},{\"id\":\"enemy_critical_amplification\",\"cast\":\"小数点\",\"value\":\"1.5\"},{\"id\":\"sphere_correct_crit\",\"cast\":\"整数\",\"value\":\"2\"},{\"id\":\"sphere_correct_hit\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sphere_pos_max\",\"cast\":\"整数\",\"value\":\"10\"},{\"id\":\"atk_cat_multiple_coefficient\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"smash_amplification\",\"cast\":\"小数点\",\"value\":\"1.5\"},{\"id\":\"sp_correct_area_all_target2\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_correct_area_all_target3\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_correct_area_all_target4\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_correct_crit\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_correct_overkill\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_taken_acq_base\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sp_taken_hit_correct\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sphere_correct_area_all_target2\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sphere_correct_area_all_target3\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"sphere_correct_area_all_target4\",\"cast\":\"整数\",\"value\":\"1\"},{\"id\":\"bp_hp_rcvr_val\",\"cast\":\"整数\",\"value\":\"100\"},{\"id\":\"fs_lv_lim\",\"cast\":\"整数\",\"value\":\"50\"},{\"id\":\"smash_character_num\",\"cast\":\"整数\",\"value\":\"3\"},{\"id\":\"ss_lv_lim\",\"cast\":\"整数\",\"value\":\"10\"},{\"id\":\"continue_skill_ct_reflesh\",\"cast\":\"整数\",\"value\":\"1\"}]");
			Table(DCharacter.m_Instance,
				"[{\"id\":\"chr_ally\",\"type_id\":\"type_braver\",\"atk_cat\":\"phy\",\"hp_max\":1000,"
				+ "\"phy_atk_max\":300,\"phy_def_max\":100,\"spe_atk_max\":100,\"spe_def_max\":100,"
				+ "\"spi\":5,\"cou\":5,\"con\":5,\"res\":5,\"dex\":5,\"luc\":10,"
				+ "\"chara_set_id_table\":[\"chr_ally_01\"],\"sph_basic_val\":100}]");
			Table(DCharacterSetting.m_Instance,
				"[{\"id\":\"chr_ally_01\",\"name\":\"Ally\",\"chara_img\":\"chr_ally_01_a01\",\"nor_atk_id\":\"" + AllyNormalAttack + "\"}]");
			Table(DCharacterNormalAttack.m_Instance,
				"[{\"id\":\"" + AllyNormalAttack + "\",\"atk_cat\":\"phy\",\"hit_cnt\":1}]");
			Table(DEnemyNormalAttack.m_Instance,
				"[{\"id\":\"" + EnemyNormalAttack + "\",\"atk_cat\":\"phy\",\"hit_cnt\":1}]");
			// Same type on both sides, magnification 1.0 (10000 = 100%).
			Table(DCharacterType.m_Instance,
				"[{\"id\":\"type_braver\",\"braver_mag\":10000,\"sp_abs_com\":10000}]");
			Table(DQuestBattleEnemyParam.m_Instance,
				"[{\"id\":\"ep_slime\",\"name\":\"Slime\",\"type_id\":\"type_braver\",\"atk_cat\":\"phy\","
				+ "\"enemy_bone\":\"ene_slime_a_001\",\"hp\":500,\"phy_atk\":" + i_EnemyAttack + ",\"phy_def\":100,\"spe_atk\":50,\"spe_def\":50,"
				+ "\"nor_atk_id\":\"" + EnemyNormalAttack + "\",\"ss_id\":\"as_slime_special\",\"act_cnt\":1,\"sp_com\":10000}]");
			Table(DQuestBattleEnemy.m_Instance,
				"[{\"id\":\"en_slime\",\"enemy_size\":\"m_size\",\"enemy_param_id_table\":[\"ep_slime\"]}]");
			Table(DQuestBattleWave.m_Instance,
				"[{\"id\":\"wave_1\",\"bgm\":\"\"}]");
			Table(DQuestBattle.m_Instance,
				"[{\"id\":\"btl_test\",\"wave_id_table\":[\"wave_1\"]}]");
			// param_1: max HP up by 200 for 2 turns; dir_dmg_1: one hit at 150% power.
			Table(DSkillEffectDetail.m_Instance,
				"[{\"id\":\"" + HpUpDetail + "\",\"skill_eff_tgt_id\":\"self\",\"skill_eff_slct\":\"param_1\","
				+ "\"skill_eff_grant_prob\":10000,\"skill_eff_occ_prob\":10000,"
				+ "\"skill_eff_qty_max\":200,\"skill_eff_qty_min\":200,\"skill_eff_turn_max\":2,\"skill_eff_turn_min\":2,"
				+ "\"skill_hit_cnt\":1,\"skill_eff_mul_atk_cnt_max\":1,\"skill_eff_mul_atk_cnt_min\":1},"
				+ "{\"id\":\"sed_back_hp_up\",\"skill_eff_tgt_id\":\"single_back_chara\",\"skill_eff_slct\":\"param_1\","
				+ "\"skill_eff_grant_prob\":10000,\"skill_eff_occ_prob\":10000,"
				+ "\"skill_eff_qty_max\":200,\"skill_eff_qty_min\":200,\"skill_eff_turn_max\":2,\"skill_eff_turn_min\":2,"
				+ "\"skill_hit_cnt\":1,\"skill_eff_mul_atk_cnt_max\":1,\"skill_eff_mul_atk_cnt_min\":1},"
				// dmg_qty_54: one enemy takes 50 more true damage, for 2 uses.
				+ "{\"id\":\"sed_true_taken_up\",\"skill_eff_tgt_id\":\"single_enemy\",\"skill_eff_slct\":\"dmg_qty_54\","
				+ "\"skill_eff_grant_prob\":10000,\"skill_eff_occ_prob\":10000,"
				+ "\"skill_eff_qty_max\":50,\"skill_eff_qty_min\":50,\"skill_eff_cnt_max\":2,\"skill_eff_cnt_min\":2,"
				+ "\"skill_eff_turn_max\":2,\"skill_eff_turn_min\":2,"
				+ "\"skill_hit_cnt\":1,\"skill_eff_mul_atk_cnt_max\":1,\"skill_eff_mul_atk_cnt_min\":1},"
				+ "{\"id\":\"" + StrikeDetail + "\",\"skill_eff_tgt_id\":\"single_enemy\",\"skill_eff_slct\":\"dir_dmg_1\","
				+ "\"skill_eff_grant_prob\":10000,\"skill_eff_occ_prob\":10000,"
				+ "\"skill_eff_qty_max\":150,\"skill_eff_qty_min\":150,\"skill_eff_max\":999999,"
				+ "\"skill_hit_cnt\":1,\"skill_eff_mul_atk_cnt_max\":1,\"skill_eff_mul_atk_cnt_min\":1},"
				+ "{\"id\":\"" + DeathDetail + "\",\"skill_eff_tgt_id\":\"single_enemy\",\"skill_eff_slct\":\"Instant_death_1\","
				+ "\"skill_eff_grant_prob\":10000,\"skill_eff_occ_prob\":10000,"
				+ "\"skill_hit_cnt\":1,\"skill_eff_mul_atk_cnt_max\":1,\"skill_eff_mul_atk_cnt_min\":1}]");
			// The stand-in rotation and special skills a character without its own get, and an
			// active skill that strikes one enemy.
			Table(DSkillSetting.m_Instance,
				"[{\"id\":\"rot_tohka01_lv01\",\"skill_name\":\"Rotation\",\"skill_genre\":\"rs\",\"skill_prob\":10000},"
				+ "{\"id\":\"spe_dal_tohka_001_lv01\",\"skill_name\":\"Special\",\"skill_genre\":\"ss\",\"skill_prob\":10000},"
				// The slime's special skill, charging longer than these battles last.
				+ "{\"id\":\"as_slime_special\",\"skill_name\":\"Slime Special\",\"skill_genre\":\"as\",\"skill_cht\":99,\"skill_cot\":99,\"skill_prob\":10000},"
				+ "{\"id\":\"" + StrikeSkill + "\",\"skill_name\":\"Strike\",\"skill_genre\":\"as\",\"skill_atk_cat\":\"phy\",\"skill_prob\":10000,"
				+ "\"skill_eff_id_table\":[{\"skill_eff_id\":\"" + StrikeDetail + "\",\"skill_anime\":\"\"}]},"
				// An active skill that kills one enemy outright, gaining SP at base value 10.
				+ "{\"id\":\"" + DeathSkill + "\",\"skill_name\":\"Death\",\"skill_genre\":\"as\",\"skill_prob\":10000,\"skill_sp_acq_base_val\":10,"
				+ "\"skill_eff_id_table\":[{\"skill_eff_id\":\"" + DeathDetail + "\",\"skill_anime\":\"\"}]},"
				// An active skill that raises the max HP of one back-row ally.
				+ "{\"id\":\"" + BackHpUpSkill + "\",\"skill_name\":\"Back HP Up\",\"skill_genre\":\"as\",\"skill_prob\":10000,"
				+ "\"skill_eff_id_table\":[{\"skill_eff_id\":\"sed_back_hp_up\",\"skill_anime\":\"\"}]},"
				// An active skill that marks one enemy to take more true damage, then strikes it.
				+ "{\"id\":\"" + TrueDmgTakenUpStrikeSkill + "\",\"skill_name\":\"Mark Strike\",\"skill_genre\":\"as\",\"skill_atk_cat\":\"phy\",\"skill_prob\":10000,"
				+ "\"skill_eff_id_table\":[{\"skill_eff_id\":\"sed_true_taken_up\",\"skill_anime\":\"\"},{\"skill_eff_id\":\"" + StrikeDetail + "\",\"skill_anime\":\"\"}]}]");
			// Target conditions of the kinds used here, with no narrowing.
			Table(DSkillTgtCondition.m_Instance,
				"[{\"id\":\"single_enemy\",\"target_table\":[{\"target\":\"single_enemy\"}]},"
				+ "{\"id\":\"single_front_chara\",\"target_table\":[{\"target\":\"single_front_chara\"}]},"
				+ "{\"id\":\"single_back_chara\",\"target_table\":[{\"target\":\"single_back_chara\"}]},"
				+ "{\"id\":\"self\",\"target_table\":[{\"target\":\"self\"}]}]");
			Table(DSkillEffectDetailList.m_Instance,
				"[{\"id\":\"param_1\",\"eff_class\":\"rfc\",\"disp_txt\":\"Max HP up\"},"
				+ "{\"id\":\"dir_dmg_1\",\"eff_class\":\"dmg\",\"disp_txt\":\"Damage\"},"
				+ "{\"id\":\"dmg_qty_54\",\"eff_class\":\"wea\",\"disp_txt\":\"True damage taken up\"},"
				+ "{\"id\":\"Instant_death_1\",\"eff_class\":\"death\",\"disp_txt\":\"Instant death\"}]");
		}

		/// <summary>
		/// Battle data as the quest start leaves it: the battle ID, the wave from the start
		/// response, and the party built from master data.
		/// </summary>
		public static void SetBattleData(bool i_BackAlly = false)
		{
			CGameWork.m_BattleData = new CBattleData();
			CGameWork.m_BattleData.m_BtlID = "btl_test";
			CGameWork.m_BattleData.SetStartResponse(JsonNode.Parse(StartResponse));
			// Every slot holds a unit entry, empty ones with no character, as the home screen
			// leaves them.
			for (int i = 0; i < CGameWork.m_BattleData.m_Units.Length; i++)
			{
				CGameWork.m_BattleData.m_Units[i] = new CBattleData.CUnit();
			}
			// Slots 2 and 3 come first in the unit manager's order, so they stand in the front.
			CGameWork.m_BattleData.SetDebugCharacter(2, "chr_ally", 0, "chr_ally_01");
			CGameWork.m_BattleData.SetDebugCharacter(3, "chr_ally", 0, "chr_ally_01");
			if (i_BackAlly)
			{
				CGameWork.m_BattleData.SetDebugCharacter(5, "chr_ally", 0, "chr_ally_01");
			}
		}

		/// <summary>Gives every unit the motions a blank skeleton lacks (its bundle loads blank here), with the events the
		/// battle waits on: those of the skeleton the app ships for the slime.</summary>
		internal static void GiveMotions()
		{
			string motions = System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "app", "StreamingAssets", "ene_slime_a_001", "ene_slime_a_001.json"));
			var units = new System.Collections.Generic.List<AbstractUnit>();
			units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
			units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
			foreach (var unit in units)
			{
				if (unit == null) continue;
				var data = unit.m_SkeletonAnimation.skeletonDataAsset.GetSkeletonData(true);
				foreach (var motion in Spine.SkeletonData.ReadJson(motions).Animations)
				{
					data.Animations.RemoveAll(x => x.Name == motion.Name);
					data.Animations.Add(motion);
				}
			}
		}

		/// <summary>
		/// Starts the battle as the quest start leaves it (battle work saved, the start response
		/// kept) and runs frames until CBattle has built the map, the units and the sequence. The
		/// slimes attack with i_EnemyAttack (physical).
		/// </summary>
		public static CBattle Start(long i_EnemyAttack = 200, bool i_BackAlly = false)
		{
			Engine.Reset();
			SelbeDex.CAssetBundleMgr.CloseAll(true, true);
			Engine.Logged -= OnLogged;
			Engine.Logged += OnLogged;
			BattleFixture.Log.Clear();
			// The game's resident managers first, as at boot (fade, scenes, sound).
			Engine.RegisterScene("GameManager", typeof(CGameManager));
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			UnityEngine.SceneManagement.SceneManager.LoadScene("GameManager");
			Engine.Frame();
			// The player's save folder, as the login leaves it (the continue point is saved there).
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, CGameDefine.SAVE_DATA_DIRECTORY));
			LoadMasterData(i_EnemyAttack);
			SetBattleData(i_BackAlly);
			CGameWork.CreateContinueData();
			CGameWork.m_SaveData.m_ResponseQuestStart = StartResponse;
			// The slime's and the common effects' bundles are on the device (their assets load blank on the stand-in).
			string bundles = System.IO.Path.Combine(Application.persistentDataPath, "AssetBundles");
			System.IO.Directory.CreateDirectory(bundles);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(bundles, "ene_slime_a_001.arc"), new byte[0]);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(bundles, "common_effects.arc"), new byte[0]);
			// The enemy UI prefab's values (its counter's text), beside it as the app ships them.
			System.IO.Directory.CreateDirectory(Application.streamingAssetsPath);
			System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "app", "StreamingAssets", "EnemyUI.fields.json"),
				System.IO.Path.Combine(Application.streamingAssetsPath, "EnemyUI.fields.json"), true);
			// The resident downloader answers which bundle holds an asset (none are downloaded).
			var downloader = new GameObject("AssetDownloader");
			Object.DontDestroyOnLoad(downloader);
			downloader.AddComponent<Galvarex.DL.CAssetDownloader>();
			// Its loading canvas is not made here; only its bundle lookup is used.
			BattleFixture.Log.Clear();
			// The Battle scene as the host loads it.
			Scenes.Register();
			UnityEngine.SceneManagement.SceneManager.LoadScene("Battle", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			Engine.Frame();
			var battle = CBattle.m_Instance;
			Assert.NotNull(battle);
			for (int i = 0; i < 600 && !CUnitManager.m_Instance.m_bInitializeEnd; i++)
			{
				Engine.Frame();
			}
			Assert.True(CUnitManager.m_Instance.m_bInitializeEnd, string.Join("\n", BattleFixture.Log));
			GiveMotions();
			return battle;
		}
	}
}
