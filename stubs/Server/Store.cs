// Stand-in for the game's server (see StandInServer.cs): the platform store's payment paths (/pas/...). The purchase
// stays closed: a payment started here (/pas/dmmgamesstore/v1/purchase) stays "waiting" for ever, as no platform takes any money, so /purchase/update reports
// it waiting, /fulfill refuses it, and /api/shop/exec grants nothing for its product. The receipts of the other stores
// (/pas/googleplay/v2/fulfill, /pas/appstore/v2/fulfill, /pas/amazonappstore/v1/fulfill) cannot be checked here and are
// refused. Only a test's own call (StoreSetPaid) may mark a payment paid; nothing in the game's requests can. A payment
// past the purchase cap by age (Shop.cs) is refused before it starts.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>One platform store payment: its product (the store's product id) and status.</summary>
        public sealed class StorePayment
        {
            public string Id { get; set; }
            public string ProductId { get; set; }
            public string Status { get; set; } = "waiting";    // waiting, ok (paid: a test's own call only), fulfilled, exchanged
            public bool Consumed { get; set; }
            public DateTime Date { get; set; }   // when the payment was started
        }
        public readonly List<StorePayment> StorePayments = new List<StorePayment>();
        /// <summary>Paid stones: granted only by fulfilling a payment a test marked paid.</summary>
        public int PaidStones;
    }

    public sealed partial class StandInServer
    {
        /// <summary>Marks a payment paid, as the platform would once its money is taken. For tests only: no request of the
        /// game reaches this.</summary>
        public void StoreSetPaid(string paymentId)
        {
            lock (m_Lock)
                foreach (var a in m_Accounts)
                    foreach (var p in a.StorePayments)
                        if (p.Id == paymentId && p.Status == "waiting") p.Status = "ok";
        }

        /// <summary>A payment started for a product the shop sells (shop_buy_product_group product_torvatra); it waits.</summary>
        [Api("/pas/dmmgamesstore/v1/purchase")]
        object StorePurchase(Request r)
        {
            string product = r.Str("product_id");
            JsonObject row = product == "" ? null : Master.Row("shop_buy_product_group.json", "product_torvatra", product);
            if (row == null) throw new ApiError("PAS_404");
            long cap = ChargeablePrice(r.Account);   // the purchase cap by age (Shop.cs)
            if (cap >= 0 && Int(row, "ccy_qty") > cap) throw new ApiError("PAS_400");
            var payment = new Account.StorePayment { Id = r.Account.PlayerId + "-pay-" + (r.Account.StorePayments.Count + 1), ProductId = product, Date = Now() };
            r.Account.StorePayments.Add(payment);
            return new JsonObject { ["torvatra_payment_id"] = payment.Id };
        }

        /// <summary>The payments not yet consumed (CDMMManager.SetPaymentIDList).</summary>
        [Api("/pas/dmmgamesstore/v1/purchase/list")]
        object StorePurchaseList(Request r)
        {
            var list = new JsonArray();
            foreach (var p in r.Account.StorePayments)
                if (!p.Consumed) list.Add(new JsonObject { ["product_id"] = p.ProductId, ["torvatra_payment_id"] = p.Id });
            return new JsonObject { ["purchase_infos"] = list };
        }

        /// <summary>The status of each payment asked (CDMMManager.SetStatus): "waiting" until paid.</summary>
        [Api("/pas/dmmgamesstore/v1/purchase/update")]
        object StorePurchaseUpdate(Request r)
        {
            var list = new JsonArray();
            foreach (string id in r.Strs("torvatra_payment_ids")) {
                var p = StorePaymentOf(r.Account, id);
                list.Add(new JsonObject { ["torvatra_payment_id"] = id, ["status"] = p == null ? "failed" : p.Status });
            }
            return new JsonObject { ["statuses"] = list };
        }

        /// <summary>A paid payment fulfilled: its paid and free stones (shop_fifo_coin_product) granted; the current stones
        /// answered (CDMMManager.SetFulFill). A payment not paid is refused (PAS_400).</summary>
        [Api("/pas/dmmgamesstore/v1/fulfill")]
        object StoreFulfill(Request r)
        {
            var a = r.Account;
            foreach (JsonNode receipt in r.List("receipts")) {
                var p = StorePaymentOf(a, receipt?["torvatra_payment_id"]?.ToString());
                if (p == null || p.Status != "ok") throw new ApiError("PAS_400");
                p.Status = "fulfilled";
                var coin = Master.Row("shop_fifo_coin_product.json", "product_id", p.ProductId);
                a.PaidStones += Int(coin, "paid_coin");
                a.ExtraStones += Int(coin, "free_coin");
            }
            return new JsonObject { ["current_paid_coin"] = a.PaidStones, ["current_free_coin"] = a.ExtraStones, ["current_common_coin"] = a.GameStones };
        }

        [Api("/pas/dmmgamesstore/v1/purchase/consume")]
        object StoreConsume(Request r)
        {
            var p = StorePaymentOf(r.Account, r.Str("torvatra_payment_id"));
            if (p == null || (p.Status != "fulfilled" && p.Status != "exchanged")) throw new ApiError("PAS_400");
            p.Consumed = true;
            return new JsonObject();
        }

        /// <summary>Receipts of the phone stores: none can be checked here, so none is fulfilled.</summary>
        [Api("/pas/googleplay/v2/fulfill")]
        object StoreGooglePlayFulfill(Request r) { throw new ApiError("PAS_400"); }

        [Api("/pas/appstore/v2/fulfill")]
        object StoreAppStoreFulfill(Request r) { throw new ApiError("PAS_400"); }

        [Api("/pas/amazonappstore/v1/fulfill")]
        object StoreAmazonFulfill(Request r) { throw new ApiError("PAS_400"); }

        static Account.StorePayment StorePaymentOf(Account a, string id)
        {
            foreach (var p in a.StorePayments) if (p.Id == id) return p;
            return null;
        }

        /// <summary>For /api/shop/exec of a paid product: takes one fulfilled payment of its store product, once.</summary>
        bool StoreTakeFulfilled(Account a, JsonObject product)
        {
            string id = product["product_torvatra"]?.ToString() ?? "";
            foreach (var p in a.StorePayments)
                if (p.ProductId == id && p.Status == "fulfilled") { p.Status = "exchanged"; return true; }
            return false;
        }
    }
}
