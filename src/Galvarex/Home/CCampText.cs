/*
 * Cycles a quest's or group's campaign texts through one text label: it fades each text in, holds
 * it, fades it out and moves to the next, while an optional second label shows the time left for
 * the entry on screen. The constructor fetches the campaign list for the given ID, merges entries
 * that share a text through SetDrawList, and drops expired ones through CheckDate. Update must be
 * called every frame. It drives the fade phases through m_AlphaSeq and m_AlphaWait, shows or hides
 * both objects depending on whether any entries remain, and rewrites both labels. DrawReset
 * restarts the cycle from the first entry with the text hidden.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	/// <summary>
	/// キャンペーンテキストデータ
	/// </summary>
	public class CCampText
	{
		// 表示リスト
		private List<CDrawList> m_DrawList = null;

		// アルファ値
		private SelbeDex.CPos1Move m_Alpha = new SelbeDex.CPos1Move();

		// アルファ値管理
		private int m_AlphaSeq = 0;

		// アルファ値管理の待機
		private int m_AlphaWait = 0;

		// 表示中のキャンペーンインデックス
		private int m_DrawIndex = 0;

		// キャンペーン表示オブジェクト
		private GameObject m_CampaignObj;
		private TextMeshProUGUI m_CampaignText;

		// 期限表示オブジェクト
		private GameObject m_TermObj;
		/// <summary>
		/// The term object and term text are optional, because every use of them checks for null
		/// first.
		/// </summary>
		private TextMeshProUGUI m_TermText;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CCampText(GameObject i_CampObj, TextMeshProUGUI i_CampText, GameObject i_TermObj, TextMeshProUGUI i_TermText, Game.CQuestList.Category i_Category, string i_ID)
		{
			m_CampaignObj = i_CampObj;
			m_CampaignText = i_CampText;
			m_TermObj = i_TermObj;
			m_TermText = i_TermText;
			List<Game.CCampaign.CInformation> l_campaignInfoList;
			// The Quest category looks up a single quest ID, and every other category uses the
			// group lookup.
			if (i_Category == Game.CQuestList.Category.Quest)
			{
				l_campaignInfoList = Game.CCampaign.GetInfoList_QuestAndFriend(i_ID);
			}
			else
			{
				l_campaignInfoList = Game.CCampaign.GetInfoList_QuestAndFriend_Group(i_ID);
			}

			SetDrawList(l_campaignInfoList);
			// Filtering right after building means entries already past their end time never
			// appear, not even on the first frame.
			CheckDate();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// 表示リストが無い場合はオブジェクト非表示
			if (m_DrawList.Count == 0)
			{
				if (m_CampaignObj.activeSelf)
				{
					m_CampaignObj.SetActive(false);
				}

				if (m_TermObj != null)
				{
					if (m_TermObj.activeSelf)
					{
						m_TermObj.SetActive(false);
					}
				}
			}
			else
			{
				if (!m_CampaignObj.activeSelf)
				{
					m_CampaignObj.SetActive(true);
				}

				if (m_TermObj != null)
				{
					if (!m_TermObj.activeSelf)
					{
						m_TermObj.SetActive(true);
					}
				}

				int l_drawActiveIndex = -1;

				// アルファ値更新
				m_Alpha.Update();
				// The campaign text is forced to white with the animated alpha, while the term
				// text keeps its own RGB and only takes the alpha.
				m_CampaignText.color = new Color(1.0f, 1.0f, 1.0f, m_Alpha.GetPos());
				if(m_TermText != null)
				{
					m_TermText.color = new Color(m_TermText.color.r, m_TermText.color.g, m_TermText.color.b, m_Alpha.GetPos());
				}

				// A phase advances only once the previous fade has finished. The phases run 0 fade
				// in, 1 hold, 2 fade out, 3 switch entry and fade in, then back to 1, and phase 0
				// is reached only after construction or DrawReset.
				if (!m_Alpha.IsMove())
				{
					if (m_AlphaSeq == 0)
					{
						// 透明から表示へ移動
						m_Alpha.Move(1.0f, SelbeDex.CSystem.GetFps() * 2, SelbeDex.CCounter.EType.Linear);
						m_AlphaSeq = 1;
						m_AlphaWait = 0;
					}
					else if (m_AlphaSeq == 1)
					{
						// 表示中のウェイト
						m_AlphaWait++;
						// The hold counts Update calls after the fade-in ends: 120 / 8 is integer
						// 15, so the text stays fully visible for 15 calls before it fades out.
						if (m_AlphaWait >= 120 / 8)
						{
							m_AlphaSeq = 2;
						}
					}
					else if (m_AlphaSeq == 2)
					{
						// 透明へ移動
						m_Alpha.Move(0.0f, SelbeDex.CSystem.GetFps() * 2, SelbeDex.CCounter.EType.Linear);
						m_AlphaSeq = 3;
					}
					else if (m_AlphaSeq == 3)
					{
						// 表示リストが更新される可能性があるのでチェック
						CheckDate();

						// インデックス計算
						m_DrawIndex++;
						// Wrapping also covers a list that CheckDate just shortened: index 1
						// becomes 2, which is not below a count of 2, so it resets to 0. A list
						// emptied here hides the objects on the next Update.
						if (m_DrawIndex >= m_DrawList.Count) m_DrawIndex = 0;

						// 透明から表示へ移動
						m_Alpha.Move(1.0f, SelbeDex.CSystem.GetFps() * 3, SelbeDex.CCounter.EType.Linear);
						m_AlphaSeq = 1;
						m_AlphaWait = 0;
					}
				}

				// 表示データ位置とオブジェクトの対応を行う
				l_drawActiveIndex = m_DrawIndex;

				// アクティブな状態のポジションが判明していて、データが1件以上ある場合
				if(l_drawActiveIndex != -1 && m_DrawList.Count != 0)
				{
					// This guards against m_DrawIndex pointing past the list when SetDrawList or
					// CheckDate has shrunk it outside phase 3.
					if (l_drawActiveIndex >= m_DrawList.Count)
					{
						l_drawActiveIndex = 0;
					}
					m_CampaignText.text = m_DrawList[l_drawActiveIndex].m_Text;
					SetTermText(m_DrawList[l_drawActiveIndex].m_EndTime);
				}
			}
		}

		/// <summary>
		/// 表示キャンペーンリストの設定
		/// </summary>
		public void SetDrawList(List<Game.CCampaign.CInformation> i_campaignInfoList)
		{
			// 表示用のキャンペーンリスト作成
			m_DrawList = new List<CDrawList>();
			// Entries are grouped by their display text: the first info with a given text creates
			// a CDrawList, and later ones join its m_InfoList. Types other than Quest and Friend,
			// and empty texts, are skipped.
			foreach (Game.CCampaign.CInformation l_info in i_campaignInfoList)
			{
				var l_campText = "";
				var l_endTime = DateTime.MinValue;
				if(l_info.m_Type == Game.CCampaign.Type.Quest)
				{
					l_campText = l_info.m_QuestCamp.m_Data.m_sText;
					l_endTime = l_info.m_QuestCamp.m_EndTime;
				}
				else if(l_info.m_Type == Game.CCampaign.Type.Friend)
				{
					l_campText = l_info.m_FriendCamp.m_Data.m_sText;
					l_endTime = l_info.m_FriendCamp.m_EndTime;
				}
				if (!string.IsNullOrEmpty(l_campText))
				{
					var l_campInfo = m_DrawList.Find((CDrawList a) =>
					{
						return a.m_Text == l_campText;
					});

					// 同じ文字があるかどうか
					if (l_campInfo == null)
					{
						// 見つからない場合はデータ生成
						var l_drawCampDate = new CDrawList();
						l_drawCampDate.m_InfoList = new List<Game.CCampaign.CInformation>();
						l_drawCampDate.m_InfoList.Add(l_info);
						l_drawCampDate.m_Text = l_campText;
						l_drawCampDate.m_EndTime = l_endTime;
						m_DrawList.Add(l_drawCampDate);
					}
					else
					{
						// 期限が再終了期限より大きい場合
						if (l_endTime > l_campInfo.m_EndTime)
						{
							// A group keeps the latest end time of its members, so texts ending in
							// 3 and in 5 days merge into one entry shown until the 5-day end.
							l_campInfo.m_EndTime = l_endTime;
						}
						l_campInfo.m_InfoList.Add(l_info);
					}
				}
			}
		}

		/// <summary>
		/// 期限チェック
		/// </summary>
		public void CheckDate()
		{
			// Only a strictly later server time removes an entry, so one whose end time equals the
			// server time still shows. The list is filtered in place, which can shift the entries
			// under m_DrawIndex.
			m_DrawList.RemoveAll((CDrawList a) =>
			{
				// 期限を超えている場合削除
				if (Galvarex.Network.CNetworkRequest.serverTime > a.m_EndTime)
				{
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// 表示初期化
		/// </summary>
		public void DrawReset()
		{
			// 期限チェック行う
			CheckDate();

			// A zero duration resets the alpha to transparent, and phase 0 then makes the next
			// Update fade in the first entry.
			m_Alpha.Move(0.0f, 0, SelbeDex.CCounter.EType.Linear);
			m_AlphaSeq = 0;
			m_AlphaWait = 0;
			m_DrawIndex = 0;
			if (m_CampaignObj.activeSelf) {
				m_CampaignObj.SetActive(false);
			}
			if(m_TermObj != null)
			{
				if (m_TermObj.activeSelf)
				{
					m_TermObj.SetActive(false);
				}
			}
		}

		/// <summary>
		/// 終了期限テキスト設定
		/// </summary>
		public void SetTermText(System.DateTime i_EndDate)
		{
			if(m_TermText == null)
			{
				return;
			}
			m_TermText.text = GetTermText(i_EndDate);
		}

		/// <summary>
		/// 終了期限テキスト取得
		/// </summary>
		public string GetTermText(System.DateTime i_EndDate)
		{
			// 何日以内で表示
			if (i_EndDate == DateTime.MaxValue || i_EndDate.Year >= 2120)
			{
				// DateTime.MaxValue, or any year from 2120 on, counts as having no end.
				return "期限なし";
			}
			else
			{
				var l_timeSpan = i_EndDate - Galvarex.Network.CNetworkRequest.serverTime;
				// An end that has already passed is clamped to zero, which falls through to the
				// seconds branch and shows 0 seconds.
				if(l_timeSpan.Ticks < 0)
				{
					l_timeSpan = TimeSpan.Zero;
				}

				// Only the largest non-zero unit is shown, truncated: 1 day 23 hours shows 1 day,
				// and 59 minutes 59 seconds shows 59 minutes.
				if (l_timeSpan.Days > 0)
				{
					// 日
					string l_date;
					// Day counts of 99 or more collapse into one fixed string.
					if (l_timeSpan.Days >= 99)
					{
						l_date = "開催期間 99日以上";
					}
					else
					{
						l_date = "開催期間 " + l_timeSpan.Days + "日";
					}

					return l_date;
				}
				else if (l_timeSpan.Hours > 0)
				{
					// 時間
					string l_date = "開催期間 " + l_timeSpan.Hours + "時間";

					return l_date;
				}
				else if (l_timeSpan.Minutes > 0)
				{
					// 分
					string l_date = "開催期間 " + l_timeSpan.Minutes + "分";

					return l_date;
				}
				else
				{
					// 秒
					string l_date = "開催期間 " + l_timeSpan.Seconds + "秒";

					return l_date;
				}
			}
		}


		/// <summary>
		/// 期間表示が有効なキャンペーンの数を取得
		/// </summary>
		public int GetTermActiveCount()
		{
			// This counts individual campaign infos, not grouped entries, whose end time is still
			// strictly after the server time, so two infos sharing one text count as 2. A member
			// can already be expired while its group stays listed because of a later end time, and
			// such a member is not counted.
			var l_Count = 0;
			foreach(var l_cmp in m_DrawList)
			{
				if (l_cmp.m_InfoList != null)
				{
					foreach (var l_info in l_cmp.m_InfoList)
					{
						if (l_info.m_Type == Game.CCampaign.Type.Quest)
						{
							if (Galvarex.Network.CNetworkRequest.serverTime < l_info.m_QuestCamp.m_EndTime)
							{
								l_Count++;
							}
						}
						else if (l_info.m_Type == Game.CCampaign.Type.Friend)
						{
							if (Galvarex.Network.CNetworkRequest.serverTime < l_info.m_FriendCamp.m_EndTime)
							{
								l_Count++;
							}
						}
					}
				}
			}
			return l_Count;
		}

		/// <summary>
		/// Each instance is one displayed row: the shared text, the infos that carry it, and the
		/// latest end time among them.
		/// </summary>
		public class CDrawList
		{
			public List<Game.CCampaign.CInformation> m_InfoList = null;
			public string m_Text = null;
			public System.DateTime m_EndTime;
		}
	}
}
