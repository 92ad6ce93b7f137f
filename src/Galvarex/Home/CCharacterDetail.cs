/*
 * Builds and drives a character detail screen. Start, a coroutine, turns the character's evolution
 * stages and owned skins into two entry lists, one for battle looks and one for thumbnails, loads
 * the UI prefab, and fills the status, skill, profile and graphic/voice tabs. A second coroutine
 * fetches voice release data and builds the voice list. Update waits for both coroutines, fades
 * in, then switches tabs, pages the illustration strip by drag and tracks voice playback. Callers
 * set the static fields through SetCharacter and the other static setters before Start reads them.
 * Start resets some of them, and back navigation sends changed image choices to the server.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SelbeDex;
using Obdanor.Feature;
using cscene = SelbeDex.CScene;
using sysdef = SelbeDex.UtDefine;
using cresource = SelbeDex.CResource;
using unityengine = UnityEngine;
using jsonctr = SelbeDex.CJsonNodeCtr;
using Galvarex.Game;
using Galvarex.Network;
using SelbeDex.Json;

namespace Galvarex.Home
{
    /// <summary>
    /// キャラクター詳細
    /// </summary>
    public class CCharacterDetail : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Single live instance, claimed in Awake. The static SetNetworkRequest reaches the
        /// instance's state through this field.
        /// </summary>
        public static CCharacterDetail m_Instance;
        /// <summary>
        /// Character being shown. It must be non-null before Start runs, because Start reads
        /// m_Param.m_Heroine and its data without a null check. The button callbacks also write the
        /// chosen battle look, panel and thumbnail back into it.
        /// </summary>
        public static Galvarex.Game.CCharacters.CParameter m_Param;
        /// <summary>
        /// Set by SetCharacter together with m_Param and cleared again by _BackKey.
        /// </summary>
        public static bool m_bFromEnhancement = false;
        /// <summary>
        /// Canvas sort priority applied to Canvas_Chara_Info in Start. Start resets it to 0
        /// afterwards, so an opening that does not call SetPriority gets 0.
        /// </summary>
        public static int m_Priority = 0;
        /// <summary>
        /// When true, SetSkillUI shows skills rebuilt from their IDs alone instead of the
        /// character's levelled skills. Start clears it after the skill tab is filled, so the
        /// setting lasts for one opening only.
        /// </summary>
        public static bool m_bSkillLv1 = false;
        /// <summary>
        /// When true, the profile and graphic/voice tab buttons are disabled and the profile tab is
        /// left unfilled. Start clears it after the graphic/voice tab is built.
        /// </summary>
        public static bool m_bButtonOff = false;
        public static bool m_bGoToEnhancement = false;
        /// <summary>
        /// True when no scene named Home is loaded. Back then fades out and deletes this scene
        /// itself instead of leaving a home sub mode.
        /// </summary>
        public bool m_bNoHome = false;
        /// <summary>
        /// True for a non-heroine character whose playable flag is not "YES". Such a character gets
        /// only the profile tab, and the ownership lookups in Start are skipped for it.
        /// </summary>
        public bool m_bADV = false;
        /// <summary>
        /// True when no owned character matches the parameter's possession ID. It hides illust
        /// change, disables graphic/voice and blocks illustration dragging and skin bundle loading.
        /// </summary>
        public bool m_bNotPossession = false;
        /// <summary>
        /// True when no character with the parameter's ID is held. Combined with m_bNotPossession,
        /// it also disables the profile tab.
        /// </summary>
        public bool m_bNotGet = false;
        /// <summary>
        /// True when a FriendList scene is loaded. Profile and graphic/voice are then disabled and
        /// illustration dragging is blocked.
        /// </summary>
        public bool m_bFromFriend = false;
        /// <summary>
        /// The first four values are tabs held in m_Mode. ILLUST_MOVE and ILLUST_DRAG are only used
        /// in m_Mode2 for the illustration strip. HOME_ILLUST_0 and HOME_ILLUST_1 hold m_Mode while
        /// the home illustration scene opens and while it stays open.
        /// </summary>
        enum MODE
        {
            NONE,
            STATUS,
            SKILL,
            PROFILE,
            GRAPHIC_VOICE,
            ILLUST_MOVE,
            ILLUST_DRAG,
            HOME_ILLUST_0,
            HOME_ILLUST_1,
        }
        /// <summary>
        /// Holds the tab, back, illust, strengthen and closeness buttons, and later the panel and
        /// thumbnail buttons keyed by set ID. All three controllers are initialised on the same
        /// canvas in Start and updated every frame only in tab modes.
        /// </summary>
        private CButtonCtr m_BtnCtr = new CButtonCtr();
        /// <summary>
        /// Voice play buttons, keyed by voice ID. SetVoiceUI clears and rebuilds them.
        /// </summary>
        private CButtonCtr m_VoiceBtnCtr = new CButtonCtr();
        /// <summary>
        /// Battle look buttons, in the same order as m_lstBattleButton and m_lstSpineObj.
        /// </summary>
        private CButtonCtr m_BattleBtnCtr = new CButtonCtr();
        /// <summary>
        /// Tab currently requested. Button callbacks set it, and Update applies the change through
        /// ChangeUI.
        /// </summary>
        private MODE m_Mode;
        /// <summary>
        /// Tab last applied by ChangeUI. NONE forces the first ChangeUI call in Start.
        /// </summary>
        private MODE m_OldMode = MODE.NONE;
        /// <summary>
        /// Illustration strip state, run alongside m_Mode. NONE means idle, and ILLUST_DRAG and
        /// ILLUST_MOVE are handled in the second switch of Update.
        /// </summary>
        private MODE m_Mode2 = MODE.NONE;
        /// <summary>
        /// Tab to return to once the home illustration scene has closed.
        /// </summary>
        private MODE m_ModeBefore;
        /// <summary>
        /// These keys double as GameObject names looked up under the root UI and as the cases of
        /// _PushButton, so renaming a prefab object means changing its key too.
        /// </summary>
        const string m_strBackBtn = "Btn_Back_Horizontal";
        const string m_strMenuBtn = "Btn_Menu";
        const string m_strIllustBtn = "Btn_illustrationchange";
        const string m_strStrengthBtn = "Btn_Character_Strengthen";
        const string m_strStatusBtn = "Status";
        const string m_strSkillBtn = "Skill";
        const string m_strProfileBtn = "Profile";
        const string m_strGraphicVoiceBtn = "Graphic_Voice";
        const string m_strClosenessListBtn = "Btn_Closeness_List";
        // 効果音
        const int SE_MENU_TAP = 10000;
        const int SE_DECISION = 10001;
        const int SE_ECONOMY_CONFIRM = 10002;
        const int SE_MENU_CONFIRM = 10004;
        const int SE_VERTICALLY_MOVES = 10005;
        /// <summary>
        /// The three "Before" values are captured when the graphic/voice tab is built.
        /// _SetNetworkRequest sends a request only when at least one current value differs from its
        /// Before value.
        /// </summary>
        int m_BattleCharacterBefore = 0;
        int m_CharacterPanelBefore = 0;
        int m_CharacterThumbnailBefore = 0;
        /// <summary>
        /// Index into m_lstBtlChr and m_lstSpineObj of the chosen battle look, kept in step with
        /// m_Param.m_BattleCharacter.
        /// </summary>
        int m_BattleCharacter = 0;
        /// <summary>
        /// Index into m_lstBtlChr of the chosen panel image.
        /// </summary>
        int m_CharacterPanel = 0;
        /// <summary>
        /// Index into m_lstChrThumb of the chosen thumbnail. ChangeIllust uses it to position the
        /// illustration strip.
        /// </summary>
        int m_CharacterThumbnail = 0;
        /// <summary>
        /// These button lists follow the order of the entry lists they were built from, and the
        /// click handlers use the list index as the entry index.
        /// </summary>
        List<CButton> m_lstBattleButton = new List<CButton>();
        List<CButton> m_lstPanelBtn = new List<CButton>();
        List<CButton> m_lstThumbBtn = new List<CButton>();
        /// <summary>
        /// Stays null until the voice coroutine gets past its first connection check. While it is
        /// null, _SetNetworkRequest sends nothing, for example when the graphic/voice button is
        /// disabled or the network reports an error.
        /// </summary>
        string m_PossessionID = null;
        /// <summary>
        /// Filled by CGameWork.FillSettingIndex with one step index per slot. An index below
        /// m_Param.m_SkinBaseIndex names an evolution stage. A higher index names a skin at offset
        /// index minus m_SkinBaseIndex.
        /// </summary>
        int[] m_BtlCharaStep = new int[10];
        int[] m_CharaThumbStep = new int[10];
        GameObject m_RootUI;
        UnityEngine.Transform m_SafeArea = null;
        UnityEngine.Transform m_PagerUI;
        /// <summary>
        /// Current illustration page. It counts only selectable thumbnail entries, so pages skip
        /// locked stages.
        /// </summary>
        int m_PageCount = 0;
        /// <summary>
        /// Number of illustration pages counted by SetIllust. Two or more pages enable the pager,
        /// dragging and position adjustment.
        /// </summary>
        int m_PageMax = 0;
        GameObject m_NewUI = null;
        /// <summary>
        /// One-shot guard so that IllustPositionAdjust moves the strip only once.
        /// </summary>
        bool m_bIllustPositionAdjust = false;
        /// <summary>
        /// The fields from here to m_IllustWidth are assigned only when SetIllust finds at least
        /// two pages. m_IllustRT stays null otherwise, which is what ChangeIllust tests for.
        /// </summary>
        UnityEngine.Transform m_IllustContent;
        UnityEngine.RectTransform m_IllustRT;
        CScrollDrag m_IllustDrag;
        /// <summary>
        /// Strip x position at setup. Page p sits at x equal to this value minus p times
        /// m_IllustWidth.
        /// </summary>
        float m_IllustBasePos;
        /// <summary>
        /// Width of one page step: the first child's width plus the layout spacing.
        /// </summary>
        float m_IllustWidth;
        /// <summary>
        /// Eases the strip's x toward the page chosen when a drag is released.
        /// </summary>
        CPos1Move m_IllustMove = new CPos1Move();
        //ステータス
        List<Galvarex.Unit.CAllyUnit> m_lstAllyUnit = new List<Galvarex.Unit.CAllyUnit>();
        /// <summary>
        /// One Spine object per battle entry whose Spine loaded, so the list can be shorter than
        /// m_lstBtlChr.
        /// </summary>
        List<unityengine.GameObject> m_lstSpineObj = new List<unityengine.GameObject>();
        /// <summary>
        /// Frame countdown before the chosen Spine is made visible. -1 means idle, and
        /// SetGraphicVoiceUI sets it to 2.
        /// </summary>
        int m_SpineDispTime = -1;
        GameObject m_StatusUI;
        unityengine.UI.Image m_imgFaceIcon;
        //スキル
        GameObject m_SkillUI;
        //プロフィール
        GameObject m_ProfileUI;
        //グラフィック/ボイス
        GameObject m_GraphicVoiceUI;
        //親密度の報酬ダイアログ
        CCharacterDetailIntimacyReward m_IntimacyReward;
        /// <summary>
        /// Set by SetCharacterVoiceRelease on every exit path. Update and _BackKey do nothing until
        /// it is true.
        /// </summary>
        bool m_bStartCoroutineEnd = false;
        /// <summary>
        /// Battle look entries built in Start, used for Spines, battle buttons and panel buttons.
        /// </summary>
        List<CBattieCharacter> m_lstBtlChr = new List<CBattieCharacter>();
        /// <summary>
        /// Thumbnail entries built in Start, used for the illustration pages, the face icon and the
        /// thumbnail buttons.
        /// </summary>
        List<CBattieCharacter> m_lstChrThumb = new List<CBattieCharacter>();
        TMP_FontAsset m_FontAsset;
        /// <summary>
        /// Voice currently playing and the button that shows it. A handle of -1 means nothing is
        /// playing.
        /// </summary>
        CVoice m_Voice = new CVoice();
        /// <summary>
        /// Set at the end of Start. Together with m_bStartCoroutineEnd it gates Update.
        /// </summary>
        bool m_bStartEnd = false;
        /// <summary>
        /// Makes the one fade in after loading happen only once.
        /// </summary>
        bool m_bFadeIn = false;

        private void Awake()
        {
            // A second instance destroys only its own component and leaves m_Instance pointing at
            // the first.
            if( m_Instance != null )
            {
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        /// <summary>
        /// Must be called before the scene's Start, which reads m_Param right away.
        /// </summary>
        public static void SetCharacter( CCharacters.CParameter param , bool b_from_enhancement = false )
        {
            m_Param = param;
            m_bFromEnhancement = b_from_enhancement;
        }

        public static void SetPriority( int pri )
        {
            m_Priority = pri;
        }

        public static void SetSkillLv1( bool b_skill_lv_1 = false) 
        {
            m_bSkillLv1 = b_skill_lv_1;
        }

        public static void SetButtonOff( bool b_button_off = false ) 
        {
            m_bButtonOff = b_button_off;
        }        

        /// <summary>
        /// Fades to black over CSystem.GetFps()/2 frames, for example 30 frames when it returns 60.
        /// It then adds the CharacterDetail scene from a coroutine, so the scene loads behind the
        /// black screen.
        /// </summary>
        public static void SceneSettingFromBattle( System.Action onFadeEnd = null , cscene.DeleteCallBack onDeleteScene = null )
        {
            CFade.FadeOutFrame(Color.black,CSystem.GetFps()/2 );
            CSystem.CoroutineStart(SceneFade(true,onFadeEnd , onDeleteScene ));
        }

        /// <summary>
        /// Waits for the fade out to finish and runs onFadeEnd before the scene is added (i_Start
        /// true) or deleted (false). It then fades back in over the same number of frames.
        /// </summary>
        private static IEnumerator SceneFade( bool i_Start , System.Action onFadeEnd = null, cscene.DeleteCallBack onDeleteScene = null ) 
        {
            yield return new WaitWhile(()=>CFade.IsEnd() == false);
            onFadeEnd?.Invoke();
            if( i_Start) {
                cscene.AddTask("CharacterDetail",onDeleteScene,false);
            } else {
                cscene.Del("CharacterDetail");
            }
            CFade.FadeInFrame(Color.black,CSystem.GetFps()/2 );
        }

        protected override void OnDestroy()
        {
        }
        /// <summary>
        /// ネットワークへのリクエスト
        /// </summary>
        public static IEnumerator SetNetworkRequest()
        {
            // With no live instance, the null-conditional yields null, so the caller just waits
            // one frame.
            yield return m_Instance?._SetNetworkRequest();
        }

        /// <summary>
        /// Sends the battle look, panel and thumbnail choices in one request, but only after the
        /// voice coroutine has recorded m_PossessionID and only when a choice changed. For example,
        /// battle 0 recorded and battle 2 now sends all three current values.
        /// </summary>
        private IEnumerator _SetNetworkRequest()
        {
            if( m_PossessionID != null ) {
                if( m_BattleCharacter  != m_BattleCharacterBefore ||
                    m_CharacterPanel   != m_CharacterPanelBefore  ||
                    m_CharacterThumbnail != m_CharacterThumbnailBefore) {
                    // Waits for any request in flight before sending, then waits for this one. The
                    // caller therefore resumes only after the response has arrived.
                    yield return new WaitWhile(()=> CNetworkRequest.isStatusConnecting == true );
                    CNetworkRequest.ReqApiCharacterImage(m_PossessionID,m_BattleCharacter,m_CharacterPanel,m_CharacterThumbnail);
                    yield return new WaitWhile(()=> CNetworkRequest.isStatusConnecting == true );
                }
            }
        }

        /// <summary>
        /// Matches the callback shape that CHomeMode.DelSubMode takes in _BackKey, so the image
        /// choices are sent when the sub mode is left.
        /// </summary>
        private IEnumerator SetNetworkRequest( CHomeMode.CParamater i_Status )
        {
            yield return _SetNetworkRequest();
        }

        private void dbgMeasure( string str_unique = "")
        {
        }

        /// <summary>
        /// コルーチン開始
        /// </summary>
        private IEnumerator Start()
        {
            dbgMeasure("start.");
            // ADV characters skip the ownership lookups below, so m_bNotGet and m_bNotPossession
            // stay false for them.
            m_bADV = ( (m_Param != null ) && ( m_Param.m_Heroine == 0 ) && ( m_Param.m_Data.m_sPlayableFlag != "YES" ) );
            if( m_bADV == false ) {
                m_bNotGet = CCharacters.Get( m_Param.m_strID ) == null;
                m_bNotPossession = CCharacters.Get_ByPossID(m_Param.m_PossessionID) == null;
            }
            // Fills both step arrays by reference. The two loops below turn them into entry lists.
            CGameWork.FillSettingIndex( m_Param , ref m_BtlCharaStep , ref m_CharaThumbStep );
            // Heroines take their stage set IDs and skin IDs from the heroine data, everyone else
            // from the character data. Both loops index these arrays.
            string[] strAryCharaSetID = m_Param.m_Heroine == 0 ? m_Param.m_Data.m_sCharaSetID : m_Param.m_HeroineData.m_sHeroineSetID;
            string[] strAcySkinIds = m_Param.m_Heroine == 0 ? m_Param.m_Data.m_sSkin : m_Param.m_HeroineData.m_sSkin;
            // Example with m_SkinBaseIndex 3 and steps {0,1,2,3,4,0,...}. Slots 0 to 2 become base
            // stages, slot 3 becomes skin 0, slot 4 becomes skin 1, and slot 5 breaks the loop.
            // The list ends with five entries, and each m_Index is its slot.
            for( int i=0; i<m_BtlCharaStep.Length; i++ ) {
                CBattieCharacter cBattleChara = new CBattieCharacter();
                cBattleChara.m_Index = i;
                int nIndex = m_BtlCharaStep[i];
                if( nIndex < m_Param.m_SkinBaseIndex )
                {
                    // ベースの進化
                    if( nIndex == 0 && 0 < i ) {
                        break;
                    }
                    cBattleChara.m_bSkin = false;
                    cBattleChara.m_strSetID = strAryCharaSetID[nIndex];
                    // A base stage can be chosen only once the character has reached it. With
                    // m_Rebuild 1, stages 0 and 1 are selectable and stage 2 is not.
                    cBattleChara.m_bSelectable = ( nIndex <= m_Param.m_Rebuild );
                    cBattleChara.m_Rebuild = nIndex;
                }
                else
                {
                    if( nIndex != 0 )
                    {
                        // スキン
                        string strSkinId = strAcySkinIds[nIndex - m_Param.m_SkinBaseIndex];
                        // A skin is selectable only when the player holds an item with the skin's
                        // ID. Its set ID and name come from the item setting row.
                        MD.DItemSettingData Scheme = MD.DItemSetting.GetData(strSkinId);
                        cBattleChara.m_bSkin = true;
                        cBattleChara.m_strSetID = Scheme.m_sSkinSetID;
                        cBattleChara.m_bSelectable = CGameWork.m_PossessionItems.Find(pi => pi.m_Data.m_sID == strSkinId) != null;
                        cBattleChara.m_strSkinName = Scheme.m_sName;
                        // The skin image name comes from the character or heroine setting row of
                        // the skin's set ID. It stays null when that row is missing.
                        if( m_Param.m_Heroine == 0 )
                        {
                            MD.DCharacterSettingData cSettingData = MD.DCharacterSetting.GetData( cBattleChara.m_strSetID );
                            if( cSettingData != null ) {
                                cBattleChara.m_strSkinImage = cSettingData.m_sCharaImg;
                            }
                        }
                        else
                        {
                            MD.DHeroineSettingData cSettingData = MD.DHeroineSetting.GetData( cBattleChara.m_strSetID );
                            if( cSettingData != null ) {
                                cBattleChara.m_strSkinImage = cSettingData.m_sCharaImg;
                            }
                        }
                    }
                }
                m_lstBtlChr.Add( cBattleChara );
            }
            // Same construction as the battle list above, applied to the thumbnail steps.
            for( int i=0; i<m_CharaThumbStep.Length; i++ ) {
                CBattieCharacter cBattleChara = new CBattieCharacter();
                cBattleChara.m_Index = i;
                int nIndex = m_CharaThumbStep[i];
                if( nIndex < m_Param.m_SkinBaseIndex )
                {
                    // ベースの進化
                    if( nIndex == 0 && 0 < i ) {
                        break;
                    }
                    cBattleChara.m_bSkin = false;
                    cBattleChara.m_strSetID = strAryCharaSetID[nIndex];
                    cBattleChara.m_bSelectable = ( nIndex <= m_Param.m_Rebuild );
                    cBattleChara.m_Rebuild = nIndex;
                }
                else
                {
                    if( nIndex != 0 )
                    {
                        // スキン
                        string strSkinId = strAcySkinIds[nIndex - m_Param.m_SkinBaseIndex];
                        MD.DItemSettingData Scheme = MD.DItemSetting.GetData(strSkinId);
                        cBattleChara.m_bSkin = true;
                        cBattleChara.m_strSetID = Scheme.m_sSkinSetID;
                        cBattleChara.m_bSelectable = CGameWork.m_PossessionItems.Find(pi => pi.m_Data.m_sID == strSkinId) != null;
                        cBattleChara.m_strSkinName = Scheme.m_sName;
                        if( m_Param.m_Heroine == 0 )
                        {
                            MD.DCharacterSettingData cSettingData = MD.DCharacterSetting.GetData( cBattleChara.m_strSetID );
                            if( cSettingData != null ) {
                                cBattleChara.m_strSkinImage = cSettingData.m_sCharaImg;
                            }
                        }
                        else
                        {
                            MD.DHeroineSettingData cSettingData = MD.DHeroineSetting.GetData( cBattleChara.m_strSetID );
                            if( cSettingData != null ) {
                                cBattleChara.m_strSkinImage = cSettingData.m_sCharaImg;
                            }
                        }
                    }
                }
                m_lstChrThumb.Add( cBattleChara );
            }
            // イラスト情報を取得
            if( m_bNotPossession == false ) {
                foreach( CCharacters.CParameter.CSkinInfo sinfo in m_Param.GetSkinInfo() ) {
                    if( sinfo.m_bPossession ) {
                        CheckOpenAssetBundle(sinfo.m_Data.m_sSkinSetID + ".arc" );
                        CheckOpenAssetBundle(sinfo.m_Data.m_sSkinSetID + "_illust.arc" );                        
                    }
                }
            }
            // Looks this object's own scene up by name and scans its root objects for the info
            // canvas and the dialog canvas.
            Scene scene = this.gameObject.scene;
            Scene data = SceneManager.GetSceneByName(scene.name );
            GameObject[] aObjects = data.GetRootGameObjects();
            unityengine.GameObject canvas = null;
            unityengine.Transform canvas_dialog = null;
            for( int i = 0; i < aObjects.Length; i++ ) {
                if( aObjects[i].name == "Canvas_Chara_Info" ) {
                    canvas = aObjects[i];
                } else if( aObjects[i].name == "Canvas_Dialog" ) {
                    canvas_dialog = aObjects[i].transform;
                    // The dialog canvas always gets the same fixed priority. The info canvas gets
                    // the caller's m_Priority just below.
                    CCanvasOrder.SetPriority( canvas_dialog ,CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );
                }
            }        
            CCanvasOrder.SetPriority(canvas,m_Priority);
            m_Priority = 0;
            m_SafeArea = canvas.transform.Find("SafeArea");
            m_bIllustPositionAdjust = false;
            dbgMeasure("proccess a.");
            //------------------------------------------------
            // モデルロード
            //------------------------------------------------
            CFade.FadeOut(Color.black,0.0f);
            yield return null;
            // The whole detail UI is instantiated from one prefab under the info canvas's
            // SafeArea. Every later Find call resolves against this root.
            m_RootUI = cresource.LoadPrefab( "Object_Chara_Info.prefab" ,"Object_Chara_Info",m_SafeArea,sysdef.EAssetBundleType.UI_Chara_Info );
            dbgMeasure("prefab load end.");
            CFade.FadeOut(Color.black,0.0f);
            yield return null;
            UnityEngine.Transform dialog_safearea = canvas_dialog.Find("SafeArea");
            // The three dialog windows move from the prefab to the dialog canvas's SafeArea, so
            // they are drawn by that canvas at its priority.
            m_RootUI.transform.Find("Window_Dialog_Combination").SetParent(dialog_safearea);
            m_RootUI.transform.Find("Window_Skill_Combination_Info").SetParent(dialog_safearea);
            m_RootUI.transform.Find("Window_Dialog_Closeness_Reward").SetParent(dialog_safearea);
            // The reward dialog component is added and initialised here. Later it is only opened,
            // from the closeness button.
            m_IntimacyReward = dialog_safearea.Find("Window_Dialog_Closeness_Reward").gameObject.AddComponent<CCharacterDetailIntimacyReward>();
            m_IntimacyReward.Init( canvas.transform , m_Param );
            dbgMeasure("object move end.");
            CFade.FadeOut(Color.black,0.0f);
            yield return null;
            m_BtnCtr.Initialize(canvas.GetComponent<unityengine.RectTransform>());
            m_VoiceBtnCtr.Initialize(canvas.GetComponent<unityengine.RectTransform>());
            m_BattleBtnCtr.Initialize(canvas.GetComponent<unityengine.RectTransform>());
            // The back button and the Android back key both go to _BackKey.
            m_BtnCtr.AddButton(m_strBackBtn,m_RootUI.transform.Find(m_strBackBtn).gameObject,_PushButton).SetAndroidBackKey(()=>_BackKey());
            // The menu button is hidden and never registered, so its case in _PushButton is never
            // reached.
            m_RootUI.transform.Find(m_strMenuBtn).gameObject.SetActive(false);
            m_BtnCtr.AddButton(m_strIllustBtn ,m_RootUI.transform.Find("Btn_Menu_Category/Strengthen_IllustChange/" + m_strIllustBtn ).gameObject ,_PushButton );
            // Illustration change is offered only for owned characters.
            m_BtnCtr.GetButtonObj(m_strIllustBtn).SetActive(m_bNotPossession == false);
            // The strengthen button is registered but hidden straight away.
            m_BtnCtr.AddButton(m_strStrengthBtn ,m_RootUI.transform.Find("Btn_Menu_Category/Strengthen_IllustChange/" + m_strStrengthBtn ).gameObject ,_PushButton ).m_GameObj.SetActive(false);
            m_BtnCtr.AddButton(m_strStatusBtn,m_RootUI.transform.Find("Btn_Menu_Category/" + m_strStatusBtn).gameObject,_PushButton);
            m_BtnCtr.AddButton(m_strSkillBtn,m_RootUI.transform.Find("Btn_Menu_Category/" + m_strSkillBtn).gameObject,_PushButton);
            CButton cLayoutComponent = m_BtnCtr.AddButton(m_strProfileBtn,m_RootUI.transform.Find("Btn_Menu_Category/" + m_strProfileBtn).gameObject,_PushButton);
            cLayoutComponent.m_GameObj.transform.Find("Icon_New").gameObject.SetActive(false);
            m_BtnCtr.AddButton(m_strGraphicVoiceBtn,m_RootUI.transform.Find("Btn_Menu_Category/" + m_strGraphicVoiceBtn).gameObject,_PushButton);
            // Both checks look at which scenes are loaded now, so they reflect the screen that
            // opened this one.
            m_bFromFriend = UnityEngine.SceneManagement.SceneManager.GetSceneByName("FriendList").IsValid();
            m_bNoHome = (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Home").IsValid() == false);
            if( m_bFromFriend || m_bButtonOff || m_bNoHome ) {
                m_BtnCtr.Enable(m_strProfileBtn,false);
                m_BtnCtr.Enable(m_strGraphicVoiceBtn,false);             
            }
            // ADV characters keep only profile, which is the tab chosen for them at the end of
            // Start. Unowned characters lose graphic/voice, and also profile when not held at all.
            if( m_bADV ) {
                m_BtnCtr.Enable(m_strStatusBtn,false);
                m_BtnCtr.Enable(m_strSkillBtn,false);
                m_BtnCtr.Enable(m_strGraphicVoiceBtn,false);             
            } else if( m_bNotPossession ) {
                m_BtnCtr.Enable(m_strGraphicVoiceBtn,false);             
                if( m_bNotGet ) {
                    m_BtnCtr.Enable(m_strProfileBtn,false);
                }
            }
            dbgMeasure("button setting end.");
            // The voice coroutine runs on CSystem. It reads whether the graphic/voice button's
            // trigger is enabled, so it must start after the Enable calls above.
            m_bStartCoroutineEnd = false;
            CSystem.CoroutineStart(SetCharacterVoiceRelease());
            if( m_bADV == false ) {
                // Rank 2 or lower picks filter bg01, rank 3 picks bg02 and anything higher picks
                // bg03. The atlas lookup drops the ".png" added here.
                int nRarityRank = m_Param.m_RarityData.GetRank();
                string sBgFilter = nRarityRank <= 2 ? "com_ui_filter_bg01" : nRarityRank == 3 ? "com_ui_filter_bg02" : "com_ui_filter_bg03";
                sBgFilter += ".png";
                m_RootUI.transform.Find("BG_Filter").gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,System.IO.Path.GetFileNameWithoutExtension(sBgFilter));
                string sRearyEffects = "";
                // Effect choice by rank: 2 or lower gives rarity02, 3 gives rarity03, 4 gives
                // rarity04 and anything else rarity05. For example, rank 4 shows bg03 with
                // rarity04.
                if( nRarityRank <= 2 ) {
                    sRearyEffects = "vfx_bg_rarity02";
                } else if( nRarityRank == 3 ) {
                    sRearyEffects = "vfx_bg_rarity03";
                } else if( nRarityRank == 4 ) {
                    sRearyEffects = "vfx_bg_rarity04";
                } else {
                    sRearyEffects = "vfx_bg_rarity05";
                }                
                // The chosen effect is switched on both behind and in front of the illustration
                // strip.
                m_RootUI.transform.Find("Character_Image_Step/Scroll View/Viewport/rarity_effects/" + sRearyEffects).gameObject.SetActive(true);
                m_RootUI.transform.Find("Character_Image_Step/Scroll View/Viewport/rarity_effects_front/" + sRearyEffects).gameObject.SetActive(true);
            }
            // SetIllust needs the thumbnail steps filled above. It sets m_PageMax, which the pager
            // block below depends on.
            SetIllust();
            SetBasicInfomation();
            dbgMeasure("status ui.");
            //ステータス
            m_StatusUI = m_RootUI.transform.Find("ScrollView_Status").gameObject;
            m_StatusUI.SetActive(true);
            if( m_bADV == false ) {
                SetStatusUI();         
            }
            m_StatusUI.SetActive(false);
            dbgMeasure("skill ui.");
            m_SkillUI = m_RootUI.transform.Find("ScrollView_Skill").gameObject;
            m_SkillUI.SetActive(true);
            if( m_bADV == false ) {
                SetSkillUI();         
                CFade.FadeOut(Color.black,0.0f);
                yield return null;
            }
            m_SkillUI.SetActive(false);
            // The level 1 view applies to this opening only.
            m_bSkillLv1 = false;
            //プロフィール
            dbgMeasure("profile ui.");
            m_ProfileUI = m_RootUI.transform.Find("ScrollView_Profile").gameObject;
            m_ProfileUI.SetActive(true);
            if( m_bButtonOff == false ) {
                SetProfileUI();         
            }
            m_ProfileUI.SetActive(false);
            CFade.FadeOut(Color.black,0.0f);
            yield return null;
            dbgMeasure("graphic/voice ui.");
            //グラフィック/ボイス
            m_GraphicVoiceUI = m_RootUI.transform.Find("ScrollView_Graphic_Voice").gameObject;
            m_GraphicVoiceUI.SetActive(true);       
            // The graphic/voice tab is skipped only when the character is ADV, unowned and has
            // buttons off all at once. Any one of the three being false fills it.
            if( m_bADV == false || m_bNotPossession == false || m_bButtonOff == false ) {
                SetGraphicVoiceUI();             
            }
            m_GraphicVoiceUI.SetActive(false);
            m_bButtonOff = false;
            // The pager is shown for owned characters with two or more pages. All dots are hidden
            // first, then the first m_PageMax are shown, cloning the first dot when there are too
            // few. For example, 2 existing dots and 4 pages gives 2 clones.
            if( m_bNotPossession == false && m_PageMax >= 2 ) {
                m_PagerUI = m_RootUI.transform.Find("Pager/Base/Content");
                foreach( UnityEngine.Transform trs in m_PagerUI ) {
                    trs.gameObject.SetActive(false);
                }
                int count = m_PagerUI.childCount;
                for( int i=0; i<m_PageMax; i++ ) {
                    GameObject go = i < count ? m_PagerUI.GetChild(i).gameObject : UnityEngine.Object.Instantiate(m_PagerUI.GetChild(0).gameObject, m_PagerUI);
                    go.SetActive(true);
                }
                // Positions the strip at the saved thumbnail and updates the pager dots and face
                // icon to match.
                ChangeIllust();
            } else {
                m_RootUI.transform.Find("Pager").gameObject.SetActive(false);
            }
            // ADV characters open on profile, everyone else on status.
            if( m_bADV ) {    
                m_Mode = MODE.PROFILE;
            } else {
                m_Mode = MODE.STATUS;
            }
            // Setting m_OldMode to NONE forces ChangeUI to apply the starting tab. Copying m_Mode
            // afterwards stops Update from applying it again.
            m_OldMode = MODE.NONE;
            ChangeUI();
            m_OldMode = m_Mode;
            m_bStartEnd = true;
            CFade.FadeOut(Color.black,0.0f);
            yield return null;
            dbgMeasure("start end.");
        }
        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // Nothing runs until both Start and the voice coroutine have finished. This also keeps
            // buttons from reacting during loading.
            if( m_bStartEnd == false || m_bStartCoroutineEnd == false ) {
                return;
            }
            if( m_bFadeIn == false ) {
                m_bFadeIn = true;
                CFade.FadeIn(Color.black,0.5f);
            }
            // SetGraphicVoiceUI makes every Spine transparent and sets the counter to 2. The
            // counter ticks only while the graphic/voice tab is shown, so the chosen Spine turns
            // opaque on the second frame spent in that tab.
            if( m_Mode == MODE.GRAPHIC_VOICE ) {
                if( 0 < m_SpineDispTime && 0 < m_lstSpineObj.Count ) {
                    m_SpineDispTime--;
                    if( m_SpineDispTime == 0 ) {
                        m_lstSpineObj[m_BattleCharacter].GetComponent<Spine.Unity.SkeletonGraphic>().color = unityengine.Color.white;
                    }
                }
            }
            // When the tracked voice stops, its button is switched off and the tracking is
            // cleared, leaving the handle free for the next tap.
            if( m_Voice.m_Handle != -1 ) {
                if(CGameVoice.IsPlaying(m_Voice.m_Handle) == false)  {
                    m_Voice.m_Button.SetSwitch(false);
                    m_Voice.m_Handle = -1;
                    m_Voice.m_Button = null;
                }
            }
            AspectCheck();
            // Called every frame, but it moves the strip only once.
            IllustPositionAdjust();
            switch(m_Mode)
            {
            case MODE.STATUS:
            case MODE.SKILL:
            case MODE.PROFILE:
            case MODE.GRAPHIC_VOICE:
                // A touch on the strip switches to drag handling and skips the button updates for
                // that frame. The test needs two or more pages because m_IllustDrag exists only
                // then, and friends and unowned characters cannot drag.
                if( m_PageMax >= 2 && m_Mode2 == MODE.NONE ) {
                    if( m_IllustDrag.IsBegin() || m_IllustDrag.IsOn() ) {
                        if( m_bFromFriend == false && m_bNotPossession == false ) {
                            m_Mode2 = MODE.ILLUST_DRAG;
                            return;
                        }
                    }
                }
                // Button callbacks change m_Mode during these updates, and ChangeUI applies the
                // change in the same frame.
                m_BtnCtr.Update();
                m_VoiceBtnCtr.Update();
                m_BattleBtnCtr.Update();
                if( m_Mode != m_OldMode ) {
                    ChangeUI();
                    m_OldMode = m_Mode;
                }
                break;
            // After the illust button is pressed, the screen waits here for HomeIllustTask to load
            // and then for it to close, before returning to the saved tab. No buttons update
            // meanwhile.
            case MODE.HOME_ILLUST_0:
                if( SceneManager.GetSceneByName("HomeIllustTask").IsValid() ) {
                    m_Mode = MODE.HOME_ILLUST_1;
                }
                break;
            case MODE.HOME_ILLUST_1:
                if( SceneManager.GetSceneByName("HomeIllustTask").IsValid() == false ) {
                    // m_OldMode is not touched during this detour. Returning to the same tab
                    // therefore triggers no ChangeUI call.
                    m_Mode = m_ModeBefore;
                }
                break;
            }
            switch( m_Mode2 ) {
            case MODE.ILLUST_MOVE:
                // Eases the strip and applies the new x. The state returns to NONE once the move
                // ends, but the page check below still runs in that last frame.
                m_IllustMove.Update();
                IllustPosUpdate();
                if( m_IllustMove.IsMove() == false ) {
                    m_Mode2 = MODE.NONE;
                }
                if( m_PageMax < 2 ) {
                    break;
                }
                int drag_page = m_PageCount;
                // Derives the page from the strip's x. With width 620 and x -1300, (1300 + 0.5) /
                // 620 truncates to 2. The page changes only when the result differs and is below
                // m_PageMax.
                drag_page = (int)(( Mathf.Abs(m_IllustRT.anchoredPosition3D.x) + 0.5f ) / m_IllustWidth );
                if( drag_page == m_PageCount || drag_page >= m_PageMax ) {
                    break;
                }
                m_PageCount = drag_page;
                NowPagerUpdate();
                SetFaceIcon();
                break;
            case MODE.ILLUST_DRAG:
                // While the pointer is held, the strip follows the pointer's x delta. StatusNone
                // then consumes that delta so it is not applied twice.
                if( m_IllustDrag.IsOn() ) {
                    Vector3 pos = m_IllustRT.anchoredPosition3D;
                    pos.x -= ( m_IllustDrag.m_OldPos.x - m_IllustDrag.m_NowPos.x );
                    m_IllustRT.anchoredPosition3D = new Vector3( pos.x , pos.y , pos.z );
                    m_IllustDrag.StatusNone();
                } else if( m_IllustDrag.IsEnd() ) {
                    // On release, a swipe of at least one eighth of a page width moves one page,
                    // within 0 to m_PageMax-1. With width 620 the threshold is 77.5, so a 100 unit
                    // swipe to the right goes from page 2 to page 1.
                    int page = m_PageCount;
                    if( m_IllustDrag.m_BeginPos.x < m_IllustDrag.m_EndPos.x ) {
                        if( 0 < page && ( m_IllustWidth/8) <= ( m_IllustDrag.m_EndPos.x - m_IllustDrag.m_BeginPos.x )) {
                            page--;
                        }
                    }
                    if( m_IllustDrag.m_BeginPos.x > m_IllustDrag.m_EndPos.x ) {
                        if( page < m_PageMax-1 && ( m_IllustWidth/8) <= ( m_IllustDrag.m_BeginPos.x - m_IllustDrag.m_EndPos.x )) {
                            page++;
                        }
                    }
                    if( page != m_PageCount ) {
                        CSound.PlaySE(SE_VERTICALLY_MOVES);
                    }
                    // Target x of the chosen page: page 1, width 620 and base 0 give -620. The
                    // strip then eases there over 0.5 with deceleration.
                    float endPos = ((page * m_IllustWidth) * -1.0f) + m_IllustBasePos;
                    m_IllustMove.Init(m_IllustRT.anchoredPosition3D.x);
                    m_IllustMove.MoveTime(endPos,0.5f,CCounter.EType.Decele);
                    m_Mode2 = MODE.ILLUST_MOVE;
                }
                break;
            }
        }
        /// <summary>
        /// バックキー
        /// </summary>
        private void _BackKey()
        {
            // Back is ignored until the voice coroutine has finished.
            if( m_bStartCoroutineEnd == false ) {
                return;
            }
            m_bFromEnhancement = false;
            CSound.PlaySE(SE_DECISION);
            // Without Home, the screen fades and deletes its own scene and SetNetworkRequest is
            // not called. Otherwise leaving the home sub mode runs SetNetworkRequest, so changed
            // image choices are sent.
            if( m_bNoHome == true ) {
                CFade.FadeOutFrame(Color.black,CSystem.GetFps()/2 );
                CSystem.CoroutineStart(SceneFade(false));
            } else {
                CHomeMode.DelSubMode(this.SetNetworkRequest);
            }
        }

        /// <summary>
        /// ボタンを押した時のコールバック
        /// </summary>
        /// <param name="i_Btn">押されたボタン</param>
        private void _PushButton( CButton i_Btn )
        {
            // Tab buttons only set m_Mode; Update applies the change with ChangeUI.
            switch( i_Btn.m_Key ) {
            case m_strBackBtn:
                _BackKey();
                break;
            case m_strMenuBtn:
                break;
            case m_strIllustBtn:
                // Repeated taps during the home illustration detour are ignored. The current tab
                // is saved so the detour can return to it.
                if( m_Mode != MODE.HOME_ILLUST_0 && m_Mode != MODE.HOME_ILLUST_1 ) {
                    m_ModeBefore = m_Mode;
                    m_Mode = MODE.HOME_ILLUST_0;
                    CSound.PlaySE(SE_MENU_TAP);
                    CHomeIllust.SceneSettingChara( m_Param );
                }
                break;
            case m_strStatusBtn:
                CSound.PlaySE(SE_MENU_TAP);
                m_Mode = MODE.STATUS;
                break;
            case m_strSkillBtn:
                CSound.PlaySE(SE_MENU_TAP);
                m_Mode = MODE.SKILL;
                break;
            case m_strProfileBtn:
                CSound.PlaySE(SE_MENU_TAP);
                m_Mode = MODE.PROFILE;
                break;
            case m_strGraphicVoiceBtn:
                CSound.PlaySE(SE_MENU_TAP);
                m_Mode = MODE.GRAPHIC_VOICE;
                break;
            // This button is registered in SetStatusUI0, so it only exists once the status tab has
            // been built.
            case m_strClosenessListBtn:
                CSound.PlaySE(SE_MENU_CONFIRM);
                m_IntimacyReward.Open();
                break;
            }
        }

        /// <summary>
        /// ボタンを押した時のコールバック
        /// </summary>
        /// <param name="i_Btn">押されたボタン</param>
        private void _PushVoiceButton( CButton i_Btn )
        {
            // A voice that is still playing is stopped and its button switched off before the new
            // voice starts, so only one voice plays at a time.
            if( m_Voice.m_Handle != -1 ) 
            {
                if( CGameVoice.IsPlaying(m_Voice.m_Handle) ) {
                    CGameVoice.Stop(m_Voice.m_Handle);
                    m_Voice.m_Button.SetSwitch(false);
                }
            }
            // The voice ID is also the button key. Voices with the common flag play through the
            // character parameter, the rest directly from the character's voice pack list.
            if( MD.DCharacterVoice.GetData(i_Btn.m_Key).m_bCommonFlag )
            {
                m_Voice.m_Handle = CGameVoice.PlayVoiceID(m_Param,i_Btn.m_Key,true);
            }
            else
            {
                m_Voice.m_Handle = CGameVoice.PlayVoiceID_Direct(m_Param.m_lstVoicePackID,i_Btn.m_Key);
            }
            // A handle of -1 means nothing started. The tapped button then stays in its normal
            // state.
            if( m_Voice.m_Handle != -1 ) {
                i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
                i_Btn.SetSwitch(true);
                m_Voice.m_Button = i_Btn;                
            }
        }

        private bool m_bPushBattleButton = false;

        /// <summary>
        /// ボタンを押した時のコールバック
        /// </summary>
        /// <param name="i_Btn">押されたボタン</param>
        private void _PushBattleButton( CButton i_Btn )
        {
            // Taps are dropped while a network request is running, and the flag guards against
            // re-entry while the loop runs.
            if( m_bPushBattleButton ) {
                return;
            }
            if( CNetworkRequest.isStatusConnecting ) {
                return;
            }
            m_bPushBattleButton = true;
            unityengine.Color color = new unityengine.Color(1.0f,1.0f,1.0f,0.0f);
            // Buttons and Spines are walked with one index, which relies on SetGraphicVoiceUI
            // creating one button per Spine. The chosen Spine turns opaque and all others
            // transparent.
            for( int i = 0; i < m_lstBattleButton.Count; i++ ) {
                CButton btn = m_lstBattleButton[i];
                GameObject go = m_lstSpineObj[i];
                if( btn.m_Key == i_Btn.m_Key ) {
                    btn.SetAnimeForm(CButton.EAnimeForm.Switch);
                    btn.SetSwitch(true);
                    if( m_BattleCharacter != i ) {
                        go.GetComponent<Spine.Unity.SkeletonGraphic>().color = unityengine.Color.white;
                        // Find returns the first entry whose set ID equals the button key. Its
                        // m_Index becomes the battle choice in both the field and m_Param.
                        CBattieCharacter bchrt = m_lstBtlChr.Find(a=>a.m_strSetID == i_Btn.m_Key );
                        m_Param.m_BattleCharacter = m_BattleCharacter = bchrt.m_Index;
                        CSound.PlaySE(SE_ECONOMY_CONFIRM);
                    }
                } else {
                    btn.SetSwitch(false);
                    go.GetComponent<Spine.Unity.SkeletonGraphic>().color = color;
                }
            }
            m_bPushBattleButton = false;
        }

        private bool m_bPushPanelButton = false;

        /// <summary>
        /// ボタンを押した時のコールバック
        /// </summary>
        /// <param name="i_Btn">押されたボタン</param>
        private void _PushPanelButton( CButton i_Btn )
        {
            // Panels are built from the battle list, so the chosen index is also looked up in
            // m_lstBtlChr.
            if( m_bPushPanelButton ) {
                return;
            }
            if( CNetworkRequest.isStatusConnecting ) {
                return;
            }
            m_bPushPanelButton = true;

            i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
            i_Btn.SetSwitch(true);
            for( int i = 0; i < m_lstPanelBtn.Count; i++ ) {
                CButton btn = m_lstPanelBtn[i];
                if( i_Btn.m_Key == btn.m_Key ) {
                    if( m_CharacterPanel != i ) {
                        CBattieCharacter panel = m_lstBtlChr.Find(a=>a.m_strSetID == i_Btn.m_Key );
                        m_Param.m_CharacterPanel = m_CharacterPanel = panel.m_Index;
                        CSound.PlaySE(SE_ECONOMY_CONFIRM);
                    }
                } else {
                    btn.SetSwitch(false);
                }
            }
            m_bPushPanelButton = false;
        }

        private bool m_bPushThumbnailButton = false;

        /// <summary>
        /// ボタンを押した時のコールバック
        /// </summary>
        /// <param name="i_Btn">押されたボタン</param>
        private void _PushThumbnailButton( CButton i_Btn )
        {
            // Unlike the panel handler, this one compares against m_Param.m_CharacterThumbnail.
            // After a change it moves the illustration strip to the new thumbnail.
            if( m_bPushThumbnailButton ) {
                return;
            }
            if( CNetworkRequest.isStatusConnecting ) {
                return;
            }
            m_bPushThumbnailButton = true;
            i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
            i_Btn.SetSwitch(true);
            for( int i = 0; i < m_lstThumbBtn.Count; i++ ) {
                CButton btn = m_lstThumbBtn[i];
                if( i_Btn.m_Key == btn.m_Key ) {
                    if( m_Param.m_CharacterThumbnail != i ) {
                        CBattieCharacter thumb = m_lstChrThumb.Find(a=>a.m_strSetID == i_Btn.m_Key );
                        m_Param.m_CharacterThumbnail = m_CharacterThumbnail = thumb.m_Index;
                        ChangeIllust();
                        CSound.PlaySE(SE_ECONOMY_CONFIRM);
                    }
                } else {
                    btn.SetSwitch(false);
                }
            }
            m_bPushThumbnailButton = false;
        }
        //UI変更
        private void ChangeUI()
        {
            // Exactly one panel shows, or none for modes outside the four tabs. Each tab button
            // mirrors its panel's state.
            m_StatusUI.SetActive(m_Mode == MODE.STATUS );
            m_SkillUI.SetActive(m_Mode == MODE.SKILL );
            m_ProfileUI.SetActive(m_Mode == MODE.PROFILE );
            m_GraphicVoiceUI.SetActive(m_Mode == MODE.GRAPHIC_VOICE );
            if( m_StatusUI.activeSelf ) {
                ButtonActive(m_strStatusBtn);            
            } else {
                ButtonNormal(m_strStatusBtn);
            }
            if( m_SkillUI.activeSelf ) {
                ButtonActive(m_strSkillBtn);            
            } else {
                ButtonNormal(m_strSkillBtn);
            }
            if( m_ProfileUI.activeSelf ) {
                ButtonActive(m_strProfileBtn);            
            } else {
                ButtonNormal(m_strProfileBtn);
            }
            if( m_GraphicVoiceUI.activeSelf ) {
                ButtonActive(m_strGraphicVoiceBtn);            
            } else {
                ButtonNormal(m_strGraphicVoiceBtn);
            }
        }

        /// <summary>
        /// The active tab button switches on in the SwitchOneWay form. ButtonNormal only switches
        /// off and leaves whatever form was set last.
        /// </summary>
        void ButtonActive( string str_key )
        {
            CButton btn = m_BtnCtr.GetButton(str_key);
            btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            btn.SetSwitch(true);
        }

        void ButtonNormal( string str_key )
        {
            CButton btn = m_BtnCtr.GetButton(str_key);
            btn.SetSwitch(false);
        }
        /// <summary>
        /// 現在のページャー
        /// </summary>
        private void NowPagerUpdate()
        {
            // Every dot shows its off image, and only the current page also shows its on image.
            // The loop stops at the child count if there are fewer dots than pages.
            for( int i=0; i<m_PageMax; i++ ) {
                if( i >= m_PagerUI.childCount ) {
                    break;
                }
                m_PagerUI.GetChild(i).Find("Pager_Off").gameObject.SetActive(true);
                m_PagerUI.GetChild(i).Find("Pager_On").gameObject.SetActive(i==m_PageCount);
            }
        }
        /// <summary>
        /// サムネイルの変更
        /// </summary>
        private void ChangeIllust()
        {
            // Null means fewer than two pages were found, so there is no strip to move.
            if( m_IllustRT == null ) {
                return;
            }
            Vector3 pos = m_IllustRT.anchoredPosition3D;
            // The strip's x becomes the base minus width times the thumbnail index. Thumbnail 2,
            // width 620 and base 0 give -1240.
            float y = m_IllustWidth * (m_CharacterThumbnail) - m_IllustBasePos;
            m_IllustRT.anchoredPosition3D = new Vector3(-y , pos.y , pos.z);
            // The page is the number of selectable entries before the thumbnail. Entries [open,
            // locked, open] with thumbnail 2 give page 1, so pages count only selectable entries.
            m_PageCount = 0;
            for( int i=0; i<m_CharacterThumbnail; i++ )
            {
                if( m_lstChrThumb[i].m_bSelectable == false ) {
                    continue;
                }
                m_PageCount++;
            }
            NowPagerUpdate();
            SetFaceIcon();
        }

        private void IllustPosUpdate()
        {
            Vector3 pos = m_IllustRT.anchoredPosition3D;
            pos.x = m_IllustMove.GetPos();
            m_IllustRT.anchoredPosition3D = new Vector3( pos.x , pos.y , pos.z );
        }
        
        /// <summary>
        /// イラストの切り替え
        /// </summary>
        private void SetIllust()
        {
            if( m_Param == null ) {
                return;
            }
            var scrollRect = m_RootUI.transform.Find("Character_Image_Step/Scroll View").gameObject.GetComponent<unityengine.UI.ScrollRect>();
            // Zero sensitivity turns off wheel scrolling, so the strip moves only by the drag
            // paging in Update.
            scrollRect.scrollSensitivity = 0;
            UnityEngine.Transform content = m_RootUI.transform.Find("Character_Image_Step/Scroll View/Viewport/Content");
            m_PageMax = 0;
            int nIllustMax = 0;
            // Counts non-zero steps from the second slot on, with a minimum of one. Steps
            // {0,1,2,0,...} give 2 regular page slots.
            for( int i = 1; i < m_CharaThumbStep.Length; i++ ) {
                var nThumb = m_CharaThumbStep[i];
                if( nThumb != 0 ) {
                    nIllustMax++;
                }
            }
            if( nIllustMax == 0 ) {
                nIllustMax++;
            }
            // The last child is left out of reuse, because Character_StepFinal is moved to the end
            // just below. Missing slots are cloned from the first child, and all are renamed and
            // hidden first.
            int count = content.childCount-1;
            for( int i=0; i<nIllustMax; i++ ) {
                Transform tr = i < count ? content.GetChild(i) : UnityEngine.Object.Instantiate(content.GetChild(0),content);
                tr.name = string.Format("Character_Step{0}",i);
                tr.gameObject.SetActive(false);
            }    
            content.Find("Character_StepFinal").SetSiblingIndex(content.childCount-1);
            // Each child shows only if it is a regular slot whose stage has been reached. It reads
            // m_CharaThumbStep[i] for every child, so the content must hold at most ten children
            // here.
            for( int i=0; i<content.childCount; i++ ) {
                var nThumb = m_CharaThumbStep[i];               
                Transform tr = content.GetChild(i);
                var tmpBool = false;
                if(( i < nIllustMax )&&( nThumb <= m_Param.m_Rebuild ))
                    tmpBool = true;
                tr.gameObject.SetActive(tmpBool);
                if( tr.gameObject.activeSelf )
                {
                    // The stage's image bundle is opened before its bustup sprite is loaded into
                    // the slot. Every shown slot adds one page.
                    if( m_Param.m_Heroine != 0 ) {
                        OpenHeroineImageAssetBundle(m_Param.m_HeroineData,nThumb);
                    } else {
                        OpenCharacterImageAssetBundle(m_Param.m_Data,nThumb);
                    }
                    string fileName = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bustup, m_Param.m_strID, nThumb, 1);
                    tr.GetChild(0).gameObject.GetComponent<Image>().sprite = cresource.LoadSpriteCreate( fileName ,sysdef.EAssetBundleType.Character_Icon ,0.5f,0.5f,1.0f );
                    m_PageMax++;
                }
            }   
            // Only a fully rebuilt character gets the final page, which shows the scene
            // illustration of its current stage.
            if( m_Param.m_Rebuild == m_Param.m_RebuildMax ) {
                if( m_Param.m_Heroine != 0 ) {
                    OpenHeroineImageAssetBundle(m_Param.m_HeroineData,m_Param.m_Rebuild);
                } else {
                    OpenCharacterImageAssetBundle(m_Param.m_Data,m_Param.m_Rebuild);
                }
                content.Find("Character_StepFinal").gameObject.SetActive(true);
                string fileName = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.SceneIllust, m_Param.m_strID, m_Param.m_Rebuild, 1);
                content.Find("Character_StepFinal").GetChild(0).gameObject.GetComponent<Image>().sprite = cresource.LoadSpriteCreate( fileName ,sysdef.EAssetBundleType.Character_Icon ,0.5f,0.5f,1.0f );
                m_PageMax++;
            }
            // Every owned skin with a setting row gets a cloned page after the final page, showing
            // that skin's bustup01 image. Skins without a row add no page.
            if( m_bNotPossession == false ) {
                foreach( CCharacters.CParameter.CSkinInfo sinfo in m_Param.GetSkinInfo() ) {
                    string image = null;
                    if( m_Param.m_Heroine == 0 ) {
                        MD.DCharacterSettingData setData = MD.DCharacterSetting.GetData( sinfo.m_Data.m_sSkinSetID );
                        if( setData != null ) {
                            image = setData.m_sCharaImg;
                        }
                    } else {
                        MD.DHeroineSettingData setData = MD.DHeroineSetting.GetData( sinfo.m_Data.m_sSkinSetID );
                        if( setData != null ) {
                            image = setData.m_sCharaImg;
                        }
                    }
                    if( image != null ) {
                        string fileName = image + "/" + image + "_bustup01.png";
                        UnityEngine.Transform go = UnityEngine.Object.Instantiate(content.GetChild(0),content);
                        go.name = "Character_Step_" + sinfo.m_Data.m_sSkinSetID;
                        go.gameObject.SetActive(true);
                        go.GetChild(0).gameObject.GetComponent<Image>().sprite = cresource.LoadSpriteCreate( fileName ,sysdef.EAssetBundleType.Character_Icon ,0.5f,0.5f,1.0f );
                        m_PageMax++;
                    }
                }                
            }
            // Drag support is set up only for two or more pages. For example, a 600 wide child
            // with 20 spacing gives a 620 page step.
            if( m_PageMax >= 2 ) {
                m_IllustContent = content;
                m_IllustRT = m_IllustContent.gameObject.GetComponent<unityengine.RectTransform>();
                m_IllustDrag = m_IllustContent.gameObject.AddComponent<CScrollDrag>();
                m_IllustBasePos = m_IllustRT.anchoredPosition3D.x;
                m_IllustWidth = m_IllustContent.GetChild(0).gameObject.GetComponent<unityengine.RectTransform>().sizeDelta.x;
                unityengine.UI.HorizontalLayoutGroup group = m_IllustContent.gameObject.GetComponent<unityengine.UI.HorizontalLayoutGroup>();
                m_IllustWidth += group.spacing;
            }
        }
        /// <summary>
        /// アスペクト比チェック
        /// </summary>
        private void AspectCheck()
        {
        }
        /// <summary>
        /// フルスクリーン時の補正を行う
        /// </summary>
        private void IllustPositionAdjust()
        {
            // Runs once, when two or more pages exist. The anchor is the BG_Filter x plus 16, and
            // the strip is pulled right to it only when the anchor is negative and the strip lies
            // further left. BG x -100 gives -84, so a strip at -120 moves to -84.
            if( m_bIllustPositionAdjust == false && m_PageMax >= 2 ) {
                m_bIllustPositionAdjust = true;
                float basePos = m_RootUI.transform.Find("BG_Filter").gameObject.GetComponent<RectTransform>().anchoredPosition3D.x + 16;
                RectTransform rt = m_RootUI.transform.Find("Character_Image_Step").gameObject.GetComponent<RectTransform>();
                Vector3 pos = rt.anchoredPosition3D;
                if( basePos < 0 && pos.x < basePos ) {
                    rt.anchoredPosition3D = new Vector3(basePos , pos.y , pos.z );
                }
            }
        }
        /// <summary>
        /// 基本情報
        /// </summary>
        private void SetBasicInfomation()
        {
            // Slots are found by child index under Chara_Basic_Information, so the prefab's child
            // order matters here.
            if( m_Param == null ) {
                return;
            }
            Transform chara_base_information = m_RootUI.transform.Find("Chara_Basic_Information");
            //タイプ
            {
                //クラス
                Sprite sprite = cresource.LoadSpriteCreate("Class/" + CIconUtility.GetTypeIcon(m_Param) + ".png", sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                var go = chara_base_information.GetChild(1).gameObject;
                // The class icon hides when its sprite fails to load.
                go.SetActive(sprite != null);
                if( go.activeSelf ) {
                    go.GetComponent<Image>().sprite = sprite;
                }
                //クラス名
                go = chara_base_information.GetChild(2).GetChild(0).gameObject;
                // The type name shows only when the type ID is non-empty, upper-cased.
                go.SetActive(m_Param.m_strTypeID.Length != 0);
                if( go.activeSelf ) {
                    var cd = MD.DCharacterType.GetData(m_Param.m_strTypeID);
                    go.GetComponent<TextMeshProUGUI>().text = cd.m_sTypeSpell.ToUpper();
                }
            }
            //レアリティ
            {
                //レアリティ名
                GameObject go = chara_base_information.GetChild(2).GetChild(1).gameObject;
                go.SetActive(m_Param.m_strRarityID.Length != 0);
                if( go.activeSelf ) {
                    // The star sprite name depends on the rarity ID and on whether m_ExLv is above
                    // zero. The slot hides when that sprite is missing.
                    Sprite sprite = cresource.LoadSpriteCreate( "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(m_Param.m_strRarityID,(m_Param.m_ExLv > 0)) + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                    go.SetActive(sprite != null);
                    if( go.activeSelf ) {
                        go.GetComponent<Image>().sprite = sprite;
                    }
                }
            }
            //キャラクター名
            {
                // Heroines take their name from the heroine setting row, others from the character
                // setting row.
                string charaName = m_Param.m_Heroine != 0 ? m_Param.m_HeroineSettingData.m_sName : m_Param.m_SettingData.m_sName;
                var tm = chara_base_information.GetChild(4).gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = charaName;
            }            
        }
        
        /// <summary>
        /// ステータス表示
        /// </summary>
        private void SetStatusUI()
        {           
            // SetStatusUI0 must run first, because it assigns m_imgFaceIcon, which SetFaceIcon
            // relies on.
            if( m_Param == null ) {
                return;
            }
            SetStatusUI0();
            SetStatusUI1();
            SetStatusUI2();
        }

        private void SetFaceIcon()
        {
            // Picks the m_PageCount-th selectable thumbnail entry, skipping locked ones. A skin
            // uses its image name plus "_icon.png", and a stage asks CGameWork for its icon file.
            // If no such entry exists, the icon stays unchanged.
            int index = 0;
            foreach( var cth in m_lstChrThumb ) {
                if( cth.m_bSelectable == false ) {
                    continue;
                }
                if( index == m_PageCount ) {
                    string strFileName = cth.m_bSkin ? cth.m_strSkinImage + "/" + cth.m_strSkinImage + "_icon.png"
                                                     : CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon,m_Param.m_strID,cth.m_Rebuild,0);
                    m_imgFaceIcon.sprite = cresource.LoadSpriteCreate(
                        strFileName ,
                        sysdef.EAssetBundleType.UI_Charcter_Icon ,
                        0.5f,0.5f,1.0f );
                    break;
                }
                index++;
            }
        }

        private void SetStatusUI0()
        {
            UnityEngine.Transform base_category = m_StatusUI.transform.Find("Viewport/Content/Content_Status_Chara/base_category");
            //限界ステージ
            string limitSprite = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", m_Param.m_Rebuild);
            Transform limitFrame = base_category.Find("base_01/Icon_Limit");
            limitFrame.gameObject.SetActive(true);
            var limitSet = CResource.LoadSpriteCreate(limitSprite, sysdef.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
            limitFrame.gameObject.GetComponent<Image>().sprite = limitSet;
            //強化回数
            base_category.Find("Strength_Step").gameObject.SetActive(false);
            //経験値バー
            if( m_Param.m_Lv < m_Param.m_LvMax ) {
                // The bar fills by progress within the current level: (exp - table[lv-1]) / (next
                // - table[lv-1]). Table 1000, exp 1500 and next 2000 give 0.5. A zero span gives
                // an empty bar, and the maximum level shows the max images instead.
                long[] aExp = ( m_Param.m_Heroine != 0 ) ? MD.DHeroineLevel.GetExpTbl() : MD.DCharacterExp.GetData(m_Param.m_Data.m_sCharaExpID).m_lExp;
                long nNowExp = aExp[m_Param.m_Lv-1];
                long nNextExp = m_Param.m_NextExp;
                float n = m_Param.m_Exp - nNowExp;
                float n1 = nNextExp - nNowExp;
                base_category.Find("Gauge_Lv_Exp/Fill").gameObject.GetComponent<unityengine.UI.Image>().fillAmount =
                    n1 == 0 ? 0 : n / n1;
            } else {
                base_category.Find("Gauge_Lv_Exp/Fill_Lv_Max").gameObject.SetActive(true);
                base_category.Find("Gauge_Lv_Exp/Image_Lv_Max").gameObject.SetActive(true);
            }
            //次のレベルまでに必要なexp
            long nNeedExp = m_Param.m_NextExp - m_Param.m_Exp;
            if( nNeedExp < 0 ) {
                nNeedExp = 0;
            }
            base_category.Find("Category_Title/Num_Next_Exp_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                CString.ChangeCommaNumberL(nNeedExp);
            //親密度
            base_category.Find("Category_Title/Num_Closeness").gameObject.GetComponent<TextMeshProUGUI>().text =
                ( m_Param.m_Intimacy < 10 ) ? string.Format("{0}",m_Param.m_Intimacy) : string.Format("<color=#FDE247>{0}</color>",m_Param.m_Intimacy) ;
            // ボタン
            var btn = m_BtnCtr.GetButton(m_strClosenessListBtn);
            // The closeness button is registered on the first call only and reused afterwards. It
            // works only for owned characters.
            if( btn == null ) {
                btn = m_BtnCtr.AddButton(m_strClosenessListBtn,base_category.Find(m_strClosenessListBtn).gameObject,_PushButton);
            } 
            btn.Interactable(false == m_bNotPossession);
            //親密度まで必要な経験値
            if( m_Param.m_Heroine != 0 ) {
                base_category.Find("Category_Title/Num_Closeness/Num_Next_Exp").gameObject.SetActive(false);
            } else {
                MD.DCharacterIntimacyExpData expdata = MD.DCharacterIntimacyExp.GetData(m_Param.m_strID);
                // Remaining intimacy exp is the table value at the current intimacy minus
                // m_IntExp. A missing row or a zero table value shows 0. The table must have an
                // entry at index m_Intimacy.
                long exp = (expdata == null) ? 0 : expdata.m_lIntimacyExp[m_Param.m_Intimacy];
                if( exp != 0 ) {
                    exp -= m_Param.m_IntExp;
                }
                base_category.Find("Category_Title/Num_Closeness/Num_Next_Exp").gameObject.GetComponent<TextMeshProUGUI>().text =
                    CString.ChangeCommaNumberL(exp);
            }
            //スペシャルスキルのレベル
            if( m_Param.m_SSkill != null ) {
                // The special skill level shows as level/limit, with the limit read from const
                // ss_lv_lim through GetInteger(5).
                long nSkillMax = MD.DConstDef.GetData("ss_lv_lim").GetInteger(5);
                base_category.Find("Category_Title/Num_SpSkill").gameObject.GetComponent<TextMeshProUGUI>().text =
                    string.Format("<color=#FDE247>{0}/{1}</color>",m_Param.m_SSkill.m_Lv,nSkillMax);
            }
            //属性
            string sAtr = "";
            // Prefixes are tested in order, and the first match sets the label. A category
            // matching none of the four leaves the label empty.
            if( m_Param.m_strAtkCat.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_HERESY) ) {
                sAtr = MD.DSystemMessage.GetMessage("M0008_16");
            } else if( m_Param.m_strAtkCat.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_MULTIPLE) ) {
                sAtr = MD.DSystemMessage.GetMessage("M0008_07");
            } else if( m_Param.m_strAtkCat.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_PHYSICAL) ) {
                sAtr = MD.DSystemMessage.GetMessage("M0008_05");
            } else if( m_Param.m_strAtkCat.StartsWith(MD.DCharacterDefine.DMG_CATEGORY_SPECIAL) ) {
                sAtr = MD.DSystemMessage.GetMessage("M0008_06");
            }            
            base_category.Find("Category_Title/Text_Type").gameObject.GetComponent<TextMeshProUGUI>().text = sAtr;
            //コスト
            if( m_Param.m_Heroine != 0 ) {
                MD.DCharacterRarityData cd = MD.DCharacterRarity.GetData(m_Param.m_strRarityID);
                base_category.Find("Category_Title/Num_Cost").gameObject.GetComponent<TextMeshProUGUI>().text = cd.m_iCharaCost.ToString();
            } else {
                base_category.Find("Category_Title/Num_Cost").gameObject.GetComponent<TextMeshProUGUI>().text = m_Param.m_RarityData.m_iCharaCost.ToString();
            }
            //レベル
            base_category.Find("Category_Title/Num_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                (m_Param.m_Lv < 100 ) ? string.Format("{0}/{1}",m_Param.m_Lv,m_Param.m_LvMax) : string.Format("<color=#FDE247>{0}/{1}</color>",m_Param.m_Lv,m_Param.m_LvMax);
            //立ち絵
            Transform icon = base_category.Find("Icon_Chara_280x280_Var_Info/Object");
            // The rarity color picks matching base and frame sprites. The face icon is bound and
            // filled between them.
            var colorType = CIconUtility.GetRarityColor(m_Param.m_strRarityID,m_Param.m_ExLv);
            icon.Find("Base").GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,CIconUtility.GetIconBase(colorType));
            m_imgFaceIcon = icon.Find("Icon_Thumbnail").GetComponent<unityengine.UI.Image>();
            SetFaceIcon();
            icon.Find("Frame").GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,CIconUtility.GetIconFrame(colorType));
        }   
        
        private void SetStatusUI1()
        {
            {
                UnityEngine.Transform paramSet = m_StatusUI.transform.Find("Viewport/Content/Content_Status_Chara/Paramater");
                //HP
                {
                    Transform tr = paramSet.Find("HP");
                    // The base value is the current maximum plus the intimacy bonus, and the
                    // second line shows the enhancement bonus after "+ ". HP 1200 with intimacy 30
                    // and enhancement 50 shows 1,230 and + 50, assuming ChangeCommaNumber inserts
                    // thousands separators as its name says.
                    tr.Find("Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        CString.ChangeCommaNumber(m_Param.m_CurrentHpMax + m_Param.m_IntimacyHp);
                    var valueStr = CString.ChangeCommaNumber(m_Param.m_EnhancedHp);
                    tr.Find("Num_Plus_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        "+ " + valueStr;
                }
                //物攻
                {
                    Transform tr = paramSet.Find("Physical_Atk");
                    tr.Find("Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        CString.ChangeCommaNumber(m_Param.m_CurrentPhyAtkMax + m_Param.m_IntimacyPhyAtk);
                    var valueStr = CString.ChangeCommaNumber(m_Param.m_EnhancedPhyAtk);
                    tr.Find("Num_Plus_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        "+ " + valueStr;
                }
                //物防
                {
                    Transform tr = paramSet.Find("Physical_Def");
                    tr.Find("Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        CString.ChangeCommaNumber(m_Param.m_CurrentPhyDefMax + m_Param.m_IntimacyPhyDef);
                    var valueStr = CString.ChangeCommaNumber(m_Param.m_EnhancedPhyDef);
                    tr.Find("Num_Plus_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        "+ " + valueStr;
                }
                //特攻
                {
                    Transform tr = paramSet.Find("Special_Atk");
                    tr.Find("Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        CString.ChangeCommaNumber(m_Param.m_CurrentSpeAtkMax + m_Param.m_IntimacySpeAtk);
                    var valueStr = CString.ChangeCommaNumber(m_Param.m_EnhancedSpeAtk);
                    tr.Find("Num_Plus_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        "+ " + valueStr;
                }
                //特防
                {
                    Transform tr = paramSet.Find("Special_Def");
                    tr.Find("Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        CString.ChangeCommaNumber(m_Param.m_CurrentSpeDefMax + m_Param.m_IntimacySpeDef);
                    var valueStr = CString.ChangeCommaNumber(m_Param.m_EnhancedSpeDef);
                    tr.Find("Num_Plus_Status").gameObject.GetComponent<TextMeshProUGUI>().text =
                        "+ " + valueStr;
                }
            }
        }

        private void SetStatusUI2()
        {
            // Rank r from 1 to 10 shows letter rankstring[r-1], so rank 6 shows "B". A rank
            // outside 1 to 10 would index outside this array.
            string[] rankstring = new string[]{"G","F","E","D","C","B","A","S","SS","SSS",};
            Material SSSRankMat = cresource.Load<Material>("D_FOT-NewRodinProN-DB SDF_Rank_SSS.mat",sysdef.EAssetBundleType.Font);
            Material ARankMat = cresource.Load<Material>("D_FOT-NewRodinProN-DB SDF_Rank_A.mat",sysdef.EAssetBundleType.Font);
            Material DRankMat = cresource.Load<Material>("D_FOT-NewRodinProN-DB SDF_Rank_D.mat",sysdef.EAssetBundleType.Font);
            Transform rateBase = m_StatusUI.transform.Find("Viewport/Content/Content_Status_Chara/Radar_Chart");
            int htRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iSpi : m_Param.m_Data.m_iSpi;
            {
                Transform tr = rateBase.Find("Rank_Yell");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[htRank-1];
                // Material by rank: 8 or higher uses the SSS material, 5 to 7 the A material, and
                // lower ranks the D material.
                tm.fontMaterial = htRank >= 8 ? SSSRankMat : htRank >= 5 ? ARankMat : DRankMat;
            }
            int fhRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iCou : m_Param.m_Data.m_iCou;
            {
                Transform tr = rateBase.Find("Rank_Courage");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[fhRank-1];
                tm.fontMaterial = fhRank >= 8 ? SSSRankMat : fhRank >= 5 ? ARankMat : DRankMat;
            }
            int auRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iCon : m_Param.m_Data.m_iCon;
            {
                Transform tr = rateBase.Find("Rank_Concentration");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[auRank-1];
                tm.fontMaterial = auRank >= 8 ? SSSRankMat : auRank >= 5 ? ARankMat : DRankMat;
            }
            int ieRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iRes : m_Param.m_Data.m_iRes;
            {
                Transform tr = rateBase.Find("Rank_Resistance");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[ieRank-1];
                tm.fontMaterial = ieRank >= 8 ? SSSRankMat : ieRank >= 5 ? ARankMat : DRankMat;
            }
            int eoRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iDex : m_Param.m_Data.m_iDex;
            {
                Transform tr = rateBase.Find("Rank_Dexterous");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[eoRank-1];
                tm.fontMaterial = eoRank >= 8 ? SSSRankMat : eoRank >= 5 ? ARankMat : DRankMat;
            }
            int uaRank = m_Param.m_Heroine != 0 ? m_Param.m_HeroineData.m_iLuc : m_Param.m_Data.m_iLuc;
            {
                Transform tr = rateBase.Find("Rank_Luck");
                var tm = tr.gameObject.GetComponent<TextMeshProUGUI>();
                tm.text = rankstring[uaRank-1];
                tm.fontMaterial = uaRank >= 8 ? SSSRankMat : uaRank >= 5 ? ARankMat : DRankMat;
            }
            // ベース レーダーチャート
            {
                UnityEngine.GameObject goChart = rateBase.Find("Base").gameObject;
                DrawHexagon _DrawHexagon = null;
                // The hexagon object is created once, under Base, and copies Base's rect layout.
                // Later calls reuse the first child's DrawHexagon.
                if( goChart.transform.childCount == 0) {
                    var drawObj = CGameObjCtr.CreateUI(goChart.transform,"hexagon",sysdef.ELayer.UI);
                    _DrawHexagon = drawObj.AddComponent<DrawHexagon>();
                    UnityEngine.RectTransform dst = goChart.GetComponent<UnityEngine.RectTransform>();
                    UnityEngine.RectTransform src = drawObj.GetComponent<UnityEngine.RectTransform>();
                    src.anchorMax = dst.anchorMax;
                    src.anchorMin = dst.anchorMin;
                    src.pivot = dst.pivot;
                    src.anchoredPosition3D = dst.anchoredPosition3D;
                    src.localScale = dst.localScale;
                    src.sizeDelta = dst.sizeDelta;
                } else {
                    GameObject goChart0 = goChart.transform.GetChild(0).gameObject;
                    _DrawHexagon = goChart0.GetComponent<DrawHexagon>();
                }
                float maxDist = 150.0f;
                // Each axis scales 15 units per rank, so rank 7 reaches 105 and rank 10 reaches
                // the 150 maximum.
                float[] dataTbl = new float[6]{
                    (maxDist/10.0f)*htRank , 
                    (maxDist/10.0f)*fhRank , 
                    (maxDist/10.0f)*auRank , 
                    (maxDist/10.0f)*ieRank , 
                    (maxDist/10.0f)*eoRank , 
                    (maxDist/10.0f)*uaRank ,
                };
                Vector2 org = new Vector2( 0 , 0 );
                const float deg2rad = 0.017453292f;
                Vector2[] line = new Vector2[6];
                Vector2[] lineInner = new Vector2[line.Length];
                Vector2[] lineOuter = new Vector2[line.Length];
                const float lineWidth = 2.0f * 1.0f;
                // Axes sit 60 degrees apart. The first axis starts at -90 degrees, and y is
                // negated, so axis 0 points straight up and the rest follow clockwise.
                int nStep = 360/line.Length;
                for( int i=0;i<line.Length;i++) {
                    float ang = (deg2rad*((i*nStep)-90));
                    float len = dataTbl[i];
                    // The inner outline lies 2 units inside each vertex and the outer outline 1
                    // unit outside.
                    float f = len-lineWidth;
                    float f2 = len+1.0f;
                    float x = 0.0f;
                    float y = 0.0f;
                    x = Mathf.Cos(ang) * len ;
                    y = Mathf.Sin(ang) * len ;
                    line[i] = new Vector2(x, -y );
                    x = Mathf.Cos(ang) * f ;
                    y = Mathf.Sin(ang) * f ;
                    lineInner[i] = new Vector2(x, -y );
                    x = Mathf.Cos(ang) * f2 ;
                    y = Mathf.Sin(ang) * f2 ;
                    lineOuter[i] = new Vector2(x, -y );
                }
                Color color = new Color( 0.0f , 0.65882355f , 1.0f , 0.75f );
                Color[] color2 = new Color[line.Length];
                for( int i=0;i<color2.Length;i++) {
                    // Vertex alpha falls as the rank rises: 0.25 - 0.25 * length / 150. Rank 2
                    // (length 30) gives 0.2, and rank 10 gives 0.
                    float rate2 =  0.25f - ( ( 0.25f / maxDist ) * dataTbl[i] );
                    color2[i] = new Color( 0.0f , 0.65882355f , 1.0f , rate2 );
                }
                Color colorOuter = new Color( 0.0f , 0.65882355f , 1.0f , 1.0f );
                Color colorInner = new Color( 0.0f , 0.65882355f , 1.0f , 0.5f );
                _DrawHexagon.Init(org ,line, lineInner, lineOuter, color, color2,  colorOuter, colorInner);
            }
        }
        /// <summary>
        /// スキル表示
        /// </summary>
        private void SetSkillUI()
        {     
            if( m_Param == null ) {
                return;
            }
            UnityEngine.Transform cSkillSp = m_SkillUI.transform.Find("Viewport/Content/Content_Skill_Sp");
            if( m_Param.m_SSkill != null ) {
                // In the level 1 view, a new special skill built from the ID alone replaces the
                // character's levelled skill.
                CCharacters.CParameter.CSpecialSkill sskill = m_bSkillLv1 ? new CCharacters.CParameter.CSpecialSkill(m_Param.m_SSkill.m_strSkillID) : m_Param.m_SSkill;
                // A non-empty reading becomes a ruby tag in front of the name, which the
                // CTextMeshProExtension receives through SetText.
                string sSkillName = sskill.m_Data.m_sNameRuby == "" ? sskill.m_Data.m_sName : "<ruby=" + sskill.m_Data.m_sNameRuby + ">" + sskill.m_Data.m_sName;
                cSkillSp.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<CTextMeshProExtension>().SetText(sSkillName);
                cSkillSp.Find("Skill_Name/Icon_Sp_280x280/Base").gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,"com_icon_sp_skill_base");
                cSkillSp.Find("Skill_Name/Icon_Sp_280x280/Base/Image_Icon").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate( "Skill/" + sskill.m_Data.m_sIcon + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                long nSkillMax = MD.DConstDef.GetData("ss_lv_lim").GetInteger(5);
                cSkillSp.Find("Skill_Name/Num_Skill_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                    ( sskill.m_Lv < nSkillMax ) ? string.Format("Lv. {0}/{1}" ,sskill.m_Lv ,nSkillMax ) : string.Format("<color=#FFDF00>Lv. {0}/{1}</color>" ,sskill.m_Lv ,nSkillMax );
                cSkillSp.Find("Skill_Information/Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = sskill.m_Data.m_sInfo;
                // One gauge segment shows for each full 100 of charge. A charge of 250 shows the
                // first two segments.
                cSkillSp.Find("Skill_Information/Sp_Charge/Base/Base_Gauge_100").gameObject.SetActive(100 <= sskill.m_SpCharge);
                cSkillSp.Find("Skill_Information/Sp_Charge/Base/Base_Gauge_200").gameObject.SetActive(200 <= sskill.m_SpCharge);
                cSkillSp.Find("Skill_Information/Sp_Charge/Base/Base_Gauge_300").gameObject.SetActive(300 <= sskill.m_SpCharge);
                cSkillSp.Find("Skill_Information/Sp_Charge/Base/Num_Charge").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("<color=#FFDF00>{0}％</color>",sskill.m_SpCharge);
            } else {
                cSkillSp.Find("Skill_Name").gameObject.SetActive(false);
                cSkillSp.Find("Skill_Information").gameObject.SetActive(false);
            }
            UnityEngine.Transform cSkillRo = m_SkillUI.transform.Find("Viewport/Content/Content_Skill_Ro");
            if( m_Param.m_RSkill != null ) {
                CCharacters.CParameter.CRotateSkill rskill = 
                    m_bSkillLv1 ? new CCharacters.CParameter.CRotateSkill(m_Param.m_RSkill.m_strSkillID) : m_Param.m_RSkill;
                string sSkillName = rskill.m_Data.m_sNameRuby == "" ? rskill.m_Data.m_sName : "<ruby=" + rskill.m_Data.m_sNameRuby + ">" + rskill.m_Data.m_sName;
                cSkillRo.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<CTextMeshProExtension>().SetText(sSkillName);
                cSkillRo.Find("Skill_Name/Icon_Ro_200x200/Base").gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,"com_icon_ps_skill_base");
                cSkillRo.Find("Skill_Name/Icon_Ro_200x200/Base/Image_Icon").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate( "Skill/" + rskill.m_Data.m_sIcon + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                // Rotate skill level is shown out of 10 and is wrapped in a color tag at 10.
                cSkillRo.Find("Skill_Name/Num_Skill_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                    ( rskill.m_Lv < 10 ) ? string.Format("Lv. {0}/10" , rskill.m_Lv ) : string.Format("<color=#FFDF00>Lv. {0}/10</color>" , rskill.m_Lv );
                cSkillRo.Find("Skill_Information/Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = rskill.m_Data.m_sInfo;
                cSkillRo.Find("Skill_Information/Time/Base/Num_Charge").gameObject.GetComponent<TextMeshProUGUI>().text = rskill.m_Data.m_iChargeTime.ToString();
                cSkillRo.Find("Skill_Information/Time/Base/Num_Cool").gameObject.GetComponent<TextMeshProUGUI>().text =  rskill.m_Data.m_iCoolTime.ToString();
                // A use limit of 0 hides the per-battle count and its title. Any other value is
                // shown in a per-battle format.
                if( rskill.m_Data.m_iUseLimit == 0 ) {
                    cSkillRo.Find("Skill_Information/Time/Base/Num_Count").gameObject.SetActive(false);
                    cSkillRo.Find("Skill_Information/Time/Base/Title_Count").gameObject.SetActive(false);
                } else {
                    cSkillRo.Find("Skill_Information/Time/Base/Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text =
                        string.Format("１バトル{0}回",rskill.m_Data.m_iUseLimit);
                }                
            } else {
                cSkillRo.Find("Skill_Name").gameObject.SetActive(false);
                cSkillRo.Find("Skill_Information").gameObject.SetActive(false);
            }
            UnityEngine.Transform cSkillAcSu = m_SkillUI.transform.Find("Viewport/Content/Content_Skill_Ac_Su_List");
            // Renaming children 4 and 8 and then inserting the new lock at index 1 shifts them to
            // 5 and 9. The lock slots then sit at 1, 5 and 9, active slots at 2, 6 and 10, and
            // support slots at 3, 7 and 11.
            cSkillAcSu.GetChild(4).name = "Content_Skill_Lock_02" ;
            cSkillAcSu.GetChild(8).name = "Content_Skill_Lock_03" ;    
            cresource.LoadPrefab("Content_Skill_Lock.prefab" ,"Content_Skill_Lock_01",cSkillAcSu,sysdef.EAssetBundleType.UI_Chara_Info).transform.SetSiblingIndex(1);
            // Every slot starts hidden except the title and the break lines. Each skill then shows
            // one slot of its triple.
            foreach( UnityEngine.Transform tr in cSkillAcSu ) {
                // ブレイクのみ表示
                tr.gameObject.SetActive( tr.name == "Title" || tr.name.IndexOf("Brake") != -1 );
            }
            int[] iAcUnLock = new int[]{1,5,9};
            int[] iAcSkill = new int[]{2,6,10};
            int[] iSuSkill = new int[]{3,7,11};
            // Active skill i uses triple i, so at most three active skills fit these arrays.
            for( int i=0; i<m_Param.m_lstASkill.Count; i++ ) {
                CCharacters.CParameter.CActiveSkill pas = m_bSkillLv1 ? 
                    new CCharacters.CParameter.CActiveSkill(m_Param.m_lstASkill[i].m_strSkillID,m_Param.m_lstASkill[i].m_bReleased) : m_Param.m_lstASkill[i];
                // An unreleased skill shows its lock slot with the release condition from the
                // character or heroine data. An empty condition falls back to a fixed placeholder
                // string.
                if( pas.m_bReleased == false ) {
                    UnityEngine.Transform slot = cSkillAcSu.GetChild(iAcUnLock[i]);

                    string sString = "";
                    // 解放条件を取得
                    if( m_Param.m_Heroine != 0 ) {
                        for( int j=0; j<m_Param.m_HeroineData.m_ASkill.Length; j++ ) {
                            MD.DHeroineData.CASkill skl = m_Param.m_HeroineData.m_ASkill[j];
                            if( skl.m_sID == pas.m_strSkillID ) {
                                sString = skl.m_sRelCondText;
                                break;
                            }
                        }
                    } else {
                        for( int j=0; j<m_Param.m_Data.m_ASkill.Length; j++ ) {
                            MD.DCharacterData.CASkill skl = m_Param.m_Data.m_ASkill[j];
                            if( skl.m_ID == pas.m_strSkillID ) {
                                sString = skl.m_RelCondText;
                                break;
                            }
                        }
                    }
                    if( sString == "" ) {
                        sString = "未解放";
                    }
                    slot.Find("Unlock_Info/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = sString;
                    slot.gameObject.SetActive(true);
                    continue;
                }
                // Released skills fill the active or the support slot by genre. A skill of any
                // other genre shows nothing.
                if( pas.m_Data.m_sGenre == MD.DSkillDefine.SKILL_GENRE_ACTIVE ) {
                    UnityEngine.Transform slot = cSkillAcSu.GetChild(iAcSkill[i]);
                    string sSkillName = pas.m_Data.m_sNameRuby == "" ? pas.m_Data.m_sName : "<ruby=" + pas.m_Data.m_sNameRuby + ">" + pas.m_Data.m_sName;
                    slot.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<CTextMeshProExtension>().SetText(sSkillName);
                    UnityEngine.Transform go = slot.Find("Skill_Name").GetChild(1).Find("Base");
                    go.gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,"com_icon_ps_skill_base_ac");
                    go.Find("Image_Icon").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate( "Skill/" + pas.m_Data.m_sIcon + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                    slot.Find("Skill_Name/Num_Skill_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                        ( pas.m_Lv < 10 ) ? string.Format("Lv. {0}/10" , pas.m_Lv ) : string.Format("<color=#FFDF00>Lv. {0}/10</color>" , pas.m_Lv );
                    slot.Find("Skill_Information/Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = pas.m_Data.m_sInfo;
                    slot.Find("Skill_Information/Time/Base/Num_Charge").gameObject.GetComponent<TextMeshProUGUI>().text = pas.m_Data.m_iChargeTime.ToString();
                    slot.Find("Skill_Information/Time/Base/Num_Cool").gameObject.GetComponent<TextMeshProUGUI>().text = pas.m_Data.m_iCoolTime.ToString();

                    if( pas.m_Data.m_iUseLimit == 0 ) {
                        slot.Find("Skill_Information/Time/Base/Num_Count").gameObject.SetActive(false);
                        slot.Find("Skill_Information/Time/Base/Title_Count").gameObject.SetActive(false);
                    } else {
                        slot.Find("Skill_Information/Time/Base/Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text =
                            string.Format("１バトル{0}回",pas.m_Data.m_iUseLimit);
                    }
                    slot.gameObject.SetActive(true);
                } else if( pas.m_Data.m_sGenre == MD.DSkillDefine.SKILL_GENRE_SUPPORT ) {
                    UnityEngine.Transform slot = cSkillAcSu.GetChild(iSuSkill[i]);
                    string sSkillName = pas.m_Data.m_sNameRuby == "" ? pas.m_Data.m_sName : "<ruby=" + pas.m_Data.m_sNameRuby + ">" + pas.m_Data.m_sName;
                    slot.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<CTextMeshProExtension>().SetText(sSkillName);
                    UnityEngine.Transform go = slot.Find("Skill_Name").GetChild(1).Find("Base");
                    go.gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,"com_icon_ps_skill_base_su");
                    go.Find("Image_Icon").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate( "Skill/" + pas.m_Data.m_sIcon + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                    slot.Find("Skill_Name/Num_Skill_Lv").gameObject.GetComponent<TextMeshProUGUI>().text =
                        ( pas.m_Lv < 10 ) ? string.Format("Lv. {0}/10" , pas.m_Lv ) : string.Format("<color=#FFDF00>Lv. {0}/10</color>" , pas.m_Lv );
                    slot.Find("Skill_Information/Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = pas.m_Data.m_sInfo;
                    slot.Find("Skill_Information/Time/Base/Num_Charge").gameObject.GetComponent<TextMeshProUGUI>().text = pas.m_Data.m_iChargeTime.ToString();
                    slot.Find("Skill_Information/Time/Base/Num_Cool").gameObject.GetComponent<TextMeshProUGUI>().text =  pas.m_Data.m_iCoolTime.ToString();
                    if( pas.m_Data.m_iUseLimit == 0 ) {
                        slot.Find("Skill_Information/Time/Base/Num_Count").gameObject.SetActive(false);
                        slot.Find("Skill_Information/Time/Base/Title_Count").gameObject.SetActive(false);
                    } else {
                        slot.Find("Skill_Information/Time/Base/Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text =
                            string.Format("１バトル{0}回",pas.m_Data.m_iUseLimit);
                    }
                    slot.gameObject.SetActive(true);
                }
            }

            UnityEngine.Transform cSkillPaList = m_SkillUI.transform.Find("Viewport/Content/Content_Skill_Pa_List");
            UnityEngine.Transform cSkillCoList = m_SkillUI.transform.Find("Viewport/Content/Content_Skill_Co_List");
            //廃止するので何か作られてたらすべて削除
            cSkillCoList.gameObject.SetActive(false);
            foreach( UnityEngine.Transform tr in cSkillCoList ) {
                string to = tr.name;
                switch( to ) {
                case "Title":
                    break;
                case "Content_Skill_Co_1":
                case "Content_Skill_Lock_1":
                case "Brake_Line_01":
                    tr.gameObject.SetActive(false);
                    break;
                default:
                    UnityEngine.Object.Destroy(tr.gameObject);                    
                    break;
                }
            }            
            GameObject cSkillBreak = null;
            // Keeps the title and the Brake_Line_01 template, hidden and renamed Brake_Line.
            // Everything else is destroyed so that rebuilt entries do not pile up.
            foreach( UnityEngine.Transform tr in cSkillPaList ) {
                if( tr.name != "Title" ) {
                    if( tr.name == "Brake_Line_01" ) {
                        cSkillBreak = tr.gameObject;
                        cSkillBreak.SetActive(false);
                    } else {
                        UnityEngine.Object.Destroy(tr.gameObject);
                    }
                }
            }  
            cSkillBreak.name = "Brake_Line";
            // One entry is added per passive skill, showing its info when released and its release
            // condition when locked. Break lines go between entries, so 3 skills get 2 separators.
            for( int i=0; i<m_Param.m_lstPSkill.Count; i++ ) {
                CCharacters.CParameter.CPassiveSkill pSkill = m_Param.m_lstPSkill[i];
                if( pSkill.m_bReleased ) {
                    UnityEngine.GameObject go = cresource.LoadPrefab("Content_Skill_Pa.prefab" ,"Content_Skill_Pa" ,cSkillPaList ,sysdef.EAssetBundleType.UI_Chara_Info);
                    go.SetActive(true);                    
                    UnityEngine.Transform cSkillObj = go.transform; 
                    string sSkillName = pSkill.m_Data.m_sNameRuby == "" ? pSkill.m_Data.m_sName : "<ruby=" + pSkill.m_Data.m_sNameRuby + ">" + pSkill.m_Data.m_sName;
                    cSkillObj.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<CTextMeshProExtension>().SetText(sSkillName);
                    cSkillObj.Find("Skill_Name/Icon_Pa_200x200/Base").gameObject.GetComponent<unityengine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI" ,"com_icon_ps_skill_base_pa");
                    cSkillObj.Find("Skill_Name/Icon_Pa_200x200/Base/Image_Icon").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate( "Skill/" + pSkill.m_Data.m_sIcon + ".png" ,sysdef.EAssetBundleType.UI_Data_Common_Icon ,0.5f,0.5f,1.0f );
                    cSkillObj.Find("Skill_Information/Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = pSkill.m_Data.m_sInfo;
                } else {
                    GameObject go = cresource.LoadPrefab("Content_Skill_Lock.prefab" ,"Content_Skill_Lock" ,cSkillPaList ,sysdef.EAssetBundleType.UI_Chara_Info);
                    go.SetActive(true);
                    string sString = "未解放";
                    // 解放条件を取得
                    if( m_Param.m_Heroine != 0 ) {
                        for( int j=0; j<m_Param.m_HeroineData.m_PSkill.Length; j++ ) {
                            MD.DHeroineData.CPSkill skl = m_Param.m_HeroineData.m_PSkill[j];
                            if( skl.m_sID == pSkill.m_strSkillID ) {
                                sString = skl.m_sRelCondText;
                                break;
                            }
                        }
                    } else {
                        for( int j=0; j<m_Param.m_Data.m_PSkill.Length; j++ ) {
                            MD.DCharacterData.CPSkill skl = m_Param.m_Data.m_PSkill[j];
                            if( skl.m_ID == pSkill.m_strSkillID ) {
                                sString = skl.m_RelCondText;
                                break;
                            }
                        }
                    }
                    go.transform.Find("Unlock_Info/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = sString;
                }
                if( ( i + 1 ) < m_Param.m_lstPSkill.Count ) {
                    UnityEngine.Object.Instantiate(cSkillBreak,cSkillPaList).SetActive(true);
                }
            }
        }
        /// <summary>
        /// プロフィール表示
        /// </summary>
        private void SetProfileUI()
        {
            UnityEngine.Transform nameSet = m_ProfileUI.transform.Find("Viewport/Content/Content_Profile_List_Chara/Content_Skill_Profile_01");
            string name = m_Param.m_Heroine == 0 ? m_Param.m_SettingData.m_sName : m_Param.m_HeroineSettingData.m_sName;
            nameSet.Find("Name").gameObject.SetActive(true);
            nameSet.Find("Name/Text_Chara_Name").gameObject.GetComponent<TextMeshProUGUI>().text = name;
            m_FontAsset = nameSet.Find("Name/Text_Chara_Name").gameObject.GetComponent<TextMeshProUGUI>().font;
            string rubyName = m_Param.m_Heroine == 0 ? m_Param.m_SettingData.m_sNameSort : m_Param.m_HeroineSettingData.m_sNameSort;
            GameObject rubi = nameSet.Find("Rubi").gameObject;
            // The reading line hides when the sort name is empty.
            rubi.SetActive(rubyName.Length !=0);
            if( rubi.activeSelf ) {
                rubi.transform.Find("Text_Rubi").gameObject.GetComponent<TextMeshProUGUI>().text = rubyName;
            }            
            // Heroines always show a fixed gender string.
            string sex = m_Param.m_Heroine == 0 ? m_Param.m_SexData.m_sSexName : "女";
            nameSet.Find("Gender").gameObject.SetActive(true);
            nameSet.Find("Gender/Text_Gender").gameObject.GetComponent<TextMeshProUGUI>().text = sex;            
            List<string> list= new List<string>();
            string format;
            int i;
            // Each alignment's main and sub attributes are concatenated, and empty results are
            // dropped. The rest are joined with a middle dot, so "A", "" and "B" give "A・B".
            for( i=0; i<m_Param.m_Alignments.Length; i++ ) {
                string attr = m_Param.m_Alignments[i].m_Align.m_strAlignAttr + m_Param.m_Alignments[i].m_SubAlign.m_strAlignAttr;
                if( attr != "" ) {
                    list.Add( attr );
                }
            }
            format = "";
            for( i=0; i<list.Count; i++ ) {
                format += list[i];
                if( (i+1) < list.Count ) {
                    format += "・";
                }
            }
            nameSet.Find("Aliment").gameObject.SetActive(true);
            nameSet.Find("Aliment/Text_Alignment").gameObject.GetComponent<TextMeshProUGUI>().text = format;
            nameSet.Find("Appearance_Title").gameObject.SetActive(true);
            nameSet.Find("Appearance_Title/Text_Title_Info").gameObject.GetComponent<TextMeshProUGUI>().text = 
                m_Param.m_strOpusCategory;            
            nameSet.Find("Illustrator").gameObject.SetActive(true);
            nameSet.Find("Illustrator/Text_Illustrator_Name").gameObject.GetComponent<TextMeshProUGUI>().text = 
                m_Param.m_strIllName;
            string strVoice = "";
            // Voice actor names are joined with "、".
            for( i=0; i<m_Param.m_lstVoiceActor.Count; i++ ) {
                strVoice += m_Param.m_lstVoiceActor[i];
                if( (i+1)<m_Param.m_lstVoiceActor.Count ) {
                    strVoice += "、";
                }
            }
            nameSet.Find("Voice_Actor").gameObject.SetActive(true);
            nameSet.Find("Voice_Actor/Text_Actor_Name").gameObject.GetComponent<TextMeshProUGUI>().text = strVoice;
            //紹介文
            nameSet.Find("Introduction").gameObject.SetActive(true);
            MD.DCharacterFlavorData flave = MD.DCharacterFlavor.GetData(m_Param.m_strID);
            // The introduction is empty when the character has no flavor row.
            nameSet.Find("Introduction/Text_Chara_Info").gameObject.GetComponent<TextMeshProUGUI>().text = (flave != null) ? flave.m_sCharaIntro : "";
            // Closeness entries left from a previous fill are destroyed before new ones are added.
            foreach( UnityEngine.Transform tr in nameSet ) {
                if( tr.name.StartsWith("Content_Closeness_") ) {
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
            MD.DCharacterFlavorData flavorData = MD.DCharacterFlavor.GetData(m_Param.m_strID);
            string[] charString = new string[]{ "①" , "②" , "③" , "④" , "⑤" , "⑥" , "⑦" , "⑧" , "⑨" , "⑩" }; 

            if( flavorData != null ) {
                for(int j=0; j<flavorData.m_Cond.Length; j++ )
                {
                    // Entry j is numbered with the j-th circled numeral, and entries past ten
                    // reuse the last one.
                    string sProfile = j < charString.Length ? charString[j] : charString[charString.Length-1];
                    // m_lstFlavor must have at least as many entries as m_Cond. A released note
                    // shows its text, and a locked one shows its unlock level 1 + j, so the third
                    // note unlocks at 3.
                    if( m_Param.m_lstFlavor[j] != false )
                    {
                        //解放済み
                        UnityEngine.Transform obj = cresource.LoadPrefab("Content_Closeness_Info.prefab" ,string.Format("Content_Closeness_Info_{0}",j),nameSet,sysdef.EAssetBundleType.UI_Chara_Info).transform;
                        obj.Find("Title/Text_Title").gameObject.GetComponent<TextMeshProUGUI>().text = "秘密メモ" + sProfile;
                        obj.Find("Closeness_Info/Text_Closeness_Info").gameObject.GetComponent<TextMeshProUGUI>().text = flavorData.m_Cond[j].m_sFlavor;
                    } else {
                        //未解放
                        UnityEngine.Transform obj = cresource.LoadPrefab("Content_Closeness_Lock.prefab" ,string.Format("Content_Closeness_Lock_{0}",j),nameSet,sysdef.EAssetBundleType.UI_Chara_Info).transform;
                        obj.Find("Unlock_Info/Title/Text_Title").gameObject.GetComponent<TextMeshProUGUI>().text = "秘密メモ" + sProfile;
                        obj.Find("Unlock_Info/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("親密度{0}で解放",1+j);
                    }
                }
            }
        }

        /// <summary>
        /// グラフィック/ボイス表示
        /// </summary>
        private void SetGraphicVoiceUI()
        {
            if( m_Param == null ) {
                return;
            }
            //Spine
            string[] strStep = new string[]{ "一" , "二" , "三" , "四" , "五" , "六" , "七" , "八" , "九" , "十" };
            UnityEngine.Transform cBtlChrObj = m_GraphicVoiceUI.transform.Find("Viewport/Content/Content_Battle_List/Content_Battle_Chara");
            UnityEngine.Transform imgSpine = cBtlChrObj.Find("Image_Spine");
            unityengine.UI.Image imgWork = imgSpine.gameObject.GetComponent<unityengine.UI.Image>();
            // The placeholder image is hidden, and the Spines are created under it.
            imgWork.enabled = false;
            string charaID = m_Param.m_Heroine == 0 ? m_Param.m_Data.m_sID : m_Param.m_HeroineData.m_sID;
            m_lstSpineObj.Clear();
            // One Spine is created per battle entry, and only loaded ones are kept. m_lstSpineObj
            // can therefore be shorter than m_lstBtlChr, and the button list follows its length.
            foreach( var btChr in m_lstBtlChr ) {
                Galvarex.Unit.CAllyUnit allyUnit = null;
                GameObject go = CreateSpine(imgSpine ,btChr.m_strSetID, charaID, ref allyUnit ,m_Param.m_Heroine );
                if( allyUnit != null && go != null ) {
                    m_lstAllyUnit.Add( allyUnit );
                    m_lstSpineObj.Add( go );
                }
            }
            unityengine.Color underColor = new unityengine.Color(1.0f,1.0f,1.0f,0.0f);
            foreach( unityengine.GameObject go in m_lstSpineObj ) {
                go.GetComponent<Spine.Unity.SkeletonGraphic>().color = underColor;
            }
            m_SpineDispTime = 2;
            // A saved choice beyond the loaded Spines is clamped to the last one: 3 Spines and
            // saved 5 give 2. With no Spines the result is -1.
            m_BattleCharacterBefore =
                m_BattleCharacter = m_Param.m_BattleCharacter;
            if( m_lstSpineObj.Count <= m_Param.m_BattleCharacter ) {
                m_Param.m_BattleCharacter =
                    m_BattleCharacter = m_lstSpineObj.Count-1;
            }
            // ある程度共通化してボタンの組み込み
            m_lstBattleButton.Clear();
            {
                // Child 0 of Btn_Step is the template, and children from 1 on are reused before
                // clones are made. The button key is the set ID, which _PushBattleButton matches
                // against.
                UnityEngine.Transform tarObj = cBtlChrObj.Find("Btn_Step");
                foreach( Transform tr in tarObj ) {
                    tr.gameObject.SetActive(false);
                }
                GameObject foot = tarObj.GetChild(0).gameObject;
                int fc = tarObj.childCount - 1;
                for( int i=0; i<m_lstSpineObj.Count; i++ ) {
                    GameObject go;
                    CBattieCharacter bch = m_lstBtlChr[i];
                    if( i < fc ) {
                        go = tarObj.GetChild(1+i).gameObject;
                    } else {
                        go = UnityEngine.Object.Instantiate(foot,tarObj);
                    }
                    go.name = bch.m_strSetID;
                    go.SetActive(true);
                    go.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    m_lstBattleButton.Add( m_BattleBtnCtr.AddButton(go.name,go,_PushBattleButton) );
                    //選択肢のテキスト
                    string str = bch.m_bSkin ?  bch.m_strSkinName : ("第" + strStep[i] + "段階");
                    go.transform.Find("Btn_Active/Base_Active/Text_Active").gameObject.GetComponent<TextMeshProUGUI>().text =  str;
                    go.transform.Find("Btn_Normal/Base_Normal/Text_Normal").gameObject.GetComponent<TextMeshProUGUI>().text =  str;
                }
                //ボタンの整備
                for( int i=0; i<m_lstBattleButton.Count; i++ ) {
                    CButton btn = m_lstBattleButton[i];
                    CBattieCharacter bch = m_lstBtlChr[i];
                    btn.m_GameObj.SetActive(bch.m_bSelectable);
                    if( btn.m_GameObj.activeSelf )
                    {
                        if( i == m_BattleCharacter ) {
                            btn.SetAnimeForm(CButton.EAnimeForm.Switch);
                            btn.SetSwitch(true);
                        } else {
                            btn.SetSwitch(false);
                        }
                    }
                }
            }
            //パネル
            {
                UnityEngine.Transform tarObj = m_GraphicVoiceUI.transform.Find("Viewport/Content/Content_Panel_List").Find("Content_Panel");
                int fc = tarObj.childCount;
                foreach( Transform tr in tarObj ) {
                    tr.gameObject.SetActive(false);
                }
                for( int i=0; i<m_lstBtlChr.Count; i++ ) {
                    // Existing children are reused, and extra panels are cloned from the second
                    // child. One panel is shown per battle entry.
                    GameObject go = ( i < fc ) ? tarObj.GetChild(i).gameObject : UnityEngine.Object.Instantiate(tarObj.GetChild(1),tarObj).gameObject;
                    go.SetActive(false);
                }
                m_lstPanelBtn.Clear();
                for( int i=0; i<m_lstBtlChr.Count; i++ ) {
                    CBattieCharacter bch = m_lstBtlChr[i];
                    GameObject go = tarObj.GetChild(i).gameObject;
                    go.name = bch.m_strSetID;
                    go.SetActive(true);
                    //パネル画像の設定
                    if( bch.m_bSkin ) {
                        string strFileName = bch.m_strSkinImage + "/" + bch.m_strSkinImage + "_rotation.png";
                        go.transform.Find("CharaPanel/Tex_Character").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate(
                            strFileName ,
                            sysdef.EAssetBundleType.Character_Icon ,
                            0.5f,0.5f,1.0f );
                    } else {
                        string strFileName = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Rotaition,m_Param.m_strID,bch.m_Rebuild,0);
                        go.transform.Find("CharaPanel/Tex_Character").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate(
                            strFileName ,
                            sysdef.EAssetBundleType.Character_Icon ,
                            0.5f,0.5f,1.0f );
                    }
                    go.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    // Panel buttons go into m_BtnCtr, keyed by set ID like the battle buttons.
                    CButton btn = m_BtnCtr.AddButton(go.name,go,_PushPanelButton);
                    string str = bch.m_bSkin ?  bch.m_strSkinName : ("第" + strStep[i] + "段階");
                    btn.m_GameObj.transform.Find("Mode/Text_Mode").gameObject.GetComponent<TextMeshProUGUI>().text =  str;
                    m_lstPanelBtn.Add( btn );
                }
                //選択肢
                m_CharacterPanelBefore =
                    m_CharacterPanel = m_Param.m_CharacterPanel;
                // Clamped against the Spine count, the same way as the battle choice.
                if( m_lstSpineObj.Count <= m_Param.m_CharacterPanel ) {
                    m_Param.m_CharacterPanel =
                        m_CharacterPanel = m_lstSpineObj.Count-1;
                }
                for( int i=0; i<m_lstPanelBtn.Count; i++ ) {
                    CButton btn = m_lstPanelBtn[i];
                    CBattieCharacter bch = m_lstBtlChr[i];
                    // Locked skins are hidden. Locked stages stay visible but not interactable,
                    // and the current panel is switched on.
                    if( bch.m_bSkin) {
                        btn.m_GameObj.SetActive(bch.m_bSelectable);
                        if( btn.m_GameObj.activeSelf == false ) {
                            continue;
                        }
                    } else {
                        btn.Interactable(bch.m_bSelectable);                        
                    }
                    if( i == m_CharacterPanel ) {
                        btn.SetAnimeForm(CButton.EAnimeForm.Switch);
                        btn.SetSwitch(true);
                    } else {
                        btn.SetSwitch(false);
                    }
                }
            }
            //サムネイル
            {
                UnityEngine.Transform tarObj = m_GraphicVoiceUI.transform.Find("Viewport/Content/Content_Thumbnail_List").Find("Content_Panel");
                int fc = tarObj.childCount;
                foreach( Transform tr in tarObj ) {
                    tr.gameObject.SetActive(false);
                }
                for( int i=0; i<m_lstChrThumb.Count; i++ ) {
                    // Thumbnail slots are filled the same way as the panels, from m_lstChrThumb.
                    GameObject go = i < fc ? tarObj.GetChild(i).gameObject : UnityEngine.Object.Instantiate(tarObj.GetChild(1),tarObj).gameObject;
                    go.SetActive(false);
                }
                m_lstThumbBtn.Clear();
                for( int i=0; i<m_lstChrThumb.Count; i++ ) {
                    CBattieCharacter bch = m_lstChrThumb[i];
                    GameObject go = tarObj.GetChild(i).gameObject;
                    go.name = bch.m_strSetID;
                    go.SetActive(true);
                    //サムネイルの変更
                    if( bch.m_bSkin ) {
                        string strFileName = bch.m_strSkinImage + "/" + bch.m_strSkinImage + "_icon.png";
                        go.transform.Find("CharaPanel/Tex_Character").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate(
                            strFileName ,
                            sysdef.EAssetBundleType.Character_Icon ,
                            0.5f,0.5f,1.0f );
                    } else {
                        string strFileName = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon,m_Param.m_strID,bch.m_Rebuild,0);
                        go.transform.Find("CharaPanel/Tex_Character").gameObject.GetComponent<unityengine.UI.Image>().sprite = cresource.LoadSpriteCreate(
                            strFileName ,
                            sysdef.EAssetBundleType.Character_Icon ,
                            0.5f,0.5f,1.0f );
                    }
                    go.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    CButton btn = m_BtnCtr.AddButton(go.name,go,_PushThumbnailButton);
                    string str;
                    if( bch.m_bSkin) {
                        str = bch.m_strSkinName;
                    } else {
                        // A stage at the maximum rebuild shows a final-stage label instead of its
                        // numeral label.
                        str = ( bch.m_Rebuild == m_Param.m_RebuildMax ) ? "最終段階" : ("第" + strStep[i] + "段階");
                    }
                    btn.m_GameObj.transform.Find("Mode/Text_Mode").gameObject.GetComponent<TextMeshProUGUI>().text =  str;
                    m_lstThumbBtn.Add( btn );
                }
                // The thumbnail choice is not clamped here. Buttons apply the same lock rules as
                // the panels.
                m_CharacterThumbnailBefore =
                    m_CharacterThumbnail = m_Param.m_CharacterThumbnail;
                for( int i=0; i<m_lstThumbBtn.Count; i++ ) {
                    CButton btn = m_lstThumbBtn[i];
                    CBattieCharacter bch = m_lstChrThumb[i];
                    if( bch.m_bSkin ) {
                        btn.m_GameObj.SetActive(bch.m_bSelectable);
                        if( btn.m_GameObj.activeSelf == false ) {
                            continue;
                        }
                    } else {
                        btn.Interactable(bch.m_bSelectable);
                    }
                    if( i == m_CharacterThumbnail ) {
                        btn.SetAnimeForm(CButton.EAnimeForm.Switch);
                        btn.SetSwitch(true);
                    } else {
                        btn.SetSwitch(false);
                    }
                }
            }
        }

        private void SetVoiceUI()
        {
            // All voice buttons are dropped, and each section is rebuilt from m_lstVoiceRelease.
            m_VoiceBtnCtr.DelButtonAll();
            UnityEngine.Transform cVoiceSet = m_GraphicVoiceUI.transform.Find("Viewport/Content/Content_Voice_List");
            //ホーム
            UnityEngine.Transform cVoiceHome = cVoiceSet.Find("Content_Voice/Home");
            // Old entries are destroyed except the title. Each home voice then gets a play entry
            // keyed by voice ID, or a lock entry with its condition.
            foreach( UnityEngine.Transform tr in cVoiceHome ) {
                if( tr.name != "Title" ) {
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
            foreach( var vr in m_Param.m_lstVoiceRelease ) {
                if( vr.IsHome() == false ) {
                    continue;
                }
                if( vr.m_bRelease ) {
                    GameObject voiceComponent = cresource.LoadPrefab("Content_Voice_Category.prefab" ,vr.m_Data.m_sID ,cVoiceHome ,sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Voice_Category").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sName;
                    GameObject voiceButton = voiceComponent.transform.Find("Btn_Play").gameObject;
                    voiceButton.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    m_VoiceBtnCtr.AddButton(vr.m_Data.m_sID,voiceButton,_PushVoiceButton);
                } else {
                    GameObject voiceComponent = cresource.LoadPrefab(
                        "Content_Voice_Lock.prefab" ,
                        "Content_Voice_Lock" ,
                        cVoiceHome ,
                        sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sRelCondText;
                }
            }
            //バトル
            UnityEngine.Transform cVoiceBtl = cVoiceSet.Find("Content_Voice/Battle");
            // The battle section is moved to the first position, ahead of home.
            cVoiceBtl.SetSiblingIndex(0);
            foreach( UnityEngine.Transform tr in cVoiceBtl ) {
                if( tr.name != "Title" ) {
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
            foreach( var vr in m_Param.m_lstVoiceRelease ) {
                if( vr.IsBattle() == false ) {
                    continue;
                }
                if( vr.m_bRelease ) {
                    GameObject voiceComponent = cresource.LoadPrefab("Content_Voice_Category.prefab" ,vr.m_Data.m_sID ,cVoiceBtl ,sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Voice_Category").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sName;
                    GameObject voiceButton = voiceComponent.transform.Find("Btn_Play").gameObject;
                    voiceButton.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    m_VoiceBtnCtr.AddButton(vr.m_Data.m_sID,voiceButton,_PushVoiceButton);
                } else {
                    GameObject voiceComponent = cresource.LoadPrefab(
                        "Content_Voice_Lock.prefab" ,
                        "Content_Voice_Lock" ,
                        cVoiceBtl ,
                        sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sRelCondText;
                }
            }
            //強化時ボイス
            UnityEngine.Transform cVoiceEnh = cVoiceSet.Find("Content_Voice/Enhance");
            // A missing Enhance section ends the method, so Other is then skipped as well.
            if ( cVoiceEnh == null )
                return ;
            foreach( UnityEngine.Transform tr in cVoiceEnh ) {
                if( tr.name != "Title" ) {
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
            foreach( var vr in m_Param.m_lstVoiceRelease ) {
                if( vr.IsEnhance() == false ) {
                    continue;
                }
                if( vr.m_bRelease ) {
                    GameObject voiceComponent = cresource.LoadPrefab("Content_Voice_Category.prefab" ,vr.m_Data.m_sID ,cVoiceEnh ,sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Voice_Category").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sName;
                    GameObject voiceButton = voiceComponent.transform.Find("Btn_Play").gameObject;
                    voiceButton.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    m_VoiceBtnCtr.AddButton(vr.m_Data.m_sID,voiceButton,_PushVoiceButton);
                } else {
                    GameObject voiceComponent = cresource.LoadPrefab(
                        "Content_Voice_Lock.prefab" ,
                        "Content_Voice_Lock" ,
                        cVoiceEnh ,
                        sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sRelCondText;
                }
            }
            //その他ボイス
            UnityEngine.Transform cVoiceOther = cVoiceSet.Find("Content_Voice/Other");
            if ( cVoiceOther ==null )
                return ;
            foreach( UnityEngine.Transform tr in cVoiceOther ) {
                if( tr.name != "Title" ) {
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
            foreach( var vr in m_Param.m_lstVoiceRelease ) {
                if( vr.IsOther() == false ) {
                    continue;
                }
                if( vr.m_bRelease ) {
                    GameObject voiceComponent = cresource.LoadPrefab("Content_Voice_Category.prefab" ,vr.m_Data.m_sID ,cVoiceOther ,sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Voice_Category").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sName;
                    GameObject voiceButton = voiceComponent.transform.Find("Btn_Play").gameObject;
                    voiceButton.GetComponent<unityengine.UI.Button>().transition = unityengine.UI.Selectable.Transition.Animation;
                    m_VoiceBtnCtr.AddButton(vr.m_Data.m_sID,voiceButton,_PushVoiceButton);
                } else {
                    GameObject voiceComponent = cresource.LoadPrefab(
                        "Content_Voice_Lock.prefab" ,
                        "Content_Voice_Lock" ,
                        cVoiceOther ,
                        sysdef.EAssetBundleType.UI_Chara_Info);
                    voiceComponent.transform.Find("Base/Text_Unlock").gameObject.GetComponent<TextMeshProUGUI>().text = vr.m_Data.m_sRelCondText;
                }
            }            
        }
        /// <summary>
        /// spine　作成(UGUI用)
        /// </summary>
        /// <param name="t">親になるTransform</param>
        /// <param name="str_id">キャラクターセットID</param>
        /// <param name="unit">コールバック用ユニット</param>
        private GameObject CreateSpine( UnityEngine.Transform t , string str_id , string str_base_id , ref Galvarex.Unit.CAllyUnit unit , int heroine)
        {
            // The unit loads its Spine under t. The body is expected as a child named by the set
            // ID; if it is absent, null is returned and the caller drops the unit.
            unit = new Galvarex.Unit.CAllyUnit(
                str_id,
                str_base_id,
                false,
                heroine
            );
            unit.LoadSpine(t);
            Transform bodyTransform = t.Find(str_id);
            if(bodyTransform!=null) {
                GameObject go = bodyTransform.gameObject;
                SetupSpineForUGUI(go);
                UnityEngine.RectTransform rt = go.GetComponent<unityengine.RectTransform>();
                // Fixed scale and offset place the body inside the image area.
                rt.localScale = new unityengine.Vector3(0.7f,0.7f,0.7f);
                rt.anchoredPosition3D = new unityengine.Vector3(0.0f, -256.0f, 0.0f);
                return go;
            }
            return null;
        }

        /// <summary>
        /// SpineをUGUI用に変換する
        /// </summary>
        /// <param name="spine">Spineのゲームオブジェクト</param>
        private void SetupSpineForUGUI(UnityEngine.GameObject spine)
        {
            // Only an object with SkeletonAnimation is converted. It gets a SkeletonGraphic from
            // the same data asset, its mesh renderer is disabled, and "idle_a" loops on track 0.
            Spine.Unity.SkeletonAnimation orignal = spine.GetComponent<Spine.Unity.SkeletonAnimation>();
            if( orignal != null ) {
                Spine.Unity.SkeletonGraphic converted = Spine.Unity.SkeletonGraphic.AddSkeletonGraphicComponent(spine, orignal.skeletonDataAsset, null);
                spine.GetComponent<MeshRenderer>().enabled = false;
                converted.AnimationState.SetAnimation(0 , "idle_a", true);
            }
        }
        /// <summary>
        /// キャラクターボイスの情報を設定する
        /// </summary>
        private IEnumerator SetCharacterVoiceRelease()
        {
            // If the graphic/voice button's trigger is disabled, no request is made and the flag
            // at the end is set at once.
            if( m_BtnCtr.GetButtonObj(m_strGraphicVoiceBtn).GetComponent<CButtonTrigger>().enabled ) {
                dbgMeasure("coroutine start.");
                CFade.FadeOut(Color.black,0.0f);
                yield return new WaitWhile(()=>CNetworkRequest.isStatusConnecting);
                // Any error ends the coroutine with the gate flag set, so the screen still fades
                // in and back still works.
                if( CNetworkRequest.isStatusError ) {
                    m_bStartCoroutineEnd = true;
                    yield break;
                }
                // Recording the possession ID here is what lets _SetNetworkRequest send image
                // choices later.
                m_PossessionID= m_Param.m_PossessionID;
                // The release request is sent only when the character has voice IDs.
                if( m_Param.m_lstVoiceID.Count != 0 ) {
                    CNetworkRequest.ReqApiCharacterVoiceRelease( m_Param.m_strID );
                }
                while( CNetworkRequest.isStatusConnecting ) {
                    CFade.FadeOut(Color.black,0.0f);
                    yield return null;
                }
                if( CNetworkRequest.isStatusError ) {
                    m_bStartCoroutineEnd = true;
                    yield break;
                }
                // This coroutine starts before Start assigns the graphic/voice panel, so it waits
                // for that before building the voice list.
                while( m_GraphicVoiceUI == null ) {
                    CFade.FadeOut(Color.black,0.0f);
                    yield return null;
                }
                SetVoiceUI();
                dbgMeasure("coroutine end.");
            }
            m_bStartCoroutineEnd = true;
        }

        
        /// <summary>
        /// キャラクターボイスの情報を設定する
        /// </summary>
        public static void SetResponse( JsonNode i_Json )
        {
            // Rebuilds the parameter's voice release list from the "voice_release" array. An empty
            // array leaves the list empty.
            m_Param.m_lstVoiceRelease.Clear();
            int nVoiceReleaseMax = jsonctr.GetListCount(i_Json , "voice_release") ;
            if( nVoiceReleaseMax != 0 )
            {
                JsonNode release_node = i_Json["voice_release"];
                for( int i = 0; i < nVoiceReleaseMax; i++ ) {
                    CCharacters.CParameter.CVoiceRelease vr = new CCharacters.CParameter.CVoiceRelease(release_node[i]);
                    // Entries whose ID is not in the character's voice ID list are skipped.
                    if( m_Param.m_lstVoiceID.IndexOf(vr.m_strID) == -1 ) {
                        continue;
                    }
                    m_Param.m_lstVoiceRelease.Add( vr );
                }
                // The list is sorted by category first and then by display priority, and List.Sort
                // does not keep the order of equal entries.
                m_Param.m_lstVoiceRelease.Sort(CompareVoice);
            }
        }

        static int CompareVoice( CCharacters.CParameter.CVoiceRelease a , CCharacters.CParameter.CVoiceRelease b )
        {
            // With equal category priority, display priority decides. (1,5) against (1,3) returns
            // 2, so b sorts first.
            int ret = a.m_CategoryPriority - b.m_CategoryPriority;
            if( ret != 0 ) {
                return ret;
            }
            return a.m_Data.m_iDispPriority - b.m_Data.m_iDispPriority;
        }

        /// <summary>
        /// One battle look or thumbnail entry. m_Index is its slot in the step array, m_Rebuild is
        /// set only for base stages, and the skin fields are set only for skins.
        /// </summary>
        public class CBattieCharacter
        {
            public int m_Index;
            public bool m_bSkin;
            public string m_strSetID;
            public bool m_bSelectable;
            public string m_strSkinName;
            public int m_Rebuild;
            public string m_strSkinImage;
        }

        /// <summary>
        /// A handle of -1 means no voice is playing, and m_Button is the button switched on for the
        /// voice that is playing.
        /// </summary>
        public class CVoice
        {
            public CButton m_Button;
            public long m_Handle = -1;
            public CVoice()
            {
                m_Handle = -1;
                m_Button = null;
            }
        }        
    }
}
