/*
 * Runs the shared parts of an event screen: the header, the 2D or 3D background, the character
 * bust-up, inner tabs, character emotion and voice, and four scroll-list contents (achievements,
 * box gacha, exchange shop and missions). Init must run first and CommonInit after it. CommonInit
 * creates the button controller that every later setup registers buttons with, and it picks the
 * image entry that SetupCharacter reads. Each Content*Init method sizes and hides a list's nodes
 * and resets mCurrentProgress. The matching Content*Update is then called repeatedly: it fills one
 * row per call, except for achievements, where it builds only the rows in view. Purchases and
 * mission receipts run as coroutines that wait on CNetworkRequest and set mUpdate once they
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using TMPro;
using Galvarex.MD;
using Galvarex.Title;
using Galvarex.Home;
using Galvarex.Network;
using SelbeDex;
using static Galvarex.Game.CGameDefine;

namespace Galvarex.Game
{
    /// <summary>
    /// Base component for event menus. Virtual hooks (Init, DispContent, OnTab, OnItemBase,
    /// OnItemDetail, SetupHeader, SetupCharacter) let subclasses change behaviour. Several box
    /// gacha, shop and mission handlers cast this to CEventBoxGacha and call into it.
    /// </summary>
    public class CEventMenu : MonoBehaviour
    {
        /// <summary>
        /// Achievement filter. Its integer values are stored as the param of the two view buttons
        /// and cast back in _OnChangeViewMode.
        /// </summary>
        enum ViewMode
        {
            Progress,
            Finish
        }

        public CEventMain mEventMain;
        public CButtonCtr mButtonControl;
        public CButton[] mTabGroup;
        public Transform mHeader;
        /// <summary>
        /// Set true only at the end of a successful exchange purchase or mission receipt. Nothing
        /// in this class reads it, so whoever owns the menu has to check and clear it.
        /// </summary>
        public bool mUpdate = false;
        /// <summary>
        /// Gate for _OnBack. _EventShopExec clears it for the whole purchase flow and sets it back
        /// on each of its three exits: cancel, request error and success.
        /// </summary>
        public bool mEnableBack;
        /// <summary>
        /// Image entry chosen by GetEventCondition, or null when no entry has a top image or chara
        /// ID. Its chara ID is the fallback character for the emotion and voice methods.
        /// </summary>
        public DEventMotherData.CImage mCurrentEventCondition;
        public string mGuideID;
        public Image mCharacterImage;
        /// <summary>
        /// Index of the tab that is switched on. _OnTab updates it only after OnTab returns, so an
        /// override still reads the previous tab here.
        /// </summary>
        public int mCurrentTabIndex;
        /// <summary>
        /// Random source used to pick one line from a box-voice group.
        /// </summary>
        public System.Random mRandom = new System.Random();
        /// <summary>
        /// Last emotion applied. It starts at the same default key that ResetCharacterEmotion and
        /// VoiceCheck restore, so a reset right after setup reloads nothing.
        /// </summary>
        public string mCurrentEmotion = "F普通";
        public string mCurrentChracter = "";
        /// <summary>
        /// Handle of the voice started by SetBoxGachaCharacterEmotion. -1 means no voice, which
        /// matches PlayCharacterVoice's failure result, and every check here tests &gt;= 0.
        /// </summary>
        public long mVoiceHandle = -1;
        /// <summary>
        /// True when the 2D Bg_Event image is the background; false when it is hidden or replaced
        /// by the 3D prefab. The Switch methods use it to decide which background to toggle.
        /// </summary>
        public bool mIs2DBG = true;

        /// <summary>
        /// Makes sure the two achievement view buttons are added to the controller only on the
        /// first ContentInitAchievement call.
        /// </summary>
        bool mInitAchievementButtons = false;
        CButton[] mViewChangeGroup;
        ViewMode mViewMode = ViewMode.Progress;
        /// <summary>
        /// Row cursor shared by the box gacha, exchange and mission lists. Each Content*Init resets
        /// it to 0, and each matching update fills the row it points at, then advances it.
        /// </summary>
        int mCurrentProgress;
        List<CAchievement> mFilteredList;
        DItemSettingData mEventItem;
        Action mOnViewModeChange;
        /// <summary>
        /// Row height, spacing and paddings, read from the template and its VerticalLayoutGroup in
        /// ContentInitAchievement. ContentUpdateAchievement uses them to turn a scroll offset into
        /// row indices.
        /// </summary>
        float mUnitHeight;
        float mUnitSpace;
        float mTopPadding;
        float mBottomPaddind;
        float mViewSize;
        /// <summary>
        /// First and last achievement rows in view, recomputed on each update after the first.
        /// </summary>
        int mVisibleTopIndex;
        int mVisibleBottomIndex;
        /// <summary>
        /// Range last acted on. It is set to -1 on init so the first real update rebuilds the rows.
        /// </summary>
        int mPrevVisibleTopIndex;
        int mPrevVisibleBottomIndex;
        /// <summary>
        /// Makes the first ContentUpdateAchievement call after init return without touching any
        /// rows.
        /// </summary>
        bool mFirstFrame;
        protected CBoxGachaContent mGachaContent;
        bool mInitGachaButtons;
        CButton mLotterySingle, mLotteryMulti, mLotteryReset, mDetailButton, mSettingButton;
        /// <summary>
        /// Sibling index of the Normal_Achievement headline in the box gacha list. Rows for common
        /// items follow it directly.
        /// </summary>
        int mNormalAchievementIndex;
        protected bool mDisableStartVoice;//起動直後で開始の声を再生しないとき
        CEventExchangeItemList mExchangeList;
        /// <summary>
        /// Count picked in the purchase dialog. It starts at 1 for each purchase and is sent with
        /// the exchange request.
        /// </summary>
        long mChooseCount;
        CMission.MissionContent mMissionContent;
        CButton[] mMissionTabGroup;
        MissionViewMode mMissionViewMode = MissionViewMode.All;
        bool mInitTabButtons;
        Transform mMissionScrollContentNode;
        /// <summary>
        /// Missions that pass the current tab filter. Mission button params index into this list,
        /// not into mMissionSettings.
        /// </summary>
        List<CMission.Reward> mFilteredMissionSettings;

        /// <summary>
        /// Values 0 to 2 match the indices of mMissionTabGroup, so SetSwitch(i == (int)mode) lights
        /// the right tab.
        /// </summary>
        enum MissionViewMode
        {
            All,
            InProgress,
            Finished
        }

        /// <summary>
        /// イベントメニュー初期化
        /// </summary>
        /// <param name="main">イベント画面のメイン</param>
        /// <param name="header">シーンヘッダー</param>
        public virtual void Init(CEventMain main, Transform header)
        {
            // Keeps the owner and header for later setup. Back navigation starts out enabled.
            mEventMain = main;
            mHeader = header;
            mEnableBack = true;
        }

        /// <summary>
        /// 表示切り替え
        /// </summary>
        /// <param name="sw">ON/OFFの指定</param>
        public virtual void DispContent(bool sw)
        {
        }

        /// <summary>
        /// 各コンテンツ共通の初期化
        /// </summary>
        /// <returns></returns>
        protected IEnumerator CommonInit()
        {
            // ボタンコントローラ作成
            mButtonControl = new CButtonCtr();
            // The controller is rooted at the nearest parent Canvas. It has to exist before
            // SetupHeader, which registers the back, guide and info buttons with it.
            mButtonControl.Initialize(base.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

            // イベント表示条件特定
            mCurrentEventCondition = GetEventCondition();

            // Only the first guide ID is used. An empty array leaves mGuideID empty, which hides
            // the guide button in SetupHeader and skips the first-boot window.
            mGuideID = "";
            if (mEventMain.mEventMotherData.m_sGuideID.Length > 0)
            {
                mGuideID = mEventMain.mEventMotherData.m_sGuideID[0];
            }
            // SetupHeader reads mGuideID and SetupCharacter reads mCurrentEventCondition, so both
            // calls have to come after the assignments above.
            SetupHeader();
            SetupCharacter();

            if (!string.IsNullOrEmpty(mGuideID))
            {
                // The guide opens on its own only when CGuideWindow reports a first boot for this
                // ID; otherwise the user opens it with the guide button.
                if (CGuideWindow.IsFirstBoot(mGuideID))
                {
                    CGuideWindow.Create(mGuideID);
                }
            }
            // The coroutine yields no frames, so all of the setup finishes in its first step.
            yield break;
        }

        /// <summary>
        /// 内部タブを作成
        /// </summary>
        /// <param name="root">タブが格納されている親オブジェクト</param>
        /// <param name="count"></param>
        /// <param name="initial">初期表示状態のタブ</param>
        protected void CreateTabGroup(Transform root, int count, int initial)
        {
            // The array is sized to count, but the loop stops at whichever is smaller, count or
            // root's child count. For example, count 3 with five children makes tabs 0 to 2.
            mTabGroup = new CButton[count];
            for (int i = 0; i < root.childCount; ++i)
            {
                if (i >= count)
                {
                    break;
                }
                // Each tab is registered under this component's inherited object name. Its index
                // is stored as the button param, which _OnTab reads back.
                mTabGroup[i] = mButtonControl.AddButton(name, root.GetChild(i).gameObject, _OnTab);
                mTabGroup[i].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                mTabGroup[i].SetParamInt(i);
                // Only the tab at initial starts switched on; mCurrentTabIndex is set to match
                // after the loop.
                mTabGroup[i].SetSwitch(i == initial);
            }
            mCurrentTabIndex = initial;
        }
        protected void SetTabBadge(int index, int count)
        {
            // Does nothing if the index is beyond the tab array or the tab has no Badge_Num child.
            if (mTabGroup != null && mTabGroup.Length > index)
            {
                var badge = mTabGroup[index]?.m_GameObj?.transform.Find("Badge_Num");
                if (badge)
                {
                    badge.gameObject.SetActive(count > 0);
                    // A count of 0 or less hides the badge. The text is capped: 5 shows "5", 99
                    // shows "99", and 150 shows "99+".
                    badge.GetChild(0).gameObject.GetComponent<TMP_Text>().text = (count <= 99) ? $"{count}" : "99+";
                }
            }
        }

        /// <summary>
        /// タブを切り替えた時のコールバック
        /// </summary>
        /// <param name="btn">選択状態になったボタン</param>
        void _OnTab(CButton btn)
        {
            // While a request is in flight, the tap is undone. Every tab is switched back so only
            // mCurrentTabIndex stays on, and neither the sound nor OnTab runs.
            if (CNetworkRequest.isStatusConnecting)
            {
                for (var i = 0; i < mTabGroup.Length; ++i)
                {
                    mTabGroup[i].SetSwitch(i == mCurrentTabIndex);
                }
                return;
            }

            CSound.PlaySE(10002);
            // The tab's index is the param set in CreateTabGroup.
            var index = btn.GetParamInt();
            for (var i = 0; i < mTabGroup.Length; ++i)
            {
                mTabGroup[i].SetSwitch(i == index);
            }
            // OnTab runs before mCurrentTabIndex changes, so inside it the field still holds the
            // tab being left.
            OnTab(index);
            mCurrentTabIndex = index;
        }

        /// <summary>
        /// アイテムコンポーネント.BaseInfoボタンが押された
        /// </summary>
        /// <param name="btn"></param>
        public void OnBase(CButton btn)
        {
            // Passes the index stored on the tapped button to the overridable handler.
            OnItemBase(btn.GetParamInt());
        }

        /// <summary>
        /// アイテムコンポーネント.Detailボタンが押された
        /// </summary>
        /// <param name="btn"></param>
        public void OnDetail(CButton btn)
        {
            // Passes the index stored on the tapped button to the overridable detail handler.
            OnItemDetail(btn.GetParamInt());
        }

        /// <summary>
        /// 内部タブ切り替え
        /// </summary>
        /// <param name="index">タブのインデックス</param>
        public virtual void OnTab(int index)
        {
        }

        /// <summary>
        /// アイテムコンポーネント.BaseInfoボタンのデリゲート
        /// </summary>
        /// <param name="index">インデックス</param>
        public virtual void OnItemBase(int index)
        {
        }

        /// <summary>
        /// アイテムコンポーネント.Detailボタンのデリゲート
        /// </summary>
        /// <param name="index">インデックス</param>
        public virtual void OnItemDetail(int index)
        {
        }

		/// <summary>
		/// 戻るボタンが押された
		/// </summary>
		/// <param name="btn"></param>
		public void _OnBack(CButton btn)
        {
            // Back is ignored while a request is in flight and while mEnableBack is false. The
            // parameter is never read, so the Android back key can pass null.
            if (CNetworkRequest.isStatusConnecting)
            {
                return;
            }

            if (!mEnableBack)
            {
                return;
            }

            CSound.PlaySE(10001);

            //サブモード
            if (mEventMain.mSubMode)
            {
                // In sub mode the top sub mode is removed and the screen stays. Otherwise the home
                // top scene settings are applied.
                CHomeMode.DelSubMode(0);
                return;
            }

            //通常モード
            CHomeTop.SceneSetting();
		}

        /// <summary>
        /// 説明書ボタンが押された
        /// </summary>
        /// <param name="btn"></param>
        public void _OnGuide(CButton btn)
        {
            // Opens the guide for mGuideID whether or not it is a first boot. The button is only
            // wired when IsNeedGuide found an ID.
            CGuideWindow.Create(mGuideID);
            CSound.PlaySE(10000);
        }

        /// <summary>
        /// インフォメーションボタンが押された
        /// </summary>
        /// <param name="btn"></param>
		public void _OnInfo(CButton btn)
        {
            // The period picks the information ID: a negative period uses entry 0, zero uses entry
            // 1, and a positive period uses none. For example, period 0 with a one-element array
            // also opens nothing.
            int period = mEventMain.GetPeriod();
            string infoid = null;
            if (period < 0)
            {
                if (mEventMain.mEventMotherData.m_sInformationID.Length >= 1)
                {
                    infoid = mEventMain.mEventMotherData.m_sInformationID[0];
                }
            }
            else if(period == 0)
            {
                if (mEventMain.mEventMotherData.m_sInformationID.Length >= 2)
                {
                    infoid = mEventMain.mEventMotherData.m_sInformationID[1];
                }
            }

            // A null or empty ID leaves the tap without effect.
            if(!string.IsNullOrEmpty(infoid))
            {
				StartCoroutine(CWebViewPopup.OpenInformationWebview(infoid));
			}
        }

        /// <summary>
        /// 説明書ボタンを表示すべきか判定
        /// </summary>
        /// <returns>ボタンを表示するならtrue</returns>
		public bool IsNeedGuide()
        {
            return !string.IsNullOrEmpty(mGuideID);
        }

        /// <summary>
        /// インフォメーションボタンを表示すべきか判定
        /// </summary>
        /// <returns>ボタンを表示するならtrue</returns>
        public bool IsNeedInfo()
        {
            // Makes the same choice as _OnInfo and also requires the chosen ID to be non-empty, so
            // the info button is wired only when tapping it can open a page.
            int period = mEventMain.GetPeriod();
            if (period < 0)
            {
                if (mEventMain.mEventMotherData.m_sInformationID.Length >= 1 && !string.IsNullOrEmpty(mEventMain.mEventMotherData.m_sInformationID[0]))
                {
                    return true;
                }
            }
            else if (period == 0)
            {
                if (mEventMain.mEventMotherData.m_sInformationID.Length >= 2 && !string.IsNullOrEmpty(mEventMain.mEventMotherData.m_sInformationID[1]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// イベントヘッダー(タイトル/バナー等) セットアップ
        /// イベント共通なのでここでセットアップ
        /// </summary>
        public virtual void SetupHeader()
        {
            // The header's menu button is hidden on event screens. The horizontal back button and
            // the Android back key both lead to _OnBack.
            mHeader.Find("Btn_Menu").gameObject.SetActive(false);
            var backbtn = mButtonControl.AddButton("back", mHeader.Find("Btn_Back_Horizontal").gameObject, _OnBack);
            backbtn?.SetAndroidBackKey(() => { _OnBack(null); });

            var titleRoot = mHeader.Find("Acceptance_Event");
            var object_Btn = titleRoot.Find("Object_Btn");

            // 説明ボタン&配線
            if (IsNeedGuide())
            {
                // When a guide ID exists the guide button is wired; otherwise it is hidden.
                GameObject btngu = object_Btn.Find("Btn_Guide").gameObject;
                mButtonControl.AddButton("guide", btngu, _OnGuide);
            }
            else
            {
                object_Btn.Find("Btn_Guide").gameObject.SetActive(false);
            }

            // インフォメーションボタン&配線
            if (IsNeedInfo())
            {
                // The info button is wired only when IsNeedInfo finds a usable ID for the current
                // period, and hidden otherwise.
                GameObject btninfo = object_Btn.Find("Btn_Info").gameObject;
                mButtonControl.AddButton("guide", btninfo, _OnInfo);
            }
            else
            {
                object_Btn.Find("Btn_Info").gameObject.SetActive(false);
            }

            // The period text is the start and end formatted as month/day hour:minute, followed by
            // CEventMain.GetRemain for the end date. MinValue and MaxValue go in as
            // CTime.GetDate's second argument.
            var startDate = CTime.GetDate(mEventMain.mEventData.m_EventStartDate, DateTime.MinValue);
            var endDate = CTime.GetDate(mEventMain.mEventData.m_EventEndDate, DateTime.MaxValue);
            string periodText = startDate.ToString("MM/dd HH：mm") + " ~ " + endDate.ToString("MM/dd HH：mm") + " " + CEventMain.GetRemain(endDate);
            titleRoot.Find("Text_Period").GetComponent<TMP_Text>().text = periodText;

            // バナー
            string banerPath = mEventMain.mEventMotherData.m_sID + "_title";
            // The bundle <event ID>_title.arc is opened before <event ID>_title.png is loaded from
            // the banner image folder.
            mEventMain.CheckOpenAssetBundle(banerPath + ".arc");
            Sprite sprite = CResource.LoadSpriteCreate("Assets/Galvarex/GALVAREX-Banner/EventImages/" + banerPath + ".png");

            // If the sprite or its texture is missing, Banner_Logo is hidden instead of showing an
            // empty image.
            if (sprite == null || sprite.texture == null)
            {
                // 失敗時は非表示
                mHeader.Find("Banner_Logo").gameObject.SetActive(false);
            }
            else
            {
                // バナー設定
                var banner = mHeader.Find("Banner_Logo");
                // The banner takes the texture's pixel size; for example, a 600 by 120 texture
                // gives sizeDelta (600, 120).
                banner.GetComponent<Image>().sprite = sprite;

                // サイズを設定
                Texture2D result = sprite.texture;
                (banner as RectTransform).sizeDelta = new Vector2(result.width, result.height);
            }
        }

        /// <summary>
        /// 表示するイベントの表示条件を取得する
        /// </summary>
        /// <returns>イベントの表示条件</returns>
        DEventMotherData.CImage GetEventCondition()
        {
            // 設定順に有効なイベントを探す
            foreach(var image in mEventMain.mEventMotherData.m_Image)
            {
                // 背景が有効なら背景のみ使用
                if(!string.IsNullOrEmpty(image.m_sTopImage))
                {
                    // Entries are checked in order. One with a top image is returned even if it
                    // also has a chara ID, and SetupCharacter then uses both.
                    return image;
                }

                // 立ち絵が有効なら立ち絵のみ使用（背景は上の判定で除外）
                if(!string.IsNullOrEmpty(image.m_sCharaID))
                {
                    // Reached only when the entry's top image is empty, so this entry brings a
                    // character and no background.
                    return image;
                }
            }
            // Null when no entry qualifies. SetupCharacter then hides both the background and the
            // bust-up, and the emotion and voice methods need an explicit chara ID.
            return null;
        }

        /// <summary>
        /// キャラクター立ち絵、背景セットアップ
        /// </summary>
        public virtual void SetupCharacter()
        {
            // Both IDs come from the chosen entry; a null entry gives null for both.
            var bgID = mCurrentEventCondition?.m_sTopImage;
            var charID = mCurrentEventCondition?.m_sCharaID;
            
            // 背景セットアップ
            if (string.IsNullOrEmpty(bgID))
            {
                // 画像指定がなかったら非表示
                base.transform.Find("Bg_Event")?.gameObject.SetActive(false);
                // With no background ID, neither the 2D image nor the 3D prefab is used, so the
                // Switch methods toggle the 3D root, which was never filled here.
                mIs2DBG = false;
            }
            else
            {
                // 背景イメージ
                var epos = mEventMain.CheckOpenAssetBundle(bgID + ".arc");
                var bgAssetPath = "Assets/Galvarex/GALVAREX-Background/AssetData/" + bgID + ".png";
                var bgObj = this.transform.Find("Bg_Event");
                // If the opened bundle holds a PNG for this ID, the 2D image is used. Otherwise
                // the 2D node is hidden and a prefab with the same ID is loaded as a 3D
                // background.
                if (mEventMain.Contains(epos, bgAssetPath))
                {
                    if (bgObj != null)
                    {
                        bgObj.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(bgAssetPath);
                    }
                    mIs2DBG = true;
                }
                else
                {
                    bgObj?.gameObject.SetActive(false);
                    _SetupEventBg3D("Assets/Galvarex/GALVAREX-Background/AssetData/" + bgID + ".prefab", bgID);
                    mIs2DBG = false;
                }
            }

            // 立ち絵イメージセットアップ
            mCharacterImage = base.transform.Find("Character_bustup/Character_image").GetComponent<Image>();
            // With no chara ID, the bust-up image is hidden and mCurrentChracter keeps its earlier
            // value, empty by default.
            if (string.IsNullOrEmpty(charID))
            {
                mCharacterImage.gameObject.SetActive(false);
                return;
            }
            // Recorded together with the default mCurrentEmotion, so a later SetCharacterEmotion
            // with the default emotion and this character returns without reloading.
            mCurrentChracter = charID;
            // The character's image bundle is opened before the bust-up sprite is loaded from it.
            mEventMain.OpenCharacterImageAssetBundle(DCharacter.GetData(charID));

            var illustFile = CGameWork.GetCharaIllustFileName(EIllust.Bustup, charID);
            mCharacterImage.sprite = CResource.LoadSprite(illustFile, UtDefine.EAssetBundleType.UI_Charcter_Icon);
        }

        /// <summary>
        /// 3D用関数の中身
        /// </summary>
        void _SetupEventBg3D(string prefabName, string bgid)
        {
            // Extra bundles listed for this ID in the battle-field data are opened first, skipping
            // empty names. A missing entry or a null list skips this step.
            DQuestBattleFieldData questBg = DQuestBattleField.GetData(bgid);
            if (questBg != null && questBg.m_sFieldAddFile != null)
            {
                //背景アセットのアセットバンドルをロードする
                foreach (var file in questBg.m_sFieldAddFile)
                {
                    if (!string.IsNullOrEmpty(file))
                    {
                        mEventMain.CheckOpenAssetBundle(file + ".arc");
                    }
                }
            }

            // The camera set and the background prefab are both parented under BackGround3D on the
            // event main object. The Switch methods toggle that object when mIs2DBG is false.
            var root = mEventMain.transform.Find("BackGround3D");
            //クエストのアセットバンドル決め打ち
            mEventMain.CheckOpenAssetBundle("camera.arc");
            CResource.LoadPrefab("Camera_set.prefab", "Camera_set", root, UtDefine.EAssetBundleType.Camera);
            CResource.LoadPrefab(prefabName, "eventBg3D", root);
        }

        /// <summary>
        /// キャラクター立ち絵、表情を初期状態へ
        /// </summary>
        public void ResetCharacterEmotion()
        {
            // An empty chara ID falls back to the image entry's character. Any stored voice is
            // then stopped and the handle cleared, so VoiceCheck will not reset the emotion again.
            SetCharacterEmotion("F普通", "");

            //音声もリセットする
            //ロビーでは音声を再生させるのでイベントに限定すること
            if (mVoiceHandle >= 0)
            {
                CGameVoice.Stop(mVoiceHandle);
            }
            mVoiceHandle = -1;
        }
        /// <summary>
        /// キャラクター立ち絵、表情を置き換える
        /// SetCharacterEmotion("F驚き(ハート目)", "chr009") at ガチャの絆上げ演出
        /// SetCharacterEmotion("F驚き(びっくり)", "chr010") at ガチャの絆上げ演出
        /// SetCharacterEmotion("F照れ(ハート)", "") at ガチャの絆上げ・告白演出
        /// SetCharacterEmotion("F普通", "") at リセット
        /// </summary>
        /// <param name="emotion"></param>
        /// <param name="chr_id"></param>
        public void SetCharacterEmotion(string emotion, string chr_id)
        {
            // An empty chr_id falls back to the image entry's character. If neither exists the
            // call does nothing, leaving both the sprite and the stored state unchanged.
            var chr = string.IsNullOrEmpty(chr_id) ? mCurrentEventCondition?.m_sCharaID : chr_id;
            if (string.IsNullOrEmpty(chr))
            {
                //立ち絵が指定されてなければデフォルト値を参照することになる
                return;
            }

            // The same emotion on the same character returns early, so repeated calls, such as
            // each VoiceCheck reset, do not reload the sprite.
            if (mCurrentEmotion == emotion && mCurrentChracter == chr)
            {
                return;
            }
            mCurrentEmotion = emotion;
            mCurrentChracter = chr;

            var emotionSuffix = EmotionToBustup(mCurrentEmotion);

            mEventMain.OpenCharacterImageAssetBundle(DCharacter.GetData(chr));
            var illustFileD0 = CGameWork.GetCharaIllustFileName(EIllust.Bustup, chr);
            // The last six characters of the bust-up file name are replaced by the emotion suffix
            // plus ".png". For a 14-character name, the first 8 are kept. A name shorter than six
            // characters makes Substring throw.
            var illustFile = illustFileD0.Substring(0, illustFileD0.Length - 6) + emotionSuffix + ".png";

            mCharacterImage.sprite = CResource.LoadSprite(illustFile, UtDefine.EAssetBundleType.UI_Charcter_Icon);
        }

        /// <summary>
        /// キャラクター立ち絵、ボイスを鳴らす
        /// PlayCharacterVoice("EV10124_4", "chr009") at ガチャの絆上げ演出
        /// PlayCharacterVoice("EV10124_14", "chr010") at ガチャの絆上げ演出
        /// </summary>
        public long PlayCharacterVoice(string voice_id, string chr_id)
        {
            // Uses the same character fallback as SetCharacterEmotion.
            var chr = string.IsNullOrEmpty(chr_id) ? mCurrentEventCondition?.m_sCharaID : chr_id;
            if (!string.IsNullOrEmpty(chr) && !string.IsNullOrEmpty(voice_id))
            {
                var character = DCharacter.GetData(chr);
                if (character != null)
                {
                    // Only the character's first setting ID is used to find its voice pack.
                    var setData = DCharacterSetting.GetData(character.m_sCharaSetID[0]);
                    var voice_pack = setData.m_sVoPackID;
                    if (!string.IsNullOrEmpty(voice_pack))
                    {
                        // The cue sheet comes from CLoginBonus, looked up by the voice ID. The
                        // returned handle is what callers store in mVoiceHandle.
                        return CGameVoice.PlayFile(voice_pack, voice_id, CLoginBonus.GetVoiceCueSheet(voice_id));
                    }
                }
            }
            // Returns -1 for a missing character, an empty voice ID, an unknown character or an
            // empty pack. Callers treat any negative handle as no voice.
            return -1;
        }

        /// <summary>
        /// ボイスのセクションが終わったらemotionを初期状態へ
        /// </summary>
        public void VoiceCheck()
        {
            // Once the stored voice has stopped playing, the emotion goes back to the default and
            // the handle is cleared, so this fires only once per voice.
            if(mVoiceHandle >= 0 && !CGameVoice.IsPlaying(mVoiceHandle))
            {
                SetCharacterEmotion("F普通", "");
                mVoiceHandle = -1;
			}
		}

        /// <summary>
        /// 実績コンテンツ作成
        /// </summary>
        /// <param name="scroll">スクロールのRoot</param>
        /// <param name="info">画面ヘッダーのRoot</param>
        /// <param name="achievementList">実績リスト</param>
        public void ContentInitAchievement(Transform scroll, Transform info, CAchievementList achievementList, Action onViewModeChange)
        {
            // The callback is kept for _OnChangeViewMode. A null achievement list still builds an
            // empty scroll.
            mOnViewModeChange = onViewModeChange;
            if (achievementList != null)
            {
                // The event item is kept so SetupResource can pass it to each row.
                mEventItem = achievementList.mEventItem;
                mEventMain.OpenItemIconAssetBundle(achievementList.mEventItem);

                //画面ヘッダー
                info.Find("Base/Base_Pt/Num_Pt").GetComponent<TMP_Text>().text
                    = CString.ChangeCommaNumberL(achievementList.mCurrentPoint) + " pt";

                //達成率
                var doneCount = 0;
                // Done achievements are counted over the full list, not the filtered one. For
                // example, 5 done out of 12 shows "5/12".
                foreach (var achievement in achievementList.mAchievements)
                {
                    if (achievement.mDone)
                        doneCount++;
                }
                scroll.Find("Achievement_Count/Base_Count/Num_Count").GetComponent<TMP_Text>().text
                    = $"{doneCount}/{achievementList.mAchievements.Count}";

                //表示モード切り替えボタン
                if (mInitAchievementButtons == false)
                {
                    // Button 0 (Btn_Achievement) carries Finish and button 1 (Btn_In_progress)
                    // carries Progress. Their switches are synced from mViewMode on every init.
                    mViewChangeGroup = new CButton[2];

                    var btn0 = scroll.Find("Achievement_Count/Btn_Achievement").gameObject;
                    mViewChangeGroup[0] = mButtonControl.AddButton("achievement_view", btn0, _OnChangeViewMode);
                    mViewChangeGroup[0].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    mViewChangeGroup[0].SetParamInt((int)ViewMode.Finish);

                    var btn1 = scroll.Find("Achievement_Count/Btn_In_progress").gameObject;
                    mViewChangeGroup[1] = mButtonControl.AddButton("inprogress_view", btn1, _OnChangeViewMode);
                    mViewChangeGroup[1].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                    mViewChangeGroup[1].SetParamInt((int)ViewMode.Progress);

                    mInitAchievementButtons = true;
                }
                mViewChangeGroup[0].SetSwitch(mViewMode == ViewMode.Finish);
                mViewChangeGroup[1].SetSwitch(mViewMode != ViewMode.Finish);

                //フィルター後のリストを作る
                mFilteredList = GetFilteredList(achievementList.mAchievements);
            }
            else
            {
                // Without data the list is empty, so every row holder is hidden. In Progress mode
                // the complete text shows.
                mFilteredList = new List<CAchievement>();
            }

            //ScrollViewのノード
            var node = scroll.Find("Viewport/Content");

            //必要あれば、テンプレートに不要なアニメーションがアタッチされているので消す
            var unnecessaryAnim = node.GetChild(0).GetComponent<Animator>();
            // Child 0 is the template that SetupResource clones for every row. Stripping its
            // Animators and the leftover effect object here keeps them out of each clone.
            if (unnecessaryAnim != null)
            {
                Destroy(unnecessaryAnim);
            }
            unnecessaryAnim = node.GetChild(0).GetChild(0).GetComponent<Animator>();
            if (unnecessaryAnim != null)
            {
                Destroy(unnecessaryAnim);
            }

            // テンプレートに余計な星が残っているので削除
            var templateStar = node.GetChild(0).GetChild(0).Find("Disable_Cover/Emit_square_l");
            if (templateStar != null)
            {
                Destroy(templateStar.gameObject);
            }

            //ノードを適切な個数にする
            mUnitHeight = 0;
            // Layout values are cleared before being read again below. Without a
            // VerticalLayoutGroup, spacing and paddings stay 0.
            mUnitSpace = 0;
            mTopPadding = 0;
            mBottomPaddind = 0;
            mViewSize = 0;
            // Child 0 (the template) and Text_Complete are not row holders. For example, 10
            // achievements with 5 children (template, 3 holders, text) need 7 new holders. A
            // negative result adds none.
            var need = mFilteredList.Count - (node.childCount - 2); //Listのための余分2個が含まれている
            var template = node.GetChild(0) as RectTransform;
            for (var i = 0; i < need; ++i)
            {
                var obj = new GameObject("AchievementNode");
                var rect = obj.AddComponent<RectTransform>();
                // New holders are empty RectTransforms with the template's size and anchors,
                // filled later by SetupResource. They are appended after Text_Complete, which is
                // moved back to the end below.
                rect.transform.SetParent(node);
                (rect.transform as RectTransform).sizeDelta = template.sizeDelta;
                (rect.transform as RectTransform).anchorMin = template.anchorMin;
                (rect.transform as RectTransform).anchorMax = template.anchorMax;
                rect.transform.localScale = Vector3.one;
            }

            // A row's pitch is the template height plus the spacing; ContentUpdateAchievement
            // divides the scroll offset by it.
            mUnitHeight = template.rect.height;
            var verticalLayout = node.GetComponent<VerticalLayoutGroup>();
            if (verticalLayout != null)
            {
                mUnitSpace = verticalLayout.spacing;
                mTopPadding = verticalLayout.padding.top;
                mBottomPaddind = verticalLayout.padding.bottom;
            }

            // テンプレートノードは非表示にする
            node.GetChild(0).gameObject.SetActive(false);

            // The viewport height is the whole scroll rect height, used to find how many rows fit.
            mViewSize = (scroll as RectTransform).rect.height;

            //「完了」
            var textComp = node.Find("Text_Complete");
            // Text_Complete has to be the last child: rows are addressed as children 1 to count,
            // and new holders were added after it.
            textComp.SetSiblingIndex(node.childCount - 1);

            // Shown only when the list is empty in Progress mode. An empty Finish list shows
            // nothing.
            textComp.gameObject.SetActive(mFilteredList.Count == 0 && mViewMode == ViewMode.Progress);

            // 破棄
            var i2 = 1;
            // Holders 1 to count are shown and emptied, so items from an earlier filter are
            // dropped. The visible-range update rebuilds them.
            for (; i2 <= mFilteredList.Count; ++i2)
            {
                var content = node.GetChild(i2);
                content.gameObject.SetActive(true);
                DestroyResource(content);
            }
            // Extra holders left from a longer earlier list are hidden. The loop stops before the
            // last child, Text_Complete.
            for (; i2 < node.childCount - 1; ++i2)
            {
                node.GetChild(i2).gameObject.SetActive(false);
            }

            //状態リセット
            mPrevVisibleBottomIndex = -1;
            // Previous-range values of -1 make the first computed range look new, so the rows in
            // view get built.
            mPrevVisibleTopIndex = -1;
            mFirstFrame = true;
            // Normalized y of 1 puts the scroll at the top.
            scroll.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            //リソース構築のためにコンテンツの進捗を初期化
            mCurrentProgress = 0;
        }

        /// <summary>
        /// ノードのリソース破棄
        /// 並び順はノードの並び順に依存しているためノードの順序変更厳禁
        /// </summary>
        /// <param name="node">ListItemノード</param>
        void DestroyResource(Transform node)
        {
            // A holder's only child is its ListItem. Its buttons are removed from the shared
            // controller before the object is destroyed. An empty holder is left as it is.
            if(node.childCount > 0) 
            { 
                var obj = node.GetChild(0).gameObject;
                var item = obj.GetComponent<EventListItem>();
                item?.RemoveButtons(mButtonControl);
                //イベントリストアイテムを棄てる
                Destroy(obj);
            }
        }

        /// <summary>
        /// 実績 更新処理
        /// </summary>
        /// <param name="scroll">スクロールのRoot</param>
        public void ContentUpdateAchievement(Transform scroll)
        {
            // ScrollRect.normalizedPositionとかAnchoredPositionとか初期化
            if (mFirstFrame)
            {
                // The first call after ContentInitAchievement only clears the flag. Ranges are
                // computed from the next call on, after the scroll reset has been applied.
                mFirstFrame = false;
                return;
            }
            var node = scroll.Find("Viewport/Content");

            //画面上の先頭と末尾の要素インデックスを算出
            var fTop = ((node as RectTransform).anchoredPosition.y - mTopPadding) / (mUnitSpace + mUnitHeight);
            var fBottom = fTop + mViewSize / (mUnitSpace + mUnitHeight);
            mVisibleTopIndex = (int)Mathf.Floor(fTop);
            mVisibleBottomIndex = (int)Mathf.Ceil(fBottom);
            
            // Rows are touched only when the range changes, so scrolling within the same rows does
            // no work.
            if (mPrevVisibleBottomIndex != mVisibleBottomIndex || mPrevVisibleTopIndex != mVisibleTopIndex)
            {
                mPrevVisibleBottomIndex = mVisibleBottomIndex;
                mPrevVisibleTopIndex = mVisibleTopIndex;
                
                //更新
                for (int i = 0; i < mFilteredList.Count; i++)
                {
                    // Child i+1 holds row i because child 0 is the hidden template.
                    var content = node.GetChild(i + 1);
                    if (i >= mVisibleTopIndex && i <= mVisibleBottomIndex)
                    {
                        // Rows already built keep their content, and only empty holders in range
                        // get SetupResource. Every holder out of range is emptied, even one far
                        // away.
                        if (content.childCount == 0)
                        {
                            SetupResource(content, i);
                        }
                    }
                    else
                    {
                        DestroyResource(content);
                    }
                }
            }
        }

        /// <summary>
        /// ノードのリソース作成
        /// 並び順はノードの並び順に依存しているためノードの順序変更厳禁
        /// </summary>
        /// <param name="content"></param>
        /// <param name="index"></param>
        public void SetupResource(Transform content, int index)
        {
            // Clones the template (the holder's parent's child 0) into the holder, then anchors
            // the clone top-left with zero position so it sits at the holder's corner.
            if (content.childCount == 0)
            {
                //テンプレートからクロンしてノードに生成する
                var obj = GameObject.Instantiate(content.parent.GetChild(0).gameObject, content);
                obj.name = "ListItem";
                var template = content as RectTransform;
                (obj.transform as RectTransform).sizeDelta = template.sizeDelta;
                (obj.transform as RectTransform).anchorMin = new Vector2(0, 1);
                (obj.transform as RectTransform).anchorMax = new Vector2(0, 1);
                (obj.transform as RectTransform).anchoredPosition3D = Vector3.zero;
            }
            
            //CAchievementをイベントリストアイテムにセット
            var listItem = content.GetChild(0).GetComponent<EventListItem>();
            // The component is added and given the controller, row index and this menu only when
            // the clone lacks one. The achievement data is set on every call, from mFilteredList
            // at the same index.
            if (listItem == null)
            {
                listItem = content.GetChild(0).gameObject.AddComponent<EventListItem>();
                listItem.Init(mButtonControl, index, this);
            }
            listItem.SetupAchievement(mFilteredList[index], mEventItem);
            listItem.gameObject.SetActive(true);
        }

        /// <summary>
        /// 進捗中/達成済み切り替えボタンが押された
        /// </summary>
        /// <param name="btn"></param> 
        public void _OnChangeViewMode(CButton btn)
        {
            CSound.PlaySE(10002);
            // The new mode comes from the button param, and the switches are set to match.
            // mFilteredList is not rebuilt here; only ContentInitAchievement rebuilds it from
            // mViewMode.
            mViewMode = (ViewMode)btn.GetParamInt();
            switch (mViewMode)
            {
                case ViewMode.Progress:
                    mViewChangeGroup[0].SetSwitch(false);
                    mViewChangeGroup[1].SetSwitch(true);
                    break;
                case ViewMode.Finish:
                    mViewChangeGroup[0].SetSwitch(true);
                    mViewChangeGroup[1].SetSwitch(false);
                    break;
            }

            mOnViewModeChange?.Invoke();
        }

        /// <summary>
        /// 実行のソート
        /// </summary>
        /// <param name="src">ソース</param>
        /// <returns>ソート後</returns>
        List<CAchievement> GetFilteredList(List<CAchievement> src)
        {
            // Finish mode keeps done achievements and Progress mode keeps undone ones, so each
            // result holds only one kind.
            var ret = new List<CAchievement>();
            foreach (var s in src)
            {
                if (mViewMode == ViewMode.Finish)
                {
                    //達成済み
                    if (s.mDone)
                        ret.Add(s);
                }
                else 
                {
                    //進行中
                    if (!s.mDone)
                        ret.Add(s);
                }
            }
            // Done items would sort first, but after filtering they all share mDone, so the order
            // comes from mPoint ascending. For example, 300, 100, 200 become 100, 200, 300.
            ret.Sort((CAchievement a, CAchievement b) =>
            {
                if (a.mDone != b.mDone)
                    return a.mDone ? -1 : 1;
                else
                    return Math.Sign(a.mPoint - b.mPoint);
            });

            return ret;
        }

        /// <summary>
        /// イベントリストアイテムの詳細ボタンが押されたときのデリゲート
        /// </summary>
        /// <param name="index">選んれたアチーブメントのインデックス</param>
        public void OnDetailAchievement(int index)
        {
            // 選択したアチーブメントからアイテムを取得
            var rewards = mFilteredList[index].mItem.GetConstantRewards();
            // The index points into mFilteredList. Only the first constant reward is shown; with
            // none, nothing plays and no window opens.
            if (rewards.Length < 1)
            {
                return;
            }
            CSound.PlaySE(10000);
            
            //アイテム詳細表示
            switch (rewards[0].Item1.m_eRewardType)
            {
                // Character and fragment details open as home sub modes, with callbacks that call
                // SwitchAchievement(false) and SwitchAchievement(true) to toggle the event layers.
                case DItemRewardData.RewardType.Character:
                    {
                        //キャラクター詳細表示
                        CCharacterDetail.SetCharacter(new CCharacters.CParameter(CCharacterLibrary.DummyCharacterParameter(rewards[0].Item1.m_sCharaID, 0)));
                        CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => SwitchAchievement(false), null, () => SwitchAchievement(true));
                    }
                    break;
                // Items and illusion stones open the item detail popup; the bool picks which data
                // table the ID is looked up in.
                case DItemRewardData.RewardType.Item:
                    //アイテム
                    StartCoroutine(_OpenItemDetailWindow(rewards[0].Item1.m_sItemID, true));
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    //幻晶石
                    StartCoroutine(_OpenItemDetailWindow(rewards[0].Item1.m_sIllsStnID, false));
                    break;
                // The fragment detail's priority is set before its data, and the sub mode is added
                // after both.
                case DItemRewardData.RewardType.Fragment:
                    //フラグメント
                    {
                        CFragmentDetail.SetPriority(200);

                        var fragment = CFragmentLibrary.CreateFragmentParam(rewards[0].Item1.m_sFragmentID);
                        CFragmentDetail.SetFragment(fragment.m_Data);
                        CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => SwitchAchievement(false), null, () => SwitchAchievement(true));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// イベントリストアイテム.Baseボタンのデリゲート
        /// </summary>
        /// <param name="index">インデックス</param>
        public void OnBaseAchievement(int index)
        {
        }

        private void SwitchAchievement(bool sw)
        {
            // Toggles the background that is in use (2D image or 3D root), plus the bust-up, list,
            // points window and header. The other Switch methods differ only in the window they
            // toggle.
            if(mIs2DBG)
            {
                base.transform.Find("Bg_Event")?.gameObject.SetActive(sw);
            }
			else
			{
                mEventMain?.transform.Find("BackGround3D")?.gameObject.SetActive(sw);
			}
            base.transform.Find("Character_bustup")?.gameObject.SetActive(sw);
            base.transform.Find("List_Event_Box_Gacha")?.gameObject.SetActive(sw);
            base.transform.Find("Window_Achievement_Pt")?.gameObject.SetActive(sw);
            base.transform.Find("Header_Title_Event_Exchange_v")?.gameObject.SetActive(sw);
        }

        // Box gacha

        /// <summary>
        /// ガチャ 初期化
        /// </summary>
        /// <param name="scroll">ActiveのRoot</param>
        /// <param name="info">ヘッダーのRoot</param>
        /// <param name="button">フッターのRoot</param>
        /// <param name="gachaContent">ガチャのデータ一式</param>
        /// <param name="title">CEventShopで使う</param>
        public void ContentInitBoxGacha(Transform scroll, Transform info, Transform button, CBoxGachaContent gachaContent, string title)
        {
            // The gacha content is kept for the update, detail and lottery handlers. The
            // currency's icon bundle is opened before any icon is loaded.
            mGachaContent = gachaContent;
            mEventMain.OpenItemIconAssetBundle(mGachaContent.mCurrency);

            // The lottery buttons are registered only once; later calls just refresh their state.
            if (mInitGachaButtons == false)
            {
                mLotterySingle = mButtonControl.AddButton("lottely_single", button.Find("Btn_Box_1").gameObject, _OnLotterySingle);
                mLotteryMulti = mButtonControl.AddButton("lottely_multi", button.Find("Btn_Box_10").gameObject, _OnLotteryMulti);
                mSettingButton = mButtonControl.AddButton("boxsetting", button.Find("Btn_Etc/Btn_Setting").gameObject, _OnLotterySettings);
                mDetailButton = mButtonControl.AddButton("boxdetail", button.Find("Btn_Etc/Btn_Info").gameObject, _OnLotteryDetail);
                mLotteryReset = mButtonControl.AddButton("boxreset", scroll.Find("Box_Count/Btn_Reset").gameObject, _OnLotteryReset);
                mInitGachaButtons = true;
            }
            var boxRemain = mGachaContent.mBoxRemain;
            var currency = CGameWork.GetItemCount(mGachaContent.mCurrency.m_sID);
            // This state is based on counts only. _SetBoxCurrency below applies it again using the
            // price. The settings button is hidden on every init.
            mLotterySingle.Interactable(boxRemain >= 1 && currency >= 1);
            mLotteryMulti.Interactable(boxRemain >= 10 && currency >= 10);
            mLotteryReset.Interactable(mGachaContent.mIsResetable);
            mSettingButton.m_GameObj.SetActive(false);
		
            //BOX残数
            scroll.Find("Box_Count/Num_Count").GetComponent<TMP_Text>().text = $"{boxRemain}/{mGachaContent.mBoxTotal}";
            //現在の周回回数
            scroll.Find("Lineup/Num_Count").GetComponent<TMP_Text>().text = $"{mGachaContent.mResetCount + 1}<size=28>周目</size>";

            //ScrollViewのノード
            var node = scroll.Find("Scroll View_Box_Gacha/Viewport/Content");
            // List layout: the special headline, then one row per main item, then the
            // Normal_Achievement headline, its rows and Text_Complete. childNum counts the
            // existing special rows between the two headlines.
            var specialBoxPos = node.Find("Special_Achievement").GetSiblingIndex();
            var childNum = node.Find("Normal_Achievement").GetSiblingIndex() - specialBoxPos - 1;

            // スペシャルBOX用のノードを適切な個数にする
            var needSpecialCount = mGachaContent.mCurrentBoxMainItems.Count - childNum;
            // For example, with the special headline at 0 and Normal at 2, there is one special
            // row, so 3 main items need 2 clones. Normal then moves to 4.
            for (var i = 0; i < needSpecialCount; ++i)
            {
                var templateObj = node.GetChild(1).gameObject;
                var obj = GameObject.Instantiate(templateObj, node);
                var remove = obj.GetComponent<EventListItem>();
                if (remove != null)
                {
                    Destroy(remove);
                }
                // Clones are appended at the end, then moved to index 2 so they stay inside the
                // special section ahead of the normal headline.
                obj.transform.SetSiblingIndex(2);
            }

            // 通常box用のノードを適切な個数にする
            mNormalAchievementIndex = node.Find("Normal_Achievement").GetSiblingIndex();
            // The normal headline index is read again after the inserts. The 2 taken off covers
            // the headline itself and Text_Complete. For example, 7 children with Normal at 4
            // leave 1 normal row.
            childNum = node.childCount - mNormalAchievementIndex - 2;
            var needNomralCount = mGachaContent.mCurrentBoxCommonItems.Count - childNum;
            for (var i = 0; i < needNomralCount; ++i)
            {
                // Normal rows are cloned from the first row after the normal headline. The
                // EventListItem is removed so ContentUpdateBoxGacha adds a fresh one.
                var templateObj = node.GetChild(mNormalAchievementIndex + 1).gameObject;
                var obj = GameObject.Instantiate(templateObj, node);
                var remove = obj.GetComponent<EventListItem>();
                if (remove != null)
                {
                    Destroy(remove);
                }
            }

            //「完了」
            var completeTextComp = node.Find("Text_Complete");
            // Moved after the appended normal clones so it stays the last child.
            completeTextComp?.SetSiblingIndex(node.childCount - 1);

            //見出し以外の表示列をすべてオフ
            for (var i = 0; i < node.childCount; ++i)
            {
                // Only the two headlines stay visible; ContentUpdateBoxGacha shows the item rows
                // one at a time.
                node.GetChild(i).gameObject.SetActive(i == 0 || i == mNormalAchievementIndex);
            }

            // A headline with no items under it is hidden as well.
            if (mGachaContent.mCurrentBoxMainItems.Count == 0)
            {
                node.GetChild(0).gameObject.SetActive(false);
            }
            if (mGachaContent.mCurrentBoxCommonItems.Count == 0)
            {
                node.GetChild(mNormalAchievementIndex).gameObject.SetActive(false);
            }

            // When the common list is empty, the complete text names the title, even if main items
            // remain.
            if (mGachaContent.mCurrentBoxCommonItems.Count == 0 && completeTextComp != null)
            {
                completeTextComp.gameObject.SetActive(true);
                completeTextComp.GetComponent<TMP_Text>().text = $"{title}は終了しました";
            }

            //リソース構築のためにコンテンツの進捗を初期化
            mCurrentProgress = 0;

            //ボックスごとのBOX残数
            _SetBoxRemainHeadline(node.GetChild(0), mGachaContent.mCurrentBoxMainItems);
            // Each headline shows the remaining count over the total for its own group.
            _SetBoxRemainHeadline(node.GetChild(mNormalAchievementIndex), mGachaContent.mCurrentBoxCommonItems);

            _SetBoxCurrency(info);

            // The opening voice group depends on whether the event is at its end timing. The voice
            // is skipped while mDisableStartVoice is set, but the emotion is still applied.
            if (mEventMain.IsEventEndTiming(mGachaContent.mGachaData.m_sEventEndTimingSelection))
            {
                SetBoxGachaCharacterEmotion(mGachaContent.mGachaData.m_sOpenScreenEventEnd, !mDisableStartVoice);
            }
            else
            {
                SetBoxGachaCharacterEmotion(mGachaContent.mGachaData.m_sOpenScreen, !mDisableStartVoice);
            }

            // The flag lasts for a single init, so later inits play the voice again.
            mDisableStartVoice = false;
        }

        /// <summary>
        /// ガチャ 更新
        /// </summary>
        /// <param name="scroll">ActiveのRoot</param>
        public void ContentUpdateBoxGacha(Transform scroll)
        {
            // Progress runs over main items first, then common items, and the update stops once
            // every row is filled.
            var total = mGachaContent.mCurrentBoxMainItems.Count + mGachaContent.mCurrentBoxCommonItems.Count;
            if (total <= mCurrentProgress)
            {
                return;
            }
            // Worked case with 3 main and 5 common items: progress 2 picks main[2] at child 3;
            // progress 4 picks common[1] at child mNormalAchievementIndex + 2.
            var isMain = mCurrentProgress < mGachaContent.mCurrentBoxMainItems.Count;
            var item = isMain ? mGachaContent.mCurrentBoxMainItems[mCurrentProgress] : mGachaContent.mCurrentBoxCommonItems[mCurrentProgress- mGachaContent.mCurrentBoxMainItems.Count];
            var pos = isMain ? mCurrentProgress + 1: mNormalAchievementIndex + 1 + (mCurrentProgress- mGachaContent.mCurrentBoxMainItems.Count);

            var content = scroll.Find("Scroll View_Box_Gacha/Viewport/Content").GetChild(pos);

            // 詳細ボタンのインデックスだけ更新する
            var listItem = content.GetComponent<EventListItem>();
            // The component is added on the first fill of a row; later fills keep it. This relies
            // on the clones having had theirs removed in ContentInitBoxGacha.
            if (listItem == null)
            {
                // 初回のみ境界線の下に詳細ボタン一式をアタッチして次回以降は更新だけでイケるように！！！
                listItem = content.gameObject.AddComponent<EventListItem>();
                listItem.Init(mButtonControl, mCurrentProgress, this);
            }
            else
            {
                // The detail button's param becomes the combined index, which OnDetailBoxGacha
                // splits back into main or common.
                listItem.mDetailButton?.SetParamInt(mCurrentProgress);
            }
            listItem.SetupBoxGacha(item, isMain);

            // 非表示にしているので表示に戻しておく！
            listItem.gameObject.SetActive(true);

            // Advances to the next row for the next call.
            ++mCurrentProgress;
        }

        /// <summary>
        /// 残りボックス数
        /// </summary>
        /// <param name="root"></param>
        /// <param name="items"></param>
        void _SetBoxRemainHeadline(Transform root, List<CBoxGachaItem> items)
        {
            // Sums per-item counts. For example, items with count/remain 3/1 and 2/2 show "3/5".
            var count = 0;
            var remain = 0;
            foreach(var item in items)
            {
                count +=item.mCount;
                remain += item.mRemain;
            }
            root.Find("Total/Num_Count").GetComponent<TMP_Text>().text = $"{remain}/{count}";
        }

        /// <summary>
        /// ガチャフッターとガチャヘッダーの回数通貨
        /// </summary>
        /// <param name="root"></param>
        void _SetBoxCurrency(Transform root)
        {
            // Shows the owned amount, name and icon of the currency, and puts the icon on both the
            // active and normal faces of each lottery button.
            root.Find("Base/Base_Possess/Num_Possess").GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(CGameWork.GetItemCount(mGachaContent.mCurrency.m_sID));
            root.Find("Base/Title/Text_Name").GetComponent<TMP_Text>().text = mGachaContent.mCurrency.m_sName;
            var icon = CResource.LoadSpriteCreate("Item/" + mGachaContent.mCurrency.m_sIcon + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            root.Find("Base/Title/Item").GetComponent<Image>().sprite = icon;

            mLotterySingle.m_GameObj.transform.Find("Btn_Active/Base_Active/Icon").GetComponent<Image>().sprite = icon;
            mLotterySingle.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Icon").GetComponent<Image>().sprite = icon;
            mLotteryMulti.m_GameObj.transform.Find("Btn_Active/Base_Active/Icon").GetComponent<Image>().sprite = icon;
            mLotteryMulti.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Icon").GetComponent<Image>().sprite = icon;

            // Labels show the price for one draw and for ten. For example, a price of 5 gives
            // "5個消費" and "50個消費".
            var priceSingle = $"{mGachaContent.mPrice}個消費";
            mLotterySingle.m_GameObj.transform.Find("Btn_Active/Base_Active/Text_Active").GetComponent<TMP_Text>().text = priceSingle;
            mLotterySingle.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal").GetComponent<TMP_Text>().text = priceSingle;
            var priceMulti = $"{mGachaContent.mPrice*10}個消費";
            mLotteryMulti.m_GameObj.transform.Find("Btn_Active/Base_Active/Text_Active").GetComponent<TMP_Text>().text = priceMulti;
            mLotteryMulti.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal").GetComponent<TMP_Text>().text = priceMulti;

            var boxRemain = mGachaContent.mBoxRemain;
            var currency = CGameWork.GetItemCount(mGachaContent.mCurrency.m_sID);
            // Needs enough box left and enough currency for the price. For example, 7 left in the
            // box disables the 10-draw button whatever the currency.
            mLotterySingle.Interactable(boxRemain >= 1 && currency >= mGachaContent.mPrice);
            mLotteryMulti.Interactable(boxRemain >= 10 && currency >= mGachaContent.mPrice*10);
            mLotteryReset.Interactable(mGachaContent.mIsResetable);
        }

        void _OnLotterySingle(CButton btn)
        {
            // Runs a single draw through the CEventBoxGacha subclass coroutine, using this gacha's
            // ID; the multi button passes 10.
            var boxgacha = this as CEventBoxGacha;
            StartCoroutine(boxgacha._ExecBoxGacha(1, mGachaContent.mGachaData.m_sID));
        }

        void _OnLotteryMulti(CButton btn)
        {
            var boxgacha = this as CEventBoxGacha;
            StartCoroutine(boxgacha._ExecBoxGacha(10, mGachaContent.mGachaData.m_sID));
        }

        /// <summary>
        /// Does nothing; the settings button object is hidden in ContentInitBoxGacha.
        /// </summary>
        void _OnLotterySettings(CButton btn)
        {
        }

        void _OnLotteryDetail(CButton btn)
        {
            // Opens the box detail window under the dialog canvas's SafeArea, showing the step-up
            // data.
            StartCoroutine(CBoxGachaDetailWindow.Open(mEventMain.mCanvasDialog.Find("SafeArea"), mGachaContent.mGachaStepupData));
        }

        /// <summary>
        /// ガチャボックスのリセットへ
        /// </summary>
        /// <param name="btn"></param>
        void _OnLotteryReset(CButton btn)
        {
            var boxgacha = this as CEventBoxGacha;
            // The reset goes through the subclass coroutine with the group ID, step-up ID and the
            // content's progress.
            StartCoroutine(boxgacha.OnLotteryReset(mGachaContent.mGachaGroupID, mGachaContent.mGachaStepupData.m_sID, mGachaContent.mCurrentProgress));
        }

        private void SwitchBoxGacha(bool sw)
        {
            // Same toggling as SwitchAchievement, except it uses the gacha item window instead of
            // the points window.
            if(mIs2DBG)
            {
                base.transform.Find("Bg_Event")?.gameObject.SetActive(sw);
            }
			else
			{
                mEventMain?.transform.Find("BackGround3D")?.gameObject.SetActive(sw);
            }
            base.transform.Find("Character_bustup")?.gameObject.SetActive(sw);
            base.transform.Find("List_Event_Box_Gacha")?.gameObject.SetActive(sw);
            base.transform.Find("Window_Possess_Gacha_Item")?.gameObject.SetActive(sw);
            base.transform.Find("Header_Title_Event_Exchange_v")?.gameObject.SetActive(sw);
        }

        /// <summary>
        /// Boxガチャ結果一覧の詳細ボタンが押されたときのデリゲート
        /// </summary>
        /// <param name="index">①か②か</param>
        public void OnDetailBoxGacha(int index)
        {
            // Indices below the main count refer to main items; the rest are offset into the
            // common items. For example, with 3 main items, index 4 means common[1].
            var boxItem = index < mGachaContent.mCurrentBoxMainItems.Count ?
                mGachaContent.mCurrentBoxMainItems[index] :
                mGachaContent.mCurrentBoxCommonItems[index - mGachaContent.mCurrentBoxMainItems.Count];

            CSound.PlaySE(10000);

            switch (boxItem.mType)
            {
                case CBoxGachaItem.Type.Character:
                    //キャラクター詳細表示
                    CCharacterDetail.SetCharacter(new CCharacters.CParameter(CCharacterLibrary.DummyCharacterParameter(boxItem.mCharacterData.m_sID, 0)));
                    CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => SwitchBoxGacha(false), null, () => SwitchBoxGacha(true));
                    break;
                case CBoxGachaItem.Type.Fragment:
                    //フラグメント詳細表示
                    CFragmentDetail.SetPriority(200);

                    {
                        var fragment = CFragmentLibrary.CreateFragmentParam(boxItem.mFragmentData.m_sID);
                        CFragmentDetail.SetFragment(fragment.m_Data);
                        CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => SwitchBoxGacha(false), null, () => SwitchBoxGacha(true));
                    }
                    break;
                case CBoxGachaItem.Type.Item:
                    //アイテム詳細表示
                    StartCoroutine(_OpenItemDetailWindow(boxItem.mItemData.m_sID, true));
                    break;
                case CBoxGachaItem.Type.RewardGroup:
                    {
                        //このRewardGroupデータが単体の報酬のときだけ詳細を開く
                        var rgconsts = boxItem.mRewardGroupData.GetConstantRewards();
                        // A reward group opens a detail only when it holds exactly one constant
                        // reward. That reward is then handled like an achievement's first reward.
                        if (rgconsts.Length == 1)
                        {
                            switch (rgconsts[0].Item1.m_eRewardType)
                            {
                                case DItemRewardData.RewardType.Character:
                                    {
                                        //キャラクター詳細表示
                                        CCharacterDetail.SetCharacter(new CCharacters.CParameter(CCharacterLibrary.DummyCharacterParameter(rgconsts[0].Item1.m_sCharaID, 0)));
                                        CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => SwitchBoxGacha(false), null, () => SwitchBoxGacha(true));
                                    }
                                    break;
                                case DItemRewardData.RewardType.Item:
                                    //アイテム
                                    StartCoroutine(_OpenItemDetailWindow(rgconsts[0].Item1.m_sItemID, true));
                                    break;
                                case DItemRewardData.RewardType.IllusionStone:
                                    //幻晶石
                                    StartCoroutine(_OpenItemDetailWindow(rgconsts[0].Item1.m_sIllsStnID, false));
                                    break;
                                case DItemRewardData.RewardType.Fragment:
                                    //フラグメント
                                    {
                                        CFragmentDetail.SetPriority(200);

                                        var fragment = CFragmentLibrary.CreateFragmentParam(rgconsts[0].Item1.m_sFragmentID);
                                        CFragmentDetail.SetFragment(fragment.m_Data);
                                        CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => SwitchBoxGacha(false), null, () => SwitchBoxGacha(true));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
		}

        /// <summary>
        /// ガチャ結果表示が消えたら操作ボタン類を解禁する
        /// </summary>
        /// <param name="updateGachaContent">ガチャ抽選後のデータを使う</param>
        public void EnableGachaButtons(CBoxGachaContent updateGachaContent)
        {
            // Switches to the content from after the draw, enables every button, shows the gacha
            // button and item windows, then _SetBoxCurrency limits the lottery and reset buttons
            // again by box and currency.
            mGachaContent = updateGachaContent;
            mLotterySingle?.Interactable(true);
            mLotteryMulti?.Interactable(true);
            mSettingButton?.Interactable(true);
            mDetailButton?.Interactable(true);
            mLotteryReset?.Interactable(true);

            base.transform.Find("Gacha_Button")?.gameObject.SetActive(true);
            base.transform.Find("Window_Possess_Gacha_Item")?.gameObject.SetActive(true);
            _SetBoxCurrency(base.transform.Find("Window_Possess_Gacha_Item"));
        }
        /// <summary>
        /// ガチャ結果表示のために操作ボタン類を禁止する
        /// </summary>
        public void DisableGachaButtons()
        {
            // Each call tolerates buttons that were never created, because they are only made by
            // ContentInitBoxGacha.
            mLotterySingle?.Interactable(false);
            mLotteryMulti?.Interactable(false);
            mSettingButton?.Interactable(false);
            mDetailButton?.Interactable(false);
            mLotteryReset?.Interactable(false);
        }

        /// <summary>
        /// ガチャボックスカテゴリのvoiceidからキャラを喋らせる
        /// SetBoxGachaCharacterEmotion("gvo0016") at 幻影跳梁　カルドロンジャバウォック、魔獣嬉遊　ズゥロポッド
        /// </summary>
        /// <param name="gacha_box_voice_id"></param>
        public void SetBoxGachaCharacterEmotion(string gacha_box_voice_id, bool playVoice = true)
        {
            // An empty group does nothing, so both the voice and the emotion stay as they are.
            var boxvoices = DGachaBoxVoice.SelectGroupData(gacha_box_voice_id);
            if (boxvoices.Length > 0)
            {
                // One entry of the group is picked at random for both the voice and the emotion.
                var idx = mRandom.Next(boxvoices.Length);
                var boxvoice = boxvoices[idx];
                if(playVoice)
                {
                    // Any earlier stored voice is stopped first so only one plays. The new handle
                    // is kept for VoiceCheck.
                    if (mVoiceHandle >= 0)
                    {
                        CGameVoice.Stop(mVoiceHandle);
                    }
                    mVoiceHandle = -1;
                    mVoiceHandle = PlayCharacterVoice(boxvoice.m_sVoiceID, mGachaContent.mGachaData.m_sDispCharacter);
                }
                // The emotion is applied to the gacha's display character even when the voice is
                // skipped.
                SetCharacterEmotion(boxvoice.m_sEmotion, mGachaContent.mGachaData.m_sDispCharacter);
            }
        }

        /// <summary>
        /// 引き換え作成
        /// </summary>
        /// <param name="scroll">スクロールのRoot</param>
        /// <param name="info">画面ヘッダーのRoot</param>
        public void ContentInitExchange(Transform scroll, Transform info, CEventExchangeItemList exchangeItemList, string title)
        {
            mExchangeList = exchangeItemList;
            // Each currency's icon bundle is opened before the header loads its icons.
            foreach(var cur in mExchangeList.mCurrencies)
            {
                mEventMain.OpenItemIconAssetBundle(cur);
            }

            //Header の通貨部分をセットする
            var node = info.Find("Base/Content");
            var usedNode = 0;
            // One header slot per currency, taken in order, and the extra slots are hidden. For
            // example, 2 currencies with 4 slots use slots 0 and 1.
            for (; usedNode < mExchangeList.mCurrencies.Count; ++usedNode)
            {
                SetupCurrency(node.GetChild(usedNode), mExchangeList.mCurrencies[usedNode]);
            }
            for (; usedNode < node.childCount; ++usedNode)
            {
                node.GetChild(usedNode).gameObject.SetActive(false);
            }

            //ScrollViewのノード
            node = scroll.Find("Viewport/Content");
            
            //ノードを適切な個数にする
            {
                // Text_Complete is not counted as a row. For example, 6 items with 4 children (3
                // rows and the text) need 3 clones of child 0.
                var need = mExchangeList.mItems.Count - (node.childCount - 1);//終了メッセージが含まれている
                for (var i = 0; i < need; ++i)
                {
                    // The EventListItem is removed from each clone so ContentUpdateExchange adds
                    // one and sets its index.
                    var obj = GameObject.Instantiate(node.GetChild(0).gameObject, node);
                    var remove = obj.GetComponent<EventListItem>();
                    if (remove != null)
                    {
                        Destroy(remove);
                    }
                }
            }
            
            // アイテムノードは全て消してしまう
            for (var i = 0; i < node.childCount; ++i)
            {
                // Every child is hidden, including Text_Complete; rows come back one at a time
                // through ContentUpdateExchange.
                node.GetChild(i).gameObject.SetActive(false);
            }

            //「完了」
            var textComp = node.Find("Text_Complete");
            textComp.SetSiblingIndex(node.childCount - 1);
            // The complete text shows only when there is neither shop data nor any item.
            if (mExchangeList.mShopSettingData == null && mExchangeList.mItems.Count == 0)
            {
                textComp.gameObject.SetActive(true);
                textComp.GetComponent<TMP_Text>().text = $"{title}は終了しました";
            }
            else
            {
                textComp.gameObject.SetActive(false);
            }

            //リソース構築のためにコンテンツの進捗を初期化
            mCurrentProgress = 0;
        }

        /// <summary>
        /// 引き換え 更新
        /// </summary>
        /// <param name="scroll">スクロールのRoot</param>
        public void ContentUpdateExchange(Transform scroll)
        {
            var node = scroll.Find("Viewport/Content");
            // Stops once every item has a row.
            if (mExchangeList.mItems.Count <= mCurrentProgress)
            {
                return;
            }

            // Row i is child i, because Text_Complete was moved to the end in ContentInitExchange.
            var content = node.GetChild(mCurrentProgress);

            // コンポーネントをわざわざ作り直す必要が無いので比較的速いと思う
            var listItem = content.GetComponent<EventListItem>();
            // A reused component keeps the index from its first Init. That still matches because
            // rows keep their positions.
            if (listItem == null)
            {
                listItem = content.gameObject.AddComponent<EventListItem>();
                listItem.Init(mButtonControl, mCurrentProgress, this);
            }
            listItem.SetupExchange(mExchangeList.mItems[mCurrentProgress]);

            // 非表示にしているので表示に戻しておく！
            listItem.gameObject.SetActive(true);

            ++mCurrentProgress;
        }

        /// <summary>
        /// 通貨1件分のセットアップ
        /// </summary>
        /// <param name="root">SetupCurrency()を呼び出した側で適切なオフセットを指定する</param>
        /// <param name="item">DItemSettingData が参照する通貨1種類分</param>
        public void SetupCurrency(Transform root, DItemSettingData item)
        {
            // Loads the currency icon from the common icon bundle and shows the owned amount with
            // comma grouping.
            var icon = $"Item/{item.m_sIcon}.png";
            root.Find("Icon_Event_Item").GetComponent<Image>().sprite = CResource.LoadSpriteCreate(icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            root.Find("Num_Count").GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(CGameWork.GetItemCount(item.m_sID));
        }

        /// <summary>
        /// 引換アイテムのBaseボタンが押されたときのデリゲート
        /// </summary>
        /// <param name="index">選んれたアイテムのインデックス</param>
        public void OnBaseExchange(int index)
        {
            CSound.PlaySE(10000);
            var item = mExchangeList.mItems[index];
            // A buyable item starts the purchase flow with the shop's ID. Otherwise a shortage
            // dialog opens for that item.
            if (item.mBuyable)
            {
                StartCoroutine(_EventShopExec(mExchangeList.mShopSettingData.m_sID, item));
            }
            else
            {
                //購入不可能
                StartCoroutine(CEventExchangeShortage.Open(mEventMain.mCanvasDialog.Find("SafeArea"), item));
            }
        }

        /// <summary>
        /// 引換アイテムの詳細ボタンが押されたときのデリゲート
        /// </summary>
        /// <param name="index">選んれたアイテムのインデックス</param>
        public void OnDetailExchange(int index)
        {
            // 選択したアイテムから報酬を取得
            var rewards = mExchangeList.mItems[index].mItem.GetConstantRewards();
            // Same reward handling as OnDetailAchievement, but it uses SwitchExchange for the sub
            // mode callbacks.
            if (rewards.Length < 1)
            {
                return;
            }
            CSound.PlaySE(10000);

            //アイテム詳細表示
            switch (rewards[0].Item1.m_eRewardType)
            {
                case DItemRewardData.RewardType.Character:
                    {
                        //キャラクター詳細表示
                        CCharacterDetail.SetCharacter(new CCharacters.CParameter(CCharacterLibrary.DummyCharacterParameter(rewards[0].Item1.m_sCharaID, 0)));
                        CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => SwitchExchange(false), null, () => SwitchExchange(true));
                    }
                    break;
                case DItemRewardData.RewardType.Item:
                    //アイテム
                    StartCoroutine(_OpenItemDetailWindow(rewards[0].Item1.m_sItemID, true));
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    //幻晶石
                    StartCoroutine(_OpenItemDetailWindow(rewards[0].Item1.m_sIllsStnID, false));
                    break;
                case DItemRewardData.RewardType.Fragment:
                    //フラグメント
                    {
                        CFragmentDetail.SetPriority(200);

                        var fragment = CFragmentLibrary.CreateFragmentParam(rewards[0].Item1.m_sFragmentID);
                        CFragmentDetail.SetFragment(fragment.m_Data);
                        CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => SwitchExchange(false), null, () => SwitchExchange(true));
                    }
                    break;
                default:
                    break;
            }
        }

        private void SwitchExchange(bool sw)
        {
            // Same toggling as SwitchAchievement, except it uses the event item window.
            if (mIs2DBG)
            {
                base.transform.Find("Bg_Event")?.gameObject.SetActive(sw);
            }
            else
            {
                mEventMain?.transform.Find("BackGround3D")?.gameObject.SetActive(sw);
            }
            base.transform.Find("Character_bustup")?.gameObject.SetActive(sw);
            base.transform.Find("List_Event_Box_Gacha")?.gameObject.SetActive(sw);
            base.transform.Find("Window_Possess_Event_Item")?.gameObject.SetActive(sw);
            base.transform.Find("Header_Title_Event_Exchange_v")?.gameObject.SetActive(sw);
        }

        IEnumerator _OpenItemDetailWindow(string id, bool isItem)
        {
            // The popup is loaded under the dialog SafeArea. isItem picks the item table over the
            // illusion-stone table.
            var popupItemDetailPrefab = CResource.LoadPrefab(
                "Window_Dialg_Item_Detail.prefab",
                "Window_Dialg_Item_Detail",
                mEventMain.mCanvasDialog.Find("SafeArea"),
                UtDefine.EAssetBundleType.UI_ItemList);

            var itemDetailWindow = popupItemDetailPrefab.AddComponent<CItemDetailWindow>();
            if(isItem)
            {
                itemDetailWindow.Open(DItemSetting.GetData(id));
            }
            else
            {
                itemDetailWindow.Open(DItemIllusionStone.GetData(id));
            }

            // One frame passes before IsOpen is polled, then the popup is destroyed once it
            // closes.
            yield return null;

            yield return new WaitWhile(() => itemDetailWindow.IsOpen());

            Destroy(popupItemDetailPrefab);
        }

        /// <summary>
        /// イベント引換得アイテム購入処理
        /// </summary>
        /// <param name="shopid">ショップID</param>
        /// <param name="productitem">交換アイテムの各パラメータ</param>
        /// <returns></returns>
        IEnumerator _EventShopExec(string shopid, CEventExchangeItem productitem)
        {
            // Back is blocked for the whole flow, and the count starts at 1.
            mEnableBack = false;
            mChooseCount = 1;

            //ダイアログの親オブジェクト
            var headelement = mEventMain.mCanvasDialog.Find("SafeArea");
            var popupPrefab = CResource.LoadPrefab(
                "Window_Dialog_Purchase_Confirm.prefab",
                "Window_Dialog_Purchase_Confirm",
                headelement,
                SelbeDex.UtDefine.EAssetBundleType.UI_Shop);

            //個数選択
            var exentExchangeSelect = popupPrefab.AddComponent<CPurchaseConfirm>();
            exentExchangeSelect.Init(mEventMain.mCanvasDialog, headelement);

            // 交換ボタン押下時の所持数対策
            long maxCount;

            // With unlimited stock, the limit is owned currency divided by price; otherwise it is
            // the remaining stock. For example, 25 owned at price 10 gives 2.
            if (productitem.IsInfinit())
            {
                // 無限
                maxCount = CGameWork.GetItemCount(productitem.mCurrency.m_sID) / productitem.mPrice;
            }
            else
            {
                //交換可能回数
                maxCount = productitem.mRemain;
            }
            // The limit is then capped by mBuyableCapacityMin; for example, a stock of 8 with a
            // cap of 5 allows 5.
            maxCount = Math.Min(maxCount, productitem.mBuyableCapacityMin);
            exentExchangeSelect.OpenExt(productitem.mData, maxCount);

            yield return null;
            yield return new WaitWhile(()=>exentExchangeSelect.IsOpen());

            // The count comes from the dialog after it closes. Zero or less cancels the purchase,
            // destroys the popup and enables back again.
            mChooseCount = exentExchangeSelect.m_EventCount;
            
            //選択個数が0の場合はここで終了
            if (mChooseCount <= 0)
            {
                mEnableBack = true;
                Destroy(popupPrefab);
                yield break;
            }

            // Taps are blocked while the request runs. The code waits for any request already in
            // flight before sending its own.
            CBtnTapNg.Set(true);

            //交換実行
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            CNetworkRequest.ReqApiShopExecForEvent(shopid, productitem.mData.m_sID, mChooseCount);

            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            //エラー処理
            if (CNetworkRequest.isStatusError)
            {
                // On error, the popup is destroyed and taps and back are enabled again before
                // stopping.
                Destroy(popupPrefab);
                CBtnTapNg.Set(false);
                mEnableBack = true;
                yield break;
            }

            CBtnTapNg.Set(false);

            //交換完了
            exentExchangeSelect.OpenExtConfirm();

            yield return null;
            yield return new WaitWhile(() => exentExchangeSelect.IsOpen());

            Destroy(popupPrefab);
            CBtnTapNg.Set(true);

            //プレイヤー情報取得
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // Player data, then the event shop list, are fetched again in turn. The list response
            // goes to CEventBoxGacha.OnListResponseShop.
            CNetworkRequest.ReqApiPlayerGets(true);
            
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            //イベントショップ取得
            CNetworkRequest.ReqApiShopListForEvent((this as CEventBoxGacha).OnListResponseShop);
            
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            CBtnTapNg.Set(false);
            mEnableBack = true;

            // Signals that the screen needs a rebuild after the purchase.
            mUpdate = true;
    }
        /// <summary>
        /// ミッションコンテンツ作成
        /// </summary>
        /// <param name="scroll">スクロールのRoot</param>
        public void ContentInitMission(Transform scroll, CMission.MissionContent missionContent)
        {
            // The three tab buttons are created once. Their switches are then synced from the
            // current mode on every init.
            mMissionContent = missionContent;

            var tabarea = scroll.Find("Scroll View_Mission/Achievement_Count");
            if (mInitTabButtons == false)
            {
                mMissionTabGroup = new CButton[3];
                mMissionTabGroup[0] = mButtonControl.AddButton("tab", tabarea.Find("Btn_All").gameObject, _OnMissionTab);
                mMissionTabGroup[0].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                mMissionTabGroup[0].SetParamInt((int)MissionViewMode.All);
                mMissionTabGroup[1] = mButtonControl.AddButton("tab", tabarea.Find("Btn_In_progress").gameObject, _OnMissionTab);
                mMissionTabGroup[1].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                mMissionTabGroup[1].SetParamInt((int)MissionViewMode.InProgress);
                mMissionTabGroup[2] = mButtonControl.AddButton("tab", tabarea.Find("Btn_Achievement").gameObject, _OnMissionTab);
                mMissionTabGroup[2].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
                mMissionTabGroup[2].SetParamInt((int)MissionViewMode.Finished);
                mInitTabButtons = true;
            }
            for (var i = 0; i < mMissionTabGroup.Length; ++i)
            {
                mMissionTabGroup[i].SetSwitch(i == (int)mMissionViewMode);
            }

            //達成数
            var count = mMissionContent.mMissionSettings.Count;
            var done = 0;
            foreach(var mData in mMissionContent.mMissionSettings)
            {
                // A mission counts as done when progress equals a positive whole; a mission whose
                // whole is 0 never counts.
                if(mData.mWhole == mData.mProgress && mData.mWhole > 0)
                {
                    done++;
                }
            }
            // Shows done over all missions, whatever the current tab.
            tabarea.Find("Base_Count/Num_Count").GetComponent<TMP_Text>().text = $"{done}/{count}";

            mMissionScrollContentNode = scroll.Find("Scroll View_Mission/Viewport/Content");
            // The content node is stored for the tab handler and the update, then the nodes are
            // prepared for the current filter.
            _PrepareNode();
        }

        /// <summary>
        /// ミッションコンテンツ 更新
        /// </summary>
        public void ContentUpdateMission()
        {
            // Stops once every filtered mission has a row.
            var node = mMissionScrollContentNode;
            if (mFilteredMissionSettings.Count <= mCurrentProgress)
            {
                return;
            }

            // Rows start at child 4; children 0 to 3 hold the two empty messages and the fixed
            // nodes, and child 3 is the template.
            var content = node.GetChild(mCurrentProgress + 4);

            // コンポーネントをわざわざ作り直す必要が無いので比較的速いと思う
            var listItem = content.GetComponent<EventMissionItem>();
            // A reused component keeps its first Init index, which equals the row position, so
            // button params index mFilteredMissionSettings correctly.
            if (listItem == null)
            {
                listItem = content.gameObject.AddComponent<EventMissionItem>();
                listItem.Init(mButtonControl, mCurrentProgress, this);
            }
            listItem.Setup(mFilteredMissionSettings[mCurrentProgress]);

            // 非表示にしているので表示に戻しておく！
            listItem.gameObject.SetActive(true);

            ++mCurrentProgress;
        }

        void _OnMissionTab(CButton btn)
        {
            CSound.PlaySE(10002);
            // The mode comes from the button param. The switches are set to match, and the list is
            // rebuilt from scratch.
            mMissionViewMode = (MissionViewMode)btn.GetParamInt();

            for (var i = 0; i < mMissionTabGroup.Length; ++i)
            {
                mMissionTabGroup[i].SetSwitch(i == (int)mMissionViewMode);
            }

            _PrepareNode();
        }

        void _PrepareNode()
        {
            //ノードを適切な個数にする
            var need = mMissionContent.mMissionSettings.Count - (mMissionScrollContentNode.childCount - 4);//終了メッセージおよびスペーサーが含まれている
            for (var i = 0; i < need; ++i)
            {
                // Clones come from child 3 with their EventMissionItem removed, so
                // ContentUpdateMission adds one with the right index.
                var obj = GameObject.Instantiate(mMissionScrollContentNode.GetChild(3).gameObject, mMissionScrollContentNode);
                var remove = obj.GetComponent<EventMissionItem>();
                if (remove != null)
                {
                    Destroy(remove);
                }
            }

            // アイテムノードは全て消してしまう
            for (var i = 0; i < mMissionScrollContentNode.childCount; ++i)
            {
                // All children are hidden, including the empty-list messages; the switch below
                // shows the one that applies.
                mMissionScrollContentNode.GetChild(i).gameObject.SetActive(false);
            }

            mFilteredMissionSettings = new List<CMission.Reward>();
            foreach(var data in mMissionContent.mMissionSettings)
            {
                var canAdd = true;
                switch (mMissionViewMode)
                {
                    case MissionViewMode.InProgress:
                        // In-progress means whole above progress, and Finished means progress
                        // equal to a positive whole. A mission with whole 0 or progress above
                        // whole appears only under All.
                        canAdd = data.mWhole > data.mProgress;
                        break;
                    case MissionViewMode.Finished:
                        canAdd = data.mWhole == data.mProgress && data.mWhole > 0;
                        break;
                    default:
                        break;
                }

                if(canAdd)
                {
                    mFilteredMissionSettings.Add(data);
                }
            }

            // An empty filtered list shows child 0 for In Progress or child 1 for Finished. An
            // empty All tab shows neither.
            if (mFilteredMissionSettings.Count == 0)
            {
                switch (mMissionViewMode)
                {
                    case MissionViewMode.InProgress:
                        mMissionScrollContentNode.GetChild(0).gameObject.SetActive(true);
                        break;
                    case MissionViewMode.Finished:
                        mMissionScrollContentNode.GetChild(1).gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            }

            //リソース構築のためにコンテンツの進捗を初期化
            mCurrentProgress = 0;
        }

        /// <summary>
        /// ミッション 1件受け取る
        /// </summary>
        /// <param name="b"></param>
        public void OnMissionObtain(CButton b)
        {
            var receiveTargets = new List<CMission.Reward>();
            // Receives only the mission whose filtered index is stored on the tapped button.
            receiveTargets.Add(mFilteredMissionSettings[b.GetParamInt()]);
            StartCoroutine(_EventMissionReceive(mMissionContent.mMissionGroupPossessionID, receiveTargets));
        }

        /// <summary>
        /// ミッション 受け取れるものを全部受け取る
        /// </summary>
        /// <param name="b"></param>
		public void OnMissionObtainAll(CButton b)
        {
            var receiveTargets = new List<CMission.Reward>();
            var data = mFilteredMissionSettings[b.GetParamInt()];
            // Receives every mission in the current filtered list whose CanObtain is true.
            // Missions hidden by the tab filter are not included.
            foreach(var d in mFilteredMissionSettings)
            {
                if(d.CanObtain())
                {
                    receiveTargets.Add(d);
                }
            }
            StartCoroutine(_EventMissionReceive(mMissionContent.mMissionGroupPossessionID, receiveTargets));
        }

        /// <summary>
        /// ミッションの詳細へ
        /// </summary>
        /// <param name="b"></param>
		public void OnMissionDetail(CButton b)
        {
            // Only the first reward is shown. A character reward does nothing, and a fragment
            // opens as a sub mode without any layer toggling.
            var rooms = mFilteredMissionSettings[b.GetParamInt()].mRewards;
            var ir = rooms[0];
            switch (ir.Item1.m_eRewardType)
            {
                case DItemRewardData.RewardType.Character:
                    break;
                case DItemRewardData.RewardType.Item:
                    // アイテム
                    CSound.PlaySE(10000);
                    StartCoroutine(CMissionConfirmDialog.ItemDetailWindow(mEventMain.mCanvasDialog.Find("SafeArea"), ir.Item1.m_sItemID));
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    // 幻晶石
                    CSound.PlaySE(10000);
                    StartCoroutine(CMissionConfirmDialog.ItemDetailWindow(mEventMain.mCanvasDialog.Find("SafeArea"), ir.Item1.m_sIllsStnID));
                    break;
                case DItemRewardData.RewardType.Fragment:
                    // フラグメント
                    CFragmentDetail.SetFragment(DFragment.GetData(ir.Item1.m_sFragmentID));
                    CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// アイテム受け取りレスポンスのerror対策だけ独立させた版
        /// </summary>
        /// <param name="groupid"></param>
        /// <param name="missions"></param>
        /// <returns></returns>
        IEnumerator _EventMissionReceive(string groupid, List<CMission.Reward> missions)
        {
            // The request carries the possession ID of each selected mission, in list order.
            var ids = new string[missions.Count];
            for(var i = 0; i < missions.Count; ++i)
            {
                ids[i] = missions[i].mMissionPossessionID;
            }

            // Taps are blocked, and the code waits for any request already in flight before
            // sending the receive request. Its response goes to CEventBoxGacha.OnMissionReceive.
            CBtnTapNg.Set(true);
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            CNetworkRequest.ReqApiMissionReceiveForEvent(groupid, ids, (this as CEventBoxGacha).OnMissionReceive);

            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // On error, taps are enabled again and the flow stops without the dialog or a rebuild.
            if (CNetworkRequest.isStatusError)
            {
                CBtnTapNg.Set(false);
                yield break;
            }

            // Player data is fetched again before the result dialog opens.
            CNetworkRequest.ReqApiPlayerGets(true);

            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            CBtnTapNg.Set(false);

            // The confirmation dialog lists the received missions, and it is destroyed once IsEnd
            // reports that it has finished.
            var diaog = CMissionConfirmDialog.CreateExt(missions, mEventMain.mCanvasDialog.Find("SafeArea"), mEventMain);

            yield return new WaitUntil(() => diaog.IsEnd());
            GameObject.Destroy(diaog.gameObject);

            //ミッションメニュー 更新
            mUpdate = true;
        }
    }
}
