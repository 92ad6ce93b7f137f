/*
 * Queues battle commands and runs them in order as a Unity coroutine loop. Commands are reserved
 * through Entry and EntryLast into two lists whose null slots are reused. Exec waits until the
 * battle sequence reaches an acting state, then builds m_ActCommands from those lists and starts
 * each command's coroutine one after another. It then removes the finished commands and moves the
 * sequence to its next state. Support skills, hero skills and deaths run as coroutines started on
 * their own, kept here so they can be skipped or waited on, while the continuation list and query
 * methods let running commands ask what comes next.
 */
using System.Linq;
using Galvarex.Battle.UI;
using System.Collections;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using System.Collections.Generic;
using UnityEngine;


namespace Galvarex.Battle
{
    //------ コマンドの管理クラス -------
    public class CAction
    {
        // 実行順
        List<AbstractCommand> m_ReservedCommands = new List<AbstractCommand>();
        // 実行順（最後回し）
        List<AbstractCommand> m_ReservedCommandsLast = new List<AbstractCommand>();
        // 現在の実行順
        List<AbstractCommand> m_ActCommands = new List<AbstractCommand>();
        // 実行順Index
        int m_ActIndex;

        // コルーチン
        List<IEnumerator> m_ExecuteList = new List<IEnumerator>();

        // サポートスキル
        List<CSupportSkill> m_SupportSkill = new List<CSupportSkill>();
        // ヒーロースキル
        CHeroSkill m_HeroSkill;
        // 死亡処理 : 味方
        List<CDead> m_AllyDeadCmds = new List<CDead>();
        // 死亡処理 : 敵
        List<CDead> m_EnemyDeadCmds = new List<CDead>();
        /// <summary>
        /// AddContinuationAtk ignores new entries while this is true; Exec sets it back to false at
        /// the end of each pass, so closing a chain only lasts for the current pass.
        /// </summary>
        public bool m_bContinuationClosed { get; set; }                  // 連続攻撃終了（同時発動されないための命令）
        /// <summary>
        /// Ordered chain of strikes for the current pass: a strike's position gives its number, the
        /// last position marks the final strike, and its type-matched position drives the delay in
        /// GetContinuationAtkWaitTime. Exec clears it after each pass.
        /// </summary>
        List<AbstractCommand> m_ContinuationAtk { get; set; } = new List<AbstractCommand>(); // この攻撃できる側が連続攻撃で使う値
        /// <summary>
        /// Initialize clears this, so it only holds units for the current pass; callers add to it
        /// through the list the getter returns.
        /// </summary>
        public List<AbstractUnit> m_HiddenSpines { get; protected set; } = new List<AbstractUnit>();    // この攻撃に関わっているが、立ち絵を非表示にする命令
        /// <summary>
        /// Drained while Exec builds its list: after each accepted command, every entry here is
        /// initialized and placed right behind it through InterruptNow.
        /// </summary>
        List<AbstractCommand> m_NextInterruptCommands = new List<AbstractCommand>();  // 現在実行中の㏚後に実行する命令
        /// <summary>
        /// Appended to the end of the list being built in Exec, so these run after every reserved
        /// command of that pass, and then the list is emptied.
        /// </summary>
        List<AbstractCommand> m_LastInterruptCommands = new List<AbstractCommand>();  // 現在実行中の最後に実行する命令
        /// <summary>
        /// Public so running commands can reach it; Initialize resets it at the start of every
        /// pass.
        /// </summary>
        public CSmashTrigger m_SmashTrigger = new CSmashTrigger();                    // スマッシュエフェクトで発生したトリガーの管理
        /// <summary>
        /// Enumerators of the command coroutines started in the current pass, kept so PauseProcess
        /// and ResumeProcess can stop and restart the same enumerators; cleared once all commands
        /// of the pass are done.
        /// </summary>
        List<IEnumerator> m_ProcessList = new List<IEnumerator>();                    // 画像系のフラグが含まれる処理

        //----------------------------------------
        // コンストラクタ
        //----------------------------------------
        public CAction()
        {
            // Only per-pass state is reset here; the lists start empty from their field
            // initializers.
            Initialize();
        }

        //----------------------------------------
        // デストラクタ
        //----------------------------------------
        ~CAction()
        {
        }

        //----------------------------------------
        // 初期化
        //----------------------------------------
        public void Initialize()
        {
            // Exec calls Initialize twice per pass, before waiting and again after the list is
            // built, so this must touch only per-pass state and never the reservation lists.
            m_HiddenSpines.Clear();
            // m_ActIndex is the position in m_ActCommands that GetNowAction, GetNowEnemyTarget and
            // GetActNextSkillCommands treat as the running command.
            m_ActIndex = 0;
            m_SmashTrigger.Initialize();
        }

        //----------------------------------------
        // コマンドの登録
        //----------------------------------------
        public void Entry(AbstractCommand i_Cmd)
        {
            // Delete leaves null holes instead of removing entries, and a new command fills the
            // first hole before the list grows. Example: [A, null, C] plus D gives [A, D, C].
            int empty_index = m_ReservedCommands.IndexOf(null);
            if (i_Cmd != null)
            {
                // m_bLast records which of the two reservation lists the command went into.
                i_Cmd.m_bLast = false;
            }
            if (empty_index >= 0)
            {
                m_ReservedCommands[empty_index] = i_Cmd;
            }
            else
            {
                m_ReservedCommands.Add(i_Cmd);
            }
        }

        //----------------------------------------
        // コマンドの登録(最後の方に実行する)
        //----------------------------------------
        public void EntryLast(AbstractCommand i_Cmd)
        {
            // Same hole reuse as Entry, but for the list that runs after all normal reservations.
            int empty_index = m_ReservedCommandsLast.IndexOf(null);
            if (i_Cmd != null)
            {
                i_Cmd.m_bLast = true;
            }
            if (empty_index >= 0)
            {
                m_ReservedCommandsLast[empty_index] = i_Cmd;
            }
            else
            {
                // With no hole, the command is inserted at the front, so later EntryLast calls run
                // before earlier ones: EntryLast(A) then EntryLast(B) gives [B, A].
                m_ReservedCommandsLast.Insert(0, i_Cmd);
            }
        }

        //----------------------------------------
        // コマンドの登録：サポートスキル
        //----------------------------------------
        public void EntrySupportSkill(CSupportSkill i_Cmd)
        {
            // The rotation is settled before the skill starts, and the battle is saved only after
            // the skill is registered.
            CUnitManager.m_Instance.DecisionRotation();
            m_SupportSkill.Add(i_Cmd);
            i_Cmd.Initialize();
            // The skill's coroutine starts right away, outside Exec; keeping the command in
            // m_SupportSkill is what lets SkipSupportSkillEffect find and stop it.
            CBattle.m_Instance.StartCoroutine(i_Cmd.Process());
            CBattleResume.SaveBattle();
            // Target markers and enemy info stay hidden during the effect; SkipSupportSkillEffect
            // shows them again.
            CBattleUI.m_Instance.HiddenTargetMarker();
            CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
        }

        //----------------------------------------
        // サポートスキルの演出スキップ
        //----------------------------------------
        public void SkipSupportSkillEffect()
        {
            // With no running support skill there is nothing to stop, and the markers are left as
            // they are.
            if (m_SupportSkill.Count == 0)
            {
                return;
            }

            CBattle instance = CBattle.m_Instance;
            for (int i = 0; i < m_SupportSkill.Count; ++i)
            {
                // Only entries whose m_Process is set are stopped and skipped; StopCoroutine needs
                // that same enumerator. Entries without it are just dropped by the Clear below,
                // without a Skip call.
                if (m_SupportSkill[i].m_Process != null)
                {
                    instance.StopCoroutine(m_SupportSkill[i].m_Process);
                    m_SupportSkill[i].Skip();
                }
            }
            m_SupportSkill.Clear();
            CBattleUI.m_Instance.ShowTargetMarker();
            CBtlUiSpine.m_Instance.ShowAllEnemyInfo();

            // Status displays of every ally and front enemy are rewritten, because the effect that
            // would have updated them was cut short.
            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
            foreach (var unit in units)
            {
                if (unit != null)
                {
                    unit.m_Param.SetUIStatus();
                }
            }
        }

        //----------------------------------------
        // コマンドの登録：ヒーロースキル
        //----------------------------------------
        public void EntryHeroSkill(CHeroSkill i_Cmd)
        {
            CUnitManager.m_Instance.DecisionRotation();
            m_HeroSkill = i_Cmd;
            i_Cmd.Initialize();
            // The started enumerator is stored in m_Process, which IsHeroSkillDirection reads to
            // report the effect as running and SkipHeroSkillEffect uses to skip it.
            m_HeroSkill.m_Process = i_Cmd.Process();
            CBattle.m_Instance.StartCoroutine(m_HeroSkill.m_Process);
            // Counts hero skill uses for the achievement tally.
            CBattle.m_Instance.m_Achievement.m_UsedHeroSkillCount++;

            // Pending actions of the front allies are cancelled; the ?. skips empty slots in the
            // front list.
            foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
            {
                unit?.CancelReservedAction(); // 予約中の行動を解除
            }
            CBattleResume.SaveBattle();
            CBattleUI.m_Instance.HiddenTargetMarker();
            CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();

            // 行動選択できない味方が存在するために、全体攻撃ボタンを「行動終了ボタン」にする
            int count_ally = 0;
            // Counts living front allies and how many of them cannot choose an action; selectable
            // ones have their rotation panel ungrayed.
            int count_ones_only_act_units = 0;
            foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
            {
                if (unit != null && !unit.m_Param.IsDead())
                {
                    count_ally += 1;
                    if (unit.IsActUnselectable())
                    {
                        count_ones_only_act_units += 1;
                    }
                    else
                    {
                        unit.m_RotationPanel.GrayOff();
                    }
                }
            }
            // If every living ally is unselectable, the turn-skip button is shown in place of the
            // all-attack button. Example: 3 living allies with 1 unselectable gives 1 != 3, so
            // all-attack is enabled. With no living allies, 0 == 0 also shows the skip button.
            if (count_ones_only_act_units == count_ally)
            {
                CBattleUI.m_Instance.ShowTurnSkipButton();
            }
            else
            {
                CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
            }
        }

        //----------------------------------------
        // ヒーロースキルの演出スキップ
        // return 1回で終了したかどうか
        //----------------------------------------
        public bool SkipHeroSkillEffect()
        {
            // With no hero skill pending, the skip is complete on the first call.
            if (m_HeroSkill == null)
            {
                return true;
            }

            if (m_HeroSkill.m_Process != null)
            {
                // Skip can need more than one call; returning false leaves m_HeroSkill set so the
                // caller can call again.
                if (!m_HeroSkill.Skip())
                {
                    return false;
                }
            }

            // Clearing the reference makes IsHeroSkillDirection false and marks the skip as
            // finished; markers and status displays are then restored.
            m_HeroSkill = null;
            CBattleUI.m_Instance.ShowTargetMarker();
            CBtlUiSpine.m_Instance.ShowAllEnemyInfo();

            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
            foreach (var unit in units)
            {
                if (unit != null)
                {
                    unit.m_Param.SetUIStatus();
                }
            }
            return true;
        }

        //----------------------------------------
        // ヒーロースキルの演出中か否か
        //----------------------------------------
        public bool IsHeroSkillDirection()
        {
            // True only while a hero skill is registered and its stored enumerator is set.
            if (m_HeroSkill == null)
            {
                return false;
            }
            if (m_HeroSkill.m_Process == null)
            {
                return false;
            }

            return true;
        }

        //----------------------------------------
        // 死亡処理の登録
        //----------------------------------------
        public void EntryDead(CDead i_Cmd)
        {
            // Ally deaths are run one at a time through DeadProcess, while each enemy death starts
            // its own coroutine at once, so enemy deaths can overlap.
            if (i_Cmd.m_ActUnit is CAllyUnit)
            {
                m_AllyDeadCmds.Add(i_Cmd);
                // Only the first queued ally death starts DeadProcess; later ones are picked up by
                // its loop.
                if (m_AllyDeadCmds.Count == 1)
                {
                    CBattle.m_Instance.StartCoroutine(DeadProcess());
                }
            }
            else
            {
                m_EnemyDeadCmds.Add(i_Cmd);
                i_Cmd.Initialize();
                CBattle.m_Instance.StartCoroutine(i_Cmd.Process());
            }
        }

        //----------------------------------------
        // 死亡処理の削除
        //----------------------------------------
        public void DeleteDead(CDead i_Cmd)
        {
            // Removing an entry is what lets DeadProcess move on and lets GetDeadCommandList
            // empty, which Exec waits for.
            if (i_Cmd.m_ActUnit is CAllyUnit)
            {
                m_AllyDeadCmds.Remove(i_Cmd);
            }
            else
            {
                m_EnemyDeadCmds.Remove(i_Cmd);
            }
        }

        IEnumerator DeadProcess()
        {
            // The head entry is run until the list is empty. Each ally CDead must be removed
            // through DeleteDead by the time its Process ends, or the same head would run again.
            while (m_AllyDeadCmds.Count > 0)
            {
                m_AllyDeadCmds[0].Initialize();
                yield return m_AllyDeadCmds[0].Process();
            }
        }

        //----------------------------------------
        // コマンドの削除
        //----------------------------------------
        public void Delete(AbstractCommand i_Cmd)
        {
            // The slot is set to null rather than removed, so positions of other entries and the
            // list length stay the same, and Entry reuses the hole. Only the first match, in the
            // first list that holds it, is cleared.
            int index = m_ReservedCommands.IndexOf(i_Cmd);
            if (index >= 0)
            {
                m_ReservedCommands[index] = null;
                return;
            }

            index = m_ReservedCommandsLast.IndexOf(i_Cmd);
            if (index >= 0)
            {
                m_ReservedCommandsLast[index] = null;
                return;
            }
        }

        //----------------------------------------
        // コマンドの全体削除
        //----------------------------------------
        public void DeleteAll()
        {
            // Reservations are emptied outright, with no null holes left behind.
            m_ActIndex = 0;
            m_ReservedCommands.Clear();
            m_ReservedCommandsLast.Clear();
        }

        //----------------------------------------
        // 確定されていない回転攻撃を削除
        //----------------------------------------
        public void DeleteRotationSkill()
        {
            // Matches are gathered first because removing from m_ReservedCommands while looping
            // over it would throw. Only that list is searched; m_ReservedCommandsLast is left
            // untouched.
            List<CRotationSkill> removelist = new List<CRotationSkill>();
            foreach (var cmd in m_ReservedCommands)
            {
                if (cmd is CRotationSkill)
                {
                    removelist.Add(cmd as CRotationSkill);
                }
            }

            foreach (CRotationSkill cmd in removelist)
            {
                var my_char = cmd.m_ActUnit as CAllyUnit;
                if (my_char != null)
                {
                    // The ally's reserved rotation skill reference is cleared as well, so the unit
                    // no longer points at the removed command.
                    my_char.m_ReserveRSkillCmd = null;
                }
                m_ReservedCommands.Remove(cmd);
            }
        }

        //----------------------------------------
        // 確定されている行動が回転攻撃のみか？
        //----------------------------------------
        public bool IsReservedOnlyRotationSkill()
        {
            // Null holes are skipped; an empty or all-null reservation set counts as rotation-only
            // and returns true.
            var cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            foreach (var cmd in cmdlist)
            {
                if (cmd == null)
                {
                    continue;
                }

                if (!(cmd is CRotationSkill))
                {
                    return false;
                }
            }
            return true;
        }

        //----------------------------------------
        // 現在実行中の攻撃の、スマッシュ演出スキップ後に実行したいものを登録
        //----------------------------------------
        public void InterruptNow(AbstractCommand i_Cmd)
        {
            // Appended straight to m_ActCommands; Exec's run loop reads Count on every pass, so a
            // command added while it runs is still reached in the same pass.
            i_Cmd.Initialize();
            m_ActCommands.Add(i_Cmd);
        }

        //----------------------------------------
        // 現在実行中の攻撃の、㏚後に実行したいものを登録
        //----------------------------------------
        public void InterruptNext(AbstractCommand i_Cmd)
        {
            // Picked up in Exec's build step, right after the next accepted command.
            m_NextInterruptCommands.Add(i_Cmd);
        }

        //---------------------------------------- 
        // 現在実行中の攻撃の、最後に実行したいものを登録
        //---------------------------------------- 
        public void InterruptLast(AbstractCommand i_Cmd)
        {
            // Added to the end of Exec's list being built, after all reserved commands.
            m_LastInterruptCommands.Add(i_Cmd);
        }

        //----------------------------------------
        // コマンドの実行
        //----------------------------------------
        public IEnumerator Exec()
        {
            // Never ends; started once, each loop is one pass for one acting state of the battle
            // sequence.
            while (true)
            {
                // ==============================================================================
                // 初期化
                Initialize();
                AbstractBattleState state = CBattle.m_Instance.m_PvESequence.m_State;
                // Waits while the state is none of rotation, player action, enemy action or enemy
                // support. An AddEffectState only ends the wait when a reservation exists; that
                // count includes null holes.
                yield return new WaitWhile(
                    delegate ()
                    {
                        state = CBattle.m_Instance.m_PvESequence.m_State;
                        return !(state is PlayerActRotationSkillState) &&
                               !(state is PlayerActionState)  && 
                               !(state is EnemyActionState)   && 
                               !(state is EnemySupportState)  &&
                              (!(state is AddEffectState) || !(m_ReservedCommands.Count() > 0));
                    }
                );
                // The state is read again after the wait; rotation_state is non-null only in the
                // rotation phase, and it picks which commands run.
                state = CBattle.m_Instance.m_PvESequence.m_State;
                PlayerActRotationSkillState rotation_state = state as PlayerActRotationSkillState;

                // Status displays of all allies and front enemies are refreshed before anything
                // runs.
                foreach (var unit in CUnitManager.m_Instance.m_AllyUnits)
                {
                    if (unit != null)
                    {
                        unit.m_Param.SetUIStatus();
                    }
                }
                foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
                {
                    if (unit != null)
                    {
                        unit.m_Param.SetUIStatus();
                    }
                }

                m_ActCommands.Clear();
                List<AbstractCommand> sorted = new List<AbstractCommand>();
                // 攻撃順リスト
                sorted.AddRange(m_ReservedCommands);
                sorted.AddRange(m_ReservedCommandsLast);
                // Outside the rotation phase, nulls and rotation skills are dropped and order is
                // kept: normal reservations, then last ones. In the rotation phase, only rotation
                // skills for the current timing remain, sorted by m_ReservedNo. The second OrderBy
                // re-sorts the whole list and LINQ sorting is stable, so ties keep front-unit
                // order. Example: A(no 2, slot 0), B(no 1, slot 2), C(no 1, slot 1) gives C, B, A.
                if (rotation_state == null)
                {
                    // ソートしない
                    // 回転スキルを除く
                    sorted = sorted.Where(x => x != null && !(x is CRotationSkill)).ToList();
                }
                else
                {
                    // ソートする : タイミング と 回転順で
                    sorted = sorted
                        .Where(x => x != null && x is CRotationSkill && (x as CRotationSkill).m_SkillParam is CRotationSkillParam && ((x as CRotationSkill).m_SkillParam as CRotationSkillParam).m_ActTiming == rotation_state.m_Timing)
                        .OrderBy(x =>
                         {
                             CAllyUnit unit = (x as CRotationSkill).m_ActUnit as CAllyUnit;
                             return CUnitManager.m_Instance.GetTmpFrontUnit().IndexOf(unit);
                         })                                         
                        .OrderBy(x => ((x as CRotationSkill).m_ActUnit as CAllyUnit).m_ReservedNo)
                        .ToList();
                }

                // sorted.Count is read on every pass, so last-interrupt commands appended inside
                // the loop are visited too. Commands of dead units are skipped unless they are
                // CDead.
                for (int i = 0; i < sorted.Count; i++)
                {
                    AbstractCommand cmd = sorted[i];
                    if (!cmd.m_ActUnit.m_Param.IsDead() ||
                         cmd is CDead)
                    {
                        cmd.Initialize();
                        m_ActCommands.Add(cmd);
                        m_ActIndex++;
                        // Queued next-interrupt commands are placed right behind the command just
                        // accepted.
                        foreach (var c in m_NextInterruptCommands)
                        {
                            InterruptNow(c);
                            m_ActIndex++;
                        }
                        m_NextInterruptCommands.Clear();

                        if (m_LastInterruptCommands.Count > 0)
                        {
                            sorted.AddRange(m_LastInterruptCommands);
                            m_LastInterruptCommands.Clear();
                        }
                    }
                    // m_ActIndex moves during the build, but Initialize below resets it to 0
                    // before execution.
                    m_ActIndex++;
                }

                // InitAllAttack runs only once the full list is known, so every normal attack sees
                // the complete list.
                for (int i = 0; i < m_ActCommands.Count; i++)
                {
                    CNormalAttack cmd = m_ActCommands[i] as CNormalAttack;
                    if (cmd != null)
                    {
                        cmd.InitAllAttack();
                    }
                }

                // m_ActIndex goes back to 0 so that during the run loop it moves in step with i
                // and GetNowAction returns the command being run.
                Initialize();


                if (rotation_state != null)
                {
                    // In the rotation phase, the cut-in for the chosen commands plays before any
                    // of them runs.
                    yield return rotation_state.StartNamedCutIn(m_ActCommands);
                }

                // ==============================================================================
                // コマンドの実行
                List<AbstractCommand> end_cmds = new List<AbstractCommand>();
                // Count is read on every pass, so commands added through InterruptNow while
                // running are reached too.
                for (int i = 0; i < m_ActCommands.Count; i++, m_ActIndex++)
                {
                    AbstractCommand cmd = m_ActCommands[i];
                    // The same phase filter is applied again here, so interrupt commands that
                    // don't fit the phase are skipped. Example: a non-rotation command added
                    // during the rotation phase never runs.
                    if (cmd != null &&
                        ((rotation_state == null && !(cmd is CRotationSkill)) ||
                        (rotation_state != null && cmd is CRotationSkill &&
                        (cmd as CRotationSkill).m_SkillParam is CRotationSkillParam &&
                        ((cmd as CRotationSkill).m_SkillParam as CRotationSkillParam).m_ActTiming == rotation_state.m_Timing))
                    )
                    {
                        // 回転行動力は削除
                        CAllyUnit unit = cmd.m_ActUnit as CAllyUnit;
                        // The reserved action is taken off the rotation panel of each ally
                        // involved. For combination skills this covers every member, and every
                        // case except a plain rotation skill also hides the action order.
                        if (unit != null)
                        {
                            if (cmd is CRotationSkill)
                            {
                                unit.m_RotationPanel.PushoutReserveAction();
                            }
                            else if (cmd is CCombinationSkillSp)
                            {
                                foreach (CAllyUnit u in (cmd as CCombinationSkillSp).GetUnitList())
                                {
                                    u.m_RotationPanel.PushoutReserveAction();
                                    u.m_RotationPanel.HiddenActOrder();
                                }
                            }
                            else if (cmd is CCombinationSkillSimple)
                            {
                                foreach (CAllyUnit u in (cmd as CCombinationSkillSimple).GetUnitList())
                                {
                                    u.m_RotationPanel.PushoutReserveAction();
                                    u.m_RotationPanel.HiddenActOrder();
                                }
                            }
                            else
                            {
                                unit.m_RotationPanel.PushoutReserveAction();
                                unit.m_RotationPanel.HiddenActOrder();
                            }
                        }

                        // デッド以外
                        //攻撃行動開始（ここで順序の変更が可能）
                        if (!cmd.m_ActUnit.m_Param.IsDead() ||
                             cmd is CDead)
                        {
                            // Started on CBattle so it runs on that object; the enumerator is kept
                            // so PauseProcess and ResumeProcess can act on it.
                            var enumerator = cmd.Process();
                            CBattle.m_Instance.StartCoroutine(enumerator);
                            m_ProcessList.Add(enumerator);

                            // Commands run one at a time only as long as each keeps m_bWait true;
                            // once a command clears it, the next one can start while this
                            // coroutine is still running.
                            while (cmd.m_bWait)
                            {
                                yield return null;
                            }
                            // The as cast with ?. skips entries that are not allies.
                            foreach (var unit2 in CUnitManager.m_Instance.m_AllyUnits)
                            {
                                (unit2 as CAllyUnit)?.m_RotationPanel.StartHpBarAnime();
                            }
                            // 共鳴スキルSS100%
                            // Mホーリィアーツ
                            if (cmd.m_ActUnit.m_Param.m_SouvenirSkill != null && (cmd as CSkillCommand).m_SkillParam == cmd.m_ActUnit.m_Param.m_SouvenirSkill)
                            {
                                // When the skill used is the unit's m_SouvenirSkill,
                                // EntryActDead(false) is called on the acting unit right after the
                                // command.
                                cmd.m_ActUnit.EntryActDead(false);
                            }


                            if (cmd is CSpecialSkill)
                            {
                                // After a special skill, the next command waits until every death
                                // process has finished.
                                yield return new WaitWhile(() => GetDeadCommandList().Count > 0);
                            }

                            // Only commands that were actually started are collected; the cleanup
                            // below removes just these from the reservations.
                            end_cmds.Add(cmd);
                        }
                    }
                }

                if (rotation_state != null)
                {
                    // In the rotation phase, the pass waits until no executed command's unit still
                    // has m_UsingSkillParam set.
                    yield return new WaitWhile( () =>
                    {
                        foreach (AbstractCommand cmd in end_cmds)
                        {
                            if (cmd.m_ActUnit.m_Param.m_UsingSkillParam != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    });
                }

                // Every command of the pass is done, so the enumerators are no longer needed for
                // pause or resume.
                m_ProcessList.Clear();

                // ==============================================================================
                CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();

                //フィールドを離れた子がいたなら削除
                List<CEnemyUnit> del_unit = new List<CEnemyUnit>();
                // Dead front enemies are gathered first, so the front list is not changed while it
                // is being looped over.
                foreach (CEnemyUnit e in CUnitManager.m_Instance.m_FrontEnemyUnits)
                {
                    if (e.m_Param.IsDead())
                    {
                        del_unit.Add(e);
                    }
                }
                foreach (CEnemyUnit e in del_unit)
                {
                    CUnitManager.m_Instance.RemoveFrontEnemy(e);
                }

                // The next step waits until both death queues are empty.
                yield return new WaitWhile(() => GetDeadCommandList().Count > 0);

                // Per-pass state is reset: the index, the continuation chain and its closed flag,
                // and the run list.
                m_ActIndex = 0;

                ClearContinuationAtk();

                m_bContinuationClosed = false;
                m_ActCommands.Clear();

                // 実行済みの行動を削除
                foreach (var cmd in end_cmds)
                {
                    // The ally's reference to an executed rotation skill is cleared as well.
                    CAllyUnit allyUnit = cmd.m_ActUnit as CAllyUnit;
                    if (allyUnit != null && cmd == allyUnit.m_ReserveRSkillCmd)
                    {
                        allyUnit.m_ReserveRSkillCmd = null;
                    }

                    // Executed commands are removed, not nulled, from whichever list holds them,
                    // so later entries shift forward.
                    if (m_ReservedCommands.Contains(cmd))
                    {
                        m_ReservedCommands.Remove(cmd);
                    }
                    else if (m_ReservedCommandsLast.Contains(cmd))
                    {
                        m_ReservedCommandsLast.Remove(cmd);
                    }
                }

                // Rotation phase moves to its own next state. Player action leads to a rotation
                // phase. Enemy support and enemy action lead to a rotation phase unless
                // preemptive: preemptive support starts the enemy action, and preemptive enemy
                // action starts the player phase. An AddEffectState pass makes no change here.
                if (state is PlayerActRotationSkillState)
                {
                    rotation_state.NextState();
                }
                else if (state is PlayerActionState)
                {
                    CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActRotationSkillState(state.GetType().ToString()));
                }
                else if (state is EnemySupportState)
                {
                    if ((state as EnemySupportState).m_bPreemptive)
                    {
                        EnemyActionState.StartState(true);
                    }
                    else
                    {
                        CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActRotationSkillState(state.GetType().ToString()));
                    }
                }
                else if (state is EnemyActionState)
                {
                    if ((state as EnemyActionState).m_bPreemptive)
                    {
                        CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseStartState());
                    }
                    else
                    {
                        CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActRotationSkillState(state.GetType().ToString()));
                    }
                }
            }
        }

        //----------------------------------------
        // 実行中か
        //----------------------------------------
        public bool IsExec()
        {
            // Only player and enemy action states can count as executing.
            var state = CBattle.m_Instance.m_PvESequence.m_State;
            if (!(state is PlayerActionState) && !(state is EnemyActionState))
            {
                return false;
            }

            // 敵の行動は実行中フラグを変えないで実行している
            return (m_ReservedCommands.Count() + m_ReservedCommandsLast.Count()) > 0;
        }

        //----------------------------------------
        // 今のアクションで攻撃対象となっているEnemyを取得
        //----------------------------------------
        public List<AbstractUnit> GetNowEnemyTarget()
        {
            // Returns null when the index is outside m_ActCommands or the command there is not a
            // skill command.
            if (m_ActIndex < 0 || m_ActCommands.Count() <= m_ActIndex)
            {
                return null;
            }

            CSkillCommand cmd = m_ActCommands[m_ActIndex] as CSkillCommand;
            if (cmd != null)
            {
                List<AbstractUnit> targets = new List<AbstractUnit>();
                // An enemy here is any target whose runtime type differs from the acting unit's
                // exact type; each unit is listed once.
                System.Type allyType = cmd.m_ActUnit.GetType();
                foreach (var func in cmd.m_SkillParam.m_Effects)
                {
                    var s_targets = func.m_SkillEffect.GetTargets();
                    foreach (var target in s_targets)
                    {
                        if (target.GetType() != allyType)
                        {
                            if (!targets.Contains(target))
                            {
                                targets.Add(target);
                            }
                        }
                    }
                }
                return targets;
            }

            return null;
        }

        //----------------------------------------
        // 指定のユニットが、次の行動のターゲットかどうか
        //----------------------------------------
        public bool IsNextActionTarget(AbstractCommand i_Cmd, AbstractUnit i_Unit)
        {
            var cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            // If i_Cmd is not reserved, IndexOf gives -1, so the search starts at the first entry.
            // Null holes and commands of dead units are skipped; only the first remaining command
            // is tested, and a non-skill command there gives false.
            int index = cmdlist.IndexOf(i_Cmd) + 1;
            while (index < cmdlist.Count)
            {
                if (cmdlist[index] == null ||
                    cmdlist[index].m_ActUnit.m_Param.IsDead())
                {
                    ++index;
                    continue;
                }

                CSkillCommand skillcmd = cmdlist[index] as CSkillCommand;
                if (skillcmd == null)
                {
                    break;
                }
                foreach (var func in skillcmd.m_SkillParam.m_Effects)
                {
                    if (func.m_SkillEffect.GetTargets().Contains(i_Unit))
                    {
                        return true;
                    }
                }
                break;
            }

            return false;
        }

        //----------------------------------------
        // 指定のユニットが、次の行動のターゲットかどうか
        //----------------------------------------
        public bool IsNextNormalAttackTarget(AbstractCommand i_Cmd, AbstractUnit i_Unit)
        {
            var cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            // Same walk as IsNextActionTarget, except the first live command must be a
            // CNormalAttack for a true result.
            int index = cmdlist.IndexOf(i_Cmd) + 1;
            while (index < cmdlist.Count)
            {
                if (cmdlist[index] == null ||
                    cmdlist[index].m_ActUnit.m_Param.IsDead())
                {
                    ++index;
                    continue;
                }

                CNormalAttack normalAttack = cmdlist[index] as CNormalAttack;
                if (normalAttack == null)
                {
                    break;
                }
                foreach (var func in normalAttack.m_SkillParam.m_Effects)
                {
                    if (func.m_SkillEffect.GetTargets().Contains(i_Unit))
                    {
                        return true;
                    }
                }
                break;
            }

            return false;
        }

        //----------------------------------------
        // 指定のユニットが、次の攻撃のターゲットかどうか
        //----------------------------------------
        public bool IsOverkillContinue(AbstractCommand i_Cmd, AbstractUnit i_Unit)  
        {
            var cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            // Same walk and test as IsNextNormalAttackTarget: only the first live reserved command
            // after i_Cmd is checked, and only a normal attack counts.
            int index = cmdlist.IndexOf(i_Cmd) + 1;
            while (index < cmdlist.Count)
            {
                if (cmdlist[index] == null ||
                    cmdlist[index].m_ActUnit.m_Param.IsDead())
                {
                    ++index;
                    continue;
                }

                CNormalAttack normalAttack = cmdlist[index] as CNormalAttack;
                if (normalAttack == null)
                {
                    break;
                }
                foreach (var func in normalAttack.m_SkillParam.m_Effects)
                {
                    if (func.m_SkillEffect.GetTargets().Contains(i_Unit))
                    {
                        return true;
                    }
                }
                break;
            }

            return false;
        }

        //----------------------------------------
        // 指定のコマンドが予約一覧の何番目にあるのか (-1:targetなし)
        //----------------------------------------
        public int GetCommandIndex(AbstractCommand i_Cmd)
        {
            // Positions in the joined list, null holes included, so entries in the last list are
            // offset by the first list's length. Example: 3 entries in the first list and the
            // command at slot 0 of the last list gives 3.
            var cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            return cmdlist.IndexOf(i_Cmd);
        }

        //----------------------------------------
        // 今の行動を取得
        //----------------------------------------
        public AbstractCommand GetNowAction()
        {
            // Null outside the range of m_ActCommands, such as before a pass builds its list.
            if (m_ActIndex < 0 || m_ActCommands.Count <= m_ActIndex)
            {
                return null;
            }
            return m_ActCommands[m_ActIndex];
        }

        //----------------------------------------
        // 次の行動一覧を取得
        //----------------------------------------
        public List<AbstractCommand> GetActNextSkillCommands()
        {
            List<AbstractCommand> cmdlist = new List<AbstractCommand>();
            int actIndex = m_ActIndex;
            // Collects every skill command after the current index; if nothing follows, the loop
            // never runs and the list comes back empty.
            if (actIndex == -1)
            {
                return cmdlist; //空っぽ
            }
            actIndex += 1;
            for (int index = actIndex; index < m_ActCommands.Count; ++index)
            {
                CSkillCommand skillcmd = m_ActCommands[index] as CSkillCommand;
                if (skillcmd != null)
                {
                    cmdlist.Add(skillcmd);
                }
            }
            return cmdlist;
        }

        //----------------------------------------
        // 指定の行動の次の行動一覧を取得
        //----------------------------------------
        public List<AbstractCommand> GetActNextSkillCommands(AbstractCommand i_Cmd)
        {
            List<AbstractCommand> cmdlist = new List<AbstractCommand>();
            // Found by reference in m_ActCommands; an absent command gives an empty list.
            int actIndex = m_ActCommands.IndexOf(i_Cmd);
            if (actIndex == -1)
            {
                return cmdlist; //空っぽ
            }
            actIndex += 1;
            for (int index = actIndex; index < m_ActCommands.Count; ++index)
            {
                CSkillCommand skillcmd = m_ActCommands[index] as CSkillCommand;
                if (skillcmd != null)
                {
                    cmdlist.Add(skillcmd);
                }
            }
            return cmdlist;
        }

        //----------------------------------------
        // 指定の行動の次の確定済み行動一覧を取得
        //----------------------------------------
        public List<AbstractCommand> GetReservedNextSkillCommands(AbstractCommand i_Cmd)
        {
            List<AbstractCommand> cmdlist = new List<AbstractCommand>();
            List<AbstractCommand> tmplist = new List<AbstractCommand>();
            tmplist.AddRange(m_ReservedCommands);
            tmplist.AddRange(m_ReservedCommandsLast);
            // Searches the joined reservation lists rather than the running list; null holes are
            // dropped because the as cast yields null.
            int actIndex = tmplist.IndexOf(i_Cmd);
            if (actIndex == -1)
            {
                return cmdlist; //空っぽ
            }
            actIndex += 1;
            for (int index = actIndex; index < tmplist.Count; ++index)
            {
                CSkillCommand skillcmd = tmplist[index] as CSkillCommand;
                if (skillcmd != null)
                {
                    cmdlist.Add(skillcmd);
                }
            }
            return cmdlist;
        }

        //----------------------------------------
        // 割り込みキューに登録されているか
        //----------------------------------------
        public bool IsInterruptCommand(AbstractSkillParam i_SkillParam)
        {
            // A skill param counts as interrupting if it is compared by reference and found in the
            // commands after the current one or in either interrupt queue.
            var cmdlist = CBattle.m_Instance.m_Action.GetActNextSkillCommands();
            foreach (var cmd in cmdlist)
            {
                CSkillCommand skillcmd = cmd as CSkillCommand;
                if (skillcmd != null && skillcmd.m_SkillParam == i_SkillParam)
                {
                    return true;
                }
            }

            foreach (var cmd in m_NextInterruptCommands)
            {
                CSkillCommand skillcmd = cmd as CSkillCommand;
                if (skillcmd != null && skillcmd.m_SkillParam == i_SkillParam)
                {
                    return true;
                }
            }

            foreach (var cmd in m_LastInterruptCommands)
            {
                CSkillCommand skillcmd = cmd as CSkillCommand;
                if (skillcmd != null && skillcmd.m_SkillParam == i_SkillParam)
                {
                    return true;
                }
            }

            return false;
        }

        //----------------------------------------
        // 連撃攻撃の実行中一覧
        //----------------------------------------
        public System.Collections.Generic.IReadOnlyList<AbstractCommand> GetContinuationAtk()
        {
            // Returns the live list as a read-only view, so later changes are visible through it.
            return m_ContinuationAtk;
        }

        //----------------------------------------
        // 連撃攻撃の実行中一覧から指定
        //----------------------------------------
        public CSkillCommand GetContinuationAtk(int i_Index)
        {
            // An index at or past the end gives null, and so does a non-skill entry, through the
            // as cast.
            if (m_ContinuationAtk.Count <= i_Index)
            {
                return null;
            }
            return m_ContinuationAtk[i_Index] as CSkillCommand;
        }

        //----------------------------------------
        // 指定の連撃攻撃の後のリストを取得
        //----------------------------------------
        public List<CSkillCommand> GetNextContinuationAtks(CSkillCommand i_Cmd)
        {
            List<CSkillCommand> nextListidList = new List<CSkillCommand>();
            // An absent command gives -1 + 1 = 0, so the whole chain is returned; non-skill
            // entries are added as null.
            int target_index = m_ContinuationAtk.IndexOf(i_Cmd) + 1;
            for (int index = target_index; index < m_ContinuationAtk.Count; ++index)
            {
                CSkillCommand nextListidCmd = m_ContinuationAtk[index] as CSkillCommand;
                nextListidList.Add(nextListidCmd);
            }
            return nextListidList;
        }

        //--------------------------------
        // 連撃攻撃の実行中一覧に追加
        //--------------------------------
        public void AddContinuationAtk(CSkillCommand i_Add)
        {
            // Once the chain is closed, no further strikes join it until Exec reopens it.
            if (m_bContinuationClosed)
            {
                // 攻撃全体に対して連続攻撃が終了している。
                return;
            }

            m_ContinuationAtk.Add(i_Add);
        }

        //--------------------------------
        // 連撃攻撃の実行中リストをクリア
        //--------------------------------
        public void ClearContinuationAtk()
        {
            m_ContinuationAtk.Clear();
        }

        //--------------------------------
        // 指定の連撃攻撃を削除
        //--------------------------------
        public void RemoveContinuationAtk(AbstractCommand i_Remove)
        {
            m_ContinuationAtk.Remove(i_Remove);
        }

        //----------------------------------------
        // 指定の連撃攻撃スキルが最終かを取得
        //----------------------------------------
        public bool IsLastContinuationAtk(CSkillCommand i_Cmd)
        {
            // LastIndexOf means a command present twice counts as last if its final copy is at the
            // end. An empty list gives -1 == -1, which is true; an absent command in a non-empty
            // list gives false.
            int index = m_ContinuationAtk.LastIndexOf(i_Cmd);
            return (m_ContinuationAtk.Count - 1) == index;
        }

        //----------------------------------------
        // 指定の連撃攻撃スキルが何回目の攻撃かを取得
        //----------------------------------------
        public int GetContinuationAtkNo(CSkillCommand i_Cmd)
        {
            // Zero-based strike number, or -1 if the command is not in the chain.
            int index = m_ContinuationAtk.IndexOf(i_Cmd);
            return index;
        }

        //----------------------------------------
        // 攻撃攻撃回数
        //----------------------------------------
        public int GetContinuationAtkCount()
        {
            return m_ContinuationAtk.Count;
        }

        //----------------------------------------
        // 指定の連撃攻撃スキルのディレイを取得
        //----------------------------------------
        public int GetContinuationAtkWaitTime(CSkillCommand i_Cmd)
        {
            // Only entries of i_Cmd's exact runtime type are counted. The first adds nothing, and
            // each later one up to i_Cmd adds 50 if its own skill is ranged, else 30. Example:
            // melee X, ranged Y, melee Z gives 0 + 50 + 30 = 80 for Z, and 40 at speed 2. If i_Cmd
            // is absent, all matching entries are summed.
            int no = 0;
            int time = 0;
            for (int ii = 0; ii < m_ContinuationAtk.Count; ii++)
            {
                if (m_ContinuationAtk[ii] == null || i_Cmd.GetType() != m_ContinuationAtk[ii].GetType())
                {
                    continue;
                }

                CSkillCommand cmd = m_ContinuationAtk[ii] as CSkillCommand;
                if (cmd != null)
                {
                    if (no > 0)
                    {
                        if (cmd.m_SkillParam.m_bRanged)
                        {
                            time += 50;
                        }
                        else
                        {
                            time += 30;
                        }
                    }

                    if (cmd == i_Cmd)
                    {
                        break;
                    }
                    no++;
                }
            }
            // Divided as a float by the battle speed, then truncated toward zero by the cast.
            return (int)((float)time / CBattle.m_BtlSpeed);
        }

        //----------------------------------------
        // 全コマンドリストを取得
        //----------------------------------------
        public IReadOnlyList<AbstractCommand> GetCommandList()
        {
            // A new joined list is built on every call, null holes included.
            List<AbstractCommand> cmdlist = new List<AbstractCommand>();
            cmdlist.AddRange(m_ReservedCommands);
            cmdlist.AddRange(m_ReservedCommandsLast);
            return cmdlist;
        }

        //----------------------------------------
        // 全コマンドリストを取得
        //----------------------------------------
        public IReadOnlyList<AbstractCommand> GetActCommandList()
        {
            // The live running list is returned as a read-only view; InterruptNow changes show
            // through it.
            return m_ActCommands;
        }

        //----------------------------------------
        // 現在の死亡キューをリストを取得
        //----------------------------------------
        public IReadOnlyList<CDead> GetDeadCommandList()
        {
            // A new snapshot of both death queues on every call; the waits in Exec call it every
            // frame until its Count drops to zero.
            List<CDead> deadlist = new List<CDead>();
            deadlist.AddRange(m_AllyDeadCmds);
            deadlist.AddRange(m_EnemyDeadCmds);
            return deadlist;
        }

        //----------------------------------------
        // 処理再開
        //----------------------------------------
        public void ResumeProcess()
        {
            CBattle coroutineCtrl = CBattle.m_Instance;
            for (int ii = 0; ii < m_ProcessList.Count; ii++)
            {
                // The stored enumerators are restarted; a Unity coroutine resumes an enumerator
                // from where it last stopped.
                coroutineCtrl.StartCoroutine(m_ProcessList[ii]);
            }
        }

        //----------------------------------------
        // 処理一時停止
        //----------------------------------------
        public void PauseProcess()
        {
            CBattle coroutineCtrl = CBattle.m_Instance;
            for (int ii = 0; ii < m_ProcessList.Count; ii++)
            {
                // Stops the same enumerator objects that were started, which is what StopCoroutine
                // needs to find them.
                coroutineCtrl.StopCoroutine(m_ProcessList[ii]);
            }
        }
    }
}
