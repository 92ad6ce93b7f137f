/*
 * Records what one skill effect did to one target: hit type, amounts and flags. Apply sets the
 * killer bonus from status effects, averaged across units for combination skills, plus any
 * matching skill trigger.
 */
using System.Collections.Generic;
using Galvarex.Battle.Skill;
using Galvarex.Unit;

namespace Galvarex.Battle
{
	public class CHitContext
	{
		public CSkillEffect m_SkillEffect { get; private set; }

		public AbstractUnit m_Target { get; private set; }

		public BattleDefine.HitType m_HitType { get; set; }

		/// <summary>
		/// Damage, drain and heal amounts start at -1 until a caller sets them.
		/// </summary>
		public long m_DamageValue { get; set; } = -1;

		public long m_AbsorbHpValue { get; set; } = -1;

		public long m_HealValue { get; set; } = -1;

		public bool m_Critical { get; set; } = false;

		public bool m_Smash { get; set; } = false;

		public bool m_Overkill { get; set; } = false;
		public double m_Killer { get; set; } = 0;

		public bool m_InstantDeath { get; set; } = false;

		public readonly long m_TargetPreHitHp;

		public CHitContext(CSkillEffect i_SkillEffect, AbstractUnit i_Target)
		{
			m_SkillEffect = i_SkillEffect;
			m_Target = i_Target;
			// The target's HP is read when the context is built, so it keeps the value from before
			// this hit.
			m_TargetPreHitHp =  m_Target.GetHp();
		}

		public void Apply()
		{
			var unit = m_SkillEffect.m_SkillParam.m_Unit;
			if (m_SkillEffect.m_SkillParam is CCombinationSkillParam)
			{
				var combinationSkillParam = m_SkillEffect.m_SkillParam as CCombinationSkillParam;
				m_Killer = 0;
				var unitList = combinationSkillParam.GetUnitList();
				foreach (var item in unitList)
				{
					List<CStatusEffect> statusEffect = null;
					m_Killer += item.m_StatusEffectMgr.GetKillerBonus(m_Target, out statusEffect);
				}
				// Combination skills use the mean bonus, so two units with 0.2 and 0.4 give 0.3.
				m_Killer /= unitList.Count;
			}
			else
			{
				List<CStatusEffect> statusEffect = null;
				m_Killer = unit.m_StatusEffectMgr.GetKillerBonus(m_Target, out statusEffect);
			}

			// The trigger value is added after the status-effect bonus: a 0.3 average plus a 0.5
			// trigger gives 0.8.
			if (m_SkillEffect != null &&
				m_SkillEffect.m_SkillParam.m_KillerTrigger != null &&
				m_SkillEffect.m_SkillParam.m_KillerTrigger.IsSuccess(m_Target))
			{
				m_Killer += m_SkillEffect.m_SkillParam.m_KillerTrigger.m_Value;
			}
		}
	}
}
