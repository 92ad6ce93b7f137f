#define _EXCEPTION

using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterSetting : CMasterRoot
		{
			private Dictionary<string, DCharacterSettingData> m_Data = new Dictionary<string, DCharacterSettingData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterSettingData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterSettingData DataInit(JsonNode i_JsonNode)
			{
				DCharacterSettingData tData = new DCharacterSettingData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_sName = CJsonNodeCtr.GetString( jsonNode, "name" );
				tData.m_sNickName = CJsonNodeCtr.GetString( jsonNode, "nickname" );
				tData.m_sNameSort = CJsonNodeCtr.GetString( jsonNode, "name_sort" );
				tData.m_sCharaImg = CJsonNodeCtr.GetString( jsonNode, "chara_img" );
				tData.m_pAvatarScale = CJsonNodeCtr.GetPercent( jsonNode, "avatar_scale" );
				tData.m_sNorAtkID = CJsonNodeCtr.GetString( jsonNode, "nor_atk_id" );
				tData.m_sSsAniID = CJsonNodeCtr.GetString( jsonNode, "ss_ani_id" );
				tData.m_sSePackID = CJsonNodeCtr.GetString( jsonNode, "se_pack_id" );
				tData.m_sUsuEffID = CJsonNodeCtr.GetString( jsonNode, "usu_eff_id" );
				tData.m_sVoPackID = CJsonNodeCtr.GetString( jsonNode, "vo_pack_id" );
				tData.m_sAddVoPackID = CJsonNodeCtr.GetStringList( jsonNode, "add_vo_pack_id_table" );
				tData.m_sVoActID = CJsonNodeCtr.GetStringList( jsonNode, "vo_act_id_table" );
				tData.m_sIllustratorID = CJsonNodeCtr.GetString( jsonNode, "ill_id" );
				tData.m_ModeSlct = CJsonNodeCtr.GetString( jsonNode, "mode_slct" );
				tData.m_ChangeBone = CJsonNodeCtr.GetString( jsonNode, "change_bone" );
				tData.m_ChangeImg = CJsonNodeCtr.GetString( jsonNode, "change_img" );
				tData.m_iSkinRebPh = CJsonNodeCtr.GetInt( jsonNode, "skin_reb_ph" );
				tData.m_OffsetX = CJsonNodeCtr.GetInt( jsonNode, "offset_x" );
				tData.m_OffsetY = CJsonNodeCtr.GetInt( jsonNode, "offset_y" );

				return tData;
			}

			public static DCharacterSettingData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCharacterSettingData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static DCharacterSetting m_Instance = new DCharacterSetting();
		}
	}
}
