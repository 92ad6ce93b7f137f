/*
 * Holds request parameters as a string-keyed dictionary, together with the target URL and the
 * download handler that receives the response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Galvarex.Network
{
  /// <summary>
  /// 通信用パラメータ.
  /// 辞書を継承して汎用的に使えるようにしている.
  /// </summary>
  public class WebParam : Dictionary<string, object>
  {
    public string mUrl { get; protected set; }
    public DownloadHandler mDownloadHandler{ get; protected set; }

    protected WebParam() { }

    public WebParam(string url, DownloadHandler downloadHandler)
    {
      mUrl = url;
      mDownloadHandler = downloadHandler;
    }

    public void Reset()
    {
      // Puts in a fresh buffer handler and keeps the URL and the parameter entries.
      mDownloadHandler = new DownloadHandlerBuffer();
    }
  }
}
