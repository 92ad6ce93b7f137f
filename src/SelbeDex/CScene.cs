/*
 * Tracks additively loaded Unity scenes in one static list and unloads them through coroutines
 * started on a manager MonoBehaviour. Initialize must run first to store the two mode-change
 * callbacks and hook sceneUnloaded. SetManager must follow to record the first entry and the
 * MonoBehaviour that every StartCoroutine call uses. SetMode tears down the current mode scene and
 * the task scenes listed after it, waits for the load-before callback, then loads the next mode;
 * AddTask, AddManual and the Del methods add or drop single entries. Each removal batch shares one
 * index in m_DeleteWork, which OnSceneUnloaded uses to act once per batch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelbeDex {
    /// <summary>
    /// シーン管理
    /// </summary>
    public class CScene {

        /// <summary>
        /// 追加データ
        /// </summary>
        static private List<CSceneData> m_DataList = new List<CSceneData>();

        /// <summary>
        /// 削除処理のリスト
        /// </summary>
        static private List<CDeleteWork> m_DeleteWork = new List<CDeleteWork>();

        /// <summary>
        /// 削除処理インデックスのカウンター
        /// </summary>
        static private long m_DeleteIndexCounter = 0;

        /// <summary>
        /// モード切り替え中
        /// </summary>
        static private bool m_ModeChangePlaying = false;
        /// <summary>
        /// SetMode sets this true before tearing down and ModeChangeCoroutine sets it false right
        /// after the next mode's load is requested; the public setter lets outside code overwrite
        /// it at any time.
        /// </summary>
        static public bool IsModeChangePlaying { get { return m_ModeChangePlaying; } set { m_ModeChangePlaying = value; } }

        /// <summary>
        /// モード切り替え中のタスク追加NG
        /// </summary>
        static private bool m_ModeChangeAddTaskNg = false;

        /// <summary>
        /// SetMode depends on this call, because ModeChangeCoroutine invokes the load-before
        /// callback directly and yields on what it returns.
        /// </summary>
        static public void Initialize(ModeChangeUnloadedCallBack i_ModeChangeUnloadCallBack, ModeChangeLoadBeforeCallBack_Coroutine i_ModeChangeLoadBeforeCallBack_Coroutine) {
            m_ModeChangeUnloadedCallBack = i_ModeChangeUnloadCallBack;
            m_ModeChangeLoadBeforeCallBack_Coroutine = i_ModeChangeLoadBeforeCallBack_Coroutine;
            //Sceneが破棄された
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        /// <summary>
        /// マネージャーシーン設定
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void SetManager(string i_Name, MonoBehaviour i_MgrMonoBehaviour) {

            //まだリストが作成されていない
            if (m_DataList.Count == 0) {

                // This runs only while the list is empty, so the manager is always entry 0 and
                // later SetManager calls are ignored, together with the MonoBehaviour they pass.
                CSceneData lData = new CSceneData();
                lData.m_Name = i_Name;
                lData.m_Type = Type.Manager;
                lData.m_DelCallBack = null;
                m_DataList.Add(lData);
                m_MonoBehaviour = i_MgrMonoBehaviour;
            }
        }

        /// <summary>
        /// モードシーン設定
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void SetMode(string i_Name, DeleteCallBack i_DelCallBack = null, bool i_bAsync = false) {

            //モードチェンジを実行中にする
            m_ModeChangePlaying = true;

            //モード・タスクを全て取り除く
            bool flg = false;
            // The scan works in list order. Before the first Mode entry, only that Mode entry is
            // taken; once flg is set, every later Task entry is taken too, while Manager, Manual,
            // later Mode entries and tasks listed before the mode stay. Example: [Manager, ModeA,
            // TaskX, ManualY, TaskZ] gives data [ModeA, TaskX, TaskZ] and leaves [Manager,
            // ManualY].
            int len = m_DataList.Count;
            List<CDeleteWork> data = new List<CDeleteWork>();
            for (int i = 0; i < len; i++) {
                if (flg) {

                    if (m_DataList[i].m_Type == Type.Task) {
                        data.Add(CDeleteWork.Create(m_DeleteIndexCounter, m_DataList[i], DelType.Mode));
                        // RemoveAt shifts later entries down by one, so len-- and i-- make the
                        // next pass read the entry that moved into slot i.
                        m_DataList.RemoveAt(i);
                        len--;
                        i--;
                    }
                }
                else {
                    if (m_DataList[i].m_Type == Type.Mode) {
                        data.Add(CDeleteWork.Create(m_DeleteIndexCounter, m_DataList[i], DelType.Mode));
                        m_DataList.RemoveAt(i);
                        len--;
                        i--;
                        flg = true;
                    }
                }
            }
            // Every entry of this batch carries the same counter value; the increment after this
            // gives the next batch a fresh index, which OnSceneUnloaded needs to tell batches
            // apart.
            m_DeleteWork.AddRange(data);
            m_DeleteIndexCounter++;

            //次のシーンをLoad
            m_MonoBehaviour.StartCoroutine(ModeChangeCoroutine(i_Name, data, i_DelCallBack, i_bAsync));
        }

        /// <summary>
        /// タスクシーン設定
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void AddTask(string i_Name, DeleteCallBack i_DelCallBack = null, bool i_bAsync = false) {

            //モード切替中はタスク追加しない
            if(m_ModeChangeAddTaskNg) { return; }

            // A task requested while a mode change is tearing down is dropped silently, with no
            // load and no list entry.
            Add(i_Name, Type.Task, i_DelCallBack, i_bAsync);
        }

        /// <summary>
        /// 手動によって破棄するシーン設定
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void AddManual(string i_Name, DeleteCallBack i_DelCallBack = null, bool i_bAsync = false) {
            Add(i_Name, Type.Manual, i_DelCallBack, i_bAsync);
        }

        /// <summary>
        /// Add処理を分けました
        /// </summary>
        /// <param name="i_Name"></param>
        /// <param name="i_Type"></param>
        /// <param name="i_DelCallBack"></param>
        /// <param name="i_bAsync"></param>
        static private void Add(string i_Name, Type i_Type, DeleteCallBack i_DelCallBack, bool i_bAsync) {

            // ao stays null for synchronous loads, so IsAysncLoading only ever reports scenes
            // loaded with i_bAsync.
            AsyncOperation ao = null;

            if (!i_bAsync) {
                SceneManager.LoadScene(i_Name, LoadSceneMode.Additive);
            }
            else {
                ao = SceneManager.LoadSceneAsync(i_Name, LoadSceneMode.Additive);
            }

            // データを追加
            CSceneData lData = new CSceneData();
            lData.m_Name = i_Name;
            lData.m_Type = i_Type;
            lData.m_DelCallBack = i_DelCallBack;
            lData.m_AsyncOperation = ao;
            // The entry is recorded as soon as the load is requested, so IsExist and GetType see
            // an async scene before it has finished loading.
            m_DataList.Add(lData);
        }

        /// <summary>
        /// シーン削除
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void Del(string i_Name) {

            // Only the first Task entry with this name matches; unknown names and other types
            // leave everything unchanged and start no coroutine.
            int len = m_DataList.Count;
            CDeleteWork w = null;
            for (int i = 0; i < len; i++) {
                if (m_DataList[i].m_Name == i_Name && m_DataList[i].m_Type == Type.Task) {
                    w = CDeleteWork.Create(m_DeleteIndexCounter, m_DataList[i], DelType.Task);
                    m_DataList.RemoveAt(i);
                    break;
                }
            }

            if (w != null) {
                m_DeleteWork.Add(w);
                m_DeleteIndexCounter++;

                //シーンを削除
                m_MonoBehaviour.StartCoroutine(SceneDeleteCoroutine(w.m_SceneData));
            }
        }

        /// <summary>
        /// 指定したシーンをリストで削除
        /// </summary>
        /// <param name="i_NameList"></param>
        static public void DelList(List<string> i_NameList) {

            // Unlike Del, any type matches here, Manager and Mode included, and only the first
            // entry per name is taken; names that are not found are skipped.
            List<CDeleteWork> works = new List<CDeleteWork>();
            foreach (string name in i_NameList) {
                int len = m_DataList.Count;
                for (int i = 0; i < len; i++) {
                    if (m_DataList[i].m_Name == name) {
                        works.Add(CDeleteWork.Create(m_DeleteIndexCounter, m_DataList[i], DelType.List));
                        m_DataList.RemoveAt(i);
                        break;
                    }
                }
            }

            //データ登録
            m_DeleteWork.AddRange(works);
            // The counter advances and the coroutine starts even when no name matched, in which
            // case the coroutine has nothing to do.
            m_DeleteIndexCounter++;

            //シーンを削除
            m_MonoBehaviour.StartCoroutine(SceneTaskListDeleteCoroutine(works));
        }

        /// <summary>
        /// 手動で破棄するシーンの削除
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        static public void DelManual(string i_Name) {

            int len = m_DataList.Count;
            CDeleteWork w = null;
            for (int i = 0; i < len; i++) {
                if (m_DataList[i].m_Name == i_Name && m_DataList[i].m_Type == Type.Manual) {
                    // The work is tagged DelType.Task, so OnSceneUnloaded treats a manual removal
                    // like a task removal and does not fire the mode-change callback.
                    w = CDeleteWork.Create(m_DeleteIndexCounter, m_DataList[i], DelType.Task);
                    m_DataList.RemoveAt(i);
                    break;
                }
            }

            if (w != null) {
                m_DeleteWork.Add(w);
                m_DeleteIndexCounter++;

                //シーンを削除
                m_MonoBehaviour.StartCoroutine(SceneDeleteCoroutine(w.m_SceneData));
            }
        }

        /// <summary>
        /// シーン種別取得
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        public static Type GetType(string i_Name) {
            // Returns the type of the first entry with that name, or None when there is none,
            // which IsExist relies on.
            for (int i = 0, imax = m_DataList.Count; i < imax; i++) {
                if (m_DataList[i].m_Name == i_Name) {
                    return m_DataList[i].m_Type;
                }
            }
            return Type.None;
        }

        /// <summary>
        /// シーンが存在してるかどうか
        /// </summary>
        /// <param name="i_Name">シーン名</param>
        public static bool IsExist(string i_Name) {
            if (GetType(i_Name) == Type.None) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 読み込み中かどうかを判定する
        /// </summary>
        /// <param name="i_Name"></param>
        /// <returns></returns>
        public static bool IsAysncLoading(string i_Name) {
            for (int i = 0, imax = m_DataList.Count; i < imax; i++) {
                // True only while an entry of that name has a pending async load; synchronously
                // loaded and finished scenes give false.
                if (m_DataList[i].m_Name == i_Name && m_DataList[i].m_AsyncOperation != null) {
                    if (!m_DataList[i].m_AsyncOperation.isDone) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// モードチェンジコルーチン
        /// </summary>
        /// <param name="i_LoadName">次のモード名</param>
        /// <param name="i_DeleteWork">削除データ</param>
        /// <param name="i_DelCallBack">読み込みシーン破棄完了時、コールバック関数</param>
        /// <param name="i_bAsync">バックグラウンドで読み込むか</param>
        /// <returns></returns>
        static private IEnumerator ModeChangeCoroutine(string i_LoadName, List<CDeleteWork> i_DeleteWork, DeleteCallBack i_DelCallBack, bool i_bAsync) {

            // OnSceneUnloaded reads this when the batch's last unload arrives, to decide the
            // argument passed to the unloaded callback.
            m_NextModeName = i_LoadName;

            // 破棄中はタスク追加NG
            m_ModeChangeAddTaskNg = true;
            // This holds the removed Mode entry's name for the load-before callback; if the batch
            // had no Mode entry it keeps its initial value.
            string del_mode_name = "";
            // シーンの削除
            foreach (CDeleteWork lWork in i_DeleteWork) {

                Scene scene = SceneManager.GetSceneByName(lWork.m_SceneData.m_Name);

                // コールバックがあれば呼ぶ
                if (lWork.m_SceneData.m_DelCallBack != null) {
                    // Each scene's delete callback runs before its own unload starts, and the
                    // scenes are unloaded one after another, not in parallel.
                    lWork.m_SceneData.m_DelCallBack();
                }

                // 削除するモード名を保持
                if (lWork.m_SceneData.m_Type == Type.Mode) {
                    del_mode_name = lWork.m_SceneData.m_Name;
                }

                // シーン削除完了までループ
                yield return SceneManager.UnloadSceneAsync(lWork.m_SceneData.m_Name);
            }

            // 1フレーム経過を待つ
            yield return null;

            // 他シーン読み込み前のコールバック
            yield return m_ModeChangeLoadBeforeCallBack_Coroutine(del_mode_name, i_LoadName);

            // Tasks are allowed again only after the callback's coroutine has finished, just
            // before the new mode scene is requested.
            m_ModeChangeAddTaskNg = false;
            //読み込みシーンの登録
            Add(i_LoadName, Type.Mode, i_DelCallBack, i_bAsync);
            // For an async load this flag clears while the new mode scene may still be loading;
            // IsAysncLoading reports that case.
            m_ModeChangePlaying = false;
        }

        /// <summary>
        /// シーン削除コルーチン
        /// </summary>
        /// <param name="i_Data">削除データ</param>
        static private IEnumerator SceneDeleteCoroutine(CSceneData i_Data) {

            // 破棄時のコールバックがセットされているか
            if (i_Data.m_DelCallBack != null) {

                // コールバック実行
                i_Data.m_DelCallBack();
            }

            // The delete callback has already run by the time the unload starts, so it can still
            // reach objects in the scene.
            yield return SceneManager.UnloadSceneAsync(i_Data.m_Name);
        }

        /// <summary>
        /// シーン削除コルーチン
        /// </summary>
        /// <param name="i_DeleteWork">削除データ</param>
        static private IEnumerator SceneTaskListDeleteCoroutine(List<CDeleteWork> i_DeleteWork) {

            // シーンの削除
            foreach (CDeleteWork lWork in i_DeleteWork) {

                // コールバックがあれば呼ぶ
                if (lWork.m_SceneData.m_DelCallBack != null) {
                    // The first loop starts every unload before waiting on any, so the scenes of a
                    // list unload at the same time.
                    lWork.m_SceneData.m_DelCallBack();
                }

                // シーン削除（非同期）
                lWork.m_AsyncOperation = SceneManager.UnloadSceneAsync(lWork.m_SceneData.m_Name);
            }
            foreach (var work in i_DeleteWork) {
                // Works without an operation are skipped; the second loop then waits for the rest
                // in list order until each isDone.
                if(work == null || work.m_AsyncOperation == null) {
                    continue;
                }
                // シーン削除完了までループ
                yield return new WaitWhile(() => !work.m_AsyncOperation.isDone);
            }
        }

        /// <summary>
        /// 次のシーン名
        /// </summary>
        private static string m_NextModeName;

        // アンロード後のコールバック処理
        private static ModeChangeUnloadedCallBack m_ModeChangeUnloadedCallBack = null;
        // シーン読み込み前のコールバック処理
        private static ModeChangeLoadBeforeCallBack_Coroutine m_ModeChangeLoadBeforeCallBack_Coroutine = null;

        /// <summary>
        /// Unity calls this for every scene unload, tracked or not; scenes with no pending work are
        /// ignored.
        /// </summary>
        static private void OnSceneUnloaded(Scene i_Scene) {

            // A count of 1 means this is the last pending work of its batch. Example: SetMode
            // queues ModeA and TaskX under index 5; ModeA's unload sees 2 and only removes its
            // work, then TaskX's sees 1, fires the callback and unloads unused assets.
            CDeleteWork lWork = CDeleteWork.Search(i_Scene.name);
            if (lWork != null) {

                // 同じインデックスの処理が終わっていればメモリ整理
                if (CDeleteWork.GetIndexCount(lWork.m_Index) == 1) {
                    // Only batches from SetMode notify. The name checked is the scene whose unload
                    // finished the batch, which is the last scene unloaded, not necessarily the
                    // mode scene.
                    if (lWork.m_DelType == DelType.Mode) {
                        // ダウンロードからホームへ遷移する場合は読み込み中の表示を止めない
                        m_ModeChangeUnloadedCallBack?.Invoke(i_Scene.name != "Download" || m_NextModeName != "Home");
                    }

                    CResource.UnloadUnuseAssets(false);
                }

                // The work is removed only after the count check, which is why the last one counts
                // itself as 1.
                m_DeleteWork.Remove(lWork);
            }
        }

        /// <summary>
        /// 削除作業管理クラス
        /// </summary>
        public class CDeleteWork {

            /// <summary>
            /// 識別インデックス
            /// </summary>
            public long m_Index;

            /// <summary>
            /// シーンデータ
            /// </summary>
            public CSceneData m_SceneData;

            /// <summary>
            /// 削除方法
            /// </summary>
            public DelType m_DelType;

            /// <summary>
            /// 非同期でロードしている場合の作業完了チェック用
            /// </summary>
            public AsyncOperation m_AsyncOperation;

            /// <summary>
            /// 初期化関数
            /// </summary>
            public static CDeleteWork Create(long i_Index, CSceneData i_SceneData, DelType i_DelType) {
                // m_AsyncOperation is left null here; only SceneTaskListDeleteCoroutine fills it.
                return new CDeleteWork() {
                    m_Index = i_Index,
                    m_SceneData = i_SceneData,
                    m_DelType = i_DelType
                };
            }

            /// <summary>
            /// 検索
            /// </summary>
            public static CDeleteWork Search(string i_Name) {
                // This is a linear search that returns the first pending work in list order, so if
                // two pending works share a scene name, the earlier one is matched.
                return m_DeleteWork.Find(a => a.m_SceneData.m_Name == i_Name);
            }

            /// <summary>
            /// 指定されたインデックスの個数をカウント
            /// </summary>
            public static int GetIndexCount(long i_Index) {
                // This counts the works still pending under one batch index.
                int lCounter = 0;
                foreach (CDeleteWork data in m_DeleteWork) {
                    if (data.m_Index == i_Index) {
                        lCounter++;
                    }
                }
                return lCounter;
            }
        }

        /// <summary>
        /// 削減タイプ
        /// </summary>
        public enum DelType {
            /// <summary>
            /// SetMode uses Mode, Del and DelManual use Task, and DelList uses List; only Mode
            /// changes what OnSceneUnloaded does.
            /// </summary>
            Mode,
            Task,
            List,
            Manual
        }

        /// <summary>
        /// シーン種別タイプ
        /// </summary>
        public enum Type {
            /// <summary>
            /// None is only returned by GetType for a missing name and is never stored in an entry.
            /// </summary>
            None,       //存在しない
            Manager,    //マネージャーシーン
            Mode,       //モードシーン
            Task,       //タスクシーン
            Manual      //破棄タイミングが手動のシーン
        };

        /// <summary>
        /// Set once by SetManager; every coroutine in this class runs on it, so Unity stops them if
        /// its object is disabled or destroyed.
        /// </summary>
        private static MonoBehaviour m_MonoBehaviour = null;
        public delegate void DeleteCallBack();
        public delegate void ModeChangeUnloadedCallBack(bool stopNowLoading);
        /// <summary>
        /// ModeChangeCoroutine yields the returned IEnumerator, so a mode change waits until it
        /// completes before loading the next mode.
        /// </summary>
        public delegate IEnumerator ModeChangeLoadBeforeCallBack_Coroutine(string i_PrevScene, string i_NextScene);
    }
}
