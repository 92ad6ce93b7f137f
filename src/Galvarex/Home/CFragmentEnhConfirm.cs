/*
 * Shows a message in a confirmation dialog and waits for OK or Cancel. Init hides the dialog. Open
 * shows it, sets the text and clears the result. The next Update registers the two buttons with
 * the button controller, and later frames let the controller pass presses to _PushButton. Callers
 * poll IsEnd, then IsOk or IsCancel; either outcome sets the result and hides the object.
 */
using Obdanor.Feature;
using Galvarex.Game;
using UnityEngine;

namespace Galvarex.Home
{
    public class CFragmentEnhConfirm : MonoBehaviour
    {
        enum MODE
        {
            NONE,
            OPEN,
            MAIN,
        }
        /// <summary>
        /// m_Mode starts at NONE, so Update does nothing until Open is called.
        /// </summary>
        MODE m_Mode;



        const string m_strCancelBtn = "button_cancel";
        const string m_strOkBtn = "button_ok";

        CButtonCtr m_BtnCtr = new CButtonCtr();

        enum RESULT
        {
            NONE,

            OK,
            CANCEL,
        }

        RESULT m_Result;

        public bool IsEnd()
        {
            // The result is NONE from Open until a button press or the back key sets it.
            return m_Result != RESULT.NONE;
        }
        public bool IsOk()
        {
            return m_Result == RESULT.OK;
        }
        public bool IsCancel()
        {
            return m_Result == RESULT.CANCEL;
        }

        public void Init(Transform canvas)
        {
            m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());
            gameObject.SetActive(false);
        }


        public void Open(string str_msg)
        {
            gameObject.SetActive(true);

            transform.Find("window/Scroll View/Viewport/Content/Text_details").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text =
                str_msg;
            m_Result = RESULT.NONE;

            m_Mode = MODE.OPEN;
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            switch (m_Mode)
            {
                case MODE.OPEN:
                    {
                        // Buttons are added only when they are not yet registered, so reopening
                        // the dialog reuses the earlier registrations instead of adding
                        // duplicates.
                        if (m_BtnCtr.GetButton(m_strCancelBtn) == null)
                        {
                            m_BtnCtr.AddButton(m_strCancelBtn,
                                transform.Find("window/Btn/button_cancel").gameObject,
                                _PushButton).SetAndroidBackKey(() => { _BackKey(); });
                        }
                        if (m_BtnCtr.GetButton(m_strOkBtn) == null)
                        {
                            m_BtnCtr.AddButton(m_strOkBtn,
                                transform.Find("window/Btn/button_ok").gameObject,
                                _PushButton);
                        }
                        // Moving to MAIN means the button registration runs for one frame after
                        // each Open.
                        m_Mode = MODE.MAIN;
                    }
                    break;
                case MODE.MAIN:
                    {
                        m_BtnCtr.Update();
                    }
                    break;
            }
        }

        void _BackKey()
        {
            CSound.PlaySE(10001, false);
            // The cancel button and the Android back key both end here, so they give the same
            // sound, result and hidden window.
            m_Result = RESULT.CANCEL;

            gameObject.SetActive(false);
        }

        void _PushButton(CButton i_Btn)
        {
            string str_key = i_Btn.m_Key;
            // Keys are matched against the same constants used in AddButton; any other key is
            // ignored.
            switch (str_key)
            {
                case m_strCancelBtn:
                    {
                        _BackKey();
                    }
                    break;
                case m_strOkBtn:
                    {
                        CSound.PlaySE(10000, false);
                        m_Result = RESULT.OK;

                        gameObject.SetActive(false);
                    }
                    break;
            }
        }
    }
}
