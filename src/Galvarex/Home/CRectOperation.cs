namespace Galvarex.Home
{
	using System.Collections;
	using UnityEngine;
	using SelbeDex;
	using Obdanor.Feature;

	/// <summary>
	/// Drag and pinch operation on a rect (a map or an illustration) shown in a canvas.
	/// Keeps a scale between the given minimum and maximum and a move offset from the start
	/// position, limited so the scaled rect does not leave the canvas by more than the margin.
	/// The owner applies GetScale / GetMovePosition to its RectTransform after each Update.
	/// </summary>
	public class CRectOperation
	{
		private MonoBehaviour	m_Owner;
		private RectTransform	m_CanvasRT;
		private CSafeArea		m_SafeArea;
		private Vector2			m_Size;					// 操作対象のサイズ(拡大率1)
		private float			m_MinScale		= 1.0f;
		private float			m_MaxScale		= 1.0f;
		private float			m_Margin;				// 端からはみ出してよい量
		private bool			m_bLimit;				// 移動範囲を制限する
		private System.Action	m_OnInitEnd;
		private System.Action	m_PinchAct;

		private CInput			m_Input;
		private bool			m_bInit;
		private bool			m_bActive		= true;
		private float			m_Scale			= 1.0f;
		private float			m_PinchBaseScale	= 1.0f;
		private Vector2			m_Move			= Vector2.zero;
		private Vector2			m_PrevTouchPos;
		private int				m_TouchCount;			// 今回のタッチで動かしたフレーム数

		// 位置指定移動
		private bool			m_bMovingFix;
		private Vector2			m_FixFrom;
		private Vector2			m_FixTo;
		private int				m_FixTime;
		private int				m_FixCount;

		public void Initialize(MonoBehaviour i_Owner, RectTransform i_CanvasRT, CSafeArea i_SafeArea, Vector2 i_Size,
			float i_MinScale, float i_MaxScale, int i_Margin, bool i_bLimit, System.Action i_OnInitEnd = null)
		{
			m_Owner			= i_Owner;
			m_CanvasRT		= i_CanvasRT;
			m_SafeArea		= i_SafeArea;
			m_Size			= i_Size;
			m_MinScale		= i_MinScale;
			m_MaxScale		= i_MaxScale;
			m_Margin		= i_Margin;
			m_bLimit		= i_bLimit;
			m_OnInitEnd		= i_OnInitEnd;

			m_Scale			= Mathf.Clamp(1.0f, m_MinScale, m_MaxScale);
			m_PinchBaseScale	= m_Scale;
			m_Move			= Vector2.zero;
			m_bMovingFix	= false;
			m_TouchCount	= 0;

			m_Input = new CInput();
			m_Input.SetPinchActive(true);

			// The canvas and the safe area are laid out during the first frame, so the end of
			// the initialization is reported one frame later.
			m_bInit = false;
			m_Owner.StartCoroutine(_InitWait());
		}

		public bool IsInitAlready()
		{
			return m_bInit;
		}

		public void SetActive(bool i_bActive)
		{
			m_bActive = i_bActive;
		}

		public void SetPinchActCallBack(System.Action i_Act)
		{
			m_PinchAct = i_Act;
		}

		public float GetScale()
		{
			return m_Scale;
		}

		public Vector2 GetMovePosition()
		{
			return m_Move;
		}

		public int GetTouchCount()
		{
			return m_TouchCount;
		}

		public bool GetMovingFix()
		{
			return m_bMovingFix;
		}

		/// <summary>
		/// Moves to i_Pos over i_Time frames (0: at once); drag input is ignored meanwhile.
		/// </summary>
		public void PositionFixMove(Vector2 i_Pos, int i_Time)
		{
			m_FixFrom	= m_Move;
			m_FixTo		= i_Pos;
			m_FixTime	= i_Time;
			m_FixCount	= 0;
			m_bMovingFix = true;
			if (i_Time <= 0)
			{
				_SetMove(m_FixTo);
				m_bMovingFix = false;
			}
		}

		public void Update()
		{
			if (m_Input == null)
			{
				return;
			}

			if (m_bMovingFix)
			{
				m_FixCount++;
				float rate = Mathf.Clamp01((float)m_FixCount / m_FixTime);
				_SetMove(Vector2.Lerp(m_FixFrom, m_FixTo, rate));
				if (rate >= 1.0f)
				{
					m_bMovingFix = false;
				}
				return;
			}

			if (!m_bActive)
			{
				return;
			}

			m_Input.Update();

			// Pinch: the value is the change since the pinch began, so it is added to the scale
			// the pinch started from.
			float pinch = m_Input.GetPinchValue();
			if (pinch != 0f)
			{
				float scale = Mathf.Clamp(m_PinchBaseScale + pinch, m_MinScale, m_MaxScale);
				if (scale != m_Scale)
				{
					m_Scale = scale;
					_SetMove(m_Move);
					m_PinchAct?.Invoke();
				}
			}
			else
			{
				m_PinchBaseScale = m_Scale;
			}

			// Drag
			if (m_Input.IsTouchStart())
			{
				m_PrevTouchPos	= m_Input.GetTouchPosition();
				m_TouchCount	= 0;
			}
			else if (m_Input.IsTouch())
			{
				Vector2 pos = m_Input.GetTouchPosition();
				Vector2 delta = pos - m_PrevTouchPos;
				if (delta != Vector2.zero)
				{
					m_TouchCount++;
					_SetMove(m_Move + delta);
				}
				m_PrevTouchPos = pos;
			}
		}

		private IEnumerator _InitWait()
		{
			yield return null;
			m_bInit = true;
			m_OnInitEnd?.Invoke();
		}

		/// <summary>
		/// Sets the move offset, limited to half of what the scaled rect exceeds the canvas by,
		/// plus the margin.
		/// </summary>
		private void _SetMove(Vector2 i_Move)
		{
			if (m_bLimit && m_CanvasRT != null)
			{
				Vector2 view = m_CanvasRT.rect.size;
				float lim_x = Mathf.Max(0f, (m_Size.x * m_Scale - view.x) * 0.5f) + m_Margin;
				float lim_y = Mathf.Max(0f, (m_Size.y * m_Scale - view.y) * 0.5f) + m_Margin;
				i_Move.x = Mathf.Clamp(i_Move.x, -lim_x, lim_x);
				i_Move.y = Mathf.Clamp(i_Move.y, -lim_y, lim_y);
			}
			m_Move = i_Move;
		}
	}
}
