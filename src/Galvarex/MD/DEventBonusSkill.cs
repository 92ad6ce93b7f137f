/*
 * Loads event bonus-effect rows from a JSON array into an ID-keyed table on a single static
 * instance. Each row links a character, heroine and fragment ID to arrays of passive-skill and
 * fragment-skill IDs, plus a display format string. Initialize must run before GetData can return
 * rows. Lookups of unknown IDs return null.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System.Collections.Generic;
	using SelbeDex;

	/****************************************/
	/*  イベント ボーナス効果データ         */
	/****************************************/

	public class DEventBonusSkillData : CMasterDataBase
	{
		public string			m_sCharacterID;					// 参照
		public string			m_sHeroineID;					// 参照
		public string			m_sFragmentID;					// 参照
		public string[]			m_sPassiveSkill;				// パッシブスキル参照配列
		public string[]			m_sFragmentSkill;				// フラグメント効果参照配列
		public string			m_sDispFormat;					// 表示フォーマット
	}

	/********************************************************/
	/*  テーブルクラス（イベント ボーナス効果）             */
	/********************************************************/
	public class DEventBonusSkill : CMasterRoot
	{
		public static DEventBonusSkill	m_Instance = new DEventBonusSkill();
		private Dictionary<string, DEventBonusSkillData>	m_Data = new Dictionary<string, DEventBonusSkillData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table. A duplicate ID within the array
			// makes Add throw and ends the load early.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DEventBonusSkillData data				= DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}

		private DEventBonusSkillData		DataInit(JsonNode i_JsonNode)
		{
			DEventBonusSkillData data		= new DEventBonusSkillData();
			JsonNode jsonNode				= null;
			
			jsonNode						= i_JsonNode;

			data.LoadBase(jsonNode);

			data.m_sCharacterID				= CJsonNodeCtr.GetString(jsonNode, "eb_chara");
			data.m_sHeroineID				= CJsonNodeCtr.GetString(jsonNode, "eb_heroine");
			data.m_sFragmentID				= CJsonNodeCtr.GetString(jsonNode, "eb_fragm");

			// Both skill tables are read as flat string lists, so each entry is an ID only and
			// carries no extra fields.
			data.m_sPassiveSkill			= CJsonNodeCtr.GetStringList(jsonNode, "eb_p_skill_table");
			data.m_sFragmentSkill			= CJsonNodeCtr.GetStringList(jsonNode, "eb_f_skill_table");
			// The format string is stored unparsed.
			data.m_sDispFormat				= CJsonNodeCtr.GetString(jsonNode, "disp_format");


			return data;
		}

		/********/
		/*  Get */
		/********/
		public static DEventBonusSkillData	GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DEventBonusSkillData data = null;
			// An unknown ID leaves data null, and that null is what callers get back.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

	}
}
