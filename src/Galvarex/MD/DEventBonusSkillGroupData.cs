/*
 * Declares a master-data row that holds an array of bonus-skill reference IDs beside its base
 * fields.
 */
namespace Galvarex.MD
{
	using UnityEngine;
	using SelbeDex.Json;
	using SelbeDex;

	/************************************************/
	/*  イベント ボーナス効果グループデータ         */
	/************************************************/

	public class DEventBonusSkillGroupData : CMasterDataBase
	{
		public string[]			m_sBonusSkillID;				// 参照配列
	}
}
