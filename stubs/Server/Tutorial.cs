// Stand-in for the game's server (see StandInServer.cs): tutorial progress. The progress ids are the rows of the
// tutorial_progress table; register marks one done, skip ("version": "all") marks every row done, list answers the
// ids done. The tutorial's characters (see TutorialGift) come with the skip, or with "tutorial_dl_start", the step the
// game registers once the tutorial's last story has played (its download and Home follow); a step's reward group (see
// TutorialReward) with the played step only. Also the guest of the start
// (/api/quest/fixed, quest_fixed_guest rows): the character a fixed party id names, built from its row.
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        [Api("/api/tutorial/list")]
        object TutorialList(Request r)
        {
            var list = new JsonArray();
            foreach (string id in r.Account.Tutorials) list.Add(id);
            return new JsonObject { ["tutorial_list"] = list };
        }

        /// <summary>One step done; an id the tutorial_progress table doesn't hold is refused.</summary>
        [Api("/api/tutorial/register")]
        object TutorialRegister(Request r)
        {
            string id = r.Str("tutorial_id");
            if (Master.Row("tutorial_progress.json", "id", id) == null) throw new ApiError("GHR.TUTORIAL.NOT_FOUND");
            bool first = r.Account.Tutorials.Add(id);
            if (id == "tutorial_dl_start") { TutorialGift(r.Account); TutorialParty(r.Account); }
            if (first) TutorialReward(r.Account, id);
            return new JsonObject { ["tutorial_list"] = TutorialIds(r.Account) };
        }

        /// <summary>The skip the Title offers before the tutorial: every step done, and the tutorial's characters.</summary>
        [Api("/api/tutorial/skip")]
        object TutorialSkip(Request r)
        {
            if (r.Str("version") != "all") throw new ApiError("GHR.PARAMETER.INVALID");
            foreach (JsonNode row in Master.Rows("tutorial_progress.json"))
                if (row?["id"] != null) r.Account.Tutorials.Add(row["id"].ToString());
            TutorialGift(r.Account);
            return new JsonObject { ["tutorial_list"] = TutorialIds(r.Account) };
        }

        /// <summary>Rule of the stand-in (the real server's lives only there): the tutorial gives the characters its
        /// last battle lends, the party the story goes on with (tutorial_battle_03001, the Title's last FixedBattleStart ->
        /// quest_battle adm_cre_party_id -> quest_fixed_party frames -> quest_fixed_guest chara_id), each once, newly held;
        /// the first party then holds them (Party.cs). The first battle's prologue party is lent only.</summary>
        void TutorialGift(Account a)
        {
            JsonObject battle = Master.Row("quest_battle.json", "id", Master.Row("tutorial_battle.json", "id", "tutorial_battle_03001")?["tutorial_battle"]?.ToString() ?? "");
            JsonObject party = battle == null ? null : Master.Row("quest_fixed_party.json", "id", battle["adm_cre_party_id"]?.ToString() ?? "");
            foreach (JsonNode f in party?["frame_slct_table"] as JsonArray ?? new JsonArray()) {
                string chara = Master.Row("quest_fixed_guest.json", "id", f?["qst_fix_chara"]?.ToString() ?? "")?["chara_id"]?.ToString();
                if (chara != null && GachaFindCharacter(a, chara) == null) GachaNewCharacter(a, chara);
            }
        }

        /// <summary>Rule of the stand-in: after the played tutorial the first party holds the tutorial's characters from its
        /// second front slot on (slots 3, 4, ...), leaving the first front slot (2) to the character Home's party guide sets
        /// there (CHome.PartyTutorialCoroutine asks that slot empty); the support's slot stands third in front (4, its
        /// character to 6), as the fourth battle's guide (CBattleTutorial Part 4) taps the support's panel, which only a
        /// front panel takes. The skip keeps Party.cs's plain fill.</summary>
        void TutorialParty(Account a)
        {
            JsonArray formation = (JsonArray)((JsonObject)Parties(a)[0])["formation"];
            var own = (JsonArray)((JsonObject)a.Parties["0"])["formation"];
            for (int n = SlotOrder.Length - 1; n > 0; n--) own[SlotOrder[n]] = formation[SlotOrder[n - 1]].DeepClone();
            own[SlotOrder[0]] = EmptyFormation(a)[SlotOrder[0]].DeepClone();
            JsonNode support = own[6].DeepClone();
            own[6] = own[4].DeepClone();
            own[4] = support;
        }

        /// <summary>Rule of the stand-in: a step whose id names an item_reward_group row gives that group the first time it is
        /// registered, each reward at its min: a character newly held, an item to the items. "tutorial_dl_start"'s gives what
        /// Home's enhancement guide asks (CCharacterList, CCharacterEnhancement.ChrTutorial): frb_ende_001 and its two
        /// materials. The skip registers no step, and marks that guide done.</summary>
        void TutorialReward(Account a, string id)
        {
            foreach (JsonNode rw in Growth.Arr(Master.Row("item_reward_group.json", "id", id)?["rwd_table"])) {
                JsonObject reward = Master.Row("item_reward.json", "id", Growth.Str(rw?["rwd"]));
                string chara = Growth.Str(reward?["character_id"]), item = Growth.Str(reward?["item_id"]);
                if (chara != "" && GachaFindCharacter(a, chara) == null) GachaNewCharacter(a, chara);
                else if (item != "") a.AddItem(item, Growth.Num(rw["min"]));
            }
        }

        static JsonArray TutorialIds(Account a)
        {
            var list = new JsonArray();
            foreach (string id in a.Tutorials) list.Add(id);
            return list;
        }

        /// <summary>A guest character (quest_fixed_guest row) in the form CCharacters.CParameter reads: the record a newly
        /// held character of its chara_id has (skills and stats from master data, at level 1; the rows' chara_lv are 1),
        /// held by no player, under the row's id, with the row's enhancements.</summary>
        JsonObject GuestCharacter(JsonObject row)
        {
            JsonObject c = GachaNewCharacter(new Account(), row["chara_id"]?.ToString());
            c["player_id"] = "";
            c["possession_id"] = row["id"]?.ToString();
            foreach (string stat in Growth.Stats) c["enhanced_" + stat] = Int(row, "ex_" + stat);
            return c;
        }

        /// <summary>The characters of fixed party ids (quest_fixed_guest rows); an unknown id is refused.</summary>
        [Api("/api/quest/fixed", Fallback = true)]
        object QuestFixed(Request r)
        {
            var parties = new JsonArray();
            foreach (string id in r.Strs("fixed_party")) {
                JsonObject row = Master.Row("quest_fixed_guest.json", "id", id);
                if (row == null) throw new ApiError("GHR.QUEST.NOT_FOUND");
                parties.Add(new JsonObject { ["character"] = GuestCharacter(row), ["fragment"] = new JsonObject() });
            }
            return new JsonObject { ["fixed_party"] = parties };
        }
    }
}
