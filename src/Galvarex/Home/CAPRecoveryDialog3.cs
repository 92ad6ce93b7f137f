/*
 * A Unity dialog that lets the player spend stones to restore AP, either with plus/minus buttons
 * or with a slider, and then sends one cure request to the server. Init must run first to bind the
 * canvas and read the tuning values. Open then resets the selection from the shared player data
 * and enters START, and Start registers the four buttons. Update moves through START, MAIN and
 * API_RES: MAIN is the only state that accepts input, and API_RES waits for the request before
 * deducting stones locally. The caller polls IsEnd, IsCancel and IsRecovery, then reads the before
 * and after AP.
 */
namespace Galvarex.Home
{
    public class CAPRecoveryDialog3 : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Update's state machine. START does one-frame setup, MAIN handles selection, and API_RES
        /// waits for the network request to finish; NONE is only the default before Open.
        /// </summary>
        private enum MODE
        {
            NONE = 0,
            START,
            MAIN,
            API_RES,
        }
        private MODE m_Mode;

        private Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
        private const string m_strCancelBtn = "button_cancel";
        private const string m_strRecoveryBtn = "button_recovery";
        private const string m_strPlusBtn = "Btn_tuning_plus";
        private const string m_strMinusBtn = "Btn_tuning_minus";
        private Obdanor.Feature.CButton m_CancelBtn;
        private UnityEngine.Transform m_Canvas; // Canvas

        private TMPro.TextMeshProUGUI m_tmpNumRecovery;
        private UnityEngine.UI.Image m_imgGauge;

        private TMPro.TextMeshProUGUI m_tmpCount;
        private UnityEngine.UI.Slider m_Slider;
        /// <summary>
        /// Last slider position Update has handled, in steps of NEED_STONE. Every code path that
        /// sets the slider also sets this field, so MAIN does not treat its own write as a user
        /// change.
        /// </summary>
        private int m_SliderOld;
        /// <summary>
        /// AP_LIMIT and NEED_STONE are copied from CAPRecovery in Init. STONE_RECOVERY_VALUE is the
        /// AP gained per NEED_STONE stones, and keeps 100 unless the const data overrides it.
        /// </summary>
        private int AP_LIMIT = 0;
        private int NEED_STONE = 0;
        private int STONE_RECOVERY_VALUE = 100;

        /// <summary>
        /// Starts as the player's total stones, and Open then caps it to the number needed to reach
        /// AP_LIMIT.
        /// </summary>
        private long m_HaveStone;
        private long m_UsableStone;
        /// <summary>
        /// Largest stone count the plus buttons may reach: m_HaveStone rounded down to a multiple
        /// of NEED_STONE.
        /// </summary>
        private long m_UsableMax;
        /// <summary>
        /// Stones selected for spending, in stones rather than steps. Each path moves it by
        /// NEED_STONE, so it stays a multiple of it; the step count is m_Count / NEED_STONE.
        /// </summary>
        private int m_Count;
        private bool m_bLongPush = false;

        private enum RESULT
        {
            NONE = 0,
            CANCEL,
            RECOVERY
        }
        /// <summary>
        /// Reset to NONE by Open. Once it is set, _PushButton ignores further presses.
        /// </summary>
        private RESULT m_Result = RESULT.NONE;

        /// <summary>
        /// AP values recorded when the recovery request is sent, for the caller to read after
        /// IsRecovery.
        /// </summary>
        private int m_BeforeAP;
        private int m_AfterAP;

        /// <summary>
        /// True for both cancel and recovery, so callers check IsCancel or IsRecovery after this.
        /// </summary>
        public bool IsEnd()
        {
            return m_Result != RESULT.NONE;
        }

        public bool IsCancel()
        {
            return m_Result == RESULT.CANCEL;
        }

        public bool IsRecovery()
        {
            return m_Result == RESULT.RECOVERY;
        }

        // AP
        public int GetBeforeAP()
        {
            return m_BeforeAP;
        }
        public int GetAfterAP()
        {
            return m_AfterAP;
        }


        /// <summary>
        /// Must be called before Open, because it sets the recovery value that Open and every count
        /// calculation divide and multiply by.
        /// </summary>
        public void Init(UnityEngine.Transform canvas)
        {
            m_Canvas = canvas;
            m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<UnityEngine.RectTransform>());

            AP_LIMIT = CAPRecovery.AP_LIMIT;
            NEED_STONE = CAPRecovery.NEED_STONE;
            {
                Galvarex.MD.DConstDefData data = Galvarex.MD.DConstDef.GetData("stone_ap_cure");
                if (data != null)
                {
                    // The current value, 100 by default, is passed to GetInteger, so the default
                    // stays in place if the data does not supply one.
                    STONE_RECOVERY_VALUE = (int)data.GetInteger(STONE_RECOVERY_VALUE);
                }
            }

            var param = Galvarex.MD.DItemIllusionStone.GetData("f_stn_01");
            UnityEngine.Transform pParentRoot = transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Icon_Item_160x160");
            // The banner may use either the 160x160 reward icon or an older icon layout. If the
            // first is present, it is filled through CIconUtility and its animation and item box
            // are turned off. Otherwise, the sprite is loaded straight into the older layout's
            // image.
            if (pParentRoot != null)
            {
                Galvarex.Game.CIconUtility.ChangeRewardToStone160x160(pParentRoot, param);
                pParentRoot.gameObject.GetComponent<UnityEngine.Animator>().enabled = false;
                pParentRoot.Find("Image/ItemBox").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Icon_AP_Recovery_Item/Image/Img_Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("Item/" + param.m_sIconImg + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f);
            }

            UnityEngine.GameObject fillDamage = transform.Find("window/Dialog_AP_Gauge/APInfo/FillDamage").gameObject;
            UnityEngine.GameObject fill = transform.Find("window/Dialog_AP_Gauge/APInfo/Fill").gameObject;
            // Moves FillDamage to Fill's place in the sibling order, which decides which of the
            // two overlapping gauge images is drawn over the other.
            fillDamage.transform.SetSiblingIndex(fill.transform.GetSiblingIndex());
        }

        /// <summary>
        /// Resets all selection state from the current player data, so the dialog can be reopened
        /// for another use.
        /// </summary>
        public void Open()
        {
            gameObject.SetActive(true);
            m_bLongPush = false;

            // Paid, extra and game stones together. This full total is what the icon shows, before
            // the cap below.
            m_HaveStone = Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones + Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones + Galvarex.Game.CGameWork.m_PlayerData.m_GameStones;

            UnityEngine.Transform pParentRoot = transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Icon_Item_160x160");
            if (pParentRoot != null)
            {
                Galvarex.Game.CIconUtility.SetRewardIconPossession(pParentRoot, 0L, m_HaveStone);

                pParentRoot.Find("Possession_Count").gameObject.SetActive(true);
                pParentRoot.Find("Possession_Count/Text_possession_get").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Icon_AP_Recovery_Item/ItemStock_Count/Text_ItemTotal").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "x" + SelbeDex.CString.ChangeCommaNumberL(m_HaveStone);
            }


            // Stones needed to reach AP_LIMIT, plus one more step when AP is above zero. Example
            // with AP_LIMIT 500, m_Ap 250, STONE_RECOVERY_VALUE 100 and NEED_STONE 5: (250/100)*5
            // = 10, then +5 = 15. A player holding 40 stones is capped to 15, which gives three
            // slider steps.
            int iTmpHave = (AP_LIMIT - Galvarex.Game.CGameWork.m_PlayerData.m_Ap) / STONE_RECOVERY_VALUE * NEED_STONE;
            if (0 < Galvarex.Game.CGameWork.m_PlayerData.m_Ap)
            {
                iTmpHave += NEED_STONE;
            }
            if (iTmpHave < m_HaveStone)
            {
                m_HaveStone = iTmpHave;
            }

            // Integer division rounds down to whole steps. For example, 17 stones with NEED_STONE
            // 5 gives 15.
            m_UsableMax = (m_HaveStone / NEED_STONE) * NEED_STONE;

            transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Current").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_Ap);
            transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Max").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_ApMax);

            m_Count = 0;
            m_tmpNumRecovery = transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Recovery").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            m_tmpNumRecovery.text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_Ap + STONE_RECOVERY_VALUE * m_Count);
            // FillDamage shows the current AP ratio and stays fixed. The Fill gauge set by
            // GaugeUpdate shows the AP after the selected recovery.
            transform.Find("window/Dialog_AP_Gauge/APInfo/FillDamage").gameObject.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)Galvarex.Game.CGameWork.m_PlayerData.m_Ap / (float)Galvarex.Game.CGameWork.m_PlayerData.m_ApMax;
            var pFillObj = transform.Find("window/Dialog_AP_Gauge/APInfo/Fill").gameObject;
            m_imgGauge = pFillObj.GetComponent<UnityEngine.UI.Image>();
            GaugeUpdate();

            m_tmpCount = transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Consume/Text_ConsumeValue").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            m_tmpCount.text = m_Count.ToString();
            m_Slider = transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Banner_Base/AP_Slider/Slider").gameObject.GetComponent<UnityEngine.UI.Slider>();
            m_Slider.minValue = 0;
            // Slider units are steps of NEED_STONE, not stones, so the slider value times
            // NEED_STONE is m_Count.
            m_Slider.maxValue = m_HaveStone / NEED_STONE;
            {
                m_Slider.value = m_SliderOld = m_Count;
            }

            m_Result = RESULT.NONE;
            // START gives Update one frame to set the buttons' interactable state before any input
            // is accepted.
            m_Mode = MODE.START;

            Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OPEN);
        }

        /// <summary>
        /// Unity runs this once, the first time the object is active, which happens through Open.
        /// It registers the cancel, recovery, plus and minus buttons with the controller under
        /// their key strings, which _PushButton later switches on.
        /// </summary>
        void Start()
        {
            var pBackButton = transform.Find("window/Btn/button_cancel").gameObject;
            pBackButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
            m_CancelBtn = m_BtnCtr.AddButton(m_strCancelBtn, pBackButton, new Obdanor.Feature.CButton.OnClickCallBack(_PushButton));
            // The Android back key goes through _BackKey, so it has the same MAIN-only guard as
            // the cancel button.
            m_CancelBtn.SetAndroidBackKey(() =>
            {
                _BackKey();
            });

            var pParentBtn = transform.Find("window/Btn/button_recovery").gameObject;
            pParentBtn.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
            m_BtnCtr.AddButton(m_strRecoveryBtn, pParentBtn, new Obdanor.Feature.CButton.OnClickCallBack(_PushButton));

            var pParent = transform.Find("window/Dialog_AP_Banner/Banner_AP_Recovery_FantasyStone/Banner_Base/AP_Slider");
            var pPlusBtn = m_BtnCtr.AddButton(m_strPlusBtn, pParent.Find(m_strPlusBtn).gameObject,
                _PushButton, null, null, null, _LongPushButton);
            pPlusBtn.m_bLongPressRepeat = true;
            var pMinusBtn = m_BtnCtr.AddButton(m_strMinusBtn, pParent.Find(m_strMinusBtn).gameObject,
                _PushButton, null, null, null, _LongPushButton);
            pMinusBtn.m_bLongPressRepeat = true;
        }

        void Update()
        {
            switch (m_Mode)
            {
                case MODE.START:
                    // If AP is already at the limit, nothing can be added: recovery, plus and the
                    // slider are disabled. Minus stays enabled, but m_Count is 0 so it does
                    // nothing.
                    if (AP_LIMIT <= Galvarex.Game.CGameWork.m_PlayerData.m_Ap)
                    {
                        m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(false);
                        m_BtnCtr.GetButton(m_strPlusBtn).Interactable(false);
                        m_Slider.enabled = false;
                    }
                    m_CancelBtn.PlayAnime(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
                    // m_Count is 0 right after Open, so recovery starts disabled until a step is
                    // chosen.
                    m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(0 != m_Count);
                    m_Mode = MODE.MAIN;
                    break;

                case MODE.MAIN:
                    // Reacts only to a slider move made by the user. The button paths set
                    // m_SliderOld along with the slider value, so they do not trigger this block.
                    if (m_Slider.value != m_SliderOld)
                    {
                        m_SliderOld = (int)m_Slider.value;
                        m_Count = m_SliderOld * NEED_STONE;

                        int iTmpResult = Galvarex.Game.CGameWork.m_PlayerData.m_Ap + (STONE_RECOVERY_VALUE * (m_Count / NEED_STONE));
                        // Steps back one notch if the chosen amount goes past AP_LIMIT by a full
                        // step or more. Example with limit 500, m_Ap 250 and 100 per step: 3 steps
                        // gives 550, an excess of 50, so it is kept. A fourth step would give 650,
                        // an excess of 150, so it is reduced back to 3.
                        if (AP_LIMIT < iTmpResult)
                        {
                            if (STONE_RECOVERY_VALUE <= iTmpResult - AP_LIMIT)
                            {
                                m_Count -= NEED_STONE;
                                m_Slider.value = m_SliderOld = (m_Count / NEED_STONE);
                            }
                        }

                        m_tmpNumRecovery.text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_Ap + (STONE_RECOVERY_VALUE * (m_Count / NEED_STONE)));
                        GaugeUpdate();

                        m_tmpCount.text = m_Count.ToString();
                        m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(0 != m_Count);
                    }
                    // The button controller is only updated in MAIN, so button input is handled
                    // only while selection is open.
                    m_BtnCtr.Update();
                    break;

                case MODE.API_RES:
                    // Waits until the cure request is no longer in progress, then applies the cost
                    // to the local player data and closes the dialog.
                    if (Galvarex.Network.CNetworkRequest.isStatusConnecting == false)
                    {
                        // The cost is taken from extra stones first, then game stones, then paid
                        // stones. Example: extra 3, game 10, cost 5. Extra drops to -2, the -2 is
                        // passed on to make game 8, and extra is set to 0.
                        Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones -= m_Count;
                        if (Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones < 0)
                        {
                            Galvarex.Game.CGameWork.m_PlayerData.m_GameStones += Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones;
                            Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones = 0;
                            if (Galvarex.Game.CGameWork.m_PlayerData.m_GameStones < 0)
                            {
                                Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones += Galvarex.Game.CGameWork.m_PlayerData.m_GameStones;
                                Galvarex.Game.CGameWork.m_PlayerData.m_GameStones = 0;
                            }
                        }
                        m_Result = RESULT.RECOVERY;
                        gameObject.SetActive(false);
                    }
                    break;
            }
        }

        private void _BackKey()
        {
            // Ignored in START and API_RES, so the dialog cannot be cancelled while a request is
            // in progress.
            if (m_Mode != MODE.MAIN)
            {
                return;
            }

            Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_CANCEL);
            m_Result = RESULT.CANCEL;
            gameObject.SetActive(false);
        }

        private void _PushButton(Obdanor.Feature.CButton i_Btn)
        {
            // When m_bLongPush is set, the next press is swallowed and the flag is cleared.
            if (m_bLongPush == true)
            {
                m_bLongPush = false;
                return;
            }

            if (m_Mode != MODE.MAIN)
            {
                return;
            }
            // After a result is chosen, further presses in the same frame have no effect.
            if (m_Result != RESULT.NONE)
            {
                return;
            }

            switch (i_Btn.m_Key)
            {
                case m_strCancelBtn:
                    _BackKey();
                    break;

                case m_strRecoveryBtn:
                    {
                        {
                            // If a request is already in progress, the press is ignored with no
                            // sound, and the player can press again.
                            if (Galvarex.Network.CNetworkRequest.isStatusConnecting == false)
                            {
                                m_BeforeAP = Galvarex.Game.CGameWork.m_PlayerData.m_Ap;
                                // Recorded before the request is sent: the steps chosen times
                                // STONE_RECOVERY_VALUE are added to the current AP.
                                m_AfterAP = m_BeforeAP + (m_Count / NEED_STONE) * STONE_RECOVERY_VALUE;

                                System.Collections.Generic.List<Galvarex.Network.CNetworkRequest.CItemCureParam> dummy = new System.Collections.Generic.List<Galvarex.Network.CNetworkRequest.CItemCureParam>();
                                Galvarex.Network.CNetworkRequest.ReqApiItemCure(m_Count, dummy);
                                Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OK);
                                // Changing to API_RES blocks every button through the MAIN guard
                                // above, so the request cannot be sent twice.
                                m_Mode = MODE.API_RES;
                            }
                        }
                    }
                    break;

                default:
                    int tmpOld = m_Count;
                    if (i_Btn.m_Key == m_strPlusBtn)
                    {
                        // Plus adds a step only while stones remain within m_UsableMax and the AP
                        // before this step is still below AP_LIMIT. The last step may therefore go
                        // past the limit, by less than one step's value as long as the start AP is
                        // a whole number of steps from it.
                        if ((m_Count < m_UsableMax) && (Galvarex.Game.CGameWork.m_PlayerData.m_Ap + ((m_Count / NEED_STONE) * STONE_RECOVERY_VALUE) < AP_LIMIT))
                        {
                            m_Count += NEED_STONE;
                        }
                    }
                    else if (i_Btn.m_Key == m_strMinusBtn)
                    {
                        if (0 < m_Count)
                        {
                            m_Count -= NEED_STONE;
                        }
                    }

                    // The select sound plays only when the count actually changed, so pressing at
                    // either end makes no sound.
                    if (tmpOld != m_Count)
                    {
                        Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_SELECT);
                    }
                    m_tmpNumRecovery.text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_Ap + (STONE_RECOVERY_VALUE * (m_Count / NEED_STONE)));
                    GaugeUpdate();

                    m_tmpCount.text = m_Count.ToString();
                    {
                        // The slider and m_SliderOld are kept in step so that Update's MAIN branch
                        // sees no change.
                        m_Slider.value = m_SliderOld = (m_Count / NEED_STONE);
                    }

                    m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(0 != m_Count);
                    break;
            }

            return;
        }

        /// <summary>
        /// Runs for long presses on plus or minus, and uses the same limits and display refresh as
        /// the default branch of _PushButton. Unlike that branch, it has no mode or result guard.
        /// </summary>
        private void _LongPushButton(Obdanor.Feature.CButton i_Btn)
        {
            int tmpOld = m_Count;
            if (i_Btn.m_Key == m_strPlusBtn)
            {
                if ((m_Count < m_UsableMax) && (Galvarex.Game.CGameWork.m_PlayerData.m_Ap + ((m_Count / NEED_STONE) * STONE_RECOVERY_VALUE) < AP_LIMIT))
                {
                    m_Count += NEED_STONE;
                }
            }
            else if (i_Btn.m_Key == m_strMinusBtn)
            {
                if (0 < m_Count)
                {
                    m_Count -= NEED_STONE;
                }
            }

            if (tmpOld != m_Count)
            {
                Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_SELECT);
            }
            m_tmpNumRecovery.text = SelbeDex.CString.ChangeCommaNumberL(Galvarex.Game.CGameWork.m_PlayerData.m_Ap + (STONE_RECOVERY_VALUE * (m_Count / NEED_STONE)));
            GaugeUpdate();

            m_tmpCount.text = m_Count.ToString();
            {
                m_Slider.value = m_SliderOld = (m_Count / NEED_STONE);
            }

            m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(0 != m_Count);
        }

        /// <summary>
        /// Fills the gauge with AP after recovery divided by m_ApMax. Example: m_Ap 250, 2 steps of
        /// 100 and m_ApMax 500 gives 450/500 = 0.9. Values above m_ApMax give a ratio above 1.
        /// </summary>
        private void GaugeUpdate()
        {
            float fTmp = (Galvarex.Game.CGameWork.m_PlayerData.m_Ap + (STONE_RECOVERY_VALUE * (m_Count / NEED_STONE)));
            m_imgGauge.fillAmount = fTmp / Galvarex.Game.CGameWork.m_PlayerData.m_ApMax;
        }
    }
}
