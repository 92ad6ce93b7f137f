//--------------------------------------------
//  バトルリザルト制御クラス
//　バトル結果、背景スクショとバトルシーンもろもろ切り替え。
//--------------------------------------------
using System.Collections;
using Galvarex.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using SelbeDex;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Galvarex.MD;
using Galvarex.Adv;
using System.Linq;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
	/// <summary>
	/// Drives the battle result screen. Callers set the static fields (result JSON, view type and
	/// canvas priority) before the scene starts. Start then captures the battle background, hides
	/// parts of the Battle scene and builds a list of result steps from the JSON. _Update plays
	/// those steps one at a time. When they finish, it restores the Battle scene and deletes the
	/// "BtlResult" scene.
	/// </summary>
	public class BattleResult : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Each result step reports one of these kinds. The integer order matters: _Update hides
		/// the hero image for every kind above HeroFragmentLevelUp and for FirstRewardPopup.
		/// </summary>
		public enum Sequence : int
		{
			FirstRewardPopup = 0,
			Hero,
			HeroLevelUp,
			HeroFragmentLevelUp,
			Character,
			CharacterIntimacyLevelUp,
			CharacterJoin,

			CharacterSpUp,
			GetPreciousCube,
			CharacterSkillLearn,
			CharacterSkillLevelUp,
			CombinationSkillLevelUp,
			CharacterStrenghthen,
			Reward,
			SkipResult,
			HeroineRebuild,
		}

		/// <summary>
		/// Read through debugShowSequence. Clearing Hero drops the hero level-up and fragment
		/// level-up steps. Clearing Character drops every step in the per-character intimacy loop
		/// of SetupResult.
		/// </summary>
		[Flags]
		public enum EnableSequence : int
		{
			None = 0,
			Hero = 1 << 0,
			Character = 1 << 1,
		}

		/// <summary>
		/// Start resets mExitStatus to Exit for each run.
		/// </summary>
		public enum ExitStatus : int
		{
			Retry = 0,
			Exit,
		}

		/// <summary>
		/// Chosen through the static mResultViewType before the scene starts. SkipTicket adds the
		/// SkipResult step, and only Normal adds the Reward step. SkipTicket and PresentBox_Gacha
		/// have no case in FixParams, so their steps are kept as built.
		/// </summary>
		public enum ResultViewType : int
		{
			Normal = 0,
			SkipTicket,
			PresentBox_Gacha,
			AfterAdv,
			Gacha,
		}

		/// <summary>
		/// Shared by SaveFile, LoadFileToJsonNode, SaveFileRemove and IsSaveFileExist, all of which
		/// use the persistent access type.
		/// </summary>
		public static string SaveFileName
		{
			get { return CGameDefine.SAVE_DATA_DIRECTORY + "/" + "BattleResultSaveFile" + ".savedata"; }
		}

		/// <summary>
		/// バトル終了ダイアログからもらって保持していたレスポンスを 変更。
		/// </summary>
		/// <param name="result"></param>
		public static void SetupResult( JsonNode result ) { mPreservedResultJson = result;  }
		/// <summary>
		/// Keeps the whole skip response for the SkipResult step. When "results" is a list, it also
		/// replaces mPreservedResultJson with a summary that holds only rank and rank_exp. The
		/// "before" values come from the first entry and the "after" values from the last. For
		/// example, three entries with first rank_exp before 100 and last rank_exp after 450 give
		/// rank_exp {before:100, after:450}.
		/// </summary>
		public static void SetupSkipResult( JsonNode result )
		{
			mPreservedSkipResultJson = result;

			if ( result.KeyIsValid( "results" ) && result[ "results" ].IsList() )
			{
				const string Key_RankExp = "rank_exp";
				const string Key_Rank = "rank";
				const string KeyNew = "new";
				const string KeyUpdate = "update";
				const string KeyNewCharacters = "new_characters";
				const string Key = "results";

                Dictionary<string, object> set = new Dictionary<string, object>();

				long BeforeRankExp, AfterRankExp;
				long BeforeRank, AfterRank;

				JsonNode json = result[ Key ];
				BeforeRankExp = json[ 0 ][ Key_RankExp ][ "before" ].GetLong();
				BeforeRank = json[ 0 ][ Key_Rank ][ "before" ].GetLong();
				AfterRankExp = json[ json.Count - 1 ][ Key_RankExp ][ "after" ].GetLong();
				AfterRank = json[ json.Count - 1 ][ Key_Rank ][ "after" ].GetLong();

				Dictionary<string, object> pre = new Dictionary<string, object>();
				Dictionary<string, object> post = new Dictionary<string, object>();
				// The local names are swapped against their keys: pre holds the rank_exp pair and
				// post holds the rank pair, as the assignments below show.
				pre[ "before" ] = BeforeRankExp;
				pre[ "after" ] = AfterRankExp;
				post[ "before" ] = BeforeRank;
				post[ "after" ] = AfterRank;
				set[ Key_Rank ] = post;
				set[ Key_RankExp ] = pre;

				List<string> new_characters = new List<string>();
				List<string> update_characters = new List<string>();

				for ( int i = 0; i < json.Count; i++ )
				{
					JsonNode c = json[ i ];
					if ( c.KeyIsValid( KeyNewCharacters ) && c[ KeyNewCharacters ].KeyIsValid( KeyNew ) && c[ KeyNewCharacters ][ KeyNew ].IsList() )
					{
						JsonNode news = c[ KeyNewCharacters ][ KeyNew ];
						for ( int j = 0; j < news.Count; j++ ) { new_characters.Add( news[ j ].Serialize() ); }
					}
					if ( c.KeyIsValid( KeyNewCharacters ) && c[ KeyNewCharacters ].KeyIsValid( KeyUpdate ) && c[ KeyNewCharacters ][ KeyUpdate ].IsList() )
					{
						JsonNode ups = c[ KeyNewCharacters ][ KeyUpdate ];
						for ( int j = 0; j < ups.Count; j++ ) { update_characters.Add( ups[ j ].Serialize() ); }
					}
				}
				// This overwrites any JSON set earlier by SetupResult(JsonNode), so the call order
				// decides which response the screen shows.
				mPreservedResultJson = new JsonNode( set );
			}
		}

		// キャンバスオーダーの変更
		public static void SetPriority( int prio )
		{
			// Start applies this to the result canvas, copies it to mCurrentPriority and then
			// resets it to 0, so each run must set it again.
			mCanvasPriority = prio;
		}

		public static void SetViewType( ResultViewType type )
		{
			mResultViewType = type;
		}

		/// <summary>
		/// Persists a response so that, when no JSON was handed over in memory, the instance
		/// SetupResult can read it back through LoadFileToJsonNode.
		/// </summary>
		public static void SaveFile( String text )
		{
			CFile.Save( CFile.EAccessType.Persisten, SaveFileName, text, true );
		}

		/// <summary>
		/// Returns null when the file is missing or when its content is null or empty; otherwise it
		/// returns the parsed JSON.
		/// </summary>
		public static JsonNode LoadFileToJsonNode()
		{
			if ( IsSaveFileExist() )
			{
				string jsonData = CFile.Load( CFile.EAccessType.Persisten, SaveFileName, true );

				if( string.IsNullOrEmpty( jsonData ) == true )
				{
					return null;
				}

				return JsonNode.Parse( jsonData, false );
			}
			return null;
		}

		public static void SaveFileRemove()
		{
			CFile.Remove( CFile.EAccessType.Persisten, SaveFileName );
		}

		public static bool IsSaveFileExist()
		{
			return CFile.IsExist( CFile.EAccessType.Persisten, SaveFileName );
		}

		/// <summary>
		/// Builds mSequences in play order: skip result, first reward popup, hero and its
		/// level-ups, character summary, per-character steps, heroine steps, joins, update entries,
		/// then reward. FixParams then filters or reorders the list for the view type. The method
		/// then sizes mResultSets to match and clears the one-shot static state.
		/// </summary>
		private void SetupResult()
		{
			// Falls back to the save file when no response was handed over in memory.
			if (mPreservedResultJson == null)
			{
				mPreservedResultJson = LoadFileToJsonNode();
			}

			// The list is created before the null return, so _Update sees an empty list and goes
			// straight to its end.
			mSequences = new List<ISequenceParameter>();

			// ローカルテストだとここはヌルになる。 
			if (mPreservedResultJson == null)
			{
				return;
			}

			// トークングループのビルス倒した直後に
			// キャラクターが合体する時のアドベンチャーパートでエフェクトが映って重くなるため
			// 事前の戦闘ステージのアドベンチャーを再生後のみ
			// 1. シーンBattleが開いているかチェック
			bool _IgnoreJoin = false;

			// _IgnoreJoin is true only when the Battle scene is loaded and the current quest
			// battle has a non-empty end adventure. In Normal view, FixParams then keeps a
			// whitelist that leaves out FirstRewardPopup and CharacterJoin.
			Scene battle = SceneManager.GetSceneByName( "Battle" );
			if ( battle.IsValid() )
			{
				// 2. トークイベント再生条件を満たしているかチェック
				if ( !string.IsNullOrEmpty( DQuestBattle.GetData( CBattle.m_Instance.m_BattleID ).m_sBtlEndAdv ) )
				{
					_IgnoreJoin = true;
				}
			}

			// The SkipResult step reads the skip response stored by SetupSkipResult and, when
			// present, becomes the first step.
			if ( mResultViewType == ResultViewType.SkipTicket )
			{
				SkipResult.Parameter s = new SkipResult.Parameter();
				s.Init( mPreservedSkipResultJson );
				if ( s.IsExist() )
				{
					mSequences.Add( s );
				}
			}

			FirstRewardPopup.Parameter fr = FirstRewardPopup.CreateParam( mPreservedResultJson );
			if ( fr != null )
			{
				mSequences.Add( fr );
			}

			HeroResult.Parameter heroResult = new HeroResult.Parameter();
			heroResult.Init( mPreservedResultJson );
			if ( heroResult.IsExist() )
			{
				mSequences.Add( heroResult );

				// The level-up steps are placed directly after the hero step and are built from
				// the same heroResult.
				if ( heroResult.HasHeroLevelUp() )
				{
					if ( debugShowSequence.HasFlag( EnableSequence.Hero ) )
					{
						HeroRankUp.Parameter heroLevelup = new HeroRankUp.Parameter();
						heroLevelup.Init( heroResult );
						mSequences.Add( heroLevelup );
					}
				}
				if ( heroResult.HasHeroFragmentLevelUp() )
				{
					if ( debugShowSequence.HasFlag( EnableSequence.Hero ) )
					{
						HeroFragmentLevelUp.Parameter fragmentlevelup = new HeroFragmentLevelUp.Parameter();
						fragmentlevelup.Init( heroResult, mPreservedResultJson );
						mSequences.Add( fragmentlevelup );
					}
				}
			}

			Characters.Parameter characterResult = new Characters.Parameter();
			characterResult.Init( mPreservedResultJson );
			if ( characterResult.IsExist() )
			{
				mSequences.Add( characterResult );
			}

			// This loop runs over mCharacterIntimacies even when the character summary step itself
			// was not added. For each character the steps are added in this order: intimacy
			// level-up, skill learn, special skill up, skill level-up, parameter up, heroine
			// rebuild.
			foreach ( var data in characterResult.mCharacterIntimacies )
			{
				if ( debugShowSequence.HasFlag( EnableSequence.Character ) )
				{
					if ( data.IsLevelUp() )
					{
						CharacterIntimacyLevelUp.Parameter intimacyLevelUp = new CharacterIntimacyLevelUp.Parameter();
						intimacyLevelUp.Init( data );
						mSequences.Add( intimacyLevelUp );
					}

					foreach ( CharacterSkillLearn.Parameter c in CharacterSkillLearn.GetSkillLearnParams( data ) )
					{
						mSequences.Add( c );
					}

					{
						CharacterSpecialSkillUp.Parameter param = CharacterSpecialSkillUp.GetSpecialSkillLevelUpParams( data );
						if ( param != null )
						{
							mSequences.Add( param );
						}
					}

					foreach ( CharacterSkillLevelUp.Parameter c in CharacterSkillLevelUp.GetSkillLevelUpParams( data ) )
					{
						mSequences.Add( c );
					}

					CharacterParameterUp.Parameter strg = new CharacterParameterUp.Parameter();
					strg.Init( data );
					if ( strg.IsExist() )
					{
						mSequences.Add( strg );
					}

					// ヒロインの場合はautoplayのスプラインを使わないのでシークエンスに入れる
					HeroineRebuild.Parameter heroineRebuild = HeroineRebuild.GetHeroineRebuildParam( data );
					if ( heroineRebuild != null )
					{
						mSequences.Add( heroineRebuild );
					}
				}	// end if
			}	// end foreach CharacterIntimacies

			// ほぼ重複だけど 念のためこっちも呼び出して上書きする。
			{
				// Unlike the loop above, this block ignores debugShowSequence. It also adds
				// heroine rebuild before special skill up.
				Characters.Parameter.CharacterIntimacy data = Characters.Parameter.InitHeroine( mPreservedResultJson );
				if ( data != null )
				{
					if ( data.IsLevelUp() )
					{
						CharacterIntimacyLevelUp.Parameter intimacyLevelUp = new CharacterIntimacyLevelUp.Parameter();
						intimacyLevelUp.Init( data );
						mSequences.Add( intimacyLevelUp );
					}

					HeroineRebuild.Parameter heroineRebuild = HeroineRebuild.GetHeroineRebuildParam( data );
					if ( heroineRebuild != null )
					{
						mSequences.Add( heroineRebuild );
					}

					CharacterSpecialSkillUp.Parameter param = CharacterSpecialSkillUp.GetSpecialSkillLevelUpParams( data );
					if ( param != null ) 
					{
						mSequences.Add( param );
					}
				}
			}

			// 仲間加入演出追加
			foreach ( CharacterJoin.Parameter join in CharacterJoin.GetJoinedCharacterParams( mPreservedResultJson ) )
			{
				mSequences.Add( join );
				CharacterSpecialSkillUp.Parameter param = join.GetSpecialSkillLevelUpParams();
				if ( param != null )
				{
					mSequences.Add( param );
				}
			}

			// Entries under new_characters.update add skill and parameter steps. An entry is
			// skipped when its character_id also appears under the top-level "characters" array.
			if ( mPreservedResultJson.KeyIsValid( "new_characters" ) )
			{
				JsonNode new_c = mPreservedResultJson[ "new_characters" ];
				if ( new_c.KeyIsValid( "update" ) )
				{
					JsonNode updates = new_c[ "update" ];
					for ( int i = 0; i < updates.Count; i++ )
					{
						if ( _IgnoreUpdateResponse( updates[ i ] ) )
						{
							continue;
						}

						foreach ( CharacterSkillLearn.Parameter c in CharacterSkillLearn.GetSkillLearnParams( updates[ i ] ) )
						{
							mSequences.Add( c );
						}

						{
							CharacterSpecialSkillUp.Parameter param = CharacterSpecialSkillUp.GetSpecialSkillLevelUpParams( updates[ i ] );
							if ( param != null )
							{
								mSequences.Add( param );
							}

							foreach ( CharacterSkillLevelUp.Parameter s in CharacterSkillLevelUp.GetSkillLevelUpParams( updates[ i ] ) )
							{
								mSequences.Add( s );
							}

							CharacterParameterUp.Parameter strg = new CharacterParameterUp.Parameter();
							strg.Init( updates[ i ] );
							if ( strg.IsExist() )
							{
								mSequences.Add( strg );
							}
						}
					}
				}
			}

			// Rewards are shown only in Normal view.
			if ( mResultViewType == ResultViewType.Normal )
			{
				Reward.Parameter rewards = new Reward.Parameter();
				rewards.Init( mPreservedResultJson );
				if ( rewards.IsExist() )
				{
					mSequences.Add( rewards );
				}
			}

			// FixParams reads the static mResultViewType, so it must run before that field is
			// reset below.
			FixParams( _IgnoreJoin );

			// This array runs parallel to mSequences by index. A null slot means that step's
			// prefab has not been loaded yet, and _Update relies on that.
			mResultSets = new RectTransform[ mSequences.Count ];
			mCurrentSequence = 0;
			// Clearing the static JSON stops a later result scene from replaying this response.
			// _IgnoreUpdateResponse needs it, so this must stay after the update loop.
			mPreservedResultJson = null;

			mCurrentResultViewType = mResultViewType;

			// 表示からもらってきた情報は一時的なものなので、すぐに元に戻す。　
			mResultViewType = ResultViewType.Normal;
		}

		/// <summary>
		/// Returns true only when the entry's after.character_id equals the after.character_id of
		/// some entry in the top-level "characters" array. It returns false when there is no
		/// preserved JSON, no "characters" key, or no "after" key in the entry.
		/// </summary>
		private bool _IgnoreUpdateResponse( JsonNode json )
		{
			if ( mPreservedResultJson == null )
			{
				return false;
			}
			if ( !mPreservedResultJson.KeyIsValid( "characters" ) )
			{
				return false;
			}

			if ( !json.KeyIsValid( "after" ) )
			{
				return false;
			}

			string id = json[ "after" ][ "character_id" ].GetString();

			for ( int i = 0; i < mPreservedResultJson[ "characters" ].Count; i++ )
			{
				JsonNode c = mPreservedResultJson[ "characters" ][ i ];
				if ( c.KeyIsValid( "after" ) && c[ "after" ][ "character_id" ].GetString() == id )
				{
					return true;
				}
			}
			return false;
		}

		// 戦闘結果シーケンスのリプレイス、
		private void FixParams( bool _IgnoreJoin )
		{
			Sequence[] showSequence = Array.Empty<Sequence>();
			switch ( mResultViewType )
			{
			case ResultViewType.Normal:
				if ( _IgnoreJoin )
				{
					// This whitelist differs from the full enum only by leaving out
					// FirstRewardPopup and CharacterJoin.
					showSequence = new Sequence[]
					{
						Sequence.Hero,
						Sequence.HeroLevelUp,
						Sequence.HeroFragmentLevelUp,
						Sequence.Character,
						Sequence.CharacterIntimacyLevelUp,
						Sequence.CharacterSpUp,
						Sequence.GetPreciousCube,
						Sequence.CharacterSkillLearn,
						Sequence.CharacterSkillLevelUp,
						Sequence.CombinationSkillLevelUp,
						Sequence.CharacterStrenghthen,
						Sequence.Reward,
						Sequence.SkipResult,
						Sequence.HeroineRebuild,
					};
				}
				else
				{
					MoveTail( Sequence.FirstRewardPopup );
					MoveTail( Sequence.CharacterJoin );
				}
				break;
			case ResultViewType.Gacha:
				showSequence = new Sequence[]
				{
						Sequence.CharacterSpUp,
				};
				break;
			case ResultViewType.AfterAdv:
				showSequence = new Sequence[]
				{
					Sequence.FirstRewardPopup,
					Sequence.CharacterJoin,
					Sequence.CharacterSpUp,
					Sequence.GetPreciousCube,
					Sequence.CharacterIntimacyLevelUp,
					Sequence.HeroineRebuild,
				};
				break;
			}

			// An empty whitelist means "keep everything", not "remove everything".
			if ( showSequence.Length == 0 )
			{
				return;
			}

			// Drops every step whose kind is not in the whitelist. The surviving steps keep their
			// built order; the whitelist's order is not applied.
			mSequences.RemoveAll( s => Array.IndexOf( showSequence, s.CurrentSequence() ) < 0 );

			// After an adventure, only heroine intimacy level-ups are kept.
			if ( mResultViewType == ResultViewType.AfterAdv )
			{
				mSequences.RemoveAll( s =>
					s.CurrentSequence() == Sequence.CharacterIntimacyLevelUp &&
					!(s as CharacterIntimacyLevelUp.Parameter).mCharacterIntimacy.mIsHeroine );
			}

		}

		/// <summary>
		/// Moves every step of the given kind to the end while keeping their relative order.
		/// Tracing [A, X1, B, X2]: the first pass gives [A, B, X2, X1], the second gives [A, B, X1,
		/// X2], and the third search over indexes 0..1 finds nothing.
		/// </summary>
		private void MoveTail( Sequence seq )
		{
			int endIndex = mSequences.Count;
			while ( true )
			{
				// FindIndex searches only the first endIndex items, so entries already moved to
				// the tail are never found again. With 6 items and two matches, the first search
				// covers indexes 0..5, moves the match to the end, and the next search covers
				// 0..4.
				int index = mSequences.FindIndex( 0, endIndex, s => s.CurrentSequence() == seq );
				if ( index < 0 )
				{
					break;
				}

				ISequenceParameter s = mSequences[ index ];
				mSequences.RemoveAt( index );
				mSequences.Add( s );
				Debug.Log( "move to bottom" );

				endIndex -= 1;
			}
		}

		/// <summary>
		/// True while the current index is on the last step. With an empty list the expression is
		/// -1 == 0, which is false.
		/// </summary>
		public bool IsEndOfSequence()
		{
			return ( mSequences.Count - 1 == mCurrentSequence );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// mCapture is the background texture created in Start. It must be destroyed explicitly
			// because it is not tied to any scene object.
			if (mCapture != null)
			{
				Destroy( mCapture );
			}
			mCapture = null;
		}

		// Start is called before the first frame update
		IEnumerator Start()
		{
			//ジェンダーによるHero画像の設定
			if ( CGameWork.m_PlayerData.m_Sex == 0 )
			{
				// A player sex of 0 selects the _m hero image; any other value selects _f.
				mHeroImage = SelbeDex.CResource.LoadSpriteCreate("Assets/Galvarex/GALVAREX-UI/Effects/Textures/btl_ui_hero_m.png", UtDefine.EAssetBundleType.None, 0.5f, 0.5f, 1f);
			}
			else
			{
				mHeroImage = SelbeDex.CResource.LoadSpriteCreate("Assets/Galvarex/GALVAREX-UI/Effects/Textures/btl_ui_hero_f.png", UtDefine.EAssetBundleType.None, 0.5f, 0.5f, 1f);
			}

			CheckOpenAssetBundle( "drop_02.arc" );
			CheckOpenAssetBundle( "drop_03.arc" );
			CheckOpenAssetBundle( "drop_04.arc" );

			mFrameCounter = 0;
			mSequences = null;

			mIsBattleEnable = false;

			mBG = GameObject.Find( "ResultCanvas" ).transform.Find( "BG" );

			// When the Battle scene is loaded, its Bg camera renders once into a half-size render
			// texture, and that frame is copied into the background. For example, a 1920x1080
			// screen gives a 960x540 capture.
			Scene battle = SceneManager.GetSceneByName( "Battle" );
			if ( battle.IsValid() )
			{
				mIsBattleEnable = true;

				Camera cam = Array.Find( battle.GetRootGameObjects(), x => x.name == "Bg" ).GetComponentInChildren<Camera>();
				int width = ( Screen.width / 2 );
				int height = ( Screen.height / 2 );
				mCapture = new Texture2D( width, height, TextureFormat.RGBA32, false );

				mCapture.wrapMode = TextureWrapMode.Clamp;

				RenderTexture current = new RenderTexture( width, height, 24 );
				RenderTexture prevCameraTexture = cam.targetTexture;
				// The camera's own target is restored right after rendering, so the battle's
				// normal rendering is unaffected.
				cam.targetTexture = current;
				cam.Render();
				cam.targetTexture = prevCameraTexture;

				RenderTexture prevRenderTexture = RenderTexture.active;
				// ReadPixels copies from RenderTexture.active, so the fresh render must be made
				// active first. The previous active texture is restored afterwards.
				RenderTexture.active = current;

				mCapture.ReadPixels( new Rect( 0, 0, width, height ), 0, 0, false );
				mCapture.Apply();

				RenderTexture.active = prevRenderTexture;
				current.Release();

				var image = mBG.gameObject.GetComponent<Image>();
				image.sprite = Sprite.Create( mCapture, new Rect( 0, 0, mCapture.width, mCapture.height ), new Vector2( 0.5f, 0.5f ) );
				image.enabled = true;
			}
			else
			{
				var image = mBG.gameObject.GetComponent<Image>();
				image.color = new UnityEngine.Color( 0, 0, 0, 0.5f );
				image.material = null;
				image.enabled = true;

				// After an adventure, a filter prefab is placed as the first sibling, behind the
				// other children of the background's parent.
				if ( mResultViewType == ResultViewType.AfterAdv )
				{
					CResource.LoadPrefab(
						"BG_Filter.prefab",
						"BG_Filter",
						this.mBG.parent,
						UtDefine.EAssetBundleType.UI_Common
					)
					.transform.SetSiblingIndex( 0 );
				}
			}

			// Hides the Battle root objects only after the capture, because the capture camera
			// lives under the "Bg" root that gets hidden.
			SwitchBattleScene( false );

			mCanvas = GameObject.Find( "ResultCanvas" ).transform.Find( "SafeArea" );
			CCanvasOrder.SetPriority( mCanvas.gameObject.GetComponentInParent<Canvas>(), mCanvasPriority );

			// バトルから神降臨等で再度まわっていた時はOnDestroyしないで ずっとシーンが残ってそのまま。。。

			mCurrentPriority = mCanvasPriority;
			mCanvasPriority = 0; // 一応リセットしてるけど降臨側でー。。。。

			mCanvasComponent = GameObject.Find( "ResultCanvas" ).GetComponent<Canvas>();


			SelbeDex.CResource.LoadPrefab(
			"Title_Result.prefab",
			"Title_Result",
			mCanvas,
			UtDefine.EAssetBundleType.UI_Battle_Result );

			yield return null;

			{
				// Stretches to fill the safe area through full anchors and zero offsets. Only
				// HeroineRebuild prefabs are parented here.
				GameObject go = new GameObject( "OutgameContents", typeof( RectTransform ) );
				go.transform.SetParent( mCanvas );
				mOutgameContents = go.transform as RectTransform;
				mOutgameContents.localScale = Vector3.one;
				mOutgameContents.anchorMin = Vector2.zero;
				mOutgameContents.anchorMax = Vector2.one;
				mOutgameContents.offsetMin = Vector2.zero;
				mOutgameContents.offsetMax = Vector2.zero;
				mOutgameContents.pivot = new Vector2( 0.5f, 0.5f );
				mOutgameContents.rotation = Quaternion.identity;
			}
			{
				// Fixed to the canvas design resolution, centred. Every other step prefab is
				// parented here.
				GameObject go = new GameObject( "ResultContents", typeof( RectTransform ) );
				go.transform.SetParent( mCanvas );
				mResultContents = go.transform as RectTransform;
				mResultContents.anchoredPosition3D = Vector3.zero;
				mResultContents.sizeDelta = new Vector2( UtDefine.CANVAS_RESOLUTION_WIDTH, UtDefine.CANVAS_RESOLUTION_HEIGHT );
				mResultContents.localScale = Vector3.one;
			}

			this.mTouchToNext = SelbeDex.CResource.LoadPrefab(
				"Text_Touch.prefab",
				"Text_Touch",
				mCanvas,
				UtDefine.EAssetBundleType.UI_Battle_Result);

			// これを設定しないとボタンが押せないから
			mTouchToNext.GetComponent<TMP_Text>().raycastTarget = false;

			mExitStatus = ExitStatus.Exit;

			// SetupResult runs after the content containers exist. mInput is created after it, so
			// Update skips input ticking until then.
			SetupResult();

			//タッチセンス初期化
			mInput = new CInput();

			// Start only finishes once every result step has played and the scene has been
			// deleted.
			yield return _Update();
		}

		/// <summary>
		/// Each step takes two passes of the loop. The first pass loads its prefab without
		/// yielding. The second pass shows the prefab, waits until the step reports IsEnd, hides it
		/// and advances. With no steps, the loop is skipped, the Battle scene is restored and the
		/// scene is deleted without a fade.
		/// </summary>
		IEnumerator _Update()
		{
			while ( mSequences.Count > mCurrentSequence )
			{
				if ( mResultSets[ mCurrentSequence ] == null )
				{
					// プレファブを持ってきて名前取得
					string name = mSequences[ mCurrentSequence ].GetPrefab();


					// Chooses the asset bundle by step kind. Only HeroineRebuild goes under
					// mOutgameContents.
					SelbeDex.UtDefine.EAssetBundleType _type = SelbeDex.UtDefine.EAssetBundleType.UI_Battle_Result;
					bool _IsStrength = false;
					switch ( mSequences[ mCurrentSequence ].CurrentSequence() )
					{
					case Sequence.CharacterSpUp:
					case Sequence.GetPreciousCube:
						_type = SelbeDex.UtDefine.EAssetBundleType.UI_Common;
						break;
					case Sequence.HeroineRebuild:
						_type = SelbeDex.UtDefine.EAssetBundleType.UI_Chara_Strength;
						_IsStrength = true;
						break;
					case Sequence.SkipResult:
						_type = SelbeDex.UtDefine.EAssetBundleType.UI_Quest;
						break;
					}

					GameObject go = SelbeDex.CResource.LoadPrefab(
						name,
						name,
						_IsStrength ? this.mOutgameContents : this.mResultContents,
						_type);

					// The step gets this instance so it can call back into it, for example
					// SwitchTouchToNext, IsTouchNext or SetOpenReward.
					mSequences[ mCurrentSequence ].SetGameObject( this, go );
					mResultSets[ mCurrentSequence ] = go.transform;

					// ここは リザルトを生成する場所だから 演出再生中にもどったり進めたりとか
					// こういうことはかならずやっといてもらう。
					{
						if ( Galvarex.Adv.CAdvVoice.IsPlaying() )
						{
							Galvarex.Adv.CAdvVoice.Stop();
						}

						if ( Galvarex.Adv.CAdv.IsPlaying() )
						{
							CAdv.SetEnd( 0 );
						}
					}
					// HEROを探す。
					if ( mSequences[ mCurrentSequence ].CurrentSequence() == Sequence.Hero )
					{
						// The hero image is moved out of the Hero prefab onto the canvas, so it
						// stays visible after that prefab is hidden at the end of its step.
						mHero = go.transform.Find( "Image_Hero" );
						mHero.gameObject.GetComponent<Image>().sprite = mHeroImage;
						mHero.SetParent( mCanvas );
						mHero.SetSiblingIndex( 1 );
					}

					// Hero画像はキャラ以降のシーケンスと初回報酬では消す。
					if ( ( int )mSequences[ mCurrentSequence ].CurrentSequence() > ( int )Sequence.HeroFragmentLevelUp ||
						 ( int )mSequences[ mCurrentSequence ].CurrentSequence() == ( int )Sequence.FirstRewardPopup )
					{
						if ( mHero )
						{
							mHero.gameObject.SetActive( false );
						}
					}
					else if ( mHero )
					{
						mHero.gameObject.SetActive( true );
					}
				}
				else
				{
					mResultSets[ mCurrentSequence ].gameObject.SetActive( true );
					yield return new WaitForSequence( mSequences[ mCurrentSequence ] );
					mResultSets[ mCurrentSequence ].gameObject.SetActive( false );
					mCurrentSequence++;

					// Decides whether the character summary panel should stay visible under the
					// step that comes next.
					_ShowCharacterIntimacyIfNecessary();
				}
			}

			SwitchBattleScene( true );

			// The loop exits with mCurrentSequence equal to Count, so index Count - 1 is the last
			// step played. The canvas fades out unless that step was Reward.
			if ( mSequences.Count > 0 && mSequences[ mCurrentSequence - 1 ].CurrentSequence() != Sequence.Reward )
			{
				yield return _CanvasTrasnparancyOut();
			}
			CScene.Del( "BtlResult" );
		}

		/// <summary>
		/// Ticks input every frame once Start has created it. mFrameCounter counts frames from the
		/// reset in Start.
		/// </summary>
		private void Update()
		{
			if ( mInput != null )
			{
				mInput.Update();
			}

			mFrameCounter++;
		}

		public SelbeDex.CInput.ETouchInfo mTouchInfo = SelbeDex.CInput.ETouchInfo.None;
		private SelbeDex.CInput.ETouchInfo mPrevTouchInfo = SelbeDex.CInput.ETouchInfo.None;

		/// <summary>
		/// Toggles the first Character step's prefab, but only if that prefab has already been
		/// loaded.
		/// </summary>
		private void _ShowCharacterIntimacy( bool sw )
		{
			int index = mSequences.FindIndex(x => x.CurrentSequence() == Sequence.Character);
			if(index != -1 && mResultSets[index])
				mResultSets[ index ].gameObject.SetActive(sw );
		}

		/// <summary>
		/// Lowers the canvas group alpha from 1 to 0 at 2 per second, clamped at 0. For example,
		/// alpha is 0.5 after 0.25 s, and the loop ends on the first frame at or past 0.5 s.
		/// </summary>
		private IEnumerator _CanvasTrasnparancyOut()
		{
			float begin = Time.time;
			CanvasGroup canvasGroup = mCanvas.gameObject.GetComponentInParent<CanvasGroup>();

			float alpha = 0f;
			do
			{
				alpha = 1f - ( Time.time - begin ) * 2f;
				if ( alpha < 0f )
				{
					alpha = 0f;
				}
				canvasGroup.alpha = alpha;
				yield return null;
			} while ( alpha != 0f );
		}

		/// <summary>
		/// Does nothing before the first step. Past the last step, it hides the summary. For the
		/// character-related kinds listed below, it keeps the Character summary visible behind the
		/// next step; for all other kinds it hides it.
		/// </summary>
		private void _ShowCharacterIntimacyIfNecessary()
		{
			if ( mCurrentSequence == 0 )
			{
				return;
			}

			if ( mCurrentSequence >= mSequences.Count )
			{
				_ShowCharacterIntimacy( false );
				return;
			}

			switch ( mSequences[ mCurrentSequence ].CurrentSequence() )
			{

			case Sequence.CharacterIntimacyLevelUp:
			case Sequence.CharacterJoin:

			case Sequence.CharacterSkillLearn:
			case Sequence.CharacterSkillLevelUp:
			case Sequence.CombinationSkillLevelUp:
			case Sequence.CharacterStrenghthen:

				_ShowCharacterIntimacy( true );
				break;
			default:
				_ShowCharacterIntimacy( false );
				break;
			}
		}

		/// <summary>
		/// Coroutine wait that polls the step's IsEnd once per frame and resumes once it returns
		/// true.
		/// </summary>
		public class WaitForSequence : CustomYieldInstruction
		{
			private ISequenceParameter _seq;

			public WaitForSequence( ISequenceParameter seq )
			{
				_seq = seq;
			}

			public override bool keepWaiting
			{
				get
				{
					return !_seq.IsEnd();
				}
			}
		}

		/// <summary>
		/// Records which Battle roots were hidden, so that restoring re-enables only those that
		/// were active beforehand.
		/// </summary>
		List<GameObject> switchedNode = new List<GameObject>();
		/// <summary>
		/// Passing false hides the named roots that are currently active. Passing true re-enables
		/// the recorded ones and returns at once when none were recorded. Nothing happens when the
		/// Battle scene is not loaded.
		/// </summary>
		public void SwitchBattleScene( bool sw )
		{
			if ( sw && switchedNode.Count == 0 )
			{
				return;
			}

			var battleScene = SceneManager.GetSceneByName("Battle");
			if( false == battleScene.IsValid() )
			{
				return;
			}

			GameObject[] rootObjects = battleScene.GetRootGameObjects();
			List<string> blackList = new List<string>()
			{
				"Bg",
				"UICamera",
				"RotationPanel",
			};

			if( false == sw )
			{
				switchedNode.Clear();
				for( int i = 0; i < rootObjects.Length; ++i )
				{
					if( blackList.Contains( rootObjects[ i ].name ) && rootObjects[ i ].activeSelf )
					{
						switchedNode.Add( rootObjects[ i ] );
						rootObjects[ i ].SetActive( sw );
					}
				}
			}
			else
			{
				foreach( var node in switchedNode )
				{
					node.SetActive( sw );
				}
				switchedNode.Clear();
			}
		}

		public bool IsTouchNext()
		{
			// True on the frame a touch begins, as tracked by the CInput ticked in Update.
			return mInput.IsTouchStart();
		}

		/// <summary>
		/// Scales the rect's size and anchored position by the canvas scale factor. It treats the
		/// anchored position as measured from the screen centre and returns the bottom-left corner.
		/// For example, scale 2, a 100x50 rect at (10, 20) on a 1920x1080 screen gives (880, 530,
		/// 200, 100).
		/// </summary>
		public static Rect ConvertCanvasToScreen( Canvas canvas, RectTransform rt )
		{
			float width = rt.rect.width * canvas.scaleFactor;
			float height = rt.rect.height * canvas.scaleFactor;
			float posx = rt.anchoredPosition.x * canvas.scaleFactor;
			float posy = rt.anchoredPosition.y * canvas.scaleFactor;

			float sx = ( posx - width * 0.5f ) + ( Screen.width * 0.5f );
			float sy = ( posy - height * 0.5f ) + ( Screen.height * 0.5f );

			return new Rect( sx, sy, width, height );
		}

		public void SwitchTouchToNext( bool sw )
		{
			if ( mTouchToNext )
			{
				mTouchToNext.SetActive( sw );
			}
		}

		/// <summary>
		/// Adds a CRewardItemBox if the object has none. It opens the asset bundle for the reward's
		/// image, then fills the box in the Opened state. value and addition reach only the Item
		/// and IllusionStone boxes. Reward types not listed leave the box untouched.
		/// </summary>
		public void SetOpenReward( Transform root, (DItemRewardData reward, long value) reward, long addition = -1 )
		{
			CRewardItemBox rewardBox = root.gameObject.GetComponent<CRewardItemBox>();
			if ( rewardBox == false )
			{
				rewardBox = root.gameObject.AddComponent<CRewardItemBox>();
			}

			CRewardItemBox.State state = CRewardItemBox.State.Opened;

			switch ( reward.reward.m_eRewardType )
			{
			case DItemRewardData.RewardType.Item:
				OpenItemIconAssetBundle( DItemSetting.GetData( reward.reward.m_sItemID ) );
				rewardBox.InitItem( state, reward.reward.m_sItemID, reward.value, addition );
				break;
			case DItemRewardData.RewardType.Character:
				OpenCharacterImageAssetBundle( DCharacter.GetData( reward.reward.m_sCharaID ), 0 );
				rewardBox.InitCharacter( state, reward.reward.m_sCharaID, 0, 0, true );
				break;
			case DItemRewardData.RewardType.Fragment:
				OpenFragmentImageAssetBundle( DFragment.GetData( reward.reward.m_sFragmentID ) );
				rewardBox.InitFragment( state, reward.reward.m_sFragmentID );
				break;
			case DItemRewardData.RewardType.IllusionStone:
				OpenIllusionStoneAssetBundle( DItemIllusionStone.GetData( reward.reward.m_sIllsStnID ) );
				rewardBox.InitStone( state, reward.reward.m_sIllsStnID, reward.value, addition );
				break;
			}
		}

		/// <summary>
		/// Shows an OK dialog. Choosing the first button deletes the result scene.
		/// </summary>
		public void AssertBox(string mes)
		{
			new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, mes,
				(CDialog dlg) =>
				{
					if (dlg.m_SelectBtn == 0)
					{
						CScene.Del("BtlResult");
					}
				},
				"", "");
		}


		/// <summary>
		/// Compares id with after.player_id, and is false when the entry has no "after" key.
		/// </summary>
		private static bool _IsSameCharacter( string id, JsonNode json )
		{
			return json.KeyIsValid( "after" ) && json[ "after" ][ "player_id" ].GetString() == id;
		}

		/// <summary>
		/// Builds a throwaway list of the step kinds an after-adventure result would start from:
		/// first reward popup, joins and special skill ups. It returns true if any exist. Update
		/// entries whose character already has a special skill step from a join are skipped.
		/// </summary>
		public static bool IsNeedResultAfterAdv( JsonNode json )
		{
			List<ISequenceParameter> sequence = new List<ISequenceParameter>();

			FirstRewardPopup.Parameter fr = FirstRewardPopup.CreateParam( json );
			if ( fr != null )
			{
				sequence.Add( fr );
			}

			// キャラ加入はスペシャルスキル進化Upがあり、
			// ミックスでさらに読むとA&Bと重複が入るので確認。
			List<CharacterSpecialSkillUp.Parameter> param_list = new List<CharacterSpecialSkillUp.Parameter>();
			foreach ( CharacterJoin.Parameter join in CharacterJoin.GetJoinedCharacterParams( json ) )
			{
				sequence.Add( join );
				CharacterSpecialSkillUp.Parameter param = join.GetSpecialSkillLevelUpParams();
				if ( param != null )
				{
					param_list.Add( param );
					sequence.Add( param );
				}
			}

			// すでにJoinで見たキャラのスペシャルスキル進化Upを除く
			if ( json.KeyIsValid( "new_characters" ) )
			{
				JsonNode new_c = json[ "new_characters" ];
				if ( new_c.KeyIsValid( "update" ) )
				{
					JsonNode updates = new_c[ "update" ];
					for ( int i = 0; i < updates.Count; i++ )
					{
						if ( param_list.Find( s => _IsSameCharacter( s.mCharacter.m_strID, updates[ i ] ) ) != null )
						{
							continue;
						}

						CharacterSpecialSkillUp.Parameter param = CharacterSpecialSkillUp.GetSpecialSkillLevelUpParams( updates[ i ] );
						if ( param != null )
						{
							sequence.Add( param );
						}
					}
				}
			}

			return ( sequence.Count > 0 );
		}

		/// <summary>
		/// Public so it can be changed on the component; by default both flags are set.
		/// </summary>
		public EnableSequence debugShowSequence = EnableSequence.Hero | EnableSequence.Character;
		/// <summary>
		/// These static fields carry data from the caller into the next result scene. SetupResult
		/// resets the view type and JSON after reading them.
		/// </summary>
		public static ResultViewType mResultViewType = ResultViewType.Normal;
		public static ExitStatus mExitStatus = ExitStatus.Exit;
		public static int mCanvasPriority = 0;
		public static JsonNode mPreservedResultJson;
		public static JsonNode mPreservedSkipResultJson;

		/// <summary>
		/// mSequences and mResultSets share indexes. mCurrentSequence is the index of the step
		/// being loaded or played.
		/// </summary>
		private List<ISequenceParameter> mSequences;
		private int mCurrentSequence;
		private Transform[] mResultSets;
		private CInput mInput;

		// 画面押下で次に進む助けるツールの子プロモデルを生成時に確保しとく
		GameObject mTouchToNext;

		Texture2D mCapture = null;
		private Sprite mHeroImage;

		public int            mFrameCounter;
		/// <summary>
		/// True when the Battle scene was loaded at Start and a background capture was taken.
		/// </summary>
		public bool           mIsBattleEnable;

		/// <summary>
		/// These keep the values actually used for this run, because their static sources are reset
		/// for the next run.
		/// </summary>
		public int mCurrentPriority = 0;
		public ResultViewType mCurrentResultViewType = ResultViewType.Normal;

		public Transform   mCanvas;
		private Canvas mCanvasComponent;
		private Transform mHero;
		private Transform mBG;

		public RectTransform mResultContents;
		public RectTransform mOutgameContents;

		public const float ProgressBarEachTime = 0.5f;

		/// <summary>
		/// Contract for one result step. CurrentSequence drives filtering, ordering, bundle choice
		/// and hero visibility. GetPrefab returns the name used as both the asset name and the
		/// object name. SetGameObject is called once after loading. IsEnd is polled every frame
		/// while the step plays.
		/// </summary>
		public interface ISequenceParameter
		{
			Sequence CurrentSequence();
			string GetPrefab();
			void SetGameObject( BattleResult instance, GameObject go );
			bool IsEnd();
		}
	}
}
