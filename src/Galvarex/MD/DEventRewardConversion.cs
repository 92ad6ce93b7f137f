/*
 * Loads event reward-conversion rows from JSON into an ID-keyed table on one static instance. Each
 * row names a mother event ID, a before group and an after group, an application condition string,
 * and an integer priority. Priority is stored only; nothing here sorts or picks rows by it.
 * Initialize must run before GetData returns anything.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System.Collections.Generic;
	using SelbeDex;

	/****************************************/
	/*  イベント報酬変換条件データ          */
	/****************************************/

	public class DEventRewardConversionData : CMasterDataBase
	{
		public string			m_sMotherID;					// 参照
		public string			m_sBeforeGroup;					// 変換前グループ
		public string			m_sAfterGroup;					// 変換後グループ
		public string			m_sAppCond;						// 適用条件
		/// <summary>
		/// Read as an int from "erc_priority". The only ordering of rows here is the dictionary
		/// key.
		/// </summary>
		public int				m_iPriority;					// 適用優先度
	}

	/********************************************************/
	/*  テーブルクラス（イベント 報酬変換条件）             */
	/********************************************************/
	public class DEventRewardConversion : CMasterRoot
	{
		public static DEventRewardConversion	m_Instance = new DEventRewardConversion();
		private Dictionary<string, DEventRewardConversionData>	m_Data = new Dictionary<string, DEventRewardConversionData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table. A duplicate ID makes Add throw and
			// ends the load early.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DEventRewardConversionData data				= DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}

		private DEventRewardConversionData		DataInit(JsonNode i_JsonNode)
		{
			DEventRewardConversionData data		= new DEventRewardConversionData();
			JsonNode jsonNode		= null;
			
			jsonNode				= i_JsonNode;

			data.LoadBase(jsonNode);

			// The mother reference and the group and condition fields are copied as raw strings,
			// unchecked against other tables.
			data.m_sMotherID		= CJsonNodeCtr.GetString(jsonNode, "em_id");
			data.m_sBeforeGroup		= CJsonNodeCtr.GetString(jsonNode, "erc_before_gr");
			data.m_sAfterGroup		= CJsonNodeCtr.GetString(jsonNode, "erc_after_gr");
			data.m_sAppCond			= CJsonNodeCtr.GetString(jsonNode, "erc_app_cond");
			data.m_iPriority		= CJsonNodeCtr.GetInt(jsonNode, "erc_priority");

			return data;
		}

		/********/
		/*  Get */
		/********/
		public static DEventRewardConversionData	GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DEventRewardConversionData data = null;
			// An unknown ID leaves data null, and that null is returned to the caller.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

	}
}
