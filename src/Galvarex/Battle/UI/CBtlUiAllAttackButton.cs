/*
 * Drives the battle's all-attack button through four states. The first tap either arms a Ready
 * state, when the confirm option is on, or reserves a normal attack for each eligible front ally
 * and switches to AutoOn; later taps toggle between AutoOn and AutoOff. Taps are recorded by the
 * button controller's callback and acted on in Update, and each state puts one cached sprite on
 * the same three child images. Start caches those sprites, places the button beside the rotation
 * panel group and leaves it disabled.
 */
using Galvarex.Game;
using Galvarex.Unit;
using SelbeDex;
using Obdanor.Feature;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex.Json;
using static Galvarex.Battle.UI.CBattleUI;

namespace Galvarex.Battle.UI
{
  public class CBtlUiAllAttackButton : MonoBehaviour
  {
    public enum ButtonState
    {
      AllAttack,
      Ready,
      AutoOn,
      AutoOff,
    }

    /// <summary>ボタン状態</summary>
    public ButtonState m_BtnState { get; private set; }
    private CButtonCtr m_BtnCtr;
    private CInput m_Input;
    private string m_OnClickKey;

    public float m_DefaultPosY { get; private set; }

    /// <summary>
    /// Sprites are read once in Start from child images; the Set*Button methods copy one of them
    /// onto Btn_Active, Btn_Normal and Eff_Add.
    /// </summary>
    private Sprite m_AllAttackTex;
    private Sprite m_ReadyTex;
    private Sprite m_AutoTex;
    private Sprite m_AutoBlinkTex;
    void Start()
    {
      m_BtnCtr = new CButtonCtr();
      m_BtnCtr.Initialize(GetComponent<RectTransform>());
      m_BtnCtr.AddButton("AllAttackButton", gameObject, _OnClick, null, null, null, null, null);
      Enable();
      m_BtnState = ButtonState.AllAttack;
      m_Input = new CInput();
      m_OnClickKey = "";
      m_AllAttackTex = transform.Find("Tex_AllAttack").GetComponent<Image>().sprite;
      transform.Find("Tex_AllAttack").gameObject.SetActive(false);
      // Btn_Normal's own sprite must be read as the Ready sprite before the next line overwrites
      // it with the all-attack sprite.
      m_ReadyTex = transform.Find("Btn_Normal").GetComponent<Image>().sprite;
      transform.Find("Btn_Normal").GetComponent<Image>().sprite = m_AllAttackTex;
      m_AutoTex = transform.Find("Tex_Auto").GetComponent<Image>().sprite;
      transform.Find("Tex_Auto").gameObject.SetActive(false);
      m_AutoBlinkTex = transform.Find("Tex_Auto_2").GetComponent<Image>().sprite;
      transform.Find("Tex_Auto_2").gameObject.SetActive(false);
      SetAllButton();

      // 前スロットの保持
      if (CBattle.m_Instance.m_bContinueInit == true)
      {
        List<AbstractUnit> celAllyUnits = CUnitManager.m_Instance.m_AllyUnits;
        for (int i = 0; i < celAllyUnits.Count; i++)
        {
          // Resume data is read by the same index as the current ally unit list; one unit with
          // queued ReserveCmds is enough to disable the button.
          JsonNode unit = CBattleResume.GetAllyUnit(i);
          if (unit.KeyIsValid("ReserveCmds") == true)
          {
            if (unit["ReserveCmds"].Count > 0)
            {
              Disable();  // 非表示
              break;
            }
          }
        }
      }

      // タワー戦闘で使用するために初期値を保持しておく
      m_DefaultPosY = GetComponent<RectTransform>().anchoredPosition.y;
      // m_DefaultPosY is recorded before SetPosition moves the button, because SetPosition uses it
      // as an offset from the rotation panel group.
      SetPosition();
      Disable();
    }
    void Update()
    {
      m_BtnCtr.Update();
      // The click is handled here rather than in the callback; if SkipHeroSkillEffect returns
      // false, m_OnClickKey stays set and the click is retried next frame.
      if (m_OnClickKey == "AllAttackButton")
      {
        if (CBattle.m_Instance.m_Action.SkipHeroSkillEffect() == false) return;
        _AllAttackButton();
        m_OnClickKey = "";
        CBattle.m_Instance.m_Action.SkipSupportSkillEffect();
        CBattleUI.m_Instance.RemoveSkillChoiceWindow();
        CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
      }
      else if (m_BtnState == ButtonState.Ready && m_Input.GetTouch() == SelbeDex.CInput.ETouchInfo.Ended)
      {
        // In Ready, any touch that ends on a frame with no pending click cancels the armed state
        // and returns to AllAttack.
        ResetButton();
      }
    }
    private void _OnClick(CButton i_Btn)
    {
      m_OnClickKey = i_Btn.m_Key;
    }
    private void _AllAttackButton()
    {
      if (CBattle.m_Instance.GetBtlUiRotationPanelGroup().m_bAutoScrolling == true) return; // 演出中は処理しない
      if (CBattle.m_Instance.GetBtlUiRotationPanelGroup().m_bScrolling == true) return; // スクロール中は処理しない
      if (CBattle.m_Instance.GetBtlUiRotationPanelGroup().m_bForceScrolling == true) return; // 強制スクロール演出中は処理しない
      if (CUnitManager.m_Instance.IsRotationUnit() == true) return; // 回転演出中は処理しない

      // AllAttack goes to Ready when m_bAllAttackConfirm is on and otherwise reserves attacks at
      // once; Ready reserves attacks and goes to AutoOn; AutoOn and AutoOff toggle each other.
      if (m_BtnState == ButtonState.AllAttack && CGameWork.m_OptionData.m_bAllAttackConfirm == true)
      {
        CSound.PlaySE(10002);
        SetReadyButton();
        m_BtnState = ButtonState.Ready;
      }
      else if (m_BtnState == ButtonState.Ready || (m_BtnState == ButtonState.AllAttack && CGameWork.m_OptionData.m_bAllAttackConfirm == false))
      {
        ReserveAllAttack();
        SetAutoOnButton();
        m_BtnState = ButtonState.AutoOn;
        CSound.PlaySE(10000);
      }
      else if (m_BtnState == ButtonState.AutoOn)
      {
        SetAutoOffButton();
        CSound.PlaySE(10000);
      }
      else if (m_BtnState == ButtonState.AutoOff)
      {
        SetAutoOnButton();
        CSound.PlaySE(10001);
      }
    }
    public void ResetButton()
    {
      // Returning early lets an already reset button skip the child lookups.
      if (m_BtnState == ButtonState.AllAttack) return;
      SetAllButton();
      m_BtnState = ButtonState.AllAttack;
    }
    public void Enable()
    {
      // Enable and Disable can be called before Start has built m_BtnCtr, and they do nothing
      // then.
      if (m_BtnCtr == null) return;
      m_BtnCtr.EnableTouch("AllAttackButton", true);
      m_BtnCtr.Enable("AllAttackButton", true);
      CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
      canvasGroup.alpha = 1f;
      canvasGroup.blocksRaycasts = true;
    }
    public void Disable(bool i_Visible = false)
    {
      if (m_BtnCtr == null) return;
      // Disabling always drops a Ready or Auto state back to AllAttack first; with i_Visible true,
      // touch is turned off but alpha and raycast blocking are left as they are.
      ResetButton();
      m_BtnCtr.EnableTouch("AllAttackButton", false);

      if (i_Visible == false)
      {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
      }
    }
    private void SetAllButton()
    {
      gameObject.transform.Find("Btn_Active").GetComponent<Image>().sprite = m_AllAttackTex;
      gameObject.transform.Find("Btn_Normal").GetComponent<Image>().sprite = m_AllAttackTex;
      gameObject.transform.Find("Eff_Add").GetComponent<Image>().sprite = m_AllAttackTex;
      // The blink effect is switched on only in Ready and AutoOff.
      gameObject.transform.Find("Btn_Normal/vfx_blink_01").gameObject.SetActive(false);
    }
    private void SetReadyButton()
    {
      gameObject.transform.Find("Btn_Active").GetComponent<Image>().sprite = m_ReadyTex;
      gameObject.transform.Find("Btn_Normal").GetComponent<Image>().sprite = m_ReadyTex;
      gameObject.transform.Find("Eff_Add").GetComponent<Image>().sprite = m_ReadyTex;
      gameObject.transform.Find("Btn_Normal/vfx_blink_01").gameObject.SetActive(true);
    }
    public void SetAutoOnButton()
    {
      m_BtnState = ButtonState.AutoOn;
      gameObject.transform.Find("Btn_Active").GetComponent<Image>().sprite = m_AutoTex;
      gameObject.transform.Find("Btn_Normal").GetComponent<Image>().sprite = m_AutoTex;
      gameObject.transform.Find("Eff_Add").GetComponent<Image>().sprite = m_AutoTex;
      gameObject.transform.Find("Btn_Normal/vfx_blink_01").gameObject.SetActive(false);
    }
    private void SetAutoOffButton()
    {
      m_BtnState = ButtonState.AutoOff;
      gameObject.transform.Find("Btn_Active").GetComponent<Image>().sprite = m_AutoBlinkTex;
      gameObject.transform.Find("Btn_Normal").GetComponent<Image>().sprite = m_AutoBlinkTex;
      gameObject.transform.Find("Eff_Add").GetComponent<Image>().sprite = m_AutoBlinkTex;
      gameObject.transform.Find("Btn_Normal/vfx_blink_01").gameObject.SetActive(true);
    }
    public void SetPosition()
    {
      RectTransform rectTransform = transform as RectTransform;

      // 元となるスクロールオブジェクトの中心座標をUIの座標に変換
      Vector3 bottomPosition = CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.position;
      // The stored offset is scaled by the panel group's y scale, e.g. offset 100 with scale 0.5
      // raises the point by 50 world units before it is projected to the screen and then into
      // canvas local space.
      bottomPosition.y += m_DefaultPosY * CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.localScale.y;

      Vector3 topScreenPos = CBattle.m_Instance.GetBtlUiRotationPanelGroup().WorldToScreenPoint(bottomPosition);
      RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, topScreenPos, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out var canvasLocalPosY);

      // 座標はローカルで設定
      Vector2 localPos = rectTransform.localPosition;
      // Only y is replaced; x keeps the button's current local position.
      localPos.y = canvasLocalPosY.y;
      rectTransform.localPosition = localPos;
    }
    public bool IsAutoMode()
    {
      // True only in AutoOff, the state shown with m_AutoBlinkTex and the blink effect.
      return (m_BtnState == ButtonState.AutoOff);
    }
    public void ReserveAllAttack()
    {
      // Skips empty slots, dead units, units whose action cannot be chosen and units that already
      // hold queued commands, so existing reservations are not overwritten.
      foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
      {
        if (unit == null) continue;
        if (unit.m_Param.IsDead() == true) continue;
        if (unit.IsActUnselectable()) continue; // 行動選択不可
        if (unit.m_ReserveCmds.Count > 0) continue;
        unit.ReserveNormalAttack(true);
      }
    }
  }
}
