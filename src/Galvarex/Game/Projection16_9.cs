/*
 * Narrows the camera's viewport once at Start, using the safe-area check for a horizontal mask or
 * else a vertical one; if neither is needed the camera keeps its rect.
 */
using UnityEngine;
using Obdanor.Feature;

namespace Galvarex.Game
{
    /// <summary>
    /// 16:9＋α の バトル端末などでも 4:3＋α の SA にて 黒枠がないように表示させるための繧ｹ繧ｯ繝ｪ繝励ヨです。
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class Projection16_9 : MonoBehaviour
    {
        private Camera mCamera;

        // Use this for initialization
        void Start()
        {
            mCamera = GetComponent<Camera>();

            Rect useless_area, six_nine_area;
            if (CSafeArea.IsNeedMaskHorizontal(out useless_area, out six_nine_area))
            {
                // Viewport values are fractions of the screen: a screen 2400 wide, a useless area
                // of 200 and another area of 100 give x ≈ 0.083 and width 2100/2400 = 0.875.
                mCamera.rect = new Rect(useless_area.width / Screen.width, 0, (Screen.width - (useless_area.width + six_nine_area.width)) / Screen.width, 1);
            }
            else if (CSafeArea.IsNeedMaskVartical(out useless_area, out six_nine_area))
            {
                mCamera.rect = new Rect(0f, six_nine_area.height / Screen.height, 1f, (Screen.height - (six_nine_area.height + useless_area.height)) / Screen.height);
            }
        }
    }
}
