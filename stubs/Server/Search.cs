// Stand-in for the game's server (see StandInServer.cs): the search area. Parties sent out to a search setting for its
// time (time_req, hh:mm:ss), the wait shortened with tickets or stones, and the rewards received once the server's
// clock has passed the end. The groups and settings are search_group and search_setting; the state is one run per
// group in the account.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>A party out on a search.</summary>
    public sealed class SearchRun
    {
        public string SearchId;
        public List<string> Party = new List<string>();
        public DateTime End;
    }

    public sealed partial class Account
    {
        public readonly Dictionary<string, SearchRun> Searches = new Dictionary<string, SearchRun>();   // group id -> run
        public readonly Dictionary<string, long> SearchesDone = new Dictionary<string, long>();         // search id -> times received
    }

    public sealed partial class StandInServer
    {
        static bool InPeriod(JsonObject row, DateTime now)
        {
            DateTime from, to;
            if (DateTime.TryParse(Growth.Str(row["search_sd"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out from) && now < from) return false;
            if (DateTime.TryParse(Growth.Str(row["search_ed"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out to) && to < now) return false;
            return true;
        }

        /// <summary>A setting's release condition (search_release_condition): met when the points of its met parts
        /// reach total_point; the part this stand-in knows is "rank" (the player's rank at least validate). No
        /// condition: released.</summary>
        bool SearchReleased(Account a, JsonObject setting)
        {
            JsonObject row = Master.Row("search_release_condition.json", "id", Growth.Str(setting["rel_cond"]));
            if (row == null) return true;
            long points = 0;
            foreach (JsonNode part in Growth.Arr(row["point_table"]))
                if (Growth.Str(part["type"]) == "rank" && a.Rank >= Growth.Num(part["validate"])) points += Growth.Num(part["point"]);
            return points >= Growth.Num(row["total_point"]);
        }

        static bool CountOver(Account a, JsonObject setting)
        {
            long done;
            a.SearchesDone.TryGetValue(Growth.Str(setting["id"]), out done);
            return Growth.Num(setting["cnt_lim"]) > 0 && done >= Growth.Num(setting["cnt_lim"]);
        }

        /// <summary>The search groups in their period, in the form CSearch.CSearchGroup reads. A search's status: 0 it
        /// can start, 1 it can't (not released, count over, or another search of its group is out), 2 out, 3 back
        /// (end passed); the group's is its run's (2 or 3), else 0.</summary>
        JsonObject SearchList(Account a)
        {
            DateTime now = Now();
            var groups = new JsonArray();
            foreach (JsonNode g in Master.Rows("search_group.json")) {
                var group = (JsonObject)g;
                if (!InPeriod(group, now)) continue;
                SearchRun run;
                a.Searches.TryGetValue(Growth.Str(group["id"]), out run);
                var searches = new JsonArray();
                foreach (JsonNode id in Growth.Arr(group["search_id_table"])) {
                    JsonObject setting = Master.Row("search_setting.json", "id", Growth.Str(id));
                    if (setting == null) continue;
                    bool released = SearchReleased(a, setting), over = CountOver(a, setting);
                    var search = new JsonObject {
                        ["id"] = Growth.Str(id), ["release_flag"] = released, ["cnt_lim_flag"] = over, ["end_time"] = "", ["character_pids"] = new JsonArray(),
                    };
                    if (run != null && run.SearchId == Growth.Str(id)) {
                        search["status"] = run.End <= now ? 3 : 2;
                        search["end_time"] = run.End.ToString("yyyy-MM-dd HH:mm:ss");
                        foreach (string p in run.Party) ((JsonArray)search["character_pids"]).Add(p);
                    }
                    else search["status"] = run != null || !released || over ? 1 : 0;
                    searches.Add(search);
                }
                groups.Add(new JsonObject { ["id"] = Growth.Str(group["id"]), ["status"] = run == null ? 0 : run.End <= now ? 3 : 2, ["search"] = searches });
            }
            return new JsonObject { ["search_group"] = groups };
        }

        [Api("/api/search/list")]
        object SearchListApi(Request r) { return SearchList(r.Account); }

        (JsonObject group, JsonObject setting) SearchRows(Request r)
        {
            JsonObject group = Master.Row("search_group.json", "id", r.Str("search_group_id"));
            JsonObject setting = Master.Row("search_setting.json", "id", r.Str("search_id"));
            if (group == null || setting == null || !Growth.Arr(group["search_id_table"]).ToJsonString().Contains("\"" + r.Str("search_id") + "\""))
                throw new ApiError("SRC_404");
            return (group, setting);
        }

        SearchRun OwnRun(Request r)
        {
            SearchRun run;
            if (!r.Account.Searches.TryGetValue(r.Str("search_group_id"), out run) || run.SearchId != r.Str("search_id")) throw new ApiError("SRC_404");
            return run;
        }

        /// <summary>Sends a party (possession ids) out: the search must be startable (status 0) and no member out on
        /// another search; it ends after the setting's time_req on the server's clock.</summary>
        [Api("/api/search/start")]
        object SearchStart(Request r)
        {
            Account a = r.Account;
            var (group, setting) = SearchRows(r);
            if (!InPeriod(group, Now()) || a.Searches.ContainsKey(Growth.Str(group["id"])) || !SearchReleased(a, setting) || CountOver(a, setting))
                throw new ApiError("SRC_403");
            List<string> party = r.Strs("possession_ids");
            if (party.Count == 0) throw new ApiError("SRC_403");
            foreach (string p in party) {
                if (!a.Characters.ContainsKey(p)) throw new ApiError("CHA_404");
                foreach (SearchRun other in a.Searches.Values) if (other.Party.Contains(p)) throw new ApiError("SRC_403");
            }
            TimeSpan time;
            if (!TimeSpan.TryParse(Growth.Str(setting["time_req"]), CultureInfo.InvariantCulture, out time)) time = TimeSpan.Zero;
            a.Searches[Growth.Str(group["id"])] = new SearchRun { SearchId = Growth.Str(setting["id"]), Party = party, End = Now() + time };
            return SearchList(a);
        }

        /// <summary>Shortens the wait to now. Its price is the confirmation dialog's (CSearchConfirmReturn): "ticket",
        /// 2 tickets an hour left and 1 more for up to 30 minutes past it (2 past 30), taken from the group's
        /// event ticket, its limited ticket, then the normal ticket (environment_parameter search_ticket); "stone", 10
        /// stones an hour and 5 (10) the same way, free stones (common, then extra) only: paid ones are never spent.</summary>
        [Api("/api/search/shorten")]
        object SearchShorten(Request r)
        {
            Account a = r.Account;
            var (group, setting) = SearchRows(r);
            SearchRun run = OwnRun(r);
            TimeSpan left = run.End - Now();
            if (left <= TimeSpan.Zero) throw new ApiError("SRC_403");
            long units = left.Hours * 2 + (left.Minutes == 0 ? (left.Seconds > 0 ? 1 : 0) : left.Minutes <= 30 ? 1 : 2);
            var answer = new JsonObject();
            if (r.Str("type") == "stone") {
                long stones = units * 5;
                if (a.GameStones + a.ExtraStones < stones) throw new ApiError("SRC_402");
                long common = Math.Min(a.GameStones, stones);
                a.GameStones -= (int)common;
                a.ExtraStones -= (int)(stones - common);
                answer["stone"] = new JsonObject { ["paid_stones"] = a.PaidStones, ["free_stones"] = a.ExtraStones, ["common_stones"] = a.GameStones };
                answer["ticket"] = new JsonArray();
            }
            else {
                JsonObject normalRow = Master.Row("environment_parameter.json", "id", "search_ticket");
                var kinds = new List<string>();
                foreach (string t in new[] { Growth.Str(group["event_ticket"]), Growth.Str(group["limited_ticket"]), Growth.Str(normalRow?["value"]) })
                    if (t != "") kinds.Add(t);
                long have = 0;
                foreach (string t in kinds) have += a.Item(t);
                if (have < units) throw new ApiError("SRC_402");
                var tickets = new JsonArray();
                long need = units;
                foreach (string t in kinds) {
                    long use = Math.Min(need, a.Item(t));
                    if (use > 0) { a.AddItem(t, -use); need -= use; }
                    tickets.Add(new JsonObject { ["id"] = t, ["number"] = a.Item(t) });
                }
                answer["ticket"] = tickets;
            }
            run.End = Now();
            foreach (var kv in SearchList(a)) answer[kv.Key] = kv.Value?.DeepClone();
            return answer;
        }

        /// <summary>Gives a reward group (item_reward_group): each reward (an item_reward row, keyed as its item) at its
        /// min count, the floor the screens show; OP to the coins, FP to the friend points, others to the items. Each
        /// is added to the answer's list as {id, number}.</summary>
        void GrantRewards(Account a, string groupId, JsonArray answer)
        {
            JsonObject rewardGroup = Master.Row("item_reward_group.json", "id", groupId);
            foreach (JsonNode reward in Growth.Arr(rewardGroup?["rwd_table"])) {
                string id = Growth.Str(reward["rwd"]);
                long n = Growth.Num(reward["min"]);
                JsonObject rewardRow = Master.Row("item_reward.json", "id", id);
                if (rewardRow == null || n <= 0) continue;
                string item = Growth.Str(rewardRow["item_id"]);
                string category = Growth.Str(Master.Row("item_setting.json", "id", item)?["item_cat_slct"]);
                if (category.StartsWith("op")) a.Coins += n;
                else if (category.StartsWith("fp")) a.FriendPoints += n;
                else if (item != "") a.AddItem(item, n);
                answer.Add(new JsonObject { ["id"] = id, ["number"] = n });
            }
        }

        /// <summary>Receives a search whose end has passed (refused before it). The server's rule, taken plainly from
        /// the master data and the result screens: each reward of the setting's reward group (item_reward, then its
        /// item) at its min count (GrantRewards); each member gets int_rwd_min intimacy exp (and the rewards of the
        /// intimacy levels it reaches) and, as character exp, the search's time in minutes (CSearchResultLevelUp shows
        /// the level it reaches).</summary>
        [Api("/api/search/receive")]
        object SearchReceive(Request r)
        {
            Account a = r.Account;
            var (group, setting) = SearchRows(r);
            SearchRun run = OwnRun(r);
            if (Now() < run.End) throw new ApiError("SRC_401");
            var items = new JsonArray();
            GrantRewards(a, Growth.Str(setting["rwd_gr_id"]), items);
            TimeSpan time;
            if (!TimeSpan.TryParse(Growth.Str(setting["time_req"]), CultureInfo.InvariantCulture, out time)) time = TimeSpan.Zero;
            var characters = new JsonArray();
            foreach (string p in run.Party) {
                JsonObject ch;
                if (!a.Characters.TryGetValue(p, out ch)) continue;
                Growth.AddIntimacy(Master, ch, 0);   // its level as the rule counts its exp (a new record holds 0), as a quest's
                var before = ch.DeepClone();
                long from = Growth.AddIntimacy(Master, ch, Growth.Num(setting["int_rwd_min"]));
                // each intimacy level reached gives its reward group (the character's int_reward_table, level 1 first),
                // as the character detail's intimacy rewards show them
                JsonObject data = Master.Row("character.json", "id", Growth.Str(ch["character_id"])) ?? Master.Row("heroine.json", "id", Growth.Str(ch["character_id"]));
                for (long level = from + 1; level <= Growth.Num(ch["intimacy"]); level++) {
                    JsonArray table = Growth.Arr(data?["int_reward_table"]);
                    if (level - 1 < table.Count) GrantRewards(a, Growth.Str(table[(int)(level - 1)]), items);
                }
                Growth.AddExp(Master, ch, (long)time.TotalMinutes);
                characters.Add(new JsonObject { ["before"] = before, ["after"] = ch.DeepClone() });
            }
            a.Searches.Remove(Growth.Str(group["id"]));
            long done;
            a.SearchesDone.TryGetValue(Growth.Str(setting["id"]), out done);
            a.SearchesDone[Growth.Str(setting["id"])] = done + 1;
            JsonObject answer = SearchList(a);
            answer["item"] = items;
            answer["characters"] = characters;
            return answer;
        }
    }
}
