/*
 * Keeps three coin balances in static properties loaded from PlayerPrefs on first use; Save writes
 * them back, and Reset zeroes them and saves.
 */
using UnityEngine;

namespace Repository
{

	public static class CoinRepository
	{
		public static int PaidCoin { get; set; } 
		public static int FreeCoin { get; set; }
		public static int CommonCoin { get; set; } 

		static CoinRepository()
		{
            // A key that has never been saved reads as 0.
            PaidCoin = UnityEngine.PlayerPrefs.GetInt("PaidCoin");
            FreeCoin = UnityEngine.PlayerPrefs.GetInt("FreeCoin");
            CommonCoin = UnityEngine.PlayerPrefs.GetInt("CommonCoin");
        }

		public static void Save()
		{
			UnityEngine.PlayerPrefs.SetInt("PaidCoin", PaidCoin);
			UnityEngine.PlayerPrefs.SetInt("FreeCoin", FreeCoin);
			UnityEngine.PlayerPrefs.SetInt("CommonCoin", CommonCoin);
		}

		public static void Reset()
		{
			PaidCoin = 0;
			FreeCoin = 0;
			CommonCoin = 0;

			Save();
		}
	}
}
