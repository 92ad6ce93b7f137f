/*
 * Decides whether a skill effect's trigger condition holds for a target, using the condition
 * record looked up by m_TriggerID. IsTrigger copies that record into a
 * TargetTriggerEffectCondition, then walks each sub-condition in order. Battle-context targets
 * compare a current battle ID against the condition value. Unit targets gather a candidate list
 * from CUnitManager and test it either by head count or through the per-unit IsTrigger overload.
 * Each passing sub-condition adds one to a counter compared with m_CountSum: a "trigger" type
 * succeeds once the counter reaches that sum, and a "no_effect" type inverts the final result.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

using Galvarex.MD;
using Galvarex.Unit;
using Galvarex.Game;


namespace Galvarex.Battle.Skill
{
    public partial class CSkillEffect
    {
        /// <summary>
        /// Returns true when no record exists for m_TriggerID or when its type is neither "trigger"
        /// nor "no_effect", so such an effect fires unconditionally. i_Cmd and i_Log are only
        /// passed on to the per-unit overload, and i_Target is read only by the "default" target.
        /// </summary>
        public bool IsTrigger(AbstractUnit i_Target, AbstractCommand i_Cmd = null, CBattleHistory.LogAct i_Log = null)
        {
            DSkillTrgEffConditionData TrgData = DSkillTrgEffCondition.GetData(m_TriggerID);
            if (TrgData == null)
            {
                // A missing condition record is treated as a met condition.
                return true;
            }  
            // The record is copied field by field into the objects the rest of the method reads;
            // m_Triggers gets one entry per m_Cond element in the same order, and that order
            // decides which sub-condition can cause an early return.
            TargetTriggerEffectCondition Param = new TargetTriggerEffectCondition
            {
                m_Type = TrgData.m_sCondType,
                m_CountSum= TrgData.m_iCondCntSum,
                m_Triggers = new TargetTriggerEffectConditionTrigger[TrgData.m_Cond.Length]
            };
            for (int i = 0; i < Param.m_Triggers.Length; ++i)
            {
                TargetTriggerEffectConditionTrigger Data = new TargetTriggerEffectConditionTrigger
                {
                    m_Count = TrgData.m_Cond[i].m_iCount,
                    m_Target = TrgData.m_Cond[i].m_sTarget,
                    m_Type = TrgData.m_Cond[i].m_sType,
                    m_DataType = TrgData.m_Cond[i].m_sDataType,
                    m_Value = TrgData.m_Cond[i].m_sValue,
                    m_Range = TrgData.m_Cond[i].m_sRange

                };
                Param.m_Triggers[i]= Data;
            }
            // Any other condition type is not evaluated and counts as met; this check runs after
            // the copy, so the copy happens for every record.
            if (Param.m_Type != "trigger" && Param.m_Type != "no_effect")
            {
                return true;
            }

            // Number of sub-conditions that have passed so far; every passing branch, the
            // battle-context ones included, adds exactly one.
            int count = 0;
            // targetlist is created once, outside the loop, and emptied at the start of each
            // condition. The "*_alive" and "*_dead" branches replace it with a
            // new list instead.
            List<AbstractUnit> targetlist = new List<AbstractUnit>();
            foreach (var trigger in Param.m_Triggers)
            {
                targetlist.Clear();
                //特殊判定：0626
                if (trigger.m_Target == "battle")
                {
                    // Battle-context targets compare one ID of the current battle with m_Value and
                    // ignore m_Type and m_Range; a mismatch moves on without counting. The quest,
                    // stage, world and quest_group branches below follow the same pattern with
                    // their own ID.
                    if (CGameWork.m_BattleData.m_BtlID == trigger.m_Value)
                    {
                        count++;
                        // Only the "trigger" type stops early; with "no_effect" every
                        // sub-condition is still evaluated so the final count is complete.
                        // Example: with m_CountSum 2 and the first two sub-conditions passing,
                        // "trigger" returns on the second.
                        if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                        {
                            return true;
                        }
                        continue;
                    }
                    continue;
                }
                else if ( trigger.m_Target == "quest")
                {
                    if (CGameWork.m_BattleData.m_QuestID == trigger.m_Value)
                    {
                        count++;
                        if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                        {
                            return true;
                        }
                        continue;
                    }
                    continue;
                }
                else if (trigger.m_Target == "stage")
                {
                    if (CGameWork.m_BattleData.m_StageID == trigger.m_Value)
                    {
                        count++;
                        if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                        {
                            return true;
                        }
                        continue;
                    }
                    continue;
                }
                else if (trigger.m_Target == "world")
                {
                    if (CGameWork.m_BattleData.m_WorldID == trigger.m_Value)
                    {
                        count++;
                        if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                        {
                            return true;
                        }
                        continue;
                    }
                    continue;
                }
                else if (trigger.m_Target == "quest_group")
                {
                    if (CGameWork.m_BattleData.m_QuestGroupID == trigger.m_Value)
                    {
                        count++;
                        if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                        {
                            return true;
                        }
                        continue;
                    }
                    continue;
                }
                // Set by the "all" and "other than" target groups, so every gathered unit must
                // pass instead of at least one.
                bool is_check_targetlimit = false;

                if (trigger.m_Target == DSkillDefine.TARGET_SELF)
                {
                    targetlist.Add(m_SkillParam.m_Unit);
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_SINGLE_FRONT_ALLY)
                {
                    // Single-unit target kinds, and "field" further down, are not evaluated here:
                    // the sub-condition is skipped and adds nothing to count.
                    continue;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ALL_FRONT_ALLY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ANY_FRONT_ALLY)
                {
                    // The "any" variants gather the same units as their "all" counterparts and
                    // differ only in leaving is_check_targetlimit false.
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_SINGLE_BACK_ALLY)
                {
                    continue;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ALL_BACK_ALLY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpBackUnit());
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ANY_BACK_ALLY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpBackUnit());
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_SINGLE_PARTY_ALLY)
                {
                    continue;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ALL_PARTY_ALLY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ANY_PARTY_ALLY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_SELF_FRONT_CHARA)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    // Remove drops only the first occurrence of the skill owner.
                    targetlist.Remove(m_SkillParam.m_Unit);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_SELF_PARTY_CHARA)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    targetlist.Remove(m_SkillParam.m_Unit);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_SELF_ALL_CHARA_ENEMY)
                {
                    // Pools party units and front enemies, then drops the skill owner.
                    targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    targetlist.Remove(m_SkillParam.m_Unit);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_SINGLE_ENEMY)
                {
                    continue;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ALL_ENEMY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_TARGET_ENEMY)
                {
                    // Keeps only front enemies that are not already in this effect's
                    // m_TargetUnits.
                    foreach (var target in CUnitManager.m_Instance.m_FrontEnemyUnits)
                    {
                        if (!m_TargetUnits.Contains(target))
                        {
                            targetlist.Add(target);
                        }
                    }
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ANY_ENEMY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_SINGLE_CHARA_ENEMY)
                {
                    continue;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ALL_CHARA_ENEMY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_ANY_CHARA_ENEMY)
                {
                    // The pool depends on the skill owner's class: allies and heroes get
                    // m_AllyUnits plus front enemies, enemies get the temporary front units plus
                    // front enemies. Any other owner class leaves the list empty, which then fails
                    // the "any" test below.
                    if (m_SkillParam.m_Unit is CAllyUnit || m_SkillParam.m_Unit is CHeroUnit)
                    {
                        targetlist.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                        targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    }
                    else if (m_SkillParam.m_Unit is CEnemyUnit)
                    {
                        targetlist.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                        targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    }
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_FRONT_CHARA_ENEMY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == DSkillDefine.TARGET_OT_BACK_CHARA_ENEMY)
                {
                    targetlist.AddRange(CUnitManager.m_Instance.GetTmpBackUnit());
                    targetlist.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == "field")
                {
                    continue;
                }
                else if ( trigger.m_Target == "all_front_alive")
                {
                    // The alive filters build a fresh list that drops null entries and units whose
                    // dead or temporary-dead check is true, so a "count" comparison here sees only
                    // living units.
                    targetlist = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToList<AbstractUnit>();
                    is_check_targetlimit = true;
                }
                else if ( trigger.m_Target == "any_front_alive")
                {
                    targetlist = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToList<AbstractUnit>();
                }
                else if ( trigger.m_Target == "all_enemy_alive")
                {
                    targetlist = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(x => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToList<AbstractUnit>();
                    is_check_targetlimit = true;
                }
                else if ( trigger.m_Target == "any_enemy_alive")
                {
                    targetlist = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(x => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToList<AbstractUnit>();
                    
                }
                else if ( trigger.m_Target == "all_party_chara_dead")
                {
                    // Collects party units that are dead or temporarily dead; because
                    // is_check_targetlimit is set, each collected unit must also pass the per-unit
                    // check.
                    targetlist = CUnitManager.m_Instance.m_AllyUnits.Where(x => x != null && (x.m_Param.IsDead() || x.m_Param.IsDeadTmp())).ToList<AbstractUnit>();
                    is_check_targetlimit = true;
                }
                else if (trigger.m_Target == "default")
                {
                    // Tests only the unit passed in by the caller, which may be null.
                    targetlist.Add(i_Target);
                }
                else
                {
                    // An unrecognised target name skips the sub-condition without counting it.
                    continue;
                }

                // A "count" sub-condition compares the size of the gathered list, null entries
                // included, with the value from GetValue, using the comparer chosen by m_Range
                // with the list size as first argument; the per-unit check is not run.
                if (trigger.m_Type == "count")
                {
                    long value = (long)GetValue(trigger);

                    if (!CCompare.GetCompare(trigger.m_Range).Invoke(targetlist.Count, value))
                    {
                        continue;
                    }
                }
                else
                {
                    // Counts units that passed before the first failure; a null entry counts as
                    // passing.
                    int pass_target = 0;
                    if (is_check_targetlimit)
                    {
                        // Example: with three units where the second fails, the loop stops with
                        // pass_target at 1, which differs from 3, so the sub-condition is skipped.
                        // An empty list gives 0 equal to 0 and passes.
                        foreach (var target in targetlist)
                        {
                            if (target != null && !IsTrigger(trigger, target, i_Cmd, i_Log))
                            {
                                // ひとりでも条件満たしてなければcontinueにする。
                                break;
                            }
                            pass_target++;
                        }
                        if (pass_target != targetlist.Count())
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // For the "any" variants at least one unit must pass; a null entry counts
                        // as a pass, and an empty list fails because Any returns false on it.
                        if (!targetlist.Any(target => target == null || IsTrigger(trigger, target, i_Cmd, i_Log)))
                        {
                            continue;
                        }
                    }
                }

                // Reached only when the sub-condition passed by one of the tests above.
                count++;

                if (Param.m_Type == "trigger" && Param.m_CountSum <= count)
                {
                    return true;
                }
            }
            // A "trigger" type reaches this point only if the sum was never met in the loop, so it
            // yields false unless m_CountSum is zero or less. For "no_effect" the full count is
            // used: with m_CountSum 2 and two passing sub-conditions, effectFlg is true and the
            // method returns false.
            bool effectFlg = Param.m_CountSum <= count;
            if (Param.m_Type == "no_effect")
            {
                return !effectFlg;
            }
            return effectFlg;
        }
    }
}
