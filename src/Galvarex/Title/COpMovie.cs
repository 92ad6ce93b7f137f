/*
 * Plays the opening movie and switches to the Entry scene mode when it ends, or when the player
 * taps after a short lock. Start begins playback and registers the tap button. Update counts
 * frames and drives the button controller, and SetEnd performs the switch.
 */
using System;
using UnityEngine;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;

namespace Galvarex.Title
{
    //-----------------------------------------------------------------
    /// <summary>
    /// オープニングムービークラス
    /// </summary>
    public class COpMovie : MonoBehaviour
    {
        [SerializeField] private Transform m_PlayTans;
        [SerializeField] private GameObject m_TapBtn;

        CInput m_Input = new CInput();
        CButtonCtr m_BtnCtr = new CButtonCtr();

        Int32 m_FrameCounter;

        //----------------------------------------------------------------
        /// <summary>
        /// Start
        /// </summary>
        //----------------------------------------------------------------
        void Start()
        {
            // Movie volume is the product of the master and option BGM volumes. For example, 0.8
            // and 0.5 play it at 0.4.
            long movie = CMovie.PlayUI("Movie/opening.usm", m_PlayTans, CSound.GetMasterVolumeBGM() * CSound.GetOptionVolumeBGM(), false, null, () =>
            {
                SetEnd();
            });

            CMovie.SetMatchSizeDraw(movie);

            // ボタン
            m_BtnCtr.Initialize(base.gameObject.GetComponent<RectTransform>());

            m_BtnCtr.AddButton("TapBtn", m_TapBtn, _ =>
            {
                // Taps are ignored until Update has run for two seconds' worth of frames, for
                // example 60 frames when GetFps returns 30.
                if (m_FrameCounter >= CSystem.GetFps() * 2)
                {
                    SetEnd();
                }
            });

            BorderMask.SetBorderColor(Color.black);
        }

        //----------------------------------------------------------------
        /// <summary>
        /// Update
        /// </summary>
        //----------------------------------------------------------------
        void Update()
        {
            m_FrameCounter++;
            m_BtnCtr.Update();
        }

        //----------------------------------------------------------------
        /// <summary>
        /// 終了
        /// </summary>
        //----------------------------------------------------------------
        private void SetEnd()
        {
            // Zero-duration black fade-out just before the mode change.
            CFade.FadeOut(Color.black, 0.0f);
            CScene.SetMode("Entry");
        }
    }
}
