/*
 * Shows an item or stone detail popup with icon, name and description, closed by an OK button or
 * the Android back key. State tracks the window: Idle while hidden, In while shown, and Out while
 * the out animation plays, after which Update hides the object and returns to Idle. The static
 * Open coroutines load the prefab, attach this component and show the entry, then wait until the
 * window is back to Idle and destroy the prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Obdanor;
using SelbeDex;

using Galvarex.MD;
using UnityEngine.UI;


namespace Galvarex.Game
{
	// アイテム画像＆アイテム詳細のポップアップ表示（インゲーム向け）
	public class CItemDetailWindow : MonoBehaviour
	{
		private SelbeDex.CAnimation mAnimation;
		private TMP_Text mName;
		private TMP_Text mDetail;
		private Transform mIcon;
		private Obdanor.Feature.CButtonCtr mButtonControl;
		private enum State { In, Out, Idle }
		private State mState = State.Idle;

		void Awake()
		{
			mAnimation = new CAnimation(GetComponent<Animator>());
			mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");
			mName = transform.Find("window/Text_Item_Name").gameObject.GetComponent<TMP_Text>();
			mDetail = transform.Find("window/Text_Item_Details").gameObject.GetComponent<TMP_Text>();
			mIcon = transform.Find("window/Icon_Material_160x160_Var_Strengthen");
			mButtonControl = new Obdanor.Feature.CButtonCtr();
			mButtonControl.Initialize(this.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
			mButtonControl.AddButton("ok", transform.Find("window/Btn_Ok").gameObject, OnClose).SetAndroidBackKey(() => { OnClose(null); });
		}

		public bool IsOpen()
		{
			return mState != State.Idle;
		}

		void OnClose(Obdanor.Feature.CButton b)
		{
			// Only a shown window reacts, so presses during the out animation or while hidden are
			// ignored.
			if(mState == State.In)
			{
                CSound.PlaySE(CSnddef.SE_OK);
				mState = State.Out;
				mAnimation.PlayOut();
			}
		}

		public void Open(DItemSettingData item)
		{
			gameObject.SetActive(true);
			mAnimation.PlayIn();
			mState = State.In;

			CIconUtility.ChangeItemListIcon(mIcon, item, false, false);

			// The icon prefab may carry its own buttons, and disabling them keeps the icon
			// display-only inside this dialog.
			foreach(var b in mIcon.gameObject.GetComponentsInChildren<Button>())
			{
				b.enabled = false;
			}
			
			mName.text = item.m_sName;
			mDetail.text = item.m_sInfo;
		}

		public void Open(DItemIllusionStoneData stone)
		{
			gameObject.SetActive(true);
			mAnimation.PlayIn();
			mState = State.In;

			CIconUtility.ChangeItemListIconToStone(mIcon, stone);

			foreach (var b in mIcon.gameObject.GetComponentsInChildren<Button>())
			{
				b.enabled = false;
			}

			mName.text = stone.m_sName;
			mDetail.text = stone.m_sInfo;
		}

		public void Update()
		{
			mButtonControl.Update();
			switch(mState)
			{
			case State.Out:
				if(!mAnimation.IsPlaying())
				{
					gameObject.SetActive(false);
					mState = State.Idle;
				}
				break;
			}
		}

        /// <summary>アイテムリストに表示する項目を表示するダイアログを作る</summary>
        //! @param item アイテム
        //! @param parent 親ノード
        //! @param priority 表示優先度(-1の場合はキャンバスを追加しない)
        public static System.Collections.IEnumerator Open(DItemSettingData item, Transform parent, int priority = -1)
		{
			var prefab = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", parent, UtDefine.EAssetBundleType.UI_ItemList);
			var window = prefab.AddComponent<CItemDetailWindow>();
			// -1 leaves the prefab on its parent's canvas. Any other value adds a child canvas
			// with that priority through CGameObjCtr.
			if(priority != -1)
			{
				CGameObjCtr.AddChildCanvas(prefab, priority);
			}
			window.Open(item);

			yield return null;

			// IsOpen stays true through the out animation, so the prefab is destroyed only after
			// Update has set Idle. The caller must run this coroutine to completion for that
			// cleanup to happen.
			yield return new WaitWhile(() => window.IsOpen());

			GameObject.Destroy(prefab);
		}

		public static System.Collections.IEnumerator Open(DItemIllusionStoneData item, Transform parent, int priority = -1)
		{
			var prefab = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", parent, UtDefine.EAssetBundleType.UI_ItemList);
			var window = prefab.AddComponent<CItemDetailWindow>();
			if (priority != -1)
			{
				CGameObjCtr.AddChildCanvas(prefab, priority);
			}
			window.Open(item);

			yield return null;

			yield return new WaitWhile(() => window.IsOpen());

			GameObject.Destroy(prefab);
		}
	}
}
