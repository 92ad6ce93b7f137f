/*
 * A dialog that lets the player switch three bonus filters on or off, kept in the shared static
 * array CHomeSupport.m_bBonusFlg. Awake registers three switch buttons plus Cancel, All Cancel and
 * OK buttons with one CButtonCtr, and every press goes to _PushButton. Open snapshots the flags
 * into m_bStartBonusFlg, and switch presses then write straight into the shared flags, so Cancel
 * restores the snapshot while OK persists the flags through Save. Load reads the JSON save back
 * into the flags, or clears all three when nothing usable is found. Open must run before a closing
 * button is pressed, because both closing paths invoke m_CloseCallBack.
 */
using Galvarex.Game;
using MiniJSON;
using Obdanor.Feature;
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Home {
	/// <summary>
	/// ボーナス対象キャラのぼ絞り込み
	/// </summary>
	public class CHomeSupportBonusFilter : MonoBehaviour {

		private const string SaveFileName = "EventFilter";

		private CButtonCtr m_BtnCtr = new CButtonCtr();
		
		private const string BonusFilterBtnKey = "EventBonusFilterBtnKey";
		private const string CancelBtnKey = "BonusFilterCancelBtnKey";
		private const string AllCancelBtnKey = "BonusFilterAllCancelBtnKey";
		private const string OkBtnKey = "BonusFilterOkBtnKey";

		/// <summary>
		/// Indexed by EType; Awake fills only the three filter slots.
		/// </summary>
		private CButton[] m_Button = new CButton[(int)EType.Max];
		private CAnimeInOut m_InOutAnime = null;

		/// <summary>
		/// Static, so one snapshot is shared by every instance; Open overwrites it on each call.
		/// </summary>
		public static bool[] m_bStartBonusFlg = new bool[(int)EType.Max];

		private System.Action<Result> m_CloseCallBack = null;

		/// <summary>
		/// The order must match the indices of CHomeSupport.m_bBonusFlg; Max is the filter count,
		/// 3, and sizes both arrays and every loop here.
		/// </summary>
		public enum EType {
			Chara,			// キャラボーナスON/OFF
			Fragment,		// 霊布ボーナスON/OFF
			No,				// ボーナス非対象ON/OFF

			Max
		}

		public enum Result {
			OK,
			Cancel
		}

		void Awake() {
			m_InOutAnime = new CAnimeInOut(this, GetComponent<Animator>(), "com_window_dialog_act_in", "com_window_dialog_act_out");

			m_BtnCtr.Initialize(CGameObjCtr.GetParentCanvasRectTransform(gameObject, true));

			CButton button = null;
			Transform wk = transform.Find("window/Base");
			Transform btnTransform = null;
			btnTransform = wk.Find("Content_Filter/Btn_Event_Chara");
			// All three switch buttons share BonusFilterBtnKey, so the integer parameter set next
			// is what tells them apart in _PushButton.
			button = m_BtnCtr.AddButton(BonusFilterBtnKey, btnTransform.gameObject, _PushButton);
			button.SetParamInt((int)EType.Chara);
			button.SetAnimeForm(CButton.EAnimeForm.Switch);
			m_Button[(int)EType.Chara] = button;
			if(CHomeSupport.m_bBonusFlg[(int)EType.Chara] == true) {
				button.SetSwitch(true);
			}

			btnTransform = wk.Find("Content_Filter/Btn_Event_Fragment");
			button = m_BtnCtr.AddButton(BonusFilterBtnKey, btnTransform.gameObject, _PushButton);
			button.SetParamInt((int)EType.Fragment);
			button.SetAnimeForm(CButton.EAnimeForm.Switch);
			m_Button[(int)EType.Fragment] = button;
			if(CHomeSupport.m_bBonusFlg[(int)EType.Fragment] == true) {
				button.SetSwitch(true);
			}

			btnTransform = wk.Find("Content_Filter/Btn_Event_No_Bonus");
			button = m_BtnCtr.AddButton(BonusFilterBtnKey, btnTransform.gameObject, _PushButton);
			button.SetParamInt((int)EType.No);
			button.SetAnimeForm(CButton.EAnimeForm.Switch);
			m_Button[(int)EType.No] = button;
			if(CHomeSupport.m_bBonusFlg[(int)EType.No] == true) {
				button.SetSwitch(true);
			}

			// The closing buttons need no parameter because _PushButton separates them by key
			// alone.
			btnTransform = wk.Find("Btn_Decide/Btn_Cansel");
			button = m_BtnCtr.AddButton(CancelBtnKey, btnTransform.gameObject, _PushButton);

			btnTransform = wk.Find("Btn_Decide/Btn_All_Cansel");
			button = m_BtnCtr.AddButton(AllCancelBtnKey, btnTransform.gameObject, _PushButton);

			btnTransform = wk.Find("Btn_Decide/Btn_Ok");
			button = m_BtnCtr.AddButton(OkBtnKey, btnTransform.gameObject, _PushButton);
		}

		void Update() {
			m_BtnCtr.Update();
		}

		public void Open(System.Action<Result> i_CloseCallBack) {
			gameObject.SetActive(true);

			m_InOutAnime.PlayIn(null);
			CCanvasOrder.CreateCanvas(gameObject, CCanvasOrder.EPriority.Home_Menu_Btm, true);

			m_CloseCallBack = i_CloseCallBack;

			// 開いた時点のボーナスフラグを表示に反映する
			for(int i = 0; i < (int)EType.Max; i++) {
				// Taken on every open, so Cancel returns to the state at this open rather than the
				// state when Awake ran.
				m_bStartBonusFlg[i] = CHomeSupport.m_bBonusFlg[i];
				m_Button[i].SetSwitch(m_bStartBonusFlg[i]);
			}
		}

		public static void Save() {
			Dictionary<string, object> jsonDic = new Dictionary<string, object>();
			jsonDic.Add("chara", CHomeSupport.m_bBonusFlg[(int)EType.Chara]);
			jsonDic.Add("fragment", CHomeSupport.m_bBonusFlg[(int)EType.Fragment]);
			jsonDic.Add("none", CHomeSupport.m_bBonusFlg[(int)EType.No]);

			// With only Chara on, this gives {"chara":true,"fragment":false,"none":false}.
			string sData = Json.Serialize(jsonDic);
			// セーブ
			CFile.Save(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY + "/" + SaveFileName + ".savedata", sData, true, true);
		}

		public static void Load() {
			bool isLoad = false;
			string sPath = CGameDefine.SAVE_DATA_DIRECTORY + "/" + SaveFileName + ".savedata";

			// ロード
			if(CFile.IsExist(CFile.EAccessType.Persisten, sPath) == true) {
				string json = CFile.Load(CFile.EAccessType.Persisten, sPath, true);
				if(string.IsNullOrEmpty(json) == false) {
					JsonNode node = JsonNode.Parse(json, false);
					if(node != null) {
						CHomeSupport.m_bBonusFlg[(int)EType.Chara] = CJsonNodeCtr.GetBool(node, "chara");
						CHomeSupport.m_bBonusFlg[(int)EType.Fragment] = CJsonNodeCtr.GetBool(node, "fragment");
						CHomeSupport.m_bBonusFlg[(int)EType.No] = CJsonNodeCtr.GetBool(node, "none");

						isLoad = true;
					}
				}
			}

			// A missing file, an empty string or a failed parse all fall back to every filter off.
			if(isLoad == false) {
				CHomeSupport.m_bBonusFlg[(int)EType.Chara] = false;
				CHomeSupport.m_bBonusFlg[(int)EType.Fragment] = false;
				CHomeSupport.m_bBonusFlg[(int)EType.No] = false;
			}
		}

		/// <summary>
		/// ボタンを押された際のコールバック.
		/// </summary>
		/// <param name="i_Btn">押されたボタン.</param>
		private void _PushButton(CButton i_Btn) {
			string key = i_Btn.m_Key;

			// ボーナス条件のチェック
			if(key == BonusFilterBtnKey) {
				int type = i_Btn.GetParamInt();

				// The type comes from the parameter set in Awake, so it is always 0, 1 or 2.
				CHomeSupport.m_bBonusFlg[type] = i_Btn.m_bButtonSwitch;
				CSound.PlaySE(CSnddef.SE_SWIPE, false);
				return;
			}
			// 「キャンセル」押下
			else if(key == CancelBtnKey) {
				// The snapshot is restored only once the out animation ends, so until then the
				// shared flags keep the edited values.
				m_InOutAnime.PlayOut(()=> {
					// もとの状態に戻す
					for(int i = 0; i < (int)EType.Max; i++) {
						CHomeSupport.m_bBonusFlg[i] = m_bStartBonusFlg[i];
					}
					m_CloseCallBack.Invoke(Result.Cancel);
					gameObject.SetActive(false);
				});
				CSound.PlaySE(CSnddef.SE_CANCEL, false);
			}
			// 「すべてキャンセル」押下
			else if(key == AllCancelBtnKey) {
				// 全然ボーナスOFF
				for(int i = 0; i < (int)EType.Max; i++) {
					// Clears both the flags and the switch visuals but neither saves nor closes;
					// the snapshot is kept, so a later Cancel still restores it.
					CHomeSupport.m_bBonusFlg[i] = false;
					m_Button[i].SetSwitch(false);
				}
				CSound.PlaySE(CSnddef.SE_SELECT, false);
			}
			else if(key == OkBtnKey) {
				// Save runs before the callback, so the caller sees flags already written to disk;
				// unlike Cancel, the object is deactivated before the callback is invoked.
				m_InOutAnime.PlayOut(() =>
				{
					// セーブ
					Save();

					// 完了
					gameObject.SetActive(false);

					m_CloseCallBack.Invoke(Result.OK);
				});
				CSound.PlaySE(CSnddef.SE_SELECT, false);
			}
		}
	}
}
