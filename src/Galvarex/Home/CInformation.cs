/*
 * Fetches the notice list from the server when the scene starts and fills pre-placed rows with
 * each notice's title and date, making each row a button. Pressing a row sends a read request for
 * that notice, then shows the detail panel and, if the notice's url parses, the web view. The
 * static m_Response is filled from outside through SetInfoResponse and read here after each
 * request. m_bBusy blocks button input while a request is in flight, and m_bOpen tracks whether
 * the web view still has to be closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Obdanor.Feature;
using SelbeDex;
using SelbeDex.Json;
using Galvarex.Game;
using Galvarex.Network;

namespace Galvarex.Home
{
	/// <summary>
	/// News (お知らせ): the root of the Information scene (CHomeMode.EMode.Information). Lists the
	/// notices of /api/info/list, one button each; a button reads the notice (/api/info/read) and
	/// opens its page in the web view under CInformationDetail (title and date). Back returns to
	/// Home's top.
	/// </summary>
	public class CInformation : MonoBehaviour
	{
		private const string BackBtnKey = "InformationBack";
		private const string InfoBtnKey = "InformationItem";

		/// <summary> The last answer of /api/info/list or /api/info/read. </summary>
		public static SelbeDex.Json.JsonNode m_Response;

		/// <summary>
		/// Start reads whatever this stored last, which is why Start clears m_Response to null
		/// before sending its request.
		/// </summary>
		public static void SetInfoResponse(SelbeDex.Json.JsonNode i_Json)
		{
			m_Response = i_Json;
		}

		public class CInfoGroup
		{
			public class CInfo
			{
				public string	m_strID;			// お知らせID
				public string	m_strUrl;			// ページ
				public string	m_strTitle;			// タイトル
				public string	m_strDispSD;		// 表示する日付
			}
		}

		private CButtonCtr m_BtnCtr = new CButtonCtr();
		private CInformationDetail m_Detail;
		private List<CInfoGroup.CInfo> m_List = new List<CInfoGroup.CInfo>();
		/// <summary>
		/// True from sending a request until the network stops connecting; Update skips all button
		/// handling meanwhile.
		/// </summary>
		private bool m_bBusy;

		private IEnumerator Start()
		{
			m_BtnCtr.Initialize(GetComponent<RectTransform>());
			m_BtnCtr.AddButton(BackBtnKey, transform.Find("Header/Btn_Back").gameObject, _PushButton);

			m_Detail = transform.Find("Detail").gameObject.AddComponent<CInformationDetail>();
			m_Detail.Init(transform);
			m_Detail.gameObject.SetActive(false);

			m_bBusy = true;
			// Cleared so an older stored answer cannot be taken for the list answer if nothing new
			// is stored.
			m_Response = null;
			// Waits out any request already connecting, so the list request is not sent on top of
			// it.
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiInfoList();
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			m_bBusy = false;
			// With no answer or no info_list key, only the back button works and Text_No_Info is
			// left as the scene set it.
			if (m_Response == null || !m_Response.KeyIsValid("info_list"))
			{
				yield break;
			}

			Transform content = transform.Find("Base/List");
			JsonNode list = m_Response["info_list"];
			for (int i = 0; i < list.Count; i++)
			{
				CInfoGroup.CInfo info = new CInfoGroup.CInfo();
				info.m_strID = CJsonNodeCtr.GetStringMultiType(list[i], "id");
				info.m_strUrl = CJsonNodeCtr.GetString(list[i], "url");
				info.m_strTitle = CJsonNodeCtr.GetString(list[i], "title");
				info.m_strDispSD = CJsonNodeCtr.GetString(list[i], "disp_sd");
				m_List.Add(info);

				// Rows must already exist as Btn_Info_0, Btn_Info_1 and so on; the third notice (i
				// = 2) fills Btn_Info_2, and its button parameter 2 lets _PushButton pick
				// m_List[2].
				Transform row = content.Find("Btn_Info_" + i);
				row.Find("Text_Title").GetComponent<TMP_Text>().text = info.m_strTitle;
				row.Find("Text_Date").GetComponent<TMP_Text>().text = info.m_strDispSD;
				m_BtnCtr.AddButton(InfoBtnKey, row.gameObject, _PushButton).SetParamInt(i);
			}
			transform.Find("Base/Text_No_Info").gameObject.SetActive(m_List.Count == 0);
		}

		private void Update()
		{
			// Buttons are ignored while a request runs or while the detail panel is shown.
			if (!m_bBusy && !m_Detail.gameObject.activeSelf)
			{
				m_BtnCtr.Update();
			}
			// The detail's back button closes it; the page goes with it.
			if (m_Detail != null && m_Detail.IsEnd() && m_bOpen)
			{
				m_bOpen = false;
				CWebView.Close();
			}
		}

		/// <summary>
		/// Set when a detail opens and cleared on the first frame its IsEnd is seen, so
		/// CWebView.Close runs only once per opening.
		/// </summary>
		private bool m_bOpen;

		private void _PushButton(CButton i_Btn)
		{
			if (i_Btn.m_Key == BackBtnKey)
			{
				CSound.PlaySE(CSnddef.SE_CANCEL);
				CHomeTop.SceneSetting(0);
			}
			else if (i_Btn.m_Key == InfoBtnKey)
			{
				CSound.PlaySE(CSnddef.SE_OPEN);
				StartCoroutine(_Open(m_List[i_Btn.GetParamInt()]));
			}
		}

		private IEnumerator _Open(CInfoGroup.CInfo i_Info)
		{
			m_bBusy = true;
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiInfoRead(i_Info.m_strID);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			m_bBusy = false;
			// On a failed read the detail panel stays closed and m_bOpen stays false.
			if (CNetworkRequest.isStatusError)
			{
				yield break;
			}
			m_Detail.Open(i_Info);
			m_bOpen = true;
			System.Uri uri;
			// A url that is not absolute still opens the detail with title and date but no web
			// view; m_bOpen is set anyway, so closing still calls CWebView.Close.
			if (System.Uri.TryCreate(i_Info.m_strUrl, System.UriKind.Absolute, out uri))
			{
				// Margins are taken from the detail's Webview rect before opening, so the page
				// fits that area.
				CWebView.SetMarginFromRectTransform(m_Detail.transform.Find("Release/Base/Webview") as RectTransform);
				CWebView.Open(uri);
			}
		}
	}
}
