/*
 * Picks the units a skill effect will hit and stores them in m_TargetUnits. ResettingTarget looks
 * up the target-condition rows for m_TargetID and builds a candidate set for each condition. It
 * intersects those sets in order. Single-target picks are cached in m_SkillParam.m_TmpSingleTarget
 * by target kind, so later calls that share the same skill parameters reuse the same unit instead
 * of drawing again. The GetRandom* helpers each draw one living unit from a pool through the
 * battle RNG CGameManager.m_BtlRand. The SetTarget* methods set m_TargetID to an "any" kind and
 * fill m_TargetUnits directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Galvarex.Unit;
using Galvarex.MD;
using Galvarex.Game;
using GalvarexBatt = Galvarex.Battle;
namespace Galvarex.Battle.Skill {
    public partial class CSkillEffect {
        #region 動作開始前
        public void ResettingTarget() {
            // An empty ID or the system target returns at once, so m_TargetUnits keeps whatever it
            // already holds. The same is true when no condition data is found below.
            if (m_TargetID == "" || m_TargetID == DSkillDefine.TARGET_SYSTEM) return;
            var tgtCond = DSkillTgtCondition.GetData( m_TargetID );
            if ( tgtCond == null ) {
                return;
            }

            // Copies each condition row into a TargetCondition, one per row and in the same order.
            // The loop below evaluates the conditions in that order.
            var targetCond = new TargetCondition[ tgtCond.m_Cond.Length ];
            for ( int indx = 0; indx < targetCond.Length; indx += 1 ) {
                var data = new TargetCondition() {
                    m_Target = tgtCond.m_Cond[ indx ].m_sTarget,
                    m_Type = tgtCond.m_Cond[ indx ].m_sType,
                    m_DataType = tgtCond.m_Cond[ indx ].m_sDataType,
                    m_Value = tgtCond.m_Cond[ indx ].m_sValue,
                    m_Range = tgtCond.m_Cond[ indx ].m_sRange,
                };
                targetCond[ indx ] = data;
            }

            // Slot 0 holds the candidates of the condition being evaluated. Slot 1 holds the
            // running intersection. Slot 1 stays null until the first condition fills it.
            List<AbstractUnit>[] Targets = new List<AbstractUnit>[ 2 ];
            Targets[ 0 ] = new List<AbstractUnit>();

            //ターゲット条件が存在する場合
            foreach ( var cond in targetCond ) {
                // Each single-target branch clears m_TargetUnits before it picks. A later
                // non-single condition therefore copies an empty list.
                if ( cond.m_Target == DSkillDefine.TARGET_SINGLE_FRONT_ALLY ) {
                    m_TargetUnits.Clear();
                    // For an ally or hero caster, the condition is not applied to the front pool.
                    // The pick is the first front unit that is non-null and not dead or temp-dead.
                    if ( m_SkillParam.m_Unit is CAllyUnit || m_SkillParam.m_Unit is CHeroUnit ) {

                        // A cached pick for this target kind wins, so repeated calls with the same
                        // m_SkillParam keep hitting one unit. A caster that is none of the three
                        // unit types adds nothing, which makes the intersection empty.
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            var tmpTrgs = CUnitManager.m_Instance.GetTmpFrontUnit().Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                            if ( tmpTrgs.Count() > 0 ) {
                                Targets[ 0 ].Add( tmpTrgs.First() );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                    // ContainsKey was false on this path, so Add cannot meet a
                                    // duplicate key.
                                    m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                }
                            }
                        }
                    }
                    else if ( m_SkillParam.m_Unit is CEnemyUnit ) {
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            // An enemy caster narrows the front pool by the condition and then
                            // lets CTarget.GetCorrectTarget choose one unit from the narrowed
                            // list.
                            var tmpTrgs = NarrowTargets( cond, CUnitManager.m_Instance.GetTmpFrontUnit() );
                            if ( tmpTrgs.Count > 0 ) {
                                Targets[ 0 ].Add( CTarget.GetCorrectTarget( m_SkillParam.m_Unit as CEnemyUnit, tmpTrgs ) );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                }
                else if ( cond.m_Target == DSkillDefine.TARGET_SINGLE_BACK_ALLY ) {
                    m_TargetUnits.Clear();
                    if ( m_SkillParam.m_Unit is CAllyUnit || m_SkillParam.m_Unit is CHeroUnit ) {
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            var tmpTrgs = CUnitManager.m_Instance.GetTmpBackUnit().Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                            if ( tmpTrgs.Count() > 0 ) {
                                Targets[ 0 ].Add( tmpTrgs.First() );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                    else if ( m_SkillParam.m_Unit is CEnemyUnit ) {
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            // The enemy caster's back-row pick narrows by the condition, drops
                            // null and dead units, and then draws a random index.
                            var tmpTrgs = NarrowTargets( cond, CUnitManager.m_Instance.GetTmpBackUnit() ).Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            var num = (uint)tmpTrgs.Length;
                            if ( num != 0 ) {
                                // The num != 0 guard runs first, so the unsigned num - 1 cannot
                                // wrap.
                                var idx = CGameManager.m_BtlRand.Rand( num - 1 );

                                Targets[ 0 ].Add( tmpTrgs[ idx ] );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                }
                else if ( cond.m_Target == DSkillDefine.TARGET_SINGLE_PARTY_ALLY ) {
                    m_TargetUnits.Clear();
                    if ( m_SkillParam.m_Unit is CAllyUnit || m_SkillParam.m_Unit is CHeroUnit ) {
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            // Here narrowing runs before the first living ally is picked, so the
                            // pick is always a unit that meets the condition.
                            var tmpTrgs = NarrowTargets( cond, CUnitManager.m_Instance.m_AllyUnits ).Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());
                            if ( tmpTrgs.Count() > 0 ) {
                                Targets[ 0 ].Add( tmpTrgs.First() );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                    else if ( m_SkillParam.m_Unit is CEnemyUnit ) {
                        if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                            Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                        }
                        else {
                            // Same as the back-row enemy path, except the pool is every unit in
                            // m_AllyUnits.
                            var tmpTrgs = NarrowTargets( cond, CUnitManager.m_Instance.m_AllyUnits ).Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            var num = (uint)tmpTrgs.Length;
                            if ( num != 0 ) {
                                var idx = CGameManager.m_BtlRand.Rand( num - 1 );

                                Targets[ 0 ].Add( tmpTrgs[ idx ] );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                }
                else if ( cond.m_Target == DSkillDefine.TARGET_SINGLE_ENEMY || cond.m_Target == "single_enemy_wn_self" ) {
                    m_TargetUnits.Clear();
                    if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                        Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                    }
                    else {
                        // The pool is the front enemies narrowed by the condition. Dead units are
                        // filtered after narrowing, so the random draw only sees living matches.
                        var tmpTrgs = NarrowTargets( cond, CUnitManager.m_Instance.m_FrontEnemyUnits );
                        if ( tmpTrgs.Count > 0 ) {
                            var tmp = tmpTrgs.Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            var num = (uint)tmp.Length;
                            if ( num != 0 ) {
                                var idx = CGameManager.m_BtlRand.Rand( num - 1 );

                                Targets[ 0 ].Add( tmp[ idx ] );
                            }
                            // This check sits outside the num test. If every narrowed unit is
                            // dead, nothing is cached, and a later call tries again.
                            if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                     m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                }
                        }
                    }
                    //該当がなければ自身を対象にする
                    if ( cond.m_Target == "single_enemy_wn_self" && Targets[ 0 ].Count == 0 ) {
                        Targets[ 0 ].Add( m_SkillParam.m_Unit );
                    }
                }
                else if ( cond.m_Target == DSkillDefine.TARGET_SINGLE_CHARA_ENEMY ) {
                    m_TargetUnits.Clear();
                    if ( m_SkillParam.m_TmpSingleTarget.ContainsKey( cond.m_Target ) ) {
                        Targets[ 0 ].Add( m_SkillParam.m_TmpSingleTarget[ cond.m_Target ] );
                    }
                    else {
                        // The pool is all allies followed by the front enemies. Both sides are
                        // narrowed and filtered together before one random pick is drawn.
                        var tmpUnits = new List<AbstractUnit>();
                        tmpUnits.AddRange( CUnitManager.m_Instance.m_AllyUnits );
                        tmpUnits.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
                        var tmpTrgs = NarrowTargets( cond, tmpUnits );
                        if ( tmpTrgs.Count > 0 ) {
                            var tmp = tmpTrgs.Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
                            var num = (uint)tmp.Length;
                            if ( num > 0 ) {
                                var idx = CGameManager.m_BtlRand.Rand( num - 1 );

                                Targets[ 0 ].Add( tmp[ idx ] );
                                if ( Targets[ 0 ] != null && Targets[ 0 ].Count > 0 ) {
                                        m_SkillParam.m_TmpSingleTarget.Add( cond.m_Target, Targets[ 0 ][ 0 ] );
                                    }
                            }
                        }
                    }
                }
                else {
                    // A condition that is not a single-target kind reuses the current
                    // m_TargetUnits. Targets[0] then holds a copy of m_TargetUnits, so clearing
                    // Targets[0] leaves m_TargetUnits intact.
                    Targets[ 0 ] = new List<AbstractUnit>( m_TargetUnits );
                }

                // Example: the first condition gives {A, B}, which is copied into slot 1. The
                // second condition gives {B, C}, so slot 1 becomes {B}.
                var targets = new List<AbstractUnit>();
                if (Targets[1] == default(List<AbstractUnit>))
                {
                    Targets[1] = new List<AbstractUnit>();
                    // Slot 1 receives a copy of the elements rather than the slot 0 list itself.
                    // That way the Clear at the end of the loop cannot empty it.
                    Targets[ 1 ].AddRange( Targets[ 0 ] );
                }
                else {
                    foreach (var t in Targets[1]) {
                        if (Targets[0].Contains(t)) targets.Add(t);
                    }
                    Targets[1] = targets;
                    // An empty intersection stops the loop, so the remaining conditions are
                    // neither evaluated nor cached. m_TargetUnits then ends up empty.
                    if (Targets[1].Count == 0) break;
                }
                // Slot 0 is emptied so the next condition starts from no candidates. Every branch
                // adds to it; only the non-single branch replaces it.
                Targets[ 0 ].Clear();
            }

            // The intersection replaces m_TargetUnits. List.Remove drops only the first null
            // entry, if there is one.
            m_TargetUnits = Targets[ 1 ];
            m_TargetUnits.Remove( null );

        }

        /// <summary>
        /// Returns one random living ally from m_AllyUnits, or null when there is none. The result
        /// is not cached, unlike the picks in ResettingTarget.
        /// </summary>
        AbstractUnit GetRandomAlly() {
            var targets = CUnitManager.m_Instance.m_AllyUnits.Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
            var num = (uint)targets.Length;
            if ( num == 0 ) return null;

            var targetNum = CGameManager.m_BtlRand.Rand( num - 1 );

            return targets[ targetNum ];
        }

        /// <summary>
        /// The same random draw as GetRandomAlly, taken over the front-row pool from
        /// GetTmpFrontUnit.
        /// </summary>
        AbstractUnit GetRandomFrontAlly() {
            var targets = CUnitManager.m_Instance.GetTmpFrontUnit().Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
            var num = (uint)targets.Length;
            if ( num == 0 ) return null;

            var targetNum = CGameManager.m_BtlRand.Rand( num - 1 );

            return targets[ targetNum ];
        }

        /// <summary>
        /// The same random draw as GetRandomAlly, taken over the back-row pool from GetTmpBackUnit.
        /// </summary>
        AbstractUnit GetRandomBackAlly() {
            var targets = CUnitManager.m_Instance.GetTmpBackUnit().Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
            var num = (uint)targets.Length;
            if ( num == 0 ) return null;

            var targetNum = CGameManager.m_BtlRand.Rand( num - 1 );

            return targets[ targetNum ];
        }

        /// <summary>
        /// The same random draw as GetRandomAlly, taken over m_FrontEnemyUnits.
        /// </summary>
        AbstractUnit GetRandomEnemy() {
            var targets = CUnitManager.m_Instance.m_FrontEnemyUnits.Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp()).ToArray();
            var num = (uint)targets.Length;
            if ( num == 0 ) return null;

            var targetNum = CGameManager.m_BtlRand.Rand( num - 1 );

            return targets[ targetNum ];
        }

        /// <summary>
        /// Appends every front enemy to m_TargetUnits without clearing the list first. The entries
        /// are not filtered, so null or dead units stay in.
        /// </summary>
        public void SetTargetRandomEnemy() {
            m_TargetID = DSkillDefine.TARGET_ANY_ENEMY;
            m_TargetUnits.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
        }

        /// <summary>
        /// Replaces m_TargetUnits with the living units from the front allies followed by the front
        /// enemies. The filter only runs when ToList is called.
        /// </summary>
        public void SetTargetRandomAll()
        {
            var units = new List<AbstractUnit>();
            units.AddRange( CUnitManager.m_Instance.GetTmpFrontUnit() );
            units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
            var tmpTrgs = units.Where((x)=>x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp());

            m_TargetID = DSkillDefine.TARGET_ANY_CHARA_ENEMY;
            m_TargetUnits = tmpTrgs.ToList();
        }
        #endregion
    }
}
