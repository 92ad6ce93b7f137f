/*
 * Holds a battle unit's parameter data: identity, stats, classification IDs, passive skills, death
 * flags and an optional souvenir skill. HP changes go through AddHp, which clamps against GetHpMax
 * (the base maximum plus additions read from the owning unit) and then records history and fires
 * self-HP status effects. Death state is kept in three flags (dead, temporary dead and
 * death-fixed), and clearing either dead flag also clears death-fixed. The souvenir methods wrap
 * the stored parameter in an active or support skill and hand it to the battle action queue at a
 * chosen position, unless the queue already reports that parameter as an interrupt command.
 */
namespace Galvarex.Unit
{
    using System.Collections.Generic;
	using Galvarex.Battle;
	using Galvarex.Battle.Skill;
	
    public class CCommonParam
    {
        /// <summary>
        /// Owning unit. GetHpMax tolerates null here and then returns only the base maximum, but
        /// AddHp dereferences it without a check, so it must be set before HP is changed.
        /// </summary>
        protected AbstractUnit m_Unit = null;

        public string m_ID { get; protected set; }
        public string m_BaseID { get; protected set; }
        public string m_KindID { get; protected set; }    // パラメータデータの種類。エネミーパラメータなど、元キャラとは別種として扱う場合に使用。
        protected string m_Name { get; set; }
        public BattleDefine.UnitSize m_Size { get; protected set; }
        public long m_Hp { get; protected set; }          // 最大値含めて50-60bitまで
        /// <summary>
        /// The getter is private, so other classes read the base value through GetBaseHpMax and the
        /// effective value through GetHpMax.
        /// </summary>
        protected long m_HpMax { private get; set; }      // 最大値含めて50-60bitまで
        public long m_PhyAtk { get; protected set; }
        public long m_SpeAtk { get; protected set; }
        public long m_PhyDef { get; protected set; }
        public long m_SpeDef { get; protected set; }

        /// <summary>
        /// Display copies that AddHp does not update; they only change when SetUIStatus runs or
        /// when a caller assigns them directly.
        /// </summary>
        public long m_HpUI { get; set; }          // 表示用
        public long m_HpMaxUI { get; set; }       // 表示用

        public float m_CriticalIncidence { get; set; }    // 会心確率（0～1）
        public BattleDefine.AtkCategory m_AtkCategory { get; protected set; }
        public string m_NormalAttackID { get; protected set; } = "";      // 通常攻撃ID

        public string m_TypeID { get; protected set; }                                      // 分類
        public string m_SexID { get; protected set; }                                       // 性別
        public struct Alignment
        {
            public string m_MainID;
            public string m_SubID;
        }
        public Alignment[] m_AlignmentID { get; protected set; }                         // 属性（配列）
        public string[] m_PeculiarID { get; protected set; }                                // 固有属性（該当しなければnull）
        public string m_Tribe { get; protected set; }                                       // 種族
        public string[] m_RoleID { get; protected set; }                                    // 役職（配列）
        public List<CPassiveSkillParam> m_PassiveSkill { get; protected set; } = new List<CPassiveSkillParam>();    // パッシブスキル
        public string m_OpusCategoryID { get; protected set; }                             // 作品カテゴリ
        public string m_AuthorID { get; protected set; }                                    // 作者
        public string[] m_VoiceActorID { get; protected set; }                              // 声優（配列）
        public string m_IllustratorID { get; protected set; }                               // 絵師
        public string m_Rarity { get; protected set; }                                      // レアリティ
        public int m_ConditionRegist { get; protected set; }                                // 状態異常耐性
        public long m_DeathRegist { get; set; }                                               // 死亡耐性
        /// <summary>
        /// Cleared by DelDeathFixed and also by DelDead and DelDeadTmp, so it never outlives either
        /// dead flag being reset.
        /// </summary>
        public bool m_bDeathFixed { get; private set; } = false;  // 死亡決定済みフラグ
        private bool m_bDead { get; set; } = false;
        private bool m_bDeadTmp { get; set; } = false;

        public AbstractSkillParam m_UsingSkillParam { get; set; }   // 使用中のスキルパラメータ
        public AbstractSkillParam m_SouvenirSkill { get; protected set; }   // 記念スキルデータ（無い場合はnull）
        
        public int m_WaveActNum { get; set; }  // 実行回数

        /// <summary>
        /// Sets defaults of size M, an empty type ID and a condition resistance of 100. The other
        /// stats keep their default values until something with access to the protected setters
        /// fills them.
        /// </summary>
        public CCommonParam(AbstractUnit i_Unit, string i_ID, string i_BaseID)
        {
            m_Unit = i_Unit;
            m_ID = i_ID;
            m_BaseID = i_BaseID;
            m_Size = BattleDefine.UnitSize.M;
            m_TypeID = "";
            m_ConditionRegist = 100;
        }

        public virtual string GetParamID()
        {
            return m_ID;
        }

        public long GetBaseHpMax()
        {
            return m_HpMax;
        }
        public virtual string GetName()
        {
            return m_Name;
        }
        /// <summary>
        /// Effective maximum is the base plus the status-effect bonus plus the fragment bonus, for
        /// example 1000 + 200 + 50 = 1250. With no unit it is just the base, and with no fragment
        /// parameter only the status-effect bonus is added.
        /// </summary>
        public long GetHpMax()
        {
            long iAdd = 0;
            if (m_Unit != null) {
                iAdd += m_Unit.m_StatusEffectMgr.m_HpMaxAdd;
                if (m_Unit.m_FragmentParam != null) {
                    iAdd += m_Unit.m_FragmentParam.m_HpMax;
                }
            }
            return m_HpMax + iAdd;
        }
        /// <summary>
        /// Positive values heal and negative values damage. The result is clamped to the range 0 to
        /// GetHpMax(). For example, with 900 HP and a maximum of 1250, AddHp(500) gives 1250 and
        /// AddHp(-2000) gives 0. History receives the new value and the value from before the
        /// change, and the self-HP status effects run only after that record.
        /// </summary>
        public void AddHp(long i_Val)
        {
            long now = m_Hp;
            m_Hp += i_Val;
            long max = GetHpMax();
            if (max < m_Hp) {
                m_Hp = max;
            }
            if(m_Hp < 0) {
                m_Hp = 0;
            }
            CBattleHistory.m_Instance.AddRemainHpHistory(m_Unit, m_Hp, now);
            m_Unit.m_StatusEffectMgr.Exec(CStatusEffect.ActiveTiming.ChangedSelfHP);
        }
        public void SetDead()
        {
            m_bDead = true;
        }
        public void SetDeathFixed()
        {
            m_bDeathFixed = true;
        }
        public void DelDeathFixed()
        {
            m_bDeathFixed = false;
        }
        /// <summary>
        /// Clears death-fixed as well, so a revived unit does not stay locked as dead.
        /// </summary>
        public void DelDead()
        {
            m_bDead = false;
            m_bDeathFixed = false;
        }
        public bool IsDead()
        {
            return m_bDead;
        }
        public void SetDeadTmp()
        {
            m_bDeadTmp = true;
        }
        /// <summary>
        /// Resets the temporary flag and death-fixed but leaves m_bDead as it is.
        /// </summary>
        public void DelDeadTmp()
        {
            m_bDeadTmp = false;
            m_bDeathFixed = false;
        }
        public bool IsDeadTmp()
        {
            return m_bDeadTmp;
        }
        /// <summary>
        /// Snapshots the current HP and the effective maximum, including unit bonuses, for display.
        /// </summary>
        public virtual void SetUIStatus()
        {
            m_HpUI = m_Hp;
            m_HpMaxUI = GetHpMax();
        }

        /// <summary>
        /// Queues the souvenir skill as a normal [main] entry. If the parameter is null or is
        /// neither an active nor a support skill parameter, nothing is queued.
        /// </summary>
        public void ReserveSouvenirSkill()
        {
            if (IsReserveSouvenirSkill()) {
                return;
            }

            if (m_SouvenirSkill is CActiveSkillParam) {
                CActiveSkill l_skill = new CActiveSkill(m_SouvenirSkill as CActiveSkillParam);
                // 予約予約[メイン]実行
                CBattle.m_Instance.m_Action.Entry(l_skill);

            } else if (m_SouvenirSkill is CSupportSkillParam) {
                CSupportSkill l_skill = new CSupportSkill(m_SouvenirSkill as CSupportSkillParam);

                // 予約予約[メイン]実行
                CBattle.m_Instance.m_Action.Entry(l_skill);
            }

        }
        /// <summary>
        /// Same guard and type dispatch as ReserveSouvenirSkill, but it inserts the skill at the
        /// current position of the action queue.
        /// </summary>
        public void InterruptNowSouvenirSkill()
        {
            if (IsReserveSouvenirSkill()) {
                return;
            }

            if (m_SouvenirSkill is CActiveSkillParam) {
                CActiveSkill l_skill = new CActiveSkill(m_SouvenirSkill as CActiveSkillParam);

                // （今）に割り込み
                CBattle.m_Instance.m_Action.InterruptNow(l_skill);

            } else if (m_SouvenirSkill is CSupportSkillParam) {
                CSupportSkill l_skill = new CSupportSkill(m_SouvenirSkill as CSupportSkillParam);

                // （今）に割り込み
                CBattle.m_Instance.m_Action.InterruptNow(l_skill);
            }

        }
        /// <summary>
        /// Same guard and type dispatch, but it inserts the skill at the next position.
        /// </summary>
        public void InterruptNextSouvenirSkill()
        {
            if (IsReserveSouvenirSkill()) {
                return;
            }

            if (m_SouvenirSkill is CActiveSkillParam) {
                CActiveSkill l_skill = new CActiveSkill(m_SouvenirSkill as CActiveSkillParam);

                // （次）に割り込み
                CBattle.m_Instance.m_Action.InterruptNext(l_skill);

            } else if (m_SouvenirSkill is CSupportSkillParam) {
                CSupportSkill l_skill = new CSupportSkill(m_SouvenirSkill as CSupportSkillParam);

                // （次）に割り込み
                CBattle.m_Instance.m_Action.InterruptNext(l_skill);
            }

        }
        /// <summary>
        /// Same guard and type dispatch, but it inserts the skill at the last position.
        /// </summary>
        public void InterruptLastSouvenirSkill()
        {
            if (IsReserveSouvenirSkill()) {
                return;
            }

            if (m_SouvenirSkill is CActiveSkillParam) {
                CActiveSkill l_skill = new CActiveSkill(m_SouvenirSkill as CActiveSkillParam);

                // （最後）に割り込み
                CBattle.m_Instance.m_Action.InterruptLast(l_skill);

            } else if (m_SouvenirSkill is CSupportSkillParam) {
                CSupportSkill l_skill = new CSupportSkill(m_SouvenirSkill as CSupportSkillParam);

                // （最後）に割り込み
                CBattle.m_Instance.m_Action.InterruptLast(l_skill);
            }

        }

        /// <summary>
        /// Returns false when there is no souvenir skill, so the callers pass their guard and then
        /// queue nothing because neither type check matches.
        /// </summary>
        public bool IsReserveSouvenirSkill()
        {
            if(m_SouvenirSkill == null) {
                return false;
            }
            return CBattle.m_Instance.m_Action.IsInterruptCommand(m_SouvenirSkill);
        }
    }
}
