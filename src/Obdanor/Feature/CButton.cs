/*
 * Turns pointer events on a Button GameObject into click, double-click, long-press and drag
 * callbacks. SetCallback must run first: it stores the canvas, resets timings and limits to
 * defaults, and attaches a CButtonTrigger whose handlers close over this object. For an Animator
 * transition it also moves animation to CBtnAnimeData and turns the Button's transition off.
 * Update then runs once per frame, counting frames for double-click and long press, reporting
 * drags and advancing animation. Times are frame counts derived from Application.targetFrameRate.
 * The static CButtonCtr.m_MultiPushNg, set after a click callback, blocks single-click callbacks
 * on every CButton while set.
 */
namespace Obdanor.Feature {
	using System.Diagnostics;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using SelbeDex;

	//************************************************************************/
	//											CButtonクラス.
	//************************************************************************/
	[System.Serializable]
	public class CButton {
		//マクロ定義.
		private const float CLICK_MOVE_NG_LIMEN = 30;
		/// <summary>
		/// Default times in seconds; SetCallback converts them to frames, so at 60 fps 0.75 s
		/// becomes 45 frames, 0.25 s becomes 15 and 0.2 s becomes 12.
		/// </summary>
		private const float LONG_PTRSS_TIME = 0.75f;
		private const float LONG_PTRSS_REPEAT_TIME = 0.25f;
		/// <summary>
		/// Move limits are compared with the summed x and y distance from the press point;
		/// SetCallback copies 30 into m_ClickMoveNgLimen and 20 into m_LongPressMoveNgLimen.
		/// </summary>
		private const float LONG_PTRSS_MOVE_NG_LIMEN	= 20;
		private const float DOUBLE_CLICK_LIMIT_TIME = 0.2f;

		//パブリック変数宣言.
		public string				m_Key;
		public GameObject			m_GameObj;

		//プライベート変数宣言.
		private SParam				m_Param;

		private CInput				m_Input;

		/// <summary>
		/// Captured from the Button in SetCallback before that method sets the Button's transition
		/// to None, so Interactable can still tell that the button was animation-driven.
		/// </summary>
		private Selectable.Transition	m_BtnTransition;

		private bool				m_bCursorEntry;	//カーソルが入っているかどうか.
		private bool				m_bPress;		//押されたか.

		/// <summary>
		/// Set on pointer down; while it is set and the touch continues, Update adds one to
		/// m_LongPressTime per frame.
		/// </summary>
		private bool				m_bLongPressCounterStart;
		/// <summary>
		/// True once a long-press callback has fired during the current press; pointer up then
		/// skips the click callback.
		/// </summary>
		private bool				m_bLongPressing;

		private CBtnAnimeData		m_AnmData;

		private EAnimeForm			m_AnimeForm;

		/** タッチ押し始め座標. */
		private Vector2				m_PressTrouchStartPosition;
		
		/** タッチ押し終わり座標. */
		private Vector2				m_PressTrouchEndPosition;

		/** 元オブジェクト座標. */
		private Vector2				m_PressObjectStartPosition;

		/// <summary>
		/// Long-press values are in frames, not seconds: m_LongPressTime counts frames held, and
		/// the trigger and repeat times are converted by their Set methods.
		/// </summary>
		private int					m_LongPressTime;
		private int					m_LongPressTrrigerTime;
		private int					m_LongPressRepeatTime;
		private bool                m_bLongPressRepeatGraduallyShort;
		/// <summary>
		/// Float that grows by 0.1 per repeat frame when gradual shortening is on; its whole part
		/// is subtracted from the repeat interval.
		/// </summary>
		private float                m_bLongPressRepeatGraduallyShortCount;

		private int					m_DoubleClickLimitTime;
		/// <summary>
		/// The counter is 1 between a first qualifying release and either a second release or the
		/// timeout; the timer counts Update frames during that wait.
		/// </summary>
		private int					m_DoubleClickCounter;
		private int					m_DoubleClickConfTimer;

		private OnClickCallBack		m_OnClickCallBack;
		private OnMoveCallBack		m_OnMoveCallBack;
		private OnClickCallBack		m_OnLongPressCallBack;
		/// <summary>
		/// Invoked right after the single-click callback, both on pointer up and on the
		/// double-click timeout, but not after a double-click callback.
		/// </summary>
		private System.Action m_PushCallBackAnoter;


		private CBtnMoveData		m_MoveData = new CBtnMoveData();	//ムーブ構造体.

		private long				m_Number;
		/// <summary>
		/// Shared by all instances; each constructor takes the next value, so numbers follow
		/// construction order starting at 0.
		/// </summary>
		private static long			m_NumberCounter;

		private bool				m_bHighlighted { set; get; }	//ハイライトするかどうか.

		/// <summary>
		/// Update does nothing while this is null; SetCallback sets it, and the touch-position and
		/// drag math read its sizeDelta and localScale.
		/// </summary>
		public RectTransform		m_CanvasRectTransform { set; get; }	//キャンバスRectTransform.
		public float				m_ClickMoveNgLimen { set; get; }	//クリック判定NG動き判定値.
		public bool					m_bLongPressRepeat { set; get; }	//長押し繰り返しが有効かどうか.
		public float				m_LongPressMoveNgLimen { set; get; }	//長押し判定NG動き判定値.
		public bool					m_bDoubleClick { set; get; }	//ダブルクリックが有効かどうか.
		/// <summary>
		/// Changed only through SetSwitch; while it is on for a SwitchOneWay button, all pointer
		/// handlers and input updates are skipped.
		/// </summary>
		public bool					m_bButtonSwitch { private set; get; }	//ボタンスイッチがONかどうか.

		//列挙型宣言.
		public enum EAnimeForm {
			Standard,
			Switch,

			/// <summary>
			/// Once switched on, it stays on until code calls SetSwitch(false); clicks and
			/// double-clicks cannot turn it off.
			/// </summary>
			SwitchOneWay,
		}
		//構造体.
		private struct SParam {
			/// <summary>
			/// Free-form values a caller attaches to the button through the Set/GetParam methods;
			/// the button itself never reads them.
			/// </summary>
			public int			m_Int;		//Int型パラメーター.
			public string		m_String;	//String型パラメーター.
			public System.Object m_Object;	//システムオブジェクト型パラメーター.
		}

		//デリゲート宣言.
		public delegate	void	OnClickCallBack( CButton i_Btn );
		public delegate	void	OnMoveCallBack( CButton i_Btn, CBtnMoveData i_MoveData );
		public delegate	void	OnTriggerCallBack( CButton i_Btn, PointerEventData i_EventData );

		//************************************************************************/
		//			関数名:	CButton
		//		   機能概要:	コンストラクタ.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public CButton() {
			m_Input = new CInput();

			// Buttons highlight on hover unless SetHighlighted(false) is called.
			m_bHighlighted = true;

			m_Number		= m_NumberCounter;
			m_NumberCounter++;
		}

		//************************************************************************/
		//			関数名:	GetBtnComponent
		//		   機能概要:	ボタンコンポーネント取得.
		//			  引数:	なし.
		//		    戻り値:	ボタンコンポーネント.
		//************************************************************************/
		public Button GetBtnComponent() {
			return m_GameObj.GetComponent<Button>();
		}

		//************************************************************************/
		//			関数名:	GetTriggerComponent
		//		   機能概要:	ボタントリガーンポーネント取得.
		//			  引数:	なし.
		//		    戻り値:	ボタントリガーコンポーネント.
		//************************************************************************/
		public CButtonTrigger GetTriggerComponent() {
			return m_GameObj.GetComponent<CButtonTrigger>();
		}
	
		//************************************************************************/
		//			関数名:	GetAnimatorComponent
		//		   機能概要:	アニメーターコンポーネント取得.
		//			  引数:	なし.
		//		    戻り値:	アニメーターコンポーネント.
		//************************************************************************/
		public Animator GetAnimatorComponent() {
			return m_GameObj.GetComponent<Animator>();
		}
	
		//************************************************************************/
		//			関数名:	GetParamInt
		//		   機能概要:	整数型の情報を取得.
		//			  引数:	なし.
		//		    戻り値:	整数.
		//************************************************************************/
		public int GetParamInt() {
			return m_Param.m_Int;
		}
	
		//************************************************************************/
		//			関数名:	SetParamInt
		//		   機能概要:	整数型の情報を設定.
		//			  引数:	i_Num	:	セットする整数の値.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetParamInt( int i_Num ) {
			m_Param.m_Int = i_Num;
		}

		//************************************************************************/
		//			関数名:	GetParamString
		//		   機能概要:	文字列型の情報を取得.
		//			  引数:	なし.
		//		    戻り値:	値セット文字列.
		//************************************************************************/
		public string GetParamString() {
			return m_Param.m_String;
		}
	
		//************************************************************************/
		//			関数名:	SetParamString
		//		   機能概要:	文字列型の情報を設定.
		//			  引数:	i_String	:	セットする文字列.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetParamString( string i_String ) {
			m_Param.m_String = i_String;
		}
	
		//************************************************************************/
		//			関数名:	GetParamObject
		//		   機能概要:	オブジェクトデータの情報を取得.
		//			  引数:	なし.
		//		    戻り値:	オブジェクトデータ.
		//************************************************************************/
		public System.Object GetParamObject() {
			return m_Param.m_Object;
		}

		//************************************************************************/
		//			関数名:	SetParamObject
		//		   機能概要:	オブジェクトデータの情報を設定.
		//			  引数:	i_Object	:	セットするオブジェクトの値.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetParamObject( System.Object i_Object ) {
			m_Param.m_Object = i_Object;
		}

		/// <summary>プッシュして呼ばれるコールバックの後に呼ばれるコールバックを登録する</summary>
		public void SetPushCallBackAnoter(System.Action i_CallBack ) {
			// Holds a single action; a later call replaces the earlier one.
			m_PushCallBackAnoter = i_CallBack;
		}

		//************************************************************************/
		//			関数名:	SetLongPressCallBack
		//		   機能概要:	長押し時コールバック登録.
		//			  引数:	i_CallBack	:	長押し時コールバック.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetLongPressCallBack( OnClickCallBack i_CallBack ) {
			// Replaces the long-press callback given to SetCallback; Update reads this field, so
			// the change applies from the next frame.
			m_OnLongPressCallBack = i_CallBack;
		}

		//************************************************************************/
		//			関数名:	LongPressForcedEnd
		//		   機能概要:	長押し時強制終了.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void LongPressForcedEnd() {
			// Update also calls this when the touch moves too far or ends, so the same reset
			// serves callers and the frame loop.
			m_bLongPressCounterStart		= false;
			m_bLongPressing					= false;
			m_LongPressTime					= 0;
			m_bLongPressRepeatGraduallyShortCount = 0;
		}

		//************************************************************************/
		//			関数名:	GetLongPressTime
		//		   機能概要:	長押し継続時間取得.
		//			  引数:	なし.
		//		    戻り値:	連続押し時間(秒).
		//************************************************************************/
		public float GetLongPressTime() {
			// Converts frames back to seconds; for example, 30 frames at a target of 60 fps gives
			// 0.5.
			return (float)m_LongPressTime / (float)GetFPS();
		}

		//************************************************************************/
		//			関数名:	SetLongPressTrrigerTime
		//		   機能概要:	長押し判定開始時間設定.
		//			  引数:	i_Time	:	長押し判定開始時間(秒).
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetLongPressTrrigerTime( float i_Time ) {
			// Truncates to whole frames: 0.75 s is 45 frames at 60 fps and 22 frames at 30 fps.
			// The rate is read now, so a later change of targetFrameRate does not rescale the
			// stored value.
			m_LongPressTrrigerTime = (int)(i_Time * (float)GetFPS());
		}

		//************************************************************************/
		//			関数名:	GetLongPressTrrigerTime
		//		   機能概要:	長押し判定開始時間取得.
		//			  引数:	なし.
		//		    戻り値:	長押し判定開始時間(秒).
		//************************************************************************/
		public float GetLongPressTrrigerTime() {
			return (float)m_LongPressTrrigerTime / (float)GetFPS();
		}

		//************************************************************************/
		//			関数名:	SetLongPressRepeat
		//		   機能概要:	長押し繰り返し設定.
		//			  引数:	i_On	:	繰り返し有効かどうか.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetLongPressRepeat( bool i_On ) {
			m_bLongPressRepeat = i_On;
		}

		//************************************************************************/
		//			関数名:	SetLongPressRepeatGraduallyShort
		//		   機能概要:	長押し繰り返し徐々に短為設定.
		//			  引数:	i_On	:	繰り返し有効かどうか.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetLongPressRepeatGraduallyShort(bool i_On)
		{
			m_bLongPressRepeatGraduallyShort = i_On;
		}

		//************************************************************************/
		//			関数名:	SetLongPressRepeatTime
		//		   機能概要:	長押し繰り返し間隔時間設定.
		//			  引数:	i_Time	:	長押し繰り返し時間(秒).
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetLongPressRepeatTime( float i_Time ) {
			// SetCallback overwrites this with the default, so a custom repeat time must be set
			// after it.
			m_LongPressRepeatTime = (int)(i_Time * (float)GetFPS());
		}

		//************************************************************************/
		//			関数名:	GetLongPressRepeatTime
		//		   機能概要:	長押し繰り返し間隔時間取得.
		//			  引数:	なし.
		//		    戻り値:	長押し繰り返し時間(秒).
		//************************************************************************/
		public float GetLongPressRepeatTime() {
			return (float)m_LongPressRepeatTime / (float)GetFPS();
		}

		//************************************************************************/
		//			関数名:	SetDoubleClickLimitTime
		//		   機能概要:	ダブルクリック判定間隔限界時設定.
		//			  引数:	i_Time	:	ダブルクリック間隔限界時間(秒).
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetDoubleClickLimitTime( float i_Time ) {
			// With the 0.2 s default at 60 fps, a second release must come within 12 Update frames
			// of the first to count as a double click.
			m_DoubleClickLimitTime = (int)(i_Time * (float)GetFPS());
		}

		//************************************************************************/
		//			関数名:	GetDoubleClickLimitTime
		//		   機能概要:	ダブルクリック判定間隔限界時取得.
		//			  引数:	なし.
		//		    戻り値:	ダブルクリック間隔限界時間(秒).
		//************************************************************************/
		public float GetDoubleClickLimitTime() {
			return (float)m_DoubleClickLimitTime / (float)GetFPS();
		}

		//************************************************************************/
		//			関数名:	Enable
		//		   機能概要:	ボタンの押せるかどうか.
		//			  引数:	i_On	:	true	:	アクティブにする.
		//								false	:	非アクティブにする.
		//		    戻り値:	なし.
		//************************************************************************/
		public void Enable( bool i_On ) {
			// Unlike Interactable, this only flips the enabled flags and queues no animation; each
			// component is optional and is written only when its state differs.
			var Btn = m_GameObj.GetComponent<Button>();
			var Trigger = m_GameObj.GetComponent<CButtonTrigger>();

			if( i_On ) {
				if( Btn != null ) {
					if( !Btn.enabled ) {
						Btn.enabled = true;
					}
				}

				if( Trigger != null ) {
					if( !Trigger.enabled ) {
						Trigger.enabled = true;
					}
				}
			} else{
				if( Btn != null ) {
					if( Btn.enabled ) {
						Btn.enabled = false;
					}
				}

				if( Trigger != null ) {
					if( Trigger.enabled ) {
						Trigger.enabled = false;
					}
				}
			}
		}

  		public void Interactable( bool i_On ) {
	 		var Btn = m_GameObj.GetComponent<Button>();
 	 		var Trigger = m_GameObj.GetComponent<CButtonTrigger>();
			
			if( i_On ) {
  	   			if( Btn != null ) {
	  	   			if( Btn.interactable == false ) {
		   				// The captured transition is still Animation after SetCallback switched
		   				// the Button's transition to None, so animation-driven buttons queue
		   				// Normal here; it plays on a later Update.
		   				if( m_BtnTransition == Selectable.Transition.Animation ) {
			   					PlayAnime( CBtnAnimeData.EAnimeType.Normal );
	   						}

							Btn.interactable = true;
	   					}
  	   				}
				
  	   			if( Trigger != null ) {
  	   				if( Trigger.enabled == false ) {
	  	   				Trigger.enabled = true;
	   					}
  	   				}
				}
  			else{
  				if( Btn != null ) {
	  	   			if( Btn.interactable ) {
		   				if( m_BtnTransition == Selectable.Transition.Animation ) {
			   					// The Disabled state is queued only when interactability actually
			   					// changes.
			   					PlayAnime( CBtnAnimeData.EAnimeType.Disabled );
	   						}

							Btn.interactable = false;
   						}
  	   				}
				
  	   			if( Trigger != null ) {
  	   				if( Trigger.enabled ) {
	  	   				Trigger.enabled = false;
	   					}
  	   				}
			}
  		}

		//************************************************************************/
		//			関数名:	IsInteractable
		//		   機能概要:	ボタンのインタラクト情報取得.
		//			  引数:	なし.
		//		    戻り値:	true	:	アクティブ.
		//					false	:	非アクティブ
		//************************************************************************/
		public bool IsInteractable() {
			// Reads the Button directly, so it also reflects changes made outside Interactable;
			// Update checks it on each frame of a long press.
			return m_GameObj.GetComponent<Button>().interactable;
		}

		//************************************************************************/
		//			関数名:	InteractableImmediate
		//		   機能概要:	ボタン押しフラグ即時設定.
		//			  引数:	i_On	:	true	:	アクティブ.
		//								false	:	非アクティブ.
		//		    戻り値:	なし.
		//************************************************************************/
		public void InteractableImmediate( bool i_On ) {
			Interactable( i_On );
			
			//アニメーター情報更新.
			if(m_AnmData != null) {
				// Steps the Animator forward by 2 seconds right away instead of waiting for the
				// frame loop.
				m_AnmData?.m_Animation.m_Animator.Update( 2.0f );
			}
		}

		//************************************************************************/
		//			関数名:	ChangeAnimeClip
		//		   機能概要:	アニメクリップ入れ替え.
		//			  引数:	i_OrginalType	:	入れ替えを行いたいタイプ.
		//							i_SetType	:	入れ替え先タイプ.
		//		    戻り値:	なし.
		//************************************************************************/
		public void ChangeAnimeClip( CBtnAnimeData.EAnimeType i_OrginalType, CBtnAnimeData.EAnimeType i_SetType ) {
			// All clip calls do nothing when SetCallback found no Animator transition, because
			// m_AnmData then stays null.
			m_AnmData?.ChangeAnimeClip( i_OrginalType, i_SetType );
		}

		//************************************************************************/
		//			関数名:	ChangeAnimeClipTogatherDisabled
		//		   機能概要:	アニメクリップ全て無効アニメ設定.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void ChangeAnimeClipTogatherDisabled() {
			m_AnmData?.ChangeAnimeClipTogatherDisabled();
		}
			
		//************************************************************************/
		//			関数名:	ChangeAnimeClipTogatherUndo
		//		   機能概要:	アニメクリップ全てアニメをデフォルトに戻す処理.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void ChangeAnimeClipTogatherUndo() {
			m_AnmData?.ChangeAnimeClipTogatherUndo();
		}
			
		//************************************************************************/
		//			関数名:	PlayAnime
		//		   機能概要:	アニメ再生.
		//			  引数:	i_Type				:	再生タイプ.
		//								i_bFrameCounterInit	:	アニメーションフレームカウンターイニシャライズフラグ.
		//		    戻り値:	なし.
		//************************************************************************/
		public void PlayAnime( CBtnAnimeData.EAnimeType i_Type, bool i_bFrameCounterInit = false ) {
			// Requests are only queued; the state plays during a later Update of this button.
			m_AnmData?.Play( i_Type, i_bFrameCounterInit );
		}

		//************************************************************************/
		//			関数名:	SetAnimeForm
		//		   機能概要:	アニメ形態設定.
		//			  引数:	i_Form	:	アニメ形態.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetAnimeForm( EAnimeForm i_Form ) {
			// SetCallback resets the form to Standard, so call this after SetCallback.
			m_AnimeForm = i_Form;
		}

		//************************************************************************/
		//			関数名:	GetAnimeForm
		//		   機能概要:	アニメ形態取得.
		//			  引数:	なし.
		//		    戻り値:	アニメ形態.
		//************************************************************************/
		public EAnimeForm GetAnimeForm() {
			return m_AnimeForm;
		}

		//************************************************************************/
		//			関数名:	SetHighlighted
		//		   機能概要:	カーソル乗り上げ時ハイライト設定.
		//			  引数:	i_On	:	ハイライトするかどうかフラグ.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetHighlighted( bool i_On ) {
			m_bHighlighted = i_On;
		}

		//************************************************************************/
		//			関数名:	GetHighlighted
		//		   機能概要:	カーソル乗り上げ時ハイライト取得.
		//			  引数:	なし.
		//		    戻り値:	ハイライトするかどうかフラグ.
		//************************************************************************/
		public bool GetHighlighted() {
			return m_bHighlighted;
		}

		//************************************************************************/
		//			関数名:	IsSwitchOneWayBtnOn
		//		   機能概要:	スイッチ片道ボタンONかどうか.
		//			  引数:	なし.
		//		    戻り値:	スイッチ片道ボタンがONかどうか.
		//************************************************************************/
		public bool IsSwitchOneWayBtnOn() {
			// True only for a SwitchOneWay button that has been switched on; the handlers and
			// Update use it to stop reacting to input.
			return m_AnimeForm == EAnimeForm.SwitchOneWay && m_bButtonSwitch;
		}

		//************************************************************************/
		//			関数名:	SetSwitch
		//		   機能概要:	ボタンスイッチON/OFF設定.
		//			  引数:	i_bOn	:	trur	:	ON.
		//									false	:	OFF.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetSwitch( bool i_bOn ) {
			// Standard buttons ignore this; for the switch forms an anime is queued only on an
			// actual change, Selected for on and Normal for off.
			if( m_AnimeForm == EAnimeForm.Switch || m_AnimeForm == EAnimeForm.SwitchOneWay ) {
				if( i_bOn ) {
					if( !m_bButtonSwitch ) {
						PlayAnime( CBtnAnimeData.EAnimeType.Selected );
						m_bButtonSwitch = true;
					}
				}
				else{
					if( m_bButtonSwitch ) {
						PlayAnime( CBtnAnimeData.EAnimeType.Normal );
						m_bButtonSwitch = false;
					}
				}
			}
		}

		//************************************************************************/
		//			関数名:	SetSwitchReverse
		//		   機能概要:	ボタンスイッチ反転設定.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetSwitchReverse() {
			// Switch toggles on every call, SwitchOneWay only turns on, and Standard does nothing;
			// the click and double-click paths call this before their callbacks.
			if( m_AnimeForm == EAnimeForm.Switch ) {
				if( !m_bButtonSwitch ) {
					SetSwitch( true );
				}
				else{
					SetSwitch( false );
				}
			}
			else {
				if( m_AnimeForm == EAnimeForm.SwitchOneWay ) {
					if( !m_bButtonSwitch ) {
						SetSwitch( true );
					}
				}
			}
		}

		//************************************************************************/
		//			関数名:	Update
		//		   機能概要:	ボタン更新.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void Update() {
			// Until the canvas is supplied, even the animation update below is skipped.
			if( m_CanvasRectTransform == null ) {
				return;
			}

			//スイッチ片道ボタンフラグがONだったらボタン操作の更新はしない.
			if( !IsSwitchOneWayBtnOn() ) {
				//ダブルクリック更新.
				if( m_bDoubleClick && m_DoubleClickCounter == 1 ) {
					// Counts frames while waiting for a second release; the pointer-up handler
					// resets it to 0 on each qualifying release.
					m_DoubleClickConfTimer++;

					//制限時間内に2回目が来なかったらクリックとして扱う.
					if( m_DoubleClickConfTimer >= m_DoubleClickLimitTime ) {
						// No second release arrived in time, so the pending first release is
						// delivered as a single click. Example: with a limit of 12 at 60 fps, this
						// fires 12 frames after the first release.
						m_DoubleClickConfTimer	= 0;
						m_DoubleClickCounter	= 0;

						// Uses the stored m_OnClickCallBack and is skipped while
						// CButtonCtr.m_MultiPushNg is set by any button.
						if( m_OnClickCallBack != null && !CButtonCtr.m_MultiPushNg ) {
							m_OnClickCallBack( this );

							m_PushCallBackAnoter?.Invoke();

							CButtonCtr.m_MultiPushNg = true;
						}
					}
				}

				//ボタン押し更新.
				if( m_bPress && m_OnMoveCallBack != null && m_Input.IsTouch() ) {
					// Runs on every frame while pressed and touching, even with no movement,
					// whenever a move callback is set.
					Vector2 TouchPosition	= GetTouchPosition();
					Vector3 CanvasScale		= m_CanvasRectTransform.localScale;
					float InvScaleX			= 1.0f / CanvasScale.x;
					float InvScaleY			= 1.0f / CanvasScale.y;

					//キャンバス座標系での移動情報.
					m_MoveData.m_MoveLen		= new Vector2( TouchPosition.x - m_PressTrouchStartPosition.x, TouchPosition.y - m_PressTrouchStartPosition.y );
					// The object's start position is divided by the canvas scale before the
					// movement is added. Example with canvas scale 0.5: start touch (100,100),
					// current touch (140,130) and object start (200,300) give m_MoveLen (40,30),
					// m_ObjMovePos (440,630), m_MoveLen_Match (20,15) and m_ObjMovePos_Match
					// (220,315).
					m_MoveData.m_ObjMovePos		= new Vector2( (m_PressObjectStartPosition.x * InvScaleX) + m_MoveData.m_MoveLen.x, (m_PressObjectStartPosition.y * InvScaleY) + m_MoveData.m_MoveLen.y );
					m_MoveData.m_TouchPos		= new Vector2( TouchPosition.x, TouchPosition.y );
					m_MoveData.m_StartTouchPos	= m_PressTrouchStartPosition;

					//キャンバスのスケールに合わせた移動情報.
					m_MoveData.m_MoveLen_Match			= new Vector2( m_MoveData.m_MoveLen.x * CanvasScale.x, m_MoveData.m_MoveLen.y * CanvasScale.y );
					m_MoveData.m_ObjMovePos_Match		= new Vector2( m_PressObjectStartPosition.x + m_MoveData.m_MoveLen_Match.x, m_PressObjectStartPosition.y + m_MoveData.m_MoveLen_Match.y );
					m_MoveData.m_TouchPos_Match			= new Vector2( TouchPosition.x * CanvasScale.x, TouchPosition.y * CanvasScale.y );
					m_MoveData.m_StartTouchPos_Match	= new Vector2( m_PressTrouchStartPosition.x * CanvasScale.x, m_PressTrouchStartPosition.y * CanvasScale.y );

					// m_MoveData is one instance that is overwritten each frame, so a callback
					// that keeps a reference sees later values.
					m_OnMoveCallBack( this, m_MoveData );
				}

				//長押し更新.
				if( m_bLongPressCounterStart && m_Input.IsTouch() && IsInteractable() ) {
					//押し座標から動きすぎていたら長押し終了.
					if( CheckMoveClickOut( m_LongPressMoveNgLimen ) ) {
						// Moving 20 or more summed units from the press point cancels the long
						// press for the rest of this press, because the reset clears
						// m_bLongPressCounterStart and only pointer down sets it again.
						LongPressForcedEnd();
					}
					else {
						// One more frame of holding.
						m_LongPressTime++;

						if( m_LongPressTime >= m_LongPressTrrigerTime ) {
							// Frames past the trigger: 0 is the first long-press frame, and later
							// values drive repeats.
							int ElapsedTime = m_LongPressTime - m_LongPressTrrigerTime;

							if( ElapsedTime == 0 ) {
								//長押し開始.
								if( m_OnLongPressCallBack != null ) {
									// Fires once on reaching the trigger frame, for example frame
									// 45 at 60 fps with the default 0.75 s.
									m_OnLongPressCallBack( this );
									m_bLongPressing = true;
								}
							}
							else if( m_bLongPressRepeat ) {
								//長押し繰り返し.
								int RepeatTime = m_LongPressRepeatTime;

								if( m_bLongPressRepeatGraduallyShort ) {
									// Each repeat frame adds 0.1, so the interval shrinks by about
									// one frame every ten frames until it stops at 1 and fires
									// every frame; a base of 15 reaches 1 after about 140 frames
									// of repeating.
									m_bLongPressRepeatGraduallyShortCount += 0.1f;
									RepeatTime = m_LongPressRepeatTime - (int)m_bLongPressRepeatGraduallyShortCount;

									if( RepeatTime < 1 ) {
										RepeatTime = 1;
									}
								}

								// Repeats fire when the elapsed frames are a multiple of the
								// current interval; with the default 15 and no shortening,
								// m_LongPressTime is then 60, 75, 90 and so on at 60 fps.
								if( ( ElapsedTime % RepeatTime ) == 0 && m_OnLongPressCallBack != null ) {
									m_OnLongPressCallBack( this );
									m_bLongPressing = true;
								}
							}
						}
					}
				}
				else {
					// Any frame with no counting, no touch or a non-interactable Button resets the
					// long-press state, so the next press starts from zero.
					LongPressForcedEnd();
				}
			}

			//アニメーション更新.
			if(m_AnmData != null) {
				// Animation still advances for a switched-on SwitchOneWay button, so a queued
				// switch anime plays.
				var Btn = GetBtnComponent();

				m_AnmData.Update( Btn );
			}
		}

		//************************************************************************/
		//			関数名:	SetCallback
		//		   機能概要:	コールバック設定.
		//			  引数:	i_CanvasRectTransform	:	キャンバスレクトトランスフォーム.
		//								i_OnClickCallBack		:	クリック時コールバック.
		//								i_OnDownCallBack		:	押下時コールバック.
		//								i_OnUpCallBack      :	上げた時コールバック.
		//								i_OnMoveCallBack		:	移動時コールバック.
		//								i_OnLongPressCallBack	:	長押し時コールバック.
		//								i_OnDoubleClickCallBack	:ダブルクリック時コールバック.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetCallback(
			RectTransform	i_CanvasRectTransform,
			OnClickCallBack	i_OnClickCallBack,
			OnTriggerCallBack i_OnDownCallBack,
			OnTriggerCallBack i_OnUpCallBack,
			OnMoveCallBack	i_OnMoveCallBack,
			OnClickCallBack	i_OnLongPressCallBack,
			OnClickCallBack i_OnDoubleClickCallBack
			) {

			// SetCallback resets every timing, every limit and the anime form below, so per-button
			// settings must be applied after it.
			m_CanvasRectTransform = i_CanvasRectTransform;

			SetLongPressTrrigerTime( LONG_PTRSS_TIME );
			SetLongPressRepeatTime( LONG_PTRSS_REPEAT_TIME );
			SetDoubleClickLimitTime( DOUBLE_CLICK_LIMIT_TIME );

			m_ClickMoveNgLimen		= CLICK_MOVE_NG_LIMEN;
			m_LongPressMoveNgLimen	= LONG_PTRSS_MOVE_NG_LIMEN;

			m_OnClickCallBack = i_OnClickCallBack;
			m_OnMoveCallBack = i_OnMoveCallBack;
			m_OnLongPressCallBack = i_OnLongPressCallBack;

			// Double-click handling is on only when a double-click callback is supplied; single
			// clicks are then delivered late, by the timeout in Update.
			m_bDoubleClick = ( i_OnDoubleClickCallBack != null );

			//ボタンコンポーネント取得.
			var Btn = GetBtnComponent();

			//ボタンタイプ取得.
			m_BtnTransition = Btn.transition;

			//初期形態設定.
			SetAnimeForm(EAnimeForm.Standard);

			//アニメーター取得.
			var Animator = GetAnimatorComponent();

			//アニメーションデータ.
			//トランジションタイプがアニメーションだったら.
			if( Animator != null && Animator.runtimeAnimatorController != null && Btn != null && m_BtnTransition == Selectable.Transition.Animation ) {
				// Only Animator-driven buttons get animation data; for other buttons every
				// PlayAnime and clip call is ignored.
				m_AnmData = new CBtnAnimeData();

				m_AnmData.Initialize( Animator, Btn );

				//トランジションタイプをなしへ.
				Btn.transition = Selectable.Transition.None;
			}

			//トリガー設定.
			var Trigger = m_GameObj.GetComponent<CButtonTrigger>();

			if( Trigger == null ) {
				// Reuses an existing trigger; its four handler fields are replaced on every call.
				Trigger = m_GameObj.AddComponent<CButtonTrigger>();
			}

			//BUTTON DOWN時の処理を設定.
			CButtonTrigger.EventCallBack evnet = null;
			// The handlers close over the SetCallback parameters, so their click, down, up and
			// double-click callbacks are fixed per call, while long press and drag read the fields
			// in Update.
			evnet = ( PointerEventData i_PointerEventData ) =>  {
				//スイッチのみの一方通行ボタンだった場合は反応しない.
				if( IsSwitchOneWayBtnOn() ) {
					return;
				}

				//タッチプラットフォームか、左クリックの場合のみ反応する.
				if((CInput.IsTouchPlatform) || (i_PointerEventData.pointerId == -1)){
					//押下アニメ再生.
					PlayAnime( CBtnAnimeData.EAnimeType.Pressed, false );

					// Reached only on a touch platform or for pointer id -1, the EventSystem's
					// left mouse button.
					m_bCursorEntry						= true;

					m_bPress	= true;

					//押下状態にする.
					m_bLongPressCounterStart				= true;
					// Restarting the count on each press makes Update measure this press alone.
					m_LongPressTime							= 0;

					//押し開始座標取得.
					m_PressTrouchStartPosition	= GetTouchPosition();

					//押した時のRectTransform.
					var RectTransform	= m_GameObj.GetComponent<RectTransform>();
					// World position of the object at press time; Update divides it by the canvas
					// scale to build m_ObjMovePos.
					m_PressObjectStartPosition	= new Vector2( RectTransform.position.x, RectTransform.position.y );

					if( i_OnDownCallBack != null ) {
						i_OnDownCallBack( this, i_PointerEventData );
					}
				}
			};
			//ボタンDOWN時の処理登録.
			Trigger.m_PointerDownFunc = evnet;

			//BUTTON UP時の処理を設定.
			evnet = ( PointerEventData i_PointerEventData ) =>  {
				//スイッチのみの一方通行ボタンだった場合は反応しない.
				if( IsSwitchOneWayBtnOn() ) {
					return;
				}

				//タッチプラットフォームか、左クリックの場合のみ反応する.
				if((CInput.IsTouchPlatform) || (i_PointerEventData.pointerId == -1)){
					//ドラッグ中ではなかったら.
					if( i_PointerEventData.dragging == false ) {
						//ハイライトONフラグかつ、カーソルが入っている状態だったら.
						if(m_bHighlighted && m_bCursorEntry) {
							//スイッチ形態の場合はボタンをONの状態に変更していない場合のみ.
							if( m_AnimeForm == EAnimeForm.Switch ){
								// A switched-on Switch button keeps its Selected look.
								// SetSwitchReverse below may then queue another anime, and only
								// the last request is played.
								if(m_bButtonSwitch == false) {
									PlayAnime( CBtnAnimeData.EAnimeType.Highlighted );
								}
							}
							else {
								PlayAnime( CBtnAnimeData.EAnimeType.Highlighted );
							}
						}
						else{
							// Reached when highlighting is off or the pointer has left during the
							// press.
							PlayAnime( CBtnAnimeData.EAnimeType.Normal );
						}

						//ダブルクリックだったら.
						if( m_bDoubleClick && i_OnDoubleClickCallBack != null ) {
							//クリック時コールバックの基本的な動作を満たしていなかったらは何もしない(NG判定or長押し時終了の時はコールバックをしない).
							if( CheckMoveClickOut( m_ClickMoveNgLimen ) == false ) {
								// A release counts toward a double click only if it stays under 30
								// units from its own press point; each counted release restarts
								// the timeout.
								m_DoubleClickConfTimer = 0;
								if( m_DoubleClickCounter == 0 ) {
									// First release: Update now waits m_DoubleClickLimitTime
									// frames for a second one before firing the single-click
									// callback.
									m_DoubleClickCounter++;
								}
								else {
									//スイッチ形態だったらスイッチ反転処理を呼ぶ.
									SetSwitchReverse();

									//リセット.
									m_DoubleClickCounter = 0;

									//コールバック呼び出し.
									i_OnDoubleClickCallBack( this );
								}
							}
						}
						else {
							//クリック時コールバックの基本的な動作を満たしていなかったらは何もしない(NG判定or長押し時終了の時はコールバックをしない).
							if( i_OnClickCallBack != null ) {
								// Skips the click while any button has set
								// CButtonCtr.m_MultiPushNg.
								if( !CButtonCtr.m_MultiPushNg ) {
									// Example: a press at (100,100) released at (115,112) sums to
									// 27, under 30, so the click counts; a release at (120,112)
									// sums to 32 and is dropped.
									if( CheckMoveClickOut( m_ClickMoveNgLimen ) == false ) {
										// A press held to the long-press trigger (45 frames at 60
										// fps), or one that fired a long-press callback, does not
										// also click.
										if( m_bLongPressing == false && m_LongPressTime < m_LongPressTrrigerTime ) {
											//スイッチ形態だったらスイッチ反転処理を呼ぶ.
											SetSwitchReverse();

											i_OnClickCallBack( this );

											m_PushCallBackAnoter?.Invoke();

											// Raised after the click so that later click callbacks
											// on any button are held back while it stays set.
											CButtonCtr.m_MultiPushNg = true;
										}
									}
								}
							}
						}

						//押下状態を解除.
						m_bPress	= false;
						// Clearing these stops drag reports and long-press counting in Update.
						m_bLongPressCounterStart		= false;

						//長押し更新.
						m_bLongPressing					= false;
						m_LongPressTime					= 0;

						//押し終わり座標取得.
						m_PressTrouchEndPosition	= GetTouchPosition();

						if( i_OnUpCallBack != null ) {
							i_OnUpCallBack( this, i_PointerEventData );
						}
					}
					else{
						// A release while dragging never clicks; the anime returns to Normal, or
						// to Selected for a switched-on Switch button.
						TapExitAction();

						//押下状態を解除.
						m_bPress	= false;

						if( i_PointerEventData.dragging ) {
							m_bCursorEntry = false;
						}
					}
				}
			};
			//ボタンUp時の処理登録.
			Trigger.m_PointerUpFunc = evnet;

			//カーソルがオブジェクト上を通過した時の処理を設定.
			evnet = ( PointerEventData i_PointerEventData ) =>  {
				//スイッチのみの一方通行ボタンだった場合は反応しない.
				if( IsSwitchOneWayBtnOn() ) {
					return;
				}

				// m_bCursorEntry below is set even with highlighting off, because pointer up and
				// pointer exit read it.
				if( m_bHighlighted ) {
					//スイッチ形態の場合はボタンをONの状態に変更していない場合のみ.
					if( m_AnimeForm == EAnimeForm.Switch ){
						if(m_bButtonSwitch == false) {
							PlayAnime( CBtnAnimeData.EAnimeType.Highlighted );
						}
					}
					else {
						PlayAnime( CBtnAnimeData.EAnimeType.Highlighted );
					}
				}

				m_bCursorEntry = true;
			};
			//ボタンEnter時の処理登録.
			Trigger.m_PointerEnterFunc = evnet;

			//カーソルがオブジェクトから抜けた時の処理を設定.
			evnet = ( PointerEventData i_PointerEventData ) =>  {
				//スイッチのみの一方通行ボタンだった場合は反応しない.
				if( IsSwitchOneWayBtnOn() ) {
					return;
				}

				// Only a pointer that entered restores the resting anime, so repeated exits queue
				// nothing.
				if(m_bCursorEntry) {
					TapExitAction();
			
					m_bCursorEntry = false;
				}
			};
			//ボタンExit時の処理登録.
			Trigger.m_PointerExitFunc = evnet;
		}

		//************************************************************************/
		//			関数名:	TapExitAction
		//		   機能概要:	ボタンを押して離れた時の処理.
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		private void TapExitAction() {
			// Resting anime: Selected for a switched-on Switch button, Normal otherwise.
			if( m_AnimeForm == EAnimeForm.Switch ) {
				if( m_bButtonSwitch ) { 
					PlayAnime( CBtnAnimeData.EAnimeType.Selected );
				}
				else {
					PlayAnime( CBtnAnimeData.EAnimeType.Normal );
				}
			}
			else {
				PlayAnime( CBtnAnimeData.EAnimeType.Normal );
			}
		}

		//************************************************************************/
		//			関数名:	GetTouchPosition
		//		   機能概要:	タッチ位置取得.
		//			  引数:	なし.
		//		    戻り値:	Vector2	:	タッチ位置.
		//************************************************************************/
		private Vector2 GetTouchPosition() {
			// Scales the input position component-wise by the canvas sizeDelta; for example,
			// (0.5,0.5) on a 1080 by 1920 canvas gives (540,960).
			Vector2 pos = m_Input.GetTouchPosition();

			pos.x *= m_CanvasRectTransform.sizeDelta.x;
			pos.y *= m_CanvasRectTransform.sizeDelta.y;

			return pos;
		}

		//************************************************************************/
		//			関数名:	GetFPS
		//		   機能概要:	FPS取得.
		//			  引数:	なし.
		//		    戻り値:	FPS.
		//************************************************************************/
		private int GetFPS() {
			// Every conversion between seconds and frames in this class uses this value as frames
			// per second.
			return Application.targetFrameRate;
		}

		//************************************************************************/
		//			関数名:	CheckMoveClickOut
		//		   機能概要:	クリック座標から移動していたらクリック文外判定処理.
		//			  引数:	i_LimenNum	:	押し座標から移動していてもクリックOK値.
		//		    戻り値:	true	:	クリックOK値以上移動していたらクリックOUT.
		//								false	:	クリックOK値未満だったらクリックOK判定.
		//************************************************************************/
		private bool CheckMoveClickOut( float LimenNum ) {
			// Uses the summed x and y distance from the press point, and a sum equal to the limit
			// already counts as moved out. Example: from (100,100) to (110,110) sums to 20, which
			// ends a long press with limit 20 while a click with limit 30 still counts.
			Vector2	TouchPosition	= GetTouchPosition();

			//移動していてもクリックOK値未満だったらfalse.
			if(( Mathf.Abs( TouchPosition.x - m_PressTrouchStartPosition.x ) +
				Mathf.Abs( TouchPosition.y - m_PressTrouchStartPosition.y )) < LimenNum ) {
				return false;
			}

			return true;
		}

		//************************************************************************/
		//			関数名:	SetAndroidBackKey
		//		   機能概要:	バックキー登録(処理なし).
		//			  引数:	i_ClickCallBack	:	クリックコールバック.
		//		    戻り値:	なし.
		//************************************************************************/
		public void SetAndroidBackKey(System.Action i_ClickCallBack) {
		}

		//************************************************************************/
		//			関数名:	DelAndroidBackKey
		//		   機能概要:	バックキー削除(処理なし).
		//			  引数:	なし.
		//		    戻り値:	なし.
		//************************************************************************/
		public void DelAndroidBackKey() {
		}


		////////////////////////////////////////////////////////////////////////
		//						デバッグ出力部分							  //
		////////////////////////////////////////////////////////////////////////
		//************************************************************************/
		//			関数名:	_OnDebugLog
		//		   機能概要:	その場所に来たらログ出力.
		//			  引数:	i_Str	:	出力ログメッセージ.
		//								i_Draw	:	そのメッセージを出力するかどうか.
		//		    戻り値:	なし.
		//************************************************************************/
		[Conditional("UNITY_DEBUG")]
		private void _OnDebugLog(string i_Str, bool i_Draw = false) {
			// Calls to this method are removed at compile time unless UNITY_DEBUG is defined, and
			// even then nothing is logged unless i_Draw is true.
			if( i_Draw ) {
				UnityEngine.Debug.Log( i_Str );
			}
		}
	}
}
