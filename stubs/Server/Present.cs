// Stand-in for the game's server (see StandInServer.cs): the present box (/api/present/list, /api/present/receive)
// and the granting of reward groups (item_reward_group.json -> item_reward.json) that presents, missions and serial
// codes share. The real server's delivery rules are not known: the plainest rule the game's display implies is taken.
//  - The total-login rewards are delivered to the present box: on each present list, each login_bonus_total row whose
//    day count (interval) the account's total login days have reached, and that was not yet sent, adds one present per
//    reward of its groups. (The daily login bonus, login_bonus_normal through login_bonus_group, is given straight to
//    the possessions by LoginBonus.cs; no login_bonus_group row names login_bonus_total, so nothing is given twice.)
//  - Serial code rewards are delivered to the present box too (SerialCodeReceiveDlg offers the box as the next step).
//  - A present received goes to the possessions and to the history; none is rejected (no possession limit is kept).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Presents not yet received, in the form /api/present/list answers them.</summary>
        public readonly List<JsonObject> Presents = new List<JsonObject>();
        /// <summary>Presents received (present_history).</summary>
        public readonly List<JsonObject> PresentHistory = new List<JsonObject>();
        /// <summary>login_bonus_total rows already sent to the present box.</summary>
        public readonly HashSet<string> LoginTotalSent = new HashSet<string>();
        long m_NextPresent;
        public string NewPresentId() { return PlayerId + "-present-" + (++m_NextPresent); }
    }

    public sealed partial class StandInServer
    {
        /// <summary>The constant rewards of a reward group (rate 100%, min == max), as (item_reward row, count).</summary>
        List<(JsonObject reward, long count)> Rewards(string groupId)
        {
            var list = new List<(JsonObject, long)>();
            JsonObject group = Master.Row("item_reward_group.json", "id", groupId);
            if (group == null || !(group["rwd_table"] is JsonArray table)) return list;
            foreach (JsonNode n in table) {
                if (!(n is JsonObject e)) continue;
                long min = Num(e, "min"), max = Num(e, "max");
                if (Num(e, "rate") != 10000 || min != max) continue;
                JsonObject reward = Master.Row("item_reward.json", "id", Str(e, "rwd"));
                if (reward != null) list.Add((reward, min));
            }
            return list;
        }

        /// <summary>The present kind and id of an item_reward row, as CPresentBox's Present reads them; null for a
        /// kind the stand-in does not grant (characters and fragments are the character and fragment areas' forms).</summary>
        static (string kind, string id)? PresentKind(JsonObject reward)
        {
            if (Str(reward, "item_id") != "") return ("item", Str(reward, "item_id"));
            if (Str(reward, "illusion_stone_id") != "") return ("stone", Str(reward, "illusion_stone_id"));
            return null;
        }

        /// <summary>Gives one reward to the account's possessions: items by id (OP, op_id, to the coins), illusion stones as free stones.</summary>
        void Grant(Account a, string kind, string id, long count)
        {
            if (kind == "stone") a.GameStones += (int)count;
            else if (ShopCurrencyKind(id) == "op") a.Coins += count;
            else a.AddItem(id, count);
        }

        /// <summary>Sends a reward group's rewards to the account's present box, with the description shown.</summary>
        void SendPresents(Account a, string groupId, string description)
        {
            foreach (var (reward, count) in Rewards(groupId)) {
                var kind = PresentKind(reward);
                if (kind == null) continue;
                a.Presents.Add(new JsonObject {
                    ["possession_id"] = a.NewPresentId(),
                    ["present_kind"] = kind.Value.kind,
                    ["present_id"] = kind.Value.id,
                    ["present_num"] = count,
                    ["description"] = description,
                    ["start_str"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
                    ["end_str"] = "",
                });
            }
        }

        /// <summary>Total-login rewards reached and not yet sent (login_bonus_total: interval = total login days).</summary>
        void SendLoginTotal(Account a)
        {
            foreach (JsonNode n in Master.Rows("login_bonus_total.json")) {
                if (!(n is JsonObject row) || Num(row, "interval") > a.LoginTotalDays || !a.LoginTotalSent.Add(Str(row, "id"))) continue;
                if (!(row["rwd_gr_id_table"] is JsonArray groups)) continue;
                foreach (JsonNode g in groups) {
                    JsonObject group = Master.Row("item_reward_group.json", "id", g.ToString());
                    SendPresents(a, g.ToString(), group == null ? "" : Str(group, "name"));
                }
            }
        }

        JsonObject PresentAnswer(Account a)
        {
            var box = new JsonArray();
            foreach (JsonObject p in a.Presents) box.Add(p.DeepClone());
            var history = new JsonArray();
            foreach (JsonObject p in a.PresentHistory) history.Add(p.DeepClone());
            return new JsonObject { ["present_box"] = box, ["present_history"] = history };
        }

        [Api("/api/present/list")]
        object PresentList(Request r)
        {
            SendLoginTotal(r.Account);
            return PresentAnswer(r.Account);
        }

        /// <summary>Receives the presents named by possession_id: each goes to the possessions and the history.</summary>
        [Api("/api/present/receive")]
        object PresentReceive(Request r)
        {
            Account a = r.Account;
            var received = new JsonArray();
            foreach (string id in r.Strs("possession_id")) {
                JsonObject p = a.Presents.Find(x => Str(x, "possession_id") == id);
                if (p == null) continue;
                a.Presents.Remove(p);
                Grant(a, Str(p, "present_kind"), Str(p, "present_id"), Num(p, "present_num"));
                p["received_str"] = Now().ToString("yyyy-MM-dd HH:mm:ss");
                a.PresentHistory.Add(p);
                received.Add(p.DeepClone());
            }
            JsonObject answer = PresentAnswer(a);
            answer["received_present"] = received;
            answer["rejected_present"] = new JsonArray();
            return answer;
        }
    }
}
