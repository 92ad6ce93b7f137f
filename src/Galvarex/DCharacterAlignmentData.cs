/*
 * Holds one alignment row as an attribute string and a group string.
 */
namespace Galvarex
{
	namespace MD
	{
		public class DCharacterAlignmentData : CMasterDataBase
		{
			public string m_sAlignAttr;
			public string m_sAttrGroup;
		}
	}
}
