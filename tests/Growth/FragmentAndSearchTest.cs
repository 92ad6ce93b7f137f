using Galvarex.Game;
using Galvarex.Home;
using Galvarex.Network;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Growth
{
	/// <summary>The fragment and search jobs through the game's own requests and response handlers, against the
	/// stand-in.</summary>
	[Collection("Engine")]
	public class FragmentAndSearchTest
	{
		[Fact]
		public void TheExchangeShopGivesANewPlayerFragments()
		{
			using var s = new GrowthSession();
			s.ToGame();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiShopList()));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiShopExec("nsh_exchange", "sp_fragment", 2)));
			Assert.Equal(2, s.Account.Fragments.Count);
			Assert.Equal(2, CFragments.m_ListParam.Count);
			Assert.Equal("fra_gc03", CFragments.m_ListParam[0].m_Data.m_sID);
			Assert.Equal(100000 - 1000, s.Account.Coins);
			Assert.Equal(0, CFragments.m_ListParam[0].m_PrtcFlag);   // the new-fragment lock off, the game's default

			// with Game Setting's new-fragment lock on, a fragment of a kind not held comes locked, one held does not
			CGameWork.m_OptionData.m_FragmentAutoLock = CGameOption.EFragLock.None;
			CGameWork.m_OptionData.m_bFirstFragmentLock = true;
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiOptionSet()));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiShopExec("nsh_exchange", "sp_fragment5", 2)));
			Assert.Equal(new[] { 1, 0 }, CFragments.m_ListParam.GetRange(2, 2).ConvertAll(f => f.m_PrtcFlag));
		}

		[Fact]
		public void FragmentEnhancementUsesUpItsMaterialsAndLevelsOnTheFragmentExpTable()
		{
			using var s = new GrowthSession();
			string target = (string)s.AddFragment("fra901")["possession_id"];
			string m1 = (string)s.AddFragment("fra901")["possession_id"];
			string m2 = (string)s.AddFragment("fra901", exp: 240)["possession_id"];   // level 3
			s.ToGame();
			// m1 equipped in the first party (the screen warns it will be lost)
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPartyGets()));
			CPartyData party = CGameWork.m_PartyData[0];
			party.m_Formation[2].m_FrgPossID = m1;
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPartySets(0, true, new CNetworkRequest.Party { m_No = 0, m_Name = party.m_Name, m_Formation = party.m_Formation })));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPartyGets()));
			Assert.Equal(m1, CGameWork.m_PartyData[0].m_Formation[2].m_FrgPossID);

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFragmentReinforce(target, new[] { m1, m2 })));
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiPartyGets()));
			Assert.Equal("", CGameWork.m_PartyData[0].m_Formation[2].m_FrgPossID);

			// 100 + (100 + 20 + 240) = 460 exp: level 3 (level 4 takes 480); release 0 + 1 + 1
			var after = CGameWork.m_FragmentReinforce.m_After;
			Assert.Equal(1, CGameWork.m_FragmentReinforce.m_Before.m_Lv);
			Assert.Equal(460, after.m_Exp);
			Assert.Equal(3, after.m_Lv);
			Assert.Equal(2, after.m_Release);
			Assert.Single(s.Account.Fragments);
			// cost from the same fragment above the target: (100 + 3 × 10) × 2
			Assert.Equal(100000 - 260, s.Account.Coins);
		}

		[Fact]
		public void AProtectedFragmentIsRefusedForSaleAndAnUnprotectedOneSells()
		{
			using var s = new GrowthSession();
			string kept = (string)s.AddFragment("fra901")["possession_id"];
			string sold = (string)s.AddFragment("fra901")["possession_id"];
			s.ToGame();

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFragmentProtect(new[] { kept }, new string[0])));
			Assert.Equal(1, CFragments.Get_ByPossID(kept).m_PrtcFlag);

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiFragmentSale(new[] { sold })));
			Assert.Equal(100000 + 500, s.Account.Coins);
			Assert.Equal(1, s.Account.Item("mat03030001"));

			string message;
			Assert.Equal("FRG_401", s.Refused(CNetworkRequest.ReqApiFragmentSale(new[] { kept }), out message));
			Assert.Equal("保護中のフラグメントは売却・素材にできません。", message);
			Assert.True(s.Account.Fragments.ContainsKey(kept));
		}

		[Fact]
		public void SearchIsReceivedOnlyOnceItsTimeHasPassed()
		{
			using var s = new GrowthSession();
			s.Server.Master.Row("search_setting.json", "id", "search_001")["time_req"] = "00:00:10";
			s.Server.Master.Row("search_setting.json", "id", "search_001")["int_rwd_min"] = 20;
			string pid = (string)s.AddCharacter("chr901")["possession_id"];
			s.ToGame();

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchList()));
			Assert.Equal(0, CSearch.m_lstSearchGroup[0].m_Status);
			Assert.Equal(1, CSearch.m_lstSearchGroup[0].m_lstSearch[1].m_Status);   // search_002 waits for rank 5

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchStart("search_gr_regular", "search_001", new[] { pid })));
			Assert.Equal(2, CSearch.m_lstSearchGroup[0].m_Status);
			Assert.Equal(new[] { "chr901" }, CSearch.m_lstSearchGroup[0].m_lstSearch[0].m_lstCharacterID);

			s.Wait(10);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchReceive("search_gr_regular", "search_001")));
			Assert.Equal(0, CSearch.m_lstSearchGroup[0].m_Status);
			// the group's four rewards at their min, and intimacy level 2's reward (the master's intimacy group, a Training
			// Tome (S)): 20 intimacy exp (int_rwd_min) and no minute of character exp for a 10-second search
			Assert.Equal(5, CSearch.m_lstReward.Count);
			Assert.Equal(100000 + 1000, s.Account.Coins);
			Assert.Equal(2, s.GameItem("mat02010001"));
			Assert.Equal(1, s.GameItem("home_item_exp_s"));   // the game adds the reward by its id, read as an item's
			Assert.Equal(1, CSearch.m_lstCharacterBefore[0].m_Intimacy);   // 0 exp: level 1 (the table's first entry, 0)
			Assert.Equal(2, CSearch.m_lstCharacterAfter[0].m_Intimacy);
			Assert.Equal(20, CCharacters.Get_ByPossID(pid).m_IntExp);
		}

		[Fact]
		public void ASearchRewardIsHeldAsTheItemItGrants()
		{
			using var s = new GrowthSession();
			s.Server.Master.Row("search_setting.json", "id", "search_001")["time_req"] = "00:00:10";
			// a reward whose id is not its item's: home_rwd_ap_s grants AP Potions (S)
			s.Server.Master.Row("item_reward_group.json", "id", "search_rwd_001")["rwd_table"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"rwd\":\"home_rwd_ap_s\",\"min\":2,\"max\":2,\"rate\":10000}]");
			Galvarex.MD.CMasterData.ReLoad("item_reward_group.json", SelbeDex.CSecurity.Encry(s.Server.Master.Rows("item_reward_group.json").ToJsonString()));
			string pid = (string)s.AddCharacter("chr901")["possession_id"];
			s.ToGame();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchStart("search_gr_regular", "search_001", new[] { pid })));
			s.Wait(10);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchReceive("search_gr_regular", "search_001")));
			Assert.Equal(2, s.GameItem("home_item_ap_s"));
		}

		[Fact]
		public void ReceivingBeforeTheEndIsRefusedAndTicketsShortenTheWait()
		{
			using var s = new GrowthSession();
			string pid = (string)s.AddCharacter("chr901")["possession_id"];
			s.Account.AddItem("mat10030001", 5);
			s.ToGame();

			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchStart("search_gr_regular", "search_001", new[] { pid })));
			Assert.Equal("SRC_401", s.Refused(CNetworkRequest.ReqApiSearchReceive("search_gr_regular", "search_001")));

			// the return dialog as the Search screen opens it: an hour left costs 2 tickets; the player takes the
			// ticket button and confirms
			Transform canvas = SelbeDex.CResource.LoadPrefab("Canvas.prefab", "Canvas", null, SelbeDex.UtDefine.EAssetBundleType.UI_Common).transform;
			GameObject ui = SelbeDex.CResource.LoadPrefab("Window_Dialog_Confirm_Return.prefab", "Window_Dialog_Confirm_Return", canvas, SelbeDex.UtDefine.EAssetBundleType.UI_Search);
			ui.SetActive(false);
			var confirm = ui.AddComponent<CSearchConfirmReturn>();
			confirm.Init(canvas, canvas);
			confirm.Open("search_gr_regular", "search_001", CSearch.m_lstSearchGroup[0].m_lstSearch[0].m_EndTime - CNetworkRequest.serverTime);
			Engine.RunFrames(2);
			Assert.Equal("×2", Program.Find("Canvas/Window_Dialog_Confirm_Return/window/Btn_Select/Btn_Continue_Item/Btn_Active/Base_Active/Icon/Text_Use").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.True(UnityEngine.EventSystems.HostInput.Click(Program.Find("Canvas/Window_Dialog_Confirm_Return/window/Btn_Select/Btn_Continue_Item")));
			s.Ok();
			s.Run(null);
			Assert.True(confirm.IsEnd() && !confirm.IsCancel());
			Assert.Equal(3, s.GameItem("mat10030001"));
			Assert.Equal(3, CSearch.m_lstSearchGroup[0].m_Status);
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchReceive("search_gr_regular", "search_001")));
			Assert.Equal(60, CSearch.m_lstCharacterAfter[0].m_Exp);
		}

		[Fact]
		public void TheReturnDialogOfAGroupWithOnlyAnEventTicketShowsThatTicketAlone()
		{
			using var s = new GrowthSession();
			s.Server.Master.Row("search_group.json", "id", "search_gr_regular")["event_ticket"] = "itm_ev_box_tix";
			Galvarex.MD.CMasterData.ReLoad("search_group.json", SelbeDex.CSecurity.Encry(s.Server.Master.Rows("search_group.json").ToJsonString()));
			s.Account.AddItem("itm_ev_box_tix", 3);
			s.ToGame();

			Transform canvas = SelbeDex.CResource.LoadPrefab("Canvas.prefab", "Canvas", null, SelbeDex.UtDefine.EAssetBundleType.UI_Common).transform;
			GameObject ui = SelbeDex.CResource.LoadPrefab("Window_Dialog_Confirm_Return.prefab", "Window_Dialog_Confirm_Return", canvas, SelbeDex.UtDefine.EAssetBundleType.UI_Search);
			ui.SetActive(false);
			var confirm = ui.AddComponent<CSearchConfirmReturn>();
			confirm.Init(canvas, canvas);
			confirm.Open("search_gr_regular", "search_001", System.TimeSpan.FromHours(1));
			Engine.RunFrames(2);
			const string rows = "Canvas/Window_Dialog_Confirm_Return/window/Possess_Item_Multiple/";
			Assert.Equal("3", Program.Find(rows + "Possess_Item_Event/Num_Possess").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Null(Program.Find(rows + "Possess_Item_Limit"));
		}

		[Fact]
		public void TheSearchScreenSendsAPartyOut()
		{
			using var s = new GrowthSession();
			var ch = s.AddCharacter("chr901");
			s.AddCharacter("hrn901", heroine: 1);   // the player's heroine, who speaks as the party leaves
			s.SkipTutorials();
			s.ToGame();
			s.Open("Search", typeof(CSearch), "Canvas", "Canvas_Dialog");
			const string info = "Canvas/SafeArea/Object_Search_Basic/Set_Search/Content_Left/Information/Base/";
			Assert.Equal("古書の森", s.Text(info + "Search_Place/Text_Place"));
			Assert.Equal("01:00:00", s.Text(info + "Search_Place/Time_Required/Text_Time"));
			// the player picks a character from the roster and starts
			const string right = "Canvas/SafeArea/Object_Search_Basic/Set_Search/Content_Right/";
			s.Click(right + "Scroll View_Select_Member/Viewport/Content/chr901/chr901");
			s.Click(info + "Btn_Start");
			s.Settle();
			Assert.Equal(new[] { (string)ch["possession_id"] }, s.Account.Searches["search_gr_regular"].Party);
			s.TapThrough(Object.FindObjectOfType<CSearchProduction>());   // the departure production waits for a tap
			// back on the screen: the party is out for the setting's time, the return button offered
			Assert.Equal("残り", s.Text(info + "Search_Place/Time_Required/Time_Limit"));
			Assert.Equal("00:59:59", s.Text(info + "Search_Place/Time_Required/Text_Time"));
			Assert.NotNull(Program.Find(info + "Btn_Return"));
			Assert.Null(Program.Find(info + "Btn_Start"));
			Assert.Equal(2, CSearch.m_lstSearchGroup[0].m_Status);
			// the group lets a search be shortened (sc_permit "available"), so the return button opens the return dialog
			s.Click(info + "Btn_Return");
			Assert.Equal("×10", s.Text("Canvas_Dialog/SafeArea/Window_Dialog_Confirm_Return/window/Btn_Select/Btn_Continue_Stone/Btn_Active/Base_Active/Icon/Text_Use"));
		}

		[Fact]
		public void ARewardIconShowsTheItemItHoldsAfterTheTabChanges()
		{
			using var s = new GrowthSession();
			// an event search whose rewards come in the other order than the regular search's (OP first, then the book)
			s.Server.Master.Rows("search_group.json").Add(System.Text.Json.Nodes.JsonNode.Parse("{\"id\":\"search_gr_event\",\"gr_type\":\"event\",\"search_sd\":\"\",\"search_ed\":\"\",\"sc_permit\":\"\",\"search_id_table\":[\"search_ev1\"],\"event_id\":\"\"}"));
			var ev = s.Server.Master.Row("search_setting.json", "id", "search_001").DeepClone().AsObject();
			ev["id"] = "search_ev1";
			ev["rwd_gr_id"] = "search_rwd_ev1";
			s.Server.Master.Rows("search_setting.json").Add(ev);
			s.Server.Master.Rows("item_reward_group.json").Add(System.Text.Json.Nodes.JsonNode.Parse("{\"id\":\"search_rwd_ev1\",\"rwd_table\":[{\"rwd\":\"mat02010001\",\"min\":1,\"max\":1,\"rate\":10000},{\"rwd\":\"mat01000001\",\"min\":1,\"max\":1,\"rate\":10000}]}"));
			foreach (string file in new[] { "search_group.json", "search_setting.json", "item_reward_group.json" })
				Galvarex.MD.CMasterData.ReLoad(file, SelbeDex.CSecurity.Encry(s.Server.Master.Rows(file).ToJsonString()));
			s.AddCharacter("chr901");
			s.SkipTutorials();
			s.ToGame();
			s.Open("Search", typeof(CSearch), "Canvas", "Canvas_Dialog");
			const string left = "Canvas/SafeArea/Object_Search_Basic/Set_Search/Content_Left/";
			s.Click(left + "Tab_Type_Category/Tab_Event");
			// the first reward slot now holds the book: a tap on it tells of the book
			GameObject slot = Program.Find(left + "Information/Base/Reward_Drop/Scroll View/Viewport/Content").transform.GetChild(0).Find("Image").gameObject;
			Obdanor.Feature.CButtonCtr.ClearMultiPush();
			Assert.True(UnityEngine.EventSystems.HostInput.Click(slot));
			Engine.RunFrames(2);
			CItemDetailWindow detail = Object.FindObjectOfType<CSearch>().m_ItemDetail;
			Assert.True(detail.gameObject.activeSelf);
			Assert.Equal("経験の書", detail.transform.Find("window/Text_Item_Name").GetComponent<TMPro.TMP_Text>().text);
		}

		[Fact]
		public void EachRewardRowOfTheResultTellsOfItsItem()
		{
			using var s = new GrowthSession();
			s.Server.Master.Row("search_setting.json", "id", "search_001")["time_req"] = "00:00:10";
			s.Server.Master.Row("search_setting.json", "id", "search_001")["int_rwd_min"] = 20;
			// two members who each reach intimacy level 2: its reward, a Training Tome (S), comes in two rows
			string p1 = (string)s.AddCharacter("chr901")["possession_id"];
			string p2 = (string)s.AddCharacter("chr901")["possession_id"];
			s.SkipTutorials();
			s.ToGame();
			Assert.Equal("", s.Run(CNetworkRequest.ReqApiSearchStart("search_gr_regular", "search_001", new[] { p1, p2 })));
			s.Wait(10);
			s.Open("Search", typeof(CSearch), "Canvas", "Canvas_Dialog");
			s.Click("Canvas/SafeArea/Object_Search_Basic/Set_Search/Content_Left/Information/Base/Btn_Result");
			s.Settle();
			s.TapThrough(Object.FindObjectOfType<CSearchProduction>());
			// the result's intimacy scenes tapped through, up to its OK button
			const string result = "Canvas/SafeArea/Object_Search_Act/Result_Object/";
			for (int i = 0; i < 60 && Program.Find(result + "Content_Right/Button_Ok") == null; i++) {
				UnityEngine.EventSystems.HostInput.Click(Program.Find("Canvas/SafeArea/Object_Search_Act"));
				Engine.RunFrames(60);
			}
			Assert.NotNull(Program.Find(result + "Content_Right/Button_Ok"));
			// the last row, the second tome: a tap on it tells of the tome
			Transform rows = Program.Find(result + "Content_Left/RewardConfirmation/Total/ItemList/Scroll View/Viewport/Content").transform;
			Assert.Equal(6, CSearch.m_lstReward.Count);
			Obdanor.Feature.CButtonCtr.ClearMultiPush();
			UnityEngine.EventSystems.HostInput.Click(rows.GetChild(5).Find("Image").gameObject);
			Engine.RunFrames(2);
			CItemDetailWindow detail = Object.FindObjectOfType<CSearch>().m_ItemDetail;
			Assert.True(detail.gameObject.activeSelf);
			Assert.Equal(Galvarex.MD.DItemSetting.GetData("home_item_exp_s").m_sName, detail.transform.Find("window/Text_Item_Name").GetComponent<TMPro.TMP_Text>().text);
		}
	}
}
