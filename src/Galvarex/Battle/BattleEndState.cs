/*
 * Ends a battle on a win or a loss. On a win it plays the end voice, queues the clear task and
 * starts StartResult on the battle object. On a loss it either clears the continue-init flag or
 * saves a resume point, then uses the quest battle's continue setting to queue the continue task
 * or run Retire. StartResult waits for the clear and failed tasks, sends quest end unless a result
 * save file exists, sends tutorial completion, queues the result task and sets the next mode.
 * Update does nothing, so all progress comes from tasks and coroutines.
 */
using System.Collections;
using Galvarex.Unit;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Galvarex.Battle.Result;


namespace Galvarex.Battle
{
    public class BattleEndState : AbstractBattleState
    {
        CDialog m_Dialog;
        public override void Initialize()
        {
            CBattle btl = CBattle.m_Instance;
            //? クリア
            if (btl.m_WinCondition.m_NowCondition == CWinCondition.BattleCondition.Win) {
                btl.PlayBattleEndVoice();
                CScene.AddTask("BtlClearTask");
                CBattle.m_Instance.StartCoroutine(StartResult());
                return;
            }
            //? 再戦
            if (btl.m_bContinueInit) {
                btl.DelContinueInit();
            } else {
                CBattleResume.SaveBattle();
            }
            //? 敗北
            var data = DQuestBattle.GetData(btl.m_BattleID);
            // If m_sContinue matches neither constant, nothing is queued or started, and because
            // Update is empty the state stays idle.
            if (data.m_sContinue == DQuestDefine.CONTINUE_CAN) {
                //? タスク実行
                CScene.AddTask("BtlContinue");
            } else if (data.m_sContinue == DQuestDefine.CONTINUE_CAN_NOT) {
                //? 再挑戦不可
                CBattle.m_Instance.StartCoroutine(Retire());
            }
        }

        public override void Update() { }

        public static IEnumerator StartResult() {
            // Waits until neither the clear task nor the failed task is still in the scene list
            // before any server work starts.
            yield return new WaitWhile(() => CScene.IsExist("BtlClearTask") || CScene.IsExist("BtlFailedTask"));
            bool result_skip_error = false;
            var btl_instance = CBattle.m_Instance;
            //? サーバ通信
            if (!Galvarex.Battle.Result.BattleResult.IsSaveFileExist()) {
                //? クエスト終了
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // Each request is bracketed by waits on isStatusConnecting. The quest-end call
                // therefore starts only after any earlier request has finished, and its error code
                // is read only after it returns.
                CNetworkRequest.ReqApiQuestEnd();

                //? ステータスコード200以外の検知
                // チュートリアル特例
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // When the error code equals QUE_433, the wait on the error status is skipped and
                // the result task below is not queued.
                result_skip_error = (CNetworkRequest.errorCode == "QUE_433");
                if (!result_skip_error) {
                    yield return new WaitWhile(() => CNetworkRequest.isStatusError);
                }
            }
            // チュートリアル完了
            yield return CBattleTutorial.SendTutorialComplete();

            //? リザルト
            if (!CBattleTutorial.IsResultSkip(btl_instance.m_BattleID) && !result_skip_error) {
                CScene.AddTask("BtlResult");
            }
            // リザルトシーンのロードを待つ
            Scene result_scene = SceneManager.GetSceneByName("BtlResult");
            yield return new WaitWhile(() => result_scene.IsValid());
            // 次のモード設定とシーンロード
            CBattle.BtlEndNextModeSetting(true, Galvarex.Battle.Result.BattleResult.mExitStatus == Galvarex.Battle.Result.BattleResult.ExitStatus.Retry);
            CSound.StopBGM(0);
        }

        private IEnumerator Retire()
        {
            // Continue data is removed first, then the failed task plays, and the next mode is set
            // with both flags false only after that task leaves the scene list.
            CGameWork.RemoveContinueData(false);
            //バトル失敗演出
            CScene.AddTask("BtlFailedTask");
            var wait = new WaitWhile(() => CScene.IsExist("BtlFailedTask"));
            yield return wait;

            CBattle.BtlEndNextModeSetting(false, false);
        }
    }
}
