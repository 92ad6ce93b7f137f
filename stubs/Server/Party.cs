// Stand-in for the game's server (see StandInServer.cs): parties. Ten parties of seven slots each (slot 6 is the
// support's), their names and hero fragments, kept per account in the form the game's CPartyData reads.
// Rule of the stand-in: until the player sets one, party 1 holds the characters the player owns, in the order they
// were obtained, in slots 0..5, and the other parties are empty.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>The parties, each {"name", "hero_fragm", "formation": [7 x {owner_id, chr_poss_id, frg_poss_id, support_type}]}.</summary>
        public JsonArray Parties;
        /// <summary>The party chosen (party_no).</summary>
        public int PartyNo;
    }

    public sealed partial class StandInServer
    {
        const int PartyCount = 10, PartySlots = 7;

        JsonArray Parties(Account a)
        {
            if (a.Parties != null) return a.Parties;
            a.Parties = new JsonArray();
            var owned = new List<string>(a.Characters.Keys);
            for (int p = 0; p < PartyCount; p++) {
                var formation = new JsonArray();
                for (int i = 0; i < PartySlots; i++) {
                    string chr = p == 0 && i < PartySlots - 1 && i < owned.Count ? owned[i] : "";
                    formation.Add(new JsonObject {
                        ["owner_id"] = i < PartySlots - 1 ? a.PlayerId : "", ["chr_poss_id"] = chr, ["frg_poss_id"] = "", ["support_type"] = "",
                    });
                }
                a.Parties.Add(new JsonObject { ["name"] = "", ["hero_fragm"] = "", ["formation"] = formation });
            }
            return a.Parties;
        }

        JsonObject PartyAnswer(Account a)
        {
            return new JsonObject { ["party_no"] = a.PartyNo, ["parties"] = JsonNode.Parse(Parties(a).ToJsonString()) };
        }

        [Api("/api/party/gets")]
        object PartyGets(Request r) { return PartyAnswer(r.Account); }

        /// <summary>The parties sent replace those of the same number; a character or fragment the player does not own
        /// in an own slot is refused.</summary>
        [Api("/api/party/sets")]
        object PartySets(Request r)
        {
            Account a = r.Account;
            JsonArray parties = Parties(a);
            foreach (JsonNode p in r.List("parties")) {
                int no = Int(p, "party_no");
                if (no < 0 || no >= PartyCount) throw new ApiError("PARTY_NG");
                JsonObject party = p["party"] as JsonObject ?? new JsonObject();
                var formation = new JsonArray();
                foreach (JsonNode f in party["formation"] as JsonArray ?? new JsonArray()) {
                    string owner = Str(f, "owner_id"), chr = Str(f, "chr_poss_id"), frg = Str(f, "frg_poss_id");
                    if (owner == a.PlayerId && ((chr != "" && !a.Characters.ContainsKey(chr)) || (frg != "" && !a.Fragments.ContainsKey(frg))))
                        throw new ApiError("PARTY_NG");
                    formation.Add(new JsonObject { ["owner_id"] = owner, ["chr_poss_id"] = chr, ["frg_poss_id"] = frg, ["support_type"] = Str(f, "support_type") });
                }
                var slot = (JsonObject)parties[no];
                slot["name"] = Str(party, "name");
                slot["formation"] = formation;
            }
            a.PartyNo = r.Int("party_no", a.PartyNo);
            return PartyAnswer(a);
        }

        /// <summary>The hero fragment of one party, as sent ("" for none).</summary>
        [Api("/api/party/sets_hero_fragm")]
        object PartySetsHeroFragm(Request r)
        {
            Account a = r.Account;
            int no = r.Int("party_no");
            string frag = Str(r.Obj("party"), "hero_fragm");
            if (no < 0 || no >= PartyCount) throw new ApiError("PARTY_NG");
            ((JsonObject)Parties(a)[no])["hero_fragm"] = frag;
            return PartyAnswer(a);
        }
    }
}
