// Stand-in for the game's server (see StandInServer.cs): release conditions the game asks about. /api/condition/sprel
// answers quest_sp_rel_condition rows (the world map's change conditions), /api/condition/heroine
// heroine_release_condition rows, each met or not from the account's state, by the rule Quest.cs states (points of the
// met conditions reaching total_point).
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        [Api("/api/condition/sprel")]
        object ConditionSprel(Request r)
        {
            var list = new JsonArray();
            foreach (string id in r.Strs("conditions"))
                list.Add(new JsonObject { ["id"] = id, ["condition"] = ConditionMet(r.Account, id) });
            return new JsonObject { ["conditions"] = list };
        }

        [Api("/api/condition/heroine")]
        object ConditionHeroine(Request r)
        {
            var list = new JsonArray();
            foreach (JsonNode c in r.List("conditions")) {
                string cond = Str(c, "condition_id");
                JsonObject row = Master.Row("heroine_release_condition.json", "id", cond);
                list.Add(new JsonObject {
                    ["character_id"] = Str(c, "character_id"), ["condition_id"] = cond,
                    ["condition"] = row != null && PointsMet(r.Account, row),
                });
            }
            return new JsonObject { ["conditions"] = list };
        }
    }
}
