/*
 * Drives the home screen's game settings page. It loads the settings prefabs and registers every
 * tab, step, toggle and swipe button with one CButtonCtr, whose single callback is _PushButton,
 * then mirrors the values in CGameWork.m_OptionData onto sliders and on/off switch pairs. A change
 * flows from a button or slider into m_OptionData, then to CSound for audio values, then back to
 * the widgets. Sound, graphics and text changes are stored locally with CGameWork.SaveOptionData,
 * while fragment-lock and notification toggles are sent with ReqApiOptionSet through a coroutine
 * that blocks taps until the request ends. Update drives the button controller, a preview sentence
 * that types itself out at the chosen speed, and a refresh of the favourite-character icon. Start
 * must run first, since it fills every field the handlers read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;
using TMPro;
using Galvarex;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;
using Galvarex.Network;

namespace Galvarex.Home
{
    /// <summary>
    /// MonoBehaviour behind the settings page. m_Canvas receives the main settings prefab and is
    /// the area the button controller is initialised on, and m_SafeArea holds the title, swipe
    /// cursor and back button.
    /// </summary>
    public class CHomeGameSetting : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Tab indices. The numeric values index TabBtnKey and m_SettingInfoTrans, and Max is the
        /// count (5) used to size and loop over them, so a new tab must go before Max and needs
        /// matching entries in both.
        /// </summary>
        public enum ETab
        {
            Sound = 0,
            Graphics,		// グラフィック.
            Text,		    // テキスト.
            System,		    // システム.
            Notification,	// 通知.
            Max,
        };

        /// <summary>
        /// Button keys for the tab buttons, in ETab order. SelectTab and _PushButton look buttons
        /// up by TabBtnKey[(int)tab], so reordering this array without the enum would switch the
        /// wrong tab.
        /// </summary>
        readonly string[] TabBtnKey = new string[]
        {
            "TabSoundBtnKey",			// 0.サウンド
            "TabGraphicsBtnKey",		// 1.グラフィックス
            "TabTextBtnKey",			// 2.テキスト
            "TabSystemBtnKey",			// 3.システム
            "TabNotificationBtnKey",	// 4.通知
        };

        /// <summary>
        /// Key strings identify buttons in m_BtnCtr, and _PushButton compares i_Btn.m_Key against
        /// them, so each key must differ from every other key on the page.
        /// </summary>
        private const string BackBtnKey = "BackBtnKey";
        private const string InitialSettingBtnKey = "InitialSettingBtnKey";

        [SerializeField] Transform m_Canvas;
        [SerializeField] Transform m_SafeArea;
        Transform m_GameSettingTrans;
        Transform m_TitleTrans;
        /// <summary>
        /// Tab content panels, one per ETab value, filled in Start and shown or hidden by
        /// SelectTab.
        /// </summary>
        Transform[] m_SettingInfoTrans = new Transform[(int)ETab.Max];
        Transform m_SwipeCursorTrans;
        Transform m_BackBtnTrans;
        /// <summary>
        /// Icon of the favourite character. It is also registered as a button, and
        /// SetGraphicCharacter redraws it.
        /// </summary>
        Transform m_CharaIconTrans;

        /// <summary>
        /// Single controller that owns every button on the page. Update must call its Update each
        /// frame, and _PushButton receives all its presses.
        /// </summary>
        CButtonCtr m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// Volume sliders run from 0 to 10 and show the 0-to-1 volumes from m_OptionData times ten,
		/// so 0.5 is shown as 5.
		/// </summary>
		Slider m_BgmSlider;
		Slider m_SeSlider;
		Slider m_VoiceSlider;
		/// <summary>
		/// Text sliders hold the integer speed and wait levels from m_OptionData directly, and the
		/// step buttons clamp them to 0..10.
		/// </summary>
		Slider m_TextSpeedSlider;
		Slider m_AutoSpeedSlider;
		Slider m_AutoWaitSlider;

		/// <summary>
		/// Keys for the arrows of the swipe cursor, which step through the tabs in _PushButton.
		/// </summary>
		const string SwipeLeftBtnKey = "SwipeLeftBtnKey";
		const string SwipeRightBtnKey = "SwipeRightBtnKey";

		// サウンド.
		const string BgmPlusBtnKey = "BgmPlusBtnKey";
		const string BgmMinusBtnKey = "BgmMinusBtnKey";
		const string SePlusBtnKey = "SePlusBtnKey";
		const string SeMinusBtnKey = "SeMinusBtnKey";
		const string VoicePlusBtnKey = "VoicePlusBtnKey";
		const string VoiceMinusBtnKey = "VoiceMinusBtnKey";

		// グラフィックス.
		const string GraphicRebuildOnBtnKey = "GraphicRebuildOnBtnKey";
		const string GraphicRebuildOffBtnKey = "GraphicRebuildOffBtnKey";
		const string GraphicBtlBgAnimeOnBtnKey = "GraphicBtlBgAnimeOnBtnKey";
		const string GraphicBtlBgAnimeOffBtnKey = "GraphicBtlBgAnimeOffBtnKey";
		const string GraphicCharaRandOnBtnKey = "GraphicCharaRandOnBtnKey";
		const string GraphicCharaRandOffBtnKey = "GraphicCharaRandOffBtnKey";
		const string GraphicFavoriteCharaBtnKey = "GraphicFavoriteCharaBtnKey";

		// テキスト.
		const string TextSpeedPlusBtnKey = "TextSpeedPlusBtnKey";
		const string TextSpeedMinusBtnKey = "TextSpeedMinusBtnKey";
		const string AutoSpeedPlusBtnKey = "AutoSpeedPlusBtnKey";
		const string AutoSpeedMinusBtnKey = "AutoSpeedMinusBtnKey";
		const string AutoWaitPlusBtnKey = "AutoWaitPlusBtnKey";
		const string AutoWaitMinusBtnKey = "AutoWaitMinusBtnKey";
		/// <summary>
		/// Preview text box under the speed slider. Start fills it with m_DrawMessageText, and
		/// SetFlowTextAction with Update types it out again whenever a speed changes.
		/// </summary>
		TextMeshProUGUI m_MessageText;
		string m_DrawMessageText = "シナリオ再生中のテキスト表示の設定です。";
		/// <summary>
		/// Typing preview state: the flag turns it on, m_FlowTextPoint counts the characters shown,
		/// m_FlowCharWaitTime is the time per character and m_FlowProgressTime is the time built up
		/// since the last character.
		/// </summary>
		bool m_bFlowTextAction;
		int m_FlowTextPoint;
		float m_FlowCharWaitTime;
		float m_FlowProgressTime;
		/// <summary>
		/// Character last drawn in the favourite icon, together with its thumbnail value at that
		/// time. Update compares the two and redraws when the parameter's thumbnail no longer
		/// matches; the parameter is null until SetGraphicCharacter finds a character.
		/// </summary>
		private CCharacters.CParameter m_GraphicsCharacterParam;
		private int m_CharacterThumbnail = 0;
		/// <summary>
		/// Handle of the voice cue sheet loaded at the end of Start. PlayVoice uses it and
		/// OnDestroy releases it.
		/// </summary>
		private long m_VoiceCueSheetHandle;

		// システム.
		const string FragmentAutoLockNoneBtnKey = "FragmentAutoLockNoneBtnKey";
		const string FragmentAutoLockRarity5BtnKey = "FragmentAutoLockRarity5BtnKey";
		const string FragmentAutoLockRarity4_5BtnKey = "FragmentAutoLockRarity4_5BtnKey";
		const string FirstFragmentLockOnBtnKey = "FirstFragmentLockOnBtnKey";
		const string FirstFragmentLockOffBtnKey = "FirstFragmentLockOffBtnKey";
		const string DownloadStartBtnKey = "DownloadStartBtnKey";

		// 通知.
		const string NotifApRecoverOnBtnKey = "NotifApRecoverOnBtnKey";
		const string NotifApRecoverOffBtnKey = "NotifApRecoverOffBtnKey";
		const string NotifExpenditionOnBtnKey = "NotifExpenditionOnBtnKey";
		const string NotifExpenditionOffBtnKey = "NotifExpenditionOffBtnKey";
		const string NotifAdminiOnBtnKey = "NotifAdminiOnBtnKey";
		const string NotifAdminiOffBtnKey = "NotifAdminiOffBtnKey";
		const string NotifLateNightOnBtnKey = "NotifLateNightOnBtnKey";
		const string NotifLateNightOffBtnKey = "NotifLateNightOffBtnKey";

		/// <summary>
		/// Tab currently shown, written only by SelectTab. The reset and swipe branches of
		/// _PushButton read it to decide what to do.
		/// </summary>
		ETab m_NowTab;
        /// <summary>
        /// Switches the home mode to this page and hands over WaitNetworkRequest as the coroutine
        /// for the change.
        /// </summary>
        public static void SceneSetting()
        {
            CHomeMode.SetNextMode( CHomeMode.EMode.GameSetting, WaitNetworkRequest);
        }

        /// <summary>
        /// Waits for any request already connecting so the option request does not start on top of
        /// it. It then sends ReqApiOptionGet and waits until that request is no longer connecting
        /// either.
        /// </summary>
        public static IEnumerator WaitNetworkRequest(CHomeMode.CParamater p)
        {
            yield return new WaitWhile(() => {
                return CNetworkRequest.isStatusConnecting;
            });

            CNetworkRequest.ReqApiOptionGet();

            yield return new WaitWhile(() => {
                return CNetworkRequest.isStatusConnecting;
            });
        }

        /// <summary>
        /// Builds the page in a fixed order: prefabs and panel lookups, the button controller and
        /// all button registrations, the initial tab, widget values from m_OptionData, and last the
        /// voice cue sheet. Buttons must be registered before SelectTab and the Set* switch methods
        /// run, because those fetch the buttons by key.
        /// </summary>
        void Start()
        {
            Transform trans = null;

            // Gives the canvas its draw priority within the home screen before any content is
            // attached to it.
            CCanvasOrder.SetPriority(m_Canvas.transform, CCanvasOrder.EPriority.Home_Party_Bg);

            // ゲーム設定
            m_GameSettingTrans = CResource.LoadPrefabTrans("Object_Game_Setting.prefab", "Object_Game_Setting", m_Canvas, UtDefine.EAssetBundleType.UI_GameSetting);
            // Moving the settings object to sibling index 0 makes it the first child of the
            // canvas, so Unity UI draws the canvas's later children over it.
            m_GameSettingTrans.SetSiblingIndex(0);
            m_TitleTrans = CResource.LoadPrefabTrans("Title_GameSetting.prefab", "Title_GameSetting", m_SafeArea, UtDefine.EAssetBundleType.UI_GameSetting);
            m_SwipeCursorTrans = CResource.LoadPrefabTrans("Cursor_Swipe.prefab", "Cursor_Swipe", m_SafeArea, UtDefine.EAssetBundleType.UI_Common);
            m_BackBtnTrans = CResource.LoadPrefabTrans("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", m_SafeArea, UtDefine.EAssetBundleType.UI_Common);
            // Panels are stored at their ETab index, which lets SelectTab pair each panel with the
            // tab button at the same index.
            m_SettingInfoTrans[(int)ETab.Sound] = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound");
            m_SettingInfoTrans[(int)ETab.Graphics] = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic");
            m_SettingInfoTrans[(int)ETab.Text] = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text");
            m_SettingInfoTrans[(int)ETab.System] = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System");
            m_SettingInfoTrans[(int)ETab.Notification] = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice");
            m_CharaIconTrans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Favorite_Chara/Icon_Chara_280x280");

            // ボタン制御初期化
            m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

            // Tab buttons are added in ETab order using the matching TabBtnKey entries. Their
            // switch state is set later by SelectTab.
            trans = m_GameSettingTrans.Find("Base/GameSetting_Tab_List/Btn_Sound_List");
            {
                var cButton = m_BtnCtr.AddButton(TabBtnKey[(int)ETab.Sound], trans.gameObject, _PushButton);
                cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            }
            trans = m_GameSettingTrans.Find("Base/GameSetting_Tab_List/Btn_Graphic_List");
            {
                var cButton = m_BtnCtr.AddButton(TabBtnKey[(int)ETab.Graphics], trans.gameObject, _PushButton);
                cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            }
            trans = m_GameSettingTrans.Find("Base/GameSetting_Tab_List/Btn_Text_List");
            {
                var cButton = m_BtnCtr.AddButton(TabBtnKey[(int)ETab.Text], trans.gameObject, _PushButton);
                cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            }
            trans = m_GameSettingTrans.Find("Base/GameSetting_Tab_List/Btn_System_List");
            {
                var cButton = m_BtnCtr.AddButton(TabBtnKey[(int)ETab.System], trans.gameObject, _PushButton);
                cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            }
            trans = m_GameSettingTrans.Find("Base/GameSetting_Tab_List/Btn_Notice_List");
            {
                // The Notification tab button is registered like the others, but its object is
                // switched off just below, so it cannot be tapped. The swipe arrows never select
                // this tab either.
                var cButton = m_BtnCtr.AddButton(TabBtnKey[(int)ETab.Notification], trans.gameObject, _PushButton);
                cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

                // ストップ
                trans.gameObject.SetActive(false);
            }

            // The Left and Right children of the swipe cursor act as arrows that cycle through the
            // tabs.
            trans = m_SwipeCursorTrans.Find("Left");
            m_BtnCtr.AddButton(SwipeLeftBtnKey, trans.gameObject, _PushButton);
            trans = m_SwipeCursorTrans.Find("Right");
            m_BtnCtr.AddButton(SwipeRightBtnKey, trans.gameObject, _PushButton);
            // 設定初期化
            trans = m_GameSettingTrans.Find("Btn_Reset");
            // Reset button shared by all tabs. SelectTab shows it only on the Sound and Text tabs,
            // the two that the reset branch of _PushButton handles.
            m_BtnCtr.AddButton(InitialSettingBtnKey, trans.gameObject, _PushButton);

			// サウンド
			{
				// Plus and minus step buttons for each volume. The sliders themselves are looked
				// up and hooked up further down.
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Bgm/Btn_tuning_plus");
				m_BtnCtr.AddButton(BgmPlusBtnKey, trans.gameObject, _PushButton);
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Bgm/Btn_tuning_minus");
				m_BtnCtr.AddButton(BgmMinusBtnKey, trans.gameObject, _PushButton);
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Se/Btn_tuning_plus");
				m_BtnCtr.AddButton(SePlusBtnKey, trans.gameObject, _PushButton);
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Se/Btn_tuning_minus");
				m_BtnCtr.AddButton(SeMinusBtnKey, trans.gameObject, _PushButton);
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Voice/Btn_tuning_plus");
				m_BtnCtr.AddButton(VoicePlusBtnKey, trans.gameObject, _PushButton);
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Voice/Btn_tuning_minus");
				m_BtnCtr.AddButton(VoiceMinusBtnKey, trans.gameObject, _PushButton);
			}

			// グラフィックス
			{
				// Each on/off setting gets two buttons, and the matching Set* method switches
				// exactly one of them on to reflect the stored flag.
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Rebuild_Graphic/Btn_Graphic_Visible/Btn_ON");
				{
					var cButton = m_BtnCtr.AddButton(GraphicRebuildOnBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Rebuild_Graphic/Btn_Graphic_Visible/Btn_OFF");
				{
					var cButton = m_BtnCtr.AddButton(GraphicRebuildOffBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/BG_Animation/Btn_BG_Animation/Btn_ON");
				{
					var cButton = m_BtnCtr.AddButton(GraphicBtlBgAnimeOnBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/BG_Animation/Btn_BG_Animation/Btn_OFF");
				{
					var cButton = m_BtnCtr.AddButton(GraphicBtlBgAnimeOffBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Chara_Random/Btn_Random/Btn_ON");
				{
					var cButton = m_BtnCtr.AddButton(GraphicCharaRandOnBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Chara_Random/Btn_Random/Btn_OFF");
				{
					var cButton = m_BtnCtr.AddButton(GraphicCharaRandOffBtnKey, trans.gameObject, _PushButton);
					cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				}
				// The favourite-character icon doubles as a button that opens the character
				// picker.
				trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Graphic/Favorite_Chara/Icon_Chara_280x280");
				m_BtnCtr.AddButton(GraphicFavoriteCharaBtnKey, trans.gameObject, _PushButton);
			}

            // テキスト
            {
                // Step buttons for the three text sliders. The AutoTurn row in the path holds the
                // wait-time controls.
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/Speed/Btn_tuning_plus");
                m_BtnCtr.AddButton(TextSpeedPlusBtnKey, trans.gameObject, _PushButton);
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/Speed/Btn_tuning_minus");
                m_BtnCtr.AddButton(TextSpeedMinusBtnKey, trans.gameObject, _PushButton);
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoSpeed/Btn_tuning_plus");
                m_BtnCtr.AddButton(AutoSpeedPlusBtnKey, trans.gameObject, _PushButton);
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoSpeed/Btn_tuning_minus");
                m_BtnCtr.AddButton(AutoSpeedMinusBtnKey, trans.gameObject, _PushButton);
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoTurn/Btn_tuning_plus");
                m_BtnCtr.AddButton(AutoWaitPlusBtnKey, trans.gameObject, _PushButton);
                trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoTurn/Btn_tuning_minus");
                m_BtnCtr.AddButton(AutoWaitMinusBtnKey, trans.gameObject, _PushButton);
            }

            // システム.
            {
                // Fragmentオートロック.
                {
                    // Three buttons for the fragment auto-lock modes, which SetFragmentAutoLock
                    // keeps mutually exclusive.
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/Fragment_AutoRock/Btn_Fragment_AutoRock/Btn_DisRock");
                    {
                        var cButton = m_BtnCtr.AddButton(FragmentAutoLockNoneBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/Fragment_AutoRock/Btn_Fragment_AutoRock/Btn_Star5");
                    {
                        var cButton = m_BtnCtr.AddButton(FragmentAutoLockRarity5BtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/Fragment_AutoRock/Btn_Fragment_AutoRock/Btn_Star4_5");
                    {
                        var cButton = m_BtnCtr.AddButton(FragmentAutoLockRarity4_5BtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                }

                // 最初のフラグメント取得時におすすめ編成をロック.
                {
                    // On/off pair for the first-fragment lock flag, redrawn by
                    // SetFirstFragmentLock.
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/First_Fragment_Rock/Btn_First_Fragment_Rock/Btn_ON");
                    {
                        var cButton = m_BtnCtr.AddButton(FirstFragmentLockOnBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/First_Fragment_Rock/Btn_First_Fragment_Rock/Btn_OFF");
                    {
                        var cButton = m_BtnCtr.AddButton(FirstFragmentLockOffBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                }

                // パッケージ.
                {
                    // The package download row is switched off, and no button is registered for
                    // it.
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_System/Package_Download");
                    trans.gameObject.SetActive(false);
                }

                // 通知.
                {
                    // Notification toggles, one on/off pair per kind. Each press is sent to the
                    // server rather than saved with SaveOptionData.
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Complete_AP_Recovery/Btn_Complete_AP_Recovery/Btn_ON");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifApRecoverOnBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Complete_AP_Recovery/Btn_Complete_AP_Recovery/Btn_OFF");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifApRecoverOffBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Complete_Expedition/Btn_Complete_Expedition/Btn_ON");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifExpenditionOnBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Complete_Expedition/Btn_Complete_Expedition/Btn_OFF");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifExpenditionOffBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Administration/Btn_Administration/Btn_ON");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifAdminiOnBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Administration/Btn_Administration/Btn_OFF");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifAdminiOffBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Late_Night/Btn_Late_Night/Btn_ON");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifLateNightOnBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                    trans = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Notice/Base_Notice/Late_Night/Btn_Late_Night/Btn_OFF");
                    {
                        var cButton = m_BtnCtr.AddButton(NotifLateNightOffBtnKey, trans.gameObject, _PushButton);
                        cButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    }
                }

                //  バックボタン.
                m_BtnCtr.AddButton(BackBtnKey, m_BackBtnTrans.gameObject, _PushButton);

				// Selects Sound first, which also shows the reset button. SelectTab touches only
				// buttons and panels, so it can run before the sliders are set up below.
				SelectTab(ETab.Sound);
            }

			// サウンド設定データを読み込み.
			m_BgmSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Bgm/Slider").GetComponent<Slider>();
			// The value is set before the listener is added, so loading the stored volume does not
			// run _OnChangeSliderBGM, save the options or play a sound.
			m_BgmSlider.value = CGameWork.m_OptionData.m_BgmVolume * 10.0f;
			m_BgmSlider.onValueChanged.AddListener(_OnChangeSliderBGM);
			m_SeSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Se/Slider").GetComponent<Slider>();
			m_SeSlider.value = CGameWork.m_OptionData.m_SeVolume * 10.0f;
			m_SeSlider.onValueChanged.AddListener(_OnChangeSliderSE);
			m_VoiceSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Sound/Voice/Slider").GetComponent<Slider>();
			m_VoiceSlider.value = CGameWork.m_OptionData.m_VoiceVolume * 10.0f;
			m_VoiceSlider.onValueChanged.AddListener(_OnChangeSliderVOICE);
			// Labels are filled only after all three values are loaded, because each label reads
			// its slider's current value.
			SetSliderDrawNumberBGM();
			SetSliderDrawNumberSE();
			SetSliderDrawNumberVOICE();
			// グラフィックス設定データを読み込み.
			SetGraphicRebuild();
			// Each Set* call reads a flag from m_OptionData and sets its pair of switch buttons.
			// SetGraphicCharacter then draws the stored favourite character, if one is found.
			SetGraphicBtlBgAnime();
			SetGraphicCharaRand();
			SetGraphicCharacter();

			// テキスト設定データを読み込み.
			m_TextSpeedSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/Speed/Slider").GetComponent<Slider>();
			// Speed and wait levels go into the sliders exactly as stored. As with the volumes,
			// each listener is attached only after its value is set.
			m_TextSpeedSlider.value = CGameWork.m_OptionData.m_TextSpeed;
			m_TextSpeedSlider.onValueChanged.AddListener(_OnChangeSliderTextSpeed);
			m_AutoSpeedSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoSpeed/Slider").GetComponent<Slider>();
			m_AutoSpeedSlider.value = CGameWork.m_OptionData.m_AutoSpeed;
			m_AutoSpeedSlider.onValueChanged.AddListener(_OnChangeSliderAutoSpeed);
			m_AutoWaitSlider = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/AutoTurn/Slider").GetComponent<Slider>();
			m_AutoWaitSlider.value = CGameWork.m_OptionData.m_AutoWait;
			m_AutoWaitSlider.onValueChanged.AddListener(_OnChangeSliderAutoWait);
			SetSliderDrawNumberTextSpeed();
			SetSliderDrawNumberAutoSpeed();
			SetSliderDrawNumberAutoWait();
			m_MessageText = m_GameSettingTrans.Find("Base/Game_Setting/GameSetting_Tab_Text/Speed/Text_TextSetting").GetComponent<TextMeshProUGUI>();
			// The full preview sentence is shown at first, and it only starts typing when a speed
			// changes.
			m_MessageText.text = m_DrawMessageText;

			// システム.
			SetFragmentAutoLock();
			// System and notification switches are set from the stored flags in the same way as
			// the graphics pairs.
			SetFirstFragmentLock();

			// 通知.
			SetNotifApRecover();
			SetNotifExpendition();
			SetNotifAdmini();
			SetNotifLateNight();

			// Loads the cue sheet that PlayVoice uses when the voice volume is adjusted. The
			// returned handle is kept until OnDestroy.
			m_VoiceCueSheetHandle = CSound.LoadVoice("rok_glenn_001_01");
        }

		/// <summary>
		/// Plays one fixed voice line from the loaded cue sheet so the new voice volume can be
		/// heard.
		/// </summary>
		private void PlayVoice()
		{
			CSound.PlayVoice(m_VoiceCueSheetHandle, "rok_glenn_001_01_btl03_001");
		}

		/// <summary>
		/// Runs the base class cleanup first, then releases the voice cue sheet loaded in Start.
		/// </summary>
		private void OnDestroy()
		{
			base.OnDestroy();
			CSound.VoiceUnload(m_VoiceCueSheetHandle);
		}
		
		/// <summary>
		/// Shows one tab. It records the tab in m_NowTab, switches the chosen tab button on and the
		/// others off, activates only that tab's panel, and shows the reset button for Sound and
		/// Text. Start must already have registered all five tab buttons and filled
		/// m_SettingInfoTrans, since every index below ETab.Max is read.
		/// </summary>
		void SelectTab(ETab i_TabNo)
        {
            m_NowTab = i_TabNo;

            for (int i = 0; i < (int)ETab.Max; i++)
            {
                CButton cButton = m_BtnCtr.GetButton(TabBtnKey[i]);

                if (i == (int)i_TabNo)
                {
                    cButton.SetSwitch(true);
                    m_SettingInfoTrans[i].gameObject.SetActive(true);
                }
                else
                {
                    cButton.SetSwitch(false);
                    m_SettingInfoTrans[i].gameObject.SetActive(false);
                }
            }

            // Reset visibility follows the tabs the reset dialog supports: shown for Sound and
            // Text, hidden for Graphics, System and Notification.
            CButton initialBtn = m_BtnCtr.GetButton(InitialSettingBtnKey);//初期化ボタン
            if (i_TabNo == ETab.Sound)
            {
                initialBtn.m_GameObj.SetActive(true);
            }
            else if (i_TabNo == ETab.Graphics)
            {
                initialBtn.m_GameObj.SetActive(false);
            }
            else if (i_TabNo == ETab.Text)
            {
                initialBtn.m_GameObj.SetActive(true);
            }
            else if (i_TabNo == ETab.System)
            {
                initialBtn.m_GameObj.SetActive(false);
            }
            else if (i_TabNo == ETab.Notification)
            {
                initialBtn.m_GameObj.SetActive(false);
            }
        }

        /// <summary>
        /// Per-frame work: drive the button controller, redraw the favourite icon if its thumbnail
        /// changed, then advance the typing preview.
        /// </summary>
        void Update()
		{
			m_BtnCtr.Update();

			// The parameter stays null until SetGraphicCharacter succeeds. After that, a change in
			// its m_CharacterThumbnail compared with the cached value triggers a redraw.
			if (m_GraphicsCharacterParam != null && m_CharacterThumbnail != m_GraphicsCharacterParam.m_CharacterThumbnail)
			{
				SetGraphicCharacter();
			}

			if (m_bFlowTextAction)
			{
				// Frame time is taken as 1 / CSystem.GetFps() rather than measured, so at 30 fps
				// each frame adds about 0.033.
				float deltaTime = 1.0f / CSystem.GetFps();
				m_FlowProgressTime += deltaTime;

				// The loop can reveal several characters in one frame when the per-character wait
				// is shorter than a frame. With a wait of 0.02 at 30 fps, progress 0.033 reveals
				// one character and leaves 0.013; the next frame reaches 0.047, reveals two and
				// leaves 0.007. Keeping the leftover holds the average rate steady.
				while (m_FlowProgressTime >= m_FlowCharWaitTime)
				{
					m_FlowProgressTime -= m_FlowCharWaitTime;
					m_FlowTextPoint++;
					m_MessageText.text = m_DrawMessageText.Substring(0, m_FlowTextPoint);
					// Stops once the whole sentence is visible, so Substring never asks for more
					// characters than the text has.
					if (m_FlowTextPoint >= m_DrawMessageText.Length)
					{
						m_bFlowTextAction = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Slider listener. It converts the 0-10 slider value to a 0-1 volume (7 becomes 0.7),
		/// applies it to BGM playback, refreshes the label and saves. Unity also raises this
		/// listener when code assigns m_BgmSlider.value a different value, as the step buttons and
		/// reset do.
		/// </summary>
		void _OnChangeSliderBGM(float i_Value)
		{
			CGameWork.m_OptionData.m_BgmVolume = i_Value / 10.0f;
			CSound.SetOptionVolumeBGM(CGameWork.m_OptionData.m_BgmVolume);
			SetSliderDrawNumberBGM();
			CGameWork.SaveOptionData();
		}
		
		/// <summary>
		/// Writes the slider value, rounded to the nearest integer, into the label on the slider
		/// handle. Because of the rounding, a drifted value such as 6.9999995 shows as 7.
		/// </summary>
		void SetSliderDrawNumberBGM()
		{
			m_BgmSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", Mathf.RoundToInt(m_BgmSlider.value));
		}

		/// <summary>
		/// Same as the BGM listener, with a confirmation sound afterwards so the new SE volume can
		/// be heard.
		/// </summary>
		void _OnChangeSliderSE(float i_Value)
		{
			CGameWork.m_OptionData.m_SeVolume = i_Value / 10.0f;
			CSound.SetOptionVolumeSE(CGameWork.m_OptionData.m_SeVolume);
			SetSliderDrawNumberSE();
			CGameWork.SaveOptionData();
			CSound.PlaySE(CSnddef.SE_OK);
		}

		void SetSliderDrawNumberSE()
		{
			m_SeSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", Mathf.RoundToInt(m_SeSlider.value));
		}

		/// <summary>
		/// Same as the BGM listener, then plays the sample voice line at the new voice volume.
		/// </summary>
		void _OnChangeSliderVOICE(float i_Value)
		{
			CGameWork.m_OptionData.m_VoiceVolume = i_Value / 10.0f;
			CSound.SetOptionVolumeVoice(CGameWork.m_OptionData.m_VoiceVolume);
			SetSliderDrawNumberVOICE();
			CGameWork.SaveOptionData();
			PlayVoice();
		}

		void SetSliderDrawNumberVOICE()
		{
			m_VoiceSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", Mathf.RoundToInt(m_VoiceSlider.value));
		}

		/// <summary>
		/// Mirrors m_bGraphicRebuild onto its on/off pair: the on button is switched on when the
		/// flag is true, otherwise the off button.
		/// </summary>
		void SetGraphicRebuild()
		{
			CButton graphicRebuildOn = m_BtnCtr.GetButton(GraphicRebuildOnBtnKey);
			CButton graphicRebuildOff = m_BtnCtr.GetButton(GraphicRebuildOffBtnKey);
			if (CGameWork.m_OptionData.m_bGraphicRebuild)
			{
				graphicRebuildOn.SetSwitch(true);
				graphicRebuildOff.SetSwitch(false);
			}
			else
			{
				graphicRebuildOn.SetSwitch(false);
				graphicRebuildOff.SetSwitch(true);
			}
		}

		/// <summary>
		/// Same pattern for the battle background animation flag.
		/// </summary>
		void SetGraphicBtlBgAnime()
		{
			CButton graphicBtlBgAnimeOn = m_BtnCtr.GetButton(GraphicBtlBgAnimeOnBtnKey);
			CButton graphicBtlBgAnimeOff = m_BtnCtr.GetButton(GraphicBtlBgAnimeOffBtnKey);
			if (CGameWork.m_OptionData.m_bGraphicBtlBgAnime)
			{
				graphicBtlBgAnimeOn.SetSwitch(true);
				graphicBtlBgAnimeOff.SetSwitch(false);
			}
			else
			{
				graphicBtlBgAnimeOn.SetSwitch(false);
				graphicBtlBgAnimeOff.SetSwitch(true);
			}
		}

		/// <summary>
		/// Same pattern for the random-character flag. When the flag is off, it also calls
		/// SetGraphicCharacter to draw the stored favourite.
		/// </summary>
		void SetGraphicCharaRand()
		{
			CButton graphicCharaRandOn = m_BtnCtr.GetButton(GraphicCharaRandOnBtnKey);
			CButton graphicCharaRandOff = m_BtnCtr.GetButton(GraphicCharaRandOffBtnKey);
			if (CGameWork.m_OptionData.m_bGraphicCharaRand)
			{
				graphicCharaRandOn.SetSwitch(true);
				graphicCharaRandOff.SetSwitch(false);
			}
			else
			{
				graphicCharaRandOn.SetSwitch(false);
				graphicCharaRandOff.SetSwitch(true);
				SetGraphicCharacter();
			}
		}

		/// <summary>
		/// Draws the stored favourite character into the icon. It looks the ID up with
		/// CCharacters.Get_ByPossID, opens the character's illustration asset bundle, changes the
		/// icon, and caches the parameter and its thumbnail for the check in Update. It changes
		/// nothing when the stored ID is empty or no character matches it.
		/// </summary>
		void SetGraphicCharacter()
		{
			if (CGameWork.m_OptionData.m_GraphicCharacterPossID == "")
			{
                return;
			}

			CCharacters.CParameter cParam = CCharacters.Get_ByPossID( CGameWork.m_OptionData.m_GraphicCharacterPossID );
            if (cParam == null)
            {
                return;
            }

            // アイコン
            OpenCharacterImageAssetBundle(cParam, CGameDefine.ECharaAssetBundle.Illust);
            CIconUtility.ChangeCharaIcon(m_CharaIconTrans, cParam, false, false);

            // 画像
            m_GraphicsCharacterParam = cParam;
			// Caching the thumbnail now keeps Update from redrawing the same icon on the next
			// frame.
			m_CharacterThumbnail = cParam.m_CharacterThumbnail;
        }

		/// <summary>
		/// Switches on exactly one of the three auto-lock buttons to match m_FragmentAutoLock. Any
		/// other enum value leaves the switches as they were.
		/// </summary>
		void SetFragmentAutoLock()
		{
			CButton disLockButton = m_BtnCtr.GetButton(FragmentAutoLockNoneBtnKey);//ロックしないボタン
			CButton rarity5LockButton = m_BtnCtr.GetButton(FragmentAutoLockRarity5BtnKey);//星5ロックボタン
			CButton rarity4_5LockButton = m_BtnCtr.GetButton(FragmentAutoLockRarity4_5BtnKey);//星4以上ロックボタン
			if (CGameWork.m_OptionData.m_FragmentAutoLock == CGameOption.EFragLock.None)
			{
				disLockButton.SetSwitch(true);
				rarity5LockButton.SetSwitch(false);
				rarity4_5LockButton.SetSwitch(false);
			}
			else if (CGameWork.m_OptionData.m_FragmentAutoLock == CGameOption.EFragLock.Rarity5)
			{
				disLockButton.SetSwitch(false);
				rarity5LockButton.SetSwitch(true);
				rarity4_5LockButton.SetSwitch(false);
			}
			else if (CGameWork.m_OptionData.m_FragmentAutoLock == CGameOption.EFragLock.Rarity4_5)
			{
				disLockButton.SetSwitch(false);
				rarity5LockButton.SetSwitch(false);
				rarity4_5LockButton.SetSwitch(true);
			}
		}

		/// <summary>
		/// On/off pair for m_bFirstFragmentLock, following the same pattern as the graphics
		/// toggles.
		/// </summary>
		void SetFirstFragmentLock()
		{
			CButton onButton = m_BtnCtr.GetButton(FirstFragmentLockOnBtnKey);
			CButton offButton = m_BtnCtr.GetButton(FirstFragmentLockOffBtnKey);
			if (CGameWork.m_OptionData.m_bFirstFragmentLock)
			{
				onButton.SetSwitch(true);
				offButton.SetSwitch(false);
			}
			else
			{
				onButton.SetSwitch(false);
				offButton.SetSwitch(true);
			}
		}

        /// <summary>
        /// Restarts the typing preview at a speed level. Level 10 shows the whole text at once and
        /// stops any typing in progress. Other levels clear the text, take the per-character time
        /// from CGameOption.GetTextSpeedTime, and let Update reveal the sentence character by
        /// character.
        /// </summary>
        void SetFlowTextAction(int i_SpeedLv)
        {
            // 最速の場合は演出なしで全文表示.
            if (i_SpeedLv == 10)
            {
                m_bFlowTextAction = false;
                m_MessageText.text = m_DrawMessageText;
                return;
            }
            m_MessageText.text = "";

            // i_SpeedLvByのスピード目盛りで演出開始.
            m_FlowCharWaitTime = CGameOption.GetTextSpeedTime(i_SpeedLv);
            m_FlowProgressTime = 0.0f;
            m_FlowTextPoint = 0;
            m_bFlowTextAction = true;
        }

        /// <summary>
        /// Slider listener for text speed. It stores the level truncated to an int, replays the
        /// preview at that speed, refreshes the label and saves.
        /// </summary>
        void _OnChangeSliderTextSpeed(float i_Value)
        {
            CGameWork.m_OptionData.m_TextSpeed = (int)i_Value;
            SetFlowTextAction(CGameWork.m_OptionData.m_TextSpeed);
            SetSliderDrawNumberTextSpeed();
            CGameWork.SaveOptionData();
        }
        void SetSliderDrawNumberTextSpeed()
        {
            // The label shows the value truncated to an int, whereas the volume labels round.
            m_TextSpeedSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)m_TextSpeedSlider.value);
        }

        /// <summary>
        /// Auto speed uses the same preview as text speed, so changing it replays the sentence at
        /// the auto speed level.
        /// </summary>
        void _OnChangeSliderAutoSpeed(float i_Value)
        {
            CGameWork.m_OptionData.m_AutoSpeed = (int)i_Value;
            SetFlowTextAction(CGameWork.m_OptionData.m_AutoSpeed);
            SetSliderDrawNumberAutoSpeed();
            CGameWork.SaveOptionData();
        }
        void SetSliderDrawNumberAutoSpeed()
        {
            m_AutoSpeedSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)m_AutoSpeedSlider.value);
        }

        /// <summary>
        /// Wait time has no preview. It only stores the level, updates the label and saves.
        /// </summary>
        void _OnChangeSliderAutoWait(float i_Value)
        {
            CGameWork.m_OptionData.m_AutoWait = (int)i_Value;
            SetSliderDrawNumberAutoWait();
            CGameWork.SaveOptionData();
        }
        void SetSliderDrawNumberAutoWait()
        {
            m_AutoWaitSlider.transform.Find("Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)m_AutoWaitSlider.value);
        }

		/// <summary>
		/// Notification pairs follow the same pattern: the on button is switched on when the flag
		/// is true, otherwise the off button. _PushButton changes the flag itself and sends it to
		/// the server.
		/// </summary>
		void SetNotifApRecover()
		{
			CButton onButton = m_BtnCtr.GetButton(NotifApRecoverOnBtnKey);
			CButton offButton = m_BtnCtr.GetButton(NotifApRecoverOffBtnKey);
			if (CGameWork.m_OptionData.m_bNotifApRecover)
			{
				onButton.SetSwitch(true);
				offButton.SetSwitch(false);
			}
			else
			{
				onButton.SetSwitch(false);
				offButton.SetSwitch(true);
			}
		}

		void SetNotifExpendition()
		{
			CButton onButton = m_BtnCtr.GetButton(NotifExpenditionOnBtnKey);
			CButton offButton = m_BtnCtr.GetButton(NotifExpenditionOffBtnKey);
			if (CGameWork.m_OptionData.m_bNotifExpendition)
			{
				onButton.SetSwitch(true);
				offButton.SetSwitch(false);
			}
			else
			{
				onButton.SetSwitch(false);
				offButton.SetSwitch(true);
			}
		}

		void SetNotifAdmini()
		{
			CButton onButton = m_BtnCtr.GetButton(NotifAdminiOnBtnKey);
			CButton offButton = m_BtnCtr.GetButton(NotifAdminiOffBtnKey);
			if (CGameWork.m_OptionData.m_bNotifAdmini)
			{
				onButton.SetSwitch(true);
				offButton.SetSwitch(false);
			}
			else
			{
				onButton.SetSwitch(false);
				offButton.SetSwitch(true);
			}
		}

		void SetNotifLateNight()
		{
			CButton onButton = m_BtnCtr.GetButton(NotifLateNightOnBtnKey);
			CButton offButton = m_BtnCtr.GetButton(NotifLateNightOffBtnKey);
			if (CGameWork.m_OptionData.m_bNotifLateNight)
			{
				onButton.SetSwitch(true);
				offButton.SetSwitch(false);
			}
			else
			{
				onButton.SetSwitch(false);
				offButton.SetSwitch(true);
			}
		}

		/// <summary>
		/// Starts __NetworkCoroutine on this component. With the default false it only waits for a
		/// running request; with true it also sends the option data.
		/// </summary>
		void _NetworkCoroutine(bool setSave = false)
		{
			StartCoroutine(__NetworkCoroutine(setSave));
		}

		/// <summary>
		/// Blocks button taps with CBtnTapNg for the whole sequence. It waits until no request is
		/// connecting, optionally sends ReqApiOptionSet and waits for that too, then allows taps
		/// again. Waiting first keeps the new request from starting while another is still
		/// connecting.
		/// </summary>
		IEnumerator __NetworkCoroutine(bool setSave)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});

            if (setSave)
            {
                CNetworkRequest.ReqApiOptionSet();

                yield return new WaitWhile(() => {
                    return CNetworkRequest.isStatusConnecting;
                });
            }

			CBtnTapNg.Set(false);
		}

        /// <summary>
        /// Single handler for every registered button, chosen by comparing i_Btn.m_Key with the key
        /// constants in an if-else chain. After the chosen branch runs, the back key plays the
        /// cancel sound and every other key plays the OK sound.
        /// </summary>
        void _PushButton(CButton i_Btn)
        {
            // タブ切り替え
            if (i_Btn.m_Key == TabBtnKey[(int)ETab.Sound])
            {
                // Tab buttons only switch tabs. SelectTab redraws all tab switches, so pressing
                // the current tab again keeps it on.
                SelectTab(ETab.Sound);
            }
            else if (i_Btn.m_Key == TabBtnKey[(int)ETab.Graphics])
            {
                SelectTab(ETab.Graphics);
            }
            else if (i_Btn.m_Key == TabBtnKey[(int)ETab.Text])
            {
                SelectTab(ETab.Text);
            }
            else if (i_Btn.m_Key == TabBtnKey[(int)ETab.System])
            {
                SelectTab(ETab.System);
            }
            else if (i_Btn.m_Key == TabBtnKey[(int)ETab.Notification])
            {
                SelectTab(ETab.Notification);
            }
            else if (i_Btn.m_Key == InitialSettingBtnKey)	// 設定初期化
            {
                // Only the Sound and Text tabs have a reset. On other tabs SelectTab hides the
                // button, and this branch does nothing.
                if (m_NowTab == ETab.Sound)
                {
                    // OKキャンセルダイアログ
                    new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0009_01"), (dlg) => {
                        // Dialog button 0 is taken as OK; any other choice leaves the settings
                        // alone.
                        if (dlg.m_SelectBtn == 0)
                        {
                            // サウンド.
                            CGameWork.m_OptionData.m_BgmVolume = 0.5f;
                            CSound.SetOptionVolumeBGM(CGameWork.m_OptionData.m_BgmVolume);
                            // Volumes reset to 0.5, which the slider shows as 5. Assigning the
                            // slider also raises its listener when the value changes, which
                            // applies and saves the volume again; the explicit calls here still
                            // refresh the labels and save when a slider was already at 5.
                            m_BgmSlider.value = CGameWork.m_OptionData.m_BgmVolume * 10.0f;
                            CGameWork.m_OptionData.m_SeVolume = 0.5f;
                            CSound.SetOptionVolumeSE(CGameWork.m_OptionData.m_SeVolume);
                            m_SeSlider.value = CGameWork.m_OptionData.m_SeVolume * 10.0f;
                            CGameWork.m_OptionData.m_VoiceVolume = 0.5f;
                            CSound.SetOptionVolumeVoice(CGameWork.m_OptionData.m_VoiceVolume);
                            m_VoiceSlider.value = CGameWork.m_OptionData.m_VoiceVolume * 10.0f;
                            SetSliderDrawNumberBGM();
                            SetSliderDrawNumberSE();
                            SetSliderDrawNumberVOICE();
                            CGameWork.SaveOptionData();
                        }
                    });
                }
                else if (m_NowTab == ETab.Text)
                {
                    // OKキャンセルダイアログ
                    new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0009_02"), (dlg) => {
                        // Resets all three text levels to 5. Assigning each slider raises its
                        // listener when the value changes, so a changed text or auto speed also
                        // replays the preview.
                        if (dlg.m_SelectBtn == 0)
                        {
                            //// テキスト.
                            CGameWork.m_OptionData.m_TextSpeed = 5;
                            m_TextSpeedSlider.value = CGameWork.m_OptionData.m_TextSpeed;
                            CGameWork.m_OptionData.m_AutoSpeed = 5;
                            m_AutoSpeedSlider.value = CGameWork.m_OptionData.m_AutoSpeed;
                            CGameWork.m_OptionData.m_AutoWait = 5;
                            m_AutoWaitSlider.value = CGameWork.m_OptionData.m_AutoWait;
                            SetSliderDrawNumberTextSpeed();
                            SetSliderDrawNumberAutoSpeed();
                            SetSliderDrawNumberAutoWait();
                            CGameWork.SaveOptionData();
                        }
                    });
                }
            }
            else if (i_Btn.m_Key == SwipeLeftBtnKey)	// 左スワイプ
            {
                // The left arrow cycles backward through Sound, Graphics, Text and System,
                // wrapping from Sound to System. On the Notification tab neither arrow does
                // anything.
                if (m_NowTab == ETab.Sound)
                {
                    SelectTab(ETab.System);
                }
                else if (m_NowTab == ETab.Graphics)
                {
                    SelectTab(ETab.Sound);
                }
                else if (m_NowTab == ETab.Text)
                {
                    SelectTab(ETab.Graphics);
                }
                else if (m_NowTab == ETab.System)
                {
                    SelectTab(ETab.Text);
                }
            }
            else if (i_Btn.m_Key == SwipeRightBtnKey)	// 右スワイプ
            {
                // The right arrow cycles forward through the same four tabs, wrapping from System
                // back to Sound.
                if (m_NowTab == ETab.Sound)
                {
                    SelectTab(ETab.Graphics);
                }
                else if (m_NowTab == ETab.Graphics)
                {
                    SelectTab(ETab.Text);
                }
                else if (m_NowTab == ETab.Text)
                {
                    SelectTab(ETab.System);
                }
                else if (m_NowTab == ETab.System)
                {
                    SelectTab(ETab.Sound);
                }
            }
            else if (i_Btn.m_Key == BgmPlusBtnKey)  // Bgmプラス.
            {
                // Each step moves the volume by 0.1 and keeps it between 0 and 1. Float drift can
                // leave values like 0.70000005; the slider label rounds it.
                CGameWork.m_OptionData.m_BgmVolume += 0.1f;
                // Clamps at the top of the range, then sets the slider to volume times ten (1.0
                // becomes 10). Setting the slider raises _OnChangeSliderBGM, which recomputes the
                // volume as the slider value divided by 10.
                if (CGameWork.m_OptionData.m_BgmVolume > 1)
                {
                    CGameWork.m_OptionData.m_BgmVolume = 1;
                }
                CSound.SetOptionVolumeBGM(CGameWork.m_OptionData.m_BgmVolume);
                m_BgmSlider.value = CGameWork.m_OptionData.m_BgmVolume * 10.0f;
                SetSliderDrawNumberBGM();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == BgmMinusBtnKey)  // Bgmマイナス.
            {
                // Minus mirrors plus and clamps at 0, so the stored volume never goes negative.
                CGameWork.m_OptionData.m_BgmVolume -= 0.1f;
                if (CGameWork.m_OptionData.m_BgmVolume < 0)
                {
                    CGameWork.m_OptionData.m_BgmVolume = 0;
                }
                CSound.SetOptionVolumeBGM(CGameWork.m_OptionData.m_BgmVolume);
                m_BgmSlider.value = CGameWork.m_OptionData.m_BgmVolume * 10.0f;
                SetSliderDrawNumberBGM();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == SePlusBtnKey)    // SEプラス.
            {
                // Setting m_SeSlider.value below also raises _OnChangeSliderSE when the value
                // changes, which plays SE_OK besides the sound at the end of this method.
                CGameWork.m_OptionData.m_SeVolume += 0.1f;
                if (CGameWork.m_OptionData.m_SeVolume > 1)
                {
                    CGameWork.m_OptionData.m_SeVolume = 1;
                }
                CSound.SetOptionVolumeSE(CGameWork.m_OptionData.m_SeVolume);
                m_SeSlider.value = CGameWork.m_OptionData.m_SeVolume * 10.0f;
                SetSliderDrawNumberSE();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == SeMinusBtnKey)    // SEマイナス.
            {
                CGameWork.m_OptionData.m_SeVolume -= 0.1f;
                if (CGameWork.m_OptionData.m_SeVolume < 0)
                {
                    CGameWork.m_OptionData.m_SeVolume = 0;
                }
                CSound.SetOptionVolumeSE(CGameWork.m_OptionData.m_SeVolume);
                m_SeSlider.value = CGameWork.m_OptionData.m_SeVolume * 10.0f;
                SetSliderDrawNumberSE();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == VoicePlusBtnKey)  // Voiceプラス.
            {
                // Voice steps play the sample line only when the value was not clamped, so plus at
                // 1.0 or minus at 0 stays silent here. The slider does not change in that case, so
                // its listener stays silent too.
                bool isPlayVoice = false;
                CGameWork.m_OptionData.m_VoiceVolume += 0.1f;
                if (CGameWork.m_OptionData.m_VoiceVolume > 1)
                {
                    CGameWork.m_OptionData.m_VoiceVolume = 1;
                }
                else
                {
                    isPlayVoice = true;
                }
                CSound.SetOptionVolumeVoice(CGameWork.m_OptionData.m_VoiceVolume);
                m_VoiceSlider.value = CGameWork.m_OptionData.m_VoiceVolume * 10.0f;
                SetSliderDrawNumberVOICE();
                CGameWork.SaveOptionData();
                if (isPlayVoice)
                {
                    PlayVoice();
                }
            }
            else if (i_Btn.m_Key == VoiceMinusBtnKey)  // Voiceマイナス.
            {
                bool isPlayVoice = false;
                CGameWork.m_OptionData.m_VoiceVolume -= 0.1f;
                if (CGameWork.m_OptionData.m_VoiceVolume < 0)
                {
                    CGameWork.m_OptionData.m_VoiceVolume = 0;
                }
                else
                {
                    isPlayVoice = true;
                }
                CSound.SetOptionVolumeVoice(CGameWork.m_OptionData.m_VoiceVolume);
                m_VoiceSlider.value = CGameWork.m_OptionData.m_VoiceVolume * 10.0f;
                SetSliderDrawNumberVOICE();
                CGameWork.SaveOptionData();
                if (isPlayVoice)
                {
                    PlayVoice();
                }
            }
            else if (i_Btn.m_Key == GraphicRebuildOnBtnKey || i_Btn.m_Key == GraphicRebuildOffBtnKey)
            {
                // リビルドのOn/Off
                CGameWork.m_OptionData.m_bGraphicRebuild = CGameWork.m_OptionData.m_bGraphicRebuild ? false : true;
                // Both the on and the off button flip the stored flag instead of setting it, so
                // pressing the button that is already on turns the setting off. SetGraphicRebuild
                // then redraws the pair, and the change is saved locally.
                SetGraphicRebuild();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == GraphicBtlBgAnimeOnBtnKey || i_Btn.m_Key == GraphicBtlBgAnimeOffBtnKey)
            {
                // 背景アニメのOn/Off
                CGameWork.m_OptionData.m_bGraphicBtlBgAnime = CGameWork.m_OptionData.m_bGraphicBtlBgAnime ? false : true;
                // Flips the background animation flag the same way, redraws its pair and saves.
                SetGraphicBtlBgAnime();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == GraphicCharaRandOnBtnKey || i_Btn.m_Key == GraphicCharaRandOffBtnKey)
            {
                // ランダムのOn/Off
                CGameWork.m_OptionData.m_bGraphicCharaRand = CGameWork.m_OptionData.m_bGraphicCharaRand ? false : true;
                // Flipping the random flag to off also redraws the favourite icon through
                // SetGraphicCharaRand.
                SetGraphicCharaRand();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == GraphicFavoriteCharaBtnKey)	// キャラ選択
            {
                // Ignored while a request is connecting. The early return also skips the button
                // sound at the end of this method.
                if (CNetworkRequest.isStatusConnecting)
                    return;

                // Opens the character enhancement scene in its GameSetting call type. The callback
                // reads the chosen character's ID from
                // CCharacterEnhancement.m_DecisionCharaPossID, then stores it, draws it, saves it
                // locally and sends it to the server.
                CCharacterEnhancement.SceneSetting(1001, CCharacterEnhancement.CallType.GameSetting, () =>
                {
                    CGameWork.m_OptionData.m_GraphicCharacterPossID = CCharacterEnhancement.m_DecisionCharaPossID;
                    SetGraphicCharacter();
                    CGameWork.SaveOptionData();

                    // Home背景キャラクターの更新リクエストも送る
                    CHome.RequestTalkChara(true);
                    // Sends the option data to the server, with taps blocked until the request
                    // ends.
                    _NetworkCoroutine(true);
                });
            }
            else if (i_Btn.m_Key == TextSpeedPlusBtnKey)   // テキストスピードプラス.
            {
                // Text levels step by 1 within 0..10, and reaching 10 makes SetFlowTextAction show
                // the whole preview at once. Setting the slider raises the text speed listener
                // when the value changes, which also replays the preview and saves.
                CGameWork.m_OptionData.m_TextSpeed += 1;
                if (CGameWork.m_OptionData.m_TextSpeed > 10)
                {
                    CGameWork.m_OptionData.m_TextSpeed = 10;
                }
                m_TextSpeedSlider.value = CGameWork.m_OptionData.m_TextSpeed;
                SetFlowTextAction(CGameWork.m_OptionData.m_TextSpeed);
                SetSliderDrawNumberTextSpeed();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == TextSpeedMinusBtnKey)   // テキストスピードマイナス.
            {
                CGameWork.m_OptionData.m_TextSpeed -= 1;
                if (CGameWork.m_OptionData.m_TextSpeed < 0)
                {
                    CGameWork.m_OptionData.m_TextSpeed = 0;
                }
                m_TextSpeedSlider.value = CGameWork.m_OptionData.m_TextSpeed;
                SetFlowTextAction(CGameWork.m_OptionData.m_TextSpeed);
                SetSliderDrawNumberTextSpeed();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == AutoSpeedPlusBtnKey)   // スキップスピードプラス.
            {
                // Same steps for the auto speed level, which also drives the preview.
                CGameWork.m_OptionData.m_AutoSpeed += 1;
                if (CGameWork.m_OptionData.m_AutoSpeed > 10)
                {
                    CGameWork.m_OptionData.m_AutoSpeed = 10;
                }
                m_AutoSpeedSlider.value = CGameWork.m_OptionData.m_AutoSpeed;
                SetFlowTextAction(CGameWork.m_OptionData.m_AutoSpeed);
                SetSliderDrawNumberAutoSpeed();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == AutoSpeedMinusBtnKey)   // スキップスピードマイナス.
            {
                CGameWork.m_OptionData.m_AutoSpeed -= 1;
                if (CGameWork.m_OptionData.m_AutoSpeed < 0)
                {
                    CGameWork.m_OptionData.m_AutoSpeed = 0;
                }
                m_AutoSpeedSlider.value = CGameWork.m_OptionData.m_AutoSpeed;
                SetFlowTextAction(CGameWork.m_OptionData.m_AutoSpeed);
                SetSliderDrawNumberAutoSpeed();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == AutoWaitPlusBtnKey)   // オートウェイトタイムプラス.
            {
                // The wait level steps the same way but never touches the preview.
                CGameWork.m_OptionData.m_AutoWait += 1;
                if (CGameWork.m_OptionData.m_AutoWait > 10)
                {
                    CGameWork.m_OptionData.m_AutoWait = 10;
                }
                m_AutoWaitSlider.value = CGameWork.m_OptionData.m_AutoWait;
                SetSliderDrawNumberAutoWait();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == AutoWaitMinusBtnKey)   // オートウェイトタイムマイナス.
            {
                CGameWork.m_OptionData.m_AutoWait -= 1;
                if (CGameWork.m_OptionData.m_AutoWait < 0)
                {
                    CGameWork.m_OptionData.m_AutoWait = 0;
                }
                m_AutoWaitSlider.value = CGameWork.m_OptionData.m_AutoWait;
                SetSliderDrawNumberAutoWait();
                CGameWork.SaveOptionData();
            }
            else if (i_Btn.m_Key == FragmentAutoLockNoneBtnKey || i_Btn.m_Key == FragmentAutoLockRarity5BtnKey||
                i_Btn.m_Key == FragmentAutoLockRarity4_5BtnKey)
            {
                //オートフラグメントロックボタン
                if (i_Btn.m_Key == FragmentAutoLockNoneBtnKey)
                {
                    CGameWork.m_OptionData.m_FragmentAutoLock = CGameOption.EFragLock.None;//ロックしない
                }
                else if (i_Btn.m_Key == FragmentAutoLockRarity5BtnKey)
                {
                    CGameWork.m_OptionData.m_FragmentAutoLock = CGameOption.EFragLock.Rarity5;//星5のみロック
                }
                else if (i_Btn.m_Key == FragmentAutoLockRarity4_5BtnKey)
                {
                    CGameWork.m_OptionData.m_FragmentAutoLock = CGameOption.EFragLock.Rarity4_5;//星4以上ロック
                }
                // Redraws the three exclusive switches. Unlike the sound, graphics and text
                // settings, this change is not saved with SaveOptionData here; it is sent to the
                // server through _NetworkCoroutine(true) with taps blocked.
                SetFragmentAutoLock();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
            }
            else if (i_Btn.m_Key == FirstFragmentLockOnBtnKey || i_Btn.m_Key == FirstFragmentLockOffBtnKey)
            {
                // 初めてフラグメントを取得した時におすすめ編成を自動ロックするかのオンオフ
                CGameWork.m_OptionData.m_bFirstFragmentLock = CGameWork.m_OptionData.m_bFirstFragmentLock ? false : true;
                // This flag is flipped, not set, so either button toggles it; the result goes to
                // the server rather than to local storage.
                SetFirstFragmentLock();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
            }
            else if (i_Btn.m_Key == NotifApRecoverOnBtnKey || i_Btn.m_Key == NotifApRecoverOffBtnKey)
            {
                // APが全回復した時の通知オンオフ
                CGameWork.m_OptionData.m_bNotifApRecover = CGameWork.m_OptionData.m_bNotifApRecover ? false : true;
                // Each notification flag is flipped by either of its buttons, redrawn, and sent to
                // the server in the same way.
                SetNotifApRecover();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
            }
            else if (i_Btn.m_Key == NotifExpenditionOnBtnKey || i_Btn.m_Key == NotifExpenditionOffBtnKey)
            {
                // 終了いてない派遣があった時の通知オンオフ
                CGameWork.m_OptionData.m_bNotifExpendition = CGameWork.m_OptionData.m_bNotifExpendition ? false : true;
                SetNotifExpendition();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
            }
            else if (i_Btn.m_Key == NotifAdminiOnBtnKey || i_Btn.m_Key == NotifAdminiOffBtnKey)
            {
                // お知らせの通知オンオフ
                CGameWork.m_OptionData.m_bNotifAdmini = CGameWork.m_OptionData.m_bNotifAdmini ? false : true;
                SetNotifAdmini();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
            }
            else if (i_Btn.m_Key == NotifLateNightOnBtnKey || i_Btn.m_Key == NotifLateNightOffBtnKey)
            {
                // おやすみ通知のオンオフ
                CGameWork.m_OptionData.m_bNotifLateNight = CGameWork.m_OptionData.m_bNotifLateNight ? false : true;
                SetNotifLateNight();

				// 認証が必要な項目なので通信する.
				_NetworkCoroutine(true);
			}
            else if (i_Btn.m_Key == BackBtnKey)	// 戻る.
            {
                // Returns to the home top page through CHomeTop.SceneSetting.
                CHomeTop.SceneSetting(0);
            }

            // Runs after every branch except the early return for the favourite character. The
            // back key plays the cancel sound and all other keys play the OK sound, including
            // presses that changed nothing.
            if ( i_Btn.m_Key==BackBtnKey )
            {
		        CSound.PlaySE(CSnddef.SE_CANCEL);
            }
            else
            {
		        CSound.PlaySE(CSnddef.SE_OK);
            }
        }
    }
}
