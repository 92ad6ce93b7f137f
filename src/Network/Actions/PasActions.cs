/*
 * Fulfill calls the failed callback at once and ends without sending any request or ever calling
 * succeeded.
 */
using System;
using System.Collections;
using Purchase;
using Network.API.PAS;
using PurchaseModule.Platform;
using UnityEngine;
using Guid = System.Guid;

namespace Network.Actions
{
    public static class PasActions
    {
        public static IEnumerator Fulfill(PurchaseResponse purchaseResponse, Action<FulfillmentTransaction> succeeded, Action failed)
        {
            failed();
            yield break;
        }
    }
}
