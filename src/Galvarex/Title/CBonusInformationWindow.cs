/*
 * Shows a scrollable set of reward icons for one login bonus and lets the player tap item and
 * illusion-stone rewards for details. Open is a coroutine that does several things in order: it
 * stores the parent CLoginBonus and the bonus, grows the content list by cloning its first child,
 * and fills each slot through _Setup. It then hides spare slots and waits until the window object
 * is inactive. _Setup registers one button per slot index and fills a CRewardItemBox after asking
 * the parent to open the needed asset bundle. _OnDetail later uses that index into the stored
 * bonus to open the parent's item detail window.
 */
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obdanor.Feature;
using Galvarex.Home;

namespace Galvarex.Title
{
    /// <summary>
    /// ログイン情報ウィンドウクラス
    /// </summary>
    public class CBonusInformationWindow : DetailWindowBase
    {
        /// <summary>
        /// Parent that opens asset bundles and owns the item detail window. _Setup and _OnDetail
        /// both rely on Open having set it first.
        /// </summary>
        private CLoginBonus mResourceManager;
        /// <summary>
        /// Bonus shown by the latest Open. _OnDetail indexes its mRewardData with the slot index
        /// stored on each button.
        /// </summary>
        private LoginBonusData.Bonus mBonusData;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            mButtonControl.AddButton("close", transform.Find("window/Btn/button_ok").gameObject, _ => { _OnClose(true); });
        }

        /// <summary>
        /// オープン
        /// </summary>
        /// <param name="loginBonus">ボーナス情報</param>
        public IEnumerator Open(CLoginBonus parent, LoginBonusData.Bonus loginBonus)
        {
            mResourceManager = parent;
            mBonusData = loginBonus;

            var contents = this.transform.Find("window/Base/Scroll View/Viewport/Content");
            // Number of slots to add. For example, 5 rewards and 3 existing children give 2
            // clones, while zero or a negative value adds none. Cloning copies child 0, so the
            // content must already hold a template slot whenever clones are needed.
            var old = loginBonus.mRewardData.Length - contents.childCount;
            for (var i = 0; i < old; i++)
            {
                Object.Instantiate(contents.GetChild(0).gameObject, contents);
            }

            gameObject.SetActive(true);
            // Yields after every odd index, so two slots are filled per frame. With 5 rewards, it
            // yields after i=1 and i=3, then fills i=4 and moves on without yielding.
            for (int i = 0; i < loginBonus.mRewardData.Length; i++)
            {
                var icon = contents.GetChild(i);
                _Setup(icon, loginBonus.mRewardData[i], i);
                if ((i & 1) == 1)
                {
                    yield return null;
                }
            }

            // Slots left over from a larger earlier bonus stay in the hierarchy but are hidden.
            for (var i = loginBonus.mRewardData.Length; i < contents.childCount; i++)
            {
                contents.GetChild(i).gameObject.SetActive(false);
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
        /// <param name="icon">アイコン</param>
        /// <param name="bonus">ボーナス情報</param>
        void _Setup(Transform icon, (DItemRewardData, long) bonus, int index)
        {
            // Buttons are looked up by slot index and created only on first use, so reopening with
            // another bonus reuses them. The stored parameter stays correct because it equals the
            // index in the key.
            var button = mButtonControl.GetButton($"Item:{index}");
            if (button == null)
            {
                button = mButtonControl.AddButton($"Item:{index}", icon.Find("Image").gameObject, _OnDetail);
                button.SetParamInt(index);
            }
            icon.gameObject.SetActive(true);

            var item = icon.gameObject.GetComponent<CRewardItemBox>();
            if (!item)
            {
                item = icon.gameObject.AddComponent<CRewardItemBox>();
            }

            // Only items and illusion stones can be tapped, matching the two cases _OnDetail
            // handles.
            var enabled = bonus.Item1.m_eRewardType == DItemRewardData.RewardType.Item || bonus.Item1.m_eRewardType == DItemRewardData.RewardType.IllusionStone;
            button.Enable(enabled);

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
                // For this type no asset bundle is opened and the icon box is not initialised.
                case DItemRewardData.RewardType.ParameterBonus:             // パラメータ一時効果
                    break;
            }
        }

        void _OnDetail(CButton button)
        {
            // The index comes from the button parameter set at creation. Reward types other than
            // the two below do nothing, and _Setup has disabled their buttons.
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
