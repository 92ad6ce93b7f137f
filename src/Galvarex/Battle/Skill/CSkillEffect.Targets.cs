/*
 * Works out which battle units one skill effect acts on. SetTarget fills m_TargetUnits from a JSON
 * list of ally indices and enemy keys, or from one chosen unit. For single-target kinds, a unit
 * already cached per kind in the skill parameter's m_TmpSingleTarget is reused. GetTargets returns
 * that list, or for random target kinds draws one unit and keeps it in m_RandomTarget until
 * ClearRandomTarget. AddStatusEffect calls a status-adding callback and, for passive skills,
 * records each unit that got the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Galvarex.MD;
using Galvarex.Unit;
using Galvarex.Game;
using SelbeDex.Json;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// 個別のスキルの効果を管理するクラス.
	/// </summary>
	public partial class CSkillEffect
	{
		private CStatusEffect AddStatusEffect(AddStatus i_AddFunc,
			List<CStatusEffect> i_DelStatusEffects,
			AbstractUnit i_TargetUnit, CStatusEffect.CountUpTiming i_CountUpTiming, bool i_Prov, AddParam i_AddParam, bool i_LotOccRelationalEffect = false)
		{
			// ステータス付与呼出処理
			var ase = i_AddFunc(this, i_Prov, i_DelStatusEffects, i_CountUpTiming, i_AddParam, i_LotOccRelationalEffect);
			// Only a successful addition goes on, so failed or rejected ones are never recorded in
			// m_EffectiveTarget.
			if (ase.m_AddResult != AddResult.Success) { return ase; }

			// 装備スキルの場合
			if (m_SkillParam is CPassiveSkillParam)
			{
				m_EffectiveTarget.Add(i_TargetUnit);
			}

			return ase;
		}

		/// <summary>
		/// ターゲットがランダムかどうか取得.
		/// </summary>
		public bool IsTargetRandom()
		{
			return (m_TargetID == DSkillDefine.TARGET_ANY_FRONT_ALLY
				|| m_TargetID == DSkillDefine.TARGET_ANY_BACK_ALLY
				|| m_TargetID == DSkillDefine.TARGET_ANY_PARTY_ALLY
				|| m_TargetID == DSkillDefine.TARGET_ANY_ENEMY
				|| m_TargetID == DSkillDefine.TARGET_ANY_CHARA_ENEMY);
		}

		/// <summary>
		/// ターゲットの取得.
		/// </summary>
		/// <returns>ターゲットのリスト</returns>
		public IReadOnlyList<AbstractUnit> GetTargets()
		{
			if (IsTargetRandom())
			{
				if (m_RandomTarget == null)
				{
					AbstractUnit cu = null;
					// Candidates are drawn in priority order: first units with the strongest
					// fixed-target status, then units with any fixed-target status, then every
					// unit.
					var targets = m_TargetUnits.Where(x => x.m_StatusEffectMgr.IsExistMostFixedTarget()).ToArray();
					if (targets.Length > 0)
					{
						uint r = CGameManager.m_BtlRand.Rand(0, (uint)(targets.Length - 1));
						cu = targets[r];
					}
					else
					{
						targets = m_TargetUnits.Where(x => x.m_StatusEffectMgr.IsExistFixedTarget()).ToArray();
						if (targets.Length > 0)
						{
							uint r2 = CGameManager.m_BtlRand.Rand((uint)(targets.Length - 1));
							cu = targets[r2];
						}
					}
					if (cu == null)
					{
						if (m_TargetUnits.Count > 0)
						{
							uint r2 = CGameManager.m_BtlRand.Rand((uint)(m_TargetUnits.Count - 1));
							m_RandomTarget = m_TargetUnits[(int)r2];
						}
						else//ターゲットが0ならば何もしない
						{
							// m_RandomTarget stays null here, so the next call draws again once
							// targets exist.
							return Array.Empty<AbstractUnit>();
						}
					}
					else
					{
						m_RandomTarget = cu;
					}
				}
				// Returns a fresh one-element list, so callers never get the cached field's
				// container.
				var retArray = new List<AbstractUnit>();
				retArray.Add(m_RandomTarget);
				return retArray;
			}
			else
			{
				// The live list is returned, so later ClearTarget or SetTarget calls change what a
				// holder of this result sees.
				return m_TargetUnits;
			}
		}

		/// <summary>
		/// ランダムターゲットの解除
		/// </summary>
		public void ClearRandomTarget()
		{
			m_RandomTarget = null;
		}


		/// <summary>
		/// ターゲットの解除.
		/// </summary>
		public void ClearTarget()
		{
			m_TargetUnits.Clear();
		}

		/// <summary>
		/// ターゲットを設定する.
		/// </summary>
		/// <param name="i_TargetID">ターゲット定義ID.</param>
		/// <param name="i_Json">ターゲットのJSONNode.</param>
		public void SetTarget(string i_TargetID, JsonNode i_Json)
		{
			// JSON meant for another target ID is ignored and the current list is left untouched.
			if (i_TargetID != m_TargetID) { return; }
			m_TargetUnits.Clear();
			foreach (var json in i_Json)
			{
				if (json.KeyIsValid("CAllyUnit"))
				{
					var targetUnitID = json["CAllyUnit"].GetInt();
					// The ally value is an index into m_AllyUnits, and a unit that is not a
					// CAllyUnit becomes null and is skipped.
					var targetUnit = CUnitManager.m_Instance.m_AllyUnits[targetUnitID] as CAllyUnit;
					if (targetUnit != null)
					{
						m_TargetUnits.Add(targetUnit);
					}
				}
				else if (json.KeyIsValid("CEnemyUnit"))
				{
					var targetUnitKey = json["CEnemyUnit"].GetString();
					var targetUnit = CUnitManager.m_Instance.GetEnemyUnit(targetUnitKey);
					if (targetUnit != null)
					{
						m_TargetUnits.Add(targetUnit);
					}
				}
			}
		}

		public void SetTarget(AbstractUnit i_Target)
		{
			if (m_TargetID == "" || m_TargetID == DSkillDefine.TARGET_SYSTEM) { return; }
			var data = DSkillTgtCondition.GetData(m_TargetID);
			if (data == null) { return; }
			foreach (var condKey in data.m_Cond)
			{
				if (condKey.m_sTarget == DSkillDefine.TARGET_SINGLE_FRONT_ALLY
					|| condKey.m_sTarget == DSkillDefine.TARGET_SINGLE_BACK_ALLY
					|| condKey.m_sTarget == DSkillDefine.TARGET_SINGLE_PARTY_ALLY
					|| condKey.m_sTarget == DSkillDefine.TARGET_SINGLE_ENEMY
					|| condKey.m_sTarget == DSkillDefine.TARGET_SINGLE_CHARA_ENEMY)
				{
					// The list is cleared before the null check, so a missing target leaves it
					// empty.
					m_TargetUnits.Clear();
					if (m_SkillParam.m_TmpSingleTarget.ContainsKey(condKey.m_sTarget))
					{
						// A cached unit overrides the argument, so effects that share this target
						// kind hit the same unit.
						i_Target = m_SkillParam.m_TmpSingleTarget[condKey.m_sTarget];
					}
					if (i_Target == null) { return; }//入れなおしor入れようとして失敗
					m_TargetUnits.Add(i_Target);
					// Either way, only the first matching single-target condition is handled: a
					// cached hit stops the loop, and a new target is cached before returning.
					if (m_SkillParam.m_TmpSingleTarget.ContainsKey(condKey.m_sTarget)) { break; }
					else
					{
						m_SkillParam.m_TmpSingleTarget.Add(condKey.m_sTarget, i_Target);
						return;
					}
				}
			}
		}
	}

}
