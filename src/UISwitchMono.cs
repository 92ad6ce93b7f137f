/*
 * Gives the Image its own material, built from a shader looked up by name, and keeps that shader's
 * _MonotoneParam equal to Param, which can be changed at runtime through mParam.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UISwitchMono : MonoBehaviour
{
    [SerializeField]
    private float           Param;
    
    private Image           _Image;
    private Material        _Material;

    /// <summary>
    /// Param
    /// </summary>
    public float mParam
    {
        get {
            return Param;
        }
        set {
            Param = value;
            _SetParam();
        }
    }
    
    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        _Image = GetComponent<Image>();
        if ( _Image ) {
           
            // Each component gets a new material, so changing one image's value leaves the others
            // alone.
            _Material = new Material(Shader.Find("Galvarex/UIMonotone"));
            _Material.SetFloat("_MonotoneParam", Param);
            _Image.material = _Material;
        }
    }

    private void _SetParam()
    {
        // Before Awake, _Image is null, so the setter only stores Param and Awake applies it
        // later.
        if ( _Image )
        {
            _Material.SetFloat("_MonotoneParam", Param);
            _Image.material = _Material;
            _Image.SetMaterialDirty();
        }
    }
}
