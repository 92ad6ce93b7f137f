// Stand-in for the game's server (see StandInServer.cs): the requests Home makes while it loads (CHome: party,
// campaigns, searches, quest list, quest drops), answered from the account's state at its plainest so the start reaches
// Home. Each is a fallback ([Api(Fallback = true)]): the area files (party, quests, searches, campaigns) answer these
// paths fully where they have a handler.
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>The account's parties (none until a party is set) and the party in use.</summary>
        [Api("/api/party/gets", Fallback = true)]
        object HomeStartPartyGets(Request r)
        {
            var parties = new JsonArray();
            foreach (var p in r.Account.Parties) parties.Add(p.Value.DeepClone());
            return new JsonObject { ["party_no"] = r.Account.PartyNo, ["parties"] = parties };
        }

        /// <summary>No campaign rows are open: none.</summary>
        [Api("/api/campaign/list", Fallback = true)]
        object HomeStartCampaignList(Request r) { return new JsonObject(); }

        /// <summary>No search started: no search groups.</summary>
        [Api("/api/search/list", Fallback = true)]
        object HomeStartSearchList(Request r) { return new JsonObject { ["search_group"] = new JsonArray() }; }

        /// <summary>Quests shown, open, played and cleared, by kind: none here.</summary>
        [Api("/api/quest/list", Fallback = true)]
        object HomeStartQuestList(Request r)
        {
            var answer = new JsonObject();
            foreach (string kind in new[] { "groups", "worlds", "stages", "quests" })
                answer[kind] = new JsonObject {
                    ["disp"] = new JsonArray(), ["open"] = new JsonArray(), ["play"] = new JsonArray(),
                    ["clear"] = new JsonArray(), ["inform"] = new JsonArray(),
                };
            return answer;
        }

        /// <summary>The missions of the mission_group rows with whether each is cleared. Here only the missions
        /// cleared by /api/condition/connect count: the game sends the md5 of the mission id (DeviceRegister's
        /// "bp1_07", the ID/password set), so a mission is cleared when its hash was sent.</summary>
        [Api("/api/mission/list", Fallback = true)]
        object HomeStartMissionList(Request r)
        {
            var list = new JsonArray();
            foreach (JsonNode n in Master.Rows("mission_group.json")) {
                var missions = new JsonArray();
                if (n?["mis_id_table"] is JsonArray ids)
                    foreach (JsonNode id in ids)
                        missions.Add(new JsonObject {
                            ["mission_id"] = id.ToString(),
                            ["cleared"] = r.Account.ConnectHashes.Contains(Md5(System.Text.Encoding.ASCII.GetBytes(id.ToString()))),
                        });
                list.Add(new JsonObject { ["mission_group"] = n["id"]?.ToString(), ["mission"] = missions });
            }
            return new JsonObject { ["mission_list"] = list };
        }

        /// <summary>Drops of quests played: none here.</summary>
        [Api("/api/quest/drop", Fallback = true)]
        object HomeStartQuestDrop(Request r) { return new JsonObject { ["drops"] = new JsonArray() }; }
    }

    public sealed partial class Account
    {
        public int PartyNo;   // the party in use (party_no)
    }
}
