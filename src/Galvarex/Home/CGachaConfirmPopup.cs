/*
 * Shows a confirmation dialog before a gacha draw and hands the user's choice back through a
 * static result. The Open coroutine refreshes the auto-sell setting, picks a prefab from the gacha
 * button and loads it. It attaches this component and calls Init, which chooses a per-type
 * initializer by the object's name. Each initializer sets the title, buttons and message, and
 * shows each balance before and after a simulated spend. A button press stores its Result, and the
 * out animation moves mSequence from Close to Closed in Update. The coroutine waits for Closed,
 * destroys the dialog, and the caller then reads GetResult.
 */
namespace Galvarex.Home
{
    using Galvarex.Game;
    using Galvarex.MD;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using Obdanor.Feature;
    using SelbeDex;
    using UnityEngine;
    using UnityEngine.UI;

    public class CGachaConfirmPopup : MonoBehaviour
    {
        /// <summary>
        /// Message keys passed to DSystemMessage.Format.
        /// </summary>
        private const string SysMesFriendGacha = "M0016_02";
        private const string SysMesRareGacha = "M0016_03";
        private const string SysMesTicketGacha = "M0016_04";
        private const string SysMesFreeFriendGacha = "M0016_05";
        private const string SysMesFreeFriendGachaNotify = "M0016_06";
        /// <summary>
        /// Static so the choice outlives the destroyed popup. Open resets it to Unassign, and it
        /// stays Unassign if Open ends without showing a dialog.
        /// </summary>
        private static Result mResult;
        private CButtonCtr mButtonControl;
        private CAnimation mAnimation;
        private CButton mButtonOk;
        private CButton mButtonCancel;
        private CButton mButtonAuto;
        private CButton mButtonShop;
        public Sequence mSequence;

        /// <summary>
        /// 結果を取得します。
        /// </summary>
        public static Result GetResult()
        {
            return mResult;
        }

        /// <summary>
        /// 表示
        /// </summary>
        public static IEnumerator Open(Transform root, CGachaButton gachaButton, bool isTutorial = false)
        {
            // Reloads mCurrent from the file so the auto-sell button label built in _InitButton
            // matches the saved setting.
            CAutoSellSetting.LoadSettingsExt();

            mResult = Result.Unassign;
            string itemid;
            string fileName = gachaButton.GetConfirmPrefab(out itemid);
            // A ticket prefab with no item id cannot show a ticket count. In the tutorial it falls
            // back to the rare prefab; otherwise the coroutine ends with no dialog and the result
            // stays Unassign.
            if (fileName == "Window_Dialog_Gacha_Ticket_Confirm.prefab" && string.IsNullOrEmpty(itemid))
            {
                if (isTutorial)
                {
                    fileName = "Window_Dialog_Gacha_Rare_Confirm.prefab";
                }
                else
                {
                    yield break;
                }
            }
            // The name argument drops the extension, e.g.
            // "Window_Dialog_Gacha_Rare_Confirm.prefab" becomes
            // "Window_Dialog_Gacha_Rare_Confirm". Init matches gameObject.name against these
            // extension-less names.
            GameObject obj = CResource.LoadPrefab(fileName, Path.GetFileNameWithoutExtension(fileName), root, UtDefine.EAssetBundleType.UI_Gacha);
            CGachaConfirmPopup popup = obj.AddComponent<CGachaConfirmPopup>();
            // Called directly instead of from Start, so buttons and texts are set before the first
            // Update.
            popup.Init(gachaButton, itemid);
            // Update sets Closed only after the out animation has finished.
            yield return new WaitUntil(() =>
            {
                return popup.mSequence == Sequence.Closed;
            });
            // The coroutine owns destruction here, unlike CAutoSellSetting, which destroys itself
            // in Update.
            Destroy(popup.gameObject);

            yield break;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(CGachaButton button, string itemid)
        {
            mButtonControl = new CButtonCtr();
            mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
            mAnimation = new CAnimation(GetComponent<Animator>());
            mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");
            mSequence = Sequence.Open;
            switch (gameObject.name)
            {
                case "Window_Dialog_Gacha_Rare_Confirm":
                    _InitRare(button);
                    break;
                case "Window_Dialog_Gacha_Friend_Confirm":
                    _InitFriend(button);
                    break;
                case "Window_Dialog_Gacha_Ticket_Confirm":
                    _InitTicket(button, itemid);
                    break;
                case "Window_Dialog_Gacha_Free_Confirm":
                    _InitFreeFriend();
                    break;
            }
        }

        private void Update()
        {
            mButtonControl.Update();
            switch (mSequence)
            {
                // Closed is terminal; the object just waits for Open's coroutine to destroy it.
                case Sequence.Open:
                case Sequence.Closed:
                    break;
                case Sequence.Close:
                    if (!mAnimation.IsPlaying())
                    {
                        mSequence = Sequence.Closed;
                    }
                    break;
            }
        }

        #region Rare

        /// <summary>
        /// ガチャ(レアフレンドポイント)ポップアップを初期化します。
        /// </summary>
        private void _InitRare(CGachaButton button)
        {
            _InitTitle(button);
            _InitButton();
            // The auto-sell button is hidden here because GetRequestParameter only adds entries
            // for Fp purchases.
            if (mButtonAuto != null)
            {
                mButtonAuto.m_GameObj.SetActive(false);
            }
            // When the player cannot afford the draw, OK is swapped for the shop button, so only
            // Cancel or Shop can produce a result.
            if (!button.IsEnough())
            {
                //足りなかったら購入ボタン表示
                if (mButtonOk != null)
                {
                    mButtonOk.m_GameObj.SetActive(false);
                }
                if (mButtonShop != null)
                {
                    mButtonShop.m_GameObj.SetActive(true);
                }
            }
            // PaidStone shows only row 1 (paid). FreeStone hides row 1 and replaces the attention
            // text.
            if (button.mCurrencyType == CGachaButton.Currency.PaidStone)
            {
                transform.Find("window/resources/cat_02").gameObject.SetActive(false);
                transform.Find("window/resources/cat_03").gameObject.SetActive(false);
                transform.Find("window/txt_attention_01").gameObject.SetActive(false);
            }
            else if(button.mCurrencyType == CGachaButton.Currency.FreeStone)
            {
                transform.Find("window/resources/cat_01").gameObject.SetActive(false);
                transform.Find("window/txt_attention_01").gameObject.GetComponent<TMPro.TMP_Text>().text = "幻想石は固有無償→共通無償の順番で消費されます。";
            }
            transform.Find("window/Text_Result").gameObject.GetComponent<TMPro.TMP_Text>().text = DSystemMessage.Format(SysMesRareGacha, button.mData.m_iPrice, button.mData.m_iCount);
            int paidStone = CGameWork.m_PlayerData.m_PaidStones;
            int exterStone = CGameWork.m_PlayerData.m_ExtraStones;
            int gameStone = CGameWork.m_PlayerData.m_GameStones;
            // Simulates spending. Non-paid currencies use extra stones, then game stones; non-free
            // currencies then use paid stones. Example with neither currency type: price 300,
            // extra 100, game 150, paid 500 gives extra 0 (price 200), game 0 (price 50), paid
            // 450. For FreeStone, any shortfall stays in price and paid is untouched.
            int price = button.mData.m_iPrice;
            {
                //非課金を使っている分
                if (button.mCurrencyType != CGachaButton.Currency.PaidStone)
                {
                    if (exterStone >= price)
                    {
                        exterStone -= price;
                        price = 0;
                    }
                    else
                    {
                        price -= exterStone;
                        exterStone = 0;
                    }
                    if (gameStone >= price)
                    {
                        gameStone -= price;
                        price = 0;
                    }
                    else
                    {
                        price -= gameStone;
                        gameStone = 0;
                    }
                }
                //課金を使っている分
                if (button.mCurrencyType != CGachaButton.Currency.FreeStone)
                {
                    if (paidStone >= price)
                    {
                        paidStone -= price;
                        price = 0;
                    }
                    else
                    {
                        price -= paidStone;
                        paidStone = 0;
                    }
                }
            }
            // Before shows the real balance, after shows the simulated one; the rows are numbered
            // 1 to 3 as paid, extra and game.
            _SetNumber(transform.Find("window/resources/cat_01"), 1, CGameWork.m_PlayerData.m_PaidStones, paidStone);
            _SetNumber(transform.Find("window/resources/cat_02"), 2, CGameWork.m_PlayerData.m_ExtraStones, exterStone);
            _SetNumber(transform.Find("window/resources/cat_03"), 3, CGameWork.m_PlayerData.m_GameStones, gameStone);
        }

        #endregion

        #region FreeFriend

        /// <summary>
        /// ガチャ(無料フレンドポイント)ポップアップを初期化します。
        /// </summary>
        private void _InitFreeFriend()
        {
            _InitButton();
            transform.Find("window/Text_Result").gameObject.GetComponent<TMPro.TMP_Text>().text = DSystemMessage.Format(SysMesFreeFriendGacha);
            transform.Find("window/txt_attention_01").gameObject.GetComponent<TMPro.TMP_Text>().text = DSystemMessage.Format(SysMesFreeFriendGachaNotify);
            // Before and after are the same value, so the after text stays white and no spend is
            // shown.
            _SetNumber(transform.Find("window"), 1, CGameWork.m_PlayerData.m_FriendPoints, CGameWork.m_PlayerData.m_FriendPoints);
        }

        #endregion

        #region Friend

        /// <summary>
        /// ガチャ(フレンドポイント)ポップアップを初期化します。
        /// </summary>
        private void _InitFriend(CGachaButton button)
        {
            _InitTitle(button);
            _InitButton();
            // Unlike the rare dialog, OK is disabled rather than hidden, and no shop button is
            // handled.
            if (!button.IsEnough())
            {
                //足りなかったらOKボタンを無効化
                if (mButtonOk != null)
                {
                    mButtonOk.Interactable(false);
                }
            }
            transform.Find("window/Text_Result").gameObject.GetComponent<TMPro.TMP_Text>().text = DSystemMessage.Format(SysMesFriendGacha, button.mData.m_iPrice, button.mData.m_iCount);
            long friend = CGameWork.m_PlayerData.m_FriendPoints;
            long price = button.mData.m_iPrice;
            {
                //フレンドポイントを使っている分
                {
                    // The after value floors at zero. For example, 1000 points at price 200 shows
                    // 800, while price 1500 shows 0.
                    if (friend >= price)
                    {
                        friend -= price;
                        price = 0;
                    }
                    else
                    {
                        price -= friend;
                        friend = 0;
                    }
                }
            }
            _SetNumber(transform.Find("window"), 1, CGameWork.m_PlayerData.m_FriendPoints, friend);
        }

        #endregion

        #region Ticket

        /// <summary>
        /// チケットガチャを初期化
        /// </summary>
        private void _InitTicket(CGachaButton button, string itemid)
        {
            _InitTitle(button);
            _InitButton();
            if (mButtonAuto != null)
            {
                mButtonAuto.m_GameObj.SetActive(false);
            }
            if (!button.IsEnough())
            {
                //足りなかったらOKボタンを無効化
                if (mButtonOk != null)
                {
                    mButtonOk.Interactable(false);
                }
            }
            //チケットガチャ用
            DItemSettingData itemSetting = DItemSetting.GetData(itemid);
            long price = button.mData.m_iPrice;
            // Ticket exchange, or a Currency.None draw whose parent defines a ticket, is priced in
            // tickets (m_iTicketNum) instead of m_iPrice.
            if (button.mChangeTicket)
            {
                price = button.mData.m_iTicketNum;
            }
            //フリー分
            else if (button.mCurrencyType == CGachaButton.Currency.None)
            {
                if (!string.IsNullOrEmpty(button.mParentData.m_sTicket))
                {
                    price = button.mData.m_iTicketNum;
                }
            }
            transform.Find("window/Text_Result").gameObject.GetComponent<TMPro.TMP_Text>().text = DSystemMessage.Format(SysMesTicketGacha, itemSetting.m_sName, price, button.mData.m_iCount);
            long ticket = CGameWork.GetItemCount(itemid);
            // Same floor-at-zero subtraction as the other dialogs. For example, 3 tickets at cost
            // 5 shows 0.
            long costTicket = price;
            {
                //買ったものを使っている分
                {
                    if (ticket >= costTicket)
                    {
                        ticket -= costTicket;
                        costTicket = 0;
                    }
                    else
                    {
                        costTicket -= ticket;
                        ticket = 0;
                    }
                }
            }
            _SetNumber(transform.Find("window"), 1, CGameWork.GetItemCount(itemid), ticket);
            // The icon path is built from the item's icon name under the "Item/" folder.
            string path = "Item/" + itemSetting.m_sIcon + ".png";
            Image icon_image = transform.Find("window/img_icon_01").gameObject.GetComponent<Image>();
            icon_image.sprite = CResource.LoadSpriteCreate(path, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
        }

        #endregion

        /// <summary>
        /// ガチャタイトルを初期化します。
        /// </summary>
        private void _InitTitle(CGachaButton button)
        {
            transform.Find("window/Text_Title").gameObject.GetComponent<TMPro.TMP_Text>().text = button.mParentData.m_sName;
        }

        /// <summary>
        /// ガチャボタンを初期化します。
        /// </summary>
        private void _InitButton()
        {
            // Each button's param int carries its Result, which _OnResult casts back.
            mButtonCancel = mButtonControl.AddButton("cancal", transform.Find("window/btn/button_cancel").gameObject,
                                                (button) =>
                                                {
                                                    _OnResult(button);
                                                });
            mButtonCancel.SetParamInt((int)Result.Cancel);
            mButtonOk = mButtonControl.AddButton("ok", transform.Find("window/btn/button_ok").gameObject,
                                                (button) =>
                                                {
                                                    _OnResult(button);
                                                });
            mButtonOk.SetParamInt((int)Result.Ok);
            // Auto and buy buttons exist only in some prefabs. When absent, mButtonAuto and
            // mButtonShop stay null, hence the null checks in the initializers.
            Transform autoTr = transform.Find("window/btn/button_auto");
            if (autoTr)
            {
                mButtonAuto = mButtonControl.AddButton("auto", autoTr.gameObject,
                                                    (button) =>
                                                    {
                                                        _OnAutoSellSettings(button);
                                                    });
                _SetAutoSellButtonString();
            }
            Transform buyTr = transform.Find("window/btn/button_buy");
            if (buyTr)
            {
                mButtonShop = mButtonControl.AddButton("buy", buyTr.gameObject,
                                                    (button) =>
                                                    {
                                                        _OnResult(button);
                                                    });
                mButtonShop.SetParamInt((int)Result.Shop);
            }
        }

        /// <summary>
        /// 数値表記を設定します。
        /// </summary>
        private void _SetNumber(Transform root, int index, long current, long next)
        {
            // The index is formatted as two digits, so 1 becomes "txt_num_before_01".
            root.Find(string.Format("txt_num_before_{0:00}", index)).gameObject.GetComponent<TMPro.TMP_Text>().text = CString.ChangeCommaNumberL(current);
            {
                TMPro.TMP_Text text = root.Find(string.Format("txt_num_after_{0:00}", index)).gameObject.GetComponent<TMPro.TMP_Text>();
                text.text = CString.ChangeCommaNumberL(next);
                // Red marks a balance the draw would change; an unchanged one stays white.
                text.color = (current != next) ? Color.red : Color.white;
            }
        }

        /// <summary>
        /// 自動売却ボタンの文字を設定します。
        /// </summary>
        private void _SetAutoSellButtonString()
        {
            TMPro.TMP_Text[] textArray = mButtonAuto.m_GameObj.GetComponentsInChildren<TMPro.TMP_Text>(true);
            // The label reflects the committed CAutoSellSetting.mCurrent, not the auto-sell
            // dialog's working copy.
            if (CAutoSellSetting.mCurrent == CAutoSellSetting.Target.Empty)
            {
                foreach (TMPro.TMP_Text text in textArray)
                {
                    text.text = "自動売却設定";
                }
            }
            else
            {
                foreach (TMPro.TMP_Text text in textArray)
                {
                    text.text = "自動売却設定中";
                }
            }
        }

        /// <summary>
        /// ボタンを押したときの処理
        /// </summary>
        private void _OnResult(CButton btn)
        {
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);
            // Only Ok, Cancel or Shop can arrive here, since those are the only param values set
            // in _InitButton.
            mResult = (Result)btn.GetParamInt();
            mSequence = Sequence.Close;
            mAnimation.PlayOut();
        }

        /// <summary>
        /// 自動売却設定
        /// </summary>
        private void _OnAutoSellSettings(CButton btn)
        {
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);
            // The auto-sell dialog opens under this popup's parent and relabels this button when
            // it closes. This popup stays in Open throughout.
            CAutoSellSetting.Open(transform.parent, () => { _SetAutoSellButtonString(); });
        }

        public enum Sequence
        {
            Open,
            Close,
            Closed,
        }

        /// <summary>
        /// No button in this class is given Unassign or Quest; Unassign marks that no choice was
        /// made.
        /// </summary>
        public enum Result
        {
            Unassign,
            Ok,
            Cancel,
            Shop,
            Quest,
        }
    }
}
