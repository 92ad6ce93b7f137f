/*
 * Manages the home submenu: one window holding Party, Strengthen and Shop panels, and a separate
 * quest window. The constructor loads both windows hidden and registers every panel button in one
 * button controller, with _PushButton as the handler. It then passes that controller and the quest
 * window to CHomeQuestSelect. Open first closes any open menu at once, shows the panel for the
 * requested type, refreshes its badges and plays the in animation, or hands the quest case to
 * CHomeQuestSelect. Close animates out or closes at once, and _CloseInstantly hides both windows,
 * turns the matching footer button off and resets m_OpenType. The owner must call Update each
 * frame.
 */
using UnityEngine;
using Galvarex.Game;

namespace Galvarex.Home
{
	public class CHomeSubMenu
	{
		public const string BackSubMenuBtnKey			   = "BackSubMenuBtnKey";
		/// <summary>
		/// _PushButton and GetButtonObj look buttons up by these strings, so each key must be
		/// distinct within m_BtnCtr.
		/// </summary>
		public const string Party_PartyOrganizationBtnKey	= "PartyOrganizationBtnKey";
		public const string Party_PossessionCharacterBtnKey  = "PossessionCharacterBtnKey";
		public const string Party_SupportOrganizationBtnKey  = "SupportOrganizationBtnKey";
		public const string Party_PossessionFragmentBtnKey   = "PossessionFragmentBtnKey"; 
		public const string Strengthen_CharacterEnhancementBtnKey = "CharacterEnhancementBtnKey";
		public const string Strengthen_SkillEnhancementBtnKey	 = "SkillEnhancementBtnKey";
		public const string Strengthen_RebuildBtnKey			  = "RebuildBtnKey";
		public const string Strengthen_DedicatedEquipmentBtnKey   = "DedicatedEquipmentBtnKey";
		public const string Strengthen_ExRebuildBtnKey			= "ExRebuildBtnKey";
		public const string Strengthen_FragmentEnhancementBtnKey  = "FragmentEnhancementBtnKey";
		public const string Quest_MainBtnKey		 = "MainBtnKey";
		public const string Quest_DailyBtnKey		= "DailyBtnKey";
		public const string Quest_EventBtnKey		= "EventBtnKey";
		public const string Shop_BillingShopBtnKey		 = "BillingShopBtnKey";
		public const string Shop_NonBillingShopBtnKey	= "NonBillingShopBtnKey";
		public const string Shop_FragmentSaleBtnKey	 = "FragmentSaleBtnKey";

		public CHome					m_Home;						// カレントのシーンへの参照
		/// <summary>
		/// Shared with m_QuestSelect, so the quest buttons sit in the same controller as the panel
		/// buttons.
		/// </summary>
		public Obdanor.Feature.CButtonCtr	m_BtnCtr;
		public CHomeQuestSelect			m_QuestSelect;				// 選択肢のあるクエスト関連

		/// <summary>
		/// Animates only the submenu window; the quest window is opened and closed through
		/// m_QuestSelect.
		/// </summary>
		private CAnimeInOut				m_AnimeInOut;

		public Transform					m_SubMenuWindowTrans;		// サブメニューウインドウのトランスフォーム
		public Transform					m_WindowQuestTrans;			// ウインドウクエスト

		/// <summary>
		/// True from Open until _CloseInstantly runs. Close and CampaignIconUpdate do nothing while
		/// it is false.
		/// </summary>
		bool							m_bOpen;
		/// <summary>
		/// Holds the panel that is showing, or None when closed. Close and _CloseInstantly read it
		/// to choose the quest close path and the footer button.
		/// </summary>
		EType							m_OpenType = EType.None;
		public EType OpenType { get { return m_OpenType; } }

		/// <summary>
		/// Found once in the constructor and then toggled by CampaignIconUpdate.
		/// </summary>
		GameObject m_StrengthenCharacterCampaign;
		GameObject m_StrengthenFragmentCampaign;

		public CHomeSubMenu(CHome i_Home, Obdanor.Feature.CButtonCtr i_HomeBtnCtr, Transform i_SafeAreaTrans)
		{
			Transform t = null;
			m_Home				= i_Home;

			m_BtnCtr = new Obdanor.Feature.CButtonCtr();

			// ウインドウ読み込み
			m_SubMenuWindowTrans = SelbeDex.CResource.LoadPrefabTrans("Window_SubMenu.prefab", "Window_SubMenu", i_SafeAreaTrans, SelbeDex.UtDefine.EAssetBundleType.UI_Home );
			// Both windows start hidden, so nothing shows until Open.
			m_SubMenuWindowTrans.gameObject.SetActive(false);
			// ウインドウ読み込み
			m_WindowQuestTrans = SelbeDex.CResource.LoadPrefabTrans("Window_Quest.prefab", "Window_Quest", i_SafeAreaTrans, SelbeDex.UtDefine.EAssetBundleType.UI_Home );
			m_WindowQuestTrans.gameObject.SetActive(false);

			// 親Canvasのサイズ情報取得
			m_BtnCtr.Initialize(SelbeDex.CGameObjCtr.GetParentCanvasRectTransform(i_SafeAreaTrans.gameObject, true));

			// Paths are relative to the submenu window. If a child is missing, Find returns null
			// and t.gameObject throws, so the prefab hierarchy must match these names.
			string search_path = "Party/Object/Base/Frame/Btn/";
			///// パーティ関連
			// 隊管理
			t = m_SubMenuWindowTrans.Find(search_path+"PartyOrganization");
			m_BtnCtr.AddButton(Party_PartyOrganizationBtnKey, t.gameObject, _PushButton);
			// 所管キャラ
			t = m_SubMenuWindowTrans.Find(search_path+"PossessionCharacter");
			m_BtnCtr.AddButton(Party_PossessionCharacterBtnKey, t.gameObject, _PushButton);
			// 支援編成
			t = m_SubMenuWindowTrans.Find(search_path+"SupportOrganization");
			m_BtnCtr.AddButton(Party_SupportOrganizationBtnKey, t.gameObject, _PushButton);
			// 所管欠片
			t = m_SubMenuWindowTrans.Find(search_path+"PossessionFragment");
			m_BtnCtr.AddButton(Party_PossessionFragmentBtnKey, t.gameObject, _PushButton);

			///// 強化関連
			search_path = "Strengthen/Object/Base/Frame/Btn/";
			// キャラ強化
			t = m_SubMenuWindowTrans.Find(search_path+"CharacterEnhancement");
			m_BtnCtr.AddButton(Strengthen_CharacterEnhancementBtnKey, t.gameObject, _PushButton);
			// The campaign badge is a child of the button object itself.
			m_StrengthenCharacterCampaign = t.Find( "Badge/Icon_Campaign" ).gameObject;
			// スキル強化
			t = m_SubMenuWindowTrans.Find(search_path+"SkillEnhancement");
			m_BtnCtr.AddButton(Strengthen_SkillEnhancementBtnKey, t.gameObject, _PushButton);
			// 再構築
			t = m_SubMenuWindowTrans.Find(search_path+"Rebuild");
			m_BtnCtr.AddButton(Strengthen_RebuildBtnKey, t.gameObject, _PushButton);
			// 専用装備
			t = m_SubMenuWindowTrans.Find(search_path+"DedicatedEquipment");
			m_BtnCtr.AddButton(Strengthen_DedicatedEquipmentBtnKey, t.gameObject, _PushButton);
			// 超再構築
			t = m_SubMenuWindowTrans.Find(search_path+"ExRebuild");
			m_BtnCtr.AddButton(Strengthen_ExRebuildBtnKey, t.gameObject, _PushButton);
			// 欠片強化
			t = m_SubMenuWindowTrans.Find(search_path+"FragmentEnhancement");
			m_BtnCtr.AddButton(Strengthen_FragmentEnhancementBtnKey, t.gameObject, _PushButton);
			m_StrengthenFragmentCampaign = t.Find("Badge/Icon_Campaign").gameObject;

			///// ショップ関連
			search_path = "Shop/Object/Base/Frame/Btn/";
			// 課金ショップ
			t = m_SubMenuWindowTrans.Find(search_path+"BillingShop");
			m_BtnCtr.AddButton(Shop_BillingShopBtnKey, t.gameObject, _PushButton);
			// 非課金ショップ
			t = m_SubMenuWindowTrans.Find(search_path+"NonBillingShop");
			m_BtnCtr.AddButton(Shop_NonBillingShopBtnKey, t.gameObject, _PushButton);
			// 欠片売却所
			t = m_SubMenuWindowTrans.Find(search_path+"FragmentSale");
			m_BtnCtr.AddButton(Shop_FragmentSaleBtnKey, t.gameObject, _PushButton);

			// Built after all panel buttons are registered; it gets the same controller and the
			// quest window.
			m_QuestSelect = new CHomeQuestSelect(i_Home, m_BtnCtr, m_WindowQuestTrans);

			// アニメ準備
			m_AnimeInOut = new CAnimeInOut( m_Home, m_SubMenuWindowTrans.GetComponent<Animator>(), "com_window_submenu_in", "com_window_submenu_out" );
		}

		// 開く
		public void Open(EType i_Type, Obdanor.Feature.CButton i_Btn)
		{
			Transform t = null;
			Transform partyTrans = m_SubMenuWindowTrans.Find("Party");
			Transform strengthenTrans = m_SubMenuWindowTrans.Find("Strengthen");
			Transform shopTrans = m_SubMenuWindowTrans.Find("Shop");
			Transform questTrans = m_WindowQuestTrans;
			// Resets the previously open type and turns off its footer button before the switch.
			// On the first Open, m_bOpen is false, so this does nothing.
			Close( true );
			// All four panels are hidden, then only the requested one is shown.
			partyTrans.gameObject.SetActive( false );
			strengthenTrans.gameObject.SetActive( false );
			shopTrans.gameObject.SetActive( false );
			questTrans.gameObject.SetActive( false );
			if( i_Type == EType.Party )
			{
				partyTrans.gameObject.SetActive( true );
				// The window is activated before PlayIn, so its Animator can play.
				m_SubMenuWindowTrans.gameObject.SetActive(true);
				m_AnimeInOut.PlayIn(null);
			}
			else if( i_Type == EType.Strengthen )
			{
				strengthenTrans.gameObject.SetActive( true );

				m_SubMenuWindowTrans.gameObject.SetActive(true);
				bool IsRenewCharacter, IsRenewSkill, IsRebuild, IsExpansion;
				// Each flag drives the Notification child under both Btn_Active and Btn_Normal of
				// its button, so the marker shows in either button state.
				CCharacterEnhancement.CheckEnhancement( out IsRenewCharacter, out IsRenewSkill, out IsRebuild, out IsExpansion );
				//	左メニューボタンにキャラ育成とスキル育成の通知画像をセットする
				var characterButton = m_BtnCtr.GetButtonObj( Strengthen_CharacterEnhancementBtnKey );
				characterButton.transform.Find( "Btn_Active/Notification" ).gameObject.SetActive( IsRenewCharacter );
				characterButton.transform.Find( "Btn_Normal/Notification" ).gameObject.SetActive( IsRenewCharacter );
				var skillButton = m_BtnCtr.GetButtonObj( Strengthen_SkillEnhancementBtnKey );
				skillButton.transform.Find( "Btn_Active/Notification" ).gameObject.SetActive( IsRenewSkill );
				skillButton.transform.Find( "Btn_Normal/Notification" ).gameObject.SetActive( IsRenewSkill );
				var rebuildButton = m_BtnCtr.GetButtonObj( Strengthen_RebuildBtnKey );
				rebuildButton.transform.Find( "Btn_Active/Notification" ).gameObject.SetActive( IsRebuild );
				rebuildButton.transform.Find( "Btn_Normal/Notification" ).gameObject.SetActive( IsRebuild );
				var extensionButton = m_BtnCtr.GetButtonObj( Strengthen_ExRebuildBtnKey );
				extensionButton.transform.Find( "Btn_Active/Notification" ).gameObject.SetActive( IsExpansion );
				extensionButton.transform.Find( "Btn_Normal/Notification" ).gameObject.SetActive( IsExpansion );

				m_AnimeInOut.PlayIn(null);
			}
			else if( i_Type == EType.Quest )
			{
				// The quest path leaves the submenu window hidden; CHomeQuestSelect.Open handles
				// showing it.
				questTrans.gameObject.SetActive( true );
				m_QuestSelect.Open();
			}
			else	// ショップ
			{
				// This branch runs for Shop and also for None, because it catches every type not
				// matched above.
				shopTrans.gameObject.SetActive( true );

				m_SubMenuWindowTrans.gameObject.SetActive(true);
				t = m_BtnCtr.GetButtonObj(Shop_BillingShopBtnKey).transform.Find("Badge");
				// New shows when the paid-shop count is above zero, for example 3 shows it and 0
				// hides it; Campaign and Sale are always hidden here.
				t.Find("Icon_New"     ).gameObject.SetActive( 0 < CShops.m_PaidShopNewCount   );
				t.Find("Icon_Campaign").gameObject.SetActive( false );
				t.Find("Icon_Sale"    ).gameObject.SetActive( false );
				t = m_BtnCtr.GetButtonObj(Shop_NonBillingShopBtnKey ).transform.Find("Badge");
				t.Find("Icon_New"     ).gameObject.SetActive( 0 < CShops.m_CommonShopNewCount );
				t.Find("Icon_Campaign").gameObject.SetActive( false );
				m_AnimeInOut.PlayIn(null);
			}
			// Set after the branches, so the Close(true) above still saw the previous type.
			m_OpenType = i_Type;
			m_bOpen = true;
		}

		// 閉じる
		public void Close(bool i_bInstantly)
		{
			// Calling Close while already closed is a no-op, so repeat calls are harmless.
			if(!m_bOpen)
				return;

			if(i_bInstantly)
			{
				_CloseInstantly();
				return;
			}
			// The quest window plays its own close, then calls _CloseInstantly when it is done.
			if( m_OpenType == EType.Quest ) {
				m_QuestSelect.Close(_CloseInstantly);
				return;
			}
			// m_bOpen stays true until the out animation's callback runs, so badges keep updating
			// while it animates.
			m_AnimeInOut.PlayOut( ()=>
			{
				_CloseInstantly();
			} );
		}

		public bool IsOpen()
		{
			return m_bOpen;
		}

		// 即座に閉じる
		void _CloseInstantly()
		{
			// Both windows are hidden whichever one was open.
			m_SubMenuWindowTrans.gameObject.SetActive(false);
			m_WindowQuestTrans.gameObject.SetActive(false);

			// Party is the default, so a None type also turns off the Party footer button.
			CHome.EFooterType type = CHome.EFooterType.Party;
			if( m_OpenType == EType.Party )
			{
				type = CHome.EFooterType.Party;
			}
			else if( m_OpenType == EType.Strengthen )
			{
				type = CHome.EFooterType.Strengthen;
			}
			else if( m_OpenType == EType.Quest )
			{
				type = CHome.EFooterType.Quest;
			}
			else if( m_OpenType == EType.Shop )
			{
				type = CHome.EFooterType.Shop;
			}
			CHome.FooterBtnOff( type );

			// Reset only after the footer type has been read from it.
			m_OpenType = EType.None;

			m_bOpen = false;
		}

		// 更新
		public void Update()
		{
			// Must run every frame: it handles button input, then the quest select, then the
			// campaign badges.
			m_BtnCtr.Update();
			m_QuestSelect.Update();

			//	キャンペーン
			CampaignIconUpdate();
		}

		/// <summary>
		/// キャンペーン
		/// </summary>
		public void CampaignIconUpdate()
		{
			// Only the Strengthen panel has campaign badges, so every other state returns without
			// changes.
			if( !m_bOpen )
				return;

			if( m_OpenType == EType.Strengthen )
			{
				//	キャラクター強化
				if( CCampaign.IsCharacterReinforceExist() )
				{
					// SetActive is called only when the state differs, so calls happen on changes
					// rather than every frame.
					if( !m_StrengthenCharacterCampaign.activeSelf )
					{
						m_StrengthenCharacterCampaign.SetActive( true );
					}
				}
				else
				{
					if( m_StrengthenCharacterCampaign.activeSelf )
					{
						m_StrengthenCharacterCampaign.SetActive( false );
					}
				}

				//	欠片強化
				if( CCampaign.IsFragmentReinforceExist() )
				{
					if( !m_StrengthenFragmentCampaign.activeSelf )
					{
						m_StrengthenFragmentCampaign.SetActive( true );
					}
				}
				else
				{
					if( m_StrengthenFragmentCampaign.activeSelf )
					{
						m_StrengthenFragmentCampaign.SetActive( false );
					}
				}
			}
		}

		/// <summary>
		/// Dispatches on the button key through separate if-chains for back, party, strengthen and
		/// shop, and each key matches at most one of them. Navigation goes through SceneSetting or
		/// SetNextMode; apart from back, the submenu is not closed here.
		/// </summary>
		void _PushButton(Obdanor.Feature.CButton i_Btn)
		{
			// Back closes with the out animation and plays 10001 here, then also 10004 below
			// before returning.
			if( i_Btn.m_Key == BackSubMenuBtnKey)
			{
				Close( false );
				CSound.PlaySE( 10001, false );
			}
			///// パーティ関連
			if( i_Btn.m_Key == Party_PartyOrganizationBtnKey)
			{
				// パーティ編成へ
				CHomeParty.SceneSetting();
			}
			else if( i_Btn.m_Key == Party_PossessionCharacterBtnKey)
			{
				// 所管キャラへ
				CCharacterEnhancement.SceneSetting( CCharacterEnhancement.CallType.Possession, CHomeMode.EMode.CharacterEnhancement );
			}
			else if( i_Btn.m_Key == Party_SupportOrganizationBtnKey)
			{
				// 支援編成へ
				CHomeSupportSet.SceneSetting();
			}
			else if( i_Btn.m_Key == Party_PossessionFragmentBtnKey)
			{
				// 所管欠片へ
				CFragmentEnhancement.SceneSetting( CFragmentEnhancement.CallType.Possession );
			}
			///// 強化関連
			if( i_Btn.m_Key == Strengthen_CharacterEnhancementBtnKey)
			{
				// キャラ育成へ
				CCharacterEnhancement.SceneSetting( CCharacterEnhancement.CallType.Normal, CHomeMode.EMode.CharacterEnhancement );
			}
			else if( i_Btn.m_Key == Strengthen_SkillEnhancementBtnKey)
			{
				// スキル育成へ
				CCharacterEnhancement.SceneSetting( CCharacterEnhancement.CallType.Normal, CHomeMode.EMode.SkillEnhancement );
			}
			else if( i_Btn.m_Key == Strengthen_RebuildBtnKey )
			{
				//	再建へ
				CCharacterEnhancement.SceneSetting( CCharacterEnhancement.CallType.Normal, CHomeMode.EMode.Rebuild );
			}
			else if( i_Btn.m_Key == Strengthen_ExRebuildBtnKey)
			{
				// 超再建へ
				CCharacterEnhancement.SceneSetting( CCharacterEnhancement.CallType.Normal, CHomeMode.EMode.Extension );
			}
			else if( i_Btn.m_Key == Strengthen_FragmentEnhancementBtnKey)
			{
				// 欠片強化へ
				CFragmentEnhancement.SceneSetting( CFragmentEnhancement.CallType.Normal );
			}
			///// ショップ関連
			if( i_Btn.m_Key == Shop_BillingShopBtnKey)
			{
				// 課金ショップへ
				CShopBilling.m_DeleteSceneAtReturn = false;
				// m_DeleteSceneAtReturn is set to false before the mode switch is requested.
				CHomeMode.SetNextMode(CHomeMode.EMode.ShopBilling);
			}
			else if( i_Btn.m_Key == Shop_NonBillingShopBtnKey)
			{
				// 非課金ショップへ
				CHomeMode.SetNextMode(CHomeMode.EMode.ShopExchange);
			}
			else if( i_Btn.m_Key == Shop_FragmentSaleBtnKey)
			{
				// 欠片売却所へ
				CHomeMode.SetNextMode(CHomeMode.EMode.FragmentSell);
			}
			// Back returns here, so it skips the common sound below.
			if( i_Btn.m_Key == BackSubMenuBtnKey)
			{
				CSound.PlaySE( 10004, false );
				return;
			}
			// Every other key plays this sound, including a key that matched no branch.
			CSound.PlaySE( 10000, false );
		}

		/// <summary>
		/// None means closed. Open treats any value other than Party, Strengthen or Quest as Shop.
		/// </summary>
		public enum EType
		{
			None,
			Party,
			Strengthen,
			Quest,
			Shop,
		}

	}
}
