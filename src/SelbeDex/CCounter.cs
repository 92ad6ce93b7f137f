/*
 * Advances a value from zero toward an end value and turns that progress into an eased 0..1 curve.
 * Update adds either a fixed step per call (Frame) or the elapsed app time times speed (Float),
 * and clamps the value at the end. GetLerp divides the current value by the end value and reshapes
 * the result according to the chosen EType. In Float mode, call SetOldTime before the first
 * Update, because the first step is measured from whatever m_OldTime holds, which is zero by
 * default. Set resets the value to zero and the speed to 1 but keeps the curve type and the timer
 * type.
 */
using System;
using UnityEngine;

namespace SelbeDex
{
	public class CCounter
	{
		public enum ETimerType : int
		{
			Frame = 0,	// フレームタイマー
			Float,		// 経過タイマー
		}

		public enum EType : int
		{
			Fix = 0,
			Linear,
			SinAccele,
			SinDecele,
			SinSfs,
			SinFsf,
			Accele,
			Accele2,
			Decele,
			Decele2,
		};

		/// <summary>
		/// App time at the last Float-mode step; the next step measures elapsed time from here.
		/// </summary>
		float m_OldTime;
		float m_Now;
		float m_End;
		float m_Speed;
		EType m_Type;
		ETimerType m_TimerType;

		// コンストラクタ
		public CCounter()
		{
			m_Now = 0.0f;
			m_End = 1.0f;
			m_Speed = 1.0f;
			// m_TimerType is not set here, so it keeps its default of 0, which is Frame.
			m_Type = EType.Fix;
		}

		// セット
		public void Set( float i_End )
		{
			m_Now = 0.0f;
			m_End = i_End;
			m_Speed = 1.0f;
		}

		public void SetOldTime()
		{
			m_OldTime = CTime.GetTimeApp();
		}

		public void SetType( EType i_Type )
		{
			m_Type = i_Type;
		}

		public EType GetActType()
		{
			return m_Type;
		}

		public void SetTimerType( ETimerType i_TimerType )
		{
			m_TimerType = i_TimerType;
		}

		public ETimerType GetTimerType()
		{
			return m_TimerType;
		}

		// 加算
		public void AddNow( float i_Now )
		{
			m_Now += i_Now;
		}

		// 目標値変更
		public void AddEnd( float i_End )
		{
			m_End += i_End;
		}

		// 値を取得する
		public float GetNow()
		{
			return m_Now;
		}

		// 終了時の値を取得する
		public float GetEnd()
		{
			return m_End;
		}

		// 残りの値を取得する
		public float GetRemain()
		{
			return m_End - m_Now;
		}

		// 速度セット
		public void SetSpeed( float i_Speed )
		{
			m_Speed = i_Speed;
		}

		// 速度を取得する
		public float GetSpeed()
		{
			return m_Speed;
		}

		// カウンタ更新(終了値に達するまで加算し、終了値で止める)
		//
		// フレームタイマー
		// -> 毎回速度分を加算
		//
		// 経過タイマー
		// -> 前回時刻からの経過時間×速度を加算
		public void Update()
		{
			// Nothing changes once the value reaches the end. For example, in Frame mode with end
			// 10 and speed 4, the value goes 4, 8, then 12, which is clamped to 10.
			if ( m_Now < m_End )
			{
				if ( m_TimerType == ETimerType.Frame )
				{
					m_Now += m_Speed;
					if ( m_Now > m_End )
					{
						m_Now = m_End;
					}
				}
				else
				{
					float t_CurTime = CTime.GetTimeApp();
					// For example, speed 2 with 0.25 s since the previous call adds 0.5.
					float t_CoefTime = ( ( t_CurTime - m_OldTime ) * m_Speed );
					m_OldTime = t_CurTime;
					m_Now += t_CoefTime;
					if ( m_Now > m_End )
					{
						m_Now = m_End;
					}
				}
			}
		}

		// アニメーション時の現在の変化量を取得する
		public float GetLerp()
		{
			// まずは線形で取得
			double Result = m_Now / (double)m_End;

			// 3次元的な動きを細工
			switch ( m_Type )
			{
				// Result is the progress ratio. For example, now 5 and end 10 give 0.5; SinAccele
				// then gives 1-cos(π/4)≈0.293 and SinDecele gives sin(π/4)≈0.707.
				case EType.Linear:
					break;
				// Fix returns 1 regardless of progress, so the target applies immediately.
				case EType.Fix:
					Result = 1.0f;
					break;
				case EType.SinAccele:
					{
						double x = Result * Math.PI * 0.5;
						Result = ( 1.0 - Math.Cos( x ) );
						break;
					}
				case EType.SinDecele:
					Result = Math.Sin( Result * Math.PI * 0.5 );
					break;
				// Slow-fast-slow S-curve: a ratio of 0 maps to 0, 0.5 to 0.5 and 1 to 1.
				case EType.SinSfs:
					{
						double x = ( 1.0f - Result ) * Math.PI;
						Result = ( 1.0f + Math.Cos( x ) ) * 0.5f;
						break;
					}
				// Fast-slow-fast: the first half rises to 0.5 along sin(rπ)/2 (r=0.25 gives
				// ≈0.354), and the second half rises from 0.5 back up to 1.
				case EType.SinFsf:
					{
						double x = Result * Math.PI;
						if ( Result < 0.5 )
						{
							Result = ( Math.Sin( x ) * 0.5 );
						}
						else
						{
							Result = ( 0.5 + ( 1.0 - Math.Sin( x ) ) * 0.5 );
						}
						break;
					}
				// Accele squares the ratio (0.5 gives 0.25) and Accele2 raises it to the fourth
				// power. Decele gives 1-(1-r)² (0.5 gives 0.75) and Decele2 gives 1-(1-r)⁴ (0.5
				// gives 0.9375).
				case EType.Accele:
					Result = Result * Result;
					break;
				case EType.Accele2:
					Result = Result * Result * Result * Result;
					break;
				case EType.Decele:
					Result = 1.0 - Result;
					Result = 1.0 - ( Result * Result );
					break;
				case EType.Decele2:
					Result = ( 1.0 - Result );
					Result = ( 1.0 - ( Result * Result * Result * Result ) );
					break;
			}
			return (float)Result;
		}

		// 終了判定を行う
		public bool CheckEnd()
		{
			// Returns true right away if the end value is zero or negative, since the value starts
			// at zero.
			return ( m_Now >= m_End );
		}
	}
}
