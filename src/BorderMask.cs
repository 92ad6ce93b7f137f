/*
 * Sizes and textures the four screen-border masks once, in Start, from what CSafeArea reports.
 * Vertical masking is checked first: if CSafeArea.IsNeedMaskVartical returns true, the top and
 * bottom masks take its heights and the side masks are hidden. Otherwise, if horizontal masking is
 * needed, the left and right masks take its widths and top and bottom are hidden. If neither is
 * needed, all four are hidden. Each shown mask then gets its RawImage uvRect set to tile or
 * stretch the texture, and Awake stores the instance statically so SetBorderColor can tint all
 * masks.
 */
using UnityEngine;
using Obdanor.Feature;
using UnityEngine.UI;

public class BorderMask : MonoBehaviour
{
    [SerializeField] private RectTransform TopMask;
    [SerializeField] private RectTransform BottomMask;
    [SerializeField] private RectTransform LeftMask;
    [SerializeField] private RectTransform RightMask;
    /// <summary>
    /// Chooses tiling (one texel per screen pixel) over stretching the texture across the full
    /// screen width or height.
    /// </summary>
    [SerializeField] private bool Repeat;

    /// <summary>
    /// Holds the most recently awakened instance; SetBorderColor does nothing while it is null.
    /// </summary>
    static private BorderMask mInstance;
    void Awake()
    {
        mInstance = this;
    }

    /// <summary>
    /// Tints all four masks, including the ones Start hid.
    /// </summary>
    static public void SetBorderColor(Color col)
    {
        mInstance?._SetColor(col);
    }
    void Start()
    {      
        // Horizontal masking is only considered when this returns false, so at most one pair of
        // masks is shown.
        if ( CSafeArea.IsNeedMaskVartical(out var top, out var bot) )
        {            
            // Only the y size changes; the x extent set in the prefab is kept.
            var sz = TopMask.sizeDelta;
            sz.y = top.height;
            TopMask.sizeDelta = sz;
            
            sz = BottomMask.sizeDelta;
            sz.y = bot.height;
            BottomMask.sizeDelta = sz;

            if ( Repeat )
            {
                SetRepeatTop( top.height );
                SetRepeatBottom( bot.height );
            }
            else
            {
                SetStretchTop( top.height );
                SetStretchBottom( bot.height );
            }
            
            LeftMask?.gameObject.SetActive( false );
            RightMask?.gameObject.SetActive( false );
        }
        else if ( CSafeArea.IsNeedMaskHorizontal(out var left, out var right) )
        {
            // Mirrors the vertical case on the x axis: widths instead of heights, with top and
            // bottom hidden.
            var sz = LeftMask.sizeDelta;
            sz.x = left.width;
            LeftMask.sizeDelta = sz;
            
            sz = RightMask.sizeDelta;
            sz.x = right.width;
            RightMask.sizeDelta = sz;
            
            if ( Repeat )
            {
                SetRepeatLeft(left.width);
                SetRepeatRight(right.width);
            }
            else
            {
                SetStretchLeft(left.width);
                SetStretchRight(right.width);
            }
            
            TopMask?.gameObject.SetActive( false );
            BottomMask?.gameObject.SetActive( false );
        }
        else
        {
            TopMask?.gameObject.SetActive( false );
            BottomMask?.gameObject.SetActive( false );
            LeftMask?.gameObject.SetActive( false );
            RightMask?.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// UV width Screen.width/texwidth repeats the texture across the screen; e.g. a 1080-pixel
    /// screen, a 256x256 texture and size 100 give a rect of width about 4.22 and height about
    /// 0.39.
    /// </summary>
    private void SetRepeatTop(float size)
    {
        var image = TopMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        // Without a texture the uvRect is left unchanged.
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // Starting at 1 - size/texheight samples the top strip of the texture, so the edge next to
        // the top of the screen lines up with the texture's top.
        image.uvRect = new Rect(0, 1 - size/texheight, Screen.width / texwidth , size/texheight);
    }
    private void SetRepeatBottom(float size)
    {
        var image = BottomMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // Starts at v = 0, so the bottom mask samples the bottom strip of the texture.
        image.uvRect = new Rect(0, 0, Screen.width / texwidth, size / texheight);
    }
    
    private void SetRepeatLeft(float sz)
    {
        var image = LeftMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // The left mask samples from u = 0, and its height repeats the texture once every
        // texheight screen pixels.
        image.uvRect = new Rect(0, 0, sz / texwidth, Screen.height / texheight);
    }
    private void SetRepeatRight(float sz)
    {
        var image = RightMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // Offsetting by 1 - sz/texwidth samples the rightmost strip of the texture.
        image.uvRect = new Rect(1 - sz / texwidth, 0, sz / texwidth, Screen.height / texheight);
    }
    
    private void SetStretchTop(float size)
    {
        var image = TopMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // The divisor is the height the texture would have if scaled to screen width with its
        // aspect kept; e.g. a 512x256 texture on a 1080-wide screen is 540 tall, so size 100 gives
        // h of about 0.185.
        var h = ( (size) / (((float)Screen.width * texheight / texwidth)) );
        // The full texture width is used and only the top h fraction is shown.
        image.uvRect = new Rect(0, 1- h, 1, h);
    }
    private void SetStretchBottom(float size)
    {
        var image = BottomMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        var h = ( (size) / (((float)Screen.width * texheight / texwidth)) );
        // The same fraction as the top mask, but taken from the bottom of the texture.
        image.uvRect = new Rect(0,0, 1, h);
    }
    private void SetStretchLeft(float sz)
    {
        var image = LeftMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        // The divisor is the texture width when scaled to screen height, so w is the fraction of
        // it that the mask covers.
        var w = ( (sz) / (((float)Screen.height * texwidth / texheight)) );
        image.uvRect = new Rect(0, 0,  w,  1);
    }
    private void SetStretchRight(float sz)
    {
        var image = RightMask.gameObject.GetComponent<RawImage>();
        var t = image.mainTexture;
        if (t == null) return;
        var texwidth = (float)t.width;
        var texheight = (float)t.height;
        var w = ( (sz) / (((float)Screen.height * texwidth / texheight)) );
        // Takes the rightmost w fraction of the texture.
        image.uvRect = new Rect(1-w,0, w,  1);
    }

    /// <summary>
    /// Expects a RawImage on each of the four masks.
    /// </summary>
    void _SetColor(Color col)
    {
        var top =TopMask.gameObject.GetComponent<RawImage>();
        var bot  =BottomMask.gameObject.GetComponent<RawImage>();
        var left =LeftMask.gameObject.GetComponent<RawImage>();
        var right =RightMask.gameObject.GetComponent<RawImage>();
        top.color = col;
        bot.color = col;
        left.color = col;
        right.color = col;
    }
}
