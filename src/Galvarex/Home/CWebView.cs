/*
 * Wraps an embedded WebBrowser2D that renders into a RawImage and exposes it through static
 * methods. These forward to the instance registered in OnEnable and do nothing when no instance is
 * registered. Start measures the display area, and margins are then given as fractions of that
 * measured size. Open replaces any previous browser component and shows the view. Each navigation
 * passes through _OnBeforeBrowse, which filters URLs by the regex patterns from SetURLPattern and
 * hands hooked URLs to the caller's callback instead of loading them.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using SimpleWebBrowser;
using Galvarex.Game;

namespace Galvarex.Home
{
public class CWebView : MonoBehaviour
{
    // ----------------------------------------
    // Protected, Private Member Variables

    private RawImage mBackground = null;
    /// <summary>
    /// The web page is drawn into this image; its size measured at Start is the base for margin
    /// fractions.
    /// </summary>
    private RawImage mImage = null;

    private WebBrowser2D mWebview = null;

    /// <summary>
    /// An empty pattern turns its check off in _OnBeforeBrowse.
    /// </summary>
    private string mAllowPattern = "";
    private string mDenyPattern = "";
    private string mHookPattern = "";

    // ----------------------------------------
    // Static Member Variables

    private static CWebView mInstance = null;

    // ----------------------------------------
    // Property Member Variables

    private float mWidth = 0;
    /// <summary>
    /// Stay zero until Start runs, so margins set before then produce zero offsets.
    /// </summary>
    private float mHeight = 0;

    /// <summary>
    /// Receives URLs matching the hook pattern; may be null, in which case hooked URLs are only
    /// blocked.
    /// </summary>
    System.Action< string > mOnRequestCallback = null;

    // ========================================
    // Public Methods

    //-------------------
    // 固有
    
    public static void SetMargin( float left, float top, float right, float bottom )
    {
        if( mInstance != null )
        {
            mInstance._SetMargin( left, top, right, bottom );
        }
        return;
    }

    public static void SetMarginFromRectTransform( RectTransform rt )
    {
        if( mInstance != null )
        {
            mInstance._SetMarginFromRectTransform( rt );
        }
        return;
    }

    public static void SetURLPattern( string allowPattern = "", string denyPattern = "", string hookPattern = "" )
    {
        if( mInstance != null )
        {
            mInstance._SetURLPattern( allowPattern, denyPattern, hookPattern );
        }
        return;
    }

    /// <summary>
    /// 開く
    /// </summary>
    /// <param name="url"></param>
    public static void Open( Uri url, System.Action< string > onRequestCallback = null )
    {
        if( mInstance != null )
        {
            mInstance._Open( url, onRequestCallback );
        }
        return;
    }

    /// <summary>
    /// 閉じる
    /// </summary>
    public static void Close()
    {
        if( mInstance != null )
        {
            mInstance._Close();
        }
        return;
    }

    /// <summary>
    /// 戻る
    /// </summary>
    public static void GoBack()
    {
        if( mInstance != null )
        {
            mInstance._GoBack();
        }

        return;
    }

    /// <summary>
    /// 戻れるかどうか
    /// </summary>
    /// <param></param>
    public static bool CanGoBack()
    {
        if( mInstance != null )
        {
            return mInstance._CanGoBack();
        }

        return false;
    }

    /// <summary>
    /// 次へ進む
    /// </summary>
    public static void GoForward()
    {
        if( mInstance != null )
        {
            mInstance._GoForward();
        }

        return;
    }

    /// <summary>
    /// 次へ進めるかどうか
    /// </summary>
    /// <param></param>
    public static bool CanGoForward()
    {
        if( mInstance != null )
        {
            return mInstance._CanGoForward();
        }
        
        return false;
    }


    // ========================================
    // Protected, Private Mthods

    //-------------------
    // イニシャライズ

    private void _PlatformStart()
    {
        mBackground = transform.Find( "SafeArea/Background" ).GetComponent< RawImage >();
        mImage = transform.Find( "SafeArea/Webview" ).GetComponent< RawImage >();

        // 画像の表示領域のサイズ（px）を取得
        Vector3[] corners = new Vector3[4];
        ( mImage.transform as RectTransform ).GetLocalCorners( corners );
        // GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so corner 3 minus
        // corner 0 gives the width and corner 1 minus corner 0 gives the height.
        mWidth = corners[ 3 ].x - corners[ 0 ].x;
        mHeight = corners[ 1 ].y - corners[ 0 ].y;
    }

    private void _SetMargin( float left, float top, float right, float bottom )
    {
        // Margins are fractions of the measured size: with a width of 1000, a height of 600, left
        // 0.1 and top 0.05, offsetMin.x = 100 and offsetMax.y = -30.
        Vector2 offsetMax = new Vector2( -right * mWidth, -top * mHeight );
        Vector2 offsetMin = new Vector2( left * mWidth, bottom * mHeight );

        RectTransform rt = mBackground.transform as RectTransform;
        rt.offsetMax = offsetMax;
        rt.offsetMin = offsetMin;

        // The background and the web image get identical offsets so they stay aligned.
        rt = mImage.transform as RectTransform;
        rt.offsetMax = offsetMax;
        rt.offsetMin = offsetMin;

        return;
    }

    /// <summary>
    /// Copies anchors, position and size rather than offsets, and applies them to both the
    /// background and the web image.
    /// </summary>
    private void _SetMarginFromRectTransform( RectTransform rt )
    {
        RectTransform backgroundRt = mBackground.transform as RectTransform;
        backgroundRt.anchorMin         = rt.anchorMin;
        backgroundRt.anchorMax         = rt.anchorMax;
        backgroundRt.anchoredPosition  = rt.anchoredPosition;
        backgroundRt.sizeDelta         = rt.sizeDelta;

        RectTransform WebViewRt  = mImage.transform      as RectTransform;
        WebViewRt.anchorMin      = rt.anchorMin;
        WebViewRt.anchorMax      = rt.anchorMax;
        WebViewRt.anchoredPosition  = rt.anchoredPosition;
        WebViewRt.sizeDelta         = rt.sizeDelta;

        return;

    }

    // その他の処理

    private void _SetURLPattern( string allowPattern, string denyPattern, string hookPattern )
    {
        mAllowPattern = allowPattern;
        mDenyPattern = denyPattern;
        // The patterns are read at each navigation, so they may be set before or after Open.
        mHookPattern = hookPattern;
    }

    private void _Open( Uri url, System.Action< string > onRequestCallback )
    {
        // Closing first means a single browser component exists on the image at any time.
        _Close();

        mWebview = mImage.gameObject.AddComponent< WebBrowser2D >();
        mWebview.InitialURL = url.ToString();
        // Every navigation, including the initial URL, is routed through _OnBeforeBrowse.
        mWebview.SetBeforeBrowseCallback( _OnBeforeBrowse );

        mOnRequestCallback = onRequestCallback;

        // 画像を表示
        transform.GetChild( 0 ).gameObject.SetActive( true );
    }

    private void _Close()
    {
        // Webviewのインスタンスが見つからなければ何もしない
        if( mWebview != null )
        {
            // Destroys only the browser component; the RawImage and its GameObject stay.
            Destroy( mWebview );
            mWebview = null;
        }

        // 画像を非表示
        transform.GetChild( 0 ).gameObject.SetActive( false );

        return;
    }

    private void _GoBack()
    {
        if( mWebview != null )
        {
            // false steps back and true steps forward in the browser history.
            mWebview.GoBackForward( false );
        }

        return;
    }

    private bool _CanGoBack()
    {
        return false;
    }

    private void _GoForward()
    {
        if( mWebview != null )
        {
            mWebview.GoBackForward( true );
        }

        return;
    }

    private bool _CanGoForward()
    {
        return false;
    }

    bool _OnBeforeBrowse( string url )
    {   // 禁止パターンに合致してたら、コールバックしなくてよし
        // Checks run in order deny, hook, allow, and returning false blocks the load. A URL
        // matching both deny and hook is blocked without a callback.
        if( !string.IsNullOrEmpty( mDenyPattern ) && Regex.IsMatch( url, mDenyPattern ) )
        {
            return false;
        }   // ハイジャックパターンに合致していたら、コールバック

        if( !string.IsNullOrEmpty( mHookPattern ) && Regex.IsMatch( url, mHookPattern ) )
        {
            mOnRequestCallback?.Invoke( url );
            return false;
        }   // 許可パターンに合致しなかったら、コールバックしなくてよし

        // When an allow pattern is set, a URL that matches none of the patterns is blocked.
        if( !string.IsNullOrEmpty( mAllowPattern ) && !Regex.IsMatch( url, mAllowPattern ) )
        {
            return false;
        }   // 何にも合致していなかったので、URLをそのまま通過させる
        return true;
    }

    //-------------------
    // Unity イベント

    private void OnEnable()
    {
        // The most recently enabled instance becomes the target of every static call.
        mInstance = this;
    }

    private void OnDisable()
    {
        mInstance = this;
    }

    // Use this for initialization
    void Start()
    {
        // レンダリング優先度設定
        CCanvasOrder.SetPriority( GetComponent< Canvas >(), CCanvasOrder.EPriority.WebView );

        _PlatformStart();
    }
}
}
