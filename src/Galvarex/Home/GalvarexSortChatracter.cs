/*
 * A list that sorts its elements by a chosen method and direction, then writes each element's new
 * position into its Index. Ties on the main method fall through to second and third conditions
 * from CSortDialog, and these can carry a fixed direction. GalvarexSortableChatracter supplies
 * per-method comparisons from a character's parameters. SetSortParams must run before rarity, name
 * or ID sorts, since it fills those fields.
 */
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Home
{
	public class GalvarexSortbleList<Type> : List<Type>, IComparer<Type> where Type : IGalvarexSortable
	{
		CSortDialog.Method mSortMethod;
		CSortOrderButton.Order mOrder;
		public int Compare(Type a, Type b)
		{
			// For example, with Descend a Level difference of +3 gives Sign 1 times -1, which is
			// -1, so the higher-level a sorts first.
			bool reverseSwitch = mOrder == CSortOrderButton.Order.Ascend;
			// The item Compare is negated unless the order is Ascend.
			int rev = reverseSwitch ? 1 : -1;
			int comp = a.Compare(mSortMethod, b);

			if (comp != 0)
			{
				return Math.Sign(comp) * rev;
			}

			bool inverted;
			// When inverted comes back true, the direction chosen below stops following mOrder and
			// is fixed regardless of the button state.
			var higher2nd = CSortDialog.Get2ndCondition(mSortMethod, out inverted);
			comp = a.Compare(higher2nd, b);
			
			if (comp != 0)
			{
				int inverseVar = rev;

				if (inverted)
				{
					// 経験値なら逆順
					if (higher2nd == CSortDialog.Method.Experience) { inverseVar = -1; }
					else { inverseVar = 1; }
				}

				return Math.Sign(comp) * inverseVar;
			}

			var higher3rd = CSortDialog.Get3rdCondition(mSortMethod, out inverted);
			comp = a.Compare(higher3rd, b);

			if (comp != 0)
			{
				int inverseVar = rev;

				if (inverted)
				{
					// 経験値なら逆順
					if (higher3rd == CSortDialog.Method.Experience) { inverseVar = -1; }
					else { inverseVar = 1; }
				}

				return Math.Sign(comp) * inverseVar;
			}

			// Equal elements end in no guaranteed order, because List.Sort is not stable.
			return 0;
		}
		public void Sort(CSortDialog.Method method, CSortOrderButton.Order order)
		{
			mSortMethod = method;
			mOrder = order;
			// The list passes itself as the comparer, so mSortMethod and mOrder must be set before
			// this call.
			base.Sort(this);


			// Index is rewritten after each sort, so it matches the position just produced.
			for (int i = 0; i < base.Count; ++i) {
				var d = base[i];
				d.Index = i;
			}

		} 
	}

	public class GalvarexSortableChatracter : IGalvarexSortable
	{
		public CCharacters.CParameter m_Param;
		public int m_Index;
		public int m_Rarity;
		public string m_Alphabetical;
		public string m_BookID;

		public int Index { get { return m_Index; } set { m_Index = value; } }

		/// <summary>
		/// Returns a negative value when this element sorts before other and a positive value when
		/// it sorts after. The list's Compare uses only the sign.
		/// </summary>
		public int Compare(CSortDialog.Method method, IGalvarexSortable other)
		{
			// The other element is assumed to be a GalvarexSortableChatracter; any other type gives
			// null, which throws on access.
			GalvarexSortableChatracter data = other as GalvarexSortableChatracter;

			switch (method)
			{
				case CSortDialog.Method.Level:
					return m_Param.m_Lv - data.m_Param.m_Lv;

				case CSortDialog.Method.Intimacy:
					return m_Param.m_Intimacy - data.m_Param.m_Intimacy;

				case CSortDialog.Method.SpecialSkillLevel:
					// A character with no special skill compares greater than one that has
					// a special skill; two without one compare equal.
					if( m_Param.m_SSkill == null && data.m_Param.m_SSkill == null ) { return 0; }
					if( m_Param.m_SSkill == null ) { return 1; }
					if( data.m_Param.m_SSkill == null ) { return -1; }
					return m_Param.m_SSkill.m_Lv - data.m_Param.m_SSkill.m_Lv;

				case CSortDialog.Method.Hp:
					// Stat methods compare the sum of current max, enhanced and intimacy values.
					// For example, 100+20+5 against 110+10+0 gives 10.
					return (
						(m_Param.m_CurrentHpMax + m_Param.m_EnhancedHp + m_Param.m_IntimacyHp) - 
						(data.m_Param.m_CurrentHpMax + data.m_Param.m_EnhancedHp + data.m_Param.m_IntimacyHp)
					);

				case CSortDialog.Method.PhysicalAttack:
					return (
						(m_Param.m_CurrentPhyAtkMax + m_Param.m_EnhancedPhyAtk + m_Param.m_IntimacyPhyAtk) - 
						(data.m_Param.m_CurrentPhyAtkMax + data.m_Param.m_EnhancedPhyAtk + data.m_Param.m_IntimacyPhyAtk)
					);

				case CSortDialog.Method.PhysicalDefence:
					return (
						(m_Param.m_CurrentPhyDefMax + m_Param.m_EnhancedPhyDef + m_Param.m_IntimacyPhyDef) - 
						(data.m_Param.m_CurrentPhyDefMax + data.m_Param.m_EnhancedPhyDef + data.m_Param.m_IntimacyPhyDef)
					);

				case CSortDialog.Method.SpecialAttack:
					return (
						(m_Param.m_CurrentSpeAtkMax + m_Param.m_EnhancedSpeAtk + m_Param.m_IntimacySpeAtk) - 
						(data.m_Param.m_CurrentSpeAtkMax + data.m_Param.m_EnhancedSpeAtk + data.m_Param.m_IntimacySpeAtk)
					);

				case CSortDialog.Method.SpecialDefence:
					return (
						(m_Param.m_CurrentSpeDefMax + m_Param.m_EnhancedSpeDef + m_Param.m_IntimacySpeDef) - 
						(data.m_Param.m_CurrentSpeDefMax + data.m_Param.m_EnhancedSpeDef + data.m_Param.m_IntimacySpeDef)
					);

				case CSortDialog.Method.HpStrengthen:
					return m_Param.m_EnhancedHp - data.m_Param.m_EnhancedHp;

				case CSortDialog.Method.PhysicalAttackStrengthen:
					return m_Param.m_EnhancedPhyAtk - data.m_Param.m_EnhancedPhyAtk;

				case CSortDialog.Method.PhysicalDefenceStrengthen:
					return m_Param.m_EnhancedPhyDef - data.m_Param.m_EnhancedPhyDef;

				case CSortDialog.Method.SpecialAttackStrendthen:
					return m_Param.m_EnhancedSpeAtk - data.m_Param.m_EnhancedSpeAtk;

				case CSortDialog.Method.SpecialDefenceStrengthen:
					return m_Param.m_EnhancedSpeDef - data.m_Param.m_EnhancedSpeDef;

				case CSortDialog.Method.Rarity:
					return m_Rarity - data.m_Rarity;

				case CSortDialog.Method.Alphabetical:
					// string.Compare uses the current culture on the names that SetSortParams
					// converted.
					return string.Compare(m_Alphabetical, data.m_Alphabetical);

				case CSortDialog.Method.ID:
					return string.Compare(m_BookID, data.m_BookID);	// 本専用です。本のIDで並び替え…

				case CSortDialog.Method.Get:
					// Get compares the stored book date-times.
					return DateTime.Compare(m_Param.m_strBookDatetime, data.m_Param.m_strBookDatetime);

				case CSortDialog.Method.Experience:
					// Only the sign of the experience difference is returned.
					return Math.Sign(m_Param.m_Exp - data.m_Param.m_Exp);
			}

			// A method without a case treats every pair as equal, which passes the decision to the
			// next condition.
			return 0;
		}

		public void SetSortParams()
		{
			// The rank comes from the rarity entry for the character's rarity ID.
			m_Rarity = DCharacterRarity.GetData(m_Param.m_strRarityID).GetRank();

			// When m_Heroine is 0, the book ID and sort name come from the character data; any
			// other value reads them from the heroine data. Only the first setting ID is used.
			if (m_Param.m_Heroine == 0)
			{
				m_BookID = m_Param.m_Data.m_sBookID;
				m_Alphabetical = DCharacterSetting.GetData(m_Param.m_Data.m_sCharaSetID[0]).m_sNameSort;
			}
			else
			{
				m_BookID = m_Param.m_HeroineData.m_sBookID;
				m_Alphabetical = DHeroineSetting.GetData(m_Param.m_HeroineData.m_sHeroineSetID[0]).m_sNameSort;
			}

			// 全角に変換
			m_Alphabetical = CString.Han2Zen(m_Alphabetical);
		}
		
	}
}
