/*
 * Builds and runs the tappable stage markers on the world map for the current world. Create keeps
 * only the world's stages that are registered in the quest list and still have a quest that is not
 * deleted. For each one it loads an icon prefab at the stage's map position and links its button
 * to _PushButton, passing the symbol as the button's parameter. It also marks the recommended
 * stage and the stage of the last quest played. Update must run every frame to drive the buttons
 * and any open stage panel. While m_StageInfo is non-null, further presses are ignored until
 * StageInfoBackKey clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;

namespace Galvarex.Home
{
	/// <summary>
	/// Owns one CSymbolData per visible stage plus the shared button controller, so SymbolData,
	/// GetSymbolData and the per-symbol setters only work after Create has filled the list.
	/// </summary>
	public class CHomeWorldStageSymbol
	{
		/// -------------------------------------
		/// シンボルアニメーションタイプ
		/// <summary>
		/// シンボルアニメーションタイプ
		/// </summary>
		public enum Anime
		{
			/// <summary>
			/// 通常
			/// </summary>
			Stay = 0,

			/// <summary>
			/// 拡大
			/// </summary>
			In,
			
			/// <summary>
			/// 縮小
			/// </summary>
			Out,
		}

		
		/// <summary>
		/// シンボルデータ
		/// </summary>
		public class CSymbolData
		{
			/// <summary>
			/// Map-space coordinates with the origin at the map's top-left and y growing downward;
			/// they are converted to a centred anchoredPosition when the icon is placed.
			/// </summary>
			public Vector3			m_Position;			// 座標
			public string 			m_Name;				// クエスト名
			public CQuestList.Type	m_StatusType;		// クエストの状態
			public Transform		m_StgIconTrans;		// シンボル
			public CButton			m_Button;			// シンボルのボタン
			public DQuestStageData	m_StageData;		// ステージデータ
			public Sprite			m_IconSprite;		// ボタン用スプライト
			public CAnimation		m_Animetion;		// アニメーション
			/// <summary>
			/// Set during Create when IsNextStage is true; GetNextStage returns the first symbol
			/// carrying it.
			/// </summary>
			public bool				m_bNext;			// 推奨クエストか

			/// <summary>
			/// Only created for recommended stages; left null otherwise.
			/// </summary>
			public GameObject		m_NextIcon;			// 推奨クエストアイコン
		}

		
		//---------------------------------
		// シンボルデータ
		//---------------------------------
		public List<CSymbolData> SymbolData { get { return m_SymbolData; } }
		/// <summary>
		/// Filled once by Create in world stage order; every lookup below searches it in that
		/// order.
		/// </summary>
		private List<CSymbolData>	m_SymbolData = new List<CSymbolData>();

		
		//---------------------------------
		// メンバ
		//---------------------------------
		private Vector2				m_MapSize;			// マップのサイズ
		private Transform			m_SymbolTrans;		// シンボルを作成する親
		/// <summary>
		/// Initialized in the constructor with the map canvas RectTransform, so buttons added in
		/// Create depend on that canvas.
		/// </summary>
		private CButtonCtr			m_BtnCtr = new CButtonCtr();
		private Transform			m_UiCanvas;			// UIキャンバス
		private Transform			m_FilterCanvas;		// フィルターキャンバス
		/// <summary>
		/// Non-null exactly while a stage panel is open; _PushButton and OpenStageInfo test it to
		/// keep a second panel from opening.
		/// </summary>
		public CHomeWorldStageInfo	m_StageInfo;		// ステージ情報
		private CAssetBundleCollectorMonoBehaviour	m_MonoBehaviour;


		//-----------------------------------------------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_MapCanvas"></param>
		public CHomeWorldStageSymbol( Transform i_MapCanvas, Transform i_UiCanvas, Transform i_FilterCanvas, Transform i_SymbolTrans, CAssetBundleCollectorMonoBehaviour i_MonoBehaviour )
		{
			m_UiCanvas = i_UiCanvas;
			m_FilterCanvas = i_FilterCanvas;
			m_SymbolTrans = i_SymbolTrans;
			m_MonoBehaviour = i_MonoBehaviour;

			// The button controller must be initialized before Create calls AddButton.
			m_BtnCtr.Initialize( i_MapCanvas.GetComponent<RectTransform>() );
		}

		
		/// <summary>
		/// 作成
		/// </summary>
		/// <param name="i_MapTrans"></param>
		public void Create( Transform i_MapTrans )
		{
			int			iASBID;

			// ステージシンボルアセットバンドル
			iASBID = CAssetBundleMgr.Open("stage_icon.arc");

			// The map size is cached here because SetPosition and the icon placement below convert
			// map coordinates against it.
			RectTransform rectMap = i_MapTrans.GetComponent<RectTransform>();
			m_MapSize = rectMap.sizeDelta;

			// ワールド情報
			DQuestWorldData worldData = DQuestWorld.GetData( CGameWork.m_BattleData.m_WorldID );

			// ステージ情報取得
			foreach( string stageID in worldData.m_sStageID )
			{
				// A stage whose quest-list type is None is not registered, so it gets no symbol.
				CQuestList.Type stageType = CQuestList.GetType( CQuestList.Category.Stage, stageID );

				// クエストに登録してあるステージのみ対象
				if( stageType == CQuestList.Type.None ) continue;

				DQuestStageData stage = DQuestStage.GetData( stageID );
				if( stage == null ) continue;

				// ステージに紐づくクエストがすべて削除済みならスキップ
				bool bAllDeleted = true;
				// An empty ID ends the scan, and IDs with no quest data are skipped. A stage whose
				// listed quests are all empty, missing or deleted therefore keeps bAllDeleted true
				// and is hidden.
				foreach( string questID in stage.m_sQuestID )
				{
					if( string.IsNullOrEmpty( questID ) )
					{
						break;
					}

					DQuestData questData = DQuest.GetData(questID);
					if( questData == null )
					{
						continue;
					}

					if( !CQuestList.IsDeleteQuestAlready( questData ) )
					{
						bAllDeleted = false;
						break;
					}
				}

				// 削除済みクエストしか含まないステージは非表示
				if( bAllDeleted )
				{
					continue;
				}

				// シンボル作成
				CSymbolData data = new CSymbolData();
				data.m_Name = stage.m_sStageName;
				data.m_StageData = stage;
				data.m_StatusType = stageType;
				// Passes false because the icon transform does not exist yet; only m_Position is
				// stored, and the loop below places the icon.
				SetPosition( data, stage.m_iPosX, stage.m_iPosY, false );

				// リストに登録
				m_SymbolData.Add( data );
			}

			// シンボル
			foreach( CSymbolData symbol in m_SymbolData )
			{
				string sName = "";

				if( symbol.m_StageData.m_sBaseImgSize == "L" )
				{
					// でかボタン
					sName = "Icon_Quest_Stage_field_new_Var_Large.prefab";
				}
				else
				{
					// 通常ボタン
					sName = "Icon_Quest_Stage_field_new.prefab";
				}

				symbol.m_StgIconTrans = CResource.LoadPrefabTrans( sName, "Icon_Quest_Stage_field", m_SymbolTrans, UtDefine.EAssetBundleType.UI_Quest );
				// Converts top-left map coordinates to a centre-anchored position: with a 1000x800
				// map and a stage at (100, 50), x = -500 + 100 = -400 and y = 400 - 50 = 350.
				symbol.m_StgIconTrans.GetComponent<RectTransform>().anchoredPosition
					= new Vector3( -( m_MapSize.x / 2f ) + symbol.m_Position.x, ( m_MapSize.y / 2f ) - symbol.m_Position.y );

				// ステージ名表示
				symbol.m_StgIconTrans.Find( "Object/Button_Symbol/Name_Stage/Text_Stage")
					.GetComponent<TextMeshProUGUI>().text = symbol.m_Name;

				// ボタン
				symbol.m_Button = m_BtnCtr.AddButton(
					"SymbolBtnKey",
					symbol.m_StgIconTrans.Find( "Object/Button_Symbol" ).gameObject,
					_PushButton
				);
				// _PushButton reads this object back to learn which stage was pressed.
				symbol.m_Button.SetParamObject( symbol );
				symbol.m_Button.SetAnimeForm( CButton.EAnimeForm.Switch );

				// 無効化
				if( symbol.m_StatusType == CQuestList.Type.None )
				{
					symbol.m_Button.Interactable( false );
				}

				// シンボルアイコン
				Sprite uiSymbol = CResource.LoadSpriteCreate(
					"StageIcon/" + symbol.m_StageData.m_sBaseImg + ".png",
					UtDefine.EAssetBundleType.UI_Data_Common_Icon
				);

				// ボタン用
				symbol.m_StgIconTrans.Find( "Object/Button_Symbol/Icon_Symbol" )
					.GetComponent<Image>().sprite = uiSymbol;

				// 押した時用
				symbol.m_StgIconTrans.Find( "Object/Button_Symbol/Add_Symbol" )
					.GetComponent<Image>().sprite = uiSymbol;

				// 無効の時用
				symbol.m_StgIconTrans.Find( "Object/Button_Symbol/Dissable_Symbol" )
					.GetComponent<Image>().sprite = uiSymbol;

				// キャッシュしておく
				symbol.m_IconSprite = uiSymbol;

				// アニメーション
				symbol.m_Animetion = new CAnimation( symbol.m_StgIconTrans.GetComponent<Animator>(), false );
				// The Anime enum values serve as animation slot indices, so the enum and these
				// three registrations must stay in step.
				symbol.m_Animetion.SetIndex( (int)Anime.Stay, "que_icon_stage_symbol_act_stay" );
				symbol.m_Animetion.SetIndex( (int)Anime.In, "que_icon_stage_symbol_act_in" );
				symbol.m_Animetion.SetIndex( (int)Anime.Out, "que_icon_stage_symbol_act_out" );
				symbol.m_Animetion.PlayIndex( (int)Anime.Stay );

				// 推奨クエスト表示
				if( IsNextStage(symbol) )
				{
					// The flag is stored so GetNextStage can find the recommended stage later
					// without re-querying quest states.
					symbol.m_bNext = true;

					// アイコン作成
					symbol.m_NextIcon = CResource.LoadPrefab( "Next_Cursor.prefab", "Next_Cursor", symbol.m_StgIconTrans, UtDefine.EAssetBundleType.UI_Quest );

					// 座標調整
					RectTransform iconRect = symbol.m_NextIcon.GetComponent<RectTransform>();
					CGameObjCtr.SetRectTransformAnchor( iconRect, new Vector2( 0.5f, 0.5f ), new Vector2( 0.5f, 0.5f ) );
					CGameObjCtr.SetRectTransformPivot( iconRect, new Vector2( 0.5f, 0.5f ) );
					// Centres the cursor on the icon and raises it 100 units above the icon's
					// centre.
					CGameObjCtr.SetRectTransformPosXY( iconRect, new Vector2( 0f, 100f ) );
				}
			}

			// しおりアイコン
			CSymbolData playerStage = GetPlayerAppearStage();
			// No bookmark icon is placed when no listed stage holds the group's last executed
			// quest.
			if( playerStage != null )
			{
				CResource.LoadPrefab(
					"Icon_Target_Stage.prefab",
					"Player",
					playerStage.m_StgIconTrans,
					UtDefine.EAssetBundleType.UI_Quest
				);
			}

			// The bundle stays open until every prefab and sprite above has loaded.
			CAssetBundleMgr.Close( iASBID );

			// アクセサリー表示セット
			SetAccIcon();
		}

		/// <summary>
		/// アクセサリ表示を設定する
		/// </summary>
		public void SetAccIcon()
		{
			// Needs each m_StgIconTrans, so it only works after Create has built the icons; it can
			// be called again to refresh the badges.
			for( int i = 0; i < m_SymbolData.Count; i++ )
			{
				CQuestBadge.SetDrawStage( m_SymbolData[i].m_StageData, m_SymbolData[i].m_StgIconTrans.Find( "Object/Badge" ) );
			}
		}

		//-----------------------------------------------
		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// Drives button input first, then the open stage panel, if any.
			m_BtnCtr.Update();

			// ステージ情報
			if( m_StageInfo != null ) m_StageInfo.Update();
		}


		//-----------------------------------------------
		/// <summary>
		/// 全ボタン解除
		/// </summary>
		public void ButtonAllOff()
		{
			foreach( CSymbolData data in m_SymbolData )
			{
				data.m_Button.SetSwitch( false );
			}
		}


		//-----------------------------------------------
		/// <summary>
		/// ステージ情報が表示されているかどうか
		/// </summary>
		public bool IsStageInfoOpen()
		{
			return ( m_StageInfo != null );
		}

		/// <summary>
		/// 座標の設定
		/// </summary>
		/// <param name="i_Data"></param>
		/// <param name="i_MapX"></param>
		/// <param name="i_MapY"></param>
		/// <param name="i_Update"></param>
		public void SetPosition( CSymbolData i_Data, float i_MapX, float i_MapY, bool i_Update )
		{
			// With i_Update false only the stored coordinate changes. With true the icon is moved
			// at once using the map size cached in Create.
			i_Data.m_Position = new Vector3( i_MapX, i_MapY );
			if( i_Update )
			{
				i_Data.m_StgIconTrans.GetComponent<RectTransform>().anchoredPosition
				= new Vector3( -( m_MapSize.x / 2f ) + i_Data.m_Position.x, ( m_MapSize.y / 2f ) - i_Data.m_Position.y );
			}
		}

		/// <summary>
		/// アニメー維持設定
		/// </summary>
		public void SetAnimeKeepState()
		{
			foreach( CSymbolData symbol in m_SymbolData )
			{
				symbol.m_Animetion.SetKeepState( true );
			}
		}

		public void StageInfoBackKey()
		{
			// A true return from BackKey means the panel has finished closing. Clearing
			// m_StageInfo and releasing every button switch returns the map to its idle state.
			if( m_StageInfo.BackKey() )
			{
				m_StageInfo = null;
				ButtonAllOff();
			}
		}

		public string GetQuestType( CSymbolData i_SymbolData )
		{
			// Unlike the filter in Create, this scan does not stop at an empty ID; it returns the
			// type of the first quest that exists and is not deleted.
			foreach( string questID in i_SymbolData.m_StageData.m_sQuestID )
			{
				DQuestData data = DQuest.GetData(questID);
				if( data == null ) continue;

				// 削除済みクエストは除外して最初に見つかった有効なクエストを返す
				if( CQuestList.IsDeleteQuestAlready( data ) ) continue;

				return data.m_sQuestType;
			}

			// 有効なクエストが見つからない場合は空文字を返す
			return "";
		}


		//-----------------------------------------------
		/// <summary>
		/// シンボルデータ取得
		/// </summary>
		/// <param name="i_StageID"></param>
		/// <returns></returns>
		public CSymbolData GetSymbolData( string i_StageID )
		{
			// Returns the first symbol whose stage ID matches, or null when none does.
			return m_SymbolData.Find(
				delegate( CSymbolData i_Data )
				{
					return ( i_Data.m_StageData.m_sID == i_StageID );
				}
			);
		}

		/// <summary>
		/// 主人公が登場するステージを探す
		/// </summary>
		public CSymbolData GetPlayerAppearStage()
		{
			// Scans symbols in list order and returns the first one that lists the current quest
			// group's last executed quest, or null.
			for( int i = 0; i < m_SymbolData.Count; i++ ){
				for( int j = 0; j < m_SymbolData[i].m_StageData.m_sQuestID.Length; j++ ){
					// 最後に実行したクエストのステージに主人公配置
					if( CQuestList.IsLastExec( CGameWork.m_BattleData.m_QuestGroupID, m_SymbolData[i].m_StageData.m_sQuestID[j] ) )
					{
						return m_SymbolData[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// 推奨クエストを探す
		/// </summary>
		public CSymbolData GetNextStage()
		{
			foreach( CSymbolData data in m_SymbolData )
			{
				if( data.m_bNext )
				{
					return data;
				}
			}

			return null;
		}

		//-----------------------------------------------
		/// <summary>
		/// 推奨クエストかどうか
		/// </summary>
		/// <param name="i_SymbolData"></param>
		bool IsNextStage( CSymbolData i_SymbolData )
		{
			// True as soon as any main or event quest of the stage, not deleted, is Open or Play
			// in the quest list. Other quest types never make a stage recommended.
			foreach( string questID in i_SymbolData.m_StageData.m_sQuestID )
			{
				// クエスト
				DQuestData data = DQuest.GetData( questID );
				if( data == null ) continue;

				// クエストタイプ
				if( !( data.m_sQuestType == DQuestDefine.TYPE_MAIN || data.m_sQuestType == DQuestDefine.TYPE_EVENT ) ) continue;

				// 削除されているクエストは対象外
				if( CQuestList.IsDeleteQuestAlready( data ) ) continue;

				// 推奨クエスト
				CQuestList.Type type = CQuestList.GetType( CQuestList.Category.Quest, questID );
				if( type == CQuestList.Type.Open || type == CQuestList.Type.Play )
				{
					return true;
				}
			}

			return false;
		}

		//-----------------------------------------------
		/// <summary>
		/// 初回ADVを実行する
		/// </summary>
		/// <returns></returns>
		IEnumerator FirstTransAdvCroutine( CSymbolData i_SymbolDSata )
		{
			// フェードアウト終了を待つ
			yield return new WaitWhile( () => { return !CFade.IsEnd(); } );

			// 初回ADV準備
			string advPackName = CGameWork.GetAdvPackName( i_SymbolDSata.m_StageData.m_sFirstAdvPart );
			// The ADV script globals are set before SceneSetting so the ADV scene picks them up
			// when it starts.
			string advFileName = CGameWork.GetAdvFileName( i_SymbolDSata.m_StageData.m_sFirstAdvPart );

			CGameWork.m_AdvScriptPack = new CPack( advPackName, UtDefine.EAssetBundleType.AdvScript );
			CGameWork.m_AdvScriptFileName = advFileName;
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Remove;

			// ADVシーン開始
			Adv.CAdv.SceneSetting(
				2100, // 戦闘
				true,
				() =>
				{
					CFade.FadeOutFrame( Color.black, 0 );
				}
			);

			// ホームを隠す
			CHome.SetCanvasActive( 0 );
			// The home canvases stay hidden until the Adv scene no longer exists.
			CHomeWorld.SetCanvasActive( false );

			// フェードイン
			CFade.FadeInFrame( Color.black, CSystem.GetFps() / 3 );

			// ADVの終了待ち
			yield return new WaitWhile( () => { return CScene.IsExist( "Adv" ); } );

			// ホームを表示
			CHome.SetCanvasActive( 26 );
			// The first-time flag is only set after the ADV has ended, so a stage whose ADV never
			// finishes keeps triggering it.
			CHomeWorld.SetCanvasActive( true );

			// 初回ADV実行済みにする
			int flg_value = CQuestList.SetStageFlag( i_SymbolDSata.m_StageData.m_sID, CQuestList.StageFlag.FirstTransADV );

			// 終了待ち
			yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );

			// セーブに反映
			// stageにflagを指定してもちゃんと保存できないので、questID指定して、現在実行しているquestから保存する
			CNetworkRequest.ReqApiQuestInform( null, new (string, int)[] { (i_SymbolDSata.m_StageData.m_sID, flg_value) } );

			// 終了待ち
			yield return new WaitWhile( () => { return CNetworkRequest.isStatusConnecting; } );

			// ステージインフォ開放
			m_StageInfo = new CHomeWorldStageInfo( i_SymbolDSata, m_UiCanvas, m_FilterCanvas );

			// The stage panel is created only after both waits on network requests have cleared,
			// so it opens once the flag has been sent.
			CFade.FadeInFrame( Color.black, 15 );
			yield break;
		}

		/// <summary>
		/// Does nothing while a panel is already open, so the current panel is never replaced.
		/// </summary>
		public void OpenStageInfo( CSymbolData i_SymbolData )
		{
			if( m_StageInfo == null )
			{
				m_StageInfo = new CHomeWorldStageInfo( i_SymbolData, m_UiCanvas, m_FilterCanvas );
			}
		}

		//-----------------------------------------------
		/// <summary>
		/// ボタン押し込み
		/// </summary>
		private void _PushButton( CButton i_Btn )
		{
			// Presses are ignored while a stage panel is open.
			if( m_StageInfo != null ) return;

			// シンボルデータ取得
			CSymbolData symbolData = (CSymbolData)i_Btn.GetParamObject();

			// 初回ADV & 初回ADV再生前
			if( !string.IsNullOrEmpty( symbolData.m_StageData.m_sFirstAdvPart ) && !CQuestList.IsStageFlag( symbolData.m_StageData.m_sID, CQuestList.StageFlag.FirstTransADV ) )
			{
				// SE
				CSound.PlaySE( 10000 );

				// フェードアウト
				CFade.FadeOutFrame( Color.black, 15 );

				// 初回ADV実行
				m_MonoBehaviour.StartCoroutine( FirstTransAdvCroutine( symbolData ) );
			}
			else
			{
				// SE
				CSound.PlaySE( 10004 );

				// ステージ情報開放
				OpenStageInfo( symbolData );
			}
		}
	}


}
