/*
 * Turns one tool-configured damage-control skill effect into a status effect on a unit, picking
 * the setup by matching m_SkillEffectID against a fixed set of "dmg_qty_" strings. Each matched
 * branch asks the caller-supplied i_AddFunc delegate to create the status with a count-up timing
 * for that family: dealt damage, taken damage, special skill or smash. The branch then does one of
 * three things. It sets a fixed value once, or it installs an m_Process closure that adds the
 * effect amount again at a chosen active timing, or it installs a closure that scales the amount
 * by the target's HP ratio. After a successful match, or when no ID matches at all, a passive
 * skill records the target in m_EffectiveTarget and the method reports Success.
 */
using System.Collections.Generic;
using Galvarex.Unit;

namespace Galvarex.Battle.Skill
{
    //====================
    /// <summary>
    /// 戦闘中スキルエフェクト
    /// ツールで設定する
    /// </summary>
    //====================
    public partial class CSkillEffect
	{
		/// <summary>
		/// Result flow: any branch whose i_AddFunc call returns a status with m_AddResult other
		/// than Success ends the method with that result. Every other path, including an ID that
		/// matches no branch, returns AddResult.Success. i_Prov, i_DelStatusEffects, i_AddParam and
		/// i_LotOccRelationalEffect are never read here; they are only forwarded to i_AddFunc,
		/// while i_TargetUnit is also read by the HP-scaled closures and the passive registration.
		/// </summary>
		private AddResult _ApplySkillEffectGenreDamageCtrl(AddStatus i_AddFunc, out CStatusEffect o_NewStatusEffect, List<CStatusEffect> i_DelStatusEffects, bool i_Prov, AbstractUnit i_TargetUnit, AddParam i_AddParam, bool i_LotOccRelationalEffect)
		{
			// Holds the status returned by i_AddFunc; it stays null when m_SkillEffectID matches
			// none of the branches, and the HP and accumulating closures capture this same
			// variable.
			CStatusEffect temp = null;
			// Cleared first so that an unmatched ID hands the caller a null status alongside
			// AddResult.Success, since no branch then assigns it.
			o_NewStatusEffect = null;

			// 威力 + X%

            //===== コード記入 ここから =====//
            // 与ダメージ１ア
            if (this.m_SkillEffectID == "dmg_qty_3")
            {
                // Every branch begins with this same call and differs only in the CountUpTiming it
                // passes. AllDamageDealt is used by dmg_qty_3 to dmg_qty_12 and by dmg_qty_52 and
                // dmg_qty_53.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				// Assigned before the result check, so even a rejected add gives the caller the
				// status object the delegate returned, with its m_AddResult explaining the
				// failure.
				o_NewStatusEffect = temp;
				// On failure the method returns at once, which also skips the value setup and the
				// passive-target registration at the end of the method.
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Fixed-value form: the flat and percent fields are simply summed, e.g.
                // m_EffectValue 20 and m_EffectPercent 5 give 25. No m_Process or active timing is
                // set, so nothing here makes the value change later.
                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 与ダメージ１ウ
            else if (this.m_SkillEffectID == "dmg_qty_4")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 与ダメージ２ア
            else if (this.m_SkillEffectID == "dmg_qty_5")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Accumulating form: the closure reads the status's current value and adds the
                // effect amount to it, so with an amount of 15 each run raises the value by
                // another 15. It reads m_EffectValue and m_EffectPercent through this at run time,
                // so later changes to those fields change later steps.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // TurnStart is the active timing for the accumulating entries dmg_qty_5,
                // dmg_qty_6, dmg_qty_15, dmg_qty_16, dmg_qty_39 and dmg_qty_40.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                // In the accumulating branches m_Process and m_ActiveTiming are both in place
                // before Execute is called.
                temp.Execute();
            }

            // 与ダメージ２イ
            else if (this.m_SkillEffectID == "dmg_qty_6")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Same setup as dmg_qty_5; the pair differs only in ID.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                temp.Execute();
            }

            // 与ダメージ３ア
            else if (this.m_SkillEffectID == "dmg_qty_7")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Identical to the dmg_qty_5 closure; only the active timing below differs.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // ActStart is used instead of TurnStart here, as in dmg_qty_8, dmg_qty_17,
                // dmg_qty_18 and dmg_qty_41 to dmg_qty_43.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // 与ダメージ３イ
            else if (this.m_SkillEffectID == "dmg_qty_8")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // 与ダメージ４ア
            else if (this.m_SkillEffectID == "dmg_qty_9")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // The count-up timing (AllDamageDealt) and the active timing (DamageTaken) are
                // separate settings on the status, so this entry counts on dealt damage while its
                // closure is tied to the DamageTaken timing.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                temp.Execute();
            }

            // 与ダメージ４イ
            else if (this.m_SkillEffectID == "dmg_qty_10")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // Same DamageTaken accumulating setup as dmg_qty_9.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                temp.Execute();
            }

            // 与ダメージ５ア
            else if (this.m_SkillEffectID == "dmg_qty_11")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // HP-ratio form: the amount is scaled by i_TargetUnit's current HP over its
                // maximum, read afresh each time the closure runs. For example, amount 15 with HP
                // 300 of 1200 gives 15 × 0.25 = 3.75. The double casts keep the ratio fractional,
                // and a zero maximum gives infinity or NaN rather than an exception.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())); });
                // Execute is called here before the active timing is set, so during this call
                // m_ActiveTiming still holds whatever i_AddFunc left on the new status.
                temp.Execute();
                // ChangedSelfHP is set last for all six HP-scaled entries: dmg_qty_11, 12, 21, 22,
                // 45 and 46.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // 与ダメージ５イ
            else if (this.m_SkillEffectID == "dmg_qty_12")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Complement form: scales by the missing share of HP, so amount 15 with HP 300 of
                // 1200 gives 15 × (1 − 0.25) = 11.25. At full HP the value is 0, and at 0 HP it
                // equals the full amount.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()))); });
                // Same order as dmg_qty_11: Execute runs before the ChangedSelfHP timing is
                // assigned.
                temp.Execute();
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // 被ダメージ１ア
            else if (this.m_SkillEffectID == "dmg_qty_13")
            {
                // From here to dmg_qty_22, plus dmg_qty_54 and dmg_qty_55, the count-up timing is
                // AllDamageTaken. Each of dmg_qty_13 to dmg_qty_22 otherwise repeats the
                // dealt-damage entry ten IDs lower.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Fixed sum with no later updates, as in dmg_qty_3.
                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 被ダメージ１イ
            else if (this.m_SkillEffectID == "dmg_qty_14")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 被ダメージ２ア
            else if (this.m_SkillEffectID == "dmg_qty_15")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Adds the amount once more on each run, keyed to TurnStart like dmg_qty_5.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                temp.Execute();
            }

            // 被ダメージ２イ
            else if (this.m_SkillEffectID == "dmg_qty_16")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                temp.Execute();
            }

            // 被ダメージ３ア
            else if (this.m_SkillEffectID == "dmg_qty_17")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Accumulating closure keyed to ActStart, matching dmg_qty_7.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // 被ダメージ３イ
            else if (this.m_SkillEffectID == "dmg_qty_18")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Written over several lines but does the same thing as the one-line closures:
                // current value plus the amount.
                temp.m_Process = (() => {
					temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent);
				});
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // 被ダメージ４ア
            else if (this.m_SkillEffectID == "dmg_qty_19")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // DamageTaken is both the theme of this family and the active timing that drives
                // each further step.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                temp.Execute();
            }

            // 被ダメージ４イ
            else if (this.m_SkillEffectID == "dmg_qty_20")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                temp.Execute();
            }

            // 被ダメージ５ア
            else if (this.m_SkillEffectID == "dmg_qty_21")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Same current-over-max HP scaling of i_TargetUnit as dmg_qty_11; only the
                // count-up timing differs.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())); });
                // Execute precedes the ChangedSelfHP assignment here too.
                temp.Execute();
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // 被ダメージ５イ
            else if (this.m_SkillEffectID == "dmg_qty_22")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Missing-HP share scaling, identical to dmg_qty_12.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()))); });
                temp.Execute();
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // スキルタイプダメージ
            else if (this.m_SkillEffectID == "dmg_qty_37")
            {
                // dmg_qty_37 to dmg_qty_46 all pass CountUpTiming.SpecialSkill and otherwise reuse
                // the fixed, accumulating and HP-scaled forms shown above.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // dmg_qty_37 and dmg_qty_38 both use the plain fixed sum.
                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // スキルダメージ威力 - ターン数１ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_38")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // スキルダメージ威力 - ターン数２ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_39")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Adds the amount again on each run, with TurnStart timing like dmg_qty_39 and
                // dmg_qty_40.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                temp.Execute();
            }

            // スキルダメージ威力 - ターン数３ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_40")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.TurnStart;
                temp.Execute();
            }

            // スキルダメージ威力 - 行動数１ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_41")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Same accumulating closure as the TurnStart entries; only the timing below
                // changes.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // スキルダメージ威力 - 行動数２ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_42")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // スキルダメージ威力 - 行動数３ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_43")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                // Like the other action-count entries, this one grows at the start of each action.
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ActStart;
                temp.Execute();
            }

            // スキルダメージ威力 - 被団体攻撃数１ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_44")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // The only SpecialSkill entry keyed to DamageTaken; each run adds the amount
                // again.
                temp.m_Process = (() => { temp.SetValue(temp.GetValue() + m_EffectValue + m_EffectPercent); });
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.DamageTaken;
                temp.Execute();
            }

            // スキルダメージ威力 - 残HPマイナス(自分)３ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_45")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Uses the current-over-max ratio, the same formula as dmg_qty_11 and dmg_qty_21,
                // so the value shrinks as the target's HP falls.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax())); });
                temp.Execute();
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // スキルダメージ威力 - 残HPプラス(自分)３ゲージ
            else if (this.m_SkillEffectID == "dmg_qty_46")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.SpecialSkill, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Uses the 1 − ratio complement, the same formula as dmg_qty_12 and dmg_qty_22, so
                // the value grows as HP is lost.
                temp.m_Process = (() => { temp.SetValue((m_EffectValue + m_EffectPercent) * (1 - ((double)i_TargetUnit.GetHp() / (double)i_TargetUnit.m_Param.GetHpMax()))); });
                temp.Execute();
                temp.m_ActiveTiming = CStatusEffect.ActiveTiming.ChangedSelfHP;
            }

            // スマッシュ数
            else if (this.m_SkillEffectID == "dmg_qty_51")
            {
                // dmg_qty_51 is the only entry that passes CountUpTiming.Smash.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.Smash, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                // Fixed sum, with no process or active timing attached.
                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 与ダメージ
            else if (this.m_SkillEffectID == "dmg_qty_52")
            {
                // dmg_qty_52 and dmg_qty_53 use the same code as dmg_qty_3: AllDamageDealt with a
                // fixed sum.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 与ＨＰ回復
            else if (this.m_SkillEffectID == "dmg_qty_53")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageDealt, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 被ダメージ
            else if (this.m_SkillEffectID == "dmg_qty_54")
            {
                // dmg_qty_54 and dmg_qty_55 use the same code as dmg_qty_13: AllDamageTaken with a
                // fixed sum.
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

            // 被ＨＰ回復
            else if (this.m_SkillEffectID == "dmg_qty_55")
            {
                temp = i_AddFunc(this, i_Prov, i_DelStatusEffects, CStatusEffect.CountUpTiming.AllDamageTaken, i_AddParam, i_LotOccRelationalEffect);
				o_NewStatusEffect = temp;
				if (temp.m_AddResult != AddResult.Success)
				{
					return temp.m_AddResult;
				}

                temp.SetValue(m_EffectValue + m_EffectPercent);
            }

			// Reached by every successful branch and by unmatched IDs alike, so a passive skill
			// records i_TargetUnit even when no status was created. The `is` test is false when
			// m_SkillParam is null.
			if (this.m_SkillParam is CPassiveSkillParam)
			{
				this.m_EffectiveTarget.Add(i_TargetUnit);
			}
            // Reassigns the value each branch already stored. It is the new status after a
            // successful match and null when no ID matched.
            o_NewStatusEffect = temp;
            //===== コード記入 ここまで =====//

            return AddResult.Success;
		}
	}
}
