/*
 * Keeps one scene-wide background host, reached through static wrappers that do nothing until an
 * instance registers in Awake. Open first builds a camera from a loaded prefab, then either hands
 * the rest of the name to a new CHomeMap along with that camera, or loads it as a home background
 * prefab under this object. Updatet snaps the camera back to its local origin and fixed focal
 * length whenever it has moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex;
using Galvarex.Battle;
using UnityEngine.Rendering.PostProcessing;

namespace Galvarex.Home
{
    public class CHomeBgMap : MonoBehaviour
    {

        /// <summary>
        /// Set by the first Awake and cleared only by that same object in OnDestroy; every static
        /// entry point checks it first.
        /// </summary>
        private static CHomeBgMap m_Instance;
        private Camera m_Camera = null;
        private List<CHomeMap> m_MapList = new List<CHomeMap>();
        private RenderTexture[] m_RenderTex = new RenderTexture[(int)ERender.Max];

        public enum ERender
        {
            Normal,
            Close,
            Max,
        }
        private void Awake()
        {
            // A second copy removes only this component, so its GameObject stays in the scene.
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }
            
            // インスタンスを保持
            m_Instance = this;
        }
        private void OnDestroy()
        {
            if (m_Instance == this)
            {
                // Only the registered instance hides the ADV pre-render view, so a destroyed
                // duplicate leaves it as it was.
                AdvCameraPreRender.SetShow(false);
                m_Instance = null;
            }
        }
        public static void Initialize()
        {
            if (null != m_Instance)
            {
                m_Instance._Initialize();
            }
        }
        private void _Initialize()
        {
            // The camera is built at most once, and not while a battle instance exists, in which
            // case m_Camera stays null.
            if (CBattle.m_Instance == null && !m_Camera)
            {
                GameObject Ui = CResource.LoadPrefab("Camera_set.prefab", "Camera_set", transform, UtDefine.EAssetBundleType.Camera);

                //1個目のカメラ無効
                Ui.transform.Find("Camera/CM vcam1").gameObject.SetActive(false);

                m_Camera = Ui.transform.Find("Camera/CameraOrigin").GetComponent<Camera>();
                m_Camera.allowHDR = false;
                m_Camera.focalLength = 180;
                m_Camera.depth = 0;

                Ui.transform.Find("Camera/CameraOrigin").GetComponent<PostProcessLayer>().enabled = false;
            }
        }
        public static void Open(string i_BgName="mbg_015_01",Vector3? i_Pos = null)
        {
            if (null != m_Instance)
            {
                m_Instance._Open(i_BgName, i_Pos);
            }
        }
        private void _Open(string BgName, Vector3? i_Pos)
        {
            //動的ロードでのルート
            Initialize();

            if (i_Pos.HasValue)
            {
            }
            else
            {
                i_Pos = new Vector3(0, 0, 0);
            }

            // The first character picks the route and is dropped, so "mbg_015_01" passes
            // "bg_015_01" to CHomeMap, while "xfoo" loads "foo.prefab".
            if (BgName.StartsWith("m"))
            {
                CHomeMap Map = new CHomeMap();
                Map.Open(this.transform, this.m_Camera, BgName.Substring(1), i_Pos.Value);
            }
            else
            {
                CResource.LoadPrefab((BgName.Substring(1) + ".prefab"), ("Home_Bg" ), transform, UtDefine.EAssetBundleType.UI_Home);
            }
        }
        public static void Updatet()
        {
            if (null != m_Instance)
            {
                m_Instance._Update();
            }
        }
        private void _Update()
        {
            if (!m_Camera)
                return;

            // Any drift from the origin resets both the position and the focal length set in
            // _Initialize.
            if (m_Camera.transform.localPosition != new Vector3(0,0,0))
            {
                m_Camera.focalLength = 180;
                m_Camera.transform.localPosition = new Vector3(0, 0, 0);
            }
        }
        private void SetPostEffect(Camera i_Camera)
        {
            if (i_Camera == null)
            {
                return;
            }
            // The camera must carry a PostProcessLayer for the lines below to work.
            PostProcessLayer PostProcess = i_Camera.gameObject.GetComponent<PostProcessLayer>();
            PostProcess.enabled = true;
            LayerMask layer_mask = new LayerMask();
            layer_mask.value = 1073741824;
            PostProcess.volumeLayer = layer_mask;
        }
    }
}
