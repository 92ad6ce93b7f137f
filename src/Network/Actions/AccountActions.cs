/*
 * Gets an access token using the stored secret key and device id. On success it writes the token
 * into the shared NetworkHelper.Header as the authorization entry, so every later SendRequest
 * sends it. On failure it only logs an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Purchase;
using Network.API.PAS;
using UnityEngine;
using Network.API.DAS;
using Guid = System.Guid;
using PurchaseModule.Platform;

namespace Network.Actions
{
    /// <summary>
    /// 認証情報制御.
    /// </summary>
    public static class AccountActions
    {
        public static IEnumerator AccessToken()
        {
            var accessToken = new AccessToken(Galvarex.Network.WebRequest.mSecretKey, Galvarex.Network.WebRequest.mDeviceId);
            yield return NetworkHelper.SendRequest<AccessToken.Response>(accessToken,
                response =>
                {
                    NetworkHelper.Header["authorization"] = $"das {response.access_token}";
                },
                () =>
                {
                    Debug.LogError("access token failed");
                });
        }
    }
}
