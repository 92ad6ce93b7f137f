/*
 * Data-only ScriptableObject asset: character cap, font, draw and viewport sizes, horizontal
 * character count, material and text set.
 */
using UnityEngine;

public class DebugFont : ScriptableObject
{
    public int CharMax      = 1024;

    public Vector2Int FontSize;
    public Vector2Int DrawSize;
    public Vector2Int Viewport;

    public int HorizontalCharCount;

    public Material FontMaterial;

    public TextAsset TextSet;

}
