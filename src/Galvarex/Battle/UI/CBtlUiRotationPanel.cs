/*
 * Drives one ally's status panel in the battle formation bar. It covers the HP and damage bars, a
 * three-segment SP gauge with a provisional overlay, the formation-skill cooldown icons, the
 * type-advantage animation, status-effect icons, reservation markers and up to three skill
 * shortcut buttons. Start waits until CUnitManager reports initialization finished, binds the
 * slot's CAllyUnit, points that unit's m_RotationPanel back at this panel and runs each Apply
 * method once. Battle code then pushes state in through the public Apply, Show, Hidden and Gray
 * methods, while Update advances the HP drain and SP count animations each frame from the flags
 * and goal values those methods set. Skill buttons registered with the button controller send taps
 * and long presses to two handlers that act only for the three front slots. Almost every element
 * is reached by a child path under this transform, so the prefab hierarchy must keep those names.
 */
using DG.Tweening;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Battle.UI
{
    /// <summary>
    /// 陣形ボタン UI.
    /// </summary>
    public class CBtlUiRotationPanel : MonoBehaviour
    {
        /// <summary>
        /// 予約アクション名会 (子オブジェクト名).
        /// </summary>
        private readonly IReadOnlyList<string> ReserveObjNames = new[] { "Nml", "Act_Skl", "Cmb_Skl", "Sp", "Rot_Skl" };

        /// <summary>
        /// SPゲージ.
        /// </summary>
        private UnityEngine.UI.Image[] m_SpBar { get; set; } = new Image[3];

        /// <summary>
        /// 仮SPゲージ.
        /// </summary>
        private UnityEngine.UI.Image[] m_TmpSpBar { get; set; } = new Image[3];

        /// <summary>
        /// 仮SPゲージのアニメ.
        /// </summary>
        private DOTweenAnimation[] m_TmpSpAnime { get; set; } = new DG.Tweening.DOTweenAnimation[3];

        /// <summary>
        /// 通常攻撃表示予約アクション名 (子オブジェクト名).
        /// </summary>
        private const string ReserveObjNameNormal = "Nml";

        /// <summary>
        /// 能動スキル表示予約アクション名 (子オブジェクト名).
        /// </summary>
        private const string ReserveObjNameASkill = "Act_Skl";

        /// <summary>
        /// 陣形スキル表示予約アクション名 (子オブジェクト名).
        /// </summary>
        private const string ReserveObjNameRSkill = "Rot_Skl";

        /// <summary>
        /// 連携スキル表示予約アクション名 (子オブジェクト名).
        /// </summary>
        private const string ReserveObjNameCSkill = "Cmb_Skl";

        /// <summary>
        /// 特殊スキル表示予約アクション名 (子オブジェクト名).
        /// </summary>
        private const string ReserveObjNameSP = "Sp";

        /// <summary>
        /// スキルゲージMAX値.
        /// </summary>
        private const int SP_BAR_MAX = 3;

        /// <summary>
        /// SpMaxの文字色 黄.
        /// </summary>
        private static readonly Color SpMaxColor = new Color(253.0f / 255.0f, 225.0f / 255.0f, 071.0f / 255.0f, 255.0f / 255.0f);

        /// <summary>
        /// Tmpの文字色 黄緑.
        /// </summary>
        private static readonly Color TmpSpColor = new Color(138.0f / 255.0f, 252.0f / 255.0f, 034.0f / 255.0f, 255.0f / 255.0f);

        /// <summary>
        /// キャラクタ.
        /// </summary>
        private CAllyUnit m_Unit;

        /// <summary>
        /// HP値の本来の色.
        /// </summary>
        private Color m_HpValueDefaultColor;

        /// <summary>
        /// HPバーの本来の色.
        /// </summary>
        private Color m_HpBarDefaultColor;

        /// <summary>
        /// HPバー.
        /// </summary>
        private UnityEngine.UI.Image m_HpBar { get; set; }

        /// <summary>
        /// HPを減らすバー.
        /// </summary>
        private UnityEngine.UI.Image m_HpDamageBar { get; set; }

        /// <summary>
        /// HPをバーで減らす演出中かどうか.
        /// </summary>
        private bool m_IsMoveHpDamageBar { get; set; }

        /// <summary>
        /// SPゲージの目的の値.
        /// </summary>
        private int m_SpValueGoal { get; set; }

        /// <summary>
        /// SPゲージの現在の値.
        /// </summary>
        private int m_SpValueNow { get; set; }

        /// <summary>
        /// SPゲージのTMPゲージの値.
        /// </summary>
        private int m_TmpSpValue { get; set; }

        /// <summary>
        /// SPゲージの数字.
        /// </summary>
        private TextMeshProUGUI m_SpText { get; set; }

        /// <summary>
        /// SPゲージを演出で動かすかどうか.
        /// </summary>
        private bool m_IsMoveSpBar { get; set; }

        /// <summary>
        /// 状態異常一覧の描画ページ.
        /// </summary>
        private int m_StatusEffectIconPage { get; set; }

        /// <summary>
        /// 状態異常(制限系) の描画ページ.
        /// </summary>
        private int m_AbnormalIconPage { get; set; }

        /// <summary>
        /// 適正ボタン.
        /// </summary>
        private Animator m_TypeAnimator;

        /// <summary>
        /// 条件付きスキルの状態異常一覧.
        /// </summary>
        private Image m_AbnormalIcon;

        /// <summary>
        /// Buttonコントローラー.
        /// </summary>
        private Obdanor.Feature.CButtonCtr m_ButtonCtr;

        /// <summary>
        /// ボタンコントローラー取得.
        /// </summary>
        private void Awake()
        {
            // ボタンコントローラー生成.
            m_ButtonCtr = new ();
            // The controller is bound to the parent canvas rect found from this object, and Update
            // forwards every frame to it. The skill buttons it handles are registered later in
            // InitSkillShortcut, which Start only reaches after waiting for the unit manager.
            m_ButtonCtr.Initialize(SelbeDex.CGameObjCtr.GetParentCanvasRectTransform(this.gameObject, true));
        }

        /// <summary>
        /// 開始時処理.
        /// 前後も画像がないと処理ができないため、Start処理内で記述.
        /// </summary>
        private IEnumerator Start()
        {
            // 適正ボタンのアニメーションコンポーネントを取得.
            m_TypeAnimator = this.transform.Find("ClassInfo").GetComponent<Animator>();

            // 状態異常(有利不利以外)アイコンの取得.
            m_AbnormalIcon = this.transform.Find("Condition/Icon").GetComponent<UnityEngine.UI.Image>();
            // The icon starts fully transparent. Only UpdateAbnormalIcon raises its alpha, and
            // only when the unit carries one of the effect IDs listed there and that effect has a
            // panel sprite.
            m_AbnormalIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            // ユニットマネージャーの初期化待ち.
            yield return new WaitWhile(() => CUnitManager.m_Instance.m_bInitializeEnd == false);

            // オブジェクト名から番号を取得して初期化.
            int i_Idx = int.Parse(this.gameObject.name.Replace("RotationPanel", "")) - 1;

            // バー取得.
            m_HpBar = this.transform.Find("HPInfo/Fill").GetComponent<UnityEngine.UI.Image>();
            // The bars are fetched before the unit lookup below, so ShowAbsence can zero them when
            // the slot turns out to be empty.
            m_HpDamageBar = this.transform.Find("HPInfo/FillDamage").GetComponent<UnityEngine.UI.Image>();
            // The text and bar colours are captured before any Apply call recolours them.
            // GetHPNumColor and ApplyHpBar return to these values whenever HP is full.
            m_HpValueDefaultColor = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>().color;
            m_HpBarDefaultColor = m_HpBar.color;

            // メモリーオフUI.
            this.transform.Find("HPInfo_off").gameObject.SetActive(false);

            // 数値.
            m_SpText = this.transform.Find("SPInfo/Text").GetComponent<TextMeshProUGUI>();

            // SPゲージの取得.
            for (int i_SpSheet = 0; i_SpSheet < SP_BAR_MAX; i_SpSheet++)
            {
                // D2 formatting pads the one-based index, so the real segments resolve to
                // FillSP01, FillSP02 and FillSP03. Index 0 is the lowest segment, which every
                // gauge loop in this class fills first.
                string i_Path = string.Format("SPInfo/Gauge/FillSP{0:D2}", i_SpSheet + 1);
                m_SpBar[i_SpSheet] = this.transform.Find(i_Path).GetComponent<UnityEngine.UI.Image>();
            }

            // TmpSPゲージの取得.
            for (int i_SpSheet = 0; i_SpSheet < SP_BAR_MAX; i_SpSheet++)
            {
                // The overlay segments use the same numbering under another prefix. The Image and
                // the DOTweenAnimation are taken from the same child, so index i in both arrays
                // refers to one object.
                string i_Path = string.Format("SPInfo/Gauge/FillSPHERE{0:D2}", i_SpSheet + 1);
                m_TmpSpBar[i_SpSheet] = this.transform.Find(i_Path).GetComponent<UnityEngine.UI.Image>();
                m_TmpSpAnime[i_SpSheet] = this.transform.Find(i_Path).GetComponent<DG.Tweening.DOTweenAnimation>();
            }

            // メモリーオフUI.
            this.transform.Find("SPInfo_off").gameObject.SetActive(false);

            // インデックスから保有キャラクター情報を引っ張ってくる.
            m_Unit = CUnitManager.m_Instance.m_AllyUnits[i_Idx] as CAllyUnit;
            // A null entry, or a unit that is not a CAllyUnit, takes the absence path. m_Unit then
            // stays null, and every Apply method that checks it returns early.
            if (m_Unit == null)
            {
                // キャラがいない場合.
                ShowAbsence();
            }
            else
            {
                // 陣形パネルの情報を持たせる.
                m_Unit.m_RotationPanel = this;

                // 助っ人の場合助っ人マークの表示ON.
                if (m_Unit.m_bSupport == true)
                {
                    this.transform.Find("GuestInfp").gameObject.SetActive(true);
                }

                // 予約アクション表示をOFF.
                foreach (string i_ObjName in ReserveObjNames)
                {
                    // Every child of both task rows is switched off, clearing any reservation
                    // markers the prefab shows before the skills and gauges are applied.
                    Transform i_Child = this.transform.Find("Tasks/First");
                    for (int i = 0; i < i_Child.childCount; i++)
                    {
                        i_Child.GetChild(i).gameObject.SetActive(false);
                    }

                    i_Child = this.transform.Find("Tasks/Second");
                    for (int i = 0; i < i_Child.childCount; i++)
                    {
                        i_Child.GetChild(i).gameObject.SetActive(false);
                    }
                }

                // スキルを初期化.
                InitSkillShortcut();

                // スキルアイコン適応.
                ApplySkillShortcut();

                // 連携スキルアイコン表示.
                ApplyCombinationSkillIcon();

                // 適正アイコンを有利不利に合わせて変更.
                ApplyTypeIcon();

                // HPバー.
                ApplyHpBar();

                // SPバーを適応.
                this.ApplySpBarSync(0, false);

                // 陣形スキルを適応.
                ApplyRotationSkillInfo(-1);

                // 状態異常アイコンを適応.
                ApplyStatusEffectIcon();

                // HPバー位置を補正.
                m_HpDamageBar.fillAmount = m_HpBar.fillAmount;

                // スキルショートカット設定適応.
                if (CGameWork.m_OptionData.m_bSkillShortcut == true)
                {
                    // With the shortcut option on, the three buttons end Start disabled even
                    // though ApplySkillShortcut enabled them above. With the option off, the whole
                    // shortcut group is hidden instead.
                    DisableSkillShortcut();
                }
                else
                {
                    HiddenSkillShortcut();
                }

                // The dead check runs after all the Apply calls, so ShowDead's grey tints and
                // retire label overwrite the colours those calls set.
                if (m_Unit.m_Param.IsDead() == true)
                {
                    // 死亡.
                    ShowDead();
                }

                // Start finishes with both task rows cleared. The front-select frame is left in
                // its idle clip only if this unit is one of the provisional front units.
                HiddenReserveAction();
            }
        }

        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
            // Runs every frame, including while Start is still waiting. The two animations below
            // only touch the bar fields once their flags are set, and the methods that set those
            // flags run only after Start has assigned the bars.
            m_ButtonCtr.Update();

            // HPバーのアニメ.
            if (m_IsMoveHpDamageBar == true
                && m_HpDamageBar.fillAmount > m_HpBar.fillAmount)
            {
                // The drain removes 1/50 of a full bar per frame, so a drop from 1.0 to 0.5 takes
                // 25 frames. The snap stops overshoot and clears the flag, so draining stops until
                // StartHpBarAnime sets it again.
                m_HpDamageBar.fillAmount -= 1.0f / 50.0f;
                if (m_HpDamageBar.fillAmount <= m_HpBar.fillAmount)
                {
                    m_HpDamageBar.fillAmount = m_HpBar.fillAmount;
                    m_IsMoveHpDamageBar = false;
                }
            }

            if (m_IsMoveSpBar == true)
            {
                bool i_EndSp = false;
                bool i_EndTmpSp = false;

                // i_Param is only read by the colour choice further down, which compares the shown
                // value against m_SpMax.
                CAllyParam i_Param = m_Unit.m_Param as CAllyParam;

                // SPのアニメ.
                if (m_SpValueGoal > m_SpValueNow)
                {
                    // The real gauge climbs 200 SP per frame and is clamped to the goal. The loop
                    // fills each segment the value passes and gives the first segment that holds
                    // the value its fraction. With segment size G and a value of 1.5G, segment 0
                    // gets 1.0 and segment 1 gets 0.5, and the break leaves segment 2 as it was.
                    m_SpValueNow += 200;

                    // 超過をデフォルト値に再設定.
                    if (m_SpValueNow > m_SpValueGoal)
                    {
                        m_SpValueNow = m_SpValueGoal;
                    }

                    // ゲージの更新
                    for (int i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (m_SpValueNow <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            // デフォルトのアップデート.
                            m_SpBar[i_Cnt].fillAmount = (float)(m_SpValueNow - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                            break;
                        }
                        else
                        {
                            m_SpBar[i_Cnt].fillAmount = 1.0f;
                        }
                    }
                }
                else if (m_SpValueGoal < m_SpValueNow)
                {
                    // A falling value steps down 200 per frame. Reaching the goal here only marks
                    // the real gauge as finished when the goal is below zero; otherwise the
                    // equality branch reports the end on the next frame.
                    m_SpValueNow -= 200;

                    // 超過をデフォルト値に再設定.
                    if (m_SpValueNow < m_SpValueGoal)
                    {
                        m_SpValueNow = m_SpValueGoal;
                        if (m_SpValueNow < 0)
                        {
                            m_SpValueNow = 0;
                            i_EndSp = true;
                        }
                    }

                    // ゲージの更新
                    for (int i_Cnt = SP_BAR_MAX - 1; i_Cnt >= 0; i_Cnt--)
                    {
                        // The loop walks segments from the top, emptying those wholly above the
                        // value and giving the containing one its fraction. At a boundary such as
                        // exactly G, segment 1's range G to 2G matches first, so segment 1 becomes
                        // 0.0 and segment 0 keeps its fill.
                        if ((CAllyParam.SP_GAUGE_MAX * i_Cnt <= m_SpValueNow) && (m_SpValueNow <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1))))
                        {
                            // デフォルトのアップデート.
                            m_SpBar[i_Cnt].fillAmount = (float)(m_SpValueNow - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                            break;
                        }
                        else
                        {
                            m_SpBar[i_Cnt].fillAmount = 0.0f;
                        }
                    }
                }
                else
                {
                    // The goal already equals the current value, so the real gauge counts as
                    // finished this frame.
                    i_EndSp = true;
                }

                // SP値の表示.
                int i_SumValueView = (int.Parse(m_SpText.text.Replace("%", "")) * 100);

                // SPのアニメ.
                int i_SumValue = m_SpValueGoal + m_TmpSpValue;
                // The overlay animates the value shown as text, not a stored field. The percent
                // text is parsed back and multiplied by 100, so "45%" gives 4500, and the target
                // is the real goal plus m_TmpSpValue. This relies on the text always holding an
                // integer followed by %, and every writer in this class keeps that form.
                if (i_SumValue > i_SumValueView)
                {
                    // The rising overlay value steps 200 per frame and fills the overlay segments
                    // with the same ascending loop as the real gauge. Reaching the target clamps
                    // the value and ends the overlay animation.
                    i_SumValueView += 200;

                    // 超過をデフォルト値に再設定.
                    if (i_SumValueView > i_SumValue)
                    {
                        i_SumValueView = i_SumValue;
                        i_EndTmpSp = true;
                    }

                    // ゲージの更新
                    for (int i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (i_SumValueView <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            // デフォルトのアップデート.
                            m_TmpSpBar[i_Cnt].fillAmount = (float)(i_SumValueView - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                            break;
                        }
                        else
                        {
                            m_TmpSpBar[i_Cnt].fillAmount = 1.0f;
                        }
                    }
                }
                else if (i_SumValue < i_SumValueView)
                {
                    // A falling overlay value steps down 200, is clamped to the target and then to
                    // zero, and the overlay ends once clamped.
                    i_SumValueView -= 200;

                    // 超過をデフォルト値に再設定.
                    if (i_SumValueView < i_SumValue)
                    {
                        i_SumValueView = i_SumValue;
                        if (i_SumValueView < 0)
                        {
                            i_SumValueView = 0;
                        }

                        i_EndTmpSp = true;
                    }

                    // ゲージの更新
                    for (int i_Cnt = SP_BAR_MAX - 1; i_Cnt >= 0; i_Cnt--)
                    {
                        // デフォルトのアップデート.
                        if ((CAllyParam.SP_GAUGE_MAX * i_Cnt <= i_SumValueView) && (i_SumValueView <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1))))
                        {
                            m_TmpSpBar[i_Cnt].fillAmount = (float)(i_SumValueView - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                            break;
                        }
                        else
                        {
                            m_TmpSpBar[i_Cnt].fillAmount = 0.0f;
                        }
                    }
                }
                else
                {
                    // When the shown value already equals the target, the overlay counts as
                    // finished.
                    i_EndTmpSp = true;
                }

                // SP値の表示.
                int i_ViewSp = i_SumValueView / 100;
                // Integer division drops the last two digits, so 4750 shows as 47% and the next
                // frame resumes from 4700.
                m_SpText.text = string.Format("{0}%", i_ViewSp);

                // When the shown value equals m_SpMax, the text takes the max yellow if the real
                // goal alone is max, or the provisional green if the overlay supplies part of it.
                // Below max, any positive provisional amount gives green; otherwise the text is
                // white.
                if (i_SumValueView == i_Param.m_SpMax)
                {
                    // 満タンの場合.
                    if (this.m_SpValueGoal == i_Param.m_SpMax)
                    {
                        // 全然増えてない場合は通常表示(黄色さんタグ)
                        m_SpText.color = SpMaxColor;
                    }
                    else
                    {
                        // 仮加算がある場合は薄黄緑.
                        m_SpText.color = TmpSpColor;
                    }
                }
                else if (m_TmpSpValue > 0)
                {
                    // そのものの値で満タンではないが、増加値がある場合はまだ薄黄緑.
                    m_SpText.color = TmpSpColor;
                }
                else
                {
                    // 通常状態（特殊色なし）の場合白表示.
                    m_SpText.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }

                // The animation stops only when both gauges finish in the same frame. If no
                // provisional amount remains, the overlay segments are emptied so no green fill is
                // left behind.
                if (i_EndSp == true && i_EndTmpSp == true)
                {
                    // 演出終了.
                    m_IsMoveSpBar = false;

                    if (m_TmpSpValue == 0)
                    {
                        // 仮ゲージがない場合非表示.
                        for (int i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                        {
                            m_TmpSpBar[i_Cnt].fillAmount = 0.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// スキル1～3のクリック時処理.
        /// </summary>
        private void _OnClick(Obdanor.Feature.CButton i_Btn)
        {
            string i_Key = i_Btn.m_Key;

            // 演出のスキップ処理.
            CBattle.m_Instance.m_Action.SkipSupportSkillEffect();
            // Both skip calls run before anything else. When SkipHeroSkillEffect returns false,
            // the tap is spent on that and no skill action follows.
            if (CBattle.m_Instance.m_Action.SkipHeroSkillEffect() == false)
            {
                return;
            }

            // オブジェクト名から番号を取得して初期化.
            int i_Idx = int.Parse(this.gameObject.name.Replace("RotationPanel", "")) - 1;
            // The slot index comes from the object name, so RotationPanel3 gives 2, and a name
            // without a number after that prefix makes int.Parse throw. Only the three slots
            // starting at m_TmpFrontTopIdx, wrapping modulo 7, count as front: a top index of 6
            // gives slots 6, 0 and 1. Taps on any other slot do nothing.
            int i_Front = CUnitManager.m_Instance.m_TmpFrontTopIdx;
            if ((i_Idx != i_Front) && (i_Idx != ((i_Front + 1) % 7)) && (i_Idx != ((i_Front + 2) % 7)))
            {
                // 前衛でないキャラは無効.
                return;
            }

            // Only the keys registered by InitSkillShortcut are handled. "Skill_02" maps to index
            // 1 of the GetActSptSkill list, the same list InitSkillShortcut used to assign the
            // keys, so both must see the skills in the same order.
            if (i_Key == "Skill_01" || i_Key == "Skill_02" || i_Key == "Skill_03")
            {
                int i_Skill_Idx = int.Parse(i_Key.Replace("Skill_", "")) - 1;

                // キャラ情報から持ってるスキルのリストを作る.
                List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

                // ヒロイン選択ウィンドウを閉じる.
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();

                // オプション設定がON.
                if (CGameWork.m_OptionData.m_bSkillChoiceConfirm == true)
                {
                    // スキル確認ウィンドウ表示処理
                    CBattleUI.m_Instance.CreateSkillConfirmWindow(i_SkillParams[i_Skill_Idx]);


                    // 待機コルーチン発行
                    StartCoroutine(ConfirmWindowSubProcess(i_Btn));

                    // 効果音再生.
                    CSound.PlaySE(CSnddef.SE_OPEN);
                }
                else
                {
                    // Without the confirm option the tap goes straight to target selection, but
                    // only for a skill whose CanUse is true and only while no confirm window is
                    // open. The provisional single-target list is cleared first, so a target
                    // chosen earlier is not carried into the new window.
                    if (i_SkillParams[i_Skill_Idx].CanUse() == true)
                    {
                        // スキルターゲット選択ウィンドウ表示処理
                        if (CBattleUI.m_Instance.m_SkillConfirmWindow != null)
                        {
                            return;
                        }

                        i_SkillParams[i_Skill_Idx].m_TmpSingleTarget.Clear();

                        // スキルターゲット選択ウィンドウ生成
                        CBattleUI.m_Instance.CreateTargetSelectWindow(i_SkillParams[i_Skill_Idx]);

                        // 前衛全員プレイで選択ウィンドウ起動中.
                        foreach (CAllyUnit i_Frontunit in CUnitManager.m_Instance.GetTmpFrontUnit())
                        {
                            // Shortcut buttons on every provisional front unit's panel are
                            // disabled while the target window is open. Null entries in the front
                            // list are skipped.
                            if (i_Frontunit != null)
                            {
                                i_Frontunit.m_RotationPanel.DisableSkillShortcut();
                            }
                        }

                        // スタミナボタンアニメ再生.
                        i_Btn.PlayAnime(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);

                        // 効果音再生.
                        CSound.PlaySE(CSnddef.SE_SELECT);
                    }
                }
            }
        }

        /// <summary>
        /// スキル1～3の長タップ時処理.
        /// </summary>
        private void _OnLongPress(Obdanor.Feature.CButton i_Btn)
        {
            // オブジェクト名から番号を取得して初期化.
            int i_Idx = int.Parse(this.gameObject.name.Replace("RotationPanel", "")) - 1;
            // A long press applies the same front-slot rule as a tap but makes no effect-skip
            // calls. It always opens the confirm window, whatever m_bSkillChoiceConfirm is set to.
            int i_Front = CUnitManager.m_Instance.m_TmpFrontTopIdx;
            if ((i_Idx != i_Front) && (i_Idx != ((i_Front + 1) % 7)) && (i_Idx != ((i_Front + 2) % 7)))
            {
                // 前衛でないキャラは無効.
                return;
            }

            string i_Key = i_Btn.m_Key;

            if (i_Key == "Skill_01" || i_Key == "Skill_02" || i_Key == "Skill_03")
            {
                int i_Skill_Idx = int.Parse(i_Key.Replace("Skill_", "")) - 1;

                // キャラ情報から持ってるスキルのリストを作る.
                List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

                // ヒロイン選択ウィンドウを閉じる.
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();

                // スキル確認ウィンドウ表示処理
                CBattleUI.m_Instance.CreateSkillConfirmWindow(i_SkillParams[i_Skill_Idx]);

                // 待機コルーチン発行
                StartCoroutine(ConfirmWindowSubProcess(i_Btn));

                // 効果音再生.
                CSound.PlaySE(CSnddef.SE_OPEN);
            }
        }

        /// <summary>
        /// 確認ウィンドウ表示待機処理
        /// </summary>
        private IEnumerator ConfirmWindowSubProcess(Obdanor.Feature.CButton i_Btn)
        {
            // アニメ停止.
            i_Btn.GetAnimatorComponent().enabled = false;

            // A fresh CInput is created on every poll, and the wait continues until it reports a
            // touch end. The button's animator stays disabled for that time, freezing its current
            // pose, and is re-enabled before the Normal clip is replayed.
            yield return new WaitWhile(() =>
            {
                SelbeDex.CInput i_InputTrigger = new ();
                return i_InputTrigger.IsTouchEnd(true) == false;
            });

            // アニメ再生.
            i_Btn.GetAnimatorComponent().enabled = true;

            // 通常アニメに戻す.
            i_Btn.PlayAnime(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
        }

        /// <summary>
        /// HPバー適応.
        /// </summary>
        public void ApplyHpBar()
        {
            if (m_Unit == null)
            {
                return;
            }

            // HPゲージ更新.
            float hpPercent = (float)m_Unit.m_Param.m_HpUI / (float)m_Unit.m_Param.m_HpMaxUI;
            // Comparing the old fill with the new ratio detects a drop before the fill is
            // overwritten. The ratio uses the UI HP values, so 300 of 1000 gives 0.3.
            var i_IsDamaged = m_HpBar.fillAmount > hpPercent;
            m_HpBar.fillAmount = hpPercent;

            // HP値表示更新.
            var hpText = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>();
            hpText.text = SelbeDex.CString.ChangeCommaNumberL(m_Unit.m_Param.m_HpUI);
            hpText.color = GetHPNumColor();

            // HPゲージを色更新
            if (hpPercent >= 1.0f)
            {
                // Full HP keeps the colour captured in Start. At or below 30%, as with 300 of
                // 1000, the bar turns red, and anything between uses an amber colour.
                m_HpBar.color = m_HpBarDefaultColor;
            }
            else if (hpPercent <= 0.3f)
            {
                m_HpBar.color = new Color32(255, 0, 0, 255);
            }
            else
            {
                m_HpBar.color = new Color32(255, 192, 0, 255);
            }

            // On a rise or no change the damage bar snaps to the new fill at once. On a drop it
            // stays above the HP bar, so a later StartHpBarAnime call can drain it in Update.
            if (i_IsDamaged == false)
            {
                // 回復時はダメージの減少起動をしてはいけない.
                m_HpDamageBar.fillAmount = m_HpBar.fillAmount;
            }
        }

        /// <summary>
        /// HP演出処理開始.move
        /// </summary>
        public void StartHpBarAnime()
        {
            // Meant to follow ApplyHpBar. A damage bar left above the HP bar starts the per-frame
            // drain; otherwise the two are aligned at once.
            if (m_HpBar.fillAmount < m_HpDamageBar.fillAmount)
            {
                // ダメージ演出.
                m_IsMoveHpDamageBar = true;
            }
            else
            {
                // 回復演出.
                m_HpDamageBar.fillAmount = m_HpBar.fillAmount;
            }
        }

        /// <summary>
        /// 非同期SPバー適応.
        /// 非同期を行うとき演出の場合.
        /// スキル確認ウィンドウ(簡易演出)など.
        /// </summary>
        public void ApplySpBarAsync(int i_Sp, int i_AddTmp = 0, bool i_Anime = true)
        {
            if (m_Unit == null)
            {
                return;
            }

            if (i_Anime == true)
            {
                // The animated path only sets goals for Update to chase. A dead unit targets 0 and
                // other units the given SP, capped at m_SpMax, and the provisional amount is
                // stored for the overlay.
                CAllyParam i_Param = m_Unit.m_Param as CAllyParam;
                if (i_Param.IsDead())
                {
                    m_SpValueGoal = 0;
                }
                else
                {
                    m_SpValueGoal = i_Sp;
                }

                if (m_SpValueGoal > i_Param.m_SpMax)
                {
                    m_SpValueGoal = i_Param.m_SpMax;
                }

                m_IsMoveSpBar = true;
                m_TmpSpValue = i_AddTmp;

                // The animation's starting value is rebuilt from what the segments currently show.
                // With segment size G, fills of 1.0, 0.5 and 0.0 give 1.5G, and the int cast
                // truncates each product.
                m_SpValueNow = 0;
                for (int i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                {
                    m_SpValueNow += (int)(m_SpBar[i_Cnt].fillAmount * CAllyParam.SP_GAUGE_MAX);
                }
            }
            else
            {
                // SP値の表示.
                int i_ViewSp = (i_Sp + i_AddTmp) / 100;
                // Without animation, the text, colour and segments are written at once. The text
                // is (SP + provisional) / 100 as a percent. Yellow applies only when SP is exactly
                // 30000 and green when a provisional amount is positive; in any other case the
                // colour is left as it was.
                m_SpText.text = string.Format("{0}%", i_ViewSp);

                if (i_Sp == 30000)
                {
                    // 満タンは常に黄色演出.
                    m_SpText.color = SpMaxColor;
                }
                else if (i_AddTmp > 0)
                {
                    // TMPがある場合は黄緑色
                    m_SpText.color = TmpSpColor;
                }

                // デフォルトのスキルバーの更新.
                int i_Cnt = 0;
                // Segments wholly below the value are filled, and the loop stops at the first
                // segment that contains it. For 2.5G, segments 0 and 1 get 1.0 and the break
                // leaves i_Cnt at 2.
                for (i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                {
                    if (i_Sp <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                    {
                        break;
                    }

                    m_SpBar[i_Cnt].fillAmount = 1.0f;
                }

                // If the value passes all three segments, i_Cnt has reached the array length and
                // nothing more is written here. Otherwise the containing segment gets its
                // fraction, so 2.5G gives segment 2 a fill of 0.5.
                if (i_Cnt < m_SpBar.Length) // 配列の最大値で止める.
                {
                    m_SpBar[i_Cnt].fillAmount = (float)(i_Sp - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                    i_Cnt++;
                    for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (i_Sp > (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            m_SpBar[i_Cnt].fillAmount = 1.0f;
                        }
                    }
                }

                if (i_AddTmp > 0)
                {
                    // デフォルトのスキルバーの更新.
                    int i_TmpValue = i_Sp + i_AddTmp;
                    for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (i_TmpValue <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            break;
                        }

                        m_TmpSpBar[i_Cnt].fillAmount = 1.0f;
                    }

                    if (i_Cnt < m_TmpSpBar.Length) // 配列の最大値で止める.
                    {
                        m_TmpSpBar[i_Cnt].fillAmount = (float)(i_TmpValue - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                        i_Cnt++;
                        for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                        {
                            if (i_TmpValue > (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                            {
                                m_TmpSpBar[i_Cnt].fillAmount = 1.0f;
                            }
                        }
                    }
                }
                else if (i_AddTmp == 0)
                {
                    // With no provisional amount, every overlay segment is emptied.
                    for (int i_ClrCnt = 0; i_ClrCnt < SP_BAR_MAX; i_ClrCnt++)
                    {
                        m_TmpSpBar[i_ClrCnt].fillAmount = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// 同期SPバー適応.
        /// 同期を行うとき即時性が高い場合.
        /// 行動順確定ボタン押したときの仮ゲージ演出.
        /// 勝利処理.
        /// </summary>
        public void ApplySpBarSync(int i_AddTmp = 0, bool i_Anime = true)
        {
            if (m_Unit == null)
            {
                return;
            }

            // Sync takes no SP argument and always reads the unit's own m_Sp.
            CAllyParam i_Param = m_Unit.m_Param as CAllyParam;
            int i_Value = i_Param.m_Sp;
            if (i_Anime == true)
            {
                // When no animation is in progress (current equals goal), the start is reset to
                // m_SpUI, so the count runs from the value the UI last recorded. The goal then
                // becomes m_Sp and Update takes over.
                if (m_SpValueNow == m_SpValueGoal)
                {
                    // Goalの値が今の値が同じ時は表示内容を指定して再描画をする.
                    m_SpValueNow = i_Param.m_SpUI;
                }

                m_SpValueGoal = i_Value;
                m_IsMoveSpBar = true;
                m_TmpSpValue = i_AddTmp;
            }
            else
            {
                // SP値の表示.
                int i_ViewSp = (i_Value + i_AddTmp) / 100;
                // The text uses the same percent and colour rules as the non-animated branch of
                // ApplySpBarAsync, applied to m_Sp instead of a passed value.
                m_SpText.text = string.Format("{0}%", i_ViewSp);

                if (i_Value == 30000)
                {
                    // 満タンは常に黄色演出.
                    m_SpText.color = SpMaxColor;
                }
                else if (i_AddTmp > 0)
                {
                    // 3人選択中はさんタグを緑に.
                    m_SpText.color = TmpSpColor;
                }

                // デフォルトのスキルバーの更新.
                int i_Cnt = 0;
                // The real segments are filled with the same loop as in ApplySpBarAsync: for 1.5G,
                // segment 0 gets 1.0 and segment 1 gets 0.5.
                for (i_Cnt = 0; i_Cnt < SP_BAR_MAX; i_Cnt++)
                {
                    if (i_Value <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                    {
                        break;
                    }

                    m_SpBar[i_Cnt].fillAmount = 1.0f;
                }

                if (i_Cnt < m_SpBar.Length) // 配列の最大値で止める.
                {
                    m_SpBar[i_Cnt].fillAmount = (float)(i_Value - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                    i_Cnt++;
                    for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (i_Value > (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            m_SpBar[i_Cnt].fillAmount = 1.0f;
                        }
                    }
                }

                if (i_AddTmp > 0)
                {
                    int i_TmpValue = i_Value + i_AddTmp;

                    // デフォルトのスキルバーの更新.
                    for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                    {
                        if (i_TmpValue <= (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                        {
                            break;
                        }

                        m_TmpSpBar[i_Cnt].fillAmount = 1.0f;
                    }

                    if (i_Cnt < m_TmpSpBar.Length) // 配列の最大値で止める.
                    {
                        m_TmpSpBar[i_Cnt].fillAmount = (float)(i_TmpValue - (CAllyParam.SP_GAUGE_MAX * i_Cnt)) / (float)CAllyParam.SP_GAUGE_MAX;
                        i_Cnt++;
                        for (; i_Cnt < SP_BAR_MAX; i_Cnt++)
                        {
                            if (i_TmpValue > (CAllyParam.SP_GAUGE_MAX * (i_Cnt + 1)))
                            {
                                m_TmpSpBar[i_Cnt].fillAmount = 1.0f;
                            }
                        }

                        return;
                    }
                }
                else if (i_AddTmp == 0)
                {
                    for (int i_ClrCnt = 0; i_ClrCnt < SP_BAR_MAX; i_ClrCnt++)
                    {
                        m_TmpSpBar[i_ClrCnt].fillAmount = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// 陣形スキル適応.
        /// </summary>
        public void ApplyRotationSkillInfo(int i_Time = -1)
        {
            // A negative i_Time, the default, means the remaining cool time is read from the
            // formation skill. A caller can pass a non-negative count to show that instead.
            if (m_Unit == null)
            {
                return;
            }

            CAllyParam i_Param = m_Unit.m_Param as CAllyParam;
            int i_Tm = i_Time < 0 ? i_Param.m_RotationSkill.GetCoolTime() : i_Time;

            string i_Path = string.Empty;
            Transform i_Transform = null;
            // Apart from the dead case there are three display states. A countdown plate shows
            // while the count is above 0, the front icon shows when the unit is among the
            // provisional front units, and the back icon shows otherwise; each branch hides the
            // other two.
            if (i_Param.IsDead() == true)
            {
                ShowDeadRotationSkillInfo();
                return;
            }
            else if (i_Tm > 0)
            {
                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate");
                i_Transform = this.transform.Find(i_Path);
                if (i_Transform.gameObject.activeSelf == false)
                {
                    i_Transform.gameObject.SetActive(true);
                }

                i_Path += string.Format("/RSTime");
                Transform i_Child = this.transform.Find(i_Path);
                if (i_Child.gameObject.activeSelf == false)
                {
                    i_Child.gameObject.SetActive(true);
                }

                TextMeshProUGUI i_TimeText = i_Child.GetComponent<TextMeshProUGUI>();
                // The text still holds the previous count, so comparing it with the new one
                // detects a change and replays the count effect from its start. The text must
                // parse as an integer, including the prefab's initial text on the first call.
                if (int.Parse(i_TimeText.text) != i_Tm)
                {
                    // 時間が異なる場合エフェクトを再生.
                    i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate/CountEffect");
                    Transform i_EffectBG = this.transform.Find(i_Path);
                    if (i_EffectBG.gameObject.activeSelf == false)
                    {
                        i_EffectBG.gameObject.SetActive(true);
                    }

                    var i_Anime = i_EffectBG.GetComponent<SimpleAnimation>();
                    i_Anime.Rewind();
                    i_Anime.Play("Default");
                }
                else
                {
                    // 演出無しはエフェクト非表示.
                    i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate/CountEffect");
                    Transform i_EffectBG = this.transform.Find(i_Path);
                    if (i_EffectBG.gameObject.activeSelf == true)
                    {
                        i_EffectBG.gameObject.SetActive(false);
                    }
                }

                i_TimeText.text = i_Tm.ToString();

                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_f");
                this.transform.Find(i_Path).gameObject.SetActive(false);
                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b");
                this.transform.Find(i_Path).gameObject.SetActive(false);
            }
            else if (CUnitManager.m_Instance.GetTmpFrontUnit().Contains(m_Unit) == true)
            {
                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_f");
                i_Transform = this.transform.Find(i_Path);
                if (i_Transform.gameObject.activeSelf == false)
                {
                    i_Transform.gameObject.SetActive(true);
                }

                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b");
                i_Transform = this.transform.Find(i_Path);
                // Whether the back icon was showing beforehand is recorded, so the front icon's
                // entry effect plays only when the unit has just moved from back to front.
                bool i_IsEffect = i_Transform.gameObject.activeSelf;
                if (i_Transform.gameObject.activeSelf == true)
                {
                    i_Transform.gameObject.SetActive(false);
                }

                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate");
                if (this.transform.Find(i_Path).gameObject.activeSelf == true)
                {
                    this.transform.Find(i_Path).gameObject.SetActive(false);
                }

                // 表示するアイコンが変わるときはエフェクトを再生.
                if (i_IsEffect == true)
                {
                    i_Path = string.Format("RotationSkillInfo/icon_RS_skill_f/RotationSkillInfo_in");
                    var i_Anime = this.transform.Find(i_Path).GetComponent<SimpleAnimation>();
                    i_Anime.Rewind();
                    i_Anime.Play("Default");
                }
            }
            else
            {
                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_f");
                this.transform.Find(i_Path).gameObject.SetActive(false);

                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b");
                i_Transform = this.transform.Find(i_Path);
                if (i_Transform.gameObject.activeSelf == false)
                {
                    i_Transform.gameObject.SetActive(true);
                }

                i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate");
                // In the back branch, the entry effect plays only when the cooldown plate was
                // showing, meaning the count has just run out. Otherwise the effect object is
                // hidden.
                if (this.transform.Find(i_Path).gameObject.activeSelf == true)
                {
                    this.transform.Find(i_Path).gameObject.SetActive(false);

                    // 表示するアイコンが変わるときはエフェクトを再生.
                    i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b/RotationSkillInfo_in");
                    i_Transform = this.transform.Find(i_Path);
                    if (i_Transform.gameObject.activeSelf == false)
                    {
                        i_Transform.gameObject.SetActive(true);
                    }

                    var i_Anime = this.transform.Find(i_Path).GetComponent<SimpleAnimation>();
                    i_Anime.Rewind();
                    i_Anime.Play("Default");
                }
                else
                {
                    i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b/RotationSkillInfo_in");
                    this.transform.Find(i_Path).gameObject.SetActive(false);
                }
            }

            // The cancel mark shows while the unit cannot act or has the listed intercept state.
            // The null check lets a prefab without a Cancel child skip it.
            bool isActImpossible = m_Unit.IsActImpossible() || m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_106");
            i_Path = string.Format("RotationSkillInfo/Cancel");
            i_Transform = this.transform.Find(i_Path);
            if (i_Transform != null)
            {
                i_Transform.gameObject.SetActive(isActImpossible);
            }
        }

        /// <summary>
        /// 死亡時の陣形スキルアイコン適応.
        /// </summary>
        private void ShowDeadRotationSkillInfo()
        {
            // 表示.
            string i_Path = string.Format("RotationSkillInfo/icon_RS_skill_c_plate");
            // A dead unit keeps the plate visible without its count or effect, and both skill
            // icons are hidden. The plate is dimmed to half brightness, which GrayOff later sets
            // back to 1.0.
            Transform i_Transform = this.transform.Find(i_Path);
            if (i_Transform.gameObject.activeSelf == false)
            {
                i_Transform.gameObject.SetActive(true);
            }

            i_Path = "RotationSkillInfo/icon_RS_skill_c_plate/RSTime";
            this.transform.Find(i_Path).gameObject.SetActive(false);

            i_Path = "RotationSkillInfo/icon_RS_skill_c_plate/CountEffect";
            this.transform.Find(i_Path).gameObject.SetActive(false);

            i_Path = string.Format("RotationSkillInfo/icon_RS_skill_f");
            this.transform.Find(i_Path).gameObject.SetActive(false);

            i_Path = string.Format("RotationSkillInfo/icon_RS_skill_b");
            this.transform.Find(i_Path).gameObject.SetActive(false);

            Image i_Image = this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate").GetComponent<Image>();
            Color i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            this.transform.Find("RotationSkillInfo/Cancel").gameObject.SetActive(false);
        }

        /// <summary>
        /// 適正アイコン適応.
        /// </summary>
        public void ApplyTypeIcon()
        {
            if (m_Unit == null)
            {
                return;
            }

            CAllyParam i_CharaParam = m_Unit.m_Param as CAllyParam;

            string i_IconName = "";
            // Heroines (m_Heroine == 1) resolve the icon name from heroine data using their
            // rebuild and ExLv values. Every other unit uses character data with ExLv only. The
            // sprite is loaded from Class/<name>.png in the common icon bundle.
            if (i_CharaParam.m_Heroine == 1)
            {
                i_IconName = CIconUtility.GetTypeIcon(DHeroine.GetData(m_Unit.m_BaseID), i_CharaParam.m_Rebuild, i_CharaParam.m_ExLv);
            }
            else
            {
                i_IconName = CIconUtility.GetTypeIcon(DCharacter.GetData(m_Unit.m_BaseID), i_CharaParam.m_ExLv);
            }

            Image i_ImageComp = this.transform.Find("ClassInfo/Icon").GetComponent<Image>();
            Sprite i_Image = SelbeDex.CResource.LoadSpriteCreate("Class/" + i_IconName + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            i_ImageComp.sprite = i_Image;

            // The multiplier stays 1.0 unless a unit is marked and this unit's type has an entry
            // for the marked unit's type. Above 1.0 plays the advantage clip and below 1.0 the
            // disadvantage clip, while exactly 1.0 or a missing entry plays the normal clip.
            float i_Damage = 1.0f;

            if (CTarget.m_MarkingUnit != null)
            {
                // マークしているキャラがいる場合補正.
                DCharacterTypeData i_Data = DCharacterType.GetData(i_CharaParam.m_TypeID);
                if (i_Data.m_MagData.ContainsKey(CTarget.m_MarkingUnit.m_Param.m_TypeID) == true)
                {
                    i_Damage = i_Data.m_MagData[CTarget.m_MarkingUnit.m_Param.m_TypeID];
                }
            }

            // 有利不利適用.
            if (i_Damage > 1.0f)
            {
                SetCompaAdvantage();
            }
            else if (i_Damage < 1.0f)
            {
                SetCompaDisAdvantage();
            }
            else
            {
                SetCompaNormal();
            }
        }

        /// <summary>
        /// 連携スキルアイコン適応.
        /// </summary>
        public void ApplyCombinationSkillIcon()
        {
            if (m_Unit == null)
            {
                return;
            }

            CAllyParam i_CharaParam = m_Unit.m_Param as CAllyParam;
            // Units without combination skills hide the whole block. Otherwise a single usable
            // combination skill is enough to show the active ring in place of the availability
            // ring. The ?. lookups let prefabs without these children pass.
            if (i_CharaParam.m_CombinationSkill.Count == 0)
            {
                this.transform.Find("CombinationSkillInfo")?.gameObject.SetActive(false);
                return;
            }

            this.transform.Find("CombinationSkillInfo")?.gameObject.SetActive(true);

            bool i_CanUse = i_CharaParam.m_CombinationSkill.Where(x => x.CanUse()).Count() > 0;
            this.transform.Find("CombinationSkillInfo/AvailabilityMarkRing")?.gameObject.SetActive(!i_CanUse);
            this.transform.Find("CombinationSkillInfo/ActivateMarkRing")?.gameObject.SetActive(i_CanUse);
        }

        /// <summary>
        /// 行動予約表示.
        /// </summary>
        public void ShowReserveAction(BattleDefine.SkillGenre i_Type)
        {
            // 対象外のスキル種別は表示不要.
            if (i_Type != BattleDefine.SkillGenre.Normal
                && i_Type != BattleDefine.SkillGenre.Active
                && i_Type != BattleDefine.SkillGenre.Combination
                && i_Type != BattleDefine.SkillGenre.Special
                && i_Type != BattleDefine.SkillGenre.Rotation)
            {
                // Any other genre returns before either row is touched.
                return;
            }

            GameObject i_First = this.transform.Find("Tasks/First").gameObject;
            GameObject i_Second = this.transform.Find("Tasks/Second").gameObject;
            bool i_Anime = true;
            int i_SingleCmdCnt = 0;
            // Collects every queued command that involves this unit: combination commands that
            // list it among their units, and any other command that names it as the acting unit.
            AbstractCommand[] i_CmdList = CBattle.m_Instance.m_Action.GetCommandList()
                                        .Where(x => x != null && (
                                            x is CCombinationSkillSimple && (x as CCombinationSkillSimple).GetUnitList().Contains(m_Unit) ||
                                            x is CCombinationSkillSp && (x as CCombinationSkillSp).GetUnitList().Contains(m_Unit) ||
                                            x.m_ActUnit == m_Unit
                                        )).ToArray();

            // 陣形スキル以外の予約数を数える.
            foreach (var i_Cmd in i_CmdList)
            {
                // 陣形スキルの場合、発動タイミングを確認.
                if (i_Cmd is CRotationSkill)
                {
                    // Formation commands are not counted. Their timing sets i_Anime, which stays
                    // true when there is no formation command and, with several, reflects the last
                    // one in the list. Every other command adds one to i_SingleCmdCnt.
                    i_Anime = ((i_Cmd as CRotationSkill).m_SkillParam as CRotationSkillParam).m_ActTiming == CRotationSkillParam.ACT_TIMING[0];
                    continue;
                }

                i_SingleCmdCnt++;
            }

            // 予約数が1つ以上&&陣形でない行動数.
            if (i_CmdList.Count() == 1 && i_SingleCmdCnt == 1)
            {
                // A lone non-formation reservation starts from blank rows, so every marker in both
                // rows is cleared. With more commands, such as one formation and one normal, the
                // rows keep what they show.
                foreach (string i_ObjName in ReserveObjNames)
                {
                    i_First.transform.Find(i_ObjName).gameObject.SetActive(false);
                    i_Second.transform.Find(i_ObjName).gameObject.SetActive(false);
                }
            }

            // 対象の予約アクションを変える.
            Transform i_ReserveAction = null;
            switch (i_Type)
            {
                case BattleDefine.SkillGenre.Normal:
                case BattleDefine.SkillGenre.Active:
                case BattleDefine.SkillGenre.Combination:
                case BattleDefine.SkillGenre.Special:
                    // For a non-formation genre with exactly one such command, a row already
                    // showing this genre's marker is reused, checking First before Second. Just
                    // after the clear above, no marker is active, so a row is found only when the
                    // unit also has a formation command.
                    if (i_SingleCmdCnt == 1)
                    {
                        // 通常攻撃.
                        foreach (string i_ObjName in ReserveObjNames)
                        {
                            if (i_Type == BattleDefine.SkillGenre.Normal && i_ObjName == ReserveObjNameNormal
                             || i_Type == BattleDefine.SkillGenre.Active && i_ObjName == ReserveObjNameASkill
                             || i_Type == BattleDefine.SkillGenre.Combination && i_ObjName == ReserveObjNameCSkill
                             || i_Type == BattleDefine.SkillGenre.Special && i_ObjName == ReserveObjNameSP)
                            {
                                Transform i_UnitF = i_First.transform.Find(i_ObjName);
                                Transform i_UnitS = i_Second.transform.Find(i_ObjName);
                                if (i_UnitF.gameObject.activeSelf)
                                {
                                    i_ReserveAction = i_First.transform;
                                    break;
                                }
                                else if (i_UnitS.gameObject.activeSelf)
                                {
                                    i_ReserveAction = i_Second.transform;
                                    break;
                                }
                            }
                        }
                    }

                    break;

                default:
                    // 陣形.
                    break;
            }

            // A reused row switches its markers to the new genre in place and replays its entry
            // clip. The formation genre never comes through here, because i_ReserveAction is only
            // set for the other four.
            if (i_ReserveAction != null)
            {
                // 切り替え.
                foreach (string i_ObjName in ReserveObjNames)
                {
                    if (i_Type == BattleDefine.SkillGenre.Normal && i_ObjName == ReserveObjNameNormal
                           || i_Type == BattleDefine.SkillGenre.Active && i_ObjName == ReserveObjNameASkill
                           || i_Type == BattleDefine.SkillGenre.Combination && i_ObjName == ReserveObjNameCSkill
                           || i_Type == BattleDefine.SkillGenre.Special && i_ObjName == ReserveObjNameSP)
                    {
                        i_ReserveAction.transform.Find(i_ObjName).gameObject.SetActive(true);
                    }
                    else
                    {
                        i_ReserveAction.transform.Find(i_ObjName).gameObject.SetActive(false);
                    }
                }

                i_ReserveAction.GetComponent<Animator>().Play("btl_tasks_unit_in", 0, 0.0f);
            }
            else if (i_Anime == true)
            {
                // キャラクターステータス欄の背景の色が変わっている場合.
                bool i_IsChange = false;
                // When i_Anime is true, the Second row's markers are copied up into First, and the
                // new marker goes into Second. If Second held anything, First plays the rise clip
                // while Second plays its entry, so the older reservation appears to move up;
                // otherwise only Second enters.
                foreach (var i_ObjName in ReserveObjNames)
                {
                    // 陣形の背景色が変わっていたら.
                    bool i_EffectValue = i_Second.transform.Find(i_ObjName).gameObject.activeSelf;

                    // 演出をするフラグに入れる.
                    i_IsChange |= i_EffectValue;

                    Transform i_ObjFirst = i_First.transform.Find(i_ObjName);
                    if (i_ObjFirst.gameObject.activeSelf != i_EffectValue)
                    {
                        // 背景色が違う場合は合わせる.
                        i_ObjFirst.gameObject.SetActive(i_EffectValue);
                    }
                }

                foreach (string i_ObjName in ReserveObjNames)
                {
                    if (i_Type == BattleDefine.SkillGenre.Normal && i_ObjName == ReserveObjNameNormal
                           || i_Type == BattleDefine.SkillGenre.Active && i_ObjName == ReserveObjNameASkill
                           || i_Type == BattleDefine.SkillGenre.Combination && i_ObjName == ReserveObjNameCSkill
                           || i_Type == BattleDefine.SkillGenre.Special && i_ObjName == ReserveObjNameSP
                           || i_Type == BattleDefine.SkillGenre.Rotation && i_ObjName == ReserveObjNameRSkill)
                    {
                        i_Second.transform.Find(i_ObjName).gameObject.SetActive(true);
                    }
                    else
                    {
                        i_Second.transform.Find(i_ObjName).gameObject.SetActive(false);
                    }
                }

                if (i_IsChange == true)
                {
                    // 演出あり.
                    i_First.GetComponent<Animator>().Play("btl_tasks_unit_up", 0, 0.0f);
                    i_Second.GetComponent<Animator>().Play("btl_tasks_unit_in", 0, 0.0f);
                }
                else
                {
                    // 演出なし.
                    i_Second.GetComponent<Animator>().Play("btl_tasks_unit_in", 0, 0.0f);
                }
            }
            else
            {
                // 上にあげない陣形予約.
                foreach (string i_ObjName in ReserveObjNames)
                {
                    // When i_Anime is false, the new marker is written straight into First, and
                    // the animator bools hold that row in place instead of playing the rise clip.
                    if (i_Type == BattleDefine.SkillGenre.Normal && i_ObjName == ReserveObjNameNormal
                           || i_Type == BattleDefine.SkillGenre.Active && i_ObjName == ReserveObjNameASkill
                           || i_Type == BattleDefine.SkillGenre.Combination && i_ObjName == ReserveObjNameCSkill
                           || i_Type == BattleDefine.SkillGenre.Special && i_ObjName == ReserveObjNameSP
                           || i_Type == BattleDefine.SkillGenre.Rotation && i_ObjName == ReserveObjNameRSkill)
                    {
                        i_First.transform.Find(i_ObjName).gameObject.SetActive(true);
                    }
                    else
                    {
                        i_First.transform.Find(i_ObjName).gameObject.SetActive(false);
                    }
                }

                i_First.GetComponent<Animator>().SetBool("unit_in", true);
                i_First.GetComponent<Animator>().SetBool("unit_stay", true);
            }

            // 前衛選んでもらう演出.
            Animator i_FrontUnitFrame = this.transform.Find("EffectFrontSelect").GetComponent<Animator>();
            // The front-select frame is re-enabled and its click clip replayed from the start on
            // every reservation, whichever branch ran above.
            i_FrontUnitFrame.gameObject.SetActive(true);
            i_FrontUnitFrame.enabled = true;
            i_FrontUnitFrame.Play("EffectFrontSelect_select_click", 0, 0.0f);

            // Any non-formation reservation dims the panel and hides the shortcuts. A
            // formation-only reservation leaves both as they were.
            if (i_SingleCmdCnt >= 1)
            {
                this.ShowReserved();

                // スキルショートカットOFF.
                this.HiddenSkillShortcut();
            }
        }

        /// <summary>
        /// 予約行動を取り消した時.
        /// </summary>
        public void CancelReservedAction()
        {
            GameObject i_First = this.transform.Find("Tasks/First").gameObject;
            GameObject i_Second = this.transform.Find("Tasks/Second").gameObject;

            bool i_IsChangeF = false;
            bool i_IsChangeS = false;

            // 対象の予約アクションを消す.
            foreach (string i_ObjName in ReserveObjNames)
            {
                // Each row is checked for the formation marker, First here and Second below.
                if (i_First.transform.Find(i_ObjName).gameObject.activeSelf == true && i_ObjName == ReserveObjNameRSkill)
                {
                    i_IsChangeF = true;
                    break;
                }
            }

            foreach (string i_ObjName in ReserveObjNames)
            {
                if (i_Second.transform.Find(i_ObjName).gameObject.activeSelf == true && i_ObjName == ReserveObjNameRSkill)
                {
                    i_IsChangeS = true;
                    break;
                }
            }

            // If First shows the formation marker, Second is made to match First and First is
            // cleared, moving that row down. If only Second shows it, First is cleared and Second
            // keeps it. In any other case both rows are cleared. GrayOff then lifts the dimming
            // unless the unit is dead or provisionally dead.
            if (i_IsChangeF == true)
            {
                foreach (string i_ObjName in ReserveObjNames)
                {
                    Transform i_UnitF = i_First.transform.Find(i_ObjName);
                    bool i_EffectValue = i_UnitF.gameObject.activeSelf;
                    Transform i_UnitS = i_Second.transform.Find(i_ObjName);
                    if (i_UnitS.gameObject.activeSelf != i_EffectValue)
                    {
                        // 背景色が違う場合は合わせる.
                        i_UnitS.gameObject.SetActive(i_EffectValue);
                    }

                    if (i_EffectValue == true)
                    {
                        i_UnitF.gameObject.SetActive(false);
                    }
                }
            }
            else if (i_IsChangeS == true)
            {
                foreach (string i_ObjName in ReserveObjNames)
                {
                    Transform i_UnitF = i_First.transform.Find(i_ObjName);
                    if (i_UnitF.gameObject.activeSelf == true)
                    {
                        i_UnitF.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (string i_ObjName in ReserveObjNames)
                {
                    Transform i_UnitF = i_First.transform.Find(i_ObjName);
                    if (i_UnitF.gameObject.activeSelf == true)
                    {
                        i_UnitF.gameObject.SetActive(false);
                    }

                    i_UnitF = i_Second.transform.Find(i_ObjName);
                    if (i_UnitF.gameObject.activeSelf == true)
                    {
                        i_UnitF.gameObject.SetActive(false);
                    }
                }
            }

            // グレーを外す.
            GrayOff();
        }

        /// <summary>
        /// 予約行動下ろす.
        /// </summary>
        public void PushoutReserveAction()
        {
            // 前から最初出してくる.
            GameObject i_First = this.transform.Find("Tasks/First").gameObject;

            // Each call plays the out clip on one row: First, if it shows any marker and is not
            // already in the out state. When First is already playing out, the call falls through
            // to Second, so repeated calls push out First and then Second.
            foreach (string i_ObjName in ReserveObjNames)
            {
                if (i_First.transform.Find(i_ObjName).gameObject.activeSelf)
                {
                    Animator i_Animator = i_First.GetComponent<Animator>();
                    AnimatorStateInfo stateInfo = i_Animator.GetCurrentAnimatorStateInfo(0);
                    if (!stateInfo.IsName("btl_tasks_unit_out"))
                    {
                        i_Animator.Play("btl_tasks_unit_out", 0, 0.0f);
                        return;
                    }
                }
            }

            GameObject i_Second = this.transform.Find("Tasks/Second").gameObject;
            foreach (string i_ObjName in ReserveObjNames)
            {
                if (i_Second.transform.Find(i_ObjName).gameObject.activeSelf)
                {
                    Animator i_Animator = i_Second.GetComponent<Animator>();
                    AnimatorStateInfo stateInfo = i_Animator.GetCurrentAnimatorStateInfo(0);
                    if (!stateInfo.IsName("btl_tasks_unit_out"))
                    {
                        i_Animator.Play("btl_tasks_unit_out", 0, 0.0f);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// 予約行動非表示.
        /// </summary>
        public void HiddenReserveAction()
        {
            // 対象の予約アクションを消す.
            foreach (string i_ObjName in ReserveObjNames)
            {
                // Every marker child of both rows is switched off, whatever it shows.
                Transform i_Child = this.transform.Find("Tasks/First");
                for (int i = 0; i < i_Child.childCount; i++)
                {
                    i_Child.GetChild(i).gameObject.SetActive(false);
                }

                i_Child = this.transform.Find("Tasks/Second");
                for (int i = 0; i < i_Child.childCount; i++)
                {
                    i_Child.GetChild(i).gameObject.SetActive(false);
                }
            }

            // 対象が前衛の場合、前衛選択時の枠エフェクトを戻す.
            bool i_IsTmpFrontUnit = CUnitManager.m_Instance.GetTmpFrontUnit().Contains(m_Unit);
            // The front-select frame stays shown, in its idle clip, only for a provisional front
            // unit, and is hidden for the others.
            var i_FrontUnitFrame = this.transform.Find("EffectFrontSelect").GetComponent<Animator>();
            i_FrontUnitFrame.gameObject.SetActive(i_IsTmpFrontUnit);
            i_FrontUnitFrame.enabled = true;
            if (i_IsTmpFrontUnit == true)
            {
                i_FrontUnitFrame.Play("EffectFrontSelect_select_idle", 0, 0.0f);
            }
        }

        /// <summary>
        /// スキルショートカット表示.
        /// </summary>
        public void ShowSkillShortcut()
        {
            // 発動時以外のスキルがない場合は表示.
            if (m_Unit != null
               && m_Unit.m_ReserveCmds.Where(x => x != null && !(x is CRotationSkill)).Count() == 0
               && CGameWork.m_OptionData.m_bSkillShortcut == true
               && m_Unit.m_Param.IsDead() == false
               )
            {
                // ON.
                this.transform.Find("ShortCutSkillIcons").gameObject.SetActive(true);

                // Shortcuts show only when the unit exists, is alive, the option is on and no
                // non-formation command is reserved. The icons are then refreshed so their state
                // matches the unit's current skills and front position.
                ApplySkillShortcut();
            }
            else
            {
                this.HiddenSkillShortcut();
            }
        }

        /// <summary>
        /// スキルショートカット非表示.
        /// </summary>
        public void HiddenSkillShortcut()
        {
            // OFF.
            Transform i_Child = this.transform.Find("ShortCutSkillIcons");
            // Already hidden groups are left untouched, so repeated calls change nothing.
            if (i_Child.gameObject.activeSelf == true)
            {
                i_Child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// スキルショートカットをグレー表示.
        /// </summary>
        public void GrayOnSkillShortcut()
        {
            if (m_Unit == null)
            {
                return;
            }

            // キャラ情報から持ってるスキルのリストを作る.
            List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

            for (int i = 0; i < 3; i++)
            {
                // All four button states get the Disabled clip, but Enable(true) leaves the
                // buttons accepting input. The ?. skips keys that were never registered.
                var i_Btn = this.m_ButtonCtr.GetButton(string.Format("Skill_{0:D2}", (i + 1)));
                i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                i_Btn?.Enable(true);
            }
        }

        /// <summary>
        /// スキルショートカットを押せなくする.
        /// </summary>
        public void DisableSkillShortcut()
        {
            if (m_Unit == null)
            {
                return;
            }

            // キャラ情報から持ってるスキルのリストを作る.
            List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

            for (int i = 0; i < 3; i++)
            {
                // The keys follow Skill_01 to Skill_03. A slot with no skill was never registered,
                // so GetButton may return null and the ?. skips it.
                var i_Btn = this.m_ButtonCtr.GetButton(string.Format("Skill_{0:D2}", (i + 1)));
                i_Btn?.Enable(false);
            }
        }

        /// <summary>
        /// 初期状態のスキルアイコン(発信できないアイコン) 適応.
        /// </summary>
        private void InitSkillShortcut()
        {
            if (m_Unit == null)
            {
                return;
            }

            // キャラ情報から持ってるスキルのリストを作る.
            List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

            for (int i = 0; i < 3; i++)
            {
                // 非保持はスキップ.
                string i_Path = string.Format("ShortCutSkillIcons/Skill_{0:D2}", (i + 1));
                // Slots past the skill count are made transparent and get no button. Active skills
                // use the Active child and Support skills the Sp child, and the other child is
                // hidden. A skill of any other type leaves the slot as the prefab has it.
                if (i >= i_SkillParams.Count)
                {
                    this.transform.Find(i_Path).gameObject.GetComponent<CanvasGroup>().alpha = 0.0f;
                    continue;
                }

                if (i_SkillParams[i] is CActiveSkillParam)
                {
                    // 能動スキル.
                    Transform i_Child = this.transform.Find(i_Path + "/Active");
                    if (i_Child.gameObject.activeSelf == false)
                    {
                        i_Child.gameObject.SetActive(true);
                    }

                    Animator i_Anim = i_Child.GetComponent<Animator>();
                    // keepAnimatorControllerStateOnDisable keeps the animator's state when the
                    // icon is later hidden. Rebind then resets the animator to its default pose
                    // for the newly shown child.
                    i_Anim.keepAnimatorControllerStateOnDisable = true;
                    i_Anim.Rebind();

                    this.transform.Find(i_Path).gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;

                    // クリックイベントを追加.
                    this.m_ButtonCtr.AddButton(
                        string.Format("Skill_{0:D2}", (i + 1)), // ボタンのキー.
                        this.transform.Find(i_Path + "/Active").gameObject, // 対象ゲームオブジェクト.
                        this._OnClick, // タップ時.
                        null,
                        null,
                        null,
                        this._OnLongPress, // 長タップ時.
                        null);

                    // 絆スキルは非表示.
                    this.transform.Find(i_Path + "/Sp").gameObject.SetActive(false);
                }
                else if (i_SkillParams[i] is CSupportSkillParam)
                {
                    // 絆スキル.
                    Transform i_Child = this.transform.Find(i_Path + "/Sp");
                    if (i_Child.gameObject.activeSelf == false)
                    {
                        i_Child.gameObject.SetActive(true);
                    }

                    Animator i_Anim = i_Child.GetComponent<Animator>();
                    i_Anim.keepAnimatorControllerStateOnDisable = true;
                    i_Anim.Rebind();

                    this.transform.Find(i_Path).gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;

                    // クリックイベントを追加.
                    this.m_ButtonCtr.AddButton(
                        string.Format("Skill_{0:D2}", (i + 1)), // ボタンのキー.
                        this.transform.Find(i_Path + "/Sp").gameObject, // 対象ゲームオブジェクト.
                        this._OnClick, // タップ時.
                        null,
                        null,
                        null,
                        this._OnLongPress, // 長タップ時.
                        null);

                    // 能動スキルは非表示.
                    this.transform.Find(i_Path + "/Active").gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// スキルアイコン適応.
        /// </summary>
        public void ApplySkillShortcut()
        {
            if (m_Unit == null)
            {
                return;
            }

            // A dead unit gets all three buttons disabled, and the slot alphas and the group are
            // left as they were.
            if (m_Unit.m_Param.IsDead() == true)
            {
                DisableSkillShortcut();
                return;
            }

            // オブジェクト名から番号を取得して初期化.
            int i_Idx = int.Parse(this.gameObject.name.Replace("RotationPanel", "")) - 1;
            int i_Front = CUnitManager.m_Instance.m_TmpFrontTopIdx;
            // Same front rule as the tap handler: the slot must be one of three consecutive
            // indices from m_TmpFrontTopIdx, modulo 7.
            bool i_Result = i_Idx == i_Front || i_Idx == ((i_Front + 1) % 7) || i_Idx == ((i_Front + 2) % 7);

            // キャラ情報から持ってるスキルのリストを作る.
            List<AbstractSkillParam> i_SkillParams = (m_Unit.m_Param as CAllyParam).GetActSptSkill();

            Obdanor.Feature.CButton i_Btn = null;

            // 各スキルゲージ適応.
            for (int i = 0; i < 3; i++)
            {
                // IDが持ってるスキルに入ってない場合はスキップ.
                Transform i_Child = this.transform.Find(string.Format("ShortCutSkillIcons/Skill_{0:D2}", (i + 1)));
                bool i_CanUse = false;
                // For each slot: no skill means transparent and unusable; a skill whose CanUse is
                // false means visible but unusable; a usable Active or Support skill means visible
                // and usable. A usable skill of any other type stays unusable.
                if (i >= i_SkillParams.Count)
                {
                    i_Child.gameObject.GetComponent<CanvasGroup>().alpha = 0.0f;
                    i_CanUse = false;
                }
                else if (i_SkillParams[i].CanUse() == false)
                {
                    i_Child.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
                    i_CanUse = false;
                }
                else if (i_SkillParams[i] is CActiveSkillParam || i_SkillParams[i] is CSupportSkillParam)
                {
                    // 前衛ならば、利用可能.
                    i_Child.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
                    i_CanUse = true;
                }

                // グレーの表示と無効化スキル.
                if (i_Result == true && i_CanUse == true)
                {
                    // ボタンを押せるように.
                    i_Btn = this.m_ButtonCtr.GetButton(string.Format("Skill_{0:D2}", (i + 1)));
                    // Usable front skills get the Normal clip for every state, and all others the
                    // Disabled clip. Both paths call Enable(true), so the two differ in look, not
                    // in input state.
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal, Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted, Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed, Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected, Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal);
                    i_Btn?.Enable(true);
                }
                else
                {
                    // ボタンを押せなく.
                    i_Btn = this.m_ButtonCtr.GetButton(string.Format("Skill_{0:D2}", (i + 1)));
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                    i_Btn?.ChangeAnimeClip(Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected, Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled);
                    i_Btn?.Enable(true);
                }

                // Each slot's Cancel child, where it exists, shows while the unit cannot act or
                // has the listed intercept state.
                bool isActImpossible = m_Unit.IsActImpossible() || m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_99");
                var cancel = i_Child.Find("Cancel");
                if (cancel != null)
                {
                    cancel.gameObject.SetActive(isActImpossible);
                }
            }

            // それ自体の全体の表示・非表示.
            CanvasGroup i_Group = this.transform.Find("ShortCutSkillIcons").GetComponent<CanvasGroup>();
            // For a non-front unit the whole group is transparent and stops blocking raycasts, so
            // its buttons get no touches.
            i_Group.alpha = i_Result ? 1.0f : 0.0f;
            i_Group.blocksRaycasts = i_Result;
        }

        /// <summary>
        /// 状態異常を非同期更新.
        /// </summary>
        public void UpdateStatusEffectIcon(bool i_Switch)
        {
            if (m_Unit == null)
            {
                return;
            }

            var i_UIList = m_Unit.m_StatusEffectMgr.GetUIList();
            // The count is taken before ApplyStatusEffectIcon refreshes the list.
            int i_AbnmlNum = i_UIList != null ? i_UIList.Length : 0;
            int i_Cnt = this.transform.Find("StatusEffectIcons").childCount;

            // 状態異常アイコン適応.
            this.ApplyStatusEffectIcon();

            if (i_AbnmlNum > 0)
            {
                // 描画が2ページ以上ある場合はページを進める.
                if (i_Switch == true)
                {
                    // Each page holds one effect per child icon, so the page count is ((n - 1) /
                    // icons) + 1: 7 effects and 5 icons give 2 pages, cycling 0, 1, 0. The icons
                    // were drawn before the advance, so the new page shows on the next refresh.
                    m_StatusEffectIconPage++;
                    m_StatusEffectIconPage %= ((i_AbnmlNum - 1) / i_Cnt) + 1;
                }
            }
        }

        /// <summary>
        /// 状態異常異常を非同期更新.
        /// </summary>
        public void UpdateAbnormalIcon(bool i_Switch, float i_Aplha)
        {
            if (m_Unit == null)
            {
                return;
            }

            var i_CmdList = m_Unit.m_StatusEffectMgr.GetUIList();
            // With no list, the icon is hidden and the page reset; the same happens below when no
            // listed effect matches.
            if (i_CmdList == null)
            {
                m_AbnormalIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                m_AbnormalIconPage = 0;

                return;
            }

            // Only effects with the listed IDs are shown by this icon, and Distinct removes
            // duplicate entries.
            var i_Effect = i_CmdList.Where(x =>
                   x.m_SkillEffect.m_SkillEffectID == "abnml_57"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_64"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_36"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_50"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_78"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_85"
                || x.m_SkillEffect.m_SkillEffectID == "abnml_43")
                .Distinct().ToList();

            // 有利不利以外のゲストのデバフ一覧.
            var i_AbnmlNum = i_Effect.Count();

            if (i_AbnmlNum == 0)
            {
                m_AbnormalIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                m_AbnormalIconPage = 0;

                return;
            }

            if (i_Switch == true)
            {
                // A switch advances one effect at a time and wraps to 0 past the last, so with 2
                // matches the page goes 0, 1, 0.
                m_AbnormalIconPage += 1;
            }

            if (m_AbnormalIconPage >= i_AbnmlNum)
            {
                m_AbnormalIconPage = 0;
            }

            // An effect without a panel sprite hides the icon for its page but keeps the page
            // index, so the next switch moves on normally.
            if (i_Effect[m_AbnormalIconPage].m_PanelIconSprite == null)
            {
                m_AbnormalIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

                return;
            }

            m_AbnormalIcon.color = new Color(1.0f, 1.0f, 1.0f, i_Aplha);
            // The alpha comes from the caller. The sprite is only replaced when its texture name
            // differs, so repeated calls for the same effect leave the image as it is.
            if (m_AbnormalIcon.sprite == null || m_AbnormalIcon.sprite.texture.name != i_Effect[m_AbnormalIconPage].m_PanelIconSprite.texture.name)
            {
                m_AbnormalIcon.sprite = i_Effect[m_AbnormalIconPage].m_PanelIconSprite;
            }
        }

        /// <summary>
        /// 状態異常アイコン適応.
        /// </summary>
        public void ApplyStatusEffectIcon()
        {
            if (m_Unit == null)
            {
                return;
            }

            // 内部でUIListを生成しなおすので、これ以降に呼び出しのある行ではUIListを使用してはならない.
            m_Unit.m_StatusEffectMgr.DeleteTimeout();

            int i_Cnt = this.transform.Find("StatusEffectIcons").childCount;
            // The list is fetched after DeleteTimeout, which rebuilds it.
            var i_UIList = m_Unit.m_StatusEffectMgr.GetUIList();
            int i_AbnmlNum = i_UIList != null ? i_UIList.Length : 0;

            // ページ送りでバフ/デバフがなくなった場合は0に戻す.
            if (i_AbnmlNum == 0 || m_StatusEffectIconPage >= ((i_AbnmlNum - 1) / i_Cnt) + 1)
            {
                // The page resets when there are no effects or the stored page is past the last
                // one. For example, page 1 resets when effects drop from 7 to 4 with 5 icons.
                m_StatusEffectIconPage = 0;
            }

            int i_IconIdx = 0;
            for (int i = 0; i < i_Cnt; i++)
            {
                // 出力するバフ/デバフのインデックス.
                i_IconIdx = i + (i_Cnt * m_StatusEffectIconPage);
                // Slot i on page p shows entry i + icons × p, so with 5 icons page 1 uses entries
                // 5 to 9. Slots past the end of the list are hidden.
                string i_Path = string.Format("StatusEffectIcons/Buff_{0:D2}", (i + 1));
                if (i_UIList != null && i_IconIdx < i_UIList.Length)
                {
                    this.transform.Find(i_Path).gameObject.SetActive(true);

                    // 画像差分.
                    this.transform.Find(i_Path).GetComponent<Image>().sprite = i_UIList[i_IconIdx].m_IconSprite;
                }
                else
                {
                    this.transform.Find(i_Path).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 死亡表示.
        /// </summary>
        public void ShowDead()
        {
            if (m_Unit == null)
            {
                // Without a unit, the call falls back to the absence view.
                ShowAbsence();
                return;
            }

            // Shows the retire label. GrayOff hides it again but returns early for dead units, so
            // the dead view stays.
            this.transform.Find("Reitre/Img_Txt_Retire").gameObject.SetActive(true);

            // スキルショートカットOFF.
            this.HiddenSkillShortcut();

            // グレー表示.
            Image i_Image = this.transform.Find("ClassInfo/WeakDown").GetComponent<Image>();
            Color i_Color = i_Image.color;
            // Greying sets RGB to 0.5 and keeps each image's alpha.
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            i_Image = this.transform.Find("ClassInfo/WeakUp").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            i_Image = this.transform.Find("ClassInfo/Icon").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // HP値.
            TextMeshProUGUI i_Text = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>();
            i_Color = i_Text.color;
            var i_Origin = GetHPNumColor();
            // The HP text is halved from GetHPNumColor, not from its current colour, so dimming
            // more than once does not darken it further.
            i_Color.r = i_Origin.r * 0.5f;
            i_Color.g = i_Origin.g * 0.5f;
            i_Color.b = i_Origin.b * 0.5f;
            i_Text.color = i_Color;

            // 状態異常.
            for (int i = 0; i < 5; i++)
            {
                // The five icon slots are addressed by name, Buff_01 to Buff_05.
                i_Image = this.transform.Find(string.Format("StatusEffectIcons/Buff_{0:D2}", (i + 1))).GetComponent<Image>();
                i_Color = i_Image.color;
                i_Color.r = i_Color.g = i_Color.b = 0.5f;
                i_Image.color = i_Color;
            }

            // 背景.
            i_Image = this.transform.Find("Background").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // 連携アイコン.
            i_Image = this.transform.Find("CombinationSkillInfo/AvailabilityMarkRing").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // 陣形スキルアイコン.
            this.ShowDeadRotationSkillInfo();

            // キャラクター.
            this.transform.Find("CharacterImage").GetComponent<UISwitchMono>().mParam = 1.0f;

            // メモリーオフUI.
            this.transform.Find("HPInfo_off").gameObject.SetActive(true);
            // The HPInfo_off and SPInfo_off objects, hidden in Start, are switched on here and by
            // ShowReserved and off again by GrayOff. The animated ApplySpBarSync that follows sets
            // the goal to the unit's m_Sp with no provisional amount.
            this.transform.Find("SPInfo_off").gameObject.SetActive(true);

            // SPバー0に適応.
            this.ApplySpBarSync(0, true);
        }

        /// <summary>
        /// 不在表示.
        /// </summary>
        public void ShowAbsence()
        {
            // スキルショートカットOFF.
            this.HiddenSkillShortcut();

            // 立ち絵非表示.
            this.transform.Find("CharacterImage").gameObject.SetActive(false);

            // 表示物をすべて非表示.
            // ターンカウント.
            this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate/RSTime").GetComponent<TextMeshProUGUI>().text = "";

            // HPの値.
            this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>().text = "0";

            // HPバー.
            m_HpBar.fillAmount = 0.0f;
            // m_HpBar and m_HpDamageBar must already be assigned. Start fetches them before the
            // unit lookup that can lead here.
            m_HpDamageBar.fillAmount = 0.0f;

            // SPバー.
            foreach (var
                     i_HpBar in m_SpBar)
            {
                // Both real and provisional segments are emptied, and the text is then set to 0%,
                // a form Update can still parse.
                i_HpBar.fillAmount = 0.0f;
            }

            foreach (var i_TmpHp2 in m_TmpSpBar)
            {
                i_TmpHp2.fillAmount = 0.0f;
            }

            // SPの値.
            m_SpText.text = "0%";

            // 状態異常.
            for (int i = 0; i < 5; i++)
            {
                this.transform.Find(string.Format("StatusEffectIcons/Buff_{0:D2}", (i + 1))).gameObject.SetActive(false);
            }

            // 予約アクション.
            foreach (string i_ObjName in ReserveObjNames)
            {
                Transform i_Child = this.transform.Find("Tasks/First");
                for (int i = 0; i < i_Child.childCount; i++)
                {
                    i_Child.GetChild(i).gameObject.SetActive(false);
                }

                i_Child = this.transform.Find("Tasks/Second");
                for (int i = 0; i < i_Child.childCount; i++)
                {
                    i_Child.GetChild(i).gameObject.SetActive(false);
                }
            }

            // 適正.
            this.transform.Find("ClassInfo").gameObject.SetActive(false);

            // 連携.
            this.transform.Find("CombinationSkillInfo").gameObject.SetActive(false);
        }

        /// <summary>
        /// 予約済み表示.
        /// </summary>
        public void ShowReserved()
        {
            if (m_Unit == null)
            {
                // Without a unit, the call falls back to the absence view.
                ShowAbsence();
                return;
            }

            // HP値.
            TextMeshProUGUI i_Text = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>();
            Color i_Color = i_Text.color;
            var i_Origin = GetHPNumColor();
            // Dims the panel like ShowDead but neither hides the shortcuts nor shows the retire
            // label. The character image is darkened through its colour rather than through
            // UISwitchMono.
            i_Color.r = i_Origin.r * 0.5f;
            i_Color.g = i_Origin.g * 0.5f;
            i_Color.b = i_Origin.b * 0.5f;
            i_Text.color = i_Color;

            // 背景.
            Image i_Image = this.transform.Find("Background").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // 連携アイコン.
            i_Image = this.transform.Find("CombinationSkillInfo/AvailabilityMarkRing").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // 陣形.
            i_Image = this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // ターンカウント.
            i_Text = this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate/RSTime").GetComponent<TextMeshProUGUI>();
            i_Color = i_Text.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Text.color = i_Color;

            i_Image = this.transform.Find("RotationSkillInfo/icon_RS_skill_b").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // キャラクター.
            i_Image = this.transform.Find("CharacterImage").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 0.5f;
            i_Image.color = i_Color;

            // メモリーオフUI.
            this.transform.Find("HPInfo_off").gameObject.SetActive(true);
            this.transform.Find("SPInfo_off").gameObject.SetActive(true);
        }

        /// <summary>
        /// グレー解除.
        /// </summary>
        public void GrayOff()
        {
            if (m_Unit == null)
            {
                ShowAbsence();
                return;
            }

            // 死亡時以外、グレー解除が行われていない場合、
            // デフォルト状態へ復元する.
            if (m_Unit.m_Param.IsDead() == true || m_Unit.m_Param.IsDeadTmp() == true)
            {
                // Dead or provisionally dead units keep their grey look, and only living units are
                // restored.
                return;
            }

            // Both label objects are hidden, which removes ShowDead's retire label.
            this.transform.Find("Reitre/Img_Txt_Inaction").gameObject.SetActive(false);
            this.transform.Find("Reitre/Img_Txt_Retire").gameObject.SetActive(false);

            // グレー表示.
            Image i_Image = this.transform.Find("ClassInfo/WeakDown").GetComponent<Image>();
            Color i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            i_Image = this.transform.Find("ClassInfo/WeakUp").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            i_Image = this.transform.Find("ClassInfo/Icon").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // HP値.
            TextMeshProUGUI i_Text = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>();
            i_Color = i_Text.color;
            var i_Origin = GetHPNumColor();
            // The HP text returns to GetHPNumColor, which stays red at or below 30% HP.
            i_Color.r = i_Origin.r;
            i_Color.g = i_Origin.g;
            i_Color.b = i_Origin.b;
            i_Text.color = i_Color;

            // 状態異常.
            for (int i = 0; i < 5; i++)
            {
                i_Image = this.transform.Find(string.Format("StatusEffectIcons/Buff_{0:D2}", (i + 1))).GetComponent<Image>();
                i_Color = i_Image.color;
                i_Color.r = i_Color.g = i_Color.b = 1.0f;
                i_Image.color = i_Color;
            }

            // 背景.
            i_Image = this.transform.Find("Background").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // 連携アイコン.
            i_Image = this.transform.Find("CombinationSkillInfo/AvailabilityMarkRing").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // 陣形.
            i_Image = this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // ターンカウント.
            i_Text = this.transform.Find("RotationSkillInfo/icon_RS_skill_c_plate/RSTime").GetComponent<TextMeshProUGUI>();
            i_Color = i_Text.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Text.color = i_Color;

            i_Image = this.transform.Find("RotationSkillInfo/icon_RS_skill_b").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // キャラクター.
            this.transform.Find("CharacterImage").GetComponent<UISwitchMono>().mParam = 0.0f;

            // UISwitchMono's mParam goes back to 0 from ShowDead's 1. The image colour is restored
            // too, because ShowReserved dims it.
            i_Image = this.transform.Find("CharacterImage").GetComponent<Image>();
            i_Color = i_Image.color;
            i_Color.r = i_Color.g = i_Color.b = 1.0f;
            i_Image.color = i_Color;

            // メモリーオフUI.
            this.transform.Find("HPInfo_off").gameObject.SetActive(false);
            this.transform.Find("SPInfo_off").gameObject.SetActive(false);
        }

        /// <summary>
        /// 行動順表示.
        /// </summary>
        public int ShowActOrder()
        {
            // Returns 0 on every path; the visible effect is the order badge.
            if (m_Unit.m_Param.IsDead() == true)
            {
                return 0;
            }

            // 予約数を取得する.
            int i_ReserveCount = 0;
            foreach (var i_FrontUnit in CUnitManager.m_Instance.GetTmpFrontUnit())
            {
                // Living provisional front units are counted, and with only one of them no order
                // number is shown.
                if (i_FrontUnit != null && i_FrontUnit.m_Param.IsDead() == false)
                {
                    i_ReserveCount++;
                }
            }

            if (i_ReserveCount == 1)
            {
                return 0;
            }

            string[] i_Order =
            {
                "SelectNumber/objct/Number1st",
                "SelectNumber/objct/Number2nd",
                "SelectNumber/objct/Number3rd",
            };

            var i_Unit = m_Unit;
            // An m_ReservedNo of 1 to 3 picks the matching badge and plays its tween, while 0
            // shows none.
            if (i_Unit.m_ReservedNo > 0)
            {
                var i_Child = this.transform.Find(i_Order[i_Unit.m_ReservedNo - 1]).gameObject;
                i_Child.SetActive(true);
                i_Child.GetComponent<DOTweenAnimation>().DOPlay();
            }

            return 0;
        }

        /// <summary>
        /// 行動順表示.
        /// </summary>
        public void ShowActOrder(int i_Order)
        {
            string[] i_OrderStr =
            {
                "SelectNumber/objct/Number1st",
                "SelectNumber/objct/Number2nd",
                "SelectNumber/objct/Number3rd",
            };

            // An order outside 1 to 3 returns at once. The same dead and single-front checks as
            // the parameterless overload follow.
            if (i_Order <= 0 || i_OrderStr.Length < i_Order)
            {
                return;
            }

            if (m_Unit.m_Param.IsDead() == true)
            {
                return;
            }

            // 予約数を取得する.
            int i_ReserveCount = 0;
            foreach (var i_FrontUnit in CUnitManager.m_Instance.GetTmpFrontUnit())
            {
                if (i_FrontUnit != null && i_FrontUnit.m_Param.IsDead() == false)
                {
                    i_ReserveCount++;
                }
            }

            if (i_ReserveCount == 1)
            {
                return;
            }

            var i_Child = this.transform.Find(i_OrderStr[i_Order - 1]).gameObject;
            i_Child.SetActive(true);
            i_Child.GetComponent<DOTweenAnimation>().DOPlay();
        }

        /// <summary>
        /// 行動順非表示.
        /// </summary>
        public void HiddenActOrder()
        {
            string[] i_OrderStr =
            {
                "SelectNumber/objct/Number1st",
                "SelectNumber/objct/Number2nd",
                "SelectNumber/objct/Number3rd",
            };

            // Badge objects missing from the hierarchy are skipped.
            foreach (var i_Order in i_OrderStr)
            {
                Transform i_Child = this.transform.Find(i_Order);
                if (i_Child == null)
                {
                    continue;
                }

                if (i_Child.gameObject.activeSelf == true)
                {
                    i_Child.gameObject.SetActive(false);
                }
            }

            // グレー外す.
            this.GrayOff();

            // GrayOff runs before m_ReservedNo is reset to 0.
            m_Unit.m_ReservedNo = 0;
        }

        /// <summary>
        /// 適正アイコン通常演出に.
        /// </summary>
        public void SetCompaNormal()
        {
            // The animator is looked up lazily, so a call that arrives before Start has cached it
            // still works.
            if (m_TypeAnimator == null)
            {
                m_TypeAnimator = this.transform.Find("ClassInfo").GetComponent<Animator>();
            }

            m_TypeAnimator.Play("ClassInfo_normal_in", 0, 0.0f);
        }

        /// <summary>
        /// 適正アイコン有利演出に.
        /// </summary>
        public void SetCompaAdvantage()
        {
            if (m_TypeAnimator == null)
            {
                m_TypeAnimator = this.transform.Find("ClassInfo").GetComponent<Animator>();
            }

            m_TypeAnimator.Play("ClassInfo_WeakUp_in", 0, 0.0f);
        }

        /// <summary>
        /// 適正アイコン不利演出に.
        /// </summary>
        public void SetCompaDisAdvantage()
        {
            if (m_TypeAnimator == null)
            {
                m_TypeAnimator = this.transform.Find("ClassInfo").GetComponent<Animator>();
            }

            m_TypeAnimator.Play("ClassInfo_WeakDown_in", 0, 0.0f);
        }

        /// <summary>
        /// HP値の色を返す.
        /// </summary>
        private Color GetHPNumColor()
        {
            // Red only at or below 30% HP; every other ratio returns the colour captured in Start.
            float hpPercent = (float)m_Unit.m_Param.m_HpUI / (float)m_Unit.m_Param.m_HpMaxUI;
            var hpText = this.transform.Find("HPInfo/Txt_Hp_Num").GetComponent<TextMeshProUGUI>();

            // HP割合で色を決める.
            if (hpPercent >= 1.0f)
            {
                return m_HpValueDefaultColor;
            }
            else if (hpPercent <= 0.3f)
            {
                return new Color(1, 0, 0, 1);
            }
            else
            {
                return m_HpValueDefaultColor;
            }
        }
    }
}
