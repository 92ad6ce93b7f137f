/*
 * Drives a button's Animator by state name in place of the UI Button's own animation transition.
 * The state names come from the Button's animation trigger names. Requests made through Play are
 * held until the next Update, and a per-type override table lets one type play another type's
 * state. Update resolves the override and plays only once its frame counter is above 0 and the
 * button is active in the hierarchy. It then records what was played, so ChangeAnimeClip can
 * replay the current type when that type's mapping changes. Nothing plays until Initialize has
 * run.
 */
namespace Obdanor.Feature {
	using SelbeDex;
	using UnityEngine;
	using UnityEngine.UI;

	//************************************************************************/
	//									ボタンアニメーションデータクラス.
	//************************************************************************/
	public class CBtnAnimeData {
		//アニメーションタイプ.
		public enum EAnimeType {
			Normal		= 0,
			Highlighted	= 1,
			Pressed		= 2,
			Selected	= 3,
			Disabled	= 4,
			/// <summary>
			/// Max is the entry count that sizes both arrays, and also the "none" marker: no
			/// override, or nothing played yet.
			/// </summary>
			Max			= 5,
		}

		/// <summary>
		/// Indexed by EAnimeType; each entry is the Animator state name handed to CAnimation.Play
		/// for that type.
		/// </summary>
		public string[]			m_StateName				= new string[(int)EAnimeType.Max];
		/// <summary>
		/// For each type, the type whose state is played instead; Max means the type plays its own
		/// state.
		/// </summary>
		public EAnimeType[]	m_OverriteAnimeType	= new EAnimeType[(int)EAnimeType.Max];

		public CAnimation	m_Animation;

		public bool						m_bInitialize;
		public bool						m_bUpdateAnime { set; get; }	//アニメを再生するか.
		/// <summary>
		/// These stay Max until Initialize; this one holds the type actually played after the
		/// override, the next one the type that was requested.
		/// </summary>
		public EAnimeType	    m_NowPlayAnimeType { set; get; } = EAnimeType.Max;		//現在再生中のアニメタイプ.
		public EAnimeType	    m_NowPlayOriginalAnimeType { set; get; } = EAnimeType.Max;		//現在再生中のオリジナルアニメタイプ.
		public EAnimeType	    m_UpdateAnimeType { set; get; } = EAnimeType.Max;		//現在更新対象のアニメタイプ.

		/// <summary>
		/// Counts Update calls since Initialize or since a Play with counter reset; Update plays
		/// nothing while it is 0, so a request made right after a reset waits one extra Update.
		/// </summary>
		private int				m_FrameCounter;

		//************************************************************************/
		//			関数名:	Initialize
		//		   機能概要:	アニメーションデータ初期化.
		//			  引数:	i_Animator	:	アニメーター.
		//								i_Btn		:	ボタンコンポーネント.
		//		    戻り値:	なし.
		//************************************************************************/
		public void Initialize( Animator i_Animator, Button i_Btn ) {
			//アニメーションデータ.
			m_Animation = new CAnimation( i_Animator, true );

			//ボタンのアニメーショントリガー名をステイト名として使用する.
			m_StateName[ (int)EAnimeType.Normal ]			= i_Btn.animationTriggers.normalTrigger;
			m_StateName[ (int)EAnimeType.Highlighted ]	= i_Btn.animationTriggers.highlightedTrigger;
			m_StateName[ (int)EAnimeType.Pressed ]		= i_Btn.animationTriggers.pressedTrigger;
			m_StateName[ (int)EAnimeType.Selected ]		= i_Btn.animationTriggers.selectedTrigger;
			m_StateName[ (int)EAnimeType.Disabled ]		= i_Btn.animationTriggers.disabledTrigger;

			//アニメーションを入れ替えたいタイプは最初無しにしておく
			m_OverriteAnimeType[(int)EAnimeType.Normal]			= EAnimeType.Max;;
			m_OverriteAnimeType[(int)EAnimeType.Highlighted]	= EAnimeType.Max;;
			m_OverriteAnimeType[(int)EAnimeType.Pressed]		= EAnimeType.Max;;
			m_OverriteAnimeType[(int)EAnimeType.Selected]		= EAnimeType.Max;;
			m_OverriteAnimeType[(int)EAnimeType.Disabled]		= EAnimeType.Max;;
			
			m_FrameCounter = 0;

			m_bInitialize = true;

			// Initialize sets these to Normal without playing anything, so ChangeAnimeClip(Normal,
			// x) queues a replay whenever x differs from Normal.
			m_NowPlayAnimeType = EAnimeType.Normal;
			m_NowPlayOriginalAnimeType = EAnimeType.Normal;
		}

		//************************************************************************/
		//			関数名:	Play
		//		   機能概要:	アニメ再生.
		//			  引数:	i_Type	:	再生タイプ.
		//				i_bFrameCounterInit : アニメーションフレームカウンターイニシャライズフラグ
		//		    戻り値:	なし.
		//************************************************************************/
		public void Play( EAnimeType i_Type,bool i_FrameCounterInit = false ) {
			if( m_bInitialize == false ) {
				return;
			}

			// Only the latest request is kept; a second Play before Update replaces the first.
			m_UpdateAnimeType = i_Type;
			m_bUpdateAnime = true;
			if(i_FrameCounterInit == true)
			{
				m_FrameCounter = 0;
			}
		}

		//************************************************************************/
		//			関数名:	Update
		//		   機能概要:	更新.
		//			  引数:	i_Btn		:	ボタンコンポーネント.
		//		    戻り値:	なし.
		//************************************************************************/
		public void Update( Button i_Btn ) {
			if( m_bUpdateAnime ) {

				//アニメーションを入れ替えている場合は変わっている方を再生するために、
				//入れ替えている可能性のあるアニメ配列を参照する.
				var PlayType = m_UpdateAnimeType; //再生対象はとりあえずそのまま
				//上書きされている場合は上書き先のアニメを再生する
				if(m_OverriteAnimeType[(int)m_UpdateAnimeType] != EAnimeType.Max)
				{
					// Example: after ChangeAnimeClipTogatherDisabled, a Pressed request reads the
					// Disabled entry and plays the Disabled state name.
					PlayType = m_OverriteAnimeType[(int)PlayType];
				}

				//フレームカウンターが1以上、かつボタンがアクティブな場合のみ再生する.
				if( PlayType != EAnimeType.Max && m_FrameCounter > 0 && i_Btn.gameObject.activeInHierarchy == true ) {
					//停止していたアニメの停止を解除して再生開始.
					m_Animation.Play( m_StateName[ (int)PlayType ], -1, Mathf.NegativeInfinity );

					// The request is cleared only here, so a request made while the counter is 0
					// or the button is inactive is retried on every later Update.
					m_bUpdateAnime = false;

					m_NowPlayAnimeType = PlayType;
					// Keeping the requested type lets ChangeAnimeClip tell whether the type it
					// remaps is the one now showing.
					m_NowPlayOriginalAnimeType = m_UpdateAnimeType;
				}
			}

			//フレームカウントを足す.
			m_FrameCounter++;
		}

		/// <summary>ボタンアニメを取り替える</summary>
		/// <param name="i_OrginalType">変更したいタイプ</param>
		/// <param name="i_SetType">変更先のタイプ</param>
		public void ChangeAnimeClip(EAnimeType i_OrginalType, EAnimeType i_SetType)
		{
			// Setting an entry to its own type, as ChangeAnimeClipTogatherUndo does, plays the
			// same state that Max would.
			m_OverriteAnimeType[(int)i_OrginalType] = i_SetType;
			//今再生しているアニメの状態と、置き換えられるものが別であれば
			//再生し直す
			if(m_NowPlayOriginalAnimeType == i_OrginalType && 
			   m_NowPlayAnimeType != m_OverriteAnimeType[(int)i_OrginalType])
			{
				// The replay goes through Play, so it shows on a later Update. Example: Normal is
				// showing and its entry becomes Disabled, so Play(Normal) is queued and Update
				// then plays the Disabled state.
				Play( i_OrginalType ,false);
			}
		}

		public void ChangeAnimeClipTogatherDisabled()
		{
			// Maps every type to the Disabled state; at most one of these calls queues a replay,
			// the one whose type is currently requested.
			ChangeAnimeClip(EAnimeType.Normal  , EAnimeType.Disabled);
			ChangeAnimeClip(EAnimeType.Highlighted , EAnimeType.Disabled);
			ChangeAnimeClip(EAnimeType.Pressed	, EAnimeType.Disabled);
			ChangeAnimeClip(EAnimeType.Selected	, EAnimeType.Disabled);
			ChangeAnimeClip(EAnimeType.Disabled	, EAnimeType.Disabled);
		}

		public void ChangeAnimeClipTogatherUndo()
		{
			// Maps each type back to itself; the type now showing is replayed if it was displaying
			// another type's state.
			ChangeAnimeClip(EAnimeType.Normal  , EAnimeType.Normal);
			ChangeAnimeClip(EAnimeType.Highlighted , EAnimeType.Highlighted);
			ChangeAnimeClip(EAnimeType.Pressed	, EAnimeType.Pressed);
			ChangeAnimeClip(EAnimeType.Selected	, EAnimeType.Selected);
			ChangeAnimeClip(EAnimeType.Disabled	, EAnimeType.Disabled);
		}

		//************************************************************************/
		//			関数名:	IsPlayOK
		//		   機能概要:	アニメーション再生可能かどうか.
		//			  引数:	なし.
		//		    戻り値:	true	:	再生可能.
		//								false	:	再生不可能.
		//************************************************************************/
		public bool IsPlayOK() {
			// Reports only whether Initialize has run; it does not check the Animator or the
			// button.
			return m_bInitialize;
		}
	}
}
