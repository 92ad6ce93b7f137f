/*
 * Loads heroine level rows from JSON into a dictionary keyed by row ID and offers two reads:
 * GetData for one row and GetExpTbl for the whole required-experience table. GetExpTbl needs every
 * key to be an integer string, because it orders the rows by the parsed key before copying their
 * m_lReqExp values out.
 */
using System.Collections.Generic;
using System;

namespace Galvarex.MD
{
	/// <summary>
	/// 従者レベルマスターデータ構造体
	/// </summary>
	public class DHeroineLevelData : CMasterDataBase
	{
		public string	m_sHeroineID;						// 従者ID
		public string	m_sRank;							// ランク
		/// <summary>
		/// Stored as long; GetExpTbl copies these values into its result array.
		/// </summary>
		public long	m_lReqExp;								// 次のレベルの必要経験値
		public string	m_sLvLimRelCond;						// 解放状況テーブル
	};

	/// <summary>
	/// 従者レベルマスター
	/// </summary>
	public class DHeroineLevel : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private  System.Collections.Generic.Dictionary<string , DHeroineLevelData> m_Data = new  System.Collections.Generic.Dictionary<string , DHeroineLevelData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			m_Data.Clear();
			for (int num = i_JsonNode.Count,i =0; i < num; ++i)
			{
				DHeroineLevelData data = DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}
		
		/// <summary>
		/// 従者レベルマスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DHeroineLevelData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DHeroineLevelData data = new DHeroineLevelData();
			SelbeDex.Json.JsonNode jsonNode = i_JsonNode;
			data.LoadBase(jsonNode);

			data.m_sHeroineID = SelbeDex.CJsonNodeCtr.GetString(jsonNode , "heroine_id");
			data.m_sRank = SelbeDex.CJsonNodeCtr.GetString(jsonNode , "lank");
			data.m_lReqExp = SelbeDex.CJsonNodeCtr.GetLong(jsonNode , "req_exp");
			data.m_sLvLimRelCond = SelbeDex.CJsonNodeCtr.GetString(jsonNode , "lv_lim_rel_cond");

			return data;			
		}

		/// <summary>
		/// 従者レベルマスターデータ情報取得値
		/// </summary>
		/// <returns>従者レベルマスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DHeroineLevelData GetData(string i_ID)
		{
			if (m_Instance == null)
			{
				return null;
			}
			
			DHeroineLevelData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			
			return data;
		}

		/// <summary>
		/// Builds an array of required experience sorted by numeric row ID. For keys "10", "2" and
		/// "1" with values 900, 300 and 100, the result is [100, 300, 900], where plain string
		/// order would have put "10" before "2". The array index is the position after sorting, not
		/// the key itself.
		/// </summary>
		public static long[] GetExpTbl()
		{
			List<(int,long)> lstTemp = new List<(int,long)>();
			long[] pretRes;

			// Reads m_Instance directly, so Initialize must have run; with no rows the result is
			// an empty array.
			foreach (var pair in m_Instance.m_Data)
			{
				// int.Parse throws FormatException on any key that is not an integer string.
				lstTemp.Add((int.Parse(pair.Key), pair.Value.m_lReqExp));
			}

			// Sorts ascending by parsed key; the lambda returns a negative, zero or positive
			// difference, as Sort expects.
			lstTemp.Sort((a,b)=>{ return (a.Item1-b.Item1); });
			pretRes = new long[lstTemp.Count];
			for (int index = 0; index < pretRes.Length; ++index)
			{
				pretRes[index] = lstTemp[index].Item2;
			}

			return pretRes;
		}

		//============================================================
		// 静的メンバ
		//============================================================
		public static DHeroineLevel	m_Instance = new DHeroineLevel();
	};
}
