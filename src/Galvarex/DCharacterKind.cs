#define _EXCEPTION


using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterKind : CMasterRoot
		{
			private Dictionary<string, DCharacterKindData> m_Data = new Dictionary<string, DCharacterKindData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterKindData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterKindData DataInit(JsonNode i_JsonNode)
			{
				DCharacterKindData tData = new DCharacterKindData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_sKindName = CJsonNodeCtr.GetString( jsonNode, "kind_name" );

				return tData;
			}

			public static DCharacterKindData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCharacterKindData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static DCharacterKind m_Instance = new DCharacterKind();
		}
	}
}
