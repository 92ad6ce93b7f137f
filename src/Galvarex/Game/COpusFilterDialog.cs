/*
 * Shows a filter dialog listing opus categories under ten kana headings, each with a check button,
 * plus heading buttons that scroll the list to their group. Awake builds everything once: it
 * registers buttons, groups category master data by sort hash, sorts each group, and clones
 * template rows and a separator line into the scroll content. Open copies the caller's filter set,
 * sets each button's switch from it and plays the in-animation; check toggles then edit only that
 * copy. OK plays the out-animation, and Update waits for it to end before passing the set to the
 * callback and hiding the object.
 */
using System;
using System.Collections.Generic;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Game
{
	public class COpusFilterDialog : MonoBehaviour
	{
		/// <summary>
		/// Describes one heading: its button name, the kana compared with each category's
		/// m_sSortHash, the row to scroll to, and its sorted categories.
		/// </summary>
		private class SelectButton
		{
			public string buttonName;
			public string hash;
			public RectTransform top;
			public List<DOpusCategoryData> opusCategories = new List<DOpusCategoryData>();
			public float normalizedPosition = 1f;
		}

		/// <summary>
		/// Idle forwards input to the button controller; Out only waits for the closing animation.
		/// </summary>
		private enum Sequence
		{
			Idle,

			Out,
		}

		private CButtonCtr mButtonControl;
		private Dictionary<string, CButton> mOpuses;
		 private ScrollRect mScrollRect;
		private Action<HashSet<string>> mOnEndDialog;
		private SelbeDex.CAnimation mAnimation;
		/// <summary>
		/// Working copy of the filter edited by the check buttons and handed to the callback on
		/// close.
		/// </summary>
		private HashSet<string> mCurrentActive;
		private Sequence mSequence;

		/// <summary>
		/// Array order sets each heading button's int parameter and the top-to-bottom order of the
		/// groups.
		/// </summary>
		private SelectButton[] mSelectButtonDescs = new SelectButton[]{
			new SelectButton(){ buttonName = "Btn_A", hash = "あ" },
			new SelectButton(){ buttonName = "Btn_Ka", hash = "か" },
			new SelectButton(){ buttonName = "Btn_Sa", hash = "さ" },
			new SelectButton(){ buttonName = "Btn_Ta", hash = "た" },
			new SelectButton(){ buttonName = "Btn_Na", hash = "な" },
			new SelectButton(){ buttonName = "Btn_Ha", hash = "は" },
			new SelectButton(){ buttonName = "Btn_Ma", hash = "ま" },
			new SelectButton(){ buttonName = "Btn_Ya", hash = "や" },
			new SelectButton(){ buttonName = "Btn_Ra", hash = "ら" },
			new SelectButton(){ buttonName = "Btn_Wa", hash = "わ" },
		};

		void Awake()
		{
			mButtonControl = new CButtonCtr();
			mButtonControl.Initialize( transform.GetComponentInParent<Canvas>().transform as RectTransform );

			// addbuttons
			for( int i=0; i<mSelectButtonDescs.Length; i++ )
			{
				// SetParamInt stores the array index so _OnHash can find this heading's row.
				mButtonControl.AddButton(
					mSelectButtonDescs[ i ].buttonName,
					transform.Find( $"window/Base_list/Content_Title_Category/{mSelectButtonDescs[ i ].buttonName}" ).gameObject,
					_OnHash
				).SetParamInt( i );
			}

			mButtonControl.AddButton(
				"OpusFilterDialog/Clear",
				transform.Find( "window/Btn_Decide/Btn_All_Cansel" ).gameObject,
				_OnRelease
			);

			mButtonControl.AddButton(
				"OpusFilterDialog/Ok",
				transform.Find( "window/Btn_Decide/Btn_Ok" ).gameObject,
				_OnOk
			);

			// Each category is compared with every heading; a category whose sort hash matches no
			// heading is not listed.
			Dictionary<string, DOpusCategoryData> datas = DOpusCategory.GetData();
			foreach( SelectButton sb in mSelectButtonDescs )
			{
				foreach( KeyValuePair<string, DOpusCategoryData> values in datas )
				{
					if ( sb.hash == values.Value.m_sSortHash )
					{
						sb.opusCategories.Add( values.Value );
					}
				}
				sb.opusCategories.Sort( (a, b) => string.Compare(a.m_sSort, b.m_sSort) );
			}

			mOpuses = new Dictionary<string, CButton>();

			// scrollview

			mScrollRect = transform.Find( "window/Base_list/Scroll View" ).gameObject.GetComponent<ScrollRect>();
			Transform parent = mScrollRect.transform.Find( "Viewport/Content" );
			for( int i=0; i<mSelectButtonDescs.Length; i++ )
			{
				// An empty group gets one "none" row without a check button so its heading still
				// has a scroll target.
				if ( mSelectButtonDescs[ i ].opusCategories.Count == 0 )
				{
					// Child 0 is the row template and child 1 the separator; clones go at the end,
					// so those indices keep pointing at the templates.
					GameObject e = GameObject.Instantiate( parent.GetChild( 0 ).gameObject, parent );
					_SetEmpty( e, mSelectButtonDescs[ i ].hash );
					mSelectButtonDescs[ i ].top = e.transform as RectTransform;
				}
				else
				{
					for( int j=0; j<mSelectButtonDescs[ i ].opusCategories.Count; j++ )
					{
						GameObject opusCategory = GameObject.Instantiate( parent.GetChild( 0 ).gameObject, parent );
						_SetOpus( opusCategory, mSelectButtonDescs[ i ].hash, j, mSelectButtonDescs[ i ].opusCategories[ j ] );
						if ( j == 0 )
						{
							mSelectButtonDescs[ i ].top = opusCategory.transform as RectTransform;
						}
					}
				}
			
				// Separators go between groups, not after the last one.
				if ( i != mSelectButtonDescs.Length - 1 )
				{
					GameObject line = GameObject.Instantiate( parent.GetChild( 1 ).gameObject, parent );
					line.SetActive( true );
				}
			}

			// window
			mAnimation = new SelbeDex.CAnimation( GetComponent<Animator>(), false );
			mAnimation.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );

			mSequence = Sequence.Idle;
		}

		void Update()
		{
			switch( mSequence )
			{
				// The callback runs only once the out-animation has finished, then the dialog
				// deactivates itself.
				case Sequence.Out:
					if( !mAnimation.IsPlaying() )
					{
						mOnEndDialog?.Invoke( mCurrentActive );
						mSequence = Sequence.Idle;
						transform.gameObject.SetActive( false );
					}
					break;
				// Buttons are only updated while Idle, so input is ignored during the
				// out-animation.
				default:
					mButtonControl.Update();
					break;
			}
		}

		public void Open( HashSet<string> filter, Action<HashSet<string>> onEndDialog )
		{
			mOnEndDialog = onEndDialog;
			// Copying leaves the caller's set untouched until the callback hands back the edited
			// one.
			mCurrentActive = new HashSet<string>( filter );
			transform.gameObject.SetActive( true );

			foreach( KeyValuePair<string, CButton> kv in mOpuses )
			{
				// Filter IDs without a button stay in the set and are passed back unchanged.
				kv.Value.SetSwitch( mCurrentActive.Contains( kv.Key ) );
			}

			mAnimation.PlayIn( -1, float.NegativeInfinity );
		}

		private void _SetEmpty( GameObject go, string hash )
		{
			go.SetActive( true );
			go.transform.Find( "Btn_Check" ).gameObject.SetActive( false );
			go.transform.Find( "Text_Title_Name" ).gameObject.GetComponent<TMP_Text>().text = "none";
			go.transform.Find( "Text_Title_Category" ).gameObject.GetComponent<TMP_Text>().text = hash;
		}

		private void _SetOpus( GameObject go, string hash, int index, DOpusCategoryData opus )
		{
			go.SetActive( true );

			GameObject btn = go.transform.Find( "Btn_Check" ).gameObject;
			btn.SetActive( true );
			CButton button = mButtonControl.AddButton( opus.m_sID, btn, _OnCheck );
			button.SetParamString( opus.m_sID );
			button.SetAnimeForm( CButton.EAnimeForm.Switch );
			mOpuses[ opus.m_sID ] = button;

			// Only the first row of a group shows the heading kana; later rows hide it.
			if ( index == 0 )
			{
				go.transform.Find( "Text_Title_Category" ).gameObject.GetComponent<TMP_Text>().text = hash;
			}
			else
			{
				go.transform.Find( "Text_Title_Category" ).gameObject.SetActive( false );
			}

			go.transform.Find( "Text_Title_Name" ).gameObject.GetComponent<TMP_Text>().text = opus.m_sOpusCategory;
		}

		private void _OnCheck( CButton btn )
		{
			CSound.PlaySE( 10002, false );
			// The button's switch state at callback time decides whether the category is added or
			// removed.
			if ( btn.m_bButtonSwitch )
			{
				mCurrentActive.Add( btn.GetParamString() );
			}
			else
			{
				mCurrentActive.Remove( btn.GetParamString() );
			}
		}

		private void _OnHash( CButton btn )
		{
			CSound.PlaySE( 10002, false );
			int param = btn.GetParamInt();
			RectTransform t1 = mSelectButtonDescs[ param ].top;
			Rect mRect = ( mScrollRect.transform as RectTransform ).rect;
			RectTransform t2 = mScrollRect.transform.Find( "Viewport/Content" ) as RectTransform;
			Vector3 p = t2.anchoredPosition3D;
			// Setting the content y to the negative of the row's y brings that row to the top,
			// e.g. a row at y=-300 gives content y=300.
			p.y = -t1.anchoredPosition.y;
			t2.anchoredPosition3D = p;
			// Zeroing velocity stops leftover inertia from moving the list after the jump.
			mScrollRect.velocity = Vector2.zero;

			// A jump near the end can push past the bottom, giving a normalized y below 0;
			// resetting to zero pins the list to its end.
			if ( mScrollRect.normalizedPosition.y < 0.0f )
			{
				mScrollRect.normalizedPosition = Vector2.zero;
			}
		}

		private void _OnRelease( CButton btn )
		{
			CSound.PlaySE( 10001, false );
			// Clears the set and all switches but keeps the dialog open; the result is only passed
			// on through OK.
			mCurrentActive.Clear();
			foreach( KeyValuePair<string, CButton> kv in mOpuses )
			{
				kv.Value.SetSwitch( false );
			}
		}

		private void _OnOk( CButton btn )
		{
			CSound.PlaySE( 10000, false );
			mAnimation.PlayOut( -1, float.NegativeInfinity );
			mSequence = Sequence.Out;
		}
	}
}
