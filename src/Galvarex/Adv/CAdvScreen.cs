/*
 * Applies screen effects for the adventure scene by tweening a screen rect, a sprite camera, a map
 * camera and the message panel. The map camera is moved along with the sprite camera, scaled down
 * from sprite-camera units, so both layers pan and zoom together. Start prepares the sprite
 * camera, and MapCameraInit must run before moves have any effect.
 */
using Cinemachine;
using DG.Tweening;
using Galvarex.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Adv
{
    public class CAdvScreen : MonoBehaviour
    {
        private static CAdvScreen m_Instance;

        // 360度（ゲーム内はアドベンチャー画面）
        [SerializeField]
        private RectTransform m_ScreenRect;
        // ゲーム内はチャレンジ画面
        [SerializeField]
        private RectTransform m_SafeAreaRect;
        [SerializeField]
        private Camera m_Camera; // バストアップスプライト用カメラ
        [SerializeField]
        private Transform m_AdvMap;
        [SerializeField]
        private Transform m_AdvBg;

        private Transform m_Map;
        private Transform m_AdvMesPanel;

        private Transform m_MapCamera;
        private Camera m_SpriteCamera;
        private CinemachineCameraOffset m_MapCameraOffset;
        /// <summary>
        /// Sprite camera orthographic size that _ScreenZoom treats as unzoomed; with the map offset
        /// below it puts the map camera at z -186.
        /// </summary>
        private readonly float m_SpriteCameraDefaultSize = 540f; // Orth Sizeの基準値（疑似 1/X倍 (XはOrth Size)）
        private readonly float m_MapCameraDefaultOffsetZ = -186f; // ZはCamera Offset
        private readonly Vector3 m_MapCameraValue = new Vector3(0f, 4.0f,-186f); // Local Position

        private void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;            
        }
        /// <summary>
        /// Post-processing on the sprite camera is enabled only outside simple mode, while HDR is
        /// always turned off.
        /// </summary>
        private void Start()
        {
            m_AdvMesPanel = m_SafeAreaRect.transform.Find("Window_Message/Panel");
            m_SpriteCamera = m_Camera;
            m_SpriteCamera.allowHDR = false;
            if (!CAdv.IsSimpleAdv())
            {
                m_SpriteCamera.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>().enabled = true;

                m_SpriteCamera.gameObject.transform.Find("AdvGlobalPostEffect").gameObject.SetActive(true);
            }
        }

        public static void MapCameraInit()
        {
            m_Instance?._MapCameraInit();
        }

        /// <summary>
        /// The map camera is looked up only outside battle. Until then ScreenMove does nothing and
        /// ScreenZoom zooms only the sprite camera.
        /// </summary>
        private void _MapCameraInit()
        {
            if(CBattle.m_Instance == null)
            {
                m_MapCamera = m_AdvMap.transform.Find("Camera_set/Camera/CameraOrigin");
            }
        }

        public static void ScreenRotate(int i_Angle, float i_Time)
        {
            m_Instance?._ScreenRotate(i_Angle, i_Time);
        }

        private void _ScreenRotate(int i_Angle, float i_Time)
        {
            m_ScreenRect.DORotate(new Vector3(0, 0, i_Angle), i_Time);
        }

        public static void ScreenMove(int i_PosX, int i_PosY, float i_Time,DG.Tweening.Ease i_EaseType)
        {
            m_Instance?._ScreenMove(i_PosX, i_PosY, i_Time, i_EaseType);
        }
        private void _ScreenMove(int i_PosX, int i_PosY, float i_Time,DG.Tweening.Ease i_EaseType)
        {
            if (!m_MapCamera)
            {
                return;
            }
            // Running move tweens on both targets are killed without completing, so a new move
            // starts from wherever the last one stopped.
            DOTween.Kill((m_SpriteCamera.transform), false);
            DOTween.Kill((m_MapCamera), false);
            m_SpriteCamera.transform.DOLocalMove(new Vector3(i_PosX, i_PosY, m_SpriteCamera.transform.localPosition.z), i_Time).SetEase(i_EaseType);
            // Map camera offsets are the sprite offsets divided by 35 around its base position:
            // i_PosX 70 and i_PosY -35 give x 2 and y 3.
            m_MapCamera.DOLocalMove(new Vector3(m_MapCameraValue.x + (i_PosX / 35f), m_MapCameraValue.y + (i_PosY / 35f), m_MapCamera.localPosition.z), i_Time).SetEase(i_EaseType);
        }
        public static void ScreenZoom(int i_Magnification, float i_Time)
        {
            m_Instance?._ScreenZoom(i_Magnification, i_Time);
        }
        private void _ScreenZoom(int i_Magnification, float i_Time)
        {
            m_SpriteCamera.DOOrthoSize(i_Magnification, i_Time).SetEase(Ease.Linear);//倍率（疑似）
            if (!m_MapCamera)
            {
                return;
            }
            // Map z is 354 minus the magnification: 540 gives -186, the default, and 270 gives 84,
            // moving the camera forward as the sprite camera's size shrinks.
            m_MapCamera.DOLocalMoveZ(-(i_Magnification - m_SpriteCameraDefaultSize - m_MapCameraDefaultOffsetZ), i_Time).SetEase(Ease.Linear);
        }

        public static void MesPanelMove(int i_PosY, int i_Time,DG.Tweening.Ease i_EaseType)
        {
            m_Instance?._MesPanelMove( i_PosY, i_Time, i_EaseType);
        }
        private void _MesPanelMove(int i_PosY, int i_Time, DG.Tweening.Ease i_EaseType)
        {
            // Looks the panel up again if it is still null.
            if(m_AdvMesPanel == null)
            {
                m_AdvMesPanel = m_SafeAreaRect.transform.Find("Window_Message/Panel");
            }
            // i_Time is in frames at 60 per second, so 30 gives a 0.5-second tween.
            m_AdvMesPanel.DOLocalMoveY(i_PosY, i_Time / 60f).SetEase(i_EaseType);
        }


        /// <summary>
        /// 奥背景の表示設定
        /// </summary>
        /// <param name="_enable"></param>
        public static void SpriteRendererEnable(bool _enable)
        {
            m_Instance?._SpriteRendererEnable(_enable);
        }
        private void _SpriteRendererEnable(bool _enable)
        {
            // Shows or hides the RawImage on the screen rect; its GameObject stays active.
            m_ScreenRect.gameObject.GetComponent<RawImage>().enabled = _enable;
        }
    }
}
