/*
 * Grants one parameter-type status effect to a target unit and picks its behaviour by comparing
 * m_SkillEffectID with a fixed set of string IDs. Each branch asks the supplied i_AddFunc delegate
 * to create the status with a count-up timing. If the result is not Success it returns that result
 * at once; otherwise it configures the returned CStatusEffect with either a fixed value or an
 * m_Process closure plus an m_ActiveTiming and an Execute call. The max-HP branches also attach
 * m_DeleteFunc, which undoes their change to the unit's status-effect manager, and m_HitCB, which
 * moves the displayed HP figures and redraws the ally or enemy HP bar. The closures capture the
 * status and the target, so they act on both whenever the status later fires.
 */
using Galvarex.Battle;
using Galvarex.Unit;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.Image;

namespace Galvarex.Battle.Skill
{
    /// <summary>
    /// 1個のスキル効果
    /// </summary>
    public partial class CSkillEffect
    {
        #region 付与処理
        /// <summary>
        /// 状態異常の付与(効果群によって異なる効果作用)
        /// </summary>
        /// <param name="i_AddFunc">能力変化系付与メソッド</param>
        /// <param name="o_NewStatusEffect">付与した状態異常</param>
        /// <param name="i_DelStatusEffects">削除対象の状態異常</param>
        /// <param name="i_TargetUnit">対象ユニット</param>
        /// <param name="i_AddParam">付与パラメータ</param>
        /// <param name="i_LotOccRelationalEffect">関連効果判定値を無視して強制的に状態異常を付与するか</param>
        /// <returns>状態異常追加結果</returns>
        private AddResult _ApplySkillEffectGenreParameter(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
        {
            // Starting at null means an ID that matches no branch reaches the end of the method
            // with this out value and addStatus both still null.
            o_NewStatusEffect = null;
            // This is the local that every closure below captures; each branch assigns it once and
            // afterwards only mutates the status it refers to.
            CStatusEffect addStatus = null;
            // Branches are tested in order by string equality, so each ID selects at most one
            // branch. param_1 raises max HP and sets no active timing here, so the status keeps
            // whatever timing i_AddFunc gave it.
            if (m_SkillEffectID == "param_1")
            {
                // The status is created with CountUpTiming.None and stored in the out parameter
                // before the result check, so on failure the caller still receives the rejected
                // status object together with its result.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                // Any result other than Success ends the call here, before m_Process, m_DeleteFunc
                // or m_HitCB are attached, so a failed grant carries none of the callbacks set by
                // this method.
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    // AddHpMax receives the whole status rather than a number, so the manager
                    // reads the amount from the status at the moment m_Process runs, not at grant
                    // time.
                    i_TargetUnit.m_StatusEffectMgr.AddHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    // Removal reverses the raise by subtracting the status's current value from
                    // m_HpMaxAdd. If GetValue returns a fraction, the (long) cast drops it, so a
                    // value of 12.9 takes away 12.
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd -= (long)addStatus.GetValue();
                    // The zero-amount AddHp call comes after the subtraction, so it runs with the
                    // lowered m_HpMaxAdd already in place.
                    i_TargetUnit.AddHp(0);
                };
                // Execute runs once at grant time, after m_Process and m_DeleteFunc are attached
                // but before m_HitCB is assigned below.
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // m_HitCB changes only the display fields. For a raise, the shown current HP
                    // and the shown max grow by the same amount, so 700/1000 with a value of 200
                    // becomes 900/1200.
                    i_TargetUnit.m_Param.m_HpUI += (long)addStatus.GetValue();
                    i_TargetUnit.m_Param.m_HpMaxUI += (long)addStatus.GetValue();
                    // Only ally and enemy units get a bar refresh. Allies use their rotation panel
                    // and enemies the info UI on their CEnemyParam; a unit of any other type gets
                    // its UI numbers changed but not redrawn.
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }

            else if (m_SkillEffectID == "param_2")
            {
                // param_2 is the lowering counterpart of param_1. Creation, count-up timing and
                // the result check are the same, but m_Process calls DelHpMax and removal adds the
                // value back.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    // DelHpMax is handed the status itself, so the manager decides how the current
                    // value lowers max HP each time m_Process runs.
                    i_TargetUnit.m_StatusEffectMgr.DelHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    // Removal restores the max by adding the value back to m_HpMaxAdd. Unlike the
                    // raising branches, no AddHp call follows here.
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd += (long)addStatus.GetValue();
                };
                // As in param_1, no active timing is set before this Execute, and m_HitCB is
                // attached only after it returns.
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // A lowering shrinks only the shown max, and the shown current HP is then
                    // clamped to it. With a value of 300, 800/1000 becomes 700/700, while 500/1000
                    // becomes 500/700 and is left alone by the clamp.
                    i_TargetUnit.m_Param.m_HpMaxUI -= (long)addStatus.GetValue();
                    if (i_TargetUnit.m_Param.m_HpUI > i_TargetUnit.m_Param.m_HpMaxUI)
                    {
                        i_TargetUnit.m_Param.m_HpUI = i_TargetUnit.m_Param.m_HpMaxUI;
                    }
                    // The same ally/enemy bar refresh as in the raising branch, run after the
                    // display numbers are settled.
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_3")
            {
                // param_3 repeats param_1's max-HP raise, removal and display callback, and
                // additionally sets the status to fire at turn start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.AddHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd -= (long)addStatus.GetValue();
                    i_TargetUnit.AddHp(0);
                };
                // The timing is assigned before Execute, so the Execute call below already sees
                // TurnStart on the status.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // The display change is the same as for param_1: shown current and max HP both
                    // rise by the truncated value.
                    i_TargetUnit.m_Param.m_HpUI += (long)addStatus.GetValue();
                    i_TargetUnit.m_Param.m_HpMaxUI += (long)addStatus.GetValue();
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_4")
            {
                // param_4 repeats param_2's max-HP lowering, with the added turn-start timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.DelHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd += (long)addStatus.GetValue();
                };
                // TurnStart is set before Execute, as in param_3.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // The shown max drops by the value and the shown current HP is clamped to it,
                    // exactly as in param_2.
                    i_TargetUnit.m_Param.m_HpMaxUI -= (long)addStatus.GetValue();
                    if (i_TargetUnit.m_Param.m_HpUI > i_TargetUnit.m_Param.m_HpMaxUI)
                    {
                        i_TargetUnit.m_Param.m_HpUI = i_TargetUnit.m_Param.m_HpMaxUI;
                    }
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_5")
            {
                // param_5 repeats param_1's max-HP raise with an action-start timing instead of
                // turn start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.AddHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd -= (long)addStatus.GetValue();
                    i_TargetUnit.AddHp(0);
                };
                // ActStart is set before Execute, so Execute sees the action-start timing.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // Display fields rise together, as in param_1; e.g. 400/500 with a value of 50
                    // shows 450/550.
                    i_TargetUnit.m_Param.m_HpUI += (long)addStatus.GetValue();
                    i_TargetUnit.m_Param.m_HpMaxUI += (long)addStatus.GetValue();
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_6")
            {
                // param_6 repeats param_2's max-HP lowering with an action-start timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.DelHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd += (long)addStatus.GetValue();
                };
                // ActStart is assigned before Execute, matching param_5's order.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // Same shrink-and-clamp of the shown HP as param_2.
                    i_TargetUnit.m_Param.m_HpMaxUI -= (long)addStatus.GetValue();
                    if (i_TargetUnit.m_Param.m_HpUI > i_TargetUnit.m_Param.m_HpMaxUI)
                    {
                        i_TargetUnit.m_Param.m_HpUI = i_TargetUnit.m_Param.m_HpMaxUI;
                    }
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_7")
            {
                // param_7 repeats param_1's max-HP raise and fires when damage is taken.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.AddHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd -= (long)addStatus.GetValue();
                    i_TargetUnit.AddHp(0);
                };
                // DamageTaken is set before Execute, so this first Execute already carries that
                // timing.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // Both shown HP figures rise by the value, as in the other raising branches.
                    i_TargetUnit.m_Param.m_HpUI += (long)addStatus.GetValue();
                    i_TargetUnit.m_Param.m_HpMaxUI += (long)addStatus.GetValue();
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }
            else if (m_SkillEffectID == "param_8")
            {
                // param_8 repeats param_2's max-HP lowering and fires when damage is taken.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                //最大HP変動
                addStatus.m_Process = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.DelHpMax(addStatus);
                };
                //最大HP変動の解除時
                addStatus.m_DeleteFunc = () =>
                {
                    i_TargetUnit.m_StatusEffectMgr.m_HpMaxAdd += (long)addStatus.GetValue();
                };
                // DamageTaken is assigned before Execute, as in param_7.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
                //被付与者の必要なもの変更
                addStatus.m_HitCB = () =>
                {
                    // Same shrink-and-clamp of the shown HP as param_2.
                    i_TargetUnit.m_Param.m_HpMaxUI -= (long)addStatus.GetValue();
                    if (i_TargetUnit.m_Param.m_HpUI > i_TargetUnit.m_Param.m_HpMaxUI)
                    {
                        i_TargetUnit.m_Param.m_HpUI = i_TargetUnit.m_Param.m_HpMaxUI;
                    }
                    if (i_TargetUnit is CAllyUnit)
                    {
                        (i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyHpBar();
                    }
                    else if (i_TargetUnit is CEnemyUnit)
                    {
                        (i_TargetUnit.m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(false);
                    }
                };
            }

            //攻撃上昇
            else if (m_SkillEffectID == "param_13")
            {
                // param_13 creates a status counted up on PhyDamageDealt and gives it a flat value
                // right away, with no m_Process and no timing change. The value is m_EffectValue
                // plus m_EffectPercent; for example, 10 and 5 give 15.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                // The sum replaces whatever value i_AddFunc set. It is computed once here, so
                // later changes to the two fields do not reach this status.
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //割合攻撃上昇
            else if (m_SkillEffectID == "param_14")
            {
                // param_14 is handled identically to param_13 by this method: same count-up timing
                // and the same flat sum.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //攻撃上昇(ターン開始時)
            else if (m_SkillEffectID == "param_15")
            {
                // param_15 accumulates. Each run of m_Process adds m_EffectValue plus
                // m_EffectPercent to the current value rather than replacing it, so starting from
                // 0 with 10 and 5 the value steps 15, 30, 45 over three runs.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    // The lambda reads m_EffectValue and m_EffectPercent through this on every
                    // run, so it uses their values at that moment rather than at grant time.
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                // TurnStart is assigned before Execute, so the status is already on its turn-start
                // timing when Execute is first called.
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //攻撃上昇(ターン開始時)
            else if (m_SkillEffectID == "param_16")
            {
                // param_16 is the same accumulating turn-start setup as param_15.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //攻撃上昇(行動開始時)
            else if (m_SkillEffectID == "param_17")
            {
                // param_17 uses the same accumulating step as param_15 but fires at action start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //攻撃上昇(行動開始時)
            else if (m_SkillEffectID == "param_18")
            {
                // param_18 is the same accumulating action-start setup as param_17.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //攻撃上昇(ダメージ被時)
            else if (m_SkillEffectID == "param_19")
            {
                // param_19 uses the accumulating step with a DamageTaken timing, so the value
                // grows by the sum each time that timing fires.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //攻撃上昇(ダメージ被時)
            else if (m_SkillEffectID == "param_20")
            {
                // param_20 is the same accumulating damage-taken setup as param_19.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //攻撃上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_21")
            {
                // param_21 scales the sum by the target's current HP fraction and replaces the
                // value on each run. With 10 and 5 at 300 of 600 HP it gives 15 × 0.5 = 7.5; at
                // full HP it gives the whole 15.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    // Both HP figures are cast to double before dividing, so the ratio is a
                    // floating division even if the getters return integers. A max of 0 would
                    // yield NaN or infinity rather than throw.
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
                };
                // Here Execute is called before the timing is assigned, so at that call the status
                // still has whatever timing i_AddFunc gave it; ChangedSelfHP is set only
                // afterwards.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            //攻撃上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_22")
            {
                // param_22 is set up exactly as param_21: the sum scaled by current HP over max
                // HP, on a ChangedSelfHP timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    // Example: with a sum of 20 and 450 of 600 HP the value becomes 20 × 0.75 =
                    // 15, and it is recomputed from scratch each run.
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
                };
                // Execute again runs before the ChangedSelfHP timing is assigned, the same order
                // as param_21.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;

            }
            else if (m_SkillEffectID == "param_27")
            {
                // param_27 gives a flat sum like param_13, but the status counts up on
                // PhyDamageTaken.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                // The value is fixed at grant time: m_EffectValue plus m_EffectPercent, with no
                // later recomputation.
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            else if (m_SkillEffectID == "param_28")
            {
                // param_28 is handled identically to param_27.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //防御上昇(ターン開始時)
            else if (m_SkillEffectID == "param_29")
            {
                // param_29 uses the accumulating turn-start setup of param_15 on a PhyDamageTaken
                // status.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //防御上昇
            else if (m_SkillEffectID == "param_30")
            {
                // param_30 is the same accumulating turn-start setup as param_29.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //行動開始時
            else if (m_SkillEffectID == "param_31")
            {
                // param_31 uses the accumulating step on a PhyDamageTaken status and fires at
                // action start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //防御上昇(行動開始時)
            else if (m_SkillEffectID == "param_32")
            {
                // param_32 is the same accumulating action-start setup as param_31.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //防御上昇(ダメージ時)
            else if (m_SkillEffectID == "param_33")
            {
                // param_33 uses the accumulating step on a PhyDamageTaken status with a
                // DamageTaken timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //防御上昇(ダメージ時)
            else if (m_SkillEffectID == "param_34")
            {
                // param_34 is the same accumulating damage-taken setup as param_33.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //防御上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_35")
            {
                // param_35 uses param_21's HP-fraction value on a PhyDamageTaken status; the value
                // is high when HP is high and 0 at 0 HP.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
                };
                // Execute runs twice in this branch: once before the timing change and once after
                // ChangedSelfHP has been assigned.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
                addStatus.Execute();
            }
            //防御上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_36")
            {
                // param_36 uses 1 minus the HP fraction, so the value grows as HP falls. With a
                // sum of 15 at 150 of 600 HP it gives 15 × 0.75 = 11.25, and at full HP it gives
                // 0.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())));
                };
                // As in param_35, Execute is called both before and after the switch to
                // ChangedSelfHP.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
                addStatus.Execute();
            }

            //特殊攻撃上昇
            else if (m_SkillEffectID == "param_41")
            {
                // param_41 gives the flat sum of param_13 on a status counted up on
                // SpeDamageDealt.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                // The sum is set once here and overwrites the value from i_AddFunc.
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //割合攻撃上昇
            else if (m_SkillEffectID == "param_42")
            {
                // param_42 is handled identically to param_41.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //攻撃上昇(ターン開始時)
            else if (m_SkillEffectID == "param_43")
            {
                // param_43 uses the accumulating turn-start step on a SpeDamageDealt status.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //攻撃上昇(ターン開始時)
            else if (m_SkillEffectID == "param_44")
            {
                // param_44 is the same accumulating turn-start setup as param_43.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //攻撃上昇(行動開始時)
            else if (m_SkillEffectID == "param_45")
            {
                // param_45 uses the accumulating step on a SpeDamageDealt status and fires at
                // action start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //攻撃上昇(行動開始時)
            else if (m_SkillEffectID == "param_46")
            {
                // param_46 is the same accumulating action-start setup as param_45.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //攻撃上昇(ダメージ被時)
            else if (m_SkillEffectID == "param_47")
            {
                // param_47 uses the accumulating step on a SpeDamageDealt status with a
                // DamageTaken timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //攻撃上昇(ダメージ被時)
            else if (m_SkillEffectID == "param_48")
            {
                // param_48 is the same accumulating damage-taken setup as param_47.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //攻撃上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_49")
            {
                // param_49 uses the HP-fraction value of param_21 on a SpeDamageDealt status.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
                };
                // Execute precedes the ChangedSelfHP assignment here, with a single call, as in
                // param_21.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            //攻撃上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_50")
            {
                // Unlike param_49, param_50 uses 1 minus the HP fraction, so its value rises as
                // the target loses HP; for example, 0 at full HP and the whole sum at 0 HP.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())));
                };
                // A single Execute runs before ChangedSelfHP is set, as in param_49.
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;

            }
            else if (m_SkillEffectID == "param_55")
            {
                // param_55 gives the flat sum of param_13 on a status counted up on
                // SpeDamageTaken.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                // The sum is fixed at grant time and never recomputed by this method.
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            else if (m_SkillEffectID == "param_56")
            {
                // param_56 is handled identically to param_55.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.SetValue(m_EffectValue + m_EffectPercent);
            }
            //防御上昇(ターン開始時)
            else if (m_SkillEffectID == "param_57")
            {
                // param_57 uses the accumulating turn-start step on a SpeDamageTaken status.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //防御上昇
            else if (m_SkillEffectID == "param_58")
            {
                // param_58 is the same accumulating turn-start setup as param_57.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            //行動開始時
            else if (m_SkillEffectID == "param_59")
            {
                // param_59 uses the accumulating step on a SpeDamageTaken status and fires at
                // action start.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //防御上昇(行動開始時)
            else if (m_SkillEffectID == "param_60")
            {
                // param_60 is the same accumulating action-start setup as param_59.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                addStatus.Execute();
            }
            //防御上昇(ダメージ時)
            else if (m_SkillEffectID == "param_61")
            {
                // param_61 uses the accumulating step on a SpeDamageTaken status with a
                // DamageTaken timing.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //防御上昇(ダメージ時)
            else if (m_SkillEffectID == "param_62")
            {
                // param_62 is the same accumulating damage-taken setup as param_61.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue(addStatus.GetValue() + m_EffectValue + m_EffectPercent);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                addStatus.Execute();
            }
            //防御上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_63")
            {
                // param_63 uses param_21's HP-fraction value on a SpeDamageTaken status, with one
                // Execute before the timing change.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
                };
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }
            //防御上昇(現在HP変化時)
            else if (m_SkillEffectID == "param_64")
            {
                // param_64 uses param_36's inverse HP fraction on a SpeDamageTaken status, but
                // with a single Execute before the timing change rather than two.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpeDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                addStatus.m_Process = () =>
                {
                    addStatus.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())));
                };
                addStatus.Execute();
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            //攻撃上昇(ターン開始時に倍増)
            else if (m_SkillEffectID == "param_69")
            {                
                // param_69 starts from 0 and doubles at each turn start. Zero marks the first run,
                // which sets the base sum; later runs double it, so with 10 and 5 the value goes
                // 15, 30, 60.
                addStatus = o_NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.PhyDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if (addStatus.m_AddResult != AddResult.Success)//成功しなかったら
                {
                    return addStatus.m_AddResult;
                }
                // Resetting to 0 discards the value i_AddFunc set, so the first m_Process run
                // takes the base branch below.
                addStatus.SetValue(0);
                addStatus.m_Process = () =>
                {
                    // If the base sum itself is 0, the value stays 0 on every run, because this
                    // check sees 0 again each time.
                    if (addStatus.GetValue() == 0)
                    {
                        addStatus.SetValue(m_EffectValue + m_EffectPercent);
                        return;
                    }
                    // Doubling has no cap: after n further runs the value is the base times 2 to
                    // the power n, and a negative base grows more negative.
                    addStatus.SetValue(addStatus.GetValue() * 2);
                };
                addStatus.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                addStatus.Execute();
            }
            // Reached only when a branch succeeded or when no branch matched. For a passive skill
            // the target is added to m_EffectiveTarget on each such call, including for an
            // unmatched ID.
            if (m_SkillParam is CPassiveSkillParam)
            {
                m_EffectiveTarget.Add(i_TargetUnit);
            }
            // For a matched branch this repeats the status already in the out parameter. For an
            // unmatched ID it is null, and the method still reports Success.
            o_NewStatusEffect = addStatus;
            return AddResult.Success;
        }
        #endregion 付与処理
    }
}
