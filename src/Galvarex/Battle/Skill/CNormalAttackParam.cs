/*
 * The parameter for a unit's normal attack. It is built from one candidate ID with level 0, no use
 * cap, and charge and cool times that always reset to 0, so it is never gated by them.
 * SetNormalAttackParam adds a single effect and fills in the attack category, range, motion, hit
 * effect, timeline and hit sound from ally or enemy normal-attack master data. Allies also take
 * their SP base value and sphere from heroine or character data. SetSkillData later lets the
 * attack borrow another skill's SP values and a scaled copy of its effect.
 */
using Galvarex.Unit;
using Galvarex.MD;
using static Galvarex.Battle.BattleDefine;

namespace Galvarex.Battle.Skill
{
    public class CNormalAttackParam : AbstractSkillParam
    {
        public CNormalAttackParam(string i_ID, AbstractUnit i_Unit) :
            base(new string[] { i_ID }, "", i_Unit, 0, new int[1], Game.CGameVoice.Category.normal_attack, false)
        {
            m_UsedLimit     = 0;

            SetNormalAttackParam();
        }

        public override string GetLogName()
        {
            var paramID = m_Unit.m_Param.GetParamID();
            return  "【" + (m_bSpecialSkill == true ? "必殺技" : "通常攻撃") + "】["+paramID+":"+ m_Unit.m_Param.GetName() + ":" + m_Name + "]";
        }
        public override string GetLogActivation()
        {
            var paramID = m_Unit.m_Param.GetParamID();
            return  "【" + (m_bSpecialSkill == true ? "必殺技" : "通常攻撃") + "】["+paramID+":"+ m_Unit.m_Param.GetName() + ":" + m_Name + "] 開始";
        }

        public override void SetChargeTime()
        {
            m_ChargeTime    = 0;
        }

        public override void SetCoolTime()
        {
            m_CoolTime      = 0;
        }

        /// <summary>
        /// Defaults are set before the lookup, so a missing master-data row still leaves one effect
        /// with an empty name and the animation "atk_a".
        /// </summary>
        public void SetNormalAttackParam()
        {
            var skill_effect    = new CSkillEffect(this);

            m_Effects.Add(new EffectContext()
            {
                m_SkillEffect   = skill_effect,
                m_EffectName    = "",
            });
            
            m_AnimationName     = "atk_a";

            if(m_Unit is CAllyUnit)
            {
                // The lookup uses the first candidate ID, which is the i_ID passed to the
                // constructor.
                DCharacterNormalAttackData data = DCharacterNormalAttack.GetData(m_Candidate[0].m_ID);

                if (data != null)
                {
                    // DEPEND takes the owning unit's own attack category. A category string that
                    // matches none of the constants leaves m_Category unchanged.
                    if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_DEPEND)
                    {
                        m_Category	= m_Unit.m_Param.m_AtkCategory;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_PHYSICAL)
                    {
                        m_Category	= AtkCategory.Physical;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_SPECIAL)
                    {
                        m_Category	= AtkCategory.Special;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_MULTIPLE)
                    {
                        m_Category	= AtkCategory.Multiple;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_NONE)
                    {
                        m_Category	= AtkCategory.None;
                    }
                    
                    // Only the long and flying-long ranges set m_bRanged. Nothing here sets it
                    // back to false.
                    if( data.m_sAtkRange == DCharacterDefine.ATK_RANGE_LONG || 
                        data.m_sAtkRange == DCharacterDefine.ATK_RANGE_FLY_LONG)
                    {
                        m_bRanged	= true;
                    }
                
                    // An empty motion string falls back to "atk_a". The hit sound goes on the
                    // single effect, not on the parameter.
                    m_AnimationName     = data.m_sMotion  == "" ? "atk_a" : data.m_sMotion;
                    m_TgtEffectName     = data.m_sHitEff;
                    m_ActEffectName     = data.m_sTimeline;
                    skill_effect.m_SeName= data.m_sHitSe;
                }

                // An m_Heroine value of 1 reads SP base and sphere from heroine data, and any
                // other value reads them from character data. If the row is missing, the values
                // are left as they were.
                if( (m_Unit.m_Param as CAllyParam).m_Heroine == 1 )
                {
                    DHeroineData hero = DHeroine.GetData(m_Unit.m_BaseID);
                    if(hero != null)
                    {
                        m_SpBaseValue   = hero.m_fSpBasicVal;
                        m_Sphere        = hero.m_iSphBasicVal;
                    }
                }
                else
                {
                    DCharacterData chara = DCharacter.GetData(m_Unit.m_BaseID);
                    if(chara != null)
                    {
                        m_SpBaseValue   = chara.m_fSpBasicVal;
                        m_Sphere        = chara.m_iSphBasicVal;
                    }
                }
            }
            else if(m_Unit is CEnemyUnit)
            {
                // The enemy branch mirrors the ally one but sets no SP base value or sphere.
                DEnemyNormalAttackData data = DEnemyNormalAttack.GetData(m_Candidate[0].m_ID);

                if (data != null)
                {
                    if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_DEPEND)
                    {
                        m_Category = m_Unit.m_Param.m_AtkCategory;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_PHYSICAL)
                    {
                        m_Category	= AtkCategory.Physical;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_SPECIAL)
                    {
                        m_Category	= AtkCategory.Special;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_MULTIPLE)
                    {
                        m_Category	= AtkCategory.Multiple;
                    }
                    else if(data.m_sAtkCategory	== Galvarex.MD.DSkillDefine.DMG_CATEGORY_NONE)
                    {
                        m_Category	= AtkCategory.None;
                    }

                    if( data.m_sAtkRange == DCharacterDefine.ATK_RANGE_LONG || 
                        data.m_sAtkRange == DCharacterDefine.ATK_RANGE_FLY_LONG)
                    {
                        m_bRanged	= true;
                    }
                    m_AnimationName	= data.m_sMotion == "" ? "atk_a" : data.m_sMotion;
                    m_TgtEffectName = data.m_sHitEff;
                    m_ActEffectName = data.m_sTimeline;
                    skill_effect.m_SeName = data.m_sHitSe;
                }
            }
        }

        /// <summary>
        /// Copies the other skill's SP base value and sphere, then replaces the parameters of the
        /// first effect with i_Effect's, passing 1/i_Count as the factor. For example, an i_Count
        /// of 4 passes 0.25.
        /// </summary>
        public void SetSkillData(AbstractSkillParam i_SkillParam, CSkillEffect i_Effect, int i_Count)
        {
            m_SpBaseValue   = i_SkillParam.m_SpBaseValue;
            m_Sphere        = i_SkillParam.m_Sphere;
            m_Effects[0].m_SkillEffect.ReplaceParam(i_Effect, 1.0f / i_Count);
        }
    }
}
