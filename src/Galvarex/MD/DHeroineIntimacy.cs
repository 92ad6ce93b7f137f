/*
 * Holds heroine intimacy master rows, built from a JSON array and looked up by ID through the
 * static m_Instance. Initialize clears the dictionary and adds one DHeroineIntimacyData per array
 * element, each carrying a heroine ID and the string list read from heroine_int_rel_cond_table.
 */
namespace Galvarex.MD
{
	/// <summary>
	/// 従者親密度マスターデータクラス
	/// </summary>
	public class DHeroineIntimacy : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private  System.Collections.Generic.Dictionary<string , DHeroineIntimacyData> m_Data = new  System.Collections.Generic.Dictionary<string , DHeroineIntimacyData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			// Clearing first lets a reload replace all rows; a duplicate m_sID in the array makes
			// Add throw part way through.
			m_Data.Clear();
			for (int num = i_JsonNode.Count,i =0; i < num; ++i)
			{
				DHeroineIntimacyData data = DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}
		
		/// <summary>
		/// 従者親密度マスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DHeroineIntimacyData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DHeroineIntimacyData data = new DHeroineIntimacyData();
			SelbeDex.Json.JsonNode jsonNode = i_JsonNode;
			data.LoadBase(jsonNode);

			data.m_sHeroineID = SelbeDex.CJsonNodeCtr.GetString(jsonNode , "heroine_id");
			// The condition table is read as a list of strings in one call, unlike the flavor
			// master, which builds an object for each entry.
			data.m_sHeroineIntRelCond = SelbeDex.CJsonNodeCtr.GetStringList(jsonNode , "heroine_int_rel_cond_table");
			return data;			
		}

		/// <summary>
		/// 従者親密度マスターデータ情報取得値
		/// </summary>
		/// <returns>従者親密度マスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DHeroineIntimacyData GetData(string i_ID)
		{
			if (m_Instance == null)
			{
				return null;
			}
			
			DHeroineIntimacyData data;
			// Returns null for an unknown ID instead of throwing.
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			
			return data;
		}
	
		//============================================================
		// 静的メンバ
		//============================================================
		public static DHeroineIntimacy	m_Instance = new DHeroineIntimacy();
	};
}
