/*
 * Keeps a queue of skill effects that fire a set number of turns after they are cast, and saves
 * and restores that queue. Entries come in through Add during battle or through SetData when a
 * saved battle is loaded. GetContinueData writes them back out using the same keys, so that
 * SetData can read its output. Update is a coroutine run once per turn. It counts every entry
 * down, applies each entry that is due to its targets, waits for their popups to finish, and then
 * drops the entries that fired. All access goes through the static m_Instance, so CreateInstance
 * must run before any other call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Unit;
using SelbeDex.Json;

namespace Galvarex.Battle.Skill
{
    public class CDelaySkillManager
    {
        /// <summary>
        /// One pending delayed effect. m_DelayTurn is the number of Update calls still left before
        /// it fires. m_Targets is a list owned by this entry, so later changes to a caller's list
        /// do not reach it.
        /// </summary>
        private class DelaySkillContext
        {
            public CSkillEffect	m_SkillEffect;
            public int			m_DelayTurn;
            public List<AbstractUnit>	m_Targets;
        }

        /// <summary>
        /// Stays null until CreateInstance runs. Each call to CreateInstance replaces the manager
        /// with an empty one, which drops every pending entry.
        /// </summary>
        public static	CDelaySkillManager	m_Instance { get; private set; }
        public static	void				CreateInstance()
        {
            m_Instance = new CDelaySkillManager();
        }

        /// <summary>
        /// Entries fire in list order within one Update, and one entry's popups finish before the
        /// next entry is applied.
        /// </summary>
        private	List<DelaySkillContext>		m_List = new List<DelaySkillContext>();

        /// <summary>
        /// Rebuilds the queue from the array that GetContinueData produced. For each element, the
        /// owning unit is resolved first, then the skill effect, then the turn count and the
        /// targets.
        /// </summary>
        public	void	SetData(JsonNode i_Json)
        {
            // Clearing first makes a load replace the queue rather than merge into it.
            m_List.Clear();

            foreach(var delay_data in i_Json)
            {
                var			context			= new DelaySkillContext();
                AbstractUnit unit			= null;
                // An ally owner is looked up by its index in m_AllyUnits, and an enemy owner by
                // its unique ID string. If neither key is present, or the enemy lookup returns
                // null, the element is skipped entirely.
                if(delay_data.KeyIsValid("CAllyUnit") == true)
                {
                    var index	= delay_data["CAllyUnit"].GetInt();
                    unit		= CUnitManager.m_Instance.m_AllyUnits[index];
                }
                else if(delay_data.KeyIsValid("CEnemyUnit")	== true)
                {
                    var index	= delay_data["CEnemyUnit"].GetString();
                    unit		= CUnitManager.m_Instance.GetEnemyUnit(index);
                }

                if(unit != null)
                {
                    // "Effects" is read before the skill kind is known. It is the index into the
                    // chosen skill's effect list, the same index GetContinueData found by
                    // reference.
                    var effectIndex	= delay_data["Effects"].GetInt();
                    if(delay_data.KeyIsValid("CActiveSkill") == true)
                    {
                        var index	= delay_data["CActiveSkill"].GetInt();
                        if(unit.m_Param is CAllyParam)
                        {
                            // An ally param holds each active skill's effects directly, while an
                            // enemy param wraps them in m_SkillParam. That is why the two branches
                            // take different paths to the same kind of effect.
                            context.m_SkillEffect	= (unit.m_Param as CAllyParam).m_ActiveSkill[index].m_Effects[effectIndex].m_SkillEffect;
                        }
                        else if(unit.m_Param is CEnemyParam)
                        {
                            context.m_SkillEffect	= (unit.m_Param as CEnemyParam).m_ActiveSkill[index].m_SkillParam.m_Effects[effectIndex].m_SkillEffect;
                        }
                    }
                    else if(delay_data.KeyIsValid("CSupportSkill") == true)
                    {
                        var index	= delay_data["CSupportSkill"].GetInt();
                        if(unit.m_Param is CAllyParam)
                        {
                            context.m_SkillEffect	= (unit.m_Param as CAllyParam).m_SupportSkill[index].m_Effects[effectIndex].m_SkillEffect;
                        }
                        else if(unit.m_Param is CEnemyParam)
                        {
                            context.m_SkillEffect	= (unit.m_Param as CEnemyParam).m_SupportSkill[index].m_SkillParam.m_Effects[effectIndex].m_SkillEffect;
                        }
                    }
                    else if(delay_data.KeyIsValid("CRotationSkill") == true)
                    {
                        // Rotation and special skills carry no index, and GetContinueData writes 0
                        // for them. The cast to CAllyParam means only ally owners resolve here.
                        var param			= unit.m_Param as CAllyParam;
                        context.m_SkillEffect	= param.m_RotationSkill.m_Effects[effectIndex].m_SkillEffect;
                    }
                    else if(delay_data.KeyIsValid("CSpecialSkill") == true)
                    {
                        var param			= unit.m_Param as CAllyParam;
                        context.m_SkillEffect	= param.m_SpecialSkill.m_Effects[effectIndex].m_SkillEffect;
                    }
                    else if(delay_data.KeyIsValid("CCombinationSkill") == true)
                    {
                        var param			= unit.m_Param as CAllyParam;
                        var index			= delay_data["CCombinationSkill"].GetInt();
                        context.m_SkillEffect	= param.m_CombinationSkill[index].m_Effects[effectIndex].m_SkillEffect;
                    }
                    else if(delay_data.KeyIsValid("CPassiveSkill") == true)
                    {
                        var index				= delay_data["CPassiveSkill"].GetInt();
                        context.m_SkillEffect	= unit.m_Param.m_PassiveSkill[index].m_Effects[effectIndex].m_SkillEffect;
                    }
                    else if(delay_data.KeyIsValid("CFragmentSkill") == true)
                    {
                        var index				= delay_data["CFragmentSkill"].GetInt();
                        // Fragment passives come from the unit's m_FragmentParam and not from
                        // m_Param. This mirrors the fallback in GetContinueData.
                        context.m_SkillEffect	= unit.m_FragmentParam.m_PassiveSkill[index].m_Effects[effectIndex].m_SkillEffect;
                    }

                    // Restores the count that was left when the state was saved, so the effect
                    // resumes its countdown instead of starting over.
                    context.m_DelayTurn	= delay_data["DelayTurn"].GetInt();

                    context.m_Targets	= new List<AbstractUnit>();

                    // Each target is resolved the same way as the owner. A target element with
                    // neither key adds nothing.
                    foreach(var target_data in delay_data["Target"])
                    {
                        if(target_data.KeyIsValid("CAllyUnit") == true)
                        {
                            var index	= target_data["CAllyUnit"].GetInt();
                            context.m_Targets.Add(CUnitManager.m_Instance.m_AllyUnits[index]);
                        }
                        else if(target_data.KeyIsValid("CEnemyUnit")	== true)
                        {
                            var index	= target_data["CEnemyUnit"].GetString();
                            context.m_Targets.Add(CUnitManager.m_Instance.GetEnemyUnit(index));
                        }
                    }

                    m_List.Add(context);
                }
            }
        }
        /// <summary>
        /// Turns each pending entry into a dictionary. Each one holds the owner's reference, one
        /// skill-kind key with an index, "Effects", "DelayTurn" and a "Target" list, which is the
        /// shape SetData reads back.
        /// </summary>
        public List<object>	GetContinueData()
        {
            var	list		= new List<object>();

            foreach(var item in m_List)
            {
                var dictionary	= new Dictionary<string, object>();

                var skill		= item.m_SkillEffect.m_SkillParam;
                var effectIndex	= -1;

                // Finds the effect by reference among its skill's effects. The loop has no break,
                // so a repeated reference gives its last position, and -1 stays if no entry
                // matches.
                foreach (var (Value, Index) in item.m_SkillEffect.m_SkillParam.m_Effects.Select((Value, Index) => (Value, Index)))
                {
                    if( Value.m_SkillEffect	== item.m_SkillEffect )
                    {
                        effectIndex	= Index;
                    }
                }
                dictionary.Add("Effects", effectIndex);

                // The owner comes from the skill itself (m_Unit), not from the targets, so an
                // effect cast on enemies is still saved under its caster.
                var unit		= skill.m_Unit;
                if(unit is CAllyUnit)
                {
                    var index	= CUnitManager.m_Instance.m_AllyUnits.IndexOf(unit);
                    dictionary.Add("CAllyUnit", index);
                }
                else if(unit is CEnemyUnit)
                {
                    var enemy	= unit as CEnemyUnit;
                    dictionary.Add("CEnemyUnit", enemy.m_UniqueID);
                }

                if(skill is CActiveSkillParam)
                {
                    var index	= 0;
                    // For an ally, IndexOf gives -1 when the skill is absent. The enemy scan
                    // instead compares each wrapper's m_SkillParam and keeps 0 when nothing
                    // matches.
                    if(unit.m_Param is CAllyParam)
                    {
                        index	= (unit.m_Param as CAllyParam).m_ActiveSkill.IndexOf(skill as CActiveSkillParam);
                    }
                    else if(unit.m_Param is CEnemyParam)
                    {
                        foreach (var (Value, Index) in (unit.m_Param as CEnemyParam).m_ActiveSkill.Select((Value, Index) => (Value, Index)))
                        {
                            if( Value.m_SkillParam	== skill )
                            {
                                index	= Index;
                                break;
                            }
                        }
                    }
                    dictionary.Add("CActiveSkill", index);
                }
                else if(skill is CSupportSkillParam)
                {
                    var index	= 0;
                    if(unit.m_Param is CAllyParam)
                    {
                        index	= (unit.m_Param as CAllyParam).m_SupportSkill.IndexOf(skill as CSupportSkillParam);
                    }
                    else if(unit.m_Param is CEnemyParam)
                    {
                        foreach (var (Value, Index) in (unit.m_Param as CEnemyParam).m_SupportSkill.Select((Value, Index) => (Value, Index)))
                        {
                            if( Value.m_SkillParam	== skill )
                            {
                                index	= Index;
                                break;
                            }
                        }
                    }
                    dictionary.Add("CSupportSkill", index);
                }
                else if(skill is CRotationSkillParam)
                {
                    dictionary.Add("CRotationSkill", 0);
                }
                else if(skill is CSpecialSkillParam)
                {
                    dictionary.Add("CSpecialSkill", 0);
                }
                else if(skill is CCombinationSkillParam)
                {
                    var index	= (unit.m_Param as CAllyParam).m_CombinationSkill.IndexOf(skill as CCombinationSkillParam);
                    dictionary.Add("CCombinationSkill", index);
                }
                else if(skill is CPassiveSkillParam)
                {
                    // A passive is looked for in the unit's own list first. Only when that gives
                    // -1 is it taken from the fragment list and saved under "CFragmentSkill",
                    // which SetData reads from m_FragmentParam.
                    var index	= unit.m_Param.m_PassiveSkill.IndexOf(skill as CPassiveSkillParam);
                    if(index < 0)
                    {
                        index	= unit.m_FragmentParam.m_PassiveSkill.IndexOf(skill as CPassiveSkillParam);
                        dictionary.Add("CFragmentSkill", index);
                    }
                    else
                    {
                        dictionary.Add("CPassiveSkill", index);
                    }
                }

                dictionary.Add("DelayTurn", item.m_DelayTurn);

                var array	= new List<object>();
                // Targets are written with the same ally-index or enemy-ID keys that SetData uses
                // to resolve them.
                foreach(var target_item in item.m_Targets)
                {
                    var target_dictionary	= new Dictionary<string, object>();

                    if(target_item is CAllyUnit)
                    {
                        var index	= CUnitManager.m_Instance.m_AllyUnits.IndexOf(target_item);
                        target_dictionary.Add("CAllyUnit", index);
                    }
                    else if(target_item is CEnemyUnit)
                    {
                        var enemy	= target_item as CEnemyUnit;
                        target_dictionary.Add("CEnemyUnit", enemy.m_UniqueID);
                    }
                    
                    array.Add(target_dictionary);
                }

                dictionary.Add("Target", array);

                list.Add(dictionary);
            }

            return list;
        }

        /// <summary>
        /// Queues an effect that fires once Update has been called i_DelayTurn times. AddRange
        /// copies the target references into a new list that belongs to this entry.
        /// </summary>
        public	void	Add(CSkillEffect i_SkillEffect, int i_DelayTurn, List<AbstractUnit> i_Targets)
        {
            var context = new DelaySkillContext()
                                            {
                                                m_SkillEffect   = i_SkillEffect,
                                                m_DelayTurn     = i_DelayTurn,
                                                m_Targets       = new List<AbstractUnit>(),
                                            };
            context.m_Targets.AddRange(i_Targets);
            m_List.Add(context);
        }

        /// <summary>
        /// Coroutine run once per turn. It applies the effects that are due, showing their popups
        /// and effects one entry at a time, then removes those entries and runs
        /// CPassiveSkill.Update.
        /// </summary>
        public	IEnumerator	Update()
        {
            // When the queue is empty it returns before CPassiveSkill.Update, so that call happens
            // only on turns with pending entries.
            if(m_List.Count == 0)
            {
                yield break;
            }

            // Fired entries are gathered and removed after the loop, so indices stay valid while
            // the loop yields and walks the list.
            var	delete_list		= new List<DelaySkillContext>();

            // Count is read on every pass, so an entry appended while the coroutine waits is
            // reached in this same loop and counted down.
            for (int i = 0; i < m_List.Count; i++)
            {
                // The count drops before the test. An entry added with 2 goes to 1 on the first
                // Update and fires on the second, while 1, 0 or a negative value fires on the
                // first Update.
                m_List[i].m_DelayTurn--;

                if(m_List[i].m_DelayTurn <= 0)
                {
                    var		act_status_eff		= new List<CStatusEffect>();

                    CStatusEffect	status_eff	= null;
                    var	status_eff_list	= new List<CStatusEffect>();

                    foreach(var target in m_List[i].m_Targets)
                    {
                        // Applies the effect to one target. status_eff_list is shared across all
                        // targets of this entry, and status_eff receives the status effect that
                        // was applied, if there was one.
                        var retult	= m_List[i].m_SkillEffect.ApplySkillEffectDelay(out status_eff, status_eff_list, false, target, CSkillEffect.AddParam.Normal, true);

                        // A status effect that was applied gets its own popup. With no status
                        // effect, only NoEffect, Miss and Resist produce a result popup, and both
                        // kinds of popup are shown only when the skill's m_bShowPopup is set.
                        if(status_eff	!= null)
                        {
                            if(m_List[i].m_SkillEffect.m_SkillParam.m_bShowPopup	== true)
                            {
                                target.AddStatusEffectPopup(status_eff);
                            }
                        }
                        else if(retult == CSkillEffect.AddResult.NoEffect || retult == CSkillEffect.AddResult.Miss || retult == CSkillEffect.AddResult.Resist)
                        {
                            if(m_List[i].m_SkillEffect.m_SkillParam.m_bShowPopup	== true)
                            {
                                target.AddStatusEffectPopup(new CStatusEffect(retult));
                            }
                        }

                        // エフェクト表示
                        var scale	= new UnityEngine.Vector3(target.m_SkeletonAnimation.skeleton.ScaleX, UnityEngine.Mathf.Abs(target.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);
                        var rota	= new UnityEngine.Vector3(0.0f, 0.0f, 0.0f);
                        // The scale built above keeps the skeleton's X sign, so the effect faces
                        // the same way as the unit, and forces Y to be positive. The effect is
                        // attached to the "root" bone and plays at battle speed.
                        PlayEffect(target, m_List[i].m_SkillEffect.m_EffectName, "root", scale, rota, CBattle.m_BtlSpeed, "BattleUnit");

                        // SE再生
                        Game.CSound.PlaySE(m_List[i].m_SkillEffect.m_SeName, false);
                    }

                    // Holds the coroutine while any target of this entry still reports a
                    // status-effect popup, so the next entry's results do not overlap this one's.
                    yield return new UnityEngine.WaitWhile(() =>
                    {
                        foreach (var target in m_List[i].m_Targets)
                        {
                            if (target.IsStatusEffectPopup() == true)
                            {
                                return true;
                            }
                        }

                        return false;
                    });

                    foreach(var item in act_status_eff)
                    {
                        item.AddActCount();
                    }

                    // The entry is queued for removal only after its popups have finished.
                    delete_list.Add(m_List[i]);
                }
            }

            foreach(var item in delete_list)
            {
                m_List.Remove(item);
            }
            
            CPassiveSkill.Update();
        }

        /// <summary>
        /// Plays a hit effect on a unit. Enemy units always get it. An ally gets it only if it sits
        /// at the center slot or one of the two slots after it, counted in m_AllyUnits with
        /// wrap-around at 7. Otherwise null is returned and nothing plays.
        /// </summary>
        private	UnityEngine.GameObject	PlayEffect(AbstractUnit i_Unit, string i_EffName, string i_BoneName, UnityEngine.Vector3 i_Scale, UnityEngine.Vector3 i_Rotation, float i_Speed, string i_LayerName)
        {
            if(i_Unit is CAllyUnit)
            {
                var center_index	= Battle.CBattle.m_Instance.GetBtlUiRotationPanelGroup().GetCenterStartUnit();
                // For example, a center of 5 gives slots 6 and 0, so only entries at indices below
                // 7 of m_AllyUnits are read.
                var left_1			= (center_index + 1) % 7;
                var left_2			= (center_index + 2) % 7;

                var list			= Unit.CUnitManager.m_Instance.m_AllyUnits;
                if( list[center_index] != i_Unit && list[left_1] != i_Unit && list[left_2] != i_Unit)
                {
                    return	null;
                }
            }

            return i_Unit.PlayEffect(i_EffName, i_BoneName, i_Scale, i_Rotation, i_Speed, i_LayerName);
        }
    }
}
