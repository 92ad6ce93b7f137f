/*
 * Applies one skill effect from the "exc" or "attach" groups to a target unit and reports the
 * outcome as an AddResult. Each method picks its branch by comparing m_SkillEffectID with string
 * literals. Most branches create a status effect through AddStatusEffect or the i_AddFunc
 * delegate, and each chooses a CStatusEffect.CountUpTiming. Other branches roll a probability and
 * then remove effects from the target's m_StatusEffectMgr. The "exc_1" branch works out a rotation
 * correction from several units' status effects, then stores the rotation in m_AfterFunc so it
 * runs later. Both methods add the target to m_EffectiveTarget on success when the skill parameter
 * is a CPassiveSkillParam.
 */
using Galvarex.MD;
using Galvarex.Unit;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Galvarex.Battle.Skill
{
	///------------------------------------------
	/// <summary>
	///   スキルエフェクトベースクラス.
	/// </summary>
	///------------------------------------------
	public partial class CSkillEffect
	{
        //	師範無双の強制ローテーション処理
        private AddResult _ApplySkillEffectGenreExcept(AddStatus i_AddFunc, out CStatusEffect	o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
        {
          	// Local holder for the status effect a branch creates; branches that only remove
          	// effects leave it null, so the caller gets null in the out parameter.
          	CStatusEffect NewStatusEffect = null;
            // An out parameter must be assigned before any return, and "exc_1" can return early,
            // so it is set to null before the branch test.
            o_NewStatusEffect = null;
            if (m_SkillEffectID == "exc_1")
            {
                // Stays 0 unless the target ID asks for a forced rotation of the whole front, so
                // in every other case the rate correction depends only on the first unit's
                // effects.
                float _targetRestistUp = 0.0f;
                if(m_TargetID == DSkillDefine.TARGET_FORCIBLY_ROTATION_ALL_FRONT)
                {
                    // Any living target that holds an "exc_4" status effect whose own LotOccur
                    // roll passes blocks the whole rotation with Resist, before any rate is worked
                    // out. Null, dead and temporarily dead units are skipped.
                    foreach (var i in m_TargetUnits)
                    {
                        if(i != null && !i.m_Param.IsDead() && !i.m_Param.IsDeadTmp())
                        {
                            // Count evaluates the predicate for every matching effect, so LotOccur
                            // may be called more than once for one unit before the > 0 test is
                            // made.
                            if(i.m_StatusEffectMgr.GetList().Count(x => x.m_SkillEffect.m_SkillEffectID == "exc_4" && x.m_SkillEffect.LotOccur(m_TargetUnits[0], true, 0.0f)) > 0)
                            {
                                return AddResult.Resist;
                            }
                        }
                    }
                    // Holds one net modifier per living target: the sum of its passing "exc_2"
                    // values minus the sum of its passing "exc_3" values.
                    List<float> UpList = new List<float>();
                    foreach(var i in m_TargetUnits)
                    {
                        if (i != null && !i.m_Param.IsDead() && !i.m_Param.IsDeadTmp())
                        {
                            var num = 0.0f;
                            // ToArray takes a snapshot of the filtered effects, so the roll in the
                            // second Where runs once per effect before any value is summed.
                            foreach(var _up in i.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_2").Where(x => x.m_SkillEffect.LotOccur(m_SkillParam.m_Unit, true, 0.0f)).ToArray())
                            {
                                num += _up.GetValue();
                            }
                            foreach (var _down in i.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_3").Where(x => x.m_SkillEffect.LotOccur(m_SkillParam.m_Unit, true, 0.0f)).ToArray())
                            {
                                num -= _down.GetValue();
                            }
                            // Example: a unit with passing "exc_2" values 0.3 and 0.1 and an
                            // "exc_3" value 0.05 adds 0.35 to the list.
                            UpList.Add(num);
                        }
                    }
                    // When every entry of m_TargetUnits is null or dead the list stays empty, and
                    // the effect reports Miss instead of calling First on an empty sequence.
                    if(UpList.Count == 0)
                    {
                        return AddResult.Miss;
                    }
                    // Sorting in descending order and taking First gives the largest net modifier,
                    // so the target side uses its strongest unit. For example, a list of {0.35,
                    // -0.1, 0.2} gives 0.35.
                    var no1 = UpList.OrderByDescending(x => x);
                    _targetRestistUp = no1.First();
                }
                // The modifier on the acting side is read from the first entry of m_TargetUnits:
                // its passing "exc_5" values are added and its passing "exc_6" values are
                // subtracted.
                var _actorResistUp = 0.0f;
                foreach(var _up in m_TargetUnits[0].m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_5").Where(x => x.m_SkillEffect.LotOccur(m_SkillParam.m_Unit, true, 0.0f)).ToArray())
                {
                    _actorResistUp += _up.GetValue();
                }
                foreach (var _down in m_TargetUnits[0].m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_6").Where(x => x.m_SkillEffect.LotOccur(m_SkillParam.m_Unit, true, 0.0f)).ToArray())
                {
                    _actorResistUp -= _down.GetValue();
                }
                // Worked example: acting side 0.15 and target side 0.35 give -0.2, which is passed
                // to LotOccur as its third argument, the same slot the other branches fill with
                // 0.0f.
                var LotEffectiveRate = _actorResistUp - _targetRestistUp;
                var LotResult = LotOccur(m_TargetUnits[0], true, LotEffectiveRate);
                // The breakdown is logged whether or not the roll passed, so a miss can still be
                // traced in the battle log.
                string LogStr = string.Format("　└> 補正値[{0:F2}] = 行動者確率変化効果[{1:F2}] - 対象耐性変化効果[{2:F2}]", 
                    LotEffectiveRate, _actorResistUp, _targetRestistUp);
                CBattle.Log(LogStr, false); 

                // A failed roll returns Miss before any rotation state is touched, so CUnitManager
                // is changed only when the effect lands.
                if(!LotResult)
                {
                    return AddResult.Miss;
                }
                // The effect value is cast to an int, which drops any fraction. Taking the value
                // modulo 7 fixes which direction the log message names.
                var Rot = (int)m_EffectValue;
                var ResultRot = Rot % 7;
                // Remainders of 0 to 3 are logged as that many steps left, and 4 to 6 as 7 minus
                // the remainder steps right. For example, 5 logs 2 steps right and 10 logs 3 steps
                // left.
                if(ResultRot <= 3)
                {
                    LogStr = string.Format("強制ローテーション発生　パネルが左に【 {0} 】移動します", ResultRot);
                }
                else
                {
                    LogStr = string.Format("強制ローテーション発生　パネルが右に【 {0} 】移動します", 7 - ResultRot);
                }
                // The full, unreduced Rot goes to InitForceRotation, and Rot is then replaced with
                // the index the manager calculates. The code that runs later therefore works with
                // that index, not with the step count.
                CUnitManager.m_Instance.InitForceRotation(Rot);
                Rot = CUnitManager.m_Instance.m_ForceRotaionFrontTopIdx;
                // The rotation, the panel scroll and the log message are stored in m_AfterFunc
                // rather than run here. The lambda captures Rot and LogStr as they stand at this
                // point.
                m_AfterFunc = () => {
                    CUnitManager.m_Instance.StartRotationUnit(Rot, true);
                    CBattle.m_Instance.GetBtlUiRotationPanelGroup().PanelScrollOrder(Rot, true, true, false);
                    CBattle.Log(LogStr, false);
                };
            }
            else if (m_SkillEffectID == "exc_2")	/// 神出:かく乱率アップ.
            {
                // The work is handed to ConditionRegistUp, which gets "exc_1" as the related
                // effect ID. Any result other than Success from the status effect it produces is
                // passed back to the caller.
                ConditionRegistUp(i_AddFunc, out NewStatusEffect, i_DelStatusEffects, "exc_1", i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_3")	/// 神出:かく乱率ダウン.
            {
                // Same pattern as the branch above, using ConditionRegistDown with "exc_1" as the
                // related effect ID.
                ConditionRegistDown(i_AddFunc, out NewStatusEffect, i_DelStatusEffects, "exc_1", i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_4")	/// 神出鬼没.
            {
                // This effect is added with CountUpTiming.None. The "exc_1" branch looks for
                // "exc_4" on each target and, when found, can end with Resist.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_5")	/// 神出鬼没:かく乱率アップ.
            {
                // The helper is ConditionAddUp here, again tied to "exc_1". The "exc_1" branch
                // reads "exc_5" values to build the acting-side modifier.
                ConditionAddUp(i_AddFunc, out NewStatusEffect, i_DelStatusEffects, "exc_1", i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_6")	/// 神出鬼没:かく乱率ダウン.
            {
                // ConditionAddDown produces the "exc_6" effect, whose value the "exc_1" branch
                // subtracts from the acting-side modifier.
                ConditionAddDown(i_AddFunc, out NewStatusEffect, i_DelStatusEffects, "exc_1", i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_7")	/// 神出鬼没.
            {
            }
            else if (m_SkillEffectID == "exc_8" || m_SkillEffectID == "exc_9")	/// 盾展開:範囲幻術拡散.
            {
                // Both IDs share one path: a status effect with CountUpTiming.None and no value
                // set here.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_10")	/// 幻術攻撃のダメージ補:行動者付与効果､
            {
                // The caller-supplied i_AddFunc is called directly with AllDamageDealt timing,
                // unlike the AddStatusEffect path. After success the stored value is the flat
                // value plus the percent, so 10 and 5 give 15.
                o_NewStatusEffect = NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
                NewStatusEffect.SetValue(m_EffectValue + m_EffectPercent);
            }
            else if (m_SkillEffectID == "exc_11")	/// 範囲幻術の前方列強化:行動者付与効果.
            {
                // Same creation and value rule as "exc_10", with AllDamageDealt timing.
                o_NewStatusEffect = NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
                NewStatusEffect.SetValue(m_EffectValue + m_EffectPercent);
            }
            else if (m_SkillEffectID == "exc_31")	/// 防御リンク解除.
            {
                // A target that holds "exc_40" resists before any roll is made, so the odds of
                // removal are never rolled for such a unit.
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                // LotDeleteBuff makes the roll for these link-removal effects, where the other
                // removal branches call LotOccur.
                if(!LotDeleteBuff(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.DeleteByCategory("rfc");	//	防御リンク解除は特殊効果でルール追加されているパッシブを解除するのではなく、先に入っているリンク効果を解除する
            }
            else if (m_SkillEffectID == "exc_32")	/// 対物強化リンク解除.
            {
                // Same order as "exc_31": check for "exc_40", then roll LotDeleteBuff, then
                // delete; only the category string differs.
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                if(!LotDeleteBuff(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.DeleteByCategory("atk_rfc");	//	対物防御リンク解除は特殊効果でルール追加されているパッシブを解除するのではなく、先に入っているリンク効果を解除する
            }
            else if (m_SkillEffectID == "exc_33")	/// 対魔強化リンク解除.
            {
                // Same order as "exc_31", removing the "def_rfc" category.
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                if(!LotDeleteBuff(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.DeleteByCategory("def_rfc");	//	対魔防御リンク解除は特殊効果でルール追加されているパッシブを解除するのではなく、先に入っているリンク効果を解除する
            }
            else if (m_SkillEffectID == "exc_34")	/// 単体幻術効果解除.
            {
                // In this branch the roll comes first, so a target that holds "exc_40" reports
                // Miss on a failed roll and Resist only when the roll passes.
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Only the order of these two checks differs from the link-removal branches; the
                // removal by the "wea" category is the same.
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.DeleteByCategory("wea");
            }
            else if (m_SkillEffectID == "exc_38")	/// 侵
            {
                // Added with CountUpTiming.None, and no value is set on the new effect.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_40")	/// 状態異常無効
            {
                // The removal branches look up this effect by ID to decide whether to return
                // Resist.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_45")	/// 戒金属の肉体:同じ父をN回以上攻撃できるがダメージ低下
            {
                // Unlike the other branches that use AddStatusEffect, this one stores
                // m_EffectValue on the new effect without adding the percent.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
                NewStatusEffect.SetValue(m_EffectValue);
            }
            else if (m_SkillEffectID == "exc_47" ||	// 機力解放.
                m_SkillEffectID == "exc_78" || m_SkillEffectID == "exc_79" ||	// 反撃特化:反撃強化:割合付与.
                m_SkillEffectID == "exc_178" || m_SkillEffectID == "exc_179" ||	// 機動特化:状態異常効果無効化:割合付与.	
                m_SkillEffectID == "exc_186" || m_SkillEffectID == "exc_187")  // 戦術特化:追撃ダメージ减少:割合付与.
            {
                // The seven IDs listed share one creation path with CountUpTiming.None and no
                // value assignment.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.None, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_60" || m_SkillEffectID == "exc_62")	// 防御特化:被弾後強化効果(物理防御):付与.
            {
                // AllDamageTaken timing. Branch "exc_181" removes "exc_60" and branch "exc_182"
                // removes "exc_62" by ID.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.AllDamageTaken, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if (m_SkillEffectID == "exc_61" || m_SkillEffectID == "exc_63")	// 攻撃特化:与ダメ後強化効果(物理防御無視):付与.
            {
                // These use AllDamageDealt timing where the "exc_60" and "exc_62" pair above uses
                // AllDamageTaken.
                o_NewStatusEffect = NewStatusEffect = AddStatusEffect(i_AddFunc, i_DelStatusEffects, i_TargetUnit, CStatusEffect.CountUpTiming.AllDamageDealt, i_Prov, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
            }
            else if(m_SkillEffectID == "exc_94")	//	全てのバフ解除.
            {
                // After a passing roll the removal is left to DeleteBuffRandom, and its return
                // value is not used.
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                i_TargetUnit.m_StatusEffectMgr.DeleteBuffRandom();
            }
            else if (m_SkillEffectID == "exc_95")	//	全ての与ダメ強化を解除
            {
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Same roll-then-remove pattern, using DeleteAtkBuffRandom.
                i_TargetUnit.m_StatusEffectMgr.DeleteAtkBuffRandom();
            }
            else if (m_SkillEffectID == "exc_96")	//	全ての與被ダメージ低下を解除
            {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Same roll-then-remove pattern, using DeleteDefBuffRandom.
                i_TargetUnit.m_StatusEffectMgr.DeleteDefBuffRandom();
            }
            else if (m_SkillEffectID == "exc_177")	// ターゲット可変
            {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // The new target ID is written to this effect instance itself, so any later read
                // of m_TargetID on it sees the system target, including the check in the "exc_1"
                // branch.
                m_TargetID = DSkillDefine.TARGET_SYSTEM;
            }
            else if (m_SkillEffectID == "exc_181")	/// 対物ダメージ増加消去.
            {
                // Resist is checked before the roll here, the same as in the link-removal
                // branches.
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect,0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Deletes by one exact effect ID, not by category.
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.Delete("exc_60");
            }
            else if(m_SkillEffectID == "exc_182")	/// 対魔ダメージ増加消去.
            {
                if(i_TargetUnit.m_StatusEffectMgr.IsExist("exc_40"))
                {
                    return AddResult.Resist;
                }
                if(!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect,0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Deletes the "exc_62" effect by its exact ID.
                i_DelStatusEffects = i_TargetUnit.m_StatusEffectMgr.Delete("exc_62");
            }
            else if (m_SkillEffectID == "exc_184")	//	スロットで引いた効果を消去
            {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // A null m_EffectString skips the deletion but still returns Success after the
                // roll has passed.
                if (m_EffectString != null)
                {
                    foreach (var i in m_EffectString)
                    {
                        // Each string is passed to DeleteMode in turn; an entry that matches
                        // nothing has no effect on the rest.
                        i_TargetUnit.m_StatusEffectMgr.DeleteMode(i);
                    }
                }
            }
            else if (m_SkillEffectID == "exc_185")  // ランダムなデバフを解除
            {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // Removal is left to DeleteDebuffRandom, and its return value is not used.
                i_TargetUnit.m_StatusEffectMgr.DeleteDebuffRandom();
            }
            else if (m_SkillEffectID == "exc_189")  // 特定(付与)効果の解除発動回数変更
            {
                if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect, 0.0f))	// 確率判定.
                {
                    return AddResult.Miss;
                }
                // All effects are changed when m_EffectString is null, has no entries, or holds
                // only empty strings. Otherwise only effects whose IDs appear in it are changed.
                bool _isAllEffect = true;
                if (m_EffectString != null && m_EffectString.Length > 0)
                {
                    // Example: {"", ""} keeps _isAllEffect true; {"exc_40", ""} makes it false, so
                    // only "exc_40" effects are changed.
                    _isAllEffect = m_EffectString.Where(x => x == "").Count() == m_EffectString.Length ? true : false;
                }
                foreach(var i in i_TargetUnit.m_StatusEffectMgr.GetList())
                {
                    if(_isAllEffect || m_EffectString.Contains(i.m_SkillEffect.m_SkillEffectID))
                    {
                        // The change is added to the current act count after both are cast to int.
                        // A count of 3 with a value of -1 gives 2, and a value of 2.7 adds only 2.
                        i.SetActNum((int)i.GetActCount() + (int)m_EffectValue);
                    }
                }
            }
            else	/// キャラ属性と予め設定が必要な効果.
            {
                // Every entry in m_CharacterTypeRelation is checked. An ID that matches no entry
                // creates nothing and still reaches the Success return below.
                foreach (var _typeSkillIDs in CSkillEffectID.m_CharacterTypeRelation)
                {
                    if(m_SkillEffectID == _typeSkillIDs.Value.m_DealtCorrectUp ||
                    m_SkillEffectID == _typeSkillIDs.Value.m_DealtCorrectDown)
                    {
                        // Dealt up and down effects count on AllDamageDealt, and their value is
                        // the flat value plus the percent.
                        o_NewStatusEffect = NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                        if(NewStatusEffect.m_AddResult != AddResult.Success)
                        {
                            return NewStatusEffect.m_AddResult;
                        }
                        NewStatusEffect.SetValue(m_EffectValue + m_EffectPercent);
                    }
                    else if(m_SkillEffectID == _typeSkillIDs.Value.m_DealtCorrectIgnore)
                    {
                    }
                    else if(m_SkillEffectID == _typeSkillIDs.Value.m_TakenCorrectUp ||
                    m_SkillEffectID == _typeSkillIDs.Value.m_TakenCorrectDown)
                    {
                        // Taken up and down effects count on AllDamageTaken and use the same flat
                        // plus percent value.
                        o_NewStatusEffect = NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
                        if(NewStatusEffect.m_AddResult != AddResult.Success)
                        {
                            return NewStatusEffect.m_AddResult;
                        }
                        NewStatusEffect.SetValue(m_EffectValue + m_EffectPercent);
                    }
                    else if(m_SkillEffectID == _typeSkillIDs.Value.m_TakenCorrectIgnore)
                    {
                    }
                }
            }
            // Branches that use the Condition helpers set only the local variable, so the caller
            // receives their status effect here.
            o_NewStatusEffect = NewStatusEffect;
            // Only passive skills record the unit in m_EffectiveTarget, and only on the Success
            // path; every early return skips this step.
            if(m_SkillParam is CPassiveSkillParam)
            {
                m_EffectiveTarget.Add(i_TargetUnit);
            }
            return AddResult.Success;
        }
       
        /// <summary>
        /// Handles "attach" effects: an empty m_AttachEffID returns None without adding anything.
        /// The IDs "attach_1" to "attach_3" add a status effect with NAtkDamageDealt timing and
        /// copy m_AttachEffID onto its m_AttachID. Any other ID returns Success with a null status
        /// effect.
        /// </summary>
        private AddResult _ApplySkillEffectGenreAttach(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
        {
            o_NewStatusEffect = null;
            if(m_AttachEffID == "")
            {
                return AddResult.None;
            }
            CStatusEffect NewStatusEffect = null;
            if(m_SkillEffectID == "attach_1" || m_SkillEffectID == "attach_2" || m_SkillEffectID == "attach_3")
            {
                o_NewStatusEffect = NewStatusEffect = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.NAtkDamageDealt, i_AddParam, i_LotOccRelationalEffect);
                if(NewStatusEffect.m_AddResult != AddResult.Success)
                {
                    return NewStatusEffect.m_AddResult;
                }
                NewStatusEffect.m_AttachID = m_AttachEffID;
            }
            o_NewStatusEffect = NewStatusEffect;
            if(m_SkillParam is CPassiveSkillParam)
            {
                m_EffectiveTarget.Add(i_TargetUnit);
            }
            return AddResult.Success;
        }
	}
}
