// Stand-in for the game's server (see StandInServer.cs): the character area. Enhancement (exp and stat materials),
// skill up, rebuild, ex rebuild, image choice, voice release, character conditions and the removal of expired
// time-limited characters. A character is a record in the form the game's CCharacters.CParameter reads; Growth.Derive
// works out its level, caps, costs and stats from its exp, rebuild and ex level and the master data (character,
// character_rarity, character_exp, character_growth_curve), so every answer follows the state.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>The growth rules the game's screens show (CEnhancementCharacters, CCharacters.CParameter), read from
    /// the master data. Used by the character and search areas, and by sign-up to fill a new record.</summary>
    public static class Growth
    {
        public static long Num(JsonNode n) { long v; return n != null && long.TryParse(n.ToString(), out v) ? v : 0; }
        public static string Str(JsonNode n) { return n == null ? "" : n.ToString(); }
        /// <summary>A skill record at level 1 (rotation, special, active or passive), in the form CCharacters reads.</summary>
        public static JsonObject NewSkill(string group, params JsonNode[] candidates) =>
            new JsonObject { ["skill_group_id"] = group, ["lv"] = 1, ["enh"] = new JsonArray(0), ["skill_candidate"] = new JsonArray(candidates) };
        public static JsonArray Arr(JsonNode n) { return n as JsonArray ?? new JsonArray(); }
        public static long At(JsonNode list, long i) { var a = Arr(list); return 0 <= i && i < a.Count ? Num(a[(int)i]) : 0; }

        /// <summary>The five stats in the order the records and the item settings name them.</summary>
        public static readonly string[] Stats = { "hp", "phy_atk", "phy_def", "spe_atk", "spe_def" };
        /// <summary>A full record holds its enhanced stats (CCharacters.CParameter.Get): 0 where none is held yet.</summary>
        public static void HoldEnhanced(JsonObject c) { foreach (string stat in Stats) if (c["enhanced_" + stat] == null) c["enhanced_" + stat] = 0; }

        /// <summary>Fills a character record's derived fields from its exp, rebuild and ex_lv:
        /// lv (the highest level whose exp-table entry the exp reaches, up to the cap; exp past the cap is dropped, as
        /// the enhancement screen says), lv_max (the rarity's rebuild_max_level_table entry for the rebuild, plus 2 a
        /// ex level once fully rebuilt, up to 100), next_exp, rebuild_max, rebuild_cost, the ex rebuild material and
        /// cost, and current_* (the stats on the growth curve at the level, as CParameter.CalcParam works them out).
        /// A heroine's level follows heroine_level (the exp each level needs), her stats her heroine.json row on its curve.</summary>
        public static void Derive(MasterData master, JsonObject ch)
        {
            long exp = Num(ch["exp"]);
            if (Num(ch["heroine"]) != 0) {
                long lv = 1;
                long max = Math.Max(1, Num(ch["lv_max"]));
                while (lv < max) {
                    var next = master.Row("heroine_level.json", "id", (lv + 1).ToString());
                    if (next == null || Num(next["req_exp"]) > exp) break;
                    lv++;
                }
                ch["lv"] = lv;
                var nextRow = master.Row("heroine_level.json", "id", (lv + 1).ToString());
                ch["next_exp"] = lv < max && nextRow != null ? Num(nextRow["req_exp"]) : 0;
                // her stats: her heroine.json maxima on her growth curve (no ex levels: CParameter.GetExMaxParamF)
                JsonObject heroine = master.Row("heroine.json", "id", Str(ch["character_id"]));
                if (heroine != null) CurrentStats(master, ch, heroine, lv, 0);
                return;
            }
            // a held character is a member for good unless it is a time-limited one (a limit_date)
            if (ch["official_member"] == null) ch["official_member"] = ch["limit_date"] == null;
            JsonObject data = master.Row("character.json", "id", Str(ch["character_id"]));
            if (data == null) return;
            JsonObject rarity = master.Row("character_rarity.json", "id", Str(data["rarity_id"])) ?? new JsonObject();
            JsonArray maxLevels = Arr(rarity["rebuild_max_level_table"]);
            long rebuildMax = Math.Max(0, maxLevels.Count - 1);
            long rebuild = Math.Min(Num(ch["rebuild"]), rebuildMax);
            long exLv = Num(ch["ex_lv"]);
            long lastCap = At(maxLevels, rebuildMax);
            long lvMax = Math.Min(100, At(maxLevels, rebuild) + (rebuild == rebuildMax ? exLv * 2 : 0));
            JsonArray table = Arr((master.Row("character_exp.json", "id", Str(data["chara_exp_id"])) ?? new JsonObject())["exp_table"]);
            long level = 1;
            while (level < lvMax && level < table.Count && Num(table[(int)level]) <= exp) level++;
            if (level == lvMax && table.Count >= level && exp > At(table, level - 1)) exp = At(table, level - 1);
            ch["exp"] = exp;
            ch["lv"] = level;
            ch["lv_max"] = lvMax;
            ch["next_exp"] = level < lvMax ? At(table, level) : 0;
            ch["rebuild"] = rebuild;
            ch["rebuild_max"] = rebuildMax;
            ch["rebuild_cost"] = At(rarity["rebuild_cost_table"], rebuild);
            ch["ex_lv_max"] = Math.Max(0, (100 - lastCap) / 2);
            // The ex rebuild step: from the table's first material entry, one entry each 2 levels past the base.
            JsonArray exMaterials = Arr(rarity["rebuild_ex_material_level_table"]);
            ch["rebuild_ex_material"] = "";
            ch["rebuild_ex_cost"] = 0;
            for (int i = 0; i < exMaterials.Count; i++) {
                if (!Str(exMaterials[i]).StartsWith("mat")) continue;
                long index = i + (level - Num(rarity["rebuild_ex_material_base"])) / 2;
                if (index >= 0 && index < exMaterials.Count) {
                    ch["rebuild_ex_material"] = Str(exMaterials[(int)index]);
                    ch["rebuild_ex_cost"] = At(rarity["rebuild_ex_cost_table"], index);
                }
                break;
            }
            CurrentStats(master, ch, data, level, exLv);
        }

        /// <summary>current_* of a record at a level: the character's (or heroine's) row maxima on its growth curve.</summary>
        static void CurrentStats(MasterData master, JsonObject ch, JsonObject data, long level, long exLv)
        {
            // a row that names no growth curve keeps the stats its record holds
            JsonObject curve = master.Row("character_growth_curve.json", "id", Str(data["growt_crv"]));
            if (curve == null) return;
            JsonObject exCurve = master.Row("character_growth_curve.json", "id", Str(curve["exr_table"])) ?? new JsonObject();
            // in float, as the game works them out (CJsonNodeCtr.GetPercent, CParameter.CalcParam)
            float growth = At(curve["growth_curve_table"], level - 1) / 10000.0f;
            float ex = exLv > 0 ? At(exCurve["growth_curve_table"], level - 1) / 10000.0f : 0;
            string[] current = { "current_hp_max", "current_phy_atk", "current_phy_def", "current_spe_atk", "current_spe_def" };
            for (int i = 0; i < Stats.Length; i++) {
                float max = Num(data[Stats[i] + "_max"]);
                float exMax = Num(data["ex_" + Stats[i] + "_max"]);
                ch[current[i]] = (long)((exMax - max) * ex + max * growth);
            }
        }

        /// <summary>Adds exp to a character and derives the rest. Returns the record.</summary>
        public static JsonObject AddExp(MasterData master, JsonObject ch, long exp)
        {
            ch["exp"] = Num(ch["exp"]) + exp;
            Derive(master, ch);
            return ch;
        }

        /// <summary>Adds intimacy exp: the intimacy level is how many entries of the character's
        /// character_intimacy_exp table (int_exp_id) the total reaches. Returns the level the old total had.</summary>
        public static long AddIntimacy(MasterData master, JsonObject ch, long exp)
        {
            JsonObject data = master.Row("character.json", "id", Str(ch["character_id"]))
                ?? master.Row("heroine.json", "id", Str(ch["character_id"])) ?? new JsonObject();
            JsonArray table = Arr((master.Row("character_intimacy_exp.json", "id", Str(data["int_exp_id"])) ?? new JsonObject())["intimacy_exp_table"]);
            Func<long, long> level = total => { long l = 0; while (l < table.Count && Num(table[(int)l]) <= total) l++; return l; };
            long old = Num(ch["int_exp"]);
            long now = old + exp;
            if (table.Count > 0 && now > Num(table[table.Count - 1])) now = Num(table[table.Count - 1]);
            ch["int_exp"] = now;
            ch["intimacy"] = level(now);
            return level(old);
        }

        /// <summary>A condition of character_release_condition, checked against a character record: met when the
        /// points of its met parts reach total_point. The parts this stand-in knows: "chara_lv", "intimacy" and
        /// "rebuild" (the record's value at least arg1); other types count as not met. No row: nothing to meet.</summary>
        public static bool Condition(MasterData master, string conditionId, JsonObject ch)
        {
            if (string.IsNullOrEmpty(conditionId)) return true;
            JsonObject row = master.Row("character_release_condition.json", "id", conditionId);
            if (row == null) return true;
            long points = 0;
            foreach (JsonNode part in Arr(row["point_table"])) {
                string field = Str(part["type"]) == "chara_lv" ? "lv" : Str(part["type"]) == "intimacy" ? "intimacy" : Str(part["type"]) == "rebuild" ? "rebuild" : null;
                if (field != null && ch != null && Num(ch[field]) >= Num(part["arg1"])) points += Num(part["point"]);
            }
            return points >= Num(row["total_point"]);
        }
    }

    public sealed partial class StandInServer
    {
        /// <summary>The possessions as the player record sends them (/api/player/gets): every character and fragment,
        /// whichever area made it (sign-up, gacha, quests), goes out derived (a record no area derived yet,
        /// with no level, is derived here; the areas derive the records they change). The player's heroine (CCharacters.GetHeroine:
        /// the search's departure, the party's partner) is the first heroine.json row, held from sign-up on (seeded the
        /// first time the signed-up player's record is sent, the answer WebRequest asks for right after sign-up).</summary>
        public void GrowthHeld(Account a)
        {
            bool held = false;
            foreach (JsonObject c in a.Characters.Values) if (Growth.Num(c["heroine"]) != 0) held = true;
            JsonArray heroines = Master.Rows("heroine.json");
            if (!held && a.SignedUp && heroines.Count > 0) {
                JsonObject heroine = (JsonObject)heroines[0];
                string pid = a.NewPossessionId();
                a.Characters[pid] = new JsonObject {
                    ["player_id"] = a.PlayerId, ["possession_id"] = pid, ["character_id"] = Growth.Str(heroine["id"]), ["heroine"] = 1,
                    ["exp"] = 0, ["lv_max"] = (long)Master.Rows("heroine_level.json").Count, ["obtain"] = 1, ["rebuild"] = 0, ["ex_lv"] = 0,
                    ["book_datetime"] = Now().ToString("yyyy-MM-dd HH:mm:ss"), ["intimacy"] = 0, ["int_exp"] = 0,
                    ["as"] = new JsonArray(), ["ps"] = new JsonArray(), ["official_member"] = true,
                    ["rs"] = FirstLevelSkill("skill_rotation_level_group.json", Growth.Str(heroine["rs_id"]), "rs_id"),
                    ["ss"] = FirstLevelSkill("skill_special_level_group.json", Growth.Str(heroine["ss_id"]), "ss_id"),
                };
            }
            foreach (JsonObject c in a.Characters.Values) if (c["lv"] == null) Growth.Derive(Master, c);
            foreach (JsonObject f in a.Fragments.Values) if (f["fragm_lv"] == null) FragmentDerive(f);
        }

        /// <summary>The player's character, its derived fields worked out anew (a record may come from another area).</summary>
        JsonObject OwnCharacter(Account a, string possessionId)
        {
            JsonObject ch;
            if (!a.Characters.TryGetValue(possessionId ?? "", out ch)) throw new ApiError("CHA_404");
            Growth.Derive(Master, ch);
            return ch;
        }

        /// <summary>The items named, with their quantities now, in the form the enhancement screen reads.</summary>
        static JsonArray ItemList(Account a, IEnumerable<string> ids)
        {
            var list = new JsonArray();
            foreach (string id in new HashSet<string>(ids)) list.Add(new JsonObject { ["item_id"] = id, ["item_quantity"] = a.Item(id) });
            return list;
        }

        /// <summary>Spends coins and items; refuses, before spending any, when one is short.</summary>
        static void Spend(Account a, long coins, Dictionary<string, long> items)
        {
            foreach (var kv in items) if (a.Item(kv.Key) < kv.Value) throw new ApiError("CHA_401");
            if (a.Coins < coins) throw new ApiError("CHA_402");
            a.Coins -= coins;
            foreach (var kv in items) a.AddItem(kv.Key, -kv.Value);
        }

        /// <summary>The answer of every enhancement: the record and the items before and after, the coins left.</summary>
        static JsonObject EnhanceAnswer(Account a, JsonObject before, JsonArray itemsBefore, JsonObject ch, IEnumerable<string> items)
        {
            return new JsonObject {
                ["before"] = new JsonObject { ["character"] = before, ["item"] = itemsBefore },
                ["after"] = new JsonObject { ["character"] = ch.DeepClone(), ["item"] = ItemList(a, items), ["op"] = a.Coins },
                ["success"] = "success",
            };
        }

        /// <summary>Enhancement with materials (item ids, one a unit). The server's rule, taken plainly from what the
        /// enhancement list shows (CCharacterEnhancementList.GetTotalExpParam and SetUseCoin): an exp material gives
        /// its qty times the bonus (1.2 for "type_all", else reinforce_bonus_character's rate for the character's
        /// type, else 1) and costs character_growth_op's entry for the level; a stat material adds its qty to its stat
        /// (up to item_enhance_lim) and costs the rarity's param_rfc_cost. Always "success": no odds here.</summary>
        [Api("/api/character/reinforce")]
        object CharacterReinforce(Request r)
        {
            Account a = r.Account;
            JsonObject ch = OwnCharacter(a, r.Str("possession_id"));
            List<string> materials = r.Strs("materials");
            if (materials.Count == 0) throw new ApiError("CHA_401");
            var counts = new Dictionary<string, long>();
            foreach (string m in materials) counts[m] = (counts.ContainsKey(m) ? counts[m] : 0) + 1;
            JsonObject data = Master.Row("character.json", "id", Growth.Str(ch["character_id"])) ?? Master.Row("heroine.json", "id", Growth.Str(ch["character_id"])) ?? new JsonObject();
            JsonObject rarity = Master.Row("character_rarity.json", "id", Growth.Str(data["rarity_id"] ?? CharacterSetting(ch)["rarity_id"])) ?? new JsonObject();
            JsonObject growthOp = Master.Row("character_growth_op.json", "id", Growth.Str(rarity["rein_basic_cost"]));
            JsonObject limitRow = Master.Row("environment_parameter.json", "id", "item_enhance_lim");
            long limit = limitRow != null ? Growth.Num(limitRow["value"]) : 500;
            long lv = Growth.Num(ch["lv"]);
            long exp = 0, coins = 0;
            var stats = new long[Growth.Stats.Length];
            foreach (var kv in counts) {
                JsonObject item = Master.Row("item_setting.json", "id", kv.Key);
                string category = item == null ? "" : Growth.Str(item["item_cat_slct"]);
                if (category.StartsWith("chara_exp")) {
                    double bonus = 1.0;
                    if (Growth.Str(item["item_icon_type_slct"]) == "type_all") bonus = 1.2;
                    else {
                        JsonObject bonusRow = Master.Row("reinforce_bonus_character.json", "id", kv.Key);
                        if (bonusRow != null) bonus = Growth.Num(bonusRow[Growth.Str(data["type_id"])]) / 10000.0;
                    }
                    exp += (long)(Growth.Num(item["qty"]) * (float)bonus) * kv.Value;
                    if (growthOp != null) coins += Growth.At(growthOp["op_table"], lv - 1) * kv.Value;
                }
                else if (category.StartsWith("para_rfc")) {
                    int stat = Array.IndexOf(Growth.Stats, Growth.Str(item["apply_param_slct"]));
                    if (stat >= 0) stats[stat] += Growth.Num(item["qty"]) * kv.Value;
                    coins += Growth.Num(rarity["param_rfc_cost"]) * kv.Value;
                }
                else throw new ApiError("CHA_401");
            }
            if (exp > 0 && lv >= Growth.Num(ch["lv_max"])) throw new ApiError("CHA_403");
            JsonArray itemsBefore = ItemList(a, counts.Keys);
            Spend(a, coins, counts);
            var before = (JsonObject)ch.DeepClone();
            for (int i = 0; i < stats.Length; i++)
                if (stats[i] > 0) ch["enhanced_" + Growth.Stats[i]] = Math.Min(limit, Growth.Num(ch["enhanced_" + Growth.Stats[i]]) + stats[i]);
            Growth.AddExp(Master, ch, exp);
            return EnhanceAnswer(a, before, itemsBefore, ch, counts.Keys);
        }

        /// <summary>The skill record of a character for a skill group: its rotation skill ("rs") or one of its active
        /// skills ("as").</summary>
        static JsonObject SkillOf(JsonObject ch, string group)
        {
            if (ch["rs"] is JsonObject rs && Growth.Str(rs["skill_group_id"]) == group) return rs;
            foreach (JsonNode s in Growth.Arr(ch["as"])) if (s is JsonObject o && Growth.Str(o["skill_group_id"]) == group) return o;
            return null;
        }

        /// <summary>Skill up: one level for the skill, spending skill_level_up_material's materials and req_ep coins
        /// for its next step, the step the skill screen (CSkillEnhancement.MakeMaterialData) shows: a rotation skill's
        /// "GROUP_lvNN" for the next level, an active skill's skill_sup_act_level_group entry for its level.</summary>
        [Api("/api/character/skillup")]
        object CharacterSkillup(Request r)
        {
            Account a = r.Account;
            JsonObject ch = OwnCharacter(a, r.Str("possession_id"));
            string group = r.Str("skill_group_id");
            JsonObject skill = SkillOf(ch, group);
            if (skill == null) throw new ApiError("CHA_404");
            long lv = Growth.Num(skill["lv"]);
            string step;
            if (group.StartsWith("rot")) step = group + "_lv" + (lv + 1).ToString("00");
            else {
                JsonNode level = Growth.Arr((Master.Row("skill_sup_act_level_group.json", "id", group) ?? new JsonObject())["as_id_table"]) is JsonArray t && lv < t.Count ? t[(int)lv] : null;
                step = level == null ? "" : Growth.Str(level["as_rdm_id"]) != "" ? Growth.Str(level["as_rdm_id"]) : Growth.Str(level["as_id"]);
            }
            JsonObject cost = Master.Row("skill_level_up_material.json", "id", step);
            if (cost == null) throw new ApiError("CHA_403");
            var items = new Dictionary<string, long>();
            foreach (JsonNode m in Growth.Arr(cost["matl_id_table"])) {
                string id = Growth.Str(m["matl_id"]);
                if (id == "") break;
                items[id] = (items.ContainsKey(id) ? items[id] : 0) + Growth.Num(m["req_num"]);
            }
            JsonArray itemsBefore = ItemList(a, items.Keys);
            Spend(a, Growth.Num(cost["req_ep"]), items);
            var before = (JsonObject)ch.DeepClone();
            skill["lv"] = lv + 1;
            return EnhanceAnswer(a, before, itemsBefore, ch, items.Keys);
        }

        /// <summary>Rebuild: at the level cap, spends the character_rebuild_material row's materials for the current
        /// rebuild and the rarity's rebuild_cost_table coins; the rebuild goes up one and the cap with it.</summary>
        [Api("/api/character/rebuild")]
        object CharacterRebuild(Request r)
        {
            Account a = r.Account;
            JsonObject ch = OwnCharacter(a, r.Str("possession_id"));
            JsonObject data = Master.Row("character.json", "id", Growth.Str(ch["character_id"]));
            if (data == null) throw new ApiError("CHA_403");
            long rebuild = Growth.Num(ch["rebuild"]);
            if (rebuild >= Growth.Num(ch["rebuild_max"]) || Growth.Num(ch["lv"]) < Growth.Num(ch["lv_max"])) throw new ApiError("CHA_403");
            JsonObject table = Master.Row("character_rebuild_material.json", "id", Growth.Str(data["rebuild_material_id"]));
            var items = new Dictionary<string, long>();
            JsonArray step = Growth.Arr(table == null ? null : Growth.Arr(table["matl_id_table"]) is JsonArray rows && rebuild < rows.Count ? rows[(int)rebuild] : null);
            foreach (JsonNode m in step) {
                string id = Growth.Str(m["matl_id"]);
                if (id == "") break;
                items[id] = (items.ContainsKey(id) ? items[id] : 0) + Growth.Num(m["matl_val"]);
            }
            if (items.Count == 0) throw new ApiError("CHA_403");
            JsonArray itemsBefore = ItemList(a, items.Keys);
            Spend(a, Growth.Num(ch["rebuild_cost"]), items);
            var before = (JsonObject)ch.DeepClone();
            ch["rebuild"] = rebuild + 1;
            Growth.Derive(Master, ch);
            return EnhanceAnswer(a, before, itemsBefore, ch, items.Keys);
        }

        /// <summary>Ex rebuild: once fully rebuilt and at the cap, spends one of the step's ex material
        /// (rebuild_ex_material) and its coins (rebuild_ex_cost); the ex level goes up one, the cap by 2.</summary>
        [Api("/api/character/exrebuild")]
        object CharacterExRebuild(Request r)
        {
            Account a = r.Account;
            JsonObject ch = OwnCharacter(a, r.Str("possession_id"));
            string material = Growth.Str(ch["rebuild_ex_material"]);
            if (Growth.Num(ch["heroine"]) != 0 || Growth.Num(ch["rebuild"]) < Growth.Num(ch["rebuild_max"]) || Growth.Num(ch["lv"]) < Growth.Num(ch["lv_max"])
                || Growth.Num(ch["lv_max"]) >= 100 || material == "") throw new ApiError("CHA_403");
            var items = new Dictionary<string, long> { [material] = 1 };
            JsonArray itemsBefore = ItemList(a, items.Keys);
            Spend(a, Growth.Num(ch["rebuild_ex_cost"]), items);
            var before = (JsonObject)ch.DeepClone();
            ch["ex_lv"] = Growth.Num(ch["ex_lv"]) + 1;
            Growth.Derive(Master, ch);
            return EnhanceAnswer(a, before, itemsBefore, ch, items.Keys);
        }

        /// <summary>The images the character shows in battle, on its panel and as its thumbnail.</summary>
        [Api("/api/character/image")]
        object CharacterImage(Request r)
        {
            JsonObject ch = OwnCharacter(r.Account, r.Str("possession_id"));
            ch["battle_image"] = r.Long("battle");
            ch["panel_image"] = r.Long("panel");
            ch["thumbnail_image"] = r.Long("thumbnail");
            return new JsonObject { ["after"] = new JsonObject { ["character"] = ch.DeepClone() } };
        }

        /// <summary>A character's setting row for its rebuild: its character_setting (chara_set_id_table), or the
        /// heroine's heroine_setting (heroine_set_id_table), which holds her rarity (CEnhancementCharacters.SetParam).</summary>
        JsonObject CharacterSetting(JsonObject ch)
        {
            string id = Growth.Str(ch["character_id"]);
            JsonObject data = Master.Row("character.json", "id", id);
            string setFile = data != null ? "character_setting.json" : "heroine_setting.json";
            if (data == null) data = Master.Row("heroine.json", "id", id) ?? new JsonObject();
            JsonArray sets = Growth.Arr(data[setFile == "character_setting.json" ? "chara_set_id_table" : "heroine_set_id_table"]);
            long rebuild = Math.Min(Growth.Num(ch["rebuild"]), Math.Max(0, sets.Count - 1));
            return sets.Count == 0 ? new JsonObject() : Master.Row(setFile, "id", Growth.Str(sets[(int)rebuild])) ?? new JsonObject();
        }

        /// <summary>The voices of a character's voice packs (its setting's vo_pack_id and add_vo_pack_id_table, for
        /// its rebuild), each released when every condition of its voice_rel_cond_table holds for the player's
        /// character (Growth.Condition).</summary>
        [Api("/api/character/voice_release")]
        object CharacterVoiceRelease(Request r)
        {
            string id = r.Str("character_id");
            JsonObject ch = null;
            foreach (JsonObject c in r.Account.Characters.Values) if (Growth.Str(c["character_id"]) == id) { ch = c; break; }
            if (ch == null) throw new ApiError("CHA_404");
            JsonObject setting = CharacterSetting(ch);
            var packs = new List<string> { Growth.Str(setting["vo_pack_id"]) };
            foreach (JsonNode p in Growth.Arr(setting["add_vo_pack_id_table"])) packs.Add(Growth.Str(p));
            var list = new JsonArray();
            var seen = new HashSet<string>();
            foreach (string pack in packs) {
                JsonObject row = pack == "" ? null : Master.Row("character_voice_pack.json", "id", pack);
                if (row == null) continue;
                foreach (JsonNode v in Growth.Arr(row["voice_table"])) {
                    string voice = Growth.Str(v);
                    JsonObject vrow = Master.Row("character_voice.json", "id", voice);
                    if (vrow == null || !seen.Add(voice)) continue;
                    bool released = true;
                    foreach (JsonNode c in Growth.Arr(vrow["voice_rel_cond_table"])) released &= Growth.Condition(Master, Growth.Str(c), ch);
                    list.Add(new JsonObject { ["voice_id"] = voice, ["released"] = released });
                }
            }
            return new JsonObject { ["voice_release"] = list };
        }

        /// <summary>Whether each (character, condition) holds for the player's character of that id (Growth.Condition);
        /// a character the player hasn't got meets none.</summary>
        [Api("/api/condition/character")]
        object ConditionCharacter(Request r)
        {
            var list = new JsonArray();
            foreach (JsonNode c in r.List("conditions")) {
                string id = Growth.Str(c?["character_id"]), cond = Growth.Str(c?["condition_id"]);
                JsonObject ch = null;
                foreach (JsonObject o in r.Account.Characters.Values) if (Growth.Str(o["character_id"]) == id) { ch = o; break; }
                list.Add(new JsonObject { ["character_id"] = id, ["condition_id"] = cond, ["condition"] = ch != null && Growth.Condition(Master, cond, ch) });
            }
            return new JsonObject { ["conditions"] = list };
        }

        /// <summary>Time-limited characters whose time is over leave: a record with a "limit_date" (yyyy-MM-dd HH:mm:ss)
        /// before the server's clock is removed, and its character id is answered (CEventRemoveNotification).</summary>
        [Api("/api/character/expired")]
        object CharacterExpired(Request r)
        {
            var gone = new JsonArray();
            foreach (var kv in new List<KeyValuePair<string, JsonObject>>(r.Account.Characters)) {
                DateTime limit;
                if (DateTime.TryParse(Growth.Str(kv.Value["limit_date"]), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out limit) && limit < Now()) {
                    r.Account.Characters.Remove(kv.Key);
                    gone.Add(Growth.Str(kv.Value["character_id"]));
                }
            }
            return new JsonObject { ["character_id"] = gone };
        }
    }
}
