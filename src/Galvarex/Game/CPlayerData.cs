/*
 * Holds one player's profile, rank, AP, currency, login and capacity values as public fields that
 * other code fills. The constructor sets only m_Name, to an empty string, so other strings start
 * null, numbers start at zero and DateTime fields start at DateTime.MinValue.
 */
using System;
using SelbeDex;
using Galvarex.MD;

namespace Galvarex.Game
{
	public class CPlayerData
	{
		public         string    m_PlayerID;
		public         long      m_PlayerShortID;
		public         string    m_Name;
		public         int       m_Sex;

		public  		long	  m_RankExp;
		public         int       m_Rank;
		public         int       m_RankMax;
		public         int       m_Ap;
		public         int       m_ApMax;

		public         DateTime  m_ApUseDateTime;
		public         DateTime  m_ApRecoverTime;
		public  int       m_PartyCost;

        public  int		m_FriendMax;
    
		public         string    m_Message;//プレイヤープロフィールの表示で使う.
		public         DateTime  m_BirthDay;
		public         string    m_PaymentBirthDay;
		public  		int       m_LoginContinuousDays;
		public  int       m_LoginTotalDays;
		public  int       m_NextLoginBonusDays;

		public  int       m_FragmentMax;
		public  int       m_FragmentOverMax;

		public         int      m_PaidStones;
		public         int      m_ExtraStones;
		public         int      m_GameStones;

		public         long      m_Coins;
		public         long      m_FriendPoints;


		public CPlayerData()
		{
			m_Name    = "";
		}
	}
}
