/*
 * Decides whether a set of up to three character IDs satisfies a skill combination by matching
 * each non-empty character to one of the combination's actor group IDs. ContainGroup tests one
 * character against one group's condition data. GetOrder and the four-argument IsCombination both
 * pair groups to characters greedily through ContainGroup. The remaining methods scan every
 * combination entry with IsCombination. All state is local to each call, and the class only reads
 * the master data tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvarex.MD;

namespace Galvarex.Battle.Skill
{
	public class CCombinationCondition
	{
		/// <summary>
		/// Holds one condition set and whether the character satisfied it.
		/// </summary>
		class CondContext
		{
			public DSkillCombinationConditionData.CCond[] m_Cond;
			/// <summary>成功</summary>
			public bool                               m_bSuccess;
		};
		
		
		/// <summary>部類</summary>
		private static bool ContainGroup(string i_CondID, string i_CharacterID)
		{
			var lData = DSkillCombinationCondition.GetData(i_CondID);
			if(lData == null){
				return false;
			}
			// Only m_Cond1 is collected, so when it is null the loop below never runs and the
			// method returns true.
			var lCondList = new List<CondContext>();
			if(lData.m_Cond1 != null){
				lCondList.Add(new CondContext(){m_Cond=lData.m_Cond1});
			}
			// A set passes when an entry of type character_id equals the character ID, or when
			// every entry has an empty type; an empty array also passes, since 0 equals its
			// Length.
			foreach(var uContext in lCondList.Select((Value, Index) => new {Value, Index})){
				var lConds = 0;
				foreach(var uCond in uContext.Value.m_Cond){
					if(uCond.m_sType == ""){
						++lConds;
						continue;
					}
					if(uCond.m_sType == "character_id"){
						if(i_CharacterID != uCond.m_sParam){
							continue;
						}
						uContext.Value.m_bSuccess = true;
						break;
					}
					// These types are skipped, so by themselves they neither pass nor fail the
					// set.
					if(uCond.m_sType == "character_kind"){
						continue;
					}
					if(uCond.m_sType == "opus_category"){
						continue;
					}
					if(uCond.m_sType == "character_type"){
						continue;
					}
					if(uCond.m_sType == "character_peculiar"){
						continue;
					}
					if(uCond.m_sType == "character_sex"){
						continue;
					}
					if(uCond.m_sType == "character_alignment"){
						continue;
					}
					if(uCond.m_sType == "character_role"){
						continue;
					}
				}
				if(lConds == uContext.Value.m_Cond.Length){
					uContext.Value.m_bSuccess = true;
				}
				// Any failing set makes the whole group fail for this character.
				if(uContext.Value.m_bSuccess == false){
					return false;
				}
			}
			return true;
		}
		/// <summary>部類順</summary>
		public static Dictionary<string, int> GetOrder(string i_CombinationID, string i_CharacterID1, string i_CharacterID2, string i_CharacterID3)
		{
			var lData = DSkillCombinationEffect.GetData(i_CombinationID);
			if(lData == null){
				return null;
			}
			var lList = new Dictionary<string, int>();
			// Dictionary.Add throws on a repeated key, so passing the same character ID twice
			// raises an exception here instead of returning null.
			if(string.IsNullOrEmpty(i_CharacterID1) == false){
				lList.Add(i_CharacterID1, 0);
			}
			if(string.IsNullOrEmpty(i_CharacterID2) == false){
				lList.Add(i_CharacterID2, 0);
			}
			if(string.IsNullOrEmpty(i_CharacterID3) == false){
				lList.Add(i_CharacterID3, 0);
			}
			if(lList.Count == 0){
				return null;
			}
			var lGroupIDList = new List<string>();
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID1) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID1);
			}
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID2) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID2);
			}
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID3) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID3);
			}
			if(lGroupIDList.Count == 0){
				return null;
			}
			// Each character must pair with exactly one group, so the counts must match.
			if(lGroupIDList.Count != lList.Count){
				return null;
			}
			// Each group, in order, claims the first still-unclaimed character that belongs to it
			// and stores the group's 1-based position; a character that no group claims keeps 0.
			foreach(var uGroup in lGroupIDList.Select((Value, Index) => new {Value, Index})){
				foreach(var uKey in lList.Keys.ToArray()){
					if(lList[uKey] > 0){
						continue;
					}
					if(ContainGroup(uGroup.Value, uKey) == false){
						continue;
					}
					lList[uKey] = uGroup.Index+1;
					break;
				}
			}
			return lList;
		}
		/// <summary>成立しているか</summary>
		public static bool IsCombination(string i_CombinationID, string i_CharacterID1, string i_CharacterID2, string i_CharacterID3)
		{
			var lData = DSkillCombinationEffect.GetData(i_CombinationID);
			if(lData == null){
				return false;
			}
			var lList = new List<string>();
			if(string.IsNullOrEmpty(i_CharacterID1) == false){
				lList.Add(i_CharacterID1);
			}
			if(string.IsNullOrEmpty(i_CharacterID2) == false){
				lList.Add(i_CharacterID2);
			}
			if(string.IsNullOrEmpty(i_CharacterID3) == false){
				lList.Add(i_CharacterID3);
			}
			// lIndex[i] records whether lList[i] has been claimed by a group; unlike GetOrder,
			// duplicate IDs are kept as separate entries.
			var lIndex = new bool[lList.Count];
			var lGroupIDList = new List<string>();
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID1) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID1);
			}
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID2) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID2);
			}
			if(string.IsNullOrEmpty(lData.m_sActCharaGroupID3) == false){
				lGroupIDList.Add(lData.m_sActCharaGroupID3);
			}
			if(lGroupIDList.Count != lList.Count){
				return false;
			}
			// Matching runs in group order without backtracking. With groups A and B, character x
			// in both and character y only in A, A claims x, B cannot claim y, and the result is
			// false.
			foreach(var uGroup in lGroupIDList){
				foreach(var uChara in lList.Select((Value, Index) => new {Value, Index})){
					if(lIndex[uChara.Index] == true){
						continue;
					}
					if(ContainGroup(uGroup, uChara.Value) == false){
						continue;
					}
					lIndex[uChara.Index] = true;
					break;
				}
			}
			// Every character must be claimed; with no characters and no groups the method returns
			// true.
			foreach(var uItem in lIndex){
				if(uItem == false){
					return false;
				}
			}
			return true;
		}
		/// <summary>成立しているか</summary>
		public static bool IsCombination(string i_CharacterID1, string i_CharacterID2, string i_CharacterID3)
		{
			// Returns on the first combination entry that matches.
			var lList = DSkillCombinationEffect.GetData();
			foreach(var uItem in lList){
				if(IsCombination(uItem.Key, i_CharacterID1, i_CharacterID2, i_CharacterID3)){
					return true;
				}
			}
			return false;
		}
		public static List<string> GetCombinationID(string i_CharacterID1, string i_CharacterID2, string i_CharacterID3)
		{
			var lIDList = new List<string>();
			var lList = DSkillCombinationEffect.GetData();
			// Collects every matching combination key, leaving an empty list when none match.
			foreach(var uItem in lList){
				if(IsCombination(uItem.Key, i_CharacterID1, i_CharacterID2, i_CharacterID3) == false){
					continue;
				}
				lIDList.Add(uItem.Key);
			}
			return lIDList;
		}
	}
}
