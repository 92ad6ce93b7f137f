/*
 * Shows the confirmation dialog for a ticket skip and runs the skip request. SceneSetting stores
 * the amounts, callback and quest IDs in static fields and then adds the SkipTicketDialogTask
 * scene task; Start reads those statics to fill the labels, so SceneSetting must run first.
 * Confirming starts a coroutine that sends the skip request, opens the battle result scene,
 * refreshes player data, invokes the stored callback and removes the task once the result scene
 * closes; cancelling removes the task without sending a request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using TMPro;
using SelbeDex;
using Galvarex.Network;
using Galvarex.Game;
using Galvarex.Battle.Result;
using UnityEngine.SceneManagement;

namespace Galvarex.Home
{
	public class CSkipTicketDialog : MonoBehaviour
	{
		[SerializeField]private Canvas m_Canvas;
		[SerializeField]private Transform m_SafeArea;

		CButtonCtr m_BtnCtr = new CButtonCtr();	
		private GameObject m_DialogObj;
		private CAnimation m_Animation;
		const string OkBtnKey		= "OkBtnKey";
		const string CancelBtnKey	= "CancelBtnKey";

		/// <summary>
		/// Static so the values passed to SceneSetting reach the dialog instance; a later
		/// SceneSetting call overwrites them.
		/// </summary>
		private static string m_GroupID;
		private static string m_WorldID;
		private static string m_StageID;
		private static string m_QuestID;
		private static string m_BattleID;
		
		private static int m_UseTicket;
		private static int m_HaveTicket;
		private static int m_UseAp;
		private static int m_HaveAp;
		private static System.Action m_OverCheckCallBack;
		/// <summary>
		/// True while the skip coroutine runs; _PushButton ignores presses during that time.
		/// </summary>
		private bool m_CoroutineExe;

		public static void SceneSetting(int i_UseTicket,int i_HaveTicket,int i_UseAp,int i_HaveAp,System.Action i_OverCheckCallBack, string i_GroupID, string i_WorldID, string i_StageID, string i_QuestID, string i_BattleID)
		{
			m_UseTicket = i_UseTicket;
			m_HaveTicket = i_HaveTicket;
			m_UseAp = i_UseAp;
			m_HaveAp = i_HaveAp;
			m_OverCheckCallBack = i_OverCheckCallBack;

			m_GroupID = i_GroupID;
			m_WorldID = i_WorldID;
			m_StageID = i_StageID;
			m_QuestID = i_QuestID;
			m_BattleID = i_BattleID;

			SelbeDex.CScene.AddTask("SkipTicketDialogTask", null);
		}

		private void Start()
		{
			Transform Trans = null;

			CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.Home_Menu_Btm);

			//ロードしてTransへ入れる
			m_DialogObj = CResource.LoadPrefab("Window_Dialg_Skip_Ticket.prefab", "Window_Dialg_Skip_Ticket", m_SafeArea, UtDefine.EAssetBundleType.UI_Quest);

			//カウント表示
			{
				// Counts are shown with comma grouping; m_UseAp here is already the total for all
				// tickets.
				TextMeshProUGUI Text = m_DialogObj.transform.Find("window/Base_Ticket/Text_Stock_SkipTicket/Text_Stock_Count_SkipTicket").GetComponent<TextMeshProUGUI>();
				Text.text = CString.ChangeCommaNumber(m_HaveTicket);

				Text = m_DialogObj.transform.Find("window/Base_Ticket/Text_Use_SkipTicket/Text_Use_Count_SkipTicket").GetComponent<TextMeshProUGUI>();
				Text.text = CString.ChangeCommaNumber(m_UseTicket);

				Text = m_DialogObj.transform.Find("window/Base_AP/Text_Stock_AP/Text_Stock_Count_AP").GetComponent<TextMeshProUGUI>();
				Text.text = CString.ChangeCommaNumber(m_HaveAp);

				Text = m_DialogObj.transform.Find("window/Base_AP/Text_Use_AP/Text_Use_Count_AP").GetComponent<TextMeshProUGUI>();
				Text.text = CString.ChangeCommaNumber(m_UseAp);

			}

			
			m_BtnCtr.Initialize(m_Canvas.GetComponent<RectTransform>());
			Trans = m_DialogObj.transform.Find("window/Btn/button_ok");
			m_BtnCtr.AddButton(OkBtnKey, Trans.gameObject, _PushButton);
			Trans = m_DialogObj.transform.Find("window/Btn/button_cancel");
			m_BtnCtr.AddButton(CancelBtnKey, Trans.gameObject, _PushButton);

			m_Animation = new CAnimation(m_DialogObj.GetComponent<Animator>(), false);
			
		}

		private IEnumerator SkipQuestCoroutine()
		{
			m_CoroutineExe = true;
			// Taps are blocked, and the coroutine waits for any earlier request to finish before
			// sending the skip with the ticket count and quest IDs.
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CNetworkRequest.ReqApiQuestSkip(m_UseTicket, m_GroupID, m_WorldID, m_StageID, m_QuestID, m_BattleID);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);

			m_Animation.Play("com_window_dialog_act_out");

			// On a failed request the dialog task is removed and no result is shown.
			if (CNetworkRequest.isStatusError)
			{
				SelbeDex.CScene.Del("SkipTicketDialogTask");
				yield break;
			}
			
			BattleResult.SetPriority(2101);
			BattleResult.SetViewType(BattleResult.ResultViewType.SkipTicket);
			SelbeDex.CScene.AddTask("BtlResult", null);

			Scene Scene;

			// Polls once per frame until the BtlResult scene is loaded, then waits one more frame
			// before the next request.
			do
			{
				yield return null;

				Scene = SceneManager.GetSceneByName("BtlResult");

			} while (Scene.IsValid() == false);

			yield return null;

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			// Player data is requested only after the result scene exists, and the callback runs
			// only once that request has finished.
			CNetworkRequest.ReqApiPlayerGets(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			m_OverCheckCallBack?.Invoke();

			// The dialog task stays until the result scene is unloaded, then removes itself.
			do
			{
				yield return null;

				Scene = SceneManager.GetSceneByName("BtlResult");

			} while (Scene.IsValid() == true);

			SelbeDex.CScene.Del("SkipTicketDialogTask");

			m_CoroutineExe = false;
		}

		private void _PushButton(CButton i_Btn)
		{
			// Presses are ignored while the skip coroutine runs, so neither a second request nor a
			// cancel can start mid-flight.
			if(m_CoroutineExe) return;

			if (i_Btn.m_Key == OkBtnKey)
			{
				CSound.PlaySE(10000);
				StartCoroutine(SkipQuestCoroutine());
			}
			else if (i_Btn.m_Key == CancelBtnKey)
			{
				//ダイアログ削除
				CSound.PlaySE(10001);
				SelbeDex.CScene.Del("SkipTicketDialogTask");
			}
		}

	}
}
