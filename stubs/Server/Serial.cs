// Stand-in for the game's server (see StandInServer.cs): serial codes (/api/serial/list, /api/serial/receive).
// The codes themselves live only on the server: the stand-in's own list is below, each code naming a row of
// serial_code_detail.json. A code gives its reward group (serial_code_rwd_id) to the present box (the receive dialog
// sends the player there) as many times a player as pl_max_cnt allows (at least once) and, over all players, as
// scode_max_cnt allows (0: no limit). An unknown code, a used-up code or one outside its chg_sd..chg_ed window is
// refused the way the game reads a refusal: status "ERROR" and no reward.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Serial codes used, by serial_code_detail id: times.</summary>
        public readonly Dictionary<string, int> SerialUsed = new Dictionary<string, int>();
    }

    public sealed partial class StandInServer
    {
        /// <summary>The stand-in's serial codes (16 characters, as the game's input asks): code -> serial_code_detail id.</summary>
        public static readonly Dictionary<string, string> SerialCodes = new Dictionary<string, string> {
            { "GALVAREXWELCOME1", "serial_welcome_01" },
            { "GALVAREXREBUILD1", "serial_rebuild_01" },
        };

        /// <summary>Times each code was used over all players, by serial_code_detail id.</summary>
        readonly Dictionary<string, int> m_SerialUsed = new Dictionary<string, int>();

        bool Within(JsonObject row, string from, string to)
        {
            DateTime t, now = Now();
            if (DateTime.TryParseExact(Str(row, from), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) && now < t) return false;
            if (DateTime.TryParseExact(Str(row, to), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) && now > t) return false;
            return true;
        }

        /// <summary>The groups shown now (disp_sd..disp_ed), each with its codes and whether this player used them.</summary>
        [Api("/api/serial/list")]
        object SerialList(Request r)
        {
            var groups = new JsonArray();
            foreach (JsonNode g in Master.Rows("serial_code_group.json")) {
                if (!(g is JsonObject group) || !Within(group, "disp_sd", "disp_ed")) continue;
                var details = new JsonArray();
                foreach (JsonObject detail in Master.Where("serial_code_detail.json", "serial_code_group_id", Str(group, "id"))) {
                    if (!Within(detail, "disp_sd", "disp_ed")) continue;
                    details.Add(new JsonObject { ["id"] = Str(detail, "id"), ["received_flag"] = r.Account.SerialUsed.ContainsKey(Str(detail, "id")) });
                }
                groups.Add(new JsonObject { ["id"] = Str(group, "id"), ["serial_detail"] = details });
            }
            return new JsonObject { ["serial_group"] = groups };
        }

        [Api("/api/serial/receive")]
        object SerialReceive(Request r)
        {
            Account a = r.Account;
            var refused = new JsonObject { ["status"] = "ERROR", ["reward"] = new JsonArray() };
            string id;
            if (!SerialCodes.TryGetValue(r.Str("serial_code").ToUpperInvariant(), out id)) return refused;
            JsonObject detail = Master.Row("serial_code_detail.json", "id", id);
            if (detail == null || !Within(detail, "chg_sd", "chg_ed")) return refused;
            int mine, all;
            a.SerialUsed.TryGetValue(id, out mine);
            m_SerialUsed.TryGetValue(id, out all);
            if (mine >= Math.Max(1, Num(detail, "pl_max_cnt"))) return refused;
            if (Num(detail, "scode_max_cnt") > 0 && all >= Num(detail, "scode_max_cnt")) return refused;
            a.SerialUsed[id] = mine + 1;
            m_SerialUsed[id] = all + 1;
            string group = Str(detail, "serial_code_rwd_id");
            SendPresents(a, group, Str(detail, "serial_code_title"));
            var rewards = new JsonArray();
            foreach (var (reward, count) in Rewards(group)) rewards.Add(new JsonObject { ["id"] = Str(reward, "id"), ["number"] = count });
            return new JsonObject { ["status"] = "OK", ["reward"] = rewards };
        }
    }
}
