/*
 * A list row for the event menus that shows an achievement, an exchange-shop entry or a box-gacha
 * entry. Init registers a background button and an info button with the shared button controller
 * and tags each with the row index, so the parent menu's handlers can tell rows apart, and
 * RemoveButtons unregisters them again. After Init, one of the three Setup methods fills the row:
 * it writes texts into named child transforms, picks the reward icon through SetupIcon, refreshes
 * the badge and sets the button states. Init has to run first, because every Setup path uses
 * mBaseButton, mDetailButton and the mEventMain taken from the parent menu, and SetupIcon asks
 * that event main to open the needed asset bundle before it swaps the icon.
 */
using Obdanor.Feature;
using SelbeDex;
using Galvarex.MD;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UtDefine = SelbeDex.UtDefine;

namespace Galvarex.Game
{
    /// <summary>
    /// The child paths used below must exist under the row's prefab: Transform.Find returns null
    /// for a missing path, and the chained GetComponent or gameObject access would then throw a
    /// NullReferenceException.
    /// </summary>
    public class EventListItem : MonoBehaviour
    {
        /// <summary>
        /// Chooses which of the four objects under Object/Badge SetupBadge turns on; None turns
        /// them all off.
        /// </summary>
        private enum Badge
        {
            None,
            Limited,
            New,
            Sale,
            Campaign,
        }

        /// <summary>
        /// Taken from the parent menu in Init; SetupIcon needs it to open asset bundles.
        /// </summary>
        private CEventMain mEventMain;
        /// <summary>
        /// Read only by SetupBadge.
        /// </summary>
        private Badge mBadge;

        /// <summary>
        /// Row background button; Init creates it and RemoveButtons clears it.
        /// </summary>
        private CButton mBaseButton;
        /// <summary>
        /// Each Setup path decides whether this info button's object is shown.
        /// </summary>
        public CButton mDetailButton;

        /// <summary>
        /// Button を追加する
        /// </summary>
        public void Init(CButtonCtr buttonControl, int index, CEventMenu parentMenu)
        {
            // Cached first so that any later Setup call can open reward asset bundles.
            mEventMain = parentMenu.mEventMain;

            // 背景ボタン
            mBaseButton = buttonControl.AddButton(
                string.Format("listBase{0}", index),
                gameObject,
                b => { parentMenu.OnBase(b); });
            // The handlers receive only the button, so the stored index is how they find the row:
            // for example, row 3 gets the name listBase3 and the int param 3.
            mBaseButton.SetParamInt(index);

            // INFOボタン
            mDetailButton = buttonControl.AddButton(
                string.Format("listDetail{0}", index),
                transform.Find("Object/Btn_Info").gameObject,
                b => { parentMenu.OnDetail(b); });
            // Same index as the base button, so OnDetail resolves to the same row.
            mDetailButton.SetParamInt(index);
            
            mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Normal);
        }

        /// <summary>
        /// Deletes only the buttons that are still set and then nulls both fields, so a second call
        /// does nothing; the Setup methods need Init again after this.
        /// </summary>
        public void RemoveButtons(CButtonCtr buttonControl)
        {
            if (mBaseButton != null)
            {
                buttonControl.DelButton(mBaseButton);
            }

            if (mDetailButton != null)
            {
                buttonControl.DelButton(mDetailButton);
            }

            mBaseButton = null;
            mDetailButton = null;
        }

        #region SETUP

        /// <summary>
        /// アチーブメントの設定
        /// </summary>
        public void SetupAchievement(CAchievement achievement, DItemSettingData item)
        {
            // Base_03 holds the point count, the item icon and the name for achievement rows.
            var target = transform.Find("Object/Base_03");
            target.Find("Num_Count").GetComponent<TMP_Text>().text
                = SelbeDex.CString.ChangeCommaNumberL(achievement.mPoint);

            // Icon path from the item setting, for example an m_sIcon of coin gives Item/coin.png
            // in the common icon bundle.
            string icon = "Item/" + item.m_sIcon + ".png";
            target.Find("Num_Count/Icon_Item_Type").GetComponent<Image>().sprite
                = CResource.LoadSpriteCreate(
                    icon, UtDefine.EAssetBundleType.UI_Data_Common_Icon);

            target.Find("Text_Item_Name").GetComponent<TMP_Text>().text
                = achievement.Name;

            // アイコンの設定
            this.SetupIcon(achievement.mItem);

            SetupBadge();
            // Achievement rows turn the background button off and keep the info button active.
            mBaseButton.Enable(false);

            mDetailButton.m_GameObj.SetActive(true);

            // ステップ完了状態制御
            if (achievement.mDone)
            {
                // Done achievements show the cover with the Icon_Get mark fully opaque.
                transform.Find("Object/Disable_Cover").gameObject.SetActive(true);
                transform
                    .Find("Object/Disable_Cover/Icon_Get")
                    .GetComponent<CanvasGroup>()
                    .alpha = 1.0f;
            }
            else
            {
                // Both branches set the cover and the alpha explicitly, so the row shows the right
                // state whatever it displayed before.
                transform.Find("Object/Disable_Cover").gameObject.SetActive(false);
                transform
                    .Find("Object/Disable_Cover/Icon_Get")
                    .GetComponent<CanvasGroup>()
                    .alpha = 0.0f;
            }
        }

        /// <summary>
        /// 交換所の設定
        /// </summary>
        public void SetupExchange(CEventExchangeItem exItem)
        {
            // 交換条件
            var target = transform.Find("Object/Object_Conditions");

            // 報酬情報ボタン
            mDetailButton.m_GameObj.SetActive(exItem.mItem.GetConstantRewards().Length == 1);

            // 残数
            target.Find("Num_Limit").GetComponent<TMP_Text>().text = "";
            // Both limit labels are blanked; the remaining count goes into Num_Count instead.
            target.Find("Num_Limit/Text_Limit").GetComponent<TMP_Text>().text = "";

            // Unlimited entries show a fixed label; otherwise, for example, an mRemain of 3 gives
            // あと 3回.
            if (exItem.IsInfinit())
            {
                // 無限. （無制限）
                target.Find("Num_Count").GetComponent<TMP_Text>().text = "無制限";
            }
            else
            {
                // 残数
                target.Find("Num_Count").GetComponent<TMP_Text>().text =
                    $"あと {exItem.mRemain}回";
            }

            // Price block: amount and currency icon.
            var price = transform.Find("Object/Rate (1)");

            // 所持アイテム && 金額
            bool isEmpty = !exItem.IsEnough();
            // The price is drawn red when IsEnough returns false, otherwise white.
            var numCount = price.Find("Num_Count").GetComponent<TMP_Text>();
            numCount.text = SelbeDex.CString.ChangeCommaNumberL(exItem.mPrice);
            numCount.color = isEmpty 
                ? Color.red 
                : Color.white;

            // Same icon path scheme as achievements, using the currency's icon name.
            var currencyIcon
                = $"Item/{exItem.mCurrency.m_sIcon}.png";
            price
                .Find("Num_Count/Icon_Item_Type")
                .GetComponent<Image>().sprite
                = CResource.LoadSpriteCreate(
                    currencyIcon, UtDefine.EAssetBundleType.UI_Data_Common_Icon);

            // 交換後の名称
            // グループが無い場合は、
            // 1種類の報酬に決まっていることが前提で名称を差し替える
            string itemName = exItem.mData.m_sProdGroupName;
            // Name fallback order: group name, then item name, then a label built from the single
            // constant reward. With several rewards and no names, the label stays null or empty.
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = exItem.mItem.m_sName;
                if (string.IsNullOrEmpty(itemName))
                {
                    var reward = exItem.mItem.GetConstantRewards();
                    if (reward.Length == 1)
                    {
                        // For example, one reward with a count of 1200 gives the reward's name
                        // followed by x and the count from ChangeCommaNumberL.
                        itemName = $"{reward[0].Item1.GetNameAndDetail(out var _)} " +
                            $"x{SelbeDex.CString.ChangeCommaNumberL(reward[0].Item2)}";
                    }
                }
            }

            transform
                .Find("Object/Text_Item_Name")
                .GetComponent<TMP_Text>()
                .text = itemName;

            // 交換不可
            if (!exItem.mBuyable)
            {
                // The sold-out case is checked before over-capacity, so a finite entry with 0 left
                // shows only the bold attention text even when it is also over capacity.
                if (exItem.mRemain == 0 && !exItem.IsInfinit())
                {
                    // 交換回数終了
                    // ・ボタンの色を交換回数終了の色に変える
                    // ・回数終了のテキストを表示する
                    mBaseButton.Enable(true);
                    // Inside this block mBuyable is false, so the button is enabled but not
                    // interactable.
                    mBaseButton.Interactable(exItem.mBuyable);
                    transform
                        .Find("Object/Disable_Cover/Text_Attention")
                        .gameObject.SetActive(false);
                    transform
                        .Find("Object/Disable_Cover/Text_Attention_Bold")
                        .gameObject.SetActive(true);
                }
                else if (exItem.mIsOverCapacity)
                {
                    // 容量オーバー
                    // ・ボタンの色を容量オーバーの色に変える
                    // ・容量オーバーのテキストを表示する
                    mBaseButton.Enable(true);
                    // Over capacity shows the regular attention text and hides the bold one.
                    mBaseButton.Interactable(exItem.mBuyable);
                    transform
                        .Find("Object/Disable_Cover/Text_Attention")
                        .gameObject.SetActive(true);
                    transform
                        .Find("Object/Disable_Cover/Text_Attention_Bold")
                        .gameObject.SetActive(false);
                }
            }

            // アイコンの設定
            this.SetupIcon(exItem.mItem);

            // The badge is refreshed after the icon, as in the other Setup paths.
            SetupBadge();
        }

        /// <summary>
        /// 引き直しまたは武器ボックスの設定
        /// </summary>
        public void SetupBoxGacha(CBoxGachaItem item, bool isMain = false)
        {
            // isMain picks the Base_04 layout instead of Base_03.
            Transform target;
            if (isMain)
                target = transform.Find("Object/Base_04");
            else
                target = transform.Find("Object/Base_03");

            // Shows remaining over total, for example 2/10.
            target.Find("Num_Count").GetComponent<TMP_Text>().text =
                $"{item.mRemain}/{item.mCount}";
            target.Find("Text_Item_Name").GetComponent<TMP_Text>().text = item.Name;

            // Any exception while building or applying the icon is caught here, so the badge and
            // button steps below still run.
            try
            {
                DItemRewardData reward = null;
                // Character rows hide the info button, while fragment and item rows show it. A
                // type that is not listed leaves the reward null and the info button unchanged.
                switch (item.mType)
                {
                    case CBoxGachaItem.Type.Character:
                        // The reward data is built in memory so that box entries go through the
                        // same SetupIcon path as real rewards; items get no m_iItemLv.
                        reward = new DItemRewardData
                        {
                            m_sCharaID = item.mCharacterData.m_sID,
                            m_eRewardType = DItemRewardData.RewardType.Character,
                            m_sDropImg = "",
                            m_iItemLv = 1
                        };
                        mDetailButton.m_GameObj.SetActive(false);
                        break;
                    case CBoxGachaItem.Type.Fragment:
                        reward = new DItemRewardData
                        {
                            m_sFragmentID = item.mFragmentData.m_sID,
                            m_eRewardType = DItemRewardData.RewardType.Fragment,
                            m_sDropImg = "",
                            m_iItemLv = 1
                        };
                        mDetailButton.m_GameObj.SetActive(true);
                        break;
                    case CBoxGachaItem.Type.Item:
                        reward = new DItemRewardData
                        {
                            m_sItemID = item.mItemData.m_sID,
                            m_eRewardType = DItemRewardData.RewardType.Item,
                            m_sDropImg = "",
                        };
                        mDetailButton.m_GameObj.SetActive(true);
                        break;
                    case CBoxGachaItem.Type.RewardGroup:
                        // Reward groups use their own overload and leave the reward null, so the
                        // single-reward call below is skipped.
                        SetupIcon(item.mRewardGroupData);
                        mDetailButton.m_GameObj.SetActive(item.mRewardGroupData.GetConstantRewards().Length == 1);
                        break;
                }

                if (reward != null)
                {
                    SetupIcon(reward);
                }
            }
            catch (Exception)
            {
            }


            SetupBadge();
            // The background button is turned off here as well; its animation below shows whether
            // the box still has stock.
            mBaseButton.Enable(false);

            // An empty box plays the Disabled clip; any other count plays Normal.
            if (item.mRemain == 0)
            {
                // 残数無し
                mBaseButton.PlayAnime(CBtnAnimeData.EAnimeType.Disabled, false);
            }
            else
            {
                mBaseButton.PlayAnime(CBtnAnimeData.EAnimeType.Normal, false);
            }
        }

        /// <summary>
        /// 報酬アイコンの設定
        /// </summary>
        public void SetupIcon(DItemRewardData reward)
        {
            // The bundle is opened before the icon is changed, so the sprites it needs are loaded.
            mEventMain.OpenRewardIconAssetBundle(reward);
            var icon
                = transform.Find("Object/Icon/Icon_Material_160x160_Var_Strengthen");
            // Any reward type outside these four leaves the icon as it was.
            switch (reward.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:
                    CIconUtility.ChangeItemListIcon(
                        icon,
                        DItemSetting.GetData(reward.m_sItemID),
                        false,
                        false);
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    CIconUtility.ChangeItemListIconToStone(
                        icon,
                        DItemIllusionStone.GetData(reward.m_sIllsStnID));
                    break;
                case DItemRewardData.RewardType.Character:
                    CIconUtility.ChangeItemListIconToChara(
                        icon,
                        DCharacter.GetData(reward.m_sCharaID));
                    break;
                case DItemRewardData.RewardType.Fragment:
                    CIconUtility.ChangeItemListIconToFragment(
                        icon,
                        DFragment.GetData(reward.m_sFragmentID),
                        false);
                    break;
            }
        }
        
        /// <summary>
        /// 報酬アイコンの設定
        /// </summary>
        public void SetupIcon(DItemRewardGroupData rg)
        {
            // A null group leaves the icon unchanged.
            if (rg == null)
            {
                return;
            }
            
            var rewards = rg.GetConstantRewards();
            // A group with exactly one constant reward shows that reward's own icon; otherwise a
            // thumbnail named by m_sImg is shown, after its .arc bundle is opened.
            if (rewards.Length == 1)
            {
                SetupIcon(rewards[0].Item1);
                return;
            }

            mEventMain.CheckOpenAssetBundle(rg.m_sImg + ".arc");

            CIconUtility.ChangeItemListIconThumbnail(
                transform.Find("Object/Icon/Icon_Material_160x160_Var_Strengthen"),
                rg.m_sImg);
        }

        /// <summary>
        /// バッジスコアの設定
        /// </summary>
        public void SetupBadge()
        {
            // At most one badge is active at a time, and none when mBadge is None.
            transform.Find("Object/Badge/Limited").gameObject.SetActive(mBadge == Badge.Limited);
            transform.Find("Object/Badge/New").gameObject.SetActive(mBadge == Badge.New);
            transform.Find("Object/Badge/Sale").gameObject.SetActive(mBadge == Badge.Sale);
            transform.Find("Object/Badge/Campaign").gameObject.SetActive(mBadge == Badge.Campaign);
        }

        #endregion
    }
}
