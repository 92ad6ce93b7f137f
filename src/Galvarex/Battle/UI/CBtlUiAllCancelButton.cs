/*
 * Shows a button that cancels reserved actions for all front allies. It starts visible only if a
 * front ally in the abnml_57 intercept state already holds a reservation. Taps arrive through the
 * button controller's callback; a successful cancel also skips support skill effects, closes the
 * skill choice UI, plays a sound and hides the button. Placement uses the same rotation-panel
 * projection as the all-attack button.
 */
using System.Linq;
using Galvarex.Game;
using Galvarex.Unit;
using Obdanor.Feature;
using UnityEngine;

namespace Galvarex.Battle.UI
{
  public class CBtlUiAllCancelButton : MonoBehaviour
  {
    private CButtonCtr m_BtnCtr = new CButtonCtr();
    public float m_DefaultPosY { get; private set; }
    void Start()
    {
      m_BtnCtr.Initialize(GetComponent<RectTransform>());
      m_BtnCtr.AddButton("AllCancelButton", gameObject, _OnClick, null, null, null, null, null);

      // A count of zero means no front unit is both under the abnml_57 intercept state and
      // reserved, so the button starts hidden.
      if (CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && 
      x.m_StatusEffectMgr.IsActInterceptState("abnml_57") && x.IsReserved()).Count() == 0)
      {
        Hidden();
      }
      else
      {
        Show();
      }

      // タワー戦闘で使用するために初期値を保持しておく
      m_DefaultPosY = GetComponent<RectTransform>().anchoredPosition.y;
      // m_DefaultPosY must be taken before SetPosition changes the position it is read from.
      SetPosition();
    }
    void Update()
    {
      m_BtnCtr.Update();
    }
    private void _OnClick(CButton i_Btn)
    {
      if (i_Btn.m_Key == "AllCancelButton")
      {
        // Returning here also skips Hidden, so the button stays up while the hero skill effect
        // cannot be skipped yet and needs another tap.
        if (CBattle.m_Instance.m_Action.SkipHeroSkillEffect() == false) return;
        foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
        {
          if (unit == null) continue;
          unit.CancelReservedAction();
        }
        CBattle.m_Instance.m_Action.SkipSupportSkillEffect();
        CBattleUI.m_Instance.RemoveSkillChoiceWindow();
        CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
        CSound.PlaySE(10001);
      }
      // A click whose key is not AllCancelButton still hides the button.
      Hidden();
    }
    public void Show()
    {
      CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
      canvasGroup.alpha = 1f;
      canvasGroup.blocksRaycasts = true;
    }
    public void Hidden()
    {
      CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
      canvasGroup.alpha = 0f;
      canvasGroup.blocksRaycasts = false;
    }
    public void SetPosition()
    {
      RectTransform rectTransform = transform as RectTransform;

      // 元となるスクロールオブジェクトの中心座標をUIの座標に変換
      Vector3 bottomPosition = CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.position;
      bottomPosition.y += m_DefaultPosY * CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.localScale.y;

      Vector3 topScreenPos = CBattle.m_Instance.GetBtlUiRotationPanelGroup().WorldToScreenPoint(bottomPosition);
      RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, topScreenPos, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out var canvasLocalPosY);

      // 座標はローカルで設定
      Vector2 localPos = rectTransform.localPosition;
      localPos.y = canvasLocalPosY.y;
      rectTransform.localPosition = localPos;
    }
  }
}
