/*
 * Drives one reward icon cell. One of the Init methods records what the reward is (raw reward
 * data, an item, a character, a fragment, an illusion stone, or a wrapped thumbnail image) along
 * with its counts and flags, and _CommonInit then puts the cell into the closed-box, opened, got
 * or quest-info look. Open fills the icon through CIconUtility according to the reward type, and
 * each animator clip is followed by Update(5f) so it lands on its end pose at once. Steps that
 * need an active GameObject are deferred through the mUpdate...OnEnable flags, which OnEnable
 * replays once Awake has run. The possession-count methods cross-fade two CanvasGroups over five
 * frames in a coroutine.
 */
using System.Collections;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using static SelbeDex.UtDefine;
using Galvarex.MD;

namespace Galvarex.Game
{
    public class CRewardItemBox : MonoBehaviour
    {
        /// <summary>
        /// The look _CommonInit gives the cell: Close shows the sealed box, Opened shows the icon,
        /// Got shows the icon with the get clip, and QuestInfo shows the icon with no animator and
        /// the possession count hidden.
        /// </summary>
        public enum State
        {
            Close,
            Opened,
            Got,
            QuestInfo
        }
        /// <summary>
        /// Read only when mData is null; Open then shows this image as a thumbnail instead of a
        /// typed reward.
        /// </summary>
        private string mWrapImageID;

        Galvarex.MD.DItemRewardData mData;
        /// <summary>
        /// -1 is the stored value when an Init method has no count; InitReward, InitItem,
        /// InitFragment and InitStone also turn an extra add of 0 into -1, so 0 and "no add" reach
        /// CIconUtility the same way.
        /// </summary>
        long mTotal = -1;
        long mAdd = -1;
        bool mIsNew;
        bool mIsLocked;
        bool mIsOpen;
        /// <summary>
        /// Deferred work for an inactive object: OnEnable opens when mUpdateOnEnable is set, then
        /// plays the get clip or the reset clip if their flags are set too.
        /// </summary>
        bool mUpdateOnEnable;
        bool mUpdateGotOnEnable;
        bool mUpdateResetOnEnable;
        bool mDispGet;
        /// <summary>
        /// OnEnable does nothing until Awake sets this, so the replay never runs before the
        /// CanvasGroups are looked up.
        /// </summary>
        bool mIsAwaken;
        /// <summary>
        /// For fragments this holds 1 when fully awakened and 0 otherwise; Open turns it back into
        /// a bool with != 0.
        /// </summary>
        int mRebuildProgress;
        int mExRebuild;

        public Animator mAnimator; // UpdateForDisable

        /// <summary>
        /// OnDisable closes this bundle handle when it is not -1.
        /// </summary>
        int mAssetBundle = -1;
        /// <summary>
        /// Set by SetPossessionAnimation; SwitchDispPossession ignores calls until it is true.
        /// </summary>
        bool mPossessionAnimation = false;
        CanvasGroup mTotalCanvasGroup;
        CanvasGroup mPossessionCanvasGroup;
        /// <summary>
        /// Kept so that a new cross-fade can stop one that is still running before starting.
        /// </summary>
        Coroutine mAnimationCoroutine;

        /// <summary>
        /// Writes "Lv.N" into the level text under the fragment or character icon and shows it,
        /// e.g. m_iItemLv 3 gives "Lv.3". Other reward types, or a missing text object, leave the
        /// cell unchanged. mData must be set.
        /// </summary>
        public void SetLevel()
        {
            if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Fragment)
            {
                var sort_level_text = transform.Find("Image/Img_Icon/Fragment/Text_Sort");
                if (sort_level_text == null)
                {
                    return;
                }
                sort_level_text.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("Lv.{0}", mData.m_iItemLv);
                sort_level_text.gameObject.SetActive(true);
            }
            else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Character)
            {
                var sort_level_text = transform.Find("Image/Img_Icon/Chara/Text_Sort");
                if (sort_level_text == null)
                {
                    return;
                }
                sort_level_text.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("Lv.{0}", mData.m_iItemLv);
                sort_level_text.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shows reward data as given. total is the possession count and extraadd the gained
        /// amount.
        /// </summary>
        public void InitReward(State initialState, Galvarex.MD.DItemRewardData rewardData, long total, long extraadd, string dropImage = "")
        {
            mIsOpen = false;

            mData = rewardData;
            mWrapImageID = "";

            mTotal = total;
            mAdd = extraadd;
            // For example, extraadd 0 with total 12 leaves mAdd -1 and mTotal 12.
            if (mAdd == 0)
            {
                mAdd = -1;
            }

            _CommonInit(initialState);
        }

        public void InitItem(State initialState, string itemSettingId, long total, long extraadd, string dropImage = "")
        {
            mIsOpen = false;

            // Builds item reward data from the setting id so Open and _SwitchRarityBox can look
            // the item up.
            mData = new Galvarex.MD.DItemRewardData { m_sItemID = itemSettingId, m_eRewardType = Galvarex.MD.DItemRewardData.RewardType.Item, m_sDropImg = dropImage };
            mWrapImageID = "";

            mTotal = total;
            mAdd = extraadd;
            if (mAdd == 0)
            {
                mAdd = -1;
            }

            _CommonInit(initialState);
        }

        public void InitCharacter(State initialState, string characterId, int rebuildProgress = 0, int exRebuild = 0, bool isNew = false, bool isLocked = false, string dropImage = "")
        {
            mIsOpen = false;

            // Character cells always start at level 1 and carry no counts, since mTotal and mAdd
            // are forced to -1 below.
            mData = new Galvarex.MD.DItemRewardData { m_sCharaID = characterId, m_eRewardType = Galvarex.MD.DItemRewardData.RewardType.Character, m_sDropImg = dropImage, m_iItemLv = 1 };
            mWrapImageID = "";

            mIsNew = isNew;
            mIsLocked = false;
            mRebuildProgress = rebuildProgress;
            mExRebuild = exRebuild;
            mTotal = -1;
            mAdd = -1;

            _CommonInit(initialState);
        }

        public void InitFragment(State initialState, string fragmentId, bool isFullAwaked = false, bool isNew = false, bool isLocked = false, long total = -1, long extraadd = -1, string dropImage = "")
        {
            mIsOpen = false;

            mData = new Galvarex.MD.DItemRewardData { m_sFragmentID = fragmentId, m_eRewardType = Galvarex.MD.DItemRewardData.RewardType.Fragment, m_sDropImg = dropImage, m_iItemLv = 1 };
            mWrapImageID = "";

            mIsNew = isNew;
            mIsLocked = isLocked;
            // The full-awakened flag is kept in mRebuildProgress as 1 or 0.
            mRebuildProgress = isFullAwaked ? 1 : 0;
            mTotal = total;
            mAdd = extraadd;
            if (mAdd == 0)
            {
                mAdd = -1;
            }

            _CommonInit(initialState);
        }

        public void InitStone(State initialState, string stoneId, long total, long extraadd, string dropImage = "")
        {
            mIsOpen = false;

            mData = new Galvarex.MD.DItemRewardData { m_sIllsStnID = stoneId, m_eRewardType = Galvarex.MD.DItemRewardData.RewardType.IllusionStone, m_sDropImg = dropImage };
            mWrapImageID = "";

            mTotal = total;
            mAdd = extraadd;
            if (mAdd == 0)
            {
                mAdd = -1;
            }

            _CommonInit(initialState);
        }

        /// <summary>
        /// With mData null, Open takes the thumbnail branch, and _SwitchRarityBox returns early in
        /// the Close state.
        /// </summary>
        public void InitThumnbnail(State initialState, string wrapImageId)
        {
            mIsOpen = false;

            mData = null;
            mWrapImageID = wrapImageId;

            mTotal = -1;
            mAdd = -1;

            _CommonInit(initialState);
        }

        /// <summary>
        /// A group with exactly one constant reward is shown as that reward, with its second tuple
        /// value as the total and no extra add. For example, a single reward with a count of 300
        /// becomes InitReward(state, data, 300, -1). Any other count shows the group's m_sImg
        /// thumbnail.
        /// </summary>
        public void InitRewardGroup(State initialState, Galvarex.MD.DItemRewardGroupData rewardGroupData)
        {
            var rewards = rewardGroupData.GetConstantRewards();
            if (rewards.Length == 1)
            {
                InitReward(initialState, rewards[0].Item1, rewards[0].Item2, -1, "");
            }
            else
            {
                InitThumnbnail(initialState, rewardGroupData.m_sImg);
            }
        }

        /// <summary>
        /// Clears the deferred flags and any get overlay, hides Next_Frame, then sets up the
        /// requested state. The animator is fetched again on every init, so a QuestInfo cell gets
        /// it back when it is re-initialised in another state.
        /// </summary>
        void _CommonInit(State initialState)
        {
            mPossessionAnimation = false;
            mUpdateOnEnable = false;
            mUpdateGotOnEnable = false;
            mUpdateResetOnEnable = false;

            mAnimator = GetComponent<Animator>();
            if (mAnimator)
            {
                mAnimator.enabled = false;
            }

            // SetGet returns early when mDispGet is already false, so this only does work on a
            // cell that was showing the get overlay.
            SetGet(false);

            {
                var next = transform.Find("Next_Frame");
                next?.gameObject.SetActive(false);
            }

            // Close does not call Open, so mIsOpen stays false and a later Open still fills the
            // icon.
            if (initialState == State.Close)
            {
                transform.Find("Image/Img_Icon").gameObject.SetActive(false);
                transform.Find("Image/ItemBox").gameObject.SetActive(true);
                transform.Find("Possession_Count").gameObject.SetActive(false);
                if (mAnimator)
                {
                    mAnimator.enabled = false;
                }

                _SwitchRarityBox();
            }
            else if (initialState == State.Opened)
            {
                // Update(5f) jumps the open clip to its end. An inactive object cannot run the
                // animator, so OnEnable does this work instead.
                if (gameObject.activeInHierarchy)
                {
                    Open();
                    mAnimator?.Update(5f);
                }
                else
                {
                    mUpdateOnEnable = true;
                }
            }
            else if (initialState == State.Got)
            {
                if (gameObject.activeInHierarchy)
                {
                    Open();
                    mAnimator?.Play("com_icon_item_get_in");
                    mAnimator?.Update(5f);
                }
                else
                {
                    // Both flags are needed: OnEnable opens only when mUpdateOnEnable is set and
                    // adds the get clip only when mUpdateGotOnEnable is set.
                    mUpdateGotOnEnable = true;
                    mUpdateOnEnable = true;
                }
            }
            else if (initialState == State.QuestInfo)
            {
                // With the animator cleared, Open and OnEnable skip every clip for this cell.
                mAnimator = null;
                if (gameObject.activeInHierarchy)
                {
                    Open();
                }
                else
                {
                    mUpdateOnEnable = true;
                }
                // The possession count is hidden whether the open ran now or was deferred.
                transform.Find("Possession_Count").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Jumps the reset clip to its end, or defers it to OnEnable when the object is inactive.
        /// </summary>
        public void Reset()
        {
            if (gameObject.activeInHierarchy)
            {
                mAnimator?.Play("com_icon_item_reset");
                mAnimator?.Update(5f);
            }
            else
            {
                // Reset cannot play while inactive; OnEnable sees mUpdateOnEnable and redraws, then
                // plays the reset animation because mUpdateResetOnEnable is set.
                mUpdateResetOnEnable = true;
                mUpdateOnEnable = true;
            }
        }

        /// <summary>
        /// The mIsOpen guard makes repeat calls do nothing until the next Init clears it. The
        /// character branch returns before mIsOpen is set when the character is not found, so a
        /// later call tries again.
        /// </summary>
        public void Open()
        {
            if (mIsOpen)
            {
                return;
            }

            // The thumbnail branch is taken only when there is no reward data and an image id is
            // present.
            if (mData == null && !string.IsNullOrEmpty(mWrapImageID))
            {
                CIconUtility.ChangeRewardToItem160x160AsThumbnail(transform, mWrapImageID);
            }
            else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item)
            {
                CIconUtility.ChangeRewardToItem160x160(transform, Galvarex.MD.DItemSetting.GetData(mData.m_sItemID), mAdd, mTotal);
            }
            else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Character)
            {
                var charaData = Galvarex.MD.DCharacter.GetData(mData.m_sCharaID);
                if (charaData == null)
                {
                    return;
                }

                CIconUtility.ChangeRewardToChara160x160(transform, charaData, mRebuildProgress, mExRebuild, mIsLocked, mIsNew, mAdd, mTotal);
            }
            else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Fragment)
            {
                CIconUtility.ChangeRewardToFragment160x160(transform, Galvarex.MD.DFragment.GetData(mData.m_sFragmentID), mRebuildProgress != 0, mIsLocked, mIsNew, mAdd, mTotal);
            }
            else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.IllusionStone)
            {
                CIconUtility.ChangeRewardToStone160x160(transform, Galvarex.MD.DItemIllusionStone.GetData(mData.m_sIllsStnID), mAdd, mTotal);
            }

            // The animator was disabled in _CommonInit and is enabled here only after the open
            // clip is queued.
            mIsOpen = true;
            mAnimator?.Play("com_icon_item_open");

            if (mAnimator)
            {
                mAnimator.enabled = true;
            }
        }

        /// <summary>
        /// Maps a rarity color to a box sprite name. Any color other than Silver or Gold falls
        /// through to the copper image.
        /// </summary>
        public static string _GetDropImage(CIconUtility.ERarityColor color)
        {
            switch (color)
            {
                default:
                case CIconUtility.ERarityColor.Copper:
                    return "drop_03";
                case CIconUtility.ERarityColor.Silver:
                    return "drop_04";
                case CIconUtility.ERarityColor.Gold:
                    return "drop_05";
            }
        }

        /// <summary>
        /// An explicit m_sDropImg wins. Otherwise the rarity rank picks the box: rank 4 or more
        /// gives gold, rank 3 gives silver, and anything else gives copper. For example, rank 3
        /// gives Silver, then "drop_04", then "Item/drop_04.png". Illusion stones have no branch,
        /// so their rank stays -1 and they get copper.
        /// </summary>
        public void _SwitchRarityBox()
        {
            if (mData == null)
            {
                return;
            }
            string dropImage = mData.m_sDropImg;
            if (string.IsNullOrEmpty(dropImage))
            {
                CIconUtility.ERarityColor rarityColor = CIconUtility.ERarityColor.Copper;

                int rank = -1;
                if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item)
                {
                    rank = Galvarex.MD.DItemRarity.GetData(Galvarex.MD.DItemSetting.GetData(mData.m_sItemID).m_sRarityID).GetRank();
                }
                else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Character)
                {
                    rank = Galvarex.MD.DCharacterRarity.GetData(Galvarex.MD.DCharacter.GetData(mData.m_sCharaID).m_sRarityID).GetRank();
                }
                else if (mData.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Fragment)
                {
                    rank = Galvarex.MD.DFragmentRarity.GetData(Galvarex.MD.DFragment.GetData(mData.m_sFragmentID).m_sRarity).GetRank();
                }

                if (rank >= 4)
                {
                    rarityColor = CIconUtility.ERarityColor.Gold;
                }
                else if (rank == 3)
                {
                    rarityColor = CIconUtility.ERarityColor.Silver;
                }

                dropImage = _GetDropImage(rarityColor);
            }

            // The sprite is loaded from the common icon bundle with a centred pivot.
            var boxImage = transform.Find("Image/ItemBox/Img_Box").gameObject.GetComponent<Image>();
            if (boxImage)
            {
                boxImage.sprite = SelbeDex.CResource.LoadSpriteCreate("Item/" + dropImage + ".png", EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
            }
        }

        /// <summary>
        /// Open runs even when the object is inactive; only the jump to the end pose is deferred.
        /// </summary>
        public void OpenImmediate()
        {
            Open();

            if (gameObject.activeInHierarchy)
            {
                mAnimator?.Update(5f);
            }
            else
            {
                mUpdateOnEnable = true;
            }
        }

        /// <summary>
        /// Replays deferred work in this order: open, then get, then reset. Each step is followed
        /// by Update(5f), so every clip ends before the next one starts.
        /// </summary>
        void OnEnable()
        {
            if (!mIsAwaken)
            {

                return;
            }

            if (mUpdateOnEnable)
            {
                Open();
                if (mUpdateGotOnEnable)
                {
                    // Finishing the open clip first keeps it from being cut short by the get clip.
                    mAnimator?.Update(5f);
                    mAnimator?.Play("com_icon_item_get_in");
                }

                mAnimator?.Update(5f);
                if (mUpdateResetOnEnable)
                {
                    mAnimator?.Play("com_icon_item_reset");
                    mAnimator?.Update(5f);
                }
            }

            mUpdateOnEnable = false;
            mUpdateResetOnEnable = false;
        }

        void OnDisable()
        {
            if (mAssetBundle != -1)
            {
                CAssetBundleMgr.Close(mAssetBundle, true, false, false);
            }
        }

        /// <summary>
        /// Toggles the "Get" overlay and dims the icon images to half grey, keeping each image's
        /// own alpha. Passing the value already shown does nothing. Any running clip is jumped to
        /// its end and the animator stopped before the overlay changes.
        /// </summary>
        public void SetGet(bool sw)
        {
			if (mDispGet == sw)
            {
                return;
            }

            if (mAnimator)
            {
                mAnimator.Update(5f);
                mAnimator.enabled = false;
            }

            mDispGet = sw;

            transform.Find("Get").gameObject.SetActive(mDispGet);
            // The overlay's glow always restarts fully transparent.
            transform.Find("Get/Base/Icon/glow").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);

            var images = transform.Find("Image/Img_Icon").gameObject.GetComponentsInChildren<Image>();
            // For example, a got cell gets rgb 0.5, 0.5, 0.5 on every image, while an image with
            // alpha 0.3 keeps 0.3.
            var color = mDispGet ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white;
            foreach (var image in images)
            {
                image.color = new Color(color.r, color.g, color.b, image.color.a);
            }
        }

        /// <summary>
        /// A negative possession count is ignored. Otherwise it writes the possession label with
        /// the comma-grouped count, shows Total_Count, raises it 8 units, and starts the total
        /// group at alpha 0. It needs the CanvasGroup that Awake found.
        /// </summary>
        public void SetPossessionAnimation(long possession)
        {
            if (possession < 0L)
            {
                return;
            }
            mPossessionAnimation = true;
            var possessionText = transform.Find("Total_Count/Text_possession_total").gameObject;
            possessionText.GetComponent<TMPro.TMP_Text>().text = "所持 " + SelbeDex.CString.ChangeCommaNumberL(possession);
            var totalCount = transform.Find("Total_Count");
            if(totalCount.gameObject.activeSelf == false)
            {
                totalCount.gameObject.SetActive(true);
            }
            (totalCount as RectTransform).anchoredPosition3D = new Vector3(0f, 8f, 0f);
            mTotalCanvasGroup.alpha = 0f;
        }

        public void SwitchDispPossession(bool sw)
        {
            if (!mPossessionAnimation)
            {
                return;
            }
            // Stopping the previous coroutine keeps two fades from writing the alphas at once.
            if(mAnimationCoroutine != null)
            {
                StopCoroutine(mAnimationCoroutine);
            }
            mAnimationCoroutine = StartCoroutine(_ChangeDispAnime(sw));
        }

        /// <summary>
        /// Runs five frames, and the two groups always sum to 1. Showing possession sets its alpha
        /// to 0.2, 0.4, 0.6, 0.8 and 1.0. Hiding it sets 0.8, 0.6, 0.4, 0.2 and 0.0, with the total
        /// group taking the remainder.
        /// </summary>
        private IEnumerator _ChangeDispAnime(bool dispPossession)
        {
            for (int i = 0; i < 5; i++)
            {
                float value = (i + 1) / 5.0f;
                if (!dispPossession)
                {
                    value = 1.0f - value;
                }

                mPossessionCanvasGroup.alpha = value;
                mTotalCanvasGroup.alpha = 1.0f - mPossessionCanvasGroup.alpha;
                yield return null;
            }
        }

        /// <summary>
        /// Looks up the CanvasGroups once; a missing child leaves the group null. It then calls
        /// OnEnable itself so that deferred work set before Awake is replayed.
        /// </summary>
        void Awake()
        {
            mTotalCanvasGroup = transform.Find("Total_Count")?.gameObject.GetComponent<CanvasGroup>();
            mPossessionCanvasGroup = transform.Find("Possession_Count")?.gameObject.GetComponent<CanvasGroup>();

            mIsAwaken = true;
            OnEnable();
        }

        /// <summary>
        /// Shows the next-day frame and plays its clip when an animator is present.
        /// </summary>
        public void PlayNext()
        {
            transform.Find("Next_Frame")?.gameObject.SetActive(true);
            mAnimator?.Play("com_icon_item_next_day_in");
        }

        public void PlayGet()
        {
            mAnimator?.Play("com_icon_item_get_in");
        }
    }
}
