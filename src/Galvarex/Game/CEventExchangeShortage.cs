/*
 * Shows the purchase-shortage dialog for an exchange item whose currency runs short. Open loads
 * the dialog prefab under the parent, attaches this component and fills its texts from the item.
 * It then polls until OnEnd sets mIsEnd and destroys the prefab, so a caller can yield on Open to
 * wait for the dialog to close.
 */
using System.Collections;
using TMPro;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using Galvarex.Home;

namespace Galvarex.Game{
public class CEventExchangeShortage : DetailWindowBase {

	// ------------------------------------------------------------
	// Method
	bool mIsEnd;

	public static IEnumerator Open(Transform parent, CEventExchangeItem item){
		GameObject prefab = CResource.LoadPrefab("Window_Dialog_Purchase_Shortage.prefab", "Window_Dialog_Purchase_Shortage", parent, UtDefine.EAssetBundleType.UI_Shop);
		CEventExchangeShortage es = prefab.AddComponent<CEventExchangeShortage>();
		es.SetItem(item);
		yield return new WaitUntil(()=>es.IsEnd());
		Destroy(prefab);
	}

	private void SetItem(CEventExchangeItem item){
		mIsEnd = false;
		var item_name = item.mCurrency.m_sName;
		// The message says the currency needed for the purchase is lacking, with the currency name
		// colored. The title is the name followed by the word for shortage.
		string ss = "購入に必要な<color=#00fdfe>";
		ss += item_name;
		ss += "</color>が不足しています。";
		var TextMesh = this.transform.Find("window/Text_Information");
		TextMesh.GetComponent<TMP_Text>().text = ss;

		string title = item_name + "不足";
		TextMesh = this.transform.Find("window/Text_Title");
		TextMesh.GetComponent<TMP_Text>().text = title;

		var node = this.transform.Find("window/Content");
		node.Find("Text_Attention").gameObject.SetActive(false);
		// Need shows the item's price, and Stone_Single shows the player's current count of the
		// same currency.
		node.Find("Need/Num_Possess").GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(item.mPrice);
		node.Find("Stone_Single/Num_Possess").GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(CGameWork.GetItemCount(item.mCurrency.m_sID));

		string image_name = "Item/" + item.mCurrency.m_sIcon + ".png";
		node.Find("Stone_Single/Icon").GetComponent<Image>().sprite = CResource.LoadSpriteCreate(image_name, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
	}

	public override void Init () {
		var btns = this.transform.Find("window/Btn");
		for(int i=0;i<btns.childCount;++i){
			// Only the child named button_ok stays active; every other button under window/Btn is
			// hidden.
			btns.GetChild(i).gameObject.SetActive(btns.GetChild(i).name == "button_ok");
		}
		// The OK button and the Android back key both close the dialog through _OnClose(true).
		mButtonControl.AddButton ("close", 
			this.transform.Find ("window/Btn/button_ok").gameObject, 
			(c)=>_OnClose(true)
			).SetAndroidBackKey (()=>_OnClose (true));
	}

	/// <summary>
	/// Sets the flag that the wait in Open polls, which lets Open destroy the prefab.
	/// </summary>
	public override void OnEnd(){
		mIsEnd = true;
	}

	private bool IsEnd(){
		return mIsEnd;
	}
}
}
