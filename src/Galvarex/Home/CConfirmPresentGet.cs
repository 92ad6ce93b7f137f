/*
 * Shows the result window after presents are received. Open takes the presents that arrived and
 * those listed as failed, records how many of each item, fragment and stone the player holds, and
 * fills a scroll list. The list gets either one detailed icon or one total row per category.
 * Update runs the window as a two-state machine: while idle it passes input to the buttons and
 * fills one prepared icon node per frame. Once a button starts the close animation, Update waits
 * for it to end, clears the generated rows and acts on the chosen end mode. Present holds one
 * present read from a JSON node, with its title looked up from master data.
 */
using Obdanor.Feature;
using SelbeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Home
{
    /// <summary>
    /// Result dialog behaviour whose entry point is Open, which activates the object and sets every
    /// list, snapshot and flag that Update and the button handlers read.
    /// </summary>
    public class CConfirmPresentGet : MonoBehaviour
    {
        // シーケンス.
        enum Sequence
        {
            Idle,
            Close,
        };
        /// <summary>
        /// Records which button closed the window. Update reads it once the out animation ends, to
        /// pick the next home mode or the Ok path.
        /// </summary>
        enum EndMode
        {
            Strengthen,
            Sell,
            Ok,
        };
        private Sequence mSequence = Sequence.Idle;
        private EndMode mEndMode = EndMode.Ok;

        private SelbeDex.CAnimation mAnimation;
        Obdanor.Feature.CButtonCtr mButtonCtr;
        Obdanor.Feature.CButton mStrenghtenButton;
        Obdanor.Feature.CButton mSellButton;
        /// <summary>
        /// Arrays passed to the last Open. After Ok, Update compares their lengths to decide
        /// whether to reopen with the failed presents only.
        /// </summary>
        Present[] mSucceededPresents;
        Present[] mFailurePresents;
        private Action mOnWindowEnd;

        /// <summary>
        /// Row groups for the totals list. _SetupStringResult walks them by integer value from Op
        /// up to Item, so this order is the row order and Unknown is never shown.
        /// </summary>
        enum ListDisplayCategory
        {
            Op,
            Stone,
            FriendPoint,
            Character,
            Fragment,
            HeroFragment,
            Item,
            Unknown
        };
        private Transform mContents;
        // 配送物をひとつずつ表示するための状態.
        private List<Present> mDispIcons;
        /// <summary>
        /// Next entry of mDispIcons to fill. Its node is child mResroucesIndex + 2 of mContents,
        /// because children 0 and 1 are the icon template and the text-row template.
        /// </summary>
        private int mResroucesIndex = 0;
        /// <summary>
        /// Summed mCount per category for each array, built by _CreateStringList in Open.
        /// </summary>
        private Dictionary<ListDisplayCategory, long> mSucceededList;
        private Dictionary<ListDisplayCategory, long> mFailuredList;
        private Dictionary<ListDisplayCategory, string> mCategoryStrings;
        /// <summary>
        /// Counts held when Open last ran with clearCurrentPossession true, keyed by item ID,
        /// fragment ID or the fixed stone key. _GetPossession reads it when an icon is filled.
        /// </summary>
        private Dictionary<string, long> mCurrentPossession;

        /// <summary>
        /// Caches the animator wrapper, the list content node and the category labels, and
        /// registers the three buttons. Open and Update depend on all of these.
        /// </summary>
        private void Awake()
        {
            mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);
            mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");
            mContents = transform.Find("window/Base/Scroll View/Viewport/Content");

            mCategoryStrings = new Dictionary<ListDisplayCategory, string>();
            mCategoryStrings[ListDisplayCategory.Op] = Galvarex.MD.DSystemMessage.GetMessage("M0005_05");
            mCategoryStrings[ListDisplayCategory.Stone] = Galvarex.MD.DSystemMessage.GetMessage("M0005_06");
            mCategoryStrings[ListDisplayCategory.FriendPoint] = Galvarex.MD.DSystemMessage.GetMessage("M0005_07");
            mCategoryStrings[ListDisplayCategory.Character] = Galvarex.MD.DSystemMessage.GetMessage("M0005_08");
            mCategoryStrings[ListDisplayCategory.HeroFragment] = Galvarex.MD.DSystemMessage.GetMessage("M0005_09");
            mCategoryStrings[ListDisplayCategory.Fragment] = Galvarex.MD.DSystemMessage.GetMessage("M0005_10");
            mCategoryStrings[ListDisplayCategory.Item] = Galvarex.MD.DSystemMessage.GetMessage("M0005_11");

            mButtonCtr = new CButtonCtr();
            mButtonCtr.Initialize(transform as RectTransform);
            mStrenghtenButton = mButtonCtr.AddButton("Confirm/Strengthen", transform.Find("window/Btn/Btn_Strengthen").gameObject, _OnStrengthen);
            mSellButton = mButtonCtr.AddButton("Confirm/Sell", transform.Find("window/Btn/Btn_Sell").gameObject, _OnSell);
            // The Ok button is not kept in a field because, unlike Strengthen and Sell, Open never
            // changes whether it can be pressed.
            mButtonCtr.AddButton("Confirm/Ok", transform.Find("window/Btn/Btn_Ok").gameObject, _OnOk);
        }

        /// <summary>
        /// Rerunning Open with clearCurrentPossession false, as Update does for the failure-only
        /// page, keeps the earlier snapshot. The held counts shown then stay those taken when the
        /// first page opened.
        /// </summary>
        public void Open(Action onWindowEnd, Present[] succeeded, Present[] failure, bool clearCurrentPossession = true)
        {
            if (clearCurrentPossession)
            {
                mCurrentPossession = new Dictionary<string, long>();
                // Only the first present with a given item or fragment ID queries its count, and
                // later duplicates in either array keep that value. The stone total is written
                // again for each stone, but it is the same sum each time.
                foreach (Present present in succeeded)
                {
                    switch (present.mType)
                    {
                        case Present.Type.Item:
                            if (!mCurrentPossession.ContainsKey(present.mItemID))
                            {
                                mCurrentPossession[present.mItemID] = Galvarex.Game.CGameWork.GetItemCount(present.mItemID);
                            }
                            break;
                        case Present.Type.Fragment:
                            if (!mCurrentPossession.ContainsKey(present.mFragmentID))
                            {
                                // A fragment's held count is the number of entries in
                                // CFragments.m_ListParam with that ID; for example, three matching
                                // entries give 3.
                                mCurrentPossession[present.mFragmentID] = Galvarex.Game.CFragments.m_ListParam.FindAll(f => f.m_ID == present.mFragmentID).Count;
                            }
                            break;
                        case Present.Type.Stone:
                            // All stone presents share one key holding paid plus extra plus game
                            // stones, so every stone ID reads the same total.
                            mCurrentPossession["margedIllusionStone"] = Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones + Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones + Galvarex.Game.CGameWork.m_PlayerData.m_GameStones;
                            break;
                    }
                }
                // Failed presents are recorded the same way, so the failure-only page can show
                // held counts too.
                foreach (Present present in failure)
                {
                    switch (present.mType)
                    {
                        case Present.Type.Item:
                            if (!mCurrentPossession.ContainsKey(present.mItemID))
                            {
                                mCurrentPossession[present.mItemID] = Galvarex.Game.CGameWork.GetItemCount(present.mItemID);
                            }
                            break;
                        case Present.Type.Fragment:
                            if (!mCurrentPossession.ContainsKey(present.mFragmentID))
                            {
                                mCurrentPossession[present.mFragmentID] = Galvarex.Game.CFragments.m_ListParam.FindAll(f => f.m_ID == present.mFragmentID).Count;
                            }
                            break;
                        case Present.Type.Stone:
                            mCurrentPossession["margedIllusionStone"] = Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones + Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones + Galvarex.Game.CGameWork.m_PlayerData.m_GameStones;
                            break;
                    }
                }
            }

            gameObject.SetActive(true);
            mOnWindowEnd = onWindowEnd;
            mSucceededPresents = succeeded;
            mFailurePresents = failure;

            // Example: 2 succeeded and 1 failed shows Text_Get and the bottom notice. The reopened
            // page (0 succeeded and 1 failed) shows the top notice and the two extra buttons
            // instead.
            transform.Find("window/Text_Get").gameObject.SetActive(succeeded.Length >= 1);
            transform.Find("window/Text_Attention_Bottom").gameObject.SetActive(succeeded.Length != 0 && failure.Length != 0);
            transform.Find("window/Text_Attention_Top").gameObject.SetActive(succeeded.Length == 0 && failure.Length != 0);
            // Strengthen and Sell appear only for exactly one failed present with nothing
            // succeeded.
            transform.Find("window/Btn/Btn_Strengthen").gameObject.SetActive(succeeded.Length == 0 && failure.Length == 1);
            transform.Find("window/Btn/Btn_Sell").gameObject.SetActive(succeeded.Length == 0 && failure.Length == 1);
            mSucceededList = _CreateStringList(mSucceededPresents);
            mFailuredList = _CreateStringList(mFailurePresents);
            // A single present gets a detailed icon, which Update fills over the following frames.
            // Several presents get per-category total rows only, and mDispIcons is emptied so that
            // Update adds nothing.
            if (succeeded.Length != 0)
            {
                if (succeeded.Length == 1)
                {
                    mDispIcons = new List<Present>(succeeded);
                    mResroucesIndex = 0;
                    _SetupIconResult();
                }
                else
                {
                    mDispIcons = new List<Present>();
                    _SetupStringResult(mSucceededList);
                }
            }
            else if (failure.Length != 0)
            {
                // 重複するものが破棄したもの.
                if (failure.Length == 1)
                {
                    mDispIcons = new List<Present>(failure);
                    mResroucesIndex = 0;
                    _SetupIconResult();
                }
                else
                {
                    mDispIcons = new List<Present>();
                    _SetupStringResult(mFailuredList);
                }
            }

            // TryGetValue leaves 0 when no failed present is a fragment. Both buttons can
            // therefore be pressed only if the failed fragments sum to more than zero.
            long possession = 0;
            mFailuredList.TryGetValue(ListDisplayCategory.Fragment, out possession);
            if (mStrenghtenButton != null)
            {
                mStrenghtenButton.Interactable(possession > 0);
            }
            if (mSellButton != null)
            {
                mSellButton.Interactable(possession > 0);
            }

            // Resetting to Idle here also ends the Close state when Update calls Open to reopen
            // the window.
            mAnimation.PlayIn();
            mSequence = Sequence.Idle;
        }

        void Start()
        {

        }

        void Update()
        {

            switch (mSequence)
            {
                case Sequence.Idle:
                    {
                        mButtonCtr.Update();
                        // 残りがある場合は追加で作成.
                        if (mResroucesIndex < mContents.childCount - 2 && mResroucesIndex < mDispIcons.Count)
                        {
                            // Example: one icon makes childCount 3. On the first idle frame, index
                            // 0 passes both checks and child 2 is filled; index 1 then fails the
                            // first check and filling stops.
                            Transform readyNode = mContents.GetChild(mResroucesIndex + 2);
                            _SetupResource(readyNode, mDispIcons[mResroucesIndex]);
                            ++mResroucesIndex;
                        }
                    }
                    break;

                case Sequence.Close:
                    {
                        // Waits for the out animation started by a button before changing
                        // anything.
                        if (!mAnimation.IsPlaying())
                        {
                            // Destroys only the generated nodes, walking down to index 2 so the
                            // two templates stay for the next Open.
                            for (int i = mContents.childCount - 1; i >= 2; --i)
                            {
                                Destroy(mContents.GetChild(i).gameObject);
                            }

                            switch (mEndMode)
                            {
                                case EndMode.Strengthen:
                                    // Strengthen and Sell only request the next home mode at this
                                    // point; the window callback runs only on the Ok path.
                                    CHomeMode.SetNextMode(CHomeMode.EMode.FragmentEnhancement);
                                    break;
                                case EndMode.Sell:
                                    CHomeMode.SetNextMode(CHomeMode.EMode.FragmentSell);
                                    break;
                                default:
                                    {
                                        // Ok after a mixed result shows a second page with just
                                        // the failed presents and keeps the first snapshot.
                                        // Otherwise it runs the callback and hides the window.
                                        if (mSucceededPresents.Length != 0 && mFailurePresents.Length != 0)
                                        {
                                            Open(mOnWindowEnd, new Present[0], mFailurePresents, false);
                                        }
                                        else
                                        {
                                            if (mOnWindowEnd != null)
                                            {
                                                mOnWindowEnd();
                                            }
                                            gameObject.SetActive(false);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each handler plays the same sound, records its end mode and starts the out animation.
        /// The close work waits in Update until that animation has finished.
        /// </summary>
        private void _OnOk(CButton btn)
        {
            Galvarex.Game.CSound.PlaySE(10000);
            mEndMode = EndMode.Ok;
            mSequence = Sequence.Close;
            mAnimation.PlayOut();
        }
        private void _OnStrengthen(CButton btn)
        {
            Galvarex.Game.CSound.PlaySE(10000);
            mEndMode = EndMode.Strengthen;
            mSequence = Sequence.Close;
            mAnimation.PlayOut();
        }
        private void _OnSell(CButton btn)
        {
            Galvarex.Game.CSound.PlaySE(10000);
            mEndMode = EndMode.Sell;
            mSequence = Sequence.Close;
            mAnimation.PlayOut();
        }

        /// <summary>
        /// Clones template child 1 once for each category present in dicList. Each row shows the
        /// sum after '×', formatted by CString.ChangeCommaNumberL, and the label cached in Awake.
        /// </summary>
        void _SetupStringResult(Dictionary<ListDisplayCategory, long> dicList)
        {
            // The integer loop over Op to Item keeps enum order and leaves out Unknown. Parameter
            // presents, which _GetCategory maps to Unknown, are counted but never listed.
            for (int i = 0; i <= (int)ListDisplayCategory.Item; ++i)
            {
                long result;
                if (!dicList.TryGetValue((ListDisplayCategory)i, out result))
                {
                    continue;
                }
                // 文字列で合計を表示.
                GameObject goNode = GameObject.Instantiate(mContents.GetChild(1).gameObject, mContents);
                goNode.SetActive(true);

                goNode.transform.Find("Num_Get_Item").gameObject.GetComponent<TMPro.TMP_Text>().text = '×' + SelbeDex.CString.ChangeCommaNumberL(result);
                goNode.transform.Find("Text_Name_Item").gameObject.GetComponent<TMPro.TMP_Text>().text = mCategoryStrings[(ListDisplayCategory)i];
            }
        }

        /// <summary>
        /// Instantiates one copy of template child 0 per entry, at child index 2 onward. Update
        /// later fills each one through _SetupResource.
        /// </summary>
        private void _SetupIconResult()
        {
            foreach (Present present in mDispIcons)
            {
                GameObject goNode = GameObject.Instantiate(mContents.GetChild(0).gameObject, mContents);
                CPresentBox.SetupCommon(goNode.transform, present);
            }
        }

        /// <summary>
        /// Fills one icon node with the reward icon, title, count and held count.
        /// </summary>
        void _SetupResource(Transform node, Present present)
        {
            long possession = _GetPossession(present);

            Transform objectBase = node.Find("Object/Base/Reward");
            objectBase.gameObject.SetActive(true);

            Transform iconBase = objectBase.Find("Icon_Item_160x160");
            // Reuses an existing CRewardItemBox on the icon node, or adds one the first time.
            Game.CRewardItemBox itemBox = iconBase.gameObject.GetComponent<Game.CRewardItemBox>();
            if (itemBox == null)
            {
                itemBox = iconBase.gameObject.AddComponent<Game.CRewardItemBox>();
            }

            // Parameter presents match no case here, so their icon box is not initialized.
            switch (present.mType)
            {
                case Present.Type.Item:
                    itemBox.InitItem(Game.CRewardItemBox.State.Opened, present.mItemID, -1, -1, "");
                    break;
                case Present.Type.Character:
                    itemBox.InitCharacter(Game.CRewardItemBox.State.Opened, present.mCharacterID, 0, 0, false, false, "");
                    break;
                case Present.Type.Fragment:
                    itemBox.InitFragment(Game.CRewardItemBox.State.Opened, present.mFragmentID, false, false, false, -1, -1, "");
                    break;
                case Present.Type.Stone:
                    itemBox.InitStone(Game.CRewardItemBox.State.Opened, present.mStoneID, -1, -1, "");
                    break;
            }

            Transform nameBase = node.Find("Object/Base/Information");
            nameBase.gameObject.SetActive(true);
            {
                Transform text_present_name = nameBase.Find("Item_Name/Text_Present_Name");
                text_present_name.gameObject.GetComponent<TMPro.TMP_Text>().text = present.mTitle;

                Transform numGetTransform = nameBase.Find("Item_Name/Num_Get");
                // The count text is shown only above 1; for example, 5 shows '×5' and 1 hides it.
                if (present.mCount > 1)
                {
                    numGetTransform.gameObject.SetActive(true);
                    numGetTransform.gameObject.GetComponent<TMPro.TMP_Text>().text = '×' + SelbeDex.CString.ChangeCommaNumberL(present.mCount);
                }
                else
                {
                    numGetTransform.gameObject.SetActive(false);
                }
            }
            {
                // A negative held count hides both the number and its label. Only types that
                // _GetPossession does not read from the snapshot reach this branch.
                if (possession < 0)
                {
                    nameBase.Find("Num_Possess").gameObject.SetActive(false);
                    nameBase.Find("Text_Present_Info").gameObject.SetActive(false);
                }
                else
                {
                    nameBase.Find("Num_Possess").gameObject.GetComponent<TMPro.TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(possession);
                }
            }
        }

        /// <summary>
        /// Returns the held count recorded in mCurrentPossession. TryGetValue writes 0 when the key
        /// is missing, so Stone, Item and Fragment never return -1. The -1 start value remains only
        /// for Character, Parameter and any other type.
        /// </summary>
        private long _GetPossession(Present present)
        {
            long result = -1;
            switch (present.mType)
            {
                case Present.Type.Stone:
                    mCurrentPossession.TryGetValue("margedIllusionStone", out result);
                    break;
                case Present.Type.Item:
                    mCurrentPossession.TryGetValue(present.mItemID, out result);
                    break;
                case Present.Type.Fragment:
                    mCurrentPossession.TryGetValue(present.mFragmentID, out result);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Maps a present to its list row. Items split by the master-data category field into Op,
        /// FriendPoint or Item, the other named types map one to one, and anything else falls to
        /// Unknown.
        /// </summary>
        private ListDisplayCategory _GetCategory(Present present)
        {
            switch (present.mType)
            {
                case Present.Type.Item:
                    switch (Galvarex.MD.DItemSetting.GetData(present.mItemID).m_sCategorySelect)
                    {
                        case "op":
                            return ListDisplayCategory.Op;
                        case "fp":
                            return ListDisplayCategory.FriendPoint;
                        default:
                            return ListDisplayCategory.Item;
                    }
                case Present.Type.Character:
                    return ListDisplayCategory.Character;
                case Present.Type.Fragment:
                    return ListDisplayCategory.Fragment;
                case Present.Type.Stone:
                    return ListDisplayCategory.Stone;
                default:
                    return ListDisplayCategory.Unknown;
            }
        }
        /// <summary>
        /// Rebuilds mFailuredList from mFailurePresents, using the same per-category summing as
        /// _CreateStringList.
        /// </summary>
        private void _CreateFailuredList()
        {
            mFailuredList = new Dictionary<ListDisplayCategory, long>();
            foreach (Present present in mFailurePresents)
            {
                ListDisplayCategory category = _GetCategory(present);
                long count = 0;
                mFailuredList.TryGetValue(category, out count);
                count += present.mCount;
                mFailuredList[category] = count;
            }
        }

        /// <summary>
        /// Sums mCount per category; for example, two fragments of 2 and 3 plus one item of 1 give
        /// Fragment 5 and Item 1. An empty array gives an empty map.
        /// </summary>
        private Dictionary<ListDisplayCategory, long> _CreateStringList(Present[] items)
        {
            Dictionary<ListDisplayCategory, long> dicStr = new Dictionary<ListDisplayCategory, long>();
            foreach (Present present in items)
            {
                ListDisplayCategory category = _GetCategory(present);
                long count = 0;
                dicStr.TryGetValue(category, out count);
                count += present.mCount;
                dicStr[category] = count;
            }
            return dicStr;
        }
    }

    /// <summary>
    /// One present entry. The JSON constructor fills it and resolves its title from master data
    /// according to its type.
    /// </summary>
    public class Present
    {
        public enum Type
        {
            Item,
            Character,
            Fragment,
            Stone,
            Parameter,
        }

        public string mPossessionID;
        public string mTitle;
        public string mDetail;
        public Type mType;
        public string mItemID;
        public string mCharacterID;
        public string mFragmentID;
        public string mStoneID;
        public string mParamBonusID;
        public long mCount;
        public DateTime mTakeDate;
        public DateTime mLimitDate;

        /// <summary>
        /// Leaves every field at its default, for callers that set the fields themselves.
        /// </summary>
        public Present()
        { }

        /// <summary>
        /// isHistory picks the date fields. Received entries use received_str and get
        /// DateTime.MaxValue as their limit, while other entries use start_str and end_str.
        /// </summary>
        public Present(JsonNode json, bool isHistory)
        {
            this.mPossessionID = json["possession_id"].GetString();

            this.mDetail = json["description"].GetString();
            this.mCount = json["present_num"].GetLong();

            if (isHistory)
            {
                this.mTakeDate = SelbeDex.CTime.GetDate(json["received_str"].GetString(), DateTime.MinValue);
                this.mLimitDate = DateTime.MaxValue;
            }
            else
            {
                this.mTakeDate = SelbeDex.CTime.GetDate(json["start_str"].GetString(), DateTime.MinValue);
                this.mLimitDate = SelbeDex.CTime.GetDate(json["end_str"].GetString(), DateTime.MaxValue);
            }

            // Any present_kind other than the four named strings is treated as an item.
            switch (json["present_kind"].GetString())
            {
                case "character": this.mType = Type.Character; break;
                case "fragment": this.mType = Type.Fragment; break;
                case "stone": this.mType = Type.Stone; break;
                case "param": this.mType = Type.Parameter; break;
                default: this.mType = Type.Item; break;
            }

            // present_id goes into the ID field that matches the type, and the title comes from
            // that type's master data.
            switch (this.mType)
            {
                case Type.Item:
                    {
                        this.mItemID = json["present_id"].GetString();
                        Galvarex.MD.DItemSettingData data = Galvarex.MD.DItemSetting.GetData(this.mItemID);
                        this.mTitle = data.m_sName;
                    }
                    break;
                case Type.Character:
                    {
                        this.mCharacterID = json["present_id"].GetString();
                        Galvarex.MD.DCharacterData data = Galvarex.MD.DCharacter.GetData(this.mCharacterID);
                        // A character's title is the setting name of the first entry in
                        // m_sCharaSetID.
                        this.mTitle = Galvarex.MD.DCharacterSetting.GetData(data.m_sCharaSetID[0]).m_sName;
                    }
                    break;
                case Type.Fragment:
                    {
                        this.mFragmentID = json["present_id"].GetString();
                        Galvarex.MD.DFragmentData data = Galvarex.MD.DFragment.GetData(this.mFragmentID);
                        this.mTitle = data.m_sName;
                    }
                    break;
                case Type.Stone:
                    {
                        this.mStoneID = json["present_id"].GetString();
                        Galvarex.MD.DItemIllusionStoneData data = Galvarex.MD.DItemIllusionStone.GetData(this.mStoneID);
                        this.mTitle = data.m_sName;
                    }
                    break;
                case Type.Parameter:
                    {
                        this.mParamBonusID = json["present_id"].GetString();
                        Galvarex.MD.DItemCharaAddParamData paramData = Galvarex.MD.DItemCharaAddParam.GetData(this.mParamBonusID);
                        Galvarex.MD.DCharacterData data = Galvarex.MD.DCharacter.GetData(paramData.m_sSelectCharacterID);
                        // A parameter bonus title joins the selected character's name and the
                        // bonus info with a space.
                        this.mTitle = Galvarex.MD.DCharacterSetting.GetData(data.m_sCharaSetID[0]).m_sName + " " + paramData.m_sInfo;
                    }
                    break;
            }
        }
    }
}
