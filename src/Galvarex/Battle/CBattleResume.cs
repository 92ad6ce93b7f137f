/*
 * Saves the current battle's continue data and reads parts of it back as JSON nodes by key, by
 * ally index or by enemy unique ID. Every reader returns null at the first missing level instead
 * of throwing.
 */
using Galvarex.Game;
using SelbeDex.Json;

namespace Galvarex.Battle
{
	public class CBattleResume
	{
		// -----------------------------------------
		// バトルデータキー
		// -----------------------------------------
		public enum BattleKey
		{
			/// <summary>
			/// Each member's name, through ToString, is the key read under the battle data node,
			/// e.g. AllyUnits is read as "AllyUnits".
			/// </summary>
			NetworkProgress,
			Progress,
            Tutorial,
			Phase,
			Turn,
            TurnTotal,
			Wave,
			ObRotationLock,
			Rotation,
			HeroSkill,
            Sphere,
			AllyUnits,
			EnemyUnits,
			EnemyGroup,
			EnemyUniqueID,
			PopEnemyParamCount,
			Reward,
			DelaySkill,
			Achievement,
			Continue,
		}

		//---------------------------------------------
		// コンストラクタ
		//---------------------------------------------
		private CBattleResume(){}
		~CBattleResume(){}

		//-----------------------------------------------------------------------
		// BattleSaveデータ保存
		//-----------------------------------------------------------------------
		public static void SaveBattle()
		{
			CBattle battle = CBattle.m_Instance;

			// Saving happens only while the save header marks the battle as the continue position
			// and a battle instance exists.
			if( CGameWork.m_SaveData.m_Header.m_Position != CContinueData.ContinuePosition.Battle
             || battle == null )
			{
				return;
			}

			CGameWork.m_SaveData.m_BattleData = battle.CreateContinueData();
			CGameWork.SaveContinueData(false);
		}

		//-----------------------------------------
		// バトルデータ
		//-----------------------------------------
		public static JsonNode GetBattleData(BattleKey i_Key)
		{
			if( CGameWork.m_SaveData.m_ContinueData == null ) return null;
			// Reads go through the loaded continue data, not the m_BattleData field that
			// SaveBattle writes.
			JsonNode node = CGameWork.m_SaveData.m_ContinueData["m_BattleData"];
			if( node == null ) return null;
			if( node.KeyIsValid(i_Key.ToString()) == false ) return null;
			return node[i_Key.ToString()];
		}
		//-----------------------------------------
		// 味方ユニット
		//-----------------------------------------
		public static JsonNode GetAllyUnit(int i_Index)
		{
			if( i_Index < 0 ) return null;
			
			JsonNode node = GetBattleData(BattleKey.AllyUnits);
			if( node == null ) return null;
			// Indices outside 0 to Count-1 give null rather than an error.
			if( i_Index >= node.Count ) return null;
			return node[i_Index];
		}
		//-----------------------------------------
		// エネミーユニット
		//-----------------------------------------
		public static JsonNode GetEnemyUnit(string i_UniqueID)
		{
			if( i_UniqueID == "" ) return null;

			JsonNode node = GetBattleData(BattleKey.EnemyUnits);
			if( node != null ){
				for( int i = 0; i < node.Count; ++i ){
					// Linear search that returns the first entry whose UniqueID string matches; an
					// empty ID returns null before any search.
					if( i_UniqueID == node[i]["UniqueID"].GetString() ){
						return node[i];
					}
				}
			}
			return null;
		}
	}
} // namespace Galvarex.Battle
