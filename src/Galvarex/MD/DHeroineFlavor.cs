/*
 * Loads heroine flavor-text rows from a JSON array into a string-keyed dictionary and serves them
 * through a static lookup. Initialize walks the array, and DataInit turns each element into a
 * DHeroineFlavorData holding an intro string and an array of condition entries. GetData reads the
 * dictionary held by the shared m_Instance. Initialize must run before GetData can return
 * anything, because the dictionary starts empty.
 */
using System.Collections.Generic;
using System;

namespace Galvarex.MD
{
	/// <summary>
	/// 従者フレーバーテキストマスターデータ構造体
	/// </summary>
	public class DHeroineFlavorData : CMasterDataBase
	{
		/// <summary>
		/// One row of the cf_rel_cond_id_table list; all three fields stay as raw strings and are
		/// not parsed here.
		/// </summary>
		public  class CCond
		{
			public string	m_sID;							// 開放条件
			public string	m_sDispTimer;						// 表示タイマー
			public string	m_sText;							// フレーバー
		};

		public string	m_sIntro;							// 従者紹介の表示条件接辞
		/// <summary>
		/// Never null after DataInit: an element with no list entries gets a zero-length array, so
		/// callers can loop over it without a null check.
		/// </summary>
		public CCond[]	m_Cond;							// フレーバーテキストテーブル
	};

	/// <summary>
	/// 従者フレーバーテキストマスター
	/// </summary>
	public class DHeroineFlavor : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private  System.Collections.Generic.Dictionary<string , DHeroineFlavorData> m_Data = new  System.Collections.Generic.Dictionary<string , DHeroineFlavorData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			// Clearing first means a second Initialize replaces the earlier rows instead of adding
			// to them and then failing on repeated keys.
			m_Data.Clear();
			for (int num = i_JsonNode.Count, i = 0; i < num; ++i)
			{
				DHeroineFlavorData data = DataInit(i_JsonNode[i]);
				// Keyed by m_sID from the base class, which DataInit does not set itself.
				// Dictionary.Add throws if two elements share an ID, and the rows added before
				// that one stay loaded.
				m_Data.Add(data.m_sID, data);
			}
		}

		/// <summary>
		/// 従者フレーバーテキストマスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DHeroineFlavorData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DHeroineFlavorData data = new DHeroineFlavorData();
			SelbeDex.Json.JsonNode jsonNode = i_JsonNode;
			SelbeDex.Json.JsonNode jsonWk = null;
			int iNum = 0;
			
			data.LoadBase(jsonNode);

			data.m_sIntro = SelbeDex.CJsonNodeCtr.GetString(jsonNode , "heroine_intro");
			string strID = "cf_rel_cond_id_table";
			// The list length sets both the array size and the loop below; with a count of 2,
			// m_Cond gets two entries filled from list elements 0 and 1.
			iNum = SelbeDex.CJsonNodeCtr.GetListCount(jsonNode, strID);
			if (iNum == 0){ data.m_Cond = new DHeroineFlavorData.CCond[0];}
			else{ data.m_Cond = new DHeroineFlavorData.CCond[iNum];}
			for (int i = 0; i < iNum; i++)
			{
				data.m_Cond[i] = new DHeroineFlavorData.CCond();
				// Indexes the list node directly, relying on GetListCount having counted the same
				// key.
				jsonWk = jsonNode[strID][i];
				data.m_Cond[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(jsonWk, "cf_rel_cond_id");
				data.m_Cond[i].m_sDispTimer = SelbeDex.CJsonNodeCtr.GetString(jsonWk, "cf_rel_cond_disp_timer");
				data.m_Cond[i].m_sText = SelbeDex.CJsonNodeCtr.GetString(jsonWk, "cf");

			}
			return data;
		}

		/// <summary>
		/// 従者フレーバーテキストマスターデータ情報取得値
		/// </summary>
		/// <returns>従者フレーバーテキストマスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DHeroineFlavorData GetData(string i_ID)
		{
			if (m_Instance == null)
			{
				return null;
			}

			DHeroineFlavorData data;
			// A missing ID leaves data at its default, so the method returns null rather than
			// throwing; a null ID would make TryGetValue throw.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

		//============================================================
		// 静的メンバ
		//============================================================
		public static DHeroineFlavor	m_Instance = new DHeroineFlavor();
	};
}
