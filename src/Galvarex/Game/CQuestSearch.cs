/*
 * Looks up parents in master data in reverse: world to group, stage to group and world, and quest
 * to group, world and stage. Each lookup scans the dictionaries from GetData linearly and takes
 * the first match in enumeration order. An empty string means not found. The quest lookup falls
 * back to groups that list quests directly. In that case the world is "" and the stage slot holds
 * the quest ID itself.
 */
using Galvarex.MD;
using System.Collections.Generic;
using static Galvarex.MD.DQuestGroup;
using static Galvarex.MD.DQuestStage;
using static Galvarex.MD.DQuestWorld;

namespace Galvarex.Game
{
    public class CQuestSearch
    {
        /// <summary>
        /// WorldからGroup検索
        /// </summary>
        /// <param name="i_WorldID"></param>
        /// <returns></returns>
        public static string GetWorldIdToGroupId(string i_WorldID)
        {
            // If several groups list the same world, the first group in dictionary enumeration
            // order is returned.
            foreach (KeyValuePair<string, DQuestGroupData> data in DQuestGroup.GetData())
            {
                foreach (var world_id in data.Value.m_sWorldID)
                {
                    if (world_id == i_WorldID)
                    {
                        return data.Key;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// StageからGroup指定とWorld指定を取得
        /// </summary>
        /// <param name="i_StageID"></param>
        /// <returns>Item1 : GroupID / Item2 : WorldID</returns>
        public static (string groupid, string worldid) GetStageIdToGWId(string i_StageID)
        {
            // Stage⇒World⇒Groupと辿る
            string groupid = "";
            // An empty worldid doubles as the "not found" marker for the loop checks below.
            string worldid = "";

            // World検索
            foreach (KeyValuePair<string, DQuestWorldData> data in DQuestWorld.GetData())
            {
                foreach (var stage_id in data.Value.m_sStageID)
                {
                    if (stage_id == i_StageID)
                    {
						worldid = data.Key;
                        // This break leaves only the inner loop. The IsNullOrEmpty check after it
                        // ends the outer scan.
                        break;
                    }
                }
                // 見つかっていたらBreak
                if (!string.IsNullOrEmpty(worldid))
                { 
                    break;
                }
            }
            // World指定がされていたらGroup指定が取得可能なため、Group指定を取得
			if (!string.IsNullOrEmpty(worldid))
			{
                // The group can be searched for only once a world was found. Otherwise both parts
                // are returned as "".
                groupid = GetWorldIdToGroupId(worldid);
            }
            return (item1: groupid, item2: worldid);
        }

        /// <summary>
        /// QuestIDの逆引き
        /// </summary>
        /// <param name="i_QuestID">Quest ID</param>
        /// <returns>Item1 : GroupID / Item2 : WorldID / Item3 : StageID</returns>
        public static (string groupid, string worldid, string stageid) GetQuestIdToGWSId(string i_QuestID)
        {
            // Quest⇒Stage⇒World⇒Groupと辿る
            string stageid = "";
	        (string groupid, string worldid) gwid = new(item1: "", item2: "");

            // Stage引き
            foreach (KeyValuePair<string, DQuestStageData> data in DQuestStage.GetData())
            {
                // The first stage that lists the quest is used, and that stage then decides the
                // world and group.
                foreach (var quest_id in data.Value.m_sQuestID)
                {
                    if (quest_id == i_QuestID)
                    {
						stageid = data.Key;
                        break;
                    }
                }
                // 見つかっていたらBreak
                if (!string.IsNullOrEmpty(stageid))
                {
                    break;
                }
            }
            // StageIDが見つかったらStage以外取得可能なため、取得して返却
			if (!string.IsNullOrEmpty(stageid))
			{
                // A stage whose world is not found still returns the stage ID, with "" for the
                // group and the world.
                gwid = GetStageIdToGWId(stageid);
            }
            else
            {
                // 無限エリアの場合はQuestがGroupからの参照になる為、一発逆転
                foreach (KeyValuePair<string, DQuestGroupData> data in DQuestGroup.GetData())
                {
                    foreach (var quest_id in data.Value.m_sQuestID)
                    {
                        if (quest_id == i_QuestID )
                        {
                            string groupid = data.Key;
                            // The stage slot carries the quest ID here, not a stage ID, and the
                            // world is "".
                            return (groupid: groupid, worldid: "", stageid: i_QuestID);
                        }
                    }
                }
            }
            // When neither stages nor groups list the quest, all three parts are "".
            return (groupid: gwid.groupid, worldid: gwid.worldid, stageid: stageid);
        }
    }

}
