/*
 * Builds a fulfilment request that holds the device id and one entry for each purchase receipt.
 * JsonUtility serializes it, so the field names are the JSON keys.
 */
using System.Linq;
using PurchaseModule.Platform;
using UnityEngine;
using receipt = PurchaseModule.Platform.PurchaseResponse.Receipt;

namespace Network.API.PAS {
    public class GooglePlayFulfill : IRequest {
        [System.Serializable]
        private class Request {
            [System.Serializable]
            public class Receipt {
                public string currency;
                public double price;
                public string signature;
                public string signed_data;
            }

            public string device_id;
            public Receipt[] receipts;
        }

        private readonly Request request;

        public string Path => "/pas/googleplay/v2/fulfill";

        public GooglePlayFulfill(string deviceId, PurchaseResponse purchaseResponse) {
            request = new Request {
                device_id = deviceId,
                receipts = purchaseResponse.Receipts
                    .Select(x => new Request.Receipt {
                        currency = x.Currency,
                        price = x.Price,
                        signature = x.GooglePlay.Signature,
                        signed_data = x.GooglePlay.SignedData,
                    })
                    .ToArray()
            };
        }

        public string GetPayload() {
            return JsonUtility.ToJson(request);
        }
    }
}
