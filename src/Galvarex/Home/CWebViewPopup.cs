using System.Collections;
using UnityEngine;
using TMPro;
using SelbeDex;
using SelbeDex.Json;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.Network;

namespace Galvarex.Home
{
	/// <summary>
	/// Popup window showing a web page (terms, legal notices, help, news) over the current screen:
	/// a title, the page in the shared CWebView placed on the window's web area, and a close
	/// button that closes the page and calls the owner back.
	/// </summary>
	public class CWebViewPopup : MonoBehaviour
	{
		private const string	PrefabName	= "Window_WebView";
		private const string	CloseBtnKey	= "CloseBtnKey";

		private static JsonNode	m_InfoResponse;					// お知らせ一覧 (ReqApiInfoListForSinglePopup)

		private CButtonCtr		m_BtnCtr = new CButtonCtr();
		private System.Action	m_OnClose;

		public static CWebViewPopup Create(string i_Url, string i_Title, string i_Text1 = "", string i_Text2 = "", string i_Text3 = "", System.Action i_OnClose = null)
		{
			Transform trans = CResource.LoadPrefabTrans(PrefabName + ".prefab", PrefabName, null, UtDefine.EAssetBundleType.UI_Common);
			CCanvasOrder.SetPriority(trans, CCanvasOrder.EPriority.WebView);
			CWebViewPopup popup = trans.gameObject.AddComponent<CWebViewPopup>();
			popup._Open(i_Url, i_Title, i_OnClose);
			return popup;
		}

		/// <summary>
		/// The answer of /api/info/list for the news popup.
		/// </summary>
		public static void SetInfoResponse(JsonNode i_Json)
		{
			m_InfoResponse = i_Json;
		}

		/// <summary>
		/// Fetches the news list and shows the page of the item i_InfoID; nothing when the request
		/// fails or the item is not in the list.
		/// </summary>
		public static IEnumerator OpenInformationWebview(string i_InfoID)
		{
			m_InfoResponse = null;
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiInfoListForSinglePopup();
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			if (m_InfoResponse == null || !m_InfoResponse.KeyIsValid("info_list"))
			{
				yield break;
			}
			JsonNode list = m_InfoResponse["info_list"];
			for (int i = 0; i < list.Count; i++)
			{
				if (CJsonNodeCtr.GetStringMultiType(list[i], "id") == i_InfoID)
				{
					Create(CJsonNodeCtr.GetString(list[i], "url"), CJsonNodeCtr.GetString(list[i], "title"));
					yield break;
				}
			}
		}

		private void _Open(string i_Url, string i_Title, System.Action i_OnClose)
		{
			m_OnClose = i_OnClose;
			transform.Find("Base/Text_Title").GetComponent<TMP_Text>().text = i_Title;

			m_BtnCtr.Initialize(transform as RectTransform);
			m_BtnCtr.AddButton(CloseBtnKey, transform.Find("Base/Btn_Close").gameObject, _PushButton);

			System.Uri uri;
			if (System.Uri.TryCreate(i_Url, System.UriKind.Absolute, out uri))
			{
				CWebView.SetMarginFromRectTransform(transform.Find("Base/Webview") as RectTransform);
				CWebView.Open(uri);
			}
			CSound.PlaySE(10004);
		}

		void Update()
		{
			m_BtnCtr.Update();
		}

		private void _PushButton(CButton i_Btn)
		{
			CSound.PlaySE(10001);
			CWebView.Close();
			m_OnClose?.Invoke();
			Destroy(gameObject);
		}
	}
}
