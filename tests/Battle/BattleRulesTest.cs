using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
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
		public void NormalAttackTakesHpByAttackOverAttackPlusDefence()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var cmd = new CNormalAttack(new CNormalAttackParam(ally.m_Param.m_NormalAttackID, ally));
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

			cmd.PreCalc();

			// The normal-attack base of 225 at an effect value of 150 (x1.5) = 337.5, then the roll,
			// on the one enemy it strikes.
			long taken = 1000 - CUnitManager.m_Instance.m_FrontEnemyUnits.Sum(x => x.m_Param.m_Hp);
			Assert.InRange(taken, 303, 355);
		}

		[Fact]
		public void TrueDamageTakenUpIsUsedByTheHitItMeets()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var cmd = new CActiveSkill(new CActiveSkillParam(new[] { BattleFixture.TrueDmgTakenUpStrikeSkill }, "", ally, 1, new[] { 0 },
				Galvarex.Game.CGameVoice.Category.active_skill_1));

			cmd.PreCalc();

			// The mark is active when the strike lands on its unit, so the strike uses it: one of its
			// 2 uses is gone.
			var mark = CUnitManager.m_Instance.m_FrontEnemyUnits.SelectMany(x => x.m_StatusEffectMgr.GetList())
				.Single(x => CSkillEffectID.IsTrueDmgTakenUp(x.m_SkillEffect.m_SkillEffectID));
			Assert.Equal(1, mark.GetRemainNum());
		}

		[Fact]
		public void MaxHpUpAppliesForItsTurns()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
			var effect = new CSkillEffect(BattleFixture.HpUpDetail, ((CAllyParam)ally.m_Param).m_RotationSkill, (CSkillEffect)null);

			var result = effect.ApplySkillEffect(out CStatusEffect added, new List<CStatusEffect>(), false, enemy);

			Assert.Equal(CSkillEffect.AddResult.Success, result);
			Assert.Contains(added, enemy.m_StatusEffectMgr.GetList());
			Assert.Equal(700, enemy.m_Param.GetHpMax());
			Assert.Equal(2, added.GetTime());

			// A turn start counts it down; it stays until its last turn has passed.
			enemy.m_StatusEffectMgr.Update();
			Assert.Equal(1, added.GetTime());
			Assert.Contains(added, enemy.m_StatusEffectMgr.GetList());

			// Its end takes back what it added (what the manager runs when the time is out).
			added.m_DeleteFunc();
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
		public void InstantKillByAnAllyAddsItsSp()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var cmd = new CActiveSkill(new CActiveSkillParam(new[] { BattleFixture.DeathSkill }, "", ally, 1, new[] { 0 },
				Galvarex.Game.CGameVoice.Category.active_skill_1));

			cmd.PreCalc();

			// One slime is killed outright; base value 10 at every factor 1 gives 1000 (hundredths).
			Assert.Single(CUnitManager.m_Instance.m_FrontEnemyUnits, x => x.m_Param.m_Hp == 0);
			Assert.Equal(1000, ((CAllyParam)ally.m_Param).m_Sp);
		}

		[Fact]
		public void CriticalOnlySumsKeepEarlierActionsPastANonCriticalHit()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			var enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
			var history = CBattleHistory.m_Instance;
			history.SetActionPatternIndex();
			foreach (bool critical in new[] { true, false })
			{
				var hits = new Dictionary<AbstractUnit, List<CBattleHistory.HitContext>>();
				hits.Add(ally, new List<CBattleHistory.HitContext>() { new CBattleHistory.HitContext() { m_HpDamage = critical ? 300 : 100, m_Critical = critical } });
				history.AddAct(new CBattleHistory.LogAct() { m_ActUnit = enemy, m_Hits = hits });
			}

			// The critical action's total stays; the plain hit of the next action is left out.
			Assert.Equal(new List<long>() { 300 }, history.GetSumTakenDamage(CBattleHistory.AccessType.ActionPattern, ally, true));
		}

		[Fact]
		public void DamageTakenIsTheHitsOnThatUnit()
		{
			BattleFixture.Start();
			var enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
			var history = CBattleHistory.m_Instance;
			history.SetActionPatternIndex();

			new CNormalAttack(new CNormalAttackParam(enemy.m_Param.m_NormalAttackID, enemy)).PreCalc();

			// The ally it hit took that damage; the attacker took none.
			var hit = CUnitManager.m_Instance.GetTmpFrontUnit().Single(x => x != null && x.m_Param.m_Hp < 1000);
			Assert.Equal(new List<long>() { 1000 - hit.m_Param.m_Hp }, history.GetTakenDamage(CBattleHistory.AccessType.ActionPattern, hit));
			Assert.Empty(history.GetTakenDamage(CBattleHistory.AccessType.ActionPattern, enemy));
		}

		[Fact]
		public void EachTriggerConditionCountsOnlyItsOwnUnits()
		{
			BattleFixture.Start();
			var ally = FrontAlly(0);
			// Two conditions, both needed: the skill owner alone (1), then the front enemies (2).
			Galvarex.MD.DSkillTrgEffCondition.m_Instance.Initialize(SelbeDex.Json.JsonNode.Parse(
				"[{\"id\":\"trg_self_enemies\",\"cond_type\":\"trigger\",\"cond_cnt_sum\":2,\"cond_cnt_table\":["
				+ "{\"target\":\"self\",\"type\":\"count\",\"deta_type\":\"integer\",\"value\":\"1\",\"range\":\"equal\"},"
				+ "{\"target\":\"all_enemy\",\"type\":\"count\",\"deta_type\":\"integer\",\"value\":\"2\",\"range\":\"equal\"}]}]"));
			Galvarex.MD.DSkillEffectDetail.m_Instance.Initialize(SelbeDex.Json.JsonNode.Parse(
				"[{\"id\":\"sed_trigger\",\"skill_eff_tgt_id\":\"self\",\"skill_eff_slct\":\"param_1\",\"skill_eff_cond_id\":\"trg_self_enemies\"}]"));
			var effect = new CSkillEffect("sed_trigger", ((CAllyParam)ally.m_Param).m_RotationSkill, (CSkillEffect)null);

			Assert.True(effect.IsTrigger(ally));
		}
	}
}
