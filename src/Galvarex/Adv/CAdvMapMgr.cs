/*
 * Owns the adventure map camera, two render textures and the list of CAdvMap instances that draw
 * into them. The singleton initializes in Start, or on the first Open when Start skipped it, and
 * registers the textures with AdvCameraPreRender. Open gives each new map the first render index
 * that no listed map holds. Update ticks every map and then removes those that have finished, and
 * Close starts closing every map that is still open. The static wrappers do nothing when no
 * instance exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Galvarex.Battle;

namespace Galvarex.Adv
{
    /// <summary>Adv マップ管理
    /// マップ表示
    /// </summary>
    public class CAdvMapMgr : MonoBehaviour
    {
        /// <summary>
        /// Max sets both the number of render textures and the exclusive upper bound of render
        /// indices. Two maps can therefore be shown at once, for example one fading out while the
        /// next fades in.
        /// </summary>
        public enum ERender
        {
            Normal,
            Close,
            Max
        }

        private static CAdvMapMgr m_Instance;

        private Camera m_Camera;

        private List<CAdvMap> m_MapList		= new List<CAdvMap>();

        private RenderTexture[] m_RenderTex = new RenderTexture[(int)ERender.Max];

        private bool m_isInitialized;

        //-------------------------------------------------------------
        // 【Event】Awake
        //
        void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        /// <summary>
        /// Only the registered instance hides the pre-render output and clears the singleton, so
        /// destroying a rejected duplicate changes nothing.
        /// </summary>
        void OnDestroy()
        {
            if (m_Instance == this)
            {
                AdvCameraPreRender.SetShow(false);
                m_Instance = null;
            }
        }

        //-------------------------------------------------------------
        // 【Event】Start
        //
        void Start()
        {
            if (CAdv.IsSimpleAdv() || CAdv.IsAddScene()) return;
            _Initialize();
        }

        private void _Initialize()
        {
            // The camera set is loaded only when no battle instance exists; otherwise no camera is
            // loaded here.
            if (CBattle.m_Instance == null)
            {
                //カメラセット読み込み
                GameObject CameraObj = SelbeDex.CResource.LoadPrefab("Camera_set.prefab", "Camera_set", this.transform, SelbeDex.UtDefine.EAssetBundleType.Camera);
                m_Camera = CameraObj.transform.Find("Camera/CameraOrigin").GetComponent<Camera>();

                //アドベンチャーなどいくつかのシーンではカメラの設定を変更する
                m_Camera.allowHDR = false;
                // The adventure part uses near and far clip distances of 100 and 1500 on the
                // virtual camera's lens.
                CameraObj.transform.Find("Camera/CM vcam1").GetComponent<Cinemachine.CinemachineVirtualCamera>().m_Lens.NearClipPlane = 100;//アドベンチャーパートの時のみ距離を
                CameraObj.transform.Find("Camera/CM vcam1").GetComponent<Cinemachine.CinemachineVirtualCamera>().m_Lens.FarClipPlane = 1500;

                m_Camera.tag = "MainCamera";
            }

            //描画用RenderTextureを用意する
            float rt_width = Screen.width;
            float rt_height = Screen.height;
            Rect leftRect,rightRect,upRect,downRect;

            if (Obdanor.Feature.CSafeArea.IsNeedMaskVartical(out upRect, out downRect))
            {
                //上下が切れているならそれ引く
                rt_height -= upRect.height + downRect.height;
            }else if(Obdanor.Feature.CSafeArea.IsNeedMaskHorizontal(out leftRect,out rightRect))
            {
                //横が切れているならそれ引く
                rt_width -= leftRect.width + rightRect.width;
            }

            for (int i = 0; i < m_RenderTex.Length; ++i)
            {
                // Each texture has a 24-bit depth buffer and ARGB32 color, one per ERender slot
                // below Max.
                m_RenderTex[i] = new RenderTexture((int)rt_width, (int)rt_height, 24, RenderTextureFormat.ARGB32);
            }

            AdvCameraPreRender.SetRenderTarget(m_RenderTex);
            AdvCameraPreRender.SetShow(true);
            // Every slot starts fully faded out until a map's Open raises its alpha.
            for (int i = 0; i < m_RenderTex.Length; ++i)
            {
                AdvCameraPreRender.SetFade(0f, i);
            }

            //カメラにポストエフェクトを設定する
            SetPostEffect(m_Camera);

            //現在のカメラのPostProcessLayerを取得して、有効を切る
            if (m_Camera != null)
            {
                m_Camera.gameObject.GetComponent<PostProcessLayer>().enabled = false;
            }

            CAdvScreen.MapCameraInit();

            // Set last, so _Open calls _Initialize again if an earlier step did not complete.
            m_isInitialized = true;
        }

        //-------------------------------------------------------------
        // 【Event】Update
        //
        void Update()
        {
            if (CAdv.IsSimpleAdv()) return;

            // Each map advances its fade and shake before the removal pass below.
            foreach (CAdvMap advMap in m_MapList)
            {
                advMap.Update();
            }

            bool exit;
            // Removing from the list inside foreach would invalidate the enumerator. Each pass
            // therefore removes one finished map, breaks out and rescans until a pass finds none.
            do
            {
                exit = false;
                foreach (CAdvMap advMap in m_MapList)
                {
                    if (advMap.m_bDelete)
                    {
                        _RemoveMap(advMap);
                        exit = true;
                        break;
                    }
                }
            } while (exit);
        }

        //-------------------------------------------------------------
        // 表示用GameObjectを生成する
        //
        public static void Open(string i_MapName, int i_FadeTime)
        {
            m_Instance?._Open(i_MapName, i_FadeTime);
        }

        /// <summary>
        /// 表示用GameObjectを生成する
        /// </summary>
        private void _Open(string i_MapName, int i_FadeTime)
        {
            // When both slots are held by listed maps, including maps that are closing, the
            // request is dropped and no map opens.
            int renderIndex = GetEmptyRenderIndex();
            if (renderIndex == -1) return;

            // Covers scenes where Start skipped initialization.
            if(!m_isInitialized)
            {
                _Initialize();
            }

            CAdvMap advMap = new CAdvMap();
            m_MapList.Add(advMap);
            advMap.Open(renderIndex, this.transform, m_Camera, i_MapName, i_FadeTime);
        }

        //-------------------------------------------------------------
        // 表示終了処理を開始する
        //
        public static void Close(int i_FadeTime)
        {
            m_Instance?._Close(i_FadeTime);
        }
        /// <summary>
        /// 表示終了処理を開始する
        /// </summary>
        private void _Close(int i_FadeTime)
        {
            foreach (CAdvMap advMap in m_MapList)
            {
                // Maps already closing are skipped so that their fade-out is not restarted.
                if (!advMap.m_bClosing)
                {
                    advMap.Close(i_FadeTime);
                }
            }
        }

        //-------------------------------------------------------------
        // CAdvMapをリストから削除する
        //
        public static void RemoveMap(CAdvMap i_AdvMap)
        {
            m_Instance?._RemoveMap(i_AdvMap);
        }
        /// <summary>
        /// CAdvMapをリストから削除する
        /// </summary>
        private void _RemoveMap(CAdvMap i_AdvMap)
        {
            // Removes the map by reference; a map not in the list leaves the list unchanged.
            m_MapList.Remove(i_AdvMap);
        }

        public static RenderTexture GetRenderTexture(int i_RenderIndex)
        {
            return (m_Instance == null) ? null : m_Instance._GetRenderTexture(i_RenderIndex);
        }
        private RenderTexture _GetRenderTexture(int i_RenderIndex)
        {
            // Indices out of range return null instead of throwing.
            if (i_RenderIndex < 0 || i_RenderIndex >= m_RenderTex.Length)
            {
                return null;
            }
            return m_RenderTex[i_RenderIndex];
        }

        private int GetEmptyRenderIndex()
        {
            // 2個
            int index;
            // Scans indices 0 and 1 and returns the first one that no listed map uses, or -1 when
            // both are taken. Example: while a map on slot 0 is still fading out, the next Open
            // gets slot 1.
            for (index = (int)ERender.Normal; index < (int)ERender.Max; ++index)
			{
				if (m_MapList.Find(a => a.m_RenderIndex == index) == null)
				{
					return index;
				}
            }
            return -1;
        }

        void SetPostEffect(Camera i_Camera)
        {
            if (i_Camera == null)
            {
                return;
            }

            var Layer = i_Camera.gameObject.GetComponent<PostProcessLayer>();

            Layer.enabled = true;
            Layer.volumeLayer = 1 << 30;//レイヤー30だけ参照するようにする
        }

        public static void CameraEnable(bool _enable)
        {
            m_Instance?._CameraEnable(_enable);
        }
        private void _CameraEnable(bool _enable)
        {
            if (m_Camera == null)
                return;

            // A disabled camera stops rendering into the render texture of the current map.
            m_Camera.enabled = _enable;
        }

        public static Transform GetCameraTrs()
        {
            // Returns null when there is no instance or no camera.
            return m_Instance?.m_Camera?.transform;
        }
    }


}
