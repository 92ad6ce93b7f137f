/*
 * Loads system message texts by ID from a JSON array and returns them either raw or with
 * placeholders filled. GetMessage and Format never return null for an unknown ID. They fall back
 * to the NotFound text, so UI code can assign the result straight to a label.
 */
using System.Collections.Generic;
using SelbeDex.Json;
using UnityEngine;

namespace Galvarex.MD
{
	public class DSystemMessageData : CMasterDataBase
	{
		public string m_sMessage;
	}

	public class DSystemMessage : CMasterRoot
	{
		public static DSystemMessage m_Instance = new DSystemMessage();		
		private Dictionary<string, DSystemMessageData> m_Data = new Dictionary<string, DSystemMessageData>();
		
		/// <summary>
		/// The fallback text has no placeholders, so Format passes it through unchanged.
		/// </summary>
		private const string NotFound = "Not Found";

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the old texts. A duplicate m_sID makes Add
			// throw ArgumentException and stops the load.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0; i < l_Count;i++)
			{
				DSystemMessageData l_Data = DataInit(i_JsonNode[i]);
				m_Data.Add(l_Data.m_sID, l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DSystemMessageData DataInit(JsonNode i_JsonNode)
        {
            DSystemMessageData l_Data = new DSystemMessageData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);
			
            l_Data.m_sMessage = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "message" );

            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DSystemMessageData GetData(string i_ID)
        {
            if(m_Instance == null) return null;

			DSystemMessageData l_Data;
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static string GetMessage(string i_ID)
        {
            // A null instance and an unknown ID both give NotFound, unlike GetData, which gives
            // null.
            if(m_Instance == null) return NotFound;

			DSystemMessageData l_Data = GetData(i_ID);
			if(l_Data != null)
			{
				return l_Data.m_sMessage;
			}
			else
			{
            	return NotFound;
			}
        }

		//--------------------------------------------------------------
        /// <summary>
        /// 書式の埋め込み
        /// </summary>
        /// <param name="i_ID"></param>
        /// <param name="args"></param>
        /// <returns></returns>
       public static string Format(string i_ID, params object[] args)
        {
			string l_Format = GetMessage(i_ID);

			try
			{
				// Uses composite formatting. A message "{0} of {1}" with args 3 and 5 gives "3 of
				// 5". A placeholder index past the args, such as {2} with one arg, throws
				// FormatException.
				string l_Replaced  = string.Format(l_Format, args);
				return l_Replaced;
			}
			catch (System.FormatException l_E)
			{
				// Logs the exception together with the offending format string, then returns
				// NotFound instead of a partly filled text.
				Debug.Log(string.Format("{0}:{1}", l_E, l_Format));
				return NotFound;
			}
        }
	}
}
