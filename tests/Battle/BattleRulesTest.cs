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
			var prm = new CNormalAttackParam(ally.m_Param.m_NormalAttackID, ally);
			var cmd = new CNormalAttack(prm);
			// The marked enemy (the first front one) is the normal attack's target.
			var target = CTarget.m_MarkingUnit;

			cmd.PreCalc();

			var eff = prm.m_Effects[0].m_SkillEffect;
			Assert.True(false, $"targets={eff.GetTargets().Count} tid={eff.m_TargetID} mark={CTarget.m_MarkingUnit?.m_Param.m_Hp} res={cmd.GetTarget().Count} hp={target.m_Param.m_Hp} ally={ally.m_Param.m_PhyAtk} log=" + string.Join("\n", BattleFixture.Log.Where(x => !x.Contains("_SetCameraStatus")).Take(6)));
			// 300 / (300 + 100) * 300 = 225, times the 0.90..1.05 roll of luck rank 10.
			long taken = 500 - target.m_Param.m_Hp;
			Assert.InRange(taken, 202, 236);
		}
	}
}
