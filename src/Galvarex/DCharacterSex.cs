#define _EXCEPTION

using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterSex : CMasterRoot
		{
			private Dictionary<string, DCharacterSexData> m_Data = new Dictionary<string, DCharacterSexData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterSexData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterSexData DataInit(JsonNode i_JsonNode)
			{
				DCharacterSexData tData = new DCharacterSexData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_sSexName = CJsonNodeCtr.GetString( jsonNode, "sex_name" );

				return tData;
			}

			public static DCharacterSexData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCharacterSexData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static DCharacterSex m_Instance = new DCharacterSex();
		}
	}
}
