/*
 * Runs the battle phase that applies ongoing status effects to the front units, then hands control
 * to TurnEndState. Initialize gathers the effects of CUnitManager's temporary front units and
 * front enemies and sorts them by GetOrder. It then resolves each skill-effect ID once, summing
 * every effect with that ID per unit into one HP damage, HP heal or SP gain. After that it resets
 * effect states, runs TurnStart effects, refreshes bars, queues deaths and may restart rotation.
 * Update waits until command and death animations finish, then removes dead enemies and switches
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.UI;

using DG.Tweening;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex;

namespace Galvarex.Battle
{
    /// <summary>
    /// The shared PvESequence switches into this state and calls Initialize once. Update is then
    /// polled through PvESequence.Update until it replaces this state with TurnEndState.
    /// </summary>
    public class AddEffectState : AbstractBattleState
    {
        public override void Initialize()
        {
            // Despite its name, this list also holds the front enemy units. Null entries are
            // skipped here and again in the reset loop below.
            List<AbstractUnit> allies = new List<AbstractUnit>();
            allies.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
            allies.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
            // Each unit's effects are copied here before that unit's LotOccurAddEffectState call.
            // The later reset loop reads each manager's live list instead.
            List<CStatusEffect> fixedEffect = new List<CStatusEffect>();
            foreach (AbstractUnit unit in allies)
            {
                if (unit == null) { continue; }
                fixedEffect.AddRange(unit.m_StatusEffectMgr.GetList());
                unit.m_StatusEffectMgr.LotOccurAddEffectState();
            }

            // IDs already resolved with an effect applied. Later entries with these IDs only
            // receive an activation count.
            List<string> useIDArray = new List<string>();
            // IDs whose first entry matched no handled branch. Later entries with these IDs are
            // skipped without a count.
            List<string> doneIDArray = new List<string>();

            // Sorts ascending by GetOrder, so the lowest order decides which entry of an ID
            // reaches the loop first. List.Sort is unstable, so entries with equal orders keep no
            // guaranteed order.
            fixedEffect.Sort((a, b) => a.GetOrder() > b.GetOrder() ? 1 : a.GetOrder() < b.GetOrder() ? -1 : 0);

            foreach (CStatusEffect status_eff in fixedEffect)
            {
                // 後ろ回り補正値に含めると後で消されるから、別処理で
                if (useIDArray.Contains(status_eff.m_SkillEffect.m_SkillEffectID))
                {
                    status_eff.AddActCount();
                    continue;
                }
                if (doneIDArray.Contains(status_eff.m_SkillEffect.m_SkillEffectID))
                {
                    continue;
                }

                float value;

                // All entries sharing this ID, status_eff included, so one pass resolves the whole
                // group.
                CStatusEffect[] addFixedArray = fixedEffect.Where(x => x.m_SkillEffect.m_SkillEffectID == status_eff.m_SkillEffect.m_SkillEffectID).ToArray();
                string mesStr = "付与効果[" + status_eff.GetName() + ":" + status_eff.m_SkillEffect.m_SkillEffectID + "]\n";

                Dictionary<AbstractUnit, List<long>> resultPosiFixedDic = new Dictionary<AbstractUnit, List<long>>();
                Dictionary<AbstractUnit, string> resultPosiMesDic = new Dictionary<AbstractUnit, string>();

                foreach (CStatusEffect addFixed in addFixedArray)
                {
                    // TurnStart-timing entries are executed before their value is read, whichever
                    // branch the ID takes later.
                    if (addFixed.m_ActiveTiming == CStatusEffect.ActiveTiming.TurnStart)
                    {
                        addFixed.Execute();
                    }

                    value = addFixed.GetValue();
                    // The float is truncated toward zero, so 12.7 becomes 12 and -3.9 becomes -3.
                    long resultPosiFixed = (long)value;

                    // Values are grouped by unit, so two same-ID effects of 30 and 20 on one unit
                    // give the list [30, 20], which the branches below sum.
                    if (resultPosiFixedDic.ContainsKey(addFixed.m_Unit))
                    {
                        resultPosiFixedDic[addFixed.m_Unit].Add(resultPosiFixed);
                        resultPosiMesDic[addFixed.m_Unit] += string.Format(" + {0}", resultPosiFixed);
                    }
                    else
                    {
                        resultPosiFixedDic.Add(addFixed.m_Unit, new List<long>() { resultPosiFixed });
                        resultPosiMesDic.Add(addFixed.m_Unit, resultPosiFixed.ToString());
                    }
                }

                // For these four IDs the per-unit sum is subtracted from HP and shown as damage.
                if (status_eff.m_SkillEffect.m_SkillEffectID == "abnml_1" || // 自傷デメリット
                    status_eff.m_SkillEffect.m_SkillEffectID == "abnml_8" ||
                    status_eff.m_SkillEffect.m_SkillEffectID == "abnml_15" ||
                    status_eff.m_SkillEffect.m_SkillEffectID == "abnml_22")
                {
                    foreach (var target_value in resultPosiFixedDic)
                    {
                        long total_abnml = 0;
                        foreach (long _value in target_value.Value)
                        {
                            total_abnml += _value;
                        }

                        target_value.Key.AddHp(-total_abnml);
                        target_value.Key.ShowHpDamageUI(total_abnml, false, BattleDefine.AtkCategory.Multiple, BattleDefine.HitType.Hit, false, true);

                        // 死亡判定
                        if (target_value.Key.m_Param.m_Hp == 0)
                        {
                            // A unit at exactly 0 HP looks for an effect in state None with ID
                            // exc_45 whose LotOccur succeeds. Only the first match restores HP by
                            // its value, gains a count and resets the displayed HP to that amount.
                            CStatusEffect[] statusEffArray = target_value.Key.m_StatusEffectMgr.GetList().
                                                                                    Where(x => x.m_ActiveState == CStatusEffect.ActiveState.None).
                                                                                    Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_45").
                                                                                    Where(x => x.m_SkillEffect.LotOccur(target_value.Key, true, 0)).ToArray();
                            if (statusEffArray.Length != 0)
                            {
                                CStatusEffect statusEff = statusEffArray[0];
                                value = statusEff.GetValue();
                                target_value.Key.m_Param.AddHp((long)value);
                                statusEff.AddActCount();

                                CBattleUI.m_Instance.CreateAddStatusEffectUI(target_value.Key, DSystemMessage.GetMessage("M0008_11"), CBtlUiValue.FontType.Resist);

                                target_value.Key.m_Param.m_HpUI = 0;
                                target_value.Key.m_Param.m_HpUI += (long)value;
                            }

                        }

                    }
                }
                else if (status_eff.m_SkillEffect.m_SkillEffectID == "rcvr_2")   // HP回復
                {
                    foreach (KeyValuePair<AbstractUnit, List<long>> target_value in resultPosiFixedDic)
                    {
                        AbstractUnit target = target_value.Key;

                        long rcvrValues = 0;
                        // Each collected value is adjusted by the unit's heal-taken modifiers on
                        // its own. Every matched modifier is marked Used and counted on each pass,
                        // so a unit with two values counts each modifier twice.
                        foreach (long rcvrV in target_value.Value)
                        {
                            float addValueFlat = 0;
                            float addValueRate = 0;

                            foreach (var effect in target.m_StatusEffectMgr.GetHealTakenAddition(true))
                            {
                                if (CSkillEffectID.IsHealTakenUp(effect.m_SkillEffect.m_SkillEffectID))
                                {
                                    addValueFlat += effect.GetValue();
                                    addValueRate += effect.GetRate();
                                    effect.m_ActiveState = CStatusEffect.ActiveState.Used;
                                    effect.AddActCount();
                                }
                                else if (CSkillEffectID.IsHealTakenDown(effect.m_SkillEffect.m_SkillEffectID))
                                {
                                    addValueFlat -= effect.GetValue();
                                    addValueRate -= effect.GetRate();
                                    effect.m_ActiveState = CStatusEffect.ActiveState.Used;
                                    effect.AddActCount();
                                }
                            }
                            // Flat and rate terms are truncated separately. With rcvrV 100, flat
                            // 20.6 and rate 0.5 the result is 100 + 20 + 50 = 170.
                            long rcvrValueTmp = rcvrV + (long)addValueFlat + (long)(rcvrV * addValueRate);

                            rcvrValues += rcvrValueTmp;
                        }

                        // A negative total from heal-down modifiers is clamped to 0, so this
                        // branch never lowers HP.
                        if (rcvrValues < 0) { rcvrValues = 0; }
                        target.AddHp(rcvrValues);
                        target.ShowHpHealUI(rcvrValues, false, BattleDefine.HitType.Hit, true);
                    }
                }
                else if (status_eff.m_SkillEffect.m_SkillEffectID == "rcvr_8")   // RB回復
                {
                    foreach (KeyValuePair<AbstractUnit, List<long>> target_value in resultPosiFixedDic)
                    {
                        long totalAmount = 0;
                        foreach (long _value in target_value.Value)
                        {
                            totalAmount += _value;
                        }

                        // Only units whose param is a CAllyParam gain SP; for any other unit the
                        // sum is dropped.
                        var targetUnit = target_value.Key.m_Param as CAllyParam;

                        if (targetUnit != null)
                        {
                            // The long sum is narrowed to int, because AddSP takes its amount by
                            // reference as an int.
                            int val = (int)totalAmount;
                            targetUnit.AddSP(ref val);
                        }
                    }
                }
                else
                {
                    // Other IDs are recorded as used without an extra activation count, so the
                    // grouping runs once per ID.
                    doneIDArray.Add(status_eff.m_SkillEffect.m_SkillEffectID);
                    continue;
                }

                // Only the first entry of a handled ID is counted here. Later entries are counted
                // at the top of the loop through useIDArray.
                status_eff.AddActCount();
                useIDArray.Add(status_eff.m_SkillEffect.m_SkillEffectID);
            }

            // 行動済み以外のステータスエフェクトなどを更新
            foreach (AbstractUnit unit in allies)
            {
                if (unit == null) { continue; }
                foreach (CStatusEffect statusEffect in unit.m_StatusEffectMgr.GetList())
                {
                    // Effects marked Used, such as the heal-taken modifiers above, gain one more
                    // count. Every effect is then set back to None.
                    if (statusEffect.m_ActiveState == CStatusEffect.ActiveState.Used)
                    {
                        statusEffect.AddActCount();
                    }
                    statusEffect.m_ActiveState = CStatusEffect.ActiveState.None;
                }


                // TurnStart effects run only after the reset above, followed by the manager's
                // Update.
                unit.m_StatusEffectMgr.Exec(CStatusEffect.ActiveTiming.TurnStart);
                unit.m_StatusEffectMgr.Update();
            }

            // Releases one rotation lock. InitRotation below runs only when this brings the count
            // to 0.
            int _ret = CBattle.m_Instance.m_RotationLockObstructCount;
            CBattle.m_Instance.SetRotationLockOb(_ret - 1);

            foreach (CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits)
            {
                if (unit == null) { continue; }
                // Bars are refreshed for every non-null ally because HP and SP may have changed
                // above.
                unit.m_RotationPanel.ApplySpBarSync(0, true);
                unit.m_Param.SetUIStatus();
                unit.m_RotationPanel.ApplyHpBar();
                unit.m_RotationPanel.StartHpBarAnime();

                // 死んだら次ウェーブ開始時まで押し上げておく
                if (unit.m_Param.m_Hp == 0 && !unit.m_Param.IsDead())
                {
                    // 死亡ならプレイヤーオーダー待ち
                    if (unit.m_Param.m_SouvenirSkill == null)
                    {
                        // A unit at 0 HP that is not yet flagged dead enters the death action. If
                        // it has a souvenir skill, that skill is reserved instead.
                        unit.EntryActDead();
                    }
                    // 発動条件を満たしているお守りがあるなら予約だけして、PlayerWait
                    else
                    {
                        unit.m_Param.ReserveSouvenirSkill();
                    }
                }
            }
            foreach (CEnemyUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
            {
                // Front enemy params are read as CEnemyParam to refresh the enemy HP bar. The same
                // 0 HP rule as for allies then applies.
                CEnemyParam param = unit.m_Param as CEnemyParam;
                param.SetUIStatus();
                param.m_InfoUI.SetEnemyHpBar(true);

                if (param.m_Hp == 0 && !param.IsDead())
                {
                    // 死亡ならプレイヤーオーダー待ち
                    if (unit.m_Param.m_SouvenirSkill == null)
                    {
                        unit.EntryActDead();
                    }
                    // 発動条件を満たしているお守りがあるなら予約だけして、PlayerWait
                    else
                    {
                        unit.m_Param.ReserveSouvenirSkill();
                    }
                }
            }


            // Checked after the decrement above: a count of 1 drops to 0 and starts rotation,
            // while a count of 2 leaves it locked.
            if (CBattle.m_Instance.m_RotationLockObstructCount == 0)
            {
                CUnitManager.m_Instance.InitRotation();
            }
        }

        /// <summary>
        /// Polled repeatedly. Each early return keeps this state, so the next call checks again.
        /// </summary>
        public override void Update()
        {
            // ふきだしが出てる間は待つ
            if (CBattle.m_Instance.m_Action.GetCommandList().Where(x => x != null).Count() > 0) { return; }

            // Any death command still flagged m_bWait also holds the state.
            foreach (CDead dead in CBattle.m_Instance.m_Action.GetDeadCommandList())
            {
                if (dead.m_bWait) { return; }
            }

            // Reached only when no speech bubble is shown and no death is waiting.
            CBattle.m_Instance.m_Reward.StartRewardDisappearEffect();

            // 死んだ敵の処理
            List<CEnemyUnit> deadUnit = new List<CEnemyUnit>();

            foreach (CEnemyUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
            {
                if (unit.m_Param.IsDead())
                {
                    deadUnit.Add(unit);
                }
            }

            // RemoveFrontEnemy is called only after the enumeration of m_FrontEnemyUnits above has
            // finished.
            foreach (CEnemyUnit unit in deadUnit)
            {
                CUnitManager.m_Instance.RemoveFrontEnemy(unit);
            }

            // Switching state runs TurnEndState.Initialize at once, inside this Update call.
            CBattle.m_Instance.m_PvESequence.InitializeState(new TurnEndState());
        }
    }
}
