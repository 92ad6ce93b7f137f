/*
 * Loads fragment EXP tables from a JSON array into a dictionary keyed by row ID. Each row holds
 * the long list under fragm_exp_table, and GetData on the static m_Instance returns a row or null.
 */
using System;
using System.Collections.Generic;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DHeroFragmentExpData : CMasterDataBase
	{
		// レベル毎の必要経験値テーブル.
		public long[] m_lFragmExp;
	}

	public class DHeroFragmentExp : CMasterRoot
	{
		/// <summary>
		/// Clears and then refills the table; a repeated or null ID makes Dictionary.Add throw and
		/// stops the load.
		/// </summary>
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroFragmentExpData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroFragmentExpData DataInit(JsonNode i_JsonNode)
		{
			DHeroFragmentExpData l_pData = new DHeroFragmentExpData();
			JsonNode l_jNode = i_JsonNode;

			l_pData.LoadBase(l_jNode);
			l_pData.m_lFragmExp = SelbeDex.CJsonNodeCtr.GetLongList(l_jNode, "fragm_exp_table");

			return l_pData;
		}
		
		public static DHeroFragmentExpData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroFragmentExpData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			// Returns null for an unknown ID via TryGetValue.
			return l_data;
		}

		//データ群
		private Dictionary<string,DHeroFragmentExpData> m_Data = new Dictionary<string, DHeroFragmentExpData>();

		// メモリ確保
		public static DHeroFragmentExp m_Instance = new DHeroFragmentExp();
	}
}
