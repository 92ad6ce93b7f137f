/*
 * Shows a search result screen and steps it through a per-frame state machine driven by m_Mode.
 * Open fills the place banner, the reward rows, the OP totals and one CFrameCharaResultSearch per
 * character slot. Update then plays the entry animation and waits for every character frame to
 * finish. It opens the level-up panel once per levelled character, then the intimacy panel once
 * per character whose intimacy rose, and finally shows the OK and change buttons. Init must run
 * before Open, because Open and Update use the controllers, panels and shared animation it sets
 * up. OK plays the exit animation, after which the object hides itself and IsEnd turns true.
 */
using UnityEngine;
using Obdanor.Feature;
using TMPro;
using Galvarex.MD;
using Galvarex.Game;
using CParameter = Galvarex.Game.CCharacters.CParameter;

namespace Galvarex.Home
{
	/// <summary>
	/// 探索結果処理クラス.
	/// </summary>
	public class CSearchResult : MonoBehaviour
	{
		//--------------------------
		// 定数.
		//--------------------------
		private const string m_strOkBtn = "Button_Ok";
		private const string m_strChangeBtn = "Btn_Change";

		/// <summary>モード.</summary>
		private enum MODE
		{
			NONE,	// なし.
			IN_ANM_0, // アニメーション再生.
			IN_ANM_1,
			STAY,
			LEVEL_UP_0,
			LEVEL_UP_1,
			INTIMACY_UP_0,
			INTIMACY_UP_1,
			BTN_WAIT, // ボタン待ち.
			OUT_ANM   // 出ていくアニメーション.
		};
		/// <summary>
		/// Stage of the result sequence; NONE leaves Update idle until Open sets IN_ANM_0.
		/// </summary>
		private MODE m_Mode = MODE.NONE;

		/// <summary>
		/// Holds the OK and change buttons; its Update is called only in BTN_WAIT, so they respond
		/// only after every level-up and intimacy panel has closed.
		/// </summary>
		private CButtonCtr m_BtnCtr = new CButtonCtr();
		/// <summary>
		/// Holds one button per reward row icon, keyed by the item ID shown in that row, each
		/// routed to _PushDropItem.
		/// </summary>
		private CButtonCtr m_IconBtnCtr = new CButtonCtr();

		/// <summary>キャラクター枠.</summary>
		private System.Collections.Generic.List<CFrameCharaResultSearch> m_lstFrameCharaResultSearch = new System.Collections.Generic.List<CFrameCharaResultSearch>();

		/// <summary>アニメーション(上画面の)</summary>
		private SelbeDex.CAnimation m_Anm = null;

		/// <summary>ＵＩオブジェクトリスト(スキップ用)</summary>
		private System.Collections.Generic.List<GameObject> m_lstObjTotal = new System.Collections.Generic.List<GameObject>();
		/// <summary>ＵＩオブジェクトリスト(スキップ用)</summary>
		private System.Collections.Generic.List<GameObject> m_lstObjGet = new System.Collections.Generic.List<GameObject>();
		/// <summary>獲得数を表示中か.</summary>
		private bool	m_bGetOn = true;

		/// <summary>バトル前のキャラクターの情報.</summary>
		private System.Collections.Generic.List<CParameter>	m_lstBeforeParam = null;
		/// <summary>バトル後のキャラクターの情報.</summary>
		private System.Collections.Generic.List<CParameter>	m_lstAfterParam = null;

		private SelbeDex.CInput m_Input = null;

		/// <summary>
		/// Set once every character frame reports IsEnd, so STAY builds the level-up and intimacy
		/// lists only once per Open; Open clears it.
		/// </summary>
		private bool m_bAllEnd = false;
		/// <summary>レベルアップ枠の表示開始インデックス.</summary>
		private System.Collections.Generic.List<int> m_lstLevelUpIndex = new System.Collections.Generic.List<int>();
		/// <summary>レベルアップの表示数.</summary>
		private int m_LevelUpCount = 0;
		/// <summary>親愛度アップ一覧の表示開始インデックス.</summary>
		private System.Collections.Generic.List<int> m_lstIntimacyUpIndex = new System.Collections.Generic.List<int>();
		/// <summary>親愛度アップ一覧の表示数.</summary>
		private int m_IntimacyUpCount = 0;

		/// <summary>
		/// Added to the level-up object in Init and reused for each levelled character in turn.
		/// </summary>
		private CSearchResultLevelUp m_LevelUp = null;
		private CSearchResultIntimacyUp m_IntimacyUp = null;

		/// <summary>
		/// Stamp taken when STAY hands over to the level-up or intimacy stage; the 1000 ms waits in
		/// LEVEL_UP_0 and INTIMACY_UP_0 count from it.
		/// </summary>
		private uint m_Time = 0;

		private bool m_bEnd = false;
		/// <summary>終了したか.</summary>
		public bool IsEnd() { return m_bEnd; }

		/// <summary>
		/// Both button controllers take the canvas RectTransform, and the two panels are added as
		/// components so this class can open and close them; m_Anm is the animation object CSearch
		/// hands out.
		/// </summary>
		public void Init(Transform canvas, GameObject level_up_obj, GameObject intimacy_up_obj)
		{
			m_BtnCtr.Initialize(canvas.GetComponent<RectTransform>());
			m_IconBtnCtr.Initialize(canvas.GetComponent<RectTransform>());

			m_LevelUp = level_up_obj.AddComponent<CSearchResultLevelUp>();
			m_LevelUp.Init(this.transform);

			m_IntimacyUp = intimacy_up_obj.AddComponent<CSearchResultIntimacyUp>();
			m_IntimacyUp.Init(this.transform);

			m_Anm = CSearch.m_Instance.GetAnm();
		}

		/// <summary>
		/// lst_before and lst_after are indexed alike: entry i of each is the same character, and
		/// the frames and both panels read the two lists by that shared index. The UI is built
		/// before m_Mode is set, so Update starts on filled rows.
		/// </summary>
		public void Open(string str_search_id, System.Collections.Generic.List<CParameter> lst_before, System.Collections.Generic.List<CParameter> lst_after)
		{
			gameObject.SetActive(true);
			m_bGetOn = true;
			m_lstBeforeParam = lst_before;
			m_lstAfterParam = lst_after;
			SetResultUI(str_search_id);

			m_bAllEnd = false;
			m_bEnd = false;

			m_Mode = MODE.IN_ANM_0;
		}

		private void Start()
		{
			m_Input = new SelbeDex.CInput();
		}

		private void Update()
		{
			switch(m_Mode)
			{
				case MODE.IN_ANM_0:
					{
						m_Anm.PlayIndex(3, -1);
						// Each button is added only when the controller does not already hold it
						// from an earlier Open; both stay hidden until the panels finish.
						if(m_BtnCtr.GetButton(m_strOkBtn) == null)
							m_BtnCtr.AddButton(m_strOkBtn, transform.Find("Result_Object/Content_Right/Button_Ok").gameObject, _PushButton, null, null, null, null, null);
						if(m_BtnCtr.GetButton(m_strChangeBtn) == null)
							m_BtnCtr.AddButton(m_strChangeBtn, transform.Find("Result_Object/Content_Left/RewardConfirmation/Btn_Change_Anim/Btn_Change").gameObject, _PushButton, null, null, null, null, null);
						m_BtnCtr.GetButtonObj(m_strOkBtn).SetActive(false);
						m_BtnCtr.GetButtonObj(m_strChangeBtn).SetActive(false);
						m_Mode = MODE.IN_ANM_1;
					}
					break;
				case MODE.IN_ANM_1:
					{
						// Stays here until the entry animation stops; the Animator is then
						// switched off until OK plays the exit clip.
						if(m_Anm.IsPlaying())
							break;
						m_Anm.m_Animator.enabled = false;
						m_Mode = MODE.STAY;
					}
					break;

				case MODE.STAY:
					{
						if(!m_bAllEnd)
						{
							// Finished frames are recounted each frame; only when all have ended
							// are the indexes of levelled and intimacy-raised characters
							// collected. Example: frames 0 and 2 level up and frame 2 also gains
							// intimacy, giving level-up list [0, 2] and intimacy list [2], so two
							// level-up panels show, then one intimacy panel.
							int end_count = 0;
							foreach(var frame in m_lstFrameCharaResultSearch)
							{
								if(frame.IsEnd())
									end_count++;
							}
							if(end_count == m_lstFrameCharaResultSearch.Count)
							{
								m_bAllEnd = true;
								m_lstLevelUpIndex.Clear();
								m_lstIntimacyUpIndex.Clear();
								for (int i = 0; i < m_lstFrameCharaResultSearch.Count; i++)
								{
									if (m_lstFrameCharaResultSearch[i].IsLevelUp())
										m_lstLevelUpIndex.Add(i);
									if (m_lstFrameCharaResultSearch[i].IsIntimacyUp())
										m_lstIntimacyUpIndex.Add(i);
								}
								// Level-ups come first; if no character levelled or gained
								// intimacy, the buttons appear at once.
								if (0 < m_lstLevelUpIndex.Count)
								{
									m_Time = SelbeDex.CTime.GetTimeMillis();
									m_LevelUpCount = 0;
									m_Mode = MODE.LEVEL_UP_0;
								}
								else if(0 < m_lstIntimacyUpIndex.Count)
								{
									m_Time = SelbeDex.CTime.GetTimeMillis();
									m_IntimacyUpCount = 0;
									m_Mode = MODE.INTIMACY_UP_0;
								}
								else
								{
									m_BtnCtr.GetButtonObj(m_strOkBtn).SetActive(true);
									m_BtnCtr.GetButtonObj(m_strChangeBtn).SetActive(true);
									m_Mode = MODE.BTN_WAIT;
								}
							}
						}
						break;
					}

				case MODE.LEVEL_UP_0:
					{
						// m_Time is set only when leaving STAY, not on later returns here, so the
						// one-second pause comes before the first panel and later panels open on
						// the next frame.
						if (SelbeDex.CTime.GetTimeMillis() - m_Time < 1000)
							break;
						var index = m_lstLevelUpIndex[m_LevelUpCount];
						m_LevelUp.Open(m_lstBeforeParam[index], m_lstAfterParam[index]);
						m_Mode = MODE.LEVEL_UP_1;
						break;
					}
				case MODE.LEVEL_UP_1:
					{
						if (!m_LevelUp.IsEnd())
							break;
						// The current panel closes before moving on; the counter then picks the
						// next levelled character, else the intimacy list, else the buttons.
						m_LevelUp.Close();
						m_LevelUpCount++;
						if (m_LevelUpCount < m_lstLevelUpIndex.Count)
						{
							m_Mode = MODE.LEVEL_UP_0;
						}
						else if(0 < m_lstIntimacyUpIndex.Count)
						{
							m_IntimacyUpCount = 0;
							m_Mode = MODE.INTIMACY_UP_0;
						}
						else
						{
							m_BtnCtr.GetButtonObj(m_strOkBtn).SetActive(true);
							m_BtnCtr.GetButtonObj(m_strChangeBtn).SetActive(true);
							m_Mode = MODE.BTN_WAIT;
						}
						break;
					}

				case MODE.INTIMACY_UP_0:
					{
						// Same wait as LEVEL_UP_0; after level-up panels m_Time is not reset, so
						// the first intimacy panel opens without a further pause once a second has
						// passed since STAY ended.
						if (SelbeDex.CTime.GetTimeMillis() - m_Time < 1000)
							break;
						var index = m_lstIntimacyUpIndex[m_IntimacyUpCount];
						m_IntimacyUp.Open(m_lstBeforeParam[index], m_lstAfterParam[index]);
						m_Mode = MODE.INTIMACY_UP_1;
						break;
					}

				case MODE.INTIMACY_UP_1:
					{
						if (!m_IntimacyUp.IsEnd())
							break;
						// Closes this panel, then opens the next intimacy-raised character or,
						// after the last, shows the buttons.
						m_IntimacyUp.Close();
						m_IntimacyUpCount++;
						if (m_IntimacyUpCount < m_lstIntimacyUpIndex.Count)
						{
							m_Mode = MODE.INTIMACY_UP_0;
						}
						else
						{
							m_BtnCtr.GetButtonObj(m_strOkBtn).SetActive(true);
							m_BtnCtr.GetButtonObj(m_strChangeBtn).SetActive(true);
							m_Mode = MODE.BTN_WAIT;
						}
						break;
					}

				case MODE.BTN_WAIT:
					{
						// Only in this mode do the controllers process input, so the OK, change
						// and reward icon buttons do nothing while panels run.
						m_BtnCtr.Update();
						m_IconBtnCtr.Update();
						break;
					}

				case MODE.OUT_ANM:
					{
						// Waits for the exit clip that OK started, then hides the screen and
						// reports the end through IsEnd.
						if(!m_Anm.IsPlaying())
						{
							gameObject.SetActive(false);
							m_bEnd = true;
							m_Mode = MODE.NONE;
						}
						break;
					}
			}
		}

		/// <summary>
		/// OK destroys the CFrameCharaResultSearch components that SetResultUI added, so the next
		/// Open adds fresh ones to the same slots, and starts the exit clip. Change swaps every row
		/// between the gained count and the held count.
		/// </summary>
		private void _PushButton(CButton i_Btn)
		{
			switch(i_Btn.m_Key)
			{
				case m_strOkBtn:
					{
						for(int i = 0; i < m_lstFrameCharaResultSearch.Count; i++)
						{
							Destroy(m_lstFrameCharaResultSearch[i]);
						}
						m_lstFrameCharaResultSearch.Clear();
						m_Anm.m_Animator.enabled = false;
						m_Anm.PlayIndex(5, -1);
						m_Mode = MODE.OUT_ANM;
						CSound.PlaySE(CSnddef.SE_CLOSE);
					}
					break;
				case m_strChangeBtn:
					{
						// Open resets this to true before rows are built, so each result starts by
						// showing gained counts.
						m_bGetOn = !m_bGetOn;
						foreach(var obj in m_lstObjGet)
						{
							obj.SetActive(m_bGetOn);
						}
						foreach(var obj in m_lstObjTotal)
						{
							obj.SetActive (!m_bGetOn);
						}
						CSound.PlaySE(CSnddef.SE_OK);
					}
					break;
			}
		}

		/// <summary>
		/// アイテムボタンが押された時のコールバック.
		/// </summary>
		private void _PushDropItem(CButton i_Btn)
		{
			// The pressed button's m_Key holds the item ID of its row, set in SetResultUI.
			CSearch.m_Instance._PushDropItem(i_Btn);
		}

#region //! セットアップ

		/// <summary> リザルトを表示 </summary>
		private void SetResultUI(string str_search_id)
		{
			// 探索場所設定.
			DSearchSettingData search_setting = DSearchSetting.GetData(str_search_id);
			{
				GameObject obj = transform.Find("Result_Object/Content_Left/Search_Place/Image_Place").gameObject;
				
				// The banner shows only when a non-empty image name is set, and the sprite is
				// loaded only then.
				obj.SetActive(search_setting.m_sBannerImg != null && search_setting.m_sBannerImg != "");
				if(obj.activeSelf)
				{
					transform.Find("Result_Object/Content_Left/Search_Place/Image_Place").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("SearchImages/" + search_setting.m_sBannerImg + ".png", SelbeDex.UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1);
				}
				
				transform.Find("Result_Object/Content_Left/Search_Place/Text_Place").gameObject.GetComponent<TextMeshProUGUI>().text = search_setting.m_sName;

				var unvisible_mask = transform.Find("Result_Object/Content_Left/RewardConfirmation/Total/ItemList/Scroll View/Viewport/Mask").gameObject;
				// With raycastTarget off, the mask image does not block raycasts to the reward
				// rows beneath it.
				unvisible_mask.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
			}

			//-------------------------
			// 獲得アイテム一覧設定.
			//-------------------------
			int gain_op = 0;
			{
				// 報酬グループの設定.
				DItemRewardGroupData reward_group = DItemRewardGroup.GetData(search_setting.m_sRewardGroupID);
			
				var item_parent = transform.Find("Result_Object/Content_Left/RewardConfirmation/Total/ItemList/Scroll View/Viewport/Content");
				// The first row is the template cloned when there are more rewards than rows.
				var skeleton = item_parent.GetChild(0).gameObject;
				int itemCount = 0;
				m_lstObjGet.Clear();
				m_lstObjTotal.Clear();
				for(int i = 0; i < CSearch.m_lstReward.Count; ++i)
				{
					// Rows follow itemCount, which counts only rewards with data, so a skipped
					// reward's row is reused by the next one and hidden afterwards if unused.
					var item = (itemCount < item_parent.childCount ? item_parent.GetChild(itemCount) : Instantiate<GameObject>(skeleton, item_parent).transform);
					item.gameObject.SetActive(true);
					CSearch.CItem reward_item = CSearch.m_lstReward[i];
					
					// Rewards without reward data are skipped and do not advance itemCount.
					MD.DItemRewardData item_reward = MD.DItemReward.GetData(reward_item.m_strID);
					if(item_reward != null)
					{
						int reward_count = reward_item.m_Number;
						long possession_count = 0;
						if(item_reward.m_sItemID != "")
						{
							MD.DItemSettingData setting = DItemSetting.GetData(item_reward.m_sItemID);
							CIconUtility.ChangeRewardToItem160x160(item, setting, -1, -1);
							// OP rewards add to gain_op, so rewards of 100 and 50 OP show "+150"
							// below; categories starting with "fp" get no held count; others show
							// how many are held.
							if(setting.m_sCategorySelect.StartsWith("op"))
							{
								gain_op += reward_count;
							}
							else
							if(!setting.m_sCategorySelect.StartsWith("fp"))
							{
								// Find yields null when the item is not held; the count then stays 0.
								var held = CGameWork.m_PossessionItems.Find(a =>
								{
									return item_reward.m_sItemID == a.m_Data.m_sID;
								});
								possession_count = held != null ? held.m_Count : 0;
							}
						}
						item.Find("Possession_Count").gameObject.SetActive(true);
						var obj_total = item.Find("Possession_Count/Text_possession_total").gameObject;
						var obj_get = item.Find("Possession_Count/Text_possession_get").gameObject;
						obj_total.SetActive(!m_bGetOn);
						obj_get.SetActive(m_bGetOn);
						// The held text is blank when none are held; the gained text always shows.
						obj_total.GetComponent<TextMeshProUGUI>().text = possession_count != 0 ? "(+" + SelbeDex.CString.ChangeCommaNumberL(possession_count) + ")" : "";
						m_lstObjTotal.Add(obj_total);
						obj_get.GetComponent<TextMeshProUGUI>().text = "(+" + SelbeDex.CString.ChangeCommaNumberL(reward_count) + ")";
						m_lstObjGet.Add(obj_get);
						// Icon buttons are added once per row; a row reused for another item takes
						// that item's ID as its key.
						CButton icon_btn = m_IconBtnCtr.GetButton(item.Find("Image").gameObject);
						if(icon_btn == null)
							m_IconBtnCtr.AddButton(item_reward.m_sItemID, item.Find("Image").gameObject, _PushDropItem, null, null, null, null, null);
						else
							icon_btn.m_Key = item_reward.m_sItemID;
						++itemCount;
				 	}
				}

				// Rows left over from an earlier, longer result are hidden.
				for(int i = itemCount; i < item_parent.childCount; ++i)
				{
					item_parent.GetChild(i).gameObject.SetActive(false);
				}

			}

			transform.Find("Result_Object/Content_Left/Op/Op_Get/Num_Op").gameObject.GetComponent<TextMeshProUGUI>().text = "+" + SelbeDex.CString.ChangeCommaNumberL(gain_op);
			
			//OP所持量.
			long possession_op_max = DConstDef.GetData("player_op_possession_max").GetInteger(999999999999); // Opの所持可能量上限
			// The shown balance is the smaller of the cap and the coins: a cap of 1000 with 1500
			// coins shows 1000.
			long possession_op = possession_op_max < CGameWork.m_PlayerData.m_Coins ? possession_op_max : CGameWork.m_PlayerData.m_Coins; // 可能量以下であるか

			transform.Find("Result_Object/Content_Left/Op/Op_Possession/Num_Op").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(possession_op);

			//--------------------------
			// キャラユニット表示設定.
			//--------------------------
			Transform result_unit_transform = transform.Find("Result_Object/Content_Right/Chara_Result_Search"); // 結果キャラParent.

			m_lstFrameCharaResultSearch.Clear();

			// Each child slot gets a frame component; slots past the character count get null
			// parameters. lst_after needs an entry for each index in lst_before.
			for (int child_count = 0; child_count < result_unit_transform.childCount; child_count++)
			{
				var chara_frame_obj = result_unit_transform.GetChild(child_count);
				chara_frame_obj.gameObject.SetActive(true);
				m_lstFrameCharaResultSearch.Add(chara_frame_obj.gameObject.AddComponent<CFrameCharaResultSearch>());
				if(child_count < m_lstBeforeParam.Count)
				{
					// 枠にキャラ再設定.
					m_lstFrameCharaResultSearch[child_count].Init(m_lstBeforeParam[child_count], m_lstAfterParam[child_count]);
				}
				else
				{
					m_lstFrameCharaResultSearch[child_count].Init(null, null);
				}
			}
		}
		#endregion //! セットアップ
	}
}
