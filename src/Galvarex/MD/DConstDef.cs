/*
 * Builds an ID-keyed table of constant definitions from a JSON array and serves typed lookups from
 * it. Each row keeps its cast and value as raw strings. Initialize must run on the shared instance
 * before any lookup finds a row. GetFloat, GetInteger and GetString all go through GetData and
 * hand conversion to the row. When an ID is unknown they log a message and return the caller's
 * default instead.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System.Collections.Generic;
	using SelbeDex;

	/****************************************/
	/*  定数定義データ                      */
	/****************************************/
	public class DConstDef : CMasterRoot
	{
		/// <summary>
		/// Every static lookup reads this one instance's dictionary, so rows exist only after
		/// Initialize has been called on it.
		/// </summary>
		public static DConstDef m_Instance = new DConstDef();
		private Dictionary<string, DConstDefData>	m_Data = new Dictionary<string, DConstDefData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table rather than merge into it. Without
			// it, Add would throw on every ID that was already loaded.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DConstDefData data			= DataInit(i_JsonNode[i]);
				// A repeated ID within one array makes Add throw ArgumentException, which stops
				// the load partway.
				m_Data.Add(data.m_sID, data);
			}
		}

		private DConstDefData			DataInit(JsonNode i_JsonNode)
		{
			DConstDefData data = new DConstDefData();
			JsonNode jsonNode;

			jsonNode					= i_JsonNode;
			data.LoadBase(jsonNode);

			// Both values stay strings here, and nothing is parsed at load time.
			data.m_sCast				= CJsonNodeCtr.GetString (jsonNode, "cast");
			data.m_sValue				= CJsonNodeCtr.GetString (jsonNode, "value");

			return data;
		}

		/********/
		/*  Get */
		/********/
		public static DConstDefData		GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DConstDefData data = null;
			// TryGetValue leaves data null for an unknown ID, so callers receive null rather than
			// an exception.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

		//----
		// idを指定して値をDouble型で取得
		// 指定idが無ければdefaultValueを返す
		public static double GetFloat(string id, double defaultValue = 0.0){
			DConstDefData constDef = DConstDef.GetData(id);
			if(constDef != null){
				return constDef.GetFloat(defaultValue);
			}

			// Example: GetFloat("x", 1.5) with no row "x" reaches this log and returns 1.5.
			Debug.Log("["+id+"] は有効なキー名ではありません");
			return defaultValue;
		}

		//----
		// idを指定して値をlong型で取得
		// 指定idが無ければdefaultValueを返す
		public static long GetInteger(string id, long defaultValue = 0){
			DConstDefData constDef = DConstDef.GetData(id);
			if(constDef != null){
				return constDef.GetInteger(defaultValue);
			}

			Debug.Log("["+id+"] は有効なキー名ではありません");
			return defaultValue;
		}

		//----
		// idを指定して値をString型で取得
		// 指定idが無ければdefaultValueを返す
		public static string GetString(string id, string defaultValue = ""){
			DConstDefData constDef = DConstDef.GetData(id);
			if(constDef != null){
				return constDef.GetString(defaultValue);
			}

			Debug.Log("["+id+"] は有効なキー名ではありません");
			return defaultValue;
		}
	}
}
