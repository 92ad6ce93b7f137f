/*
 * Builds and runs the player profile screen. Start loads the profile prefab under the main canvas,
 * moves its eight dialog windows onto the dialog canvas, attaches the edit and notice components,
 * and registers header and list buttons with m_BtnCtr. Update is a state machine on m_Mode. It
 * waits until no network request is in flight, fills the screen from CGameWork.m_PlayerData
 * through SetUI, and then lets m_BtnCtr handle input. Button presses open an edit dialog or send a
 * player-sets request, and a pending flag records which edit was sent so the response step can
 * show the matching notice before the screen is refilled.
 */
using SelbeDex;
using Galvarex.MD;
using System.Collections.Generic;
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
    public class CPlayerProfile
		: CAssetBundleCollectorMonoBehaviour
	{
		// Common.
        private MODE                    m_Mode                      = MODE.PLAYER_GETS_REQ;
        
        private Transform               m_MainUI;
        private Transform               m_ProfileUI;
        
        private CButtonCtr              m_BtnCtr                    = new CButtonCtr();
        /// <summary>
        /// Set at the end of the first SetUI call so the one-time layout tweaks there run once.
        /// SetUI runs again after every edit, and repeating the ID width tweak would narrow the
        /// field by another 24 units each time.
        /// </summary>
        private bool                    m_bAdjusted;

        /// <summary>
        /// Dialog windows kept in a fixed index order that the rest of the class depends on: 0 name
        /// change, 1 message rewrite, 2 input error, 3 birthday input, 4 input complete, 5 copy
        /// complete, 6 message changed, 7 name changed. Reordering the Add calls in Start would
        /// wire the wrong windows.
        /// </summary>
        private List<Transform>         m_lstUI                     = new List<Transform>();
        
        private CNameChange             m_NameChange;
        private CMessageRewrite         m_MessageRewrite;
        private CBirthdayInput          m_BirthdayInput;
        private CPlayerProfileChanged   m_Changed;

        /// <summary>
        /// Working copy of the player's editable fields. It is rebuilt from CGameWork.m_PlayerData
        /// on each pass through PLAYER_GETS_RES, so every edit starts from the current values.
        /// </summary>
        private CPlayerSets             m_PlayerSets;

        /// <summary>
        /// Pending-edit flags. Each is set when its request is sent and is read and cleared in
        /// PLAYER_SETS_RES to choose which notice to show.
        /// </summary>
        private bool                    m_bNameChange;
        private bool                    m_bMessageRewrite;
        private bool                    m_bBitrhdayInput;

        private CInput                  m_Input;

        /// <summary>
        /// Each key constant is both the registration key in m_BtnCtr and a case label in
        /// _PushButton. Most of them also name the child object that is looked up.
        /// </summary>
        private const string            m_strBackBtn                = "Btn_Back_Horizontal";
		private const string            m_strGuideBtn               = "Btn_Guide";
		
        private const string            m_strNameChangeBtn          = "Btn_Name_Change";
        private const string            m_strBirthdayChangeBtn      = "Btn_Birthday_Change";
        private const string            m_strMessageRewriteBtn      = "Btn_Message_Rewrite";
        private const string            m_strSexChangeBtn           = "Btn_Change";
        private const string            m_strIDCopyBtn              = "Btn_Id_Copy";
        
        /// <summary>
        /// Used both for the first-boot check in Start and for the guide button.
        /// </summary>
        private const string			GENERAL_GUIDE_ID	        = "guide_player_profile";
		
        private void Start()
        {
	        // Root objects are searched by name in this component's own scene. A missing "Canvas"
	        // or "Canvas_Dialog" leaves its local null, and the later Find calls on it then throw.
	        Scene SceneMain = SceneManager.GetSceneByName(this.gameObject.scene.name);
	        
            GameObject[] objGameObject         = SceneMain.GetRootGameObjects();

            Transform Canvas        = null;
            Transform Canvas_Dialog = null;

            for(int i=0; i<objGameObject.Length; ++i)
            {
                if(objGameObject[i].name == "Canvas")
                {
                    Canvas = objGameObject[i].transform;
                } 
                else if(objGameObject[i].name == "Canvas_Dialog")
                {
                    Canvas_Dialog = objGameObject[i].transform;
                    CCanvasOrder.SetPriority(Canvas_Dialog, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
                }
            }

            // The prefab is created under Canvas/SafeArea. m_MainUI holds the screen, the
            // background and the dialogs until the dialogs are reparented below.
            m_MainUI    = CResource.LoadPrefab(
                "Player_Profile_All.prefab",
                "Player_Profile_All",
                Canvas.Find("SafeArea"),
                UtDefine.EAssetBundleType.UI_PlayerProfile
                ).transform;

            m_ProfileUI = m_MainUI.Find("Object_PlayerProfile");
            m_ProfileUI.Find("Bg_Blur").gameObject.SetActive(false);
            
            // The background bundle is checked before its sprite is loaded on the following lines.
            CheckOpenAssetBundle("bg_016_01.arc");

            Image bgHome                    = m_MainUI.Find("Home_Bg").gameObject.GetComponent<Image>();
            bgHome.sprite                   = CResource.LoadSpriteCreate("bg_016_01.png", UtDefine.EAssetBundleType.Bg, 0.5f, 0.5f, 1f);
            bgHome.raycastTarget            = true;

            Transform SafeArea_Dialog     = Canvas_Dialog.Find("SafeArea");
            
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Name_Change"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Message_Rewrite"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Input_Error"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Birthday_Input"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Input_Complete"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Copy_Complete"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Message_Changed"));
            m_lstUI.Add(m_MainUI.Find("Window_Dialog_Name_Changed"));
            
            // Reparenting moves the dialogs onto the dialog canvas, whose priority was raised
            // above. m_MainUI and the profile stay on the main canvas.
            foreach(Transform tfm in m_lstUI)
            {
                tfm.SetParent(SafeArea_Dialog);
            }

            // The edit dialogs receive the main canvas through Init. Index 2 gets no component
            // here, and index 4 is only toggled active from Update.
            m_NameChange         = m_lstUI[0].gameObject.AddComponent<CNameChange>();
			m_NameChange.Init(Canvas);

            m_MessageRewrite    = m_lstUI[1].gameObject.AddComponent<CMessageRewrite>();
            m_MessageRewrite.Init(Canvas);

            m_BirthdayInput     = m_lstUI[3].gameObject.AddComponent<CBirthdayInput>();
            m_BirthdayInput.Init(Canvas);

            // The three notice windows share CPlayerProfileChanged. Which one opens is chosen by
            // index in PLAYER_SETS_RES and in the ID-copy handler.
            m_lstUI[5].gameObject.AddComponent<CPlayerProfileChanged>().Init();
            m_lstUI[6].gameObject.AddComponent<CPlayerProfileChanged>().Init();
            m_lstUI[7].gameObject.AddComponent<CPlayerProfileChanged>().Init();

            m_BtnCtr.Initialize(Canvas.gameObject.GetComponent<RectTransform>());
            
            {
                Transform   tfButtons;

                tfButtons   = m_ProfileUI.Find("Header_Title_PlayerProfile");
                tfButtons.Find("Btn_Menu").gameObject.SetActive(false);
                
                m_BtnCtr.AddButton(m_strBackBtn, tfButtons.Find(m_strBackBtn).gameObject, _PushButton);
                m_BtnCtr.AddButton(m_strGuideBtn, tfButtons.Find("Title/Btn_Guide").gameObject, _PushButton);

                #region Show the guide.
                
                // The guide opens on its own only when CGuideWindow reports a first boot for this
                // ID. Afterwards it opens only through the guide button.
                if(CGuideWindow.IsFirstBoot(GENERAL_GUIDE_ID))
                {
                    CGuideWindow.Create(GENERAL_GUIDE_ID);
                }

                #endregion
                
                tfButtons   = m_ProfileUI.Find("Header_Title_PlayerProfile/Content_Btn_Header");
                
                m_BtnCtr.AddButton(m_strNameChangeBtn, tfButtons.Find(m_strNameChangeBtn).gameObject, _PushButton);
                m_BtnCtr.AddButton(m_strBirthdayChangeBtn, tfButtons.Find(m_strBirthdayChangeBtn).gameObject, _PushButton);
                m_BtnCtr.AddButton(m_strMessageRewriteBtn, tfButtons.Find(m_strMessageRewriteBtn).gameObject, _PushButton);
                
                tfButtons   = m_ProfileUI.Find("Content_PlayerProfile_List/List_PlayerProfile/Base");
                
                m_BtnCtr.AddButton(m_strSexChangeBtn, tfButtons.Find("Symbol_Mark_Sex/Btn_Change").gameObject, _PushButton);
                m_BtnCtr.AddButton(m_strIDCopyBtn, tfButtons.Find("Symbol_Mark_PlayerID/Player_ID/Btn_Id_Copy").gameObject, _PushButton);
            }

            m_Input = new CInput();
                    
            // The profile stays hidden until PLAYER_GETS_RES finds that no request is in flight.
            m_ProfileUI.gameObject.SetActive(false);
            
	        m_Mode      = MODE.PLAYER_GETS_REQ;
        }


        private void Update()
        {
            switch(m_Mode)
            {
                // Sends no request itself. It only moves on to the wait state.
                case MODE.PLAYER_GETS_REQ:
                    m_Mode  = MODE.PLAYER_GETS_RES;
                    break;

                case MODE.PLAYER_GETS_RES:
                    if(!CNetworkRequest.isStatusConnecting)
                    {
                        m_ProfileUI.gameObject.SetActive(true);

                        #region _BirthDay not record._

                        System.DateTime bd = CGameWork.m_PlayerData.m_BirthDay;
                        // The birthday button is hidden unless the stored birthday equals this
                        // exact sentinel date-time to the second, so the button stays usable only
                        // while that value is stored. SetUI reads the same active state to choose
                        // between dashes and the real day and month.
                        if ( !(bd.Year == 1970 && bd.Month == 1 && bd.Day == 1 && bd.Hour == 0 && bd.Minute == 0 && bd.Second == 0))
                        {
                            m_BtnCtr.GetButtonObj(m_strBirthdayChangeBtn).SetActive(false);
                        }

                        #endregion
                        
                        // Rebuilt before SetUI so any edit starts from the freshly displayed
                        // values.
                        m_PlayerSets    = new CPlayerSets(CGameWork.m_PlayerData);

                        SetUI();
                        m_Mode      = MODE.MAIN;
                    }
                    break;
                    
                case MODE.MAIN:
                    m_BtnCtr.Update();
                    break;

                // Polled each frame until the dialog closes. If the dialog reports a change while
                // a request is still in flight, the mode stays unchanged and the send is retried
                // next frame. A close with no change returns to MAIN without a request.
                case MODE.NAME_CHANGE:
                    if(m_NameChange.IsClose())
                    {
                        if(m_NameChange.IsChanged())
                        {
                            if(!CNetworkRequest.isStatusConnecting)
                            {
                                m_PlayerSets.m_strName  = m_NameChange.GetName();
                                
                                // Sends the new name together with the current message. The second
                                // and fourth arguments carry -1 and an empty string.
                                CNetworkRequest.ReqApiPlayerSets(
                                    m_PlayerSets.m_strName,
                                    -1,
                                    m_PlayerSets.m_strMessage,
                                    ""
                                );
                                
                                m_bNameChange   = true;

                                m_Mode      = MODE.PLAYER_SETS_RES;
                            }
                        }
                        else
                        {
                            m_Mode      = MODE.MAIN;
                        }
                    }
                    break;

                case MODE.MESSAGE_REWRITE:
                    if(m_MessageRewrite.IsClose())
                    {
                        if(m_MessageRewrite.IsChanged())
                        {
                            if(!CNetworkRequest.isStatusConnecting)
                            {
                                m_PlayerSets.m_strMessage   = m_MessageRewrite.GetMessage();

                                // Unlike the name path, the name argument is empty here and only
                                // the message is filled.
                                CNetworkRequest.ReqApiPlayerSets(
                                    "",
                                    -1,
                                    m_PlayerSets.m_strMessage,
                                    ""
                                );

                                m_bMessageRewrite   = true;

                                m_Mode      = MODE.PLAYER_SETS_RES;
                            }
                        }
                        else
                        {
                            m_Mode      = MODE.MAIN;
                        }
                    }
                    break;

                case MODE.BIRTHDAY_INPUT:
                    if(m_BirthdayInput.IsClose())
                    {
                        if(m_BirthdayInput.IsChanged())
                        {
                            if(!CNetworkRequest.isStatusConnecting)
                            {
                                var M = m_BirthdayInput.GetMonth();
                                var D = m_BirthdayInput.GetDay();
                                // The result of UpdateMonthDay is not checked. If the month and
                                // day fail to parse, the previous m_strBirthDay is sent.
                                m_PlayerSets.UpdateMonthDay(M, D);

                                CNetworkRequest.ReqApiPlayerSets(
                                    "",
                                    -1,
                                    m_PlayerSets.m_strMessage,
                                    m_PlayerSets.m_strBirthDay
                                );

                                m_bBitrhdayInput    = true;

                                m_Mode      = MODE.PLAYER_SETS_RES;
                            }
                        }
                        else
                        {
                            m_Mode      = MODE.MAIN;
                        }
                    }
                    break;

                // Waits for the request to finish. On success, the flag that was set selects the
                // follow-up. Name and message changes open their timed notice, and the birthday
                // path shows the input-complete window.
                case MODE.PLAYER_SETS_RES:
                    if(!CNetworkRequest.isStatusConnecting)
                    {
                        if(!CNetworkRequest.isStatusError)
                        {
                            if(m_bNameChange)
                            {
                                m_bNameChange = false;
                                
                                m_Changed   = m_lstUI[7].gameObject.GetComponent<CPlayerProfileChanged>();
                                m_Changed.Open();
                                m_Mode  = MODE.CHANGED;
                            }
                            else if(m_bMessageRewrite)
                            {
                                m_bMessageRewrite   = false;
                                
                                m_Changed   = m_lstUI[6].gameObject.GetComponent<CPlayerProfileChanged>();
                                m_Changed.Open();
                                m_Mode  = MODE.CHANGED;
                            }
                            else if(m_bBitrhdayInput)
                            {
                                m_bBitrhdayInput    = false;

                                // The input-complete window has no timer. It stays up until the
                                // next touch in TOUCH_WAIT.
                                m_lstUI[4].gameObject.SetActive(true);
                                m_Mode  = MODE.TOUCH_WAIT;
                            }
                        }
                        else
                        {
                            // On error, every pending flag is cleared and the screen reloads.
                            // m_PlayerSets is then rebuilt from m_PlayerData, which drops the
                            // local edit.
                            m_bNameChange       = false;
                            m_bMessageRewrite   = false;
                            m_bBitrhdayInput    = false;
                            m_Mode              = MODE.PLAYER_GETS_RES;
                        }
                    }
                    break;

                case MODE.TOUCH_WAIT:
                    if(m_Input.IsTouchStart())
                    {
                        m_lstUI[4].gameObject.SetActive(false);
                        m_Mode      = MODE.PLAYER_GETS_RES;
                    }
                    break;

                // Waits for whichever notice was stored in m_Changed to finish fading out, then
                // refreshes the screen.
                case MODE.CHANGED:
                    if(m_Changed.IsEnd())
                    {
                        m_Mode  = MODE.PLAYER_GETS_RES;
                    }
                    break;
            }
        }


        /// <summary>
        /// Snapshot of the player's name, sex, message and birthday, used to fill the player-sets
        /// request arguments.
        /// </summary>
        public class CPlayerSets
        {
            public string     m_strName;
            public int        m_Sex;
            public string     m_strMessage;
            public string     m_strBirthDay;
            public System.DateTime m_BirthDay;

            public CPlayerSets(CPlayerData data)
            {
                m_strName   = data.m_Name;
                m_Sex       = data.m_Sex;
                m_strMessage= data.m_Message;
                m_BirthDay  = data.m_BirthDay;

                // The year comes first without padding, then a two-digit month and day and a
                // two-digit time. For example, month 3, day 7 at midnight gives a string ending in
                // "-03-07 00:00:00".
                m_strBirthDay   = string.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
                    m_BirthDay.Year, m_BirthDay.Month, m_BirthDay.Day,
                    m_BirthDay.Hour, m_BirthDay.Minute, m_BirthDay.Second);
            }

            /// <summary>
            /// Rebuilds the birthday from a fixed year, the given month and day, and the stored
            /// time of day. Both fields change only if CTime.TryGetDate accepts the string;
            /// otherwise they keep their old values. The return value reports which case happened.
            /// </summary>
            public bool UpdateMonthDay(int month, int day)
            {
                var str = string.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
                    2020, month, day, m_BirthDay.Hour, m_BirthDay.Minute, m_BirthDay.Second);
                bool ret = CTime.TryGetDate(str, out System.DateTime out_date);
                if(ret)
                {
                    m_strBirthDay = str;
                    m_BirthDay = out_date;
                }
                return ret;
            }
        }


        /// <summary>
        /// PLAYER_GETS_REQ and PLAYER_GETS_RES load and display the profile. MAIN takes button
        /// input. The three edit modes poll their dialogs. PLAYER_SETS_RES waits for the save.
        /// TOUCH_WAIT and CHANGED wait for a notice to finish.
        /// </summary>
        private enum MODE
        {
            PLAYER_GETS_REQ,
            PLAYER_GETS_RES,
            MAIN,
            NAME_CHANGE,
            MESSAGE_REWRITE,
            BIRTHDAY_INPUT,
            PLAYER_SETS_RES,
            TOUCH_WAIT,
            CHANGED,
        }


        /// <summary>
        /// Dispatches on the key the button was registered with. Keys that match no case are
        /// ignored.
        /// </summary>
        private void _PushButton(CButton i_Btn)
        {
            string  BtnKey  = i_Btn.m_Key;
            
            switch(BtnKey)
            {
                case m_strBackBtn:
                    CSound.PlaySE(CSnddef.SE_SELECT);
                    // Plays the select sound and passes 0 to CHomeTop.SceneSetting.
                    CHomeTop.SceneSetting(0);
                    break;
                    
                case m_strGuideBtn:
                    CGuideWindow.Create(GENERAL_GUIDE_ID);
                    CSound.PlaySE(CSnddef.SE_OK);
                    break;

                case m_strNameChangeBtn:
                    // Each edit dialog opens with the current stored value. Update then polls that
                    // dialog in the mode set on the next line.
                    m_NameChange.Open(CGameWork.m_PlayerData.m_Name);
                    m_Mode = MODE.NAME_CHANGE;
                    break;

                case m_strBirthdayChangeBtn:
                    m_BirthdayInput.Open(CGameWork.m_PlayerData.m_BirthDay);
                    m_Mode = MODE.BIRTHDAY_INPUT;
                    break;

                case m_strMessageRewriteBtn:
                    m_MessageRewrite.Open(CGameWork.m_PlayerData.m_Message);
                    m_Mode = MODE.MESSAGE_REWRITE;
                    break;

                case m_strSexChangeBtn:
                    // The guard stops a toggle while a request is in flight or outside MAIN. m_Sex
                    // ^= 1 flips 0 to 1 and 1 to 0. The new value is written into
                    // CGameWork.m_PlayerData before the request, so SetUI draws the new sex when
                    // PLAYER_GETS_RES runs, with no notice step.
                    if(!CNetworkRequest.isStatusConnecting && m_Mode == MODE.MAIN)
                    {
                        CSound.PlaySE(CSnddef.SE_OK);

                        m_PlayerSets.m_Sex ^= 1;
                        CGameWork.m_PlayerData.m_Sex = m_PlayerSets.m_Sex;

                        CNetworkRequest.ReqApiPlayerSets(
                            "",
                            m_PlayerSets.m_Sex,
                            m_PlayerSets.m_strMessage,
                            ""
                        );

                        CHome.SetPlayerImage();
                        
                        m_Mode      = MODE.PLAYER_GETS_RES;
                    }
                    break;
                    
                case m_strIDCopyBtn:
                    CSound.PlaySE(CSnddef.SE_OK);
                    // The ID is zero-padded to ten digits, so 12345 becomes "0000012345", the same
                    // text SetUI shows.
                    GUIUtility.systemCopyBuffer = CGameWork.m_PlayerData.m_PlayerShortID.ToString("0000000000");
                    m_Changed   = m_lstUI[5].gameObject.GetComponent<CPlayerProfileChanged>();
                    m_Changed.Open();
                    m_Mode  = MODE.CHANGED;
                    break;
                    
                default:
                    break;
            }
        }
        /// <summary>
        /// Fills every profile field from CGameWork.m_PlayerData and the item, character and
        /// fragment lists. It runs on first display and again after each edit or error, so all
        /// writes must be safe to repeat.
        /// </summary>
        void SetUI()
        {
            CPlayerData data = CGameWork.m_PlayerData;
            // An m_Sex value of 0 selects the male bust-up and label; any other value selects the
            // female ones.
            bool sex_flag = data.m_Sex == 0;

            // Both illustration bundles are checked whatever the current sex, so a later toggle
            // can load either sprite.
            CheckOpenAssetBundle("frb_mplayer_001_illust.arc");
            CheckOpenAssetBundle("frb_wplayer_001_illust.arc");
            
            #region Common.

            string  strResPath  =  sex_flag ? "frb_mplayer_001/frb_mplayer_001_bustup01.png": "frb_wplayer_001/frb_wplayer_001_bustup01.png";
            
            m_MainUI.Find("Object_PlayerProfile/Character_PlayerProfile/Character_bustup/Character_image").gameObject.GetComponent<Image>().sprite  = 
                CResource.LoadSpriteCreate(strResPath, UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1f);
            
            Transform   tfBase  = m_ProfileUI.Find("Content_PlayerProfile_List/List_PlayerProfile/Base");

            {
                TextMeshProUGUI txtmp   = tfBase.Find("NameUnderLine/Text_Player_Name").gameObject.GetComponent<TextMeshProUGUI>();
                txtmp.text      = data.m_Name;
                txtmp.richText  = false;
            }

            tfBase.Find("Symbol_Mark_Sex/Text_Sex/Text_Male").gameObject.SetActive(sex_flag);
            tfBase.Find("Symbol_Mark_Sex/Text_Sex/Text_Female").gameObject.SetActive(!sex_flag);
            
            #endregion
            
            #region Top.
            
            // The button is active only while no birthday is recorded (see PLAYER_GETS_RES), so
            // dashes stand in for the day and month.
            if( m_BtnCtr.GetButtonObj(m_strBirthdayChangeBtn).activeSelf)
            {
                tfBase.Find("Symbol_Mark_Birthday/Text_Day").GetComponent<TextMeshProUGUI>().text = "－";
                tfBase.Find("Symbol_Mark_Birthday/Text_Month").GetComponent<TextMeshProUGUI>().text = "－";
            }
            else
            {
                tfBase.Find("Symbol_Mark_Birthday/Text_Day").GetComponent<TextMeshProUGUI>().text = data.m_BirthDay.Day.ToString();
                tfBase.Find("Symbol_Mark_Birthday/Text_Month").GetComponent<TextMeshProUGUI>().text = data.m_BirthDay.Month.ToString();
            }
            // One-time tweak guarded by m_bAdjusted: word wrapping on the message text is turned
            // off only on the first call.
            if(!m_bAdjusted)
            {
                tfBase.Find("MessageArea/Text_Message").gameObject.GetComponent<TextMeshProUGUI>().enableWordWrapping   = false;
            }
            {
                TextMeshProUGUI txtmp   = tfBase.Find("MessageArea/Text_Message").gameObject.GetComponent<TextMeshProUGUI>();
                txtmp.text      = data.m_Message;
                txtmp.richText  = false;
            }
            tfBase.Find("Text_Lv/Text_Lv_Count").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}/{1}", data.m_Rank, data.m_RankMax);
            
            // The bar shows progress within the current rank. For example, if the current rank
            // needs 1000 exp, the next rank needs 1500 and the player has 1200, then ExpOld is
            // 200, ExpMax is 500, the fill is 0.4 and the remaining text is 300.
            if(data.m_Rank < data.m_RankMax)
            {
                DHeroRankData   HeroRank        = DHeroRank.GetData(data.m_Rank + "");
                DHeroRankData   NextHeroRank    = DHeroRank.GetData((data.m_Rank + 1) + "");

                long            ExpOld          = data.m_RankExp - HeroRank.m_lReqExp;
                long            ExpMax          = NextHeroRank.m_lReqExp - HeroRank.m_lReqExp;
                // A zero span between ranks gives an empty bar instead of dividing by zero.
                tfBase.Find("Text_Lv/Exp_Info/Fill_Exp").gameObject.GetComponent<Image>().fillAmount    = ExpMax == 0 ? 0 : (float)ExpOld / ExpMax;
                tfBase.Find("Text_Lv/Exp_Info/Next_Exp/Txt_Exp_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(NextHeroRank.m_lReqExp - data.m_RankExp);
            }
            else
            {
                // At or above the rank cap, the bar is full and the remaining exp is "0", with no
                // rank lookup.
                tfBase.Find("Text_Lv/Exp_Info/Fill_Exp").gameObject.GetComponent<Image>().fillAmount    = 1;
                tfBase.Find("Text_Lv/Exp_Info/Next_Exp/Txt_Exp_Num").gameObject.GetComponent<TextMeshProUGUI>().text    = "0";
            }

            GameObject  objPlayerID     = tfBase.Find("Symbol_Mark_PlayerID/Player_ID/Num_Id").gameObject;
            if(!m_bAdjusted)
            {
                // The ID field is narrowed by 24 units only once. Repeating this on later calls
                // would keep shrinking it.
                RectTransform   rect    = objPlayerID.GetComponent<RectTransform>();
                rect.sizeDelta          = new Vector2(rect.sizeDelta.x - 24f, rect.sizeDelta.y);
            }
            TextMeshProUGUI txtmpPlayerID   = objPlayerID.GetComponent<TextMeshProUGUI>();
            if(!m_bAdjusted)
            {
                txtmpPlayerID.overflowMode  = TextOverflowModes.Ellipsis;

            }
            txtmpPlayerID.text  = data.m_PlayerShortID.ToString("0000000000");
            
            #endregion
            
            Transform   tfContent;

            tfContent   = tfBase.Find("PlayerProfile_Status/Scroll View/Viewport/Content");

            // Counts come from the current sizes of the character and fragment lists. The fragment
            // capacity is read from DConstDef.
            tfContent.Find("Status_Chara_Count/Text_Chara_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text    = CString.ChangeCommaNumberL(CCharacters.m_lstParam.Count);
            
            long    lFragmentCapacity   = DConstDef.GetData("player_fragment_possession_max").GetInteger(300);
            tfContent.Find("Status_Fragment_Count/Text_Fragment_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text  = string.Format("{0}/{1}", CFragments.m_ListParam.Count, lFragmentCapacity);
            
            tfContent.Find("Status_Stone_1/Text_Stone_1_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text             = CString.ChangeCommaNumberL(data.m_PaidStones);
            tfContent.Find("Status_Stone_2/Text_Stone_2_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text             = CString.ChangeCommaNumberL(data.m_ExtraStones);
            tfContent.Find("Status_Stone_3/Text_Stone_3_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text             = CString.ChangeCommaNumberL(data.m_GameStones);
            
            tfContent.Find("Status_Money/Text_Money_Count").gameObject.GetComponent<TextMeshProUGUI>().text                         = "ＯＰ";
            tfContent.Find("Status_Money/Text_Money_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text                  = CString.ChangeCommaNumberL(data.m_Coins);
            
            tfContent.Find("Status_Item_1/Text_Item_1_Count").gameObject.GetComponent<TextMeshProUGUI>().text                       = "リソースキューブ";
            
            long    lItemCount1 = 0;
            // Takes the count of the first possession entry with this ID. If no entry matches, the
            // count stays 0.
            foreach(var item in CGameWork.m_PossessionItems)
			{
				if(item.m_Data.m_sID == "mat03030001")
				{
					lItemCount1     = item.m_Count;
					break;
				}
			}
            
            tfContent.Find("Status_Item_1/Text_Item_1_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text                = CString.ChangeCommaNumberL(lItemCount1);
            
            tfContent.Find("Status_Item_2/Text_Item_2_Count").gameObject.GetComponent<TextMeshProUGUI>().text                       = "レアキューブ";
            
            long    lItemCount2 = 0;
            foreach(var item in CGameWork.m_PossessionItems)
			{
				if(item.m_Data.m_sID == "mat03050001")
                {
					lItemCount2     = item.m_Count;
					break;
				}
			}
            
            tfContent.Find("Status_Item_2/Text_Item_2_Count_Number").gameObject.GetComponent<TextMeshProUGUI>().text              = CString.ChangeCommaNumberL(lItemCount2);
            
            tfBase.Find("Login_Line/Text_Total_Login/Text_Total_Login_Day_Count").gameObject.GetComponent<TextMeshProUGUI>().text =
                string.Format("{0}日", data.m_LoginTotalDays);
            // With zero days until the next bonus, the whole line is hidden. The count below is
            // still written.
            tfBase.Find("Login_Line/Text_Next_Login_Bonus").gameObject.SetActive(data.m_NextLoginBonusDays != 0);
            tfBase.Find("Login_Line/Text_Next_Login_Bonus/Text_Next_Login_Day_Count").gameObject.GetComponent<TextMeshProUGUI>().text    =
                string.Format("{0}日", data.m_NextLoginBonusDays);
            // Set last so the one-time layout tweaks above run only on the first call.
            m_bAdjusted = true;
        }
    }
}
