// Stand-in for the game's server (see StandInServer.cs): the gacha. Its list (/api/gacha/list and the event's
// /api/event/gacha/list), the odds (/api/gacha/odd), a draw of a normal gacha (/api/gacha/exec) and of a step-up one
// (/api/gacha/stepup/common), the box gacha of an event (/api/gacha/stepup/box) and its reset (/api/gacha/stepup/reset),
// all from the gacha_* master tables and the account's state.
// The draw's rule lives only on the real server; the plainest rule the master data and the odds screen imply is taken:
// a draw picks a category of the gacha_common row (cat_slct_table, by cat_prob; the last cf_num draws of a cf_cnt-draw
// pick from cf_cat_slct_table instead), then one entry of that category's gacha_common_item row by its weight. The
// random is the stand-in's own, seeded (GachaRandom), so a run repeats. A group with an op_cond / cl_cond tutorial step is
// listed from the account's holding the first until it holds the second (gg_tutorial: from "tutorial_battle02_adv_after",
// where CHome.CheckGachaTutorial starts Home's gacha guide, to "tutorial_gacha", registered with the tutorial draw).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Draws made per gacha button: "gacha_common_id/index" -> times.</summary>
        public readonly Dictionary<string, int> GachaDrawn = new Dictionary<string, int>();
        /// <summary>The step a step-up gacha stands at: gacha_step_up id -> index into its table.</summary>
        public readonly Dictionary<string, int> GachaStep = new Dictionary<string, int>();
        /// <summary>What is left in a box gacha's current box: gacha_step_up id -> "pack/item" -> remain.</summary>
        public readonly Dictionary<string, Dictionary<string, int>> GachaBox = new Dictionary<string, Dictionary<string, int>>();
    }

    public sealed partial class StandInServer
    {
        /// <summary>The random every draw takes; a test may seed it anew.</summary>
        public Random GachaRandom = new Random(16);

        /// <summary>A row's date field; empty means no bound.</summary>
        static DateTime GachaDate(JsonObject row, string key, DateTime fallback)
        {
            DateTime d;
            string s = row[key]?.ToString() ?? "";
            return DateTime.TryParseExact(s.Replace("/", "-").Replace("_", " "), "yyyy-MM-dd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d) ? d : fallback;
        }

        bool GachaOpen(JsonObject row, string start, string end)
        {
            DateTime now = Now();
            return GachaDate(row, start, DateTime.MinValue) <= now && now <= GachaDate(row, end, DateTime.MaxValue);
        }

        // ============================================================ list
        [Api("/api/gacha/list")]
        object GachaList(Request r) { return new JsonObject { ["gachas"] = GachaGroups(r.Account, false) }; }

        /// <summary>Each open group (gacha_sd..gacha_ed) as CGachaMenu.SetGachaListResponse reads it: its common gachas
        /// with one executable flag and one gacha_cnt_table index per button (a button is spent once drawn lim_cnt
        /// times), its step-ups at their current step, and, for a box step-up, the box's contents.</summary>
        JsonArray GachaGroups(Account a, bool events)
        {
            var list = new JsonArray();
            foreach (JsonNode node in Master.Rows("gacha_group.json")) {
                var g = (JsonObject)node;
                if (events == string.IsNullOrEmpty(g["event_id"]?.ToString())) continue;
                if (events && !EventOpen(g["event_id"].ToString())) continue;
                if (!GachaOpen(g, "gacha_sd", "gacha_ed")) continue;
                string open = g["op_cond"]?.ToString() ?? "";
                if ((open != "" && !a.Tutorials.Contains(open)) || a.Tutorials.Contains(g["cl_cond"]?.ToString() ?? "")) continue;
                var commons = new JsonArray();
                foreach (string id in Strs(g, "gacha_common_table")) {
                    var c = Master.Row("gacha_common.json", "id", id);
                    if (c == null) continue;
                    var exec = new JsonArray();
                    var index = new JsonArray();
                    int n = (c["gacha_cnt_table"] as JsonArray)?.Count ?? 0;
                    for (int i = 0; i < n; i++) {
                        exec.Add(GachaButtonOpen(a, c, i));
                        index.Add(i);
                    }
                    commons.Add(new JsonObject { ["id"] = id, ["executable"] = exec, ["index"] = index });
                }
                var steps = new JsonArray();
                foreach (string id in Strs(g, "gacha_step_up_table")) {
                    var s = Master.Row("gacha_step_up.json", "id", id);
                    if (s == null) continue;
                    int step = GachaStepOf(a, id);
                    var entry = new JsonObject { ["id"] = id, ["index"] = step, ["executable"] = GachaStepOpen(s, step) };
                    if (((s["gacha_box_table"] as JsonArray)?.Count ?? 0) > 0) {
                        var box = GachaBoxOf(a, s, step);
                        entry["main_items"] = GachaBoxItems(box, GachaBoxRow(s, step), "main_rwd_slct_table");
                        entry["common_items"] = GachaBoxItems(box, GachaBoxRow(s, step), "rwd_slct_table");
                    }
                    steps.Add(entry);
                }
                list.Add(new JsonObject {
                    ["gacha_gr_id"] = g["id"].ToString(), ["executable"] = true,
                    ["gacha_common"] = commons, ["gacha_step_up"] = steps,
                });
            }
            return list;
        }

        bool GachaButtonOpen(Account a, JsonObject common, int index)
        {
            var button = (common["gacha_cnt_table"] as JsonArray)?[index];
            int limit = Int(button, "lim_cnt");
            int drawn;
            a.GachaDrawn.TryGetValue(common["id"] + "/" + index, out drawn);
            return limit <= 0 || drawn < limit;
        }

        int GachaStepOf(Account a, string stepUpId) { int s; return a.GachaStep.TryGetValue(stepUpId, out s) ? s : 0; }

        /// <summary>A step past the last of a step-up without loop is spent.</summary>
        static bool GachaStepOpen(JsonObject stepUp, int step)
        {
            int n = Math.Max((stepUp["gacha_common_table"] as JsonArray)?.Count ?? 0, (stepUp["gacha_box_table"] as JsonArray)?.Count ?? 0);
            return step < n;
        }

        // ============================================================ odds
        /// <summary>The odds as CGachaProbability reads them: each entry's chance, its category's cat_prob times its share of
        /// the category's weight, as a percent string; pickup_chara_table / pickup_fragment_table entries listed as pickup.</summary>
        [Api("/api/gacha/odd")]
        object GachaOdd(Request r)
        {
            var c = Master.Row("gacha_common.json", "id", r.Str("gacha_common_id"));
            if (c == null) throw new ApiError("GAC_404");
            var answer = new JsonObject { ["common"] = GachaOdds(c, "cat_slct_table", "cat_slct", "cat_prob") };
            if (((c["cf_cat_slct_table"] as JsonArray)?.Count ?? 0) > 0)
                answer["confirm"] = GachaOdds(c, "cf_cat_slct_table", "cf_cat_slct", "cf_cat_prob");
            return answer;
        }

        JsonObject GachaOdds(JsonObject common, string table, string select, string prob)
        {
            var pickups = new HashSet<string>(Strs(common, "pickup_chara_table"));
            pickups.UnionWith(Strs(common, "pickup_fragment_table"));
            var pickup = new JsonObject { ["character"] = new JsonArray(), ["fragment"] = new JsonArray() };
            var normal = new JsonObject { ["character"] = new JsonArray(), ["fragment"] = new JsonArray(), ["item"] = new JsonArray() };
            foreach (JsonNode cat in common[table] as JsonArray ?? new JsonArray()) {
                var pool = Master.Row("gacha_common_item.json", "id", cat[select]?.ToString() ?? "");
                if (pool == null) continue;
                double catProb = Int(cat, prob) / 100.0;   // ten-thousandths -> percent
                long total = 0;
                foreach (JsonNode e in pool["item_id_table"] as JsonArray ?? new JsonArray()) total += Int(e, "weight");
                string kind = GachaKind(pool);
                foreach (JsonNode e in pool["item_id_table"] as JsonArray ?? new JsonArray()) {
                    string id = e["item_id"].ToString();
                    var line = new JsonObject { ["id"] = id, ["prob"] = (catProb * Int(e, "weight") / Math.Max(1, total)).ToString("0.000") + "%" };
                    var into = pickups.Contains(id) && kind != "item" ? pickup : normal;
                    ((JsonArray)into[kind]).Add(line);
                }
            }
            return new JsonObject { ["pickup"] = pickup, ["normal"] = normal };
        }

        /// <summary>character, fragment or item, from the pool's category (cr*, fr*, ir*).</summary>
        static string GachaKind(JsonObject pool)
        {
            string cat = pool["category"]?.ToString() ?? "";
            return cat.StartsWith("c") ? "character" : cat.StartsWith("f") ? "fragment" : "item";
        }

        // ============================================================ draws
        /// <summary>A draw of one button of a normal gacha: the price taken (see GachaPay), gacha_cnt prizes drawn.</summary>
        [Api("/api/gacha/exec")]
        object GachaExec(Request r)
        {
            var g = Master.Row("gacha_group.json", "id", r.Str("gacha_gr_id"));
            string id = r.Str("gacha_common_id");
            if (g == null || !Strs(g, "gacha_common_table").Contains(id) || !GachaOpen(g, "gacha_sd", "gacha_ed")) throw new ApiError("GAC_404");
            var c = Master.Row("gacha_common.json", "id", id);
            int index = r.Int("index");
            var buttons = c?["gacha_cnt_table"] as JsonArray;
            if (buttons == null || index < 0 || index >= buttons.Count) throw new ApiError("GAC_404");
            if (!GachaButtonOpen(r.Account, c, index)) throw new ApiError("GAC_402");
            GachaPay(r.Account, c, (JsonObject)buttons[index]);
            string key = id + "/" + index;
            int drawn;
            r.Account.GachaDrawn.TryGetValue(key, out drawn);
            r.Account.GachaDrawn[key] = drawn + 1;
            return GachaDraw(r.Account, c, Int(buttons[index], "gacha_cnt"));
        }

        /// <summary>A draw of a step-up gacha's current step: the step's gacha_common row's first button, then the step
        /// advances (after the last: back to the first with loop_flag, stays with self_loop_flag, else spent).</summary>
        [Api("/api/gacha/stepup/common")]
        object GachaStepUpCommon(Request r)
        {
            var s = GachaStepUpOf(r);
            int step = GachaStepOf(r.Account, s["id"].ToString());
            var steps = s["gacha_common_table"] as JsonArray ?? new JsonArray();
            if (r.Int("index") != step || step >= steps.Count) throw new ApiError("GAC_402");
            var c = Master.Row("gacha_common.json", "id", steps[step]["gacha_common"]?.ToString() ?? "");
            var button = (c?["gacha_cnt_table"] as JsonArray)?[0] as JsonObject;
            if (button == null) throw new ApiError("GAC_404");
            GachaPay(r.Account, c, button);
            r.Account.GachaStep[s["id"].ToString()] = GachaNextStep(steps, step);
            return GachaDraw(r.Account, c, Int(button, "gacha_cnt"));
        }

        JsonObject GachaStepUpOf(Request r)
        {
            var g = Master.Row("gacha_group.json", "id", r.Str("gacha_gr_id"));
            string id = r.Str("gacha_step_up_id");
            if (g == null || !Strs(g, "gacha_step_up_table").Contains(id) || !GachaOpen(g, "gacha_sd", "gacha_ed")) throw new ApiError("GAC_404");
            return Master.Row("gacha_step_up.json", "id", id) ?? throw new ApiError("GAC_404");
        }

        static int GachaNextStep(JsonArray steps, int step)
        {
            switch (steps[step]["select_flag"]?.ToString()) {
                case "loop_flag": return step + 1 < steps.Count ? step + 1 : 0;
                case "self_loop_flag": return step;
                default: return step + 1;
            }
        }

        /// <summary>Takes a button's price from the state, or refuses with GAC_401 when short, as CGachaButton.IsEnough and
        /// the confirm popup count it. ills: any stones; fills: free stones; pills: paid stones only; fp: friend points; op:
        /// coins; item: ccy_id items; none: nothing. A 1-draw of a gacha with a ticket (gacha_tix) takes tix_num tickets
        /// instead when the player holds them, as the game's button shows (CGachaButton.GetPrefab).</summary>
        void GachaPay(Account a, JsonObject common, JsonObject button)
        {
            string ticket = common["gacha_tix"]?.ToString() ?? "";
            string set = button["ccy_set"]?.ToString() ?? "";
            int price = Int(button, "price");
            int tickets = Int(button, "tix_num");
            if (ticket != "" && (set == "none" || (set == "ills" && Int(button, "gacha_cnt") == 1 && a.Item(ticket) >= tickets))) {
                if (a.Item(ticket) < tickets) throw new ApiError("GAC_401");
                a.AddItem(ticket, -tickets);
                return;
            }
            switch (set) {
                case "ills":    // any stones, as the confirm shows them spent: extra, then game, then paid
                case "fills":   // free stones only: extra, then game
                    int paid = set == "ills" ? a.PaidStones : 0;
                    if (a.ExtraStones + a.GameStones + paid < price) throw new ApiError("GAC_401");
                    int fromExtra = Math.Min(a.ExtraStones, price);
                    int fromGame = Math.Min(a.GameStones, price - fromExtra);
                    a.ExtraStones -= fromExtra;
                    a.GameStones -= fromGame;
                    a.PaidStones -= price - fromExtra - fromGame;
                    break;
                case "pills":   // paid stones only (granted by nothing but a test's own call)
                    if (a.PaidStones < price) throw new ApiError("GAC_401");
                    a.PaidStones -= price;
                    break;
                case "fp":
                    if (a.FriendPoints < price) throw new ApiError("GAC_401");
                    a.FriendPoints -= price;
                    break;
                case "op":
                    if (a.Coins < price) throw new ApiError("GAC_401");
                    a.Coins -= price;
                    break;
                case "item":
                    string item = button["ccy_id"]?.ToString() ?? "";
                    if (a.Item(item) < price) throw new ApiError("GAC_401");
                    a.AddItem(item, -price);
                    break;
                case "none": break;
                default: throw new ApiError("GAC_404");
            }
        }

        /// <summary>Draws count prizes into the possessions; the answer as CGachaPrize.CreatePrizes reads it.</summary>
        JsonObject GachaDraw(Account a, JsonObject common, int count)
        {
            var lottery = new JsonArray();
            var added = new JsonArray();
            var updated = new JsonArray();
            var fragments = new JsonArray();
            int cfCount = Int(common, "cf_cnt"), cfNum = Int(common, "cf_num");
            bool confirm = cfNum > 0 && count == cfCount && ((common["cf_cat_slct_table"] as JsonArray)?.Count ?? 0) > 0;
            for (int i = 0; i < count; i++) {
                var pool = confirm && i >= count - cfNum
                    ? GachaPick(common["cf_cat_slct_table"] as JsonArray, "cf_cat_slct", "cf_cat_prob")
                    : GachaPick(common["cat_slct_table"] as JsonArray, "cat_slct", "cat_prob");
                if (pool == null) throw new ApiError("GAC_404");
                string id = GachaPickItem(pool);
                var prize = new JsonObject { ["category"] = pool["category"]?.ToString(), ["id"] = id };
                switch (GachaKind(pool)) {
                    case "character":
                        JsonObject before = GachaFindCharacter(a, id);
                        bool isNew = before == null;
                        JsonObject after = isNew ? GachaNewCharacter(a, id) : before;
                        // the special skill up the sequence shows for a repeat reads its enhanced stats from before and after
                        // (CharacterParameterUp)
                        if (!isNew) Growth.HoldEnhanced(before);
                        JsonObject copy = before == null ? new JsonObject() : (JsonObject)before.DeepClone();
                        if (!isNew) GachaDuplicate(after);
                        prize["is_new"] = isNew;
                        prize["obtain"] = Int(after, "obtain");
                        prize["possession_id"] = after["possession_id"]?.ToString();
                        (isNew ? added : updated).Add(new JsonObject { ["before"] = copy, ["after"] = after.DeepClone(), ["item"] = new JsonArray(), ["obtain"] = new JsonArray() });
                        break;
                    case "fragment":
                        prize["is_new"] = !HoldsFragment(a, id);
                        var f = GachaNewFragment(a, id);
                        prize["possession_id"] = f["possession_id"].ToString();
                        prize["item"] = new JsonArray();
                        fragments.Add(f.DeepClone());
                        break;
                    default:
                        a.AddItem(id, 1);
                        prize["is_new"] = false;
                        prize["item"] = new JsonArray { new JsonObject { ["id"] = id, ["number"] = 1 } };
                        break;
                }
                lottery.Add(prize);
            }
            return new JsonObject {
                ["lottery"] = lottery,
                ["new_characters"] = new JsonObject { ["new"] = added, ["update"] = updated },
                ["fragments"] = fragments,
            };
        }

        /// <summary>A category row (gacha_common_item) picked by its probability among the table's.</summary>
        JsonObject GachaPick(JsonArray table, string select, string prob)
        {
            if (table == null || table.Count == 0) return null;
            long total = 0;
            foreach (JsonNode cat in table) total += Int(cat, prob);
            long roll = (long)(GachaRandom.NextDouble() * Math.Max(1, total));
            foreach (JsonNode cat in table) {
                roll -= Int(cat, prob);
                if (roll < 0 || total == 0) return Master.Row("gacha_common_item.json", "id", cat[select]?.ToString() ?? "");
            }
            return Master.Row("gacha_common_item.json", "id", table[table.Count - 1][select]?.ToString() ?? "");
        }

        string GachaPickItem(JsonObject pool)
        {
            var items = pool["item_id_table"] as JsonArray ?? new JsonArray();
            if (items.Count == 0) throw new ApiError("GAC_404");
            long total = 0;
            foreach (JsonNode e in items) total += Int(e, "weight");
            long roll = (long)(GachaRandom.NextDouble() * Math.Max(1, total));
            foreach (JsonNode e in items) {
                roll -= Int(e, "weight");
                if (roll < 0) return e["item_id"].ToString();
            }
            return items[items.Count - 1]["item_id"].ToString();
        }

        static JsonObject GachaFindCharacter(Account a, string characterId)
        {
            foreach (var c in a.Characters.Values) if (c["character_id"]?.ToString() == characterId) return c;
            return null;
        }

        /// <summary>A character drawn again: one more obtain, and its special skill one level up, to 5, as the draw's result
        /// shows it (CGachaPrize.mSpecialLevel: the obtain count, up to 5).</summary>
        static void GachaDuplicate(JsonObject c)
        {
            c["obtain"] = Int(c, "obtain") + 1;
            if (c["ss"] is JsonObject ss) ss["lv"] = Math.Min(5, Int(ss, "lv") + 1);
        }

        /// <summary>A character newly held, at no exp, in the form CCharacters.CParameter reads (its level, caps and stats
        /// as the character area's Growth.Derive works them out).</summary>
        JsonObject GachaNewCharacter(Account a, string characterId)
        {
            string pid = a.NewPossessionId();
            var c = new JsonObject {
                ["player_id"] = a.PlayerId, ["possession_id"] = pid, ["character_id"] = characterId, ["heroine"] = 0,
                ["exp"] = 0, ["obtain"] = 1, ["rebuild"] = 0, ["ex_lv"] = 0, ["book_datetime"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
                ["intimacy"] = 0, ["int_exp"] = 0, ["as"] = new JsonArray(), ["ps"] = new JsonArray(), ["official_member"] = true,
            };
            // its rotation skill (the character row's rs_id) at level 1, with its level group's first skill, which the battle
            // takes (a record with none gets the battle's dummy skill)
            string rotation = Master.Row("character.json", "id", characterId)?["rs_id"]?.ToString() ?? "";
            if (rotation != "") c["rs"] = FirstLevelSkill("skill_rotation_level_group.json", rotation, "rs_id");
            // and its special skill (ss_id) so: the screens read every held character's special skill level
            string special = Master.Row("character.json", "id", characterId)?["ss_id"]?.ToString() ?? "";
            if (special != "") c["ss"] = FirstLevelSkill("skill_special_level_group.json", special, "ss_id");
            // and its active skills (as_id_table) at level 1, each with its level group's first skill, released where the row
            // names no release condition, as the game's own CCharacters makes a record from master data
            foreach (JsonNode s in Master.Row("character.json", "id", characterId)?["as_id_table"] as JsonArray ?? new JsonArray()) {
                string group = s?["as_id"]?.ToString() ?? "";
                JsonNode[] first = GachaFirstSkill("skill_sup_act_level_group.json", group, "as_id");
                if (first.Length == 0) continue;
                JsonObject skill = Growth.NewSkill(group, first);
                skill["released"] = string.IsNullOrEmpty(s?["as_rel_cond_type"]?.ToString());
                ((JsonArray)c["as"]).Add(skill);
            }
            Growth.Derive(Master, c);
            a.Characters[pid] = c;
            return c;
        }

        /// <summary>The first skill of a level group (none where the group has no row).</summary>
        JsonNode[] GachaFirstSkill(string table, string group, string key) =>
            (Master.Row(table, "id", group)?[key + "_table"] as JsonArray)?[0]?[key]?.ToString() is string id ? new JsonNode[] { id } : new JsonNode[0];

        /// <summary>A held skill of a level group at level 1, its group's first skill the candidate the battle fights with.</summary>
        JsonObject FirstLevelSkill(string table, string group, string key) => Growth.NewSkill(group, GachaFirstSkill(table, group, key));

        /// <summary>A fragment newly held, at no exp, in the form CFragments.CParameter reads (FragmentDerive), every grant's
        /// (draws, exchanges, rewards). The Game Setting's auto-lock (/api/option/set system frag_auto_lock) protects it as
        /// it comes (prtc_flag 1): "only_five" a fragment of five stars, "four_five" of four or five (the stars of its
        /// rarity's rarity_name, as the screens show them). Until the player sets it, the game's own default holds
        /// (CGameOption.m_DefaultFragmentAutoLock: five stars). Its new-fragment lock (system
        /// new_frag_lock, off by default) protects a fragment of a kind the player does not hold.</summary>
        JsonObject GachaNewFragment(Account a, string fragmentId)
        {
            string lockBy = a.Options["system"]?["frag_auto_lock"] == null ? "only_five" : Str(a.Options["system"], "frag_auto_lock");
            int stars = Str(FragmentRarity(new JsonObject { ["fragm_id"] = fragmentId }), "rarity_name").Split('★').Length - 1;
            bool locked = (lockBy == "only_five" && stars >= 5) || (lockBy == "four_five" && stars >= 4)
                || (Str(a.Options["system"], "new_frag_lock") == "true" && !HoldsFragment(a, fragmentId));
            string pid = a.NewPossessionId();
            var f = new JsonObject {
                ["possession_id"] = pid, ["fragm_id"] = fragmentId, ["fragm_date"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
                ["fragm_exp"] = 0, ["fragm_release"] = 0, ["fs"] = new JsonArray(), ["prtc_flag"] = locked ? 1 : 0,
            };
            FragmentDerive(f);
            a.Fragments[pid] = f;
            return f;
        }

        // ============================================================ box
        JsonObject GachaBoxRow(JsonObject stepUp, int step)
        {
            var boxes = stepUp["gacha_box_table"] as JsonArray ?? new JsonArray();
            if (boxes.Count == 0) return null;
            return Master.Row("gacha_box.json", "id", boxes[Math.Min(step, boxes.Count - 1)]["gacha_box"]?.ToString() ?? "");
        }

        /// <summary>The current box's contents, filled from its packs (gacha_box_item amounts) when first seen.</summary>
        Dictionary<string, int> GachaBoxOf(Account a, JsonObject stepUp, int step)
        {
            string id = stepUp["id"].ToString();
            Dictionary<string, int> box;
            if (a.GachaBox.TryGetValue(id, out box)) return box;
            box = new Dictionary<string, int>();
            var row = GachaBoxRow(stepUp, step);
            foreach (string table in new[] { "main_rwd_slct_table", "rwd_slct_table" })
                foreach (string pack in Strs(row, table))
                    foreach (JsonNode e in Master.Row("gacha_box_item.json", "id", pack)?["item_id_table"] as JsonArray ?? new JsonArray())
                        box[pack + "/" + e["item_id"]] = Int(e, "amount");
            a.GachaBox[id] = box;
            return box;
        }

        /// <summary>A box's entries as CBoxGachaContent.CreateItems reads them: pack id, item id, remain_num.</summary>
        JsonArray GachaBoxItems(Dictionary<string, int> box, JsonObject row, string table)
        {
            var list = new JsonArray();
            foreach (string pack in Strs(row, table))
                foreach (JsonNode e in Master.Row("gacha_box_item.json", "id", pack)?["item_id_table"] as JsonArray ?? new JsonArray()) {
                    int remain;
                    box.TryGetValue(pack + "/" + e["item_id"], out remain);
                    list.Add(new JsonObject { ["id"] = pack, ["item_id"] = e["item_id"].ToString(), ["remain_num"] = remain });
                }
            return list;
        }

        /// <summary>num draws from the box of the current step: each takes the box's price in its ccy_id item and draws one
        /// of what is left, every left piece equally likely; refused with GAC_401 when the items are short and GAC_403 when
        /// the box holds fewer than num. Each piece drawn is answered as "lottery" (pack id, item id, relation; is_new for a
        /// character the player didn't hold).</summary>
        [Api("/api/gacha/stepup/box")]
        object GachaStepUpBox(Request r)
        {
            var s = GachaStepUpOf(r);
            int step = GachaStepOf(r.Account, s["id"].ToString());
            if (r.Int("index") != step || !GachaStepOpen(s, step)) throw new ApiError("GAC_402");
            var row = GachaBoxRow(s, step);
            var box = GachaBoxOf(r.Account, s, step);
            int num = Math.Max(1, r.Int("num", 1));
            int left = 0;
            foreach (int n in box.Values) left += n;
            if (left < num) throw new ApiError("GAC_403");
            string currency = row["ccy_id"]?.ToString() ?? "";
            int price = Int(row, "price") * num;
            if (r.Account.Item(currency) < price) throw new ApiError("GAC_401");
            r.Account.AddItem(currency, -price);
            var lottery = new JsonArray();
            for (int i = 0; i < num; i++) {
                int roll = GachaRandom.Next(left);
                foreach (var pair in new List<KeyValuePair<string, int>>(box)) {
                    roll -= pair.Value;
                    if (roll >= 0) continue;
                    box[pair.Key] = pair.Value - 1;
                    left--;
                    string[] parts = pair.Key.Split('/');
                    var pack = Master.Row("gacha_box_item.json", "id", parts[0]);
                    lottery.Add(GachaBoxGrant(r.Account, pack["relation"]?.ToString(), parts[1], pack, parts[0]));
                    break;
                }
            }
            return new JsonObject { ["lottery"] = lottery };
        }

        JsonObject GachaBoxGrant(Account a, string relation, string id, JsonObject pack, string packId)
        {
            int amount = 1;
            foreach (JsonNode e in pack["item_id_table"] as JsonArray ?? new JsonArray())
                if (e["item_id"]?.ToString() == id) amount = Math.Max(1, Int(e, "pick_num"));
            var prize = new JsonObject { ["id"] = packId, ["item_id"] = id, ["relation"] = relation };
            switch (relation) {
                case "character":
                    var c = GachaFindCharacter(a, id);
                    prize["is_new"] = c == null;
                    if (c == null) GachaNewCharacter(a, id); else GachaDuplicate(c);
                    break;
                case "fragment": GachaNewFragment(a, id); break;
                default: a.AddItem(id, amount); break;
            }
            return prize;
        }

        /// <summary>The box of the current step refilled as the next step's box: allowed once its main prizes are drawn
        /// (or, with none, the whole box), as CBoxGachaContent.mIsResetable shows; the step then moves on by the box
        /// table's select_flag (loop_flag: to the first after the last; self_loop_flag: the same box again).</summary>
        [Api("/api/gacha/stepup/reset")]
        object GachaStepUpReset(Request r)
        {
            var s = GachaStepUpOf(r);
            string id = s["id"].ToString();
            int step = GachaStepOf(r.Account, id);
            var boxes = s["gacha_box_table"] as JsonArray ?? new JsonArray();
            if (r.Int("index") != step || step >= boxes.Count) throw new ApiError("GAC_402");
            var row = GachaBoxRow(s, step);
            var box = GachaBoxOf(r.Account, s, step);
            var main = Strs(row, "main_rwd_slct_table");
            int left = 0;
            foreach (var pair in box)
                if (main.Count == 0 || main.Contains(pair.Key.Split('/')[0])) left += pair.Value;
            if (left > 0) throw new ApiError("GAC_405");
            int next = GachaNextStep(boxes, step);
            if (next >= boxes.Count) next = boxes.Count - 1;
            r.Account.GachaStep[id] = next;
            r.Account.GachaBox.Remove(id);
            GachaBoxOf(r.Account, s, next);
            return new JsonObject { ["index"] = next };
        }
    }
}
