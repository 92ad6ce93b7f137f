/*
 * Holds the state of one battle: quest and battle identifiers, seven party slots, and the wave
 * layout parsed from the quest-start server response. SetStartResponse passes the response to
 * SetWave, which walks waves, groups, grids and waits, rewards and reward objects, sizing each
 * array from the JSON list length. GetSaveDictionary flattens the identifiers, units,
 * hero-fragment skills and support fields into nested dictionaries. CreateData reads that same
 * shape back, so keys must stay in step between the two. SetDebugCharacter fills a slot from
 * master data alone, building its parameter JSON through CreateDebugCharacterData or
 * CreateDebugHeroineData.
 */
using System.Collections.Generic;
using System.Linq;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex
{
	namespace Game
	{
		//-----------------------------------------------------------------------------
		/** バトルデータ */
		//-----------------------------------------------------------------------------
		public class CBattleData
		{
			//---------------------------------------------------------------------------
			/** 無視 */
			//---------------------------------------------------------------------------
			public int m_Ignore { set; get; }
			//---------------------------------------------------------------------------
			/** 固定編成バトルかどうか */
			//---------------------------------------------------------------------------
			public bool IsFixedBattle()
			{
				// Looks up the master battle record by the current m_BtlID, so m_BtlID must be set
				// before this is called; a null record yields false, as does a record with an
				// empty m_sAdmCrePartyID.
				DQuestBattleData data = DQuestBattle.GetData( m_BtlID );
				if( data != null && string.IsNullOrEmpty( data.m_sAdmCrePartyID ) == false )
				{
					return true;
				}

				return false;
			}

			//---------------------------------------------------------------------------
			/** クエスト開始のレスポンスを設定 */
			//---------------------------------------------------------------------------
			public void SetStartResponse( JsonNode i_Json )
			{
				// Keeps the whole response so callers can read fields this method does not parse;
				// each call replaces the previous response, m_ExecID, m_Bonta and the wave array.
				m_ResQuestStart = i_Json;
				m_ExecID = i_Json.GetString( "exec_id" );

				// Cleared first so that a response without bntry does not leave the parameter from
				// an earlier quest in place.
				m_Bonta = null;
				if( i_Json.KeyIsValid( "bntry" ) == true )
				{
					m_Bonta = new CCharacters.CParameter( i_Json["bntry"] );
				}

				// Unlike bntry, waves is read without a KeyIsValid check, so the response is
				// expected to carry it.
				var waveData = i_Json["waves"];
				SetWave( waveData );
			}

			/// <summary>
			/// Rebuilt by SetWave on each start response; array order follows the order of the
			/// waves list in the JSON.
			/// </summary>
			public CBattleData.CWave[] m_Waves;

			//---------------------------------------------------------------------------
			/** ウェーブデータ設定 */
			//---------------------------------------------------------------------------
			private void SetWave( JsonNode i_Json )
			{
				// Each level of the tree is sized from GetListCount, so an empty JSON list gives
				// an empty array rather than null, and the loop fills every slot.
				m_Waves = new CWave[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					m_Waves[i] = new CWave();
					m_Waves[i].m_ID = i_Json[i].GetString( "wave_id" );
					// Parsing descends wave, group, grid or wait, reward, object; each Set method
					// fills the object passed in rather than returning one.
					SetGroup( i_Json[i]["groups"], m_Waves[i] );
				}
			}
			//---------------------------------------------------------------------------
			/** グループ設定 */
			//---------------------------------------------------------------------------
			private void SetGroup( JsonNode i_Json, CWave i_Wave )
			{
				i_Wave.m_Groups = new CGroup[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					i_Wave.m_Groups[i] = new CGroup();
					i_Wave.m_Groups[i].m_EnemyGroup = i_Json[i].GetString( "enemy_gr" );
					// Grids and waits share the CGrid type and identical parsing but land in
					// separate arrays, so the two sets stay apart.
					SetGrids( i_Json[i]["grids"], i_Wave.m_Groups[i] );
					SetWaits( i_Json[i]["waits"], i_Wave.m_Groups[i] );
				}
			}
			//---------------------------------------------------------------------------
			/** グリッド配列設定 */
			//---------------------------------------------------------------------------
			private void SetGrids( JsonNode i_Json, CGroup i_Group )
			{
				i_Group.m_Grids = new CGrid[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					i_Group.m_Grids[i] = new CGrid();
					i_Group.m_Grids[i].m_GridID = i_Json[i].GetString( "grid_id" );
					i_Group.m_Grids[i].m_EnemyID = i_Json[i].GetString( "enemy_id" );
					i_Group.m_Grids[i].m_GenerateID = i_Json[i].GetString( "generate_id" );
					// Every grid gets a reward array, empty when its reward list is empty.
					SetReward( i_Json[i]["reward"], i_Group.m_Grids[i] );
				}
			}
			//---------------------------------------------------------------------------
			/** waitグリッド配列設定 */
			//---------------------------------------------------------------------------
			private void SetWaits( JsonNode i_Json, CGroup i_Group )
			{
				i_Group.m_Waits = new CGrid[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					i_Group.m_Waits[i] = new CGrid();
					i_Group.m_Waits[i].m_GridID = i_Json[i].GetString( "grid_id" );
					i_Group.m_Waits[i].m_EnemyID = i_Json[i].GetString( "enemy_id" );
					i_Group.m_Waits[i].m_GenerateID = i_Json[i].GetString( "generate_id" );
					SetReward( i_Json[i]["reward"], i_Group.m_Waits[i] );
				}
			}
			//---------------------------------------------------------------------------
			/** 報酬配列設定 */
			//---------------------------------------------------------------------------
			private void SetReward( JsonNode i_Json, CGrid i_Grid )
			{
				// Same pattern as the levels above: one CReward per list entry, each holding its
				// display type, wrap image and objects.
				i_Grid.m_Rewards = new CReward[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					i_Grid.m_Rewards[i] = new CReward();
					i_Grid.m_Rewards[i].m_DispType = i_Json[i].GetString( "disp_type" );
					i_Grid.m_Rewards[i].m_WrapImage = i_Json[i].GetString( "wrap_image" );
					SetObject( i_Json[i]["objects"], i_Grid.m_Rewards[i] );
				}
			}
			//---------------------------------------------------------------------------
			/** オブジェクト配列設定 */
			//---------------------------------------------------------------------------
			private void SetObject( JsonNode i_Json, CReward i_Reward )
			{
				i_Reward.m_Objects = new CObject[i_Json.GetListCount()];
				for( int i = 0; i < i_Json.GetListCount(); i++ )
				{
					i_Reward.m_Objects[i] = new CObject();
					i_Reward.m_Objects[i].m_ID = i_Json[i].GetString( "id" );
					// number and addition are read as integers; the ID stays a string.
					i_Reward.m_Objects[i].m_Number = i_Json[i].GetInt( "number" );
					i_Reward.m_Objects[i].m_Addition = i_Json[i].GetInt( "addition" );
				}
			}
			//-----------------------------------------------------------------------------
			/** 各配列 */
			//-----------------------------------------------------------------------------
			public class CWave
			{
				public string m_ID;	//!< ID
				public CGroup[] m_Groups;	//!< グループ配列
			}
			/// <summary>
			/// A wave's groups are held by index; each group names its enemy group and keeps its
			/// grid and wait arrays.
			/// </summary>
			public class CGroup
			{
				public string m_EnemyGroup;	//!< エネミーグループ
				public CGrid[] m_Grids;	//!< グリッド配列
				public CGrid[] m_Waits;	//!< waitグリッド配列
			}
			/// <summary>
			/// Used both for grids and for waits; every instance carries its own reward array.
			/// </summary>
			public class CGrid
			{
				public string m_GridID;	//!< ID
				public string m_EnemyID;	//!< エネミーID
				public string m_GenerateID;	//!< エネミー生成ID
				public CReward[] m_Rewards;	//!< 報酬配列
			}
			/// <summary>
			/// One reward entry of a grid, holding the objects it grants.
			/// </summary>
			public class CReward
			{
				public string m_DispType;//!< タイプ
				public string m_WrapImage;//!< 文言タイプ
				public CObject[] m_Objects;//!< オブジェクト配列
			}
			/// <summary>
			/// Leaf of the wave tree, with an ID and two integer counts taken from the reward's
			/// objects list.
			/// </summary>
			public class CObject
			{
				public string m_ID;//!< ID
				public int m_Number;//!< 対象数
				public int m_Addition;//!< 追加
			}

			/// <summary>
			/// These five identifiers default to empty strings and are saved and restored as plain
			/// strings by GetSaveDictionary and CreateData.
			/// </summary>
			public string m_QuestGroupID			{ set; get; } = "";	//!< クエストグループID
			public string m_WorldID					{ set; get; } = "";	//!< クエスト番号
			public string m_StageID					{ set; get; } = "";	//!< ステージ番号
			public string m_QuestID					{ set; get; } = "";	//!< クエストID
			/// <summary>
			/// Key for the master battle lookup in IsFixedBattle.
			/// </summary>
			public string m_BtlID					{ set; get; } = "";	//!< 戦闘ID
			/// <summary>
			/// Null unless the last start response had a bntry key; GetSaveDictionary does not
			/// write it.
			/// </summary>
			public CCharacters.CParameter m_Bonta;
			/// <summary>
			/// Seven slots, starting null and filled by SetDebugCharacter, CreateData or outside
			/// code. GetSaveDictionary writes one entry per slot, and CreateData indexes back into
			/// this array by list position.
			/// </summary>
			public CUnit[]				m_Units		= new CUnit[7];

			/// <summary>
			/// Possession ID that GetSaveDictionary matches against CGameWork.m_HeroFragments;
			/// empty means no hero fragment data is saved.
			/// </summary>
			public string m_HeroFragmentPossID = "";
			public JsonNode m_ResQuestStart;	//!< サーバーへのクエスト開始リクエストのレスポンス

			/// <summary>
			/// Set from exec_id of the start response; not part of the save dictionary.
			/// </summary>
			public string m_ExecID = "";

			/// <summary>
			/// Saved and restored verbatim; a save without this key resets it to empty on load.
			/// </summary>
			public string m_SupportCharacterJson = "";

			/// <summary>
			/// Saved and restored as an integer; a save without this key leaves the current value
			/// in place.
			/// </summary>
			public int m_SupportIndex;

			/// <summary>
			/// One party slot: a character parameter, an optional fragment, two flags, a frame type
			/// and voice lists stored as triples of two strings and a flag.
			/// </summary>
			public class CUnit
			{
				public CCharacters.CParameter m_Character;	//!< キャラクタ
				public CFragments.CParameter m_Fragment;	//!< フラグメント
				public bool m_bGuest;
				public bool m_bSkillLv1;
				public string m_FixBattleFrameType;
				/// <summary>
				/// Saved as the list object itself and parsed back by CreateData from strings of
				/// three comma-separated fields.
				/// </summary>
				public List<(string, string, bool)> m_BattleStartVoice;
				public List<(string, string, bool)> m_BattleEndVoice;
			}

			/// <summary>
			/// Fills one slot from master data, trying the character table first and the heroine
			/// table only when no character record exists. An index outside 0 to 6 returns without
			/// change; otherwise the slot is replaced by a fresh CUnit before any lookup, so a
			/// failed lookup leaves an empty unit rather than the old one.
			/// </summary>
			public void SetDebugCharacter( int i_Index, string i_ID, int i_Rebuild, string i_SkinID )
			{
				if( i_Index < 0 || i_Index >= m_Units.Length )
				{
					return;
				}

				m_Units[i_Index] = new CBattleData.CUnit();

				DCharacterData data = DCharacter.GetData( i_ID );
				if( data != null )
				{
					// The character path prefers the setting record for i_SkinID and falls back to
					// the one at position i_Rebuild of m_sCharaSetID; if both are missing the unit
					// stays without a character. i_Rebuild must be a valid position in that array.
					DCharacterSettingData settingData = DCharacterSetting.GetData( i_SkinID );
					if( settingData == null )
					{
						settingData = DCharacterSetting.GetData( data.m_sCharaSetID[i_Rebuild] );
						if( settingData == null )
						{
							return;
						}
					}

					// The built JSON becomes the parameter, then the master record, setting record
					// and skin ID are attached directly, since the JSON carries none of them.
					m_Units[i_Index].m_Character = new CCharacters.CParameter( CreateDebugCharacterData( data, settingData, i_Rebuild ) );
					m_Units[i_Index].m_Character.m_Data = data;
					m_Units[i_Index].m_Character.m_SettingData = settingData;
					m_Units[i_Index].m_Character.m_DebugSkin = i_SkinID;

					// FillSettingIndex fills both arrays for this character; only panel entry 1
					// and thumbnail entries 1 and 2 are read below, as rebuild thresholds.
					int[] panelIndexes = new int[10];
					int[] thumbnailIndexes = new int[10];
					CGameWork.FillSettingIndex( m_Units[i_Index].m_Character, ref panelIndexes, ref thumbnailIndexes );
					// Panel and battle images share one index: 0 while i_Rebuild is below
					// panelIndexes[1], 1 at or above it.
					int battleIndex = ( i_Rebuild < panelIndexes[1] ) ? 0 : 1;
					m_Units[i_Index].m_Character.m_CharacterPanel = m_Units[i_Index].m_Character.m_BattleCharacter = battleIndex;
					// Three bands: with thumbnailIndexes[1] = 2 and thumbnailIndexes[2] = 4,
					// rebuild 0 or 1 gives 0, 2 or 3 gives 1, and 4 or more gives 2.
					m_Units[i_Index].m_Character.m_CharacterThumbnail = (i_Rebuild < thumbnailIndexes[2]) ? ((i_Rebuild < thumbnailIndexes[1]) ? 0 : 1) : 2;
				}
				else
				{
					// Reached only when no character record exists; if neither table knows i_ID,
					// the slot keeps the empty CUnit created above.
					DHeroineData heroineData = DHeroine.GetData( i_ID );
					if( heroineData != null )
					{
						// Unlike the character path, the heroine setting comes only from position
						// i_Rebuild of m_sHeroineSetID; i_SkinID is stored in m_DebugSkin but not
						// used for this lookup.
						DHeroineSettingData settingData = DHeroineSetting.GetData( heroineData.m_sHeroineSetID[i_Rebuild] );

						if( settingData == null )
						{
							return;
						}

						m_Units[i_Index].m_Character = new CCharacters.CParameter( CreateDebugHeroineData( heroineData , settingData, i_Rebuild ) );
						m_Units[i_Index].m_Character.m_HeroineData = heroineData;
						m_Units[i_Index].m_Character.m_HeroineSettingData = settingData;
						m_Units[i_Index].m_Character.m_DebugSkin = i_SkinID;

						int[] panelIndexes = new int[10];
						int[] thumbnailIndexes = new int[10];
						// Same threshold rules for panel, battle and thumbnail indexes as the
						// character path.
						CGameWork.FillSettingIndex( m_Units[i_Index].m_Character, ref panelIndexes, ref thumbnailIndexes );
						int battleIndex = (i_Rebuild < panelIndexes[1]) ? 0 : 1;
						m_Units[i_Index].m_Character.m_CharacterPanel = m_Units[i_Index].m_Character.m_BattleCharacter = battleIndex;
						m_Units[i_Index].m_Character.m_CharacterThumbnail = (i_Rebuild < thumbnailIndexes[2]) ? ( ( i_Rebuild < thumbnailIndexes[1]) ? 0 : 1 ) : 2;
					}
				}
			}

			/// <summary>
			/// Builds a parameter JSON with the unit keys GetSaveDictionary writes, marked heroine
			/// 1, at level 1 and ex_lv 0, with current stats set to the record's maximum values.
			/// Passive and active skills with empty IDs or no master group are skipped; each kept
			/// skill gets enhancement 0 and the first level entry of its group as its only
			/// candidate.
			/// </summary>
			private JsonNode CreateDebugHeroineData( DHeroineData i_Data, DHeroineSettingData i_SettingData, int i_Rebuild )
			{
				Dictionary<string, object> list = new Dictionary<string, object>();
				Dictionary<string, object> characterList = new Dictionary<string, object>();
				Dictionary<string, object> skillValue = new Dictionary<string, object>();
				characterList.Add( "character_id", i_Data.m_sID );
				characterList.Add( "heroine", 1 );
				characterList.Add( "lv", 1 );
				characterList.Add( "rebuild", i_Rebuild );
				characterList.Add( "ex_lv", 0 );
				characterList.Add( "current_hp_max", i_Data.m_iHpMax );
				characterList.Add( "current_phy_atk", i_Data.m_iPhyAtkMax );
				characterList.Add( "current_phy_def", i_Data.m_iPhyDefMax );
				characterList.Add( "current_spe_atk", i_Data.m_iSpeAtkMax );
				characterList.Add( "current_spe_def", i_Data.m_iSpeDefMax );
				Dictionary<string, object> subList = null;
				List<object> passiveList = new List<object>();
				foreach( DHeroineData.CPSkill skill in i_Data.m_PSkill )
				{
					if( skill.m_sID == "" )
					{
						continue;
					}
					DSkillPassiveSettingGroupData skillData = DSkillPassiveSettingGroup.GetData( skill.m_sID );
					if( skillData != null )
					{
						subList = new Dictionary<string, object>();
						subList.Add( "skill_group_id", skill.m_sID );
						subList.Add( "enh", new long[] { 0 } );
						subList.Add( "skill_candidate", new string[] { skillData.m_Lv[0].m_sID } );
						subList.Add( "released", true );
						subList.Add( "visible", true );
						passiveList.Add( subList );
					}
				}
				characterList.Add( "ps", passiveList );

				List<object> activeList = new List<object>();
				foreach( DHeroineData.CASkill skill in i_Data.m_ASkill )
				{
					if( skill.m_sID == "" )
					{
						continue;
					}
					DSkillActiveLevelGroupData skillData = DSkillActiveLevelGroup.GetData( skill.m_sID );
					if( skillData != null )
					{
						subList = new Dictionary<string, object>();
						subList.Add( "skill_group_id", skill.m_sID );
						subList.Add( "lv", 1 );
						subList.Add( "enh", new long[] { 0 } );
						subList.Add( "skill_candidate", new string[] { skillData.m_Lv[0].m_sID } );
						subList.Add( "released", true );
						activeList.Add( subList );
					}
				}
				characterList.Add( "as", activeList );

				// The skills named by m_sRSkillID and m_sSpSkillID are single entries, written
				// under rs and ss only when their group lookup succeeds, so either key may be
				// absent.
				DSkillRotationLevelGroupData skillData0 = DSkillRotationLevelGroup.GetData( i_Data.m_sRSkillID );
				if( skillData0 != null )
				{
					subList = new Dictionary<string, object>();
					subList.Add( "skill_group_id", i_Data.m_sRSkillID );
					subList.Add( "lv", 1 );
					subList.Add( "enh", new long[] { 0 } );
					subList.Add( "skill_candidate", new string[] { skillData0.m_Lv[0].m_sID } );
					characterList.Add( "rs", subList );
				}

				DSkillSpecialLevelGroupData skillData1 = DSkillSpecialLevelGroup.GetData( i_Data.m_sSpSkillID );
				if( skillData1 != null )
				{
					subList = new Dictionary<string, object>();
					subList.Add( "skill_group_id", i_Data.m_sSpSkillID );
					subList.Add( "lv", 1 );
					subList.Add( "enh", new long[] { 0 } );
					subList.Add( "skill_candidate", new string[] { skillData1.m_Lv[0].m_sID } );
					characterList.Add( "ss", subList );
				}

				return new JsonNode( characterList );
			}

			/// <summary>
			/// Same construction as CreateDebugHeroineData for the character table, differing in
			/// heroine 0 and in skill records exposing m_ID instead of m_sID; keeping both builders
			/// in step with GetSaveDictionary keeps debug and saved units in one shape.
			/// </summary>
			private JsonNode CreateDebugCharacterData( DCharacterData i_Data, DCharacterSettingData i_SettingData, int i_Rebuild )
			{
				Dictionary<string, object> list = new Dictionary<string, object>();
				Dictionary<string, object> characterList = new Dictionary<string, object>();
				Dictionary<string, object> skillValue = new Dictionary<string, object>();
				characterList.Add( "character_id", i_Data.m_sID );
				characterList.Add( "heroine", 0 );
				characterList.Add( "lv", 1 );
				characterList.Add( "rebuild", i_Rebuild );
				characterList.Add( "ex_lv", 0 );
				characterList.Add( "current_hp_max", i_Data.m_iHpMax );
				characterList.Add( "current_phy_atk", i_Data.m_iPhyAtkMax );
				characterList.Add( "current_phy_def", i_Data.m_iPhyDefMax );
				characterList.Add( "current_spe_atk", i_Data.m_iSpeAtkMax );
				characterList.Add( "current_spe_def", i_Data.m_iSpeDefMax );
				Dictionary<string, object> subList = null;
				List<object> passiveList = new List<object>();
				foreach( DCharacterData.CPSkill skill in i_Data.m_PSkill )
				{
					if( skill.m_ID == "" )
					{
						continue;
					}
					DSkillPassiveSettingGroupData skillData= DSkillPassiveSettingGroup.GetData( skill.m_ID );
					if(skillData!=null)
					{
						subList = new Dictionary<string, object>();
						subList.Add( "skill_group_id", skill.m_ID );
						subList.Add( "enh", new long[] { 0 } );
						subList.Add( "skill_candidate", new string[] { skillData.m_Lv[0].m_sID } );
						subList.Add( "released", true );
						subList.Add( "visible", true );
						passiveList.Add( subList );
					}
				}
				characterList.Add( "ps", passiveList );

				List<object> activeList = new List<object>();
				foreach( DCharacterData.CASkill skill in i_Data.m_ASkill )
				{
					if( skill.m_ID == "" )
					{
						continue;
					}
					DSkillActiveLevelGroupData skillData = DSkillActiveLevelGroup.GetData( skill.m_ID );
					if( skillData != null )
					{
						subList = new Dictionary<string, object>();
						subList.Add( "skill_group_id", skill.m_ID );
						subList.Add( "lv", 1 );
						subList.Add( "enh", new long[] { 0 } );
						subList.Add( "skill_candidate", new string[] { skillData.m_Lv[0].m_sID } );
						subList.Add( "released", true );
						activeList.Add( subList );
					}
				}
				characterList.Add( "as", activeList );

				DSkillRotationLevelGroupData skillData0 = DSkillRotationLevelGroup.GetData( i_Data.m_sRSkillID );
				if(skillData0!=null)
				{
					subList = new Dictionary<string, object>();
					subList.Add( "skill_group_id", i_Data.m_sRSkillID );
					subList.Add( "lv", 1 );
					subList.Add( "enh", new long[] { 0 } );
					subList.Add( "skill_candidate", new string[] { skillData0.m_Lv[0].m_sID } );
					characterList.Add( "rs", subList );
				}

				DSkillSpecialLevelGroupData skillData1 = DSkillSpecialLevelGroup.GetData( i_Data.m_sSpSkillID );
				if(skillData1!=null)
				{
					subList = new Dictionary<string, object>();
					subList.Add( "skill_group_id", i_Data.m_sSpSkillID );
					subList.Add( "lv", 1 );
					subList.Add( "enh", new long[] { 0 } );
					subList.Add( "skill_candidate", new string[] { skillData1.m_Lv[0].m_sID } );
					characterList.Add( "ss", subList );
				}

				return new JsonNode( characterList );
			}

			/// <summary>
			/// Flattens the battle into nested dictionaries and lists whose keys CreateData reads
			/// back; the m_Units list gets one entry per slot, seven in all, in slot order.
			/// </summary>
			public Dictionary<string, object> GetSaveDictionary()
			{
				Dictionary<string, object> list = new Dictionary<string, object>();

				list.Add( "m_Ignore",				m_Ignore );
				list.Add( "m_QuestGroupID"			, m_QuestGroupID );
				list.Add( "m_WorldID"				, m_WorldID );
				list.Add( "m_StageID"				, m_StageID );
				list.Add( "m_QuestID"				, m_QuestID );
				list.Add( "m_BtlID"					, m_BtlID );

				List<object> characterDataSaveDatum = new List<object>();
				// A null slot still adds an empty dictionary, so list positions keep matching slot
				// indexes on load; CreateData turns such an entry into a CUnit with no character.
				foreach (var character in m_Units)
				{
					Dictionary<string, object> characterDataSaveData = new Dictionary<string, object>();
					Dictionary<string, object> character_id = new Dictionary<string, object>();
					Dictionary<string, object> fragment_id = new Dictionary<string, object>();
					if( character != null )
					{
						if( character.m_Character != null )
						{
							// Unit keys match those of the debug builders, plus enhanced, intimacy
							// and image-index fields and m_DebugSkin, which CreateData reads
							// separately to restore the setting record.
							character_id.Add( "character_id", character.m_Character.m_strID );
							character_id.Add( "heroine", character.m_Character.m_Heroine );
							character_id.Add( "lv", character.m_Character.m_Lv );
							character_id.Add( "rebuild", character.m_Character.m_Rebuild );
							character_id.Add( "ex_lv", character.m_Character.m_ExLv );
							character_id.Add( "current_hp_max", character.m_Character.m_CurrentHpMax );
							character_id.Add( "current_phy_atk", character.m_Character.m_CurrentPhyAtkMax );
							character_id.Add( "current_phy_def", character.m_Character.m_CurrentPhyDefMax );
							character_id.Add( "current_spe_atk", character.m_Character.m_CurrentSpeAtkMax );
							character_id.Add( "current_spe_def", character.m_Character.m_CurrentSpeDefMax );
							character_id.Add( "enhanced_hp", character.m_Character.m_EnhancedHp );
							character_id.Add( "enhanced_phy_atk", character.m_Character.m_EnhancedPhyAtk );
							character_id.Add( "enhanced_phy_def", character.m_Character.m_EnhancedPhyDef );
							character_id.Add( "enhanced_spe_atk", character.m_Character.m_EnhancedSpeAtk );
							character_id.Add( "enhanced_spe_def", character.m_Character.m_EnhancedSpeDef );
							character_id.Add( "intimacy_hp", character.m_Character.m_IntimacyHp );
							character_id.Add( "intimacy_phy_atk", character.m_Character.m_IntimacyPhyAtk );
							character_id.Add( "intimacy_phy_def", character.m_Character.m_IntimacyPhyDef );
							character_id.Add( "intimacy_spe_atk", character.m_Character.m_IntimacySpeAtk );
							character_id.Add( "intimacy_spe_def", character.m_Character.m_IntimacySpeDef );
							character_id.Add( "battle_image", character.m_Character.m_BattleCharacter );
							character_id.Add( "panel_image", character.m_Character.m_CharacterPanel );
							character_id.Add( "thumbnail_image", character.m_Character.m_CharacterThumbnail );
							character_id.Add( "m_DebugSkin", character.m_Character.m_DebugSkin );
							Dictionary<string, object> avalueList = null;
							List<object> passiveList = new List<object>();
							foreach( CCharacters.CParameter.CPassiveSkill skill in character.m_Character.m_lstPSkill )
							{
								avalueList = new Dictionary<string, object>();
								avalueList.Add( "skill_group_id", skill.m_strSkillID );
								avalueList.Add( "enh", skill.m_Enh );
								avalueList.Add( "skill_candidate", skill.m_SkillCandidates );
								avalueList.Add( "released", skill.m_bReleased );
								avalueList.Add( "visible", skill.m_bVisible );
								passiveList.Add( avalueList );
							}
							character_id.Add( "ps", passiveList );

							List<object> activeList = new List<object>();
							foreach( CCharacters.CParameter.CActiveSkill skill in character.m_Character.m_lstASkill )
							{
								avalueList = new Dictionary<string, object>();
								avalueList.Add( "skill_group_id", skill.m_strSkillID );
								avalueList.Add( "lv", skill.m_Lv );
								avalueList.Add( "enh", skill.m_Enh );
								avalueList.Add( "skill_candidate", skill.m_SkillCandidates );
								avalueList.Add( "released", skill.m_bReleased );
								activeList.Add( avalueList );
							}
							character_id.Add( "as", activeList );

							// rs and ss are added only when that skill exists, and cs only as a
							// bare skill ID; an absent skill leaves its key out.
							avalueList = new Dictionary<string, object>();
							if( character.m_Character.m_RSkill != null )
							{
								avalueList.Add( "skill_group_id", character.m_Character.m_RSkill.m_strSkillID );
								avalueList.Add( "lv", character.m_Character.m_RSkill.m_Lv );
								avalueList.Add( "enh", character.m_Character.m_RSkill.m_Enh );
								avalueList.Add( "skill_candidate", character.m_Character.m_RSkill.m_SkillCandidates );
								character_id.Add( "rs", avalueList );
							}

							avalueList = new Dictionary<string, object>();
							if( character.m_Character.m_SSkill != null )
							{
								avalueList.Add( "skill_group_id", character.m_Character.m_SSkill.m_strSkillID );
								avalueList.Add( "lv", character.m_Character.m_SSkill.m_Lv );
								avalueList.Add( "enh", character.m_Character.m_SSkill.m_Enh );
								avalueList.Add( "skill_candidate", character.m_Character.m_SSkill.m_SkillCandidates );
								character_id.Add( "ss", avalueList );
							}

							if( character.m_Character.m_CSkill != null )
							{
								character_id.Add( "cs", character.m_Character.m_CSkill.m_strSkillID );
							}
						}
						// m_Character and m_Fragment are always written for a non-null unit, as
						// empty dictionaries when missing; CreateData skips empty ones by their
						// Count.
						characterDataSaveData.Add( "m_Character", character_id );

						if( character.m_Fragment != null )
						{
							fragment_id.Add( "fragm_id", character.m_Fragment.m_ID );
							fragment_id.Add( "fragm_lv", character.m_Fragment.m_Lv );
							fragment_id.Add( "hp", character.m_Fragment.m_Hp );
							fragment_id.Add( "phy_atk", character.m_Fragment.m_PhyAtk );
							fragment_id.Add( "phy_def", character.m_Fragment.m_PhyDef );
							fragment_id.Add( "spe_atk", character.m_Fragment.m_SpeAtk );
							fragment_id.Add( "spe_def", character.m_Fragment.m_SpeDef );
							fragment_id.Add( "fragm_release", character.m_Fragment.m_Release );
							fragment_id.Add( "fragm_release_max", character.m_Fragment.m_ReleaseMax );

							List<object> fragmentSkillList = new List<object>();
							IEnumerable<CFragments.CParameter.CSkill> skills = character.m_Fragment.m_Skills;
							// A null skill collection saves as an empty fs list.
							foreach ( var skill in skills ?? Enumerable.Empty<CFragments.CParameter.CSkill>())
							{
								Dictionary<string, object> avalueList1 = new Dictionary<string, object>();
								avalueList1.Add( "skill_group_id", skill.m_SkillGroupID );
								avalueList1.Add( "lv", skill.m_Lv );
								avalueList1.Add( "enh", skill.m_Enh );
								avalueList1.Add( "skill_candidate", skill.m_Candidate );
								avalueList1.Add( "released", skill.m_Released );
								fragmentSkillList.Add( avalueList1 );
							}
							fragment_id.Add( "fs", fragmentSkillList );							
						}
						characterDataSaveData.Add( "m_Fragment", fragment_id );
						characterDataSaveData.Add( "m_bGuest", character.m_bGuest );
						characterDataSaveData.Add( "m_bSkillLv1", character.m_bSkillLv1 );
						// The voice lists are added as the tuple lists themselves; CreateData
						// expects each element back as a string it can unwrap and split into three
						// fields.
						characterDataSaveData.Add( "m_BattleStartVoice", character.m_BattleStartVoice );
						characterDataSaveData.Add( "m_BattleEndVoice", character.m_BattleEndVoice );
					}
					characterDataSaveDatum.Add( characterDataSaveData );
				}
				list.Add("m_Units", characterDataSaveDatum );

				// HeroSkill is written even when empty, so CreateData can index it without a key
				// check. When the possession ID matches a fragment in CGameWork.m_HeroFragments,
				// its level, skills and the ID are saved; when none matches, nothing is added, not
				// even the ID.
				Dictionary<string, object> hero_fragment = new Dictionary<string, object>();
				if( !string.IsNullOrEmpty( m_HeroFragmentPossID ) )
				{
					CHeroFragment fragment = CGameWork.m_HeroFragments.Find( a => a.m_PossessionID == m_HeroFragmentPossID );
					if ( fragment != null )
					{
						hero_fragment.Add( "lv", fragment.m_Lv );
						List<object> subSkillList = new List<object>();
						IEnumerable<CHeroFragment.CSkill> skills = fragment.m_Skills;
						foreach ( var skill in skills ?? Enumerable.Empty<CHeroFragment.CSkill>())
						{
							Dictionary<string, object> skillList = new Dictionary<string, object>();
							skillList.Add( "skill_group_id", skill.m_SkillGroupID );
							skillList.Add( "lv", skill.m_Lv );
							skillList.Add( "enh", skill.m_Enh );
							skillList.Add( "skill_candidate", skill.m_Candidate );
							skillList.Add( "released", skill.m_Released );
							subSkillList.Add( skillList );
						}
						hero_fragment.Add( "skills", subSkillList );

						hero_fragment.Add( "m_HeroFragmentPossID", m_HeroFragmentPossID);
					}
				}

				list.Add("HeroSkill", hero_fragment );

				list.Add( "m_SupportCharacterJson", m_SupportCharacterJson );
				list.Add("m_SupportIndex", m_SupportIndex);

				return list;
			}

			/// <summary>
			/// Restores state from a dictionary of the shape GetSaveDictionary writes. The six
			/// identifier keys and HeroSkill are read without KeyIsValid checks, while unit and
			/// support fields are optional. Slots beyond the length of the saved m_Units list keep
			/// whatever they held before.
			/// </summary>
			public void CreateData( JsonNode i_JsonNode)
			{
				m_Ignore					= i_JsonNode["m_Ignore"].GetInt();
				m_QuestGroupID				= i_JsonNode["m_QuestGroupID"].GetString();
				m_WorldID					= i_JsonNode["m_WorldID"].GetString();
				m_StageID					= i_JsonNode["m_StageID"].GetString();
				m_QuestID					= i_JsonNode["m_QuestID"].GetString();
				m_BtlID						= i_JsonNode["m_BtlID"].GetString();

				if( i_JsonNode.KeyIsValid("m_Units") == true )
				{
					// List position becomes the slot index, so the saved list may hold at most
					// seven entries, the length of m_Units.
					foreach( var (Value, Index) in i_JsonNode["m_Units"].Select( ( Value, Index ) => ( Value, Index ) ) )
					{
						m_Units[Index] = new CUnit();
						// An empty m_Character dictionary, as written for a unit without a
						// character, leaves m_Character null.
						if( Value.KeyIsValid( "m_Character" ) == true && Value["m_Character"].Count > 0 )
						{
							m_Units[Index].m_Character = new CCharacters.CParameter( Value["m_Character"] );
							// When a debug skin was saved, its setting record is assigned: heroine
							// value 1 selects the heroine table, any other value the character
							// table; an unknown skin ID leaves the setting field untouched.
							if( Value["m_Character"].KeyIsValid( "m_DebugSkin" ) == true )
							{
								m_Units[Index].m_Character.m_DebugSkin = Value["m_Character"]["m_DebugSkin"].GetString();
								if( m_Units[Index].m_Character.m_Heroine == 1 )
								{
									DHeroineSettingData settingData = DHeroineSetting.GetData( m_Units[Index].m_Character.m_DebugSkin );
									if( settingData != null )
									{
										m_Units[Index].m_Character.m_HeroineSettingData = settingData;
									}
								}
								else
								{
									DCharacterSettingData settingData = DCharacterSetting.GetData( m_Units[Index].m_Character.m_DebugSkin );
									if( settingData != null )
									{
										m_Units[Index].m_Character.m_SettingData = settingData;
									}
								}
							}
						}
						if( Value.KeyIsValid( "m_Fragment" ) == true && Value["m_Fragment"].Count > 0 )
						{
							m_Units[Index].m_Fragment = new CFragments.CParameter( Value["m_Fragment"] );
						}
						if( Value.KeyIsValid( "m_bGuest" ) == true )
						{
							m_Units[Index].m_bGuest = Value["m_bGuest"].GetBool();
						}
						if( Value.KeyIsValid( "m_bSkillLv1" ) == true )
						{
							m_Units[Index].m_bSkillLv1 = Value["m_bSkillLv1"].GetBool();
						}

						// Each element is a string with one wrapping character at each end and
						// three comma-separated fields: for "(a,b,True)" the two Substring calls
						// leave "a,b,True", Split gives "a", "b" and "True", and bool.Parse reads
						// the third, accepting True or False in any case with surrounding
						// whitespace.
						if( Value.KeyIsValid("m_BattleStartVoice") == true )
						{
							var list = new List<(string, string, bool)>();
							foreach ( var node in Value["m_BattleStartVoice"] )
							{
								if(node!=null)
								{
									var value = node.GetString();
									value = value.Substring(1, value.Length-1);
									value = value.Substring(0, value.Length-1);
									
									var vtArray = value.Split(',');
									(string, string, bool) vt = (
										vtArray[0],
										vtArray[1],
										bool.Parse(vtArray[2])
									);
									list.Add(vt);
								}							
							}
							m_Units[Index].m_BattleStartVoice = list;
						}
						if( Value.KeyIsValid("m_BattleEndVoice") == true )
						{
							var list = new List<(string, string, bool)>();
							// Same unwrapping and splitting as the start voices.
							foreach ( var node in Value["m_BattleEndVoice"] )
							{
								if(node!=null)
								{
									var value = node.GetString();
									value = value.Substring(1, value.Length-1);
									value = value.Substring(0, value.Length-1);
									
									var vtArray = value.Split(',');
									(string, string, bool) vt = (
										vtArray[0],
										vtArray[1],
										bool.Parse(vtArray[2])
									);
									list.Add(vt);
								}							
							}
							m_Units[Index].m_BattleEndVoice = list;
						}							
					}
				}

				// Only the possession ID is restored; the fragment's level and skills are looked
				// up again from it at the next save. A save without the ID leaves
				// m_HeroFragmentPossID unchanged.
				if( i_JsonNode["HeroSkill"].KeyIsValid("m_HeroFragmentPossID") == true )
				{
					m_HeroFragmentPossID = i_JsonNode["HeroSkill"]["m_HeroFragmentPossID"].GetString();  
				}

				// A missing key resets the support JSON to empty, whereas a missing m_SupportIndex
				// below leaves the current index in place.
				if ( i_JsonNode.KeyIsValid("m_SupportCharacterJson") == true )
				{
					m_SupportCharacterJson = i_JsonNode["m_SupportCharacterJson"].GetString();
				}
				else
				{
					m_SupportCharacterJson = "";
				}
				
				if( i_JsonNode.KeyIsValid("m_SupportIndex") == true )
				{
					m_SupportIndex = i_JsonNode["m_SupportIndex"].GetInt();
				}
			}
		}
	}
}
