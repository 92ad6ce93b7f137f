/*
 * Runs one normal attack as a battle command in two phases: Initialize calls PreCalc, which
 * settles the target, rolls pre-action status effects on every field unit, and computes every
 * hit's damage. PreCalc applies the HP changes and records the results in m_ActResult,
 * m_LastDamageHit and the battle history. Process later replays those stored results: it moves the
 * camera, hides the opposing side and plays the attack animation. Spine events arriving in
 * InitEvent add listeners to m_Event, and Process invokes those listeners every frame. Chained
 * attacks meet through the action's continuation list, so the camera and units are reset only when
 * the last attack in the chain finishes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using SelbeDex;
using Galvarex.Game;
using Galvarex.Unit;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;

namespace Galvarex.Battle
{
	/// <summary>
	/// 通常攻撃を処理する。
	/// </summary>
	public class CNormalAttack : CSkillCommand
	{
		/// <summary>
		/// フレンドリーファイアフラグ。
		/// </summary>
		public bool m_bFriendlyFire { get; private set; } = false;

		/// <summary>
		/// 親スフィア
		/// </summary>
		private Transform m_SrcParent;

		/// <summary>
		/// ヒットエフェクト表示フラグ
		/// 
		/// 2以上ヒットしていると、ヒットエフェクトが複数表示されてしまう
		/// そのため、初回のヒットでヒットエフェクトを表示して以降は非表示にする
		/// </summary>
		private bool m_bShowHitEffect = true;

		/// <summary>
		/// 初期化処理。
		/// </summary>
		/// <param name="i_SkillPrm">演算パラメータ</param>
		public CNormalAttack(CNormalAttackParam i_SkillPrm, bool i_bAllAttack = false) : base(i_SkillPrm, i_SkillPrm.m_Unit)
		{
			// SetTarget is skipped while the battle is being resumed (m_bContinueInit), which
			// leaves the skill parameter's current targets untouched.
			if (!CBattle.m_Instance.m_bContinueInit)
			{
				m_SkillParam.SetTarget();
			}

			m_bAttackEnd = false;
			m_bSmash = false;
			m_bFriendlyFire = false;

			// m_bAllAttack decides which souvenir-skill interrupt is used for fallen units, which
			// reserved attacks ChangeTarget retargets, and whether Process waits for the whole
			// chain before finishing.
			m_bAllAttack = i_bAllAttack;
		}

		#region override

		/// <summary>
		/// 演算を行う。
		/// </summary>
		public override void PreCalc()
		{
			//行動できない状態異常の場合
			if (m_ActUnit.m_StatusEffectMgr.LotOccProbability("abnml_50"))
			{
				// On a successful lottery for abnml_50 no damage is computed, and only a target
				// already at 0 HP is resolved. m_ActResult is not assigned on this path, and
				// Process checks for that.
				Misfire();
				return;
			}

			// Any one of these four intercept states also turns the attack into a misfire.
			if (m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_43") ||
				m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_64") ||
				m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_78") ||
				m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_85"))
			{
				Misfire();
				return;
			}

			CNormalAttackParam param
			= m_SkillParam as CNormalAttackParam;

			// Only the first effect entry is used for a normal attack. With no targets, PreCalc
			// returns without a result and Process skips the animation.
			CSkillEffect a_skill_effect = m_SkillParam.m_Effects[0].m_SkillEffect;
			IReadOnlyList<AbstractUnit> targets = a_skill_effect.GetTargets();

			if (targets.Count == 0)
			{
				return;
			}

			// ターゲット
			AbstractUnit target_unit = targets[0];

			// arr_unit holds all allies and front enemies, and the loops below check it for null
			// entries. It is reused to flag other fallen units, to roll pre-action effects and to
			// reset status states after the calculation.
			List<AbstractUnit> arr_unit = new List<AbstractUnit>();
			arr_unit.AddRange(CUnitManager.m_Instance.m_AllyUnits);
			arr_unit.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);

			// In an all-attack chain the chosen target may already be at 0 HP from an earlier
			// attack in the same turn, so a new target is looked for before any damage is
			// computed.
			if (m_bAllAttack && target_unit.GetHp() == 0L)
			{
				IReadOnlyList<AbstractCommand> arr_command = CBattle.m_Instance.m_Action.GetActCommandList();
				CSkillCommand skill = null;
				// The walk runs from newest to oldest and stops at the first command with a
				// result; skill is left null when none has one: the target fell in an earlier
				// pass, has no guts to ask for, and is retargeted as a target without guts.
				for (int i = arr_command.Count - 1; i >= 0; i--)
				{
					skill = arr_command[i] as CSkillCommand;
					if (skill.IsExistActResult())
					{
						break;
					}
					else
					{
						skill = null;
					}
				}


				// The retarget runs before the guts check. The old target is flagged dead-tmp and
				// its souvenir skill interrupted only when retargeting succeeded and guts did not
				// apply.
				AbstractUnit a_unit = ChangeTarget(a_skill_effect, target_unit);
				if (a_unit != null)
				{// ターゲット変更成功
					if (skill == null || !skill.ProcGuts(target_unit))
					{//根性ではない
						target_unit.m_Param.SetDeadTmp();
						if (m_bAllAttack)
						{
							target_unit.m_Param.InterruptLastSouvenirSkill();
						}
						else
						{
							target_unit.m_Param.InterruptNowSouvenirSkill();
						}
					}
					// From here on, every calculation uses the replacement unit.
					target_unit = a_unit;
				}
			}
			else if (!m_bAllAttack && target_unit.m_Param.IsDeadTmp())
			{
				// When this attack is not part of an all-attack chain but its target is already
				// flagged dead-tmp, the newest command that has a result is found the same way and
				// asked about guts.
				IReadOnlyList<AbstractCommand> arr_command = CBattle.m_Instance.m_Action.GetActCommandList();
				CSkillCommand skill = null;
				for (int i = arr_command.Count - 1; i >= 0; i--)
				{
					skill = arr_command[i] as CSkillCommand;
					if (skill.IsExistActResult())
					{
						break;
					}
					else
					{
						skill = null;
					}
				}

				// ターゲットが倒される予定
				// 根性持ちかチェック
				if (skill != null && skill.ProcGuts(target_unit))
				{
					//根性ある
					if (m_bAllAttack)
					{
						target_unit = ChangeTarget(a_skill_effect, target_unit);
					}
				}
				else
				{
					//根性ない
					AbstractUnit a_unit = ChangeTarget(a_skill_effect, target_unit);
					// When ChangeTarget finds nobody, target_unit stays on the flagged unit, and
					// the dead-tmp check below then ends PreCalc.
					if (a_unit != null)
					{// ターゲット変更成功

						if (m_bAllAttack)
						{
							target_unit.m_Param.InterruptLastSouvenirSkill();
						}
						else
						{
							target_unit.m_Param.InterruptNowSouvenirSkill();
						}
						target_unit = a_unit;
					}
				}

			}

			if (target_unit == null)
			{// ユニットがいない場合、敵がもう何もしない場合ここを通過する
				return;
			}

			// Attacking a unit that is dead or flagged dead-tmp produces no result, so Process
			// will skip this command.
			if (target_unit.m_Param.IsDead() || target_unit.m_Param.IsDeadTmp())
			{
				return;
			}

			//ターゲット以外に倒れるの予定のユニットの確認
			foreach (AbstractUnit unit in arr_unit)
			{
				// Catches units outside the target list whose HP is already 0 but are not yet
				// flagged. In an all-attack only units without a souvenir skill are flagged;
				// otherwise each such unit is flagged and its current souvenir skill interrupted.
				if (unit != null && !targets.Contains(unit) && unit.m_Param.m_Hp == 0L && !unit.m_Param.IsDeadTmp())
				{
					if (m_bAllAttack)
					{
						if (unit.m_Param.m_SouvenirSkill == null)
						{
							unit.m_Param.SetDeadTmp();
							if (m_bAllAttack)
							{
								unit.m_Param.InterruptLastSouvenirSkill();
							}
							else
							{
								unit.m_Param.InterruptNowSouvenirSkill();
							}
						}
					}
					else
					{
						unit.m_Param.SetDeadTmp();

						unit.m_Param.InterruptNowSouvenirSkill();
					}
				}
			}

			// m_UsingSkillParam stays set for the rest of the calculation and is cleared at its
			// end; Process sets it again while animating.
			m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;
			m_ActUnit.m_Param.m_WaveActNum++;

			/*========================================
			 * 全フィールドユニットに対して、付加効果の発動抽選処理
			 *========================================
			 */
			CSkillCommand.TargetSkillContext current_cont = null;
			// Each field unit first rolls its pre-action status effects. If it holds an exc_45
			// effect in the Occ or Used state, the first one found is stored as m_GutsActive in
			// that unit's target context. ApplyTrueDamage then runs for the unit.
			CBattle.Log($"━━━　全ユニットの付加効果発動判定　開始　━━━", false);

			foreach (AbstractUnit unit in arr_unit)
			{
				if (unit == null)
				{
					continue;
				}
				unit.m_StatusEffectMgr.LotOccurActBefore(m_SkillParam);

				CStatusEffect[] arr_guts = unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_45" &&
				(x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)).ToArray();
				if (arr_guts.Length > 0)
				{
					current_cont = GetTargetContext(unit);
					current_cont.m_GutsActive = arr_guts[0];
				}

				ApplyTrueDamage(unit);
			}

			CBattle.Log($"━━━　全ユニットの付加効果発動判定　完了　━━━", false);

			UpdatePreHitPassiveSkill();

			/*========================================
			 * 必殺トリガーの処理
			 *========================================
			 */
			CBattle.m_Instance.m_Action.m_SmashTrigger.Add(target_unit as CEnemyUnit);
			// The target is cast to CEnemyUnit, so the smash trigger receives null when the target
			// is an ally. m_bSmash later selects the camera shake, the smash voice and the
			// knockback in Hit.
			m_bSmash = CBattle.m_Instance.m_Action.m_SmashTrigger.IsSuccess();

			/*========================================
			 * 演算処理
			 *========================================
			 */
			{//演算
				//ダメージ表示合計数
				int all_num = a_skill_effect.m_HitMax;
				// Process waits until m_HitNum reaches m_AllEffHitMax, so the number of Hit calls
				// equals m_HitMax even when the attack runs two passes.
				m_HpDmgHitMax = all_num;
				m_AllEffHitMax = all_num;

				Dictionary<AbstractUnit, List<CStatusEffect>> a_dic_add_status;

				param.m_Effects[0].m_SkillEffect.m_HitNum = 0;

				m_ActResult = new List<SkillEffectResult>();

				List<List<Dictionary<AbstractUnit, ActionResult>>> a_list_results = new List<List<Dictionary<AbstractUnit, ActionResult>>>();

				List<CStatusEffect> added = new List<CStatusEffect>();

				// The hit type here and the critical roll below are decided once for the target
				// and shared by every hit of every pass.
				BattleDefine.HitType hit_type = CheckHitDamage(target_unit);

				//攻撃回数増加
				List<CStatusEffect> a_effect_list = m_ActUnit.m_StatusEffectMgr.Exec(new string[] { "exc_9" });

				// The pass count becomes 2 if any returned effect with ID exc_9 is not in the None
				// state. Example: m_HitMax 3 with exc_9 active gives a_list_results of 2 lists × 3
				// hits, and each of the 3 Hit calls shows two damage numbers.
				int hit_count = 1;
				if (a_effect_list.Where(x => x.m_ActiveState != CStatusEffect.ActiveState.None && x.m_SkillEffect.m_SkillEffectID == "exc_9").Count() > 0)
				{
					hit_count = 2;
				}

				// New status effects are collected per target, and only the first hit of the first
				// pass carries them, so their popups appear once.
				a_dic_add_status = m_ActUnit.m_StatusEffectMgr.ExecAttach(a_skill_effect.GetTargets(), added);

				bool b_critical = m_ActUnit.CheckCritical(target_unit);

				CBattleHistory.HitContext current_hit = null;

				//戦闘履歴追加
				m_LogAct.m_ActUnit = m_ActUnit;
				// The history keeps one HitContext per computed hit for the target, across both
				// passes.
				m_LogAct.m_Hits = new Dictionary<AbstractUnit, List<CBattleHistory.HitContext>>();
				m_LogAct.m_Hits.Add(target_unit, new List<CBattleHistory.HitContext>());
				m_LogAct.m_Smash = m_bSmash;
				//------------------

				for (int all_hit_count = 0; all_hit_count < hit_count; all_hit_count++)
				{
					// m_HitNum restarts in each pass, so every CHitContext sees hit numbers
					// 1..all_num again.
					a_skill_effect.m_HitNum = 0;

					bool is_critical_hit = false;

					List<Dictionary<AbstractUnit, ActionResult>> a_results = new List<Dictionary<AbstractUnit, ActionResult>>();
					for (int q = 0; q < all_num; q++)
					{
						a_skill_effect.m_HitNum++;

						CHitContext hit_context = new CHitContext(a_skill_effect, target_unit);
						hit_context.Apply();

						hit_context.m_HitType = hit_type;

						current_hit = new CBattleHistory.HitContext();

						Dictionary<AbstractUnit, ActionResult> a_result = new Dictionary<AbstractUnit, ActionResult>();

						ActionResult action_result = new ActionResult();

						if (all_hit_count == 0 && q == 0)
						{
							if (a_dic_add_status.ContainsKey(target_unit))
							{
								action_result.m_NewStatusEffect.AddRange(a_dic_add_status[target_unit]);
							}
						}
						int sp_gen = 0;
						if (hit_context.m_HitType == BattleDefine.HitType.Hit)
						{//攻撃が成功
							hit_context.m_Critical = b_critical;

							//ダメージ計算
							is_critical_hit = hit_context.m_Critical ? hit_context.m_Critical : is_critical_hit;
							// The damage formula is chosen by the attack category. Any other
							// category leaves m_DamageValue at whatever CHitContext.Apply
							// produced.
							if (m_SkillParam.m_Category == BattleDefine.AtkCategory.Physical)
							{
								hit_context.m_DamageValue = m_ActUnit.GetPhyDamage(hit_context);
							}
							else if (m_SkillParam.m_Category == BattleDefine.AtkCategory.Special)
							{
								hit_context.m_DamageValue = m_ActUnit.GetSpeDamage(hit_context);
							}
							else if (m_SkillParam.m_Category == BattleDefine.AtkCategory.Multiple)
							{
								hit_context.m_DamageValue = m_ActUnit.GetMultipleDamage(hit_context);
							}

							current_cont = GetTargetContext(target_unit);

							//固定ダメージ
							if (current_cont.m_TrueDamage < 0L)
							{//固定ダメージを軽減
								// A negative m_TrueDamage is a pool of reduction used up across
								// hits. Example: a pool of -300 against a 200 hit gives 0 damage
								// and leaves -100; against a 500 hit it gives 200 damage and the
								// pool becomes 0.
								long i_cut_value = -current_cont.m_TrueDamage;
								if (hit_context.m_DamageValue < i_cut_value)
								{
									i_cut_value = hit_context.m_DamageValue;
									current_cont.m_TrueDamage += i_cut_value;
									hit_context.m_DamageValue = 0L;
								}
								else
								{
									hit_context.m_DamageValue -= i_cut_value;
									current_cont.m_TrueDamage = 0L;
								}

								string param_id = target_unit.m_Param.GetParamID();
								CBattle.Log($"固定ダメージ軽減[{i_cut_value}] 対象[{param_id}:{target_unit.m_Param.GetName()}]", false);
							}

							UsedTrueDamage(target_unit);

							// Self-damage is clamped to leave 1 HP. Example: HP 50 and damage 80
							// give 49.
							if (m_ActUnit == target_unit && m_ActUnit.m_Param.m_Hp <= hit_context.m_DamageValue)
							{//自傷で殺さないようにする
								hit_context.m_DamageValue = m_ActUnit.m_Param.m_Hp - 1;
							}

							GetDamageTypeCompatibility(target_unit, a_skill_effect, m_ActUnit.m_Param.m_TypeID, hit_context);

							//ダメージ計算以降
							if (m_ActUnit is CAllyUnit)
							{
								// HP is reduced only further down, so overkill here means the
								// target was already at 0 HP before this hit.
								hit_context.m_Overkill = (target_unit.m_Param.m_Hp == 0L);
							}
						}
						else
						{//ミスの場合ダメージ等は0にしておく
							hit_context.m_DamageValue = 0L;
						}

						// HP changes now, during the calculation; the displayed m_HpUI is handled
						// separately and is what Process and Hit check. Only damage to enemies
						// counts toward the achievement total.
						target_unit.AddHp(-hit_context.m_DamageValue);
						if (target_unit is CEnemyUnit)
						{
							CBattle.m_Instance.m_Achievement.m_TotalDamage += hit_context.m_DamageValue;
						}

						action_result.m_Damage = current_hit.m_HpDamage = hit_context.m_DamageValue;
						action_result.m_Heal = hit_context.m_HealValue;
						action_result.m_HitType = hit_context.m_HitType;
						action_result.m_bCritical = hit_context.m_Critical;
						action_result.m_SphereGen = sp_gen;
						action_result.m_bOverkill = hit_context.m_Overkill;
						action_result.m_SkillEffectResult = CSkillEffect.AddResult.Success;

						current_hit.m_Killer = hit_context.m_Killer > 0d;
						current_hit.m_Overkill = hit_context.m_Overkill;
						current_hit.m_Critical = hit_context.m_Critical;

						//根性の効果終了
						target_unit.m_StatusEffectMgr.Delete("abnml_78");

						//戦闘履歴追加
						m_LogAct.m_Hits[target_unit].Add(current_hit);

						a_result.Add(target_unit, action_result);
						a_results.Add(a_result);

						// m_LastDamageHit collects every ActionResult per target, across all
						// passes, in order.
						if (m_LastDamageHit.ContainsKey(target_unit))
						{
							m_LastDamageHit[target_unit].Add(action_result);
						}
						else
						{
							m_LastDamageHit.Add(target_unit, new List<ActionResult>() { action_result });
						}
					}
					a_list_results.Add(a_results);
				}


				// One SkillEffectResult covers the single effect, and Hit always reads
				// m_ActResult[0].
				m_ActResult.Add(new SkillEffectResult() { m_SkillEffect = a_skill_effect, m_Result = a_list_results });

				//SP増加
				GenerateSP(null);

				//固定ダメ回復数
				int hit_num = m_LogAct.m_Hits[target_unit].Count;
				// Any positive true damage left in the pool is added once, after all passes, to
				// the last recorded hit. The entry is written back after it is changed.
				current_hit = m_LogAct.m_Hits[target_unit][hit_num - 1];

				current_cont = GetTargetContext(target_unit);

				if (current_cont.m_TrueDamage > 0L)
				{//固定ダメージ回復
					// Example: a last hit of 120 with a remaining pool of 40 is shown as 160, and
					// HP drops by another 40. A self-hit is capped again so that 1 HP remains.
					if (m_ActUnit == target_unit && m_ActUnit.m_Param.m_Hp <= current_cont.m_TrueDamage)
					{//自傷で殺さないようにする
						current_cont.m_TrueDamage = m_ActUnit.m_Param.m_Hp - 1;
					}

					current_hit.m_HpDamage += current_cont.m_TrueDamage;

					m_LastDamageHit[target_unit].Last().m_Damage += current_cont.m_TrueDamage;

					m_LogAct.m_Hits[target_unit][hit_num - 1] = current_hit;

					target_unit.AddHp(-current_cont.m_TrueDamage);

					string param_id = target_unit.m_Param.GetParamID();
					CBattle.Log($"固定ダメージプラス[{current_cont.m_TrueDamage}] 対象[{param_id}:{target_unit.m_Param.GetName()}]", false);
				}


				if (target_unit.m_Param.m_Hp == 0L)
				{//やられた


					// A target that reached 0 HP is resolved here, unless the attacker is an ally
					// and IsNextNormalAttackTarget reports that a following normal attack still
					// aims at this unit.
					if ((m_ActUnit is CAllyUnit && CBattle.m_Instance.m_Action.IsNextNormalAttackTarget(this, target_unit)) == false)
					{
						//倒れたユニットに対して根性をするかを聞く
						if (!ProcGuts(target_unit))
						{//根性ではない
							m_LastDamageHit[target_unit].Last().m_bDead = true;
							if (!target_unit.m_Param.IsDeadTmp())
							{
								target_unit.m_Param.SetDeadTmp();

								if (m_bAllAttack)
								{
									target_unit.m_Param.InterruptLastSouvenirSkill();
								}
								else
								{
									// This path uses InterruptNextSouvenirSkill, where the
									// retarget paths above use Now; an all-attack uses Last on
									// both.
									target_unit.m_Param.InterruptNextSouvenirSkill();
								}
							}

							current_hit.m_Dead = true;
							m_LogAct.m_Hits[target_unit][hit_num - 1] = current_hit;
						}
					}
				}

				// After the calculation every status on every field unit returns to None, and
				// those that were Used have their act count raised. States set by this attack's
				// lotteries therefore last only for this attack.
				foreach (AbstractUnit unit in arr_unit)
				{
					if (unit != null)
					{
						foreach (CStatusEffect status in unit.m_StatusEffectMgr.GetList())
						{
							if (status.m_ActiveState == CStatusEffect.ActiveState.Used)
							{
								status.AddActCount();
							}
							status.m_ActiveState = CStatusEffect.ActiveState.None;
						}
					}
				}

				ActSkillEffect();

				CBattleHistory.m_Instance.AddAct(m_LogAct);

				//敵のパターン参照
				foreach (CEnemyUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
				{
					(unit.m_Param as CEnemyParam).m_ActionPattern?.TryNextActionPattern(m_LogAct);
				}

				// Enemy action patterns have been handed this attack's history entry just before
				// the skill parameter is released.
				m_ActUnit.m_Param.m_UsingSkillParam = null;
			}
		}

		/// <summary>
		/// 行動できない場合の演算
		/// </summary>
		private void Misfire()
		{
			// Misfire computes no damage. It settles a target left at 0 HP: the newest command
			// with a result is asked about guts and, if guts does not apply, marks the unit dead.
			// If no command has a result, nothing happens.
			IReadOnlyList<AbstractUnit> targets = m_SkillParam.m_Effects[0].m_SkillEffect.GetTargets();

			if (targets.Count == 0)
			{
				return;
			}

			AbstractUnit target_unit = targets[0]; // ターゲット

			if (target_unit.m_Param.m_Hp == 0L)
			{
				if ((m_ActUnit is CAllyUnit && CBattle.m_Instance.m_Action.IsNextNormalAttackTarget(this, target_unit)) == false)
				{
					IReadOnlyList<AbstractCommand> arr_command = CBattle.m_Instance.m_Action.GetActCommandList();
					CSkillCommand skill = null;
					for (int i = arr_command.Count - 1; i >= 0; i--)
					{
						skill = arr_command[i] as CSkillCommand;
						if (skill.IsExistActResult())
						{
							break;
						}
						else
						{
							skill = null;
						}
					}

					//倒れたユニットに対して根性をするかを聞く
					if (skill != null && !skill.ProcGuts(target_unit))
					{//根性ではない
						skill.SetDead(target_unit);
					}
				}
			}
		}

		/// <summary>
		/// 初期化処理。
		/// 演算
		/// </summary>
		public override void Initialize()
		{
			// PreCalc needs the center position from SetCenterPos. m_Pos is recorded afterwards as
			// the base that UpdateAttackStart adds m_PosOffset to.
			string logID = m_ActUnit.m_Param.GetParamID();
			CBattle.Log($"【通常攻撃】[{logID}:{m_ActUnit.m_Param.GetName()}] 開始", true);

			m_CharacterAnimeName = m_SkillParam.m_AnimationName;
			m_bRanged = m_SkillParam.m_bRanged;

			SetCenterPos();

			PreCalc();

			m_Pos = m_ActUnit.m_Spine.transform.position;
		}

		/// <summary>
		/// 通常攻撃演出初期化
		/// </summary>
		public void InitAllAttack()
		{
			// m_bNextAttack becomes true only when the next command is an all-attack CNormalAttack
			// that has a result, an attacker who is not dead, and a first target on the opposite
			// side. Otherwise it keeps its current value.
			if (!IsExistActResult())
			{
				return;
			}

			List<AbstractCommand> arr_next_commands = CBattle.m_Instance.m_Action.GetActNextSkillCommands(this);

			//次の攻撃などの処理
			if (arr_next_commands.Count > 0)
			{
				CNormalAttack attack = arr_next_commands[0] as CNormalAttack;
				bool is_fm = false;
				if (attack != null)
				{
					CSkillEffect skill_eff = attack.m_SkillParam.m_Effects[0].m_SkillEffect;
					if (skill_eff.GetTargets() != null && skill_eff.GetTargets().Count > 0)
					{
						AbstractUnit unit = skill_eff.GetTargets()[0];

						//フレンドリーファイア
						if (m_ActUnit is CAllyUnit && unit is CAllyUnit ||
							m_ActUnit is CEnemyUnit && unit is CEnemyUnit )
						{
							is_fm = true;
						}

						m_bNextAttack = (attack.m_bAllAttack && attack.IsExistActResult() && !attack.m_ActUnit.m_Param.IsDead() && !is_fm);
					}
				}
			}
		}

		/// <summary>
		/// 演出を能動的に進める。
		/// </summary>
		public override IEnumerator Process()
		{
			CSkillEffect a_skill_effect = m_SkillParam.m_Effects[0].m_SkillEffect;

			//ダメージ0ならこの先の演出は表示しない
			if (m_ActResult == null || m_ActUnit.m_Param.m_HpUI == 0L || a_skill_effect.GetTargets().Count == 0)
			{
				Next();//この先無理だから次へ
				yield break;
			}
			AbstractUnit a_target_unit = a_skill_effect.GetTargets()[0];
			if (a_target_unit == null || a_target_unit.m_Param.IsDead())
			{
				Next(); //この先無理だから次へ
				yield break;
			}

			CBattle.Log("[direction start] " + m_SkillParam.GetLogName(), false);

			// The effect timeline and the hit event delegates are prepared before any camera move,
			// so both exist when the animation starts.
			LoadEffectTimeline();

			// イベント用のデリゲート設定
			CheckHitEvent();
			
			m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;

			// m_bAttackStartEnd is true for attacks that take over a running chain. Units hidden
			// here are recorded in m_HiddenSpines, so each is hidden only once per chain.
			if (m_bAttackStartEnd == false && (m_ActUnit is CEnemyUnit == false || m_ActUnit.m_Param.m_Size != BattleDefine.UnitSize.LL || m_bRanged == false))
			{//追加攻撃の時はワイプしない　大型敵の遠距離攻撃はワイプしない
				CBattleCamera btlCamera = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
				if (btlCamera.transform.position != m_ActGroupCenterPos)
				{

					if (m_ActUnit is CAllyUnit) btlCamera.PlayAnime("atk_player1");
					else btlCamera.PlayAnime("atk_enemy1");

					btlCamera.Move(m_ActGroupCenterPos, 0, Vector3.zero, CCounter.EType.Linear);

					if (m_ActUnit is CAllyUnit)
					{
						//敵を全員非表示
						foreach (CEnemyUnit enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
						{
							//敵はすべて透過（スプライト非表示）
							if (CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(enemy) == false)
							{
								enemy.Hidden();
								CBattle.m_Instance.m_Action.m_HiddenSpines.Add(enemy);
								//スフィアも非表示
								CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere").gameObject.SetActive(false);
								(enemy.m_Param as CEnemyParam).m_InfoUI.HiddenEnemyInfo();
							}

						}
					}
					else if (m_ActUnit is CEnemyUnit)
					{
						//味方を全員非表示
						foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
						{
							if (unit != null && CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(unit) == false)
							{
								unit.Hidden();
								CBattle.m_Instance.m_Action.m_HiddenSpines.Add(unit);
							}
						}
					}

					//position移動を待たる
					yield return new WaitForSeconds(0.1f); //位置調整
				}
			}

			//スペシャルスキル演出前にステータスエフェクトを処理する
			yield return BeforeStatusEffect();

			// The timeline is sorted at the attacker's mesh sorting order so the effect draws at
			// the attacker's depth.
			if(m_SelfEffectTimelineObj != null)
            {
				//タイムラインの親のGet
				var director = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
				director.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
				director.Play();
            }

			m_SkillParam.CheckAnimation();
			m_ActUnit.Play(m_SkillParam.m_AnimationName, false);

			CBattle.m_Instance.PlayVoice(m_ActUnit, m_SkillParam.m_PlayVoiceCategory);

			// m_PosOffset is the vector from attacker to target, moved 6 units on x toward the
			// attacker's side and 0.5 back on z. Example: a raw x offset of 20 becomes 26 when an
			// ally attacks an enemy. For a same-side target x and y are zeroed, so only z changes.
			m_PosOffset = a_target_unit.m_Spine.transform.localPosition - m_ActUnit.m_Spine.transform.localPosition;

			if (a_target_unit is CEnemyUnit && m_ActUnit is CAllyUnit)
			{
				m_PosOffset.x += 6f;
				m_PosOffset.z -= 0.5f;
			}
			else if (a_target_unit is CAllyUnit && m_ActUnit is CEnemyUnit)
			{
				m_PosOffset.x -= 6f;
				m_PosOffset.z -= 0.5f;
			}
			else
			{//その他
				m_PosOffset.x = m_PosOffset.y = 0;
			}

			// InitEvent stays subscribed until DelInitEvent below; the two must stay paired, or
			// later animations on this unit would still reach this command.
			AddInitEvent();

			// 終了待ち
			WaitWhile wait
				= new WaitWhile(() => !(
				m_bAttackEnd == true && m_HitNum >= m_AllEffHitMax &&
				m_EventName == "Motion_end" && m_PosRate.IsMove() == false));

			// 更新処理実行
			while (wait.MoveNext())
			{
				//追加処理
				m_Event?.Invoke();

				// Each frame runs every listener added to m_Event. The loop ends once the attack
				// has ended, all hits have been shown, the last event was Motion_end, and the
				// position tween has stopped.
				yield return null;
			}

			CBattle.Log("[direction end] " + m_SkillParam.GetLogName(), false);
			//レイヤー戻す
			if (m_bRanged)
			{
				// A ranged attacker's spine returns to the BattleUnit layer after the animation.
				int layer_number = LayerMask.NameToLayer("BattleUnit");
				m_ActUnit.m_Spine.SetLayer(layer_number, true);
			}

			if (CBattleTutorial.m_Instance.m_bFreeSelect == false)
			{
				// Outside free-select tutorial mode, the command holds here while the tutorial
				// asks skill commands to stop.
				yield return new WaitWhile(() => CBattleTutorial.m_Instance.m_bStopSkillCommand);
			}

			//連続攻撃中なら復帰しない
			CBattle.m_Instance.m_Action.RemoveContinuationAtk(this);
			// This command leaves the continuation list first. The camera, the unit colors and the
			// unit positions are restored only when no chained attack remains.
			if (CBattle.m_Instance.m_Action.GetContinuationAtkCount() == 0)
			{
				RevertCamera();

				// ユニットを元の位置に戻す
				if (m_ActUnit is CAllyUnit)
				{
					foreach (AbstractUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
					{
						if (unit != null)
						{
							unit.m_MeshRenderer.material.SetColor("_Color", new Color(1f, 1f, 1f, 1f));

							unit.m_Spine.transform.position = unit.m_FrontPos;
						}
					}
				}
				else if (m_ActUnit is CEnemyUnit)
				{
					foreach (AbstractUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
					{
						if (unit != null)
						{
							unit.m_MeshRenderer.material.SetColor("_Color", new Color(1f, 1f, 1f, 1f));

							unit.m_Spine.transform.position = unit.m_FrontPos;
						}
					}
				}

				m_ActUnit.m_Spine.transform.position = m_ActUnit.m_FrontPos;

				CUnitManager.m_Instance.Sorting();
			}

			DelInitEvent();

			/* 攻撃エフェクト */
			GameObject.Destroy(m_SelfEffectTimelineObj);

			DestroyEffect();

			if (m_bAllAttack)
			{
				// In an all-attack each command waits until the whole chain has drained before
				// AfterProcess runs.
				yield return new WaitWhile(() => CBattle.m_Instance.m_Action.GetContinuationAtkCount() > 0);
			}

			m_ActUnit.m_Param.m_UsingSkillParam = null;

			// 処理終了ルーチンを回す。
			yield return AfterProcess(null);
		}

		/// <summary>
		/// エフェクトのタイムラインの読み込み
		/// </summary>
		private void LoadEffectTimeline()
        {
			// With the graphic option off no timeline is loaded; m_SelfEffectTimelineObj then
			// stays null, and Process skips starting it.
			if (CGameWork.m_OptionData.m_bGraphicBtlBgAnime == false)
			{
				return;
			}

			if (m_SkillParam.m_ActEffectName != "")
			{
				// The cache key is per unit ID, so repeated normal attacks by one unit can share
				// the loaded prefab.
				string cache = m_ActUnit.m_ID + ":normal_attack";
				string path = "AssetData_attack/" + m_SkillParam.m_ActEffectName + ".prefab";
				m_SelfEffectTimelineObj = CResource.LoadPrefab(path, cache, m_ActUnit.m_Spine.transform, SelbeDex.UtDefine.EAssetBundleType.Effect);
				ErrorCheckEffect(m_SelfEffectTimelineObj);
				if (m_SelfEffectTimelineObj != null)
				{
					/* レイヤーを変更しておく */
					int layer_number = LayerMask.NameToLayer("BattleUnit");
					m_SelfEffectTimelineObj.SetLayer(layer_number, true);

					//エフェクトの反転がエフェクトに適用されていない問題が発生しているため対応する
					Vector3 Scale = new Vector3(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);

					// The effect copies the skeleton's X scale, including its sign, and uses the
					// absolute Y scale, so the effect faces the same way as the unit.
					m_SelfEffectTimelineObj.transform.localScale = Scale;
				}
			}
		}

		/// <summary>
		/// 当たりイベントを登録
		/// </summary>
		private void AddInitEvent()
		{
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event += InitEvent;
		}

		/// <summary>
		/// 当たりイベントを削除
		/// </summary>
		private void DelInitEvent()
		{
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event -= InitEvent;
		}

		/// <summary>
		/// スパインアニメの当たりイベント
		/// </summary>
		/// <param name="trackEntry"></param>
		/// <param name="e"></param>
		private void InitEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			//とにかく通常攻撃終わりな状態
			if (trackEntry.Animation.Name == "idle_a")
			{
				// Any event from idle_a counts as the end of the motion, whatever its name.
				m_EventName = "Motion_end";

				return;
			}

			//攻撃アニメーション以外のイベントは無視する
			if (trackEntry.Animation.Name != m_SkillParam.m_AnimationName)
			{
				return;
			}

			// m_bIgnoreEvent is set at Attack_start while the chain is still open, and from then
			// on the rest of this animation's events are dropped.
			if (m_bIgnoreEvent)
            {
				return;
            }

			//イベント名取得
			if (e.ToString() != "")
			{
				// m_EventName keeps the last non-empty event name, which the Process wait compares
				// against Motion_end.
				m_EventName = e.ToString();
			}

			//攻撃の当たり判定
			if (e.ToString() == "Hit")
			{
				// m_HitEventCount counts Hit events, and the smash voice plays only on the first
				// one.
				m_HitEventCount++;
				
				if (m_HitEventCount == 1 && m_bSmash == true)
				{
					CBattle.m_Instance.PlayVoice(m_ActUnit, CGameVoice.Category.smash);
				}

				//遠距離攻撃はここで当たり判定をしない（大型の敵は除く）
				if (m_bFriendlyFire == false && m_SkillParam.m_bRanged)
				{
					if (!(m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL))
					{
						return;
					}
				}
				m_Event.AddListener(Hit);
			}
			//行動開始
			else if (e.ToString() == "Motion_start")
			{
				// Motion_start splits three ways: a same-side target, a large enemy's ranged
				// attack, or an ordinary approach.
				AbstractUnit target_unit = m_SkillParam.m_Effects[0].m_SkillEffect.GetTargets()[0];
				//誤射の場合は特殊な処理で記述
				if ((m_ActUnit is CAllyUnit && target_unit is CAllyUnit) ||
					(m_ActUnit is CEnemyUnit && target_unit is CEnemyUnit))
				{
					m_bFriendlyFire = true;

					//フレンドリファイアの場合　
					//演出が止まってたのが再開
					m_bAttackStartEnd = true;
				}
				//大型の敵の遠距離攻撃
				else if (m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged)
                {
					m_BaseTarget = target_unit;
					
					CBattle.m_Instance.m_Action.AddContinuationAtk(this);
					CBattle.m_Instance.m_Action.m_bContinuationClosed = true;

					m_Event.AddListener(UpdateMotionStart);

				}
				else
				{
					// Melee attacks start a jump timer of 0.1 s divided by battle speed; at speed
					// 2 that is 0.05 s. A ranged attack leaves attactime at 0, which the camera
					// timer then uses.
					float attactime = 0f;

					if (m_SkillParam.m_bRanged == false)
					{
						m_JumpTimer.Set(0);
						attactime = 0.1f / CBattle.m_BtlSpeed;
						m_JumpTimer.MoveTime(1, attactime, CCounter.EType.Linear);
					}

					if (m_bAllAttack == false || (m_bAllAttack == true && m_bNextAttack == false))
					{//連続攻撃ではない場合　カメラ移動
						m_CameraTimer.Set(0);
						m_CameraTimer.MoveTime(1, attactime, CCounter.EType.Linear);
					}

					//演出がここで開始するインスタンス以外は引き継ぎが設定して、演出を止めずにキャラの移動と当たり判定を制御する
					if (m_bAttackStartEnd == false)
					{
						// The start delay is 50/60 s for ranged and 30/60 s for melee, divided by
						// battle speed; at speed 2 that gives about 0.417 s and 0.25 s. The attack
						// then joins the continuation list.
						if (m_SkillParam.m_bRanged)
						{
							m_EventTimer.Set(0f);
							attactime = (50.0f / 60.0f) / CBattle.m_BtlSpeed;
							m_EventTimer.MoveTime(1f, attactime, CCounter.EType.Linear);
						}
						else
						{
							m_EventTimer.Set(0f);
							attactime = (30.0f / 60.0f) / CBattle.m_BtlSpeed;
							m_EventTimer.MoveTime(1f, attactime, CCounter.EType.Linear);
						}

						CBattle.m_Instance.m_Action.AddContinuationAtk(this);

						CSkillCommand action = CBattle.m_Instance.m_Action.GetContinuationAtk(0);
						if(action != null)
						{//次スキルの最初のターゲットを取る
							// m_BaseTarget is the first target of the command at the head of the
							// continuation list.
							m_BaseTarget = action.m_SkillParam.m_Effects[0].m_SkillEffect.GetTargets()[0];
						}
						m_Event.AddListener(UpdateMotionStart);
					}
				}
			}
			//行動の終了（アニメーション終了）
			else if (e.ToString() == "Motion_end")
			{
				// Switching to a looping idle_a means later events from it are handled by the
				// first branch.
				m_ActUnit.Play("idle_a", true);
			}
			else if(e.ToString() == "Attack_start")
            {
				//前回の通常攻撃の演出が継続してないかどうか。
				if (m_bAttackStartEnd == false)
				{
					// While the chain is still open, a melee attacker pauses here and
					// UpdateAttackStart resumes it.
					if (!CBattle.m_Instance.m_Action.m_bContinuationClosed)
					{
						//残りの待ち時間が通常攻撃の演出に影響するのでこのまま継続する。
						m_bIgnoreEvent = true;
						if (m_SkillParam.m_bRanged == false)
						{
							//クールタイムの間にユニットが攻撃モーションに入る
							m_ActUnit.Pause();
						}
					}
				}
				//連続演出中。現在表示しているダメージが終わって、インスタンスが次の演出を開始した。
				else
				{
					if (m_SelfEffectTimelineObj)
					{
						var director = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
						director.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
					}
				}


			}
			else if (e.ToString() == "Attack_end")
			{
				// Friendly fire goes straight to the move step. Melee first waits on a 0.05 s
				// (battle-speed scaled) return jump, and ranged goes straight to Move.
				if (m_bFriendlyFire)
				{//誤射なら　射撃後のカメラ移動
					m_bAttackEnd = true;
					m_SeqAttackEnd = SeqAttackEnd.Move;

					m_Event.AddListener(UpdateAttackEnd);
				}
				else
				{
					float attactime = 0f;

					if (m_SkillParam.m_bRanged == false)
					{
						m_JumpTimer.Set(0);
						attactime = 0.05f / CBattle.m_BtlSpeed;
						m_JumpTimer.MoveTime(1, attactime, CCounter.EType.Linear);
						m_SeqAttackEnd = SeqAttackEnd.WaitJump;
					}
					else
					{
						m_SeqAttackEnd = SeqAttackEnd.Move;
					}

					m_Event.AddListener(UpdateAttackEnd);
				}
			}
		}

		/// <summary>
		/// 通常攻撃開始処理更新
		/// </summary>
		override protected void UpdateAttackStart()
		{
			// Nothing happens until the start delay set at Motion_start has run out.
			m_EventTimer.Update();
			if (m_EventTimer.IsMove())
			{
				//ディレイ中はスキップ
				return;
			}

			if (m_SkillParam.m_bRanged == false)
			{
				m_PosRate.Update();
				// The melee position is interpolated from m_Pos along m_PosOffset by the tween
				// rate.
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
			}
			else
			{
				// Only the command at the head of the continuation list starts its ranged hits
				// from here; later ones are started by the preceding command's Hit.
				if (CBattle.m_Instance.m_Action.GetContinuationAtk(0) == this)
				{
					//射撃はコンボ中でも一旦停止する。
					SetRangedHit();
				}

				//クールタイムの間にユニットが攻撃モーションに入る
				m_ActUnit.Resume();

			}

			if (!m_PosRate.IsMove())
			{
				// When the tween stops, the unit is snapped to the final position and this
				// listener removes itself.
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetTarget() + m_Pos;
				m_Event.RemoveListener(UpdateAttackStart);
			}

			CUnitManager.m_Instance.Sorting();

		}

		/// <summary>
		/// 遠距離攻撃のヒット開始
		/// </summary>
		private void SetRangedHit()
		{
			// SetRangedHit adds Hit behind a delay taken from the continuation wait time for this
			// command. Large enemies get Hit through InitEvent instead.
			if (m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL)
			{
				//大型の敵は攻撃判定をしない
				return;
			}

			if (m_SkillParam.m_bRanged)
			{
				m_EventTimer.Set(0f);
				m_EventTimer.Move(1f, CBattle.m_Instance.m_Action.GetContinuationAtkWaitTime(this), CCounter.EType.Linear);

				m_Event.AddListener(Hit);
			}
		}

		/// <summary>
		/// ダメージレート処理
		/// </summary>
		private void Hit()
		{
			//何ヒット目かで処理の進行もしてるのでそうしないといけない
			if (m_HitNum >= m_AllEffHitMax)
			{
				// Hit keeps returning once every hit has been shown, resuming a ranged attacker,
				// since the listener may stay registered.
				if (m_SkillParam.m_bRanged)
				{
					m_ActUnit.Resume();
				}


				return;
			}

			if (m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL)
			{
				// 大型の敵は待ち時間とコンボチェックを行わない
			}
			else
			{
				//待ち時間
				if (m_SkillParam.m_bRanged)
				{
					m_EventTimer.Update();
					if (m_EventTimer.IsMove())
					{
						//ディレイ中はスキップ
						return;
					}
				}

				//射撃はコンボ中でも一旦停止する。
				List<CSkillCommand> arr_command = CBattle.m_Instance.m_Action.GetNextContinuationAtks(this);
				// When the next chained command is a ranged normal attack, its hits are started
				// now, so shots in a chain overlap.
				if (arr_command.Count > 0 && arr_command[0].m_SkillParam.m_bRanged)
				{
					CNormalAttack normal_attack = arr_command[0] as CNormalAttack;
					if (normal_attack != null)
					{
						normal_attack.SetRangedHit();
					}
				}
			}

			//前回の処理が終わってから
			m_HitWaitCounter.Update();
			// Hits are spaced by m_HitDuration through m_HitWaitCounter.
			if (m_HitWaitCounter.IsMove())
			{
				//ディレイ中はスキップ
				return;
			}


			HitStop();

			m_HitWaitCounter.Set(0);
			m_HitWaitCounter.Move(1, m_HitDuration, CCounter.EType.Linear);

			// 処理
			m_HitNum++;


			if (m_bSmash == true)
			{
				CBattle.m_Instance.m_BtlMap.GetBtlCamera().PlayShake(CBattleCamera.Shake.Smash);
			}
			else
			{
				CBattle.m_Instance.m_BtlMap.GetBtlCamera().PlayShake(CBattleCamera.Shake.Normal);
			}

			CSkillEffect skill_effect = m_ActResult[0].m_SkillEffect;
			List<List<Dictionary<AbstractUnit, ActionResult>>> action_result_list = m_ActResult[0].m_Result;

			//ターゲット
			AbstractUnit target_unit = skill_effect.GetTargets()[0];

			// A self-targeted attack is marked ended on its first hit.
			if (target_unit == m_ActUnit)
			{
				m_bAttackEnd = true;
			}

			//ヒット系
			bool criticalHit = false;
			bool is_dmg = false;
			int count = action_result_list.Count;
			// The loop runs once per pass, so an exc_9 double attack shows both passes' numbers on
			// the same Hit.
			for (int i = 0; i < count; i++)
			{
				ActionResult action_result = action_result_list[i][m_HitNum - 1][target_unit];

				//演算処理で記録しておいた戦闘アクションを保存しておく
				target_unit.m_TakenActionResult.Add(action_result);

				BattleDefine.HitType hit_type = action_result.m_HitType;
				bool in_critical = action_result.m_bCritical;
				long dmg_value = action_result.m_Damage;

				is_dmg |= (dmg_value > 0L);

				criticalHit = action_result.m_bCritical ? true : criticalHit;

				//オーバーキルの処理
				if (action_result.m_bOverkill == true)
				{
					//オーバーキル演出を開始する
					CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().StartOverkillAnime();

					//ダメージを与えた際に対象が死亡したかどうかをフラグで記憶しておく
					m_bOverkill = true;

				}

				target_unit.ShowHpDamageUI(dmg_value, in_critical, m_SkillParam.m_Category, hit_type, m_bSmash, true);

				m_TotalDamage			+= dmg_value;
				m_DamageCount++;

				//SP増減
				if (m_ActUnit is CAllyUnit)
				{
					CAllyUnit unit = null;
					CAllyParam param = null;
					// An ally attacker updates the SP bar of every ally listed in m_SpGen. An
					// enemy attacker updates only the targeted ally, and only for a positive gain.
					foreach (KeyValuePair<AbstractUnit, int> pair in action_result.m_SpGen)
					{
						unit = pair.Key as CAllyUnit;
						if (unit != null)
						{
							param = unit.m_Param as CAllyParam;

							unit.m_RotationPanel.ApplySpBarAsync(param.m_SpUI + pair.Value);
							param.m_SpUI += pair.Value;
						}
					}
				}
				else if (m_ActUnit is CEnemyUnit)
				{
					CAllyUnit unit = target_unit as CAllyUnit;
					if (unit != null)
					{
						CAllyParam param = unit.m_Param as CAllyParam;

						if (action_result.m_SpGen.ContainsKey(unit) && action_result.m_SpGen[unit] > 0)
						{
							unit.m_RotationPanel.ApplySpBarAsync(param.m_SpUI + action_result.m_SpGen[unit]);
							param.m_SpUI += action_result.m_SpGen[unit];
						}
					}
				}

				//スフィア系
				if (!m_SphereObjs.ContainsKey(target_unit))
				{
					m_SphereObjs.Add(target_unit, new List<GameObject>());
				}
				CBattle.m_Instance.m_Sphere.Pool(target_unit, action_result.m_SphereGen, m_SphereObjs[target_unit]);

				//ステータスエフェクト系
				if (action_result.m_bShowHitUI)
				{
					target_unit.AddStatusEffectPopup(action_result.m_NewStatusEffect);
				}

				// Once a status effect has been shown it is no longer provisional.
				foreach (CStatusEffect status_effect in action_result.m_NewStatusEffect)
				{
					status_effect.m_bProvisional = false;
				}
			}

			//ヒットエフェクトを生成 複数回ヒットしているときはファーストヒット時のみに限定する
			if (CGameWork.m_OptionData.m_bGraphicBtlBgAnime && is_dmg)
			{
				// The hit effect and the critical effect play only on the first damaging hit of
				// this command, as m_bShowHitEffect records.
				if (m_bShowHitEffect)
				{
					var Scale = new Vector3(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);

					var Pos = new Vector3(0, 0, 0);

					GameObject hit_effect = target_unit.PlayEffect(m_SkillParam.m_TgtEffectName, "center", Scale, Pos, CBattle.m_BtlSpeed, "BattleUnit");
					m_EffectObjs.Add(hit_effect);

					if (criticalHit)
					{
						hit_effect = target_unit.PlayEffect("cmn_hit_critical", "center", Scale, Pos, CBattle.m_BtlSpeed, "BattleUnit");
						m_EffectObjs.Add(hit_effect);
					}
					m_bShowHitEffect = false;
				}

				
			}

			//根性の効果終了
			target_unit.m_StatusEffectMgr.Delete("abnml_78");

			//死亡判定
			if (target_unit.m_Param.m_HpUI == 0L)
			{//やられた
				bool b_fm = false;
				// b_fm is set when the first following normal attack that has a result targets
				// this unit. The scan stops at that attack or at the first command of another
				// kind.
				List<AbstractCommand> a_next_commands = CBattle.m_Instance.m_Action.GetActNextSkillCommands(this);
				foreach (CSkillCommand command in a_next_commands)
                {
					if (command is CNormalAttack)
					{
						if ((command as CNormalAttack).IsExistActResult())
						{
							//次の攻撃の標的がキルしたユニット
							foreach (KeyValuePair<CSkillEffect, List<AbstractUnit>> pair in command.GetTarget())
							{
								if (pair.Value.Contains(target_unit))
								{
									b_fm = true;
									break;
								}
							}
							break;
						}
					}
					else
					{
						b_fm = false;
						break;
					}

				}


				// The death animation starts only after the final hit, and only if no follow-up
				// attack targets the unit or the unit is an ally, and even then not when guts was
				// used.
				if (m_HitNum >= m_AllEffHitMax)
				{
					if (b_fm == false || (target_unit as CAllyUnit) != null)
					{
						//根性処理
						if (!IsUsedGuts(target_unit))
						{
							//演出が終わる場合だけ行う
							target_unit.EntryActDead(m_bSmash);
						}
						//オーバーキルの演出を終了させる
						CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();

					}
				}
			}

			//やられた場合は処理しないように
			if (!target_unit.m_bDeadStarted && m_ActUnit != target_unit && is_dmg)
			{
				CBattle.m_Instance.PlayVoice(target_unit, CGameVoice.Category.damage, true);

				if (m_bSmash == true)
				{
					target_unit.PlayKnockback();
				}
				else
				{
					target_unit.Play("dmg_a", false);
					target_unit.PlayAdd("idle_a", true);
				}
			}

			//エフェクトの音は非依存
			if (!string.IsNullOrEmpty(skill_effect.m_SeName))
			{
				// The skill effect's sound plays on every hit that reaches this point, whether or
				// not it dealt damage.
				CSound.PlaySE(skill_effect.m_SeName, false);
			}
		}

		/// <summary>
		/// ヒット数を取得
		/// </summary>
		/// <returns>ヒット数</returns>
		public override int GetHitNum()
		{
			// These counters are what the end-of-animation wait in Process compares.
			return m_HitNum;
		}

		/// <summary>
		/// ヒット最大数を取得
		/// </summary>
		/// <returns>ヒット最大数</returns>
		public override int GetHitMax()
		{
			return m_AllEffHitMax;
		}

		/// <summary>
		/// 順番待ちのキャラ分、エネミーのステータスを出すように変更する。
		/// </summary>
		private void ShowTargetEnemyInfo()
		{
			// The indices of front enemies targeted by chained commands are collected; the target
			// is read through each attacker's m_UsingSkillParam, so it must still be set. Matching
			// enemy UIs are shown and the rest hidden.
			List<int> arr_target = new List<int>();

			foreach (AbstractCommand command in CBattle.m_Instance.m_Action.GetContinuationAtk())
			{
				AbstractUnit target = command.m_ActUnit.m_Param.m_UsingSkillParam.m_Effects[0].m_SkillEffect.GetTargets()[0];
				if (target is CEnemyUnit)
				{
					CEnemyUnit enemy_unit = target as CEnemyUnit;
					int index = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(enemy_unit);

					arr_target.Add(index);
				}
			}


			if (arr_target.Count > 0)
			{
				if (!CBtlUiSpine.m_Instance.IsShowEnemyInfoParent())
				{
					CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
				}

				for (int i = 0; i < CUnitManager.m_Instance.m_FrontEnemyUnits.Count; i++)
				{
					CBtlUiEnemyUI enemy_ui = CBtlUiSpine.m_Instance.GetEnemyUI(i);
					if (enemy_ui == null)
					{
						continue;
					}

					if (arr_target.Contains(i))
					{
						enemy_ui.ShowEnemyInfo();
						enemy_ui.m_bUpdateInfoPos = true;
					}
					else
					{
						enemy_ui.HiddenEnemyInfo();
					}
				}
			}
		}

		/// <summary>
		/// ターゲットを変更する
		/// </summary>
		/// <param name="i_SkillEffect"></param>
		/// <param name="i_SrcTarget"></param>
		/// <returns></returns>
		private AbstractUnit ChangeTarget(CSkillEffect i_SkillEffect, AbstractUnit i_SrcTarget)
		{
			// For an ally attacker the marker moves to the first living front enemy other than the
			// old target, and every effect of this skill retargets to it. If no such enemy exists,
			// null is returned and nothing changes.
			AbstractUnit unit = null;

			if (m_ActUnit is CAllyUnit)
			{
				bool is_alive = false;
				foreach (CEnemyUnit enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
				{
					if (enemy != i_SrcTarget && enemy.GetHp() != 0L)
					{
						is_alive = true;
						CTarget.SetTargetMarker(enemy);
						break;
					}
				}

				if (is_alive)
				{
					m_SkillParam.m_TmpSingleTarget.Clear();

					foreach (AbstractSkillParam.EffectContext skill_eff in m_SkillParam.m_Effects)
					{
						skill_eff.m_SkillEffect.ClearTarget();
						skill_eff.m_SkillEffect.SetTarget(CTarget.m_MarkingUnit);
					}
					IReadOnlyList<AbstractUnit> targets = i_SkillEffect.GetTargets();

					if (targets.Count() == 0)
					{
						return null;
					}

					unit = targets[0];

					//連続攻撃の可能性があるので変更も合わせて行う
					foreach (AbstractCommand command in CBattle.m_Instance.m_Action.GetReservedNextSkillCommands(this))
					{
						// Reserved normal attacks are retargeted too, except that an all-attack
						// leaves reserved attacks that are not all-attacks alone.
						if (command is CNormalAttack)
						{
							CNormalAttack normal_attack = command as CNormalAttack;
							if (m_bAllAttack == false || normal_attack.m_bAllAttack == true)
							{
								normal_attack.m_SkillParam.m_TmpSingleTarget.Clear();

								foreach (AbstractSkillParam.EffectContext skill_eff in normal_attack.m_SkillParam.m_Effects)
								{
									skill_eff.m_SkillEffect.ClearTarget();
									skill_eff.m_SkillEffect.SetTarget(CTarget.m_MarkingUnit);
								}
							}
						}
					}
				}
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				// For an enemy attacker every effect simply re-runs SetTarget, and the first
				// resulting target is returned, or null when there is none.
				m_SkillParam.m_TmpSingleTarget.Clear();

				foreach (AbstractSkillParam.EffectContext skill_eff in m_SkillParam.m_Effects)
				{
					skill_eff.m_SkillEffect.ClearTarget();
					skill_eff.m_SkillEffect.SetTarget();
				}
				IReadOnlyList<AbstractUnit> targets = i_SkillEffect.GetTargets();

				if (targets.Count() == 0)
				{
					return null;
				}

				unit = targets[0];

			}

			return unit;
		}

		/// <summary>
		/// 次に進める
		/// </summary>
		private void Next()
		{
			// The continuation chain is closed unless this attack has a result and an all-attack
			// follow-up is pending (m_bNextAttack).
			m_bWait = false;
			if (IsExistActResult())
			{
				//2週目の通常行動のフラグ
				if (m_bAllAttack == false || (m_bAllAttack == true && m_bNextAttack == false))
				{
					//連続攻撃の中断などをする。
					CBattle.m_Instance.m_Action.m_bContinuationClosed = true;
				}
			}
		}

		#endregion
	}
}
