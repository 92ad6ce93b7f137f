/*
 * On entering the player action step, this state re-rolls the reserved skill commands of front
 * units against abnml_36. A skill command that hits the roll is replaced in place by a normal
 * attack, which is re-registered with the action queue. For a unit under the abnml_57 intercept,
 * the command is kept and read as a normal attack. In both cases the command's effects are
 * switched to random targets.
 */
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Unit;

namespace Galvarex.Battle
{
	public class PlayerActionState : AbstractBattleState
	{
		public override void Initialize()
		{
			foreach(var unit in CUnitManager.m_Instance.GetTmpFrontUnit())
            {
                if (unit != null)
                {
                    bool interceptStun = unit.m_StatusEffectMgr.IsActInterceptState("abnml_57");

                    for (int ii = 0; ii < unit.m_ReserveCmds.Count; ii++)
                    {
                        // Only skill commands are rolled, and each roll is independent, so a unit
                        // with several reservations can have several of them affected.
                        if (unit.m_ReserveCmds[ii] is CSkillCommand && unit.m_StatusEffectMgr.LotOccProbability("abnml_36"))
                        {
                            // 行動不能状態
                            CNormalAttack normal = null;
                            if (interceptStun)
                            {
                                normal = unit.m_ReserveCmds[ii] as CNormalAttack;
                            }
                            else
                            {
                                // 予約を削除
                                CBattle.m_Instance.m_Action.Delete(unit.m_ReserveCmds[ii]);
                                // The command is removed and the new one is inserted at the same
                                // index, which keeps the reservation order and leaves the loop
                                // index valid.
                                unit.m_ReserveCmds.RemoveAt(ii);
                            
                                // 通常攻撃を再登録
                                var param = new CNormalAttackParam((unit.m_Param as CAllyParam).m_NormalAttackID, unit);
                                normal = new CNormalAttack(param, false);
                                unit.m_ReserveCmds.Insert(ii, normal);
                                CBattle.m_Instance.m_Action.Entry(normal);
                            }

                            // ターゲットをランダムにする
                            foreach (var effect in normal.m_SkillParam.m_Effects)
                            {
                                effect.m_SkillEffect.SetTargetRandomAll();
                            }
                        }
                    }
                }
            }
		}
		
		public override void Update()
		{
		}
	}
}
