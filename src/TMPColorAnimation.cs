/*
 * Overrides the face, outline and underlay colors of a TextMeshProUGUI through a private copy of
 * its rendering material, so the source material stays untouched; it runs in edit mode too.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[ExecuteAlways]
public class TMPColorAnimation : MonoBehaviour
{
    private TextMeshProUGUI     text;
    private Material            material;
    public bool                 UseFaceColor = false;
    public Color                FaceColor    = new Color();
    public bool                 UseOutlineColor = false;
    public Color                OutlineColor = new Color();
    public bool                 UseUnderlayColor = false;
    public Color                UnderlayColor = new Color();
    
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        if ( text )
        {
            // The fields start from the current material colors, so turning a Use flag on keeps
            // the look until a color is edited.
            FaceColor       = text.materialForRendering.GetColor("_FaceColor");
            OutlineColor    = text.materialForRendering.GetColor("_OutlineColor");
            UnderlayColor   = text.materialForRendering.GetColor("_UnderlayColor");
            
            material = Object.Instantiate(text.materialForRendering);
            material.name = text.materialForRendering.name;
        }
    }

    void Update()
    {
        if ( text == null ) return;
        // The copy takes the source's name, so a later material swap on the text is noticed by
        // name and a fresh copy is made.
        if (material == null || material.name != text.materialForRendering.name )
        {
            material = Object.Instantiate(text.materialForRendering);
            material.name = text.materialForRendering.name;
        }
        
        if ( material == null ) return;
        
        if( UseFaceColor    ) material.SetColor("_FaceColor", FaceColor);
        if( UseOutlineColor ) material.SetColor("_OutlineColor", OutlineColor);
        if( UseUnderlayColor ) material.SetColor("_UnderlayColor", UnderlayColor);
        
        // The copy is pushed to the canvas renderer every frame.
        text.canvasRenderer.SetMaterial(material, material.mainTexture);
    }
}
