/*
 * Drives the home mission screen: it loads the mission layout, builds mMissions from the static
 * server response, and lets the player browse mission groups and claim their rewards. Update runs
 * a Sequence state machine: button handlers only act in Idle, then move to NetworkConnect after
 * sending a receive request, and later states show completion and confirm dialogs before
 * _SetupMissionResponse rebuilds the screen. _SetupMissionResponse turns the JSON into
 * MissionContent and Reward objects, sorts them, creates category buttons and list rows, and picks
 * a group. _SetupMission then fills either the list or the panel layout for that group. An
 * optional tutorial path runs through the same states, driven by mTutorlaiProgress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Title;
using Galvarex.Adv;
using SelbeDex.Json;

namespace Galvarex.Home
{
	public class CMission : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Keys registered with mButtonController; _OnButton compares button.m_Key against these to
		/// choose its branch.
		/// </summary>
		private const string BackButtonKey = "BackButton";
		private const string TakeAllRewardsKey = "TakeAllRewards";
		private const string DetailKey = "Detail";
		private const string CompleteKey = "Complete";

		/// <summary>
		/// System message IDs looked up through DSystemMessage for the completion reward button
		/// label: the first while the reward is ready or not yet reached, the second once the group
		/// is received.
		/// </summary>
		private const string SysMesCompRewardReady = "M0003_03";
		private const string SysMesCompRewardDone = "M0003_04";

		/// <summary>
		/// Guide shown automatically on first boot outside the tutorial, and again from the guide
		/// button.
		/// </summary>
		private const string GuideID = "guide_mission";
		/// <summary>
		/// Registered with the server when the tutorial reaches the confirm step, or when the
		/// tutorial finds no reward it can obtain.
		/// </summary>
		private const string TutorialCheckID = "tutorial_mission";
		private const string TutorialMessageID1 = "tutorial_0602";
		private const string TutorialMessageID2 = "tutorial_0603";
		private const string TutorialMessageID3 = "tutorial_0604";

		//状態
		private int mSelectedMission;

		//参照
		[SerializeField] private Transform mDialog;
		/// <summary>
		/// Root canvas of the home scene; it is hidden while the fragment detail sub mode is open
		/// and shown again when that mode ends.
		/// </summary>
		private RectTransform mCanvasBase;

		private RectTransform mObject_Mission;//ミッション画面
		private Animator mAnimator;

		/// <summary>
		/// One button per entry of mMissions, in the same order, so a button's int parameter is an
		/// index into mMissions.
		/// </summary>
		private CButton[] mMissionCategoryButtons;
		public CButtonCtr mButtonController;
		public CButtonCtr mCategoryButtonController;

		/// <summary>
		/// Cast to int for the Animator "Mode" parameter, so Regular sends 0 and Panel sends 1.
		/// </summary>
		public enum Mode
		{
			Regular, Panel
		}
		/// <summary>
		/// Mirrors the mode of the selected group; _SetupMission sets it on every switch.
		/// </summary>
		public Mode mMissionMode = Mode.Regular;

		private CButton mTakeAllRewardButton;
		private CButton mInformationButton;
		private CButton mTakeCompleteRewardButton;
		private TMP_Text[] mTakeCompleteRewardButtonStrings;
		/// <summary>
		/// Set only by the claim handlers; it tells the NetworkConnect state whether to play the
		/// completion animation before the confirm dialog.
		/// </summary>
		private bool mIsCompleteReward; //完了報酬受け取り時にtrue

		/// <summary>
		/// Current alpha of the category scroll bar handle, kept in the 0 to 1 range by Update.
		/// </summary>
		private float mScrollBarAlpha;
		private ScrollRect mScrollRect;
		private Image mScrollBar;
		/// <summary>
		/// Time.time of the last scroll movement; Update brightens the handle for 0.5 seconds after
		/// it.
		/// </summary>
		private float mScrollChangeTime;

		//シーンシーケンス
		private enum Sequence
		{
			/// <summary>
			/// Idle is the only state that has no case in Update, so it falls into default, which
			/// is the only place where button controllers are updated.
			/// </summary>
			Idle,
			FirstRequest,
			Recover,
			NetworkConnect,
			Confirm,
			Complete,

			TutorialMes1,
			TutorialConfirm,
			TutorialMes2,
			TutorialPanelInfo,
			TutorialError,
		}
		/// <summary>
		/// Current step of the screen; each claim, confirm and tutorial step advances it, and every
		/// handler returns early unless it is Idle.
		/// </summary>
		private Sequence mSequence;
		private CMissionConfirmDialog mMissionConfirmDialog;
		/// <summary>
		/// Rewards claimed by the current request, handed to CMissionConfirmDialog and cleared when
		/// the request fails.
		/// </summary>
		private List<Reward> mTakenRewards;
		private TMP_Text mMissionTitle;

		public CItemDetailWindow mItemDetailWindow;
		private CMissionInformationPopup mMissionInfoWindow;
		private CMissionComplete mMissionComplete;
		private CButton mReturnButton;

		/// <summary>
		/// Tutorial steps, advanced by Update alongside the matching Sequence values; Error sends
		/// the screen back to the title once networking is idle.
		/// </summary>
		public enum TutorialProgress
		{
			Mes1,
			Obtain,
			Confirm,
			Mes2,
			PanelInfo,
			Return,
			End,
			Error,
		}

		private CTutorialCursor mTutorialCursor;
		/// <summary>
		/// Sprite used in place of a mission image when master data gives no image name.
		/// </summary>
		private Sprite mTransparancySprite;

		/// <summary>
		/// Starts at End, so tutorial branches stay inactive unless Start moves it to Mes1.
		/// </summary>
		public TutorialProgress mTutorlaiProgress = TutorialProgress.End;
		public bool mIsTutorial;

		//----------------------------------------------

		//ミッションシーン移動
		public static void SceneSetting( string firstViewMission = "" )
		{
			// Stores the group to open in a static field, because the instance does not exist yet;
			// it is read in the FirstRequest state.
			mFirstViewMission = firstViewMission;
			CHomeMode.SetNextMode( CHomeMode.EMode.Mission, WaitNetworkRequest );
		}

		public static void SetResponse( JsonNode json )
		{
			// Stores the mission list JSON in a static field that every rebuild in
			// _SetupMissionResponse reads.
			mNetworkResponse = json;
		}

		//初心見習い1-7がクリアされているか確認
		public static bool CheckReponseBeginner1_7()
		{
			// Returns false when no list is stored; otherwise it searches the beginner_panel_01
			// group for mission bp1_07 and returns its cleared flag. For example, cleared set to
			// false gives false.
			if( mNetworkResponse != null && mNetworkResponse.KeyIsValid("mission_list") && mNetworkResponse["mission_list"].IsList() )
			{
				JsonNode missions = mNetworkResponse["mission_list"];
				for( int i=0;i<missions.Count;i++ )
				{
					JsonNode mission = missions[i];
					if( mission["mission_group"].GetString() != "beginner_panel_01" )
					{
						continue;
					}
					JsonNode rewards = mission["mission"];
					for( int j=0;j<rewards.Count;j++ )
					{
						JsonNode reward = rewards[j];
						if( reward["mission_id"].GetString() != "bp1_07" )
						{
							continue;
						}
						return reward["cleared"].GetBool();
					}
				}

				// Reached when the list exists but the group or that mission is absent, which
				// counts as cleared.
				return true;
			}

			return false;
		}

		public static IEnumerator WaitNetworkRequest( CHomeMode.CParamater p )
		{
			// Waits for any request already in flight before sending the mission list request,
			// then waits again so the mode change only finishes once the list request has
			// finished.
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );
			CNetworkRequest.ReqApiMissionList();
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );
		}

		//ミッション情報
		private List<MissionContent> mMissions = new List<MissionContent>();
		/// <summary>
		/// -1 means no voice is playing; _PlayVoice and OnDestroy test it before stopping a voice.
		/// </summary>
		private long mVoiceHandle = -1;

		/// <summary>
		/// インスタンス生成前にオブジェクトを取得しておく必要のある変数とか
		/// 再帰呼び出しで復帰するためにSequence中に変数の変更があったらここに保持しておく
		/// </summary>
		private string mRecoverMissionID = "";

		/// <summary>
		/// Group ID to open first; an empty or unknown ID falls back to the first released group.
		/// </summary>
		private static string mFirstViewMission = "";
		/// <summary>
		/// Last mission list response, shared across instances; null leaves the screen with no
		/// groups.
		/// </summary>
		private static JsonNode mNetworkResponse = null;

		protected void Start()
		{
			// A 1x1 sprite from Texture2D.blackTexture, assigned wherever a mission image name is
			// empty.
			mTransparancySprite = Sprite.Create( Texture2D.blackTexture, new Rect( 0.0f, 0.0f, 1, 1 ), new Vector2( 0, 0 ) );

			CheckOpenAssetBundle( "mission_images.arc" );

			CGameVoice.StopAll();

			mIsTutorial = false;
			if( mIsTutorial )
			{
				mTutorlaiProgress = TutorialProgress.Mes1;
			}
			CCanvasOrder.SetPriority( mDialog, CCanvasOrder.EPriority.NetworkDebug );
			// Update keeps the screen faded out in FirstRequest until the list request started by
			// WaitNetworkRequest has finished.
			mSequence = Sequence.FirstRequest;

			mCanvasBase = GameObject.Find( "Canvas_Base" ).transform as RectTransform;
			GameObject obj_Mission = SelbeDex.CResource.LoadPrefab( "Object_Mission.prefab", "Object_Mission", mCanvasBase.Find( "SafeArea" ), SelbeDex.UtDefine.EAssetBundleType.UI_Mission );
			mObject_Mission = obj_Mission.transform as RectTransform;

			// ミッション画面のメニューボタンは非表示にする
			mObject_Mission.Find("Header_Title_Mission_v/Btn_Menu").gameObject.SetActive(false);

			mAnimator = mObject_Mission.gameObject.GetComponent<Animator>();

			mSelectedMission = 0;

			mButtonController = new CButtonCtr();
			mButtonController.Initialize( mCanvasBase );
			// The Android back key is bound only outside the tutorial, so there the on-screen
			// button is the only way back.
			mReturnButton = mButtonController.AddButton( BackButtonKey,
				mObject_Mission.Find( "Header_Title_Mission_v/Btn_Back_Horizontal" ).gameObject, _OnBack );
			if( !mIsTutorial )
			{
				mReturnButton?.SetAndroidBackKey( () => _OnBack( null ) );
			}

			mCategoryButtonController = new CButtonCtr();
			mCategoryButtonController.Initialize( mCanvasBase );

			//共通ボタン
			mButtonController.AddButton( "Guide", mObject_Mission.Find( "Header_Title_Mission_v/Title/Btn_Guide" ).gameObject, _OnGuide );
			// Each of these buttons is switched on or off by _SetupPanelMission and
			// _SetupListMission, depending on the selected group.
			mTakeAllRewardButton = mButtonController.AddButton( TakeAllRewardsKey, mObject_Mission.Find( "Header_Title_Mission_v/Btn_AllGet" ).gameObject, _OnTakeAllRewards );
			mInformationButton = mButtonController.AddButton( DetailKey, mObject_Mission.Find( "Header_Title_Mission_v/Btn_Information" ).gameObject, _OnButton );
			mTakeCompleteRewardButton = mButtonController.AddButton( CompleteKey, mObject_Mission.Find( "Header_Title_Mission_v/Btn_Complete" ).gameObject, _OnTakeCompleteReward );

			mMissionTitle = mCanvasBase.Find( "SafeArea/Object_Mission/Header_Title_Mission_v/Title/Txt_Title" ).gameObject.GetComponent<TMP_Text>();
			// Inactive children are included so that every label under the completion button is
			// updated, whichever one is shown.
			mTakeCompleteRewardButtonStrings = mTakeCompleteRewardButton.m_GameObj.GetComponentsInChildren<TMP_Text>( true );

			// ウインドウ周りの設定
			CCanvasOrder.SetPriority( mDialog, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );

			// Moving the popup under mDialog's SafeArea puts it under the canvas whose priority
			// was just set.
			mMissionInfoWindow = mCanvasBase.Find( "SafeArea/Object_Mission/Window_Dialog_Mission_Information" ).gameObject.AddComponent<CMissionInformationPopup>();
			mMissionInfoWindow.gameObject.transform.SetParent( mDialog.Find( "SafeArea" ) );

			mCanvasBase.Find( "SafeArea/Object_Mission/Confirm" ).SetParent( mDialog.Find( "SafeArea" ) );

			// ButtonDown時の性能削減のために SetParent より後に行うこと
			mItemDetailWindow = mCanvasBase.Find( "SafeArea/Object_Mission/Window_Dialg_Item_Detail" ).gameObject.AddComponent<CItemDetailWindow>();
			mItemDetailWindow.gameObject.transform.SetParent( mDialog.Find( "SafeArea" ) );

			//スクロールバーの取得と設定
			mScrollRect = mObject_Mission.Find( "Btn_Mission_Category/Scroll View" ).gameObject.GetComponent<ScrollRect>();
			mScrollBar = mObject_Mission.Find( "Btn_Mission_Category/Scroll View/Scrollbar Vertical/Sliding Area/Handle" ).gameObject.GetComponent<Image>();
			mScrollRect.onValueChanged.AddListener( _OnScrollChange );
			// Starting five seconds in the past makes Update fade the handle instead of flashing
			// it on the first frames.
			mScrollChangeTime = Time.time - 5.0f;

			if( !mIsTutorial && CGuideWindow.IsFirstBoot( GuideID ) )
			{
				//ガイドスキップチェック
				CGuideWindow.Create( GuideID, null );
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Stops the last mission voice, so it does not keep playing after the screen is
			// destroyed.
			if( mVoiceHandle != -1 )
			{
				CGameVoice.Stop( mVoiceHandle );
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Each state except Idle waits for its own end condition: networking idle, a dialog
			// finished, or CAdv no longer playing. It then moves to the next state.
			switch( mSequence )
			{
			default:
				//ボタン反応
				mCategoryButtonController.Update();
				mButtonController.Update();
				break;

			// Runs once the receive request ends. On success it chooses the completion animation,
			// the tutorial registration or the plain confirm dialog. On error it reloads the list
			// and recovers.
			case Sequence.NetworkConnect:
				if( !CNetworkRequest.isStatusConnecting )
				{
					if( !CNetworkRequest.isStatusError )
					{
						// Completion rewards first play CMissionComplete, whose callback plays the
						// group's voice with the _sys13_001 suffix; Complete then opens the
						// confirm dialog.
						if( mIsCompleteReward )
						{
							CNetworkRequest.ReqApiPlayerGets( true );
							mMissionComplete = CMissionComplete.Create( mDialog.Find( "SafeArea" ), () => _PlayVoice( mMissions[mSelectedMission].mMissionGroup, "_sys13_001" ) );
							mSequence = Sequence.Complete;
						}
						else if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Obtain )
						{
							CNetworkRequest.ReqApiTutorialRegister( TutorialCheckID );
							mSequence = Sequence.TutorialConfirm;
							mTutorlaiProgress = TutorialProgress.Confirm;
						}
						else
						{
							CNetworkRequest.ReqApiPlayerGets( true );
							mMissionConfirmDialog = CMissionConfirmDialog.Create( mTakenRewards, mDialog.Find( "SafeArea/Confirm" ), this );
							mSequence = Sequence.Confirm;
						}
					}
					else
					{
						// The mObtained flags set before the request are dropped, because Recover
						// rebuilds every Reward from the reloaded list.
						mTakenRewards.Clear();
						CNetworkRequest.ReqApiMissionList();

						mSequence = Sequence.Recover;
						mRecoverMissionID = "";
						// Indexing fails when mMissions is empty or nothing is selected; the empty
						// ID then makes Recover fall back to the first released group.
						try
						{
							mRecoverMissionID = mMissions[mSelectedMission].mMissionGroup.m_sID;
						}
						catch( Exception )
						{ }
					}
				}
				break;

			// Waits until both the player data request and the completion animation have finished
			// before showing the reward confirm dialog.
			case Sequence.Complete:
				if( !CNetworkRequest.isStatusConnecting )
				{
					if( mMissionComplete.IsEnd() )
					{
						Destroy( mMissionComplete.gameObject );
						mMissionConfirmDialog = CMissionConfirmDialog.Create( mTakenRewards, mDialog.Find( "SafeArea/Confirm" ), this );
						mSequence = Sequence.Confirm;
					}
				}
				break;


			// When the dialog closes, the screen is rebuilt while the same group stays selected,
			// which refreshes the badges and buttons after the claim.
			case Sequence.Confirm:
				if( !CNetworkRequest.isStatusConnecting )
				{
					if( mMissionConfirmDialog.IsEnd() )
					{
						string missionID = mMissions[mSelectedMission].mMissionGroup.m_sID;
						if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Confirm )
						{
							// In the tutorial's confirm step the rebuild opens beginner_panel_01,
							// whatever group was selected.
							missionID = "beginner_panel_01";
						}
						_SetupMissionResponse( missionID );
						Destroy( mMissionConfirmDialog.gameObject );
						mMissionConfirmDialog = null;

						// The tutorial then points a cursor at the back button, with the arrow and
						// clicks off until the second message ends.
						if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Confirm )
						{
							mTutorlaiProgress = TutorialProgress.Mes2;
							mTutorialCursor = CTutorialCursor.Activate( mReturnButton, CTutorialCursor.Position.Bottom, alpha: 0.5f );
							mTutorialCursor.SetArrow( false );
							mTutorialCursor.SetInteractable( false );
							SetupTutorialAdv( TutorialMessageID2 );
							mSequence = Sequence.TutorialMes2;
						}
						else
						{
							mSequence = Sequence.Idle;
						}
					}
				}
				break;

			case Sequence.FirstRequest:
				// A zero-length black fade-out each frame keeps the screen covered; the 0.5 second
				// fade-in starts only once the request has finished.
				CFade.FadeOut( Color.black, 0.0f );
				if( !CNetworkRequest.isStatusConnecting )
				{
					CFade.FadeIn( new Color( 0, 0, 0, 0 ), 0.5f );
					_SetupMissionResponse( mFirstViewMission );
					if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Mes1 )
					{
						mSequence = Sequence.TutorialMes1;
						SetupTutorialAdv( TutorialMessageID1 );
						mTutorialCursor = CTutorialCursor.Activate( CheckCanObtainButton(), CTutorialCursor.Position.Top, alpha: 0.5f );
						mTutorialCursor.SetArrow( false );
						mTutorialCursor.SetInteractable( false );
					}
					else if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Error )
					{
						mSequence = Sequence.TutorialError;
					}
					else
					{
						mSequence = Sequence.Idle;
					}

				}
				break;

			// Rebuilds from the reloaded list after a failed claim, keeping the group saved in
			// mRecoverMissionID.
			case Sequence.Recover:
				if( !CNetworkRequest.isStatusConnecting )
				{
					_SetupMissionResponse( mRecoverMissionID );
					mSequence = Sequence.Idle;
				}
				break;
			// After the first message the cursor on the first obtainable reward becomes clickable,
			// and the tutorial waits in Idle for the claim.
			case Sequence.TutorialMes1:
				if( !CAdv.IsPlaying() )
				{
					mTutorialCursor.SetArrow( true );
					mTutorialCursor.SetInteractable( true );
					mSequence = Sequence.Idle;
					mTutorlaiProgress = TutorialProgress.Obtain;
				}
				break;

			// Opens the confirm dialog once the tutorial registration finishes, and also requests
			// player data.
			case Sequence.TutorialConfirm:
				if( !CNetworkRequest.isStatusConnecting )
				{
					mTutorialCursor?.Deactivate();
					mTutorialCursor = null;
					mMissionConfirmDialog = CMissionConfirmDialog.Create( mTakenRewards, mDialog.Find( "SafeArea/Confirm" ), this );
					CNetworkRequest.ReqApiPlayerGets( true );
					mSequence = Sequence.Confirm;
				}
				break;

			// Clears the cursor filter for the panel info message.
			case Sequence.TutorialMes2:
				if( !CAdv.IsPlaying() )
				{
					mTutorialCursor.SetFilterAlpha( 0.0f, 8 );
					mSequence = Sequence.TutorialPanelInfo;
					mTutorlaiProgress = TutorialProgress.PanelInfo;
					SetupTutorialAdv( TutorialMessageID3 );
				}
				break;

			// Restores the filter and enables the back button cursor, which ends the tutorial
			// steps.
			case Sequence.TutorialPanelInfo:
				if( !CAdv.IsPlaying() )
				{
					mTutorialCursor.SetFilterAlpha( 0.5f, 8 );
					mTutorialCursor.SetArrow( true );
					mTutorialCursor.SetInteractable( true );
					mTutorlaiProgress = TutorialProgress.End;
					mSequence = Sequence.Idle;
				}
				break;

			// Leaves the screen through _OnBack; because the state is not Idle, _OnBack returns
			// without doing anything, so this state stays until it changes elsewhere.
			case Sequence.TutorialError:
				if( !CNetworkRequest.isStatusConnecting )
				{
					_OnBack( null );
				}
				break;
			}
			// スクロールバーのアニメーション

			float prevAlpha = mScrollBarAlpha;
			// Adds 0.25 a frame while scrolling, so it reaches full alpha from 0 in 4 frames, and
			// subtracts 0.07 a frame otherwise, so it fades from 1 in 15 frames.
			if( ( Time.time - mScrollChangeTime ) < 0.5f )
			{
				mScrollBarAlpha += 0.25f;
			}
			else
			{
				mScrollBarAlpha -= 0.07f;
			}
			mScrollBarAlpha = Math.Min( Math.Max( mScrollBarAlpha, 0.0f ), 1.0f );

			// The color is written only when the clamped alpha changed, so an idle, fully faded
			// handle is not touched each frame.
			if( mScrollBarAlpha != prevAlpha )
			{
				mScrollBar.color = new Color( 1, 1, 1, mScrollBarAlpha );
			}

		}

		void _OnScrollChange( Vector2 f )
		{
			// Any scroll movement restarts the 0.5 second bright window in Update.
			mScrollChangeTime = Time.time;
		}

		void SetupTutorialAdv( string id )
		{
			// Unknown tutorial IDs return without setting up the scene, so the CAdv.IsPlaying
			// checks see nothing playing.
			DTutorialData tutorialData = DTutorial.GetData( id );
			if( tutorialData == null )
			{
				return;
			}
			CGameWork.m_AdvScriptPack = new SelbeDex.CPack( "tutorial.bytes", SelbeDex.UtDefine.EAssetBundleType.AdvScript );
			CGameWork.m_AdvScriptFileName = tutorialData.m_sAdvFile + ".bin";
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Remove;
			CAdv.SceneSetting( 2104, true );
		}


		/// <summary>
		/// Only the exact lowercase "panel" gives Panel; null or any other text gives Regular.
		/// </summary>
		static Mode _CheckMode( string str )
		{
			if( str == "panel" )
			{
				return Mode.Panel;
			}
			return Mode.Regular;
		}

		void _CreateMissionCategoryButtons()
		{
			// The array is sized to the current group count on every rebuild, while the scene
			// keeps the button objects it already cloned.
			mMissionCategoryButtons = new CButton[mMissions.Count];
			var categoryButtonParent = mObject_Mission.Find( "Btn_Mission_Category/Scroll View/Viewport/Content" );
			//ミッションボタンの追加
			if( categoryButtonParent.childCount < mMissions.Count )
			{
				// Clones the first child, so the content needs at least one button template. For
				// example, 2 children and 5 groups adds 3 clones.
				int num = mMissions.Count - categoryButtonParent.childCount;
				for( int i = 0; i < num; i++ )
				{
					GameObject.Instantiate( categoryButtonParent.GetChild( 0 ).gameObject, categoryButtonParent );
				}
			}

			//カテゴリーボタンオブジェクトの初期化
			for( int i = 0; i < categoryButtonParent.childCount; i++ )
			{
				GameObject obj = categoryButtonParent.GetChild( i ).gameObject;
				if( i >= mMissions.Count )
				{
					obj.SetActive( false );
					continue;
				}
				// Buttons are looked up by key first, so a rebuild reuses the controller entry for
				// an index instead of adding a second one.
				CButton button = mCategoryButtonController.GetButton( $"Mission:{i}" );
				if( button == null )
				{
					button = mCategoryButtonController.AddButton( $"Mission:{i}", obj, _ChangeCategory );
				}

				mMissionCategoryButtons[i] = button;

				mMissionCategoryButtons[i].SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
				mMissionCategoryButtons[i].SetSwitch( false );
				mMissionCategoryButtons[i].SetParamInt( i );

				//カテゴリーボタンに文字列をセット
				foreach( var textMesh in obj.GetComponentsInChildren<TMP_Text>( true ) )
				{
					textMesh.text = mMissions[i].mMissionGroup.m_sName;
					// Category labels keep the newlines of the group name and use tight line
					// spacing, while the header title removes them.
					textMesh.lineSpacing = -39.0f;
				}
				_UpdateBadge( i );

				//ボタンの設定
				obj.SetActive( true );
				// Unreleased groups stay visible but cannot be clicked.
				mMissionCategoryButtons[i].Interactable( mMissions[i].mIsReleased );
			}
		}
		void _UpdateBadge( int index )
		{
			var categoryButtonParent = mObject_Mission.Find( "Btn_Mission_Category/Scroll View/Viewport/Content" );

			//新着チェック（受け取れる報酬の有無）
			int newNum = 0;
			// The badge counts obtainable rewards, plus one for a pending completion reward. For
			// example, 3 claimable rewards and a pending completion reward show 4.
			foreach( var r in mMissions[index].mMissionSettings )
			{
				if( r.CanObtain() )
				{
					newNum++;
				}
			}
			if( mMissions[index].mIsCompleted && !mMissions[index].mIsRecieved && mMissions[index].HasCompleteReward() )
			{
				newNum++;
			}
			if( newNum > 0 )
			{
				//カテゴリーボタンに受け取れる数を設定
				categoryButtonParent.GetChild( index ).Find( "Badge" ).gameObject.SetActive( true );
				TMP_Text mesh = categoryButtonParent.GetChild( index ).Find( "Badge/Text" ).gameObject.GetComponent<TMP_Text>();
				// Counts of 100 or more show as "99+", so 99 shows "99" and 100 shows "99+".
				string number = ( newNum < 100 ) ? $"{newNum}" : "99+";
				mesh.text = number;
			}
			else
			{
				categoryButtonParent.GetChild( index ).Find( "Badge" ).gameObject.SetActive( false );
			}
			// Icon_New is optional in the template; a missing child is skipped.
			categoryButtonParent.GetChild( index ).Find( "Icon_New" )?.gameObject.SetActive( mMissions[index].mIsNew );
		}

		void _CreateListItems()
		{
			// The widest list and the widest panel across all groups set the row counts, so
			// switching groups needs no new objects. Rows are never removed here; the setup
			// methods hide the spare ones.
			int maxRegular = 0;
			int maxPanel = 0;
			foreach( var content in mMissions )
			{
				if( content.mMode == Mode.Panel )
				{
					maxPanel = Math.Max( maxPanel, content.mMissionSettings.Count );
				}
				if( content.mMode == Mode.Regular )
				{
					maxRegular = Math.Max( maxRegular, content.mMissionSettings.Count );
				}
			}
			//リストアイテムを追加
			var regularParent = mObject_Mission.Find( "Content_Mission_List/List_Mission/Base/Scroll View/Viewport/Content" );
			if( maxRegular > regularParent.childCount )
			{
				int num = maxRegular - regularParent.childCount;
				for( int i = 0; i < num; i++ )
				{
					GameObject.Instantiate( regularParent.GetChild( 0 ).gameObject, regularParent );
				}
			}
			var panelParent = mObject_Mission.Find( "Content_Mission_List/Panel_Mission/Base/Scroll View/Viewport/Content" );
			if( maxPanel > panelParent.childCount )
			{
				int num = maxPanel - panelParent.childCount;
				for( int i = 0; i < num; i++ )
				{
					GameObject.Instantiate( panelParent.GetChild( 0 ).gameObject, panelParent );
				}
			}
		}

		//設定変更
		private void _SetupMissionResponse( string firstViewMission )
		{
			// Rebuilds all content from mNetworkResponse; category buttons and list rows are
			// created or reused from the result.
			mMissions.Clear();

			//ネットワークリストの取得
			int missionGroupNum = 0;
			if(mNetworkResponse != null && mNetworkResponse.KeyIsValid("mission_list"))
				missionGroupNum = mNetworkResponse["mission_list"].GetListCount();

			for( int i = 0; i < missionGroupNum; i++ )
			{
				MissionContent missionContent = new MissionContent();

				JsonNode _missionGroupNode = mNetworkResponse["mission_list"][i];

				//ミッションデータ設定
				string missionID = _missionGroupNode.GetString( "mission_group" );
				missionContent.mMissionGroup = DMissionGroup.GetData( missionID );
				// Groups with no master data entry are dropped, so mMissions can be shorter than
				// the server list.
				if( missionContent.mMissionGroup == null )
				{
					continue;
				}
				missionContent.mIsReleased = _missionGroupNode.GetBool( "released" );
				missionContent.mMissionGroupPossessionID = _missionGroupNode.GetString( "possession_id" );
				missionContent.mIsCompleted = _missionGroupNode.GetBool( "completed" );
				missionContent.mIsRecieved = _missionGroupNode.GetBool( "received" );

				missionContent.mStart = missionContent.mMissionGroup.m_sStartDate.GetDate( DateTime.MinValue );
				missionContent.mEnd = missionContent.mMissionGroup.m_sEndDate.GetDate( DateTime.MaxValue );

				missionContent.mMode = _CheckMode( missionContent.mMissionGroup.m_sFormat );
				missionContent.mIsNew = _missionGroupNode.GetBool( "is_new" );

				//報酬情報
				int missionNum = _missionGroupNode.GetListCount( "mission" );
				for( int j = 0; j < missionNum; j++ )
				{
					// The server node is read before master data is checked, so mIndex keeps the
					// server position even when earlier rewards were skipped.
					JsonNode _missionNode = _missionGroupNode["mission"][j];

					Reward reward = new Reward();
					reward.mObtained = _missionNode.GetBool( "received" );
					reward.mMission = DMissionSetting.GetData( _missionNode.GetString( "mission_id" ) );
					reward.mMissionPossessionID = _missionNode.GetString( "possession_id" );
					reward.mReleased = _missionNode.GetBool( "released" );
					// Rewards with no mission setting, or with no constant rewards, are skipped
					// and never shown.
					if( reward.mMission == null )
					{
						continue;
					}
					reward.mEnd = _missionNode.GetDateTime( "end_dt" );

					// The reward's end time is capped at its group's end. For example, a reward
					// ending after the group uses the group end.
					reward.mEnd = reward.mEnd < missionContent.mEnd ? reward.mEnd : missionContent.mEnd;
					reward.mWhole = _missionNode.GetLong( "all" );
					reward.mProgress = _missionNode.GetLong( "progress" );
					reward.mRewards = DItemRewardGroup.GetData( reward.mMission.m_sRewardID )?.GetConstantRewards();
					if( reward.mRewards == null || reward.mRewards.Length == 0 )
					{
						continue;
					}
					reward.mIsNew = _missionNode.GetBool( "is_new" );
					reward.mIndex = j;

					missionContent.mMissionSettings.Add( reward );
				}
				mMissions.Add( missionContent );
			}

			//優先度と期間でソート
			mMissions.Sort( ( x, y ) => { return x.mMissionGroup.m_iPriority == y.mMissionGroup.m_iPriority ?
																				string.Compare( x.mMissionGroup.m_sID, y.mMissionGroup.m_sID ) : x.mMissionGroup.m_iPriority - y.mMissionGroup.m_iPriority; } );

			//受け取れるミッションから始める
			string autoSelectMission = "";
			// mMissions is now sorted by ascending priority, with ties ordered by group ID.
			// Regular groups then sort their rewards by GetDispIndex, while panel groups keep the
			// server order because their positions are fixed.
			foreach( var mission in mMissions )
			{
				if( mission.mMissionGroup.m_sFormat == "panel" )
				{
					continue;
				}
				mission.mMissionSettings.Sort( ( x, y ) => { return x.GetDispIndex() - y.GetDispIndex(); } );

				if( autoSelectMission == "" )
				{
					// Remembers the first regular group, in sorted order, that has a reward ready
					// to claim; only the tutorial uses it.
					var value = mission.mMissionSettings.FindIndex( m => m.CanObtain() );
					if( value >= 0 )
					{
						autoSelectMission = mission.mMissionGroup.m_sID;
					}
				}
			}

			// With nothing to claim, the tutorial registers itself and switches to Error, so
			// FirstRequest goes to TutorialError.
			if( mIsTutorial && mTutorlaiProgress == TutorialProgress.Mes1 )
			{
				if( string.IsNullOrEmpty( autoSelectMission ) )
				{
					CNetworkRequest.ReqApiTutorialRegister( TutorialCheckID );
					mTutorlaiProgress = TutorialProgress.Error;
				}
				firstViewMission = autoSelectMission;
			}

			_CreateMissionCategoryButtons();
			_CreateListItems();


			// Falls back to the first released group. If no group is released, both values are -1,
			// and the screen hides the list.
			mSelectedMission = mMissions.FindIndex( m => m.mMissionGroup.m_sID == firstViewMission );
			if( mSelectedMission == -1 && mMissions.Count > 0 )
			{
				var value = mMissions.FindIndex( m => m.mIsReleased );
				mSelectedMission = Math.Max( mSelectedMission, value );
			}

			//表示設定
			if( mSelectedMission >= 0 )
			{
				// The Animator takes the selected group's layout mode, then triggers "In" to show
				// it.
				mAnimator.SetInteger( "Mode", (int)mMissions[mSelectedMission].mMode );
				mAnimator.SetTrigger( "In" );

				_SetupMission( mSelectedMission, false );
				for( int i = 0; i < mMissionCategoryButtons.Length; i++ )
				{
					mMissionCategoryButtons[i].SetSwitch( i == mSelectedMission );
				}
			}
			else
			{
				// With no group to show, the header gets a generic title and the take-all button
				// is hidden.
				mAnimator.SetTrigger( "Hide" );
				mTakeAllRewardButton.m_GameObj.SetActive( false );
				mMissionTitle.text = "ミッション";
			}
		}
		CButton CheckCanObtainButton()
		{
			// The selected group must have an obtainable reward. Its position in mMissionSettings
			// is also its row index, because the setup methods fill rows in that order.
			int index = mMissions[mSelectedMission].mMissionSettings.FindIndex( m => m.CanObtain() );
			if( mMissions[mSelectedMission].mMode == Mode.Panel )
			{
				return mObject_Mission.Find( $"Content_Mission_List/Panel_Mission/Base/Scroll View/Viewport/Content" ).GetChild( index ).gameObject.GetComponent<CPanelMissionUI>().mBaseButton;
			}
			return mObject_Mission.Find( $"Content_Mission_List/List_Mission/Base/Scroll View/Viewport/Content" ).GetChild( index ).gameObject.GetComponent<CListMissionUI>().mObtainButton;
		}

		//ミッションの設定
		void _SetupMission( int index, bool storeScrollPosition )
		{
			// Header titles remove newlines so the name fits on one line.
			mMissionMode = mMissions[index].mMode;

			mMissionTitle.text = Regex.Replace( mMissions[index].mMissionGroup.m_sName, "\n", "" );

			// Saves the old group's scroll position before mSelectedMission changes, because
			// StoreScrollPosition reads the group at the old index.
			if( storeScrollPosition )
			{
				mMissions[mSelectedMission].StoreScrollPosition();
			}
			mSelectedMission = index;
			if( mMissions[mSelectedMission].mMode == Mode.Panel )
			{
				_SetupPanelMission();

			}
			else
			{
				_SetupListMission();
			}

			StartCoroutine( _SetScrollPosition() );
		}

		IEnumerator _SetScrollPosition()
		{
			yield return new WaitForEndOfFrame();
			mMissions[mSelectedMission].SetScrollPosition();
		}

		//ランダム報酬ミッションの設定
		void _SetupPanelMission()
		{
			// Each switch to a panel group plays that group's character voice with the _sys12_001
			// suffix and stops the previous voice.
			_PlayVoice( mMissions[mSelectedMission].mMissionGroup, "_sys12_001" );


			Transform panelMissionParentTr = mObject_Mission.Find( "Content_Mission_List/Panel_Mission/Base/Scroll View/Viewport/Content" );

			//子要素を報酬の数だけ追加
			for( int i = 0; i < panelMissionParentTr.childCount; i++ )
			{
				// Rows past the reward count are hidden. CPanelMissionUI is added the first time a
				// row is used.
				if( i >= mMissions[mSelectedMission].mMissionSettings.Count )
				{
					//クリア時はチェストを見せない
					panelMissionParentTr.GetChild( i ).gameObject.SetActive( false );
					continue;
				}
				panelMissionParentTr.GetChild( i ).gameObject.SetActive( true );

				CPanelMissionUI ui = panelMissionParentTr.GetChild( i ).gameObject.GetComponent<CPanelMissionUI>();
				if( ui == null )
				{
					ui = panelMissionParentTr.GetChild( i ).gameObject.AddComponent<CPanelMissionUI>();
				}
				ui.Init( this, mMissions[mSelectedMission].mMissionSettings[i], i );
			}
			// Forces a layout pass so the scroll view size matches the active rows before the
			// position is reset to the top.
			panelMissionParentTr.gameObject.GetComponent<ContentSizeFitter>().SetLayoutVertical();

			//スクロールバーの位置を一番上に設定
			mObject_Mission.Find( "Content_Mission_List/Panel_Mission/Base/Scroll View" ).gameObject.GetComponent<ScrollRect>().normalizedPosition = new Vector2( 0, 1 );



			//背景の画像の設定
			if( string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sInfoImg ) )
			{
				// Each of the three images loads its own asset bundle and sprite when a name is
				// given, and uses the blank sprite when it is not.
				mObject_Mission.Find( "Character_Mission/Banner_01" ).gameObject.GetComponent<Image>().sprite = mTransparancySprite;
			}
			else
			{
				CheckOpenAssetBundle( mMissions[mSelectedMission].mMissionGroup.m_sInfoImg + ".arc" );
				string prefabPath = "Assets/Galvarex/GALVAREX-Banner/MissionImages/" + mMissions[mSelectedMission].mMissionGroup.m_sInfoImg + ".png";
				mObject_Mission.Find( "Character_Mission/Banner_01" ).gameObject.GetComponent<Image>().sprite = SelbeDex.CResource.LoadSpriteCreate( prefabPath );
			}

			//キャラの画像の設定
			if( string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sMainImg ) )
			{
				mObject_Mission.Find( "Character_Mission/Character_bustup/Character_image" ).gameObject.GetComponent<Image>().sprite = mTransparancySprite;
			}
			else
			{
				CheckOpenAssetBundle( mMissions[mSelectedMission].mMissionGroup.m_sMainImg + ".arc" );
				string prefabPath = "Assets/Galvarex/GALVAREX-Banner/MissionImages/" + mMissions[mSelectedMission].mMissionGroup.m_sMainImg + ".png";
				mObject_Mission.Find( "Character_Mission/Character_bustup/Character_image" ).gameObject.GetComponent<Image>().sprite = SelbeDex.CResource.LoadSpriteCreate( prefabPath );
			}
			//マークの画像の設定
			if( string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sBannerImg ) )
			{
				mObject_Mission.Find( "Character_Mission/Banner_02" ).gameObject.GetComponent<Image>().sprite = mTransparancySprite;
			}
			else
			{
				CheckOpenAssetBundle( mMissions[mSelectedMission].mMissionGroup.m_sBannerImg + ".arc" );
				string prefabPath = "Assets/Galvarex/GALVAREX-Banner/MissionImages/" + mMissions[mSelectedMission].mMissionGroup.m_sBannerImg + ".png";
				mObject_Mission.Find( "Character_Mission/Banner_02" ).gameObject.GetComponent<Image>().sprite = SelbeDex.CResource.LoadSpriteCreate( prefabPath );
			}


			// Counts rewards that can be claimed now; the take-all button is clickable only when
			// this is above zero.
			int rewardedChests = 0;
			foreach( var mission in mMissions[mSelectedMission].mMissionSettings )
			{
				if( mission.CanObtain() )
				{
					rewardedChests++;
				}
			}

			// The information button appears only when the group has an information ID, and
			// _OnButton passes that ID to the web view.
			mInformationButton.m_GameObj.SetActive( !string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sMissioInformationID ) );

			// Button priority: a received group shows a disabled completion button, a completed
			// group with a completion reward shows an enabled one, and otherwise take-all is
			// shown.
			if( mMissions[mSelectedMission].mIsRecieved )
			{
				//全て受け取った
				mTakeAllRewardButton.m_GameObj.SetActive( false );
				mTakeCompleteRewardButton.m_GameObj.SetActive( true );
				mTakeCompleteRewardButton.Interactable( false );
				foreach( var text in mTakeCompleteRewardButtonStrings )
				{
					text.text = DSystemMessage.GetMessage( SysMesCompRewardDone );
				}
			}
			else if( mMissions[mSelectedMission].mIsCompleted && !string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sCompRwd ) )
			{
				//完了報酬がある
				mTakeAllRewardButton.m_GameObj.SetActive( false );
				// The completion button is enabled only in this branch, so _OnTakeCompleteReward
				// is reachable only for completed groups.
				mTakeCompleteRewardButton.m_GameObj.SetActive( true );
				mTakeCompleteRewardButton.Interactable( true );
				foreach( var text in mTakeCompleteRewardButtonStrings )
				{
					text.text = DSystemMessage.GetMessage( SysMesCompRewardReady );
				}
			}
			else
			{
				// This branch covers groups that are not completed, or that have no completion
				// reward.
				mTakeAllRewardButton.m_GameObj.SetActive( true );
				mTakeCompleteRewardButton.m_GameObj.SetActive( false );
				mTakeAllRewardButton.Interactable( rewardedChests > 0 );
				foreach( var text in mTakeCompleteRewardButtonStrings )
				{
					text.text = DSystemMessage.GetMessage( SysMesCompRewardReady );
				}
			}
		}

		//通常ミッションの設定
		void _SetupListMission()
		{
			// Fills the regular list the same way as the panel, adding CListMissionUI to a row the
			// first time it is used.
			Transform regularMissionParentTr = mObject_Mission.Find( "Content_Mission_List/List_Mission/Base/Scroll View/Viewport/Content" );
			for( int i = 0; i < regularMissionParentTr.childCount; i++ )
			{
				if( i >= mMissions[mSelectedMission].mMissionSettings.Count )
				{
					//クリア時はチェストを見せない
					regularMissionParentTr.GetChild( i ).gameObject.SetActive( false );
					continue;
				}
				regularMissionParentTr.GetChild( i ).gameObject.SetActive( true );

				CListMissionUI ui = regularMissionParentTr.GetChild( i ).gameObject.GetComponent<CListMissionUI>();
				if( ui == null )
				{
					ui = regularMissionParentTr.GetChild( i ).gameObject.AddComponent<CListMissionUI>();
				}
				ui.Init( this, mMissions[mSelectedMission].mMissionSettings[i], i );
			}

			int rewardedChests = 0;
			foreach( var mission in mMissions[mSelectedMission].mMissionSettings )
			{
				if( mission.CanObtain() )
				{
					rewardedChests++;
				}
			}
			// Regular groups never show the completion or information buttons.
			mTakeAllRewardButton.m_GameObj.SetActive( true );

			mTakeAllRewardButton.Interactable( rewardedChests > 0 );
			mTakeCompleteRewardButton.m_GameObj.SetActive( false );
			mInformationButton.m_GameObj.SetActive( false );


			regularMissionParentTr.gameObject.GetComponent<ContentSizeFitter>().SetLayoutVertical();

			//スクロールバーの位置を一番上に設定
			mObject_Mission.Find( "Content_Mission_List/List_Mission/Base/Scroll View" ).gameObject.GetComponent<ScrollRect>().normalizedPosition = new Vector2( 0, 1 );

		}

		//カテゴリーの変更
		void _ChangeCategory( CButton button )
		{
			// Ignored outside Idle, so categories cannot change while a claim or dialog is in
			// progress.
			if( mSequence != Sequence.Idle )
			{
				return;
			}

			CSound.PlaySE( CSnddef.SE_OK );
			int index = button.GetParamInt();

			// Updating the Animator with a zero delta applies the Switch trigger before the new
			// content is filled in.
			mAnimator.SetInteger( "Mode", (int)mMissions[index].mMode );
			mAnimator.SetTrigger( "Switch" );
			mAnimator.Update( 0.0f );

			_SetupMission( index, true );
			for( int i = 0; i < mMissionCategoryButtons.Length; i++ )
			{
				mMissionCategoryButtons[i].SetSwitch( i == index );
			}
		}

		//ガイドの表示
		private void _OnGuide( CButton button )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}
			CGuideWindow.Create( GuideID, null );
			CSound.PlaySE( CSnddef.SE_SELECT );
		}

		//戻る
		private void _OnBack( CButton button )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}
			CSound.PlaySE( CSnddef.SE_CANCEL );

			if( !mIsTutorial )
			{
				CHomeTop.SceneSetting( 0 );
			}
			else
			{
				CHome.SceneSetting( CHome.TransType.Title );
				mTutorialCursor?.Deactivate();
			}
		}

		//Header
		private void _OnButton( CButton button )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}
			// Only the back key and the detail key are handled; other keys do nothing.
			string key = button.m_Key;

			if( key == BackButtonKey )
			{
				CSound.PlaySE( CSnddef.SE_CANCEL );
				CHomeTop.SceneSetting( 0 );
			}
			else if( key == DetailKey )
			{
				string missionID = mMissions[mSelectedMission].mMissionGroup.m_sMissioInformationID;
				StartCoroutine( CWebViewPopup.OpenInformationWebview( missionID ) );
			}
		}

		//報酬受け取り
		private void _OnTakeAllRewards( CButton button )
		{
			// Both the sequence and the network status must be idle, so a second claim cannot
			// start while a request is running.
			if( mSequence != Sequence.Idle )
			{
				return;
			}

			if( CNetworkRequest.isStatusConnecting )
			{
				return;
			}
			// Rewards are marked obtained before the request is sent; the Recover state discards
			// these marks if the request fails.
			mSequence = Sequence.NetworkConnect;
			mTakenRewards = new List<Reward>();
			foreach( var mission in mMissions[mSelectedMission].mMissionSettings )
			{
				if( mission.CanObtain() )
				{
					mTakenRewards.Add( mission );
					mission.mObtained = true;
				}
			}

			if( mTakenRewards.Count > 0 && !string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sID ) )
			{
				CSound.PlaySE( CSnddef.SE_SELECT );

				string[] missionArray = new string[mTakenRewards.Count];
				for( int i = 0; i < mTakenRewards.Count; i++ )
				{
					// The request sends the possession IDs of the claimed rewards, not their
					// master mission IDs.
					missionArray[i] = mTakenRewards[i].mMissionPossessionID;
				}

				mIsCompleteReward = false;
				CNetworkRequest.ReqApiMissionReceive( mMissions[mSelectedMission].mMissionGroupPossessionID, missionArray );
			}
		}


		public void OnDetailReward( int rewardIndex, int rewardSettingIndex )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}

			// rewardIndex selects a row of the selected group and rewardSettingIndex selects one
			// of its rewards. Item and illusion stone rewards open the item window, fragments open
			// the fragment detail mode, and other types do nothing, as IsEnableRewardDetail
			// expects.
			var rewards = mMissions[mSelectedMission].mMissionSettings[rewardIndex].mRewards[rewardSettingIndex];
			switch( rewards.m_rewardData.m_eRewardType )
			{
			case DItemRewardData.RewardType.Item:
				{
					CSound.PlaySE( CSnddef.SE_SELECT );
					mItemDetailWindow.Open( DItemSetting.GetData( rewards.m_rewardData.m_sItemID ) );
					break;
				}
			case DItemRewardData.RewardType.IllusionStone:
				{
					CSound.PlaySE( CSnddef.SE_SELECT );
					mItemDetailWindow.Open( DItemIllusionStone.GetData( rewards.m_rewardData.m_sIllsStnID ) );
					break;
				}
			case DItemRewardData.RewardType.Fragment:
				{
					CFragmentDetail.SetFragment( DFragment.GetData( rewards.m_rewardData.m_sFragmentID ) );
					// The home canvas is hidden while fragment detail is open and shown again when
					// that mode ends.
					CHomeMode.AddSubMode( CHomeMode.EMode.FragmentDetail,
												() => { mCanvasBase.gameObject.SetActive( false ); },
												null,
												() => { mCanvasBase.gameObject.SetActive( true ); }
					);
					break;
				}
			case DItemRewardData.RewardType.ParameterBonus:
			case DItemRewardData.RewardType.Character:
				{
					break;
				}
			}
		}


		//報酬受け取り
		public void OnObtainReward( CButton button )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}

			if( CNetworkRequest.isStatusConnecting )
			{
				return;
			}
			int index = button.GetParamInt();

			// The button's int parameter is the row index, which matches the position in
			// mMissionSettings.
			Reward missionReward = mMissions[mSelectedMission].mMissionSettings[index];
			CSound.PlaySE( CSnddef.SE_SELECT );

			// Claimable rows send a single receive request; any other row opens the information
			// popup for that reward.
			if( missionReward.CanObtain() && !string.IsNullOrEmpty( mMissions[mSelectedMission].mMissionGroup.m_sID ) )
			{
				mSequence = Sequence.NetworkConnect;
				mTakenRewards = new List<Reward>();
				mTakenRewards.Add( mMissions[mSelectedMission].mMissionSettings[index] );
				mMissions[mSelectedMission].mMissionSettings[index].mObtained = true;

				mIsCompleteReward = false;
				CNetworkRequest.ReqApiMissionReceive( mMissions[mSelectedMission].mMissionGroupPossessionID, new string[] { mMissions[mSelectedMission].mMissionSettings[index].mMissionPossessionID } );
			}
			else
			{
				//ミッション情報表示
				mMissionInfoWindow.Open( missionReward, mItemDetailWindow );
			}
		}

		public void _OnTakeCompleteReward( CButton button )
		{
			if( mSequence != Sequence.Idle )
			{
				return;
			}

			if( CNetworkRequest.isStatusConnecting )
			{
				return;
			}
			// Acts only on a completed group that is not yet received, and needs a completion
			// reward group to exist in master data.
			if( mMissions[mSelectedMission].mIsCompleted && !mMissions[mSelectedMission].mIsRecieved )
			{

				DItemRewardGroupData completeRewardGroup = DItemRewardGroup.GetData( mMissions[mSelectedMission].mMissionGroup.m_sCompRwd );
				if( completeRewardGroup != null )
				{
					mSequence = Sequence.NetworkConnect;
					mTakenRewards = new List<Reward>();

					// This Reward has no mission setting and index -1; it carries the completion
					// rewards to the completion and confirm dialogs, with whole and progress both
					// set to the group's reward count.
					Reward dummyReward = new Reward();
					dummyReward.mObtained = false;
					dummyReward.mIsNew = false;
					dummyReward.mReleased = true;
					dummyReward.mMission = null;
					dummyReward.mStart = DateTime.Now;
					dummyReward.mEnd = DateTime.Now;
					dummyReward.mWhole = mMissions[mSelectedMission].mMissionSettings.Count;
					dummyReward.mProgress = dummyReward.mWhole;
					dummyReward.mRewards = completeRewardGroup.GetConstantRewards();
					dummyReward.mIndex = -1;

					foreach(var reward in dummyReward.mRewards )
					{
						// Opens the asset bundle for each reward's icon before the confirm dialog
						// needs it.
						OpenRewardIconAssetBundle( reward.Item1 );
					}
					mTakenRewards.Add( dummyReward );

					mIsCompleteReward = true;
					// An empty mission array claims only the group's completion reward, and the
					// flag above routes NetworkConnect through the completion animation.
					CNetworkRequest.ReqApiMissionReceive( mMissions[mSelectedMission].mMissionGroupPossessionID, new string[] {} );

					// Passes 1, 2 or 3 to SendBeginnerMission when one of the three beginner panel
					// groups is completed; other groups send nothing.
					switch( mMissions[mSelectedMission].mMissionGroup.m_sID )
					{
					case "beginner_panel_01":
						AppsFlyerMng.SendBeginnerMission( 1 );
						break;
					case "beginner_panel_02":
						AppsFlyerMng.SendBeginnerMission( 2 );
						break;
					case "beginner_panel_03":
						AppsFlyerMng.SendBeginnerMission( 3 );
						break;
					}
				}
			}
		}

		private long _PlayVoice( DMissionGroupData missionGroupData, string voice_suffix )
		{
			if( mVoiceHandle != -1 )
			{
				CGameVoice.Stop( mVoiceHandle );
			}
			// Only one mission voice plays at a time; the handle stays -1 when the group resolves
			// to no voice pack.
			mVoiceHandle = -1;

			string voicePack = "";
			// A character ID takes priority over a heroine ID; either one resolves to the voice
			// pack of its first setting ID.
			if( string.IsNullOrEmpty( missionGroupData.m_sCharaID ) )
			{
				if( !string.IsNullOrEmpty( missionGroupData.m_sHeroineID ) )
				{
					voicePack = DHeroineSetting.GetData( DHeroine.GetData( missionGroupData.m_sHeroineID ).m_sHeroineSetID[0] ).m_sVoPackID;
				}
			}
			else
			{
				voicePack = DCharacterSetting.GetData( DCharacter.GetData( missionGroupData.m_sCharaID ).m_sCharaSetID[0] ).m_sVoPackID;
			}

			if( !string.IsNullOrEmpty( voicePack ) )
			{
				// The cue name is the pack ID plus the suffix, and its cue sheet comes from
				// CLoginBonus.GetVoiceCueSheet.
				string voiceCue = voicePack + voice_suffix;
				mVoiceHandle = CGameVoice.PlayFile( voicePack, voiceCue, CLoginBonus.GetVoiceCueSheet( voiceCue ) );
			}
			return mVoiceHandle;
		}

		//時間を「あと□日」などと変換
		public static string RemainToString( DateTime limit )
		{
			// DateTime.MaxValue, which _SetupMissionResponse uses when a group has no end date,
			// and far-off years return the no-limit text.
			if( limit == DateTime.MaxValue || limit.Year >= 2030 )
			{
				return "期限なし";
			}
			TimeSpan span = limit - CNetworkRequest.serverTime;
			// Past limits are treated as zero remaining time, which gives the seconds text with 0.
			if( span.Ticks < 0 )
			{
				span = TimeSpan.Zero;
			}
			string result;
			// Only the largest nonzero unit is shown. For example, 1 day 5 hours gives days 1, 3
			// hours 59 minutes gives hours 3, and 45 seconds gives seconds 45.
			if( span.Days > 0 )
			{
				result = $"あと {span.Days}日";
			}
			else if( span.Hours > 0 )
			{
				result = $"あと {span.Hours}時間";
			}
			else if( span.Minutes > 0 )
			{
				result = $"あと {span.Minutes}分";
			}
			else
			{
				result =$"あと {span.Seconds}秒";
			}
			return result;
		}

		//----------------------------------------------
		//いろいろデータ
		public class Reward
		{
			/// <summary>
			/// Set when the server reports the reward as received, and set early by the claim
			/// handlers.
			/// </summary>
			public bool mObtained;
			public bool mIsNew;
			public bool mReleased;
			public DMissionSettingData mMission;
			/// <summary>
			/// Server-side ID sent in receive requests.
			/// </summary>
			public string mMissionPossessionID;
			public DateTime mStart;
			public DateTime mEnd;
			/// <summary>
			/// mWhole is the target and mProgress the current count; CanObtain compares the two.
			/// </summary>
			public long mWhole;
			public long mProgress;
			/// <summary>
			/// Reward entries and their counts, taken from the constant rewards of the mission's
			/// reward group.
			/// </summary>
			public (DItemRewardData m_rewardData, long m_rewardCount)[] mRewards;
			/// <summary>
			/// The reward's position in the server list, or -1 for the completion reward entry;
			/// GetDispIndex uses it as a tiebreaker.
			/// </summary>
			public int mIndex;


			//クリアしているが未受け取り
			public bool CanObtain()
			{
				// True only when the reward is unclaimed, its progress equals the target and the
				// target is nonzero. For example, 5 of 5 unclaimed gives true, while 0 of 0 gives
				// false.
				return !mObtained && mWhole == mProgress && mWhole != 0;
			}

			//心器は一意のパネルの報酬でしか取れないので受け取る意思があるように表示
			public int GetDispIndex()
			{
				// The sort key puts claimable rewards first, then released unclaimed ones, then
				// unreleased ones, then claimed ones. For example, a claimable reward at index 4
				// gives 4 and a released unclaimed one at index 2 gives 10002.
				int basePriority = 3;
				if( CanObtain() )
				{
					basePriority = 0;
				}
				else if( mReleased && !mObtained )
				{
					basePriority = 1;
				}
				else if( !mReleased )
				{
					basePriority = 2;
				}
				// An unreleased reward takes band 2 even if it is claimed. Indexes must stay below
				// 10000 so the bands do not overlap.
				return ( basePriority * 10000 + mIndex ); // indexを10000未満にすればうまくいく
			}

			public bool IsEnableRewardDetail( int index )
			{
				// Indexes past the end return false instead of throwing.
				if( mRewards.Length <= index )
				{
					return false;
				}

				DItemRewardData.RewardType rewardType = mRewards[index].m_rewardData.m_eRewardType;

				if( rewardType == DItemRewardData.RewardType.Item
					|| rewardType == DItemRewardData.RewardType.IllusionStone
					|| rewardType == DItemRewardData.RewardType.Fragment )
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// One mission group as shown on the screen, built from the server list plus master data by
		/// _SetupMissionResponse.
		/// </summary>
		public class MissionContent
		{
			public DMissionGroupData mMissionGroup;
			public string mMissionGroupPossessionID;
			public Mode mMode;
			public DateTime mStart;
			public DateTime mEnd;
			public bool mIsCompleted;
			public bool mIsRecieved;
			public bool mIsNew;
			public bool mIsReleased;

			//通常はソートされた順番で登録
			public List<Reward> mMissionSettings = new List<Reward>();
			/// <summary>
			/// Scroll view of this group's layout; StoreScrollPosition does nothing while it is
			/// null.
			/// </summary>
			private ScrollRect mScrollRect;
			/// <summary>
			/// Normalized vertical position, where 1 is the top.
			/// </summary>
			private float mScrollPosition = 1.0f;

			//完了候補の先頭へスクロール
			public void FocusFirstTakenReward( Transform objectMission )
			{
				if( mMode == Mode.Regular )
				{
					mScrollRect = objectMission.Find( "Content_Mission_List/List_Mission/Base/Scroll View" ).gameObject.GetComponent<ScrollRect>();
				}
				else if( mMode == Mode.Panel )
				{
					mScrollRect = objectMission.Find( "Content_Mission_List/Panel_Mission/Base/Scroll View" ).gameObject.GetComponent<ScrollRect>();
				}

				int firstTakenRewardIndex = -1;
				if( mMissionSettings.Count > 1 )
				{
					for( int i = 0; i < mMissionSettings.Count; i++ )
					{
						if( mMissionSettings[i].CanObtain() )
						{
							firstTakenRewardIndex = i;
							break;
						}
					}
				}

				mScrollPosition = 0.0f;
				if( firstTakenRewardIndex == -1 )
				{
					return;
				}
				switch( mMode )
				{
				case Mode.Regular:
					mScrollPosition = 1.0f - (float)firstTakenRewardIndex / (float)( mMissionSettings.Count - 1 );
					break;
				case Mode.Panel:
					break;
				}
			}


			//ウインドウを開いた時の位置を保存
			public void StoreScrollPosition()
			{
				// Stops the scroll inertia first, so the stored position is the one shown when the
				// group is left.
				if( mScrollRect == null )
				{
					return;
				}
				mScrollRect.StopMovement();
				mScrollPosition = mScrollRect.verticalNormalizedPosition;
			}
			public void SetScrollPosition()
			{
			}

			public bool HasCompleteReward()
			{
				// Only panel groups with a completion reward ID count, so regular groups never add
				// the extra badge count.
				return !string.IsNullOrEmpty( mMissionGroup.m_sCompRwd ) && mMode == Mode.Panel;
			}
		}
	}
}
