/*
 * Loads heroine presentation settings from a JSON array into a dictionary keyed by row ID and held
 * by the static m_Instance. DataInit calls LoadBase and then reads names, rarity, image, attack
 * and effect IDs, and voice pack data as strings and string lists. It also reads an illustrator
 * ID, an avatar scale through GetPercent and an int skin value. GetData returns one row or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
    /// <summary>
    /// One parsed settings row; m_sName and m_sNickName are filled from the name and nickname keys
    /// respectively.
    /// </summary>
    public class DHeroineSettingData : CMasterDataBase
    {
        //名前
        public string m_sName;
        //名前
        public string m_sNickName;
        //ソート名
        public string m_sNameSort;
        //レアリティID
        public string m_sRarityID;
        //キャラ絵画像
        public string m_sCharaImg;
        //キャラアバター大きさ
        public float m_pAvatarScale;
        //通常攻撃ID
        public string m_sNorAtkID;
        //ss発動演出
        public string m_sSsAniID;
        //効果音素材ID
        public string m_sSePackID;
        //当場効果
        public string m_sUsuEffID;
        //ボイス素材フォルダ名
        public string m_sVoPackID;
        //ボイス素材フォルダ名加算分
        public string[] m_sAddVoPackID;
        //ボイスアクト
        public string[] m_sVoActID;
        //イラストレーターID
        public string m_sIllustratorID;
        //リバースポイント
        public int m_iSkinRebPh;
    }

	public class DHeroineSetting : CMasterRoot
	{
		/// <summary>
		/// Rebuilds the table on each call; Dictionary.Add throws on a repeated or null ID, ending
		/// the load there.
		/// </summary>
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroineSettingData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroineSettingData DataInit(JsonNode i_JsonNode)
		{
			DHeroineSettingData l_pData = new DHeroineSettingData();
			JsonNode l_jNode = i_JsonNode;

			l_pData.LoadBase(l_jNode);
			l_pData.m_sName = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "name" );
			l_pData.m_sNickName = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "nickname" );
			l_pData.m_sNameSort = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "name_sort" );
			l_pData.m_sRarityID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "rarity_id" );
			l_pData.m_sCharaImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "chara_img" );
			// Avatar scale is read with GetPercent, not GetFloat, so whatever scaling that helper
			// applies is already in the stored value.
			l_pData.m_pAvatarScale = SelbeDex.CJsonNodeCtr.GetPercent(l_jNode , "avatar_scale" );
			l_pData.m_sNorAtkID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "nor_atk_id" );
			l_pData.m_sSsAniID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "ss_ani_id" );
			l_pData.m_sSePackID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "se_pack_id" );
			l_pData.m_sUsuEffID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "usu_eff_id" );
			l_pData.m_sVoPackID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "vo_pack_id" );
			// Both voice lists are read as string arrays with GetStringList, alongside the single
			// base pack in m_sVoPackID.
			l_pData.m_sAddVoPackID = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode , "add_vo_pack_id_table" );
			l_pData.m_sVoActID = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode , "vo_act_id_table" );
			l_pData.m_sIllustratorID = SelbeDex.CJsonNodeCtr.GetString(l_jNode , "ill_id" );
			l_pData.m_iSkinRebPh = SelbeDex.CJsonNodeCtr.GetInt(l_jNode , "skin_reb_ph" );

			return l_pData;

		}
		
		public static DHeroineSettingData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroineSettingData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			// Returns null for an unknown ID or a null m_Instance.
			return l_data;
		}

		//データ群
		private Dictionary<string,DHeroineSettingData> m_Data = new Dictionary<string, DHeroineSettingData>();

		// メモリ確保
		public static DHeroineSetting m_Instance = new DHeroineSetting();
	}
}
