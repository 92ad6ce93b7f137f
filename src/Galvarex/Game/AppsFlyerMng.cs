using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Game
{
	/// <summary>
	/// AppsFlyer 計測イベントの送信
	/// The AppsFlyer SDK is not part of the PC (DMM) build, so each event is written to the log
	/// with its name and values instead of being sent.
	/// </summary>
	public static class AppsFlyerMng
	{
		/// <summary>
		/// イベント送信
		/// </summary>
		private static void SendEvent(string i_EventName, Dictionary<string, string> i_Values = null)
		{
			string l_Values = "";
			if (i_Values != null)
			{
				foreach (var l_Pair in i_Values)
				{
					l_Values += " " + l_Pair.Key + "=" + l_Pair.Value;
				}
			}
			Debug.Log("AppsFlyer event: " + i_EventName + l_Values);
		}

		// ログイン
		public static void SendLogin()
		{
			SendEvent("af_login");
		}

		// アカウント作成
		public static void SendMakeAccount()
		{
			SendEvent("af_complete_registration");
		}

		// チュートリアル開始
		public static void SendStartTutorial()
		{
			SendEvent("tutorial_start");
		}

		// チュートリアルの進行
		public static void SendTutorial(string i_TutorialProgressID)
		{
			SendEvent("tutorial_progress", new Dictionary<string, string> { { "af_content_id", i_TutorialProgressID } });
		}

		// チュートリアル完了
		public static void SendCompliteTutorial()
		{
			SendEvent("af_tutorial_completion");
		}

		// クエストクリア 1-0-3
		public static void SendQuestClear_1_0_3()
		{
			SendEvent("quest_clear_1_0_3");
		}

		// クエストクリア 1-0-4
		public static void SendQuestClear_1_0_4()
		{
			SendEvent("quest_clear_1_0_4");
		}

		// クエストクリア 1-0-5
		public static void SendQuestClear_1_0_5()
		{
			SendEvent("quest_clear_1_0_5");
		}

		// 0章クリア
		public static void SendChapterClear_0()
		{
			SendEvent("chapter_clear_0");
		}

		// 1章クリア
		public static void SendChapterClear_1()
		{
			SendEvent("chapter_clear_1");
		}

		// ランクアップ
		public static void SendLevel(int i_Level)
		{
			SendEvent("af_level_achieved", new Dictionary<string, string> { { "af_level", i_Level.ToString() } });
		}

		// 初心者ミッション達成
		public static void SendBeginnerMission(int i_PanelNo)
		{
			SendEvent("beginner_mission_" + i_PanelNo);
		}

		// 購入
		public static void SendPurchase(string i_ProductID, int i_Price)
		{
			SendEvent("af_purchase", new Dictionary<string, string> { { "af_content_id", i_ProductID }, { "af_revenue", i_Price.ToString() } });
		}
	}
}
