/*
 * Decides whether a killer effect applies to a unit. The constructor loads the master-data setting
 * for the ID, keeping its effect type string and its list of (type, argument) conditions.
 * IsSuccess requires every condition to hold, and each one is checked by _IsKillerTrigger against
 * fields of the unit's m_Param or against its active status effects. The IsEffType methods
 * classify the setting by exact string match. When no setting exists, m_Trigger stays null and
 * m_EffType stays null, so IsSuccess and every IsEffType method return false.
 */
using System.Collections.Generic;
using System.Linq;
using Galvarex.MD;

namespace Galvarex.Battle.Skill
{
    public class CKillerTrigger
    {
        public struct Data
        {
            public string m_Type;
            public string m_Context;
        }

        public string m_ID { get; private set; }

        private string m_EffType{ get; set;} = null;

        /// <summary>
        /// Stored as given at construction, whether or not a setting exists for the ID.
        /// </summary>
        public double m_Value { get; private set; }
        
        /// <summary>
        /// One entry for each condition in the master-data setting, in the same order. It is null
        /// when the ID has no setting.
        /// </summary>
        private List<Data> m_Trigger;

        public CKillerTrigger(string i_ID, double i_Value)
        {
            m_ID    = i_ID;
            m_Value = i_Value;
            // If the ID has no setting, nothing else is loaded, which leaves the trigger inert.
            if(IsExist() == true)
            {
                var data = DSkillKillerEffectSetting.GetData(m_ID);
                m_EffType = data.m_sEffType;

                m_Trigger = new List<Data>(data.m_Cond.Length);
                foreach(var cond in data.m_Cond)
                {
                    var d = new Data();
                    d.m_Context = cond.m_sArg;
                    d.m_Type = cond.m_sType;
                    m_Trigger.Add(d);
                }
            }
        }

        public bool IsExist()
        {
            return DSkillKillerEffectSetting.GetData(m_ID) != null;
        }

        public static bool IsExist(string i_ID)
        {
            return DSkillKillerEffectSetting.GetData(i_ID) != null;
        }

        /// <summary>
        /// The conditions are ANDed, and checking stops at the first one that fails. A trigger with
        /// no setting, or with an empty condition list, never succeeds.
        /// </summary>
        public bool IsSuccess(Unit.AbstractUnit i_Unit)
        {
            if(m_Trigger == null) return false;

            bool is_success = m_Trigger.Count > 0;

            foreach(var target in m_Trigger)
            {
                is_success &= _IsKillerTrigger(target, i_Unit);
                if(!is_success) break;
            }

            return is_success;
        }

        public bool IsEffTypeStatusEffect()
        {
            return m_EffType == "add_eff";
        }

        public bool IsEffTypeAtk()
        {
            return m_EffType == "atk";
        }

        public bool IsEffTypeAntiKiller()
        {
            return m_EffType == "resist";
        }
        public bool IsEffTypeWeak()
        {
            return m_EffType == "weak";
        }

        /// <summary>
        /// Checks one condition against the unit. Most types compare a single m_Param field for
        /// equality with the argument. Types backed by lists ("pec", "align", "role") match if any
        /// element matches and treat a null list as empty. Unknown types, and unknown "abnml_cond"
        /// arguments, give false.
        /// </summary>
        private bool _IsKillerTrigger(Data i_Data, Unit.AbstractUnit i_Unit)
        {
            if(i_Data.m_Type == "rarity")
            {
                return i_Unit.m_Param.m_Rarity == i_Data.m_Context;
            }
            if(i_Data.m_Type == "type")
            {
                return i_Unit.m_Param.m_TypeID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "sex")
            {
                return i_Unit.m_Param.m_SexID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "pec")
            {
                bool result = false;
                var peculiarids = i_Unit.m_Param.m_PeculiarID;
                foreach(var element in peculiarids ?? Enumerable.Empty<string>())
                {
                    if(element == i_Data.m_Context)
                    {
                        result = true;
                        break;
                    }                    
                }
                return result;
            }
            if(i_Data.m_Type == "align")
            {
                bool result = false;
                var aligns = i_Unit.m_Param.m_AlignmentID;
                foreach(var align in aligns ?? Enumerable.Empty<Unit.CCommonParam.Alignment>())
                {
                    // An alignment matches on either its main or its sub ID.
                    if(align.m_MainID == i_Data.m_Context || align.m_SubID == i_Data.m_Context)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            if(i_Data.m_Type == "role")
            {
                bool result = false;
                var roleids = i_Unit.m_Param.m_RoleID;
                foreach(var element in roleids ?? Enumerable.Empty<string>())
                {
                    if(element == i_Data.m_Context)
                    {
                        result = true;
                        break;
                    }                    
                }
                return result;
            }
            if(i_Data.m_Type == "opus_cat")
            {
                return i_Unit.m_Param.m_OpusCategoryID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "aut")
            {
                return i_Unit.m_Param.m_AuthorID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "vo_act")
            {
                // Uses Contains on m_VoiceActorID rather than the equality test the other scalar
                // fields use.
                return i_Unit.m_Param.m_VoiceActorID.Contains(i_Data.m_Context);
            }
            if(i_Data.m_Type == "ill")
            {
                return i_Unit.m_Param.m_IllustratorID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "chara")
            {
                return i_Unit.m_Param.m_BaseID == i_Data.m_Context;
            }
            if(i_Data.m_Type == "chara_kind")
            {
                return i_Unit.m_Param.m_KindID == i_Data.m_Context;
            }
            // Maps each condition name to the status-effect ID or IDs that are checked on the
            // unit's m_StatusEffectMgr.
            if(i_Data.m_Type == "abnml_cond")
            {
                if(i_Data.m_Context == "poison")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_1");
                }
                if(i_Data.m_Context == "burn")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_8");
                }
                if(i_Data.m_Context == "frostbite")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_15");
                }
                if(i_Data.m_Context == "laceration")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_22");
                }
                if(i_Data.m_Context == "curse")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_29");
                }
                if(i_Data.m_Context == "confusion")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_36");
                }
                if(i_Data.m_Context == "stan")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_43");
                }
                if(i_Data.m_Context == "paralysis")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_50");
                }
                if(i_Data.m_Context == "berserk")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_57");
                }
                if(i_Data.m_Context == "charm")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_64");
                }
                if(i_Data.m_Context == "sleep")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_78");
                }
                if(i_Data.m_Context == "mineralization")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_85");
                }
                if(i_Data.m_Context == "seal")
                {
                    // "seal" matches if any of these six IDs is present, while each named seal
                    // variant below checks a single ID.
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_92") 
                    ||     i_Unit.m_StatusEffectMgr.IsExist("abnml_99") 
                    ||     i_Unit.m_StatusEffectMgr.IsExist("abnml_106")
                    ||     i_Unit.m_StatusEffectMgr.IsExist("abnml_113")
                    ||     i_Unit.m_StatusEffectMgr.IsExist("abnml_120")
                    ||     i_Unit.m_StatusEffectMgr.IsExist("abnml_127"); 
                }
                if(i_Data.m_Context == "sp_seal")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_92");
                }
                if(i_Data.m_Context == "as_seal")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_99");
                }
                if(i_Data.m_Context == "rs_seal")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_106");
                }
                if(i_Data.m_Context == "hs_seal")
                {
                    return i_Unit.m_StatusEffectMgr.IsExist("abnml_148"); 
                }
            }

            return false;
        }
    }
}
