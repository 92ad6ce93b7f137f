/*
 * Works out which units a skill effect acts on. SetTarget looks up the condition rows for
 * m_TargetID. For each row it gathers candidates from the unit manager's front, back, party and
 * enemy lists according to the row's target keyword, and filters them through NarrowTargets, which
 * tests each unit with IsTrigger. Each row's set is intersected with the running result of earlier
 * rows, and an empty intersection stops the scan. Most single and any picks are stored in
 * m_SkillParam.m_TmpSingleTarget under their keyword, so later calls that share those skill
 * parameters get the same unit instead of drawing again.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using System.Collections.Generic;
using System.Linq;

namespace Galvarex.Battle.Skill
{
    public partial class CSkillEffect
    {
        #region 対象補正処理
        /// <summary>
        /// Rebuilds m_TargetUnits from scratch on every call. The m_TmpSingleTarget cache on
        /// m_SkillParam is read and extended here but never cleared, so it decides what repeated
        /// calls see.
        /// </summary>
        public void SetTarget()
        {
            m_TargetUnits.Clear();

            // An empty ID or the system keyword means the effect has no unit targets, and the list
            // cleared above stays empty.
            if ((m_TargetID == "") || (m_TargetID == DSkillDefine.TARGET_SYSTEM))
            {
                return;
            }

            var data = DSkillTgtCondition.GetData(m_TargetID);
            // An ID with no condition data also yields no targets rather than an error.
            if (data == null)
            {
                return;
            }

            // Copies each data row into a TargetCondition so it can be handed to NarrowTargets. A
            // record with zero rows gives an empty array, the loop never runs and the result is an
            // empty list.
            var conds = new TargetCondition[data.m_Cond.Length];
            for (var i = 0; i < conds.Length; i++)
            {
                var cond = new TargetCondition()
                {
                    m_Target    = data.m_Cond[i].m_sTarget,
                    m_Type      = data.m_Cond[i].m_sType,
                    m_DataType  = data.m_Cond[i].m_sDataType,
                    m_Value     = data.m_Cond[i].m_sValue,
                    m_Range     = data.m_Cond[i].m_sRange,
                };
                conds[i] = cond;
            }

            // Slot 0 holds the candidates of the row being processed and is emptied after each
            // row. Slot 1 holds the intersection of all rows merged so far and stays null until
            // the first recognised row reaches the merge below.
            List<AbstractUnit>[] tmpTargetUnits = new List<AbstractUnit>[2];//条件指定できるように配列化　
            tmpTargetUnits[0] = new List<AbstractUnit>();//初期は0番しか使われない　
            // Rows are processed in data order, and each recognised row can only keep or shrink
            // the result. Because of this order, a row after an empty intersection is never
            // evaluated, and its draw and cache entry never happen.
            foreach (var cond in conds)
            {
                if (cond.m_Target == DSkillDefine.TARGET_SELF)
                {
                    // The user counts only when it is an ally or enemy unit. Any other user makes
                    // this row contribute nothing, which empties the intersection.
                    if ((m_SkillParam.m_Unit is CAllyUnit) || (m_SkillParam.m_Unit is CEnemyUnit))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_Unit);
                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_SINGLE_FRONT_ALLY)
                {
                    // Only an enemy user that is not also an ally draws here; for any other user
                    // the row adds nothing. A cached unit for this keyword is reused as is,
                    // without narrowing it again.
                    if (!(m_SkillParam.m_Unit is CAllyUnit) && (m_SkillParam.m_Unit is CEnemyUnit))
                    {
                        if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                        {
                            tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                        }
                        else
                        {
                            // Narrows the temporary front units first and lets
                            // CTarget.GetCorrectTarget choose one of the survivors, so the row's
                            // type is applied before the choice.
                            var target = NarrowTargets(cond, (CUnitManager.m_Instance.GetTmpFrontUnit()));
                            if (target.Count > 0)
                            {
                                tmpTargetUnits[0].Add(CTarget.GetCorrectTarget(m_SkillParam.m_Unit as CEnemyUnit, target));
                                if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))//チェック済み　
                                {
                                    // Cached under the row's keyword only when the pick produced a
                                    // unit, so an empty draw is tried again on the next call.
                                    m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                                }
                            }
                        }
                    }
                }
                else if ((cond.m_Target == DSkillDefine.TARGET_ALL_FRONT_ALLY) || (cond.m_Target == DSkillDefine.TARGET_FORCIBLY_ROTATION_ALL_FRONT))
                {
                    // Both keywords take every temporary front unit, dead or alive and null slots
                    // included. Only the row's type, if it has one, filters them.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ANY_FRONT_ALLY)
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        // Drops null slots and units that are dead or marked dead-tmp before
                        // narrowing.
                        var targets = CUnitManager.m_Instance
                            .GetTmpFrontUnit()
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        tmpTargetUnits[0].AddRange(targets.ToArray());

                        // On a fresh draw every surviving candidate goes into this row's set, but
                        // only the first one is cached. A later call that finds the cache filled
                        // gets just that one unit.
                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_SINGLE_BACK_ALLY)
                {
                    if (!(m_SkillParam.m_Unit is CAllyUnit) && (m_SkillParam.m_Unit is CEnemyUnit))
                    {
                        if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                        {
                            tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                        }
                        else
                        {
                            // Narrows the back units before dropping null and dead ones, then
                            // draws one survivor at random.
                            var targets = NarrowTargets(cond, (CUnitManager.m_Instance.GetTmpBackUnit()))
                                .Where(x => (x != null))
                                .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            // The count is checked before subtracting because it is unsigned: with
                            // no survivors, 0 - 1 would wrap to 4294967295.
                            var count = (uint)targets.Length;
                            if (count != 0)
                            {
                                // Passes the highest valid index: with 3 survivors the argument is
                                // 2, and the result indexes targets directly.
                                var randIndex = CGameManager.m_BtlRand.Rand(count - 1);
                                tmpTargetUnits[0].Add(targets[randIndex]);
                                if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                                {
                                    m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                                }
                            }
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ALL_BACK_ALLY)
                {
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.GetTmpBackUnit());
                    // Back units are taken unfiltered, with dead units and null slots left to the
                    // row's type as in the front-row case.
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ANY_BACK_ALLY)
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        var targets = CUnitManager.m_Instance
                            .GetTmpBackUnit()
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        tmpTargetUnits[0].AddRange(targets.ToArray());

                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_SINGLE_PARTY_ALLY)
                {
                    // Draws like the back-row branch, but over the whole ally party, and only for
                    // an enemy user that is neither an ally nor a hero unit.
                    if (!(m_SkillParam.m_Unit is CAllyUnit) && !(m_SkillParam.m_Unit is CHeroUnit) && (m_SkillParam.m_Unit is CEnemyUnit))
                    {
                        if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                        {
                            tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                        }
                        else
                        {
                            var targets = NarrowTargets(cond, (CUnitManager.m_Instance.m_AllyUnits))
                                .Where(x => (x != null))
                                .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            var count = (uint)targets.Length;
                            if (count != 0)
                            {
                                var randIndex = CGameManager.m_BtlRand.Rand(count - 1);
                                tmpTargetUnits[0].Add(targets[randIndex]);
                                if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                                {
                                    m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                                }
                            }
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ALL_PARTY_ALLY)
                {
                    // The whole ally party is taken without a life check, unlike the any and
                    // single party keywords.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ANY_PARTY_ALLY)
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        var targets = CUnitManager.m_Instance
                            .m_AllyUnits
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        tmpTargetUnits[0].AddRange(targets.ToArray());

                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_SELF_FRONT_CHARA)
                {
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    // List.Remove drops only the first occurrence of the user. If the user is not
                    // among the front units, nothing changes.
                    tmpTargetUnits[0].Remove(m_SkillParam.m_Unit);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_SELF_PARTY_CHARA)
                {
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    tmpTargetUnits[0].Remove(m_SkillParam.m_Unit);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_SELF_ALL_CHARA_ENEMY)
                {
                    // Builds a fresh list of front allies and front enemies, keeps the living ones
                    // and excludes the user by reference.
                    List<AbstractUnit> list = new List<AbstractUnit>();
                    list.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    list.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);

                    var targets = list
                          .Where(x => (x != null))
                          .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp())
                          .Where(x => x != m_SkillParam.m_Unit);
                    tmpTargetUnits[0].AddRange(targets.ToArray());
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if ((cond.m_Target == DSkillDefine.TARGET_SINGLE_ENEMY)
                    || (cond.m_Target == "single_enemy_wn_self"))// 見た目だけ味方のとき　敵単体 の表示
                {
                    // An ally user gets a forced pick: a random living front enemy with the
                    // most-fixed-target status, otherwise one with the fixed-target status,
                    // otherwise CTarget.m_MarkingUnit. This path neither reads nor writes the
                    // cache.
                    if (m_SkillParam.m_Unit is CAllyUnit)
                    {
                        var targets = CUnitManager.m_Instance.m_FrontEnemyUnits
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();

                        AbstractUnit target = null;

                        // Example: if enemies A and B are alive and only B has most-fixed-target,
                        // B is picked regardless of any fixed-target status on A.
                        var mostFixedTargets = targets.Where(x => x.m_StatusEffectMgr.IsExistMostFixedTarget()).ToArray();
                        if (mostFixedTargets.Length > 0)
                        {
                            var randIndex = CGameManager.m_BtlRand.Rand((uint)(mostFixedTargets.Length - 1));
                            target = mostFixedTargets[randIndex];
                        }
                        else
                        {
                            var fixedTargets = targets.Where(x => x.m_StatusEffectMgr.IsExistFixedTarget()).ToArray();
                            if (fixedTargets.Length > 0)
                            {
                                var randIndex = CGameManager.m_BtlRand.Rand((uint)(fixedTargets.Length - 1));
                                target = fixedTargets[randIndex];
                            }
                        }

                        if (target == null)
                        {
                            target = CTarget.m_MarkingUnit;
                        }

                        tmpTargetUnits[0].Add(target);
                        // The forced pick is still run through the row's type, so a unit that
                        // fails it leaves this row empty.
                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                    }
                    else if (m_SkillParam.m_Unit is CEnemyUnit)
                    {
                        if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                        {
                            tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                        }
                        else
                        {
                            // Narrows the front enemy list first, then keeps the living units and
                            // draws one at random. The pick is cached under the row's own keyword,
                            // so the wn_self variant and the plain keyword keep separate picks.
                            var targetTmp = NarrowTargets(cond, CUnitManager.m_Instance.m_FrontEnemyUnits);
                            if (targetTmp.Count > 0)
                            {
                                var targets = targetTmp
                                    .Where(x => (x != null))
                                    .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp())
                                    .ToArray();
                                var count = (uint)targets.Length;
                                if (count != 0)
                                {
                                    var randIndex = CGameManager.m_BtlRand.Rand(count - 1);
                                    tmpTargetUnits[0].Add(targets[randIndex]);
                                }

                                if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                                {
                                    m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                                }
                            }
                        }
                    }

                    // 見た目だけ味方のとき(自分)の表示
                    if ((cond.m_Target == "single_enemy_wn_self")
                        && (tmpTargetUnits[0].Count == 0))
                    {
                        // For the wn_self variant, an empty result falls back to the user itself,
                        // neither narrowed nor cached. This also covers a user that is neither an
                        // ally nor an enemy unit, for which neither branch above ran.
                        tmpTargetUnits[0].Add(m_SkillParam.m_Unit);
                    }
                }
                else if ((cond.m_Target == DSkillDefine.TARGET_ALL_ENEMY)
                    || (cond.m_Target == "all_enemy_wn_self"))//見た目だけ味方のとき　敵単体 の表示
                {
                    // Front enemies are taken unfiltered and narrowed by the row's type only.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);

                    // 見た目だけ味方のとき(自分)の表示
                    if ((cond.m_Target == "all_enemy_wn_self")
                        && (tmpTargetUnits[0].Count == 0))
                    {
                        // The same self fallback as the single wn_self variant applies when no
                        // enemy survives the narrowing.
                        tmpTargetUnits[0].Add(m_SkillParam.m_Unit);
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_TARGET_ENEMY)
                {
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    // Removes the marked unit once, so the row covers every other front enemy.
                    tmpTargetUnits[0].Remove(CTarget.m_MarkingUnit);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ANY_ENEMY)
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        // Living front enemies are narrowed, and on a fresh draw the first
                        // survivor in list order is cached, not a random one.
                        var targets = CUnitManager.m_Instance.m_FrontEnemyUnits
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        tmpTargetUnits[0].AddRange(targets.ToArray());

                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_SINGLE_CHARA_ENEMY)
                {
                    // Only an enemy user that is neither an ally nor a hero draws here. The pool
                    // is the ally party plus the front enemies, narrowed first and then cut to
                    // living units before one is drawn at random.
                    if (!(m_SkillParam.m_Unit is CAllyUnit) && !(m_SkillParam.m_Unit is CHeroUnit) && (m_SkillParam.m_Unit is CEnemyUnit))
                    {
                        if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                        {
                            tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                        }
                        else
                        {
                            List<AbstractUnit> list = new List<AbstractUnit>();
                            list.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                            list.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                            var targetTmp = NarrowTargets(cond, (list));
                            if (targetTmp.Count > 0)
                            {
                                var targets = targetTmp
                                    .Where(x => (x != null))
                                    .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp())
                                    .ToArray();
                                var count = (uint)targets.Length;
                                if (count > 0)
                                {
                                    var randIndex = CGameManager.m_BtlRand.Rand(count - 1);
                                    tmpTargetUnits[0].Add(targets[randIndex]);
                                    if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                                    {
                                        m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ALL_CHARA_ENEMY)
                {
                    // Allies are listed before enemies. Nothing is filtered except by the row's
                    // type.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_AllyUnits);
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_ANY_CHARA_ENEMY)
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        // Front enemies are listed before allies, so on a fresh draw the cached
                        // unit is the first surviving front enemy, or the first surviving ally
                        // when no enemy passes.
                        List<AbstractUnit> list = new List<AbstractUnit>();
                        list.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                        list.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                        var targets = list
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        tmpTargetUnits[0].AddRange(targets.ToArray());

                        tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_FRONT_CHARA_ENEMY)
                {
                    // Temporary front units plus front enemies are taken unfiltered, and only the
                    // row's type narrows them.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == DSkillDefine.TARGET_OT_BACK_CHARA_ENEMY)
                {
                    // Same as the front variant, but with the temporary back units in place of the
                    // front ones.
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.GetTmpBackUnit());
                    tmpTargetUnits[0].AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    tmpTargetUnits[0] = NarrowTargets(cond, tmpTargetUnits[0]);
                }
                else if (cond.m_Target == "field")
                {

                }
                else if (cond.m_Target == "all_front_alive")
                {
                    // The alive keywords skip NarrowTargets entirely, so the row's type, value and
                    // range have no effect on them.
                    var targets = CUnitManager.m_Instance
                        .GetTmpFrontUnit()
                        .Where(x => (x != null))
                        .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                    tmpTargetUnits[0].AddRange(targets);
                }
                else if (cond.m_Target == "any_front_alive")
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        var targets = CUnitManager.m_Instance
                            .GetTmpFrontUnit()
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        // Caches the first living front unit in list order rather than a random
                        // one. A fresh call returns every living front unit, while a cached call
                        // returns only that first one.
                        tmpTargetUnits[0].AddRange(targets);

                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else if (cond.m_Target == "all_enemy_alive")
                {
                    var targets = CUnitManager.m_Instance.m_FrontEnemyUnits
                       .Where(x => (x != null))
                       .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                    // Living front enemies only, with no narrowing by the row's type.
                    tmpTargetUnits[0].AddRange(targets);
                }
                else if (cond.m_Target == "any_enemy_alive")
                {
                    if (m_SkillParam.m_TmpSingleTarget.ContainsKey(cond.m_Target))
                    {
                        tmpTargetUnits[0].Add(m_SkillParam.m_TmpSingleTarget[cond.m_Target]);
                    }
                    else
                    {
                        var targets = CUnitManager.m_Instance.m_FrontEnemyUnits
                            .Where(x => (x != null))
                            .Where(x => !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                        // Like any_front_alive: every living front enemy on a fresh call, and only
                        // the cached first one afterwards.
                        tmpTargetUnits[0].AddRange(targets);

                        if ((tmpTargetUnits[0] != null) && (tmpTargetUnits[0].Count > 0))
                        {
                            m_SkillParam.m_TmpSingleTarget.Add(cond.m_Target, tmpTargetUnits[0][0]);
                        }
                    }
                }
                else
                {
                    // An unrecognised keyword skips the merge below entirely, so it neither adds
                    // nor removes targets.
                    continue;
                }

                //条件追加で対象が増えるなら今まで同様に加算。
                //スキル使用者や補正条件を絞り込むためのスキルによって、対象が減少するなら対象不正と考え、
                //独自条件から対象の数が減少した場合は配列の１番目の条件としてリセットして終了する。
                //0は 通常skill 対象補正 再度絞り込みの前段。
                List<AbstractUnit> intersectTargetUnits = new List<AbstractUnit>();

                // The first recognised row seeds the result. A recognised row that adds nothing,
                // such as field, seeds an empty set and so makes the final result empty.
                if (tmpTargetUnits[1] == null)//即最初
                {
                    tmpTargetUnits[1] = new List<AbstractUnit>();
                    // AddRange copies the units into a separate list, so clearing slot 0 below
                    // leaves this set intact.
                    tmpTargetUnits[1].AddRange(tmpTargetUnits[0]);
                }
                else//2回目以降
                {
                    // Keeps the order of the earlier set: earlier {A, B, C} and this row {C, A}
                    // leave {A, C}.
                    foreach (AbstractUnit u in tmpTargetUnits[1])//あたらしく生成された条件の0番からすでに出来ている配列に乗っているかチェック
                    {
                        if (tmpTargetUnits[0].Contains(u))//すでに出来ている配列に乗ってれば
                        {
                            intersectTargetUnits.Add(u);//補正配列に追加
                        }
                    }

                    tmpTargetUnits[1] = intersectTargetUnits;
                    // An empty intersection ends the loop at once, and m_TargetUnits becomes that
                    // empty list.
                    if (tmpTargetUnits[1].Count == 0)//まったく無かったら絞り込み失敗
                    {
                        break;
                    }
                }

                // Empties slot 0 so the next row starts from no candidates. The cases above add to
                // it rather than replacing it.
                tmpTargetUnits[0].Clear();//０を毎回リセット
            }//条件文数分ループ


            //最終的な乗るかチェック済みの絞り込み配列を正規に登録。
            m_TargetUnits = tmpTargetUnits[1] ?? new List<AbstractUnit>();
            // Falls back to an empty list when no row was recognised. Remove(null) takes out only
            // the first null entry, which can come from rows that pass slots unfiltered, such as
            // all_ keywords with no type.
            m_TargetUnits.Remove(null);

        }
                
        /// <summary>
        /// 対象条件で絞り込み
        /// A row whose type is empty keeps every candidate; otherwise a unit stays when it meets the
        /// row's type, value and range the way a trigger row of the same type is judged.
        /// </summary>
        private List<AbstractUnit> NarrowTargets(TargetCondition i_Cond, IEnumerable<AbstractUnit> i_Units)
        {
            // An empty or none type returns an unfiltered copy of the input, null slots and dead
            // units included. Every path returns a new list, so callers can assign, extend or
            // clear it without touching the unit manager's lists.
            if (string.IsNullOrEmpty(i_Cond.m_Type) || i_Cond.m_Type == "none")
            {
                return i_Units.ToList();
            }
            // Copies the row's five fields into a trigger record so IsTrigger can judge each unit
            // against it.
            var trigger = new TargetTriggerEffectConditionTrigger()
            {
                m_Target    = i_Cond.m_Target,
                m_Type      = i_Cond.m_Type,
                m_DataType  = i_Cond.m_DataType,
                m_Value     = i_Cond.m_Value,
                m_Range     = i_Cond.m_Range,
            };
            // Null units are skipped before IsTrigger sees them, and the input order is kept,
            // which the element-0 cache reads in SetTarget depend on.
            return i_Units.Where(x => x != null && IsTrigger(trigger, x, null)).ToList();
        }

        #endregion
    }
}
