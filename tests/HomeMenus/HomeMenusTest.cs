/*
 * Drives Home's menus end to end: each test builds a request with CNetworkRequest, sends it
 * through a GrowthSession with s.Run (expected to return an empty string) or s.Refused (which
 * returns the error code), then checks both the server's Account record and the static fields of
 * the game classes that took the answer. s.ToGame is called before reading game-side item counts
 * or player data, so those values come from what the server now holds. OtherPlayer adds a second
 * account through raw HTTP, giving friend and support flows a counterpart. The "Engine" collection
 * keeps these tests from running in parallel, since they share engine statics.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.Network;
using Galvarex.Tests.Growth;
using Galvarex.Tests.Start;
using GameServer;
using Xunit;

namespace Galvarex.Tests.HomeMenus
{
	/// <summary>
	/// Home's menus against the server stand-in, through the game's own requests and the classes they hand their
	/// answers to (CPresentBox, CMission, CSerialCodeReceive, CFriendList, CHomeSupportSet, CInformation, the
	/// libraries): a player signed in as the title does (GrowthSession).
	/// </summary>
	[Collection("Engine")]
	public class HomeMenusTest
	{
		/// <summary>
		/// Item ids read through s.GameItem. Per the asserts below, the first login present gives 2
		/// of Ap and the second gives 3 of Exp.
		/// </summary>
		const string Ap = "home_item_ap_s", Exp = "home_item_exp_s";

		/// <summary>Another player of the same stand-in, signed up from another device (its own HTTP calls).</summary>
		sealed class OtherPlayer
		{
			/// <summary>
			/// Each OtherPlayer has its own client, apart from the session's, so its calls carry
			/// only its own token.
			/// </summary>
			readonly HttpClient m_Http = new HttpClient();
			readonly string m_Url;
			/// <summary>
			/// Null until the access-token reply arrives, so the register call goes out with no
			/// Authorization header.
			/// </summary>
			string m_Token;
			public readonly Account Account;

			/// <summary>
			/// The order matters: register yields the device id, access_token needs that id, and
			/// signup needs the token that Post then attaches.
			/// </summary>
			public OtherPlayer(StandInServer server)
			{
				m_Url = server.Url;
				string device = Post("/das/register", new JsonObject())["device_id"].ToString();
				m_Token = Post("/das/access_token", new JsonObject { ["device_id"] = device })["access_token"].ToString();
				Post("/api/player/signup", new JsonObject());
				// Takes the last account in server.Accounts, so this relies on the signup just
				// made being the newest one.
				Account = server.Accounts[server.Accounts.Count - 1];
			}

			public JsonObject Post(string path, JsonObject body)
			{
				var req = new HttpRequestMessage(HttpMethod.Post, m_Url + path) { Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json") };
				// The token is sent under the "das" scheme that the server's routes read.
				if (m_Token != null) req.Headers.TryAddWithoutValidation("Authorization", "das " + m_Token);
				// The call is synchronous and blocks on the body; a reply that is not a JSON
				// object comes back as null.
				var res = m_Http.Send(req);
				return JsonNode.Parse(res.Content.ReadAsStringAsync().Result) as JsonObject;
			}
		}

		[Fact]
		public void PresentsReceivedOneThenAllReachThePossessionsAndLeaveTheBox()
		{
			using var s = new GrowthSession();
			s.Account.LoginTotalDays = 2;   // two days logged in: the total-login presents of day 1 and day 2
			// Fills Account.Presents with one present for each login day counted above.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentList()));
			Assert.Equal(2, s.Account.Presents.Count);
			// Kept so the same possession id can be sent again after it has been received.
			string first = s.Account.Presents[0]["possession_id"].ToString();

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentReceive(first)));
			s.ToGame();
			// The first present alone gave 2 Ap and no Exp.
			Assert.Equal(2, s.GameItem(Ap));
			Assert.Equal(0, s.GameItem(Exp));

			// Once the first present is taken, index 0 holds the remaining one.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentReceive(s.Account.Presents[0]["possession_id"].ToString())));
			// a present already received gives nothing again
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentReceive(first)));
			s.ToGame();
			// Ap stays at 2 and Exp reaches 3, so the repeated receive added nothing; both
			// presents moved from the box into history.
			Assert.Equal(2, s.GameItem(Ap));
			Assert.Equal(3, s.GameItem(Exp));
			Assert.Empty(s.Account.Presents);
			Assert.Equal(2, s.Account.PresentHistory.Count);
		}

		[Fact]
		public void MissionsClearedAreReceivedOnceTheOthersRefused()
		{
			using var s = new GrowthSession();
			// A single login day yields one present; receiving it also clears the present mission
			// listed next.
			s.Account.LoginTotalDays = 1;
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentList()));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPresentReceive(s.Account.Presents[0]["possession_id"].ToString())));
			// The mission list is requested before receiving, as the screen does.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiMissionList()));

			// both cleared missions at once, as the screen's "take all" sends them
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiMissionReceive("mg-home_mis_beginner", "m-home_mis_login_1", "m-home_mis_present_1")));
			s.ToGame();
			Assert.Equal(1, s.GameItem(Exp));
			// The missions add 1 Exp and 1 Ap on top of the present's 2 Ap.
			Assert.Equal(2 + 1, s.GameItem(Ap));

			// not cleared (rank 5), and received already: refused with the game's dialog
			Assert.Equal("GHR.MISSION.NOT_RECEIVABLE", s.Refused(CNetworkRequest.ReqApiMissionReceive("mg-home_mis_beginner", "m-home_mis_rank_5")));
			Assert.Equal("GHR.MISSION.NOT_RECEIVABLE", s.Refused(CNetworkRequest.ReqApiMissionReceive("mg-home_mis_beginner", "m-home_mis_login_1")));
			s.ToGame();
			// Exp is still 1, so neither refused receive granted anything.
			Assert.Equal(1, s.GameItem(Exp));
		}

		[Fact]
		public void SerialCodeGivesItsRewardOnce_UnknownAndSecondUseRefused()
		{
			using var s = new GrowthSession();
			// A refused serial code still returns empty from s.Run; the outcome is read from
			// CSerialCodeReceive.m_Status and m_RewardList instead.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSerialCodeReceive("GALVAREXWELCOME1")));
			Assert.Equal("OK", CSerialCodeReceive.m_Status);
			Assert.Equal(2, CSerialCodeReceive.m_RewardList.Count);
			Assert.Equal(2, s.Account.Presents.Count);   // the rewards wait in the present box
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSerialCodeListGet()));
			// After the code is used, the serial-code list marks it as received.
			Assert.True(CSerialCodeList.m_GroupList[0].m_Detail[0].m_bReceiveFlag);

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSerialCodeReceive("GALVAREXWELCOME1")));
			Assert.Equal("ERROR", CSerialCodeReceive.m_Status);
			Assert.Empty(CSerialCodeReceive.m_RewardList);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSerialCodeReceive("AAAABBBBCCCCDDDD")));
			Assert.Equal("ERROR", CSerialCodeReceive.m_Status);
			// The box still holds 2, so neither refused code added a present.
			Assert.Equal(2, s.Account.Presents.Count);
		}

		[Fact]
		public void ProfileNameAndCommentAreKept()
		{
			using var s = new GrowthSession();
			// The arguments are name, a numeric field, comment and a date string, in that order.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPlayerSets("Bob", 1, "hello", "2000-01-01 00:00:00")));
			Assert.Equal("Bob", CGameWork.m_PlayerData.m_Name);
			// The local name is cleared so the next check proves ToGame brings it back from the
			// server.
			CGameWork.m_PlayerData.m_Name = "";
			s.ToGame();
			Assert.Equal("Bob", CGameWork.m_PlayerData.m_Name);
			Assert.Equal("hello", CGameWork.m_PlayerData.m_Message);
		}

		[Fact]
		public void FriendRequestFromAnotherPlayerIsAccepted_RefusedTwice()
		{
			using var s = new GrowthSession();
			var other = new OtherPlayer(s.Server);
			// The search comes before the request, as the screen sends them.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFriendSearch(other.Account.ShortId)));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFriendRequest(other.Account.ShortId)));
			Assert.Equal("GHR.FRIEND.ALREADY_REQUESTED", s.Refused(CNetworkRequest.ReqApiFriendRequest(other.Account.ShortId)));

			// the other player sees the request and accepts it
			JsonObject list = other.Post("/api/friend/list", new JsonObject());
			// The other player's pending requests list the session player by short id.
			Assert.Equal(s.Account.ShortId, (long)list["requests"][0]["short_id"]);
			// Accepting takes the requester's short id as player_id; the reply carries the updated
			// friends list.
			list = other.Post("/api/friend/accept", new JsonObject { ["player_id"] = s.Account.ShortId });
			Assert.Equal("friend", list["friends"][0]["kind"].ToString());

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFriendList()));
			// With the request accepted, no friend badge remains.
			Assert.Equal(0, CHome.m_BadgeFriend);
			Assert.Contains(other.Account.ShortId, s.Account.Friends);
			// A request to someone already a friend is refused with a different code than a
			// repeated request.
			Assert.Equal("GHR.FRIEND.ALREADY_FRIEND", s.Refused(CNetworkRequest.ReqApiFriendRequest(other.Account.ShortId)));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFriendRelease(other.Account.ShortId)));
			// Releasing from this side also clears the link in the other player's account.
			Assert.Empty(other.Account.Friends);
		}

		[Fact]
		public void SupportSetIsKeptAndOfferedToOthers()
		{
			using var s = new GrowthSession();
			s.ToGame();   // the heroine held from sign-up, as the title's start has it: the default set leaves her out
			// The character is added on the server; the following ToGame brings it into the game
			// so the sets can refer to it.
			JsonObject chara = s.AddCharacter("chr901");
			s.ToGame();
			// Created after the character is set, so this is a separate account that sees the
			// session player's support.
			var other = new OtherPlayer(s.Server);

			// the screen's sets, as CHomeSupportSet.SceneSetting makes them, filled from /api/support/gets
			CHomeSupportSet.m_SendParty = new CHomeSupportSet.CParty[3];
			// The /api/support/gets answer is written into these objects, so three sets of ten
			// slots must exist before the request.
			for (int i = 0; i < 3; i++) {
				CHomeSupportSet.m_SendParty[i] = new CHomeSupportSet.CParty();
				for (int j = 0; j < 10; j++) CHomeSupportSet.m_SendParty[i].m_Formation[j] = new CHomeSupportSet.CParty.CFormation();
			}
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSupportGets()));
			// The default set places the added character in set 0's first slot.
			Assert.Equal(chara["possession_id"].ToString(), CHomeSupportSet.m_SendParty[0].m_Formation[0].m_Person.m_Chara.m_PossessionID);

			// set 2 named and chosen, the character in the braver slot
			CHomeSupportSet.m_Party = CHomeSupportSet.m_SendParty;
			CHomeSupportSet.m_PartyNo = 1;
			CHomeSupportSet.m_Party[1].m_Name = "Alpha";
			// Slot index 1 is the braver slot, the second in the frame order used below.
			CHomeSupportSet.m_Party[1].m_Formation[1].m_Person.m_Chara = CHomeSupportSet.m_Party[0].m_Formation[0].m_Person.m_Chara;
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSupportSets()));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSupportGets()));
			// After the reload, both the chosen set index and its name come back from the server.
			Assert.Equal(1, CHomeSupportSet.m_SendPartyNo);
			Assert.Equal("Alpha", CHomeSupportSet.m_SendParty[1].m_Name);

			JsonObject offered = other.Post("/api/support/list", new JsonObject());
			// The other player's list offers the session player's chosen set, whose braver slot
			// holds chr901.
			JsonNode braver = offered["support"][0]["characters"]["braver"]["character"];
			Assert.Equal("chr901", braver["character_id"].ToString());
		}

		[Fact]
		public void TheHeroineHeldFromSignUpStandsInASupportFrame()
		{
			using var s = new GrowthSession();
			s.ToGame();   // the heroine held from sign-up
			string heroine = null;
			// The heroine is found by a nonzero heroine flag; heroine stays null if none is held.
			foreach (var c in s.Account.Characters) if (c.Value["heroine"].GetValue<int>() != 0) heroine = c.Key;
			// her in the first set's braver slot, as the screen's set sends it
			var slots = new JsonObject();
			// Ten slot names in frame order; only braver gets the heroine, and every other
			// character and fragment is empty.
			foreach (string slot in new[] { "all", "braver", "shooter", "penetrator", "mystic", "strider", "crusher", "trickstar", "ignite", "extend" })
				slots[slot] = new JsonObject { ["character"] = slot == "braver" ? heroine : "", ["fragment"] = "" };
			// The deck is written straight into the account, without going through
			// ReqApiSupportSets.
			s.Account.SupportDecks = new JsonArray(new JsonObject { ["index"] = 0, ["name"] = "", ["deck"] = slots });

			// the screen's sets filled from /api/support/gets, as CHomeSupportSet.SceneSetting has them before it opens
			CHomeSupportSet.m_SendType = CHomeSupportSet.Type.Formation;
			CHomeSupportSet.m_SendPriority = 1000;
			CHomeSupportSet.m_SendSupportPartyMax = 3;
			CHomeSupportSet.m_SendParty = new CHomeSupportSet.CParty[3];
			for (int i = 0; i < 3; i++) {
				CHomeSupportSet.m_SendParty[i] = new CHomeSupportSet.CParty();
				for (int j = 0; j < 10; j++) CHomeSupportSet.m_SendParty[i].m_Formation[j] = new CHomeSupportSet.CParty.CFormation();
			}
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSupportGets()));
			s.Open("HomeSupportSet", typeof(CHomeSupportSet));
			// Fails if the scene logged anything, and shows the logged lines in the message.
			Assert.True(s.Log.Count == 0, string.Join("\n", s.Log));
			// The heroine's level shows in the skill-level label of her frame.
			Assert.Equal("Lv.1", s.Text("HomeSupportSet/m_SafeArea/Object_Support_Set/Support_Set/SupportPanel/Support_Arrangement00/Organization/Frame02/Frame_Chara/Status_Character/Area_Skill_Lv/Text_Lv_Sp/Text_Lv"));
		}

		[Fact]
		public void NoticesListedAndRead_UnknownRefused()
		{
			using var s = new GrowthSession();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiInfoList()));
			// The server lists two notices.
			Assert.Equal(2, CInformation.m_Response["info_list"].Count);
			string id = CInformation.m_Response["info_list"][0]["id"].GetString();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiInfoRead(id)));
			// Reading a notice records its id in the account's InfoRead.
			Assert.Contains(id, s.Account.InfoRead);
			Assert.Equal("GHR.INFO.NOT_FOUND", s.Refused(CNetworkRequest.ReqApiInfoRead("no_such_notice")));
		}

		[Fact]
		public void HomeTopTipsForTheTimingAndRank()
		{
			using var s = new GrowthSession();
			// The "login" timing gives a single tip titled Presents, while "dl" gives none.
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiTipsGet("login")));
			Assert.Equal("Presents", Assert.Single(CTips.m_DataList).m_Title);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiTipsGet("dl")));
			Assert.Empty(CTips.m_DataList);
		}

		[Fact]
		public void LibraryShowsWhatThePlayerHolds()
		{
			using var s = new GrowthSession();
			// Adds a master-data row for chr901, so the character library has a book entry to
			// report on.
			s.Server.Master.Rows("character_book_registration.json").Add(JsonNode.Parse("{\"id\":\"book_chr901\",\"book_disp_date\":\"\",\"book_rel_battle_id\":\"\",\"book_rel_character_id\":\"chr901\"}"));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiBookCharacter()));
			// Not yet held, so the entry is Disable; once held, it becomes Enable.
			Assert.Equal(CLibraryBase.ContentState.Disable, LibraryState("book_chr901"));
			s.AddCharacter("chr901");
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiBookCharacter()));
			Assert.Equal(CLibraryBase.ContentState.Enable, LibraryState("book_chr901"));
			// a held character's icon in the library (sorted by ID) shows the number of its book id
			var held = s.AddCharacter("chr_gc03a");
			s.ToGame();
			// Sorted by ID, an icon's label is "ID" followed by the number of its book entry.
			Assert.Equal("ID 2", CSortDialog.GetUIString(CSortDialog.Method.ID, CCharacters.Get_ByPossID((string)held["possession_id"])));
			// the heroine's icon, and a fragment's (the tutorial gacha's), so too
			Assert.Equal("ID 1", CSortDialog.GetUIString(CSortDialog.Method.ID, CCharacters.GetHeroine()));
			Assert.Equal("ID 3", CSortDialog.GetUIString(CSortDialog.Method.ID, CFragmentLibrary.CreateFragmentParam("fra030007")));
		}

		[Fact]
		public void OpusLibraryListsAWorkOnceItsFragmentIsHeld()
		{
			using var s = new GrowthSession();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiBookOpus()));
			// No fragment is held yet, so the list of works is empty.
			Assert.Empty(ProductLibrary());
			s.AddFragment("fra_gc03");
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiBookOpus()));
			// Holding the fragment brings in exactly one work, whose id is "1".
			Assert.Equal("1", Assert.Single(ProductLibrary()).mData.m_sID);
		}

		[Fact]
		public void GameSettingsVolumeStepsShowTheirNumberAndTheDialogsCancelIsHeard()
		{
			// Unlike the other tests, this one runs the whole game from a fresh root: sign up,
			// close the login bonus, then Menu and Settings.
			using var server = new StandInServer();
			using var run = new GameRun(GameRun.NewRoot(), server);
			run.SignUp("Vol");
			run.CloseLoginBonus();
			run.Click("Home/m_MenuBtnCanvasTrans/SafeArea/Btn_Menu");
			run.Click("Home/m_MenuCanvasTrans/SafeArea/Window_Menu/MenuBtn/Btn_Setting");
			const string bgm = "GameSetting/m_Canvas/Object_Game_Setting/Base/Game_Setting/GameSetting_Tab_Sound/Bgm/";
			// The slider is set directly to 10; each minus click lowers it by one, so two clicks
			// show 8.
			run.WaitFor(bgm + "Slider").GetComponent<UnityEngine.UI.Slider>().value = 10;
			run.Click(bgm + "Btn_tuning_minus");
			run.Click(bgm + "Btn_tuning_minus");
			Assert.Equal("8", run.Text(bgm + "Slider/Handle Slide Area/Handle/Text_Value"));
			var started = new System.Collections.Generic.List<string>();
			// Records the name of every cue started while the reset dialog is handled.
			System.Action<string, long, float> onStart = (cue, length, volume) => started.Add(cue);
			CriAtomExPlayer.Started += onStart;
			// Reset opens a dialog, and its cancel button is expected to play SE_010001.
			run.Click("GameSetting/m_Canvas/Object_Game_Setting/Btn_Reset");
			run.Click("GameManager/Dialog/Dialog/window/Btn/button_cancel");
			// Unsubscribed before the assert, so the handler is removed even when the assert
			// fails.
			CriAtomExPlayer.Started -= onStart;
			Assert.Contains("SE_010001", started);
		}

		static System.Collections.Generic.List<ProductLibraryData> ProductLibrary()
		{
			// Reads the private static mMyLibrary that ReqApiBookOpus fills.
			var field = typeof(CProductLibrary).GetField("mMyLibrary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			return (System.Collections.Generic.List<ProductLibraryData>)field.GetValue(null);
		}

		static CLibraryBase.ContentState LibraryState(string id)
		{
			// Scans the private static mResponse filled by ReqApiBookCharacter; an id with no
			// entry is reported as Hide.
			var field = typeof(CCharacterLibrary).GetField("mResponse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			foreach (CLibraryResponse r in (System.Collections.IEnumerable)field.GetValue(null))
				if (r.mBookID == id) return r.mState;
			return CLibraryBase.ContentState.Hide;
		}
	}
}
