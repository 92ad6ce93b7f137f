/*
 * Builds and queries one login bonus campaign from a JSON record. Create resolves the group by ID,
 * picks the total or normal reward table by its relation ID, and makes one Bonus per reward group,
 * marked Got or NotYet against the index. Display code then reads the day count, the next step and
 * the reward labels from the built object.
 */
using Galvarex.MD;
using SelbeDex.Json;
using SelbeDex;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galvarex.Title
{
	public class LoginBonusData
	{
		public DLoginBonusGroupData mLoginBonusGroup;
		public List<Bonus>          mLoginBonus;
		public int mProgress;
		public int mLoginDays; /// ログイン日数

		public DisplayType mDisplayType = DisplayType.Unassign;

		public string GetBonusNameForDisplay(int progress, int index = 0)
		{
			DItemRewardData   cell = mLoginBonus[progress].mRewardData[index].Item1;
			// A progress or index that is out of range throws. The item amount goes through
			// CString.ChangeCommaNumberL, and the detail text from GetNameAndDetail is discarded.
			return "<font=\"D_FOT-NewRodinProN-DB SDF_log\" material=\"D_FOT-NewRodinProN-DB SDF_Outline_Navy05_log\"> " + cell.GetNameAndDetail(out _) + " ×" + CString.ChangeCommaNumberL(mLoginBonus[progress].mRewardData[index].Item2) + " </font>";
		}

		/// ログインボーナスの表示種別
		public enum DisplayType
		{
			Single7, Multi7, Single7_WithoutChara, Multi7_WithoutChara, Single5, Multi5, Single5_WithoutChara, Multi5_WithoutChara, Event, Total, Unassign
		}

		public static DisplayType GetType(string typename)
		{
			switch (typename)
			{
				// Several names map to the same type; for example, rf7 and week both give Single7.
				// Any unknown name gives Unassign.
				case "rf7": return DisplayType.Single7;
				case  "week": return DisplayType.Single7;
				case  "7mw": return DisplayType.Multi7;
				case "month": return DisplayType.Multi7;
				case "rf5": return DisplayType.Single5;
				case "5mw": return DisplayType.Multi5;
				case "sdf": return DisplayType.Event;
				case  "total": return DisplayType.Total;
				case "single": return DisplayType.Event;
				case "unique01": return DisplayType.Multi7_WithoutChara;
				case "unique02": return DisplayType.Multi5_WithoutChara;
				default:
					return DisplayType.Unassign;
			}
		}

		public int GetTotalDate()
		{
			if (mLoginBonusGroup.m_sRelationID == "login_bonus_total")
			{
				DLoginBonusRewardData data = DLoginBonusTotal.GetData(mLoginBonusGroup.m_sRewardID);
				// Total groups count days as interval times progress, plus a fixed extra for the
				// two reward IDs checked. For example, interval 5 and progress 3 give 15, or 35
				// for lb0002_5_rwd.
				int totalDate = data.m_iInterval * mProgress;
				if (data.m_sID == "lb0002_5_rwd")
				{
					return totalDate + 20;
				}
				else if (data.m_sID == "lb0002_10_rwd")
				{
					return totalDate + 60;
				}
				else
				{
					return totalDate;
				}
			}
			else
			{
				// Other groups return progress plus one, so progress 0 gives 1.
				return mProgress + 1;
			}
		}


		public bool HasNext()
		{
			// With 7 bonuses, progress 6 gives false unless the group repeats.
			return mProgress < (mLoginBonus.Count - 1) || this.IsRepeat();
		}

		public bool IsRepeat()
		{
			return mLoginBonusGroup.m_sRepeat == "rep";
		}
		/// <summary>
		/// Wraps to 0 after the last step: with 7 bonuses, progress 6 gives 0. When built by
		/// Create, mLoginBonus is never empty, so the modulo never divides by zero.
		/// </summary>
		public int NormalizeNextProgress() { return (mProgress + 1) % mLoginBonus.Count;}

		public enum BonusState
		{
			Got, Miss, NotYet
		}

		public class Bonus
		{
			public (DItemRewardData, long)[] mRewardData;
			public string   mWrapImageID;
			public BonusState mState;
		}

		public static LoginBonusData Create(JsonNode json)
		{

			LoginBonusData data = new LoginBonusData();

			data.mLoginBonusGroup = DLoginBonusGroup.GetData(json["id"].GetString());
			if (data.mLoginBonusGroup == null)
			{
				return null;
			}

			IReadOnlyCollection<string> rewardGroups;
			switch (data.mLoginBonusGroup.m_sRelationID)
			{
				case "login_bonus_total":
					{
						var datum = DLoginBonusTotal.GetData(data.mLoginBonusGroup.m_sRewardID);
						rewardGroups = datum?.m_Rewards;
						break;
					}
				case "login_bonus_normal":
					{
						var datum = DLoginBonusNormal.GetData(data.mLoginBonusGroup.m_sRewardID);
						rewardGroups = datum?.m_Rewards;
						break;
					}
				default:
					return null;
			}

			// A missing table record and an empty reward list both give null, so callers see a
			// single failure value.
			if (rewardGroups == null || rewardGroups.Count == 0)
			{
				return null;
			}

			data.mLoginBonus = new List<LoginBonusData.Bonus>();
			var progress = json["index"].GetInt();
			foreach (var (i, id) in rewardGroups.Select((id, i) => (i, id)))
			{
				var bonus = new LoginBonusData.Bonus();
				var itemGroup = DItemRewardGroup.GetData(id);
				bonus.mRewardData    = itemGroup.GetConstantRewards();
				bonus.mWrapImageID   = itemGroup.m_sImg;
				// Miss is never set here. With index 2, bonuses 0 and 1 are Got and the rest are
				// NotYet.
				bonus.mState         = progress > i ? BonusState.Got : BonusState.NotYet;
				data.mLoginBonus.Add(bonus);
			}

			data.mProgress   = progress;
			data.mLoginDays = json["login_days"].GetInt();
			data.mDisplayType = LoginBonusData.GetType(data.mLoginBonusGroup.m_sDispType);
			return data;
		}
	}
}
