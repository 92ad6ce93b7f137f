/*
 * Defines the string codes for skills, and the skill master table. DSkillDefine groups static
 * readonly codes for genre, damage category, damage type, target, duplicate priority and LB.
 * DSkillSettingData holds one skill row, including its attack slot and effect lists, and exposes
 * part of it through ISkillUISupport. DSkillSetting parses the JSON array with DataInit into a
 * dictionary keyed by ID and serves rows through the static m_Instance and GetData.
 * DLeveledRandomSkill uses that lookup for skills that are not random.
 */
namespace Galvarex.MD
{
    /// <summary>
    /// The codes are static readonly strings, not const. They therefore cannot serve as case labels
    /// in a switch and must be compared with string equality. A changed value here is picked up by
    /// other assemblies without recompiling them.
    /// </summary>
    public static class DSkillDefine
    {
        //--------------------
        //  利用法1
        //--------------------
        public static readonly string SKILL_GENRE_ROTATION = "rs"; //ローテーションスキル
        public static readonly string SKILL_GENRE_PASSIVE = "ps"; //パッシブスキル
        public static readonly string SKILL_GENRE_SUPPORT = "sus"; //サポートスキル
        public static readonly string SKILL_GENRE_ACTIVE = "as"; //アクティブスキル
        public static readonly string SKILL_GENRE_COMBINATION = "cs"; //コンビネーションスキル
        public static readonly string SKILL_GENRE_SPECIAL = "ss"; //特殊スキル
        public static readonly string SKILL_GENRE_FRAGMENT = "fs"; //欠片専用スキル
        public static readonly string SKILL_GENRE_HERO = "hs"; //英霊スキル

        //--------------------
        //  利用法2
        //--------------------
        public static readonly string DMG_CATEGORY_DEPEND = "dep"; //依存
        public static readonly string DMG_CATEGORY_PHYSICAL = "phy"; //物理
        public static readonly string DMG_CATEGORY_SPECIAL = "spe"; //特殊
        /// <summary>
        /// physpe is a code of its own, not a combination built from phy and spe. An equality check
        /// against DMG_CATEGORY_PHYSICAL does not match it.
        /// </summary>
        public static readonly string DMG_CATEGORY_MULTIPLE = "physpe"; //物理＋特殊
        public static readonly string DMG_CATEGORY_NONE = "none"; //ダメージ無し

        //--------------------
        //  利用法3.
        //--------------------
        public static readonly string DMG_TYPE_DEPEND = "dep"; //依存
        public static readonly string DMG_TYPE_BRAVER = "braver"; //ブレイバー（斬撃）
        public static readonly string DMG_TYPE_SHOOTER = "shooter"; //シューター（射撃）
        public static readonly string DMG_TYPE_PENETRATOR = "penetrator"; //パネトレーター（刺突）
        public static readonly string DMG_TYPE_MYSTIC = "mystic"; //ミスティック（神秘）
        public static readonly string DMG_TYPE_STRIDER = "strider"; //ストライダー（殴打）
        public static readonly string DMG_TYPE_CRUSHER = "crusher"; //クラッシャー（重撃）
        public static readonly string DMG_TYPE_TRICKSTAR = "trickstar"; //トリックスター（魅惑）
        public static readonly string DMG_TYPE_IGNITE = "ignite"; //イグナイト（熱撃）
        public static readonly string DMG_TYPE_EXTEND = "extend"; //エクスプレネクス（跳刺）
        public static readonly string DMG_TYPE_VARIABLE = "variable"; //ヴァリアブル（怨念）
        public static readonly string DMG_TYPE_REAPER = "reaper"; //リーパー（死滅）
        public static readonly string DMG_TYPE_TWINKLE = "twinkle"; //トゥインクル（淑女）
        public static readonly string DMG_TYPE_PHANTOM = "phantom"; //ファントム（精霊）
        public static readonly string DMG_TYPE_NEUTRAL = "neutral"; //ニュートラル（清祓）

        //--------------------
        //  利用法4.
        //--------------------
        public static readonly string TARGET_SYSTEM = "system"; //システム
        public static readonly string TARGET_SELF = "self"; //自分自身
        public static readonly string TARGET_SINGLE_FRONT_ALLY = "single_front_chara"; //前衛の味方単一
        public static readonly string TARGET_ALL_FRONT_ALLY = "all_front_chara"; //前衛の味方全員 (位置対象)
        public static readonly string TARGET_ANY_FRONT_ALLY = "any_front_chara"; //前衛の味方任意単一 (位置対象)
        public static readonly string TARGET_SINGLE_BACK_ALLY = "single_back_chara"; //後衛の味方単一
        public static readonly string TARGET_ALL_BACK_ALLY = "all_back_chara"; //後衛の味方全員 (位置対象)
        public static readonly string TARGET_ANY_BACK_ALLY = "any_back_chara"; //後衛の味方任意単一 (位置対象)
        public static readonly string TARGET_SINGLE_PARTY_ALLY = "single_party_chara"; //パーティの味方単一 (パーティ対象)
        public static readonly string TARGET_ALL_PARTY_ALLY = "all_party_chara"; //パーティの味方全員 (パーティ対象)
        public static readonly string TARGET_ANY_PARTY_ALLY = "any_party_chara"; //パーティの味方任意単一 (パーティ対象)
        public static readonly string TARGET_OT_SELF_FRONT_CHARA = "ot_self_front_chara"; //前衛の自分以外全員
        public static readonly string TARGET_OT_SELF_PARTY_CHARA = "ot_self_party_chara"; //前衛後衛に関係なく自分以外全員
        public static readonly string TARGET_OT_SELF_ALL_CHARA_ENEMY = "ot_self_all_chara_enemy"; //前衛後衛に関係なく自分以外全員
        public static readonly string TARGET_SINGLE_ENEMY = "single_enemy"; //敵１体を対象
        public static readonly string TARGET_ALL_ENEMY = "all_enemy"; //敵全員 (位置対象)
        public static readonly string TARGET_OT_TARGET_ENEMY = "ot_target_enemy"; //対象敵以外全員
        public static readonly string TARGET_ANY_ENEMY = "any_enemy"; //敵任意単一 (位置対象)
        public static readonly string TARGET_SINGLE_CHARA_ENEMY = "single_chara_enemy"; //敵キャラ１体を対象
        public static readonly string TARGET_ALL_CHARA_ENEMY = "all_chara_enemy"; //全敵キャラ単体対象
        public static readonly string TARGET_ANY_CHARA_ENEMY = "any_chara_enemy"; //敵任意単一キャラ (キャラ対象)
        public static readonly string TARGET_OT_FRONT_CHARA_ENEMY = "ot_front_chara_enemy"; //前衛キャラ以外
        public static readonly string TARGET_OT_BACK_CHARA_ENEMY = "ot_back_chara_enemy"; //後衛キャラ以外
        /// <summary>
        /// Its value starts with forcibly_rotation_ rather than one of the shared prefixes above.
        /// </summary>
        public static readonly string TARGET_FORCIBLY_ROTATION_ALL_FRONT = "forcibly_rotation_all_front_chara"; //前衛の味方で全員
        //--------------------
        //  利用法5.
        //--------------------
        public static readonly string DUPLICATION_PRI_FIRST = "first"; //先発優先
        public static readonly string DUPLICATION_PRI_LATE = "late"; //後発優先
        public static readonly string DUPLICATION_PRI_ORDER = "order"; //オーダー優先


        //--------------------
        //  利用法6.
        //--------------------
        public static readonly string LB_NONE = "none";
        public static readonly string LB_1 = "lb1";
        public static readonly string LB_2 = "lb2";
        public static readonly string LB_3 = "lb3";
        public static readonly string LB_4 = "lb4";
        public static readonly string LB_5 = "lb5";
    }

    //-------------------------
    // スキル
    //-------------------------
    public class DSkillSettingData : CMasterDataBase, ISkillUISupport
    {
        /// <summary>
        /// One entry of skill_atk_range_table: an attack range, the self, hit and target animation
        /// names, and a motion, all kept as strings.
        /// </summary>
        public class CRebuild
        {
            public string m_sAtkRange; // 攻撃範囲
            public string m_sSelfAni; // 攻撃差す側の ani
            public string m_sHitAni; // 被弾側の ani
            public string m_sTgtAni; // ターゲットの ani
            public string m_sMotion; // モーション
        }

        /// <summary>
        /// One entry of skill_eff_id_table, pairing an effect ID with an animation name.
        /// </summary>
        public class CEffect
        {
            public string m_sID; // スキルエフェクトID 
            public string m_sAnime; // アニメ
        }

        public string m_sName; // スキル名 
        public string m_sNameRuby; // スキル名ふりがな
        public string m_sInfo; // 説明文
        public string m_sIcon; // アイコン画像ID × 
        public string m_sGenre; // 種別 
        public string m_sAtkCategory; // ダメージ種類
        public string m_sType1; // タイプ種類
        /// <summary>
        /// Never null after DataInit, because an empty table gives the shared empty array. Entries
        /// keep the JSON list order.
        /// </summary>
        public CRebuild[] m_Rebuild; // 攻撃スロット
        public bool m_bEffDispFlag; // エフェクト表示フラグ
        public bool m_bIconDispFlag; // アイコン表示フラグ
        public int m_iChargeTime; // チャージタイム
        public int m_iCoolTime; // クールタイム 
        public int m_iUseLimit; // 使用回数
        /// <summary>
        /// Read with GetPercent rather than the GetFloat used for m_fSpAcqBaseVal.
        /// </summary>
        public float m_pProb; // 発動確率
        public int m_iSP; // SP
        public string m_sRotTiming; // ローテーションスキル発動タイミング
        public string m_sBgm; // BGM ×
        public string m_sOverWriteID; // 上書きスキルID ×
        public string m_sOverWriteRelCond; // 上書き解放指定 ×
        public string m_sTimerEna; // タイマー起動条件
        public string m_sTimerDis; // タイマー停止条件
        public float m_fSpAcqBaseVal; // インパクト獲得量の母数
        public int m_iSphereAcqBaseVal; // スフィア獲得量の母数
        public int m_iRandLotWait; // 抽選待機時間
        /// <summary>
        /// Same rule as m_Rebuild: the shared empty array when skill_eff_id_table is empty,
        /// otherwise one CEffect per element, in order.
        /// </summary>
        public CEffect[] m_Effect; // エフェクト
        /// <summary>
        /// These properties read the fields on each access, so a field changed after loading shows
        /// through them. Limit maps to m_iUseLimit and Sp to m_iSP.
        /// </summary>
        public string Name => m_sName;
        public string NameRuby => m_sNameRuby;
        public string Info => m_sInfo;
        public string Icon => m_sIcon;
        public int ChargeTime => m_iChargeTime;
        public int CoolTime => m_iCoolTime;
        public int Sp => m_iSP;
        public int Limit => m_iUseLimit;
        public string Genre => m_sGenre;
    }

    /// <summary>
    /// The skill master table. Its GetData is the lookup DLeveledRandomSkill uses when a skill has
    /// a SkillID.
    /// </summary>
    public class DSkillSetting : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Reloading clears every skill first. Two rows with the same ID make Add throw and
            // stop the load at that row.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i)
            {
                DSkillSettingData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        /// <summary>
        /// Reads one skill row in a fixed sequence: base fields, text and type fields, the attack
        /// slot table, scalar timing and point values, then the effect table. listPath, count and
        /// childnode are shared by the two tables, so each is set again before the second loop.
        /// </summary>
        private DSkillSettingData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSkillSettingData();
            var node = i_JsonNode;
            SelbeDex.Json.JsonNode childnode = null;
            int count = 0;

            data.LoadBase(node);
            data.m_sName = SelbeDex.CJsonNodeCtr.GetString(node, "skill_name");
            data.m_sNameRuby = SelbeDex.CJsonNodeCtr.GetString(node, "skill_name_ruby");
            data.m_sInfo = SelbeDex.CJsonNodeCtr.GetString(node, "skill_info");
            data.m_sIcon = SelbeDex.CJsonNodeCtr.GetString(node, "skill_icon");
            data.m_sGenre = SelbeDex.CJsonNodeCtr.GetString(node, "skill_genre");
            data.m_sAtkCategory = SelbeDex.CJsonNodeCtr.GetString(node, "skill_atk_cat");
            data.m_sType1 = SelbeDex.CJsonNodeCtr.GetString(node, "skill_type_1");

            string listPath = "skill_atk_range_table";
            // For example, a row with three entries in skill_atk_range_table gives count 3 and an
            // m_Rebuild of length 3. With no entries, count 0 selects Array.Empty.
            count = SelbeDex.CJsonNodeCtr.GetListCount(node, listPath);
            if(count == 0)
            {
                data.m_Rebuild = System.Array.Empty<DSkillSettingData.CRebuild>();
            }
            else
            {
                data.m_Rebuild = new DSkillSettingData.CRebuild[count];
                for (int i = 0; i < count; ++i)
                {
                    data.m_Rebuild[i] = new DSkillSettingData.CRebuild();
                    // The list is indexed by path on every pass; childnode holds only the current
                    // element.
                    childnode = node[listPath][i];
                    data.m_Rebuild[i].m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_atk_range");
                    data.m_Rebuild[i].m_sSelfAni = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_self_ani");
                    data.m_Rebuild[i].m_sHitAni = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_hit_ani");
                    data.m_Rebuild[i].m_sTgtAni = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_tgt_ani");
                    data.m_Rebuild[i].m_sMotion = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_mot");
                }
            }

            
            data.m_bEffDispFlag = SelbeDex.CJsonNodeCtr.GetBool(node, "skill_eff_disp_flag");
            data.m_bIconDispFlag = SelbeDex.CJsonNodeCtr.GetBool(node, "skill_icon_disp_flag");
            data.m_iChargeTime = SelbeDex.CJsonNodeCtr.GetInt(node, "skill_cht");
            data.m_iCoolTime = SelbeDex.CJsonNodeCtr.GetInt(node, "skill_cot");
            data.m_iUseLimit = SelbeDex.CJsonNodeCtr.GetInt(node, "skill_lim");
            data.m_pProb = SelbeDex.CJsonNodeCtr.GetPercent(node, "skill_prob");
            data.m_iSP = SelbeDex.CJsonNodeCtr.GetInt(node, "sp_skill_point");
            data.m_sRotTiming = SelbeDex.CJsonNodeCtr.GetString(node, "rot_skill_tim");
            data.m_sBgm = SelbeDex.CJsonNodeCtr.GetString(node, "skill_bgm");
            data.m_sOverWriteID = SelbeDex.CJsonNodeCtr.GetString(node, "skill_ow_id");
            data.m_sOverWriteRelCond = SelbeDex.CJsonNodeCtr.GetString(node, "skill_ow_rel_cond");
            data.m_sTimerEna = SelbeDex.CJsonNodeCtr.GetString(node, "skill_timer_ena");
            data.m_sTimerDis = SelbeDex.CJsonNodeCtr.GetString(node, "skill_timer_dis");
            data.m_fSpAcqBaseVal = SelbeDex.CJsonNodeCtr.GetFloat(node, "skill_sp_acq_base_val");
            data.m_iSphereAcqBaseVal = SelbeDex.CJsonNodeCtr.GetInt(node, "skill_sphere_base_val");
            data.m_iRandLotWait = SelbeDex.CJsonNodeCtr.GetInt(node, "skill_lot_wt");
            // listPath is reassigned here so that the second GetListCount and its loop read the
            // effect table, not the attack slots.
            listPath = "skill_eff_id_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(node, listPath);
            if(count == 0)
            {
                data.m_Effect = System.Array.Empty<DSkillSettingData.CEffect>();
            }
            else
            {
                data.m_Effect = new DSkillSettingData.CEffect[count];
                for (int i = 0; i < count; ++i)
                {
                    data.m_Effect[i] = new DSkillSettingData.CEffect();
                    childnode = node[listPath][i];
                    data.m_Effect[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_eff_id");
                    data.m_Effect[i].m_sAnime = SelbeDex.CJsonNodeCtr.GetString(childnode, "skill_anime");
                }
            }
            return data;
        }

        public static DSkillSettingData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSkillSettingData ret = null;
            // Returns null on a miss, which GetName in DLeveledRandomSkill turns into an empty
            // name.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }
        /// <summary>
        /// Keyed by m_sID, as set by LoadBase inside DataInit.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillSettingData>();
        public static DSkillSetting m_Instance = new DSkillSetting();
    }
}
