/*
 * Describes one reward group: lottery settings kept as strings, display names and images, and a
 * table of reward entries, each with an ID, a min/max amount and a rate. Its three helpers walk
 * m_Reward in table order, resolve each entry through DItemReward.GetData and skip entries whose
 * ID is not found, so the reward master must be loaded first. Two of them keep only fixed-amount
 * entries and two keep only character, fragment, item and illusion stone rewards, in the
 * combinations shown below.
 */
using System.Collections.Generic;

namespace Galvarex.MD
{
	/// <summary>
	/// アイテム報酬グループマスターデータ
	/// </summary>
	public class DItemRewardGroupData : CMasterDataBase
	{
		public class CReward
		{
			public string	m_sID;							// 報酬アイテムID
			public int		m_iMin;							// 最低
			public int		m_iMax;							// 最大
			public float	m_pRate;						// 抽選確率(最低保証などの場合は0, 主目的を最大収量の設定に置いているので、最低保証と必ず入手させる設定は1.0とする)
		}

		public string		m_sLotCnt;						// 抽選回数
		public string		m_sLotSlct;						// 抽選回数セレクト
		public string		m_sLotWinLimit;					// 抽選当選限界
		public string		m_sDispType;					// 表示CD
		public string		m_sWrapImg;						// 抽選前画像
		public string		m_sName;						// アイテムリスト名称
		public string		m_sImg;							// アイテムリスト画像
		public CReward[]	m_Reward;						// 報酬アイテムテーブル

		public (DItemRewardData,long)[] GetConstantRewards()
		{
			List<(DItemRewardData,long)> lstTemp = new List<(DItemRewardData,long)>();
			foreach (var rewardInfo in m_Reward)
			{
				// A fixed, guaranteed reward has a rate of exactly 1.0f and equal min and max. An
				// entry with rate 1.0, min 3 and max 3 is kept with amount 3, while min 1 and max
				// 3 is skipped.
				if ((rewardInfo.m_pRate==1.0f)&&(rewardInfo.m_iMax==rewardInfo.m_iMin))
				{
					DItemRewardData itemRewardInfo = DItemReward.GetData(rewardInfo.m_sID);
					if (itemRewardInfo!=null)
					{
						// Only character, fragment, item and illusion stone rewards pass; quest,
						// mission, login bonus, parameter bonus and Unknown types are left out.
						if ((DItemRewardData.RewardType.Character==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.Fragment==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.Item==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.IllusionStone==itemRewardInfo.m_eRewardType))
						{
							lstTemp.Add((itemRewardInfo, (long)rewardInfo.m_iMax));
						}
					}
				}
			}

			return lstTemp.ToArray();
		}

		/// <summary>
		/// Same fixed-amount filter as GetConstantRewards but with no type filter, so quest or
		/// mission rewards can appear too.
		/// </summary>
		public (DItemRewardData,long)[] GetConstantRewardsAll()
		{
			List<(DItemRewardData,long)> lstTemp = new List<(DItemRewardData,long)>();
			foreach (var rewardInfo in m_Reward)
			{
				if ((rewardInfo.m_pRate==1.0f)&&(rewardInfo.m_iMax==rewardInfo.m_iMin))
				{
					DItemRewardData itemRewardInfo = DItemReward.GetData(rewardInfo.m_sID);
					if (itemRewardInfo!=null)
					{
						lstTemp.Add((itemRewardInfo, (long)rewardInfo.m_iMax));
					}
				}
			}

			return lstTemp.ToArray();
		}

		/// <summary>
		/// Returns every resolvable entry of the four displayable types regardless of rate or
		/// amount, in table order and with repeats kept.
		/// </summary>
		public List<DItemRewardData> GetConstantQuestInfo()
		{
			List<DItemRewardData> lstTemp = new List<DItemRewardData>();
			foreach (var rewardInfo in m_Reward)
			{
				DItemRewardData itemRewardInfo = DItemReward.GetData(rewardInfo.m_sID);
				if (itemRewardInfo!=null)
				{
					if ((DItemRewardData.RewardType.Character==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.Fragment==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.Item==itemRewardInfo.m_eRewardType) || (DItemRewardData.RewardType.IllusionStone==itemRewardInfo.m_eRewardType))
					{
						lstTemp.Add(itemRewardInfo);
					}
				}
			}

			return lstTemp;
		}
	};

}
