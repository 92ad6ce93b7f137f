/*
 * Holds the runtime state of one battle skill: its candidate IDs, effect chain, display and
 * presentation names, SP values and a two-phase recast. Derived types load their data by calling
 * one of the Set...SkillParam loaders. Each loader resolves a DSkillSettingData record, following
 * the overwrite chain when the ally is flagged for level-1 skills, and hands it to SetSkillData,
 * which builds the effects and copies the values. In battle the charge time counts down before the
 * first use and the cool time after it. AddUsedCount switches phases and halts both countdowns,
 * and CanUse combines unit status, SP and these counters. SetTarget, ResettingSingleTarget and
 * InitHitNum each walk every effect together with its chain of children.
 */
using System.Collections.Generic;
using UnityEngine;
using Galvarex.MD;
using Galvarex.Game;
using static Galvarex.Game.CCharacters;
using Galvarex.Unit;
/// <summary>
/// スキルパラメーター
/// </summary>
namespace Galvarex.Battle.Skill
{
    /// <summary>
    /// スキルパラメーターの基底クラス
    /// </summary>
	public abstract class AbstractSkillParam
	{
        public CGameVoice.Category m_PlayVoiceCategory { get; private set; } = CGameVoice.Category.etc;
        /// <summary>
        /// Pairs one root skill effect with the animation name from the same data row; SetSkillData
        /// builds one entry per non-empty effect ID.
        /// </summary>
        public struct EffectContext
        {
            public CSkillEffect m_SkillEffect;
            public string m_EffectName;
        }
        /// <summary>
        /// SetSkillData appends to this list and nothing in this class clears it, so loading data
        /// twice keeps both sets of entries.
        /// </summary>
        public List<EffectContext> m_Effects { get; set; } = new List<EffectContext>();
        /// <summary>
        /// One entry is created per ID passed to the constructor. The loaders read only index 0,
        /// and its m_Enhanced is the number of overwrite steps followed when m_bInitialParam is
        /// set.
        /// </summary>
        public class CSkillCandidate
        {
            public string    m_ID;
            public int       m_Enhanced;
        }
        public CSkillCandidate [] m_Candidate { get; protected set; }
        public string m_Name { get; protected set; } = "";
        public string m_NameRuby { get; private set; } = "";
        public string m_Explain { get; private set; } = "";
        public string m_Icon { get; private set; } = "";
        public int m_LimitBreak;
		public string m_GroupID { get; protected set; }
		/// <summary>
		/// May be null; CanUse, SetSkillData and CheckAnimation each test for null before touching
		/// the unit.
		/// </summary>
		public AbstractUnit m_Unit { get; private set; }
		public float m_Probability { get; private set; } = 1f;
        /// <summary>
        /// SetSkillData normalises this to a "type_..." string or to the unit's own type ID.
        /// </summary>
        public string m_TypeID { get; private set; } = "";
        public int m_Level { get; protected set; }
        /// <summary>
        /// Every loader copies this from the ally's m_bSkillLv1 flag. When it is true, the loader
        /// starts from the level group's first entry instead of the candidate ID.
        /// </summary>
        public bool m_bInitialParam { get; protected set; }
        /// <summary>
        /// Counts down before the first use; GetCoolTime reports it while m_UsedCount is 0.
        /// </summary>
        public int m_ChargeTime { get; set; }
		/// <summary>
		/// Counts down after the first use; every AddUsedCount refills it to m_CoolTimeMax.
		/// </summary>
		public int m_CoolTime { get; set; }
        /// <summary>
        /// Upper bound used by AddCT, loaded from the data's m_iChargeTime.
        /// </summary>
        public int m_ChargeTimeMax { get; protected set; }
        public int m_CoolTimeMax { get; protected set; }
        /// <summary>
        /// SetSkillData sets this to GetCoolTime right after loading, which is the full charge time
        /// while the skill has not been used.
        /// </summary>
        public int m_PreCT { get; set; }
        public bool m_bHealCT { get; set; }                     // CTを減らすか減らさないか
        public int m_UsedLimit { get; protected set; }          // 発動回数の上限値（0は無制限）
        public int m_UsedCount { get; set; }                    // 発動回数

		public float m_Critical { get; protected set; }				// クリティカル値

        // 必殺技用情報
        public int m_ConsumeSp { get; private set; }            // 消費SP値
        public int m_MaxSp { get; private set; }                // 必殺技・A必殺技の保有SP値
        /// <summary>
        /// Starts as Physical from the constructor and keeps that value if the data's category
        /// string matches none of the known constants.
        /// </summary>
        public BattleDefine.AtkCategory m_Category { get; protected set; }
        public float m_SpBaseValue { get; protected set; }
        /// <summary>
        /// The constructor default of 100 is replaced by the data's m_iSphereAcqBaseVal in
        /// SetSkillData.
        /// </summary>
        public int m_Sphere { get; protected set; }
        public string m_BgmName { get; private set; } = "";
        public bool m_bShowPopup { get; private set; }

        // 演出用
        public bool m_bRanged { get; protected set; }                    // true=遠距離
        /// <summary>
        /// The constructor default "atk_a" is replaced from the rebuild row, and CheckAnimation may
        /// then replace it with the unit's fallback name.
        /// </summary>
        public string m_AnimationName { get; protected set; } = "";
        public string m_SelfEffectName { get; protected set; } = "";
        public string m_ActEffectName { get; protected set; } = "";
        public string m_TgtEffectName { get; protected set; } = "";
        /// <summary>
        /// Caches chosen targets keyed by DSkillDefine single-target constants;
        /// ResettingSingleTarget drops the entries whose unit has died.
        /// </summary>
        public Dictionary<string, AbstractUnit> m_TmpSingleTarget = new Dictionary<string, AbstractUnit>();

        /// <summary>
        /// Decides which status checks CanUse applies to active skills and which label the
        /// active-skill log strings use.
        /// </summary>
        public bool m_bSpecialSkill { get; set; }

        public CKillerTrigger m_KillerTrigger { get; set; }

        public abstract string GetLogName();
        public abstract string GetLogActivation();
        /// <summary>
        /// The base constructor calls these before any data is loaded, so at that point both
        /// maximum values are still 0.
        /// </summary>
        public abstract void SetChargeTime();
        public abstract void SetCoolTime();

		// コンストラクタ
		public AbstractSkillParam( string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, CGameVoice.Category i_VoiceCategory, bool i_bSpecial )
		{
            // i_Enhanced must have at least as many elements as i_ID, because each candidate reads
            // the same index from both arrays.
            m_Candidate = new CSkillCandidate[i_ID.Length];
            for( int Lop = 0 ; Lop < m_Candidate.Length ; ++ Lop )
            {
                m_Candidate[Lop] = new CSkillCandidate();
                m_Candidate[Lop].m_ID = i_ID[Lop];
                m_Candidate[Lop].m_Enhanced = i_Enhanced[Lop];
            }

			m_GroupID = i_GroupID;
			m_Unit = i_Unit;
            // Levels of 0 or below become 1; for example -3 gives 1 and 4 stays 4.
            m_Level = ( i_Level > 0 ) ? i_Level : 1;
            m_bSpecialSkill = i_bSpecial;

            // Both countdowns run only while m_bHealCT is true.
            m_bHealCT = true;
            m_UsedCount = 0;
            // These are virtual calls into the derived class, made before the derived constructor
            // body has run.
            SetChargeTime();
            SetCoolTime();

            // スキルデータから、書き換える
            m_Category = BattleDefine.AtkCategory.Physical;
            m_Sphere = 100;
            m_AnimationName = "atk_a";
            m_PlayVoiceCategory = i_VoiceCategory;
        }

        /// <summary>
        /// Lowers the charge time by one per call, but only while there are no uses yet and
        /// m_bHealCT is true, and it stops at 0. For example, 1 becomes 0 and a further call leaves
        /// 0.
        /// </summary>
        public virtual void UpdateChargeTime()
        {
            if (m_UsedCount != 0) { return; }
            if (!(m_bHealCT))
            {
                return;
            }

            --m_ChargeTime;
            if (m_ChargeTime < 0)
            {
                m_ChargeTime = 0;
            }
        }
        /// <summary>
        /// Counterpart for the phase after the first use: lowers the cool time by one per call
        /// while m_bHealCT is true, stopping at 0.
        /// </summary>
        public virtual void UpdateCoolTime()
        {
            if (m_UsedCount < 1) { return; }
            if (!(m_bHealCT))
            {
                return;
            }

            --m_CoolTime;
            if (m_CoolTime < 0) { m_CoolTime = 0; }
        }

        /// <summary>
        /// Adds a signed amount to the counter of the current phase and clamps it into 0..max. It
        /// is not gated by m_bHealCT. For example, cool time 3 with max 5 plus 4 gives 5, and minus
        /// 10 gives 0.
        /// </summary>
        public void AddCT( int i_Val )
        {
            if( m_UsedCount < 1 )
            {
                m_ChargeTime += i_Val;
                if( m_ChargeTime < 0 )
                {
                    m_ChargeTime = 0;
                }
                if( m_ChargeTime > m_ChargeTimeMax )
                {
                    m_ChargeTime = m_ChargeTimeMax;
                }
            }
            else
            {
                m_CoolTime += i_Val;
                if( m_CoolTime < 0 )
                {
                    m_CoolTime = 0;
                }
                if( m_CoolTime > m_CoolTimeMax )
                {
                    m_CoolTime = m_CoolTimeMax;
                }
            }
        }

        /// <summary>
        /// Returns the counter of the current phase, so callers see one recast value whether or not
        /// the skill has been used.
        /// </summary>
        public int GetCoolTime()
        {
            return ( m_UsedCount == 0 ) ? m_ChargeTime : m_CoolTime;
        }

        public int GetCoolTimeMax()
        {
            return ( m_UsedCount == 0 ) ? m_ChargeTimeMax : m_CoolTimeMax;
        }

        /// <summary>
        /// Starts or restarts the cool phase: the cool time refills to its maximum and m_bHealCT is
        /// cleared. Both Update methods then return early until m_bHealCT is set true again.
        /// </summary>
        public void AddUsedCount()
        {
            ++m_UsedCount;
            SetCoolTime();
            m_bHealCT = false;
        }

        /// <summary>
        /// The checks run in order: unit-side blockers, then the use limit, then the recast counter
        /// of the current phase, which must be exactly 0. The unit-side blockers are an
        /// unselectable unit, status states matched to the skill's runtime type and
        /// m_bSpecialSkill, and an SP shortfall for ally parameters.
        /// </summary>
        public virtual bool CanUse()
        {
            if (m_Unit != null)
            {
                if (m_Unit.IsActUnselectable())
                {
                    return false;
                }

                if ((this is CHeroSkillParam) && m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_148"))
                {
                    return false;
                }

                if ((this is CActiveSkillParam) && (!m_bSpecialSkill) && m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_99"))
                {
                    return false;
                }

                if ((this is CActiveSkillParam) && (!m_bSpecialSkill) && m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_99"))
                {
                    return false;
                }
                if ((this is CSupportSkillParam) && (!m_bSpecialSkill) && m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_99"))
                {
                    return false;
                }
                // The special-skill block applies both to CSpecialSkillParam objects and to active
                // skills flagged as special.
                if ((((this is CActiveSkillParam) && m_bSpecialSkill) || (this is CSpecialSkillParam)) && m_Unit.m_StatusEffectMgr.IsActInterceptState("abnml_92"))
                {
                    return false;
                }

                CAllyParam ally = m_Unit.m_Param as CAllyParam;
                // Available SP is the current value plus the temporary addition. With m_ConsumeSp
                // of 0, which SetSkillData gives non-special skills, this test blocks only if that
                // sum is negative.
                if (ally != null && m_ConsumeSp > ally.m_Sp + ally.m_SpAdditionalTmp) { return false; }
            }

            // A limit of 0 means unlimited; otherwise, with a limit of 2, for example, the skill
            // is refused once m_UsedCount reaches 2.
            if ((m_UsedLimit == 0) || (m_UsedCount < m_UsedLimit))
            {
                if (((m_UsedCount == 0) && (m_ChargeTime == 0)) || ((m_UsedCount > 0) && (m_CoolTime == 0)))
                {
                    return true;
                }
            }

			return false;
		}

        /// <summary>
        /// With m_bInitialParam, starts from the first entry of the active level group for
        /// m_GroupID and follows m_sOverWriteID m_Enhanced times, restarting from that first entry
        /// whenever a link resolves to nothing. For example, with 3 steps and a chain A to B to
        /// missing, the steps give B, then A, then B again.
        /// </summary>
        public void SetActiveSkillParam()
        {
            DSkillSettingData skillData = null;
            // Only an ally unit with a non-null inner unit updates m_bInitialParam; otherwise the
            // value already held is kept.
            if (m_Unit is CAllyUnit) 
            {
                var ally = m_Unit as CAllyUnit;
                if (ally.m_Unit != null)
                 {
                    m_bInitialParam = ally.m_Unit.m_bSkillLv1;
                }
            }
            if (m_bInitialParam)
            {
                var active = DSkillActiveLevelGroup.GetData( m_GroupID );
                skillData = DSkillSetting.GetData( active.m_Lv [ 0 ].m_sID );
                for( int Lop = 0 ; Lop < m_Candidate [ 0 ].m_Enhanced ; ++Lop )
                {
                    skillData = DSkillSetting.GetData( skillData.m_sOverWriteID );
                    if( skillData == null )
                    {
                        skillData = DSkillSetting.GetData( active.m_Lv[ 0 ].m_sID );
                    }
                }
            }
            else
            {
                // Without the flag, the first candidate's ID is used directly.
                skillData = DSkillSetting.GetData( m_Candidate [ 0 ].m_ID );
            }
            // MDがない場合、超回ととかがMD一覧に入ってないので、整合性とるまでのフォロー処理
            if (skillData == null)
            {
                // The fallback also rewrites the first candidate's ID, so later reads of
                // m_Candidate[0] see the fixed ID instead of the requested one.
                m_Candidate[0].m_ID = "rot_tohka01_lv01";
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }
            SetSkillData(skillData);
        }
        /// <summary>
        /// Same resolution as SetActiveSkillParam, also starting from the active level group.
        /// </summary>
        public void SetSupportSkillParam()
        {
            DSkillSettingData skillData = null;
            if (m_Unit is CAllyUnit)
            {
                var ally = m_Unit as CAllyUnit;
                if (ally.m_Unit != null)
                {
                    m_bInitialParam = ally.m_Unit.m_bSkillLv1;
                }
            }
            if (m_bInitialParam)
            {
                var active = DSkillActiveLevelGroup.GetData(m_GroupID);
                skillData = DSkillSetting.GetData(active.m_Lv[0].m_sID);
                for (int Lop = 0; Lop < m_Candidate[0].m_Enhanced; ++Lop)
                {
                    skillData = DSkillSetting.GetData(skillData.m_sOverWriteID);
                    if (skillData == null)
                    {
                        skillData = DSkillSetting.GetData(active.m_Lv[0].m_sID);
                    }
                }
            }
            else
            {
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }

            // MDがない場合、超回ととかがMD一覧に入ってないので、整合性とるまでのフォロー処理
            if (skillData == null)
            {
                m_Candidate[0].m_ID = "rot_tohka01_lv01";
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }

            SetSkillData(skillData);
        }

        /// <summary>
        /// Same resolution using the rotation level group. When i_Dummy is set, the display name is
        /// replaced after loading, overwriting the name from the data.
        /// </summary>
        public void SetRotationSkillParam(bool i_Dummy)
        {
            DSkillSettingData skillData = null;
            if (m_Unit is CAllyUnit) 
            {
                var ally = m_Unit as CAllyUnit;
                if (ally.m_Unit != null)
                 {
                    m_bInitialParam = ally.m_Unit.m_bSkillLv1;
                }
            }
            if( m_bInitialParam )
            {
                var rotation = DSkillRotationLevelGroup.GetData( m_GroupID );
                skillData = DSkillSetting.GetData( rotation.m_Lv [ 0 ].m_sID );
                for( int Lop = 0 ; Lop < m_Candidate [ 0 ].m_Enhanced ; ++Lop )
                {
                    skillData = DSkillSetting.GetData( skillData.m_sOverWriteID );
                    if( skillData == null )
                    {
                        skillData = DSkillSetting.GetData( rotation.m_Lv[ 0 ].m_sID );
                    }
                }
            }
            else
            {
                skillData = DSkillSetting.GetData( m_Candidate [ 0 ].m_ID );
            }
            
            // MDがない場合、超回ととかがMD一覧に入ってないので、整合性とるまでのフォロー処理
            if (skillData == null) 
            {
                m_Candidate[0].m_ID = "rot_tohka01_lv01";
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }
            SetSkillData( skillData );

            if (i_Dummy)
            {
                m_Name = "ダミースキル";
            }
        }

        /// <summary>
        /// Same resolution using the special level group, with the same dummy-name replacement.
        /// </summary>
        public void SetSpecialSkillParam(bool i_Dummy)
        {
            DSkillSettingData skillData = null;
            if (m_Unit is CAllyUnit) 
            {
                var ally = m_Unit as CAllyUnit;
                if (ally.m_Unit != null)
                 {
                    m_bInitialParam = ally.m_Unit.m_bSkillLv1;
                }
            }
            if( m_bInitialParam )
            {
                var special = DSkillSpecialLevelGroup.GetData( m_GroupID );
                skillData = DSkillSetting.GetData( special.m_Lv [ 0 ].m_sID );
                for( int Lop = 0 ; Lop < m_Candidate [ 0 ].m_Enhanced ; ++Lop )
                {
                    skillData = DSkillSetting.GetData( skillData.m_sOverWriteID );
                    if( skillData == null )
                    {
                        skillData = DSkillSetting.GetData( special.m_Lv[ 0 ].m_sID );
                    }
                }
            }
            else
            {
                skillData = DSkillSetting.GetData( m_Candidate [ 0 ].m_ID );
            }
            
            // MDがない場合、超回ととかがMD一覧に入ってないので、整合性とるまでのフォロー処理
            if (skillData == null) 
            {
                m_Candidate[0].m_ID = "rot_tohka01_lv01";
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }
            SetSkillData( skillData );

            if (i_Dummy)
            {
                m_Name = "ダミースキル";
            }
        }

        /// <summary>
        /// Copies one data record into this object: builds the effect list, sets the display
        /// strings, fills both recast counters, picks presentation names from the rebuild row, and
        /// normalises type, category, SP cost and use limit.
        /// </summary>
        protected void SetSkillData( DSkillSettingData i_Data )
        {
            // 不変データ再生成
            foreach (var effect in i_Data.m_Effect)
            {
                // Rows with an empty effect ID are skipped, so m_Effects may hold fewer entries
                // than the data has rows.
                if (string.IsNullOrEmpty(effect.m_sID)) { continue; }
                // Each root effect is created with no parent and a reference back to this skill.
                var effect_content = new CSkillEffect(effect.m_sID, this, (CSkillEffect)null);
                EffectContext context = new EffectContext() { m_SkillEffect = effect_content, m_EffectName = effect.m_sAnime };
                m_Effects.Add(context);
            }

            // スキルデータから、書き換える
            m_Name = i_Data.m_sName;
            m_NameRuby = i_Data.m_sNameRuby;
            m_Explain = i_Data.m_sInfo;
            m_Icon = i_Data.m_sIcon;
            // リキャスト設定情報
            m_ChargeTimeMax = i_Data.m_iChargeTime;
            // Both counters start full, so a newly loaded skill must count down its whole charge
            // time before CanUse passes.
            m_ChargeTime = m_ChargeTimeMax;
            m_CoolTimeMax = i_Data.m_iCoolTime;
            m_CoolTime = m_CoolTimeMax;
            m_PreCT = GetCoolTime();

            // スキルゲージ
            m_MaxSp = i_Data.m_iSP;
            
            // An empty rebuild array leaves the constructor defaults for range, effect names and
            // animation.
            if( i_Data.m_Rebuild.Length > 0 )
            {
                CAllyParam ally = ( m_Unit == null ) ? null : m_Unit.m_Param as CAllyParam;
                // The rebuild index comes from the ally parameter and is 0 for enemies or units
                // without parameters; it must be a valid index into m_Rebuild.
                int rebuild = ( ally == null ) ? 0 : ally.m_Rebuild;
                if( i_Data.m_Rebuild[ rebuild ].m_sAtkRange == DCharacterDefine.ATK_RANGE_LONG || i_Data.m_Rebuild[rebuild].m_sAtkRange == DCharacterDefine.ATK_RANGE_FLY_LONG)
                {
                    // Only ever set to true here, so a short-range row does not clear an earlier
                    // true.
                    m_bRanged = true;
                }
                m_SelfEffectName = i_Data.m_Rebuild[rebuild].m_sSelfAni;
                m_ActEffectName = i_Data.m_Rebuild[rebuild].m_sHitAni;
                m_TgtEffectName = i_Data.m_Rebuild[rebuild].m_sTgtAni;
                m_AnimationName = i_Data.m_Rebuild [ rebuild ].m_sMotion;
            }

            m_TypeID = i_Data.m_sType1;
            // A depend value copies the unit's own type ID, and each known constant maps to its
            // "type_..." string. Anything matching none of the comparisons becomes "type_braver".
            if (m_Unit != null && (m_Unit.m_Param != null) && (m_TypeID == DSkillDefine.DMG_TYPE_DEPEND)) {
                m_TypeID = m_Unit.m_Param.m_TypeID;
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_BRAVER) {
                m_TypeID = "type_braver";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_SHOOTER) {
                m_TypeID = "type_shooter";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_PENETRATOR) {
                m_TypeID = "type_penetrator";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_MYSTIC) {
                m_TypeID = "type_mystic";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_STRIDER) {
                m_TypeID = "type_strider";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_CRUSHER) {
                m_TypeID = "type_crusher";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_TRICKSTAR) {
                m_TypeID = "type_trickstar";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_IGNITE) {
                m_TypeID = "type_ignite";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_EXTEND) {
                m_TypeID = "type_extend";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_VARIABLE) {
                m_TypeID = "type_variable";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_REAPER) {
                m_TypeID = "type_reaper";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_TWINKLE) {
                m_TypeID = "type_twinkle";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_PHANTOM) {
                m_TypeID = "type_phantom";
            }
            else if (m_TypeID == DSkillDefine.DMG_TYPE_NEUTRAL) {
                m_TypeID = "type_neutral";
            }
            else
            {
                m_TypeID = "type_braver";
            }

			// ダメージの属性タイプ
			if( i_Data.m_sAtkCategory == DSkillDefine.DMG_CATEGORY_DEPEND )
			{
				// With no unit or parameter, a depend category falls back to Multiple.
				m_Category = ( ( m_Unit == null ) || ( m_Unit.m_Param == null ) ) ? BattleDefine.AtkCategory.Multiple : m_Unit.m_Param.m_AtkCategory;
			}
			else
			if( i_Data.m_sAtkCategory == DSkillDefine.DMG_CATEGORY_PHYSICAL )
			{
				m_Category = BattleDefine.AtkCategory.Physical;
			}
			else
			if( i_Data.m_sAtkCategory == DSkillDefine.DMG_CATEGORY_SPECIAL )
			{
				m_Category = BattleDefine.AtkCategory.Special;
			}
			else
			if( i_Data.m_sAtkCategory == DSkillDefine.DMG_CATEGORY_MULTIPLE )
			{
				m_Category = BattleDefine.AtkCategory.Multiple;
			}
			else
			if( i_Data.m_sAtkCategory == DSkillDefine.DMG_CATEGORY_NONE )
			{
				m_Category = BattleDefine.AtkCategory.None;
			}

			// 効果発動の確率
			m_Probability = i_Data.m_pProb;

            // 消費SP値の決定
            if( this is CSpecialSkillParam )
            {
                // CSpecialSkillParam objects get this fixed cost, which CanUse compares with the
                // ally's SP plus its temporary addition; every other skill type gets 0.
                m_ConsumeSp = 10000;
            }
            else
            {
                m_ConsumeSp = 0;
            }

            // 使用回数の上限設定
            m_UsedLimit = i_Data.m_iUseLimit;
            m_BgmName = i_Data.m_sBgm;
            m_SpBaseValue = i_Data.m_fSpAcqBaseVal;
            // Overwrites the constructor's default of 100.
            m_Sphere = i_Data.m_iSphereAcqBaseVal;
            m_bShowPopup = i_Data.m_bEffDispFlag;
        }

        public void SetCombinationSkillParam()
        {
        }

        /// <summary>
        /// Same resolution using the hero level group.
        /// </summary>
        public void SetHeroSkillParam()
        {
            DSkillSettingData skillData = null;
            if (m_Unit is CAllyUnit) 
            {
                var ally = m_Unit as CAllyUnit;
                if (ally.m_Unit != null)
                 {
                    m_bInitialParam = ally.m_Unit.m_bSkillLv1;
                }
            }
            if (m_bInitialParam)
            {
                var hero = DSkillHeroLevelGroup.GetData(m_GroupID);
                skillData = DSkillSetting.GetData(hero.m_Lv[0].m_sID);
                for (int Lop = 0; Lop < m_Candidate[0].m_Enhanced; ++Lop)
                {
                    skillData = DSkillSetting.GetData(skillData.m_sOverWriteID);
                    if (skillData == null)
                    {
                        skillData = DSkillSetting.GetData(hero.m_Lv[0].m_sID);
                    }
                }
            }
            else
            {
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }

            // MDがない場合、超回ととかがMD一覧に入ってないので、整合性とるまでのフォロー処理
            if (skillData == null)
            {
                m_Candidate[0].m_ID = "rot_tohka01_lv01";
                skillData = DSkillSetting.GetData(m_Candidate[0].m_ID);
            }
            SetSkillData(skillData);
        }

        /// <summary>
        /// 演出用：モーションがなければユニットのノーマルに置き換える
        /// </summary>
        public void CheckAnimation()
        {
            if (m_Unit == null) { return; }
            if (m_Unit is CHeroUnit) { return; }// ヒーローはアニメないよ

            if (!m_Unit.IsExistAnime(m_AnimationName))
            {
                m_AnimationName = AbstractUnit.EXCEPTION_ANIME_NAME;
            }
        }

        /// <summary>
        /// Calls SetTarget on every root effect and each of its children in turn. The do-while
        /// expects a non-null root, which SetSkillData always constructs.
        /// </summary>
        public void SetTarget()
        {
            foreach (var effect in m_Effects)
            {
                CSkillEffect ef = effect.m_SkillEffect;
                do
                {
                    ef.SetTarget();
                    ef = ef.m_Child;
                } while (ef != null);
            }
        }

        /// <summary>
        /// スキルエフェクトのターゲットのリセットを行う
        /// </summary>
        public void ResettingSingleTarget()
        {
            // 単体・全体系ターゲットのリセット
            foreach (var key in new string[] { DSkillDefine.TARGET_SINGLE_FRONT_ALLY, DSkillDefine.TARGET_SINGLE_BACK_ALLY, DSkillDefine.TARGET_SINGLE_PARTY_ALLY, DSkillDefine.TARGET_SINGLE_ENEMY, DSkillDefine.TARGET_SINGLE_CHARA_ENEMY})
            {
                // Missing keys are skipped, so only targets cached under these five keys are
                // examined; entries under other keys stay.
                if (!m_TmpSingleTarget.ContainsKey(key)) { continue; }
                // A cached target is dropped when its parameter reports either dead state.
                if( m_TmpSingleTarget [ key ].m_Param.IsDead() || m_TmpSingleTarget [ key ].m_Param.IsDeadTmp() )
                {
                    // Removing inside this loop does not disturb it, because the loop runs over
                    // the key array, not the dictionary.
                    m_TmpSingleTarget.Remove(key);
                }
            }

            // マルチを含むターゲット判定追加系のリセット
            foreach (var effect in m_Effects)
            {
                CSkillEffect ef = effect.m_SkillEffect;
                do
                {
                    ef.ResettingTarget();
                    ef = ef.m_Child;
                } while (ef != null);
            }
        }

        /// <summary>
        /// Zeroes the hit counter on every root effect and all of its children.
        /// </summary>
        public void InitHitNum()
        {
            foreach (var effect in m_Effects)
            {
                CSkillEffect ef = effect.m_SkillEffect;
                do
                {
                    ef.m_HitNum = 0;
                    ef = ef.m_Child;
                } while (ef != null);
                effect.m_SkillEffect.m_HitNum = 0;
            }
        }
    }
}
