/*
 * Defines a post-processing stack effect that runs after the stack. Its settings hold per-channel
 * offsets, a scale, a timed flag, mono and invert amounts, and a colour filter; SetParam packs
 * them into shader properties. The renderer finds the shader by name, fills a property sheet and
 * blits source to destination with pass 0.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[System.Serializable]
[PostProcess(typeof(GalvarexChromaticAberrationRenderer), PostProcessEvent.AfterStack, "Galvarex/ChromaticAberration")]
public sealed class GalvarexChromaticAberration : PostProcessEffectSettings
{
    /// <summary>
    /// Only scale is clamped in the inspector; mono and nega have no range.
    /// </summary>
    [Range(0f, 1f), Tooltip("Scale")]
    public FloatParameter scale = new FloatParameter { value = 1.0f };
   
    [Tooltip("Red Offset")]
    public Vector2Parameter rOffset = new Vector2Parameter { value = Vector2.zero };

    [Tooltip("Green Offset")]
    public Vector2Parameter gOffset = new Vector2Parameter { value = Vector2.zero };

    [Tooltip("Blue Offset")]
    public Vector2Parameter bOffset = new Vector2Parameter { value = Vector2.zero };

    [Tooltip("Timed Randomize")]
    public BoolParameter timed = new BoolParameter { value = false };

    [Tooltip("Monotone")]
    public FloatParameter mono = new FloatParameter { value = 0.0f };

    [Tooltip("Invert")]
    public FloatParameter nega = new FloatParameter { value = 0.0f };

    [Tooltip("ColorFilter")]
    public ColorParameter filter = new ColorParameter { value = Color.white };

    public void SetParam(PropertySheet sheet)
    {
        // The red offset is packed in xy, scale in z, and the timed flag in w as 1 or 0.
        sheet.properties.SetVector("_R_Scale", new Vector4(rOffset.value.x, rOffset.value.y, scale, timed?1:0));
        // The green and blue offsets share one vector: green in xy, blue in zw.
        sheet.properties.SetVector("_G_B",     new Vector4(gOffset.value.x, gOffset.value.y, bOffset.value.x, bOffset.value.y));
        sheet.properties.SetColor("_ColorFilter", filter);
        // Mono and nega go into x and y; z and w are unused.
        sheet.properties.SetVector("_MonoNega", new Vector4(mono,nega,0,0));      
    }

}

public sealed class GalvarexChromaticAberrationRenderer : PostProcessEffectRenderer<GalvarexChromaticAberration>
{
    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get( Shader.Find("Galvarex/ChromaticAberration") );
        settings.SetParam(sheet);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
