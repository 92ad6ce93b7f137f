/*
 * Runs an enemy unit's scripted action patterns. The constructor turns a list of pattern IDs into
 * ActionData entries with their skills. Exec puts skill or attack commands for the current pattern
 * into the battle action queue, and TryNextActionPattern decides when the pattern index moves on.
 * m_NowIndex, m_ActNum and m_bNormalPattern are the shared state. Exec calls TryNextActionPattern
 * after every action it enters, so one turn can span several patterns. Once m_bNormalPattern is
 * set, both methods do nothing; SetData restores the three state values and UpdateCT ticks the
 * current pattern's skill timers.
 */
using System.Linq;
using Galvarex.Game;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using System.Collections.Generic;

namespace Galvarex.Unit
{

    using MD;
using SelbeDex.Json;

    // 揕悢
    public class CActionPattern
    {
        // 斕恖揕悢
        private ActionData[] m_ActionPattarn;

        /// <summary>
        /// Index of the active pattern in m_ActionPattarn; -1 means no pattern has been entered
        /// yet, and every move forward resets m_ActNum to 0.
        /// </summary>
        public int m_NowIndex { get; private set; }
        /// <summary>
        /// Number of actions counted against the current pattern's m_ActMax; actions from a pattern
        /// with m_bActNonConsume set are not counted.
        /// </summary>
        public int m_ActNum { get; private set; }
        /// <summary>
        /// When true the scripted patterns are finished: Exec, TryNextActionPattern and IsExist all
        /// bail out, and only SetData in this class can clear it again.
        /// </summary>
        public bool m_bNormalPattern { get; private set; }

        private CEnemyUnit m_Unit; // 憩伎堤


        // 揕悢厖報
        private class ActionData
        {
            /// <summary>
            /// Pattern ID as given to the constructor.
            /// </summary>
            public string m_ID;
            /// <summary>
            /// Skip patterns take a separate path in TryNextActionPattern, which may fire the
            /// special skill and then stay on the pattern.
            /// </summary>
            public bool m_bSkip;
            /// <summary>
            /// Number of counted actions before this pattern may hand over to the next one; 0 means
            /// no limit, and IsActNumLimit also treats negative values as no limit.
            /// </summary>
            public int m_ActMax;
            /// <summary>
            /// Chosen from the pattern's target step; a step value matching neither known constant
            /// leaves the enum default, PreEnemyPhase.
            /// </summary>
            public ActionStep m_ActionStep;
            /// <summary>
            /// Passed to CActionChangeTrigger.IsChangePattern to decide whether this pattern may
            /// become active.
            /// </summary>
            public string m_ActChangeID;
            /// <summary>
            /// When set, actions entered while this pattern is current do not raise m_ActNum.
            /// </summary>
            public bool m_bActNonConsume;
            /// <summary>
            /// When set, a skip pattern does not fire the special skill from inside
            /// TryNextActionPattern.
            /// </summary>
            public bool m_bActChangePriority;
            /// <summary>
            /// Only read on the last pattern: once that pattern has no limit or has hit its limit,
            /// this flag switches the unit to m_bNormalPattern.
            /// </summary>
            public bool m_bActReturnNormal;
            /// <summary>
            /// Copied into the enemy param's m_TargetCorrectID whenever this pattern becomes
            /// current.
            /// </summary>
            public string[] m_TargetPriorityIDs;
            public bool m_bActChangeSpSkill;
            /// <summary>
            /// Same length as the source skill list; a slot whose source ID is empty stays a
            /// default struct with a null m_Skill and priority 0, which is why every loop over it
            /// checks for null.
            /// </summary>
            public UsingSkill[] m_UsingSkills;
        }
        // 揕悢腕僗僥僢僾
        private enum ActionStep
        {
            /// <summary>
            /// Matched by IsPreemptive, so the pattern acts only while the battle state's
            /// m_bPreemptive flag is true.
            /// </summary>
            PreEnemyPhase,
            EnemyPhase,
        }
        // 恖悢堤痋職
        private struct UsingSkill
        {
            public string m_SkillID;
            public AbstractSkillParam m_Skill;
            /// <summary>
            /// Higher values are tried first; Exec sorts in descending order.
            /// </summary>
            public int m_Priority;
        }
        // 浄僐儅儞僪責婯
        private CGameVoice.Category[][] VoiceCategory = new CGameVoice.Category[][]
        {   // 1俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_1_1,
                CGameVoice.Category.enemy_fix_skill_1_2,
                CGameVoice.Category.enemy_fix_skill_1_3,
                CGameVoice.Category.enemy_fix_skill_1_4,
                CGameVoice.Category.enemy_fix_skill_1_5
            },
            // 2俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_2_1,
                CGameVoice.Category.enemy_fix_skill_2_2,
                CGameVoice.Category.enemy_fix_skill_2_3,
                CGameVoice.Category.enemy_fix_skill_2_4,
                CGameVoice.Category.enemy_fix_skill_2_5
            },
            // 3俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_3_1,
                CGameVoice.Category.enemy_fix_skill_3_2,
                CGameVoice.Category.enemy_fix_skill_3_3,
                CGameVoice.Category.enemy_fix_skill_3_4,
                CGameVoice.Category.enemy_fix_skill_3_5
            },
            // 4俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_4_1,
                CGameVoice.Category.enemy_fix_skill_4_2,
                CGameVoice.Category.enemy_fix_skill_4_3,
                CGameVoice.Category.enemy_fix_skill_4_4,
                CGameVoice.Category.enemy_fix_skill_4_5
            },
            // 5俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_5_2, //杮棳戙屓
                CGameVoice.Category.enemy_fix_skill_5_1,
                CGameVoice.Category.enemy_fix_skill_5_3,
                CGameVoice.Category.enemy_fix_skill_5_4,
                CGameVoice.Category.enemy_fix_skill_5_5
            },
            // 6俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_6_1,
                CGameVoice.Category.enemy_fix_skill_6_2,
                CGameVoice.Category.enemy_fix_skill_6_3,
                CGameVoice.Category.enemy_fix_skill_6_4,
                CGameVoice.Category.enemy_fix_skill_6_5
            },
            // 7俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_7_1,
                CGameVoice.Category.enemy_fix_skill_7_2,
                CGameVoice.Category.enemy_fix_skill_7_3,
                CGameVoice.Category.enemy_fix_skill_7_4,
                CGameVoice.Category.enemy_fix_skill_7_5
            },
            // 8俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_8_1,
                CGameVoice.Category.enemy_fix_skill_8_2,
                CGameVoice.Category.enemy_fix_skill_8_3,
                CGameVoice.Category.enemy_fix_skill_8_4,
                CGameVoice.Category.enemy_fix_skill_8_5
            },
            // 9俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_9_1,
                CGameVoice.Category.enemy_fix_skill_9_2,
                CGameVoice.Category.enemy_fix_skill_9_3,
                CGameVoice.Category.enemy_fix_skill_9_4,
                CGameVoice.Category.enemy_fix_skill_9_5
            },
            // 10俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_10_1,
                CGameVoice.Category.enemy_fix_skill_10_2,
                CGameVoice.Category.enemy_fix_skill_10_3,
                CGameVoice.Category.enemy_fix_skill_10_4,
                CGameVoice.Category.enemy_fix_skill_10_5
            },
            // 11俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_11_1,
                CGameVoice.Category.enemy_fix_skill_11_2,
                CGameVoice.Category.enemy_fix_skill_11_3,
                CGameVoice.Category.enemy_fix_skill_11_4,
                CGameVoice.Category.enemy_fix_skill_11_5
            },
            // 12俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_12_1,
                CGameVoice.Category.enemy_fix_skill_12_2,
                CGameVoice.Category.enemy_fix_skill_12_3,
                CGameVoice.Category.enemy_fix_skill_12_4,
                CGameVoice.Category.enemy_fix_skill_12_5
            },
            // 13俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_13_1,
                CGameVoice.Category.enemy_fix_skill_13_2,
                CGameVoice.Category.enemy_fix_skill_13_3,
                CGameVoice.Category.enemy_fix_skill_13_4,
                CGameVoice.Category.enemy_fix_skill_13_5
            },
            // 14俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_14_1,
                CGameVoice.Category.enemy_fix_skill_14_2,
                CGameVoice.Category.enemy_fix_skill_14_3,
                CGameVoice.Category.enemy_fix_skill_14_4,
                CGameVoice.Category.enemy_fix_skill_14_5
            },
            // 15俻岉
            new CGameVoice.Category[]{
                CGameVoice.Category.enemy_fix_skill_15_1,
                CGameVoice.Category.enemy_fix_skill_15_2,
                CGameVoice.Category.enemy_fix_skill_15_3,
                CGameVoice.Category.enemy_fix_skill_15_4,
                CGameVoice.Category.enemy_fix_skill_15_5
            }
        };


        /// <summary>
        /// Builds one ActionData per ID in list order and sets m_NowIndex to -1, so the first
        /// pattern only starts once TryNextActionPattern sees its change trigger fire. A null list
        /// leaves m_ActionPattarn null.
        /// </summary>
        public CActionPattern(CEnemyUnit i_Unit, string[] i_ActionList)
        {
            this.m_Unit = i_Unit;
            this.m_NowIndex = -1;

            // 敿
            if (i_ActionList != null)
            {

                // Pattern slot i matches i_ActionList[i]. That slot number is also the row into
                // VoiceCategory.
                this.m_ActionPattarn = new ActionData[i_ActionList.Length];
                foreach (var list in i_ActionList.Select((Value, Index) => new { Value, Index }))
                {
                    string strID = list.Value;
                    // 揕悢
                    var movedata = DQuestBattleEnemyActPat.GetData(strID);

                    var data = new ActionData();

                    this.m_ActionPattarn[list.Index] = data;

                    data.m_ID = strID;
                    data.m_bSkip = movedata.m_bSkip;
                    data.m_ActMax = movedata.m_iSpfyCondActLim;

                    if (movedata.m_sTargetStep == DQuestDefine.ACT_STEP_NORMAL)
                    {
                        data.m_ActionStep = ActionStep.EnemyPhase;
                    }
                    else if (movedata.m_sTargetStep == DQuestDefine.ACT_STEP_FIRST)
                    {
                        data.m_ActionStep = ActionStep.PreEnemyPhase;
                    }

                    data.m_ActChangeID = movedata.m_sChangeID;
                    data.m_bActNonConsume = movedata.m_bNoConsumption;
                    data.m_bActChangePriority = movedata.m_bChangeHiPriority;
                    data.m_bActReturnNormal = movedata.m_bActReturnNormal;

                    data.m_TargetPriorityIDs = movedata.m_sTargetID;

                    data.m_bActChangeSpSkill = false;

                    // 懇
                    if (movedata.m_Skill != null)
                    {

                        data.m_UsingSkills = new UsingSkill[movedata.m_Skill.Length];
                        foreach (var skilllist in movedata.m_Skill.Select((Value, Index) => new { Value, Index }))
                        {
                            // An empty skill ID leaves that slot as a default UsingSkill, so later
                            // null checks skip it.
                            if (skilllist.Value.m_sID == "")
                            {
                                continue;
                            }

                            data.m_UsingSkills[skilllist.Index] = new UsingSkill();
                            data.m_UsingSkills[skilllist.Index].m_Priority = skilllist.Value.m_iPriority;
                            data.m_UsingSkills[skilllist.Index].m_SkillID = skilllist.Value.m_sID;

                            // The skill's genre picks the param class. Genres other than active
                            // and support, or a missing setting, leave m_Skill null.
                            var databattleskill = DSkillSetting.GetData(skilllist.Value.m_sID);
                            if (databattleskill != null)
                            {
                                if (databattleskill.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE)
                                {
                                    // The voice comes from VoiceCategory[pattern index][skill
                                    // index]: for example, pattern 0 and skill slot 2 give
                                    // enemy_fix_skill_1_3. The table has 15 rows of 5 entries.
                                    data.m_UsingSkills[skilllist.Index].m_Skill = new CActiveSkillParam(new string[] { skilllist.Value.m_sID }, "", this.m_Unit, 0, new int[1], VoiceCategory[list.Index][skilllist.Index]);
                                }
                                else if (databattleskill.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT)
                                {
                                    data.m_UsingSkills[skilllist.Index].m_Skill = new CSupportSkillParam(new string[] { skilllist.Value.m_sID }, "", this.m_Unit, 0, new int[1], VoiceCategory[list.Index][skilllist.Index]);
                                }
                            }
                        }
                    }
                }
            }
        }
        ~CActionPattern()
        {
        }

        /// <summary>
        /// Restores the pattern state from saved JSON using the keys ActNum, NowIndex and
        /// NormalPattern. Skill timers are not restored here.
        /// </summary>
        public void SetData(JsonNode i_Json)
        {
            this.m_ActNum = i_Json["ActNum"].GetInt();
            // 閉佽扨晜
            this.m_NowIndex = i_Json["NowIndex"].GetInt();

            this.m_bNormalPattern = i_Json["NormalPattern"].GetBool();
        }

        // 揕悢幚峴
        public void Exec()
        {
            // Exec stops here when scripted patterns are finished, when the unit cannot act, or
            // when the current state's preemptive flag differs from the pattern's step. In those
            // cases it enters nothing, and the caller handles the unit some other way.
            if (this.m_bNormalPattern)
            {
                return;
            }

            if (this.m_Unit.IsActImpossible())
            {
                return;
            }

            var actionState = CBattle.m_Instance.m_PvESequence.m_State as EnemyActionState;
            var supportState = CBattle.m_Instance.m_PvESequence.m_State as EnemySupportState;
            // Only one of the two casts can succeed. If the state is neither kind, both are null
            // and the code falls through to the pattern checks.
            if ((actionState != null && actionState.m_bPreemptive != IsPreemptive()) ||
                (supportState != null && supportState.m_bPreemptive != IsPreemptive()))
            {
                return;
            }

            var param = this.m_Unit.m_Param as CEnemyParam;
            CSkillCommand command = null;

            // 二廸仍侊僇儅儞僪仍僙僢僩
            List<CSkillCommand> doUsedActSkill = new List<CSkillCommand>();

            // Moves to a later pattern first if its trigger has fired. With a skip pattern this
            // call can itself enter the special skill.
            TryNextActionPattern();
            // 岉幚峴
            if (this.m_NowIndex == -1)
            {
                return;
            }

            // 幚峴夛悢玭廤
            if (this.IsActNumLimit())
            {
                return;
            }

            // Support phase: every support skill with cooldown 0 in the current pattern is
            // entered, highest priority first. Nothing is counted toward m_ActNum.
            if (supportState != null)
            {
                // 恖悢堤痋
                foreach (var list in this.m_ActionPattarn[this.m_NowIndex].m_UsingSkills.Where(x => x.m_Skill is CSupportSkillParam && x.m_Skill.GetCoolTime() == 0).OrderByDescending(x => x.m_Priority))
                {
                    if (list.m_Skill == null)
                    {
                        continue;
                    }
                    if (list.m_Skill.GetCoolTime() > 0)
                    {
                        continue;
                    }

                    command = new CSupportSkill(list.m_Skill as CSupportSkillParam);
                    CBattle.m_Instance.m_Action.Entry(command);
                }
            }
            else if (actionState != null)
            {
                // Action phase: each pass enters exactly one command (special skill, active skill
                // or normal attack) and raises cnt, so the unit gets param.m_ActionNum actions in
                // total.
                for (int cnt = 0; cnt < param.m_ActionNum;)
                {
                    command = null;
                    // 孎幚峴壜擻乛
                    if (param.m_SpecialSkill.GetCoolTime() == 0 && !m_Unit.m_StatusEffectMgr.IsExist("abnml_120"))
                    {
                        // 岺偱乛幚峴偝傟偰穰紲
                        bool o_ex_skill_use = doUsedActSkill.Exists(x => x.m_SkillParam == param.m_SpecialSkill);
                        // Reuse within the same turn is allowed only when m_CoolTimeMax is 0 or
                        // less.
                        if (!o_ex_skill_use || (o_ex_skill_use && param.m_SpecialSkill.m_CoolTimeMax <= 0))
                        {
                            if (param.m_SpecialSkill is CSpecialSkillParam)
                            {
                                command = new CSpecialSkill(param.m_SpecialSkill as CSpecialSkillParam);
                            }
                            else if (param.m_SpecialSkill is CActiveSkillParam)
                            {
                                command = new CActiveSkill(param.m_SpecialSkill as CActiveSkillParam);
                            }
                            CBattle.m_Instance.m_Action.Entry(command);
                            doUsedActSkill.Add(command);
                            cnt++;
                            // 婯峴侽
                            this.TryNextActionPattern();
                            if (!this.m_ActionPattarn[this.m_NowIndex].m_bActNonConsume)
                            {
                                // 廤嶌炓
                                this.m_ActNum++;
                            }
                        }
                    }


                    // 寠媡 崌徃姶峴姪暘偡傞崌敿
                    if (command == null)
                    {
                        // Copies the skill slots and sorts them by descending priority: priorities
                        // 3, 10 and 5 are tried as 10, 5, 3. The first eligible active skill wins.
                        List<UsingSkill> sortlist = new List<UsingSkill>();
                        sortlist.AddRange(this.m_ActionPattarn[this.m_NowIndex].m_UsingSkills);
                        sortlist.Sort((a, b) => { return b.m_Priority - a.m_Priority; });


                        // 巊孎
                        foreach (var data in sortlist)
                        {
                            if (data.m_Skill == null)
                            {
                                continue;
                            }

                            // Support skills and empty slots are skipped here; only active skills
                            // are valid in the action phase.
                            if (!(data.m_Skill is CActiveSkillParam))
                            {
                                continue;
                            }

                            if (data.m_Skill.GetCoolTime() > 0)
                            {
                                continue;
                            }

                            bool is_exist = doUsedActSkill.Exists(x => x.m_SkillParam == data.m_Skill);
                            if (is_exist && data.m_Skill.m_CoolTimeMax > 0)
                            {
                                continue;
                            }

                            command = new CActiveSkill(data.m_Skill as CActiveSkillParam);
                            CBattle.m_Instance.m_Action.Entry(command);
                            doUsedActSkill.Add(command);
                            cnt++;
                            // 婯峴侽
                            this.TryNextActionPattern();
                            // Either way the loop ends after one skill. The flag only decides
                            // whether the action counts toward m_ActMax.
                            if (this.m_ActionPattarn[this.m_NowIndex].m_bActNonConsume)
                            {
                                // 廤嶌炓
                                break;
                            }
                            this.m_ActNum++;
                            break;
                        }
                    }

                    // 孎幚峴側偄応崌
                    if (command == null)
                    {
                        // Fallback used when neither the special skill nor any active skill could
                        // be entered. It uses the unit's normal attack ID, so every pass still
                        // fills one action.
                        command = new CNormalAttack(new CNormalAttackParam(this.m_Unit.m_Param.m_NormalAttackID, m_Unit));
                        CBattle.m_Instance.m_Action.Entry(command);
                        cnt++;
                        // 婯峴侽
                        this.TryNextActionPattern();
                        if (!this.m_ActionPattarn[this.m_NowIndex].m_bActNonConsume)
                        {
                            // 廤嶌炓
                            this.m_ActNum++;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Moves m_NowIndex forward while the next pattern's change trigger fires and the current
        /// pattern allows it, chaining over several patterns in one call. It sets m_bNormalPattern
        /// when the last pattern is done. It returns true only if the index changed, and it always
        /// records the index in CBattleHistory.
        /// </summary>
        public bool TryNextActionPattern(CBattleHistory.LogAct i_BtlLog = null)
        {
            if (this.m_bNormalPattern)
            {
                return false;
            }

            var param = this.m_Unit.m_Param as CEnemyParam;
            CSkillCommand command = null;
            int m_OldIndex = this.m_NowIndex;

            while (true)
            {
                // Before any pattern is active, only pattern 0's trigger is checked. When it
                // fires, the index becomes 0 and the loop runs again, so later patterns can follow
                // at once.
                if (this.m_NowIndex == -1)
                {
                    if (CActionChangeTrigger.IsChangePattern(this.m_ActionPattarn[0].m_ActChangeID, this.m_Unit, i_BtlLog))
                    {
                        this.m_NowIndex++;
                        this.m_ActNum = 0;
                        if (this.m_NowIndex >= this.m_ActionPattarn.Length)
                        {
                            break;
                        }

                        continue;
                    }
                    break;
                }

                // A skip pattern never advances under its own limit. It waits for the next
                // pattern's trigger, or meanwhile fires the special skill.
                if (this.m_ActionPattarn[this.m_NowIndex].m_bSkip)
                {
                    // 幚峴偵幐攕偝傟偨応崌柍棟偩偲晄彆偵側傞偺偱師乛晧梡偟偰雑晄偲巚紲

                    // 柍棟偡傞壜擻惈偺偁傞応崌偺傒侾儘僒僀僋儖夁偱媦傞
                    if (this.m_ActionPattarn[this.m_NowIndex].m_bActChangePriority == false &&
                       param.m_SpecialSkill.GetCoolTime() <= 0 &&
                       IsActNumLimit() == false)
                    {
                        if (param.m_SpecialSkill.GetCoolTime() == 0)
                        {
                            // 孎幚峴
                            command = null;
                            if (param.m_SpecialSkill is CSpecialSkillParam)
                            {
                                command = new CSpecialSkill(param.m_SpecialSkill as CSpecialSkillParam);
                            }
                            else if (param.m_SpecialSkill is CActiveSkillParam)
                            {
                                command = new CActiveSkill(param.m_SpecialSkill as CActiveSkillParam);
                            }
                            // A special skill param that is neither special nor active enters
                            // nothing and stops the search.
                            if (command == null)
                            {
                                break;
                            }
                            CBattle.m_Instance.m_Action.Entry(command);
                            // 婯峴侽
                            if (!this.m_ActionPattarn[this.m_NowIndex].m_bActNonConsume)
                            {
                                // 廤嶌炓
                                this.m_ActNum++;
                            }
                        }
                        break;
                    }
                    // 崱夞偺僷僞乕儞偺夞悢峔傢偢偵師偺崌敿柍棟偱媦傞偺偐婛拞偵晲傢傟偰傞応崌偼師乛晧梡偡傞
                    var skipnextindex = this.m_NowIndex + 1;
                    // The next pattern takes over as soon as its trigger fires, however many
                    // actions the skip pattern has counted.
                    if (skipnextindex < this.m_ActionPattarn.Length &&
                        CActionChangeTrigger.IsChangePattern(this.m_ActionPattarn[skipnextindex].m_ActChangeID, this.m_Unit, i_BtlLog))
                    {
                        this.m_NowIndex++;
                        this.m_ActNum = 0;
                        if (this.m_NowIndex >= this.m_ActionPattarn.Length)
                        {
                            break;
                        }
                        continue;
                    }

                    // 峴摨夞悢忋尷偑擖偭偰偰崱敿偺崌敿偺摨偠僷僞乕儞偺偐巪偩偵巪偺僷僞乕儞偩偭偨応崌丄丂
                    // 娙扨偵挷暘偡傞偲崟崅偺応崌偼丄峴摨晄擻偵側傞偺偱儘僢僋偡傞偑丄
                    // 揟偵凷傞壜擻惈偑偁偭偨応崌苉宎偟偨応崌偱側偄偲揟偵幚峴柍偟偑敪惗偡傞
                    // 偙偭偪偵愰愓偟偨媞偵巪偺僷僞乕儞偑媈偭偰偟傑偭偨応崌傕憹傔傞丏丏丏
                    // 抷偟偛偲偲愊傒廃偹偩偗傟偳揟偵柍偔偟偨晄偵師乛晧梡偟偰偟傑偭偨偩偗恑夛偑崲偔側傞僔僗僥儉偩偗偪傖晧梡偟偰榓偵偟偰涢乽乽乽乽乽乽乽乽乽乽乽乽乽
                    if (this.IsActNumLimit() &&
                        this.m_ActionPattarn.Length - 1 == this.m_NowIndex &&
                        this.m_ActionPattarn[this.m_NowIndex].m_bActReturnNormal)
                    {
                        this.m_bNormalPattern = true;
                    }
                    break;
                }

                var nextindex = this.m_NowIndex + 1;
                // The index stays put when the current pattern still has actions left under a
                // non-zero limit, when there is no next pattern, or when the next pattern's
                // trigger has not fired. For example, with ActMax 2, the move waits until m_ActNum
                // reaches 2.
                if((!this.IsActNumLimit() && this.m_ActionPattarn[this.m_NowIndex].m_ActMax != 0) ||
                    nextindex >= this.m_ActionPattarn.Length ||
                    !CActionChangeTrigger.IsChangePattern(this.m_ActionPattarn[nextindex].m_ActChangeID, this.m_Unit, i_BtlLog))
                {
                    //慖戰忋尷偡傞敿偱巪偐傜悢偊偰丄敿夁偓偱傑偩巀偭偰拞乹側偵孾杄抣揱払乹偙偪傜偪側偵
                    if (this.m_ActionPattarn[this.m_NowIndex].m_ActMax == 0 ||
                        this.IsActNumLimit())
                    {
                        // 揕悢偺嵟屻偱偝傜偵幚峴偟偨傜懍偱崟杮峴摨
                        if (this.m_ActionPattarn.Length - 1 == this.m_NowIndex)
                        {
                            // At the last pattern with no limit, or with its limit reached,
                            // m_bActReturnNormal ends scripting. Later calls then return at once.
                            if (this.m_ActionPattarn[this.m_NowIndex].m_bActReturnNormal)
                            {
                                this.m_bNormalPattern = true;
                            }
                        }
                    }
                    break;
                }


                // Advances one pattern and starts its count at 0. The loop then tests the new
                // pattern the same way.
                this.m_NowIndex++;
                this.m_ActNum = 0;
                if (this.m_NowIndex >= this.m_ActionPattarn.Length)
                {
                    break;
                }
            }


            // 戰
            if (m_OldIndex != this.m_NowIndex)
            {
                // The target priority list is rebuilt only on an actual change. A null ID list
                // leaves it empty.
                param.m_TargetCorrectID.Clear();
                if (this.m_ActionPattarn[this.m_NowIndex].m_TargetPriorityIDs != null)
                {
                    for (int i = 0; i < this.m_ActionPattarn[this.m_NowIndex].m_TargetPriorityIDs.Length; i++)
                    {
                        param.m_TargetCorrectID.Add(this.m_ActionPattarn[this.m_NowIndex].m_TargetPriorityIDs[i]);
                    }
                }
            }

            CBattleHistory.m_Instance.SetActionPatternIndex();
            // True when at least one step forward happened in this call.
            return !(m_OldIndex == this.m_NowIndex);
        }

        /// <summary>
        /// 墘偺対屻偵峴摨偟偨偐丠
        /// </summary>
        /// <returns>偟偨丗True丂偟偰側偄丗False</returns>
        public bool IsPreemptive()
        {
            // An index of -1, or one past the end, counts as not preemptive.
            if (this.m_NowIndex < 0 ||
                this.m_ActionPattarn.Length <= this.m_NowIndex)
            {
                return false;
            }

            return this.m_NowIndex >= 0 && this.m_ActionPattarn[this.m_NowIndex].m_ActionStep == ActionStep.PreEnemyPhase;
        }

        /// <summary>
        /// 幚峴夛悢忋尷傪娤帇
        /// </summary>
        public bool IsActNumLimit()
        {
            // Expects m_NowIndex to point at a pattern; at -1 the array access throws. Callers
            // test for -1 first. For example, ActMax 3 with m_ActNum 3 gives true, and ActMax 0 or
            // negative always gives false.
            if (this.m_ActionPattarn[this.m_NowIndex].m_ActMax == 0)
            {
                return false;
            }
            return this.m_ActNum >= this.m_ActionPattarn[this.m_NowIndex].m_ActMax && this.m_ActionPattarn[this.m_NowIndex].m_ActMax >= 0;
        }

        /// <summary>
        /// 揕悢偑側偄側傜false
        /// </summary>
        public bool IsExist()
        {
            // False when there are no patterns, when scripting has ended, or when the index is
            // outside the array. At -1 before the first trigger, this returns false.
            if (this.m_ActionPattarn.Length == 0)
            {
                return false;
            }
            if (this.m_bNormalPattern)
            {
                return false;
            }
            return 0 <= this.m_NowIndex && this.m_NowIndex < this.m_ActionPattarn.Length;
        }

        /// <summary>
        /// Counts support skills in the current pattern that are off cooldown; empty slots fail the
        /// type test. An out-of-range index gives 0.
        /// </summary>
        public int GetEnableSupportSkillCount()
        {
            if (this.m_NowIndex < 0 ||
                this.m_ActionPattarn.Length <= this.m_NowIndex)
            {
                return 0;
            }

            return this.m_ActionPattarn[this.m_NowIndex].m_UsingSkills.Where(x => x.m_Skill is CSupportSkillParam && x.m_Skill.GetCoolTime() == 0).Count();
        }
        /// <summary>
        /// Ticks charge time and cooldown only for the current pattern's skills, then sets each
        /// one's m_bHealCT. Skills in other patterns do not change.
        /// </summary>
        public void UpdateCT()
        {
            if (this.m_NowIndex < 0 ||
                this.m_ActionPattarn.Length <= this.m_NowIndex)
            {
                return;
            }

            foreach (var list in this.m_ActionPattarn[this.m_NowIndex].m_UsingSkills)
            {
                if (list.m_Skill == null)
                {
                    continue;
                }
                list.m_Skill.UpdateChargeTime();
                list.m_Skill.UpdateCoolTime();
                list.m_Skill.m_bHealCT = true;
            }
        }
    }
}
