using System.Linq;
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
		public void BackRowAllySkillTargetsTheBackAlly()
		{
			BattleFixture.Start(i_BackAlly: true);
			var ally = Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit()[0];
			var back = Galvarex.Unit.CUnitManager.m_Instance.GetTmpBackUnit().Single(x => x != null);
			var skill = new Galvarex.Battle.Skill.CActiveSkillParam(new[] { BattleFixture.BackHpUpSkill }, "", ally, 1, new[] { 0 },
				Galvarex.Game.CGameVoice.Category.active_skill_1);

			CBattleUI.m_Instance.CreateTargetSelectWindow(skill);
			for (int i = 0; i < 10; i++)
			{
				Engine.Frame();
			}

			// The one back-row ally is the only candidate, so it is chosen without a tap.
			Assert.Same(back, skill.m_TmpSingleTarget[Galvarex.MD.DSkillDefine.TARGET_SINGLE_BACK_ALLY]);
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
