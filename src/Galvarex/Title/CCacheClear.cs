/*
 * Runs a two-step cache clear screen made of a confirm dialog and a completion dialog. Both are
 * loaded under this object in Start, with texts taken from system messages. Every button is
 * registered with one CButtonCtr under a key, and each press lands in _PushButton, which branches
 * on that key. Confirming wipes stored data and swaps the dialogs; cancelling, or closing the
 * completion dialog, deletes the CacheClear scene.
 */
using Galvarex.DL;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using TMPro;
using UnityEngine;

namespace Galvarex.Title
{
	/// <summary>
	/// キャッシュ削除
	/// </summary>
	public class CCacheClear : MonoBehaviour
	{
		private const string OkBtnKey1 = "OkBtnKey1";
		private const string CancelBtnKey1 = "CancelBtnKey1";
		private const string OkBtnKey2 = "OkBtnKey2";

		CButtonCtr m_BtnCtr = new CButtonCtr();
		
		private Transform m_DialogTrans1 = null;
		private Transform m_DialogTrans2 = null;

		private void Start()
		{
			m_DialogTrans1 = CResource.LoadPrefabTrans(
				"Window_Dialg_CacheClear.prefab",
				"Window_Dialg_CacheClear",
				transform, UtDefine.EAssetBundleType.UI_Title);

			(m_DialogTrans1.Find("window/Text_Title").GetComponent<TextMeshProUGUI>() as TMP_Text).text
				= DSystemMessage.GetMessage("M0024_01");
			(m_DialogTrans1.Find("window/Scroll View/Viewport/Content/Text_details").GetComponent<TextMeshProUGUI>() as TMP_Text).text
				= DSystemMessage.GetMessage("M0024_02");

			m_DialogTrans2 = CResource.LoadPrefabTrans(
				"Window_Dialg_CacheClear_Complete.prefab",
				"Window_Dialg_CacheClear_Complete",
				transform, UtDefine.EAssetBundleType.UI_Title);
			// The completion dialog starts hidden and is shown only after the confirm button has
			// run the removal.
			m_DialogTrans2.gameObject.SetActive(false);

			(m_DialogTrans2.Find("window/Text_Title").GetComponent<TextMeshProUGUI>() as TMP_Text).text
				= DSystemMessage.GetMessage("M0024_03");
			(m_DialogTrans2.Find("window/Scroll View/Viewport/Content/Text_details").GetComponent<TextMeshProUGUI>() as TMP_Text).text
				= DSystemMessage.GetMessage("M0024_04");

            // The controller is initialized before any AddButton call. The keys passed here are
            // the same ones _PushButton switches on.
            m_BtnCtr.Initialize(GetComponent<RectTransform>());
			m_BtnCtr.AddButton(OkBtnKey1, m_DialogTrans1.Find("window/Btn/button_ok").gameObject, _PushButton);
			m_BtnCtr.AddButton(CancelBtnKey1, m_DialogTrans1.Find("window/Btn/button_cancel").gameObject, _PushButton);
			m_BtnCtr.AddButton(OkBtnKey2, m_DialogTrans2.Find("window/Btn/button_ok").gameObject, _PushButton);
		}
		
		private void Update()
		{
			// Pumps the button controller every frame.
			m_BtnCtr.Update();
		}

		private void CallRemoveProcess()
		{
			// Removes downloaded data, continue data and the persistent contents folder. It then
			// resets the asset downloader, but only if an instance exists, because the
			// null-conditional call skips it otherwise.
			CDownloadData.RemoveAll();
			CGameWork.RemoveContinueData(false);
			CFile.Remove(CFile.EAccessType.Persisten, "contents");
			CAssetDownloader.Instance?.ResetContents();
		}

		/// <summary>
		/// ボタン押下
		/// </summary>
		/// <param name="i_Btn">ボタンの参照</param>
		private void _PushButton(CButton i_Btn)
		{
			string l_Key = i_Btn.m_Key;

			// 選択しているボタンの名前によって処理分岐
		    switch(l_Key)
		    {
		    	case OkBtnKey1:
					CSound.PlaySE(10000);
					// Removal runs before the dialog swap, so the completion dialog appears only
					// after these calls return.
					CallRemoveProcess();
					m_DialogTrans1.gameObject.SetActive(false);
					m_DialogTrans2.gameObject.SetActive(true);
		    		break;
				case CancelBtnKey1:
					CSound.PlaySE(10001);
					CScene.Del( "CacheClear" );
					break;
				case OkBtnKey2:
					CSound.PlaySE(10000);
					CScene.Del( "CacheClear" );
					break;
		    }		
		}
	}
}
