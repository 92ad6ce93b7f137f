/*
 * Holds one skill effect's master-data settings and applies that effect to a target unit. The
 * constructors fill the settings, mostly through Initialize. Initialize reads the detail record
 * for m_SkillDetailID and builds the per-hit damage fractions. It also creates a child effect for
 * an added detail ID, and an attach effect for an attach ID. SetSkillGenre maps the prefix of the
 * effect ID to a genre. At apply time the public entry points do their gating (limit break, delay,
 * passive duplicates) and then call _ApplySkillEffect, which rolls value, percent, turns and count
 * from the battle RNG and routes to the killer, mode or genre handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Galvarex.Unit;
using Galvarex.MD;
using Galvarex.Game;
using System.Security.Cryptography;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// スキルの効果を保持
	/// </summary>
	public partial class CSkillEffect
	{
		// スキル効果の種別
		public enum SkillEffectGenre
		{
			/// <summary>
			/// SetSkillGenre assigns every member except Listener from the effect ID prefix. Except
			/// is the first member, so it is also the genre an effect keeps when nothing has set
			/// one and no prefix matches.
			/// </summary>
			Except,		// 除外
			Attach,		// 付加スキル
			Heal,		// 回復
			Damage,		// ダメージ
			Reward,		// 報酬
			Death,		// 即死
			Listener,	// リスナーとして動作。
			Condition,		// 状態異常
			Critical,		// クリティカル
			Killer,		// キラー
			Parameter,	// パラメータ補正
			DamageCtrl,	// ダメージ制御
			SkillCount,	// スキル発動回数
			TargetCtrl,	// ターゲット選択
			DefIgnore,	// 防御無視
		}
		/// <summary>
		/// Owning skill parameter. In the one-argument constructor, its m_Unit decides the default
		/// target. Its type (normal attack or passive) changes how Initialize builds hits and how
		/// ApplySkillEffectPassive filters targets.
		/// </summary>
		public AbstractSkillParam	m_SkillParam { get; private set; }
		// 付随スキルエフェクト
		public CSkillEffect	m_AttachSkillEffect { get; private set; }
		// スキル効果の種別
		public SkillEffectGenre	m_SkillEffectGenre { get; protected set; }

		// LB設定
		public string	m_LimitBreak		{ get; private set; } = "";
		// 有効確率
		public double	m_GrantProb			{ get; private set; }
		// 発生確率
		public double	m_OccProb			{ get; private set; }
		// 効果値
		public float	m_ValueMax			{ get; private set; }
		/// <summary>
		/// GetValue rolls between these bounds. It returns the min alone when the max is below the
		/// min.
		/// </summary>
		public float	m_ValueMin			{ get; private set; }
		// 効果率
		public float	m_PercentMax		{ get; private set; }
		/// <summary>
		/// GetPercent rolls between these bounds in the same way GetValue does.
		/// </summary>
		public float	m_PercentMin		{ get; private set; }
		// 効果上限
		public long		m_LimitedMax		{ get; private set; } = long.MaxValue;
		/// <summary>
		/// Caps read from the detail record. The max stays long.MaxValue only when no record is
		/// read.
		/// </summary>
		public long		m_LimitedMin		{ get; private set; }
		// ターン数
		public int		m_TurnMin			{ get; private set; }
		/// <summary>
		/// GetTurn rolls between these bounds. When both are zero it returns -1 instead.
		/// </summary>
		public int		m_TurnMax			{ get; private set; }
		// カウント数
		public int		m_ActCountMax		{ get; private set; }
		/// <summary>
		/// GetActCount rolls between these bounds. A max at or below the min yields the min.
		/// </summary>
		public int		m_ActCountMin		{ get; private set; }
		// 当たり数
		public int		m_HitNum			{ get; set; }
		/// <summary>
		/// Stays 1 unless Initialize sets it. Whenever Initialize runs a hit-layout branch,
		/// m_DamageRate is sized to exactly this many entries.
		/// </summary>
		public int		m_HitMax			{ get; private set; } = 1;
		// ダメージ率
		public float[]	m_DamageRate		{ get; private set; }
		// 連続数
		private int		m_ContinuationMax	{ get; set; } = 1;
		private int		m_ContinuationMin	{ get; set; } = 1;
		/// <summary>
		/// Starts at 1 and changes only when SetContinuationCount rolls it from the private min and
		/// max.
		/// </summary>
		public int		m_ContinuationCount	{ get; private set; } = 1;
		// クリティカル
		public double		m_CriticalIncidence		{ get; private set; }   // クリティカル発生率
		public double		m_CriticalAmplification { get; private set; }   // クリティカル発生時の倍率
		// 解除不可
		public bool		m_bNotRepair		{ get; private set; }                           // 修復不可
		// テンポラリを使用する
		public bool		m_AddTmp			{ get; private set; }
		// 発動ターン
		public int		m_DelayTurn			{ get; private set; }
		// リスナー用
		public string[]	m_EffectString		{ get; private set; }
		// lDefaultValue
		public float	m_EffectValue		{ get; private set; }
		// pDefaultProb
		public float	m_EffectPercent		{ get; private set; }
		// pDefaultPow
		public int		m_EffectTurn		{ get; private set; }
		// 有効回数
		public int		m_ActCount			{ get; private set; }
		// スキル発動回数
		public int		m_ContinuationNow	{ get; set; }
		// 親子関係
		public CSkillEffect m_Parent { get; private set; }
		/// <summary>
		/// Effect built from m_AddSkillEffectID. It points back here through m_Parent, so chained
		/// add IDs form a linked chain of effects.
		/// </summary>
		public CSkillEffect	m_Child	{ get; private set; }
		// ダメージ計算方法
		public CalcDamage m_CalcHPDamage { get; private set; }
		public CalcDamage m_CalcHeal { get; private set; }
		public CSkillEffect.CalcDamage m_CalcSPDamage { get; private set; }
		public CSkillEffect.CalcDamage m_CalcSPHeal { get; private set; }


		// Targetで選択された対象たち
		private List<AbstractUnit>	m_TargetUnits { get; set; } = new List<AbstractUnit>();
		// エフェクトで選択された対象たち
		public List<AbstractUnit>	m_EffectiveTarget { get; private set; } = new List<AbstractUnit>();
		// 死亡した者たち
		public List<AbstractUnit>	m_DeathTargets { get; private set; } = new List<AbstractUnit>();
		// ランダムの対象
		private AbstractUnit	m_RandomTarget { get; set; }
		// ヒット時コールバック
		private UnityAction	m_HitCB { get; set; }
		// 追加したStatusEffectたち
		public List<CStatusEffect>	m_AddStatusEffectList { get; set; } = new List<CStatusEffect>();

		// スキルエフェクト詳細データ
		public string m_SkillDetailID { get; protected set; } = "";
		public string m_SkillEffectID { get; protected set; } = "";
		/// <summary>
		/// When this is non-empty and no killer ID is set, _ApplySkillEffect sends the effect to
		/// the target's AddMode instead of a genre handler.
		/// </summary>
		public string m_ModeEffectID { get; protected set; } = "";
		// 対象
		public string m_TargetID { get; private set; } = "";                               // 発動対象条件ID
		// トリガー
		public string m_TriggerID { get; private set; } = "";                              // 発動契機ID
		// 追加スキルID
		public string m_AddSkillEffectID { get; protected set; } = "";						// 追加スキルID
		// エフェクト
		public string m_EffectName { get; private set; } = "";                              // エフェクト名
		/// <summary>
		/// A non-empty killer ID makes _ApplySkillEffect take the killer path ahead of mode and
		/// genre. Initialize clears it and only restores it from a detail record.
		/// </summary>
		public string m_KillerID { get; set; } = "";                                           // キラー効果ID
		// GetStatus系
		public UnityAction	m_AfterFunc;
		// CreateAEエフェクト系
		public string			m_AttachEffID		{ get; private set; } = "";	// 付随エフェクトID
		/// <summary>
		/// Hit sound name. Initialize replaces it only when the detail record names a sound.
		/// </summary>
		public string			m_SeName			{ get; set; } = "";

		/// <summary>
		/// Builds the default single-target damage effect. An enemy user aims at a single front
		/// ally and any other user at a single enemy. The dir_dmg prefix of the effect ID makes the
		/// genre Damage once Initialize calls SetSkillGenre.
		/// </summary>
		public CSkillEffect( AbstractSkillParam i_SkillParam ) {
			m_SkillParam = i_SkillParam;
			if ((m_SkillParam.m_Unit is CEnemyUnit) == true) {
				m_TargetID = DSkillDefine.TARGET_SINGLE_FRONT_ALLY;
			} else {
				m_TargetID = DSkillDefine.TARGET_SINGLE_ENEMY;
			}
			m_SkillEffectID = "dir_dmg_1";

			Initialize();
		}

		/// <summary>
		/// Builds an effect from the detail record for i_ID. If that ID has no record, a fixed
		/// known detail ID is swapped in, so the rest of construction still has a record to read.
		/// </summary>
		public CSkillEffect( string i_ID, AbstractSkillParam i_SkillParam, CSkillEffect i_Parent ) {
			m_SkillDetailID = i_ID;
			m_SkillParam = i_SkillParam;
			DSkillEffectDetailData s_SkillEffectDetailData = DSkillEffectDetail.GetData( m_SkillDetailID );
			if ( s_SkillEffectDetailData == null ) {
				// 検知不能場合は確実に分かるスキルを用いてデバックする
				m_SkillDetailID = "rot_tohka01_0001";
				s_SkillEffectDetailData = DSkillEffectDetail.GetData( m_SkillDetailID );
			}

			// These reads only feed the check below. Initialize clears the killer ID and then
			// reads all three IDs again from the record.
			m_SkillEffectID = s_SkillEffectDetailData.m_sEffSelectID;
            m_KillerID      = s_SkillEffectDetailData.m_sKillerEffSelect;
            m_ModeEffectID  = s_SkillEffectDetailData.m_sModeEffSelect;

			// The effect-list lookup runs when an effect ID is present, or when neither a killer
			// ID nor a mode ID is set. A killer-only or mode-only record skips it.
			if ( m_SkillEffectID != "" || ( m_KillerID == "" && m_ModeEffectID == "" ) ) {
				// 仮のスキルエフェクトを用意する
				DSkillEffectDetailListData s_SkillEffectData = DSkillEffectDetailList.GetData( m_SkillEffectID );
				if ( s_SkillEffectData == null ) {
					// SetSkillGenre in Initialize runs before the record's IDs are read again. The
					// genre therefore comes from this value, and param_1 makes it Parameter even
					// though m_SkillEffectID is later overwritten.
					m_SkillEffectID = "param_1";
				}
			}

			Initialize();
			// Assigned after Initialize, so m_Parent is still null while Initialize builds this
			// effect's own child and attach effect.
			m_Parent = i_Parent;
		}

		// サブスキルスキルエフェクト用
		public CSkillEffect( string i_ID, string i_Op, long i_Value, AbstractSkillParam i_SkillParam ) {
			// Lightweight sub-skill effect that skips Initialize, so grant and occurrence
			// probabilities stay 0, m_DamageRate stays null and m_HitMax stays 1. The op string
			// picks whether i_Value becomes the flat value or the percent. Any other op sets
			// neither.
			m_SkillEffectID = i_ID;
			SetSkillGenre();
			if ( i_Op == "integer" ) {
				m_EffectValue = i_Value;
			} else if ( i_Op == "percentage" ) {
				m_EffectPercent = i_Value;
			}
			m_SkillParam = i_SkillParam;
		}

		//
		// 初期化
		// 
		private void Initialize() {
			// The killer ID is cleared first, so it survives only when a detail record supplies it
			// again below.
			m_KillerID = "";
			// The genre is computed once, here, from the current m_SkillEffectID. Reading the
			// record's effect ID below does not recompute it.
			SetSkillGenre();
			m_GrantProb = 100.0;
			m_OccProb = 100.0;
			// Clearing here drops any status effects still listed from an earlier apply that
			// ApplyUI never confirmed.
			m_AddStatusEffectList.Clear();
			m_AfterFunc = null;

			// 通常攻撃の場合はここで取る！
			DSkillEffectDetailData s_SkillEffectDetailData = DSkillEffectDetail.GetData( m_SkillDetailID );
			// Without a record, a normal attack takes its hit count and per-hit rates from the
			// ally or enemy normal-attack table, keyed by the first candidate's ID; any other
			// skill gets one hit at full rate. With a record, the else branch replaces the
			// constructor's target, effect, killer, mode, trigger and add IDs with the record's.
			if(s_SkillEffectDetailData == null)
            {
                if( m_SkillParam is CNormalAttackParam )
                {
                    if(m_SkillParam.m_Unit is CAllyUnit )
                    {
                        // Ally users read the character normal-attack table.
                        DCharacterNormalAttackData s_CharacterNormalAttackData = DCharacterNormalAttack.GetData(m_SkillParam.m_Candidate[0].m_ID);
                        if(s_CharacterNormalAttackData == null  )
                        {
                            // No table row means one hit carrying the whole rate.
                            m_HitMax = 1;
                            m_DamageRate = new float[m_HitMax];
                            m_DamageRate[0] = 1f;
                        }
                        else
                        {
                            m_HitMax = s_CharacterNormalAttackData.m_iHitCnt;
                            m_DamageRate = new float[m_HitMax];
                            if ( string.IsNullOrEmpty( s_CharacterNormalAttackData.m_sHitCntDmgRate ) ) {
                                // 未定義の場合は均等に
                                for ( int s_Index = 0; s_Index < m_HitMax; s_Index++ ) {
                                    // Even split example: four hits give 0.25 each.
                                    m_DamageRate[s_Index] = 1f / m_HitMax;
                                }
                            } else {
                                int sum = 0;
                                // The rate string holds comma-separated pairs of a 1-based hit
                                // index and a weight. Indexes outside 1 to m_HitMax are skipped
                                // and their weights are left out of the sum. Hits the string never
                                // names stay 0, because a new float array starts zeroed.
                                string[] s_DamageRateString = s_CharacterNormalAttackData.m_sHitCntDmgRate.Split( ',' );
                                foreach ( string s_String in s_DamageRateString ) {
                                    string[] s_Rates = s_String.Split( ':' );
                                    // 1から始まる数
                                    int s_Index = int.Parse( s_Rates[0] ) - 1;
                                    if ( s_Index >= 0 && s_Index < m_DamageRate.Length ) {
                                        sum += int.Parse( s_Rates[1] );
                                        m_DamageRate[s_Index] = int.Parse( s_Rates[1] );
                                    }
                                }
                                // 合計値で割る
                                foreach ( var s_List in m_DamageRate.Select( ( Value, Index ) => new { Value, Index } ) ) {
                                    // Each weight becomes its share of the total. For example, two
                                    // hits with 1:3,2:1 give weights 3 and 1 over a sum of 4,
                                    // which yields 0.75 and 0.25.
                                    m_DamageRate[s_List.Index] = s_List.Value / sum;
                                }
                            }
                        }
                    }
                    // 敵用
                    if(m_SkillParam.m_Unit is CEnemyUnit )
                    {
                        // Parses the layout the same way as the ally branch, from the enemy table.
                        // A normal-attack user that is neither ally nor enemy leaves m_DamageRate
                        // as it was.
                        DEnemyNormalAttackData s_EnemyNormalAttackData = DEnemyNormalAttack.GetData( m_SkillParam.m_Candidate[0].m_ID );
                        if(s_EnemyNormalAttackData == null  )
                        {
                            m_HitMax = 1;
                            m_DamageRate = new float[m_HitMax];
                            m_DamageRate[0] = 1f;
                        }
                        else
                        {
                            m_HitMax = s_EnemyNormalAttackData.m_iHitCnt;
                            m_DamageRate = new float[m_HitMax];
                            if ( string.IsNullOrEmpty( s_EnemyNormalAttackData.m_sHitCntDmgRate ) ) {
                                // 未定義の場合は均等に
                                for ( int s_Index = 0; s_Index < m_HitMax; s_Index++ ) {
                                    m_DamageRate[s_Index] = 1f / m_HitMax;
                                }
                            } else {
                                int sum = 0;
                                string[] s_DamageRateString = s_EnemyNormalAttackData.m_sHitCntDmgRate.Split( ',' );
                                foreach ( string s_String in s_DamageRateString ) {
                                    string[] s_Rates = s_String.Split( ':' );
                                    // 1から始まる数
                                    int s_Index = int.Parse( s_Rates[0] ) - 1;
                                    if ( s_Index >= 0 && s_Index < m_DamageRate.Length ) {
                                        sum += int.Parse( s_Rates[1] );
                                        m_DamageRate[s_Index] = int.Parse( s_Rates[1] );
                                    }
                                }
                                // 合計値で割る
                                foreach ( var s_List in m_DamageRate.Select( ( Value, Index ) => new { Value, Index } ) ) {
                                    m_DamageRate[s_List.Index] = s_List.Value / sum;
                                }
                            }
                        }
                    }
                }
                // 通常攻撃以外は1ヒット固定
                else
                {
        			// Skills other than normal attacks without a record always get a single hit at
        			// rate 1.
        			m_HitMax = 1;
					m_DamageRate = new float[m_HitMax];
					m_DamageRate[0] = 1f;
                }
            }
			else
			{
				// 対象
				m_TargetID = s_SkillEffectDetailData.m_sTargetID;
				// 特定スキル効果表現詳細
				m_SkillEffectID = s_SkillEffectDetailData.m_sEffSelectID;
                // キラー
                m_KillerID = s_SkillEffectDetailData.m_sKillerEffSelect;
                // 特定のキラーではなくモードを設定
                m_ModeEffectID = s_SkillEffectDetailData.m_sModeEffSelect;
				// トリガー
				m_TriggerID = s_SkillEffectDetailData.m_sModeCondID;
                // 追加スキルエフェクト
				m_AddSkillEffectID = s_SkillEffectDetailData.m_sAddDetailID;
				// 特殊効果設定
                // 解除できない
				m_bNotRepair = s_SkillEffectDetailData.m_bEffNotCan;
				// 有効確率
				m_GrantProb = s_SkillEffectDetailData.m_pEffGrantProb * 100.0; // 表示は100をかけて小数点以下１位まで表現かつ三位入力
				// 発生確率
				m_OccProb = s_SkillEffectDetailData.m_pEffOccProb * 100.0;
				// 付随エフェクトID
				m_AttachEffID = s_SkillEffectDetailData.m_sAttachEffID;
				m_EffectString = s_SkillEffectDetailData.m_sSkillEffChar;
				// 効果値
				m_ValueMax = s_SkillEffectDetailData.m_iEffQtyMax;
				m_ValueMin = s_SkillEffectDetailData.m_iEffQtyMin;
				// 効果％値
				m_PercentMax = s_SkillEffectDetailData.m_pEffProbMax;
				m_PercentMin = s_SkillEffectDetailData.m_pEffProbMin;
				// 効果上限
				m_LimitedMax = s_SkillEffectDetailData.m_lEffMax;
				m_LimitedMin = s_SkillEffectDetailData.m_lEffMin;
				// 有効回数
				m_ActCountMax = (int)s_SkillEffectDetailData.m_lEffCountMax;
				m_ActCountMin = (int)s_SkillEffectDetailData.m_lEffCountMin;
				// 連発数
				m_ContinuationMax = (int)s_SkillEffectDetailData.m_lEffMulAtkCountMax;
				// The record stores these counts as long, and they are narrowed to int here.
				m_ContinuationMin = (int)s_SkillEffectDetailData.m_lEffMulAtkCountMin;
				
				// 有効ターン
				m_TurnMax = s_SkillEffectDetailData.m_iEffTurnMax;                // 継続ターン数
				m_TurnMin = s_SkillEffectDetailData.m_iEffTurnMin;                // 継続ターン数
				m_DelayTurn = s_SkillEffectDetailData.m_iEffDelayTurn;
                // 当たり回数
				m_HitMax = s_SkillEffectDetailData.m_iHitCount;                    // ランダムで何ヒットになるかの情報量
                                                                                   // ダメージ割合
				m_DamageRate = new float[m_HitMax];
                // Every hit starts at 1 here. With a rate string, any hit it does not name keeps
                // weight 1 while the sum counts only the named weights. For example, three hits
                // with 1:2,2:3 give 2, 3 and 1 over a sum of 5, so 0.4, 0.6 and 0.2.
                for ( int s_Index = 0; s_Index < m_DamageRate.Length; s_Index++ ) {
                    m_DamageRate[s_Index] = 1f;
                }
                if ( string.IsNullOrEmpty( s_SkillEffectDetailData.m_sHitCountDmgRate ) ) {
                    // 未定義の場合は均等に
                    for ( int s_Index = 0; s_Index < m_HitMax; s_Index++ ) {
                        // With no rate string the ones above are replaced by an equal share, for
                        // example 0.5 each for two hits.
                        m_DamageRate[s_Index] = 1f / m_HitMax;
                    }
                } else {
                    int sum = 0;
                    // Parses pairs as in the normal-attack branches, with out-of-range indexes
                    // skipped.
                    string[] s_DamageRateString = s_SkillEffectDetailData.m_sHitCountDmgRate.Split( ',' );
                    foreach ( string s_String in s_DamageRateString ) {
                        string[] s_Rates = s_String.Split( ':' );
                        // 1から始まる数
                        int s_Index = int.Parse( s_Rates[0] ) - 1;
						if ( s_Index >= 0 && s_Index < m_DamageRate.Length ) {
                            sum += int.Parse( s_Rates[1] );
                            m_DamageRate[s_Index] = int.Parse( s_Rates[1] );
                        }
                    }
                    // 合計値で割る
                    foreach ( var s_List in m_DamageRate.Select( ( Value, Index ) => new { Value, Index } ) ) {
                        m_DamageRate[s_List.Index] = s_List.Value / sum;
                    }
                }

                // リミットブレイク設定
                m_LimitBreak = s_SkillEffectDetailData.m_sSkillLbSlct;

				// スキルエフェクト詳細データ
				DSkillEffectDetailListData s_SkillEffectData = DSkillEffectDetailList.GetData( m_SkillEffectID );
				// The effect name starts as the listed effect's animation. The record's blank flag
				// then clears it; otherwise a record animation ID replaces it.
				if ( s_SkillEffectData != null ) {
					m_EffectName = s_SkillEffectData.m_sGenAni;
				}
				// エフェクトを何もしない
				if ( s_SkillEffectDetailData.m_bAniBlankFlag ) {
					m_EffectName = "";
				}
				// アニメーションエフェクトの指定があるならここでエフェクト名を置き換える。
				else if ( s_SkillEffectDetailData.m_sGenAniID != "" ) {
					m_EffectName = s_SkillEffectDetailData.m_sGenAniID;
				}
				// ヒット時SE
				if ( !string.IsNullOrEmpty( s_SkillEffectDetailData.m_sHitSe ) ) {
					m_SeName = s_SkillEffectDetailData.m_sHitSe;
				}

				// アタッチャーでなく、付随エフェクトIDがあったら作成する
				if ( this is CAtatchSkillEffect == false) {
					if ( m_AttachEffID != "" ) {
						m_AttachSkillEffect = new CAtatchSkillEffect( m_AttachEffID, m_SkillParam );
					}
				}
			}

			// 追加スキルIDがあったらここで追加スキルを作る
			if ( m_AddSkillEffectID != "" ) {
				// The child shares this skill parameter and gets this effect as its parent. Its
				// own Initialize repeats this step with its record's add ID, so a chain of add IDs
				// builds a chain of children.
				m_Child = new CSkillEffect( m_AddSkillEffectID, m_SkillParam, this );
			}
        }

		// 状態異常付与
		public CSkillEffect( string i_ID, AbstractSkillParam i_SkillParam, string i_TargetID ) {
			// Builds a status-ailment effect with an explicit target condition ID. The genre comes
			// from i_ID, and Initialize repeats the killer, genre, probability and callback resets
			// made here.
			m_SkillParam = i_SkillParam;
			m_SkillEffectID = i_ID;
			m_TargetID = i_TargetID;

			m_KillerID = "";
			SetSkillGenre();
			m_GrantProb = 100.0;
			m_OccProb = 100.0;
			m_AfterFunc = null;

			Initialize();
		}

		/// <summary>
		/// The genre is the text before the last underscore; for example, dmg_qty_2 gives dmg_qty
		/// and so DamageCtrl. An empty ID or an unmatched prefix leaves the genre unchanged, and
		/// matching is exact and case-sensitive, as with Instant_death.
		/// </summary>
		private void SetSkillGenre() {
			if ( m_SkillEffectID == "" ) {
				return;
			}
			var s_Index = m_SkillEffectID.LastIndexOf( "_" );
			var s_Split = m_SkillEffectID.Substring( 0, s_Index );

			if ( s_Split == "param" ) {
				m_SkillEffectGenre = SkillEffectGenre.Parameter;
			} else if ( s_Split == "cnt" ) {
				m_SkillEffectGenre = SkillEffectGenre.SkillCount;
			} else if ( s_Split == "crt" ) {
				m_SkillEffectGenre = SkillEffectGenre.Critical;
			} else if ( s_Split == "dmg_qty" ) {
				m_SkillEffectGenre = SkillEffectGenre.DamageCtrl;
			} else if ( s_Split == "tgt_ope" ) {
				m_SkillEffectGenre = SkillEffectGenre.TargetCtrl;
			} else if ( s_Split == "abnml" ) {
				m_SkillEffectGenre = SkillEffectGenre.Condition;
			} else if ( s_Split == "Instant_death" ) {//即死Killerではこっち
				m_SkillEffectGenre = SkillEffectGenre.Death;
			} else if ( s_Split == "def_thru" ) {
				m_SkillEffectGenre = SkillEffectGenre.DefIgnore;
			} else if ( s_Split == "exc" ) {
				m_SkillEffectGenre = SkillEffectGenre.Except;
			} else if ( s_Split == "attach" ) {
				m_SkillEffectGenre = SkillEffectGenre.Attach;
			} else if ( s_Split == "rcvr" ) {
				m_SkillEffectGenre = SkillEffectGenre.Heal;
			} else if ( s_Split == "dir_dmg" ) {
				m_SkillEffectGenre = SkillEffectGenre.Damage;
			} else if ( s_Split == "result_rwd" ) {
				m_SkillEffectGenre = SkillEffectGenre.Reward;
			} else if ( s_Split == "kil" ) {
				m_SkillEffectGenre = SkillEffectGenre.Killer;
			}
		}

		/// <summary>
		/// Confirms each collected status effect by clearing its provisional flag, skipping null
		/// entries. It then empties the list so a later call does not confirm the same entries
		/// again.
		/// </summary>
		public void ApplyUI() {
			foreach ( var s_SE in m_AddStatusEffectList ) {
				if ( s_SE != null ) {
					s_SE.m_bProvisional = false;
				}
			}
			m_AddStatusEffectList.Clear();
		}


		// 付与処理
		private float GetValue() {
			// The flat value is the min plus the range times the Rand(10000) draw divided by
			// 10000. For example, min 100, max 200 and a draw of 2500 give 125. The RNG is drawn
			// only when the range is not negative.
			float s_Value = m_ValueMin;
			// 乱数保証なのでマイナスでないのであれば無条件で添加して問題ないはず。
			float s_Range = m_ValueMax - m_ValueMin;
			if ( s_Range >= 0 ) {
				s_Value += s_Range * ( (int)CGameManager.m_BtlRand.Rand( 10000 ) / 10000.0f );
			}
			return s_Value;
		}

		public float GetPercent() {
			// Same roll as GetValue over the percent bounds. For example, 10 to 30 with a draw of
			// 5000 gives 20.
			float s_Percent = m_PercentMin;
			// 乱数保証なのでマイナスでないのであれば無条件で添加して問題ないはず。
			float s_Range = m_PercentMax - m_PercentMin;
			if ( s_Range >= 0 ) {
				s_Percent += s_Range * ( (int)CGameManager.m_BtlRand.Rand( 10000 ) / 10000.0f );
			}
			return s_Percent;
		}

		public int GetTurn() {
			// Both bounds zero returns -1 as a sentinel for callers. Equal non-zero bounds return
			// that value without drawing from the RNG.
			if ( m_TurnMax == 0 && m_TurnMin == 0 ) {
				return -1;
			}
			int s_TurnCount = m_TurnMin;
			if ( m_TurnMax - m_TurnMin > 0 ) {
				// The RNG is drawn only when the max exceeds the min, with both bounds cast to
				// uint for Rand.
				s_TurnCount = (int)CGameManager.m_BtlRand.Rand( (uint)m_TurnMin, (uint)m_TurnMax );
			}
			return s_TurnCount;
		}

        public int GetActCount() {
			// The count is the min plus Rand(0, range) when the max exceeds the min, and the min
			// otherwise. For example, min 2 and max 5 give 2 plus a draw from Rand(0, 3).
			int s_ActCount = m_ActCountMin;
			var s_Range = m_ActCountMax - m_ActCountMin;
			if ( s_Range > 0 ) {
				s_ActCount = (int)CGameManager.m_BtlRand.Rand( 0, (uint)s_Range ) + m_ActCountMin;
			}
			return s_ActCount;
        }

		private int GetContinuationCount() {
			// Same roll as GetActCount over the private continuation bounds. Only
			// SetContinuationCount uses it.
			int s_Count = m_ContinuationMin;
			var s_Range = m_ContinuationMax - m_ContinuationMin;
			if ( s_Range > 0 ) {
				s_Count = (int)CGameManager.m_BtlRand.Rand( 0, (uint)s_Range ) + m_ContinuationMin;
			}
			return s_Count;
		}

		/// <summary>
		/// Stores a fresh roll in m_ContinuationCount, which otherwise keeps its initial 1.
		/// </summary>
		public void SetContinuationCount() {
			m_ContinuationCount = GetContinuationCount();
		}
		
		/// <summary>
		/// Entry point for active skills. A Normal apply first checks IsLimitBreak, returning
		/// LbFailed when it fails. It then hands an effect with m_DelayTurn above zero to
		/// CDelaySkillManager and returns Delay. Other AddParam values skip both checks. A null
		/// target passes a null add function to _ApplySkillEffect, where the mode path returns None
		/// for it.
		/// </summary>
		public AddResult ApplySkillEffect(
			out CStatusEffect o_AddStatusEffect,
			List<CStatusEffect> i_DelStatusEffects,
			bool i_Prov,
			AbstractUnit i_TargetUnit,
			AddParam i_AddParam = AddParam.Normal,
			bool i_LotOccRelationalEffect = true ) {
			o_AddStatusEffect = null;
			if( i_AddParam == AddParam.Normal ) {
				if (!IsLimitBreak() ) {
					return AddResult.LbFailed;
				}
				// 遅延処理用
				if ( m_DelayTurn > 0 ) {
					// The delay manager receives the list in m_TargetUnits, not i_TargetUnit.
					CDelaySkillManager.m_Instance.Add( this, m_DelayTurn, m_TargetUnits );
					return AddResult.Delay;
				}
			}

			AddResult s_Result = AddResult.None;
			if (i_TargetUnit == null)
			{
					s_Result = _ApplySkillEffect(
						null, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
			} else {
					s_Result = _ApplySkillEffect(
						i_TargetUnit.m_StatusEffectMgr.Add, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
			}

			return s_Result;
		}

		// パッシブスキル用。
		// パッシブ以外に飛ばされる可能性がある。
		public AddResult ApplySkillEffectPassive(
			out CStatusEffect o_AddStatusEffect,
			List<CStatusEffect> i_DelStatusEffects,
			bool i_Prov,
			AbstractUnit i_TargetUnit,
			AddParam i_AddParam = AddParam.Normal,
			bool i_LotOccRelationalEffect = true ) {
			// A passive skill whose m_EffectiveTarget already holds this target returns None, so a
			// Normal apply does not give the same unit the effect twice. There is no limit-break
			// check here, and the delay hand-off below happens for every AddParam.
			if ( i_AddParam == AddParam.Normal ) {
				if ( m_SkillParam is CPassiveSkillParam
					&& m_EffectiveTarget.Contains( i_TargetUnit ) == true ) {
					o_AddStatusEffect = null;
					return AddResult.None;
				}
			}
			// 遅延処理用
			if ( m_DelayTurn > 0 ) {
				o_AddStatusEffect = null;
				CDelaySkillManager.m_Instance.Add( this, m_DelayTurn, m_TargetUnits );
				return AddResult.Delay;
			}

			// i_TargetUnit has to be non-null at this point, because its status manager's Add is
			// read.
			return _ApplySkillEffect(
				i_TargetUnit.m_StatusEffectMgr.Add, out o_AddStatusEffect, i_DelStatusEffects,
				i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
		}

		// 自身のモード用
		public AddResult ApplySkillEffectMode(
			AddStatus i_AddFunc,
			out CStatusEffect o_AddStatusEffect,
			List<CStatusEffect> i_DelStatusEffects,
			bool i_Prov,
			AbstractUnit i_TargetUnit,
			AddParam i_AddParam = AddParam.Normal,
			bool i_LotOccRelationalEffect = true ) {
			// Passes the caller's add function straight through, with no limit-break, delay or
			// duplicate gating.
			return _ApplySkillEffect(
				i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
				i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
		}

		// 遅延時用
		public AddResult ApplySkillEffectDelay(
			out CStatusEffect o_AddStatusEffect,
			List<CStatusEffect> i_DelStatusEffects,
			bool i_Prov,
			AbstractUnit i_TargetUnit,
			AddParam i_AddParam = AddParam.Normal,
			bool i_LotOccRelationalEffect = true ) {
			// Skips the m_DelayTurn check that the other entry points make, so this path never
			// queues the effect with CDelaySkillManager.
			return _ApplySkillEffect(
				i_TargetUnit.m_StatusEffectMgr.Add, out o_AddStatusEffect, i_DelStatusEffects,
				i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
		}

		private AddResult _ApplySkillEffect(
			AddStatus i_AddFunc,
			out CStatusEffect o_AddStatusEffect,
			List<CStatusEffect> i_DelStatusEffects,
			bool i_Prov,
			AbstractUnit i_TargetUnit,
			AddParam i_AddParam,
			bool i_LotOccRelationalEffect) {
			// The four rolls below run in a fixed order on every call, before routing. Each target
			// and each repeated apply therefore gets its own value, percent, turn count and
			// activation count, and consumes those RNG draws whichever handler follows.
			o_AddStatusEffect = null;

			// 設定値が入っている場合はここで決定する。
			// NOTE : 常にここで決定してしまうと、breakしないSkillParamEffectの場合、計算合わなくなる
			m_EffectValue = GetValue();
			m_EffectPercent = GetPercent();
			m_EffectTurn = GetTurn();
			m_ActCount = GetActCount();

			// Routing priority: a killer ID wins first, then a mode ID, then the genre set by
			// SetSkillGenre.
			if ( m_KillerID != "" ) {
				return _ApplySkillEffectGenreKiller(
					i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
					i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
			}
			else if (m_ModeEffectID != "") {
				// Mode always goes through the target's own status manager and ignores i_AddFunc,
				// so nothing is added when i_TargetUnit is null.
				if ( i_TargetUnit == null ) {
					return AddResult.None;
				}
				o_AddStatusEffect = i_TargetUnit.m_StatusEffectMgr.AddMode(
					this, i_Prov, i_AddParam, i_LotOccRelationalEffect );
				return AddResult.Success;
			}

			// Each genre has its own handler taking the same arguments. Listener has no case, so
			// it falls to default and returns None.
			switch ( m_SkillEffectGenre ) {
				case SkillEffectGenre.Parameter:
					return _ApplySkillEffectGenreParameter(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.SkillCount:
					return _ApplySkillEffectGenreSkillCount(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Critical:
					return _ApplySkillEffectGenreCritical(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.DamageCtrl:
					return _ApplySkillEffectGenreDamageCtrl(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.TargetCtrl:
					return _ApplySkillEffectGenreTargetCtrl(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Condition:
					return _ApplySkillEffectGenreCondition(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Death:
					return _ApplySkillEffectGenreDeath(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.DefIgnore:
					return _ApplySkillEffectGenreDefIgnore(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Except:
					return _ApplySkillEffectGenreExcept(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Attach:
					return _ApplySkillEffectGenreAttach(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Heal:
					return _ApplySkillEffectGenreHeal(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Damage:
					return _ApplySkillEffectGenreDamage(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );
				case SkillEffectGenre.Reward:
					return _ApplySkillEffectGenreReward(
						i_AddFunc, out o_AddStatusEffect, i_DelStatusEffects,
						i_Prov, i_TargetUnit, i_AddParam, i_LotOccRelationalEffect );

				default:
					return AddResult.None;
			}
		}
	}
}
