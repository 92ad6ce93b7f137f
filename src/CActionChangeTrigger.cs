/*
 * Decides whether a condition record from DQuestBattleEnemyActChange currently holds in battle.
 * The public IsChangePattern looks the record up by ID and copies its first content entry into a
 * ChangeTrigger. It then turns the target string into a list of units and an And/Or operator, and
 * passes both to the private overload. That overload dispatches on the trigger type, reads unit
 * parameters, the CBattle and CUnitManager singletons and the CBattleHistory singleton, and
 * combines the per-unit results with the operator. GetValue turns the record's value text into the
 * comparison operand: a raw ID string, an integer, or a percentage of a maximum the caller passes
 * in.
 */
using Galvarex.MD;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Stateless helper: every member is static and reads live battle state at call time, so the same
/// ID can give different answers from one call to the next.
/// </summary>
public class CActionChangeTrigger
{
  /// <summary>
  /// How per-unit results combine in the private IsChangePattern. And stops with false at the first
  /// non-null unit that fails, and Or stops with true at the first that passes. When no unit
  /// decides the result, And ends true and Or ends false.
  /// </summary>
  private enum LogicalOperator
  {
    And,
    Or
  }

  /// <summary>
  /// Holds the strings of one condition entry. Every dispatch in this class is an exact string
  /// comparison against these fields, so text that matches no branch falls to the default returns.
  /// </summary>
  private struct ChangeTrigger
  {
    /// <summary>
    /// Chooses which units are checked and whether they combine with And or Or.
    /// </summary>
    public string m_Target;

    /// <summary>
    /// Chooses which check the private IsChangePattern runs.
    /// </summary>
    public string m_Type;

    /// <summary>
    /// Chooses how GetValue reads m_Value: "percentage", "integer" or "id".
    /// </summary>
    public string m_ValueType;

    /// <summary>
    /// Raw operand text, parsed by GetValue according to m_ValueType.
    /// </summary>
    public string m_Value;

    /// <summary>
    /// Key handed to CCompare.GetCompare to pick the comparison delegate, called as compare(actual,
    /// threshold).
    /// </summary>
    public string m_Range;

    public string m_Situation;
  }

  /// <summary>
  /// Resolves the target into a unit list and an operator, then delegates to the private overload.
  /// i_SelfUnit is used only by the "self" target. i_BtlLog is passed through and is read only by
  /// the "atk_rpl" type.
  /// </summary>
  public static bool IsChangePattern(string i_ChangeID, Galvarex.Unit.AbstractUnit i_SelfUnit, Galvarex.Battle.CBattleHistory.LogAct i_BtlLog = null)
  {
    // A missing change ID means no condition, so the pattern always counts as matched.
    if (string.IsNullOrEmpty(i_ChangeID))
    {
      return true;
    }
    // Only element 0 of m_Contents is read, so any further entries in the record play no part
    // here.
    DQuestBattleEnemyActChangeData data = DQuestBattleEnemyActChange.GetData(i_ChangeID);
    ChangeTrigger cngTrg = new ChangeTrigger
    {
      m_Target = data.m_Contents[0].m_sTraget,
      m_Type = data.m_Contents[0].m_sType,
      m_ValueType = data.m_Contents[0].m_sDataType,
      m_Value = data.m_Contents[0].m_sValue,
      m_Range = data.m_Contents[0].m_sRange
    };
    // Wraps the calling unit in a one-element list. With And and a single unit, the result is
    // simply whether that unit passes the check.
    if (cngTrg.m_Target == "self")
    {
      List<Galvarex.Unit.AbstractUnit> list = new List<Galvarex.Unit.AbstractUnit>();
      list.Add(i_SelfUnit);
      return IsChangePattern(cngTrg, list, LogicalOperator.And, i_BtlLog);
    }
    // GetTmpFrontUnit returns a List of CAllyUnit. It is accepted where IReadOnlyList of
    // AbstractUnit is expected because IReadOnlyList is covariant.
    if (cngTrg.m_Target == "front_character")
    {
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit(), LogicalOperator.And, i_BtlLog);
    }
    // Same front allies as above, but one passing unit is enough.
    if (cngTrg.m_Target == "any_front_character")
    {
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit(), LogicalOperator.Or, i_BtlLog);
    }
    // Back allies are the entries of m_AllyUnits that are CAllyUnit and not in the temporary front
    // list. Entries of any other type, or null, are left out rather than counted as back.
    if (cngTrg.m_Target == "back_character")
    {
      List<Galvarex.Unit.AbstractUnit> list2 = new List<Galvarex.Unit.AbstractUnit>();
      List<Galvarex.Unit.CAllyUnit> list3 = Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit();
      foreach (Galvarex.Unit.AbstractUnit allyUnit in Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits)
      {
        Galvarex.Unit.CAllyUnit cAllyUnit = allyUnit as Galvarex.Unit.CAllyUnit;
        // GetTmpFrontUnit is called again for every ally here, so the membership test uses
        // whatever that call returns at each step.
        if (cAllyUnit != null && !Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit().Contains(cAllyUnit))
        {
          list2.Add(allyUnit);
        }
      }
      // Every back ally must pass. If there are no back allies, the list is empty and the And
      // result is true.
      return IsChangePattern(cngTrg, list2, LogicalOperator.And, i_BtlLog);
    }
    if (cngTrg.m_Target == "any_back_character")
    {
      List<Galvarex.Unit.AbstractUnit> list4 = new List<Galvarex.Unit.AbstractUnit>();
      List<Galvarex.Unit.CAllyUnit> list5 = Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit();
      foreach (Galvarex.Unit.AbstractUnit allyUnit2 in Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits)
      {
        Galvarex.Unit.CAllyUnit cAllyUnit2 = allyUnit2 as Galvarex.Unit.CAllyUnit;
        if (cAllyUnit2 != null && !Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit().Contains(cAllyUnit2))
        {
          list4.Add(allyUnit2);
        }
      }
      // Same back-ally list as the "back_character" target, combined with Or. An empty list gives
      // false.
      return IsChangePattern(cngTrg, list4, LogicalOperator.Or, i_BtlLog);
    }
    if (cngTrg.m_Target == "all_character")
    {
      // m_AllyUnits is passed as-is, front and back together.
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits, LogicalOperator.And, i_BtlLog);
    }
    if (cngTrg.m_Target == "any_party_character")
    {
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits, LogicalOperator.Or, i_BtlLog);
    }
    if (cngTrg.m_Target == "all_enemy")
    {
      // Only m_FrontEnemyUnits is used, so enemies counted by GetBackEnemyNum are not checked by
      // the enemy targets.
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits, LogicalOperator.And, i_BtlLog);
    }
    if (cngTrg.m_Target == "any_enemy")
    {
      return IsChangePattern(cngTrg, Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits, LogicalOperator.Or, i_BtlLog);
    }
    if (cngTrg.m_Target == "all_character_and_enemy")
    {
      // Allies come first, then front enemies. Order matters only for which unit ends an And or Or
      // check early.
      List<Galvarex.Unit.AbstractUnit> list6 = new List<Galvarex.Unit.AbstractUnit>();
      list6.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits);
      list6.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);
      return IsChangePattern(cngTrg, list6, LogicalOperator.And, i_BtlLog);
    }
    if (cngTrg.m_Target == "any_character_and_enemy")
    {
      List<Galvarex.Unit.AbstractUnit> list7 = new List<Galvarex.Unit.AbstractUnit>();
      list7.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits);
      list7.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);
      return IsChangePattern(cngTrg, list7, LogicalOperator.Or, i_BtlLog);
    }
    if (cngTrg.m_Target == "front_character_and_enemy")
    {
      // Front allies plus front enemies, all of which must pass.
      List<Galvarex.Unit.AbstractUnit> list8 = new List<Galvarex.Unit.AbstractUnit>();
      list8.AddRange(Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit());
      list8.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);
      return IsChangePattern(cngTrg, list8, LogicalOperator.And, i_BtlLog);
    }
    if (cngTrg.m_Target == "back_character_and_enemy")
    {
      // Builds the back-ally list as in "back_character", then appends front enemies, and requires
      // all of them to pass.
      List<Galvarex.Unit.AbstractUnit> list9 = new List<Galvarex.Unit.AbstractUnit>();
      List<Galvarex.Unit.CAllyUnit> list10 = Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit();
      foreach (Galvarex.Unit.AbstractUnit allyUnit3 in Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits)
      {
        Galvarex.Unit.CAllyUnit cAllyUnit3 = allyUnit3 as Galvarex.Unit.CAllyUnit;
        if (cAllyUnit3 != null && !Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit().Contains(cAllyUnit3))
        {
          list9.Add(allyUnit3);
        }
      }
      list9.AddRange(Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);
      return IsChangePattern(cngTrg, list9, LogicalOperator.And, i_BtlLog);
    }
    // Targets "field" and "battle" both end at the final return false without running any check.
    if (cngTrg.m_Target == "field")
    {
      if (cngTrg.m_Type == "field_condition")
      {
      }
    }
    else
    {
      if (cngTrg.m_Target != "battle")
      {
        // An empty target gives an empty unit list. Unit-independent types such as "progress_turn"
        // or "battle_start" still work. A per-unit type under And returns true, because no unit
        // can fail.
        if (cngTrg.m_Target == "")
        {
          return IsChangePattern(cngTrg, System.Array.Empty<Galvarex.Unit.AbstractUnit>(), LogicalOperator.And, i_BtlLog);
        }
        // Any target string not listed above makes the condition fail.
        return false;
      }
    }
    return false;
  }

  /// <summary>
  /// Runs the check named by i_Trigger.m_Type over i_Units. Most types loop over the units, skip
  /// null entries and let each unit's result end the call early according to i_LogicOp. The shared
  /// tail at the end supplies the result when no unit decided it. Some types ignore i_Units and
  /// return straight from battle state.
  /// </summary>
  private static bool IsChangePattern(ChangeTrigger i_Trigger, IReadOnlyList<Galvarex.Unit.AbstractUnit> i_Units, LogicalOperator i_LogicOp, Galvarex.Battle.CBattleHistory.LogAct i_BtlLog)
  {
    string type = i_Trigger.m_Type;
    // HP check. The threshold comes from GetValue with GetHpMax as the percentage base, so each
    // unit is measured against its own maximum.
    if (type == "hp_remaining_cs")
    {
      foreach (Galvarex.Unit.AbstractUnit i_Unit in i_Units)
      {
        if (i_Unit == null)
          continue;
        
        // Example: m_ValueType "percentage", m_Value "30" and HpMax 2000 give a threshold of 600,
        // and the unit's m_Hp is compared with 600 by the delegate for m_Range. With "integer",
        // the parsed number is used and HpMax is ignored.
        if (Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(i_Unit.m_Param.m_Hp, (long)GetValue(i_Trigger, i_Unit.m_Param.GetHpMax())))
        {
          // On a pass, Or returns true at once while And moves on to the next unit. Together with
          // the failure line below, this is the pattern repeated in every per-unit branch.
          if (i_LogicOp != LogicalOperator.Or)
            continue;
          return true;
        }
        // On a failure, And returns false at once while Or moves on. Example with And over units
        // passing, failing, passing: the call returns false at the second unit.
        if (i_LogicOp == LogicalOperator.And)
          return false;
      }
    }
    else
    {
      if (type == "rem_enemies")
      {
        // Remaining enemies are front enemies plus the back count. Example: 2 front and 1 back
        // give 3. If GetAllEnemyNum is 10 and the value is 50 percent, the threshold is 5 and the
        // comparison is compare(3, 5).
        int num = Galvarex.Unit.CUnitManager.m_Instance.m_FrontEnemyUnits.Count + Galvarex.Unit.CUnitManager.m_Instance.GetBackEnemyNum();
        long i_Value = (long)GetValue(i_Trigger, Galvarex.Unit.CUnitManager.m_Instance.GetAllEnemyNum());
        return Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(num, i_Value);
      }
      if (type == "progress_wave")
      {
        // No maximum is passed, so GetValue's i_Max stays 0. A "percentage" value here always
        // yields 0, and "integer" is the value type that gives a usable wave threshold.
        long i_Value2 = (long)GetValue(i_Trigger);
        return Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(Galvarex.Battle.CBattle.m_Instance.m_WaveNow, i_Value2);
      }
      if (type == "progress_turn")
      {
        long i_Value3 = (long)GetValue(i_Trigger);
        // Compared against m_Turn, with the same value-type rule as the wave check.
        return Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(Galvarex.Battle.CBattle.m_Instance.m_Turn, i_Value3);
      }
      if (type == "toxic_lost_eff")
      {
        // The status effect ID is read with as string. If m_ValueType is not "id", GetValue
        // returns a boxed long and this yields null, which is then passed on to the history query.
        string i_StatusEffID2 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit2 in i_Units)
        {
          if (i_Unit2 == null)
            continue;
          
          // Asks the history, under AccessType.ActionPattern, whether this unit lost the given
          // status effect. The fold then works as in the HP branch.
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsLostStatusEffect(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit2, i_StatusEffID2))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "add_eff")
      {
        string i_StatusEffID = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit3 in i_Units)
        {
          if (i_Unit3 == null)
            continue;
          
          // Same fold as the lost-effect check, but asks whether the effect was newly applied.
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsNewStatusEffect(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit3, i_StatusEffID))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "no_eff")
      {
        string i_StatusEffID3 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit4 in i_Units)
        {
          if (i_Unit4 == null)
            continue;
          
          // Negated presence test: a unit passes when its m_StatusEffectMgr does not hold the
          // effect. Under And, every checked unit must lack it.
          if (!i_Unit4.m_StatusEffectMgr.IsExist(i_StatusEffID3))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "on_eff")
      {
        string i_StatusEffID4 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit5 in i_Units)
        {
          if (i_Unit5 == null)
            continue;
          
          // Passes when the unit currently holds the effect. This differs from "add_eff", which
          // asks the history whether the effect was newly applied.
          if (i_Unit5.m_StatusEffectMgr.IsExist(i_StatusEffID4))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_puls_lost_eff")
      {
        string i_StatusEffID5 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit6 in i_Units)
        {
          if (i_Unit6 == null)
            continue;
          
          // Same shape as "toxic_lost_eff", using IsLostStatusEffectBuff instead of
          // IsLostStatusEffect.
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsLostStatusEffectBuff(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit6, i_StatusEffID5))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_puls_add_eff")
      {
        string i_StatusEffID6 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit7 in i_Units)
        {
          if (i_Unit7 == null)
            continue;
          
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsNewStatusEffectBuff(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit7, i_StatusEffID6))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_puls_no_eff")
      {
        string i_StatusEffID7 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit8 in i_Units)
        {
          if (i_Unit8 == null)
            continue;
          
          // The second IsExist argument "rfc" is passed through unchanged. A unit passes when
          // IsExist with that argument reports false.
          if (!i_Unit8.m_StatusEffectMgr.IsExist(i_StatusEffID7, "rfc"))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_puls_on_eff")
      {
        string i_StatusEffID8 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit9 in i_Units)
        {
          if (i_Unit9 == null)
            continue;
              
          // Positive form of the check above, with the same "rfc" argument.
          if (i_Unit9.m_StatusEffectMgr.IsExist(i_StatusEffID8, "rfc"))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_minus_lost_eff")
      {
        string i_StatusEffID9 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit10 in i_Units)
        {
          if (i_Unit10 == null)
            continue;
          
          // Same shape as the buff lost check, using IsLostStatusEffectDebuff.
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsLostStatusEffectDebuff(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit10, i_StatusEffID9))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_minus_add_eff")
      {
        string i_StatusEffID10 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit11 in i_Units)
        {
          if (i_Unit11 == null)
            continue;
              
          if (Galvarex.Battle.CBattleHistory.m_Instance.IsNewStatusEffectDebuff(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit11, i_StatusEffID10))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_minus_no_eff")
      {
        string i_StatusEffID11 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit12 in i_Units)
        {
          if (i_Unit12 == null)
            continue;
          
          // Like "eff_puls_no_eff", but the second IsExist argument is "wea".
          if (!i_Unit12.m_StatusEffectMgr.IsExist(i_StatusEffID11, "wea"))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "eff_minus_on_eff")
      {
        string i_StatusEffID12 = GetValue(i_Trigger) as string;
        foreach (Galvarex.Unit.AbstractUnit i_Unit13 in i_Units)
        {
          if (i_Unit13 == null)
            continue;
          
          // Positive presence test with the "wea" argument.
          if (i_Unit13.m_StatusEffectMgr.IsExist(i_StatusEffID12, "wea"))
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "damage_od")
      {
        // The threshold and the compare delegate are fetched once, before the loop, because
        // neither depends on the unit.
        long i_Value4 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit14 in i_Units)
        {
          if (i_Unit14 == null)
            continue;
          
          // Fetches the list of damage values recorded for this unit under
          // AccessType.ActionPattern.
          List<long> dealtDamage = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit14);
          // A unit with no recorded entries ends the whole check with false under both operators.
          // Under Or, a later unit that would pass is never reached. Example: Or over units with
          // no entries and then a passing entry returns false.
          if (dealtDamage == null || dealtDamage.Count == 0)
            return false;
          bool flag = false;
          // A unit passes when any one of its recorded entries satisfies the comparison. The loop
          // stops at the first hit.
          foreach (long i_Value11 in dealtDamage)
          {
            if (compare(i_Value11, i_Value4))
            {
              flag = true;
              break;
            }
          }
          if (flag)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "damage_sd")
      {
        long i_Value5 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare2 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit15 in i_Units)
        {
          if (i_Unit15 == null)
            continue;
          
          // Same procedure as "damage_od", but over the list returned by GetSumDealtDamage.
          List<long> sumDealtDamage = Galvarex.Battle.CBattleHistory.m_Instance.GetSumDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit15);
          if (sumDealtDamage == null || sumDealtDamage.Count == 0)
            return false;
          bool flag2 = false;
          foreach (long i_Value12 in sumDealtDamage)
          {
            if (compare2(i_Value12, i_Value5))
            {
              flag2 = true;
              break;
            }
          }
          if (flag2)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "take_damage_od")
      {
        long i_Value6 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare3 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit16 in i_Units)
        {
          if (i_Unit16 == null)
            continue;
          
          // Mirrors "damage_od" using taken damage: GetTakenDamage replaces GetDealtDamage, and
          // the early false on an empty list still applies.
          List<long> takenDamage = Galvarex.Battle.CBattleHistory.m_Instance.GetTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit16);
          if (takenDamage == null || takenDamage.Count == 0)
            return false;
          bool flag3 = false;
          foreach (long i_Value13 in takenDamage)
          {
            if (compare3(i_Value13, i_Value6))
            {
              flag3 = true;
              break;
            }
          }
          if (flag3)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "take_damage_sd")
      {
        long i_Value7 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare4 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit17 in i_Units)
        {
          if (i_Unit17 == null)
            continue;
          
          // Taken-damage counterpart of "damage_sd", using GetSumTakenDamage.
          List<long> sumTakenDamage = Galvarex.Battle.CBattleHistory.m_Instance.GetSumTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit17);
          if (sumTakenDamage == null || sumTakenDamage.Count == 0)
            return false;
          bool flag4 = false;
          foreach (long i_Value14 in sumTakenDamage)
          {
            if (compare4(i_Value14, i_Value7))
            {
              flag4 = true;
              break;
            }
          }
          if (flag4)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "critical_activate")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit18 in i_Units)
        {
          if (i_Unit18 == null)
            continue;
          
          // The activate types only ask whether any critical entry exists. An empty or null list
          // counts as an ordinary failure for that unit, so Or goes on to the next unit instead of
          // returning false as the "_od" and "_sd" types do.
          List<long> dealtDamage2 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit18, i_OnlyCritical: true);
          if (dealtDamage2 != null && dealtDamage2.Count != 0)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "critical_od")
      {
        long i_Value8 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare5 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit19 in i_Units)
        {
          // Dealt-damage entries limited to criticals by i_OnlyCritical. Each entry is then
          // compared against the threshold as in "damage_od".
          List<long> dealtDamage3 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit19, i_OnlyCritical: true);
          if (dealtDamage3 == null || dealtDamage3.Count == 0)
            return false;
          bool flag5 = false;
          foreach (long i_Value15 in dealtDamage3)
          {
            if (compare5(i_Value15, i_Value8))
            {
              flag5 = true;
              break;
            }
          }
          if (flag5)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "critical_sd")
      {
        long i_Value9 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare6 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit20 in i_Units)
        {
          if (i_Unit20 == null)
            continue;
          
          // Summed dealt damage limited to criticals, with an early false when the list is empty.
          List<long> sumDealtDamage2 = Galvarex.Battle.CBattleHistory.m_Instance.GetSumDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit20, i_OnlyCritical: true);
          if (sumDealtDamage2 == null || sumDealtDamage2.Count == 0)
            return false;
          bool flag6 = false;
          foreach (long i_Value16 in sumDealtDamage2)
          {
            if (compare6(i_Value16, i_Value9))
            {
              flag6 = true;
              break;
            }
          }
          if (flag6)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "take_critical_activate")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit21 in i_Units)
        {
          if (i_Unit21 == null)
            continue;
          
          // Taken critical entries. A unit passes when at least one exists.
          List<long> takenDamage2 = Galvarex.Battle.CBattleHistory.m_Instance.GetTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit21, i_OnlyCritical: true);
          if (takenDamage2 != null && takenDamage2.Count != 0)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "take_critical_od")
      {
        long i_Value10 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare7 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit22 in i_Units)
        {
          if (i_Unit22 == null)
            continue;
          
          // Taken critical entries compared one by one against the threshold.
          List<long> takenDamage3 = Galvarex.Battle.CBattleHistory.m_Instance.GetTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit22, i_OnlyCritical: true);
          if (takenDamage3 == null || takenDamage3.Count == 0)
            return false;
          bool flag7 = false;
          foreach (long i_Value17 in takenDamage3)
          {
            if (compare7(i_Value17, i_Value10))
            {
              flag7 = true;
              break;
            }
          }
          if (flag7)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "take_critical_sd")
      {
        long i_Value11 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare8 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit23 in i_Units)
        {
          if (i_Unit23 == null)
            continue;
          
          // Summed taken critical damage, same procedure as "damage_sd".
          List<long> sumTakenDamage2 = Galvarex.Battle.CBattleHistory.m_Instance.GetSumTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit23, i_OnlyCritical: true);
          if (sumTakenDamage2 == null || sumTakenDamage2.Count == 0)
            return false;
          bool flag8 = false;
          foreach (long i_Value18 in sumTakenDamage2)
          {
            if (compare8(i_Value18, i_Value11))
            {
              flag8 = true;
              break;
            }
          }
          if (flag8)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "smash_activate")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit24 in i_Units)
        {
          if (i_Unit24 == null)
            continue;
          
          // The smash variants filter with i_OnlySmash instead of i_OnlyCritical. Otherwise they
          // follow the critical variants.
          List<long> dealtDamage4 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit24, i_OnlySmash: true);
          if (dealtDamage4 != null && dealtDamage4.Count != 0)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "smash_od")
      {
        long i_Value12 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare9 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit25 in i_Units)
        {
          if (i_Unit25 == null)
            continue;
          
          // Each smash-only dealt entry is compared against the threshold, and the unit passes on
          // the first match.
          List<long> dealtDamage5 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit25, i_OnlySmash: true);
          if (dealtDamage5 == null || dealtDamage5.Count == 0)
            return false;
          bool flag9 = false;
          foreach (long i_Value19 in dealtDamage5)
          {
            if (compare9(i_Value19, i_Value12))
            {
              flag9 = true;
              break;
            }
          }
          if (flag9)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_hit_activate")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit26 in i_Units)
        {
          if (i_Unit26 == null)
            continue;
          
          // The killer_hit variants read taken damage filtered by i_OnlyKiller.
          List<long> takenDamage4 = Galvarex.Battle.CBattleHistory.m_Instance.GetTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit26, i_OnlyKiller: true);
          if (takenDamage4 != null && takenDamage4.Count != 0)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_hit_od")
      {
        long i_Value13 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare10 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit27 in i_Units)
        {
          if (i_Unit27 == null)
            continue;
          
          // Killer-only taken entries. An empty list ends the check with false under both
          // operators.
          List<long> takenDamage5 = Galvarex.Battle.CBattleHistory.m_Instance.GetTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit27, i_OnlyKiller: true);
          if (takenDamage5 == null || takenDamage5.Count == 0)
            return false;
          bool flag10 = false;
          foreach (long i_Value20 in takenDamage5)
          {
            if (compare10(i_Value20, i_Value13))
            {
              flag10 = true;
              break;
            }
          }
          if (flag10)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_hit_sd")
      {
        long i_Value14 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare11 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit28 in i_Units)
        {
          if (i_Unit28 == null)
            continue;
          
          // Summed killer-only taken damage compared against the threshold.
          List<long> sumTakenDamage3 = Galvarex.Battle.CBattleHistory.m_Instance.GetSumTakenDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit28, i_OnlyKiller: true);
          if (sumTakenDamage3 == null || sumTakenDamage3.Count == 0)
            return false;
          bool flag11 = false;
          foreach (long i_Value21 in sumTakenDamage3)
          {
            if (compare11(i_Value21, i_Value14))
            {
              flag11 = true;
              break;
            }
          }
          if (flag11)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_atk_activate")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit29 in i_Units)
        {
          if (i_Unit29 == null)
            continue;
          
          // The killer_atk variants use dealt damage filtered by i_OnlyKiller, the dealt-side
          // counterpart of killer_hit.
          List<long> dealtDamage6 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit29, i_OnlyKiller: true);
          if (dealtDamage6 != null && dealtDamage6.Count != 0)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_atk_od")
      {
        long i_Value15 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare12 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit30 in i_Units)
        {
          if (i_Unit30 == null)
            continue;
          
          // Killer-only dealt entries compared one by one.
          List<long> dealtDamage7 = Galvarex.Battle.CBattleHistory.m_Instance.GetDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit30, i_OnlyKiller: true);
          if (dealtDamage7 == null || dealtDamage7.Count == 0)
            return false;
          bool flag12 = false;
          foreach (long i_Value22 in dealtDamage7)
          {
            if (compare12(i_Value22, i_Value15))
            {
              flag12 = true;
              break;
            }
          }
          if (flag12)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (i_Trigger.m_Type == "killer_atk_sd")
      {
        long i_Value16 = (long)GetValue(i_Trigger);
        Galvarex.Game.CCompare.Compare compare13 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
        foreach (Galvarex.Unit.AbstractUnit i_Unit31 in i_Units)
        {
          if (i_Unit31 == null)
            continue;
          
          // Summed killer-only dealt damage compared against the threshold.
          List<long> sumDealtDamage3 = Galvarex.Battle.CBattleHistory.m_Instance.GetSumDealtDamage(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit31, i_OnlyKiller: true);
          if (sumDealtDamage3 == null || sumDealtDamage3.Count == 0)
            return false;
          bool flag13 = false;
          foreach (long i_Value23 in sumDealtDamage3)
          {
            if (compare13(i_Value23, i_Value16))
            {
              flag13 = true;
              break;
            }
          }
          if (flag13)
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else if (type == "death")
      {
        foreach (Galvarex.Unit.AbstractUnit i_Unit32 in i_Units)
        {
          if (i_Unit32 == null)
            continue;
          
          // A unit passes when m_Param.IsDead() reports true. No value or range is read.
          if (i_Unit32.m_Param.IsDead())
          {
            if (i_LogicOp != LogicalOperator.Or)
              continue;
            return true;
          }
          if (i_LogicOp == LogicalOperator.And)
            return false;
        }
      }
      else
      {
        if (type == "sp")
        {
          // Counts units that have at least one reserved special skill whose m_LimitBreak is above
          // 1 and also satisfies the comparison. Values of 0 or 1 never count, whatever the range.
          long i_Value17 = (long)GetValue(i_Trigger);
          Galvarex.Game.CCompare.Compare compare14 = Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range);
          int num2 = 0;
          foreach (Galvarex.Unit.AbstractUnit i_Unit33 in i_Units)
          {
            if (i_Unit33 == null)
              continue;
            
            foreach (Galvarex.Battle.CSpecialSkill reserveCmd in i_Unit33.m_ReserveCmds)
            {
              // The break stops after the first qualifying command, so each unit adds at most 1 to
              // num2.
              if (reserveCmd != null && reserveCmd.m_LimitBreak > 1 && compare14(reserveCmd.m_LimitBreak, i_Value17))
              {
                num2++;
                break;
              }
            }
          }
          // This branch returns its own result instead of using the shared tail. Or needs a count
          // above 0.
          if (i_LogicOp == LogicalOperator.Or && num2 > 0)
            return true;
          // And compares num2 with i_Units.Count, the full list length including null entries.
          // Example: 3 units where 2 qualify gives 2 against 3, so the result is false.
          if (i_LogicOp == LogicalOperator.And && num2 == i_Units.Count)
            return true;
          return false;
        }
        if (type == "sp_remaining")
        {
          {
            foreach (Galvarex.Unit.AbstractUnit i_Unit34 in i_Units)
            {
              if (i_Unit34 == null)
                continue;
              
              // Only units whose parameters are CAllyParam can be checked here. Any other
              // parameter type ends the check with false under both operators.
              if (!(i_Unit34.m_Param is Galvarex.Unit.CAllyParam cAllyParam))
              {
                return false;
              }
              // The percentage base is the unit's m_SpMax. Example: 50 percent of an m_SpMax of 8
              // gives a threshold of 4, compared against m_Sp.
              long i_Value18 = (long)GetValue(i_Trigger, cAllyParam.m_SpMax);
              if (Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(cAllyParam.m_Sp, i_Value18))
              {
                if (i_LogicOp != LogicalOperator.Or)
                  continue;
                return true;
              }
              if (i_LogicOp == LogicalOperator.And)
                return false;
            }
          }
        }
        else
        {
          if (type == "instant_death")
          {
            foreach (Galvarex.Unit.AbstractUnit i_Unit35 in i_Units)
            {
              if (i_Unit35 == null)
                continue;
              
              // Asks the history whether this unit died instantly under AccessType.ActionPattern,
              // then folds as usual.
              if (Galvarex.Battle.CBattleHistory.m_Instance.IsInstantDeath(Galvarex.Battle.CBattleHistory.AccessType.ActionPattern, i_Unit35))
              {
                if (i_LogicOp != LogicalOperator.Or)
                  continue;
                return true;
              }
              if (i_LogicOp == LogicalOperator.And)
                return false;
            }
          }
          else
          {
            if (type == "resuscitation")
            {
              // Ignores the units: this gives true under And and false under Or.
              return i_LogicOp != LogicalOperator.Or;
            }
            if (type == "battle_start")
            {
              // Returns the history's battle-start flag directly, whatever the units or operator.
              return Galvarex.Battle.CBattleHistory.m_Instance.m_bBtlStartJustNow;
            }
            if (type == "wave_start")
            {
              // Returns the wave-start flag directly, as the battle-start check does.
              return Galvarex.Battle.CBattleHistory.m_Instance.m_bWaveStartJustNow;
            }
            if (type == "front_pos")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit36 in i_Units)
              {
                // No null skip here. A null entry or a unit that is not a CAllyUnit fails the
                // pattern match and ends the check with false under both operators.
                if (!(i_Unit36 is Galvarex.Unit.CAllyUnit item))
                {
                  return false;
                }
                // A unit passes when it appears in the temporary front list.
                if (Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit().Contains(item))
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "back_pos")
            {
              // Builds the back-ally list first. It holds the non-null entries of m_AllyUnits that
              // are not in the temporary front list, and is built once so each unit below is just
              // a lookup.
              List<Galvarex.Unit.AbstractUnit> list = new List<Galvarex.Unit.AbstractUnit>();
              List<Galvarex.Unit.CAllyUnit> list2 = Galvarex.Unit.CUnitManager.m_Instance.GetTmpFrontUnit();
              foreach (Galvarex.Unit.AbstractUnit allyUnit in Galvarex.Unit.CUnitManager.m_Instance.m_AllyUnits)
              {
                if (allyUnit != null && !list2.Contains(allyUnit as Galvarex.Unit.CAllyUnit))
                {
                  list.Add(allyUnit);
                }
              }
              foreach (Galvarex.Unit.AbstractUnit i_Unit37 in i_Units)
              {
                // As with "front_pos", an entry that is not a CAllyUnit, including null, returns
                // false at once.
                if (!(i_Unit37 is Galvarex.Unit.CAllyUnit cAllyUnit))
                {
                  return false;
                }
                if (list.Contains(cAllyUnit))
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "gauge_break")
            {
              // The foreach loop variable is typed CEnemyUnit, so each element is cast to that
              // type. This type expects i_Units to hold enemy units. A null passes the cast and is
              // skipped below.
              foreach (Galvarex.Unit.CEnemyUnit i_Unit38 in i_Units)
              {
                if (i_Unit38 == null)
                  continue;
                
                // An enemy unit whose parameters are not CEnemyParam ends the check with false.
                if (!(i_Unit38.m_Param is Galvarex.Unit.CEnemyParam))
                {
                  return false;
                }
                // A unit passes when it is listed in CUnitManager's m_BreakUnits.
                if (Galvarex.Unit.CUnitManager.m_Instance.m_BreakUnits.Contains(i_Unit38))
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "atk_rpl")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit39 in i_Units)
              {
                if (i_Unit39 == null)
                  continue;
                
                // Reads i_BtlLog, so this type needs the caller to pass a log. A unit with no
                // entry in m_Hits ends the check with false.
                if (!i_BtlLog.m_Hits.ContainsKey(i_Unit39))
                {
                  return false;
                }
                // A unit passes when none of its recorded hits has m_Dead set. Example: hits with
                // m_Dead false, false give a count of 0, so the unit passes.
                if (i_BtlLog.m_Hits[i_Unit39].Where(x => x.m_Dead).Count() == 0)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "enemy_ss_cnt_up")
            {
              // Counts non-null units with CEnemyParam whose m_PreCT is below the current
              // GetCoolTime(). Units with other parameter types never add to the count.
              int value = 0;
              foreach (Galvarex.Unit.AbstractUnit i_Unit40 in i_Units)
              {
                if (i_Unit40 == null)
                  continue;
                
                if (i_Unit40.m_Param is Galvarex.Unit.CEnemyParam cEnemyParam && cEnemyParam.m_SpecialSkill.m_PreCT < cEnemyParam.m_SpecialSkill.GetCoolTime())
                  value++;
              }
              // Both operators need every non-null unit to qualify. Or returns true here, and And
              // reaches the shared tail and returns true. If any unit fails, Or reaches the tail's
              // false and And returns false here. With no non-null units, both counts are 0 and
              // the result is true.
              if (value == i_Units.Where(x => x != null).Count())
              {
                if (i_LogicOp == LogicalOperator.Or)
                  return true;
              }
              else if (i_LogicOp == LogicalOperator.And)
                return false;
            }
            else if (type == "enemy_ss_cnt_down")
            {
              int num3 = 0;
              foreach (Galvarex.Unit.AbstractUnit i_Unit41 in i_Units)
              {
                if (i_Unit41 == null)
                  continue;
                
                if (i_Unit41.m_Param is Galvarex.Unit.CEnemyParam cEnemyParam2)
                {
                  int preCT = cEnemyParam2.m_SpecialSkill.m_PreCT;
                  // Mirror of the check above: counts units whose m_PreCT is above the current
                  // cool time, with the same all-must-qualify rule.
                  if (preCT > cEnemyParam2.m_SpecialSkill.GetCoolTime())
                    num3++;
                }
              }
              if (num3 == i_Units.Where(x => x != null).Count())
              {
                if (i_LogicOp == LogicalOperator.Or)
                  return true;
              }
              else if (i_LogicOp == LogicalOperator.And)
                return false;
            }
            else if (type == "enemy_ss_cnt")
            {
              int num4 = 0;
              foreach (Galvarex.Unit.AbstractUnit i_Unit42 in i_Units)
              {
                if (i_Unit42 == null)
                  continue;
                
                if (i_Unit42.m_Param is Galvarex.Unit.CEnemyParam cEnemyParam3)
                {
                  // The percentage base is GetCoolTimeMax. Example: 50 percent of a maximum of 4
                  // gives 2, compared against the current GetCoolTime().
                  long i_Value19 = (long)GetValue(i_Trigger, cEnemyParam3.m_SpecialSkill.GetCoolTimeMax());
                  if (Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(cEnemyParam3.m_SpecialSkill.GetCoolTime(), i_Value19))
                    num4++;
                }
              }
              // Same all-must-qualify rule as "enemy_ss_cnt_up", whichever operator is given.
              if (num4 == i_Units.Where(x => x != null).Count())
              {
                if (i_LogicOp == LogicalOperator.Or)
                  return true;
              }
              else if (i_LogicOp == LogicalOperator.And)
                return false;
            }
            else if (type == "act_cnt")
            {
              long i_Value20 = (long)GetValue(i_Trigger);
              foreach (Galvarex.Unit.AbstractUnit i_Unit43 in i_Units)
              {
                if (i_Unit43 == null)
                  continue;
                
                // Compares each unit's m_WaveActNum with the threshold. As with the wave check, no
                // maximum is passed, so a "percentage" value yields 0.
                if (Galvarex.Game.CCompare.GetCompare(i_Trigger.m_Range)(i_Unit43.m_Param.m_WaveActNum, i_Value20))
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "kind_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit44 in i_Units)
              {
                if (i_Unit44 == null)
                  continue;
                
                // The explicit string cast needs m_ValueType "id". Any other value type makes
                // GetValue return a boxed long, and this cast throws InvalidCastException.
                string text3 = (string)GetValue(i_Trigger);
                // Exact ordinal string equality. A null m_KindID matches only when the value is
                // also null.
                if (i_Unit44.m_Param.m_KindID == text3)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "type_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit45 in i_Units)
              {
                if (i_Unit45 == null)
                  continue;
                
                // Same rule as "kind_id", applied to m_TypeID.
                string text4 = (string)GetValue(i_Trigger);
                if (i_Unit45.m_Param.m_TypeID == text4)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "sex_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit46 in i_Units)
              {
                if (i_Unit46 == null)
                  continue;
                
                // Same rule as "kind_id", applied to m_SexID.
                string text5 = (string)GetValue(i_Trigger);
                if (i_Unit46.m_Param.m_SexID == text5)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "pec_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit47 in i_Units)
              {
                if (i_Unit47 == null)
                  continue;
                
                string value2 = (string)GetValue(i_Trigger);
                bool flag = false;
                // A null m_PeculiarID is treated as an empty sequence, so the unit simply fails.
                // The loop keeps running after a match, but the flag stays true.
                foreach (string item2 in i_Unit47.m_Param.m_PeculiarID ?? Enumerable.Empty<string>())
                {
                  if (item2 == value2)
                  {
                    flag = true;
                  }
                }
                if (flag)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "align_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit48 in i_Units)
              {
                if (i_Unit48 == null)
                  continue;
                
                string text6 = (string)GetValue(i_Trigger);
                bool flag2 = false;
                foreach (Galvarex.Unit.CCommonParam.Alignment item3 in i_Unit48.m_Param.m_AlignmentID ?? Enumerable.Empty<Galvarex.Unit.CCommonParam.Alignment>())
                {
                  // An alignment entry matches when either its main or its sub ID equals the
                  // value. One matching entry is enough for the unit to pass.
                  if (item3.m_MainID == text6 || item3.m_SubID == text6)
                  {
                    flag2 = true;
                  }
                }
                if (flag2)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "role_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit49 in i_Units)
              {
                if (i_Unit49 == null)
                  continue;
                
                string value3 = (string)GetValue(i_Trigger);
                bool flag3 = false;
                // Same membership test as "pec_id", over m_RoleID.
                foreach (string item4 in i_Unit49.m_Param.m_RoleID ?? Enumerable.Empty<string>())
                {
                  if (item4 == value3)
                  {
                    flag3 = true;
                  }
                }
                if (flag3)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else if (type == "opus_cat_id")
            {
              foreach (Galvarex.Unit.AbstractUnit i_Unit50 in i_Units)
              {
                if (i_Unit50 == null)
                  continue;
                
                string i_Value21 = (string)GetValue(i_Trigger);
                // Exact equality against m_OpusCategoryID.
                if (i_Unit50.m_Param.m_OpusCategoryID == i_Value21)
                {
                  if (i_LogicOp != LogicalOperator.Or)
                    continue;
                  return true;
                }
                if (i_LogicOp == LogicalOperator.And)
                  return false;
              }
            }
            else
            {
              // "field_cond" reaches the shared tail without checking any unit, so it gives true
              // under And and false under Or. Any type string not handled above returns false
              // here.
              if (!(type == "field_cond"))
              {
                return false;
              }
            }
          }
        }
      }
    }
    // Shared tail for the per-unit types, reached when no unit ended the loop early. Under Or no
    // unit passed, so the result is false. Under And no unit failed, including when the list was
    // empty or held only nulls.
    if (i_LogicOp == LogicalOperator.Or)
      return false;
    return true;
  }

  /// <summary>
  /// Converts m_Value according to m_ValueType. The result is a boxed long for "percentage",
  /// "integer" and failed parses, and the raw string for "id". Callers unbox with (long), cast with
  /// (string), or read with as string, so the value type in the data must match what the branch
  /// expects.
  /// </summary>
  private static object GetValue(ChangeTrigger i_Trigger, long i_Max = 0L)
  {
    if (i_Trigger.m_ValueType == "percentage")
    {
      long result = 0L;
      if (long.TryParse(i_Trigger.m_Value, out result))
      {
        // Truncates toward zero after scaling by i_Max. Example: "33" with i_Max 7 gives 2.31,
        // which becomes 2. With the default i_Max of 0, the result is always 0.
        return (long)((double)result * 0.01 * (double)i_Max);
      }
    }
    else if (i_Trigger.m_ValueType == "integer")
    {
      long result2 = 0L;
      if (long.TryParse(i_Trigger.m_Value, out result2))
      {
        // The parsed number is returned as-is, and i_Max is ignored.
        return result2;
      }
    }
    else if (i_Trigger.m_ValueType == "id")
    {
      // Returned without parsing, so the string reaches the ID comparisons unchanged, null
      // included.
      return i_Trigger.m_Value;
    }
    // Text that fails to parse, or an unknown value type, lands here and returns a boxed long 0.
    return 0L;
  }
}
