/*
 * Shows a modal window that lists what each box of a step-up box gacha holds, with one tab per box
 * and six tabs per page. Open loads the prefab, attaches this component, hands the data over
 * through Init, and destroys the prefab once mIsRunning is cleared, so callers must yield on it.
 * Start wires the buttons and tabs and builds one CBoxGachaContent per box. It then loops: when a
 * tab handler raises mUpdate it rebuilds the list skeleton, and otherwise it fills in one reward
 * row per frame. The static icon helpers work from any asset bundle collector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using static SelbeDex.UtDefine;
using System.Linq;
using UnityEngine.U2D;

namespace Galvarex.Game
{
    public class CBoxGachaDetailWindow : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Open covers the intro animation, Idle is the only state that accepts OK, and Close keeps
        /// a second close from starting.
        /// </summary>
        private enum State { Open, Idle, Close }
        private State mState = State.Open;

        private DGachaStepUpData mGacha;
        private int mCurrentIndex;
        /// <summary>
        /// Index of the current page of six tabs, so the box index equals mCurrentPage * 6 plus the
        /// tab slot.
        /// </summary>
        private int mCurrentPage;
        /// <summary>
        /// Init sets this flag and only _Close clears it; Open polls it to decide when to destroy
        /// the prefab.
        /// </summary>
        private bool mIsRunning;
        private bool mIsClose;

        private CAnimation mAnimation;
        private CButtonCtr mButtonControl;

        private List<CBoxGachaContent> mBoxData;

        private CButton[] mTabGroup;
        /// <summary>
        /// Counts how many reward rows of the current box _UpdateUI has written so far.
        /// _CreateEmptyUI resets it to 0 so the rows refill from the top.
        /// </summary>
        private int mCurrentProgress;

        /// <summary>
        /// The tab handlers set this flag, and the loop in Start consumes it to rebuild the view.
        /// </summary>
        private bool mUpdate;
        /// <summary>
        /// Sibling index of the Normal_Achievement header inside the scroll content. It moves up by
        /// one for each row cloned in front of it.
        /// </summary>
        private int mNormalAchievementIndex;

        /// <summary>
        /// Read from the prefab's tabs 2 and 6 in Start, then reused to give the middle tabs a
        /// square shape and the end tab a round one.
        /// </summary>
        private Sprite mSquareNormal;
        private Sprite mSquareActive;
        private Sprite mRoundNormal;
        private Sprite mRoundActive;

        public static IEnumerator Open(Transform node, DGachaStepUpData gacha_data, int current_index = 0)
        {
            GameObject prefab = CResource.LoadPrefab("Window_Dialog_Info_Lottery.prefab", "Window_Dialog_Info_Lottery", node, EAssetBundleType.UI_Event);
            CBoxGachaDetailWindow window = prefab.AddComponent<CBoxGachaDetailWindow>();
            window.Init(gacha_data, current_index);

            // Init has already raised mIsRunning, so this wait lasts until the close animation in
            // _Close has finished.
            yield return null;
            yield return new WaitWhile(() => window.mIsRunning);
            UnityEngine.Object.Destroy(prefab);
        }

        public void Init(DGachaStepUpData gacha_data, int current_index)
        {
            mIsRunning = true;
            mGacha = gacha_data;
            mCurrentIndex = current_index;
        }

        IEnumerator Start()
        {
            mState = State.Open;

            mButtonControl = new CButtonCtr();
            mButtonControl.Initialize(this.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

            mAnimation = new CAnimation(this.GetComponent<Animator>());

            // The Android back key goes through the same handler, so it also respects the Idle
            // check.
            mButtonControl.AddButton("ok", this.transform.Find("window/Btn_Ok").gameObject, _OnOk, null, null, null, null, null)?.SetAndroidBackKey(() => _OnOk(null));

            _CreateBoxData();

            mSquareNormal = this.transform.Find("window/List_Reward/Tab_Time_Reward/Btn_2/Btn_Normal/Base_Normal")?.GetComponent<Image>()?.sprite;
            mSquareActive = this.transform.Find("window/List_Reward/Tab_Time_Reward/Btn_2/Btn_Active/Base_Active")?.GetComponent<Image>()?.sprite;
            mRoundNormal = this.transform.Find("window/List_Reward/Tab_Time_Reward/Btn_6/Btn_Normal/Base_Normal")?.GetComponent<Image>()?.sprite;
            mRoundActive = this.transform.Find("window/List_Reward/Tab_Time_Reward/Btn_6/Btn_Active/Base_Active")?.GetComponent<Image>()?.sprite;

            var btn = mButtonControl.AddButton("change", this.transform.Find("window/List_Reward/Tab_Time_Reward/Btn_Change").gameObject, _OnTabChange, null, null, null, null, null);
            // The page button is hidden when every box fits on a single page of six tabs.
            if (mBoxData.Count < 7) btn.m_GameObj.SetActive(false);

            // Starts on the page that holds the requested box. For example, index 8 gives page 1
            // with tab slot 2 selected.
            mCurrentPage = mCurrentIndex / 6;
            mTabGroup = new CButton[6];
            for (int i = 0; i < 6; ++i)
            {
                var btnNode = this.transform.Find($"window/List_Reward/Tab_Time_Reward/Btn_{i + 1}");

                mTabGroup[i] = mButtonControl.AddButton("tab", btnNode.gameObject, _OnTab);
                mTabGroup[i].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                // The parameter is the slot on the page, and _OnTab adds the page offset to it.
                mTabGroup[i].SetParamInt(i);
            }

            _SetupTabLabel();

            _CreateEmptyUI();

            this.transform.Find("window/Lineup_Info/Text_Info").GetComponent<TMP_Text>().text = DGachaCautionText.GetData(mGacha.m_sCautionText).m_sCautionText;

            mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");



            yield return null;
            yield return new WaitWhile(() => mAnimation.IsPlaying());

            mState = State.Idle;

            mUpdate = false;
            while (true)
            {

                // After a rebuild the loop goes round again without yielding, so the first row of
                // the new box is written in the same frame.
                if (mUpdate)
                {
                    _SetupTabLabel();
                    _CreateEmptyUI();
                    mUpdate = false;

                    Resources.UnloadUnusedAssets();
                }
                else
                {
                    _UpdateUI();
                    yield return null;
                }
            }
        }

        void Update()
        {
            mButtonControl?.Update();
        }

        private void _OnOk(CButton button)
        {
            // Presses during the in or out animation, and repeated presses, are ignored.
            if (mState == State.Idle)
            {
                mState = State.Close;
                CSound.PlaySE(10000);
                StartCoroutine(_Close());
            }
        }

        private void _OnTabChange(CButton button)
        {
            CSound.PlaySE(10002);
            // Ceiling division: 13 boxes give (13 + 5) / 6 = 3 pages.
            var page_count = (mBoxData.Count + (6 - 1)) / 6;

            mCurrentPage++;
            // Wraps back to the first page after the last one, and the first box of the new page
            // becomes selected.
            if (mCurrentPage >= page_count) mCurrentPage = 0;

            mCurrentIndex = mCurrentPage * 6;

            mUpdate = true;
        }
        private void _OnTab(CButton button)
        {
            CSound.PlaySE(10002);
            mCurrentIndex = (mCurrentPage * 6) + button.GetParamInt();
            mUpdate = true;
        }

        private IEnumerator _Close()
        {
            mAnimation.PlayOut();

            yield return null;
            yield return new WaitWhile(() => mAnimation.IsPlaying());

            mIsRunning = false;
        }


        private void _SetupTabLabel()
        {
            // Number of tabs to show on this page. For example, with 13 boxes on page 2 it is 13 -
            // 12 = 1, so only the first tab is visible.
            int bound = mBoxData.Count - mCurrentPage * 6;
            bound = Math.Min(bound, 6);
            for (int i = 0; i < 6; ++i)
            {
                var text_node = mTabGroup[i].m_GameObj.GetComponentsInChildren<TMP_Text>(true);
                mTabGroup[i].m_GameObj.SetActive(i < bound);

                foreach (var node in text_node)
                {
                    // Labels are 1-based box numbers across pages, and the tab for the final box
                    // gets an extra trailing marker.
                    node.text = (i + 1 + mCurrentPage * 6 == mBoxData.Count) ? $"{i + 1 + mCurrentPage * 6}周目〜" :
                                                                            $"{i + 1 + mCurrentPage * 6}周目";
                }
                // The tab that closes the visible row is either the final box or slot 5, and it
                // gets the round sprites.
                bool is_end = (i + 1 + mCurrentPage * 6 == mBoxData.Count) || i == 5;
                // Slot 0 keeps the sprites it has in the prefab.
                if (i != 0)
                {
                    if (is_end)
                    {
                        mTabGroup[i].m_GameObj.transform.Find("Btn_Active/Base_Active").GetComponent<Image>().sprite = mRoundActive;
                        mTabGroup[i].m_GameObj.transform.Find("Btn_Normal/Base_Normal").GetComponent<Image>().sprite = mRoundNormal;
                    }
                    else
                    {
                        mTabGroup[i].m_GameObj.transform.Find("Btn_Active/Base_Active").GetComponent<Image>().sprite = mSquareActive;
                        mTabGroup[i].m_GameObj.transform.Find("Btn_Normal/Base_Normal").GetComponent<Image>().sprite = mSquareNormal;
                    }
                }

                // Only the tab whose absolute index matches mCurrentIndex is switched on.
                mTabGroup[i].SetSwitch((mCurrentPage * 6 + i) == mCurrentIndex);
            }
        }

        private void _CreateBoxData()
        {
            mBoxData = new List<CBoxGachaContent>();

            // One content entry is made per entry of m_GachaBox, keyed by its position, so tab
            // indices map directly onto boxes.
            for (int i = 0; i < mGacha.m_GachaBox.Length; ++i)
            {
                var box = new CBoxGachaContent(mGacha.m_sID, i);
                mBoxData.Add(box);
            }

        }

        private void _CreateEmptyUI()
        {
            var box_data = mBoxData[mCurrentIndex];

            var content = this.transform.Find("window/List_Reward/Base/Scroll View_Box_Gacha/Viewport/Content");

            // The content children are laid out as follows: child 0 is shown as the main-items
            // header, child 1 is the row template, the main rows follow, then the
            // Normal_Achievement header, then the common rows.
            mNormalAchievementIndex = content.Find("Normal_Achievement").GetSiblingIndex();
            // For example, with the header at index 3 and 4 main items, 4 - 1 = 3 clones are
            // needed and the header ends at index 6. A negative result adds nothing, and the
            // surplus rows left from an earlier box are kept but hidden.
            var need_begin_item_count = box_data.mCurrentBoxMainItems.Count - (mNormalAchievementIndex - 2);
            for (int i = 0; i < need_begin_item_count; ++i)
            {
                var pref_clone = UnityEngine.Object.Instantiate(content.GetChild(1).gameObject, content);
                // Each clone is inserted in front of the header, which is why the header index is
                // bumped.
                pref_clone.transform.SetSiblingIndex(2);

                ++mNormalAchievementIndex;
            }

            // Missing rows after the header are appended at the end. For example, with 10
            // children, the header at 6 and 5 common items, 5 - 3 = 2 clones are added.
            var need_end_item_count = box_data.mCurrentBoxCommonItems.Count - (content.childCount - (mNormalAchievementIndex + 1));
            for (int i = 0; i < need_end_item_count; ++i)
            {
                var pref_clone = UnityEngine.Object.Instantiate(content.GetChild(1).gameObject, content);
            }

            // Every row is hidden here, so _UpdateUI can reveal them one by one as it fills them.
            for (int i = 0; i < content.childCount; ++i)
            {
                content.GetChild(i).gameObject.SetActive(i == 0 || i == mNormalAchievementIndex);
            }

            // A header is hidden when its list is empty.
            if (box_data.mCurrentBoxMainItems.Count == 0)
            {
                content.GetChild(0).gameObject.SetActive(false);
            }
            if (box_data.mCurrentBoxCommonItems.Count == 0)
            {
                content.GetChild(mNormalAchievementIndex).gameObject.SetActive(false);
            }

            // Header totals are the sum of mCount over each list, not the number of rows.
            var special_item_count = 0L;
            var normal_item_count = 0L;
            foreach (var item in box_data.mCurrentBoxMainItems)
            {
                special_item_count += item.mCount;
            }
            foreach (var item in box_data.mCurrentBoxCommonItems)
            {
                normal_item_count += item.mCount;
            }
            content.Find("Special_Achievement/Total/Num_Count").GetComponent<TMP_Text>().text = $"{special_item_count}";
            content.Find("Normal_Achievement/Total/Num_Count").GetComponent<TMP_Text>().text = $"{normal_item_count}";

            // Restarts progressive filling for the newly selected box.
            mCurrentProgress = 0;
        }
        private void _UpdateUI()
        {
            var box_data = mBoxData[mCurrentIndex];

            // Each call writes one row and stops once main plus common rows are all done.
            if (box_data.mCurrentBoxMainItems.Count + box_data.mCurrentBoxCommonItems.Count <= mCurrentProgress) return;

            // Main items are written first, followed by common items.
            var is_special_item = mCurrentProgress < box_data.mCurrentBoxMainItems.Count;
            //コンテンツデータ
            var content_data = is_special_item ? box_data.mCurrentBoxMainItems[mCurrentProgress] : box_data.mCurrentBoxCommonItems[mCurrentProgress - box_data.mCurrentBoxMainItems.Count];

            //UI構造
            var content_index = is_special_item ? (1 + mCurrentProgress) : (mNormalAchievementIndex + 1 + (mCurrentProgress - box_data.mCurrentBoxMainItems.Count));
            // For example, with 2 main items, the header at 5 and progress at 3, this picks common
            // item 1 in child 7.
            var content = this.transform.Find("window/List_Reward/Base/Scroll View_Box_Gacha/Viewport/Content").GetChild(content_index);

            //コンテンツデータ書き込み
            try
            {
                content.Find("Num_Stock").GetComponent<TMP_Text>().text = $"× {CString.ChangeCommaNumberL(content_data.mCount)}";
                content.Find("Reward_Count/Text_Reward_Name").GetComponent<TMP_Text>().text = content_data.Name;
                // The per-row count in the name line is hidden, because the quantity is shown in
                // Num_Stock.
                content.Find("Reward_Count/Num_Count").gameObject.SetActive(false);
                SetIcon(this, content.Find("Icon/Icon_Item_160x160"), content_data);
            }
            catch (Exception) { }

            //表示
            content.gameObject.SetActive(true);

            // Progress advances even when writing failed, so a broken row cannot stall the rows
            // after it.
            mCurrentProgress++;
        }

        public static void SetIcon(CAssetBundleCollectorMonoBehaviour resourceManager, Transform root, CBoxGachaItem item, bool needCount = false)
        {
            // Reward stays null for RewardGroup and any unmatched type, so the call at the end is
            // skipped for them.
            DItemRewardData reward = default;
            switch (item.mType)
            {
                case CBoxGachaItem.Type.Character:
                    reward = new DItemRewardData()
                    {
                        m_sCharaID = item.mCharacterData.m_sID,
                        m_eRewardType = DItemRewardData.RewardType.Character,
                        m_sDropImg = "",
                        m_iItemLv = 1
                    };
                    break;
                case CBoxGachaItem.Type.Fragment:
                    reward = new DItemRewardData()
                    {
                        m_sFragmentID = item.mFragmentData.m_sID,
                        m_eRewardType = DItemRewardData.RewardType.Fragment,
                        m_sDropImg = "",
                        m_iItemLv = 1
                    };
                    break;
                case CBoxGachaItem.Type.Item:
                    reward = new DItemRewardData()
                    {
                        m_sItemID = item.mItemData.m_sID,
                        m_eRewardType = DItemRewardData.RewardType.Item,
                        m_sDropImg = ""
                    };
                    break;
                case CBoxGachaItem.Type.RewardGroup:
                    {
                        // needCount only matters on this path; it is ignored for the other item
                        // types.
                        SetupIcon(resourceManager, root, item.mRewardGroupData, needCount);
                    }
                    break;
            }

            if (reward != null)
            {
                SetupIcon(resourceManager, root, reward);
            }
        }
        public static void SetupIcon(CAssetBundleCollectorMonoBehaviour resourceManager, Transform root, DItemRewardData reward)
        {
            // Any exception is swallowed, leaving the icon as it was.
            try
            {
                // The Animator on the icon root is turned off before the icon content is replaced.
                root.GetComponent<Animator>().enabled = false;
                // Opens the asset bundle for this reward before the icon change that follows.
                resourceManager.OpenRewardIconAssetBundle(reward);
                switch (reward.m_eRewardType)
                {
                    case DItemRewardData.RewardType.Character:
                        CIconUtility.ChangeRewardToChara160x160(root, DCharacter.GetData(reward.m_sCharaID));
                        break;
                    case DItemRewardData.RewardType.Fragment:
                        CIconUtility.ChangeRewardToFragment160x160(root, DFragment.GetData(reward.m_sFragmentID));
                        break;
                    case DItemRewardData.RewardType.Item:
                        CIconUtility.ChangeRewardToItem160x160(root, DItemSetting.GetData(reward.m_sItemID));
                        break;
                    // SetIcon never builds this type itself, so this case only comes up through
                    // the reward group overload.
                    case DItemRewardData.RewardType.IllusionStone:
                        CIconUtility.ChangeRewardToStone160x160(root, DItemIllusionStone.GetData(reward.m_sIllsStnID));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception) { }
        }
        public static void SetupIcon(CAssetBundleCollectorMonoBehaviour resourceManager, Transform root, DItemRewardGroupData rg, bool needCount = false)
        {
            if (rg == null) return;

            var item_list = rg.GetConstantRewards();
            // Only a group with exactly one constant reward shows that reward's icon. An empty
            // group, or one with several rewards, falls back to the group thumbnail.
            if (item_list.Length == 1)
            {
                SetupIcon(resourceManager, root, item_list[0].Item1);

                if (needCount)
                    CIconUtility.SetRewardIconPossession(root, -1, item_list[0].Item2);
            }
            else
            {
                // The thumbnail's bundle name is the group image name with ".arc" added.
                resourceManager.CheckOpenAssetBundle(rg.m_sImg + ".arc");
                CIconUtility.ChangeRewardToItem160x160AsThumbnail(root, rg.m_sImg);
            }
        }
    }
}
