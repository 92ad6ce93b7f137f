/*
 * Builds a fulfilment request that holds the device id and one receipt entry for each purchase
 * receipt. JsonUtility serializes it, so the field names are the JSON keys.
 */
using System.Linq;
using PurchaseModule.Platform;
using UnityEngine;
using receipt = PurchaseModule.Platform.PurchaseResponse.Receipt;

namespace Network.API.PAS {
    public class AmazonAppstoreFulfill : IRequest {
        [System.Serializable]
        private class Request {
            [System.Serializable]
            public class Receipt {
                public string receipt;
                public string user;
                public double price;
                public string currency;
            }

            public string device_id;
            public Receipt[] receipts;
        }

        private readonly Request request;

        public string Path => "/pas/amazonappstore/v1/fulfill";

        public AmazonAppstoreFulfill(string deviceId, PurchaseResponse purchaseResponse) {
            request = new Request {
                device_id = deviceId,
                receipts = purchaseResponse.Receipts
                    .Select(x => new Request.Receipt {
                        receipt = x.AmazonAppstore.Receipt,
                        user = x.AmazonAppstore.User,
                        currency = x.Currency,
                        price = x.Price,
                    })
                    .ToArray()
            };
        }

        public string GetPayload() {
            return JsonUtility.ToJson(request);
        }
    }
}
