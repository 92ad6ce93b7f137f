/*
 * Reads single-pointer input, from the mouse on non-touch platforms or from one touch on Android
 * and iPhone, converts positions to viewport coordinates through a camera, and derives a flick
 * direction and a pinch amount. Update is meant to run once per frame. It fetches Camera.main if
 * no camera is set, then runs flick tracking and then pinch tracking; each does nothing until
 * enabled with FlickActiveOn or SetPinchActive. Flick tracking records start, current and end
 * positions scaled to the canvas size. On release it picks one of four directions from the
 * dominant axis of motion if that motion exceeds a minimum length. The touch-state queries poll
 * Unity's Input on every call instead of caching a per-frame state.
 */
using System;
using UnityEngine;

namespace SelbeDex
{
	public class CInput
	{
		// シングルタッチのタッチ状態
		public enum ETouchInfo
		{
			None = -1,		// 状態無し
			Began = 0,		// タッチ開始
			Moved = 1,		// 移動
			Stationary = 2,	// 静止
			Ended = 3,		// 終了
			Canceled = 4,		// キャンセル
		}

		// 方向
		public enum EDir4
		{
			None = 0,		// 方向なし
			Up,				// 上
			Down,			// 下
			Left,			// 左
			Right,			// 右
		};

		// ------------------------
		// 変数

		// タッチ制御用
		Vector2 m_TouchStartPos;			// タッチ開始位置
		Vector2 m_TouchPos;					// タッチ位置
		Vector2 m_TouchEndPos;				// タッチ終了位置
		float m_StartTime;					// タッチ開始時間
		float m_TouchTime;					// タッチ時間
		float m_EndTime;					// タッチ終了時間
		bool m_bKeyDownOn;					// Downフラグ
		bool m_bKeyOn;						// 1フレームでのタッチフラグ

		// Flick制御用
		const float FLICK_INVAILID_POINT_RATE_BASE = 0.0f;	// Flick無効点率初期値

		bool m_bFlickActive;				// Flick機能アクティブフラグ
		RectTransform m_FlickCanvasRectTransform;	// フリックキャンバス
		float m_FlickInvailidPointRate;		// Flick無効点率
		EDir4 m_FlickDir;					// フリック方向
		Vector2 m_FlickSpeed;				// フリック速度
		Vector2 m_FlickOldLength;			// 前回フリック時の座標

		// Pinch制御用
		bool m_bPinchActive;				// Pinch機能アクティブフラグ
		float m_PinchValue;					// Pinch値：0に対して＋ー方向に加算される値
		float m_PinchStartDist;				// Pinch開始時の2点間距離

		/// <summary>
		/// Evaluated once when the type is initialized: Android and iPhone use touches, and every
		/// other platform uses the mouse.
		/// </summary>
		public static readonly bool IsTouchPlatform = (UnityEngine.Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.IPhonePlayer);

		// --------------------

		/// <summary>
		///  新Input関連 ONの場合はこれを使う。
		/// </summary>

		// マウスorタッチ状態
		static bool m_bMultiTouchEnable = true;

		/// <summary>
		/// Static and shared by all instances; it also writes Unity's global
		/// Input.multiTouchEnabled.
		/// </summary>
		public static void SetMultiTouch(bool i_bSw)
		{
			m_bMultiTouchEnable = i_bSw;
			Input.multiTouchEnabled = i_bSw;
		}

		public static bool IsMultiTouchEnable()
		{
			return m_bMultiTouchEnable;
		}

		// 前回のタッチ位置
		Vector2 m_PrevTouchPositon;
		/// <summary>
		/// These two fields hold the last position seen while exactly one touch was down; they are
		/// returned unchanged when the touch count is anything else.
		/// </summary>
		Vector2 m_PrevTouchPositonScreen;
		Camera m_Camera;

		// Constructor
		public CInput()
		{
			m_FlickInvailidPointRate = FLICK_INVAILID_POINT_RATE_BASE;
			m_PrevTouchPositon = Vector2.zero;
			m_PrevTouchPositonScreen = Vector2.zero;
		}

		public void Update()
		{
			if (m_Camera == null) SetCamera(Camera.main);

			// Flick更新
			_FlickUpdate();
			// Pinch更新
			_PinchUpdate();
		}

		// メインカメラセット
		public void SetCamera(Camera i_Camera)
		{
			m_Camera = i_Camera;
		}

		/// <summary>
		/// In mouse mode the button-down frame takes priority over held, and the mouse never
		/// reports Stationary or Canceled. In touch mode only a single touch is mapped, and the
		/// cast relies on ETouchInfo 0..4 following Unity's TouchPhase order. Zero touches, or two
		/// or more, give None.
		/// </summary>
		public ETouchInfo GetTouch()
		{
			if (!IsTouchPlatform)
			{
				// マウスモード
				// ボタンイベントを返す
				if (Input.GetMouseButtonDown(0))
				{
					return ETouchInfo.Began;
				}
				else if (Input.GetMouseButton(0))
				{
					return ETouchInfo.Moved;
				}
				else if (Input.GetMouseButtonUp(0))
				{
					return ETouchInfo.Ended;
				}
			}
			else
			{
				// タッチモード
				if (Input.touchCount == 1)
				{
					// 1点タッチは詳細情報を返す
					return (ETouchInfo)Input.GetTouch(0).phase;
				}
			}
			return ETouchInfo.None;
		}

		// タッチ検出(開始)
		public bool IsTouchStart()
		{
			ETouchInfo Info = GetTouch();
			if (Info == ETouchInfo.Began) return true;
			return false;
		}

		// タッチ検出(中)
		public bool IsTouch()
		{
			ETouchInfo Info = GetTouch();
			// The release frame (Ended) still counts as touching; Canceled and None do not.
			if (Info == ETouchInfo.Began || Info == ETouchInfo.Moved || Info == ETouchInfo.Stationary || Info == ETouchInfo.Ended)
			{
				return true;
			}
			return false;
		}

		// タッチ検出(移動中)
		public bool IsTouchMove()
		{
			ETouchInfo Info = GetTouch();
			if (Info == ETouchInfo.Moved || Info == ETouchInfo.Stationary)
			{
				return true;
			}
			return false;
		}

		// タッチ検出(終了)
		public bool IsTouchEnd(bool i_bNoneIncluded = true)
		{
			ETouchInfo Info = GetTouch();
			// With the default true, no input at all also counts as ended, for example an idle
			// mouse or two fingers on the screen.
			if (Info == ETouchInfo.Ended || Info == ETouchInfo.Canceled || (i_bNoneIncluded && Info == ETouchInfo.None))
			{
				return true;
			}
			return false;
		}

		// タッチポジションを取得する
		public Vector2 GetTouchPosition()
		{
			// The mouse position is always current. A touch position updates only while exactly
			// one finger is down; otherwise the last stored value is returned, which is zero
			// before any touch.
			if (!IsTouchPlatform)
			{
				// マウスモード
				return ScreenToView(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z));
			}
			else
			{
				// タッチモード
				if (Input.touchCount == 1)
				{
					m_PrevTouchPositon = ScreenToView(new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y));
				}
			}

			return m_PrevTouchPositon;
		}

		// タッチポジションをスクリーン座標で取得する
		public Vector2 GetTouchPositionScreen()
		{
			if (!IsTouchPlatform)
			{
				// マウスモード
				return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
			else
			{
				// タッチモード
				if (Input.touchCount == 1)
				{
					m_PrevTouchPositonScreen = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
				}
			}

			return m_PrevTouchPositonScreen;
		}

		/// <summary>
		/// Converts screen to world and then to viewport, giving roughly 0..1 across the camera's
		/// view. Any exception, such as a null camera, yields (0,0).
		/// </summary>
		Vector2 ScreenToView(Vector3 i_Pos)
		{
			try
			{
				if (m_Camera == null) SetCamera(Camera.main);
				Vector3 pos1 = m_Camera.ScreenToWorldPoint(i_Pos);
				return m_Camera.WorldToViewportPoint(pos1);
			}
			catch (Exception)
			{
				return new Vector2(0.0f, 0.0f);
			}
		}

		// タッチレイを取得する
		public Ray GetTouchRay()
		{
			// Builds the ray from screen coordinates, not from viewport coordinates.
			if (m_Camera == null) SetCamera(Camera.main);
			return m_Camera.ScreenPointToRay(GetTouchPositionScreen());
		}

		// タッチ開始位置を取得する
		public Vector2 GetTouchStartPosition()
		{
			return m_TouchStartPos;
		}

		// タッチ終了位置を取得する
		public Vector2 GetTouchEndPosition()
		{
			return m_TouchEndPos;
		}

		// ------------------------
		// Flick

		// Flick機能アクティブON
		public void FlickActiveOn(RectTransform i_CanvasRectTransform)
		{
			m_bFlickActive = true;
			m_FlickCanvasRectTransform = i_CanvasRectTransform;
		}

		// Flick機能アクティブOff
		public void FlickActiveOff()
		{
			m_bFlickActive = false;
		}

		// Flick機能フラグ値取得
		public bool IsFlickActive()
		{
			return m_bFlickActive;
		}

		// フリック検出
		public bool IsFlick()
		{
			if (m_FlickDir != EDir4.None) return true;
			return false;
		}

		// フリック方向を取得する
		public EDir4 GetFlickDir()
		{
			return m_FlickDir;
		}

		// フリック速度を取得する
		public Vector2 GetFlickSpeed()
		{
			return m_FlickSpeed;
		}

		// フリック無効点率セット
		public void SetFlickInvailidPointRate(float i_Value)
		{
			// Clamps the rate to 0..1; a negative value becomes the base value of 0.
			if (i_Value < 0.0f) i_Value = FLICK_INVAILID_POINT_RATE_BASE;
			if (i_Value > 1.0f) i_Value = 1.0f;
			m_FlickInvailidPointRate = i_Value;
		}

		// Flick方向更新
		void _FlickUpdate()
		{
			// Flick機能アクティブでない場合終了
			if (m_bFlickActive == false) return;

			// キャンバスのCanvasRectTransformが設定されていない場合終了
			if (m_FlickCanvasRectTransform == null) return;

			// キャンバスサイズ取得
			float CanvasWidth = m_FlickCanvasRectTransform.sizeDelta.x;
			float CanvasHeight = m_FlickCanvasRectTransform.sizeDelta.y;

			// Cleared on every active update, so IsFlick is true only during the update that
			// detected the release.
			m_FlickDir = EDir4.None;

			// タッチ開始
			if (IsTouchStart())
			{
				// GetTouchPosition returns viewport fractions. Multiplying by sizeDelta converts
				// them to canvas units; for example, 0.5 on a 1080-wide canvas gives 540.
				m_TouchStartPos = GetTouchPosition();
				m_TouchStartPos.x *= CanvasWidth;
				m_TouchStartPos.y *= CanvasHeight;
				m_TouchPos = m_TouchStartPos;
				m_StartTime = Time.time;
				m_bKeyDownOn = true;
			}
			// タッチ終了
			else if (IsTouchEnd(true) && m_bKeyDownOn == true)
			{
				// A release is handled only after a recorded start. Because of the else-if order,
				// a start detected in the same update wins over an end.
				m_TouchEndPos = GetTouchPosition();
				m_TouchEndPos.x *= CanvasWidth;
				m_TouchEndPos.y *= CanvasHeight;
				m_EndTime = Time.time;
				_FlickDirDerive(CanvasWidth, CanvasHeight);
				m_bKeyDownOn = false;
				m_bKeyOn = false;
			}
			// タッチ検出
			else if (IsTouch())
			{
				// 現在のタッチ座標を前回のタッチ座標に更新
				m_FlickOldLength = m_TouchPos;

				// m_FlickOldLength was just set to the previous update's position, so the flick
				// direction later uses only the most recent update's movement.
				m_TouchPos = GetTouchPosition();
				m_TouchPos.x *= CanvasWidth;
				m_TouchPos.y *= CanvasHeight;
				m_TouchTime = Time.time;
				m_bKeyOn = true;
			}
		}

		// フリック方向を求める
		void _FlickDirDerive(float i_CanvasWidth, float i_CanvasHeight)
		{
			m_FlickDir = EDir4.None;

			float fDirX;
			float fDirY;

			// If any held update was seen, the flick uses the last update's delta. A tap with no
			// held update falls back to the delta from start to end. The speed is divided back by
			// the canvas size, so it is in viewport fractions, while fDirX and fDirY stay in
			// canvas units.
			if (m_bKeyOn == true)
			{
				// XY方向速度を求める
				fDirX = m_TouchPos.x - m_FlickOldLength.x;
				fDirY = m_TouchPos.y - m_FlickOldLength.y;
				m_FlickSpeed = new Vector2(fDirX / i_CanvasWidth, fDirY / i_CanvasHeight);
			}
			else if (m_bKeyDownOn == true)
			{
				// XY方向速度を求める
				fDirX = m_TouchEndPos.x - m_TouchStartPos.x;
				fDirY = m_TouchEndPos.y - m_TouchStartPos.y;
				m_FlickSpeed = new Vector2(fDirX / i_CanvasWidth, fDirY / i_CanvasHeight);
			}
			else
			{
				return;
			}

			// 最小フリックポイント

			float fMinFlickLength = 0.0f;
			// The minimum length is the shorter canvas side times the rate. For example, 1080x1920
			// with a rate of 0.05 gives 54 units; the default rate of 0 accepts any nonzero
			// movement.
			if (i_CanvasWidth > i_CanvasHeight)
			{
				fMinFlickLength = i_CanvasHeight * m_FlickInvailidPointRate;
			}
			else
			{
				fMinFlickLength = i_CanvasWidth * m_FlickInvailidPointRate;
			}

			// 方向を取得する
			if (Mathf.Abs(fDirY) < Mathf.Abs(fDirX))
			{
				// 右
				if (fMinFlickLength < fDirX)
				{
					// Horizontal wins only when |x| is strictly larger than |y|, and equal
					// magnitudes give None. For example, dx=80 and dy=-30 with a minimum of 54
					// give Right.
					m_FlickDir = EDir4.Right;
				}
				// 左
				else if (-fMinFlickLength > fDirX)
				{
					m_FlickDir = EDir4.Left;
				}
			}
			else if (Mathf.Abs(fDirX) < Mathf.Abs(fDirY))
			{
				// 上
				if (fMinFlickLength < fDirY)
				{
					m_FlickDir = EDir4.Up;
				}
				// 下
				else if (-fMinFlickLength > fDirY)
				{
					m_FlickDir = EDir4.Down;
				}
			}
			else
			{
				// 変化なし
				m_FlickDir = EDir4.None;
			}
		}

		// ------------------------
		// Pinch

		// Pinch Mode On / Off
		public void SetPinchActive(bool i_Sw)
		{
			// Turning pinch on or off also resets the value to zero.
			m_bPinchActive = i_Sw;
			m_PinchValue = 0f;
		}

		// Pinch検出
		public bool IsPinchActive()
		{
			return m_bPinchActive;
		}

		// Pinch値取得
		public float GetPinchValue()
		{
			return m_PinchValue;
		}

		// Pinch値更新
		void _PinchUpdate()
		{
			// Pinch機能アクティブでない場合終了
			if (m_bPinchActive == false) return;

			// In mouse mode the value is the scroll-wheel axis for this frame, not a running
			// total.
			if (!IsTouchPlatform)
			{
				// タッチ非対応環境ならマウスホイールで代用
				m_PinchValue = Input.GetAxis("Mouse ScrollWheel");
			}
			else
			{
				// 2本の指がタッチされていれば
				if (Input.touchCount == 2)
				{
					// １本目の指の情報
					Touch Tc1stInfo = Input.GetTouch(0);
					// ２本目の指の情報
					Touch Tc2ndInfo = Input.GetTouch(1);

					// 指が開始状態
					if (Tc2ndInfo.phase == TouchPhase.Began)
					{
						// ２点間の距離を記録
						m_PinchStartDist = Vector2.Distance(Tc1stInfo.position, Tc2ndInfo.position);
						// The baseline distance is recorded only when the second finger's phase is
						// Began.
						m_PinchValue = 0f;
					}
					// 指が移動している状態
					else if ((Tc1stInfo.phase == TouchPhase.Moved || Tc1stInfo.phase == TouchPhase.Stationary) && (Tc2ndInfo.phase == TouchPhase.Moved || Tc2ndInfo.phase == TouchPhase.Stationary))
					{
						// ２点間の距離を求める
						float CurDist = Vector2.Distance(Tc1stInfo.position, Tc2ndInfo.position);
						// The value is measured against the baseline rather than accumulated: the
						// pixel change divided by 500. For example, 300 px growing to 550 px gives
						// 0.5; spreading the fingers gives positive values and pinching gives
						// negative ones.
						m_PinchValue = (CurDist - m_PinchStartDist) / 500.0f;
					}
					else
					{
						// Any frame where a finger is neither Moved nor Stationary resets the value
						// to zero.
						m_PinchValue = 0f;
					}
				}
				else
				{
					// Any touch count other than two resets the value.
					m_PinchValue = 0f;
				}
			}
		}
	}
}
