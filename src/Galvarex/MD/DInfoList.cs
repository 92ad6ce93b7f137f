/*
 * Loads notice list rows (category, priority, icon, display window and title) from a JSON array
 * into a dictionary keyed by ID, and returns single rows through the static GetData on m_Instance.
 * The display start and end times are kept as the raw strings from JSON. Nothing here parses them
 * or filters rows by them, and priority is only stored, not used for ordering.
 */
namespace Galvarex.MD
{
	/// <summary>
	/// お知らせ一覧マスターデータ構造体
	/// </summary>
	public class DInfoListData : CMasterDataBase
	{
		public string 	m_sCategory		;	// カテゴリー(セレクト)
		public int		m_iPriority		;	// 優先順位
		public string 	m_sIconSize		;	// アイコン表示サイズ(セレクト)
		public string 	m_sIconImage	;	// アイコン画像("Common/")
		public string 	m_sDispSd		;	// 表示開始日時
		public string 	m_sDispEd		;	// 表示終了日時
		public string 	m_sTitle		;	// お知らせ件名 or 配布物名
	};

	/// <summary>
	/// お知らせ一覧マスター
	/// </summary>
	public class DInfoList : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private	System.Collections.Generic.Dictionary<string , DInfoListData>	m_Data	= new System.Collections.Generic.Dictionary<string , DInfoListData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			// データ書き出し
			m_Data.Clear();
			// Each element becomes one row; Add throws on a repeated m_sID, so IDs must be unique
			// across the array.
			for (int num = i_JsonNode.Count,i =0; i < num; ++i)
			{
				DInfoListData data = DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}
		
		/// <summary>
		/// お知らせ一覧マスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DInfoListData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DInfoListData data 			= new DInfoListData();
			SelbeDex.Json.JsonNode jsonNode 	= i_JsonNode;

			data.LoadBase(jsonNode);
			data.m_sCategory		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "category");
			// The only numeric field of the row; everything else is kept as a string.
			data.m_iPriority		= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "priority");
			data.m_sIconSize		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "icon_size");
			data.m_sIconImage		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "icon_image");
			data.m_sDispSd			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "disp_sd");
			data.m_sDispEd			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "disp_ed");
			data.m_sTitle			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "title");

			return data;			
		}

		/// <summary>
		/// お知らせ一覧マスターデータ情報取得値
		/// </summary>
		/// <returns>お知らせ一覧マスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DInfoListData GetData(string i_ID)
		{
			// m_Instance is a public static field, so this guard covers it having been set to
			// null; otherwise an unknown ID returns null.
			if (m_Instance == null)
				return null;

			DInfoListData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

		//============================================================
		// 静的メンバ
		//============================================================
		public static	DInfoList	m_Instance = new DInfoList();
	};
}
