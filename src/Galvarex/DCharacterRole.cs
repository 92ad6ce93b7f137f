/*
 * Loads character role rows from a JSON array into a dictionary keyed by ID. Lookups go through
 * the static m_Instance, so Initialize must run on it before GetData returns anything.
 */
#define _EXCEPTION

using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterRole : CMasterRoot
		{
			private Dictionary<string, DCharacterRoleData> m_Data = new Dictionary<string, DCharacterRoleData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterRoleData data = DataInit(i_JsonNode[i]);
					// Dictionary.Add throws on a duplicate ID, which stops loading partway after
					// Clear has emptied the table.
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterRoleData DataInit(JsonNode i_JsonNode)
			{
				DCharacterRoleData tData = new DCharacterRoleData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_sRoleName = CJsonNodeCtr.GetString( jsonNode, "role_name" );

				return tData;
			}

			public static DCharacterRoleData GetData( string i_ID )
			{
				DCharacterRoleData ret;
				// An unknown ID leaves ret null, and that null is returned. A null i_ID makes
				// TryGetValue throw.
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static DCharacterRole m_Instance = new DCharacterRole();
		}
	}
}
