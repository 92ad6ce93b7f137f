/*
 * At turn end, the win-condition check picks the next state: TurnStartState if the battle
 * continues, or else a battle save followed by WaveEndState. A coroutine on CBattle then waits
 * until no tutorial hold is active and no unit is rotating before it makes the transition and
 * flushes the network log.
 */
using Galvarex.Network;
using Galvarex.Unit;
using System.Collections;
using UnityEngine;

namespace Galvarex.Battle
{
	public class TurnEndState : AbstractBattleState
    {
  		// 次の状態
  		private AbstractBattleState m_NextState;

        public override void Initialize()
        {
            // 次の状態を設定
            if (CBattle.m_Instance.m_WinCondition.CheckBattleCondition() == CWinCondition.BattleCondition.Continue)
            {
                // 次の状態をターン開始に設定
                m_NextState = new TurnStartState();
            }
            else
            {
                // ウエーブ終了の設定
                CBattleResume.SaveBattle();
                // The battle is saved before any non-continue outcome, so the wave end can resume
                // from it.
                m_NextState = new WaveEndState();
            }
            
            CBattle.m_Instance.StartCoroutine(_Update());
        }
        
        public override void Update()
        {
        }
        
        private IEnumerator _Update()
        {
            // The predicate is checked every frame; either the tutorial's turn-end stop, outside
            // free selection, or a unit still rotating keeps the turn open.
            yield return new WaitWhile(() => {
                if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopTurnEnd)
                {
                    return true;
                }
                if (CUnitManager.m_Instance.IsRotationUnit())
                {
                    return true;
                }
                return false;
            });
            
            // 状態を遷移
            CBattle.m_Instance.m_PvESequence.InitializeState(m_NextState);
            
            // ログを出力
            CNetworkLog.Flush();
        }
	}
}
