/*
 * Builds and drives the quest skip-ticket panel: it clones a hidden template row under the root,
 * wires a use button and repeating plus/minus buttons, and keeps the chosen ticket count within
 * what the player owns and can pay AP for. Update must be called every frame; it recomputes the AP
 * cost per run, does the first full redraw on the third call, and after that redraws whenever
 * player AP changes. UpdateDraw is the only place in this class that sets button states, and it
 * records the AP it drew against. Pressing use with a valid selection hands the count, costs and
 * quest IDs to CSkipTicketDialog, passing UpdateOverCheck as the callback that clamps the count
 * after a skip.
 */
using UnityEngine;
using TMPro;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;

namespace Galvarex.Home
{
	public class CSkipTicket
	{
		const int TICKET_USE_MIN = 1;
		/// <summary>
		/// Upper limit on tickets per skip; the constructor overwrites this initial value from the
		/// constant table entry skip_ticket.
		/// </summary>
		int TICKET_USE_MAX = 10;

		const string Detail_TicketUseBtnKey		= "DetailTicketUseBtnKey";
		const string Detail_TicketPlusBtnKey	= "DetailTicketPlusBtnKey";
		const string Detail_TicketMinusBtnKey	= "DetailTicketMinusBtnKey";

		Transform m_RootTrans;
		Transform m_BaseTrans;

		CButtonCtr m_BtnCtr = new CButtonCtr();
		/// <summary>
		/// Starts at -1 so the first possession check always differs and writes the owned-count
		/// label, even when the player owns no tickets.
		/// </summary>
		int m_TicketCount = -1;
		int m_UseTicketCount;

		string m_QuestGroupID;
		string m_QuestWorldID;
		string m_QuestStageID;

		DQuestData m_QuestData;
		DQuestBattleData m_BattleData;
		GameObject m_SkipUseDialog;

		int m_FrameCounter;
		/// <summary>
		/// Player AP at the last UpdateDraw, -1 until the first one; Update compares against it to
		/// detect AP changes.
		/// </summary>
		int m_TargetAp;
		/// <summary>
		/// AP cost of one run of this battle, refreshed every Update; the total cost of a skip is
		/// this times m_UseTicketCount.
		/// </summary>
		int m_UseAp;
		Seq m_Seq;

		MonoBehaviour m_MonoBehaviour;

		public enum Seq
		{
			Init,
			Main,
		}

		/// <summary>
		/// Why the use button is unavailable, listed in the order TicketUseBtnActive tests them;
		/// only OK, CountZero and Ap get a response when use is pressed.
		/// </summary>
		private enum PlayError
		{
			OK,
			UseNg,
			QuestNotClear,
			CountZero,
			Ap,
		};

		public CSkipTicket(MonoBehaviour i_MonoBehaviour, Transform i_Root, RectTransform i_CanvasRT, string i_GroupID, string i_WorldID, string i_StageID, DQuestData i_QuestData, DQuestBattleData i_BattleData)
		{
			m_MonoBehaviour = i_MonoBehaviour;
			m_RootTrans		= i_Root;

			Transform Trans = null;

			TICKET_USE_MAX = (int)DConstDef.GetInteger("skip_ticket", 0L);

			m_QuestGroupID	= i_GroupID;
			m_QuestWorldID	= i_WorldID;
			m_QuestStageID	= i_StageID;

			m_QuestData		= i_QuestData;
			m_BattleData	= i_BattleData;

			m_TargetAp = -1;
			m_UseAp = CGameWork.GetBattleUseAp(m_QuestData,m_BattleData);

			m_BtnCtr.Initialize( i_CanvasRT);

			// The template row is hidden and never used directly; only its clone receives the
			// buttons and labels.
			Trans = m_RootTrans.Find("base_ticket");

			Trans.gameObject.SetActive(false);
			
			//コピー用ベースのindexを記録しておく
			int base_sib_idx = Trans.GetSiblingIndex();


			// Removes the first existing row named bt0 to bt4 and keeps its index so the new row
			// gets the next name, wrapping at 5: a found bt4 gives bt0, and when none exists
			// destroy_index stays 0, so the copy is named bt1.
			int destroy_index = 0;
			int max = 5;
			for(int i = 0 ; i < max ; i++)
			{
				Transform find_trans = m_RootTrans.Find("bt" + i);
				if(find_trans)
				{
					CGameObjCtr.Destory(find_trans.gameObject,0);

					destroy_index = i;
					break;
				}
			}

			int ryuusiki = (destroy_index + 1) % max;

			//コピー生成
			var copy_obj = CGameObjCtr.Clone(Trans.gameObject, m_RootTrans);

			// The template was deactivated above, so the clone is activated explicitly.
			copy_obj.SetActive(true);

			//インデックスを記録して上書き
			copy_obj.name = "bt" + ryuusiki;
			m_BaseTrans = copy_obj.transform;

			//インデックスを指定
			m_BaseTrans.SetSiblingIndex(base_sib_idx + 1);




			Trans = m_BaseTrans.Find("Btn_Ticket");
			m_BtnCtr.AddButton(Detail_TicketUseBtnKey, Trans.gameObject, _PushButton);
			Trans = m_BaseTrans.Find("Btn_Add");
			// Plus and minus also get long-press callbacks with repeat enabled, so holding them
			// steps the count repeatedly through _PushButtonLongPress.
			CButton Button = m_BtnCtr.AddButton(Detail_TicketPlusBtnKey, Trans.gameObject, _PushButton, null, null, null, _PushButtonLongPress);
			Button.SetLongPressRepeat(true);
			Button.SetLongPressRepeatGraduallyShort(true);
			Trans = m_BaseTrans.Find("Btn_Decreease");
			Button = m_BtnCtr.AddButton(Detail_TicketMinusBtnKey, Trans.gameObject, _PushButton, null, null, null, _PushButtonLongPress);
			Button.SetLongPressRepeat(true);
			Button.SetLongPressRepeatGraduallyShort(true);
			Trans = m_RootTrans.Find("Text_Rest_Count");
			Trans.gameObject.SetActive(false);
			TextMeshProUGUI Text = m_RootTrans.Find("Text_Rest_Count/Num_Count").GetComponent<TextMeshProUGUI>();
			Text.text = "77/88";

			// Selection starts at one ticket; only the labels are drawn here, and button states
			// wait for the first UpdateDraw in Update.
			m_UseTicketCount = 1;
			UpdatePossesionTicketCount();
			UpdateUseTicketCount();

			m_FrameCounter = 0;

			m_Seq = Seq.Init;
		}

		public void Update()
		{
			// AP cost is recomputed each frame before any redraw in this call uses it.
			m_UseAp = CGameWork.GetBattleUseAp(m_QuestData, m_BattleData);

			switch(m_Seq)
			{
				case Seq.Init:
					// The first full redraw happens on the third call, when the counter has gone
					// 0, 1, 2.
					if (m_FrameCounter == 2)
					{
						UpdateDraw();
						m_Seq = Seq.Main;
					}
					m_FrameCounter++;
					break;

				case Seq.Main:
					// Redraws only when player AP differs from the value recorded by the last
					// UpdateDraw; a change in owned tickets alone updates just the owned label
					// below.
					if (m_TargetAp != CGameWork.m_PlayerData.m_Ap)
					{
						UpdateDraw();
					}
					break;
			}

			m_BtnCtr.Update();
			UpdatePossesionTicketCount();
		}

		public int GetUseTicketCount()
		{
			return m_UseTicketCount;
		}

		public void UseTicketCountClear()
		{
			// Resets to the minimum of one and redraws so button states match the new count.
			m_UseTicketCount = TICKET_USE_MIN;
			UpdateDraw();
		}

		void UpdatePossesionTicketCount()
		{
			// Owned tickets are the count of the possession item whose ID equals the string of the
			// quest_skip_ticket_id constant; a missing item counts as zero, and the label is
			// rewritten only when the count changes.
			DConstDefData const_def = DConstDef.GetData("quest_skip_ticket_id");
			CPossessionItem quest_skip_ticket = CGameWork.m_PossessionItems.Find(a => (a.m_Data.m_sID == const_def.GetString("")));
			int Count = quest_skip_ticket == null ? 0 : (int)quest_skip_ticket.m_Count;
			if (m_TicketCount != Count)
			{
				m_TicketCount = Count;
				TextMeshProUGUI Text = m_RootTrans.Find("Possess_Num").GetComponent<TextMeshProUGUI>();
				Text.text = string.Format("{0}", m_TicketCount);
			}
		}

		void UpdateUseTicketCount()
		{
			// The same label is written to both the normal and the active text of the use button,
			// so it reads correctly in either state.
			Transform NonActBtn = m_BaseTrans.Find("Btn_Ticket/Btn_Normal/Base_Normal/Text_Normal");
			Transform ActBtn = m_BaseTrans.Find("Btn_Ticket/Btn_Active/Base_Active/Text_Active");

			TextMeshProUGUI Text = NonActBtn.GetComponent<TextMeshProUGUI>();
			Text.text = string.Format("{0}枚 使う", m_UseTicketCount);
			Text = ActBtn.GetComponent<TextMeshProUGUI>();
			Text.text = string.Format("{0}枚 使う", m_UseTicketCount);
		}

		void UpdateDraw()
		{
			UpdateUseTicketCount();

			// Minus and plus become interactable or not according to their checks; the use button
			// is not made non-interactable here, it only switches between its normal and disabled
			// animation clips, and _PushButton handles the unavailable cases.
			bool IsMinusBtnActive = MinusBtnActive();
			CButton UseButton = m_BtnCtr.GetButton(Detail_TicketMinusBtnKey);
			if(IsMinusBtnActive) UseButton.Interactable(true);
			if(!IsMinusBtnActive) UseButton.Interactable(false);
			
			bool IsPlusBtnActive = PlusBtnActive();
			UseButton = m_BtnCtr.GetButton(Detail_TicketPlusBtnKey);
			if(IsPlusBtnActive) UseButton.Interactable(true);
			if(!IsPlusBtnActive) UseButton.Interactable(false);

			PlayError IsButtonActive = TicketUseBtnActive();
			UseButton = m_BtnCtr.GetButton(Detail_TicketUseBtnKey);
			if(IsButtonActive == PlayError.OK)
			{
				UseButton.ChangeAnimeClipTogatherUndo();
				UseButton.PlayAnime(CBtnAnimeData.EAnimeType.Normal, false);
			}
			else
			{
				UseButton.ChangeAnimeClipTogatherDisabled();
				UseButton.PlayAnime(CBtnAnimeData.EAnimeType.Normal, false);
			}

			// Recorded so Update can tell when player AP has changed and a redraw is needed.
			m_TargetAp = CGameWork.m_PlayerData.m_Ap;
		}

		/// <summary>
		/// Called through the dialog after a skip: reads the owned count fresh, then lowers the
		/// selection one step at a time until the total AP fits and the count does not exceed owned
		/// tickets, never going below one. Example: count 5, cost 10, AP 32, owned 4: 50 &gt; 32
		/// gives 4, 40 &gt; 32 gives 3, 30 fits and 3 ≤ 4, so it stops at 3.
		/// </summary>
		void UpdateOverCheck()
		{
			DConstDefData const_def = DConstDef.GetData("quest_skip_ticket_id");
			CPossessionItem quest_skip_ticket = CGameWork.m_PossessionItems.Find(a => (a.m_Data.m_sID == const_def.GetString("")));
			int Count = quest_skip_ticket == null ? 0 : (int)quest_skip_ticket.m_Count;

			while(m_UseTicketCount != TICKET_USE_MIN)
			{
				int Ap = CGameWork.m_PlayerData.m_Ap;
				if (m_UseTicketCount * m_UseAp > Ap)
				{
					m_UseTicketCount--;
				}
				else if(m_UseTicketCount > Count)
				{
					m_UseTicketCount--;
				}
				else
				{
					break;
				}
			}

			UpdateDraw();
		}

		bool PlusBtnActive()
		{
			bool ret = true;
			
			if (m_QuestData.m_sSkipTicket == "OFF") ret = false;
			if (CQuestList.ExistId(CQuestList.Category.Quest, CQuestList.Type.Clear, m_QuestData.m_sID) == false) ret = false;
			// The TICKET_USE_MAX equality check suffices only because plus is disabled at the limit
			// and each press adds exactly one.
			if (m_UseTicketCount >= m_TicketCount) ret = false;
			if (m_UseTicketCount == TICKET_USE_MAX) ret = false;
			// Plus is blocked when one more ticket would cost more AP than the player has, e.g.
			// count 2, cost 10, AP 25: 3 × 10 = 30 > 25.
			if ((m_UseTicketCount + 1) * m_UseAp > CGameWork.m_PlayerData.m_Ap) ret = false;

			return ret;
		}

		bool MinusBtnActive()
		{
			bool ret = true;

			if (m_QuestData.m_sSkipTicket == "OFF") ret = false;
			if (CQuestList.ExistId(CQuestList.Category.Quest, CQuestList.Type.Clear, m_QuestData.m_sID) == false) ret = false;
			if (m_UseTicketCount == TICKET_USE_MIN) ret = false;

			return ret;
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure wins: with no tickets and too little
		/// AP the result is CountZero, so the shop prompt is shown rather than AP recovery.
		/// </summary>
		PlayError TicketUseBtnActive()
		{
			if (m_QuestData.m_sSkipTicket == "OFF")
			{
				return PlayError.UseNg;
			}
			if (CQuestList.ExistId(CQuestList.Category.Quest, CQuestList.Type.Clear, m_QuestData.m_sID) == false)
			{
				return PlayError.QuestNotClear;
			}
			if (m_TicketCount == 0)
			{
				return PlayError.CountZero;
			}
			if (m_UseAp * m_UseTicketCount > CGameWork.m_PlayerData.m_Ap)
			{
				return PlayError.Ap;
			}

			return PlayError.OK;
		}

		void _PushButton(CButton i_Btn)
		{
			if (i_Btn.m_Key == Detail_TicketUseBtnKey)
			{
				PlayError IsButtonActive = TicketUseBtnActive();
				if(IsButtonActive == PlayError.OK)
				{
					CSound.PlaySE(10000);
					// The dialog receives the total AP, cost times count, and UpdateOverCheck to
					// clamp the selection once the skip has finished.
					CSkipTicketDialog.SceneSetting(m_UseTicketCount, m_TicketCount, m_UseAp * m_UseTicketCount, CGameWork.m_PlayerData.m_Ap, UpdateOverCheck, m_QuestGroupID, m_QuestWorldID, m_QuestStageID, m_QuestData.m_sID, m_BattleData.m_sID);
				}
				else if(IsButtonActive == PlayError.CountZero)
				{
					CSound.PlaySE(10003);
					new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage("M0018_07"), DSystemMessage.GetMessage("M0018_08"), (a) =>
					{
						// Only the first button moves to the shop billing mode; any other choice
						// does nothing here.
						if (a.m_SelectBtn == 0)
						{
							CHomeMode.SetNextMode(CHomeMode.EMode.ShopBilling);
						}
					});
				}
				else if(IsButtonActive == PlayError.Ap)
				{
					CSound.PlaySE(10003);
					new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage("M0018_09"), DSystemMessage.GetMessage("M0018_10"), (a) =>
					{
						if (a.m_SelectBtn == 0)
						{
							// As above, only the first button opens the AP recovery task.
							CScene.AddTask("APRecovery",null);
						}
					});
				}
			}
			if (i_Btn.m_Key == Detail_TicketPlusBtnKey)
			{
				CSound.PlaySE(10000);
				// Steps by exactly one per press and redraws, which re-evaluates both limits
				// before the next press.
				m_UseTicketCount++;
				UpdateDraw();
			}
			if (i_Btn.m_Key == Detail_TicketMinusBtnKey)
			{
				CSound.PlaySE(10000);
				m_UseTicketCount--;
				UpdateDraw();
			}
		}

		void _PushButtonLongPress(CButton i_Btn)
		{
			// Each repeated long-press step behaves exactly like a single press.
			if (i_Btn.m_Key == Detail_TicketPlusBtnKey)
			{
				CSound.PlaySE(10000);
				m_UseTicketCount++;
				UpdateDraw();
			}
			if (i_Btn.m_Key == Detail_TicketMinusBtnKey)
			{
				CSound.PlaySE(10000);
				m_UseTicketCount--;
				UpdateDraw();
			}
		}
	}
}
