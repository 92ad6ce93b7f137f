/*
 * Shows a modal dialog listing gacha drop rates, built from two static datasets, one per tab
 * (common and confirm). The static SetGachaOddResult fills those datasets from a JSON node, adds
 * per-rarity category totals taken from DGachaCommon master data, and reads mGachaCommonID, so
 * that ID must already be set. Create loads the prefab, attaches this component and calls Init,
 * which stores the IDs. Start then waits for the network to go idle, requests the odds, plays the
 * in-animation, waits again and builds the list from the statics. The tabs swap datasets and keep
 * a separate scroll position for each, and mIsRunning blocks a second dialog until this one
 * destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Network;
using Galvarex.Game;
using Obdanor.Feature;
using DG.Tweening;
using SelbeDex.Json;

namespace Galvarex.Home
{
	/// <summary>
	/// Added at runtime by Create. The parsed probability data lives in statics, so this instance
	/// holds only UI state.
	/// </summary>
	public class CGachaProbability : MonoBehaviour
	{
		/// <summary>
		/// Created only after Start's first wait, which is why Update uses a null-conditional call
		/// on it.
		/// </summary>
		private CButtonCtr mButtonControl;
		private CAnimation mAnimation;
		/// <summary>
		/// Set by _OnEnd. Start waits for it, then waits for the out-animation to finish before
		/// destroying the dialog.
		/// </summary>
		private bool mOnEnd;
		/// <summary>
		/// Allocated only when mConfirm has entries, and _SetupList indexes it only under that same
		/// condition.
		/// </summary>
		private CButton[] mTabGroup;

		/// <summary>
		/// True shows mCommon and false shows mConfirm. _SetupUI starts it as true and _OnTab flips
		/// it.
		/// </summary>
		private bool mIsCommon;
		private Transform mContents;
		private Action mOnEndCb;

		/// <summary>
		/// Saved content Y positions: index 0 for the common tab, index 1 for the confirm tab.
		/// </summary>
		private float[] mScrollPosition = new float[2];
		private ScrollRect mScrollRect;
		private bool mResetScroll;
		private float mResetTarget;
		/// <summary>
		/// Lives on the content object so _ResetScroll can hide only the list while it restores the
		/// scroll position.
		/// </summary>
		private CanvasGroup mAlphaControl;
		/// <summary>
		/// Update advances this menu's input every frame while the dialog is open.
		/// </summary>
		private CGachaMenu mParent;

		//--------------------
		public static System.Collections.IEnumerator WaitNetworkRequest( CHomeMode.CParamater i_Status )
		{
			// Finishes on the first frame in which no request is connecting.
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );
		}

		/// <summary>
		/// Static so the static parser can fill them without an instance. Every open dialog reads
		/// the same two datasets.
		/// </summary>
		public static CGachaProbabilityData mCommon = new CGachaProbabilityData();
		public static CGachaProbabilityData mConfirm = new CGachaProbabilityData();

		/// <summary>
		/// Static because SetGachaOddResult reads it when resolving category totals; Init
		/// overwrites both IDs each time a dialog opens.
		/// </summary>
		public static string mGachaCommonID = "";
		public static string mGachaGroupID = "";

		public static void SetGachaOddResult( JsonNode json )
		{
			// Clearing both first means a response with no "confirm" key leaves mConfirm empty,
			// which hides the tab bar in _SetupUI, instead of keeping data from an earlier gacha.
			mCommon.Clear();
			mConfirm.Clear();

			if ( json.KeyIsValid( "common" ) )
			{
				SetGachaOddResult( ref mCommon, json[ "common" ], false );
			}
			if ( json.KeyIsValid( "confirm" ) )
			{
				SetGachaOddResult( ref mConfirm, json[ "confirm" ], true );
			}
			mCommon.Sort();
			mConfirm.Sort();
		}

		/// <summary>
		/// Fills one dataset. Pickup and normal unit lists come from the JSON, while category
		/// totals come from master data instead. isConfirm chooses the m_Confirm entries over
		/// m_Category, and items are read only under "normal".
		/// </summary>
		private static void SetGachaOddResult( ref CGachaProbabilityData dst, JsonNode src, bool isConfirm )
		{
			if ( src.KeyIsValid( "pickup" ) )
			{
				var pickup = src[ "pickup" ];
				if ( pickup.KeyIsValid( "character" ) )
				{
					SetGachaOddResult( ref dst.mPickupCharacters, pickup[ "character" ], getCharacterRarity );
				}
				if ( pickup.KeyIsValid( "fragment" ) )
				{
					SetGachaOddResult( ref dst.mPickupFragments, pickup[ "fragment" ], getFragmentRarity );
				}
			}
			if ( src.KeyIsValid( "normal" ) )
			{
				var normal = src[ "normal" ];
				if ( normal.KeyIsValid( "character" ) )
				{
					SetGachaOddResult( ref dst.mCharacters, normal[ "character" ], getCharacterRarity );
				}
				if ( normal.KeyIsValid( "fragment" ) )
				{
					SetGachaOddResult( ref dst.mFragments, normal[ "fragment" ], getFragmentRarity );
				}
				if ( normal.KeyIsValid( "item" ) )
				{
					SetGachaOddResult( ref dst.mItems, normal[ "item" ], getItemRarity );
				}
			}

			// Looked up by the static ID, so Init for the current dialog must have run before this
			// parse.
			var common = DGachaCommon.GetData( mGachaCommonID );
			if ( !isConfirm )
			{
				foreach ( var cat in common.m_Category )
				{
					SetCategoryRatio( ref dst, cat.m_sSelect, cat.m_pProbability );
				}
			}
			else
			{
				foreach ( var cat in common.m_Confirm )
				{
					SetCategoryRatio( ref dst, cat.m_sSelect, cat.m_pProbability );
				}
			}

			// Descending by rarity: ranks 1, 5, 3 become 5, 3, 1, so the rarest category appears
			// in the first table row.
			dst.mCategoryCharacterRatio.Sort( ( a, b ) => b.mRarity - a.mRarity );
			dst.mCategoryFragmentRatio.Sort( ( a, b ) => b.mRarity - a.mRarity );
			dst.mCategoryItemRatio.Sort( ( a, b ) => b.mRarity - a.mRarity );
		}


		/// <summary>
		/// Maps a master item's category code to a list and a rarity, then adds prob to that
		/// rarity's total. An empty ID or missing data returns early, and a code not listed in the
		/// switch adds nothing. Items only have ranks 1, 3 and 5.
		/// </summary>
		private static void SetCategoryRatio( ref CGachaProbabilityData dst, string gacha_common_item_id, float prob )
		{
			if ( string.IsNullOrEmpty( gacha_common_item_id ) )
			{
				return;
			}
			var item_list = DGachaCommonItem.GetData( gacha_common_item_id );
			if ( item_list == null )
			{
				return;
			}

			var category = item_list.m_sCategory;
			switch ( category )
			{
				case "cr1":
					AddRatio( ref dst.mCategoryCharacterRatio, 1, prob );
					break;
				case "cr2":
					AddRatio( ref dst.mCategoryCharacterRatio, 2, prob );
					break;
				case "cr3":
					AddRatio( ref dst.mCategoryCharacterRatio, 3, prob );
					break;
				case "cr4":
					AddRatio( ref dst.mCategoryCharacterRatio, 4, prob );
					break;
				case "cr5":
					AddRatio( ref dst.mCategoryCharacterRatio, 5, prob );
					break;
				case "fr1":
					AddRatio( ref dst.mCategoryFragmentRatio, 1, prob );
					break;
				case "fr2":
					AddRatio( ref dst.mCategoryFragmentRatio, 2, prob );
					break;
				case "fr3":
					AddRatio( ref dst.mCategoryFragmentRatio, 3, prob );
					break;
				case "fr4":
					AddRatio( ref dst.mCategoryFragmentRatio, 4, prob );
					break;
				case "fr5":
					AddRatio( ref dst.mCategoryFragmentRatio, 5, prob );
					break;
				case "ir1":
					AddRatio( ref dst.mCategoryItemRatio, 1, prob );
					break;
				case "ir3":
					AddRatio( ref dst.mCategoryItemRatio, 3, prob );
					break;
				case "ir5":
					AddRatio( ref dst.mCategoryItemRatio, 5, prob );
					break;
			}
		}
		/// <summary>
		/// Keeps at most one entry per rarity. If two master entries both map to rarity 5 with 0.01
		/// and 0.02, the result is a single entry with ratio 0.03.
		/// </summary>
		private static void AddRatio( ref List<CGachaProbabilityCategory> dst, int rarity, float prob )
		{
			var src = dst.Find( c => c.mRarity == rarity );
			if ( src != null )
			{
				src.mRatio += prob;
			}
			else
			{
				dst.Add( new CGachaProbabilityCategory()
				{
					mRarity = rarity,
					mRatio = prob,
				}
				);
			}
		}

		/// <summary>
		/// Appends and never clears, so it relies on the Clear calls in the public overload. A node
		/// that is not a list is ignored. "prob" is kept as the server's string and shown verbatim
		/// in Text_Ratio, while rarity is resolved now so Sort can order the units.
		/// </summary>
		private static void SetGachaOddResult( ref List<CGachaProbabilityUnit> dst, JsonNode src, Func<string, int> rarityGetter )
		{
			if ( !src.IsList() )
			{
				return;
			}

			for ( int i = 0; i < src.Count; ++i )
			{
				var data = new CGachaProbabilityUnit();
				data.mName = src[ i ][ "id" ].GetString();
				data.mRatio = src[ i ][ "prob" ].GetString();
				data.mRarity = rarityGetter( data.mName );
				dst.Add( data );
			}
		}

		/// <summary>
		/// Resolves the rank through the character, then its rarity record, and returns GetRank
		/// from that record.
		/// </summary>
		private static int getCharacterRarity( string id )
		{
			var c = DCharacter.GetData( id );
			return DCharacterRarity.GetData( c.m_sRarityID ).GetRank();
		}
		/// <summary>
		/// Same chain for fragments, which use the m_sRarity field.
		/// </summary>
		private static int getFragmentRarity( string id )
		{
			var c = DFragment.GetData( id );
			return DFragmentRarity.GetData( c.m_sRarity ).GetRank();
		}
		/// <summary>
		/// Same chain for items, through DItemSetting and DItemRarity.
		/// </summary>
		private static int getItemRarity( string id )
		{
			var c = DItemSetting.GetData( id );
			return DItemRarity.GetData( c.m_sRarityID ).GetRank();
		}


		//--------------------
		public static bool mIsRunning = false;

		//--------------------
		public static void Create( Transform root, CGachaMenu parent,
			string gacha_common_id,
			string gacha_group_id,
			Action onEnd = null )
		{
			// Only one dialog at a time. Start clears the flag just before destroying the object.
			if ( mIsRunning ) return;

			// The prefab is instantiated under root from the UI_Gacha asset bundle.
			var obj = CResource.LoadPrefab(
				"Window_Dialog_Info_Providing_Ratio.prefab",
				"Window_Dialog_Info_Providing_Ratio",
				root,
				SelbeDex.UtDefine.EAssetBundleType.UI_Gacha );

			// Init runs right away, before Unity calls Start on a later frame, so the IDs and
			// references are ready when Start sends its request.
			var processReal = obj.AddComponent<CGachaProbability>();
			processReal.Init( parent, gacha_common_id, gacha_group_id, onEnd );
		}

		//--------------------
		private void Init( CGachaMenu parent, string gacha_common_id, string gacha_group_id, Action onEnd )
		{
			mIsRunning = true;

			mParent = parent;
			mGachaCommonID = gacha_common_id;
			mGachaGroupID = gacha_group_id;
			// Paths must match the prefab hierarchy, and a missing node would make the later
			// member access fail.
			mContents = transform.Find( "window/Object_Prociding_Ratio/Scroll View/Viewport/Content" );
			mScrollRect = transform.Find( "window/Object_Prociding_Ratio/Scroll View" ).gameObject.GetComponent<ScrollRect>();
			// Both tabs start scrolled to the top for each new dialog.
			mScrollPosition[ 0 ] = 0;
			mScrollPosition[ 1 ] = 0;
			mOnEndCb = onEnd;

			// Added here so the fade in _ResetScroll affects only the list, not the window or its
			// buttons.
			mAlphaControl = mContents.gameObject.AddComponent<CanvasGroup>();
		}

		//--------------------
		IEnumerator Start()
		{
			// Set to true here and back to false after _SetupUI, so the whole loading phase falls
			// between the two calls.
			CBtnTapNg.Set( true );
			mOnEnd = false;

			//--待機
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );

			//--プロバビリティ取得
			CNetworkRequest.ReqApiGachaOdd( mGachaCommonID, mGachaGroupID );

			// The ratio panel stays hidden until the data wait below has finished.
			_HideUI();

			//--ボタン初期化
			mButtonControl = new CButtonCtr();
			// Buttons are registered against the rect of the parent Canvas.
			mButtonControl.Initialize( gameObject.transform.gameObject.GetComponentInParent<Canvas>().transform as RectTransform );

			//--in
			mAnimation = new CAnimation( GetComponent<Animator>(), false );
			mAnimation.SetInOut( i_InName: "com_window_dialog_act_blur_in",
				i_OutName: "com_window_dialog_act_blur_out" );
			mAnimation.PlayIn();

			// Waits for the request sent above. _SetupUI then reads whatever mCommon and mConfirm
			// hold at this point.
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );

			_SetupUI();

			CBtnTapNg.Set( false );

			//--終わるまで待つ.
			yield return new WaitUntil( () => mOnEnd );

			// PlayOut was started in _OnEnd, and waiting for it lets the closing animation finish
			// before the object is destroyed.
			yield return new WaitWhile( () => mAnimation.IsPlaying() );

			// Cleared before Destroy so a later Create call is allowed again.
			mIsRunning = false;
			Destroy( this.gameObject );
		}

		//--------------------
		private void Update()
		{
			// Runs while Start is still waiting on the network, before mButtonControl exists, so
			// the null-conditional calls are needed.
			mButtonControl?.Update();
			mParent?.mInput?.Update();
		}

		//--------------------
		void _OnEnd( CButton btn )
		{
			// The callback fires immediately, while the out-animation plays and before the object
			// is destroyed.
			CSound.PlaySE( 10000, false );
			mAnimation.PlayOut();

			mOnEnd = true;
			mOnEndCb?.Invoke();
		}

		//--------------------
		void _OnTab( CButton btn )
		{
			// Stores the Y position of the tab being left, flips the tab, rebuilds the rows, and
			// then restores the saved Y position of the new tab.
			CSound.PlaySE( 10002, false );

			//--共通 currentY
			//--抽選 currentY
			var content = ( mContents as RectTransform );
			if ( mIsCommon )
			{
				mScrollPosition[ 0 ] = content.anchoredPosition3D.y;
			}
			else
			{
				mScrollPosition[ 1 ] = content.anchoredPosition3D.y;
			}

			//--タブ切り替え
			mIsCommon = !mIsCommon;


			//--リスト対応
			_SetupList();

			// Forces a vertical layout pass after rows were added or hidden.
			mScrollRect.SetLayoutVertical();
			StartCoroutine( _ResetScroll() );
		}

		private IEnumerator _ResetScroll()
		{
			// The list stays invisible for one frame so the old scroll position is not seen on the
			// new rows.
			mAlphaControl.alpha = 0;
			// Waiting until the end of the frame lets layout run on the rebuilt list before the
			// saved position is applied.
			yield return new WaitForEndOfFrame();

			var content = ( mContents as RectTransform );
			if ( mIsCommon )
			{
				content.anchoredPosition3D = new Vector3( 0, mScrollPosition[ 0 ], 0 );
			}
			else
			{
				content.anchoredPosition3D = new Vector3( 0, mScrollPosition[ 1 ], 0 );
			}

			mAlphaControl.alpha = 1;
		}

		//--UIの初期化
		private void _HideUI()
		{
			// Hides the whole ratio panel, tab bar included, until data is available.
			transform.Find( "window/Object_Prociding_Ratio" ).gameObject.SetActive( false );
		}
		private void _SetupUI()
		{
			transform.Find( "window/Object_Prociding_Ratio" ).gameObject.SetActive( true );
			mIsCommon = true;

			//--全ボタン登録
			//--OKボタン
			var buttonGroup = transform.Find( "window/Btn_Ok" );
			// OK closes the dialog through _OnEnd.
			mButtonControl.AddButton( "ok", buttonGroup.gameObject, _OnEnd );

			//--タブボタン
			//--タブボタンがなければ、隠す.
			if ( mConfirm.Count == 0 )
			{
				// With no confirm data there is nothing to switch to, so the tab bar is hidden and
				// mTabGroup stays null.
				transform.Find( "window/Object_Prociding_Ratio/Tab_Type_Category" ).gameObject.SetActive( false );
			}
			else
			{
				//--タブボタン
				mTabGroup = new CButton[ 2 ];

				//--共通
				var obj = transform.Find( "window/Object_Prociding_Ratio/Tab_Type_Category/Tab_Normal" ).gameObject;
				// Both tabs share the "tab" name and the _OnTab handler. _OnTab only toggles, so
				// pressing either tab switches to the other dataset.
				mTabGroup[ 0 ] = mButtonControl.AddButton( "tab", obj, _OnTab );
				mTabGroup[ 0 ].SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );

				//--抽選
				obj = transform.Find( "window/Object_Prociding_Ratio/Tab_Type_Category/Tab_Confirm" ).gameObject;
				mTabGroup[ 1 ] = mButtonControl.AddButton( "tab", obj, _OnTab );
				mTabGroup[ 1 ].SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );

				//--文言の設定.
				var data = DGachaCommon.GetData( mGachaCommonID );
				// Any exception while setting labels is swallowed, which leaves the tab text as it
				// was in the prefab.
				try
				{
					var texts = mTabGroup[ 0 ].m_GameObj.GetComponentsInChildren<TMP_Text>( true );
					foreach ( var text in texts )
					{
						// The length checks give an empty label when the master data has fewer
						// than one or two tab texts.
						text.text = data.m_sTabText.Length > 0 ? data.m_sTabText[ 0 ] : "";
					}
					texts = mTabGroup[ 1 ].m_GameObj.GetComponentsInChildren<TMP_Text>( true );
					foreach ( var text in texts )
					{
						text.text = data.m_sTabText.Length > 1 ? data.m_sTabText[ 1 ] : "";
					}
				}
				catch ( Exception )
				{
					//--何もしない
				}
			}

			_SetupList();

		}

		private void _SetupList()
		{
			// Keeps the switch visuals of the two tabs opposite to each other before the rows are
			// rebuilt.
			if ( mConfirm.Count > 0 )
			{
				mTabGroup[ 0 ].SetSwitch( mIsCommon );
				mTabGroup[ 1 ].SetSwitch( !mIsCommon );
			}

			_SetupList( mIsCommon ? mCommon : mConfirm );
		}

		/// <summary>
		/// Uses content children by index: 0 is the heading, 1 the two-column category table, 2 the
		/// single-column table, 3 and 4 the pickup character header and rows, 5 and 6 pickup
		/// fragments, 7 and 8 normal characters, 9 and 10 normal fragments, 11 and 12 the notes.
		/// The prefab's child order must match this.
		/// </summary>
		private void _SetupList( CGachaProbabilityData probData )
		{
			//--カテゴリ別提供割合.
			var mObjectProvidingRatioAll = mContents.GetChild( 0 );
			// Both lists empty hides both tables. If only one list has data, the single table is
			// used with a column label. If both have data, the two-column table is used.
			if ( probData.mCategoryCharacterRatio.Count == 0 && probData.mCategoryFragmentRatio.Count == 0 )
			{
				mContents.GetChild( 1 ).gameObject.SetActive( false );
				mContents.GetChild( 2 ).gameObject.SetActive( false );
			}
			else if ( probData.mCategoryFragmentRatio.Count == 0 )
			{
				mContents.GetChild( 1 ).gameObject.SetActive( false );
				mContents.GetChild( 2 ).gameObject.SetActive( true );
				_SetupCategorySingle( mContents.GetChild( 2 ), "キャラクター", probData.mCategoryCharacterRatio );
			}
			else if ( probData.mCategoryCharacterRatio.Count == 0 )
			{
				mContents.GetChild( 1 ).gameObject.SetActive( false );
				mContents.GetChild( 2 ).gameObject.SetActive( true );
				_SetupCategorySingle( mContents.GetChild( 2 ), "フラグメント", probData.mCategoryFragmentRatio );
			}
			else
			{
				mContents.GetChild( 1 ).gameObject.SetActive( true );
				mContents.GetChild( 2 ).gameObject.SetActive( false );
				_SetupCategory( mContents.GetChild( 1 ), probData.mCategoryCharacterRatio, probData.mCategoryFragmentRatio );
			}

			var mText_KindPickUpType = mObjectProvidingRatioAll.Find( "Text_Ratio_Category" );
			// The heading text is rewritten on every rebuild.
			mText_KindPickUpType.gameObject.GetComponent<TMP_Text>().text = "レアリティ別提供割合";

			//---------------- PickUp ----------------
			//--キャラクター
			var head_chara_pickup = mContents.GetChild( 3 );
			var point_chara_pickup = mContents.GetChild( 4 );

			//--フラグメント
			var head_fragment_pickup = mContents.GetChild( 5 );
			var point_fragment_pickup = mContents.GetChild( 6 );

			//--枠外提供PickUp
			if ( probData.mPickupCharacters.Count > 0 )
			{
				head_chara_pickup?.gameObject.SetActive( true );
				point_chara_pickup?.gameObject.SetActive( true );
				_SetupProbabilityCharacter( point_chara_pickup, probData.mPickupCharacters );
			}
			else
			{
				head_chara_pickup?.gameObject.SetActive( false );
				point_chara_pickup?.gameObject.SetActive( false );
			}

			if ( probData.mPickupFragments.Count > 0 )
			{
				head_fragment_pickup?.gameObject.SetActive( true );
				point_fragment_pickup?.gameObject.SetActive( true );
				_SetupProbabilityFragment( point_fragment_pickup, probData.mPickupFragments );
			}
			else
			{
				head_fragment_pickup?.gameObject.SetActive( false );
				point_fragment_pickup?.gameObject.SetActive( false );
			}

			//---------------- 通常 ----------------
			//--キャラクター
			var head_chara_normal = mContents.GetChild( 7 );
			var point_chara_normal = mContents.GetChild( 8 );

			//--フラグメント
			var head_fragment_normal = mContents.GetChild( 9 );
			var point_fragment_normal = mContents.GetChild( 10 );

			//--枠外提供Normal
			if ( probData.mCharacters.Count > 0 )
			{
				head_chara_normal?.gameObject.SetActive( true );
				point_chara_normal?.gameObject.SetActive( true );
				_SetupProbabilityCharacter( point_chara_normal, probData.mCharacters );
			}
			else
			{
				head_chara_normal?.gameObject.SetActive( false );
				point_chara_normal?.gameObject.SetActive( false );
			}
			if ( probData.mFragments.Count > 0 )
			{
				head_fragment_normal?.gameObject.SetActive( true );
				point_fragment_normal?.gameObject.SetActive( true );
				_SetupProbabilityFragment( point_fragment_normal, probData.mFragments );
			}
			else
			{
				head_fragment_normal?.gameObject.SetActive( false );
				point_fragment_normal?.gameObject.SetActive( false );
			}

			//--注意事項.
			var head_item = mContents.GetChild( 11 );
			var point_item = mContents.GetChild( 12 );
			// The notes are refreshed on every rebuild from the current common ID.
			_SetupNotification( point_item );
		}

		//--------------------
		private void _SetupProbabilityCharacter( Transform root, List<CGachaProbabilityUnit> units )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			//--差分だけオブジェクトを増やす.
			var diff = units.Count - ( root.childCount - 1 );
			for ( int i = 0; i < diff; ++i )
			{
				var _ = GameObject.Instantiate( root.GetChild( 1 ).gameObject, root );
			}

			//--セットアップ.
			for ( int j = 0; j < units.Count; ++j )
			{
				var child = root.GetChild( j + 1 );
				child.gameObject.SetActive( true );

				var cha_data = DCharacter.GetData( units[ j ].mName );
				// If a character ID is not found, its row still becomes active but keeps its
				// earlier text.
				if ( cha_data != null )
				{
					var cha_rarity = DCharacterRarity.GetData( cha_data.m_sRarityID );
					child.Find( "Text_Rare" ).gameObject.GetComponent<TMP_Text>().text = cha_rarity.m_sRarity;

					// The display name comes from the first character-setting ID.
					var cha_chara = DCharacterSetting.GetData( cha_data.m_sCharaSetID[ 0 ] );
					child.Find( "Text_Name" ).gameObject.GetComponent<TMP_Text>().text = cha_chara.m_sName;

					var cha_type = DCharacterType.GetData( cha_data.m_sTypeID );
					child.Find( "Text_Type" ).gameObject.GetComponent<TMP_Text>().text = cha_type.m_sTypeName;

					child.Find( "Text_Ratio" ).gameObject.GetComponent<TMP_Text>().text = units[ j ].mRatio;

					// Even rows have no base. Odd rows use Base_Color_1, except the last row,
					// which uses Base_Color_2. With 4 units, row 1 gets color 1 and row 3 gets
					// color 2.
					if ( ( j & 0x01 ) == 0 )
					{
						child.Find( "Base_Color_1" ).gameObject.SetActive( false );
						child.Find( "Base_Color_2" ).gameObject.SetActive( false );
					}
					else
					{
						child.Find( "Base_Color_1" ).gameObject.SetActive( j != ( units.Count - 1 ) );
						child.Find( "Base_Color_2" ).gameObject.SetActive( j == ( units.Count - 1 ) );
					}
				}
			}

			//--余りは非表示
			for ( int j = 1 + units.Count; j < root.childCount; ++j )
			{
				// Hides rows left over from a longer list, for example after a tab switch to a
				// shorter dataset.
				root.GetChild( j ).gameObject.SetActive( false );
			}
		}
		//--------------------
		private void _SetupProbabilityFragment( Transform root, List<CGachaProbabilityUnit> units )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			//--差分だけオブジェクトを増やす.
			var diff = units.Count - ( root.childCount - 1 );
			for ( int i = 0; i < diff; ++i )
			{
				var _ = GameObject.Instantiate( root.GetChild( 1 ).gameObject, root );
			}

			//--セットアップ.
			for ( int j = 0; j < units.Count; ++j )
			{
				var child = root.GetChild( j + 1 );
				child.gameObject.SetActive( true );

				var cha_data = DFragment.GetData( units[ j ].mName );
				var cha_rarity = DFragmentRarity.GetData( cha_data.m_sRarity );
				child.Find( "Text_Rare" ).gameObject.GetComponent<TMP_Text>().text = cha_rarity.m_sRarityName;

				child.Find( "Text_Name" ).gameObject.GetComponent<TMP_Text>().text = cha_data.m_sName;
				child.Find( "Text_Ratio" ).gameObject.GetComponent<TMP_Text>().text = units[ j ].mRatio;
				if ( ( j & 0x01 ) == 0 )
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( false );
					child.Find( "Base_Color_2" ).gameObject.SetActive( false );
				}
				else
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( j != ( units.Count - 1 ) );
					child.Find( "Base_Color_2" ).gameObject.SetActive( j == ( units.Count - 1 ) );
				}
			}

			//--余りは非表示
			for ( int j = 1 + units.Count; j < root.childCount; ++j )
			{
				root.GetChild( j ).gameObject.SetActive( false );
			}
		}
		//--------------------
		private void _SetupProbabilityItem( Transform root, List<CGachaProbabilityUnit> units )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			//--差分だけオブジェクトを増やす.
			var diff = units.Count - ( root.childCount - 1 );
			for ( int i = 0; i < diff; ++i )
			{
				var _ = GameObject.Instantiate( root.GetChild( 1 ).gameObject, root );
			}
			// Indexed by GetRank, and only indexes 1, 3 and 5 have text, matching the ir1, ir3 and
			// ir5 category codes.
			var item_rarity_name_jp = new String[] { "", "銅", "", "銀", "", "金" };

			//--セットアップ.
			for ( int j = 0; j < units.Count; ++j )
			{
				var child = root.GetChild( j + 1 );
				child.gameObject.SetActive( true );

				var item_data = DItemSetting.GetData( units[ j ].mName );
				var item_rarity = DItemRarity.GetData( item_data.m_sRarityID );
				child.Find( "Text_Rare" ).gameObject.GetComponent<TMP_Text>().text = item_rarity_name_jp[ item_rarity.GetRank() ];

				child.Find( "Text_Name" ).gameObject.GetComponent<TMP_Text>().text = item_data.m_sName;
				child.Find( "Text_Ratio" ).gameObject.GetComponent<TMP_Text>().text = units[ j ].mRatio;
				if ( ( j & 0x01 ) == 0 )
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( false );
					child.Find( "Base_Color_2" ).gameObject.SetActive( false );
				}
				else
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( j != ( units.Count - 1 ) );
					child.Find( "Base_Color_2" ).gameObject.SetActive( j == ( units.Count - 1 ) );
				}
			}

			//--余りは非表示
			for ( int j = 1 + units.Count; j < root.childCount; ++j )
			{
				root.GetChild( j ).gameObject.SetActive( false );
			}
		}

		//--------------------
		private void _SetupCategory( Transform root, List<CGachaProbabilityCategory> chara, List<CGachaProbabilityCategory> fragment )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			//--差分だけオブジェクトを増やす.
			var max = Math.Max( chara.Count, fragment.Count );
			var diff = max - ( root.childCount - 1 );
			for ( int i = 0; i < diff; ++i )
			{
				var _ = GameObject.Instantiate( root.GetChild( 1 ).gameObject, root );
			}

			for ( int j = 0; j < max; ++j )
			{
				var child = root.GetChild( j + 1 );
				child.gameObject.SetActive( true );

				//--キャラクター
				if ( chara.Count > j )
				{
					// The star count equals the rarity. The ratio is a fraction shown as a
					// percentage with one decimal, so 0.035 becomes "3.5%".
					child.Find( "Text_Rare_Chara" ).gameObject.GetComponent<TMP_Text>().text = new string( '★', chara[ j ].mRarity );
					child.Find( "Text_Ratio_Chara" ).gameObject.GetComponent<TMP_Text>().text = string.Format( "{0:F1}%", chara[ j ].mRatio * 100.0 );
				}
				else
				{
					child.Find( "Text_Rare_Chara" ).gameObject.GetComponent<TMP_Text>().text = "";
					child.Find( "Text_Ratio_Chara" ).gameObject.GetComponent<TMP_Text>().text = "";
				}

				//--フラグメント
				if ( fragment.Count > j )
				{
					child.Find( "Text_Rare_Fragment" ).gameObject.GetComponent<TMP_Text>().text = new string( '★', fragment[ j ].mRarity );
					child.Find( "Text_Ratio_Fragment" ).gameObject.GetComponent<TMP_Text>().text = string.Format( "{0:F1}%", fragment[ j ].mRatio * 100.0 );
				}
				else
				{
					child.Find( "Text_Rare_Fragment" ).gameObject.GetComponent<TMP_Text>().text = "";
					child.Find( "Text_Ratio_Fragment" ).gameObject.GetComponent<TMP_Text>().text = "";
				}

				//--共通.
				if ( ( j & 0x01 ) == 0 )
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( false );
					child.Find( "Base_Color_2" ).gameObject.SetActive( false );
				}
				else
				{
					// Striping uses max, so the last shared row gets Base_Color_2.
					child.Find( "Base_Color_1" ).gameObject.SetActive( j != ( max - 1 ) );
					child.Find( "Base_Color_2" ).gameObject.SetActive( j == ( max - 1 ) );
				}
			}

			//--余りは非表示
			for ( int j = 1 + max; j < root.childCount; ++j )
			{
				root.GetChild( j ).gameObject.SetActive( false );
			}

		}
		//--------------------
		private void _SetupCategorySingle( Transform root, String columnName, List<CGachaProbabilityCategory> data )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			// The column label sits in the first child of the header row.
			root.GetChild( 0 ).GetChild( 0 ).gameObject.GetComponent<TMP_Text>().text = columnName;

			//--差分だけオブジェクトを増やす.
			var diff = data.Count - ( root.childCount - 1 );
			for ( int i = 0; i < diff; ++i )
			{
				var _ = GameObject.Instantiate( root.GetChild( 1 ).gameObject, root );
			}

			for ( int j = 0; j < data.Count; ++j )
			{
				var child = root.GetChild( j + 1 );
				child.gameObject.SetActive( true );

				//--単独
				child.Find( "Text_Rare" ).gameObject.GetComponent<TMP_Text>().text = new string( '★', data[ j ].mRarity );
				child.Find( "Text_Ratio" ).gameObject.GetComponent<TMP_Text>().text = string.Format( "{0:F1}%", data[ j ].mRatio * 100.0 );
				if ( ( j & 0x01 ) == 0 )
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( false );
					child.Find( "Base_Color_2" ).gameObject.SetActive( false );
				}
				else
				{
					child.Find( "Base_Color_1" ).gameObject.SetActive( j != ( data.Count - 1 ) );
					child.Find( "Base_Color_2" ).gameObject.SetActive( j == ( data.Count - 1 ) );
				}
			}

			//--余りは非表示
			for ( int j = 1 + data.Count; j < root.childCount; ++j )
			{
				root.GetChild( j ).gameObject.SetActive( false );
			}

		}

		//--------------------
		private void _SetupNotification( Transform root )
		{
			//--無い場合は何もしない
			if ( root == null )
			{
				return;
			}

			// Any exception while reading the caution text leaves it empty, so the notes field is
			// cleared rather than showing stale text.
			var data = DGachaCommon.GetData( mGachaCommonID );
			var caution = "";
			try
			{
				caution = DGachaCautionText.GetData( data.m_sCautionText ).m_sCautionText;
			}
			catch ( Exception )
			{
				//--何もしない
			}
			root.gameObject.GetComponent<TMP_Text>().text = caution;
		}
	}
}
