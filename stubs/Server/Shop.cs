// Stand-in for the game's server (see StandInServer.cs): the shops. The list (/api/shop/list, the event's
// /api/event/shop/list), a product seen (/api/shop/view), the check before a store purchase (/api/shop/check) and an
// exchange (/api/shop/exec), from the shop_* and item_reward* master tables and the account's state.
// An exchange takes ccy_qty of the product's ccy_id per piece and grants its item reward group; a paid product
// (buy_product_table) is granted only against a store payment made and fulfilled (Store.cs), which the stand-in never
// makes itself. The reward rule lives only on the real server: each reward of the group is granted at its max, the
// plainest reading of the group's min/max that the shop's own holding checks use (CShops.CProduct.CheckDoNotHave).
// The purchase cap by age lives only on the real server; the stand-in's plain rule, by the age on the purchase birth
// date: under 16, 5,000 a month; 16 to 19, 10,000 a month; 20 and over, none. What was paid this month (the prices of
// the month's store payments a test marked paid, Store.cs) counts against it. A product is new until the player has
// looked at it (/api/shop/view); a character or fragment bought is new when the player held none of it before.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Pieces bought per product group id (shop_product_group / shop_buy_product_group).</summary>
        public readonly Dictionary<string, int> ShopBought = new Dictionary<string, int>();
        /// <summary>Product group ids the player has looked at (/api/shop/view): no longer new.</summary>
        public readonly HashSet<string> ShopSeen = new HashSet<string>();
    }

    public sealed partial class StandInServer
    {
        [Api("/api/shop/list")]
        object ShopList(Request r) { return ShopAnswer(r.Account, false); }

        /// <summary>A product looked at: no longer new; the answer is the list again (CShops.Set reads it).</summary>
        [Api("/api/shop/view")]
        object ShopView(Request r)
        {
            ShopProductOf(r.Str("shop_id"), r.Str("product_id"));
            r.Account.ShopSeen.Add(r.Str("product_id"));
            return ShopAnswer(r.Account, false);
        }

        /// <summary>Before a store purchase: ok while the product's buy limit is not reached and its price is within the
        /// purchase cap.</summary>
        [Api("/api/shop/check")]
        object ShopCheck(Request r)
        {
            var product = ShopProductOf(r.Str("shop_id"), r.Str("product_id"));
            long cap = ChargeablePrice(r.Account);
            bool withinCap = product["paid"] == null || cap < 0 || Int(product, "ccy_qty") <= cap;
            return new JsonObject { ["ok"] = ShopLeft(r.Account, product) != 0 && withinCap };
        }

        /// <summary>chargeable_price as CShopBilling and CPurchaseConfirm read it: -2 while the purchase birth date is
        /// unset (the shop asks it first), -1 for no cap, else what may still be paid this month (the file's top).</summary>
        long ChargeablePrice(Account a)
        {
            DateTime birth;
            if (!DateTime.TryParse(a.PaymentBirthday, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out birth)) return -2;
            int age = AgeOn(birth, Now().Date);
            long cap = age < 16 ? 5000 : age < 20 ? 10000 : -1;
            if (cap < 0) return -1;
            foreach (var p in a.StorePayments)
                if (p.Status != "waiting" && p.Date.Year == Now().Year && p.Date.Month == Now().Month)
                    cap -= Int(Master.Row("shop_buy_product_group.json", "product_torvatra", p.ProductId), "ccy_qty");
            return Math.Max(0, cap);
        }

        /// <summary>The open shops (sale_sd..sale_ed) with each product's count bought, as CShops.CData reads them;
        /// the event's list holds its exchanges (shop_type event_exchange) only, the other list all of them (the exchange's
        /// event tab lists the event shops it holds, CShops.GetEventShopID), an event's while the event is held: its
        /// shop_event_id names the event's mother row (event_mother), as the tab's banner reads it.</summary>
        JsonObject ShopAnswer(Account a, bool events)
        {
            var shops = new JsonArray();
            foreach (JsonNode node in Master.Rows("shop_setting.json")) {
                var s = (JsonObject)node;
                bool eventShop = (s["shop_type"]?.ToString() ?? "").StartsWith("event_exchange");
                if (events && !eventShop) continue;
                if (!GachaOpen(s, "sale_sd", "sale_ed")) continue;
                if (eventShop && !EventOpen(Master.Row("event_mother.json", "id", s["shop_event_id"]?.ToString() ?? "")?["event_id"]?.ToString() ?? "")) continue;
                shops.Add(new JsonObject {
                    ["id"] = s["id"].ToString(),
                    ["normal_product"] = ShopProducts(a, s, "product_table", "shop_product_group.json"),
                    ["paid_product"] = ShopProducts(a, s, "buy_product_table", "shop_buy_product_group.json"),
                });
            }
            return new JsonObject { ["shops"] = shops, ["chargeable_price"] = ChargeablePrice(a) };
        }

        JsonArray ShopProducts(Account a, JsonObject shop, string table, string file)
        {
            var list = new JsonArray();
            foreach (string id in Strs(shop, table)) {
                var p = Master.Row(file, "id", id);
                if (p == null || !GachaOpen(p, "sale_sd", "sale_ed")) continue;
                int bought;
                a.ShopBought.TryGetValue(id, out bought);
                bool isNew = !a.ShopSeen.Contains(id);
                list.Add(new JsonObject { ["id"] = id, ["count"] = bought, ["new_flag"] = isNew, ["is_new"] = isNew });
            }
            return list;
        }

        /// <summary>The product row of a shop: a normal product (shop_product_group) or a paid one
        /// (shop_buy_product_group, marked "paid"); SHO_404 if the shop does not sell it now.</summary>
        JsonObject ShopProductOf(string shopId, string productId)
        {
            var shop = Master.Row("shop_setting.json", "id", shopId);
            if (shop == null || !GachaOpen(shop, "sale_sd", "sale_ed")) throw new ApiError("SHO_404");
            JsonObject p = null;
            if (Strs(shop, "product_table").Contains(productId)) p = Master.Row("shop_product_group.json", "id", productId);
            else if (Strs(shop, "buy_product_table").Contains(productId)) {
                p = (JsonObject)Master.Row("shop_buy_product_group.json", "id", productId)?.DeepClone();
                if (p != null) p["paid"] = true;
            }
            if (p == null || !GachaOpen(p, "sale_sd", "sale_ed")) throw new ApiError("SHO_404");
            return p;
        }

        /// <summary>Pieces still to be had; -1 without a limit.</summary>
        static int ShopLeft(Account a, JsonObject product)
        {
            int limit = Int(product, "buy_lim");
            if (limit <= 0) return -1;
            int bought;
            a.ShopBought.TryGetValue(product["id"].ToString(), out bought);
            return Math.Max(0, limit - bought);
        }

        /// <summary>An exchange of number pieces: refused with SHO_401 past the buy limit, SHO_402 when the price is short;
        /// a paid product with SHO_400 unless a fulfilled store payment for it is waiting (Store.cs). The answer as
        /// CShops.CExecResponse reads it: the goods received, new characters, fragments.</summary>
        [Api("/api/shop/exec")]
        object ShopExec(Request r)
        {
            var a = r.Account;
            var product = ShopProductOf(r.Str("shop_id"), r.Str("product_id"));
            int number = Math.Max(1, r.Int("number", 1));
            int left = ShopLeft(a, product);
            if (left >= 0 && left < number) throw new ApiError("SHO_401");
            if (product["paid"] != null) {
                if (!StoreTakeFulfilled(a, product)) throw new ApiError("SHO_400");
            }
            else {
                string currency = product["ccy_id"]?.ToString() ?? "";
                long price = (long)Int(product, "ccy_qty") * number;
                if (ShopHeld(a, currency) < price) throw new ApiError("SHO_402");
                ShopTake(a, currency, price);
            }
            string id = product["id"].ToString();
            int bought;
            a.ShopBought.TryGetValue(id, out bought);
            a.ShopBought[id] = bought + number;

            var answer = new JsonObject { ["goods"] = new JsonArray(), ["new_characters"] = new JsonObject { ["new"] = new JsonArray(), ["update"] = new JsonArray() }, ["fragments"] = new JsonArray() };
            foreach (string group in new[] { product["item_rwd_gr_id"]?.ToString(), product["bns_item_rwd_gr_id"]?.ToString() })
                foreach (JsonNode reward in Master.Row("item_reward_group.json", "id", group ?? "")?["rwd_table"] as JsonArray ?? new JsonArray())
                    ShopGrant(a, reward["rwd"]?.ToString() ?? "", Int(reward, "max") * number, answer);
            return answer;
        }

        /// <summary>What the player holds of a price's currency: coins (op_id), friend points (friendpoint_id) or items.</summary>
        long ShopHeld(Account a, string currency)
        {
            switch (ShopCurrencyKind(currency)) {
                case "op": return a.Coins;
                case "fp": return a.FriendPoints;
                default: return a.Item(currency);
            }
        }

        void ShopTake(Account a, string currency, long n)
        {
            switch (ShopCurrencyKind(currency)) {
                case "op": a.Coins -= n; break;
                case "fp": a.FriendPoints -= n; break;
                default: a.AddItem(currency, -n); break;
            }
        }

        /// <summary>op or fp when the id is the const table's op_id / friendpoint_id (as CGameWork.GetItemCount reads it).</summary>
        string ShopCurrencyKind(string id)
        {
            if (id == Master.Row("environment_parameter.json", "id", "op_id")?["value"]?.ToString()) return "op";
            if (id == Master.Row("environment_parameter.json", "id", "friendpoint_id")?["value"]?.ToString()) return "fp";
            return "item";
        }

        /// <summary>One item_reward row granted n times, and noted in the answer's goods (CShops.ShopExecResponse).</summary>
        void ShopGrant(Account a, string rewardId, int n, JsonObject answer)
        {
            var reward = Master.Row("item_reward.json", "id", rewardId);
            if (reward == null || n <= 0) return;
            string Field(string k) => reward[k]?.ToString() ?? "";
            var goods = (JsonArray)answer["goods"];
            if (Field("item_id") != "") {
                string id = Field("item_id");
                string kind = ShopCurrencyKind(id);
                if (kind == "op") a.Coins += n; else if (kind == "fp") a.FriendPoints += n; else a.AddItem(id, n);
                goods.Add(new JsonObject { ["id"] = id, ["number"] = n, ["type"] = kind == "op" ? "coin" : kind == "fp" ? "fp" : "item", ["is_new"] = false });
            }
            else if (Field("character_id") != "") {
                string id = Field("character_id");
                bool isNew = GachaFindCharacter(a, id) == null;
                for (int i = 0; i < n; i++) {
                    var before = GachaFindCharacter(a, id);
                    var copy = before == null ? new JsonObject() : (JsonObject)before.DeepClone();
                    var after = before ?? GachaNewCharacter(a, id);
                    if (before != null) after["obtain"] = Int(after, "obtain") + 1;
                    ((JsonArray)answer["new_characters"][before == null ? "new" : "update"]).Add(new JsonObject { ["before"] = copy, ["after"] = after.DeepClone() });
                }
                goods.Add(new JsonObject { ["id"] = id, ["number"] = n, ["type"] = "character", ["is_new"] = isNew });
            }
            else if (Field("fragment_id") != "") {
                bool isNew = !HoldsFragment(a, Field("fragment_id"));
                for (int i = 0; i < n; i++) ((JsonArray)answer["fragments"]).Add(GachaNewFragment(a, Field("fragment_id")).DeepClone());
                goods.Add(new JsonObject { ["id"] = Field("fragment_id"), ["number"] = n, ["type"] = "fragment", ["is_new"] = isNew });
            }
            else if (Field("illusion_stone_id") != "") {
                // Only free stones are granted by an exchange; paid stones come only from a fulfilled store payment.
                string id = Field("illusion_stone_id");
                if (id == "f_stn_01") a.GameStones += n;
                else if (id == "f_stn_03") a.ExtraStones += n;
                else return;
                goods.Add(new JsonObject { ["id"] = id, ["number"] = n, ["type"] = "stone", ["is_new"] = false });
            }
        }
    }
}
