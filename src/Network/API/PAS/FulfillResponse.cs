/*
 * Shape of a fulfilment reply: the current common, free and paid coin balances, plus the coins
 * granted per order, split into succeeded and duplicated orders.
 */
using System;

namespace Network.API.PAS {
    [Serializable]
    public class FulfillResponse {
        [Serializable]
        public class OrderInfo {
            public int free_coin;
            public string order_id;
            public int paid_coin;
            public string product_id;
        }

        public int current_common_coin;
        public int current_free_coin;
        public int current_paid_coin;
        public OrderInfo[] succeeded_orders;
        public OrderInfo[] duplicated_orders;
    }
}
