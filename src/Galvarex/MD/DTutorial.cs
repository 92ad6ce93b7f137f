/*
 * Loads tutorial records from a JSON array into a dictionary keyed by ID. Each record is a scene
 * name and an ADV file name. They are served through the static GetData after Initialize has run
 * on m_Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DTutorialData : CMasterDataBase
	{
		public string m_sScene;
		public string m_sAdvFile;
	}

	public class DTutorial : CMasterRoot
	{
		public static DTutorial m_Instance = new DTutorial();

		/// <summary>
		/// チュートリアルカーソルの番号 (CTutorial のカーソル枠 0～4)
		/// </summary>
		public enum ETutorial
		{
			/// <summary>
			/// As the only member, BattleStart has value 0.
			/// </summary>
			BattleStart,	// 出撃ボタン
		}
		
		private Dictionary<string, DTutorialData> m_Data = new Dictionary<string, DTutorialData>();

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// A reload replaces the old set rather than adding to it. A duplicate m_sID makes Add
			// throw ArgumentException and stops the load.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0;i<l_Count;i++)
			{
				DTutorialData l_Data = DataInit(i_JsonNode[i]);
				m_Data.Add(l_Data.m_sID,l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DTutorialData DataInit(JsonNode i_JsonNode)
        {
            DTutorialData l_Data = new DTutorialData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);
			
            // Both strings are stored as read, with no check that the scene or file exists.
            l_Data.m_sScene = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "scene" );
            l_Data.m_sAdvFile = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "adv_file" );

            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DTutorialData GetData(string i_ID)
        {
            if(m_Instance == null) return null;

			DTutorialData l_Data;
            // An unknown ID gives null through the default out value. A null i_ID makes
            // TryGetValue throw.
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }
	}
}
