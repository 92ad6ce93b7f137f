/*
 * Runs the boot splash. An attention screen fades in, holds and fades out, then two logo prefabs
 * play their animations one after the other before CScene is asked for the OpMovie mode. Start
 * loads all three prefabs under m_CanvasTrans, hides both logos, wraps their animators and sets
 * the first step. Update is a state machine over Seq: m_Wait counts in speed units and is reset at
 * each timed transition. While the screen is touched, the fade, both logo animations and the waits
 * all run at double speed.
 */
using System;
using UnityEngine;
using SelbeDex;
using static SelbeDex.UtDefine;
using Galvarex.Game;

namespace Galvarex.Title
{
    //-----------------------------------------------------------------
    /// <summary>
    /// ロゴクラス
    /// </summary>
    public class CLogo : MonoBehaviour
    {
        /// <summary>
        /// Duration passed to CFade for the attention screen's fade-in and fade-out.
        /// </summary>
        private const Single FADE_TIME = 0.5f;
        [SerializeField] private Transform m_CanvasTrans;
        CAnimation m_VELVOTOR_Anim;
        CAnimation m_TORVATRA_Anim;
        GameObject m_Attention;
        GameObject m_VelvotorLogo;
        GameObject m_TorvatraLogo;
        /// <summary>
        /// Polled every Update to double the playback speed while a touch is held.
        /// </summary>
        CInput m_Input = new CInput();
        /// <summary>
        /// Hold counter shared by the timed steps, reset when entering each counting step.
        /// </summary>
        Single m_Wait;

        enum Seq
        {
            Attention_Start = 0,
            Attention_FadeIn,
            Attention_Wait,
            Attention_FadeOut,
            VELVOTOR_AnimePlay,
            TORVATRA_AnimePlay,
            End,
        };

        Seq m_Seq;

        //-------------------------------------------------------------
        /// <summary>
        /// Start
        /// </summary>
        //-------------------------------------------------------------
        void Start()
        {
            m_Attention = CResource.LoadPrefab("Attention_Main.prefab", "Attention_Main", m_CanvasTrans, EAssetBundleType.UI_Title);
            m_VelvotorLogo = CResource.LoadPrefab("Corporate_Logo_VELVOTOR.prefab", "Corporate_Logo_VELVOTOR", m_CanvasTrans, EAssetBundleType.UI_Title);
            m_VelvotorLogo.SetActive(false);
            m_VELVOTOR_Anim = new CAnimation(m_VelvotorLogo.transform.Find("Corporate_Logo_Bg/LOGO").GetComponent<Animator>(), false);
            m_TorvatraLogo = CResource.LoadPrefab("Corporate_Logo_DMMGAMES.prefab", "Corporate_Logo_DMMGAMES", m_CanvasTrans, EAssetBundleType.UI_Title);
            m_TorvatraLogo.SetActive(false);
            m_TORVATRA_Anim = new CAnimation(m_TorvatraLogo.transform.Find("Corporate_Logo_Bg/LOGO").GetComponent<Animator>(), false);
            // Zero-duration white fade-out before the first Update. The first Update then fades
            // the attention screen in over FADE_TIME.
            CFade.FadeOut(Color.white, 0.0f);

            m_Seq = Seq.Attention_Start;
        }

        //-------------------------------------------------------------
        /// <summary>
        /// Update
        /// </summary>
        //-------------------------------------------------------------
        void Update()
        {
            // Speed is chosen anew each frame and pushed to CFade and both animations, so
            // releasing the touch returns everything to normal speed on the next frame.
            float speed = 1;
            if (m_Input.IsTouch())
            {
                speed = 2;
            }

            CFade.SetSpeed(speed);
            m_VELVOTOR_Anim.SetSpeed(speed);
            m_TORVATRA_Anim.SetSpeed(speed);

            switch (m_Seq)
            {
                case Seq.Attention_Start:
                    {
                        CFade.FadeIn(Color.white, FADE_TIME);
                        m_Seq = Seq.Attention_FadeIn;
                    }
                    break;

                case Seq.Attention_FadeIn:
                    {
                        if (CFade.IsEnd())
                        {
                            m_Wait = 0;
                            m_Seq = Seq.Attention_Wait;
                        }
                    }
                    break;

                case Seq.Attention_Wait:
                    {
                        m_Wait += speed;
                        // Holds for 60 units: 60 frames untouched, or 30 while touched, since each
                        // frame adds speed.
                        if (m_Wait >= 60)
                        {
                            m_Wait = 0;
                            m_Seq = Seq.Attention_FadeOut;
                            CFade.FadeOut(Color.white, FADE_TIME);
                        }
                    }
                    break;

                case Seq.Attention_FadeOut:
                    {
                        if (CFade.IsEnd())
                        {
                            m_Wait = 0;
                            m_Seq = Seq.VELVOTOR_AnimePlay;
                            // The attention screen is hidden and the first logo is shown in the
                            // same frame the fade-out ends, followed by a zero-duration white
                            // fade-in.
                            m_Attention.SetActive(false);
                            m_VelvotorLogo.SetActive(true);
                            m_VELVOTOR_Anim.Play("SplashLogo_fade");
                            CFade.FadeIn(Color.white, 0.0f);
                        }
                    }
                    break;

                case Seq.VELVOTOR_AnimePlay:
                    {
                        m_Wait += speed;
                        // Uses > rather than >=, so at speed 1 each logo holds for 61 frames. At
                        // speed 2 the count reaches 62 on the 31st frame.
                        if (m_Wait > 60f)
                        {
                            m_VelvotorLogo.SetActive(false);
                            m_TorvatraLogo.SetActive(true);
                            m_TORVATRA_Anim.Play("SplashLogo_fade");
                            m_Wait = 0;
                            m_Seq = Seq.TORVATRA_AnimePlay;
                        }
                    }
                    break;

                case Seq.TORVATRA_AnimePlay:
                    {
                        m_Wait += speed;
                        if (m_Wait > 60f)
                        {
                            // The mode change is asked once; the logo waits in End until its scene is unloaded.
                            CScene.SetMode("OpMovie");
                            m_Seq = Seq.End;
                        }
                    }
                    break;
            }
        }
    }
}
