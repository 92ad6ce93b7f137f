/*
 * Lets the player choose how many of each AP recovery item to spend, shows the resulting AP on a
 * gauge, and sends a cure request. Init must run first. It lists the held items whose category
 * starts with "ap_rcvr", sorts them by rarity and pairs each with a list row by index. Open resets
 * counts and slider ranges and registers plus/minus buttons, while Start adds the cancel and
 * recovery buttons on first activation. Update moves through MODE; once the request finishes,
 * chosen counts are taken off possessions and the dialog hides with RESULT.RECOVERY for the caller
 * to poll.
 */
namespace Galvarex.Home
{
	using Galvarex.Adv;
	using Galvarex.Game;
	using Galvarex.MD;
	using Galvarex.Network;
	using SelbeDex;
	using static SelbeDex.UtDefine;
	using Obdanor.Feature;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine.EventSystems;	// クリック処理
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;

	/// <summary>
	/// アイテムでのAP回復ダイアログ v4
	/// </summary>
	public class CAPRecoveryDialog4 : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// START lasts one frame (plays the cancel button animation), MAIN handles input, API_RES
		/// waits for the cure request; NONE makes Update do nothing.
		/// </summary>
		private enum MODE
		{
			START,
			NONE,
			MAIN,
			API_RES,
		};

		/// <summary>
		/// NONE while the dialog is in use; IsEnd is true for either other value.
		/// </summary>
		private enum RESULT
		{
			NONE,
			CANCEL,
			RECOVERY,
		};

		/// <summary>
		/// Holds an index into CGameWork.m_PossessionItems rather than item data, so the getters
		/// always read the live possession entry; m_SliderValueOld is the last slider value
		/// CheckSlider applied.
		/// </summary>
		public class CItem
		{
			public int m_Index;
			public int m_Rarity;
			public string m_strName;
			public int m_Count;
			public TextMeshProUGUI m_tmpCount;
			public Slider m_Slider;
			public int m_SliderValueOld;

			public string GetID() { return CGameWork.m_PossessionItems[m_Index].m_Data.m_sID; }
			public long GetHave() { return CGameWork.m_PossessionItems[m_Index].m_Count; }
			public int GetValue() { return CGameWork.m_PossessionItems[m_Index].m_Data.m_iQty; }
			/// <summary>
			/// Recovery of this item times the chosen count, e.g. qty 10 and count 3 gives 30.
			/// </summary>
			public int GetTotalValue() { return CGameWork.m_PossessionItems[m_Index].m_Data.m_iQty * m_Count; }
		}

		/// <summary>
		/// Starts as NONE so Update idles until Open sets START.
		/// </summary>
		private MODE m_Mode = MODE.NONE;

		// キー
		private const string m_strCancelBtn		= "button_cancel";		// Cancel
		private const string m_strRecoveryBtn	= "button_recovery";	// 回復

		// ボタン管理
		private CButtonCtr m_BtnCtr = new CButtonCtr();
		private CButton m_CancelBtn;
		/// <summary>
		/// When set, the next _PushButton call only clears it and returns.
		/// </summary>
		private bool m_bLongPush = false;	// 長押し処理中(長押し時のクリックを無効にするのに使う)

		// 親
		private Transform		m_Canvas;
		private Transform		m_Content;
		private TextMeshProUGUI	m_tmpNumRecovery;
		private Image			m_imgGauge;
		/// <summary>
		/// Copied from CAPRecovery.AP_LIMIT in Init; it caps AP after recovery, while the gauge is
		/// scaled by m_ApMax.
		/// </summary>
		private int				AP_LIMIT;

		// アイテムリスト
		private List<CItem> m_lstItem = new List<CItem>();

		// 完了
		private RESULT m_Result = RESULT.NONE;
		/// <summary>
		/// Set when Recovery is pressed: after is before plus the selected total, not clipped to
		/// AP_LIMIT.
		/// </summary>
		private int m_BeforeAP = 0;
		private int m_AfterAP = 0;
		public bool IsEnd() { return m_Result != RESULT.NONE; }
		public bool IsCancel() { return m_Result == RESULT.CANCEL; }
		public bool IsRecovery() { return m_Result == RESULT.RECOVERY; }
		public int GetBeforeAP() { return m_BeforeAP; }
		public int GetAfterAP() { return m_AfterAP; }

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="canvas">Canvas</param>
		public void Init(Transform canvas)
		{
			m_Canvas = canvas;
			// Rows live under Content; child 0 also serves as the template for extra rows.
			m_Content = transform.Find("window/Scroll View/Viewport/Content");

			// ボタン管理初期化
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

			// AP最大値取得
			AP_LIMIT = CAPRecovery.AP_LIMIT;

			// AP回復アイテムがあるか調べて作るだけリストアップ
			m_lstItem.Clear();
			for (int i = 0; i < CGameWork.m_PossessionItems.Count; i++)
			{
				CPossessionItem pi = CGameWork.m_PossessionItems[i];
				// AP回復アイテムがあるか判定
				if (!pi.m_Data.m_sCategorySelect.StartsWith("ap_rcvr") || pi.m_Count <= 0)
				{
					continue;
				}

				// 登録
				var item = new CItem();
				item.m_Index = i;
				item.m_Rarity = DItemRarity.GetData(pi.m_Data.m_sRarityID).GetRank();
				item.m_strName = pi.m_Data.m_sName;
				item.m_Count = 0;
				item.m_tmpCount = null;
				item.m_Slider = null;
				item.m_SliderValueOld = 0;
				m_lstItem.Add(item);
			}

			// レアリティの昇順に並べ替え
			m_lstItem.Sort((CItem a, CItem b) =>
			{
				// Ascending rarity rank; List.Sort is not stable, so items of equal rank may come
				// in any order.
				return a.m_Rarity - b.m_Rarity;
			});

			// コンテンツ作成
			var origin = m_Content.GetChild(0).gameObject;
			// max is the row count before cloning: with 3 rows and 5 items, rows 3 and 4 are
			// cloned from child 0; with 3 rows and 2 items, row 2 is hidden.
			int max = m_Content.childCount;
			if (m_lstItem.Count < max)
			{
				for (int i = m_lstItem.Count; i < max; i++)
				{
					m_Content.GetChild(i).gameObject.SetActive(false);
				}
			}
			for (int i = 0; i < m_lstItem.Count; i++)
			{
				var item = m_lstItem[i];
				// Row i belongs to m_lstItem[i], and Open relies on the same pairing; the row is
				// renamed to the item ID, which Open uses as the prefix of its button keys.
				var listContent = i < max ? m_Content.GetChild(i) : Instantiate(origin, m_Content).transform;

				// データコース
				DItemSettingData itemData = CGameWork.m_PossessionItems[item.m_Index].m_Data;

				// オブジェ名は重複していはいけないのでアイテムのIDを使用する
				listContent.name = itemData.m_sID;

				// アイコン
				CheckOpenAssetBundle(itemData.m_sIcon + ".arc");
				// Rows built from the 160x160 icon prefab are set up through CIconUtility, with
				// its Animator turned off so the child toggles below stay as set; other rows load
				// the sprite and the held count directly.
				var iconTrans = listContent.Find("Icon_Item_160x160");
				if(iconTrans)
				{
					CIconUtility.ChangeRewardToItem160x160(iconTrans, itemData, 0, item.GetHave());
					// ここでギミックをいじるのでアニメーションを切っておく
					iconTrans.gameObject.GetComponent<Animator>().enabled = false;
					iconTrans.Find("Image/Img_Icon").gameObject.SetActive(true);
					iconTrans.Find("Image/ItemBox").gameObject.SetActive(false);
					iconTrans.Find("Possession_Count").gameObject.SetActive(true);
					iconTrans.Find("Possession_Count/Text_possession_get").gameObject.SetActive(false);
				}
				else
				{
					listContent.Find("Icon_AP_Recovery_Item/Image/Img_Icon").gameObject.GetComponent<Image>().sprite
						= CResource.LoadSpriteCreate("Item/" + itemData.m_sIcon + ".png", EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
					listContent.Find("Icon_AP_Recovery_Item/ItemStock_Count/Text_ItemTotal").gameObject.GetComponent<TextMeshProUGUI>().text
						= "x" + CString.ChangeCommaNumberL(CGameWork.m_PossessionItems[item.m_Index].m_Count);
				}

				// アイテム名
				listContent.Find("Text_ItemName").gameObject.GetComponent<TextMeshProUGUI>().text = item.m_strName;

				// カウント
				item.m_tmpCount = listContent.Find("Consume/Text_ConsumeValue").gameObject.GetComponent<TextMeshProUGUI>();

				// スライダー
				item.m_Slider = listContent.Find("Banner_Base/AP_Slider/Slider").gameObject.GetComponent<Slider>();
				// Any slider change, including one made in code, runs CheckSlider; Update also
				// calls it every frame in MAIN.
				item.m_Slider.onValueChanged.AddListener((float a) =>
				{
					CheckSlider();
				});

				m_lstItem[i] = item;
			}

			// ゲージの表示順変更
			var ap_fill_damage = transform.Find("window/Dialog_AP_Gauge/APInfo/FillDamage").gameObject;
			var ap_fill = transform.Find("window/Dialog_AP_Gauge/APInfo/Fill").gameObject;
			// Moves FillDamage to Fill's place among the siblings, which changes which of the two
			// images draws on top.
			ap_fill_damage.transform.SetSiblingIndex(ap_fill.transform.GetSiblingIndex());
		}

		/// <summary>
		/// 開く
		/// </summary>
		public void Open()
		{
			// Activating the object also lets Start run on the first activation.
			gameObject.SetActive(true);

			// ダイアログ変更前AP&最大値
			transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Current").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Ap);
			transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Max").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_ApMax);
			m_tmpNumRecovery = transform.Find("window/Dialog_AP_Gauge/APInfo/AP_Number/Txt_AP_Num_Recovery").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpNumRecovery.text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Ap);
			// FillDamage shows current AP as a fixed backdrop; Fill (m_imgGauge) shows the preview
			// of AP plus the selection.
			transform.Find("window/Dialog_AP_Gauge/APInfo/FillDamage").gameObject.GetComponent<Image>().fillAmount = (float)CGameWork.m_PlayerData.m_Ap / (float)CGameWork.m_PlayerData.m_ApMax;
			var fill = transform.Find("window/Dialog_AP_Gauge/APInfo/Fill").gameObject;
			fill.SetActive(true);
			m_imgGauge = fill.GetComponent<Image>();
			GaugeUpdate();

			// 残りAPから回復させられるアイテム数を算出
			int limit = AP_LIMIT - CGameWork.m_PlayerData.m_Ap;

			// 各アイテム初期化
			for (int i = 0; i < m_lstItem.Count; i++)
			{
				// 子取り出し
				var listContent = m_Content.GetChild(i);

				// 各アイテム初期化
				var item = m_lstItem[i];

				item.m_Count = 0;
				item.m_tmpCount.text = item.m_Count.ToString();

				// スライダー初期化
				item.m_Slider.minValue = 0;
				// Example: AP_LIMIT 100 and AP 5 give limit 95; with qty 10 that is 9 items,
				// raised to 10 because AP is above zero; holding only 4 makes the slider maximum
				// 4.
				int maxApItem = limit / item.GetValue();	// 最大回復まで必要なアイテム数
				if (0 < CGameWork.m_PlayerData.m_Ap) { maxApItem++; }	// 最大値に達さない場合が出るので+1する
				item.m_Slider.maxValue = maxApItem < item.GetHave() ? maxApItem : item.GetHave();
				item.m_Slider.value = item.m_Count;

				// ボタン
				//--- +
				var button_plus = listContent.Find("Banner_Base/AP_Slider/Btn_tuning_plus").gameObject;
				// Keys are "<itemID>_plus"/"_minus" and are registered only once, so reopening
				// reuses them; _PushButton finds the item by the ID prefix.
				string keyPlus = listContent.name + "_plus";
				if (m_BtnCtr.GetButton(keyPlus) == null)
				{
					// Holding the button repeats _LongPushButton.
					m_BtnCtr.AddButton(keyPlus, button_plus, _PushButton, null, null, null, _LongPushButton).m_bLongPressRepeat = true;
				}
				// At or above AP_LIMIT the plus button and slider are disabled, but minus stays
				// usable.
				bool canPlus = CGameWork.m_PlayerData.m_Ap < AP_LIMIT;
				m_BtnCtr.GetButton(keyPlus).Interactable(canPlus);
				item.m_Slider.enabled = canPlus;
				//--- -
				var button_minus = listContent.Find("Banner_Base/AP_Slider/Btn_tuning_minus").gameObject;
				string keyMinus = listContent.name + "_minus";
				if (m_BtnCtr.GetButton(keyMinus) == null)
				{
					m_BtnCtr.AddButton(keyMinus, button_minus, _PushButton, null, null, null, _LongPushButton).m_bLongPressRepeat = true;
				}
				
				// 回復量
				int value = CGameWork.m_PossessionItems[item.m_Index].m_Data.m_iQty;
				listContent.Find("ApRecovery/Text_RecoveryValue").gameObject.GetComponent<TextMeshProUGUI>().text = value.ToString();

				m_lstItem[i] = item;
			}

			// Clears the long-press flag and result, and START makes the next Update play the
			// cancel animation before input is handled.
			m_bLongPush = false;
			m_Result = RESULT.NONE;
			m_Mode = MODE.START;

			// SE
			CSound.PlaySE(CSnddef.SE_OPEN);
		}

		// Start is called before the first frame update
		private void Start()
		{
			m_CancelBtn = m_BtnCtr.AddButton(m_strCancelBtn, transform.Find("window/Btn/" + m_strCancelBtn).gameObject, _PushButton);
			// The Android back key takes the same path as the cancel button.
			m_CancelBtn.SetAndroidBackKey(() => { _BackKey(); });
			m_BtnCtr.AddButton(m_strRecoveryBtn, transform.Find("window/Btn/" + m_strRecoveryBtn).gameObject, _PushButton);
			// Stays disabled until the selected total becomes nonzero.
			m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(false);	// 使えるアイテムがあってもスライダー動かさないとなんの予告もなくダイアログを閉じてしまう
		}

		// Update is called once per frame
		private void Update()
		{
			switch (m_Mode)
			{
				case MODE.START:
					m_CancelBtn.PlayAnime(CBtnAnimeData.EAnimeType.Normal);
					m_Mode = MODE.MAIN;
					break;
				case MODE.MAIN:
					// ボタン管理
					m_BtnCtr.Update();
					// スライダー監視
					CheckSlider();
					break;
				case MODE.API_RES:
					// Waits until no request is in progress, then deducts each chosen count from
					// the held count and writes the entry back.
					if (!CNetworkRequest.isStatusConnecting)
					{
						foreach (var item in m_lstItem)
						{
							// 実所持を変更しているので表示切替を用意して実所持を変更しないようにした方が良い
							CPossessionItem a_item = CGameWork.m_PossessionItems[item.m_Index];
							a_item.m_Count -= item.m_Count;
							CGameWork.m_PossessionItems[item.m_Index] = a_item;
						}
						// The caller then reads GetBeforeAP/GetAfterAP.
						m_Result = RESULT.RECOVERY;
						gameObject.SetActive(false);
					}
					break;
			}
		}

		// キー対応
		private void _BackKey()
		{
			// Ignored outside MAIN, so there is no cancel while a request is pending.
			if (m_Mode != MODE.MAIN)
			{
				return;
			}

			CSound.PlaySE(CSnddef.SE_CANCEL);

			m_Result = RESULT.CANCEL;
			gameObject.SetActive(false);
		}

		private void _PushButton(CButton i_Btn)
		{
			// 長押し直後の処理だった場合終了
			if (m_bLongPush)
			{
				m_bLongPush = false;
				return;
			}

			// メインでなければリターン
			if (m_Mode != MODE.MAIN) { return; }

			// 通常の終了リターン
			if (m_Result != RESULT.NONE) { return; }

			// ボタンキーで分岐
			string key = i_Btn.m_Key;
			if (key == m_strCancelBtn) 
			{
				// Back key
				_BackKey();
				return;
			}
			// If a request is already in progress, the press is ignored and the dialog stays in
			// MAIN.
			if(key == m_strRecoveryBtn)
			{
				// 回復
				if (!CNetworkRequest.isStatusConnecting)
				{
					// 使用アイテム一覧
					m_BeforeAP = CGameWork.m_PlayerData.m_Ap;
					m_AfterAP = m_BeforeAP + GetTotalValue();
					var costList = new List<CNetworkRequest.CItemCureParam>();
					foreach (var item in m_lstItem)
					{
						// Only items with a nonzero count are sent.
						if (0 < item.m_Count)
						{
							CNetworkRequest.CItemCureParam param = new CNetworkRequest.CItemCureParam();
							param.m_strItemID = item.GetID();
							param.m_Count = item.m_Count;
							costList.Add(param);
						}
					}
					CNetworkRequest.ReqApiItemCure(0, costList);

					CSound.PlaySE(CSnddef.SE_OK);
					// From here Update waits for the request to finish.
					m_Mode = MODE.API_RES;
				}
				return;
			}

			// 回復量にアイテムの値を足していき回復量が上回らないようにしている
			bool limit_over = (AP_LIMIT - CGameWork.m_PlayerData.m_Ap) <= GetTotalValue();
			for (int i = 0; i < m_lstItem.Count; i++)
			{
				string id = m_lstItem[i].GetID();
				if (i_Btn.m_Key.StartsWith(id))
				{
					var item = m_lstItem[i];
					int count = item.m_Count;
					// Plus is also capped by the held count, and minus stops at zero.
					if(i_Btn.m_Key.IndexOf("_plus") != -1 && !limit_over)
					{
						if (item.m_Count < item.GetHave()) { item.m_Count++; }
					}
					else if(i_Btn.m_Key.IndexOf("_minus") != -1)
					{
						if (0 < item.m_Count) { item.m_Count--; }
					}
					if (count != item.m_Count)
					{
						// SE
						CSound.PlaySE(CSnddef.SE_SELECT);
					}

					item.m_tmpCount.text = item.m_Count.ToString();
					//スライダー値を変更している為スライダーのonValueChangedで値を書き換え数を再計算後反映している
					item.m_Slider.value = item.m_SliderValueOld = item.m_Count;

					break;
				}
			}

			// ゲージ更新
			GaugeUpdate();

			// Recovery is enabled only while something is selected.
			m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(GetTotalValue() != 0);
		}

		/// <summary>
		/// Same per-item step as _PushButton, repeated while held, without the mode or long-press
		/// checks.
		/// </summary>
		private void _LongPushButton(CButton i_Btn)
		{
			// 回復量にアイテムの値を足していき回復量が上回らないようにしている
			bool limit_over = (AP_LIMIT - CGameWork.m_PlayerData.m_Ap) <= GetTotalValue();
			for (int i = 0; i < m_lstItem.Count; i++)
			{
				string id = m_lstItem[i].GetID();
				if (i_Btn.m_Key.StartsWith(id))
				{
					var item = m_lstItem[i];
					int count = item.m_Count;
					if(i_Btn.m_Key.IndexOf("_plus") != -1 && !limit_over)
					{
						if (item.m_Count < item.GetHave()) { item.m_Count++; }
					}
					else if(i_Btn.m_Key.IndexOf("_minus") != -1)
					{
						if (0 < item.m_Count) { item.m_Count--; }
					}
					if (count != item.m_Count)
					{
						// SE
						CSound.PlaySE(CSnddef.SE_SELECT);
					}

					item.m_tmpCount.text = item.m_Count.ToString();
					//スライダー値を変更している為スライダーのonValueChangedで値を書き換え数を再計算後反映している
					item.m_Slider.value = item.m_SliderValueOld = item.m_Count;

					break;
				}
			}

			// ゲージ更新
			GaugeUpdate();

			m_BtnCtr.GetButton(m_strRecoveryBtn).Interactable(GetTotalValue() != 0);
		}

		// 合計回復量取得
		private int GetTotalValue()
		{
			int total = 0;
			foreach (var item in m_lstItem)
			{
				total += item.GetTotalValue();
			}
			return total;
		}

		// ゲージ更新
		private void GaugeUpdate()
		{
			// Example: AP 40, selected 30, max 100 give a fill of 0.7 and the text "70".
			int totalRecoverValue = GetTotalValue();
			int numRecovery = CGameWork.m_PlayerData.m_Ap + totalRecoverValue;
			m_imgGauge.fillAmount = (float)(numRecovery) / (float)CGameWork.m_PlayerData.m_ApMax;
			m_tmpNumRecovery.text = CString.ChangeCommaNumberL(numRecovery);
		}

		// スライダーをチェック
		private void CheckSlider()
		{
			// AP上限チェック用
			int max_ap = AP_LIMIT - CGameWork.m_PlayerData.m_Ap;
			// Computed once from the totals before this pass applies any change.
			bool limit_over = max_ap <= GetTotalValue();
			bool update = false;

			for (int i = 0; i < m_lstItem.Count; i++)
			{
				var item = m_lstItem[i];
				if ((int)item.m_Slider.value != item.m_SliderValueOld)
				{
					// An increase when the limit is already reached is reverted to the last
					// applied value.
					if( ( item.m_SliderValueOld < (int)item.m_Slider.value ) && limit_over )
					{
						item.m_Slider.value = item.m_SliderValueOld;
					}
					else
					{
						item.m_Count = item.m_SliderValueOld = (int)item.m_Slider.value;

						// 値が制限をまた一回計算するが、最善策が思いつかないので仕方ない
						int total_over_ap = GetTotalValue();
						if (max_ap <= total_over_ap)
						{
							// 値が制限を超えている
							item.m_Slider.value -= (total_over_ap - max_ap) / item.GetValue();	// 1拍置いてスライダーの数が変化する
							item.m_Count = item.m_SliderValueOld = (int)item.m_Slider.value;
						}

						item.m_tmpCount.text = item.m_Count.ToString();
						update = true;
					}
				}
			}
			if (update)
			{
				// ゲージ
				GaugeUpdate();
				var button = m_BtnCtr.GetButton(m_strRecoveryBtn);
				// CheckSlider can run from a slider listener during Open, before Start has added
				// the recovery button.
				if (button != null)
				{
					button.Interactable(GetTotalValue() != 0);
				}
			}
		}
	}
}
