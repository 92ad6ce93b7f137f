/*
 * Formats web requests and responses into multi-line text blocks and passes purchase log entries
 * to SystemManager's upload queue. A request block holds the URL, the upload body decoded as
 * UTF-8, and the headers. A response block also holds the status code, the body, the error flags
 * and the error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Manager;
using Network;
using PurchaseModule.Log;
using UnityEngine.Networking;

namespace Log {
    public static class LogUtil {
        public static void LogRequest(UnityWebRequest unityWebRequest, Dictionary<string, string> header) {
            // Each header becomes one "Key: Value" line.
            var headerText = string.Join(Environment.NewLine, header.Select(x => x.Key + ": " + x.Value));
            
            var text = string.Join(Environment.NewLine, new [] {
                "request " + unityWebRequest.url,
                "",
                Encoding.UTF8.GetString(unityWebRequest.uploadHandler.data) ?? "",
                "",
                headerText,
                "",
            });
        }

        public static void LogResponse(UnityWebRequest unityWebRequest) {
            // When there are no response headers, an empty set is used so that Select has
            // something to enumerate.
            var headerText = string.Join(Environment.NewLine,
                (unityWebRequest.GetResponseHeaders() ?? new Dictionary<string, string>())
                    .Select(x => x.Key + ": " + x.Value));
            
            var text = string.Join(Environment.NewLine, new [] {
                $"response [{unityWebRequest.responseCode}] {unityWebRequest.url}",
                "",
                NetworkHelper.GetResponseBody(unityWebRequest) ?? "",
                "",
                headerText,
                "",
                $"responseCode: {unityWebRequest.responseCode}",
                $"isNetworkError={unityWebRequest.isNetworkError}",
                $"isHttpError={unityWebRequest.isHttpError}",
                "error: " + unityWebRequest.error,
                "",
            });
        }

        public static void PurchaseLog(LogLevel logLevel, string tag, string message) {
            // The entry is dropped when no SystemManager exists.
            SystemManager.EnqueueLog(logLevel, tag, message);
        }
    }
}
