/*
 * Applies one skill effect to one target unit for five effect families: target control values,
 * status conditions, instant death, killer triggers and defense ignore. Each method picks its
 * branch from m_SkillEffectID. It creates statuses through the passed i_AddFunc delegate or
 * through helpers such as AddStatusEffect and the Condition and AllCondition methods, and it
 * returns an AddResult. Any result other than Success ends the method before later steps run.
 * Chance rolls and immunity checks come before the add, and per-effect values are set only after
 * the add reports Success. Methods that reach their end record the target in m_EffectiveTarget for
 * passive skills and return the new status, or null, through their out parameter.
 */
using UnityEngine;
using Galvarex.Unit;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



namespace Galvarex.Battle.Skill {
    public partial class CSkillEffect {

        /// <summary>
        /// Adds the target control status for tgt_ope_1 to tgt_ope_10. An ID outside that set adds
        /// nothing but still reaches the end and returns Success with a null out value, so callers
        /// must accept a null status on success.
        /// </summary>
        AddResult _ApplySkillEffectGenreTargetCtrl(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect) {
            o_NewStatusEffect = null;
            CStatusEffect AddStatus = null;
            if (m_SkillEffectID == "tgt_ope_1") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                // The out value is set before the result check, so on failure the caller still
                // gets the failed status object and can read its m_AddResult.
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    // The flat value and the percent are summed as they are, with no unit stat
                    // involved. With m_EffectValue 5 and m_EffectPercent 0, the stored value is 5.
                    AddStatus.SetValue(m_EffectValue + m_EffectPercent);
                }
            } else if (m_SkillEffectID == "tgt_ope_2") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.SetValue(m_EffectValue + m_EffectPercent);
                }
            } else if (m_SkillEffectID == "tgt_ope_3") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    // The lambda captures AddStatus and reads its value each time it runs, so each
                    // run adds m_EffectValue on top of the current amount. With m_EffectValue 3
                    // and a starting value of 0, successive runs store 3, 6 and 9.
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    // tgt_ope_3 and tgt_ope_4 use TurnStart, 5 and 6 use ActStart, and 7 and 8 use
                    // DamageTaken. Apart from the timing, these six branches are identical.
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                    // Execute is called once on the freshly added status, after m_Process and
                    // m_ActiveTiming have both been assigned.
                    AddStatus.Execute();
                }
            } else if (m_SkillEffectID == "tgt_ope_4") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                    AddStatus.Execute();
                }

            } else if (m_SkillEffectID == "tgt_ope_5") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                    AddStatus.Execute();
                }
            } else if (m_SkillEffectID == "tgt_ope_6") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                    AddStatus.Execute();
                }

            } else if (m_SkillEffectID == "tgt_ope_7") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                    AddStatus.Execute();
                }

            } else if (m_SkillEffectID == "tgt_ope_8") {
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {
                    return AddStatus.m_AddResult;
                } else {
                    AddStatus.m_Process = () => {
                        AddStatus.SetValue(m_EffectValue + (uint)AddStatus.GetValue());
                    };
                    AddStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                    AddStatus.Execute();
                }

            } else if (m_SkillEffectID == "tgt_ope_9" || m_SkillEffectID == "tgt_ope_10") {
                // These two IDs only add the status. No value, process or timing is set on it.
                AddStatus = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                o_NewStatusEffect = AddStatus;
                if (AddStatus.m_AddResult != AddResult.Success) {

                    return AddStatus.m_AddResult;
                }
            }

            // Only skills whose param is a CPassiveSkillParam collect their affected targets in
            // m_EffectiveTarget.
            if (m_SkillParam is CPassiveSkillParam) {
                m_EffectiveTarget.Add(i_TargetUnit);
            }

            o_NewStatusEffect = AddStatus;
            return AddResult.Success;
        }

        /// <summary>
        /// Adds, removes or modifies status conditions on the target. The abnml_169 to abnml_175
        /// IDs have their own fixed handling. Every other ID is matched against the m_AddRelation
        /// entries, where an ID can be the condition itself or one of that condition's invalid,
        /// repair, regist or add modifier IDs.
        /// </summary>
        AddResult _ApplySkillEffectGenreCondition(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect) {
            o_NewStatusEffect = null;
            CStatusEffect Stat = null;

            if (m_SkillEffectID == "abnml_169") {
                // abnml_169, 170, 174 and 175 hand the whole job to the AllCondition helpers.
                // Those helpers fill Stat through their out parameter, and only a non-Success
                // result is passed straight back.
                var hoge = AllConditionRegistUp(i_AddFunc, out Stat, i_DelStatusEffects, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (hoge != AddResult.Success) return hoge;
            } else if (m_SkillEffectID == "abnml_170") {
                var hoge = AllConditionRegistDown(i_AddFunc, out Stat, i_DelStatusEffects, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (hoge != AddResult.Success) return hoge;
            } else if (m_SkillEffectID == "abnml_171") {
                // abnml_171 is the general condition immunity. The relation branch below looks for
                // it in addition to each condition's own invalid ID.
                o_NewStatusEffect = Stat = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) {
                    return Stat.m_AddResult;
                }

            } else if (m_SkillEffectID == "abnml_172") {
                // abnml_172 and abnml_173 remove conditions instead of adding one. The chance roll
                // comes first and gives Miss. A target holding an exc_40 status then resists. Only
                // after both checks does 172 remove one random condition.
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) {
                    return AddResult.Miss;
                }
                if (i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40")) {
                    return AddResult.Resist;
                }
                i_TargetUnit.m_StatusEffectMgr.DeleteConditionRandom();
            } else if (m_SkillEffectID == "abnml_173") {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) {
                    return AddResult.Miss;
                }

                if (i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40")) {
                    return AddResult.Resist;
                }
                // abnml_173 deletes every condition after the same roll and exc_40 check. No
                // status is added, so Stat and the out value are null on success.
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.DeleteAllCondition();
            } else if (m_SkillEffectID == "abnml_174") {
                var hoge = AllConditionAddUp(i_AddFunc, out Stat, i_DelStatusEffects, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (hoge != AddResult.Success) return hoge;
            } else if (m_SkillEffectID == "abnml_175") {
                var hoge = AllConditionAddDown(i_AddFunc, out Stat, i_DelStatusEffects, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (hoge != AddResult.Success) return hoge;
            } else {

                // Each m_AddRelation entry pairs a condition ID (Key) with its related IDs. The
                // loop does not stop at the first match, so an ID that matches in several entries
                // acts once for each, and Stat keeps the result of the last one.
                foreach (var relation in m_AddRelation) {
                    if (m_SkillEffectID == relation.Key) {
                        if (m_SkillEffectID == "abnml_141") {
                            // abnml_141 sets a battle-wide rotation lock using m_EffectTurn and
                            // locks the rotation panel UI, then returns at once. No status is
                            // added, no immunity or roll is checked, and the target is not
                            // recorded in m_EffectiveTarget.
                            CBattle.m_Instance.SetRotationLockOb(m_EffectTurn);
                            CBattle.m_Instance.GetBtlUiRotationPanelGroup().SetRotationLock();
                            return AddResult.Success;
                        }

                        // Immunity and the grant roll apply only when AddParam.Normal is set. In
                        // other modes the add goes straight to i_AddFunc.
                        if (i_AddParam == AddParam.Normal) {

                            IEnumerable<CStatusEffect> Invalids = null;

                            // When the roll flag is set, each candidate immunity must pass its own
                            // LotOccur roll. The condition's specific invalid ID is tried first,
                            // and abnml_171 is tried only when none of those passed.
                            if (i_LotOccRelationalEffect) {
                                Invalids
                                    = i_TargetUnit.m_StatusEffectMgr.GetList()
                                    .Where(x => x.m_SkillEffect.m_SkillEffectID == relation.Value.m_InvalidID)
                                    .Where(x => x.m_SkillEffect.LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)).ToArray();

                                // ToArray makes the LotOccur rolls in the filter run only once,
                                // so Count() and First() below see the same result.
                                if (Invalids.Count() == 0) {
                                    Invalids = i_TargetUnit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "abnml_171")
                                        .Where(x => x.m_SkillEffect.LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)).ToArray();
                                }
                            } else {
                                // Without the roll flag, an immunity counts when it is in the Occ
                                // or Used active state. Both the specific invalid ID and abnml_171
                                // are gathered in one pass, in GetList order. This query has no
                                // ToArray, so Count() and First() each walk the list again.
                                Invalids
                                    = i_TargetUnit.m_StatusEffectMgr.GetList()
                                    .Where(x => x.m_SkillEffect.m_SkillEffectID == relation.Value.m_InvalidID || x.m_SkillEffect.m_SkillEffectID == "abnml_171")
                                    .Where(x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used);
                            }

                            // The first matching immunity has its act count raised and the add is
                            // refused. The out value is a fresh status carrying Resist rather than
                            // null, so the caller can read the outcome from it.
                            if (Invalids.Count() > 0) {
                                Invalids.First().AddActCount();
                                o_NewStatusEffect = new CStatusEffect(AddResult.Resist);
                                return AddResult.Resist;
                            }

                            // LotGrantCondition is the grant chance roll for this condition ID. A
                            // failed roll is reported the same way, as a fresh status carrying
                            // Miss.
                            if (!LotGrantCondition(m_SkillEffectID, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) {
                                o_NewStatusEffect = new CStatusEffect(AddResult.Miss);
                                return AddResult.Miss;
                            }
                        }

                        // A non-Success result from the delegate is returned with Stat already
                        // exposed through the out value.
                        o_NewStatusEffect = Stat = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                        if (Stat.m_AddResult != AddResult.Success) {
                            return Stat.m_AddResult;
                        }


                        if (m_SkillEffectID == "abnml_1" || m_SkillEffectID == "abnml_8" || m_SkillEffectID == "abnml_15" || m_SkillEffectID == "abnml_22") {
                            // The value is m_EffectValue plus max HP times m_EffectPercent, then
                            // clamped. For example, a value of 50, max HP of 1000 and a percent of
                            // 0.1 give 150, and an m_LimitedMax of 120 cuts that to 120. The min
                            // check runs after the max check, so if m_LimitedMin were above
                            // m_LimitedMax, the min would win.
                            double Val = m_EffectValue + i_TargetUnit.m_Param.GetHpMax() * m_EffectPercent;
                            if (Val > m_LimitedMax) {
                                Val = m_LimitedMax;
                            }
                            if (Val < m_LimitedMin) {
                                Val = m_LimitedMin;
                            }
                            Stat.SetValue(Val);
                        } else if (m_SkillEffectID == "abnml_29" || m_SkillEffectID == "abnml_36") {

                        } else if (m_SkillEffectID == "abnml_43" || m_SkillEffectID == "abnml_85") {
                            // For ally targets, the rotation panel's skill shortcut is refreshed
                            // when a panel exists. During the player command phase, any reserved
                            // action is also cancelled. Non-ally units skip both steps.
                            var targetUnit = i_TargetUnit as CAllyUnit;
                            if (targetUnit != null) {
                                targetUnit.m_RotationPanel?.ApplySkillShortcut();
                                if (CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState) {
                                    targetUnit.CancelReservedAction();
                                }
                            }
                        } else if (m_SkillEffectID == "abnml_78" || m_SkillEffectID == "abnml_99" || m_SkillEffectID == "abnml_64") {
                            // This branch handles the target the same way as abnml_43 and
                            // abnml_85.
                            var targetUnit = i_TargetUnit as CAllyUnit;
                            if (targetUnit != null) {
                                targetUnit.m_RotationPanel?.ApplySkillShortcut();
                                if (CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState) {
                                    targetUnit.CancelReservedAction();
                                }
                            }
                        } else if (m_SkillEffectID == "abnml_50") {

                        } else if (m_SkillEffectID == "abnml_57") {
                            // abnml_57 refreshes the shortcut but does not cancel a reserved
                            // action. It then stores the flat value plus the percent without
                            // scaling.
                            var targetUnit = i_TargetUnit as CAllyUnit;
                            if (targetUnit != null) {
                                targetUnit.m_RotationPanel?.ApplySkillShortcut();
                            }
                            Stat.SetValue(m_EffectValue + m_EffectPercent);
                        } else if (m_SkillEffectID == "abnml_92"
                            || m_SkillEffectID == "abnml_106" || m_SkillEffectID == "abnml_113" || m_SkillEffectID == "abnml_120"
                            || m_SkillEffectID == "abnml_127" || m_SkillEffectID == "abnml_134") {

                        } else if (m_SkillEffectID == "abnml_141") {
                            CBattle.m_Instance.SetRotationLockOb(m_EffectTurn);
                            CBattle.m_Instance.GetBtlUiRotationPanelGroup().SetRotationLock();
                            return AddResult.Success;
                        }

                        // Every granted condition that reaches this point is passed to
                        // SetActInterceptState on the target's manager, including IDs that have no
                        // extra step above.
                        i_TargetUnit.m_StatusEffectMgr.SetActInterceptState(Stat);
                    } else if (m_SkillEffectID == relation.Value.m_RepairID) {
                        // A repair ID removes the condition named by the relation key. It runs the
                        // same roll and exc_40 check as abnml_172 and 173, and no status is added.
                        if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) {
                            return AddResult.Miss;
                        }

                        if (i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40")) {
                            return AddResult.Resist;
                        }

                        i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.Delete(relation.Key);
                    } else if (m_SkillEffectID == relation.Value.m_RegistUpID) {

                        // The regist and add helpers receive relation.Key, so they act on the
                        // condition that this entry describes rather than on the modifier ID
                        // itself.
                        var hoge = ConditionRegistUp(i_AddFunc, out Stat, i_DelStatusEffects, relation.Key, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                        if (hoge != AddResult.Success) return hoge;

                    } else if (m_SkillEffectID == relation.Value.m_RegistDownID) {
                        var hoge = ConditionRegistDown(i_AddFunc, out Stat, i_DelStatusEffects, relation.Key, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                        if (hoge != AddResult.Success) return hoge;

                    } else if (m_SkillEffectID == relation.Value.m_InvalidID) {
                        // An invalid ID grants the immunity status itself through i_AddFunc, with
                        // no roll or immunity check at this level.
                        o_NewStatusEffect = Stat = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                        if (Stat.m_AddResult != AddResult.Success) {
                            return Stat.m_AddResult;
                        }
                    } else if (m_SkillEffectID == relation.Value.m_AddUpID) {
                        var hoge = ConditionAddUp(i_AddFunc, out Stat, i_DelStatusEffects, relation.Key, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                        if (hoge != AddResult.Success) return hoge;
                    } else if (m_SkillEffectID == relation.Value.m_AddDownID) {
                        var hoge = ConditionAddDown(i_AddFunc, out Stat, i_DelStatusEffects, relation.Key, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                        if (hoge != AddResult.Success) return hoge;
                    }
                }
            }

            if (m_SkillParam is CPassiveSkillParam) {
                m_EffectiveTarget.Add(i_TargetUnit);
            }

            // Stat is null after the removal branches and when no relation matched, so the out
            // value can be null on Success.
            o_NewStatusEffect = Stat;

            return AddResult.Success;

        }

        /// <summary>
        /// Handles the instant death family. Instant_death_1 rolls the death itself,
        /// Instant_death_4 is its immunity, and the other IDs adjust resistance or add chance
        /// through the Condition helpers, using their own ID as the key.
        /// </summary>
        AddResult _ApplySkillEffectGenreDeath(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect) {
            o_NewStatusEffect = null;

            CStatusEffect Stat = null;

            if (m_SkillEffectID == "Instant_death_1") {
                // The only immunity checked is an Instant_death_4 status. It is found by its own
                // roll or by its Occ or Used state, as in the condition method, but here both
                // queries are materialized with ToArray.
                CStatusEffect[] Invalids = null;
                if (i_LotOccRelationalEffect) {
                    Invalids
                        = i_TargetUnit.m_StatusEffectMgr.GetList()
                        .Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_4")
                        .Where(x => x.m_SkillEffect.LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)).ToArray();
                } else {
                    Invalids
                        = i_TargetUnit.m_StatusEffectMgr.GetList()
                        .Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_4")
                        .Where(x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used).ToArray();
                }

                if (Invalids.Count() > 0) {
                    Invalids.First().AddActCount();
                    // Unlike the condition path, a Resist here leaves the out value null.
                    return AddResult.Resist;
                }

                // A successful death roll does not kill the target here. It records the target in
                // m_DeathTargets, and the Contains check keeps each unit listed only once even if
                // several applications succeed.
                if (LotInstantDeath(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, true)) {
                    if (!m_DeathTargets.Contains(i_TargetUnit)) {
                        m_DeathTargets.Add(i_TargetUnit);
                    }
                } else {
                    return AddResult.Miss;
                }
            } else if (m_SkillEffectID == "Instant_death_2") {

                // For Instant_death_2, 3, 5 and 6, the helper's return value is not used. The
                // outcome is read back through Stat.m_AddResult instead.
                ConditionRegistUp(i_AddFunc, out Stat, i_DelStatusEffects, m_SkillEffectID, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) return Stat.m_AddResult;
            } else if (m_SkillEffectID == "Instant_death_3") {
                ConditionRegistDown(i_AddFunc, out Stat, i_DelStatusEffects, m_SkillEffectID, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) return Stat.m_AddResult;
            } else if (m_SkillEffectID == "Instant_death_4") {
                // Instant_death_4 adds the death immunity status through AddStatusEffect.
                o_NewStatusEffect = Stat = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) {
                    return Stat.m_AddResult;
                }
            } else if (m_SkillEffectID == "Instant_death_5") {
                ConditionAddUp(i_AddFunc, out Stat, i_DelStatusEffects, m_SkillEffectID, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) return Stat.m_AddResult;
            } else if (m_SkillEffectID == "Instant_death_6") {
                ConditionAddDown(i_AddFunc, out Stat, i_DelStatusEffects, m_SkillEffectID, i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) return Stat.m_AddResult;
            }

            o_NewStatusEffect = Stat;

            if (m_SkillParam is CPassiveSkillParam) {
                m_EffectiveTarget.Add(i_TargetUnit);
            }
            return AddResult.Success;
        }

        /// <summary>
        /// Applies a killer effect by building a trigger and either storing it on the skill param
        /// (attack type) or attaching it to a newly added status (status effect or weakness type).
        /// </summary>
        AddResult _ApplySkillEffectGenreKiller(AddStatus i_AddFunc, out CStatusEffect o_AddStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect) {
            o_AddStatusEffect = null;
            CStatusEffect Stat = null;

            // The trigger is built from m_KillerID and the summed flat and percent value. When
            // IsExist is false, the method returns None, not Miss.
            CKillerTrigger KillerTrigger = new CKillerTrigger(m_KillerID, m_EffectValue + m_EffectPercent);
            if (KillerTrigger.IsExist() == false) {
                return AddResult.None;
            }

            // Attack type triggers are not stored as a status. After the roll, the trigger is
            // placed on m_SkillParam, which belongs to the skill rather than to this target, so no
            // status is added and the out value stays null.
            if (KillerTrigger.IsEffTypeAtk()) {
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) {
                    return AddResult.Miss;
                }
                m_SkillParam.m_KillerTrigger = KillerTrigger;

            } else if (KillerTrigger.IsEffTypeStatusEffect() || KillerTrigger.IsEffTypeWeak()) {
                // Status effect and weakness types attach the trigger to the newly added status.
                // The trigger is attached only after the add succeeds.
                o_AddStatusEffect = Stat = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (Stat.m_AddResult != AddResult.Success) {
                    return Stat.m_AddResult;
                }
                Stat.SetKillerTrigger(KillerTrigger);
            } else {
                // Any other trigger type also returns None, and the target is not recorded.
                return AddResult.None;
            }

            o_AddStatusEffect = Stat;

            if (m_SkillParam is CPassiveSkillParam) {
                m_EffectiveTarget.Add(i_TargetUnit);
            }

            return AddResult.Success;
        }

        /// <summary>
        /// Adds a defense ignore status for def_thru_1 to def_thru_3 through AddStatusEffect and
        /// returns its result.
        /// </summary>
        AddResult _ApplySkillEffectGenreDefIgnore(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect) {
            o_NewStatusEffect = null;

            // Any other ID skips straight to the passive bookkeeping and returns Success with a
            // null out value.
            if (m_SkillEffectID == "def_thru_1" || m_SkillEffectID == "def_thru_2" || m_SkillEffectID == "def_thru_3") {
                o_NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if (o_NewStatusEffect.m_AddResult != AddResult.Success) {
                    return o_NewStatusEffect.m_AddResult;
                }
            }

            if (m_SkillParam is CPassiveSkillParam) {
                m_EffectiveTarget.Add(i_TargetUnit);
            }
            return AddResult.Success;
        }
    }
}
