// Stand-in for the game's server (see StandInServer.cs): the player record. Sign-up seeds it from master data
// (hero_rank for rank 1, environment_parameter for the starting currencies and possession limits); the name is
// checked against the stand-in's own short list of refused words (RefusedWords), as the real server checks its
// own. Options and the login bonus days are kept per account.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>The stand-in's own refused words: a name or party name holding one is refused with GHR.WORD.NG.</summary>
        public static readonly string[] RefusedWords = { "badword", "ばか", "死ね" };

        /// <summary>Seconds one AP takes to come back: environment_parameter player_ap_cure_second, as the game's AP
        /// display (CApInfo) counts it (300 where the table has none), up to the rank's AP.</summary>
        long ApCureSeconds() { long s = Const("player_ap_cure_second"); return s > 0 ? s : 300; }

        /// <summary>A hero_rank row by rank; the last row past the table.</summary>
        JsonObject RankRow(int rank)
        {
            JsonObject row = Master.Row("hero_rank.json", "rank", rank.ToString());
            if (row == null && Master.Rows("hero_rank.json").Count > 0) row = Master.Rows("hero_rank.json").Last() as JsonObject;
            return row ?? new JsonObject();
        }

        /// <summary>An environment_parameter (DConstDef) value as a number; 0 if the table has none.</summary>
        long Const(string id)
        {
            long v;
            JsonObject row = Master.Row("environment_parameter.json", "id", id);
            return row != null && long.TryParse(row["value"]?.ToString(), out v) ? v : 0;
        }

        public int ApMax(Account a) { return Int(RankRow(a.Rank), "ap"); }

        /// <summary>AP now: the AP at the last use, plus what came back since.</summary>
        public int ApNow(Account a)
        {
            int max = ApMax(a);
            if (a.Ap >= max) return a.Ap;
            int back = (int)((Now() - a.ApUseTime).TotalSeconds / ApCureSeconds());
            return Math.Min(max, a.Ap + Math.Max(0, back));
        }

        /// <summary>Spends AP (or gives it back with a negative n); refused when short.</summary>
        public void UseAp(Account a, int n)
        {
            int now = ApNow(a);
            if (now < n) throw new ApiError("GHR.AP.SHORTAGE");
            a.Ap = now - n;
            a.ApUseTime = Now();
        }

        /// <summary>Refuses a text holding one of the stand-in's refused words.</summary>
        static void CheckWords(string text)
        {
            foreach (string w in RefusedWords)
                if (text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) throw new ApiError("GHR.WORD.NG");
        }

        /// <summary>The player record in the form CNetworkRequest._ReqponsePlayerCommon reads, possessions included.</summary>
        public JsonObject PlayerRecord(Account a)
        {
            JsonObject rank = RankRow(a.Rank);
            int ap = ApNow(a), apMax = ApMax(a);
            DateTime full = Now().AddSeconds((apMax - ap) * ApCureSeconds());
            GrowthHeld(a);
            return new JsonObject {
                ["player_id"] = a.PlayerId,
                ["player_short_id"] = a.ShortId,
                ["name"] = a.Name,
                ["sex_id"] = a.Sex,
                ["message"] = a.Message,
                ["birthday"] = a.Birthday,
                ["payment_birthday"] = a.PaymentBirthday,
                ["rank"] = a.Rank,
                ["rank_exp"] = a.RankExp,
                ["rank_max"] = Master.Rows("hero_rank.json").Count,
                ["ap"] = ap,
                ["ap_max"] = apMax,
                ["ap_use_datetime"] = a.ApUseTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ["ap_recover_time"] = full.ToString("yyyy-MM-dd HH:mm:ss"),
                ["party_cost"] = Int(rank, "cost"),
                ["friend_max"] = Int(rank, "frnd_reg_num"),
                ["login_continuous_days"] = a.LoginContinuousDays,
                ["login_total_days"] = a.LoginTotalDays,
                ["next_login_bonus_days"] = a.LoginTotalDays + 1,
                ["fragm_max"] = Const("player_fragment_possession_max"),
                ["fragm_over_max"] = Const("player_fragment_possession_overflow_max"),
                ["paid_stones"] = a.PaidStones,   // granted only by a test's own call (Store.cs)
                ["extra_stones"] = a.ExtraStones,
                ["game_stones"] = a.GameStones,
                ["coins"] = a.Coins,
                ["friend_points"] = a.FriendPoints,
                ["characters"] = new JsonArray(a.Characters.Values.Select(c => (JsonNode)c.DeepClone()).ToArray()),
                ["fragments"] = new JsonArray(a.Fragments.Values.Select(c => (JsonNode)c.DeepClone()).ToArray()),
                ["overflows"] = new JsonArray(),
                ["hero_fragments"] = new JsonArray(a.HeroFragments.Values.Select(c => (JsonNode)c.DeepClone()).ToArray()),
                ["items"] = new JsonArray(a.Items.Select(i => (JsonNode)new JsonObject { ["item_id"] = i.Key, ["item_quantity"] = i.Value }).ToArray()),
            };
        }

        /// <summary>Sign-up: the player record is seeded from master data: rank 1 with its full AP, the starting
        /// stones and coins of environment_parameter (signup_game_stones, signup_coins), and the hero fragment gfr_001.</summary>
        [Api("/api/player/signup")]
        object SignUp(Request r)
        {
            Account a = r.Account;
            if (a.SignedUp) throw new ApiError("GHR.PLAYER.EXISTS");
            a.SignedUp = true;
            a.Rank = 1;
            a.RankExp = 0;
            a.Ap = ApMax(a);
            a.ApUseTime = Now();
            a.GameStones = (int)Const("signup_game_stones");
            a.Coins = Const("signup_coins");
            a.LastLogin = Now();
            // The parties the game keeps (CGameWork.m_PartyData: 10, each of 7 slots), all empty.
            for (int p = 0; p < 10; p++)
                a.Parties[p.ToString()] = new JsonObject { ["name"] = "", ["hero_fragm"] = "", ["formation"] = EmptyFormation(a) };
            // The hero fragment the tutorial's last battle equips (CTutorial.FixedBattleStart looks for gfr_001), at
            // level 1; each hero skill of its row is held at level 1, released when it has no release condition.
            string hf = a.NewPossessionId();
            JsonObject frag = Master.Row("hero_fragment.json", "id", "gfr_001");
            var hfs = new JsonArray();
            foreach (JsonNode c in frag["role_rel_cond_table"].AsArray())
                hfs.Add(new JsonObject { ["skill_group_id"] = Str(c, "hs_id"), ["lv"] = 1, ["enh"] = 0, ["released"] = Str(c, "role_rel_cond") == "",
                    ["skill_candidate"] = new JsonArray(GachaFirstSkill("skill_hero_level_group.json", Str(c, "hs_id"), "hs_id")) });
            a.HeroFragments[hf] = new JsonObject { ["possession_id"] = hf, ["fragm_id"] = "gfr_001", ["fragm_exp"] = 0, ["fragm_lv"] = 1, ["fragm_enable"] = 1, ["hfs"] = hfs };
            return new JsonObject { ["player_id"] = a.PlayerId, ["player_short_id"] = a.ShortId };
        }

        [Api("/api/player/gets")]
        object PlayerGets(Request r) { return PlayerRecord(r.Account); }

        /// <summary>Name, sex, message and birthdays; a name or message holding a refused word is refused. As the
        /// callers imply (CPlayerProfile's comment, birthday and sex changes send an empty name, its name, comment and
        /// birthday changes sex -1), an empty name, sex -1 or an empty birthday leave the stored one as it is; the
        /// message is always sent, so it is always set. A purchase birth date, once set, stays (the age cap rests on it).</summary>
        [Api("/api/player/sets")]
        object PlayerSets(Request r)
        {
            Account a = r.Account;
            string name = r.Str("name").Trim();
            if (name.Length == 0) name = a.Name;
            if (name.Length == 0) throw new ApiError("GHR.PLAYER.NAME_EMPTY");
            CheckWords(name);
            CheckWords(r.Str("message"));
            a.Name = name;
            if (r.Int("sex_id") >= 0) a.Sex = r.Int("sex_id");
            a.Message = r.Str("message");
            if (r.Str("birthday").Length > 0) a.Birthday = r.Str("birthday");
            if (r.Str("payment_birthday").Length > 0 && a.PaymentBirthday.Length == 0) a.PaymentBirthday = r.Str("payment_birthday");
            return PlayerRecord(a);
        }

        /// <summary>Another player's name and rank by short id (DeviceRecover shows whose data it brings back).</summary>
        [Api("/api/player/inquiry")]
        object PlayerInquiry(Request r)
        {
            Account other = AccountByShortId(r.Long("player_id"));
            if (other == null || !other.SignedUp) throw new ApiError("GHR.PLAYER.NOT_FOUND", 404);
            return new JsonObject { ["name"] = other.Name, ["rank"] = other.Rank };
        }

        [Api("/api/viewerid/set")]
        object ViewerIdSet(Request r)
        {
            long viewer = r.Long("viewer_id");
            if (viewer != 0) {
                Account other = AccountByViewer(viewer);
                if (other != null && other != r.Account) throw new ApiError("DAS.PROVIDER.PLAYER_EXISTS", 409);
                r.Account.ViewerId = viewer;
            }
            return new JsonObject();
        }

        /// <summary>A word (party name, support name) checked against the refused words. Refused with the code the
        /// asking screen keeps its window open for (CHomeParty: PAR_420, CHomeSupportSetName: SUP_410).</summary>
        [Api("/api/word/check")]
        object WordCheck(Request r)
        {
            try { CheckWords(r.Str("word")); }
            catch (ApiError) { throw new ApiError(r.Str("type") == "support" ? "SUP_410" : "PAR_420"); }
            return new JsonObject { ["result"] = true };
        }

        /// <summary>The birth date for purchases, once (the game sends it while it is unset); answers the age on the
        /// server's day.</summary>
        [Api("/api/birthdate/register")]
        object BirthdateRegister(Request r)
        {
            if (r.Account.PaymentBirthday.Length > 0) throw new ApiError("GHR.BIRTHDATE.EXISTS");
            DateTime birth;
            try { birth = new DateTime(r.Int("year"), r.Int("month"), r.Int("day")); }
            catch (ArgumentOutOfRangeException) { throw new ApiError("GHR.BIRTHDATE.INVALID"); }
            DateTime today = Now().Date;
            if (birth > today) throw new ApiError("GHR.BIRTHDATE.INVALID");
            r.Account.PaymentBirthday = birth.ToString("yyyy-MM-dd");
            return new JsonObject { ["age"] = AgeOn(birth, today) };
        }

        static int AgeOn(DateTime birth, DateTime day)
        {
            return day.Year - birth.Year - (day < birth.AddYears(day.Year - birth.Year) ? 1 : 0);
        }

        [Api("/api/option/get")]
        object OptionGet(Request r)
        {
            JsonObject o = (JsonObject)r.Account.Options.DeepClone();
            return o;
        }

        /// <summary>Keeps the options the game sends (favourite character, system, push); option/get gives them back.</summary>
        [Api("/api/option/set")]
        object OptionSet(Request r)
        {
            JsonObject o = r.Account.Options;
            if (r.Has("favourite_character")) o["favourite_charactor"] = r.Str("favourite_character");
            if (r.Body["system"] is JsonObject s) o["system"] = s.DeepClone();
            if (r.Body["push"] is JsonObject p) o["push"] = p.DeepClone();
            return new JsonObject();
        }

        /// <summary>A condition the game reports done (DeviceRegister: the md5 of the mission id "bp1_07" once the
        /// ID/password is set); kept, so the mission it names counts as cleared.</summary>
        [Api("/api/condition/connect")]
        object ConditionConnect(Request r)
        {
            if (r.Str("hash").Length == 0) throw new ApiError("GHR.PARAMETER.INVALID");
            r.Account.ConnectHashes.Add(r.Str("hash"));
            return new JsonObject();
        }
    }

    public sealed partial class Account
    {
        public readonly HashSet<string> ConnectHashes = new HashSet<string>();   // /api/condition/connect
    }
}
