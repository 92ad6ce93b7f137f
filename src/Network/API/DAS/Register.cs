/*
 * Describes the request that sends the secret key and receives a device id and a player id. The
 * payload is the JsonUtility serialization of Request, whose field names are the JSON keys.
 */
using UnityEngine;

namespace Network.API.DAS {
    public class Register : IRequest {
        [System.Serializable]
        private class Request {
            public string secret_key;
        }

        [System.Serializable]
        public class Response {
            public string device_id;
            public string player_id;
        }

        private readonly Request request;

        public string Path => "/das/register";

        public Register(string secretKey) {
            request = new Request {
                secret_key = secretKey,
            };
        }

        public string GetPayload() {
            return JsonUtility.ToJson(request);
        }
    }
}
