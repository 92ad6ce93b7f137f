/*
 * Holds one sex row; DCharacterSex.DataInit sets m_sSexName from sex_name.
 */
namespace Galvarex
{
	namespace MD
	{
		public class DCharacterSexData : CMasterDataBase
		{
			public string m_sSexName;
		}
	}
}
