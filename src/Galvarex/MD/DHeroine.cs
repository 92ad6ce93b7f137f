/*
 * Loads heroine master rows from a JSON array into a dictionary keyed by row ID and exposes them
 * through the static m_Instance. Initialize clears the table and passes each element to DataInit.
 * After LoadBase, DataInit reads scalar stats and IDs, several plain string lists, and four nested
 * lists (align_table, role_id_table, ps_id_table, as_id_table) into arrays of small nested
 * classes. Nested lists that are absent or empty become empty arrays, never null. GetData(string)
 * returns one row or null, and the parameterless GetData returns the whole dictionary.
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
	/// Parsed form of one heroine row; DHeroine.DataInit sets each field from a key of the same row
	/// node.
	/// </summary>
	public class DHeroineData : CMasterDataBase
	{
		//キャラ種類ID
		public string m_sKindID;
		//ヒロインセットID
		public string[] m_sHeroineSetID;
		//キャラクタータイプID
		public string m_sTypeID;
		//性別ID
		public string m_sSexID;
		//種族ID
		public string[] m_sPecID;
		/// <summary>
		/// One CAlign per align_table element, in list order, pairing a main and a sub alignment
		/// string.
		/// </summary>
		public CAlign[] m_Align;
		public class CAlign
		{
			//属性
			public string m_sMain;
			//副属性
			public string m_sSub;
		}
		/// <summary>
		/// One CRole per role_id_table element, each a role ID with its release-condition string.
		/// </summary>
		public CRole[] m_Role;
		public class CRole
		{
			//役割ID
			public string m_sID;
			//役割条件
			public string m_sRelCond;
		}
		//成長曲線ID
		public string m_sGrowtCrv;
		//強化データテーブルID
		public string[] m_sRebID;
		//HP最大に影響
		public int m_iHpMax;
		//物理攻撃力最大に影響
		public int m_iPhyAtkMax;
		//物理防御力最大に影響
		public int m_iPhyDefMax;
		//魔法攻撃力最大に影響
		public int m_iSpeAtkMax;
		//魔法防御力最大に影響
		public int m_iSpeDefMax;
		//SP基礎値
		public float m_fSpBasicVal;
		//スキル発動ゲージ最大にする値
		public int m_iSphBasicVal;
		//クリティカル率
		public float m_pBasicCrtRate;
		//回復量に影響
		public float m_fBpHpRcvrCom;
		/// <summary>
		/// One CPSkill per ps_id_table element; m_sDisp keeps the display order as a string, so any
		/// ordering by it is textual unless converted.
		/// </summary>
		public CPSkill[] m_PSkill;
		public class CPSkill
		{
			//パッシブスキルID
			public string m_sID;
			//表示順
			public string m_sDisp;
			// パッシブスキル解放条件
			public string m_sRelCond;
			// パッシブスキル解放条件テキスト
			public string m_sRelCondText;
    	}
    	//リーダースキルID
    	public string m_sRSkillID;
		/// <summary>
		/// One CASkill per as_id_table element; the condition is read from as_rel_cond_type and the
		/// text from as_rel_cond_text.
		/// </summary>
		public CASkill[] m_ASkill;
		public class CASkill
		{
			//アクティブスキルID
			public string m_sID;
			// アクティブスキル解放条件
			public string m_sRelCond;
			// アクティブスキル解放条件テキスト
			public string m_sRelCondText;
        }
        //汎用錬成チャージスピードID
        public string m_sGenPurCsID;
		//シークレットスキルID
		public string m_sSpSkillID;
		//シークレットスキルレベルアップ条件
		public string[] m_sLvUpCond;
		//精神
		public int m_iSpi;
		//統率
		public int m_iCou;
		//体力
		public int m_iCon;
		//知力
		public int m_iRes;
		//器用さ
		public int m_iDex;
		//運
		public int m_iLuc;
		//攻撃範囲カテゴリ
		public string m_sAtkCat;
		//フレーバーテキストID
		public string m_sFlavorID;
		//書籍ID
		public string m_sBookID;
		//作品カテゴリID
		public string m_sOpusCatID;
		//担当声優ID
		public string m_sAutID;
		//親密度報酬
		public string[] m_sIntReward;
		//キャラクター内スキンテーブル
		public string[] m_sSkin;
	}

	public class DHeroine : CMasterRoot
	{
		/// <summary>
		/// Rebuilds the whole table on each call; rows from a previous load are discarded before
		/// parsing starts.
		/// </summary>
		override public void Initialize( JsonNode i_JsonNode )
		{
			// データを初期化.
			m_Data.Clear();

			// Dictionary.Add throws on a repeated or null ID, which stops the load with only the
			// earlier rows in the table.
			for( int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index ) 
			{
				// パース.
				DHeroineData l_pData = DataInit( i_JsonNode[i_index] );

				// 新規の場合はアドレスの file不要
				m_Data.Add( l_pData.m_sID , l_pData );
			}
		}

		//個別のInitをコールする。
		private DHeroineData DataInit(JsonNode i_JsonNode)
		{
			DHeroineData l_pData = new DHeroineData();
			JsonNode l_jNode = i_JsonNode;
			// Scratch variables shared by every nested-list block below; each block resets them
			// before use.
			JsonNode l_jNode2 = null;
			int count = 0;
			string l_sTagName = "";

			// LoadBase runs first; this method never assigns the m_sID key that Initialize uses.
			l_pData.LoadBase(l_jNode);

			//キャラ種類ID
			l_pData.m_sKindID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "kind_id");
			//ヒロインセットIDテーブル
			l_pData.m_sHeroineSetID = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "heroine_set_id_table");
			//キャラクタータイプID
			l_pData.m_sTypeID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "type_id");
			//性別ID
			l_pData.m_sSexID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "sex_id");
			//種族IDテーブル
			l_pData.m_sPecID = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "pec_id_table");

            //属性テーブル
            l_sTagName = "align_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // An absent or empty align_table gives the shared empty array; a two-element table
            // gives two CAlign objects filled in order.
            l_pData.m_Align = count == 0 ? Array.Empty<DHeroineData.CAlign>() : new DHeroineData.CAlign[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_Align[j] = new DHeroineData.CAlign();
                // Re-reads the list by tag on each pass, relying on GetListCount matching the
                // number of elements.
                l_jNode2 = l_jNode[l_sTagName][j];
                //属性
                l_pData.m_Align[j].m_sMain = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "align");
                //副属性
                l_pData.m_Align[j].m_sSub = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "sub_align");
            }

             //役割テーブル
            l_sTagName = "role_id_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // Same pattern as the align block: an empty or absent list gives an empty array,
            // otherwise one CRole per element.
            l_pData.m_Role = count == 0 ? Array.Empty<DHeroineData.CRole>() : new DHeroineData.CRole[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_Role[j] = new DHeroineData.CRole();
                l_jNode2 = l_jNode[l_sTagName][j];
                //役割ID
                l_pData.m_Role[j].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "role_id");
                //役割条件
                l_pData.m_Role[j].m_sRelCond = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "role_rel_cond");
            }
            
            //成長曲線ID
            l_pData.m_sGrowtCrv = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "growt_crv");
            //強化データテーブルIDテーブル
            l_pData.m_sRebID = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "reb_id_table");
            //HP最大
            l_pData.m_iHpMax = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "hp_max");
            //物理攻撃力最大
            l_pData.m_iPhyAtkMax = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "phy_atk_max");
            //物理防御力最大
            l_pData.m_iPhyDefMax = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "phy_def_max");
            //魔法攻撃力最大
            l_pData.m_iSpeAtkMax = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "spe_atk_max");
            //魔法防御力最大
            l_pData.m_iSpeDefMax = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "spe_def_max");
            //SP基礎値
            l_pData.m_fSpBasicVal = SelbeDex.CJsonNodeCtr.GetFloat(l_jNode, "sp_basic_val");
            //スキル発動ゲージ最大にする値
            l_pData.m_iSphBasicVal = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "sph_basic_val");
            //クリティカル率
            l_pData.m_pBasicCrtRate = SelbeDex.CJsonNodeCtr.GetPercent(l_jNode, "basic_crt_rate");
            //回復量に影響
            l_pData.m_fBpHpRcvrCom = SelbeDex.CJsonNodeCtr.GetFloat(l_jNode, "bp_hp_rcvr_com");

            //パッシブスキル
            l_sTagName = "ps_id_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // Passive skills follow the same rule: no list means an empty array, and each element
            // becomes one CPSkill with an ID, a display order, a condition and a condition text.
            l_pData.m_PSkill = count == 0 ? Array.Empty<DHeroineData.CPSkill>() : new DHeroineData.CPSkill[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_PSkill[j] = new DHeroineData.CPSkill();
                l_jNode2 = l_jNode[l_sTagName][j];
                //パッシブスキルID
                l_pData.m_PSkill[j].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "ps_id");
                //表示順
                l_pData.m_PSkill[j].m_sDisp = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "ps_disp");
                //パッシブリレーションタイプ
                l_pData.m_PSkill[j].m_sRelCond = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "ps_rel_cond");
                // パッシブスキル解放条件テキスト
                l_pData.m_PSkill[j].m_sRelCondText= SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "ps_rel_cond_text");
            }
            l_pData.m_sRSkillID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "rs_id");
            //アクティブスキル
            l_sTagName = "as_id_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(l_jNode, l_sTagName);
            // Active skills likewise: an empty or absent as_id_table gives an empty array.
            l_pData.m_ASkill = count == 0 ? Array.Empty<DHeroineData.CASkill>() : new DHeroineData.CASkill[count];
            for (int j = 0; j<count; ++j)
            {
				l_pData.m_ASkill[j] = new DHeroineData.CASkill();
                l_jNode2 = l_jNode[l_sTagName][j];
                //アクティブスキルID
                l_pData.m_ASkill[j].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "as_id");
                //アクティブスキル解放条件
                l_pData.m_ASkill[j].m_sRelCond = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "as_rel_cond_type");
                //条件説明文言
                l_pData.m_ASkill[j].m_sRelCondText = SelbeDex.CJsonNodeCtr.GetString(l_jNode2, "as_rel_cond_text");
            }
            // 汎用錬成チャージスピードID
            l_pData.m_sGenPurCsID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "gen_pur_cs_id");
            //シークレットスキルID
            l_pData.m_sSpSkillID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "ss_id");
            //シークレットスキルレベルアップ条件
            l_pData.m_sLvUpCond = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "ss_lvup_cond_table");
            //精神
            l_pData.m_iSpi = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "spi");
            //統率
            l_pData.m_iCou = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "cou");
            //体力
            l_pData.m_iCon = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "con");
            //知力
            l_pData.m_iRes = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "res");
            //器用さ
            l_pData.m_iDex = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "dex");
            //運
            l_pData.m_iLuc = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "luc");
            //攻撃範囲カテゴリ
            l_pData.m_sAtkCat = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "atk_cat");
            //フレーバーテキストID
            l_pData.m_sFlavorID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "flavor_id");
            //書籍ID
            l_pData.m_sBookID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "book_id");
            //作品カテゴリID
            l_pData.m_sOpusCatID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "opus_cat_id");
            //担当声優ID
            l_pData.m_sAutID = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "aut_id");
            //親密度報酬
            l_pData.m_sIntReward = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "int_reward_table");
            //キャラクター内スキンテーブル
            l_pData.m_sSkin = SelbeDex.CJsonNodeCtr.GetStringList(l_jNode, "skin_table");

            return l_pData;

		}
		
		/// <summary>
		/// Returns null when m_Instance is null or the ID is unknown, since TryGetValue leaves
		/// l_data at null on a miss.
		/// </summary>
		public static DHeroineData GetData(string i_ID)
		{
			if (m_Instance == null) 
			{
				return null;
			}

			DHeroineData l_data;
			m_Instance.m_Data.TryGetValue(i_ID, out l_data);
			return l_data;
		}

		//マスタ情報一覧取得
		public static Dictionary<string,DHeroineData> GetData()
		{
			// The null-conditional returns null when m_Instance is null. Otherwise it returns the
			// live dictionary, not a copy, so caller edits change the table and a later Initialize
			// clears it.
			return m_Instance?.m_Data;
		}

		//データ群
		private Dictionary<string,DHeroineData> m_Data = new Dictionary<string, DHeroineData>();

		// メモリ確保
		public static DHeroine m_Instance = new DHeroine();
	}
}
