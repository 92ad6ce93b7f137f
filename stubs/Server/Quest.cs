// Stand-in for the game's server (see StandInServer.cs): quests. The quest list and its flags, the battle run from
// start to end (AP spent, enemies placed, drops, exp and rank), continues, retire, skip tickets and the drop book
// (fixed parties: Tutorial.cs), read from the quest master tables (quest_group/world/stage/quest, quest_battle and its waves, enemy group
// sets, enemy groups, item_reward_group) and kept per account.
//
// Rules that live only on the real server, taken here as plainly as the master data and the game's screens imply:
// - A quest is unlocked when its rel_cond_id is empty or names a quest_sp_rel_condition row that is met; a row is met
//   when the points of its met conditions reach total_point. Condition types: "quest_clear" (arg1: a quest id
//   cleared), "rank" (arg1: hero rank reached). Groups, worlds and stages are open when a quest under them is.
// - Enemies: each group set of a wave places the enemy group's rows in order on gpos_id_1..4, up to enemy_arr_cnt.
// - Drops: every enemy carries, from each of its drop tables (item_reward_group), each reward at its "min" count.
// - Exp: a clear gives the battle's clr_rwd_hero_exp to the hero rank; the rank is the highest hero_rank row whose
//   req_exp the total reaches. Coins: the battle's clr_rwd_ep (the result screen's OP).
// - Intimacy: each character of the player who fought (those the end's character_infos name; where they name none, as
//   a battle resumed from the game's continue point sends no possession ids, and for a clear or skip: the own slots of
//   the party in use) gains the battle's clr_rwd_int_exp (Growth.AddIntimacy); no bonus. Each intimacy level it reaches
//   gives its reward group (the character's int_reward_table, level 1 first), as a search's does; the result's
//   records carry the character's memos (flavor), each released from the intimacy of its number. The battle's
//   clr_rwd_hero_flag_exp would go to hero fragments, which the stand-in's accounts hold none of.
// - Friend points: a battle won with a support gives what the support list shows for it (CFriendUI): a staff helper's
//   fp_gain_guest, a friend's fp_gain_use_friend, another player's fp_gain_use_general (environment_parameter).
// - Stories: a clear marks its battle's story scenes (btl_start_adv, btl_end_adv) seen, for the library (Book.cs).
// - Continues: an item continue takes continue_ticket of continue_item_id; a stone continue takes continue_stone stones,
//   free ones first (extra, then game), then paid ones (granted only by a test's own call), as the continue screen counts
//   all three.
// - AP: a start takes the battle's csm_ap (UseAp, Player.cs); too little AP is refused (the game shows its own AP
//   dialog before asking).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Quest progress, by quest id.</summary>
        public readonly Dictionary<string, QuestRecord> Quests = new Dictionary<string, QuestRecord>();
        /// <summary>The inform flags the game set on worlds and stages (/api/quest/inform), by id.</summary>
        public readonly Dictionary<string, int> QuestInform = new Dictionary<string, int>();
        /// <summary>The battle started and not yet ended or retired; null when none.</summary>
        public QuestRun Run;
        /// <summary>The last quest run (group, quest), for the list's "exec".</summary>
        public string LastGroup = "", LastQuest = "";

        public QuestRecord Quest(string id)
        {
            QuestRecord q;
            if (!Quests.TryGetValue(id, out q)) Quests[id] = q = new QuestRecord();
            return q;
        }
    }

    public sealed class QuestRecord
    {
        public HashSet<string> ClearedBattles = new HashSet<string>();
        public int Played, Cleared;
    }

    public sealed class QuestRun
    {
        public string ExecId, GroupId, WorldId, StageId, QuestId, BattleId;
        public JsonArray Waves;
        public int ItemContinues, StoneContinues;
        /// <summary>The support the player took: its kind and type go back on the result.</summary>
        public JsonObject Support;
    }

    public sealed partial class StandInServer
    {
        long m_NextExec;

        // ---- rules read from the master data ----

        bool ConditionMet(Account a, string condId)
        {
            if (string.IsNullOrEmpty(condId)) return true;
            JsonObject row = Master.Row("quest_sp_rel_condition.json", "id", condId);
            return row != null && PointsMet(a, row);
        }

        /// <summary>A condition row (point_table, total_point) met by the account.</summary>
        bool PointsMet(Account a, JsonObject row)
        {
            int points = 0;
            foreach (JsonNode c in row["point_table"] as JsonArray ?? new JsonArray()) {
                string type = Str(c, "type"), arg = Str(c, "arg1");
                bool met = type == "quest_clear" ? a.Quests.ContainsKey(arg) && a.Quests[arg].Cleared > 0
                         : type == "rank" ? a.Rank >= Int(c, "arg1")
                         : false;
                if (met) points += Int(c, "point");
            }
            return points >= Int(row, "total_point");
        }

        bool QuestOpen(Account a, JsonObject quest) { return ConditionMet(a, Str(quest, "rel_cond_id")); }

        /// <summary>The battle of a quest the player fights next: the first not yet cleared, else the last.</summary>
        string NextBattle(Account a, JsonObject quest)
        {
            var battles = Strs(quest, "btl_id_table");
            foreach (string b in battles) if (!a.Quest(Str(quest, "id")).ClearedBattles.Contains(b)) return b;
            return battles.Count > 0 ? battles[battles.Count - 1] : "";
        }

        // ---- the quest list ----

        /// <summary>One pack (disp/open/play/clear, inform, progress ...) from each id's state.</summary>
        JsonObject Pack(IEnumerable<(string id, int state)> items, Account a)
        {
            var lists = new[] { new JsonArray(), new JsonArray(), new JsonArray(), new JsonArray() };
            var inform = new JsonArray();
            foreach (var (id, state) in items) {
                lists[state].Add(id);
                int flag;
                if (a.QuestInform.TryGetValue(id, out flag)) inform.Add(new JsonObject { ["id"] = id, ["number"] = flag });
            }
            return new JsonObject {
                ["disp"] = lists[0], ["open"] = lists[1], ["play"] = lists[2], ["clear"] = lists[3],
                ["inform"] = inform, ["outdate"] = new JsonArray(),
            };
        }

        /// <summary>0 disp (shown, locked), 1 open, 2 played, 3 cleared.</summary>
        int QuestState(Account a, JsonObject quest)
        {
            string id = Str(quest, "id");
            if (!QuestOpen(a, quest)) return 0;
            QuestRecord r;
            if (!a.Quests.TryGetValue(id, out r)) return 1;
            return r.Cleared > 0 ? 3 : r.Played > 0 ? 2 : 1;
        }

        /// <summary>A container's state from its quests: cleared when all are, played or open when one is.</summary>
        static int Fold(List<int> states)
        {
            if (states.Count == 0) return 0;
            if (states.TrueForAll(s => s == 3)) return 3;
            if (states.Exists(s => s >= 2)) return 2;
            return states.Exists(s => s >= 1) ? 1 : 0;
        }

        JsonObject QuestListAnswer(Account a)
        {
            var questState = new Dictionary<string, int>();
            var quests = new List<(string, int)>();
            var progress = new JsonArray();
            foreach (JsonNode q in Master.Rows("quest_quest.json")) {
                int s = QuestState(a, (JsonObject)q);
                questState[Str(q, "id")] = s;
                quests.Add((Str(q, "id"), s));
                QuestRecord r;
                if (a.Quests.TryGetValue(Str(q, "id"), out r)) {
                    var clear = new JsonArray();
                    foreach (string b in r.ClearedBattles) clear.Add(b);
                    progress.Add(new JsonObject { ["quest_id"] = Str(q, "id"), ["clear"] = clear });
                }
            }
            Func<List<string>, int> of = ids => Fold(ids.ConvertAll(id => questState.ContainsKey(id) ? questState[id] : 0));
            var stageState = new Dictionary<string, int>();
            var stages = new List<(string, int)>();
            foreach (JsonNode s in Master.Rows("quest_stage.json")) {
                int st = of(Strs(s, "quest_id_table"));
                stageState[Str(s, "id")] = st;
                stages.Add((Str(s, "id"), st));
            }
            var worldState = new Dictionary<string, int>();
            var worlds = new List<(string, int)>();
            foreach (JsonNode w in Master.Rows("quest_world.json")) {
                int st = Fold(Strs(w, "stage_id_table").ConvertAll(id => stageState.ContainsKey(id) ? stageState[id] : 0));
                worldState[Str(w, "id")] = st;
                worlds.Add((Str(w, "id"), st));
            }
            var groups = new List<(string, int)>();
            foreach (JsonNode g in Master.Rows("quest_group.json")) {
                var states = Strs(g, "quest_world_id_table").ConvertAll(id => worldState.ContainsKey(id) ? worldState[id] : 0);
                states.AddRange(Strs(g, "quest_id_table").ConvertAll(id => questState.ContainsKey(id) ? questState[id] : 0));
                groups.Add((Str(g, "id"), Fold(states)));
            }
            var groupPack = Pack(groups, a);
            groupPack["exec"] = new JsonArray();
            if (a.LastQuest != "") ((JsonArray)groupPack["exec"]).Add(new JsonObject { ["group_id"] = a.LastGroup, ["quest_id"] = a.LastQuest });
            var questPack = Pack(quests, a);
            questPack["progress"] = progress;
            questPack["limit"] = new JsonArray();
            return new JsonObject { ["groups"] = groupPack, ["worlds"] = Pack(worlds, a), ["stages"] = Pack(stages, a), ["quests"] = questPack };
        }

        [Api("/api/quest/list")]
        object QuestList(Request r) { return QuestListAnswer(r.Account); }

        /// <summary>The game marks worlds and stages it has shown (first transitions, appear effects): kept as sent.</summary>
        [Api("/api/quest/inform")]
        object QuestInform(Request r)
        {
            foreach (string key in new[] { "worlds", "stages" })
                foreach (JsonNode n in r.List(key)) r.Account.QuestInform[Str(n, "id")] = Int(n, "number");
            return QuestListAnswer(r.Account);
        }

        // ---- the drop book ----

        /// <summary>What each battle of an unlocked quest drops and which enemies it holds, from the master data.</summary>
        [Api("/api/quest/drop")]
        object QuestDrop(Request r)
        {
            var drops = new JsonArray();
            foreach (JsonNode q in Master.Rows("quest_quest.json")) {
                if (!QuestOpen(r.Account, (JsonObject)q)) continue;
                var (group, world, stage) = QuestPlace(Str(q, "id"));
                foreach (string battle in Strs(q, "btl_id_table")) {
                    var dropIds = new JsonArray();
                    var enemyIds = new JsonArray();
                    foreach (JsonObject wave in BuildWaves(battle, ""))
                        foreach (JsonNode g in (JsonArray)wave["groups"])
                            foreach (JsonNode grid in (JsonArray)g["grids"]) {
                                if (!enemyIds.ToJsonString().Contains("\"" + Str(grid, "enemy_id") + "\"")) enemyIds.Add(Str(grid, "enemy_id"));
                                foreach (JsonNode rw in (JsonArray)grid["reward"])
                                    foreach (JsonNode o in (JsonArray)rw["objects"])
                                        if (!dropIds.ToJsonString().Contains("\"" + Str(o, "id") + "\"")) dropIds.Add(Str(o, "id"));
                            }
                    drops.Add(new JsonObject {
                        ["group_id"] = group, ["world_id"] = world, ["stgae_id"] = stage, ["quest_id"] = Str(q, "id"),
                        ["battle_id"] = battle, ["drop_id"] = dropIds, ["fragment_id"] = new JsonArray(), ["enemy_id"] = enemyIds,
                    });
                }
            }
            return new JsonObject { ["drops"] = drops };
        }

        /// <summary>The group, world and stage a quest stands under.</summary>
        (string, string, string) QuestPlace(string questId)
        {
            string stage = "", world = "", group = "";
            foreach (JsonNode s in Master.Rows("quest_stage.json")) if (Strs(s, "quest_id_table").Contains(questId)) stage = Str(s, "id");
            foreach (JsonNode w in Master.Rows("quest_world.json")) if (stage != "" && Strs(w, "stage_id_table").Contains(stage)) world = Str(w, "id");
            foreach (JsonNode g in Master.Rows("quest_group.json"))
                if ((world != "" && Strs(g, "quest_world_id_table").Contains(world)) || Strs(g, "quest_id_table").Contains(questId)) group = Str(g, "id");
            return (group, world, stage);
        }

        // ---- a battle run ----

        /// <summary>The waves of a battle as the start answer carries them: each group set's enemies on its positions,
        /// each with its drops.</summary>
        JsonArray BuildWaves(string battleId, string execId)
        {
            var waves = new JsonArray();
            JsonObject battle = Master.Row("quest_battle.json", "id", battleId);
            int generated = 0;
            foreach (string waveId in Strs(battle, "wave_id_table")) {
                JsonObject wave = Master.Row("quest_battle_wave.json", "id", waveId);
                var groups = new JsonArray();
                foreach (string setId in Strs(wave, "enemy_gr_table")) {
                    JsonObject set = Master.Row("quest_battle_enemy_group_set.json", "id", setId);
                    var grids = new JsonArray();
                    var members = Master.Where("quest_battle_enemy_group.json", "enemy_gr_id", setId);
                    int count = Math.Min(members.Count, set == null || Int(set, "enemy_arr_cnt") == 0 ? 4 : Int(set, "enemy_arr_cnt"));
                    for (int i = 0; i < count; i++) {
                        string pos = Str(set, "gpos_id_" + (i + 1));
                        if (pos == "") break;
                        var reward = new JsonArray();
                        foreach (string table in Strs(members[i], "drop_tab_id_table")) {
                            JsonObject drop = Master.Row("item_reward_group.json", "id", table);
                            if (drop == null) continue;
                            var objects = new JsonArray();
                            foreach (JsonNode rw in drop["rwd_table"] as JsonArray ?? new JsonArray())
                                objects.Add(new JsonObject { ["id"] = Str(rw, "rwd"), ["number"] = Math.Max(1, Int(rw, "min")), ["addition"] = 0 });
                            reward.Add(new JsonObject { ["disp_type"] = Str(drop, "disp_type"), ["wrap_image"] = Str(drop, "wrap_image"), ["objects"] = objects });
                        }
                        grids.Add(new JsonObject {
                            ["grid_id"] = pos, ["enemy_id"] = Str(members[i], "enemy_id"),
                            ["generate_id"] = execId + "-" + (++generated), ["reward"] = reward,
                        });
                    }
                    groups.Add(new JsonObject { ["enemy_gr"] = setId, ["grids"] = grids, ["waits"] = new JsonArray() });
                }
                waves.Add(new JsonObject { ["wave_id"] = waveId, ["groups"] = groups });
            }
            return waves;
        }

        JsonObject QuestRow(Request r)
        {
            JsonObject quest = Master.Row("quest_quest.json", "id", r.Str("quest_id"));
            if (quest == null || !Strs(quest, "btl_id_table").Contains(r.Str("battle_id"))) throw new ApiError("GHR.QUEST.NOT_FOUND");
            if (!QuestOpen(r.Account, quest)) throw new ApiError("GHR.QUEST.LOCKED");
            return quest;
        }

        [Api("/api/quest/start")]
        object QuestStart(Request r)
        {
            Account a = r.Account;
            QuestRow(r);
            string battleId = r.Str("battle_id");
            JsonObject battle = Master.Row("quest_battle.json", "id", battleId);
            UseAp(a, Int(battle, "csm_ap"));
            string exec = a.PlayerId + "-q" + (++m_NextExec);
            a.Run = new QuestRun {
                ExecId = exec, GroupId = r.Str("group_id"), WorldId = r.Str("world_id"), StageId = r.Str("stage_id"),
                QuestId = r.Str("quest_id"), BattleId = battleId, Waves = BuildWaves(battleId, exec),
                Support = r.Obj("support"),
            };
            a.Quest(a.Run.QuestId).Played++;
            a.LastGroup = a.Run.GroupId;
            a.LastQuest = a.Run.QuestId;
            return new JsonObject { ["exec_id"] = exec, ["waves"] = JsonNode.Parse(a.Run.Waves.ToJsonString()), ["cs"] = new JsonArray() };
        }

        QuestRun RunOf(Request r)
        {
            QuestRun run = r.Account.Run;
            if (run == null || run.ExecId != r.Str("exec_id")) throw new ApiError("GHR.QUEST.EXEC_NOT_FOUND");
            return run;
        }

        /// <summary>The battle is under way on the device (the game sends this once it has saved its continue point).</summary>
        [Api("/api/quest/sure")]
        object QuestSure(Request r) { RunOf(r); return new JsonObject { ["result"] = "success" }; }

        /// <summary>A battle won: the quest end. Rewards of one clear of the run's battle.</summary>
        [Api("/api/quest/end")]
        object QuestEnd(Request r)
        {
            QuestRun run = RunOf(r);
            r.Account.Run = null;
            var fought = new List<string>();
            foreach (JsonNode c in r.List("character_infos"))
                if (r.Account.Characters.ContainsKey(Str(c, "possession_id"))) fought.Add(Str(c, "possession_id"));
            JsonObject answer = Clear(r.Account, run.QuestId, run.BattleId, run.Waves, fought.Count > 0 ? fought : null);
            if (run.Support.Count > 0) {
                string kind = Str(run.Support, "kind");
                answer["support"] = new JsonObject { ["kind"] = kind, ["support_type"] = Str(run.Support, "support_type") };
                r.Account.FriendPoints += Const(kind == "admin" ? "fp_gain_guest" : kind == "friend" ? "fp_gain_use_friend" : "fp_gain_use_general");
            }
            return answer;
        }

        /// <summary>A quest with no battle (a story) cleared after its scene; or the run's battle, as the quest end.</summary>
        [Api("/api/quest/clear")]
        object QuestClear(Request r)
        {
            Account a = r.Account;
            if (a.Run != null && a.Run.QuestId == r.Str("quest_id") && a.Run.BattleId == r.Str("battle_id")) {
                QuestRun run = a.Run;
                a.Run = null;
                return Clear(a, run.QuestId, run.BattleId, run.Waves);
            }
            QuestRow(r);
            a.Quest(r.Str("quest_id")).Played++;
            a.LastGroup = r.Str("group_id");
            a.LastQuest = r.Str("quest_id");
            return Clear(a, r.Str("quest_id"), r.Str("battle_id"), BuildWaves(r.Str("battle_id"), ""));
        }

        /// <summary>One clear: drops into the items, exp into the rank, coins; the answer the result screen reads.</summary>
        JsonObject Clear(Account a, string questId, string battleId, JsonArray waves, List<string> fought = null)
        {
            JsonObject battle = Master.Row("quest_battle.json", "id", battleId);
            QuestRecord rec = a.Quest(questId);
            bool first = !rec.ClearedBattles.Contains(battleId);
            rec.ClearedBattles.Add(battleId);
            foreach (string adv in new[] { Str(battle, "btl_start_adv"), Str(battle, "btl_end_adv") })
                if (adv != "") a.StoriesSeen.Add(adv);   // the battle's story scenes are seen (the library shows them)
            JsonObject quest = Master.Row("quest_quest.json", "id", questId);
            if (Strs(quest, "btl_id_table").TrueForAll(b => rec.ClearedBattles.Contains(b))) rec.Cleared++;

            var dropsReward = new JsonArray();
            foreach (JsonNode wave in waves)
                foreach (JsonNode g in (JsonArray)wave["groups"])
                    foreach (JsonNode grid in (JsonArray)g["grids"])
                        foreach (JsonNode rw in (JsonArray)grid["reward"]) {
                            foreach (JsonNode o in (JsonArray)rw["objects"]) Grant(a, Str(o, "id"), Int(o, "number"));
                            dropsReward.Add(JsonNode.Parse(rw.ToJsonString()));
                        }
            var firstReward = new JsonArray();   // a plain list of rewards, as the result's first-clear popup reads it
            JsonObject firstGroup = Master.Row("item_reward_group.json", "id", Str(quest, "first_clr_rwd"));   // the game reads it as a reward group
            if (first && firstGroup != null && rec.Cleared == 1) {
                foreach (JsonNode rw in firstGroup["rwd_table"] as JsonArray ?? new JsonArray()) {
                    Grant(a, Str(rw, "rwd"), Math.Max(1, Int(rw, "min")));
                    firstReward.Add(new JsonObject { ["id"] = Str(rw, "rwd"), ["number"] = Math.Max(1, Int(rw, "min")), ["addition"] = 0 });
                }
            }
            int rankBefore = a.Rank;
            long expBefore = a.RankExp, coinBefore = a.Coins;
            a.RankExp += Int(battle, "clr_rwd_hero_exp");
            a.Coins += Int(battle, "clr_rwd_ep");
            foreach (JsonNode row in Master.Rows("hero_rank.json")) {
                int rank = Int(row, "rank");
                if (rank > a.Rank && a.RankExp >= Int(row, "req_exp")) a.Rank = rank;
            }
            if (a.Rank > rankBefore) { a.Ap = Math.Max(ApNow(a), ApMax(a)); a.ApUseTime = Now(); }   // a rank up fills AP to the new max
            if (fought == null) {
                fought = new List<string>();
                foreach (JsonNode f in a.Parties[a.PartyNo.ToString()]?["formation"] as JsonArray ?? new JsonArray())
                    if (Str(f, "owner_id") == a.PlayerId) fought.Add(Str(f, "chr_poss_id"));
            }
            var characters = new JsonArray();   // the result's character page (Characters.Parameter): before, after, bonus
            foreach (string id in fought) {
                JsonObject ch;
                if (!a.Characters.TryGetValue(id, out ch)) continue;
                Growth.AddIntimacy(Master, ch, 0);   // its level as the rule counts its exp (a new record holds 0)
                Growth.HoldEnhanced(ch);
                var before = ch.DeepClone();
                long from = Growth.AddIntimacy(Master, ch, Int(battle, "clr_rwd_int_exp"));
                JsonArray rewards = Growth.Arr((Master.Row("character.json", "id", Str(ch, "character_id")) ?? new JsonObject())["int_reward_table"]);
                for (long level = from + 1; level <= Growth.Num(ch["intimacy"]) && level - 1 < rewards.Count; level++)
                    GrantRewards(a, Growth.Str(rewards[(int)(level - 1)]), new JsonArray());   // each level reached gives its group, as a search's
                var after = (JsonObject)ch.DeepClone();
                // its memos (character_flavor's rel_cond_id_table), each released from the intimacy of its number (①: 1), as
                // the character detail shows them; the level-up page compares them
                int memos = Growth.Arr((Master.Row("character_flavor.json", "id", Str(ch, "character_id")) ?? new JsonObject())["rel_cond_id_table"]).Count;
                foreach (JsonObject record in new[] { (JsonObject)before, after }) {
                    var flavor = new JsonArray();
                    for (int m = 0; m < memos; m++) flavor.Add(new JsonObject { ["released"] = m + 1 <= Growth.Num(record["intimacy"]) });
                    record["flavor"] = flavor;
                }
                characters.Add(new JsonObject { ["before"] = before, ["after"] = after, ["bonus_exp"] = 0 });
            }
            return new JsonObject {
                ["rank"] = new JsonObject { ["before"] = rankBefore, ["after"] = a.Rank },
                ["rank_exp"] = new JsonObject { ["before"] = expBefore, ["after"] = a.RankExp },
                ["coin"] = new JsonObject { ["before"] = coinBefore, ["after"] = a.Coins },
                ["drops_reward"] = dropsReward,
                ["first_clear_reward"] = firstReward,
                ["common_clear_reward"] = new JsonArray(),
                ["battle_first_clear"] = first,
                ["characters"] = characters,
            };
        }

        /// <summary>A reward (item_reward row) into the account: an item's count, or coins.</summary>
        void Grant(Account a, string rewardId, long number)
        {
            JsonObject reward = Master.Row("item_reward.json", "id", rewardId);
            if (reward == null) return;
            string type = Str(reward, "type");
            if (type == "coin") a.Coins += number;
            else if (Str(reward, "item_id") != "") a.AddItem(Str(reward, "item_id"), number);
        }

        // ---- defeat: continue or retire ----

        [Api("/api/quest/itemcontinue")]
        object QuestItemContinue(Request r)
        {
            QuestRun run = RunOf(r);
            JsonObject itemRow = Master.Row("environment_parameter.json", "id", "continue_item_id");
            string item = itemRow == null ? "" : Str(itemRow, "value");
            int need = (int)Math.Max(1, Const("continue_ticket"));
            if (item == "" || r.Account.Item(item) < need) throw new ApiError("GHR.ITEM.SHORTAGE");
            r.Account.AddItem(item, -need);
            run.ItemContinues++;
            return new JsonObject { ["result"] = "success" };
        }

        /// <summary>Stones are spent as the continue screen counts them (paid + extra + game): free stones first (extra,
        /// then game), then paid ones, which only a test's own call grants (Store.cs). The answer carries the balances left.</summary>
        [Api("/api/quest/stonecontinue")]
        object QuestStoneContinue(Request r)
        {
            QuestRun run = RunOf(r);
            Account a = r.Account;
            int need = (int)Const("continue_stone");
            if (a.GameStones + a.ExtraStones + a.PaidStones < need) throw new ApiError("GHR.STONE.SHORTAGE");
            int fromExtra = Math.Min(a.ExtraStones, need);
            int fromGame = Math.Min(a.GameStones, need - fromExtra);
            a.ExtraStones -= fromExtra;
            a.GameStones -= fromGame;
            a.PaidStones -= need - fromExtra - fromGame;
            run.StoneContinues++;
            return new JsonObject { ["result"] = "success", ["paid_stones"] = a.PaidStones, ["extra_stones"] = a.ExtraStones, ["game_stones"] = a.GameStones };
        }

        /// <summary>The run ends with nothing gained; the AP spent stays spent.</summary>
        [Api("/api/quest/retire")]
        object QuestRetire(Request r)
        {
            RunOf(r);
            r.Account.Run = null;
            return new JsonObject { ["result"] = "success" };
        }

        // ---- skip tickets ----

        /// <summary>n clears of a cleared quest at once: n tickets (the quest's skip_tix item) and n times the AP.</summary>
        [Api("/api/quest/skip")]
        object QuestSkip(Request r)
        {
            Account a = r.Account;
            JsonObject quest = QuestRow(r);
            int n = r.Int("number");
            string ticket = Str(quest, "skip_tix");
            if (n <= 0 || ticket == "" || !a.Quest(Str(quest, "id")).ClearedBattles.Contains(r.Str("battle_id"))) throw new ApiError("GHR.QUEST.SKIP_NG");
            if (a.Item(ticket) < n) throw new ApiError("GHR.ITEM.SHORTAGE");
            UseAp(a, Int(Master.Row("quest_battle.json", "id", r.Str("battle_id")), "csm_ap") * n);
            a.AddItem(ticket, -n);
            var results = new JsonArray();
            for (int i = 0; i < n; i++) {
                a.Quest(Str(quest, "id")).Played++;
                results.Add(Clear(a, Str(quest, "id"), r.Str("battle_id"), BuildWaves(r.Str("battle_id"), "")));
            }
            return new JsonObject { ["results"] = results };
        }
    }
}
