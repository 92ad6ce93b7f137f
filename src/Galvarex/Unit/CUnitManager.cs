/*
 * Runs the battle's units: seven ally slots, of which a wrapping window of three forms the front
 * line, and the enemies of each wave, spawned from per-wave group records into at most four front
 * places. CreateInstance builds the manager reached through m_Instance, and the Initialize
 * coroutine must finish before Update does anything; it rebuilds the group records, creates the
 * allies and then either restores a saved battle or spawns wave 1. Rotation moves a preview top
 * index that DecisionRotation later commits. PopEnemy, ReinforceUnit and FinalizePopEnemy refill,
 * animate and reorder the enemy list. Sorting turns depth into draw order, and static helpers
 * compute centre points of two to four positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using SelbeDex.Json;

namespace Galvarex.Unit
{
    /// <summary>
    /// The private constructor means the only instance comes from CreateInstance. Most methods read
    /// CBattle.m_Instance and CGameWork.m_BattleData directly, so both must exist before any call.
    /// </summary>
    public class CUnitManager
    {
        /// <summary> 前衛味方ユニット数. </summary>
        public const int FrontAllyUnitNum = 3;

        /// <summary> 前衛敵ユニット最大数. </summary>
        public const int FrontEnemyMax = 4;

        /// <summary> 味方ユニット最大数. </summary>
        public const int AllyUnitMax = 7;

        /// <summary> 敵ユニット最大数. </summary>
        public const int EnemyUnitMax = 1000;

        /// <summary>
        /// One list of group records per wave, indexed by wave number minus one because the wave
        /// numbers passed in start at 1. Initialize sizes the array and InitPopEnemy fills every
        /// entry.
        /// </summary>
        private List<GroupContext>[] m_GroupContext;

        /// <summary> 後衛へ移動するユニットのX座標. </summary>
        private const float BackUnitPosX = 25f;

        /// <summary> 実行中のローテーション. </summary>
        private IEnumerator m_Rotation;

        /// <summary> レイヤーごとのソートオーダー差分間隔. </summary>
        public static readonly int UnitOrderInLayerOffset = 200;

        //OKモンスターローテーション時の支援可能フラグ
        public static readonly bool[] SupportFlags = {false, false, true, false, false, false, false};

        #region Static

        public static void CreateInstance()
        {
            // Each call replaces the previous manager with an empty one whose lists stay null
            // until Initialize runs, so other methods called in between find null lists.
            m_Instance = new CUnitManager();
        }

        /// <summary> Gets the m_ instance. </summary>
        public static CUnitManager m_Instance { get; private set; } = null;

        #endregion

        #region Property

        /// <summary> Gets or sets a value indicating whether this <see cref="CUnitManager" /> m_ b initialize end. </summary>
        public bool m_bInitializeEnd { get; set; }

        /// <summary> Gets the m_ ally spines parent. </summary>
        public Transform m_AllySpinesParent { get; private set; }

        /// <summary> Gets the m_ enemy spines parent. </summary>
        public Transform m_EnemySpinesParent { get; private set; }

        /// <summary> Gets the m_ ally units. </summary>
        public List<AbstractUnit> m_AllyUnits { get; private set; }

        /// <summary> Gets the m_ enemy units. </summary>
        public List<CEnemyUnit> m_FrontEnemyUnits { get; private set; }

        /// <summary>
        /// RemoveFrontEnemy moves enemies here. GetEnemyUnit and GetReqQuestEndEnemyInfo search
        /// this list as well as the front list, so defeated enemies can still be found by unique
        /// ID. InitNextWaveEnemy clears only the front list, so this list spans every wave.
        /// </summary>
        public List<CEnemyUnit> m_DeadEnemyUnits { get; private set; }

        /// <summary> Gets or sets the m_ break unit. </summary>
        public List<CEnemyUnit> m_BreakUnits { get; set; }

        /// <summary> Gets the m_ front unit index. </summary>
        public int m_FixedFrontTopIdx { get; private set; }

        /// <summary> Gets the m_ tmp front unit index. </summary>
        public int m_TmpFrontTopIdx { get; private set; }

        /// <summary> Gets the m_ force rotaion front top index. </summary>
        public int m_ForceRotaionFrontTopIdx { get; private set; }

        /// <summary> Gets the m_b decision rotation. </summary>
        public bool m_bDecisionRotation { get; private set; }

        /// <summary> Gets the m_ enemy unique identifier counter. </summary>
        public int m_EnemyUniqueIDCounter { get; private set; }

        /// <summary> Gets or sets the m_ e kind unique identifier counter. </summary>
        private int m_EKindUniqueIDCounter { get; set; }

        /// <summary> Gets or sets the m_ e group unique identifier counter. </summary>
        private int m_EGroupUniqueIDCounter { get; set; }

        /// <summary> Gets or sets the m_ pop enemy param count. </summary>
        private Dictionary<string, int> m_PopEnemyParamCount { get; set; }

        #endregion

        /// <summary> Initializes a new instance of the <see cref="CUnitManager" /> class. </summary>
        private CUnitManager()
        {
        }

        /// <param name="i_AllySpines">味方のアバターレイヤー </param>
        public IEnumerator Initialize(Transform i_AllySpines, Transform i_EnemySpines)
        {
            // The enemy parent is kept because PopEnemy loads every spawned enemy's spine under
            // m_EnemySpinesParent later; allies load under the parameter directly.
            m_AllySpinesParent = i_AllySpines;
            m_EnemySpinesParent = i_EnemySpines;
            // Waveの分だけリスト化
            m_GroupContext = new List<GroupContext>[CGameWork.m_BattleData.m_Waves.Length];
            // Lists and counters are reset here rather than in the constructor, so each Initialize
            // starts from a clean state; the force index stays -1 until InitForceRotation sets it.
            m_FrontEnemyUnits = new List<CEnemyUnit>();
            m_DeadEnemyUnits = new List<CEnemyUnit>();
            m_BreakUnits = new List<CEnemyUnit>();
            m_Rotation = null;
            m_EKindUniqueIDCounter = 0;
            m_EGroupUniqueIDCounter = 0;
            m_FixedFrontTopIdx = 0;
            m_TmpFrontTopIdx = 0;
            m_ForceRotaionFrontTopIdx = -1;
            m_bDecisionRotation = false;
            m_PopEnemyParamCount = new Dictionary<string, int>();
            // Group records are rebuilt from quest data before any save is applied, because
            // SetEnemyWaveGroup only overwrites pop counts on records that already exist, matching
            // them by unique ID.
            yield return InitPopEnemy();
            if (CBattle.m_Instance.m_bContinueInit)
            {
                // On resume, the enemy ID counter, the per-wave pop counts and the per-param spawn
                // tallies come from the saved battle; each tally is read as a long JSON number and
                // narrowed to int.
                m_EnemyUniqueIDCounter = CBattleResume.GetBattleData(CBattleResume.BattleKey.EnemyUniqueID).GetInt();
                SetEnemyWaveGroup(CBattleResume.GetBattleData(CBattleResume.BattleKey.EnemyGroup));
                foreach (var kvp in CBattleResume.GetBattleData(CBattleResume.BattleKey.PopEnemyParamCount)
                             .Get<Dictionary<string, object>>())
                {
                    m_PopEnemyParamCount.Add(kvp.Key, (int) (long) kvp.Value);
                }
            }

            yield return null;
            m_AllyUnits = new List<AbstractUnit>(AllyUnitMax);
            int unit_num = AllyUnitMax;
            for (int i = 0; i < unit_num; ++i)
            {
                CAllyUnit unit = null;
                // Slot i shows battle data unit (i + 2) % 7, so slot 0 holds data unit 2, slot 4
                // data unit 6, slot 5 data unit 0 and slot 6 data unit 1. SetCombinationSkill uses
                // the same shift to find each slot's data.
                int index = (i + 2) % AllyUnitMax;
                if (CGameWork.m_BattleData.m_Units[index].m_Character != null)
                {
                    unit = new CAllyUnit(CGameWork.m_BattleData.m_Units[index]);
                }

                // Empty data slots become null entries, so the list always has seven items and
                // slot indices stay aligned with the rotation arithmetic.
                if (unit == null)
                {
                    m_AllyUnits.Add(null);
                    continue;
                }

                // When m_Heroine is 1 the unit needs m_HeroineSettingData, otherwise
                // m_SettingData; if the one it needs is null, the slot is stored as null.
                if (CGameWork.m_BattleData.m_Units[index].m_Character.m_Heroine == 1)
                {
                    if (CGameWork.m_BattleData.m_Units[index].m_Character.m_HeroineSettingData == null)
                    {
                        m_AllyUnits.Add(null);
                    }
                    else
                    {
                        m_AllyUnits.Add(unit);
                    }
                }
                else
                {
                    if (CGameWork.m_BattleData.m_Units[index].m_Character.m_SettingData == null)
                    {
                        m_AllyUnits.Add(null);
                    }
                    else
                    {
                        m_AllyUnits.Add(unit);
                    }
                }

                // Spines load one at a time, each adding 0.1 to the load progress.
                yield return unit.LoadSpineAsync(i_AllySpines);
                CBattle.m_Instance.AddLoadProgress(0.1f);
            }

            for (int i = 0; i < unit_num; ++i)
            {
                // A second pass shows an error dialog for any ally whose spine failed and loads a
                // named fallback model, then hides every ally that has a spine, so none is visible
                // until later code activates it.
                if (m_AllyUnits[i] is CAllyUnit unit)
                {
                    if (unit.m_LoadState != AbstractUnit.LoadState.Success)
                    {
                        CBattle.OpenErrorDialog(unit.m_AvatarBoneID + "\nがないので\ndal_tohka_001_a01 を表示します");
                        yield return unit.LoadSpineAsync(i_AllySpines, "dal_tohka_001_a01");
                    }

                    if (unit.m_Spine)
                    {
                        unit.Hidden();
                    }
                }
            }

            yield return null;
            // Combination skills are wired only once all seven slots exist, since a skill links a
            // slot with the next one or two and wraps past slot 6.
            SetCombinationSkill();
            if (CBattle.m_Instance.m_bContinueInit)
            {
                // The saved rotation restores both the committed and the preview top index and
                // whether the choice was already decided, so a battle resumed in the middle of
                // selection keeps its preview.
                JsonNode rotation_node = CBattleResume.GetBattleData(CBattleResume.BattleKey.Rotation);
                m_FixedFrontTopIdx = rotation_node["FrontUnitIndex"].GetInt();
                m_TmpFrontTopIdx = rotation_node["TmpFrontUnitIndex"].GetInt();
                m_bDecisionRotation = rotation_node["Decision"].GetBool();
                JsonNode unit_node;
                for (int i = 0; i < unit_num; ++i)
                {
                    if (m_AllyUnits[i] is CAllyUnit unit)
                    {
                        unit_node = CBattleResume.GetAllyUnit(i);
                        if (unit_node != null)
                        {
                            unit.SetData(unit_node);
                        }
                    }
                }
                JsonNode enemy_units = CBattleResume.GetBattleData(CBattleResume.BattleKey.EnemyUnits);
                if (enemy_units != null)
                {
                    // Saved enemies are built from placeholder constructor values and filled by
                    // SetData; only those still alive get a spine loaded.
                    for (int i = 0; i < enemy_units.Count; ++i)
                    {
                        CEnemyUnit unit = new("", "0", "", "", 0);
                        unit.SetData(enemy_units[i]);
                        if (!unit.m_Param.IsDead())
                        {
                            yield return unit.LoadSpineAsync(unit.m_AvatarBoneID, unit.m_AvatarTexID,i_EnemySpines);
                        }
                    }
                }
                List<CEnemyUnit> pop_enemy_list = new List<CEnemyUnit>();
                // With m_bContinueInit set, PopEnemy takes its resume path: it places and shows
                // the existing front enemies and spawns none, so pop_enemy_list comes back empty.
                yield return PopEnemy(CBattle.m_Instance.m_WaveNow, false, pop_enemy_list);
                foreach (CEnemyUnit unit in pop_enemy_list)
                {
                    unit.m_Spine.SetActive(true);
                }
                // Skill state is restored in its own pass, after SetCombinationSkill has attached
                // combination skills and after the enemies are restored.
                for (int i = 0; i < unit_num; ++i)
                {
                    if (m_AllyUnits[i] != null)
                    {
                        if (m_AllyUnits[i].m_Param is CAllyParam param)
                        {
                            unit_node = CBattleResume.GetAllyUnit(i);
                            if (unit_node != null)
                            {
                                param.SetSkillData(unit_node["Param"]);
                            }
                        }
                    }
                }
                for (int i = 0; i < unit_num; i++)
                {
                    if (m_AllyUnits[i] is CAllyUnit unit)
                    {
                        unit_node = CBattleResume.GetAllyUnit(i);
                        // Status effects are restored only for units whose save has a valid
                        // StatusEffectMgr key; the intercept state and the UI status are then set
                        // from the same save entry.
                        if (unit_node != null && unit_node.KeyIsValid("StatusEffectMgr"))
                        {
                            unit.SetStatusEffect(unit_node["StatusEffectMgr"]);
                            unit.m_StatusEffectMgr.SetActInterceptState(unit_node["ActInterceptState"]);
                            unit.m_Param.SetUIStatus();
                        }
                    }
                }
                // Enemy effects are looked up by unique ID, so this loop reaches only the enemies
                // in m_FrontEnemyUnits at this point.
                for (int i = 0; i < m_FrontEnemyUnits.Count; i++)
                {
                    CEnemyUnit enemy = m_FrontEnemyUnits[i];
                    unit_node = CBattleResume.GetEnemyUnit(enemy.m_UniqueID);
                    if (unit_node != null && unit_node.KeyIsValid("StatusEffectMgr"))
                    {
                        enemy.SetStatusEffect(unit_node["StatusEffectMgr"]);
                        enemy.m_StatusEffectMgr.SetActInterceptState(unit_node["ActInterceptState"]);
                        enemy.m_Param.SetUIStatus();
                    }
                }
                // Pending delayed skills are read back from the save as the final resume step.
                CDelaySkillManager.m_Instance.SetData(CBattleResume.GetBattleData(CBattleResume.BattleKey.DelaySkill));
            }
            else
            {
                List<CEnemyUnit> pop_enemy_list = new List<CEnemyUnit>();
                // A fresh battle spawns wave 1 with the reinforce flag off, so only the grid
                // enemies placed at the start appear and waiting ones do not. PopEnemy leaves them
                // inactive, and they are shown here.
                yield return PopEnemy(1, false, pop_enemy_list);
                foreach (CEnemyUnit unit in pop_enemy_list)
                {
                    unit.m_Spine.SetActive(true);
                }
            }

            CBattle.m_Instance.AddLoadProgress(0.1f);
            // Draw order is set once every unit has its position. m_FrontEnemyUnits[0] is the
            // first enemy after FinalizePopEnemy's priority sort, and it gets the initial target
            // marker.
            Sorting();
            yield return null;
            if (m_FrontEnemyUnits.Count > 0)
            {
                CTarget.SetTargetMarker(m_FrontEnemyUnits[0]);
            }

            // From here on Update handles selection.
            m_bInitializeEnd = true;
        }

        /// <summary> 連携スキルを設定する. </summary>
        private void SetCombinationSkill()
        {
            // battle_units uses data indices, so the slot index is shifted by 2, 3 and 4 to reach
            // the data of slot i and of the next two slots, matching Initialize's (i + 2) % 7
            // layout.
            var battle_units = CGameWork.m_BattleData.m_Units;
            for (int i = 0; i < m_AllyUnits.Count; i++)
            {
                // Empty slots and support units never start a combination.
                if (m_AllyUnits[i] == null || (m_AllyUnits[i] as CAllyUnit).m_bSupport)
                {
                    continue;
                }

                // For slot 5 the data indices are 0, 1 and 2, and below the partner slots are 6
                // and 0.
                int data_idx0 = (i + 2) % AllyUnitMax;
                int data_idx1 = (i + 3) % AllyUnitMax;
                int data_idx2 = (i + 4) % AllyUnitMax;
                if (battle_units[data_idx0].m_Character.m_CSkill == null ||
                    battle_units[data_idx0].m_Character.m_CSkill.m_strSkillID == null)
                {
                    continue;
                }

                // Partners wrap around the seven slots, so slot 6 pairs with slots 0 and 1.
                int idx1 = (i + 1) % m_AllyUnits.Count;
                int idx2 = (i + 2) % m_AllyUnits.Count;
                string[] base_ids = new string[3];
                base_ids[0] = m_AllyUnits[i].m_Param.m_BaseID;
                // An empty partner slot gives an empty base ID, which is the value GetOrder
                // receives for a missing member.
                base_ids[1] = m_AllyUnits[idx1] == null ? "" : m_AllyUnits[idx1].m_Param.m_BaseID;
                base_ids[2] = m_AllyUnits[idx2] == null ? "" : m_AllyUnits[idx2].m_Param.m_BaseID;

                // 3人連携
                if (m_AllyUnits[idx1] != null && m_AllyUnits[idx2] != null &&
                    !(m_AllyUnits[idx1] as CAllyUnit).m_bSupport &&
                    !(m_AllyUnits[idx2] as CAllyUnit).m_bSupport &&
                    battle_units[data_idx1].m_Character.m_CSkill != null &&
                    battle_units[data_idx2].m_Character.m_CSkill != null &&
                    battle_units[data_idx1].m_Character.m_CSkill.m_strSkillID != null &&
                    battle_units[data_idx2].m_Character.m_CSkill.m_strSkillID != null)
                {
                    // The skill IDs held by all three units are found by intersecting the first
                    // unit's list with the second's, then that result with the third's; each
                    // shared ID is a candidate three-unit skill.
                    HashSet<string> skill_set = new HashSet<string>(battle_units[data_idx1].m_Character.m_CSkill.m_strSkillID);
                    string[] common_ids = Array.FindAll(battle_units[data_idx0].m_Character.m_CSkill.m_strSkillID, skill_set.Contains);
                    skill_set = new HashSet<string>(battle_units[data_idx2].m_Character.m_CSkill.m_strSkillID);
                    foreach (string skill_id in Array.FindAll(common_ids, skill_set.Contains))
                    {
                        DSkillCombinationLevelGroupData level_group = DSkillCombinationLevelGroup.GetData(skill_id);
                        // The voice category depends on the skill effect record: an empty special
                        // effect ID gives the general category, any other value gives the fixed
                        // one.
                        CGameVoice.Category voice =
                            string.IsNullOrEmpty(DSkillCombinationEffect.GetData(level_group.m_sCsCondID).m_sSpecialEffectID)
                                ? CGameVoice.Category.general_combination_skill
                                : CGameVoice.Category.fix_combination_skill;
                        Dictionary<string, int> order = CCombinationCondition.GetOrder(
                            level_group.m_sCsCondID,
                            base_ids[0],
                            base_ids[1],
                            base_ids[2]);
                        // GetOrder maps each base ID to a 1-based position; a null map means the
                        // condition does not hold for these units, so that skill is skipped.
                        if (order == null)
                        {
                            continue;
                        }

                        // The list is padded with nulls up to its capacity of three so members can
                        // be placed by index. Position p goes to index p - 1, so a unit with order
                        // 2 lands in members[1].
                        List<CAllyUnit> members = new List<CAllyUnit>(3);
                        for (int k = 0; k < members.Capacity; k++)
                        {
                            members.Add(null);
                        }

                        members[order[base_ids[0]] - 1] = m_AllyUnits[i] as CAllyUnit;
                        members[order[base_ids[1]] - 1] = m_AllyUnits[idx1] as CAllyUnit;
                        members[order[base_ids[2]] - 1] = m_AllyUnits[idx2] as CAllyUnit;
                        CCombinationSkillParam[] skill_params = new CCombinationSkillParam[3];
                        skill_params[0] = new CCombinationSkillParam(level_group.m_sCsCondID, skill_id, m_AllyUnits[i] as CAllyUnit, members, voice);
                        skill_params[1] = new CCombinationSkillParam(level_group.m_sCsCondID, skill_id, m_AllyUnits[idx1] as CAllyUnit, members, voice);
                        skill_params[2] = new CCombinationSkillParam(level_group.m_sCsCondID, skill_id, m_AllyUnits[idx2] as CAllyUnit, members, voice);
                        // Each of the three params lists the other two as partners, and each
                        // unit's CAllyParam receives its own param.
                        skill_params[0].m_PartnerSkillParam.AddRange(new HashSet<CCombinationSkillParam> {skill_params[1], skill_params[2]});
                        skill_params[1].m_PartnerSkillParam.AddRange(new HashSet<CCombinationSkillParam> {skill_params[0], skill_params[2]});
                        skill_params[2].m_PartnerSkillParam.AddRange(new HashSet<CCombinationSkillParam> {skill_params[0], skill_params[1]});
                        (m_AllyUnits[i].m_Param as CAllyParam).m_CombinationSkill.Add(skill_params[0]);
                        (m_AllyUnits[idx1].m_Param as CAllyParam).m_CombinationSkill.Add(skill_params[1]);
                        (m_AllyUnits[idx2].m_Param as CAllyParam).m_CombinationSkill.Add(skill_params[2]);
                    }
                }

                // 2人連携
                if (m_AllyUnits[idx1] != null &&
                    !(m_AllyUnits[idx1] as CAllyUnit).m_bSupport &&
                    battle_units[data_idx1].m_Character.m_CSkill != null &&
                    battle_units[data_idx1].m_Character.m_CSkill.m_strSkillID != null)
                {
                    // The two-unit check runs even when the three-unit one matched, so one
                    // starting slot can give both kinds. It needs only the next slot to be filled,
                    // not a support unit, and to have skill IDs.
                    HashSet<string> skill_set = new HashSet<string>(battle_units[data_idx1].m_Character.m_CSkill.m_strSkillID);
                    foreach (string skill_id in Array.FindAll(battle_units[data_idx0].m_Character.m_CSkill.m_strSkillID, skill_set.Contains))
                    {
                        DSkillCombinationLevelGroupData level_group = DSkillCombinationLevelGroup.GetData(skill_id);
                        CGameVoice.Category voice =
                            string.IsNullOrEmpty(DSkillCombinationEffect.GetData(level_group.m_sCsCondID).m_sSpecialEffectID)
                                ? CGameVoice.Category.general_combination_skill
                                : CGameVoice.Category.fix_combination_skill;
                        // An empty third base ID asks GetOrder about a pair, and the positions it
                        // returns fill a two-entry members list in the same way.
                        Dictionary<string, int> order = CCombinationCondition.GetOrder(
                            level_group.m_sCsCondID,
                            base_ids[0],
                            base_ids[1],
                            "");
                        if (order == null)
                        {
                            continue;
                        }

                        List<CAllyUnit> members = new List<CAllyUnit>(2);
                        for (int k = 0; k < members.Capacity; k++)
                        {
                            members.Add(null);
                        }

                        members[order[base_ids[0]] - 1] = m_AllyUnits[i] as CAllyUnit;
                        members[order[base_ids[1]] - 1] = m_AllyUnits[idx1] as CAllyUnit;
                        CCombinationSkillParam[] skill_params = new CCombinationSkillParam[2];
                        skill_params[0] = new CCombinationSkillParam(level_group.m_sCsCondID, skill_id, m_AllyUnits[i] as CAllyUnit, members, voice);
                        skill_params[1] = new CCombinationSkillParam(level_group.m_sCsCondID, skill_id, m_AllyUnits[idx1] as CAllyUnit, members, voice);
                        // The two params point at each other as partners.
                        skill_params[0].m_PartnerSkillParam.Add(skill_params[1]);
                        skill_params[1].m_PartnerSkillParam.Add(skill_params[0]);
                        (m_AllyUnits[i].m_Param as CAllyParam).m_CombinationSkill.Add(skill_params[0]);
                        (m_AllyUnits[idx1].m_Param as CAllyParam).m_CombinationSkill.Add(skill_params[1]);
                    }
                }
            }
        }

        /// <summary> 手前のユニットから選択状態を更新する. </summary>
        public void Update()
        {
            // Nothing runs until Initialize has finished, since the lists read here are built
            // there.
            if (!m_bInitializeEnd)
            {
                return;
            }

            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(GetTmpFrontUnit());
            units.AddRange(m_FrontEnemyUnits);
            // Units drawn on top come first, and a null unit or one without a renderer ranks as
            // order 0. The first unit whose UpdateSelectable returns true claims selection and
            // every later unit is reset, so at most one unit is selected per call, with the
            // top-drawn one preferred.
            IOrderedEnumerable<AbstractUnit> ordered = units.OrderByDescending(
                x => x != null && x.m_MeshRenderer != null ? x.m_MeshRenderer.sortingOrder : 0);
            bool selected = false;
            foreach (AbstractUnit unit in ordered)
            {
                if (unit == null)
                {
                    continue;
                }

                if (!selected)
                {
                    selected = unit.m_Selectable.UpdateSelectable();
                }
                else
                {
                    unit.m_Selectable.ResetSelectable();
                }
            }
        }

        /// <summary>
        /// Builds one list of group records per wave from quest data, each record holding one enemy
        /// with pop limits of 1. Grid entries get their own single position and spawn at battle
        /// start. Wait entries take up to four candidate positions from the group set data and are
        /// flagged as reinforcements, so they spawn only when PopEnemy gets the reinforce flag. It
        /// never waits a frame, so it completes within the caller's first step.
        /// </summary>
        private IEnumerator InitPopEnemy()
        {
            for (int i_wave_counter = 0; i_wave_counter < m_GroupContext.Length; i_wave_counter++)
            {
                m_GroupContext[i_wave_counter] = new List<GroupContext>();
                // Unique IDs restart at 0 for each wave, and grids are numbered before waits
                // within each group, so the same ID can occur in different waves;
                // SetEnemyWaveGroup tells them apart by wave index.
                m_EGroupUniqueIDCounter = 0;
                m_EKindUniqueIDCounter = 0;
                foreach (CBattleData.CGroup enemy_group in CGameWork.m_BattleData.m_Waves[i_wave_counter].m_Groups)
                {
                    foreach (CBattleData.CGrid grid in enemy_group.m_Grids)
                    {
                        int unique_id = m_EGroupUniqueIDCounter++;
                        GroupContext context;
                        context.m_UniqueID = unique_id;
                        context.m_GroupID = enemy_group.m_EnemyGroup;
                        context.m_EnemyContext = new List<EnemyContext>();
                        context.m_PopMax = 1;
                        context.m_PopNum = 0;
                        context.m_PositionID = new List<string>();
                        context.m_PositionID.Add(grid.m_GridID);
                        EnemyContext enemy_context;
                        enemy_context.m_ID = grid.m_EnemyID;
                        enemy_context.m_GenerateID = grid.m_GenerateID;
                        enemy_context.m_SumDamageTaken = 0;
                        enemy_context.m_RemainHp = 0;
                        enemy_context.m_PopWeigth = 1;
                        enemy_context.m_PopNum = 0;
                        enemy_context.m_PopMax = 1;
                        enemy_context.m_bReinforce = false;
                        context.m_EnemyContext.Add(enemy_context);
                        m_GroupContext[i_wave_counter].Add(context);
                    }

                    foreach (CBattleData.CGrid grid in enemy_group.m_Waits)
                    {
                        int unique_id = m_EGroupUniqueIDCounter++;
                        GroupContext context;
                        context.m_UniqueID = unique_id;
                        context.m_GroupID = enemy_group.m_EnemyGroup;
                        context.m_EnemyContext = new List<EnemyContext>();
                        context.m_PopMax = 1;
                        context.m_PopNum = 0;
                        context.m_PositionID = new List<string>();
                        DQuestBattleEnemyGroupSetData setData = DQuestBattleEnemyGroupSet.GetData(grid.m_GridID);
                        // Only non-empty position IDs are added, in order 1 to 4, so CanReinforce
                        // tries the first listed position first.
                        if (setData.m_sGposID1 != "")
                        {
                            context.m_PositionID.Add(setData.m_sGposID1);
                        }

                        if (setData.m_sGposID2 != "")
                        {
                            context.m_PositionID.Add(setData.m_sGposID2);
                        }

                        if (setData.m_sGposID3 != "")
                        {
                            context.m_PositionID.Add(setData.m_sGposID3);
                        }

                        if (setData.m_sGposID4 != "")
                        {
                            context.m_PositionID.Add(setData.m_sGposID4);
                        }

                        EnemyContext enemy_context;
                        enemy_context.m_ID = grid.m_EnemyID;
                        enemy_context.m_GenerateID = grid.m_GenerateID;
                        enemy_context.m_SumDamageTaken = 0;
                        enemy_context.m_RemainHp = 0;
                        enemy_context.m_PopWeigth = 1;
                        enemy_context.m_PopNum = 0;
                        enemy_context.m_PopMax = 1;
                        // This flag keeps the enemy out of the initial spawn.
                        enemy_context.m_bReinforce = true;
                        context.m_EnemyContext.Add(enemy_context);
                        m_GroupContext[i_wave_counter].Add(context);
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Clears the per-param spawn tallies and the front list, keeping the dead list, and
        /// rebuilds the enemy info UI. It then spawns the next wave with the warp entrance and
        /// moves each living ally of the preview front to its map position.
        /// </summary>
        public IEnumerator InitNextWaveEnemy()
        {
            m_PopEnemyParamCount.Clear();
            m_FrontEnemyUnits.Clear();
            if (CBtlUiSpine.m_Instance)
            {
                CBtlUiSpine.m_Instance.CreateEnemyInfo();
            }

            // m_WaveNow + 1 is the next wave's 1-based number. ReinforceUnit passes the reinforce
            // flag, so waiting enemies of that wave can spawn too.
            yield return ReinforceUnit(CBattle.m_Instance.m_WaveNow + 1, ReinforceDirection.Warp);
            Vector3[] ally_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
            List<CAllyUnit> tmp_units = m_Instance.GetTmpFrontUnit();
            for (int i = 0; i < tmp_units.Count; i++)
            {
                CAllyUnit ally = tmp_units[i];
                if (ally == null || ally.m_Param.IsDead())
                {
                    continue;
                }

                // Positions are read after the spawn because FinalizePopEnemy may have changed the
                // map size, and that changes the ally positions; m_FrontPos is kept in step with
                // the transform. Dead allies stay where they were.
                Vector3 default_position = ally_pos[i];
                ally.m_Spine.transform.position = default_position;
                ally.m_FrontPos = ally_pos[i];
            }
        }

        /// <summary>
        /// Builds the save form of the pop counts: the key EnemyGroup holds one list per wave, and
        /// each entry carries GroupUniqueID, PopNum and a Context list of enemy entries. Only
        /// counts are stored, since InitPopEnemy rebuilds the rest.
        /// </summary>
        public Dictionary<string, object> GetEnemyWaveGroup()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            List<object> list1 = new List<object>();
            foreach (List<GroupContext> group_context in m_GroupContext)
            {
                List<object> list2 = new List<object>();
                for (int i = 0; i < group_context.Count; i++)
                {
                    Dictionary<string, object> dict1 = new Dictionary<string, object>();
                    GroupContext context = group_context[i];
                    dict1.Add("GroupUniqueID", context.m_UniqueID);
                    dict1.Add("PopNum", context.m_PopNum);
                    List<object> list3 = new List<object>();
                    foreach (EnemyContext enemy_context in context.m_EnemyContext)
                    {
                        Dictionary<string, object> dict2 = new Dictionary<string, object>();
                        // The key named EnemyUniqueID holds the generate ID, which is the value
                        // SetEnemyWaveGroup compares on load.
                        dict2.Add("EnemyUniqueID", enemy_context.m_GenerateID);
                        dict2.Add("PopNum", enemy_context.m_PopNum);
                        list3.Add(dict2);
                    }

                    dict1.Add("Context", list3);
                    list2.Add(dict1);
                }

                list1.Add(list2);
            }

            param.Add("EnemyGroup", list1);
            return param;
        }

        /// <summary>
        /// Applies saved pop counts to the records InitPopEnemy built. The position of each
        /// top-level JSON entry is taken as the wave index, groups are matched by unique ID and
        /// enemies by generate ID, and saved entries with no match are ignored.
        /// </summary>
        public void SetEnemyWaveGroup(JsonNode i_Json)
        {
            foreach (var group in i_Json.Select((Value, Index) => new {Value, Index}))
            {
                foreach (var context in group.Value)
                {
                    if (m_GroupContext[group.Index] == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < m_GroupContext[group.Index].Count; i++)
                    {
                        GroupContext group_context = m_GroupContext[group.Index][i];
                        if (group_context.m_UniqueID != context["GroupUniqueID"].GetInt())
                        {
                            continue;
                        }

                        string debug_txt = "";
                        // GroupContext is a struct, so the changed copy must be written back into
                        // the list. The enemy list inside it is a reference, so updating its
                        // entries below also reaches the stored record.
                        group_context.m_PopNum = context["PopNum"].GetInt();
                        m_GroupContext[group.Index][i] = group_context;
                        debug_txt = string.Format(
                            "GroupID = {0}\nUniqueID = {1}\nPopNum = {2}\n",
                            group_context.m_GroupID,
                            group_context.m_UniqueID,
                            group_context.m_PopNum);
                        foreach (var enemy_node in context["Context"])
                        {
                            for (int j = 0; j < group_context.m_EnemyContext.Count; j++)
                            {
                                EnemyContext enemy_context = group_context.m_EnemyContext[j];
                                if (enemy_context.m_GenerateID != enemy_node["EnemyUniqueID"].GetString())
                                {
                                    continue;
                                }

                                enemy_context.m_PopNum = enemy_node["PopNum"].GetInt();
                                group_context.m_EnemyContext[j] = enemy_context;
                                debug_txt += string.Format(
                                    "[\n EnemyID = {0}\n UniqueID = {1}\n PopNum = {2}\n]\n",
                                    enemy_context.m_ID,
                                    enemy_context.m_GenerateID,
                                    enemy_context.m_PopNum);
                                // The search stops at the first match, treating generate IDs as
                                // unique within a group.
                                break;
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports one entry per ally slot in slot order, seven in all; empty slots get blank IDs
        /// and zero counts so the positions still line up.
        /// </summary>
        public List<object> GetReqQuestEndCharacterInfo(int i_Wave, string i_EnemyGroupID)
        {
            List<object> ret_list = new List<object>();
            foreach (CAllyUnit unit in m_Instance.m_AllyUnits)
            {
                Dictionary<string, object> ret_dict = new Dictionary<string, object>();
                if (unit == null)
                {
                    ret_dict.Add("character_id", "");
                    ret_dict.Add("possession_id", "");
                    ret_dict.Add("ss_count", 0);
                    ret_dict.Add("rs_count", 0);
                    ret_dict.Add("as_count", 0);
                    ret_dict.Add("normal_count", 0);
                    ret_dict.Add("atack_max", 0);
                    ret_list.Add(ret_dict);
                    continue;
                }

                ret_dict.Add("character_id", unit.m_Unit.m_Character.m_strID);
                ret_dict.Add("possession_id", unit.m_Unit.m_Character.m_PossessionID);
                ret_dict.Add("ss_count", unit.m_Achievement.m_UsedSpSkillCount);
                ret_dict.Add("rs_count", unit.m_Achievement.m_UsedRSkillCount);
                ret_dict.Add("as_count", unit.m_Achievement.m_UsedASkillCount);
                ret_dict.Add("normal_count", unit.m_Achievement.m_UsedNormalAtkCount);
                ret_dict.Add("atack_max", unit.m_Achievement.m_MaxDamage);
                ret_list.Add(ret_dict);
            }

            return ret_list;
        }

        /// <summary>
        /// For one group ID in a 1-based wave, reports every enemy record. Defeated enemies are
        /// found in the dead list with kill 1, spawned survivors in the front list with kill 0, and
        /// enemies never spawned report zero damage and full HP from master data, or 0 when that
        /// data is missing.
        /// </summary>
        public List<object> GetReqQuestEndEnemyInfo(int i_Wave, string i_EnemyGroupID)
        {
            List<object> ret_list = new List<object>();
            foreach (GroupContext context in m_GroupContext[i_Wave - 1])
            {
                if (context.m_GroupID != i_EnemyGroupID)
                {
                    continue;
                }

                foreach (EnemyContext enemy_context in context.m_EnemyContext)
                {
                    Dictionary<string, object> ret_dict = new Dictionary<string, object>();
                    ret_dict.Add("generate_id", enemy_context.m_GenerateID);
                    CEnemyUnit unit = null;
                    // Units are matched by unique ID against the record's generate ID, and the
                    // dead list is checked first so a defeated enemy counts as killed.
                    CEnemyUnit[] dead = m_DeadEnemyUnits
                        .Where(x => x.m_UniqueID == enemy_context.m_GenerateID)
                        .ToArray();
                    if (dead.Length > 0)
                    {
                        unit = dead[0];
                        ret_dict.Add("kill", 1);
                        ret_dict.Add("damage_hp", unit.m_Achievement.m_TakenDamage);
                        ret_dict.Add("remain_hp", unit.m_Param.m_Hp);
                    }
                    else
                    {
                        CEnemyUnit[] alive = m_FrontEnemyUnits
                            .Where(x => x.m_UniqueID == enemy_context.m_GenerateID)
                            .ToArray();
                        if (alive.Length > 0)
                        {
                            unit = alive[0];
                            ret_dict.Add("damage_hp", unit.m_Achievement.m_TakenDamage);
                            ret_dict.Add("remain_hp", unit.m_Param.m_Hp);
                        }
                        else
                        {
                            ret_dict.Add("damage_hp", 0);
                            DQuestBattleEnemyData data = DQuestBattleEnemy.GetData(enemy_context.m_ID);
                            if (data == null)
                            {
                                ret_dict.Add("remain_hp", 0);
                            }
                            else
                            {
                                DQuestBattleEnemyParamData param_data =
                                    DQuestBattleEnemyParam.GetData(data.m_sEnemyParamID[0]);
                                if (param_data == null)
                                {
                                    ret_dict.Add("remain_hp", 0);
                                }
                                else
                                {
                                    // The HP of an enemy never spawned comes from its first enemy
                                    // param ID, the same one PopEnemy uses.
                                    ret_dict.Add("remain_hp", param_data.m_iHp);
                                }
                            }
                        }

                        ret_dict.Add("kill", 0);
                    }

                    ret_list.Add(ret_dict);
                }
            }

            return ret_list;
        }

        /// <summary> 対象の前のキャラを取得する.</summary>
        /// <param name="i_No">前からの番号(0が先頭).</param>
        /// <returns>キャラクタ情報[該当なしはnull].</returns>
        public CAllyUnit GetFrontUnit(int i_No)
        {
            // The committed top index wraps: top 5 with i_No 2 gives slot 0. An empty slot gives
            // null.
            int idx = (m_FixedFrontTopIdx + i_No) % AllyUnitMax;
            return m_AllyUnits[idx] as CAllyUnit;
        }

        /// <summary> 対象のユニットを取得する .</summary>
        /// <param name="i_ID">ID.</param>
        /// <returns>キャラクタ情報[該当なしはnull].</returns>
        public CAllyUnit GetAllyUnit(string i_ID)
        {
            // Returns the first slot whose m_ID matches and skips empty slots.
            foreach (var ally in m_AllyUnits)
            {
                if (ally != null)
                {
                    if (ally.m_ID == i_ID)
                    {
                        return ally as CAllyUnit;
                    }
                }
            }

            return null;
        }

        /// <summary> 対象のユニットを取得する .</summary>
        /// <param name="i_UniqueID">ID.</param>
        /// <returns>キャラクタ情報[該当なしはnull].</returns>
        public CEnemyUnit GetEnemyUnit(string i_UniqueID)
        {

            // Front enemies are searched before dead ones.
            foreach (AbstractUnit item in m_FrontEnemyUnits)
            {
                CEnemyUnit enemy = item as CEnemyUnit;
                if (enemy.m_UniqueID == i_UniqueID)
                {
                    return enemy;
                }
            }
            foreach (AbstractUnit item in m_DeadEnemyUnits)
            {
                CEnemyUnit enemy = item as CEnemyUnit;
                if (enemy.m_UniqueID == i_UniqueID)
                {
                    return enemy;
                }
            }

            return null;
        }

        /// <summary> ユニットの入れ替えを操作する .</summary>
        /// <param name="i_TopIndex">入れ替わった後の先頭インデックス.</param>
        /// <param name="i_Force">ローテーション強制.</param>
        private IEnumerator RotationUnit(int i_TopIndex, bool i_Force = false)
        {
            // A forced rotation starts from the rotation panel's centre start unit instead of the
            // current preview. Either way the preview index moves to the new top before any wait,
            // so other code sees the target at once.
            int base_topindex = 0;
            if (i_Force)
            {
                base_topindex = CBattle.m_Instance.GetBtlUiRotationPanelGroup().GetCenterStartUnit();
                m_TmpFrontTopIdx = i_TopIndex;
                var dif = (base_topindex - i_TopIndex) % AllyUnitMax;
            }
            else
            {
                base_topindex = m_TmpFrontTopIdx;
                m_TmpFrontTopIdx = i_TopIndex;
                var dif = (base_topindex - i_TopIndex) % AllyUnitMax;
            }

            //スキル反映
            if (CGameWork.m_OptionData.m_bSkillShortcut)
            {
                foreach (CAllyUnit unit in m_AllyUnits)
                {
                    if (unit != null)
                    {
                        unit.m_RotationPanel.ShowSkillShortcut();
                    }
                }
            }

            //前衛配置変更の有無判定
            bool no_rotation = false;
            // When the top has not changed and any ally of the preview front is visible, there is
            // nothing to do. When none is visible, no_rotation is set and the units are walked
            // back in.
            if (m_TmpFrontTopIdx == base_topindex)
            {
                no_rotation = GetTmpFrontUnit().Count(x => x != null && x.m_Spine.activeSelf) == 0;
                if (!no_rotation)
                {
                    m_Rotation = null;
                    yield break;
                }
            }

            // Both fronts are three consecutive slots that wrap: top 6 gives slots 6, 0 and 1.
            List<int> now_front = new List<int>();
            now_front.Add(base_topindex);
            now_front.Add((base_topindex + 1) % AllyUnitMax);
            now_front.Add((base_topindex + 2) % AllyUnitMax);
            List<int> next_front = new List<int>();
            next_front.Add(i_TopIndex);
            next_front.Add((i_TopIndex + 1) % AllyUnitMax);
            next_front.Add((i_TopIndex + 2) % AllyUnitMax);
            List<SelbeDex.CPos1Move> out_pos = new List<SelbeDex.CPos1Move>();
            List<GameObject> out_spine = new List<GameObject>();
            for (int i = 0; i < FrontAllyUnitNum; ++i)
            {
                int index = now_front[i];
                // Only units leaving the front move out; a unit in both fronts stays and is moved
                // to its new place later. Empty slots still add a move and a null spine so the two
                // lists keep matching indices.
                if (!next_front.Contains(index))
                {
                    CAllyUnit unit = m_AllyUnits[index] as CAllyUnit;
                    SelbeDex.CPos1Move move = new SelbeDex.CPos1Move();
                    move.Init(0.0f);
                    out_pos.Add(move);
                    if (unit == null)
                    {
                        out_spine.Add(null);
                        continue;
                    }

                    out_spine.Add(unit.m_Spine);
                    Vector3 pos = unit.m_Spine.transform.position;
                    // The leaving unit slides BackUnitPosX further along x from where it stands,
                    // in a linear move of length 10, while step_a plays once.
                    out_pos[out_pos.Count - 1].Init(pos.x);
                    out_pos[out_pos.Count - 1].MoveAdd(BackUnitPosX, 10, SelbeDex.CCounter.EType.Linear);
                    {
                        // 右へ移動
                        unit.Play("step_a", false); // a19 前衛から後衛への移動時は、step
                        unit.PlayStepJumpEffect(CBattle.m_BtlSpeed);
                    }
                }
            }

            // ユニットの移動が無い場合は、終了する.
            if (out_spine.Count <= 0 && !no_rotation)
            {
                m_Rotation = null;
                yield break;
            }

            // ユニットの移動が終わるまで処理を待つ.
            {
                // The predicate runs each frame until it returns false and moves every leaving
                // spine; the wait tracks only the first move, since all leaving moves start
                // together with the same length.
                WaitWhile wait = new WaitWhile(() =>
                {
                    for (int i = 0; i < out_spine.Count; ++i)
                    {
                        if (out_spine[i] == null)
                        {
                            continue;
                        }

                        out_pos[i].Update();
                        Vector3 pos = out_spine[i].transform.position;
                        pos.x = out_pos[i].GetPos();
                        out_spine[i].transform.position = pos;
                    }

                    return out_pos.Count > 0 && out_pos[0].IsMove();
                });

                yield return wait;
            }

            // 移動完了したユニットを非表示にする.
            for (int i = 0; i < out_spine.Count; ++i)
            {
                if (out_spine[i] == null)
                {
                    continue;
                }

                // Units that have left are hidden before the new front is brought in.
                out_spine[i].SetActive(false);
            }

            // 目標表示位置へ移動する.
            Vector3[] ally_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
            SelbeDex.CPos1Move[] move_posx = new SelbeDex.CPos1Move[FrontAllyUnitNum];
            SelbeDex.CPos1Move[] move_posy = new SelbeDex.CPos1Move[FrontAllyUnitNum];
            SelbeDex.CPos1Move[] move_posz = new SelbeDex.CPos1Move[FrontAllyUnitNum];

            for (int i = 0; i < FrontAllyUnitNum; ++i)
            {
                int index = next_front[i];
                move_posx[i] = new SelbeDex.CPos1Move();
                move_posy[i] = new SelbeDex.CPos1Move();
                move_posz[i] = new SelbeDex.CPos1Move();
                CAllyUnit unit = m_AllyUnits[index] as CAllyUnit;
                // Empty or dead slots in the new front are neither moved nor shown.
                if (unit != null && !unit.m_Param.IsDead())
                {
                    Vector3 pos = unit.m_Spine.transform.position;
                    // A unit that is already visible, one that stays in the front, moves from
                    // where it is. A hidden unit enters from x = BackUnitPosX at its target height
                    // and depth.
                    if (unit.m_Spine.activeSelf)
                    {
                        move_posx[i].Init(pos.x);
                        move_posy[i].Init(pos.y);
                        move_posz[i].Init(pos.z);
                    }
                    else
                    {
                        move_posx[i].Init(BackUnitPosX);
                        move_posy[i].Init(ally_pos[i].y);
                        move_posz[i].Init(ally_pos[i].z);
                    }

                    move_posx[i].Move(ally_pos[i].x, 10, SelbeDex.CCounter.EType.Linear);
                    move_posy[i].Move(ally_pos[i].y, 10, SelbeDex.CCounter.EType.Linear);
                    move_posz[i].Move(ally_pos[i].z, 10, SelbeDex.CCounter.EType.Linear);

                    unit.m_FrontPos = ally_pos[i];
                    unit.PlayStepJumpEffect(CBattle.m_BtlSpeed);
                    // The spine is activated only after its start position is set; step_a plays
                    // once and idle_a is queued after it.
                    unit.m_Spine.SetActive(true);
                    unit.Play("step_a", false);
                    unit.PlayAdd("idle_a", true);
                }
            }

            // 前衛に配置したユニットの移動が終わるまで処理を待つ.
            {
                // This wait continues while any new front unit is still moving on any axis.
                WaitWhile wait = new WaitWhile(() =>
                {
                    bool move = false;
                    for (int i = 0; i < next_front.Count; ++i)
                    {
                        move_posx[i].Update();
                        move_posy[i].Update();
                        move_posz[i].Update();
                        int index = next_front[i];
                        CAllyUnit unit = m_AllyUnits[index] as CAllyUnit;
                        if (unit != null && !unit.m_Param.IsDead())
                        {
                            Vector3 pos = unit.m_Spine.transform.position;
                            pos.x = move_posx[i].GetPos();
                            pos.y = move_posy[i].GetPos();
                            pos.z = move_posz[i].GetPos();
                            unit.m_Spine.transform.position = pos;
                            if (!move)
                            {
                                move = move_posx[i].IsMove() || move_posy[i].IsMove() || move_posz[i].IsMove();
                            }
                        }
                    }

                    return move;
                });
                yield return wait;
            }

            // Depth changed during the move, so draw order is recomputed before the landing
            // effects play. Only then is m_Rotation cleared, which ends IsRotationUnit's true
            // result.
            Sorting();
            for (int i = 0; i < next_front.Count; i++)
            {
                int index = next_front[i];
                if (m_AllyUnits[index] is CAllyUnit unit)
                {
                    unit.PlayStepLandingEffect(CBattle.m_BtlSpeed);
                }
            }

            m_Rotation = null;
            CBtlUiSpine.m_Instance.Show();
        }

        /// <summary> ローテーションを開始する .</summary>
        /// <param name="i_TopIndex">入れ替わった後の先頭インデックス.</param>
        /// <param name="i_Force">ローテーション強制.</param>
        public void StartRotationUnit(int i_TopIndex, bool i_Force = false)
        {
            // A top index outside 0 to 6 is ignored.
            if (i_TopIndex < 0 || i_TopIndex >= AllyUnitMax)
            {
                return;
            }

            var battle = CBattle.m_Instance;
            // The enumerator is stored before it starts, so IsRotationUnit reports true while it
            // runs, and RotationUnit clears it on every exit. Unity runs a coroutine up to its
            // first yield inside StartCoroutine, so the preview index is already updated when the
            // panel refresh and the passive skill update below run.
            m_Rotation = RotationUnit(i_TopIndex, i_Force);
            battle.StartCoroutine(m_Rotation);
            battle.m_Sphere.Distribute(true);
            foreach (CAllyUnit unit in m_AllyUnits)
            {
                if (unit != null)
                {
                    unit.m_RotationPanel.ApplyRotationSkillInfo(-1);
                    unit.m_RotationPanel.ApplyCombinationSkillIcon();
                }
            }

            CPassiveSkill.Update();
        }

        /// <param name="i_TopIndex">入れ替わった後の先頭インデックス.</param>
        public void RotationUnitFast(int i_TopIndex)
        {
            if (i_TopIndex < 0 || i_TopIndex >= AllyUnitMax)
            {
                return;
            }

            // Does the same swap as RotationUnit with no animation or wait: leaving units are
            // hidden and incoming ones placed directly. An unchanged top always returns early, and
            // incoming units keep their current visibility.
            int nowFrontTopIndex = m_TmpFrontTopIdx;
            m_TmpFrontTopIdx = i_TopIndex;
            var dif = (nowFrontTopIndex - i_TopIndex) % AllyUnitMax;

            //スキル反映
            if (CGameWork.m_OptionData.m_bSkillShortcut)
            {
                foreach (CAllyUnit unit in m_AllyUnits)
                {
                    if (unit != null && unit.m_RotationPanel)
                    {
                        unit.m_RotationPanel.ShowSkillShortcut();
                    }
                }
            }

            //前衛配置変更の有無判定
            if (m_TmpFrontTopIdx == nowFrontTopIndex)
            {
                return;
            }

            List<int> now_front = new List<int>();
            now_front.Add(nowFrontTopIndex);
            now_front.Add((nowFrontTopIndex + 1) % AllyUnitMax);
            now_front.Add((nowFrontTopIndex + 2) % AllyUnitMax);
            List<int> next_front = new List<int>();
            next_front.Add(i_TopIndex);
            next_front.Add((i_TopIndex + 1) % AllyUnitMax);
            next_front.Add((i_TopIndex + 2) % AllyUnitMax);
            List<GameObject> out_spine = new List<GameObject>();
            for (int i = 0; i < FrontAllyUnitNum; ++i)
            {
                int index = now_front[i];
                if (next_front.Contains(index))
                {
                    continue;
                }

                CAllyUnit unit = m_AllyUnits[index] as CAllyUnit;
                if (unit == null)
                {
                    out_spine.Add(null);
                }
                else
                {
                    out_spine.Add(unit.m_Spine);
                }
            }

            if (out_spine.Count <= 0)
            {
                return;
            }

            // 移動完了したユニットを非表示にする.
            for (int i = 0; i < out_spine.Count; ++i)
            {
                if (out_spine[i] == null)
                {
                    continue;
                }

                out_spine[i].SetActive(false);
            }

            // 目標表示位置へ移動する.
            Vector3[] ally_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
            for (int i = 0; i < FrontAllyUnitNum; ++i)
            {
                int index = next_front[i];
                CAllyUnit unit = m_AllyUnits[index] as CAllyUnit;
                // Every non-null incoming unit is placed, dead ones included, and its m_FrontPos
                // is updated.
                if (unit != null)
                {
                    unit.m_FrontPos = ally_pos[i];
                    unit.m_Spine.transform.position = ally_pos[i];
                }
            }

            Sorting();
            CBtlUiSpine.m_Instance.Show();
        }

        /// <summary>
        /// Marks the rotation as decided and locks the panel if it is not locked yet. Only when the
        /// preview differs from the committed top does it call Distribute(false) and copy the
        /// preview in; after that GetFrontUnit and GetFrontNo follow the new top.
        /// </summary>
        public void DecisionRotation()
        {
            m_bDecisionRotation = true;
            CBtlUiRotationPanelGroup rotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            if (!rotationPanelGroup.m_bPanelLock)
            {
                rotationPanelGroup.SetRotationLock();
            }

            //ローテーション前と何も変わっていない場合早期リターン
            if (m_FixedFrontTopIdx == m_TmpFrontTopIdx)
            {
                return;
            }

            CBattle.m_Instance.m_Sphere.Distribute(false);
            m_FixedFrontTopIdx = m_TmpFrontTopIdx;
        }

        /// <summary>
        /// Resets the committed top to slot 0 without moving any unit.
        /// </summary>
        public void InitFixedFrontTopIdx()
        {
            m_FixedFrontTopIdx = 0;
        }

        /// <summary>
        /// Resets the preview top to slot 0 without moving any unit.
        /// </summary>
        public void InitTmpFrontTopIdx()
        {
            m_TmpFrontTopIdx = 0;
        }

        /// <summary>
        /// Clears the decided flag and removes the panel lock that DecisionRotation sets; both
        /// indices are left alone.
        /// </summary>
        public void InitRotation()
        {
            m_bDecisionRotation = false;
            CBattle.m_Instance.GetBtlUiRotationPanelGroup().DelRotationLock();
        }

        /// <returns>
        /// trueならローテーション中
        /// </returns>
        public bool IsRotationUnit()
        {
            return m_Rotation != null;
        }

        /// <summary>
        /// Compares the committed front with the preview one, so a non-forced call takes the
        /// no-change path once DecisionRotation has copied the preview into the committed index.
        /// With no change, every reserved rotation skill is deleted and all reserve markers are
        /// hidden. Otherwise, after clearing, each unit new to the front, or every front unit when
        /// forced, reserves its rotation skill.
        /// </summary>
        public void ReserveRotationSkill(bool i_Force = false)
        {
            var old_front = GetFrontUnit();
            //リザーブアクションを削除する(ローテーションが前衛ではなくキャンセルされた場合)
            if (!i_Force && m_FixedFrontTopIdx == m_TmpFrontTopIdx)
            {
                CBattle.m_Instance.m_Action.DeleteRotationSkill();
                foreach (CAllyUnit unit in m_AllyUnits)
                {
                    if (unit != null)
                    {
                        unit.m_RotationPanel.HiddenReserveAction();
                    }
                }

                return;
            }

            CBattle.m_Instance.m_Action.DeleteRotationSkill();

            //新前衛のみ新アシスト未使用状況に応じてアシストをリザーブ登録する
            //ローテーション技のリザーブを解除する
            var new_front = GetTmpFrontUnit();
            foreach (CAllyUnit unit in m_AllyUnits)
            {
                if (unit == null)
                {
                    continue;
                }

                unit.m_RotationPanel.HiddenReserveAction();
                // Units outside the new front only have their marker hidden.
                if (!new_front.Contains(unit))
                {
                    continue;
                }

                //前衛強制ローテでない限り、元前衛は以降の処理が不要
                if (!i_Force && old_front.Contains(unit))
                {
                    continue;
                }

                CAllyParam param = unit.m_Param as CAllyParam;
                unit.ReserveRotationSkill();
            }
        }

        /// <summary>
        /// Picks a forced front that starts i_Index slots past the preview and tries up to three
        /// windows, each one slot later, taking the first window with a living unit. With preview 1
        /// and i_Index 2 the start is 3; if slots 3 to 5 are all empty or dead, slots 4 to 6 are
        /// tried and, if one lives there, the preview top becomes 4 and those three units are
        /// returned. If no window qualifies, the list is empty and the preview is unchanged.
        /// </summary>
        public List<CAllyUnit> InitForceRotation(int i_Index)
        {
            m_ForceRotaionFrontTopIdx = (m_TmpFrontTopIdx + i_Index) % AllyUnitMax;
            List<CAllyUnit> check_stes = new List<CAllyUnit>();
            //死亡ユニットを避けて最大人数の前衛を設定
            for (int i = 0; i < FrontAllyUnitNum; i++)
            {
                int topIndex = (i + m_ForceRotaionFrontTopIdx) % AllyUnitMax;
                int middleIndex = (i + 1 + m_ForceRotaionFrontTopIdx) % AllyUnitMax;
                int bottomIndex = (i + 2 + m_ForceRotaionFrontTopIdx) % AllyUnitMax;
                if ((m_AllyUnits[topIndex] == null || m_AllyUnits[topIndex].m_Param.IsDead()) &&
                    (m_AllyUnits[middleIndex] == null || m_AllyUnits[middleIndex].m_Param.IsDead()) &&
                    (m_AllyUnits[bottomIndex] == null || m_AllyUnits[bottomIndex].m_Param.IsDead()))
                {
                    continue;
                }

                check_stes.Add(m_AllyUnits[topIndex] as CAllyUnit);
                check_stes.Add(m_AllyUnits[middleIndex] as CAllyUnit);
                check_stes.Add(m_AllyUnits[bottomIndex] as CAllyUnit);
                // The sum is kept as it is, so start 6 plus 2 gives 8; GetTmpFrontUnit and
                // GetTmpFrontNo apply % 7, so 8 reads as slot 1.
                m_ForceRotaionFrontTopIdx += i;
                m_TmpFrontTopIdx = m_ForceRotaionFrontTopIdx;
                break;
            }

            return check_stes;
        }

        /// <summary>
        /// Spawns whatever the wave can still fit with the reinforce flag on, re-sorts draw order
        /// and plays the chosen entrance for each new enemy. The HP bar of every front enemy's UI
        /// entry is then switched off, whether or not anything spawned.
        /// </summary>
        public IEnumerator ReinforceUnit(int i_WaveNum, ReinforceDirection i_ReinforceDirection)
        {
            // 増援リスト.
            List<CEnemyUnit> rein_enemies = new List<CEnemyUnit>();
            // ユニットを補充する.
            yield return PopEnemy(i_WaveNum, true, rein_enemies);
            // ソートする.
            Sorting();

            if (rein_enemies.Count > 0)
            {
                // 演出を再生する.
                switch (i_ReinforceDirection)
                {
                    // 右からスライドインする.
                    case ReinforceDirection.Slide:
                    {
                        // One move from 1 to 0 drives the slide: each enemy is placed at its
                        // default spot and offset on x by -50 times the move value, so it starts
                        // 50 units from its goal and ends on it.
                        SelbeDex.CPos1Move move = new SelbeDex.CPos1Move();
                        move.Init(1.0f);
                        move.Move(0.0f, 10, SelbeDex.CCounter.EType.Linear);
                        // 移動させる.
                        foreach (AbstractUnit unit in rein_enemies)
                        {
                            var enemy = unit as CEnemyUnit;
                            enemy.m_Spine.SetActive(true);

                            Vector3 goal = enemy.GetDefaultPosition();
                            enemy.m_Spine.transform.position = goal;
                            enemy.m_Spine.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            Transform transBtlVfxPool = null;
                            if (CBattle.m_Instance)
                            {
                                transBtlVfxPool = CBattle.m_Instance.GetVFXPool();
                            }

                            CSound.PlaySE(20016, false);
                            GameObject effect_obj = CEffect.Play(
                                "cmn_enemy_add",
                                transBtlVfxPool,
                                unit.m_MeshRenderer.sortingOrder,
                                CBattle.m_BtlSpeed,
                                "BattleUnit");
                            if (effect_obj != null)
                            {
                                effect_obj.transform.position = goal;
                                var scale = effect_obj.transform.localScale;
                                // The effect's x scale is mirrored, and LL enemies get an effect
                                // 2.5 times larger.
                                scale.x *= -1;
                                if (enemy.m_Param.m_Size == BattleDefine.UnitSize.LL)
                                {
                                    scale *= 2.5f;
                                }

                                effect_obj.transform.localScale = scale;
                            }

                            yield return new WaitWhile(() =>
                            {
                                move.Update();
                                Vector3 pos = goal;
                                pos.x += (-50.0f) * move.GetPos();
                                enemy.m_Spine.transform.position = pos;
                                return move.IsMove();
                            });
                            // A half-second pause separates enemies and is skipped after the last
                            // one; WaitForSecondsRealtime ignores Time.timeScale.
                            if (unit != rein_enemies.Last())
                            {
                                yield return new WaitForSecondsRealtime(0.5f);
                            }
                        }

                        break;
                    }

                    // 合成するような演出.
                    case ReinforceDirection.Warp:
                    {
                        SelbeDex.CPos1Move move = new SelbeDex.CPos1Move();
                        move.Init(1.0f);
                        move.Move(0.0f, 10, SelbeDex.CCounter.EType.Linear);
                        // エフェクトを再生する
                        List<GameObject> effect_objs = new List<GameObject>();
                        foreach (AbstractUnit unit in rein_enemies)
                        {
                            var enemy = unit as CEnemyUnit;
                            // Warp starts each enemy at its default spot, squashed to almost no
                            // width and half height, fully covered by a black overlay, with an
                            // entrance effect on its centre bone.
                            enemy.m_Spine.SetActive(true);
                            enemy.m_Spine.transform.position = enemy.GetDefaultPosition();
                            enemy.m_Spine.transform.localScale = new Vector3(0.001f, 0.5f, 1.0f);
                            MeshRenderer renderer = enemy.m_Spine.GetComponent<MeshRenderer>();
                            renderer.material.SetColor("_OverlayColor", new Color(0, 0, 0, 1));
                            Transform transBtlVfxPool2 = null;
                            if (CBattle.m_Instance)
                            {
                                transBtlVfxPool2 = CBattle.m_Instance.GetVFXPool();
                            }

                            GameObject effect_obj = CEffect.Play(
                                "cmn_enemy_in",
                                transBtlVfxPool2,
                                enemy.m_Spine.GetComponent<MeshRenderer>().sortingOrder,
                                CBattle.m_BtlSpeed,
                                "BattleUnit");
                            enemy.GetBonePosition("center", out Vector3 bone_pos);
                            effect_obj.transform.position = bone_pos;

                            if (enemy.m_Param.m_Size == BattleDefine.UnitSize.LL)
                            {
                                effect_obj.transform.localScale *= 2.5f;
                            }

                            effect_objs.Add(effect_obj);
                        }

                        // 効果音を再生する
                        CSound.PlaySE(20016, false);
                        int time;
                        // 閉じていく
                        time = (int) (33.0f / CBattle.m_BtlSpeed);
                        // The first phase only waits, leaving the enemies squashed while the
                        // effects play.
                        move.Set(0.0f);
                        move.Move(1.0f, time, SelbeDex.CCounter.EType.Linear);
                        {
                            WaitWhile wait = new WaitWhile(() =>
                            {
                                move.Update();
                                return move.IsMove();
                            });
                            yield return wait;
                        }
                        // 開いていく
                        time = (int) (4.0f / CBattle.m_BtlSpeed);
                        move.Set(0.001f);
                        move.Move(1.0f, time, SelbeDex.CCounter.EType.Linear);
                        {
                            WaitWhile wait = new WaitWhile(() =>
                            {
                                move.Update();
                                foreach (CEnemyUnit enemy in rein_enemies)
                                {
                                    // x scale follows the move from 0.001 to 1 and y scale goes
                                    // from about 0.5 to 1, so the enemy opens out to (1, 1, 1).
                                    enemy.m_Spine.transform.localScale = new Vector3(move.GetPos(), 0.5f + 0.5f * move.GetPos(), 1.0f);
                                }

                                return move.IsMove();
                            });
                            yield return wait;
                        }
                        // 見えていく
                        time = (int) (13.0f / CBattle.m_BtlSpeed);
                        move.Set(0.0f);
                        move.Move(1.0f, time, SelbeDex.CCounter.EType.Linear);
                        {
                            WaitWhile wait = new WaitWhile(() =>
                            {
                                move.Update();
                                foreach (CEnemyUnit enemy in rein_enemies)
                                {
                                    MeshRenderer renderer = enemy.m_Spine.GetComponent<MeshRenderer>();
                                    // The overlay alpha falls from 1 to 0 as the move runs.
                                    renderer.material.SetColor("_OverlayColor", new Color(0.0f, 0.0f, 0.0f, 1.0f - move.GetPos()));
                                }

                                // The flag is set while any entrance effect is still playing, so
                                // the wait lasts until the fade and every effect have finished.
                                bool eff_end = false;
                                foreach (GameObject effect_obj in effect_objs)
                                {
                                    if (CEffect.IsPlay(effect_obj))
                                    {
                                        eff_end = true;
                                        break;
                                    }
                                }

                                return move.IsMove() | eff_end;
                            });
                            yield return wait;
                        }
                        break;
                    }
                }
            }

            // Each front enemy's UI entry, where one exists, has its HP bar switched off.
            for (int i = 0; i < m_FrontEnemyUnits.Count; i++)
            {
                var hp = CBtlUiSpine.m_Instance.GetEnemyUI(i);
                if (hp != null)
                    hp.SetEnemyHpBar(false);
            }

            yield return null;
        }

        /// <returns>
        /// trueならできる
        /// </returns>
        private bool CanReinforce(
            IReadOnlyList<string> i_PositionIDs,
            EnemyContext i_Enemy,
            out string o_PositionID)
        {
            // Checks whether an enemy record may spawn now and where. It fails when the record has
            // reached its limit, when four enemies are already in front, or when a living LL enemy
            // is there. Positions of living enemies count as taken and those of dead ones do not,
            // and the first candidate position not taken is returned.
            o_PositionID = "";
            // 生成数が最大に到達しているなら早期リターン.
            if (i_Enemy.m_PopNum >= i_Enemy.m_PopMax)
            {
                return false;
            }

            bool hasL = false;
            // 補充処理を呼ぶ前にチェックしているが内部でもチェックする
            List<string> pos_ids = new List<string>();
            if (m_FrontEnemyUnits.Count == FrontEnemyMax)
            {
                return false;
            }

            foreach (var enemy in m_FrontEnemyUnits)
            {
                if (enemy.m_Param.IsDead())
                {
                    continue;
                }

                CEnemyUnit u = enemy;
                pos_ids.Add(u.m_PositionID);
                // Size rules follow list order: a second living L returns true at once, as does
                // any size other than LL seen after an L, and in those cases o_PositionID stays
                // empty. A front of [L, M] returns true with no position, while [M, L] goes on to
                // the free-position check.
                if (u.m_Param.m_Size == BattleDefine.UnitSize.L)
                {
                    if (hasL)
                    {
                        // Mが2匹+L以下
                        return true;
                    }

                    hasL = true;
                }
                else if (u.m_Param.m_Size == BattleDefine.UnitSize.LL)
                {
                    // もう一匹かぶる事は無いので早期リターン
                    return false;
                }
                else
                {
                    if (hasL)
                    {
                        // Lが1匹+L以下or戦闘不能
                        return true;
                    }
                }
            }

            // With candidates [A, B] and a living enemy on A the result is B; when every candidate
            // is taken the result is false.
            foreach (string pos in i_PositionIDs)
            {
                if (!pos_ids.Contains(pos))
                {
                    o_PositionID = pos;
                    return true;
                }
            }

            return false;
        }

        /// <summary> 前衛キャラに対する位置のナンバーを取得する.</summary>
        /// <param name="i_Unit">ユニット.</param>
        /// <returns>
        /// -1:範囲外
        /// 0:前衛(上)
        /// 1:前衛(中)
        /// 2:前衛(下)
        /// </returns>
        public int GetFrontNo(CAllyUnit i_Unit)
        {
            // Works from the committed top and gives 0 to 2, or -1 when the unit is not in front.
            // A null argument matches an empty front slot.
            for (int fi = 0; fi < FrontAllyUnitNum; ++fi)
            {
                int idx = (m_FixedFrontTopIdx + fi) % AllyUnitMax;
                if (i_Unit == m_AllyUnits[idx])
                {
                    return fi;
                }
            }

            return -1;
        }

        /// <summary> 前衛キャラクタを取得する.</summary>
        /// <returns>前衛キャラリスト.</returns>
        public List<CAllyUnit> GetFrontUnit()
        {
            // Always three entries in front order from the committed top, with empty slots as
            // null.
            List<CAllyUnit> ret = new List<CAllyUnit>();
            for (int fi = 0; fi < FrontAllyUnitNum; ++fi)
            {
                int idx = (m_FixedFrontTopIdx + fi) % AllyUnitMax;
                ret.Add(m_AllyUnits[idx] as CAllyUnit);
            }

            return ret;
        }

        /// <summary> 前衛キャラに対する位置のナンバーを取得する.</summary>
        /// <param name="i_Unit">ユニット.</param>
        /// <returns>位置のナンバー.</returns>
        public int GetTmpFrontNo(CAllyUnit i_Unit)
        {
            // Same as GetFrontNo but from the preview top, which differs from the committed one
            // between a rotation and DecisionRotation.
            for (int fi = 0; fi < FrontAllyUnitNum; ++fi)
            {
                int idx = (m_TmpFrontTopIdx + fi) % AllyUnitMax;
                if (i_Unit == m_AllyUnits[idx])
                {
                    return fi;
                }
            }

            return -1;
        }

        /// <summary> ローテーション前の前衛キャラクタを取得する.</summary>
        /// <returns>前衛キャラリスト.</returns>
        public List<CAllyUnit> GetTmpFrontUnit()
        {
            // Three entries from the preview top. Update, Sorting and FinalizePopEnemy use this
            // list, so selection, draw order and ally placement follow the preview.
            List<CAllyUnit> ret = new List<CAllyUnit>();
            for (int fi = 0; fi < FrontAllyUnitNum; ++fi)
            {
                int idx = (m_TmpFrontTopIdx + fi) % AllyUnitMax;
                ret.Add(m_AllyUnits[idx] as CAllyUnit);
            }

            return ret;
        }

        /// <summary> ローテーション前の前衛キャラクタを取得する.</summary>
        /// <returns>前衛キャラリスト.</returns>
        public List<CAllyUnit> GetTmpBackUnit()
        {
            // Collects the slots outside the preview front in slot order. Contains also matches
            // null, so when a front slot is empty every empty back slot is left out; when no front
            // slot is empty, empty back slots appear as nulls.
            List<CAllyUnit> ret = new List<CAllyUnit>();
            List<CAllyUnit> front = GetTmpFrontUnit();
            foreach (CAllyUnit unit in m_AllyUnits)
            {
                if (!front.Contains(unit))
                {
                    ret.Add(unit);
                }
            }

            return ret;
        }

        /// <summary> 味方が全滅しているか.</summary>
        public bool IsAllAllyDead()
        {
            // Also true when every slot is empty, since only a non-null living unit clears the
            // flag.
            bool isAllDead = true;
            foreach (AbstractUnit ally in m_Instance.m_AllyUnits)
            {
                if (ally != null && !ally.m_Param.IsDead())
                {
                    isAllDead = false;
                    break;
                }
            }

            return isAllDead;
        }

        /// <summary> 敵ユニットを出現させる. </summary>
        /// <param name="i_WaveNum">ウェーブ番号.</param>
        /// <param name="i_Reinforce">新しく出現するか.</param>
        /// <param name="i_PopEnemyList">出現させたユニット.</param>
        private IEnumerator PopEnemy(int i_WaveNum, bool i_Reinforce, List<CEnemyUnit> i_PopEnemyList)
        {
            // On resume nothing is spawned: the restored front enemies are placed at their
            // defaults and shown, the map size and the preview front allies are refreshed, and
            // FinalizePopEnemy runs.
            if (CBattle.m_Instance.m_bContinueInit)
            {
                foreach (CEnemyUnit enemy in m_FrontEnemyUnits)
                {
                    DQuestBattleGridPositionData pos_data = DQuestBattleGridPosition.GetData(enemy.m_PositionID);
                    enemy.m_Spine.transform.position = enemy.GetDefaultPosition();
                    enemy.m_Spine.SetActive(true);
                }

                if (m_FrontEnemyUnits.Where(x => x.m_Param.m_Size == BattleDefine.UnitSize.LL).Count() > 0)
                {
                    CBattle.m_Instance.m_BtlMap.SetSize(CBattleMap.Size.LL);
                }
                else
                {
                    CBattle.m_Instance.m_BtlMap.SetSize(CBattleMap.Size.NORMAL);
                }

                Vector3[] ally_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
                foreach (var ally in m_Instance.GetTmpFrontUnit().Select((Value, Index) => new {Value, Index}))
                {
                    if (ally.Value != null)
                    {
                        ally.Value.m_Spine.transform.position = ally_pos[ally.Index];
                    }
                }

                FinalizePopEnemy();
                yield break;
            }

            // 出現数が最大に到達しているなら早期リターン.
            if (m_FrontEnemyUnits.Count == FrontEnemyMax)
            {
                yield break;
            }

            // Groups are tried in order, and a group at its limit is skipped. With the limits of 1
            // set by InitPopEnemy, the loop below spawns at most one enemy per group.
            for (int i = 0; i < m_GroupContext[i_WaveNum - 1].Count; i++)
            {
                var group = m_GroupContext[i_WaveNum - 1][i];
                // 生成数が最大に到達しているなら次のグループへ.
                if (group.m_PopNum >= group.m_PopMax)
                {
                    continue;
                }

                //全員が前列に立つまで繰り返す
                do
                {
                    // The first pass finds which records can spawn and the position each would
                    // use; only records that agree with the first position found are counted. If
                    // none can spawn, the group is left.
                    string pos_ids = "";
                    uint hitWeightSum = 0;
                    bool[] m_CanReinforce = new bool[group.m_EnemyContext.Count];
                    for (int j = 0; j < group.m_EnemyContext.Count; j++)
                    {
                        m_CanReinforce[j] = false;
                        EnemyContext context = group.m_EnemyContext[j];

                        // 初期配置では待機中の敵はスキップ
                        if (!i_Reinforce && context.m_bReinforce)
                        {
                            continue;
                        }

                        //  出現確率が負の敵はスキップ
                        if (context.m_PopWeigth < 0)
                        {
                            continue;
                        }

                        // 生成数が最大に到達している敵はスキップ.
                        if (context.m_PopNum >= context.m_PopMax)
                        {
                            continue;
                        }

                        string position_id = "";
                        if (!CanReinforce(group.m_PositionID, context, out position_id))
                        {
                            continue;
                        }

                        if (pos_ids == "")
                        {
                            pos_ids = position_id;
                        }
                        else if (pos_ids != position_id)
                        {
                            continue;
                        }

                        m_CanReinforce[j] = true;
                        hitWeightSum += (uint) context.m_PopWeigth;
                    }

                    // An empty position ends this group, which also happens when CanReinforce
                    // returns true without a position.
                    if (pos_ids == "")
                    {
                        break;
                    }

                    hitWeightSum = 0;

                    if (group.m_EnemyContext.Count > 0)
                    {
                        for (int j = 0; j < group.m_EnemyContext.Count; j++)
                        {
                            CEnemyUnit unit = null;
                            EnemyContext enemy = group.m_EnemyContext[j];

                            // During the initial setup, waiting enemies are skipped, so that pass
                            // spawns nothing. They are also left out of the position check above,
                            // so such a group ends the do loop there.
                            if (!i_Reinforce && enemy.m_bReinforce)
                            {
                                continue;
                            }

                            // Each group from InitPopEnemy holds one record, so this loop spawns
                            // that record.
                            DQuestBattleEnemyData enemy_data = DQuestBattleEnemy.GetData(enemy.m_ID);
                            if (enemy_data == null)
                            {
                                unit = new CEnemyUnit(enemy.m_ID, enemy.m_GenerateID, "", "", i_WaveNum);
                                // 敵データがなくても、テスト表示できるようにしておく.
                                yield return unit.LoadSpineAsync("dal_bandr_a_101", "", m_EnemySpinesParent);
                            }
                            else
                            {
                                // Spawn tallies are kept by the first enemy param ID, the key
                                // GetPopEnemyParamCount reports.
                                string enemy_param_id = enemy_data.m_sEnemyParamID[0];
                                if (m_PopEnemyParamCount.ContainsKey(enemy_param_id))
                                {
                                    m_PopEnemyParamCount[enemy_param_id]++;
                                }
                                else
                                {
                                    m_PopEnemyParamCount.Add(enemy_param_id, 1);
                                }

                                unit = new CEnemyUnit(
                                    enemy.m_ID,
                                    enemy.m_GenerateID,
                                    enemy_param_id,
                                    enemy_data.m_sEnemySize,
                                    i_WaveNum);
                                DQuestBattleEnemyParamData enemy_param_data =
                                    DQuestBattleEnemyParam.GetData(enemy_data.m_sEnemyParamID[0]);
                                // Missing param data, or a spine that fails to load, shows a
                                // dialog and falls back to a named error model.
                                if (enemy_param_data == null)
                                {
                                    CBattle.OpenErrorDialog("enemy_param:" + enemy_data.m_sEnemyParamID[0] +
                                                            "\nがないので\nfrb_gim01_a_101を表示します");
                                    yield return
                                        unit.LoadSpineAsync(
                                            "frb_gim01_a_101",
                                            "",
                                            m_EnemySpinesParent); // ブロックがない場合、エラー用のブロックを表示する.
                                }
                                else
                                {
                                    yield return unit.LoadSpineAsync(
                                        enemy_param_data.m_sEnemyBone,
                                        enemy_param_data.m_sBtlEnemyImg,
                                        m_EnemySpinesParent);
                                    if (unit.m_Spine == null)
                                    {
                                        CBattle.OpenErrorDialog("enemy_bone:" + enemy_param_data.m_sEnemyBone +
                                                                "\nbtl_enemy_img:" + enemy_param_data.m_sBtlEnemyImg +
                                                                "\nがないので\nfrb_gim01_a_101を表示します");
                                        yield return unit.LoadSpineAsync(
                                            "frb_gim01_a_101",
                                            "",
                                            m_EnemySpinesParent); // ブロックがない場合、エラー用のブロックを表示する.
                                    }
                                }
                            }

                            i_PopEnemyList.Add(unit);
                            // The unit takes the position found in the first pass and is then
                            // moved to its default position.
                            unit.m_PositionID = pos_ids;
                            {
                                unit.m_Spine.transform.position = unit.GetDefaultPosition();
                            }
                            // Both records are structs copied out of their lists, so the raised
                            // counts are written back; without that, later calls would see the old
                            // counts.
                            enemy.m_PopNum++;
                            group.m_EnemyContext[j] = enemy;
                            group.m_PopNum++;
                            m_GroupContext[i_WaveNum - 1][i] = group;
                            m_FrontEnemyUnits.Add(unit);
                            // New units stay hidden here, and the caller shows them: Initialize
                            // directly, or ReinforceUnit through its entrance.
                            unit.m_Spine.SetActive(false);
                            // Reaching four front enemies finalizes the list and stops all groups
                            // at once.
                            if (m_FrontEnemyUnits.Count == FrontEnemyMax)
                            {
                                FinalizePopEnemy();
                                yield break;
                            }

                            // One frame passes for each spawn and the group is checked again, so
                            // no two enemies get the same position in one pass.
                            yield return null;
                            break; // PositionIDが被らないように一つ生成したら再判定する
                        }
                    }
                } while (group.m_PopNum < group.m_PopMax);
            }

            FinalizePopEnemy();
        }

        /// <summary>
        /// Refreshes the remaining-enemy count, orders the front list, rebuilds the enemy info UI,
        /// sets the map size for LL enemies and moves the preview front allies to the positions for
        /// that size.
        /// </summary>
        private void FinalizePopEnemy()
        {
            if (CBattleUI.m_Instance && CBattleUI.m_Instance.m_BtlUiNextEnemyInfo)
            {
                CBattleUI.m_Instance.m_BtlUiNextEnemyInfo.SetReinforcementEnemy(GetBackEnemyNum());
            }

            // ガット優先順位に従ってソートします.
            m_FrontEnemyUnits.Sort((a, b) =>
            {
                // Higher m_ActPriority comes first. Ties go to the larger screen x, then the
                // larger screen y, measured with the battle camera; with equal priorities, enemies
                // at screen x 300 and 500 sort the 500 one first.
                CEnemyParam param_a = a.m_Param as CEnemyParam;
                CEnemyParam param_b = b.m_Param as CEnemyParam;
                if (param_a.m_ActPriority > param_b.m_ActPriority)
                {
                    return -1;
                }

                if (param_a.m_ActPriority < param_b.m_ActPriority)
                {
                    return +1;
                }

                Vector3 worldPoint_a = a.m_Spine.transform.position;
                Vector3 scrPoint_a =
                    CBattle.m_Instance.m_BtlMap.GetCamera().WorldToScreenPoint(worldPoint_a);
                Vector3 worldPoint_b = b.m_Spine.transform.position;
                Vector3 scrPoint_b =
                    CBattle.m_Instance.m_BtlMap.GetCamera().WorldToScreenPoint(worldPoint_b);
                if (scrPoint_a.x > scrPoint_b.x)
                {
                    return -1;
                }

                if (scrPoint_a.x < scrPoint_b.x)
                {
                    return +1;
                }

                if (scrPoint_a.y > scrPoint_b.y)
                {
                    return -1;
                }

                if (scrPoint_a.y < scrPoint_b.y)
                {
                    return +1;
                }

                return 0;
            });
            // The info UI is rebuilt after the sort, so it follows the final order.
            if (CBtlUiSpine.m_Instance)
            {
                CBtlUiSpine.m_Instance.CreateEnemyInfo();
            }

            // 配置を再計算する
            if (m_FrontEnemyUnits.Where(x => x.m_Param.m_Size == BattleDefine.UnitSize.LL).Count() > 0)
            {
                CBattle.m_Instance.m_BtlMap.SetSize(CBattleMap.Size.LL);
            }
            else
            {
                CBattle.m_Instance.m_BtlMap.SetSize(CBattleMap.Size.NORMAL);
            }

            // An LL map gives different ally positions, so the preview front allies are moved
            // after SetSize.
            Vector3[] ally_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
            foreach (var ally in m_Instance.GetTmpFrontUnit().Select((Value, Index) => new {Value, Index}))
            {
                if (ally.Value != null)
                {
                    ally.Value.m_Spine.transform.position = ally_pos[ally.Index];
                }
            }
        }

        /// <summary> 敵が全滅しているか.</summary>
        public bool IsAllEnemyDead()
        {
            // Uses the current wave: any group that can still spawn means not all are dead. After
            // that only living enemies in the front list count, since defeated ones are in the
            // dead list. A wave with no groups and no front enemies counts as all dead.
            for (int i = 0; i < m_GroupContext[CBattle.m_Instance.m_WaveNow - 1].Count; i++)
            {
                GroupContext group = m_GroupContext[CBattle.m_Instance.m_WaveNow - 1][i];
                if (group.m_PopNum < group.m_PopMax)
                {
                    return false;
                }
            }

            // 補充が終わっても、敵が残っているなら全滅していない.
            foreach (CEnemyUnit enemy in m_FrontEnemyUnits)
            {
                if (!enemy.m_Param.IsDead())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary> 待機中のモンスターの数を取得する </summary>
        public int GetBackEnemyNum()
        {
            // Sums the spawns left in each group of the current wave: with limits of 1, five
            // groups of which three have spawned give 2.
            int enemyNum = 0;
            for (int i = 0; i < m_GroupContext[CBattle.m_Instance.m_WaveNow - 1].Count; i++)
            {
                GroupContext group = m_GroupContext[CBattle.m_Instance.m_WaveNow - 1][i];
                if (group.m_PopNum < group.m_PopMax)
                {
                    enemyNum += group.m_PopMax - group.m_PopNum;
                }
            }

            return enemyNum;
        }

        /// <summary> 全モンスターの数を取得する </summary>
        public int GetAllEnemyNum()
        {
            // Sums the pop limits, which equals the group count when every limit is 1.
            int enemyNum = 0;
            for (int i = 0; i < m_GroupContext[CBattle.m_Instance.m_WaveNow - 1].Count; i++)
            {
                GroupContext group = m_GroupContext[CBattle.m_Instance.m_WaveNow - 1][i];
                enemyNum += group.m_PopMax;
            }

            return enemyNum;
        }

        /// <summary>
        /// Moves the enemy from the front list to the dead list, so lookups by ID still find it,
        /// and destroys its info UI object. Unity destroys objects only after the current update
        /// loop, so until then the object stays in place under its new name.
        /// </summary>
        public void RemoveFrontEnemy(CEnemyUnit i_Unit)
        {
            m_DeadEnemyUnits.Add(i_Unit);
            m_FrontEnemyUnits.Remove(i_Unit);
            GameObject targetUi = (i_Unit.m_Param as CEnemyParam).m_InfoUI.gameObject;
            targetUi.name = targetUi.name + "(destory)";
            UnityEngine.Object.Destroy(targetUi);
        }

        /// <summary>
        /// ReadOnlyDictionary wraps the live dictionary rather than copying it, so callers see
        /// later spawns but cannot edit the tallies.
        /// </summary>
        public ReadOnlyDictionary<string, int> GetPopEnemyParamCount()
        {
            return new ReadOnlyDictionary<string, int>(m_PopEnemyParamCount);
        }

        /// <summary>
        /// A param ID that never spawned gives 0 instead of throwing.
        /// </summary>
        public int GetPopEnemyParamCount(string i_ParamID)
        {
            if (!m_PopEnemyParamCount.ContainsKey(i_ParamID))
            {
                return 0;
            }

            return m_PopEnemyParamCount[i_ParamID];
        }

        /// <summary>
        /// Draw order comes from depth: units with greater z sort first and get lower orders, so
        /// units with lower z draw on top. Three allies and four enemies get orders 0, 200 and so
        /// on up to 1200. Only the preview front allies and the front enemies take part.
        /// </summary>
        public void Sorting()
        {
            List<AbstractUnit> list = new List<AbstractUnit>();
            list.AddRange(GetTmpFrontUnit());
            list.AddRange(m_FrontEnemyUnits);
            list.RemoveAll(u => u == null);
            list.Sort((a, b) =>
            {
                if (a.m_Spine.transform.position.z - b.m_Spine.transform.position.z > 0.0f)
                {
                    return -1;
                }
                else if (a.m_Spine.transform.position.z - b.m_Spine.transform.position.z < 0.0f)
                {
                    return 1;
                }

                return 0;
            });
            for (int i = 0; i < list.Count; i++)
            {
                AbstractUnit unit = list[i];
                if (unit != null)
                {
                    unit.SetSortingOrder(i * UnitOrderInLayerOffset);
                }
            }
        }

        /// <summary> 2つの点の中心点を求める </summary>
        /// <param name="i_P1">座標1.</param>
        /// <param name="i_P2">座標2.</param>
        /// <returns>中心座標の計算結果.</returns>
        public static Vector2 GetCenter2Points(
            Vector2 i_P1,
            Vector2 i_P2)
        {
            // Midpoint: (0, 0) and (4, 2) give (2, 1).
            return (i_P1 + i_P2) / 2.0f;
        }

        /// <summary> 3つの点の中心点を求める </summary>
        /// <param name="i_P1">座標1.</param>
        /// <param name="i_P2">座標2.</param>
        /// <param name="i_P3">座標3.</param>
        /// <returns>中心座標の計算結果.</returns>
        public static Vector2 GetCenter3Points(
            Vector2 i_P1,
            Vector2 i_P2,
            Vector2 i_P3)
        {
            // 座標を設定する.
            Vector2[] p =
            {
                i_P1, i_P2, i_P3
            };

            // ３つの辺の長さを計算する.
            float[] L =
            {
                0.0f, 0.0f, 0.0f
            };
            // Side lengths: L[0] is P1 to P2, L[1] is P2 to P3 and L[2] is P3 to P1, so side idx
            // runs from p[idx] to p[(idx + 1) % 3].
            L[0] = Mathf.Sqrt((p[0].x - p[1].x) * (p[0].x - p[1].x) + (p[0].y - p[1].y) * (p[0].y - p[1].y));
            L[1] = Mathf.Sqrt((p[1].x - p[2].x) * (p[1].x - p[2].x) + (p[1].y - p[2].y) * (p[1].y - p[2].y));
            L[2] = Mathf.Sqrt((p[2].x - p[0].x) * (p[2].x - p[0].x) + (p[2].y - p[0].y) * (p[2].y - p[0].y));

            // 同じX座標になっているか判定する.
            if (i_P1.x == i_P2.x && i_P2.x == i_P3.x)
            {
                // 一番長い辺を取得する.
                float max = -1.0f;
                // Points on one vertical line return the midpoint of the longest side, which joins
                // the two ends: (0, 0), (0, 4) and (0, 1) give (0, 2). Three identical points also
                // end here, so the perimeter below is never zero for them.
                int idx = 0;
                for (int i = 0; i < L.Length; ++i)
                {
                    if (max < L[i])
                    {
                        max = L[i];
                        idx = i;
                    }
                }

                return (p[idx] + p[(idx + 1) % 3]) / 2.0f;
            }

            // 垂直二等分線を求める.

            // 2辺の傾きを求める.
            Vector2[] pa1 =
            {
                i_P1, i_P2
            };
            Vector2[] pa2 =
            {
                i_P2, i_P3
            };
            Vector2[] pm =
            {
                (pa1[0] + pa1[1]) / 2.0f, (pa2[0] + pa2[1]) / 2.0f
            };
            float[] a =
            {
                0.0f, 0.0f
            };
            // These are the slopes of the perpendicular bisectors of sides P1 to P2 and P2 to P3;
            // a horizontal side leaves its slope at 0.
            if (pa1[0].y - pa1[1].y != 0.0f)
            {
                a[0] = -(pa1[0].x - pa1[1].x) / (pa1[0].y - pa1[1].y);
            }

            if (pa2[0].y - pa2[1].y != 0.0f)
            {
                a[1] = -(pa2[0].x - pa2[1].x) / (pa2[0].y - pa2[1].y);
            }

            // Equal bisector slopes with neither side horizontal mean the points lie on one sloped
            // line, so again the longest side's midpoint is returned.
            if (pa1[0].y - pa1[1].y != 0.0f && pa2[1].y - pa2[0].y != 0.0f && a[0] == a[1])
            {
                // 一番長い辺を取得する.
                float max = -1.0f;
                int idx = 0;
                for (int i = 0; i < L.Length; ++i)
                {
                    if (max < L[i])
                    {
                        max = L[i];
                        idx = i;
                    }
                }

                return (p[idx] + p[(idx + 1) % 3]) / 2.0f;
            }

            // 辺のおもりを計算する.
            float rad = 0.0f;
            for (int i = 0; i < L.Length; ++i)
            {
                rad += L[i];
            }

            Vector2[] w =
            {
                i_P2 - i_P1, i_P3 - i_P1
            };

            // Otherwise the result is the incenter, each vertex weighted by its opposite side over
            // the perimeter. For (0, 0), (4, 0) and (0, 3), L is 4, 5 and 3, rad is 12 and the
            // result is (1, 1). Three points on one horizontal line also reach here: (0, 0), (2,
            // 0) and (4, 0) give (2, 0).
            Vector2 res = L[2] / rad * w[0] + L[0] / rad * w[1] + i_P1;
            return res;
        }

        /// <summary> 4つの点の中心点を求める </summary>
        /// <param name="i_P1">座標1.</param>
        /// <param name="i_P2">座標2.</param>
        /// <param name="i_P3">座標3.</param>
        /// <param name="i_P4">座標4.</param>
        /// <returns>中心座標の計算結果.</returns>
        public static Vector2 GetCenter4Points(
            Vector2 i_P1,
            Vector2 i_P2,
            Vector2 i_P3,
            Vector2 i_P4)
        {
            Vector2 c;
            {
                c.x = 0.0f;
                c.y = 0.0f;
            }
            // 座標を設定する.
            Vector2[] p =
            {
                i_P1, i_P2, i_P3, i_P4,
            };

            // The extremes start at the first point, and the result is the centre of the bounding
            // box, not the average: (0, 0), (4, 0), (1, 3) and (0, 1) give (2, 1.5).
            Vector2 leftmost = p[0];
            Vector2 rightmost = p[0];
            Vector2 topmost = p[0];
            Vector2 bottommost = p[0];

            for (int i = 1; i < p.Length; i++)
            {
                // xが最小
                if (leftmost.x > p[i].x)
                {
                    leftmost = p[i];
                }

                // xが最大
                if (rightmost.x < p[i].x)
                {
                    rightmost = p[i];
                }

                // yが最大
                if (topmost.y < p[i].y)
                {
                    topmost = p[i];
                }

                // yが最小
                if (bottommost.y > p[i].y)
                {
                    bottommost = p[i];
                }
            }

            // 横は最小と最大の中心、縦は最大と最小の中心
            c.x = GetCenter2Points(leftmost, rightmost).x;
            c.y = GetCenter2Points(topmost, bottommost).y;
            return c;
        }

        /// <summary>
        /// One spawnable enemy within a group. As a struct it is copied when read from a list, so
        /// changes must be stored back, as PopEnemy and SetEnemyWaveGroup do. A negative
        /// m_PopWeigth keeps the record from spawning, m_bReinforce marks a waiting enemy, and
        /// m_GenerateID is compared with spawned units' unique IDs.
        /// </summary>
        private struct EnemyContext
        {
            public string m_GenerateID;
            public string m_ID;
            public long m_SumDamageTaken;
            public long m_RemainHp;
            public bool m_bReinforce;
            public int m_PopWeigth;
            public int m_PopNum;
            public int m_PopMax;
        }

        /// <summary>
        /// One spawn slot of a wave with its candidate positions. As a struct, list entries are
        /// replaced rather than edited, but the two lists inside are shared by every copy. The save
        /// finds the record again through m_UniqueID.
        /// </summary>
        private struct GroupContext
        {
            public int m_UniqueID;
            public string m_GroupID;
            public List<EnemyContext> m_EnemyContext;
            public int m_PopNum;
            public int m_PopMax;
            public List<string> m_PositionID;
        }

        /// <summary> 増援の演出種別. </summary>
        public enum ReinforceDirection
        {
            /// <summary>
            /// Slide selects the sliding entrance in ReinforceUnit and Warp the squash-and-fade
            /// one; InitNextWaveEnemy uses Warp.
            /// </summary>
            Slide = 0,
            Warp = 1,
        }
    }
}
