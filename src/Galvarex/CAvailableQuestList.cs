/*
 * Builds and runs a home-screen popup that lists repeatable quests whose final battle can drop a
 * given item. Open stores the item ID and hides every row and detail child. Update then waits
 * until no network request is connecting. It next runs SetList (filter and sort into
 * m_lstQuestInfo), SetListUI (fill the row objects) and SetButton, preselects the first row and
 * plays the in-animation. Rows are matched to list entries by index, and their buttons are keyed
 * by quest ID. _PushButton looks the pressed key back up to pick the quest shown in the detail
 * panel. Closing plays the out-animation, and Update deactivates the object once it ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;

using TMPro;

using Obdanor.Feature;

using Galvarex.Game;
using Galvarex.Network;

namespace Galvarex
{
	namespace Home
	{
		//	======================================================
		//		ホーム クエスト選択
		//	======================================================
		public class CAvailableQuestList : CAssetBundleCollectorMonoBehaviour
		{

			//	モード
			private enum MODE
			{
				NONE,
				OPEN,
				SELECT,
				OUT

			}
			/// <summary>
			/// State machine driven by Update: Open sets OPEN, the first Update after networking
			/// goes idle moves to SELECT, and closing moves to OUT and then back to NONE.
			/// </summary>
			private MODE m_Mode = MODE.NONE;


			//
			private CButtonCtr m_BtnCtr = new CButtonCtr();
			/// <summary>
			/// Holds one button per selectable row, keyed by quest ID; it is emptied on close so
			/// the next Open registers rows afresh, while m_BtnCtr keeps the close button across
			/// opens.
			/// </summary>
			private CButtonCtr m_ListBtnCtr = new CButtonCtr();

			/// <summary>
			/// Compared against button keys in _PushButton; it matches because SetButton registers
			/// the close button under its object name.
			/// </summary>
			const string m_strCloseBtn = "Btn_Close";

			Transform m_Canvas;
			Transform m_Content;
			/// <summary>
			/// Template row: child 0 of the list content, cloned by CreateListObject when there are
			/// more quests than existing rows.
			/// </summary>
			GameObject m_ObjOrg;


			SelbeDex.CAnimation m_WinAnm;

			/// <summary>
			/// Maps a weekly key to two day labels; CreatePeriodString uses entry 0 as the
			/// preparation day and entry 1 as the open day, each ending at 4 AM.
			/// </summary>
			static Dictionary<string, string[]> m_dicDay = new Dictionary<string, string[]>()
			{
				{"mon", new string[]{"月","火"}},
				{"tue", new string[]{"火","水"}},
				{"wed", new string[]{"水","木"}},
				{"thu", new string[]{"木","金"}},
				{"fri", new string[]{"金","土"}},
				{"sat", new string[]{"土","日"}},
				{"sun", new string[]{"日","月"}},


			};
			/// <summary>
			/// One candidate row built from master data, plus progress, AP cost and clear state;
			/// SetList creates these and keeps only the ones whose m_bAvailable is true.
			/// </summary>
			public class CQuestInfo
			{
				public MD.DQuestGroupData	m_GroupData;
				public MD.DQuestWorldData	m_WorldData;
				public MD.DQuestStageData	m_StageData;
				public MD.DQuestData		m_QuestData;
				public MD.DQuestBattleData	m_BattleData;
				/// <summary>
				/// m_bOpen, m_bClear and m_bOutDate stay false from the constructor and are set
				/// later by SetList from the player's quest ID lists.
				/// </summary>
				public bool					m_bOpen;
				public bool					m_bDisp;
				public bool					m_bAvailable;
				public int					m_BattleCount;
				public int					m_Progress;
				public bool					m_bClear;
				public int					m_ApCost;
				public string				m_strRecdLv;
				public bool					m_bOutDate;
				/// <summary>
				/// Sort key set by SetList: 0 for today's weekly quest, 1 for quests with no
				/// weekday, and 2 plus the weekday index otherwise.
				/// </summary>
				public int					m_WeekPriority;


				/// <summary>
				/// The checks below run in order, and any failure returns early with m_bAvailable
				/// false. Main quests, quests whose after-clear condition is not "remain", and
				/// types other than free or weekly are rejected. Quests with no battle IDs, or
				/// whose last battle has no data, are rejected too. The last check asks that the
				/// last battle's drop rewards contain str_item_id. Progress, AP cost and
				/// recommended level are filled only after every check passes.
				/// </summary>
				public CQuestInfo(MD.DQuestGroupData group_data, MD.DQuestWorldData world_data, MD.DQuestStageData stage_data, MD.DQuestData quest_data, string str_item_id)
				{
					this.m_GroupData = group_data;
					this.m_WorldData = world_data;
					this.m_StageData = stage_data;
					this.m_QuestData = quest_data;
					this.m_bOpen = false;
					this.m_bAvailable = false;
					this.m_ApCost = 0;
					this.m_BattleCount = 0;
					this.m_strRecdLv = "";

					if (this.m_QuestData.m_sQuestType == "main")
					{
						//	メインストーリーはNG
						return;
					}

					//	選択可能
					if (this.m_QuestData.m_sAfterClearCondition != "remain")
					{
						return;
					}

					if (this.m_QuestData.m_sQuestType != "free" && this.m_QuestData.m_sQuestType != "weekly")
					{
						//	常設？やデイリーはNG／ウィークリーはOK
						return;
					}

					// Copies the battle ID array and drops empty slots, so m_BattleCount counts
					// real battles; for example {"b1","b2","",""} gives a count of 2.
					List<string> btl_list = new List<string>(this.m_QuestData.m_sBtlID);
					btl_list.RemoveAll(s => string.IsNullOrEmpty(s)); //空文字を削除

					this.m_BattleCount = btl_list.Count;
					if (this.m_BattleCount == 0)
					{
						//	なぜかバトルがない
						return;
					}

					// Only the final battle's drops decide availability, and its data also feeds
					// the AP cost and the recommended level.
					this.m_BattleData = MD.DQuestBattle.GetData(btl_list[btl_list.Count - 1]);
					if(this.m_BattleData == null)
                    {
						//	なぜか終了バトルがない
						return;
                    }

					//	報酬チェック
					List<MD.DItemRewardGroupData> reward_group_list = this.m_BattleData.GetDropRewardGroupList();
					// Scans every reward in every drop group; the inner break leaves the item loop
					// and the outer check leaves the group loop as soon as one reward ID matches.
					bool avalable = false;
					foreach (MD.DItemRewardGroupData reward_group_data in reward_group_list)
					{
						foreach (MD.DItemRewardGroupData.CReward reward in reward_group_data.m_Reward)
						{
							if (reward.m_sID == str_item_id)
							{
								avalable = true;
								break;
							}
						}
						if (avalable)
						{
							break;
						}
					}

					if (!avalable)
					{
						//	チェック指定あり／アイテムがない
						return;
					}

					// Set before the progress lookups, so a row counts as available even though
					// its progress data is read afterwards.
					this.m_bAvailable = true;

					//--------------
					//	進行状況
					this.m_Progress = CQuestList.GetProgress(this.m_QuestData.m_sID);

					//--------------
					//	ＡＰ消費量
					this.m_ApCost = CGameWork.GetBattleUseAp(this.m_QuestData, this.m_BattleData);

					//--------------
					//	推奨レベル
					if(this.m_BattleData.m_sRecdLv != "")
                    {
						// Left as "" when the battle has no recommended level; SetListUI hides the
						// level text in that case.
						this.m_strRecdLv = this.m_BattleData.m_sRecdLv;
                    }
				}

				/// <summary>
				/// These ID getters return "" for a missing part; weekly sub-quests are built with
				/// null world and stage data, so GetWorldID and GetStageID give "" for them.
				/// </summary>
				public string GetGroupID()
				{
					if (this.m_GroupData != null)
					{
						return this.m_GroupData.m_sID;
					}
					return "";
				}

				public string GetWorldID()
				{
					if (this.m_WorldData != null)
					{
						return this.m_WorldData.m_sID;
					}
					return "";
				}

				public string GetStageID()
				{
					if (this.m_StageData != null)
					{
						return this.m_StageData.m_sID;
					}
					return "";
				}

				public string GetQuestID()
				{
					if (this.m_QuestData != null)
					{
						return this.m_QuestData.m_sID;
					}
					return "";
				}
				public string GetBattleID()
				{
					if (this.m_BattleData != null)
					{
						return this.m_BattleData.m_sID;
					}
					return "";
				}

				public string CreatePeriodString()
                {
					string str = "";
					// Returns "" for a weekly key missing from m_dicDay, for example a quest with
					// no weekday; otherwise it joins the two day labels into one opening-period
					// sentence.
					if (m_dicDay.ContainsKey(m_QuestData.m_sWeekly))
                    {
						string junbi_day = m_dicDay[m_QuestData.m_sWeekly][0];
						string open_day = m_dicDay[m_QuestData.m_sWeekly][1];
						str = junbi_day + "曜日AM4時 ～ " + open_day + "曜日AM4時まで開放";
					}
					return str;
				}
			}
			/// <summary>
			/// Filled by SetList in display order; row i of m_Content shows entry i.
			/// </summary>
			private List<CQuestInfo> m_lstQuestInfo = new List<CQuestInfo>();


			/// <summary>
			/// Item to search for, set by Open and passed to each CQuestInfo as the reward ID to
			/// match.
			/// </summary>
			private string m_strItemID;

			/// <summary>
			/// Currently highlighted quest; SetList resets it to the first sorted entry, or to null
			/// when no quest qualifies.
			/// </summary>
			private CQuestInfo m_QuestInfo = null;
			private CHomeQuestDetail m_QuestDetail = null;

			/// <summary>
			/// Must run before Open, because Open and SetList use m_Content and the detail panel
			/// that are found or created here.
			/// </summary>
			new public void Init(Transform canvas)
			{
				m_Canvas = canvas;

				//--------------------------------------------
				//	リストの作成
				//--------------------------------------------

				m_Content = transform.Find("window/Base_list/Scroll View/Viewport/Content");
				// Keeps one row named "List_Quest_Sub_Var_Search (1)" hidden and destroys the
				// other rows with that prefix, which leaves the kept row as child 0 for
				// CreateListObject to clone.
				foreach (Transform child in m_Content)
				{
					if (child.name == "List_Quest_Sub_Var_Search (1)")
                    {
						child.gameObject.SetActive(false);
                    }
					else if (child.name.StartsWith("List_Quest_Sub_Var_Search"))
					{
						GameObject.Destroy(child.gameObject);
                    }
				}
				// Moves the empty-list message out of the scroll content and centers it in
				// Base_list; SetList later finds it at "window/Base_list/Not_Exist_Quest", so this
				// reparenting is needed for that lookup.
				Transform obj = m_Content.Find("Not_Exist_Quest");
				if (obj != null)
                {
					obj.SetParent(transform.Find("window/Base_list"));
					obj.gameObject.SetActive(false);
					RectTransform rect_trans = obj.gameObject.GetComponent<RectTransform>();
					rect_trans.anchorMax = new Vector2(0.5f, 0.5f);
					rect_trans.anchorMin = new Vector2(0.5f, 0.5f);
					rect_trans.pivot = new Vector2(0.5f, 0.5f);
					rect_trans.anchoredPosition3D = Vector3.zero;
					rect_trans.localScale = Vector3.one;
				}

				Transform quest_info_panel = transform.Find("window/Window_Quest_Info");
				// The detail panel is added as a component at runtime, and Update forwards its
				// per-frame update while in SELECT.
				m_QuestDetail = quest_info_panel.gameObject.AddComponent<CHomeQuestDetail>();
				m_QuestDetail.Initialize(m_Canvas, quest_info_panel);

				Transform quest_info_base = transform.Find("window/Window_Quest_Info/Base");

				//--------------------------------------------
				//	ボタン機能の初期化
				//--------------------------------------------
				m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());
				// Both button controllers are initialized on the canvas rect; only m_ListBtnCtr is
				// cleared on close.
				m_ListBtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

				//	演出初期化
				m_WinAnm = new SelbeDex.CAnimation(GetComponent<Animator>());
				// Names of the in and out animation states that PlayIn and PlayOut use.
				m_WinAnm.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");

				m_Mode = MODE.NONE;
			}

			/// <summary>
			/// Only resets the view and arms MODE.OPEN; the list itself is built later in Update,
			/// once no network request is connecting.
			/// </summary>
			public void Open(string str_item_id = "")
			{
				// The detail panel starts hidden and is shown again in Update only if the
				// preselected row has a button.
				transform.Find("window/Window_Quest_Info").gameObject.SetActive(false);

				//全クエストの敵リスト非表示
				foreach (Transform child in transform.Find("window/Window_Quest_Info/Base/Content_Tab_R/Enemy_Type/Scroll View/Viewport/Content"))
				{
					child.gameObject.SetActive(false);
				}

				//全クエストの報酬リスト非表示
				foreach (Transform child in transform.Find("window/Window_Quest_Info/Base/Content_Tab_R/Drop_Reward/Scroll View/Viewport/Content"))
				{
					child.gameObject.SetActive(false);
				}

				//全クエストの制限リスト非表示
				foreach (Transform child in transform.Find("window/Window_Quest_Info/Base/Content_Tab_L/Quest_Limit/Content_Limit"))
				{
					child.gameObject.SetActive(false);
				}

				//全クエストの初回リスト非表示
				foreach (Transform child in transform.Find("window/Window_Quest_Info/Base/Content_Tab_L/Firsttime_Reward/Content_Reward"))
				{
					child.gameObject.SetActive(false);
				}

				//全クエストの敵情報非表示
				foreach (Transform child in transform.Find("window/Window_Quest_Info/Base/Content_Tab_L/Enemy_Type/Content_Type"))
				{
					child.gameObject.SetActive(false);
				}

				//全クエストのリスト非表示
				foreach (Transform child in m_Content)
				{
					child.gameObject.SetActive(false);
				}

				gameObject.SetActive(true);
				m_strItemID = str_item_id;
				m_Mode = MODE.OPEN;
			}

			void Start()
			{
			}

			/// <summary>
			/// Drives the popup each frame according to m_Mode.
			/// </summary>
			void Update()
			{
				switch (m_Mode)
				{
					case MODE.OPEN:
						// Building is delayed while a request is connecting, presumably so the
						// quest lists read by SetList are current; the mode stays OPEN and is
						// checked again next frame.
						if (CNetworkRequest.isStatusConnecting == false)
						{
							SetList();

							SetListUI();
							SetButton();

							// m_QuestInfo is the first sorted quest after SetList. Its row button
							// exists only if SetListUI registered it; out-dated cleared rows are
							// not registered, so in that case the detail panel is hidden.
							if (m_QuestInfo != null)
							{
								// The lookup works because list buttons are keyed by the row
								// object name, which CreateListObject sets to the quest ID.
								CButton btn = m_ListBtnCtr.GetButton(m_QuestInfo.m_QuestData.m_sID);
								if (btn != null)
								{
									btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
									btn.SetSwitch(true);


									m_QuestDetail.SetActive(true);
									m_QuestDetail.Setting(m_QuestInfo.GetGroupID(),
										m_QuestInfo.GetWorldID(),
										m_QuestInfo.GetStageID(),
										m_QuestInfo.GetQuestID(),
										m_QuestInfo.GetBattleID()
										);
								}
								else
								{
									m_QuestDetail.SetActive(false);
								}
							}

							m_WinAnm.PlayIn();
							m_Mode = MODE.SELECT;
						}
						break;

					case MODE.SELECT:
						// Only in SELECT are list buttons and the detail panel updated, so row
						// presses are ignored during OPEN and OUT.
						m_BtnCtr.Update();
						m_ListBtnCtr.Update();

						m_QuestDetail.Update();
						break;
					case MODE.OUT:
						m_BtnCtr.Update();
						// Stays in OUT until the out-animation finishes, then hides the object; a
						// later Open restarts the cycle.
						if (m_WinAnm.IsPlaying() == false)
						{
							gameObject.SetActive(false);
							m_Mode = MODE.NONE;
						}
						break;
					default:
						break;
				}
			}

			/// <summary>
			/// Shared by the close button and the Android back key.
			/// </summary>
			private void _BackKey()
			{
				// Removing all list buttons here lets SetListUI add them again on the next Open
				// without a key already being present.
				m_ListBtnCtr.DelButtonAll();
				m_WinAnm.PlayOut();
				m_Mode = MODE.OUT;
			}

			//	ボタンを押したときのコールバック
			private void _PushButton(CButton i_Btn)
			{
				// Ignores presses outside SELECT, for example a second press during the
				// out-animation.
				if (m_Mode != MODE.SELECT)
				{
					return;
				}

				string key = i_Btn.m_Key;

				if (key == m_strCloseBtn)
				{
					_BackKey();
				}
				else
				{
					// Switches off the previously selected row before the new one is switched on,
					// so only one row shows as selected.
					if (m_QuestInfo != null)
                    {
						CButton prev_btn = m_ListBtnCtr.GetButton(m_QuestInfo.m_QuestData.m_sID);
						if (prev_btn != null)
						{
							prev_btn.SetSwitch(false);
						}
					}

					// Maps the pressed row back to its quest by ID; it returns the first matching
					// entry in sorted order.
					m_QuestInfo = m_lstQuestInfo.Find(a => a.m_QuestData.m_sID == i_Btn.m_Key);

					i_Btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
					i_Btn.SetSwitch(true);

					m_QuestDetail.Setting(m_QuestInfo.GetGroupID(),
										  m_QuestInfo.GetWorldID(),
										  m_QuestInfo.GetStageID(),
										  m_QuestInfo.GetQuestID(),
										  m_QuestInfo.GetBattleID()
										  );
				}

				// Close plays one sound-effect ID and every other button plays another.
				if (i_Btn.m_Key == m_strCloseBtn)
				{
					CSound.PlaySE(10001, false);
				}
				else
				{
					CSound.PlaySE(10000, false);
				}
			}

			/// <summary>
			/// Registers the close button only once, since m_BtnCtr is never cleared and SetButton
			/// runs on every Open.
			/// </summary>
			private void SetButton()
			{
				Transform btn_close = transform.Find("window/Btn_Decide/Btn_Close");
				if (m_BtnCtr.GetButton(btn_close.name) == null)
				{
					CButton btn = m_BtnCtr.AddButton(btn_close.name, btn_close.gameObject, new CButton.OnClickCallBack(this._PushButton), null, null, null, null, null);

					// The Android back key closes the popup through the same path as the close
					// button.
					btn.SetAndroidBackKey(() => _BackKey());
				}
			}

			//	オブジェクトの生成
			private void CreateListObject()
			{
				//	最初の子供をオリジナルにする
				m_ObjOrg = m_Content.GetChild(0).gameObject;

				// Rows are reused up to the existing child count and cloned beyond it. For
				// example, 3 children and 5 quests give 2 clones; 6 children and 2 quests give 4
				// hidden rows.
				int org_childcountCount = m_Content.childCount;
				int count = m_lstQuestInfo.Count < org_childcountCount ? org_childcountCount : m_lstQuestInfo.Count;

				for (int i = 0; i < count; i++)
				{
					Transform ts;
					if (i < org_childcountCount)
					{
						ts = m_Content.GetChild(i);
					}
					else
					{
						// New clones are parented under m_Content, so GetChild(i) in SetListUI
						// finds them in list order.
						ts = GameObject.Instantiate(m_ObjOrg, m_Content).transform;
					}

					//	アイテム数以降は非アクティブ
					ts.gameObject.SetActive(i < m_lstQuestInfo.Count);

					//クエストIDに設定
					if (ts.gameObject.activeSelf)
					{
						// Naming active rows by quest ID is what lets SetListUI register buttons
						// and Update and _PushButton look them up by that ID.
						ts.name = m_lstQuestInfo[i].m_QuestData.m_sID;
                    }
				}

				//	余分なリストは非表示
				for (int i = m_lstQuestInfo.Count; i < m_Content.childCount; i++)
				{
					m_Content.GetChild(i).gameObject.SetActive(false);
				}
			}

			//	リストの作成
			private void SetList()
			{
				// Collects group IDs across each state list for main and sub groups, out-dated
				// ones included. A group ID found in several lists is added once per list, so its
				// quests are built once per occurrence.
				List<string> group_list = new List<string>();

				//--------------------------------------------
				//	メインストーリー系
				//--------------------------------------------
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Disp, CQuestList.GroupType.Main))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Open, CQuestList.GroupType.Main))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Play, CQuestList.GroupType.Main))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Clear, CQuestList.GroupType.Main))
				{
					group_list.Add(id);
				}

				//	期限切れを含む
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.OutDate, CQuestList.GroupType.Main))
				{
					group_list.Add(id);
				}

				//--------------------------------------------
				//	サブクエスト系
				//--------------------------------------------
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Disp, CQuestList.GroupType.Sub))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Open, CQuestList.GroupType.Sub))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Play, CQuestList.GroupType.Sub))
				{
					group_list.Add(id);
				}
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.Clear, CQuestList.GroupType.Sub))
				{
					group_list.Add(id);
				}
				//	期限切れを含む
				foreach (string id in CQuestList.GetGroupList(CQuestList.Type.OutDate, CQuestList.GroupType.Sub))
				{
					group_list.Add(id);
				}

				// Walks group, world, stage and quest data. Any missing master entry is skipped,
				// and only quests whose CQuestInfo reports m_bAvailable are kept.
				m_lstQuestInfo.Clear();
				foreach (string group_id in group_list)
				{
					MD.DQuestGroupData group_data = MD.DQuestGroup.GetData(group_id);
					if (group_data != null)
					{
						foreach (string world_id in group_data.m_sWorldID)
						{
							MD.DQuestWorldData world_data = MD.DQuestWorld.GetData(world_id);
							if (world_data != null)
							{
								foreach (string stage_id in world_data.m_sStageID)
								{
									MD.DQuestStageData stage_data = MD.DQuestStage.GetData(stage_id);
									if (stage_data != null)
									{
										foreach (string quest_id in stage_data.m_sQuestID)
										{
											MD.DQuestData quest_data = MD.DQuest.GetData(quest_id);
											if (quest_data != null)
											{
												CQuestInfo quest = new CQuestInfo(group_data, world_data, stage_data, quest_data, m_strItemID);

												if (quest.m_bAvailable == true)
												{
													m_lstQuestInfo.Add(quest);
												}
											}
										}
									}
								}
							}
						}

						//	ウィークリーサブはsplitチャプターがない
						if (group_data.m_sWorldID.Length == 0)
						{
							// Groups with no worlds list their quests directly, so these quests
							// get null world and stage data.
							foreach (string quest_id in group_data.m_sQuestID)
							{
								MD.DQuestData quest_data = MD.DQuest.GetData(quest_id);
								if (quest_data != null)
								{
									CQuestInfo quest = new CQuestInfo(group_data, null, null, quest_data, m_strItemID);

									if (quest.m_bAvailable == true)
									{
										m_lstQuestInfo.Add(quest);
									}
								}
							}
						}
					}
				}

				//--------------------------------------------
				//	クリア済み？を拾う
				//--------------------------------------------
				string[] open_list = CQuestList.GetIdList(CQuestList.Category.Quest, CQuestList.Type.Open);
				// The player's quest ID lists by state, used to mark each kept quest as open,
				// cleared or out-dated.
				string[] play_list = CQuestList.GetIdList(CQuestList.Category.Quest, CQuestList.Type.Play);
				string[] clear_list = CQuestList.GetIdList(CQuestList.Category.Quest, CQuestList.Type.Clear);
				string[] outdate_list = CQuestList.GetIdList(CQuestList.Category.Quest, CQuestList.Type.OutDate);

				// A quest in the clear list or the out-dated list counts as both open and cleared;
				// an out-dated one is also flagged m_bOutDate.
				foreach (CQuestInfo quest_info in m_lstQuestInfo)
				{
					//	登録しているクエストがクリア済み？リストとすり合わせる
					if (Array.IndexOf(open_list, quest_info.m_QuestData.m_sID) != -1)
					{
						quest_info.m_bOpen = true;
					}
					if (Array.IndexOf(play_list, quest_info.m_QuestData.m_sID) != -1)
					{
						quest_info.m_bOpen = true;
					}
					if (Array.IndexOf(clear_list, quest_info.m_QuestData.m_sID) != -1)
					{
						quest_info.m_bClear = true;
						quest_info.m_bOpen = true;
                    }
					if (Array.IndexOf(outdate_list, quest_info.m_QuestData.m_sID) != -1)
					{
						quest_info.m_bClear = true;
						quest_info.m_bOpen = true;
						quest_info.m_bOutDate = true;
					}
				}

				//--------------------------------------------
				//	オープン出来るクエストではないものを除外する
				//--------------------------------------------

				for (int ii = m_lstQuestInfo.Count - 1; 0 <= ii; ii--)
				{
					// Runs backwards so RemoveAt does not shift entries that are still unvisited.
					CQuestInfo quest_info = m_lstQuestInfo[ii];
					// Keeps only quests that are both open and cleared. Because clearing also sets
					// open, only quests in the clear or out-dated lists survive.
					if (quest_info.m_bOpen == false)
					{
						m_lstQuestInfo.RemoveAt(ii);
					}
					else if (quest_info.m_bClear == false)
					{
						m_lstQuestInfo.RemoveAt(ii);
					}
				}

				//--------------------------------------------
				//	オープン済みのクエストが一つもない
				//--------------------------------------------
				if (m_lstQuestInfo.Count == 0)
				{
					// With no quests left, the empty message replaces the scroll view and no row
					// is preselected; SetListUI then does nothing, because the list is empty.
					transform.Find("window/Base_list/Not_Exist_Quest").gameObject.SetActive(true);
					transform.Find("window/Base_list/Scroll View").gameObject.SetActive(false);
					m_QuestInfo = null;
					return;
				}

				//--------------------------------------------
				//	ソート
				//--------------------------------------------

				List<string> day_of_list = new List<string>()
				{
					"sun",
					"mon",
					"tue",
					"wed",
					"thu",
					"fri",
					"sat",
				};
				// System.DayOfWeek numbers Sunday as 0 through Saturday as 6, which matches
				// day_of_list.
				int today = (int)CNetworkRequest.serverTime.DayOfWeek;
                // Before 4 AM the previous day still counts as today. For example, Sunday at 03:00
                // gives 0 - 1 = -1, which wraps to 6 (Saturday).
                if (CNetworkRequest.serverTime.Hour < 4)
                {
					--today;
					if (today < 0)
					{
						today = day_of_list.Count -1;
					}
				}
				// Example with today being Monday (1): a "mon" quest gets 0, a quest with no
				// weekday gets 1, and a "sat" quest gets 2 + 6 = 8.
				foreach (CQuestInfo quest_info in m_lstQuestInfo)
				{
					int day = day_of_list.IndexOf(quest_info.m_QuestData.m_sWeekly);
					if (today == day)
					{
						//	今日からスタート
						quest_info.m_WeekPriority = 0;
					}
					else if (day == -1)
					{
						//	日指定なし
						quest_info.m_WeekPriority = 1;
					}
					else
					{
						//	順番に配置
						quest_info.m_WeekPriority = 2 + day;
					}

				}

				// Compare sorts ascending by week priority, then by m_iDispWt, then by quest ID
				// string.
				m_lstQuestInfo.Sort(Compare);

				//--------------------------------------------
				//	クエストを表示
				//--------------------------------------------
				transform.Find("window/Base_list/Not_Exist_Quest").gameObject.SetActive(false);
				transform.Find("window/Base_list/Scroll View").gameObject.SetActive(true);
				//--------------------------------------------
				//	オブジェクトの生成
				//--------------------------------------------
				CreateListObject();

				//--------------------------------------------
				//	位置調整
				//--------------------------------------------
				Vector3 vec = m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
				// Resets the content's vertical offset so the list opens scrolled to the top.
				m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(vec.x, 0f, vec.z);
				// Preselects the first sorted quest; Update highlights it and fills the detail
				// panel.
				m_QuestInfo = m_lstQuestInfo[0];
			}

			/// <summary>
			/// Ordering by priority and display weight uses int subtraction, and equal values fall
			/// through to an ordinal-style string comparison of the IDs.
			/// </summary>
			private static int Compare(CQuestInfo a, CQuestInfo b)
			{
				int ret = a.m_WeekPriority - b.m_WeekPriority;
				if (ret != 0)
				{
					return ret;
				}
				ret = a.m_QuestData.m_iDispWt - b.m_QuestData.m_iDispWt;
				if (ret != 0)
				{
					return ret;
				}

				return a.m_QuestData.m_sID.CompareTo(b.m_QuestData.m_sID);

			}

			/// <summary>
			/// Fills row i from m_lstQuestInfo[i]; this relies on CreateListObject having already
			/// arranged and activated children in the same order.
			/// </summary>
			private void SetListUI()
			{
				for (int scroll_content_index = 0; scroll_content_index < m_lstQuestInfo.Count; scroll_content_index++)
				{
					CQuestInfo quest_info = m_lstQuestInfo[scroll_content_index];
					// Each row's visible parts are under Release/Base, which the lookups below
					// start from.
					Transform data_obj = m_Content.GetChild(scroll_content_index);

					Transform Release = data_obj.Find("Release/Base");
                    if (quest_info.m_QuestData.m_sBannerBase != "")
					{
						// The asset bundle is checked or opened before the sprite is loaded from
						// it; if loading returns null, the row keeps its previous sprite.
						CheckOpenAssetBundle(quest_info.m_QuestData.m_sBannerBase + ".arc");
						Sprite bg_spr = CResource.LoadSpriteCreate("QuestImages/" + quest_info.m_QuestData.m_sBannerBase + ".png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1.0f);
						if (bg_spr != null)
						{
							Release.gameObject.GetComponent<Image>().sprite = bg_spr;
						}
					}

					Release.Find("ClearStamp").gameObject.SetActive(quest_info.m_bClear);

					Sprite header_spr;
					GameObject header_obj;
					if (quest_info.m_QuestData.m_sBannerImg1 != "")
					{
						CheckOpenAssetBundle(quest_info.m_QuestData.m_sBannerImg1 + ".arc");
						header_spr = CResource.LoadSpriteCreate("QuestImages/" + quest_info.m_QuestData.m_sBannerImg1 + ".png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1.0f);
						header_obj = Release.Find("Icon_QuestType/Image_Section").gameObject;
						// The section icon is shown only when its sprite loaded.
						header_obj.gameObject.SetActive(header_spr != null);
						if (header_obj.gameObject.activeSelf)
						{
							header_obj.gameObject.GetComponent<Image>().sprite = header_spr;
						}
					}
					else
					{
						Release.Find("Icon_QuestType/Image_Section").gameObject.SetActive(false);
					}

					if (quest_info.m_QuestData.m_sBannerImg2 != "")
					{
						CheckOpenAssetBundle(quest_info.m_QuestData.m_sBannerImg2 + ".arc");
						header_spr = CResource.LoadSpriteCreate("QuestImages/" + quest_info.m_QuestData.m_sBannerImg2 + ".png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1.0f);
						header_obj = Release.Find("Icon_QuestType/").gameObject;
						header_obj.gameObject.SetActive(header_spr != null);
						if (header_obj.gameObject.activeSelf)
						{
							header_obj.gameObject.GetComponent<Image>().sprite = header_spr;
						}
					}
					else
					{
						Release.Find("Icon_QuestType").gameObject.SetActive(false);
					}

					Transform progress = Release.Find("QuestProgress/Progress");
					int progress_index;
					for (progress_index = 0; progress_index < 5; progress_index++)
					{
						Transform num = progress.GetChild(progress_index);
                        // Uses up to five progress pips and shows BattleCount - 1 of them, since
                        // the final battle has its own end marker. For example, 4 battles with
                        // progress 2 show pips 0 to 2 and light pips 0 and 1.
                        if (progress_index < (quest_info.m_BattleCount - 1))
                        {
							num.gameObject.SetActive(true);
							num.GetChild(0).gameObject.SetActive(progress_index < quest_info.m_Progress); //点灯
						}
						else
                        {
							num.gameObject.SetActive(false);
						}
					}

					// The end marker is always shown and lit only when the quest is cleared.
					Transform end_num = progress.Find("Progress_End");
					end_num.gameObject.SetActive(true);
                    end_num.Find("Active_End").gameObject.SetActive(quest_info.m_bClear);

                    TextMeshProUGUI ap_num_textcomp = Release.Find("QuestProgress/Ap_Cost/Ap_Num").gameObject.GetComponent<TextMeshProUGUI>();
					ap_num_textcomp.text = quest_info.m_ApCost.ToString();

					// An empty recommended level hides both the label and the number.
					if (quest_info.m_strRecdLv == "")
                    {
						Release.Find("Text_Recommend").gameObject.SetActive(false);
						Release.Find("Lv_Num").gameObject.SetActive(false);
					}
					else
                    {
						Release.Find("Text_Recommend").gameObject.SetActive(true);
						Transform lv_num = Release.Find("Lv_Num");
						lv_num.gameObject.SetActive(true);
						TextMeshProUGUI lv_num_textcomp = lv_num.gameObject.GetComponent<TextMeshProUGUI>();
						lv_num_textcomp.text = quest_info.m_strRecdLv;
					}

					TextMeshProUGUI quest_name_textcomp = Release.Find("Text_QuestName").gameObject.GetComponent<TextMeshProUGUI>();
					quest_name_textcomp.text = quest_info.m_QuestData.m_sQuestTitle;

					TextMeshProUGUI world_name_textcomp = Release.Find("Text_WorldName").gameObject.GetComponent<TextMeshProUGUI>();
					world_name_textcomp.text = quest_info.m_GroupData.m_sName;

					// The limited badge and the event-date text are always hidden for these rows.
					Release.Find("Limited").gameObject.SetActive(false);

					GameObject go = Release.Find("Text_EventDates").gameObject;
					go.SetActive(false);
					if (go.activeSelf)
					{
						TextMeshProUGUI text_commp = go.GetComponent<TextMeshProUGUI>();
						text_commp.text = "開催期間 残り30日以上";
					}

					if (quest_info.m_bClear && quest_info.m_bOutDate)
                    {
						//	終了
						data_obj.GetComponent<Animator>().enabled = false;
						// Out-dated cleared rows get the closed overlay with their weekly period
						// text, a disabled animator and no registered button, so they cannot be
						// selected.
						Release.Find("Close").gameObject.SetActive(true);
						Release.Find("Close/Icon_NextQuest").gameObject.SetActive(false);
						TextMeshProUGUI period = Release.Find("Close/Text_Release_Conditions").gameObject.GetComponent<TextMeshProUGUI>();
						period.text = quest_info.CreatePeriodString();
						continue;
                    }
					else
                    {
						Release.Find("Close").gameObject.SetActive(false);
						data_obj.GetComponent<Animator>().enabled = true;
						data_obj.gameObject.GetComponent<Button>().transition = Selectable.Transition.SpriteSwap;
						// Selectable rows are registered under their object name, which is the
						// quest ID, and share the _PushButton callback.
						m_ListBtnCtr.AddButton(data_obj.name, data_obj.gameObject, new CButton.OnClickCallBack(this._PushButton), null, null, null, null, null);
                    }
				}
			}
		};
	}
}
