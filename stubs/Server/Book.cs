// Stand-in for the game's server (see StandInServer.cs): the library (/api/book/character, fragment, opus, story).
// Each answer lists the rows of the table's book registration master (character_book_registration.json, ...) with
// their visibility: 2 (shown) when the player holds or has seen what the row names, 1 (greyed) otherwise; "date_time"
// is when it became shown (kept per account). What names the row: for characters book_rel_character_id (a character
// held); for the others book_rel_cond, a row of book_release_condition.json whose point_table entries count, by type,
//   character: a character held with id arg1; fragment: a fragment held with id arg1; story: story arg1 seen;
// and is met when their points reach total_point. A row without a condition is shown.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Stories (story_book_registration ids, or the quests' story ids) the player has seen.</summary>
        public readonly HashSet<string> StoriesSeen = new HashSet<string>();
        /// <summary>When each library entry was first shown, by table and id.</summary>
        public readonly Dictionary<string, DateTime> BookShown = new Dictionary<string, DateTime>();
    }

    public sealed partial class StandInServer
    {
        static bool HoldsCharacter(Account a, string id)
        {
            foreach (JsonObject c in a.Characters.Values) if (Str(c, "character_id") == id) return true;
            return false;
        }

        static bool HoldsFragment(Account a, string id)
        {
            foreach (JsonObject f in a.Fragments.Values) if (Str(f, "fragm_id") == id) return true;
            return false;
        }

        bool BookReleased(Account a, string condId)
        {
            if (condId == "") return true;
            JsonObject cond = Master.Row("book_release_condition.json", "id", condId);
            if (cond == null) return false;
            long points = 0;
            if (cond["point_table"] is JsonArray table)
                foreach (JsonNode n in table) {
                    if (!(n is JsonObject e)) continue;
                    string type = Str(e, "type"), arg = Str(e, "arg1");
                    bool met = type == "character" ? HoldsCharacter(a, arg)
                             : type == "fragment" ? HoldsFragment(a, arg)
                             : type == "story" && a.StoriesSeen.Contains(arg);
                    if (met) points += Num(e, "point");
                }
            return points >= Num(cond, "total_point");
        }

        JsonObject BookAnswer(Account a, string table, Func<JsonObject, bool> shown)
        {
            var book = new JsonArray();
            foreach (JsonNode n in Master.Rows(table)) {
                if (!(n is JsonObject row)) continue;
                string key = table + "/" + Str(row, "id");
                bool on = shown(row);
                if (on && !a.BookShown.ContainsKey(key)) a.BookShown[key] = Now();
                book.Add(new JsonObject {
                    ["id"] = Str(row, "id"),
                    ["visibility"] = on ? 2 : 1,
                    ["is_new"] = false,
                    ["date_time"] = on ? a.BookShown[key].ToString("yyyy-MM-dd HH:mm:ss") : "",
                });
            }
            return new JsonObject { ["book"] = book };
        }

        [Api("/api/book/character")]
        object BookCharacter(Request r)
        {
            return BookAnswer(r.Account, "character_book_registration.json", row => HoldsCharacter(r.Account, Str(row, "book_rel_character_id")));
        }

        [Api("/api/book/fragment")]
        object BookFragment(Request r)
        {
            return BookAnswer(r.Account, "fragment_book_registration.json", row => BookReleased(r.Account, Str(row, "book_rel_cond")));
        }

        [Api("/api/book/opus")]
        object BookOpus(Request r)
        {
            return BookAnswer(r.Account, "opus_book_registration.json", row => BookReleased(r.Account, Str(row, "book_rel_cond")));
        }

        [Api("/api/book/story")]
        object BookStory(Request r)
        {
            return BookAnswer(r.Account, "story_book_registration.json", row => BookReleased(r.Account, Str(row, "book_rel_cond")));
        }
    }
}
