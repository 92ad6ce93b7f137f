/*
 * Applies two genres of skill effect to one target unit, choosing the behaviour by the string in
 * m_SkillEffectID. The count genre either attaches a status through the supplied i_AddFunc and
 * sets its value, or rolls LotOccur and then shifts the cool time (CT) of the target's skills
 * directly. In those CT cases it stores a UI refresh in m_HitCB to run later. The critical genre
 * always attaches a status through i_AddFunc and either fixes its value or installs an m_Process
 * closure that recomputes it. Both methods end the same way: a passive skill records the target in
 * m_EffectiveTarget, and the method returns Success. An ID that matches no branch also reaches
 * that ending, with a null status.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using Galvarex.Game;

//================================================
// （アクティブ＆パッシブ）スキル効果登録
//================================================
namespace Galvarex.Battle.Skill
{
	public partial class CSkillEffect
	{
		//================================================
		// ジャンル：スキル回数系
		//================================================
		private AddResult _ApplySkillEffectGenreSkillCount(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
		{
			// The out parameter must be assigned before any early return. The Miss returns and
			// every CT branch (cnt_3 onward) leave it null.
			o_NewStatusEffect = null;
			// This stays null unless a branch calls i_AddFunc, and it is copied into
			// o_NewStatusEffect at the end.
			var add_status = (CStatusEffect)null;

			// cnt_1 and cnt_2 share the same body: they attach a status whose count advances at
			// CountUpTiming.SpecialSkill.
			if (m_SkillEffectID == "cnt_1")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				// The result of i_AddFunc is passed straight back when it is not Success, which
				// also skips the passive registration at the end. The out parameter already holds
				// the status by then. The status is dereferenced here, so i_AddFunc must return a
				// non-null status.
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;

				var ally = i_TargetUnit.m_Param as CAllyParam;
				
				if (ally != null)
				{
					// The value is a flat part plus a share of the ally's SP maximum. For example,
					// an effect value of 2, m_SpMax of 10 and a percent of 0.5 give 2 + 10 × 0.5 =
					// 7. Enemy targets keep whatever value i_AddFunc gave the status.
					add_status.SetValue(m_EffectValue + ally.m_SpMax * m_EffectPercent);
				}
			}
			else if (m_SkillEffectID == "cnt_2")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;

				var ally = i_TargetUnit.m_Param as CAllyParam;
				
				if (ally != null)
				{
					// This is the same computation as cnt_1.
					add_status.SetValue(m_EffectValue + ally.m_SpMax * m_EffectPercent);
				}
			}
			else if (m_SkillEffectID == "cnt_3")
			{
				// The chance roll comes first, so on a miss no CT changes and no passive
				// registration happen.
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var ally = i_TargetUnit.m_Param as CAllyParam;

				if (ally != null)
				{
					// cnt_3 adds the effect value to every active skill. The (int) cast truncates
					// toward zero, so 2.9 adds 2. Ally skills take AddCT directly; enemy skills go
					// through m_SkillParam.
					foreach (var it in ally.m_ActiveSkill)
					{
						it.AddCT((int)m_EffectValue);
					}
					// The refresh is deferred to m_HitCB. The shortcut option is read when the
					// callback runs, not when the effect is applied. The cast assumes a unit
					// carrying CAllyParam is a CAllyUnit.
					m_HitCB = () =>
					{
						if (CGameWork.m_OptionData.m_bSkillShortcut == true)
						{
							(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplySkillShortcut();
						}
					};
				}

				// The ally and enemy checks are independent. A param of neither type changes
				// nothing, and the enemy path sets no callback.
				var enemy = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy != null)
				{
					foreach (var it in enemy.m_ActiveSkill)
					{
						it.m_SkillParam.AddCT((int)m_EffectValue);
					}
				}
			}
			else if (m_SkillEffectID == "cnt_4")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;
				
				var ally = i_TargetUnit.m_Param as CAllyParam;

				if (ally != null)
				{
					foreach (var it in ally.m_ActiveSkill)
					{
						// The cast happens before the negation, so an effect value of 2.9 lowers
						// each CT by 2.
						it.AddCT(-(int)m_EffectValue);
					}
					m_HitCB = () =>
					{
						if (CGameWork.m_OptionData.m_bSkillShortcut == true)
						{
							(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplySkillShortcut();
						}
					};
				}

				var enemy = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy != null)
				{
					foreach (var it in enemy.m_ActiveSkill)
					{
						it.m_SkillParam.AddCT(-(int)m_EffectValue);
					}
				}
			}
			else if (m_SkillEffectID == "cnt_5")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var ally = i_TargetUnit.m_Param as CAllyParam;
				
				if (ally != null)
				{
					// cnt_5 raises CT on both the active and the support skill lists by the same
					// truncated amount.
					foreach (var it in ally.m_ActiveSkill)
					{
						it.AddCT((int)m_EffectValue);
					}
					foreach (var it in ally.m_SupportSkill)
					{
						it.AddCT((int)m_EffectValue);
					}
					m_HitCB = () =>
					{
						if (CGameWork.m_OptionData.m_bSkillShortcut == true)
						{
							(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplySkillShortcut();
						}
					};
				}

				// On the enemy side, the support skills are likewise reached through m_SkillParam.
				var enemy = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy != null)
				{
					foreach (var it in enemy.m_ActiveSkill)
					{
						it.m_SkillParam.AddCT((int)m_EffectValue);
					}
					foreach (var it in enemy.m_SupportSkill)
					{
						it.m_SkillParam.AddCT((int)m_EffectValue);
					}
				}
			}
			else if (m_SkillEffectID == "cnt_6")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var ally = i_TargetUnit.m_Param as CAllyParam;
				
				if (ally != null)
				{
					foreach (var it in ally.m_ActiveSkill)
					{
						// cnt_6 mirrors cnt_5 with subtraction, across both lists.
						it.AddCT(-(int)m_EffectValue);
					}
					foreach (var it in ally.m_SupportSkill)
					{
						it.AddCT(-(int)m_EffectValue);
					}
					m_HitCB = () =>
					{
						if (CGameWork.m_OptionData.m_bSkillShortcut == true)
						{
							(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplySkillShortcut();
						}
					};
				}

				var enemy = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy != null)
				{
					foreach (var it in enemy.m_ActiveSkill)
					{
						it.m_SkillParam.AddCT(-(int)m_EffectValue);
					}
					foreach (var it in enemy.m_SupportSkill)
					{
						it.m_SkillParam.AddCT(-(int)m_EffectValue);
					}
				}
			}
			else if (m_SkillEffectID == "cnt_7")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var ally = i_TargetUnit.m_Param as CAllyParam;
					
				if (ally != null)
				{
					// cnt_7 touches only the ally rotation skill. The cool time is read right
					// after AddCT and captured by value, so the callback shows the post-change
					// figure even if it changes again before the hit. Enemies are unaffected.
					ally.m_RotationSkill.AddCT((int)m_EffectValue);
					var value = ally.m_RotationSkill.GetCoolTime();
					m_HitCB = () =>
					{
						(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyRotationSkillInfo(value);
					};
				}
			}
			else if (m_SkillEffectID == "cnt_8")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var ally = i_TargetUnit.m_Param as CAllyParam;
				
				if (ally != null)
				{
					// cnt_8 mirrors cnt_7, lowering the rotation skill CT instead.
					ally.m_RotationSkill.AddCT(-(int)m_EffectValue);
					var value = ally.m_RotationSkill.GetCoolTime();
					m_HitCB = () =>
					{
						(i_TargetUnit as CAllyUnit).m_RotationPanel.ApplyRotationSkillInfo(value);
					};
				}
			}
			else if (m_SkillEffectID == "cnt_13")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var enemy_param = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy_param != null)
				{
					// cnt_13 touches only the enemy special skill. The new cool time is captured
					// now and pushed to that enemy's m_InfoUI when m_HitCB runs.
					enemy_param.m_SpecialSkill.AddCT((int)m_EffectValue);
					var value = enemy_param.m_SpecialSkill.GetCoolTime();
					m_HitCB = () =>
					{
						enemy_param.m_InfoUI.ApplySpSkillCount(value);
					};
				}
			}
			else if (m_SkillEffectID == "cnt_14")
			{
				if (!LotOccur(i_TargetUnit, i_AddParam, i_LotOccRelationalEffect)) return AddResult.Miss;

				var enemy_param = i_TargetUnit.m_Param as CEnemyParam;

				if (enemy_param != null)
				{
					// cnt_14 mirrors cnt_13 with subtraction.
					enemy_param.m_SpecialSkill.AddCT(-(int)m_EffectValue);
					var value = enemy_param.m_SpecialSkill.GetCoolTime();
					m_HitCB = () =>
					{
						enemy_param.m_InfoUI.ApplySpSkillCount(value);
					};
				}
			}

			// Only passive skills register the target. Every path that reaches this line does so,
			// including an unmatched ID.
			if(m_SkillParam is CPassiveSkillParam) m_EffectiveTarget.Add(i_TargetUnit);
			// For cnt_3 through cnt_14 this is null, so callers get a Success with no status
			// object.
			o_NewStatusEffect = add_status;

			return AddResult.Success;
		}

		//================================================
		// ジャンル：クリティカル系
		//================================================
		private AddResult _ApplySkillEffectGenreCritical(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
		{
			o_NewStatusEffect = null;
			var add_status = (CStatusEffect)null;

			// crt_1, crt_2, crt_11 and crt_12 set a fixed value by adding the flat and percent
			// parts: 5 and 10 give 15. Every critical status counts up on
			// CountUpTiming.AllDamageDealt.
			if (m_SkillEffectID == "crt_1")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				// As in the count genre, a non-Success result returns before any value is set or
				// any passive registration happens.
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.SetValue(m_EffectValue + m_EffectPercent);
			}
			else if (m_SkillEffectID == "crt_2")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.SetValue(m_EffectValue + m_EffectPercent);
			}
			else if (m_SkillEffectID == "crt_3")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				// The closure reads the status's current value each time it runs, so runs
				// accumulate instead of resetting. With parts of 3 and 2, successive runs give 5,
				// 10, 15.
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				// In the accumulating branches, m_ActiveTiming is assigned before Execute is
				// called. crt_3 and crt_4 use TurnStart.
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_4")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_5")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				// crt_5 and crt_6 accumulate in the same way but are tied to ActStart.
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_6")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_7")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				// crt_7 and crt_8 accumulate on DamageTaken.
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_8")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_9")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					// crt_9 scales the total by the target's current HP ratio, read when the
					// closure runs. A total of 20 at 300 of 1200 HP gives 20 × 0.25 = 5. The
					// doubles keep the ratio from truncating to 0.
					add_status.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
				};
				// Here the value is recomputed rather than added to, so repeated runs do not
				// stack. Execute is called before m_ActiveTiming is set to ChangedSelfHP.
				add_status.Execute();
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
			}
			else if (m_SkillEffectID == "crt_10")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					// crt_10 scales by the missing-HP ratio instead. A total of 20 at 300 of 1200
					// HP gives 20 × (1 − 0.25) = 15, and full HP gives 0.
					add_status.SetValue((m_EffectValue + m_EffectPercent) * (1.0 - (double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
				};
				add_status.Execute();
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
			}
			else if (m_SkillEffectID == "crt_11")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				// crt_11 and crt_12 repeat the fixed sum used by crt_1.
				add_status.SetValue(m_EffectValue + m_EffectPercent);
			}
			else if (m_SkillEffectID == "crt_12")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.SetValue(m_EffectValue + m_EffectPercent);
			}
			else if (m_SkillEffectID == "crt_13")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				// crt_13 and crt_14 repeat the accumulating TurnStart pattern of crt_3.
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_14")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_15")
			{
				// crt_15 and crt_16 repeat the accumulating ActStart pattern of crt_5.
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_16")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_17")
			{
				// crt_17 and crt_18 repeat the accumulating DamageTaken pattern of crt_7.
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_18")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					add_status.SetValue(add_status.GetValue() + m_EffectValue + m_EffectPercent);
				};
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
				add_status.Execute();
			}
			else if (m_SkillEffectID == "crt_19")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					// crt_19 repeats the current-HP scaling of crt_9, with the same ChangedSelfHP
					// timing set after Execute.
					add_status.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
				};
				add_status.Execute();
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
			}
			else if (m_SkillEffectID == "crt_20")
			{
				o_NewStatusEffect = add_status = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				if (add_status.m_AddResult != AddResult.Success) return add_status.m_AddResult;
				add_status.m_Process = () =>
				{
					// crt_20 repeats the missing-HP scaling of crt_10.
					add_status.SetValue((m_EffectValue + m_EffectPercent) * (1.0 - (double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()));
				};
				add_status.Execute();
				add_status.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
			}

			// This is the same passive-only registration as the count genre. An unmatched crt ID
			// still registers and returns Success with a null status.
			if(m_SkillParam is CPassiveSkillParam) m_EffectiveTarget.Add(i_TargetUnit);
			o_NewStatusEffect = add_status;

			return AddResult.Success;
		}
	}
}
