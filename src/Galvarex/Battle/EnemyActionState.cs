/*
 * Builds the enemy side's reserved commands for a turn. Initialize gathers living, able front
 * enemies and splits those in the abnml_57 state into two lists by m_ActPriority; the priority-1
 * group is placed at random positions among the other enemies. Each acting enemy then gets
 * commands either from its action pattern or from Add. For each of its actions, Add picks an EX
 * skill, a ready active skill or a normal attack and enters it into the shared action list. A
 * preemptive turn keeps only enemies with a first-step behavior, and a later pass may turn
 * reserved skill commands into normal attacks with random targets.
 */
using System.Collections.Generic;
using Galvarex.Unit;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.MD;
using Galvarex.Game;

namespace Galvarex.Battle
{
    public class EnemyActionState : AbstractBattleState
    {
        /// <summary>
        /// This flag is set by StartState and decides both the preemptive filter and what happens
        /// when no enemy acts.
        /// </summary>
        public bool m_bPreemptive { get; set; } //先制

        /// <summary>
        /// 状態開始
        /// </summary>
        public static void StartState(bool i_bPreemptive)
        {
            // The factory sets m_bPreemptive before the state is handed to the sequence.
            var me = new EnemyActionState();
            me.m_bPreemptive = i_bPreemptive;
            CBattle.m_Instance.m_PvESequence.InitializeState(me);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            var BerserkUnitRand = new List<CEnemyUnit>();
            var StunUnit = new List<CEnemyUnit>();
            foreach (CEnemyUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                if (unit != null) {
                    if (!unit.m_Param.IsDead() && !unit.IsActImpossible()){
                        // Reserved commands are cleared only for living, able units; other units
                        // keep their lists.
                        unit.m_ReserveCmds.Clear();

                        if (unit.m_StatusEffectMgr.IsActInterceptState("abnml_57")) {
                            // An m_ActPriority of 1 puts the unit in BerserkUnitRand, which is
                            // placed randomly in the order; any other value puts it in StunUnit.
                            if ((unit.m_Param as CEnemyParam).m_ActPriority == 1) {
                                BerserkUnitRand.Add(unit);
                            } else {
                                StunUnit.Add(unit);
                            }
                        }
                    }
                }
            }
            List<CEnemyUnit> units;
            if (BerserkUnitRand.Count > 0) {
                // The order starts as every front enemy not in BerserkUnitRand, kept in its
                // original order.
                units = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(x => BerserkUnitRand.Contains(x) == false).ToList();
                for (int i = 0; i < BerserkUnitRand.Count; i++) {
                    // 見た目上関係ないのでBattleRandを使用
                    int index = (int)CGameManager.m_BtlRand.Rand((uint)units.Count);
                    units.Insert(index, BerserkUnitRand[i]);
                }
            } else {
                // Without any BerserkUnitRand units, the manager's own list is iterated directly.
                units = CUnitManager.m_Instance.m_FrontEnemyUnits;
            }

            var order_unit = new List<CEnemyUnit>();
            foreach (CEnemyUnit unit in units) {
                if (!unit.IsActImpossible()) {// 戦闘不参加でない（気絶や撃破はリストから外す
                    CEnemyParam param = unit.m_Param as CEnemyParam;
                    if (m_bPreemptive) {// 先制行動
                        // In a preemptive turn, an enemy with an action pattern acts only if that
                        // pattern is preemptive. An enemy without one needs a pop skill timed
                        // ACT_STEP_FIRST that is a CActiveSkillParam.
                        if (param.m_ActionPattern?.IsExist() == true) {
                            if (!param.m_ActionPattern.IsPreemptive()) continue;
                        } else {
                            if (param.m_PopSkill == null || param.m_PopSkill.m_Timing != DQuestDefine.ACT_STEP_FIRST || !(param.m_PopSkill.m_Skill is CActiveSkillParam)) continue;
                        }
                    }
                    order_unit.Add(unit);
                    // 行動予約
                    if (StunUnit.Contains(unit)) {// 気絶やられなら通常攻撃のみ
                        Add(unit);
                    } else {
                        if (param.m_ActionPattern?.IsExist() == true) {
                            param.m_ActionPattern.Exec();
                        } else {
                            Add(unit);
                        }
                    }

                }
            }

            CBattleHistory.m_Instance.Initialize();

            if (order_unit.Count == 0) {
                if (m_bPreemptive) CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseStartState());//先制以外は、撃破攻撃等の演出があるので待つ
            } else {
                foreach (var unit in order_unit) {
                    bool IsStunOrBerserk = StunUnit.Contains(unit) || BerserkUnitRand.Contains(unit);
                    var DeleteList = new List<AbstractCommand>();
                    // Only CSkillCommand entries are checked, and each one rolls abnml_36 on its
                    // own.
                    for (int i = 0; i < unit.m_ReserveCmds.Count; i++) {
                        if (unit.m_ReserveCmds[i] is CSkillCommand) {
                            if (unit.m_StatusEffectMgr.LotOccProbability("abnml_36")) {
                                CNormalAttack normalAttack = null;
                                // A normal attack held by a unit from either list above is cast
                                // instead of replaced.
                                if (IsStunOrBerserk && unit.m_ReserveCmds[i] is CNormalAttack) {
                                    normalAttack = unit.m_ReserveCmds[i] as CNormalAttack;
                                } else {
                                    // The old command is removed from the action list and from its
                                    // index in the reserve list. The new normal attack is inserted
                                    // at that same index, so the order and count of reservations
                                    // stay the same.
                                    CBattle.m_Instance.m_Action.Delete(unit.m_ReserveCmds[i]);
                                    unit.m_ReserveCmds.RemoveAt(i);
                                    normalAttack = new CNormalAttack(new CNormalAttackParam(unit.m_Param.m_NormalAttackID, unit), false);
                                    unit.m_ReserveCmds.Insert(i, normalAttack);
                                    CBattle.m_Instance.m_Action.Entry(normalAttack);
                                }
                                // Whichever branch produced it, every effect of the resulting
                                // normal attack is set to pick its target at random.
                                foreach (var effect in normalAttack.m_SkillParam.m_Effects) {
                                    effect.m_SkillEffect.SetTargetRandomAll();
                                }
                            }
                        }
                    }
                    // 削除
                    for (int i = 0; i < DeleteList.Count; i++) {
                        CBattle.m_Instance.m_Action.Delete(DeleteList[i]);
                        if (unit.m_ReserveCmds.Contains(DeleteList[i])) {
                            unit.m_ReserveCmds.Remove(DeleteList[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void Update() { }

        /// <summary>
        /// Reserves m_ActionNum commands for one living enemy. Each command is added to the unit's
        /// m_ReserveCmds and entered into the battle's action list.
        /// </summary>
        private void Add(AbstractUnit i_Unit)
        {
            if (i_Unit.m_Param.IsDead()) return;

            CEnemyParam param = i_Unit.m_Param as CEnemyParam;

            var usedSkills = new List<AbstractSkillParam>();

            for (int i = 0; i < param.m_ActionNum; i++) {

                CSkillCommand command = null;
                bool IsSkill = false;
                //? EXスキル使用
                if (param.m_SpecialSkill.GetCoolTime() == 0 && !i_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_120")) {
                    //EXスキル使用済みか２回行動済みは通常
                    if (!usedSkills.Contains(param.m_SpecialSkill) || param.m_SpecialSkill.m_CoolTimeMax <= 0) {
                        if (param.m_SpecialSkill is CSpecialSkillParam) {
                            command = new CSpecialSkill(param.m_SpecialSkill as CSpecialSkillParam);
                        } else if (param.m_SpecialSkill is CActiveSkillParam) {
                            command = new CActiveSkill(param.m_SpecialSkill as CActiveSkillParam);
                        }
                        usedSkills.Add(param.m_SpecialSkill);
                        IsSkill = true;
                    }
                }
                //? アクティブスキル使用
                if (!IsSkill) {
                    var readySkills = param.m_ActiveSkill.Where(x => x.m_SkillParam.GetCoolTime() == 0);
                    if (readySkills.Count() > 0) {
                        // Ready skills are tried from the highest m_Priority down, and the first
                        // one whose roll passes is used.
                        foreach (var value in readySkills.ToList().OrderByDescending(x => x.m_Priority).Select((Value, Index) => new { Value, Index })) {
                            if (!usedSkills.Contains(value.Value.m_SkillParam) || value.Value.m_SkillParam.m_CoolTimeMax <= 0) {
                                // The draw is divided by 10000 and compared with m_Probability, so
                                // a probability of 0.25 passes when Rand returns less than 2500.
                                if (CGameManager.m_BtlRand.Rand(10000) / 10000.0f < value.Value.m_Probability) {
                                    command = new CActiveSkill(value.Value.m_SkillParam);
                                    usedSkills.Add(value.Value.m_SkillParam);
                                    param.m_ActiveSkill.IndexOf(value.Value);
                                    IsSkill = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                //? 通常攻撃
                if (!IsSkill) command = new CNormalAttack(new CNormalAttackParam((i_Unit.m_Param as CEnemyParam).m_NormalAttackID, i_Unit), false);
                i_Unit.m_ReserveCmds.Add(command);
                CBattle.m_Instance.m_Action.Entry(command);
            }
        }
    }
}
