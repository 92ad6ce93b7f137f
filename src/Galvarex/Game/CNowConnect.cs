/*
 * Shows a connecting overlay, made of m_BgTrans and m_BaseAreaTrans, in response to two
 * independent requests. Open sets m_bNormalEnable, which lasts until Close. OpenOneFrame sets
 * m_bFrameOn, which Update clears at the end of every frame, so it must be called again each frame
 * to keep the overlay up. Update hides the overlay once neither flag is set; in StartWait it shows
 * the overlay only after m_DrawTime has passed since Open, measured with CTime.GetTimeApp.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelbeDex;

namespace Galvarex.Game
{
    //--------------------------------------------------------------
    public class CNowConnect : MonoBehaviour
    {
        private static CNowConnect m_Instance;
        /// <summary>
        /// Any non-zero delay goes through StartWait, so the overlay appears on the first Update at
        /// which the elapsed time reaches this value.
        /// </summary>
        private const float CONNECTING_DEFAULT_DRAW_TIME = 0.01f;
        
        enum ESeq
        {
            None,
            StartWait,   // 開始待ち
            Drawing,     // 描画
        }

        /// <summary>
        /// StartWait means requested but not yet drawn; Drawing means both objects were activated;
        /// None follows Close.
        /// </summary>
        ESeq m_Seq;
        float m_StartTime;
        float m_DrawTime;
        bool m_bNormalEnable;
        bool m_bFrameOn;

        [SerializeField] Transform m_BgTrans;
        [SerializeField] Transform m_BaseAreaTrans;

        Transform m_ConnectUI;

        void Awake()
        {
            if ( m_Instance) {
                Destroy(this);
                return;
            }
            m_Instance = this;
        }
        private void OnDestroy()
        {
            if ( m_Instance == this) {
                m_Instance = null;
            }
        }




        // Use this for initialization
        void Start()
        {
            CCanvasOrder.SetPriority(transform,CCanvasOrder.EPriority.NowLoading);
            m_bNormalEnable = false;
            m_bFrameOn = false;
        }

        // Update is called once per frame
        void Update()
        {

            // Close runs at the top and m_bFrameOn is cleared at the bottom. A one-frame request
            // made before this Update therefore survives it, and the next Update without a new
            // request hides the overlay.
            if ( m_bNormalEnable == false && m_bFrameOn == false)
            {
                Close();
            }

            switch (m_Seq)
            {
                case ESeq.StartWait:
                    float timePlus = CTime.GetTimeApp() - m_StartTime;
                    // For example, Open(0.5) at app time 10.0 shows the overlay at the first
                    // Update where the time is 10.5 or later.
                    if (timePlus >= m_DrawTime) {
                        m_BgTrans.gameObject.SetActive(true);
                        m_BaseAreaTrans.gameObject.SetActive(true);
                        m_Seq = ESeq.Drawing;
                    }
                    break;

            }

            m_bFrameOn = false;
        }

        //--------------------------------------------------------------
        // 初期化(呼び名Open後に呼ぶ※通信接続で不安定になる為)
        public static void Initialize()
        {
            if (m_Instance) {
                m_Instance._Initialize();
            }
        }
        void _Initialize()
        {
            m_ConnectUI = transform.Find("Base/Com_Connecting");
            m_ConnectUI.Find("Titl_Download_Bar").gameObject.SetActive(false);
        }

        //--------------------------------------------------------------
        // 開く
        public static void Open(float i_DrawTime = CONNECTING_DEFAULT_DRAW_TIME)
        {
            if (m_Instance) {
                m_Instance._Open(i_DrawTime);
            }
        }
        void _Open(float i_DrawTime)
        {
            // The timer and sequence are set only when nothing is showing. A second Open, or an
            // Open during a one-frame display, only sets the flag and keeps any running delay.
            if ( m_bFrameOn == false && m_bNormalEnable == false) {
                m_DrawTime = i_DrawTime;
                m_StartTime = CTime.GetTimeApp();
                // A draw time of exactly 0 shows the overlay at once without waiting for Update.
                if (i_DrawTime == 0.0f) {
                    m_BgTrans.gameObject.SetActive(true);
                    m_BaseAreaTrans.gameObject.SetActive(true);
                    m_Seq = ESeq.Drawing;
                }else {
                    m_Seq = ESeq.StartWait;
                }
            }
            m_bNormalEnable = true;
        }

        //--------------------------------------------------------------
        // 閉じる
        public static void Close()
        {
            if (m_Instance) {
                m_Instance._Close();
            }
        }
        void _Close()
        {
            // While a one-frame request is active the objects stay visible and only the normal
            // flag is cleared; the Update after that request lapses hides them.
            if (m_bFrameOn == false) {
                if (m_BgTrans.gameObject.activeSelf) {
                    m_BgTrans.gameObject.SetActive(false);
                }
                if (m_BaseAreaTrans.gameObject.activeSelf) {
                    m_BaseAreaTrans.gameObject.SetActive(false);
                }
                m_Seq = ESeq.None;
            }
            m_bNormalEnable = false;
        }


        //--------------------------------------------------------------
        // 1フレームだけ開く
        public static void OpenOneFrame()
        {
            if (m_Instance) {
                m_Instance._OpenOneFrame();
            }
        }
        void _OpenOneFrame()
        {
            m_bFrameOn = true;
            // If Open is active, the overlay is left to its own sequence, so a pending StartWait
            // delay is not cut short.
            if (!m_bNormalEnable) {
                m_BgTrans.gameObject.SetActive(true);
                m_BaseAreaTrans.gameObject.SetActive(true);
                m_Seq = ESeq.Drawing;
            }
        }

        //--------------------------------------------------------------
        // 開いているかどうか
        public static bool IsOpen()
        {
            return m_Instance._IsOpen();
        }
        bool _IsOpen()
        {
            // True while either request is active, even during the StartWait delay before anything
            // is drawn.
            return (m_bNormalEnable || m_bFrameOn);
        }

    }
}
