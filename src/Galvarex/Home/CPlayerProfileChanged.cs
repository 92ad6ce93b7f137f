/*
 * Shows a short notice that fades in, stays for about a second or until a touch, fades out and
 * then deactivates itself. Init prepares it hidden at zero alpha. Open restarts the sequence, and
 * the owner polls IsEnd, which turns true only after the fade-out finishes. Update steps
 * m_AlphaMove through the IN, STAY and OUT modes, and DispUpdate applies its position as the alpha
 * of both the base image and the title text.
 */
using SelbeDex;
using Galvarex.MD;
using System.Runtime.CompilerServices;
using Cinemachine;
using DG.Tweening;
using Galvarex.Game;
using Galvarex.Network;
using Obdanor.Feature;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Galvarex.Home
{
    public class CPlayerProfileChanged
		: MonoBehaviour
	{
        /// <summary>
        /// NONE after Init or after a finished fade-out, so Update does nothing until Open is
        /// called.
        /// </summary>
        private MODE                    m_Mode                      = MODE.NONE;

        private Image                   m_imgBase;
        private TextMeshProUGUI         m_tmpText;

        private const float             FADE_TIME                   = 0.25f;
        private const float             STAY_TIME                   = 1f;
        private float                   m_Time;
        private CPos1Move               m_AlphaMove                 = new CPos1Move();
        private CInput                  m_Input;
        
        private bool                    m_bEnd;

        public bool IsEnd()
        {
            return m_bEnd;
        }


        public void Init()
        {
            // The Animator is disabled, presumably so it does not override the alpha set by
            // DispUpdate.
            this.transform.gameObject.GetComponent<Animator>().enabled = false;
            this.transform.Find("Bg").gameObject.SetActive(false);
            m_imgBase   = this.transform.Find("window/Base").gameObject.GetComponent<Image>();
            m_tmpText   = this.transform.Find("window/Base/Text_Title").gameObject.GetComponent<TextMeshProUGUI>();
            DispUpdate(0f);

            m_Input     = new CInput();
            
            // Starts inactive, so Update does not run until Open reactivates the object.
            this.gameObject.SetActive(false);
        }


        public void Open()
        {
            this.gameObject.SetActive(true);
            
            DispUpdate(0f);
            m_AlphaMove.Init(0f);
            m_AlphaMove.MoveTime(1f, FADE_TIME, CCounter.EType.Linear);
            
            // Cleared on each Open so an owner polling IsEnd waits for this run, not a previous
            // one.
            m_bEnd      = false;
            
            m_Mode  = MODE.IN;
        }
        

        private void Start()
        {

        }


        private enum MODE
        {
            NONE,

            IN,
            STAY,
            OUT,
        }


        private void Update()
        {
            switch(m_Mode)
            {
                case MODE.IN:
                    m_AlphaMove.Update();
                    DispUpdate(m_AlphaMove.GetPos());

                    if(!m_AlphaMove.IsMove())
                    {
                        m_Time      = CTime.GetTimeApp();
                        m_Mode      = MODE.STAY;
                    }
                    break;

                case MODE.STAY:
                    #region Time or touch.
                    // STAY ends after 1 second of app time since the fade-in finished, or as soon
                    // as a touch starts, whichever comes first.
                    if(1.0f <= (CTime.GetTimeApp() - m_Time) || m_Input.IsTouchStart())
                    {
                        m_AlphaMove.Init(1f);
                        m_AlphaMove.MoveTime(0f, FADE_TIME, CCounter.EType.Linear);
                        m_Mode      = MODE.OUT;
                    }
                    #endregion
                    break;
                    
                case MODE.OUT:
                    m_AlphaMove.Update();
                    DispUpdate(m_AlphaMove.GetPos());

                    if(!m_AlphaMove.IsMove())
                    {
                        // Deactivated before m_bEnd is set, so once IsEnd returns true the window
                        // is already hidden.
                        this.gameObject.SetActive(false);
                        m_bEnd      = true;

                        m_Mode      = MODE.NONE;
                    }
                    break;
            }
        }


        private void DispUpdate(float alpha)
        {
            m_imgBase.color         = new Color(1f, 1f, 1f, alpha);
            m_tmpText.color         = new Color(1f, 1f, 1f, alpha);
        }
    }
}
