/*
 * Runs the exchange-shop screen in its own scene: Start finds the root canvases, loads the shop
 * and dialog prefabs, registers buttons, picks the opening tab and requests the shop list. Update
 * is a mode state machine: NET_API_RES waits for the network, then rebuilds the tab's list,
 * badges, salesperson and currency header; SELECT pumps the button controllers; CONFIRM and
 * AGREEMENT wait for their dialogs. Each TAB value indexes both m_strTabs and m_lstList, so their
 * orders must match. SetCurrency fills m_dicHaveCurrency, which _PushProductButton reads to choose
 * between the confirm and shortage paths.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using static SelbeDex.UtDefine;
using SelbeDex;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;

namespace Galvarex.Home
{
    /// <summary>
    /// Derives from CAssetBundleCollectorMonoBehaviour; inherited helpers such as
    /// CheckOpenAssetBundle and OpenCharacterImageAssetBundle are called before the matching
    /// sprites are loaded.
    /// </summary>
    public class CShopExchange : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Static, so it outlives any one instance. When true and m_strShopID is non-empty, Start
        /// chooses the tab from the ID prefix, and _BackKey resets it and leaves through
        /// CHomeMode.DelSubMode(0) instead of CHomeTop.SceneSetting(0).
        /// </summary>
        public static bool m_DeleteSceneAtReturn = false;
        /// <summary>
        /// Matched by prefix against the m_dicShopType values in Start; for example, an ID
        /// beginning with "rsh" opens TAB.RARE. _BackKey clears it.
        /// </summary>
        public static string m_strShopID = "";

        /// <summary>
        /// States of Update's switch; each value decides which dialog or network status Update
        /// polls on that frame.
        /// </summary>
        private enum MODE
        {
            NET_API_RES,
            SELECT,
            CONFIRM,
            SHORTAGE,
            AGREEMENT
        }
        private MODE m_Mode;
        /// <summary>
        /// The int value of each member indexes m_strTabs, m_lstList and m_dicScrollItemPrefab, and
        /// _PushButton casts a tab-button index back to TAB, so reordering members breaks all of
        /// these. Only the first five have their own tab buttons; MEDAL_LIST and EVENT_LIST are
        /// reached from banners.
        /// </summary>
        private enum TAB
        {
            RESOURCE,
            RARE,
            MEDAL_BANNER,
            EVENT_BANNER,
            PRECIOUS,
            MEDAL_LIST,
            EVENT_LIST
        }
        private TAB m_Tab;
        private TAB m_OldTab;
        /// <summary>
        /// Shop IDs for the five top-level tabs, passed to CShops.GetData and used as prefixes in
        /// Start. The list tabs have no entry and use m_strMedalShopID or m_strEventShopID instead,
        /// so every lookup branches on them first and ShopDetailReflect checks ContainsKey.
        /// </summary>
        private Dictionary<TAB, string> m_dicShopType = new Dictionary<TAB, string>()
        {
            { TAB.RESOURCE, "nsh" },
            { TAB.RARE, "rsh" },
            { TAB.MEDAL_BANNER, "msh" },
            { TAB.EVENT_BANNER, "esh" },
            { TAB.PRECIOUS, "psh" }
        };
        /// <summary>
        /// Maps a shop's setting type to the tab whose badge SetTabBadge updates; shops whose type
        /// is not listed get no badge.
        /// </summary>
        private Dictionary<string, TAB> m_dicShopType2 = new Dictionary<string, TAB>()
        {
            { "resources_exchange", TAB.RESOURCE },
            { "rare_exchange", TAB.RARE },
            { "medal_exchange", TAB.MEDAL_BANNER },
            { "event_exchange", TAB.EVENT_BANNER },
            { "precious_exchange", TAB.PRECIOUS }
        };
        /// <summary>
        /// Template prefab per tab that CreanUpScroll loads as the first, hidden child of each
        /// scroll content.
        /// </summary>
        private Dictionary<TAB, string> m_dicScrollItemPrefab = new Dictionary<TAB, string>()
        {
            { TAB.RESOURCE, "List_Item_Shop" },
            { TAB.RARE, "List_Item_Shop" },
            { TAB.MEDAL_BANNER, "List_Banner_Shop" },
            { TAB.EVENT_BANNER, "List_Banner_Event_Shop" },
            { TAB.PRECIOUS, "List_Item_Shop" },
            { TAB.MEDAL_LIST, "List_Item_Shop" },
            { TAB.EVENT_LIST, "List_Item_Shop" }
        };
        private const string m_strBackBtn = "Btn_Back_Horizontal";
        private const string m_strAgreement0Btn = "Btn_Settlement";
        private const string m_strAgreement1Btn = "Btn_Specific_Quotient";
        private const string m_strGachaBtn = "Btn_Gacha";
        private const string m_strGuideBtn = "Btn_Guide";
        /// <summary>
        /// Index equals the TAB value. The last two entries repeat the medal and event button names
        /// so Update can highlight the banner button while a list tab is open; loops use Length - 2
        /// so only five buttons are registered.
        /// </summary>
        private string[] m_strTabs = { "Btn_Resource_Cube", "Btn_Rare_Cube", "Btn_Medal", "Btn_Event", "Btn_Precious_Cube", "Btn_Medal", "Btn_Event" };
        /// <summary>
        /// Header, back and tab buttons, plus the list back buttons added in SetScroll; these stay
        /// registered for the whole screen.
        /// </summary>
        private CButtonCtr m_BtnCtr = new CButtonCtr();
        /// <summary>
        /// Product rows and banners; emptied with DelButtonAll before the lists are rebuilt, and
        /// refilled by name in the scroll builders.
        /// </summary>
        private CButtonCtr m_ProductBtnCtr = new CButtonCtr();
        /// <summary>
        /// Reward icon buttons inside product rows, keyed by reward ID and cleared with each
        /// rebuild.
        /// </summary>
        private CButtonCtr m_IconBtnCtr = new CButtonCtr();
        private GameObject m_BgFilter;
        private GameObject m_MainUI;
        /// <summary>
        /// Dialog windows in load order; Start attaches components by index (0 confirm, 1 shortage,
        /// 4 agreement), so the order of the Add calls must stay.
        /// </summary>
        private List<GameObject> m_lstUI = new List<GameObject>();
        /// <summary>
        /// Scroll views in TAB order, so m_lstList[(int)tab] is that tab's view.
        /// </summary>
        private List<GameObject> m_lstList = new List<GameObject>();
        /// <summary>
        /// Shop ID taken from the pressed medal banner; read whenever m_Tab is MEDAL_LIST.
        /// </summary>
        private string m_strMedalShopID;
        /// <summary>
        /// Shop ID taken from the pressed event banner; read whenever m_Tab is EVENT_LIST.
        /// </summary>
        private string m_strEventShopID;
        private long m_HaveCurrency;
        /// <summary>
        /// Currency ID to held amount as last shown by SetCurrency. _PushProductButton indexes it
        /// directly, so a product's currency must appear in the current tab's header first.
        /// </summary>
        private Dictionary<string, long> m_dicHaveCurrency = new Dictionary<string, long>();
        private CPurchaseConfirm m_PurchaseConfirm;
        private CPurchaseShortage m_PurchaseShortage;
        private CShopAgreement m_Agreement;
        private CItemDetailWindow m_ItemDetail;
        /// <summary>
        /// Records whether a shop-view request went out with a shortage; Update's SHORTAGE branch
        /// waits for that request while it is true.
        /// </summary>
        private bool m_bShopView;
        /// <summary>
        /// False until the first successful NET_API_RES pass; until then Update keeps the screen
        /// black every frame, then fades in once.
        /// </summary>
        private bool m_bFirstFade;
        /// <summary>
        /// Set at the end of Start so Update does nothing before the UI and first request exist.
        /// </summary>
        private bool m_bStartEnd;

        /// <summary>
        /// Coroutine: builds the UI synchronously, waits for any running request, sends the
        /// shop-list request and hands over to Update's NET_API_RES mode.
        /// </summary>
        private IEnumerator Start()
        {
            // Looks up this component's own scene by name to scan its root objects.
            Scene scene = this.gameObject.scene;
            var sceneObject = SceneManager.GetSceneByName(scene.name);
            var roorObjects = sceneObject.GetRootGameObjects();
            Transform trsCanvas = null;
            Transform trsCanvasD = null;
            // The root names Canvas and Canvas_Dialog must both exist; otherwise trsCanvas or
            // trsCanvasD stays null and the Find calls below throw.
            for (int a = 0; a < roorObjects.Length; a++)
            {
                if (roorObjects[a].name == "Canvas_Bg")
                {
                    var trsBg = roorObjects[a].transform;
                    // The background canvas gets CShopBgMap, which ShopDetailReflect later drives
                    // through CShopBgMap.Open.
                    trsBg.gameObject.AddComponent<CShopBgMap>();
                    trsBg.Find("Illust").gameObject.SetActive(false);
                    trsBg.Find("back_btn").gameObject.SetActive(false);
                }
                else if(roorObjects[a].name == "Canvas")
                {
                    trsCanvas = roorObjects[a].transform;
                }
                else if(roorObjects[a].name == "Canvas_Dialog")
                {
                    trsCanvasD = roorObjects[a].transform;
                    CCanvasOrder.SetPriority(trsCanvasD, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
                }
            }
            //プレハブのロード
            Transform trsSafeArea = trsCanvas.Find("SafeArea");
            // Loaded under the main canvas safe area; ShopDetailReflect switches it off when a
            // shop background image is shown and on when none is.
            m_BgFilter = CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", trsSafeArea, EAssetBundleType.UI_Common);

            m_MainUI = CResource.LoadPrefab("Object_Shop.prefab", "Object_Shop", trsSafeArea, EAssetBundleType.UI_Shop);
            // Sets up Object_Shop for exchange use; Possess_Item stays hidden until SetCurrency
            // turns it on.
            m_MainUI.transform.Find("Billing_Stone").gameObject.SetActive(false);
            m_MainUI.transform.Find("Character_bustup").gameObject.SetActive(true);
            m_MainUI.transform.Find("Exchange").gameObject.SetActive(true);
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item").gameObject.SetActive(false);
            m_MainUI.transform.Find("Header_Title_Glow_v/Content_Btn_Header").gameObject.SetActive(false);

            // From here on trsSafeArea is the dialog canvas's safe area, so every dialog and the
            // item detail window sit above the main UI.
            trsSafeArea = trsCanvasD.Find("SafeArea");
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Confirm.prefab", "Window_Dialog_Purchase_Confirm", trsSafeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Shortage.prefab", "Window_Dialog_Purchase_Shortage", trsSafeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Result.prefab", "Window_Dialog_Purchase_Result", trsSafeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Age_Confirm.prefab", "Window_Dialog_Age_Confirm", trsSafeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Settlement_Method.prefab", "Window_Dialog_Settlement_Method", trsSafeArea, EAssetBundleType.UI_Shop));
            // Every dialog starts hidden; the components added below open them on demand.
            foreach (var lstUI in m_lstUI)
            {
                lstUI.SetActive(false);
            }

            m_PurchaseConfirm = m_lstUI[0].AddComponent<CPurchaseConfirm>();
            m_PurchaseConfirm.Init(trsCanvas, trsSafeArea);
            m_PurchaseShortage = m_lstUI[1].AddComponent<CPurchaseShortage>();
            m_PurchaseShortage.Init(trsCanvas);
            m_Agreement = m_lstUI[4].AddComponent<CShopAgreement>();
            m_Agreement.Init(trsCanvas);

            var obj = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", trsSafeArea, EAssetBundleType.UI_ItemList);
            m_ItemDetail = obj.AddComponent<CItemDetailWindow>();
            m_ItemDetail.gameObject.SetActive(false);

            // All three controllers share the main canvas RectTransform.
            m_BtnCtr.Initialize(trsCanvas.gameObject.GetComponent<RectTransform>());
            m_ProductBtnCtr.Initialize(trsCanvas.gameObject.GetComponent<RectTransform>());
            m_IconBtnCtr.Initialize(trsCanvas.gameObject.GetComponent<RectTransform>());

            m_MainUI.transform.Find("Header_Title_Glow_v/Btn_Menu").gameObject.SetActive(false);
            // The same handler serves the on-screen back button and the Android back key.
            m_BtnCtr.AddButton(m_strBackBtn, m_MainUI.transform.Find("Header_Title_Glow_v/Btn_Back_Horizontal").gameObject,
                                _PushButton).SetAndroidBackKey(()=> 
                                {
                                    _BackKey();
                                });
            // The settlement buttons are hidden and never registered here.
            m_MainUI.transform.Find("Exchange/Base/Btn/Btn_Settlement").gameObject.SetActive(false);
            m_MainUI.transform.Find("Exchange/Base/Btn/Btn_Specific_Quotient").gameObject.SetActive(false);
            m_BtnCtr.AddButton(m_strGachaBtn, m_MainUI.transform.Find("Exchange/Base/Btn/Btn_Gacha").gameObject,
                                _PushButton);
            m_BtnCtr.AddButton(m_strGuideBtn, m_MainUI.transform.Find("Header_Title_Glow_v/Title/Btn_Guide").gameObject,
                                _PushButton);
            // Hidden until Update shows it for MEDAL_BANNER or MEDAL_LIST.
            m_BtnCtr.GetButtonObj(m_strGachaBtn).SetActive(false);

            var base_obj = m_MainUI.transform.Find("Exchange/Base");
            // Five: the tab buttons, without the repeated list-tab names.
            int count = m_strTabs.Length - 2;
            for (int a = 0; a < count; a++)
            {
                string tab_str = m_strTabs[a];
                m_BtnCtr.AddButton(tab_str, base_obj.Find($"Tab_List_Category/{tab_str}").gameObject,
                                    _PushButton);
                // Badges start off; SetTabBadge turns on those with qualifying shops.
                m_BtnCtr.GetButtonObj(tab_str).transform.Find("Badge").gameObject.SetActive(false);
            }
            // Added in TAB order so index equals the TAB value.
            m_lstList.Add(base_obj.Find("Scroll View_Resource_Cube").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Rare_Cube").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Medal_Banner").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Event_Top").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Precious_Cube").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Medal_List").gameObject);
            m_lstList.Add(base_obj.Find("Scroll View_Event").gameObject);
            // Leaves every list holding just one hidden template row for the builders to clone.
            CreanUpScrollAll();
            // If m_strShopID matches none of the prefixes, m_Tab keeps its default value,
            // RESOURCE.
            if (m_DeleteSceneAtReturn && m_strShopID != "")
            {
                if (m_strShopID.StartsWith(m_dicShopType[TAB.RESOURCE]))
                {
                    m_Tab = TAB.RESOURCE;
                }
                else if (m_strShopID.StartsWith(m_dicShopType[TAB.RARE]))
                {
                    m_Tab = TAB.RARE;
                }
                else if (m_strShopID.StartsWith(m_dicShopType[TAB.MEDAL_BANNER]))
                {
                    m_Tab = TAB.MEDAL_BANNER;
                }
                else if (m_strShopID.StartsWith(m_dicShopType[TAB.EVENT_BANNER]))
                {
                    m_Tab = TAB.EVENT_BANNER;
                }
                else if (m_strShopID.StartsWith(m_dicShopType[TAB.PRECIOUS]))
                {
                    m_Tab = TAB.PRECIOUS;
                }
            }
            else
            {
                m_Tab = TAB.RESOURCE;
            }
            // ShopDetailReflect plays a visit voice only when the tab differs from m_OldTab.
            // Starting on RESOURCE therefore plays one on first load; starting on RARE does not.
            m_OldTab = TAB.RARE;
            // Clears the bust-up image before shop data arrives; SetSalePerson hides it whenever
            // the sprite load returns null.
            SetSalePerson("");
            // Waits for any pending request so the shop-list request is not sent on top of it.
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            CNetworkRequest.ReqApiShopList();
            m_Mode = MODE.NET_API_RES;
            // Yields one frame before forcing the black screen and letting Update run.
            yield return null;
            CFade.FadeOut(Color.black, 0.0f);
            m_bFirstFade = false;
            m_bStartEnd = true;
        }

        private void Update()
        {
            // Nothing runs until Start has finished.
            if (!m_bStartEnd) { return; }
            switch (m_Mode)
            {
                case MODE.NET_API_RES:
                    {
                        // Keeps the screen black until the first rebuild.
                        if (!m_bFirstFade)
                        {
                            CFade.FadeOut(Color.black, 0.0f);
                        }
                        // Advances only when no request is pending and no error is set; with an
                        // error the mode stays here and the rebuild does not run.
                        if(!CNetworkRequest.isStatusConnecting && !CNetworkRequest.isStatusError)
                        {
                            // Must run before m_OldTab is updated below, because it compares the
                            // two to decide on the voice.
                            ShopDetailReflect(m_Tab);
                            SetTabBadge();
                            // For the list tabs, the repeated names in m_strTabs select the medal
                            // or event tab button.
                            m_BtnCtr.GetButton(m_strTabs[(int)m_Tab]).ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,CBtnAnimeData.EAnimeType.Selected);
                            ChangeList(m_Tab);
                            // Banner tabs use the banner builders; every other tab builds product
                            // rows.
                            if(m_Tab == TAB.MEDAL_BANNER)
                            {
                                SetMedalBannerScroll();
                            }else if(m_Tab == TAB.EVENT_BANNER)
                            {
                                SetEventBannerScroll();
                            }
                            else
                            {
                                SetScroll(m_Tab);
                            }
                            SetCurrency(m_Tab);
                            // The gacha button is shown only on the medal tabs.
                            m_BtnCtr.GetButtonObj(m_strGachaBtn).SetActive(m_Tab == TAB.MEDAL_BANNER || m_Tab == TAB.MEDAL_LIST);
                            if (!m_bFirstFade)
                            {
                                CFade.FadeIn(Color.black, 0.5f);
                            }
                            m_bFirstFade = true;
                            // Updated after the rebuild, so a later rebuild of the same tab (after
                            // a purchase, for example) does not replay the visit voice.
                            m_OldTab = m_Tab;
                            m_Mode = MODE.SELECT;
                        }
                    }
                    break;
                case MODE.SELECT:
                    m_BtnCtr.Update();
                    m_ProductBtnCtr.Update();
                    m_IconBtnCtr.Update();
                    break;
                case MODE.CONFIRM:
                    // Cancel rebuilds from the cached shop data; any other close re-requests the
                    // shop list first. Both paths empty the product and icon controllers so the
                    // rows register their buttons again.
                    if (m_PurchaseConfirm.IsClose())
                    {
                        if (m_PurchaseConfirm.IsCancel())
                        {
                            m_ProductBtnCtr.DelButtonAll();
                            m_IconBtnCtr.DelButtonAll();
                            m_Mode = MODE.NET_API_RES;
                        }
                        else
                        {
                            // Leaving with break skips FlagClear, so this close is handled again
                            // next frame once the connection is free.
                            if (CNetworkRequest.isStatusConnecting) { break; }
                            m_ProductBtnCtr.DelButtonAll();
                            m_IconBtnCtr.DelButtonAll();
                            CNetworkRequest.ReqApiShopList();
                            m_Mode = MODE.NET_API_RES;

                        }
                        // Clears the close flags so the same close is not handled twice.
                        m_PurchaseConfirm.FlagClear();
                    }
                    break;
                case MODE.SHORTAGE:
                    // While a shop-view request is pending or has failed, the shortage dialog is
                    // not polled.
                    if (m_bShopView)
                    {
                        if (CNetworkRequest.isStatusConnecting) { return; }
                        if (CNetworkRequest.isStatusError) { break; }
                        m_bShopView = false;
                    }
                    // When the shortage dialog ends, its state is reset and the screen is rebuilt
                    // from cached data.
                    if (m_PurchaseShortage.IsEnd())
                    {
                        m_PurchaseShortage.SetNone();
                        m_ProductBtnCtr.DelButtonAll();
                        m_IconBtnCtr.DelButtonAll();
                        m_Mode = MODE.NET_API_RES;
                    }
                    break;
                case MODE.AGREEMENT:
                    // Goes straight back to SELECT without a rebuild.
                    if (m_Agreement.IsClose())
                    {
                        m_Mode = MODE.SELECT;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ignored while the confirm or shortage dialog is showing. Otherwise clears m_strShopID
        /// and leaves through the sub-mode or top-scene path chosen by m_DeleteSceneAtReturn.
        /// </summary>
        private void _BackKey()
        {
            if (m_PurchaseConfirm.gameObject.activeSelf) { return; }
            if (m_PurchaseShortage.gameObject.activeSelf) { return; }
            CSound.PlaySE(10001);
            m_strShopID = "";
            if (m_DeleteSceneAtReturn)
            {
                m_DeleteSceneAtReturn = false;
                CHomeMode.DelSubMode(0);
            }
            else
            {
                CHomeTop.SceneSetting(0);
            }
        }

        /// <summary>
        /// Dispatches m_BtnCtr callbacks by button key; any key not matched by a case is treated as
        /// a tab button.
        /// </summary>
        private void _PushButton(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                case m_strBackBtn:
                    _BackKey();
                    break;
                case m_strAgreement0Btn:
                    m_Agreement.Open(0);
                    m_Mode = MODE.AGREEMENT;
                    break;
                case m_strAgreement1Btn:
                    m_Agreement.Open(1);
                    m_Mode = MODE.AGREEMENT;
                    break;
                case m_strGachaBtn:
                    CSound.PlaySE(10000);
                    CGachaMenu.SceneSetting();
                    break;
                case m_strGuideBtn:
                    CGuideWindow.Create("guide_exchange", null);
                    CSound.PlaySE(10000);
                    break;
                default:
                    // Tab changes are ignored while a request is pending.
                    if (CNetworkRequest.isStatusConnecting) { return; }
                    {
                        int count = m_strTabs.Length - 2;
                        // Highlights the pressed tab, resets the other four, and takes the new
                        // m_Tab from the pressed button's index; for example, the third name gives
                        // MEDAL_BANNER.
                        for (int a = 0; a < count; a++)
                        {
                            string tab_str = m_strTabs[a];
                            if (tab_str == i_Btn.m_Key)
                            {
                                i_Btn.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Selected);
                                m_Tab = (TAB)a;
                            }
                            else
                            {
                                m_BtnCtr.GetButton(tab_str).ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal); ;
                            }
                        }
                        m_BtnCtr.Update();
                        CSound.PlaySE(10000);
                        // Rebuilds from the cached shop data through NET_API_RES without a new
                        // request.
                        m_Mode = MODE.NET_API_RES;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a product row. The button key is the product ID that CreateScrollItem wrote into
        /// the row name, so the product is found by matching m_strID in the tab's shop.
        /// </summary>
        private void _PushProductButton(CButton i_Btn) 
        {
            if (m_Mode != MODE.SELECT) { return; }
            if (CNetworkRequest.isStatusConnecting) { return; }
            // The list tabs take their shop from the stored banner ID; the other tabs use
            // m_dicShopType.
            var shop_data = m_Tab == TAB.MEDAL_LIST ? CShops.GetData(m_strMedalShopID) : m_Tab == TAB.EVENT_LIST ? CShops.GetData(m_strEventShopID) : CShops.GetData(m_dicShopType[m_Tab]);
            foreach (var product in shop_data.m_lstProduct)
            {
                if (product.m_strID == i_Btn.m_Key)
                {
                    bool is_shop_view = false;
                    // Sends a shop-view request for a product marked new and passes the flag on to
                    // the dialog.
                    if (product.m_bNew)
                    {
                        CNetworkRequest.ReqApiShopView(shop_data.m_strID, product.m_strID);
                        is_shop_view = true;
                    }
                    var sql_data = product.m_ProductGroup;
                    long curr = m_dicHaveCurrency[sql_data.m_sCurrencyID];
                    // Affordable when the price is at most the held amount; for example, a price
                    // of 300 with 250 held takes the shortage branch, and 250 with 250 held opens
                    // the confirmation.
                    if (sql_data.m_iCurrencyQuantity <= curr)
                    {
                        if (m_PurchaseConfirm.IsOpen()) { break; }
                        m_PurchaseConfirm.Open(shop_data.m_strID, sql_data, is_shop_view);
                        m_Mode = MODE.CONFIRM;
                    }
                    else
                    {
                        // Only one shortage may be open; the shortage is shown through the confirm
                        // dialog's OpenShortage, and the mode becomes CONFIRM, so Update handles
                        // its close like a confirmation.
                        if (!m_PurchaseShortage.IsNone()) { break; }
                        m_bShopView = is_shop_view;
                        m_PurchaseConfirm.OpenShortage(sql_data, is_shop_view);
                        m_Mode = MODE.CONFIRM;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// The button key is the reward ID registered in SetScrollItem. Items and illusion stones
        /// open the item detail window, characters and fragments open a detail sub-mode, and other
        /// reward types do nothing.
        /// </summary>
        private void _PushIcon(CButton i_Btn) 
        {
            //Icon単体表示
            var icon_data = DItemReward.GetData(i_Btn.m_Key);
            if (icon_data.m_eRewardType == DItemRewardData.RewardType.Item)
            {
                var set_data = DItemSetting.GetData(icon_data.m_sItemID);
                m_ItemDetail.Open(set_data);
            }
            else if (icon_data.m_eRewardType == DItemRewardData.RewardType.IllusionStone)
            {
                var set_data = DItemIllusionStone.GetData(icon_data.m_sIllsStnID);
                m_ItemDetail.Open(set_data);
            }
            else if (icon_data.m_eRewardType == DItemRewardData.RewardType.Character)
            {
                var param = CCharacters.CreateParam(DCharacter.GetData(icon_data.m_sCharaID).m_sID);
                CCharacterDetail.SetCharacter(param);
                CCharacterDetail.SetSkillLv1(true);
                CCharacterDetail.SetButtonOff(true);
                CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail);
            }
            else if (icon_data.m_eRewardType == DItemRewardData.RewardType.Fragment)
            {
                CFragmentDetail.SetFragment(DFragment.GetData(icon_data.m_sFragmentID));
                CFragmentDetail.SetPriority(2102);
                CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
            }
        }

        /// <summary>
        /// The banner's key is the medal shop ID that SetMedalBannerScroll wrote into its name;
        /// switching to MEDAL_LIST skips NET_API_RES, so the background, voice and badges are left
        /// as they were.
        /// </summary>
        private void _PushMedalBanner(CButton i_Btn) 
        {
            CSound.PlaySE(10000);
            m_strMedalShopID = i_Btn.m_Key;
            m_Tab = TAB.MEDAL_LIST;
            StartCoroutine(SetMedalList());
        }
        /// <summary>
        /// Empties the product and icon controllers, waits one frame, then shows and fills the
        /// medal list and its currency header.
        /// </summary>
        private IEnumerator SetMedalList()
        {
            m_ProductBtnCtr.DelButtonAll();
            m_IconBtnCtr.DelButtonAll();
            yield return null;
            ChangeList(m_Tab);
            SetScroll(m_Tab);
            SetCurrency(m_Tab);
        }
        /// <summary>
        /// Does not change tab: resolves the event from the shop's setting data and moves to the
        /// event scene with both IDs; if the shop or event lookup returns null, nothing happens
        /// after the sound.
        /// </summary>
        private void _PushEventBanner(CButton i_Btn)
        {

            CSound.PlaySE(10000);
            m_strEventShopID = i_Btn.m_Key;
            var shop_data = CShops.GetData(m_strEventShopID);
            if (shop_data != null)
            {
                var sql_data = DEventMother.GetData(shop_data.m_SettingData.m_sEventID);
                if (sql_data != null)
                {
                    CEventMain.SceneSetting(sql_data.m_sEventID, m_strEventShopID);
                }
            }
        }
        /// <summary>
        /// Back button on a list tab: the key decides the banner tab to return to. CreanUpScroll
        /// destroys the list rows and their product buttons and leaves a fresh hidden template, so
        /// reopening a banner starts from an empty list.
        /// </summary>
        private void _PushMedalListButton(CButton i_Btn)
        {
            CSound.PlaySE(10000);
            CreanUpScroll((int)m_Tab);
            m_Tab = i_Btn.m_Key == "MedalBack" ? TAB.MEDAL_BANNER : TAB.EVENT_BANNER;
            ChangeList(m_Tab);
            SetMedalBannerScroll();
            SetCurrency(m_Tab);
        }


        /// <summary>
        /// Activates only the scroll view whose index equals the tab and hides all the others.
        /// </summary>
        private void ChangeList(TAB tab)
        {
            for (int a = 0; a < m_lstList.Count; a++)
            {
                m_lstList[a].SetActive(a == (int)tab);
            }
        }

        /// <summary>
        /// Top-level tabs only. For each detail record it sets the background or the filter and the
        /// salesperson, a character taking precedence over a heroine; a failed lookup skips the
        /// rest of that record, voice included. Later records overwrite earlier ones.
        /// </summary>
        private void ShopDetailReflect(TAB tab)
        {
            if (!m_dicShopType.ContainsKey(tab)) { return; }
            var shop_data = CShops.GetData(m_dicShopType[tab]);
            if (shop_data == null) { return; }
            // A new Random is created on each call and picks among the visit voices below.
            System.Random rnd = new System.Random();
            foreach (var detail in shop_data.m_lstDetailData)
            {
                if (detail != null)
                {
                    if (detail.m_sShopBgImg != "")
                    {
                        CShopBgMap.Open($"m{detail.m_sShopBgImg}", new Vector3(5, 150, -500));
                        m_BgFilter.SetActive(false);
                    }
                    else
                    {
                        m_BgFilter.SetActive(true);
                    }
                    string voice = null;
                    if (detail.m_sShopChara != "")
                    {
                        var chara_data = DCharacter.GetData(detail.m_sShopChara);
                        if (chara_data == null) { continue; }
                        var chara_set_data = DCharacterSetting.GetData(chara_data.m_sCharaSetID[0]);
                        if (chara_set_data == null) { continue; }
                        OpenCharacterImageAssetBundle(chara_data);
                        SetSalePerson(chara_set_data.m_sCharaImg);
                        voice = chara_set_data.m_sVoPackID;
                    }
                    else if (detail.m_sShopHeroine != "")
                    {
                        var heroine_data = DHeroine.GetData(detail.m_sShopHeroine);
                        if (heroine_data == null) { continue; }
                        var heroine_set_data = DHeroineSetting.GetData(heroine_data.m_sHeroineSetID[0]);
                        if (heroine_set_data == null) { continue; }
                        OpenHeroineImageAssetBundle(heroine_data);
                        SetSalePerson(heroine_set_data.m_sCharaImg);
                        voice = heroine_set_data.m_sVoPackID;
                    }
                    //m_Tab切替時 以外の場合 ShopDetailReflectを呼ぶので voice参照により 姿勢が変わる
                    if (voice != null && tab != m_OldTab)
                    {
                        CGameVoice.StopAll();
                        List<string> lst_rnd = new List<string>();
                        // Keeps only non-empty voice IDs. For example, three entries with the
                        // middle one empty leave two, and Next(0, 2) returns 0 or 1.
                        foreach (var visit in detail.m_sVisitVoice)
                        {
                            if (visit != "")
                            {
                                lst_rnd.Add(visit);
                            }
                        }
                        if (lst_rnd.Count != 0)
                        {
                            int rnd_voice = rnd.Next(0, lst_rnd.Count);
                            var vo_data = DCharacterVoice.GetData(lst_rnd[rnd_voice]);
                            // Plays the first file entry of the chosen voice data from the
                            // salesperson's voice pack.
                            CGameVoice.PlayFile(voice, vo_data.m_MainData[0].m_sFile, vo_data.m_MainData[0].m_sPackFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the path from the image name: a name X loads X/X_bustup01.png. The bust-up image
        /// is shown only when the sprite loads.
        /// </summary>
        private void SetSalePerson(string str_img)
        {
            var sprite = CResource.LoadSpriteCreate($"{str_img}/{str_img}_bustup01.png", EAssetBundleType.Character_Icon);
            var trs = m_MainUI.transform.Find("Character_bustup/Character_image").gameObject;
            trs.SetActive(sprite != null);
            if (trs.activeSelf)
            {
                trs.GetComponent<Image>().sprite = sprite;
            }
        }
        /// <summary>
        /// Shows the badge of each tab that has at least one qualifying shop. On the banner tabs,
        /// New and Campaign are ORed across all their shops; on the other tabs, each later shop
        /// overwrites the flags. Nothing here turns a badge off again.
        /// </summary>
        private void SetTabBadge()
        {
            bool old_new = false;
            bool old_campaign = false;
            bool event_new = false;
            bool event_campaign = false;
            foreach (var shop_data in CShops.m_lstData)
            {
                // Only shops with setting data, IsPaid false and a mapped type take part.
                if ((shop_data.m_SettingData != null) && !shop_data.IsPaid() && m_dicShopType2.ContainsKey(shop_data.m_SettingData.m_sType))
                {
                    var tab = m_dicShopType2[shop_data.m_SettingData.m_sType];
                    var obj = m_BtnCtr.GetButtonObj(m_strTabs[(int)tab]).transform.Find("Badge").gameObject;
                    obj.SetActive(true);
                    if (tab == TAB.MEDAL_BANNER)
                    {
                        old_new |= shop_data.m_bNew;
                        old_campaign |= shop_data.m_bCampaign;
                        obj.transform.Find("New").gameObject.SetActive(old_new);
                        obj.transform.Find("Campaign").gameObject.SetActive(old_campaign);
                    }
                    else if (tab == TAB.EVENT_BANNER)
                    {
                        event_new |= shop_data.m_bNew;
                        event_campaign |= shop_data.m_bCampaign;
                        obj.transform.Find("New").gameObject.SetActive(event_new);
                        obj.transform.Find("Campaign").gameObject.SetActive(event_campaign);
                    }
                    else
                    {
                        obj.transform.Find("New").gameObject.SetActive(shop_data.m_bNew);
                        obj.transform.Find("Campaign").gameObject.SetActive(shop_data.m_bCampaign);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every scroll view, each to a single hidden template row.
        /// </summary>
        private void CreanUpScrollAll()
        {
            for(int a = 0;a < m_lstList.Count; a++)
            {
                CreanUpScroll(a);
            }
        }
        /// <summary>
        /// Removes all icon buttons and, for each row, the product button with the row's name.
        /// Unity defers Destroy to the end of the frame, so the old rows still count in childCount
        /// until then; the new template prefab is added after them and hidden.
        /// </summary>
        private void CreanUpScroll(int index)
        {
            m_IconBtnCtr.DelButtonAll();
            var content = m_lstList[index].transform.Find("Viewport/Content");
            foreach (Transform trs in content)
            {
                m_ProductBtnCtr.DelButton(trs.name);
                GameObject.Destroy(trs.gameObject);
            }
            string prefab = m_dicScrollItemPrefab[(TAB)index];
            var obj = CResource.LoadPrefab($"{prefab}.prefab", prefab, content, EAssetBundleType.UI_Shop);
            obj.SetActive(false);
        }

        /// <summary>
        /// Row i shows medal shop i: existing children are reused by index and extra rows are
        /// cloned from child 0. For example, one template and three IDs reuse child 0 and add two
        /// clones. A row is hidden when the ID has no setting data; a visible row takes the shop ID
        /// as its name and registers its button once.
        /// </summary>
        private void SetMedalBannerScroll()
        {
            var content = m_lstList[2].transform.Find("Viewport/Content");
            int child_num = content.childCount;
            List<string> lst_medal_id = CShops.GetMedalShopID();
            for (int a = 0; a < lst_medal_id.Count; a++)
            {
                var obj = a < child_num ? content.GetChild(a).gameObject : GameObject.Instantiate(content.GetChild(0).gameObject, content);
                var setting_data = CShops.GetSettingData(lst_medal_id[a]);
                obj.SetActive(setting_data != null);
                if (obj.activeSelf)
                {
                    SetScrollBanner(obj.transform, setting_data);
                    obj.name = lst_medal_id[a];
                    obj.GetComponent<Button>().transition = Selectable.Transition.None;
                    if (m_ProductBtnCtr.GetButton(obj.name) == null)
                    {
                        m_ProductBtnCtr.AddButton(obj.name, obj, _PushMedalBanner);
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme as the medal banners, over the event shop IDs in list 3, with
        /// _PushEventBanner as the handler.
        /// </summary>
        private void SetEventBannerScroll()
        {
            var content = m_lstList[3].transform.Find("Viewport/Content");
            int child_num = content.childCount;
            List<string> lst_event_id = CShops.GetEventShopID();
            for (int a = 0; a < lst_event_id.Count; a++)
            {
                var obj = a < child_num ? content.GetChild(a).gameObject : GameObject.Instantiate(content.GetChild(0).gameObject, content);
                var setting_data = CShops.GetSettingData(lst_event_id[a]);
                obj.SetActive(setting_data != null);
                if (obj.activeSelf)
                {
                    SetScrollBanner(obj.transform, setting_data);
                    obj.name = lst_event_id[a];
                    obj.GetComponent<Button>().transition = Selectable.Transition.None;
                    if (m_ProductBtnCtr.GetButton(obj.name) == null)
                    {
                        m_ProductBtnCtr.AddButton(obj.name, obj, _PushEventBanner);
                    }
                }
            }
        }
        /// <summary>
        /// Fills a product list. A missing shop, missing settings or no products hides the view and
        /// returns. The list tabs also get their back button, header banner and end date.
        /// </summary>
        private void SetScroll(TAB tab)
        {
            var shop_data = tab == TAB.EVENT_LIST ? CShops.GetData(m_strEventShopID) : 
                                (tab == TAB.MEDAL_LIST ? CShops.GetData(m_strMedalShopID) : CShops.GetData(m_dicShopType[tab]));
            if (shop_data == null || shop_data.m_SettingData == null || shop_data.m_lstProduct.Count == 0)
            {
                m_lstList[(int)tab].SetActive(false);
                return;
            }

            var content = m_lstList[(int)tab].transform;
            if (tab == TAB.MEDAL_LIST || tab == TAB.EVENT_LIST)
            {
                var key = tab == TAB.MEDAL_LIST ? "MedalBack" : "EventBack";
                var obj = content.Find("Btn_Back").gameObject;
                // Registers the back button on m_BtnCtr once per key, so repeated visits reuse it.
                if (m_BtnCtr.GetButton(key) == null)
                {
                    m_BtnCtr.AddButton(key, obj, _PushMedalListButton);
                }
                content.Find("List_Banner_Shop/Object/Banner_Image").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate($"ShopImages/{shop_data.m_SettingData.m_sBannerImg}.png", EAssetBundleType.Banner);

                // Turns "/" into "-" and "_" into a space before parsing; the date is shown only
                // if parsing succeeds and the year is below 2030.
                bool bView = CTime.TryGetDate(shop_data.m_SettingData.m_sSaleEndDate.Replace("/", "-").Replace("_", " "), out System.DateTime result) && result.Year < 2030;
                var obj_date = content.Find("List_Banner_Shop/Object/Text_Limit").gameObject;
                obj_date.SetActive(bView);
                if (obj_date.activeSelf)
                {
                    // Indexed by DayOfWeek, whose Sunday value is 0.
                    string[] youbi = new string[] { "日", "月", "火", "水", "木", "金", "土" };
                    obj_date.GetComponent<TextMeshProUGUI>().text = $"開催期間 {result.Year}/{result.Month}/{result.Day}({youbi[(int)result.DayOfWeek]}){result.Hour}:{result.Minute}まで";
                }
            }

            var trs_content = content.Find("Viewport/Content");
            // Makes sure there are at least as many rows as products, each named by its product
            // ID.
            CreateScrollItem(trs_content, shop_data.m_lstProduct);
            int child_num = trs_content.childCount;
            for (int a = 0; a < child_num; a++)
            {
                var trs = trs_content.GetChild(a);
                var obj = trs.gameObject;
                // Rows past the product count are hidden; with 3 products and 5 children, rows 3
                // and 4 are hidden.
                obj.SetActive(a < shop_data.m_lstProduct.Count);
                if (obj.activeSelf)
                {
                    var product = shop_data.m_lstProduct[a];
                    SetScrollItem(obj.transform, product);
                    obj.GetComponent<Button>().transition = Selectable.Transition.None;
                    var btn = m_ProductBtnCtr.GetButton(obj.name);
                    // Product buttons are added once per row name; later rebuilds only update
                    // them.
                    if (btn == null)
                    {
                        btn = m_ProductBtnCtr.AddButton(obj.name, obj, _PushProductButton);
                    }
                    // Sold out takes precedence over the cannot-hold state; both disable the
                    // button and set the cover text.
                    if (product.m_bSoldOut)
                    {
                        btn.Interactable(false);
                        obj.transform.Find("Object/Disable_Cover/Text_Attention").gameObject.GetComponent<TextMeshProUGUI>().text = "SOLD OUT";
                    }
                    else if (product.m_bDoNotHave)
                    {
                        btn.Interactable(false);
                        obj.transform.Find("Object/Disable_Cover/Text_Attention").gameObject.GetComponent<TextMeshProUGUI>().text = "これ以上持てません";
                    }
                    else
                    {
                        btn.Interactable(true);
                    }
                }
            }
        }
        /// <summary>
        /// Uses child 0, the template CreanUpScroll leaves, so content must hold at least one
        /// child. Rows are renamed on every call, so button keys follow the current product IDs.
        /// </summary>
        private void CreateScrollItem(Transform content, List<CShops.CData.CProduct> lst_product)
        {
            var prefab = content.GetChild(0).gameObject;
            int child_num = content.childCount;
            for (int a = 0; a < lst_product.Count; a++)
            {
                var product = lst_product[a];
                var obj = a < child_num ? content.GetChild(a).gameObject : GameObject.Instantiate(prefab, content);
                obj.name = product.m_strID;
            }
        }
        /// <summary>
        /// Fills one product row from its first child. Only the first reward of the product's
        /// reward group sets the icon, and the icon's button stays disabled unless that reward
        /// resolves.
        /// </summary>
        private void SetScrollItem(Transform t, CShops.CData.CProduct product)
        {
            var tObject = t.GetChild(0);
            var product_data = product.m_ProductGroup;
            var trs_icon = tObject.Find("Icon").GetChild(0);
            trs_icon.gameObject.GetComponent<Button>().enabled = false;
            var reward_group_data = DItemRewardGroup.GetData(product_data.m_sItemRewardGroupID);
            if (reward_group_data != null)
            {
                var reward_data = reward_group_data.m_Reward[0];
                var sql_reward = DItemReward.GetData(reward_data.m_sID);
                if (sql_reward != null)
                {
                    if (sql_reward.m_eRewardType == DItemRewardData.RewardType.Item)
                    {
                        var set_data = DItemSetting.GetData(sql_reward.m_sItemID);
                        // A failed lookup jumps past the icon setup, leaving the icon button
                        // disabled and unregistered.
                        if (set_data == null) { goto score_out; }
                        CheckOpenAssetBundle($"{set_data.m_sIcon}.arc");
                        CIconUtility.ChangeItemListIcon(trs_icon, set_data, false, false);
                    }
                    else if (sql_reward.m_eRewardType == DItemRewardData.RewardType.IllusionStone)
                    {
                        var set_data = DItemIllusionStone.GetData(sql_reward.m_sIllsStnID);
                        if (set_data == null) { goto score_out; }
                        CheckOpenAssetBundle($"{set_data.m_sIconImg}.arc");
                        CIconUtility.ChangeItemListIconToStone(trs_icon, set_data);
                    }
                    else if (sql_reward.m_eRewardType == DItemRewardData.RewardType.Character)
                    {
                        var chara_data = DCharacter.GetData(sql_reward.m_sCharaID);
                        if (chara_data == null) { goto score_out; }
                        OpenCharacterImageAssetBundle(chara_data);
                        CIconUtility.ChangeItemListIconToChara(trs_icon, chara_data);
                    }
                    else if (sql_reward.m_eRewardType == DItemRewardData.RewardType.Fragment)
                    {
                        var frg_data = DFragment.GetData(sql_reward.m_sFragmentID);
                        if (frg_data == null) { goto score_out; }
                        OpenFragmentImageAssetBundle(frg_data);
                        CIconUtility.ChangeItemListIconToFragment(trs_icon, frg_data, false);
                    }
                    trs_icon.gameObject.GetComponent<Button>().enabled = true;
                    // Icon buttons are registered once per reward ID.
                    if (m_IconBtnCtr.GetButton(reward_data.m_sID) == null)
                    {
                        m_IconBtnCtr.AddButton(reward_data.m_sID, trs_icon.gameObject, _PushIcon);
                    }
                }
            }

        score_out:
            tObject.Find("Badge/New").gameObject.SetActive(product.m_bNew);
            tObject.Find("Badge/Sale").gameObject.SetActive(false);
            tObject.Find("Badge/Campaign").gameObject.SetActive(false);
            tObject.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = product_data.m_sProdGroupName;
            tObject.Find("Object_Conditions").gameObject.SetActive(true);
            bool bView = false;
            var limit_obj = tObject.Find("Object_Conditions/Num_Limit").gameObject;
            // A DateTime left at its default value has Year 1, so that year means no sale end.
            limit_obj.SetActive(product.m_SaleEndDate.Year != 1);
            if (limit_obj.activeSelf)
            {
                // Shows only the largest unit that is positive. Taking a minute off now adds one
                // minute to the remainder: 30 seconds left becomes 90 seconds, which shows as 1
                // minute, and an end 90 minutes away gives 91 minutes, which shows as 1 hour.
                var now = CNetworkRequest.serverTime;
                now = now.AddMinutes(-1);
                var limit = product.m_SaleEndDate - now;
                string str = "";
                if (0 < limit.Days)
                {
                    str = $"あと{limit.Days}日";
                }
                else if (0 < limit.Hours)
                {
                    str = $"あと{limit.Hours}時間";
                }
                else if (0 < limit.Minutes)
                {
                    str = $"あと{limit.Minutes}分";
                }
                // The text is hidden when the remainder is under a minute or already past.
                limit_obj.SetActive(str.Length != 0);
                if (limit_obj.activeSelf)
                {
                    limit_obj.GetComponent<TextMeshProUGUI>().text = str;
                    bView = true;
                }
            }
            var count_obj = tObject.Find("Object_Conditions/Num_Count").gameObject;
            // Shown only when the product has a positive buy limit.
            count_obj.SetActive(0 < product_data.m_iBuyLimit);
            if (count_obj.activeSelf)
            {
                count_obj.GetComponent<TextMeshProUGUI>().text = $"あと{product.m_RemainCount}回";
            }
            // Only when no sale-end text is shown, the same Num_Limit object shows the time until
            // reset, computed the same way.
            if (!bView)
            {
                var reset_obj = tObject.Find("Object_Conditions/Num_Limit").gameObject;
                reset_obj.SetActive(product.m_ResetTime.Year != 1);
                if (reset_obj.activeSelf)
                {
                    var now = CNetworkRequest.serverTime;
                    now = now.AddMinutes(-1);
                    var limit = product.m_ResetTime - now;
                    string str = "";
                    if (0 < limit.Days)
                    {
                        str = $"あと{limit.Days}日";
                    }
                    else if (0 < limit.Hours)
                    {
                        str = $"あと{limit.Hours}時間";
                    }
                    else if (0 < limit.Minutes)
                    {
                        str = $"あと{limit.Minutes}分";
                    }
                    reset_obj.SetActive(str.Length != 0);
                    if (reset_obj.activeSelf)
                    {
                        reset_obj.GetComponent<TextMeshProUGUI>().text = str;
                    }
                }
            }
            // Uses the Rate (1) price layout with its billing part hidden.
            tObject.Find("Rate").gameObject.SetActive(false);
            var trsObj1 = tObject.Find("Rate (1)");
            trsObj1.gameObject.SetActive(true);
            trsObj1.Find("Billing").gameObject.SetActive(false);
            // The currency's item setting must exist; it supplies the price icon shown beside the
            // comma-formatted quantity.
            var currency_data = DItemSetting.GetData(product_data.m_sCurrencyID);
            CheckOpenAssetBundle($"{currency_data.m_sIcon}.arc");
            trsObj1.Find("Num_Count/Icon_Item_Type").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate($"Item/{currency_data.m_sIcon}.png", EAssetBundleType.UI_Data_Common_Icon);
            trsObj1.Find("Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(product_data.m_iCurrencyQuantity);
        }
        /// <summary>
        /// Sets the banner image when a name is given. For the medal and event exchange types it
        /// also shows the end date, under the same parsing and 2030 rule as SetScroll, and hides
        /// the badge parts when a Badge child exists.
        /// </summary>
        private void SetScrollBanner(Transform t, DShopSettingData setting_data)
        {
            var tObject = t.GetChild(0);
            if (setting_data.m_sBannerImg != "" && setting_data.m_sBannerImg != "")
            {
                CheckOpenAssetBundle($"{setting_data.m_sBannerImg}.arc");
                tObject.Find("Banner_Image").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate($"ShopImages/{setting_data.m_sBannerImg}.png", EAssetBundleType.Banner);
            }
            if (setting_data.m_sType == "medal_exchange" || setting_data.m_sType == "event_exchange")
            {
                bool bView = CTime.TryGetDate(setting_data.m_sSaleEndDate.Replace("/", "-").Replace("_", " "), out System.DateTime result) && result.Year < 2030;
                var obj_date = tObject.Find("Text_Limit").gameObject;
                obj_date.SetActive(bView);
                if (obj_date.activeSelf)
                {
                    string[] youbi = new string[] { "日", "月", "火", "水", "木", "金", "土" };
                    obj_date.GetComponent<TextMeshProUGUI>().text = $"開催期間 {result.Year}/{result.Month}/{result.Day}({youbi[(int)result.DayOfWeek]}){result.Hour}:{result.Minute}まで";
                }
                var trsBadge = tObject.Find("Badge");
                if (trsBadge != null)
                {
                    trsBadge.Find("New").gameObject.SetActive(false);
                    trsBadge.Find("Sale").gameObject.SetActive(false);
                    trsBadge.Find("Campaign").gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Shows the held-currency header for the tab. Banner tabs produce an empty list, so the
        /// Event group is hidden for them.
        /// </summary>
        private void SetCurrency(TAB tab)
        {
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item").gameObject.SetActive(true);
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item/Exchange").gameObject.SetActive(false);
            List<string> lst_icons = new List<string>();
            if (tab != TAB.MEDAL_BANNER && tab != TAB.EVENT_BANNER  )
            {
                var shop_data = tab == TAB.MEDAL_LIST ? CShops.GetData(m_strMedalShopID) : 
                                (tab == TAB.EVENT_LIST ? CShops.GetData(m_strEventShopID) :CShops.GetData(m_dicShopType[tab]));
                if (shop_data != null)
                {
                    // Removes duplicate currency IDs; the slot order follows the set's
                    // enumeration.
                    HashSet<string> hashTable = new HashSet<string>();
                    foreach (var curr in shop_data.m_lstCurrencyID)
                    {
                        hashTable.Add(curr);
                    }
                    foreach (var hash in hashTable)
                    {
                        lst_icons.Add(hash);
                    }
                }
            }
            var obj = m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item/Event").gameObject;
            obj.SetActive(0 < lst_icons.Count);
            if (obj.activeSelf)
            {
                // Child slots past the currency count are hidden; currencies past the slot count
                // are neither shown nor stored in m_dicHaveCurrency.
                for (int a = 0; a < obj.transform.childCount; a++)
                {
                    var trs = obj.transform.GetChild(a);
                    trs.gameObject.SetActive(a < lst_icons.Count);
                    if (trs.gameObject.activeSelf)
                    {
                        string currency = lst_icons[a];
                        string icon = null;
                        long curr = 0;
                        // The ID compared first sums the three stone fields of the player data;
                        // the second uses the coin field.
                        if (currency == "f_stn_02")
                        {
                            var set_data = DItemIllusionStone.GetData(currency);
                            icon = $"{set_data.m_sIconImg}_s.png";
                            curr = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
                            CheckOpenAssetBundle($"{set_data.m_sIconImg}.arc");
                        }
                        else if (currency == "mat01000001")
                        {
                            var set_data = DItemSetting.GetData(currency);
                            icon = $"{currency}.png";
                            curr = CGameWork.m_PlayerData.m_Coins;
                            CheckOpenAssetBundle($"{currency}.arc");
                        }
                        else
                        {
                            // Other currencies count from the possession list, 0 when not held.
                            // With no setting data the icon name stays null and the amount stays
                            // 0.
                            var set_data = DItemSetting.GetData(currency);
                            if (set_data != null)
                            {
                                icon = $"{set_data.m_sIcon}.png";
                                CPossessionItem item = CGameWork.m_PossessionItems.Find((CPossessionItem i_item) => { return i_item.m_Data.m_sID == currency; });
                                if (item != null) { curr = item.m_Count; }
                                CheckOpenAssetBundle($"{set_data.m_sIcon}.arc");
                            }

                        }
                        var spriteIcon = CResource.LoadSpriteCreate($"Item/{icon}", EAssetBundleType.UI_Data_Common_Icon);
                        trs.Find("Icon_Item_Type").gameObject.GetComponent<Image>().sprite = spriteIcon;
                        trs.Find("Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(curr);
                        // Stored even when 0, so the product buttons can compare prices for every
                        // currency shown.
                        m_dicHaveCurrency[currency] = curr;
                    }
                }
            }
        }
    }
}
