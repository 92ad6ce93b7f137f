/*
 * Holds the player's fragments as a static, in-memory list of parameters built from JSON, plus an
 * overflow list whose entries are also appended to the main list. Set replaces the main list, Add
 * replaces any entry with the same possession ID, and Delete removes by it. Every lookup scans the
 * main list in order and returns the first match or null. Equip flags are rebuilt from a separate
 * list of possession IDs: callers clear it, add IDs, then call UpdateEquip or UpdateSupportEquip.
 * SetProtect copies protection flags onto matching entries and onto the matching enhancement
 * fragment parameters.
 */
using System;
using System.Collections.Generic;
using Galvarex.Home;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Game
{
	public class CFragments
	{
		/// <summary>
		/// Main list searched by every lookup, count and equip update in this class.
		/// </summary>
		public static List<CParameter> m_ListParam = new List<CParameter>();

		/// <summary>
		/// Overflow entries only; SetOverflows puts the same objects in m_ListParam too, so a
		/// change to one shows in both lists.
		/// </summary>
		public static List<CParameter> m_ListParamOverflow = new List<CParameter>();

		/// <summary>
		/// Possession IDs queued by AddEquipPossID; UpdateEquip and UpdateSupportEquip both read
		/// this one list, so callers refill it before calling either.
		/// </summary>
		static List<string> m_lstEquipPossID = new List<string>();

		public static void Set( JsonNode i_Json )
		{
			// Clearing first makes a repeat call replace the list rather than append to it; a null
			// element returns early, keeping only the entries read before it.
			m_ListParam.Clear();
			foreach( JsonNode json1 in i_Json )
			{
				if ( json1 == null ){ return; }
				CParameter param = new CParameter( json1 );
				m_ListParam.Add( param );
			}
		}

		public static void Add( JsonNode i_Json )
		{
			CParameter param = new CParameter( i_Json );
			// An existing entry with the same possession ID is removed before the new one is
			// added, so the updated entry moves to the end of the list.
			CParameter existParam = Get_ByPossID( param.m_PossessionID );
			if( existParam != null ){ m_ListParam.Remove( existParam ); }
			m_ListParam.Add( param );
		}

		/// <summary>
		/// Several possessions can share one fragment ID (see GetPossessionCount); this returns the
		/// first in list order.
		/// </summary>
		public static CParameter Get( string i_ID )
		{
			foreach( CParameter param in m_ListParam )
			{
				if( param.m_ID == i_ID ){ return param; }
			}
			return null;
		}

		public static CParameter Get_ByPossID( string i_PossID )
		{
			foreach( CParameter param in m_ListParam )
			{
				if( param.m_PossessionID == i_PossID ){ return param; }
			}
			return null;
		}

		/// <summary>
		/// Returns null when the index is at or past the count instead of reading out of range.
		/// </summary>
		public static CParameter Get( int i_Index )
		{
			if( m_ListParam.Count > i_Index ){ return m_ListParam[ i_Index ]; }
			return null;
		}

		public static void SetOverflows( JsonNode i_Json )
		{
			// Only the overflow list is cleared; the main list keeps what it holds and receives
			// each new overflow entry as well.
			m_ListParamOverflow.Clear();
			foreach( JsonNode json in i_Json )
			{
				if ( json == null ){ return; }
				CParameter param = new CParameter( json );
				m_ListParamOverflow.Add( param );
				m_ListParam.Add( param );
			}
		}

		/// <summary>
		/// Does nothing when no entry has this possession ID.
		/// </summary>
		public static void Delete( string i_PossID )
		{
			CParameter param = Get_ByPossID( i_PossID );
			if( param != null ){ m_ListParam.Remove( param ); }
		}

		public static void SetProtect( JsonNode i_Json )
		{
			// The count of the "fragments" array bounds the loop that indexes it.
			int iListCount = CJsonNodeCtr.GetListCount( i_Json, "fragments" );
			JsonNode fragmentsJson = i_Json[ "fragments" ];
			for( int i=0; i<iListCount; i++ )
			{
				JsonNode fragmentJson = fragmentsJson[ i ];
				// Possession IDs with no matching entry are skipped.
				CParameter param = Get_ByPossID( fragmentJson[ "possession_id" ].GetString() );
				if( param != null )
				{
					param.m_PrtcFlag = fragmentJson[ "prtc_flag" ].GetInt();
					// The enhancement key joins fragment ID and possession ID with an underscore,
					// e.g. "f1" and "p9" give "f1_p9".
					CEnhancementFragments.CParameter enhParam = CEnhancementFragments.GetParam( param.m_ID + "_" + param.m_PossessionID );
					if( enhParam != null )
					{
						// Keeps the fragment copy held by the enhancement parameter in step with
						// this entry.
						enhParam.m_Fragment.m_PrtcFlag = param.m_PrtcFlag;
					}
				}
			}
		}

		public static int GetPossessionCount( string i_ID )
		{
			int count = 0;
			foreach( CParameter param in m_ListParam )
			{
				if( param.m_ID == i_ID ){ count++; }
			}
			return count;
		}

		public static void ClearEquipPossIDList()
		{
			m_lstEquipPossID.Clear();
		}

		public static void AddEquipPossID( string id )
		{
			m_lstEquipPossID.Add( id );
		}

		/// <summary>
		/// Every flag is reset first so entries dropped from the ID list lose it; listed IDs with
		/// no entry are ignored.
		/// </summary>
		public static void UpdateEquip()
		{
			foreach( CParameter param in m_ListParam )
			{
				param.m_FragmEquip = false;
			}

			foreach( string possID in m_lstEquipPossID )
			{
				CParameter param = Get_ByPossID( possID );
				if ( param != null )
				{
					param.m_FragmEquip = true;
				}
			}
		}

		/// <summary>
		/// Same two passes as UpdateEquip, but applied to the support flag.
		/// </summary>
		public static void UpdateSupportEquip()
		{
			foreach( CParameter param in m_ListParam )
			{
				param.m_SupportEquip = false;
			}

			foreach( string possID in m_lstEquipPossID )
			{
				CParameter param = Get_ByPossID( possID );
				if ( param != null )
				{
					param.m_SupportEquip = true;
				}
			}
		}

		#region CParameter
		/// <summary>
		/// One owned fragment; its fields map to the JSON keys the constructor reads and Get
		/// writes.
		/// </summary>
		public class CParameter
		{
			public DFragmentData m_Data;

			public DFragmentRarityData m_RarityData;

			public string m_ID;

			public string m_PossessionID;

			public DateTime m_FragmDate;

			public bool m_FragmEquip;

			public bool m_SupportEquip;

			public long m_Exp;

			public int m_Release;

			public int m_ReleaseMax;

			public int m_Lv;

			public int m_LvMax;

			public int m_Cost;

			public int m_Hp;

			public int m_PhyAtk;

			public int m_PhyDef;

			public int m_SpeAtk;

			public int m_SpeDef;

			public string m_ExpID;

			public CSkill[] m_Skills;

			public string[] m_SkillID;

			public int m_RfmtFlag;

			public int m_PrtcFlag;

			/// <summary>
			/// IDs start as empty strings rather than null, so ID comparisons in the lookups still
			/// work.
			/// </summary>
			public CParameter()
			{
				m_ID = "";
				m_PossessionID = "";
			}

			public CParameter( JsonNode i_Json )
			{
				JsonNode json;
				int iLength;

				m_ID = CJsonNodeCtr.GetString( i_Json, "fragm_id" );
				m_PossessionID = CJsonNodeCtr.GetString( i_Json, "possession_id" );
				m_FragmDate = CJsonNodeCtr.GetDateTime( i_Json, "fragm_date" );
				m_FragmEquip = CJsonNodeCtr.GetBool( i_Json, "fragm_equip" );
				m_SupportEquip = CJsonNodeCtr.GetBool( i_Json, "support_equip" );
				m_Exp = CJsonNodeCtr.GetLong( i_Json, "fragm_exp" );
				m_Release = CJsonNodeCtr.GetInt( i_Json, "fragm_release" );
				m_ReleaseMax = CJsonNodeCtr.GetInt( i_Json, "fragm_release_max" );
				m_Lv = CJsonNodeCtr.GetInt( i_Json, "fragm_lv" );
				m_LvMax = CJsonNodeCtr.GetInt( i_Json, "fragm_lvmax" );
				m_Cost = CJsonNodeCtr.GetInt( i_Json, "fragm_cost" );
				m_Hp = CJsonNodeCtr.GetInt( i_Json, "hp" );
				m_PhyAtk = CJsonNodeCtr.GetInt( i_Json, "phy_atk" );
				m_PhyDef = CJsonNodeCtr.GetInt( i_Json, "phy_def" );
				m_SpeAtk = CJsonNodeCtr.GetInt( i_Json, "spe_atk" );
				m_SpeDef = CJsonNodeCtr.GetInt( i_Json, "spe_def" );
				string sName = "fs";
				iLength = CJsonNodeCtr.GetListCount( i_Json, sName );
				// An empty array stands in when "fs" has no entries, so the loop in Get has an
				// array to walk.
				m_Skills = iLength == 0 ? Array.Empty<CSkill>() : new CSkill[ iLength ];
				for( int i=0; i<iLength; i++ )
				{
					m_Skills[ i ] = new CSkill();
					json = i_Json[ sName ][ i ];
					m_Skills[ i ].m_SkillGroupID = CJsonNodeCtr.GetString( json, "skill_group_id" );
					m_Skills[ i ].m_Lv = CJsonNodeCtr.GetInt( json, "lv" );
					m_Skills[ i ].m_Enh = CJsonNodeCtr.GetInt( json, "enh" );
					m_Skills[ i ].m_Candidate = CJsonNodeCtr.GetStringList( json, "skill_candidate" );
					m_Skills[ i ].m_Released = CJsonNodeCtr.GetBool( json, "released" );
				}
				m_RfmtFlag = CJsonNodeCtr.GetInt( i_Json, "rfmt_flag" );
				m_PrtcFlag = CJsonNodeCtr.GetInt( i_Json, "prtc_flag" );
				// Master data is found by fragment ID; rarity data is looked up only when that
				// succeeds and otherwise stays null.
				m_Data = DFragment.GetData( m_ID );
				if ( m_Data != null )
				{
					m_RarityData = DFragmentRarity.GetData( m_Data.m_sRarity );
				}
			}

			/// <summary>
			/// Builds a dictionary under the same key names the JSON constructor reads, with skills
			/// nested as a list of dictionaries under "fs".
			/// </summary>
			public Dictionary<string, object> Get()
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict.Add( "fragm_id", m_ID );
				dict.Add( "possession_id", m_PossessionID );
				dict.Add( "fragm_date", m_FragmDate );
				dict.Add( "fragm_equip", m_FragmEquip );
				dict.Add( "support_equip", m_SupportEquip );
				dict.Add( "fragm_exp", m_Exp );
				dict.Add( "fragm_release", m_Release );
				dict.Add( "fragm_release_max", m_ReleaseMax );
				dict.Add( "fragm_lv", m_Lv );
				dict.Add( "fragm_lvmax", m_LvMax );
				dict.Add( "fragm_cost", m_Cost );
				dict.Add( "hp", m_Hp );
				dict.Add( "phy_atk", m_PhyAtk );
				dict.Add( "phy_def", m_PhyDef );
				dict.Add( "spe_atk", m_SpeAtk );
				dict.Add( "spe_def", m_SpeDef );
				List<object> skillList = new List<object>();
				foreach( CSkill skill in m_Skills )
				{
					Dictionary<string, object> skillDict = new Dictionary<string, object>();
					skillDict.Add( "skill_group_id", skill.m_SkillGroupID );
					skillDict.Add( "lv", skill.m_Lv );
					skillDict.Add( "enh", skill.m_Enh );
					skillDict.Add( "skill_candidate", skill.m_Candidate );
					skillDict.Add( "released", skill.m_Released );
					skillList.Add( skillDict );
				}
				dict.Add( "fs", skillList );
				dict.Add( "rfmt_flag", m_RfmtFlag );
				dict.Add( "prtc_flag", m_PrtcFlag );
				return dict;
			}

			#region CSkill
			public class CSkill
			{
				public string m_SkillGroupID;

				public int m_Lv;

				public int m_Enh;

				public string[] m_Candidate;

				public bool m_Released;
			}
			#endregion
		}
		#endregion
	}
}
