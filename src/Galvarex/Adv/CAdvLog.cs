/*
 * Keeps a scrollable backlog of adventure dialogue. The first instance registers itself as the
 * singleton and loads the log window and the two cell templates in Start, and the static wrappers
 * forward calls to it, doing nothing when no instance exists. Each spoken line or chosen option is
 * cloned from a template into the scroll content. Consecutive lines by the same speaker are merged
 * by hiding the newer cell's name and shrinking the previous cell. Opening and closing fade the
 * window's CanvasGroup and toggle its GraphicRaycaster, and a click on the panel closes the log.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Obdanor.Feature;
using DG.Tweening;
using UtDefine = SelbeDex.UtDefine;

namespace Galvarex.Adv
{
    public class CAdvLog : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; every static entry point below goes through it.
        /// </summary>
        private static CAdvLog m_Instance;

        [SerializeField]
        private Transform m_SafeArea;

        private CAdvLogCell[] m_LogCellPool;

        private CAdvLogCell[] m_ChoiceLogCellPool;

        private GameObject m_LogCellObject;

        private GameObject m_ChoiceLogCellObject;

        private Transform m_ContentTrn;

        private Transform m_PoolingTransform;

        private GameObject m_Log_Object;

        private ScrollRect m_ScrollRect;

        private bool m_isActive;

        /// <summary>
        /// Speaker of the last added line; _AddLog compares the next speaker with it to decide
        /// whether to merge.
        /// </summary>
        private string m_PreName;

        /// <summary>
        /// Cell of the last spoken line, shrunk by SetAdd when the next line has the same speaker.
        /// </summary>
        private CAdvLogCell m_preCell;

        private int m_CellPoolIndex;

        private int m_ChoiceCellPoolIndex;

        readonly int m_PoolNum = 240;

        readonly int m_ChoicePoolNum = 50;

        /// <summary>
        /// True until the first open, which moves the Scroll View back under Panel.
        /// </summary>
        private bool m_isFirst = true;

        void Awake()
        {
            if (m_Instance != null)
            {
                // Destroy(this) removes only this component, so a second log leaves the first one
                // as the singleton.
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        void Start()
        {
            if (CAdv.IsSimpleAdv()) return;

            m_Log_Object = CResource.LoadPrefab("Window_Log.prefab", "Window_Log", m_SafeArea, UtDefine.EAssetBundleType.UI_Adv);
            m_Log_Object.transform.Find("Panel/Scroll View").transform.SetParent(m_Log_Object.transform);//DoTweenのためにアニメーションの有無に関係なく親の順番変更
            m_Log_Object.transform.Find("Panel").gameObject.AddComponent<CCanvasFit>();

            // These paths are looked up after the move above, so they start at the window root
            // rather than at Panel.
            m_ContentTrn = m_Log_Object.transform.Find("Scroll View/Viewport/Content");
            m_ScrollRect = m_Log_Object.transform.Find("Scroll View").GetComponent<ScrollRect>();

            // The log canvas sorts 150 above the adventure priority so that it draws over the
            // adventure UI.
            Galvarex.Game.CCanvasOrder.SetPriority(m_Log_Object, (Galvarex.Game.CCanvasOrder.EPriority)(Galvarex.Game.CGameWork.m_AdvPriority + 150));//Canvasの優先度

            m_LogCellObject = CResource.LoadPrefab("Window_Log_Cell.prefab", "Log", this.transform, SelbeDex.UtDefine.EAssetBundleType.UI_Adv);
            m_ChoiceLogCellObject = CResource.LoadPrefab("Window_Log_Cell2.prefab", "ChoiceLog", this.transform, SelbeDex.UtDefine.EAssetBundleType.UI_Adv);
            // The templates stay inactive; the add methods clone them and activate each clone.
            m_LogCellObject.SetActive(false);
            m_ChoiceLogCellObject.SetActive(false);

            m_isActive = false;

            //Trigger追加:ログパネルをタッチで閉じる
            var addEvent = new EventTrigger.Entry();
            addEvent.eventID = EventTriggerType.PointerClick;
            addEvent.callback.AddListener((x) =>
            {
                LogClose();
            });
            // Needs an EventTrigger already on Panel; the added PointerClick entry calls the
            // static close.
            m_Log_Object.transform.Find("Panel").GetComponent<EventTrigger>().triggers.Add(addEvent);
        }

        public static void LogOpen()
        {
            m_Instance?._LogOpen();
        }
        void _LogOpen()
        {
            if (m_isFirst)
            {
                m_Log_Object.transform.Find("Scroll View").transform.SetParent(m_Log_Object.transform.Find("Panel").transform);//ログ表示時にScrollviewごと表示(最初一回目のみ)
                m_isFirst = false;
            }

            m_isActive = true;
            // The raycaster is enabled before the fade so the panel takes clicks, including the
            // one that closes it.
            m_Log_Object.GetComponent<GraphicRaycaster>().enabled = true;
            m_Log_Object.GetComponent<CanvasGroup>().DOFade(1f, 0.3f);

            // 0 is the bottom of the vertical range, so the newest lines are shown when the log
            // opens.
            m_ScrollRect.verticalNormalizedPosition = 0;
        }

        public static void LogClose()
        {
            m_Instance?._LogClose();
        }
        void _LogClose()
        {
            m_isActive = false;

            // Clicks are cut off at once while the 0.3 s fade-out still runs, so the fading panel
            // no longer catches input.
            m_Log_Object.GetComponent<GraphicRaycaster>().enabled = false;
            m_Log_Object.GetComponent<CanvasGroup>().DOFade(0f, 0.3f);

            //ログ閉じてかにからログ開いたら、メニューが副作用で戻ったんで、戻す(暫定処置)
            CAdvMenu.AdvMenuListEnable(true);
        }

        public static void AddLog(string _name, string _message)
        {
            m_Instance?._AddLog(_name, _message);
        }
        void _AddLog(string _name, string _message)
        {
            //名前とメッセージを入れる
            if (CAdv.IsSimpleAdv()) return;

            //三大タグ変換処理
            string playName = CAdvMes.GetPlayerName();//プレイヤー名
            playName = CString.TagEscape(playName);//プレイヤー名の「タグ変換」
            _message = _message.Replace("<string=name>", playName);//メッセージ内のプレイヤータグをプレイヤー名に置き換える

            // A new cell is created for each line under Content, so the log grows by one child per
            // call.
            GameObject cells = Instantiate(m_LogCellObject, m_ContentTrn);//新規生成
            cells.SetActive(true);
            cells.GetComponent<CAdvLogCell>().Set(_name, _message);

            //前に同じキャラのメッセージが入っていた場合はまとめる
            if (_name == m_PreName && m_preCell)
            {
                cells.GetComponent<CAdvLogCell>().DisableName();
                m_preCell.SetAdd();
            }

            m_preCell = cells.GetComponent<CAdvLogCell>();
            m_PreName = _name;
        }

        public static void AddLogChoice(string _message)
        {
            m_Instance?._AddLogChoice(_message);
        }
        void _AddLogChoice(string _message)
        {
            //名前とメッセージを入れる
            if (CAdv.IsSimpleAdv()) return;

            //三大タグ変換処理
            string playName = CAdvMes.GetPlayerName();//プレイヤー名
            playName = CString.TagEscape(playName);//プレイヤー名の「タグ変換」
            _message = _message.Replace("<string=name>", playName);//メッセージ内のプレイヤータグをプレイヤー名に置き換える

            //生成
            GameObject cells = Instantiate(m_ChoiceLogCellObject, m_ContentTrn);
            cells.SetActive(true);
            // The one-argument Set is the choice layout: tinted text, no name, fixed height.
            cells.GetComponent<CAdvLogCell>().Set(_message);

            // The choice cell is not kept as m_preCell. This marker name stops the next spoken
            // line from merging with the speaker before the choice, unless that speaker is
            // literally named the same.
            m_PreName = "<Player>";
        }

        public static bool GetLogActive()
        {
            return m_Instance.m_isActive;
        }

        void LogCellPooling()
        {
            m_CellPoolIndex = 0;//プーリング初期化
            m_ChoiceCellPoolIndex = 0;//プーリング初期化

            m_LogCellPool = new CAdvLogCell[m_PoolNum];
            m_ChoiceLogCellPool = new CAdvLogCell[m_PoolNum];
            for (int i = 0; i < m_PoolNum; i++)
            {
                GameObject cells = Instantiate(m_LogCellObject, m_PoolingTransform);
                cells.SetActive(false);
                m_LogCellPool[i] = cells.GetComponent<CAdvLogCell>();
            }
            for (int i = 0; i < m_ChoicePoolNum; i++)
            {
                GameObject cells = Instantiate(m_ChoiceLogCellObject, m_PoolingTransform);
                cells.SetActive(false);
                m_ChoiceLogCellPool[i] = cells.GetComponent<CAdvLogCell>();
            }
        }

        CAdvLogCell GetLogCell()
        {
            for (int i = m_CellPoolIndex; i < m_LogCellPool.Length; i++)
            {
                if (!m_LogCellPool[i].gameObject.activeInHierarchy)
                {
                    m_CellPoolIndex = i;//使用位置覚えておく

                    m_LogCellPool[i].transform.SetParent(m_ContentTrn);
                    m_LogCellPool[i].gameObject.SetActive(true);

                    return m_LogCellPool[i];
                }
            }

            GameObject cells = Instantiate(m_LogCellObject, m_ContentTrn);//プールが一杯の場合
            cells.SetActive(true);
            return cells.GetComponent<CAdvLogCell>();
        }
    }
}
