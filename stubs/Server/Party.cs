// Stand-in for the game's server (see StandInServer.cs): parties. Ten parties of seven slots each (slot 6 is the
// support's), their names and hero fragments, kept per account in the form the game's CPartyData reads.
// Rule of the stand-in: until the player sets one, party 1 holds the characters the player owns (not the heroine), in the order they
// were obtained, in the battle's order of the own slots (2, 3, 4 stand in front, then 5, 0, 1: CUnitManager takes
// slot (i + 2) % 7 for its i-th unit), and the other parties are empty.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>The player has set a party (/api/party/sets): the stand-in's first party is no longer filled.</summary>
        public bool PartiesSet;
    }

    public sealed partial class StandInServer
    {
        const int PartyCount = 10, PartySlots = 7;
        static readonly int[] SlotOrder = { 2, 3, 4, 5, 0, 1 };

        /// <summary>The account's parties (Account.Parties, by party number, seeded empty at sign-up), each {"name",
        /// "hero_fragm", "formation": [7 x {owner_id, chr_poss_id, frg_poss_id, support_type}]}; until the player sets
        /// one, an empty first party holds the owned characters as the rule says.</summary>
        JsonArray Parties(Account a)
        {
            var owned = new List<string>();
            foreach (var c in a.Characters) if (Num(c.Value, "heroine") == 0) owned.Add(c.Key);   // the heroine is the party's partner, no member
            if (!a.PartiesSet && a.Parties["0"] is JsonObject first && owned.Count > 0) {
                var formation = (JsonArray)first["formation"];
                bool empty = true;
                foreach (JsonNode f in formation) if (Str(f, "chr_poss_id") != "") empty = false;
                for (int n = 0; empty && n < SlotOrder.Length && n < owned.Count; n++)
                    formation[SlotOrder[n]] = new JsonObject { ["owner_id"] = a.PlayerId, ["chr_poss_id"] = owned[n], ["frg_poss_id"] = "", ["support_type"] = "" };
            }
            var list = new JsonArray();
            for (int p = 0; p < PartyCount; p++) {
                if (a.Parties[p.ToString()] == null)
                    a.Parties[p.ToString()] = new JsonObject { ["name"] = "", ["hero_fragm"] = "", ["formation"] = EmptyFormation(a) };
                list.Add(a.Parties[p.ToString()].DeepClone());
            }
            return list;
        }

        /// <summary>Seven empty slots: the own slots (0-5) are the player's (CPartyData.IsGuestSupport reads a slot of
        /// another owner as the guest's), the support's slot 6 has no owner.</summary>
        static JsonArray EmptyFormation(Account a)
        {
            var formation = new JsonArray();
            for (int i = 0; i < PartySlots; i++)
                formation.Add(new JsonObject { ["owner_id"] = i == PartySlots - 1 ? "" : a.PlayerId, ["chr_poss_id"] = "", ["frg_poss_id"] = "", ["support_type"] = "" });
            return formation;
        }

        JsonObject PartyAnswer(Account a)
        {
            return new JsonObject { ["party_no"] = a.PartyNo, ["parties"] = Parties(a) };
        }

        [Api("/api/party/gets")]
        object PartyGets(Request r) { return PartyAnswer(r.Account); }

        /// <summary>The parties sent replace those of the same number; a character or fragment the player does not own
        /// in an own slot is refused.</summary>
        [Api("/api/party/sets")]
        object PartySets(Request r)
        {
            Account a = r.Account;
            Parties(a);
            foreach (JsonNode p in r.List("parties")) {
                int no = Int(p, "party_no");
                if (no < 0 || no >= PartyCount) throw new ApiError("GHR.PARTY.NG");
                JsonObject party = p["party"] as JsonObject ?? new JsonObject();
                var formation = new JsonArray();
                foreach (JsonNode f in party["formation"] as JsonArray ?? new JsonArray()) {
                    string owner = Str(f, "owner_id"), chr = Str(f, "chr_poss_id"), frg = Str(f, "frg_poss_id");
                    if (owner == a.PlayerId && ((chr != "" && !a.Characters.ContainsKey(chr)) || (frg != "" && !a.Fragments.ContainsKey(frg))))
                        throw new ApiError("GHR.PARTY.NG");
                    formation.Add(new JsonObject { ["owner_id"] = owner, ["chr_poss_id"] = chr, ["frg_poss_id"] = frg, ["support_type"] = Str(f, "support_type") });
                }
                var slot = (JsonObject)a.Parties[no.ToString()];
                slot["name"] = Str(party, "name");
                slot["formation"] = formation;
            }
            a.PartiesSet = true;
            a.PartyNo = r.Int("party_no", a.PartyNo);
            // a fragment in an own slot of any party is equipped (Fragment.cs refuses its sale)
            var equipped = new HashSet<string>();
            foreach (var p in a.Parties)
                foreach (JsonNode f in p.Value["formation"] as JsonArray ?? new JsonArray())
                    if (Str(f, "owner_id") == a.PlayerId) equipped.Add(Str(f, "frg_poss_id"));
            foreach (var f in a.Fragments) f.Value["fragm_equip"] = equipped.Contains(f.Key);
            return PartyAnswer(a);
        }

        /// <summary>The hero fragment of one party, as sent ("" for none).</summary>
        [Api("/api/party/sets_hero_fragm")]
        object PartySetsHeroFragm(Request r)
        {
            Account a = r.Account;
            int no = r.Int("party_no");
            string frag = Str(r.Obj("party"), "hero_fragm");
            if (no < 0 || no >= PartyCount) throw new ApiError("GHR.PARTY.NG");
            Parties(a);
            a.Parties[no.ToString()]["hero_fragm"] = frag;
            return PartyAnswer(a);
        }
    }
}
