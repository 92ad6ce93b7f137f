/*
 * Loads event unlock-condition rows from JSON into an ID-keyed table on one static instance. Each
 * row holds the total points required and a list of point conditions. Every condition carries the
 * points it adds, a type string, a validate flag string and up to four string arguments. Nothing
 * here sums points or evaluates conditions; the rows only store what was read.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System.Collections.Generic;
	using SelbeDex;

	/**********************************/
	/*  イベント解放条件データ        */
	/**********************************/
	public class DEventConditionData : CMasterDataBase
	{
		/// <summary>
		/// This is read as an int from "total_point". It is kept separately from the per-condition
		/// points in m_Cond.
		/// </summary>
		public int				m_iTotalPoint;					// 解放に必要なポイント数

		public CCond[]			m_Cond;							// ポイント参照配列

		/// <summary>
		/// Arg1 to Arg4 are always read, even when a condition type uses fewer. Keys that a row
		/// leaves out are filled with whatever CJsonNodeCtr.GetString returns for a missing key.
		/// </summary>
		public class CCond
		{
			public int			m_iPoint;						// 加算ポイント
			public string		m_sType;						// 参照タイプ
			public string		m_sValidate;					// クライアント側で参照するか
			public string		m_sArg1;						// タイプ参照時の引数
			public string		m_sArg2;						// タイプ参照時の引数
			public string		m_sArg3;						// タイプ参照時の引数
			public string		m_sArg4;						// タイプ参照時の引数
		}

	}

	/******************************************/
	/*  テーブルクラス（イベント解放条件）    */
	/******************************************/
	public class DEventCondition : CMasterRoot
	{
		public static DEventCondition		m_Instance = new DEventCondition();
		private Dictionary<string, DEventConditionData>	m_Data = new Dictionary<string, DEventConditionData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table. Repeated IDs make Add throw.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DEventConditionData data					= DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}

		private DEventConditionData		DataInit(JsonNode i_JsonNode)
		{
			DEventConditionData data	= new DEventConditionData();
			JsonNode jsonNode			= null;
			JsonNode tableNode			= null;
			int count					= 0;
			string tableTag				= "";

			jsonNode					= i_JsonNode;

			data.LoadBase(jsonNode);

			data.m_iTotalPoint			= CJsonNodeCtr.GetInt(jsonNode, "total_point");

			tableTag					= "point_table";
			count						= CJsonNodeCtr.GetListCount(jsonNode, tableTag);
			// A zero count gives an empty array rather than null, so callers can loop over m_Cond
			// without a null check.
			data.m_Cond					= new DEventConditionData.CCond[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Cond[i]			= new DEventConditionData.CCond();
				tableNode				= jsonNode[tableTag][i];
				
				// Point is the only per-condition field parsed as a number; all the others stay
				// strings.
				data.m_Cond[i].m_iPoint			= CJsonNodeCtr.GetInt(tableNode, "point");
				data.m_Cond[i].m_sType			= CJsonNodeCtr.GetString(tableNode, "type");
				data.m_Cond[i].m_sValidate		= CJsonNodeCtr.GetString(tableNode, "validate");
				data.m_Cond[i].m_sArg1			= CJsonNodeCtr.GetString(tableNode, "arg1");
				data.m_Cond[i].m_sArg2			= CJsonNodeCtr.GetString(tableNode, "arg2");
				data.m_Cond[i].m_sArg3			= CJsonNodeCtr.GetString(tableNode, "arg3");
				data.m_Cond[i].m_sArg4			= CJsonNodeCtr.GetString(tableNode, "arg4");
			}

			return data;
		}


		/********/
		/*  Get */
		/********/
		public static DEventConditionData		GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DEventConditionData data = null;
			// An unknown ID leaves data null, and that null is returned.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

	}
}
