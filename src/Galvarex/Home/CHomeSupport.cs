/*
 * Builds and runs the support-partner selection screen shown before a quest battle. A static entry
 * point registers the screen as a home sub-mode whose startup coroutine requests the support list;
 * Start then loads the UI prefab, wires its buttons through one shared button controller and
 * dispatcher, and builds one list row per fetched user. Weapon-type filtering, sort method, sort
 * order and event-bonus filtering all lead into _UpdateList, which re-sorts rows, re-initialises
 * their UI and hides rows that fail the bonus filter. Choosing a row either opens party
 * preparation or, on a retry, rewrites the party's guest slot, saves it to the server and goes
 * straight to battle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Adv;

namespace  Galvarex.Home
{
    /// <summary>
    /// Unity component for the screen root. The serialized canvas and safe-area transforms must be
    /// assigned in the scene, because Start, the button controller and the sub-mode callbacks use
    /// them directly.
    /// </summary>
    public class CHomeSupport : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Kind of a list row, chosen in InitializeList from the server's kind string. Admin rows
        /// use their own prefab and get no support-settings callback, and Ordinal is the only kind
        /// passed on as true for the skill-level-1 flag in detail, preparation and retry.
        /// </summary>
        public enum EType
        {   
            Admin,      // 管理者
            Friend,     // フレンド(新規)
            Ordinal,    // 助っ人(新規以外)
        }
        
        /// <summary>
        /// Keys registered with m_BtnCtr; _PushButton switches on the pressed button's key. All ten
        /// weapon-type buttons share TypeIconBtnKey and all boss-type buttons share
        /// EnemyTypeBtnKey, so those are told apart by each button's integer parameter.
        /// </summary>
        const string BackBtnKey          = "BackBtnKey";
        const string EnemyBtnKey         = "EnemyBtnKey";
        const string BonusBtnKey         = "BonusBtnKey";
        const string DiagramBtnKey       = "DiagramBtnKey";
        const string EnemyTypeBtnKey     = "EnemyTypeBtnKey";
        const string TypeIconBtnKey      = "TypeIconBtnKey";
        const string ListUpdateBtnKey    = "ListUpdateBtnKey";
        const string EventBonusBtnKey    = "EventBonusBtnKey";
        const string SortBtnKey          = "SortBtnKey";
        const string UpDownBtnKey        = "UpDownBtnKey";
        
        /// <summary>
        /// Only a starting value: InitializeList overwrites both sort method and order from
        /// CUserSortMode, and _UpdateList saves them back, so the choice carries over between
        /// visits.
        /// </summary>
        CSortDialog.Method            m_SortMode   = CSortDialog.GetDefault( CSortDialog.Usage.Guest );
        CSortOrderButton.Order        m_Order      = CSortOrderButton.Order.Descend;
        /// <summary>
        /// Current weapon-type filter. Besides switching the type buttons, CFriendFilter.ToIndex of
        /// its value picks which support-setting slot of each user is read for bonus checks, detail
        /// views and selection.
        /// </summary>
        CFriendFilter                 m_FriendFilter  = new CFriendFilter();

        /// <summary>
        /// Must be initialised with the canvas RectTransform before any AddButton call, and is
        /// ticked once per frame from Update.
        /// </summary>
        CButtonCtr            m_BtnCtr   = new CButtonCtr();
        [SerializeField] Transform m_BaseCanvas = null;
        [SerializeField] Transform m_SafeArea = null;
        Transform             m_BgObj    = null;

        /// <summary>
        /// Root of the loaded support-select prefab; every Find path in this class except the list
        /// content is relative to it, so it must exist before any other setup step.
        /// </summary>
        Transform             m_SupportTrans = null;
        /// <summary>
        /// The enemy and bonus info panels are shown one at a time; pressing the button inside one
        /// hides it and shows the other.
        /// </summary>
        GameObject            m_EnemyInfoObj = null;
        GameObject            m_BonusInfoObj = null;

        /// <summary>
        /// Filter dialog component added to the bonus-filter window at Start; its Open callback
        /// reports OK or Cancel back to _PushButton.
        /// </summary>
        CHomeSupportBonusFilter m_BonusFilter = null;
        Transform m_BonusFilterTrans = null;
        /// <summary>
        /// Static, so the event-bonus filter state outlives this screen. It is indexed by
        /// CHomeSupportBonusFilter.EType (Chara, Fragment, No) and must keep at least three entries.
        /// All three false means no bonus filter.
        /// </summary>
        public static bool[] m_bBonusFlg = new bool[3];

        /// <summary>
        /// Whether the event-bonus button is shown for this quest. When false, _SetupEventBonus
        /// returns at once, so rows keep whatever active state they already have.
        /// </summary>
        bool m_bDrawBonusFilter = false;

        Transform             m_SortTrans    = null;
        CSortDialog           m_SortDialog   = null;
        CButton               m_SortButton   = null;
        CButton               m_OrderButton  = null;
        /// <summary>
        /// Component added onto the order button's GameObject; Toggle returns the new order, which
        /// _PushButton stores in m_Order.
        /// </summary>
        CSortOrderButton      m_SortOrderButton = null;

        /// <summary>
        /// Holds exactly the ten weapon-type buttons in the order Start registers them;
        /// _UpdateTypes visits every slot, so all ten must be filled before it first runs.
        /// </summary>
        CButton[]             m_TypeIconBtn  = new CButton[10];
        /// <summary>
        /// One entry per boss type returned by CCommonUI.SetBattleInfo; each entry's button carries
        /// its own list index as parameter.
        /// </summary>
        List<CCommonUI.CEnemyType> m_EnemyTypeList = new List<CCommonUI.CEnemyType>();
        /// <summary>
        /// Data for one displayed row. The same object is later read back through
        /// CFriendData.mObject, which is how sorting and the row callbacks get from a friend entry
        /// to its UI and JSON.
        /// </summary>
        public class CUserList
        {
            public EType       m_Type;          // ユーザの種別
            public Transform   m_RootTrans;     // リスト1つ分のルートTransform
            /// <summary>
            /// Set from the global list entry's m_Index. _SetupList uses it to index
            /// CSupportGuestUsers.m_ListParam, and every row callback finds its row by comparing
            /// this value.
            /// </summary>
            public int         m_UserIndex;     // m_Supportsのインデックス
            public CFriendUI   m_FrinedUI;      // m_RootTransにAddComponentしたCFriendUIのメンバー変数
            public string      m_Json;          // JSON     
        }
        /// <summary>
        /// Rows built by the last InitializeList; their GameObjects are destroyed at the start of
        /// the next rebuild.
        /// </summary>
        List<CUserList> m_Data = new List<CUserList>();
        
        // 演出
        CAnimeInOut           m_BonusFilterAnime = null;

        // 助っ人一覧更新
        const int             UPDATE_BTN_OK_TIME = 5000; 
        bool                  m_UpdateTimeOK     = false;  // 取得から5秒過ぎたか
        /// <summary>
        /// Milliseconds from CTime.GetTimeMillis; Update compares the current time against it to
        /// decide when the refresh button comes back.
        /// </summary>
        uint                  m_UpdateTime       = 0;      // 取得した時間（ミリ秒）
        CButton               m_UpdateButton     = null;   // 更新ボタン
        /// <summary>
        /// True while a refresh press is accepted. When false, Update turns it back on once the
        /// cooldown passes, and a press meanwhile only shows a message dialog.
        /// </summary>
        bool                  m_UpdateButtonPushOK = false;// 更新ボタン操作OK
        /// <summary>
        /// Set when the bonus filter returns OK and cleared by BonusFilterOkCoroutine when it
        /// finishes; the bonus button ignores presses in between so only one list update runs.
        /// </summary>
        bool                  m_bBonusFilterCoroutine = false;

        // シーケンス
        enum Seq
        {
            /// <summary>
            /// Update has work only in Main; in Tutorial it just ticks the buttons, so the refresh
            /// button is never re-enabled by the timer.
            /// </summary>
            Main,
            Tutorial,
        }
        private Seq           m_Seq       = Seq.Main;
        /// <summary>
        /// Static flag stored by SceneSetting; OnAllPushButton reads it to choose between a direct
        /// battle retry and the party-preparation screen.
        /// </summary>
        private static bool   m_bRetry    = false;
        private const string  ListAllBtnKey      = "ListAllBtnKey";
        private const string  ListChrBtnKey      = "ListChrBtnKey";
        private const string  ListChrEmptyBtnKey = "ListChrEmptyBtnKey";
        private const string  ListFlgBtnKey      = "ListFlgBtnKey";
        private const string  ListFlgEmptyBtnKey = "ListFlgEmptyBtnKey";
        /// <summary>
        /// Rebuilt by each InitializeList and sorted in place by _SetupList, so its order is the
        /// display order.
        /// </summary>
        public FriendDataList m_Supports    = null;       // 助っ人フレンド

        /// <summary>
        /// Scroll-view content holding the rows, found in InitializeList. Because _SetupList sets
        /// each row's sibling index to its sorted position, GetChild(0) is the first row shown.
        /// </summary>
        private Transform m_ContentsTrans = null;

        /// <summary>
        /// Static entry point. It stores the retry flag and sets the battle ID before registering
        /// the sub-mode, because StartNetworkRequest, Start and the list code all read
        /// CGameWork.m_BattleData.m_BtlID.
        /// </summary>
        public static void SceneSetting(bool i_bBtlID_Update = true, bool i_bRetry = false, int i_Flag = 0)
        {
            string quest_id = CGameWork.m_BattleData.m_QuestID;
            m_bRetry = i_bRetry;
            DQuest.GetData(quest_id);
            // The next battle ID for the current quest; every later lookup of DQuestBattle data in
            // this class uses this value.
            CGameWork.m_BattleData.m_BtlID = CQuestList.GetNextBtlID(quest_id);
            CHomeMode.AddSubMode(CHomeMode.EMode.Support, StartNetworkRequest, null, null, i_Flag);
        }

        /// <summary>
        /// Static, so it survives from the sub-mode startup request into this screen;
        /// ListUpdateCoroutine sends the same array again when refreshing, so it must have been
        /// filled by StartNetworkRequest first.
        /// </summary>
        static List<string> m_AdmnSupportChara = null;
        /// <summary>
        /// Sub-mode startup coroutine. It collects the character IDs of the battle's admin-created
        /// guests, skipping null or empty IDs, then sends the support-list request between two
        /// waits. For guests whose IDs are A, empty and B, the request carries the two IDs A and B.
        /// </summary>
        private static System.Collections.IEnumerator StartNetworkRequest(CHomeMode.CParamater i_Paramater)
        {
            var data = DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID); 
            m_AdmnSupportChara = new List<string>();
            foreach( var adm_support in data.m_AdmCreGst )
            {
                if( !string.IsNullOrEmpty( adm_support.m_sCharaID ) )
                { 
                    m_AdmnSupportChara.Add( adm_support.m_sCharaID );
                }
            }

            // The first wait keeps the new request from being sent while another one is
            // connecting; the second keeps the coroutine running until this request is no longer
            // connecting.
            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
            CNetworkRequest.ReqApiSupportList( m_AdmnSupportChara.ToArray(), null );
            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
        }
        
        /// <summary>
        /// Setup order matters: the prefab must load before any Find, the button controller must be
        /// initialised before buttons are added, the refresh, sort and order buttons and the
        /// sort-order component must exist before InitializeList uses them, and the tutorial check
        /// comes last because its coroutine needs the built list.
        /// </summary>
        void Start()
        {
            // Runs before SwitchBonusButton and InitializeList, both of which read m_bBonusFlg.
            CHomeSupportBonusFilter.Load();
            Transform trans = null;

            // キャンバス登録
            CCanvasOrder.SetPriority( m_BaseCanvas, CCanvasOrder.EPriority.Home_Party_Base );

            // The prefab is parented under the safe area, so _NextSubModeStart hiding the safe
            // area hides the whole screen.
            m_SupportTrans = CResource.LoadPrefabTrans("Object_Support_Select.prefab", "Object_Support_Select", m_SafeArea, UtDefine.EAssetBundleType.UI_Support);

            // 背景
            trans = m_SupportTrans.Find("BG_Filter");
            // Gives the background its own canvas with the home party background priority,
            // separate from the base canvas.
            CCanvasOrder.CreateCanvas(trans, CCanvasOrder.EPriority.Home_Party_Bg, true);

            // 敵情報：ボス、おたから
            m_EnemyInfoObj = m_SupportTrans.Find("Title_Support_Select/Info_Enemy").gameObject;
            m_BonusInfoObj = m_SupportTrans.Find("Title_Support_Select/Info_Bonus").gameObject;

            // ボーナスフィルター
            {
                m_BonusFilterTrans = m_SupportTrans.Find("Window_Dialog_Bonus_Filter");
                m_BonusFilter = m_BonusFilterTrans.gameObject.AddComponent<CHomeSupportBonusFilter>();
            }
            
            // Buttons are registered against the base canvas's RectTransform, so this call has to
            // come before the first AddButton below.
            m_BtnCtr.Initialize( m_BaseCanvas.GetComponent<RectTransform>() );

            // ボタン：敵情報
            trans = m_EnemyInfoObj.transform.Find("Btn_Enemy");
            m_BtnCtr.AddButton(EnemyBtnKey, trans.gameObject, _PushButton);
            trans = m_BonusInfoObj.transform.Find("Btn_Bonus");
            m_BtnCtr.AddButton(BonusBtnKey, trans.gameObject, _PushButton);
            trans = m_SupportTrans.Find("Title_Support_Select/Info_Enemy/Btn_CorrelationDiagram");
            m_BtnCtr.AddButton(DiagramBtnKey, trans.gameObject, _PushButton);

            // ボタン：その他
            var contens_btn_trans = m_SupportTrans.Find("Support_List/Base/Content_Btn_List");

            // ボタン：助っ人一覧更新
            trans = contens_btn_trans.Find("Btn_Update");
            // Kept so ListUpdateButtonActive can switch its look between usable and disabled.
            m_UpdateButton = m_BtnCtr.AddButton(ListUpdateBtnKey, trans.gameObject, _PushButton);

            // ボタン：更新
            this.ListUpdateButtonActive( true );

            // ボタン：イベントボーナスフィルター
            trans = contens_btn_trans.Find( "Btn_Event_Bonus" );
            CButton event_bonus_filter_btn = m_BtnCtr.AddButton( EventBonusBtnKey, trans.gameObject, _PushButton);
            // Switch form lets the button stay visually on while any bonus flag is set, as
            // SwitchBonusButton sets it.
            event_bonus_filter_btn.SetAnimeForm( CButton.EAnimeForm.Switch );

            // Decides both whether the bonus button is shown and whether _SetupEventBonus filters
            // rows at all.
            m_bDrawBonusFilter = CEvent.IsDrawEventBonusFilter(CGameWork.m_BattleData.m_QuestGroupID, CGameWork.m_BattleData.m_WorldID);
            trans.gameObject.SetActive( m_bDrawBonusFilter );
            // Sets the button's look from the static flags even when the button is hidden.
            SwitchBonusButton();

            // ボタン：ソートボタン
            trans = contens_btn_trans.Find("Btn_Sort");
            m_SortButton = m_BtnCtr.AddButton( SortBtnKey, trans.gameObject, _PushButton);
            // ボタン：昇順、降順ボタン
            trans = contens_btn_trans.Find("Btn_Large_to_Small");
            m_OrderButton = m_BtnCtr.AddButton( UpDownBtnKey, trans.gameObject, _PushButton);

            // タイプ
            var type_btn_trans = m_SupportTrans.Find("Support_List/Base/Btn_Type");
            {
                CButton btn = null;
                // Each type button stores its FilterType as an int parameter, which _PushButton
                // and _UpdateTypes cast back. Only Type_All starts switched on, matching the All
                // filter set further down.
                trans = type_btn_trans.Find("Type_All");   btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);     btn.SetParamInt(             (int)CFriendFilter.FilterType.All );      btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); btn.SetSwitch( true ); m_TypeIconBtn[0] = btn;
                trans = type_btn_trans.Find("Type_Braver");btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);          btn.SetParamInt(             (int)CFriendFilter.FilterType.Braver );   btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[1] = btn;
                trans = type_btn_trans.Find("Type_Shooter");btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);         btn.SetParamInt(             (int)CFriendFilter.FilterType.Shooter );  btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[2] = btn;
                trans = type_btn_trans.Find("Type_Penetrator");btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);      btn.SetParamInt(             (int)CFriendFilter.FilterType.Penetrator);btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[3] = btn;
                trans = type_btn_trans.Find("Type_Mystic");  btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);       btn.SetParamInt(             (int)CFriendFilter.FilterType.Mystic );  btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[4] = btn;
                trans = type_btn_trans.Find("Type_Strider"); btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);       btn.SetParamInt(             (int)CFriendFilter.FilterType.Strider ); btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[5] = btn;
                trans = type_btn_trans.Find("Type_Crusher"); btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);       btn.SetParamInt(             (int)CFriendFilter.FilterType.Crusher ); btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[6] = btn;
                trans = type_btn_trans.Find("Type_Trickster");btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);      btn.SetParamInt(             (int)CFriendFilter.FilterType.Trickstar);btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[7] = btn;
                trans = type_btn_trans.Find("Type_Ignite");  btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);       btn.SetParamInt(             (int)CFriendFilter.FilterType.Ignite );  btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[8] = btn;
                trans = type_btn_trans.Find("Type_Ex");      btn = m_BtnCtr.AddButton(TypeIconBtnKey, trans.gameObject, _PushButton);       btn.SetParamInt(             (int)CFriendFilter.FilterType.Extend );  btn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay ); m_TypeIconBtn[9] = btn;
            }
            trans = m_SupportTrans.Find("Btn_Back_Horizontal");
            m_BtnCtr.AddButton(BackBtnKey, trans.gameObject, _PushButton);

            // ソート
            CFriendData.mCurrentSupportType = 0;

            // The sort dialog component is added here, so SortBtnKey presses before Start finishes
            // would find it null.
            m_SortTrans = m_SupportTrans.Find("Window_Dialog_Sort");
            m_SortDialog = m_SortTrans.gameObject.AddComponent<CSortDialog>();
            // Attached to the order button's own GameObject; InitializeList calls Set on it and
            // UpDownBtnKey calls Toggle.
            m_SortOrderButton = m_OrderButton.m_GameObj.AddComponent<CSortOrderButton>();

            // Starts on All so the filter matches the switched-on Type_All button.
            m_FriendFilter.SetFlag(CFriendFilter.FilterType.All);

            // Fills the title area with the battle's boss info and returns pairs of boss type data
            // and their button transforms.
            var boss_list = CCommonUI.SetBattleInfo( m_SupportTrans.Find("Title_Support_Select"), DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID), 3 ); 
            for( int i=0; i<boss_list.Count; ++i )
            {
                // The parameter is the boss's index in m_EnemyTypeList, which EnemyTypeBtnKey
                // passes to UpdateTypeButtonSwitch.
                CButton btn = m_BtnCtr.AddButton(EnemyTypeBtnKey, boss_list[i].Item2.gameObject, _PushButton); btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay); btn.SetParamInt(i);
                m_EnemyTypeList.Add( new CCommonUI.CEnemyType{ m_Button = btn, m_TypeData = boss_list[i].Item1 } );
            }
            // Selects the first boss type, and UpdateTypeCompatibility then reads that selection
            // to mark the weapon-type buttons.
            CCommonUI.UpdateTypeButtonSwitch( m_EnemyTypeList, 0 );
            UpdateTypeCompatibility();
            
            // 助っ人一覧初期化
            this.InitializeList();
            // Records the time of the first list build. After a refresh press disables the button,
            // Update re-enables it 5000 ms after the most recent such time.
            m_UpdateTimeOK = true;
            m_UpdateTime   = CTime.GetTimeMillis();
            
            // チュートリアル
            var tutorial = this.CheckTutorial(CGameWork.m_BattleData.m_BtlID);
            
            // シーケンス
            m_Seq = tutorial ? Seq.Tutorial : Seq.Main;
        }
        
        /// <summary>
        /// Ticks the button controller every frame. In Main it re-enables the refresh button once a
        /// fetch has completed, the button is disabled and more than 5000 ms have passed; for a
        /// fetch at 10000 ms, the first frame after 15000 ms turns it back on.
        /// </summary>
        void Update()
        {
            // ボタン
            m_BtnCtr.Update();

            switch( m_Seq )
            {
            case Seq.Main:
                // 更新ボタン：更新タイミング動作
                if( m_UpdateTimeOK == true &&
                    m_UpdateButtonPushOK == false &&
                    CTime.GetTimeMillis() - m_UpdateTime > UPDATE_BTN_OK_TIME )
                {                
                    this.ListUpdateButtonActive( true );
                }

                break;
            }
        }

        /// <summary>
        /// Switches on only the type button whose stored filter value equals the current filter;
        /// since the ten parameters differ, at most one stays on.
        /// </summary>
        void _UpdateTypes()
        {
            foreach( CButton btn in m_TypeIconBtn )
            {
                CFriendFilter.FilterType type = (CFriendFilter.FilterType)btn.GetParamInt();
                btn.SetSwitch( m_FriendFilter.Value == type );
            }
        }
        
        /// <summary>
        /// Takes the ID of the switched-on boss type (the last one found wins, empty if none) and
        /// updates the compatibility marker under each of the ten weapon-type buttons against it.
        /// </summary>
        void UpdateTypeCompatibility()
        {
            string btn_type = "";
            foreach( var type in m_EnemyTypeList )
            {
                if( type.m_Button.m_bButtonSwitch == true )
                {
                    btn_type = type.m_TypeData.m_sID;
                }
            }

            var type_btn_trans = m_SupportTrans.Find("Support_List/Base/Btn_Type");
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.All,        type_btn_trans.Find("Type_All/Buff_Debuff"),       btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Braver,     type_btn_trans.Find("Type_Braver/Buff_Debuff"),    btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Shooter,    type_btn_trans.Find("Type_Shooter/Buff_Debuff"),   btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Penetrator, type_btn_trans.Find("Type_Penetrator/Buff_Debuff"),btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Mystic,     type_btn_trans.Find("Type_Mystic/Buff_Debuff"),    btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Strider,    type_btn_trans.Find("Type_Strider/Buff_Debuff"),   btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Crusher,    type_btn_trans.Find("Type_Crusher/Buff_Debuff"),   btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Trickstar,  type_btn_trans.Find("Type_Trickster/Buff_Debuff"),btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Ignite,     type_btn_trans.Find("Type_Ignite/Buff_Debuff"),    btn_type );
            CCommonUI.UpdateTypeCompatibility( CFriendFilter.FilterType.Extend,     type_btn_trans.Find("Type_Ex/Buff_Debuff"),        btn_type );
        }

        /// <summary>
        /// Shows the bonus button as on when any of the three flags is set, mapping its normal,
        /// highlighted and pressed clips to Selected so it looks selected in every state; with no
        /// flags it restores the normal clips. A missing button is skipped.
        /// </summary>
        void SwitchBonusButton()
        {
            CButton btn = m_BtnCtr.GetButton( EventBonusBtnKey );

            if( btn != null )
            {
                if( m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.Chara]
                 || m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.Fragment]
                 || m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.No] )
                {
                    btn.SetSwitch( true );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Normal,      CBtnAnimeData.EAnimeType.Selected );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Selected );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Pressed,     CBtnAnimeData.EAnimeType.Selected );
                }
                else
                {
                    btn.SetSwitch( false );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Normal,      CBtnAnimeData.EAnimeType.Normal );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Normal );
                    btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Pressed,     CBtnAnimeData.EAnimeType.Pressed );
                }
            }
        }
        
        /// <summary>
        /// Changes the refresh button's look and stores whether presses are accepted; Update and
        /// the ListUpdateBtnKey case both depend on m_UpdateButtonPushOK.
        /// </summary>
        void ListUpdateButtonActive( bool i_On )
        {
            if( i_On == true )
            {
                m_UpdateButton.ChangeAnimeClipTogatherUndo();
            }
            else
            {
                m_UpdateButton.ChangeAnimeClipTogatherDisabled();
            }

            m_UpdateButtonPushOK = i_On;
        }

        /// <summary>
        /// Blocks taps while refreshing, waits for any request in flight, asks again for the
        /// support list with the same admin IDs, and unblocks taps once that request is no longer
        /// connecting.
        /// </summary>
        IEnumerator ListUpdateCoroutine()
        {
            CBtnTapNg.Set( true );
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            CNetworkRequest.ReqApiSupportList( m_AdmnSupportChara.ToArray(),
                                               () =>
                                               {
                                                    // Only this callback sets m_UpdateTimeOK back to
                                                    // true, so the cooldown restarts from the new fetch
                                                    // and the button stays disabled until the callback
                                                    // runs.
                                                    m_UpdateTimeOK = true;
                                                    m_UpdateTime   = CTime.GetTimeMillis();
                                                    // Rebuilds all rows from the refreshed global list,
                                                    // also reloading the saved sort settings.
                                                    this.InitializeList();
                                               } );
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            CBtnTapNg.Set( false );

        }

        /// <summary>
        /// Applies the new bonus flags to the button look, rebuilds the list a frame later, then
        /// clears the guard that stops a second filter dialog from being opened.
        /// </summary>
        IEnumerator BonusFilterOkCoroutine()
        {
            SwitchBonusButton();

            yield return null;

            _UpdateList();

            m_bBonusFilterCoroutine = false;
        }

        /// <summary>
        /// Single dispatcher for every button registered in Start. After the switch it plays the
        /// cancel sound for Back and the OK sound for any other key; the refresh case that returns
        /// early while a request is connecting plays no sound.
        /// </summary>
        void _PushButton( CButton i_Btn )
        {
            string key = i_Btn.m_Key;
            switch( key )
            {
            case EnemyBtnKey:
                // The enemy button sits inside the enemy panel, so pressing it swaps to the bonus
                // panel; the bonus button below swaps back.
                m_EnemyInfoObj.SetActive(false);
                m_BonusInfoObj.SetActive(true);
                break;
                
            case BonusBtnKey:
                m_EnemyInfoObj.SetActive(true);
                m_BonusInfoObj.SetActive(false);
                break;
                
            case DiagramBtnKey:
                CHomeDiagram.SceneSetting( CCanvasOrder.EPriority.Home_Support_Diagram );
                break;

            case ListUpdateBtnKey:
                // A refresh press during any connection is dropped outright, without sound or
                // dialog.
                if( CNetworkRequest.isStatusConnecting )
                {
                    return;
                }

                // Still inside the cooldown, so only a message dialog is shown.
                if( m_UpdateButtonPushOK == false )
                {
                    new CDialog(CDialog.EType.OK,
                                DSystemMessage.GetMessage("M0026_01"),
                                DSystemMessage.GetMessage("M0026_02"));
                }
                else
                {
                    // 醒めている間は押下不可能
                    m_UpdateTimeOK = false;
                    // Disables the button at once so a second press cannot start another refresh
                    // before the request goes out.
                    this.ListUpdateButtonActive( false );

                    StartCoroutine( ListUpdateCoroutine() );
                }

                break;

            case EventBonusBtnKey:
                // A filter OK result is still being applied, so the press is ignored.
                if( m_bBonusFilterCoroutine )
                {
                    break;
                }

                // 開く
                m_BonusFilter.Open( result =>
                {
                    switch( result )
                    {
                        // OK applies the new flags through the coroutine; Cancel only restores the
                        // button look from the flags as they now stand.
                        case CHomeSupportBonusFilter.Result.OK:
                            m_bBonusFilterCoroutine = true;
                            StartCoroutine( this.BonusFilterOkCoroutine() );
                        break;

                        case CHomeSupportBonusFilter.Result.Cancel:
                            SwitchBonusButton();
                        break;
                    }
                } );
                break;
                
            case SortBtnKey:
                // The callback rebuilds the list only when a different sort method is picked;
                // choosing the current one changes nothing.
                m_SortDialog.Open( CSortDialog.Usage.Guest, m_SortMode,
                                   m_SortButton, (CSortDialog.Method i_Method) =>
                                   {
                                       if( m_SortMode != i_Method )
                                       {
                                           m_SortMode = i_Method;
                                           _UpdateList();
                                       }
                                   } );
                // Gives the opened sort dialog its own canvas at the bottom-menu priority.
                CCanvasOrder.CreateCanvas(m_SortTrans, CCanvasOrder.EPriority.Home_Menu_Btm, true);
                            
                break;
                
            case UpDownBtnKey:
                // Flips the order, stores the result and rebuilds the list, which also saves the
                // order.
                m_Order = m_SortOrderButton.Toggle();
                _UpdateList();
                break;
                
            case TypeIconBtnKey:
                int i = i_Btn.GetParamInt();
                // The button's parameter is the FilterType stored in Start; the static current
                // support type is kept in step as its index.
                m_FriendFilter.Value = (CFriendFilter.FilterType)i;
                CFriendData.mCurrentSupportType = CFriendFilter.ToIndex(m_FriendFilter.Value);
                _UpdateList();
                break;

            case EnemyTypeBtnKey:
                int j = i_Btn.GetParamInt();
                // Switches only the pressed boss type on, then redraws the compatibility markers
                // for it.
                CCommonUI.UpdateTypeButtonSwitch( m_EnemyTypeList, j );
                UpdateTypeCompatibility();
                break;
                
            case BackBtnKey:
                CHomeMode.DelSubMode();
                break;
            }

            if( i_Btn.m_Key == BackBtnKey )
            {
                CSound.PlaySE( CSnddef.SE_CANCEL );
            }
            else
            {
                CSound.PlaySE( CSnddef.SE_OK );
            }
        }

        /// <summary>
        /// Starts TutorialCoroutine1 and returns true only when tutorial_battle03 is not yet
        /// cleared and the guide entry tutorial_battle_guide3 exists with this battle ID; otherwise
        /// returns false and starts nothing.
        /// </summary>
        bool CheckTutorial( string i_BattleID )
        {
            bool ret = false;
            if( !CGameWork.IsTutorialClear( "tutorial_battle03" ) )
            {
                DTutorialBattleData data = DTutorialBattle.GetData( "tutorial_battle_guide3" );
                if( data != null && data.m_sBattleID == i_BattleID )
                {
                    StartCoroutine( TutorialCoroutine1() );
                    ret = true;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// m_TutorialPlaying makes _OnAllPushButton record a row tap instead of acting on it,
        /// storing the row in m_TutorialOnIndex and raising m_TutorialPushBtn for the coroutine.
        /// </summary>
        bool m_TutorialPlaying = false;
        bool m_TutorialPushBtn = false;
        int  m_TutorialOnIndex = 0;
        /// <summary>
        /// Registers a Tutorial task, locks vertical scrolling so the first row stays under the
        /// cursor, plays the guide text, points the cursor at the first row and waits for a row
        /// tap. It then registers the tutorial clear, replays the recorded tap and waits for the
        /// fade before cleaning up.
        /// </summary>
        IEnumerator TutorialCoroutine1()
        {
            // シーンに登録
            CScene.AddTask( "Tutorial", null );
            m_TutorialPlaying = true;
            m_SupportTrans.Find("Support_List/Base/Scroll View").GetComponent<ScrollRect>().vertical = false;
            
            // 「一緒に戦う助っ人を選んでみよう！」
            CAdv.SceneSettingTutorial( 2105, "tutorial_1001" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );

            // チュートリアルカーソル
            var cr = m_ContentsTrans.GetChild(0);
            var obj = cr.gameObject;
            CTutorial.SetCursorBox( 0, obj, new Vector2(0,20), new Vector2(50,50), default(Vector2), CTutorialCursor.Position.Top );

            // ボタン押下待ち
            yield return new WaitWhile( () => { return !m_TutorialPushBtn; } );
            
            // タップNG
            CBtnTapNg.Set( true );
            
            // チュートリアル終了登録
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            // Sent while taps are blocked and waited on before the recorded tap is acted on, so
            // the screen change happens only after the request is no longer connecting.
            CNetworkRequest.ReqApiTutorialRegister( "tutorial_battle03" );
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            
            // 誰か押したことにする？
            OnAllPushButton( m_TutorialOnIndex );
            
            // 画面切替完了まで待つ
            yield return null;
            // The cursor and tap block are removed only after the fade ends.
            yield return new WaitWhile( () => { return !CFade.IsEnd(); });
            CTutorial.CursorBoxDeactivate( 0 );
            CBtnTapNg.Set( false );
            
            m_TutorialPlaying = false;
            CScene.Del( "Tutorial" );
        }
        
        IEnumerator TutorialCoroutine2()
        {
            var start_time = 0u;

            // シーンに登録
            CScene.AddTask( "Tutorial", null );
            
            // 助っ人データ生成待ち（内部から登録したので、終わった頃に処理を実行する）
            yield return null;
            yield return null;
            m_TutorialPlaying = true;
            m_SupportTrans.Find("Support_List/Base/Scroll View").GetComponent<ScrollRect>().vertical = false;

            // タップNG
            CTutorial.SetTapNg( true );

            // ①「このクエストの相性は〜〜です」
            var obj = m_SupportTrans.Find( "Title_Support_Select/Info_Enemy/Icon_Enemy" );
            CTutorial.SetCursorBox( 0, obj.gameObject, new Vector2(0,0), new Vector2(300,50), new Vector2(120,0), CTutorialCursor.Position.Top );
            CTutorial.SetArrow( 0, false );

            // ②「相性を見てみましょう」
            obj = m_SupportTrans.Find( "Title_Support_Select/Info_Enemy/Icon_CorrelationDiagram" );
            CTutorial.SetCursorBox( 1, obj.gameObject, new Vector2(0,0), new Vector2(50,50), default(Vector2), CTutorialCursor.Position.Top );
            CTutorial.SetArrow( 1, false );
            CTutorial.SetBox( 1, false );
            
            // タップOK
            start_time = CTime.GetTimeMillis();
            yield return new WaitWhile( () => { return ( CTime.GetTimeMillis() - start_time ) < 1000; });
            CAdv.SceneSettingTutorial( 2105, "tutorial_1401" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );
            CTutorial.CursorBoxDeactivate( 0 );
            CTutorial.CursorBoxDeactivate( 1 );

            // 「こちらのアイコンを押してください」
            var btn = m_BtnCtr.GetButton( DiagramBtnKey );
            bool isPushBtn = false;
            CTutorial.SetCursorBox( 0, btn, new Vector2(0,-20), new Vector2(50,40), default(Vector2), CTutorialCursor.Position.Bottom );
            CTutorial.SetArrow( 0, false );
            
            // タップOK
            start_time = CTime.GetTimeMillis();
            yield return new WaitWhile( () => { return ( CTime.GetTimeMillis() - start_time ) < 1000; });
            CAdv.SceneSettingTutorial( 2105, "tutorial_1402" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );
            CTutorial.SetTapNg( false );
            CTutorial.SetArrow( 0, true );

            btn.SetPushCallBackAnoter( () =>
                                       {
                                           CTutorial.CursorBoxDeactivate( 0 );
                                           isPushBtn = true;
                                       } );

            // ボタン待ち
            yield return new WaitWhile( () => { return !isPushBtn; } );
            yield return new WaitWhile( () => { return !CScene.IsExist( "HomeDiagramTask" ); } );
            CHomeDiagram.SetTapNg( true );
            btn.SetPushCallBackAnoter( null );

            // 「相性を使いこなすことが〜」
            CAdv.SceneSettingTutorial( 2105, "tutorial_1403" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );

            CHomeDiagram.SetTapNg( false );
            yield return new WaitWhile( () => { return CScene.IsExist( "HomeDiagramTask" ); } );
            
            // タップNG
            CTutorial.SetTapNg( true );

            // ③「こちらのアイコンを押してください」
            obj = m_SupportTrans.Find( "Support_List/Base/Btn_Type/Type_All" );
            CTutorial.SetCursorBox( 0, obj.gameObject, new Vector2(0,0), new Vector2(1390,50), new Vector2(500,0), CTutorialCursor.Position.Top );
            CTutorial.SetArrow( 0, false );
            
            // ④「越しの武器タイプ〜〜です」
            var icon = m_ContentsTrans.GetChild(0).Find("Object/Chara/Icon_Chara_280x280/Object/Icon_Type");
            var obj2 = icon.gameObject;
            CTutorial.SetCursorBox( 1, obj2, new Vector2(0,0), new Vector2(30,30), default(Vector2), CTutorialCursor.Position.Top );
            CTutorial.SetArrow( 1, false );
            
            // タップOK
            start_time = CTime.GetTimeMillis();
            yield return new WaitWhile( () => { return ( CTime.GetTimeMillis() - start_time ) < 1000; });
            CAdv.SceneSettingTutorial( 2105, "tutorial_1404" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );
            CTutorial.CursorBoxDeactivate( 0 );
            CTutorial.CursorBoxDeactivate( 1 );

            // タップNG
            CTutorial.SetTapNg( true );

            // ⑤「こちらのボタンを押すと〜」
            var cr = m_ContentsTrans.GetChild(0);
            var obj3 = cr.gameObject;
            CTutorial.SetCursorBox( 0, obj3, new Vector2(0,20), new Vector2(50,50), default(Vector2), CTutorialCursor.Position.Top );
            CTutorial.SetArrow( 0, false );
            
            // ⑤「情報を確認しましたら〜」
            CAdv.SceneSettingTutorial( 2105, "tutorial_1405" );
            yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );
            CTutorial.SetArrow( 0, true );
            CTutorial.SetTapNg( false );

            // ボタン押下待ち
            yield return new WaitWhile( () => { return !m_TutorialPushBtn; } );
            
            // 誰か押したことにする？
            OnAllPushButton( m_TutorialOnIndex );
            
            // 画面切替完了まで待つ
            yield return null;
            yield return new WaitWhile( () => { return !CFade.IsEnd(); });
            CTutorial.CursorBoxDeactivate( 0 );
            
            m_TutorialPlaying = false;
            CScene.Del( "Tutorial" );
        }


        #region 助っ人一覧

        /// <summary>
        /// Destroys the previous rows, then builds a FriendDataList and one row per entry of the
        /// global guest list. For each kind the first row loads its prefab and gets a CFriendUI;
        /// later rows clone that first one and fetch the component it already carries. Finally it
        /// loads the saved sort settings and runs _UpdateList.
        /// </summary>
        private void InitializeList()
        {
            m_ContentsTrans = m_SupportTrans.Find("Support_List/Base/Scroll View/Viewport/Content");
            
            // 古い一覧削除
            foreach( var data in m_Data )
            {
                CGameObjCtr.Destory( data.m_RootTrans.gameObject, 0.0f );
            }
            m_Data.Clear();
            
            // 助っ人リストに挿入
            m_Supports = new FriendDataList();
            m_Supports.mIsSupportMode = true;

            // クエストバトル情報取得
            DQuestBattleData quest_data = DQuestBattle.GetData( CGameWork.m_BattleData.m_BtlID );

            // グローバルの一覧を使う
            var list = CSupportGuestUsers.m_ListParam;
            GameObject amin_src    = null;
            GameObject friend_src  = null;
            for( int i=0; i<list.Count; ++i )
            {
                EType type;
                
                // Kind "admin" is always kept; "friend" and any other value, null included, become
                // Friend or Ordinal and are skipped when the quest shows only admin-created
                // guests.
                if( list[i].m_Kind == "admin" ) // 件管理者
                {
                    type = EType.Admin;
                }
                else if( list[i].m_Kind == "friend" ) // フレンド
                {
                    if( quest_data.m_bAdmCreQstDispOnly )
                    {
                        continue;
                    }
                    type = EType.Friend;
                }
                else // 助っ人
                {
                    if( quest_data.m_bAdmCreQstDispOnly )
                    {
                        continue;
                    }
                    type = EType.Ordinal;
                }
                
                // リストデータ作る
                CUserList data      = new CUserList();
                data.m_Type         = type;
                data.m_UserIndex    = list[i].m_Index;

                data.m_Json         = list[i].m_Json;

                // CFriendDataをsupportsに追加
                CFriendData fdata = new CFriendData(list[i], data, ( data.m_Type == EType.Admin ) ? 1 : 0);
                fdata.mSupportMode = true;

                m_Supports.Add(fdata);
                
                if( data.m_Type == EType.Admin )
                {   // 管理者の場合
                    // Loading happens once per kind per rebuild; each later row of that kind is a
                    // clone of this first instance.
                    if( amin_src == null )
                    {
                        amin_src = CResource.LoadPrefab("List_Support_Guest.prefab", "List_Support_Guest", m_ContentsTrans, UtDefine.EAssetBundleType.UI_Support);
                        data.m_RootTrans = amin_src.transform;
                        data.m_FrinedUI = amin_src.AddComponent<CFriendUI>();
                    }
                    else
                    {
                        data.m_RootTrans = CGameObjCtr.Clone(amin_src, m_ContentsTrans).transform;
                        data.m_FrinedUI = data.m_RootTrans.GetComponent<CFriendUI>();
                    }
                }
                else
                {   // フレンド・助っ人の場合
                    if( friend_src == null )
                    {
                        friend_src = CResource.LoadPrefab("List_Support_Friend.prefab", "List_Support_Friend", m_ContentsTrans, UtDefine.EAssetBundleType.UI_Support);
                        data.m_RootTrans = friend_src.transform;
                        data.m_FrinedUI = friend_src.AddComponent<CFriendUI>();
                    }
                    else
                    {
                        data.m_RootTrans = CGameObjCtr.Clone(friend_src, m_ContentsTrans).transform;
                        data.m_FrinedUI = data.m_RootTrans.GetComponent<CFriendUI>();
                    }
                }
                
                m_Data.Add(data);
            }

            // Replaces the sort fields with the saved ones and then updates the sort button text
            // and order button to match, before the first sort runs.
            CUserSortMode.Load( CSortDialog.Usage.Guest,
                                out m_SortMode, out m_Order );
            CSortDialog.SetString( m_SortButton, m_SortMode );
            m_SortOrderButton.Set( m_Order );
            _UpdateList();
        }

        /// <summary>
        /// Refreshes type switches, sorts and re-initialises rows, then applies bonus visibility,
        /// saves the sort choice and unloads unused assets. Bonus visibility comes after row setup
        /// so it works on the freshly sorted list.
        /// </summary>
        void _UpdateList()
        {
            _UpdateTypes();
            _SetupList();
            _SetupEventBonus();
            
            CUserSortMode.Save( CSortDialog.Usage.Guest,
                                m_SortMode, m_Order );
                                
            Resources.UnloadUnusedAssets();
        }                     

        /// <summary>
        /// Sorts m_Supports and moves each row's GameObject to the sibling index of its position,
        /// so row 2 after sorting becomes the third child of the content. Admin rows get an extra
        /// flag, and every row's UI and button callbacks are set up again.
        /// </summary>
        void _SetupList()
        {
            m_Supports.Sort( m_SortMode, m_Order );       // ソート
            
            DQuestBattleData quest_data = DQuestBattle.GetData( CGameWork.m_BattleData.m_BtlID );

            for (int i = 0; i<m_Supports.Count; i++)
            {
                bool is_add_admin_list = false;
                CUserList data = (CUserList) m_Supports[i].mObject;
                data.m_RootTrans.SetSiblingIndex( i );

                if( data.m_Type == EType.Admin )
                {
                    foreach( var adm_support in quest_data.m_AdmCreGst )
                    {
                        // An admin row is flagged when some admin-created guest of this battle has
                        // display flag "ON", a non-empty character ID, and that ID equals the
                        // possession ID of this user's character in the global list.
                        if( adm_support.m_sUnkDisp == "ON" &&
                            !string.IsNullOrEmpty( adm_support.m_sCharaID ) &&
                            CSupportGuestUsers.m_ListParam[data.m_UserIndex].m_All.m_Character.m_PossessionID == adm_support.m_sCharaID )
                        {
                            is_add_admin_list = true;
                            break;
                        }
                    }
                }

                data.m_FrinedUI.Initialize( this,
                                            true,
                                            data.m_UserIndex,
                                            m_Supports[i],
                                            m_SortMode,
                                            ( data.m_Type == EType.Admin ) ? CFriendUI.UIType.Admin : CFriendUI.UIType.Support,
                                            is_add_admin_list );
                // Admin rows get no support-settings callback; other rows open the settings
                // confirmation.
                System.Action<int> SetFormation = null; 
                if( data.m_Type != EType.Admin )
                {
                    SetFormation = _OnSupportSettingsPushButton;
                }
                data.m_FrinedUI.SetupButtonCallback( m_BtnCtr,
                                                    _OnAllPushButton,
                                                    SetFormation,
                                                    _OnCharacterDetailPushButton,
                                                    _OnFragmentDetailPushButton,
                                                    null,
                                                    null,
                                                    null,
                                                    null);
            }
        }

        /// <summary>
        /// Shows every row when no bonus flag is set. Otherwise the checks run in order: Chara flag
        /// and a bonus character, else Fragment flag and a bonus fragment, else No flag and neither
        /// has a bonus. With Chara and No on, a user whose only bonus is the fragment fails the
        /// first check, skips the second and is hidden by the third.
        /// </summary>
        void _SetupEventBonus()
        {
            if( m_bDrawBonusFilter == false ) { return; }

            for (int i = 0; i<m_Supports.Count; i++)
            {
                CUserList data = (CUserList) m_Supports[i].mObject;
                
                // ターゲットになってるか(visible)
                bool set_visible = false;

                // 通常 or フレンド武器数値換算
                int idx = CFriendFilter.ToIndex(m_FriendFilter.Value);
                // Both parameters come from the support-setting slot of the current weapon filter,
                // so changing the filter can change which rows pass.
                CCharacters.CParameter character_param = m_Supports[i].mSupportSettings[idx].mCharacterParam;
                CFragments.CParameter fragment_param   = m_Supports[i].mSupportSettings[idx].mFragmentParam;

                GameObject ui = data.m_RootTrans.gameObject;
                if( !m_bBonusFlg[0] && !m_bBonusFlg[1] && !m_bBonusFlg[2] )
                {
                    if( ui.activeSelf == false )
                    {
                        ui.SetActive( true );
                    }
                }
                else
                {
                    if( m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.Chara] // N
                     && character_param != null
                     && CEvent.IsEventBonus(character_param) )
                    {
                        set_visible = true;
                    }
                    else if( m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.Fragment] // R
                          && fragment_param != null
                          && CEvent.IsEventBonus(fragment_param) )
                    {
                        set_visible = true;
                    }
                    else if( m_bBonusFlg[(int)CHomeSupportBonusFilter.EType.No] ) // J
                    {
                        bool sw = false;
                        if( character_param != null
                         && CEvent.IsEventBonus(character_param) )
                        {
                            sw = true;
                        }
                        else if( fragment_param != null
                              && CEvent.IsEventBonus(fragment_param) )
                        {
                            sw = true;
                        }
                        set_visible = !sw;
                    }


                    if( set_visible == false )
                    {
                        // 対象外
                        if( ui.activeSelf )
                        {
                            ui.SetActive( false );
                        }
                    }
                    else
                    {
                        // 選択可能
                        if( !ui.activeSelf )
                        {
                            ui.SetActive( true );
                        }
                    }
                }
            }
        }
#endregion

        #region　サブモード

        /// <summary>
        /// Given to the preparation sub-mode: hides the safe area, and with it the whole screen,
        /// while the next sub-mode runs; _SubModeReturnStart shows it again on return.
        /// </summary>
        IEnumerator _NextSubModeStart(CHomeMode.CParamater i_Paramater)
        {
            m_SafeArea.gameObject.SetActive(false);
            yield break;
        }
   

        IEnumerator _SubModeReturnStart(CHomeMode.CParamater i_Paramater)
        {
            m_SafeArea.gameObject.SetActive(true);
            yield break;
        }
        #endregion

        #region リトライ制御

        /// <summary>
        /// Blocks taps, writes the selected support into every guest-support slot among the first
        /// seven of the current party (or clears those slots when no character is given), saves
        /// that party to the server, unblocks taps and then hands off to the battle setup.
        /// </summary>
        IEnumerator _BattleRetryStart( int i_SupportIndex, bool i_bSupportSkillLv1, string i_SupportType, CCharacters.CParameter i_SupportCharaParam, CFragments.CParameter i_SupportFragmentParam )
        {
            CBtnTapNg.Set( true );
            CNetworkRequest.Party[] setParties = new CNetworkRequest.Party[ 1 ];
            int party_no          = CGameWork.m_PartyNo;
            CPartyData party      = CGameWork.m_PartyData[party_no];
            for( int i=0; i<7; ++i )
            {
                if( party.m_Formation[i].IsGuestSupport() )
                {
                    if( i_SupportCharaParam != null )
                    {
                        // The owner ID is looked up by the character's possession ID among guest
                        // users; when no match is found the slot's owner becomes empty.
                        var guest_support_param   = CSupportGuestUsers.GetMainParam_ByCharaPossID( i_SupportCharaParam.m_PossessionID );

                        party.m_Formation[i].m_OwnerID      = ( guest_support_param == null ) ? "" : guest_support_param.m_OwnerID;
                        party.m_Formation[i].m_ChrPossID    = ( i_SupportCharaParam == null ) ? "" : i_SupportCharaParam.m_PossessionID;
                        party.m_Formation[i].m_FrgPossID    = ( i_SupportFragmentParam == null ) ? "" : i_SupportFragmentParam.m_PossessionID;
                        party.m_Formation[i].m_SupportType  = i_SupportType;
                    }
                    else
                    {
                        party.m_Formation[i].m_OwnerID      = "";
                        party.m_Formation[i].m_ChrPossID    = "";
                        party.m_Formation[i].m_FrgPossID    = "";
                        party.m_Formation[i].m_SupportType  = "";
                    }
                }
            }
            // Only the current party is sent, carrying the formation array just edited.
            setParties[0] = new CNetworkRequest.Party() { m_No = party_no, m_Name = party.m_Name, m_Formation = party.m_Formation };
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            CNetworkRequest.ReqApiPartySets( party_no, true, setParties );
            yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );
            CBtnTapNg.Set( false );
            
            // 戦闘へ
            yield return CHome.SetBattleSceneData( i_SupportIndex,
                                                   false,              // 味方援軍
                                                   i_bSupportSkillLv1, // 助っ人援軍
                                                   false,              // リトライ
                                                   false );            // FP自然回復
        }
        #endregion

        #region パーティ選択へ
  
        /// <summary>
        /// Finds the row by user index, takes the character and fragment from the current filter's
        /// setting slot and stores the row's JSON for the battle. The filter name becomes the type
        /// name, except that Extend and later values become "type_extra", and a null character is
        /// replaced by CGameWork.m_BontaKunParam.
        /// </summary>
        private void OnAllPushButton( int index )
        {
            CFriendData fdata = m_Supports.Find( a => ((CUserList)a.mObject).m_UserIndex == index );
            CUserList data    = (CUserList)fdata.mObject;
            
            if(data != null)
            {
                int fdata_idx = CFriendFilter.ToIndex(m_FriendFilter.Value);

                CCharacters.CParameter character = fdata.mSupportSettings[fdata_idx].mCharacterParam;
                CFragments.CParameter  fragment  = fdata.mSupportSettings[fdata_idx].mFragmentParam;

                // Json
                CGameWork.m_BattleData.m_SupportCharacterJson = data.m_Json;

                string easy_type_name = CFriendFilter.ToString( m_FriendFilter.Value );
                // Relies on the enum order: every filter value at or after Extend counts as extra.
                if( m_FriendFilter.Value >= CFriendFilter.FilterType.Extend )
                {
                    easy_type_name = "type_extra";
                }
                
                if( character == null )
                {
                    character = CGameWork.m_BontaKunParam;
                }

                // A retry goes straight to battle; otherwise the preparation sub-mode opens with
                // the hide and show callbacks for this screen.
                if( m_bRetry )
                {
                    StartCoroutine( _BattleRetryStart( data.m_UserIndex,
                                                       data.m_Type == EType.Ordinal,
                                                       easy_type_name,
                                                       character, fragment ) );
                }
                else
                {
                    CHomePreparation.SceneSetting( data.m_UserIndex,                        // （CSaveSupports.mDatas）
                                                   data.m_Type == EType.Ordinal, 
                                                   easy_type_name,
                                                   data.m_FrinedUI.mIsSecretAdmin,          // 秘密機能の管理者
                                                   character, fragment,
                                                   data.m_Type,                             // 一覧のサポート種類
                                                   _NextSubModeStart,
                                                   _SubModeReturnStart );
                }
            }
        }
        
        /// <summary>
        /// Row-tap callback given to each CFriendUI. While a tutorial runs it only records the tap,
        /// and the tutorial coroutine later acts on it through OnAllPushButton.
        /// </summary>
        private void _OnAllPushButton( int index )
        {
            if( m_TutorialPlaying )
            {   // チュートリアル中のタップは止める
                m_TutorialPushBtn = true;
                m_TutorialOnIndex = index;
            }
            else
            {
                OnAllPushButton( index );
            }
        }
        #endregion
        /// <summary>
        /// Opens the support-settings confirmation for a row's setting slots; ignored during a
        /// tutorial. Only non-admin rows have this callback.
        /// </summary>
        private void _OnSupportSettingsPushButton( int index )
        {
            if( m_TutorialPlaying )
            {   // チュートリアル中は操作不可
                return;
            }
            
            // 助っ人setting
            CFriendData fdata = m_Supports.Find( a => ((CUserList)a.mObject).m_UserIndex == index );
            CUserList data    = (CUserList)fdata.mObject;

            CHomeSupportSet.SceneSettingConfirmation( 1010, fdata.mSupportSettings, data.m_Type == EType.Ordinal );
        }

        #region キャラ・フラグ詳細
        
        /// <summary>
        /// Shows the character from the current filter's setting slot in the detail sub-mode, using
        /// the skill-level-1 view for Ordinal rows and turning the detail's buttons off; ignored
        /// during a tutorial.
        /// </summary>
        private void _OnCharacterDetailPushButton( int index )
        {
            if( m_TutorialPlaying )
            {   // チュートリアル中は操作不可
                return;
            }

            CFriendData fdata = m_Supports.Find( a => ((CUserList)a.mObject).m_UserIndex == index );
            CUserList data    = (CUserList)fdata.mObject;

            int fdata_idx = CFriendFilter.ToIndex(m_FriendFilter.Value);
            CCharacters.CParameter character = fdata.mSupportSettings[fdata_idx].mCharacterParam;
            CSound.PlaySE( 10004 );
            
            CCharacterDetail.SetCharacter( character, false );
            CCharacterDetail.SetPriority( 1010 );
            CCharacterDetail.SetSkillLv1( data.m_Type == EType.Ordinal );
            CCharacterDetail.SetButtonOff(true);
            CHomeMode.AddSubMode( CHomeMode.EMode.CharacterDetail );
        }

        /// <summary>
        /// Shows the fragment from the current filter's setting slot in the fragment detail
        /// sub-mode; ignored during a tutorial.
        /// </summary>
        private void _OnFragmentDetailPushButton( int index )
        {
            if( m_TutorialPlaying )
            {   // チュートリアル中は操作不可
                return;
            }

            CFriendData fdata = m_Supports.Find( a => ((CUserList)a.mObject).m_UserIndex == index );
            
            int fdata_idx = CFriendFilter.ToIndex(m_FriendFilter.Value);
            CFragments.CParameter fragment = fdata.mSupportSettings[fdata_idx].mFragmentParam;
            CSound.PlaySE( 10004 );
            CFragmentDetail.SetFragment( fragment );
            CFragmentDetail.SetPriority( 1010 );
            CHomeMode.AddSubMode( CHomeMode.EMode.FragmentDetail, 0 );
        }
        #endregion
    }
}
