// Stand-in for the game's server (see StandInServer.cs): the login bonus. A server day starts at
// environment_parameter daily_start_time (04:00 where the table has none), as the game's own day line does. The first
// /api/loginbonus/get of a day counts the login (total and continuous days) and, for each login_bonus_group row open
// that day (lb_sd..lb_ed), gives the next day's rewards of its login_bonus_normal / login_bonus_total row: each
// item_reward_group reward with a fixed amount (rate 10000, min = max). Rewards that are items go to the account's
// items; a repeating group ("rpt": "rep") starts over after its last day. Later calls that day answer no bonus.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>The server day a time falls in (yyyy-MM-dd of the day's start).</summary>
        string ServerDay(DateTime t)
        {
            TimeSpan start;
            JsonObject row = Master.Row("environment_parameter.json", "id", "daily_start_time");
            if (row == null || !TimeSpan.TryParse(row["value"]?.ToString(), out start)) start = new TimeSpan(4, 0, 0);
            return (t - start).ToString("yyyy-MM-dd");
        }

        static bool Open(JsonObject group, DateTime now)
        {
            DateTime t;
            string sd = group["lb_sd"]?.ToString(), ed = group["lb_ed"]?.ToString();
            if (!string.IsNullOrEmpty(sd) && DateTime.TryParse(sd, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) && now < t) return false;
            if (!string.IsNullOrEmpty(ed) && DateTime.TryParse(ed, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) && now > t) return false;
            return true;
        }

        /// <summary>Gives the fixed rewards of an item_reward_group row to the account.</summary>
        public void GiveRewardGroup(Account a, string groupId)
        {
            JsonObject group = Master.Row("item_reward_group.json", "id", groupId);
            if (!(group?["rwd_table"] is JsonArray rewards)) return;
            foreach (JsonNode n in rewards) {
                if (!(n is JsonObject rw) || Int(rw, "rate") != 10000 || Int(rw, "min") != Int(rw, "max")) continue;
                JsonObject reward = Master.Row("item_reward.json", "id", rw["rwd"]?.ToString());
                string item = reward?["item_id"]?.ToString();
                if (!string.IsNullOrEmpty(item)) a.AddItem(item, Int(rw, "max"));
            }
        }

        [Api("/api/loginbonus/get")]
        object LoginBonusGet(Request r)
        {
            Account a = r.Account;
            DateTime now = Now();
            string today = ServerDay(now);
            var list = new JsonArray();
            if (a.LoginBonusDays.Count == 0 || a.LoginBonusDays[a.LoginBonusDays.Count - 1] != today) {
                string yesterday = ServerDay(now.AddDays(-1));
                bool continued = a.LoginBonusDays.Count > 0 && a.LoginBonusDays[a.LoginBonusDays.Count - 1] == yesterday;
                a.LoginContinuousDays = continued ? a.LoginContinuousDays + 1 : 1;
                a.LoginTotalDays++;
                a.LoginBonusDays.Add(today);
                a.LastLogin = now;
                foreach (JsonNode n in Master.Rows("login_bonus_group.json")) {
                    if (!(n is JsonObject group) || !Open(group, now)) continue;
                    string table = group["lb_relation"]?.ToString() + ".json";
                    JsonObject days = Master.Row(table, "id", group["lb_reward"]?.ToString());
                    if (!(days?["rwd_gr_id_table"] is JsonArray rewards) || rewards.Count == 0) continue;
                    string id = group["id"].ToString();
                    int got;
                    a.LoginBonusProgress.TryGetValue(id, out got);
                    if (got >= rewards.Count) {
                        if (group["rpt"]?.ToString() != "rep") continue;
                        got = 0;
                    }
                    GiveRewardGroup(a, rewards[got].ToString());
                    a.LoginBonusProgress[id] = got + 1;
                    list.Add(new JsonObject { ["id"] = id, ["index"] = got, ["login_days"] = a.LoginTotalDays });
                }
            }
            return new JsonObject { ["login_bonus"] = list };
        }
    }

    public sealed partial class Account
    {
        public readonly System.Collections.Generic.Dictionary<string, int> LoginBonusProgress = new System.Collections.Generic.Dictionary<string, int>();   // login_bonus_group id -> days given
    }
}
