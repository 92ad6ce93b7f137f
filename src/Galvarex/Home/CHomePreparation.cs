/*
 * Runs the party preparation screen shown before a battle. One of the two static SceneSetting
 * overloads stores the support or fixed-party choice in static fields and registers a Preparation
 * sub-mode. That sub-mode's coroutine refreshes party data from the server and then runs the
 * stored fade-out callback. Once the component starts, it loads the screen prefabs and routes
 * every registered button press through _PushButton by key. It also recomputes the party cost
 * every frame. Static wrappers forward to the instance held in m_Instance; starting a battle
 * requires the cost and empty-party check, then the AP check, then a save of changed parties
 * before CHome.SetBattleSceneData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using UnityEngine;
using TMPro;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Object = UnityEngine.Object;
using Text = UnityEngine.UI.Text;
using Obdanor.Feature;
using Galvarex.Home;

namespace Galvarex.Home {
  public class CHomePreparation : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake and cleared by that same instance in OnDestroy; every static wrapper
    /// below checks it before forwarding, so calls made while no screen exists fall back to a
    /// default result instead of throwing.
    /// </summary>
    public static CHomePreparation m_Instance = null;
    /// <summary>
    /// Chosen by which SceneSetting overload ran. It switches cost calculation, the empty-party
    /// check, button enabling and the battle-start save between CFixedParty.m_Info and
    /// CGameWork.m_PartyData.
    /// </summary>
    public static bool m_bFixedParty; //固定パーティかどうか
    public static bool m_bSupportSkillLv1; //Lv1スキルかどうかのフラグ
    public static CHomeSupport.EType m_SupportUserType; //サポートユーザーのタイプ
    public static bool m_bSupportSecret; //シークレットかどうかのフラグ
    
    /// <summary>
    /// Used both for the first-boot check in Start and for the guide button, so both open the same
    /// guide window.
    /// </summary>
    public const string GUIDE_ID = "guide_party";

    
    /// <summary>
    /// Keys compared against CButton.m_Key in _PushButton to pick a handler; each must be distinct
    /// from the others, except where one key is shared on purpose.
    /// </summary>
    public const string BattleStartBtnKey = "BattleStartBtnKey";
    public const string ChangelocationBtnKey = "ChangelocationBtnKey";
    public const string StatusBtnKey = "StatusBtnKey";
    public const string OrganizationBtnKey = "OrganizationBtnKey";
    private const string GuideBtnKey = "GuideBtnKey";
    private const string EnemyBtnKey = "EnemyBtnKey";
    private const string BonusBtnKey = "BonusBtnKey";
    private const string DiagramBtnKey = "DiagramBtnKey";
    /// <summary>
    /// Shared by every enemy type button created in _CompatibilityInitialize; those buttons are
    /// told apart by the integer parameter set on each.
    /// </summary>
    private const string EnemyTypeBtnKey = "EnemyTypeBtnKey";
    private const string BackBtnKey = "BackBtnKey";

    /// <summary>
    /// Filled by _CompatibilityInitialize in the same order as the buttons, so a button's integer
    /// parameter is its index here.
    /// </summary>
    private List<CCommonUI.CEnemyType> m_EnemyTypeList = new List<CCommonUI.CEnemyType>();

    [SerializeField]private Transform m_BgCanvas = default;
    
    [SerializeField]private Transform m_BaseCanvas = default;

    [SerializeField]private Transform m_SafeArea = default;

    //(マスター)
    private Transform m_BgObj = default; //背景
    private Transform m_PreparationTrans = default; //準備画面
    private GameObject m_BackBtnObj = default;
    private GameObject m_EnemyInfoObj = default;
    private GameObject m_BonusInfoObj = default;
    /// <summary>
    /// Child canvases added to the placement change and status buttons so those two can be lifted
    /// above other UI through SetBtnCanvasPriority.
    /// </summary>
    private Canvas m_ChangelocationBtnCanvas = default;
    private Canvas m_StatusBtnCanvas = default;
    /// <summary>
    /// Rewritten every frame by SetCost with the current party cost and a colour showing whether it
    /// exceeds the player's cap.
    /// </summary>
    private TextMeshProUGUI m_CostTmp = default;

    //営業円_エキスパンション
    private DEventMotherData m_EventMotherData = default;
    /// <summary>
    /// The four header texts below are cleared to empty in Start.
    /// </summary>
    private bool m_bEventBonusDraw = false;
    private TextMeshProUGUI m_bHeaderEventBonusText1 = default;
    private TextMeshProUGUI m_bHeaderEventBonusNumber1 = default;
    private TextMeshProUGUI m_bHeaderEventBonusText2 = default;
    private TextMeshProUGUI m_bHeaderEventBonusNumber2 = default;

    //ガイド制御
    public bool m_bGuideOpen = false;

    //サポートキャラのインデックス
    private static int m_SupportIndex = 0;
    /// <summary>
    /// The support fields below are written only by the first SceneSetting overload.
    /// StartNetworkRequest reads them to fill guest support slots, and the fixed-party overload
    /// leaves them unchanged.
    /// </summary>
    private static string m_SupportType;
    private static CCharacters.CParameter m_SupportCharaParam = null;
    private static CFragments.CParameter m_SupportFragmentParam = null;

    /// <summary>
    /// Stored by both SceneSetting overloads and invoked at the end of whichever network coroutine
    /// the sub-mode runs.
    /// </summary>
    private static CHomeMode.ModeChangeCallBack_Coroutine m_SceneSettingEndCallBack;

    /// <summary>
    /// None means no check was made (no instance, or a mode coroutine was running); Error means the
    /// cost or empty-party check failed; OK means both passed.
    /// </summary>
    public enum ErrorResult
    {
      None,
      Error,
      OK
    }

    private enum Seq
    {
      Main,
      Tutorial
    }

    /// <summary>
    /// Holds every button on this screen; Start registers them and Update drives it each frame.
    /// </summary>
    CButtonCtr m_BtnCtr = new CButtonCtr();

    /// <summary>
    /// Set by TutorialCoroutine so a normal press on the battle start button does nothing while the
    /// tutorial handles that press itself.
    /// </summary>
    private bool m_TutorialPlaying = false;

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 準備画面シーンセッティング
    /// </summary>
    //---------------------------------------------------------------------------------
    public static void SceneSetting(int i_Index, bool i_bSupportSkillLv1, string i_SupportType, bool i_bSupportSecret, CCharacters.CParameter i_SupportCharaParam, CFragments.CParameter i_SupportFragmentParam, CHomeSupport.EType i_SupportUserType, CHomeMode.ModeChangeCallBack_Coroutine i_FadeOutEndCallBack, CHomeMode.ModeChangeCallBack_Coroutine i_ReturnCallBack)
    {
      // The normal-party path: clearing the fixed flag makes cost, empty checks and battle start
      // use the player's own party data.
      CHomePreparation.m_bFixedParty = false;

      m_SupportIndex = i_Index;
      m_bSupportSkillLv1 = i_bSupportSkillLv1;
      m_SupportType = i_SupportType;
      m_bSupportSecret = i_bSupportSecret;
      m_SupportCharaParam = i_SupportCharaParam;
      m_SupportFragmentParam = i_SupportFragmentParam;
      m_SupportUserType = i_SupportUserType;

      m_SceneSettingEndCallBack = i_FadeOutEndCallBack;
      // StartNetworkRequest is handed to the Preparation sub-mode, so party data is fetched and
      // support slots are patched before the fade-out callback runs.
      CHomeMode.AddSubMode(CHomeMode.EMode.Preparation, StartNetworkRequest, null, i_ReturnCallBack); 
    }
    
    //---------------------------------------------------------------------------------
    /// <summary>
    /// パーティ固定クエスト用のシーンセッティング
    /// </summary>
    //---------------------------------------------------------------------------------
    public static void SceneSetting(CHomeMode.ModeChangeCallBack_Coroutine i_FadeOutEndCallBack, CHomeMode.ModeChangeCallBack_Coroutine i_ReturnCallBack, int i_Flag = 0)
    {
      // The fixed-party path: the support flags are reset, but the support index and parameters
      // from an earlier call are left as they were.
      m_bFixedParty = true;

      m_bSupportSkillLv1 = false;
      m_bSupportSecret = false;

      m_SceneSettingEndCallBack = i_FadeOutEndCallBack;
      // StartNetworkRequestFixParty is registered so the fixed members are fetched and
      // CFixedParty.m_Info is built before the screen's Start reads it.
      CHomeMode.AddSubMode(CHomeMode.EMode.Preparation, StartNetworkRequestFixParty, null, i_ReturnCallBack);
    }
    

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 現在パーティ取得のネットワークリクエスト
    /// </summary>
    //---------------------------------------------------------------------------------
    private static IEnumerator StartNetworkRequest(CHomeMode.CParamater i_Paramater)
    {
      // 接続が終わるのを待つ
      yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

      // The wait before the request avoids overlapping a running connection. The wait after it
      // makes the loop below read party data only once the request has finished.
      CNetworkRequest.ReqApiPartyGets(); //パーティ取得

      // 接続が終わるのを待つ
      yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

      // Every party, not just the current one, gets the chosen support written into each of its 7
      // guest support slots, so switching parties on this screen shows the same support.
      for (int PartyNo = 0; PartyNo < CGameDefine.PARTY_MAX; PartyNo++)
      {
        CPartyData PartyData = CGameWork.m_PartyData[PartyNo];

        for (int Pos = 0; Pos < 7; Pos++)
        {
          if (PartyData.m_Formation[Pos].IsGuestSupport())
          {
            if (m_SupportCharaParam != null)
            {
              // The owner ID is looked up by the support character's possession ID; if no guest
              // entry matches, the owner ID is left empty.
              CSupportGuestUsers.CParameter MainParam = CSupportGuestUsers.GetMainParam_ByCharaPossID(m_SupportCharaParam.m_PossessionID);

              PartyData.m_Formation[Pos].m_OwnerID = (MainParam != null) ? MainParam.m_OwnerID : "";

              //サポートのキャラIDとフラグIDの反映
              PartyData.m_Formation[Pos].m_ChrPossID = (m_SupportCharaParam != null) ? m_SupportCharaParam.m_PossessionID : "";
              PartyData.m_Formation[Pos].m_FrgPossID = (m_SupportFragmentParam != null) ? m_SupportFragmentParam.m_PossessionID : "";
              PartyData.m_Formation[Pos].m_SupportType = m_SupportType;
            }
            else //サポートキャラがいない場合はサポート枠を空にする
            {
              // With no support chosen, all four slot fields are emptied so no earlier support
              // stays in the slot.
              PartyData.m_Formation[Pos].m_OwnerID = "";
              PartyData.m_Formation[Pos].m_ChrPossID = "";
              PartyData.m_Formation[Pos].m_FrgPossID = "";
              PartyData.m_Formation[Pos].m_SupportType = "";
            }
          }
        }
      }

      // A new parameter object is passed to the callback rather than the one this coroutine
      // received.
      if (m_SceneSettingEndCallBack != null)
      {
        CHomeMode.CParamater Paramater = new CHomeMode.CParamater();
        yield return m_SceneSettingEndCallBack.Invoke(Paramater);
      }
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 現在パーティ取得のネットワークリクエスト（パーティ固定クエスト）
    /// </summary>
    //---------------------------------------------------------------------------------
    private static IEnumerator StartNetworkRequestFixParty(CHomeMode.CParamater i_Paramater)
    {
      // Parallel lists: fixed_chr_list holds the character IDs to request and fixed_index_list the
      // party slot each came from. For example, IDs in slots 0 and 3 give [id0, id3] and [0, 3],
      // and SetFixedPartyData later puts m_ListParam[0] into slot 0 and m_ListParam[1] into slot
      // 3.
      List<string> fixed_chr_list = new List<string>();
      List<int> fixed_index_list = new List<int>();
      
      DQuestFixedPartyData fixed_party_data = DQuestFixedParty.GetData(DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID).m_sAdmCrePartyID);
      for (int n = 0; n < fixed_party_data.m_Party.Length; n++)
      {
        string ID = fixed_party_data.m_Party[n].m_sCharacter;
        if (!string.IsNullOrEmpty(ID))
        {
          fixed_chr_list.Add(ID);
          fixed_index_list.Add(n);
        }
      }
      
      //CFixedPartyは固定パーティ情報更新用、CFixedParty.m_ListParamは固定パーティ情報取得用のそれぞれリストになっている
      //情報更新が必要なキャラを、CFixedParty.m_ListParamのインデックスと紐付けるために2つリストを用意した
      CFixedParty.Reset();
      
      // With no character IDs the request is skipped, but SetFixedPartyData still runs, so every
      // slot gets an empty parameter apart from the heroine frame.
      if(fixed_chr_list.Count != 0)
      {
        // 接続が終わるのを待つ
        yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

        CNetworkRequest.ReqApiQuestFixed(fixed_chr_list.ToArray()); //パーティ取得

        // 接続が終わるのを待つ
        yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
      }

      //最新状態に更新された、パーティメンバー情報取得
      SetFixedPartyData(fixed_index_list);

      if (m_SceneSettingEndCallBack != null)
      {
        CHomeMode.CParamater Paramater = new CHomeMode.CParamater();
        yield return m_SceneSettingEndCallBack.Invoke(Paramater);
      }
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 固定パーティで出す予定のキャラ情報をセッティング
    /// </summary>
    //---------------------------------------------------------------------------------
    private static void SetFixedPartyData(List<int> i_IndexList)
    {
      // Rebuilds CFixedParty.m_Info from scratch with 7 formations, each starting with an empty
      // parameter and the frame type from master data.
      DQuestBattleData quest_battle_data = DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID);
      DQuestFixedPartyData fixed_party_data = DQuestFixedParty.GetData(quest_battle_data.m_sAdmCrePartyID);
      CFixedParty.m_Info = new CFixedParty.CInformation();
      CFixedParty.m_Info.m_Formation = new CFixedParty.CFormation[7];
      
      //CFixedParty.CFormation初期化
      for (int n = 0; n < 7; n++)
      {
        CFixedParty.CFormation formation = new CFixedParty.CFormation();
        formation.m_Parameter = new CFixedParty.CParameter();
        // Reads index n for n from 0 to 6, so the fixed party master data must have at least seven
        // entries.
        formation.m_FrameType = fixed_party_data.m_Party[n].m_sFrameSelect;
        
        CFixedParty.m_Info.m_Formation[n] = formation;
      }
        
      //キャラが取得できたキャラ分情報セット
      for (int n = 0; n < i_IndexList.Count; n++)
      {
        // Relies on m_ListParam holding the fetched members in the same order they were requested,
        // with at least as many entries as there are indices.
        CFixedParty.m_Info.m_Formation[i_IndexList[n]].m_Parameter = CFixedParty.m_ListParam[n];
      }

      for (int n = 0; n < 7; n++)
      {
        CFixedParty.CFormation formation = CFixedParty.m_Info.m_Formation[n];
        // A heroine frame gets the heroine character even if the request filled that slot, because
        // this loop runs after the fetched members are placed.
        if (formation.m_FrameType == DQuestDefine.FIX_FRAME_USER_ENDE)
        {
          formation.m_Parameter.m_Character = CCharacters.GetHeroine();
        }
      }

      // The equip flag becomes true only when the battle's m_sHeroSkillOff field equals "OFF"
      // exactly (a case-sensitive comparison); then the player's hero fragments are searched.
      CFixedParty.m_Info.m_bHeroFragmentEquip = quest_battle_data.m_sHeroSkillOff == "OFF";

      if (CFixedParty.m_Info.m_bHeroFragmentEquip)
      {
        //ヒロイン専用装備を探す
        CHeroFragment hero_fragment = CGameWork.m_HeroFragments.Find(a => a.m_Data.m_sID == "gfr_001");

        // On a match the flag stays true with that possession ID, and the return skips the reset
        // below. With no match the flag is cleared and the ID emptied.
        if (hero_fragment != null)
        {
          //見つけたらフラグにIDセット
          CFixedParty.m_Info.m_HeroFragmentID = hero_fragment.m_PossessionID;
          return;
        }

        CFixedParty.m_Info.m_bHeroFragmentEquip = false;
        CFixedParty.m_Info.m_HeroFragmentID = "";
      }
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 起動時に一回だけ呼び出される
    /// </summary>
    //---------------------------------------------------------------------------------
    private void Awake()
    {
      // A second instance destroys only this component, not its GameObject, and leaves the
      // existing m_Instance in place.
      if (m_Instance != null)
      {
        Object.Destroy(this);
        return;
      }
      m_Instance = this;
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// シーン開放時に呼び出される
    /// </summary>
    //---------------------------------------------------------------------------------
    private void OnDestroy()
    {
      // The identity check keeps a destroyed duplicate from clearing the live instance.
      if (m_Instance == this) m_Instance = null;
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// (マスター) 初期化（起動時に呼び出される）
    /// </summary>
    //---------------------------------------------------------------------------------
    private void Start()
    {
      // The background and base canvases get fixed home-party priorities so this screen draws in a
      // known layer order.
      CCanvasOrder.SetPriority(m_BgCanvas, CCanvasOrder.EPriority.Home_Party_Bg);
      CCanvasOrder.SetPriority(m_BaseCanvas, CCanvasOrder.EPriority.Home_Party_Base);

      CHome.SetMenuBtnPosition(new Vector2(8f, -8f));

      //背景生成
      m_BgObj = CResource.LoadPrefabTrans("BG_Filter.prefab", "BG_Filter", m_BgCanvas, UtDefine.EAssetBundleType.UI_Common);
      m_BgObj.GetComponent<UnityEngine.UI.Image>().color = Color.white;

      // The child paths found below must exist in this prefab: Transform.Find returns null for a
      // missing path, and the following .gameObject access would then throw.
      m_PreparationTrans = CResource.LoadPrefabTrans("BattlePreparation/Battle_Preparation.prefab", "Battle_Preparation", m_SafeArea, UtDefine.EAssetBundleType.UI_Battle);
      m_EnemyInfoObj = m_PreparationTrans.Find("Header/Info_Enemy").gameObject;
      m_BonusInfoObj = m_PreparationTrans.Find("Header/Info_Bonus").gameObject;
      // Both button canvases start at sort order 1001 and can later be changed together through
      // SetBtnCanvasPriority.
      m_ChangelocationBtnCanvas = CGameObjCtr.AddChildCanvas(m_PreparationTrans.Find("Btn_Preparation/Btn_Changelocation").gameObject, 1001, true);
      m_StatusBtnCanvas = CGameObjCtr.AddChildCanvas(m_PreparationTrans.Find("Btn_Preparation/Btn_Status").gameObject, 1001, true);

      m_BackBtnObj = CResource.LoadPrefab("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", m_SafeArea, UtDefine.EAssetBundleType.UI_Common);

      // The controller is set up on the base canvas RectTransform before any button is added.
      m_BtnCtr.Initialize(m_BaseCanvas.GetComponent<RectTransform>());

      Transform TempTrans = null;
      CButton Btn = null;

      //戦闘開始
      TempTrans = m_PreparationTrans.Find("Btn_Start");
      // Every button below uses _PushButton as its callback; the key passed here is what
      // _PushButton matches on.
      m_BtnCtr.AddButton(BattleStartBtnKey, TempTrans.gameObject, _PushButton);

      //編成
      TempTrans = m_PreparationTrans.Find("Btn_Preparation/Btn_Changelocation");
      Btn = m_BtnCtr.AddButton(ChangelocationBtnKey, TempTrans.gameObject, _PushButton);
      // In Switch form the button keeps an on/off state, which _PushButton reads through
      // m_bButtonSwitch to turn placement change on or off.
      Btn.SetAnimeForm(CButton.EAnimeForm.Switch);

      if (m_bFixedParty)
      {
        // Counts CBS frames in CFixedParty.m_Info, which the fixed-party coroutine built before
        // this runs. With zero or one such frame there is nothing to swap, so placement change is
        // disabled; two or more leave it enabled.
        int cbsFrameNum = 0;
        //固定パーティの場合、CBSフレームが１つかどうか
        foreach (var formation in CFixedParty.m_Info.m_Formation)
        {
          if (formation.m_FrameType == DQuestDefine.FIX_FRAME_CBS_FRAME)
            ++cbsFrameNum;
        }
        
        //1つ以下の場合、配置変更を押せなくする
        if (cbsFrameNum <= 1)
          Btn.Interactable(false);
      }

      //総合ステータス
      TempTrans = m_PreparationTrans.Find("Btn_Preparation/Btn_Status");
      Btn = m_BtnCtr.AddButton(StatusBtnKey, TempTrans.gameObject, _PushButton);
      Btn.SetAnimeForm(CButton.EAnimeForm.Switch);

      //一部編成
      TempTrans = m_PreparationTrans.Find("Btn_Preparation/Btn_Organization");
      Btn = m_BtnCtr.AddButton(OrganizationBtnKey, TempTrans.gameObject, _PushButton);

      if (m_bFixedParty)
      {
        // A fixed party cannot be reorganised, so the organisation button is disabled.
        Btn.Interactable(false);
      }

      //エネミー情報
      TempTrans = m_PreparationTrans.Find("Header/Info_Enemy/Btn_Enemy");
      Btn = m_BtnCtr.AddButton(EnemyBtnKey, TempTrans.gameObject, _PushButton);

      //【営業円エキスパンション】
      m_EventMotherData = CEvent.GetEventMotherDataForQuestGroup(CGameWork.m_BattleData.m_QuestGroupID);

      //編成画面ではボタン非表示
      Btn.Enable(false);

      //ボーナス情報
      TempTrans = m_PreparationTrans.Find("Header/Info_Bonus/Btn_Bonus");
      Btn = m_BtnCtr.AddButton(BonusBtnKey, TempTrans.gameObject, _PushButton);

      //ガイド
      TempTrans = m_PreparationTrans.Find("Header/Btn_Guide");
      m_BtnCtr.AddButton(GuideBtnKey, TempTrans.gameObject, _PushButton);

      //初回起動時にガイドウィンドウを開く
      if (CGuideWindow.IsFirstBoot(GUIDE_ID))
        CGuideWindow.Create(GUIDE_ID);

      //相関図
      TempTrans = m_PreparationTrans.Find("Header/Info_Enemy/Btn_CorrelationDiagram");
      Btn = m_BtnCtr.AddButton(DiagramBtnKey, TempTrans.gameObject, _PushButton);

      //戻るボタン
      Btn = m_BtnCtr.AddButton(BackBtnKey, m_BackBtnObj, _PushButton);
      // The Android back key calls _OnBack directly, so it runs the same checks as the back button
      // but without the cancel sound.
      Btn.SetAndroidBackKey(() => _OnBack());

      //総コスト表示
      TempTrans = m_PreparationTrans.Find("Panel_Cost/TotalCost/Text_TotalCost");
      // Shows the player's cost cap once; SetCost compares the party cost against the same
      // m_PartyCost value every frame.
      TempTrans.GetComponent<TextMeshProUGUI>().text = string.Format("{0}", CGameWork.m_PlayerData.m_PartyCost);
      //編成コスト表示
      TempTrans = m_PreparationTrans.Find("Panel_Cost/TotalCost/Text_OrganizationCost");
      m_CostTmp = TempTrans.GetComponent<TextMeshProUGUI>();

      //【営業円エキスパンション】
      m_bHeaderEventBonusText1 = m_PreparationTrans.Find("Header/Info_Bonus/Text_Bonus/Text_Content＿01").GetComponent<TextMeshProUGUI>();
      m_bHeaderEventBonusText1.text = "";
      m_bHeaderEventBonusNumber1 = m_PreparationTrans.Find("Header/Info_Bonus/Text_Bonus/Text_Content＿01/Text_Number").GetComponent<TextMeshProUGUI>();
      m_bHeaderEventBonusNumber1.text = "";
      m_bHeaderEventBonusText2 = m_PreparationTrans.Find("Header/Info_Bonus/Text_Bonus/Text_Content＿02").GetComponent<TextMeshProUGUI>();
      m_bHeaderEventBonusText2.text = "";
      m_bHeaderEventBonusNumber2 = m_PreparationTrans.Find("Header/Info_Bonus/Text_Bonus/Text_Content＿02/Text_Number").GetComponent<TextMeshProUGUI>();
      m_bHeaderEventBonusNumber2.text = "";

    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// パーティ準備画面更新
    /// </summary>
    //--------------------------------------------------------------------------------- 
    private void Update()
    {
      // Cost is recomputed every frame so the display follows party edits made by other screens
      // without any notification.
      m_BtnCtr.Update();

      SetCost();
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// コストの取得
    /// </summary>
    //---------------------------------------------------------------------------------
    private int GetNowCost()
    {
      // Always costs the currently selected party number, even in fixed mode, where CalcPartyCost
      // ignores the number.
      return CalcPartyCost(CGameWork.m_PartyNo);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// (マスター) コストの計算
    /// </summary>
    //---------------------------------------------------------------------------------
    private int CalcPartyCost(int i_PartyNo)
    {
      // Sums each present character's rarity cost plus its equipped fragment's cost; a fragment
      // counts only when its character exists. For example, a cost-5 character with a cost-3
      // fragment and a cost-4 character without one give 12.
      int Cost = 0;

      //パーティ編成モード
      {
        if (!CHomePreparation.m_bFixedParty)
        {
          CPartyData Party = CGameWork.m_PartyData[i_PartyNo];

          for (int i = 0; i < 7; i++)
          {
            CPartyData.CFormation Formation = Party.m_Formation[i];

            // Guest support characters add nothing to the party cost.
            if (Formation.IsGuestSupport()) continue;

            CCharacters.CParameter CharaParam = CCharacters.Get_ByPossID(Formation.m_ChrPossID);

            if (CharaParam != null)
            {
              Cost += CharaParam.m_RarityData.m_iCharaCost;

              // キャラが装備しているスキルコスト取得
              CFragments.CParameter FragmentParam = CFragments.Get_ByPossID(Formation.m_FrgPossID);

              if (FragmentParam != null)
              {
                Cost += FragmentParam.m_Cost;
              }
            }
          }
        }
        //固定パーティ
        else
        {
          for (int i = 0; i < 7; i++)
          {
            //追加枠の場合は考慮しない
            if (CFixedParty.m_Info.m_Formation[i].m_FrameType == DQuestDefine.FIX_FRAME_ADD_CHARA)
              continue;

            CCharacters.CParameter CharaParam = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Character;

            if (CharaParam != null)
            {
              Cost += CharaParam.m_RarityData.m_iCharaCost;

              // キャラが装備しているスキルコスト取得
              CFragments.CParameter FragmentParam = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Fragment;

              if (FragmentParam != null)
              {
                Cost += FragmentParam.m_Cost;
              }
            }
          }
        }
      }

      return Cost;
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// (マスター) コストの集計
    /// </summary>
    //---------------------------------------------------------------------------------
    private void SetCost()
    {
      // The text turns the first colour only when cost is strictly greater than the cap; equal to
      // the cap still counts as within. With a cap of 50, a cost of 50 keeps the normal colour and
      // 51 switches.
      int ParyCost = GetNowCost();
      m_CostTmp.text = string.Format("{0}", ParyCost);
      if (ParyCost > CGameWork.m_PlayerData.m_PartyCost)
      {
        m_CostTmp.color = new Color32(251, 62, 103, 255);
      }
      else
      {
        m_CostTmp.color = new Color32(30, 40, 98, 255);
      }
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// (マスター) パーティにキャラがいるかどうかのチェック
    /// </summary>
    //---------------------------------------------------------------------------------
    private bool CheckZeroParty(int i_PartyNo)
    {
      // In normal mode guest support slots are skipped, so a party holding only a support
      // character counts as empty. In fixed mode every slot with a character counts, added frames
      // included.
      int CharaCount = 0;

      // パーティ編成モード
      if (!CHomePreparation.m_bFixedParty)
      {
        CPartyData Party = CGameWork.m_PartyData[i_PartyNo];

        for (int i = 0; i < 7; i++)
        {
          CPartyData.CFormation Formation = Party.m_Formation[i];

          if (Formation.IsGuestSupport()) continue;

          if (CCharacters.Get_ByPossID(Formation.m_ChrPossID) != null) CharaCount++;
        }
      }
      // 固定パーティ
      else
      {
        for (int i = 0; i < 7; i++)
        {
          if (CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Character != null) CharaCount++;
        }
      }

      return (CharaCount == 0);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 敵タイプ表示
    /// </summary>
    //--------------------------------------------------------------------------------- 
    public static void CompatibilityInitialize()
    {
      // Builds the enemy type buttons in the header; it does nothing when no preparation screen
      // exists.
      if (m_Instance != null) m_Instance._CompatibilityInitialize();
    }
    private void _CompatibilityInitialize()
    {
      //配置変更の敵のタイプ表示
      List<(DCharacterTypeData Type, Transform Trans)> compatibilityData = CCommonUI.SetBattleInfo(m_PreparationTrans.Find("Header"), DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID), 3);
      for (int i = 0; i < compatibilityData.Count; i++)
      {
        CButton compatibilityBtn = m_BtnCtr.AddButton(EnemyTypeBtnKey, compatibilityData[i].Trans.gameObject, _PushButton);
        compatibilityBtn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
        compatibilityBtn.SetParamInt(i);

        m_EnemyTypeList.Add(new CCommonUI.CEnemyType() { m_Button = compatibilityBtn, m_TypeData = compatibilityData[i].Type });
      }
      // Index 0 is selected first, and the list is then passed on so the party setting screen
      // shows compatibility against that type.
      CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, 0);

      CHomePartySetting.UpdateTypeCompatibility(m_EnemyTypeList);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// コストオーバー、パーティに誰もいない場合
    /// </summary>
    //--------------------------------------------------------------------------------- 
    public static ErrorResult ErrorDialog(bool i_bOpen)
    {
      // Without an instance the result is None, so callers treat it as "no check made".
      if (m_Instance == null) return ErrorResult.None;
      return m_Instance._ErrorDialog(i_bOpen);
    }
    private ErrorResult _ErrorDialog(bool i_bOpen)
    {
      // While a CHomeMode coroutine runs, nothing is checked and None is returned. _OnBack then
      // returns true without leaving, and battle start does nothing.
      if (CHomeMode.m_CorotineExe) return ErrorResult.None;

      //コストオーバーダイアログ表示
      if (CalcPartyCost(CGameWork.m_PartyNo) > CGameWork.m_PlayerData.m_PartyCost)
      {
        // i_bOpen only controls whether a dialog appears, so the same check can be run silently;
        // the result is the same either way.
        if (i_bOpen) new CDialog(CDialog.EType.OK, CDialog.ETitle.CostOver, DSystemMessage.GetMessage("M0011_03"), null);
        return ErrorResult.Error;
      }
      //パーティに誰もいない場合
      else if (CheckZeroParty(CGameWork.m_PartyNo))
      {
        if (i_bOpen) new CDialog(CDialog.EType.OK, CDialog.ETitle.PartyError, DSystemMessage.GetMessage("M0011_04"), null);
        return ErrorResult.Error;
      }
      else
      {
        return ErrorResult.OK;
      }
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// APが足りない場合
    /// </summary>
    //--------------------------------------------------------------------------------- 
    private bool _ErrorDialog2()
    {
      // Returns true when the battle is blocked for lack of AP, after opening the AP recovery
      // sub-mode. For example, with 10 AP, a cost of 15 and m_Ignore 0, recovery opens and no
      // battle starts; any nonzero m_Ignore skips the check.
      int NowAp = CGameWork.m_PlayerData.m_Ap;
      DQuestBattleData QuestBattleData = DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID);
      int UseAp = CGameWork.GetBattleUseAp(DQuest.GetData(CGameWork.m_BattleData.m_QuestID), QuestBattleData);
      if (NowAp < UseAp && CGameWork.m_BattleData.m_Ignore == 0)
      {
        CHomeMode.AddSubMode(CHomeMode.EMode.APRecovery);
        return true;
      }
      return false;
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// UIの優先度変更
    /// </summary>
    //--------------------------------------------------------------------------------- 
    public static void SetBtnCanvasPriority(CCanvasOrder.EPriority i_Priority)
    {
      if (m_Instance != null) m_Instance._SetBtnCanvasPriority(i_Priority);
    }
    private void _SetBtnCanvasPriority(CCanvasOrder.EPriority i_Priority)
    {
      // Both button canvases get the same priority, so they stay layered together.
      CCanvasOrder.SetPriority(m_ChangelocationBtnCanvas, (int)i_Priority);
      CCanvasOrder.SetPriority(m_StatusBtnCanvas, (int)i_Priority);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// バトル開始コルーチン
    /// </summary>
    //--------------------------------------------------------------------------------- 
    private IEnumerator _BattleStartCoroutine()
    {
      // Taps are blocked before any request so no other button can change the parties while they
      // are being saved.
      CBtnTapNg.Set(true);

      // パーティ編成モード
      if (!m_bFixedParty)
      {
        // The current party goes first, followed by every other party CHomePartySetting reports as
        // changed. For example, with current party 2 and changes in parties 0 and 2, the list is
        // [2, 0].
        List<int> TargetParty = new List<int>();
        TargetParty.Add(CGameWork.m_PartyNo);
        for (int i = 0; i < CGameDefine.PARTY_MAX; i++)
        {
          if (CGameWork.m_PartyNo != i && CHomePartySetting.IsDataChange(i)) TargetParty.Add(i);
        }
        CNetworkRequest.Party[] SetParties = new CNetworkRequest.Party[TargetParty.Count];
        for (int i = 0; i < TargetParty.Count; i++)
        {
          int No = TargetParty[i];
          CPartyData Data = CGameWork.m_PartyData[No];
          SetParties[i] = new CNetworkRequest.Party() { m_No = No, m_Name = Data.m_Name, m_Formation = Data.m_Formation };
        }

        // 接続が終わるのを待つ
        yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

        // The current party number and the collected parties are sent in one request; the wait
        // after it lets the save finish before the battle scene data is set.
        CNetworkRequest.ReqApiPartySets(CGameWork.m_PartyNo, true, SetParties);        //チーム編成

        // 接続が終わるのを待つ
        yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
      }

      // Fixed parties skip the save entirely and go straight to setting up the battle scene with
      // the stored support index and flags.
      yield return CHome.SetBattleSceneData(m_SupportIndex, m_bFixedParty, m_bSupportSkillLv1);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 配置変更ボタンをOFFにする
    /// </summary>
    //--------------------------------------------------------------------------------- 
    public static void ChangelocationBtnOff()
    {
      if (m_Instance != null) m_Instance._ChangelocationBtnOff();
    }
    private void _ChangelocationBtnOff()
    {
      // Turns off only the button's switch state, without playing a sound.
      m_BtnCtr.GetButton(ChangelocationBtnKey).SetSwitch(false);
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// バトル開始
    /// </summary>
    //---------------------------------------------------------------------------------
    public static void CallBattleStart()
    {
      if (m_Instance != null)
      {
        m_Instance._CallBattleStart();
      }
    }
    private void _CallBattleStart()
    {
      //エラーダイアログを一回挟む->APエラーが出る
      if (_ErrorDialog(true) == ErrorResult.OK) //APチェック	
      {
        if (!_ErrorDialog2())
        {
          StartCoroutine(_BattleStartCoroutine());
          // Set right after starting the coroutine, which has already blocked taps on its first
          // step.
          CBtnTapNg.SetOneFrame();
        }
      }
    }

    //--------------------------------------------------------------------------------
    /// <summary>
    /// 【営業円エキスパンション】
    /// 制圧QのHEADERに獲得予定のイベントポイント表示
    /// </summary>
    //--------------------------------------------------------------------------------
    private void HeaderEventBonusDraw()
    {
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// 戻るボタン押した判定
    /// </summary>
    //--------------------------------------------------------------------------------- 
    public static bool OnBack()
    {
      // With no screen present, back is reported as handled.
      if (!m_Instance) return true;
      return m_Instance._OnBack();
    }
    private bool _OnBack()
    {
      // OK leaves the sub-mode and saves parties through BackPartySave. Error plays the error
      // sound and returns false so the caller skips the cancel sound. None returns true without
      // leaving.
      ErrorResult Error = _ErrorDialog(true);

      if (Error == ErrorResult.OK)
      {
        CHomeMode.DelSubMode(BackPartySave);
      }
      else if (Error == ErrorResult.Error)
      {
        CSound.PlaySE(CSnddef.SE_ERROR);
        return false;
      }

      return true;
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// ボタン押した時の処理
    /// </summary>
    //--------------------------------------------------------------------------------- 
    private void _PushButton(CButton i_Btn)
    {
      // One handler serves every button; the key decides the action, and most branches also play a
      // confirm or cancel sound.
      string key = i_Btn.m_Key;

      if (key == BattleStartBtnKey)
      {
        //チュートリアル中
        if (m_TutorialPlaying) return;

        _CallBattleStart();
        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == ChangelocationBtnKey)
      {
        // The switch state is read as the state being entered: false means placement change is
        // being turned off.
        if (!i_Btn.m_bButtonSwitch) //オフへ
        {
          CHomePartySetting.SetArrangementChangeOff();
          CSound.PlaySE(CSnddef.SE_CANCEL);
        }
        else //オンへ
        {
          //配置変更ON
          CHomePartySetting.SetArrangementChangeOn(m_BackBtnObj);
          CSound.PlaySE(CSnddef.SE_OK);
        }
      }
      else if (key == StatusBtnKey)
      {
        // Status display toggles on the party setting screen's current state, not on this button's
        // switch state.
        if (CHomePartySetting.IsDrawStatus()) //表示してる
        {
          CHomePartySetting.SetStatusDraw(false);
          CSound.PlaySE(CSnddef.SE_CANCEL);
        }
        else //表示してない
        {
          CHomePartySetting.SetStatusDraw(true);
          CSound.PlaySE(CSnddef.SE_OK);
        }
      }
      else if (key == OrganizationBtnKey)
      {
        CHomePartySetting.SetDissolutionOrLump();
        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == EnemyBtnKey) //エネミー情報
      {
        // The enemy and bonus panels swap, and each button reveals the other panel, so only one of
        // them is visible at a time.
        m_EnemyInfoObj.SetActive(false);
        m_BonusInfoObj.SetActive(true);

        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == BonusBtnKey) //ボーナス情報
      {
        m_EnemyInfoObj.SetActive(true);
        m_BonusInfoObj.SetActive(false);

        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == GuideBtnKey) //ガイド
      {
        // A press while the guide is open is ignored, and no sound plays.
        if (m_bGuideOpen) return;
        m_bGuideOpen = true;
        CGuideWindow.Create(GUIDE_ID, () => { m_bGuideOpen = false; });

        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == DiagramBtnKey) //相関図
      {
        // The diagram screen is opened at the bottom home menu priority.
        CHomeDiagram.SceneSetting(CCanvasOrder.EPriority.Home_Menu_Btm);

        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == EnemyTypeBtnKey)
      {
        //配置変更の敵のタイプ表示
        int index = i_Btn.GetParamInt();
        // Moves the selection to the pressed type's index and passes the updated list on, in the
        // same order as the initial setup.
        CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, index);

        CHomePartySetting.UpdateTypeCompatibility(m_EnemyTypeList);

        CSound.PlaySE(CSnddef.SE_OK);
      }
      else if (key == BackBtnKey)
      {
        // The cancel sound plays only when back was accepted; a failed check has already played
        // the error sound in _OnBack.
        if (_OnBack())
        {
          CSound.PlaySE(CSnddef.SE_CANCEL);
        }
      }
    }

    /// <summary>
    /// Passed to DelSubMode so the party save runs while leaving this screen.
    /// </summary>
    private IEnumerator BackPartySave(CHomeMode.CParamater i_Status)
    {
      yield return CHomePartySetting.SetNetworkRequest();
    }

    //---------------------------------------------------------------------------------
    /// <summary>
    /// チュートリアルチェック
    /// </summary>
    //--------------------------------------------------------------------------------- 
    private bool CheckTutorial(string i_BattleID)
    {
      return false;
    }
    private IEnumerator TutorialCoroutine()
    {
      // Registers a "Tutorial" scene task, which the last line removes after battle start is
      // requested.
      CScene.AddTask("Tutorial");
      //　これがないとボタンを押した瞬間にチュートリアルが消えてしまう
      yield return null;
      yield return null;

      m_TutorialPlaying = true;

      CButton BattleStartBtn = m_BtnCtr.GetButton(BattleStartBtnKey);
      //カーソル出す
      CTutorial.SetCursorBox((int)DTutorial.ETutorial.BattleStart, BattleStartBtn, new Vector2(0, 20), new Vector2(50, 50), new Vector2(), CTutorialCursor.Position.Top);
      // The extra push callback only hides the cursor and sets this flag; the coroutine waits on
      // the flag.
      bool IsPushBtn = false;
      BattleStartBtn.SetPushCallBackAnoter(() =>
      {
        //カーソル外す
        CTutorial.CursorBoxDeactivate((int)DTutorial.ETutorial.BattleStart);
        IsPushBtn = true;
      });

      //ボタン押すまで待つ
      yield return new WaitWhile(() => !IsPushBtn);
      // After the press, the coroutine waits for any running connection, registers the tutorial
      // step, and waits again before requesting battle start.
      yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

      CNetworkRequest.ReqApiTutorialRegister("tutorial_battle04"); //チュートリアルを送る
      yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
      // Goes through the static entry point, so the cost, empty-party and AP checks still apply.
      CallBattleStart();
      CScene.Del("Tutorial");
    }
  }
}
