/*
 * Loads tutorial battle records from a JSON array. Each record holds group, world, stage, quest
 * and battle ID strings read from the tutorial_* keys. Initialize fills the dictionary on
 * m_Instance, and GetData looks records up by ID, returning null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DTutorialBattleData : CMasterDataBase
	{
		public string m_sGroupID;
		public string m_sWorldID;
		public string m_sStageID;
		public string m_sQuestID;
		public string m_sBattleID;
	}

	public class DTutorialBattle : CMasterRoot
	{
		public static DTutorialBattle m_Instance = new DTutorialBattle();
		
		private Dictionary<string, DTutorialBattleData> m_Data = new Dictionary<string, DTutorialBattleData>();

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// A reload replaces the old set. A duplicate m_sID makes Add throw ArgumentException
			// partway through.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0;i<l_Count;i++)
			{
				DTutorialBattleData l_Data = DataInit(i_JsonNode[i]);
				m_Data.Add(l_Data.m_sID,l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DTutorialBattleData DataInit(JsonNode i_JsonNode)
        {
            DTutorialBattleData l_Data = new DTutorialBattleData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);
			
			// The IDs are kept as plain strings. Nothing here checks that they point at existing
			// world, stage, quest or battle records.
			l_Data.m_sGroupID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tutorial_group" );
            l_Data.m_sWorldID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tutorial_world" );
            l_Data.m_sStageID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tutorial_stage" );
            l_Data.m_sQuestID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tutorial_quest" );
            l_Data.m_sBattleID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "tutorial_battle" );
			
            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DTutorialBattleData GetData(string i_ID)
        {
            if(m_Instance == null) return null;

			DTutorialBattleData l_Data;
            // Returns null for an unknown ID. A null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }
	}
}
