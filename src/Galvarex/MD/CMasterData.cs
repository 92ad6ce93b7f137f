/*
 * Keeps a fixed table that maps each sheet index to a master file name and the CMasterRoot
 * instance that receives its data, and loads text into those instances. Initialize is a coroutine.
 * It queues every index and reads and hash-checks each file on the caller's thread through
 * LoadResource. It then hands the text to LoadCore on the thread pool, with at most four tasks
 * running, yielding one frame per pass and counting finished tasks for progress. LoadCore decrypts
 * unless the sheet type is Json or Old, parses JSON and passes the node to the instance's
 * Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SelbeDex;
using System.Threading.Tasks;
using SelbeDex.Json;

namespace Galvarex.MD
{
    /// <summary>
    /// マスターデータのクラス
    /// </summary>
    public class CMasterData
    {
        // ファイルを保存するディレクトリ名
        public const string MASTER_SAVE_DIRECTORY = "MasterData/";
        // マスターデータのファイルリストが書かれたファイル名
        public const string MASTER_LIST_FINE_NAME = "MasterFileList";

        /// <summary>
        /// マスターのファイルタイプ
        /// </summary>
        public enum EFielType
        {
            /// <summary>
            /// Only Normal sends the text through CSecurity.Decrypt in LoadCore; Json and Old are
            /// parsed exactly as read.
            /// </summary>
            Normal,           // 暗号化
            Json,             // JSON
            Old,              // Json(External)
        }

        /// <summary>
        /// シート情報
        /// </summary>
        private class CInformation
        {
            /// <summary>
            /// Compared with == in GetType, so lookups by name are exact and case-sensitive, and
            /// appended to MASTER_SAVE_DIRECTORY to form the load path.
            /// </summary>
            public string m_FileName = null;                              // ファイル名
            /// <summary>
            /// Read from each class's m_Instance when the static constructor runs, so the table
            /// keeps that reference even if m_Instance is later reassigned; LoadCore skips a sheet
            /// whose entry is null.
            /// </summary>
            public CMasterRoot m_MasterInst = null;                       // インスタンス
            /// <summary>
            /// No entry in the static constructor sets this, so every sheet keeps the enum default
            /// Normal and its text is decrypted before parsing.
            /// </summary>
            public EFielType m_LoadType;
        }
        // シート情報
        private static CInformation[] m_SheetInfo = null;

        /// <summary>
        /// スレッド読み込みクラス
        /// </summary>
        private class CThreadLoader
        {
            /// <summary>
            /// Index into m_SheetInfo of the sheet this entry loads.
            /// </summary>
            public int m_Type = 0;
            /// <summary>
            /// Null while queued; holds the running Task once Initialize starts it, and is disposed
            /// and reset to null after it completes.
            /// </summary>
            public Task m_Task = null;
        }

        // 読み込み待ちのリスト
        private static List<CThreadLoader> m_MasterLoadList = new List<CThreadLoader>();

        // 初期化完了した数
        private static int m_InitializeLoadCount = 0;
        // 初期化で使用するファイル数
        public static int GetInitializeLoadMax { get { return m_SheetInfo.Length; } }
        // 初期化で読み込めたファイル数
        public static int GetInitializeLoadCount { get { return m_InitializeLoadCount; } }

        /// <summary>
        /// すべてのセーブファイルを削除
        /// </summary>
        public static void RemoveAll()
        {
            // Entries returned by GetFileList go straight to Remove_FullPath, so the list is
            // treated as full paths; the "*" pattern takes every file in the directory, not just
            // those named in m_SheetInfo.
            string[] file_list = CFile.GetFileList(CFile.EAccessType.Persisten, MASTER_SAVE_DIRECTORY, "*");
            foreach (var save_file in file_list)
            {
                CFile.Remove_FullPath(CFile.EAccessType.Persisten, save_file);
            }
        }

        /// <summary>
        /// 初期化で使うマスター
        /// </summary>
        public static IEnumerator Initialize()
        {
            // Cap on LoadCore tasks running at once; a higher value lets more sheets parse in
            // parallel on the pool.
            int load_max = 4;
            // Reset so progress read through GetInitializeLoadCount starts at zero; it rises by
            // one per finished task, e.g. with 10 sheets and 6 tasks retired it reads 6 against a
            // maximum of 10.
            m_InitializeLoadCount = 0;
            List<CThreadLoader> async_list = new List<CThreadLoader>();

            // Called synchronously before any sheet is queued; LoadResource later reads per-file
            // check hashes from the same CDownloadData class.
            Galvarex.DL.CDownloadData.LoadMasterFileList(MASTER_LIST_FINE_NAME);

            // The queue is static and shared, so it is cleared before being refilled with one
            // entry per sheet index in table order.
            m_MasterLoadList.Clear();
            // マスターを読み込むリストを作成
            for (int i = 0; i < m_SheetInfo.Length; ++i)
            {
                var master_loader = new CThreadLoader();
                master_loader.m_Type = i;
                master_loader.m_Task = null;
                m_MasterLoadList.Add(master_loader);
            }
            // Each pass retires finished tasks, tops up the running set, then yields one frame, so
            // the caller's frame loop drives the polling.
            while (m_MasterLoadList.Count > 0)
            {
                // The index advances only when nothing is removed, because RemoveAt shifts the
                // next entry into slot l. IsCompleted is also true for a task that ended with an
                // exception, and such a task is counted the same way.
                for (int l = 0; l < async_list.Count;)
                {
                    if (async_list[l].m_Task.IsCompleted)
                    {
                        async_list[l].m_Task.Dispose();
                        async_list[l].m_Task = null;
                        async_list.RemoveAt(l);
                        m_InitializeLoadCount++;
                    }
                    else
                    {
                        ++l;
                    }
                }

                // Fills free slots from the front of the queue, e.g. with three tasks still
                // running only one new task starts this pass.
                while (m_MasterLoadList.Count > 0 && async_list.Count < load_max)
                {
                    // スレッドを作成（厳密には作成ではないが）
                    int type = m_MasterLoadList[0].m_Type;
                    // type, path and text are declared inside the loop body, so each lambda
                    // captures its own copies; variables declared outside would be overwritten by
                    // later iterations before a task reads them.
                    string path = MASTER_SAVE_DIRECTORY + m_SheetInfo[type].m_FileName;
                    // The text is read and hash-checked here on the coroutine's thread before the
                    // task starts; only decryption, parsing and the instance's Initialize run on
                    // the pool.
                    string text = LoadResource(m_SheetInfo[type].m_FileName);
                    m_MasterLoadList[0].m_Task =
                        Task.Run(() =>
                        {
                            LoadCore(type, path, text);
                        });

                    // The same object moves from the queue to the running list, so it keeps
                    // tracking its task after leaving the queue.
                    async_list.Add(m_MasterLoadList[0]);
                    m_MasterLoadList.RemoveAt(0);
                }

                yield return null;
            }

            // Once the queue is empty no new tasks start; this loop keeps polling with the same
            // retire-and-count logic until the last running tasks finish, so the coroutine ends
            // only when every sheet has been processed.
            while (async_list.Count > 0)
            {
                for (int l = 0; l < async_list.Count;)
                {
                    if (async_list[l].m_Task.IsCompleted)
                    {
                        async_list[l].m_Task.Dispose();
                        async_list[l].m_Task = null;
                        async_list.RemoveAt(l);
                        m_InitializeLoadCount++;
                    }
                    else
                    {
                        ++l;
                    }
                }

                yield return null;
            }
            // Leaves the shared queue empty when the run ends.
            m_MasterLoadList.Clear();
        }

        /// <summary>
        /// リソースの読み込み
        /// </summary>
        public static string LoadResource(string i_FileName)
        {
            // The same relative path serves both the resource lookup and the persistent-file check
            // below.
            string path = MASTER_SAVE_DIRECTORY + i_FileName;
            string load_text = null;
            // The text is loaded first, whether or not a persisted copy exists.
            load_text = CResource.LoadText(path, UtDefine.EAssetBundleType.None);

            // The hash check runs only when a persistent copy exists at this path; otherwise the
            // loaded text is returned unchecked.
            if (CFile.IsExist(CFile.EAccessType.Persisten, path))
            {
                string md5_hash = Galvarex.DL.CDownloadData.GetMasterFileCheckHash(i_FileName);
                // The MD5 of the loaded text is compared as a string with the expected hash that
                // CDownloadData holds for this file name.
                string enc_hash = CSecurity.EncodeMD5(load_text);

                if (md5_hash != enc_hash)
                {

                    // On a mismatch the persisted file is deleted and the same path is loaded
                    // again, so the returned text is whatever LoadText gives once that file is
                    // gone.
                    CFile.Remove(CFile.EAccessType.Persisten, path);

                    load_text = CResource.LoadText(path, UtDefine.EAssetBundleType.None);
                }
            }

            return load_text;
        }

        /// <summary>
        /// マスターの読み込み
        /// </summary>
        public static void Load(int i_Type)
        {
            // Reads the text directly, without the hash comparison that LoadResource makes, then
            // parses it synchronously on the calling thread.
            string text = CResource.LoadText(MASTER_SAVE_DIRECTORY + m_SheetInfo[i_Type].m_FileName, UtDefine.EAssetBundleType.None);

            // 読み込み
            Load(i_Type, text);

            text = null;
        }
        /// <summary>
        /// マスターの読み込み
        /// </summary>
        public static void Load(int i_Type, string i_Text)
        {
            string path = MASTER_SAVE_DIRECTORY + m_SheetInfo[i_Type].m_FileName;
            // Runs on the caller's thread; i_Type must be a valid index into m_SheetInfo or the
            // array access throws.
            LoadCore(i_Type, path, i_Text);
        }

        /// <summary>
        /// マスターの読み込み（読み込み本体）
        /// </summary>
        private static void LoadCore(int i_Type, string i_Path, string i_Text)
        {
            // A null text leaves the sheet's instance untouched. During Initialize this runs on
            // pool threads, so up to four different instances can be initialized at the same time.
            if (i_Text != null)
            {
                // 暗号化
                string encrypt = null;
                // Json and Old text is already plain JSON. Everything else goes through
                // CSecurity.Decrypt, which, with the table as built, means every sheet.
                if (m_SheetInfo[i_Type].m_LoadType == EFielType.Old || m_SheetInfo[i_Type].m_LoadType == EFielType.Json)
                {
                    encrypt = i_Text;
                }
                else
                {
                    encrypt = CSecurity.Decrypt(i_Text);
                }

                // 変換
                if (encrypt != null)
                {
                    // A null result from Decrypt skips this block and a null parse result skips
                    // setup, so a file that fails either step leaves its instance without a new
                    // Initialize call.
                    JsonNode decrypt = JsonNode.Parse(encrypt, false);
                    if (decrypt != null)
                    {
                        // マスターにセットアップ
                        var mater_info = CMasterData.GetWork(i_Type);
                        // Entries whose instance is null are skipped rather than throwing.
                        if (mater_info != null)
                            mater_info.Initialize(decrypt);
                    }
                    decrypt = null;
                }

                i_Text = null;
            }
        }

        /// <summary>
        /// Looks the sheet up by file name and loads the given text into it synchronously; an
        /// unknown name makes GetType return -1 and nothing is loaded.
        /// </summary>
        public static void ReLoad(string i_FileName, string i_Text)
        {
            var type = GetType(i_FileName);
            if(type != -1)
			{
                Load(type, i_Text);
			}
		}

        /// <summary>
        /// マスターの再読み込み
        /// </summary>
        public static void ReLoadAll()
        {
            // Reloads every sheet in table order on the calling thread, without the hash check or
            // the per-frame yields that Initialize uses.
            for (var i = 0; i < m_SheetInfo.Length; ++i)
            {
                Load(i);
            }
        }

        /// <summary>
        /// ファイル名からシート番号を取得
        /// </summary>
        public static int GetType(string i_FileName)
        {
            // Linear scan that returns the first matching index, e.g. "hero_rank.json" gives 1
            // because "environment_parameter.json" holds 0, and a name not in the table gives -1.
            for (var i = 0; i < m_SheetInfo.Length; ++i)
            {
                if(m_SheetInfo[i].m_FileName == i_FileName)
				{
                    return i;
				}
            }

            return -1;
        }

        /// <summary>
        /// 1シートのマスター取得
        /// </summary>
        public static CMasterRoot GetWork(int i_Type)
        {
            // No bounds check: an index outside the table, including the -1 from GetType, throws
            // IndexOutOfRangeException.
            return CMasterData.m_SheetInfo[i_Type].m_MasterInst;
        }


        /// <summary>
        /// Writes three files through CFile's External access. The first string goes under the
        /// given name and the second under the name plus "2". The second string is then reparsed
        /// and rewritten by CJsonNodeCtr under the name plus "3", e.g. "quest.json", "quest.json2",
        /// "quest.json3".
        /// </summary>
        public static void ExternalSave(string i_FileName, string i_SaveString1, string i_SaveString2 )
		{
            //外部保存フォルダ作成
            System.IO.Directory.CreateDirectory(UnityEngine.Application.dataPath + "/../" + "External");
            // CreateDirectory does not fail when the folder already exists, so repeated calls just
            // reuse it; both folders are placed one level above the Unity data folder.
            System.IO.Directory.CreateDirectory(UnityEngine.Application.dataPath + "/../" + "External/OutMasterData");

            CFile.Save(CFile.EAccessType.External, i_FileName, i_SaveString1, false, true);
            CFile.Save(CFile.EAccessType.External, i_FileName + "2", i_SaveString2, false, true);
            // i_SaveString2 must be text that JsonNode.Parse accepts, since the third file is
            // built from its parsed node.
            JsonNode node = JsonNode.Parse(i_SaveString2, false);
            string str3 = CJsonNodeCtr.CreateNodeToJsonFileString(node);
            CFile.Save(CFile.EAccessType.External, i_FileName + "3", str3, false, true);
        }

        /// <summary>
        /// Runs once before the first use of any static member. Each entry's array position is the
        /// sheet type used by Load, GetWork and CThreadLoader.m_Type. Inserting or reordering
        /// entries shifts the indices callers rely on, while appending keeps them.
        /// </summary>
        static CMasterData()
        {
            // New sheets are registered by adding an entry here; setting m_LoadType in the
            // initializer to Json or Old makes LoadCore parse that sheet's text without
            // decryption.
            m_SheetInfo = new CInformation[]// Encrypt
            {
				new CInformation{ m_FileName = "environment_parameter.json" , m_MasterInst = DConstDef.m_Instance },
				new CInformation{ m_FileName = "hero_rank.json" , m_MasterInst = DHeroRank.m_Instance },
				new CInformation{ m_FileName = "hero_fragment.json" , m_MasterInst = DHeroFragment.m_Instance },
				new CInformation{ m_FileName = "hero_fragment_exp.json" , m_MasterInst = DHeroFragmentExp.m_Instance },
				new CInformation{ m_FileName = "hero_release_condition.json" , m_MasterInst = DHeroReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "heroine.json" , m_MasterInst = DHeroine.m_Instance },
				new CInformation{ m_FileName = "heroine_setting.json" , m_MasterInst = DHeroineSetting.m_Instance },
				new CInformation{ m_FileName = "heroine_release_condition.json" , m_MasterInst = DHeroineReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "heroine_intimacy.json" , m_MasterInst = DHeroineIntimacy.m_Instance },
				new CInformation{ m_FileName = "heroine_level.json" , m_MasterInst = DHeroineLevel.m_Instance },
				new CInformation{ m_FileName = "heroine_flavor.json" , m_MasterInst = DHeroineFlavor.m_Instance },
				new CInformation{ m_FileName = "character.json" , m_MasterInst = DCharacter.m_Instance },
				new CInformation{ m_FileName = "character_setting.json" , m_MasterInst = DCharacterSetting.m_Instance },
				new CInformation{ m_FileName = "character_type.json" , m_MasterInst = DCharacterType.m_Instance },
				new CInformation{ m_FileName = "character_sex.json" , m_MasterInst = DCharacterSex.m_Instance },
				new CInformation{ m_FileName = "character_kind.json" , m_MasterInst = DCharacterKind.m_Instance },
				new CInformation{ m_FileName = "character_role.json" , m_MasterInst = DCharacterRole.m_Instance },
				new CInformation{ m_FileName = "character_alignment.json" , m_MasterInst = DCharacterAlignment.m_Instance },
				new CInformation{ m_FileName = "character_exp.json" , m_MasterInst = DCharacterExp.m_Instance },
				new CInformation{ m_FileName = "character_intimacy_exp.json" , m_MasterInst = DCharacterIntimacyExp.m_Instance },
				new CInformation{ m_FileName = "character_peculiar.json" , m_MasterInst = DCharacterPeculiar.m_Instance },
				new CInformation{ m_FileName = "character_growth_curve.json" , m_MasterInst = DCharacterGrowthCurve.m_Instance },
				new CInformation{ m_FileName = "character_release_condition.json" , m_MasterInst = DCharacterReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "character_rarity.json" , m_MasterInst = DCharacterRarity.m_Instance },
				new CInformation{ m_FileName = "character_flavor.json" , m_MasterInst = DCharacterFlavor.m_Instance },
				new CInformation{ m_FileName = "character_normal_attack.json" , m_MasterInst = DCharacterNormalAttack.m_Instance },
				new CInformation{ m_FileName = "character_rebuild_material.json" , m_MasterInst = DCharacterRebuildMaterial.m_Instance },
				new CInformation{ m_FileName = "character_growth_op.json" , m_MasterInst = DCharacterGrowthOp.m_Instance },
				new CInformation{ m_FileName = "character_voice_pack.json" , m_MasterInst = DCharacterVoicePack.m_Instance },
				new CInformation{ m_FileName = "character_voice.json" , m_MasterInst = DCharacterVoice.m_Instance },
				new CInformation{ m_FileName = "character_voice_category_list.json" , m_MasterInst = DCharacterVoiceCategoryList.m_Instance },
				new CInformation{ m_FileName = "quest_group.json" , m_MasterInst = DQuestGroup.m_Instance },
				new CInformation{ m_FileName = "quest_quest.json" , m_MasterInst = DQuest.m_Instance },
				new CInformation{ m_FileName = "quest_stage.json" , m_MasterInst = DQuestStage.m_Instance },
				new CInformation{ m_FileName = "quest_world.json" , m_MasterInst = DQuestWorld.m_Instance },
				new CInformation{ m_FileName = "quest_battle.json" , m_MasterInst = DQuestBattle.m_Instance },
				new CInformation{ m_FileName = "quest_battle_field.json" , m_MasterInst = DQuestBattleField.m_Instance },
				new CInformation{ m_FileName = "quest_battle_field_attribute.json" , m_MasterInst = DQuestBattleFieldAttribute.m_Instance },
				new CInformation{ m_FileName = "quest_battle_type_dir.json" , m_MasterInst = DQuestBattleTypeDir.m_Instance },
				new CInformation{ m_FileName = "quest_fixed_party.json" , m_MasterInst = DQuestFixedParty.m_Instance },
				new CInformation{ m_FileName = "quest_fixed_guest.json" , m_MasterInst = DQuestFixedGuest.m_Instance },
				new CInformation{ m_FileName = "quest_battle_grid_position.json" , m_MasterInst = DQuestBattleGridPosition.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy.json" , m_MasterInst = DQuestBattleEnemy.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_act_change.json" , m_MasterInst = DQuestBattleEnemyActChange.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_group.json" , m_MasterInst = DQuestBattleEnemyGroup.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_group_set.json" , m_MasterInst = DQuestBattleEnemyGroupSet.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_param.json" , m_MasterInst = DQuestBattleEnemyParam.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_kind.json" , m_MasterInst = DQuestBattleEnemyKind.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_act_pat.json" , m_MasterInst = DQuestBattleEnemyActPat.m_Instance },
				new CInformation{ m_FileName = "quest_battle_enemy_tgt_pr.json" , m_MasterInst = DQuestBattleEnemyTgtPr.m_Instance },
				new CInformation{ m_FileName = "quest_battle_game_condition.json" , m_MasterInst = DQuestBattleGameCondition.m_Instance },
				new CInformation{ m_FileName = "quest_battle_wave.json" , m_MasterInst = DQuestBattleWave.m_Instance },
				new CInformation{ m_FileName = "quest_after_condition.json" , m_MasterInst = DQuestAfterCondition.m_Instance },
				new CInformation{ m_FileName = "quest_sp_rel_condition.json" , m_MasterInst = DQuestSpRelCondition.m_Instance },
				new CInformation{ m_FileName = "enemy_normal_attack.json" , m_MasterInst = DEnemyNormalAttack.m_Instance },
				new CInformation{ m_FileName = "event_mother.json" , m_MasterInst = DEventMother.m_Instance },
				new CInformation{ m_FileName = "event.json" , m_MasterInst = DEvent.m_Instance },
				new CInformation{ m_FileName = "event_condition.json" , m_MasterInst = DEventCondition.m_Instance },
				new CInformation{ m_FileName = "event_reward_conversion.json" , m_MasterInst = DEventRewardConversion.m_Instance },
				new CInformation{ m_FileName = "event_bonus_skill.json" , m_MasterInst = DEventBonusSkill.m_Instance },
				new CInformation{ m_FileName = "event_bonus_skill_gr.json" , m_MasterInst = DEventBonusSkillGroup.m_Instance },
				new CInformation{ m_FileName = "event_count_item_group.json" , m_MasterInst = DEventCountItemGroup.m_Instance },
				new CInformation{ m_FileName = "event_limited_time_character.json" , m_MasterInst = DEventLimitedTimeCharacter.m_Instance },
				new CInformation{ m_FileName = "mission_group.json" , m_MasterInst = DMissionGroup.m_Instance },
				new CInformation{ m_FileName = "mission_setting.json" , m_MasterInst = DMissionSetting.m_Instance },
				new CInformation{ m_FileName = "mission_condition.json" , m_MasterInst = DMissionCondition.m_Instance },
				new CInformation{ m_FileName = "mission_release_condition.json" , m_MasterInst = DMissionReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "mission_step.json" , m_MasterInst = DMissionStep.m_Instance },
				new CInformation{ m_FileName = "search_group.json" , m_MasterInst = DSearchGroup.m_Instance },
				new CInformation{ m_FileName = "search_setting.json" , m_MasterInst = DSearchSetting.m_Instance },
				new CInformation{ m_FileName = "search_release_condition.json" , m_MasterInst = DSearchReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "opus_category.json" , m_MasterInst = DOpusCategory.m_Instance },
				new CInformation{ m_FileName = "author.json" , m_MasterInst = DAuthour.m_Instance },
				new CInformation{ m_FileName = "illustrator.json" , m_MasterInst = DIllustrator.m_Instance },
				new CInformation{ m_FileName = "voice_actor.json" , m_MasterInst = DVoiceActor.m_Instance },
				new CInformation{ m_FileName = "skill_setting.json" , m_MasterInst = DSkillSetting.m_Instance },
				new CInformation{ m_FileName = "skill_sup_act_level_group.json" , m_MasterInst = DSkillActiveLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_passive_setting_group.json" , m_MasterInst = DSkillPassiveSettingGroup.m_Instance },
				new CInformation{ m_FileName = "skill_rotation_level_group.json" , m_MasterInst = DSkillRotationLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_special_level_group.json" , m_MasterInst = DSkillSpecialLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_combination_level_group.json" , m_MasterInst = DSkillCombinationLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_combination_condition.json" , m_MasterInst = DSkillCombinationCondition.m_Instance },
				new CInformation{ m_FileName = "skill_combination_setting.json" , m_MasterInst = DSkillCombinationSetting.m_Instance },
				new CInformation{ m_FileName = "skill_hero_level_group.json" , m_MasterInst = DSkillHeroLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_fragment_level_group.json" , m_MasterInst = DSkillFragmentLevelGroup.m_Instance },
				new CInformation{ m_FileName = "skill_effect_detail.json" , m_MasterInst = DSkillEffectDetail.m_Instance },
				new CInformation{ m_FileName = "skill_effect_detail_list.json" , m_MasterInst = DSkillEffectDetailList.m_Instance },
				new CInformation{ m_FileName = "skill_effect_no_dup_setting.json" , m_MasterInst = DSkillEffectNoDupSetting.m_Instance },
				new CInformation{ m_FileName = "skill_hit_effect_animation.json" , m_MasterInst = DSkillEffectAnimation.m_Instance },
				new CInformation{ m_FileName = "skill_killer_effect_setting.json" , m_MasterInst = DSkillKillerEffectSetting.m_Instance },
				new CInformation{ m_FileName = "skill_level_up_condition.json" , m_MasterInst = DSkillLevelUpCondition.m_Instance },
				new CInformation{ m_FileName = "skill_level_up_material.json" , m_MasterInst = DSkillLevelUpMaterial.m_Instance },
				new CInformation{ m_FileName = "skill_mode_setting.json" , m_MasterInst = DSkillModeSetting.m_Instance },
				new CInformation{ m_FileName = "skill_mode_effect_setting.json" , m_MasterInst = DSkillModeEffectSetting.m_Instance },
				new CInformation{ m_FileName = "skill_random_group.json" , m_MasterInst = DSkillRandomGroup.m_Instance },
				new CInformation{ m_FileName = "skill_release_condition.json" , m_MasterInst = DSkillReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "skill_trg_eff_condition.json" , m_MasterInst = DSkillTrgEffCondition.m_Instance },
				new CInformation{ m_FileName = "skill_tgt_condition.json" , m_MasterInst = DSkillTgtCondition.m_Instance },
				new CInformation{ m_FileName = "skill_combination_effect.json" , m_MasterInst = DSkillCombinationEffect.m_Instance },
				new CInformation{ m_FileName = "fragment.json" , m_MasterInst = DFragment.m_Instance },
				new CInformation{ m_FileName = "fragment_exp.json" , m_MasterInst = DFragmentExp.m_Instance },
				new CInformation{ m_FileName = "fragment_rarity.json" , m_MasterInst = DFragmentRarity.m_Instance },
				new CInformation{ m_FileName = "item_setting.json" , m_MasterInst = DItemSetting.m_Instance },
				new CInformation{ m_FileName = "item_reward.json" , m_MasterInst = DItemReward.m_Instance },
				new CInformation{ m_FileName = "item_reward_group.json" , m_MasterInst = DItemRewardGroup.m_Instance },
				new CInformation{ m_FileName = "item_chara_add_param.json" , m_MasterInst = DItemCharaAddParam.m_Instance },
				new CInformation{ m_FileName = "item_illusion_stone.json" , m_MasterInst = DItemIllusionStone.m_Instance },
				new CInformation{ m_FileName = "item_illusion_stone_pack.json" , m_MasterInst = DItemIllusionStonePack.m_Instance },
				new CInformation{ m_FileName = "item_rarity.json" , m_MasterInst = DItemRarity.m_Instance },
				new CInformation{ m_FileName = "shop_setting.json" , m_MasterInst = DShopSetting.m_Instance },
				new CInformation{ m_FileName = "shop_detail.json" , m_MasterInst = DShopDetail.m_Instance },
				new CInformation{ m_FileName = "shop_product_group.json" , m_MasterInst = DShopProductGroup.m_Instance },
				new CInformation{ m_FileName = "shop_buy_product_group.json" , m_MasterInst = DShopBuyProductGroup.m_Instance },
				new CInformation{ m_FileName = "shop_fifo_coin_product.json" , m_MasterInst = DShopFifoCoinProduct.m_Instance },
				new CInformation{ m_FileName = "reinforce_bonus_character.json" , m_MasterInst = DReinforceBonusCharacter.m_Instance },
				new CInformation{ m_FileName = "book_release_condition.json" , m_MasterInst = DBookReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "character_book_registration.json" , m_MasterInst = DCharacterBookRegistraton.m_Instance },
				new CInformation{ m_FileName = "fragment_book_registration.json" , m_MasterInst = DFragmentBookRegistraton.m_Instance },
				new CInformation{ m_FileName = "opus_book_registration.json" , m_MasterInst = DOpusBookRegistration.m_Instance },
				new CInformation{ m_FileName = "part_book_registration.json" , m_MasterInst = DPartBookRegistration.m_Instance },
				new CInformation{ m_FileName = "chapter_book_registration.json" , m_MasterInst = DChapterBookRegistration.m_Instance },
				new CInformation{ m_FileName = "story_book_registration.json" , m_MasterInst = DStoryBookRegistration.m_Instance },
				new CInformation{ m_FileName = "campaign_quest.json" , m_MasterInst = DCampaignQuest.m_Instance },
				new CInformation{ m_FileName = "campaign_friend.json" , m_MasterInst = DCampaignFriend.m_Instance },
				new CInformation{ m_FileName = "campaign_reinforce_bonus.json" , m_MasterInst = DCampaignReinforceBonus.m_Instance },
				new CInformation{ m_FileName = "campaign_release_condition.json" , m_MasterInst = DCampaignReleaseCondition.m_Instance },
				new CInformation{ m_FileName = "login_bonus_group.json" , m_MasterInst = DLoginBonusGroup.m_Instance },
				new CInformation{ m_FileName = "login_bonus_normal.json" , m_MasterInst = DLoginBonusNormal.m_Instance },
				new CInformation{ m_FileName = "login_bonus_total.json" , m_MasterInst = DLoginBonusTotal.m_Instance },
				new CInformation{ m_FileName = "gacha_group.json" , m_MasterInst = DGachaGroup.m_Instance },
				new CInformation{ m_FileName = "gacha_step_up.json" , m_MasterInst = DGachaStepUp.m_Instance },
				new CInformation{ m_FileName = "gacha_common.json" , m_MasterInst = DGachaCommon.m_Instance },
				new CInformation{ m_FileName = "gacha_common_item.json" , m_MasterInst = DGachaCommonItem.m_Instance },
				new CInformation{ m_FileName = "gacha_box.json" , m_MasterInst = DGachaBox.m_Instance },
				new CInformation{ m_FileName = "gacha_box_item.json" , m_MasterInst = DGachaBoxItem.m_Instance },
				new CInformation{ m_FileName = "gacha_effect.json" , m_MasterInst = DGachaEffect.m_Instance },
				new CInformation{ m_FileName = "gacha_caution_text.json" , m_MasterInst = DGachaCautionText.m_Instance },
				new CInformation{ m_FileName = "gacha_box_voice.json" , m_MasterInst = DGachaBoxVoice.m_Instance },
				new CInformation{ m_FileName = "general_help_group.json" , m_MasterInst = DGeneralHelpGroup.m_Instance },
				new CInformation{ m_FileName = "general_help_text.json" , m_MasterInst = DGeneralHelpText.m_Instance },
				new CInformation{ m_FileName = "general_guide.json" , m_MasterInst = DGeneralGuide.m_Instance },
				new CInformation{ m_FileName = "general_tips.json" , m_MasterInst = DGeneralTips.m_Instance },
				new CInformation{ m_FileName = "general_app_bgm.json" , m_MasterInst = DGeneralAppBgm.m_Instance },
				new CInformation{ m_FileName = "general_app_top_image.json" , m_MasterInst = DGeneralAppTopImage.m_Instance },
				new CInformation{ m_FileName = "general_home_bg_image.json" , m_MasterInst = DGeneralHomeBgImage.m_Instance },
				new CInformation{ m_FileName = "general_loading_animation.json" , m_MasterInst = DGeneralLoadingAnimation.m_Instance },
				new CInformation{ m_FileName = "general_tap_effect.json" , m_MasterInst = DGeneralTapEffect.m_Instance },
				new CInformation{ m_FileName = "general_menu_button_image.json" , m_MasterInst = DGeneralMenuButtonImage.m_Instance },
				new CInformation{ m_FileName = "general_signal_error.json" , m_MasterInst = DGeneralSignalError.m_Instance },
				new CInformation{ m_FileName = "network_info.json" , m_MasterInst = DNetworkInfo.m_Instance },
				new CInformation{ m_FileName = "tutorial.json" , m_MasterInst = DTutorial.m_Instance },
				new CInformation{ m_FileName = "tutorial_battle.json" , m_MasterInst = DTutorialBattle.m_Instance },
				new CInformation{ m_FileName = "tutorial_progress.json" , m_MasterInst = DTutorialProgress.m_Instance },
				new CInformation{ m_FileName = "home_banner.json" , m_MasterInst = DHomeBanner.m_Instance },
				new CInformation{ m_FileName = "transition.json" , m_MasterInst = DTransition.m_Instance },
				new CInformation{ m_FileName = "serial_code_group.json" , m_MasterInst = DSerialCodeGroup.m_Instance },
				new CInformation{ m_FileName = "serial_code_detail.json" , m_MasterInst = DSerialCodeDetail.m_Instance },
				new CInformation{ m_FileName = "system_message.json" , m_MasterInst = DSystemMessage.m_Instance },

				new CInformation{ m_FileName = "info_list.json" , m_MasterInst = DInfoList.m_Instance },

            };
        }
    };
};    // Galvarex.MD
