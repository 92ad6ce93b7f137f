/*
 * Loads hero rank master rows from a JSON array into a dictionary keyed by row ID, served through
 * GetData on the static m_Instance. Each row has a rank string, required EXP as a long, cost, AP
 * and friend-registration count as ints, and a level-limit timer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DHeroRankData : CMasterDataBase
	{
		// ランク.
		public string m_sRank;
		// 必要経験値.
		public long m_lReqExp;
		// 昇格費用.
		public int m_iCost;
		// 獲得AP.
		public int m_iAp;
		// フレンド登録数.
		public int m_iFrndRegNum;
		// Lv制限解放時間(s).
		public string m_sLvLimTimer;
	}

	public class DHeroRank : CMasterRoot
	{
		/// <summary>
		/// Clears and then refills; a repeated or null ID makes Dictionary.Add throw and ends the
		/// load with the rows added so far.
		/// </summary>
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroRankData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroRankData DataInit(JsonNode i_JsonNode)
		{
			DHeroRankData l_pData = new DHeroRankData();
			JsonNode l_jNode = i_JsonNode;

			l_pData.LoadBase(l_jNode);
			l_pData.m_sRank = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "rank");
			l_pData.m_lReqExp = SelbeDex.CJsonNodeCtr.GetLong(l_jNode, "req_exp"); ;
			l_pData.m_iCost = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "cost");
			l_pData.m_iAp = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "ap");
			l_pData.m_iFrndRegNum = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "frnd_reg_num");
			// The timer is kept as the raw string; no conversion to seconds happens here.
			l_pData.m_sLvLimTimer = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "lv_lim_timer");

			return l_pData;
		}
		

		public static DHeroRankData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroRankData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			// Returns null when the ID is unknown or m_Instance is null.
			return l_data;
		}

		//データ群
		private Dictionary<string,DHeroRankData> m_Data = new Dictionary<string, DHeroRankData>();

		// メモリ確保
		public static DHeroRank m_Instance = new DHeroRank();
	}
}
