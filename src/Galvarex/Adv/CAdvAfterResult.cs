/*
 * Decides where play goes after an adventure scene that follows a battle. The static coroutine
 * first checks the current quest battle data: if it has no battles left, it waits for any pending
 * request, sends the quest-clear request, and waits for that to finish. It then reads the saved
 * battle result. If there is no save file, or the file needs no result screen after the adventure,
 * it deletes the continue data and returns to battle. Otherwise it sets up the result and switches
 * the scene mode. The component then runs the result task and returns to battle once that task is
 * gone.
 */
namespace Galvarex.Adv
{
    using Battle.Result;
    using Game;
    using Home;
    using MD;
    using Network;
    using SelbeDex;
    using System.Collections;
    using UnityEngine;
using SelbeDex.Json;

    public class CAdvAfterResult : MonoBehaviour
    {
        /// <summary>
        /// Set once the return to battle has been requested, so Update does the cleanup and scene
        /// change only once while the task stays absent.
        /// </summary>
        private bool m_bSceneEnd;

        public static IEnumerator SceneSettingCoroutine()
        {
            DQuestBattleData battleData = DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID);

            // クエストバトルが残ってなかったら勝利 api
            if (battleData != null && !battleData.IsBattleExist())
            {
                // The first wait lets any request already in flight finish before the clear
                // request is sent. The second lets the clear finish before the result file is
                // read.
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

                // クエストクリア api
                CNetworkRequest.ReqApiQuestClear();
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            }

            // リザルトファイルがなかったらバトルに戻る
            if (BattleResult.IsSaveFileExist() == false)
            {
                // バトル情報削除
                CGameWork.RemoveContinueData(false);

                // バトルに戻る
                CHome.SceneSetting(CHome.TransType.Battle);
                yield break;
            }
            else
            {
                JsonNode loadData = BattleResult.LoadFileToJsonNode();

                // リザルトあるばあいはリザルトセットする
                if (BattleResult.IsNeedResultAfterAdv(loadData))
                {
                    // セットアップ
                    BattleResult.SetPriority(0);
                    BattleResult.SetupResult(loadData);

                    // 表示するリザルト画面を変える
                    BattleResult.SetViewType(BattleResult.ResultViewType.AfterAdv);

                    // リザルト画面に入る
                    CScene.SetMode("AdvAfterResult");
                }
                else
                {
                    // リザルトファイル消す
                    BattleResult.SaveFileRemove();

                    // バトル情報削除
                    CGameWork.RemoveContinueData(false);

                    // バトルに戻る
                    CHome.SceneSetting(CHome.TransType.Battle);
                }
            }
        }

        private void Start()
        {
            // フェード解除
            CFade.FadeIn(Color.black, 0.0f);

            // タスクを追加する
            CScene.AddTask("BtlResult");
        }

        private void Update()
        {
            if (m_bSceneEnd) return;

            // The task added in Start disappears when the result screen ends. At that point the
            // result file is also removed, unlike the coroutine path where no save file existed.
            if (!CScene.IsExist("BtlResult"))
            {
                // リザルトファイル消す
                BattleResult.SaveFileRemove();

                // バトル情報削除
                CGameWork.RemoveContinueData(false);

                // バトルに戻る
                CHome.SceneSetting(CHome.TransType.Battle);

                m_bSceneEnd = true;
            }
        }
    }
}
