/*
 * Turns a skill effect's ID into its battle behavior for the heal, damage and reward genres and
 * for the ConditionRegist and ConditionAdd families, and runs a general grant lottery. Each apply
 * method does one of two things. It may roll LotOccur and then store a calculator delegate on this
 * CSkillEffect (m_CalcHeal, m_CalcSPHeal, m_CalcHPDamage or m_CalcSPDamage) that runs later with a
 * context. Or it may ask the caller-supplied AddStatus function to create a status effect and then
 * write a value and rate onto it. A miss or a failed add returns that result at once; on success,
 * a passive skill's target is added to m_EffectiveTarget.
 */
#define DEBUG_LOG_OFF
#define DEBUG_STATUSEFFECT_PRIORITY
#define DEBUG_TEST_CONSOLE
#define GROWGUARD_LEVEL
#define WIP
using Galvarex.Unit;
using Galvarex.MD;
using System.Collections.Generic;

using UnityEngine;


namespace Galvarex.Battle.Skill
{
	///////////////////////:
	/// <summary>
	/// スキル効果
	/// </summary>
	public partial class CSkillEffect
	{

		/// <summary>
		/// Matches heal-genre IDs by exact string. Calculator IDs (rcvr_1, 7, 15, 17, 18) roll the
		/// hit first and only assign a delegate. The other IDs add a status through i_AddFunc,
		/// passing a CountUpTiming chosen per ID, and then set numbers on it.
		/// </summary>
		private AddResult _ApplySkillEffectGenreHeal( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			// Cleared first so every return path leaves the out parameter assigned.
			o_NewStatusEffect = null;
			CStatusEffect addStatus = null;
			// The hit roll comes before the assignment, so a miss returns Miss without touching
			// m_CalcHeal.
			if( this.m_SkillEffectID == "rcvr_1" )
			{
				// Heal HP (fixed value)

				// Hit
				if( !this.LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// HP Heal values
				this.m_CalcHeal = (i_Context) =>
				{
					// The base amount uses the max HP of i_TargetUnit captured at apply time,
					// while the bonus lists below come from i_Context.m_Target when the delegate
					// runs. This object's fields are also read at run time, not copied. Example:
					// value 100, percent 0.1 and max HP 1000 give 200.
					float _value = this.m_EffectValue + i_TargetUnit.m_Param.GetHpMax() * this.m_EffectPercent;	// 上昇量
					float _bonus_value = 0f;
					float _bonus_rate = 0f;

					// Skill handle holder's status effect
					List<CStatusEffect> _healer_sedb = this.m_SkillParam.m_Unit.m_StatusEffectMgr.GetHealDealtAddition( true );	// 回復者の加算バフ
					// Healer and healed bonuses are pooled into the same two totals, so a healer
					// buff and a healed debuff of equal size cancel out.
					List<CStatusEffect> _healed_sedb = i_Context.m_Target.m_StatusEffectMgr.GetHealTakenAddition( true );			// 回復される者の加算ステータス変動効果

					// Entries that match neither the up check nor the down check are skipped.
					foreach( CStatusEffect _bonus in _healer_sedb )
					{
						// 向上
						if( CSkillEffectID.IsHealDealtUp( _bonus.m_SkillEffect.m_SkillEffectID ) )
						{
							_bonus_value += _bonus.GetValue();
							_bonus_rate += _bonus.GetRate();
						}
						// 減少
						else if( CSkillEffectID.IsHealDealtDown( _bonus.m_SkillEffect.m_SkillEffectID ) )
						{
							// Example continuing from 200: healer up +20 and +0.1, healed down 10
							// and 0.05, give bonus 10 and rate 0.05, so the line below yields 200
							// + 10 + 200 × 0.05 = 220.
							_bonus_value = _bonus_value - _bonus.GetValue();
							_bonus_rate = _bonus_rate - _bonus.GetRate();
						}
					}
					// 回復される者
					foreach( CStatusEffect _bonus in _healed_sedb )
					{
						// 向上
						if( CSkillEffectID.IsHealTakenUp( _bonus.m_SkillEffect.m_SkillEffectID ) )
						{
							_bonus_value += _bonus.GetValue();
							_bonus_rate += _bonus.GetRate();
						}
						// 減少
						else if( CSkillEffectID.IsHealTakenDown( _bonus.m_SkillEffect.m_SkillEffectID ) )
						{
							_bonus_value = _bonus_value - _bonus.GetValue();
							_bonus_rate = _bonus_rate - _bonus.GetRate();
						}
					}

					// 上昇量＝(元の値 + 加算量 + (元の値 * 割合))
					_value = _value + _bonus_value + ( _value * _bonus_rate );

					// 上昇量は 0未満にはならない
					if( _value < 0 ) { _value = 0; }

					// 制限値内に収める
					if( _value > i_Context.m_SkillEffect.m_LimitedMax ) { _value = i_Context.m_SkillEffect.m_LimitedMax; }
					// Order matters: the zero floor comes first, then LimitedMax, then LimitedMin.
					// A LimitedMin above LimitedMax therefore wins, and a positive LimitedMin
					// lifts a floored zero.
					if( _value < i_Context.m_SkillEffect.m_LimitedMin ) { _value = i_Context.m_SkillEffect.m_LimitedMin; }

					// The cast drops the fraction, e.g. 220.9 becomes 220.
					return (long)_value;
				};
			}
			else if( this.m_SkillEffectID == "rcvr_2" )
			{
				// Restore HP continuously (fixed value)
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// The amount is fixed now and stored on the status, unlike rcvr_1. No heal bonuses
				// or zero floor apply, only this effect's own limits.
				double _value = this.m_EffectValue + i_TargetUnit.m_Param.GetHpMax() * this.m_EffectPercent;	// 上昇量

				// 制限内に
				if( _value > this.m_LimitedMax ) { _value = this.m_LimitedMax; }
				if( _value < this.m_LimitedMin ) { _value = this.m_LimitedMin; }

				addStatus.SetValue( _value );	// 上昇量設定
			}
			else if( m_SkillEffectID == "rcvr_3" )
			{
				// Heal dealt modifier (fixed value)

				// Stat effect added
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.HealDealt, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// Stores the flat value and the rate separately, the same pair the rcvr_1
				// calculator reads through GetValue and GetRate from statuses in its bonus lists.
				addStatus.SetValue( this.m_EffectValue );	// 上昇量設定	
				addStatus.SetRate( this.m_EffectPercent );  // 上昇率設定
			}
			else if( this.m_SkillEffectID == "rcvr_4" )
			{
				// Heal dealt modifier (fixed value)

				// Stat effect added
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.HealDealt, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				addStatus.SetValue( this.m_EffectValue );	// 上昇量設定	
				addStatus.SetRate( this.m_EffectPercent );	// 上昇率設定
			}
			if( this.m_SkillEffectID == "rcvr_5" )
			{
				// Heal taken modifier (fixed value)

				// Stat effect added
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.HealTaken, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// Same shape as the heal-dealt branches above, but counted on HealTaken timing.
				addStatus.SetValue( this.m_EffectValue );	// 上昇量設定	
				addStatus.SetRate( this.m_EffectPercent );  // 上昇率設定
			}
			else if( this.m_SkillEffectID == "rcvr_6" )
			{
				// Heal taken modifier (fixed value)

				// Stat effect added
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.HealTaken, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				addStatus.SetValue( this.m_EffectValue );	// 上昇量設定	
				addStatus.SetRate( this.m_EffectPercent );	// 上昇率設定
			}
			else if( this.m_SkillEffectID == "rcvr_7" )
			{
				// SP restoration (fixed value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam,  i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// SP recovery amount
				this.m_CalcSPHeal = (i_Context) =>
				{
					// SP heal is m_EffectValue cut to long when the delegate runs, with no
					// percent, bonus or limit applied.
					return (long)this.m_EffectValue;
				};
			}
			else if( this.m_SkillEffectID == "rcvr_8" )
			{
				// SP Stock (Fixed Value)

				// Applying stat effects
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// Only CAllyParam exposes m_SpMax here; for any other target the status is still
				// added but gets no value.
				if( i_TargetUnit.m_Param is CAllyParam _param )
				{
					// Example: value 10, percent 0.2 and SP max 50 give 20, then the result is
					// clamped to this effect's limits.
					double _value = this.m_EffectValue + _param.m_SpMax * this.m_EffectPercent;	// Rise

					// Within the limit
					if( _value > this.m_LimitedMax ) { _value = this.m_LimitedMax; }
					if( _value < this.m_LimitedMin ) { _value = this.m_LimitedMin; }

					addStatus.SetValue( _value );	// Setting up value
				}
			}
			else if( this.m_SkillEffectID == "rcvr_9" )
			{
				// Self Death Recovery (Fixed Value)

				// Applying stat effects
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// Value and percent are summed as raw numbers, e.g. 1 and 0.5 store 1.5; the
				// status counts on AllDamageDealt timing.
				addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent );  // 上昇量設定
			}
			else if( this.m_SkillEffectID == "rcvr_10" )
			{
				// Devastating Rebirth (amplitude)

				// Applying stat effects
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }
				addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent );  // 上昇量設定
			}
			else if( this.m_SkillEffectID == "rcvr_15" )
			{
				// HP (fixed value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// HP amount
				this.m_CalcHPDamage = (i_Context) =>
				{
					// Casting first drops any fraction; the limits come from
					// i_Context.m_SkillEffect, not from this object's own fields.
					long _hp = (long)this.m_EffectValue;
					// Within the limit
					if( _hp > i_Context.m_SkillEffect.m_LimitedMax ) { _hp = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _hp < i_Context.m_SkillEffect.m_LimitedMin ) { _hp = i_Context.m_SkillEffect.m_LimitedMin; }

					return _hp;
				};
			}
			else if( this.m_SkillEffectID == "rcvr_17" )
			{
				// SP (Fixed Value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// SP amount
				this.m_CalcSPDamage = (i_Context) =>
				{
					// Same fixed-and-clamped pattern as rcvr_15, but feeding m_CalcSPDamage.
					long _sp = (long)this.m_EffectValue;
					// Within the limit
					if( _sp > i_Context.m_SkillEffect.m_LimitedMax ) { _sp = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _sp < i_Context.m_SkillEffect.m_LimitedMin ) { _sp = i_Context.m_SkillEffect.m_LimitedMin; }

					return _sp;
				};
			}
			else if( this.m_SkillEffectID == "rcvr_18" )
			{
				// SP (fixed value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// SP amount
				this.m_CalcSPDamage = (i_Context) =>
				{
					// Identical to rcvr_17, assigning the same SP damage delegate.
					long _sp = (long)this.m_EffectValue;
					// Within the limit
					if( _sp > i_Context.m_SkillEffect.m_LimitedMax ) { _sp = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _sp < i_Context.m_SkillEffect.m_LimitedMin ) { _sp = i_Context.m_SkillEffect.m_LimitedMin; }

					return _sp;
				};
			}
			else if( this.m_SkillEffectID == "rcvr_20" )
			{
				// Standard HP recovery (high)

				// Applying stat effects
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.BackHeal, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				// The percent scales the game constant bp_hp_rcvr_val rather than any HP, e.g.
				// constant 1000, percent 0.2 and value 50 store 250. If the lookup yields 0, only
				// m_EffectValue remains.
				addStatus.SetValue( this.m_EffectValue + DConstDef.GetInteger( "bp_hp_rcvr_val", 0L ) * this.m_EffectPercent );  // 上昇量設定
			}
			else if( this.m_SkillEffectID == "rcvr_21" )
			{
				// Standard HP Recovery (Low)

				// Applying stat effects
				o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.BackHeal, i_AddParam, i_LotOccRelationalEffect );

				// 付与失敗時
				if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

				addStatus.SetValue( this.m_EffectValue + DConstDef.GetInteger( "bp_hp_rcvr_val", 0L ) * this.m_EffectPercent );  // 上昇量設定
			}
			// Every branch that did not return early reaches here; for calculator-only IDs and for
			// unmatched IDs addStatus is still null.
			o_NewStatusEffect = addStatus;

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				// Unmatched IDs also reach this point, so they return Success and still record the
				// passive target.
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		//_____

		private AddResult _ApplySkillEffectGenreDamage( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			o_NewStatusEffect = null;
			// A combination skill uses its own GetDamage ahead of the attack category. Otherwise
			// Physical, Special and Multiple pick the caster's matching damage method, and any
			// other category leaves m_CalcHPDamage as it was after a successful hit.
			if( this.m_SkillEffectID == "dir_dmg_1" || this.m_SkillEffectID == "dir_dmg_14" )
			{
				// HP damage

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Intensity value on damage
				if( this.m_SkillParam is CCombinationSkillParam )  // 合体技の場合
				{ this.m_CalcHPDamage = (this.m_SkillParam as CCombinationSkillParam).GetDamage; }
				else if( this.m_SkillParam.m_Category == BattleDefine.AtkCategory.Physical ) // 物理
				{ this.m_CalcHPDamage = this.m_SkillParam.m_Unit.GetPhyDamage; }
				else if( this.m_SkillParam.m_Category == BattleDefine.AtkCategory.Special ) // 特殊
				{ this.m_CalcHPDamage = this.m_SkillParam.m_Unit.GetSpeDamage; }
				else if( this.m_SkillParam.m_Category == BattleDefine.AtkCategory.Multiple ) // 複合
				{ this.m_CalcHPDamage = this.m_SkillParam.m_Unit.GetMultipleDamage; }
			}
			else if( this.m_SkillEffectID == "dir_dmg_2" )
			{
				// Instant death (fixed value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcHPDamage = (i_Context) =>
				{
					// Fixed damage cut to long, then bounded by the context's skill effect limits.
					long _dmg = (long)this.m_EffectValue;
					// Within the limit
					if( _dmg > i_Context.m_SkillEffect.m_LimitedMax ) { _dmg = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _dmg < i_Context.m_SkillEffect.m_LimitedMin ) { _dmg = i_Context.m_SkillEffect.m_LimitedMin; }

					return _dmg;
				};
			}
			else if( this.m_SkillEffectID == "dir_dmg_3" )
			{
				// Rate Instant Kill

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcHPDamage = (i_Context) =>
				{
					// A share of the target's current HP at evaluation time, e.g. HP 800 and
					// GetPercent 0.25 give 200, clamped after the cast.
					long _dmg = (long)( i_Context.m_Target.GetHp() * this.GetPercent() );
					// Within the limit
					if( _dmg > i_Context.m_SkillEffect.m_LimitedMax ) { _dmg = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _dmg < i_Context.m_SkillEffect.m_LimitedMin ) { _dmg = i_Context.m_SkillEffect.m_LimitedMin; }

					return _dmg;
				};
			}
			else if( this.m_SkillEffectID == "dir_dmg_6" )
			{
				// HP damage (of your total HP)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcHPDamage = (i_Context) =>
				{
					// Scales the caster's current HP, read when the delegate runs, by
					// m_EffectValue, e.g. 0.5 × 800 = 400.
					long _dmg = (long)( this.m_EffectValue * this.m_SkillParam.m_Unit.GetHp() );
					// Within the limit
					if( _dmg > i_Context.m_SkillEffect.m_LimitedMax ) { _dmg = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _dmg < i_Context.m_SkillEffect.m_LimitedMin ) { _dmg = i_Context.m_SkillEffect.m_LimitedMin; }

					return _dmg;
				};
			}
			else if( this.m_SkillEffectID == "dir_dmg_7" )
			{
				// Deleting SP (fixed value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcSPDamage = (i_Context) =>
				{
					// Fixed SP loss, clamped the same way as the HP cases.
					long _decrease_sp = (long)this.m_EffectValue;
					// 制限内に
					if( _decrease_sp > i_Context.m_SkillEffect.m_LimitedMax ) { _decrease_sp = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _decrease_sp < i_Context.m_SkillEffect.m_LimitedMin ) { _decrease_sp = i_Context.m_SkillEffect.m_LimitedMin; }

					return _decrease_sp;
				};
			}
			else if( this.m_SkillEffectID == "dir_dmg_8" )
			{
				// Deleting SP (Fixed Value)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcSPDamage = (i_Context) =>
				{
					// Same calculation as dir_dmg_7.
					long _decrease_sp = (long)this.m_EffectValue;
					// Within the limit
					if( _decrease_sp > i_Context.m_SkillEffect.m_LimitedMax ) { _decrease_sp = i_Context.m_SkillEffect.m_LimitedMax; }
					if( _decrease_sp < i_Context.m_SkillEffect.m_LimitedMin ) { _decrease_sp = i_Context.m_SkillEffect.m_LimitedMin; }

					return _decrease_sp;
				};
			}
			else if( this.m_SkillEffectID == "dir_dmg_9" )
			{
				// SP Damage Rate (SP)

				// Hit
				if( !LotOccur( i_TargetUnit, i_AddParam, i_LotOccRelationalEffect ) ) { return AddResult.Miss; }

				// Damage value
				this.m_CalcSPDamage = (i_Context) =>
				{
					// Only CAllyParam exposes m_Sp here. Any other target returns 0 without
					// passing through the limits, so LimitedMin does not apply to it.
					if( i_Context.m_Target.m_Param is CAllyParam _param )
					{
						// Example: current SP 60 and GetPercent 0.5 give 30 before clamping.
						long _dmg = (long)( _param.m_Sp * this.GetPercent() );
						// Within the limit
						if( _dmg > i_Context.m_SkillEffect.m_LimitedMax ) { _dmg = i_Context.m_SkillEffect.m_LimitedMax; }
						if( _dmg < i_Context.m_SkillEffect.m_LimitedMin ) { _dmg = i_Context.m_SkillEffect.m_LimitedMin; }

						return _dmg;
					}

					return 0;
				};
			}

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				// As in the heal genre, this is reached also for IDs that no branch matched.
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		//_____

		private AddResult _ApplySkillEffectGenreReward( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			o_NewStatusEffect = null;

			// Sets no calculator and adds no status; it returns Success with a null out parameter
			// and records no passive target.
			return AddResult.Success;
		}

		//_____

		private AddResult ConditionRegistUp( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, string i_ID, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			// Adds a status with no count-up timing and stores m_EffectValue plus m_EffectPercent
			// times 100. For example, 5 and 0.1 store 15.
			CStatusEffect addStatus = null;

			// On a failed add the method returns that result before the value is set or the
			// passive target is recorded. The out parameter still holds the returned status.
			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		/// <summary>
		/// Same steps and formula as ConditionRegistUp, without an ID argument.
		/// </summary>
		private AddResult AllConditionRegistUp( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			// Example: value 0 and percent 0.25 store 25.
			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		// デバフ（ターゲット対象範囲）

		private AddResult ConditionRegistDown( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, string i_ID, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			// Same steps as ConditionRegistUp: add with no count-up timing, return early on
			// failure, store value plus percent × 100.
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		/// <summary>
		/// Same steps and formula as ConditionRegistDown, without an ID argument.
		/// </summary>
		private AddResult AllConditionRegistDown( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		//_____

		// バフ（自分対象範囲）

		private AddResult ConditionAddUp( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, string i_ID, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			// Follows the same add, check, store and record sequence as ConditionRegistUp, with
			// the same value formula.
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		/// <summary>
		/// Same steps as ConditionAddUp, without an ID argument.
		/// </summary>
		private AddResult AllConditionAddUp( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		// デバフ（ターゲット対象範囲）

		private AddResult ConditionAddDown( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, string i_ID, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			// Same add, check, store and record sequence, storing value plus percent × 100.
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		/// <summary>
		/// Same steps as ConditionAddDown, without an ID argument.
		/// </summary>
		private AddResult AllConditionAddDown( AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect )
		{
			CStatusEffect addStatus = null;

			o_NewStatusEffect = addStatus = i_AddFunc( this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.None, i_AddParam, i_LotOccRelationalEffect );

			// 付与失敗時
			if( addStatus.m_AddResult != AddResult.Success ) { return addStatus.m_AddResult; }

			addStatus.SetValue( this.m_EffectValue + this.m_EffectPercent * 100 );  // 上昇量設定

			// Passive skills
			if( this.m_SkillParam is CPassiveSkillParam )
			{
				this.m_EffectiveTarget.Add( i_TargetUnit );
			}

			return AddResult.Success;
		}

		//_____

		public bool IsCondition( string i_ID )
		{
			// Both the exact ID and the Condition genre must match; an equal ID under another
			// genre gives false.
			return ( this.m_SkillEffectID == i_ID && this.m_SkillEffectGenre == SkillEffectGenre.Condition );
		}

		//_____

		public bool LotGrant( AbstractUnit i_Target, AddParam i_AddParam = AddParam.Normal, bool i_LotOccRelationalEffect = true ) // i_AddParam：キャラが特殊な追加効果バフ付与
		{
			// Buff
			if( CStatusEffectCategory.IsBuff( this.m_SkillEffectID ) )
			{
				// Buff is tested first, so an ID in both the buff and the debuff categories is
				// treated as a buff. This path passes only the target, not i_AddParam or the
				// occurrence flag.
				return this.LotGrantBuff( i_Target );
			}
			// Debuff
			else if( CStatusEffectCategory.IsDebuff( this.m_SkillEffectID ) )
			{
				return this.LotGrantDebuff( i_Target, i_AddParam, i_LotOccRelationalEffect );
			}
			// Immediate Kill Debuff
			else if( CStatusEffectCategory.IsInstantDeath( this.m_SkillEffectID ) )
			{
				// Lot instant death
				LotInstantDeath( i_Target, i_AddParam, i_LotOccRelationalEffect, false );
			}

			// Instant death and IDs in no category fall through to true, whatever LotInstantDeath
			// did.
			return true;
		}

		public bool LotGrant( AbstractUnit i_Target, bool i_LotOccRelationalEffect = true ) // i_AddParam：キャラが特殊な追加効果バフ付与
		{
			// Fills in AddParam.Normal and forwards to the three-argument overload.
			return this.LotGrant( i_Target, AddParam.Normal, i_LotOccRelationalEffect );
		}
	}
}
