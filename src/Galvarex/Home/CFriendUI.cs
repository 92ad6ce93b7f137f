/*
 * Fills one list row in the friend, request, find, support and admin views from a CFriendData
 * record and sends its button presses back to the owner by index. Initialize stores the data and
 * row index, finds the sort label, and runs _SetupPreResources, which writes the text fields and
 * shows blank placeholders. SetupResources then swaps in the character, fragment and skill icons
 * that need asset bundles, either right away or later when the caller asks. SetupButtonCallback
 * registers the row's buttons with a shared CButtonCtr once, and OnDestroy removes them again.
 * mUIType and mIsSecretAdmin decide which parts of the row are shown at every step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Galvarex.Game;
using Galvarex.Network;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.MD;

namespace Galvarex.Home {
    public class CFriendUI : MonoBehaviour {
        /// <summary>
        /// Chooses which block of Support_Content _SetupPreResources shows, how the buttons are
        /// wired and which friend-point value appears; Admin rows also skip the player text fields
        /// and disable the icon buttons.
        /// </summary>
        public enum UIType {
            Friend,
            Request,
            Find,
            Support,
            Admin
        }

        /// <summary>
        /// Message keys read once through DSystemMessage the first time AttackCategoryToString is
        /// accessed; in this order they feed the phy, spe, physpe and phy_spe category codes.
        /// </summary>
        const string SysMesAttackCategory_Phy			= "M0002_18";
        const string SysMesAttackCategory_Spe			= "M0002_19";
        const string SysMesAttackCategory_PhySpe		= "M0002_20";
        const string SysMesAttackCategory_Phy_Spe		= "M0002_21";

        /// <summary>
        /// Row data. Initialize needs it non-null because _SetupPreResources reads its fields
        /// without a check, while SetupResources returns early on null.
        /// </summary>
        public CFriendData	mData			= null;
		/// <summary>
		/// Initialize sets this false and only the last step of SetupResources sets it true, so
		/// callers can tell whether the icon pass has run for the current data.
		/// </summary>
		public bool			mSetupAlready	= false;
        /// <summary>
        /// Read only by SetupButtonCallback, so it must be set before that call; when true, the
        /// character and fragment icons take their own handler as the primary callback instead of
        /// _OnBase.
        /// </summary>
        public bool         mForceSingletapMode = false;

        /// <summary>
        /// Sort label under the character icon, found in Initialize; ShowSortInformation and
        /// HideSortInformation need Initialize to have run first.
        /// </summary>
        TMP_Text            mSortMethodText = null;

        /// <summary>
        /// Owner callbacks stored by SetupButtonCallback. Each handler below calls its own callback
        /// only when it is non-null and passes a row index.
        /// </summary>
        System.Action<int>  mOnPressBase            = null;
        System.Action<int>  mOnLongpressedCharacter = null;
        System.Action<int>  mOnLongpressedFragment  = null;
        System.Action<int, int>    mOnLongPressedASSkill     = null;
        System.Action<int>  mOnPressSupport         = null;
        System.Action<int>  mOnPressDismiss         = null;
        System.Action<int>  mOnPressAccept          = null;
        System.Action<int>  mOnPressDenial          = null;

        /// <summary>
        /// Row position given by the caller. Every callback receives it except _OnBase, which
        /// prefers the data's user index.
        /// </summary>
        int                 mIndex                  = 0;

        CButtonCtr                  mButtonControl  = null;
        /// <summary>
        /// Buttons this row registered with mButtonControl, kept so OnDestroy removes exactly
        /// those; stays null until SetupButtonCallback runs.
        /// </summary>
        List<CButton>               mButtons        = null;
        

        CAssetBundleCollectorMonoBehaviour mAssetBundleManager = null;


        /// <summary>
        /// Shared by all rows and built once, on the first access of AttackCategoryToString.
        /// </summary>
        static Dictionary<string, string> mAttackCategoryToString = null;

        UIType mUIType = UIType.Friend;

        /// <summary>
        /// Maps the attack category codes returned by GetAttackCategory to display text. The
        /// empty-string key maps to empty text, so a row with no category shows a blank class
        /// label.
        /// </summary>
        public static Dictionary<string, string> AttackCategoryToString
        {
            get
            {
                if (mAttackCategoryToString == null)
                {
                    mAttackCategoryToString = new Dictionary<string, string>();
                    mAttackCategoryToString["phy"]      = DSystemMessage.GetMessage(SysMesAttackCategory_Phy);
                    mAttackCategoryToString["spe"]      = DSystemMessage.GetMessage(SysMesAttackCategory_Spe);
                    mAttackCategoryToString["physpe"]   = DSystemMessage.GetMessage(SysMesAttackCategory_PhySpe);
                    mAttackCategoryToString["phy_spe"]  = DSystemMessage.GetMessage(SysMesAttackCategory_Phy_Spe);
                    mAttackCategoryToString[""]         = "";
                }
                return mAttackCategoryToString;
            }
        }


		/// <summary>
		/// Must run before any other method here. It does not register buttons, which
		/// SetupButtonCallback does separately. With bCreateImmediate false, the icon pass and the
		/// sort label are left for the caller to trigger, and the row shows blank placeholders
		/// until SetupResources is called. isSecretAdmin is stored only for Admin rows; for other
		/// types mIsSecretAdmin keeps its previous value, which is false by default.
		/// </summary>
		public void Initialize( CAssetBundleCollectorMonoBehaviour collector, bool bCreateImmediate, int index, CFriendData data, CSortDialog.Method sortMethod, UIType uiType, bool isSecretAdmin = false )
        {
            mAssetBundleManager = collector;

            // Reset so a reused row reports not-ready until SetupResources runs again for the new
            // data.
            mSetupAlready	= false;
			mData			= data;
            mIndex          = index;

            mUIType = uiType;
            if( mUIType == UIType.Admin )
            {
                mIsSecretAdmin = isSecretAdmin;
            }

            // Transform.Find returns null when a child is missing, so a renamed prefab child makes
            // the .gameObject access throw here, as it does for every other Find path in this
            // class.
            mSortMethodText = gameObject.transform.Find("Object/Chara/Icon_Chara_280x280/Object/Text_Sort").gameObject.GetComponent<TMP_Text>();

            // Must run before SetupResources because it turns on the blank placeholders and hides
            // Possesion_Skill; SetupResources reverses that wherever data exists.
            _SetupPreResources();

            if ( bCreateImmediate )
            {
                SetupResources();
                ShowSortInformation(sortMethod);
            }
        }

        /// <summary>
        /// Wires each row button to its handler. A null callback disables the matching UI Button
        /// component instead, but leaves the object visible. Only the first call has any effect:
        /// once mButtonControl is set, later calls return without changing anything. In Admin rows
        /// the character and fragment icons are disabled even when a callback is given, so those
        /// callbacks are stored but never fire from this row.
        /// </summary>
        public void SetupButtonCallback(
            CButtonCtr buttonControl,
            System.Action<int>      baseButton,
            System.Action<int>      supportSetting,
            System.Action<int>      character,
            System.Action<int>      fragment,
            System.Action<int, int> skills,
            System.Action<int>      dismiss,
            System.Action<int>      accept,
            System.Action<int>      denial )
        {
            // Prevents the same buttons from being registered twice on one row.
            if (mButtonControl != null)
            {
                return;
            }

            mButtonControl              = buttonControl;
            mOnPressBase                = baseButton;
            mOnPressSupport             = supportSetting;
            mOnLongpressedCharacter     = character;
            mOnLongpressedFragment      = fragment;
            mOnLongPressedASSkill       = skills;
            mOnPressDismiss             = dismiss;
            mOnPressAccept              = accept;
            mOnPressDenial              = denial;
            

            // Created after mButtonControl is assigned, so OnDestroy can rely on mButtonControl
            // being non-null whenever mButtons is.
            mButtons                    = new List<CButton>();
            if (mOnPressBase != null)
            {
                // The whole Object child acts as the base button for the row.
                CButton button = mButtonControl.AddButton(
                    "FriendList/Base",
                    gameObject.transform.Find("Object").gameObject,
                    _OnBase,
                    null,
                    null,
                    null,
                    null,
                    null);
                mButtons.Add(button);
            }
            else
            {
                Transform btnObject = transform.Find("Object");
                if(btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if(mOnPressSupport != null)
            {
                CButton button = mButtonControl.AddButton(
                    "FriendList/Support",
                    gameObject.transform.Find( "Object/Btn_Support_Organization"    ).gameObject,
                    _OnSupport,
                    null,
                    null,
                    null,
                    null, 
                    null);
                mButtons.Add(button);
            }
            else
            {
                Transform btnObject = transform.Find("Object/Btn_Support_Organization");
                if(btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if (mOnPressDismiss != null)
            {
                CButton button = mButtonControl.AddButton(
                    "FriendList/Dismiss",
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Clear").gameObject,
                    _OnDismiss,
                    null,
                    null,
                    null,
                    null,
                    null);
                mButtons.Add(button);
            }
            else
            {
                Transform btnObject = transform.Find("Object/Support_Content/Btn_Friend_Clear");
                if (btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if (mOnPressAccept != null)
            {
                CButton button = mButtonControl.AddButton(
                    "FriendList/Accept",
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request/Btn_Approval").gameObject,
                    _OnAccept,
                    null,
                    null,
                    null,
                    null,
                    null);
                mButtons.Add(button);
            }
            else
            {
                Transform btnObject = transform.Find("Object/Support_Content/Btn_Friend_Request/Btn_Approval");
                if (btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if (mOnPressDenial != null)
            {
                CButton button = mButtonControl.AddButton(
                    "FriendList/Denial",
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request/Btn_Rejection").gameObject,
                    _OnDenial,
                    null,
                    null,
                    null,
                    null,
                    null);
                mButtons.Add(button);
            }
            else
            {
                Transform btnObject = transform.Find("Object/Support_Content/Btn_Friend_Request/Btn_Rejection");
                if (btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if (mOnLongpressedCharacter != null)
            {
                if(mUIType == UIType.Admin)
                {
                    Transform btnObject = transform.Find("Object/Chara/Icon_Chara_280x280");
                    if (btnObject != null)
                    {
                        btnObject.gameObject.GetComponent<Button>().enabled = false;
                    }
                }
                else
                {
                    CButton characterButton;
                    // By default a plain press on the icon runs _OnBase, the same as pressing the
                    // row, and _OnCharacter goes in a later callback position of AddButton. With
                    // mForceSingletapMode set, _OnCharacter becomes the primary callback instead.
                    if(!mForceSingletapMode)
                    {
                        characterButton = mButtonControl.AddButton(
                            "FriendList/Character",
                            gameObject.transform.Find("Object/Chara/Icon_Chara_280x280").gameObject,
                            _OnBase,
                            null,
                            null,
                            null,
                            _OnCharacter,
                            null);
                    }
                    else
                    {
                        characterButton = mButtonControl.AddButton(
                            "FriendList/Character",
                            gameObject.transform.Find("Object/Chara/Icon_Chara_280x280").gameObject,
                            _OnCharacter,
                            null,
                            null,
                            null,
                            null,
                            null);
                    }
                    mButtons.Add(characterButton);
                }
            }
            else
            {
                Transform btnObject = transform.Find("Object/Chara/Icon_Chara_280x280");
                if (btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
            if (mOnLongpressedFragment != null)
            {
                if(mUIType == UIType.Admin)
                {
                    Transform btnObject = transform.Find("Object/Fragment/Icon_Fragment_184x184");
                    if (btnObject != null)
                    {
                        btnObject.gameObject.GetComponent<Button>().enabled = false;
                    }
                }
                else
                {
                    CButton fragmentButton;
                    // Same arrangement as the character icon, with _OnFragment in place of
                    // _OnCharacter.
                    if(!mForceSingletapMode)
                    {
                        fragmentButton = mButtonControl.AddButton(
                            "FriendList/Fragment",
                            gameObject.transform.Find("Object/Fragment/Icon_Fragment_184x184").gameObject,
                            _OnBase,
                            null,
                            null,
                            null,
                            _OnFragment,
                            null);
                    }
                    else
                    {
                        fragmentButton = mButtonControl.AddButton(
                            "FriendList/Fragment",
                            gameObject.transform.Find("Object/Fragment/Icon_Fragment_184x184").gameObject,
                            _OnFragment,
                            null,
                            null,
                            null,
                            null,
                            null);
                    }
                    mButtons.Add(fragmentButton);
                }
            }
            else
            {
                Transform btnObject = transform.Find("Object/Fragment/Icon_Fragment_184x184");
                if (btnObject != null)
                {
                    btnObject.gameObject.GetComponent<Button>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Unregisters only the buttons this row added; if SetupButtonCallback never ran, mButtons
        /// is null and nothing is removed.
        /// </summary>
        void OnDestroy()
        {
            if(mButtons != null)
            {
                foreach(var b in mButtons)
                {
                    mButtonControl.DelButton(b);
                }
            }
        }

        /// <summary>
        /// Writes everything that needs no asset bundle: the player text (skipped for Admin rows),
        /// the Support_Content block chosen by mUIType, blank placeholders for the character and
        /// fragment icons, the special skill name and level, and the attack category label.
        /// </summary>
        void _SetupPreResources()
        {
            if(mUIType != UIType.Admin)
            {
                // LastLoginToString turns the login time into relative text measured against
                // server time.
                gameObject.transform.Find("Object/Text_Login/Num_Login") .gameObject.GetComponent<TMP_Text>().text = LastLoginToString(mData.mLastLogin);

                TMP_Text userNameText = gameObject.transform.Find("Object/Player_Name/Text_Player_Name") .gameObject.GetComponent<TMP_Text>();
                userNameText.text       = mData.mUserName;
                // Rich text is turned off so that tags typed into a user name or comment show as
                // literal characters instead of styling.
                userNameText.richText   = false;

                gameObject.transform.Find("Object/Text_Lv/Num_Lv")      .gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mData.mHeroRank);

                TMP_Text commentText = gameObject.transform.Find("Object/Text_Comment")  .gameObject.GetComponent<TMP_Text>();
                commentText.text        = mData.mComment;
                commentText.richText    = false;
            }

            // エピソードクリア済みのエフェクト
            gameObject.transform.Find("Object/Player_Name/Text_Player_Name/Icon_Episode")?.gameObject.SetActive( mData.mIsEpisodeCleared );

            // For Friend, Request, Find and Support, exactly one of the four Support_Content
            // children ends up active. Admin only turns on Friend_Point and hides its friend icon,
            // and leaves the other children as they are.
            switch(mUIType)
            {
                case UIType.Friend:
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Clear")   .gameObject.SetActive(true);
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request") .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point")       .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Blank_Btn")          .gameObject.SetActive(false);
                    break;
                case UIType.Request:
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Clear")   .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request") .gameObject.SetActive(true);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point")       .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Blank_Btn")          .gameObject.SetActive(false);
                    break;
                case UIType.Find:
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Clear")   .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request") .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point")       .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Blank_Btn")          .gameObject.SetActive(true);
                    break;
                case UIType.Support:
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Clear")   .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Btn_Friend_Request") .gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point")       .gameObject.SetActive(true);
                    gameObject.transform.Find("Object/Support_Content/Blank_Btn")          .gameObject.SetActive(false);
                    // mParam drives the friend icon state: 0 for a friend and 1 for a non-friend.
                    UISwitchMono isFriend = gameObject.transform.Find("Object/Support_Content/Friend_Point/Icon_Friend").gameObject.AddComponent<UISwitchMono>();
                    if(mData.mIsFriend)
                    {
                        isFriend.mParam = 0.0f;
                    }
                    else
                    {
                        isFriend.mParam = 1.0f;
                    }
                    gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp")     .gameObject.SetActive(true);
                    break;
                case UIType.Admin:
                    gameObject.transform.Find("Object/Support_Content/Friend_Point")        .gameObject.SetActive(true);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point/Icon_Friend").gameObject.SetActive(false);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp")    .gameObject.SetActive(true);
                    break;
            }

            // The real icons stay hidden until SetupResources loads them. The blanks shown in the
            // meantime pass through _DisableButton so they take no input.
            gameObject.transform.Find("Object/Chara/Icon_Chara_280x280")            .gameObject.SetActive(false);
            GameObject chara = gameObject.transform.Find("Object/Chara/Icon_Blank_280x280").gameObject;
                chara.SetActive(true);
                _DisableButton(chara);

            gameObject.transform.Find("Object/Fragment/Icon_Fragment_184x184")        .gameObject.SetActive(false);
            GameObject fragment = gameObject.transform.Find("Object/Fragment/Icon_Blank_184x184").gameObject;
                fragment.SetActive(true);
                _DisableButton(fragment);

            gameObject.transform.Find("Object/Support_Content/Possesion_Skill")     .gameObject.SetActive(false);

            if(mUIType != UIType.Admin)
            {
                gameObject.transform.Find("Object/Support_Content/Blank_Skill")     .gameObject.SetActive(true);
            }

            gameObject.transform.Find("Object/Support_Content/Sp_Skill/Base/Text_Sp_Skill_Name")      .gameObject.GetComponent<TMP_Text>().text
                = mData.GetSpSkillName();
            // A level of 0 leaves the level text empty. Otherwise the colour is grey when
            // IdForceSkillLevel1 holds, yellow when the skill is enhanced, and white otherwise.
            // For example, an enhanced level 3 gives <color=#FDE249>Lv.3</color>. The forced check
            // comes first, so it wins over enhanced.
            if(mData.mSpecialSkillLevel != 0)
            {
                string color = "#FFFFFF";
                if( mData.IdForceSkillLevel1() )
                {
                    color   = "#BFBFBF";
                }
                else if( mData.IsSpecialSkillEnhanced() )
                {
                    color   = "#FDE249";
                }

                string colorSpecialSkillLevel = string.Format("<color={0}>Lv.{1}</color>", color, mData.mSpecialSkillLevel);

                gameObject.transform.Find("Object/Support_Content/Sp_Skill/Base/Text_Sp_Skill_Name/Text_Sp_Skill_Lv")  .gameObject.GetComponent<TMP_Text>().text
                    = colorSpecialSkillLevel;
            }
            else
            {
                gameObject.transform.Find("Object/Support_Content/Sp_Skill/Base/Text_Sp_Skill_Name/Text_Sp_Skill_Lv")  .gameObject.GetComponent<TMP_Text>().text
                    = "";
            }

            // Non-secret Admin rows show the real skill name and hide the secret text; other row
            // types leave these objects as they are here.
            if(mUIType == UIType.Admin && !mIsSecretAdmin)
            {
                gameObject.transform.Find("Object/Support_Content/Sp_Skill/Base/Text_Sp_Skill_Name")        .gameObject.SetActive(true);
                gameObject.transform.Find("Object/Support_Content/Sp_Skill/Base/Text_Special_Skill_Secret").gameObject.SetActive(false);
            }

            string attackCategoryString = "";
            AttackCategoryToString.TryGetValue(mData.GetAttackCategory(), out attackCategoryString);
            // Secret Admin rows always show ？, whatever the lookup returned.
            if( mIsSecretAdmin )
            {
                attackCategoryString    = "？";
            }

            gameObject.transform.Find("Object/Class/Text_Class")        .gameObject.GetComponent<TMP_Text>().text
                = attackCategoryString;
        }
        
        /// <summary>
        /// Turns off raycast hits on every Graphic and disables every Button under the object, so a
        /// placeholder neither reacts to presses nor reports them. GetComponentsInChildren without
        /// includeInactive skips children that are inactive at the time of the call.
        /// </summary>
        void _DisableButton(GameObject b )
        {
            foreach( Graphic component in b.GetComponentsInChildren<Graphic>() )
            {
                component.raycastTarget   = false;
            }
            foreach( Button component in b.GetComponentsInChildren<Button>() )
            {
                component.enabled   = false;
            }
        }

        /// <summary>
        /// Hides the character icon, skill icons and attack category on Admin rows. Only Initialize
        /// sets it, and only for Admin; _SetupPreResources and SetupResources read it.
        /// </summary>
        public bool mIsSecretAdmin = false;

        /// <summary>
        /// Loads the asset-bundle content after _SetupPreResources: the character icon, skill icons
        /// and fragment icon, then the friend-point amount for Support and Admin rows. It sets
        /// mSetupAlready at the end, so it can be deferred and called once the row is needed.
        /// Secret Admin rows keep the blank character icon and skip the skill icons.
        /// </summary>
        public void SetupResources()
        {
            if (mData == null)
            {
                return;
            }

            if( mData.mCharacterParam != null && !mIsSecretAdmin ) 
            {
                // The bundle is opened before ChangeCharaIcon so the icon can draw its image.
                mAssetBundleManager.OpenCharacterImageAssetBundle(mData.mCharacterParam, CGameDefine.ECharaAssetBundle.Illust);
                CIconUtility.ChangeCharaIcon(gameObject.transform.Find("Object/Chara/Icon_Chara_280x280"), mData.mCharacterParam, false, false);

                gameObject.transform.Find("Object/Chara/Icon_Chara_280x280")    .gameObject.SetActive(true);
                gameObject.transform.Find("Object/Chara/Icon_Blank_280x280")    .gameObject.SetActive(false);
            }

            gameObject.transform.Find("Object/Chara/Icon_Chara_280x280/Object/Icon_Type/Buff_Debuff").gameObject.SetActive(false);

            // Possesion_Skill replaces the Blank_Skill placeholder; on Admin rows Blank_Skill was
            // never shown.
            if(mUIType != UIType.Admin)
            {
                gameObject.transform.Find("Object/Support_Content/Blank_Skill") .gameObject.SetActive(false);
            }
            Transform skill =gameObject.transform.Find("Object/Support_Content/Possesion_Skill");
                skill.gameObject.SetActive(true);

            if( !mIsSecretAdmin )
            {
                // Skill icons fill the children of Possesion_Skill from index 0 in order. The
                // rotation skill comes first when its level is at least 1 and its data is found,
                // then up to three active support skills, and the remaining slots out of four are
                // hidden. For example, rotation level 2 plus support skills 0 and 2 fill children
                // 0, 1 and 2 and hide child 3.
                int skillIndex = 0;
                if (mData.mRotationSkillLevel >= 1)
                {
                    var skillLevelGroupData = DSkillRotationLevelGroup.GetData(mData.mRotationSkillID);
                    if (skillLevelGroupData != null)
                    {
                        // m_Lv is indexed from 0, so level 1 reads entry 0 and level N reads entry
                        // N-1.
                        var skillSetting = DSkillSetting.GetData(skillLevelGroupData.m_Lv[mData.mRotationSkillLevel - 1].m_sID);
                        if (skillSetting != null)
                        {
                            // Same colour rule as the special skill level: grey for forced level 1
                            // first, then yellow when enhanced, otherwise white.
                            CIconUtility.LevelColor levelColor = CIconUtility.LevelColor.White;
                            if(mData.IdForceSkillLevel1() )
                            {
                                levelColor = CIconUtility.LevelColor.Glay;
                            }
                            else if(mData.IsRotationSkillEnhanced() )
                            {
                                levelColor = CIconUtility.LevelColor.Yellow;
                            }
                            CIconUtility.ChangeSkillIcon(
                                skill.GetChild(skillIndex),
                                skillSetting,
                                true,
                                144,
                                true,
                                mData.mRotationSkillLevel,
                                levelColor);
                            skill.GetChild(skillIndex).gameObject.SetActive(true);
                            ++skillIndex;
                        }
                    }
                }
                for (int i = 0; i < 3; ++i)
                {
                    var nowLevel = mData.GetActionSuportSkillLevel(i);
                    // Slot i is shown only when its level is at least 1 and the character has an
                    // i-th active skill. A skipped slot does not advance skillIndex, so the shown
                    // icons stay packed from the front.
                    if (nowLevel >= 1 && i < mData.mCharacterParam.m_lstASkill.Count)
                    {
                        var skillLevelGroupData = DSkillActiveLevelGroup.GetData(mData.mCharacterParam.m_lstASkill[i].m_strSkillID);
                        if (skillLevelGroupData != null)
                        {
                            var skillSetting = DSkillSetting.GetData(skillLevelGroupData.m_Lv[nowLevel - 1].m_sID);
                            if (skillSetting != null)
                            {
                                CIconUtility.LevelColor levelColor = CIconUtility.LevelColor.White;
                                if(mData.IdForceSkillLevel1() )
                                {
                                    levelColor = CIconUtility.LevelColor.Glay;
                                }
                                else if(mData.IsActiveSupportSkillEnhanced(i) )
                                {
                                    levelColor = CIconUtility.LevelColor.Yellow;
                                }
                                CIconUtility.ChangeSkillIcon(
                                    skill.GetChild(skillIndex),
                                    skillSetting,
                                    true,
                                    144,
                                    true,
                                    mData.GetActionSuportSkillLevel(i),
                                    levelColor);

                                skill.GetChild(skillIndex).gameObject.SetActive(true);
                                ++skillIndex;
                            }
                        }
                    }
                }
                // Hides the unused slots; if all four were filled, skillIndex is already 4 and
                // nothing is hidden.
                for (; skillIndex < 4; ++skillIndex)
                {
                    skill.GetChild(skillIndex).gameObject.SetActive(false);
                }
            }

            // Without fragment data the blank stays in place, and Admin rows switch the blank from
            // the secret mark to the not-set mark.
            if (mData.mFragmentData != null)
            {
                mAssetBundleManager.OpenFragmentImageAssetBundle(mData.mFragmentData);
                CIconUtility.ChangeFragmentIcon(gameObject.transform.Find("Object/Fragment/Icon_Fragment_184x184"), mData.mFragmentParam, false, true);

                gameObject.transform.Find("Object/Fragment/Icon_Fragment_184x184")  .gameObject.SetActive(true);
                gameObject.transform.Find("Object/Fragment/Icon_Blank_184x184")     .gameObject.SetActive(false);
            }
            else if (mUIType == UIType.Admin)
            {
                gameObject.transform.Find("Object/Fragment/Icon_Blank_184x184/Object/Base/Icon_Secret")    .gameObject.SetActive(false);
                gameObject.transform.Find("Object/Fragment/Icon_Blank_184x184/Object/Base/Icon_No_Setting").gameObject.SetActive(true);
            }

            switch(mUIType)
            {
                case UIType.Support:
                    // Friend and non-friend rows show different counters. The amount comes from
                    // fp_gain_use_friend or fp_gain_use_general and is formatted with comma
                    // separators; the other counter is hidden.
                    if (mData.mIsFriend)
                    {
                        GameObject tf                                          = gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Sp")   .gameObject;
                        tf.SetActive(true);
                        tf.GetComponent<TMP_Text>().text                       = CString.ChangeCommaNumberL(DConstDef.GetInteger("fp_gain_use_friend", 0));
                        gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Normal")  .gameObject.SetActive(false);
                    }
                    else
                    {
                        GameObject tf                                          = gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Normal")   .gameObject;
                        tf.SetActive(true);
                        tf.GetComponent<TMP_Text>().text                       = CString.ChangeCommaNumberL(DConstDef.GetInteger("fp_gain_use_general", 0));
                        gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Sp")  .gameObject.SetActive(false);
                    }
                    break;
                case UIType.Admin:
                    // Admin rows always show the guest amount from fp_gain_guest in the normal
                    // counter; the value is read as a long and cast to int before formatting.
                    long wSupNum                                   = DConstDef.GetInteger("fp_gain_guest", 0);
                    GameObject text                                = gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Normal")   .gameObject;
                    text.SetActive(true);
                    text.GetComponent<TMP_Text>().text            = CString.ChangeCommaNumber((int)wSupNum);
                    gameObject.transform.Find("Object/Support_Content/Friend_Point/Get_Fp/Text_Num_Fp_Sp")  .gameObject.SetActive(false);
                    break;
            }

            mSetupAlready = true;
        }


        public void ShowSortInformation(CSortDialog.Method method)
        {
            // CSortDialog builds the text for the chosen method from the row's character and
            // fragment params; the label is shown even when the string is empty.
            string sortStr = CSortDialog.GetUIString(method, mData.mCharacterParam, mData.mFragmentParam);
          
            mSortMethodText.text = sortStr;
            mSortMethodText.gameObject.SetActive(true);
        }

        public void HideSortInformation()
        {
            // Only hides the label; the text is kept, and a later ShowSortInformation overwrites
            // it.
            if(mSortMethodText.gameObject.activeSelf)
            {
                mSortMethodText.gameObject.SetActive(false);
            }
        }

        public void _OnBase(CButton button)
        {
            if (mOnPressBase != null)
            {
                // Reports mData.mUserIndex, or mIndex when the user index is -1. For example, user
                // index 7 gives 7, while -1 on row 3 gives 3.
                mOnPressBase((mData.mUserIndex == -1) ? mIndex : mData.mUserIndex);
            }

            // The sound plays whether or not a callback is set.
            CSound.PlaySE(10000, false);
        }

        public void _OnSupport(CButton button)
        {
            if (mOnPressSupport != null)
            {
                // Passes the row index and plays the same sound as _OnBase.
                mOnPressSupport(mIndex);
            }
            CSound.PlaySE(10000, false);
        }
        
        public void _OnCharacter(CButton button)
        {
            // Unlike _OnBase, the icon handlers play no sound.
            if (mOnLongpressedCharacter != null)
            {
                mOnLongpressedCharacter(mIndex);
            }
        }
        
        public void _OnFragment(CButton button)
        {
            if (mOnLongpressedFragment != null)
            {
                mOnLongpressedFragment(mIndex);
            }
        }

        public void _OnSkill(CButton button)
        {
        }

        public void _OnDismiss(CButton button)
        {
            // Dismiss, accept and denial pass only the row index and play no sound.
            if(mOnPressDismiss != null)
            {
                mOnPressDismiss(mIndex);
            }
        }
        public void _OnAccept(CButton button)
        {
            if (mOnPressAccept != null)
            {
                mOnPressAccept(mIndex);
            }
        }
        public void _OnDenial(CButton button)
        {
            if(mOnPressDenial != null)
            {
                mOnPressDenial(mIndex);
            }
        }

        /// <summary>
        /// Compares against CNetworkRequest.serverTime and picks the largest unit. Seven or more
        /// whole days gives fixed text, 1 to 6 days gives the day count, otherwise the hour count
        /// when it is at least 1, and otherwise the minute count. For example, 2 days 5 hours gives
        /// 2 days, 3 hours 40 minutes gives 3 hours, and 59 minutes gives 59. A login later than
        /// server time makes every component negative and ends in the minute branch.
        /// </summary>
        public static string LastLoginToString(System.DateTime lastLogin)
        {
            System.TimeSpan elapedTime = CNetworkRequest.serverTime.Subtract(lastLogin);
            // Days counts whole days only, so 6 days 23 hours still takes the day-count branch
            // with 6.
            if (elapedTime.Days >= 7)
            {
                return "7日以上前";
            }
            else if (elapedTime.Days >= 1)
            {
                return string.Format("{0}日前", elapedTime.Days);
            }
            else if (elapedTime.Hours >= 1)
            {
                return string.Format("{0}時間前", elapedTime.Hours);
            }
            else 
            {
                return string.Format("{0}分前", elapedTime.Minutes);
            }
        }
    }
}
