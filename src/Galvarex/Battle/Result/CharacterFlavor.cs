/*
 * Declares two DItemRewardData subtypes: one adds an integer level, the other adds a skill UI
 * handle.
 */
using UnityEngine;
using TMPro;
using SelbeDex;
using Galvarex.Battle;
using Galvarex.MD;

namespace Galvarex.Battle.Result
{
    public class CCharacterFlavor : DItemRewardData
    {
        public int mLevel;
    }

	public class CCharacterPassiveSkill : DItemRewardData
	{
		public Galvarex.MD.ISkillUISupport mSkill;
	}
}
