/*
 * A UI graphic that draws its rect as one quad textured by the sprite's texture, and feeds scroll,
 * scale, rotation, mask, distortion, cutoff and blink settings into shader properties. Each group
 * is written only when its shader keyword is enabled on the material. UpdateMaterial writes to
 * material during Unity's graphic rebuild. Update compares every inspector value with a backup
 * each frame and, on any change, marks the graphic dirty and writes the same values straight to
 * materialForRendering.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[AddComponentMenu("UI/Galvarex/CommonImage")]
[RequireComponent(typeof(CanvasRenderer))]
public class UICommonImage : MaskableGraphic 
{
    /// <summary>
    /// Only the sprite's texture is used; its rect, pivot and border play no part in the mesh or
    /// the UVs.
    /// </summary>
    public Sprite                       sprite;


    /// <summary>
    /// Sent as _TexTranslation xy when _USE_TEXMATRIX is on; the value is passed as is and is not
    /// multiplied by time here.
    /// </summary>
    [SerializeField]
    public Vector2                      MainTextureSpeed            = new Vector2(0,0);
    public Vector2                      MainTextureScale            = new Vector2(1,1);

    /// <summary>
    /// Same packing as the main texture values, but for _MaskTex under _USE_MASK and
    /// _USE_MASKMATRIX.
    /// </summary>
    [SerializeField]
    public Vector2                      MaskTextureSpeed            = new Vector2(0,0);
    public Vector2                      MaskTextureScale            = new Vector2(1,1);
    public Texture2D                    maskTexture;

    public Texture2D                    distortionTexture;

    /// <summary>
    /// Range only limits the inspector slider; code can still assign any value.
    /// </summary>
    [Range(0, 1)]
    public float                        CutoffParam                 = 0f;

    public float                        MainTextureRotate           = 0;
    public float                        MaskTextureRotate           = 0;

    /// <summary>
    /// Sent as _DistortionScale_X and _DistortionScale_Y when _USE_DISTORTION is on.
    /// </summary>
    [Range(-2, 2)]
    public float                        DistortionScaleU            = 0;
    [Range(-2, 2)]
    public float                        DistortionScaleV            = 0;

    public float                        BlinkSpeed                  = 0;
    public Color                        BlinkColor                  = Color.black;
    
    #region bakup value
    /// <summary>
    /// Last seen copies of the inspector values; they start at the public defaults, so a component
    /// still at its defaults does not mark itself dirty on its first frame.
    /// </summary>
    private float                       _bak_CutoffParam                = 0;
    private Vector2                     _bak_MainTextureSpeed           = new Vector2(0,0);
    private Vector2                     _bak_MainTextureScale           = new Vector2(1,1);
    private float                       _bak_MainTextureRotate          = 0;
    private Vector2                     _bak_MaskTextureSpeed           = new Vector2(0,0);
    private Vector2                     _bak_MaskTextureScale           = new Vector2(1,1);
    private float                       _bak_MaskTextureRotate          = 0;
    private float                       _bak_DistortionScaleU           = 0;
    private float                       _bak_DistortionScaleV           = 0;
    private float                       _bak_BlinkSpeed                 = 0;
    private Color                       _bak_BlinkColor                 = Color.black;
    #endregion
    
    /// <summary>
    /// Returns the sprite's texture, or null when no sprite is set; Graphic's material update hands
    /// this texture to the canvas renderer.
    /// </summary>
    public override Texture mainTexture
    {
        get
        {
            if (sprite == null)
                return null;
            return sprite.texture;
        }
    }
    
    private UnityEngine.UI.Mask         _mask;

    /// <summary>
    /// Lifecycle
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }
    
    // -----------------------------------------------------------

    /// <summary>
    ///	Invoke
    /// </summary>
    /// <param name="vh"></param>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Builds one quad that covers the rect, offset by the pivot; for example, a 200x100 rect
        // with pivot (0.5,0.5) gives corners (-100,-50) to (100,50), and pivot (0,0) gives (0,0)
        // to (200,100).
        vh.Clear();
        var anchorMin   = Vector2.zero;
        var anchorMax   = Vector2.one;
        anchorMin      -= rectTransform.pivot;
        anchorMax      -= rectTransform.pivot;

        anchorMin.x *= rectTransform.rect.width;
        anchorMax.x *= rectTransform.rect.width;
        anchorMin.y *= rectTransform.rect.height;
        anchorMax.y *= rectTransform.rect.height;

        // Vertices go bottom-left, top-left, top-right, bottom-right with UVs from 0 to 1, so the
        // whole texture is stretched over the rect whatever its aspect.
        vh.AddVert(new Vector3(anchorMin.x, anchorMin.y, 0), color, new Vector2(0f, 0f));
        vh.AddVert(new Vector3(anchorMin.x, anchorMax.y, 0), color, new Vector2(0f, 1f));
        vh.AddVert(new Vector3(anchorMax.x, anchorMax.y, 0), color, new Vector2(1f, 1f));
        vh.AddVert(new Vector3(anchorMax.x, anchorMin.y, 0), color, new Vector2(1f, 0f));
        // The two triangles 0-1-2 and 2-3-0 share the diagonal from vertex 0 to vertex 2.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }
    
    /// <summary>
    /// Writes the values into material and calls base.UpdateMaterial last, so the canvas renderer
    /// is handed materialForRendering, which is derived from this material, after the values are
    /// already set.
    /// </summary>
    protected override void UpdateMaterial()
    {
        // mask
        if ( material.IsKeywordEnabled("_USE_MASK") ){
            material.SetTexture("_MaskTex", maskTexture);

            if (material.IsKeywordEnabled("_USE_MASKMATRIX"))
            {
                // Packing: translation in xy with w set to 1, scale in xy, and the rotation angle
                // in z; the remaining components are fixed.
                material.SetVector("_MaskTranslation", new Vector4(MaskTextureSpeed.x, MaskTextureSpeed.y, 0, 1));
                material.SetVector("_MaskScale",       new Vector4(MaskTextureScale.x, MaskTextureScale.y, 0, 0));
                material.SetVector("_MaskRotation",    new Vector4(0, 0, MaskTextureRotate, 0));
            }
        }

        // Tex
        if (material.IsKeywordEnabled("_USE_TEXMATRIX"))
        {
            material.SetVector("_TexTranslation", new Vector4(MainTextureSpeed.x, MainTextureSpeed.y, 0, 1));
            material.SetVector("_TexScale",       new Vector4(MainTextureScale.x, MainTextureScale.y, 0, 0));
            material.SetVector("_TexRotation",    new Vector4(0, 0, MainTextureRotate, 0));
        }

        // 歪み
        if (material.IsKeywordEnabled("_USE_DISTORTION"))
        {
            material.SetTexture("_DistortionTex", distortionTexture);
            material.SetFloat("_DistortionScale_X", DistortionScaleU);
            material.SetFloat("_DistortionScale_Y", DistortionScaleV);
        }

        if (material.IsKeywordEnabled("_USE_CUTOFF"))
        {
            material.SetFloat("_CutoffParam", CutoffParam);
        }

        if (material.IsKeywordEnabled("_USE_BLINK"))
        {
            material.SetFloat("_BlinkSpeed", BlinkSpeed);
            material.SetColor("_BlinkColor", BlinkColor);
        }

        base.UpdateMaterial();
    }

    /// <summary>
    /// Repeats UpdateMaterial's writes on materialForRendering, which differs from material when
    /// masking substitutes a modified copy, so that copy also gets the current values.
    /// </summary>
    private void _UpdateMaterial()
    {
        // mask
        if (materialForRendering.IsKeywordEnabled("_USE_MASK") ){
            materialForRendering.SetTexture("_MaskTex", maskTexture);

            if (materialForRendering.IsKeywordEnabled("_USE_MASKMATRIX"))
            {
                materialForRendering.SetVector("_MaskTranslation",  new Vector4(MaskTextureSpeed.x, MaskTextureSpeed.y, 0, 1));
                materialForRendering.SetVector("_MaskScale",        new Vector4(MaskTextureScale.x, MaskTextureScale.y, 0, 0));
                materialForRendering.SetVector("_MaskRotation",     new Vector4(0, 0, MaskTextureRotate, 0));
            }
        }

        // Tex
        if (materialForRendering.IsKeywordEnabled("_USE_TEXMATRIX"))
        {
            materialForRendering.SetVector("_TexTranslation", new Vector4(MainTextureSpeed.x, MainTextureSpeed.y, 0, 1));
            materialForRendering.SetVector("_TexScale",       new Vector4(MainTextureScale.x, MainTextureScale.y, 0, 0));
            materialForRendering.SetVector("_TexRotation",    new Vector4(0, 0, MainTextureRotate, 0));
        }

        // 歪み
        if (materialForRendering.IsKeywordEnabled("_USE_DISTORTION"))
        {
            materialForRendering.SetTexture("_DistortionTex", distortionTexture);
            materialForRendering.SetFloat("_DistortionScale_X", DistortionScaleU);
            materialForRendering.SetFloat("_DistortionScale_Y", DistortionScaleV);
        }

        if (materialForRendering.IsKeywordEnabled("_USE_CUTOFF"))
        {
            materialForRendering.SetFloat("_CutoffParam", CutoffParam);
        }

        if (materialForRendering.IsKeywordEnabled("_USE_BLINK"))
        {
            materialForRendering.SetFloat("_BlinkSpeed", BlinkSpeed);
            materialForRendering.SetColor("_BlinkColor", BlinkColor);
        }
    }

    private void Update()
    {
        // Each watched value is compared with its backup and the backup is refreshed, so a change
        // marks the frame dirty once and is not seen again on the next frame.
        var dirty = false;

        // エディタで変更した場合
        if ( _bak_CutoffParam != CutoffParam)
        {
            _bak_CutoffParam = CutoffParam;
            dirty = true;
        }

        // Vectors are compared per component with exact float equality.
        if (_bak_MainTextureSpeed.x != MainTextureSpeed.x || _bak_MainTextureSpeed.y != MainTextureSpeed.y)
        {
            _bak_MainTextureSpeed = MainTextureSpeed;
            dirty = true;
        }

        if (_bak_MainTextureScale.x != MainTextureScale.x || _bak_MainTextureScale.y != MainTextureScale.y)
        {
            _bak_MainTextureScale = MainTextureScale;
            dirty = true;
        }

        if ( _bak_MainTextureRotate != MainTextureRotate)
        {
            _bak_MainTextureRotate = MainTextureRotate;
            dirty = true;
        }

        if (_bak_MaskTextureSpeed.x != MaskTextureSpeed.x || _bak_MaskTextureSpeed.y != MaskTextureSpeed.y)
        {
            _bak_MaskTextureSpeed = MaskTextureSpeed;
            dirty = true;
        }

        if (_bak_MaskTextureScale.x != MaskTextureScale.x || _bak_MaskTextureScale.y != MaskTextureScale.y)
        {
            _bak_MaskTextureScale = MaskTextureScale;
            dirty = true;
        }

        if (_bak_MaskTextureRotate != MaskTextureRotate)
        {
            _bak_MaskTextureRotate = MaskTextureRotate;
            dirty = true;
        }

        if (_bak_DistortionScaleU != DistortionScaleU)
        {
            _bak_DistortionScaleU = DistortionScaleU;
            dirty = true;
        }

        if (_bak_DistortionScaleV != DistortionScaleV)
        {
            _bak_DistortionScaleV = DistortionScaleV;
            dirty = true;
        }

        if ( _bak_BlinkSpeed != BlinkSpeed )
        {
            _bak_BlinkSpeed = BlinkSpeed;
            dirty = true;
        }

        if ( _bak_BlinkColor != BlinkColor )
        {
            _bak_BlinkColor = BlinkColor;
            dirty = true;
        }


        // On a change, masking is recalculated, the graphic is marked for a full rebuild, and the
        // values are written at once to materialForRendering instead of waiting for the rebuild.
        if (dirty)
        {
            RecalculateMasking();
            SetAllDirty();
            _UpdateMaterial();
        }
    }
}
