/*
 * Loads target condition records from a JSON array into a dictionary keyed by ID and serves them
 * through the static GetData. Each record carries an array of conditions read from its
 * target_table, and each condition holds target, type, data type, value and range strings.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DSkillTgtCondition : CMasterRoot
	{
		public static DSkillTgtCondition m_Instance = new DSkillTgtCondition();
		
		private Dictionary<string, DSkillTgtConditionData> m_Data = new Dictionary<string, DSkillTgtConditionData>();

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// Clearing first lets a reload replace the table. A duplicate m_sID still makes Add
			// throw ArgumentException partway through the load.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0;i<l_Count;i++)
			{
				DSkillTgtConditionData l_Data = DataInit(i_JsonNode[i]);
				m_Data.Add(l_Data.m_sID,l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DSkillTgtConditionData DataInit(JsonNode i_JsonNode)
        {
            DSkillTgtConditionData l_Data = new DSkillTgtConditionData();

			JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_iJosn =null;
            int l_UnitNum = 0;

            //---- スキル ----    
            //共通情報
            l_Data.LoadBase(l_JsonNode);
			
			//特攻リスト
            l_UnitNum = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, "target_table");
            // Sized by the list count, so a record with no target_table entries gets an empty
            // array rather than null. For example, 2 entries give m_Cond[0] and m_Cond[1], filled
            // in table order.
            l_Data.m_Cond = new DSkillTgtConditionData.CCond[l_UnitNum];
            for(int i = 0 ; i < l_UnitNum ; i ++)
            {
                l_Data.m_Cond[i] = new DSkillTgtConditionData.CCond();
				l_iJosn = l_JsonNode["target_table"][i];
                l_Data.m_Cond[i].m_sTarget = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "target");
                l_Data.m_Cond[i].m_sType = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "type");
                l_Data.m_Cond[i].m_sDataType = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "deta_type");
                l_Data.m_Cond[i].m_sValue = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "value");
                l_Data.m_Cond[i].m_sRange = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "range");
            }

            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DSkillTgtConditionData GetData(string i_ID)
        {
            if(m_Instance == null) return null;

			DSkillTgtConditionData l_Data;
            // A missing ID returns null through the default out value. A null i_ID makes
            // TryGetValue throw ArgumentNullException.
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }
	}
}
