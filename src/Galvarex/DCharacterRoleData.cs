/*
 * Holds one role row; DCharacterRole.DataInit sets m_sRoleName from role_name.
 */
namespace Galvarex
{
	namespace MD
	{
		public class DCharacterRoleData : CMasterDataBase
		{
			public string m_sRoleName;
		}
	}
}
