/*
 * Decides whether a PvE battle is won, lost or still running, and drives the battle's state
 * machine. CWinCondition loads a quest condition row by ID and rates each listed condition True,
 * False or Impossible. It then weighs their counts against a required sum, and with no row or no
 * conditions it falls back to which side is wiped out. SetData can restore a saved result, which
 * Initialize keeps when CBattle is resuming. PvESequence holds the current AbstractBattleState,
 * runs Initialize on every switch, and forwards Update to it and then to CUnitManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Timeline;

using DG.Tweening;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using Galvarex.Battle.Skill;
using SelbeDex;
using Galvarex.Battle.UI;
using SelbeDex.Json;

namespace Galvarex.Battle
{
    /// <summary>
    /// m_NowCondition caches the last result, and each CheckBattleCondition call overwrites it.
    /// </summary>
    public class CWinCondition
    {
        /// <summary>
        /// Compared with each condition's m_sDataType in the HP-scrape check to choose a flat or a
        /// percentage target.
        /// </summary>
        private static string DATA_TYPE_INT = "integer";
        private static string DATA_TYPE_PERCENT = "percentage";

        public enum BattleCondition
        {
            Win = 0,
            Lose,
            Continue,
        }

        /// <summary>
        /// Impossible marks a condition that can no longer become true. It adds to neither tally in
        /// CheckBattleCondition.
        /// </summary>
        private enum TriggerCondition
        {
            True = 0,
            False,
            Impossible,
        }

        public BattleCondition m_NowCondition { get; private set; } = BattleCondition.Continue;

        public string m_Message { get; private set; } = "";
        private string m_ID = "";

        public CWinCondition() { }

        /// <summary>
        /// A null node, or a string that Enum.TryParse cannot read as a BattleCondition, sets the
        /// result to Continue.
        /// </summary>
        public void SetData(JsonNode i_Json)
        {
            BattleCondition condition;
            if (i_Json != null && Enum.TryParse(i_Json.GetString(), out condition))
            {
                m_NowCondition = condition;
            }
            else
            {
                m_NowCondition = BattleCondition.Continue;
            }
        }

        /// <summary>
        /// Loads the display message for the ID, or an empty string when no row exists. The result
        /// is reset only on a fresh start, so a value from SetData survives a resumed battle.
        /// </summary>
        public void Initialize(string i_ID)
        {
            m_ID = i_ID;
            DQuestBattleGameConditionData data = DQuestBattleGameCondition.GetData(m_ID);
            m_Message = (data == null) ? "" : data.m_sGameCondDisp;
            // SetData() で捕捉したデータから初期化するため、ここでは初期化しない
            if (!CBattle.m_Instance.m_bContinueInit)
            {
                m_NowCondition = BattleCondition.Continue;
            }
        }

        /// <summary>
        /// Looks the row up by the ID stored in Initialize on every call. Before Initialize that ID
        /// is empty.
        /// </summary>
        public BattleCondition CheckBattleCondition()
        {
            DQuestBattleGameConditionData data = DQuestBattleGameCondition.GetData(m_ID);
            return CheckBattleCondition(data);
        }

        private BattleCondition CheckBattleCondition(DQuestBattleGameConditionData i_Data)
        {
            // Without conditions, the result follows the wipe-outs. All allies dead means Lose
            // even when every enemy is dead too.
            if (i_Data == null || i_Data.m_Cond.Length == 0)
            {
                if (CUnitManager.m_Instance.IsAllAllyDead())
                {
                    m_NowCondition = BattleCondition.Lose;
                }
                else if (CUnitManager.m_Instance.IsAllEnemyDead())
                {
                    m_NowCondition = BattleCondition.Win;
                }
                else
                {
                    m_NowCondition = BattleCondition.Continue;
                }
                return m_NowCondition;
            }

            TriggerCondition[] triggerCondition = new TriggerCondition[i_Data.m_Cond.Length];

            int satisfactionCount = 0;
            int unsatisfactionCount = 0;
            // Pairs each condition with its index so its result can be stored in triggerCondition.
            foreach (var val in i_Data.m_Cond.Select((Value, Index) => new { Value, Index }))
            {
                triggerCondition[val.Index] = _Trigger(val.Value);
                if (triggerCondition[val.Index] == TriggerCondition.True)
                {
                    // Conditions are weighted by m_iCount. As soon as the running True sum reaches
                    // m_iCondCntSum, Win is returned and the remaining conditions are skipped.
                    satisfactionCount += val.Value.m_iCount;

                    if (satisfactionCount < i_Data.m_iCondCntSum)
                    {
                        continue;
                    }
                    else
                    {
                        m_NowCondition = BattleCondition.Win;
                    }
                    return m_NowCondition;
                }
                else if (triggerCondition[val.Index] == TriggerCondition.False)
                {
                    unsatisfactionCount += val.Value.m_iCount;
                }
            }

            // Lose means too many conditions are Impossible for the sum to be reached. With a sum
            // of 2 and two count-1 conditions: True and Impossible give 1, so Lose. True and False
            // give 2, so Continue. True and True return Win inside the loop.
            if (satisfactionCount + unsatisfactionCount >= i_Data.m_iCondCntSum)
            {
                m_NowCondition = BattleCondition.Continue;
            }
            else
            {
                m_NowCondition = BattleCondition.Lose;
            }

            return m_NowCondition;
        }

        /// <summary>
        /// Evaluates one condition against the current units, wave and turn. A type that matches no
        /// branch yields False.
        /// </summary>
        private TriggerCondition _Trigger(DQuestBattleGameConditionData.CCond i_Context)
        {
            if (i_Context.m_sType == "all_enemy_anni")
            {
                // An ally wipe makes enemy annihilation Impossible, even when all enemies are dead
                // as well.
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                if (!CUnitManager.m_Instance.IsAllEnemyDead()) { return TriggerCondition.False; }
                return TriggerCondition.True;
            }
            else if (i_Context.m_sType == "party_anni")
            {
                // The mirror case: once all enemies are dead, an ally wipe can no longer count.
                if (CUnitManager.m_Instance.IsAllEnemyDead()) { return TriggerCondition.Impossible; }
                if (!CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.False; }
                return TriggerCondition.True;
            }
            else if (i_Context.m_sType == "rpl_spfy_enemy")    // 特定ウェーブにおける特定の敵を一定数撃破したか
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                int killCount = 0;
                // Only enemies killed in the current wave count here, matched by unit ID. The next
                // check matches m_Param.m_KindID instead.
                foreach (AbstractUnit unit in CUnitManager.m_Instance.m_DeadEnemyUnits.Where(x => x.m_PopWaveNo == CBattle.m_Instance.m_WaveNow))
                {
                    if (i_Context.m_sTargetID != unit.m_ID) { continue; }
                    killCount++;
                }

                // CCompare.GetCompare turns m_sRange into a comparison applied as (killCount,
                // required). int.Parse throws on a non-numeric m_sValue.
                bool satisfaction = CCompare.GetCompare(i_Context.m_sRange).Invoke(killCount, int.Parse(i_Context.m_sValue));
                // With every enemy dead no further kills can happen, so an unmet count becomes
                // Impossible.
                if (CUnitManager.m_Instance.IsAllEnemyDead() && !satisfaction) { return TriggerCondition.Impossible; }
                if (!satisfaction) { return TriggerCondition.False; }
                return TriggerCondition.True;
            }
            else if (i_Context.m_sType == "rpl_spfy_enemy_kind")   // 特定ウェーブにおける特定の種類の敵を一定数撃破したか
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                int killCount = 0;
                foreach(AbstractUnit unit in CUnitManager.m_Instance.m_DeadEnemyUnits.Where(x => x.m_PopWaveNo == CBattle.m_Instance.m_WaveNow))
                {
                    if (i_Context.m_sTargetID != unit.m_Param.m_KindID) { continue; }
                    killCount++;
                }

                bool satisfaction = CCompare.GetCompare(i_Context.m_sRange).Invoke(killCount, int.Parse(i_Context.m_sValue));
                if (CUnitManager.m_Instance.IsAllEnemyDead() && !satisfaction) { return TriggerCondition.Impossible; }
                if (!satisfaction) { return TriggerCondition.False; }
                return TriggerCondition.True;
            }
            else if(i_Context.m_sType == "scrape_spfy_enemy_hp")   // 特定の敵を一定量のHPを削ったことがあるか
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }

                AbstractUnit targetUnit = null;
                List<AbstractUnit> allEnemy = new List<AbstractUnit>();
                allEnemy.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                // The search covers live front enemies and those killed in this wave, and the
                // first ID match wins.
                allEnemy.AddRange(CUnitManager.m_Instance.m_DeadEnemyUnits.Where(x => x.m_PopWaveNo == CBattle.m_Instance.m_WaveNow));

                foreach (AbstractUnit unit in allEnemy)
                {
                    if (i_Context.m_sTargetID != unit.m_ID) { continue; }
                    targetUnit = unit;
                    break;
                }

                if (targetUnit == null) { return TriggerCondition.Impossible; }

                CCompare.Compare compare = CCompare.GetCompare(i_Context.m_sRange);
                // HP removed so far is max HP minus current HP.
                long currentHpDiff = targetUnit.m_Param.GetHpMax() - targetUnit.GetHp();
                long scrapeValue = 0;
                if (i_Context.m_sDataType == DATA_TYPE_INT)
                {
                    scrapeValue = long.Parse(i_Context.m_sValue);
                    if (!compare(currentHpDiff, scrapeValue))
                    {
                        return TriggerCondition.False;
                    }
                    else
                    {
                        return TriggerCondition.True;
                    }
                }
                else if (i_Context.m_sDataType == DATA_TYPE_PERCENT)
                {
                    // A percentage is taken of max HP and rounded up, so 30 against a max of 333
                    // gives ceil(99.9) = 100.
                    scrapeValue = (long)Math.Ceiling(long.Parse(i_Context.m_sValue) * 0.01 * targetUnit.m_Param.GetHpMax());
                    if (!compare(currentHpDiff, scrapeValue))
                    {
                        return TriggerCondition.False;
                    }
                    else
                    {
                        return TriggerCondition.True;
                    }
                }
                // Any other data type yields False.
                return TriggerCondition.False;
            }
            else if (i_Context.m_sType == "gauge_break")    // ゲージブレイクを行っているか
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }

                AbstractUnit targetUnit = null;
                List<AbstractUnit> allEnemy = new List<AbstractUnit>();
                allEnemy.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                allEnemy.AddRange(CUnitManager.m_Instance.m_DeadEnemyUnits.Where(x => x.m_PopWaveNo == CBattle.m_Instance.m_WaveNow));

                foreach (AbstractUnit unit in allEnemy)
                {
                    if (i_Context.m_sTargetID != unit.m_ID) { continue; }
                    targetUnit = unit;
                    break;
                }

                if (targetUnit == null) { return TriggerCondition.Impossible; }

                CCompare.Compare compare = CCompare.GetCompare(i_Context.m_sRange);
                // The target's param is read as CEnemyParam for its break gauge values.
                CEnemyParam enemyParam = targetUnit.m_Param as CEnemyParam;
                long gaugeValue = long.Parse(i_Context.m_sValue);

                // A required value above the gauge maximum is reported as unreachable.
                if (gaugeValue > enemyParam.m_BreakGaugeMax)
                {
                    // 実行不能
                    return TriggerCondition.Impossible;
                }
                // The amount of gauge removed is max minus current: a max of 100 and a gauge of 40
                // compares 60 against the required value.
                if (!compare(enemyParam.m_BreakGaugeMax - enemyParam.m_BreakGauge, gaugeValue))
                {
                    return TriggerCondition.False;
                }
                return TriggerCondition.True;

            }
            else if (i_Context.m_sType == "within_turn_pgs_anni")    // 特定ターン以内の敵殲滅
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                // Up to and including the target turn, the result depends on annihilation; past
                // that turn it is Impossible. With a target of 5, turn 5 with enemies left gives
                // False and turn 6 gives Impossible.
                long targetTurn = long.Parse(i_Context.m_sValue);
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                if (CBattle.m_Instance.m_Turn <= targetTurn)
                {
                    if (!CUnitManager.m_Instance.IsAllEnemyDead())
                    {
                        return TriggerCondition.False;
                    }
                    return TriggerCondition.True;
                }
                return TriggerCondition.Impossible;
            }
            else if (i_Context.m_sType == "turn_pgs")    // 特定ターン以降の敵殲滅
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                long targetTurn = long.Parse(i_Context.m_sValue);
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }
                // 現在のターンはターンエンド時にはまだ進行していないので
                // これで判定可能
                if (CBattle.m_Instance.m_PvESequence.m_State is TurnEndState)   // ターン終了時
                {
                    // At turn end, True holds only on the target turn itself. During actions it
                    // needs a turn past the target, so with a target of 3 both the end of turn 3
                    // and any action in turn 4 give True.
                    if (CBattle.m_Instance.m_Turn != targetTurn)
                    {
                        return TriggerCondition.False;
                    }
                    return TriggerCondition.True;
                }
                else    // 行動終了時
                {
                    if (CBattle.m_Instance.m_Turn <= targetTurn)
                    {
                        return TriggerCondition.False;
                    }
                    return TriggerCondition.True;
                }
            }
            else if (i_Context.m_sType == "alive_spfy_chara")   // 特定キャラが生存
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }

                // The target is the first non-null ally with a matching ID. A missing or dead
                // target is Impossible; otherwise the condition is met once all enemies are dead.
                AbstractUnit targetUnit = null;
                foreach (AbstractUnit unit in CUnitManager.m_Instance.m_AllyUnits)
                {
                    if (unit == null) { continue; }
                    if (i_Context.m_sTargetID != unit.m_ID) { continue; }
                    targetUnit = unit;
                    break;
                }
                if (targetUnit == null) { return TriggerCondition.Impossible; }

                if (targetUnit.m_Param.IsDead()) { return TriggerCondition.Impossible; }

                if (!CUnitManager.m_Instance.IsAllEnemyDead()) { return TriggerCondition.False; }
                return TriggerCondition.True;
            }
            else if (i_Context.m_sType == "alive_spfy_enemy")   // 特定エネミーが生存
            {
                if (CUnitManager.m_Instance.IsAllAllyDead()) { return TriggerCondition.Impossible; }

                CEnemyUnit targetUnit = null;
                List<CEnemyUnit> allEnemy = new List<CEnemyUnit>();
                allEnemy.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                allEnemy.AddRange(CUnitManager.m_Instance.m_DeadEnemyUnits.Where(x => x.m_PopWaveNo == CBattle.m_Instance.m_WaveNow));
                foreach (CEnemyUnit unit in allEnemy)
                {
                    if (unit == null) { continue; }
                    if (i_Context.m_sTargetID != unit.m_ID) { continue; }
                    targetUnit = unit;
                    break;
                }
                if (targetUnit == null) { return TriggerCondition.Impossible; }

                // A target that is found but already dead is Impossible.
                if (targetUnit.m_Param.IsDead()) { return TriggerCondition.Impossible; }

                // True once the target is the only front enemy still alive. Any other living front
                // enemy gives False.
                foreach (CEnemyUnit enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
                {
                    if (enemy.m_Param.IsDead()) { continue; }
                    if (enemy != targetUnit) { return TriggerCondition.False; }
                }
                return TriggerCondition.True;
            }
            return TriggerCondition.False;
        }

    }

    /// <summary>
    /// Owns the current battle state. States move on by calling InitializeState from their own
    /// Update, as AddEffectState does with TurnEndState.
    /// </summary>
    public class PvESequence
    {
        public AbstractBattleState m_State { get; private set; } = null;

        public PvESequence()
        {

        }

        ~PvESequence()
        {
        }

        /// <summary>
        /// Coroutine that starts the sequence with InitializationState and finishes in the same
        /// step.
        /// </summary>
        public IEnumerator InitializeSeq(Transform i_AllySpines, Transform i_EnemySpines)
        {
            InitializeState(new InitializationState());
            yield break;
        }

        /// <summary>
        /// Initialize runs synchronously during the switch, so the new state is initialized before
        /// the caller continues.
        /// </summary>
        public void InitializeState(AbstractBattleState i_State)
        {
            m_State = i_State;
            m_State.Initialize();
        }

        /// <summary>
        /// Does nothing until a state is set. If the state switches during its own Update,
        /// CUnitManager.Update still runs in the same call, after the new state's Initialize.
        /// </summary>
        public void Update()
        {
            if (m_State == null) { return; }
            m_State.Update();

            CUnitManager.m_Instance.Update();
        }


    }
}
