// The scenes the game loads (CScene.SetMode/AddTask, SceneManager.LoadScene), each with the component
// class at its root. Classes are named, not typeof'd, so the host still builds while a class's file is
// left out of the build; such a scene is reported and loads as a blank root.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Scenes
{
    static readonly string[,] List = {
        { "GameManager",          "Galvarex.Game.CGameManager" },
        { "BootLoad",             "Galvarex.Game.CBootLoad" },
        { "Logo",                 "Galvarex.Title.CLogo" },
        { "Title",                "Galvarex.Title.CTitle" },
        { "UserCheck",            "Galvarex.Title.CUserCheck" },
        { "TermsOfService",       "Galvarex.Title.CTermsOfService" },
        { "Entry",                "Galvarex.Title.CEntry" },
        { "CacheClear",           "Galvarex.Title.CCacheClear" },
        { "OpMovie",              "Galvarex.Title.COpMovie" },
        { "LoginBonus",           "Galvarex.Title.CLoginBonus" },
        { "DeviceRecover",        "Galvarex.Home.CDeviceRecover" },
        { "Download",             "Galvarex.DL.CDownload" },
        { "Tutorial",             "Galvarex.Game.CTutorial" },
        { "Home",                 "Galvarex.Home.CHome" },
        { "HomeTop",              "Galvarex.Home.CHomeTop" },
        { "HomeParty",            "Galvarex.Home.CHomeParty" },
        { "HomePartySetting",     "Galvarex.Home.CHomePartySetting" },
        { "HomePartyName",        "Galvarex.Home.CHomePartyName" },
        { "HomeCharacterSelect",  "Galvarex.Home.CHomeCharacterSelect" },
        { "HomeFragmentSelect",   "Galvarex.Home.CHomeFragmentSelect" },
        { "HomeSupport",          "Galvarex.Home.CHomeSupport" },
        { "HomeSupportSet",       "Galvarex.Home.CHomeSupportSet" },
        { "HomeSupportSetName",   "Galvarex.Home.CHomeSupportSetName" },
        { "HomeWorldMap",         "Galvarex.Home.CHomeWorld" },
        { "HeroFragment",         "Galvarex.Home.CHomeHeroFragment" },
        { "GameSetting",          "Galvarex.Home.CHomeGameSetting" },
        { "Information",          "Galvarex.Home.CInformation" },
        { "HomePreparation",      "Galvarex.Home.CHomePreparation" },
        { "HomeIllustTask",       "Galvarex.Home.CHomeIllust" },
        { "HomeDiagramTask",      "Galvarex.Home.CHomeDiagram" },
        { "CharacterDetail",      "Galvarex.Home.CCharacterDetail" },
        { "CharacterEnhancement", "Galvarex.Home.CCharacterEnhancement" },
        { "FragmentDetail",       "Galvarex.Home.CFragmentDetail" },
        { "FragmentEnhancement",  "Galvarex.Home.CFragmentEnhancement" },
        { "FragmentSell",         "Galvarex.Home.CFragmentSell" },
        { "FragmentOverDialog",   "Galvarex.Home.CFragmentOverDialog" },
        { "FriendList",           "Galvarex.Home.CFriendList" },
        { "Mission",              "Galvarex.Home.CMission" },
        { "GachaMenu",            "Galvarex.Home.CGachaMenu" },
        { "GachaSequence",        "Galvarex.Home.CGachaSequence" },
        { "Library",              "Galvarex.Home.CLibrary" },
        { "ItemList",             "Galvarex.Home.CItemList" },
        { "PresentBox",           "Galvarex.Home.CPresentBox" },
        { "PlayerProfile",        "Galvarex.Home.CPlayerProfile" },
        { "ShopBilling",          "Galvarex.Home.CShopBilling" },
        { "ShopExchange",         "Galvarex.Home.CShopExchange" },
        { "APRecovery",           "Galvarex.Home.CAPRecovery" },
        { "SkipTicketDialogTask", "Galvarex.Home.CSkipTicketDialog" },
        { "DeviceRegister",       "Galvarex.Home.CDeviceRegister" },
        { "Search",               "Galvarex.Home.CSearch" },
        { "SerialCode",           "Galvarex.Home.CSerialCode" },
        { "SerialCodeReceiveDlg", "Galvarex.Home.CSerialCodeReceiveDlg" },
        { "SerialCodeRewardList", "Galvarex.Home.CSerialCodeRewardList" },
        { "EventMain",            "Galvarex.Game.CEventMain" },
        { "Help",                 "Galvarex.Game.CHelp" },
        { "Battle",               "Galvarex.Battle.CBattle" },
        { "BtlStartTask",         "Galvarex.Battle.CBtlStart" },
        { "BtlOptionTask",        "Galvarex.Battle.UI.CBtlOption" },
        { "BattleOption",         "Galvarex.Battle.UI.CBtlUiOption" },       // a prefab, loaded by CBtlOption
        { "BtlPlayerInfoTask",    "Galvarex.Battle.CBtlPlayerInfo" },
        { "BtlClearTask",         "Galvarex.Battle.CBtlClear" },
        { "BtlFailedTask",        "Galvarex.Battle.CBtlFailed" },
        { "BtlContinue",          "Galvarex.Battle.CBtlContinue" },
        { "BtlResult",            "Galvarex.Battle.Result.BattleResult" },
        { "Adv",                  "Galvarex.Adv.CAdv" },
        { "AdvAfterResult",       "Galvarex.Adv.CAdvAfterResult" },
        { "ContinueStart",        "Galvarex.Adv.CContinueStart" },
        { "BustupPositioningTest", "BustupPositioningTest" },                  // a developers' scene of its own
        { "Adv_ScriptTester",     "Galvarex.AdvTester.CAdvScriptTester" },   // a prefab, loaded by CAdv.EnableScriptTester
        // Information's root is CInformation, the plainest root written for it: no class of the code
        // lists the notices.
    };

    // Scenes whose script looks for its scene's other root objects by name (Scene.GetRootGameObjects, GameObject.Find): those roots.
    static readonly string[][] Roots = {
        new[] { "PlayerProfile",        "Canvas", "Canvas_Dialog" },
        new[] { "ShopExchange",         "Canvas", "Canvas_Dialog", "Canvas_Bg" },
        new[] { "ShopBilling",          "Canvas", "Canvas_Dialog" },
        new[] { "CharacterEnhancement", "Canvas", "CanvasList", "Canvas_Dialog" },
        new[] { "Home",                 "Canvas_MenuBtn" },
        new[] { "Search",               "Canvas", "Canvas_Dialog" },
        new[] { "ItemList",             "Canvas_Base" },
        new[] { "CharacterDetail",      "Canvas_Chara_Info", "Canvas_Dialog" },
        new[] { "FragmentEnhancement",  "Canvas", "CanvasList", "Canvas_Dialog" },
        new[] { "FragmentSell",         "Canvas", "Canvas_Dialog" },
        new[] { "FragmentDetail",       "Canvas" },
        new[] { "APRecovery",           "Canvas" },
        new[] { "Battle",               "Bg" },
        new[] { "BtlResult",            "ResultCanvas" },
    };

    // Parts of a scene's roots that the scene holds empty (the scene, then the paths): the code loads its dialogs into
    // them, looking first for one it loaded before (CFragmentMaterialSelect: Find("Window_Dialog_Filter2"), else the
    // prefab loaded under that name), so a Find there misses until the code has loaded it, as in Unity.
    // The battle's holder of damage numbers (CBattleUI loads them into UIValue, and its turn waits until none is left) is
    // such a part, a bare RectTransform: it holds no component of its own (the tutorial adds a Canvas there and removes it).
    // A prefab's part too (the prefab, then paths from its root): the quest detail's skip ticket holder, whose row CSkipTicket
    // copies from base_ticket and names bt1, bt2, ..., destroying the first "bt" it finds (its other parts are in Prefabs),
    // in each prefab that holds the detail: the world map's Quest_Top, the material's quest list (CAvailableQuestList) and
    // Home's quest window (CHomeQuestSelect).
    static readonly string[][] Empty = {
        new[] { "FragmentEnhancement",  "Canvas_Dialog/SafeArea" },
        new[] { "ItemList",             "Canvas_Base/SafeArea" },
        new[] { "Battle",               "Battle/BattleUI/m_UnitAttachRoot/UIValue" },
        new[] { "Quest_Top",            "Object/Window_Quest_Info/Base/Ticket_Skip" },
        new[] { "Window_Search_Quest_List_Another", "window/Window_Quest_Info/Base/Ticket_Skip" },
        new[] { "Window_Quest",         "Object/Window_Quest_Info/Base/Ticket_Skip" },
    };

    // Prefabs whose script finds its parts only by walking a child's children (foreach, childCount), or by a name the
    // stand-in makes no blank for: the prefab, then the paths it holds. The enhancement screen's material row (CCharacterEnhancementList.SetListItem) wires its count
    // buttons so; its rebuild, ex rebuild and skill panels (CRebuild, CExRebuild, CSkillEnhancement) show their materials in the slots they
    // count (one slot each here: the stand-in's rows need one material). A path "Path:Class" holds that component, as in Parts;
    // ":Class" names a component of the prefab's root, which then holds only those declared.
    static readonly string[][] Prefabs = {
        new[] { "Content_Material_Count", "Object/Area_Count/Use_Count/Num_Use", "Object/Area_Count/Btn_Reset",
                "Object/Area_Count/Btn_Decreease", "Object/Area_Count/Btn_Add", "Object/Area_Count/Btn_Max" },
        new[] { "Object_Chara_Strengthen", "Chara_Strengthen/Material_List/Content_Rebuild/Content_Need_Material/Object/Slot",
                "Chara_Strengthen/Material_List/Content_Skill_Strengthen/Content_Need_Material/Object/Slot",
                "Chara_Strengthen/Material_List/Content_Ex_Rebuild/Content_Need_Material/Object/Slot" },
        // the exchange shop's currency slot (CShopExchange.SetCurrency records the held currency only in the slots it counts)
        new[] { "Object_Shop", "Header_Title_Glow_v/Possess_Item/Event/Slot" },
        // the character detail's passive list separator it renames, and its special-skill gauges, whose names end in
        // numbers past the stand-in's numbered run
        new[] { "Object_Chara_Info", "ScrollView_Skill/Viewport/Content/Content_Skill_Pa_List/Brake_Line_01",
                "ScrollView_Skill/Viewport/Content/Content_Skill_Sp/Skill_Information/Sp_Charge/Base/Base_Gauge_100",
                "ScrollView_Skill/Viewport/Content/Content_Skill_Sp/Skill_Information/Sp_Charge/Base/Base_Gauge_200",
                "ScrollView_Skill/Viewport/Content/Content_Skill_Sp/Skill_Information/Sp_Charge/Base/Base_Gauge_300" },
        // the library's template slots (CCharacterLibrary._SetupResource and CFragmentLibrary's copy their icon and lock nodes, by index, into the slots they make)
        new[] { "Object_Library", "Library_Character/Scroll View/Viewport/Content/Icon/Icon_Chara", "Library_Character/Scroll View/Viewport/Content/Icon/Limited",
                "Library_Fragment/Scroll View/Viewport/Content/Icon/Icon_Fragment", "Library_Fragment/Scroll View/Viewport/Content/Icon/Limited" },
        // the present box's rows: the empty-box note, then the row template (CPresentBox copies child 1's size into the rows it makes
        // from child 2 on); their sizes, the scroll view's and the list's layout are in the app's Object_PresentBox.fields.json.
        // The receipt's template rows, icon then total (CConfirmPresentGet counts the rows it cloned as childCount - 2)
        new[] { "Object_PresentBox", "Window_Present_Box/Object/Base/Scroll View/Viewport/Content/Present_None",
                "Window_Present_Box/Object/Base/Scroll View/Viewport/Content/Present_Row",
                "Window_Dialog_Confirm_Present_Get/window/Base/Scroll View/Viewport/Content/Row_Icon",
                "Window_Dialog_Confirm_Present_Get/window/Base/Scroll View/Viewport/Content/Row_Total" },
        // the event screen's tab buttons (CEventMenu.CreateTabGroup makes a tab of each child of Tab, up to the mother's tab count);
        // the event box's prize list: the special heading, its row template, the normal heading, its row template and the closing
        // text (CEventMenu.ContentInitBoxGacha copies the row after each heading and counts the rows between the headings)
        new[] { "Object_Box_Gacha", "Tab/Btn_Tab_01", "Tab/Btn_Tab_02",
                "Content_Box_Gacha/Scroll View_Box_Gacha/Viewport/Content/Special_Achievement",
                "Content_Box_Gacha/Scroll View_Box_Gacha/Viewport/Content/Special_Row/Object/Base_04",
                "Content_Box_Gacha/Scroll View_Box_Gacha/Viewport/Content/Normal_Achievement",
                "Content_Box_Gacha/Scroll View_Box_Gacha/Viewport/Content/Normal_Row/Object/Base_03",
                "Content_Box_Gacha/Scroll View_Box_Gacha/Viewport/Content/Text_Complete" },
        // the event box's info window's prize list: the special heading, the row template and the normal heading
        // (CBoxGachaDetailWindow._CreateEmptyUI clones child 1 for both lists and counts the special rows before the normal heading);
        // its six round tabs' labels, normal and active (_SetupTabLabel writes each tab's text components, GetComponentsInChildren)
        new[] { "Window_Dialog_Info_Lottery", "window/List_Reward/Base/Scroll View_Box_Gacha/Viewport/Content/Special_Achievement",
                "window/List_Reward/Base/Scroll View_Box_Gacha/Viewport/Content/Row_Reward",
                "window/List_Reward/Base/Scroll View_Box_Gacha/Viewport/Content/Normal_Achievement" }
            .Concat(Enumerable.Range(1, 6).SelectMany(n => new[] {
                $"window/List_Reward/Tab_Time_Reward/Btn_{n}/Btn_Normal/Base_Normal/Text_Normal:TMPro.TextMeshProUGUI",
                $"window/List_Reward/Tab_Time_Reward/Btn_{n}/Btn_Active/Base_Active/Text_Active:TMPro.TextMeshProUGUI" })).ToArray(),
        // the fragment icon: its content "Object" first (CFragmentList.SetIconLock walks child 0's child 0 for the lock mark)
        new[] { "Icon_Fragment_224x224", "Object/Icon_Lock" },
        // the fragment sale confirm's row template (CFragmentSellSelect.Open fills the rows it finds and copies child 0 for the rest)
        new[] { "Window_Dialog_Fragment_Sell_Select", "window/Scroll View/Viewport/Content/Icon_Fragment_224x224" },
        // the battle's empty rotation panel (a party's empty slot): a CanvasGroup (CBtlUiRotationPanelGroup sets each panel's
        // alpha as the panels turn) and no CBtlUiRotationPanel (the group skips a panel without one)
        new[] { "RotationPanelEmpty", ":UnityEngine.CanvasGroup" },
        // the search result's character frames, one a member (CSearchResult.SetResultUI gives each child of Chara_Result_Search a
        // frame; a search sends out up to three, CSearch.SELECT_MAX)
        new[] { "Object_Search_Act", "Result_Object/Content_Right/Chara_Result_Search/Frame_Chara_01",
                "Result_Object/Content_Right/Chara_Result_Search/Frame_Chara_02", "Result_Object/Content_Right/Chara_Result_Search/Frame_Chara_03" },
        // the help's group and row templates (CHelpGameSystem clones child 0 and 1, and titles the copies' text components, GetComponentsInChildren)
        new[] { "Window_Dialg_GameSystem_Help", "window/Dialog_Help/Scroll View/Viewport/Content/List_Help_Group/Row_Group/Header_Help_LargeGroup/Text:TMPro.TextMeshProUGUI",
                "window/Dialog_Help/Scroll View/Viewport/Content/List_Help_Group/Row_Help/Header_Help_Small_Group/Text:TMPro.TextMeshProUGUI" },
        // the quest detail's skip ticket parts, in its holder held empty (Empty): the row template and the counts CSkipTicket finds,
        // in each prefab that holds the detail
        new[] { "Quest_Top", "Object/Window_Quest_Info/Base/Ticket_Skip/base_ticket", "Object/Window_Quest_Info/Base/Ticket_Skip/Text_Rest_Count",
                "Object/Window_Quest_Info/Base/Ticket_Skip/Possess_Num" },
        new[] { "Window_Search_Quest_List_Another", "window/Window_Quest_Info/Base/Ticket_Skip/base_ticket",
                "window/Window_Quest_Info/Base/Ticket_Skip/Text_Rest_Count", "window/Window_Quest_Info/Base/Ticket_Skip/Possess_Num" },
        new[] { "Window_Quest", "Object/Window_Quest_Info/Base/Ticket_Skip/base_ticket", "Object/Window_Quest_Info/Base/Ticket_Skip/Text_Rest_Count",
                "Object/Window_Quest_Info/Base/Ticket_Skip/Possess_Num" },
    };

    // A special skill's timeline (CSpecialSkill), one for each look a party can field (its setting's ss_ani_id: the look's image and
    // "_spskl"): the skeleton its stage is made of (MainEffectTimelineData walks spine_root's children) and the slot it holds the
    // targets in (CutInPlayEvent spreads them over size_multi's children)
    static readonly string[] SpecialSkillLooks = { "chr_gc03a_01", "chr_gc03a_02", "chr_gc03b_01", "chr_gc03b_02", "chr_gc04_01", "chr_gc04_02", "chr_gc05_01",
        "chr_gc05_02", "hrn01_01", "hrn01_02", "chr_kai_01_a01", "chr_rena_01_a01", "chr_clifford_01" };

    // Scenes that hold, under their root, objects with components of their own (in Unity, the scene's content):
    // the scene, then each "Child:Class" (a game class, or a Unity one). The Adv scene's windows set their statics in Awake; CAdv finds them so.
    static readonly string[][] Parts = {
        // the managers that stay for the whole game (each sets its instance in Awake)
        new[] { "GameManager", "Sound:Galvarex.Game.CSound", "Sound:Galvarex.Game.CGameVoice", "Movie:Galvarex.Game.CMovie",
                "Network:Galvarex.Network.CNetworkRequest", "Fade:Galvarex.Game.CFade", "Dialog:Galvarex.Game.CDialogMgr",
                "NowConnect:Galvarex.Game.CNowConnect", "NowLoading:Galvarex.Game.CNowLoading", "BtnTapNg:Galvarex.Game.CBtnTapNg",
                "AssetDownloader:Galvarex.DL.CAssetDownloader" },
        new[] { "Adv", "Mes:Galvarex.Adv.CAdvMes", "MesScreen:Galvarex.Adv.CAdvMesScreen", "Choice:Galvarex.Adv.CAdvChoice",
                "Log:Galvarex.Adv.CAdvLog", "Menu:Galvarex.Adv.CAdvMenu", "BustMgr:Galvarex.Adv.CAdvBustMgr", "Monologue:Galvarex.Adv.CAdvMonologue",
                "Voice:Galvarex.Adv.CAdvVoice", "BgMgr:Galvarex.Adv.CAdvBgMgr", "MapMgr:Galvarex.Adv.CAdvMapMgr", "Screen:Galvarex.Adv.CAdvScreen",
                "Still:Galvarex.Adv.CAdvStill" },
        new[] { "Battle", "m_TargetCanvasRectTransform:UnityEngine.Canvas", "m_CanvasObj:UnityEngine.Canvas", "BattleUI:Galvarex.Battle.UI.CBattleUI",
                "BattleUI:Galvarex.Battle.UI.CBtlUiSpine", "Tutorial:Galvarex.Battle.CBattleTutorial" },
    };

    // Fields of a scene's objects that its inspector points at another object of the scene: the scene, then each
    // "field:Path" (from the scene's root). The battle's UI canvas (CBattle's, the rotation panel group's) is BattleUI,
    // which holds CBattleUI; the target selection's canvas (CBattleUI's) is a canvas of its own beside it (a Part), which
    // CBtlUiTargetSelect copies as its top canvas. The Adv screen's map (CAdvScreen's) is MapMgr, whose camera set it moves.
    // Home's, Home top's and the world map's safe areas, which their screens load their content into, are each their canvas's
    // child SafeArea (CHomeMenu finds SafeArea/GlobalMenu_new under the footer canvas), so hiding a canvas hides its content.
    // The world map's info canvas (CHomeWorld's m_InfoCanvas, whose sorting order it sets) is m_InfoCanvasTrans's own.
    static readonly string[][] Links = {
        new[] { "Battle", "m_UICanvas:BattleUI", "m_TargetCanvasRectTransform:m_TargetCanvasRectTransform", "m_UnitAttachRoot:BattleUI/m_UnitAttachRoot",
                "m_CanvasObj:m_CanvasObj", "m_BtlUiRotationPanelGroup:m_CanvasObj/m_BtlUiRotationPanelGroup" },
        new[] { "Adv", "m_AdvMap:MapMgr" },
        new[] { "Home", "m_PlayerSafeArea:m_PlayerCanvasTrans/SafeArea", "m_FooterSafeArea:m_FooterCanvasTrans/SafeArea",
                "m_MenuSafeArea:m_MenuCanvasTrans/SafeArea", "m_MenuBtnSafeArea:m_MenuBtnCanvasTrans/SafeArea",
                "m_NoticeBtnSafeArea:m_NoticeBtnCanvasTrans/SafeArea", "m_SubMenuSafeArea:m_SubMenuCanvasTrans/SafeArea",
                "m_MenuBackBtnSafeArea:m_MenuBackBtnCanvasTrans/SafeArea" },
        new[] { "HomeTop", "m_SafeArea:m_Canvas/SafeArea" },
        new[] { "HomeWorldMap", "m_UiSafeArea:m_UiCanvasTrans/SafeArea", "m_InfoSafeArea:m_InfoCanvasTrans/SafeArea", "m_InfoCanvas:m_InfoCanvasTrans" },
    };

    // Scenes whose root object holds no canvas (its canvases are its children) while their code climbs to the outermost
    // canvas (SearchParentCanvas) and reads its components: the battle's skill choice finds CBattleUI on BattleUI so.
    static readonly string[] CanvaslessRoots = { "Battle" };

    /// <summary>Registers the scenes' parts (Parts), which the stand-in puts under a scene's root as it loads, before the
    /// root's component wakes, as the scene holds them in Unity.</summary>
    public static void RegisterParts()
    {
        foreach (string[] parts in Parts) Engine.RegisterSceneParts(parts[0], parts[1..]);
    }

    /// <summary>Registers every scene; returns the scenes whose class is not in the build.</summary>
    public static List<string> Register()
    {
        var missing = new List<string>();
        var game = System.Reflection.Assembly.Load("Galvarex");
        for (int i = 0; i < List.GetLength(0); i++) {
            Type type = game.GetType(List[i, 1]);
            if (type == null) { missing.Add(List[i, 0] + " (" + List[i, 1] + ")"); continue; }
            Engine.RegisterScene(List[i, 0], type);
        }
        foreach (string[] roots in Roots) Engine.RegisterSceneRoots(roots[0], roots[1..]);
        foreach (string[] empty in Empty) Engine.RegisterEmptyParts(empty[0], empty[1..]);
        foreach (string scene in CanvaslessRoots) Engine.RegisterCanvaslessRoot(scene);
        foreach (string[] links in Links)
            foreach (string link in links[1..]) Engine.RegisterSceneLink(links[0], link.Split(':')[0], link.Split(':')[1]);
        foreach (string[] prefab in Prefabs) Engine.RegisterPrefabContent(prefab[0], prefab[1..]);
        foreach (string look in SpecialSkillLooks)
            Engine.RegisterPrefabContent(look + "_spskl", new[] { "timeline_root/spine_root/" + look, "timeline_root/enemy_root/size_multi/enemy" });
        RegisterParts();
        return missing;
    }
}
