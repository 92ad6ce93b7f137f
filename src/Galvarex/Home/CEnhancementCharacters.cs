/*
 * Holds the enhancement screen's roster of owned characters and heroines as value-type CParameter
 * records in one static list, built from CCharacters.CParameter snapshots through AddCharacter and
 * SetParam. Each record works out its base stats from master-data growth curves in CalcParam. It
 * also tracks level, experience, rebuild stage and per-stat enhancement, and reports whether exp,
 * stat, skill, rebuild or ex-rebuild enhancement can be paid for with held materials and coins.
 * One preview copy, m_AfterParam, is made by MakeAfterParam and then either written into the
 * roster by AfterToNow or restored by ResetAfter. Because the records are structs, every change to
 * a roster entry is made on a copy and stored back by index.
 */
using System;
using System.Collections.Generic;
using Galvarex.Game;

namespace Galvarex.Home
{
    /// <summary>
    /// Instances carry no state: the roster, the result rows and the preview are all static, so
    /// every caller shares them.
    /// </summary>
    public class CEnhancementCharacters
    {
        //　再試練限界
        public const int REBUILD_MAX = 4;

        //　パラメータ
        public struct CParameter
        {
            /// <summary>
            /// The snapshot this record was built from. It is null after the constructor until
            /// SetParam assigns it. SetSkill, the Get and special-skill sorts, the possession-ID
            /// update and Filter's category check all read it.
            /// </summary>
            public CCharacters.CParameter m_CParam;

            /// <summary>
            /// Character or heroine master ID. GetParam, OverwriteParam and the string overload of
            /// MakeAfterParam find entries by it.
            /// </summary>
            public string m_strID;              //　IDを控えておけばやり直す必要は無くなる
            public string m_strPossessionID;    //　これ唯一のキャラクター固有ID
            /// <summary>
            /// Any nonzero heroine argument to the constructor sets this, and the flag decides
            /// whether m_HeroineData or m_Data, m_ExpData and m_RarityData are read.
            /// </summary>
            public bool m_bHeroine;

            public int m_Level;
            public int m_LevelLimit;	//レベル上限開放制
            public long m_Exp;
            /// <summary>
            /// Rebuild stage from 0 to REBUILD_MAX. It indexes m_iRebuildMaxLevel, m_lRebuildCost
            /// and the rows of the rebuild material table.
            /// </summary>
            public int m_RebuildLevel;
            /// <summary>
            /// GetLevelLimit adds two levels per ex-rebuild on top of the stage cap.
            /// </summary>
            public int m_ExRebuildCount;
            /// <summary>
            /// The five base stats are written by CalcParam. Enhancement and intimacy bonuses are
            /// kept apart, and the stat sort comparers add all three together.
            /// </summary>
            public int m_Hp;
            public int m_PhyAtk;
            public int m_PhyDef;
            public int m_SpeAtk;
            public int m_SpeDef;
            /// <summary>
            /// Enhancement bonuses raised by AddEnh, each capped at
            /// CCharacterEnhancement.PARAMETER_MAX.
            /// </summary>
            public int m_HpEnh;
            public int m_PhyAtkEnh;
            public int m_PhyDefEnh;
            public int m_SpeAtkEnh;
            public int m_SpeDefEnh;
            public int m_HpInt;
            public int m_PhyAtkInt;
            public int m_PhyDefInt;
            public int m_SpeAtkInt;
            public int m_SpeDefInt;
            public List<CSkill> m_lstSkill;

            /// <summary>
            /// Only one of m_HeroineData and m_Data is filled, as chosen by m_bHeroine. Readers
            /// such as CompareBookIDU and Filter branch on that flag.
            /// </summary>
            public MD.DHeroineData m_HeroineData;
            public MD.DHeroineSettingData m_HeroineSettingData;

            public MD.DCharacterData m_Data;
            /// <summary>
            /// Cumulative experience table for characters, read by GetNextLevelExp and
            /// GetNowLevelExp.
            /// </summary>
            public MD.DCharacterExpData m_ExpData;
            /// <summary>
            /// Rarity record holding the per-stage level caps, the rebuild coin costs and the
            /// ex-rebuild cost and material tables.
            /// </summary>
            public MD.DCharacterRarityData m_RarityData;
            public int m_Intimacy;
            public int m_IntExp;
            /// <summary>
            /// SetParam sets this to m_lstParam.Count at the time of the call, so AddCharacter
            /// numbers entries 0, 1, 2 in the order they are added.
            /// </summary>
            public int m_Get;
            /// <summary>
            /// Visibility flag written by Filter. The constructor sets it true.
            /// </summary>
            public bool m_bDisp;
            /// <summary>
            /// Set by SetEventInfo for characters in an event's bonus groups and reset by
            /// ClearEventFlag.
            /// </summary>
            public bool m_bEvent;
            /// <summary>
            /// Stays DateTime.MinValue unless SetEventInfo parses a limited-time end date into it.
            /// </summary>
            public DateTime m_LimitDate;
            public bool m_bSearching;
            public bool m_bNotSelect;
            public bool m_bEnhanceOk;
            public bool m_bCampaign;

            /// <summary>
            /// Both branches assign every field, as a struct constructor must; they differ only in
            /// which master data they read. Level, cap and experience here are starting values that
            /// SetParam overwrites with the snapshot's.
            /// </summary>
            public CParameter(string str_id, int heroine = 0)
            {
                m_CParam = null;
                m_strID = str_id;
                m_strPossessionID = "";
                m_bHeroine = heroine == 0 ? false : true;
                m_HeroineSettingData = null;
                m_LimitDate = DateTime.MinValue;
                m_bCampaign = false;
                if (m_bHeroine)
                {
                    m_Data = null;
                    m_ExpData = null;
                    m_RarityData = null;
                    // Heroines leave m_Data, m_ExpData and m_RarityData null here. SetParam later
                    // fills m_RarityData from the heroine setting for the current rebuild stage.
                    m_HeroineData = MD.DHeroine.GetData(m_strID);
                    m_ExRebuildCount = 0;
                    m_RebuildLevel = 0;
                    // A heroine's cap is not taken from a table: GetLevelLimit returns whatever
                    // m_LevelLimit holds.
                    m_LevelLimit = 1;
                    m_Level = 1;
                    m_Exp = 0;
                    // Base stats start at the master maximums until CalcParam replaces them.
                    m_Hp = m_HeroineData.m_iHpMax;
                    m_PhyAtk = m_HeroineData.m_iPhyAtkMax;
                    m_PhyDef = m_HeroineData.m_iPhyDefMax;
                    m_SpeAtk = m_HeroineData.m_iSpeAtkMax;
                    m_SpeDef = m_HeroineData.m_iSpeDefMax;
                    m_HpEnh = m_PhyAtkEnh = m_PhyDefEnh = m_SpeAtkEnh = m_SpeDefEnh = 0;
                    m_HpInt = m_PhyAtkInt = m_PhyDefInt = m_SpeAtkInt = m_SpeDefInt = 0;
                    m_lstSkill = new List<CSkill>();
                    m_Intimacy = 0;
                    m_IntExp = 0;
                    m_Get = 0;
                    m_bDisp = true;
                    m_bEvent = false;
                    m_bSearching = false;
                    m_bNotSelect = false;
                    m_bEnhanceOk = false;
                }
                else
                {
                    m_HeroineData = null;
                    m_Data = MD.DCharacter.GetData(m_strID);
                    m_ExpData = MD.DCharacterExp.GetData(m_Data.m_sCharaExpID);
                    m_RarityData = MD.DCharacterRarity.GetData(m_Data.m_sRarityID);
                    m_ExRebuildCount = 0;
                    m_RebuildLevel = 0;
                    {
                        // With both counters at zero this is m_iRebuildMaxLevel[0] + 0, the same
                        // value GetLevelLimit would give.
                        int level_limit = m_RarityData.m_iRebuildMaxLevel[m_RebuildLevel];
                        level_limit += m_ExRebuildCount * 2;
                        m_LevelLimit = level_limit;
                        m_Level = 1;
                        // Level 1's cumulative threshold is m_lExp[0], the index GetNowLevelExp
                        // also uses for level 1.
                        m_Exp = m_ExpData.m_lExp[m_Level - 1];
                        m_Hp = m_Data.m_iHpMax;
                        m_PhyAtk = m_Data.m_iPhyAtkMax;
                        m_PhyDef = m_Data.m_iPhyDefMax;
                        m_SpeAtk = m_Data.m_iSpeAtkMax;
                        m_SpeDef = m_Data.m_iSpeDefMax;
                        m_HpEnh = m_PhyAtkEnh = m_PhyDefEnh = m_SpeAtkEnh = m_SpeDefEnh = 0;
                        m_HpInt = m_PhyAtkInt = m_PhyDefInt = m_SpeAtkInt = m_SpeDefInt = 0;
                        m_lstSkill = new List<CSkill>();
                        m_Intimacy = 0;
                        m_IntExp = 0;
                        m_Get = 0;
                        m_bDisp = true;
                        m_bEvent = false;
                        m_bSearching = false;
                        m_bNotSelect = false;
                        m_bEnhanceOk = false;
                    }
                }
            }

            /// <summary>
            /// Rebuilds m_lstSkill from m_CParam, so m_CParam must be assigned first, as SetParam
            /// does. The snapshot's m_RSkill comes first, then each released active skill in list
            /// order. Unreleased skills are left out.
            /// </summary>
            public void SetSkill()
            {
                m_lstSkill.Clear();

                // CSkill is a struct, so each Add stores a copy. Reusing this one variable for
                // later entries leaves the earlier ones unchanged.
                CEnhancementCharacters.CSkill skill = new CSkill();
                skill.m_strID = m_CParam.m_RSkill.m_strSkillID;
                skill.m_Level = m_CParam.m_RSkill.m_Lv;
                // True when the skill data names any override ID. m_OverWrite takes the first
                // element of the skill's m_Enh array.
                skill.m_bOverWrite = m_CParam.m_RSkill.m_Data.m_sOverWriteID != "";
                skill.m_OverWrite = m_CParam.m_RSkill.m_Enh[0];
                m_lstSkill.Add(skill);

                foreach (var active_skill in m_CParam.m_lstASkill)
                {
                    if (active_skill.m_bReleased)
                    {
                        skill.m_strID = active_skill.m_strSkillID;
                        skill.m_Level = active_skill.m_Lv;
                        skill.m_bOverWrite = active_skill.m_Data.m_sOverWriteID != "";
                        skill.m_OverWrite = active_skill.m_Enh[0];
                        m_lstSkill.Add(skill);
                    }
                }
            }

            //　レベルはMaxになっているかどうか
            public bool IsLevelMax()
            {
                // Compares against the fixed level 100, whatever the current cap is. IsLevelLimit
                // checks the current cap instead.
                return m_Level == 100;
            }

            //　レベル現在値での上限
            public int GetLevelLimit()
            {
                int level_limit = 0;
                // Heroines return the stored m_LevelLimit. Characters derive the cap from rarity
                // and stage: a table cap of 60 at the current stage with one ex-rebuild gives 60 +
                // 2 = 62.
                if (m_bHeroine)
                {
                    level_limit = m_LevelLimit;
                }
                else
                {
                    level_limit = m_RarityData.m_iRebuildMaxLevel[m_RebuildLevel];
					level_limit += m_ExRebuildCount * 2;
                }

                return level_limit;
            }

            //　レベル次レベルでの上限
            public int GetNextLevelLimit()
            {
                // At REBUILD_MAX the index does not advance, so the result equals the current
                // stage's cap instead of reading past the table.
                int index = (m_RebuildLevel == REBUILD_MAX) ? m_RebuildLevel : m_RebuildLevel + 1;

                int level_limit = m_RarityData.m_iRebuildMaxLevel[index];
                return level_limit;
            }
            //	レベル次レベルでの上限
            public int GetNextLevelLimitEx()
			{
                // Always starts from the final stage's cap and adds two per ex-rebuild, counting
                // the next one. A cap of 80 with m_ExRebuildCount 2 gives 80 + 6 = 86, and any
                // result above 100 is cut to 100.
                int level_limit = m_RarityData.m_iRebuildMaxLevel[REBUILD_MAX];
                level_limit += (m_ExRebuildCount + 1) * 2;
                if (100 < level_limit) level_limit = 100;

                return level_limit;
            }

            //　レベルは上限レベルになっているかどうか
            public bool IsLevelLimitMax()
            {
                // True once the current cap has reached 100. IsExRebuildOk uses this to refuse
                // further ex-rebuilds.
                return GetLevelLimit() == 100 ? true : false;
            }

            //　レベルは上限レベルになっているかどうか
            public bool IsLevelLimit()
            {
                // Exact equality with the current cap. AddExp stops the level at this cap, and the
                // exp and rebuild checks both read this result.
                return m_Level == GetLevelLimit() ? true : false;
            }

            //　生成、レベル指定でパラメータを返す
            public int[] CalcParam(bool b_flag = false, int level = -1)
            {
                // A level of -1 means m_Level. Any other value must be 1 or more, because the
                // curves are read at lv - 1.
                int lv = (level == -1) ? m_Level : level;

                //	最大能力
                float[] ex_max_param = GetExMaxParamF();
                // Both arrays use the stat order found throughout: 0 HP, 1 physical attack, 2
                // physical defence, 3 special attack, 4 special defence.
                float[] max_param = GetMaxParamF();
                float[] temp_result = new float[5];

                //	現基礎パラメータ
                MD.DCharacterGrowthCurveData curve = MD.DCharacterGrowthCurve.GetData(m_bHeroine ? m_HeroineData.m_sGrowtCrv : m_Data.m_sGrowtCrvID);
                // The ex curve's ID comes from the base curve record, so the ex curve is chosen by
                // master data and not by this character.
                MD.DCharacterGrowthCurveData ex_curve = MD.DCharacterGrowthCurve.GetData(curve.m_sExGrowtCrvID);
                float rate = curve.m_pGrowthCurve[lv - 1];
                // With no ex-rebuild the ex term is zero and each stat is just max * rate.
                float ex_rate = (0 < m_ExRebuildCount) ? ex_curve.m_pGrowthCurve[lv - 1] : 0.0f;
                for (int i = 0; i < temp_result.Length; i++)
                {
                    // Example: max 1000, ex max 1200, rate 0.5 and ex rate 0.25 give (200 * 0.25)
                    // + (1000 * 0.5) = 550.
                    temp_result[i] = ((ex_max_param[i] - max_param[i]) * ex_rate) + (max_param[i] * rate);
                }

                //  引数が指定していない時は内部値を書き換える。
                if (!b_flag)
                {
                    // With b_flag false the results are written into the base stats.
                    // MakeResultParam passes true so it can sample many levels without changing
                    // the record.
                    m_Hp = (int)temp_result[0];
                    m_PhyAtk = (int)temp_result[1];
                    m_PhyDef = (int)temp_result[2];
                    m_SpeAtk = (int)temp_result[3];
                    m_SpeDef = (int)temp_result[4];
                }

                int[] result = new int[5];
                // The casts truncate toward zero, so 549.9 becomes 549 in both the fields and the
                // returned array.
                result[0] = (int)temp_result[0];
                result[1] = (int)temp_result[1];
                result[2] = (int)temp_result[2];
                result[3] = (int)temp_result[3];
                result[4] = (int)temp_result[4];

                return result;
            }

            //	パラメータを取得
            public int[] GetParam()
            {
                // Returns a new array of the base stats only, without enhancement or intimacy.
                int[] param = new int[5];

                param[0] = m_Hp;
                param[1] = m_PhyAtk;
                param[2] = m_PhyDef;
                param[3] = m_SpeAtk;
                param[4] = m_SpeDef;

                return param;
            }

            //	最大パラメータを取得
            public int[] GetMaxParam()
            {
                // Integer copy of the master-data maximums, taken from heroine or character data
                // by m_bHeroine.
                int[] param = new int[5];

                if (m_bHeroine)
                {
                    param[0] = m_HeroineData.m_iHpMax;
                    param[1] = m_HeroineData.m_iPhyAtkMax;
                    param[2] = m_HeroineData.m_iPhyDefMax;
                    param[3] = m_HeroineData.m_iSpeAtkMax;
                    param[4] = m_HeroineData.m_iSpeDefMax;
                }
                else
                {
                    param[0] = m_Data.m_iHpMax;
                    param[1] = m_Data.m_iPhyAtkMax;
                    param[2] = m_Data.m_iPhyDefMax;
                    param[3] = m_Data.m_iSpeAtkMax;
                    param[4] = m_Data.m_iSpeDefMax;
                }

                return param;
            }

            //	最大パラメータを取得
            public float[] GetMaxParamF()
            {
                // Same values as GetMaxParam but as floats, so CalcParam multiplies them without
                // integer truncation.
                float[] param = new float[5];

                if (m_bHeroine)
                {
                    param[0] = m_HeroineData.m_iHpMax;
                    param[1] = m_HeroineData.m_iPhyAtkMax;
                    param[2] = m_HeroineData.m_iPhyDefMax;
                    param[3] = m_HeroineData.m_iSpeAtkMax;
                    param[4] = m_HeroineData.m_iSpeDefMax;
                }
                else
                {
                    param[0] = m_Data.m_iHpMax;
                    param[1] = m_Data.m_iPhyAtkMax;
                    param[2] = m_Data.m_iPhyDefMax;
                    param[3] = m_Data.m_iSpeAtkMax;
                    param[4] = m_Data.m_iSpeDefMax;
                }

                return param;
            }

            //  体強化実行
            public void RebuildExec()
            {
                // The stage stops at REBUILD_MAX. Further calls only refresh m_LevelLimit.
                if (m_RebuildLevel < REBUILD_MAX)
                {
                    m_RebuildLevel++;
                }

                // The stored cap must be recomputed after the stage change, because AddExp
                // compares the level against it.
                m_LevelLimit = GetLevelLimit();
            }

            //	魂強化実行
            public void ExRebuildExec() {
                // Nothing bounds the count here; IsExRebuildOk is the check callers use first.
                // Each count raises the cap by two through GetLevelLimit.
                m_ExRebuildCount++;

                m_LevelLimit = GetLevelLimit();
            }

            //	最大パラメータを取得
            public int[] GetExMaxParam() {
                int[] param = new int[5];

                // Heroines have no ex maximums, so all five entries are zero.
                if (m_bHeroine) {
                    param[0] = 0;
                    param[1] = 0;
                    param[2] = 0;
                    param[3] = 0;
                    param[4] = 0;
                } else {
                    param[0] = m_Data.m_iExHpMax;
                    param[1] = m_Data.m_iExPhyAtkMax;
                    param[2] = m_Data.m_iExPhyDefMax;
                    param[3] = m_Data.m_iExSpeAtkMax;
                    param[4] = m_Data.m_iExSpeDefMax;
                }

                return param;
            }

            //	最大パラメータを取得
            public float[] GetExMaxParamF() {
                // Float form of GetExMaxParam, used by CalcParam.
                float[] param = new float[5];

                if (m_bHeroine) {
                    param[0] = 0;
                    param[1] = 0;
                    param[2] = 0;
                    param[3] = 0;
                    param[4] = 0;
                } else {
                    param[0] = m_Data.m_iExHpMax;
                    param[1] = m_Data.m_iExPhyAtkMax;
                    param[2] = m_Data.m_iExPhyDefMax;
                    param[3] = m_Data.m_iExSpeAtkMax;
                    param[4] = m_Data.m_iExSpeDefMax;
                }

                return param;
            }

            //	増強値取得
            public int[] GetEnh()
            {
                // Returns the enhancement bonuses in the shared five-stat order.
                int[] param = new int[5];

                param[0] = m_HpEnh;
                param[1] = m_PhyAtkEnh;
                param[2] = m_PhyDefEnh;
                param[3] = m_SpeAtkEnh;
                param[4] = m_SpeDefEnh;

                return param;
            }

            //  増強値を増やす
            public void AddEnh(int[] param)
            {
                // param needs at least five entries in stat order. Each value is added and each
                // total is then capped at PARAMETER_MAX. Nothing bounds the totals from below, so
                // negative entries lower a bonus.
                m_HpEnh += param[0];
                m_PhyAtkEnh += param[1];
                m_PhyDefEnh += param[2];
                m_SpeAtkEnh += param[3];
                m_SpeDefEnh += param[4];

                if (CCharacterEnhancement.PARAMETER_MAX < m_HpEnh) m_HpEnh = CCharacterEnhancement.PARAMETER_MAX;
                if (CCharacterEnhancement.PARAMETER_MAX < m_PhyAtkEnh) m_PhyAtkEnh = CCharacterEnhancement.PARAMETER_MAX;
                if (CCharacterEnhancement.PARAMETER_MAX < m_PhyDefEnh) m_PhyDefEnh = CCharacterEnhancement.PARAMETER_MAX;
                if (CCharacterEnhancement.PARAMETER_MAX < m_SpeAtkEnh) m_SpeAtkEnh = CCharacterEnhancement.PARAMETER_MAX;
                if (CCharacterEnhancement.PARAMETER_MAX < m_SpeDefEnh) m_SpeDefEnh = CCharacterEnhancement.PARAMETER_MAX;
            }

            public bool IsEnhHpMax()
            {
                // Uses >=, so a value sitting exactly at the cap counts as maxed. Filter and
                // IsParamEnhanceOk use these per-stat tests.
                return m_HpEnh >= CCharacterEnhancement.PARAMETER_MAX ? true : false;
            }

            public bool IsEnhPhyAtkMax()
            {
                return m_PhyAtkEnh >= CCharacterEnhancement.PARAMETER_MAX ? true : false;
            }

            public bool IsEnhPhyDefMax()
            {
                return m_PhyDefEnh >= CCharacterEnhancement.PARAMETER_MAX ? true : false;
            }

            public bool IsEnhSpeAtkMax()
            {
                return m_SpeAtkEnh >= CCharacterEnhancement.PARAMETER_MAX ? true : false;
            }

            public bool IsEnhSpeDefMax()
            {
                return m_SpeDefEnh >= CCharacterEnhancement.PARAMETER_MAX ? true : false;
            }

            public bool IsEnhMax()
            {
                // True only when all five bonuses are capped, which makes IsParamEnhanceOk return
                // false at once.
                return IsEnhHpMax() && IsEnhPhyAtkMax()
                    && IsEnhPhyDefMax() && IsEnhSpeAtkMax()
                    && IsEnhSpeDefMax();
            }

            //　経験値を得る
            public void AddExp(long add_exp)
            {
                // Recomputes the cap first so that a rebuild done since the last call is taken
                // into account. At the cap, the added experience is ignored entirely.
                m_LevelLimit = GetLevelLimit();
                if (m_Level == m_LevelLimit) return;

                m_Exp += add_exp;
                long next = GetNextLevelExp();
                // A next value of 0 means there is no further level data, and the loop ends.
                // Example: at level 5 with cap 6 and m_Exp 100, adding 300 passes the level-6
                // threshold of 350, so the level becomes 6 and m_Exp is clamped to 350, dropping
                // the surplus.
                while (next != 0 && next <= m_Exp)
                {
                    m_Level++;
                    if (m_Level == m_LevelLimit)
                    {
                        m_Exp = next;
                        break;
                    }
                    // Each pass reads the threshold for the new level, so one large gain can climb
                    // several levels in one call.
                    next = GetNextLevelExp();
                }
            }

            //　次のレベルまでの必要経験値
            public long GetNextLevelExp(int now_level = -1)
            {
                //　現在のレベル情報を取得
                if (now_level == -1) now_level = m_Level;

                //  Max
                if (m_bHeroine)
                {
                    // Heroine thresholds come from a level record keyed by the next level number
                    // as text, so level 7 reads record "8". A missing record gives 0, which AddExp
                    // treats as the end.
                    MD.DHeroineLevelData hl_data = MD.DHeroineLevel.GetData((now_level + 1).ToString());
                    if (hl_data != null) { return hl_data.m_lReqExp; }
                    return 0;
                }

                // In the character table m_lExp[n] is the cumulative amount for level n + 1, so
                // level 5 reads m_lExp[5]. Any level at or past the table's length returns 0.
                if (m_ExpData.m_lExp.Length <= now_level)
                    return 0;

                return m_ExpData.m_lExp[now_level];
            }

            //　今のレベルに到達するまでに必要とした経験値
            public long GetNowLevelExp(int now_level = -1)
            {
                //　現在のレベル情報を取得
                if (now_level == -1) now_level = m_Level;
                
                if (m_bHeroine)
                {
                    // Keyed by the current level, one below GetNextLevelExp's key, so the two
                    // calls bracket the current level's experience range.
                    MD.DHeroineLevelData hl_data = MD.DHeroineLevel.GetData(now_level.ToString());
                    if (hl_data != null) { return hl_data.m_lReqExp; }
                    return 0;
                }

                // Level 0 or below, or a level beyond the table, returns 0 instead of reading out
                // of range.
                if (now_level <= 0 || m_ExpData.m_lExp.Length < now_level)
                    return 0;
                
                return m_ExpData.m_lExp[now_level - 1];	//	レベルを管理しているカウンタが1から始まっているので配列数合わせ
            }

            /// <summary>
            /// True when the level is below its cap, at least one held material has a category
            /// starting with chara_exp, and the coins cover the growth cost at the current level.
            /// </summary>
            public bool IsExpEnhanceOk()
            {
                if (IsLevelLimit()) return false;
             
                foreach (var mat in CMaterials.GetList())
                {
                    // Materials held in zero quantity are skipped before their item data is looked
                    // up.
                    if (mat.m_HaveCount == 0) continue;

                    var item_data = MD.DItemSetting.GetData(mat.m_strID);
                    //　ID文字列の比較より先頭文字列の比較の方が軽そうなのでそちらを使っています
                    const string str_temp = "chara_exp";
                    if (!item_data.m_sCategorySelect.StartsWith(str_temp)) continue;

                    // The cost comes from the rarity record at index m_Level - 1 and does not
                    // depend on the material, so one qualifying material is enough. It reads
                    // m_RarityData, which a heroine only gets through SetParam.
                    var growth_op_data = MD.DCharacterGrowthOp.GetData(m_RarityData.m_sReinBasicCost);
                    if (growth_op_data != null && growth_op_data.m_lOp[m_Level - 1] <= CGameWork.m_PlayerData.m_Coins) return true;
                }
                return false;
            }

            /// <summary>
            /// Returns true at the first held material that meets every condition: a category
            /// starting with para_rfc, coins of at least its m_iQty, a character-type match or the
            /// wildcard none, and a target stat still under its cap.
            /// </summary>
            public bool IsParamEnhanceOk()
            {
                if (IsEnhMax()) return false;

                foreach (var mat in CMaterials.GetList())
                {
                    if (mat.m_HaveCount == 0) continue;

                    var item_data = MD.DItemSetting.GetData(mat.m_strID);
                    //　ID文字列の比較より先頭文字列の比較の方が軽そうなのでそちらを使っています
                    const string str_temp = "para_rfc";
                    if (item_data.m_sCategorySelect.StartsWith(str_temp) && CGameWork.m_PlayerData.m_Coins >= item_data.m_iQty)
                    {
                        var character_type = m_bHeroine ? m_HeroineData.m_sTypeID : m_Data.m_sTypeID;
                        // The stat names hp, phy_atk, phy_def, spe_atk and spe_def map to the five
                        // per-stat cap checks. Any other name never returns true.
                        if (item_data.m_sCharaTypeSelect == character_type || item_data.m_sCharaTypeSelect == "none") {
                            if (item_data.m_sApplyParamSelect == "hp" && !IsEnhHpMax()) return true;
                            if (item_data.m_sApplyParamSelect == "phy_atk" && !IsEnhPhyAtkMax()) return true;
                            if (item_data.m_sApplyParamSelect == "phy_def" && !IsEnhPhyDefMax()) return true;
                            if (item_data.m_sApplyParamSelect == "spe_atk" && !IsEnhSpeAtkMax()) return true;
                            if (item_data.m_sApplyParamSelect == "spe_def" && !IsEnhSpeDefMax()) return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns true for the first skill below level 10 that has a cost record, can be paid
            /// for in coins, and has every listed material held in the required number.
            /// </summary>
            public bool IsSkillEnhanceOk()
            {
                foreach (var data in m_lstSkill)
                {
                    if (data.m_Level == 10) continue;

                    string cost_str = "";
                    // For IDs starting with rot, the cost key is built from the ID and the next
                    // level in two digits, so "rot_a" at level 3 gives "rot_a_lv04".
                    if (data.m_strID.StartsWith("rot"))
                    {
                        //　書き込みはされていないけれどOverWriteによって変更される項目（データが無い場合OverWrite1のを読むいつもの仕様に合わせてあります）
                        cost_str = data.m_strID + "_lv" + (data.m_Level + 1).ToString("00");
                    }
                    else
                    {
                        // Other skills look up their level group, and a missing group skips the
                        // skill. The group entry at index m_Level gives the key: its random ID, or
                        // its plain ID when the random ID is empty.
                        var group_data = MD.DSkillActiveLevelGroup.GetData(data.m_strID);
                        if (group_data == null) continue;
                        var temp_id = group_data.m_Lv[data.m_Level].m_sRandomID;
                        cost_str = (temp_id == "") ? group_data.m_Lv[data.m_Level].m_sID : temp_id;
                    }
                    
                    MD.DSkillLevelUpMaterialData material_data = MD.DSkillLevelUpMaterial.GetData(cost_str);
                    if (material_data == null) continue;

                    var basic_cost = material_data.m_lReqEp;
                    // Too few coins skips this skill and moves on to the next one.
                    if (CGameWork.m_PlayerData.m_Coins < basic_cost) continue;

                    //　すべての素材が最低要件を満たしているか
                    bool is_mat_ok = true;
                    foreach (var material in material_data.m_Material)
                    {
                        // An empty material ID ends the list, so nothing after the first gap is
                        // checked, and a list whose first entry is empty passes.
                        if (material.m_sMatID == "")
                            break;
                        
                        CMaterials.CMaterial item = CMaterials.GetMaterial(material.m_sMatID);
                        if (item == null)
                        {
                            // An unknown material or too few held fails only this skill; the outer
                            // loop goes on to the next skill.
                            is_mat_ok = false;
                            break;
                        }
                        
                        if (item.m_HaveCount < material.m_iReqNum)
                        {
                            is_mat_ok = false;
                            break;
                        }
                    }
                    //　満たしていればtrue、満たしていなかったら戻す
                    if (is_mat_ok) return true;
                }
                
                return false;
            }

            //　凸強化に必要か？
            public bool IsRebuildOk()
            {
                // Heroines never qualify. A character needs a stage below the last one, its level
                // at the current cap, enough coins for this stage and every listed material.
                if (m_bHeroine) return false;
                
                if (m_RebuildLevel == 4)
                    return false;

                if (!IsLevelLimit())
                    return false;

                //  コインが足りない
                long cost_coin = m_RarityData.m_lRebuildCost[m_RebuildLevel];
                // The coin cost is indexed by the current stage, so stage 0 pays m_lRebuildCost[0]
                // to reach stage 1.
                if (CGameWork.m_PlayerData.m_Coins < cost_coin)
                    return false;

                // A missing material record blocks the rebuild outright.
                MD.DCharacterRebuildMaterialData character_rebuild_material_data = MD.DCharacterRebuildMaterial.GetData(m_Data.m_sRebuildMaterialID);
                if (character_rebuild_material_data == null)
                {
                    return false;
                }
                bool is_material_list_ok = true;
                // Row m_RebuildLevel of the two-dimensional material table holds this stage's
                // needs, and columns are read until the first empty ID.
                for (int i = 0; i < character_rebuild_material_data.m_Material.GetLength(1); i++)
                {
                    var current_material = character_rebuild_material_data.m_Material[m_RebuildLevel, i];
                    if (current_material.m_sID == "")
                        break;

                    var item = CMaterials.GetMaterial(current_material.m_sID);
                    if (item == null)
                    {
                        is_material_list_ok = false;
                        break;
                    }

                    if (item.m_HaveCount < current_material.m_iNum)
                    {
                        is_material_list_ok = false;
                        break;
                    }
                }
                //　満たしていればtrue、満たしていなかったら戻す
                if (is_material_list_ok) return true;

                return false;
            }

            //　魂強化に必要か？
            public bool IsExRebuildOk() {
                if (m_bHeroine) return false;

                // Only characters whose cap is still below 100, whose rebuild stages are all done
                // and whose level is at the cap can go on.
                if (IsLevelLimitMax()) return false;

                //	まだ体強化しきっていないので、魂強化しても意味ない。
                if (m_RebuildLevel < REBUILD_MAX) return false;

                if (!IsLevelLimit())
                    //  レベルがいっぱいになってない
                    return false;

                //	魂強化で使われる料金がどの位置にあるか特定
                for (int i = 0; i < m_RarityData.m_sRebuildExMaterialLevel.Length; i++) {
                    // The first rarity entry whose material name starts with mat marks the start
                    // of the cost tables. The break below ensures that only this first match is
                    // used.
                    if (m_RarityData.m_sRebuildExMaterialLevel[i].StartsWith("mat")) {
                        // The offset grows by one every two levels above the base. With the first
                        // match at 0, base 80 and level 84, (84 - 80) / 2 = 2 gives index 2.
                        // Integer division rounds down, so level 85 also gives 2.
                        int cost_index = i + ((m_Level - m_RarityData.m_iRebuildExMaterialBase) / 2);

                        //  コインが足りない
                        long cost_coin = m_RarityData.m_lRebuildExCost[cost_index];
                        if (CGameWork.m_PlayerData.m_Coins < cost_coin)
                            //  コインが足りない
                            return false;

                        // The same index picks both the coin cost and the material ID, and holding
                        // one of that material is enough.
                        CMaterials.CMaterial item = CMaterials.GetMaterial(m_RarityData.m_sRebuildExMaterialLevel[cost_index]);
                        if (item != null && 0 < item.m_HaveCount) {
                            return true;
                        }
                        break;
                    }
                }
                // Reached when no entry starts with mat or when the needed material is not held.
                return false;
            }
        }

        //　スキル
        public struct CSkill
        {
            public string m_strID;
            public int m_Level;
            public bool m_bOverWrite;
            /// <summary>
            /// Copied by SetSkill from the first element of the skill's m_Enh array.
            /// </summary>
            public int m_OverWrite;
        }

        /// <summary>
        /// The roster. Entries are structs, so reading one gives a copy, and every change must be
        /// stored back by index, as SetParam, Filter and ClearEventFlag do.
        /// </summary>
        private static List<CParameter> m_lstParam = new List<CParameter>();
        /// <summary>
        /// Rows built by MakeResultParam, one five-stat array per level, cleared on each call.
        /// </summary>
        public static List<int[]> m_lstResultParam = new List<int[]>();
        /// <summary>
        /// Working copy changed by MakeAfterParam and AfterParamFix. The roster only changes when
        /// AfterToNow copies it back.
        /// </summary>
        private static CParameter m_AfterParam;

        public static CParameter GetAfterParam()
        {
            // Returns a copy of the preview, so changes made by the caller do not reach
            // m_AfterParam.
            return m_AfterParam;
        }

        public static List<CParameter> GetList()
        {
            // Returns the live list itself, the same object that Sort reorders and Filter flags.
            return m_lstParam;
        }

        //　クリア
        public static void Clear()
        {
            // Only the roster is emptied; m_AfterParam and m_lstResultParam keep their contents.
            m_lstParam.Clear();
        }

        //　キャラ追加
        public static void AddCharacter(CCharacters.CParameter i_param)
        {
            // Builds the record from master data first, then overwrites it with the player's
            // values from the snapshot.
            CParameter new_param = new CParameter(i_param.m_strID, i_param.m_Heroine);

            SetParam(ref new_param, i_param);

            m_lstParam.Add(new_param);
        }

        //　レベル等の設定
        public static void SetParam(ref CParameter param, CCharacters.CParameter i_param)
        {
            // m_CParam is set before anything else because SetSkill, called below, reads it
            // directly.
            param.m_CParam = i_param;
            param.m_strPossessionID = i_param.m_PossessionID;
            param.m_Level = i_param.m_Lv;
            // The snapshot's m_LvMax replaces the constructor's cap. For characters it is
            // recomputed from rarity data the next time AddExp or a rebuild runs.
            param.m_LevelLimit = i_param.m_LvMax;
            param.m_Exp = i_param.m_Exp;
            param.m_RebuildLevel = i_param.m_Rebuild;
            param.m_HpEnh = i_param.m_EnhancedHp;
            param.m_PhyAtkEnh = i_param.m_EnhancedPhyAtk;
            param.m_PhyDefEnh = i_param.m_EnhancedPhyDef;
            param.m_SpeAtkEnh = i_param.m_EnhancedSpeAtk;
            param.m_SpeDefEnh = i_param.m_EnhancedSpeDef;
            param.m_HpInt = i_param.m_IntimacyHp;
            param.m_PhyAtkInt = i_param.m_IntimacyPhyAtk;
            param.m_PhyDefInt = i_param.m_IntimacyPhyDef;
            param.m_SpeAtkInt = i_param.m_IntimacySpeAtk;
            param.m_SpeDefInt = i_param.m_IntimacySpeDef;
            param.m_Intimacy = i_param.m_Intimacy;
            param.m_IntExp = i_param.m_IntExp;
            // Takes the roster size at the time of the call, whether adding or updating.
            param.m_Get = m_lstParam.Count;
            param.m_ExRebuildCount = i_param.m_ExLv;

            // Recomputes the base stats for the copied level and ex-rebuild count, replacing the
            // maximums set by the constructor.
            param.CalcParam();
            param.SetSkill();

            if (param.m_bHeroine)
            {
                // The heroine setting is chosen by rebuild stage, and its rarity ID fills
                // m_RarityData, which the constructor left null. This runs after CalcParam, which
                // does not read it.
                param.m_HeroineSettingData = MD.DHeroineSetting.GetData(param.m_HeroineData.m_sHeroineSetID[param.m_RebuildLevel]);
                param.m_RarityData = MD.DCharacterRarity.GetData(param.m_HeroineSettingData.m_sRarityID);
            }
        }

        //　更新
        public static void SetParam(int index, CCharacters.CParameter i_param)
        {
            // Copy out, update through the ref overload, then store back. Without the store, the
            // change would be lost on the copy.
            CParameter param = m_lstParam[index];
            SetParam(ref param, i_param);
            m_lstParam[index] = param;
        }

        // IDによる更新
        public static void SetParam(CCharacters.CParameter i_param)
        {
            for (int i = 0; i < m_lstParam.Count; ++i)
            {
                CParameter param = m_lstParam[i];
                
                // Matches on the snapshot's possession ID and updates only the first match; with
                // no match, the roster is left unchanged.
                if (param.m_CParam.m_PossessionID == i_param.m_PossessionID)
                {
                    SetParam(ref param, i_param);
                    m_lstParam[i] = param;
                    return;
                }
            }
        }

        //　キャラ情報取得
        public static CParameter GetParam(string str_id)
        {
            // Linear search by character ID in the current order, where the first match wins.
            foreach (CParameter param in m_lstParam)
            {
                if (param.m_strID == str_id)
                {
                    return param;
                }
            }

            // With no match, returns a default struct with null references and zero values instead
            // of throwing.
            CParameter p = new CParameter();
            return p;
        }

        public static CParameter GetParam(int index)
        {
            // An index out of range also gives a default struct.
            if (0 > index || index >= m_lstParam.Count)
            {
                CParameter p = new CParameter();
                return p;
            }
            return m_lstParam[index];
        }

        public static bool GetParam(string str_id, ref CParameter param)
        {
            // The ref overloads leave param untouched and return false on a miss, so callers can
            // tell a miss from a real entry.
            foreach (CParameter p in m_lstParam)
            {
                if (p.m_strID == str_id)
                {
                    param = p;
                    return true;
                }
            }
            
            return false;
        }

        public static bool GetParam(int index, ref CParameter param)
        {
            if (0 > index || index >= m_lstParam.Count) return false;

            param = m_lstParam[index];
            return true;
        }

        //　リストの中にある物を書き込みに上書きする
        public static void OverwriteParam(CParameter i_param)
        {
            // Replaces the first entry with the same character ID, not the same possession ID.
            // Nothing is added when no entry matches.
            for (int i = 0; i < m_lstParam.Count; ++i)
            {
                if (m_lstParam[i].m_strID == i_param.m_strID)
                {
                    m_lstParam[i] = i_param;
                    return;
                }
            }
        }

        //　増強による変化後パラメータ作成
        public static CParameter MakeAfterParam(string str_id, long add_exp, int[] add_enh)
        {
            // Starts from a copy of the first roster entry with this ID, adds experience, then
            // enhancement, then recomputes stats for the new level. The roster entry itself stays
            // unchanged.
            m_AfterParam = GetParam(str_id);
            m_AfterParam.AddExp(add_exp);
            m_AfterParam.AddEnh(add_enh);
            m_AfterParam.CalcParam();
            return m_AfterParam;
        }

        public static CParameter MakeAfterParam(int index, long add_exp, int[] add_param)
        {
            // Same steps by roster index. An index out of range gives a default record before
            // AddExp runs.
            m_AfterParam = GetParam(index);
            m_AfterParam.AddExp(add_exp);
            m_AfterParam.AddEnh(add_param);
            m_AfterParam.CalcParam();
            return m_AfterParam;
        }

        //　パラメータ確定
        public static void AfterToNow()
        {
            // Finds the roster entry with the preview's possession ID; with no match nothing is
            // written.
            for (int i = 0; i < m_lstParam.Count; ++i)
            {
                if (m_lstParam[i].m_strPossessionID == m_AfterParam.m_strPossessionID)
                {
                    // Writes the preview back over the roster entry with the same possession ID.
                    m_lstParam[i] = m_AfterParam;
                    return;
                }
            }
        }

        //  変更前に戻す
        public static void ResetAfter()
        {
            // Restores the preview from the roster entry with the same possession ID. If none
            // matches, it falls back to a lookup by character ID, which gives a default record if
            // that fails too.
            for (int i = 0; i < m_lstParam.Count; ++i)
            {
                if (m_lstParam[i].m_strPossessionID == m_AfterParam.m_strPossessionID)
                {
                    m_AfterParam = m_lstParam[i];
                    return;
                }
            }
            m_AfterParam = GetParam(m_AfterParam.m_strID);
        }

        //　パラメータ調整
        public static void AfterParamFix(CCharacters.CParameter param)
        {
            // Reapplies the snapshot's values to the preview through the ref overload, including
            // CalcParam and SetSkill, and resets m_Get to the roster count.
            SetParam(ref m_AfterParam, param);
        }

        //　表示用結果パラメータリスト作成
        public static void MakeResultParam(CCharacters.CParameter before_param, CCharacters.CParameter after_param)
        {
            // Builds a scratch record from the before snapshot, so neither the roster nor the
            // preview is touched.
            CParameter param = new CParameter(before_param.m_strID, before_param.m_Heroine);

            SetParam(ref param, before_param);

            m_lstResultParam.Clear();

            // One row per level from before to after inclusive: levels 10 to 12 give three rows,
            // and if after is lower the list stays empty.
            for (int i = before_param.m_Lv; i <= after_param.m_Lv; ++i)
            {
                //　計算した結果強化ボーナス適応前のパラメータが返ってくる、ボーナスはその上に加算
                int[] work = param.CalcParam(true, i);
                // Intimacy comes from the before snapshot and enhancement from the after snapshot,
                // so every row shows the enhanced result.
                work[0] += before_param.m_IntimacyHp;
                work[1] += before_param.m_IntimacyPhyAtk;
                work[2] += before_param.m_IntimacyPhyDef;
                work[3] += before_param.m_IntimacySpeAtk;
                work[4] += before_param.m_IntimacySpeDef;
                work[0] += after_param.m_EnhancedHp;
                work[1] += after_param.m_EnhancedPhyAtk;
                work[2] += after_param.m_EnhancedPhyDef;
                work[3] += after_param.m_EnhancedSpeAtk;
                work[4] += after_param.m_EnhancedSpeDef;
                m_lstResultParam.Add(work);
            }
        }

        /// <summary>
        /// Sorts the live roster in place. Descend picks the D comparer and any other order the U
        /// one, and methods not listed leave the list as it is. List.Sort is not stable, so entries
        /// equal under every key may swap places.
        /// </summary>
        public static void Sort(CSortDialog.Method type, CSortOrderButton.Order order)
        {
            switch (type)
            {
                case CSortDialog.Method.Level:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareLevelD);
                    else m_lstParam.Sort(CompareLevelU);
                    break;

                case CSortDialog.Method.Rarity:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareRarityD);
                    else m_lstParam.Sort(CompareRarityU);
                    break;

                case CSortDialog.Method.Get:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareGetD);
                    else m_lstParam.Sort(CompareGetU);
                    break;

                case CSortDialog.Method.Intimacy:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareIntD);
                    else m_lstParam.Sort(CompareIntU);
                    break;

                case CSortDialog.Method.SpecialSkillLevel:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareSSklLvD);
                    else m_lstParam.Sort(CompareSSklLvU);
                    break;

                case CSortDialog.Method.Hp:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareHpD);
                    else m_lstParam.Sort(CompareHpU);
                    break;

                case CSortDialog.Method.PhysicalAttack:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(ComparePhyAtkD);
                    else m_lstParam.Sort(ComparePhyAtkU);
                    break;

                case CSortDialog.Method.PhysicalDefence:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(ComparePhyDefD);
                    else m_lstParam.Sort(ComparePhyDefU);
                    break;

                case CSortDialog.Method.SpecialAttack:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareSpeAtkD);
                    else m_lstParam.Sort(CompareSpeAtkU);
                    break;

                case CSortDialog.Method.SpecialDefence:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareSpeDefD);
                    else m_lstParam.Sort(CompareSpeDefU);
                    break;

                case CSortDialog.Method.HpStrengthen:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareHpEnhD);
                    else m_lstParam.Sort(CompareHpEnhU);
                    break;

                case CSortDialog.Method.PhysicalAttackStrengthen:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(ComparePhyAtkEnhD);
                    else m_lstParam.Sort(ComparePhyAtkEnhU);
                    break;

                case CSortDialog.Method.PhysicalDefenceStrengthen:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(ComparePhyDefEnhD);
                    else m_lstParam.Sort(ComparePhyDefEnhU);
                    break;

                case CSortDialog.Method.SpecialAttackStrendthen:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareSpeAtkEnhD);
                    else m_lstParam.Sort(CompareSpeAtkEnhU);
                    break;

                case CSortDialog.Method.SpecialDefenceStrengthen:
                    if (order == CSortOrderButton.Order.Descend) m_lstParam.Sort(CompareSpeDefEnhD);
                    else m_lstParam.Sort(CompareSpeDefEnhU);
                    break;

                default:
                    break;
            }
        }

        static int CompareLevelD(CParameter a, CParameter b)
        {
            // Descending level, then descending experience, then ascending book ID.
            int comp = b.m_Level - a.m_Level;
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareLevelU(CParameter a, CParameter b)
        {
            int comp = a.m_Level - b.m_Level;
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareRarityD(CParameter a, CParameter b) {
            // Rarity rank is taken as the length of the rarity string. Book ID breaks ties before
            // experience does.
            int comp = b.m_RarityData.m_sRarity.Length - a.m_RarityData.m_sRarity.Length;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int CompareRarityU(CParameter a, CParameter b) {
            int comp = a.m_RarityData.m_sRarity.Length - b.m_RarityData.m_sRarity.Length;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int CompareGetD(CParameter a, CParameter b)
        {
            // Orders by the snapshot's m_strBookDatetime, compared as DateTime values.
            int comp = DateTime.Compare(b.m_CParam.m_strBookDatetime, a.m_CParam.m_strBookDatetime);
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int CompareGetU(CParameter a, CParameter b)
        {
            int comp = DateTime.Compare(a.m_CParam.m_strBookDatetime, b.m_CParam.m_strBookDatetime);
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int CompareIntD(CParameter a, CParameter b)
        {
            int comp = b.m_Intimacy - a.m_Intimacy;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareIntU(CParameter a, CParameter b)
        {
            int comp = a.m_Intimacy - b.m_Intimacy;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSSklLvD(CParameter a, CParameter b)
        {
            // Uses the snapshot's special-skill level, not anything in m_lstSkill.
            int comp = (b.m_CParam.m_SSkill.m_Lv - a.m_CParam.m_SSkill.m_Lv);
            if (comp != 0) return comp;
            
            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSSklLvU(CParameter a, CParameter b)
        {
            int comp = (a.m_CParam.m_SSkill.m_Lv - b.m_CParam.m_SSkill.m_Lv);
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareHpD(CParameter a, CParameter b)
        {
            // Stat sorts compare the full shown value, base plus enhancement plus intimacy: 500 +
            // 30 + 20 = 550 against 540 puts this entry first in descending order.
            int a_param = a.m_Hp + a.m_HpEnh + a.m_HpInt;
            int b_param = b.m_Hp + b.m_HpEnh + b.m_HpInt;

            int comp = b_param - a_param;
            if (comp != 0) return comp;
            
            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;
            
            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int CompareHpU(CParameter a, CParameter b)
        {
            int a_param = a.m_Hp + a.m_HpEnh + a.m_HpInt;
            int b_param = b.m_Hp + b.m_HpEnh + b.m_HpInt;
            
            int comp = a_param - b_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;
            
            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int ComparePhyAtkD(CParameter a, CParameter b)
        {
            int a_param = (a.m_PhyAtk + a.m_PhyAtkEnh + a.m_PhyAtkInt);
            int b_param = (b.m_PhyAtk + b.m_PhyAtkEnh + b.m_PhyAtkInt);

            int comp = b_param - a_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int ComparePhyAtkU(CParameter a, CParameter b)
        {
            int a_param = (a.m_PhyAtk + a.m_PhyAtkEnh + a.m_PhyAtkInt);
            int b_param = (b.m_PhyAtk + b.m_PhyAtkEnh + b.m_PhyAtkInt);

            int comp = a_param - b_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int ComparePhyDefD(CParameter a, CParameter b)
        {
            int a_param = (a.m_PhyDef + a.m_PhyDefEnh + a.m_PhyDefInt);
            int b_param = (b.m_PhyDef + b.m_PhyDefEnh + b.m_PhyDefInt);

            int comp = b_param - a_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int ComparePhyDefU(CParameter a, CParameter b)
        {
            int a_param = (a.m_PhyDef + a.m_PhyDefEnh + a.m_PhyDefInt);
            int b_param = (b.m_PhyDef + b.m_PhyDefEnh + b.m_PhyDefInt);

            int comp = a_param - b_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int CompareSpeAtkD(CParameter a, CParameter b)
        {
            int a_param = (a.m_SpeAtk + a.m_SpeAtkEnh + a.m_SpeAtkInt);
            int b_param = (b.m_SpeAtk + b.m_SpeAtkEnh + b.m_SpeAtkInt);

            int comp = b_param - a_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int CompareSpeAtkU(CParameter a, CParameter b)
        {
            int a_param = (a.m_SpeAtk + a.m_SpeAtkEnh + a.m_SpeAtkInt);
            int b_param = (b.m_SpeAtk + b.m_SpeAtkEnh + b.m_SpeAtkInt);

            int comp = a_param - b_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int CompareSpeDefD(CParameter a, CParameter b)
        {
            int a_param = (a.m_SpeDef + a.m_SpeDefEnh + a.m_SpeDefInt);
            int b_param = (b.m_SpeDef + b.m_SpeDefEnh + b.m_SpeDefInt);

            int comp = b_param - a_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(b.m_Exp - a.m_Exp);

            return comp;
        }

        static int CompareSpeDefU(CParameter a, CParameter b)
        {
            int a_param = (a.m_SpeDef + a.m_SpeDefEnh + a.m_SpeDefInt);
            int b_param = (b.m_SpeDef + b.m_SpeDefEnh + b.m_SpeDefInt);

            int comp = a_param - b_param;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);
            if (comp != 0) return comp;

            comp = (int)(a.m_Exp - b.m_Exp);

            return comp;
        }

        static int CompareHpEnhD(CParameter a, CParameter b)
        {
            // Enhancement sorts compare only the bonus, with book ID as the only tie-break.
            int comp = b.m_HpEnh - a.m_HpEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareHpEnhU(CParameter a, CParameter b)
        {
            int comp = a.m_HpEnh - b.m_HpEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int ComparePhyAtkEnhD(CParameter a, CParameter b)
        {
            int comp = b.m_PhyAtkEnh - a.m_PhyAtkEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int ComparePhyAtkEnhU(CParameter a, CParameter b)
        {
            int comp = a.m_PhyAtkEnh - b.m_PhyAtkEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int ComparePhyDefEnhD(CParameter a, CParameter b)
        {
            int comp = b.m_PhyDefEnh - a.m_PhyDefEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int ComparePhyDefEnhU(CParameter a, CParameter b)
        {
            int comp = a.m_PhyDefEnh - b.m_PhyDefEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSpeAtkEnhD(CParameter a, CParameter b)
        {
            int comp = b.m_SpeAtkEnh - a.m_SpeAtkEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSpeAtkEnhU(CParameter a, CParameter b)
        {
            int comp = a.m_SpeAtkEnh - b.m_SpeAtkEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSpeDefEnhD(CParameter a, CParameter b)
        {
            int comp = b.m_SpeDefEnh - a.m_SpeDefEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareSpeDefEnhU(CParameter a, CParameter b)
        {
            int comp = a.m_SpeDefEnh - b.m_SpeDefEnh;
            if (comp != 0) return comp;

            comp = CompareBookIDU(a, b);

            return comp;
        }

        static int CompareBookIDU(CParameter a, CParameter b)
        {
            // Ascending book ID from heroine or character master data. Every comparer above uses
            // it as a tie-break, whatever its own direction.
            string a_id = a.m_bHeroine ? a.m_HeroineData.m_sBookID : a.m_Data.m_sBookID;
            string b_id = b.m_bHeroine ? b.m_HeroineData.m_sBookID : b.m_Data.m_sBookID;
            return a_id.CompareTo(b_id);
        }

        //　フィルタリング
        public static void Filter(CFilterDialog.RarityFlag rarity,
                                  CFriendFilter.FilterType characterType,
                                  CFilterDialog.ParameterFlag parameter,
                                  CFilterDialog.AttackCategoryFlag attack_category,
                                  HashSet<string> opus_category = null) {
            // Every entry is hidden first and written back, so a filter below that rejects it with
            // continue leaves it hidden. Only an entry that passes all active filters is shown
            // again.
            for (int i = 0; i < m_lstParam.Count; i++) {
                CParameter prm = m_lstParam[i];
                prm.m_bDisp = false;
                m_lstParam[i] = prm;

                //  楽曲・カテゴリ
                if (opus_category != null && 0 < opus_category.Count) {
                    bool is_ok = false;
                    foreach (string cat in opus_category) {
                        if (prm.m_CParam.m_strOpusCatID == cat) {
                            is_ok = true;
                        }
                    }
                    if (!is_ok) {
                        continue;
                    }
                }

                //  レア度
                if (rarity != 0) {
                    // Rank 1 maps to bit 1 << 0 and rank 3 to 1 << 2. A rank below 1 is never
                    // shown while a rarity filter is on.
                    int array_index = prm.m_RarityData.GetRank() - 1;
                    if (array_index < 0) continue;
                    CFilterDialog.RarityFlag bit = (CFilterDialog.RarityFlag)(1 << array_index);
                    if ((rarity & bit) == 0) continue;
                }
                
                //  固有武技タイプ
                if (characterType != 0) {
                    // A zero flag set turns each filter off. The type string is turned into filter
                    // flags, which must share at least one bit with the requested types.
                    CFriendFilter.FilterType type = CFriendFilter.FromString(prm.m_bHeroine ? prm.m_HeroineData.m_sTypeID : prm.m_Data.m_sTypeID);
                    if ((characterType & type) == 0) continue;
                }

                //  パラメータ強化
                if (parameter != 0) {
                    // Sets a flag for each stat still under its cap. The entry passes if any
                    // requested stat is among them, so fully enhanced entries drop out.
                    CFilterDialog.ParameterFlag bit = CFilterDialog.ParameterFlag.NONE;
                    if (!prm.IsEnhHpMax()) bit = bit | CFilterDialog.ParameterFlag.HP;
                    if (!prm.IsEnhPhyAtkMax()) bit = bit | CFilterDialog.ParameterFlag.PhyAtk;
                    if (!prm.IsEnhPhyDefMax()) bit = bit | CFilterDialog.ParameterFlag.PhyDef;
                    if (!prm.IsEnhSpeAtkMax()) bit = bit | CFilterDialog.ParameterFlag.SpeAtk;
                    if (!prm.IsEnhSpeDefMax()) bit = bit | CFilterDialog.ParameterFlag.SpeDef;
                    if ((parameter & bit) == 0) continue;
                }

                //  攻撃タイプ
                if (attack_category != 0) {
                    CFilterDialog.AttackCategoryFlag bit = CFilterDialog.AttackCategoryFlag.NONE;
                    string category = prm.m_bHeroine ? prm.m_HeroineData.m_sAtkCat : prm.m_Data.m_sAtkCat;
                    // Prefixes are tested in a fixed order and only the first hit sets a flag. A
                    // category matching none keeps NONE, and the entry stays hidden.
                    if (category.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_HERESY))
                        bit = bit | CFilterDialog.AttackCategoryFlag.PHY_SPE;
                    else if (category.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_MULTIPLE))
                        bit = bit | CFilterDialog.AttackCategoryFlag.PHYSPE;
                    else if (category.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_PHYSICAL))
                        bit = bit | CFilterDialog.AttackCategoryFlag.PHY;
                    else if (category.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_SPECIAL))
                        bit = bit | CFilterDialog.AttackCategoryFlag.SPE;

                    if ((attack_category & bit) == 0) continue;
                }

                prm.m_bDisp = true;
                m_lstParam[i] = prm;
            }
        }


        //  イベント・ステ上昇対象の設定？
        public static void SetEventInfo(List<CEvent.CInformation> lst_event_info)
        {
            // Event flags from earlier calls are cleared first, so only events in this list leave
            // marks. Limit dates are not cleared here.
            ClearEventFlag();

            foreach (var info in lst_event_info) {
                if (info.m_EventMotherData == null) { continue; }
                //  対象キャラクターの設定
                foreach (var group_id in info.m_EventMotherData.m_sBonusGroupID) {
                    MD.DEventBonusSkillGroupData group = MD.DEventBonusSkillGroup.GetData(group_id);
                    if (group == null) { continue; }
                    foreach (var skill_id in group.m_sBonusSkillID) {
                        MD.DEventBonusSkillData skill = MD.DEventBonusSkill.GetData(skill_id);
                        if (skill == null)  { continue; }
                        string char_id = skill.m_sCharacterID;
                        // Falls back to the heroine ID when the character ID is empty.
                        if (char_id == "")  { char_id = skill.m_sHeroineID; }
                        var param = new CParameter();
                        // Only the first roster entry with this ID is flagged, and OverwriteParam
                        // writes it back by that same ID.
                        if (GetParam(char_id, ref param)) {
                            param.m_bEvent = true;
                            OverwriteParam(param);
                        }
                    }
                }
                //  期間限定の設定
                for(int i = 0; i < info.m_EventMotherData.m_sLimitCharaID.Length; i++)
                {
                    // Index i pairs each limited-time ID with m_LimitCharacter[i] in the event
                    // data, so the two arrays must line up.
                    var tempString = info.m_EventMotherData.m_sLimitCharaID[i];
                    MD.DEventLimitedTimeCharacterData data = MD.DEventLimitedTimeCharacter.GetData(tempString);
                    if (data == null) { continue; }
                    var param = new CParameter();
                    // Only characters whose snapshot is not an official member get an end date.
                    if (GetParam(data.m_sCharacterID, ref param) && param.m_CParam.m_bOfficialMember == false)
                    {
                        // Parses the end date straight into the copy's m_LimitDate before the copy
                        // is written back.
                        CNowTime.StringToDateTime(info.m_EventData.m_LimitCharacter[i].m_sEndDate, out param.m_LimitDate);
                        OverwriteParam(param);
                    }
                }
            }
        }
        public static void ClearEventFlag()
        {
            // Clears every entry's event flag by copying it out and storing it back.
            for (int i = 0; i < m_lstParam.Count; ++i)
            {
                var param = m_lstParam[i];
                param.m_bEvent = false;
                m_lstParam[i] = param;
            }
        }
    }
}
