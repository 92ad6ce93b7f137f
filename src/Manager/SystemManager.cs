/*
 * Queues purchase log entries from any thread and uploads them from the main thread, one per
 * frame. Awake publishes the singleton and creates the queue, so EnqueueLog drops entries made
 * before Awake. Start waits until the secret key, device id, player id and access token are all
 * available, then sets the shared request headers and starts collecting Unity logs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Galvarex.Network;
using Galvarex;
using Galvarex.Game;
using Log;
using Network;
using PurchaseModule.Log;
using SelbeDex;
using UnityEngine;
using UnityEngine.Networking;

namespace Manager {
    public class PurchaseLogData {
        public LogLevel logLevel;
        public string tag;
        public string message;
        public DateTime timestamp;

        public PurchaseLogData(LogLevel logLevel, string tag, string message) {
            this.logLevel = logLevel;
            this.tag = tag;
            this.message = message;
            // The time is taken when the entry is created, so the uploaded time is when the entry
            // was queued, not when it was sent.
            this.timestamp = DateTime.UtcNow;
        }
    }

public class SystemManager : MonoBehaviour
{
    private static readonly DateTime timeStampDelta = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static AppEnvironment AppEnvironment { get; set; } = new AppEnvironment();

    public static AppSettings AppSettings { get; set; } = new AppSettings();

    private static SystemManager instance = null;

    public ConcurrentQueue<PurchaseLogData> mLogQueue;

    private void Awake() {
        instance = this;
        mLogQueue = new ConcurrentQueue<PurchaseLogData>();
    }
    
    IEnumerator Start()
    {     
        // 起動するまで待つ
        while( WebRequest.mSecretKey == null )
        {
            yield return null;
        }

        while( WebRequest.mDeviceId == null )
        {
            yield return null;
        }

        while( CNetworkRequest.GetPlayerID() == null )
        {
            yield return null;
        }

        // トークン発行
        while( string.IsNullOrEmpty(WebRequest.mAccessToken) )
        {
            // An empty token counts as not ready, the same as null.
            yield return null;
        }

        NetworkHelper.Header["authorization"] = "das " + WebRequest.mAccessToken;
        NetworkHelper.Header["X-GALNOVO-DEVICE-NAME"] = SystemInfo.deviceModel;
        NetworkHelper.Header["X-GALNOVO-DEVICE-OS-NAME"] = "windows";
        LogHandler.Initialize();
    }
    
    private void OnApplicationPause( bool pauseStatus )
    {
    }
    
    private void Update() {
        // At most one entry is sent per frame, so five queued entries take five frames to drain.
        if (mLogQueue.TryDequeue(out var logData)) {
            var param = new Dictionary<string, object>
            {
                ["tag"] = logData.tag,
                ["log_level"] = logData.logLevel.ToString(),
                ["message"] = logData.message,
                ["timestamp"] = (logData.timestamp - timeStampDelta).TotalSeconds,
                ["player_id"] = CGameWork.m_PlayerData.m_PlayerID,
                ["device_id"] = WebRequest.mDeviceId,
                ["os"] = SystemInfo.operatingSystem,
                ["platform"] = "dmmgamesstore"
            };
            
            CNetworkLog.WritePurchaseLog("cs.PurchaseModule", param);
        }
    }

    public static void EnqueueLog(LogLevel logLevel, string tag, string message) {
        instance?.mLogQueue.Enqueue(new PurchaseLogData( logLevel, tag, message));
    }

    public static void StartCoroutine(IEnumerator enumerator) {
        ((MonoBehaviour)instance).StartCoroutine(enumerator);
    }
}
} // end of namespace
