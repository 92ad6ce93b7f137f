/*
 * Loads tutorial progress records from a JSON array into a dictionary keyed by ID. Each record
 * carries one ADV string read from the adv key. GetData on the static instance looks records up
 * after Initialize has run.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DTutorialProgressData : CMasterDataBase
	{
		public string m_sAdv;
	}

	public class DTutorialProgress : CMasterRoot
	{
		public static DTutorialProgress m_Instance = new DTutorialProgress();
		
		private Dictionary<string, DTutorialProgressData> m_Data = new Dictionary<string, DTutorialProgressData>();

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the old entries. A duplicate m_sID makes Add
			// throw ArgumentException.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0;i<l_Count;i++)
			{
				DTutorialProgressData l_Data = DataInit(i_JsonNode[i]);
				m_Data.Add(l_Data.m_sID,l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DTutorialProgressData DataInit(JsonNode i_JsonNode)
        {
            DTutorialProgressData l_Data = new DTutorialProgressData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);
			
			l_Data.m_sAdv = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "adv" );
			
			return l_Data;
		}

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DTutorialProgressData GetData(string i_ID)
		{
			// Guards against a cleared shared instance by returning null.
			if(m_Instance == null) return null;

			DTutorialProgressData l_Data;
            // An unknown ID returns null through the default out value. A null i_ID makes
            // TryGetValue throw.
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }
	}
}
