/*
 * Runs the passive skills of every non-null ally and front enemy unit in one static pass, then
 * saves cool times and prunes stale passive targets. Each unit's own and fragment passive skills
 * are retargeted, and each effect chain is walked. Every target whose trigger holds gets the
 * effect applied. That covers popups, healing, instant death, HP damage with dodge and
 * invincibility checks, and SP loss or gain for allies, with battle achievement totals updated.
 * After that, the current cool time of ally, enemy and hero skills is stored in m_PreCT and the
 * history index is set. A second pass then drops targets that no longer meet their trigger
 * condition.
 */
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using System.Collections.Generic;

namespace Galvarex.Battle {
    public class CPassiveSkill {
        public static void Update() {
            // 味方も敵も判定するのでstatic
            List<CStatusEffect> EffectiveActCountChanged = new List<CStatusEffect>();

            // Owners are gathered as all allies followed by the front enemy units only; the same
            // list drives the pruning pass at the end, so both passes see the same units.
            List<AbstractUnit> Units = new List<AbstractUnit>();
            Units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
            Units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);

            foreach(AbstractUnit oUnit in Units) {
                if(oUnit == null) {
                    continue;
                }

                // A fresh list joins the unit's own passive skills with those of its fragment
                // param, when one exists, so fragment passives run exactly like built-in ones.
                List<CPassiveSkillParam> PassiveSkill = new List<CPassiveSkillParam>();
                PassiveSkill.AddRange(oUnit.m_Param.m_PassiveSkill);
                if (oUnit.m_FragmentParam != null)
                {
                    PassiveSkill.AddRange(oUnit.m_FragmentParam.m_PassiveSkill);
                }
                foreach (CPassiveSkillParam oSkill in PassiveSkill)
                {
                    // SetTarget runs before the effects are read, so GetTargets below returns the
                    // targets chosen for this call.
                    oSkill.SetTarget();
                    foreach(AbstractSkillParam.EffectContext oPassiveEffect in oSkill.m_Effects) {
                        CSkillEffect oEffect = oPassiveEffect.m_SkillEffect;
                        // The chain is followed through m_Child only while the current effect
                        // triggered on at least one target; an effect with no trigger ends the
                        // chain for this skill.
                        do {
                            bool bEfective = false;
                            IReadOnlyList<AbstractUnit> TargetList = oEffect.GetTargets();
                            foreach(AbstractUnit oTarget in TargetList) {
                                // Targets listed in m_EffectiveTarget are skipped while they stay
                                // listed; the pruning pass at the end removes units that stop
                                // triggering, so a later Update can affect them again.
                                if (oEffect.m_EffectiveTarget.Contains(oTarget)) {
                                    continue;
                                }
                                // Units with fixed death are skipped only for effects that damage
                                // or heal HP; other effect kinds still reach them.
                                if(oTarget.m_Param.m_bDeathFixed && (oEffect.IsHpDamage() || oEffect.IsHpHeal())) {
                                    continue;
                                }

                                if(oEffect.IsTrigger(oTarget, null, null)) {
                                    bEfective = true;
                                    CStatusEffect StatusEffect;
                                    List<CStatusEffect> RelatedStatusEffects = new List<CStatusEffect>();
                                    // ApplySkillEffectPassive hands back any status effect it
                                    // produced through StatusEffect, and the outcome as Result,
                                    // which the popup step reads when no status effect came out.
                                    CSkillEffect.AddResult Result = oEffect.ApplySkillEffectPassive(out StatusEffect, RelatedStatusEffects, false, oTarget, CSkillEffect.AddParam.Normal, true);
                                    if(StatusEffect != null) {
                                        if(oSkill.m_bShowPopup) {
                                            oTarget.AddStatusEffectPopup(StatusEffect);
                                        }
                                    } else {
                                        // With no status effect, only NoEffect, Miss and Resist
                                        // get a popup, built from the result itself; any other
                                        // result shows nothing. Both popup paths also require
                                        // m_bShowPopup.
                                        switch(Result) {
                                            case CSkillEffect.AddResult.NoEffect:
                                            case CSkillEffect.AddResult.Miss:
                                            case CSkillEffect.AddResult.Resist:
                                                if(oSkill.m_bShowPopup) {
                                                    oTarget.AddStatusEffectPopup(new CStatusEffect(Result));
                                                }
                                                break;
                                        }
                                    }

                                    oEffect.HitCallback();

                                    // One CHitContext is made per target and applied before the
                                    // heal and damage delegates, which all read this context.
                                    CHitContext oContext = new CHitContext(oEffect, oTarget);
                                    oContext.Apply();

                                    // 回復
                                    if(oEffect.m_CalcHeal != null) {
                                        oContext.m_HealValue = oEffect.m_CalcHeal(oContext);
                                        oTarget.AddHp(oContext.m_HealValue);
                                        oTarget.ShowHpHealUI(oContext.m_HealValue, false, BattleDefine.HitType.Hit, true);

                                        // Healing counts toward the achievement total only when
                                        // the target is an ally.
                                        if(oTarget is CAllyUnit) {
                                            CBattle.m_Instance.m_Achievement.m_HPHeal += oContext.m_HealValue;
                                        }
                                    }

                                    // 即死
                                    if(oEffect.m_DeathTargets.Contains(oTarget)) {
                                        oContext.m_Critical = false;
                                        oContext.m_HitType = BattleDefine.HitType.Hit;
                                        // Instant death sets the damage to the target's current
                                        // HP, so a unit at 350 HP gets AddHp(-350) and ends at 0;
                                        // critical is cleared, the hit type is set to Hit and the
                                        // HP bar value is forced to 0.
                                        oContext.m_DamageValue = oTarget.GetHp();
                                        oTarget.AddHp(-oContext.m_DamageValue);
                                        oTarget.m_Param.m_HpUI = 0;
                                        oTarget.m_StatusEffectMgr.Delete("abnml_78");
                                    }

                                    if (oEffect.m_CalcHPDamage != null) {
                                        // 回避判定
                                        oContext.m_HitType = BattleDefine.HitType.Hit;
                                        // The hit type starts as Hit. It becomes Avoidance when
                                        // the target has a dodge state and the passive's owner
                                        // lacks sure-hit; only if still Hit does it become
                                        // Invincible, when the target is invincible and the owner
                                        // cannot cancel that, so dodge wins when both apply.
                                        if( oContext.m_HitType == BattleDefine.HitType.Hit && 
                                            oTarget.m_StatusEffectMgr.IsExistDodge() &&    // 指定した対象に回避状態があるかどうか
                                            !oUnit.m_StatusEffectMgr.IsExistSurehit())    // 敵が「命中」持ちかどうか
                                        {
                                            oContext.m_HitType = BattleDefine.HitType.Avoidance;
                                        }

                                        // 無敵判定
                                        if( oContext.m_HitType == BattleDefine.HitType.Hit &&
                                            oTarget.m_StatusEffectMgr.IsExistInvincible() &&
                                            !oUnit.m_StatusEffectMgr.IsExistInvalidInvincible())
                                        {
                                            oContext.m_HitType = BattleDefine.HitType.Invincible;
                                        }

                                        // ダメージ計算
                                        if( oContext.m_HitType == BattleDefine.HitType.Hit )
                                        {
                                            // The damage delegate runs only on a Hit; for
                                            // Avoidance or Invincible, AddHp and the damage UI
                                            // below use the m_DamageValue the context already
                                            // holds.
                                            oContext.m_DamageValue = oEffect.m_CalcHPDamage(oContext);
                                        }

                                        oTarget.AddHp(-oContext.m_DamageValue);
                                        oTarget.ShowHpDamageUI(oContext.m_DamageValue, oContext.m_Critical, oSkill.m_Category, oContext.m_HitType, false, true);

                                        oTarget.m_StatusEffectMgr.Delete("abnml_78");

                                        // Damage counts toward the achievement total only when the
                                        // target is an enemy.
                                        if(oTarget is CEnemyUnit) {
                                            CBattle.m_Instance.m_Achievement.m_TotalDamage += oContext.m_DamageValue;
                                        }
                                    }

                                    // 物理ダメージ
                                    if (oEffect.m_CalcSPDamage != null)
                                    {
                                        int iDamageSP = (int)oEffect.m_CalcSPDamage(oContext);
                                        // SP exists only on ally params, so SP damage and SP heal
                                        // do nothing for enemies; a unit holding a CAllyParam is
                                        // taken to be a CAllyUnit, whose rotation panel bar is
                                        // then synced.
                                        CAllyParam oAllyParam = oTarget.m_Param as CAllyParam;
                                        
                                        if (oAllyParam != null)
                                        {
                                            // The sign is flipped so AddSP subtracts; AddSP
                                            // returns the applied amount, negated again for the
                                            // achievement. For example, a computed 10 is
                                            // passed as -10.
                                            iDamageSP = -iDamageSP;

                                            int SPDamage = oAllyParam.AddSP(ref iDamageSP);
                                            (oTarget as CAllyUnit).m_RotationPanel.ApplySpBarSync(0, true);
                                            CBattle.m_Instance.m_Achievement.m_SPDamage += -SPDamage;
                                            // The achievement and m_SpUI both use the amount AddSP
                                            // returned, not the computed one; negating it keeps
                                            // m_SPDamage growing as a positive total.
                                            oAllyParam.m_SpUI += SPDamage;
                                        }
                                    }

                                    // 物理回復
                                    if (oEffect.m_CalcSPHeal != null)
                                    {
                                        {
                                            int iHealSP = (int)oEffect.m_CalcSPHeal(oContext);
                                            CAllyParam oAllyParam = oTarget.m_Param as CAllyParam;
                                            if (oAllyParam != null)
                                            {
                                                // SP heal passes the computed amount unchanged, and
                                                // the returned amount feeds both the heal
                                                // achievement and m_SpUI.
                                                int SPDamage = oAllyParam.AddSP(ref iHealSP);
                                                (oTarget as CAllyUnit).m_RotationPanel.ApplySpBarSync(0, true);
                                                CBattle.m_Instance.m_Achievement.m_SPHeal += SPDamage;
                                                oAllyParam.m_SpUI += SPDamage;
                                            }
                                        }
                                    }
                                }
                            }

                            if(bEfective) {
                                oEffect = oEffect.m_Child;
                            } else {
                                oEffect = null;
                            }
                        } while(oEffect != null);
                    }
                }

                foreach (CStatusEffect oEffectiveEffect in EffectiveActCountChanged)
                {
                    oEffectiveEffect.AddActCount();
                }
            }

            // After all passives have run, the current cool time of every active, support,
            // rotation and special skill of each ally is saved in m_PreCT, so the saved values
            // include the passives' effects.
            foreach(AbstractUnit oUnit in CUnitManager.m_Instance.m_AllyUnits) {
                if(oUnit == null) {
                    continue;
                }
                // Every non-null ally is expected to hold a CAllyParam with rotation and special
                // skills set; p is used without a null check.
                CAllyParam p = oUnit.m_Param as CAllyParam;

                foreach(CActiveSkillParam oSkill in p.m_ActiveSkill) {
                    oSkill.m_PreCT = oSkill.GetCoolTime();
                }
                foreach(CSupportSkillParam oSkill in p.m_SupportSkill) {
                    oSkill.m_PreCT = oSkill.GetCoolTime();
                }
                p.m_RotationSkill.m_PreCT = p.m_RotationSkill.GetCoolTime();
                p.m_SpecialSkill.m_PreCT = p.m_SpecialSkill.GetCoolTime();
            }

            foreach(AbstractUnit oUnit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                if(oUnit == null) {
                    continue;
                }

                // Enemies are handled the same way through the m_SkillParam of their skill
                // wrappers; no rotation skill is read for them.
                CEnemyParam p = oUnit.m_Param as CEnemyParam;

                foreach(CEnemyParam.ASkill oSkill in p.m_ActiveSkill) {
                    oSkill.m_SkillParam.m_PreCT = oSkill.m_SkillParam.GetCoolTime();
                }
                foreach(CEnemyParam.SSkill oSkill in p.m_SupportSkill) {
                    oSkill.m_SkillParam.m_PreCT = oSkill.m_SkillParam.GetCoolTime();
                }
                p.m_SpecialSkill.m_PreCT = p.m_SpecialSkill.GetCoolTime();
            }

            // Hero skills of the battle get the same snapshot; null entries are skipped.
            foreach (CHeroSkillParam hero_skill in CBattle.m_Instance.m_HeroSkillParam)
            {
                if (hero_skill == null)
                {
                    continue;
                }
                hero_skill.m_PreCT = hero_skill.GetCoolTime();
            }

            // 履歴インデックスをセットする
            CBattleHistory.m_Instance.SetPassiveSkillIndex();

            // A second pass over the same owners reruns SetTarget and walks every effect chain to
            // its end, whether or not anything triggered, so that targets no longer meeting the
            // trigger condition are dropped.
            foreach (AbstractUnit oUnit in Units)
            {
                if (oUnit == null)
                {
                    continue;
                }

                List<CPassiveSkillParam> PassiveSkill = new List<CPassiveSkillParam>();
                PassiveSkill.AddRange(oUnit.m_Param.m_PassiveSkill);
                if (oUnit.m_FragmentParam != null)
                {
                    PassiveSkill.AddRange(oUnit.m_FragmentParam.m_PassiveSkill);
                }
                foreach (CPassiveSkillParam oSkill in PassiveSkill)
                {
                    oSkill.SetTarget();
                    foreach (AbstractSkillParam.EffectContext oPassiveEffect in oSkill.m_Effects)
                    {
                        CSkillEffect oEffect = oPassiveEffect.m_SkillEffect;
                        do
                        {
                            // 発動条件を満たさなくなったターゲットを除外する
                            List<AbstractUnit> ExceptTargetList = new List<AbstractUnit>();
                            // Targets are collected first and removed afterwards, because changing
                            // a collection while foreach enumerates it throws for the standard
                            // .NET collections.
                            foreach (AbstractUnit oTarget in oEffect.m_EffectiveTarget)
                            {
                                if(!oEffect.IsTrigger(oTarget, null, null))
                                {
                                    ExceptTargetList.Add(oTarget);
                                }
                            }
                            foreach(AbstractUnit target in ExceptTargetList)
                            {
                                oEffect.m_EffectiveTarget.Remove(target);
                            }

                            oEffect = oEffect.m_Child;
                        } while (oEffect != null);
                    }
                }
            }
        }
    }
}
