/*
 * Shows the rewards of one login bonus as rows of name, amount and current possession, with a
 * title and a progress line from the bonus group. Open mirrors the single-bonus window: it stores
 * the parent and bonus, clones the first row as needed and fills rows two per frame through
 * _Setup. It then hides extra rows, sets the texts and waits until the window is inactive.
 * Possession counts include the parent's temporary possession, and OnEnd feeds every shown reward
 * into that store through UpdateTemporaryPossession. _OnDetail opens the parent's item detail
 * window for item and illusion-stone rows.
 */
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Obdanor.Feature;
using Galvarex.Home;

namespace Galvarex.Title
{
    /// <summary>
    /// ログイン情報ウィンドウクラス
    /// </summary>
    public class CTotalLoginBonusWindow : DetailWindowBase
    {
        /// <summary>
        /// System message keys. The first is formatted with the comma-separated GetTotalDate value,
        /// and the second takes no argument.
        /// </summary>
        private const string SysMesTotalProgress = "M0010_05";
        private const string SysMesNonTotalProgress = "M0010_07";

        /// <summary>
        /// Parent that opens asset bundles, owns the item detail window and keeps the temporary
        /// possession counts.
        /// </summary>
        private CLoginBonus mResourceManager;
        private LoginBonusData.Bonus mBonusData;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            mButtonControl.AddButton("close", transform.Find("window/Btn/button_ok").gameObject, _ => { _OnClose(true); });
        }

        /// <summary>
        /// 終了
        /// </summary>
        public override void OnEnd()
        {
            // Runs after the base end handling. It then adds each reward of the bonus from the
            // latest Open to the parent's temporary possession, which is the same store _Setup
            // reads for possession counts.
            base.OnEnd();
            for (var i = 0; i < mBonusData.mRewardData.Length; i++)
            {
                mResourceManager.UpdateTemporaryPossession(mBonusData.mRewardData[i]);
            }
        }

        /// <summary>
        /// オープン
        /// </summary>
        /// <param name="loginBonus">ボーナス情報</param>
        public IEnumerator Open(CLoginBonus parent, LoginBonusData data, LoginBonusData.Bonus loginBonus)
        {
            mResourceManager = parent;
            mBonusData = loginBonus;

            var contents = this.transform.Find("window/Base/Scroll View/Viewport/Content");
            // Rows to add. For example, 4 rewards and 6 existing rows give -2, so nothing is
            // cloned and rows 4 and 5 are hidden further down.
            var old = loginBonus.mRewardData.Length - contents.childCount;
            for (var i = 0; i < old; i++)
            {
                Object.Instantiate(contents.GetChild(0).gameObject, contents);
            }

            gameObject.SetActive(true);
            // Yields after odd indices, so two rows are filled per frame.
            for (int i = 0; i < loginBonus.mRewardData.Length; i++)
            {
                var icon = contents.GetChild(i);
                _Setup(icon, loginBonus.mRewardData[i], i);
                if ((i & 1) == 1)
                {
                    yield return null;
                }
            }

            for (var i = loginBonus.mRewardData.Length; i < contents.childCount; i++)
            {
                contents.GetChild(i).gameObject.SetActive(false);
            }

            transform.Find("window/Text_Title").gameObject.GetComponent<TMP_Text>().text = data.mLoginBonusGroup.m_sName;
            // Only a group whose display type is exactly "total" shows the running total. Any
            // other value, including null, gets the fixed message.
            if(data.mLoginBonusGroup.m_sDispType== "total")
            {
                transform.Find("window/Text_Information").gameObject.GetComponent<TMP_Text>().text = DSystemMessage.Format(SysMesTotalProgress, CString.ChangeCommaNumber(data.GetTotalDate()));
            }
            else
            {
                transform.Find("window/Text_Information").gameObject.GetComponent<TMP_Text>().text = DSystemMessage.Format(SysMesNonTotalProgress);
            }

            CSound.PlaySE(10004);

            // Open ends only once the window object is inactive, so a caller yielding on it
            // resumes after the window is hidden.
            yield return new WaitWhile(() =>
            {
                return gameObject.activeSelf;
            });
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="root">アイコン</param>
        /// <param name="bonus">ボーナス情報</param>
        void _Setup(Transform root, (DItemRewardData, long) bonus, int index)
        {
            root.gameObject.SetActive(true);

            root.Find("Base/Text_Reward_Name").gameObject.GetComponent<TMP_Text>().text = bonus.Item1.GetNameAndDetail(out _, false);
            root.Find("Base/Text_Reward_Name/Num_Count").gameObject.GetComponent<TMP_Text>().text = "×" + CString.ChangeCommaNumberL(bonus.Item2);
            
            // Possession shown is what the player holds plus what has been added to the parent's
            // temporary store.
            var currentData = bonus.Item1.GetCurrentPossession() + mResourceManager.GetTemporaryPossession(bonus.Item1);
            if (bonus.Item1.m_eRewardType == DItemRewardData.RewardType.IllusionStone)
            {
                // Illusion stones replace the holding with the sum of three stone balances plus
                // the temporary amount. For example, 100 game, 20 extra, 5 paid and 50 temporary
                // show 175.
                currentData = CGameWork.m_PlayerData.m_GameStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_PaidStones + mResourceManager.GetTemporaryPossession(bonus.Item1);
            }
            root.Find("Base/Num_Possess").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(currentData);

            var icon = root.Find("Base/Icon/Icon_Item_160x160");
            var item = icon.gameObject.GetComponent<CRewardItemBox>();
            if (!item)
            {
                item = icon.gameObject.AddComponent<CRewardItemBox>();
            }

            // One button per row index, created on first use only and reused on later opens.
            // Unlike the single-bonus window it is never disabled, and taps on types other than
            // item and illusion stone do nothing in _OnDetail.
            if (mButtonControl.GetButton($"Item:{index}") == null)
            {
                var button = mButtonControl.AddButton($"Item:{index}", icon.Find("Image").gameObject, _OnDetail);
                button.SetParamInt(index);
            }

            switch (bonus.Item1.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:                       // アイテム
                    this.mResourceManager.OpenItemIconAssetBundle(DItemSetting.GetData(bonus.Item1.m_sItemID));
                    item.InitItem(CRewardItemBox.State.Opened, bonus.Item1.m_sItemID, bonus.Item2, 0);
                    break;
                case DItemRewardData.RewardType.Character:                  // キャラクター
                    this.mResourceManager.OpenCharacterImageAssetBundle(DCharacter.GetData(bonus.Item1.m_sCharaID), 0);
                    item.InitCharacter(CRewardItemBox.State.Opened, bonus.Item1.m_sCharaID, 0, 0, false, false);
                    break;
                case DItemRewardData.RewardType.Fragment:                   // フラグメント
                    this.mResourceManager.OpenFragmentImageAssetBundle(DFragment.GetData(bonus.Item1.m_sFragmentID));
                    item.InitFragment(CRewardItemBox.State.Opened, bonus.Item1.m_sFragmentID, false, false, false, bonus.Item2, 0);
                    break;
                case DItemRewardData.RewardType.IllusionStone:              // 幻影石
                    this.mResourceManager.OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(bonus.Item1.m_sIllsStnID));
                    item.InitStone(CRewardItemBox.State.Opened, bonus.Item1.m_sIllsStnID, bonus.Item2, 0);
                    break;
                // Parameter bonuses and unlisted types leave the icon box uninitialised here.
                // Name, amount and possession texts are still set above.
                case DItemRewardData.RewardType.ParameterBonus:             // パラメータ一時効果
                    break;
            }
        }

        void _OnDetail(CButton button)
        {
            // The index comes from the button parameter set at creation and selects from the bonus
            // of the latest Open.
            var index = button.GetParamInt();
            switch (mBonusData.mRewardData[index].Item1.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:
                    CSound.PlaySE(10000);
                    mResourceManager.mItemDetailWindow.Open(DItemSetting.GetData(mBonusData.mRewardData[index].Item1.m_sItemID));
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    CSound.PlaySE(10000);
                    mResourceManager.mItemDetailWindow.Open(DItemIllusionStone.GetData(mBonusData.mRewardData[index].Item1.m_sIllsStnID));
                    break;
            }
        }
    }
}
