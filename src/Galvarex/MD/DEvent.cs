/*
 * Loads per-event schedule rows from JSON and answers whether a given kind of event content is
 * running at a given time. Each DEventData row holds the overall event start and end, period
 * arrays for each content kind, pairs of limit-character IDs and condition texts. DEvent keys
 * these rows by ID on one static instance, filled by Initialize. IsBeingHeld picks the period
 * source for an EType and checks the time against each period. Dates stay as strings and are
 * parsed again on every check, so a malformed date shows up only as "not held".
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using System;
	using System.Collections.Generic;
	using SelbeDex;

	/****************************/
	/*  イベント更新頻度データ  */
	/****************************/

	public class DEventData : CMasterDataBase
	{
		/// <summary>
		/// Each member selects exactly one period source in IsBeingHeld. Event uses the cached
		/// overall dates, and the other members use the arrays below. A member added here without a
		/// matching case falls to default and always reports false.
		/// </summary>
		public enum EType
		{
			Event,			// イベント全体
			World,			// ワールド・キャラクター
			QuestGroup,		// クエストグループ
			Mission,		// ミッション
			Step,			// ステップ
			Shop,			// ショップ
			Gacha,			// ガチャ
			BonusGroup,		// ボーナスグループ
			BonusFilter,	// ボーナスグループのフィルター
			CountItem,		// カウントアイテム
			LimitChara,		// 限定キャラ
			Info,			// インフォメーション
		};

		public string			m_MotherID;						// 参照
		public string			m_ChildID;						// 識別

		// 期間
		public CPeriod			m_Event;						// イベント開催期間：全体
		/// <summary>
		/// DataInit assigns each of these arrays, possibly with zero elements. A row built by
		/// DataInit therefore never leaves them null, and IsBeingHeld can iterate them directly.
		/// </summary>
		public CPeriod[]		m_World;						// ワールド・キャラクター
		public CPeriod[]		m_QuestGroup;					// クエストグループ
		public CPeriod[]		m_Mission;						// ミッション
		public CPeriod[]		m_Step;							// ステップ
		public CPeriod[]		m_Shop;							// ショップ
		public CPeriod[]		m_Gacha;						// ガチャ
		public CPeriod[]		m_BonusGroup;					// ボーナスグループ
		public CPeriod[]		m_BonusFilter;					// ボーナスグループのフィルター
		public CPeriod[]		m_CountItemGroup;				// カウントアイテム
		public CPeriod[]		m_LimitCharacter;				// 限定キャラ
		public CPeriod[]		m_Info;							// インフォメーション
		public CLimitCharacter[]m_LimitCharacterFlag;			// 限定キャラフラグ

		// キャッシュ
		public string			m_EventStartDate;				// イベント開催日
		/// <summary>
		/// These two strings are read from the same keys as m_Event. IsBeingHeld(Event) checks
		/// these strings, not m_Event.
		/// </summary>
		public string			m_EventEndDate;					// イベント終了日

		// PARネーム発火条件：入力に合わせて発火
		public string			m_ParCond;

		public string			m_sRelCondTextHomeBanner;		// 発火条件テキスト：ホーム画面バナー
		public string			m_sRelCondTextQuestBanner;		// 発火条件テキスト：クエスト出撃バナー

		public class CPeriod
		{
			public string		m_sStartDate;					// 開始期間
			public string		m_sEndDate;						// 終了期間
			/// <summary>
			/// DataInit fills this only for the m_Shop and m_Gacha arrays. In every other array it
			/// stays null.
			/// </summary>
			public string		m_sCond;						// 表示条件：ガチャ、ショップ以外は未使用
		}

		public class CLimitCharacter
		{
			public string		m_sProvisional;					// 仮限定キャラ
			public string		m_sOfficial;					// 正式限定キャラ
		}

		/// <summary>
		/// Returns true when i_NowTime lies inside the selected period, or inside any one of the
		/// selected periods. A bound that fails to parse counts as not held.
		/// </summary>
		public bool				IsBeingHeld(EType i_Type, System.DateTime i_NowTime)
		{
			switch(i_Type)
			{
			case EType.Event:			return _IsBeingHeld(i_NowTime, m_EventStartDate, m_EventEndDate);
			case EType.World:			return _IsBeingHeld(i_NowTime, m_World);
			case EType.QuestGroup:		return _IsBeingHeld(i_NowTime, m_QuestGroup);
			case EType.Mission:			return _IsBeingHeld(i_NowTime, m_Mission);
			case EType.Step:			return _IsBeingHeld(i_NowTime, m_Step);
			case EType.Shop:			return _IsBeingHeld(i_NowTime, m_Shop);
			case EType.Gacha:			return _IsBeingHeld(i_NowTime, m_Gacha);
			case EType.BonusGroup:		return _IsBeingHeld(i_NowTime, m_BonusGroup);
			case EType.BonusFilter:		return _IsBeingHeld(i_NowTime, m_BonusFilter);
			case EType.CountItem:		return _IsBeingHeld(i_NowTime, m_CountItemGroup);
			case EType.LimitChara:		return _IsBeingHeld(i_NowTime, m_LimitCharacter);
			case EType.Info:			return _IsBeingHeld(i_NowTime, m_Info);
			default:					break;
			}

			return false;
		}

		/// <summary>
		/// A single matching period is enough to return true. An empty array returns false.
		/// </summary>
		private bool			_IsBeingHeld(System.DateTime now_time, CPeriod[] period)
		{
			foreach(var data in period)
			{
				if(_IsBeingHeld(now_time, data.m_sStartDate, data.m_sEndDate))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Both bounds are inclusive. Example: start 10:00, end 12:00, now 12:00 gives now minus
		/// end = 0 seconds, which is not above 0, so the result is true. At 12:00:01 the difference
		/// is 1 second and the result is false. If start is later than end, no time passes both
		/// checks.
		/// </summary>
		private bool			_IsBeingHeld(System.DateTime now_time, string start_time, string end_time)
		{
			System.DateTime start_date_time;
			if(_StringToDateTime(start_time, out start_date_time) == false)
			{
				return false;
			}

			System.DateTime end_date_time;
			if(_StringToDateTime(end_time, out end_date_time) == false)
			{
				return false;
			}

			// A positive start minus now means the period has not started yet.
			var temp = start_date_time - now_time;
			if(0 < temp.TotalSeconds) return false;

			temp = now_time - end_date_time;
			if(0 < temp.TotalSeconds) return false;

			return true;
		}

		private bool			_StringToDateTime(string str_time, out System.DateTime date_time)
		{
			// Separators are normalised before parsing, so a "yyyy/MM/dd_HH:mm" string reaches
			// CTime.TryGetDate as "yyyy-MM-dd HH:mm". A null string throws at Replace instead of
			// returning false.
			str_time = str_time.Replace("/", "-").Replace("_", " ");
			return CTime.TryGetDate(str_time, out date_time);
		}

	}

	/**************************************/
	/*  テーブルクラス（イベント更新頻度）  */
	/**************************************/
	public class DEvent : CMasterRoot
	{
		/// <summary>
		/// GetData reads this shared instance, so it sees rows only after Initialize has run on it.
		/// </summary>
		public static DEvent		m_Instance = new DEvent();
		private Dictionary<string, DEventData>	m_Data = new Dictionary<string, DEventData>();

		/**********************************/
		/*  テーブルの初期化(CMasterに必須) */
		/**********************************/
		public override void			Initialize(JsonNode i_JsonNode)
		{
			// Clearing first makes a reload replace the table. A repeated ID within one array
			// throws at Add and stops the load partway.
			m_Data.Clear();
			int count = i_JsonNode.Count;
			for(int i = 0; i < count; ++i)
			{
				DEventData data			= DataInit(i_JsonNode[i]);
				m_Data.Add(data.m_sID, data);
			}
		}

		/// <summary>
		/// Builds one row from fixed keys. Every period table follows the same steps: count the
		/// list under its tag, allocate an array of that size, then fill element i from
		/// jsonNode[tag][i] using that kind's own start and end keys.
		/// </summary>
		private DEventData				DataInit(JsonNode i_JsonNode)
		{
			DEventData data = new DEventData();
			JsonNode jsonNode = null;
			JsonNode tableNode = null;
			int iCount = 0;
			string sTableTag = "";

			jsonNode					= i_JsonNode;

			data.LoadBase(jsonNode);

			data.m_MotherID				= CJsonNodeCtr.GetString(jsonNode, "m_event");
			data.m_ChildID				= CJsonNodeCtr.GetString(jsonNode, "c_event");

			//----
			data.m_Event				= new DEventData.CPeriod();
			data.m_Event.m_sStartDate	= CJsonNodeCtr.GetString(jsonNode, "event_sd");
			data.m_Event.m_sEndDate		= CJsonNodeCtr.GetString(jsonNode, "event_ed");

			//----
			sTableTag					= "e_wld_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			// The conditional simply yields iCount. A count of 0 gives an empty array, not null,
			// and the loop is skipped.
			data.m_World				= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_World[i]				= new DEventData.CPeriod();
				// The element is fetched through the tag again on each pass. The node reached must
				// hold the kind-specific keys read just below.
				tableNode					= jsonNode[sTableTag][i];
				data.m_World[i].m_sStartDate		= CJsonNodeCtr.GetString(tableNode, "e_wld_sd");
				data.m_World[i].m_sEndDate			= CJsonNodeCtr.GetString(tableNode, "e_wld_ed");
			}


			sTableTag					= "e_qst_gr_sd_table";
			iCount					= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_QuestGroup		= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_QuestGroup[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_QuestGroup[i].m_sStartDate		= CJsonNodeCtr.GetString(tableNode, "e_qst_gr_sd");
				data.m_QuestGroup[i].m_sEndDate			= CJsonNodeCtr.GetString(tableNode, "e_qst_gr_ed");
			}


			sTableTag					= "e_mis_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_Mission				= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_Mission[i]			= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_Mission[i].m_sStartDate		= CJsonNodeCtr.GetString(tableNode, "e_mis_sd");
				data.m_Mission[i].m_sEndDate		= CJsonNodeCtr.GetString(tableNode, "e_mis_ed");
			}


			sTableTag					= "e_step_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_Step					= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_Step[i]				= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_Step[i].m_sStartDate			= CJsonNodeCtr.GetString(tableNode, "e_step_sd");
				data.m_Step[i].m_sEndDate			= CJsonNodeCtr.GetString(tableNode, "e_step_ed");
			}


			sTableTag					= "e_shop_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_Shop					= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_Shop[i]				= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_Shop[i].m_sStartDate			= CJsonNodeCtr.GetString(tableNode, "e_shop_sd");
				data.m_Shop[i].m_sEndDate			= CJsonNodeCtr.GetString(tableNode, "e_shop_ed");
				// Only the shop and gacha tables also read a display-condition key into m_sCond.
				data.m_Shop[i].m_sCond				= CJsonNodeCtr.GetString(tableNode, "e_shop_cond");
			}


			sTableTag					= "e_gacha_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_Gacha				= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_Gacha[i]				= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_Gacha[i].m_sStartDate		= CJsonNodeCtr.GetString(tableNode, "e_gacha_sd");
				data.m_Gacha[i].m_sEndDate			= CJsonNodeCtr.GetString(tableNode, "e_gacha_ed");
				data.m_Gacha[i].m_sCond				= CJsonNodeCtr.GetString(tableNode, "e_gacha_cond");
			}


			sTableTag					= "e_bg_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_BonusGroup			= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_BonusGroup[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_BonusGroup[i].m_sStartDate	= CJsonNodeCtr.GetString(tableNode, "e_bg_sd");
				data.m_BonusGroup[i].m_sEndDate		= CJsonNodeCtr.GetString(tableNode, "e_bg_ed");
			}


			sTableTag					= "e_bg_fil_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_BonusFilter			= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_BonusFilter[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_BonusFilter[i].m_sStartDate	= CJsonNodeCtr.GetString(tableNode, "e_bg_fil_sd");
				data.m_BonusFilter[i].m_sEndDate	= CJsonNodeCtr.GetString(tableNode, "e_bg_fil_ed");
			}


			sTableTag					= "e_cnt_item_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_CountItemGroup		= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_CountItemGroup[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_CountItemGroup[i].m_sStartDate	= CJsonNodeCtr.GetString(tableNode, "e_cnt_item_sd");
				data.m_CountItemGroup[i].m_sEndDate		= CJsonNodeCtr.GetString(tableNode, "e_cnt_item_ed");
			}


			sTableTag					= "e_lim_chara_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_LimitCharacter		= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_LimitCharacter[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_LimitCharacter[i].m_sStartDate	= CJsonNodeCtr.GetString(tableNode, "e_lim_chara_sd");
				data.m_LimitCharacter[i].m_sEndDate		= CJsonNodeCtr.GetString(tableNode, "e_lim_chara_ed");
			}


			sTableTag					= "e_info_sd_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			data.m_Info					= new DEventData.CPeriod[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_Info[i]		= new DEventData.CPeriod();
				tableNode					= jsonNode[sTableTag][i];
				data.m_Info[i].m_sStartDate	= CJsonNodeCtr.GetString(tableNode, "e_info_sd");
				data.m_Info[i].m_sEndDate	= CJsonNodeCtr.GetString(tableNode, "e_info_ed");
			}


			sTableTag					= "e_lim_chara_pro_table";
			iCount						= CJsonNodeCtr.GetListCount(jsonNode, sTableTag);
			// This table holds provisional and official limit-character ID pairs rather than dated
			// periods.
			data.m_LimitCharacterFlag	= new DEventData.CLimitCharacter[iCount == 0 ? 0 : iCount];
			for(int i = 0; i < iCount; ++i)
			{
				data.m_LimitCharacterFlag[i]	= new DEventData.CLimitCharacter();
				tableNode					= jsonNode[sTableTag][i];
				data.m_LimitCharacterFlag[i].m_sProvisional	= CJsonNodeCtr.GetString(tableNode, "e_lim_chara_pro");
				data.m_LimitCharacterFlag[i].m_sOfficial	= CJsonNodeCtr.GetString(tableNode, "e_lim_chara_offi");
			}


			//----
			data.m_EventStartDate		= CJsonNodeCtr.GetString(jsonNode, "event_sd");
			// This rereads "event_sd" and "event_ed", the same values stored in m_Event.
			// IsBeingHeld(Event) checks these cached strings.
			data.m_EventEndDate			= CJsonNodeCtr.GetString(jsonNode, "event_ed");


			// PARネーム発火条件：入力に合わせて発火
			data.m_ParCond				= CJsonNodeCtr.GetString(jsonNode, "e_par_cond");

			// The banner condition texts are stored unparsed.
			data.m_sRelCondTextHomeBanner	= CJsonNodeCtr.GetString(jsonNode, "rel_cond_text_home");
			data.m_sRelCondTextQuestBanner	= CJsonNodeCtr.GetString(jsonNode, "rel_cond_text_qst_bn");

			return data;
		}


		/********/
		/*  Get */
		/********/
		public static DEventData		GetData(string i_ID)
		{
			if(m_Instance == null)
			{
				return null;
			}

			DEventData data = null;
			// TryGetValue leaves data null for an unknown ID. A null ID makes the Dictionary throw
			// ArgumentNullException.
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}
		/// <summary>
		/// Returns the live dictionary itself. Changes made through it are seen by GetData, and
		/// Initialize clears this same object on reload.
		/// </summary>
		public static Dictionary<string, DEventData> GetData()
		{
			return m_Instance.m_Data;
		}
	}
}
