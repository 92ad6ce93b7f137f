/*
 * Plays the search start or completion overlay. Open takes a type and a list of 1 to 3 party
 * member IDs. It sets up the character, information and shared animators, fills in character
 * illustrations, and plays a voice line and sound. Update moves each animator from IN to STAY,
 * waits for a touch once all three hold STAY, then plays OUT on all of them. When the shared
 * animation has finished, it hides the object and sets m_bEnd for the caller polling IsEnd. Update
 * advances only for the START and COMPLETE types.
 */
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.MD;
using TMPro;
namespace Galvarex
{
	namespace Home
	{
		public class CSearchProduction : MonoBehaviour
		{
			// 演出タイプ
			private TYPE m_Type;
			/// <summary>
			/// Open casts its int type to this enum and also uses the same int to index
			/// lst_info_anm, which has entries only for 0 and 1.
			/// </summary>
			private enum TYPE
			{
				// 探索開始
				START,
				// 探索完了
				COMPLETE,
				// 拠点帰還時の帰還結果
				RESULT,
			};

			// 共通Animator用
			private SelbeDex.CAnimation m_Anm;
			// キャラ背景Animator用
			private SelbeDex.CAnimation m_CharaAnm;
			// 情報キャラ背景Animator用
			private SelbeDex.CAnimation m_InfoAnm;
			// 共通Animatorのステップ
			// 0:演出前
			// 1:演出開始
			// 2:演出中
			// 3:演出終了
			private int m_AnmStep;
			// キャラ背景Animatorのステップ
			private int m_CharaAnmStep;
			// 情報キャラ背景Animatorのステップ
			private int m_InfoAnmStep;

			// タッチ入力を受け付ける
			private SelbeDex.CInput m_Input;

			// 演出終了フラグ
			private bool m_bEnd;
			// 演出が終わったかを返す
			public bool IsEnd()
			{
				return m_bEnd;
			}

			//============================================================
			// 初期化
			//============================================================
			public void Init( Transform canvas )
			{
				// 非表示にする
				this.gameObject.SetActive( false );
			}

			//============================================================
			// 開く
			//============================================================
			public void Open( int type, List<string> lst_member )
			{
				// 表示にする
				this.gameObject.SetActive( true );

				// The raw int is kept here for Update. The type == 0 test below and the
				// lst_info_anm lookup still use the int.
				m_Type = (TYPE)type;

				// Animatorを取得
				m_Anm = CSearch.m_Instance.GetAnm();

				// 背景画像のアニメーションを取得
				List<string[]> lst_chara_anm = new List<string[]>()
				{
					// 1人用
					new string[]
					{
						"sea_left_contents_chara_combo_01_in" ,
						"sea_left_contents_chara_combo_01_stay" ,
						"sea_left_contents_chara_combo_01_out" ,
					} ,
					// 2人用
					new string[]
					{
						"sea_left_contents_chara_combo_02_in" ,
						"sea_left_contents_chara_combo_02_stay" ,
						"sea_left_contents_chara_combo_02_out" ,
					} ,
					// 3人用
					new string[]
					{
						"sea_left_contents_chara_combo_03_in" ,
						"sea_left_contents_chara_combo_03_stay" ,
						"sea_left_contents_chara_combo_03_out" ,
					} ,
				};

				// 人数から-1して取得(1人=1人用、2人=2人用、3人=3人用)
				int index = lst_member.Count - 1;

				// オブジェクト取得
				Transform obj_chara = transform.Find( "Search_Act/Characters" );
				// lst_member must hold 1 to 3 IDs, because index (Count - 1) selects both the
				// animation row and the child of Characters. For example, 2 members use the "_02"
				// names and child 1.
				m_CharaAnm = new SelbeDex.CAnimation( obj_chara.gameObject.GetComponent<Animator>(), false );

				// The name arrays are indexed by the same Anim values that name the slots, so each
				// row's entries must follow the order of those values.
				m_CharaAnm.SetIndex( (int)CAnimation.Anim.IN, lst_chara_anm[index][(int)CAnimation.Anim.IN] );
				m_CharaAnm.SetIndex( (int)CAnimation.Anim.STAY, lst_chara_anm[index][(int)CAnimation.Anim.STAY] );
				m_CharaAnm.SetIndex( (int)CAnimation.Anim.OUT, lst_chara_anm[index][(int)CAnimation.Anim.OUT] );

				// This child holds one slot per member, and slot i receives the illustration of
				// lst_member[i].
				Transform lst_chara = obj_chara.GetChild( index );
				for( int i = 0; i < lst_member.Count; ++i )
				{
					// キャラパラメータ取得
					CEnhancementCharacters.CParameter chara_param = CEnhancementCharacters.GetParam( lst_member[i] );

					// イラストのパスを作る
					int[] new_image_index = new int[10], new_origin_index = new int[10];
					// The two ten-entry arrays are filled from the character's settings. The entry
					// chosen by m_CharacterThumbnail in the origin array becomes the illustration
					// index.
					CGameWork.FillSettingIndex( chara_param.m_CParam, ref new_image_index, ref new_origin_index );
					int sprite_index = new_origin_index[chara_param.m_CParam.m_CharacterThumbnail];
					int ctsr_illust_type = (int)CGameDefine.EIllust.FIELD;

					// 最終画像の場合は付加を付けてるので除く
					if( chara_param.m_CParam.m_Heroine != 0 )	// 主人公
					{
						// Characters with a nonzero m_Heroine use the heroine set ID, and others
						// use the character set ID. If the index equals the last position, it
						// steps back one; for example, length 4 with index 3 gives 2.
						if( chara_param.m_CParam.m_HeroineData.m_sHeroineSetID.Length - 1 == sprite_index )
						{
							--sprite_index;
						}
					}
					else
					{
						if( chara_param.m_CParam.m_Data.m_sCharaSetID.Length - 1 == sprite_index )
						{
							--sprite_index;
						}
					}

					string image_path = CGameWork.GetCharaIllustFileName( (CGameDefine.EIllust)ctsr_illust_type, chara_param.m_strID, sprite_index, 1 );

					// 画像設定
					lst_chara.GetChild( i ).Find( "Img_Mask/Image_Chara" ).gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( image_path, UtDefine.EAssetBundleType.Character_Icon );
				}


				// 右情報背景画像
				List<string[]> lst_info_anm = new List<string[]>()
				{
					// 出撃演出用
					new string[]
					{
						"sea_right_contents_info_start_in",
						"sea_right_contents_info_start_stay",
						"sea_right_contents_info_start_out",
					},
					// 終了演出用
					new string[]
					{
						"sea_right_contents_info_end_in",
						"sea_right_contents_info_end_stay",
						"sea_right_contents_info_end_out",
					},
				};

				// The information panel uses the start names for type 0 and the end names for type
				// 1.
				m_InfoAnm = new SelbeDex.CAnimation( transform.Find( "Search_Act/Information" ).gameObject.GetComponent<Animator>(), false );

				m_InfoAnm.SetIndex( (int)CAnimation.Anim.IN, lst_info_anm[type][(int)CAnimation.Anim.IN] );
				m_InfoAnm.SetIndex( (int)CAnimation.Anim.STAY, lst_info_anm[type][(int)CAnimation.Anim.STAY] );
				m_InfoAnm.SetIndex( (int)CAnimation.Anim.OUT, lst_info_anm[type][(int)CAnimation.Anim.OUT] );

				// キャラ取得
				CCharacters.CParameter param = CCharacters.Get( CSearch.m_Instance.m_ActiveSearchGroup.m_GroupData.m_sCharaID );
				// If the search group's character ID finds no character, the heroine speaks
				// instead.
				if( param == null )
				{
					param = CCharacters.GetHeroine();
				}
				// 出撃・帰還時の音声を再生する
				if( type == 0 )		// 出撃（開始）
				{
					// Type 0 plays the search-start voice and every other type plays the
					// search-end voice. Both branches play the same sound effect.
					CGameVoice.Play( param, CGameVoice.Category.search_start );
					CSound.PlaySE( CSnddef.SE_010006 );
				}
				else
				{
					CGameVoice.Play( param, CGameVoice.Category.search_end );
					CSound.PlaySE( CSnddef.SE_010006 );
				}

				// 初期化
				m_AnmStep = 0;
				// The steps are reset so that Update starts each animator from IN again on reuse.
				m_CharaAnmStep = 0;
				m_InfoAnmStep = 0;

				m_bEnd = false;
			}

			//============================================================
			// 終了
			//============================================================
			public void Close()
			{
			}

			//============================================================
			// 起動時処理
			//============================================================
			void Start()
			{
				// m_Input is created in Start, so Update checks it for null before reading
				// touches.
				m_Input = new SelbeDex.CInput();
			}

			//============================================================
			// 更新
			//============================================================
			void Update()
			{
				// Once finished, Update does nothing until Open clears m_bEnd.
				if( m_bEnd )
				{
					return;
				}

				//演出時間終了 or タッチ後、アニメーション終了
				if( m_Type == TYPE.START || m_Type == TYPE.COMPLETE )
				{
					//Animatorがあったら動かす
					if( m_Anm != null )
					{
						if( m_AnmStep == 0 )
						{
							// Each animator goes from step 0 (IN), to step 1 (waiting for IN to
							// finish, then STAY), to step 2 (holding STAY). An animator that is
							// null keeps its step at 0.
							m_Anm.PlayIndex( (int)CAnimation.Anim.IN );
							m_AnmStep = 1;
						}
						else if( m_AnmStep == 1 && !m_Anm.IsPlaying() )		// アニメーションが終了しているかチェック
						{
							m_Anm.PlayIndex( (int)CAnimation.Anim.STAY );
							m_AnmStep = 2;
						}
					}

					//キャラ演出
					if( m_CharaAnm != null )
					{
						if( m_CharaAnmStep == 0 )
						{
							m_CharaAnm.PlayIndex( (int)CAnimation.Anim.IN );
							m_CharaAnmStep = 1;
						}
						else if( m_CharaAnmStep == 1 && !m_CharaAnm.IsPlaying() )		// アニメーションが終了しているかチェック
						{
							m_CharaAnm.PlayIndex( (int)CAnimation.Anim.STAY );
							m_CharaAnmStep = 2;
						}
					}

					//情報演出
					if( m_InfoAnm != null )
					{
						if( m_InfoAnmStep == 0 )
						{
							m_InfoAnm.PlayIndex( (int)CAnimation.Anim.IN );
							m_InfoAnmStep = 1;
						}
						else if( m_InfoAnmStep == 1 && !m_InfoAnm.IsPlaying() )		// アニメーションが終了しているかチェック
						{
							m_InfoAnm.PlayIndex( (int)CAnimation.Anim.STAY );
							m_InfoAnmStep = 2;
						}
					}

					// 演出中
					if( m_AnmStep == 2 && m_CharaAnmStep == 2 && m_InfoAnmStep == 2 )
					{
						// 画面が押されているかをチェック
						if( m_Input != null )
						{
							// A touch is accepted only after all three animators reach step 2. It
							// starts OUT on all of them together and sets every step to 3.
							if( m_Input.IsTouchStart() )
							{
								m_Anm.PlayIndex( (int)CAnimation.Anim.OUT );
								m_CharaAnm.PlayIndex( (int)CAnimation.Anim.OUT );
								m_InfoAnm.PlayIndex( (int)CAnimation.Anim.OUT );
								// 上記よりも早くに終了終了判定をしない
								m_AnmStep = m_CharaAnmStep = m_InfoAnmStep = 3;
							}
						}
					}
					// 全て終了
					else if( m_AnmStep == 3 )
					{
						// アニメーションが終了しているかチェック
						if( !m_Anm.IsPlaying() )
						{
							// ロードしたデータを削除
							m_Anm = null;
							// Only the shared animator's OUT is waited on. After that, all three
							// references are cleared and the overlay ends.
							m_CharaAnm = null;
							m_InfoAnm = null;
							// 非表示にする
							this.gameObject.SetActive( false );
							// 終了
							m_bEnd = true;
						}
					}
				}
			}
		}
	}
}
