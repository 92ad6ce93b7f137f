using System;
using System.Collections;
using System.IO;
using Galvarex.DL;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Data
{
	[Collection("Engine")]
	public class MasterDataTest
	{
		public MasterDataTest()
		{
			Engine.Reset();
			// Tables are read from files, not from asset bundles: as before the title, every bundle
			// that an earlier run left open is closed (a stand-in bundle answers for any path).
			CAssetBundleMgr.CloseAll(true, false);
			CAssetBundleMgr.CacheClear();
		}

		private const string Messages =
			"[{\"id\":\"M0001\",\"message\":\"Connection failed.\"},"
			+ "{\"id\":\"M_FMT\",\"message\":\"{0} got {1} stones.\"}]";

		private const string Constants =
			"[{\"id\":\"daily_start_time\",\"cast\":\"文字列\",\"value\":\"05:00:00\"},"
			+ "{\"id\":\"stamina_max\",\"cast\":\"整数\",\"value\":\"120\"},"
			+ "{\"id\":\"drop_rate\",\"cast\":\"小数点\",\"value\":\"0.25\"}]";

		/// <summary>
		/// Saves a table the way the download does: the CSecurity-encrypted text under
		/// MasterData/, with its MD5 in the master file list.
		/// </summary>
		private static string SaveTable(string i_FileName, string i_Json)
		{
			string text = CSecurity.Encry(i_Json);
			CDownloadData.SaveMasterFile(i_FileName, text, "server-hash");
			return Path.Combine(Application.persistentDataPath, CMasterData.MASTER_SAVE_DIRECTORY + i_FileName);
		}

		private static IEnumerator Until(IEnumerator i_Routine, bool[] o_Done)
		{
			yield return i_Routine;
			o_Done[0] = true;
		}

		/// <summary>
		/// Runs CMasterData.Initialize as the boot does, a coroutine over frames, to its end.
		/// </summary>
		private static void RunInitialize()
		{
			bool[] done = { false };
			CoroutineHandler.StartStaticCoroutine(Until(CMasterData.Initialize(), done));
			for (int i = 0; i < 600 && !done[0]; i++)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
			}
			Assert.True(done[0]);
			Assert.Equal(CMasterData.GetInitializeLoadMax, CMasterData.GetInitializeLoadCount);
		}

		[Fact]
		public void InitializeLoadsEncryptedTablesFromTheDataRoot()
		{
			// As CGameManager does at start: the folder exists before any table is read.
			CFile.MakeDirectory(CFile.EAccessType.Persisten, CMasterData.MASTER_SAVE_DIRECTORY);
			CMasterData.RemoveAll();
			SaveTable("system_message.json", Messages);
			SaveTable("environment_parameter.json", Constants);

			RunInitialize();

			Assert.Equal("Connection failed.", DSystemMessage.GetMessage("M0001"));
			Assert.Equal("05:00:00", DConstDef.GetString("daily_start_time"));
			Assert.Equal(120, DConstDef.GetInteger("stamina_max"));
		}

		[Fact]
		public void TableWhoseHashNoLongerMatchesIsDeletedAndNotLoaded()
		{
			// As CGameManager does at start: the folder exists before any table is read.
			CFile.MakeDirectory(CFile.EAccessType.Persisten, CMasterData.MASTER_SAVE_DIRECTORY);
			CMasterData.RemoveAll();
			SaveTable("system_message.json", Messages);
			RunInitialize();

			// The file changes behind the master file list's back.
			string path = SaveTable("system_message.json", "[{\"id\":\"M0001\",\"message\":\"Tampered.\"}]");
			File.WriteAllText(path, CSecurity.Encry("[{\"id\":\"M0001\",\"message\":\"Changed again.\"}]"));

			RunInitialize();

			Assert.False(File.Exists(path));
			Assert.Equal("Connection failed.", DSystemMessage.GetMessage("M0001"));
		}

		[Fact]
		public void ReLoadReplacesOneTableAndIgnoresUnknownFiles()
		{
			CMasterData.ReLoad("system_message.json", CSecurity.Encry(Messages));
			CMasterData.ReLoad("no_such_table.json", CSecurity.Encry("[]"));
			Assert.Equal("Connection failed.", DSystemMessage.GetMessage("M0001"));

			CMasterData.ReLoad("system_message.json", CSecurity.Encry("[{\"id\":\"M0002\",\"message\":\"Other.\"}]"));
			Assert.Equal("Not Found", DSystemMessage.GetMessage("M0001"));
			Assert.Equal("Other.", DSystemMessage.GetMessage("M0002"));

			// Text that does not decrypt leaves the table as it was.
			CMasterData.ReLoad("system_message.json", "not encrypted");
			Assert.Equal("Other.", DSystemMessage.GetMessage("M0002"));
		}

		[Fact]
		public void SystemMessageFormatFillsArgumentsAndFallsBack()
		{
			CMasterData.ReLoad("system_message.json", CSecurity.Encry(Messages));

			Assert.Equal("Rena got 5 stones.", DSystemMessage.Format("M_FMT", "Rena", 5));
			// Too few arguments for the format, and an unknown id, both give the fallback text.
			Assert.Equal("Not Found", DSystemMessage.Format("M_FMT", "Rena"));
			Assert.Equal("Not Found", DSystemMessage.Format("NOPE", 1));
		}

		[Fact]
		public void ConstantsAnswerOnlyForTheirOwnTypeElseTheDefault()
		{
			CMasterData.ReLoad("environment_parameter.json", CSecurity.Encry(Constants));

			Assert.Equal(120, DConstDef.GetInteger("stamina_max", 7));
			Assert.Equal(0.25, DConstDef.GetFloat("drop_rate", 1.0));
			// A constant read as another type than its cast, or a missing one, gives the default.
			Assert.Equal("x", DConstDef.GetString("stamina_max", "x"));
			Assert.Equal(7, DConstDef.GetInteger("drop_rate", 7));
			Assert.Equal(7, DConstDef.GetInteger("no_such_const", 7));
		}

		[Fact]
		public void DecimalConstantsReadTheSameUnderACommaLocale()
		{
			CMasterData.ReLoad("environment_parameter.json", CSecurity.Encry(Constants));
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal(0.25, DConstDef.GetFloat("drop_rate", 1.0));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void QuestBattleKeepsTheEnemyTypeDisplayAndTheForcedTypeApart()
		{
			CMasterData.ReLoad("quest_battle.json", CSecurity.Encry(
				"[{\"id\":\"qb_1\",\"arr_enemy_type_disp\":\"display\",\"forced_disp_enemy_type\":\"et_beast\"}]"));

			DQuestBattleData battle = DQuestBattle.GetData("qb_1");
			Assert.Equal("display", battle.m_sArrEnemyTypeDisp);
			Assert.Equal("et_beast", battle.m_sForcedDispEnemyType);
		}

		[Fact]
		public void StoneRewardsCountTheBalanceOfTheirOwnStone()
		{
			CMasterData.ReLoad("item_reward.json", CSecurity.Encry(
				"[{\"id\":\"r_free\",\"type\":\"illusion_stone\",\"illusion_stone_id\":\"f_stn_01\"},"
				+ "{\"id\":\"r_paid\",\"type\":\"illusion_stone\",\"illusion_stone_id\":\"f_stn_02\"}]"));
			Galvarex.Game.CGameWork.m_PlayerData.m_GameStones = 30;
			Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones = 7;

			Assert.Equal(30, DItemReward.GetData("r_free").GetCurrentPossession());
			Assert.Equal(7, DItemReward.GetData("r_paid").GetCurrentPossession());
		}

		private static string Banner(string i_ID, DateTime i_Start, DateTime i_End, string i_Tz, string i_Weekly)
		{
			return "{\"id\":\"" + i_ID + "\",\"disp_sd\":\"" + i_Start.ToString("yyyy-MM-dd HH:mm:ss")
				+ "\",\"disp_ed\":\"" + i_End.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"disp_tz\":\"" + i_Tz
				+ "\",\"disp_weekly\":\"" + i_Weekly + "\"}";
		}

		[Fact]
		public void HomeBannerShowsOnlyInsideItsPeriodHoursAndWeekday()
		{
			DateTime now = DateTime.Now;
			string today = now.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
			string otherDay = now.AddDays(1).DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
			string otherHours = now.Hour < 12 ? "13:00:00-14:00:00" : "01:00:00-02:00:00";
			string json = "[" + string.Join(",",
				Banner("open", now.AddDays(-1), now.AddDays(1), "", "all"),
				Banner("ended", now.AddDays(-2), now.AddHours(-1), "", "all"),
				Banner("not_yet", now.AddHours(1), now.AddDays(2), "", "all"),
				Banner("today", now.AddDays(-1), now.AddDays(1), "", today),
				Banner("other_day", now.AddDays(-1), now.AddDays(1), "", otherDay),
				Banner("all_hours", now.AddDays(-1), now.AddDays(1), "00:00:00-23:59:59", "all"),
				Banner("other_hours", now.AddDays(-1), now.AddDays(1), otherHours, "all"),
				// From the next hour round midnight to the end of this one: now lies after midnight.
				Banner("past_midnight", now.AddDays(-1), now.AddDays(1), $"{(now.Hour + 1) % 24:00}:00:00-{now.Hour:00}:59:59", "all")) + "]";
			CMasterData.ReLoad("home_banner.json", CSecurity.Encry(json));

			Assert.True(DHomeBanner.GetData("open").IsEnable());
			Assert.False(DHomeBanner.GetData("ended").IsEnable());
			Assert.False(DHomeBanner.GetData("not_yet").IsEnable());
			Assert.True(DHomeBanner.GetData("today").IsEnable());
			Assert.False(DHomeBanner.GetData("other_day").IsEnable());
			Assert.True(DHomeBanner.GetData("all_hours").IsEnable());
			Assert.False(DHomeBanner.GetData("other_hours").IsEnable());
			Assert.Equal(6, DHomeBanner.GetData("other_hours").m_iIndex);
			Assert.True(DHomeBanner.GetData("past_midnight").IsEnable());
			Assert.Null(DHomeBanner.GetData("none"));
		}
	}
}
