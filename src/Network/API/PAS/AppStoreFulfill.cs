/*
 * Builds a fulfilment request whose receipts sit one level down, next to a single receipt_data
 * string that covers the whole purchase response. JsonUtility writes the public fields under their
 * own names, so this nesting is the shape of the JSON sent.
 */
using System.Linq;
using PurchaseModule.Platform;
using UnityEngine;
using receipt = PurchaseModule.Platform.PurchaseResponse.Receipt;

namespace Network.API.PAS {
    public class AppStoreFulfill : IRequest {
        [System.Serializable]
        private class Request {
            [System.Serializable]
            public class Receipts {
                public Receipt[] receipts;
                public string receipt_data;
            }

            [System.Serializable]
            public class Receipt {
                public string currency;
                public double price;
                public string transaction_id;
            }

            public string device_id;
            public Receipts receipt;
        }

        private readonly Request request;

        public string Path => "/pas/appstore/v2/fulfill";

        public AppStoreFulfill(string deviceId, PurchaseResponse purchaseResponse) {
            request = new Request {
                device_id = deviceId,
                receipt = new Request.Receipts {
                    receipts = purchaseResponse.Receipts
                        .Select(x => new Request.Receipt {
                            currency = x.Currency,
                            price = x.Price,
                            transaction_id = x.OrderId,
                        }).ToArray(),
                    receipt_data = purchaseResponse.ReceiptData,
                },
            };
        }

        public string GetPayload() {
            return JsonUtility.ToJson(request);
        }
    }
}
