/*
 * Makes this object a single turn-skip button whose visibility runs through its CanvasGroup. Start
 * hides the button and records its anchored Y before SetPosition, which reads that value, so the
 * order matters. A click acts only while the PvE sequence is in PlayerCommandState and the hero
 * skill effect skip succeeds. It then flags the turn as skipped, skips the support skill effect
 * and closes the skill choice window and the hero skill button.
 */
using UnityEngine;
using Obdanor.Feature;
using SelbeDex;

namespace Galvarex.Battle.UI
{
	public class CBtlUiTurnSkipButton : MonoBehaviour
	{
		public float m_DefaultPosY { get; private set; } = 0f;

		private readonly string TURN_SKIP_BUTTON_KEY = "TurnSkip";

		private CButtonCtr m_ButtonCtr = null;

		void Start()
		{
			m_ButtonCtr = new CButtonCtr();
			m_ButtonCtr.Initialize(this.transform.gameObject.GetParentCanvasRectTransform(true));

			m_ButtonCtr.AddButton(TURN_SKIP_BUTTON_KEY, this.gameObject, _OnClick);
			this.Hidden();
			m_DefaultPosY = this.GetComponent<RectTransform>().anchoredPosition.y;
			SetPosition();
		}

		void Update()
		{
			m_ButtonCtr.Update();
		}

		private void _OnClick(CButton i_Btn)
		{
			if (i_Btn.m_Key == TURN_SKIP_BUTTON_KEY)
			{
				PlayerCommandState l_State = CBattle.m_Instance.m_PvESequence.m_State as PlayerCommandState;
				if (l_State != null)
				{
					if (!CBattle.m_Instance.m_Action.SkipHeroSkillEffect()) 
                    {
						return;
					}

					l_State.m_bTurnSkip = true;
					CBattle.m_Instance.m_Action.SkipSupportSkillEffect();
					CBattleUI.m_Instance.RemoveSkillChoiceWindow();
					CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
				}
			}
		}

		public void Show()
		{
			var l_CanvasGroup = this.GetComponent<CanvasGroup>();
			l_CanvasGroup.alpha = 1f;
			l_CanvasGroup.blocksRaycasts = true;
		}

		public void Hidden()
		{
			var l_CanvasGroup = this.GetComponent<CanvasGroup>();
			l_CanvasGroup.alpha = 0f;
			l_CanvasGroup.blocksRaycasts = false;
		}

		public bool IsShow()
		{
			// Visibility is judged by alpha alone, which Show and Hidden set to 1 and 0.
			return this.GetComponent<CanvasGroup>().alpha > 0f;
		}

		public void SetPosition()
		{
			var l_RectTransform = this.GetComponent<RectTransform>();
			Vector3 l_Pos = CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.position;
			// The recorded Y is applied as an offset from the rotation panel group, scaled by that
			// group's Y scale. The result is then converted into canvas space, and only this
			// button's Y is replaced.
			l_Pos.y += m_DefaultPosY * CBattle.m_Instance.GetBtlUiRotationPanelGroup().gameObject.transform.localScale.y;
			Vector2 start;
			Vector3 screenPoint = CBattle.m_Instance.GetBtlUiRotationPanelGroup().WorldToScreenPoint(l_Pos);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, screenPoint, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out start);
			var l_Vec2 = (Vector2)l_RectTransform.localPosition;
			l_Vec2.y = start.y;
			l_RectTransform.localPosition = l_Vec2;
		}
	}
}
