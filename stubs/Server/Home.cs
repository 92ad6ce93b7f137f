// Stand-in for the game's server (see StandInServer.cs): what Home's top asks beside the player record: the
// campaigns running now (/api/campaign/list: rows of campaign_quest.json and campaign_friend.json within
// cp_sd..cp_ed) and the tips for a timing (/api/tips/get: rows of general_tips.json whose disp_timing_table holds the
// timing, within apply_sd..apply_ed and the player's rank within apply_hero_rank_min..max, 0 meaning no bound).
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        JsonArray Campaigns(string table)
        {
            var list = new JsonArray();
            foreach (JsonNode n in Master.Rows(table))
                if (n is JsonObject row && Within(row, "cp_sd", "cp_ed"))
                    list.Add(new JsonObject { ["id"] = Str(row, "id"), ["end_datetime"] = Str(row, "cp_ed") });
            return list;
        }

        [Api("/api/campaign/list")]
        object CampaignList(Request r)
        {
            return new JsonObject {
                ["reinforce"] = Campaigns("campaign_reinforce_bonus.json"),
                ["quest"] = Campaigns("campaign_quest.json"),
                ["friend"] = Campaigns("campaign_friend.json"),
            };
        }

        [Api("/api/tips/get")]
        object TipsGet(Request r)
        {
            string timing = r.Str("timing");
            int rank = r.Account.Rank;
            var tips = new JsonArray();
            foreach (JsonNode n in Master.Rows("general_tips.json")) {
                if (!(n is JsonObject row) || !Within(row, "apply_sd", "apply_ed")) continue;
                bool at = false;
                if (row["disp_timing_table"] is JsonArray timings) foreach (JsonNode t in timings) at |= t != null && t.ToString() == timing;
                long min = Num(row, "apply_hero_rank_min"), max = Num(row, "apply_hero_rank_max");
                if (!at || (min != 0 && rank < min) || (max != 0 && rank > max)) continue;
                tips.Add(new JsonObject {
                    ["slct_disp_type"] = Str(row, "slct_disp_type"),
                    ["tips_title"] = Str(row, "tips_title"),
                    ["tips_text"] = Str(row, "tips_txt"),
                    ["tips_img"] = Str(row, "tips_img"),
                });
            }
            return new JsonObject { ["tips"] = tips };
        }
    }
}
