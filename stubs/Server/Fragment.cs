// Stand-in for the game's server (see StandInServer.cs): the fragment area. Enhancement with other fragments,
// protection and sale. A fragment is a record in the form the game's CFragments.CParameter reads; FragmentDerive works
// out its level cap and stats from its exp and release and the master data (fragment, fragment_rarity, fragment_exp),
// as the enhancement screen's preview does (CEnhancementFragments.CParameter).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Fills a fragment record's fragm_lv (the highest level whose fragment_exp entry the exp reaches, up
        /// to the release's cap; exp past the cap is dropped, as CEnhancementFragments.AddExp does), fragm_lvmax,
        /// fragm_release_max, fragm_cost and the five stats (from the row's min to its max along the levels).</summary>
        public void FragmentDerive(JsonObject f)
        {
            JsonObject data = Master.Row("fragment.json", "id", Growth.Str(f["fragm_id"]));
            if (data == null) return;
            JsonObject rarity = Master.Row("fragment_rarity.json", "id", Growth.Str(data["fragm_rarity"])) ?? new JsonObject();
            JsonArray caps = Growth.Arr(rarity["fr_max_level_table"]);
            long releaseMax = Math.Max(0, caps.Count - 1);
            long release = Math.Min(Growth.Num(f["fragm_release"]), releaseMax);
            long cap = Math.Max(1, Growth.At(caps, release));
            long lastCap = Math.Max(1, Growth.At(caps, releaseMax));
            JsonArray table = Growth.Arr((Master.Row("fragment_exp.json", "id", Growth.Str(data["exp_id"])) ?? new JsonObject())["fragm_exp_table"]);
            long exp = Growth.Num(f["fragm_exp"]);
            long lv = 1;
            while (lv < cap && lv < table.Count && Growth.Num(table[(int)lv]) <= exp) lv++;
            if (lv == cap && lv <= table.Count && (lv == table.Count || exp >= Growth.Num(table[(int)lv]))) exp = Growth.Num(table[(int)lv - 1]);
            f["fragm_exp"] = exp;
            f["fragm_lv"] = lv;
            f["fragm_lvmax"] = cap;
            f["fragm_release"] = release;
            f["fragm_release_max"] = releaseMax;
            f["fragm_cost"] = Growth.Num(rarity["fragm_cost"]);
            foreach (string s in Growth.Stats) {
                float min = Growth.Num(data[s + "_min"]), max = Growth.Num(data[s + "_max"]);
                f[s] = (long)(lastCap <= 1 ? min : min + (max - min) / (lastCap - 1) * (lv - 1));
            }
        }

        JsonObject OwnFragment(Account a, string possessionId)
        {
            JsonObject f;
            if (!a.Fragments.TryGetValue(possessionId ?? "", out f)) throw new ApiError("FRG_404");
            FragmentDerive(f);
            return f;
        }

        JsonObject FragmentRarity(JsonObject f)
        {
            JsonObject data = Master.Row("fragment.json", "id", Growth.Str(f["fragm_id"])) ?? new JsonObject();
            return Master.Row("fragment_rarity.json", "id", Growth.Str(data["fragm_rarity"])) ?? new JsonObject();
        }

        /// <summary>A protected fragment can't be used up (as a material or by sale), nor an equipped one sold (CFragmentSellList
        /// refuses it itself); an equipped material is taken, as the enhancement's warning says (CFragmentEnhancement).</summary>
        static void RefuseUse(JsonObject f, bool sale)
        {
            if (Growth.Num(f["prtc_flag"]) != 0) throw new ApiError("FRG_401");
            if (sale && (f["fragm_equip"]?.ToString() == "true" || f["support_equip"]?.ToString() == "true")) throw new ApiError("FRG_402");
        }

        /// <summary>Enhancement: the materials (other fragments) are used up, an equipped one taken off the party slots and
        /// support sets that hold it. The server's rule, taken plainly from the
        /// screen's preview (CFragmentEnhancement): each material gives its rarity's basic_exp, 10 a level past 1, and
        /// its own exp; a material of the same fragment adds its release + 1 to the release (up to the max); the cost is
        /// (basic_exp + level × rein_cost_lv_com) × the number of materials, with the rarity and level of the target,
        /// or of the highest-level same fragment above it. Always "success": no odds here.</summary>
        [Api("/api/fragment/reinforce")]
        object FragmentReinforce(Request r)
        {
            Account a = r.Account;
            JsonObject target = OwnFragment(a, r.Str("fragment"));
            List<string> ids = r.Strs("materials");
            if (ids.Count == 0) throw new ApiError("FRG_403");
            var materials = new List<JsonObject>();
            foreach (string id in new HashSet<string>(ids)) {
                if (id == r.Str("fragment")) throw new ApiError("FRG_403");
                JsonObject m = OwnFragment(a, id);
                RefuseUse(m, false);
                materials.Add(m);
            }
            long exp = 0, release = 0;
            JsonObject costFrom = target;
            foreach (JsonObject m in materials) {
                exp += Growth.Num(FragmentRarity(m)["basic_exp"]) + Growth.Num(m["fragm_lv"]) * 10 - 10 + Growth.Num(m["fragm_exp"]);
                if (Growth.Str(m["fragm_id"]) == Growth.Str(target["fragm_id"]) && Growth.Num(target["fragm_release"]) < Growth.Num(target["fragm_release_max"])) {
                    release += Growth.Num(m["fragm_release"]) + 1;
                    if (Growth.Num(m["fragm_lv"]) > Growth.Num(costFrom["fragm_lv"])) costFrom = m;
                }
            }
            JsonObject costRarity = FragmentRarity(costFrom);
            long coins = (Growth.Num(costRarity["basic_exp"]) + Growth.Num(costFrom["fragm_lv"]) * Growth.Num(costRarity["rein_cost_lv_com"])) * materials.Count;
            if (a.Coins < coins) throw new ApiError("CHA_402");
            a.Coins -= coins;
            var before = (JsonObject)target.DeepClone();
            foreach (JsonObject m in materials) {
                string id = Growth.Str(m["possession_id"]);
                a.Fragments.Remove(id);
                foreach (var p in a.Parties)
                    foreach (JsonNode slot in p.Value["formation"] as JsonArray ?? new JsonArray())
                        if (Str(slot, "frg_poss_id") == id) slot["frg_poss_id"] = "";
                foreach (JsonNode set in a.SupportDecks ?? new JsonArray())
                    foreach (var slot in set["deck"] as JsonObject ?? new JsonObject())
                        if (Str(slot.Value, "fragment") == id) slot.Value["fragment"] = "";
            }
            target["fragm_release"] = Math.Min(Growth.Num(target["fragm_release_max"]), Growth.Num(target["fragm_release"]) + release);
            target["fragm_exp"] = Growth.Num(target["fragm_exp"]) + exp;
            FragmentDerive(target);
            return new JsonObject { ["success"] = "success", ["before"] = before, ["after"] = target.DeepClone() };
        }

        /// <summary>Protection on (locks) and off (unlocks); answers the changed fragments' protection.</summary>
        [Api("/api/fragment/protect")]
        object FragmentProtect(Request r)
        {
            var changed = new JsonArray();
            foreach (var (key, flag) in new[] { ("locks", 1), ("unlocks", 0) })
                foreach (string id in r.Strs(key)) {
                    JsonObject f = OwnFragment(r.Account, id);
                    f["prtc_flag"] = flag;
                    changed.Add(new JsonObject { ["possession_id"] = id, ["prtc_flag"] = flag });
                }
            return new JsonObject { ["fragments"] = changed };
        }

        /// <summary>Sale: each fragment goes, for its rarity's reward group (item_reward_group): each reward's item at
        /// its min count, the floor the sale dialog shows (CFragmentSellSelect); OP (mat01000001) goes to the coins,
        /// other items to the items. A protected or equipped fragment refuses the whole sale.</summary>
        [Api("/api/fragment/sale")]
        object FragmentSale(Request r)
        {
            Account a = r.Account;
            var sold = new List<JsonObject>();
            foreach (string id in new HashSet<string>(r.Strs("fragments"))) {
                JsonObject f = OwnFragment(a, id);
                RefuseUse(f, true);
                sold.Add(f);
            }
            if (sold.Count == 0) throw new ApiError("FRG_403");
            var sales = new JsonArray();
            foreach (JsonObject f in sold) {
                var rewards = new JsonArray();
                JsonObject group = Master.Row("item_reward_group.json", "id", Growth.Str(FragmentRarity(f)["reward_group_id"]));
                foreach (JsonNode reward in Growth.Arr(group?["rwd_table"])) {
                    string item = Growth.Str(reward["rwd"]);
                    long n = Growth.Num(reward["min"]);
                    if (item == "" || n <= 0) continue;
                    if (item == "mat01000001") a.Coins += n; else a.AddItem(item, n);
                    rewards.Add(new JsonObject { ["reward_id"] = item, ["reward_num"] = n, ["reward_kind"] = "item" });
                }
                a.Fragments.Remove(Growth.Str(f["possession_id"]));
                sales.Add(new JsonObject { ["possession_id"] = Growth.Str(f["possession_id"]), ["rewards"] = rewards });
            }
            return new JsonObject { ["sales"] = sales };
        }
    }
}
