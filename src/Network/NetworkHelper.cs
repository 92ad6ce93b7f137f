/*
 * Sends POST requests to the configured server and turns the replies into typed responses.
 * SendRequest builds each request from the shared Header dictionary, waits for it inside a
 * coroutine, then calls exactly one of its two callbacks. GetResponseBody unpacks gzip when the
 * body starts with the gzip header. Header is process-wide and mutable, so anything added to it,
 * such as the authorization token, goes out with every later request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Network.API;
using PurchaseModule.Platform;
using UnityEngine.Networking;
using Guid = System.Guid;

namespace Network
{
    public static class NetworkHelper
    {
        private static AppEnvironment AppEnvironment => Manager.SystemManager.AppEnvironment;

        public static IEnumerator SendRequest<TResponse>(IRequest request, Action<TResponse> succeeded, Action failed)
        {
            // The header dictionary is read when the request is built, so entries added after this
            // point are not sent with this request.
            var header = Header;
            var unityWebRequest = CreateRequest(request, header);
            Log.LogUtil.LogRequest(unityWebRequest, header);

            yield return unityWebRequest.SendWebRequest();
            Log.LogUtil.LogResponse(unityWebRequest);
            // Any status other than exactly 200 counts as failure, so a 201 or 204 reply goes to
            // failed even though no error flag is set.
            if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError || unityWebRequest.responseCode != 200)
            {
                failed?.Invoke();
            }
            else
            {
                var response = ParseResponse<TResponse>(unityWebRequest);
                succeeded?.Invoke(response);
            }
        }

        private static UnityWebRequest CreateRequest(IRequest request, Dictionary<string, string> header)
        {
            // Path is appended with no separator in between, so ServerUrl and Path must already
            // join into a valid URL.
            var url = Manager.SystemManager.AppSettings.ServerUrl + request.Path;
            var payload = request.GetPayload();
            var body = Encoding.UTF8.GetBytes(payload);
            var unityWebRequest = new UnityWebRequest
            {
                url = url,
                method = "POST",
                uploadHandler = new UploadHandlerRaw(body),
                downloadHandler = new DownloadHandlerBuffer()
            };

            // Each request gets a fresh random id header; the shared headers are applied after it.
            unityWebRequest.SetRequestHeader("X-GALNOVO-REQUEST-ID", Guid.NewGuid().ToString());
            foreach (var data in header)
            {
                unityWebRequest.SetRequestHeader(data.Key, data.Value);
            }

            return unityWebRequest;
        }

        private static T ParseResponse<T>(UnityWebRequest request)
        {
            var body = GetResponseBody(request);
            var response = JsonUtility.FromJson<T>(body);
            return response;
        }

        public static string GetResponseBody(UnityWebRequest request)
        {
            var data = request.downloadHandler?.data;
            // Returns null when there is no download handler or it holds no data.
            if (data == null)
            {
                return null;
            }

            // check magic number
            if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (var input = new MemoryStream(data))
                using (var output = new MemoryStream())
                using (Stream t = new GZipStream(input, CompressionMode.Decompress))
                {
                    t.CopyTo(output);
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }

            return Encoding.UTF8.GetString(request.downloadHandler.data);
        }

        public static Dictionary<string, string> Header { get; } = new Dictionary<string, string>()
        {
            ["Content-Type"] = "application/json; charset=utf-8",
            ["X-GALNOVO-DEVICE-OS"] = AppEnvironment.DeviceOs,
            ["X-GALNOVO-STORE-PLATFORM"] = AppEnvironment.StorePlatform
        };
    }
}
