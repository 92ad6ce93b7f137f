/*
 * Shows a battle confirmation dialog for one skill and, on OK, hands the skill to target
 * selection. SetData must store the skill before Unity runs Start, because Start reads it without
 * null checks. Start fills the title, description, icon, level, enhancement marks, cool and charge
 * times, remaining uses and combination partner icons, and decides whether OK can be pressed.
 * Update pumps the button controller, and _OnClick sends OK to SkillPlayStart and Cancel straight
 * to StartCloseAnime. StartCloseAnime runs m_CloseCB first, then removes windows through CBattleUI
 * or the hero skill button, depending on whether the skill is a hero skill.
 */
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Galvarex.Unit;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using UI = UnityEngine.UI;
using Text = TMPro.TextMeshProUGUI;

namespace Galvarex.Battle.UI 
{

/// <summary>
/// The prefab must contain the "window/window/..." hierarchy that Start looks up. Lookups guarded
/// by null checks or ?. are optional; the rest must exist for the skill type shown.
/// </summary>
public class CBtlUiSkillConfirm : MonoBehaviour
{
    #region data

    //-- メンバー --
    private Animator m_Aniamtion = null;

    /// <summary>
    /// Holds the "ok" and "cancel" buttons registered in Start. Its Update must be pumped every
    /// frame, and EnableTouch(false) blocks further presses once one is chosen.
    /// </summary>
    private CButtonCtr m_BtnCtrYesNo { get; set; } = new CButtonCtr();
    /// <summary>
    /// Set only through SetData. Its runtime type (hero, special, combination, active, support)
    /// picks the layout branches in Start and the flow in SkillPlayStart.
    /// </summary>
    private AbstractSkillParam m_SkillParam { get; set; }

    //-- プロパティ --
    public UnityAction m_CloseCB { private get; set; }
    #endregion
         /// <summary>
         /// Closes only this dialog (argument false leaves the skill choice window alone), and only
         /// while the tutorial's m_bFreeSelect flag is set.
         /// </summary>
         void CloseByBackKey()
    {
        if (CBattleTutorial.m_Instance.m_bFreeSelect == true || CBattleTutorial.m_Instance.m_bFreeSelect == true)
        {
            StartCoroutine(StartCloseAnime(false));
            CSound.PlaySE(10001);
        }
    }
    #region MtdPublic


    void Awake()
    {
    }

    #region sound backkey各ImplController内部で実装
        /// <summary>
        /// Runs once after SetData. Every branch below dispatches on the concrete type of
        /// m_SkillParam, so a new skill type must be added to each chain here and in
        /// SkillPlayStart.
        /// </summary>
        void Start()
    {
        int i;
        Text textText;
        Transform trans;
        CButton button_ok = null;
        CButton button_cancel = null;

        // ボタンの基本設定とか。
        m_BtnCtrYesNo.Initialize(this.transform.gameObject.GetParentCanvasRectTransform());
        // Both buttons share _OnClick, which tells them apart by the key string given here.
        button_ok = m_BtnCtrYesNo.AddButton
        (
            "ok",
            transform.Find("window/window/Btn/button_ok").gameObject,
            this._OnClick
        );
        button_cancel = m_BtnCtrYesNo.AddButton
        (
            "cancel",
            transform.Find("window/window/Btn/button_cancel").gameObject,
            this._OnClick
        );
        // The hardware back key works like Cancel only while the tutorial's m_bFreeSelect flag is
        // true; otherwise the press does nothing.
        button_cancel.SetAndroidBackKey(() =>
        {
            if (CBattleTutorial.m_Instance.m_bFreeSelect == true || CBattleTutorial.m_Instance.m_bFreeSelect == true)
            {
                StartCoroutine(StartCloseAnime(false));
                CSound.PlaySE(10001);
            }
        });
        // 選べるスキルのデータのセットアップ。

        // スキル名
        // ふりがな
        textText = null;
        // Hero skills keep their title inside Information_Skill, while other types use a title
        // directly under window/window.
        if (m_SkillParam is CHeroSkillParam)
        {
            CTextMeshProExtension nameText = transform.Find("window/window/Information_Skill/Text_Title").GetComponent<CTextMeshProExtension>();
            if (nameText)
            {
                if (string.IsNullOrEmpty(m_SkillParam.m_NameRuby))
                {
                    nameText.SetText(m_SkillParam.m_Name);
                }
                else
                {
                    // A reading is wrapped in ruby markup; for example, name "A" with reading "b"
                    // becomes "<ruby=b>A</ruby>".
                    nameText.SetText("<ruby=" + m_SkillParam.m_NameRuby + ">" + m_SkillParam.m_Name + "</ruby>");
                }
            }
        }
        else
        {
            CTextMeshProExtension nameText = transform.Find("window/window/Text_Title").GetComponent<CTextMeshProExtension>();
            if (nameText)
            {
                if (string.IsNullOrEmpty(m_SkillParam.m_NameRuby))
                {
                    nameText.SetText(m_SkillParam.m_Name);
                }
                else
                {
                    nameText.SetText("<ruby=" + m_SkillParam.m_NameRuby + ">" + m_SkillParam.m_Name + "</ruby>");
                }
            }
        }

        // 説明文
        if ((m_SkillParam is CSpecialSkillParam) || (m_SkillParam is CHeroSkillParam))
        {
            // Special and hero skills share the same description slot.
            textText = transform.Find("window/window/Information_Skill/text_details").GetComponent<TextMeshProUGUI>();
            textText.text = m_SkillParam.m_Explain;
        }
        else if(m_SkillParam is CCombinationSkillParam)
        {
            // Combination skills keep their description under count and force it to opaque white.
            textText = transform.Find("window/window/Information_Skill/count/text_details").GetComponent<TextMeshProUGUI>();
            textText.text = m_SkillParam.m_Explain;
            textText.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            // Active and support skills fall through to here.
            textText = transform.Find("window/window/Information_Skill/Enhancedicon/text_details").GetComponent<TextMeshProUGUI>();
            textText.text = m_SkillParam.m_Explain;
        }

        // アイコン設定
        if (m_SkillParam is CActiveSkillParam)
        {
            // Each skill type has its own icon frame. Only the matching frame's image is replaced,
            // with "Skill/<m_Icon>.png" from the common icon bundle, using a centre pivot.
            transform.Find("window/window/Information_Skill/Icon_Ac_144x144/Base/Image_Icon").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
                "Skill/" + m_SkillParam.m_Icon + ".png"
                , SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon
                , 0.5f
                , 0.5f
                , 1);
        }
        else if (m_SkillParam is CSupportSkillParam)
        {
            transform.Find("window/window/Information_Skill/Icon_Su_144x144/Base/Image_Icon").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
                "Skill/" + m_SkillParam.m_Icon + ".png"
                , SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon
                , 0.5f
                , 0.5f
                , 1);
        }
        else if (m_SkillParam is CSpecialSkillParam) //SS
        {
            // The SP charge figure comes from the owning unit's ally parameters, so a special
            // skill is expected to belong to an ally unit.
            CAllyParam allyParam = m_SkillParam.m_Unit.m_Param as CAllyParam;
            transform.Find("window/window/Information_Skill/Icon_Sp_144x144/Base/Image_Icon").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
                "Skill/" + m_SkillParam.m_Icon + ".png"
                , SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon
                , 0.5f
                , 0.5f
                , 1);

            // Shows m_SpMax divided by 100 with a percent sign; for example, a stored 10000
            // displays as "100%".
            transform.Find("window/window/Information_Skill/window_sab/Text_Sp_Charge/number_remaining").GetComponent<TextMeshProUGUI>().text =
                string.Format("{0}%", allyParam.m_SpMax / 100);
        }
        else if (m_SkillParam is CCombinationSkillParam)
        {
            transform.Find("window/window/Information_Skill/Icon_Co_144x144/Base/Image_Icon").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
                "Skill/" + m_SkillParam.m_Icon + ".png"
                , SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon
                , 0.5f
                , 0.5f
                , 1);
        }
        else if(m_SkillParam is CHeroSkillParam)
        {
            transform.Find("window/window/Information_Skill/Icon_He_144x144/Base/Image_Icon").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
                "Skill/" + m_SkillParam.m_Icon + ".png"
                , SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon
                , 0.5f
                , 0.5f
                , 1);
        }

        //レベル(確定時は選択中のレベルを表示)
        if (m_SkillParam is CSpecialSkillParam) //SSだけは状態があるので分岐
        {
            // At the level cap from the constant table, the default Text_Lv label shows and
            // Text_Lv_White hides; below the cap it is the reverse. Prefabs without a white label
            // always use Text_Lv.
            int level_lim = (int)MD.DConstDef.GetInteger("ss_lv_lim");
            Transform color_text_trans_tmp = transform.Find("window/window/Information_Skill/Text_Lv_White");
            Transform text_trans_tmp = transform.Find("window/window/Information_Skill/Text_Lv");
            if (color_text_trans_tmp == null)
            {
                textText = text_trans_tmp.GetComponent<TextMeshProUGUI>();
            }
            else
            {
                color_text_trans_tmp.gameObject.SetActive(!(m_SkillParam.m_Level == level_lim));
                text_trans_tmp.gameObject.SetActive((m_SkillParam.m_Level == level_lim));
                if (m_SkillParam.m_Level == level_lim)
                {
                    textText = text_trans_tmp.GetComponent<TextMeshProUGUI>();
                }
                else
                {
                    textText = color_text_trans_tmp.GetComponent<TextMeshProUGUI>();
                }
            }

            // For example, level 3 gives "Lv.3".
            textText.text = string.Format("Lv.{0}", m_SkillParam.m_Level);
            // Initial (unmodified) parameters are drawn in grey (160,160,160) whichever label was
            // chosen.
            if (m_SkillParam.m_bInitialParam == true)
            {
                ((UnityEngine.UI.Graphic)textText).color = new Color32(160, 160, 160, 255);
            }
        }
        else
        {
            // For the other skill types the level label is optional.
            trans = transform.Find("window/window/Information_Skill/Text_Lv");
            if (trans != null)
            {
                textText = trans.GetComponent<TextMeshProUGUI>();
                textText.text = string.Format("Lv.{0}", m_SkillParam.m_Level);
                if (m_SkillParam.m_bInitialParam == true)
                {
                    ((UnityEngine.UI.Graphic)textText).color = new Color32(160, 160, 160, 255);
                }
            }
        }

        //強化表記
        if (!(m_SkillParam is CSpecialSkillParam))
        {
            // Reads the first candidate, so m_Candidate needs at least one entry. Below zero hides
            // both marks and turns the details white. Zero hides only the Enhanced mark and leaves
            // Unstrengthened as the prefab set it. Above zero shows the Enhanced mark.
            if (m_SkillParam.m_Candidate[0].m_Enhanced < 0)
            {
                trans = transform.Find("window/window/Text_Title/Enhancedicon/Unstrengthened");
                trans?.gameObject.SetActive(false);

                trans = transform.Find("window/window/Information_Skill/Enhancedicon/Unstrengthened");
                trans?.gameObject.SetActive(false);

                trans = transform.Find("window/window/Text_Title/Enhancedicon/Enhanced");
                trans?.gameObject.SetActive(false);

                trans = transform.Find("window/window/Information_Skill/Enhancedicon/Enhanced");
                trans?.gameObject.SetActive(false);

                trans = transform.Find("window/window/Text_Title/Enhancedicon/text_details");
                if (trans != null)
                {
                    TextMeshProUGUI txt = trans.gameObject.GetComponent<TextMeshProUGUI>();
                    txt.color = new Color(1f, 1f, 1f, 1f);
                }

                trans = transform.Find("window/window/Information_Skill/Enhancedicon/text_details");
                if (trans != null)
                {
                    TextMeshProUGUI txt = trans.gameObject.GetComponent<TextMeshProUGUI>();
                    txt.color = new Color(1f, 1f, 1f, 1f);
                }
            }
            else
            {
                // Every lookup in this block is optional: missing objects are skipped, not treated
                // as errors.
                if (m_SkillParam.m_Candidate[0].m_Enhanced == 0)
                {
                    trans = transform.Find("window/window/Text_Title/Enhancedicon/Enhanced");
                    trans?.gameObject.SetActive(false);

                    trans = transform.Find("window/window/Information_Skill/Enhancedicon/Enhanced");
                    trans?.gameObject.SetActive(false);

                    trans = transform.Find("window/window/Text_Title/Enhancedicon/text_details");
                    if (trans != null)
                    {
                        TextMeshProUGUI txt = trans.gameObject.GetComponent<TextMeshProUGUI>();
                        txt.color = new Color(1f, 1f, 1f, 1f);
                    }

                    trans = transform.Find("window/window/Information_Skill/Enhancedicon/text_details");
                    if (trans != null)
                    {
                        TextMeshProUGUI txt = trans.gameObject.GetComponent<TextMeshProUGUI>();
                        txt.color = new Color(1f, 1f, 1f, 1f);
                    }
                }
                else
                {
                    trans = transform.Find("window/window/Text_Title/Enhancedicon/Enhanced");
                    trans?.gameObject.SetActive(true);

                    trans = transform.Find("window/window/Information_Skill/Enhancedicon/Enhanced");
                    trans?.gameObject.SetActive(true);
                }
            }

            //クールタイム
            transform.Find("window/window/Information_Skill/count/text_num_cooltime").GetComponent<TextMeshProUGUI>().text = m_SkillParam.m_CoolTimeMax.ToString();

            //チャージタイム
            transform.Find("window/window/Information_Skill/count/text_num_chargetime").GetComponent<TextMeshProUGUI>().text = m_SkillParam.m_ChargeTimeMax.ToString();

            //残り使用回数(使用制限ありのみ)
            if (m_SkillParam.m_UsedLimit == 0)
            {
                // A use limit of 0 means unlimited, so both the label and the counter are hidden.
                trans = transform.Find("window/window/Information_Skill/count/text_sub_remaining");
                if (trans == null) { } else {
                    trans.gameObject.SetActive(false);
                }
                trans = transform.Find("window/window/Information_Skill/count/text_num_remaining");
                trans?.gameObject.SetActive(false);
            }
            else
            {
                // For example, limit 3 with 1 use already made shows 2.
                int remaining = m_SkillParam.m_UsedLimit - m_SkillParam.m_UsedCount;
                trans = transform.Find("window/window/Information_Skill/count/text_num_remaining");
                if (trans)
                {
                    trans.GetComponent<TextMeshProUGUI>().text = remaining.ToString();
                }
            }
        }

        if (m_SkillParam is CCombinationSkillParam)
        {
            var units = (m_SkillParam as CCombinationSkillParam).GetUnitList();

            // There are always three partner slots, named "icon_combination (1)" to "(3)". For
            // example, two partner units fill slots 1 and 2 and hide slot 3.
            for (i = 0; i < 3; i++)
            {
                trans = transform.Find(string.Format("window/window/Information_Skill/Icon_combination_chara/icon_combination ({0})/combination", i + 1));
                if (i >= units.Count)
                {
                    trans.gameObject.SetActive(false);
                    continue;
                }
                // Slots may have been hidden in the prefab, so they are reactivated before use.
                if (!trans.gameObject.activeSelf)
                {
                    trans.gameObject.SetActive(true);
                }
                var image = trans.GetComponent<UnityEngine.UI.Image>();
                // The partner icon is the character's combination illustration, loaded from the
                // character icon bundle.
                var icon_name = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Combination, units[i].m_Unit.m_Character, 0);
                var sprite = SelbeDex.CResource.LoadSpriteCreate(icon_name, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1);
                image.sprite = sprite;
            }
        }
        // ボタンの設定
        button_ok.Interactable(m_SkillParam.CanUse());
        // OK starts from CanUse(); the type-specific checks below can only turn it off further,
        // and only when CanUse already allowed it. Hero skills get no extra check.
        if (button_ok.GetBtnComponent().interactable == true)
        {
            if (m_SkillParam is CSpecialSkillParam)
            {
                // A special skill is blocked while its unit is in the "abnml_92" intercept state.
                button_ok.Interactable(!m_SkillParam.m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_92"));
            }
            else if(m_SkillParam is CCombinationSkillParam)
            {
                var combinationSkillParam = (m_SkillParam as CCombinationSkillParam);
                var combinationUnits = combinationSkillParam.GetUnitList();
                bool isActInterceptState = false;
                // Stops at the first partner that cannot act, so isActInterceptState is true if
                // any partner cannot.
                foreach(var unit in combinationUnits)
                {
                    isActInterceptState = unit.IsActImpossibleCombinationSkill();
                    if(isActInterceptState == true)
                    {
                        break;
                    }
                }

                var isCombination = combinationSkillParam.IsCombination();
                // OK stays enabled only when the combination condition holds and no partner is
                // blocked.
                button_ok.Interactable(
                    !(
                    (isCombination == false) || (isActInterceptState == true)
                    )
                    );
            }
            else if((m_SkillParam is CActiveSkillParam) 
                || (m_SkillParam is CSupportSkillParam))
            {
                // Active and support skills are blocked by the "abnml_99" intercept state instead.
                button_ok.Interactable(	
                    !m_SkillParam.m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_99"));
            }
        }

        // The animator is fetched here, so IsOpend reports false until Start has run.
        m_Aniamtion = GetComponent<Animator>();
        // Starts the open animation from time 0 on layer 0; IsOpend watches this state.
        m_Aniamtion.Play("com_window_dialog_act_in", 0, 0);
    }

    // メンバ変数の設定。
    public void SetData(AbstractSkillParam i_SkillParam)
    {
        // Must be called before Start, which reads the stored skill straight away.
        m_SkillParam = i_SkillParam;
    }

    // 適時呼ぶ系はここから下に記述。
    // Update is called once per frame
    void Update()
    {
		// Without this the buttons would never react to input.
		m_BtnCtrYesNo.Update();
    }

    // ボタン押下時の呼び出しハンドラ。
    private void _OnClick(CButton i_Btn)
    {
        // Both paths disable touch first so a second tap cannot start the action twice;
        // SkillPlayStart can turn touch back on.
        switch (i_Btn.m_Key)
        {
            case "ok":
                {
                    // Touch stays disabled unless SkillPlayStart rejects the combination skill.
                    m_BtnCtrYesNo.EnableTouch(false);

                    SkillPlayStart();

                    CSound.PlaySE(10002);
                }
                break;

            case "cancel":
                {
                    m_BtnCtrYesNo.EnableTouch(false);
                    StartCoroutine(StartCloseAnime(false));
                    CSound.PlaySE(10001);
                }
                break;
        }
    }
    /// <summary>
    /// Clears each skill's temporary single target before opening target selection, so an earlier
    /// pick is not reused. For any unit that is not an ally, or not a hero with a hero skill, no
    /// selection window opens but the dialog still closes.
    /// </summary>
    private void SkillPlayStart()
	{
        // 味方の場合
        if (m_SkillParam.m_Unit is CAllyUnit)
        {
            CAllyUnit targetUnit = m_SkillParam.m_Unit as CAllyUnit;

			if(m_SkillParam is CSpecialSkillParam)
			{
				// Special skills pass the ally's own m_SpecialSkill object to target selection
				// rather than m_SkillParam.
				CAllyParam allyParam = targetUnit.m_Param as CAllyParam;
				allyParam.m_SpecialSkill.m_TmpSingleTarget.Clear();
				CBattleUI.m_Instance.CreateTargetSelectWindow(allyParam.m_SpecialSkill);
			}
			else if((m_SkillParam is CActiveSkillParam) 
					|| (m_SkillParam is CSupportSkillParam))
			{
				CAllyParam allyParam = targetUnit.m_Param as CAllyParam;
				m_SkillParam.m_TmpSingleTarget.Clear();
				CBattleUI.m_Instance.CreateTargetSelectWindow(m_SkillParam);
			}
            else if (m_SkillParam is CCombinationSkillParam)
            {
                CAllyParam allyParam = targetUnit.m_Param as CAllyParam;
                // Checks again at press time. If the skill is cooling down or the partners no
                // longer qualify, touch is re-enabled and the dialog stays open, because the
                // return skips the close below.
                bool is_combination = IsCombination();
                bool is_cooltime = (m_SkillParam).GetCoolTime() > 0 ? true : false;
                if ((is_cooltime == true) || (is_combination == false))
                {
                    m_BtnCtrYesNo.EnableTouch(true);
                    return;
                }

                m_SkillParam.m_TmpSingleTarget.Clear();
                CBattleUI.m_Instance.CreateTargetSelectWindow(m_SkillParam);
            }
        }
        // ヒーローの場合
        else if (m_SkillParam.m_Unit is CHeroUnit && m_SkillParam is CHeroSkillParam)
        {
            m_SkillParam.m_TmpSingleTarget.Clear();
            CBattleUI.m_Instance.CreateTargetSelectWindow(m_SkillParam);
        }

        // Passing true also closes the skill choice list (or the hero skill button) behind this
        // dialog.
        StartCoroutine(StartCloseAnime(true));
    }
    #endregion


    #region MtdPrivate

    /// <summary>
    /// With i_CloseSkillChoice true, hero skills close the hero skill button; other skills remove
    /// the skill choice window and wait until CBattleUI has cleared it. The confirm window is then
    /// removed in every case.
    /// </summary>
    private IEnumerator StartCloseAnime(bool i_CloseSkillChoice)
    {
        m_CloseCB?.Invoke();
        // コールバック(members の参照破棄前に介入処理を通すためメイン終了処理より前に実行).
        // 終了待機処理.
        if (i_CloseSkillChoice == true)
        {
            if (m_SkillParam is CHeroSkillParam)
            {
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
            }
            else
            {
                CBattleUI.m_Instance.RemoveSkillChoiceWindow();
                // Yields each frame while CBattleUI still holds a skill choice window, so the
                // confirm window is removed only after it.
                WaitWhile wait_skillChoiceWindow = new WaitWhile(() => (CBattleUI.m_Instance.m_SkillChoiceWindow != null));
                yield return wait_skillChoiceWindow;
            }
        }

        if (m_SkillParam is CHeroSkillParam)
        {
            CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.RemoveConfirmation();
        }
        else
        {
            CBattleUI.m_Instance.RemoveSkillConfirmWindow();
        }
    }
    /// <summary>
    /// Builds the base IDs of the front units other than this one into two slots, with "" for an
    /// empty or support slot. It then tries pairing with slot 0, then slot 1, then all three, and
    /// stops at the first match. For example, front [self, A, B] checks (self,A), (self,B), then
    /// (self,A,B). The front list must hold at most two entries besides the unit itself.
    /// </summary>
    private bool IsCombination()
	{
        CCombinationSkillParam combinationSkillParam = m_SkillParam as CCombinationSkillParam;
        CAllyUnit targetUnit = m_SkillParam.m_Unit as CAllyUnit;
        CAllyParam allyParam = targetUnit.m_Param as CAllyParam;
        IReadOnlyList<CAllyUnit> frontUnits = CUnitManager.m_Instance.GetTmpFrontUnit();
        var self_order = CUnitManager.m_Instance.GetTmpFrontUnit().IndexOf(targetUnit);
        string[] battle_chara = new string[2];

        int order = 0;
        for (var i = 0; i < frontUnits.Count; i++)
        {
            if (self_order != i)
            {
                battle_chara[order] = frontUnits[i] == null || frontUnits[i].m_bSupport ? "" : frontUnits[i].m_Param.m_BaseID;
                order++;
            }
        }
        var com_check = false;
        for (var i = 0; i < 3 && !com_check; i++)
        {
            if (i == 2)
            {
                com_check = CCombinationCondition.IsCombination(combinationSkillParam.m_CombinationID, allyParam.m_BaseID, battle_chara[0], battle_chara[1]);
            }
            else
            {
                com_check = CCombinationCondition.IsCombination(combinationSkillParam.m_CombinationID, allyParam.m_BaseID, battle_chara[i], "");
            }
        }
        return com_check;
    }
    #endregion
    /// <summary>
    /// Returns false before Start and while the open state is still below normalizedTime 1. It
    /// returns true in every other state, including any later one.
    /// </summary>
    public bool IsOpend()
    {
        if (m_Aniamtion == null)
        {
            return false;
        }
        AnimatorStateInfo info = m_Aniamtion.GetCurrentAnimatorStateInfo(0);
        if (info.IsName("com_window_dialog_act_in") && info.normalizedTime < 1.0f)
        {
            return false;
        }

        return true;
    }
    public GameObject GetOKButton()
    {
        return transform.Find("window/window/Btn/button_ok").gameObject;
    }
    /// <summary>
    /// Forces one layout pass and then turns the layout group off, so the OK button keeps a fixed
    /// position the tutorial can point at.
    /// </summary>
    public GameObject GetOKButtonTutorial()
    {
        var layout = transform.Find("window/window/Btn").GetComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        layout.SetLayoutHorizontal();
        layout.SetLayoutVertical();
        layout.enabled = false;
        return GetOKButton();
    }
}
#endregion
}
