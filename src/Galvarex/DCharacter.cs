#define _EXCEPTION

using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacter : CMasterRoot
		{
			private Dictionary<string, DCharacterData> m_Data = new Dictionary<string, DCharacterData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterData DataInit(JsonNode i_JsonNode)
			{
				DCharacterData tData = new DCharacterData();

				JsonNode jsonNode = i_JsonNode;
				JsonNode node = null;

				int tmpCount = 0;

				tData.LoadBase( jsonNode );
				tData.m_sKindID = CJsonNodeCtr.GetString( jsonNode, "kind_id" );
				tData.m_sCharaSetID = CJsonNodeCtr.GetStringList( jsonNode, "chara_set_id_table" );
				tData.m_sRarityID = CJsonNodeCtr.GetString( jsonNode, "rarity_id" );
				tData.m_sTypeID = CJsonNodeCtr.GetString( jsonNode, "type_id" );
				tData.m_sSexID = CJsonNodeCtr.GetString( jsonNode, "sex_id" );
				tData.m_sPecID = CJsonNodeCtr.GetStringList( jsonNode, "pec_id_table" );

				string alignTable = "align_table";
				tmpCount = CJsonNodeCtr.GetListCount( jsonNode, alignTable );

				tData.m_Align = ((tmpCount == 0) ? new DCharacterData.CAlign[]{} : new DCharacterData.CAlign[tmpCount]);
				for ( int i = 0; i < tmpCount; ++i )
				{
					tData.m_Align[i] = new DCharacterData.CAlign();

					node = jsonNode[alignTable][i];

					tData.m_Align[i].m_sID = CJsonNodeCtr.GetString( node, "align" );
					tData.m_Align[i].m_sSubID = CJsonNodeCtr.GetString( node, "sub_align" );
				}

				string roleIDTable = "role_id_table";
				tmpCount = CJsonNodeCtr.GetListCount( jsonNode, roleIDTable );
				tData.m_Role = ((tmpCount == 0) ? new DCharacterData.CRole[]{} : new DCharacterData.CRole[tmpCount]);
				for ( int i = 0; i < tmpCount; ++i )
				{
					tData.m_Role[i] = new DCharacterData.CRole();

					node = jsonNode[roleIDTable][i];

					tData.m_Role[i].m_ID = CJsonNodeCtr.GetString( node, "role_id" );
					tData.m_Role[i].m_RelCond = CJsonNodeCtr.GetString( node, "role_rel_cond" );
				}

				tData.m_sIntExpID = CJsonNodeCtr.GetString( jsonNode, "int_exp_id" );
				tData.m_sCharaExpID = CJsonNodeCtr.GetString( jsonNode, "chara_exp_id" );
				tData.m_sGrowtCrvID = CJsonNodeCtr.GetString( jsonNode, "growt_crv" );
				tData.m_iHpMax = CJsonNodeCtr.GetInt( jsonNode, "hp_max" );
				tData.m_iPhyAtkMax = CJsonNodeCtr.GetInt( jsonNode, "phy_atk_max" );
				tData.m_iPhyDefMax = CJsonNodeCtr.GetInt( jsonNode, "phy_def_max" );
				tData.m_iSpeAtkMax = CJsonNodeCtr.GetInt( jsonNode, "spe_atk_max" );
				tData.m_iSpeDefMax = CJsonNodeCtr.GetInt( jsonNode, "spe_def_max" );
				tData.m_iExHpMax = CJsonNodeCtr.GetInt( jsonNode, "ex_hp_max" );
				tData.m_iExPhyAtkMax = CJsonNodeCtr.GetInt( jsonNode, "ex_phy_atk_max" );
				tData.m_iExPhyDefMax = CJsonNodeCtr.GetInt( jsonNode, "ex_phy_def_max" );
				tData.m_iExSpeAtkMax = CJsonNodeCtr.GetInt( jsonNode, "ex_spe_atk_max" );
				tData.m_iExSpeDefMax = CJsonNodeCtr.GetInt( jsonNode, "ex_spe_def_max" );
				tData.m_fSpBasicVal = CJsonNodeCtr.GetFloat( jsonNode, "sp_basic_val" );
				tData.m_iSphBasicVal = CJsonNodeCtr.GetInt( jsonNode, "sph_basic_val" );
				tData.m_pBasicCrtRate = CJsonNodeCtr.GetPercent( jsonNode, "basic_crt_rate" );

				string psIDTable = "ps_id_table";
				tmpCount = CJsonNodeCtr.GetListCount( jsonNode, psIDTable );

				tData.m_PSkill = ((tmpCount == 0) ? new DCharacterData.CPSkill[]{} : new DCharacterData.CPSkill[tmpCount]);
				for ( int i = 0; i < tmpCount; ++i )
				{
					tData.m_PSkill[i] = new DCharacterData.CPSkill();
					node = jsonNode[psIDTable][i];

					tData.m_PSkill[i].m_ID = CJsonNodeCtr.GetString( node, "ps_id" );
					tData.m_PSkill[i].m_Disp = CJsonNodeCtr.GetString( node, "ps_disp" );
					tData.m_PSkill[i].m_RelCond = CJsonNodeCtr.GetString( node, "ps_rel_cond" );
					tData.m_PSkill[i].m_RelCondText = CJsonNodeCtr.GetString( node, "ps_rel_cond_text" );
				}

				tData.m_sRSkillID = CJsonNodeCtr.GetString( jsonNode, "rs_id" );

				string asIDTable = "as_id_table";
				tmpCount = CJsonNodeCtr.GetListCount( jsonNode, asIDTable );

				tData.m_ASkill = ((tmpCount == 0) ? new DCharacterData.CASkill[]{} : new DCharacterData.CASkill[tmpCount]);
				for ( int i = 0; i < tmpCount; ++i )
				{
					tData.m_ASkill[i] = new DCharacterData.CASkill();
					node = jsonNode[asIDTable][i];
					tData.m_ASkill[i].m_ID = CJsonNodeCtr.GetString( node, "as_id" );
					tData.m_ASkill[i].m_RelCond = CJsonNodeCtr.GetString( node, "as_rel_cond_type" );
					tData.m_ASkill[i].m_RelCondText = CJsonNodeCtr.GetString( node, "as_rel_cond_text" );
				}

				tData.m_sGenPurCsID = CJsonNodeCtr.GetString( jsonNode, "gen_pur_cs_id" );
				tData.m_sSpSkillID = CJsonNodeCtr.GetString( jsonNode, "ss_id" );

				tData.m_iSpi = CJsonNodeCtr.GetInt( jsonNode, "spi" );
				tData.m_iCou = CJsonNodeCtr.GetInt( jsonNode, "cou" );
				tData.m_iCon = CJsonNodeCtr.GetInt( jsonNode, "con" );
				tData.m_iRes = CJsonNodeCtr.GetInt( jsonNode, "res" );
				tData.m_iDex = CJsonNodeCtr.GetInt( jsonNode, "dex" );
				tData.m_iLuc = CJsonNodeCtr.GetInt( jsonNode, "luc" );

				tData.m_sAtkCat = CJsonNodeCtr.GetString( jsonNode, "atk_cat" );
				tData.m_sRebuildMaterialID = CJsonNodeCtr.GetString( jsonNode, "rebuild_material_id" );
				tData.m_sFlavorID = CJsonNodeCtr.GetString( jsonNode, "flavor_id" );
				tData.m_sDebAdvID = CJsonNodeCtr.GetString( jsonNode, "deb_adv_id" );
				tData.m_sBookID = CJsonNodeCtr.GetString( jsonNode, "book_id" );
				tData.m_sOpusCutID = CJsonNodeCtr.GetString( jsonNode, "opus_cat_id" );
				tData.m_sAutID = CJsonNodeCtr.GetString( jsonNode, "aut_id" );
				tData.m_sPlayableFlag = CJsonNodeCtr.GetString( jsonNode, "playable_flag" );
				tData.m_sIntReward = CJsonNodeCtr.GetStringList( jsonNode, "int_reward_table" );
				tData.m_sSkin = CJsonNodeCtr.GetStringList( jsonNode, "skin_table" );

				return tData;
			}

			public static DCharacterData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCharacterData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static Dictionary<string, DCharacterData> GetData()
			{
				return m_Instance.m_Data;
			}

			public static DCharacter m_Instance = new DCharacter();
		}
	}
}
