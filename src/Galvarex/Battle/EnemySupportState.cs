/*
 * Runs enemy support actions at the start of an enemy step. StartState builds the state with its
 * preemptive flag and hands it to the PvE sequence, which then calls Initialize. Initialize first
 * enters each front enemy's unused pop skill whose timing matches the flag. Then, for each enemy
 * able to act, it either runs its action pattern or, outside preemptive mode, pools its support
 * skills with zero cool time. The pool is sorted by priority, highest first, and each entry gets
 * its own probability roll before it is entered as an action.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using System.Collections.Generic;
using System.Linq;

namespace Galvarex.Battle
{
	public class EnemySupportState : AbstractBattleState
	{
		public bool m_bPreemptive
		{
			get; set;
		}

		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="i_bPreemptive">先制か</param>
		public static void StartState(bool i_bPreemptive)
		{
			var state = new EnemySupportState();
			state.m_bPreemptive = i_bPreemptive;
			CBattle.m_Instance.m_PvESequence.InitializeState(state);
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			// ポップスキル
			foreach(CEnemyUnit enemyUnit in CUnitManager.m_Instance.m_FrontEnemyUnits)
			{
				var enemyParam = enemyUnit.m_Param as CEnemyParam;
				if (enemyParam.m_PopSkill != null)
				{
					// In preemptive mode only pop skills timed for the first step fire, and only
					// while their used count is still zero.
					if (m_bPreemptive && enemyParam.m_PopSkill.m_Timing == DQuestDefine.ACT_STEP_FIRST && enemyParam.m_PopSkill.m_Skill.m_UsedCount == 0)
					{
						var command = new CSupportSkill(enemyParam.m_PopSkill.m_Skill as CSupportSkillParam);
						CBattle.m_Instance.m_Action.Entry(command);
					}
					if (m_bPreemptive == false && enemyParam.m_PopSkill.m_Timing == DQuestDefine.ACT_STEP_NORMAL && enemyParam.m_PopSkill.m_Skill.m_UsedCount == 0)
					{
						var command = new CSupportSkill(enemyParam.m_PopSkill.m_Skill as CSupportSkillParam);
						CBattle.m_Instance.m_Action.Entry(command);
					}
				}
			}

            // 行動パターンがない場合は、クールタイム無しのランダムスキルを実行対象としてバトルフィールドに残っている敵分プールしておく
            // （ウエーブやターン切り替わりなどタイミングによっては、複数体分プールされることも）
            // そして最後までプールを貯め込んだら、スキルの優先度を加味して最終決定し、行動を登録する
            var enemySkillList = new List<CEnemyParam.SSkill>();
            
            // Units that cannot act or are under the abnml_57 intercept state add nothing to the
            // pool and do not run their pattern.
            foreach(CEnemyUnit enemyUnit in CUnitManager.m_Instance.m_FrontEnemyUnits)
			{
				if (enemyUnit.IsActImpossible()) continue;
				if (enemyUnit.m_StatusEffectMgr.IsActInterceptState("abnml_57")) continue;
				
				var enemyParam = enemyUnit.m_Param as CEnemyParam;
				// Enemies with no pattern, or with an empty one, fall back to random support
				// skills.
				if (enemyParam.m_ActionPattern == null || !enemyParam.m_ActionPattern.IsExist())
				{
					// ランダムスキルの決定
					if (!m_bPreemptive)
                    {
                        var skillRandom = from x in enemyParam.m_SupportSkill where x.m_SkillParam.GetCoolTime() == 0 select x;
                        if (skillRandom.Count() > 0)
                            enemySkillList.AddRange(skillRandom.ToList());
					}
				}
                else
                {
                    // Patterned enemies run their pattern even in preemptive mode and never add
                    // skills to the pool.
                    enemyParam.m_ActionPattern.Exec();
                }
            }

            // サポートスキルの実行
            if (m_bPreemptive == false)
            {
                // OrderBy is stable, so skills with equal priority keep their pool order; several
                // pooled skills can fire in the same step.
                var enemySkillExec = from x in enemySkillList orderby x.m_Priority descending select x;
                foreach (var skill in enemySkillExec)
                {
                    // 確率判定
                    float r = (float)CGameManager.m_BtlRand.Rand(10000u) / 10000f;
                    // For example, a probability of 0.3 fires when Rand returns 2999 (r = 0.2999)
                    // and is skipped when it returns 3000 (r = 0.3).
                    if (r >= skill.m_Probability)
                        continue;
                    
                    // ランダムされたスキルを実行
                    var command = new CSupportSkill(skill.m_SkillParam);
                    CBattle.m_Instance.m_Action.Entry(command);
                }
            }
		}
		
		public override void Update()
		{
		}
	}
}
