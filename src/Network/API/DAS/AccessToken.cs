/*
 * Describes the request that exchanges the secret key and device id for an access token.
 * JsonUtility serializes the public fields, so the field names are the JSON keys sent, and
 * Response matches the returned access_token key.
 */
using UnityEngine;

namespace Network.API.DAS {
    public class AccessToken : IRequest {
        [System.Serializable]
        private class Request {
            public string secret_key;
            public string device_id;
        }

        [System.Serializable]
        public class Response {
            public string access_token;
        }

        private readonly Request request;

        public string Path => "/das/access_token";

        public AccessToken(string secretKey, string deviceId) {
            request = new Request {
                secret_key = secretKey,
                device_id = deviceId,
            };
        }

        public string GetPayload() {
            return JsonUtility.ToJson(request);
        }
    }
}
