/*
 * Wraps a fragment's parameters so a sort dialog can order fragments by a chosen method.
 * SetSortParams caches the rarity rank and a converted sort name, which Compare reads for the
 * Rarity and Alphabetical methods, so it must run before sorting by either.
 */
using System;
using UnityEngine;

namespace Galvarex.Home
{
	public class GalvarexSortableFragment :  Galvarex.Game.IGalvarexSortable
	{
		public Galvarex.Game.CFragments.CParameter m_Param;
		public int m_Index;
		public int m_Rarity;
		public string m_Alphabetical;
		public int Index { get => m_Index; set => m_Index = value; }
		/// <summary>
		/// Returns negative, zero or positive as this fragment sorts before, with or after other.
		/// Stat cases subtract, so Level 5 against 8 gives -3. Unlisted methods return 0 and leave
		/// the order unchanged.
		/// </summary>
		public int Compare( CSortDialog.Method method, Galvarex.Game.IGalvarexSortable other)
		{
			var a = other as GalvarexSortableFragment;
			switch (method)
			{
				case CSortDialog.Method.Level:				return this.m_Param.m_Lv - a.m_Param.m_Lv;
				case CSortDialog.Method.Hp:					return this.m_Param.m_Hp - a.m_Param.m_Hp;
				case CSortDialog.Method.PhysicalAttack:		return this.m_Param.m_PhyAtk - a.m_Param.m_PhyAtk;
				case CSortDialog.Method.PhysicalDefence:	return this.m_Param.m_PhyDef - a.m_Param.m_PhyDef;
				case CSortDialog.Method.SpecialAttack:		return this.m_Param.m_SpeAtk - a.m_Param.m_SpeAtk;
				case CSortDialog.Method.SpecialDefence:		return this.m_Param.m_SpeDef - a.m_Param.m_SpeDef;
				case CSortDialog.Method.Rarity:				return this.m_Rarity - a.m_Rarity;
				case CSortDialog.Method.Alphabetical:       return String.Compare(this.m_Alphabetical,a.m_Alphabetical);
				case CSortDialog.Method.ID:                 return String.Compare(this.m_Param.m_Data.m_sBookID , a.m_Param.m_Data.m_sBookID);
				case CSortDialog.Method.Get:                return DateTime.Compare(this.m_Param.m_FragmDate , a.m_Param.m_FragmDate);
				// Sign reduces the experience difference to -1, 0 or 1, so a gap of 250 returns 1.
				case CSortDialog.Method.Experience:         return Math.Sign( this.m_Param.m_Exp - a.m_Param.m_Exp);
				default:                                    return 0;
			}
		}

		public void SetSortParams()
		{
			this.m_Rarity = this.m_Param.m_RarityData.GetRank();
			this.m_Alphabetical = SelbeDex.CString.Han2Zen( this.m_Param.m_Data.m_sNameSort);
		}
	}
}
