/*
 * Ends the player phase. It starts the sphere pool and reward effects, clears ally reservations,
 * disables skill shortcuts, and releases the rotation lock when nothing obstructs it. It then
 * hands the rest to a coroutine run on CBattle. The coroutine waits for the sphere pool effect,
 * reduces the gauge of enemies flagged to start a break and moves them into m_BreakUnits, then
 * waits for gauge and break effects to end. After that it updates passive skills, advances enemy
 * action patterns and starts a non-preemptive enemy phase.
 */
using Galvarex.Battle.UI;
using Galvarex.Unit;
using System.Collections;
using UnityEngine;

namespace Galvarex.Battle
{
	public class PlayerPhaseEndState : AbstractBattleState
    {
        private Coroutine coroutine;
        public override void Initialize()
        {
            // スフィアプールの演出開始
            CBattleUI.m_Instance.StartSpherePoolEffect();
            
            // リワードのアイコンを消す演出を開始
            CBattle.m_Instance.m_Reward.StartRewardDisappearEffect();
            
            // 味方の予約コマンドをクリアし、スキルショートカットを無効にする
            if (CUnitManager.m_Instance.m_AllyUnits != null)
            {
                for (int ii = 0; ii < CUnitManager.m_Instance.m_AllyUnits.Count; ii++)
                {
                    var unit = CUnitManager.m_Instance.m_AllyUnits[ii] as CAllyUnit;
                    if (unit != null)
                    {
                        unit.m_ReserveCmds.Clear();
                        unit.m_RotationPanel.GetComponent<CBtlUiRotationPanel>().DisableSkillShortcut();
                    }
                }
            }
            
            // ロック阻害数が無ければローテーションのロックを解除
            if (CBattle.m_Instance.m_RotationLockObstructCount == 0)
            {
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DelRotationLock();
            }
            
            // Update is empty, so every later step of the phase end happens inside this coroutine.
            CBattle.m_Instance.StartCoroutine(_Update());
        }
        
        public override void Update()
        {
        }
        
        private IEnumerator _Update()
        {
            // The break checks wait until the sphere pool effect reports that it has ended.
            yield return new WaitWhile(() => { return (CBattleUI.m_Instance.IsSpherePoolEnd() == false); });
            
            // ブレイク開始の敵はブレイクゲージを減らしてブレイク対象に加える
            foreach(var unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
            {
                var param = unit.m_Param as CEnemyParam;
                if (param != null)
                {
                    if(param.IsDead() == false)
                    {
                        // The start flag is cleared after the gauge drops, so each break begins
                        // only once.
                        if(param.m_bStartBreak)
                        {
                            param.DecBreakGauge();
                            param.m_bStartBreak = false;
                            CUnitManager.m_Instance.m_BreakUnits.Add(unit);
                        }
                    }
                }
            }
            
            if (CUnitManager.m_Instance.m_BreakUnits.Count > 0)
            {
                CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
                
                // The predicate runs every frame. Enemies before the first one still animating get
                // their break effect hidden, and this repeats until no gauge or break effect is
                // moving.
                yield return new WaitWhile(() =>
                {
                    // ブレイク演出の終了待ち
                    foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
                    {
                        // The UI index is the enemy's position in the front list, so the list and
                        // the enemy UI slots must line up.
                        int indexOf = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit);
                        var ui = CBtlUiSpine.m_Instance.GetEnemyUI(indexOf);
                        
                        // ゲージの演出が未完了、ブレイク演出未完了であれば待機
                        if (ui.m_HpValueMove.IsMove() || ui.IsPlayBreakEffect())
                        {
                            return true;
                        }
                        
                        ui.HiddenBreakEffect();
                    }
                    return false;
                });
                CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
                CPassiveSkill.Update();
                foreach(var unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
                {
                    var param = unit.m_Param as CEnemyParam;
                    // Once breaks are resolved, each enemy's pattern may move on; enemies with no
                    // pattern are skipped by the null-conditional call.
                    param.m_ActionPattern?.TryNextActionPattern(null);
                }
                // The break list is cleared so that the next phase starts empty.
                CUnitManager.m_Instance.m_BreakUnits.Clear();
            }
            else if (CBtlUiSpine.m_Instance.IsShowEnemyInfoParent())
            {
                CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
            }
            
            // 敵フェーズ開始に移行させる
            EnemyPhaseStartState.StartState(false);
        }
	}
}
