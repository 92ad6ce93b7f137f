/*
 * Runs a Unity screen that edits or displays support parties, each made of ten slots that hold a
 * character and an optional fragment. A static setup method fills the m_Send* fields and then
 * registers a home mode, sub mode or scene. Start copies those fields into the working statics and
 * wires up panels and buttons in the loaded prefab. In Formation mode three parties can be swiped
 * between and edited, and every edit sets m_bDataChange; _SetNetworkRequest later issues a save
 * request only if some party carries that flag. The confirmation modes show a single party,
 * read-only. Each frame Update pumps the buttons, re-resolves character and fragment references by
 * possession ID, locks swiping while the current party is empty, and enables or disables the
 * release buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.MD;

namespace Galvarex.Home
{
	//================================================================
	public class CHomeSupportSet : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Set in Awake to the first live instance and cleared in OnDestroy only by that same
		/// instance. The static wrappers return defaults while it is null.
		/// </summary>
		public static CHomeSupportSet m_Instance;

		//================================================================

		public enum Type
		{
			/// <summary>
			/// The only editable mode, with three swipeable parties. The other values show one
			/// party without edit controls.
			/// </summary>
			Formation,			// 編成
			Confirmation,		// 確認
			Confirmation_Friend,// 確認（フレンド対戦）
			Confirmation_Battle,// 確認（バトルリザルトポップアップ)
		}
		//----------------------------

		[SerializeField] Transform m_BgCanvas;
		/// <summary>
		/// Gets a sort priority one above m_BgCanvas, so the UI draws over the background filter.
		/// </summary>
		[SerializeField] Transform m_BaseCanvas;
		/// <summary>
		/// Parent of the instantiated Object_Support_Set prefab.
		/// </summary>
		[SerializeField] Transform m_SafeArea;

		/// <summary>
		/// Root of the instantiated prefab. Every Find path in this class is relative to it.
		/// </summary>
		Transform m_SupportSetTrans;

		/// <summary>
		/// One slot's contents. A null m_Chara means the slot is empty, and the fragment is only
		/// shown when a character is present.
		/// </summary>
		public class CPerson
		{
			public CCharacters.CParameter m_Chara = null;
			public CFragments.CParameter m_Fragment = null;
		}

		public class CParty
		{
			public string m_Name = null;
			/// <summary>
			/// Set by every edit to this party, and also when a swipe lands on it.
			/// _SetNetworkRequest reads it to decide whether to send anything.
			/// </summary>
			public bool m_bDataChange = false;

			public GameObject m_PanelObj = null;
			public RectTransform m_PanelRT = null;

			/// <summary>
			/// The panel's anchored x, captured when a drag or cursor move starts.
			/// _SwipeMovingCallBack adds the swipe offset to it.
			/// </summary>
			public float m_SwipeStartX = 0;

			public class CFormation
			{
				public CPerson m_Person = new CPerson();

				public GameObject m_CharaPanel = null;
				public GameObject m_EmptyPanel = null;

				public Image m_CharaIllust = null;
			}
			/// <summary>
			/// The array has CHARA_TYPE_MAX slots but starts with null elements. The SceneSetting*
			/// methods create each CFormation.
			/// </summary>
			public CFormation[] m_Formation = new CFormation[CHARA_TYPE_MAX];
		}

		//----------------------------

		public bool m_bGuideOpen;

		/// <summary>
		/// Assigned the same array reference as m_SendParty in Start, so edits on screen change the
		/// staged party objects too.
		/// </summary>
		public static CParty[] m_Party;
		/// <summary>
		/// Index of the party currently shown and edited. It wraps within 0..m_SupportPartyMax-1.
		/// </summary>
		public static int m_PartyNo;
		public const int PARTY_MAX = 3;
		/// <summary>
		/// Confirmation modes use a single party, so Start hides the panels numbered from 1 up to
		/// PARTY_MAX-1.
		/// </summary>
		public const int PARTY_CONFIRM_MAX = 1;
		static int m_SupportPartyMax;

		public const string GUIDE_ID = "guide_support";

		//バックボタンが押された時の対応
		public enum ErrorResult
		{
			/// <summary>
			/// Returned by ErrorDialog when there is no instance, or while CHomeMode.m_CorotineExe
			/// is set. _OnBack treats it as "leave the screen but don't navigate".
			/// </summary>
			None,
			/// <summary>
			/// Means the current Formation party has no characters, which blocks swiping and
			/// leaving.
			/// </summary>
			Error,
			OK,
		}

		/// <summary>
		/// Base sort order. The background canvas uses it, the base canvas uses +1, and child
		/// screens use +CHARA_TYPE_MAX.
		/// </summary>
		static int m_Priority;
		static Type m_Type;
		static bool m_bSkillLv1;

		/// <summary>
		/// A latch so the empty-party check fires once per drag. _SwipeMovingCallBack sets it and
		/// _SwipeMoveEndCallBack clears it.
		/// </summary>
		bool m_bDialogOpen;

		/// <summary>
		/// Staging values, written by the static setup methods before the scene instance exists and
		/// copied into the working statics by Start.
		/// </summary>
		public static CParty[] m_SendParty = null;
		public static int m_SendPartyNo;
		public static int m_SendSupportPartyMax;
		public static int m_SendPriority;
		public static Type m_SendType;
		public static bool m_bSendSkillLv1;
		/// <summary>
		/// Prepares Formation mode with three empty parties named by GetDefaultPartyName at
		/// priority 1000. StartNetworkRequest is passed as the coroutine for the SupportSet mode.
		/// </summary>
		public static void SceneSetting()
		{
			m_SendType = Type.Formation;
			m_SendPriority = 1000;
			m_SendSupportPartyMax = PARTY_MAX;
			m_bSendSkillLv1 = false;
			m_SendParty = new CParty[m_SendSupportPartyMax];
			for (var i = 0; i < m_SendSupportPartyMax; ++i)
			{
				m_SendParty[i] = new CParty();
				m_SendParty[i].m_Name = GetDefaultPartyName(i);
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					m_SendParty[i].m_Formation[j] = new CParty.CFormation();
				}
			}
			CHomeMode.SetNextMode(CHomeMode.EMode.SupportSet, StartNetworkRequest);
		}
		/// <summary>
		/// Builds one read-only party from i_SupportSetting. The array must hold at least
		/// CHARA_TYPE_MAX (10) entries, or the loop throws IndexOutOfRangeException.
		/// </summary>
		public static void SceneSettingConfirmation(int i_Priority, CSupportSetting[] i_SupportSetting, bool i_bSkillLv1)
		{
			m_SendType = Type.Confirmation;
			m_SendPriority = i_Priority;
			m_SendSupportPartyMax = PARTY_CONFIRM_MAX;
			m_bSendSkillLv1 = i_bSkillLv1;
			m_SendParty = new CParty[m_SendSupportPartyMax];
			for (var i = 0; i < m_SendSupportPartyMax; ++i)
			{
				m_SendParty[i] = new CParty();
				m_SendParty[i].m_Name = "";
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					m_SendParty[i].m_Formation[j] = new CParty.CFormation();
					// Slot j takes entry j, so the order of the settings array becomes the order
					// of the slots.
					m_SendParty[i].m_Formation[j].m_Person.m_Chara = i_SupportSetting[j].mCharacterParam;
					m_SendParty[i].m_Formation[j].m_Person.m_Fragment = i_SupportSetting[j].mFragmentParam;
				}
			}
			CHomeMode.AddSubMode(CHomeMode.EMode.SupportSet);
		}
		/// <summary>
		/// Same as SceneSettingConfirmation, except the skill-level-1 flag is always false.
		/// </summary>
		public static void SceneSettingConfirmationFriend(int i_Priority, CSupportSetting[] i_SupportSetting)
		{
			m_SendType = Type.Confirmation_Friend;
			m_SendPriority = i_Priority;
			m_SendSupportPartyMax = PARTY_CONFIRM_MAX;
			m_bSendSkillLv1 = false;
			m_SendParty = new CParty[m_SendSupportPartyMax];
			for (var i = 0; i < m_SendSupportPartyMax; ++i)
			{
				m_SendParty[i] = new CParty();
				m_SendParty[i].m_Name = "";
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					m_SendParty[i].m_Formation[j] = new CParty.CFormation();
					m_SendParty[i].m_Formation[j].m_Person.m_Chara = i_SupportSetting[j].mCharacterParam;
					m_SendParty[i].m_Formation[j].m_Person.m_Fragment = i_SupportSetting[j].mFragmentParam;
				}
			}
			CHomeMode.AddSubMode(CHomeMode.EMode.SupportSet);
		}
		//バトルリザルトポップアップ中にパーティ編成情報を呼び出す時用
		public static void SceneSettingConfirmationBattleResultPopup
		(int i_Priority, CSupportSetting[] i_SupportSetting, bool i_bSkillLv1 = false)
		{
			m_SendType = Type.Confirmation_Battle;
			m_SendPriority = i_Priority;
			m_SendSupportPartyMax = PARTY_CONFIRM_MAX;
			m_bSendSkillLv1 = i_bSkillLv1;
			m_SendParty = new CParty[m_SendSupportPartyMax];
			for (var i = 0; i < m_SendSupportPartyMax; ++i)
			{
				m_SendParty[i] = new CParty();
				m_SendParty[i].m_Name = "";
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					m_SendParty[i].m_Formation[j] = new CParty.CFormation();
					m_SendParty[i].m_Formation[j].m_Person.m_Chara = i_SupportSetting[j].mCharacterParam;
					m_SendParty[i].m_Formation[j].m_Person.m_Fragment = i_SupportSetting[j].mFragmentParam;
				}
			}
			// The fade length is in frames: half of CSystem.GetFps(), so 30 frames at 60 fps.
			CFade.FadeOutFrame(Color.black, CSystem.GetFps() / 2);//ポップアップシーンを破棄するタイミングが遅れる(バックグラウンドでシーンの破棄が行われるっぽい)ので念の為
			// SceneFade(true) waits for this fade to finish before it adds the scene.
			CSystem.CoroutineStart(SceneFade(true));
		}
		/// <summary>
		/// Shared by opening (true) and closing (false) in battle-popup mode. It waits until the
		/// current fade ends, adds or deletes the HomeSupportSet scene, then fades back in over
		/// half a second's worth of frames.
		/// </summary>
		static IEnumerator SceneFade(bool i_Start)
		{
			yield return new WaitWhile(() => !CFade.IsEnd());
			if (i_Start)
			{
				CScene.AddTask("HomeSupportSet");
			}
			else
			{
				CScene.Del("HomeSupportSet");
			}
			CFade.FadeInFrame(Color.black, CSystem.GetFps() / 2);
		}
		/// <summary>
		/// The mode coroutine for Formation. It waits for any request still connecting, issues
		/// ReqApiSupportGets, then waits again so the mode does not continue until the fetch ends.
		/// Confirmation types make no request, and the parameter is not read.
		/// </summary>
		static IEnumerator StartNetworkRequest(CHomeMode.CParamater i_Paramater)
		{
			if ( m_SendType == Type.Formation )
			{
				//----------------------------
				// 通信開始
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
				CNetworkRequest.ReqApiSupportGets();

				//----------------------------
				// 通信待ち
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
			}
		}

		/// <summary>
		/// With no instance, the null-conditional yields null, which in a Unity coroutine just
		/// waits one frame.
		/// </summary>
		public static IEnumerator SetNetworkRequest()
		{
			yield return m_Instance?._SetNetworkRequest();
		}
		/// <summary>
		/// Only Formation mode saves. One ReqApiSupportSets call covers all parties when at least
		/// one of them is flagged, and nothing is sent otherwise.
		/// </summary>
		public IEnumerator _SetNetworkRequest()
		{
			if ( m_Type == Type.Formation )
			{
				bool bChange = false;
				var max = m_SupportPartyMax;
				for ( int i = 0; i < max; i++ )
				{
					var rParty = m_Party[i];
					if ( rParty.m_bDataChange )
					{
						bChange = true;
					}
				}
				if ( bChange )
				{
					//----------------------------
					// 通信開始
					yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
					CNetworkRequest.ReqApiSupportSets();

					//----------------------------
					// 通信待ち
					yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
				}
			}
		}
		/// <summary>
		/// Appends the 1-based index to message M0014_01, so index 0 gives that message followed by
		/// "1".
		/// </summary>
		public static string GetDefaultPartyName(int i_Index)
		{
			return string.Format("{0}{1}", DSystemMessage.GetMessage("M0014_01"), i_Index + 1);
		}
		//================================================================
		// LifeCycle
		//================================================================
		//------------------------------------------------------------
		private void Awake()
		{
			// Only this component is destroyed on a duplicate, not its GameObject, and m_Instance
			// keeps the first instance.
			if (m_Instance != null)
			{
				GameObject.Destroy(this);
				return;
			}
			m_Instance = this;
		}
		//------------------------------------------------------------
		private void OnDestroy()
		{
			base.OnDestroy();
			// The check stops a destroyed duplicate from clearing the live instance.
			if (m_Instance == this)
			{
				m_Instance = null;
			}
			// Runs a collection and unloads unreferenced assets, so illustrations loaded for this
			// screen can be freed once it is gone.
			GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		//------------------------------------------------------------
		void Start()
		{
			// Copying here, and not in the setup methods, lets the setup run before the instance
			// exists.
			m_Party = m_SendParty;
			m_PartyNo = m_SendPartyNo;
			m_SupportPartyMax = m_SendSupportPartyMax;
			m_Priority = m_SendPriority;
			m_Type = m_SendType;
			m_bSkillLv1 = m_bSendSkillLv1;

			Transform trans = null;

			// 基本コンポーネントの独自の処理.
			CCanvasOrder.SetPriority(m_BgCanvas, m_Priority);
			CCanvasOrder.SetPriority(m_BaseCanvas, m_Priority + 1);
			CResource.LoadPrefabTrans("BG_Filter.prefab", "BG_Filter", m_BgCanvas, UtDefine.EAssetBundleType.UI_Common);

			m_SupportSetTrans = CResource.LoadPrefabTrans
				("Object_Support_Set.prefab",
				"Object_Support_Set",
				m_SafeArea, UtDefine.EAssetBundleType.UI_Support);
			// Cached for the Enemy and Bonus buttons, which toggle which of the two is shown.
			m_EnemyInfoObj = m_SupportSetTrans.Find("Support_Confirm/Header/Info_Enemy").gameObject;
			m_BonusInfoObj = m_SupportSetTrans.Find("Support_Confirm/Header/Info_Bonus").gameObject;

			trans = m_SupportSetTrans.Find("Btn_Menu");
			trans.gameObject.SetActive(false);

			// Panel names are zero-padded and 0-based (party 1 gives Support_Arrangement01). The
			// frames are 1-based: slot 0 gives Frame01.
			for ( int i = 0; i < m_SupportPartyMax; i++ )
			{
				var strPanelName = string.Format("Support_Set/SupportPanel/Support_Arrangement{0:00}", i);
				m_Party[i].m_PanelObj = m_SupportSetTrans.Find(strPanelName).gameObject;
				m_Party[i].m_PanelRT = m_Party[i].m_PanelObj.GetComponent<RectTransform>();
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					m_Party[i].m_Formation[j].m_EmptyPanel = m_Party[i].m_PanelObj.transform.Find
					(string.Format("Organization/Frame{0:00}/Frame_Empty_Support", j + 1)).gameObject;
					trans = m_Party[i].m_PanelObj.transform.Find
					(string.Format("Organization/Frame{0:00}/Frame_Chara", j + 1));
					m_Party[i].m_Formation[j].m_CharaPanel = trans.gameObject;
					m_Party[i].m_Formation[j].m_CharaIllust = trans.Find("Image_Character").GetComponent<Image>();
				}
			}
			// Illustrations load over several frames, so Start returns before every slot is drawn.
			StartCoroutine(_IllustLoadCoroutine());

			m_BtnCtr.Initialize(m_BaseCanvas.GetComponent<RectTransform>());

			trans = m_SupportSetTrans.Find("Btn_Back_Horizontal");
			// The on-screen back button and the Android back key both go through _OnBack. The key
			// callback discards its return value.
			var new_button = m_BtnCtr.AddButton(BackBtnKey, trans.gameObject, _PushButton);
			new_button.SetAndroidBackKey(() => _OnBack());

			// This runs before the swipe helper exists. SetPanelPosition does not use
			// m_PanelSwipe, so the order is fine.
			SetPanelPosition();
			if ( m_Type == Type.Formation )
			{
				//----------------------------
				// スワイプ
				m_PanelSwipe = new CPanelSwipeWidth();
				// m_PanelSwipe is created only here and stays null in the confirmation types. The
				// handlers that use it without a null check, such as _OnDownButton and the cursor
				// buttons, are only attached in this branch.
				m_PanelSwipe.Initialize(m_BaseCanvas.GetComponent<RectTransform>(), PENEL_SIZE_WIDTH, _SwipeMovingCallBack, _SwipeMoveEndCallBack, 1819);

				// ガイド
				trans = m_SupportSetTrans.Find("Support_Organization/Btn_Guide");
				m_BtnCtr.AddButton(GuideBtnKey, trans.gameObject, _PushButton);
				// The guide opens on its own on first boot, with no close callback. m_bGuideOpen
				// stays false in that case.
				if ( CGuideWindow.IsFirstBoot(GUIDE_ID))
				{
					CGuideWindow.Create(GUIDE_ID, null);
				}
				// ステータスボタン
				trans = m_SupportSetTrans.Find("Support_Organization/Btn_Organization/Btn_Status");
				m_BtnCtr.AddButton(StatusBtnKey, trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

				trans = m_SupportSetTrans.Find("Cursor_Swipe/Left");
				m_BtnCtr.AddButton(CursorLeftBtnKey, trans.gameObject, _PushButton);

				trans = m_SupportSetTrans.Find("Cursor_Swipe/Right");
				m_BtnCtr.AddButton(CursorRightBtnKey, trans.gameObject, _PushButton);

				trans = m_SupportSetTrans.Find("Support_Organization/Panel_Support_Name/Btn_Change_Name");
				m_BtnCtr.AddButton(NameChangeBtnKey, trans.gameObject, _PushButton);

				trans = m_SupportSetTrans.Find("Support_Organization/Btn_Organization/Btn_Chara_Release");
				m_BtnCtr.AddButton(CharaReleaseBtnKey, trans.gameObject, _PushButton);

				trans = m_SupportSetTrans.Find("Support_Organization/Btn_Organization/Btn_Fragment_Release");
				m_BtnCtr.AddButton(FragmentReleaseBtnKey, trans.gameObject, _PushButton);

				for ( int i = 0; i < m_SupportPartyMax; i++ )
				{

					{
						trans = m_Party[i].m_PanelObj.transform.Find("Panel");
						// The panel background has only a down handler, so pressing empty space
						// starts a drag without any click action.
						m_BtnCtr.AddButton(PartyPanelBtnKey, trans.gameObject, null, _OnDownButton, null, null, null, null);
					}

					for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
					{
						var Btn_Empty = m_BtnCtr.AddButton
						(EmptyPanelBtnKey, m_Party[i].m_Formation[j].m_EmptyPanel, _PushButton, _OnDownButton, null, null, null, null);
						// The stored slot index is read back by GetParamInt in the handlers. They
						// pair it with m_PartyNo, not with the index of the panel the button sits
						// on.
						Btn_Empty.SetParamInt(j);

						// キャラパネル
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform;
						// A fully transparent Image gives the character frame a graphic, which
						// uGUI needs before the frame can receive pointer events.
						trans.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);

						Btn_Empty = m_BtnCtr.AddButton
						(CharaPanelBtnKey, trans.gameObject, _PushButton, _OnDownButton, null, null, _OnLongPress, null);//キャラ詳細呼出しをlongpressに変更したので追加
						Btn_Empty.SetParamInt(j);

						// キャラボタン
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform.Find("Frame_Equip/Image_Equip_On");
						// The equip-on and equip-off images share EquipBtnKey. Only the equip-on
						// image opens fragment details on long press.
						Btn_Empty = m_BtnCtr.AddButton
						(EquipBtnKey, trans.gameObject, _PushButton, _OnDownButton, null, null, _OnLongPress, null);//武器詳細呼出しをlongpressに変更したので追加
						Btn_Empty.SetParamInt(j);

						// フラグメントボタン
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform.Find("Frame_Equip/Image_Equip_Off");
						Btn_Empty = m_BtnCtr.AddButton
						(EquipBtnKey, trans.gameObject, _PushButton, _OnDownButton, null, null, null, null);
						Btn_Empty.SetParamInt(j);
					}
				}
				// Shows the name of the starting party. SetPanelPosition already did this, so this
				// call repeats it.
				ReDrawPartyName();
			}
			else
			{
				//----------------------------
				// 確認

				// ガイド
				trans = m_SupportSetTrans.Find("Support_Confirm/Header/Btn_Guide");
				// Confirmation branch. Edit controls are hidden and the Support_Confirm header is
				// shown.
				m_BtnCtr.AddButton(GuideBtnKey, trans.gameObject, _PushButton);

				trans = m_SupportSetTrans.Find("Cursor_Swipe");
				trans.gameObject.SetActive(false);

				trans = m_SupportSetTrans.Find("Support_Organization");
				trans.gameObject.SetActive(false);

				trans = m_SupportSetTrans.Find("Support_Confirm");
				trans.gameObject.SetActive(true);

				//----------------------------
				// 敵情報
				if ( m_Type == Type.Confirmation_Friend || m_Type == Type.Confirmation_Battle )
				{
					//フレンド対戦とポップアップ中に呼び出しは戦闘情報表示しない
					trans = m_SupportSetTrans.Find("Support_Confirm/Header/Info_Enemy");
					trans.gameObject.SetActive(false);
				}
				else
				{
					// Fills the header from the battle data for CGameWork.m_BattleData.m_BtlID.
					// Each returned pair holds type data in Item1 and a button transform in Item2.
					var rEnemyType = CCommonUI.SetBattleInfo(
					m_SupportSetTrans.Find("Support_Confirm/Header"),
					DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID),
					3
					);
					trans = m_SupportSetTrans.transform.Find("Support_Confirm/Header/Info_Enemy/Btn_Enemy");
					m_BtnCtr.AddButton(EnemyBtnKey, trans.gameObject, _PushButton);
					trans = m_SupportSetTrans.transform.Find("Support_Confirm/Header/Info_Bonus/Btn_Bonus");
					m_BtnCtr.AddButton(BonusBtnKey, trans.gameObject, _PushButton);
					trans = m_SupportSetTrans.Find("Support_Confirm/Header/Info_Enemy/Btn_CorrelationDiagram");
					m_BtnCtr.AddButton(DiagramBtnKey, trans.gameObject, _PushButton);
					for ( int i = 0; i < rEnemyType.Count; i++ )
					{
						var Btn = m_BtnCtr.AddButton(EnemyTypeBtnKey, rEnemyType[i].Item2.gameObject, _PushButton);
						Btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
						Btn.SetParamInt(i);
						// m_EnemyTypeList is filled only here, so in Formation mode
						// UpdateTypeCompatibility finds no switched button and does nothing.
						m_EnemyTypeList.Add(new CCommonUI.CEnemyType()
						{ m_Button = Btn, m_TypeData = rEnemyType[i].Item1 });
					}
					// Switches on the first enemy type before the compatibility markers are
					// computed.
					CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, 0);
					//このタイミングで一度更新しておく
					UpdateTypeCompatibility();
				}
				//----------------------------
				// 未使用パネルを削除
				for(int i = 1; i < PARTY_MAX; ++ i)
				{
					trans = m_SupportSetTrans.Find(string.Format("Support_Set/SupportPanel/Support_Arrangement{0:00}", i));
					trans.gameObject.SetActive(false);
				}

				// ステータスのみ
				trans = m_SupportSetTrans.Find("Support_Confirm/Btn_Preparation/Btn_Status");
				m_BtnCtr.AddButton(StatusBtnKey, trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

				for ( int i = 0; i < m_SupportPartyMax; i++ )
				{
					for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
					{
						// 空きパネルボタン
						m_Party[i].m_Formation[j].m_EmptyPanel.GetComponent<Button>().enabled = false;

						// キャラパネル
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform;
						trans.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);

						// In confirmation a plain click opens character details, where Formation
						// uses a long press.
						var Btn_Empty = m_BtnCtr.AddButton(CharaPanelBtnKey, trans.gameObject, _PushButton);//キャラ詳細呼出しをlongpressからtriggerに変更したので追加
						Btn_Empty.SetParamInt(j);

						// キャラボタン
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform.Find("Frame_Equip/Image_Equip_On");
						Btn_Empty = m_BtnCtr.AddButton(EquipBtnKey, trans.gameObject, _PushButton);//武器詳細呼出しをlongpressからtriggerに変更したので追加
						Btn_Empty.SetParamInt(j);

						// フラグメントボタン
						trans = m_Party[i].m_Formation[j].m_CharaPanel.transform.Find("Frame_Equip/Image_Equip_Off");
						// Registered without a callback, so pressing the empty-equip image does
						// nothing here.
						Btn_Empty = m_BtnCtr.AddButton(EquipBtnKey, trans.gameObject);
						Btn_Empty.SetParamInt(j);
					}
				}
			}
		}

		//------------------------------------------------------------
		void Update()
		{
			// The buttons run first, so edits made by this frame's input are seen by the reference
			// and release checks that follow.
			m_BtnCtr.Update();
			Update_ReferenceChange();
			UpdateSlideNg();
			CheckReleaseCharacter();
			CheckReleaseFlagment();
		}
		/// <summary>
		/// Runs the empty-party check every frame with i_bOpen false, so no dialog appears. Swiping
		/// is locked while the current party has no characters.
		/// </summary>
		private void UpdateSlideNg()
		{
			if(m_PanelSwipe==null) return;
			if ( ErrorDialog(false)==ErrorResult.Error )
			{
				m_PanelSwipe.SetSlideNg(true);
			}
			else
			{
				m_PanelSwipe.SetSlideNg(false);
			}
		}

		/// <summary>
		/// Takes the type ID of the first switched-on enemy type button and refreshes the
		/// Buff_Debuff marker of every occupied slot in every party against it. With no button on,
		/// nothing changes.
		/// </summary>
		void UpdateTypeCompatibility()
		{
			// 敵が何のタイプか探す
			string enemyType = "";
			foreach(var type in m_EnemyTypeList)
			{
				if(type.m_Button.m_bButtonSwitch)
				{
					enemyType = type.m_TypeData.m_sID;
					break;
				}
			}

			// 更新
			if(!string.IsNullOrEmpty(enemyType))
			{
				for(int i = 0; i < m_SupportPartyMax; ++i)
				{
					var party = m_Party[i];
					foreach(var form in party.m_Formation)
					{
						if(form.m_Person.m_Chara!=null)
						{
							CCommonUI.UpdateTypeCompatibility
							(form.m_Person.m_Chara.m_strTypeID, 
							form.m_CharaPanel.transform.Find("Icon_Class/Buff_Debuff"), 
							enemyType);
						}
					}
				}
			}
		}
		//------------------------------------------------------------
		void ReDrawPartyName()
		{
			// Only Formation has the name panel. The other types return before touching it.
			if(m_Type!=Type.Formation) return;
			var rTrans = m_SupportSetTrans.Find("Support_Organization/Panel_Support_Name/Text_Name");
			rTrans.GetComponent<TMPro.TextMeshProUGUI>().text = m_Party[m_PartyNo].m_Name;
		}

		/// <summary>
		/// Called when the name sub-scene ends. The party is flagged only if its name differs from
		/// the backup taken when the scene opened.
		/// </summary>
		private void _PartyNameSettingSceneEnd()
		{//_PartyNameSettingSceneサブシーン終わったよコールバック
			ReDrawPartyName();
			if ( m_BackupPartyName != m_Party[m_PartyNo].m_Name )
			{
				m_BackupPartyName = m_Party[m_PartyNo].m_Name;
				m_Party[m_PartyNo].m_bDataChange = true;
			}
		}
		string m_BackupPartyName;

		CPanelSwipeWidth m_PanelSwipe;
		//================================================================
		/** 
		 *  編成
		 */
		//================================================================
		//------------------------------------------------------------
		void SetStatusDraw(bool i_bOn)
		{
			m_bDrawStatus = i_bOn;
			for ( int i = 0; i < m_SupportPartyMax; i++ )
			{
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					var tr = m_Party[i].m_Formation[j].m_CharaPanel.transform.Find("Status_Character");
					tr.gameObject.SetActive(m_bDrawStatus);
					CIconUtility.FrameCharaStatus(m_Party[i].m_Formation[j].m_CharaPanel.transform, false);
				}
			}
		}
		bool m_bDrawStatus; // 現在ステ表示中か

		//------------------------------------------------------------
		void CheckReleaseCharacter()
		{
			// Enables the character-release button as soon as any slot of the current party holds
			// a character, and disables it when all ten are empty. Interactable is only called
			// when the state changes.
			if(m_Type!=Type.Formation) return;

			bool bAllEmpty = false;
			var rParty = m_Party[m_PartyNo];
			for ( int i = 0; i < CHARA_TYPE_MAX; i++ )
			{
				if ( rParty.m_Formation[i].m_Person.m_Chara != null )
				{
					bAllEmpty = true;
					break;
				}
			}
			var rButton = m_BtnCtr.GetButton(CharaReleaseBtnKey);

			if ( bAllEmpty )
			{
				if ( !rButton.IsInteractable() )
				{
					rButton.Interactable(true);
				}
			}
			else
			{
				if ( rButton.IsInteractable() )
				{
					rButton.Interactable(false);
				}
			}
		}

		//------------------------------------------------------------
		void CheckReleaseFlagment()
		{
			// Enables the fragment-release button when at least one slot holds both a character
			// and a fragment. A fragment on an empty slot does not count.
			if ( m_Type != Type.Formation ) return;

			bool bAllEmpty = false;
			var rParty = m_Party[m_PartyNo];
			for ( int i = 0; i < CHARA_TYPE_MAX; i++ )
			{
				var rForm = rParty.m_Formation[i];
				if ( rForm.m_Person.m_Chara != null && rForm.m_Person.m_Fragment != null )
				{
					bAllEmpty = true;
					break;
				}
			}
			var rButton = m_BtnCtr.GetButton(FragmentReleaseBtnKey);

			if ( bAllEmpty )
			{
				if ( !rButton.IsInteractable() )
				{
					rButton.Interactable(true);
				}
			}
			else
			{
				if (rButton.IsInteractable())
				{
					rButton.Interactable(false);
				}
			}
		}
		//------------------------------------------------------------
		bool _SwipeMovingCallBack( bool i_bAutoMove )
		{
			//左右キーで呼び出された場合、ドラッグ開始時にダイアログチェック
			//ドラッグでスワイプしていった場合、ドラッグ開始時にダイアログチェック済みなのでここで処理する
			bool bError = true;
			if(Mathf.Abs(m_PanelSwipe.GetMoveLen()) > 100 && !m_bDialogOpen)
			{
				//確認ダイアログ初回移動時のみチェック
				if ( ErrorDialog(!i_bAutoMove)==ErrorResult.Error )
				{
					if(!i_bAutoMove) CSound.PlaySE(10003);
					m_bDialogOpen = true;	
					m_PanelSwipe.ForcedTerminationRepair();
					bError = false;
				}
			}

			var fMove = m_PanelSwipe.GetMovePos();
			for ( int i = 0; i < m_SupportPartyMax; i++ )
			{
				RectTransform rTransform = m_Party[i].m_PanelRT;
				rTransform.anchoredPosition = new Vector2
				(m_Party[i].m_SwipeStartX + fMove, rTransform.anchoredPosition.y);
			}
			return bError;
		}
		/// <summary>
		/// A Right move steps back and a Left move steps forward, both wrapping. With 3 parties, 0
		/// moving Right gives (-1+3)%3 = 2 and 2 moving Left gives 0. Adding m_SupportPartyMax
		/// first keeps the value non-negative, since C# % keeps the sign of the dividend.
		/// </summary>
		void _SwipeMoveEndCallBack(CPanelSwipeWidth.EMoveDir i_Dir)
		{
			//dir方向に1コマ動いた
			if ( i_Dir == CPanelSwipeWidth.EMoveDir.Right )
			{
				m_PartyNo--;
				m_PartyNo = (m_PartyNo + m_SupportPartyMax) % m_SupportPartyMax;
				m_Party[m_PartyNo].m_bDataChange = true;
			}
			else if ( i_Dir == CPanelSwipeWidth.EMoveDir.Left )
			{
				m_PartyNo++;
				m_PartyNo %= m_SupportPartyMax;
				m_Party[m_PartyNo].m_bDataChange = true;
			}
			SetPanelPosition();

			m_bDialogOpen = false;
		}
		public const float PENEL_SIZE_WIDTH = 1820.0f;
		/// <summary>
		/// In Formation the current party sits at x=20 and the next at 20+1820 = 1840, and the last
		/// in the rotation goes to -1800 so it waits to the left. With m_PartyNo 1 of 3: party 1
		/// goes to 20, party 2 to 1840 and party 0 to -1800. Only the current party's Pager_0N "on"
		/// marker stays active.
		/// </summary>
		void SetPanelPosition()
		{
			if(m_Type==Type.Formation)
			{
				for ( int i = 0; i < m_SupportPartyMax; i++ )
				{
					var nPartyNo = (m_PartyNo + i) % m_SupportPartyMax;
					if ( i == m_SupportPartyMax - 1 )
					{
						CGameObjCtr.SetRectTransformPosition(m_Party[nPartyNo].m_PanelObj, new Vector3(-1800f, 0, 0));
					}
					else
					{ 
						CGameObjCtr.SetRectTransformPosition(m_Party[nPartyNo].m_PanelObj, new Vector3(20f + PENEL_SIZE_WIDTH * i, 0, 0));
					}
					var strPagerPath = string.Format("Support_Organization/Panel_Support_Name/Choice/obj/Pager_{0:00}/on", (nPartyNo + 1));
					var rTrans = m_SupportSetTrans.transform.Find(strPagerPath);
					if ( i == 0 )
					{
						rTrans.gameObject.SetActive(true);
					}
					else
					{
						rTrans.gameObject.SetActive(false);
					}
				}
				ReDrawPartyName();
			}
			else
			{
				CGameObjCtr.SetRectTransformPosition(m_Party[0].m_PanelObj, new Vector3(20f, 0, 0));
			}
		}
		/// <summary>
		/// Hides the character frame for an empty slot. Otherwise it shows the frame and shows
		/// Image_Equip_On only when a fragment is set.
		/// </summary>
		void SetCharacter(int i_PartyNo, int i_CharaIndex)
		{
			CParty.CFormation form = m_Party[i_PartyNo].m_Formation[i_CharaIndex];

			if ( form.m_Person.m_Chara == null )
			{
				form.m_CharaPanel.SetActive(false);
				return;
			}

			form.m_CharaPanel.SetActive(true);

			var rTrans = form.m_CharaPanel.transform.Find("Frame_Equip/Image_Equip_On");
			if ( form.m_Person.m_Fragment == null )
			{
				rTrans.gameObject.SetActive(false);
			}
			else
			{
				rTrans.gameObject.SetActive(true);
			}
		}

		//------------------------------------------------------------
		bool LoadCharacterFragmentIllust(CCharacters.CParameter i_ChrParam, CFragments.CParameter i_FrgParam, int i_PartyNo, int i_CharaIndex)
		{
			if ( i_ChrParam == null ) return false;

			OpenCharacterImageAssetBundle(i_ChrParam, CGameDefine.ECharaAssetBundle.Illust);
			if ( i_FrgParam != null ) OpenFragmentImageAssetBundle(i_FrgParam.m_Data);

			CIconUtility.ChangeFrameChara(
				m_Party[i_PartyNo].m_Formation[i_CharaIndex].m_CharaPanel.transform,
				i_ChrParam, i_FrgParam,
				false, false, false/*部位は行わない*/,
				false/*こっちでやる*/,
				m_bSkillLv1);
			return true;
		}
		/// <summary>
		/// Dereferences i_FrgParam, so callers must pass a non-null fragment. Only the fragment
		/// part of the frame is refreshed, and the character illustration is kept.
		/// </summary>
		bool LoadFragmentIllust(CCharacters.CParameter i_ChrParam, CFragments.CParameter i_FrgParam,
			int i_PartyNo, int i_CharaIndex)
		{
			if ( i_ChrParam == null ) return false;

			OpenFragmentImageAssetBundle(i_FrgParam.m_Data);

			CIconUtility.ChangeFrameChara_UpdateFragment(
				m_Party[i_PartyNo].m_Formation[i_CharaIndex].m_CharaPanel.transform,
				i_ChrParam, i_FrgParam,
				false, false, false/*部位は行わない*/);
			return true;
		}
		private void Update_PanelParam(CCharacters.CParameter i_ChrParam, CFragments.CParameter i_FrgParam,
			int i_PartyNo, int i_CharaIndex)
		{
			// Recomputes the frame's numbers without reloading images. Callers use it after a
			// fragment is removed.
			CIconUtility.ChangeFrameChara_UpdateParameter(
				m_Party[i_PartyNo].m_Formation[i_CharaIndex].m_CharaPanel.transform,
				i_ChrParam, i_FrgParam);
		}
		/// <summary>
		/// Each frame it looks up every occupied slot by possession ID. When the lookup returns a
		/// different object, the slot takes it and redraws. A null lookup keeps the old reference.
		/// Fragments are checked only when the character lookup succeeds.
		/// </summary>
		void Update_ReferenceChange()
		{
			if ( m_SendType == Type.Formation )
			{
				for ( int i = 0; i < m_SupportPartyMax; i++ )
				{
					for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
					{
						CParty.CFormation formation = m_Party[i].m_Formation[j];

						var chr = formation.m_Person.m_Chara;
						if ( chr != null )
						{
							var nextChr = CCharacters.Get_ByPossID(chr.m_PossessionID);
							if ( nextChr != null )
							{
								if ( chr != nextChr )
								{
									formation.m_Person.m_Chara = nextChr;
									LoadCharacterFragmentIllust( 
										formation.m_Person.m_Chara, 
										formation.m_Person.m_Fragment,
										i, j);
									SetCharacter(i, j);
								}
								var frg = formation.m_Person.m_Fragment;
								if ( frg != null )
								{
									var nextFrg = CFragments.Get_ByPossID(frg.m_PossessionID);
									if ( nextFrg != null )
									{
										if ( frg != nextFrg )
										{
											formation.m_Person.m_Fragment = nextFrg;
											LoadFragmentIllust(
												formation.m_Person.m_Chara,
												formation.m_Person.m_Fragment,
												i, j);
											SetCharacter(i, j);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		//非表示状態で行って、処理落ち時を想定してSetCharacterと個別対応
		IEnumerator _IllustLoadCoroutine()
		{
			var basePartyNo = m_PartyNo;
			// ロード優先順位
			// 1PCを前に挿し込んだ状態での(1左、1右、2左、2右……）の順序
			for ( int i = 0; i < m_SupportPartyMax; ++ i )
			{
				int partyNo = 0;
				if ( i % 2 == 0 )
				{
					partyNo = basePartyNo - (i / 2);
					partyNo = (partyNo + m_SupportPartyMax) % m_SupportPartyMax;
				}
				else
				{
					partyNo = basePartyNo + (i / 2 + 1);
					partyNo %= m_SupportPartyMax;
				}
				for ( int j = 0; j < CHARA_TYPE_MAX; j++ )
				{
					CParty.CFormation formation = m_Party[partyNo].m_Formation[j];
					if ( LoadCharacterFragmentIllust( formation.m_Person.m_Chara, formation.m_Person.m_Fragment, partyNo, j ) )
					{
						SetCharacter(partyNo, j);
						UpdateTypeCompatibility();
						yield return null;
					}
				}
			}
		}
		//編成人数が0の時true
		bool CheckZeroParty()
		{
			var n = 0;
			for ( var i = 0; i < CHARA_TYPE_MAX; i++ )
			{
				if ( m_Party[m_PartyNo].m_Formation[i].m_Person.m_Chara != null )
				{
					n++;
				}
			}
			return n == 0;
		}

		//static
		public static ErrorResult ErrorDialog(bool i_bOpen)
		{
			if(!m_Instance) return ErrorResult.None;
			return m_Instance._ErrorDialog(i_bOpen);
		}
		//------------------------------------------------------------
		ErrorResult _ErrorDialog(bool i_bOpen)
		{
			if ( m_SendType == Type.Formation )
			{
				if ( CHomeMode.m_CorotineExe ) return ErrorResult.None;

				if ( CheckZeroParty() )
				{
					//編成人数がゼロになっている場合はダイアログを表示してシーン遷移をさせない
					if ( i_bOpen )
					{
						new CDialog(
							CDialog.EType.OK,
							CDialog.ETitle.PartyError, 
							DSystemMessage.GetMessage("M0014_04"));//隊員１人以上を編成してください。
					}
					return ErrorResult.Error;
				}
			}
			return ErrorResult.OK;
		}
		//------------------------------------------------------------
		public static bool OnBack()
		{
			if (m_Instance == null) return true;
			return m_Instance._OnBack();
		}
		/// <summary>
		/// On Error it plays SE 10003 and returns false to stay. On OK it leaves by type: Formation
		/// goes to home top, battle popup fades and deletes its scene, and the other types pop the
		/// sub mode. None returns true without navigating.
		/// </summary>
		bool _OnBack()
		{
			var result = _ErrorDialog(true);

			if (result == ErrorResult.Error)
			{
				CSound.PlaySE(10003);
				return false;
			}
			else
			if ( result == ErrorResult.OK )
			{
				if ( m_Type == Type.Formation )
				{
					CHomeTop.SceneSetting(0);
				}
				else if (m_Type ==Type.Confirmation_Battle)
				{
					CFade.FadeOut(Color.black, 0.5f);
					StartCoroutine(SceneFade(false));
				}
				else
				{
					CHomeMode.DelSubMode();
				}
			}
			return true;
		}
		//------------------------------------------------------------
		void _PushButton(CButton i_Btn)
		{
			var key = i_Btn.m_Key;
			switch(key)
			{
				case GuideBtnKey:
					// Stops a second guide window from stacking. The close callback clears the
					// flag.
					if ( m_bGuideOpen ) break;
					m_bGuideOpen = true;
					CGuideWindow.Create(GUIDE_ID, () => m_bGuideOpen = false);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case CursorLeftBtnKey:
				case CursorRightBtnKey:
					// Presses during a running page animation are ignored. Start positions are
					// captured before StartPage so the moving callback offsets from where the
					// panels are now.
					if ( m_PanelSwipe.IsPlaying() )
					{
						break;
					}
					var cursorResult = ErrorDialog(true);
					if (cursorResult == ErrorResult.OK)
					{
						for (var j = 0; j < m_SupportPartyMax; ++j)
						{
							m_Party[j].m_SwipeStartX = m_Party[j].m_PanelRT.anchoredPosition.x;
						}

						CPanelSwipeWidth.EMoveDir nDir;
						if ( i_Btn.m_Key == CursorLeftBtnKey )
						{
							// 左
							nDir = CPanelSwipeWidth.EMoveDir.Right;
						}
						else
						{
							// 右
							nDir = CPanelSwipeWidth.EMoveDir.Left;
						}
						m_PanelSwipe.StartPage(nDir, true);
					}
					else if (cursorResult == ErrorResult.Error)
					{
						CSound.PlaySE(10003);
					}
					break;
				case NameChangeBtnKey:
					// Opens the name scene only once. The backup lets _PartyNameSettingSceneEnd
					// see whether the name changed.
					if ( !CScene.IsExist("HomeSupportSetName") )
					{
						m_BackupPartyName = m_Party[m_PartyNo].m_Name;
						CScene.AddTask("HomeSupportSetName", _PartyNameSettingSceneEnd);
						CSound.PlaySE(CSnddef.SE_OK);
					}
					break;
				case EmptyPanelBtnKey:
				case CharaPanelBtnKey:
					{
						if (m_Type == Type.Formation)
						{
							int index = i_Btn.GetParamInt();
							var formation = m_Party[m_PartyNo].m_Formation[index];

							// Opens character selection above this screen (1000+10 = 1010 for the
							// default priority), filtered by slot index. Empty strings stand for
							// no character or no fragment.
							CHomeCharacterSelect.SceneSettingSupport(
								m_Priority + CHARA_TYPE_MAX,
								CFriendFilter.IndexToFilter(index),
								formation.m_Person.m_Chara != null ? formation.m_Person.m_Chara.m_PossessionID : "",
								formation.m_Person.m_Fragment != null ? formation.m_Person.m_Fragment.m_PossessionID : "",
								1,
								() =>
								{
									// "back" leaves the slot as it is. "remove" clears the
									// character and its fragment. "ok" takes the first selection
									// and keeps the slot's fragment. The closure captures this
									// slot and index but reads m_PartyNo when it runs.
									switch( CHomeCharacterSelect.m_DecisionProcess )
									{
										case "back":
											break;
										case "remove":
											formation.m_Person.m_Chara = null;
											formation.m_Person.m_Fragment = null;
											SetCharacter(m_PartyNo, index);
											m_Party[m_PartyNo].m_bDataChange = true;
											break;
										case "ok":
											formation.m_Person.m_Chara
												= CCharacters.Get_ByPossID(CHomeCharacterSelect.m_SelectInfo[0].m_CharaPossID);
											LoadCharacterFragmentIllust( 
												formation.m_Person.m_Chara, 
												formation.m_Person.m_Fragment,
												m_PartyNo, index);
											SetCharacter(m_PartyNo, index);
											m_Party[m_PartyNo].m_bDataChange = true;
											break;
									}
								});
						}
						else
						{
							// Outside Formation only character panels react, and
							// _CallCharacterDetail plays its own sound. The break leaves the
							// switch before PlaySE.
							if (key != CharaPanelBtnKey) break;
							_CallCharacterDetail(i_Btn);
						}
						CSound.PlaySE(CSnddef.SE_OK);
					}
					break;
				case EquipBtnKey:
					if ( m_Type == Type.Formation )
					{
						int index = i_Btn.GetParamInt();
						var formation = m_Party[m_PartyNo].m_Formation[index];

						// Opens fragment selection with the slot's current fragment and character
						// IDs. The callback handles "back", "remove" and "ok" the same way as the
						// character case.
						CHomeFragmentSelect.SceneSettingSupport(
							m_Priority + CHARA_TYPE_MAX,
							formation.m_Person.m_Fragment != null ? formation.m_Person.m_Fragment.m_PossessionID : "",
							formation.m_Person.m_Chara != null ? formation.m_Person.m_Chara.m_PossessionID : "",
							1,
							() =>
							{
								switch ( CHomeFragmentSelect.m_DecisionProcess )
								{
									case "back":
										break;
									case "remove":
										formation.m_Person.m_Fragment = null;
										SetCharacter(m_PartyNo, index);
										Update_PanelParam(formation.m_Person.m_Chara, null,	m_PartyNo, index);
										m_Party[m_PartyNo].m_bDataChange = true;
										break;
									case "ok":
										// Holds the index of the slot in the current party that
										// already wears the chosen fragment, or -1 if none does.
										int strongest = -1;
										string selectFragmentID = CHomeFragmentSelect.m_SelectInfo[0].m_FragmentPossID;
										for ( int j = 0; j < m_Party[m_PartyNo].m_Formation.Length; j++ )
										{
											if ( m_Party[m_PartyNo].m_Formation[j].m_Person.m_Fragment != null &&
												m_Party[m_PartyNo].m_Formation[j].m_Person.m_Fragment.m_PossessionID == selectFragmentID )
											{
												strongest = j;
												break;
											}
										}
										//選んだフラグメントは編成内の他の隊員が装備していない
										if( strongest == -1 )
										{
											formation.m_Person.m_Fragment
												= CFragments.Get_ByPossID(CHomeFragmentSelect.m_SelectInfo[0].m_FragmentPossID);
											LoadFragmentIllust( 
												formation.m_Person.m_Chara, 
												formation.m_Person.m_Fragment,
												m_PartyNo, index);
											SetCharacter(m_PartyNo, index);
											
										}
										else
										{
											// 交換処理
											var swapTo = formation.m_Person;
											var swapFrom = m_Party[m_PartyNo].m_Formation[strongest].m_Person;
											var tFragment = swapTo.m_Fragment;
											swapTo.m_Fragment
											= CFragments.Get_ByPossID(CHomeFragmentSelect.m_SelectInfo[0].m_FragmentPossID);
											LoadFragmentIllust(
												swapTo.m_Chara,
												swapTo.m_Fragment,
												m_PartyNo, index);
											SetCharacter(m_PartyNo, index);
											if(tFragment==null)
											{
												swapFrom.m_Fragment = null;
												SetCharacter(m_PartyNo, strongest);
												// This passes the character of the slot being
												// cleared.
												Update_PanelParam(swapFrom.m_Chara, null, m_PartyNo, strongest);
											}
											else
											{
												swapFrom.m_Fragment = tFragment;
												LoadFragmentIllust(
												swapFrom.m_Chara, 
												swapFrom.m_Fragment,
												m_PartyNo, strongest);
												SetCharacter(m_PartyNo, strongest);
											}
										}

										m_Party[m_PartyNo].m_bDataChange = true;
										break;
								}
							});
					}
					else
					{
						_CallFragmentDetail(i_Btn);
					}
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case CharaReleaseBtnKey:
					// Asks for confirmation first. The SE_OK at the end of this case plays when
					// the dialog opens, and the callback plays its own sound for the choice.
					new CDialog
						(CDialog.EType.OkCancel, 
						CDialog.ETitle.Confirmation, 
						DSystemMessage.GetMessage("M0014_02"), 
						dlg =>
					{
						if ( dlg.m_SelectBtn == 0 )
						{ // OK.
							// Empties all ten slots of the current party, including their
							// fragments. The other parties are untouched.
							var rParty = m_Party[m_PartyNo];
							for ( var i = 0; i < CHARA_TYPE_MAX; i++ )
							{
								CParty.CFormation formation = rParty.m_Formation[i];

								formation.m_Person.m_Chara = null;
								formation.m_Person.m_Fragment = null;
								SetCharacter(m_PartyNo, i);
							}
							m_Party[m_PartyNo].m_bDataChange = true;
							CSound.PlaySE(CSnddef.SE_OK);
						}
						else
						{
							CSound.PlaySE(CSnddef.SE_CANCEL);
						}
					}, "", "", true);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case FragmentReleaseBtnKey:
					new CDialog
						(CDialog.EType.OkCancel, 
						CDialog.ETitle.Confirmation,
						DSystemMessage.GetMessage("M0014_03"), 
						dlg =>
					{
						if ( dlg.m_SelectBtn == 0 )
						{ // OK.
							// Removes only fragments. Occupied slots get their numbers refreshed,
							// while empty slots skip Update_PanelParam.
							var rParty = m_Party[m_PartyNo];
							for ( var i = 0; i < CHARA_TYPE_MAX; i++ )
							{
								CParty.CFormation formation = rParty.m_Formation[i];

								formation.m_Person.m_Fragment = null;
								SetCharacter(m_PartyNo, i);
								if ( formation.m_Person.m_Chara != null )
								{
									Update_PanelParam(formation.m_Person.m_Chara, null,
										m_PartyNo, i);
								}
							}
							m_Party[m_PartyNo].m_bDataChange = true;
							CSound.PlaySE(CSnddef.SE_OK);
						}
						else
						{
							CSound.PlaySE(CSnddef.SE_CANCEL);
						}
					}, "", "", true);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case StatusBtnKey:
					// Flips the status overlay on every panel at once.
					if ( m_bDrawStatus )
					{
						SetStatusDraw(false);
					}
					else
					{
						SetStatusDraw(true);
					}
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case EnemyBtnKey:
					// Enemy info and bonus info share one spot; each button hides its own panel
					// and shows the other.
					m_EnemyInfoObj.SetActive(false);
					m_BonusInfoObj.SetActive(true);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case BonusBtnKey:
					m_EnemyInfoObj.SetActive(true);
					m_BonusInfoObj.SetActive(false);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case DiagramBtnKey:
					CHomeDiagram.SceneSetting(CCanvasOrder.EPriority.Home_Support_Diagram);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case EnemyTypeBtnKey:
					{
						// The index is the position in m_EnemyTypeList set in Start. The switch is
						// updated first so UpdateTypeCompatibility reads the new selection.
						int index = i_Btn.GetParamInt();
						CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, index);
						UpdateTypeCompatibility();
						CSound.PlaySE(CSnddef.SE_OK);
					}
					break;
				case BackBtnKey:
					// The cancel sound plays whenever the screen is not blocked, including the
					// None case.
					if (_OnBack() == true)
					{
						CSound.PlaySE(CSnddef.SE_CANCEL);
					}
					break;
			}
		}
		//------------------------------------------------------------
		void _OnDownButton(CButton i_Btn, UnityEngine.EventSystems.PointerEventData i_EventData)
		{
			if(!m_PanelSwipe.IsPlaying())
			{
				for(int i = 0; i < m_SupportPartyMax; ++ i)
				{
					m_Party[i].m_SwipeStartX = m_Party[i].m_PanelRT.anchoredPosition.x;
				}
				m_PanelSwipe.Start(true);
			}
		}
		//長押し
		void _OnLongPress(CButton i_Btn)
		{
			switch(i_Btn.m_Key)
			{
				case CharaPanelBtnKey:
					if(m_Type==Type.Formation)_CallCharacterDetail(i_Btn);
					break;
				default:
					if(m_Type==Type.Formation)_CallFragmentDetail(i_Btn);
					break;
			}
		}
		//「キャラクター性能」の呼び出し
		void _CallCharacterDetail(CButton i_Btn)
		{
			int index = i_Btn.GetParamInt();
			var formation = m_Party[m_PartyNo].m_Formation[index];

			if(formation.m_Person.m_Chara == null)
				return;

			CSound.PlaySE(CSnddef.SE_OK);
			CCharacterDetail.SetCharacter(formation.m_Person.m_Chara, false);	// 第二引数　成長中のキャラを表示する必要がある場合のみtrueで呼ぶ.
			CCharacterDetail.SetSkillLv1(m_bSendSkillLv1);
			if(m_Type!=Type.Formation) CCharacterDetail.SetButtonOff();
			
			if(m_Type==Type.Confirmation_Battle)
			{
				//バトルリザルトポップアップ中に呼び出し
				CCharacterDetail.SetPriority(m_Priority+CHARA_TYPE_MAX);
				CCharacterDetail.SceneSettingFromBattle();
			}
			else
			{
				CCharacterDetail.SetPriority(1100);
				CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail);
			}
			m_PanelSwipe?.ForcedTerminationRepair();
		}
		//「フラグメント性能」の呼び出し
		void _CallFragmentDetail(CButton i_Btn)
		{
			int index = i_Btn.GetParamInt();
			var formation = m_Party[m_PartyNo].m_Formation[index];

			if(formation.m_Person.m_Fragment == null)
				return;

			CSound.PlaySE(CSnddef.SE_OK);
			CFragmentDetail.SetFragment(formation.m_Person.m_Fragment);
			if(m_Type==Type.Confirmation_Battle)
			{
				//バトルリザルトポップアップ中に呼び出し
				CFragmentDetail.SetPriority(m_Priority+CHARA_TYPE_MAX);
				CFragmentDetail.SceneSettingFromBattle();
			}
			else
			{
				CFragmentDetail.SetPriority(1100);
				CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
			}
			m_PanelSwipe?.ForcedTerminationRepair();
		}
		//================================================================
		private const int CHARA_TYPE_MAX = 10;

		/// <summary>
		/// These are the switch labels in _PushButton. EquipBtnKey is shared by two buttons per
		/// slot.
		/// </summary>
		private const string GuideBtnKey = "GuideBtnKey";
		private const string CursorLeftBtnKey = "CursorLeftBtnKey";
		private const string CursorRightBtnKey = "CursorRightBtnKey";
		private const string CharaReleaseBtnKey = "CharaReleaseBtnKey";
		private const string FragmentReleaseBtnKey = "FragmentReleaseBtnKey";
		private const string StatusBtnKey = "StatusBtnKey";
		private const string NameChangeBtnKey = "NameChangeBtnKey";
		private const string PartyPanelBtnKey = "PartyPanelBtnKey";
		private const string EmptyPanelBtnKey = "EmptyPanelBtnKey";
		private const string CharaPanelBtnKey = "CharaPanelBtnKey";
		private const string EquipBtnKey = "EquipBtnKey";
		private const string EnemyBtnKey = "EnemyBtnKey";
		private const string BonusBtnKey = "BonusBtnKey";
		private const string DiagramBtnKey = "DiagramBtnKey";
		private const string EnemyTypeBtnKey = "EnemyTypeBtnKey";
		private const string BackBtnKey = "BackBtnKey";

		//----------------------------
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

		// 戦闘情報
		List<CCommonUI.CEnemyType> m_EnemyTypeList = new List<CCommonUI.CEnemyType>();
		/// <summary>
		/// Found in Start for every type, but only toggled by the Enemy and Bonus buttons, which
		/// exist only in Confirmation.
		/// </summary>
		GameObject m_EnemyInfoObj;
		GameObject m_BonusInfoObj;

	}
}
