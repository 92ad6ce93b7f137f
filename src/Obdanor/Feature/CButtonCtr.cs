/*
 * Holds a list of CButton wrappers, each tied to a string key and a GameObject, and lets callers
 * add, look up, enable and remove them by either. Initialize must run first with the canvas
 * RectTransform, which every CButton receives together with its callbacks; without it AddButton
 * returns null and Start does nothing. Start assigns one set of callbacks to every listed button,
 * and Update passes the per-frame tick on to each of them. Removal destroys a button's trigger
 * component before dropping it from the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obdanor.Feature
{
	/// <summary>
	/// Serializable, together with the SerializeField fields below, lets Unity save the canvas and
	/// the button list when this object is a serialized field of a component.
	/// </summary>
	[Serializable]
	/// <summary>
	/// ボタン管理クラス
	/// </summary> 
	public class CButtonCtr
	{
		/// <summary>
		/// The flag is static, so clearing it here resets it for every controller at once.
		/// </summary>
		public static void ClearMultiPush()
		{
			m_MultiPushNg = false;
		}

		/// <summary>
		///初期化 
		/// </summary> 
		public void Initialize( RectTransform i_CanvasRectTransform )
		{
			m_CanvasRectTransform = i_CanvasRectTransform;
		}

		/// <summary>
		///開始 
		/// </summary> 
		public void Start(	CButton.OnClickCallBack		i_OnClickCallBack		= null,
							CButton.OnTriggerCallBack	i_OnDownCallBack		= null,
							CButton.OnTriggerCallBack	i_OnUpCallBack			= null,
							CButton.OnMoveCallBack		i_OnMoveCallBack		= null,
							CButton.OnClickCallBack		i_OnLongPressCallBack	= null,
							CButton.OnClickCallBack		i_OnDoubleClickCallBack	= null )
		{
			if(m_BtnList == null)
			{
				return;
			}
			if(m_CanvasRectTransform == null)
			{
				return;
			}

			// This loop covers only buttons already listed; buttons added later keep the callbacks
			// given to AddButton.
			foreach (var btn in m_BtnList )
			{
				//全てにコールバックを設定
				btn.SetCallback( m_CanvasRectTransform, i_OnClickCallBack, i_OnDownCallBack, i_OnUpCallBack, i_OnMoveCallBack, i_OnLongPressCallBack, i_OnDoubleClickCallBack );
			}
		}

		/// <summary>
		///更新 
		/// </summary> 
		public void Update()
		{
			foreach( var btn in m_BtnList )
			{
				btn.Update();
			}
		}

		/// <summary>
		///ボタン追加 
		/// </summary> 
		public CButton AddButton(	string						i_Key,								//!< キー
									GameObject					i_GameObj,							//!< ゲームオブジェクト
									CButton.OnClickCallBack		i_OnClickCallBack		= null,		//!< 押した時のコールバック
									CButton.OnTriggerCallBack	i_OnDownCallBack		= null,		//!< タッチ時のコールバック
									CButton.OnTriggerCallBack	i_OnUpCallBack			= null,		//!< タッチ時のコールバック
									CButton.OnMoveCallBack		i_OnMoveCallBack		= null,		//!< タッチ中の移動時のコールバック
									CButton.OnClickCallBack		i_OnLongPressCallBack	= null,		//!< 押し続けた時のコールバック
									CButton.OnClickCallBack		i_OnDoubleClickCallBack	= null		//!< ダブルクリック時のコールバック
								 )
		{
			// Without Initialize nothing is created or listed, so callers must check the result
			// for null.
			if(m_CanvasRectTransform == null)
			{
				return null;
			}

			//新規追加
			var btn = new CButton();

			// Keys are not checked for uniqueness; with duplicates, the lookups by key return the
			// first match in list order.
			btn.m_Key = i_Key;
			btn.m_GameObj = i_GameObj;
			btn.SetCallback( m_CanvasRectTransform, i_OnClickCallBack, i_OnDownCallBack, i_OnUpCallBack, i_OnMoveCallBack, i_OnLongPressCallBack, i_OnDoubleClickCallBack );

			m_BtnList.Add(btn);

			return btn;
		}

		/// <summary>
		///ボタン削除 
		/// </summary> 
		public void DelButton( CButton i_Button )
		{
			// A null button, or one whose GameObject is null, is left untouched, so the key and
			// GameObject overloads below do nothing when their lookup fails.
			if(i_Button != null && i_Button.m_GameObj != null )
			{
				//GameObject.Destroyより先に必ず呼ぶ。
				GameObject.Destroy( i_Button.GetTriggerComponent() );
				m_BtnList.Remove( i_Button );
			}
		}

		/// <summary>
		///ボタン削除 
		/// </summary> 
		public void DelButton( GameObject i_GameObj )
		{
			DelButton( GetButton( i_GameObj ) );
		}

		/// <summary>
		///ボタン削除 
		/// </summary> 
		public void DelButton( string i_Key )
		{
			DelButton( GetButton( i_Key ) );
		}

		/// <summary>
		///全削除
		/// </summary> 
		public void DelButtonAll()
		{
			if(m_BtnList != null)
			{
				foreach (var btn in m_BtnList)
				{
					//GameObject.Destroyより先に必ず呼ぶ。
					GameObject.Destroy( btn.GetTriggerComponent() );
				}

				// Clearing only after the loop avoids changing the list while it is being
				// enumerated.
				m_BtnList.Clear();
			}
		}

		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public CButton GetButton( GameObject i_GameObj  )
		{
			if(m_BtnList != null)
			{
				foreach( var btn in m_BtnList  )
				{
					// Only the same GameObject instance that was passed to AddButton matches, and
					// the first match in list order wins.
					if( btn.m_GameObj.Equals( i_GameObj ) )
					{
						return btn;
					}
				}
			}

			return null;
		}

		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public CButton GetButton( string i_Key )
		{
			if(m_BtnList != null)
			{
				foreach( var btn in m_BtnList  )
				{
					// String == compares ordinally and case-sensitively, so "Ok" and "OK" are
					// different keys.
					if( btn.m_Key == i_Key )
					{
						return btn;
					}
				}
			}
			return null;
		}

		public CButton GetButton_ParamObj( object i_ObjPram )
		{
			if(m_BtnList != null)
			{
				foreach( var btn in m_BtnList  )
				{
					var paramObj = btn.GetParamObject();
					// The null check skips buttons with no parameter object, and Equals lets a
					// boxed value such as an int match by value.
					if( paramObj != null && paramObj.Equals( i_ObjPram ) )
					{
						return btn;
					}
				}
			}
			return null;
		}

		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public GameObject GetButtonObj( GameObject i_GameObj )
		{
			var btn = GetButton( i_GameObj );
			if(btn != null)
			{
				return btn.m_GameObj;
			}

			return null;
		}

		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public GameObject GetButtonObj( string i_Key	)
		{
			var btn = GetButton( i_Key );
			if(btn != null)
			{
				return btn.m_GameObj;
			}

			return null;
		}
		
		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public UnityEngine.UI.Button GetButtonComp( GameObject i_GameObj	)
		{
			GameObject btn = GetButtonObj( i_GameObj );
			if(btn != null)
			{
				// GetComponent returns null when the listed GameObject has no UI Button.
				return btn.GetComponent<UnityEngine.UI.Button>();
			}

			return null;
		}
		/// <summary>
		///ボタンを取得 
		/// </summary> 
		public UnityEngine.UI.Button GetButtonComp( string i_Key )
		{
			GameObject btn = GetButtonObj( i_Key );
			if(btn != null)
			{
				return btn.GetComponent<UnityEngine.UI.Button>();
			}

			return null;
		}

		/// <summary>
		///ボタン有効化（連打防止機能含む）
		/// </summary> 
		public void EnableTouch( string i_Key, bool i_On )
		{
			var btn = GetButton( i_Key );
			if(btn != null)
			{
				// EnableTouch goes through CButton.Enable, while the Enable methods below go
				// through Interactable on the same buttons.
				btn.Enable(i_On);
			}
		}

		/// <summary>
		///ボタン有効化（連打防止機能含む）
		/// </summary> 
		public void EnableTouch( bool i_On )
		{
			if(m_BtnList != null)
			{
				foreach (var item in m_BtnList)
				{
					item.Enable(i_On);
				}
			}
		}

		/// <summary>
		///ボタン有効化 
		/// </summary> 
		public void Enable( string i_Key, bool i_On )
		{
			var btn = GetButton( i_Key );
			if(btn != null)
			{
				btn.Interactable(i_On);
			}
		}

		/// <summary>
		///ボタン有効化 
		/// </summary> 
		public void Enable(bool i_On)
		{
			if(m_BtnList != null)
			{
				foreach (var item in m_BtnList)
				{
					item.Interactable(i_On);
				}
			}
		}

		/// <summary>
		/// AndroidのBackKeyとの関連付け
		/// </summary>
		public static void SetAndroidBackKey( GameObject i_SettingObj, Action i_ClickCallBack )
		{
		}

		/// <summary>
		/// AndroidのBackKeyとの関連付け
		/// </summary>
		public static void DelAndroidBackKey( GameObject i_SettingObj )
		{
		}

		[SerializeField] private RectTransform	m_CanvasRectTransform;
		[SerializeField] private List<CButton>	m_BtnList		= new List<CButton>();
		/// <summary>
		/// Public and static, so any code can set it, and it is shared by every controller until
		/// ClearMultiPush resets it.
		/// </summary>
		public static bool m_MultiPushNg;
	}
}
