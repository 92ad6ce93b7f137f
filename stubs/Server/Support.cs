// Stand-in for the game's server (see StandInServer.cs): support sets (/api/support/gets, /api/support/sets) and the
// supporters offered for a quest (/api/support/list), and the form in which another player is shown (friends, search,
// supporters): name, rank, comment, last login and, for each class slot, the character and fragment of the player's
// selected support set, in the records' own form. A player who never set one shows the first character held but
// the heroine in the "all" slot (the plainest rule: someone is always offered; the heroine is the party's partner).
// /api/support/list offers the battle's staff helpers (quest_fixed_guest rows the battle names), then the friends, then the
// other players the stand-in holds, up to support_max (10) in all.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>The support sets as /api/support/sets sent them (deck_list), null until set.</summary>
        public JsonArray SupportDecks;
        /// <summary>The selected support set (select).</summary>
        public int SupportSelect;
    }

    public sealed partial class StandInServer
    {
        /// <summary>The class slots of a support set, in the game's order (CFriendFilter.ToIndex).</summary>
        static readonly string[] SupportSlots = { "all", "braver", "shooter", "penetrator", "mystic", "strider", "crusher", "trickstar", "ignite", "extend" };

        const int SupportMax = 10;

        /// <summary>The selected set's slots: slot -> (character possession id, fragment possession id).</summary>
        static Dictionary<string, (string chara, string fragment)> SupportDeck(Account a)
        {
            var deck = new Dictionary<string, (string, string)>();
            if (a.SupportDecks != null)
                foreach (JsonNode n in a.SupportDecks)
                    if (n is JsonObject set && Num(set, "index") == a.SupportSelect && set["deck"] is JsonObject slots)
                        foreach (string slot in SupportSlots)
                            if (slots[slot] is JsonObject s) deck[slot] = (Str(s, "character"), Str(s, "fragment"));
            if (a.SupportDecks == null)
                foreach (var held in a.Characters) if (Num(held.Value, "heroine") == 0) { deck["all"] = (held.Key, ""); break; }
            return deck;
        }

        /// <summary>Another player as the game's friend and supporter lists read one (CFriendData, CSupportGuestUsers).</summary>
        static JsonObject PlayerEntry(Account other, string kind, int index = 0)
        {
            var deck = SupportDeck(other);
            var characters = new JsonObject();
            foreach (string slot in SupportSlots) {
                (string chara, string fragment) held;
                deck.TryGetValue(slot, out held);
                JsonObject c, f;
                characters[slot] = new JsonObject {
                    ["character"] = held.chara != null && other.Characters.TryGetValue(held.chara, out c) ? c.DeepClone() : new JsonObject(),
                    ["fragment"] = held.fragment != null && other.Fragments.TryGetValue(held.fragment, out f) ? f.DeepClone() : new JsonObject(),
                };
            }
            return new JsonObject {
                ["index"] = index,
                ["owner_id"] = other.PlayerId,
                ["name"] = other.Name,
                ["herorank"] = other.Rank,
                ["login_dt"] = other.LastLogin.ToString("yyyy-MM-dd HH:mm:ss"),
                ["comment"] = other.Message,
                ["kind"] = kind,
                ["short_id"] = other.ShortId,
                ["characters"] = characters,
            };
        }

        JsonObject GuestSkill(string chara, string table, string column) =>
            FirstLevelSkill(table, Master.Row("character.json", "id", chara)?[column]?.ToString() ?? "", column);

        [Api("/api/support/list")]
        object SupportList(Request r)
        {
            Account a = r.Account;
            var list = new JsonArray();
            // The battle's staff helpers (its adm_cre_gst, sent as admin_support): each a quest_fixed_guest row, offered
            // first as kind "admin", its character at no exp under the id the battle names (the screen matches on it).
            foreach (string id in r.Strs("admin_support")) {
                JsonObject guest = Master.Row("quest_fixed_guest.json", "id", id);
                if (guest == null) continue;
                var c = new JsonObject { ["possession_id"] = id, ["character_id"] = Str(guest, "chara_id"), ["exp"] = 0, ["obtain"] = 1, ["rebuild"] = 0,
                    ["ex_lv"] = 0, ["intimacy"] = 0, ["as"] = new JsonArray(), ["ps"] = new JsonArray(),
                    // its special and rotation skills (the character row's ss_id, rs_id) at level 1, their groups' first skill the
                    // candidate the battle fights with, as a drawn character's: the party screen shows their levels
                    ["ss"] = GuestSkill(Str(guest, "chara_id"), "skill_special_level_group.json", "ss_id"),
                    ["rs"] = GuestSkill(Str(guest, "chara_id"), "skill_rotation_level_group.json", "rs_id") };
                Growth.Derive(Master, c);
                var characters = new JsonObject();
                foreach (string slot in SupportSlots)
                    characters[slot] = new JsonObject { ["character"] = slot == "all" ? c : new JsonObject(), ["fragment"] = new JsonObject() };
                list.Add(new JsonObject { ["index"] = list.Count, ["owner_id"] = "", ["name"] = "", ["herorank"] = 1, ["login_dt"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
                    ["comment"] = "", ["kind"] = "admin", ["short_id"] = 0, ["characters"] = characters });
            }
            var others = new List<Account>();
            foreach (Account o in Accounts) if (o != a && a.Friends.Contains(o.ShortId)) others.Add(o);
            foreach (Account o in Accounts) if (o != a && !a.Friends.Contains(o.ShortId)) others.Add(o);
            foreach (Account o in others) {
                if (list.Count >= SupportMax) break;
                list.Add(PlayerEntry(o, a.Friends.Contains(o.ShortId) ? "friend" : "other", list.Count));
            }
            return new JsonObject { ["support"] = list };
        }

        [Api("/api/support/gets")]
        object SupportGets(Request r)
        {
            Account a = r.Account;
            var decks = new JsonArray();
            if (a.SupportDecks != null) foreach (JsonNode n in a.SupportDecks) decks.Add(n.DeepClone());
            else {
                var deck = SupportDeck(a);
                for (int i = 0; i < 3; i++) {
                    var slots = new JsonObject();
                    foreach (string slot in SupportSlots) {
                        (string chara, string fragment) held;
                        deck.TryGetValue(slot, out held);
                        slots[slot] = new JsonObject { ["character"] = i == 0 ? held.chara ?? "" : "", ["fragment"] = i == 0 ? held.fragment ?? "" : "" };
                    }
                    decks.Add(new JsonObject { ["index"] = i, ["name"] = "", ["deck"] = slots });
                }
            }
            return new JsonObject { ["select"] = a.SupportSelect, ["deck_list"] = decks };
        }

        /// <summary>Keeps the sets as sent; a character or fragment the player does not hold is refused.</summary>
        [Api("/api/support/sets")]
        object SupportSets(Request r)
        {
            Account a = r.Account;
            JsonArray decks = r.List("deck_list");
            foreach (JsonNode n in decks)
                if (n is JsonObject set && set["deck"] is JsonObject slots)
                    foreach (var slot in slots)
                        if (slot.Value is JsonObject s) {
                            string c = Str(s, "character"), f = Str(s, "fragment");
                            if ((c != "" && !a.Characters.ContainsKey(c)) || (f != "" && !a.Fragments.ContainsKey(f)))
                                throw new ApiError("GHR.SUPPORT.NOT_POSSESSED");
                        }
            a.SupportDecks = (JsonArray)decks.DeepClone();
            a.SupportSelect = r.Int("select");
            return new JsonObject();
        }
    }
}
