using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using Galvarex.Network;
using Galvarex.DL;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Adv;
using TMPro;
using SelbeDex.Json;

namespace Galvarex.Home
{
	public partial class CGachaSequence : CAssetBundleCollectorMonoBehaviour
	{
		// シーン参照.
		public static CGachaSequence		mInstance;
		public static CGachaMenu			mParent;
		public static string				mGachaID;
		// データリスト.
		public static List<CGachaPrize>		mPrizes = new List<CGachaPrize>();
		private CGachaPrize					mHighestPriority;
		public static bool					mRestart = false;	// 演出部の再起動.
		private static bool					mIsEnd = false;
		// 演出用関数/変数.
		private DGachaCommonData			mGachaCommonData;
		private List<DGachaEffectData>		mBeforeScreenplays;
		private List<DGachaEffectData>		mAfterScreenplays;
		private DGachaEffectData			mBeforeEffect;
		private Camera						mControlBeforeCameras;
		[SerializeField] private Transform	mBeforeEffectNode;
		[SerializeField] private Transform	mAfterEffectNode;
		[SerializeField] private Transform	mInvisibleNode;	// SetActiveを使わず非表示にする.
		[SerializeField] private Transform	mSafeArea;			// Canvas.
		[SerializeField] private Transform	mTemporary;			// 一時的に使用するもの.
		private CInput						mInput;
		private List<ExchangeResources>		mPreloadExchangeResources;
		private Dictionary<int, GameObject>	mRarityStarPrefabs;
		private Dictionary<string, int[]>	mScreenplaySkipEndFrame;
		private Dictionary<string, Dictionary<string, string>>	mTypeIconRarityEffects;
		private bool						mSkipMode;
		private float						mDisableTime;
		private Texture2D					mCapture;

		// FPS制御.
		const int							FPS = 30;

		//RequestApiGachaChara3Response保持用
		public static JsonNode				mCurrentResponse;


		public static IEnumerator WaitNetworkRequest( CHomeMode.CParamater i_Status )
		{
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			mParent.SetVisible(false);
		}
		// ガチャ結果取得.
		public static void SetGachaExecResult( JsonNode json )
		{
			mCurrentResponse = json;

			if(json != null) {
				mPrizes	= CGachaPrize.CreatePrizes( json );
			} else {
				mPrizes.Clear();
			}
		}
		public static void SetGachaID( CGachaMenu parent, string gacha_id )
		{
			mParent		= parent;
			mGachaID	= gacha_id;
		}
		public static bool IsEnd()
		{
			return mIsEnd;
		}
		void Awake()
		{
			// 演出の終了時間.
			mScreenplaySkipEndFrame = new Dictionary<string, int[]>();
			mScreenplaySkipEndFrame["gdr_b001"] = new int[]{290, 927};
			mScreenplaySkipEndFrame["gdr_b002"] = new int[]{290, 927};
			mScreenplaySkipEndFrame["gdr_b003"] = new int[]{290, 927};
			mScreenplaySkipEndFrame["gdr_b004"] = new int[]{476, 1171};
			mScreenplaySkipEndFrame["gdr_b005"] = new int[]{680, 1171};
			mScreenplaySkipEndFrame["gdr_b006"] = new int[]{480, 927};
			mScreenplaySkipEndFrame["gdr_b007"] = new int[]{480, 927};
			mScreenplaySkipEndFrame["gdr_b008"] = new int[]{290, 927};
			mScreenplaySkipEndFrame["gdr_b009"] = new int[]{480, 927};
			mScreenplaySkipEndFrame["gdr_b010"] = new int[]{290, 927};
			mScreenplaySkipEndFrame["gdr_b011"] = new int[]{230, 760};

			mScreenplaySkipEndFrame["gdr_f001"] = new int[]{105, 405};
			mScreenplaySkipEndFrame["gdr_f002"] = new int[]{105, 405};
			mScreenplaySkipEndFrame["gdr_f003"] = new int[]{105, 405};
			mScreenplaySkipEndFrame["gdr_f004"] = new int[]{105, 405};
			mScreenplaySkipEndFrame["gdr_f005"] = new int[]{105, 405};

			// 赤が存在してない演出IDのキャラ枠作成
			mTypeIconRarityEffects = new Dictionary<string, Dictionary<string, string>>();
			Dictionary<string, string> b001 = new Dictionary<string, string>(){
				{"fr3", "rarity_b_01"},
				{"fr4", "rarity_b_01"},
				{"fr5", "rarity_b_01"}
			};
			mTypeIconRarityEffects["gdr_b001"] = b001;
			Dictionary<string, string> b002 = new Dictionary<string, string>(){
				{"fr5", "rarity_b_o_02"}
			};
			mTypeIconRarityEffects["gdr_b002"] = b002;
			Dictionary<string, string> b003 = new Dictionary<string, string>(){
				{"cr3", "rarity_b_01"},
				{"cr4", "rarity_b_01"},
				{"cr5", "rarity_b_01"}
			};
			mTypeIconRarityEffects["gdr_b003"] = b003;
			Dictionary<string, string> b004 = new Dictionary<string, string>(){
				{"cr3", "rarity_b_01"},
				{"cr4", "rarity_b_01"},
				{"cr5", "rarity_b_01"}
			};
			mTypeIconRarityEffects["gdr_b004"] = b004;
			Dictionary<string, string> b005 = new Dictionary<string, string>(){
				{"cr4", "rarity_b_b_02"},
				{"cr5", "rarity_b_b_02"}
			};
			mTypeIconRarityEffects["gdr_b005"] = b005;
			Dictionary<string, string> b006 = new Dictionary<string, string>(){
				{"cr4", "rarity_b_b_01"},
				{"cr5", "rarity_b_b_01"}
			};
			mTypeIconRarityEffects["gdr_b006"] = b006;
			Dictionary<string, string> b007 = new Dictionary<string, string>(){
				{"cr4", "rarity_b_b_02"},
				{"cr5", "rarity_b_b_02"}
			};
			mTypeIconRarityEffects["gdr_b007"] = b007;
			Dictionary<string, string> b008 = new Dictionary<string, string>(){
				{"cr4", "rarity_b_b_01"},
				{"cr5", "rarity_b_b_01"}
			};
			mTypeIconRarityEffects["gdr_b008"] = b008;
			Dictionary<string, string> b009 = new Dictionary<string, string>(){
				{"cr5", "rarity_b_o_01"}
			};
			mTypeIconRarityEffects["gdr_b009"] = b009;
			Dictionary<string, string> b010 = new Dictionary<string, string>(){
				{"cr5", "rarity_b_o_01"}
			};
			mTypeIconRarityEffects["gdr_b010"] = b010;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Restores the sleep timeout in case the sequence is destroyed before Start resets it.
			mInstance = null;
			Resources.UnloadUnusedAssets();
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		private IEnumerator AddAfterEffectNode( string effect_id )
		{
			using( new CScopedTimer( effect_id ) )
			{
				ResourceAsync rs = CResource.LoadAsync( string.Format( "Assets/Galvarex/GALVAREX-Effects/GachaData/Directs/{0}.prefab", effect_id ) );
				yield return new WaitUntil(() => rs.IsDone() );
				// After effects are loaded inactive. _StartScreenplay activates the one for the
				// current prize, and _HideScreenplay deactivates it again.
				rs.LoadPrefab( effect_id, mAfterEffectNode ).SetActive( false );
				rs.ClearReferences();
			}
		}
		IEnumerator Start()
		{
			mInstance = this;
			// Keeps the screen awake during downloads and playback. This is reset after the last
			// reveal and in OnDestroy.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// 処理が完了するまで黒を描画.
			mInput = new CInput();
			CFade.FadeOut( Color.black, 0.0f );
			// シーケンス終了検知用
			mIsEnd = false;
			// リソース取得.
			mGachaCommonData	= DGachaCommon.GetData( mGachaID );
			// The highest-priority prize's rarity decides which tap-before effects are eligible.
			mHighestPriority	= CGachaMenu.GetHighestPriority( mPrizes );
			// 基本演出を取得.
			mPreloadExchangeResources = new List<ExchangeResources>();
			mRarityStarPrefabs = new Dictionary<int, GameObject>();
			CreateScreenplaysListBefore();

			mBeforeEffect = GetTapBeforeScreenplay();
			bool temporary = false;
			// With no tap-before effect for this rarity, a fixed effect is used. The tap-to-start
			// prompt is then replaced by a one-second wait further down.
			if ( mBeforeEffect == null ) {
				temporary = true;
				mBeforeEffect = DGachaEffect.GetData( "gdr_f01_001" );
			}
			yield return mParent.WaitPreloadBG();
			
			// タップ前の演出を読み込んで追加.
			GameObject before_root = null;
			using( new CScopedTimer( mBeforeEffect.m_sNameID ) )
			{
				ResourceAsync rs = CResource.LoadAsync( string.Format( "Assets/Galvarex/GALVAREX-Effects/GachaData/Directs/{0}.prefab", mBeforeEffect.m_sNameID ) );
				yield return new WaitUntil(() => rs.IsDone() );
				using( new CScopedTimer( "instantiate" ) )
				{
					before_root = rs.LoadPrefab( mBeforeEffect.m_sNameID, mBeforeEffectNode );
					rs.ClearReferences();
				}
			}
			// 前後タイムライン演出を制御.
			switch ( mBeforeEffect.m_sNameID ) {
			case "gdr_f001":
				_Setup_gdr_f001();
				break;
			case "gdr_f002":
				_Setup_gdr_f002();
				break;
			case "gdr_f003":
				_Setup_gdr_f003();
				break;
			case "gdr_f004":
				_Setup_gdr_f004();
				break;
			case "gdr_f005":
				_Setup_gdr_f005();
				break;
			}
			// The before effect stays inactive while prize bundles download and after effects
			// load. It is only activated once everything is ready.
			before_root.SetActive( false );
			yield return null;
			
			CFade.FadeOut( Color.black, 0.0f );
			
			// 演出リソース全体をDL.
			List<string> assetbundle_names = new List<string>();
			for ( int i = 0; i < mPrizes.Count; ++i ) {
				string assetbundle_name = mPrizes[i].GetAssetBundleName();
				if ( string.IsNullOrEmpty( assetbundle_name ) == false ) {
					assetbundle_names.Add( assetbundle_name );
				}
			}
			if ( assetbundle_names.Count > 0 ) {
				// 全部ダウンロード.
				yield return CAssetDownloader.SceneDownload( assetbundle_names, true );
			}

			// タップ開始演出生成.
			GameObject gachaStart = CResource.LoadPrefab(
				"Assets/Galvarex/GALVAREX-Effects/GachaData/Directs/gca_tap_start.prefab",
				"gca_tap_start", mBeforeEffectNode );
			gachaStart.SetActive( false );
			yield return null;

			CFade.FadeOut( Color.black, 0.0f );

			for ( int i = 0; i < mPrizes.Count; ++i ) {
				ExchangeResources ex_resources = new ExchangeResources();

				// このインデックスの演出IDで演出を決定する.
				CreateScreenplaysListAfter( mPrizes[i] );	// インデックス毎に提供割合が違うかもしれない.
				ex_resources.mEffectSettingData = GetTapAfterScreenplay();
				ex_resources.mEffectID = ex_resources.mEffectSettingData.m_sNameID;
				// 入手タップ後演出を読み込んで追加.
				yield return AddAfterEffectNode( ex_resources.mEffectID );
				yield return _Preload_backendResources( ex_resources.mEffectID, ex_resources, mPrizes[i] );
				_Preload_rarityStarPrefab( mPrizes[i] );
				// 処理済み演出を登録.
				mPreloadExchangeResources.Add( ex_resources );
			}
			((Component)mBeforeEffectNode).gameObject.GetComponentsInChildren<Camera>( true );

			// 演出をスタート.
			PlayableDirector pd = before_root.GetComponentInChildren<PlayableDirector>();
			before_root.SetActive( true );
			pd?.Play();

			CFade.FadeOut( Color.black, 0.0f );
			yield return null;
			
			// Waits until no request is in flight before sending a new one.
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting)
			    ;

			CNetworkRequest.ReqApiPlayerGets(true);
			CSound.PlayBGM( 0, 46, 0, true, false );

			CFade.FadeIn( Color.black, 0.5f );
			yield return new WaitUntil(() => CFade.IsEnd() );
			
			if ( temporary == false ) {
				gachaStart.SetActive( true );
				PlayableDirector gachastart_anim = gachaStart.GetComponentInChildren<PlayableDirector>();
				gachastart_anim?.Play();
				// Loops the tap-start timeline between frames 61 and 90, which at 30 FPS is about
				// 2.03 s to 3.0 s, until the player taps.
				PlayableDirectorPartialLoop.Init( gachastart_anim, 61, 90 );
				yield return new WaitUntil(() => mInput.IsTouchStart() );
				_CheckVibration();
				yield return null;
				gachaStart.SetActive( false );
			} else {
				yield return new WaitForSeconds( 1.0f );
			}
			
			_DisableFrontendChromatic( before_root );
			mSkipMode = false;
			// Taps are ignored for 0.5 s after the tap-start input.
			mDisableTime = Time.time + 0.5f;
			bool nextEndTimeSkip = false;
			int skipFrames = 0;
			for ( int i = 0; i < mPrizes.Count; ++i ) {
				ShowGachaBackground();
				// Once any reveal turns mSkipMode on, nextEndTimeSkip stays true for the rest of
				// the loop. From then on, every skippable prize is passed over entirely.
				bool isSkipStart = mSkipMode;
				if ( mSkipMode ) {
					nextEndTimeSkip = true;
				}
				mSkipMode = nextEndTimeSkip;
				// Prizes that cannot be skipped are still played even in skip mode. skipFrames
				// counts how many were played that way.
				if ( !mPrizes[i].IsSkippable() ) {
					// スキップ再生ではない演出はスキップ数を保持.
					if ( nextEndTimeSkip ) {
						skipFrames++;
					}
					isSkipStart = false;
				}
				
				if ( isSkipStart ) {
					continue;
				}
				
				// The first reveal is already faded in by the tap-start step, so only later
				// reveals fade in here.
				if ( i != 0 ) {
					CFade.FadeIn( Color.black, 0.2f);
				}
				PlayableDirector pdir = _StartScreenplay( i );	// この中でアクティブに.
				if ( pdir == null ) {
					yield break;
				}
				yield return _WaitScreenplay( pdir, mPreloadExchangeResources[i].mEffectID, mPrizes[i].IsSkippable(), mSkipMode );
				
				CFade.FadeOut( Color.black, 0.2f );
				yield return new WaitUntil(() => CFade.IsEnd() );
				
				_HideScreenplay( i );	// この中で非アクティブに.
			}
			ShowGachaBackground();
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
			int render_buffer_size = 100;
			bool isSpecial = true;
			// 結果.
			for ( int i = 0; i < mPrizes.Count; ++i ){
				mPrizes[i].UnloadDetailImage();
				// UR新規あり
				if( mPrizes[i].mType == CGachaPrize.Type.Chara &&
				    mPrizes[i].mSpecialLevel == 1 &&
				    mPrizes[i].mIsNew ) {
					// After any new-unit scene, the later skill-up screen does not fade in from
					// black itself.
					isSpecial = false;
					CGachaNewJoin.Create(mSafeArea , mPrizes[i].mID, render_buffer_size );
					// Waits until the ADV scene is actually playing before polling
					// CGachaNewJoin.IsEnd, so the end check cannot pass before the scene starts.
					while ( !CAdv.IsPlaying() ) {
						yield return null;
					}
					yield return new WaitUntil( () => CGachaNewJoin.IsEnd() );
				}
			}
			
			if ( CGachaSpUp.HasSpSkillUp( mCurrentResponse ) ) {
				if ( isSpecial ) {
					CFade.FadeIn( Color.black, 0.2f );
				}
				CGachaSpUp.Create( mSafeArea, 2003, mCurrentResponse );
				// Ten frames pass before polling CGachaSpUp.IsEnd, giving the screen time to
				// start.
				for ( int i = 0; i < 10; ++i ) {
					yield return null;
				}
				yield return new WaitUntil( () => CGachaSpUp.IsEnd() );
			}
			
			// The star prefabs were only templates for the result timelines. They are destroyed
			// once the reveals and extra screens are done.
			foreach ( KeyValuePair<int, GameObject> pair in mRarityStarPrefabs ) {
				Destroy( pair.Value );
			}
			mRarityStarPrefabs.Clear();
			CSound.PlayBGM( 0, 3, 0, true, false );
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting );
			CNetworkRequest.ReqApiGachaList();
			ShowGachaBackground();
			yield return null;
			CMissionNotifyManager.Active();
			
			CGachaResult gachaResult = _SetupResult();
			CFade.FadeIn( Color.black, 0.5f );
			yield return new WaitUntil(() => CFade.IsEnd() );
			yield return new WaitUntil(() => gachaResult.IsEnd() );
			mRestart = false;
			// A redraw leaves mRestart set and skips the gacha list request here.
			if ( gachaResult.IsRestart() == true ) {
				// バックエンド反映して再演出.
				mRestart = true;
			} else {
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting );
				CNetworkRequest.ReqApiGachaList();
			}
			// IsEnd reports true from here on. Start resets it at the beginning of each sequence.
			mIsEnd = true;
			
			Destroy( before_root );
			// Submode 8 is requested for a redraw and 0 otherwise.
			CHomeMode.DelSubMode( gachaResult.IsRestart()? 8: 0 );
		}
		private PlayableDirector _StartScreenplay( int index )
		{
			// Child index equals prize index, because Start adds one after-effect node per prize
			// in mPrizes order. mPreloadExchangeResources follows the same order.
			Transform node = mAfterEffectNode.GetChild( index );
			if ( !node ) {
				return null;
			}
			node.gameObject.SetActive( true );
			_PreparePrefabRoot( node );
			
			PlayableDirector pd = node.Find("timeline_root").gameObject.GetComponent<PlayableDirector>();
			pd.time = 0.0d;
			
			if ( mPreloadExchangeResources[index].mEffectID == "gdr_b011" ) {
				_PrepareFriendPrefab( node, mPrizes[index], mPreloadExchangeResources[index] );
			}
			
			// The timeline is evaluated at the skip frame before setup, so the nodes the setup
			// below finds by name are in their shown state. Time is then rewound to 0 for real
			// playback. This lookup throws for an effect ID missing from mScreenplaySkipEndFrame.
			pd.time = mScreenplaySkipEndFrame[mPreloadExchangeResources[index].mEffectID][0] / (double)FPS;
			pd.Evaluate();
			
			switch ( mPreloadExchangeResources[index].mEffectID ) {
			// アイテム系
			case "gdr_b001":
				{
					string _pat_typeicon = "gca_type_icon_flow_01 [Timeline]";
					string _pat_result = "gca_result_fragment [Timeline]";
					_Setup_gdr_b0001( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b002":
				{
					string _pat_typeicon = "gca_type_icon_flow_02 [Timeline]";
					string _pat_result = "gca_result_fragment [Timeline]";
					_Setup_gdr_b0002( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
				// キャラ系
			case "gdr_b003":
				{
					string _pat_typeicon = "gca_type_icon_flow_03 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0003( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b004":
				{
					string _pat_typeicon = "gca_type_icon_flow_04 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0004( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b005":
				{
					string _pat_typeicon = "gca_type_icon_flow_05 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0005( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b006":
				{
					string _pat_typeicon = "gca_type_icon_flow_06 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0006( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b007":
				{
					string _pat_typeicon = "gca_type_icon_flow_07 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0007( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b008":
				{
					string _pat_typeicon = "gca_type_icon_flow_08 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0008( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b009":
				{
					string _pat_typeicon = "gca_type_icon_flow_09 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0009( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
			case "gdr_b010":
				{
					string _pat_typeicon = "gca_type_icon_flow_10 [Timeline]";
					string _pat_result = "gca_result_chara [Timeline]";
					_Setup_gdr_b0010( node, _pat_typeicon, _pat_result, mPrizes[index], mPreloadExchangeResources[index] );
				}
				break;
				case "gdr_b011":
				break;	// フレンド.
			}
			pd.time = 0.0d;
			pd.Play();
			return pd;
		}
		private IEnumerator _WaitScreenplay( PlayableDirector pd, string effectID, bool isSkippable, bool isSkipIn = false )
		{
			if ( mScreenplaySkipEndFrame.ContainsKey( effectID ) ) {
				double skipFrame = mScreenplaySkipEndFrame[effectID][0] / (double)FPS;
				double endFrame = mScreenplaySkipEndFrame[effectID][1] / (double)FPS;
				// Stop waiting at the earlier of the end frame or half a second past the skip
				// frame. For gdr_b001 at 30 FPS that is min(927/30 ≈ 30.9 s, 290/30 + 0.5 ≈ 10.17
				// s), about 10.17 s.
				double terminateTime = System.Math.Min( endFrame, skipFrame + 0.5 );
				while ( true ) {
					if ( pd.time >= terminateTime ) {
						break;
					}

					// Taps before mDisableTime are ignored, so the tap that started the sequence
					// does not also skip the first reveal.
					if ( mInput.IsTouchStart() && mDisableTime < Time.time ) {
						// A skippable reveal ends on the first tap and switches mSkipMode on for
						// the rest of the draw.
						if ( isSkippable ) {
							mSkipMode = true;
							break;
						} else {
							mSkipMode = true;
							if ( pd.time < skipFrame ) {
								HideGachaBackground();
								pd.time = skipFrame;
							} else {
								break;
							}
						}
					}

					// Holds the director at the end frame so it never plays past the last frame.
					if ( pd.time >= endFrame ) {
						pd.time = endFrame;
					}
					yield return null;
				}
			} else {
				yield return new WaitUntil(() => mInput.IsTouchStart() );
			}
		}
		private void _HideScreenplay( int index )
		{
			mAfterEffectNode.GetChild( index )?.gameObject.SetActive( false );
			
			// Reverse order, because destroying children while iterating forward would shift the
			// indices.
			for ( int i = mTemporary.childCount-1; i >= 0; --i ) {
				Destroy( mTemporary.GetChild( i ).gameObject );
			}
		}
		private void _CheckVibration()
		{
		}
		void Update()
		{
			mInput.Update();
		}
		// 演出リスト.
		public List<string> _nodeName = new List<string>();

		// 提供割合を渡すと演出IDが戻ってくるヤツ.
		static public List<DGachaEffectData> CreateScreenplaysListBefore( string gacha_id, string rarity )
		{
			DGachaCommonData gachaCommonData	= DGachaCommon.GetData( gacha_id );
			List<DGachaEffectData> beforeScreenplays = new List<DGachaEffectData>();
			foreach ( KeyValuePair<string, DGachaEffectData> pair in DGachaEffect.GetData() ) {
				// 演出ごとの提供割合はゼロを許さない.
				if ( pair.Value.m_iSameRarityLot <= 0 ) {
					continue;
				}
				if ( pair.Value.m_sGroupID != gachaCommonData.m_sEffGroupBefore ) {
					continue;
				}
				if ( pair.Value.m_sSelectDispRarity != rarity ) {
					continue;
				}
				
				beforeScreenplays.Add( pair.Value );
			}
			return beforeScreenplays;
		}
		private void CreateScreenplaysListBefore()
		{
			mBeforeScreenplays		= new List<DGachaEffectData>();
			foreach ( KeyValuePair<string, DGachaEffectData> pair in DGachaEffect.GetData() ) {
				// 演出ごとの提供割合はゼロを許さない.
				if ( pair.Value.m_iSameRarityLot <= 0 ) {
					continue;
				}
				if ( pair.Value.m_sGroupID != mGachaCommonData.m_sEffGroupBefore ) {
					continue;
				}
				if ( pair.Value.m_sSelectDispRarity != mHighestPriority.Rarity ) {
					continue;
				}
				
				mBeforeScreenplays.Add( pair.Value );
			}
		}
		// 提供割合を渡すと演出IDが戻ってくるヤツ.
		static public List<DGachaEffectData> CreateScreenplaysListAfter( string gacha_id, string rarity )
		{
			DGachaCommonData gachaCommonData	= DGachaCommon.GetData( gacha_id );
			List<DGachaEffectData> afterScreenplays = new List<DGachaEffectData>();
			foreach ( KeyValuePair<string, DGachaEffectData> pair in DGachaEffect.GetData() ) {
				// 演出ごとの提供割合はゼロを許さない.
				if ( pair.Value.m_iSameRarityLot <= 0 ) {
					continue;
				}
				if ( pair.Value.m_sGroupID != gachaCommonData.m_sEffGroupAfter ) {
					continue;
				}
				if ( pair.Value.m_sSelectDispRarity != rarity ) {
					continue;
				}
				
				afterScreenplays.Add( pair.Value );
			}
			return afterScreenplays;
		}
		private void CreateScreenplaysListAfter( CGachaPrize prize )
		{
			mAfterScreenplays		= new List<DGachaEffectData>();
			foreach ( KeyValuePair<string, DGachaEffectData> pair in DGachaEffect.GetData() ) {
				// 演出ごとの提供割合はゼロを許さない.
				if ( pair.Value.m_iSameRarityLot <= 0 ) {
					continue;
				}
				if ( pair.Value.m_sGroupID != mGachaCommonData.m_sEffGroupAfter ) {
					continue;
				}
				if ( pair.Value.m_sSelectDispRarity != prize.Rarity ) {
					continue;
				}
				
				mAfterScreenplays.Add( pair.Value );
			}
		}
		/// <summary>
		/// Picks the tap-before effect from mBeforeScreenplays, which must be built first by
		/// CreateScreenplaysListBefore.
		/// </summary>
		private DGachaEffectData GetTapBeforeScreenplay()
		{
			int total_lot = 0;
			foreach ( DGachaEffectData data in mBeforeScreenplays ) {
				total_lot += data.m_iSameRarityLot;
			}
			if ( total_lot > 0 ) {
				// Weighted lot. With weights 3 and 1 the total is 4 and Next(0,4) returns 0 to 3.
				// The values 0 to 2 pick the first entry and 3 picks the second. An empty list or
				// all-zero weights return null.
				int random_lot = mParent.mRandom.Next(0, total_lot);
				foreach ( DGachaEffectData data in mBeforeScreenplays ) {
					if ( random_lot < data.m_iSameRarityLot ) {
						return data;
					} else {
						random_lot -= data.m_iSameRarityLot;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Picks the after effect for the prize whose list CreateScreenplaysListAfter built most
		/// recently, so these two calls must stay paired per prize.
		/// </summary>
		private DGachaEffectData GetTapAfterScreenplay()
		{
			int total_lot = 0;
			foreach ( DGachaEffectData data in mAfterScreenplays ) {
				total_lot += data.m_iSameRarityLot;
			}
			if ( total_lot > 0 ) {
				// Same weighted lot as GetTapBeforeScreenplay, over the list that
				// CreateScreenplaysListAfter built for the current prize.
				int random_lot = mParent.mRandom.Next(0, total_lot);
				foreach ( DGachaEffectData data in mAfterScreenplays ) {
					if ( random_lot < data.m_iSameRarityLot ) {
						return data;
					} else {
						random_lot -= data.m_iSameRarityLot;
					}
				}
			}
			return null;
		}
		private void _Preload_rarityStarPrefab( CGachaPrize prize )
		{
			// Rarity strings hold the star count in the third character, so "cr5" gives 5. A
			// string shorter than three characters or a non-digit there makes int.Parse throw.
			int rarity = int.Parse( prize.Rarity.Substring( 2, 1 ) );
			// One star prefab is loaded per star count, shared by every prize with that count. It
			// sits under mInvisibleNode so it is never drawn directly.
			if ( !mRarityStarPrefabs.ContainsKey( rarity ) ) {
				GameObject go = CResource.LoadPrefab(
					string.Format("Assets/Galvarex/GALVAREX-Effects/GachaData/Directs/ResultStars_{0:00}.prefab", rarity ),
					string.Format("rarityStars{0}", rarity ),
					mInvisibleNode );
				mRarityStarPrefabs[ rarity ] = go;
			}
			return;
		}
		private CGachaResult _SetupResult()
		{
			return CGachaResult.Create( mParent, mPrizes, mSafeArea );
		}
		public void HideGachaBackground()
		{
			if ( mBeforeEffectNode==null || mBeforeEffectNode.childCount < 1)
			{
				return;
			}
			
			((Component)mBeforeEffectNode.GetChild(0).Find("timeline_root/effect_root"))?.gameObject.SetActive( false );
			return;
		}
		// ガチャ背景を表示.
		public void ShowGachaBackground()
		{
			if ( mBeforeEffectNode==null || mBeforeEffectNode.childCount < 1)
			{
				return;
			}

			((Component)mBeforeEffectNode.GetChild(0).Find("timeline_root/effect_root"))?.gameObject.SetActive( true );
			return;
		}

		private IEnumerator _Preload_backendResources( string type, ExchangeResources exResource, CGachaPrize prize )
		{
			prize.OpenAssetBundle( this );
			exResource.mDetailImage = prize.LoadDetailImage();
			yield return null;
		}
		private Type[] _TraversalGetTrack<Type>( TimelineAsset timeline, string name ) where Type : class
		{
			// Clears _nodeName before each walk of the timeline outputs.
			_nodeName.Clear();
			List<Type> ct = new List<Type>();
			_TraversalGetTrack<Type>( timeline.outputs, name, ct );
			return ct.ToArray();
		}
		// Walks every output track, group tracks included, and collects the clip assets of type
		// Type on the tracks called name. Each visited track name is noted in _nodeName.
		private void _TraversalGetTrack<Type>( IEnumerable<PlayableBinding> outputs, string name, List<Type> ct ) where Type : class
		{
			foreach ( var output in outputs ) {
				_TraversalGetTrack<Type>( output.sourceObject as TrackAsset, name, ct );
			}
		}
		private void _TraversalGetTrack<Type>( TrackAsset track, string name, List<Type> ct ) where Type : class
		{
			if ( track == null ) {
				return;
			}
			_nodeName.Add( track.name );
			if ( track.name == name ) {
				foreach ( var clip in track.GetClips() ) {
					if ( clip.asset is Type asset ) {
						ct.Add( asset );
					}
				}
			}
			foreach ( var child in track.GetChildTracks() ) {
				_TraversalGetTrack<Type>( child, name, ct );
			}
		}
		// The after-effect prefab plays from its timeline root, with the 16:9 camera fit.
		private void _PreparePrefabRoot( Transform node )
		{
			node.Find( "timeline_root" ).gameObject.SetActive( true );
			_SetupCameraModifier( node.gameObject );
		}
		// The friend effect has no type-icon or result part of its own; only the end of the
		// effect is watched, as for the other results.
		private void _PrepareFriendPrefab( Transform node, CGachaPrize prize, ExchangeResources exResource )
		{
			_SetupResultFlowChecker( node.gameObject );
		}
		private void _SetupResultFlowChecker( GameObject go )
		{
			// 演出終了チェック.
			CCheckResultActive ftag = go.GetComponent<CCheckResultActive>();
			if ( ftag == null ) {
				// Adds the checker only if it is missing, so the same result prefab can be set up
				// again.
				ftag = go.AddComponent<CCheckResultActive>();
			}
			ftag.SetSequence( this );
			
			_InactiveCameras( go );
			_InactivePostProcess( go );
		}
		// EffectCamera以外のカメラを無効化
		private void _InactiveCameras( GameObject go )
		{
			foreach ( Camera cam in go.GetComponentsInChildren<Camera>( true ) )
			{
				// Only cameras named "EffectCamera" stay enabled. All others in the result prefab
				// are turned off.
				cam.enabled = cam.gameObject.name == "EffectCamera";
			}
		}
		private void _SetupResultFlowForFragment( GameObject go, CGachaPrize prize, ExchangeResources exResource )
		{
			_SetupResultFlowChecker( go );
			
			Transform result = go.transform.Find( "timeline_root/result_discharge" );
			
			// カード名.
			DFragmentData data = DFragment.GetData( prize.mID );
			// An unknown fragment ID leaves the name, stars, background and image untouched.
			if ( data == null ) {
				return;
			}
			((Component)result.Find("ResultNameGroup/NameGroup/txt_name")).gameObject.GetComponent<TMP_Text>().text = data.m_sName;
			
			// レア度表示.
			int rarity = int.Parse( prize.Rarity.Substring( 2, 1 ) );
			PlayableDirector pd = go.transform.Find( "timeline_root" ).gameObject.GetComponent<PlayableDirector>();
			if ( pd != null ) {
				TimelineAsset ta = pd.playableAsset as TimelineAsset;
				foreach ( var track in _TraversalGetTrack<ControlPlayableAsset>( ta, "Stars" ) ) {
					// Points every "Stars" control track at the shared star prefab for this
					// rarity. The key must already have been preloaded by
					// _Preload_rarityStarPrefab.
					track.prefabGameObject = mRarityStarPrefabs[rarity];
				}
				// The "New" control track prefab shows its timeline only for newly obtained
				// prizes.
				foreach ( var track in _TraversalGetTrack<ControlPlayableAsset>( ta, "New" ) ) {
					track.prefabGameObject.transform.Find("timeline_root").gameObject.SetActive( prize.mIsNew );
				}
			}
			
			//-----------------------------------------
			// 追加演出.
			var flash = go.transform.Find( "timeline_root/effect_root/rarity_effects" );
			switch ( prize.Rarity ) {
			case "fr1":
			case "fr2":
				_SetupBgEffect( go.transform, 0 );
				break;
			case "fr3":
				_SetupBgEffect( go.transform, 0 );
				break;
			case "fr4":
				_SetupBgEffect( go.transform,  1);
				break;
			case "fr5":
				_SetupBgEffect( go.transform, 2 );
				break;
			}
			
			//------------------------------カード画像表示.
			var sr = result.Find("FragmentImage")?.gameObject.GetComponent<SpriteRenderer>();
			if ( sr ) {
				sr.sprite = exResource.mDetailImage;
			}
		}
		private void _SetupResultFlowForCharacter( GameObject go, CGachaPrize prize, ExchangeResources exResource )
		{
			_SetupResultFlowChecker( go );
			
			Transform result = go.transform.Find( "timeline_root/result_discharge" );
			
			// キャラ名.
			DCharacterData data = DCharacter.GetData( prize.mID );
			// An unknown character ID leaves the result unconfigured in the same way.
			if ( data == null ) {
				return;
			}
			DCharacterSettingData data2 = DCharacterSetting.GetData( data.m_sCharaSetID[0] );
			((Component)result.Find("ResultNameGroup/NameGroup/txt_name")).gameObject.GetComponent<TMP_Text>().text = data2.m_sName;
			
			// レア度表示.
			int rarity = int.Parse( prize.Rarity.Substring( 2, 1 ) );
			PlayableDirector pd = go.transform.Find("timeline_root").gameObject.GetComponent<PlayableDirector>();
			if ( pd != null ) {
				TimelineAsset ta = pd.playableAsset as TimelineAsset;
				foreach ( var track in _TraversalGetTrack<ControlPlayableAsset>( ta, "Stars" ) ) {
					track.prefabGameObject = mRarityStarPrefabs[rarity];
				}
				foreach ( var track in _TraversalGetTrack<ControlPlayableAsset>( ta, "New" ) ) {
					track.prefabGameObject.transform.Find("timeline_root").gameObject.SetActive( prize.mIsNew );
				}

				// クラス名.
				string typename = data.m_sTypeID.Substring(5, data.m_sTypeID.Length-5).ToUpper();
				((Component)result.Find("ResultNameGroup/RareGroup/Type/txt_type_name")).gameObject.GetComponent<TMP_Text>().text = typename;

				// クラスアイコン.
				string	icon_name	= "Class/" + CIconUtility.GetTypeIcon( data ,0) + ".png";
				((Component)result.Find("ResultNameGroup/RareGroup/Type/spr_type_icon")).gameObject.GetComponent<SpriteRenderer>().
					sprite = CResource.LoadSprite( icon_name, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
			}
			
			//-----------------------------------------
			// 追加演出.
			var flash = go.transform.Find( "timeline_root/effect_root/rarity_effects" );
			switch ( prize.Rarity ) {
			case "cr1":
			case "cr2":
				_SetupBgEffect( go.transform, 0 );
				break;
			case "cr3":
				_SetupBgEffect( go.transform, 0 );
				break;
			case "cr4":
				_SetupBgEffect( go.transform,  1);
				break;
			case "cr5":
				_SetupBgEffect( go.transform, 2 );
				break;
			}

			//------------------------------カード画像表示. 
			var images = result.Find( "spr_result_image" ).gameObject.GetComponentsInChildren<SpriteRenderer>( true );
			foreach ( var im in images ) {
				im.sprite = exResource.mDetailImage;
			}
		}
		private void _SwitchResultRarity( Transform root, string effectName )
		{
			_SetupTypeIconRarity( root, effectName );
		}
		
		private void _SetupBgEffect( Transform root, int type )
		{
			// The blue, yellow and rarity effect nodes must exist. The rainbow background and the
			// line motion nodes are optional.
			root.Find("timeline_root/bg_blue").gameObject.SetActive( type == 0 );
			root.Find("timeline_root/bg_yellow").gameObject.SetActive( type == 1 );
			root.Find("timeline_root/bg_rainbow")?.gameObject.SetActive( type == 2 );
			root.Find("timeline_root/effect_root/rarity_effects/vfx_rarity_result_blue").gameObject.SetActive( type == 0 );
			root.Find("timeline_root/effect_root/rarity_effects/vfx_rarity_result_yellow").gameObject.SetActive( type == 1 );
			root.Find("timeline_root/effect_root/rarity_effects/vfx_rarity_result_rainbow").gameObject.SetActive( type == 2 );
			root.Find("timeline_root/Canvas/Object/line_motion_b")?.gameObject.SetActive( type == 0 );
			// The yellow line motion is shown for types 1 and 2, so there is no separate rainbow
			// line.
			root.Find("timeline_root/Canvas/Object/line_motion_y")?.gameObject.SetActive( type != 0 );
		}
		private void _SetupTypeIconFlowForFragment( string effectid, GameObject go, CGachaPrize prize )
		{
			_InactivePostProcess( go );
			
			// クラスアイコン.
			var icon_01 = go.transform.Find( "timeline_root/img_icn_class_icon_01" ).gameObject.GetComponentsInChildren<SpriteRenderer>();
			var icon_02 = go.transform.Find( "timeline_root/img_icn_class_icon_02" ).gameObject.GetComponentsInChildren<SpriteRenderer>();
			var icon_03 = go.transform.Find( "timeline_root/img_icn_class_icon_03" ).gameObject.GetComponentsInChildren<SpriteRenderer>();
			var flash = go.transform.Find( "timeline_root/effect_root/rarity_effects" );
			string icon_str;
			switch ( prize.Rarity ) {
			case "fr1":
			case "fr2":
			default:
				_SetupTypeIconRarity( flash, "rarity_r_01" );
				icon_str = "Class/com_icon_class_fr01_l.png";
				break;
			case "fr3":
				_SetupTypeIconRarity( flash, "rarity_b_01" );
				icon_str = "Class/com_icon_class_fr02_l.png";
				break;
			case "fr4":
				_SetupTypeIconRarity( flash, "rarity_b_01" );
				icon_str = "Class/com_icon_class_fr03_l.png";
				break;
			case "fr5":
				_SetupTypeIconRarity( flash, "rarity_o_01" );
				icon_str = "Class/com_icon_class_fr03_l.png";
				break;
			}
			Sprite image = CResource.LoadSprite( icon_str, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
			foreach ( var icon in icon_01 ) {
				icon.sprite = image;
			}
			((Component)go.transform.Find("timeline_root/mask_white_01")).gameObject.GetComponent<SpriteMask>().sprite = image;
			
			//-----------------------------------------
			// 各種演出初期化.
			Dictionary<string, string> dict;
			string effect_name;
			// Applied after the rarity switch, so any entry in mTypeIconRarityEffects overrides
			// the default frame picked there.
			if ( mTypeIconRarityEffects.TryGetValue( effectid, out dict ) )
			{
				if ( dict.TryGetValue( prize.Rarity, out effect_name ) )
				{
					_SetupTypeIconRarity( flash, effect_name );
				}
			}
		}
		// キャラ枠演出共通.
		private void _SetupTypeIconRarity( Transform root, string effect_id )
		{
			// Activates only the child named effect_id. If no child matches, every child ends up
			// inactive.
			for ( int i = 0; i < root.childCount; ++i ) {
				GameObject go = root.GetChild(i).gameObject;
				go.SetActive( go.name == effect_id );
			}
		}
		private void _SetupTypeIconFlowForCharacter( string effectid, GameObject go, CGachaPrize prize )
		{
			_InactivePostProcess( go );
			
			// クラスアイコン.
			var icon_01 		= go.transform.Find( "timeline_root/img_icn_class_icon_01" );
			var icon_02 		= go.transform.Find( "timeline_root/img_icn_class_icon_02" );
			var icon_03 		= go.transform.Find( "timeline_root/img_icn_class_icon_03" );
			var flash 			= go.transform.Find( "timeline_root/effect_root/rarity_effects" );
			var icons_01		= icon_01.gameObject.GetComponentsInChildren<SpriteRenderer>();
			var icons_02		= icon_02.gameObject.GetComponentsInChildren<SpriteRenderer>();
			var icons_03		= icon_03.gameObject.GetComponentsInChildren<SpriteRenderer>();
			
			DCharacterData data = DCharacter.GetData( prize.mID );
			
			string icon_str;
			Sprite image;
			
			// Large class icon for the character. It is used by every branch and also by the mask
			// below.
			icon_str = "Class/" + CIconUtility.GetTypeIcon( data, 0 ) + "_l.png";
			image = CResource.LoadSprite( icon_str, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
			
			switch ( effectid ) {
			// 共通の通常枠.
			case "gdr_b003":
			case "gdr_b008":
			case "gdr_b010":
			case "gdr_b011":
				foreach ( var icon in icons_01 ) {
					icon.sprite = image;
				}
				break;
			case "gdr_b004":
				string	icon_str2;
				switch ( prize.Rarity ) {
				case "cr1":
				case "cr2":
				default:
					icon_str2 = "Class/com_icon_class_fr01_l.png";
					break;
				case "cr3":
					icon_str2 = "Class/com_icon_class_fr02_l.png";
					break;
				case "cr4":
					icon_str2 = "Class/com_icon_class_fr03_l.png";
					break;
				case "cr5":
					icon_str2 = "Class/com_icon_class_fr03_l.png";
					break;
				}
				Sprite	image2	= CResource.LoadSprite( icon_str2, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				foreach ( var icon in icons_01 ) {
					icon.sprite = image2;
				}
				// 獲得したクラスを表示.
				foreach ( var icon in icon_02.gameObject.GetComponentsInChildren<SpriteRenderer>() ) {
					icon.sprite = image;
				}
				break;
			case "gdr_b005":
				Sprite	image3	= CResource.LoadSprite( "Class/com_icon_class_fr02_l.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				foreach ( var icon in icons_01 ) {
					icon.sprite = image3;
				}
				
				// Replaces the last seven characters, a digit plus "_l.png", with "2_l.png". For
				// example "Class/abc01_l.png" becomes "Class/abc02_l.png".
				image3	= CResource.LoadSprite( icon_str.Substring(0, icon_str.Length-7 ) + "2_l.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				
				foreach ( var icon in icon_02.gameObject.GetComponentsInChildren<SpriteRenderer>() ) {
					icon.sprite = image3;
				}
				
				foreach ( var icon in icon_03.gameObject.GetComponentsInChildren<SpriteRenderer>() ) {
					icon.sprite = image;
				}
				break;
			case "gdr_b006":
			case "gdr_b009":
				Sprite	image4	= CResource.LoadSprite( "Class/com_icon_class_fr03_l.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				foreach ( var icon in icons_01 ) {
					icon.sprite = image4;
				}
				foreach ( var icon in icon_02.gameObject.GetComponentsInChildren<SpriteRenderer>() ) {
					icon.sprite = image;
				}
				break;
			case "gdr_b007":
				// Same "…2_l.png" variant of the class icon as gdr_b005 uses.
				Sprite	image5	= CResource.LoadSprite( icon_str.Substring(0, icon_str.Length-7 ) + "2_l.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				foreach ( var icon in icons_01 ) {
					icon.sprite = image5;
				}
				foreach ( var icon in icon_02.gameObject.GetComponentsInChildren<SpriteRenderer>() ) {
					icon.sprite = image;
				}
				break;
			}
			((Component)go.transform.Find("timeline_root/mask_white_01")).gameObject.GetComponent<SpriteMask>().sprite = image;
			
			//-----------------------------------------
			// 各種演出初期化.
			Dictionary<string, string> dict;
			string effect_name;
			// Same override as in _SetupTypeIconFlowForFragment, keyed by effect ID and then
			// rarity.
			if ( mTypeIconRarityEffects.TryGetValue( effectid, out dict ) )
			{
				if ( dict.TryGetValue( prize.Rarity, out effect_name ) )
				{
					_SetupTypeIconRarity( flash, effect_name );
				}
			}
		}
		private void _SetupCameraModifier( GameObject go )
		{
			if ( go == null ) {
				return;
			}
			Camera[] cameras = go.GetComponentsInChildren<Camera>( true );
			foreach ( Camera cam in cameras ) {
				// Adds Projection16_9 once per camera, including inactive ones, so repeated setup
				// does not stack components.
				if ( !cam.gameObject.GetComponent<Projection16_9>() )
				{
					cam.gameObject.AddComponent<Projection16_9>();
				}
			}
		}
		private void _SetupMainFlow( GameObject go, CGachaPrize prize )
		{
			if ( go == null ) {
				return;
			}
		}
		private void _InactivePostProcess( GameObject go )
		{
			PostProcessVolume[] volumes = go.GetComponentsInChildren<PostProcessVolume>( true );
			foreach ( PostProcessVolume vol in volumes ) {
				vol.enabled = false;
			}
		}
		private void _Setup_gdr_b0001( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForFragment( "gdr_b001", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForFragment( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0002( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForFragment( "gdr_b002", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForFragment( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0003( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource  )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b003", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0004( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource  )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b004", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0005( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b005", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0006( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b006", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0007( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b007", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0008( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b008", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0009( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource )
		{
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b009", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _Setup_gdr_b0010( Transform root, string typeiconNode, string resultNode, CGachaPrize prize, ExchangeResources exResource ) {
			Transform typeicon = root.Find( typeiconNode );
			if ( typeicon ) {
				_SetupCameraModifier( typeicon.gameObject );
				_SetupTypeIconFlowForCharacter( "gdr_b010", typeicon.gameObject, prize );
			}
			Transform result = root.Find( resultNode );
			if ( result ) {
				_SetupCameraModifier( result.gameObject );
				_SetupResultFlowForCharacter( result.gameObject, prize, exResource );
			}
		}
		private void _SetupResultFlowForItem( GameObject go, CGachaPrize prize, ExchangeResources exResource )
		{
			_SetupResultFlowChecker( go );
			
			// アイコン.
			var icon = go.transform.Find( "timeline_root/Canvas/Object/obj_item" ).gameObject.GetComponent<UnityEngine.UI.Image>();
			icon.sprite = exResource.mDetailImage;
			var bigIcon = go.transform.Find( "timeline_root/Canvas/Object/obj_item/Icon_item_160x160" );
			var itemData = DItemSetting.GetData( prize.mID );
			bigIcon.gameObject.SetActive( false );
			// The large icon is hidden before the item lookup, so it stays hidden even when no
			// item data exists.
			if ( itemData == null ) {
				return;
			}
			
			// 名称.
			var nameBox = go.transform.Find( "timeline_root/result_discharge/ResultNameGroup/NameGroup/txt_name" );
			nameBox.gameObject.GetComponent<TMP_Text>().text = itemData.m_sName;
			
			var flash = go.transform.Find( "timeline_root/effect_root/rarity_effects" );
			switch ( prize.Rarity ) {
			case "ir1":
			case "ir2":
			case "ir3":
				_SetupBgEffect( go.transform, 0 );
				break;
			case "ir4":
			case "ir5":
				_SetupBgEffect( go.transform, 1 );
				break;
			}
		}
		
		private void _SetupTimelineModifier( GameObject go, int startFrame, int endFrame )
		{
			PlayableDirector pd = go.GetComponentInChildren<PlayableDirector>();

			PlayableDirectorPartialLoop.Init( pd, startFrame, endFrame );
		}
		private void _DisableFrontendChromatic( GameObject go )
		{
			PostProcessVolume[] volumes = go.GetComponentsInChildren<PostProcessVolume>( true );
			
			foreach ( PostProcessVolume vol in volumes ) {
				// Turns off only the chromatic aberration volumes and turns every other volume on.
				vol.enabled = !vol.gameObject.name.StartsWith( "chromatic_aberration_" );
			}
		}
		private void _Setup_gdr_f001()
		{
			// Only gdr_f001 is looked up as a named child. The other before effects apply to the
			// whole node.
			Transform node = mBeforeEffectNode.Find( "gdr_f001" );
			_SetupCameraModifier( node.gameObject );
			_SetupTimelineModifier( node.gameObject, mScreenplaySkipEndFrame["gdr_f001"][0], mScreenplaySkipEndFrame["gdr_f001"][1] );
		}
		private void _Setup_gdr_f002()
		{
			_SetupCameraModifier( mBeforeEffectNode.gameObject );
			_SetupTimelineModifier( mBeforeEffectNode.gameObject, mScreenplaySkipEndFrame["gdr_f002"][0], mScreenplaySkipEndFrame["gdr_f002"][1] );
		}
		private void _Setup_gdr_f003()
		{
			_SetupCameraModifier( mBeforeEffectNode.gameObject );
			_SetupTimelineModifier( mBeforeEffectNode.gameObject, mScreenplaySkipEndFrame["gdr_f003"][0], mScreenplaySkipEndFrame["gdr_f003"][1] );
		}
		private void _Setup_gdr_f004()
		{
			_SetupCameraModifier( mBeforeEffectNode.gameObject );
			_SetupTimelineModifier( mBeforeEffectNode.gameObject, mScreenplaySkipEndFrame["gdr_f004"][0], mScreenplaySkipEndFrame["gdr_f004"][1] );
		}
		private void _Setup_gdr_f005()
		{
			_SetupCameraModifier( mBeforeEffectNode.gameObject );
			_SetupTimelineModifier( mBeforeEffectNode.gameObject, mScreenplaySkipEndFrame["gdr_f005"][0], mScreenplaySkipEndFrame["gdr_f005"][1] );
		}
	}
}
