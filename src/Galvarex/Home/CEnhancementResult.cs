/*
 * Shows the outcome of a character level-up, skill level-up, rebuild or EX rebuild on one prefab
 * and drives its animations, experience gauge, voice scene and follow-up offers. Each Init method
 * picks the in, stay and out animations, updates the stored parameters in CEnhancementCharacters
 * and fills the UI through SetUI. For a character result, SetExpGaugeUI turns the before and after
 * snapshots into a list of gauge segments, and UpdateGauge plays them one frame at a time. Offers
 * for rebuild, EX rebuild or another character upgrade open in a CDialog. Callers poll IsModeNone
 * and the IsGoTo flags to learn when the screen closed and where to go next.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Galvarex.MD;
using SelbeDex;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.Adv;

namespace Galvarex.Home
{
    /// <summary>
    /// Result screen for the four upgrade kinds. An Init method must run before Open, then Update
    /// steps through OPEN, STAY or STAY_CHR, an optional DIALOG, and OUT until the mode returns to
    /// NONE.
    /// </summary>
    public class CEnhancementResult : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever Init method ran. It selects the SetUI branch, the stay mode and the
        /// dialogs that can appear.
        /// </summary>
        private enum TYPE
        {
            CHARA,
            SKILL,
            REBUILD,
            EX_REBUILD,
        }

        /// <summary>
        /// NONE covers both the time before Open and the time after closing, which IsModeNone
        /// reports to callers.
        /// </summary>
        private enum MODE
        {
            NONE,
            OPEN,
            STAY_CHR,
            STAY,
            DIALOG,
            OUT,
        }

        //----------

        public class CharaParam
        {
            /// <summary>
            /// Compared with "l_success" and "m_success" in InitCharacter. Any other value gets the
            /// first animation set.
            /// </summary>
            public string m_strID;
            public string m_strSuccess;
        }

        /// <summary>
        /// The constructor allocates two limit levels, shown as before and after, so both read 0
        /// until they are set.
        /// </summary>
        public class RebuildParam
        {
            public string m_strID;
            /// <summary>
            /// Rebuild count before this rebuild. SetRebuildUI adds one to get the count after it.
            /// </summary>
            public int m_RebuildLevel;
            public int[] m_LimitLevel;

            public RebuildParam()
            {
                m_LimitLevel = new int[2];
            }
        }

        /// <summary>
        /// Both skill IDs must end in a two-digit level, which SetSkillUI and Update parse.
        /// </summary>
        public class SkillParam
        {
            public string m_strID;
            public string m_strSkillGroupID;
            public string m_strBeforeID;
            public string m_strAfterID;
            public bool m_bOverWrite;
            public int m_OverWrite;
        }

        //----------

        private TYPE m_Type;
        private MODE m_Mode;
        /// <summary>
        /// Sub-state stepped by UpdateGauge. OPEN sets it to START, and it returns to NONE when the
        /// gauge is done.
        /// </summary>
        private GAUGE_MODE m_GaugeMode;
        /// <summary>
        /// Index into m_lstGauge of the segment being filled.
        /// </summary>
        private int m_GaugeCount;
        /// <summary>
        /// Current experience shown by the gauge.
        /// </summary>
        private float m_NowExp;
        /// <summary>
        /// Final experience, which the gauge never shows as exceeded.
        /// </summary>
        private float m_AfterExp;
        /// <summary>
        /// Frames one segment takes to fill: half the frame rate from CSystem.GetFps.
        /// </summary>
        private int m_GaugeAddFrame;
        private GameObject m_LevelUpEffect;
        private bool m_bTouchSkip;
        private GameObject m_TouchText;
        private TextMeshProUGUI m_txtNextExp;
        private TextMeshProUGUI m_txtAfterLevel;
        private Image m_imgAddGauge;
        private GameObject m_MaxGauge;
        private GameObject m_BaseGauge;
        /// <summary>
        /// Level cap shown after the slash in the level text, taken from the before character's
        /// m_LvMax.
        /// </summary>
        private int m_LevelLimit;
        private GameObject m_VoiceIcon;
        /// <summary>
        /// Set when a character is at both caps, and by the rebuild path in STAY. For character
        /// results, the touch prompt then waits until the voice has stopped.
        /// </summary>
        private bool m_bSkipInValid;
        /// <summary>
        /// Set once the gauge has finished or been skipped. A touch after that either opens an
        /// offer or closes the screen.
        /// </summary>
        private bool m_bGaugeEnd;
        private CharaParam m_CharaParam;
        private RebuildParam m_RebuildParam;
        private RebuildParam m_ExRebuildParam;
        /// <summary>
        /// Set by SetRebuildUI when it finds a newly released active skill. It picks the rebuild
        /// animation set.
        /// </summary>
        private bool m_bRebuildSkillRelease;
        private SkillParam m_SkillParam;
        private string m_strStayAnm;
        private bool m_bInAnmEnd;
        private CAnimation m_WinAnm;
        private CInput m_Input;
        private GameObject m_MenuBtn;
        private CAssetBundleCollectorMonoBehaviour m_AssetBundleManager;
        /// <summary>
        /// Bound shown after each parameter's bonus. It is set only by InitCharacter, the only path
        /// that shows it.
        /// </summary>
        private int PARAMETER_MAX;
        /// <summary>
        /// Opening time from CTime.GetTimeMillis, compared with 1000 in both stay modes.
        /// </summary>
        private uint m_Time;
        /// <summary>
        /// Limits the stop calls of OUT to one frame. It is cleared again when the screen closes.
        /// </summary>
        private bool m_Finalize;
        private CDialog m_Dialog;
        /// <summary>
        /// Set by any cancelled dialog. Only Init clears it, so one cancel turns every later touch
        /// into a close.
        /// </summary>
        private bool m_bDialogCancel;
        /// <summary>
        /// Rebuild offer pending. It is set from the gauge result and cleared when the dialog is
        /// accepted or cancelled.
        /// </summary>
        private bool m_bLevelLimit;
        /// <summary>
        /// The go-to flags are set only when an offer is accepted, read by callers through the
        /// IsGoTo methods, and cleared by Init.
        /// </summary>
        private bool m_bGoToRebuild;
        private bool m_bGoToCharacterEnhancement;
        /// <summary>
        /// EX rebuild offer pending. It is set together with the EX rebuild dialog and cleared when
        /// that dialog is accepted or cancelled.
        /// </summary>
        private bool m_bLevelMax;
        private bool m_bGoToExRebuild;
        /// <summary>
        /// Set when the character is at both its level cap and its EX level cap, which leads to the
        /// OK-only limit notice.
        /// </summary>
        private bool m_bCharacterLimit;

        //----------
        /**
		 * モードが終了か
		 * @param なし
		 * @return 終了ならtrue
		 */
        public bool IsModeOut()
        {
            return (m_Mode == MODE.OUT);
        }

        public bool IsModeNone()
        {
            return (m_Mode == MODE.NONE);
        }

        /// <summary>
        /// True from the frame after Open until a dialog or the out animation takes over.
        /// </summary>
        public bool IsStarted()
        {
            return ((m_Mode == MODE.STAY_CHR) || (m_Mode == MODE.STAY));
        }

        public bool IsGoToRebuild()
        {
            return m_bGoToRebuild;
        }

        public bool IsGoToCharacterEnhancement()
        {
            return m_bGoToCharacterEnhancement;
        }

        public bool IsGoToExRebuild()
        {
            return m_bGoToExRebuild;
        }

        /**
        * 強化結果初期化(キャラ強化用)
        * @param chara_param	[in] キャラパラメーター
        * @param collector	[in] アセットバンドル管理
        * @return なし。
        */
        public void InitCharacter(CharaParam chara_param, CAssetBundleCollectorMonoBehaviour collector)
        {
            // The bound must be set before Init, because Init builds the parameter rows that show
            // it.
            PARAMETER_MAX = CCharacterEnhancement.PARAMETER_MAX;

            m_CharaParam = chara_param;

            m_AssetBundleManager = collector;

            m_Type = TYPE.CHARA;

            string in_name = "";
            string stay_name = "";
            string out_name = "";

            // Both snapshots are read from CCharacterEnhancement's static fields, which must hold
            // this upgrade's before and after state.
            var before = CCharacterEnhancement.m_BeforeCharacter;
            var after = CCharacterEnhancement.m_AfterCharacter;
            // A capped character that still gained experience gets the "max" animation set,
            // whatever its success grade.
            if ((after.m_Lv == after.m_LvMax) && (before.m_Exp < after.m_Exp))
            {
                in_name = "chr_result_str_chara_04_in";
                stay_name = "chr_result_str_chara_04_stay";
                out_name = "chr_result_str_chara_04_out";
            }
            else if(m_CharaParam.m_strSuccess == "l_success")
            {
                in_name = "chr_result_str_chara_03_in";
                stay_name = "chr_result_str_chara_03_stay";
                out_name = "chr_result_str_chara_03_out";
            }
            else if (m_CharaParam.m_strSuccess == "m_success")
            {
                in_name = "chr_result_str_chara_02_in";
                stay_name = "chr_result_str_chara_02_stay";
                out_name = "chr_result_str_chara_02_out";
            }
            else
            {
                // Any other success value, including null, falls through to set 01.
                in_name = "chr_result_str_chara_01_in";
                stay_name = "chr_result_str_chara_01_stay";
                out_name = "chr_result_str_chara_01_out";
            }

            // Slots 0, 1 and 2 hold the in, stay and out animations that Update plays with
            // PlayIndex.
            m_WinAnm = new CAnimation(GetComponent<Animator>());
            m_WinAnm.SetIndex(0, in_name);
            m_WinAnm.SetIndex(1, stay_name);
            m_WinAnm.SetIndex(2, out_name);

            Init();
            // This must come after Init, because SetCharaUI reads the result parameters before
            // they are advanced.
            CEnhancementCharacters.AfterToNow();

            // The gauge stays idle until OPEN sets START.
            m_GaugeMode = GAUGE_MODE.NONE;
        }

        public void InitSkill(SkillParam skill_param, CAssetBundleCollectorMonoBehaviour collector)
        {
            m_SkillParam = skill_param;

            m_AssetBundleManager = collector;

            m_Type = TYPE.SKILL;

            // The skill result always uses the single skill animation set, whatever the level
            // reached.
            m_WinAnm = new CAnimation(GetComponent<Animator>());
            m_WinAnm.SetIndex(0, "chr_result_str_skill_01_in");
            m_WinAnm.SetIndex(1, "chr_result_str_skill_01_stay");
            m_WinAnm.SetIndex(2, "chr_result_str_skill_01_out");

            Init();
        }

        public void InitRebuild(RebuildParam rebuild_param, CAssetBundleCollectorMonoBehaviour collector)
        {
            m_RebuildParam = rebuild_param;

            m_AssetBundleManager = collector;

            m_Type = TYPE.REBUILD;

            // The stored parameter is fetched, advanced by RebuildExec and written back with
            // OverwriteParam, all before Init builds the UI.
            CEnhancementCharacters.CParameter temp_param = CEnhancementCharacters.GetParam(m_RebuildParam.m_strID);
            temp_param.RebuildExec();
            CEnhancementCharacters.OverwriteParam(temp_param);

            // Init runs SetUI, which sets m_bRebuildSkillRelease, so it must come before the
            // animation choice below.
            Init();

            m_WinAnm = new CAnimation(GetComponent<Animator>());
            if(m_bRebuildSkillRelease)
            {
                m_WinAnm.SetIndex(0, "chr_result_rebuild_01_in");
                m_WinAnm.SetIndex(1, "chr_result_str_rebuild_01_stay");
                m_WinAnm.SetIndex(2, "chr_result_str_rebuild_01_out");
            }
            else
            {
                m_WinAnm.SetIndex(0, "chr_result_str_rebuild_02_in");
                m_WinAnm.SetIndex(1, "chr_result_str_rebuild_02_stay");
                m_WinAnm.SetIndex(2, "chr_result_str_rebuild_02_out");
            }

            // At the end, the stored parameters are replaced with the after character's snapshot.
            CEnhancementCharacters.SetParam(CCharacterEnhancement.m_AfterCharacter);
        }

        public void InitExRebuild(RebuildParam ex_rebuild_param, CAssetBundleCollectorMonoBehaviour collector)
        {
            m_ExRebuildParam = ex_rebuild_param;

            m_AssetBundleManager = collector;

            m_Type = TYPE.EX_REBUILD;

            // Unlike a rebuild, an EX rebuild stores the after snapshot before Init, so the
            // GetLevelLimit call in SetExRebuildUI reads the parameters stored here.
            CEnhancementCharacters.SetParam(CCharacterEnhancement.m_AfterCharacter);

            m_WinAnm = new CAnimation(GetComponent<Animator>());
            m_WinAnm.SetIndex(0, "chr_result_str_ex_rebuild_01_in");
            m_WinAnm.SetIndex(1, "chr_result_str_ex_rebuild_01_stay");
            m_WinAnm.SetIndex(2, "chr_result_str_ex_rebuild_01_out");

            Init();
        }

        private void Init()
        {
            int idx = 0;

            // The menu button canvas is looked up among the Home scene's root objects. It is
            // hidden while the result is open and shown again on close.
            Scene scene = SceneManager.GetSceneByName("Home");
            GameObject[] objs = scene.GetRootGameObjects();
            for (idx = 0; idx < objs.Length; idx++)
            {
                if (objs[idx].name == "Canvas_MenuBtn")
                {
                    m_MenuBtn = objs[idx];
                    break;
                }
            }

            scene = SceneManager.GetSceneByName(gameObject.scene.name);
            foreach (GameObject obj in scene.GetRootGameObjects())
            {
                if (obj.name == "Canvas") break;
            }

            // The touch prompt and the voice icon start hidden, and Update shows them when they
            // apply.
            m_TouchText = transform.Find("Contents_R/Base/Results/Img_Txt_Next").gameObject;
            m_TouchText.SetActive(false);

            m_VoiceIcon = transform.Find("Contents_L/Image/Voice_Icon").gameObject;
            m_VoiceIcon.SetActive(false);

            // Per-result flags are reset here, so an instance reused for another result does not
            // keep old offers or go-to flags.
            m_bTouchSkip = false;
            m_bGaugeEnd = false;
            m_bDialogCancel = false;
            m_bLevelLimit = false;
            m_bGoToRebuild = false;
            m_bGoToCharacterEnhancement = false;
            m_bLevelMax = false;
            m_bGoToExRebuild = false;
            m_bCharacterLimit = false;

            // SetUI runs after the resets, so any flag it sets survives.
            SetUI();
        }
        /**
		 * 
		 * 制御オンにして表示
		 * @param なし
		 * @return なし
		 */
        public void Open()
        {
            gameObject.SetActive(true);
            // The in animation starts on the next frame Update runs in OPEN.
            m_Mode = MODE.OPEN;
        }

        /**
		 * 
		 * 制御オフにして非表示
		 * @param なし
		 * @return なし
		 */
        public void Close()
        {
            // Close skips the out animation and the stop calls made in OUT. It only restores the
            // menu button and hides the screen.
            m_MenuBtn.SetActive(true);
            gameObject.SetActive(false);
            m_Mode = MODE.NONE;
        }

        // Start is called before the first frame update
        void Start()
        {
            m_Input = new CInput();

            // Sorting is applied one frame later, after the added Canvas exists.
            Canvas canvas = transform.Find("Contents_R").gameObject.AddComponent<Canvas>();

            StartCoroutine(OneFrame(() =>
            {
                // The check covers the object being destroyed during the one-frame wait.
                if (canvas)
                {
                    canvas.overrideSorting = true;
                    CCanvasOrder.SetPriority(canvas, CCanvasOrder.EPriority.Home_Menu_Base);
                }
            }));
        }

        private IEnumerator OneFrame(System.Action callback)
        {
            yield return null;
            callback();
        }

        // Update is called once per frame
        void Update()
        {
            switch (m_Mode)
            {
                case MODE.OPEN:
                    // OPEN lasts one frame. It starts the in animation, resets the per-open flags,
                    // records the time and hides the menu button.
                    m_WinAnm.PlayIndex(0);

                    m_bInAnmEnd = false;
                    m_bSkipInValid = false;
                    m_VoiceHandle = -1;
                    m_Time = CTime.GetTimeMillis();
                    m_MenuBtn.SetActive(false);

                    // The gauge is armed for every kind, but only STAY_CHR ever calls UpdateGauge.
                    m_GaugeMode = GAUGE_MODE.START;

                    // Only character upgrades use the gauge state.
                    m_Mode = (m_Type == TYPE.CHARA) ? MODE.STAY_CHR : MODE.STAY;
                    break;
                case MODE.STAY_CHR:
                    // Input is ignored for the first second after opening, and only while the
                    // scene player is running.
                    if ((CTime.GetTimeMillis() - m_Time) >= 1000 && CAdv.IsPlaying())
                    {
                        // Once the in animation stops, the stay loop starts. m_bInAnmEnd makes
                        // sure this happens only once.
                        if (!m_bInAnmEnd && !m_WinAnm.IsPlaying())
                        {
                            m_bInAnmEnd = true;
                            m_WinAnm.PlayIndex(1);
                        }

                        // A touch is acted on only while the prompt is visible.
                        if (m_TouchText.activeSelf && m_Input.IsTouchStart())
                        {
                            // A touch before the gauge has ended calls UpdateGauge again and again
                            // in this frame until one call returns true, so the final level and
                            // values appear at once.
                            if (!m_bGaugeEnd)
                            {
                                while (false == UpdateGauge());

                                // The limit checks apply only when a level was gained.
                                if (CCharacterEnhancement.m_BeforeCharacter.m_Lv < CCharacterEnhancement.m_AfterCharacter.m_Lv)
                                {
                                    CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_AfterCharacter.m_strID);
                                    // A character already at both its level cap and its EX level
                                    // cap cannot grow further. It gets the "limit reached" dialog
                                    // instead of a rebuild offer.
                                    if ((param.m_CParam.m_ExLv == param.m_CParam.m_ExLvMax) && (param.m_CParam.m_Lv == param.m_CParam.m_LvMax))
                                    {
                                        m_bSkipInValid = true;
                                        m_bCharacterLimit = true;
                                    }
                                    else
                                    {
                                        // Rebuilding is offered only below rebuild level 4. At
                                        // level 4 the dialog below offers EX rebuild instead, if
                                        // EX level is not yet at its maximum.
                                        m_bLevelLimit = (param.m_RebuildLevel < 4) && param.IsLevelLimit();
                                    }
                                }
                                // The break leaves the switch for this frame, so the offers below
                                // wait for the next touch.
                                m_bGaugeEnd = true;
                                break;
                            }
                            else
                            {
                                // Once any dialog has been cancelled, touching again skips the
                                // offers and closes the screen.
                                if (!m_bDialogCancel)
                                {
                                    CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_AfterCharacter.m_strID);
                                    // The EX rebuild check comes before m_bLevelLimit. It reads
                                    // the stored parameters rather than a flag, so it can fire on
                                    // any later touch as long as no dialog has been cancelled.
                                    if ((param.m_CParam.m_Lv == param.m_CParam.m_LvMax) && (param.m_RebuildLevel == 4) && (param.m_CParam.m_ExLv < param.m_CParam.m_ExLvMax))
                                    {
                                        m_Dialog = new CDialog(CDialog.EType.UserString, "レベルが最大になりました", "レベルが最大になったため\nEXリビルドが可能になりました\n\n続けてEXリビルドを行いますか？", null, "EXリビルド", "キャンセル");
                                        m_bLevelMax = true;
                                        m_Mode = MODE.DIALOG;
                                        break;
                                    }
                                    else if (m_bLevelLimit)
                                    {
                                        m_Dialog = new CDialog(CDialog.EType.UserString, "レベルが上限に達しました", "レベルが上限に達したため、\nリビルドが可能になりました\n\n続けてリビルドを行いますか？", null, "リビルド", "キャンセル");
                                        m_Mode = MODE.DIALOG;
                                        break;
                                    }
                                    else if (m_bCharacterLimit)
                                    {
                                        m_Dialog = new CDialog(CDialog.EType.OK, "キャラ強化上限に到達しました", "キャラ強化上限に到達したため、\nこれ以上レベルを強化できません");
                                        m_Mode = MODE.DIALOG;
                                        break;
                                    }
                                }
                                // Reached when no offer applies or after a cancel. The out
                                // animation starts, and OUT finishes closing.
                                if (m_bGaugeEnd)
                                {
                                    m_WinAnm.PlayIndex(2);
                                    m_Mode = MODE.OUT;
                                    break;
                                }
                            }
                        }

                        // Without a touch, the gauge advances one step per frame. The same limit
                        // checks run when it finishes on its own.
                        if (!m_bGaugeEnd && UpdateGauge())
                        {
                            // The gauge finished on its own, so no touch is needed for the checks
                            // below.
                            m_bGaugeEnd = true;
                            if (CCharacterEnhancement.m_BeforeCharacter.m_Lv < CCharacterEnhancement.m_AfterCharacter.m_Lv)
                            {
                                CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_AfterCharacter.m_strID);
                                if ((param.m_CParam.m_ExLv == param.m_CParam.m_ExLvMax) && (param.m_CParam.m_Lv == param.m_CParam.m_LvMax))
                                {
                                    m_bSkipInValid = true;
                                    m_bCharacterLimit = true;
                                }
                                else
                                {
                                    m_bLevelLimit = (param.m_RebuildLevel < 4) && param.IsLevelLimit();
                                }
                            }
                            else
                            {
                                // With no level gained there is no offer to check, so the prompt
                                // appears at once.
                                m_TouchText.SetActive(true);
                            }
                        }

                        // The "next" prompt appears once the voice scene has finished, even if the
                        // gauge is still running.
                        if (!m_TouchText.activeInHierarchy && CAdv.IsEnhanceAdvEnd())
                        {
                            m_TouchText.SetActive(true);
                        }

                        // ボイス再生終了監視
                        if ((m_VoiceHandle != -1) && !CGameVoice.IsPlaying(m_VoiceHandle))
                        {
                            // The handle is cleared, so the icon is hidden and the prompt shown
                            // only once per voice.
                            m_VoiceHandle = -1;
                            m_VoiceIcon.SetActive(false);
                            // m_bSkipInValid is set when the character is fully capped. In that
                            // case the prompt appears only after the voice stops.
                            if (m_bSkipInValid)
                            {
                                m_TouchText.SetActive(true);
                            }
                        }
                    }
                    break;
                case MODE.STAY:
                    // Non-character results share the one-second delay and the scene-player check
                    // with STAY_CHR.
                    if ((CTime.GetTimeMillis() - m_Time) >= 1000 && CAdv.IsPlaying())
                    {
                        // スキップ
                        if (!m_bTouchSkip && m_Input.IsTouchStart())
                        {
                            // The first touch skips the in animation straight to the stay loop.
                            // The break ends the frame, so the same touch is not read again below.
                            m_bTouchSkip = true;
                            m_WinAnm.PlayIndex(1);
                            m_bInAnmEnd = true;
                            break;
                        }
                        // INアニメ終了監視
                        else if (!m_bInAnmEnd && !m_WinAnm.IsPlaying())
                        {
                            // m_bTouchSkip is also set when the in animation ends by itself, so a
                            // later touch is not taken as a skip.
                            m_bInAnmEnd = true;
                            m_bTouchSkip = true;
                            m_WinAnm.PlayIndex(1);
                        }

                        // Advが終了していたら
                        if (CAdv.IsEnhanceAdvEnd())
                        {
                            // While the prompt shows, a touch either opens the upgrade offer after
                            // a rebuild or EX rebuild, or closes the screen.
                            if (m_TouchText.activeSelf)
                            {
                                if (m_Input.IsTouchStart())
                                {
                                    if (!m_bDialogCancel)
                                    {
                                        if (m_Type == TYPE.REBUILD)
                                        {
                                            m_Dialog = new CDialog(CDialog.EType.UserString, "キャラ強化が可能になりました", "リビルドが完了したため\nキャラ強化が可能になりました\n\n続けてキャラ強化を行いますか？", null, "キャラクター強化", "キャンセル");
                                            m_Mode = MODE.DIALOG;
                                        }
                                        else if (m_Type == TYPE.EX_REBUILD)
                                        {
                                            m_Dialog = new CDialog(CDialog.EType.UserString, "キャラ強化が可能になりました", "EXリビルドが完了したため\nキャラ強化が可能になりました\n\n続けてキャラ強化を行いますか？", null, "キャラクター強化", "キャンセル");
                                            m_Mode = MODE.DIALOG;
                                        }
                                    }

                                    // When a dialog was just opened, m_bDialogCancel is still
                                    // false, so the screen stays in DIALOG mode. Other types close
                                    // straight away.
                                    if ((m_bDialogCancel) || (m_Type != TYPE.REBUILD && m_Type != TYPE.EX_REBUILD))
                                    {
                                        // The out animation is slot 2, and OUT waits for it to
                                        // stop.
                                        m_WinAnm.PlayIndex(2);
                                        m_Mode = MODE.OUT;
                                    }
                                }
                            }
                            else
                            {
                                if (m_Type == TYPE.SKILL)
                                {
                                    // A skill ID ends in a two-digit level. This parse throws if
                                    // the last two characters are not digits. Levels 5 and 10 are
                                    // singled out here as well as in SetSkillUI.
                                    switch (int.Parse(m_SkillParam.m_strAfterID.Substring(m_SkillParam.m_strAfterID.Length - 2)))
                                    {
                                        case 5:
                                        case 10:
                                            break;
                                    }
                                }
                                else if (m_Type == TYPE.REBUILD && m_bSkipInValid == false)
                                {
                                    // For a rebuild the flag is only raised here. The prompt below
                                    // is shown for every kind once the voice scene has ended.
                                    m_bSkipInValid = true;
                                }
                                m_TouchText.SetActive(true);
                            }
                        }
                    }
                    break;
                case MODE.DIALOG:
                    // In the dialog, button 5 accepts. Buttons 6 and 0 cancel or dismiss.
                    if (m_Dialog.m_SelectBtn == 5)
                    {
                        // Offers are tried in the order rebuild, EX rebuild, then upgrade after a
                        // rebuild. The first pending flag is cleared and its go-to flag set.
                        if (m_bLevelLimit)
                        {
                            m_bLevelLimit = false;
                            m_bGoToRebuild = true;
                            CSound.PlaySE(10000);
                        }
                        else if (m_bLevelMax)
                        {
                            m_bLevelMax = false;
                            m_bGoToExRebuild = true;
                            CSound.PlaySE(10000);
                        }
                        else if (m_Type == TYPE.REBUILD || m_Type == TYPE.EX_REBUILD)
                        {
                            // DIALOG keeps running every frame while the selection stays 5, so
                            // this check keeps the sound and the flag change to the first frame.
                            if (!m_bGoToCharacterEnhancement)
                            {
                                m_bGoToCharacterEnhancement = true;
                                CSound.PlaySE(10000);
                            }
                        }
                        // Accepting stops the voice and ends the scene player, so the next screen
                        // does not start while they are still playing.
                        if (CAdvVoice.IsPlaying()) { CAdvVoice.Stop(); }
                        if (CAdv.IsPlaying())
                        {
                            // Accepting ends any running voice scene, but the mode stays DIALOG.
                            // Callers read the IsGoTo flags to move on to the next step.
                            CAdv.SetEnd(10);
                        }
                    }
                    else if (m_Dialog.m_SelectBtn == 6 || m_Dialog.m_SelectBtn == 0)
                    {
                        // The dialog reference is dropped. A later offer creates a new dialog
                        // instead of reading this one's button again.
                        m_Dialog = null;
                        m_bDialogCancel = true;

                        // Cancelling a character-upgrade offer clears all three offer flags and
                        // returns to STAY_CHR, where the next touch closes the screen.
                        if (m_bLevelLimit || m_bLevelMax || m_bCharacterLimit)
                        {
                            m_bLevelLimit = false;
                            m_bLevelMax = false;
                            m_bCharacterLimit = false;
                            m_Mode = MODE.STAY_CHR;
                            CSound.PlaySE(10001);
                        }
                        else if(m_Type == TYPE.REBUILD || m_Type == TYPE.EX_REBUILD)
                        {
                            // After a cancelled rebuild or EX rebuild offer, STAY resumes. With
                            // m_bDialogCancel set, the next touch on the prompt closes the screen.
                            m_Mode = MODE.STAY;
                            CSound.PlaySE(10001);
                        }
                    }
                    break;
                case MODE.OUT:
                    // Sounds and the voice scene are stopped only once. After that the screen
                    // waits for the out animation to finish before it hides itself and restores
                    // the menu button.
                    if (!m_Finalize)
                    {
                        // 退出時にリザルトBGMを止める
                        CSound.StopSE(10009);

                        // Any voice and voice scene still running are stopped together with the
                        // sound, and only on the first OUT frame.
                        if (CAdvVoice.IsPlaying()) { CAdvVoice.Stop(); }
                        if (CAdv.IsPlaying())
                        {
                            CAdv.SetEnd(10);
                        }
                        m_Finalize = true;
                    }
                    // The screen closes only after the out animation has stopped.
                    if (!m_WinAnm.IsPlaying())
                    {
                        m_Finalize = false;
                        m_MenuBtn.SetActive(true);
                        gameObject.SetActive(false);
                        m_Mode = MODE.NONE;
                    }
                    break;
            }
        }

        /// <summary>
        /// One gauge segment: the span it fills, the step per frame, the level and parameter totals
        /// shown when it ends, and whether reaching its end is a level-up.
        /// </summary>
        private struct GaugeData
        {
            public float m_StartExp;
            public float m_EndExp;
            public float m_AddExp;
            public bool m_bLevelUp;
            public int m_Level;
            /// <summary>
            /// For the closing segment, this is true when the final level is the cap. The max bar
            /// then lights when the final experience is reached.
            /// </summary>
            public bool m_bLevelLimit;
            /// <summary>
            /// One total per parameter row, indexed like m_lstParamText.
            /// </summary>
            public int[] m_Params;
        }

        /// <summary>
        /// START prepares the first segment, ADD fills a segment, MAX moves on to the next segment
        /// after a level-up, and NONE is idle.
        /// </summary>
        private enum GAUGE_MODE
        {
            NONE,
            START,
            ADD,
            MAX,
        }

        /// <summary>
        /// This method advances the experience gauge by one step. It returns true only on the call
        /// that finishes the animation, and that call also stops the looping gauge sound.
        /// </summary>
        private bool UpdateGauge()
        {
            bool ret = false;
            switch (m_GaugeMode)
            {
                case GAUGE_MODE.START: // 最初
                    // START spends a call of its own: it only loads the start of segment 0 and
                    // starts the gauge sound, which is stopped again when a call returns true.
                    m_GaugeCount = 0;
                    m_NowExp = m_lstGauge[m_GaugeCount].m_StartExp;
                    CSound.PlaySE(10009);
                    m_GaugeMode = GAUGE_MODE.ADD;
                    break;

                case GAUGE_MODE.ADD: // 加算
                    // A touch jumps to the last segment. The level-up effect and highlight are
                    // shown only if the segment in progress was itself a level-up.
                    if (m_Input.IsTouchStart()) // スキップ
                    {
                        // The flag of the segment that was in progress decides the highlight, not
                        // the flag of the last segment jumped to.
                        bool level_up = m_lstGauge[m_GaugeCount].m_bLevelUp;
                        if (level_up)
                        {
                            CSound.PlaySE(10024);
                            m_LevelUpEffect.SetActive(false);
                            m_LevelUpEffect.SetActive(true);
                            m_BaseGauge.SetActive(false);
                        }

                        // The gauge is clamped so it never shows more than the final experience.
                        m_GaugeCount = m_lstGauge.Count - 1;
                        m_NowExp = m_lstGauge[m_GaugeCount].m_EndExp;
                        if (m_AfterExp < m_NowExp) { m_NowExp = m_AfterExp; }

                        // Yellow marks a level gained and white marks none, in both the level text
                        // and the parameter rows.
                        m_txtAfterLevel.text = level_up
                            ? string.Format("<color=#FDE247>{0}</color>/{1}", m_lstGauge[m_GaugeCount].m_Level, m_LevelLimit)
                            : string.Format("<color=#ffffff>{0}</color>/{1}", m_lstGauge[m_GaugeCount].m_Level, m_LevelLimit);

                        for (int i = 0; i < m_lstParamText.Count; i++)
                        {
                            string num = CString.ChangeCommaNumberL(m_lstGauge[m_GaugeCount].m_Params[i]);
                            m_lstParamText[i].text = level_up 
                                ? "<color=#FDE247>" + num + "</color>" 
                                : "<color=#ffffff>" + num + "</color>";
                        }
                    }

                    // After a skip, m_NowExp already sits at the last segment's end or at the
                    // final experience, so adding one more step always ends the gauge in this same
                    // call.
                    var now_gauge = m_lstGauge[m_GaugeCount];
                    // A segment with no gain, such as a level already at its cap, finishes at
                    // once.
                    if (now_gauge.m_AddExp <= 0)
                    {
                        // The bar jumps straight to the final experience, and the max bar shows.
                        m_NowExp = m_AfterExp;
                        m_MaxGauge.SetActive(true);
                        m_GaugeMode = GAUGE_MODE.NONE;
                        ret = true;
                    }
                    else
                    {
                        m_NowExp += now_gauge.m_AddExp;
                        // At the end of a segment: the last segment ends the gauge, while any
                        // other plays a level-up and moves to MAX, which picks the next segment on
                        // the following call.
                        if (m_lstGauge[m_GaugeCount].m_EndExp <= m_NowExp)
                        {
                            m_NowExp = m_lstGauge[m_GaugeCount].m_EndExp;

                            // 最大経験値到達時のLvの表示と経験値の表示を調整する
                            if (m_lstGauge.Count - 1 == m_GaugeCount)
                            {
                                // On the last segment, the max bar shows only if that segment was
                                // itself a level-up.
                                m_MaxGauge.SetActive(now_gauge.m_bLevelUp);
                                if (now_gauge.m_bLevelUp)
                                {
                                    CSound.PlaySE(10024);
                                    m_LevelUpEffect.SetActive(false);
                                    m_LevelUpEffect.SetActive(true);
                                    m_BaseGauge.SetActive(false);

                                    m_txtAfterLevel.text = string.Format("<color=#FDE247>{0}</color>/{1}", now_gauge.m_Level, m_LevelLimit);

                                    for (int i = 0; i < m_lstParamText.Count; i++)
                                    {
                                        string num = CString.ChangeCommaNumberL(now_gauge.m_Params[i]);
                                        m_lstParamText[i].text = "<color=#FDE247>" + num + "</color>";
                                    }
                                }
                                m_GaugeMode = GAUGE_MODE.NONE;
                                ret = true;
                            }
                            else
                            {
                                CSound.PlaySE(10024);
                                m_LevelUpEffect.SetActive(false);
                                m_LevelUpEffect.SetActive(true);
                                m_MaxGauge.SetActive(true);
                                m_BaseGauge.SetActive(false);

                                m_txtAfterLevel.text = string.Format("<color=#FDE247>{0}</color>/{1}", now_gauge.m_Level, m_LevelLimit);

                                for (int i = 0; i < m_lstParamText.Count; i++)
                                {
                                    string num = CString.ChangeCommaNumberL(now_gauge.m_Params[i]);
                                    m_lstParamText[i].text = "<color=#FDE247>" + num + "</color>";
                                }

                                m_GaugeMode = GAUGE_MODE.MAX;
                            }
                        }
                        else if (m_AfterExp < m_NowExp) // 最終結果を超えていたら最大経験値まで一気に上げる
                        {
                            // The max bar shows here only when the final level is the cap.
                            m_NowExp = m_AfterExp;
                            m_MaxGauge.SetActive(now_gauge.m_bLevelLimit);
                            m_GaugeMode = GAUGE_MODE.NONE;
                            ret = true;
                        }

                        // The add bar shows progress inside the current segment. Example: a
                        // segment from 120 to 200 with m_NowExp at 160 fills 40 / 80 = 0.5.
                        float now = m_NowExp - now_gauge.m_StartExp;
                        float max = now_gauge.m_EndExp - now_gauge.m_StartExp;

                        // A zero-width segment shows an empty bar rather than dividing by zero.
                        m_imgAddGauge.fillAmount = (max == 0) ? 0.0f : (now / max);
                    }
                    break;

                case GAUGE_MODE.MAX:
                    m_MaxGauge.SetActive(false);
                    // After the last segment the mode becomes NONE without returning true.
                    m_GaugeCount++;
                    // A MAX step hides the max bar for one call before filling resumes.
                    if (m_lstGauge.Count <= m_GaugeCount)
                    {
                        m_GaugeMode = GAUGE_MODE.NONE;
                    }
                    else
                    {
                        m_GaugeMode = GAUGE_MODE.ADD;
                    }
                    break;

                case GAUGE_MODE.NONE:
                default:
                    break;
            }
            if (ret)
            {
                CSound.StopSE(10009);
            }
            return ret;
        }

        private List<GaugeData> m_lstGauge = new List<GaugeData>();

        //--------

        private List<TextMeshProUGUI> m_lstParamText = new List<TextMeshProUGUI>();

        //--------

        private long m_VoiceHandle = -1;

        //--------

        private void SetUI()
        {
            // The left contents are made fully opaque but hidden.
            transform.Find("Contents_L").gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
            transform.Find("Contents_L").gameObject.SetActive(false);
            if (m_Type == TYPE.CHARA)
            {
                SetCharaUI();
            }
            else if (m_Type == TYPE.SKILL)
            {
                SetSkillUI();
            }
            else if (m_Type == TYPE.REBUILD)
            {
                SetRebuildUI();
            }
            else if (m_Type == TYPE.EX_REBUILD)
            {
                SetExRebuildUI();
            }
        }

        private void SetCharaUI()
        {
            var before = CCharacterEnhancement.m_BeforeCharacter;
            var after = CCharacterEnhancement.m_AfterCharacter;
            // The voice category depends on the level gained: none gives "joining", reaching 100
            // gives "level max", and anything else gives "level up".
            if ((before.m_Lv - after.m_Lv) == 0)
            {
                CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.joining);
            }
            else if ((after.m_Lv == 100))
            {
                CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.chara_level_max);
            }
            else
            {
                CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.chara_level_up);
            }

            Transform t = transform.Find("Contents_R/Base/Results");

            // ゲットキャラ経験値
            string var = CString.ChangeCommaNumberL(after.m_Exp - before.m_Exp);
            // Gained experience is the after value minus the before value. Example: 1200 before
            // and 3450 after shows 2250.
            t.Find("Contents_01/Img_Txt_Get_Exp/Num_Get_Exp_Num").gameObject.GetComponent<TextMeshProUGUI>().text = var;

            // 次のレベルに到達するのに必要なEXP
            long num = (after.m_NextExp - after.m_Exp);
            // Clamped at 0 so a capped character never shows a negative amount still needed.
            if (num < 0) { num = 0; }
            // Example: next threshold 5000 and experience 3450 show 1550 still needed.
            var = CString.ChangeCommaNumberL(num);
            m_txtNextExp = t.Find("Contents_01/Img_Txt_Next_Exp/Num_Next_Exp_Num").gameObject.GetComponent<TextMeshProUGUI>();
            m_txtNextExp.text = var;

            // パラメータ

            t = t.Find("Contents_02/Content_Paramater");

            // The cap shown is the before character's, and it is used for the after level too.
            int before_lv;
            before_lv = before.m_Lv;
            m_LevelLimit = before.m_LvMax;

            Transform t2 = t.Find("Lv/Base/Content_Status");
            t2.Find("Num_Total_Before").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}/{1}", before_lv, m_LevelLimit);
            m_txtAfterLevel = t2.Find("Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>();
            // The after level text starts at the before level, and the gauge raises it as levels
            // are gained.
            m_txtAfterLevel.text = string.Format("{0}/{1}", before_lv, m_LevelLimit);

            int before_hp, after_hp;
            before_hp = before.m_CurrentHpMax + before.m_EnhancedHp + before.m_IntimacyHp;
            // The after total takes only the enhanced part from the new character. The base and
            // intimacy parts come from the before character.
            after_hp = before.m_CurrentHpMax + after.m_EnhancedHp + before.m_IntimacyHp;
            // SetParamUI gets the before and after totals and the before and after enhanced parts.
            SetParamUI(t.Find("HP/Base/Content_Status"), before_hp, before.m_EnhancedHp, after_hp, after.m_EnhancedHp);
            // The after-total text of each row is kept in m_lstParamText so the gauge can rewrite
            // it. Rows are added in the order HP, physical attack, physical defence, special
            // attack, special defence, matching GaugeData.m_Params.
            m_lstParamText.Add(t.Find("HP/Base/Content_Status/After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>());

            int before_pa, after_pa;
            before_pa = before.m_CurrentPhyAtkMax + before.m_EnhancedPhyAtk + before.m_IntimacyPhyAtk;
            after_pa = before.m_CurrentPhyAtkMax + after.m_EnhancedPhyAtk + before.m_IntimacyPhyAtk;
            SetParamUI(t.Find("Physical_Atk/Base/Content_Status"), before_pa, before.m_EnhancedPhyAtk, after_pa, after.m_EnhancedPhyAtk);
            m_lstParamText.Add(t.Find("Physical_Atk/Base/Content_Status/After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>());

            int before_pd, after_pd;
            before_pd = before.m_CurrentPhyDefMax + before.m_EnhancedPhyDef + before.m_IntimacyPhyDef;
            after_pd = before.m_CurrentPhyDefMax + after.m_EnhancedPhyDef + before.m_IntimacyPhyDef;
            SetParamUI(t.Find("Physical_Def/Base/Content_Status"), before_pd, before.m_EnhancedPhyDef, after_pd, after.m_EnhancedPhyDef);
            m_lstParamText.Add(t.Find("Physical_Def/Base/Content_Status/After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>());

            int before_sa, after_sa;
            before_sa = before.m_CurrentSpeAtkMax + before.m_EnhancedSpeAtk + before.m_IntimacySpeAtk;
            after_sa = before.m_CurrentSpeAtkMax + after.m_EnhancedSpeAtk + before.m_IntimacySpeAtk;
            SetParamUI(t.Find("Special_Atk/Base/Content_Status"), before_sa, before.m_EnhancedSpeAtk, after_sa, after.m_EnhancedSpeAtk);
            m_lstParamText.Add(t.Find("Special_Atk/Base/Content_Status/After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>());

            int before_sd, after_sd;
            before_sd = before.m_CurrentSpeDefMax + before.m_EnhancedSpeDef + before.m_IntimacySpeDef;
            after_sd = before.m_CurrentSpeDefMax + after.m_EnhancedSpeDef + before.m_IntimacySpeDef;
            SetParamUI(t.Find("Special_Def/Base/Content_Status"), before_sd, before.m_EnhancedSpeDef, after_sd, after.m_EnhancedSpeDef);
            m_lstParamText.Add(t.Find("Special_Def/Base/Content_Status/After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>());

            // This must run before SetExpGaugeUI, which reads m_lstResultParam per level.
            CEnhancementCharacters.MakeResultParam(before, after);

            // Gauge segments are built last, after the result parameters exist.
            SetExpGaugeUI();
        }

        private void SetParamUI(Transform t, int before_max, int before_param, int after_max, int after_param)
        {
            // Every bonus is shown against PARAMETER_MAX. Example: a bonus of 120 with a bound of
            // 500 shows (120/500).
            var order_num = CString.ChangeCommaNumber(PARAMETER_MAX);

            var before_num = CString.ChangeCommaNumber(before_max);
            t.Find("Before/Num_Total_Before").gameObject.GetComponent<TextMeshProUGUI>().text = before_num;

            before_num = CString.ChangeCommaNumber(before_param);
            t.Find("Before/Num_Bonus_Before").gameObject.GetComponent<TextMeshProUGUI>().text = "(" + before_num + "/" + order_num + ")";

            var after_num = CString.ChangeCommaNumber(after_max);
            // Only an increase is highlighted in yellow. An equal or lower value stays plain.
            t.Find("After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>().text = (before_max < after_max) ? ("<color=#FDE247>" + after_num + "</color>") : after_num;

            after_num = CString.ChangeCommaNumber(after_param);
            TextMeshProUGUI num = t.Find("After/Num_Bonus_After").gameObject.GetComponent<TextMeshProUGUI>();
            // The bonus text colour is reset to white, since its highlight comes only from
            // rich-text tags.
            num.color = new Color32(255, 255, 255, 255);
            num.text = (before_param < after_param) ? ("(<color=#FDE247>" + after_num + "</color><color=#ffffff>/" + order_num + ")</color>") : ("(" + after_num + "/" + order_num + ")");
        }

        private void SetExpGaugeUI()
        {
            List<int[]> result_param = CEnhancementCharacters.m_lstResultParam;

            var before = CCharacterEnhancement.m_BeforeCharacter;
            var after = CCharacterEnhancement.m_AfterCharacter;

            var isHeroine = (before.m_Heroine != 0);
            // Heroines read their thresholds from DHeroineLevel by level number, while others use
            // their own experience table, which is not looked up for heroines.
            var tbl = isHeroine ? null : DCharacterExp.GetData(before.m_Data.m_sCharaExpID);
            var expArray = tbl?.m_lExp;

            float gain_exp = after.m_Exp - before.m_Exp;
            float before_exp = before.m_Exp;
            m_AfterExp = before_exp + gain_exp;

            m_GaugeAddFrame = CSystem.GetFps() / 2;

            m_lstGauge.Clear();

            // One gauge segment is built for every level from the starting level up to and
            // including the final one. The list therefore always holds (after level - before level
            // + 1) entries.
            for (int i = before.m_Lv; i < after.m_Lv + 1; i++)
            {
                // s is where the current level starts and e is where the next level starts.
                // Together they bound the segment for level i.
                float s, e;
                if (isHeroine)
                {
                    var tbl_level = DHeroineLevel.GetData(i.ToString());
                    // A heroine level with no row is treated as needing 0 experience.
                    s = tbl_level == null ? 0 : tbl_level.m_lReqExp;
                    // e comes from the row of the next level.
                    var index = i + 1;
                    tbl_level = DHeroineLevel.GetData(index.ToString());
                    e = tbl_level == null ? 0 : tbl_level.m_lReqExp;
                }
                else
                {
                    // A non-heroine table is indexed from level 1 at entry 0. For the top level
                    // the end threshold becomes 0, so that segment can never count as a level-up.
                    s = expArray[i - 1];
                    // A non-heroine's table position i holds the threshold of level i + 1.
                    e = (expArray.Length <= i) ? 0 : expArray[i];
                }

                var now_level = new GaugeData();

                // Each segment starts where the previous level-up ended. For a partial segment the
                // start is moved to s below.
                now_level.m_StartExp = before_exp;
                // A level counts as gained only if its end threshold e is within the final
                // experience and above this segment's start. Example: start 120, e 200, final 350
                // gives a full segment of 120 to 200, and the next level starts from 200.
                if ((e <= m_AfterExp) && (0 < (e - now_level.m_StartExp)))
                {
                    // A level-up segment always runs from the previous end to e, whatever s is for
                    // that level.
                    now_level.m_bLevelUp = true;
                    now_level.m_EndExp = e;
                    before_exp = now_level.m_EndExp;
                    // The add step spreads each segment over m_GaugeAddFrame frames, which is half
                    // the frame rate. At 60 fps, a 120-to-200 segment adds about 2.67 per frame
                    // and fills in 30 frames.
                    now_level.m_AddExp = (now_level.m_EndExp - now_level.m_StartExp) / m_GaugeAddFrame;
                    // The level shown at the end of a level-up segment is the level it reaches.
                    now_level.m_Level = i + 1;
                    now_level.m_bLevelLimit = false;
                    // Level-up segments take result_param entries in order starting at index 1, so
                    // the first level-up uses entry 1 and the next uses entry 2. The last entry
                    // always goes to the closing partial segment.
                    now_level.m_Params = result_param[m_lstGauge.Count + 1];
                }
                else
                {
                    now_level.m_bLevelUp = false;
                    now_level.m_StartExp = s;
                    now_level.m_EndExp = e;
                    // A partial segment fills from the level's own start s toward the final
                    // experience. Example: s 200, final 350 and a half-second step of 30 frames
                    // give 5 per frame.
                    now_level.m_AddExp = (after.m_Exp - s) / m_GaugeAddFrame;
                    // A partial segment keeps the level it is in.
                    now_level.m_Level = i;
                    // The max bar lights at the end only when the final level is the cap.
                    now_level.m_bLevelLimit = (after.m_Lv == after.m_LvMax);
                    // A partial segment always shows the final parameters, the last entry of
                    // m_lstResultParam.
                    now_level.m_Params = result_param[result_param.Count - 1];
                }
                m_lstGauge.Add(now_level);
            }

            Transform t = transform.Find("Contents_R/Base/Results/Contents_01/Img_Base_Exp_Bar");

            // The base bar uses the before character's span for its current level, from
            // GetNowLevelExp and GetNextLevelExp, both called with -1.
            float lv_exp_min = before.GetNowLevelExp(-1);
            float lv_exp_max = before.GetNextLevelExp(-1);
            before_exp = before.m_Exp;

            m_BaseGauge = t.Find("Img_Exp_Bar_Base").gameObject; // ベースゲージ
            m_BaseGauge.SetActive(true);
            // The base bar shows progress inside the starting level. Example: level span 100 to
            // 200 with 150 experience gives a fill of 0.5.
            float base_exp = before_exp - lv_exp_min;
            // A zero-width span gives an empty bar instead of a division by zero.
            float max_exp = lv_exp_max - lv_exp_min;
            m_BaseGauge.GetComponent<Image>().fillAmount = (max_exp == 0.0f) ? 0.0f : (base_exp / max_exp);

            m_imgAddGauge = t.Find("Img_Exp_Bar_Strengthen_01").gameObject.GetComponent<Image>(); // 変化経験値ゲージ
            // The add bar starts at the same fill as the base bar, so it only grows from there.
            m_imgAddGauge.fillAmount = (max_exp == 0.0f) ? 0.0f : (base_exp / max_exp);

            m_MaxGauge = t.Find("Img_Exp_Bar_Strengthen_02").gameObject; // MAX経験値ゲージ
            m_MaxGauge.GetComponent<Image>().fillAmount = 1;
            // The max bar is full but hidden. UpdateGauge shows it at segment ends.
            m_MaxGauge.SetActive(false);

            m_LevelUpEffect = t.Find("LevelUpEffects_On").gameObject; // レベルアップエフェクト
            // Hidden for now. UpdateGauge turns it off and on again to restart it on each
            // level-up.
            m_LevelUpEffect.SetActive(false);
        }

        private void SetSkillUI()
        {
            CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(m_SkillParam.m_strID);

            Transform t = transform.Find("Contents_R/Base/Results/Contents_03/Content_Skill_Info/Base");

            DSkillSettingData before_data = DSkillSetting.GetData(m_SkillParam.m_strBeforeID);
            // The skill name comes from the before skill and is always highlighted.
            var name = "<color=#FDE247>" + before_data.m_sName + "</color>";
            t.Find("Skill_Name/Text_Skill_Name").gameObject.GetComponent<TextMeshProUGUI>().text = name;
            if (m_SkillParam.m_bOverWrite)
            {
                t.Find("Skill_Name/Icon_Awaken_Skill_Before").gameObject.SetActive(m_SkillParam.m_OverWrite == 0);
                // The same icon pair is used both ways: m_OverWrite of 0 lights the "Before" icon
                // and any other value lights the "After" icon, and both stay hidden when
                // m_bOverWrite is false.
                t.Find("Skill_Name/Icon_Awaken_Skill_After").gameObject.SetActive(m_SkillParam.m_OverWrite != 0);
            }
            else
            {
                t.Find("Skill_Name/Icon_Awaken_Skill_Before").gameObject.SetActive(false);
                t.Find("Skill_Name/Icon_Awaken_Skill_After").gameObject.SetActive(false);
            }

            // The genre prefix picks the type label, and a genre that matches none leaves the
            // label empty.
            string type_str = "";
            if (before_data.m_sGenre.StartsWith("rs"))
            {
                type_str = "ROTATION SKILL";
            }
            else if (before_data.m_sGenre.StartsWith("sus"))
            {
                type_str = "SUPPORT SKILL";
            }
            else if (before_data.m_sGenre.StartsWith("as"))
            {
                type_str = "ACTIVE SKILL";
            }
            t.Find("Text_Skill_Type").gameObject.GetComponent<TextMeshProUGUI>().text = type_str;

            // The last two characters of a skill ID are its level.
            var before_level = int.Parse(m_SkillParam.m_strBeforeID.Substring(m_SkillParam.m_strBeforeID.Length - 2));
            // The before panel is built without a comparison. The after panel gets before_data, so
            // improved times are highlighted there.
            SetSkillDetailUI(t.Find("Content_Strengthen_Skill_Prediction_Before/Until_Lv9"), before_data, before_level);

            var after_data = DSkillSetting.GetData(m_SkillParam.m_strAfterID);
            var after_level = int.Parse(m_SkillParam.m_strAfterID.Substring(m_SkillParam.m_strAfterID.Length - 2));
            SetSkillDetailUI(t.Find("Content_Strengthen_Skill_Prediction_After/Until_Lv9"), after_data, after_level, before_data);

            // ボイス
            var level = int.Parse(m_SkillParam.m_strAfterID.Substring(m_SkillParam.m_strAfterID.Length - 2));
            // Levels 5 and 10 pass an extra null and 1 to the scene setup, and every other level
            // uses the shorter call.
            if (level == 5 || level == 10)
            {
                CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.skill_level_up, null, 1);
            }
            else
            {
                CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.skill_level_up);
            }
        }

        private void SetSkillDetailUI(Transform t, DSkillSettingData data, int level, DSkillSettingData before_data = null)
        {
            // A null before_data marks the before panel: plain numbers and the Num_Lv field.
            // Otherwise the after panel gets highlights and the Num_Lv_Max field.
            bool is_first_data = (before_data == null);

            t.Find("Scroll View_Info_Skill/Viewport/Content/Text_Skill_Information").gameObject.GetComponent<TextMeshProUGUI>().text = data.m_sInfo;

            t = t.Find("Object_top");
            t.Find("Time/CoolTime/Title").gameObject.GetComponent<TextMeshProUGUI>().text = "クールタイム";

            // クールタイム
            string time_str = "";

            // The before panel shows the cool time plainly. The after panel highlights it only
            // when it is lower than before.
            if (is_first_data)
            {
                time_str = string.Format("{0}", data.m_iCoolTime);
            }
            else
            {
                // A lower cool time is an improvement, so it is highlighted. Charge time below
                // follows the same rule.
                if (data.m_iCoolTime < before_data.m_iCoolTime)
                {
                    time_str = string.Format("<color=#FDE247>{0}</color>", data.m_iCoolTime);
                }
                else
                {
                    time_str = string.Format("{0}", data.m_iCoolTime);
                }
            }

            t.Find("Time/CoolTime/Title/Num_Titme").gameObject.GetComponent<TextMeshProUGUI>().text = time_str;

            // チャージタイム
            string charge_time_str = "";

            if (is_first_data)
            {
                charge_time_str = string.Format("{0}", data.m_iChargeTime);
            }
            else
            {
                if (data.m_iChargeTime < before_data.m_iChargeTime)
                {
                    charge_time_str = string.Format("<color=#FDE247>{0}</color>", data.m_iChargeTime);
                }
                else
                {
                    charge_time_str = string.Format("{0}", data.m_iChargeTime);
                }
            }

            t.Find("Time/CharageTime/Title/Num_Titme").gameObject.GetComponent<TextMeshProUGUI>().text = charge_time_str;

            // Skill Icon Region
            string type_bg = "";
            if (data.m_sGenre.StartsWith("rs"))
            {
                type_bg = "com_icon_ps_skill_base";
            }
            else if (data.m_sGenre.StartsWith("sus"))
            {
                type_bg = "com_icon_ps_skill_base_su";
            }
            else if (data.m_sGenre.StartsWith("as"))
            {
                type_bg = "com_icon_ps_skill_base_ac";
            }
            t.Find("Icon_Ro_144x144/Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", type_bg);

            Sprite icon = CResource.LoadSpriteCreate("Skill/" + data.m_sIcon + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            // When no icon loads, the sprite already on the image stays in place.
            if(icon != null)
            {
                t.Find("Icon_Ro_144x144/Base/Image_Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = icon;
            }

            // Skill Lv Region
            if (is_first_data)
            {
                // The before panel writes its level to Num_Lv, while the after panel writes a
                // highlighted level to Num_Lv_Max.
                t.Find("Text_Lv/Num_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = level.ToString();
            }
            else
            {
                t.Find("Text_Lv/Num_Lv_Max").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("<color=#FDE247>{0}</color>", level);
            }

        }

        private void SetRebuildUI()
        {
            // The rebuild count after this rebuild; it lights that many of the four markers.
            var rebuild_level = m_RebuildParam.m_RebuildLevel + 1;      // 今回のリビルドで何回目になったか。


            // The character image bundle is opened for the new rebuild count.
            DCharacterData data = DCharacter.GetData(m_RebuildParam.m_strID);
            m_AssetBundleManager.OpenCharacterImageAssetBundle(data, rebuild_level);

            CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.rebuild);

            Transform t = transform.Find("Contents_R/Base/Results/Contents_04/Content_Rebuild_Info/Content_LvUp/Base/Object_top");

            // 能力解放状態をOnにして表示
            for (int i = 1; i <= 4; i++)
            {
                // Markers 1 to 4 are lit up to the new count. Example: a second rebuild
                // (m_RebuildLevel 1) lights markers 1 and 2.
                string str = string.Format("Rebuild/LimitBreak/Img_On_0{0}", i);
                t.Find(str).gameObject.SetActive(i <= rebuild_level);
            }

            // リビルドそのものの表示
            t.Find("Lvup/Num_Lv_Before").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}", m_RebuildParam.m_LimitLevel[0]);
            // m_LimitLevel[0] and m_LimitLevel[1] are shown as the limit levels before and after.
            t.Find("Lvup/Num_Lv_After").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}", m_RebuildParam.m_LimitLevel[1]);

            // 新しいアクティブスキル解放
            List<CCharacters.CParameter.CActiveSkill> before_askill = CCharacterEnhancement.m_BeforeCharacter.m_lstASkill;
            List<CCharacters.CParameter.CActiveSkill> after_askill = CCharacterEnhancement.m_AfterCharacter.m_lstASkill;
            // Stops at the first newly released active skill, so at most one skill is shown. This
            // assumes the after list is at least as long as the before list.
            for (int i = 0; i < before_askill.Count; i++)
            {
                // The lists are compared index by index, and the first change in the released flag
                // marks the new skill.
                if (before_askill[i].m_bReleased != after_askill[i].m_bReleased)
                {
                    SetSkillReleaseUI(transform.Find("Contents_R/Base/Results/Contents_05/Content_Learn_Skill/Base/Object_top/"), after_askill[i]);
                    m_bRebuildSkillRelease = true;
                    break;
                }
            }
        }

        private void SetSkillReleaseUI(Transform t, CCharacters.CParameter.CActiveSkill askill)
        {
            // The skill panel is switched on only here. When no skill was released it stays as the
            // prefab left it.
            t.gameObject.SetActive(true);

            t.Find("Text_Skill_Name").gameObject.GetComponent<TextMeshProUGUI>().text = askill.m_Data.m_sName;

            // Any genre other than the active one is labelled support, for both the label and the
            // icon base.
            string type_str = (askill.m_Data.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) ? "ACTIVE SKILL" : "SUPPORT SKILL";
            t.Find("Text_Skill_Type").gameObject.GetComponent<TextMeshProUGUI>().text = type_str;

            Transform t2 = t.Find("Icon_Ac_200x200/Base");
            string type_bg = (askill.m_Data.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) ? "com_icon_ps_skill_base_ac" : "com_icon_ps_skill_base_su";
            t2.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", type_bg);
            t2.Find("Image_Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CResource.LoadSpriteCreate("Skill/" + askill.m_Data.m_sIcon + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            
            t.Find("Scroll View_Info_Skill/Viewport/Content/Text_Skill_Information").gameObject.GetComponent<TextMeshProUGUI>().text = askill.m_Data.m_sInfo;
            t.Find("Time/CharageTime/Title/Num_Titme").gameObject.GetComponent<TextMeshProUGUI>().text = askill.m_Data.m_iChargeTime.ToString();
            t.Find("Time/CoolTime/Title/Num_Titme").gameObject.GetComponent<TextMeshProUGUI>().text = askill.m_Data.m_iCoolTime.ToString();
        }

        private void SetExRebuildUI()
        {
            CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(m_ExRebuildParam.m_strID);

            CAdv.SceneSettingCharaEnhance(1600, CCharacterEnhancement.m_AfterCharacter, CGameVoice.Category.ex_rebuild);

            Transform t = transform.Find("Contents_R/Base/Results/Contents_06/Content_Ex_Rebuild_Info/Base/Object_top/Base");

            // リビルドそのものの表示
            t.Find("Num_Lv_Before").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}", m_ExRebuildParam.m_LimitLevel[0]);
            // The after limit is read from the stored parameters, which InitExRebuild set to the
            // after snapshot before Init ran.
            int limit = CEnhancementCharacters.GetParam(m_ExRebuildParam.m_strID).GetLevelLimit();
            t.Find("Num_Lv_After").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}", limit);

        }
    }
}
