/*
 * Decides whether a skill effect may be applied to a target under its no-duplicate group, and may
 * remove conflicting effects. Check returns false to refuse the effect. Removed effects are
 * appended to the caller's list when that list is not null. The group's m_sBehSelect picks one of
 * three modes: the existing effect wins, the newer effect wins, or list order decides.
 */
using UnityEngine;

using Galvarex.Unit;
using Galvarex.Battle.Skill;
using Galvarex.MD;

using System.Collections.Generic;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// スキル重複チェック
	/// </summary>
	public class CSkillDuplication
	{
		/// <summary>
		/// スキル重複チェック
		/// </summary>
		public static bool		Check( string i_SkillEffectID, AbstractUnit i_Target, List<CStatusEffect> i_DelStatusEffects )
		{
			// An unknown effect ID, or an effect without a no-duplicate group, is always allowed.
			DSkillEffectDetailListData skillEffect = DSkillEffectDetailList.GetData( i_SkillEffectID );
			if( skillEffect == null ){
				return true;
			}

			DSkillEffectNoDupSettingData duplicationSkillEffect = DSkillEffectNoDupSetting.GetData( skillEffect.m_sEffectNoDup );
			if( duplicationSkillEffect != null ){
				// In first-wins mode, any group member already on the target blocks the new
				// effect, and nothing is removed.
				if( duplicationSkillEffect.m_sBehSelect == DSkillDefine.DUPLICATION_PRI_FIRST ){
					foreach( string effID in duplicationSkillEffect.m_sEffID ){
						if( effID == "" ){ continue; }
						if( i_Target.m_StatusEffectMgr.IsExist( effID ) ){
							return false;
						}
					}

				}else if( duplicationSkillEffect.m_sBehSelect == DSkillDefine.DUPLICATION_PRI_LATE ){
					// In late-wins mode, every group member present is deleted, including the same
					// ID, and then the effect is allowed.
					foreach( string effID in duplicationSkillEffect.m_sEffID ){
						if( effID == "" ){ continue; }

						List<CStatusEffect> delStatusEffects = i_Target.m_StatusEffectMgr.Delete( effID );
						if( delStatusEffects.Count > 0 ) {
							i_DelStatusEffects?.AddRange( delStatusEffects );
						}
					}

				}else if( duplicationSkillEffect.m_sBehSelect == DSkillDefine.DUPLICATION_PRI_ORDER ){
					// For example, in group [A,B,C], applying B gives index 1. An existing A
					// refuses B; otherwise any B and C are deleted. An ID not in the list takes
					// the last position, so any member blocks it.
					int nMyPriority = System.Array.IndexOf( duplicationSkillEffect.m_sEffID, i_SkillEffectID );
					if( nMyPriority == -1 ) { nMyPriority = duplicationSkillEffect.m_sEffID.Length; }

					for(int i = 0; i < nMyPriority; ++i ){
						string effID = duplicationSkillEffect.m_sEffID[i];
						if( effID == "" ){ continue; }

						if( i_Target.m_StatusEffectMgr.IsExist( effID ) ){
							return false;
						}
					}

					for(int i = nMyPriority; i < duplicationSkillEffect.m_sEffID.Length; ++i ){
						string effID = duplicationSkillEffect.m_sEffID[i];
						if( effID == "" ){ continue; }

						List<CStatusEffect> delStatusEffects = i_Target.m_StatusEffectMgr.Delete( effID );
						if( delStatusEffects.Count > 0 ) {
							i_DelStatusEffects?.AddRange( delStatusEffects );
						}
					}
				}
			}

			return true;
		}
	}
}
