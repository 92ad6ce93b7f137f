/*
 * Wraps an Animator so states can be played by name, by stored In/Out names or by registered
 * number. It also reports whether the last state played is still running. Play records the state
 * name, the layer and the frame of the call, and IsPlaying uses these three values. It treats the
 * calling frame as playing, then any transition, then the named state until its normalized time
 * reaches 1. Calls on a null Animator do nothing, and IsPlaying then returns false. A
 * CAnimatorCallBack component is found or added either at construction or on the first callback
 * registration.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Feature;

namespace SelbeDex
{
	/// <summary>
	/// Animator をステート名で再生し、再生中かを調べるためのラッパー。
	/// In / Out のステート名と、番号で呼ぶステート名を登録しておける。
	/// </summary>
	public class CAnimation
	{
		/// <summary>SetIndex / PlayIndex で使う標準の番号</summary>
		public enum Anim
		{
			IN = 0,
			STAY,
			OUT,
		}

		public Animator m_Animator;

		string m_InName;
		string m_OutName;
		/// <summary>
		/// Number to state name; SetIndex overwrites an earlier name for the same number.
		/// </summary>
		Dictionary<int, string> m_IndexName = new Dictionary<int, string>();

		string m_PlayName;		// 最後に再生したステート名
		int m_PlayLayer;
		/// <summary>
		/// -1 matches no frame until Play is called.
		/// </summary>
		int m_PlayFrame = -1;	// 再生を指示したフレーム

		CAnimatorCallBack m_CallBack;

		/// <summary>
		/// i_bCallBack が true なら、アニメーションイベントのコールバック（CAnimatorCallBack）を付ける。
		/// </summary>
		public CAnimation( Animator i_Animator, bool i_bCallBack = true )
		{
			m_Animator = i_Animator;
			if ( i_bCallBack && m_Animator != null )
			{
				m_CallBack = m_Animator.GetComponent<CAnimatorCallBack>();
				if ( m_CallBack == null )
				{
					m_CallBack = m_Animator.gameObject.AddComponent<CAnimatorCallBack>();
				}
			}
		}

		/// <summary>In / Out のステート名を設定</summary>
		public void SetInOut( string i_InName, string i_OutName )
		{
			m_InName = i_InName;
			m_OutName = i_OutName;
		}

		/// <summary>番号にステート名を設定</summary>
		public void SetIndex( int i_Index, string i_Name )
		{
			m_IndexName[i_Index] = i_Name;
		}

		/// <summary>非アクティブにしてもステートを保持するか</summary>
		public void SetKeepState( bool i_Sw )
		{
			if ( m_Animator != null )
			{
				m_Animator.keepAnimatorControllerStateOnDisable = i_Sw;
			}
		}

		public void SetSpeed( float i_Speed )
		{
			if ( m_Animator != null )
			{
				m_Animator.speed = i_Speed;
			}
		}

		public void SetParamBool( string i_Name, bool i_Value )
		{
			if ( m_Animator != null )
			{
				m_Animator.SetBool( i_Name, i_Value );
			}
		}

		/// <summary>
		/// クリップ i_ClipName のアニメーションイベント（キー i_Key）で i_Func を呼ぶ
		/// </summary>
		public void SetCallBacFunction( string i_ClipName, string i_Key, object i_Param, System.Action<object> i_Func )
		{
			if ( m_Animator == null )
			{
				return;
			}
			// Covers instances built with i_bCallBack false: the component is then found or added
			// here on first use.
			if ( m_CallBack == null )
			{
				m_CallBack = m_Animator.GetComponent<CAnimatorCallBack>();
				if ( m_CallBack == null )
				{
					m_CallBack = m_Animator.gameObject.AddComponent<CAnimatorCallBack>();
				}
			}
			m_CallBack.SetCallBack( i_ClipName, i_Key, i_Param, i_Func );
		}

		/// <summary>ステート名で再生</summary>
		public void Play( string i_Name, int i_Layer = -1, float i_NormalizedTime = float.NegativeInfinity )
		{
			// A null or empty name is ignored, so PlayIn before SetInOut leaves the last recorded
			// state unchanged.
			if ( m_Animator == null || string.IsNullOrEmpty( i_Name ) )
			{
				return;
			}
			m_PlayName = i_Name;
			// -1 is passed on to Animator.Play unchanged, but IsPlaying then checks layer 0.
			m_PlayLayer = i_Layer < 0 ? 0 : i_Layer;
			m_PlayFrame = Time.frameCount;
			m_Animator.Play( i_Name, i_Layer, i_NormalizedTime );
		}

		public void PlayIn( int i_Layer = -1, float i_NormalizedTime = float.NegativeInfinity )
		{
			Play( m_InName, i_Layer, i_NormalizedTime );
		}

		public void PlayOut( int i_Layer = -1, float i_NormalizedTime = float.NegativeInfinity )
		{
			Play( m_OutName, i_Layer, i_NormalizedTime );
		}

		public void PlayIndex( int i_Index, int i_Layer = -1, float i_NormalizedTime = float.NegativeInfinity )
		{
			string l_Name;
			// A number never given to SetIndex plays nothing.
			if ( m_IndexName.TryGetValue( i_Index, out l_Name ) )
			{
				Play( l_Name, i_Layer, i_NormalizedTime );
			}
		}

		/// <summary>
		/// 最後に再生したステートが再生中か。再生を指示したフレームは、Animator がまだ
		/// ステートを切り替えていないので再生中とみなす。非アクティブな Animator は再生しない。
		/// </summary>
		public bool IsPlaying()
		{
			// m_PlayName is null until Play succeeds at least once.
			if ( m_Animator == null || m_PlayName == null || !m_Animator.isActiveAndEnabled )
			{
				return false;
			}
			if ( m_PlayFrame == Time.frameCount )
			{
				return true;
			}
			// Any transition on the layer counts as playing, even one leading to another state.
			if ( m_Animator.IsInTransition( m_PlayLayer ) )
			{
				return true;
			}
			AnimatorStateInfo l_Info = m_Animator.GetCurrentAnimatorStateInfo( m_PlayLayer );
			// Once the Animator has moved on to another state, the played state counts as
			// finished.
			if ( !l_Info.IsName( m_PlayName ) )
			{
				return false;
			}
			// normalizedTime 0.5 gives true and 1.2 gives false, so a looping state reports
			// finished after its first loop.
			return l_Info.normalizedTime < 1.0f;
		}
	}
}
