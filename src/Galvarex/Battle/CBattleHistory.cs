/*
 * Keeps a per-battle log of what happens to units and answers condition checks against it. Status
 * effects that are gained or lost, modes that are gained or lost, HP readings and acting records
 * each go into their own append-only LogList through the Add methods. Each query reads only a tail
 * of those lists, which it gets from GetList. The tail starts at an offset that
 * SetPassiveSkillIndex or SetActionPatternIndex sets for all six logs at once. A second structure,
 * m_NewHistory, nests actions under group, turn and wave; it is built by InitializeHistory and
 * then filled in order by AddTurnData, AddGroupActionData and AddAction.
 */
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.Unit;
using SelbeDex.Json;

namespace Galvarex.Battle {
    public class CBattleHistory {
        /// <summary>
        /// Chooses which of the two start offsets in LogList GetList uses, so a query sees only the
        /// entries logged since the matching Set...Index call.
        /// </summary>
        public enum AccessType {
            PassiveSkill,
            ActionPattern,
        }

        /// <summary>
        /// キャラごとに被ダメージ量などを記録するときの構造体
        /// </summary>
        public class HitContext {
            /// <summary>
            /// Damage queries read m_Killer for i_OnlyKiller and m_Critical for i_OnlyCritical, and
            /// IsInstantDeath reads m_InstantDeath; m_Overkill and m_Dead are not read in this
            /// class.
            /// </summary>
            public bool m_Killer = false;
            public bool m_InstantDeath = false;
            public bool m_Overkill = false;
            public bool m_Dead = false;
            public bool m_Critical = false;

            /// <summary>
            /// 被ダメージ量
            /// </summary>
            public long m_HpDamage = -1;
            /// <summary>
            /// HP回復量
            /// </summary>
            public long m_HpHeal = -1;
        }

        /// <summary>
        /// Pairs a unit with a status-effect or mode ID; the queries find a unit's entries by
        /// comparing m_Unit with ==.
        /// </summary>
        public class LogID {
            public AbstractUnit m_Unit;
            public string m_ID;
        }

        /// <summary>
        /// One HP reading for a unit, kept in m_RemainHpHistory and read in pairs by
        /// IsUnderThresholdHp.
        /// </summary>
        public class LogValue {
            public AbstractUnit m_Unit;
            public long m_Value;
        }

        /// <summary>
        /// One logged action: the dealt-damage queries select by m_ActUnit, the taken-damage
        /// queries select by the m_Hits key, and each key maps to one HitContext per hit on that
        /// unit.
        /// </summary>
        public class LogAct {
            public AbstractUnit m_ActUnit;
            public Dictionary<AbstractUnit, List<HitContext>> m_Hits;
            public bool m_Smash;
            
        }
        
        /// <summary>
        /// An append-only list with two independent start offsets; nothing in this class removes
        /// entries, so the offsets stay at or below Count.
        /// </summary>
        public class LogList<T> {
            public List<T> m_List = new List<T>();
            public int m_PassiveSkillIndex;
            public int m_ActionPatternIndex;

            /// <summary>
            /// Returns the entries from the chosen offset to the end as a new list made by
            /// GetRange. For example, with 5 entries and an offset of 3 it returns entries 3 and 4.
            /// When the offset equals Count, the window is empty and the whole list is returned.
            /// </summary>
            public List<T> GetList(AccessType i_Type) {
                int i_Count = 0;
                switch (i_Type) {
                    case AccessType.PassiveSkill:
                        i_Count = m_List.Count - m_PassiveSkillIndex;
                        if (i_Count != 0) {
                            return m_List.GetRange(m_PassiveSkillIndex, i_Count);
                        }
                        return m_List;

                    case AccessType.ActionPattern:
                        i_Count = m_List.Count - m_ActionPatternIndex;
                        if (i_Count != 0) {
                            return m_List.GetRange(m_ActionPatternIndex, i_Count);
                        }
                        return m_List;
                }

                return default;
            }

            public void SetPassiveSkillIndex() {
                // The offset is set to Count - 1, so the entry added last before this call stays
                // inside the window: with 4 entries the window starts at entry 3, and with none it
                // starts at 0.
                m_PassiveSkillIndex = m_List.Count == 0 ? 0 : m_List.Count - 1;
            }

            public void SetActionPatternIndex() {
                m_ActionPatternIndex = m_List.Count == 0 ? 0 : m_List.Count - 1;
            }
        }

        /// <summary>
        /// Six separate logs; the class-level SetPassiveSkillIndex and SetActionPatternIndex move
        /// the matching offset of all six together, so they stay aligned to the same moment.
        /// </summary>
        private LogList<LogID> m_LostStatusEffect = new LogList<LogID>();
        private LogList<LogID> m_NewStatusEffect = new LogList<LogID>();
        private LogList<LogID> m_LostMode = new LogList<LogID>();
        private LogList<LogID> m_NewMode = new LogList<LogID>();
        /// <summary>
        /// Holds HP readings for every unit in one list, in the order they were logged.
        /// </summary>
        private LogList<LogValue> m_RemainHpHistory = new LogList<LogValue>();
        private LogList<LogAct> m_Act = new LogList<LogAct>();

        /// <summary>
        /// Wave, Turn, GroupAction and Action nest as lists, and the Add...Data methods always
        /// append to the last element of each level.
        /// </summary>
        public class Wave {
            public List<Turn> m_Turn = new List<Turn>();
        }
        public class Turn {
            public List<GroupAction> m_Group = new List<GroupAction>();
        }
        public class GroupAction {
            public List<Action> m_List = new List<Action>();
        }
        /// <summary>
        /// One recorded action: the acting unit, its skill parameters, and for each target its HP
        /// and SP before and after plus the status-effect IDs gained and lost.
        /// </summary>
        public class Action {
            public class Unit {
                public AbstractUnit m_Unit;
                public long m_HpBefore;
                public long m_HpAfter;
                public long m_SpBefore;
                public long m_SpAfter;
                public List<string> m_SkillEffctIDsNew;  //キャラ&スキル選択前のスキルエフェクトIDの配列
                public List<string> m_SkillEffctIDsLost;  //キャラ&スキル選択前のスキルエフェクトIDの配列
            }

            public AbstractUnit m_Unit;
            public AbstractSkillParam m_SkillParam;
            public List<Unit> m_Targets;
        }

        /// <summary>
        /// Indexed by zero-based wave number and null until InitializeHistory runs, so AddTurnData
        /// and the later adders need that call first.
        /// </summary>
        private Wave[] m_NewHistory;

        /// <summary>
        /// The shared instance the rest of the battle code reaches; it stays null until
        /// CreateInstance runs.
        /// </summary>
        public static CBattleHistory m_Instance { get; private set; }

        /// <summary>
        /// Each call swaps in a new, empty history; anything logged on the previous instance can't
        /// be reached through m_Instance afterwards.
        /// </summary>
        public static void CreateInstance() {
            m_Instance = new CBattleHistory();
        }

        public bool m_bBtlStartJustNow { get; set; }
        public bool m_bWaveStartJustNow { get; set; }

        /// <summary>
        /// Resets only the two flags; the logs and m_NewHistory are left as they are.
        /// </summary>
        public void Initialize() {
            m_bBtlStartJustNow = false;
            m_bWaveStartJustNow = false;
        }

        /// <summary>
        /// Marks where the passive-skill window begins in all six logs; queries called with
        /// AccessType.PassiveSkill read from here on.
        /// </summary>
        public void SetPassiveSkillIndex() {
            m_LostStatusEffect.SetPassiveSkillIndex();
            m_NewStatusEffect.SetPassiveSkillIndex();
            m_LostMode.SetPassiveSkillIndex();
            m_NewMode.SetPassiveSkillIndex();
            m_RemainHpHistory.SetPassiveSkillIndex();
            m_Act.SetPassiveSkillIndex();
        }

        /// <summary>
        /// Marks where the action-pattern window begins in all six logs, independent of the
        /// passive-skill offset.
        /// </summary>
        public void SetActionPatternIndex() {
            m_LostStatusEffect.SetActionPatternIndex();
            m_NewStatusEffect.SetActionPatternIndex();
            m_LostMode.SetActionPatternIndex();
            m_NewMode.SetActionPatternIndex();
            m_RemainHpHistory.SetActionPatternIndex();
            m_Act.SetActionPatternIndex();
        }

        /// <summary>
        /// 失ってしまったステータス異常状態のログを積む
        /// </summary>
        public void AddLostStatusEffect(AbstractUnit i_Unit, string i_LostID) {
            // Appends without checking for duplicates; windows are applied only when queries read
            // the list.
            LogID i_Log = new LogID() { m_Unit = i_Unit, m_ID = i_LostID };
            m_LostStatusEffect.m_List.Add(i_Log);
        }
        /// <summary>
        /// 失ってしまったステータス異常状態がバフかどうか判定
        /// </summary>
        public bool IsLostStatusEffectBuff(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // If i_ID is empty, the result is true when any ID the unit lost inside the window
            // counts as a buff. Otherwise, once the unit has at least one entry, the result
            // depends only on whether i_ID itself is a buff, and the logged IDs are not compared
            // with it.
            var i_LostID = m_LostStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            // Count() runs the unit filter over the whole window; a unit with no entries gives
            // false before any category check.
            if (i_LostID.Count() == 0) {
                return false;
            }

            if (i_ID == "") {
                foreach (var lost in i_LostID) {
                    if (CStatusEffectCategory.IsBuff(lost.m_ID)) {
                        return true;
                    }
                }
                return false;
            } else {
                return CStatusEffectCategory.IsBuff(i_ID);
            }
        }
        /// <summary>
        /// 失ってしまったステータス異常状態がデバフかどうか判定
        /// </summary>
        public bool IsLostStatusEffectDebuff(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // Same as IsLostStatusEffectBuff, but it asks CStatusEffectCategory.IsDebuff.
            var i_LostID = m_LostStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_LostID.Count() == 0) {
                return false;
            }

            if (i_ID == "") {
                foreach (var lost in i_LostID) {
                    if (CStatusEffectCategory.IsDebuff(lost.m_ID)) {
                        return true;
                    }
                }
                return false;
            } else {
                return CStatusEffectCategory.IsDebuff(i_ID);
            }
        }
        /// <summary>
        /// 失ってしまったステータス異常状態のログがあるかチェック
        /// </summary>
        public bool IsLostStatusEffect(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // An empty i_ID means any lost effect for the unit matches; otherwise one logged ID
            // must equal i_ID exactly.
            var i_LostID = m_LostStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_LostID.Count() == 0) {
                return false;
            }

            //stringが""ならこれでok
            if (i_ID == "") {
                return true;
            }

            //IDをチェック
            foreach (var lost in i_LostID) {
                // Plain string equality, so the match is case-sensitive and exact.
                if (lost.m_ID == i_ID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 新たに発生したステータス異常状態のログを積む
        /// </summary>
        public void AddNewStatusEffect(AbstractUnit i_Unit, string i_NewID) {
            LogID i_Log = new LogID() { m_Unit = i_Unit, m_ID = i_NewID };
            m_NewStatusEffect.m_List.Add(i_Log);
        }
        /// <summary>
        /// 新たに発生したステータス異常状態がバフかどうか判定
        /// </summary>
        public bool IsNewStatusEffectBuff(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // The gained-effect version of IsLostStatusEffectBuff, reading m_NewStatusEffect with
            // the same empty-ID rule.
            var i_NewID = m_NewStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_NewID.Count() == 0) {
                return false;
            }

            if (i_ID == "") {
                foreach (var lost in i_NewID) {
                    if (CStatusEffectCategory.IsBuff(lost.m_ID)) {
                        return true;
                    }
                }
                return false;
            } else {
                return CStatusEffectCategory.IsBuff(i_ID);
            }
        }
        /// <summary>
        /// 新たに発生したステータス異常状態がデバフかどうか判定
        /// </summary>
        public bool IsNewStatusEffectDebuff(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // The gained-effect version of IsLostStatusEffectDebuff.
            var i_NewID = m_NewStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_NewID.Count() == 0) {
                return false;
            }

            if (i_ID == "") {
                foreach (var lost in i_NewID) {
                    if (CStatusEffectCategory.IsDebuff(lost.m_ID)) {
                        return true;
                    }
                }
                return false;
            } else {
                return CStatusEffectCategory.IsDebuff(i_ID);
            }
        }
        /// <summary>
        /// 新たに発生したステータス異常状態のログがあるかチェック
        /// </summary>
        public bool IsNewStatusEffect(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // The gained-effect version of IsLostStatusEffect: an empty i_ID matches any entry,
            // otherwise an exact ID match is needed.
            var i_NewID = m_NewStatusEffect.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_NewID.Count() == 0) {
                return false;
            }

            //stringが""ならこれでok
            if (i_ID == "") {
                return true;
            }

            //IDをチェック
            foreach (var lost in i_NewID) {
                if (lost.m_ID == i_ID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 失ってしまったステートのログを積む
        /// </summary>
        public void AddLostAddLostMode(AbstractUnit i_Unit, string i_LostID) {
            // Appends to m_LostMode, which IsLostMode reads.
            LogID i_Log = new LogID() { m_Unit = i_Unit, m_ID = i_LostID };
            m_LostMode.m_List.Add(i_Log);
        }
        /// <summary>
        /// 失ってしまったステートのログがあるかチェック
        /// </summary>
        public bool IsLostMode(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // Uses the same rule as IsLostStatusEffect on the lost-mode log: an empty i_ID means
            // any entry for the unit.
            IEnumerable<LogID> i_LostID = m_LostMode.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_LostID.Count() == 0) {
                return false;
            }

            //stringが""ならこれでok
            if (i_ID == "") {
                return true;
            }

            //IDをチェック
            foreach (var lost in i_LostID) {
                if (lost.m_ID == i_ID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 新たに発生したステートのログを積む
        /// </summary>
        public void AddNewMode(AbstractUnit i_Unit, string i_NewID) {
            // Appends to m_NewMode, which IsNewMode reads.
            LogID i_Log = new LogID() { m_Unit = i_Unit, m_ID = i_NewID };
            m_NewMode.m_List.Add(i_Log);
        }
        /// <summary>
        /// 新たに発生したステートのログがあるかチェック
        /// </summary>
        public bool IsNewMode(AccessType i_Type, AbstractUnit i_Unit, string i_ID) {
            // The gained-mode check, with the same empty-ID and exact-match rules.
            IEnumerable<LogID> i_NewID = m_NewMode.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_NewID.Count() == 0) {
                return false;
            }

            //stringが""ならこれでok
            if (i_ID == "") {
                return true;
            }

            //IDをチェック
            foreach (var lost in i_NewID) {
                if (lost.m_ID == i_ID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs a new HP value. The first time a unit appears, it also logs its prior HP ahead of
        /// the new value, so the readings form a chain that IsUnderThresholdHp can compare in
        /// pairs.
        /// </summary>
        public void AddRemainHpHistory(AbstractUnit i_Unit, long i_Hp, long i_Before) {
            // Searches the whole list, not a window, so i_Before is stored only once per unit for
            // the life of this instance.
            if (m_RemainHpHistory.m_List.Where(x => x.m_Unit == i_Unit).Count() == 0) {
                LogValue i_Log1 = new LogValue() { m_Unit = i_Unit, m_Value = i_Before };
                m_RemainHpHistory.m_List.Add(i_Log1);
            }
            LogValue i_Log2 = new LogValue() { m_Unit = i_Unit, m_Value = i_Hp };
            m_RemainHpHistory.m_List.Add(i_Log2);
        }
        /// <summary>
        /// Is true if, between any two consecutive readings of the unit inside the window, HP went
        /// from above i_Hp to at or below it. Readings 100, 60, 30 with i_Hp 50 give true at the
        /// pair (60, 30).
        /// </summary>
        public bool IsUnderThresholdHp(AccessType i_Type, AbstractUnit i_Unit, long i_Hp) {
            var i_ValueList = m_RemainHpHistory.GetList(i_Type).Where(x => x.m_Unit == i_Unit);
            if (i_ValueList.Count() == 0) {
                return false;
            }

            LogValue[] i_ValueArray = i_ValueList.ToArray();
            // Readings are compared in pairs, so a window holding only one reading for the unit
            // never returns true.
            for (int i = 0; i < i_ValueArray.Length - 1; i++) {
                long i_Hp1 = i_ValueArray[i].m_Value;
                long i_Hp2 = i_ValueArray[i + 1].m_Value;

                // The earlier reading must be strictly above the threshold and the later one at or
                // below it. A unit already at 50 that drops to 40 does not cross a threshold of
                // 50.
                if (i_Hp < i_Hp1 && i_Hp2 <= i_Hp) {
                    //どっか一瞬でもi_Hpを下回ったらtrueを返す
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the reference as given, so later changes the caller makes to the LogAct or its
        /// m_Hits show up in queries.
        /// </summary>
        public void AddAct(LogAct i_Log) {
            m_Act.m_List.Add(i_Log);
        }
        /// <summary>
        /// 与えたダメージ量
        /// </summary>
        /// <param name="i_OnlyCritical">trueだと会心のみ</param>
        /// <param name="i_OnlySmash">trueだとアビリティのみ</param>
        public List<long> GetDealtDamage(AccessType i_Type, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            // Returns null when i_Unit has no action in the window, and an empty list when it
            // acted but no hit passed the filters; callers can tell the two cases apart.
            var i_Act = m_Act.GetList(i_Type).Where(x => x.m_ActUnit == i_Unit);
            if (i_Act.Count() == 0) {
                return null;
            }

            List<long> i_List = new List<long>();
            foreach (var log in i_Act) {
                if (i_OnlySmash && !log.m_Smash) {
                    continue;
                }
                // Gathers hits on every target of the action, including the acting unit if it
                // appears as a key.
                foreach (var key in log.m_Hits.Keys) {
                    foreach (var context in log.m_Hits[key]) {
                        if (context.m_HpDamage < 0) {
                            continue;
                        }
                        if (i_OnlyKiller && !context.m_Killer) {
                            continue;
                        }
                        //会心指定があるなら
                        if (i_OnlyCritical && !context.m_Critical) {
                            continue;
                        }
                        // Keeps each damage value once, so two hits of 120 and one of 80 give
                        // [120, 80] in order of first appearance.
                        if (!i_List.Contains(context.m_HpDamage)) {
                            i_List.Add(context.m_HpDamage);
                        }
                    }
                }
            }
            return i_List;
        }
        /// <summary>
        /// 与えたダメージ量
        /// </summary>
        /// <param name="i_OnlyCritical">trueだと会心のみ</param>
        /// <param name="i_OnlySmash">trueだとアビリティのみ</param>
        public List<long> GetDealtDamage(LogAct i_Log, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            // Reads only the given log; i_Unit is not compared with the actor or with the targets
            // here. It returns null only when i_OnlySmash excludes the log.
            if (i_OnlySmash && !i_Log.m_Smash) {
                return null;
            }

            List<long> i_List = new List<long>();
            foreach (var key in i_Log.m_Hits.Keys) {
                foreach (var context in i_Log.m_Hits[key]) {
                    if (context.m_HpDamage < 0) {
                        continue;
                    }
                    if (i_OnlyKiller && !context.m_Killer) {
                        continue;
                    }
                    //会心指定があるなら
                    if (i_OnlyCritical && !context.m_Critical) {
                        continue;
                    }
                    if (!i_List.Contains(context.m_HpDamage)) {
                        i_List.Add(context.m_HpDamage);
                    }
                }
            }

            return i_List;
        }
        /// <summary>
        /// Produces one total per qualifying action by i_Unit, summed over all targets and hits
        /// that pass the filters.
        /// </summary>
        public List<long> GetSumDealtDamage(AccessType i_Type, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            var i_Act = m_Act.GetList(i_Type).Where(x => x.m_ActUnit == i_Unit);
            if (i_Act.Count() == 0) {
                return null;
            }

            var i_List = new List<long>();
            foreach (var log in i_Act) {
                if (i_OnlySmash && !log.m_Smash) {
                    continue;
                }

                // -1 means no hit has qualified yet, so an action whose only qualifying hits did 0
                // damage still adds a total of 0, while an action with none adds nothing.
                long i_Sum = -1;
                foreach (var key in log.m_Hits.Keys) {
                    foreach (var context in log.m_Hits[key]) {
                        if (context.m_HpDamage < 0) {
                            continue;
                        }
                        if (i_OnlyKiller && !context.m_Killer) {
                            continue;
                        }
                        //会心指定があるなら
                        if (i_OnlyCritical && !context.m_Critical) {
                            continue;
                        }
                        if (i_Sum < 0) {
                            i_Sum = context.m_HpDamage;
                        } else {
                            i_Sum += context.m_HpDamage;
                        }
                    }
                }
                // Totals are kept once each: two actions that each total 300 give a single 300.
                if (i_Sum >= 0 && !i_List.Contains(i_Sum)) {
                    i_List.Add(i_Sum);
                }
            }
            return i_List;
        }
        /// <summary>
        /// The single-log version of GetSumDealtDamage; i_Unit is not used, and the result holds at
        /// most one total.
        /// </summary>
        public List<long> GetSumDealtDamage(LogAct i_Log, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            if (i_OnlySmash && !i_Log.m_Smash) {
                return null;
            }

            var i_List = new List<long>();
            long i_Sum = -1;
            foreach (var key in i_Log.m_Hits.Keys) {
                foreach (var context in i_Log.m_Hits[key]) {
                    if (context.m_HpDamage < 0) {
                        continue;
                    }
                    if (i_OnlyKiller && !context.m_Killer) {
                        continue;
                    }
                    //会心指定があるなら
                    if (i_OnlyCritical && !context.m_Critical) {
                        continue;
                    }
                    if (i_Sum < 0) {
                        i_Sum = context.m_HpDamage;
                    } else {
                        i_Sum += context.m_HpDamage;
                    }
                }
            }

            if (i_Sum >= 0) {
                i_List.Add(i_Sum);
            }

            return i_List;
        }

        /// <summary>
        /// 被ダメージ量
        /// </summary>
        /// <param name="i_OnlyCritical">trueだと会心のみ</param>
        /// <param name="i_OnlySmash">trueだとアビリティのみ</param>
        public List<long> GetTakenDamage(AccessType i_Type, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            // Looks at every action in the window, whoever acted, and reads only the entries for
            // hits on i_Unit itself.
            List<long> i_List = new List<long>();

            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var log in m_Act.GetList(i_Type)) {
                // Unlike GetDealtDamage, this windowed version never returns null; when nothing
                // qualifies it returns an empty list.
                if (i_OnlySmash && !log.m_Smash) {
                    continue;
                }
                foreach (var key in log.m_Hits.Keys) {
                    // Only the entry keyed by i_Unit is read, so hits on other targets in the same
                    // action are ignored.
                    if (key != i_Unit) {
                        continue;
                    }
                    foreach (var context in log.m_Hits[key]) {
                        if (context.m_HpDamage < 0) {
                            continue;
                        }
                        if (i_OnlyKiller && !context.m_Killer) {
                            continue;
                        }
                        //会心指定があるなら
                        if (i_OnlyCritical && !context.m_Critical) {
                            continue;
                        }
                        if (!i_List.Contains(context.m_HpDamage)) {
                            i_List.Add(context.m_HpDamage);
                        }
                    }
                }
            }
            return i_List;
        }
        /// <summary>
        /// 被ダメージ量
        /// </summary>
        /// <param name="i_OnlyCritical">trueだと会心のみ</param>
        /// <param name="i_OnlySmash">trueだとアビリティのみ</param>
        public List<long> GetTakenDamage(LogAct i_Log, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            // Returns null when i_OnlySmash excludes the log, and otherwise a list of distinct
            // damage values taken by i_Unit in this log.
            if (i_OnlySmash && !i_Log.m_Smash) {
                return null;
            }

            List<long> i_List = new List<long>();

            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var key in i_Log.m_Hits.Keys) {
                if (key != i_Unit) {
                    continue;
                }
                foreach (var context in i_Log.m_Hits[key]) {
                    if (context.m_HpDamage < 0) {
                        continue;
                    }
                    if (i_OnlyKiller && !context.m_Killer) {
                        continue;
                    }
                    //会心指定があるなら
                    if (i_OnlyCritical && !context.m_Critical) {
                        // With i_OnlyCritical set, the first non-critical hit on i_Unit ends the
                        // call with null, and any values already gathered are dropped.
                        return null;
                    }
                    if (!i_List.Contains(context.m_HpDamage)) {
                        i_List.Add(context.m_HpDamage);
                    }
                }
            }

            return i_List;
        }
        /// <summary>
        /// Gives one total per action in the window, summing every qualifying hit on i_Unit;
        /// actions that did not hit it add nothing.
        /// </summary>
        public List<long> GetSumTakenDamage(AccessType i_Type, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            var i_List = new List<long>();

            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var log in m_Act.GetList(i_Type)) {
                if (i_OnlySmash && !log.m_Smash) {
                    continue;
                }

                long i_Sum = -1;
                foreach (var key in log.m_Hits.Keys) {
                    if (key != i_Unit) {
                        continue;
                    }
                    foreach (var context in log.m_Hits[key]) {
                        if (context.m_HpDamage < 0) {
                            continue;
                        }
                        if (i_OnlyKiller && !context.m_Killer) {
                            continue;
                        }
                        //会心指定があるなら
                        if (i_OnlyCritical && !context.m_Critical) {
                            // A non-critical hit is skipped here. The totals already gathered
                            // from earlier actions are kept.
                            continue;
                        }
                        if (i_Sum < 0) {
                            i_Sum = context.m_HpDamage;
                        } else {
                            i_Sum += context.m_HpDamage;
                        }
                    }
                }
                // A total is kept only when at least one hit qualified, and equal totals from
                // different actions appear once.
                if (i_Sum >= 0 && !i_List.Contains(i_Sum)) {
                    i_List.Add(i_Sum);
                }
            }
            return i_List;
        }
        /// <summary>
        /// Sums i_Unit's qualifying hits in this one log into a list of at most one value.
        /// </summary>
        public List<long> GetSumTakenDamage(LogAct i_Log, AbstractUnit i_Unit, bool i_OnlyCritical = false, bool i_OnlySmash = false, bool i_OnlyKiller = false) {
            if (i_OnlySmash && !i_Log.m_Smash) {
                return null;
            }

            var i_List = new List<long>();
            long i_Sum = -1;
            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var key in i_Log.m_Hits.Keys) {
                if (key != i_Unit) {
                    continue;
                }
                foreach (var context in i_Log.m_Hits[key]) {
                    if (context.m_HpDamage < 0) {
                        continue;
                    }
                    if (i_OnlyKiller && !context.m_Killer) {
                        continue;
                    }
                    //会心指定があるなら
                    if (i_OnlyCritical && !context.m_Critical) {
                        // As in the single-log GetTakenDamage, one non-critical hit makes the
                        // whole call return null when i_OnlyCritical is set.
                        return null;
                    }
                    if (i_Sum < 0) {
                        i_Sum = context.m_HpDamage;
                    } else {
                        i_Sum += context.m_HpDamage;
                    }
                }
            }

            if (i_Sum >= 0) {
                i_List.Add(i_Sum);
            }

            return i_List;
        }

        /// <summary>
        /// Is true if any logged hit on i_Unit with damage 0 or more has m_InstantDeath set.
        /// </summary>
        public bool IsInstantDeath(AccessType i_Type, AbstractUnit i_Unit) {
            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var log in m_Act.GetList(i_Type)) {
                // Checks every action in the window, whoever acted, and stops at the first
                // qualifying hit on i_Unit.
                foreach (var key in log.m_Hits.Keys) {
                    if (key != i_Unit) {
                        continue;
                    }
                    foreach (var context in log.m_Hits[key]) {
                        if (context.m_HpDamage < 0) {
                            continue;
                        }
                        if (!context.m_InstantDeath) {
                            continue;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Checks only the given log, with the same rule as the windowed version: a hit on i_Unit
        /// with damage of 0 or more and m_InstantDeath set.
        /// </summary>
        public bool IsInstantDeath(LogAct i_Log, AbstractUnit i_Unit) {
            //i_Unit以外のユニットから自己に行われた攻撃のみチェック
            foreach (var key in i_Log.m_Hits.Keys) {
                if (key != i_Unit) {
                    continue;
                }
                foreach (var context in i_Log.m_Hits[key]) {
                    if (context.m_HpDamage < 0) {
                        continue;
                    }
                    if (!context.m_InstantDeath) {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces any earlier wave history with i_WaveMax empty waves, numbered 0 to i_WaveMax -
        /// 1.
        /// </summary>
        public void InitializeHistory(int i_WaveMax, JsonNode i_Json) {
            m_NewHistory = new Wave[i_WaveMax];
            for (int i = 0; i < i_WaveMax; i++) {
                m_NewHistory[i] = new Wave();
            }
        }

        /// <summary>
        /// i_WaveNum must be a zero-based index below the i_WaveMax passed to InitializeHistory.
        /// </summary>
        public void AddTurnData(int i_WaveNum) {
            m_NewHistory[i_WaveNum].m_Turn.Add(new Turn());
        }

        public void AddGroupActionData(int i_WaveNum) {
            // Appends to the last turn of the wave, so AddTurnData must run for that wave first;
            // with no turns the index is -1 and the list access throws.
            var i_TurnIndex = m_NewHistory[i_WaveNum].m_Turn.Count - 1;
            m_NewHistory[i_WaveNum].m_Turn[i_TurnIndex].m_Group.Add(new GroupAction());
        }

        public void AddAction(int i_WaveNum, Action i_Data) {
            // Appends to the last group of the last turn, so the call order per wave is
            // AddTurnData, then AddGroupActionData, then any number of AddAction calls.
            var i_TurnIndex = m_NewHistory[i_WaveNum].m_Turn.Count - 1;
            var i_GroupIndex = m_NewHistory[i_WaveNum].m_Turn[i_TurnIndex].m_Group.Count - 1;
            m_NewHistory[i_WaveNum].m_Turn[i_TurnIndex].m_Group[i_GroupIndex].m_List.Add(i_Data);
        }
    }
    
}
