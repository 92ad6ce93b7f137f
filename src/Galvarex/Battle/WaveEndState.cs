/*
 * Decides what follows a finished wave. A win with m_WaveNow below m_WaveMax runs _UpdateNextWave.
 * A win on the last wave, or a loss, moves to BattleEndState; any other condition leaves the state
 * unchanged. _UpdateNextWave frees unused assets, shows the wave title and loads the next wave's
 * enemies. It then waits for the title animation, removes the title and enters WaveStartState.
 */
using System.Collections;
using UnityEngine;
using Galvarex.Battle.UI;
using Galvarex.Unit;

// ウェーブの終了
namespace Galvarex.Battle
{
    public class WaveEndState : AbstractBattleState
    {
        
        public override void Initialize()
        {
            if(CBattle.m_Instance.m_WinCondition.m_NowCondition == CWinCondition.BattleCondition.Win){
                // ウェーブの継続の有無
                if (CBattle.m_Instance.m_WaveNow < CBattle.m_Instance.m_WaveMax){
                    CBattle.m_Instance.StartCoroutine(_UpdateNextWave());
                }else{
                    CBattle.m_Instance.m_PvESequence.InitializeState(new BattleEndState());
                }
            }else if(CBattle.m_Instance.m_WinCondition.m_NowCondition  == CWinCondition.BattleCondition.Lose){
                CBattle.m_Instance.m_PvESequence.InitializeState(new BattleEndState());
            }
        }

        public override void Update()
        {
            // 何もしない

        }

        private IEnumerator _UpdateNextWave()
        {
        	yield return Resources.UnloadUnusedAssets();

        	CBattleUI.m_Instance.CreateWaveTitle();

            // 敵ユニットの初期化
            yield return CUnitManager.m_Instance.InitNextWaveEnemy();

            // The title object must still exist here; it is removed only after its animation
            // stops.
            yield return new WaitWhile(()=>{
                return CBattleUI.m_Instance.m_WaveTitleObj.GetComponent<CBtlUiWaveTitle>().IsPlayingAnime();
            });

        	CBattleUI.m_Instance.RemoveWaveTitle();

            CBattle.m_Instance.m_PvESequence.InitializeState(new WaveStartState());
        }
    }
}
