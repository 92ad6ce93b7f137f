using System;
using System.IO;
using System.Linq;
using GameServer;
using Xunit;

namespace Galvarex.Tests.Start
{
	/// <summary>The start's runs, as a player makes them in host/: sign-up, a second start, the cache clear, and
	/// the ID/password set in Home and used on a fresh data root.</summary>
	[Collection("Engine")]
	public class AccountStartTest
	{
		static int Count(StandInServer server, string path) { lock (server.Paths) return server.Paths.Count(p => p == path); }

		static void Cleanup(params string[] roots)
		{
			foreach (string r in roots) try { Directory.Delete(r, true); } catch (IOException) { }
		}

		/// <summary>A name of spaces only: the game's own check keeps it from being sent. A refused word in the name: the server's refusal shows in the game's dialog (its text from the app's
		/// own tables) and the name entry stays; a good name signs up, the tutorial is skipped (its characters
		/// given, in the first party), the master data and assets are downloaded, the day's login bonus is given and
		/// Home shows the new player's stones; the profile's comment change keeps the name; a party name's refused
		/// word is refused with PAR_420 and its dialog leaves Home as it is.</summary>
		[Fact]
		public void NewPlayer_RefusedNameThenSignedUp_ReachesHome()
		{
			using var server = new StandInServer();
			string root = GameRun.NewRoot();
			try {
				using (var run = new GameRun(root, server)) {
					run.Click(GameRun.StartButton);
					run.Click(GameRun.Terms + "Btn_Agreement/button_agreement");
					run.Click(GameRun.Terms + "Btn/button_ok");
					// only spaces: the game's own check keeps OK from sending it
					run.Type(GameRun.NameWindow + "Object/Window_HeroName/Input_Field", "\u3000 ");
					run.Click(GameRun.NameWindow + "Object/Window_HeroName/button_OK");
					Assert.Equal(0, Count(server, "/api/player/sets"));
					run.Type(GameRun.NameWindow + "Object/Window_HeroName/Input_Field", "my badword");
					run.Click(GameRun.NameWindow + "Object/Window_HeroName/button_OK");
					Assert.Equal("使用できない言葉が含まれています。", run.Text("GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details"));
					run.ClickDialog();   // level 8: OK, and the name entry stays
					Assert.Equal("", server.Accounts.Single().Name);

					run.Name("Alice");
					run.Until("LoginBonus");
					// the day's bonus: the page, then the reward, then Home
					run.Click("LoginBonus/mCanvasBase/TouchScreen");
					run.Frames(90);
					run.Click("LoginBonus/mCanvasBase/TouchScreen");
					const string reward = "LoginBonus/mCanvasDialog/SafeArea/Window_Dialog_Total_Bonus_Confirm/window/";
					Assert.Equal("×1", run.Text(reward + "Base/Scroll View/Viewport/Content/(row 0)/Base/Text_Reward_Name/Num_Count"));
					run.Click(reward + "Btn/button_ok");
					run.Until("HomeTop");
					Assert.Equal("300", run.Text("Home/m_PlayerCanvasTrans/SafeArea/Window_MyData/BillingStone/Text_BillingStone"));
					// the profile's comment change, as CPlayerProfile sends it: an empty name and sex -1 keep both
					Galvarex.Network.CNetworkRequest.ReqApiPlayerSets("", -1, "hello", "");
					run.Frames(30);
					Assert.Equal("Alice", Galvarex.Game.CGameWork.m_PlayerData.m_Name);
					// a party name's refused word: the code the party name window stays open for; its OK leaves the screen as
					// it is (level 2's OK would load Home again)
					Galvarex.Network.CNetworkRequest.ReqApiWordCheck("party", "my badword");
					run.Frames(10);
					Assert.Equal("PAR_420", Galvarex.Network.CNetworkRequest.errorCode);
					int loaded = run.Loaded.Count;
					run.ClickDialog();
					run.Frames(60);
					Assert.Equal(loaded, run.Loaded.Count);
					// the skip gave the characters the tutorial's battles lend, and the first party holds them (beside the heroine)
					Assert.Equal(2, Galvarex.Game.CGameWork.m_PartyData[0].m_Formation.Count(f => !string.IsNullOrEmpty(f.m_ChrPossID) && Galvarex.Game.CCharacters.Get_ByPossID(f.m_ChrPossID).m_Heroine == 0));
				}
				Account a = server.Accounts.Single();
				Assert.Equal("Alice", a.Name);
				Assert.True(a.Sex >= 0 && a.Message == "hello");
				Assert.Equal(new[] { "chr_gc03a", "chr_gc03b", "hrn_01" }, a.Characters.Values.Select(c => c["character_id"].ToString()).OrderBy(id => id));
				Assert.Contains("tutorial_dl_start", a.Tutorials);
				Assert.Equal(1, a.LoginTotalDays);
				Assert.Equal(1, a.Item("item_ap_potion"));
				Assert.True(Count(server, "/master/system_message.json") == 1 && Count(server, "/movie/opening.usm") == 1);
				// the downloaded tables are what the game reads now
				Assert.Equal(server.Master.Row("system_message.json", "id", "M0017_01")["message"].ToString(), Galvarex.MD.DSystemMessage.GetMessage("M0017_01"));
			}
			finally { Cleanup(root); }
		}

		/// <summary>The same data root again, with a new stand-in as a new host run starts one, reading the accounts
		/// the first kept (GALVAREX_SERVER_STATE): Title's start logs in to the account (no sign-up, no name) and goes
		/// to Home; the login bonus of the day was given already.</summary>
		[Fact]
		public void SecondStart_LogsInAndGoesHome()
		{
			string root = GameRun.NewRoot(), state = GameRun.NewRoot();
			string old = Environment.GetEnvironmentVariable("GALVAREX_SERVER_STATE");
			Environment.SetEnvironmentVariable("GALVAREX_SERVER_STATE", state);
			try {
				using (var first = new StandInServer())
				using (var run = new GameRun(root, first)) {
					run.SignUp("Bob");
					run.Until("LoginBonus");
				}
				using var server = new StandInServer();
				using (var run = new GameRun(root, server)) {
					run.Click(GameRun.StartButton);
					run.Until("HomeTop");
					Assert.DoesNotContain("LoginBonus", run.Loaded);
					Assert.Equal("Bob", Galvarex.Game.CGameWork.m_PlayerData.m_Name);
				}
				Assert.Single(server.Accounts);
				Assert.Equal(0, Count(server, "/api/player/signup"));
				Assert.Equal(1, Count(server, "/das/torvatra/v1/access_token"));
				Assert.Equal(0, Count(server, "/master/system_message.json"));
			}
			finally {
				Environment.SetEnvironmentVariable("GALVAREX_SERVER_STATE", old);
				Cleanup(root, state);
			}
		}

		/// <summary>A data root whose device the server doesn't know (its state lost): the token is refused, the
		/// game shows its authentication error and stays at Title.</summary>
		[Fact]
		public void UnknownDevice_IsRefusedAtTitle()
		{
			string root = GameRun.NewRoot();
			try {
				using (var first = new StandInServer())
				using (var run = new GameRun(root, first)) run.SignUp("Eve");
				using var server = new StandInServer();
				using (var run = new GameRun(root, server)) {
					run.Click(GameRun.StartButton);
					Assert.Contains("この端末のデータが見つかりません", run.Text("GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details"));
					run.Frames(300);
					Assert.DoesNotContain("Home", run.Loaded);
				}
				Assert.Empty(server.Accounts);
			}
			finally { Cleanup(root); }
		}

		/// <summary>Title's cache clear removes the downloaded data: the next start downloads the master data and the
		/// assets again.</summary>
		[Fact]
		public void CacheClear_DownloadsAgain()
		{
			using var server = new StandInServer();
			string root = GameRun.NewRoot();
			try {
				using (var run = new GameRun(root, server)) run.SignUp("Carol");
				using (var run = new GameRun(root, server)) {
					run.Click("Title/m_MainTrans/Title_Base/Title_Objects/Btn_CacheClear/CacheClear");
					run.Click("CacheClear/Window_Dialg_CacheClear/window/Btn/button_ok");
					run.Click("CacheClear/Window_Dialg_CacheClear_Complete/window/Btn/button_ok");
					run.Click(GameRun.StartButton);
					run.ClickDialog();
					run.Until("Download");
					run.Until("Home");
				}
				Assert.Equal(2, Count(server, "/master/system_message.json"));
				Assert.Equal(2, Count(server, "/assets/StandaloneWindows64/ui_title.arc"));
			}
			finally { Cleanup(root); }
		}

		/// <summary>Home's data link sets an ID/password; on a fresh data root, Title's recover refuses a wrong
		/// password, then brings the account back with the right one: the next start is that player's Home.</summary>
		[Fact]
		public void DeviceRegister_ThenRecoverOnAFreshDataRoot()
		{
			using var server = new StandInServer();
			string root = GameRun.NewRoot(), fresh = GameRun.NewRoot();
			const string dlg = "mCanvasDialog/SafeArea/";
			try {
				using (var run = new GameRun(root, server)) {
					run.SignUp("Dave");
					run.Until("LoginBonus");
				}
				using (var run = new GameRun(root, server)) {
					run.Click(GameRun.StartButton);
					run.Until("HomeTop");
					run.Frames(30);
					run.Click("Home/m_MenuBtnCanvasTrans/SafeArea/Btn_Menu");
					run.Click("Home/m_MenuCanvasTrans/SafeArea/Window_Menu/MenuBtn/Btn_DataLinkage");
					run.Click("DeviceRegister/" + dlg + "Window_Dialg_Cooperation/window/Btn/button_ok");
					run.Click("DeviceRegister/" + dlg + "Window_Select_Cooperation/window/Btn_Use_Password");
					run.Type("DeviceRegister/" + dlg + "Window_PasswordInput/window/Input_Field_1", "Secret123");
					run.Type("DeviceRegister/" + dlg + "Window_PasswordInput/window/Input_Field_2", "Secret123");
					run.Click("DeviceRegister/" + dlg + "Window_PasswordInput/window/Btn/button_setting");
					run.WaitFor("DeviceRegister/" + dlg + "Window_CoopPassword_Complete");
				}
				Account dave = server.Accounts.Single();
				Assert.Equal("Secret123", dave.Password);

				using (var run = new GameRun(fresh, server)) {
					run.Click(GameRun.StartButton);
					run.Click(GameRun.Terms + "Btn_Agreement/button_agreement");
					run.Click(GameRun.Terms + "Btn/button_recover");
					run.Click("DeviceRecover/" + dlg + "Window_Dialg_Cooperation/window/Btn/button_ok");
					run.Click("DeviceRecover/" + dlg + "Window_Select_Cooperation/window/Btn_Use_Password");
					run.Type("DeviceRecover/" + dlg + "Window_CodeInput/window/Input_Field_1", dave.ShortId.ToString("0000000000"));
					run.Type("DeviceRecover/" + dlg + "Window_CodeInput/window/Input_Field_2", "Wrong1234");
					run.Click("DeviceRecover/" + dlg + "Window_CodeInput/window/Btn/button_ok");
					Assert.Contains("間違っています", run.Text("GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details"));
					run.ClickDialog();
					run.Type("DeviceRecover/" + dlg + "Window_CodeInput/window/Input_Field_2", "Secret123");
					run.Click("DeviceRecover/" + dlg + "Window_CodeInput/window/Btn/button_ok");
					Assert.Equal("Dave", run.Text("DeviceRecover/" + dlg + "Window_Confirm_Cooperation_2/window/window_base/Text_HeroName/Text_HeroName_Name"));
					run.Click("DeviceRecover/" + dlg + "Window_Confirm_Cooperation_2/window/Btn/button_ok");
					run.Click("DeviceRecover/" + dlg + "Window_Cooperation_Complete/window/Btn/button_ok");
					run.Frames(60);
					run.Click(GameRun.StartButton);
					run.ClickDialog();
					run.Until("HomeTop");
					Assert.Equal(dave.ShortId, Galvarex.Game.CGameWork.m_PlayerData.m_PlayerShortID);
					Assert.Equal("Dave", Galvarex.Game.CGameWork.m_PlayerData.m_Name);
				}
				Assert.Equal(2, dave.Devices.Count);
			}
			finally { Cleanup(root, fresh); }
		}
	}
}
