/*
 * Loads heroine release-condition rows from a JSON array into a dictionary keyed by row ID, held
 * by the static m_Instance. Each row has a total_point threshold plus the point_table list turned
 * into CCond entries. Each entry has a point value, a type, a validate string and four optional
 * arguments. Only parsing and lookup happen here; matching points against total_point is left to
 * callers of GetData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DHeroineReleaseConditionData : CMasterDataBase
	{
		//総ポイント条件値
		public int m_iTotalPoint;
		/// <summary>
		/// Holds point_table entries in list order; it is an empty array, not null, when the table
		/// is missing or empty.
		/// </summary>
		public CCond[] m_Cond;
		public class CCond
		{
			//ポイント
			public int m_iPoint;
			//条件種別
			public string m_sType;
			//判定条件
			public string m_sValidate;
			//任意引数1
			public string m_sArg1;
			//任意引数2
			public string m_sArg2;
			//任意引数3
			public string m_sArg3;
			//任意引数4
			public string m_sArg4;
        }
    }

	public class DHeroineReleaseCondition : CMasterRoot
	{
		/// <summary>
		/// Clears the table first, so each call replaces all rows; a repeated or null ID makes
		/// Dictionary.Add throw midway.
		/// </summary>
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroineReleaseConditionData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroineReleaseConditionData DataInit(JsonNode i_JsonNode)
		{
			DHeroineReleaseConditionData l_pData = new DHeroineReleaseConditionData();
			JsonNode l_jNode = i_JsonNode;
			JsonNode l_jNode2 = null;
			int count = 0;
			string l_sTagName = "";

			l_pData.LoadBase(l_jNode);

			//総ポイント条件値
			l_pData.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "total_point");

            //ポイント条件一覧
            l_sTagName = "point_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // For a table of three elements, count is 3, a three-slot array is made, and the loop
            // below creates and fills one CCond per slot.
            l_pData.m_Cond = count == 0 ? Array.Empty<DHeroineReleaseConditionData.CCond>() : new DHeroineReleaseConditionData.CCond[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_Cond[j] = new DHeroineReleaseConditionData.CCond();
                // Reads the list by tag on each pass, so the count from GetListCount must match
                // the list length.
                l_jNode2 = l_jNode[l_sTagName][j];
                //ポイント
                l_pData.m_Cond[j].m_iPoint = SelbeDex.CJsonNodeCtr.GetInt(l_jNode2, "point");
                //条件種別
                l_pData.m_Cond[j].m_sType = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "type");
                //判定条件
                l_pData.m_Cond[j].m_sValidate = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "validate");
                //任意引数1
                l_pData.m_Cond[j].m_sArg1 = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "arg1");
                //任意引数2
                l_pData.m_Cond[j].m_sArg2 = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "arg2");
                //任意引数3
                l_pData.m_Cond[j].m_sArg3 = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "arg3");
                //任意引数4
                l_pData.m_Cond[j].m_sArg4 = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "arg4");
            }

            return l_pData;

		}
		
		public static DHeroineReleaseConditionData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroineReleaseConditionData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			// Returns null for an unknown ID, as TryGetValue leaves l_data at its default.
			return l_data;
		}

		//データ群
		private Dictionary<string,DHeroineReleaseConditionData> m_Data = new Dictionary<string, DHeroineReleaseConditionData>();

		// メモリ確保
		public static DHeroineReleaseCondition m_Instance = new DHeroineReleaseCondition();
	}
}
