/*
 * Draws one or two textures onto the camera's current target before opaque geometry, through a
 * single command buffer and per-layer fade materials. Awake publishes the component as a static
 * singleton, and the static methods forward to it, doing nothing when no instance is alive. Start
 * creates the buffer and the materials, so SetRenderTarget must not be called before Start has
 * run. SetRenderTarget rebuilds the buffer's blits, SetShow attaches the buffer to the camera or
 * detaches it, and SetFade changes the "_Fade" value on one layer's material.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Galvarex {
public class AdvCameraPreRender : MonoBehaviour
{
    public static AdvCameraPreRender mInstance;

    public CommandBuffer mBgrendering;

    /// <summary>
    /// Slot i is the material used for the i-th texture passed to the array overload, so SetFade
    /// with index 1 fades the second layer.
    /// </summary>
    public Material[]    mMaterial = new Material[ RenderingMax ];

    private Camera     mCamera;
    private const int  RenderingMax = 2;
    private int        mPropertyKey;

    void Start()
    {
        mCamera      = GetComponent<Camera>();
        mPropertyKey = Shader.PropertyToID( "_Fade" );

        mBgrendering      = new CommandBuffer();
        mBgrendering.name = "MapBlit";
        for( int i = 0; i < RenderingMax; i++ )
        {
            mMaterial[ i ] = new Material( Shader.Find( "Galvarex/MapRender" ) );
            // Every layer starts at fade 1.0 until SetFade changes it.
            mMaterial[ i ].SetFloat( mPropertyKey, 1.0f );
        }
    }

    void Awake()
    {
        mInstance = this;
    }

    void OnDestroy()
    {
        mInstance = null;
    }

    /**
     * 描画対象にセットする
     *  @param  rt  rt_bg.rt 結局RenderTexture
     */
    public static void SetRenderTarget( RenderTexture rt )
    {
        mInstance?._SetRenderTarget( rt );
    }

    /**
     * 描画対象にセットする
     *  @param  rt  rt_bg.rt 結局RenderTexture
     */
    private void _SetRenderTarget( RenderTexture rt )
    {
        // The buffer is cleared first so each call replaces the earlier blits instead of adding to
        // them.
        mBgrendering.Clear();
        mBgrendering.Blit( rt
                         , BuiltinRenderTextureType.CurrentActive
                         , mMaterial[ 0 ]
                         );
    }

    /**
     * 描画対象にセットする
     *  @param  rt  rt_bg.rt 結局RenderTexture
     */
    public static void SetRenderTarget( RenderTexture[] rt )
    {
        mInstance?._SetRenderTarget( rt );
    }

    /**
     * 描画対象にセットする
     *  @param  rt  rt_bg.rt 結局RenderTexture
     */
    private void _SetRenderTarget( RenderTexture[] rt )
    {
        mBgrendering.Clear();
        for( int i = 0; i < rt.Length; i++ )
        {
            // Only the first RenderingMax textures are drawn, so with three textures the third is
            // skipped.
            if( i >= RenderingMax )
            {
                break;
            }

            mBgrendering.Blit( rt[ i ]
                             , BuiltinRenderTextureType.CurrentActive
                             , mMaterial[ i ]
                             );
        }
    }

    /**
     * 描画を行う.
     */
    public static void SetShow( bool sw )
    {
        mInstance?._SetShow( sw );
    }

    /**
     * 描画を行う.
     */
    private void _SetShow( bool sw )
    {
        if( sw == true )
        {
            mCamera.AddCommandBuffer( CameraEvent.BeforeForwardOpaque, mBgrendering );
            return;
        }

        mCamera.RemoveCommandBuffer( CameraEvent.BeforeForwardOpaque, mBgrendering );
    }

    /**
     * フェードを設定.
     */
    public static void SetFade( float f
                              , int   index = 0
                              )
    {
        mInstance?._SetFade( f, index );
    }

    /**
     * フェードを設定.
     */
    private void _SetFade( float f
                         , int   index = 0
                         )
    {
        if( ( index < 0 ) ||
            ( index >= RenderingMax ) )
        {
            return;
        }

        mMaterial[ index ].SetFloat( mPropertyKey, f );
    }
}
} // namespace Galvarex
