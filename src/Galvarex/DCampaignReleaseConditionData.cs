/*
 * Holds one parsed release-condition row from DCampaignReleaseCondition.DataInit, including the
 * point_table entries as CCond items.
 */
#define _EXCEPTION



namespace Galvarex
{
	namespace MD
	{
		public class DCampaignReleaseConditionData : CMasterDataBase
		{
			public string m_sCheckTiming;
			public int m_iCheckCounter;
			public int m_iTotalPoint;
			/// <summary>
			/// When point_table has zero entries, DataInit assigns an empty array, not null.
			/// </summary>
			public CCond[] m_Cond;

			public class CCond
			{
				public int m_iPoint;
				public string m_sType;
				public string m_sValidate;
				public string m_sArg1;
				public string m_sArg2;
				public string m_sArg3;
				public string m_sArg4;
			}
		}
	}
}
