/*
 * Opens an enemy phase. Initialize clears every front enemy's temporary single targets and
 * refreshes passives. It then removes enemies whose retreat terms are met, plays their evacuation
 * and waits for pending death commands before continuing. Next picks the following state:
 * EnemySupportState if any front enemy has a usable support skill, otherwise EnemyActionState for
 * a preemptive phase or PlayerActRotationSkillState for a normal one.
 */
using System.Collections;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using System.Linq;
using Galvarex.Battle.Skill;

namespace Galvarex.Battle
{
    public class EnemyPhaseStartState : AbstractBattleState
    {
        public bool m_bPreemptive { get; set; } //先制

        /// <summary>
        /// 状態開始
        /// </summary>
        public static void StartState(bool i_bPreemptive)
        {
            var me = new EnemyPhaseStartState();
            me.m_bPreemptive = i_bPreemptive;
            CBattle.m_Instance.m_PvESequence.InitializeState(me);
        }

        public override void Initialize()
        {
            foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                var param = unit.m_Param as CEnemyParam;

                // Temporary single targets are cleared for active, support and EX skills alike.
                foreach (var skill in param.m_ActiveSkill) skill.m_SkillParam.m_TmpSingleTarget.Clear();
                foreach (var skill in param.m_SupportSkill) skill.m_SkillParam.m_TmpSingleTarget.Clear();
                param.m_SpecialSkill.m_TmpSingleTarget.Clear();
            }

            CPassiveSkill.Update();

            //撤退
            var UnitList = new System.Collections.Generic.List<CEnemyUnit>();
            foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                var param = unit.m_Param as CEnemyParam;
                // An empty param ID or empty retreat terms means the enemy is never checked for
                // retreat.
                if (param.m_ParamID == "") continue;
                DQuestBattleEnemyParamData enemy_param = DQuestBattleEnemyParam.GetData(param.m_ParamID);
                if (enemy_param.m_sRetreatTerms == "") continue;
                //退散条件
                if (CActionChangeTrigger.IsChangePattern(enemy_param.m_sRetreatTerms, unit) == false) continue;
                //退散
                param.m_DeadDirectionName = DQuestDefine.DEAD_DIRECTION_EVACUATION;
                CUnitManager.m_Instance.RemoveFrontEnemy(unit);
                // Removed units are collected here so their evacuation starts only after the loop.
                UnitList.Add(unit);
            }

            if (UnitList.Count > 0) {
                foreach (var unit in UnitList) {
                    unit.EntryEvacuation();
                }

                // When some units retreated, Next runs only after the coroutine's wait ends;
                // otherwise it runs at once.
                CBattle.m_Instance.StartCoroutine(_Update());
            } else {
                Next();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void Update()
        {
        }

        /// <summary>
        /// 更新コルーチン
        /// </summary>
        private IEnumerator _Update()
        {
            var wait = new UnityEngine.WaitWhile(() => {
                foreach (var dead in CBattle.m_Instance.m_Action.GetDeadCommandList()) {
                    if (dead.m_bWait) return true;
                }
                return false;
            });
            yield return wait;

            Next();
        }

        private void Next()
        {
            if (CUnitManager.m_Instance.m_FrontEnemyUnits.Where(unit => {
                var enemy_param = unit.m_Param as CEnemyParam;
                bool sskill = false;
                if (enemy_param.m_PopSkill != null && enemy_param.m_PopSkill.m_Skill is CSupportSkillParam) {
                    // A pop support skill counts only when its timing matches the phase
                    // (ACT_STEP_FIRST when preemptive, ACT_STEP_NORMAL otherwise) and its cool
                    // time is 0.
                    sskill = (m_bPreemptive && enemy_param.m_PopSkill.m_Timing == DQuestDefine.ACT_STEP_FIRST) || (!m_bPreemptive && enemy_param.m_PopSkill.m_Timing == DQuestDefine.ACT_STEP_NORMAL)
                        ? enemy_param.m_PopSkill.m_Skill.GetCoolTime() == 0 : false;
                } else {
                    sskill = false;
                }
                bool asskill = false;
                //優先順位での攻撃でSPスキルを打つ可能性があるので追加
                if (enemy_param.m_ActionPattern == null || !enemy_param.m_ActionPattern.IsExist()) {
                    asskill = enemy_param.m_SupportSkill.Where(skill => skill.m_SkillParam.GetCoolTime() == 0).Count() > 0;
                } else {
                    asskill = enemy_param.m_ActionPattern.GetEnableSupportSkillCount() > 0;
                }
                return asskill || sskill;

            }).Count() > 0) {
                //サポートへ
                EnemySupportState.StartState(m_bPreemptive);
            } else {
                // The normal phase passes the EnemySupportState type name, as a string, to
                // PlayerActRotationSkillState.
                if (m_bPreemptive) EnemyActionState.StartState(true);
                else CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActRotationSkillState(typeof(Galvarex.Battle.EnemySupportState).ToString()));
            }
        }
    }
}
