using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Battle
{
	[Collection("Engine")]
	public class BattleRulesTest
	{
		private static CAllyUnit FrontAlly(int i_No)
		{
			return CUnitManager.m_Instance.GetTmpFrontUnit()[i_No];
		}

		[Fact]
		public void UnitManagerBuildsTheFrontPartyAndTheEnemyWave()
		{
			BattleFixture.Start();

			var front = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null).ToList();
			Assert.Equal(2, front.Count);
			Assert.All(front, x => Assert.Equal(1000, x.m_Param.m_Hp));
			Assert.Equal(2, CUnitManager.m_Instance.m_FrontEnemyUnits.Count);
			Assert.All(CUnitManager.m_Instance.m_FrontEnemyUnits, x => Assert.Equal(500, x.m_Param.m_Hp));
		}

		[Fact]
		public void NormalAttackTakesHpByAttackOverAttackPlusDefence()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var cmd = new CNormalAttack(new CNormalAttackParam(ally.m_Param.m_NormalAttackID, ally));
			var target = cmd.GetTarget().Values.First().First();

			cmd.PreCalc();

			// 300 / (300 + 100) * 300 = 225, times the 0.90..1.05 roll of luck rank 10.
			long taken = 500 - target.m_Param.m_Hp;
			Assert.InRange(taken, 202, 236);
		}
	}
}
