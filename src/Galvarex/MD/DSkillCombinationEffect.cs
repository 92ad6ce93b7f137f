/*
 * Loads a master table of combination skill effects from a JSON array and serves lookups by ID.
 * Initialize clears the shared dictionary, then DataInit turns each element into a
 * DSkillCombinationEffectData holding a special effect ID, an SE pack ID and three acts. Each act
 * is an actor group ID plus an array of CAct entries. Lookups go through the static m_Instance, so
 * Initialize must run on it before GetData finds anything.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	/// <summary>
	/// Record for one combination effect. Acts 1, 2 and 3 are read the same way; only the key
	/// prefix changes (act1_, act2_, act3_).
	/// </summary>
	public class DSkillCombinationEffectData : CMasterDataBase
	{
		/// <summary>
		/// One entry of an act's atk range table: a range, self, hit and target animation names,
		/// and a motion name, all kept as raw strings.
		/// </summary>
		public class CAct
		{
			public string m_sAtkRange;//ActX_skill_atk_range
			public string m_sSelfAni;//ActX_skill_self_ani
			public string m_sHitAni;//ActX_skill_hit_ani
			public string m_sTgtAni;//act1_skill_tgt_ani
			public string m_sMotion;
		}

		public string m_sSpecialEffectID;
		public string m_sSePackID;
		public string m_sActCharaGroupID1;
		/// <summary>
		/// Never null after DataInit. It is empty when the table has no entries, and otherwise
		/// holds one CAct per entry, in table order.
		/// </summary>
		public CAct[] m_Act1;
		public string m_sActCharaGroupID2;
		public CAct[] m_Act2;
		public string m_sActCharaGroupID3;
		public CAct[] m_Act3;
	}

	public class DSkillCombinationEffect : CMasterRoot
	{
		/// <summary>
		/// The shared instance that the static GetData methods read. Initialize is called on it to
		/// fill the table.
		/// </summary>
		public static DSkillCombinationEffect m_Instance = new DSkillCombinationEffect();
		
		/// <summary>
		/// Keyed by each record's m_sID and rebuilt in full on every Initialize.
		/// </summary>
		private Dictionary<string, DSkillCombinationEffectData> m_Data = new Dictionary<string, DSkillCombinationEffectData>();

		//--------------------------------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_JsonNode"></param>
		public override void Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table instead of adding to it. Without it,
			// Add would throw on every ID already present.
			m_Data.Clear();
			
			int l_Count = i_JsonNode.Count;
			for(int i=0;i<l_Count;i++)
			{
				DSkillCombinationEffectData l_Data = DataInit(i_JsonNode[i]);
				// Dictionary.Add throws ArgumentException on a duplicate m_sID. Two records with
				// the same ID therefore stop the load partway, and the records added before it
				// stay in place.
				m_Data.Add(l_Data.m_sID,l_Data);
			}
		}

		//--------------------------------------------------------------
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="i_JsonNode"></param>
       private DSkillCombinationEffectData DataInit(JsonNode i_JsonNode)
        {
            DSkillCombinationEffectData l_Data = new DSkillCombinationEffectData();

			JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_iJosn =null;
            int l_UnitNum = 0;

            //---- スキル ----    
            //共通情報
            l_Data.LoadBase(l_JsonNode);
			
			l_Data.m_sSpecialEffectID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "special_effect_id");
			l_Data.m_sSePackID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "se_pack_id");

			l_Data.m_sActCharaGroupID1 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "act1_combi_chara_gr_id");
			// The entry count decides the array length. For example, 3 entries give an m_Act1 of
			// length 3 that the loop below fills, and 0 gives an empty array.
			l_UnitNum = SelbeDex.CJsonNodeCtr.GetListCount( l_JsonNode, "act1_skill_atk_range_table" );
			if (l_UnitNum == 0)
			{
				l_Data.m_Act1 = new DSkillCombinationEffectData.CAct[]
				{
				};
			}
			else
			{
				l_Data.m_Act1 = new DSkillCombinationEffectData.CAct[l_UnitNum];
			}
			for(int i = 0 ; i < l_UnitNum ; i ++)
			{
				l_Data.m_Act1[i] = new DSkillCombinationEffectData.CAct();
				// Each entry is fetched from the parent node by index. l_iJosn is reused across
				// all three acts.
				l_iJosn = l_JsonNode["act1_skill_atk_range_table"][i];
				l_Data.m_Act1[i].m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act1_skill_atk_range");
				l_Data.m_Act1[i].m_sSelfAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act1_skill_self_ani");
				l_Data.m_Act1[i].m_sHitAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act1_skill_hit_ani");
				l_Data.m_Act1[i].m_sTgtAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act1_skill_tgt_ani");
				l_Data.m_Act1[i].m_sMotion = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act1_skill_mot");
			}

			l_Data.m_sActCharaGroupID2 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "act2_combi_chara_gr_id");
			l_UnitNum = SelbeDex.CJsonNodeCtr.GetListCount( l_JsonNode, "act2_skill_atk_range_table" );
			if (l_UnitNum == 0)
			{
				l_Data.m_Act2 = new DSkillCombinationEffectData.CAct[]
				{
				};
			}
			else
			{
				l_Data.m_Act2 = new DSkillCombinationEffectData.CAct[l_UnitNum];
			}
			for(int i = 0 ; i < l_UnitNum ; i ++)
			{
				l_Data.m_Act2[i] = new DSkillCombinationEffectData.CAct();
				l_iJosn = l_JsonNode["act2_skill_atk_range_table"][i];
				l_Data.m_Act2[i].m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act2_skill_atk_range");
				l_Data.m_Act2[i].m_sSelfAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act2_skill_self_ani");
				l_Data.m_Act2[i].m_sHitAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act2_skill_hit_ani");
				l_Data.m_Act2[i].m_sTgtAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act2_skill_tgt_ani");
				l_Data.m_Act2[i].m_sMotion = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act2_skill_mot");
			}

			l_Data.m_sActCharaGroupID3 = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "act3_combi_chara_gr_id");
			l_UnitNum = SelbeDex.CJsonNodeCtr.GetListCount( l_JsonNode, "act3_skill_atk_range_table" );
			if (l_UnitNum == 0)
			{
				l_Data.m_Act3 = new DSkillCombinationEffectData.CAct[]
				{
				};
			}
			else
			{
				l_Data.m_Act3 = new DSkillCombinationEffectData.CAct[l_UnitNum];
			}
			for(int i = 0 ; i < l_UnitNum ; i ++)
			{
				l_Data.m_Act3[i] = new DSkillCombinationEffectData.CAct();
				l_iJosn = l_JsonNode["act3_skill_atk_range_table"][i];
				l_Data.m_Act3[i].m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act3_skill_atk_range");
				l_Data.m_Act3[i].m_sSelfAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act3_skill_self_ani");
				l_Data.m_Act3[i].m_sHitAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act3_skill_hit_ani");
				l_Data.m_Act3[i].m_sTgtAni = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act3_skill_tgt_ani");
				l_Data.m_Act3[i].m_sMotion = SelbeDex.CJsonNodeCtr.GetString(l_iJosn, "act3_skill_mot");
			}

            return l_Data;
        }

		//--------------------------------------------------------------
        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
       public static DSkillCombinationEffectData GetData(string i_ID)
        {
            // Returns null when the shared instance has been cleared. A missing ID also yields
            // null, because TryGetValue leaves l_Data at its default.
            if(m_Instance == null) return null;

			DSkillCombinationEffectData l_Data;
            // TryGetValue throws ArgumentNullException for a null i_ID.
            m_Instance.m_Data. TryGetValue(i_ID ,out l_Data);

            return l_Data;
        }

		/// <summary>
		/// Returns the live dictionary, not a copy, so a later Initialize changes what callers see
		/// through it. Unlike the other overload, this one has no null check on m_Instance.
		/// </summary>
		public static IReadOnlyDictionary<string, DSkillCombinationEffectData> GetData()
		{
			return m_Instance.m_Data;
		}
	}
}
