/*
 * Runs the login bonus scene: it loads the saved server response listing the bonuses earned today,
 * shows each one in priority order, and then hands control to the home screen. Start builds the UI
 * from a prefab and launches the TaskLoginBonus coroutine. That coroutine picks a per-layout Task
 * method for each bonus; these chain setup helpers, voice playback and wait helpers. Shared flags
 * set by the skip button and screen taps decide how much of each sequence is cut short. The static
 * list and the running flag persist between scenes, so HasLoginBonus can report pending or
 * in-progress bonuses before this scene exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obdanor;
using Obdanor.Feature;
using Cinemachine;
using Spine.Unity;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Galvarex.Home;
using TMPro;
using System.Linq;
using SelbeDex.Json;

namespace Galvarex.Title
{
    public class CLoginBonus : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Root canvas that holds the SafeArea the login bonus prefab is loaded into, plus the
        /// TouchScreen button.
        /// </summary>
        [SerializeField]
        public RectTransform mCanvasBase;
        /// <summary>
        /// Dialog canvas; its SafeArea receives the information window, the total window, the item
        /// detail window and the cut-in, so they draw at dialog priority.
        /// </summary>
        [SerializeField]
        public RectTransform mCanvasDialog;

        /// <summary>
        /// Wraps the prefab's Animator; layout setups play their intro clips through it and the
        /// tasks poll IsPlaying to wait for them.
        /// </summary>
        private CAnimation mAnimation;
        /// <summary>
        /// Index into mAvailableLoginBonus of the bonus being shown. The helpers that read
        /// mAvailableLoginBonus[mCurrentProcLoginBonus] depend on it staying equal to the foreach
        /// position in TaskLoginBonus.
        /// </summary>
        private int mCurrentProcLoginBonus;
        private string mStartupVoice;
        private System.Random mRandom = new System.Random();
        /// <summary>
        /// Handle of the voice currently playing, or INVALID_HANDLE. _KeyOrVoice resets it when
        /// playback ends or is skipped, so later checks treat it as idle.
        /// </summary>
        private long mVoiceHandle = CGameVoice.INVALID_HANDLE;
        private Image mBgImage;
        private Image mChrImage;
        private TMP_Text mPeriodString;
        /// <summary>
        /// Set to the event period markup when the bonus uses the Event display type and cleared
        /// for every other type.
        /// </summary>
        private TMP_Text mPeriodStringEvent;          // イベントログインボーナスのみの
        private TMP_Text mMessageWindow;
        private TMP_Text mLoginBonusTitle;
        private TMP_Text mAttention;
        private string mCurrentBonusMessage;
        private string mNextBonusMessage;
        private string mTernimateMessage;
        /// <summary>
        /// Colour of the fade-in before each bonus: black for the first, then switched to white for
        /// every later one.
        /// </summary>
        private Color mFadeColor = Color.black;
        private GameObject mCutin;

        /// <summary>
        /// Latched by the skip button and only cleared after each bonus finishes; every task checks
        /// it to abandon its remaining steps.
        /// </summary>
        private bool mHandleButtonSkip;
        /// <summary>
        /// Raw tap flag set by the TouchScreen buttons and consumed by _IsTouchScreen.
        /// </summary>
        private bool mHandleTouch;
        /// <summary>
        /// Records that a tap cut a wait short. Later steps of the same bonus use it to skip waits
        /// and to start animations without blocking.
        /// </summary>
        private bool mHandleTouchSkip;

        private CButtonCtr mButtonControl;

        /// <summary>
        /// Message keys passed to DSystemMessage: the period text formatted in _Setup, and the
        /// current, next and end messages loaded in Start.
        /// </summary>
        private const string SysMesPeriod = "M0010_04";
        private const string SysMesCurrent = "M0010_01";
        private const string SysMesNext = "M0010_02";
        private const string SysMesTerminate = "M0010_03";

        /// <summary>
        /// Saved response path under the persistent save directory; it is written by
        /// SetNetworkResponse and deleted by Start once the bonuses are read.
        /// </summary>
        private static string SaveFileName
        {
            get { return CGameDefine.SAVE_DATA_DIRECTORY + "/LoginbonusSaveFile.savedata"; }
        }

        /// <summary>
        /// Parses any previously saved response first, which refreshes the static list and the
        /// friend point data, and then overwrites the file with the new text. Empty or null text
        /// leaves the old file in place.
        /// </summary>
        public static void SetNetworkResponse(string text)
        {
            LoadNetworkResponse();
            if (!string.IsNullOrEmpty(text))
            {
                CFile.Save(CFile.EAccessType.Persisten, SaveFileName, text);
            }
        }
        
        private static bool IsSaveFileExist()
        {
            return CFile.IsExist(CFile.EAccessType.Persisten, SaveFileName);
        }

        private static void RemoveNetworkResponse()
        {
            CFile.Remove(CFile.EAccessType.Persisten, SaveFileName);
        }

        /// <summary>
        /// Reads and parses the saved file. It builds a LoginBonusData entry per element of the
        /// "login_bonus" array, skipping entries that Create rejects, then sorts and passes the
        /// parsed node on to CFriendPointReceive. When the file is missing or empty, json stays
        /// null and no entries are built.
        /// </summary>
        private static void LoadNetworkResponse()
        {
            JsonNode json = null;
            if (IsSaveFileExist())
            {
                string data = CFile.Load(CFile.EAccessType.Persisten, SaveFileName);
                if (!string.IsNullOrEmpty(data))
                {
                    json = JsonNode.Parse(data);
                }
            }

            // 条件フィルタに関わらず記録されているログインボーナス情報
            List<LoginBonusData> loginBonusList = new List<LoginBonusData>();
            // Needs both a parsed node and the key to be present; a missing key or a non-list
            // value yields an empty list.
            if ((json != null) && json.KeyIsValid("login_bonus"))
            {
                JsonNode loginbonus = json["login_bonus"];
                if (loginbonus.IsList())
                {
                    for (int i = 0; i < loginbonus.Count; ++i)
                    {
                        var loginBonus = LoginBonusData.Create(loginbonus[i]);
                        if (loginBonus != null)
                        {
                            loginBonusList.Add(loginBonus);
                        }
                    }
                }
            }

            // The static list is replaced only when at least one entry was parsed; otherwise
            // whatever it already held is kept and re-sorted.
            if (loginBonusList.Count > 0)
            {
                mAvailableLoginBonus = new List<LoginBonusData>(loginBonusList);
            }

            // Ascending by priority weight, so lower weights are shown first; for example, weights
            // 10 and 3 put the weight-3 bonus first.
            mAvailableLoginBonus.Sort((a, b) => a.mLoginBonusGroup.m_iPriorityWt - b.mLoginBonusGroup.m_iPriorityWt);
            // Receives the same node, or null when nothing was read, so friend point data follows
            // the same saved response.
            CFriendPointReceive.SetNetworkResponse(json);
        }
        
        /// <summary>
        /// Reports true while the scene is still running, even after the file has been removed.
        /// Otherwise it reloads the file and checks whether any entries exist.
        /// </summary>
        public static bool HasLoginBonus()
        {
            if (mLoginBonusIsRunning)
            {
                return true;
            }

            LoadNetworkResponse();
            return mAvailableLoginBonus.Count > 0;
        }

        /// <summary>
        /// Maps the number of rewards shown this week (0 to 7) to the weekly root's child slots to
        /// fill, in order. For example, 3 rewards use slots 0, 4 and 6, and 7 rewards use every
        /// slot.
        /// </summary>
        private static int[][] mWeeklyTypeDisp =
        {
            new int[0],
            new[] { 6 },
            new[] { 0, 6 },
            new[] { 0, 4, 6 },
            new[] { 0, 2, 4, 6 },
            new[] { 0, 1, 2, 5, 6 },
            new[] { 0, 1, 2, 4, 5, 6 },
            new[] { 0, 1, 2, 3, 4, 5, 6 },
        };

        /// <summary>
        /// Shared across instances and scenes; filled by LoadNetworkResponse and cleared only after
        /// TaskLoginBonus has shown every entry.
        /// </summary>
        private static List<LoginBonusData> mAvailableLoginBonus = new List<LoginBonusData>();
        /// <summary>
        /// Set in Start and cleared when the sequence ends or nothing is available; HasLoginBonus
        /// reads it.
        /// </summary>
        private static bool mLoginBonusIsRunning = false;
        private Button mFullscreenButtonTop;
        private Dictionary<string, long> mTemporaryPossession = new Dictionary<string, long>();
        private CBonusInformationWindow mBonusInformationWindow;
        private CTotalLoginBonusWindow mTotalLoginBonusWindow;
        private Sprite mDefaultLoginbonusBG;

        public void UpdateTemporaryPossession((DItemRewardData, long) bonus)
        {
        }

        /// <summary>
        /// Returns zero for any item; the item argument is not read.
        /// </summary>
        public long GetTemporaryPossession(DItemRewardData item)
        {
            return 0L;
        }

        // 下画面押下（上部リストの画面が前面）
        private void _SetTopFullscreenButton(bool sw)
        {
            // The Unity object bool check tolerates a prefab without a top TouchScreen child,
            // which leaves the field null.
            if(mFullscreenButtonTop)
                mFullscreenButtonTop.gameObject.SetActive(sw);
        }

        //ItemDetail用
        public CItemDetailWindow mItemDetailWindow;
        // Start is called before the first frame update
        void Start()
        {
            // Set before loading so HasLoginBonus keeps reporting true while this scene plays.
            mLoginBonusIsRunning = true;
            LoadNetworkResponse();

            // The file is removed immediately after reading, so the same bonuses are not shown
            // again at a later launch; the list stays in memory for this run.
            RemoveNetworkResponse(); // ローカルデータ（ディスク上の）

            // 全くぼーないす無い
            if (mAvailableLoginBonus.Count == 0)
            {
                // Nothing to show: the running flag is dropped and the scene is sent to the title
                // transition straight away, with no UI built.
                mLoginBonusIsRunning = false;
                CHome.SceneSetting(CHome.TransType.Title);
                CFade.FadeIn(Color.black, 0.5f);
                return;
            }

            // The default background's bundle must be opened before its sprite can be loaded; it
            // also serves as the fallback used by _Setup when a group has no background.
            CheckOpenAssetBundle("loginBonusDefaultBg.arc".ToLower());
            mDefaultLoginbonusBG = CResource.LoadSpriteCreate("Assets/Galvarex/GALVAREX-Banner/LoginBonusImages/loginBonusDefaultBg.png", UtDefine.EAssetBundleType.None, 0.5f, 0.5f);

            // Creates the main UI under the base canvas's SafeArea; every later Find on prefab
            // depends on this hierarchy.
            GameObject prefab = CResource.LoadPrefab("Object_Login_Bonus.prefab", "Object_Login_Bonus", mCanvasBase.Find("SafeArea"), UtDefine.EAssetBundleType.UI_LoginBonus);
            CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.Dialog);
            
            // The behaviours are added at run time to existing child objects, which are then moved
            // to the dialog canvas below.
            mBonusInformationWindow = prefab.transform.Find("Window_Dialog_Bonus_Information").gameObject.AddComponent<CBonusInformationWindow>();
            mTotalLoginBonusWindow = prefab.transform.Find("Window_Dialog_Total_Bonus_Confirm").gameObject.AddComponent<CTotalLoginBonusWindow>();
            mCutin = prefab.transform.Find("Login_Bonus_Cutin").gameObject;
            // Reparenting after the lookups keeps the Find paths relative to the prefab valid.
            Transform dialogsafe = mCanvasDialog.Find("SafeArea");
            mBonusInformationWindow.gameObject.transform.SetParent(dialogsafe);
            mTotalLoginBonusWindow.gameObject.transform.SetParent(dialogsafe);
            mCutin.transform.SetParent(dialogsafe); // 仮

            GameObject obj = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", dialogsafe, UtDefine.EAssetBundleType.UI_ItemList);
            mItemDetailWindow = obj.AddComponent<CItemDetailWindow>();
            mItemDetailWindow.gameObject.SetActive(false);

            mBgImage = prefab.transform.Find("BG_Image").gameObject.GetComponent<Image>();
            mBgImage.sprite = mDefaultLoginbonusBG;

            // キャラクター立ち絵
            mChrImage = prefab.transform.Find("Character/Character_bustup/Character_image").gameObject.GetComponent<Image>();

            // Fills leftRect and rightRect with the vertical mask areas; only their heights are
            // used below.
            Rect leftRect, rightRect;
            CSafeArea.IsNeedMaskVartical(out leftRect, out rightRect);
            // Usable height over width. For example, 1440 height with no masks on a 1920 width
            // gives 0.75.
            float ratio = (float)(Screen.height - (leftRect.height + rightRect.height)) / Screen.width;      // EXISTSが生じると「(float)AdjustSafeArea.GetSafeAreaRectWithoutEXISTS().height / Screen.width」のような比で良いかもしれない
            const float BaseLine40Ratio = 0.5625f;            // 1280/2280 基準値
            const float MaxLineRatio = 0.7500f;               // 1080/1440 基準値
            // Maps the ratio onto 0..1 between the two bases. A ratio of 0.65625 gives (0.65625 -
            // 0.5625) / 0.1875 = 0.5.
            float lerp = (ratio - BaseLine40Ratio) / (MaxLineRatio - BaseLine40Ratio);
            // Clamped so narrower screens keep scale 1.0 and wider ones stop at the maximum.
            lerp = Math.Min(1.0f, Math.Max(0.0f, lerp));
            const float Shrink = 1.0f;
            const float Extend = 1.2f;
            // Scale runs from 1.0 to 1.2; a lerp of 0.5 gives 1.1 on both axes.
            float val = 1.0f + lerp * (Extend - Shrink);
            mChrImage.transform.localScale = new Vector3(val, val, 1.0f);

            // ログインボーナス期間
            mPeriodString = prefab.transform.Find("Title_Login_Bonus/Text_Period").gameObject.GetComponent<TMPro.TMP_Text>();
            mPeriodStringEvent = prefab.transform.Find("Text_Period_Event").GetComponent<TMPro.TMP_Text>();
            mPeriodStringEvent.gameObject.SetActive(true);
            mPeriodStringEvent.text = "";
            // ボーナス説明文
            mMessageWindow = prefab.transform.Find("Message/Base/Text_Message").gameObject.GetComponent<TMPro.TMP_Text>();
            // ログインボーナスタイトル
            mLoginBonusTitle = prefab.transform.Find("Title_Login_Bonus/Title/Text_Title").gameObject.GetComponent<TMPro.TMP_Text>();
            // アテンション
            mAttention = prefab.transform.Find("Text_Attention").gameObject.GetComponent<TMPro.TMP_Text>();
            // Format strings are fetched once; _SetupSingle7Current and _SetupSingle7SeparatedNext
            // insert a bonus name into the first two, and the third is shown as is.
            mCurrentBonusMessage = DSystemMessage.GetMessage(SysMesCurrent);
            mNextBonusMessage = DSystemMessage.GetMessage(SysMesNext);
            mTernimateMessage = DSystemMessage.GetMessage(SysMesTerminate);

            // ボタン制御
            mButtonControl = new CButtonCtr();
            // The button controller is rooted at the enclosing Canvas, and Update drives it every
            // frame.
            mButtonControl.Initialize(mCanvasBase.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
            mButtonControl.AddButton("Skip", prefab.transform.Find("Btn_Back_Horizontal").gameObject, _HandleSkip);
            // 何もせずに押せるようにボタン追加
            mCanvasBase.Find("TouchScreen").gameObject.GetComponent<Button>().onClick.AddListener(_OnTouchScreen);

            // 緊急対応。下画面タップ
            mFullscreenButtonTop = prefab.transform.Find("TouchScreen")?.gameObject.GetComponent<Button>();
            mFullscreenButtonTop?.onClick.AddListener(_OnTouchScreen);
            _SetTopFullscreenButton(true);


            // The attention text starts fully transparent; _FadeinAttention brings it in after the
            // cut-in.
            mAttention.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            // Reset to the first entry before the sequence starts; TaskLoginBonus advances it
            // after each bonus.
            mCurrentProcLoginBonus = 0;
            mAnimation = new CAnimation(prefab.GetComponent<Animator>());

            // Launched last, once every field used by the tasks has been assigned.
            StartCoroutine(TaskLoginBonus());
        }

        /// <summary>
        /// Only the first press plays the sound and sets the flag; later presses do nothing until
        /// the flag is reset after the current bonus.
        /// </summary>
        private void _HandleSkip(CButton button)
        {
            if (!mHandleButtonSkip)
            {
                mHandleButtonSkip = true;
                CSound.PlaySE(CSnddef.SE_OK);
            }
        }

        /// <summary>
        /// Both touch buttons share this handler, so a tap anywhere just raises the flag.
        /// </summary>
        private void _OnTouchScreen()
        {
            mHandleTouch = true;
        }

        /// <summary>
        /// Reads and clears the tap flag, so each tap is consumed by a single wait loop.
        /// </summary>
        private bool _IsTouchScreen()
        {
            bool sw = mHandleTouch;
            mHandleTouch = false;
            return sw;
        }

        /// <summary>
        /// Null-conditional because Start returns early without creating the controller when no
        /// bonus exists.
        /// </summary>
        private void Update()
        {
            mButtonControl?.Update();
        }

        /// <summary>
        /// Stops any voice still playing when the scene object is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _StopVoice();
        }

        /// <summary>
        /// The voice pack comes from the first setting ID of the character, or of the heroine when
        /// no character ID is set. Nothing plays when neither yields a pack ID or the chosen voice
        /// ID is empty. The new handle is stored in mVoiceHandle.
        /// </summary>
        private void _PlayVoice(DLoginBonusGroupData loginBonusGroupData, CGameVoice.Category category)
        {
            string voCueSheet = "";

            // A character ID takes precedence over a heroine ID; the heroine lookup is used only
            // when the character ID is empty.
            if (string.IsNullOrEmpty(loginBonusGroupData.m_sCharaID))
            {
                if(!string.IsNullOrEmpty(loginBonusGroupData.m_sHeroineID))
                {
                    voCueSheet = DHeroineSetting.GetData(DHeroine.GetData(loginBonusGroupData.m_sHeroineID).m_sHeroineSetID[0]).m_sVoPackID;
                }
            }
            else
            {
                voCueSheet = DCharacterSetting.GetData(DCharacter.GetData(loginBonusGroupData.m_sCharaID).m_sCharaSetID[0]).m_sVoPackID;
            }

            if (!string.IsNullOrEmpty(voCueSheet))
            {
                string voice = "";
                switch (category)
                {
                    case CGameVoice.Category.login_greeting:
                        // NULLデータが含まれている場合がるのでNULLにはランダムで当たらないようみはからっている
                        List<string> greeting_voice_list = new List<string>(loginBonusGroupData.m_sGreetingVoice);
                        // Empty entries are dropped first so the random pick can only land on a
                        // real voice ID; with none left, voice stays empty.
                        greeting_voice_list.RemoveAll((a) => string.IsNullOrEmpty(a));
                        if (greeting_voice_list.Count > 0)
                        {
                            // Next(0, Count) returns 0..Count-1, covering every remaining entry.
                            voice = greeting_voice_list[mRandom.Next(0, greeting_voice_list.Count)];
                        }
                        break;
                    case CGameVoice.Category.login_reward:
                        voice = loginBonusGroupData.m_sRewardVoice;
                        break;
                    case CGameVoice.Category.login_notice:
                        voice = loginBonusGroupData.m_sNextVoice;
                        break;
                }

                if (!string.IsNullOrEmpty(voice))
                {
                    // The third argument is the pack file from GetVoiceCueSheet, which may be
                    // empty when the voice has no data.
                    mVoiceHandle = CGameVoice.PlayFile(voCueSheet, voice, GetVoiceCueSheet(voice));
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly; the handle is always reset to INVALID_HANDLE.
        /// </summary>
        private void _StopVoice()
        {
            if (mVoiceHandle != CGameVoice.INVALID_HANDLE)
            {
                CGameVoice.Stop(mVoiceHandle);
            }

            mVoiceHandle = CGameVoice.INVALID_HANDLE;
        }

            /// <summary>
            /// Finishes at once when no voice is active; otherwise it yields each frame until
            /// playback ends.
            /// </summary>
            private IEnumerator _WaitVoice()
        {
            if (mVoiceHandle == CGameVoice.INVALID_HANDLE)
            {
                yield break;
            }

            yield return new WaitWhile(()=> CGameVoice.IsPlaying(mVoiceHandle));
        }

        /// <summary>
        /// Decides whether to fade out after the current bonus: no fade after the last entry, and
        /// none before a Total entry, which opens its window over the current screen.
        /// </summary>
        private bool IsNextLoginBounsNeedFade()
        {
            if(mCurrentProcLoginBonus >= mAvailableLoginBonus.Count - 1)
            {
                return false;
            }

            // Index mCurrentProcLoginBonus + 1 is in range here because the check above returned
            // for the last entry.
            if(mAvailableLoginBonus[mCurrentProcLoginBonus +1].mDisplayType == LoginBonusData.DisplayType.Total)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the pack file of the first main data entry for the voice ID, or an empty string
        /// when the ID is unknown or has no main data.
        /// </summary>
        public static string GetVoiceCueSheet(string voice_id)
        {
            DCharacterVoiceData data = DCharacterVoice.GetData(voice_id);
            if (data == null)
            {
                return "";
            }

            if(data.m_MainData.Length == 0)
            {
                return "";
            }

            return data.m_MainData[0].m_sPackFile;
        }
        /// <summary>
        /// Main sequence: cut-in, attention fade, then each bonus in list order, and finally the
        /// follow-up notifications and the home scene.
        /// </summary>
        private IEnumerator TaskLoginBonus()
        {
            // Blocks for the cut-in's fixed two seconds before any bonus is set up.
            yield return TaskLoginBonusCutin();
            // Started without waiting, so the attention text fades in while the first bonus
            // appears.
            StartCoroutine(_FadeinAttention());
            mCutin?.SetActive(false);
            foreach (var loginBonus in mAvailableLoginBonus)
            {
                // Black on the first pass, white afterwards, because mFadeColor is changed right
                // after this call.
                CFade.FadeIn(mFadeColor, 0.2f);
                mFadeColor = Color.white;

                // Each case waits for the whole per-layout task; a display type not listed here
                // shows nothing for that entry, but the loop still advances.
                switch (loginBonus.mDisplayType)
                {
                    case LoginBonusData.DisplayType.Single7:
                        yield return TaskSingle7LoginBonus(loginBonus);
                        break;
                    case LoginBonusData.DisplayType.Multi7:
                        yield return TaskMulti7LoginBonus(loginBonus);
                        break;
                    case LoginBonusData.DisplayType.Multi7_WithoutChara:
                        yield return TaskMulti7withoutCharaLoginBonus(loginBonus);
                        break;
                    case LoginBonusData.DisplayType.Multi5_WithoutChara:
                        yield return TaskMulti5withoutCharaLoginBonus(loginBonus);
                        break;
                    case LoginBonusData.DisplayType.Event:
                        yield return TaskEventSingleLoginBonus(loginBonus);
                        break;
                    case LoginBonusData.DisplayType.Total:
                        yield return TaskTotalLoginBonus(loginBonus);
                        break;
                }

                if (IsNextLoginBounsNeedFade())
                {
                    // Fades out in white, which is the same colour the next iteration fades in
                    // from.
                    CFade.FadeOut(mFadeColor, 0.2f);
                    yield return new WaitUntil(() => CFade.IsEnd());
                }

                // Skip and touch state belongs to a single bonus, so it is cleared before the next
                // one starts.
                mHandleButtonSkip = false;
                mHandleTouchSkip = false;
                _SetTopFullscreenButton(true);
                // Keeps the index in step with the foreach, so helpers reading
                // mAvailableLoginBonus[mCurrentProcLoginBonus] see the next entry.
                mCurrentProcLoginBonus++;
                _StopVoice();
            }
            // The list is cleared only after every entry is shown, so HasLoginBonus reloads from
            // disk next time.
            mLoginBonusIsRunning = false;
            mAvailableLoginBonus.Clear();

            // Friend point receipt takes priority; the removal notice and mission notifications
            // run only when it is absent.
            if (CFriendPointReceive.IsExist())
            {
                CFriendPointReceive.Open(); // シーン遷移が終わりまで掛かる
            }
            else
            {
                if (CEventRemoveNotification.HasRemoveCharacter())
                {
                    CEventRemoveNotification.Open(); // 脱落通知が存在する
                }
                CMissionNotifyManager.Active();
            }

            // The title BGM is requested and the home top scene set up after the follow-up dialogs
            // have been opened.
            CSound.PlayBGM(0, CSnddef.BGM_TITLE);
            CHomeTop.SceneSetting();
        }

        /// <summary>
        /// Ends after waitTime seconds of Time.time, on the skip button, or on a tap. A tap also
        /// sets mHandleTouchSkip; the skip button does not.
        /// </summary>
        private IEnumerator _KeyOrWait(float waitTime)
        {
            float startTime = Time.time;
            while (Time.time - startTime < waitTime)
            {
                if (mHandleButtonSkip)
                {
                    break;
                }
                if (_IsTouchScreen())
                {
                    mHandleTouchSkip = true;
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// With a voice active it returns only once the handle is reset: either playback ended, or
        /// a tap or the skip button stopped it. waitTime is used only when no voice is active, by
        /// falling back to _KeyOrWait.
        /// </summary>
        private IEnumerator _KeyOrVoice(float waitTime = 0.0f)
        {
            // Checked once on entry; with no voice and the default 0 waitTime, _KeyOrWait returns
            // after at most one check.
            if (mVoiceHandle != CGameVoice.INVALID_HANDLE)
            {
                while (mVoiceHandle != CGameVoice.INVALID_HANDLE)
                {
                    if (!CGameVoice.IsPlaying(mVoiceHandle))
                    {
                        mVoiceHandle = CGameVoice.INVALID_HANDLE;
                    }
                    // REVIEW: 停止とスキップの扱いは現行コードに従っているが、適切にメソッド分けなりして処理を分けた方が可視性が上がるかもしれない
                    bool touch = _IsTouchScreen();
                    // Because the skip flag stays latched, a skip during a voice stops it on the
                    // first frame; only a tap also marks mHandleTouchSkip.
                    if (touch || mHandleButtonSkip)
                    {
                        if(touch)
                        {
                            mHandleTouchSkip = true;
                        }
                        CGameVoice.Stop(mVoiceHandle);
                        mVoiceHandle = CGameVoice.INVALID_HANDLE;
                    }
                    yield return null;
                }
            }
            else
            {
                yield return _KeyOrWait(waitTime);
            }
        }

        /// <summary>
        /// Waits with no time limit until the skip button or a tap. It is used at the end of a
        /// bonus so the player confirms before moving on.
        /// </summary>
        private IEnumerator _KeyWait()
        {
            while (true)
            {
                if (mHandleButtonSkip)
                {
                    break;
                }

                // REVIEW: 停止とスキップの扱いは現行コードに従っているが、適切にメソッド分けなりして処理を分けた方が可視性が上がるかもしれない
                if (_IsTouchScreen())
                {
                    mHandleTouchSkip = true;
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Sixteen frames raise alpha from 1/16 to 1.0 in equal steps.
        /// </summary>
        private IEnumerator _FadeinAttention()
        {
            for (int i = 0; i < 16; i++)
            {
                float alpha = (i + 1) / 16.0f;
                mAttention.color = new Color(1.0f, 1.0f, 1.0f, alpha);

                yield return null;
            }
        }

        /// <summary>
        /// Enlarges today's reward over seven frames, then plays the get effect and sound and holds
        /// for 0.3 seconds. A destroyed or missing root ends it at once.
        /// </summary>
        private IEnumerator _ExtendCurrentBonus(Transform root)
        {
            if (!root)
            {
                yield break;
            }

            // Scale is 1.0 at i = 0 and 1.0 + 6 * 0.25 / 6 = 1.25 at i = 6.
            for (int i = 0; i < 7; ++i)
            {
                float scale = 1.0f + i * 0.25f / 6.0f;
                root.localScale = new Vector3(scale, scale, 1);

                yield return null;
            }
            
            // Expects an Icon_Item_160x160 child on the root; the reward box component on it may
            // be absent, so PlayGet is null-conditional.
            CRewardItemBox itembox = root.Find("Icon_Item_160x160").gameObject.GetComponent<CRewardItemBox>();
            CSound.PlaySE(CSnddef.SE_REWARD);
            itembox?.PlayGet();

            yield return new WaitForSeconds(0.3f);
        }

        /// <summary>
        /// Eases the scale back toward 1 by keeping 80% of the excess each frame, then snaps it to
        /// exactly 1 and holds 0.3 seconds.
        /// </summary>
        private IEnumerator _ShrinkBonus(Transform root)
        {
            if (!root)
            {
                yield break;
            }

            // From 1.25 the excess goes 0.25, 0.2, 0.16 and so on; after eight frames about 0.042
            // remains, which the snap below removes.
            for (int i = 0; i < 8; ++i)
            {
                float scale = root.localScale.x;
                scale = (scale - 1.0f) * 0.8f + 1.0f;
                root.localScale = new Vector3(scale, scale, 1);

                yield return null;
            }
            root.localScale = Vector3.one;
        yield return new WaitForSeconds(0.3f);
        }
        /// <summary>
        /// Event layout: greeting voice, a wait for the voice or three seconds, then the
        /// information window for the current bonus, unless skip was pressed.
        /// </summary>
        private IEnumerator TaskEventSingleLoginBonus(LoginBonusData loginBonus)
        {
            _Setup(loginBonus);
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);

            // _KeyOrVoice ignores its argument while a voice plays, so the three seconds matter
            // only in the fallback branch.
            if (mVoiceHandle != CGameVoice.INVALID_HANDLE)
            {
                yield return _KeyOrVoice(3);
            }
            else
            {
                yield return _KeyOrWait(3.0f);
            }
            if(mHandleButtonSkip)
            {
                yield  break;
            }

            _SetTopFullscreenButton(false);
            // Opens at index mProgress, which is expected to be inside the mLoginBonus list.
            yield return mBonusInformationWindow.Open(this, loginBonus.mLoginBonus[loginBonus.mProgress]);

        }
        /// <summary>
        /// Total layout skips _Setup, so the background, character and texts of the previous bonus
        /// stay visible behind the window.
        /// </summary>
        private IEnumerator TaskTotalLoginBonus(LoginBonusData loginBonus)
        {
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);
            _SetTopFullscreenButton(false);
            yield return mTotalLoginBonusWindow.Open(this, loginBonus, loginBonus.mLoginBonus[loginBonus.mProgress]);
            _StopVoice();
        }

        /// <summary>
        /// The cut-in always lasts exactly two seconds; taps and the skip button are not checked
        /// here.
        /// </summary>
        private IEnumerator TaskLoginBonusCutin()
        {
            CSound.PlaySE(CSnddef.SE_OPEN);
            mCutin?.SetActive(true);
            yield return new WaitForSeconds(2.0f);
        }

        /// <summary>
        /// Shared setup for every layout: background, character bust, title, greeting pick, period
        /// text, then the layout-specific slots, followed by a black fade-in.
        /// </summary>
        private void _Setup(LoginBonusData data)
        {
            // 画像
            string bgurl = data.mLoginBonusGroup.m_sBgImg;
            // An empty background key falls back to the default sprite loaded in Start; otherwise
            // its bundle is opened and the image loaded from the banner folder.
            if(string.IsNullOrEmpty(bgurl))
            {
                mBgImage.sprite = mDefaultLoginbonusBG;
            }
            else
            {
                CheckOpenAssetBundle(bgurl + ".arc");
                mBgImage.gameObject.SetActive(true);
                string url = "Assets/Galvarex/GALVAREX-Banner/LoginBonusImages/" + bgurl + ".png";
                mBgImage.sprite = CResource.LoadSpriteCreate(url, UtDefine.EAssetBundleType.None, 0.5f, 0.5f);
            }

            // キャラ立ち絵
            string charid = data.mLoginBonusGroup.m_sCharaID;
            // Character ID wins when both are set. Having neither hides the bust, and an ID with
            // no data leaves the previous bust in place.
            string heroineid = data.mLoginBonusGroup.m_sHeroineID;
            if (string.IsNullOrEmpty(charid) && string.IsNullOrEmpty(heroineid))
            {
                mChrImage.gameObject.SetActive(false);
            }
            else if(!string.IsNullOrEmpty(charid))
            {
                DCharacterData charadata = DCharacter.GetData(charid);
                if (charadata != null)
                {
                    mChrImage.gameObject.SetActive(true);
                    OpenCharacterImageAssetBundle(charadata, 0);

                    DCharacterSettingData chararSetData = DCharacterSetting.GetData(charadata.m_sCharaSetID[0]);
                    string url = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bustup, charid, 0);
                    mChrImage.sprite = CResource.LoadSpriteCreate(url, UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f);
                }
            }
            else if(heroineid != "")
            {
                DHeroineData heroinedata = DHeroine.GetData(heroineid);
                if(heroinedata!= null)
                {
                    mChrImage.gameObject.SetActive(true);
                    OpenHeroineImageAssetBundle(heroinedata, 0);

                    DHeroineSettingData heroineSetData = DHeroineSetting.GetData(heroinedata.m_sHeroineSetID[0]);
                    string url = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bustup, heroineid, 0);
                    mChrImage.sprite = CResource.LoadSpriteCreate(url, UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f);                }

            }

            // タイトル
            mLoginBonusTitle.text = data.mLoginBonusGroup.m_sName;

            // 起動時ボイス
            mStartupVoice = "";
            // Non-empty greeting IDs only; with none left, mStartupVoice stays empty.
            string[] voice_list = Array.FindAll(data.mLoginBonusGroup.m_sGreetingVoice, s => !string.IsNullOrEmpty(s));
            if (voice_list.Length > 0)
            {
                mStartupVoice = voice_list[mRandom.Next(0, voice_list.Length)];
            }

            // 期間
            DateTime termBegin = CTime.GetDate(data.mLoginBonusGroup.m_sStartDate, DateTime.MinValue);
            // Missing dates fall back to MinValue and MaxValue, giving an open-ended range.
            DateTime termEnd = CTime.GetDate(data.mLoginBonusGroup.m_sEndDate, DateTime.MaxValue);
            // A non-zero day count replaces the fixed dates with a window anchored on today. For
            // example, progress 2 and 7 days start two days before server time and end six days
            // after that start.
            if (data.mLoginBonusGroup.m_iFtGetDay != 0)
            {
                termBegin = CNetworkRequest.serverTime - new TimeSpan(data.mProgress, 0, 0, 0);
                termEnd = termBegin + new TimeSpan(data.mLoginBonusGroup.m_iFtGetDay - 1, 0, 0, 0);
            }
            string beginDate = termBegin.ToString("yyyy/MM/dd");
            string beginTime = termBegin.ToString("HH:mm:ss");
            string endDate = termEnd.ToString("yyyy/MM/dd");
            string endTime = termEnd.ToString("HH:mm:ss");
            // 基本は従来機種用表示
            string description = DSystemMessage.Format(SysMesPeriod, new object[] { termBegin.ToString("yyyy/MM/dd HH:mm:ss"), termEnd.ToString("yyyy/MM/dd HH:mm:ss") });
            // 新機種用
            string eventDescriptionTmpro =
      $"            <align=\"center\"><size=80%>{beginDate} ～ {endDate}</size></align>" +
            "開催期間" +
      $"<align=\"center\"><size=80%>{beginTime}" +
      $"         {endTime}</size></align>" +
            "";


            // The period is shown only when the group's flag is set. Event bonuses use the markup
            // text object, other layouts the formatted message, and the unused text object is
            // cleared.
            if (data.mLoginBonusGroup.m_bTermDispFlag)
            {
                if (data.mDisplayType == LoginBonusData.DisplayType.Event)
                {
                    mPeriodString.text = "";
                    mPeriodStringEvent.text = eventDescriptionTmpro;
                }
                else
                {
                    mPeriodString.text = description;
                    mPeriodStringEvent.text = "";
                }
            }
            else
            {
                mPeriodString.text = "";
                mPeriodStringEvent.text = "";
            }


            // Each setup is told to restart its intro animation, except the Single7, Event and
            // Total setups, which take no restart flag or, for Single7, always receive true.
            switch (data.mDisplayType)
            {
                case LoginBonusData.DisplayType.Single7:
                    _SetupSingle7(data, data.mProgress, true);
                    break;
                case LoginBonusData.DisplayType.Multi7:
                    _SetupMulti7(data, true);
                    break;
                case LoginBonusData.DisplayType.Multi7_WithoutChara:
                    _SetupMulti7withoutChara(data, true);
                    break;
                case LoginBonusData.DisplayType.Multi5_WithoutChara:
                    _SetupMulti5withoutChara(data, true);
                    break;
                case LoginBonusData.DisplayType.Event:
                    _SetupEventSingle(data);
                    break;
                case LoginBonusData.DisplayType.Total:
                    _SetupTotal(data);
                    break;
            }

            // イン
            CFade.FadeIn(Color.black, 0.5f);
        }

        /// <summary>
        /// Places the single event slot from the group's pixel coordinates. A value that fails to
        /// parse stays 0.
        /// </summary>
        private void _SetupEventSingle(LoginBonusData data)
        {
            mAnimation.Play("log_event_01_in");

            // With the origin at the centre, posX 1160 and posY 340 give (200, 200); two
            // unparsable values give (-960, 540).
            int posX = 0;
            int.TryParse(data.mLoginBonusGroup.m_sPosX, out posX);
            int posY = 0;
            int.TryParse(data.mLoginBonusGroup.m_sPosY, out posY);
            Transform bonusRoot = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Event");
            (bonusRoot.transform as RectTransform).anchoredPosition3D = new Vector3(posX - 960, 540 - posY, 0.0f);   // フォーマットは初期位置が(960,540)
            Transform iconItem = bonusRoot.Find("Icon_Item_160x160");
            _SetupEventIcon(iconItem, data.mLoginBonus[0]);
        }

        /// <summary>
        /// Reuses the reward box on the icon if present, resetting it, otherwise adds one; only the
        /// bonus's first reward is drawn.
        /// </summary>
        private void _SetupEventIcon(Transform icon, LoginBonusData.Bonus bonus)
        {
            CRewardItemBox itemBox = icon.gameObject.GetComponent<CRewardItemBox>();
            if (!itemBox)
            {
                itemBox = icon.gameObject.AddComponent<CRewardItemBox>();
            }
            else
            {
                itemBox.Reset();
            }

            _SetIcon(itemBox, bonus.mRewardData[0], bonus.mWrapImageID, bonus.mState);
        }

        /// <summary>
        /// Total entries need no slot setup; their window is filled by TaskTotalLoginBonus.
        /// </summary>
        private void _SetupTotal(LoginBonusData data)
        {

            // ナニもしない



        }
        /// <summary>
        /// Initialises one reward box. Unclaimed bonuses show the opened state and any other state
        /// shows the got state. A wrap image, when set, replaces the real reward icon.
        /// </summary>
        private void _SetIcon(CRewardItemBox itemBox, (DItemRewardData, long) rewardData, string wrapid, LoginBonusData.BonusState state)
        {
            CRewardItemBox.State iconState = state == LoginBonusData.BonusState.NotYet ? CRewardItemBox.State.Opened : CRewardItemBox.State.Got;
            // The asset bundle for the reward type is opened before the box loads its image.
            // Reward types not listed here are left uninitialised.
            if (string.IsNullOrEmpty(wrapid))
            {
                switch (rewardData.Item1.m_eRewardType)
                {
                    case DItemRewardData.RewardType.Item:
                        OpenItemIconAssetBundle(DItemSetting.GetData(rewardData.Item1.m_sItemID));
                        itemBox.InitItem(iconState, rewardData.Item1.m_sItemID, rewardData.Item2, 0);
                        break;
                    case DItemRewardData.RewardType.Character:
                        OpenCharacterImageAssetBundle(DCharacter.GetData(rewardData.Item1.m_sCharaID), 0);
                        itemBox.InitCharacter(iconState, rewardData.Item1.m_sCharaID, 0, 0, false, false);
                        break;
                    case DItemRewardData.RewardType.Fragment:
                        OpenFragmentImageAssetBundle(DFragment.GetData(rewardData.Item1.m_sFragmentID));
                        itemBox.InitFragment(iconState, rewardData.Item1.m_sFragmentID, false, true, true, rewardData.Item2, 0);
                        break;
                    case DItemRewardData.RewardType.IllusionStone:
                        OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(rewardData.Item1.m_sIllsStnID));
                        itemBox.InitStone(iconState, rewardData.Item1.m_sIllsStnID, rewardData.Item2, 0);
                        break;
                }
            }
            else
            {
                CheckOpenAssetBundle(wrapid + ".arc");
                itemBox.InitThumnbnail(iconState, wrapid);
            }

            if (iconState == CRewardItemBox.State.Got)
            {
                itemBox.SetGet(true);
            }
            else
            {
                // Advances an active box's animator by five seconds at once; inactive objects are
                // skipped.
                if(itemBox.gameObject.activeSelf)
                {
                   itemBox.mAnimator?.Update(5.0f);
                }
            }
            // Resets the slot parent's scale, which an earlier extend or shrink on the same reused
            // slot may have changed.
            itemBox.transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// Clones child 0 until the root holds one more child than there are bonuses. It fills the
        /// first Count children, names them bonus:i for later lookups and hides the rest.
        /// </summary>
        private void _SetupMulti5withoutChara(LoginBonusData data, bool restart)
        {
            if (restart)
            {
                mAnimation.Play("log_event_02a_in");
            }

            // 今がなん週目か.
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_5Days_Default");
            int currentActive = data.mProgress;

            // For example, 5 bonuses and 3 children give 5 - 2 = 3 clones, ending with 6 children;
            // a negative value adds none.
            int lackCount = data.mLoginBonus.Count - (root.childCount - 1);
            for (int i = 0; i < lackCount; ++i)
            {
                GameObject newObj = GameObject.Instantiate(root.GetChild(0).gameObject, root);
            }

            int setCount = data.mLoginBonus.Count;
            for (int i = 0; i < data.mLoginBonus.Count; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(true);

                _SetupSingle7Icon(day, data.mLoginBonus[i], i);
                day.name = string.Format("bonus:{0}", i);
            }

            for (int i = setCount; i < root.childCount; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Five-slot layout: greeting, today's reward enlarged, reward voice, total window, then
        /// the next-reward highlight and a final wait. The skip button ends it early at each
        /// checkpoint.
        /// </summary>
        private IEnumerator TaskMulti5withoutCharaLoginBonus(LoginBonusData loginBonus)
        {
            _Setup(loginBonus);
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);

            // The intro clip started by _Setup must finish before the voice wait begins.
            yield return new WaitWhile(()=>mAnimation.IsPlaying());
            yield return _KeyOrVoice();

            if (mHandleButtonSkip)
            {
                yield break;
            }
            _SetupMulti5withoutCharaCurrent();

            // Up to 1.5 seconds for the extend effect. The loop only reads mHandleTouchSkip and
            // does not poll new taps, so it normally runs the full time.
            if (!mHandleTouchSkip)
            {
                float time = Time.time;
                while (Time.time - time < 1.5f)
                {
                    if (mHandleTouchSkip)
                    {
                        break;
                    }
                    yield return null;
                }
            }

            // The reward voice starts after the pause whether or not it was skipped; only the wait
            // for it is skipped.
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_reward);

            if (!mHandleTouchSkip)
            {
                yield return _KeyOrVoice();
            }

            if (mHandleButtonSkip)
            {
                yield break;
            }
            // The shrink runs alongside the window opening instead of blocking it.
            StartCoroutine(_ShrinkBonus(mCanvasBase.Find($"SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_5Days_Default/bonus:{loginBonus.mProgress}/Icon_Bonus")));
            _SetTopFullscreenButton(false);
            yield return mTotalLoginBonusWindow.Open(this, loginBonus, loginBonus.mLoginBonus[loginBonus.mProgress]);
            // Taps during the window must not shorten the next-reward steps, so the touch skip is
            // cleared here.
            mHandleTouchSkip = false; // ウィンドウ入りきる前に出てしまってもスキーャプ無しにする

            _SetupMulti5withoutCharaNext();

            if (mHandleButtonSkip)
            {
                yield break;
            }

            // 1秒待つ
            yield return _KeyOrWait(1.0f);
            // The last wait runs only when neither the skip button nor a tap ended the one-second
            // pause.
            if (!mHandleButtonSkip && !mHandleTouchSkip)
            {
                yield return _KeyWait();
            }
        }
        /// <summary>
        /// Finds today's slot through the bonus:{mProgress} name given in setup and starts its
        /// extend effect without waiting.
        /// </summary>
        private void _SetupMulti5withoutCharaCurrent()
        {
            // 今日分のカードの動きなど
            // 今がなん週目かのデータをもとにサーチ
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_5Days_Default");
            string path = $"bonus:{mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress}/Icon_Bonus";
            Transform target = root.Find(path);
            if (target)
            {
                StartCoroutine(_ExtendCurrentBonus(target));
            }
        }
        /// <summary>
        /// Nothing is highlighted on the last slot unless the bonus repeats.
        /// </summary>
        private void _SetupMulti5withoutCharaNext()
        {
            // For example, with 5 bonuses, progress 4 and no repeat, the method returns here.
            if (mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress == mAvailableLoginBonus[mCurrentProcLoginBonus].mLoginBonus.Count - 1
                && !mAvailableLoginBonus[mCurrentProcLoginBonus].IsRepeat())
            {
                // 来月以降の表示はしない
                return;
            }

            StartCoroutine(_PlayNext("Bonus_5Days_Default"));
        }
        /// <summary>
        /// Monthly layout: greeting, today's reward enlarged alongside the reward voice, total
        /// window, then the notice voice and next highlight. Ends on a wait for a tap or skip.
        /// </summary>
        private IEnumerator TaskMulti7LoginBonus(LoginBonusData loginBonus)
        {
            _Setup(loginBonus);
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);

            yield return new WaitWhile(() => mAnimation.IsPlaying());
            yield return _KeyOrVoice();

            if (mHandleButtonSkip)
            {
                yield break;
            }

            _SetupMulti7Current();
            // 演出待機の間、入りきるように報酬ボイス再生開始
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_reward);

            if (!mHandleTouchSkip)
            {
                yield return _KeyOrVoice();
            }
            if (mHandleButtonSkip)
            {
                yield break;
            }

            StartCoroutine(_ShrinkBonus(mCanvasBase.Find($"SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Monthly/bonus:{loginBonus.mProgress}/Icon_Bonus")));
            _SetTopFullscreenButton(false);
            yield return mTotalLoginBonusWindow.Open(this, loginBonus, loginBonus.mLoginBonus[loginBonus.mProgress]);
            mHandleTouchSkip = false; // ウィンドウ入りきる前に出てしまってもスキーャプ無しにする
            // The notice voice is skipped on the final day, where no next reward is highlighted
            // either.
            if (loginBonus.mProgress != loginBonus.mLoginBonus.Count - 1)
            {
                _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_notice);
            }
            _SetupMulti7Next();

            yield return _KeyWait();
        }

        /// <summary>
        /// Clones child 0 until there is one child per bonus, fills each as bonus:i and hides any
        /// extra children.
        /// </summary>
        private void _SetupMulti7(LoginBonusData data, bool restart)
        {
            if (restart)
            {
                mAnimation.Play("log_monthly_in");
            }
            // 無制限
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Monthly");
            // For example, 30 bonuses with 7 children create 23 clones; with more children than
            // bonuses, nothing is cloned.
            int lackCount = data.mLoginBonus.Count - root.childCount;
            for (int i = 0; i < lackCount; ++i)
            {
                GameObject newObj = GameObject.Instantiate(root.GetChild(0).gameObject, root);
            }

            int setCount = data.mLoginBonus.Count;
            for (int i = 0; i < data.mLoginBonus.Count; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(true);

                _SetupSingle7Icon(day, data.mLoginBonus[i], i);
                day.name = string.Format("bonus:{0}", i);
            }

            for (int i = setCount; i < root.childCount; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same lookup as the other layouts, under the monthly root.
        /// </summary>
        private void _SetupMulti7Current()
        {
            // 今日分のカードの動きなど
            // 今がなん週目かのデータをもとにサーチ
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Monthly");
            string path = $"bonus:{mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress}/Icon_Bonus";
            Transform target = root.Find(path);
            if (target)
            {
                StartCoroutine(_ExtendCurrentBonus(target));
            }
        }

        /// <summary>
        /// Monthly bonuses stop at the last slot, with no repeat check.
        /// </summary>
        private void _SetupMulti7Next()
        {
            if (mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress == mAvailableLoginBonus[mCurrentProcLoginBonus].mLoginBonus.Count - 1)
            {
                // 来月以降の表示はしない
                return;
            }

            StartCoroutine(_PlayNext("Bonus_Monthly"));

        }

        /// <summary>
        /// Seven-slot layout: ensures at least 14 children by cloning child 0, fills one per bonus
        /// and hides the rest.
        /// </summary>
        private void _SetupMulti7withoutChara(LoginBonusData data, bool restart)
        {
            if (restart)
            {
                mAnimation.Play("log_event_03a_in");
            }

            // 今がなん週目か.
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_7Days_Default");
            int currentActive = data.mProgress;

            // 新ロジック（１４園長）
            int lackCount = 14 - root.childCount;
            // Only the first 14 are guaranteed, so more than 14 bonuses would need the prefab to
            // supply the extra children.
            for (int i = 0; i < lackCount; ++i)
            {
                GameObject newObj = GameObject.Instantiate(root.GetChild(0).gameObject, root);
            }

            int setCount = data.mLoginBonus.Count;
            for (int i = 0; i < data.mLoginBonus.Count; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(true);

                _SetupSingle7Icon(day, data.mLoginBonus[i], i);
                day.name = string.Format("bonus:{0}", i);
            }

            for (int i = setCount; i < root.childCount; ++i)
            {
                Transform day = root.GetChild(i);
                day.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same flow as the five-slot task, but with a notice voice before the next highlight and
        /// an extra frame at the end.
        /// </summary>
        private IEnumerator TaskMulti7withoutCharaLoginBonus(LoginBonusData loginBonus)
        {
            _Setup(loginBonus);
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);

            yield return new WaitWhile(() => mAnimation.IsPlaying());
            yield return _KeyOrVoice();

            if (mHandleButtonSkip)
            {
                yield break;
            }

            _SetupMulti7withoutCharaCurrent();

            // As in the five-slot task, this pause reacts only to an earlier touch skip, not to
            // new taps.
            if (!mHandleTouchSkip)
            {
                float time = Time.time;
                while (Time.time - time < 1.5f)
                {
                    if(mHandleTouchSkip)
                    {
                        break;
                    }
                    yield return null;
                }
            }

            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_reward);

            if (!mHandleTouchSkip)
            {
                yield return _KeyOrVoice();
            }

            if (mHandleButtonSkip)
            {
                yield break;
            }
            StartCoroutine(_ShrinkBonus(mCanvasBase.Find($"SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_7Days_Default/bonus:{loginBonus.mProgress}/Icon_Bonus")));
            _SetTopFullscreenButton(false);
            yield return mTotalLoginBonusWindow.Open(this, loginBonus, loginBonus.mLoginBonus[loginBonus.mProgress]);
            mHandleTouchSkip = false; // ウィンドウ入りきる前に出てしまってもスキーャプ無しにする

            if (loginBonus.mProgress != loginBonus.mLoginBonus.Count - 1)
            {
                _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_notice);
            }

            _SetupMulti7withoutCharaNext();
            if (mHandleButtonSkip)
            {
                yield break;
            }
            // 1秒待つ
            yield return _KeyOrWait(1.0f);
            // A skip press during the one-second pause ends the task without the final wait.
            if (!mHandleButtonSkip)
            {
                if (!mHandleTouchSkip)
                {
                    yield return _KeyWait();
                }
                yield return null;
            }
        }

        /// <summary>
        /// Looks up today's slot under the seven-day root by its bonus:{mProgress} name.
        /// </summary>
        private void _SetupMulti7withoutCharaCurrent()
        {
            // 今日分のカードの動きなど
            // 今がなん週目かのデータをもとにサーチ
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_7Days_Default");
            string path = $"bonus:{mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress}/Icon_Bonus";
            Transform target = root.Find(path);
            if (target)
            {
                StartCoroutine(_ExtendCurrentBonus(target));
            }
        }
        /// <summary>
        /// Stops on the final slot, with no repeat check, as for the monthly layout.
        /// </summary>
        private void _SetupMulti7withoutCharaNext()
        {
            if (mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress == mAvailableLoginBonus[mCurrentProcLoginBonus].mLoginBonus.Count - 1)
            {
                // 来月以降の表示はしない
                return;
            }

            StartCoroutine(_PlayNext("Bonus_7Days_Default"));
        }

        /// <summary>
        /// Lays out the seven-day page that contains currentActive: slots are hidden and renamed
        /// "(empty)", then the week's rewards are placed in the slots chosen by mWeeklyTypeDisp.
        /// </summary>
        private void _SetupSingle7(LoginBonusData data, int currentActive, bool restart)
        {
            if (restart)
            {
                mAnimation.Play("log_weekly_in_01");
            }

            // 今がなん週目か.
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Weekly");
            // Integer division picks the page. For example, progress 9 gives week 1, so the page
            // starts at reward index 7.
            int weekCount = currentActive / 7;
            // With 10 rewards that page has 10 - 7 = 3 rewards, shown in slots 0, 4 and 6 as
            // bonus:7 to bonus:9.
            int currentRewardCount = weekCount * 7;                            // 初期インデックス
            int getRewardCount = (data.mLoginBonus.Count - currentRewardCount);// 今週有効報酬数
            // At most seven rewards fit on a page.
            if (getRewardCount > 7)
            {
                getRewardCount = 7;
            }

            // 初期状態
            for (int i = 0; i < root.childCount; ++i)
            {
                // Every child is reset first so slots from an earlier page do not stay visible
                // with old names.
                GameObject obj = root.GetChild(i).gameObject;
                obj.SetActive(false);
                obj.name = "(empty)";
            }

            // 登場分セットアップ
            for (int i = 0; i < mWeeklyTypeDisp[getRewardCount].Length; ++i)
            {
                // Child order follows the slot table, while names carry the absolute reward index
                // that the later lookups use.
                Transform day = root.GetChild(mWeeklyTypeDisp[getRewardCount][i]);
                day.gameObject.SetActive(true);
                _SetupSingle7Icon(day, data.mLoginBonus[currentRewardCount + i], currentRewardCount + i);
                day.name = string.Format("bonus:{0}", currentRewardCount + i);
            }
        }

        // アイコンと上下テキスト
        private void _SetupSingle7Icon(Transform root, LoginBonusData.Bonus bonus, int index)
        {
            // Fills a single day slot: reward icon, set marker, day label and claim mark. Taps are
            // turned off until _PlayNext enables upcoming slots.
            Transform icon = root.Find("Icon_Bonus/Icon_Item_160x160");
            CRewardItemBox itemBox = icon.gameObject.GetComponent<CRewardItemBox>();
            if (!itemBox)
            {
                itemBox = icon.gameObject.AddComponent<CRewardItemBox>();
            }
            else
            { 
                itemBox.Reset();
            }

            // Only the first reward is drawn; extra rewards are signalled by the set marker.
            _SetIcon(itemBox, bonus.mRewardData[0], bonus.mWrapImageID, bonus.mState);

            // セットアイコン表示切り替え
            root.Find("Icon_Set_Bonus").gameObject.SetActive((bonus.mRewardData.Length >= 2) && string.IsNullOrEmpty(bonus.mWrapImageID));

            // 日付テキスト定義
            string text = $"{index + 1}日目";
            // The label is 1-based, so index 0 shows day 1; both label variants get the same text.
            root.Find("Text_Day").gameObject.GetComponent<TMPro.TMP_Text>().text = text;
            root.Find("Text_Day_SP").gameObject.GetComponent<TMPro.TMP_Text>().text = text;

            // 獲得状態復遊レイヤ定義
            if (bonus.mState != LoginBonusData.BonusState.NotYet)
            {
                // For claimed states other than NotYet, the mark image is enabled only when the
                // state is Got.
                icon.Find("Get/Base/Icon").gameObject.GetComponent<Image>().enabled = (bonus.mState == LoginBonusData.BonusState.Got);
            }

            // タップ無効
            Button button = icon.Find("Image").gameObject.GetComponent<Button>();
            // Kept off here because _PlayNext re-enables it to open the detail dialog.
            button.enabled = false;     // ダイアログで必要
            // Blocking raycasts is switched off on the whole slot; _PlayNext turns it back on for
            // future days.
            CanvasGroup grp = root.transform.gameObject.GetComponent<CanvasGroup>();
            if (grp == null)
            {
                grp = root.transform.gameObject.AddComponent<CanvasGroup>();
            }
            grp.blocksRaycasts = false;
        }

        /// <summary>
        /// Weekly layout: greeting, today's reward, reward voice, total window, an optional notice
        /// voice, then either the next highlight or a new page, ending on a wait for input.
        /// </summary>
        private IEnumerator TaskSingle7LoginBonus(LoginBonusData loginBonus)
        {
            _Setup(loginBonus);
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_greeting);

            yield return new WaitWhile(()=>mAnimation.IsPlaying());
            yield return _KeyOrVoice();

            if(mHandleButtonSkip)
            {
                yield break;
            }

            yield return _SetupSingle7Current();
            // 演出待機の間、入りきるように報酬ボイス再生開始
            _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_reward);

            // A touch skip earlier in this bonus skips the wait for the reward voice.
            if (!mHandleTouchSkip)
            {
                yield return _KeyOrVoice();
            }

            if(mHandleButtonSkip)
            {
                yield break;
            }

            _SetTopFullscreenButton(false);
            yield return mTotalLoginBonusWindow.Open(this, loginBonus, loginBonus.mLoginBonus[loginBonus.mProgress]);

            // 情報をボタンで見てるとき報酬ボイスが流れてて次ボイスとかぶるのを避ける
            if(loginBonus.HasNext())
            {
                // Played only when another reward follows, after the window closes, so it does not
                // overlap the reward voice.
                _PlayVoice(loginBonus.mLoginBonusGroup, CGameVoice.Category.login_notice);

                yield return _KeyOrVoice();
                if (mHandleButtonSkip)
                {
                    yield break;
                }
            }

            // False means the page stays the same, so today's slot is shrunk back. True means a
            // new page was built and its intro must finish before the next slot is highlighted.
            if (!_SetupSingle7Next())
            {
                yield return _ShrinkBonus(mCanvasBase.Find($"SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Weekly/bonus:{loginBonus.mProgress}/Icon_Bonus"));
            }
            else
            {
                yield return new WaitWhile(() => mAnimation.IsPlaying());
                _SetupSingle7SeparatedNext();
            }
            yield return _KeyWait();
        }

        /// <summary>
        /// Plays the full-display clip, shows the message with today's reward name, then runs the
        /// extend effect, in the background when a tap already skipped ahead.
        /// </summary>
        private IEnumerator _SetupSingle7Current()
        {
            // 全部出す
            mAnimation.Play("log_weekly_in_02");

            // メッセージ文言
            string message = string.Format(mCurrentBonusMessage, mAvailableLoginBonus[mCurrentProcLoginBonus].GetBonusNameForDisplay(mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress));
            // The format string is the current-bonus message, filled with the display name for
            // today's progress.
            mMessageWindow.text = message;

            // 今日分のカードの動きなど
            // 今がなん週目かのデータをもとにサーチ
            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/Bonus_Weekly");
            string path = $"bonus:{mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress}/Icon_Bonus";
            Transform target = root.Find(path);
            if (target)
            {
                // After a touch skip the enlarge runs without blocking, so the task moves on at
                // once.
                if (mHandleTouchSkip)
                {
                    StartCoroutine(_ExtendCurrentBonus(target));
                }
                else
                {
                    yield return _ExtendCurrentBonus(target);
                }
            }
        }

        // 継続しているか
        private bool _SetupSingle7Next()
        {
            // Returns true only when today was the last slot on its page and a new page was laid
            // out for the next progress. Otherwise it highlights the next slot on this page or
            // shows the end message and returns false.
            if (mAvailableLoginBonus[mCurrentProcLoginBonus].HasNext())
            {
                // Remainder 6 marks the seventh slot of a page, for example progress 6 or 13.
                if (mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress % 7 == 6)
                {
                    int newProgress = mAvailableLoginBonus[mCurrentProcLoginBonus].NormalizeNextProgress();
                    // A next progress of 0 means the sequence wrapped, so every reward is marked
                    // NotYet again before the first page is rebuilt.
                    if (newProgress == 0)
                    {
                        foreach (var item in mAvailableLoginBonus[mCurrentProcLoginBonus].mLoginBonus)
                        {
                            item.mState = LoginBonusData.BonusState.NotYet;
                        }
                    }

                    // Rebuilds the layout on the page of the next progress and replays its intro.
                    _SetupSingle7(mAvailableLoginBonus[mCurrentProcLoginBonus], newProgress, true);
                    return true;
                }

                // The next reward is on the current page, so it is highlighted in place.
                _SetupSingle7SeparatedNext();
            }
            else
            {
                // No next reward: the end message is shown instead of a highlight.
                mAnimation.Play("log_weekly_in_02");
                mMessageWindow.text = mTernimateMessage;
            }
            return false;
        }

        /// <summary>
        /// Shows the next-bonus message for the normalized next progress and starts the delayed
        /// highlight of that slot.
        /// </summary>
        private void _SetupSingle7SeparatedNext()
        {
            mAnimation.Play("log_weekly_in_02");

            // メッセージ文言
            string message = string.Format(mNextBonusMessage, mAvailableLoginBonus[mCurrentProcLoginBonus].GetBonusNameForDisplay(mAvailableLoginBonus[mCurrentProcLoginBonus].NormalizeNextProgress()));
            mMessageWindow.text = message;
            StartCoroutine(_PlayNext("Bonus_Weekly"));
        }

        /// <summary>
        /// After a one-second delay, unless a tap skipped ahead, plays the next-reward effect on
        /// the slot for the next progress. It then enables detail taps on that slot and every
        /// following one found by name.
        /// </summary>
        private IEnumerator _PlayNext(string node)
        {
            // The loop polls mHandleTouchSkip each frame and leaves without highlighting if it
            // becomes set.
            float time = Time.time + 1.0f;
            while (Time.time < time)
            {
                if(mHandleTouchSkip)
                {
                    yield break;
                }
                yield return null;
            }

            // Checked again after the loop for a skip raised on the final frame.
            if(mHandleTouchSkip)
            {
                yield break;
            }

            Transform root = mCanvasBase.Find("SafeArea/Object_Login_Bonus/Content_Bonus/" + node);
            // Slot names use the normalized next progress, which may wrap back to 0.
            int currentActive = mAvailableLoginBonus[mCurrentProcLoginBonus].NormalizeNextProgress();
            string path = $"bonus:{currentActive}/Icon_Bonus/Icon_Item_160x160";
            Transform target = root.Find(path);
            if (target)
            {
                target.gameObject.GetComponent<CRewardItemBox>()?.PlayNext();
                CSound.PlaySE(CSnddef.SE_SELECT);
            }

            // Walks bonus:N upward from the next slot until a name is not found, so only
            // consecutive named slots become tappable.
            int loopCount = 0;
            while (true)
            {
                string path2 = $"bonus:{currentActive + loopCount}/Icon_Bonus/Icon_Item_160x160/Image";
                Button button = root.Find(path2)?.gameObject.GetComponent<Button>();
                if (button == null)
                {
                    break;
                }

                button.enabled = true;
                button.onClick.RemoveAllListeners();
                // Detail index counts on from today: progress 3 gives 4, 5, 6 for loops 0 to 2;
                // the handler wraps it by the reward count.
                int show_index = loopCount + mAvailableLoginBonus[mCurrentProcLoginBonus].mProgress + 1;
                // Each lambda captures its own show_index, but it reads the bonus entry through
                // mCurrentProcLoginBonus only when the button is clicked.
                button.onClick.AddListener(() => { _OnNextDetail(mAvailableLoginBonus[mCurrentProcLoginBonus], show_index); });

                // Restores raycasts that _SetupSingle7Icon turned off, so the re-enabled button
                // can receive taps.
                CanvasGroup grp = root.Find($"bonus:{currentActive+loopCount}").gameObject.GetComponent<CanvasGroup>();
                if(grp != null)
                {
                    grp.blocksRaycasts = true;
                }


                loopCount++;
            }
        }
        /// <summary>
        /// Opens the information window for a reward and logs the index and count.
        /// </summary>
        private void _OnNextDetail(LoginBonusData loginBonus, int progress)
        {
            Debug.Log($"{progress}/{loginBonus.mLoginBonus.Count}");
            // The modulo maps indices past the end back into range. For example, index 8 with 7
            // rewards opens reward 1.
            StartCoroutine(mBonusInformationWindow.Open(this, loginBonus.mLoginBonus[progress % loginBonus.mLoginBonus.Count]));
        }
    }
}
