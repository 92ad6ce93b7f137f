/*
 * Runs the upkeep between the enemy phase and the next step. Living back-row allies that are in
 * none of four listed status states roll their status effects and regain HP. Cool times then
 * advance for allies, front enemies and hero skills, and persistent passives refresh. Initialize
 * does all of this at once. Update only holds the sequence until no death command is still
 * waiting, then hands over to AddEffectState.
 */
using Galvarex.Battle;
using Galvarex.Unit;
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Battle
{
    public class BackUnitState : AbstractBattleState
    {
        public override void Initialize()
        {
            // The front list is taken before the loops so the cool-time pass can tell front
            // allies, which get UpdateFrontCoolTime, from every other ally, which gets
            // UpdateBackCoolTime.
            var FrontUnits = CUnitManager.m_Instance.GetTmpFrontUnit();
            //? 後衛の回復
            foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpBackUnit()) {
                if (unit != null && !unit.m_Param.IsDead() && !unit.m_StatusEffectMgr.IsActInterceptState("abnml_43")
                    && !unit.m_StatusEffectMgr.IsActInterceptState("abnml_64")
                    && !unit.m_StatusEffectMgr.IsActInterceptState("abnml_85")
                    && !unit.m_StatusEffectMgr.IsActInterceptState("abnml_78"))
                {
                    //? 異常抽選
                    unit.m_StatusEffectMgr.LotOccur();
                    //回復量
                    var addHeal = DConstDef.GetInteger("bp_hp_rcvr_val") + unit.m_StatusEffectMgr.GetBackHealAddition();
                    // The heal is the constant plus the status-effect bonus. If the bonus cancels
                    // or exceeds the constant (for example constant 10 and bonus -10, giving 0),
                    // the unit gets no heal, no HP popup and no status-effect reset.
                    if (addHeal > 0) {
                        unit.AddHp((long)addHeal);
                        unit.ShowHpHealUI((long)addHeal);
                        //? 状態異常
                        foreach (var effect in unit.m_StatusEffectMgr.GetList()) {
                            // Effects marked Used count one more activation, and every effect,
                            // used or not, then returns to None.
                            if (effect.m_ActiveState == CStatusEffect.ActiveState.Used) {
                                effect.AddActCount();
                            }
                            effect.m_ActiveState = CStatusEffect.ActiveState.None;
                        }
                    }
                }
            }
            //? スキルCT進行
            foreach (var unit in CUnitManager.m_Instance.m_AllyUnits) {
                if (unit != null) {
                    var ally_param = unit.m_Param as CAllyParam;
                    if (FrontUnits.Contains(unit as CAllyUnit)) {
                        ally_param.UpdateFrontCoolTime();
                    } else {
                        ally_param.UpdateBackCoolTime();
                    }
                    ally_param.EnabledHealCT();
                }
            }
            foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                var enemy_param = unit.m_Param as CEnemyParam;
                enemy_param.UpdateCoolTime();
                enemy_param.EnabledHealCT();
            }
            foreach (var skill in CBattle.m_Instance.m_HeroSkillParam) {
                if (skill != null) {
                    skill.UpdateChargeTime();
                    skill.UpdateCoolTime();
                    skill.m_bHealCT = true;
                }
            }
            //持続系パッシブ状態更新
            CPassiveSkill.Update();
        }

        /// <summary>
        /// Returning early keeps this state active, so the death-command check repeats on each
        /// later Update until none is waiting.
        /// </summary>
        public override void Update()
        {
            //? 味方前衛の撃破演出待ち
            foreach (var dead in CBattle.m_Instance.m_Action.GetDeadCommandList()) {
                //待ち
                if (dead.m_bWait) return;
            }
            //? バトル終了判定
            CBattle.m_Instance.m_PvESequence.InitializeState(new AddEffectState());
        }
    }
}
