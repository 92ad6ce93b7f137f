using Galvarex.Battle;
using Galvarex.Battle.Result;
using Galvarex.Game;
using Galvarex.Network;
using UnityEngine;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestTest
	{
		/// <summary>
		/// A battle quest from the quest start to the result: AP taken, the battle won by the
		/// player's attacks, the quest end answered with exp, coins and the slime's drop, the friend
		/// points the support list shows for the staff helper taken, and the quest its clear unlocks
		/// opened on the list.
		/// </summary>
		[Fact]
		public void BattleQuestWonGivesExpAndDropsAndUnlocksTheNextQuest()
		{
			using var f = new QuestFixture();
			Assert.Equal(CQuestList.Type.Open, CQuestList.GetType(CQuestList.Category.Quest, BattleQuest));
			Assert.Equal(CQuestList.Type.Disp, CQuestList.GetType(CQuestList.Category.Quest, NextQuest));
			int apBefore = CGameWork.m_PlayerData.m_Ap;

			Assert.True(f.Request(CNetworkRequest.ReqApiSupportList(new[] { "gst_gate_rena" }, null)));
			var battle = f.StartBattle(BattleQuest, "qb_01_01_01", 0);
			Assert.Equal(apBefore - 10, CGameWork.m_PlayerData.m_Ap);
			f.Fight(battle);
			Assert.Equal(CWinCondition.BattleCondition.Win, battle.m_WinCondition.m_NowCondition);
			RunUntil(() => BattleResult.IsSaveFileExist());

			Assert.Equal(60, f.Account.RankExp);
			Assert.Equal(1, f.Account.Item("it_herb"));
			Assert.Equal(1, f.Account.Item("it_skip_ticket"));   // the first clear's reward
			Assert.Equal(5, f.Account.FriendPoints);   // fp_gain_guest
			Assert.True(f.Request(CNetworkRequest.ReqApiQuestList(false)));
			Assert.Equal(CQuestList.Type.Clear, CQuestList.GetType(CQuestList.Category.Quest, BattleQuest));
			Assert.Equal(CQuestList.Type.Open, CQuestList.GetType(CQuestList.Category.Quest, NextQuest));
		}

		/// <summary>A clear that brings a character to intimacy 2: the result's level-up reads the level and its reward (the
		/// character's int_reward_table) from the clear's answer, and the reward is granted.</summary>
		[Fact]
		public void AClearReachingAnIntimacyLevelGivesItsReward()
		{
			using var f = new QuestFixture();
			foreach (var c in f.Account.Characters.Values)
			{
				c["int_exp"] = 15;   // 5 short of level 2
				c["ps"] ??= new System.Text.Json.Nodes.JsonArray();   // the passive list a full record holds (the fixture's party has none)
			}
			f.ClearWithoutBattle(BattleQuest, "qb_01_01_01");

			var result = new Characters.Parameter();
			result.Init(BattleResult.LoadFileToJsonNode());
			var ups = result.mCharacterIntimacies.FindAll(c => c.mPreviousLevel == 1 && c.mCurrentLevel == 2);
			Assert.NotEmpty(ups);
			Assert.All(ups, c => Assert.Equal("home_item_exp_s", Assert.Single(Assert.Single(c.mIntimacyReward)).Item1.m_sItemID));
			Assert.Equal(ups.Count, f.Account.Item("home_item_exp_s"));
		}

		/// <summary>Skip tickets on a cleared quest: n clears' rewards, n tickets and n times the AP spent; none without tickets.</summary>
		[Fact]
		public void SkipTicketsGiveTheRewardsOfNClears()
		{
			using var f = new QuestFixture();
			f.ClearWithoutBattle(BattleQuest, "qb_01_01_01");
			long exp = f.Account.RankExp;
			int ap = f.Account.Ap;
			f.Account.AddItem("it_skip_ticket", 1);   // two now, with the first clear's

			Assert.True(f.Request(CNetworkRequest.ReqApiQuestSkip(2, Group, World, Stage, BattleQuest, "qb_01_01_01")));
			Assert.Equal(0, f.Account.Item("it_skip_ticket"));
			Assert.Equal(exp + 2 * 60, f.Account.RankExp);
			Assert.Equal(ap - 20, f.Account.Ap);
			Assert.Equal(3, f.Account.Item("it_herb"));
			Assert.False(f.Request(CNetworkRequest.ReqApiQuestSkip(1, Group, World, Stage, BattleQuest, "qb_01_01_01")));
		}

		/// <summary>AP recovery with an AP item (the AP recovery dialog's request): its AP given back, the item spent.</summary>
		[Fact]
		public void AnApItemGivesItsApBack()
		{
			using var f = new QuestFixture();
			f.ClearWithoutBattle(BattleQuest, "qb_01_01_01");   // 10 AP spent
			f.Account.AddItem("it_ap_potion", 1);
			int ap = f.Account.Ap;
			var item = new CNetworkRequest.CItemCureParam { m_strItemID = "it_ap_potion", m_Count = 1 };

			Assert.True(f.Request(CNetworkRequest.ReqApiItemCure(0, new System.Collections.Generic.List<CNetworkRequest.CItemCureParam> { item })));
			Assert.Equal(ap + 30, CGameWork.m_PlayerData.m_Ap);
			Assert.Equal(0, f.Account.Item("it_ap_potion"));
		}

		/// <summary>The support list of a battle that names a staff helper: the helper comes first, as kind admin, under the id the battle names.</summary>
		[Fact]
		public void TheBattlesStaffHelperIsOfferedAsSupport()
		{
			using var f = new QuestFixture();
			Assert.True(f.Request(CNetworkRequest.ReqApiSupportList(new[] { "gst_gate_rena" }, null)));
			Assert.Equal("admin", CSupportGuestUsers.m_ListParam[0].m_Kind);
			Assert.Equal("gst_gate_rena", CSupportGuestUsers.m_ListParam[0].m_All.m_Character.m_PossessionID);
			Assert.NotNull(CSupportGuestUsers.m_ListParam[0].m_All.m_Character.m_SSkill);
		}

		/// <summary>Too little AP: the quest start is refused and nothing is spent.</summary>
		[Fact]
		public void QuestStartWithTooLittleApIsRefused()
		{
			using var f = new QuestFixture();
			f.Account.Ap = 5;
			Pick(BattleQuest, "qb_01_01_01");
			Assert.False(f.Request(CNetworkRequest.ReqApiQuestStart(0, -1)));
			Assert.Null(f.Account.Run);
			Assert.Equal(5, f.Account.Ap);
		}

		/// <summary>A result gauge given no segments (nothing gained) stops at once, as a finished one.</summary>
		[Fact]
		public void AResultGaugeWithNoSegmentsStops()
		{
			Engine.Reset();
			var bar = new GameObject("gauge").AddComponent<LevelUpProgressBar>();
			bar.SetMaxIcon(new GameObject("max").transform);
			bar.Init(new System.Collections.Generic.List<LeveledProgress>(), 0.5f, null);

			Engine.Frame();
			Engine.Frame();

			Assert.False(bar.mIsMoving);
		}
	}
}
