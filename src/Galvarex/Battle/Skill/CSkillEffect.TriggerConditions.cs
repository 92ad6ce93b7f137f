/*
 * Decides whether one non-cost trigger condition of a skill effect holds for a given unit.
 * IsTrigger branches on the trigger's m_Type string and either reads the unit's current
 * parameters, status effects and position, or asks m_Instance whether something happened, such as
 * damage dealt or taken, effects or modes gained or lost, or a sudden death. Most numeric triggers
 * build a threshold with GetValue and compare it against a live value using the delegate
 * CCompare.GetCompare returns for the trigger's m_Range. The damage and instant-death triggers
 * read the supplied LogAct when one is passed and otherwise query m_Instance with
 * AccessType.PassiveSkill. The command argument is read only by the "sp" trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galvarex;
using Galvarex.Unit;
using static Galvarex.Unit.CCommonParam;
using Galvarex.Game;
using static Galvarex.Battle.CBattleHistory;

namespace Galvarex.Battle.Skill
{
	public partial class CSkillEffect
	{
		/// <summary>
		/// コスト以外の発動タイミングのトリガーの判定
		/// </summary>
		private bool IsTrigger(TargetTriggerEffectConditionTrigger i_Trigger, AbstractUnit i_Target, AbstractCommand i_Cmd, LogAct i_Log = null)
		{
			// A null target fails every trigger type, including those that never look at the
			// target, such as wave or turn progress.
			if (i_Target == null)
			{
				return false;
			}

			#region HP割合

			// For all threshold comparisons below, the comparer receives the live value first and
			// the threshold second.
			if (i_Trigger.m_Type == "hp_remaining_cs")
			{
				// Max HP is passed to GetValue as its second argument, so the threshold is built
				// from the target's own max HP rather than being a raw number.
				long thresholdHp = (long)GetValue(i_Trigger, i_Target.m_Param.GetHpMax());
				return CCompare.GetCompare(i_Trigger.m_Range)(i_Target.m_Param.m_Hp, thresholdHp);
			}
			else if (i_Trigger.m_Type == "hp_remaining_st")
			{
				long thresholdHp = (long)GetValue(i_Trigger, i_Target.m_Param.GetHpMax());
				// Unlike hp_remaining_cs, this asks m_Instance whether the unit fell under the
				// threshold, rather than reading the current HP directly.
				return m_Instance.IsUnderThresholdHp(AccessType.PassiveSkill, i_Target, thresholdHp);
			}
			#endregion
			#region バフ・デバフ
			else if (i_Trigger.m_Type == "eff_puls_no_eff")
			{
				// GetValue is read as a string here; a non-string value becomes null through "as"
				// and takes the empty-ID path below.
				string effectID = GetValue(i_Trigger, 0L) as string;

				if (string.IsNullOrEmpty(effectID))
				{
					// With no effect ID configured, the check widens to whether any buff exists at
					// all.
					return !i_Target.m_StatusEffectMgr.IsExistBuff("");
				}
				// The plus variants pass "rfc" and the minus variants pass "wea" as the second
				// argument to IsExist, pairing each ID lookup with its buff or debuff group.
				return !i_Target.m_StatusEffectMgr.IsExist(effectID, "rfc");
			}
			else if (i_Trigger.m_Type == "eff_puls_on_eff")
			{
				string effectID = GetValue(i_Trigger, 0L) as string;

				if (string.IsNullOrEmpty(effectID))
				{
					return i_Target.m_StatusEffectMgr.IsExistBuff("");
				}
				return i_Target.m_StatusEffectMgr.IsExist(effectID, "rfc");
			}
			else if (i_Trigger.m_Type == "eff_minus_no_eff")
			{
				string effectID = GetValue(i_Trigger, 0L) as string;

				if (string.IsNullOrEmpty(effectID))
				{
					// The minus variants mirror the plus ones, using IsExistDebuff for the no-ID
					// case.
					return !i_Target.m_StatusEffectMgr.IsExistDebuff("");
				}
				return !i_Target.m_StatusEffectMgr.IsExist(effectID, "wea");
			}
			else if (i_Trigger.m_Type == "eff_minus_on_eff")
			{
				string effectID = GetValue(i_Trigger, 0L) as string;

				if (string.IsNullOrEmpty(effectID))
				{
					return i_Target.m_StatusEffectMgr.IsExistDebuff("");
				}
				return i_Target.m_StatusEffectMgr.IsExist(effectID, "wea");
			}
			else if (i_Trigger.m_Type == "enemy_ss_cnt")
			{
				// Only enemy parameters carry a special skill with a cool time, so allies always
				// fail this trigger.
				if (i_Target.m_Param is not CEnemyParam enemy)
				{
					return false;
				}

				long spCoolTimeMax = enemy.m_SpecialSkill.GetCoolTimeMax();
				// The special skill's max cool time is the base passed to GetValue, so the
				// threshold is built from it.
				long thresholdCoolTime = (long)GetValue(i_Trigger, spCoolTimeMax);

				return CCompare.GetCompare(i_Trigger.m_Range)(enemy.m_SpecialSkill.GetCoolTime(), thresholdCoolTime);
			}
			else if (i_Trigger.m_Type == "act_cnt")
			{
				long thresholdActNum = (long)GetValue(i_Trigger, 0L);
				// Compares the unit's m_WaveActNum; the "count" trigger further down runs the same
				// comparison.
				return CCompare.GetCompare(i_Trigger.m_Range)(i_Target.m_Param.m_WaveActNum, thresholdActNum);
			}
			else if (i_Trigger.m_Type == "kind_id")
			{
				string thresholdKind = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_Param.m_KindID == thresholdKind;
			}
			else if (i_Trigger.m_Type == "type_id")
			{
				string thresholdType = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_Param.m_TypeID == thresholdType;
			}
			else if (i_Trigger.m_Type == "sex_id")
			{
				string thresholdSex = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_Param.m_SexID == thresholdSex;
			}
			else if (i_Trigger.m_Type == "pec_id")
			{
				string thresholdPeculiar = GetValue(i_Trigger, 0L) as string;
				// A null m_PeculiarID collection gives false instead of throwing.
				return i_Target.m_Param.m_PeculiarID?.Contains(thresholdPeculiar) ?? false;
			}
			else if (i_Trigger.m_Type == "align_id")
			{
				string thresholdAlignment = GetValue(i_Trigger, 0L) as string;
				// A null alignment list is treated as empty, so the trigger fails; otherwise a
				// match on either the main or the sub ID of any entry succeeds.
				foreach (var align in i_Target.m_Param.m_AlignmentID ?? Enumerable.Empty<Alignment>())
				{
					if (align.m_MainID == thresholdAlignment || align.m_SubID == thresholdAlignment)
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "role_id")
			{
				string thresholdRole = GetValue(i_Trigger, 0L) as string;
				// Checks whether the role collection contains the configured role ID.
				return i_Target.m_Param.m_RoleID.Contains(thresholdRole);
			}
			else if (i_Trigger.m_Type == "opus_cat_id")
			{
				string thresholdCategory = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_Param.m_OpusCategoryID == thresholdCategory;
			}
			else if (i_Trigger.m_Type == "rem_enemies")
			{
				// The total enemy count is the base passed to GetValue, while the live value is
				// back enemies plus front enemy units; for example, 2 back and 3 front gives 5
				// against the threshold.
				long thresholdCount = (long)GetValue(i_Trigger, (long)CUnitManager.m_Instance.GetAllEnemyNum());
				int enemyCount = CUnitManager.m_Instance.GetBackEnemyNum() + CUnitManager.m_Instance.m_FrontEnemyUnits.Count;

				return CCompare.GetCompare(i_Trigger.m_Range)(enemyCount, thresholdCount);
			}
			else if (i_Trigger.m_Type == "progress_wave")
			{
				long thresholdWave = (long)GetValue(i_Trigger, 0L);
				// Wave and turn progress are battle-wide values, so the target matters only for
				// the null check above.
				return CCompare.GetCompare(i_Trigger.m_Range)(CBattle.m_Instance.m_WaveNow, thresholdWave);
			}
			else if (i_Trigger.m_Type == "progress_turn")
			{
				long thresholdTurn = (long)GetValue(i_Trigger, 0L);
				return CCompare.GetCompare(i_Trigger.m_Range)(CBattle.m_Instance.m_Turn, thresholdTurn);
			}
			else if (i_Trigger.m_Type == "eff_puls_lost_eff")
			{
				string buffID = GetValue(i_Trigger, 0L) as string;

				// The four lost/add triggers ask m_Instance about changes to the effect, rather
				// than about whether it is present now.
				return m_Instance.IsLostStatusEffectBuff(AccessType.PassiveSkill, i_Target, buffID);
			}
			else if (i_Trigger.m_Type == "eff_puls_add_eff")
			{
				string buffID = GetValue(i_Trigger, 0L) as string;

				return m_Instance.IsNewStatusEffectBuff(AccessType.PassiveSkill, i_Target, buffID);
			}
			else if (i_Trigger.m_Type == "eff_minus_lost_eff")
			{
				string debuffID = GetValue(i_Trigger, 0L) as string;

				return m_Instance.IsLostStatusEffectDebuff(AccessType.PassiveSkill, i_Target, debuffID);
			}
			else if (i_Trigger.m_Type == "eff_minus_add_eff")
			{
				string debuffID = GetValue(i_Trigger, 0L) as string;

				return m_Instance.IsNewStatusEffectDebuff(AccessType.PassiveSkill, i_Target, debuffID);
			}
			#endregion
			#region ダメージ
			else if (i_Trigger.m_Type == "damage_od")
			{
				// "od" triggers test each recorded damage value on its own; the "sd" triggers
				// below test the summed values from the GetSum queries instead.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				// A passed-in log restricts the query to that action; without one, m_Instance is
				// queried with AccessType.PassiveSkill.
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target);
				}

				// No recorded damage means the trigger fails whatever the comparison would be.
				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				// Any single entry passing is enough; for example, entries 120 and 80 against
				// threshold 100 succeed on 120 when the comparer accepts 120 against 100.
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "damage_sd")
			{
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					// Summed dealt damage uses the same log-or-history split and the same
					// any-entry rule as the per-hit case.
					tmp = m_Instance.GetSumDealtDamage(AccessType.PassiveSkill, i_Target);
				}
				else
				{
					tmp = m_Instance.GetSumDealtDamage(i_Log, i_Target);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "take_dmg_od")
			{
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					// "take_" triggers use the taken-damage queries, so they test damage the
					// target received rather than damage it dealt.
					tmp = m_Instance.GetTakenDamage(AccessType.PassiveSkill, i_Target);
				}
				else
				{
					tmp = m_Instance.GetTakenDamage(i_Log, i_Target);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "take_dmg_sd")
			{
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetSumTakenDamage(AccessType.PassiveSkill, i_Target);
				}
				else
				{
					tmp = m_Instance.GetSumTakenDamage(i_Log, i_Target);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			#endregion
			#region ダメージ(会心)
			else if (i_Trigger.m_Type == "critical_activate")
			{
				// The first optional flag set to true limits the query to critical hits; the
				// "activate" triggers need only one matching entry and take no threshold.
				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, true);
				}

				return tmp != null && tmp.Count > 0;
			}
			else if (i_Trigger.m_Type == "critical_od")
			{
				// Same any-entry comparison as damage_od, limited to critical damage dealt.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "critical_sd")
			{
				// Summed critical damage dealt, compared per entry against the threshold.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetSumDealtDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetSumDealtDamage(i_Log, i_Target, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "take_critical_activate")
			{
				// Succeeds when the target has received at least one critical hit.
				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetTakenDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetTakenDamage(i_Log, i_Target, true);
				}

				return tmp != null && tmp.Count > 0;
			}
			else if (i_Trigger.m_Type == "take_critical_od")
			{
				// Per-entry comparison of critical damage the target received.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetTakenDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetTakenDamage(i_Log, i_Target, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "take_critical_sd")
			{
				// Summed critical damage received, compared per entry.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetSumTakenDamage(AccessType.PassiveSkill, i_Target, true);
				}
				else
				{
					tmp = m_Instance.GetSumTakenDamage(i_Log, i_Target, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			#endregion
			#region ダメージ(強打)
			else if (i_Trigger.m_Type == "smash_activate")
			{
				// Smash triggers leave the critical flag false and set the second flag, so only
				// smash damage is returned.
				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, false, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, false, true);
				}

				return tmp != null && tmp.Count > 0;
			}
			else if (i_Trigger.m_Type == "smash_od")
			{
				// Per-entry comparison of smash damage dealt by the target.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, false, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, false, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			#endregion
			#region ダメージ(キラー)
			else if (i_Trigger.m_Type == "killer_hit_activate")
			{
				// Killer triggers set the third flag. The "hit" variants read damage taken, and
				// the "atk" variants below read damage dealt.
				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetTakenDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetTakenDamage(i_Log, i_Target, false, false, true);
				}

				return tmp != null && tmp.Count > 0;
			}
			else if (i_Trigger.m_Type == "killer_hit_od")
			{
				// Per-entry comparison of killer damage the target received.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetTakenDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetTakenDamage(i_Log, i_Target, false, false, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "killer_hit_sd")
			{
				// Summed killer damage received, compared per entry.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetSumTakenDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetSumTakenDamage(i_Log, i_Target, false, false, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "killer_atk_activate")
			{
				// Succeeds when the target has dealt at least one killer hit.
				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, false, false, true);
				}

				return tmp != null && tmp.Count > 0;
			}
			else if (i_Trigger.m_Type == "killer_atk_od")
			{
				// Per-entry comparison of killer damage dealt.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetDealtDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetDealtDamage(i_Log, i_Target, false, false, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			else if (i_Trigger.m_Type == "killer_atk_sd")
			{
				// Summed killer damage dealt, compared per entry.
				long thresholdDmg = (long)GetValue(i_Trigger, 0L);
				CCompare.Compare compare = CCompare.GetCompare(i_Trigger.m_Range);

				List<long> tmp = null;
				if (i_Log == null)
				{
					tmp = m_Instance.GetSumDealtDamage(AccessType.PassiveSkill, i_Target, false, false, true);
				}
				else
				{
					tmp = m_Instance.GetSumDealtDamage(i_Log, i_Target, false, false, true);
				}

				if (tmp == null || tmp.Count == 0)
				{
					return false;
				}
				foreach (var item in tmp)
				{
					if (compare(item, thresholdDmg))
					{
						return true;
					}
				}
				return false;
			}
			#endregion
			#region 状態
			else if (i_Trigger.m_Type == "death")
			{
				// Reads the target's current dead state, not a death event from the history.
				return i_Target.m_Param.IsDead();
			}
			else if (i_Trigger.m_Type == "sp")
			{
				// Requires the current command to be a special skill used by this target with
				// m_LimitBreak no greater than 1, so only those values reach the comparison.
				if (i_Cmd is not CSpecialSkill sp
				|| sp.m_ActUnit != i_Target
				|| sp.m_LimitBreak > 1)
				{
					return false;
				}

				long thresholdLimitBreak = (long)GetValue(i_Trigger, 0L);
				return CCompare.GetCompare(i_Trigger.m_Range)(sp.m_LimitBreak, thresholdLimitBreak);
			}
			else if (i_Trigger.m_Type == "sp_remaining")
			{
				// Only ally parameters hold SP, so other units fail this trigger.
				if ((i_Target.m_Param as CAllyParam) is not CAllyParam param)
				{
					return false;
				}

				// m_SpMax is the base passed to GetValue, and current m_Sp is compared against the
				// resulting threshold.
				long thresholdSp = (long)GetValue(i_Trigger, (long)param.m_SpMax);
				return CCompare.GetCompare(i_Trigger.m_Range)(param.m_Sp, thresholdSp);
			}
			else if (i_Trigger.m_Type == "instant_death")
			{
				// Uses the same split as the damage triggers: the given log if any, otherwise the
				// m_Instance history.
				if (i_Log == null)
				{
					return m_Instance.IsInstantDeath(AccessType.PassiveSkill, i_Target);
				}
				else
				{
					return m_Instance.IsInstantDeath(i_Log, i_Target);
				}
			}
			else if (i_Trigger.m_Type == "resuscitation")
			{
				// Resuscitation never triggers here.
				return false;
			}
			else if (i_Trigger.m_Type == "battle_start")
			{
				// Battle-start and wave-start triggers read one-shot flags kept on m_Instance
				// rather than anything on the target.
				return m_Instance.m_bBtlStartJustNow;
			}
			else if (i_Trigger.m_Type == "wave_start")
			{
				return m_Instance.m_bWaveStartJustNow;
			}
			else if (i_Trigger.m_Type == "front_pos")
			{
				// Allies are checked against the list from GetTmpFrontUnit and enemies against
				// m_FrontEnemyUnits; any other unit type fails.
				if (i_Target is CAllyUnit)
				{
					return CUnitManager.m_Instance.GetTmpFrontUnit().Contains(i_Target);
				}
				else if (i_Target is CEnemyUnit)
				{
					return CUnitManager.m_Instance.m_FrontEnemyUnits.Contains(i_Target);
				}
				return false;
			}
			else if (i_Trigger.m_Type == "back_pos")
			{
				if (i_Target is CAllyUnit)
				{
					// Only allies can match a back position here; enemies and other unit types
					// always fail.
					return CUnitManager.m_Instance.GetTmpBackUnit().Contains(i_Target);
				}
				return false;
			}
			else if (i_Trigger.m_Type == "gauge_break")
			{
				// Succeeds while the target is listed in m_BreakUnits.
				return CUnitManager.m_Instance.m_BreakUnits.Contains(i_Target);
			}
			else if (i_Trigger.m_Type == "atk_rpl")
			{
				// Reuses the HP-threshold history query with a threshold of 0.
				return m_Instance.IsUnderThresholdHp(AccessType.PassiveSkill, i_Target, 0L);
			}
			else if (i_Trigger.m_Type == "enemy_ss_cnt_up")
			{
				if (i_Target.m_Param is not CEnemyParam enemy)
				{
					return false;
				}

				// Fires when the special skill's cool time has risen since m_PreCT was recorded;
				// for example, a previous 2 and a current 3 give true.
				return enemy.m_SpecialSkill.m_PreCT < enemy.m_SpecialSkill.GetCoolTime();
			}
			else if (i_Trigger.m_Type == "enemy_ss_cnt_down")
			{
				if (i_Target.m_Param is not CEnemyParam enemy)
				{
					return false;
				}

				// The mirror of the up trigger: fires when the current cool time is lower than
				// m_PreCT.
				return enemy.m_SpecialSkill.m_PreCT > enemy.m_SpecialSkill.GetCoolTime();
			}
			else if (i_Trigger.m_Type == "lost_mode")
			{
				string modeID = GetValue(i_Trigger, 0L) as string;
				// Lost and added modes come from the history, while no_mode and on_mode check the
				// modes currently held.
				return m_Instance.IsLostMode(AccessType.PassiveSkill, i_Target, modeID);
			}
			else if (i_Trigger.m_Type == "add_mode")
			{
				string modeID = GetValue(i_Trigger, 0L) as string;
				return m_Instance.IsNewMode(AccessType.PassiveSkill, i_Target, modeID);
			}
			else if (i_Trigger.m_Type == "no_mode")
			{
				string modeID = GetValue(i_Trigger, 0L) as string;
				return !i_Target.m_StatusEffectMgr.IsExistMode(modeID);
			}
			else if (i_Trigger.m_Type == "on_mode")
			{
				string modeID = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_StatusEffectMgr.IsExistMode(modeID);
			}
			else if (i_Trigger.m_Type == "lost_eff")
			{
				string statusID = GetValue(i_Trigger, 0L) as string;
				// The generic effect triggers take any status ID, without the buff or debuff group
				// argument the eff_puls and eff_minus triggers pass.
				return m_Instance.IsLostStatusEffect(AccessType.PassiveSkill, i_Target, statusID);
			}
			else if (i_Trigger.m_Type == "add_eff")
			{
				string statusID = GetValue(i_Trigger, 0L) as string;
				return m_Instance.IsNewStatusEffect(AccessType.PassiveSkill, i_Target, statusID);
			}
			else if (i_Trigger.m_Type == "no_eff")
			{
				string statusID = GetValue(i_Trigger, 0L) as string;
				// IsExist is called with only the ID here, unlike the group-qualified calls near
				// the top.
				return !i_Target.m_StatusEffectMgr.IsExist(statusID);
			}
			else if (i_Trigger.m_Type == "on_eff")
			{
				string statusID = GetValue(i_Trigger, 0L) as string;
				return i_Target.m_StatusEffectMgr.IsExist(statusID);
			}
			else if (i_Trigger.m_Type == "try_effect_minus")
			{
				//プリセット固有スキルに記載はなく、実装外の表現
			}
			else if (i_Trigger.m_Type == "count")
			{
				long thresholdCount = (long)GetValue(i_Trigger, 0L);
				// Same comparison as act_cnt, on the unit's m_WaveActNum.
				return CCompare.GetCompare(i_Trigger.m_Range)(i_Target.m_Param.m_WaveActNum, thresholdCount);
			}
			#endregion
			// Any trigger type not matched above, including try_effect_minus whose branch is
			// empty, falls through to here and counts as satisfied.
			return true;
		}
	}
}
