/*
 * Maps a world position to a point in a UI rectangle's local space. It projects the position to
 * screen coordinates with the world camera, then converts that screen point into i_UiCanvasRect
 * using the UI camera.
 */
using UnityEngine;

namespace SelbeDex
{
    public class CCamera
    {
        public static Vector2 ConvertWorldSpaceToScreenSpacePoint(Camera i_WorldCamera, Vector3 i_WorldPosition, RectTransform i_UiCanvasRect, Camera i_UiCamera)
        {
            Vector2 l_RetPosition = Vector2.zero;

            // オブジェクトのワールド座標からスクリーン座標を求める
            var l_ObjScreenPosition = RectTransformUtility.WorldToScreenPoint(i_WorldCamera, i_WorldPosition);

            // スクリーン座標から UI のローカル座標を算出する
            // オブジェクトからUI上に表示するためにローカル座標を求める
            RectTransformUtility.ScreenPointToLocalPointInRectangle(i_UiCanvasRect, l_ObjScreenPosition, i_UiCamera, out l_RetPosition);

            return l_RetPosition;
        }
    }
}
