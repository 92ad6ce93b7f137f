/*
 * Holds shared definitions and small helpers for skill effects. A static table maps each key
 * status ID to six related IDs held in AddRelation, and enums describe how a status add is
 * requested and how it turns out. Two private GetValue overloads turn condition strings into
 * numbers or IDs according to their data type. IsLimitBreak checks an effect's required tier
 * against the skill's limit-break level. ReplaceParam rebuilds ranges from another effect scaled
 * by a rate, and HitCallback fires a stored callback at most once.
 */
using Galvarex;
using Galvarex.Battle;
using Galvarex.MD;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// スキル効果クラス.
	/// </summary>
	public partial class CSkillEffect
	{
		//! 上限突破の上限値
		public static readonly int	LimitBreakMax = 5;

		//! 状態異常付与関係
		public static readonly Dictionary<string,AddRelation>	m_AddRelation = new Dictionary<string, AddRelation>()
		{
			{ "abnml_1",	new AddRelation("abnml_2",	"abnml_3",	"abnml_4",		"abnml_5",	"abnml_6",	"abnml_7") },
			{ "abnml_8",	new AddRelation("abnml_9",	"abnml_10",	"abnml_11",		"abnml_12",	"abnml_13",	"abnml_14") },
			{ "abnml_15",	new AddRelation("abnml_16",	"abnml_17",	"abnml_18",		"abnml_19",	"abnml_20",	"abnml_21") },
			{ "abnml_22",	new AddRelation("abnml_23",	"abnml_24",	"abnml_25",		"abnml_26",	"abnml_27",	"abnml_28") },
			{ "abnml_29",	new AddRelation("abnml_30",	"abnml_31",	"abnml_32",		"abnml_33",	"abnml_34",	"abnml_35") },
			{ "abnml_36",	new AddRelation("abnml_37",	"abnml_38",	"abnml_39",		"abnml_40",	"abnml_41",	"abnml_42") },
			{ "abnml_43",	new AddRelation("abnml_44",	"abnml_45",	"abnml_46",		"abnml_47",	"abnml_48",	"abnml_49") },
			{ "abnml_50",	new AddRelation("abnml_51",	"abnml_52",	"abnml_53",		"abnml_54",	"abnml_55",	"abnml_56") },
			{ "abnml_57",	new AddRelation("abnml_58",	"abnml_59",	"abnml_60",		"abnml_61",	"abnml_62",	"abnml_63") },
			{ "abnml_64",	new AddRelation("abnml_65",	"abnml_66",	"abnml_67",		"abnml_68",	"abnml_69",	"abnml_70") },
			{ "abnml_78",	new AddRelation("abnml_79",	"abnml_80",	"abnml_81",		"abnml_82",	"abnml_83",	"abnml_84") },
			{ "abnml_85",	new AddRelation("abnml_86",	"abnml_87",	"abnml_88",		"abnml_89",	"abnml_90",	"abnml_91") },
			{ "abnml_92",	new AddRelation("abnml_93",	"abnml_94",	"abnml_95",		"abnml_96",	"abnml_97",	"abnml_98") },
			{ "abnml_99",	new AddRelation("abnml_100",	"abnml_101",	"abnml_102",		"abnml_103",	"abnml_104",	"abnml_105") },
			{ "abnml_106",	new AddRelation("abnml_107",	"abnml_108",	"abnml_109",		"abnml_110",	"abnml_111",	"abnml_112") },
			{ "abnml_113",	new AddRelation("abnml_114",	"abnml_115",	"abnml_116",		"abnml_117",	"abnml_118",	"abnml_119") },
			{ "abnml_120",	new AddRelation("abnml_121",	"abnml_122",	"abnml_123",		"abnml_124",	"abnml_125",	"abnml_126") },
			{ "abnml_127",	new AddRelation("abnml_128",	"abnml_129",	"abnml_130",		"abnml_131",	"abnml_132",	"abnml_133") },
			{ "abnml_134",	new AddRelation("abnml_135",	"abnml_136",	"abnml_137",		"abnml_138",	"abnml_139",	"abnml_140") },
			{ "abnml_141",	new AddRelation("abnml_142",	"abnml_143",	"abnml_144",		"abnml_145",	"abnml_146",	"abnml_147") },
			{ "abnml_148",	new AddRelation("abnml_149",	"abnml_150",	"abnml_151",		"abnml_152",	"abnml_153",	"abnml_154") },
			{ "abnml_155",	new AddRelation("abnml_156",	"abnml_157",	"abnml_158",		"abnml_159",	"abnml_160",	"abnml_161") },
			{ "abnml_162",	new AddRelation("abnml_163",	"abnml_164",	"abnml_165",		"abnml_166",	"abnml_167",	"abnml_168") },
		};

		/// <summary>
		/// 付加関係.
		/// </summary>
		public struct AddRelation
		{
			public string	m_RegistUpID;	// 抵抗上昇.
			public string	m_RegistDownID;	// 抵抗低減.
			public string	m_InvalidID;	// 無効化.
			public string	m_RepairID;		// 修復化.
			public string	m_AddUpID;		// 付加時上昇.
			public string	m_AddDownID;	// 付加時低減.

			/// <summary>
			/// The parameters are taken in the same order as the fields, and every row of
			/// m_AddRelation passes its six IDs in that order.
			/// </summary>
			public AddRelation(string i_RegistUpID, string i_RegistDownID, string i_InvalidID, string i_RepairID, string i_AddUpID, string i_AddDownID)
			{
				this.m_RegistUpID	= i_RegistUpID;
				this.m_RegistDownID	= i_RegistDownID;
				this.m_InvalidID	= i_InvalidID;
				this.m_RepairID		= i_RepairID;
				this.m_AddUpID		= i_AddUpID;
				this.m_AddDownID	= i_AddDownID;
			}
		}

		/// <summary>
		/// 付加パラメータ.
		/// </summary>
		public enum AddParam
		{
			/// <summary>
			/// Normal is value 0, so it is also default(AddParam).
			/// </summary>
			Normal,		// 通常.
			ForceGrant,	// 強制付与.
			ForceNg,	// 強制不可.
		}

		/// <summary>
		/// 付加結果.
		/// </summary>
		public enum AddResult
		{
			/// <summary>
			/// None is value 0, so a default or unassigned AddResult reads as None.
			/// </summary>
			None,
			Success,
			Miss,
			Resist,
			NoEffect,
			LbFailed,
			Delay,
		}

		/// <summary>
		/// ステータス付加デリゲート.
		/// </summary>
		public delegate CStatusEffect AddStatus(CSkillEffect i_Param, bool i_Prov, List<CStatusEffect> i_DelStatusEffects, CStatusEffect.CountUpTiming i_CountUpTiming, AddParam i_AddParam, bool i_LotOccRelationalEffect);
		
		//! 条件付きスキルカウント条件値.
		private struct TargetCondition
		{
			public string m_Target;
			public string m_Type;
			/// <summary>
			/// Read by GetValue, which recognizes only "percentage", "integer" and "id"; any other
			/// value, null included, yields 0L.
			/// </summary>
			public string m_DataType;
			/// <summary>
			/// For the numeric data types this is parsed as a long with TryParse, so text that
			/// fails to parse also falls through to 0L.
			/// </summary>
			public string m_Value;
			public string m_Range;
		}

		//! 条件付きエフェクト条件値.
		private struct TargetTriggerEffectCondition
		{
			public string m_Type;
			public int m_CountSum;
			public TargetTriggerEffectConditionTrigger[] m_Triggers;
		}
		/// <summary>
		/// One entry of TargetTriggerEffectCondition.m_Triggers. It has the same condition fields
		/// as TargetCondition plus m_Count, and its value is read by the first GetValue overload.
		/// </summary>
		private struct TargetTriggerEffectConditionTrigger
		{
			public int m_Count;
			public string m_Target;
			public string m_Type;
			public string m_DataType;
			public string m_Value;
			public string m_Range;
		}

		/// <summary>
		/// 条件付きエフェクト条件値の取得.
		/// </summary>
		/// <param name="i_Trigger">I trigger.</param>
		/// <param name="i_Max">I max.</param>
		private object GetValue(TargetTriggerEffectConditionTrigger i_Trigger, long i_Max = 0)
		{
			if( string.Compare(i_Trigger.m_DataType, "percentage") == 0 ){
				// Evaluates left to right as double and truncates toward zero when cast, so
				// fractions are dropped. For example, value "30" with i_Max 1000 gives 300. With
				// the default i_Max of 0 the result is always 0. long.Parse throws on text that is
				// not an integer.
				return (long)(long.Parse(i_Trigger.m_Value) * 0.01 * i_Max);
			}
			else if( string.Compare(i_Trigger.m_DataType, "integer") == 0 ){
				return long.Parse(i_Trigger.m_Value);
			}
			else if( string.Compare(i_Trigger.m_DataType, "id") == 0 ){
				return i_Trigger.m_Value;
			}
			// An unknown data type falls through to a boxed long 0. A caller casting the result to
			// string will fail on it.
			return 0L;
		}

		/// <summary>
		/// 条件付きスキルカウント条件値の取得.
		/// </summary>
		/// <param name="i_TargetCondition">I target condition.</param>
		/// <param name="i_Max">I max.</param>
		private object GetValue(TargetCondition i_TargetCondition, long i_Max = 0)
		{
			if( string.Compare(i_TargetCondition.m_DataType, "percentage") == 0 ){
				long num;
				// Unlike the trigger overload, this returns a boxed double, not a long. For
				// example, "25" with i_Max 400 boxes 100.0, while "integer" boxes a long.
				if( long.TryParse(i_TargetCondition.m_Value, out num ) == true )
					return num * 0.01*i_Max;
			} else if( string.Compare(i_TargetCondition.m_DataType, "integer") == 0 ){
				long num;
				if( long.TryParse(i_TargetCondition.m_Value, out num ) == true )
					return num;
			} else if( string.Compare(i_TargetCondition.m_DataType, "id") == 0 ){
				return i_TargetCondition.m_Value;
			}
			// Also reached when TryParse fails, so a malformed number reads the same as an unknown
			// data type.
			return 0L;
		}

		/// <summary>
		/// HP減少を伴うダメージ。
		/// </summary>
		public bool IsHpDamage()
		{
			// Uses exact, case-sensitive string equality on the ID. The set includes rcvr_15
			// alongside the dir_dmg IDs, and a null ID matches nothing.
			return (this.m_SkillEffectID == "dir_dmg_1"
				|| this.m_SkillEffectID == "dir_dmg_2"
				|| this.m_SkillEffectID == "dir_dmg_3"
				|| this.m_SkillEffectID == "dir_dmg_4"
				|| this.m_SkillEffectID == "dir_dmg_5"
				|| this.m_SkillEffectID == "dir_dmg_6"
				|| this.m_SkillEffectID == "rcvr_15"
				|| this.m_SkillEffectID == "dir_dmg_14"
				|| this.m_SkillEffectID == "dir_dmg_16"
				|| this.m_SkillEffectID == "dir_dmg_17" );
		}

		/// <summary>
		/// HP回復ダメージ.
		/// </summary>
		public bool IsHpHeal()
		{
			// Only this one ID counts as an HP heal.
			return ( this.m_SkillEffectID == "rcvr_1" );
		}

		/// <summary>
		/// ヒット数終了しているか?
		/// </summary>
		public bool	IsHitEnd()
		{
			// With m_HitMax at 0 or below, the effect counts as finished before any hit.
			return (this.m_HitNum>=this.m_HitMax);
		}

		/// <summary>
		/// リミットブレイク効果か?.
		/// </summary>
		public bool IsLimitBreak()
		{
			// Tiers LB_1 to LB_4 each need an exact level match; for example, an effect marked
			// LB_3 on a skill at level 4 returns false.
			if( this.m_LimitBreak == DSkillDefine.LB_1 &&
				this.m_SkillParam.m_LimitBreak != 1 )
			{
				return false;
			}
			if( this.m_LimitBreak == DSkillDefine.LB_2 &&
				this.m_SkillParam.m_LimitBreak != 2 )
			{
				return false;
			}
			if( this.m_LimitBreak == DSkillDefine.LB_3 &&
				this.m_SkillParam.m_LimitBreak != 3 )
			{
				return false;
			}
			if( this.m_LimitBreak == DSkillDefine.LB_4 &&
				this.m_SkillParam.m_LimitBreak != 4 )
			{
				return false;
			}
			// The top tier accepts any level of 5 or more, so level 6 still passes.
			if( this.m_LimitBreak == DSkillDefine.LB_5 &&
				this.m_SkillParam.m_LimitBreak < 5 )
			{
				return false;
			}
			// Any m_LimitBreak value that is none of the five tier constants is always treated as
			// applicable.
			return true;
		}
		
		/// <summary>
		/// パラメータ上書き.
		/// </summary>
		public void ReplaceParam( CSkillEffect i_Effect, float i_Rate )
		{
			// Target data and the limited and continuation ranges are copied as they are. Only the
			// value and percent ranges are scaled by i_Rate.
			this.m_TargetID		= i_Effect.m_TargetID;
			this.m_TargetUnits	= i_Effect.m_TargetUnits;
			// For example, with min 100, max 200 and i_Rate 1.5, the new range is 150 to 300.
			this.m_ValueMin		= i_Effect.m_ValueMin * i_Rate;
			this.m_ValueMax		= i_Effect.m_ValueMax * i_Rate;
			// Called only after both scaled value bounds are stored, so it is not fed the previous
			// range.
			this.m_EffectValue	= this.GetValue();
			this.m_PercentMin	= i_Effect.m_PercentMin * i_Rate;
			this.m_PercentMax	= i_Effect.m_PercentMax * i_Rate;
			// Placed after the percent bounds for the same reason as the GetValue call above.
			this.m_EffectPercent= this.GetPercent();
			this.m_LimitedMin	= i_Effect.m_LimitedMin;
			this.m_LimitedMax	= i_Effect.m_LimitedMax;
			this.m_ContinuationMin	= i_Effect.m_ContinuationMin;
			this.m_ContinuationMax	= i_Effect.m_ContinuationMax;
		}

		/// <summary>
		/// ヒットコールバック.
		/// </summary>
		public void HitCallback()
		{
			// The null-conditional call makes this a no-op when no callback is set.
			m_HitCB?.Invoke();
			// Clearing after the call makes each assigned callback run at most once. A callback
			// that assigns m_HitCB during its own invoke is cleared here too.
			m_HitCB = null;
		}
		/// <summary>
		/// ダメージ計算処理.
		/// </summary>
		public delegate	long   CalcDamage( CHitContext i_Context );
	}
}
