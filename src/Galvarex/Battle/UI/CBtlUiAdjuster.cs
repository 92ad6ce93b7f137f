/*
 * Fits the battle canvas to the screen's aspect ratio. Awake fixes the camera's orthographic size
 * and resets the canvas scale. The canvas is then scaled uniformly by the ratio, and the sizeDelta
 * axes picked by the width and heigth flags are rewritten.
 */
using UnityEngine;

namespace Galvarex.Battle.UI
{
  [ExecuteAlways]
  public class CBtlUiAdjuster : MonoBehaviour
  {
    [SerializeField]
    private RectTransform canvasRectTransform;
    [SerializeField]
    private Camera centerCamera;
    [SerializeField]
    bool width;
    [SerializeField]
    bool heigth;
    bool init;

    float currentAspect;
    private void Awake()
    {
      centerCamera.orthographicSize = 540f;
      canvasRectTransform.localScale = Vector3.one;
      init = true;

      AdjustUI();
    }
    private void AdjustUI()
    {
      if (init == false) return;
      if (Screen.width == 0 || Screen.height == 0) return;
      float aspect = (float)Screen.width / Screen.height;
      // currentAspect starts at 0, so the first call always reaches _AdjustUI; later calls skip it
      // while the ratio is unchanged.
      if (currentAspect == aspect) return;
      _AdjustUI();

    }
    private void _AdjustUI()
    {
      currentAspect = (float)Screen.width / Screen.height;
      float scale = currentAspect / 1.7777778f;
      canvasRectTransform.localScale = new Vector3(scale, scale, scale);

      float width = SelbeDex.UtDefine.CANVAS_RESOLUTION_WIDTH;
      // Height is divided by scale, e.g. a 2.0 aspect gives scale 1.125 and height
      // CANVAS_RESOLUTION_HEIGHT / 1.125; an axis whose flag is false keeps its current sizeDelta.
      float height = SelbeDex.UtDefine.CANVAS_RESOLUTION_HEIGHT / scale;
      if (this.width == false) width = canvasRectTransform.sizeDelta.x;
      if (heigth == false) height = canvasRectTransform.sizeDelta.y;
      canvasRectTransform.sizeDelta = new Vector2(width, height);
    }
  }
}
