/*
 * Holds the fragment stats and fragment passive skills of one unit. The constructor copies the
 * stats from a game parameter object and builds m_PassiveSkill from the skills that pass a release
 * filter. SetData then restores saved battle state from JSON. It overwrites the stats and writes
 * cooldowns and effect targets into the skills already in m_PassiveSkill by position, so the
 * constructor must have built that list from matching data first. Both paths finish by looking up
 * the display name in DFragment by ID.
 */
using Galvarex.Battle.Skill;
using Galvarex.MD;
using System.Collections.Generic;
using System.Linq;
using SelbeDex.Json;

namespace Galvarex.Unit
{
    public class CFragmentParam
    {
        #region プロパティ

        //! 保持者
        public AbstractUnit m_Unit { get; private set; }

        /// <summary>
        /// I D
        /// </summary>
        public string m_ID { get; private set; } = "";

        public string m_Name { get; private set; } = "";

        /// <summary>
        /// レベル
        /// </summary>
        public int m_Level { get; private set; }

        /// <summary>
        /// 解放回数
        /// </summary>
        public int m_Release { get; private set; }

        /// <summary>
        /// 解放回数の最大
        /// </summary>
        public int m_ReleaseMax { get; private set; }

        /// <summary>
        /// HPの最大値 
        /// </summary>
        public long m_HpMax { get; private set; }

        /// <summary>
        /// 物理攻撃力/回復力
        /// </summary>
        public long m_PhyAtk { get; private set; }

        /// <summary>
        /// 特殊攻撃力/回復力
        /// </summary>
        public long m_SpeAtk { get; private set; }

        /// <summary>
        /// 物理防御力
        /// </summary>
        public long m_PhyDef { get; private set; }
        /// <summary>
        /// 特殊防御力
        /// </summary>
        public long m_SpeDef { get; private set; }


        /// <summary>
        /// パッシブスキル
        /// </summary>
        public List<CPassiveSkillParam> m_PassiveSkill { get; private set; } = new();

        #endregion


        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CFragmentParam(AbstractUnit i_Unit, Game.CFragments.CParameter i_Param = null)
        {
            m_Unit = i_Unit;

            if (i_Param != null)
            {
                m_ID = i_Param.m_ID;
                m_Level = i_Param.m_Lv;
                m_Release = i_Param.m_Release;
                m_ReleaseMax = i_Param.m_ReleaseMax;
                m_HpMax = i_Param.m_Hp;
                m_PhyAtk = i_Param.m_PhyAtk;
                m_SpeAtk = i_Param.m_SpeAtk;
                m_PhyDef = i_Param.m_PhyDef;
                m_SpeDef = i_Param.m_SpeDef;
                // A null skill list counts as empty, so a parameter without skills yields no
                // passive skills.
                foreach (var s in i_Param.m_Skills ?? Enumerable.Empty<Game.CFragments.CParameter.CSkill>())
                {
                    //! 開放されていないスキル
                    if (s.m_Candidate == null
                        || s.m_Candidate[0] == ""
                        || !s.m_Released)
                    {
                        // Skips a skill that has no candidate list, whose first candidate is an
                        // empty string, or that is not released. The null check runs first, so the
                        // candidate list is only indexed when it exists.
                        continue;
                    }

                    //! 通常時
                    if (m_Release == m_ReleaseMax)
                    {
                        //! 上限レベルまで強化したスキル以外は除く
                        if (s.m_Lv != DConstDef.GetInteger("fs_lv_lim", 2))
                        {
                            // When Release equals ReleaseMax, only skills at the level DConstDef
                            // returns for fs_lv_lim are kept. For example, with Release 3 of 3, a
                            // level 1 skill is dropped here.
                            continue;
                        }
                    }
                    //! 解放されたとき
                    else
                    {
                        //! 初回解放したスキル以外は除く
                        if (s.m_Lv != 1)
                        {
                            // Before full release, only level 1 skills are kept. For example, with
                            // Release 1 of 3, a level 2 skill is dropped here.
                            continue;
                        }
                    }

                    // Each kept skill becomes a Fragment-type passive bound to the holder at the
                    // skill's own level. The list order follows m_Skills, and SetData indexes into
                    // that order.
                    var p = new CPassiveSkillParam(s, m_Unit, s.m_Lv, CPassiveSkillParam.Type.Fragment);
                    m_PassiveSkill.Add(p);
                }
            }

            // The name comes from DFragment master data by ID. If no entry is found, m_Name keeps
            // its previous value.
            var dt = DFragment.GetData(m_ID);
            if (dt != null)
            {
                m_Name = dt.m_sName;
            }
        }

        /// <summary>
        /// データの実体を設定する
        /// </summary>
        /// <param name="i_Json"></param>
        public void SetData(JsonNode i_Json)
        {
            // Overwrites every stat from the saved node but does not rebuild m_PassiveSkill, so
            // the skill list must already exist from the constructor.
            m_ID = i_Json["ID"].GetString();
            m_Level = i_Json["Level"].GetInt();
            m_Release = i_Json["Release"].GetInt();
            m_ReleaseMax = i_Json["ReleaseMax"].GetInt();
            m_HpMax = i_Json["HpMax"].GetInt();
            m_PhyAtk = i_Json["PhyAtk"].GetInt();
            m_SpeAtk = i_Json["SpeAtk"].GetInt();
            m_PhyDef = i_Json["PhyDef"].GetInt();
            m_SpeDef = i_Json["SpeDef"].GetInt();
            //! スキル情報の設定
            if (i_Json["Skills"].Count > 0)
            {
                // Pairs each saved skill with its position, and entry i updates m_PassiveSkill[i].
                // The saved array must therefore be in the same order as the constructor's list
                // and no longer than it.
                foreach (var s in i_Json["Skills"].Select((Value, Index) => new { Value, Index }))
                {
                    var ps = m_PassiveSkill[s.Index];
                    ps.m_CoolTime = s.Value["CoolTime"].GetInt();
                    ps.m_ChargeTime = s.Value["ChargeTime"].GetInt();
                    ps.m_UsedCount = s.Value["UsedCount"].GetInt();
                    // This value is derived from the restored counters, so it is set only after
                    // CoolTime, ChargeTime and UsedCount are written.
                    ps.m_PreCT = ps.GetCoolTime();
                    // EffectiveTarget holds one array per effect. The outer index selects
                    // m_Effects[e.Index], and each inner entry names one target unit.
                    foreach (var e in s.Value["EffectiveTarget"].Select((Value, Index) => new { Value, Index }))
                    {
                        foreach (var ee in e.Value.Select((Value, Index) => new { Value, Index }))
                        {
                            if (ee.Value.KeyIsValid("CAllyUnit"))
                            {
                                // An ally target is saved as an integer key into m_AllyUnits.
                                var uid = ee.Value["CAllyUnit"].GetInt();
                                var unit = CUnitManager.m_Instance.m_AllyUnits[uid] as CAllyUnit;
                                m_PassiveSkill[s.Index].m_Effects[e.Index].m_SkillEffect.m_EffectiveTarget.Add(unit);
                            }
                            else if (ee.Value.KeyIsValid("CEnemyUnit"))
                            {
                                // An enemy target is saved as a string id resolved through
                                // GetEnemyUnit. Entries with neither key are skipped, and every
                                // found target is appended to the existing m_EffectiveTarget
                                // rather than replacing it.
                                var uid = ee.Value["CEnemyUnit"].GetString();
                                var unit = CUnitManager.m_Instance.GetEnemyUnit(uid);
                                m_PassiveSkill[s.Index].m_Effects[e.Index].m_SkillEffect.m_EffectiveTarget.Add(unit);
                            }
                        }
                    }
                }
            }

            // Refreshes the name for the restored ID with the same lookup the constructor uses.
            var dt = DFragment.GetData(m_ID);
            if (dt != null)
            {
                m_Name = dt.m_sName;
            }
        }

        #endregion
    }
}
