/*
 * Buffers client log entries in two static lists and sends them as JSON batches through static
 * coroutines. Write adds to the general list and flushes once it holds ten entries.
 * WritePurchaseLog adds to the purchase list, whose threshold of one makes every call flush.
 * Flush, which Send also calls after queuing, drains both lists under a single lock, so whichever
 * write triggers it also pushes out the other list. Each entry is a Log dictionary stamped with
 * tag, game id, environment and creation time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using UnityEngine;
using Galvarex.Game;
using Galvarex.Battle;
using Galvarex.Network;

namespace Galvarex.Network
{
public class CNetworkLog {
	private const string mLogServerURL = "https://production-clientlogs.example";
	private const string mLogServerURLPurchase = "https://production-clientlogs-nb.example";
	//Keyが定められているLogクラスでのDicitionary
	public class Log : Dictionary<string, object> {
		public string tag        { set { this["tag"       ] = value; } }
		public string game_id    { set { this["game_id"   ] = value; } }
		public string environment{ set { this["environment"] = value; } }
		public string created    { set { this["created"    ] = value; } }
		public string body       { set { this["body"      ] = value; } }
		public Log(string tag, string mes) {
			this.tag    = tag;
			this.game_id = "galvarex";
			this.environment = CNetworkRequest.nowServerAuthKeySuffix;
			this.created = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ");
			Dictionary<string, object> bodyTopDic = new Dictionary<string, object>();
			bodyTopDic["mes"]       = mes;
			// The string overload wraps the message with the current player id. The dictionary
			// overload below serializes the caller's dictionary as given.
			bodyTopDic["player_id"] = CGameWork.m_PlayerData.m_PlayerID;
			this.body = MiniJSON.Json.Serialize(bodyTopDic);
		}
		public Log(string tag, Dictionary<string, object> log) {
			this.tag    = tag;
			this.game_id = "galvarex";
			this.environment = CNetworkRequest.nowServerAuthKeySuffix;
			this.created = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ");
			this.body = MiniJSON.Json.Serialize(log);
		}
	} //class

	private static List<Log> mCachedLog = new List<Log>();
    private static List<Log> mPurchaseLog = new List<Log>();
	/// <summary>
	/// One lock guards both lists. C# locks are reentrant, so Write can call Flush while already
	/// holding it.
	/// </summary>
	private static object mLock = new object();

	public static void Write(string tag, string log) {
		lock (mLock) {
			mCachedLog.Add(new Log(tag, log));
			if(mCachedLog.Count >= mThreshould) {
				Flush();
			}
		}
	}

	public static void Write(string tag, Dictionary<string,object> log) {
		lock (mLock) {
			mCachedLog.Add(new Log(tag, log));
			if(mCachedLog.Count >= mThreshould) {
				Flush();
			}
		}
	}

    public static void WritePurchaseLog(string tag, Dictionary<string, object> log)
    {
        lock (mLock)
        {
            mPurchaseLog.Add(new Log(tag, log));
            if (mPurchaseLog.Count >= mThreshouldPurchase)
            {
                Flush();
            }
        }
    }

	const int mThreshould = 10;
    const int mThreshouldPurchase = 1;

	public static void Flush() {
		lock (mLock) {
			if (mCachedLog.Count > 0) {
				// Copying before clearing lets later writes fill a fresh list while the coroutine
				// works on its own snapshot.
				var copied = new List<Log>(mCachedLog.ToArray());
				mCachedLog.Clear();
				//send
				CoroutineHandler.StartStaticCoroutine(Post(copied, false));
			}
            if (mPurchaseLog.Count > 0)
            {
                var copied = new List<Log>(mPurchaseLog.ToArray());
                mPurchaseLog.Clear();
                //send
                CoroutineHandler.StartStaticCoroutine(Post(copied, true));
            }
		}
	}

	public static void Send(string tag, params string[] body) {
		// Null or empty strings are skipped, whereas the dictionary overload below queues every
		// element.
		foreach(var sipmple in body) {
			if (!string.IsNullOrEmpty(sipmple))
				Write(tag, sipmple);
		}
		Flush();
	}

	public static void Send(string tag, params Dictionary<string, object>[] body) {
		foreach(var sipmple in body) {
			Write(tag, sipmple);
		}
		Flush();
	}


	private static IEnumerator Post(List<Log> reqparams, bool isPurchase) {
        if (isPurchase) {
            using (UnityWebRequest uwr = UnityWebRequest.Post(mLogServerURLPurchase, UnityWebRequest.kHttpVerbPOST)) {
                // The whole batch becomes one JSON array, posted as a raw UTF-8 body.
                string json = MiniJSON.Json.Serialize(reqparams);
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(json);
                uwr.uploadHandler = (UploadHandler)new UploadHandlerRaw(postData);
                uwr.SetRequestHeader("content-type", "application/json");

                yield return uwr.SendWebRequest();
            }
        }
	}

} //class
}
