/*
 * Wraps a UnityWebRequest and exposes its status, progress and response through read-only
 * pass-through properties. GetContent converts the downloaded body into a type the caller chooses.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using MiniJSON;
using Log;

namespace Galvarex.Network
{
  /// <summary>
  /// リクエストハンドラー
  /// </summary>
  public class WebRequestHandler
  {
	#region [ Properties ]
	// UnityWebRequest
	public UnityWebRequest Request { get; protected set; }
	#endregion


	#region [ Methods ]
	private WebRequestHandler() {}

	public WebRequestHandler(UnityWebRequest request)
	{
		this.Request = request;
	}

	public bool isNetworkError {
	  get { return Request.isNetworkError; }
	}
	
	public bool isHttpError {
	  get { return Request.isHttpError; }
	}
	public string error {
	  get { return Request.error; }
	}

	public long responseCode {
	  get { return Request.responseCode; }
	}

	public System.Uri uri {
	  get { return Request.uri; }
	}

	public string url {
	  get { return Request.url; }
	}

	public ulong length {
	  get {
		ulong length = 0;
		// Content-Length ヘッダーが存在しない場合、値が -1 になりそうだが、
		// Unity 側でなんか丸めてくれるのか、
		// Content-Length ヘッダーが取得できない時も、UInt64.MaxValue という値が返ってくる。
		// UInt64.MaxValue になる場合に対応できるよう、
		// ダウンロード中のバイト数を返す `Request.downloadedBytes` をそのまま流用できない
		string contentLength = Request.GetResponseHeader("Content-Length");
		// A missing header gives 0, and a header value that is not a number makes ulong.Parse
		// throw FormatException.
		if(contentLength != null) {
		  length = ulong.Parse(contentLength);
		}
		return length;
	  }
	}

	public ulong downloadedBytes {
	  get { return Request.downloadedBytes; }
	}

	public float downloadProgress {
	  get { return Request.downloadProgress; }
	}

	/// <summary>
	/// The type must match exactly, not through inheritance. Dictionary&lt;string,object&gt; parses
	/// the text as JSON, string and byte[] return the raw text or bytes, and any type not listed
	/// returns null.
	/// </summary>
	public T GetContent<T>() where T :  class {
	  if (typeof(T) == typeof(Dictionary<string,object>)) {
		return Json.Deserialize(Request.downloadHandler.text) as T;
	  } else if (typeof(T) == typeof(string)) {
		return Request.downloadHandler.text as T;
	  } else if (typeof(T) == typeof(AssetBundle)) {
		// The request must use the matching handler type; with any other handler the cast yields
		// null and reading assetBundle throws.
		return (Request.downloadHandler as DownloadHandlerAssetBundle).assetBundle as T;
	  } else if (typeof(T) == typeof(Texture2D)) {
		return (Request.downloadHandler as DownloadHandlerTexture).texture as T;
	  } else if (typeof(T) == typeof(AudioClip)) {
		return (Request.downloadHandler as DownloadHandlerAudioClip).audioClip as T;
	  } else if (typeof(T) == typeof(byte[])) {
		return Request.downloadHandler.data as T;
	  } else {
		return default(T);
	  }
	}
	#endregion
  }
}
