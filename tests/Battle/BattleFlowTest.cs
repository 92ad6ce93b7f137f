using Galvarex.Battle;
using Galvarex.Battle.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Galvarex.Tests.Battle
{
	[Collection("Engine")]
	public class BattleFlowTest
	{
		/// <summary>
		/// Runs the battle's turns: at each command phase the player taps the all-attack button
		/// (a normal attack from each front ally), then the actions, the enemy phase and the
		/// next turn run, until the battle ends.
		/// </summary>
		private static void Fight(CBattle i_Battle)
		{
			for (int i = 0; i < 3000 && !(i_Battle.m_PvESequence.m_State is BattleEndState); i++)
			{
				if (i_Battle.m_PvESequence.m_State is PlayerCommandState)
				{
					HostInput.Click(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject);
				}
				Engine.Frame();
			}
			Assert.True(i_Battle.m_PvESequence.m_State is BattleEndState,
				(i_Battle.m_PvESequence.m_State?.GetType().Name ?? "no state") + "\n" + string.Join("\n", BattleFixture.Log));
		}

		[Fact]
		public void NormalAttacksEachTurnClearTheWave()
		{
			var battle = BattleFixture.Start();

			Fight(battle);

			Assert.Equal(CWinCondition.BattleCondition.Win, battle.m_WinCondition.m_NowCondition);
			Assert.Empty(Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);
		}

		[Fact]
		public void EnemiesThatOutmatchThePartyDefeatIt()
		{
			var battle = BattleFixture.Start(100000);

			Fight(battle);

			Assert.Equal(CWinCondition.BattleCondition.Lose, battle.m_WinCondition.m_NowCondition);
			Assert.All(Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit(), x => Assert.True(x == null || x.m_Param.IsDead()));
		}
	}
}
