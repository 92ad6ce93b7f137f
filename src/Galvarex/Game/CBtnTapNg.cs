/*
 * Shows or hides one shared Image through a single live instance reached by static calls. Set
 * fixes a lasting on/off state, while SetOneFrame asks for the image to be shown only until the
 * next Update, which then falls back to the lasting state. IsOn reports either one. The panel
 * swipe code switches it on during movement. An instance must exist before any static call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Game
{
    public class CBtnTapNg : MonoBehaviour
    {

        static CBtnTapNg m_Instance;

        [SerializeField]
        Canvas m_Canvas;
        [SerializeField]
        Image m_Image;

        bool m_bNormalEnable = false;
        bool m_bFrameOn= false;

        void Awake()
        {
            // A second instance removes only this component, so the first one stays the target of
            // the static calls.
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

        void OnDestroy()
        {
            if (m_Instance == this)
                m_Instance = null;
        }

        void Start()
        {
            CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.BtnTapNg);
        }

        void Update()
        {
            if (m_bFrameOn)
            {
                if (!m_Image.enabled)
                    m_Image.enabled = true;
            }
            else
            {
                if (m_bNormalEnable != m_Image.enabled)
                    m_Image.enabled = m_bNormalEnable;
            }
            // Cleared every frame, so a one-frame request has to be renewed each frame to keep the
            // image on.
            m_bFrameOn = false;
        }

        public static void Set(bool i_On)
            => m_Instance._Set(i_On);

        void _Set(bool i_On)
        {
            if (i_On)
                m_Image.enabled = true;
            else
                m_Image.enabled = false;

            m_bNormalEnable = m_Image.enabled;
        }

        public static void SetOneFrame()
            => m_Instance._SetOneFrame();

        void _SetOneFrame()
        {
            m_bFrameOn = true;
        }

        public static bool IsOn()
         => m_Instance._IsOn();

        bool _IsOn()
            => m_Image.enabled || m_bFrameOn;
    }
}
