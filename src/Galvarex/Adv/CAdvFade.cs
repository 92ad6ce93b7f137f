/*
 * Scripts fade a full-screen colour overlay in and out through one live instance. Set picks black,
 * white or red, then either snaps the overlay or starts a linear CPos1Move fade that Update
 * applies to the image alpha each frame. Fade type 0 clears the overlay and hides it at the end;
 * any other type brings it to opaque and leaves it shown.
 */
using Galvarex.Adv;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Adv
{
    public class CAdvFade : MonoBehaviour
    {
        /// <summary>
        /// Indexed directly by i_ColorType, in the same order as EColor. Only RGB is used, and
        /// alpha comes from the fade.
        /// </summary>
        readonly Color[] m_Color = {
		    new Color(0,0,0,1),     //黒.
		    new Color(1,1,1,1),     //白.
		    new Color(1,0,0,1),     //赤.
	    };
        public enum EColor
        {
            Black = 0,  //黒.
            White = 1,  //白.
            Red = 2,    //赤.
            Max,
        };
        /// <summary>
        /// FadeIn reveals the scene (alpha 1 to 0); FadeOut covers it (alpha 0 to 1).
        /// </summary>
        public enum ESeq
        {
            None = 0,   //なし.
            FadeIn = 1,
            FadeOut = 2,
        }

        /// <summary>
        /// Current overlay alpha, which Update copies to the image during a fade.
        /// </summary>
        CPos1Move m_Alpha = new CPos1Move();
        static CAdvFade m_Instance = null;

        [SerializeField]
        GameObject m_FadeObj = null;
        [SerializeField]
        Image m_FadeImg = null;

        ESeq m_Seq = ESeq.None;

        /// <summary>
        /// Keeps the first instance; a duplicate removes only its own component.
        /// </summary>
        void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

        void Start()
        {
            // This canvas is sorted on its own, at an offset of 300 from CGameWork.m_AdvPriority.
            gameObject.GetComponent<Canvas>().overrideSorting = true;
            Game.CCanvasOrder.SetPriority(this.gameObject.GetComponent<Canvas>(), (Game.CCanvasOrder.EPriority)(Game.CGameWork.m_AdvPriority + 300));
        }

        void OnDestroy()
        {
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }

        void Update()
        {
            // The counter advances every frame, even when no fade is running.
            m_Alpha.Update();
            switch (m_Seq)
            {
                case ESeq.FadeIn:
                    SetAlpha(m_Alpha.GetPos());
                    if (m_Alpha.IsMove() == false)
                    {
                        // Only fade-in hides the object; after a fade-out, it stays active and
                        // opaque.
                        m_FadeObj.SetActive(false);
                        m_Seq = ESeq.None;
                    }

                    break;

                case ESeq.FadeOut:
                    SetAlpha(m_Alpha.GetPos());
                    if (m_Alpha.IsMove() == false)
                    {
                        m_Seq = ESeq.None;
                    }
                    break;
            }
        }

        /// <summary>
        /// フェード制御.
        /// </summary>
        public static void Set(int i_FadeType, int i_ColorType, int i_FadeTime)
        {
            m_Instance?._Set(i_FadeType, i_ColorType, i_FadeTime);
        }

        /// <summary>
        /// フェード制御.
        /// </summary>
        public void _Set(int i_FadeType, int i_ColorType, int i_FadeTime)
        {
            // The colour is set first and keeps the image's current alpha.
            Color color = m_Color[i_ColorType];
            SetColor(color.r, color.g, color.b);

            // Instant switch: type 0 gives alpha 0 and hides the object, and any other type gives
            // alpha 1 and shows it. Setting m_Seq to None cancels a running fade.
            if (i_FadeTime == 0)
            {
                if (i_FadeType == 0)
                {
                    m_Alpha.Init(0f);
                    SetAlpha(0f);
                    m_FadeObj.SetActive(false);
                }
                else
                {
                    m_Alpha.Init(1f);
                    SetAlpha(1f);
                    m_FadeObj.SetActive(true);
                }
                m_Seq = ESeq.None;
            }
            else
            {
                // A fade starts from the opposite extreme whatever the current alpha. E.g. a
                // fade-out called while already opaque drops to 0 first.
                if (i_FadeType == 0)
                {
                    m_Alpha.Init(1f);
                    m_Alpha.Move(0f, i_FadeTime, CCounter.EType.Linear);
                    SetAlpha(1f);
                    m_Seq = ESeq.FadeIn;
                }
                else
                {
                    m_Alpha.Init(0f);
                    m_Alpha.Move(1f, i_FadeTime, CCounter.EType.Linear);
                    SetAlpha(0f);
                    m_Seq = ESeq.FadeOut;
                }

                // The object is shown in both directions so the fade is visible; Update hides it
                // again after a fade-in.
                m_FadeObj.SetActive(true);
            }
        }

        /// <summary>
        /// アルファ設定.
        /// </summary>
        public void SetAlpha(float i_A)
        {
            // Writes only when alpha differs, and keeps RGB.
            if (m_FadeImg.color.a != i_A)
            {
                m_FadeImg.color = new Color(m_FadeImg.color.r, m_FadeImg.color.g, m_FadeImg.color.b, i_A);
            }
        }

        /// <summary>
        /// RGB設定.
        /// </summary>
        public void SetColor(float i_R, float i_G, float i_B)
        {
            // Writes only when a channel differs, and keeps alpha.
            if ((m_FadeImg.color.r != i_R) || (m_FadeImg.color.g != i_G) || (m_FadeImg.color.b != i_B))
            {
                m_FadeImg.color = new Color(i_R, i_G, i_B, m_FadeImg.color.a);
            }
        }
    }
}
