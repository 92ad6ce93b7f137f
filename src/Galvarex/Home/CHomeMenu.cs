/*
 * Builds and runs the home screen's menu window. The constructor loads the window and back-button
 * prefabs, registers every menu button with one shared callback, and binds six surrounding
 * canvases. Open shows the window, plays the window and footer in-animations, records whether each
 * canvas was active and then forces it active; Close puts those recorded states back, either at
 * once or once the window's out-animation ends. Update must run each frame to drive the button
 * controller and to show a filter button while a sub-menu is open over the menu. _PushButton picks
 * the action from the pressed button's key.
 */
namespace Galvarex.Home {
    using Galvarex.Game;
    using DeviceKit;
    using SelbeDex;
    using Obdanor.Feature;
    using MD;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Networking;

    public class CHomeMenu {

        /// <summary>
        /// One key shared by the back button prefab, the sub-menu filter and the window's base
        /// image, so pressing any of the three ends in _PushBackKey.
        /// </summary>
        private const string BackBtnKey = "BackBtnKey";

        //メニューボタン
        private const string CharacterBtnKey = "CharacterBtnKey";
        private const string FragmentBtnKey = "FragmentBtnKey";
        private const string WorkBtnKey = "WorkBtnKey";
        private const string StoryBtnKey = "StoryBtnKey";
        private const string ItemBtnKey = "ItemBtnKey";
        private const string SettingBtnKey = "SettingBtnKey";
        private const string ProfileBtnKey = "ProfileBtnKey";
        private const string DataLinkageBtnKey = "DataLinkageBtnKey";
        private const string HelpBtnKey = "HelpBtnKey";
        private const string TitleBtnKey = "TitleBtnKey";
        private const string SerialCodeBtnKey = "SerialCodeBtnKey";
        private Transform m_CanvasTrans;
        private Transform m_SafeArea;
        private Transform m_WindowTrans;
        /// <summary>
        /// Created at declaration but only usable after the constructor calls Initialize; its
        /// per-frame Update is driven from this class's Update.
        /// </summary>
        private CButtonCtr m_MenuBtnCtr = new CButtonCtr();
        private Image m_BackFilterImg;
        private GameObject m_BackBtnObj;
        private GameObject m_SubMenuBackBtnFiterObj;            //サブメニュー時に表示されるフィルタ用ボタン
        private SelbeDex.CHierarchyPositionMemorizer m_MenuBtnHierarchyMemorizer;
        private CAnimeInOut m_AnimeInOut;
        private CAnimeInOut m_FooterAnimeInOut;
        /// <summary>
        /// Guards Open and Close so repeated calls return early. It becomes false only in
        /// _CloseInstantly, which an animated close reaches from the out-animation callback.
        /// </summary>
        private bool m_bOpen;

        public CHomeMenu( MonoBehaviour i_MonoBehaviour, Transform i_CanvasTrans, Transform i_SafeAreaTrans, Transform i_PlayerCanvasTrans, Transform i_FooterCanvasTrans, Transform i_MenuBtnCanvasTrans, Transform i_SubMenuCanvasTrans, Transform i_NoticeCanvasTrans, Transform i_MenuBackBtnCanvasTrans, Transform i_MenuBackBtnSafeArea ) {
            m_CanvasTrans = i_CanvasTrans;
            m_SafeArea = i_SafeAreaTrans;

            Transform work_tans = null;
            // Starts hidden. Sibling index 0 makes the window the first child of the safe area, so
            // later siblings draw over it.
            m_WindowTrans = CResource.LoadPrefabTrans( "Window_Menu.prefab", "Window_Menu", i_SafeAreaTrans, UtDefine.EAssetBundleType.UI_Home );
            m_WindowTrans.gameObject.SetActive( false );
            m_WindowTrans.SetSiblingIndex( 0 );
            work_tans = m_WindowTrans.Find( "base" );
            // The base image is the dimming background that Open's argument turns on or off. The
            // same object is also registered as a back button further down, so a tap outside the
            // buttons closes the menu.
            m_BackFilterImg = work_tans.GetComponent<Image>();

            m_BackBtnObj = CResource.LoadPrefab( "Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", i_MenuBackBtnSafeArea, UtDefine.EAssetBundleType.UI_Common );
            m_BackBtnObj.SetActive( false );
            m_SubMenuBackBtnFiterObj = i_SubMenuCanvasTrans.Find( "BackBtnFilter" ).gameObject;

            // Each Find below assumes the child path exists in the prefab; a missing child makes
            // the following .gameObject access throw.
            m_MenuBtnCtr.Initialize( m_CanvasTrans.GetComponent<RectTransform>() );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Character" );
            m_MenuBtnCtr.AddButton( CharacterBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Fragment" );
            m_MenuBtnCtr.AddButton( FragmentBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Work" );
            m_MenuBtnCtr.AddButton( WorkBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Story" );
            m_MenuBtnCtr.AddButton( StoryBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Item" );
            m_MenuBtnCtr.AddButton( ItemBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Setting" );
            m_MenuBtnCtr.AddButton( SettingBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Profile" );
            m_MenuBtnCtr.AddButton( ProfileBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_DataLinkage" );
            m_MenuBtnCtr.AddButton( DataLinkageBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Help" );
            m_MenuBtnCtr.AddButton( HelpBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_Title" );
            m_MenuBtnCtr.AddButton( TitleBtnKey, work_tans.gameObject, this._PushButton );
            work_tans = m_WindowTrans.Find( "MenuBtn/Btn_SerialCode" );
            m_MenuBtnCtr.AddButton( SerialCodeBtnKey, work_tans.gameObject, this._PushButton );
            // Forces the serial-code button active whatever its state in the prefab.
            work_tans.gameObject.SetActive( true );

            // Only this back button gets the Android back key. That key calls _PushBackKey
            // directly instead of going through _PushButton.
            m_MenuBtnCtr.AddButton( BackBtnKey, m_BackBtnObj, this._PushButton ).SetAndroidBackKey( () => { this._PushBackKey(); } );

            // The sub-menu filter shares the back key, so tapping it closes the open sub-menu (see
            // _PushBackKey).
            m_MenuBtnCtr.AddButton( BackBtnKey, m_SubMenuBackBtnFiterObj, this._PushButton );

            work_tans = m_WindowTrans.Find( "base" );
            m_MenuBtnCtr.AddButton( BackBtnKey, work_tans.gameObject, this._PushButton );

            // The window's Animator plays the named in/out clips. The footer's Animator is found
            // under the footer canvas at SafeArea/GlobalMenu_new.
            m_AnimeInOut = new CAnimeInOut( i_MonoBehaviour, m_WindowTrans.GetComponent<Animator>(), "com_window_menu_act_in", "com_window_menu_act_out" );
            work_tans = i_FooterCanvasTrans.Find( "SafeArea/GlobalMenu_new" );
            m_FooterAnimeInOut = new CAnimeInOut( i_MonoBehaviour, work_tans.GetComponent<Animator>(), "com_footer_act_in", "com_footer_act_out" );

            // Pairs each passed canvas transform with its Canvas component. The records are filled
            // in here so Open and Close can save and restore each canvas's active state.
            m_PlayerCanvasInfo.m_Transform = i_PlayerCanvasTrans;
            m_PlayerCanvasInfo.m_Component = i_PlayerCanvasTrans.GetComponent<Canvas>();
            m_FooterCanvasInfo.m_Transform = i_FooterCanvasTrans;
            m_FooterCanvasInfo.m_Component = i_FooterCanvasTrans.GetComponent<Canvas>();
            m_MenuBtnCanvasInfo.m_Transform = i_MenuBtnCanvasTrans;
            m_MenuBtnCanvasInfo.m_Component = i_MenuBtnCanvasTrans.GetComponent<Canvas>();
            m_SubMenuCanvasInfo.m_Transform = i_SubMenuCanvasTrans;
            m_SubMenuCanvasInfo.m_Component = i_SubMenuCanvasTrans.GetComponent<Canvas>();
            m_NoticeBtnCanvasInfo.m_Transform = i_NoticeCanvasTrans;
            m_NoticeBtnCanvasInfo.m_Component = i_NoticeCanvasTrans.GetComponent<Canvas>();
            m_MenuBackBtnCanvasInfo.m_Transform = i_MenuBackBtnCanvasTrans;
            m_MenuBackBtnCanvasInfo.m_Component = i_MenuBackBtnCanvasTrans.GetComponent<Canvas>();
        }

        /// <summary>
        /// Adds the filter only when the menu and a sub-menu are both open. Checking
        /// activeInHierarchy first means SetActive is called only when the state actually needs to
        /// change.
        /// </summary>
        public void Update() {
            m_MenuBtnCtr.Update();

            //サブメニュー時にフィルタボタンを有効にする.
            if ( CHome.IsMenuOpen() && CHome.IsSubMenuOpen() ) {
                if ( !m_SubMenuBackBtnFiterObj.activeInHierarchy ) { m_SubMenuBackBtnFiterObj.SetActive( true ); }
            }else{
                if ( m_SubMenuBackBtnFiterObj.activeInHierarchy ) { m_SubMenuBackBtnFiterObj.SetActive( false ); }
            }
        }

        /// <summary>
        /// A second Open while already open does nothing, including ignoring a different
        /// i_bBgFilter value.
        /// </summary>
        public void Open( bool i_bBgFilter = true ) {
            if ( m_bOpen ) {
                return;
            }

            m_WindowTrans.gameObject.SetActive( true );
            m_BackFilterImg.enabled = i_bBgFilter;
            m_AnimeInOut.PlayIn( null );
            m_FooterAnimeInOut.PlayIn( null );
            // Any sub-menu left open is closed first, so the menu always opens at its top level.
            CHome.SubMenuClose(false);

            int order = m_CanvasTrans.GetComponent<Canvas>().sortingOrder;

            // Each call saves the canvas's current state before forcing it on, which is the state
            // Close later puts back.
            this._OpenCanvasInfoSet( m_PlayerCanvasInfo );
            this._OpenCanvasInfoSet( m_FooterCanvasInfo );
            this._OpenCanvasInfoSet( m_MenuBtnCanvasInfo );
            this._OpenCanvasInfoSet( m_SubMenuCanvasInfo );
            this._OpenCanvasInfoSet( m_NoticeBtnCanvasInfo );
            this._OpenCanvasInfoSet( m_MenuBackBtnCanvasInfo );

            CHome.UpdatePotch();

            m_bOpen = true;
        }
        private void _OpenCanvasInfoSet( CCanvasInfo i_CanvasInfo ) {
            // Records activeInHierarchy, not activeSelf. A canvas whose parent was inactive is
            // recorded as false and is later deactivated itself on close.
            i_CanvasInfo.m_bPrevActive = i_CanvasInfo.m_Transform.gameObject.activeInHierarchy;
            i_CanvasInfo.m_Transform.gameObject.SetActive( true );
        }

        /// <summary>
        /// With i_bInstantly true, every canvas is restored and the window hidden on the spot.
        /// Otherwise every canvas except the footer is restored now, and the window hides after its
        /// out-animation.
        /// </summary>
        public void Close( bool i_bInstantly ) {
            if ( !m_bOpen ) {
                return;
            }

            this._CloseCanvasInfo( i_bInstantly );

            //i_bInstantlyがfalseの場合は、元にトランス設定を戻すまで一時登録.
            if ( i_bInstantly ) {
                this._CloseInstantly(); return;
            }

            m_AnimeInOut.PlayOut( () => {
                this._CloseCanvasInfoEnd();
                this._CloseInstantly();
            } );
        }
        /// <summary>
        /// Final step for both close paths. It hides the window and back button, tells CHome to
        /// switch the menu button off, and clears m_bOpen.
        /// </summary>
        private void _CloseInstantly() {
            m_WindowTrans.gameObject.SetActive( false );
            m_BackBtnObj.SetActive( false );
            
            CHome.MenuBtnSwitchOff();
            m_bOpen = false;
        }
        /// <summary>
        /// The footer is the one canvas handled separately. Example: footer hidden before Open
        /// (m_bPrevActive false) is forced on by Open; on an animated close its out-animation plays
        /// here, and _CloseCanvasInfoEnd deactivates it afterwards. A footer that was visible
        /// before gets no out-animation and stays active.
        /// </summary>
        private void _CloseCanvasInfo( bool i_bInstantly ) {
            m_PlayerCanvasInfo.m_Transform.gameObject.SetActive( m_PlayerCanvasInfo.m_bPrevActive );
            if ( i_bInstantly ) {
                m_FooterCanvasInfo.m_Transform.gameObject.SetActive( m_FooterCanvasInfo.m_bPrevActive );
            } else {
                if ( !m_FooterCanvasInfo.m_bPrevActive ) {
                    m_FooterAnimeInOut.PlayOut( null );
                }
            }
            m_MenuBtnCanvasInfo.m_Transform.gameObject.SetActive( m_MenuBtnCanvasInfo.m_bPrevActive );
            m_SubMenuCanvasInfo.m_Transform.gameObject.SetActive( m_SubMenuCanvasInfo.m_bPrevActive );
            m_NoticeBtnCanvasInfo.m_Transform.gameObject.SetActive( m_NoticeBtnCanvasInfo.m_bPrevActive );
            m_MenuBackBtnCanvasInfo.m_Transform.gameObject.SetActive( m_MenuBackBtnCanvasInfo.m_bPrevActive );
        }
        /// <summary>
        /// Runs from the window's out-animation callback, so on an animated close the footer's
        /// recorded state is applied only after that animation finishes.
        /// </summary>
        private void _CloseCanvasInfoEnd() {
            m_FooterCanvasInfo.m_Transform.gameObject.SetActive( m_FooterCanvasInfo.m_bPrevActive );
        }
        public bool IsOpen() {
            return m_bOpen;
        }
        /// <summary>
        /// Fades to black with duration 0.5f, waits until CFade reports the fade finished, and only
        /// then switches the scene mode to "Title". It is static and started on CHome.m_Instance
        /// because this class is not a MonoBehaviour.
        /// </summary>
        private static IEnumerator GoTitleCoroutine() {
            CFade.FadeOut( Color.black, 0.5f );
            yield return new WaitWhile( () => CFade.IsEnd() == false );
            CScene.SetMode( "Title" );
        }
       
        /// <summary>
        /// An open sub-menu is closed first, so one back press leaves the menu itself open. Sound
        /// effect 10001 plays either way, even when Close returns early because the menu is already
        /// closed.
        /// </summary>
        public void _PushBackKey() {
            if ( CHome.IsSubMenuOpen() ) {
                CHome.SubMenuClose(false);
            }else {
                this.Close( false );
            }

            CSound.PlaySE( 10001 );
        }
        /// <summary>
        /// Each feature button calls its scene or mode setup and then plays sound effect 10000. The
        /// menu itself is not closed here.
        /// </summary>
        private void _PushButton( CButton i_Btn ) {
            switch ( i_Btn.m_Key ) {
            //メニューボタン.
            case CharacterBtnKey:
            {
                CLibrary.SceneSetting( CLibrary.Mode.Character, false);          //キャラクター
                CSound.PlaySE( 10000 );
            } break;
            case FragmentBtnKey:
            {
                CLibrary.SceneSetting( CLibrary.Mode.Fragment, false);         //欠片図鑑
                CSound.PlaySE( 10000 );
            } break;
            case WorkBtnKey:
            {
                CLibrary.SceneSetting( CLibrary.Mode.Product, false);          //作品図鑑
                CSound.PlaySE( 10000 );
            } break;
            case StoryBtnKey:
            {
                CLibrary.SceneSetting( CLibrary.Mode.Story, false );             //ストーリー図鑑
                CSound.PlaySE( 10000 );
            } break;
            case ItemBtnKey:
            {
                CHomeMode.SetNextMode( CHomeMode.EMode.ItemList );      //アイテムリスト
                CSound.PlaySE( 10000 );
            } break;
            case SettingBtnKey:
            {
                CHomeGameSetting.SceneSetting();                    //ゲーム設定
                CSound.PlaySE( 10000 );
            } break;
            case ProfileBtnKey:
            {
                CHomeMode.SetNextMode( CHomeMode.EMode.PlayerProfile );      //プレイヤープロフィール.
                CSound.PlaySE( 10000 );
            } break;
            case DataLinkageBtnKey:
            {
                CDeviceRegister.SceneSetting();                     //データ連携.
                CSound.PlaySE( 10000 );
            } break;
            case HelpBtnKey:
            {
                CHelp.SceneSetting();                               //ヘルプ.
                CSound.PlaySE( 10000 );
            } break;
            case TitleBtnKey:
            {
                // Only a dialog result with m_SelectBtn 0 starts the fade to the title. The sound
                // below plays when the dialog appears, not when a choice is made.
                new CDialog( CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage( "M0019_01" ),
                    ( dlg ) => {
                        if ( dlg.m_SelectBtn == 0 ) {
                            CHome.m_Instance.StartCoroutine( GoTitleCoroutine() );
                        }
                    }
                );
            CSound.PlaySE( 10000 );
            } break;
            case SerialCodeBtnKey:
            {
                CSerialCode.SceneSetting();                         //シリアルコード.
                CSound.PlaySE( 10000 );
            } break;
            // 他.
            case BackBtnKey:        { this._PushBackKey(); } break;
            }
        }



        //キャンバス情報.
        public class CCanvasInfo {
            public Transform m_Transform;
            public Canvas m_Component;
            public bool m_bPrevActive;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these records already exist when
        /// the constructor fills in their transforms.
        /// </summary>
        private CCanvasInfo m_PlayerCanvasInfo = new CCanvasInfo();
        private CCanvasInfo m_FooterCanvasInfo = new CCanvasInfo();
        private CCanvasInfo m_MenuBtnCanvasInfo = new CCanvasInfo();
        private CCanvasInfo m_SubMenuCanvasInfo = new CCanvasInfo();
        private CCanvasInfo m_NoticeBtnCanvasInfo = new CCanvasInfo();
        private CCanvasInfo m_MenuBackBtnCanvasInfo = new CCanvasInfo();
    }
}
