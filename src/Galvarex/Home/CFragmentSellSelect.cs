/*
 * Shows a dialog listing the fragments chosen for sale and totals the rewards the sale would give.
 * On confirmation it sends a sale request and applies the server's answer to local player data.
 * Init must run once first to wire the two buttons, rename the OP count label and read the
 * possession caps; each Open then fills the list and resets the result. Update drives a small
 * state machine: MAIN polls the buttons, API_RES waits for the request and applies the static sale
 * list, and CONFIRM waits for the follow-up dialog. Callers poll IsEnd, IsCancel and IsOk for the
 * outcome.
 */
using SelbeDex.Json;
using StUtil = SelbeDex;

namespace Galvarex.Home {
	public class CFragmentSellSelect: UnityEngine.MonoBehaviour {
		/// <summary>
		/// Update's state: MAIN until OK is pressed, then API_RES until the request stops
		/// connecting without error, then CONFIRM until the confirm dialog ends.
		/// </summary>
		enum MODE {
			MAIN,
			API_RES,
			CONFIRM,
		}

		/// <summary>
		/// NONE while the dialog is open; Open resets it, _BackKey sets CANCEL and the CONFIRM
		/// state sets OK.
		/// </summary>
		enum RESULT {
			NONE,
			CANCEL,
			OK,
		}

		// メインモード
		private MODE m_Mode;

		// ボタンコントローラー
		private Obdanor.Feature.CButtonCtr m_BtnCtr = new();
		private const string m_strCancelBtn = "button_cancel";	// キャンセル
		private const string m_strOkBtn = "button_ok";			// 決定

		// 選択リスト
		private System.Collections.Generic.List<string> m_lstSelect = new();

		// 入手するもの
		private long m_TotalOp;
		/// <summary>
		/// Sums of the minimum reward amounts over all selected fragments, capped in Open by the
		/// two limits read in Init.
		/// </summary>
		private long m_TotalCube;
		private long m_OpLimit;
		private long m_CubeLimit;

		// 確認クラス
		private CFragmentSellConfirm m_SellConfirm;

		// 結果
		private RESULT m_Result;

		// サーバー結果リスト
		private static System.Collections.Generic.List<CSale> m_lstSale = new System.Collections.Generic.List<CSale>();

		/// <summary>
		/// サーバーから受け取ったデータをセットする
		/// </summary>
		/// <param name="json"></param>
		public static void SetFragmentSaleResponse(JsonNode json)
		{
			// The list is static, so each response replaces the previous one and every instance
			// reads the same data.
			m_lstSale.Clear();
			int iCount = StUtil.CJsonNodeCtr.GetListCount(json, "sales");
			JsonNode nodeSale = json["sales"];
			for( int i = 0 ; i < iCount ; i++ )
			{
				m_lstSale.Add(new CSale(nodeSale[i]));
			}
		}

		/// <summary>
		/// サーバー受け取りデータ
		/// </summary>
		public class CSale {
			public string m_strPossessionID;
			public System.Collections.Generic.List<CReward> m_lstReward = new();
			public CSale(JsonNode json)
			{
				m_strPossessionID = json["possession_id"].GetString();
				int iCount = StUtil.CJsonNodeCtr.GetListCount(json, "rewards");
				JsonNode nodeReward = json["rewards"];
				for( int i = 0 ; i < iCount ; i++ )
				{
					m_lstReward.Add(new CReward(nodeReward[i]));
				}
			}

			/// <summary>
			/// 報酬データ
			/// </summary>
			public class CReward {
				public string m_strID;
				public int m_Num;
				public string m_strKind;
				public CReward(JsonNode json)
				{
					m_strID = json["reward_id"].GetString();
					m_Num = json["reward_num"].GetInt();
					m_strKind = json["reward_kind"].GetString();
				}
				/// <summary>
				/// Rewards are split by exact ID only: Update adds any reward that does not match
				/// this ID to the "mat03030001" item.
				/// </summary>
				public bool IsOp() { return m_strID == "mat01000001"; }
				public bool IsCube() { return m_strID == "mat03030001"; }
			}
		}

		/// <summary>
		/// 終了した
		/// </summary>
		public bool IsEnd() { return m_Result != RESULT.NONE; }

		/// <summary>
		/// キャンセルした
		/// </summary>
		/// <returns></returns>
		public bool IsCancel() { return m_Result == RESULT.CANCEL; }

		/// <summary>
		/// 決定した
		/// </summary>
		public bool IsOk() { return m_Result == RESULT.OK; }
		
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="canvas"></param>
		public void Init(UnityEngine.Transform canvas)
		{
			m_BtnCtr.Initialize(canvas.gameObject.GetComponent<UnityEngine.RectTransform>());
			m_BtnCtr.AddButton(m_strCancelBtn, transform.Find("window/Btn/button_cancel").gameObject, _PushButton);
			m_BtnCtr.AddButton(m_strOkBtn, transform.Find("window/Btn/button_ok").gameObject, _PushButton);

			UnityEngine.Transform textOpObj = transform.Find("window/Num_Get_OP");
			// Renamed so Open's lookup of "window/Num_Get_OP_" finds this object; Open therefore
			// depends on Init having run first.
			textOpObj.name ="Num_Get_OP_";
			
			// Reads the cube cap that Open clamps m_TotalCube to; the OP cap below works the same
			// way for m_TotalOp.
			long m = Galvarex.MD.DConstDef.GetData("player_exchg_possession_max").GetInteger(999999L);
			m_CubeLimit = m;
			
			m = Galvarex.MD.DConstDef.GetData("player_op_possession_max").GetInteger(999999999999L);
			m_OpLimit = m;
		}

		/// <summary>
		/// 売却するフラグメントを表示する
		/// </summary>
		/// <param name="lst_select"></param>
		public void Open(System.Collections.Generic.List<string> lst_select)
		{
			m_Result = RESULT.NONE;
			m_lstSelect.Clear();
			// Copied into a field so later changes to the caller's list do not change what
			// _PushButton sends.
			foreach(string strSelect in lst_select) {
				m_lstSelect.Add(strSelect);
			}

			UnityEngine.Transform resObj = transform.Find("window/Scroll View/Viewport/Content");
			int iChildCount = resObj.childCount;
			bool bEquip = false;
			bool bGetItem = false;
			bool bRelease = false;
			m_TotalOp = 0;
			m_TotalCube = 0;
			// 全てを調べて
			for( int i = 0 ; i < m_lstSelect.Count ; i++ )
			{
				var param = CEnhancementFragments.GetParam(m_lstSelect[i]);

				// ゲームオブジェクト有効
				UnityEngine.Transform obj = (i < iChildCount)? resObj.GetChild(i): UnityEngine.GameObject.Instantiate(resObj.GetChild(0).gameObject, resObj).transform;
				obj.name = param.m_strUniqueID;
				obj.gameObject.SetActive(true);
				obj.gameObject.GetComponent<UnityEngine.UI.Button>().enabled = false;

				// 表示する
				CFragmentList.SetFragmentIcon(obj.Find("Object"), param, CSortDialog.Method.Unassign);

				// 装備中のフラグメント
				if( param.m_Fragment.m_FragmEquip || param.m_Fragment.m_SupportEquip ) bEquip = true;

				// ★4以上
				if( 4 <= param.m_RarityData.GetRank()) bGetItem = true;

				// リリース中
				if( param.m_Fragment.m_Release != 0 ) bRelease = true;

				// トータルで交換できるものをだす
				MD.DItemRewardGroupData rewardData = MD.DItemRewardGroup.GetData(param.m_RarityData.m_sRewardGroupID);
				// Each reward's m_iMin is added once per selected fragment, as OP when the item's
				// category starts with "op" and as cube otherwise; rewards without item data are
				// skipped. Example: three fragments whose group gives a minimum of 20 OP add 60 to
				// m_TotalOp.
				if(rewardData != null) {
					for( int k = 0 ; k < rewardData.m_Reward.Length ; k++ ) {
						var itemData = Galvarex.MD.DItemSetting.GetData(rewardData.m_Reward[k].m_sID);
						if( itemData != null ) {
							if( itemData.m_sCategorySelect.StartsWith( "op" ) ) {
								m_TotalOp += rewardData.m_Reward[k].m_iMin;
							}else {
								m_TotalCube += rewardData.m_Reward[k].m_iMin;
							}
						}
					}
				}
			}

			// 使わない項目を非表示
			for( int i = m_lstSelect.Count ; i < resObj.childCount ; i++ )
			{
				// Rows left over from an earlier, longer selection stay in the hierarchy but are
				// hidden.
				resObj.GetChild(i).gameObject.SetActive(false);
			}

			// 注意テキスト
			transform.Find("window/TextGroup/Text_Attention_01").gameObject.SetActive(bEquip);
			transform.Find("window/TextGroup/Text_Attention_02").gameObject.SetActive(bGetItem);
			transform.Find("window/TextGroup/Text_Attention_03").gameObject.SetActive(bRelease);

			// オペレーション

			if(m_OpLimit < m_TotalOp) {
				// Example: with a cap of 80 and a summed total of 100, the dialog shows 80.
				m_TotalOp = m_OpLimit;
			}

			transform.Find("window/Num_Get_OP_").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_TotalOp);

			// キューブ
			if(m_CubeLimit < m_TotalCube) {
				m_TotalCube = m_CubeLimit;
			}

			((TMPro.TMP_Text)transform.Find("window/Num_Get_Op").gameObject.GetComponent<TMPro.TextMeshProUGUI>()).text = SelbeDex.CString.ChangeCommaNumberL(m_TotalCube);

			gameObject.SetActive(true);
			// 戻るキー
			m_BtnCtr.GetButton(m_strCancelBtn).SetAndroidBackKey(()=> _BackKey());
			// Re-enabled here because _PushButton disables it while a request is pending.
			m_BtnCtr.GetButton(m_strOkBtn).Interactable(true);
			m_Mode = MODE.MAIN;
		}

		/// <summary>
		/// 開始
		/// </summary>
		private void Start()
		{
		}
		
		/// <summary>
		/// 待機
		/// </summary>
		private void Update()
		{
			switch( m_Mode )
			{
			case MODE.MAIN:		// 何も起きてない
				m_BtnCtr.Update();
				break;
			case MODE.API_RES:
				// If the request ends in error, the mode stays API_RES and no rewards are applied.
				if( !Galvarex.Network.CNetworkRequest.isStatusConnecting && !Galvarex.Network.CNetworkRequest.isStatusError)
				{
					// アイテムの削除と報酬の追加
					foreach(var itemSale in m_lstSale)
					{
						// For each sold possession the fragment is deleted; OP rewards go to
						// coins, and other rewards raise the count of the existing item or add a
						// new possession entry when the player has none.
						Galvarex.Game.CFragments.Delete(itemSale.m_strPossessionID);
						foreach(var reward in itemSale.m_lstReward)
						{
							if(reward.IsOp()) {
								Galvarex.Game.CGameWork.m_PlayerData.m_Coins += reward.m_Num;
							}else {
								var item = Galvarex.Game.CGameWork.m_PossessionItems.Find(a => a.m_Data.m_sID == "mat03030001");
								if(item != null) {
									item.m_Count += reward.m_Num;
								}else {
									var data = Galvarex.MD.DItemSetting.GetData("mat03030001");
									Galvarex.Game.CGameWork.m_PossessionItems.Add( new Galvarex.Game.CPossessionItem() { m_Data = data, m_Count = reward.m_Num } );
								}
							}
						}
					}

					// 確認
					m_SellConfirm = CFragmentSell.GetSellConfirm();
					// The sale has already been applied locally when the confirm dialog opens.
					m_SellConfirm.Open();
					m_Mode = MODE.CONFIRM;
				}
				break;
			case MODE.CONFIRM:
				// OK is set only after the confirm dialog finishes, so IsOk means the server sale
				// was applied.
				if(m_SellConfirm.IsEnd()) {
					m_Result = RESULT.OK;
					gameObject.SetActive(false);
				}
				break;
			}
		}

		/// <summary>
		/// 戻る
		/// </summary>
		private void _BackKey()
		{
			m_Result = RESULT.CANCEL;
			// Reached from both the cancel button and the Android back key registered in Open.
			gameObject.SetActive(false);
		}

		/// <summary>
		/// ボタンが押された
		/// </summary>
		/// <param name="i_Btn"></param>
		private void _PushButton(Obdanor.Feature.CButton i_Btn)
		{
			switch( i_Btn.m_Key )
			{
			case m_strCancelBtn:
				_BackKey();
				break;
			case m_strOkBtn:
				// Presses while any request is in flight are ignored.
				if(!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					// Selection IDs are mapped to possession IDs through CEnhancementFragments,
					// one per selected fragment in selection order.
					string[] aPossessionID = new string[m_lstSelect.Count];
					for(int i = 0 ; i < m_lstSelect.Count ; i++ ) {
						var param = CEnhancementFragments.GetParam(m_lstSelect[i]);
						aPossessionID[i] = param.m_Fragment.m_PossessionID;
					}
					Galvarex.Network.CNetworkRequest.ReqApiFragmentSale(aPossessionID);

					// 通信結果待ち
					i_Btn.Interactable(false);
					m_Mode = MODE.API_RES;
				}
				break;
			}
		}
	}
}
