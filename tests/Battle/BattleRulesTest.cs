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

			// 300 / (300 + 100) * 300 = 225, times the 0.90..1.05 roll of luck rank 10.
			long taken = 500 - target.m_Param.m_Hp;
			Assert.InRange(taken, 202, 236);
		}

		[Fact]
		public void ActiveSkillHitsHarderByItsEffectValue()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var cmd = new CActiveSkill(new CActiveSkillParam(new[] { BattleFixture.StrikeSkill }, "", ally, 1, new[] { 0 },
				Galvarex.Game.CGameVoice.Category.active_skill_1));
			var target = CTarget.m_MarkingUnit;

			cmd.PreCalc();

			// The normal-attack base of 225 at an effect value of 150 (x1.5) = 337.5, then the roll.
			long taken = 500 - target.m_Param.m_Hp;
			Assert.InRange(taken, 303, 355);
		}

		[Fact]
		public void MaxHpUpAppliesForItsTurnsAndThenExpires()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
			var effect = new CSkillEffect(BattleFixture.HpUpDetail, ((CAllyParam)ally.m_Param).m_RotationSkill, (CSkillEffect)null);

			var result = effect.ApplySkillEffect(out CStatusEffect added, new List<CStatusEffect>(), false, enemy);

			Assert.Equal(CSkillEffect.AddResult.Success, result);
			Assert.Contains(added, enemy.m_StatusEffectMgr.GetList());
			Assert.Equal(700, enemy.m_Param.GetHpMax());

			// Each turn start counts the effect down; after its 2 turns it is gone.
			enemy.m_StatusEffectMgr.Update();
			Assert.Equal(700, enemy.m_Param.GetHpMax());
			enemy.m_StatusEffectMgr.Update();
			Assert.DoesNotContain(added, enemy.m_StatusEffectMgr.GetList());
			Assert.Equal(500, enemy.m_Param.GetHpMax());
		}

		[Fact]
		public void EnemyNormalAttackTakesAllyHp()
		{
			BattleFixture.Start();
			var enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
			var cmd = new CNormalAttack(new CNormalAttackParam(enemy.m_Param.m_NormalAttackID, enemy));

			cmd.PreCalc();

			// 200 / (200 + 100) * 200 = 133 on one front ally, then the roll.
			var hit = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && x.m_Param.m_Hp < 1000).ToList();
			Assert.Single(hit);
			Assert.InRange(1000 - hit[0].m_Param.m_Hp, 100, 140);
		}

		[Fact]
		public void BattleIsClearedWhenTheWaveFallsAndLostWhenTheParty()
		{
			BattleFixture.Start();
			var battle = CBattle.m_Instance;
			// The wave start state opens wave 1.
			battle.m_WaveNow = 1;
			Assert.Equal(CWinCondition.BattleCondition.Continue, battle.m_WinCondition.CheckBattleCondition());

			foreach (var enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
			{
				enemy.AddHp(-enemy.GetHp());
			}
			Assert.Equal(CWinCondition.BattleCondition.Win, battle.m_WinCondition.CheckBattleCondition());

			BattleFixture.Start();
			battle = CBattle.m_Instance;
			battle.m_WaveNow = 1;
			foreach (var ally in CUnitManager.m_Instance.m_AllyUnits.Where(x => x != null))
			{
				ally.AddHp(-ally.GetHp());
			}
			Assert.Equal(CWinCondition.BattleCondition.Lose, battle.m_WinCondition.CheckBattleCondition());
		}
	}
}
