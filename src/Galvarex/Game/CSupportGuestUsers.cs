/*
 * Holds the parsed profiles of support guest users received as JSON, in one static list shared by
 * all callers. Set rebuilds the list from a JSON array, and Add appends a single entry. Each
 * entry's constructor copies scalar fields and fills ten fixed character and fragment slots. The
 * lookup methods scan the list in order, matching a possession ID against each slot's character or
 * fragment, or finding an entry by index. Lookups see only what the latest Set and any later Add
 * calls have loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Game
{	
	public class CSupportGuestUsers
	{
		/// <summary>
		/// Shared by every static method here. Set empties it but Add only appends, so entries with
		/// the same m_Index can coexist, and Get then returns the earliest one.
		/// </summary>
		public static List<CParameter> m_ListParam = new List<CParameter>();

		/// <summary>
		/// One guest user's record, built only from JSON, with ten fixed slots that each may hold a
		/// character and a fragment or null.
		/// </summary>
		public class CParameter
		{
			public int m_Index;
			public string m_OwnerID;
			public string m_Name;
			public int m_HeroRank;
			public System.DateTime m_LoginDate;
			/// <summary>
			/// Holds the same login_dt value as m_LoginDate, but as the raw string returned by the
			/// JSON helper.
			/// </summary>
			public string m_LoginDateStr;
			public string m_Comment;
			public string m_Kind;
			/// <summary>
			/// Full serialized copy of the source node, taken before any field is read, so the raw
			/// data stays available after parsing.
			/// </summary>
			public string m_Json;
			public long m_PlayerShortID;
			/// <summary>
			/// Pairs a character with a fragment for one slot; either member is null when the JSON
			/// gives an empty node for it.
			/// </summary>
			public class CPerson
			{
				public CCharacters.CParameter m_Character;
				public CFragments.CParameter m_Fragment;
			}
			/// <summary>
			/// Each slot object is created up front, so the slot fields themselves are never null
			/// and lookups only need to test m_Character or m_Fragment.
			/// </summary>
			public CPerson m_All = new CPerson();
			public CPerson m_Braver = new CPerson();
			public CPerson m_Shooter = new CPerson();
			public CPerson m_Penetrator = new CPerson();
			public CPerson m_Mystic = new CPerson();
			public CPerson m_Strider = new CPerson();
			public CPerson m_Crusher = new CPerson();
			public CPerson m_Trickster = new CPerson();
			public CPerson m_Ignite = new CPerson();
			public CPerson m_Extend = new CPerson();

			/// <summary>
			/// Expects i_Json to contain a characters object with all ten slot keys, each holding
			/// character and fragment nodes; the constructor indexes them directly.
			/// </summary>
			public CParameter(JsonNode i_Json)
			{
				m_Json = i_Json.Serialize();

				m_Index = SelbeDex.CJsonNodeCtr.GetInt( i_Json, "index" );
				m_OwnerID = SelbeDex.CJsonNodeCtr.GetString( i_Json, "owner_id" );
				m_Name = SelbeDex.CJsonNodeCtr.GetString( i_Json, "name" );
				// Name is passed through TagEscape right after reading, so m_Name holds the
				// escaped text, not the raw JSON string.
				m_Name = SelbeDex.CString.TagEscape( m_Name ); 
				m_HeroRank = SelbeDex.CJsonNodeCtr.GetInt( i_Json, "herorank" );
				m_LoginDate = SelbeDex.CJsonNodeCtr.GetDateTime( i_Json, "login_dt" );
				m_LoginDateStr = SelbeDex.CJsonNodeCtr.GetString( i_Json, "login_dt" );
				m_Comment = SelbeDex.CJsonNodeCtr.GetString( i_Json, "comment" );
				m_Kind = SelbeDex.CJsonNodeCtr.GetString( i_Json, "kind" );
				m_PlayerShortID = SelbeDex.CJsonNodeCtr.GetLong( i_Json, "short_id" );

				// Each of the ten blocks below follows one pattern. A node with Count zero leaves
				// the slot member null, otherwise a parameter object is built from it, and then
				// the character is checked against the graphic rebuild option.
				JsonNode character = i_Json[ "characters" ];
				JsonNode personal = character[ "all" ];
				m_All.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_All.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_All.m_Character );

				personal = character[ "braver" ];
				m_Braver.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Braver.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Braver.m_Character );

				personal = character[ "shooter" ];
				m_Shooter.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Shooter.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Shooter.m_Character );

				personal = character[ "penetrator" ];
				m_Penetrator.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Penetrator.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Penetrator.m_Character );

				personal = character[ "mystic" ];
				m_Mystic.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Mystic.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Mystic.m_Character );

				personal = character[ "strider" ];
				m_Strider.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Strider.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Strider.m_Character );

				personal = character[ "crusher" ];
				m_Crusher.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Crusher.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Crusher.m_Character );

				// The JSON key for this slot is trickstar while the field is m_Trickster; both
				// names must stay as written to keep reading the same data.
				personal = character[ "trickstar" ];
				m_Trickster.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Trickster.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Trickster.m_Character );

				personal = character[ "ignite" ];
				m_Ignite.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Ignite.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Ignite.m_Character );

				personal = character[ "extend" ];
				m_Extend.m_Character = personal[ "character" ].Count == 0 ? null : new CCharacters.CParameter( personal[ "character" ] );
				m_Extend.m_Fragment = personal[ "fragment" ].Count == 0 ? null : new CFragments.CParameter( personal[ "fragment" ] );
				CheckCharacterRebuildDrawNg( m_Extend.m_Character );
			}
			/// <summary>
			/// 再構成描画不可対象のキャラはキャッシュを写さない
			/// </summary>
			/// <param name="i_CharaParam"></param>
			private void CheckCharacterRebuildDrawNg( CCharacters.CParameter i_CharaParam )
			{
				// Empty slots arrive here as null, so the option check is skipped for them.
				if( i_CharaParam == null )
				{
					return;
				}

				// When the global graphic rebuild option is on, the three image-related members of
				// the character are reset to 0; with it off the character is left as parsed. The
				// option is read at construction time, so changing it later does not affect
				// entries already loaded.
				if(CGameWork.m_OptionData.m_bGraphicRebuild)
				{
					i_CharaParam.m_BattleCharacter = 0;
					i_CharaParam.m_CharacterPanel = 0;
					i_CharaParam.m_CharacterThumbnail = 0;
				}
			}
		}

		/// <summary>
		/// Replaces the whole list with one entry per element of i_Json, in enumeration order.
		/// </summary>
		public static void Set( JsonNode i_Json )
		{
			// Clearing first means the previous data is gone even if parsing stops partway.
			m_ListParam.Clear();
			foreach( JsonNode Elem in i_Json )
			{
				// Casting to object makes this a plain reference check, bypassing any == overload
				// JsonNode may define. On a null element the method returns at once, so entries
				// parsed before it stay and later elements are dropped.
				if( (object)Elem == null )
				{
					return;
				}
						
				CParameter Param = new CParameter( Elem );
				m_ListParam.Add( Param );
			}
		}
		
		/// <summary>
		/// Appends one entry without clearing the list or checking for an existing m_Index.
		/// </summary>
		public static void Add( JsonNode i_Json )
		{
			CParameter Param = new CParameter( i_Json );
			m_ListParam.Add( Param );
		}

		/// <summary>
		/// Scans users in list order and, within each user, slots in the fixed order all, braver,
		/// shooter, penetrator, mystic, strider, crusher, trickster, ignite, extend. It returns the
		/// first character whose m_PossessionID equals i_PossID. Example: if user 0 has no match
		/// and user 1 holds the ID in both all and braver, the character in user 1's all slot is
		/// returned. Returns null when nothing matches or the list is empty.
		/// </summary>
		public static CCharacters.CParameter GetCharaParam_ByPossID( string i_PossID )
		{
			for( int i = 0; i < m_ListParam.Count; i++ )
			{
				if( m_ListParam[ i ].m_All.m_Character != null && m_ListParam[ i ].m_All.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_All.m_Character;
				}
				if( m_ListParam[ i ].m_Braver.m_Character != null && m_ListParam[ i ].m_Braver.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Braver.m_Character;
				}
				if( m_ListParam[ i ].m_Shooter.m_Character != null && m_ListParam[ i ].m_Shooter.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Shooter.m_Character;
				}
				if( m_ListParam[ i ].m_Penetrator.m_Character != null && m_ListParam[ i ].m_Penetrator.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Penetrator.m_Character;
				}
				if( m_ListParam[ i ].m_Mystic.m_Character != null && m_ListParam[ i ].m_Mystic.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Mystic.m_Character;
				}
				if( m_ListParam[ i ].m_Strider.m_Character != null && m_ListParam[ i ].m_Strider.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Strider.m_Character;
				}
				if( m_ListParam[ i ].m_Crusher.m_Character != null && m_ListParam[ i ].m_Crusher.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Crusher.m_Character;
				}
				if( m_ListParam[ i ].m_Trickster.m_Character != null && m_ListParam[ i ].m_Trickster.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Trickster.m_Character;
				}
				if( m_ListParam[ i ].m_Ignite.m_Character != null && m_ListParam[ i ].m_Ignite.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Ignite.m_Character;
				}
				if( m_ListParam[ i ].m_Extend.m_Character != null && m_ListParam[ i ].m_Extend.m_Character.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Extend.m_Character;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same search order as GetCharaParam_ByPossID but compares fragment possession
		/// IDs, returning the fragment or null.
		/// </summary>
		public static CFragments.CParameter GetFragParam_ByPossID( string i_PossID )
		{
			for( int i = 0; i < m_ListParam.Count; i++ )
			{
				if( m_ListParam[ i ].m_All.m_Fragment != null && m_ListParam[ i ].m_All.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_All.m_Fragment;
				}
				if( m_ListParam[ i ].m_Braver.m_Fragment != null && m_ListParam[ i ].m_Braver.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Braver.m_Fragment;
				}
				if( m_ListParam[ i ].m_Shooter.m_Fragment != null && m_ListParam[ i ].m_Shooter.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Shooter.m_Fragment;
				}
				if( m_ListParam[ i ].m_Penetrator.m_Fragment != null && m_ListParam[ i ].m_Penetrator.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Penetrator.m_Fragment;
				}
				if( m_ListParam[ i ].m_Mystic.m_Fragment != null && m_ListParam[ i ].m_Mystic.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Mystic.m_Fragment;
				}
				if( m_ListParam[ i ].m_Strider.m_Fragment != null && m_ListParam[ i ].m_Strider.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Strider.m_Fragment;
				}
				if( m_ListParam[ i ].m_Crusher.m_Fragment != null && m_ListParam[ i ].m_Crusher.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Crusher.m_Fragment;
				}
				if( m_ListParam[ i ].m_Trickster.m_Fragment != null && m_ListParam[ i ].m_Trickster.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Trickster.m_Fragment;
				}
				if( m_ListParam[ i ].m_Ignite.m_Fragment != null && m_ListParam[ i ].m_Ignite.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Ignite.m_Fragment;
				}
				if( m_ListParam[ i ].m_Extend.m_Fragment != null && m_ListParam[ i ].m_Extend.m_Fragment.m_PossessionID == i_PossID )
				{
					return m_ListParam[ i ].m_Extend.m_Fragment;
				}
			}
			return null;
		}

		/// <summary>
		/// List.Find returns the first entry whose m_Index equals i_Index, or null if none does.
		/// </summary>
		public static CParameter Get( int i_Index )
		{
			return m_ListParam.Find( a => a.m_Index == i_Index );
		}

		/// <summary>
		/// Uses the same character match as GetCharaParam_ByPossID but returns the owning user
		/// record. Callers can then reach the name, rank and other slots of the guest who holds
		/// that character.
		/// </summary>
		public static CParameter GetMainParam_ByCharaPossID( string i_CharaPossID )
		{
			for( int i = 0; i < m_ListParam.Count; i++ )
			{
				if( m_ListParam[ i ].m_All.m_Character != null && m_ListParam[ i ].m_All.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Braver.m_Character != null && m_ListParam[ i ].m_Braver.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Shooter.m_Character != null && m_ListParam[ i ].m_Shooter.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Penetrator.m_Character != null && m_ListParam[ i ].m_Penetrator.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Mystic.m_Character != null && m_ListParam[ i ].m_Mystic.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Strider.m_Character != null && m_ListParam[ i ].m_Strider.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Crusher.m_Character != null && m_ListParam[ i ].m_Crusher.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Trickster.m_Character != null && m_ListParam[ i ].m_Trickster.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Ignite.m_Character != null && m_ListParam[ i ].m_Ignite.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
				if( m_ListParam[ i ].m_Extend.m_Character != null && m_ListParam[ i ].m_Extend.m_Character.m_PossessionID == i_CharaPossID )
				{
					return m_ListParam[ i ];
				}
			}
			return null;
		}
	}
}
