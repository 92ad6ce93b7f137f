/*
 * Drives the battle hero-skill button and its slide-out window, which lists up to three hero
 * skills drawn from CBattle.m_Instance.m_HeroSkillParam. Start registers click and long-press
 * callbacks on a CButtonCtr, builds one button per non-null skill slot and leaves the window
 * hidden in its closed pose. Pressing the hero button toggles the window; pressing a skill either
 * opens a confirmation prefab or goes straight to target selection, depending on the option
 * setting. m_Opend, m_CloseCoroutine and m_SkillConfirmationObj are shared state that gate
 * re-entry while a close animation or confirmation window is in progress.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Obdanor;
using Obdanor.Feature;
using System.Linq;
using Galvarex.Game;
using Galvarex.Battle.Skill;
using SelbeDex;
using static SelbeDex.UtDefine;
using UnityEngine.UI;
using TMPro;


namespace Galvarex.Battle.UI
{
    /// <summary>
    /// Each skill slot index i maps to the button key "HeroSkill{i+1}", the window child
    /// "Icon_{i+1:D2}" and the marker Names[i], so slot 0 is "HeroSkill1", "Icon_01" and the left
    /// light.
    /// </summary>
    public class CBtlUiHeroSkillButton : MonoBehaviour
    {
        //------------------------------------------------------------------------------
        // メンバー変数.
        //------------------------------------------------------------------------------
        GameObject m_CanvasObj = null;
        /// <summary>
        /// Animator of the slide window, fetched in Start; all open and close clips are played
        /// through it.
        /// </summary>
        Animator m_Animation = null;

        /// <summary>
        /// Owns every button this component drives, including "HeroBtn" and the
        /// "HeroSkill1".."HeroSkill3" keys added in InitializeButton.
        /// </summary>
        [SerializeField] CButtonCtr m_BtnCtr = new CButtonCtr();

        /// <summary>
        /// The slide window root, shown while open and deactivated once a close finishes.
        /// </summary>
        GameObject m_SlideWindowObj = null;
        /// <summary>
        /// Non-null exactly while a confirmation window exists; it blocks a second window and
        /// blocks direct activation in _OnClick.
        /// </summary>
        GameObject m_SkillConfirmationObj = null;
        /// <summary>
        /// Slot last started without confirmation; written only on that path.
        /// </summary>
        int        m_SkillIndex;
        /// <summary>
        /// Holds the running _Close coroutine and returns to null when it ends, so a non-null value
        /// means a close is in progress.
        /// </summary>
        System.Collections.IEnumerator m_CloseCoroutine = null;

        /// <summary>
        /// Set true when the window opens and false as soon as a close begins, before its animation
        /// finishes.
        /// </summary>
        public bool m_Opend { get; private set; } = false;


        //-------------------------------------------------------------------------
        //!@brief	Awake
        //-------------------------------------------------------------------------
        void Awake()
        {
            // Canvasオブジェクトを取得する.
            m_CanvasObj = SelbeDex.CGameObjCtr.SearchParentCanvas(gameObject);
        }


        //-------------------------------------------------------------------------
        //!@brief	スタート.
        //-------------------------------------------------------------------------
        void Start()
        {
            // m_CanvasObj was found in Awake, which Unity runs before Start, so the canvas
            // RectTransform is ready here.
            m_BtnCtr.Initialize(m_CanvasObj.GetComponent<RectTransform>());
            m_BtnCtr.Start(
                _OnClick, null, null, null, _OnLongPress, null
            );

            // Counts the empty slots; "OnOff" becomes true only when every slot is null, e.g. 3 of
            // 3 null gives true and 2 of 3 gives false.
            int Counter = 0;
            foreach (CHeroSkillParam Param in CBattle.m_Instance.m_HeroSkillParam)
            {
                if (Param == null) Counter++;
            }
            transform.Find("object").GetComponent<Animator>().SetBool("OnOff", CBattle.m_Instance.m_HeroSkillParam.Length == Counter);

            // InitializeButton must run before the icon loop below, because that loop only finds
            // the "HeroSkill" buttons it adds.
            LightingMarker();
            InitializeButton();

            // Pairs each skill with its index so the key suffix is index+1; null slots have no
            // button and are skipped.
            foreach (var param in CBattle.m_Instance.m_HeroSkillParam.Select((Value, Index) => new { Value, Index }))
            {
                if (param.Value == null) continue;
                var button = m_BtnCtr.GetButton($"HeroSkill{param.Index + 1}");

                if (button != null)
                {
                    // The sprite is loaded from "Skill/{m_Icon}.png" in the common icon bundle and
                    // placed on the button's Base/Image_Icon image.
                    button.m_GameObj.transform
                       .Find($"Base/Image_Icon")
                       .GetComponent<Image>()
                       .sprite = SelbeDex.CResource.LoadSpriteCreate(
                            $"Skill/{param.Value.m_Icon}.png",
                            EAssetBundleType.UI_Data_Common_Icon);
                }
            }
            m_SlideWindowObj = transform.Find("SlideWindow").gameObject;
            m_Animation = m_SlideWindowObj.GetComponent<Animator>();
            // Sets the closed pose before the window is deactivated, so it appears from that pose
            // on its first open.
            CloseStayAnime();
            m_SlideWindowObj.SetActive(false);

            // Passing false hides the hero button, and because no close is running it also hides
            // the window and clears m_Opend.
            DisableHeroBtn(false);
        }

        /// <summary>
        /// Play at normalized time 0 followed by Update(0) applies the clip's first frame at once,
        /// not on the next frame; the two play helpers below repeat this.
        /// </summary>
        void OpenAnime()
        {
            m_Animation.enabled = true;
            m_Animation.Play("btl_hero_choice_in", 0, 0.0f);
            m_Animation.Update(0.0f);
        }

        void OpenStayAnime()
        {
            m_Animation.enabled = true;
            m_Animation.Play("btl_hero_choice_stay", 0, 0.0f);
            m_Animation.Update(0.0f);
        }

        void CloseAnime()
        {
            m_Animation.enabled = true;
            m_Animation.Play("btl_hero_choice_out", 0, 0.0f);
            m_Animation.Update(0.0f);
        }

        /// <summary>
        /// Applies the first frame of the "in" clip and then disables the animator, freezing the
        /// window in the pose it opens from.
        /// </summary>
        void CloseStayAnime()
        {
            OpenAnime();
            m_Animation.enabled = false;
        }

        /// <summary>
        /// True only once the "in" or "stay" state has reached or passed normalized time 1, so a
        /// window still sliding in returns false.
        /// </summary>
        public bool IsOpenStayAnime()
        {
            AnimatorStateInfo State = m_Animation.GetCurrentAnimatorStateInfo(0);
            return (State.IsName("btl_hero_choice_in") || State.IsName("btl_hero_choice_stay")) && State.normalizedTime >= 1.0f;
        }

        //-------------------------------------------------------------------------
        //!@brief	更新.
        //-------------------------------------------------------------------------
        void Update()
        {
            // Forwards the per-frame tick to the button controller that owns all buttons
            // registered here.
            m_BtnCtr.Update();
        }

        /// <summary>
        /// Refreshes each slot's cooldown text and usable look; it runs in Start and again on every
        /// open, so the displayed state reflects the time of opening.
        /// </summary>
        void InitializeButton()
        {
            foreach (var param in CBattle.m_Instance.m_HeroSkillParam.Select((Value, Index) => new { Value, Index }))
            {
                // The D2 format pads the number, so index 0 gives "Icon_01" and index 2 gives
                // "Icon_03".
                var BaseName = string.Format("SlideWindow/Img_Panel/Icons/Icon_{0:D2}", param.Index + 1);
                if (param.Value == null)
                {
                    transform.Find(BaseName).gameObject.SetActive(false);
                    continue;
                }
                int CoolTime = param.Value.GetCoolTime();
                transform.Find(BaseName + "/Txt_Cooltime_Num").GetComponent<TextMeshProUGUI>().text = CoolTime.ToString();
                var button = m_BtnCtr.GetButton($"HeroSkill{param.Index + 1}");
                // The button is created only once, on the first call that finds the SkillIcon
                // child; later calls only update its anime clips.
                if (button == null)
                {
                    var Icon = transform.Find(BaseName + "/SkillIcon/Icon_He_208x208");
                    if (Icon != null)
                    {
                        button = m_BtnCtr.AddButton
                        (
                            $"HeroSkill{param.Index + 1}",
                            Icon.gameObject,
                            _OnClick, null, null, null, _OnLongPress, null
                        );
                        // A usable skill maps all four button states to the Normal clip; an
                        // unusable one maps them all to Disabled, so touching never changes its
                        // look.
                        if (param.Value.CanUse())
                        {
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Normal);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Normal);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Normal);
                        }
                        else
                        {
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Disabled);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Disabled);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Disabled);
                            button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Disabled);

                        }
                    }
                }
                else
                {
                    if (param.Value.CanUse())
                    {
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Normal);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Normal);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Normal);

                    }
                    else
                    {
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Disabled);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Disabled);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Disabled);
                        button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Disabled);
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        //!@brief	ボタンが押された.
        //-------------------------------------------------------------------------
        void _OnClick(CButton i_Btn)
        {
            // Handles the toggle button; the early returns below keep it from acting while a close
            // is running or while the hero-skill intro cannot be skipped.
            if (i_Btn.m_Key == "HeroBtn")
            {
                // 閉じる処理中の場合は弾く.
                if (m_CloseCoroutine != null) return;

                // ヒーロースキル開始演出を途中終了できない場合は弾く.
                if (CBattle.m_Instance.m_Action.SkipHeroSkillEffect() == false) return;
                // サポートスキル開始演出を途中終了する.
                CBattle.m_Instance.m_Action.SkipSupportSkillEffect();

                // Any open skill-choice window is removed before toggling, whether this press
                // opens or closes.
                CBattleUI.m_Instance.RemoveSkillChoiceWindow();

                if (m_Opend)
                {
                    Close();
                    CSound.PlaySE(CSnddef.SE_SELECT);
                }
                else
                {
                    // Rebuilt before showing, so cooldowns and the usable look reflect the moment
                    // of opening.
                    InitializeButton();
                    m_SlideWindowObj.SetActive(true);

                    OpenAnime();
                    m_Opend = true;

                    CSound.PlaySE(CSnddef.SE_SELECT);

                    // Skill buttons may still be disabled from an earlier selection, so opening
                    // turns them back on.
                    EnableHeroSkillBtn();
                }
                // チュートリアル用.
                CBattleTutorial.m_Instance.m_HeroButtonClickCB?.Invoke();
                // The tutorial callback is cleared after one invocation so it fires once per
                // assignment.
                CBattleTutorial.m_Instance.m_HeroButtonClickCB = null;
            }
            else if (i_Btn.m_Key == "HeroSkill1")
            {
                // With the confirm option on, the press always opens a confirmation window, even
                // for a skill that cannot be used yet; CreateConfirmation ignores the request if a
                // window already exists.
                if (CGameWork.m_OptionData.m_bSkillChoiceConfirm)
                {
                    CreateConfirmation(0);
                    StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                    CSound.PlaySE(CSnddef.SE_SELECT);

                    DisableHeroSkillBtn();
                }
                else
                {
                    // Without confirmation, activation needs the skill to be usable and no
                    // confirmation window open; otherwise the press does nothing.
                    if (CBattle.m_Instance.m_HeroSkillParam[0].CanUse() && m_SkillConfirmationObj == null)
                    {
                        m_SkillIndex = 0;
                        // Starts target selection and closes the slide window; the skill buttons
                        // are then disabled until the window reopens or a confirmation is removed.
                        HeroSkillPlayStart(m_SkillIndex);
                        CSound.PlaySE(CSnddef.SE_SKILL_ACTIVATION);

                        DisableHeroSkillBtn();
                    }
                }
            }
            else if (i_Btn.m_Key == "HeroSkill2")
            {
                if (CGameWork.m_OptionData.m_bSkillChoiceConfirm)
                {
                    CreateConfirmation(1);
                    StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                    CSound.PlaySE(CSnddef.SE_SELECT);

                    DisableHeroSkillBtn();

                }
                else
                {
                    if (CBattle.m_Instance.m_HeroSkillParam[1].CanUse() && m_SkillConfirmationObj == null)
                    {
                        m_SkillIndex = 1;
                        HeroSkillPlayStart(m_SkillIndex);
                        CSound.PlaySE(CSnddef.SE_SKILL_ACTIVATION);

                        DisableHeroSkillBtn();
                    }
                }
            }
            else if (i_Btn.m_Key == "HeroSkill3")
            {
                if (CGameWork.m_OptionData.m_bSkillChoiceConfirm)
                {
                    CreateConfirmation(2);
                    StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                    CSound.PlaySE(CSnddef.SE_SELECT);

                    DisableHeroSkillBtn();
                }
                else
                {
                    if (CBattle.m_Instance.m_HeroSkillParam[2].CanUse() && m_SkillConfirmationObj == null)
                    {
                        m_SkillIndex = 2;
                        HeroSkillPlayStart(m_SkillIndex);
                        CSound.PlaySE(CSnddef.SE_SKILL_ACTIVATION);

                        DisableHeroSkillBtn();
                    }
                }
            }

        }   //  void _OnClick( CButton i_Btn ).

        /// <summary>
        /// Long press always opens the confirmation window, ignoring the confirm option, but only
        /// while the tutorial allows free selection.
        /// </summary>
        void _OnLongPress(CButton i_Btn)
        {
            if (CBattleTutorial.m_Instance.m_bFreeSelect == false) return;

            if (i_Btn.m_Key == "HeroSkill1")
            {
                CreateConfirmation(0);
                StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                CSound.PlaySE(CSnddef.SE_SELECT);

                DisableHeroSkillBtn();

            }
            else if (i_Btn.m_Key == "HeroSkill2")
            {
                CreateConfirmation(1);
                StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                CSound.PlaySE(CSnddef.SE_SELECT);

                DisableHeroSkillBtn();
            }
            else if (i_Btn.m_Key == "HeroSkill3")
            {
                CreateConfirmation(2);
                StartCoroutine(ConfirmWindowSubProcess(i_Btn));
                CSound.PlaySE(CSnddef.SE_SELECT);

                DisableHeroSkillBtn();
            }
        }

        /// <summary>
        /// Does nothing in auto mode; otherwise it enables the hero button, and if the button was
        /// hidden it shows it and recomputes "OnOff" the same way Start does.
        /// </summary>
        public void EnableHeroBtn()
        {
            if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.IsAutoMode()) return;

            m_BtnCtr.Enable("HeroBtn", true);

            GameObject Btn = m_BtnCtr.GetButton("HeroBtn").m_GameObj;
            if (Btn.activeSelf == false)
            {
                Btn.SetActive(true);

                int Counter = 0;
                foreach (CHeroSkillParam Param in CBattle.m_Instance.m_HeroSkillParam)
                {
                    if (Param == null) Counter++;
                }
                transform.Find("object").GetComponent<Animator>().SetBool("OnOff", CBattle.m_Instance.m_HeroSkillParam.Length == Counter);
            }
        }

        /// <summary>
        /// The default keeps the button visible but disabled; passing false also hides it, and then
        /// the window is hidden at once unless a running _Close is already taking care of it.
        /// </summary>
        public void DisableHeroBtn(bool i_Visible = true)
        {
            m_BtnCtr.Enable("HeroBtn", false);

            if (i_Visible == false)
            {
                m_BtnCtr.GetButton("HeroBtn").m_GameObj.SetActive(false);

                if (m_CloseCoroutine == null)
                {
                    m_SlideWindowObj.SetActive(false);
                    m_Opend = false;
                }
            }
        }
        /// <summary>
        /// Enables all three skill keys whether or not each slot has a button.
        /// </summary>
        public void EnableHeroSkillBtn()
        {
            m_BtnCtr.Enable("HeroSkill1", true);
            m_BtnCtr.Enable("HeroSkill2", true);
            m_BtnCtr.Enable("HeroSkill3", true);
        }

        public void DisableHeroSkillBtn()
        {
            m_BtnCtr.Enable("HeroSkill1", false);
            m_BtnCtr.Enable("HeroSkill2", false);
            m_BtnCtr.Enable("HeroSkill3", false);
        }

        /// <summary>
        /// Shows the light for each slot whose skill exists and has cooldown 0, and hides it
        /// otherwise; slot i uses Names[i], so slot 1 lights Vfx_Light_Top.
        /// </summary>
        public void LightingMarker()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<string> Names =
                Array.AsReadOnly(new string[] 
                {
                    "object/Button/her_btn_skill_plate_on/Vfx_Light_Left",
                    "object/Button/her_btn_skill_plate_on/Vfx_Light_Top",
                    "object/Button/her_btn_skill_plate_on/Vfx_Light_Right" 
                });
           

            for (int i = 0; i < CBattle.m_Instance.m_HeroSkillParam.Length; i++)
            {
                var param = CBattle.m_Instance.m_HeroSkillParam[i];    
                // An already active light is left untouched, so a repeat call does not re-enable
                // it.
                if (param != null && param.GetCoolTime() == 0)
                {
                    GameObject lamp = transform.Find(Names[i]).gameObject;
                    if (lamp.activeSelf == false)
                    {
                        lamp.SetActive(true);
                    }
                }
                else
                {
                    transform.Find(Names[i]).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears any single target left over from a previous use before opening the
        /// target-selection window for this skill.
        /// </summary>
        void HeroSkillPlayStart(int i_HeroSkillIndex)
        {
            AbstractSkillParam Param = CBattle.m_Instance.m_HeroSkillParam[i_HeroSkillIndex];
            Param.m_TmpSingleTarget.Clear();

            CBattleUI.m_Instance.CreateTargetSelectWindow(Param);
            Close();
        }

        /// <summary>
        /// Instantiates the confirmation prefab under the canvas SafeArea and passes it the skill
        /// of the given slot; it returns at once if a window already exists.
        /// </summary>
        private void CreateConfirmation(int i_SkillIndex)
        {
            if (m_SkillConfirmationObj != null) return;

            CHeroSkillParam Param = CBattle.m_Instance.m_HeroSkillParam[i_SkillIndex];

            m_SkillConfirmationObj = SelbeDex.CResource.LoadPrefab
            (
               "SkillChoice/HeroConfirmation_window.prefab",
               "Conf",
               CBattleUI.m_CanvasRectTransform.Find("SafeArea"),
               EAssetBundleType.UI_Battle
            );


            m_SkillConfirmationObj.GetComponent<CBtlUiSkillConfirm>().SetData(Param);
        }

        /// <summary>
        /// If the window is already closed, it clears m_CloseCoroutine and ends before its first
        /// yield.
        /// </summary>
        public System.Collections.IEnumerator _Close()
        {
            if (m_Opend == false)
            {
                m_CloseCoroutine = null;
                yield break;
            }
            // Cleared before the animation so a press during the close is not treated as an open
            // window; m_CloseCoroutine holds off the toggle until it finishes.
            m_Opend = false;

            CloseAnime();

            // Waits for the "out" clip, then restores the frozen closed pose so the next open
            // starts from the same frame.
            yield return new WaitWhile(() => m_Animation.IsPlaying());

            CloseStayAnime();

            m_SlideWindowObj.SetActive(false);

            m_CloseCoroutine = null;
        }
        /// <summary>
        /// The field is assigned before StartCoroutine, because the coroutine runs until its first
        /// yield inside the call; on the already-closed path it then resets the field to null, and
        /// assigning afterwards would overwrite that.
        /// </summary>
        public void Close()
        {
            m_CloseCoroutine = _Close();
            StartCoroutine(m_CloseCoroutine);
        }

        /// <summary>
        /// Destroys the confirmation window and re-enables the skill buttons that were disabled
        /// when it opened; without a window it does nothing.
        /// </summary>
        public void RemoveConfirmation()
        {
            if (m_SkillConfirmationObj == null) return;
            Destroy(m_SkillConfirmationObj);
            m_SkillConfirmationObj = null;
            EnableHeroSkillBtn();
        }

        /// <summary>
        /// Freezes the pressed button's animator until the touch ends, then re-enables it and
        /// returns it to the Normal clip, so it does not stay in its pressed look while the
        /// confirmation window is up.
        /// </summary>
        private System.Collections.IEnumerator ConfirmWindowSubProcess(CButton i_Btn)
        {
            i_Btn.GetAnimatorComponent().enabled = false;

            yield return new WaitWhile(() =>
            {
                // A new CInput is created on each frame's check, and the wait ends on the first
                // frame IsTouchEnd reports true.
                CInput cInput = new CInput();
                return !cInput.IsTouchEnd();
            });

            i_Btn.GetAnimatorComponent().enabled = true;
            i_Btn.PlayAnime(CBtnAnimeData.EAnimeType.Normal, false);
            yield break;
        }

        /// <summary>
        /// Uses the same "Icon_{index+1:D2}" path as InitializeButton, so index 0 returns the
        /// Icon_01 object.
        /// </summary>
        public GameObject GetSkillIcon(int i_Index)
        {
            string name = string.Format("SlideWindow/Img_Panel/Icons/Icon_{0:D2}", i_Index + 1);
            return transform.Find(name).gameObject;
        }

        /// <summary>
        /// False when no confirmation window exists; otherwise it asks the window itself whether it
        /// is open.
        /// </summary>
        public bool IsOpenConfirmWindow() 
        {
            if( m_SkillConfirmationObj == null ) 
            {
                return false;
            }
            return m_SkillConfirmationObj.GetComponent<CBtlUiSkillConfirm>().IsOpend();
        }

        /// <summary>
        /// Returns null when no confirmation window exists.
        /// </summary>
        public GameObject GetOKButtonTutorial()
        {
            if( m_SkillConfirmationObj == null )
            {
                return null;
            }

            return m_SkillConfirmationObj.GetComponent<CBtlUiSkillConfirm>().GetOKButtonTutorial();
        }

        /// <summary>
        /// Call only while a confirmation window exists; the assignment replaces any callback set
        /// earlier on that window.
        /// </summary>
        public void AddConfirmCloseCallback( UnityEngine.Events.UnityAction i_Callback )
        {
            m_SkillConfirmationObj.GetComponent<CBtlUiSkillConfirm>().m_CloseCB = i_Callback;
        }

    }   //class CBtlUiHeroSkillButton : MonoBehaviour.
}   //namespace Galvarex.Battle.UI.
