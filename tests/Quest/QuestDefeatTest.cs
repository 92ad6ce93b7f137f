using Galvarex.Battle;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestDefeatTest
	{
		/// <summary>
		/// A battle lost: on the continue screen the player goes on with the continue item (spent on
		/// the server, the party stands again), then leaves the battle from its options screen with
		/// retire: the run ends with nothing gained and the AP spent stays spent.
		/// </summary>
		[Fact]
		public void LostBattleGoesOnWithTheItemThenIsRetiredFromTheOptions()
		{
			using var f = new QuestFixture();
			var battle = f.LoseBattle();   // the first quest's first clear gives the continue item
			long exp = f.Account.RankExp;
			int ap = f.Account.Ap;

			f.Tap("window/Btn/Btn_Continue_Item");
			f.Tap("Dialog/window/Btn/button_ok");
			RunUntil(() => battle.m_ItemContinueNum == 1 && !SelbeDex.CScene.IsExist("BtlContinue"));
			Assert.Equal(0, f.Account.Item("it_continue"));
			Assert.Equal(1, f.Account.Run.ItemContinues);
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);

			f.Tap("objct/OptionButton");
			f.Tap("Object/CorrelationDiagram/Diagram/Btn/Retire");
			f.Tap("Dialog/window/Btn/button_ok");
			RunUntil(() => battle == null || battle.m_Retire);
			Assert.Null(f.Account.Run);
			Assert.Equal(exp, f.Account.RankExp);
			Assert.Equal(ap, f.Account.Ap);
			Assert.Equal(1, f.Account.Item("it_herb"));   // the first quest's drop only
		}

		/// <summary>
		/// A battle lost with no continue item left: the item continue is refused and its OK leaves the
		/// player on the continue screen, which then goes on with stones: the screen counts paid, extra
		/// and game stones together; the server spends the free ones first (extra, then game), then
		/// paid ones (here the test's own grant), and the game takes the balances it answers.
		/// </summary>
		[Fact]
		public void LostBattleWithNoItemLeftGoesOnWithStonesSpendingFreeOnesFirst()
		{
			using var f = new QuestFixture();
			var battle = f.LoseBattle();
			f.Account.AddItem("it_continue", -1);
			f.Tap("window/Btn/Btn_Continue_Item");
			f.Tap("Dialog/window/Btn/button_ok");
			RunUntil(() => f.Active("Dialog/window/Btn/button_cancel") == null && f.Active("Dialog/window/Btn/button_ok") != null);
			f.Tap("Dialog/window/Btn/button_ok");   // the refusal's
			RunUntil(() => !Galvarex.Game.CDialogMgr.IsOpen());
			var player = Galvarex.Game.CGameWork.m_PlayerData;
			player.m_ExtraStones = f.Account.ExtraStones = 4;
			player.m_GameStones = f.Account.GameStones = 3;
			player.m_PaidStones = f.Account.PaidStones = 5;

			f.Tap("window/Btn/Btn_Continue_Stone");
			f.Tap("Dialog/window/Btn/button_ok");
			RunUntil(() => battle.m_StoneContinueNum == 1 && !SelbeDex.CScene.IsExist("BtlContinue"));
			Assert.Equal(1, f.Account.Run.StoneContinues);
			Assert.Equal((0, 0, 2), (f.Account.ExtraStones, f.Account.GameStones, f.Account.PaidStones));
			Assert.Equal((0, 0, 2), (player.m_ExtraStones, player.m_GameStones, player.m_PaidStones));
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
		}
	}
}
