/*
 * Runs the shop screen. Start loads the shop prefab and its dialog prefabs under this scene's
 * canvases, registers the header and tab buttons, initialises the store purchase module and
 * requests the shop list. After that, Update drives a MODE state machine. It waits for the server,
 * the age check, the store product fetch and CDMMManager, then fills the current tab's scroll list
 * and polls its buttons. Tab presses and the confirm and result dialogs feed back into that loop
 * by setting m_Mode, and a finished purchase asks for the shop list again. Shop contents come from
 * the static CShops, looked up through the shared TAB order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Obdanor;
using Obdanor.Feature;
using Purchase;
using TMPro;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Battle;
using SelbeDex;
using PurchaseModule;
using EAssetBundleType = SelbeDex.UtDefine.EAssetBundleType;

namespace Galvarex.Home
{
    /// <summary>
    /// Dialogs that this class polls are the confirm, result, age-confirm and agreement components,
    /// which are attached at run time to the loaded prefabs.
    /// </summary>
    public class CShopBilling : CAssetBundleCollectorMonoBehaviour
    {
        public static int m_DummyMoney = 3000;

        /// <summary>
        /// Read and cleared by _BackKey. When true, leaving the shop removes the sub mode and takes
        /// precedence over m_BtlContinue.
        /// </summary>
        public static bool m_DeleteSceneAtReturn = false;
        /// <summary>
        /// Read and cleared by _BackKey. When true, leaving the shop goes through
        /// CBtlContinue.DelShopBilling instead of the home top scene.
        /// </summary>
        public static bool m_BtlContinue = false;
        /// <summary>
        /// Checked in the NET_API_RES step. When set, the product ID list is rebuilt and sent to
        /// PurchaseManager again before the product fetch, and then the flag is cleared.
        /// </summary>
        public static bool m_bHasDataDownload = false;

        /// <summary>
        /// Steps of the Update state machine. The normal loading path is NET_API_RES, then
        /// SET_PRODUCT, SET_PRODUCT_1, SET_SCROLL and SELECT. The other steps branch off for
        /// dialogs and then return to this path.
        /// </summary>
        enum MODE
        {
            AGE_CONFIRM,        // 年齢確認
            NET_API_RES,        // サーバーから結果通知中
            SET_PRODUCT,        // 商品ストアから結果通知中
            SET_PRODUCT_1,      // 商品情報設定
            SET_SCROLL,         // スクロール設定
            SELECT,             // 選択中
            CHANGE,             // 変更中
            PURCHASE_CONFIRM,   // 購入確認
            SHOP_EXEC_RES,      // 購入結果問い合わせ中
            RESULT,             // 結果表示中
            AGREEMENT,          // 規約表示
        }

        /// <summary>
        /// Replaced with NET_API_RES by Start before Update runs, because Update does nothing until
        /// m_bStartEnd is set.
        /// </summary>
        MODE m_Mode = MODE.AGE_CONFIRM;

        // タブ
        enum TAB
        {
            STONE,      // 幻想石ショップ
            NURTURE,    // 育成ショップ
            SPECIAL,    // スペシャルショップ
        }
        /// <summary>
        /// Also used as an index into m_lstShopType and m_strTabs. The enum order must therefore
        /// match the order of those lists.
        /// </summary>
        TAB m_Tab = TAB.STONE;

        List<string> m_lstShopName = new List<string>()
        {
            "幻想石ショップ",  // 課金ショップ
            "育成ショップ",  // 得点交換所
            "スペシャルショップ",
        };
        /// <summary>
        /// Shop type keys passed to CShops.GetData, indexed by (int)TAB. For example, TAB.NURTURE
        /// is 1 and selects "tsh".
        /// </summary>
        List<string> m_lstShopType = new List<string>()
        {
            "fsh",
            "tsh",
            "ssh",
        };

        const string m_strBackBtn = "Btn_Back_Horizontal";
        const string m_strAgreement0Btn = "Btn_Settlement";
        const string m_strAgreement1Btn = "Btn_Specific_Quotient";

        const string m_strGuideBtn = "Btn_Guide";

        const string m_strStoneBtn = "Btn_Billing_Stone";
        const string m_strNurtureBtn = "Btn_Nurture_Shop";
        const string m_strSpecialBtn = "Btn_Special_Shop";

        /// <summary>
        /// Tab button keys, also indexed by (int)TAB. _PushButton turns a pressed key back into a
        /// TAB by its position in this array.
        /// </summary>
        string[] m_strTabs = new string[] {
            m_strStoneBtn,
            m_strNurtureBtn,
            m_strSpecialBtn
        };

        /// <summary>
        /// Holds the fixed header, agreement, guide and tab buttons, which stay for the life of the
        /// screen.
        /// </summary>
        CButtonCtr m_BtnCtr = new CButtonCtr();
        /// <summary>
        /// Holds only the product entry buttons, so that DelButtonAll can clear them on a tab
        /// change or a purchase without touching the fixed buttons.
        /// </summary>
        CButtonCtr m_ProductBtnCtr = new CButtonCtr();

        Transform m_Canvas;

        GameObject m_MainUI;

        /// <summary>
        /// Index order matters: 0 is purchase confirm, 1 is shortage, 2 is result, 3 is age confirm
        /// and 4 is settlement method. The code below attaches components by these indices.
        /// </summary>
        List<GameObject> m_lstUI = new List<GameObject>();

        /// <summary>
        /// Keyed by TAB. Each scroll view is hidden at start, and SET_SCROLL shows only the one for
        /// the current tab.
        /// </summary>
        Dictionary<TAB, GameObject> m_dicScroll = new Dictionary<TAB, GameObject>();
        Dictionary<TAB, Transform> m_dicContent = new Dictionary<TAB, Transform>();

        CPurchaseConfirm m_PurchaseConfirm;
        CPurchaseResult m_PurchaseResult;
        CShopAgeConfirm m_AgeConfirm;
        CShopAgreement m_Agreement;

        /// <summary>
        /// Builds the product ID list first, because PurchaseManager.Initialize reads
        /// AppSettings.ProductList. It also copies the current server URL into the settings before
        /// initialising.
        /// </summary>
        public static void PurchaseInit()
        {
            UpdateProductList();
            Manager.SystemManager.AppSettings.ServerUrl = CNetworkRequest.nowServerUrl;
            PurchaseManager.Initialize(Manager.SystemManager.AppSettings.ProductList);
        }

        /// <summary>
        /// Collects the product ID of every entry in DShopBuyProductGroup, in the data's
        /// enumeration order, and stores the array in AppSettings.ProductList.
        /// </summary>
        private static void UpdateProductList()
        {
            var productGroup = DShopBuyProductGroup.GetDataAll();
            var products = new List<string>();
            products.AddRange(productGroup.Select((keyValue) => keyValue.Value.GetProductID()));
            Manager.SystemManager.AppSettings.ProductList = products.ToArray();
        }

        /// <summary>
        /// Does a linear search over all product groups and returns the key of the first group
        /// whose product ID matches. If no group matches, it returns an empty string.
        /// </summary>
        public static string GetProductGroupID( string str_product_id )
        {
            var productGroup = DShopBuyProductGroup.GetDataAll();

            foreach ( var t in productGroup )
            {
                if ( t.Value.GetProductID() == str_product_id )
                {
                    return t.Key;
                }
            }

            return "";
        }

        // 開始
        IEnumerator Start()
        {
            // ダイアログ用のキャンバスをこの画面のものに変更する
            Scene scene = gameObject.scene;
            // Searches the scene this component lives in for root objects named "Canvas" and
            // "Canvas_Dialog". The code below dereferences both, so the scene must contain each of
            // them.
            Scene sp = SceneManager.GetSceneByName(scene.name);

            GameObject[] objs = sp.GetRootGameObjects();
            Transform canvas = null;
            Transform canvasDialog = null;
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].name == "Canvas")
                {
                    m_Canvas = canvas = objs[i].transform;
                }
                else if (objs[i].name == "Canvas_Dialog")
                {
                    canvasDialog = objs[i].transform;
                    // Raises the dialog canvas's sort priority so that dialogs draw above the shop
                    // UI.
                    CCanvasOrder.SetPriority(canvasDialog, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
                }
            }

            // UIを追加する
            Transform safeArea = canvas.Find("SafeArea");
            CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", safeArea, EAssetBundleType.UI_Common);
            m_MainUI = CResource.LoadPrefab("Object_Shop.prefab", "Object_Shop", safeArea, EAssetBundleType.UI_Shop);

            // Hides the parts of the shared shop prefab that this screen does not use. The
            // Possess_Item header is turned back on later by SetCurrency.
            m_MainUI.transform.Find("Character_bustup").gameObject.SetActive(false);
            m_MainUI.transform.Find("Exchange").gameObject.SetActive(false);
            m_MainUI.transform.Find("Billing_Stone").gameObject.SetActive(true);
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item").gameObject.SetActive(false);
            m_MainUI.transform.Find("Header_Title_Glow_v/Content_Btn_Header").gameObject.SetActive(false);
            m_MainUI.transform.Find("Billing_Stone/Base/Btn/Btn_Settlement").gameObject.SetActive(false);

            // ダイアログ
            safeArea = canvasDialog.Find("SafeArea");
            // The order of these Add calls sets the m_lstUI indices used below and in Update.
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Confirm.prefab", "Window_Dialog_Purchase_Confirm", safeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Shortage.prefab", "Window_Dialog_Purchase_Shortage", safeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Purchase_Result.prefab", "Window_Dialog_Purchase_Result", safeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Age_Confirm.prefab", "Window_Dialog_Age_Confirm", safeArea, EAssetBundleType.UI_Shop));
            m_lstUI.Add(CResource.LoadPrefab("Window_Dialog_Settlement_Method.prefab", "Window_Dialog_Settlement_Method", safeArea, EAssetBundleType.UI_Shop));
            // Every dialog starts hidden, and the attached components open them when needed.
            foreach (GameObject ui in m_lstUI)
            {
                ui.SetActive(false);
            }
            // The confirm dialog also receives the dialog SafeArea, while the others receive only
            // the main canvas.
            m_PurchaseConfirm = m_lstUI[0].AddComponent<CPurchaseConfirm>();
            m_PurchaseConfirm.Init(canvas, safeArea);

            m_PurchaseResult = m_lstUI[2].AddComponent<CPurchaseResult>();
            m_PurchaseResult.Init(canvas);

            m_Agreement = m_lstUI[4].AddComponent<CShopAgreement>();
            m_Agreement.Init(canvas);

            m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());
            m_ProductBtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

            m_MainUI.transform.Find("Header_Title_Glow_v/Btn_Menu").gameObject.SetActive(false);

            // The back button and the Android back key both go through _BackKey, so the
            // open-dialog guards there apply to both.
            m_BtnCtr.AddButton(m_strBackBtn, m_MainUI.transform.Find("Header_Title_Glow_v/Btn_Back_Horizontal").gameObject, _PushButton, null, null, null, null, null).SetAndroidBackKey(() => { _BackKey(); });
            m_BtnCtr.AddButton(m_strAgreement0Btn, m_MainUI.transform.Find("Billing_Stone/Base/Btn/Btn_Settlement").gameObject, _PushButton, null, null, null, null, null);
            m_BtnCtr.AddButton(m_strAgreement1Btn, m_MainUI.transform.Find("Billing_Stone/Base/Btn/Btn_Specific_Quotient").gameObject, _PushButton, null, null, null, null, null);
            m_BtnCtr.AddButton(m_strGuideBtn, m_MainUI.transform.Find("Header_Title_Glow_v/Title/Btn_Guide").gameObject, _PushButton, null, null, null, null, null);

            // Each tab button is looked up under Tab_List_Category by its key. The object names
            // must therefore match the m_strTabs entries.
            foreach ( var t in m_strTabs )
            {
                m_BtnCtr.AddButton(t, m_MainUI.transform.Find("Billing_Stone/Base/Tab_List_Category/" + t).gameObject, _PushButton, null, null, null, null, null);
            }

            // Marks the stone tab as selected, matching the initial m_Tab value of STONE.
            m_BtnCtr.GetButton(m_strStoneBtn).ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Selected);

            m_MainUI.transform.Find("Header_Title_Glow_v/Title/Txt_Title_Glow").gameObject.GetComponent<TextMeshProUGUI>().text = "幻想石関連ショップ";

            // Badges stay hidden until SetTabBadge has shop data to show.
            m_BtnCtr.GetButtonObj(m_strStoneBtn).transform.Find("Badge").gameObject.SetActive(false);
            m_BtnCtr.GetButtonObj(m_strNurtureBtn).transform.Find("Badge").gameObject.SetActive(false);
            m_BtnCtr.GetButtonObj(m_strSpecialBtn).transform.Find("Badge").gameObject.SetActive(false);

            m_dicScroll[TAB.STONE] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View").gameObject;
            m_dicScroll[TAB.STONE].SetActive(false);
            m_dicContent[TAB.STONE] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View/Viewport/Content");

            m_dicScroll[TAB.NURTURE] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View_Nurture_Shop").gameObject;
            m_dicScroll[TAB.NURTURE].SetActive(false);
            m_dicContent[TAB.NURTURE] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View_Nurture_Shop/Viewport/Content");

            m_dicScroll[TAB.SPECIAL] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View_Sp_Shop").gameObject;
            m_dicScroll[TAB.SPECIAL].SetActive(false);
            m_dicContent[TAB.SPECIAL] = m_MainUI.transform.Find("Billing_Stone/Base/Scroll View_Sp_Shop/Viewport/Content");

            // Raises DOTween's capacity to 500 tweeners and 50 sequences before the list items are
            // built.
            int tweenNum = 500;
            int loopNum = 50;
            DOTween.SetTweensCapacity(tweenNum, loopNum);

            // Requests the shop list only after any request already in progress has finished.
            // Update picks up the result in NET_API_RES.
            PurchaseInit();
            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });

            CNetworkRequest.ReqApiShopList();
            m_Mode = MODE.NET_API_RES;
            yield return null;

            // Set last so that Update cannot run the state machine against fields that Start has
            // not finished setting up.
            m_bStartEnd = true;
        }

        /// <summary>
        /// Gates Update until Start has completed, because Start is a coroutine that spans several
        /// frames.
        /// </summary>
        bool m_bStartEnd = false;

        /// <summary>
        /// Holds the purchase-limit error dialog created in _PushProductButton.
        /// </summary>
        CDialog m_Dialog = null;

        private void Update()
        {
            if(!m_bStartEnd)
                return;

            switch ( m_Mode )
            {
                case MODE.AGE_CONFIRM: // 年齢確認
                    // Once the age dialog closes: on success, the shop list is requested again,
                    // waiting first if a request is still in progress; on failure, the player
                    // returns to the home top scene.
                    if (m_AgeConfirm.IsClose())
                    {
                        if (m_AgeConfirm.IsSuccess())
                        {
                            if(CNetworkRequest.isStatusConnecting)
                                break;

                            CNetworkRequest.ReqApiShopList();
                            m_Mode = MODE.NET_API_RES;
                        }
                        else
                            CHomeTop.SceneSetting(0);
                    }
                    break;

                case MODE.NET_API_RES: // サーバーから結果通知中
                    if (CNetworkRequest.isStatusConnecting)
                        break;

                    // A chargeable price of -2 means the server reports no age set. The age
                    // dialog's component is attached and opened, and the flow returns here after a
                    // successful confirm.
                    if (CShops.m_ChargeablePrice == -2) // 年齢未設定
                    {
                        m_AgeConfirm = m_lstUI[3].AddComponent<CShopAgeConfirm>();
                        m_AgeConfirm.Init(m_Canvas);
                        m_AgeConfirm.Open();
                        m_Mode = MODE.AGE_CONFIRM;
                        break;
                    }

                    // Stays in this step until the store module, initialised in Start, reports
                    // that it is ready.
                    if (!PurchaseManager.IsInitialized)
                        break;

                    if (m_bHasDataDownload)
                    {
                        UpdateProductList();
                        PurchaseManager.UpdateProducts(Manager.SystemManager.AppSettings.ProductList, null);
                        m_bHasDataDownload = false;
                    }

                    m_Mode = MODE.SET_PRODUCT;
                    break;

                case MODE.SET_PRODUCT: // ストアから結果通知中
                    // Waits for the store product update to finish. If that update fails, this
                    // step keeps waiting and never moves on.
                    if (PurchaseManager.m_bProductUpdating || !PurchaseManager.m_bProductUpdateSuccess)
                        break;

                    // Passes the store's product details for the current ID list to CShops. It
                    // then resumes CDMMManager and drops into SET_PRODUCT_1 in the same frame.
                    CShops.SetPurchaseProductInfo(PurchaseManager.GetProducts(Manager.SystemManager.AppSettings.ProductList).ToList());

                    CDMMManager.Instance.Resume();
                    m_Mode = MODE.SET_PRODUCT_1;
                    goto case MODE.SET_PRODUCT_1;

                case MODE.SET_PRODUCT_1: // 商品情報設定
                    if (!CDMMManager.Instance.IsDone())
                        break;

                    {
                        SetCurrency();
                        SetTabBadge();

                        // リストを設定する
                        if (IsProductExist(m_Tab))
                        {
                            CShops.CData shop = CShops.GetData(m_lstShopType[(int)m_Tab]);
                            CreateScrollItem(m_dicContent[m_Tab], shop.m_lstProduct);
                        }
                        else
                        {
                            m_dicContent[m_Tab].gameObject.SetActive(false);
                        }
                        m_Mode = MODE.SET_SCROLL;
                    }
                    break;

                case MODE.SET_SCROLL: // スクロール設定
                    // Shows exactly one scroll view, the one for m_Tab, before the entries are
                    // filled in.
                    m_dicScroll[TAB.STONE].gameObject.SetActive(m_Tab == TAB.STONE);
                    m_dicScroll[TAB.NURTURE].gameObject.SetActive(m_Tab == TAB.NURTURE);
                    m_dicScroll[TAB.SPECIAL].gameObject.SetActive(m_Tab == TAB.SPECIAL);

                    SetScroll();
                    m_Mode = MODE.SELECT;
                    break;

                case MODE.SELECT: // 選択中
                    // Input is polled only in SELECT, so buttons do nothing while the state
                    // machine is loading or a dialog is open.
                    m_BtnCtr.Update();
                    m_ProductBtnCtr.Update();
                    break;

                case MODE.CHANGE: // 変更中
                    // A tab change sends no new server request. It reruns the product steps from
                    // NET_API_RES using the current CShops data and the new m_Tab.
                    m_Mode = MODE.NET_API_RES;
                    break;

                case MODE.PURCHASE_CONFIRM: // 購入確認
                    // Waits for the dialog to close and for the network to be idle. A cancel
                    // rebuilds the list from SET_PRODUCT. A confirm clears the product buttons and
                    // waits for the purchase result. The dialog's flags are then cleared so the
                    // next open starts fresh.
                    if (m_PurchaseConfirm.IsClose())
                    {
                        if(CNetworkRequest.isStatusConnecting)
                            break;

                        if(m_PurchaseConfirm.IsCancel())
                            m_Mode = MODE.SET_PRODUCT;
                        else
                        {
                            m_ProductBtnCtr.DelButtonAll();
                            m_Mode = MODE.SHOP_EXEC_RES;
                        }

                        m_PurchaseConfirm.FlagClear();
                    }
                    break;

                case MODE.SHOP_EXEC_RES: // 購入結果問い合わせ中
                    if (CNetworkRequest.isStatusConnecting)
                        break;

                    // Shows the result using the buy info held in the static
                    // CPurchaseConfirm.m_BuyInfo once the purchase request is done.
                    m_PurchaseResult.Open(CPurchaseConfirm.m_BuyInfo);
                    m_Mode = MODE.RESULT;
                    break;

                case MODE.RESULT:
                    // After the result closes, the shop list is fetched again so that counts,
                    // sold-out states and currency reflect the purchase.
                    if (m_PurchaseResult.IsClose())
                    {
                        if(CNetworkRequest.isStatusConnecting)
                            break;

                        CNetworkRequest.ReqApiShopList();
                        m_Mode = MODE.NET_API_RES;
                    }
                    break;

                case MODE.AGREEMENT:
                    // Returns to SELECT as soon as the agreement dialog reports closed.
                    if (m_Agreement.IsClose())
                    {
                        m_Mode = MODE.SELECT;
                    }
                    break;
            }
        }

        #region ボタン処理

        /// <summary>
        /// Ignores the back action while any dialog is visible. The age dialog is checked for null
        /// because it exists only after the server reported no age. The two static flags are
        /// cleared as they are used, so the next visit returns to the home top scene unless a flag
        /// is set again.
        /// </summary>
        void _BackKey()
        {
            if(this.m_PurchaseConfirm.gameObject.activeSelf)
                return;
            if(this.m_PurchaseResult.gameObject.activeSelf)
                return;
            if(this.m_Agreement.gameObject.activeSelf)
                return;
            if(m_AgeConfirm != null && this.m_AgeConfirm.gameObject.activeSelf)
                return;

            CSound.PlaySE( CSnddef.SE_CANCEL );
            if (m_DeleteSceneAtReturn)
            {
                m_DeleteSceneAtReturn = false;
                CHomeMode.DelSubMode(0);
            }
            else if (m_BtlContinue)
            {
                m_BtlContinue = false;
                CBtlContinue.DelShopBilling();
            }
            else
                CHomeTop.SceneSetting(0);
        }

        // ボタン処理
        private void _PushButton(CButton i_Btn)
        {
            // Dispatches on the key given to AddButton. Only buttons registered in m_BtnCtr arrive
            // here, while product buttons go to _PushProductButton.
            switch (i_Btn.m_Key)
            {
                case m_strBackBtn: // 戻る
                    _BackKey();
                    break;

                case m_strAgreement0Btn:
                    {
                        // 資金決済法に基づく表示 を出力
                        var const_key_value = new string[]{
                            "prod_webview_shikin_i",
                            "prod_webview_shikin",
                            "prod_webview_info_common",
                        };
                        // Tries each constant key in order and opens the first non-empty URL in a
                        // web view. For example, if the first key is missing or empty, the second
                        // key's URL is used. The break leaves only the foreach. If no key yields a
                        // URL, only the sound plays.
                        foreach (var key_value in const_key_value)
                        {
                            var const_data = DConstDef.GetData(key_value);
                            if (const_data != null)
                            {
                                var url = const_data.GetString();
                                if (0 < url.Length)
                                {
                                    CWebViewPopup.Create(url, "資金決済法に基づく表示", "", "", "");
                                    break;
                                }
                            }
                        
                        }                        
                        CSound.PlaySE( CSnddef.SE_SELECT );
                    }
                    break;

                case m_strAgreement1Btn:
                    // 特定商取引法に基づく表示 を出力
                    var const_key_value_1 = new string[]{
                        "prod_webview_tokutei",
                        "prod_webview_info_common",
                    };
                    // Uses the same first-non-empty lookup as above, with its own list of keys.
                    foreach (var key_value in const_key_value_1)
                    {
                        var const_data = DConstDef.GetData(key_value);
                        if (const_data != null)
                        {
                            var url = const_data.GetString();
                            if (0 < url.Length)
                            {
                                CWebViewPopup.Create(url, "特定商取引法に基づく表示", "", "", "");
                                break;
                            }
                        }
                    }
                    CSound.PlaySE( CSnddef.SE_SELECT );
                    break;

                case m_strStoneBtn:
                case m_strNurtureBtn:
                case m_strSpecialBtn:
                    {
                        // Marks the pressed tab as selected and resets the others to normal. It
                        // also sets m_Tab from the pressed tab's array index, so the third button
                        // selects TAB.SPECIAL.
                        for (int i = 0; i < m_strTabs.Length; i++)
                        {
                            string str_btn = m_strTabs[i];
                            if (i_Btn.m_Key == str_btn)
                            {
                                i_Btn.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Selected);
                                m_Tab = (TAB)i;
                            }
                            else
                            {
                                m_BtnCtr.GetButton(str_btn).ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                            }
                        }
                        m_BtnCtr.Update();

                        CSound.PlaySE( CSnddef.SE_SELECT );

                        // The product buttons are dropped because the new tab's entries
                        // re-register them by name in SetScroll. The CHANGE step then rebuilds the
                        // list.
                        m_ProductBtnCtr.DelButtonAll();
                        m_Mode = MODE.CHANGE;
                    }
                    break;

                case m_strGuideBtn: // ガイド（Yes/Noなし）
                    CGuideWindow.Create("guide_shop");
                    CSound.PlaySE( CSnddef.SE_SELECT );
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only in SELECT and with no request in progress. It finds the product whose ID
        /// equals the button key, which CreateScrollItem set as the entry's name.
        /// </summary>
        private void _PushProductButton(CButton i_Btn)
        {
            if (m_Mode != MODE.SELECT)
            {
                return;
            }
            if( CNetworkRequest.isStatusConnecting )
            {
                return;
            }

            CShops.CData shop = CShops.GetData(m_lstShopType[(int)m_Tab]);
            foreach (var product in shop.m_lstProduct)
            {
                if (product.m_strID == i_Btn.m_Key)
                {
                    // 購入限度額チェック
                    if( CShops.m_ChargeablePrice != -1 && CShops.m_ChargeablePrice < product.m_Price )
                    {
                        m_Dialog = new CDialog(CDialog.EType.OK, "エラー", "お客様の\n購入限度額を超過するため\n購入できません");
                        break;
                    }

                    // Prevents opening a second confirm dialog on top of one already showing.
                    if (m_PurchaseConfirm.IsOpen())
                        break;

                    bool bIsNoComsumeMsg = false;
                    // For a product marked new, a view request is sent and the confirm dialog is
                    // told so through the last argument.
                    if (product.m_bNew)
                    {
                        CNetworkRequest.ReqApiShopView(shop.m_strID, product.m_strID);
                        bIsNoComsumeMsg = true;
                    }

                    // The third argument tells the dialog whether this is the stone tab. Switching
                    // to PURCHASE_CONFIRM hands control to Update until the dialog closes.
                    m_PurchaseConfirm.Open(shop.m_strID, product, m_Tab == TAB.STONE, bIsNoComsumeMsg);
                    m_Mode = MODE.PURCHASE_CONFIRM;
                    break;
                }
            }
        }

        #endregion

        // ショップがあるかのチェック
        bool IsProductExist(TAB tab)
        {
            // A tab counts as having products only if its shop exists, has setting data and lists
            // at least one product.
            CShops.CData shop = CShops.GetData(m_lstShopType[(int)tab]);
            if (shop == null || shop.m_SettingData == null || shop.m_lstProduct.Count == 0)
            {
                return false;
            }
            return true;
        }

        // ボタンのバッジにをつける
        void SetTabBadge()
        {
            // Walks the shop types in TAB order, so index j also selects the matching tab button.
            // Tabs whose shop is null keep the badge hidden that Start set.
            for (int j = 0; j < m_lstShopType.Count; ++j)
            {
                // 表示処理をかける
                CShops.CData shop = CShops.GetData(m_lstShopType[j]);
                if (shop != null)
                {
                    var obj = m_BtnCtr.GetButtonObj(m_strTabs[j]).transform.Find("Badge").gameObject;
                    obj.SetActive(true);
                    obj.transform.Find("New").gameObject.SetActive(shop.m_bNew);

                    bool bCampaign = false;
                    foreach (var data in shop.m_lstDetailData)
                    {                        
                        // Detail entries whose start or end date fails to parse are skipped. A
                        // campaign counts as running when start is at or before server time and
                        // server time is at or before end. TimeSpan parts share one sign, so
                        // checking that each part is at most zero tests that the span is not
                        // positive to the second. For example, start 10:00, now 10:30 and end
                        // 12:00 give -30 minutes and then -1:30, so the campaign mark turns on.
                        if(CNowTime.StringToDateTime(data.m_sCampaignDispStartDate, out var startDate) && CNowTime.StringToDateTime(data.m_sCampaignDispEndDate, out var endDate))
                        {
                            var timeSpan = startDate - CNetworkRequest.serverTime;
                            if (timeSpan.Days <= 0 && timeSpan.Hours <= 0 && timeSpan.Minutes <= 0 && timeSpan.Seconds <= 0)
                            {
                                timeSpan = CNetworkRequest.serverTime - endDate;
                                if (timeSpan.Days <= 0 && timeSpan.Hours <= 0 && timeSpan.Minutes <= 0 && timeSpan.Seconds <= 0)
                                {
                                    bCampaign = true;                                    
                                    break;
                                }
                            }
                        }
                    }
                    obj.transform.Find("Campaign").gameObject.SetActive(bCampaign);


                }
            }
        }

        // スクロール項目の作成（子要素のon,offのみ）
        void CreateScrollItem(Transform content, List<CShops.CData.CProduct> lst_product)
        {
            // The first child acts as the template and must exist. Existing children are reused by
            // index, and a clone of the template is added for each product beyond the current
            // child count. Each entry is renamed to its product ID.
            GameObject product_base = content.GetChild(0).gameObject;

            int count = content.childCount;
            for (int i = 0; i < lst_product.Count; ++i)
            {
                CShops.CData.CProduct product = lst_product[i];

                GameObject product_tmp = (i < count) ? content.GetChild(i).gameObject : GameObject.Instantiate(product_base, content);
                product_tmp.name = product.m_strID;
            }
        }

        /// <summary>
        /// Signature shared by the two entry setters, so that SetScroll can choose one per tab.
        /// </summary>
        delegate void SetScrollItem(Transform t, CShops.CData.CProduct product);

        // スクロール項目の設定
        void SetScroll()
        {
            // Assumes CreateScrollItem has already given the content at least as many children as
            // there are products.
            CShops.CData shop = CShops.GetData(m_lstShopType[(int)m_Tab]);
            if (shop == null)
            {
                return;
            }
            Transform content = m_dicContent[m_Tab];
            // The stone tab uses its own layout. The nurture and special tabs both use
            // SetSpecialShopScrollItem.
            SetScrollItem func = (m_Tab == TAB.STONE) ? SetStoneShopScrollItem : new SetScrollItem(SetSpecialShopScrollItem);

            for (int i = 0; i < shop.m_lstProduct.Count; ++i)
            {
                GameObject obj = content.GetChild(i).gameObject;
                CShops.CData.CProduct product = shop.m_lstProduct[i];
                
                // An entry with no store product info is hidden but stays in the list, so child
                // indices keep matching product indices.
                obj.SetActive(product.m_ProductInfo != null); // 不正値の商品が存在したりするとリストの個数変更なし
                func(obj.transform, product);

                var button = obj.GetComponent<UnityEngine.UI.Button>();
                button.transition = UnityEngine.UI.Selectable.Transition.Animation;


                // Reuses a button already registered under this name, and otherwise registers one
                // that routes to _PushProductButton.
                var btn = m_ProductBtnCtr.GetButton(obj.name);
                if (btn == null)
                    btn = m_ProductBtnCtr.AddButton(obj.name, obj, _PushProductButton, null, null, null, null, null );

                // Only one disabled reason is shown, checked in order: sold out, then VIP, then
                // cannot hold more. Each one makes the button non-interactable.
                if (product.m_bSoldOut) // 売り切れ
                {
                    btn.Interactable(false);
                    if ( m_Tab == TAB.STONE ) // 石ショップは専用の Text_Attention
                    {
                        obj.transform.Find("Object/Disable_Cover/Text_Attention").gameObject.GetComponent<TextMeshProUGUI>().text = "SOLD OUT";
                    }
                    else // 他のショップは Text_Attention_02
                    {
                        obj.transform.Find("Object/Disable_Cover/Text_Attention_02").gameObject.SetActive(true);
                        obj.transform.Find("Object/Disable_Cover/Text_Attention_01").gameObject.SetActive(false);
                    }
                }
                else if ( product.m_bVIP ) // ユーザーランク不足
                {
                    btn.Interactable(false);
                    obj.transform.Find("Object/Disable_Cover/Text_Attention_02").gameObject.SetActive(false);
                    obj.transform.Find("Object/Disable_Cover/Text_Attention_01").gameObject.SetActive(true);

                }
                else if (product.m_bDoNotHave) // これ以上持てない
                {
                    btn.Interactable(false);
                    // The Text_Attention label is created on first need by cloning
                    // Text_Attention_01, and later calls find it by that name.
                    var txt = obj.transform.Find("Object/Disable_Cover/Text_Attention");
                    if( txt == null )
                    {
                        txt = GameObject.Instantiate( obj.transform.Find("Object/Disable_Cover/Text_Attention_01").gameObject, obj.transform.Find("Object/Disable_Cover") ).transform;
                        txt.name = "Text_Attention";
                    }
                    txt.gameObject.GetComponent<TextMeshProUGUI>().text = "これ以上持てません";

                    obj.transform.Find("Object/Disable_Cover/Text_Attention_02").gameObject.SetActive(false);
                    obj.transform.Find("Object/Disable_Cover/Text_Attention_01").gameObject.SetActive(false);
                }
            }
        }
        
        // スクロール項目の設定（課金ショップ）

        void SetStoneShopScrollItem(Transform t, CShops.CData.CProduct product)
        {
            // The visible content sits under the entry's first child.
            Transform item = t.GetChild(0);

            var product_group = product.m_BuyProductGroup;

            //-------------------------------------
            // アイコン
            var stoneData = DItemIllusionStone.GetData("f_stn_02");
            if(stoneData != null)
            {
                CheckOpenAssetBundle(stoneData.m_sIconImg + ".arc"); // icon追加
                CIconUtility.ChangeItemListIconToStone(item.Find("Icon").GetChild(0), stoneData);
            }
     
            // バッジ
            item.Find("Badge/New").gameObject.SetActive(product.m_bNew);
            item.Find("Badge/Sale").gameObject.SetActive(false);
            item.Find("Badge/Campaign").gameObject.SetActive(false);

            // 商品の名前
            item.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = product.m_Name;

            // 個数制限（上）
            bool bIsEventEndtime = false;
            var numLimit = item.Find("Object_Conditions/Num_Limit").gameObject;
            // Dates whose year is 1 are treated as unset, because that is the default DateTime
            // year. An expiry date takes precedence over a sale end date.
            if (product.m_ExpirationDate.Year != 1)
            {   //有効期限
                numLimit.SetActive(true);
                numLimit.transform.Find("Text_Limit").gameObject.SetActive(false); // 購入限定

                // Shows only the largest whole unit left. For example, 2 days 5 hours shows the
                // day count, and 3 hours 20 minutes shows the hour count. Less than one minute
                // gives empty text, which hides the label.
                var timeSpan = product.m_ExpirationDate - CNetworkRequest.serverTime;
                string work = "";
                if (0 < timeSpan.Days)
                    work = string.Format("有効期限切れまで あと{0}日", timeSpan.Days);
                else if (0 < timeSpan.Hours)
                    work = string.Format("有効期限切れまで あと{0}時間", timeSpan.Hours);
                else if (0 < timeSpan.Minutes)
                    work = string.Format("有効期限切れまで あと{0}分", timeSpan.Minutes);

                numLimit.SetActive(0 < work.Length);
                if (numLimit.activeSelf)
                    numLimit.GetComponent<TextMeshProUGUI>().text = work;
            }
            else if (product.m_SaleEndDate.Year != 1)
            {
                numLimit.SetActive(true);
                numLimit.transform.Find("Text_Limit").gameObject.SetActive(true); // 購入限定

                // Taking one minute off server time adds a minute to the remaining span. For
                // example, 30 seconds left becomes 1 minute 30 seconds and shows one minute
                // instead of hiding.
                var time = CNetworkRequest.serverTime.AddMinutes(-1);
                var timeSpan = product.m_SaleEndDate - time;
                string work = "";
                if (0 < timeSpan.Days)
                    work = string.Format("あと{0}日", timeSpan.Days);
                else if (0 < timeSpan.Hours)
                    work = string.Format("あと{0}時間", timeSpan.Hours);
                else if (0 < timeSpan.Minutes)
                    work = string.Format("あと{0}分", timeSpan.Minutes);

                numLimit.SetActive(0 < work.Length);
                if (numLimit.activeSelf)
                {
                    numLimit.GetComponent<TextMeshProUGUI>().text = work;
                    bIsEventEndtime = true;
                }
            }
            else
                numLimit.SetActive(false);

            // カウント数
            if (product.m_ExpirationDate.Year == 1)
            {
                var count2 = item.Find("Object_Conditions/Num_Count").gameObject;
                count2.SetActive(0 < product_group.m_iBuyLimit);
                if (count2.activeSelf)
                {
                    count2.GetComponent<TextMeshProUGUI>().text = "あと" + (product_group.m_iBuyLimit - product.m_Count) + "回";
                }
            }

            
            // 個数制限（下）
            if (!bIsEventEndtime)
            {
                var numLimit2 = item.Find("Object_Conditions/Num_Limit").gameObject;
                numLimit2.SetActive(product.m_ResetTime.Year != 1);
                if (numLimit2.activeSelf)
                {
                    numLimit2.transform.Find("Text_Limit").gameObject.SetActive(false); // 購入限定

                    var time = CNetworkRequest.serverTime.AddMinutes(-1);
                    var timeSpan = product.m_ResetTime - time;
                    string work = "";
                    if (0 < timeSpan.Days)
                        work = string.Format("あと{0}日", timeSpan.Days);
                    else if (0 < timeSpan.Hours)
                        work = string.Format("あと{0}時間", timeSpan.Hours);
                    else if (0 < timeSpan.Minutes)
                        work = string.Format("あと{0}分", timeSpan.Minutes);

                    numLimit2.SetActive(0 < work.Length);
                    if (numLimit2.activeSelf)
                    {
                        numLimit2.GetComponent<TextMeshProUGUI>().text = work;
                    }
                }
            }


            // ベースレート
            item.Find("Rate").gameObject.SetActive(false);

            // レート
            var rate1 = item.Find("Rate (1)");
            rate1.gameObject.SetActive(true);

            int iBilling = 0;
            int iFree = 0;

            // Without coin data, both paid and free amounts show as 0.
            if (product.m_FifoCoin != null)
            {
                iBilling = product.m_FifoCoin.m_iPaidCoin;
                iFree = product.m_FifoCoin.m_iFreeCoin;
            }

            rate1.Find("Billing").gameObject.GetComponent<TextMeshProUGUI>().text = "【有償】" + CString.ChangeCommaNumberL(iBilling);
            rate1.Find("Billing/Free").gameObject.GetComponent<TextMeshProUGUI>().text = "(無償オマケ " + CString.ChangeCommaNumberL(iFree) + ")";


            // GetCurrencyIconName returns null, so this icon is currently hidden.
            var settleCurrncyIconName = GetCurrencyIconName(product_group);
            var settleCurrncyIconObj = rate1.Find("Num_Count/Icon_Item_Type").gameObject;
            settleCurrncyIconObj.SetActive(settleCurrncyIconName != null);
            if (settleCurrncyIconObj.activeSelf)
            {
                settleCurrncyIconObj.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(settleCurrncyIconName, EAssetBundleType.UI_Data_Common_Icon);
            }

            rate1.Find("Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(product.m_Price) + "pt";

        }// SetStoneShopScrollItem

        // スクロール項目の設定（スペシャルショップ）
        void SetSpecialShopScrollItem(Transform t, CShops.CData.CProduct product)
        {
            // Fills the nurture and special entries with the same largest-unit countdown rules as
            // the stone setter, but uses this layout's object paths.
            Transform item = t.GetChild(0);    

            var product_group = product.m_BuyProductGroup;

            // 商品の名前
            item.Find("Name_Item").gameObject.GetComponent<TextMeshProUGUI>().text = product_group.m_sProdGroupName;


            // ベースレート
            item.Find("Rate/Billing").gameObject.SetActive(false);

            // レート
            bool bIsEventEndtime = false;
            var settle_currncy_icon_name = GetCurrencyIconName(product_group);
            var settle_currncy_icon = item.Find("Rate/Icon_Item_Type").gameObject;
            settle_currncy_icon.SetActive(settle_currncy_icon_name != null);
            if (settle_currncy_icon.activeSelf)
            {
                settle_currncy_icon.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(settle_currncy_icon_name, EAssetBundleType.UI_Data_Common_Icon);
            }

            item.Find("Rate/Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(product.m_Price) + "pt";

            // 購入可能回数
            var count = item.Find("Base_Limit/Text_Count").gameObject;
            // The purchase count label is shown only for non-expiring products, and the whole
            // label is hidden when the group has no buy limit.
            count.SetActive(product.m_ExpirationDate.Year == 1);
            if (count.activeSelf)
            {
                var count2 = count.transform.Find("Num_Count").gameObject;
                count2.SetActive(0 < product_group.m_iBuyLimit);
                if (count2.activeSelf)
                    count2.GetComponent<TextMeshProUGUI>().text = "あと" + (product_group.m_iBuyLimit - product.m_Count) + "回";
                else
                    count.SetActive(false);
            }


            // VIP
            var vip = item.Find("Disable_Cover").gameObject;
            // The cover and its remaining-validity text appear only for VIP-marked products with
            // at least a minute left. The text is wrapped in a size tag at the label's maximum
            // font size.
            vip.SetActive(product.m_bVIP);
            if (vip.activeSelf)
            {
                var time = CNetworkRequest.serverTime.AddMinutes(-1);
                var timeSpan = product.m_ExpirationDate - time;
                string work = "";
                if (0 < timeSpan.Days)
                    work += string.Format("あと{0}日有効", timeSpan.Days);
                else if (0 < timeSpan.Hours)
                    work += string.Format("あと{0}時間有効", timeSpan.Hours);
                else if (0 < timeSpan.Minutes)
                    work += string.Format("あと{0}分有効", timeSpan.Minutes);

                vip.SetActive(0 < work.Length);
                if (vip.activeSelf)
                {
                    var text = item.Find("Disable_Cover/Text_Attention_01").gameObject.GetComponent<TextMeshProUGUI>();
                    int fonstSize = (int)text.fontSizeMax;
                    text.text = string.Format("<size={0}>【購入中】\n{1}</size>", fonstSize, work);
                }
            }

            // 販売期限
            var numLimit = item.Find("Base_Limit/Text_Limit").gameObject;
            // The sale end text is shown when a sale end date is set and at least a minute
            // remains. It then blocks the reset countdown below, which uses the same label.
            numLimit.SetActive(product.m_SaleEndDate.Year != 1);
            if (numLimit.activeSelf)
            {
                var time = CNetworkRequest.serverTime.AddMinutes(-1);
                var timeSpan = product.m_SaleEndDate - time;
                string work = "";
                if (0 < timeSpan.Days)
                    work = string.Format("あと{0}日", timeSpan.Days);
                else if (0 < timeSpan.Hours)
                    work = string.Format("あと{0}時間", timeSpan.Hours);
                else if (0 < timeSpan.Minutes)
                    work = string.Format("あと{0}分", timeSpan.Minutes);

                numLimit.SetActive(0 < work.Length);
                if (numLimit.activeSelf)
                {
                    numLimit.transform.Find("Num_Limit").gameObject.GetComponent<TextMeshProUGUI>().text = work;
                    bIsEventEndtime = true;
                }
            }

            // リセットまでの期限
            if (!bIsEventEndtime)
            {
                var numLimit2 = item.Find("Base_Limit/Text_Limit").gameObject;
                numLimit2.SetActive(product.m_ResetTime.Year != 1);
                if (numLimit2.activeSelf)
                {
                    var time = CNetworkRequest.serverTime.AddMinutes(-1);
                    var timeSpan = product.m_ResetTime - time;
                    string work = "";
                    if (0 < timeSpan.Days)
                        work = string.Format("あと{0}日", timeSpan.Days);
                    else if (0 < timeSpan.Hours)
                        work = string.Format("あと{0}時間", timeSpan.Hours);
                    else if (0 < timeSpan.Minutes)
                        work = string.Format("あと{0}分", timeSpan.Minutes);

                    numLimit2.SetActive(0 < work.Length);
                    if (numLimit2.activeSelf)
                    {
                        numLimit2.transform.Find("Num_Limit").gameObject.GetComponent<TextMeshProUGUI>().text = work;
                    }
                }
            }

            // バナー
            if (product_group.m_sListThumbImg != "")
            {
                CheckOpenAssetBundle(product_group.m_sListThumbImg + ".arc"); // banner追加

                item.Find("Banner").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate("ShopImages/" + product_group.m_sListThumbImg + ".png", EAssetBundleType.Banner);
            }


            // バッジ
            item.Find("Badge/New").gameObject.SetActive(product.m_bNew);
            item.Find("Badge/Sale").gameObject.SetActive(false);
            item.Find("Badge/Campaign").gameObject.SetActive(false);

        }

        /// <summary>
        /// Always returns null, so every caller hides its currency icon.
        /// </summary>
        private string GetCurrencyIconName(DShopBuyProductGroupData buy_product_group)
        {

            // 今は支払いは有償だけ

            return null;
            
        }

        // 通貨の設定
        void SetCurrency()
        {
            // Turns on the currency header that Start hid, with the stone display visible and the
            // exchange display hidden.
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item").gameObject.SetActive(true);
            m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item/Exchange").gameObject.SetActive(false);

            var icon_area = m_MainUI.transform.Find("Header_Title_Glow_v/Possess_Item/Stone");
            icon_area.gameObject.SetActive(true);

            // Opens the icon's asset bundle before loading its sprite.
            CheckOpenAssetBundle("mat00050001.arc");
            icon_area.Find("Icon").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate("Item/mat00050001.png", EAssetBundleType.UI_Data_Common_Icon);

            // Shows the total of paid, extra and game stones in the player data, with comma
            // grouping.
            long num = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
            icon_area.Find("Num_Count").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(num);
        }
    }
}
