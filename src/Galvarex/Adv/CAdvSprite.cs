/*
 * Shows what m_Camera renders through a RawImage on a canvas ranked ten steps above the ADV
 * priority. Start sizes a RenderTexture to the screen minus any safe-area mask bars. It also
 * insets the RawImage so the picture sits between those bars, with vertical masking checked first
 * and horizontal only when no vertical mask is needed. When the character-joining flag is set, a
 * blend material is assigned one frame later. OnDestroy detaches the texture from image and camera
 * before releasing it.
 */
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;

namespace Galvarex.Adv
{
    public class CAdvSprite : MonoBehaviour
    {
        [SerializeField] Camera m_Camera;
        [SerializeField] Canvas m_Canvas;
        [SerializeField] RawImage m_RawImage;
        RenderTexture m_RenderTex;

        void Start()
        {
            // With the voice-only flag set nothing is created, and OnDestroy then relies on its
            // null check for m_RenderTex.
            if (CAdv.m_bCharaVoicePlay)
                return;

            // The canvas priority is the ADV priority plus 10, cast back into the priority enum.
            CCanvasOrder.SetPriority(m_Canvas.gameObject, (CCanvasOrder.EPriority)(CGameWork.m_AdvPriority + 10));

            Rect MaskTopRect, MaskBottomRect, MaskLeftRect, MaskRightRect;

            float Width = Screen.width;
            float Height = Screen.height;
            if (Obdanor.Feature.CSafeArea.IsNeedMaskVartical(out MaskTopRect, out MaskBottomRect))
            {
                // The texture loses the mask heights, for example a 2340 pixel tall screen with
                // bars of 100 and 80 gives a height of 2160.
                Height -= (MaskTopRect.height + MaskBottomRect.height);

                RectTransform RawImageRect = (RawImageRect = m_RawImage.transform as RectTransform);
                Vector2 Offset_Min = RawImageRect.offsetMin;
                Vector2 Offset_Max = RawImageRect.offsetMax;

                // Mask sizes are in screen pixels and are converted to canvas units; a positive
                // bottom inset and a negative top inset shrink the stretched rect between the
                // bars.
                Offset_Min.y = Obdanor.Feature.CSafeArea.ScreenSpaceToCanvasSpaceV(MaskBottomRect.height);
                Offset_Max.y = -Obdanor.Feature.CSafeArea.ScreenSpaceToCanvasSpaceV(MaskTopRect.height);

                RawImageRect.offsetMin = Offset_Min;
                RawImageRect.offsetMax = Offset_Max;
            }
            else if (Obdanor.Feature.CSafeArea.IsNeedMaskHorizontal(out MaskLeftRect, out MaskRightRect))
            {
                Width -= (MaskLeftRect.width + MaskRightRect.width);

                RectTransform RawImageRect = (RawImageRect = m_RawImage.transform as RectTransform);
                Vector2 Offset_Min = RawImageRect.offsetMin;
                Vector2 Offset_Max = RawImageRect.offsetMax;

                // The same inset on the horizontal axis: left mask raises offsetMin.x and right
                // mask lowers offsetMax.x.
                Offset_Min.x = Obdanor.Feature.CSafeArea.ScreenSpaceToCanvasSpaceH(MaskLeftRect.width);
                Offset_Max.x = -Obdanor.Feature.CSafeArea.ScreenSpaceToCanvasSpaceH(MaskRightRect.width);

                RawImageRect.offsetMin = Offset_Min;
                RawImageRect.offsetMax = Offset_Max;
            }

            // Depth 0 creates the texture without a depth buffer, and the int casts drop any
            // fraction of the reduced size.
            m_RenderTex = new RenderTexture((int)Width, (int)Height, 0, RenderTextureFormat.ARGB32);

            m_Camera.targetTexture = m_RenderTex;
            m_RawImage.texture = m_RenderTex;
            if (CAdv.m_bCharaJoiningPlay)
            {
                // The coroutine is started by name, so stopping it would need the same string.
                StartCoroutine("StartMaterialSet"); // 立ち絵が出た後のマテリアル設定
            }
        }

        IEnumerator StartMaterialSet() // _MainTexになぜかテクスチャが反映されないことがあるため、炎を1フレーム後に設定し、正常に反映させる
        {
            yield return null;
            // A new material is built from the named shader and its blend properties are set
            // before it is assigned to the RawImage.
            Material mat = new Material(Shader.Find("Galvarex/UICommon"));
            mat.SetFloat("_BlendSrc", 1);
            mat.SetFloat("_BlendDst", 10);
            mat.SetFloat("_Blending", 3);
            m_RawImage.material = mat;
        }

        void OnDestroy()
        {
            // The RawImage may already be destroyed during teardown, so the Unity null check
            // guards it.
            if (m_RawImage)
            {
                m_RawImage.texture = null;
            }
            m_Camera.targetTexture = null;
            if (m_RenderTex != null)
            {
                // Release frees the texture's GPU buffers once neither camera nor image references
                // it.
                m_RenderTex.Release();
            }
        }

    }

}
