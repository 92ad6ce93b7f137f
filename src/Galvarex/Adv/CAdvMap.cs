/*
 * Drives one adventure background map. Open loads the map prefab, points the given camera at one
 * of the manager's render textures and starts a fade-in. Update advances the fade and applies
 * quake shake every frame, and Close starts a fade-out. The fade value is sent to
 * AdvCameraPreRender for this map's render index rather than to the map's objects. When the map
 * finishes closing it sets m_bDelete, which CAdvMapMgr checks to drop it from its list.
 */
using System.Collections;
using System.Globalization;
using SelbeDex;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Galvarex.MD;
using Galvarex.Battle;

namespace Galvarex.Adv
{
    public class CAdvMap
    {
        /// <summary>
        /// 描画用RenderTextureの番号
        /// </summary>
        public int m_RenderIndex { get; private set; }

        /// <summary>
        /// 削除可能かどうか
        /// trueになったら自分をリストから削除すると良い
        /// </summary>
        public bool m_bDelete { get; private set; }

        /// <summary>
        /// 閉じている途中かどうか
        /// </summary>
        public bool m_bClosing { get; private set; }

        #region  private
        private GameObject		m_MapObj = null;
		private Transform		m_ParentTrans = null;
		private Transform		m_MapTrans = null;
		private Camera			m_Camera = null;
		/// <summary>
		/// Fade value from 0 to 1, moved by Open and Close and advanced by Update.
		/// </summary>
		private CPos1Move		m_Alpha = new CPos1Move();
		/// <summary>
		/// Last alpha sent during Main, so SetAlpha runs only when the value changes.
		/// </summary>
		private float			m_PrevAlpha;
		/// <summary>
		/// Base position that quake offsets are added to.
		/// </summary>
		private Vector3			m_Position;
        private ESeq			m_Seq;

        private enum ESeq
        {
            Main,
            Close,
        }

        #endregion

        public void Open(int i_RenderIndex, Transform i_ParentMapTrans, Camera i_Camera, string i_MapName, int i_FadeTime)
        {
            // The map string is a name, optionally followed by x,y,z. Example: "Room,1.5,0,-2"
            // loads Room and places it at (1.5, 0, -2). With any part count other than four, the
            // prefab keeps its own position.
            i_MapName = i_MapName.Trim();
            string[] mapName_ary = i_MapName.Split(',');
            i_MapName = mapName_ary[0];
            CAdvAssetBundle.OpenBgArc(i_MapName + ".arc");

            //フィールド用追加AB
            DQuestBattleFieldData fieldData = DQuestBattleField.GetData(i_MapName);
            // Extra asset bundles listed for a matching battle field are opened; empty entries and
            // bundles already open are skipped.
            if (fieldData != null)
            {
                // m_sFieldAddFileのリストの中にある物ループ回す
                foreach (var field in fieldData.m_sFieldAddFile)
                {
                    //ABNameが空じゃなかったら&&Abがオープンされていなかったら
                    if (!string.IsNullOrEmpty(field) && !CAssetBundleMgr.IsOpen(field + ".arc"))
                    {
                        CAssetBundleMgr.Open(field + ".arc");
                    }
                }
            }

            m_ParentTrans = i_ParentMapTrans;

			// プレファブ読み込み
            m_MapObj = SelbeDex.CResource.LoadPrefab(i_MapName + ".prefab", "Map", m_ParentTrans, SelbeDex.UtDefine.EAssetBundleType.Bg);
            m_Camera = i_Camera;
            // The coroutine runs one frame later and removes layer 0, the Default layer, from the
            // camera's culling mask.
            CoroutineHandler.StartStaticCoroutine(LayerSet());

            m_RenderIndex = i_RenderIndex;
            m_Camera.targetTexture = CAdvMapMgr.GetRenderTexture(i_RenderIndex);

			// 設定
			m_MapTrans = m_MapObj.transform;
            // GetComponentsInChildren includes BattleMap itself, so it and every descendant move
            // to layer 8. The prefab needs a BattleMap child.
            Transform[] each_child = m_MapTrans.Find("BattleMap").GetComponentsInChildren<Transform>();
            foreach (var child in each_child)
            {
                child.gameObject.layer = 8;
            }
			if (mapName_ary.Length == 4) {
				// The numbers are parsed with the invariant culture, so they use '.' as the decimal point.
				m_MapTrans.position = new Vector3(float.Parse(mapName_ary[1], CultureInfo.InvariantCulture), float.Parse(mapName_ary[2], CultureInfo.InvariantCulture), float.Parse(mapName_ary[3], CultureInfo.InvariantCulture));
			}
			m_Position = m_MapTrans.position;
            // A fade time of 0 shows the map at full alpha at once; otherwise alpha runs linearly
            // from 0 to 1 over i_FadeTime.
            if (i_FadeTime == 0) {
                SetAlpha(1.0f);
                m_PrevAlpha = 1.0f;
            } else {
                SetAlpha(0);
                m_Alpha.Move(1.0f, i_FadeTime, CCounter.EType.Linear);
                m_PrevAlpha = 0;
            }

            CAdv.ResourceLoadCount();
        }

        private IEnumerator LayerSet()
        {
            yield return null;
            m_Camera.cullingMask &= ~(1 << 0);
        }

        public void Close(int i_FadeTime)
        {
            // Only the first Close detaches the render texture; a repeated call skips this step.
            if (!m_bClosing)
            {
                m_Camera.targetTexture = null;
            }

            // A fade time of 0 finishes at once, so the manager removes the map on its next
            // Update.
            if (i_FadeTime == 0)
            {
                Finish();
                return;
            }

            // With a fade, the map object is destroyed right away and only the fade value of the
            // render slot animates down to 0.
            if (m_MapObj != null)
            {
                SelbeDex.CGameObjCtr.Destory(m_MapObj, 0);
            }
            m_Alpha.Move(0, i_FadeTime, CCounter.EType.Linear);
            m_Seq = ESeq.Close;
            m_bClosing = true;
        }

        private void Finish()
        {
            SetAlpha(0f);
            if (m_MapObj != null)
            {
                SelbeDex.CGameObjCtr.Destory(m_MapObj, 0);
            }
            // Tells the manager to drop this map, which frees its render index for a later Open.
            m_bDelete = true;
        }

		public void Update()
		{
			// アルファ
			m_Alpha.Update();
			SetPosition();

			// シーケンス
			switch ( m_Seq ) {
				case ESeq.Main:{
					// アルファ動作中かどうか
					float pos = m_Alpha.GetPos();
					// Alpha is sent only when it changed since the last frame.
					if (pos != m_PrevAlpha) {
						SetAlpha(pos);
						m_PrevAlpha = pos;
					}
				}break;
				case ESeq.Close:{
					// アルファ動作中かどうか
					if (!(m_Alpha.IsMove())) {
                        Finish();
					} else {
						float trans = m_Alpha.GetPos();
						SetAlpha(trans);
					}
				}break;
			}
		}

		private void SetPosition()
		{
			Vector2 quake_pos = CAdvQuake.GetPos();
			// Shake is applied only while the quake offset is nonzero, scaled by 1/100. Example:
			// an offset of (50, -20) moves the map by (0.5, -0.2) from m_Position.
			if (m_MapTrans != null && quake_pos != new Vector2(0.0f, 0.0f)) {
                m_MapTrans.localPosition = new Vector3(
                    m_Position.x + quake_pos.x / 100.0f,
                    m_Position.y + quake_pos.y / 100.0f,
                    m_MapTrans.localPosition.z);

            }
		}

		private void SetAlpha(float i_Alpha)
		{
            AdvCameraPreRender.SetFade(i_Alpha, m_RenderIndex);
        }
    }
}
