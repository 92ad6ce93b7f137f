/*
 * Loads enemy battle parameters from a JSON array into a dictionary keyed by ID, and records each
 * entry's position in that array. DataInit reads the base fields, display and model settings,
 * classification IDs, combat stats, skill lists, targeting IDs and resistance values. It builds
 * four typed row arrays (attributes and support, active and random skills) by the same
 * count-then-fill pattern. Initialize stamps the array index onto each record after DataInit
 * returns, then stores it under m_sID. GetData serves lookups from the shared static instance and
 * returns null for unknown IDs.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleEnemyParamData : CMasterDataBase
    {
        /// <summary>
        /// One align_table row: a main and a sub attribute ID, both kept as strings as read.
        /// </summary>
        public class CAlign
        {
            public string m_sID;       // 属性ID:align_idx
            public string m_sSubID;    // サブのalignのID:sub_align_idx
        }

        /// <summary>
        /// The three skill row classes share one shape (ID, probability, priority) but are separate
        /// types, so code that handles all three must deal with each type on its own.
        /// </summary>
        public class CSupportSkill
        {
            public string m_sID;        // 補助スキル:sus
            public float m_pProbability;    // 発動率:sus_prob
            public int m_iPriority;         // 優先度:sus_priority
        }

        public class CActiveSkill
        {
            public string m_sID;        // アクティブスキル:as
            public float m_pProbability;    // 発動率:as_prob
            public int m_iPriority;         // 優先度:as_priority
        }

        public class CRandomSkill
        {
            public string m_sID;        // ランダムスキル:rs
            public float m_pProbability;    // 発動率:rs_prob
            public int m_iPriority;         // 優先度:rs_priority
        }
        /// <summary>
        /// Position of this entry in the source JSON array, set by Initialize rather than read from
        /// JSON; the third element gets 2.
        /// </summary>
        public int m_iIndex;
        public string m_sName;              // 名称：name
        public string m_sEnemyBone;         // 名称：enemy_bone
        public string m_sBtlEnemyImg;       // 名称：btl_enemy_img
        /// <summary>
        /// Every float field in this record, the skill probabilities included, is filled through
        /// GetPercent rather than a plain numeric read.
        /// </summary>
        public float m_pAvatarScale;        // 名称:avatar_scale
        public float m_pAvatarScaleDetail;  // 名称:avatar_scale_detail
        public string m_sEnemyMotion;       // 名称：enemy_motion
        public string m_sAlwaysEffID;       // 名称：alw_eff_id
        public string m_sAvatarChangeEff;   // 名称：avatar_chg_eff
        public int m_iOffsetX;              // 名称:offset_x
        public int m_iOffsetZ;              // 名称:offset_z
        public string m_sRepelMotionID;     // 名称：repel_motion_id
        public string m_sRetreatTerms;      // 名称：retreat_terms
        public string m_sVoicePackID;       // 名称：voice_pack_id
        /// <summary>
        /// This and the other string arrays here come from GetStringList, as flat lists of strings.
        /// </summary>
        public string[] m_sAddVoPackID;     // 名称:add_vo_pack_id_table
        public string m_sBossFlag;          // 名称:boss_flag
        public string m_sKindID;            // エネミーの種類ID:kind_id
        public string m_sCharaKindID;       // エネミーの種族ID:chara_kind_id
        public string m_sTypeID;            // 錬金タイプID:type_id
        public string m_sTypeDispFlag;      // 錬金タイプ表示フラグID:type_disp_flag
        public string m_sTypeIconColor;     // 錬金タイプアイコン色ID:type_icon_color
        public string m_sSexID;             // 性別ID:sex_id
        public string[] m_sPecID;           // 希少度:pec_id_table
        /// <summary>
        /// Not null after DataInit; zero rows give the shared empty array.
        /// </summary>
        public CAlign[] m_Align;            // 属性:align_table
        public string[] m_sRoleID;          // 使用用途:role_id_table
        public string m_OpusCatID;          // 出典カテゴリー:opus_cat_id
        public int m_iHp;           // HP：hp
        public int m_iPhyAtk;       // 筋力', 筋力=物攻：phy_atk
        public int m_iPhyDef;       // 耐久', 耐久=物防：phy_def
        public int m_iSpeAtk;       // 魔力:spe_atk
        public int m_iSpeDef;       // 抵抗:spe_def
        public float m_pCriticalRate;       // 急所:crt_rate
        public int m_iActVal;       // 敏捷', 敏捷=速さ＋命中＋回避：act_val
        public int m_iActCnt;		// 行動回数：act_cnt

        public string m_sNormalAtkID;   // 攻撃種類：nor_atk_id
        public string m_sAtkCategory;   // ダメージカテゴリ：atk_cat
        public string[] m_sPassiveSkill;    // パッシブスキル：ps_table

        /// <summary>
        /// Like m_Align, each of these three arrays is either the shared empty array or holds one
        /// element per JSON row, in JSON order.
        /// </summary>
        public CSupportSkill[] m_SupportSkill;    // 補助スキル
        public CActiveSkill[] m_ActiveSkill;    // アクティブスキル
        public CRandomSkill[] m_RandomSkill;    // ランダムスキル

        public string m_sSpecialSkillID;            // 特殊スキル：ss_id
        public string m_sSpecialSkillAnimeName;     // 特殊スキルアニメーション名：ss_ani_id
        public string m_sSePackID;      // SEパック：se_pack_id
        public string m_sArrSkill;  // 入場スキル：arr_skill

        public string m_sArrSkillTrgStep;   // 入場スキルの発動タイミング：arr_skill_trg_step
        public string m_sSouvenirSkill;     // 死亡スキル：souvenir_skill
        public string m_sTargetSelectID1;   // ターゲット選択ID(勇者のいるライン)：tgt_slct_id_1
        public string m_sTargetSelectID2;   // ターゲット選択ID(魔王のいるライン)：tgt_slct_id_2        
        public string m_sTargetSelectID3;   // ターゲット選択ID(その他のライン)：tgt_slct_id_3
        public float m_pRetreatProbability;     // 離脱確率：retreat_probability
        public float m_pSpCom;  // 攻防ゲージ確率：sp_com
        public float m_pSphCom; // 攻防ゲージ確率：sph_com
        public int m_iResistAddWeak;      // 弱体耐性：resist_add_weak
        /// <summary>
        /// Read from the key spelled resist_Instant_death, with the capital I.
        /// </summary>
        public int m_iResistInstantDeath;        // 即死耐性：resist_Instant_death

        public int m_iScald; // 火傷：scald
        public int m_iFrostbite; // 凍傷：frostbite

        public int m_iPoison; // 毒：poison レジストポイント
        public int m_iLaceration; // 裂傷：laceration

        public int m_iParalysis; // 麻痺：paralysis レジストポイント
        public int m_iStan; // スタン：stan

        public int m_iConfusion; // 混乱：confusion
        public int m_iCharm; // 魅了：charm

        public int m_iBerserk; // 激昂：berserk
        public int m_iMineralization; // 石化：mineralization

        public int m_iSleep; // 睡眠：sleep
        public int m_iSpSeal;        // スペシャルスキル封印耐性：sp_seal

        public int m_iAsSeal;        // アクティブスキル封印耐性：as_seal
        /// <summary>
        /// Read from the act_patt_id_table key.
        /// </summary>
        public string[] m_sActPatternID; // 行動パターン
    }

    public class DQuestBattleEnemyParam : CMasterRoot
    {
        /// <summary>
        /// Shared instance that the static GetData reads; data must be loaded into this object to
        /// be found.
        /// </summary>
        public static DQuestBattleEnemyParam m_Instance = new DQuestBattleEnemyParam();

        /// <summary>
        /// Keyed by m_sID with the default ordinal comparer, so lookups are case-sensitive.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DQuestBattleEnemyParamData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleEnemyParamData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize reload the table without Add throwing on IDs already
            // stored.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleEnemyParamData l_d = this.DataInit(i_JsonNode[i]);

                // Set after DataInit returns, so the record holds 0 until this line. The value
                // counts every array element in order, so it gives the JSON position even though
                // lookup is by ID.
                l_d.m_iIndex = i;

                // A duplicate or null ID throws here and ends the load; records stored before it
                // remain.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleEnemyParamData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleEnemyParamData l_Data = new DQuestBattleEnemyParamData();

            JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_node = null;
            int count = 0;

            // DataInit sets no ID itself, so the key Initialize uses is whatever LoadBase fills.
            l_Data.LoadBase(l_JsonNode);

            // Each read below writes its own field, so the order of the reads does not change the
            // result.
            l_Data.m_sName = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "name");
            l_Data.m_sEnemyBone = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "enemy_bone");
            l_Data.m_sBtlEnemyImg = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "btl_enemy_img");
            l_Data.m_pAvatarScale = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "avatar_scale");
            l_Data.m_pAvatarScaleDetail = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "avatar_scale_detail");
            l_Data.m_sEnemyMotion = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "enemy_motion");
            l_Data.m_sAlwaysEffID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "alw_eff_id");
            l_Data.m_sAvatarChangeEff = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "avatar_chg_eff");
            l_Data.m_iOffsetX = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "offset_x");
            l_Data.m_iOffsetZ = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "offset_z");
            l_Data.m_sRepelMotionID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "repel_motion_id");
            l_Data.m_sRetreatTerms = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "retreat_terms");
            l_Data.m_sVoicePackID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "voice_pack_id");
            l_Data.m_sAddVoPackID = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "add_vo_pack_id_table");
            l_Data.m_sBossFlag = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "boss_flag");
            l_Data.m_sKindID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "kind_id");
            l_Data.m_sCharaKindID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "chara_kind_id");
            l_Data.m_sTypeID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "type_id");
            l_Data.m_sTypeDispFlag = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "type_disp_flag");
            l_Data.m_sTypeIconColor = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "type_icon_color");
            l_Data.m_sSexID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "sex_id");
            l_Data.m_sPecID = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "pec_id_table");

            {
                string table_name = "align_table";
                // The count sizes m_Align and bounds the loop, so each of rows 0 to count-1
                // becomes one CAlign.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_Align = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyParamData.CAlign>()
                    : new DQuestBattleEnemyParamData.CAlign[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_Align[i] = new DQuestBattleEnemyParamData.CAlign();
                    // With three rows, this fetches rows 0, 1 and 2 in turn.
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_Align[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_node, "align_idx");
                    l_Data.m_Align[i].m_sSubID = SelbeDex.CJsonNodeCtr.GetString(l_node, "sub_align_idx");
                }
            }

            l_Data.m_sRoleID = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "role_id_table");
            l_Data.m_OpusCatID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "opus_cat_id");
            l_Data.m_iHp = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "hp");
            l_Data.m_iPhyAtk = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "phy_atk");
            l_Data.m_iPhyDef = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "phy_def");
            l_Data.m_iSpeAtk = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "spe_atk");
            l_Data.m_iSpeDef = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "spe_def");
            l_Data.m_pCriticalRate = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "crt_rate");
            l_Data.m_iActVal = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "act_val");
            l_Data.m_iActCnt = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "act_cnt");
            l_Data.m_sNormalAtkID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "nor_atk_id");
            l_Data.m_sAtkCategory = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "atk_cat");
            // Passive skills come as a plain string list, unlike the three tables below, whose
            // rows each carry a probability and a priority.
            l_Data.m_sPassiveSkill = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "ps_table");

            {
                string table_name = "sus_table";
                // Same count-then-fill pattern as align_table; zero rows give the shared empty
                // array.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_SupportSkill = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyParamData.CSupportSkill>()
                    : new DQuestBattleEnemyParamData.CSupportSkill[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_SupportSkill[i] = new DQuestBattleEnemyParamData.CSupportSkill();
                    // Row i of sus_table fills element i, so array order matches JSON order.
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_SupportSkill[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_node, "sus");
                    l_Data.m_SupportSkill[i].m_pProbability = SelbeDex.CJsonNodeCtr.GetPercent(l_node, "sus_prob");
                    l_Data.m_SupportSkill[i].m_iPriority = SelbeDex.CJsonNodeCtr.GetInt(l_node, "sus_priority");
                }
            }

            {
                string table_name = "as_table";
                // The active skill table is built the same way, with its own keys (as, as_prob,
                // as_priority).
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_ActiveSkill = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyParamData.CActiveSkill>()
                    : new DQuestBattleEnemyParamData.CActiveSkill[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_ActiveSkill[i] = new DQuestBattleEnemyParamData.CActiveSkill();
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_ActiveSkill[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_node, "as");
                    l_Data.m_ActiveSkill[i].m_pProbability = SelbeDex.CJsonNodeCtr.GetPercent(l_node, "as_prob");
                    l_Data.m_ActiveSkill[i].m_iPriority = SelbeDex.CJsonNodeCtr.GetInt(l_node, "as_priority");
                }
            }

            {
                string table_name = "rs_table";
                // The random skill table follows the same pattern, with the rs keys.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_RandomSkill = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyParamData.CRandomSkill>()
                    : new DQuestBattleEnemyParamData.CRandomSkill[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_RandomSkill[i] = new DQuestBattleEnemyParamData.CRandomSkill();
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_RandomSkill[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_node, "rs");
                    l_Data.m_RandomSkill[i].m_pProbability = SelbeDex.CJsonNodeCtr.GetPercent(l_node, "rs_prob");
                    l_Data.m_RandomSkill[i].m_iPriority = SelbeDex.CJsonNodeCtr.GetInt(l_node, "rs_priority");
                }
            }

            l_Data.m_sSpecialSkillID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "ss_id");
            l_Data.m_sSpecialSkillAnimeName = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "ss_ani_id");
            l_Data.m_sSePackID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "se_pack_id");
            l_Data.m_sArrSkill = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "arr_skill");
            l_Data.m_sArrSkillTrgStep = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "arr_skill_trg_step");
            l_Data.m_sSouvenirSkill = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "souvenir_skill");
            l_Data.m_sTargetSelectID1 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tgt_slct_id_1");
            l_Data.m_sTargetSelectID2 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tgt_slct_id_2");
            l_Data.m_sTargetSelectID3 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tgt_slct_id_3");
            l_Data.m_pRetreatProbability = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "retreat_probability");
            l_Data.m_pSpCom = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "sp_com");
            l_Data.m_pSphCom = SelbeDex.CJsonNodeCtr.GetPercent(l_JsonNode, "sph_com");
            l_Data.m_iResistAddWeak = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "resist_add_weak");
            l_Data.m_iResistInstantDeath = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "resist_Instant_death");
            // Resistances are read in a different order from the field declarations; since each
            // read targets its own field, the order has no effect.
            l_Data.m_iPoison = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "poison");
            l_Data.m_iScald = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "scald");
            l_Data.m_iFrostbite = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "frostbite");
            l_Data.m_iLaceration = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "laceration");
            l_Data.m_iConfusion = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "confusion");
            l_Data.m_iStan = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "stan");
            l_Data.m_iParalysis = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "paralysis");
            l_Data.m_iBerserk = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "berserk");
            l_Data.m_iCharm = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "charm");
            l_Data.m_iSleep = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "sleep");
            l_Data.m_iMineralization = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "mineralization");
            l_Data.m_iSpSeal = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "sp_seal");
            l_Data.m_iAsSeal = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "as_seal");
            l_Data.m_sActPatternID = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "act_patt_id_table");

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleEnemyParamData GetData(
           string i_ID)
        {
            // Covers the public static field having been set to null.
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleEnemyParamData l_data = null;
            // An unknown ID leaves l_data null and the method returns null; a null ID throws in
            // TryGetValue.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
