namespace Galvarex.Home
{
	/// <summary>
	/// News (お知らせ): groups of items, each with a title and the date text shown for it.
	/// CInformationDetail shows one item.
	/// </summary>
	public class CInformation
	{
		/// <summary> The last answer of /api/info/list or /api/info/read. </summary>
		public static SelbeDex.Json.JsonNode m_Response;

		public static void SetInfoResponse(SelbeDex.Json.JsonNode i_Json)
		{
			m_Response = i_Json;
		}

		public class CInfoGroup
		{
			public class CInfo
			{
				public string	m_strTitle;			// タイトル
				public string	m_strDispSD;		// 表示する日付
			}
		}
	}
}
