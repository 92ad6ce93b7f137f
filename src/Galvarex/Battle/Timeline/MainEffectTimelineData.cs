using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System.Collections;
using Galvarex.Unit;
using Galvarex.MD;
using Galvarex.Game;

/*
*	CutInからHitまでのメインエフェクトタイムライン再生、終了を管理するデータ
*/
namespace Galvarex.Battle.Timeline
{
	
	public class MainEffectTimelineData : MonoBehaviour
	{
		//ヴォイスパックのHierarchy上でのルートオブジェクト名
		private const string categorySpecialSkill = "special_skill";
		//コンビネーションスキル
		private const string categoryCombinationSkill = "fix_combination_skill";

		//必殺技
		public CSpecialSkill m_SpecialSkill { get; private set; } = null;

		private List<AbstractUnit> m_Units = null;	//誰のEffectなのかを判定するために必要

		// Directionユニット
		public struct DirectionUnit
		{
			//アニメーションアセットパス
			public string m_AnimationAssetPath;

			public GameObject m_Spine;
		}
		/// <summary>
		/// One entry per child of spine_root, in child order, dummies included; every SetData
		/// rebuilds it.
		/// </summary>
		private List<DirectionUnit> m_DirectionUnit = new List<DirectionUnit>();

		/// <summary>
		/// The direction spines whose name matches no unit's skeleton; this stays null until
		/// SetData runs, and HiddenDummySpines tolerates that.
		/// </summary>
		private List<GameObject> m_DummySpines;

		// 再生が終わった時のイベント
		public IEnumerator m_PlayedEvent { get; private set; } = null;
		// ヒットした時のイベント
		public UnityAction m_HitCallback { get; private set; } = null;
		// 開始時に演出したい名前付きカットイン
		public GameObject m_StartNamedCutIn { get; private set; } = null;
		// タイムラインのプレイヤブルディレクタ
		public PlayableDirector m_PlayableDirector { get; set; } = null;
		// 反転判定
		public bool m_bFlip { get; private set; } = false;
		// エフェクト用のカメラ
		public Camera m_Camera { get; private set; } = null;

		/// <summary>
		/// 再生する必殺技タイムラインの設定
		/// The spines under the director's "spine_root" make up the stage. One named like a unit's
		/// own skeleton stands for that unit; the others are dummies that HiddenDummySpines hides.
		/// </summary>
		public void SetData( CSpecialSkill i_SpecialSkill, PlayableDirector i_PlayableDirector, List<AbstractUnit> i_Units, IEnumerator i_PlayedEvent, UnityAction i_HitCallback, GameObject i_StartNamedCutIn, bool i_bFlip )
		{
			m_SpecialSkill = i_SpecialSkill;
			m_PlayableDirector = i_PlayableDirector;
			m_Units = i_Units;
			m_PlayedEvent = i_PlayedEvent;
			m_HitCallback = i_HitCallback;
			m_StartNamedCutIn = i_StartNamedCutIn;
			m_bFlip = i_bFlip;

			// Clearing first keeps repeated SetData calls on a reused component from stacking
			// spines left over from earlier timelines.
			m_DirectionUnit.Clear();
			m_DummySpines = new List<GameObject>();
			Transform spine_root = m_PlayableDirector.transform.Find( "spine_root" );
			if( spine_root != null )
			{
				for( int i = 0; i < spine_root.childCount; i++ )
				{
					GameObject spine = spine_root.GetChild( i ).gameObject;
					m_DirectionUnit.Add( new DirectionUnit(){ m_AnimationAssetPath = "", m_Spine = spine } );
					// A spine belongs to a unit when its GameObject name equals that unit's
					// SkeletonAnimation object name; null units and units without a skeleton never
					// match. m_Units must be non-null when spine_root exists.
					bool is_unit = m_Units.Exists( x => x != null && x.m_SkeletonAnimation != null && x.m_SkeletonAnimation.name == spine.name );
					if( !is_unit )
					{
						m_DummySpines.Add( spine );
					}
				}
			}

			//プレイヤー＆エネミーのボイスパターン変更
			ChoiceVoicePattern( m_PlayableDirector, m_Units );
		}

		// ステージ構成用のスパインを取得
		public IReadOnlyList<GameObject> GetDirectionSpines()
		{
			// Builds a fresh list on each call, so changing the returned list leaves the stored
			// entries untouched.
			List<GameObject> units = new List<GameObject>();
			foreach( var direction_unit in m_DirectionUnit )
			{
				units.Add( direction_unit.m_Spine );
			}
			return units;
		}

		// ダミースパイン達を非表示
		public void HiddenDummySpines()
		{
			foreach( GameObject dummy_spine in m_DummySpines ?? Enumerable.Empty<GameObject>() )
			{
				dummy_spine.SetActive( false );
			}
		}

		// カメラ設定
		public void SetCamera( Camera i_Camera )
		{
			m_Camera = i_Camera;
		}

		// 終了したか判定
		public bool IsEnd()
		{
			// Also reports the end when the director's object has been deactivated, so polling
			// stops for a timeline that was switched off early.
			if( m_PlayableDirector.time >= m_PlayableDirector.duration || !m_PlayableDirector.gameObject.activeSelf ) return true;
			return false;
		}

		public static void ChoiceVoicePattern( PlayableDirector i_PlayableDirector, List<AbstractUnit> i_Units )
		{
			// The SpecialSkillTimeline above the director remembers which pack each unit is
			// playing; only the battle branch uses it.
			var source = i_PlayableDirector.GetComponentInParent<SpecialSkillTimeline>();
			// Without a "Voice" child, nothing is changed at all.
			Transform voice_root = i_PlayableDirector.transform.Find("Voice");
			if( voice_root != null )
			{
				TimelineAsset timeline_asset = ( i_PlayableDirector.playableAsset as TimelineAsset );
				int voice_pattern = 0;
				// In battle, packs are chosen per unit from that unit's own pack IDs; with no
				// battle instance, the branch below just plays a random pattern of the first pack.
				if( CBattle.m_Instance != null )
				{
					// 選んだヴォイスパターンに変更
					Dictionary<string, List<GameObject>> voice_pack_dic = new Dictionary<string, List<GameObject>>();
					// Maps each pack ID to the pattern objects under its pack. Every child needs a
					// TLVoicePack, and when two packs share an ID only the first is kept.
					for( int i = 0; i < voice_root.childCount; i++ )
					{
						var child = voice_root.GetChild( i );
						string voice_pack_id = child.GetComponent<TLVoicePack>().GetVoicePackID();
						List<GameObject> child_obj_list = new List<GameObject>();
						for( int j = 0; j < child.childCount; j++ )
						{
							child_obj_list.Add( child.GetChild( j ).gameObject );
						}
						if( !voice_pack_dic.ContainsKey( voice_pack_id ) )
						{
							voice_pack_dic.Add( voice_pack_id, child_obj_list );
						}
					}

					List<VoicePackID>[] decide_voices = new List<VoicePackID>[i_Units.Count];
					List<VoicePackID>[] get_voices = new List<VoicePackID>[i_Units.Count];
					for (var unit_idx = 0; unit_idx < i_Units.Count; unit_idx++)
					{
						// If the unit already has a playing pack, its first active pattern child
						// is the one to keep.
						var currentVoiceObj = source.GetPlayingPackObj(i_Units[unit_idx]);
						GameObject currentVoice = null;
						if (currentVoiceObj != null)
						{
							for (var j = 0; j < currentVoiceObj.transform.childCount; j++)
							{
								if (currentVoiceObj.transform.GetChild(j).gameObject.activeSelf)
								{
									currentVoice = currentVoiceObj.transform.GetChild(j).gameObject;
									break;
								}
							}
						}

						List<string> voice_names = new List<string>();
						// Allies read their main and extra pack IDs from heroine data when
						// m_Heroine is 1 and from setting data otherwise. Enemies read theirs from
						// the enemy master data by param ID. Other unit types get no names and
						// therefore no voice.
						if (i_Units[unit_idx] is CAllyUnit)
						{
							var ally = (i_Units[unit_idx] as CAllyUnit);
							//ヒロインデータは専用で保持している
							if( ally.m_Unit.m_Character.m_Heroine == 1 )
							{
								voice_names.Add( ally.m_Unit.m_Character.m_HeroineSettingData.m_sVoPackID );
								voice_names.AddRange(ally.m_Unit.m_Character.m_HeroineSettingData.m_sAddVoPackID);
								voice_names.Remove("");	//空はRemove
							}
							else
							{
								voice_names.Add( ally.m_Unit.m_Character.m_SettingData.m_sVoPackID );
								voice_names.AddRange(ally.m_Unit.m_Character.m_SettingData.m_sAddVoPackID);
								voice_names.Remove("");	//空はRemove
							}
						}
						else if( i_Units[unit_idx] is CEnemyUnit )
						{
							var enemy = DQuestBattleEnemyParam.GetData( ( i_Units[unit_idx].m_Param as CEnemyParam ).m_ParamID );
							voice_names.Add( enemy.m_sVoicePackID );
							voice_names.AddRange(enemy.m_sAddVoPackID);
							voice_names.Remove("");	//空はRemove
						}						

						get_voices[unit_idx] = new List<VoicePackID>();
						//そのキャラと同じヴォイスパックが存在する時のみ
						foreach(var voice in voice_pack_dic )
						{
							var key = voice.Key;

							if (voice_names.Contains(key))
							{
								// A unit with a remembered pattern only gets candidates whose pack
								// name and pattern name match it, so its voice stays the same
								// across directors. Otherwise every pattern of every matching pack
								// is a candidate.
								if (currentVoiceObj != null && currentVoice != null)
								{
									foreach( var select_voice in voice.Value.Select((Value, Index) => new { Value, Index }))
									{
										if(currentVoiceObj.name == select_voice.Value.transform.parent.name && currentVoice.name == select_voice.Value.name )
										{
											VoicePackID vpID = new VoicePackID();
											vpID.m_PackID = key;
											vpID.m_GameObject = select_voice.Value;
											get_voices[unit_idx].Add(vpID);
										}
									}
									continue;
								}
								foreach (var select_voice in voice.Value.Select((Value, Index) => new { Value, Index }))
								{
									VoicePackID vpID = new VoicePackID();
									vpID.m_PackID = key;
									vpID.m_GameObject = select_voice.Value;
									get_voices[unit_idx].Add(vpID);
								}
							}
						}

						decide_voices[unit_idx] = new List<VoicePackID>();
						VoicePackID selected_voice = null;
						if ( get_voices[unit_idx].Count > 0 )
						{
							// One candidate is drawn with the battle random. With no candidates a
							// null entry is stored, and the later steps skip it.
							var idx = CGameManager.m_BtlRand.Rand( (uint)( get_voices[unit_idx].Count - 1 ) );
							selected_voice = get_voices[unit_idx][(int)idx];					
						}
						decide_voices[unit_idx].Add(selected_voice);

						//グループ決め
						VoiceRandomGroup vrg = null;
						if( decide_voices[unit_idx][0] != null ) vrg = decide_voices[unit_idx][0] == null ? null : decide_voices[unit_idx][0].m_GameObject.GetComponent<VoiceRandomGroup>();
						// When the drawn pattern carries a VoiceRandomGroup, the draw is redone
						// once per group among the candidates sharing its parent. For example,
						// siblings in groups A, A and B give one pick from the two A's plus the B,
						// so two patterns play.
						if( vrg != null )
						{
							var group_voice = get_voices[unit_idx].Where(x => x.m_GameObject.transform.parent == decide_voices[unit_idx][0].m_GameObject.transform.parent).ToArray();
							Dictionary<string, List<VoicePackID>> group_dic = new Dictionary<string, List<VoicePackID>>();
							foreach( var group in group_voice )
							{
								vrg = group.m_GameObject.GetComponent<VoiceRandomGroup>();
								if(group_dic.ContainsKey(vrg.GetGroup().ToString()))
								{
									group_dic[vrg.GetGroup().ToString()].Add(group);
								}
								else
								{
									group_dic.Add(vrg.GetGroup().ToString(), new List<VoicePackID>() { group });
								}
							}
							//選別
							decide_voices[unit_idx].Clear();
							foreach (var dic in group_dic.Select((Value, Index) => new { Value, Index }))
							{
								if (dic.Value.Value.Count > 0)
								{
									var idx = CGameManager.m_BtlRand.Rand((uint)(dic.Value.Value.Count - 1));
									decide_voices[unit_idx].Add(dic.Value.Value[(int)idx]);
								}
							}
						}
						//CharaID付きで内包するオブジェクトも表示状態に
						if( decide_voices[unit_idx].Count > 0 && decide_voices[unit_idx][0] != null )
						{
							var pack = decide_voices[unit_idx][0].m_GameObject.transform.parent.GetComponent<TLVoicePack>();
							if ( pack != null ) source.SetPlayingPackObj(i_Units[unit_idx], pack);
						}						
					}

					List<GameObject> select_pack_list = new List<GameObject>();
					// Each chosen pattern stamps its pack ID onto every child's SignalVoice, so
					// every child there must have one.
					foreach( var voice in decide_voices )
					{
						foreach( var obj in voice )
						{
							if( obj != null )
							{
								for( var i = 0; i < obj.m_GameObject.transform.childCount; i++ )
								{
									obj.m_GameObject.transform.GetChild(i).GetComponent<SignalVoice>().m_PackID = obj.m_PackID;
								}
								select_pack_list.Add(obj.m_GameObject);
							}
						}
					}

					// Chosen patterns are switched on and every other pattern in the dictionary is
					// switched off, so only the picks can sound.
					foreach( var voice in voice_pack_dic )
					{
						foreach ( var obj in voice.Value )
						{
							if( select_pack_list.Contains( obj ) == true )
							{
								if( obj.activeSelf == false ) obj.SetActive( true );
							}
							else
							{
								obj.SetActive( false );
							}
						}
					}


					// Under each root track named with "VoicePack_", a child track stays unmuted
					// only if some chosen pattern's pack object is named like the root track and
					// the pattern itself is named like the child track. For example, pattern P
					// under pack object K unmutes child track P of root track K.
					for( int i = 0; i < timeline_asset.rootTrackCount; i++ )
					{
						TrackAsset track = timeline_asset.GetRootTrack(i);
						if( track.name.Contains( "VoicePack_" ) )
						{
							foreach( TrackAsset child_track in track.GetChildTracks() )
							{
								if( select_pack_list.Where( x => x.transform.parent.name == track.name && x.name == child_track.name).Count() == 0 )
								{
									child_track.muted = true;
								}
								else
								{
									child_track.muted = false;
									CBattle.Log( "VoicePattern[" + track.name + "] PlayVoice" + child_track.name, false );
								}
							}
							continue;
						}
					}
				}
				else
				{
					// 選んだヴォイスパターンに変更
					List<string> voice_names = new List<string>();
					for ( int i=0;i < voice_root.childCount; i++ )
					{
						var child = voice_root.GetChild( i );
						// Children without a TLVoicePack are switched off and skipped.
						if( child.GetComponent<TLVoicePack>() == null )
						{
							child.gameObject.SetActive( false );
							continue;
						}
						string voice_name = child.GetComponent<TLVoicePack>().GetVoicePackID();
						// Only the first child stays on. Its pattern number is the battle random
						// drawn over its child count plus one, so numbering starts at 1, and only
						// the child named with that number stays active; for example, 3 keeps
						// "VoicePattern_03".
						if ( i == 0 )
						{
							// 常時有効
							if ( !child.gameObject.activeSelf ) child.gameObject.SetActive( true );
						
							// 中から選択
							voice_pattern = (int)CGameManager.m_BtlRand.Rand( (uint)( child.childCount - 1 ) ) + 1;
							for ( int j=0;j < child.childCount; j++ )
							{
								var child_child = child.GetChild(j);
								child_child.gameObject.SetActive( child_child.name == string.Format( "VoicePattern_{0:D2}", voice_pattern ) );
							}

							voice_names.Add( child.gameObject.name );
						}
						else
						{
							// 常時無効
							child.gameObject.SetActive( false );
						}
					}

					// The first pack's root track, matched by object name, unmutes only the child
					// track with the chosen pattern name plus all of that child's own tracks.
					// Every other VoicePack_ root track is muted whole.
					for ( int i=0;i < timeline_asset.rootTrackCount; i++ )
					{
						TrackAsset track = timeline_asset.GetRootTrack( i );
						if ( voice_names.Contains( track.name ) )
						{
							var child_tracks = track.GetChildTracks();
							foreach( var child_track in child_tracks )
							{
								if( child_track.name == string.Format( "VoicePattern_{0:D2}", voice_pattern ) )
								{
									child_track.muted = false;

									var grand_child_tracks = child_track.GetChildTracks();
									foreach( var grand_child_track in grand_child_tracks ) grand_child_track.muted = false;
								}
								else
								{
									child_track.muted = true;
								}
							}
						}
						else if ( track.name.Contains( "VoicePack_" ) )
						{
							track.muted = true;
						}
					}
				}
			}
		}


		// ヴォイスパックの自身の情報と貼り付けたスパイン情報のクラス
		public class VoicePackID
		{
			/// <summary>
			/// The ID taken from the TLVoicePack, which is copied into the SignalVoice children
			/// when this pattern is chosen.
			/// </summary>
			public string m_PackID;
			/// <summary>
			/// The pattern object under the pack; its parent is the pack object that
			/// SetPlayingPackObj and the track matching use.
			/// </summary>
			public GameObject m_GameObject;
		}
	}
}
