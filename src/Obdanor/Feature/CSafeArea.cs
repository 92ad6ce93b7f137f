/*
 * Keeps a RectTransform's anchors fitted to the usable screen region. Start calls Apply, and
 * Update calls it again whenever the parent Canvas's sizeDelta changes. Apply intersects
 * Screen.safeArea with a centered box that caps the aspect ratio, mirrors the horizontal insets,
 * and turns the result into normalized anchors. The static helpers compute pillarbox or letterbox
 * mask rectangles, and the screen fraction left after them, without needing an instance.
 */
using System;
using UnityEngine;

namespace Obdanor.Feature
{
	[AddComponentMenu("Obdanor/SafeArea"), DisallowMultipleComponent, ExecuteAlways]
	public class CSafeArea : MonoBehaviour
	{
		#region 制限
		// 横の最大値
		private static Vector2 HorizontalLimit 		=	new Vector2( 2172, 1062 );
		// 縦の最大値
		private static Vector2 VarticalLimit 		= 	new Vector2( 5, 3 );
		#endregion

		#region 端末の種類分け
		public enum ETerminal
		{
			Standard,                //	スタンダード
			iPhoneXXs2436x1125,
			iPhoneXr1792x828,
			iPhoneXsMax2688x1242,
			AndroidSov42_2486x1177,
			Unassign,                //	端末未指定
		}

		public class CTerminalData
		{
			public Vector2 m_ScreenSize;
			public Rect m_SafeAreaSize;
		}

		/// <summary>
		/// Fixed screen and safe-area sizes per device, listed in ETerminal order with null in the
		/// Standard slot; Apply reads Screen.safeArea instead.
		/// </summary>
		readonly CTerminalData[] TerminalAreaSize =
		{
			null,
			new CTerminalData()
			{
				m_ScreenSize = new Vector2(2436,1125),
				m_SafeAreaSize = new Rect(132,63,2172,1062),
			},
			new CTerminalData()
			{
				m_ScreenSize = new Vector2(1792,828),
				m_SafeAreaSize = new Rect(88,42,1616,786),
			},
			new CTerminalData()
			{
				m_ScreenSize = new Vector2(2688,1242),
				m_SafeAreaSize = new Rect(132,63,2424,1179),
			},
			new CTerminalData()
			{
				m_ScreenSize = new Vector2(2486,1177),
				m_SafeAreaSize = new Rect(116,0,2370,1177),
			},
		};
		#endregion

		#region メンバ変数
		// Canvasの大きさ記憶用
		private Vector2 m_CanvasSize = new Vector2( 0, 0 );
		// Safeサイズとの比
		public Vector2 m_SizeRate = new Vector2( 1f, 1f );
		// 初期化済みかどうか
		[HideInInspector]
		public bool m_InitAlredy = false;
		// 端末分け
		[SerializeField]
		private ETerminal m_Terminal = ETerminal.Standard;
		// 現在のエリア
		public Rect m_AreaRect;
		#endregion

		/// <summary>
		/// Scales a pixel length by UtDefine's canvas reference width over the current
		/// Screen.width.
		/// </summary>
		public static float ScreenSpaceToCanvasSpaceV( float h )
		{
			return h * SelbeDex.UtDefine.CANVAS_RESOLUTION_WIDTH / Screen.width;
		}
		public static float ScreenSpaceToCanvasSpaceH( float w )
		{
			return w * SelbeDex.UtDefine.CANVAS_RESOLUTION_HEIGHT / Screen.height;
		}
		/// <summary>
		/// Uses the fixed ratio 2420:1080. For a 2400x1000 screen the kept column is 2240.7 wide
		/// and each side mask about 79.6 wide. Otherwise both masks are zero-size.
		/// </summary>
		public static bool IsNeedMaskHorizontal( out Rect leftMask, out Rect rightMask )
		{
			if( Screen.width * 1080f > Screen.height * 2420f )
			{
				float relativeWidth = 2420f * Screen.height / 1080f;
				leftMask = new Rect( 0, 0, (Screen.width - relativeWidth) * 0.5f, Screen.height );
				rightMask = new Rect( (Screen.width+relativeWidth)*0.5f, 0, (Screen.width - relativeWidth) * 0.5f, Screen.height );
				return true;
			}

			leftMask = new Rect( 0, 0, 0, 0 );
			rightMask = new Rect( 0, 0, 0, 0 );
			return false;
		}
		/// <summary>
		/// Rectangles use Unity's bottom-left screen origin, so the top mask starts where the kept
		/// band ends. For 1024x768 the band is 614.4 high and each mask 76.8 high.
		/// </summary>
		public static bool IsNeedMaskVartical( out Rect topMask, out Rect bottomMask )
		{
			if( Screen.width * VarticalLimit.y < Screen.height * VarticalLimit.x )
			{
				float relativeHeight = Screen.width*VarticalLimit.y/VarticalLimit.x;
				topMask = new Rect( 0, (Screen.height + relativeHeight)*0.5f, Screen.width, (Screen.height - relativeHeight)*0.5f );
				bottomMask = new Rect( 0, 0, Screen.width, (Screen.height - relativeHeight)*0.5f );
				return true;
			}

			topMask = new Rect( 0, 0, 0, 0 );
			bottomMask = new Rect( 0, 0, 0, 0 );
			return false;
		}
		/// <summary>
		/// The out rectangles are reused for both checks, vertical first; a 2400x1000 screen gives
		/// about (0.934, 1).
		/// </summary>
		public static Vector2 GetGameArea()
		{
			float width = Screen.width;
			float height = Screen.height;

			Rect maskTopOrLeft, maskBottomOrRight;
			if( CSafeArea.IsNeedMaskVartical( out maskTopOrLeft, out maskBottomOrRight ) )
			{
				height -= maskTopOrLeft.height + maskBottomOrRight.height;
			}
			if( CSafeArea.IsNeedMaskHorizontal( out maskTopOrLeft, out maskBottomOrRight ) )
			{
				width -= maskTopOrLeft.width + maskBottomOrRight.width;
			}

			return new Vector2( width / Screen.width, height / Screen.height );
		}
		private bool m_bUpdate { get; set; } = false;
		#region	更新関係
		protected void Start()
		{
			Apply();
		}
		/// <summary>
		/// Stretches the RectTransform over its parent with zero offsets, so anchors alone decide
		/// its area, then sets m_InitAlredy.
		/// </summary>
		private void Initialize()
		{
			var rectTransform = this.gameObject.GetComponent<RectTransform>();
			if( rectTransform )
			{
				rectTransform.offsetMin = new Vector2( 0, 0 );
				rectTransform.offsetMax = new Vector2( 0, 0 );
				rectTransform.anchorMin = new Vector2( 0, 0 );
				rectTransform.anchorMax = new Vector2( 1, 1 );
				rectTransform.pivot = new Vector2( 0.5f, 0.5f );
				rectTransform.rotation = new Quaternion( 0, 0, 0, 0 );
				rectTransform.localScale = new Vector3( 1, 1, 1 );
			}

			m_InitAlredy = true;
		}
		/// <summary>
		/// m_CanvasSize starts at zero, so the first frame with a sized canvas also triggers Apply.
		/// </summary>
		protected void Update()
		{
			var canvasSize = m_CanvasSize;
			GetCanvasSize();
			var nowCanvasSize = m_CanvasSize;
			if( canvasSize.x != nowCanvasSize.x || canvasSize.y != nowCanvasSize.y )
			{
				m_bUpdate = true;
			}

			if( m_bUpdate )
			{
				Apply();
				m_bUpdate = false;
			}
		}
		private void Apply()
		{
			Vector2 screenSize = new Vector2( Screen.width, Screen.height );
			// 使用デバイスのセーフエリアで計算
			m_AreaRect = Screen.safeArea;

			#region 標準機種以外は一定のエリア外は見ない
			Rect maskArea;
			// At most one limit applies: a column for screens wider than HorizontalLimit, a band
			// for those narrower than 5:3, otherwise the full screen.
			if( Screen.width * HorizontalLimit.y > Screen.height * HorizontalLimit.x )
			{
				// 現在の画面サイズから横の制限値サイズを割り出す
				float relativeWidth = Screen.height * HorizontalLimit.x / HorizontalLimit.y;

				maskArea = new Rect( (Screen.width - relativeWidth) * 0.5f, 0, relativeWidth, Screen.height );
			}
			else if( Screen.width * VarticalLimit.y < Screen.height * VarticalLimit.x )
			{
				//	現在の画面サイズから縦の制限値サイズを割り出す
				float relativeHeight = Screen.width * VarticalLimit.y / VarticalLimit.x;

				maskArea = new Rect( 0, (Screen.height - relativeHeight) * 0.5f, Screen.width, relativeHeight );
			}
			else
			{
				maskArea = new Rect( 0, 0, Screen.width, Screen.height );
			}
			#endregion

			#region ノッチも含めて重なっている領域を計算する
			// Intersecting per axis lets both notches and the aspect limit shrink the result.
			float minX = Math.Max( m_AreaRect.x, maskArea.x );
			float maxX = Math.Min( (m_AreaRect.x + m_AreaRect.width), (maskArea.x + maskArea.width) );

			float minY = Math.Max( m_AreaRect.y, maskArea.y );
			float maxY = Math.Min( (m_AreaRect.y + m_AreaRect.height), (maskArea.y + maskArea.height) );

			m_AreaRect = new Rect( minX, minY, maxX - minX, maxY - minY );
			// Runs before the ratio and anchors so both use the mirrored width.
			Symmetry();
			m_SizeRate = m_AreaRect.size / screenSize;
			#endregion

			#region anchorの値
			var min = m_AreaRect.position;
			var max = m_AreaRect.position + m_AreaRect.size;
			var rectTransform = gameObject.GetComponent<RectTransform>();
			if( rectTransform )
			{
				// An area from x 132 to 2304 on a 2436-wide screen gives anchor x 0.054 to 0.946.
				rectTransform.anchorMin = new Vector2( min.x / screenSize.x, min.y / screenSize.y );
				rectTransform.anchorMax = new Vector2( max.x / screenSize.x, max.y / screenSize.y );
			}
			#endregion
		}
		public Rect GetRect()
		{
			return m_AreaRect;
		}
		public Vector2 GetSizeRate()
		{
			return m_SizeRate;
		}
		/// <summary>
		/// With no parent Canvas or RectTransform the stored size stays as it was, so Update sees
		/// no change.
		/// </summary>
		private void GetCanvasSize()
		{
			var canvas = gameObject.GetComponentInParent<Canvas>();
			if( canvas )
			{
				var canvasRect = canvas.GetComponent<RectTransform>();
				if( canvasRect )
				{
					m_CanvasSize = canvasRect.sizeDelta;
				}
			}
		}
		/// <summary>
		/// Both sides take the larger of the left and right margins, and y and height are
		/// untouched. For example, left 0 and right 100 on a 2436-wide screen gives x 100 and width
		/// 2236.
		/// </summary>
		private void Symmetry()
		{
			float distanceLeft = m_AreaRect.x;
			float distanceRight = Screen.width - (m_AreaRect.x + m_AreaRect.width);
			float relativeLength = 0;

			if( distanceLeft > distanceRight )
			{
				relativeLength = distanceLeft;
			}
			else if( distanceRight > distanceLeft )
			{
				relativeLength = distanceRight;
			}
			else
			{
				relativeLength = distanceLeft;
			}

			m_AreaRect.x = relativeLength;
			m_AreaRect.width = Screen.width - (relativeLength * 2);
		}
		#endregion
	}
}
