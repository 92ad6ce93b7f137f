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

        /// <summary>Drops of quests played: none here.</summary>
        [Api("/api/quest/drop", Fallback = true)]
        object HomeStartQuestDrop(Request r) { return new JsonObject { ["drops"] = new JsonArray() }; }
    }

    public sealed partial class Account
    {
        public int PartyNo;   // the party in use (party_no)
    }
}
