/*
 * Holds the state of one combination skill shared by several ally units, and computes its damage.
 * The constructor averages the members' data to fix the attack category, critical rate and level.
 * The level picks a level-specific skill from the level group table, or a default damage effect
 * when there is no group. The charge and cool timers refresh the owning unit's rotation panel
 * icon. CanUse gates activation on every member being able to act. GetDamage merges the members'
 * attack stats with the target's defences into one per-hit value. IsCombination checks the current
 * front line for a valid partner.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;

namespace Galvarex.Battle.Skill
{
    ///------------------------------------------------------------
    /// 合体スキル用パラメーター.
    ///------------------------------------------------------------
    public class CCombinationSkillParam : AbstractSkillParam
    {
        /// <summary>
        /// サポートを除く合体スキル使用メンバー.
        /// </summary>
        private List<CAllyUnit> m_Units;

        /// <summary>
        /// 必殺率.
        /// </summary>
        public float m_CriticalIncidence { get; private set; }

        /// <summary>
        /// 合体スキルID.
        /// </summary>
        public string m_CombinationID { get; private set; }

        /// <summary>
        /// サポート合体スキル用のパラメーター.
        /// </summary>
        public List<CCombinationSkillParam> m_PartnerSkillParam = new List<CCombinationSkillParam>();

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CCombinationSkillParam(
            string i_ID, string i_GroupID, AbstractUnit i_Unit, List<CAllyUnit> i_Units, CGameVoice.Category i_VoiceCategory) : base(
            new string[] { i_ID }, i_GroupID, i_Unit, 0, new int[] { -1 }, i_VoiceCategory, false)
        {
            // A limit of zero means unlimited uses, because CanUse only compares the use count
            // when m_UsedLimit is non-zero. Both timers start at their maximum, so the skill is
            // not usable until the charge time has counted down to zero.
            m_UsedLimit = 0;

            // 奥義用スキルはチャージタイムのみとする.
            m_CoolTime = m_CoolTimeMax;
            m_ChargeTime = m_ChargeTimeMax;

            // The combination ID is stored apart from the candidate skill ID, because
            // SetCombinationUnit may overwrite m_Candidate[0].m_ID with a level-specific skill.
            // GetDirectionData and IsCombination look things up by this combination ID.
            m_CombinationID = i_ID;
            SetCombinationUnit(i_Units);
        }

        ///--------------------------------------------------------
        public override string GetLogName()
        {
            // The bracket label depends on m_bSpecialSkill, so special and combination skills can
            // be told apart in the battle log. Only the owning unit's ID and name appear, not the
            // other members'.
            string strID = m_Unit.m_Param.GetParamID();
            string str = "【" + (m_bSpecialSkill ? "必殺技" : "Cスキル") + "】[" + strID + ":" + m_Unit.m_Param.GetName() +
                         ":" + m_Name + "]";
            return str;
        }

        public override string GetLogActivation()
        {
            string strID = m_Unit.m_Param.GetParamID();
            string str = "【" + (m_bSpecialSkill ? "必殺技" : "Cスキル") + "】[" + strID + ":" + m_Unit.m_Param.GetName() +
                         ":" + m_Name + "]" + " 開始";
            return str;
        }

        /// <summary>
        /// チャージタイムの設定.
        /// </summary>
        public override void SetChargeTime()
        {
            // Only ally owners have a rotation panel, so other unit types just keep their timer
            // unchanged. Resetting to the maximum restarts the charge countdown that CanUse
            // requires to reach zero before the first use.
            if (m_Unit is CAllyUnit allyUnit)
            {
                m_ChargeTime = m_ChargeTimeMax;
                if (allyUnit.m_RotationPanel)
                {
                    allyUnit.m_RotationPanel.ApplyCombinationSkillIcon();
                }
            }
        }

        public override void UpdateChargeTime()
        {
            // The base class advances the timer first. The icon is then refreshed so the panel
            // shows the new value, but a dead owner's panel is left as it is.
            base.UpdateChargeTime();

            if (m_Unit is CAllyUnit allyUnit)
            {
                if (allyUnit.m_Param.IsDead())
                {
                    return;
                }

                if (allyUnit.m_RotationPanel)
                {
                    allyUnit.m_RotationPanel.ApplyCombinationSkillIcon();
                }
            }
        }

        /// <summary>
        /// クールタイムの設定.
        /// </summary>
        public override void SetCoolTime()
        {
            // Unlike SetChargeTime, the cool time is reset for any owner type, and only the icon
            // refresh is limited to allies.
            m_CoolTime = m_CoolTimeMax;
            if (m_Unit is CAllyUnit allyUnit)
            {
                if (allyUnit.m_RotationPanel)
                {
                    allyUnit.m_RotationPanel.ApplyCombinationSkillIcon();
                }
            }
        }

        public override void UpdateCoolTime()
        {
            // Mirrors UpdateChargeTime: the base class advances the cool timer, then the icon is
            // refreshed for a living ally owner.
            base.UpdateCoolTime();

            if (m_Unit is CAllyUnit allyUnit)
            {
                if (allyUnit.m_Param.IsDead())
                {
                    return;
                }

                if (allyUnit.m_RotationPanel)
                {
                    allyUnit.m_RotationPanel.ApplyCombinationSkillIcon();
                }
            }
        }

        /// <summary>
        /// このスキルの使用可能判定.
        /// </summary>
        public override bool CanUse()
        {
            // A single member that cannot act in a combination skill blocks the whole skill,
            // whatever the timers say.
            foreach (var actor in GetUnitList())
            {
                if (actor.IsActImpossibleCombinationSkill())
                {
                    return false;
                }
            }

            // Before the first use only the charge time matters, and after it only the cool time.
            // For example, with m_UsedCount 0 and m_ChargeTime 0 the result is true even if
            // m_CoolTime is still at its maximum. With m_UsedCount 2 it is true only once
            // m_CoolTime reaches 0, and then only if m_UsedLimit is 0 or at least 3.
            if ((m_UsedLimit == 0 || m_UsedCount < m_UsedLimit)
                && ((m_UsedCount == 0 && m_ChargeTime == 0) || (m_UsedCount > 0 && m_CoolTime == 0)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 合体メンバー設定.
        /// </summary>
        /// <param name="i_Units"></param>
        private void SetCombinationUnit(List<CAllyUnit> i_Units)
        {
            m_Units = i_Units;
            // The category is Physical or Special only when every member shares it. Any mix, such
            // as one Physical and one Special member, or a member of any other category, gives
            // Multiple.
            var p = m_Units.Where(x => x.m_Param.m_AtkCategory == BattleDefine.AtkCategory.Physical);
            var s = m_Units.Where(x => x.m_Param.m_AtkCategory == BattleDefine.AtkCategory.Special);
            if (p.Count() == m_Units.Count)
            {
                m_Category = BattleDefine.AtkCategory.Physical;
            }
            else if (s.Count() == m_Units.Count)
            {
                m_Category = BattleDefine.AtkCategory.Special;
            }
            else
            {
                m_Category = BattleDefine.AtkCategory.Multiple;
            }

            // 必殺率設定.
            SetCriticalIncidence();

            /*
             * 仕様変更再び.
             * 全体スキル用としてLvを保持しておく.
             */
            m_Level = 0;
            // The skill level is the mean of the members' special-skill levels, because the sum is
            // divided by the member count. For example, members at levels 3 and 4 give 3 when the
            // level is an integer.
            foreach (CAllyUnit unit in m_Units)
            {
                var p_unit = unit.m_Param as CAllyParam;
                m_Level += p_unit.m_SpecialSkill.m_Level;
            }

            m_Level /= m_Units.Count;

            /*
             * 仕様変更.
             * Lv別のスキルに切り替える.
             * 2020/06/04.
             */
            DSkillCombinationLevelGroupData groupData = m_GroupID == ""
                ? null
                : DSkillCombinationLevelGroup.GetData(m_GroupID);

            // An empty group ID skips the table lookup entirely. A missing group also leads to the
            // default path, which adds one direct-damage effect aimed at all enemies. That path
            // returns without calling SetSkillData, so no level-specific skill data is loaded.
            if (groupData == null)
            {
                var data = new CSkillEffect("dir_dmg_1", this, DSkillDefine.TARGET_ALL_ENEMY);
                AbstractSkillParam.EffectContext list = new EffectContext
                {
                    m_SkillEffect = data, m_EffectName = ""
                };
                m_Effects.Add(list);

                return;
            }
            else
            {
                // Levels are 1-based here, so level 1 reads the first entry of the group's level
                // list. The chosen ID replaces the candidate ID that the constructor passed to the
                // base class.
                m_Candidate[0].m_ID = groupData.m_Lv[m_Level - 1].m_sID;
                var _data = DSkillSetting.GetData(m_Candidate[0].m_ID);

                // 合体スキル側で設定しているので空ではないはず.
                if (_data == null)
                {
                    // When the level-specific ID has no skill setting, a fixed skill ID is used
                    // instead so that SetSkillData still receives data.
                    m_Candidate[0].m_ID = "rot_tohka01_lv01";
                    _data = DSkillSetting.GetData(m_Candidate[0].m_ID);
                }

                // SetSkillData runs after m_Category and m_Level are set, so it sees the combined
                // values rather than the owner's own.
                SetSkillData(_data);
            }
        }

        /// <summary>
        /// 必殺率設定.
        /// </summary>
        public void SetCriticalIncidence()
        {
            // The rate is the members' mean of base rate plus active and passive status-effect
            // additions. For example, members totalling 0.1 and 0.3 give 0.2. The method is
            // public, so it can be called again to refresh the rate from the current status
            // effects.
            m_CriticalIncidence = 0f;
            foreach (var unit in m_Units)
            {
                m_CriticalIncidence += unit.m_Param.m_CriticalIncidence
                    + unit.m_StatusEffectMgr.GetCriticalIncidenceAddition()
                    + unit.m_StatusEffectMgr.GetCriticalIncidenceAdditionPassive()
                    ;
            }

            m_CriticalIncidence /= m_Units.Count;
        }

        /// <summary>
        /// 合体スキルのダメージ取得.
        /// </summary>
        public long GetDamage(
            CHitContext i_Context)
        {
            // 最終ダメージ.
            long totalDmg = 0;
            // Builds the damage for one hit in stages. First a base damage from averaged attack
            // against the target's defence, then an attack/defence factor, a personality factor,
            // critical, type, killer and skill-power factors. It then clamps to the effect's
            // limits, applies the per-hit rate and a luck-shifted random roll, and writes the
            // whole calculation to the battle log.
            long finalDmage = 0;
            long atk = 0;
            long def = 0;
            long phyAtk = 0;
            long speAtk = 0;
            long fragmentPhyAtk = 0;
            long fragmentSpeAtk = 0;

            int phyUnitNum = 0;
            int speUnitNum = 0;
            string log = "行動";
            // Each member adds its stats to the physical side, the special side or both, according
            // to its own attack category. A Multiple member is counted on both sides, so it raises
            // both phyUnitNum and speUnitNum.
            foreach (var unit in m_Units)
            {
                log += "[" + unit.m_Param.m_ID + ":" + unit.m_Param.GetName() + "]";
                switch (unit.m_Param.m_AtkCategory)
                {
                    case BattleDefine.AtkCategory.Physical:
                        phyAtk += unit.m_Param.m_PhyAtk;
                        fragmentPhyAtk += unit.m_FragmentParam.m_PhyAtk;
                        phyUnitNum++;
                        log += $" 物攻{unit.m_Param.m_PhyAtk} 装備物攻{unit.m_FragmentParam.m_PhyAtk}";
                        break;
                    case BattleDefine.AtkCategory.Special:
                        speAtk += unit.m_Param.m_SpeAtk;
                        fragmentSpeAtk += unit.m_FragmentParam.m_SpeAtk;
                        log += $" 特攻{unit.m_Param.m_SpeAtk} 装備特攻{unit.m_FragmentParam.m_SpeAtk}";
                        speUnitNum++;
                        break;
                    case BattleDefine.AtkCategory.Multiple:
                        phyAtk += unit.m_Param.m_PhyAtk;
                        fragmentPhyAtk += unit.m_FragmentParam.m_PhyAtk;
                        phyUnitNum++;
                        speAtk += unit.m_Param.m_SpeAtk;
                        fragmentSpeAtk += unit.m_FragmentParam.m_SpeAtk;
                        log += $" 物攻{unit.m_Param.m_PhyAtk} 装備物攻{unit.m_FragmentParam.m_PhyAtk}";
                        log += $" 特攻{unit.m_Param.m_SpeAtk} 装備特攻{unit.m_FragmentParam.m_SpeAtk}";
                        speUnitNum++;
                        break;
                }
            }

            // Attack and equipment attack are averaged over the members that contributed to each
            // side, not over all members. For example, two physical members with 400 and 200
            // attack give 300.
            phyAtk = (long)(phyAtk / (double)phyUnitNum);
            fragmentPhyAtk = (long)(fragmentPhyAtk / (double)phyUnitNum);

            speAtk = (long)(speAtk / (double)speUnitNum);
            fragmentSpeAtk = (long)(fragmentSpeAtk / (double)speUnitNum);

            var target_id = i_Context.m_Target.m_Param.GetParamID();
            log += " -> 対象[" + target_id + ":" + i_Context.m_Target.m_Param.GetName() + "]";

            #region ① 物理攻撃の計算.

            // Physical base damage is atk squared over (atk + def), using the averaged attack plus
            // equipment attack against the target's physical and equipment defence.
            atk = phyAtk + fragmentPhyAtk;
            def = i_Context.m_Target.m_Param.m_PhyDef + i_Context.m_Target.m_FragmentParam.m_PhyDef;

            long phyFinalDmg = 0;
            var phyFormula =
                $"(物攻[{phyAtk}] + 装備物攻[{fragmentPhyAtk}]) / " +
                $"(物攻[{phyAtk}] + 装備物攻[{fragmentPhyAtk}] + 物防[{i_Context.m_Target.m_Param.m_PhyDef}] + 装備物防[{i_Context.m_Target.m_FragmentParam.m_PhyDef}]) * " +
                $"(物攻[{phyAtk}] + 装備物攻[{fragmentPhyAtk}])";

            if (atk + def == 0)
            {
                CBattle.Log(phyFormula, false);
            }
            else
            {
                // For example, with atk 300 and def 100 the result is 300 / 400 * 300 = 225. When
                // atk + def is zero the division is skipped, the base stays 0, and only the
                // formula is logged.
                phyFinalDmg = (long)((double)atk / (double)(atk + def) * atk);
                phyFormula = $"①基礎物理 [{phyFinalDmg}] = {phyFormula}";
            }

            phyFinalDmg = (long)phyFinalDmg;
            phyFinalDmg = phyFinalDmg < 0 ? 0 : phyFinalDmg;

            #endregion ① 物理攻撃の計算.

            #region ② 特殊攻撃の計算.

            // Same formula as the physical stage, using special attack against the target's
            // special defence.
            atk = speAtk + fragmentSpeAtk;
            def = i_Context.m_Target.m_Param.m_SpeDef + i_Context.m_Target.m_FragmentParam.m_SpeDef;

            long speFinalDmg = 0;
            var speFormula =
                $"(特攻[{speAtk}] + 装備特攻[{fragmentSpeAtk}]) / " +
                $"(特攻[{speAtk}] + 装備特攻[{fragmentSpeAtk}] + 特防[{i_Context.m_Target.m_Param.m_SpeDef}] + 装備特防[{i_Context.m_Target.m_FragmentParam.m_SpeDef}]) * " +
                $"(特攻[{speAtk}] + 装備特攻[{fragmentSpeAtk}])";
            if (atk + def == 0)
            {
                CBattle.Log(speFormula, false);
            }
            else
            {
                speFinalDmg = (long)((double)atk / (double)(atk + def) * atk);
                speFormula = $"②基礎特殊 [{speFinalDmg}] = {speFormula}";
            }

            speFinalDmg = (long)speFinalDmg;
            speFinalDmg = speFinalDmg < 0 ? 0 : speFinalDmg;

            #endregion ② 特殊攻撃の計算.


            // ③ (①+②) / 2.
            totalDmg = (long)((phyFinalDmg + speFinalDmg) / 2.0f);
            // Both stages always enter the average. For example, physical 225 and special 0 give
            // 112, since 112.5 is truncated by the cast to long.
            totalDmg = totalDmg < 0 ? 0 : totalDmg;

            log += "\n" + phyFormula + "\n" + speFormula + "\n";
            log += $"基礎ダメージ [{totalDmg}] = (①物攻[{phyFinalDmg}] + ②特攻[{speFinalDmg}]) / 2 * スマッシュ補正[1]\n";

            #region ④ 攻防補正.

            // AtkClug gathers the members' mean attack buff, and DefClug the target's defence
            // buff. Their difference, scaled by a coefficient, becomes a factor around 1.0.
            var AtkClug = 0f;
            var DefClug = 0f;

            var Multiple = 0f;
            var AllThrough = false;
            var PileThrough = false;
            var MultipleBonus = false;
            switch (m_Category)
            {
                case BattleDefine.AtkCategory.Physical:
                    AllThrough = true;
                    MultipleBonus = true;
                    foreach (var unit in m_Units)
                    {
                        AtkClug += unit.m_StatusEffectMgr.GetPhyAtkAddition();
                        if (AllThrough)
                        {
                            // The flag stays true only while every member checked so far has a
                            // matching effect in the Occ or Used state. Once it turns false, the
                            // remaining members are not scanned for that effect.
                            AllThrough &= unit.m_StatusEffectMgr.GetList().Count(
                                              x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_1" &&
                                                  (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                        if (MultipleBonus)
                        {
                            MultipleBonus &= unit.m_StatusEffectMgr.GetList().Count(
                                            x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" &&
                                                (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                    }
                    AtkClug /= m_Units.Count;

                    DefClug = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition();

                    break;

                case BattleDefine.AtkCategory.Special:
                    PileThrough = true;
                    MultipleBonus = true;
                    foreach (var unit in m_Units)
                    {
                        AtkClug += unit.m_StatusEffectMgr.GetSpeAtkAddition();
                        if (PileThrough)
                        {
                            PileThrough &= unit.m_StatusEffectMgr.GetList().Count(
                                               x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_2" &&
                                                   (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                        if (MultipleBonus)
                        {
                            MultipleBonus &= unit.m_StatusEffectMgr.GetList().Count(
                                            x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" &&
                                                (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                    }
                    // Attack buffs are averaged over all members. In the Multiple case each member
                    // contributes its physical and special buffs summed together.
                    AtkClug /= m_Units.Count;

                    DefClug = i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition();

                    break;
                case BattleDefine.AtkCategory.Multiple:
                    AllThrough = true;
                    PileThrough = true;
                    MultipleBonus = true;
                    foreach (var unit in m_Units)
                    {
                        AtkClug += unit.m_StatusEffectMgr.GetPhyAtkAddition() + unit.m_StatusEffectMgr.GetSpeAtkAddition();
                        if (AllThrough)
                        {
                            AllThrough &= unit.m_StatusEffectMgr.GetList().Count(
                                              x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_1" &&
                                                  (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                        if (PileThrough)
                        {
                            PileThrough &= unit.m_StatusEffectMgr.GetList().Count(
                                               x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_2" &&
                                                   (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                        if (MultipleBonus)
                        {
                            MultipleBonus &= unit.m_StatusEffectMgr.GetList().Count(
                                            x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" &&
                                                (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
                        }
                    }
                    AtkClug /= m_Units.Count;

                    DefClug = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition()
                              + i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition();

                    break;
            }

            AtkClug += Multiple;
            // At most one through branch applies, in this order: MultipleBonus, then AllThrough,
            // then PileThrough. Each one removes the target's defence addition, from the call with
            // both flags set to true, for the sides it covers. MultipleBonus covers both sides for
            // a Multiple skill. AllThrough only affects physical defence and PileThrough only
            // special defence.
            if (MultipleBonus)
            {
                switch (m_Category)
                {
                    case BattleDefine.AtkCategory.Physical:
                        DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true); break;
                    case BattleDefine.AtkCategory.Special:
                        DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true); break;
                    case BattleDefine.AtkCategory.Multiple:
                        DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true);
                        DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true);
                        break;
                }
            }
            else if (AllThrough)
            {
                if (m_Category == BattleDefine.AtkCategory.Physical || m_Category == BattleDefine.AtkCategory.Multiple)
                {
                    DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true);
                }
            }
            else if (PileThrough)
            {
                if (m_Category == BattleDefine.AtkCategory.Special || m_Category == BattleDefine.AtkCategory.Multiple)
                {
                    DefClug -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true);
                }
            }

            // For example, an attack buff of 0.2 against a defence buff of 0.1 with a coefficient
            // of 0.75 gives 1 + 0.1 * 0.75 = 1.075. A large defence lead can push the value below
            // zero, and it is then floored at 0 so the hit does no damage. The log line is built
            // before the scaling, so it prints both the scaled and unscaled value.
            AtkClug -= DefClug;
            var multipleCoefficient = (float)DConstDef.GetFloat("atk_cat_multiple_coefficient", 0.75);
            log += $"混合ダメージのため攻防補正変更 1.0 + {(AtkClug * multipleCoefficient):F3} = 1.0 + {AtkClug:F3} * 混合攻防補正係数[{multipleCoefficient}]\n";
            AtkClug *= multipleCoefficient;
            AtkClug += 1;
            if (AtkClug < 0)
            {
                AtkClug = 0;
            }

            #endregion ④ 攻防補正.

            #region ⑤ 個性補正.

            // speFix starts at 1 plus the members' mean personality stat, chosen by each member's
            // own category: spirit, constitution or their average. It then loses the target's
            // counter-stat, chosen by the skill's combined category rather than the members'.
            var speFix = 0f;
            var lucFix = 0f;
            var receiveDamageFix = 0f;
            var typeDealtFix = 0f;
            var criticalAmpFix = 0f;
            var typehitFix = 1f;

            var targetParam = i_Context.m_Target.m_Param as CAllyParam;

            var targetTypeData = DCharacterType.GetData(i_Context.m_Target.m_Param.m_TypeID);
            // typehitFix starts at 1 and loses the target type's defence compatibility plus the
            // target's type-taken buff. It is raised later by the attacking type's compatibility
            // and the members' mean type-dealt buff.
            typehitFix -= targetTypeData.m_pTypeDefCom + i_Context.m_Target.m_StatusEffectMgr.GetCorrectCharacterTypeTakenAddition(true, m_TypeID);

            foreach (var unit in m_Units)
            {
                var unitParam = unit.m_Param as CAllyParam;
                switch (unitParam.m_AtkCategory)
                {
                    case BattleDefine.AtkCategory.Heresy:
                        break;
                    case BattleDefine.AtkCategory.Physical:
                        speFix += unitParam.GetSpi();
                        break;
                    case BattleDefine.AtkCategory.Special:
                        speFix += unitParam.GetCon();
                        break;
                    case BattleDefine.AtkCategory.Multiple:
                        speFix += (unitParam.GetSpi() + unitParam.GetCon()) / 2f;
                        break;
                }

                lucFix += unitParam.GetLuc();
                receiveDamageFix += unit.m_StatusEffectMgr.GetDamageDealtAddition(true);
                typeDealtFix += unit.m_StatusEffectMgr.GetCorrectCharacterTypeDealtAddition(true, i_Context.m_Target.m_Param.m_TypeID);
                criticalAmpFix += unit.m_StatusEffectMgr.GetCriticalAmplificationAddition(true);
            }

            // Every member counts in these means, including Heresy members, who add nothing to
            // speFix. For example, spirit 0.2 and constitution 0.4 give speFix = 1 + 0.3 = 1.3
            // before the target is subtracted.
            speFix /= m_Units.Count;
            speFix += 1;

            lucFix /= m_Units.Count;
            receiveDamageFix /= m_Units.Count;
            receiveDamageFix += 1;
            typeDealtFix /= m_Units.Count;
            criticalAmpFix /= m_Units.Count;
            criticalAmpFix += 1;
            // The target's counter-stats are only subtracted when the target's parameters are ally
            // parameters. Otherwise speFix stays at 1 plus the members' mean.
            if (targetParam != null)
            {
                switch (m_Category)
                {
                    case BattleDefine.AtkCategory.Heresy:
                        break;
                    case BattleDefine.AtkCategory.Physical:
                        speFix -= targetParam.GetCou();
                        break;
                    case BattleDefine.AtkCategory.Special:
                        speFix -= targetParam.GetRes();
                        break;
                    case BattleDefine.AtkCategory.Multiple:
                        speFix -= (targetParam.GetCou() + targetParam.GetRes()) / 2f;
                        break;
                }
            }

            if (speFix < 0)
            {
                speFix = 0;
            }

            // The damage factor is 1, plus the members' mean dealt buff, plus the target's taken
            // buff, floored at 0.
            receiveDamageFix += i_Context.m_Target.m_StatusEffectMgr.GetDamageTakenAddition(true);
            if (receiveDamageFix < 0)
            {
                receiveDamageFix = 0;
            }

            var typedata = DCharacterType.GetData(m_TypeID);
            if (typedata != null)
            {
                typehitFix += typedata.m_pTypeAtkCom + typeDealtFix;
            }
            else
            {
                typehitFix += typeDealtFix;
            }

            var typeFix = 1f;
            // The type multiplier comes from the skill type's table entry for the target's type,
            // or is 1 when there is no entry or no type data. It is then scaled by typehitFix.
            if (typedata != null && typedata.m_MagData.ContainsKey(i_Context.m_Target.m_Param.m_TypeID))
            {
                typeFix = typedata.m_MagData[i_Context.m_Target.m_Param.m_TypeID];
            }

            typeFix *= typehitFix;

            #endregion ⑤ 個性補正.

            #region ⑥ クリティカル補正.

            var criticalFix = 1f;
            // Without a critical hit the factor is 1. With one, the constant value, parsed with
            // the invariant culture so decimal points read the same in every locale, is multiplied
            // by 1 plus the members' mean critical amplification, floored at 0.
            if (i_Context.m_Critical)
            {
                var const_data = DConstDef.GetData("critical_amplification");
                if (criticalAmpFix < 0)
                {
                    criticalAmpFix = 0;
                }

                criticalFix = float.Parse(const_data.m_sValue, System.Globalization.CultureInfo.InvariantCulture) * criticalAmpFix;
            }

            #endregion ⑥ クリティカル補正.

            #region ⑨ キラー補正 (特殊ダメージ).
            // For example, a killer value of 0.5 gives 1.5. A value below -1 would make the factor
            // negative, so it is floored at 0.
            var killerFix = 1f + (float)i_Context.m_Killer;
            if (killerFix < 0f)
            {
                killerFix = 0f;
            }

            #endregion ⑨ キラー補正 (特殊ダメージ).

            #region アイテム補正値(エターナル武器など).

            // The effect value is a percentage: 150 gives 1.5. Anything under 10, or a missing
            // effect, is raised to 0.1, so this factor never drops below a tenth.
            var rateFix = (i_Context.m_SkillEffect == null) ? 0f : i_Context.m_SkillEffect.m_EffectValue;
            rateFix /= 100f;
            if (rateFix < 0.1f)
            {
                rateFix = 0.1f;
            }

            #endregion アイテム補正値(エターナル武器など).

            // All factors multiply the base damage in one float expression, and the result is
            // truncated to long and kept at 0 or above.
            long hit_dmg = (long)(totalDmg * AtkClug * receiveDamageFix * speFix *
                criticalFix * typeFix * killerFix * rateFix);

            hit_dmg = hit_dmg >= 0 ? hit_dmg : 0;

            log +=
                $"累計ダメージ値[{hit_dmg}] = " +
                $"基礎ダメージ[{totalDmg}] * " + $"攻防補正[{Mathf.Floor(AtkClug * 1000) / 1000f:F3}] * " +
                $"ダメージ補正[{Mathf.Floor(receiveDamageFix * 1000) / 1000f:F3}] * " +
                $"個性補正[{Mathf.Floor(speFix * 1000) / 1000f:F3}] * " +
                $"クリティカル補正[{Mathf.Floor(criticalFix * 1000) / 1000f:F3}] * " +
                $"タイプ補正[{Mathf.Floor(typeFix * 1000) / 1000f:F3}] * " +
                $"キラー補正[{Mathf.Floor(killerFix * 1000) / 1000f:F3}] * " +
                $"スキルor必殺技威力補正[{Mathf.Floor(rateFix * 1000) / 1000f:F3}]\n";

            // 通常攻撃以外は制限値を使ってダメージ値修正.
            if (!(i_Context.m_SkillEffect.m_SkillParam is CNormalAttackParam))
            {
                // The maximum is applied before the minimum, so if a minimum ever exceeds the
                // maximum, the minimum wins. Normal attacks skip both limits.
                if (hit_dmg > i_Context.m_SkillEffect.m_LimitedMax)
                {
                    hit_dmg = i_Context.m_SkillEffect.m_LimitedMax;
                    log += $"【ダメージ上限】累計ダメージ値[{hit_dmg}]";
                }

                if (hit_dmg < i_Context.m_SkillEffect.m_LimitedMin)
                {
                    hit_dmg = i_Context.m_SkillEffect.m_LimitedMin;
                    log += $"【ダメージ下限】累計ダメージ値[{hit_dmg}]";
                }
            }

            // Luck raises the lower bound of the random roll. With luck 0 the roll starts at 90,
            // giving a ratio of 0.90. With luck 0.05 it starts at 95, while the upper bound stays
            // at 105.
            var damageBuffer =
                (uint)Mathf.FloorToInt((0.9f + lucFix) * 100f);
            float ranRatio = CGameManager.m_BtlRand.Rand(damageBuffer, 105u) / 100f; //0.9 ~ 1.05.
            // m_HitNum is 1-based, so hit 1 uses the first damage rate. For example, a 1000 point
            // value with a rate of 0.5 and a roll of 1.0 gives 500.
            finalDmage = (long)(hit_dmg * i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1] * ranRatio);
            finalDmage = finalDmage >= 0 ? finalDmage : 0;
            log +=
                $"HITダメージ[{finalDmage}] = " +
                $"累計ダメージ値[{hit_dmg}] * " +
                $"各ヒット箇所毎のダメージ割合[{i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1]}] * " +
                $"乱数[{ranRatio}]";
            CBattle.Log(log, false);

            return finalDmage;
        }

        /// <summary>
        /// 合体するキャラクター達の取得.
        /// </summary>
        public IReadOnlyList<CAllyUnit> GetUnitList()
        {
            return m_Units;
        }

        /// <summary>
        /// 演出データ取得.
        /// </summary>
        /// <param name="i_Unit"></param>
        /// <returns></returns>
        public DSkillCombinationEffectData.CAct GetDirectionData(CAllyUnit i_Unit)
        {
            // Returns null when the combination has no effect data, or when the unit is not a
            // member.
            DSkillCombinationEffectData data = DSkillCombinationEffect.GetData(m_CombinationID);
            if (data == null) return null;

            DSkillCombinationEffectData.CAct[][] data_act = new DSkillCombinationEffectData.CAct[][]
            {
                data.m_Act1,
                data.m_Act2,
                data.m_Act3
            };

            // The member's position in m_Units selects one of the three act arrays, so member
            // order must match the data's act order.
            int index = m_Units.IndexOf(i_Unit);
            if (index < 0) return null;
            CAllyParam param = i_Unit == null ? null : i_Unit.m_Param as CAllyParam;
            int walk_step = param == null ? 0 : param.m_Rebuild;
            // The unit's rebuild value picks the entry within that member's act array. Units
            // without ally parameters use entry 0.
            return data_act[index][walk_step];
        }

        ///------------------------------------------------------------
        /// <summary>
        /// サポートを除いた相方に合体可能な相手がいるかどうか.
        /// </summary>
        public bool IsCombination()
        {
            // Checks whether the owner can combine with the other units currently on the front
            // line. The owner must appear in that list, or the result is false.
            CAllyUnit actor = null;
            CAllyUnit revUnit = null;
            actor = m_Unit as CAllyUnit;
            CAllyParam param = actor.m_Param as CAllyParam;

            IReadOnlyList<CAllyUnit> unitList = CUnitManager.m_Instance.GetTmpFrontUnit();
            int cidx = CUnitManager.m_Instance.GetTmpFrontUnit().IndexOf(actor);

            if (cidx < 0) return false;

            // The owner's partners fill these two slots in list order. A partner that is missing,
            // supporting, dead, reserved or unable to act is left as an empty name, so it cannot
            // match a condition needing it.
            string[] basename = new[] { "", "" };
            int revUnitCount = 0;
            for (int i = 0; i < unitList.Count; i++)
            {
                if (cidx != i)
                {
                    basename[revUnitCount] =
                        (unitList[i] == null) ||
                        (unitList[i].m_bSupport) ||
                        (unitList[i].m_Param.IsDead()) ||
                        (unitList[i].m_ReservedNo > 0) ||
                        (unitList[i].IsActImpossible())
                        ? ""
                        : unitList[i].m_Param.m_BaseID;

                    revUnitCount++;
                }
            }

            // サポートを含めて全ての相方を網羅.
            bool flag = false;
            // Three pairings are tried in turn: the first partner alone, the second partner alone,
            // then both partners together. The first pairing that satisfies the combination's
            // condition ends the search.
            for (int i = 0; i < 3; i++)
            {
                if (i == 2)
                {
                    flag = CCombinationCondition.IsCombination(m_CombinationID,
                        param.m_BaseID, basename[0], basename[1]);
                }
                else
                {
                    flag = CCombinationCondition.IsCombination(m_CombinationID, param.m_BaseID, basename[i], "");
                }

                if (flag) break;
            }

            return flag;
        }
    }
}
