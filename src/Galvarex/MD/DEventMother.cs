/*
 * Loads event "mother" rows from JSON into an ID-keyed table on one static instance. Each row ties
 * an event ID and type to its tab count, top images, worlds, and quest-group IDs. It also holds
 * tab-placed mission, shop, gacha and step entries, further ID lists, and start and end story
 * settings. Structured tables become arrays of small entry classes, and plain ID tables become
 * string arrays. Initialize must run before GetData returns anything. The parameterless GetData
 * exposes the live dictionary.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System.Collections.Generic;
	using SelbeDex;

	/**********************/
	/*  イベント母データ  */
	/**********************/
	public class DEventMotherData : CMasterDataBase
	{
		public string			m_sEventID;						// イベントID
		public string			m_sType;						// イベント種別
		/// <summary>
		/// The tab count is stored as read. The loader does not check it against any m_iTabPosition
		/// values.
		/// </summary>
		public int				m_iTabQuantity;					// タブ数

		public CImage[]			m_Image;						// 母画像参照配列

		public string			m_sSpaTower;					// スパイラルタワーフラグ

		public CWorld[]			m_World;						// ワールド参照配列

		public string[]			m_sQuestGroupID;				// クエストグループ参照配列

		public CTabContents[]	m_Mission;						// ミッション参照配列
		public CTabContents[]	m_Shop;							// ショップ参照配列
		public CTabContents[]	m_Gacha;						// ガチャ参照配列
		public CTabContents[]	m_Step;							// ステップ参照配列

		public string[]			m_sBonusGroupID;				// ボーナスグループ参照配列
		public string[]			m_sCountItemGroupID;			// カウントアイテムグループ参照配列
		public string[]			m_sLimitCharaID;				// 限定キャラ参照配列
		public string[]			m_sInformationID;				// お知らせ参照配列

		public string			m_sAdvStart;					// 開始ストーリー管理
		public string			m_sAdvEnd;						// 終了ストーリー管理
		public string[]			m_sGuideID;						// ガイド管理

		// 母画像 構造体クラス
		public class CImage
		{
			public string		m_sTopImage;					// TOP画像
			public string		m_sCharaID;						// キャラID
			/// <summary>
			/// The condition stays a string, so callers compare it as text and not as a number.
			/// </summary>
			public string		m_sCondition;					// 表示条件（0：すべて、1：ヒロインマスター符合）

			public CImage()
			{
			}
		}

		// ワールド 構造体クラス
		public class CWorld
		{
			public string		m_sWorldID;						// ワールドID
			public string		m_sWorldImage;					// ワールド画像

			public CWorld()
			{
			}
		}

		public class CTabContents
		{
			public string		m_sID;							// 参照ID
			/// <summary>
			/// Each mission, shop, gacha and step entry carries its own tab position. Entries of
			/// different kinds can therefore share or interleave tabs.
			/// </summary>
			public int			m_iTabPosition;					// 任意指定のタブ位置（0～）
			public string		m_sTabText;						// タブテキストフレーム設定値

			public CTabContents()
			{
			}
		}

	}

	/**********************************/
	/*  テーブルクラス（イベント母）  */
	/**********************************/
	public class DEventMother : CMasterRoot
	{
		/// <summary>
		/// Every static lookup reads this instance, which holds rows only after Initialize.
		/// </summary>
		public static DEventMother		m_Instance = new DEventMother();
		private Dictionary<string, DEventMotherData>	m_Data = new Dictionary<string, DEventMotherData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table. Duplicate IDs make Add throw
			// partway through the load.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DEventMotherData data	= DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}

		/// <summary>
		/// Each structured table follows the same steps: count the list, allocate an array of that
		/// size (empty for 0), then fill element i from its node. Several of these loops index
		/// i_JsonNode directly, which is the same node as jsonNode.
		/// </summary>
		private DEventMotherData		DataInit(JsonNode i_JsonNode)
		{
			DEventMotherData data	= new DEventMotherData();
			JsonNode jsonNode		= null;
			JsonNode tableNode		= null;
			string tag				= "";
			int count				= 0;

			jsonNode				= i_JsonNode;
			data.LoadBase(jsonNode);
			data.m_sEventID			= CJsonNodeCtr.GetString(jsonNode, "event_id");
			data.m_sType			= CJsonNodeCtr.GetString(jsonNode, "event_type");
			data.m_iTabQuantity		= CJsonNodeCtr.GetInt(jsonNode, "tab_qty");
			data.m_sSpaTower		= CJsonNodeCtr.GetString(jsonNode, "spa_tower");

			//----
			tag						= "e_wld_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			data.m_World			= new DEventMotherData.CWorld[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_World[i]		= new DEventMotherData.CWorld();
				// World entries keep both an ID and an image name for each world.
				tableNode			= i_JsonNode[tag][i];
				data.m_World[i].m_sWorldID			= CJsonNodeCtr.GetString(tableNode, "e_wld");
				data.m_World[i].m_sWorldImage		= CJsonNodeCtr.GetString(tableNode, "e_wld_img");
			}

			//----
			data.m_sQuestGroupID	= CJsonNodeCtr.GetStringList(jsonNode, "e_qst_table");

			//----
			tag						= "top_img_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			// Image entries are filled in list order, so their array order matches the JSON order.
			data.m_Image			= new DEventMotherData.CImage[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Image[i]		= new DEventMotherData.CImage();
				tableNode			= i_JsonNode[tag][i];
				data.m_Image[i].m_sTopImage			= CJsonNodeCtr.GetString(tableNode, "top_img");
				data.m_Image[i].m_sCharaID			= CJsonNodeCtr.GetString(tableNode, "chara_id");
				data.m_Image[i].m_sCondition		= CJsonNodeCtr.GetString(tableNode, "disp_cond");
			}

			//----
			tag						= "e_mis_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			data.m_Mission			= new DEventMotherData.CTabContents[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Mission[i]	= new DEventMotherData.CTabContents();
				tableNode			= i_JsonNode[tag][i];
				data.m_Mission[i].m_sID					= CJsonNodeCtr.GetString(tableNode, "e_mis");
				// Tab position is parsed as an int. The three tab-content tables each repeat the
				// same "tab_pos" and "tab_text" keys.
				data.m_Mission[i].m_iTabPosition		= CJsonNodeCtr.GetInt(tableNode, "tab_pos");
				data.m_Mission[i].m_sTabText			= CJsonNodeCtr.GetString(tableNode, "tab_text");
			}

			//----
			tag						= "e_shop_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			data.m_Shop				= new DEventMotherData.CTabContents[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Shop[i]		= new DEventMotherData.CTabContents();
				tableNode			= i_JsonNode[tag][i];
				data.m_Shop[i].m_sID					= CJsonNodeCtr.GetString(tableNode, "e_shop");
				data.m_Shop[i].m_iTabPosition			= CJsonNodeCtr.GetInt(tableNode, "tab_pos");
				data.m_Shop[i].m_sTabText				= CJsonNodeCtr.GetString(tableNode, "tab_text");			
			}

			//----
			tag						= "e_gacha_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			data.m_Gacha			= new DEventMotherData.CTabContents[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Gacha[i]		= new DEventMotherData.CTabContents();
				tableNode			= i_JsonNode[tag][i];
				data.m_Gacha[i].m_sID					= CJsonNodeCtr.GetString(tableNode, "e_gacha");
				data.m_Gacha[i].m_iTabPosition			= CJsonNodeCtr.GetInt(tableNode, "tab_pos");
				data.m_Gacha[i].m_sTabText				= CJsonNodeCtr.GetString(tableNode, "tab_text");	
			}

			//----
			tag						= "e_step_table";
			count					= CJsonNodeCtr.GetListCount(jsonNode, tag);
			data.m_Step				= new DEventMotherData.CTabContents[count == 0 ? 0 : count];
			for(int i = 0; i < count; ++i)
			{
				data.m_Step[i]		= new DEventMotherData.CTabContents();
				tableNode			= i_JsonNode[tag][i];
				data.m_Step[i].m_sID					= CJsonNodeCtr.GetString(tableNode, "e_step");
				data.m_Step[i].m_iTabPosition			= CJsonNodeCtr.GetInt(tableNode, "tab_pos");
				data.m_Step[i].m_sTabText				= CJsonNodeCtr.GetString(tableNode, "tab_text");	
			}

			//----
			data.m_sBonusGroupID		= CJsonNodeCtr.GetStringList(jsonNode, "e_bonus_table");
			// These ID tables are flat string lists, so they carry no tab or date data of their
			// own.
			data.m_sCountItemGroupID	= CJsonNodeCtr.GetStringList(jsonNode, "e_cnt_item_table");
			data.m_sLimitCharaID		= CJsonNodeCtr.GetStringList(jsonNode, "e_lim_chara_table");
			data.m_sInformationID		= CJsonNodeCtr.GetStringList(jsonNode, "e_info_table");
			data.m_sAdvStart			= CJsonNodeCtr.GetString(jsonNode, "e_adv_start");
			data.m_sAdvEnd				= CJsonNodeCtr.GetString(jsonNode, "e_adv_end");
			// Guide IDs are stored as a string list in the same way as the other ID tables.
			data.m_sGuideID				= CJsonNodeCtr.GetStringList(jsonNode, "guide_table");

			return data;
		}

		/********/
		/*  Get */
		/********/
		public static DEventMotherData	GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DEventMotherData data	= null;
			// An unknown ID leaves data null, and that null is returned.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}
		/// <summary>
		/// Returns the live dictionary itself. Changes made through it affect GetData, and a reload
		/// clears it in place.
		/// </summary>
		public static Dictionary<string, DEventMotherData> GetData()
		{
			return m_Instance.m_Data;
		}

	}
}
