/*
 * Closes an enemy phase. It starts the reward disappear effect and runs a coroutine on the battle
 * object, leaving Update empty. A preemptive phase only runs break handling and then moves to
 * PlayerPhaseStartState. A normal phase first brings in reinforcements, refreshes all enemy info
 * and runs break handling, then moves to BackUnitState. BreakDirection lowers the break gauge of
 * living enemies flagged m_bStartBreak, waits for their UI effects, then refreshes passives and
 * lets action patterns advance.
 */
using System.Collections;
using Galvarex.Unit;
using Galvarex.Battle.UI;

namespace Galvarex.Battle
{
    public class EnemyPhaseEndState : AbstractBattleState
    {
        public bool m_bPreemptive { get; set; } //先制

        /// <summary>
        /// 状態開始
        /// </summary>
        public static void StartState(bool i_bPreemptive)
        {
            var me = new EnemyPhaseEndState();
            me.m_bPreemptive = i_bPreemptive;
            CBattle.m_Instance.m_PvESequence.InitializeState(me);
        }

        //? 初期化
        public override void Initialize()
        {
            CBattle.m_Instance.m_Reward.StartRewardDisappearEffect();
            CBattle.m_Instance.StartCoroutine(_Update());
        }

        //? 更新
        public override void Update()
        {

        }

        /// <summary>
        /// 更新コルーチン
        /// </summary>
        private IEnumerator _Update()
        {
            if (m_bPreemptive) {
                yield return BreakDirection();
                CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseStartState());
            } else {
                //演出作成（増援）
                yield return CUnitManager.m_Instance.ReinforceUnit(CBattle.m_Instance.m_WaveNow, CUnitManager.ReinforceDirection.Slide);
                //増援処理によりユニットが増える可能性があるのでタートル演出等をここで呼ぶ
                CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
                yield return BreakDirection();
               	//バトル終了判定
                CBattle.m_Instance.m_PvESequence.InitializeState(new BackUnitState());
            }
        }

        private IEnumerator BreakDirection()
        {
            //撃破演出
            foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                var param = unit.m_Param as CEnemyParam;
                // The flag is cleared once it has been acted on, so each flagged break lowers the
                // gauge once.
                if (param != null && !param.IsDead() && param.m_bStartBreak) {
                    param.DecBreakGauge();
                    param.m_bStartBreak = false;
                    CUnitManager.m_Instance.m_BreakUnits.Add(unit);
                }
            }
            if (CUnitManager.m_Instance.m_BreakUnits.Count > 0) {
                // The wait continues while any enemy UI is still animating its HP bar or break
                // effect. On each pass, the UIs checked before the first busy one have their break
                // effect hidden.
                var wait = new UnityEngine.WaitWhile(() => {
                    foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                        // The UI is looked up by the unit's index in m_FrontEnemyUnits.
                        int x = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit);
                        CBtlUiEnemyUI spine = CBtlUiSpine.m_Instance.GetEnemyUI(x);
                        if (spine.m_HpValueMove.IsMove() || spine.IsPlayBreakEffect()) return true;
                        else spine.HiddenBreakEffect();
                    }
                    return false;
                });
                yield return wait;
                // Passives refresh and action patterns try their next pattern only when at least
                // one break was recorded.
                CPassiveSkill.Update();

                foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                    var param = unit.m_Param as CEnemyParam;
                    param.m_ActionPattern?.TryNextActionPattern();
                }

                // m_BreakUnits is emptied so the next phase starts with no recorded breaks.
                CUnitManager.m_Instance.m_BreakUnits.Clear();
            }
        }
    }
}
