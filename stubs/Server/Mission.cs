// Stand-in for the game's server (see StandInServer.cs): missions (/api/mission/list, /api/mission/receive).
// The groups and missions are the rows of mission_group.json (mis_id_table) and mission_setting.json; a mission's
// goal is its clear condition (mission_condition.json: total_point) and its reward the group rwd_id of
// item_reward_group.json, given straight to the possessions. How the real server counts progress is not known: the
// stand-in counts, for each point_table entry, `point` for each unit of a count it can read from the account state,
// by the entry's type:
//   login_days: days logged in; hero_rank: the player's rank; character_count: characters held;
//   present_received: presents received.
// Progress stops at total_point. A mission whose id's md5 came by /api/condition/connect is cleared (HomeStart.cs).
// Release: a group is released between its mis_gr_sd and mis_gr_ed (an empty date: no bound) when its mis_rel_cond
// is empty or names a mission_release_condition row whose points, counted as a clear condition's, reach its
// total_point; a mission is released when its group is and its own mis_rel_cond is met the same way. A mission not
// released is not received.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Missions (mission_setting ids) whose reward was received.</summary>
        public readonly HashSet<string> MissionsReceived = new HashSet<string>();
        /// <summary>Mission groups whose completion reward was received.</summary>
        public readonly HashSet<string> MissionGroupsReceived = new HashSet<string>();
    }

    public sealed partial class StandInServer
    {
        /// <summary>A count the stand-in reads from the state for a condition type (see the file's top).</summary>
        static long MissionCount(Account a, string type)
        {
            switch (type) {
            case "login_days": return Math.Max(1, a.LoginTotalDays);
            case "hero_rank": return a.Rank;
            case "character_count": return a.Characters.Count;
            case "present_received": return a.PresentHistory.Count;
            default: return 0;
            }
        }

        /// <summary>(all, progress) of a mission's clear condition.</summary>
        (long all, long progress) MissionProgress(Account a, JsonObject mission)
        {
            // a mission the game clears itself by sending the md5 of its id (/api/condition/connect, DeviceRegister)
            if (a.ConnectHashes.Contains(Md5(System.Text.Encoding.ASCII.GetBytes(Str(mission, "id"))))) return (1, 1);
            JsonObject cond = Master.Row("mission_condition.json", "id", Str(mission, "mis_clr_cond"));
            if (cond == null) return (0, 0);
            long all = Num(cond, "total_point");
            return (all, Math.Min(all, MissionPoints(a, cond)));
        }

        /// <summary>The points of a condition row's point_table, each entry `point` per unit of its count.</summary>
        static long MissionPoints(Account a, JsonObject cond)
        {
            long points = 0;
            if (cond["point_table"] is JsonArray table)
                foreach (JsonNode n in table)
                    if (n is JsonObject e) points += Num(e, "point") * MissionCount(a, Str(e, "type"));
            return points;
        }

        /// <summary>A release condition (mission_release_condition) met; an empty one is.</summary>
        bool MissionReleaseMet(Account a, string condId)
        {
            if (condId == "") return true;
            JsonObject cond = Master.Row("mission_release_condition.json", "id", condId);
            return cond != null && MissionPoints(a, cond) >= Num(cond, "total_point");
        }

        bool MissionGroupReleased(Account a, JsonObject group)
        {
            return GachaOpen(group, "mis_gr_sd", "mis_gr_ed") && MissionReleaseMet(a, Str(group, "mis_rel_cond"));
        }

        static IEnumerable<string> MissionIds(JsonObject group)
        {
            if (group["mis_id_table"] is JsonArray ids) foreach (JsonNode n in ids) yield return n.ToString();
        }

        JsonObject MissionAnswer(Account a)
        {
            var list = new JsonArray();
            foreach (JsonNode g in Master.Rows("mission_group.json")) {
                if (!(g is JsonObject group)) continue;
                string groupId = Str(group, "id");
                var missions = new JsonArray();
                bool completed = true, released = MissionGroupReleased(a, group);
                foreach (string id in MissionIds(group)) {
                    JsonObject mission = Master.Row("mission_setting.json", "id", id);
                    if (mission == null) continue;
                    var (all, progress) = MissionProgress(a, mission);
                    bool received = a.MissionsReceived.Contains(id);
                    completed &= received;
                    missions.Add(new JsonObject {
                        ["mission_id"] = id,
                        ["possession_id"] = "m-" + id,
                        ["received"] = received,
                        ["released"] = released && MissionReleaseMet(a, Str(mission, "mis_rel_cond")),
                        ["cleared"] = all != 0 && progress == all,
                        ["end_dt"] = Str(mission, "mis_ed"),
                        ["all"] = all,
                        ["progress"] = progress,
                        ["is_new"] = false,
                    });
                }
                list.Add(new JsonObject {
                    ["mission_group"] = groupId,
                    ["possession_id"] = "mg-" + groupId,
                    ["released"] = released,
                    ["completed"] = completed,
                    ["received"] = a.MissionGroupsReceived.Contains(groupId),
                    ["is_new"] = false,
                    ["mission"] = missions,
                });
            }
            return new JsonObject { ["mission_list"] = list };
        }

        /// <summary>Gives a reward group's constant rewards to the possessions.</summary>
        void GrantGroup(Account a, string groupId)
        {
            foreach (var (reward, count) in Rewards(groupId)) {
                var kind = PresentKind(reward);
                if (kind != null) Grant(a, kind.Value.kind, kind.Value.id, count);
            }
        }

        [Api("/api/mission/list")]
        object MissionList(Request r) { return MissionAnswer(r.Account); }

        /// <summary>Receives the cleared missions named (mission_possession_id) of the group (group_possession_id);
        /// an empty list asks for the group's completion reward (comp_rwd). A mission not cleared or already received
        /// is refused.</summary>
        [Api("/api/mission/receive")]
        object MissionReceive(Request r)
        {
            Account a = r.Account;
            string groupId = r.Str("group_possession_id");
            groupId = groupId.StartsWith("mg-") ? groupId.Substring(3) : groupId;
            JsonObject group = Master.Row("mission_group.json", "id", groupId);
            if (group == null) throw new ApiError("GHR.MISSION.NOT_FOUND");
            var ids = new List<string>(MissionIds(group));
            List<string> asked = r.Strs("mission_possession_id");
            if (asked.Count == 0) {
                if (a.MissionGroupsReceived.Contains(groupId) || !ids.TrueForAll(a.MissionsReceived.Contains))
                    throw new ApiError("GHR.MISSION.NOT_RECEIVABLE");
                a.MissionGroupsReceived.Add(groupId);
                GrantGroup(a, Str(group, "comp_rwd"));
                return MissionAnswer(a);
            }
            foreach (string possession in asked) {
                string id = possession.StartsWith("m-") ? possession.Substring(2) : possession;
                JsonObject mission = ids.Contains(id) ? Master.Row("mission_setting.json", "id", id) : null;
                if (mission == null) throw new ApiError("GHR.MISSION.NOT_FOUND");
                var (all, progress) = MissionProgress(a, mission);
                if (a.MissionsReceived.Contains(id) || all == 0 || progress < all
                    || !MissionGroupReleased(a, group) || !MissionReleaseMet(a, Str(mission, "mis_rel_cond")))
                    throw new ApiError("GHR.MISSION.NOT_RECEIVABLE");
            }
            foreach (string possession in asked) {
                string id = possession.StartsWith("m-") ? possession.Substring(2) : possession;
                a.MissionsReceived.Add(id);
                GrantGroup(a, Str(Master.Row("mission_setting.json", "id", id), "rwd_id"));
            }
            return MissionAnswer(a);
        }
    }
}
