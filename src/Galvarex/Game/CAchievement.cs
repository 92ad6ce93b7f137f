/*
 * Builds the reward milestones for a mission step. CAchievementList.Create reads the step's target
 * item and its reward entries, and wraps each resolvable reward group in a CAchievement through
 * CAchievement.Create. Each milestone is then marked done by comparing its point threshold with
 * the player's current count of the target item.
 */
using System.Collections.Generic;
using Galvarex.MD;
using SelbeDex;

namespace Galvarex.Game{
public class CAchievement{
	public DItemRewardGroupData mItem;
	public long mPoint;
	public bool mDone;

	/// <summary>
	/// When the group has exactly one constant reward, the name is that reward's own name plus " x"
	/// and its comma-formatted quantity. With zero or several constant rewards it falls back to the
	/// group name.
	/// </summary>
	public string Name{
		get{
			var constant_rewards = mItem.GetConstantRewards();
			if(constant_rewards.Length == 1){
				string key;
				return constant_rewards[0].Item1.GetNameAndDetail(out key) + " x" + CString.ChangeCommaNumberL(constant_rewards[0].Item2);
			}
			return mItem.m_sName;
		}
	}

	public static CAchievement Create(string item_reward_group_id, long point) {
		CAchievement achievement = new CAchievement();
		achievement.mItem = DItemRewardGroup.GetData(item_reward_group_id);
		achievement.mPoint = point;
		// Returns null when the reward group ID is unknown, so the caller can drop the entry.
		return (achievement.mItem == null) ? null : achievement;
	}
}

public class CAchievementList{
	public List<CAchievement> mAchievements;
	public long mCurrentPoint;
	public DItemSettingData mEventItem;

	public static CAchievementList Create(string mission_step_id) {
		var mission_step_data = DMissionStep.GetData(mission_step_id);
		if(mission_step_data == null) {
			return null;
		}
		var target_item_id = mission_step_data.m_sTarget;

		CAchievementList list = new CAchievementList();
		list.mAchievements = new List<CAchievement>();
		list.mEventItem = DItemSetting.GetData(target_item_id);

		list.mCurrentPoint = CGameWork.GetItemCount(target_item_id);

		// Entries with an empty group ID or an unknown reward group are skipped and never become
		// milestones.
		foreach(var reward in mission_step_data.m_Reward) {
			if(!string.IsNullOrEmpty(reward.m_sRewardGroupID)) {
				var achievement = CAchievement.Create(reward.m_sRewardGroupID, reward.m_iPoint);
				if(achievement != null) {
					list.mAchievements.Add(achievement);
				}
			}
		}
		foreach(var achievement in list.mAchievements) {
			// A milestone is done once its threshold is reached. Holding 120 of the target item, a
			// 100-point milestone is done and a 200-point one is not.
			achievement.mDone = achievement.mPoint <= list.mCurrentPoint;
		}
		return list;
	}
}
}
