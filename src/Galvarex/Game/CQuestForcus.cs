/*
 * Keeps the last focused main group, sub group, sub quest and event group IDs as static strings
 * and saves them as a small JSON object in a persistent save file. Save writes all four keys. Load
 * reads them back only when the file exists and otherwise keeps the current values.
 */
using SelbeDex;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.Game
{
	public class CQuestForcus
    {
		/// <summary>セーブデータファイル名</summary>
		public static string SAVE_FILE_NAME { get { return CGameDefine.SAVE_DATA_DIRECTORY + "/" + "QuestForcus"; } }

		/// <summary>クエストフォーカス</summary>
		public static string m_MainGroupID = "";
		public static string m_SubGroupID = "";
		public static string m_SubQuestID = "";
		public static string m_EventGroupID = "";

		/// <summary>保存</summary>
		public static void Save()
		{
			Dictionary<string, object> Data = new Dictionary<string, object>();

			Data.Add("MainGroup", m_MainGroupID);
			Data.Add("SubGroup", m_SubGroupID);
			Data.Add("SubQuest", m_SubQuestID);
			Data.Add("EventGroup", m_EventGroupID);
			// These key names must match the ones Load reads back.
			string JsonText = MiniJSON.Json.Serialize(Data);
			SelbeDex.CFile.Save(SelbeDex.CFile.EAccessType.Persisten, SAVE_FILE_NAME + ".savedata", JsonText, true);     //保存
		}

		/// <summary>ファイルから読み込み</summary>
		public static void Load()
		{
			var JsonText = CFile.Load(CFile.EAccessType.Persisten, SAVE_FILE_NAME + ".savedata", true);
			if (JsonText != null)
			{
				var data = JsonNode.Parse(JsonText);

				m_MainGroupID = CJsonNodeCtr.GetString(data, "MainGroup");
                m_SubGroupID = CJsonNodeCtr.GetString(data, "SubGroup");
                m_SubQuestID = CJsonNodeCtr.GetString(data, "SubQuest");
                m_EventGroupID = CJsonNodeCtr.GetString(data, "EventGroup");
            }
		}

		/// <summary>ファイルを削除する</summary>
		public static void Remove()
		{
			// The file is deleted only when the server auth key suffix is non-empty, and the
			// static fields are not reset in either case.
			if (Network.CNetworkRequest.nowServerAuthKeySuffix != "")
			{
				//ファイルを削除
				CFile.Remove(CFile.EAccessType.Persisten, SAVE_FILE_NAME + ".savedata");
			}
		}
	}
}
