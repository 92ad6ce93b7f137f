/*
 * Runs one skill use in battle as a command, in two stages. Initialize computes group centres and
 * calls PreCalc, which rolls activation, resolves every skill effect and its child chain against
 * its targets, and applies HP, SP, death and guts changes to unit parameters at once. PreCalc
 * stores each outcome in m_ActResult and in the battle history. Process later replays those stored
 * results as presentation: it loads effect timelines, moves the actor and camera through Spine
 * events handled by InitEvent and the per-frame m_Event listeners, and calls Hit, which steps
 * through m_ActResult with m_SkillEffectIdx to show damage, popups and SP bars. Leading effects
 * play in BeforeStatusEffect, trailing same-side effects in AfterStatusEffect, and AfterProcess
 * finishes with guts display, deferred callbacks, UI refresh and achievement counters. PreCalc
 * must run before Process; when PreCalc returns early, m_ActResult stays null and Process ends at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelbeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Galvarex.Battle.Skill;
using Galvarex.Battle.Timeline;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;

namespace Galvarex.Battle
{
	public partial class CSkillCommand : AbstractCommand
	{
		/// <summary>
		/// Outcome of one hit on one unit, built in PreCalc or UpdatePreHitPassiveSkill and read
		/// later by Hit, GenerateSP and ActSkillEffect. The long and int amounts start at -1, so
		/// readers test &gt;= 0 to tell an applied value, including zero, from one that never
		/// happened.
		/// </summary>
		public class ActionResult
		{
			public BattleDefine.HitType m_HitType;
			/// <summary>
			/// Copied from the skill's m_bShowPopup; when false, Hit and BeforeStatusEffect skip
			/// the status-effect popups for this result, but damage and heal numbers are still
			/// shown.
			/// </summary>
			public bool m_bShowHitUI = true;
			public bool m_bCritical;
			/// <summary>
			/// Set only for ally attackers, when the target's HP was already 0 before this hit's
			/// damage was subtracted; Hit starts the overkill animation from it and GenerateSP
			/// passes it on to SP and sphere generation.
			/// </summary>
			public bool m_bOverkill;
			/// <summary>
			/// Set by _ApplyHitResult for instant death and by SetDead on a unit's last damaging
			/// result; Hit only plays a unit's death for a result carrying this flag.
			/// </summary>
			public bool m_bDead;
			public bool m_bSmash;
			public bool m_bInstantDeath;
			/// <summary>
			/// Return value of ApplySkillEffect; Hit shows a NoEffect, Miss or Resist popup from it
			/// when no new status effect was recorded.
			/// </summary>
			public CSkillEffect.AddResult m_SkillEffectResult;
			/// <summary>
			/// HP damage shown for this hit; a unit's last damaging result also receives the
			/// positive true damage that is added at the end of PreCalc.
			/// </summary>
			public long m_Damage = -1L;
			/// <summary>
			/// HP the actor drained through effect rcvr_15; Hit shows it as a heal on the actor,
			/// not on the target.
			/// </summary>
			public long m_AbsorbHpValue = -1L;
			/// <summary>
			/// SP change from the SP-damage calculation; for ally receivers it is replaced by what
			/// AddSP returned.
			/// </summary>
			public long m_SPDamage = -1L;
			public long m_Heal = -1L;
			public long m_SPHeal = -1L;
			/// <summary>
			/// SP each ally gains from this hit, as left in the ref argument after AddSP; Hit adds
			/// it to that ally's m_SpUI and animates the SP bar.
			/// </summary>
			public Dictionary<AbstractUnit, int> m_SpGen = new Dictionary<AbstractUnit, int>();
			/// <summary>
			/// Sphere value returned by m_Sphere.Generate for this hit; Hit passes it to
			/// m_Sphere.Pool.
			/// </summary>
			public int m_SphereGen = -1;
			/// <summary>
			/// Used only by the system effect exc_177: holds what m_Sphere.AddValue returned, and
			/// Hit shows it when it is above zero.
			/// </summary>
			public int m_SphereEff = -1;
			/// <summary>
			/// Status effects added by this hit, or one placeholder built from a NoEffect
			/// AddResult; Hit shows them as popups.
			/// </summary>
			public List<CStatusEffect> m_NewStatusEffect = new List<CStatusEffect>();
			/// <summary>
			/// Filled by ApplySkillEffect with the status effects this hit removed.
			/// </summary>
			public List<CStatusEffect> m_LostStatusEffect = new List<CStatusEffect>();
		}

		/// <summary>
		/// Results of one link of an effect chain, as stored in m_ActResult or
		/// m_PreHitPassiveResult.
		/// </summary>
		public class SkillEffectResult
		{
			public CSkillEffect m_SkillEffect;
			/// <summary>
			/// Outer list: continuation passes; middle list: hits up to m_HitMax; dictionary:
			/// target unit to its result. System-target effects key their single result by the
			/// acting unit.
			/// </summary>
			public List<List<Dictionary<AbstractUnit, ActionResult>>> m_Result;
		}

		public const int WaitTimeMelee = 30;
		public const int WaitTimeRanged = 50;

		/// <summary>
		/// Return phase stepped by UpdateAttackEnd: melee attacks go WaitJump then Move, ranged
		/// attacks start at Move.
		/// </summary>
		protected enum SeqAttackEnd
		{
			None,
			WaitJump,
			Move,
		}

		/// <summary>
		/// When set, Hit and Process return immediately for this command.
		/// </summary>
		protected CCombinationSkillSimple	m_Parent;
		protected List<CCombinationSkillSimple> m_Child = new List<CCombinationSkillSimple>();
		/// <summary>
		/// Vector from the actor's home position to its stand-off point. The actor is drawn at
		/// m_Pos + m_PosOffset × m_PosRate, so rate 0 is home and 1 is the attack spot; with an
		/// offset of (10,0,0), rate -2 puts it at (-20,0,0) and rate 3 at (30,0,0).
		/// </summary>
		protected Vector3					m_PosOffset;
		protected string					m_CharacterAnimeName;
		protected bool						m_bRanged;
		/// <summary>
		/// Timeline prefabs loaded by LoadEffectTimeline for the actor, the acting group centre and
		/// the target group centre; DestroyEffect destroys and nulls all three.
		/// </summary>
		protected GameObject				m_SelfEffectTimelineObj = null;
		protected GameObject				m_ActEffectTimelineObj = null;
		protected GameObject				m_TgtEffectTimelineObj = null;
		protected bool						m_SpineAttachedTgtEffect = false; // 対象の自身のモデル、アクティブスキル時のエフェクトを固定
		/// <summary>
		/// Blackout filter loaded in UpdateMotionStart for active and combination skills; destroyed
		/// in DestroyEffect.
		/// </summary>
		protected GameObject				m_BgFillterObj = null;
		private GameObject					m_JumpEffectObj = null;
		/// <summary>
		/// True once the approach sequence is over or not needed. SetMoveOffset sets it for
		/// same-side or targetless skills, which then skip the dash and camera sequence in
		/// UpdateMotionStart.
		/// </summary>
		protected bool						m_bAttackStartEnd;
		/// <summary>
		/// While true, InitEvent drops every Spine event; Attack_start sets it during the approach
		/// and UpdateMotionStart clears it.
		/// </summary>
		public bool							m_bIgnoreEvent;
		/// <summary>
		/// True when an effect timeline has a ViewDamage track; hits then come from timeline
		/// signals, so InitEvent does not add Hit as a listener and CheckHitEvent is skipped.
		/// </summary>
		protected bool						m_bPrecedenceSignalDamage;
		/// <summary>
		/// Index into GetSkillEffects of the link Hit is playing. Hit(int) only acts when its
		/// argument equals this, and it advances when a link's hits end or a link is stepped past.
		/// </summary>
		private int							m_SkillEffectIdx = 0;
		/// <summary>
		/// One entry per resolved chain link, in order. It stays null until PreCalc passes all its
		/// early exits, which callers treat as "skill did not activate".
		/// </summary>
		protected List<SkillEffectResult> m_ActResult = null;
		/// <summary>
		/// Interpolation factor for the actor position (see m_PosOffset); values below 0 lie behind
		/// home, values above 1 lie past the attack spot.
		/// </summary>
		public SelbeDex.CPos1Move			m_PosRate { get; protected set; } = new SelbeDex.CPos1Move();
		/// <summary>
		/// m_JumpTimer, m_CameraTimer and m_EventTimer are 0-to-1 timers started from Spine events
		/// in InitEvent; UpdateMotionStart and UpdateAttackEnd poll them each frame and act when
		/// they reach 1 or stop moving.
		/// </summary>
		public SelbeDex.CPos1Move			m_JumpTimer { get; protected set; } = new SelbeDex.CPos1Move();
		public SelbeDex.CPos1Move			m_CameraTimer { get; protected set; } = new SelbeDex.CPos1Move();
		public SelbeDex.CPos1Move			m_EventTimer { get; protected set; } = new SelbeDex.CPos1Move();
		/// <summary>
		/// Extra wait started by Hit after the last link of a smash sequence; Process keeps waiting
		/// while it moves.
		/// </summary>
		public SelbeDex.CPos1Move			m_WaitDirectionEnd { get; protected set; } = new SelbeDex.CPos1Move();
		/// <summary>
		/// Throttles Hit so that consecutive hits are at least m_HitDuration counter steps apart.
		/// </summary>
		public SelbeDex.CPos1Move		    m_HitWaitCounter { get; protected set; } = new SelbeDex.CPos1Move();
		/// <summary>
		/// Lets the overkill start animation play only once per command.
		/// </summary>
		private bool						m_bShowStartOverkill { get; set; } = true;
		/// <summary>
		/// Timeline signal receivers whose m_Action calls Hit; during a smash sequence Hit nulls
		/// their actions and empties the list so that timing comes from m_HitWaitCounter.
		/// </summary>
		private List<SignalDamage>			m_SignalDamageList = new List<SignalDamage>();
		/// <summary>
		/// Per-target hit timelines, each tagged with an effect index, played when the motion
		/// completes and consulted by Hit to choose between timeline and plain effect.
		/// </summary>
		protected List<HitEffect>			m_HitEffects = new List<HitEffect>();
		/// <summary>
		/// Loose effect objects started by this command; several waits poll them, Pause and Resume
		/// change their speed, and DestroyEffect stops them.
		/// </summary>
		protected List<GameObject>          m_EffectObjs { get; set; } = new List<GameObject>();
		/// <summary>
		/// Per-target object lists passed to m_Sphere.Pool by Hit, kept across all hits of this
		/// command.
		/// </summary>
		protected Dictionary<AbstractUnit, List<GameObject>> m_SphereObjs { get; set; } = new Dictionary<AbstractUnit, List<GameObject>>();
		/// <summary>
		/// First index of a trailing run of effects that target the actor's own side, found by
		/// BeforeStatusEffect. Hit stops before this index and AfterStatusEffect plays from it; -1
		/// means no such run.
		/// </summary>
		private int							m_AfterStatusEffectIdx = -1;
		/// <summary>
		/// Checked by _HitStop before it freezes time.
		/// </summary>
		protected bool						m_bPermitHitStop { get; set; } = true;
		/// <summary>
		/// Results of passive skills resolved in UpdatePreHitPassiveSkill, shown by
		/// BeforeStatusEffect before the main animation.
		/// </summary>
		protected List<SkillEffectResult> m_PreHitPassiveResult = new List<SkillEffectResult>();
		/// <summary>
		/// Every damaging or instant-death result per unit in this command, in order of
		/// application; the last entry receives positive true damage and the dead flag.
		/// </summary>
		protected Dictionary<AbstractUnit, List<ActionResult>> m_LastDamageHit = new Dictionary<AbstractUnit, List<ActionResult>>();
		protected AbstractUnit				m_LastDamageHitUnit;
		/// <summary>
		/// History record of this action; each target's HitContext list runs parallel to its
		/// damaging results and is written to CBattleHistory at the end of PreCalc.
		/// </summary>
		protected CBattleHistory.LogAct		m_LogAct = new CBattleHistory.LogAct();
		/// <summary>
		/// World position of the actor's spine, captured at the end of Initialize; it is the home
		/// point for movement and is restored when Process ends.
		/// </summary>
		public Vector3						m_Pos { get; protected set; }
		/// <summary>
		/// Ground-plane centres of the acting and target groups, set by SetCenterPos and used to
		/// place group-wide effects and to aim the camera.
		/// </summary>
		protected Vector3					m_ActGroupCenterPos { get; set; }
		protected Vector3					m_TgtGroupCenterPos { get; set; }
		protected bool						m_CameraChange { get; set; }
		public AbstractSkillParam			m_SkillParam { get; protected set; }
		/// <summary>
		/// m_HitNum counts the steps Hit has played; Process keeps waiting until it reaches
		/// m_AllEffHitMax, the total PreCalc derives from all effects.
		/// </summary>
		public int							m_HitNum { get; protected set; }
		public int							m_AllEffHitMax { get; protected set; }
		/// <summary>
		/// Sum of m_HitMax over all HP-damage chain links; passed to SP and sphere generation as
		/// the total hit count.
		/// </summary>
		public int							m_HpDmgHitMax { get; set; }
		/// <summary>
		/// Count of markers on ViewDamage timeline tracks, at least 1 after LoadEffectTimeline; Hit
		/// pauses before a resource effect while m_HitNum is below it.
		/// </summary>
		public int							m_ResourceHitMax { get; set; }
		/// <summary>
		/// Counter steps between two Hit calls; 2 by default and raised to 18 during a smash
		/// sequence.
		/// </summary>
		public int							m_HitDuration { get; protected set; }
		/// <summary>
		/// Counts Spine Hit events; only the first one can register Hit as a listener.
		/// </summary>
		protected int						m_HitEventCount { get; set; }
		/// <summary>
		/// Totals of the damage numbers Hit displayed; a total-damage panel is shown only when more
		/// than one hit was displayed.
		/// </summary>
		public long							m_TotalDamage { get; set; }
		public long							m_DamageCount { get; set; }
		/// <summary>
		/// m_bKeepSmash is set when the skill contains effect dir_dmg_14. The battle's smash
		/// trigger is then not reset, every hit target is fed into it, and m_bSmash follows its
		/// success state.
		/// </summary>
		protected bool						m_bSmash { get; set; }
		protected bool						m_bKeepSmash { get; set; }
		protected bool						m_bOverkill { get; set; }
		protected bool						m_bCritical { get; set; }
		/// <summary>
		/// Set by SetMoveOffset when the base target is not on the opposite side, including when no
		/// target was found.
		/// </summary>
		public bool							m_bBuff { get; protected set; }
		/// <summary>
		/// Unit the actor moves toward, chosen by SetBaseTarget; its type decides the stand-off
		/// side and the staging in UpdateMotionStart.
		/// </summary>
		protected AbstractUnit				m_BaseTarget { get; set; }
		public bool							m_bActComplete { get; protected set; }
		/// <summary>
		/// Listeners invoked once per frame by Process's wait loop; the motion phases add and
		/// remove themselves here.
		/// </summary>
		protected UnityEvent				m_Event { get; set; }
		/// <summary>
		/// Invoked once at the end of ActSkillEffect, then emptied.
		/// </summary>
		protected UnityEvent				m_ExecuteSkillEffect { get; set; }
		protected bool						m_bAllAttack { get; set; }
		protected bool						m_bNextAttack { get; set; }
		protected bool						m_bAttackEnd { get; set; }
		protected SeqAttackEnd				m_SeqAttackEnd { get; set; }
		/// <summary>
		/// Per-unit guts and true-damage state for this command, created lazily by
		/// GetTargetContext.
		/// </summary>
		protected Dictionary<AbstractUnit, TargetSkillContext> m_TargetSkillContext = new Dictionary<AbstractUnit, TargetSkillContext>();

		/// <summary>
		/// Keeps the skill parameter and resets per-use state. Before any targeting runs, effects
		/// whose target ID is one of the five listed "any" kinds have their stored random target
		/// cleared.
		/// </summary>
		public CSkillCommand( AbstractSkillParam i_SkillPrm, AbstractUnit i_Unit )
			: base( i_Unit )
		{
			m_SkillParam = i_SkillPrm;
			foreach( var item in m_SkillParam.m_Effects ) 
			{
				if( item.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_ANY_FRONT_ALLY ||
				    item.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_ANY_BACK_ALLY  ||
				    item.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_ANY_PARTY_ALLY ||
				    item.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_ANY_ENEMY		||
					item.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_ANY_CHARA_ENEMY ){
					item.m_SkillEffect.ClearRandomTarget();
				}
			}
			// m_AllEffHitMax starts at 1, m_ResourceHitMax at 0 and m_HitDuration at 2; PreCalc,
			// LoadEffectTimeline and Hit adjust them later.
			m_TotalDamage = 0L;
			m_bBuff = false;
			m_PosRate.Init( 0.0f );
			m_Event = new UnityEvent();
			m_ExecuteSkillEffect = new UnityEvent();
			m_bActComplete = false;
			m_AllEffHitMax = 1;
			m_ResourceHitMax = 0;
			m_HitNum = 0;
			m_HitDuration = 2;
			m_bIgnoreEvent = false;
			m_bPrecedenceSignalDamage = false;
		}
		~CSkillCommand()
		{
		}

		/// <summary>
		/// Works out each side's centre on the ground plane. The ally centre comes from the three
		/// ally slot positions of the battle map, the enemy centre from the live spine positions of
		/// the front enemies. An ally actor or a hero skill gets the ally centre as its own group
		/// and the enemy centre as its target group; an enemy actor gets them the other way round.
		/// </summary>
		protected void SetCenterPos()
		{
		    var allyPositions = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
		    // Indexes slots 0, 1 and 2, so GetAllyPositions must return at least three entries.
		    var centerPos = CUnitManager.GetCenter3Points(
		        new Vector2(allyPositions[0].x, allyPositions[0].z), 
                new Vector2(allyPositions[1].x, allyPositions[1].z), 
                new Vector2(allyPositions[2].x, allyPositions[2].z));

		    if(m_ActUnit is CAllyUnit || m_SkillParam is CHeroSkillParam){
		        m_ActGroupCenterPos = new Vector3(centerPos.x, 0f, centerPos.y);
		    } else if( m_ActUnit is CEnemyUnit ){
		        m_TgtGroupCenterPos = new Vector3(centerPos.x, 0.0f, centerPos.y);
		    }
		    
		    
		    // Collects the current world positions of the front enemy spines; only x and z are
		    // used below.
		    var spinePositions = new Vector3[CUnitManager.m_Instance.m_FrontEnemyUnits.Count];
		    for (int i = 0; i < CUnitManager.m_Instance.m_FrontEnemyUnits.Count; i++)
		    {
		        AbstractUnit unit = CUnitManager.m_Instance.m_FrontEnemyUnits[i];
		        spinePositions[i] = unit.m_Spine.transform.position;
		    }
		    
		    // With no front enemies the target centre becomes the origin and the method returns,
		    // so an enemy actor's m_ActGroupCenterPos keeps its previous value.
		    if (spinePositions.Length == 0)
		    {
		        this.m_TgtGroupCenterPos = new Vector3(0, 0, 0);
		        return;
		    } 
		    
		    // Two, three or four enemies use the matching centre helper; y is always flattened to
		    // 0.
		    switch (spinePositions.Length)
		    {
		        case 2:
		        {
		            centerPos = CUnitManager.GetCenter2Points(new Vector2(spinePositions[0].x, spinePositions[0].z), 
		                new Vector2(spinePositions[1].x, spinePositions[1].z));
		            if(m_ActUnit is CAllyUnit || m_SkillParam is CHeroSkillParam){
		                m_TgtGroupCenterPos = new Vector3(centerPos.x, 0f, centerPos.y);
		            } else if( m_ActUnit is CEnemyUnit ){
		                m_ActGroupCenterPos = new Vector3(centerPos.x, 0.0f, centerPos.y);
		            }
		            break;
		        }
		        case 3:
		        {
		            centerPos = CUnitManager.GetCenter3Points(new Vector2(spinePositions[0].x, spinePositions[0].z), 
		                new Vector2(spinePositions[1].x, spinePositions[1].z), 
		                new Vector2(spinePositions[2].x, spinePositions[2].z));
		            if(m_ActUnit is CAllyUnit || m_SkillParam is CHeroSkillParam){
		                m_TgtGroupCenterPos = new Vector3(centerPos.x, 0f, centerPos.y);
		            } else if( m_ActUnit is CEnemyUnit ){
		                m_ActGroupCenterPos = new Vector3(centerPos.x, 0.0f, centerPos.y);
		            }
		            break;
		        }
		        case 4:
		        {
		            centerPos = CUnitManager.GetCenter4Points(new Vector2(spinePositions[0].x, spinePositions[0].z), 
		                new Vector2(spinePositions[1].x, spinePositions[1].z), 
		                new Vector2(spinePositions[2].x, spinePositions[2].z),
		                new Vector2(spinePositions[3].x, spinePositions[3].z));
		            if(m_ActUnit is CAllyUnit || m_SkillParam is CHeroSkillParam){
		                m_TgtGroupCenterPos = new Vector3(centerPos.x, 0f, centerPos.y);
		            } else if( m_ActUnit is CEnemyUnit ){
		                m_ActGroupCenterPos = new Vector3(centerPos.x, 0.0f, centerPos.y);
		            }
		            break;
		        }
		        // Covers exactly one enemy and more than four: only the first enemy's position is
		        // used.
		        default:
		            if (m_ActUnit is CAllyUnit || m_SkillParam is CHeroSkillParam)
		            {
		                m_TgtGroupCenterPos = new Vector3(spinePositions[0].x, 0, spinePositions[0].z);
		            }
		            else if (m_ActUnit is CEnemyUnit)
		            {
		                m_ActGroupCenterPos = new Vector3(spinePositions[0].x, 0, spinePositions[0].z);
		            }
		            break;
		    }
		}

		/// <summary>
		/// Logs activation, copies the animation name and ranged flag, computes group centres,
		/// resolves the whole skill in PreCalc, and only then records the actor's current spine
		/// position as m_Pos.
		/// </summary>
		public override void Initialize()
		{
			CBattle.Log(m_SkillParam.GetLogActivation(), true);

			m_CharacterAnimeName	= m_SkillParam.m_AnimationName;
			m_bRanged				= m_SkillParam.m_bRanged;
			SetCenterPos();
			PreCalc();
			m_Pos = m_ActUnit.m_Spine.transform.position;
		}

		/// <summary>
		/// Flattens m_ActResult into its chain links, so an index here matches both m_ActResult and
		/// m_SkillEffectIdx; returns null before a successful PreCalc.
		/// </summary>
		public CSkillEffect[] GetSkillEffects()
		{
			if( m_ActResult == null ){
				return null;
			}
			List<CSkillEffect> tmp = new List<CSkillEffect>();
			foreach( var item in m_ActResult ){
				tmp.Add( item.m_SkillEffect );
			}
			return tmp.ToArray();
		}
		/// <summary>
		/// Resolves the entire skill before anything is shown. Each early return leaves m_ActResult
		/// null. Otherwise it rolls status-effect triggers for all units, applies pre-hit passives,
		/// computes every hit of every effect link (changing HP and SP immediately), generates SP,
		/// adds positive true damage, settles deaths and guts, then ticks status effects, runs
		/// ActSkillEffect and writes the history entry.
		/// </summary>
		public virtual void PreCalc()
		{
			// Rotation skills are cancelled outright when the actor has any of the three listed
			// status effects.
			if (m_SkillParam is CRotationSkillParam)
			{
				if (m_ActUnit.m_StatusEffectMgr.IsExist("abnml_57") ||
					m_ActUnit.m_StatusEffectMgr.IsExist("abnml_36") ||
					m_ActUnit.m_StatusEffectMgr.IsExist("abnml_50"))
				{
					return;
				}
			}
			// Every skill except support and hero skills rolls LotOccProbability for abnml_50 and
			// is cancelled when that returns true.
			if( !(m_SkillParam is CSupportSkillParam) && !(m_SkillParam is CHeroSkillParam) &&
			    m_ActUnit.m_StatusEffectMgr.LotOccProbability("abnml_50") ){
				return;
			}

			// Cancels when an action-intercept state applies to this kind of skill: some states
			// block any skill, others only rotation skills, non-special active or support skills,
			// ally or enemy special skills, or combination skills.
			if (m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_43") ||       // 行動不能抽選にてアタッカー側は該当
			    m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_64") ||
				m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_78") ||
				m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_85") ||
			    m_SkillParam is CRotationSkillParam && m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_106") ||       // ローテーションスキル攻撃不可
			    (m_SkillParam is CActiveSkillParam || m_SkillParam is CSupportSkillParam) && !m_SkillParam.m_bSpecialSkill & m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_99") ||
			    m_ActUnit is CAllyUnit && (m_SkillParam is CSpecialSkillParam || m_SkillParam.m_bSpecialSkill) && m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_92") ||    // 必殺技攻撃不可
			    m_ActUnit is CEnemyUnit && (m_SkillParam is CSpecialSkillParam || m_SkillParam.m_bSpecialSkill) && m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_120") ||
			    m_SkillParam is CCombinationSkillParam && m_ActUnit.m_StatusEffectMgr.IsActInterceptState("abnml_113")
			)
			{
				return;
			}

		    // Special, active and combination skills are cancelled when nobody on the opposing
		    // front is alive.
		    if ((this.m_SkillParam is CSpecialSkillParam || this.m_SkillParam is CActiveSkillParam ||
		         this.m_SkillParam is CCombinationSkillParam))
            {
                if (this.m_ActUnit is CAllyUnit)
                {
                    // Counts null or dead front enemies; an empty enemy front also cancels, since
                    // 0 equals a count of 0.
                    var allUnitDeadOrNull = CUnitManager.m_Instance.m_FrontEnemyUnits.Count(x => x == null || x.m_Param.IsDead() || x.m_Param.IsDeadTmp()) == CUnitManager.m_Instance.m_FrontEnemyUnits.Count;
                    if (allUnitDeadOrNull)
                    {
                        return;
                    }
                }
                else if (this.m_ActUnit is CEnemyUnit)
                {
                    // On the enemy side the skill is cancelled only when exactly three entries of
                    // GetTmpFrontUnit are null or dead.
                    var allUnitDeadOrNull =
                        CUnitManager.m_Instance.GetTmpFrontUnit()
                            .Count(x => x == null || x.m_Param.IsDead() || x.m_Param.IsDeadTmp()) == 3;
                    if (allUnitDeadOrNull)
                    {
                        return;
                    }
                }
            }
		    

			// Snapshot of all allies and front enemies for the status-effect pass below; it may
			// contain null entries.
			List<AbstractUnit> allUnits = new List<AbstractUnit>();
			allUnits.AddRange( CUnitManager.m_Instance.m_AllyUnits );
			allUnits.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );

			// Activation roll scaled to 0..1 and compared with m_Probability. With probability
			// 0.3, a roll of 4500 gives 0.45 > 0.3 and the skill is cancelled; a roll of 2000
			// gives 0.2 and it proceeds.
			if ( CGameManager.m_BtlRand.Rand(0, 10000) / 10000.0f > m_SkillParam.m_Probability )
			{
				return;
			}

			// 発動対象の再抽選
			m_SkillParam.SetTarget();
			// 発動しない効果対象の効果を無効にする
			m_SkillParam.ResettingSingleTarget();
			// 対象なしは、発動しない処理
			if( !(m_SkillParam is CRotationSkillParam) )
			{
				// Cancels unless some effect has a system target or at least one target after the
				// redraw; rotation skills skip this check and may run with no targets.
				bool bAnyTarget = false;
				foreach( var item in m_SkillParam.m_Effects ) {
					var effect = item.m_SkillEffect;
					if( effect.m_TargetID == DSkillDefine.TARGET_SYSTEM ||
					    effect.GetTargets().Count > 0 ) {
						bAnyTarget = true;
						break;
					}
				}
				if( !bAnyTarget ) {
					return;
				}
			}

			// Lets status-effect logic see the skill being used for the rest of PreCalc; it is
			// cleared at the end.
			m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;

			// When no effect is dir_dmg_14, the shared smash trigger is reset so that smash state
			// from an earlier action does not carry over.
			m_bKeepSmash = false;
			foreach( var item in m_SkillParam.m_Effects ) {
				if (item.m_SkillEffect.m_SkillEffectID == "dir_dmg_14" )
				{
					m_bKeepSmash = true;
					break;
				}
			}
			if( !m_bKeepSmash ) {
				CBattle.m_Instance.m_Action.m_SmashTrigger.Initialize();
			}

			// m_WaveActNum is counted before the status-effect pass and only when the skill
			// actually proceeds.
			m_ActUnit.m_Param.m_WaveActNum++;
			CBattle.Log("━━━　全ユニットの付加効果発動判定　開始　━━━");
			foreach ( var unit in allUnits )
			{
				if (unit == null)
				{
					continue;
				}
				// Each unit rolls its before-action status effects. A unit holding an exc_45
				// effect that is Occ or Used has it stored as m_GutsActive for ProcGuts, and
				// ApplyTrueDamage then stores the unit's true-damage total in its context.
				unit.m_StatusEffectMgr.LotOccurActBefore( m_SkillParam );

				var gutsStatusEffects = unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_45" &&
				                                                                (x.m_ActiveState == CStatusEffect.ActiveState.Occ ||
				                                                                 x.m_ActiveState == CStatusEffect.ActiveState.Used)).ToArray();
				if (gutsStatusEffects.Length > 0 ) {
					GetTargetContext(unit).m_GutsActive = gutsStatusEffects[0];
				}

				ApplyTrueDamage(unit);
			}
			CBattle.Log("━━━　全ユニットの付加効果発動判定　完了　━━━");
			// Pre-hit passives run after every unit's triggers are rolled and before any hit of
			// this skill is computed.
			UpdatePreHitPassiveSkill();
			
			
			var act_logs = new Dictionary<AbstractUnit, bool>();
			m_ActResult = new List<SkillEffectResult>();
			int i = 0;
			// m_AllEffHitMax is the number of Hit steps Process waits for. It starts at 1. Each
			// top-level effect adds m_HitMax, minus one unless it and the previous top-level
			// effect are both HP damage or heal, and each chain link adds its continuation count
			// minus one. Two HP-damage effects with 3 and 2 hits and no continuation give 1 + 2 +
			// 2 = 5. The total is clamped to 0 at the low end.
			m_AllEffHitMax = 1; 

			m_LogAct.m_ActUnit = m_ActUnit;
			m_LogAct.m_Hits = new Dictionary<AbstractUnit, List<CBattleHistory.HitContext>>();
			bool bEnableResource = false;
			foreach( var item in m_SkillParam.m_Effects )
			{
				bool bResource = item.m_SkillEffect.IsHpDamage() || item.m_SkillEffect.IsHpHeal();
				if( bEnableResource && bResource ) {
					m_AllEffHitMax += item.m_SkillEffect.m_HitMax;
				} else {
					m_AllEffHitMax += item.m_SkillEffect.m_HitMax - 1;
				}
				if( m_AllEffHitMax < 0 ) {
					m_AllEffHitMax = 0;
				}
				bEnableResource = bResource;
				List<List<Dictionary<AbstractUnit, ActionResult>>> results = new List<List<Dictionary<AbstractUnit, ActionResult>>>( item.m_SkillEffect.m_ContinuationCount );
				CSkillEffect skl_eff = item.m_SkillEffect;
				// Walks the effect's chain. Each link becomes one SkillEffectResult in
				// m_ActResult, and the next link is taken only when this link triggered on at
				// least one hit (bEv).
				do {
					if(skl_eff.IsHpDamage()) {
						// Totals the hits of HP-damage links for SP and sphere generation; this
						// method does not reset it first.
						m_HpDmgHitMax += skl_eff.m_HitMax;
					}
					bool bEv = false;
					results = new List<List<Dictionary<AbstractUnit, ActionResult>>>( skl_eff.m_HitMax );
					// SetContinuationCount decides how many passes this link makes, and each pass
					// replays all m_HitMax hits.
					skl_eff.m_ContinuationNow = 0;
					skl_eff.SetContinuationCount();
					m_AllEffHitMax += skl_eff.m_ContinuationCount - 1;
					for( int cnt = 0; cnt < skl_eff.m_ContinuationCount; cnt++ ) {
						skl_eff.m_HitNum = 0;
						List<Dictionary<AbstractUnit,ActionResult>> hit_results = new List<Dictionary<AbstractUnit, ActionResult>>();
						// System-target and forced-rotation effects resolve once per hit without a
						// target unit, and their result is keyed by the actor.
						if( skl_eff.m_TargetID == DSkillDefine.TARGET_SYSTEM ||
						    skl_eff.m_TargetID == DSkillDefine.TARGET_FORCIBLY_ROTATION_ALL_FRONT) 
						{
							for( int j = 0; j < skl_eff.m_HitMax; j++ )
							{
								skl_eff.m_HitNum++;
								var hit_result = new Dictionary<AbstractUnit,ActionResult>();
								var result = new ActionResult();
								result.m_bShowHitUI = m_SkillParam.m_bShowPopup;

								// A failed trigger still records a NoEffect result for the hit, so
								// the hit lists keep m_HitMax entries for Hit to index.
								if( !skl_eff.IsTrigger( null, null, null ) ) {
									result.m_HitType = BattleDefine.HitType.NoEffect;
									result.m_NewStatusEffect.Add( new CStatusEffect( CSkillEffect.AddResult.NoEffect ) );
									hit_result.Add( m_ActUnit, result );
									hit_results.Add( hit_result );
									continue;
								}

								bEv = true;

								CStatusEffect eff = null;
								var add_ret = skl_eff.ApplySkillEffect( out eff, result.m_LostStatusEffect, true, null, CSkillEffect.AddParam.Normal );
								if( eff != null ) {
									result.m_NewStatusEffect.Add( eff );
								}

								// システム効果の場合の付加処理
								if (skl_eff.m_SkillEffectID == "exc_177") // 抑止力増加
								{
									// Adds the effect value to the battle's sphere and stores
									// AddValue's return, so Hit shows the amount that was applied.
									result.m_SphereEff = (int)skl_eff.m_EffectValue;
									int tmp = CBattle.m_Instance.m_Sphere.AddValue((int)result.m_SphereEff);
									result.m_SphereEff = tmp;
								} 
								else if( skl_eff.m_SkillEffectID == "exc_1"  && add_ret != CSkillEffect.AddResult.Success ) 
								{
									// When exc_1 does not succeed, each target is shown the
									// failure result as a popup right away, not during Hit.
									foreach( var target in skl_eff.GetTargets() ) 
									{
										List<CStatusEffect> add_effs = new List<CStatusEffect>();
										add_effs.Add( new CStatusEffect(add_ret) );
										target.AddStatusEffectPopup( add_effs );
									}
								}

								hit_result.Add( m_ActUnit, result );
								hit_results.Add( hit_result );
							}
						} else {
							// Targeted effects: every hit re-reads the targets and builds one
							// dictionary of results for that hit.
							for( int j = 0; j < skl_eff.m_HitMax; j++ )
							{
								skl_eff.m_HitNum++;
								var hit_result = new Dictionary<AbstractUnit,ActionResult>();
								// The random target is cleared before each hit, so GetTargets is
								// queried afresh for every hit.
								skl_eff.ClearRandomTarget();
								foreach( var target in skl_eff.GetTargets() )
								{
									// Units that are dead or were marked dead earlier in this
									// command are skipped, so later hits stop landing on them.
									if(target == null || target.m_Param.IsDead() || target.m_Param.IsDeadTmp())
									{
										continue;
									}
									
									// Units with m_bDeathFixed, set by instant death, take no
									// further HP damage or healing from this skill.
									if (skl_eff.IsHpDamage() || skl_eff.IsHpHeal())
									{
										if (target.m_Param.m_bDeathFixed)
										{
											continue;
										}
									}

									// Critical is rolled once per target per command and reused
									// for every hit on that target; special skills never crit.
									if( !act_logs.ContainsKey( target ) ) 
									{
										if (!m_SkillParam.m_bSpecialSkill)
										{
											act_logs.Add(target, m_ActUnit.CheckCritical(target));
										}
										else
										{
											act_logs.Add( target, false );
										}
									}

									CBattleHistory.HitContext log = new CBattleHistory.HitContext();
									var result = new ActionResult();
									result.m_bShowHitUI = m_SkillParam.m_bShowPopup;
									// CHitContext carries the effect, the target and the computed
									// values through the calculation delegates.
									var context = new CHitContext( skl_eff, target );
									context.Apply();
									context.m_Critical = act_logs[target];
									CStatusEffect eff = null;
									CSkillEffect.AddResult add_ret;
									// When the effect does not trigger for this target it is still
									// applied with ForceNg. A NoEffect result is recorded only if
									// that produced a status effect, so the target can be missing
									// from this hit's dictionary.
									if ( !skl_eff.IsTrigger( target, null, null ) ) 
									{
										add_ret = skl_eff.ApplySkillEffect( out eff, result.m_LostStatusEffect, true, target, CSkillEffect.AddParam.ForceNg , false );
										if( eff != null ) {
											result.m_HitType = BattleDefine.HitType.NoEffect;
											result.m_NewStatusEffect.Add( new CStatusEffect( CSkillEffect.AddResult.NoEffect ) );
											hit_result.Add( target, result );
										}
									} else {
											// Applies the effect normally; a successful new status
											// effect immediately gets its own before-action roll
											// on the target.
											bEv = true;
										add_ret = skl_eff.ApplySkillEffect( out eff, result.m_LostStatusEffect, true, target, CSkillEffect.AddParam.Normal, false );
										if( eff != null ) {
											result.m_NewStatusEffect.Add( eff );
											if (add_ret == CSkillEffect.AddResult.Success)
											{
												target.m_StatusEffectMgr.LotOccurActBefore(m_SkillParam, eff);
											}
										}
										// With dir_dmg_14 present, each hit target is added to the
										// shared smash trigger, and m_bSmash then follows its
										// success state.
										if( m_bKeepSmash ) {
											CBattle.m_Instance.m_Action.m_SmashTrigger.Add( target as CEnemyUnit );
											m_bSmash = CBattle.m_Instance.m_Action.m_SmashTrigger.IsSuccess();
										}
								
										// _ApplyHitResult changes HP and SP now; the copies below
										// snapshot the context, because Hit displays the outcome
										// later.
										_ApplyHitResult( context, result );
										result.m_Damage			= context.m_DamageValue;
										result.m_AbsorbHpValue	= context.m_AbsorbHpValue;
										result.m_Heal			= context.m_HealValue;
										result.m_HitType		= context.m_HitType;
										result.m_bCritical		= context.m_Critical;
										result.m_bOverkill		= context.m_Overkill;
										result.m_SkillEffectResult = add_ret;
										result.m_bSmash = m_bSmash;
										result.m_bInstantDeath	= context.m_InstantDeath;

										log.m_HpDamage			= context.m_DamageValue;
										log.m_HpHeal			= context.m_HealValue;
										log.m_Killer			= context.m_Killer > 0.0;
										log.m_InstantDeath		= context.m_InstantDeath;
										log.m_Overkill			= context.m_Overkill;
										// Critical is OR-ed into the log entry from the per-target
										// roll.
										log.m_Critical			|= act_logs[target];
										if (!m_LogAct.m_Hits.ContainsKey(target))
										{
											m_LogAct.m_Hits.Add(target, new List<CBattleHistory.HitContext>());
										}
										m_LogAct.m_Hits[target].Add( log );

										// The action log ends with the smash state of the last hit
										// computed.
										m_LogAct.m_Smash = m_bSmash;

										hit_result.Add( target, result );
									}
								}
								hit_results.Add( hit_result );
							}
						}
						results.Add( hit_results );
					}

					// Resets the link's hit and continuation counters so that Hit can replay the
					// link from the start.
					skl_eff.m_ContinuationNow = 0;
					skl_eff.m_HitNum = 0;
					m_ActResult.Add( new SkillEffectResult(){ m_SkillEffect = skl_eff, m_Result = results } );
					// A link that never triggered ends the chain, so its children are not
					// computed.
					if( bEv ) {
						skl_eff = skl_eff.m_Child;
					} else {
						skl_eff = null;
					}
				} while( skl_eff != null );
				item.m_SkillEffect.m_HitNum = 0;
				i++;
			}
			// SP generation must follow the hit loop, since it reads m_HpDmgHitMax and all stored
			// results.
			GenerateSP();
			// Applies each damaged unit's positive true damage once, on its last recorded hit,
			// then settles death: a unit at 0 HP is saved when ProcGuts returns true, its dead
			// flags cleared, and is marked dead by SetDead otherwise.
			foreach( var item in m_LastDamageHit ){
				AbstractUnit unit = item.Key;
				if( unit.m_Param.IsDeadTmp() || unit.m_Param.IsDead() ) {
					continue;
				}
				// Units damaged only by a pre-hit passive have no log entry and are skipped.
				if( !m_LogAct.m_Hits.ContainsKey( unit ) ) {
					continue;
				}
				int hitLog = m_LogAct.m_Hits[unit].Count;
				var log = m_LogAct.m_Hits[unit][hitLog-1];
				var context = GetTargetContext( unit );
				if( context.m_TrueDamage > 0L ){
					// A unit hurting itself keeps at least 1 HP: at 50 HP with 80 true damage, the
					// true damage becomes 49.
					if (this.m_ActUnit == unit && this.m_ActUnit.m_Param.m_Hp <= context.m_TrueDamage)
					{
						context.m_TrueDamage = this.m_ActUnit.m_Param.m_Hp - 1L;
					}
					
					log.m_HpDamage += context.m_TrueDamage;
					// The bonus goes into both the log entry and the unit's last ActionResult, so
					// the displayed number matches the HP actually lost.
					item.Value.Last().m_Damage += context.m_TrueDamage;
					m_LogAct.m_Hits[unit][hitLog-1] = log;
					unit.AddHp( -context.m_TrueDamage );
					string paramID = unit.m_Param.GetParamID();
					CBattle.Log($"固定ダメージプラス[{context.m_TrueDamage}] 対象[{paramID}:{unit.m_Param.GetName()}]");
				}
				if( unit.m_Param.m_Hp == 0L ) {
					if( !ProcGuts(unit) ) {
						SetDead( unit );
					} else {
						unit.m_Param.DelDead();
						unit.m_Param.DelDeadTmp();
					}
				}
			}

			// Appends the current allies and front enemies again. The loop below turns Used status
			// effects into one act count and resets every effect to None, so a unit visited twice
			// is only counted on its first visit.
			allUnits.AddRange( CUnitManager.m_Instance.m_AllyUnits );
			allUnits.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
			foreach ( var unit in allUnits )
			{
				if (unit == null)
				{
					continue;
				}
				foreach( var eff in unit.m_StatusEffectMgr.GetList() ) {
					if( eff.m_ActiveState == CStatusEffect.ActiveState.Used ) {
						eff.AddActCount();
					}
					eff.m_ActiveState = CStatusEffect.ActiveState.None;
				}
			}

			// Fires ActStart and DamageTaken status effects now that all damage is known.
			ActSkillEffect();

			CBattleHistory.m_Instance.AddAct( m_LogAct );
			
			// Each front enemy's action pattern may advance from this action's log.
			foreach( var unit in CUnitManager.m_Instance.m_FrontEnemyUnits ) {
				var param = unit.m_Param as CEnemyParam;
				param.m_ActionPattern?.TryNextActionPattern(m_LogAct);
			}
			
			// Pairs with the assignment made before the hit loop; Process sets it again while the
			// skill is displayed.
			m_ActUnit.m_Param.m_UsingSkillParam = null;
		}

		/// <summary>
		/// Applies one hit to the live unit parameters and fills the context, in order: heal,
		/// instant death, HP damage, SP damage, SP heal. Each step runs only when the effect
		/// supplies that calculation or lists the target for death, so one effect can do several.
		/// Damaging results are recorded in m_LastDamageHit for the true-damage and death pass in
		/// PreCalc. Used for the skill's own hits and for pre-hit passives.
		/// </summary>
		private void _ApplyHitResult( CHitContext i_HitContext, ActionResult i_Result )
		{
			CSkillEffect skl_eff = i_HitContext.m_SkillEffect;
			AbstractUnit target = i_HitContext.m_Target;
			i_HitContext.m_HitType = BattleDefine.HitType.Hit;

			// 回復
			if( skl_eff.m_CalcHeal != null ) {
				// Heal is added to HP before any damage of the same hit is computed.
				i_HitContext.m_HealValue = skl_eff.m_CalcHeal( i_HitContext );
				target.AddHp( i_HitContext.m_HealValue );
				// Healing counts toward the battle achievement only for ally targets.
				if( target is CAllyUnit ) {
					CBattle.m_Instance.m_Achievement.m_HPHeal += i_HitContext.m_HealValue;
				}
			}

			// 即死
			if( skl_eff.m_DeathTargets.Contains( target ) ) {
				// Instant death removes exactly the target's current HP, reports it as damage, and
				// fixes death so that later hits in PreCalc skip the unit.
				long hp = target.GetHp();
				target.AddHp( -hp );
				target.m_StatusEffectMgr.Delete("abnml_78");
				i_HitContext.m_HitType = BattleDefine.HitType.Hit;
				i_HitContext.m_DamageValue = hp;
				i_HitContext.m_InstantDeath = true;
				target.m_Param.SetDeathFixed();
				i_Result.m_bDead = true;
				if( m_LastDamageHit.ContainsKey( target ) ) {
					m_LastDamageHit[target].Add( i_Result );
				} else {
					m_LastDamageHit.Add( target, new List<ActionResult>(){ i_Result } );
				}
				m_LastDamageHitUnit = target;
			}

			// HPダメージ
			if( skl_eff.m_CalcHPDamage != null ) {
				// CheckHitDamage may turn the hit into Avoidance or Invincible, in which case the
				// damage is 0.
				i_HitContext.m_HitType = CheckHitDamage( target );
				if( i_HitContext.m_HitType == BattleDefine.HitType.Hit ) {
					i_HitContext.m_DamageValue = skl_eff.m_CalcHPDamage( i_HitContext );
					TargetSkillContext context = GetTargetContext( target );
					// Negative true damage is a pool that absorbs damage across hits. With -30 and
					// a hit of 20, the cut is 20, the hit deals 0 and -10 remains; with -30 and a
					// hit of 50, the hit deals 20 and the pool is used up.
					if( context.m_TrueDamage < 0L ) {
						long cut = -context.m_TrueDamage;
						if( i_HitContext.m_DamageValue < cut ) {
							cut = i_HitContext.m_DamageValue;
							context.m_TrueDamage += cut;
							i_HitContext.m_DamageValue = 0L;
						} else {
							i_HitContext.m_DamageValue -= cut;
							context.m_TrueDamage = 0L;
						}
						string paramID = target.m_Param.GetParamID();
						CBattle.Log($"固定ダメージ軽減[{cut}] 対象[{paramID}:{target.m_Param.GetName()}]");
					}
					// Every true-damage-up status effect still in state Occ becomes Used once a
					// hit lands.
					UsedTrueDamage( target );
					// Self damage leaves 1 HP: at 40 HP a 60-damage hit deals 39.
					if( m_ActUnit == target && m_ActUnit.m_Param.m_Hp <= i_HitContext.m_DamageValue ) {
						i_HitContext.m_DamageValue = m_ActUnit.m_Param.m_Hp - 1L;
					}
					// Only changes m_HitType to Weak or Resist; the damage value is already final
					// at this point.
					GetDamageTypeCompatibility( target, skl_eff, m_SkillParam.m_TypeID, i_HitContext );
					// rcvr_15 gives the actor HP equal to the damage dealt and records it as
					// drain.
					if( skl_eff.m_SkillEffectID == "rcvr_15" ) {
						m_ActUnit.m_Param.AddHp( i_HitContext.m_DamageValue );
						i_HitContext.m_AbsorbHpValue = i_HitContext.m_DamageValue;
						CBattle.m_Instance.m_Achievement.m_HPHeal += i_HitContext.m_DamageValue;
					}
				} else {
					i_HitContext.m_DamageValue = 0L;
				}
				// Overkill is judged before this hit's damage is subtracted, so only a target that
				// was already at 0 HP counts.
				if( m_ActUnit is CAllyUnit ) {
					i_HitContext.m_Overkill = target.m_Param.m_Hp == 0L;
				}
				// Runs for Avoidance and Invincible too, with 0 damage, so the hit is still
				// recorded as the unit's last damage hit.
				target.AddHp( -i_HitContext.m_DamageValue );
				CBattle.m_Instance.m_Achievement.m_TotalDamage += i_HitContext.m_DamageValue;
				target.m_StatusEffectMgr.Delete("abnml_78");
				if( m_LastDamageHit.ContainsKey( target ) ) {
					m_LastDamageHit[target].Add( i_Result );
				} else {
					m_LastDamageHit.Add( target, new List<ActionResult>(){ i_Result } );
				}
				m_LastDamageHitUnit = target;
			}

			// SPダメージ
			if( skl_eff.m_CalcSPDamage != null ) {
				// SP amounts go through AddSP, which takes the value by reference; for ally
				// receivers its return replaces the stored m_SPDamage or m_SPHeal.
				int value = (int)skl_eff.m_CalcSPDamage( i_HitContext );
				i_Result.m_SPDamage = value;
				// rcvr_17: an enemy attacker's special skill CT goes down by 1 and an ally target
				// loses SP.
				if( skl_eff.m_SkillEffectID == "rcvr_17" ) {
					(m_ActUnit.m_Param as CEnemyParam)?.m_SpecialSkill.AddCT( -1 );
					if( target.m_Param is CAllyParam ) {
						CAllyParam param = target.m_Param as CAllyParam;
						value = -value;
						int ret = param.AddSP( ref value );
						i_Result.m_SPDamage = ret;
						CBattle.m_Instance.m_Achievement.m_SPDamage += -ret;
					}
				} else if( skl_eff.m_SkillEffectID == "rcvr_18" ) {
					(target.m_Param as CEnemyParam)?.m_SpecialSkill.AddCT( 1 );
					// rcvr_18: an enemy target's special skill CT goes up by 1 and an ally
					// attacker gains the SP.
					if( m_ActUnit.m_Param is CAllyParam ) {
						int ret = (m_ActUnit.m_Param as CAllyParam).AddSP( ref value );
						i_Result.m_SPDamage = ret;
						CBattle.m_Instance.m_Achievement.m_SPHeal += ret;
					}
				} else if( target.m_Param is CAllyParam ) {
					// Any other SP damage only affects ally targets; for other targets m_SPDamage
					// keeps the calculated value.
					CAllyParam param = target.m_Param as CAllyParam;
					value = -value;
					int ret = param.AddSP( ref value );
					i_Result.m_SPDamage = ret;
					CBattle.m_Instance.m_Achievement.m_SPDamage += -ret;
				}
			}

			// SP回復
			if( skl_eff.m_CalcSPHeal != null ) {
				// SP heal only changes ally targets; for others m_SPHeal keeps the calculated
				// value.
				int value = (int)skl_eff.m_CalcSPHeal( i_HitContext );
				i_Result.m_SPHeal = value;
				if( target.m_Param is CAllyParam ) {
					int ret = (target.m_Param as CAllyParam).AddSP( ref value );
					i_Result.m_SPHeal = ret;
					CBattle.m_Instance.m_Achievement.m_SPHeal += ret;
				}
			}
		}

		/// <summary>
		/// Grants SP to allies from the hits in m_ActResult; i_ActUnit lets a caller credit a unit
		/// other than m_ActUnit. SP is applied to the parameters now, and the amounts are kept in
		/// each result's m_SpGen for Hit to animate.
		/// </summary>
		protected void GenerateSP( AbstractUnit i_ActUnit = null )
		{
			if( m_ActResult == null ) {
				return;
			}
			AbstractUnit act_unit = i_ActUnit == null ? m_ActUnit : i_ActUnit;
			var hit_counts = new Dictionary<AbstractUnit, int>();
			// Ally actor: SP is earned per damaged enemy, with a hit counter per enemy across all
			// links.
			if( act_unit is CAllyUnit ) {
				CAllyUnit ally_unit = act_unit as CAllyUnit;
				foreach( var results in m_ActResult ) {
					foreach( var hit in results.m_Result ) {
						foreach( var target in hit ) {
							// A damaged entry has damage >= 0 and a unit type different from the
							// actor's; target_num is how many such entries share the same hit.
							var damaged = target.Where( x => x.Value.m_Damage >= 0L && x.Key.GetType() != act_unit.GetType() );
							int target_num = damaged.Count();
							foreach( var item in damaged ) {
								CEnemyUnit enemy_unit = item.Key as CEnemyUnit;
								if( enemy_unit == null ) {
									continue;
								}
								// Instant death earns SP as one hit of one with no critical or
								// overkill, and generates no sphere.
								if( item.Value.m_bInstantDeath ) {
									int sp = ally_unit.GetSpDmgDealt( enemy_unit, m_SkillParam, 1, 1, target_num, false, false );
									if( item.Value.m_SpGen.ContainsKey( ally_unit ) ) {
										item.Value.m_SpGen[ally_unit] += sp;
									} else {
										item.Value.m_SpGen.Add( ally_unit, sp );
									}
									sp = item.Value.m_SpGen[ally_unit];
									int added = (ally_unit.m_Param as CAllyParam).AddSP( ref sp );
									item.Value.m_SpGen[ally_unit] = sp;
									CBattle.m_Instance.m_Achievement.m_SPGen += added;
								} else {
									// Hit counts keep rising across links, so the second hit on an
									// enemy passes 2 even when it comes from a different effect.
									if( hit_counts.ContainsKey( enemy_unit ) ) {
										hit_counts[enemy_unit]++;
									} else {
										hit_counts.Add( enemy_unit, 1 );
									}
									// AddSP may change sp through the ref argument; the adjusted
									// value is written back to m_SpGen and the return value is
									// added to the achievement total.
									int sp = ally_unit.GetSpDmgDealt( enemy_unit, m_SkillParam, hit_counts[enemy_unit], m_HpDmgHitMax, target_num, item.Value.m_bCritical, item.Value.m_bOverkill );
									if( item.Value.m_SpGen.ContainsKey( ally_unit ) ) {
										item.Value.m_SpGen[ally_unit] += sp;
									} else {
										item.Value.m_SpGen.Add( ally_unit, sp );
									}
									sp = item.Value.m_SpGen[ally_unit];
									int added = (ally_unit.m_Param as CAllyParam).AddSP( ref sp );
									item.Value.m_SpGen[ally_unit] = sp;
									// Each non-instant damaging hit on an enemy also generates
									// sphere value, stored for Hit to pool.
									item.Value.m_SphereGen = CBattle.m_Instance.m_Sphere.Generate( ally_unit, m_SkillParam, hit_counts[enemy_unit], m_HpDmgHitMax, enemy_unit, target_num, item.Value.m_bCritical, item.Value.m_bOverkill );
									CBattle.m_Instance.m_Achievement.m_SPGen += added;
								}
							}
						}
					}
				}
			} else if( act_unit is CEnemyUnit ) {
				// Enemy actor: every ally with a damaging result gains SP from GetSpDmgTaken,
				// using that ally's running hit count.
				foreach( var results in m_ActResult ) {
					foreach( var hit in results.m_Result ) {
						foreach( var target in hit ) {
							foreach( var item in target ) {
								if( item.Value.m_Damage < 0L ) {
									continue;
								}
								CAllyUnit ally_unit = item.Key as CAllyUnit;
								if( ally_unit == null ) {
									continue;
								}
								if( hit_counts.ContainsKey( ally_unit ) ) {
									hit_counts[ally_unit]++;
								} else {
									hit_counts.Add( ally_unit, 1 );
								}
								int sp = ally_unit.GetSpDmgTaken( hit_counts[ally_unit] );
								if( item.Value.m_SpGen.ContainsKey( ally_unit ) ) {
									item.Value.m_SpGen[ally_unit] += sp;
								} else {
									item.Value.m_SpGen.Add( ally_unit, sp );
								}
								int added = (ally_unit.m_Param as CAllyParam).AddSP( ref sp );
								item.Value.m_SpGen[ally_unit] = sp;
								CBattle.m_Instance.m_Achievement.m_SPGen += added;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Resolves passive skills of all allies and front enemies, including fragment passives,
		/// before this skill's hits. Passive effects go through _ApplyHitResult too, so they can
		/// change HP and add to m_LastDamageHit; their results go to m_PreHitPassiveResult for
		/// BeforeStatusEffect.
		/// </summary>
		protected void UpdatePreHitPassiveSkill()
		{
			List<AbstractUnit> units = new List<AbstractUnit>();
			units.AddRange( CUnitManager.m_Instance.m_AllyUnits );
			units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
			foreach( var unit in units ) {
				if( unit == null ) {
					continue;
				}
				List<CPassiveSkillParam> passives = new List<CPassiveSkillParam>();
				// Each unit's own passives and its fragment's passives are handled alike.
				passives.AddRange( unit.m_Param.m_PassiveSkill );
				if( unit.m_FragmentParam != null ) {
					passives.AddRange( unit.m_FragmentParam.m_PassiveSkill );
				}
				foreach( var passive in passives ) {
					// Passive targets are redrawn every time a skill command is calculated.
					passive.SetTarget();
					foreach( var item in passive.m_Effects ) {
						var results = new List<List<Dictionary<AbstractUnit, ActionResult>>>();
						var hit_results = new List<Dictionary<AbstractUnit, ActionResult>>();
						var hit_result = new Dictionary<AbstractUnit, ActionResult>();
						CSkillEffect skl_eff = item.m_SkillEffect;
						do {
							bool bEv = false;
							foreach( var target in skl_eff.GetTargets() ) {
								// Targets already in the effect's m_EffectiveTarget are skipped.
								if( skl_eff.m_EffectiveTarget.Contains( target ) ) {
									continue;
								}
								var result = new ActionResult();
								result.m_bShowHitUI = passive.m_bShowPopup;
								if( !skl_eff.IsTrigger( target, null, null ) ) {
									continue;
								}
								bEv = true;
								CStatusEffect eff = null;
								// Only a successful passive status effect is recorded for display.
								skl_eff.ApplySkillEffectPassive( out eff, result.m_LostStatusEffect, true, target, CSkillEffect.AddParam.Normal, true );
								if( eff != null && eff.m_AddResult == CSkillEffect.AddResult.Success ) {
									result.m_NewStatusEffect.Add( eff );
								}
								var context = new CHitContext( skl_eff, target );
								context.Apply();
								_ApplyHitResult( context, result );
								hit_result.Add( target, result );
							}
							hit_results.Add( hit_result );
							results.Add( hit_results );
							m_PreHitPassiveResult.Add( new SkillEffectResult(){ m_SkillEffect = skl_eff, m_Result = results } );
							// As for skills, a passive's child link runs only when the current
							// link triggered.
							if( bEv ) {
								skl_eff = skl_eff.m_Child;
							} else {
								skl_eff = null;
							}
						} while( skl_eff != null );
					}
				}
			}
			// Tells the battle history where the passive entries end, before this skill's act is
			// added.
			CBattleHistory.m_Instance.SetPassiveSkillIndex();
		}

		/// <summary>
		/// Maps each computed link to the distinct units that appear in any of its hit results;
		/// system-target links get an empty list, and the map is empty before a successful PreCalc.
		/// </summary>
		public Dictionary<CSkillEffect, List<AbstractUnit>> GetTarget()
		{
			var tmp = new Dictionary<CSkillEffect, List<AbstractUnit>>();
			if( m_ActResult == null ) {
				return tmp;
			}
			foreach( var effect in m_ActResult ) {
				CSkillEffect eff = effect.m_SkillEffect;
				var targets = new List<AbstractUnit>();
				if( eff.m_TargetID == DSkillDefine.TARGET_SYSTEM ) {
				} else {
					foreach( var hit in effect.m_Result ) {
						foreach( var target in hit ) {
							int num = target.Keys.Count;
							foreach( var item in target ) {
								if( !targets.Contains( item.Key ) ) {
									targets.Add( item.Key );
								}
							}
						}
					}
				}
				tmp.Add( eff, targets );
			}
			return tmp;
		}

		/// <summary>
		/// Returns the unit's context, creating an empty one on first use.
		/// </summary>
		protected TargetSkillContext GetTargetContext( AbstractUnit i_Unit )
		{
			if( !m_TargetSkillContext.ContainsKey( i_Unit ) ) {
				m_TargetSkillContext.Add( i_Unit, new TargetSkillContext() );
			}

			return m_TargetSkillContext[i_Unit];
		}

		/// <summary>
		/// True once guts has healed the unit in this command.
		/// </summary>
		protected bool IsUsedGuts( AbstractUnit i_Unit )
		{
			if( !m_TargetSkillContext.ContainsKey( i_Unit ) ) {
				return false;
			}
			return m_TargetSkillContext[i_Unit].m_GutsValue > 0;
		}

		/// <summary>
		/// Pending true damage for the unit, or 0 when it has no context.
		/// </summary>
		protected long GetTrueDamage( AbstractUnit i_Unit )
		{
			if( !m_TargetSkillContext.ContainsKey( i_Unit ) ) {
				return 0L;
			}
			return m_TargetSkillContext[i_Unit].m_TrueDamage;
		}

		/// <summary>
		/// Picks the unit and point the actor moves toward. The first result unit whose type
		/// differs from the actor's becomes m_BaseTarget; its own position is used when its hit
		/// held one unit, the target group centre when it held several. When no such unit exists,
		/// m_BaseTarget ends as the last unit seen (or the actor for system effects) and the
		/// actor's own position is returned.
		/// </summary>
		private Vector3 SetBaseTarget()
		{
			if( this is CHeroSkill ) {
				return Vector3.zero;
			}
			Vector3 posTarget = m_ActUnit.m_Spine.transform.localPosition;
			m_BaseTarget = null;
			foreach( var results in m_ActResult )
			{
				if( results.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_SYSTEM ) {
					if( m_BaseTarget == null) {
						m_BaseTarget = m_ActUnit;
					}
					continue;
				}
				foreach( var hit in results.m_Result ) {
					foreach( var target in hit ) {
						int num = target.Keys.Count;
						foreach( var item in target )
						{
							m_BaseTarget = item.Key;
							if( m_ActUnit.GetType() != m_BaseTarget.GetType() )
							{
								if( num == 1) {
									posTarget = m_BaseTarget.m_Spine.transform.localPosition;
								}
								else
								{
									posTarget = m_TgtGroupCenterPos;
								}
								return posTarget;
							}
						}
					}
				}
			}
			return posTarget;
		}

		/// <summary>
		/// Turns the base target position into m_PosOffset and decides whether the actor moves at
		/// all.
		/// </summary>
		protected void SetMoveOffset()
		{
			if( this is CHeroSkill ) {
				return;
			}

			Vector3 posTarget = SetBaseTarget();

			// Offset is taken in local space, measured from the actor's own spine.
			m_PosOffset = posTarget - m_ActUnit.m_Spine.transform.localPosition;
			// Against the opposite side the stand-off point is shifted 6 units along x, away from
			// the target toward the attacker's side, and 0.5 back in z.
			if ( m_BaseTarget is CEnemyUnit && m_ActUnit is CAllyUnit )
			{
				m_PosOffset.x += 6.0f;
				m_PosOffset.z -= 0.5f;
			}
			else if ( m_BaseTarget is CAllyUnit && m_ActUnit is CEnemyUnit )
			{
				m_PosOffset.x -= 6.0f;
				m_PosOffset.z -= 0.5f;
			}
			else
			{
				m_bBuff = true;
			}
			// Same-side or targetless skills skip the approach by starting with m_bAttackStartEnd
			// set.
			if(m_BaseTarget == null || m_ActUnit.GetType() == m_BaseTarget.GetType() ) {
				m_bAttackStartEnd = true;
			}
		}

		/// <summary>
		/// Coroutine run before the main animation. It shows pre-hit passive results, plays every
		/// effect that comes before the first one hitting the other side or dealing HP damage or
		/// heal, finds the trailing same-side run for AfterStatusEffect, and, except for rotation
		/// skills, waits until popups, effects and UI values finish.
		/// </summary>
		protected System.Collections.IEnumerator BeforeStatusEffect()
		{
			foreach( var results in m_PreHitPassiveResult ) {
				CSkillEffect skl_eff = results.m_SkillEffect;
				foreach( var result in results.m_Result ) {
					foreach( var item in result.SelectMany( x => x ) ) {
						var pair = item;
						AbstractUnit target = pair.Key;
						if( pair.Value.m_HitType == BattleDefine.HitType.NoEffect ) {
							if( pair.Value.m_bShowHitUI ) {
								target.AddStatusEffectPopup(pair.Value.m_NewStatusEffect);
							}
							continue;
						}
						// Passive hits fire their HitCallback and turn their new status effects
						// from provisional to real.
						skl_eff.HitCallback();
						if( pair.Value.m_NewStatusEffect != null ) {
							if( pair.Value.m_bShowHitUI ) {
								target.AddStatusEffectPopup(pair.Value.m_NewStatusEffect);
							}
							foreach( var eff in pair.Value.m_NewStatusEffect ) {
								eff.m_bProvisional = false;
							}
						}
					}
				}
			}

			CSkillEffect[] skl_effs = GetSkillEffects();
			foreach( var skl_eff in skl_effs.Select( (Value, Index)=>new{ Value, Index } ) )
			{
				if( skl_eff.Value.m_SkillEffectID == "param_0" ) {//ローテーション選択用　必ず妨害が入るので回避処理を抜ける
					continue;
				}
				// An effect counts as the main one when it targets the other side, is not the
				// forced-rotation kind, or deals HP damage or heal.
				if ((skl_eff.Value.GetTargets().Count(x => x.GetType() != m_ActUnit.GetType()) == 0 ||
				     skl_eff.Value.m_TargetID == DSkillDefine.TARGET_FORCIBLY_ROTATION_ALL_FRONT) &&
					!(skl_eff.Value.IsHpDamage() || skl_eff.Value.IsHpHeal())) {
					continue;
				}
				// All effects before the main one are played now: limit-break links run through
				// all their hits, other links only advance m_SkillEffectIdx.
				for( int i = 0; i < skl_eff.Index; i++ ) 
				{
					if( !skl_effs[i].IsLimitBreak() ) {
						m_SkillEffectIdx++;
						continue;
					}
					while( !skl_effs[i].IsHitEnd() )
					{
						this.Hit(i);
					}
				}
				break;
			}
			foreach( var skl_eff in skl_effs.Select( (Value, Index)=>new{ Value, Index } ) )
			{
				// IsTrigger()未抽選かもしれないが、ここでは条件を満たしているエフェクトであることのみをチェックしている
				if( !(skl_eff.Value.IsHpDamage() || skl_eff.Value.IsHpHeal()) ) {
					continue;
				}
				// Runs only when some effect deals HP damage or heal. It scans from the last
				// effect backward while each effect has a same-side target and does not heal. For
				// [damage enemy, buff self, buff self], indices 2 then 1 qualify and index 0 stops
				// the scan, giving m_AfterStatusEffectIdx 1.
				for( int i = skl_effs.Count()-1; i >= 0; i-- )
				{
					bool bHit = false;
					foreach( var target in skl_effs[i].GetTargets() )
					{
						if( target.GetType() == m_ActUnit.GetType() && !skl_effs[i].IsHpHeal() )
						{
							bHit = true;
							m_AfterStatusEffectIdx = i; // エフェクト演出が再生されるもの
							break;
						}
					}
					if( !bHit ) {
						break;
					}
				}
				break;
			}
			// Rotation skills do not wait here for popups and effects.
			if( !(m_SkillParam is CRotationSkillParam) )
			{
				var wait_popup = new WaitWhile( ()=>{
						List<AbstractUnit> units = new List<AbstractUnit>();
						units.AddRange( CUnitManager.m_Instance.m_AllyUnits );
						units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
						foreach( var unit in units ) {
							if( unit == null ) {
								continue;
							}
							if( unit.IsStatusEffectPopup() ) {
								return true;
							}
						}
						foreach( var obj in m_EffectObjs ) {
							if( obj == null ) {
								continue;
							}
							if( CEffect.IsPlay(obj) ) {
								return true;
							}
						}
						return CBattleUI.m_Instance.GetUIValueCount() > 0;
					});
				while ( wait_popup.MoveNext() )
				{
					yield return null;
				}
			}
		}
		/// <summary>
		/// Coroutine run after the main animation: plays the links from m_AfterStatusEffectIdx to
		/// the end in the same way, then waits for effect objects and then for popups and UI
		/// values. It does nothing when no trailing same-side run was found.
		/// </summary>
		protected System.Collections.IEnumerator AfterStatusEffect()
		{
			if( m_AfterStatusEffectIdx < 0 ) {
				yield break;
			}
			CSkillEffect[] skl_effs = GetSkillEffects();
			for( int i = m_AfterStatusEffectIdx; i < skl_effs.Count(); i++ ) 
			{
				if( !skl_effs[i].IsLimitBreak() ) {
					m_SkillEffectIdx++;
					continue;
				}
				while( !skl_effs[i].IsHitEnd() )
				{
					this.Hit(i);
				}
			}
			// Waits on loose effect objects first, then on popups and UI values.
			var wait_effect = new WaitWhile( ()=>{
					foreach( var obj in m_EffectObjs ) {
						if( obj == null ) {
							continue;
						}
						if( CEffect.IsPlay(obj) ) {
							return true;
						}
					}
					return false;
				});
			while ( wait_effect.MoveNext() )
			{
				yield return null;
			}
			var wait_popup = new WaitWhile( ()=>{
					List<AbstractUnit> units = new List<AbstractUnit>();
					units.AddRange( CUnitManager.m_Instance.m_AllyUnits );
					units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
					foreach( var unit in units ) {
						if( unit == null ) {
							continue;
						}
						if( unit.IsStatusEffectPopup() ) {
							return true;
						}
					}
					return CBattleUI.m_Instance.GetUIValueCount() > 0;
				});
			while ( wait_popup.MoveNext() )
			{
				yield return null;
			}
		}

		/// <summary>
		/// Fires status-effect timings once the results are known: ActStart on the actor, then
		/// DamageTaken on each unit hit by damage. System-target links are ignored.
		/// </summary>
		protected void ActSkillEffect() {
			m_ActUnit.m_StatusEffectMgr.Exec( CStatusEffect.ActiveTiming.ActStart );
			foreach( var results in m_ActResult ) {
				if( results.m_SkillEffect.m_TargetID == DSkillDefine.TARGET_SYSTEM ) {
					continue;
				}
				foreach( var hit in results.m_Result ) {
					// For each continuation pass, a unit with at least one Hit, Weak or Resist
					// result with damage >= 0 fires DamageTaken once, however many hits struck it
					// in that pass.
					List<AbstractUnit> taken_units = new List<AbstractUnit>();
					foreach( var target in hit ) {
						int num = target.Keys.Count;
						foreach( var item in target )
						{
							AbstractUnit temp = item.Key;
							if( item.Value.m_HitType == BattleDefine.HitType.Hit ||
								item.Value.m_HitType == BattleDefine.HitType.Weak ||
								item.Value.m_HitType == BattleDefine.HitType.Resist
							) {
								if( item.Value.m_Damage >= 0L ) {
									if( !taken_units.Contains(temp) ) {
										taken_units.Add(temp);
									}
								}
							}
						}
					}
					foreach( var taken in taken_units ) {
						taken.m_StatusEffectMgr.Exec( CStatusEffect.ActiveTiming.DamageTaken );
					}
				}
			}
			// Listeners registered for this command run once, and the event is emptied so they
			// cannot run again.
			m_ExecuteSkillEffect.Invoke();
			m_ExecuteSkillEffect.RemoveAllListeners();
		}

		/// <summary>
		/// Coroutine that wraps up the command after all hits are shown; i_ActUnits lists the
		/// acting units when several acted, otherwise just m_ActUnit.
		/// </summary>
		protected System.Collections.IEnumerator AfterProcess(List<AbstractUnit> i_ActUnits = null)
		{
			List<AbstractUnit> units = new List<AbstractUnit>();
			if ( i_ActUnits == null)
			{
				units.Add(m_ActUnit);
			}
			else
			{
				units = i_ActUnits;
			}

			// Outside free-select tutorial mode, waits while the tutorial holds skill commands.
			if( !CBattleTutorial.m_Instance.m_bFreeSelect ){

				yield return new WaitWhile( ()=>(CBattleTutorial.m_Instance.m_bStopSkillCommand) );

			}
			var wait_popup = new WaitWhile( ()=>{
					foreach( var unit in units ) {
						if( m_ActUnit.IsStatusEffectPopup() ||
						    CBattleUI.m_Instance.GetUIValueCount() > 0 ) {
							return true;
						}
					}
					return false;
				});
			while ( wait_popup.MoveNext() )
			{
				yield return null;
			}

			// Except for special skills, each unit saved by guts shows a message and has its HP
			// bar raised by the guts heal, followed by a pause of 1 / m_BtlSpeed real seconds; at
			// double speed that is 0.5 s.
			if( !(this is CSpecialSkill) ) {
				bool bGuts = false;
				foreach( var item in m_TargetSkillContext ) {
					if( item.Value.m_GutsValue > 0 ) {
						AbstractUnit unit = item.Key;
						CBattleUI.m_Instance.CreateAddStatusEffectUI( unit, DSystemMessage.GetMessage( "M0008_11" ), CBtlUiValue.FontType.Resist );
						unit.m_Param.m_HpUI += item.Value.m_GutsValue;
						if( unit is CAllyUnit ) {
							(unit as CAllyUnit).m_RotationPanel.ApplyHpBar();
						} else if( unit is CEnemyUnit ) {
							int num = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit as CEnemyUnit);
							CBtlUiSpine.m_Instance.GetEnemyUI(num)?.SetEnemyHpBar(true);
						}
						bGuts = true;
					}
				}
				if( bGuts ) {
					float t = 1.0f/CBattle.m_BtlSpeed;
					yield return new WaitForSecondsRealtime( t );
				}
			}

			// Runs each link's one-shot m_AfterFunc and clears it, so it cannot run twice.
			foreach( var item1 in m_SkillParam.m_Effects )
			{
				var item = item1.m_SkillEffect;
				do 
				{
					if( item.m_AfterFunc != null ) {
						item.m_AfterFunc();
						item.m_AfterFunc = null;
					}
					item = item.m_Child;
				} while( item != null );
			}

			// Waits while a rotation of units is in progress before refreshing UI.
			yield return new WaitWhile( ()=>{
					return CUnitManager.m_Instance.IsRotationUnit();
				});

			var units_effs = new Dictionary<AbstractUnit, List<CStatusEffect>>();
			// Applies the UI state of every link in every chain.
			foreach( var item1 in m_SkillParam.m_Effects )
			{
				var item = item1.m_SkillEffect;
				do 
				{
					item.ApplyUI();
					item = item.m_Child;
				} while( item != null );
			}

			// Refreshes each ally's panel icons; status icons are redrawn here only when
			// DeleteTimeout returned an empty list. Queued taken results are cleared for the next
			// action.
			foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits ){
				if( unit != null ) {
					if( unit.m_StatusEffectMgr.DeleteTimeout().Count == 0 ) {
						unit.m_RotationPanel.ApplyStatusEffectIcon();
					}
					unit.m_TakenActionResult.Clear();
					unit.m_RotationPanel.ApplyCombinationSkillIcon();
					unit.m_RotationPanel.ApplyRotationSkillInfo(-1); // デフォルト表示
					unit.m_RotationPanel.ApplySkillShortcut();
				}
			}
			foreach( var unit in CUnitManager.m_Instance.m_FrontEnemyUnits ){
				if( unit != null ) {
					if( unit.m_StatusEffectMgr.DeleteTimeout().Count == 0 ) {
						int idx = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit);
						CBtlUiSpine.m_Instance.GetEnemyUI(idx)?.ApplyStatusEffectIcon();
					}
					unit.m_TakenActionResult.Clear();
				}
			}
			// Ends the continuation group; for a rotation skill still waiting,
			// m_bContinuationClosed stays as it is.
			CBattle.m_Instance.m_Action.ClearContinuationAtk(); 
			if( !(m_SkillParam is CRotationSkillParam) || m_bWait ) {
				CBattle.m_Instance.m_Action.m_bContinuationClosed = false;
			}
			foreach ( var unit in units )
			{
			    unit.m_Param.m_UsingSkillParam = null;
			}
			// Support and hero skills leave m_bWait for their own code; every other skill releases
			// it here.
			if( !(this is CSupportSkill) && !(this is CHeroSkill) ) {
				m_bWait = false;
			}
			// Achievement counts are kept per ally, and the largest m_TotalDamage becomes that
			// ally's max damage.
			foreach ( var unit in units )
			{
			    CAllyUnit ally_unit = unit as CAllyUnit;
			    if ( ally_unit != null )
			    {
			        if( m_SkillParam is CSpecialSkillParam ) {
			            ally_unit.m_Achievement.m_UsedSpSkillCount++;
			        } else if( m_SkillParam is CActiveSkillParam ) {
			            ally_unit.m_Achievement.m_UsedASkillCount++;
			        } else if( m_SkillParam is CRotationSkillParam ) {
			            ally_unit.m_Achievement.m_UsedRSkillCount++;
			        } else if( m_SkillParam is CNormalAttackParam ) {
			            ally_unit.m_Achievement.m_UsedNormalAtkCount++;
			        }
			        if( ally_unit.m_Achievement.m_MaxDamage < m_TotalDamage ) {
			            ally_unit.m_Achievement.m_MaxDamage = m_TotalDamage;
			        }
			    }
			}
			if( m_bSmash ) {
				CBattle.m_Instance.m_Achievement.m_SmashCount++;
			}
			if( m_bOverkill ) {
				CBattle.m_Instance.m_Achievement.m_OverkillCount++;
			}
			if( m_bCritical ) {
				CBattle.m_Instance.m_Achievement.m_CriticalCount++;
			}
		}
	
		/// <summary>
		/// Loads the skill's effect timelines when the background-animation option is on. It
		/// creates the self, acting-group and target-group timelines (not for hero skills) and one
		/// hit timeline per distinct target per effect, hooks timeline damage signals to Hit, and
		/// fixes the hit counts Hit relies on.
		/// </summary>
		private void LoadEffectTimeline()
		{
			if( !CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
				return;
			}

			int layer_battle_unit = LayerMask.NameToLayer("BattleUnit");
			Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
			// Scale follows the actor skeleton: x keeps its sign so effects face the same way, y
			// is taken as an absolute value.
			if( m_ActUnit.m_SkeletonAnimation != null ) {
				scale = new Vector3( m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f );
			}
			var assetBundle = CAssetBundleMgr.GetAssetBundle( "common_effects.arc" );
			string tmp_asset_name = "";
			if( !(this is CHeroSkill) ) {
				// 自分の演出
				if( m_SkillParam.m_SelfEffectName != "" ) {
					// Prefabs are loaded only when the common effects bundle contains the named
					// asset; a missing asset silently leaves the field null.
					tmp_asset_name = "AssetData_skill/"+m_SkillParam.m_SelfEffectName+".prefab";
					if( assetBundle.Contains( tmp_asset_name, UtDefine.EAssetBundleType.Effect ) ) {
						m_SelfEffectTimelineObj = CResource.LoadPrefab( 
							tmp_asset_name,
							m_SkillParam.m_SelfEffectName, m_ActUnit.m_Spine.transform, UtDefine.EAssetBundleType.Effect );
						ErrorCheckEffect( m_SelfEffectTimelineObj );
						// The self timeline is parented to the actor's spine and takes the actor's
						// skeleton when it has spine slots.
						AttachSpineEffect( m_SelfEffectTimelineObj, m_ActUnit );
						m_SelfEffectTimelineObj.transform.localScale = scale;
						m_SelfEffectTimelineObj.SetLayer( layer_battle_unit );
					}
				}
				// 行動対象グループ全体演出
				if( m_SkillParam.m_ActEffectName != "" ) {
					tmp_asset_name = "AssetData_skill/"+m_SkillParam.m_ActEffectName+".prefab";
					if( assetBundle.Contains( tmp_asset_name, UtDefine.EAssetBundleType.Effect ) ) {
						m_ActEffectTimelineObj = CResource.LoadPrefab( tmp_asset_name,
							m_SkillParam.m_ActEffectName, CBattle.m_Instance.GetSkillVFXPool(), UtDefine.EAssetBundleType.Effect );
						ErrorCheckEffect( m_ActEffectTimelineObj );
						AttachSpineEffect( m_ActEffectTimelineObj, m_ActUnit );
						m_ActEffectTimelineObj.transform.localScale = scale;
						m_ActEffectTimelineObj.SetLayer( layer_battle_unit );
						// Group-wide timelines sit at the group centres computed by SetCenterPos.
						m_ActEffectTimelineObj.transform.position = m_ActGroupCenterPos;
						// A damage signal track makes hits timeline-driven for the whole command.
						if( AttachHitCallbackEffectTimeline( m_ActEffectTimelineObj ) ) {
							m_bPrecedenceSignalDamage = true;
						}
					}
				}
				// 対象グループ全体演出
				if( m_SkillParam.m_TgtEffectName != "" ) {
					tmp_asset_name = "AssetData_skill/"+m_SkillParam.m_TgtEffectName+".prefab";
					if( assetBundle.Contains( tmp_asset_name, UtDefine.EAssetBundleType.Effect ) ) {
						m_TgtEffectTimelineObj = CResource.LoadPrefab( tmp_asset_name,
							m_SkillParam.m_TgtEffectName, CBattle.m_Instance.GetSkillVFXPool(), UtDefine.EAssetBundleType.Effect );
						ErrorCheckEffect( m_TgtEffectTimelineObj );
						// Records whether the target timeline took the actor's skeleton;
						// UpdateMotionStart then hides the actor's mesh, and Process shows it
						// again.
						m_SpineAttachedTgtEffect = AttachSpineEffect( m_TgtEffectTimelineObj, m_ActUnit );
						m_TgtEffectTimelineObj.transform.localScale = scale;
						m_TgtEffectTimelineObj.SetLayer( layer_battle_unit );
						m_TgtEffectTimelineObj.transform.position = m_TgtGroupCenterPos;
						if( AttachHitCallbackEffectTimeline( m_TgtEffectTimelineObj ) ) {
							m_bPrecedenceSignalDamage = true;
						}
					}
				}
			}

			// Attack ヒット演出
			var targets = GetTarget();
			// For each top-level effect with an effect asset, one hit timeline per distinct target
			// across its chain is loaded and tagged with the top-level index. The chain walk stops
			// at a link missing from GetTarget, which is one PreCalc never resolved.
			foreach( var item in m_SkillParam.m_Effects.Select( (Value, Index)=>new{ Value, Index } ) ) {
				string tmp;
				tmp = item.Value.m_EffectName;
				if( tmp == "" ) {
					continue;
				}
				tmp_asset_name = "AssetData_skill/"+tmp+".prefab";
				if( !assetBundle.Contains( tmp_asset_name, UtDefine.EAssetBundleType.Effect ) ) {
					continue;
				}
				var tmp_chk = new List<AbstractUnit>();
				CSkillEffect skl_eff = item.Value.m_SkillEffect;
				do {
					foreach( var target in targets[skl_eff] ) {
						if( target == null ) {
							continue;
						}
						if( tmp_chk.Contains(target) ) {
							continue;
						}
						tmp_chk.Add( target );
						LoadTargetEffectTimeline( tmp_asset_name, tmp, target, item.Index );
					}
					skl_eff = skl_eff.m_Child;
				} while( skl_eff != null && targets.ContainsKey(skl_eff) );
			}
			// Without signal timelines, hits must come from the Spine Hit event, so the animation
			// is checked for one.
			if( !m_bPrecedenceSignalDamage ) {
				CheckHitEvent();
			}
			// With no markers found, one resource hit is assumed, so Hit never pauses between
			// resource effects after its first step.
			if( m_ResourceHitMax == 0 ) {
				m_ResourceHitMax = 1;
			}
		}
		// シグナルからヒットチェックを行うように設定
		protected bool AttachHitCallbackEffectTimeline(GameObject i_Obj)
		{
			// Hooks the timeline's timeline_root/ViewDamage signal so that each signal triggers a
			// hit: combination skills raise their own m_HitEvent, other skills call Hit. Returns
			// true only when a ViewDamage activation track exists, after adding its marker count
			// to m_ResourceHitMax.
			var director = i_Obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();
			Transform transform;
		    transform = i_Obj.transform.Find("timeline_root/ViewDamage");
			if( transform != null ) {
				var signal_damage = transform.GetComponent<SignalDamage>();
				if( signal_damage != null )
				{
					if( this is CCombinationSkillSimple )
					{
						signal_damage.m_Action = ()=>{
							(this as CCombinationSkillSimple).m_HitEvent.Invoke();
						};
					} else {
						signal_damage.m_Action = ()=>{
							Hit();
						};
					}
					m_SignalDamageList.Add(signal_damage);
				}
				if( director != null ) {
					// Only the first output whose stream name contains ViewDamage is counted.
					var sigals = (director.playableAsset as TimelineAsset).outputs;
					foreach( var item in sigals ) 
					{
						if( item.streamName.Contains("ViewDamage") ) {
							var track = item.sourceObject as ActivationTrack;
							if( track != null ) {
								m_ResourceHitMax += track.GetMarkerCount();
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		// 指定したAnimationにイベントが設定されていなければ、直接Hitを処理を呼ぶ。
		protected void CheckHitEvent()
		{
			// When the attack animation has no Hit event, m_HitNum jumps to m_AllEffHitMax so
			// Process does not wait for hits that would never be triggered.
			if(this is CHeroSkill) {
				return;
			}
			if( !m_ActUnit.CheckHitEvent( m_CharacterAnimeName ) ) {
				m_HitNum = m_AllEffHitMax;
			}
		}

		/// <summary>
		/// Subscribes InitEvent to the actor's Spine events; Process calls it before waiting and
		/// DelInitEvent after.
		/// </summary>
		private void AddInitEvent()
		{
			if (m_ActUnit.m_SkeletonAnimation == null)
			{
				return;
			}
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event += InitEvent;
		}

		protected virtual void DelInitEvent()
		{
			if (m_ActUnit.m_SkeletonAnimation == null)
			{
				return;
			}
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event -= InitEvent;
		}

		/// <summary>
		/// Spine event handler that drives the attack sequence. Events on the idle_a track and all
		/// events while m_bIgnoreEvent is set are dropped. Each named event records m_EventName,
		/// which Process checks for Motion_end, and may add per-frame listeners to m_Event.
		/// </summary>
		private void InitEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{

			if (trackEntry.Animation.Name == "idle_a")
			{
				return;
			}

			if (m_bIgnoreEvent)
			{
				return;
			}

			if (e.ToString() != "")
			{
				m_EventName = e.ToString();
			}
			// Only the first Hit event, and only if it arrives while the continuation is closed,
			// adds Hit as a listener; later Hit events are counted but change nothing else.
			if( e.ToString() == "Hit" ) {
				m_HitEventCount++;
				if( CBattle.m_Instance.m_Action.m_bContinuationClosed && m_HitEventCount == 1 ) {
					// A rotation skill followed by another rotation skill releases m_bWait and
					// reopens the continuation so the next one can start.
					if( m_SkillParam is CRotationSkillParam ) {
						var next_cmd = CBattle.m_Instance.m_Action.GetActNextSkillCommands();
						if( next_cmd.Count > 0 && next_cmd[0] is CRotationSkill ) {
							m_bWait = false;
							CBattle.m_Instance.m_Action.m_bContinuationClosed = false;
						}
					}
					if(!m_bPrecedenceSignalDamage) {
						m_Event.AddListener( Hit );
					}
				}
			}
			else if (e.ToString() == "Motion_start")
			{
				// Melee attacks start the jump timer for 0.1 / m_BtlSpeed; UpdateMotionStart
				// launches the dash when it reaches 1.
				float t = 0.0f;
				if (!m_bRanged)
				{
					m_JumpTimer.Set(0.0f);
					t = 0.1f / CBattle.m_BtlSpeed;
					m_JumpTimer.MoveTime(1.0f, t, CCounter.EType.Linear);
				}
				// Support, rotation and hero skills, same-side or targetless skills, and a ranged
				// LL enemy's support or normal attack skip the approach: the continuation closes
				// at once.
				if ( m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam || m_SkillParam is CHeroSkillParam  ||
				    m_BaseTarget == null || m_ActUnit.GetType() == m_BaseTarget.GetType() || 
				    (m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged && (m_SkillParam is CSupportSkillParam || m_SkillParam is CNormalAttackParam)))
				{
					CBattle.m_Instance.m_Action.m_bContinuationClosed = true;
					m_Event.AddListener(UpdateMotionStart);
				}
				else 
				{
					// Attacks against the other side start the camera timer, and on the first
					// approach play the first attack camera and wait 0.8333 (ranged) or 0.5
					// (melee) divided by m_BtlSpeed before staging.
					m_CameraTimer.Set(0.0f);
					m_CameraTimer.MoveTime(1.0f, t, CCounter.EType.Linear);
					if( !m_bAttackStartEnd ) {
						var cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
						if (m_ActUnit is CAllyUnit)
						{
							cam.PlayAnime("atk_player1");
						}
						else
						{
							cam.PlayAnime("atk_enemy1");
						}

						if (m_bRanged)
						{
							m_EventTimer.Set(0.0f);
							t = 0.8333333f / CBattle.m_BtlSpeed;
							m_EventTimer.MoveTime(1.0f, t, CCounter.EType.Linear);
						}
						else
						{
							m_EventTimer.Set(0.0f);
							t = 0.5f / CBattle.m_BtlSpeed;
							m_EventTimer.MoveTime(1.0f, t, CCounter.EType.Linear);
						}

						// Registers this command with the other attackers acting together, whose
						// units are staged together in UpdateMotionStart.
						CBattle.m_Instance.m_Action.AddContinuationAtk(this);
						m_Event.AddListener(UpdateMotionStart);
					}
				}
			}
			else if (e.ToString() == "Motion_end")
			{
				// At Motion_end the actor returns to its looping idle animation.
				m_ActUnit.Play("idle_a", true);
			}
			else if (e.ToString() == "Attack_start")
			{
				// During the approach, further events are ignored and a melee actor's animation is
				// paused until UpdateMotionStart resumes it.
				if (!m_bAttackStartEnd)
				{
					m_bIgnoreEvent = true;
					if (!m_bRanged)
					{
						m_ActUnit.Pause();
					}
				}
				else
				{
				    // After the approach, the self timeline is drawn at the actor's current
				    // sorting order.
				    if (this.m_SelfEffectTimelineObj)
				    {
				        PlayableDirectorExtensions play = this.m_SelfEffectTimelineObj.transform.Find("timeline_root")
				            .GetComponent<PlayableDirectorExtensions>();
				        play.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>()
				            .sortingOrder);
				    }
				}
			}
			else if (e.ToString() == "Attack_end")
			{
				// Melee attacks wait 0.05 / m_BtlSpeed before moving back; ranged attacks go
				// straight to the move phase.
				float t = 0.0f;
				if (!m_bRanged)
				{
					m_JumpTimer.Set(0.0f);
					t = 0.05f / CBattle.m_BtlSpeed;
					m_JumpTimer.MoveTime(1.0f, t, CCounter.EType.Linear);
					m_SeqAttackEnd = SeqAttackEnd.WaitJump;
				}
				else
				{
					m_SeqAttackEnd = SeqAttackEnd.Move;
				}
				CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();
				m_Event.AddListener(UpdateAttackEnd);
			}
		}

		/// <summary>
		/// Per-frame listener for the approach and staging. While m_bAttackStartEnd is false it
		/// runs the dash, the camera and the staging of both sides; once the continuation closes it
		/// either switches to UpdateAttackStart or places the actor behind home to wait its turn.
		/// After the approach, when the event timer stops, it starts the attack animation and the
		/// final move into position.
		/// </summary>
		protected virtual void UpdateMotionStart()
		{
			bool bComplete = false;
			m_PosRate.Update();
			m_JumpTimer.Update();
			m_CameraTimer.Update();
			m_EventTimer.Update();
			// The actor is placed from the current rate every frame, so all motion here comes from
			// changing m_PosRate.
			m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
			if ( !m_bAttackStartEnd )
			{
				if (m_JumpTimer.GetPos() == 1.0f)
				{
				    m_JumpTimer.Set(0.0f);
                    if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
	                    m_JumpEffectObj = m_ActUnit.PlayStepJumpEffect(CBattle.m_BtlSpeed);
                    }
					// The dash moves the rate from 0 to 3 over (int)(30 / m_BtlSpeed) steps (15 at
					// double speed), carrying the actor to three times the offset, well past the
					// target.
					m_PosRate.Set(0.0f);
					int time = (int)(30.0f / CBattle.m_BtlSpeed);
					m_PosRate.Move(3.0f, time, CCounter.EType.Linear);
				}
                // Halfway cue: the second attack camera plays when the camera timer reaches 1.
                if ( m_CameraTimer.GetPos() == 1.0f ) {
                    m_CameraTimer.Set(0.0f);
                    var cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
                    if ( this.m_ActUnit is CAllyUnit ) {
                        cam.PlayAnime("atk_player2");
                    } else {
                        cam.PlayAnime("atk_enemy2");
                    }
                }

				// When the event timer stops, this command decides whether it is the last attacker
				// of the group and, if so, stages the scene.
				if ( !m_EventTimer.IsMove() )
				{
					if (m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam || m_SkillParam is CHeroSkillParam ||
						(m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged && 
					     (m_SkillParam is CSupportSkillParam || m_SkillParam is CNormalAttackParam )  )) {
						CBattle.m_Instance.m_Action.m_bContinuationClosed = true;
					} 
					else if (m_bAllAttack && m_bNextAttack)
					{
						// An all-attack with a following attacker releases m_bWait so the next
						// command can run its own approach.
						m_bWait = false;
					}
					else if (this is CCombinationSkillSimple && m_bNextAttack)
					{
						(this as CCombinationSkillSimple).m_bCombinationWait = false;
					}
					else
					{
						// Last attacker: closes the continuation and aims the camera at the target
						// group centre when a target effect exists (normal attacks excepted), or
						// else at the base target.
						CBattle.m_Instance.m_Action.m_bContinuationClosed = true;
						if( !(this is CNormalAttack) && m_SkillParam.m_TgtEffectName != "" ) {
							LookTarget( m_TgtGroupCenterPos );
						} else if( m_BaseTarget != null ) {
							LookTarget( m_BaseTarget );
						}

						if( this is CActiveSkill || this is CCombinationSkillSimple ) {
							if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
								m_BgFillterObj = CResource.LoadPrefab( "AssetData_skill/prefab/Blackout_Askl_FI.prefab",
								                                      "Blackout_Askl", CBattle.m_Instance.GetSkillVFXPool(), UtDefine.EAssetBundleType.Effect );
								if( m_BgFillterObj != null ) {
									int layer_battle_unit = LayerMask.NameToLayer("BattleUnit");
									m_BgFillterObj.SetLayer( layer_battle_unit );
									m_BgFillterObj.transform.position = m_TgtGroupCenterPos;
									m_BgFillterObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().Play();
								}
							}
						}
						CEffect.Stop( "com_step_smoke01" );
						ShowTargetEnemyInfo();

					    // Units staged for the attack: every command in the continuation group for
					    // all-attacks and combination skills, otherwise just this actor.
					    List<AbstractUnit> actUnits = new List<AbstractUnit>();
						if ( m_bAllAttack || this is CCombinationSkillSimple)
						{
							foreach ( CSkillCommand unit in CBattle.m_Instance.m_Action.GetContinuationAtk() )
							{
								if (unit != null)
								{
									actUnits.Add(unit.m_ActUnit);
								}
							}
						}
						else
						{
							actUnits.Add(m_ActUnit);
						}
						
						// Against enemies: acting ally units are moved 100 units along x from
						// their slot positions, other ally units are hidden and remembered, and
						// every living front enemy is shown.
						if ( ( m_ActUnit is CAllyUnit && m_BaseTarget is CEnemyUnit ) ||
						     ( m_ActUnit is CEnemyUnit && m_BaseTarget is CEnemyUnit ) )
						{
							var pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
							foreach ( var item in CUnitManager.m_Instance.GetTmpFrontUnit().Select( (Value, Index)=>new{ Value, Index } ) )
							{
								if (item.Value != null)
								{
									if (actUnits.Contains(item.Value))
									{
										item.Value.m_Spine.transform.position = new Vector3(100.0f, 0.0f, 0.0f) + pos[item.Index];
									}
									else
									{
										item.Value.Hidden();
										if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(item.Value))
										{
											CBattle.m_Instance.m_Action.m_HiddenSpines.Add(item.Value);
										}
									}
								}
							}
							foreach ( var enemy_unit in  CUnitManager.m_Instance.m_FrontEnemyUnits )
							{
								if( enemy_unit.m_Param.IsDead() ) {
									continue;
								}
								enemy_unit.Show();
								if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(enemy_unit))
								{
									CBattle.m_Instance.m_Action.m_HiddenSpines.Remove(enemy_unit);
								}

								CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere").gameObject.SetActive(true);
							}
						}
						else if ( ( m_ActUnit is CAllyUnit && m_BaseTarget is CAllyUnit ) ||
						          ( m_ActUnit is CEnemyUnit && m_BaseTarget is CAllyUnit ) )
						{
							// Against allies: acting enemy units are shifted 100 units back along
							// x, other enemies are hidden, and every living front ally is shown.
							foreach ( var enemy_unit in  CUnitManager.m_Instance.m_FrontEnemyUnits )
							{
								if (actUnits.Contains(enemy_unit))
								{
									enemy_unit.m_Spine.transform.position += new Vector3(-100.0f, 0.0f, 0.0f);
								}
								else
								{
									enemy_unit.Hidden();
									if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(enemy_unit))
									{
										CBattle.m_Instance.m_Action.m_HiddenSpines.Add(enemy_unit);
									}
								}
							}

							foreach ( var ally_unit in CUnitManager.m_Instance.GetTmpFrontUnit() )
							{
								if( ally_unit == null || ally_unit.m_Param.IsDead() ) {
									continue;
								}
								ally_unit.Show();
								if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(ally_unit))
								{
									CBattle.m_Instance.m_Action.m_HiddenSpines.Remove(ally_unit);
								}
							}
						}
					}
				}

				// Once the continuation is closed the approach ends for this command.
				if (CBattle.m_Instance.m_Action.m_bContinuationClosed)
				{
					if (m_BaseTarget == null || m_ActUnit.GetType() == m_BaseTarget.GetType())
					{
						m_bIgnoreEvent = false;
					}
					m_bAttackStartEnd = true;
					// Skills that skip the approach move from home toward the attack spot: the
					// self timeline plays and a melee actor goes from rate 0 to 1 over 0.5 /
					// m_BtlSpeed.
					if (m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam || m_SkillParam is CHeroSkillParam ||
						(m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged &&
						(m_SkillParam is CSupportSkillParam || m_SkillParam is CNormalAttackParam)))
					{
						m_bIgnoreEvent = false;
						m_Event.RemoveListener(UpdateMotionStart);
						m_Event.AddListener(UpdateAttackStart);

						if( m_SelfEffectTimelineObj != null ) {
							PlayableDirectorExtensions play = this.m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
							play.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
							play.Play();
						}
						m_PosRate.Set(0.0f);
						if (!m_bRanged)
						{
							float t = 0.5f / CBattle.m_BtlSpeed;
							m_PosRate.MoveTime(1.0f, t, CCounter.EType.Linear);
						}
						m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
					}
					else
					{
						// Other attackers wait their turn, as given by GetContinuationAtkWaitTime,
						// with the rate at -2, twice the offset behind home; a paused melee actor
						// is resumed in idle.
						int time= CBattle.m_Instance.m_Action.GetContinuationAtkWaitTime(this);
						m_EventTimer.Set(0.0f);
						m_EventTimer.Move(1.0f, time, CCounter.EType.Linear);
						if (!m_bRanged)
						{
							m_ActUnit.Play("idle_a", true);
							m_PosRate.Set(-2.0f);
							m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
							m_ActUnit.Resume();
						}
						else
						{
							m_PosRate.Set(-2.0f);
							m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
						}

						bComplete = true;
					}
				}
			}
			else if ( !m_EventTimer.IsMove() )
			{
				// After the wait, the attack proper starts and UpdateAttackStart takes over the
				// movement.
				m_bIgnoreEvent = false;
				m_Event.RemoveListener(UpdateMotionStart);
				m_Event.AddListener(UpdateAttackStart);

				if (!m_bRanged)
				{
					if( m_SelfEffectTimelineObj != null ) {
						PlayableDirectorExtensions play = this.m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
						play.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
						play.Play();
					}
				}

				// Ranged attacks against the other side move the actor to the Default layer for
				// the attack; Process restores BattleUnit at the end.
				if (m_BaseTarget != null && m_ActUnit.GetType() != m_BaseTarget.GetType())
				{
					if (m_bRanged)
					{
						int layerDefault = LayerMask.NameToLayer("Default");
						m_ActUnit.m_Spine.SetLayer(layerDefault);
					}

					m_ActUnit.Play(m_CharacterAnimeName, false, 0.0f);
					if( m_SpineAttachedTgtEffect ) {
						m_ActUnit.m_MeshRenderer.enabled = false;
					}
				}
				// Melee attackers slide from rate -1 to 1, passing home on the way to the attack
				// spot, over 0.5 / m_BtlSpeed; ranged attackers stay at -1.
				if (!m_bRanged)
				{
					m_PosRate.Set(-1.0f);
					float t = 0.5f / CBattle.m_BtlSpeed;
					m_PosRate.MoveTime(1.0f, t, CCounter.EType.Linear);
				}
				else
				{
					m_PosRate.Set(-1.0f);
				}
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
			}
			CUnitManager.m_Instance.Sorting();
			// Normal attacks stop here and never start the group effects below.
			if( this is CNormalAttack ) {
				return;
			}
			// On completion the group effects start: the self timeline restarts, the acting and
			// target timelines play at sorting order 5000, or plain effects stand in for them when
			// the option is on, and every hit timeline starts at its target's sorting order.
			if (bComplete)
			{
				if( m_SelfEffectTimelineObj != null ) {
					PlayableDirectorExtensions tl = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
					tl.Stop();
					if( !m_bRanged ) {
						tl.SetEffectOrderInLayer( m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder );
						tl.Play();
					}
				} else if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
					if( this is CCombinationSkillSimple ) {
						var act = (m_SkillParam as CCombinationSkillParam).GetDirectionData(m_ActUnit as CAllyUnit);
						var eff_obj = CEffect.Play( act==null?"":act.m_sSelfAni,
											   m_ActUnit.m_Spine.transform, 0, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							m_EffectObjs.Add( eff_obj );
						}
					} else {
						var eff_obj = CEffect.Play( m_SkillParam.m_SelfEffectName,
						                           m_ActUnit.m_Spine.transform, 0, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							m_EffectObjs.Add( eff_obj );
						}
					}
				}
				// 黒フィルタのタイムラインを終了するときに上に来るレイヤーで再生するため,(LateUpdateでtimeline_rootの親のsortingorderを更新している)
				if( m_ActEffectTimelineObj != null ) {
					var tl = m_ActEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
					// 5000 is the sorting order passed to SetEffectOrderInLayer for both group
					// timelines.
					tl.SetEffectOrderInLayer( 5000 );
					tl.Play();
				} else if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
					if( this is CCombinationSkillSimple ) {
						var act = (m_SkillParam as CCombinationSkillParam).GetDirectionData(m_ActUnit as CAllyUnit);
						var eff_obj = CEffect.Play( act==null?"":act.m_sHitAni,
						                           m_ActUnit.m_Spine.transform, 0, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							m_EffectObjs.Add( eff_obj );
						}
					} else {
						var eff_obj = CEffect.Play( m_SkillParam.m_ActEffectName,
											   CBattle.m_Instance.GetVFXPool(), 5000, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							eff_obj.transform.position = m_ActGroupCenterPos;
							m_EffectObjs.Add( eff_obj );
						}
					}
				}
				if( m_TgtEffectTimelineObj != null ) {
					var tl = m_TgtEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
					tl.SetEffectOrderInLayer( 5000 );
					tl.Play();
				} else if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
					if( this is CCombinationSkillSimple ) {
						var act = (m_SkillParam as CCombinationSkillParam).GetDirectionData(m_ActUnit as CAllyUnit);
						var eff_obj = CEffect.Play( act==null?"":act.m_sTgtAni,
											   m_ActUnit.m_Spine.transform, 0, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							m_EffectObjs.Add( eff_obj );
						}
					} else {
						var eff_obj = CEffect.Play( m_SkillParam.m_TgtEffectName,
											   CBattle.m_Instance.GetVFXPool(), 5000, CBattle.m_BtlSpeed );
						if( eff_obj ) {
							eff_obj.transform.position = m_TgtGroupCenterPos;
							m_EffectObjs.Add( eff_obj );
						}
					}
				}
				// Hit timelines are started now; Hit only plays plain hit effects for effects that
				// have no timeline.
				foreach( var item in m_HitEffects ) {
					if( item.m_TimelineObj == null ) {
						continue;
					}
					PlayableDirectorExtensions tl = item.m_TimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
					tl.SetEffectOrderInLayer( item.m_AttachUnit.m_Spine.GetComponent<MeshRenderer>().sortingOrder );
					tl.Play();
				}
			}
		}

		/// <summary>
		/// Waits for the event timer, then moves a melee actor along m_PosRate each frame; when the
		/// rate stops it snaps to the target rate and unregisters.
		/// </summary>
		protected virtual void UpdateAttackStart()
		{
			m_EventTimer.Update();
			if ( m_EventTimer.IsMove() )
			{
				return;
			}
			if (!m_bRanged)
			{

				m_PosRate.Update();
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
				CUnitManager.m_Instance.Sorting();
			}
			if (!m_PosRate.IsMove())
			{
				// Placing at GetTarget puts the actor exactly on the rate's end point in case the
				// last update fell short.
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetTarget() + m_Pos;
				m_Event.RemoveListener(UpdateAttackStart);
			}
		}

		/// <summary>
		/// Plays the next hit step. It is called from Spine events, timeline signals or directly,
		/// and is rate-limited by m_HitWaitCounter. It walks links from m_SkillEffectIdx up to
		/// m_AfterStatusEffectIdx (or the end), stepping past non-limit-break links, and plays one
		/// step of the current one. It pauses before the next resource effect until m_HitNum
		/// reaches m_ResourceHitMax, and once the last link ends it sets m_HitNum to
		/// m_AllEffHitMax.
		/// </summary>
		protected void Hit()
		{
			// Commands with a parent do not play hits themselves.
			if ( this.m_ActResult == null || m_Parent != null ) {
				return;
			}
			var skl_effs = GetSkillEffects();
			if( m_SkillEffectIdx < 0 || m_SkillEffectIdx >= skl_effs.Count() ) {
				return;
			}
			var skl_eff = skl_effs[m_SkillEffectIdx];
			if( skl_eff.IsHitEnd() ) {
				return;
			}
			// A call that comes before m_HitDuration steps have passed is dropped without counting
			// a hit.
			m_HitWaitCounter.Update();
			if (m_HitWaitCounter.IsMove())
			{
				return;
			}
			m_HitWaitCounter.Set(0.0f);
			m_HitWaitCounter.Move(1.0f, m_HitDuration, CCounter.EType.Linear);

			m_HitNum++;
			// Trailing same-side links are left for AfterStatusEffect.
			int idx = m_ActResult.Count;
			if( m_AfterStatusEffectIdx >= 0 ) {
				idx = m_AfterStatusEffectIdx;
			}
			bool bChangeSeHitThrough = false;
			int i = m_SkillEffectIdx;
			while( i < idx )
			{
				skl_eff = skl_effs[i];
				bChangeSeHitThrough |= skl_eff.IsHpDamage();
				// Links whose killer setting has effect type atk are stepped past like
				// non-limit-break links, so no hit of theirs is shown here.
				var skillKiller = DSkillKillerEffectSetting.GetData(skl_eff.m_KillerID);
				var isFxOvrWrite = skillKiller != null && skillKiller.m_sEffType == "atk";
				if (!skl_eff.IsLimitBreak() || isFxOvrWrite)
				{
					++i;
					m_SkillEffectIdx = i;
				}
				else
				{
					// Plays one step of this link; Hit(int) advances m_SkillEffectIdx when the
					// link is finished.
					this.Hit(i);
					if (skl_eff.IsHitEnd() )
					{
						++i;
						// Before a following HP damage or heal link, the walk stops until enough
						// resource hits have been signalled.
						if(i<idx) {
							if( (skl_effs[i].IsHpDamage() || skl_effs[i].IsHpHeal()) ) {
								if( m_HitNum < m_ResourceHitMax ) {
									break;
								}
							}
						} else if(i==idx) {
							// Last link done: the hit count is marked complete, and a smash
							// sequence adds a 20 / m_BtlSpeed-step wait before Process can finish.
							m_HitNum = m_AllEffHitMax;
							if (m_bKeepSmash)
							{
		                        m_WaitDirectionEnd.Set(0.0f);
		                        int time = (int)(20.0f / CBattle.m_BtlSpeed);
		                        m_WaitDirectionEnd.Move(1.0f, time, CCounter.EType.Linear);
							}
						}
					}
					else
					{
						// Link not finished: wait for the next signal while resource hits remain
						// expected.
						if (m_HitNum < m_ResourceHitMax)
						{
							break;
						}
						else if (m_bKeepSmash)
						{
							// Smash sequence: later hits are spaced 18 steps apart by the counter,
							// and timeline signals stop calling Hit.
							m_HitDuration = 18;
							float delay = m_HitDuration / CBattle.m_BtlSpeed;
							m_HitWaitCounter.Move(1.0f, m_HitDuration, CCounter.EType.Linear);
							if (m_SignalDamageList.Count > 0)
							{
								foreach (var sig in m_SignalDamageList)
								{
									sig.m_Action = null;
								}
								m_SignalDamageList.Clear();
							}
							
							break;
						}
						else
						{
							// Otherwise the count is marked complete and the loop keeps calling
							// Hit(i), so the rest of this link plays in this one call.
							m_HitNum = m_AllEffHitMax;
						}
					}
				}
			}
			// A hit stop follows any call that walked over an HP-damage link.
			if (bChangeSeHitThrough)
			{
				HitStop();
			}
		}
		/// <summary>
		/// Displays one stored step of link i_SkillEffectIndex and advances its counters. Steps run
		/// continuation-first: with 2 hits and 3 passes the order is (pass, hit) (0,0), (1,0),
		/// (2,0), (0,1), (1,1), (2,1). Returns false when the index is not the current link or all
		/// hits are done.
		/// </summary>
		private bool Hit(int i_SkillEffectIndex)
		{
			if( m_SkillEffectIdx != i_SkillEffectIndex ) {
				return false;
			}

			var skl_effs = GetSkillEffects();
			var skl_eff = skl_effs[i_SkillEffectIndex];
			var results = m_ActResult[i_SkillEffectIndex].m_Result;
			// results[0].Count equals the link's m_HitMax, the number of hit entries per pass.
			if( skl_eff.m_HitNum >= results[0].Count ) {
				return false;
			}

			// A special skill's main timeline renders on the SpecialSkill layer, so hit effects
			// use that layer too.
			string tmp_layer = "BattleUnit";
			if( this is CSpecialSkill && (this as CSpecialSkill).IsMainEffectTimeline() ) {
				tmp_layer = "SpecialSkill";
			}

			var result = results.Count;
			int i = skl_eff.m_ContinuationNow;
			int j = skl_eff.m_HitNum;
			int num = results[i].Count;
			List<AbstractUnit> targets = results[i][j].Keys.ToList<AbstractUnit>();
			// System effects show only the exc_177 sphere gain on the actor, with its detail text
			// and icon, and add it to the sphere panel and achievements.
			if( skl_eff.m_TargetID == DSkillDefine.TARGET_SYSTEM ){
				var rslt = results[i][j][m_ActUnit];
				if( skl_eff.m_SkillEffectID == "exc_177" && rslt.m_SphereEff > 0 ) {
					DSkillEffectDetailListData data = DSkillEffectDetailList.GetData( skl_eff.m_SkillEffectID );
					Sprite icon_image = null;
					if( data.m_sIconImg != "" ) {
						icon_image = CResource.LoadSpriteCreate( "Buff/"+data.m_sIconImg+".png" , UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f );
					}
					CBattleUI.m_Instance.CreateAddStatusEffectUI( m_ActUnit, data.m_sDispText, CBtlUiValue.FontType.Resist, icon_image );
		            CBattleUI.m_Instance.m_BtlUiInfoPanel.AddSphere( rslt.m_SphereEff, true );
		            CBattle.m_Instance.m_Achievement.m_SphereEffectGen += rslt.m_SphereEff;
				}
			} else {
				// Targeted effects replay each stored target's result; targets missing from this
				// hit's dictionary show nothing.
				foreach( var target in targets ) {
					if( target == null ) {
						continue;
					}
					var rslt = results[i][j][target];
					// Queued on the target until AfterProcess clears it.
					target.m_TakenActionResult.Add(rslt);
					GameObject obj = null;
					Vector3 scale = new Vector3( 1,1,1 );
					if( m_ActUnit.m_SkeletonAnimation != null ) {
						scale = new Vector3( m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1 );
					}
					Vector3 rot = new Vector3(0,0,0);
					bool bHitCriticalEffect = false;
					bool bNewEffect = false;
					// 予想外の条件が入って、SpecialSkill指定で呼ばれているやつを
					// 回避
					bool bMe = true;
					// Within a special skill's main timeline, popups appear only for targets whose
					// spine is on the SpecialSkill layer.
					if( this is CSpecialSkill && (this as CSpecialSkill).IsMainEffectTimeline() ) {
						bMe = target.m_Spine.layer == LayerMask.NameToLayer("SpecialSkill");
					}
					// NoEffect results show their placeholder popup and nothing else.
					if (rslt.m_HitType == BattleDefine.HitType.NoEffect)
					{
						if (rslt.m_bShowHitUI && bMe)
						{
							target.AddStatusEffectPopup(rslt.m_NewStatusEffect);
						}
					}
					else
					{
						if (rslt.m_NewStatusEffect.Count > 0)
						{
							bNewEffect = true;
							if (rslt.m_bShowHitUI && bMe)
							{
								target.AddStatusEffectPopup(rslt.m_NewStatusEffect);
							}
						}
						else if(rslt.m_SkillEffectResult == CSkillEffect.AddResult.NoEffect ||
							rslt.m_SkillEffectResult == CSkillEffect.AddResult.Miss ||
							rslt.m_SkillEffectResult == CSkillEffect.AddResult.Resist ){
							if (rslt.m_bShowHitUI && bMe)
							{
								target.AddStatusEffectPopup(new CStatusEffect(rslt.m_SkillEffectResult));
							}
						}

						// HitCallback fires for every result that is not NoEffect, before any
						// numbers are shown.
						skl_eff.HitCallback();
						long tmp;
						// Heal and drain are shown before damage; drain is shown on the actor.
						tmp = rslt.m_Heal;
						if( tmp >= 0L ) {
							ShowHpHealUI( target, tmp );
						}
						tmp = rslt.m_AbsorbHpValue;
						if( tmp >= 0L ) {
							ShowHpHealUI( m_ActUnit, tmp );
						}
						tmp = rslt.m_Damage;
						// Instant death sets the displayed HP to 0 and shows the effect's detail
						// text instead of a damage number.
						if( rslt.m_bInstantDeath ) {
							target.m_Param.m_HpUI = 0L;
							DSkillEffectDetailListData data = DSkillEffectDetailList.GetData( skl_eff.m_SkillEffectID );
							CBattleUI.m_Instance.CreateAddStatusEffectUI( target, data.m_sDispText, CBtlUiValue.FontType.Resist );
							if( !(this is CSpecialSkill) ) {
								if( target.m_Param.m_HpUI == 0L && !IsUsedGuts(target) && rslt.m_bDead ) {
									target.EntryActDead(rslt.m_bSmash);
									CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();
								}
							}
						} else if( tmp >= 0L ) {
							// Damage above zero on another unit plays knockback for smash hits,
							// otherwise the damage voice and the dmg_a animation followed by idle.
							if( tmp > 0L && m_ActUnit != target )
							{
								if( rslt.m_bSmash ) {
									target.PlayKnockback();
								} else {
									CBattle.m_Instance.PlayVoice( target, CGameVoice.Category.damage );
									target.Play("dmg_a", false);
									target.PlayAdd("idle_a", true);
								}
							}
							BattleDefine.HitType type = rslt.m_HitType;
							bool critical = rslt.m_bCritical;
							bHitCriticalEffect = bHitCriticalEffect ? true : bHitCriticalEffect;
							// Overkill starts its animation only once per command; special and
							// combination-special skills close it right away.
							if( rslt.m_bOverkill ) {
								if( m_bShowStartOverkill ) {
									CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().StartOverkillAnime();
									m_bShowStartOverkill = false;
									if( this is CSpecialSkill || this is CCombinationSkillSp ) {
										CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();
									}
								}
								m_bOverkill = true;
							}
							// Damage numbers also feed m_TotalDamage and m_DamageCount for the
							// total-damage panel.
							ShowHpDamageUI( target, tmp, critical, m_SkillParam.m_Category, type, rslt.m_bSmash );
							m_TotalDamage += tmp;
							m_DamageCount++;
							target.m_StatusEffectMgr.Delete("abnml_78");
						}
						// Outside special skills, the death animation plays once the displayed HP
						// is 0, guts did not save the unit, and the result is marked dead.
						if (!(this is CSpecialSkill) && target.m_Param.m_HpUI == 0L && !IsUsedGuts(target))
						{
							if(rslt.m_bDead) {
								target.EntryActDead(rslt.m_bSmash);
								CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();
							}
						}
						if( rslt.m_SPDamage >= 0L ) {
							if( skl_eff.m_SkillEffectID == "rcvr_17" ) { // 気力減少(攻撃するユニットのSPを減少させる）
								if( target.m_Param is CAllyParam ) {
									CAllyParam param = target.m_Param as CAllyParam;
									if( rslt.m_SPDamage > 0L ) {
										(target as CAllyUnit).m_RotationPanel.ApplySpBarAsync(param.m_SpUI - (int)rslt.m_SPDamage, 0, true);
										param.m_SpUI = param.m_Sp; // 固定値・割合設定ではSP減少が起こらないバグの対応
									}
								}
							} else if( skl_eff.m_SkillEffectID == "rcvr_18" ) { // 捕食（攻撃するユニットのSPが増加する）
								if( m_ActUnit.m_Param is CAllyParam ) {
									CAllyParam param = m_ActUnit.m_Param as CAllyParam;
									if( rslt.m_SPDamage > 0L ) {
										(m_ActUnit as CAllyUnit).m_RotationPanel.ApplySpBarAsync(param.m_SpUI - (int)rslt.m_SPDamage, 0, true);
										param.m_SpUI = param.m_Sp; // 固定値・割合設定ではSP減少が起こらないバグの対応
									}
								}
							} else {
								// Plain SP damage lowers the ally's displayed SP by the stored
								// amount, animating the bar from the old display value.
								if( target.m_Param is CAllyParam ) {
									CAllyParam param = target.m_Param as CAllyParam;
									if( rslt.m_SPDamage > 0L ) {
										(target as CAllyUnit).m_RotationPanel.ApplySpBarAsync(param.m_SpUI - (int)rslt.m_SPDamage, 0, true);
										param.m_SpUI -= (int)rslt.m_SPDamage;
									}
								}
							}
						}

						// SP heal raises an ally's displayed SP by the stored amount.
						if( rslt.m_SPHeal >= 0L ) {
							CAllyParam param = target.m_Param as CAllyParam;
							if( param != null ) {
								if( rslt.m_SPHeal > 0L ) {
									(target as CAllyUnit).m_RotationPanel.ApplySpBarAsync(param.m_SpUI + (int)rslt.m_SPHeal, 0, true);
									param.m_SpUI += (int)rslt.m_SPHeal;
								}
							}
						}

						// Ally attackers animate every ally listed in the hit's m_SpGen; enemy
						// attackers only the struck ally's own entry, and only when it is above
						// zero.
						if( m_ActUnit is CAllyUnit ) {
							CAllyUnit ally_unit = null;
							CAllyParam param = null;
							foreach( var gen in rslt.m_SpGen ) {
								ally_unit = gen.Key as CAllyUnit;
								if( ally_unit == null ) {
									continue;
								}
								param = ally_unit.m_Param as CAllyParam;
								ally_unit.m_RotationPanel.ApplySpBarAsync(param.m_SpUI + gen.Value, 0, true);
								param.m_SpUI += gen.Value;
							}
						} else if( m_ActUnit is CEnemyUnit ) {
							CAllyUnit ally_unit = target as CAllyUnit;
							if( ally_unit != null ) {
								CAllyParam param = ally_unit.m_Param as CAllyParam;
								// 初期値をマイナスにして減らしていない。マイナスは予めマイナスで保存している。
								if( rslt.m_SpGen.ContainsKey(ally_unit) && rslt.m_SpGen[ally_unit] > 0 ) {
									ally_unit.m_RotationPanel.ApplySpBarAsync(param.m_SpUI + rslt.m_SpGen[ally_unit], 0, true);
									param.m_SpUI += rslt.m_SpGen[ally_unit];
								}
							}
						}

						// 余ったSPで抑止力を加算
						if (!m_SphereObjs.ContainsKey(target))
						{
							m_SphereObjs.Add(target, new List<GameObject>());
						}
						// Sphere value generated by this hit is pooled on the target, using the
						// target's object list from m_SphereObjs.
						CBattle.m_Instance.m_Sphere.Pool( target, rslt.m_SphereGen, m_SphereObjs[target] );
						if ( bHitCriticalEffect && CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
							obj = PlayEffect( target, "cmn_hit_critical", "center", scale, rot, CBattle.m_BtlSpeed, tmp_layer );
							m_EffectObjs.Add(obj);
						}
						// 追加ヒットで必ずenum.Count == 0になるため
						if ( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
							if( tmp != 0L ) {
								// When no hit timeline exists for this effect index, the plain
								// effect named by the top-level effect whose chain contains this
								// link is played on the target, once.
								foreach( var item in m_HitEffects ) {
									if( item.m_EffectIdx == i_SkillEffectIndex ) {
										if( item.m_TimelineObj != null ) { // エフェクト優先
											break;
										}
										if( item.m_AttachUnit == target ) {
											var tmp_eff = m_SkillParam.m_Effects.Find( x=>{
												CSkillEffect work = x.m_SkillEffect;
												do {
													if( work == skl_eff ) {
														return true;
													}
													work = work.m_Child;
												} while( work != null );
												return false;
											});
											if(!string.IsNullOrEmpty(tmp_eff.m_EffectName))
											{
												obj = PlayEffect(target, tmp_eff.m_EffectName, "root", scale, rot, CBattle.m_BtlSpeed, tmp_layer);
											}
											m_EffectObjs.Add(obj);
											break;
										}
									}
								}
							}
						}
						// Without a new status effect, the link's own effect and sound play on the
						// target; with one, the popup stands in for them.
						if( !bNewEffect ) {
							if ( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
								obj = PlayEffect( target, skl_eff.m_EffectName, "root", scale, rot, CBattle.m_BtlSpeed , tmp_layer);
								m_EffectObjs.Add(obj);
							}
							if( !string.IsNullOrEmpty(skl_eff.m_SeName) )
							{
								CSound.PlaySE( skl_eff.m_SeName );
							}
						}
					}
				}
			}

			j++;
			skl_eff.m_ContinuationNow++;
			// Continuation passes advance first; the hit number moves on only when every pass of
			// the current hit has played.
			if( skl_eff.m_ContinuationNow >= skl_eff.m_ContinuationCount  ) {
				skl_eff.m_HitNum++;
				skl_eff.m_ContinuationNow = 0;
			}
			// A finished link moves m_SkillEffectIdx on, so the next Hit call works on the
			// following link.
			if( skl_eff.IsHitEnd() ) {
				m_SkillEffectIdx++;
			}
			return true;
		}

		/// <summary>
		/// Per-frame listener for the return after Attack_end. WaitJump waits for the jump timer,
		/// then moves the rate from 1 to 0 for skills that skip the approach, or to -1.5 for
		/// others, over (int)(20 / m_BtlSpeed) steps. Move applies the rate and, when it stops,
		/// sets m_bAttackEnd and unregisters.
		/// </summary>
		protected virtual void UpdateAttackEnd()
		{
			switch (m_SeqAttackEnd)
			{
			case SeqAttackEnd.WaitJump:
				m_JumpTimer.Update();
				if (!m_JumpTimer.IsMove())
				{
					m_JumpTimer.Set(0.0f);
					m_PosRate.Set(1.0f);
					int time = (int)(20.0f / CBattle.m_BtlSpeed);
					if (m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam || m_SkillParam is CHeroSkillParam ||
						(m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged &&
						(m_SkillParam is CSupportSkillParam || m_SkillParam is CNormalAttackParam)))
					{
						m_PosRate.Move(0.0f, time, CCounter.EType.Linear);
					}
					else
					{
						m_PosRate.Move(-1.5f, time, CCounter.EType.Linear);
					}

					m_SeqAttackEnd = SeqAttackEnd.Move;
				}
				break;
			case SeqAttackEnd.Move:
				m_PosRate.Update();
				m_ActUnit.m_Spine.transform.position = m_PosOffset * m_PosRate.GetPos() + m_Pos;
				if (!m_PosRate.IsMove())
				{
					m_bAttackEnd = true;
					m_Event.RemoveListener(UpdateAttackEnd);

					var normalAttack = this as CNormalAttack;
					if (normalAttack != null)
					{
						if (!normalAttack.m_bFriendlyFire)
						{
							// Normal attacks that are not friendly fire set the mesh material
							// colour to white with zero alpha, except for a ranged LL enemy.
							if( !(this.m_ActUnit is CEnemyUnit) || this.m_ActUnit.m_Param.m_Size != BattleDefine.UnitSize.LL || !this.m_bRanged) {
								this.m_ActUnit.m_MeshRenderer.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.0f));
							}
						}
						
						// Normal attacks show the total-damage panel here when more than one hit
						// was displayed.
						if( m_DamageCount > 1L ) {
							CBattleUI.m_Instance.ShowTotalDamage( m_TotalDamage, m_bAllAttack );
						}		
					}
				}
				break;
			}
			CUnitManager.m_Instance.Sorting();
		}

		/// <summary>
		/// Plays the buff camera animation and moves the camera to the actor; support, rotation and
		/// hero skills and a ranged LL enemy's support or normal attack skip it.
		/// </summary>
		private System.Collections.IEnumerator StartActivateEffect()
		{
			if (m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam || m_SkillParam is CHeroSkillParam ||
			    (m_ActUnit is CEnemyUnit && m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL && m_bRanged &&
			     (m_SkillParam is CSupportSkillParam || m_SkillParam is CNormalAttackParam)))
			{
				yield break;
			}

			var cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			if (m_ActUnit is CAllyUnit)
			{
				cam.PlayAnime("buff_player");

				float z = cam.gameObject.transform.position.z;
				cam.Move(m_ActUnit.m_Spine, 0, new Vector3(0.0f, 0.0f, z), CCounter.EType.Linear);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				cam.PlayAnime("buff_enemy");

				float z = cam.gameObject.transform.position.z;
				cam.Move(m_ActUnit.m_Spine, 0, new Vector3(0.0f, 0.0f, z), CCounter.EType.Linear);
			}
			else
			{
				yield break;
			}

			yield break;
		}

		/// <summary>
		/// Coroutine that shows the precomputed skill. Order matters: effects are loaded before any
		/// hit so signals and hit counts are ready, BeforeStatusEffect runs before SetMoveOffset
		/// and the attack animation, the main wait loop drives m_Event until every condition
		/// clears, then the camera and units are restored, AfterStatusEffect plays trailing
		/// effects, effects are destroyed and AfterProcess wraps up.
		/// </summary>
		public override IEnumerator Process()
		{
			// A command without results, or one with a parent, only releases m_bWait.
			if (m_Parent != null || m_ActResult == null)
			{
				m_bWait = false;
				yield break;
			}

			CBattle.Log("[direction start] " + m_SkillParam.GetLogName());
			// Resets the skill's hit counters and sets the skill as in use again, since PreCalc
			// cleared it.
			m_SkillParam.InitHitNum();
			m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;
			// Without dir_dmg_14 the smash trigger is reset before display.
			if( !m_bKeepSmash ) {
				CBattle.m_Instance.m_Action.m_SmashTrigger.Initialize();
			}
			m_SkillParam.AddUsedCount();
			if( m_ActUnit is CAllyUnit ) {
				(m_ActUnit as CAllyUnit).m_RotationPanel.ApplySkillShortcut();
			}

			// Loads timelines and fixes m_ResourceHitMax before any hit can fire.
			LoadEffectTimeline();

      		// Shows the skill-name bar for ally active and support skills and for every enemy
      		// skill.
      		Transform parent = CBattleUI.m_CanvasRectTransform.Find("SafeArea");      
			if( m_ActUnit is CAllyUnit ) {
				if( this is CActiveSkill ) {
					(CResource.LoadPrefab("information/ActionInfoActiveSkl_Var.prefab", "ActionInfoActiveSkl_Var", parent, UtDefine.EAssetBundleType.UI_Battle)).GetComponent<CBtlUiActionInfoBar>().SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);
				} else if( this is CSupportSkill ) {
					(CResource.LoadPrefab("information/ActionInfoSupportSkl_Var.prefab", "ActionInfoSupportSkl_Var", parent, UtDefine.EAssetBundleType.UI_Battle).GetComponent<CBtlUiActionInfoBar>()).SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);
				}
			} 
			else if ( m_ActUnit is CEnemyUnit )
			{
				(CResource.LoadPrefab("information/ActionInfoEnemySkl_Var.prefab", "ActionInfoEnemySkl_Var", parent, UtDefine.EAssetBundleType.UI_Battle)).GetComponent<CBtlUiActionInfoBar>().SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);
			}

			// カメラが動いてるからチェック
			CBattleCamera cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			// One 0.1 s wait when the camera is not yet at the actor.
			if( !m_bAttackStartEnd ) {
				if( cam.transform.position != m_ActUnit.m_Spine.transform.position ) {
					yield return new WaitForSeconds(0.1f);
				}
			}

			// Attack skills hide the opposing side before the animation, except for a ranged LL
			// enemy's normal attack; hidden units are remembered so RevertCamera can bring them
			// back.
			if ( !(this.m_SkillParam is CRotationSkillParam) && !(this.m_SkillParam is CSupportSkillParam) &&
			    !(this.m_SkillParam is CHeroSkillParam ) )
			{
				if ( !(this.m_ActUnit is CEnemyUnit) || this.m_ActUnit.m_Param.m_Size != BattleDefine.UnitSize.LL ||
				    !this.m_bRanged || !(this.m_SkillParam is CSupportSkillParam) && !(this.m_SkillParam is CNormalAttackParam))
				{
					if (m_ActUnit is CAllyUnit)
					{
						foreach (CEnemyUnit enemyUnit in CUnitManager.m_Instance.m_FrontEnemyUnits)
						{
							if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(enemyUnit))
							{
								enemyUnit.Hidden();
								CBattle.m_Instance.m_Action.m_HiddenSpines.Add(enemyUnit);
								CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere").gameObject.SetActive(false);

								var param = enemyUnit.m_Param as CEnemyParam;
								param?.m_InfoUI.HiddenEnemyInfo();
							}
						}
					}
					else if (m_ActUnit is CEnemyUnit)
					{
						foreach (CAllyUnit allyUnit in CUnitManager.m_Instance.GetTmpFrontUnit())
						{
							if (allyUnit == null)
							{
								continue;
							}
							if (!CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(allyUnit))
							{
								allyUnit.Hidden();
								CBattle.m_Instance.m_Action.m_HiddenSpines.Add(allyUnit);
							}
						}
					}
				}
			}

			yield return StartActivateEffect();

			CSound.PlaySE( 30009 ); // ざしゅっ(ぽんっ)

			// 使用スキル演出（画面左下を参照）
			if( CGameWork.m_OptionData.m_bGraphicBtlBgAnime ) {
				// Per-kind activation effect, 2.5 times larger for LL units; only active skills
				// wait for it to finish.
				GameObject eff_obj = null;
				string eff_name = "";
				if( this.m_SkillParam is CActiveSkillParam ) {
					eff_name = "cmn_personal_active";
				} else if( this.m_SkillParam is CSupportSkillParam ) {
					eff_name = "cmn_personal_support";
				} else if( this.m_SkillParam is CRotationSkillParam ) {
					eff_name = "cmn_personal_rotation";
				}
				if(eff_name != "") {
					Vector3 scale = new Vector3(1.0f,1.0f,1.0f);
					if( m_ActUnit.m_SkeletonAnimation != null ) {
						scale = new Vector3( m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f );
						if (this.m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL)
						{
							scale *= 2.5f;
						}
					}
					eff_obj = m_ActUnit.PlayEffect( eff_name, "center", scale, new Vector3(0,0,0), CBattle.m_BtlSpeed , "BattleUnit");
					m_EffectObjs.Add( eff_obj );
					if( this.m_SkillParam is CActiveSkillParam ) {
						var skill_wait = new WaitWhile(()=>{
								return CEffect.IsPlay(eff_obj);
							});
						yield return skill_wait;
					}
				}
			}
			if( m_SkillParam is CActiveSkillParam ) {
				CBattle.m_Instance.PlayVoice( this.m_ActUnit, m_SkillParam.m_PlayVoiceCategory, false );
			} else if( m_SkillParam is CSupportSkillParam ) {
				CBattle.m_Instance.PlayVoice( this.m_ActUnit, m_SkillParam.m_PlayVoiceCategory, true );
			}

			// Leading effects and passive popups finish before the actor moves.
			yield return BeforeStatusEffect();
			// 移動設定
			this.SetMoveOffset();

			// SetMoveOffset runs just before this, so the base target reflects the computed
			// results.
			m_SkillParam.CheckAnimation();
			m_ActUnit.Play(m_CharacterAnimeName, false, 0.0f);
			if( m_SelfEffectTimelineObj != null ) {
				PlayableDirectorExtensions play = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
				play.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
				play.Play();
			}
			if( m_SkillParam is CRotationSkillParam ) {
				CBattle.m_Instance.PlayVoice( m_ActUnit, m_SkillParam.m_PlayVoiceCategory, false );
			}
			// Hero skills skip Spine events and play their hits with one direct call.
			if (this is CHeroSkill) // タイムライン関係のエフェクトを全て出さないようにしているため
			{
				Hit();
			}
			else
			{
				AddInitEvent();
				// Each frame the predicate re-enables hit stop, ticks m_WaitDirectionEnd, and
				// keeps waiting while Motion_end or the return has not been reached, any timeline
				// or effect is playing, hits remain, the actor is still moving, or the smash wait
				// runs. Each iteration invokes the m_Event listeners before yielding.
				var wait = new WaitWhile( () => {
						m_bPermitHitStop = true;
						m_WaitDirectionEnd.Update();
					    bool bEffPlay1 = false;
					    foreach( var item in m_HitEffects ) {
					        if( item.m_TimelineObj != null ) {
					            if( item.m_TimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect() ) {
					                bEffPlay1 = true;
					                break;
					            }
					        }
						}
						bool bEffPlay2 = false;
						foreach( var item in m_EffectObjs ) {
							if( item == null ) {
								continue;
							}
							if( CEffect.IsPlay(item) ) {
								bEffPlay2 = true;
								break;
							}
						}
					    bool bEffPlay3 = m_SelfEffectTimelineObj != null ? m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect() : false;
					    bool bEffPlay4 = m_TgtEffectTimelineObj != null ? m_TgtEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect() : false;
						bool bEffPlay5 = m_ActEffectTimelineObj != null ? m_ActEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect() : false;
						return ( m_EventName != "Motion_end" || !m_bAttackEnd ) || bEffPlay3 ||  bEffPlay4 || bEffPlay5 || bEffPlay2 || bEffPlay1 ||
						m_HitNum < m_AllEffHitMax || m_PosRate.IsMove() || m_WaitDirectionEnd.IsMove();
					});
				while (wait.MoveNext())
				{
					if( m_Event != null ) {
						m_Event.Invoke();
					}
					yield return null;
				}
				// Puts the actor back at its home position.
				m_ActUnit.m_Spine.transform.position = m_Pos;
				CUnitManager.m_Instance.Sorting();
			}

			CBattle.Log("[direction end] " + m_SkillParam.GetLogName());
			// Ranged attacks return the actor to the BattleUnit layer.
			if (m_bRanged)
			{
				int layerBattleUnit = LayerMask.NameToLayer("BattleUnit");
				m_ActUnit.m_Spine.SetLayer(layerBattleUnit);
			}

			if( !CBattleTutorial.m_Instance.m_bFreeSelect ){

				var skill_wait = new WaitWhile(()=>(CBattleTutorial.m_Instance.m_bStopSkillCommand));
				yield return skill_wait;

			}
			
			// The camera is reset and hidden units are shown before the trailing effects play.
			RevertCamera();

			if( m_SpineAttachedTgtEffect ) {
				m_ActUnit.m_MeshRenderer.enabled = true;
			}
			// Shows the total when more than one hit was displayed.
			if( m_DamageCount > 1L ) {
				CBattleUI.m_Instance.ShowTotalDamage( m_TotalDamage, false );
			}
			// Stops listening to Spine events before AfterStatusEffect, so its hits cannot be
			// retriggered by animation events.
			DelInitEvent();

			// 付加処理
			yield return AfterStatusEffect();

			// Timelines and effects are torn down before AfterProcess refreshes the UI.
			DestroyEffect();
			yield return AfterProcess();
		}

		/// <summary>
		/// Destroys every timeline this command loaded and stops its loose effects; fields are
		/// nulled and the effect list is emptied so nothing is touched twice.
		/// </summary>
		protected virtual void DestroyEffect()
		{
			// 自分の演出
			if( m_SelfEffectTimelineObj != null )
			{
				GameObject.Destroy(m_SelfEffectTimelineObj);
				m_SelfEffectTimelineObj = null;
			}
			// 行動対象グループ全体演出
			if( m_ActEffectTimelineObj != null )
			{
				GameObject.Destroy(m_ActEffectTimelineObj);
				m_ActEffectTimelineObj = null;
			}
			// 対象グループ全体演出
			if( m_TgtEffectTimelineObj != null )
			{
				GameObject.Destroy(m_TgtEffectTimelineObj);
				m_TgtEffectTimelineObj = null;
			}
			// Attack ヒット演出
			for( int i = 0; i < m_HitEffects.Count; i++ ) {
				var item = m_HitEffects[i];
				if( item.m_TimelineObj == null ) {
					continue;
				}
				GameObject.Destroy(item.m_TimelineObj);
				item.m_TimelineObj = null;
			}
			// Loose effects are stopped through CEffect rather than destroyed.
			for( int i = 0; i < m_EffectObjs.Count; i++ ) {
				if( m_EffectObjs[i] == null ) {
					continue;
				}
				CEffect.Stop(m_EffectObjs[i]);
				m_EffectObjs[i] = null;
			}
			m_EffectObjs.Clear();
			if( m_BgFillterObj != null ) {
				GameObject.Destroy(m_BgFillterObj);
				m_BgFillterObj = null;
			}
		}

		/// <summary>
		/// 敵情報表示 
		/// </summary>
		protected void ShowTargetEnemyInfo()
		{
			// Shows info panels only for front enemies targeted by any link of any effect and
			// hides the rest; nothing changes when no enemy is targeted.
			List<int> tgtIdxs = new List<int>();

			var targetDic = GetTarget();
			foreach( var item in m_SkillParam.m_Effects ) {
				CSkillEffect eff = item.m_SkillEffect;
				List<AbstractUnit> tmpTarget = new List<AbstractUnit>();
				do {
					foreach( var target in targetDic[eff] ) {
						CEnemyUnit enemy	= target as CEnemyUnit;
						if( enemy == null || tmpTarget.Contains(target) ) {
							continue;
						}
						tmpTarget.Add(target);
						// Front-enemy slot indices are collected without duplicates across all
						// effects.
						int idx	= CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf( enemy );
						if( !tgtIdxs.Contains(idx) ) {
							tgtIdxs.Add( idx );
						}
					}
					eff = eff.m_Child;
				}while( eff != null && targetDic.ContainsKey(eff) );
			}
			if( tgtIdxs.Count > 0 ) {
				if( !CBtlUiSpine.m_Instance.IsShowEnemyInfoParent() ) {
					CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
				}
				for( int i = 0; i < CUnitManager.m_Instance.m_FrontEnemyUnits.Count; i++ ) {
					CBtlUiEnemyUI enmyUI = CBtlUiSpine.m_Instance.GetEnemyUI(i);
					if( enmyUI == null ) {
						continue;
					}
					if( tgtIdxs.Contains(i) ) {
						enmyUI.ShowEnemyInfo();
						enmyUI.m_bUpdateInfoPos = true;
					} else {
						enmyUI.HiddenEnemyInfo();
					}
				}
			}
		}
		/// <summary>
		/// Plays the third attack camera animation for the actor's side and moves the camera to the
		/// given unit; does nothing for null.
		/// </summary>
		protected void LookTarget( AbstractUnit i_Target )
		{
			if (i_Target == null)
			{
				return;
			}
			var cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			if (m_ActUnit is CAllyUnit)
			{
				cam.PlayAnime("atk_player3");
			}
			else
			{
				cam.PlayAnime("atk_enemy3");
			}
			cam.Move(i_Target.m_Spine, 0, new Vector3(0f,0f,0f), CCounter.EType.Linear);
		}
		/// <summary>
		/// Same as LookTarget(AbstractUnit) but aims at a world position, as used for the target
		/// group centre.
		/// </summary>
		protected void LookTarget(Vector3 i_LookPos) {
			var cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			if (m_ActUnit is CAllyUnit) {
				cam.PlayAnime("atk_player3");
			} else {
				cam.PlayAnime("atk_enemy3");
			}
			cam.Move(i_LookPos, 0, new Vector3(0f,0f,0f), CCounter.EType.Linear);
		}

		/// <summary>
		/// True once Hit has played at least as many steps as PreCalc expected.
		/// </summary>
		public bool IsAllHitEnd()
		{
			return m_HitNum >= m_AllEffHitMax;
		}

		/// <summary>
		/// Decides whether a hit lands. A target's active exc_60 effect is marked Used and turns
		/// the hit into Avoidance, unless the attacker has an active exc_61 effect, in which case
		/// that one is marked Used as well and the hit stands. If the hit still stands, exc_62
		/// against exc_63 works the same way for Invincible. Either outcome also zeroes the
		/// target's pending true damage.
		/// </summary>
		protected virtual BattleDefine.HitType CheckHitDamage(AbstractUnit i_Target)
		{
			BattleDefine.HitType ret = BattleDefine.HitType.Hit;

			//回避
			var avoidStatusEffects = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_60")
				.Where(x => x.m_ActiveState != CStatusEffect.ActiveState.None).ToArray();
			// Active means any state other than None; only the first matching effect on each side
			// is consumed.
			if( avoidStatusEffects.Length > 0 ) {
				avoidStatusEffects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
				var attackerStatusEffects = this.m_ActUnit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_61")
					.Where(x => x.m_ActiveState != CStatusEffect.ActiveState.None).ToArray();
				if( attackerStatusEffects.Length == 0 ) {
					ret = BattleDefine.HitType.Avoidance;
					this.GetTargetContext(i_Target).m_TrueDamage = 0L;
				}
				else {
					attackerStatusEffects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
				}
			}
			
			//無敵
			var invincibleStatusEffects = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_62")
				.Where(x => x.m_ActiveState != CStatusEffect.ActiveState.None).ToArray();
			if( ret == BattleDefine.HitType.Hit && invincibleStatusEffects.Count() > 0 ) {
				invincibleStatusEffects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
				var attackerStatusEffects = this.m_ActUnit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_63")
					.Where(x => x.m_ActiveState != CStatusEffect.ActiveState.None).ToArray();
				if( attackerStatusEffects.Length == 0 ) {
					ret = BattleDefine.HitType.Invincible;
					this.GetTargetContext(i_Target).m_TrueDamage = 0L;
				}
				else {
					attackerStatusEffects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
				}
			}
			
			return ret;
		}


		/// <summary>
		/// Marks type matchups for effects dir_dmg_1 and dir_dmg_14 only. A magnification above 1
		/// makes the hit Weak, below 1 Resist; exactly 1 or a missing entry leaves the hit type
		/// unchanged.
		/// </summary>
		protected void GetDamageTypeCompatibility(AbstractUnit i_Target, CSkillEffect i_SkillEffect, string i_TypeID, CHitContext i_HitContext)
		{
			if (i_SkillEffect.m_SkillEffectID == "dir_dmg_1" || i_SkillEffect.m_SkillEffectID == "dir_dmg_14" )
			{
				var typeData = DCharacterType.GetData(i_TypeID);
				if (typeData.m_MagData.ContainsKey(i_Target.m_Param.m_TypeID))
				{
					if(typeData.m_MagData[i_Target.m_Param.m_TypeID] > 1)
					{
						i_HitContext.m_HitType = BattleDefine.HitType.Weak;
						return;
					}
					else if (typeData.m_MagData[i_Target.m_Param.m_TypeID] < 1)
					{
						i_HitContext.m_HitType = BattleDefine.HitType.Resist;
					}
				}
			}
		}

		/// <summary>
		/// Virtual so derived commands can change how damage numbers appear.
		/// </summary>
		public virtual void ShowHpDamageUI( AbstractUnit i_Unit, long i_Value, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType, bool i_bSmash ) {
			i_Unit.ShowHpDamageUI( i_Value, i_bCritical, i_AtkCat, i_HitType, i_bSmash );
		}
		public virtual void ShowHpHealUI( AbstractUnit i_Unit, long i_Value ) {
			i_Unit.ShowHpHealUI( i_Value, false, BattleDefine.HitType.Hit );
		}

		/// <summary>
		/// Briefly freezes game time on a damaging hit; special skills and combination-special
		/// skills never freeze.
		/// </summary>
		protected void HitStop()
		{
		    if (this is CSpecialSkill || this is CCombinationSkillSp)
		    {
		        return;
		    }
			CBattle.m_Instance.StartCoroutine( _HitStop() );
		}
		
		private IEnumerator _HitStop()
		{
			if( !m_bPermitHitStop ) {
				yield break;
			}
			m_bPermitHitStop = true;
			// Freezes Time.timeScale for 0.08 real seconds, then restores 1.
			Time.timeScale = 0.0f;
			yield return new WaitForSecondsRealtime( 0.08f );
			Time.timeScale = 1.0f;
		}

		/// <summary>
		/// Saves a unit at 0 HP. Once guts has fired for the unit in this command, later calls
		/// return true without healing again. Otherwise an active guts effect heals the unit by its
		/// value, counts an act, and records the value for AfterProcess to display. Returns false
		/// when neither applies.
		/// </summary>
		public bool ProcGuts( AbstractUnit i_Target )
		{
			TargetSkillContext context = GetTargetContext( i_Target );
			var gutsStatusEffect = context.m_GutsActive;
			if( context.m_GutsValue > 0L ) {
				return true;
			}

			if (gutsStatusEffect != null) {
				long value = (long)gutsStatusEffect.GetValue();
				i_Target.m_Param.AddHp( value );
				gutsStatusEffect.AddActCount();
				context.m_GutsValue = value;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Marks a unit's last damaging result and log entry as dead. Only units with a damaging
		/// result are affected.
		/// </summary>
		public void SetDead(AbstractUnit i_Target)
		{
			if (!m_LastDamageHit.ContainsKey(i_Target))
			{
				return;
			}
			m_LastDamageHit[i_Target].Last().m_bDead = true;

			// DeadTmp and the interrupt are set once; all-attacks interrupt the last souvenir
			// skill, other skills the next one.
			var wasDeadTmp = i_Target.m_Param.IsDeadTmp();
			if( !wasDeadTmp ) {
				i_Target.m_Param.SetDeadTmp();
				if( this.m_bAllAttack ) {
					i_Target.m_Param.InterruptLastSouvenirSkill();
				} else {
					i_Target.m_Param.InterruptNextSouvenirSkill();
				}
			}

			if( m_LogAct.m_Hits.ContainsKey( i_Target ) ) {
				m_LogAct.m_Hits[i_Target].Last().m_Dead = true;
			}
		}

		/// <summary>
		/// Computes a target's true-damage total and stores it in its context: the actor's dealt
		/// addition, averaged over members for combination skills, plus the target's taken
		/// addition, each truncated to long. Members at 100 and 50 with a taken addition of 20 give
		/// 75 + 20 = 95. A positive total is added in PreCalc; a negative one is absorbed in
		/// _ApplyHitResult.
		/// </summary>
		protected void ApplyTrueDamage(AbstractUnit i_Target)
		{
			float attackersSum = 0;
			if (m_ActUnit != null)
			{
				if (m_SkillParam is CCombinationSkillParam)
				{
					var combinationSkillParam = this.m_SkillParam as CCombinationSkillParam;
					var allyUnits = combinationSkillParam.GetUnitList();

					foreach (var allyUnit in allyUnits)
					{
						attackersSum += (float)allyUnit.m_StatusEffectMgr.GetTrueDmgDealtAddition(true);
					}

					attackersSum = attackersSum / allyUnits.Count();
				}
				else
				{
					attackersSum = (float)m_ActUnit.m_StatusEffectMgr.GetTrueDmgDealtAddition(true);
				}
			}
			
			
			float sufferersSum = (float)i_Target.m_StatusEffectMgr.GetTrueDmgTakenAddition(true);

			long trueDamage = (long) attackersSum + (long) sufferersSum;

			string paramID = i_Target.m_Param.GetParamID();
			CBattle.Log($"固定ダメージ[{trueDamage}] 対象[{paramID}:{i_Target.m_Param.GetName()}]\n" +
			            $"\u3000= 与ダメージプラス[{attackersSum}] + 被ダメージプラス[{sufferersSum}]\n");
			
			this.GetTargetContext(i_Target).m_TrueDamage = trueDamage;
		}

		/// <summary>
		/// Marks every true-damage-up status effect in state Occ as Used: dealt effects on the
		/// actor or on all combination members, taken effects on the target. _ApplyHitResult calls
		/// it after each landed HP-damage hit.
		/// </summary>
		protected void UsedTrueDamage(AbstractUnit i_Target)
		{
			if (m_ActUnit != null)
			{
				if (m_SkillParam is CCombinationSkillParam)
				{
					var combinationSkillParam = this.m_SkillParam as CCombinationSkillParam;
					var allyUnits = combinationSkillParam.GetUnitList();

					foreach (var allyUnit in allyUnits)
					{
						var appliedTrueDmgDealtUpStatusEffects = allyUnit.m_StatusEffectMgr.GetList().Where(x => CSkillEffectID.IsTrueDmgDealtUp(x.m_SkillEffect.m_SkillEffectID)).Where(x => x.m_ActiveState == CStatusEffect.ActiveState.Occ).ToArray();

						foreach (var appliedTrueDmgDealtUpStatusEffect in appliedTrueDmgDealtUpStatusEffects)
						{
							appliedTrueDmgDealtUpStatusEffect.m_ActiveState = CStatusEffect.ActiveState.Used;
						}
					}
				}
				else
				{
					var appliedTrueDmgDealtUpStatusEffects =
						m_ActUnit.m_StatusEffectMgr.GetList()
							.Where(x => CSkillEffectID.IsTrueDmgDealtUp(x.m_SkillEffect.m_SkillEffectID))
							.Where(x => x.m_ActiveState == CStatusEffect.ActiveState.Occ).ToArray();
					
					foreach (var appliedTrueDmgDealtUpStatusEffect in appliedTrueDmgDealtUpStatusEffects)
					{
						appliedTrueDmgDealtUpStatusEffect.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
				}
				
				
			}
			if(i_Target != null) {
					var appliedTrueDmgTakenUpStatusEffects = i_Target.m_StatusEffectMgr.GetList()
						.Where(x => CSkillEffectID.IsTrueDmgTakenUp(x.m_SkillEffect.m_SkillEffectID))
						.Where(x => x.m_ActiveState == CStatusEffect.ActiveState.Occ).ToArray();
					
					foreach (var appliedTrueDmgDealtUpStatusEffect in appliedTrueDmgTakenUpStatusEffects)
					{
						appliedTrueDmgDealtUpStatusEffect.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
			}
		}

		/// <summary>
		/// Applies a target's true damage to results that are already computed. A positive total is
		/// added to the last result and last log entry and removed from HP. A negative total is
		/// spent hit by hit over landed, non-instant-death results, restoring HP for each cut.
		/// </summary>
		protected void ApplyTrueDamage(AbstractUnit i_Target, List<ActionResult> i_Result, CBattleHistory.LogAct i_ActLog)
		{
		    float attackersSum = 0;
		    if (this.m_SkillParam is CCombinationSkillParam)
		    {
		        var combinationSkillParam = this.m_SkillParam as CCombinationSkillParam;
		        var allyUnits = combinationSkillParam.GetUnitList();

		        foreach (var allyUnit in allyUnits)
		        {
		            attackersSum += (float)allyUnit.m_StatusEffectMgr.GetTrueDmgDealtAddition(true);
		        }

		        attackersSum = attackersSum / allyUnits.Count();
		    }
		    else
		    {
		        attackersSum = (float)m_ActUnit.m_StatusEffectMgr.GetTrueDmgDealtAddition(true);
		    }
		    
            float sufferersSum = (float)i_Target.m_StatusEffectMgr.GetTrueDmgTakenAddition(true);

            long trueDamage = (long) attackersSum + (long) sufferersSum;

            string paramID = i_Target.m_Param.GetParamID();
            string log = $"固定ダメージ[{trueDamage}] 対象[{paramID}:{i_Target.m_Param.GetName()}]\n" +
                         $"\u3000= 与ダメージプラス[{attackersSum}] + 被ダメージプラス[{sufferersSum}]\n";

            if (trueDamage > 0L)
            {
                // 最後の必ず攻撃が入るヒットのダメージを固定ダメージにする
                var log_hit = i_ActLog.m_Hits[i_Target].Last();
                // The last result and the target's last log entry receive the whole bonus.
                var action_result = i_Result.Last();
				
                i_Target.AddHp(-trueDamage);
                log += $"ラストHIT目 {action_result.m_Damage + trueDamage}ダメージ = 元ダメージ[{action_result.m_Damage}] - ダメージプラス[{trueDamage}]";
                action_result.m_Damage += trueDamage;
                log_hit.m_HpDamage += trueDamage;
                CBattle.Log( log );
            }
            else if (trueDamage < 0L) {
                // The first result pairs with the target's last log entry, the second with the one
                // before it, and so on.
                foreach(var item in i_Result.Select((Value, Index) => new {Value, Index})) 
                {
                    if (!item.Value.m_bInstantDeath)
                    {
                        if (item.Value.m_HitType == BattleDefine.HitType.Hit ||
                            item.Value.m_HitType == BattleDefine.HitType.Weak ||
                            item.Value.m_HitType == BattleDefine.HitType.Resist)
                        {
                            int count = i_ActLog.m_Hits[i_Target].Count;
                            var log_hit = i_ActLog.m_Hits[i_Target][count - (item.Index + 1)];

                            // With -30 and hits of 20 then 25: the first becomes 0 with 20 HP
                            // restored and -10 left, the second becomes 15 with 10 HP restored,
                            // and the pool is spent.
                            long newDamage = trueDamage + item.Value.m_Damage;
                            newDamage = newDamage > 0L ? newDamage : 0L;
                            trueDamage += item.Value.m_Damage;
                            trueDamage = trueDamage > 0L ? 0L : trueDamage;

                            i_Target.AddHp(item.Value.m_Damage - newDamage);
                            log += $"{(item.Index+1)}HIT目 {newDamage}ダメージ = 元ダメージ[{item.Value.m_Damage}] - ダメージカット[{item.Value.m_Damage-newDamage}]\n";

                            item.Value.m_Damage = newDamage;
                            log_hit.m_HpDamage = newDamage;
                            if (trueDamage == 0L)
                            {
                                return;
                            }
                        }
                    }
                }
                CBattle.Log( log );
            }
		}

		/// <summary>
		/// Pauses all front units, the three group timelines, every hit timeline and every loose
		/// effect; Resume reverses each of these.
		/// </summary>
		public void Pause()
		{
			var units = new List<AbstractUnit>();
			units.AddRange( CUnitManager.m_Instance.GetTmpFrontUnit() );
			units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
			foreach( var unit in units )
			{
				if (unit == null)
				{
					continue;
				}
				unit.Pause();
			}

			if( m_SelfEffectTimelineObj != null ) {
				m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Pause();
			}
			if( m_ActEffectTimelineObj != null ) {
				m_ActEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Pause();
			}
			if( m_TgtEffectTimelineObj != null ) {
				m_TgtEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Pause();
			}
			foreach( var item in m_EffectObjs ) {
				CEffect.SetSpeed(item, 0);
			}
			foreach( var item in m_HitEffects ) {
				if( item.m_TimelineObj != null ) {
					item.m_TimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Pause();
				}
			}
		}

		/// <summary>
		/// Restores the default camera, repositions UI numbers, re-enables collider updates, brings
		/// back every hidden unit that is not dead to its front position in idle, clears the hidden
		/// list and re-adjusts visible enemy panels.
		/// </summary>
		protected void RevertCamera()
		{
			CBattleCamera cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			cam.PlayAnime("default");
			cam.Move(new Vector3(0.0f, 0.0f, 0.0f), 0, new Vector3(), CCounter.EType.Linear);
			//m_UIValue を戻している
			Transform root = CBattleUI.m_Instance.GetUnitAttachRoot().transform.Find("UIValue");
			for( int i = 0; i < root.childCount; i++ ) {
				root.GetChild(i).GetComponent<CBtlUiValue>()?.SetPos();
			}

			if (this.m_ActUnit.m_Selectable != null)
			{
				m_ActUnit.m_Selectable.m_UpdateCollider = true;
			}
			
			// Units hidden for staging or by Process are restored here, then forgotten.
			foreach (var spineRemember in CBattle.m_Instance.m_Action.m_HiddenSpines)
			{
				if (!spineRemember.m_Param.IsDead())
				{
					spineRemember.Show();
					spineRemember.Play("idle_a", true);
					spineRemember.m_Spine.transform.position = spineRemember.m_FrontPos;
				}
			}
			CBattle.m_Instance.m_Action.m_HiddenSpines.Clear();

			for (int i = 0; i < CUnitManager.m_Instance.m_FrontEnemyUnits.Count; i++)
			{
				CBtlUiEnemyUI UI = CBtlUiSpine.m_Instance.GetEnemyUI(i);
				if (UI == null || !UI.gameObject.activeSelf)
				{
					continue;
				}
				UI.SetAdjustPos();
			}
		}

		/// <summary>
		/// Resumes everything Pause stopped; loose effects return to m_BtlSpeed.
		/// </summary>
		public void Resume()
		{
			var units = new List<AbstractUnit>();
			units.AddRange( CUnitManager.m_Instance.GetTmpFrontUnit() );
			units.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
			foreach( var unit in units )
			{
				if (unit == null)
				{
					continue;
				}
				unit.Resume();
			}

			if( m_SelfEffectTimelineObj != null ) {
				m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Resume();
			}
			if( m_ActEffectTimelineObj != null ) {
				m_ActEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Resume();
			}
			if( m_TgtEffectTimelineObj != null ) {
				m_TgtEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Resume();
			}
			foreach( var item in m_EffectObjs ) {
				CEffect.SetSpeed(item, CBattle.m_BtlSpeed);
			}
			foreach( var item in m_HitEffects ) {
				if( item.m_TimelineObj != null ) {
					item.m_TimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirector>().Resume();
				}
			}
		}

		/// <summary>
		/// Plays an effect on a unit; allies get it only when they sit in one of the three panel
		/// slots starting at the panel's centre index, otherwise null is returned.
		/// </summary>
		protected GameObject PlayEffect( AbstractUnit i_Unit, string i_EffName, string i_BoneName, Vector3 i_Scale, Vector3 i_Rotation, float i_Speed, string i_LayerName )
		{
			if( i_Unit is CAllyUnit ) {
				int idx = CBattle.m_Instance.GetBtlUiRotationPanelGroup().GetCenterStartUnit();
				// Slots wrap modulo 7: a centre index of 6 gives slots 6, 0 and 1.
				int next1 = (idx+1)%7;
				int next2 = (idx+2)%7;
				var unit = CUnitManager.m_Instance.m_AllyUnits;
				if( unit[idx] != i_Unit && unit[next1] != i_Unit && unit[next2] != i_Unit ) {
					return null;
				}
			}
			return i_Unit.PlayEffect(i_EffName, i_BoneName, i_Scale, i_Rotation, i_Speed, i_LayerName);
		}

		/// <summary>
		/// 演出内のスパイン（timeline_root/spine_root の子）に行動ユニットのモデルを割り当てる。
		/// Returns true when the effect carries the unit's model, so the unit's own model can be
		/// hidden while the effect plays.
		/// </summary>
		protected bool AttachSpineEffect( GameObject i_Object, AbstractUnit i_Unit )
		{
			if( i_Object == null || i_Unit.m_SkeletonAnimation == null ) {
				return false;
			}
			var spine_root = i_Object.transform.Find("timeline_root/spine_root");
			if( spine_root == null ) {
				return false;
			}
			bool attached = false;
			for( int i = 0; i < spine_root.childCount; i++ ) {
				var sa = spine_root.GetChild(i).GetComponent<SkeletonAnimation>();
				if( sa == null ) {
					continue;
				}
				// Each spine under spine_root is given the unit's skeleton data and reinitialized,
				// so the effect shows the acting unit's own model.
				sa.skeletonDataAsset = i_Unit.m_SkeletonAnimation.skeletonDataAsset;
				sa.Initialize( true );
				attached = true;
			}
			return attached;
		}

		/// <summary>
		/// 対象ごとのヒット演出を読み込み、対象の位置に置く（再生はヒット時）
		/// </summary>
		protected void LoadTargetEffectTimeline( string i_AssetName, string i_ObjName, AbstractUnit i_Target, int i_EffectIdx )
		{
			// Loads the prefab into the skill VFX pool and hands it to the overload that places
			// and registers it.
			var obj = CResource.LoadPrefab( i_AssetName, i_ObjName, CBattle.m_Instance.GetSkillVFXPool(), UtDefine.EAssetBundleType.Effect );
			ErrorCheckEffect( obj );
			LoadTargetEffectTimeline( obj, i_Target, i_EffectIdx );
		}

		protected void LoadTargetEffectTimeline( GameObject i_Object, AbstractUnit i_Target, int i_EffectIdx )
		{
			if( i_Object == null ) {
				return;
			}
			// The timeline is placed at the target's current spine position and registered with
			// its effect index for Hit and DestroyEffect.
			i_Object.transform.position = i_Target.m_Spine.transform.position;
			i_Object.SetLayer( LayerMask.NameToLayer("BattleUnit") );
			m_HitEffects.Add( new HitEffect(){ m_TimelineObj = i_Object, m_AttachUnit = i_Target, m_EffectIdx = i_EffectIdx } );
		}

		protected void ErrorCheckEffect( GameObject i_Object )
		{
			if( i_Object != null ) {
				var tmp = i_Object.transform.Find("timeline_root");
			   	if( tmp != null ) {
					if( tmp.GetComponent<PlayableDirectorExtensions>() == null ) {
					}
				}
			}
		}

		//縮行動の使用回数減少処理や、Orderの行動抽選に利用しているので、IsExistActResult()を利用してください。
		public override bool IsExistActResult()
		{
			return ( m_ActResult != null );
		}
		/// <summary>
		/// Per-unit state for one command: the guts effect found before hits, the HP guts restored,
		/// and pending true damage (positive adds damage, negative absorbs it).
		/// </summary>
		protected class TargetSkillContext {
			/// <summary>
			/// Set in PreCalc from an exc_45 status effect that is Occ or Used.
			/// </summary>
			public CStatusEffect m_GutsActive;
			/// <summary>
			/// Greater than zero once guts has fired in this command.
			/// </summary>
			public long m_GutsValue;
			/// <summary>
			/// Positive values are added in PreCalc after all hits; negative values are reduced
			/// toward zero by each landing hit in _ApplyHitResult.
			/// </summary>
			public long m_TrueDamage;
		}
		/// <summary>
		/// A loaded per-target hit timeline and the unit it belongs to; m_EffectIdx is the effect
		/// index LoadEffectTimeline passed in.
		/// </summary>
		protected struct HitEffect {
			public GameObject m_TimelineObj;
			public AbstractUnit m_AttachUnit;
			public int m_EffectIdx;
		}
		
	}
}
