/*
 * Loads hero fragment master rows from a JSON array into a dictionary keyed by row ID, shared
 * through the static m_Instance. DataInit reads each row's name, image, EXP table ID, category,
 * illustrator, world info and a flag. It also turns the nested role_rel_cond_table list into an
 * array of CCond entries, each pairing a role condition with an hs_id. GetData returns the row for
 * an ID, or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DHeroFragmentData : CMasterDataBase
	{
		//名前
		public string m_sName;
		//画像
		public string m_sImg;
		//EXPテーブルID
		public string m_sExpID;
		/// <summary>
		/// Holds one entry per element of role_rel_cond_table, in list order; it is never null
		/// after DataInit.
		/// </summary>
		public CCond[] m_Cond;
		public class CCond
		{
			//役割
			public string m_sID;
			//親密度レベルグループID
			public string m_sHsLvGroupID;
		}
		//作品カテゴリID
		public string m_sOpusCategoryID;
		//イラストレーターID
		public string m_sIllustratorID;
		//世界観情報
		public string m_sWorldInfo;
		//再編成フラグ
		public bool m_bRfmtFlag;

    }

	public class DHeroFragment : CMasterRoot
	{
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			// Runs once per array element; Dictionary.Add throws on a repeated or null ID, ending
			// the load with the earlier rows kept.
			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroFragmentData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroFragmentData DataInit(JsonNode i_JsonNode)
		{
			DHeroFragmentData l_pData = new DHeroFragmentData();
			JsonNode l_jNode = i_JsonNode;
			JsonNode l_jNode2 = null;
			int count = 0;
			string l_sTagName = "";

			l_pData.LoadBase(l_jNode);

			//名前
			l_pData.m_sName = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "fragm_name");
			//画像
			l_pData.m_sImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "fragm_img");
			//EXPテーブルID
			l_pData.m_sExpID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "exp_id");
            //役割条件一覧
            l_sTagName = "role_rel_cond_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // A missing or empty list yields the shared empty array, so callers can loop without a
            // null check; a list of three gives a three-slot array that the loop below fills.
            l_pData.m_Cond = count == 0 ? Array.Empty<DHeroFragmentData.CCond>() : new DHeroFragmentData.CCond[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_Cond[j] = new DHeroFragmentData.CCond();
                // The list is looked up again by tag for each index, so this relies on
                // GetListCount matching the real element count.
                l_jNode2 = l_jNode[l_sTagName][j];
                l_pData.m_Cond[j].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "role_rel_cond");
                l_pData.m_Cond[j].m_sHsLvGroupID = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "hs_id");
            }
            //作品カテゴリID
            l_pData.m_sOpusCategoryID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "opus_cat_id");
            //イラストレーターID
            l_pData.m_sIllustratorID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "ill_id");
            //世界観情報
            l_pData.m_sWorldInfo = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "wld_info");
            //再編成フラグ
            l_pData.m_bRfmtFlag =  SelbeDex.CJsonNodeCtr.GetBool(l_jNode, "rfmt_flag");

            return l_pData;

		}
		
		public static DHeroFragmentData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroFragmentData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			return l_data;
		}

		//データ群
		private Dictionary<string,DHeroFragmentData> m_Data = new Dictionary<string, DHeroFragmentData>();

		// メモリ確保
		public static DHeroFragment m_Instance = new DHeroFragment();
	}
}
