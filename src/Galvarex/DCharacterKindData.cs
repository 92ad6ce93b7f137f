/*
 * Holds one kind row; DCharacterKind.DataInit fills m_sKindName from kind_name.
 */
namespace Galvarex
{
	namespace MD
	{
		public class DCharacterKindData : CMasterDataBase
		{
			public string m_sKindName;
		}
	}
}
