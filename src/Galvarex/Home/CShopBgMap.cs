/*
 * A single-instance component that owns the shop background. The first instance stores itself in a
 * static field, and any later instance destroys itself. The static Initialize and Open forward to
 * the stored instance and do nothing when there is none. Open first runs Initialize, which loads a
 * camera rig when no battle instance exists and turns on post-processing for it. It then loads
 * either a map or a prefab, depending on the first letter of the background name.
 */
namespace Galvarex.Home {
	public class CShopBgMap : UnityEngine.MonoBehaviour {
		public enum ERender {
			Normal = 0,
			Close,
			Max,
		}

		//シングルトン
		private static CShopBgMap m_Instance = null;

		// カメラ
		private UnityEngine.Camera m_Camera = null;

		/// <summary>
		/// 初期化
		/// </summary>
		private void Awake() {
			//static参照先がすでにある
			if(m_Instance != null) {
				// Destroy(this) removes only this component, not its GameObject.
				Destroy( this );
				return;
			}
			m_Instance = this;
		}

		/// <summary>
		/// 破棄
		/// </summary>
		private void OnDestroy() {
			//最後に解放された
			if(m_Instance == this) {
				// Only the stored instance turns off the pre-render and clears the static field,
				// so destroying a duplicate leaves both alone.
				AdvCameraPreRender.SetShow( false );
				m_Instance = null;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public static void Initialize() {
			m_Instance?._Initialize();
		}
		private void _Initialize() {
			// When a battle instance exists, no camera is loaded and m_Camera keeps its earlier
			// value; if that is null, SetPostEffect returns at once.
			if( Galvarex.Battle.CBattle.m_Instance == null ) {
				// カメラ読み込み
				var pkCameraSetPrefab = SelbeDex.CResource.LoadPrefab("Camera_set.prefab", "Camera_set", this.transform, SelbeDex.UtDefine.EAssetBundleType.Camera);
				m_Camera = pkCameraSetPrefab.transform.Find("Camera/CameraOrigin").GetComponent<UnityEngine.Camera>();
				m_Camera.depth = 0;  // 最後尾
			}
			SetPostEffect( m_Camera );
		}

		/// <summary>
		/// 開く
		/// </summary>
		public static void Open( string i_BgName="mbg_015_01", UnityEngine.Vector3? i_Pos=null ) {
			m_Instance?._Open( i_BgName, i_Pos );
		}
		private void _Open( string BgName, UnityEngine.Vector3? i_Pos ) {
			// Initialize runs on every Open, so the camera setup is repeated each time.
			Initialize();
			if( ! i_Pos.HasValue ) {
				i_Pos = new UnityEngine.Vector3( 0.0f, 0.0f, 0.0f );
			}

			// A name beginning with "m", such as the default mbg_015_01, goes to CHomeMap as
			// bg_015_01. For any other name, the first character is dropped and the rest is used
			// as a prefab name. An empty name makes Substring(1) throw.
			if( BgName.StartsWith( "m" ) ) {
				var map = new CHomeMap();
				map.Open( this.transform, m_Camera, BgName.Substring(1), i_Pos.Value );
			}
			else {
				SelbeDex.CResource.LoadPrefab(BgName.Substring(1) + ".prefab", "Home_Bg", this.transform, SelbeDex.UtDefine.EAssetBundleType.UI_Home );
			}
		}

		/// <summary>
		/// ポストエフェクト設定
		/// </summary>
		private void SetPostEffect( UnityEngine.Camera i_Camera ) {
			if( i_Camera == null ) {
				return;
			}

			// ポストエフェクト設定
			var post = i_Camera.gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
			post.enabled = true;
			// Two to the power 30 sets only bit 30, so only volumes on layer 30 affect this
			// camera.
			post.volumeLayer= new UnityEngine.LayerMask(){value=(int)System.Math.Pow(2, 30)}; // Layer30
		}

		//マップリスト
		System.Collections.Generic.List<CHomeMap> m_MapList = new System.Collections.Generic.List<CHomeMap>();

		//トランジション用レンダーテクスチャ
		UnityEngine.RenderTexture[] m_RenderTex = new UnityEngine.RenderTexture[(int)ERender.Max];
	}
}
