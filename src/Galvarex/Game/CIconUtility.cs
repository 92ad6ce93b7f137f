/*
 * Turns master-data records for characters, heroines, fragments, items, stones, enemies and
 * rewards into Unity UI icon state. It works out a rarity colour tier, picks class icon, frame and
 * base sprite names from that tier, and writes them into prefab hierarchies found by child path.
 * GetRarityColor and the static mRarityColors table feed many of the setters, which then call
 * GetTypeIcon, GetIconBase and GetIconFrame. Battle previews get grouped lists ordered by
 * bit-packed sort keys. The only mutable shared state is the lazily filled skill-genre map, and
 * CReuseSprite lets callers pass in sprites that are already loaded, keyed by file name.
 */
using System.Collections.Generic;
using System.IO;
using Galvarex.MD;

namespace Galvarex.Game {

public class CIconUtility {

	/// <summary>
	/// Maps skill genre constants to prefab name prefixes. It stays null until the first
	/// _GetSkillIconPrefab call fills it, and it is never cleared or rebuilt after that.
	/// </summary>
	private static Dictionary<string, string> _skillGenreIconBase;

	/// <summary>
	/// Tries the id as a character rarity first, then as a fragment rarity, then as an item rarity.
	/// Only characters pick a row of mRarityColors from their rebuild cap; fragments and items
	/// always read row 0. The column is rank - 1, so ranks must be 1 to 5. An id unknown to every
	/// table keeps rankID 1 and resolves to mRarityColors[0][0], which is Copper.
	/// </summary>
	public static ERarityColor GetRarityColor(string rarity, int exRebuildProgress)
	{
		// The default of 1 is what makes a missing record land on Copper instead of indexing
		// column -1.
		int rankID = 1;
		var character = DCharacterRarity.GetData(rarity);
		if (character != null)
		{
			rankID = character.GetRank();
			// A rank-0 character is Copper whatever its rebuild state. This return also keeps
			// rankID - 1 from becoming -1 below.
			if (rankID == 0)
			{
				return ERarityColor.Copper;
			}
			// The last entry of m_iRebuildMaxLevel plus two per ex rebuild selects the row.
			// Example: a last entry of 60 with ex 0 gives 60, so row 0, and rank 3 is Silver. With
			// ex 1 it gives 62, so row 1, and rank 1 becomes Silver. With ex 6 it gives 72, so row
			// 2, which is all Gold. The array must not be empty.
			int rebuildMax = character.m_iRebuildMaxLevel[character.m_iRebuildMaxLevel.Length - 1] + exRebuildProgress * 2;
			if (rebuildMax < 61)
			{
				return mRarityColors[0][rankID-1];
			}
			else if (rebuildMax < 71)
			{
				return mRarityColors[1][rankID-1];
			}
			return mRarityColors[2][rankID-1];
		}

		// Reached only when the id is not a character rarity. A fragment of rank 0 is Copper;
		// other fragment ranks fall through to row 0.
		var fragment = DFragmentRarity.GetData(rarity);
		if (fragment != null)
		{
			rankID = fragment.GetRank();
			if (rankID == 0) return ERarityColor.Copper;
		}
		else
		{
			// Item ranks are used as they are. An item rarity of rank 0 returns Unassign, the only
			// path that produces that value. If no item record exists either, rankID is still 1
			// and the result is Copper.
			var item = DItemRarity.GetData(rarity);
			if (item != null)
			{
				rankID = item.GetRank();
			}
			if(rankID == 0) return ERarityColor.Unassign;
		}
		// Row 0 of the table maps ranks 1–2 to Copper, 3 to Silver and 4–5 to Gold.
		return mRarityColors[0][rankID-1];
	}
	/// <summary>
	/// Chooses one of the type record's three icon names by colour: Copper gives m_sTypeIcon1_2,
	/// Silver gives m_sTypeIcon3, and Gold or Unassign gives m_sTypeIcon4_5. It returns an empty
	/// string when the type id has no record, and callers check for this with IsNullOrEmpty before
	/// building a "Class/" path.
	/// </summary>
	public static string GetTypeIcon(DCharacterData character, int exRebuildProgress)
	{
		ERarityColor color = CIconUtility.GetRarityColor(character.m_sRarityID, exRebuildProgress);
		DCharacterTypeData data = DCharacterType.GetData(character.m_sTypeID);

		if (data == null)
		{
			return "";
		}
		switch (color)
		{
			case ERarityColor.Copper: return data.m_sTypeIcon1_2;
			case ERarityColor.Silver: return data.m_sTypeIcon3;
			default                 : return data.m_sTypeIcon4_5;
		}
	}
	/// <summary>
	/// The heroine's rarity comes from the heroine setting picked by
	/// m_sHeroineSetID[rebuildProgress], not from the heroine record itself. rebuildProgress must
	/// therefore be a valid index into that array. The type id still comes from the heroine record.
	/// </summary>
	public static string GetTypeIcon(DHeroineData heroine, int rebuildProgress, int exRebuildProgress)
	{
		DHeroineSettingData heroineSet = DHeroineSetting.GetData(heroine.m_sHeroineSetID[rebuildProgress]);
		DCharacterTypeData data = DCharacterType.GetData(heroine.m_sTypeID);
		if (data == null)
		{
			return "";
		}
		ERarityColor color = CIconUtility.GetRarityColor(heroineSet.m_sRarityID, exRebuildProgress);
		switch (color)
		{
			case ERarityColor.Copper: return data.m_sTypeIcon1_2;
			case ERarityColor.Silver: return data.m_sTypeIcon3;
			default                 : return data.m_sTypeIcon4_5;
		}
	}

	/// <summary>
	/// Enemies carry their colour as a string, so no rarity lookup is involved. "gold" and any
	/// unrecognised value both give m_sTypeIcon4_5. A null enemy gets a fixed default icon name; a
	/// non-null enemy must have a type id that DCharacterType knows.
	/// </summary>
	public static string GetTypeIcon(DQuestBattleEnemyParamData enemy)
	{
		if(enemy == null)return "com_icon_class_a01";

		DCharacterTypeData data = DCharacterType.GetData(enemy.m_sTypeID);

		if(enemy.m_sTypeIconColor == "copper")
		{
			return data.m_sTypeIcon1_2;
		}
		else if(enemy.m_sTypeIconColor == "silver")
		{
			return data.m_sTypeIcon3;
		}
		else if(enemy.m_sTypeIconColor == "gold")
		{
			return data.m_sTypeIcon4_5;
		}
		else return data.m_sTypeIcon4_5;
	}

	/// <summary>
	/// Builds a colour-neutral file name from the 4_5 icon name and keeps the enemy's type id
	/// alongside it. The result is the grouping key in the list overload below. Returns null for a
	/// null enemy.
	/// </summary>
	public static CEnemyIconInfo GetTypeIconEnemyNoRarityid(DQuestBattleEnemyParamData enemy)
	{
		if(enemy == null)return null;

		DCharacterTypeData data = DCharacterType.GetData(enemy.m_sTypeID);

		// The type record must exist and its 4_5 icon name must be at least two characters long,
		// or Substring throws.
		int length = data.m_sTypeIcon4_5.Length;

		CEnemyIconInfo info = new CEnemyIconInfo();
		// Replaces the last two characters with "00". Example: a name ending in "45" becomes the
		// same prefix ending in "00".
		info.m_FileName = data.m_sTypeIcon4_5.Substring(0, length-2) + "00";
		info.m_TypeID = enemy.m_sTypeID;
		return info;
	}

	/// <summary>
	/// Makes the enemy-type preview for a battle. It collapses enemies into one entry per neutral
	/// icon name, ranks the groups with a packed 64-bit score, and returns at most drawMax + 1 icon
	/// infos. Every group is non-empty, so Item2[0] inside the comparer always exists and stands
	/// for the whole group's type and colour.
	/// </summary>
	public static List<CEnemyIconInfo> GetTypeIconEnemyNoRarityid(DQuestBattleData battle, int drawMax)
	{
		// Each pack pairs an enemy's m_Param with its m_GroupData; the formation weight m_iArrWt
		// used in the sort comes from the group data.
		List<DQuestBattleData.CEnemyPackData> enemyList = battle.GetEnemyParamList();
		
		var icon_list = new List<(CEnemyIconInfo,List<DQuestBattleData.CEnemyPackData>)>();
		foreach(DQuestBattleData.CEnemyPackData enemyPackData in enemyList)
		{
			CEnemyIconInfo icon_info = CIconUtility.GetTypeIconEnemyNoRarityid(enemyPackData.m_Param);
			// The file-name check comes before the hidden-flag check, so an enemy dropped for
			// either reason never opens a group.
			if(string.IsNullOrEmpty(icon_info.m_FileName)) continue;

			// 【出力条件】特定条件で非表示
			if (enemyPackData.m_Param.m_sTypeDispFlag == "hidden")
			{
				continue;
			}

			// Groups are keyed only by the neutral file name, so enemies of the same type but
			// different colours share one group. The colour used later is that of the group's
			// first member.
			var find = icon_list.Find((a) => a.Item1.m_FileName == icon_info.m_FileName);
			// List<T>.Find on value tuples returns default, (null, null), when nothing matches. A
			// null Item1 therefore means this is a new group.
			if (find.Item1 == null || string.IsNullOrEmpty(find.Item1.m_FileName))
			{
				icon_list.Add((icon_info, new List<DQuestBattleData.CEnemyPackData>(){enemyPackData}));
			}
			else
			{
				// find is a copy of the tuple, but Item2 is the same List reference stored in
				// icon_list, so the member is added to the stored group.
				find.Item2.Add(enemyPackData);
			}
		}


		//ソーナーで強制指定された敵タイプがあればそれを最優先で表示する
		icon_list.Sort((a,b) => 
		{
			// Each group gets one long score built from fields at separate bit positions, so a
			// higher field always outweighs every lower one. The layout is: forced type at bit 60,
			// member count at bit 40, formation win at bit 32, colour at bit 24, and 256 minus the
			// display priority in the low bits.
			long a_sort = 0;
			long b_sort = 0;
			// Read inside the comparer, so it is fetched on every comparison. An empty value skips
			// the forced-type bonus for both sides.
			string battleForceType = battle.m_sForcedDispEnemyType;
			if(!string.IsNullOrEmpty(battleForceType))
			{
				if(a.Item2[0].m_Param.m_sTypeID == battleForceType)
				{
					// Adds 2^60. A group matching the forced type outranks any count, formation or
					// colour difference.
					a_sort += 0x1000_0000_0000_0000;
				}
				if(b.Item2[0].m_Param.m_sTypeID == battleForceType)
				{
					b_sort += 0x1000_0000_0000_0000;
				}
			}


			//出現数
			int a_count = a.Item2.Count;
			int b_count = b.Item2.Count;



			// Example: a group of 3 scores 3<<40 and a group of 2 scores 2<<40. The larger group
			// wins regardless of the lower fields, as long as counts stay below 2^20.
			a_sort += ((long)a_count << 40);
			b_sort += ((long)b_count << 40);
			
		    
			//隊列
			int max_arrwt_a = -1;
			// Finds the highest m_iArrWt in each group and how many members share it. Starting the
			// maximum at -1 lets the first member always set it.
			int num_max_arrwt_a = 0;
			foreach(DQuestBattleData.CEnemyPackData ep in a.Item2)
			{
				if(ep.m_GroupData.m_iArrWt > max_arrwt_a)
				{
					max_arrwt_a = ep.m_GroupData.m_iArrWt;
					num_max_arrwt_a = 1;
				}
				else if(ep.m_GroupData.m_iArrWt == max_arrwt_a)
				{
					num_max_arrwt_a++;
				}
			}
			int max_arrwt_b = -1;
			int num_max_arrwt_b = 0;
			foreach(DQuestBattleData.CEnemyPackData ep in b.Item2)
			{
				if(ep.m_GroupData.m_iArrWt > max_arrwt_b)
				{
					max_arrwt_b = ep.m_GroupData.m_iArrWt;
					num_max_arrwt_b = 1;
				}
				else if(ep.m_GroupData.m_iArrWt == max_arrwt_b)
				{
					num_max_arrwt_b++;
				}
			}

			// Only one side can receive the 2^32 bonus. The higher maximum weight wins; if the
			// maxima tie, the group with more members at that maximum wins; a full tie adds
			// nothing.
			if(max_arrwt_a > max_arrwt_b)
			{
				a_sort += 0x0000_0001_0000_0000;
			}
			else if(max_arrwt_a < max_arrwt_b)
			{
				b_sort += 0x0000_0001_0000_0000;
			}
			else
			{
				if(num_max_arrwt_a > num_max_arrwt_b)
				{
					a_sort += 0x0000_0001_0000_0000;
				}
				else if(num_max_arrwt_a < num_max_arrwt_b)
				{
					b_sort += 0x0000_0001_0000_0000;
				}
			}

			//レア度
			int a_rare = 0;
			int b_rare = 0;
			// Colour score: gold 2, silver 1, anything else 0, taken from the group's first member
			// and placed at bit 24.
			if(a.Item2[0].m_Param.m_sTypeIconColor == "gold")
			{
				a_rare = 2;
			}
			else if(a.Item2[0].m_Param.m_sTypeIconColor == "silver")
			{
				a_rare = 1;
			}
			else
			{
				a_rare = 0;
			}
			a_sort += ((long)a_rare << 24);
			
			if(b.Item2[0].m_Param.m_sTypeIconColor == "gold")
			{
				b_rare = 2;
			}
			else if(b.Item2[0].m_Param.m_sTypeIconColor == "silver")
			{
				b_rare = 1;
			}
			else
			{
				b_rare = 0;
			}
			b_sort += ((long)b_rare << 24);
			
			// Both type records must exist; a null here throws inside Sort.
			DCharacterTypeData a_data = DCharacterType.GetData(a.Item2[0].m_Param.m_sTypeID);
			DCharacterTypeData b_data = DCharacterType.GetData(b.Item2[0].m_Param.m_sTypeID);
			// Subtracting from 256 makes a smaller m_iDistpPriority score higher. Example:
			// priority 1 adds 255 and priority 10 adds 246, so priority 1 sorts earlier when
			// everything above ties.
			a_sort += (256 - a_data.m_iDistpPriority);
			b_sort += (256 - b_data.m_iDistpPriority);

			
			// Larger scores return -1 and so sort first, which gives a descending order. Equal
			// scores return 0, and List<T>.Sort is not stable, so fully tied groups may come out
			// in any order.
			int ret = 0;
			if(a_sort > b_sort){ ret = -1; }
			if(a_sort < b_sort){ ret = 1; }
			return ret;
		});


		var typeIconEnemy = new List<CIconUtility.CEnemyIconInfo>();
		// Copies the first drawMax + 1 groups in order. Example: drawMax 3 yields up to four
		// icons, and fewer if there are fewer groups.
		int add_count = 0;
		foreach(var enemy in icon_list)
		{
			typeIconEnemy.Add(enemy.Item1);
			add_count++;
			if(add_count == (drawMax + 1))
			{
				break;
			}
		}
        
		return typeIconEnemy;
	}

	/// <summary>
	/// Builds the enemy detail list for a battle: hidden enemies are removed, look-alike enemies
	/// are merged, and the merged entries are sorted in ascending order. Each entry keeps the first
	/// matching pack and collects the m_Data.m_sID of every pack merged into it, including repeats.
	/// </summary>
	public static List<(DQuestBattleData.CEnemyPackData, List<string>)> GetIconEnemyList(DQuestBattleData battle)
	{
		List<DQuestBattleData.CEnemyPackData> list = battle.GetEnemyParamList();
		// Removes hidden entries from the list returned by GetEnemyParamList itself. i advances
		// only when nothing was removed, so a run of consecutive hidden entries is fully cleared.
		for(int i = 0; i < list.Count; )
		{
			if (list[i].m_Param.m_sTypeDispFlag == "hidden")
			{
				list.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		var data_list = new List<(DQuestBattleData.CEnemyPackData, List<string>)>();
		foreach(DQuestBattleData.CEnemyPackData enemy in list)
		{
			// Two enemies merge only when colour, type id, attack category, bone and battle image
			// are all equal.
			var find = data_list.Find((a) => 
			{
				if(
					a.Item1.m_Param.m_sTypeIconColor == enemy.m_Param.m_sTypeIconColor &&
					a.Item1.m_Param.m_sTypeID == enemy.m_Param.m_sTypeID &&
					a.Item1.m_Param.m_sAtkCategory == enemy.m_Param.m_sAtkCategory &&
					a.Item1.m_Param.m_sEnemyBone == enemy.m_Param.m_sEnemyBone &&
					a.Item1.m_Param.m_sBtlEnemyImg == enemy.m_Param.m_sBtlEnemyImg
				)
				{
					return true;
				}
				return false;
			});
			// As with the tuple Find above, a default (null, null) result marks an enemy that has
			// not been grouped yet.
			if(find.Item1 == null)
			{
				var idList = new List<string>();
				idList.Add(enemy.m_Data.m_sID);
				data_list.Add((enemy, idList));
			}
			else
			{
				// Item2 is the stored List, so the id is appended to the existing entry even
				// though find is a tuple copy.
				find.Item2.Add(enemy.m_Data.m_sID);
			}
		}

		// Ascending order by a packed score: colour at bit 40 (gold 0, silver 1, other 2), then
		// m_iDistpPriority at bit 24, then a +1 tie-break from m_iIndex. Lower scores come first,
		// so gold and smaller priority values lead.
		data_list.Sort(( a, b ) =>
		{
			long a_sort = 0;
			long b_sort = 0;

			//レア度
			int a_rare = 0;
			// Here gold maps to 0, the reverse of the preview sort, because this comparer puts
			// smaller scores first.
			int b_rare = 0;
			if (a.Item1.m_Param.m_sTypeIconColor == "gold")
			{
				a_rare = 0;
			}
			else if (a.Item1.m_Param.m_sTypeIconColor == "silver")
			{
				a_rare = 1;
			}
			else
			{
				a_rare = 2;
			}
			a_sort += ((long)a_rare << 40);

			if (b.Item1.m_Param.m_sTypeIconColor == "gold")
			{
				b_rare = 0;
			}
			else if (b.Item1.m_Param.m_sTypeIconColor == "silver")
			{
				b_rare = 1;
			}
			else
			{
				b_rare = 2;
			}
			b_sort += ((long)b_rare << 40);

			DCharacterTypeData a_data = DCharacterType.GetData(a.Item1.m_Param.m_sTypeID);
			DCharacterTypeData b_data = DCharacterType.GetData(b.Item1.m_Param.m_sTypeID);
			// Both type records must exist. Because of the shift, a priority difference of 1
			// outweighs the +1 tie-break below.
			a_sort += ((long)a_data.m_iDistpPriority << 24);
			b_sort += ((long)b_data.m_iDistpPriority << 24);


			// The entry with the larger m_iIndex leaves its own score unchanged while the other
			// gets +1. Example: a.index 5 and b.index 2 give b_sort = a_sort + 1, the comparer
			// returns -1, and a comes first. Among ties, a higher index sorts earlier.
			if (a.Item1.m_Param.m_iIndex > b.Item1.m_Param.m_iIndex)
			{
				a_sort = a_sort;
				b_sort = b_sort + 1;
			}
			else if (b.Item1.m_Param.m_iIndex > a.Item1.m_Param.m_iIndex)
			{
				a_sort = a_sort + 1;
				b_sort = b_sort;
			}
			
			int ret = 0;
			// Smaller score returns -1, so the order is ascending, unlike the descending
			// enemy-preview comparer.
			if (a_sort > b_sort) { ret = 1; }
			if (a_sort < b_sort) { ret = -1; }
			return ret;
		});

		return data_list;
	}

	/// <summary>
	/// Gathers the fixed drop entries from every reward group of a battle, removes duplicates, and
	/// sorts by reward kind, then by rarity-name length, then by m_iIndex. The lookups inside the
	/// comparer must all succeed for the ids on each entry, or Sort throws.
	/// </summary>
	public static List<DItemRewardData> GetDropIconList(DQuestBattleData battle)
	{
		List<DItemRewardData> info_list = new List<DItemRewardData>();
		// Entries are appended group by group, so before deduplication the same reward can appear
		// once per group that lists it.
		foreach (DItemRewardGroupData reward in battle.GetDropRewardGroupList())
        {
            List<DItemRewardData> drop_list = reward.GetConstantQuestInfo();
            info_list.AddRange(drop_list);
        }

        // 被りを削除
        var middle_list = new HashSet<DItemRewardData>();
        // HashSet matching uses DItemRewardData's Equals and GetHashCode. Only entries that those
        // consider equal collapse into one. Set order is not defined, and the Sort below is what
        // sets the final order.
        foreach (var info in info_list)
        {
	        middle_list.Add(info);
        }
        info_list.Clear();
        foreach (var info in middle_list)
        {
	        info_list.Add(info);
        }

        // Ascending packed score: kind at bit 40 and a rarity term at bit 32, then the same +1
        // m_iIndex tie-break as GetIconEnemyList, so a higher index comes first among ties. Kind
        // order is character 0, fragment 1, item categories 2–6, coin and "op" items 100, and
        // anything else 9999.
        info_list.Sort((a, b) =>
        {
	        long a_sort = 0;
	        long b_sort = 0;

	        // 報酬種別
	        int a_type = 0;
	        int a_raw  = 0;
	        // Each kind reads its rarity from a different table and field. The character, setting
	        // and rarity records must all resolve.
	        if (a.m_sType == "character")
	        {
		        a_type = 0;
		        var rareData = DCharacterRarity.GetData(DCharacter.GetData(a.m_sCharaID).m_sRarityID);
		        // Rarity term = 16 minus the length of the rarity string. Example: a length of 3
		        // gives 13 and a length of 1 gives 15, so within one kind a longer string sorts
		        // first.
		        a_raw = 16 - rareData.m_sRarity.Length;
	        }
	        else if (a.m_sType == "fragment")
	        {
		        a_type = 1;
		        var rareData = DFragmentRarity.GetData(DFragment.GetData(a.m_sFragmentID).m_sRarity);
		        a_raw = 16 - rareData.m_sRarityName.Length;
	        }
	        else if (a.m_sType == "coin")
	        {
		        a_type = 100;
		        var rareData = DItemRarity.GetData(DItemSetting.GetData(a.m_sItemID).m_sRarityID);
		        a_raw = 16 - rareData.m_sName.Length;
	        }
	        else if (a.m_sType == "item")
	        {
		        // An item's kind comes from its category string, and item categories not in the
		        // switch fall to 9999 with the unknown kinds.
		        var itemSet = DItemSetting.GetData(a.m_sItemID);
		        var rareData = DItemRarity.GetData(itemSet.m_sRarityID);
		        a_raw = 16 - rareData.m_sName.Length;
		        // Coins and "op" items share kind 100, so within that band only the rarity term
		        // and the index decide their order.
		        switch(itemSet.m_sCategorySelect)
		        {
			        case "enh_reb"      : a_type = 2; break;   // 強化リビルド素材
			        case "chara_exp"    : a_type = 3; break;   // キャラ経験値
			        case "para_rfc"     : a_type = 4; break;   // パラリセット
			        case "event_matl"   : a_type = 5; break;   // イベント素材
			        case "exchg_ticket" : a_type = 6; break;   // 交換チケット
			        case "op"           : a_type = 100; break;
			        default             : a_type = 9999; break;
		        }
	        }
	        else
	        {
		        // An unrecognised reward type gets no rarity term and sorts last, with 9999 << 40.
		        a_type = 9999;
		        a_raw = 0;
	        }
	        // Kind and rarity terms cannot collide because the rarity term stays far below 2^8 <<
	        // 32 for short names, leaving bit 40 and above for kind alone.
	        a_sort += ((long)a_type << 40);
	        a_sort += ((long)a_raw  << 32);
	        
	        
	        
	        
	        // 報酬種別
	        int b_type = 0;
	        int b_raw = 0;
	        if (b.m_sType == "character")
	        {
		        b_type = 0;
		        var rareData = DCharacterRarity.GetData(DCharacter.GetData(b.m_sCharaID).m_sRarityID);
		        b_raw = 16 - rareData.m_sRarity.Length;
	        }
	        else if (b.m_sType == "fragment")
	        {
		        b_type = 1;
		        var rareData = DFragmentRarity.GetData(DFragment.GetData(b.m_sFragmentID).m_sRarity);
		        b_raw = 16 - rareData.m_sRarityName.Length;
	        }
	        else if (b.m_sType == "coin")
	        {
		        b_type = 100;
		        var rareData = DItemRarity.GetData(DItemSetting.GetData(b.m_sItemID).m_sRarityID);
		        b_raw = 16 - rareData.m_sName.Length;
	        }
	        else if (b.m_sType == "item")
	        {
		        var itemSet = DItemSetting.GetData(b.m_sItemID);
		        var rareData = DItemRarity.GetData(itemSet.m_sRarityID);
		        b_raw = 16 - rareData.m_sName.Length;
		        switch(itemSet.m_sCategorySelect)
		        {
			        case "enh_reb"      : b_type = 2; break;   // 強化リビルド素材
			        case "chara_exp"    : b_type = 3; break;   // キャラ経験値
			        case "para_rfc"     : b_type = 4; break;   // パラリセット
			        case "event_matl"   : b_type = 5; break;   // イベント素材
			        case "exchg_ticket" : b_type = 6; break;   // 交換チケット
			        case "op"           : b_type = 100; break;
			        default             : b_type = 9999; break;
		        }
	        }
	        else
	        {
		        b_type = 9999;
		        b_raw = 0;
	        }
	        b_sort += ((long)b_type << 40);
	        b_sort += ((long)b_raw  << 32);


	        // Same tie-break as in GetIconEnemyList: a larger m_iIndex puts +1 on the other side,
	        // so it sorts earlier.
	        if (a.m_iIndex > b.m_iIndex)
	        {
		        a_sort = a_sort;
		        b_sort = b_sort + 1;
	        }
	        else if (b.m_iIndex > a.m_iIndex)
	        {
		        a_sort = a_sort + 1;
		        b_sort = b_sort;
	        }

	        int ret = 0;
	        // Smaller score returns -1, so this sort is ascending.
	        if (a_sort > b_sort)
	        {
		        ret = 1;
	        }

	        if (a_sort < b_sort)
	        {
		        ret = -1;
	        }

	        return ret;
        });
        
        return info_list;
	}

	/// <summary>
	/// A zero m_Heroine routes to the regular character overload with the ex level. Any other value
	/// uses the heroine overload, which also needs the rebuild count to pick the heroine setting.
	/// </summary>
	public static string GetTypeIcon(CCharacters.CParameter character)
	{
		if (character.m_Heroine == 0 )
		{
			return CIconUtility.GetTypeIcon(character.m_Data, character.m_ExLv);
		}
		else
		{
			return CIconUtility.GetTypeIcon(character.m_HeroineData, character.m_Rebuild, character.m_ExLv);
		}
	}
	/// <summary>
	/// Items use rarity with no rebuild adjustment and take their type from m_sIconTypeSelect. An
	/// Unassign colour falls into the default branch and gives m_sTypeIcon4_5.
	/// </summary>
	public static string GetTypeIcon(DItemSettingData item)
	{
		ERarityColor color = CIconUtility.GetRarityColor(item.m_sRarityID, 0);
		DCharacterTypeData data = DCharacterType.GetData(item.m_sIconTypeSelect);

		if(data == null)
		{
			return "";
		}
		switch(color)
		{
		case ERarityColor.Copper: return data.m_sTypeIcon1_2;
		case ERarityColor.Silver: return data.m_sTypeIcon3;
		default                 : return data.m_sTypeIcon4_5;
		}
	}

	/// <summary>
	/// Maps a character's colour to a preparation frame sprite name. Unassign gets an empty string
	/// here, while the heroine overload treats it as gold.
	/// </summary>
	public static string GetPreperationFrame(DCharacterData character, int exRebuildProgress)
	{
		ERarityColor color = CIconUtility.GetRarityColor(character.m_sRarityID, exRebuildProgress);
		DCharacterTypeData data = DCharacterType.GetData(character.m_sTypeID);
		switch (color)
		{
			case ERarityColor.Copper:	return "com_ui_frame_copper_chara";
			case ERarityColor.Silver:	return "com_ui_frame_silver_chara";
			case ERarityColor.Gold:		return "com_ui_frame_gold_chara";
		}
		return "";
	}
	/// <summary>
	/// The heroine setting at m_sHeroineSetID[rebuildProgress] must exist, because its rarity id is
	/// read without a null check.
	/// </summary>
	public static string GetPreperationFrame(DHeroineData heroine, int rebuildProgress, int exRebuildProgress)
	{
		DHeroineSettingData heroineSet = DHeroineSetting.GetData(heroine.m_sHeroineSetID[rebuildProgress]);
		ERarityColor color = CIconUtility.GetRarityColor(heroineSet.m_sRarityID, exRebuildProgress);
		switch (color)
		{
			case ERarityColor.Copper:	return "com_ui_frame_copper_chara";
			case ERarityColor.Silver:	return "com_ui_frame_silver_chara";
			default:					return "com_ui_frame_gold_chara";
		}
	}
	public static string GetPreperationFrame(CCharacters.CParameter character)
	{
		if( character.m_Heroine == 0 )
		{
			return CIconUtility.GetPreperationFrame(character.m_Data, character.m_ExLv);
		}
		else
		{
			return CIconUtility.GetPreperationFrame(character.m_HeroineData, character.m_Rebuild, character.m_ExLv);
		}
	}
	/// <summary>
	/// Builds the neutral "00" variant from the 1_2 icon name, while enemies use the 4_5 name. The
	/// type must exist and its 1_2 name must have at least two characters.
	/// </summary>
	public static string GetTypeIconItem(string typeID)
	{
        DCharacterTypeData data = DCharacterType.GetData(typeID);
        return data.m_sTypeIcon1_2.Substring(0, data.m_sTypeIcon1_2.Length - 2) + "00";
	}

	public static string GetIconFrame(CIconUtility.ERarityColor color)
	{
		switch (color)
		{
		case ERarityColor.Copper:		return "com_ui_icon_rare_frame_copper";
		case ERarityColor.Silver:		return "com_ui_icon_rare_frame_silver";
		case ERarityColor.Gold:			return "com_ui_icon_rare_frame_gold";
		}
		return "";
	}
	/// <summary>
	/// Unlike the other three colour-to-name helpers, this one returns a real fallback base name
	/// for Unassign instead of an empty string. Item icons with Unassign rarity therefore still get
	/// a base sprite.
	/// </summary>
	public static string GetIconBase(CIconUtility.ERarityColor color)
	{
		switch (color)
		{
		case ERarityColor.Copper:		return "com_ui_icon_rare_base_copper";
		case ERarityColor.Silver:		return "com_ui_icon_rare_base_silver";
		case ERarityColor.Gold:			return "com_ui_icon_rare_base_gold";
		}
		// Any colour outside Copper, Silver and Gold, in practice Unassign, reaches this line.
		return "item_icon_001";
	}

	public static string GetIconFrameResult(CIconUtility.ERarityColor color)
	{
		switch (color)
		{
		case ERarityColor.Copper:		return "BattlePreparation/com_ui_frame_rarity_copper";
		case ERarityColor.Silver:		return "BattlePreparation/com_ui_frame_rarity_silver";
		case ERarityColor.Gold:			return "BattlePreparation/com_ui_frame_rarity_gold";
		}
		return "";
	}
	public static string GetIconFrameChara(CIconUtility.ERarityColor color)
	{
		switch (color)
		{
		case ERarityColor.Copper:		return "BattlePreparation/com_ui_frame_copper_chara";
		case ERarityColor.Silver:		return "BattlePreparation/com_ui_frame_silver_chara";
		case ERarityColor.Gold:			return "BattlePreparation/com_ui_frame_gold_chara";
		}
		return "";
	}

	/// <summary>
	/// Returns the suffix appended to "Rarity/com_ui_icon_rare_star" and similar prefixes. Example:
	/// rank 4 gives "_4", or "_4_ex" when exRebuild is set, producing
	/// "Rarity/com_ui_icon_rare_star_4_ex.png". An unknown id gives "", which callers avoid by
	/// first checking that the rank is above 0.
	/// </summary>
	public static string GetRarityStar(string rarityid, bool exRebuild)
	{
		DCharacterRarityData rareData = DCharacterRarity.GetData(rarityid);
		if(rareData == null)
			return "";
		if(exRebuild)
			return string.Format("_{0}_ex", rareData.GetRank());
		return string.Format("_{0}", rareData.GetRank());
	}

	/// <summary>
	/// Maps an attack-category prefix to a display label, or "" when none matches. i_Category must
	/// not be null, because StartsWith is called on it.
	/// </summary>
	public static string GetAtkCategoryString(string i_Category)
	{
		// Order matters: "phy_spe..." and "physpe..." also start with "phy", so the longer
		// prefixes must be tested before "phy".
		if (i_Category.StartsWith("phy_spe")) { return "異端"; }
		else if (i_Category.StartsWith("physpe")) { return "混合"; }
		else if (i_Category.StartsWith("phy")) { return "物理"; }
		else if (i_Category.StartsWith("spe")) { return "特殊"; }
		else                    { return ""; }
	}
	/// <summary>
	/// Replaces node with a freshly loaded skill-icon prefab: it saves node's layout and sibling
	/// index, loads the prefab under the same parent, copies the layout over, destroys node and
	/// restores the index. node is gone afterwards, so callers should keep the returned Button or
	/// find the new object again. Returns null for a null node, and null when the prefab has no
	/// Button.
	/// </summary>
	public static UnityEngine.UI.Button ChangeSkillIcon(UnityEngine.Transform node,
		ISkillUISupport  skill,
		bool             disableButtonComponent    = true,
		int              size                      = -1,
		bool             showType                  = false,
		int              level                     = -1,
		LevelColor       levelNumColor             = LevelColor.White)
	{
		// Unity's overloaded bool operator also treats a destroyed Transform as false here.
		if (!node) { return null; }

		UnityEngine.UI.Button spawnedButton = null;

		// サイズが指定されていない場合から判断する

		if (size < 0) 
		{
			// A negative size is read from the node's own name: the ten characters from index 7
			// must parse as an integer, or int.Parse throws.
			size = int.Parse(node.gameObject.name.Substring(7, 10));
		}

		// 元のをバックアップ
		var rtBackup = CIconUtility.RectTransformBackup.Get(node as UnityEngine.RectTransform);
		// The cast to RectTransform gives null for a plain Transform, and Get would then throw, so
		// node must be a UI element.
		var siblingIndex = node.GetSiblingIndex();

		// Prefab読み込み
		string prefabPath = string.Format("{0}_{1}x{2}.prefab", _GetSkillIconPrefab(skill.Genre), size, size);
		// Example: the rotation genre at size 144 gives "Icon_Ro_144x144.prefab". The prefab is
		// created directly under node.parent.
		var prefab = SelbeDex.CResource.LoadPrefab(prefabPath, prefabPath, node.parent, SelbeDex.UtDefine.EAssetBundleType.UI_Common);

		// Button取得
		UnityEngine.UI.Button[] buttons = prefab.GetComponentsInChildren<UnityEngine.UI.Button>();
		// Disabling the buttons does not stop the first one from being returned, so callers can
		// re-enable or wire it up themselves.
		if(disableButtonComponent)
		{
			foreach(var button in buttons)
			{
				button.enabled = false;
			}
		}
		// Only the first Button in hierarchy order is returned; any others stay reachable only
		// through the prefab.
		if(buttons.Length >= 1) spawnedButton = buttons[0];

		// 元のをバックアップしたものを反映させる。
		CIconUtility.RectTransformBackup.Set(prefab.transform as UnityEngine.RectTransform, rtBackup);

		// 元のを削除
		node.SetParent(null);
		// Object.Destroy is deferred to the end of the frame. Detaching node first takes it out of
		// the parent's child list immediately, so the SetSiblingIndex below counts positions
		// without it.
		UnityEngine.Object.Destroy(node.gameObject);

		// Restores the position node held, so sibling-ordered layouts keep the same order after
		// the swap.
		prefab.transform.SetSiblingIndex(siblingIndex);

		// スキルアイコン設定
		var image_icon = prefab.transform.Find("Base/Image_Icon").gameObject.GetComponent<UnityEngine.UI.Image>();
		if (image_icon)
		{
			// Example: skill.Icon "abc" loads "Skill/abc.png" from the common icon bundle.
			var path = "Skill/" + skill.Icon + ".png";
			image_icon.sprite = SelbeDex.CResource.LoadSpriteCreate(path, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}

		// スキル種別アイコン設定
		if(size == 144)
		{
			// Only the 144-pixel prefab variant has type and level text nodes; at other sizes
			// showType, level and levelNumColor are not used.
			UnityEngine.Transform textType = prefab.transform.Find("Base/Text_Skill_Type");
			if(textType != null)
			{
				textType.gameObject.SetActive(showType);
			}
			UnityEngine.Transform textLevel = prefab.transform.Find("Base/Text_Skill_Lv");
			if(textLevel != null)
			{
				// A level of 0 or less hides the text, but the text is still written, so "0" or
				// "-1" sits inside the hidden object.
				textLevel.gameObject.SetActive(level > 0);
				string colorText = "#FFFFFF";
				// Example: level 3 with Yellow gives "<color=#FDE249>3</color>", which TMP renders
				// as rich text. White and any unlisted value use "#FFFFFF".
				if(levelNumColor == LevelColor.Glay){ colorText = "#BFBFBF"; }
				if(levelNumColor == LevelColor.Yellow){ colorText = "#FDE249"; }
				textLevel.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("<color={0}>{1}</color>", colorText, level);
			}
		}

	return spawnedButton;
	}
	/// <summary>
	/// Returns the prefab prefix for a skill genre. The first call fills the shared map, and later
	/// calls only read it.
	/// </summary>
	private static string _GetSkillIconPrefab(string skillGenre)
	{
		if (_skillGenreIconBase == null)
		{
			// The map is filled without locking, so the first call is assumed to come from one
			// thread, such as Unity's main thread.
			_skillGenreIconBase = new Dictionary<string, string>();
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_ROTATION] 		= "Icon_Ro";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_PASSIVE] 		= "Icon_Pa";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_SUPPORT] 		= "Icon_Su";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_ACTIVE] 		= "Icon_Ac";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_COMBINATION]	= "Icon_Co";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_SPECIAL]		= "Icon_Sp";
			// Fragment skills reuse the combination prefab prefix.
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_FRAGMENT]		= "Icon_Co";
			_skillGenreIconBase[DSkillDefine.SKILL_GENRE_HERO]		    = "Icon_He";
		}

		var prefabFilePath = "";
		// On a miss TryGetValue sets prefabFilePath to null, overwriting the "" initialiser.
		// string.Format in ChangeSkillIcon renders null as empty, giving a path such as
		// "_144x144.prefab".
		_skillGenreIconBase.TryGetValue(skillGenre, out prefabFilePath);
		return prefabFilePath;
	}



	/// <summary>
	/// Shows the possession area and fills its total and gained counts. A negative value hides the
	/// matching text, which is why the reward setters default both to -1. Example: possession 1234
	/// and add 5 give "×" plus the ChangeCommaNumberL text of 1234, and "(+" plus that of 5 plus
	/// ")".
	/// </summary>
	public static void SetRewardIconPossession(UnityEngine.Transform node, long add, long possession){
		node.Find("Possession_Count").gameObject.SetActive(true);

		TMPro.TMP_Text textPossession = node.Find("Possession_Count/Text_possession_total").gameObject.GetComponent<TMPro.TMP_Text>();
		// Zero still counts as a value to show, so an owned total of 0 displays.
		if(possession >= 0){
			textPossession.gameObject.SetActive(true);
			textPossession.text = "×" + SelbeDex.CString.ChangeCommaNumberL(possession);
		}else{
			textPossession.gameObject.SetActive(false);
		}

		TMPro.TMP_Text textGet = node.Find("Possession_Count/Text_possession_get").gameObject.GetComponent<TMPro.TMP_Text>();
		// A gain of 0 displays as "(+0)"; only negative values hide it.
		if(add >= 0){
			textGet.gameObject.SetActive(true);
			textGet.text = "(+" + SelbeDex.CString.ChangeCommaNumberL(add) + ")";
		}else{
			textGet.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reward slots hold three sibling subtrees, Item, Chara and Fragment, under "Image/Img_Icon".
	/// Each ChangeRewardTo* method turns on one, turns off the other two, fills the active one,
	/// sets the possession counts and clears the Total_Count text. A null item leaves the slot
	/// untouched.
	/// </summary>
	public static void ChangeRewardToItem160x160(UnityEngine.Transform node, DItemSettingData item, long add = -1, long possession = -1)
	{
		if(item == null )
		{
			return;
		}
		// The Item node is activated both here and again below; all three named children must
		// exist.
		node.Find("Image/Img_Icon/Item").gameObject.SetActive(true);
		node.Find("Image/Img_Icon/Chara").gameObject.SetActive(false);
		node.Find("Image/Img_Icon/Fragment").gameObject.SetActive(false);
		UnityEngine.Transform iconNode = node.Find("Image/Img_Icon/Item");
		iconNode.gameObject.SetActive(true);
		ChangeItemListIcon(iconNode, item, false, false);
		SetRewardIconPossession(node, add, possession);
		// ChangeItemListIcon already hid Text_Sort through the same path, so this second call has
		// no effect when the child exists.
		iconNode.Find("Text_Sort")?.gameObject.SetActive(false);
		node.Find("Total_Count/Text_possession_total").GetComponent<TMPro.TMP_Text>().text = ""; //空
	}


	/// <summary>
	/// Fills the item slot from a bare image id with no item record. Both possession counts are
	/// hidden by passing -1.
	/// </summary>
	public static void ChangeRewardToItem160x160AsThumbnail(
		UnityEngine.Transform node,
		string    image_id)
	{
		node.Find("Image/Img_Icon/Chara").gameObject.SetActive(false);
		node.Find("Image/Img_Icon/Fragment").gameObject.SetActive(false);
		UnityEngine.Transform iconNode = node.Find("Image/Img_Icon/Item");
		// Unlike ChangeRewardToItem160x160 there is no null guard, so image_id must not be null;
		// ChangeItemListIconThumbnail calls StartsWith on it.
		iconNode.gameObject.SetActive(true);
		ChangeItemListIconThumbnail(iconNode, image_id);
		SetRewardIconPossession(node, -1, -1);
		iconNode.Find("Text_Sort")?.gameObject.SetActive(false);
		node.Find("Total_Count/Text_possession_total").GetComponent<TMPro.TMP_Text>().text = ""; //空
	}
	
	/// <summary>
	/// Same slot switch as the item version, but the icon is filled from an illusion stone record;
	/// a null stone leaves the slot untouched.
	/// </summary>
	public static void ChangeRewardToStone160x160(UnityEngine.Transform node, DItemIllusionStoneData stone, long add = -1, long possession = -1)
	{
		if(stone == null )
		{
			return;
		}
		node.Find("Image/Img_Icon/Chara").gameObject.SetActive(false);
		node.Find("Image/Img_Icon/Fragment").gameObject.SetActive(false);
		UnityEngine.Transform iconNode = node.Find("Image/Img_Icon/Item");
		iconNode.gameObject.SetActive(true);
		ChangeItemListIconToStone(iconNode, stone);
		SetRewardIconPossession(node, add, possession);
		iconNode.Find("Text_Sort")?.gameObject.SetActive(false);
		node.Find("Total_Count/Text_possession_total").GetComponent<TMPro.TMP_Text>().text = ""; //空
	}

	/// <summary>
	/// Character reward slot. It forwards rebuild, ex, lock and new flags to ChangeCharaIcon
	/// without reuse sprites, then hides the slot's bonus marker.
	/// </summary>
	public static void ChangeRewardToChara160x160(UnityEngine.Transform node,
		DCharacterData   chara,
		int              rebuildProgress = 0,
		int              exRebuild = 0,
		bool isLocked = false,
		bool isNew = false,
		long add = -1,
		long possession = -1)
	{
		if (chara == null)
		{
			return;
		}
		node.Find("Image/Img_Icon/Item").gameObject.SetActive(false);
		node.Find("Image/Img_Icon/Fragment").gameObject.SetActive(false);
		UnityEngine.Transform iconNode = node.Find("Image/Img_Icon/Chara");
		iconNode.gameObject.SetActive(true);
		ChangeCharaIcon(iconNode, chara, rebuildProgress, exRebuild, isLocked, isNew, null);
		SetRewardIconPossession(node, add, possession);
		// Runs after ChangeCharaIcon, so it overrides whatever state the icon prefab had.
		// "Bonus_character" must exist under Chara.
		iconNode.Find("Bonus_character").gameObject.SetActive(false);
		node.Find("Total_Count/Text_possession_total").GetComponent<TMPro.TMP_Text>().text = ""; //空
	}

	public static void ChangeRewardToFragment160x160(UnityEngine.Transform node,
		DFragmentData    fragment,
		bool             isFullAwaked = false,
		bool             isLocked = false,
		bool             isNew = false,
		long add = -1,
		long possession = -1)
	{
		if (fragment == null)
		{
			return;
		}
		node.Find("Image/Img_Icon/Item").gameObject.SetActive(false);
		node.Find("Image/Img_Icon/Chara").gameObject.SetActive(false);
		UnityEngine.Transform iconNode = node.Find("Image/Img_Icon/Fragment");
		iconNode.gameObject.SetActive(true);
		ChangeFragmentIcon(iconNode, fragment, isFullAwaked, isLocked, isNew, null);
		SetRewardIconPossession(node, add, possession);
		iconNode.Find("Bonus_character").gameObject.SetActive(false);
		node.Find("Total_Count/Text_possession_total").GetComponent<TMPro.TMP_Text>().text = ""; //空
	}


	/// <summary>
	/// Returns (illustration, rarity star, class, limit) file names: the same strings
	/// ChangeCharaIcon and ChangeHeroineIcon compare against CReuseSprite entries, so sprites
	/// registered under these names match. Rarity and class stay "" when rank is 0 or no type icon
	/// exists; the limit name is always filled.
	/// </summary>
	public static (string, string, string, string) GetCharaReuseFileName(CCharacters.CParameter chara_param)
	{
		(string, string, string, string) ret_fileName = ("", "", "", "");
		// Regular characters read rarity from their own record; heroines read it from the setting
		// at index m_Rebuild, as GetTypeIcon does.
		if (chara_param.m_Heroine == 0)
		{
			DCharacterData chara_data = chara_param.m_Data;

			// 画像
			ret_fileName.Item1 = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara_param);

			// タイプ
			string typeIcon = CIconUtility.GetTypeIcon(chara_data, chara_param.m_ExLv);
			if (!string.IsNullOrEmpty(typeIcon))
			{
				ret_fileName.Item3 = "Class/" + typeIcon + ".png";
			}

			// レア度
			// 星：レアリティに応じて変わる
			DCharacterRarityData rarity_data = DCharacterRarity.GetData(chara_data.m_sRarityID);
			// Example: rank 3, ex level 0 and rebuild 2 give "Rarity/com_ui_icon_rare_star_3.png"
			// and "Limit/com_ui_icon_rare_limit_2.png".
			if (rarity_data != null && rarity_data.GetRank() > 0)
			{
				ret_fileName.Item2 = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(chara_data.m_sRarityID, chara_param.m_ExLv > 0) + ".png";
			}
			// 限界マークはリビルド回数で決まる
			ret_fileName.Item4 = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", chara_param.m_Rebuild );
		}
		else
		{
			DHeroineData heroData = chara_param.m_HeroineData;
			
			// 画像
			ret_fileName.Item1 = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara_param);
			
			// タイプ
			DHeroineSettingData heroSetData = DHeroineSetting.GetData(heroData.m_sHeroineSetID[chara_param.m_Rebuild]);
			// m_Rebuild is used as the setting index both here and in the heroSetData lookup
			// above, so it must be in range for m_sHeroineSetID.
			string typeIcon = CIconUtility.GetTypeIcon(heroData, chara_param.m_Rebuild, chara_param.m_ExLv);
			if (!string.IsNullOrEmpty(typeIcon))
			{
				ret_fileName.Item3 = "Class/" + typeIcon + ".png";
			}
			
			// レア度
			// 星：レアリティに応じて変わる
			if (heroSetData != null)
			{
				DCharacterRarityData rarity_data = DCharacterRarity.GetData(heroSetData.m_sRarityID);
				// The rarity record for a heroine setting is read without a null check, so the
				// rarity id must resolve.
				if (rarity_data.GetRank() > 0)
				{
					ret_fileName.Item2 =  "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(heroSetData.m_sRarityID, chara_param.m_ExLv > 0) + ".png";
				}
			}
			// 限界マークはリビルド回数で決まる
			ret_fileName.Item4 = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", chara_param.m_Rebuild );
		}

		return ret_fileName;
	}

	private static void UnloadSprite(UnityEngine.Sprite spr)
	{
	}

	/// <summary>
	/// Picks the character or heroine path from m_Heroine and passes the illustration name derived
	/// from the full parameter, so parameter-specific variants reach the icon.
	/// </summary>
	public static void ChangeCharaIcon(
		UnityEngine.Transform    node,
		CCharacters.CParameter   chara,
		bool                     isLocked,
		bool                     isNew,
		CIconUtility.CReuseSprite reuse = null)
	{
		if (chara.m_Heroine == 0)
		{
			CIconUtility.ChangeCharaIcon(node, chara.m_Data, CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara), chara.m_Rebuild, chara.m_ExLv, isLocked, isNew, reuse);
		}
		else
		{
			CIconUtility.ChangeHeroineIcon(node, chara.m_HeroineData, CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara), chara.m_Rebuild, chara.m_ExLv, 
				isLocked, isNew, reuse);
		}
	}

	/// <summary>
	/// Without a parameter object, the illustration name is derived from the character id and
	/// rebuild count only.
	/// </summary>
	public static void ChangeCharaIcon(
		UnityEngine.Transform    node,
		DCharacterData   chara,
		int              rebuildProgress,
		int              exRebuild,
		bool             isLocked,
		bool             isNew,
		CIconUtility.CReuseSprite reuse = null)
    {
        CIconUtility.ChangeCharaIcon(
	        node,
	        chara,
	        CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara.m_sID, rebuildProgress),
	        rebuildProgress,
	        exRebuild,
	        isLocked,
	        isNew,
	        reuse);
	}
	/// <summary>
	/// Fills a character icon node: new and lock flags, rarity stars, limit mark, thumbnail, class
	/// icon, then base and frame sprites in the rarity colour. It returns without changes when the
	/// character is null or has no setting at m_sCharaSetID[rebuildProgress]. Each sprite is first
	/// looked up by file name in the matching reuse list.
	/// </summary>
	public static void ChangeCharaIcon(
		UnityEngine.Transform    node,
		DCharacterData   chara,
		string           image,
		int              rebuildProgress,
		int              exRebuild,
		bool             isLocked,
		bool             isNew,
		CIconUtility.CReuseSprite reuse = null)
	{
		if(chara == null)
		{
			return;
		}

		// rebuildProgress must be a valid index into m_sCharaSetID, or this line throws before the
		// null check.
		if (DCharacterSetting.GetData(chara.m_sCharaSetID[rebuildProgress]) == null) {
			return;
		}

		bool file_reuse = false;


		// Some prefabs wrap the parts in an "Object" child and others hold them directly. Every
		// Find below is made relative to whichever root exists.
		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}
		// Other setters also hide Text_Sort, so SetSortModeText has to run after them to keep the
		// sort label visible.
		objectRoot.Find("Text_Sort")?.gameObject.SetActive(false);

		// new
		objectRoot.Find("Icon_New").gameObject.SetActive(isNew);

		// lock
		objectRoot.Find("Icon_Lock").gameObject.SetActive(isLocked);

		// レアリティ
		DCharacterRarityData rarity_data = DCharacterRarity.GetData(chara.m_sRarityID);

		// A missing rarity record or rank 0 hides the stars; only ranks of 1 and up show them.
		if (rarity_data != null && rarity_data.GetRank() > 0)
		{
			UnityEngine.GameObject icon_rare = objectRoot.Find("Icon_Rare").gameObject;

			icon_rare.SetActive(true);
			file_reuse = false;
			// The ex flag follows exRebuild > 0, matching the threshold that GetCharaReuseFileName
			// uses for m_ExLv.
			string rarity_icon = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(chara.m_sRarityID, exRebuild > 0) + ".png";

			// List.Find on (string, Sprite) tuples returns (null, null) on a miss, so a null Item2
			// means the sprite is loaded from the bundle instead.
			if (reuse != null && reuse.m_Rarity != null)
			{
				// Matching is an exact, case-sensitive string comparison on the full path
				// including "Rarity/" and ".png".
				var sp_info = reuse.m_Rarity.Find((a) => a.Item1 == rarity_icon);
				if (sp_info.Item2 != null)
				{
					icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(rarity_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}

		// 限界突破
		UnityEngine.GameObject icon_limit = objectRoot.Find("Icon_Limit").gameObject;
		// The limit mark is activated for every rebuild count, including 0, which loads
		// "Limit/com_ui_icon_rare_limit_0.png".
		icon_limit.SetActive(true);
		{
			file_reuse = false;
			// Example: rebuildProgress 2 looks for "Limit/com_ui_icon_rare_limit_2.png" in
			// reuse.m_Limit.
			string limit_icon = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", rebuildProgress);
			if (reuse != null)
			{
				var sp_info = reuse.m_Limit.Find((a) => a.Item1 == limit_icon);
				if (sp_info.Item2 != null)
				{
					icon_limit.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				icon_limit.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(limit_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}
		}

		// アイコン
		file_reuse = false;
		// The thumbnail reuse entry is matched by the whole image path passed in, not by the
		// character id.
		if (reuse != null && reuse.m_Icon != null)
		{
			var sp_info = reuse.m_Icon.Find((a) => a.Item1 == image);
			if (sp_info.Item2 != null)
			{
				objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
				file_reuse = true;
			}
		}
		objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(image, SelbeDex.UtDefine.EAssetBundleType.Character_Icon);

		// タイプ
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(chara.m_sRarityID, exRebuild);
		string typeIcon = CIconUtility.GetTypeIcon(chara, exRebuild);
		// An empty type name, meaning no type record, hides Icon_Type instead of loading
		// "Class/.png".
		if (!string.IsNullOrEmpty(typeIcon))
		{
			var typeicon = "Class/" + typeIcon + ".png";
			file_reuse = false;
			if (reuse != null && reuse.m_Type != null)
			{
				var sp_info = reuse.m_Type.Find((a) => a.Item1 == typeicon);
				if (sp_info.Item2 != null)
				{
					objectRoot.Find("Icon_Type").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				UnityEngine.Sprite spr = SelbeDex.CResource.LoadSpriteCreate(typeicon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
				objectRoot.Find("Icon_Type").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = spr;
			}
			objectRoot.Find("Icon_Type").gameObject.SetActive(true);
		}
		else
		{
			objectRoot.Find("Icon_Type").gameObject.SetActive(false);
		}

		// ベース
		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		// ".png" is appended and then stripped again because the atlas lookup uses bare names.
		// Example: Gold gives "com_ui_icon_rare_base_gold" from the "CommonUI" atlas.
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		// 枠
		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		// Frame names come from GetIconFrame, which returns "" for Unassign, giving an empty atlas
		// name. Character rarities do not produce Unassign.
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));
	}


	/// <summary>
	/// Toggles one named part of an icon, looking under "Object" first and then on the node itself.
	/// A missing child is ignored through the null-conditional calls.
	/// </summary>
	public static void SwitchChrNode(UnityEngine.Transform node, string name, bool sw)
	{
		UnityEngine.Transform objectRoot = node.Find("Object");
		if (objectRoot == null)
		{
			objectRoot = node;
		}

		// Transform.Find returns a true null when nothing matches, so the ?. operators here do
		// skip missing children.
		objectRoot?.Find(name)?.gameObject.SetActive(sw);
		
	}

	/// <summary>
	/// Heroine counterpart of the id-based character overload: the illustration name comes from
	/// heroine id and rebuild count.
	/// </summary>
	public static void ChangeHeroineIcon(
		UnityEngine.Transform    node,
		DHeroineData     heroine,
		int              rebuildProgress,
		int              exRebuild,
		bool             isLocked,
		bool             isNew,
		CIconUtility.CReuseSprite reuse = null)
    {
        CIconUtility.ChangeHeroineIcon(
	        node,
	        heroine,
	        CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, heroine.m_sID, rebuildProgress),
	        rebuildProgress,
	        exRebuild,
	        isLocked,
	        isNew,
	        reuse);
	}

	/// <summary>
	/// Heroine version of the character icon setter. Rarity and type come from the heroine setting
	/// at index rebuildProgress, and the method returns early when the heroine or that setting is
	/// missing. Unlike the character version, it leaves Icon_Limit's active state unchanged and
	/// only swaps its sprite.
	/// </summary>
	public static void ChangeHeroineIcon(
		UnityEngine.Transform    node,
		DHeroineData     heroine,
		string image,
		int              rebuildProgress,
		int              exRebuild,
		bool             isLocked,
		bool             isNew,
		CIconUtility.CReuseSprite reuse = null)
	{
		if(heroine == null)
		{
			return;
		}

		// rebuildProgress must be within m_sHeroineSetID, or the index throws before the null
		// check.
		DHeroineSettingData heroineSet = DHeroineSetting.GetData(heroine.m_sHeroineSetID[rebuildProgress]);
		if (heroineSet == null){
			return;
		}

		bool file_reuse = false;

		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}
		objectRoot.Find("Text_Sort")?.gameObject.SetActive(false);

		// new
		objectRoot.Find("Icon_New").gameObject.SetActive(isNew);

		// lock
		objectRoot.Find("Icon_Lock").gameObject.SetActive(isLocked);

		// レアリティ
		if (DCharacterRarity.GetData(heroineSet.m_sRarityID).GetRank() > 0)
		{
			// Reached only when the setting's rarity id resolves in DCharacterRarity with a rank
			// above 0; the GetData result is used without a null check.
			UnityEngine.GameObject icon_rare = objectRoot.Find("Icon_Rare").gameObject;
			icon_rare.SetActive(true);
			file_reuse = false;
			string rarity_icon = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(heroineSet.m_sRarityID, exRebuild > 0) + ".png";
			if (reuse != null && reuse.m_Rarity != null)
			{
				var sp_info = reuse.m_Rarity.Find((a) => a.Item1 == rarity_icon);
				if (sp_info.Item2 != null)
				{
					icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(rarity_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}		
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}

		// 限界突破
		UnityEngine.GameObject icon_limit = objectRoot.Find("Icon_Limit").gameObject;
		{
			// Here a null m_Limit list is treated like no reuse, and the sprite is loaded from the
			// bundle.
			file_reuse = false;
			string limit_icon = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", rebuildProgress);
			if (reuse != null && reuse.m_Limit != null)
			{
				var sp_info = reuse.m_Limit.Find((a) => a.Item1 == limit_icon);
				if (sp_info.Item2 != null )
				{
					icon_limit.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				icon_limit.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(limit_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}
		}

		// アイコン
		file_reuse = false;
		if( reuse != null && reuse.m_Icon != null)
		{
			var sp_info = reuse.m_Icon.Find((a) => a.Item1 == image);
			if (sp_info.Item2 != null )
			{
				objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
				file_reuse = true;
			}
		}
		if(!file_reuse)
		{
			objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(image, SelbeDex.UtDefine.EAssetBundleType.Character_Icon);
		}

		// タイプ
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(heroineSet.m_sRarityID, exRebuild);
		// Type and colour both use the setting at rebuildProgress, so the class icon can differ
		// from one rebuild stage to the next.
		string typeIcon = CIconUtility.GetTypeIcon(heroine, rebuildProgress, exRebuild);

		if (!string.IsNullOrEmpty(typeIcon))
		{
			string typeicon = "Class/" + typeIcon + ".png";

			file_reuse = false;
			if (reuse != null && reuse.m_Type != null)
			{
				var sp_info = reuse.m_Type.Find((a) => a.Item1 == image);
				if (sp_info.Item2 != null)
				{
					objectRoot.Find("Icon_Type").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if(!file_reuse)
			{
				UnityEngine.Sprite spr = SelbeDex.CResource.LoadSpriteCreate(typeicon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
				objectRoot.Find("Icon_Type").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = spr;
			}
			objectRoot.Find("Icon_Type").gameObject.SetActive(true);
		}
		else
		{
			objectRoot.Find("Icon_Type").gameObject.SetActive(false);
		}

		// ベース
		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		// 枠
		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));
	}

	/// <summary>
	/// Returns (fragment icon, rarity star) names matching the keys ChangeFragmentIcon looks up in
	/// a CReuseSprite. Example: m_sImage "abc" at rank 2 gives "abc/abc_icon.png" and
	/// "Rarity/com_ui_icon_rare_star_2.png".
	/// </summary>
	public static (string, string) GetFragmentReuseFileName(CFragments.CParameter fragment_param)
	{
		(string, string) ret_fileName = ("", "");
		DFragmentData fragment_data = fragment_param.m_Data;

		// 因子アイコン
		ret_fileName.Item1 = fragment_data.m_sImage + "/" + fragment_data.m_sImage + "_icon.png";

		// レア度
		DFragmentRarityData rarity_data = DFragmentRarity.GetData(fragment_data.m_sRarity);
		// The rarity record is used without a null check, so m_sRarity must resolve. Rank 0 leaves
		// the star name empty.
		if (rarity_data.GetRank() > 0)
		{
			// Fragment stars have no ex variant; the suffix is only the rank.
			ret_fileName.Item2 = string.Format("Rarity/com_ui_icon_rare_star_{0}.png", rarity_data.GetRank());
		}

		return ret_fileName;
	}

    /// <summary>
    /// Derives the flags from the fragment's owned state: locked when m_PrtcFlag is non-zero unless
    /// forceDisableLock is set, and fully awakened when m_Release equals m_ReleaseMax. No reuse
    /// sprites are passed.
    /// </summary>
    static public void ChangeFragmentIcon(
		UnityEngine.Transform         node,
		CFragments.CParameter fragment,
		bool                  isNew,
		bool                  forceDisableLock = false)
	{
		// forceDisableLock hides the lock marker without touching m_PrtcFlag.
		var lockFlag = fragment.m_PrtcFlag != 0 && !forceDisableLock;
		ChangeFragmentIcon(node,
			fragment.m_Data,
			fragment.m_Release == fragment.m_ReleaseMax,
			lockFlag,
			isNew);
	}
	/// <summary>
	/// Fills a fragment icon: status markers, rarity stars, base and frame in the fragment's
	/// colour, and the fragment image. On fragment nodes Icon_Limit marks full awakening instead of
	/// a rebuild count. A null fragment leaves the node untouched.
	/// </summary>
	static public void ChangeFragmentIcon(
		UnityEngine.Transform    node,
		DFragmentData    fragment,
		bool             isFullAwaked,
		bool             isLocked,
		bool             isNew,
        CIconUtility.CReuseSprite reuse = null)
	{
		if(fragment == null)
		{
			return;
		}

		bool file_reuse = false;

		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}
		// Text_Sort is required here; a node without it throws, unlike the character setter's
		// null-conditional form.
		objectRoot.Find("Text_Sort").gameObject.SetActive(false);
		objectRoot.Find("Icon_New").gameObject.SetActive(isNew);
		objectRoot.Find("Icon_Lock").gameObject.SetActive(isLocked);
		objectRoot.Find("Icon_Limit").gameObject.SetActive(isFullAwaked);
		// Fragments have no class icon; the node is hidden if the prefab has one.
		objectRoot.Find("Icon_Type")?.gameObject.SetActive(false);

		DFragmentRarityData rarity_data = DFragmentRarity.GetData(fragment.m_sRarity);
		// The rarity record must resolve, since GetRank is called on it directly.
		if (rarity_data.GetRank() > 0)
		{
			string rarity_icon = string.Format("Rarity/com_ui_icon_rare_star_{0}.png", rarity_data.GetRank());
			UnityEngine.GameObject icon_rare = objectRoot.Find("Icon_Rare").gameObject;
			icon_rare.SetActive(true);
			file_reuse = false;
			if (reuse != null && reuse.m_Rarity != null)
			{
				var sp_info = reuse.m_Rarity.Find((a) => a.Item1 == rarity_icon);
				if (sp_info.Item2 != null)
				{
					icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
					file_reuse = true;
				}
			}
			if (!file_reuse)
			{
				icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(rarity_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}			
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}

		// Fragment colour uses row 0 only, so ranks 1–2 Copper, 3 Silver and 4–5 Gold.
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(fragment.m_sRarity, 0);
		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));
		// 因子アイコン
		string faceicon = fragment.m_sImage + "/" + fragment.m_sImage + "_icon.png";
		// The fragment image comes from the Fragment bundle, not the common icon bundle used for
		// stars.
		file_reuse = false;
		if(reuse != null && reuse.m_Icon != null)
		{
			var sp_info = reuse.m_Icon.Find((a) => a.Item1 == faceicon);
			if (sp_info.Item2 != null)
			{
				objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sp_info.Item2;
				file_reuse = true;
			}
		}
		objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(faceicon, SelbeDex.UtDefine.EAssetBundleType.Fragment);
	}

	/* ============================================================================ */
	/*!	@brief	SetupMonotone
		 		モノトーンのセットアップ
		 
		@param[in]	mono	モノトーンにするかどうか(true:モノトーン)
		@param[in]	exclusionNode	モノトーン除外対象のnode名（配列で複数指定可能）
		 
		 
		@retval	なし
		*/
	public static void SetupMonotone(UnityEngine.Transform unit, bool mono, params string[] exclusionNode)
	{
		// Called without includeInactive, GetComponentsInChildren skips Images under inactive
		// objects, so those do not get the monotone setting until this runs again after they
		// become active.
		foreach(UnityEngine.UI.Image image in unit.gameObject.GetComponentsInChildren<UnityEngine.UI.Image>())
		{
			// Exclusions match the Image's GameObject name exactly and apply at every depth, not
			// just to direct children.
			if( System.Array.IndexOf( exclusionNode, image.name ) < 0 )
			{
				UISwitchMono switchMono = image.gameObject.GetComponent<UISwitchMono>();
				if(switchMono == null)
				{
					switchMono = image.gameObject.AddComponent<UISwitchMono>();
				}
				// Components added here stay on the objects, so a later call with mono false is
				// needed to clear the effect.
				switchMono.mParam = (mono) ? 1.0f : 0.0f;
			}
		}
	}
	
	/// <summary>
	/// Fills an item icon from its setting record: thumbnail, base and frame in the item's rarity
	/// colour, lock, and a class icon when the item names a type. item must not be null; only node
	/// is checked.
	/// </summary>
	public static void ChangeItemListIcon(UnityEngine.Transform node, DItemSettingData item, bool isLocked = false, bool isNew = false)
	{
		if(node == null)
		{
			return;
		}
		// Looked up on node itself, not under "Object", so a Text_Sort inside "Object" is not
		// hidden by this call.
		node.Find("Text_Sort")?.gameObject.SetActive(false);
		// アイテム情報
		string imgPath = "Item/"+item.m_sIcon+".png";

		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		// Item prefabs name the thumbnail either "Icon_Thumbnail" or "Icon_Item"; one of the two
		// must exist.
		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		if(!iconThumbnail)
		{
			iconThumbnail = objectRoot.Find("Icon_Item");
		}

		UnityEngine.Sprite image = SelbeDex.CResource.LoadSprite(imgPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		// A missing sprite hides the thumbnail instead of showing an empty image.
		if ( image == null ) {
			iconThumbnail.gameObject.SetActive( false );
		}
		else {
			iconThumbnail.gameObject.SetActive( true );
			var thumbnail_comp = iconThumbnail.gameObject.GetComponent<UnityEngine.UI.Image>();
			if(thumbnail_comp.sprite != null)UnloadSprite(thumbnail_comp.sprite);
			thumbnail_comp.sprite = image;
		}
		
		// Items can resolve to Unassign, which selects the fallback base sprite from GetIconBase.
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(item.m_sRarityID, 0);
		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";

		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));
		// フレーム
		// コモンの場合はフレーム非表示
		if( rarityColor == ERarityColor.Unassign) {
			// With Unassign the frame is hidden and Icon_New is not touched, so it keeps whatever
			// state it had before.
			objectRoot.Find("Frame").gameObject.SetActive(false);
		}
		else
		{
			objectRoot.Find("Frame").gameObject.SetActive(true);
			var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
			objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));
			// NEW
			objectRoot.Find("Icon_New").gameObject.SetActive(isNew);
		}
		// ロック
		objectRoot.Find("Icon_Lock").gameObject.SetActive(isLocked);
		// タイプ
		DCharacterTypeData charType = DCharacterType.GetData(item.m_sIconTypeSelect);
		// The class icon child may be "Icon_Type" or "Icon_Class"; one must exist.
		var iconType = objectRoot.Find("Icon_Type");
		if (!iconType)
		{
			iconType = objectRoot.Find("Icon_Class");
		}
		// charType is looked up again inside GetTypeIcon(item); this check only decides whether
		// the icon is shown.
		if(charType == null)
		{
			iconType.gameObject.SetActive(false);
		}
		else
		{
			var typeIconPath = "Class/" + CIconUtility.GetTypeIcon(item) + ".png";
			var icon_class  = iconType.gameObject;
			icon_class.SetActive(true);
			var image_cnomp = icon_class.GetComponent<UnityEngine.UI.Image>();
			if(image_cnomp.sprite != null)UnloadSprite(image_cnomp.sprite);
			image_cnomp.sprite = SelbeDex.CResource.LoadSprite(typeIconPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}
	}

	/// <summary>
	/// Shows a bare image id as an item icon without any item record. The thumbnail is hidden and
	/// the loaded image goes onto the Frame object; a missing image hides the frame. New, lock and
	/// type markers are all hidden.
	/// </summary>
	public static void ChangeItemListIconThumbnail(
		UnityEngine.Transform node,
		string      item_image)
	{
		if (node == null)
		{
			return;
		}
		// アイテム情報
		string imgPath = "Item/" + item_image + ".png";

		UnityEngine.Transform objectRoot = node.Find("Object");
		if (objectRoot == null)
		{
			objectRoot = node;
		}

		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		if (!iconThumbnail)
		{
			iconThumbnail = objectRoot.Find("Icon_Item");
		}
		// Hidden unconditionally; this layout shows the image through Frame.
		iconThumbnail.gameObject.SetActive(false);
		
		var baseiconName = "item_icon_001.png";
		// Ids starting with "pack_thumbnail_" get the material base; all others get the same base
		// GetIconBase uses for Unassign.
		if (item_image.StartsWith("pack_thumbnail_"))
		{
			baseiconName = "com_ui_icon_rare_base_material.png";
		}

		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));
		var iframe         = objectRoot.Find("Frame").gameObject;

		// Loaded with LoadSprite, the same call ChangeItemListIcon uses for item art.
		UnityEngine.Sprite image = SelbeDex.CResource.LoadSprite(imgPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		if (image == null) {
			iframe.SetActive( false );
		}
		else {
			iframe.SetActive( true );
			iframe.GetComponent<UnityEngine.UI.Image>().sprite = image;
		}
		// NEW
		objectRoot.Find("Icon_New").gameObject.SetActive(false);
		// ロック
		objectRoot.Find("Icon_Lock").gameObject.SetActive(false);
		// タイプ
		objectRoot.Find("Icon_Type").gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Shows an illusion stone as an item icon with the fixed "item_base" base and every overlay
	/// hidden. stone must not be null; only node is checked.
	/// </summary>
	public static void ChangeItemListIconToStone(UnityEngine.Transform node, DItemIllusionStoneData stone)
	{
		if(node == null)
		{
			return;
		}

		// アイテム情報
		string imgPath = "Item/"+stone.m_sIconImg+".png";

		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		if(!iconThumbnail)
		{
			iconThumbnail = objectRoot.Find("Icon_Item");
		}
		iconThumbnail.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(imgPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		iconThumbnail.gameObject.SetActive(true);
		
		// Stones have no rarity colour here; the base is a fixed atlas name.
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", "item_base");

		// フレーム
		objectRoot.Find("Frame").gameObject.SetActive(false);
		// NEW
		objectRoot.Find("Icon_New").gameObject.SetActive(false);
		// ロック
		objectRoot.Find("Icon_Lock").gameObject.SetActive(false);
		// タイプ
		var iconType = objectRoot.Find("Icon_Type");
		if (!iconType)
		{
			iconType = objectRoot.Find("Icon_Class");
		}
		iconType.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows a hero fragment as an item with the fixed "item_base" base and a new marker; frame and
	/// lock are hidden. The thumbnail's active state and the type icon are left as they were. hfrag
	/// must not be null.
	/// </summary>
	public static void ChangeItemListIconToHeroFragment(UnityEngine.Transform node, DHeroFragmentData hfrag, bool isNew)
	{
		if(node == null)
		{
			return;
		}

		// アイテム情報
		string imgPath = "Item/"+hfrag.m_sImg+".png";

		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		if(!iconThumbnail)
		{
			iconThumbnail = objectRoot.Find("Icon_Item");
		}
		// Uses LoadSpriteCreate rather than LoadSprite, the variant the character setters use for
		// stars and limits.
		iconThumbnail.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(imgPath,  SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", "item_base");

		// フレーム
		objectRoot.Find("Frame").gameObject.SetActive(false);
		// NEW
		objectRoot.Find("Icon_New").gameObject.SetActive(isNew);
		// ロック
		objectRoot.Find("Icon_Lock").gameObject.SetActive(false);
	}

	/// <summary>
	/// Same heroine dispatch as ChangeCharaIcon, but targets the simpler list-row layout with no
	/// new, lock or reuse handling.
	/// </summary>
	public static void ChangeItemListIconToChara(UnityEngine.Transform node, CCharacters.CParameter chara)
	{
		if (chara.m_Heroine == 0)
		{
			CIconUtility.ChangeItemListIconToChara(node, chara.m_Data, CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara), chara.m_Rebuild, chara.m_ExLv);
		}
		else
		{
			CIconUtility.ChangeItemListIconToHeroine(node, chara.m_HeroineData, CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon, chara), chara.m_Rebuild, chara.m_ExLv);
		}
	}

	/// <summary>
	/// Derives the illustration name from character id and rebuild count before calling the full
	/// overload.
	/// </summary>
	public static void ChangeItemListIconToChara(
		UnityEngine.Transform node,
		DCharacterData   chara,
		int              rebuildProgress = 0,
		int              exRebuild = 0)
    {
        CIconUtility.ChangeItemListIconToChara(
	        node,
	        chara,
	        CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon,
		        chara.m_sID,
		        rebuildProgress), rebuildProgress, exRebuild);
	}
	/// <summary>
	/// Fills a list-row character icon: thumbnail, base and frame in the ex-adjusted colour, class
	/// icon and rarity stars. It returns early for a null node, a missing character setting at the
	/// given index, or a layout without "Icon_Thumbnail".
	/// </summary>
	public static void ChangeItemListIconToChara(
		UnityEngine.Transform node,
		DCharacterData   chara,
		string           image,
		int              rebuildProgress,
		int              exRebuild)
	{
		if(node == null)
		{
			return;
		}

		// chara must not be null, and rebuildProgress must be a valid index into m_sCharaSetID.
		if (DCharacterSetting.GetData(chara.m_sCharaSetID[rebuildProgress]) == null) {
			return;
		}

		// キャラアイコン情報
		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		// This layout requires "Icon_Thumbnail"; there is no "Icon_Item" fallback as in the item
		// setters.
		if(!iconThumbnail)
		{
			return;
		}
		
		iconThumbnail.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(image, SelbeDex.UtDefine.EAssetBundleType.Character_Icon);

		// ベースアイコン
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(chara.m_sRarityID, exRebuild);

		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		// フレーム
		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));

		// タイプ
		var typeiconName = "Class/" + CIconUtility.GetTypeIcon(chara, exRebuild) + ".png";
		// Icon_Type is required here; there is no "Icon_Class" fallback.
		var icon_class = objectRoot.Find("Icon_Type").gameObject;
		icon_class.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(typeiconName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		icon_class.SetActive(true);

		//レアリティ
		DCharacterRarityData rarity_data = DCharacterRarity.GetData(chara.m_sRarityID);
		if (rarity_data != null && rarity_data.GetRank() > 0)
		{
			string rarityName = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(chara.m_sRarityID, exRebuild > 0) + ".png";
			var icon_rare = objectRoot.Find("Icon_Rare").gameObject;
			icon_rare.SetActive(true);
			icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(rarityName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Heroine counterpart of the id-based list-row overload.
	/// </summary>
	public static void ChangeItemListIconToHeroine(UnityEngine.Transform node, DHeroineData heroine, int rebuildProgress, int exRebuild)
    {
        CIconUtility.ChangeItemListIconToHeroine(
	        node,
	        heroine,
	        CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Icon,
		        heroine.m_sID,
		        rebuildProgress), rebuildProgress, exRebuild);
	}
	/// <summary>
	/// Heroine list-row icon. Rarity and type come from the setting at index rebuildProgress, and
	/// the method returns early when that setting or "Icon_Thumbnail" is missing.
	/// </summary>
	public static void ChangeItemListIconToHeroine(UnityEngine.Transform node, DHeroineData heroine, string image, int rebuildProgress, int exRebuild)
	{
		if(node == null)
		{
			return;
		}
		DHeroineSettingData heroineSet = DHeroineSetting.GetData(heroine.m_sHeroineSetID[rebuildProgress]);
		if (heroineSet == null){
			return;
		}

		// キャラアイコン情報
		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		// Same early return as the character version when the layout lacks "Icon_Thumbnail".
		var iconThumbnail = objectRoot.Find("Icon_Thumbnail");
		if(!iconThumbnail)
		{
			return;
		}

		var thumb = iconThumbnail.gameObject.GetComponent<UnityEngine.UI.Image>();
		if(thumb.sprite != null)UnloadSprite(thumb.sprite);
		thumb.sprite = SelbeDex.CResource.LoadSprite(image, SelbeDex.UtDefine.EAssetBundleType.Character_Icon);

		// ベースアイコン
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(heroineSet.m_sRarityID, exRebuild);

		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		// フレーム
		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));

		// タイプ
		var typeiconName = "Class/" + CIconUtility.GetTypeIcon(heroine, rebuildProgress, exRebuild) + ".png";
		var icon_class = objectRoot.Find("Icon_Type").gameObject;
		icon_class.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(typeiconName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		icon_class.SetActive(true);

		//レアリティ
		DCharacterRarityData rarity_data = DCharacterRarity.GetData(heroineSet.m_sRarityID);
		if (rarity_data != null && rarity_data.GetRank() > 0)
		{
			string rarityName = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(heroineSet.m_sRarityID, exRebuild > 0) + ".png";
			var icon_rare = objectRoot.Find("Icon_Rare").gameObject;
			icon_rare.SetActive(true);
			icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(rarityName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Full awakening is computed the same way as in ChangeFragmentIcon, m_Release equal to
	/// m_ReleaseMax.
	/// </summary>
	public static void ChangeItemListIconToFragment(UnityEngine.Transform node, CFragments.CParameter fragment)
    {
        CIconUtility.ChangeItemListIconToFragment(node, fragment.m_Data, fragment.m_Release == fragment.m_ReleaseMax);
    }
    /// <summary>
    /// List-row fragment icon: stars, base and frame in the fragment colour, and the fragment
    /// image. isFullAwaked is accepted but not read in this method body.
    /// </summary>
    public static void ChangeItemListIconToFragment(UnityEngine.Transform node, DFragmentData fragment, bool isFullAwaked)
	{
		if(node == null)
		{
			return;
		}

		// 因子アイコン情報
		UnityEngine.Transform objectRoot = node.Find("Object");
		if(objectRoot == null)
		{
			objectRoot = node;
		}

		// fragment must not be null and its rarity must resolve; only node is checked.
		DFragmentRarityData rarity_data = DFragmentRarity.GetData(fragment.m_sRarity);
		if (rarity_data.GetRank() > 0)
		{
			string rarity_icon = string.Format("Rarity/com_ui_icon_rare_star_{0}.png", rarity_data.GetRank());
			var icon_rare      = objectRoot.Find("Icon_Rare").gameObject;
			icon_rare.SetActive(true);
			icon_rare.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSprite(rarity_icon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}
		else
		{
			objectRoot.Find("Icon_Rare").gameObject.SetActive(false);
		}

		// ベースアイコン
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(fragment.m_sRarity, 0);

		var baseiconName = CIconUtility.GetIconBase(rarityColor) + ".png";
		objectRoot.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(baseiconName));

		// フレーム
		var frameiconName = CIconUtility.GetIconFrame(rarityColor) + ".png";
		objectRoot.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));

		// 因子アイコン
		string faceicon = fragment.m_sImage + "/" + fragment.m_sImage + "_icon.png";
		var thumbnailicon = objectRoot.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>();
		if(thumbnailicon.sprite != null)UnloadSprite(thumbnailicon.sprite);
		thumbnailicon.sprite = SelbeDex.CResource.LoadSprite(faceicon, SelbeDex.UtDefine.EAssetBundleType.Fragment);
	}

	/// <summary>
	/// Fills a party-frame character card. When secret is false it writes level, special-skill
	/// level, rarity, artwork, class, frame, attack category and the skill-level rows. When secret
	/// is true it hides those parts and shows the unknown-guest art. Fragment equip state, stats,
	/// cost, event bonuses and the status layout are refreshed in both cases.
	/// </summary>
	public static void ChangeFrameChara(
		UnityEngine.Transform node,
		CCharacters.CParameter chara,
        CFragments.CParameter fragment,
		bool                  support,
		bool                  secret,
		bool                  cost_draw,
		bool                  cost_zero,
		bool                  skill_level1,
		Galvarex.MD.DEventMotherData eventMotherData = null)
	{
		UnityEngine.Transform node_pictureframe = node;

		// This layout nests buff and debuff under "Icon_Class/Buff_Debuff"; ChangeFrameCharaSet
		// expects them directly under "Icon_Class".
		UnityEngine.Transform node_buff = node_pictureframe.Find("Icon_Class/Buff_Debuff/Buff");
		UnityEngine.Transform node_debuff = node_pictureframe.Find("Icon_Class/Buff_Debuff/Debuff");

		node_buff   .gameObject.SetActive(false);
		node_debuff .gameObject.SetActive(false);


		// Stat values are still written in the secret case by ChangeFrameChara_UpdateFragment, so
		// hiding relies on FrameCharaStatus and the prefab layout.
		if ( secret == false ) 
		{
			// キャラのレベル
			UnityEngine.Transform node_level = node_pictureframe.Find("Text_Lv/Text_num");
			node_level.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("{0}", chara.m_Lv);

			// SPスキルのレベル
			UnityEngine.Transform node_spsklvl = node_pictureframe.Find("Icon_SpLv/Text");
			// skill_level1 greys the number with #A0A0A0 rich text and tints the icon to 50% grey.
			// Example: level 4 gives "<color=#A0A0A0>4</color>".
			node_spsklvl.gameObject.GetComponent<TMPro.TMP_Text>().text = skill_level1 ? "<color=#A0A0A0>" + chara.m_SSkill.m_Lv + "</color>" : string.Format("{0}", chara.m_SSkill.m_Lv);
			node_pictureframe.Find("Icon_SpLv/Icon").gameObject.GetComponent<UnityEngine.UI.Image>().color = skill_level1 ? new UnityEngine.Color(0.5f, 0.5f, 0.5f, 1.0f) : UnityEngine.Color.white;

			// レア度
			DCharacterRarityData rarity_data = chara.m_RarityData;

			UnityEngine.GameObject node_rarity = node_pictureframe.Find("Icon_Rarity").gameObject;
			// chara.m_RarityData must not be null. SetActive is called only when the state
			// actually changes.
			if (rarity_data.GetRank() > 0 )
			{
				// The star here comes from the "CommonUI" atlas under a BattlePreparation name,
				// not from the icon bundle that ChangeFrameCharaSet uses.
				string textfile = "BattlePreparation/com_ui_icon_rarity" + CIconUtility.GetRarityStar(chara.m_strRarityID, chara.m_ExLv > 0) + ".png";
				if (node_rarity.activeSelf == false)
				{
					node_rarity.SetActive(true);
				}

				node_rarity.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(textfile));
			}
			else 
			if (node_rarity.activeSelf == true)
			{
				node_rarity.SetActive(false);
			}

			// 画像
			SetFrameCharaImage(node_pictureframe, chara);


			// タイプ
			CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(chara.m_strRarityID, chara.m_ExLv);

			// GetTypeIcon picks the character or heroine route from m_Heroine, with the same ex
			// level as the colour above.
			string typeiconName = "Class/" + CIconUtility.GetTypeIcon(chara) + ".png";
			UnityEngine.GameObject iconClass  = node_pictureframe.Find("Icon_Class/Class").gameObject;
			iconClass .GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(typeiconName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );


			// 背景(額)
			string frameiconName = CIconUtility.GetIconFrameResult(rarityColor)+".png";
			node_pictureframe.Find("RarityFrame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));
			// 攻撃区分
			node_pictureframe.Find("Status_Character/Text_Atk_Category").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = CIconUtility.GetAtkCategoryString(chara.m_strAtkCat);


			// キャラスキル　Lv

			UnityEngine.Transform node_status    = node_pictureframe.Find("Status_Character");
			UnityEngine.Transform node_areaSkill = node_status.Find("Area_Skill_Lv");

			node_areaSkill.Find("Text_Lv_Sp/Text_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_SSkill.m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_SSkill.m_Lv);

			//スキル強化有効


			UnityEngine.GameObject obj_enhon;
			UnityEngine.GameObject obj_enhoff;

			//Sp
			obj_enhon  = node_areaSkill.Find("Text_Lv_Sp/Icon_enhance_on").gameObject;
			obj_enhoff = node_areaSkill.Find("Text_Lv_Sp/Icon_enhance_off").gameObject;
			// Each enhance pair has three states: no overwrite hides both icons; an overwrite with
			// m_Enh[0] of 0 shows only "off"; any other first value shows only "on".
			if (chara.m_SSkill.IsOverWrite() == false)
			{
				if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
				if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
			}
			else
			{
				if ( chara.m_SSkill.m_Enh[0] == 0 )
				{
					if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
					if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
				}
				else
				{
					if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
					if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
				}
			}


			//Reinforce
			node_areaSkill.Find("Text_Lv_Rs/Text_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_RSkill.m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_RSkill.m_Lv);

			obj_enhon  = node_areaSkill.Find("Text_Lv_Rs/Icon_enhance_on").gameObject;
			obj_enhoff = node_areaSkill.Find("Text_Lv_Rs/Icon_enhance_off").gameObject;
			if ( chara.m_RSkill.IsOverWrite() == false )
			{
				if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
				if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
			}
			else
			{
				if ( chara.m_RSkill.m_Enh[0] == 0 )
				{
					if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
					if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
				}
				else
				{
					if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
					if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
				}
			}


			// ASkillのレベル
			for(var ix = 0; ix < 3; ix++ )
			{
				// 対象ASkillのNodeを取得
				UnityEngine.Transform node_ASklLv = node_areaSkill.Find( string.Format("Text_Lv_As{0}",(ix+1)) );

				// 表示 or 非表示
				obj_enhon  = node_ASklLv.Find("Icon_enhance_on").gameObject;
				obj_enhoff = node_ASklLv.Find("Icon_enhance_off").gameObject;

				// There are always three fixed slots, Text_Lv_As1 to As3. Slots past the skill
				// count are hidden. Example: two skills show As1 and As2 and hide As3. A count
				// above three is cut to three.
				if ( ix < chara.m_lstASkill.Count ) 
				{

					// ASkillLv のテキスト取得

					TMPro.TextMeshProUGUI textMesh_ASklLv = node_ASklLv.Find("Text_Lv").GetComponent<TMPro.TextMeshProUGUI>();

					// An unreleased skill keeps its slot visible with "----" and both enhance
					// icons off.
					if ( chara.m_lstASkill[ix].m_bReleased == true ) 
					{
						// 解放されているので、LvとUI出力

						textMesh_ASklLv.text = (skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_lstASkill[ix].m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_lstASkill[ix].m_Lv));
						
						//スキル強化有効

						if ( chara.m_lstASkill[ix].IsOverWrite() == false )
						{
							if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
							if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
						}
						else
						{
							if ( chara.m_lstASkill[ix].m_Enh[0] == 0 )
							{
								if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
								if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
							}
							else
							{
								if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
								if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
							}
						}
					}
					else 
					{
						// 未解放なので、--に変更し、有効アイコンをofに

						textMesh_ASklLv.text = "----";
						if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
						if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
					}
					
					if ( node_ASklLv.gameObject.activeSelf == false ) 
					{
						node_ASklLv.gameObject.SetActive(true);
					}
				}
				else
                {
	                if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
	                if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
	                
					if ( node_ASklLv.gameObject.activeSelf == true ) 
					{
						// 非表示にしてしまう
						node_ASklLv.gameObject.SetActive(false);
					}
				}
			}
		}
		else
		{
			// キャラ情報を伏せる

			node_pictureframe.Find("Text_Lv"       ).gameObject.SetActive(false);
			// Only Icon_Rarity is hidden here, not replaced; FrameCharaStatus later hides
			// Icon_SpLv again in the secret case.
			node_pictureframe.Find("Icon_SpLv"     ).gameObject.SetActive(false);
			node_pictureframe.Find("Icon_Rarity"   ).gameObject.SetActive(false);

            // node and node_pictureframe are the same Transform, so this sets the same Image that
            // SetFrameCharaImage writes for known characters.
            node.Find("Image_Character").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", "com_ui_base_chara_frame_unknown_guest");

			node_pictureframe.Find("Icon_Class").gameObject                          .SetActive(false);
			node_pictureframe.Find("RarityFrame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", "com_ui_frame_rarity_unknown_guest");
		}

		// Runs for both branches, so equip, stats, cost and bonuses are refreshed even when the
		// card is secret.
		ChangeFrameChara_UpdateFragment(node, chara, fragment, support, cost_draw, cost_zero, eventMotherData);

		// ステータスの左寄せ/右寄せ＆ステータス表示/非表示の切り替え
		FrameCharaStatus(node, secret);
	}

	/// <summary>
	/// Updates the parts that depend on the equipped fragment, in the order equip image, stats,
	/// cost, event bonus. A null fragment hides the equip image and contributes zero to stats.
	/// </summary>
	public static void ChangeFrameChara_UpdateFragment(UnityEngine.Transform node, CCharacters.CParameter chara, CFragments.CParameter fragment, bool support, bool cost_draw, bool cost_zero, Galvarex.MD.DEventMotherData eventMotherData = null)
	{
		UnityEngine.Transform node_pictureframe = node;

		//因子装備状態表示
		UnityEngine.GameObject obj_equip = node_pictureframe.Find("Frame_Equip/Image_Equip_On").gameObject;
		// Example: m_sImage "abc" loads "abc/abc_equipped.png" from the Fragment bundle.
		if ( fragment != null ) 
		{
			// 因子情報あり
			string sprite_name = fragment.m_Data.m_sImage + "/" + fragment.m_Data.m_sImage + "_equipped.png";
			// Loaded before the object is activated, so the image never shows with an outdated
			// sprite.
			obj_equip.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(sprite_name, SelbeDex.UtDefine.EAssetBundleType.Fragment);
			if ( obj_equip.activeSelf == false )
			{
				obj_equip.SetActive(true);
			}
		}
		else
		{
			// 因子情報なしなので、非表示にしておく
			if ( obj_equip.activeSelf == true )
			{
				obj_equip.SetActive(false);
			}
		}

		//ステータス更新
		ChangeFrameChara_UpdateParameter(node_pictureframe, chara, fragment);

		//コスト更新
		ChangeFrameChara_UpdateCost(node, chara, fragment, support, cost_draw, cost_zero);

        SetFrameCharaEventBonus(node, eventMotherData, chara, fragment);
    }

	/// <summary>
	/// Each shown stat is the character's current max plus enhanced plus intimacy bonus, plus the
	/// fragment's value when one is equipped. Example: HP 1000 + 200 + 50 with a 300-HP fragment
	/// shows the ChangeCommaNumber text of 1550. These paths point straight at the text nodes,
	/// unlike ChangeFrameCharaSet's nested Num_* children.
	/// </summary>
	public static void ChangeFrameChara_UpdateParameter(UnityEngine.Transform node, CCharacters.CParameter chara, CFragments.CParameter fragment)
	{
		//HP の出力計算と表示
		int nValue_CharaHp = chara.m_CurrentHpMax + chara.m_EnhancedHp + chara.m_IntimacyHp;
		// No fragment counts as 0, so stats without a fragment are the character's own totals.
		int nValue_FragmHp = (fragment!=null) ? fragment.m_Hp : 0;
		node.Find("Status_Character/Area_Status/Status_Hp").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaHp + nValue_FragmHp);

		//Atk の出力計算と表示
		int nValue_CharaAtk = chara.m_CurrentPhyAtkMax + chara.m_EnhancedPhyAtk + chara.m_IntimacyPhyAtk;
		int nValue_FragmPhyAtk = (fragment!=null) ? fragment.m_PhyAtk : 0;
		node.Find("Status_Character/Area_Status/Status_Atk").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaAtk + nValue_FragmPhyAtk);

		//Def の出力計算と表示
		int nValue_CharaDef = chara.m_CurrentPhyDefMax + chara.m_EnhancedPhyDef + chara.m_IntimacyPhyDef;
		int nValue_FragmPhyDef = (fragment!=null) ? fragment.m_PhyDef : 0;
		node.Find("Status_Character/Area_Status/Status_Def").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaDef + nValue_FragmPhyDef);

		//MAtk の出力計算と表示
		int nValue_CharaMAtk = chara.m_CurrentSpeAtkMax + chara.m_EnhancedSpeAtk + chara.m_IntimacySpeAtk;
		int nValue_FragmSpeAtk = (fragment!=null) ? fragment.m_SpeAtk : 0;
		node.Find("Status_Character/Area_Status/Status_MAtk").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaMAtk + nValue_FragmSpeAtk);

		//MDef の出力計算と表示
		int nValue_CharaMDef = chara.m_CurrentSpeDefMax + chara.m_EnhancedSpeDef + chara.m_IntimacySpeDef;
		int nValue_FragmSpeDef = (fragment!=null) ? fragment.m_SpeDef : 0;
		node.Find("Status_Character/Area_Status/Status_MDeff").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaMDef + nValue_FragmSpeDef);
	}

	/// <summary>
	/// Has three outcomes: cost_draw false hides both the cost and guest blocks; support shows only
	/// the guest block; otherwise the cost text is shown. Example: character cost 12 with a
	/// fragment of cost 3 shows "12+3".
	/// </summary>
	public static void ChangeFrameChara_UpdateCost(UnityEngine.Transform node, CCharacters.CParameter chara, CFragments.CParameter fragment, bool support, bool cost_draw, bool cost_zero)
	{
		UnityEngine.Transform node_pictureframe = node;
		UnityEngine.Transform node_costframe    = node_pictureframe.Find("Frame_Equip/Cost");
		UnityEngine.Transform node_guest        = node_pictureframe.Find("Frame_Equip/Guest");
		// Each block is toggled only when its active state differs from the target.
		if ( cost_draw )
		{
			if ( support == false )
			{
				// コスト
				if ( node_costframe.gameObject.activeSelf == false ) 
				{
					node_costframe.gameObject.SetActive(true);
				}

				if ( node_guest.gameObject.activeSelf == true ) 
				{
					node_guest.gameObject.SetActive(false);
				}

				// cost_zero replaces only the character part. With a fragment of cost 3 the text
				// still reads "0+3", because the fragment part is formatted from m_Cost directly.
				int nValue_Cost = cost_zero ? 0 : chara.m_RarityData.m_iCharaCost;
				string text_cost	= string.Format("{0}", nValue_Cost);
				// The "+n" suffix appears only when a fragment is passed; a character without one
				// shows its cost alone.
				if (fragment != null)
				{
					nValue_Cost = cost_zero ? 0 : fragment.m_Cost;
					text_cost	+= string.Format("+{0}", fragment.m_Cost);
				}
				node_costframe.Find("Text_Cost").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = text_cost;
			}
			else
			{
				// ゲスト表記
				if ( node_costframe.gameObject.activeSelf == true ) 
				{
					node_costframe.gameObject.SetActive(false);
				}

				if ( node_guest.gameObject.activeSelf == false ) 
				{
					node_guest.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			// Cost_Guest　どちらの表示もしない
			if ( node_costframe.gameObject.activeSelf == true ) 
			{
				node_costframe.gameObject.SetActive(false);
			}

			if ( node_guest.gameObject.activeSelf == true ) 
			{
				node_guest.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Fills the character-set card layout. It covers the same content as ChangeFrameChara without
	/// secret or cost modes: the cost text is the character's cost only, stars come from the icon
	/// bundle, the frame uses GetIconFrameChara, and stats are written into Num_* children. It ends
	/// by forcing the non-secret status layout and refreshing event bonuses.
	/// </summary>
	public static void ChangeFrameCharaSet(
		UnityEngine.Transform node,
		CCharacters.CParameter chara,
        CFragments.CParameter fragment,
		bool                  skill_level1,
        Galvarex.MD.DEventMotherData eventMotherData)
	{
		// キャラのレベル
		UnityEngine.Transform node_pictureframe = node;
		UnityEngine.Transform node_level        = node_pictureframe.Find("Text_Lv/Text_num");
		node_level.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("{0}", chara.m_Lv);

		// SPスキルのレベル
		UnityEngine.Transform node_spsklvl = node_pictureframe.Find("Icon_SpLv/Text");

		node_spsklvl.gameObject.GetComponent<TMPro.TMP_Text>().text = skill_level1 ? "<color=#A0A0A0>" + chara.m_SSkill.m_Lv + "</color>" : string.Format("{0}", chara.m_SSkill.m_Lv);
		node_pictureframe.Find("Icon_SpLv/Icon").gameObject.GetComponent<UnityEngine.UI.Image>().color = skill_level1 ? new UnityEngine.Color(0.5f, 0.5f, 0.5f, 1.0f) : UnityEngine.Color.white;

		// バフ・デバフ
		UnityEngine.Transform node_buff   = node_pictureframe.Find("Icon_Class/Buff");
		// In this layout buff and debuff sit directly under Icon_Class; both are hidden on every
		// call.
		UnityEngine.Transform node_debuff = node_pictureframe.Find("Icon_Class/Debuff");

		node_buff   .gameObject.SetActive(false);
		node_debuff .gameObject.SetActive(false);

		// レア度
		DCharacterRarityData rarity_data = chara.m_RarityData;
		UnityEngine.GameObject node_rarity = node_pictureframe.Find("Icon_Rarity").gameObject;
		if (rarity_data.GetRank() > 0 )
		{
			// Stars use the "Rarity/" bundle path, the same naming as the small icon setters,
			// rather than the BattlePreparation atlas entry in ChangeFrameChara.
			string textfile = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(chara.m_strRarityID, chara.m_ExLv > 0) + ".png";
			if (node_rarity.activeSelf == false) 
			{
				node_rarity.SetActive(true);
			}
			node_rarity .GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(textfile, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
		}
		else 
		if (node_rarity.activeSelf == true) 
		{
			node_rarity.SetActive(false);
		}

		//コスト
		node_pictureframe.Find("Cost/Text_Cost").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = string.Format("{0}", chara.m_RarityData.m_iCharaCost);

		// 画像
		SetFrameCharaImage(node_pictureframe, chara);

		// タイプ
		CIconUtility.ERarityColor rarityColor = CIconUtility.GetRarityColor(chara.m_strRarityID, chara.m_ExLv);
		// Colour and class use chara.m_ExLv, so an ex-rebuilt character can get a higher frame
		// colour than its base rank gives.
		string typeiconName = "Class/" + CIconUtility.GetTypeIcon(chara) + ".png";
		UnityEngine.GameObject iconClass  = node_pictureframe.Find("Icon_Class/Class").gameObject;

		UnityEngine.UI.Image classico = iconClass .GetComponent<UnityEngine.UI.Image>();

		classico.sprite = SelbeDex.CResource.LoadSpriteCreate(typeiconName, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);

		// 背景(額)
		string frameiconName = CIconUtility.GetIconFrameChara(rarityColor)+".png";
		// GetIconFrameChara returns "" for Unassign, which would give an empty atlas name;
		// character rarities resolve to Copper, Silver or Gold.
		node_pictureframe.Find("RarityFrame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", Path.GetFileNameWithoutExtension(frameiconName));

		// 攻撃区分
		node_pictureframe.Find("Status_Character/Text_Atk_Category").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = CIconUtility.GetAtkCategoryString(chara.m_strAtkCat);

		// キャラスキル　Lv

		UnityEngine.Transform node_status    = node_pictureframe.Find("Status_Character");
		UnityEngine.Transform node_areaSkill = node_status.Find("Area_Skill_Lv");

		node_areaSkill.Find("Text_Lv_Sp/Text_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_SSkill.m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_SSkill.m_Lv);

		//スキル強化有効


		UnityEngine.GameObject obj_enhon;
		UnityEngine.GameObject obj_enhoff;

		//Sp
		obj_enhon  = node_areaSkill.Find("Text_Lv_Sp/Icon_enhance_on").gameObject;
		obj_enhoff = node_areaSkill.Find("Text_Lv_Sp/Icon_enhance_off").gameObject;
		if (chara.m_SSkill.IsOverWrite() == false)
		{
			if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
			if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
		}
		else
		{
			if ( chara.m_SSkill.m_Enh[0] == 0 )
			{
				if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
				if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
			}
			else
			{
				if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
				if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
			}
		}


		//Reinforce
		node_areaSkill.Find("Text_Lv_Rs/Text_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_RSkill.m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_RSkill.m_Lv);

		obj_enhon  = node_areaSkill.Find("Text_Lv_Rs/Icon_enhance_on").gameObject;
		obj_enhoff = node_areaSkill.Find("Text_Lv_Rs/Icon_enhance_off").gameObject;
		if (chara.m_RSkill.IsOverWrite() == false)
		{
			if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
			if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
		}
		else
		{
			if ( chara.m_RSkill.m_Enh[0] == 0 )
			{
				if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
				if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
			}
			else
			{
				if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
				if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
			}
		}

		// ASkillのレベル
		for(var ix = 0; ix < 3; ix++ )
		{
			// 対象ASkillのNodeを取得
			UnityEngine.Transform node_ASklLv = node_areaSkill.Find( string.Format("Text_Lv_As{0}",(ix+1)) );

			// 表示 or 非表示
			obj_enhon  = node_ASklLv.Find("Icon_enhance_on").gameObject;
			obj_enhoff = node_ASklLv.Find("Icon_enhance_off").gameObject;

			if ( ix < chara.m_lstASkill.Count ) 
			{

				// ASkillLv のテキスト取得

				TMPro.TextMeshProUGUI textMesh_ASklLv = node_ASklLv.Find("Text_Lv").GetComponent<TMPro.TextMeshProUGUI>();

				if ( chara.m_lstASkill[ix].m_bReleased == true ) 
				{
					// 解放されているので、LvとUI出力

					textMesh_ASklLv.text = (skill_level1 ? "<color=#A0A0A0>Lv." + chara.m_lstASkill[ix].m_Lv + "</color>" : string.Format("Lv.{0}", chara.m_lstASkill[ix].m_Lv));
					//スキル強化有効

					if ( chara.m_lstASkill[ix].IsOverWrite() == false )
					{
						if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
						if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
					}
					else
					{
						if ( chara.m_lstASkill[ix].m_Enh[0] == 0 )
						{
							if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
							if ( obj_enhoff.activeSelf == false ) { obj_enhoff.SetActive(true); }
						}
						else
                        {
	                        if ( obj_enhon .activeSelf == false ) { obj_enhon.SetActive(true); }
	                        if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
                        }
					}
				}
				else 
				{
					// 未解放なので、--に変更し、有効アイコンをofに

					textMesh_ASklLv.text = "----";

					if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
					if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }
				}
				
				if ( node_ASklLv.gameObject.activeSelf == false ) 
				{
					node_ASklLv.gameObject.SetActive(true);
				}
			}
			else 
			{
				if ( obj_enhon .activeSelf == true ) { obj_enhon.SetActive(false); }
				if ( obj_enhoff.activeSelf == true ) { obj_enhoff.SetActive(false); }

				if ( node_ASklLv.gameObject.activeSelf == true ) 
				{
					// 非表示にしてしまう
					node_ASklLv.gameObject.SetActive(false);
				}
			}
		}

		// HP
		var nValue_CharaHp = chara.m_CurrentHpMax + chara.m_EnhancedHp + chara.m_IntimacyHp;
		// Same stat formula as ChangeFrameChara_UpdateParameter, using var instead of int for the
		// same values.
		var nValue_FragmHp = fragment != null ? fragment.m_Hp : 0;
		node_pictureframe.Find("Status_Character/Area_Status/Status_Hp/Num_Hp")   .gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaHp + nValue_FragmHp);

		// Atk
		var nValue_CharaAtk = chara.m_CurrentPhyAtkMax + chara.m_EnhancedPhyAtk + chara.m_IntimacyPhyAtk;
		var nValue_FragmPhyAtk = fragment != null ? fragment.m_PhyAtk : 0;
		node_pictureframe.Find("Status_Character/Area_Status/Status_PAtk/Num_PAtk").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaAtk + nValue_FragmPhyAtk);

		// Def
		var nValue_CharaDef = chara.m_CurrentPhyDefMax + chara.m_EnhancedPhyDef + chara.m_IntimacyPhyDef;
		var nValue_FragmPhyDef = fragment != null ? fragment.m_PhyDef : 0;
		node_pictureframe.Find("Status_Character/Area_Status/Status_PDef/Num_PDef").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaDef + nValue_FragmPhyDef);

		// MAtk
		var nValue_CharaMAtk = chara.m_CurrentSpeAtkMax + chara.m_EnhancedSpeAtk + chara.m_IntimacySpeAtk;
		var nValue_FragmSpeAtk = fragment != null ? fragment.m_SpeAtk : 0;
		node_pictureframe.Find("Status_Character/Area_Status/Status_MAtk/Num_MAtk").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaMAtk + nValue_FragmSpeAtk);

		// MDef
		var nValue_CharaMDef = chara.m_CurrentSpeDefMax + chara.m_EnhancedSpeDef + chara.m_IntimacySpeDef;
		var nValue_FragmSpeDef = fragment != null ? fragment.m_SpeDef : 0;
		node_pictureframe.Find("Status_Character/Area_Status/Status_MDeff/Num_MDeff").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(nValue_CharaMDef + nValue_FragmSpeDef);

		//ステータスの左寄せ/右寄せ＆ステータス表示/非表示の切り替え
		FrameCharaStatus(node, false);

        // Runs after FrameCharaStatus has decided whether the Bonus_Character block is visible;
        // the contents are filled either way.
        SetFrameCharaEventBonus(node, eventMotherData, chara, fragment);
	}


	// キャラを描画させる
	public static void SetFrameCharaImage(UnityEngine.Transform node, CCharacters.CParameter chara)
	{
		// Frame cards use the Result illustration variant, loaded from the Character_Icon bundle
		// like the small thumbnails.
		string faceiconName = CGameWork.GetCharaIllustFileName(
			CGameDefine.EIllust.Result,
			chara);
		node.Find("Image_Character").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(
			faceiconName,
			SelbeDex.UtDefine.EAssetBundleType.Character_Icon);
	}

	/// <summary>
	/// Fills the event bonus row: it hides every prebuilt child of "Bonus_Character/content", then
	/// turns on and fills one child per effect. Effects beyond the child count are dropped. Without
	/// the content node nothing happens.
	/// </summary>
	public static void SetFrameCharaEventBonus(UnityEngine.Transform node, Galvarex.MD.DEventMotherData eventMotherData, CCharacters.CParameter chara, CFragments.CParameter fragment)
    {
        // Unity's bool conversion treats a missing or destroyed Transform as false.
        UnityEngine.Transform nodeParent = node.Find("Bonus_Character/content");
        if(nodeParent)
	    {
            // childCount is read once, before the effects are fetched, and also serves as the cap
            // for the fill loop.
            int childCount = nodeParent.childCount;
            for(int i = 0; i < childCount; i++)
            {
                nodeParent.GetChild(i).gameObject.SetActive(false);
            }
            var effectList = CEvent.GetCharaFragmentSkillEffectDatailList(eventMotherData, chara, fragment);
            int loopCount = 0;
            foreach(var effect in effectList)
            {
                // Example: three child slots and five effects show the first three effects.
                if(loopCount >= childCount)
                {
                    break;
                }
                UnityEngine.Transform bonusTra = nodeParent.GetChild(loopCount);
                bonusTra.gameObject.SetActive(true);

                string str = "";
                // A non-zero probability range is shown as a percentage of the minimum, truncated
                // by the int cast. Example: 0.155 gives 15 and "15％". Otherwise the minimum
                // quantity is shown, such as "+3".
                if(effect.m_pEffProbMin != 0 || effect.m_pEffProbMax != 0)
                {
                    // Only m_pEffProbMin is shown, even when it is 0 and only the maximum is
                    // non-zero, which displays "0％".
                    int tempInt = (int)(effect.m_pEffProbMin * 100);
                    str = tempInt + "％"; 
                }
                else
				{
					str = "+" + effect.m_iEffQtyMin;
				}
				bonusTra.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = str;

				var icon = bonusTra.Find("Icon").GetComponent<UnityEngine.UI.Image>();
				// An item-targeted effect uses the item's "_s" sprite;
				// GetEventBonusAssetBundleName lists the matching bundle names.
				if( !string.IsNullOrEmpty(effect.m_sEffTgtItemID) ) {
					icon.sprite = SelbeDex.CResource.LoadSpriteCreate(
						"Item/" + effect.m_sEffTgtItemID + "_s.png",
						SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
				}
				else {
					// When the effect select id has no detail record, the icon keeps its previous
					// sprite.
					var buff = Galvarex.MD.DSkillEffectDetailList.GetData(effect.m_sEffSelectID);
					if( buff != null ) {
						icon.sprite = SelbeDex.CResource.LoadSpriteCreate(
							"Buff/" + buff.m_sIconImg + ".png",
							SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
					}
				}

				loopCount++;
			}
		}
	}
	/// <summary>
	/// Sets card visibility from the current active state of Status_Character. Icon_SpLv and
	/// Bonus_Character are shown only when the status block is inactive and the card is not secret,
	/// and a present Icon_Combination is always hidden. Callers must set Status_Character's state
	/// before calling.
	/// </summary>
	public static void FrameCharaStatus(UnityEngine.Transform node, bool secret)
	{
		// activeSelf reads the object's own flag, so an inactive parent does not change the
		// result.
		bool isStatusVisible = node.Find("Status_Character").gameObject.activeSelf;
		UnityEngine.GameObject node_lv_anime = node.Find("Icon_SpLv").gameObject;

		// Icon_SpLv must exist; Bonus_Character and Icon_Combination are optional.
		if ( (isStatusVisible == true) || (secret == true) )
		{
			if ( node_lv_anime.activeSelf == true )
			{
				node_lv_anime.SetActive(false);
			}
		}
		else
		{
			if ( node_lv_anime.activeSelf == false )
			{
				node_lv_anime.SetActive(true);
			}
		}
        
        
        //SPスキルのみ表示の場合、下のバフ表示は表示されない仕様でした
        UnityEngine.Transform node_eventBonus = node.Find("Bonus_Character");
        if(node_eventBonus)
		{
            if( (isStatusVisible == true) || (secret == true) )
            {
                if ( node_eventBonus.gameObject.activeSelf == true )
                {
                    node_eventBonus.gameObject.SetActive(false);
                }
            }
            else
            {
                if ( node_eventBonus.gameObject.activeSelf == false )
                {
                    node_eventBonus.gameObject.SetActive(true);
                }
            }
        }
        // Hidden whenever it is present and active; nothing in this method shows it again.
        UnityEngine.Transform nodeCombination = node.Find("Icon_Combination");
		if( nodeCombination && nodeCombination.gameObject.activeSelf )
		{
			nodeCombination.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Lists the bundle names behind the item-targeted event bonus sprites. Example: target item id
	/// "x" gives "x_s.arc", matching the "Item/x_s.png" sprite that SetFrameCharaEventBonus loads.
	/// Buff icons are not listed and duplicates are kept.
	/// </summary>
	public static System.Collections.Generic.List<string> GetEventBonusAssetBundleName(Galvarex.MD.DEventMotherData eventMotherData, CCharacters.CParameter chara, CFragments.CParameter fragment)
    {
        System.Collections.Generic.List<string> assetBundleList = new System.Collections.Generic.List<string>();
        var effectList = CEvent.GetCharaFragmentSkillEffectDatailList(eventMotherData, chara, fragment);
        foreach(var effect in effectList)
        {
            // Effects without a target item id use buff icons, which are not listed here.
            if(!string.IsNullOrEmpty(effect.m_sEffTgtItemID))
            {
                assetBundleList.Add(effect.m_sEffTgtItemID + "_s.arc");
            }
        }
        return assetBundleList;
    }

	/// <summary>
	/// Writes the sort label for a character icon and shows it. The icon setters hide Text_Sort, so
	/// this must run after them. Icons without a Text_Sort node are left unchanged.
	/// </summary>
	public static void SetSortModeText(UnityEngine.Transform icon, Galvarex.Home.CSortDialog.Method method, CCharacters.CParameter character)
	{
		// Checks the wrapped layout under "Object" first, then the flat layout.
		UnityEngine.Transform iconSort = icon.Find("Object/Text_Sort");
		if ( iconSort == null )
		{
			iconSort = icon.Find("Text_Sort");
		}

		if ( iconSort == null ) { return; }
		string sortString = "";
		sortString = Galvarex.Home.CSortDialog.GetUIString(method, character, null);

		UnityEngine.GameObject obj_iconSort = iconSort.gameObject;
		obj_iconSort.GetComponent<TMPro.TMP_Text>().text = sortString;
		obj_iconSort.SetActive(true);
	}

	/// <summary>
	/// Fragment version of the sort label, with the date that the sort string uses.
	/// </summary>
	public static void SetSortModeText(UnityEngine.Transform icon, Galvarex.Home.CSortDialog.Method method, CFragments.CParameter fragment, System.DateTime? got = null)
	{
		UnityEngine.Transform iconSort = icon.Find("Object/Text_Sort");
		if ( iconSort == null )
		{
			iconSort = icon.Find("Text_Sort");
		}

		if ( iconSort == null ) { return; }
		// An explicit got date takes priority over the fragment's stored m_FragmDate.
		System.DateTime? fragmDate = (got == null) ? fragment.m_FragmDate : got;
		string sortString = "";
		sortString = Galvarex.Home.CSortDialog.GetUIString(method, fragment, fragmDate);

		UnityEngine.GameObject obj_iconSort = iconSort.gameObject;
		obj_iconSort.GetComponent<TMPro.TMP_Text>().text = sortString;
		obj_iconSort.SetActive(true);
	}


	/// <summary>
	/// Rows are rebuild-cap bands from GetRarityColor (below 61, 61–70, 71 and up) and columns are
	/// ranks 1 to 5. Fragments and items read only row 0. As a static field it is initialised
	/// before any static method of the class runs, so its place at the end of the class does not
	/// matter.
	/// </summary>
	private static ERarityColor[][] mRarityColors = {
		new ERarityColor[]{ERarityColor.Copper, ERarityColor.Copper, ERarityColor.Silver, ERarityColor.Gold, ERarityColor.Gold},
		new ERarityColor[]{ERarityColor.Silver, ERarityColor.Silver, ERarityColor.Silver, ERarityColor.Gold, ERarityColor.Gold},
		new ERarityColor[]{ERarityColor.Gold, ERarityColor.Gold, ERarityColor.Gold, ERarityColor.Gold, ERarityColor.Gold},
	};

	/// <summary>
	/// Copper, Silver and Gold come from mRarityColors. Unassign is produced only for item rarities
	/// of rank 0, and the icon helpers treat it separately.
	/// </summary>
	public enum ERarityColor
	{
		Copper = 0,
		Silver = 1,
		Gold = 2,
		/// <summary>
		/// ChangeItemListIcon hides the frame for this value, and GetIconBase falls back to a plain
		/// base name.
		/// </summary>
		Unassign = 3,
	}

	/// <summary>
	/// Chooses the level text colour in ChangeSkillIcon: White #FFFFFF, Glay #BFBFBF, Yellow
	/// #FDE249.
	/// </summary>
	public enum LevelColor
	{
		White,
		Glay,
		Yellow
	}

	/// <summary>
	/// ReUseを行うスプライトの情報
	/// </summary>
	public class CReuseSprite
	{
		/// <summary>
		/// Each list holds (file name, sprite) pairs matched by exact file name with a linear
		/// search. The lists start empty, so without entries every lookup misses and the setters
		/// load from bundles. The keys must match the names built by GetCharaReuseFileName or
		/// GetFragmentReuseFileName.
		/// </summary>
		public List<(string, UnityEngine.Sprite)> m_Rarity = new List<(string, UnityEngine.Sprite)>();
		public List<(string, UnityEngine.Sprite)> m_Icon   = new List<(string, UnityEngine.Sprite)>();
		public List<(string, UnityEngine.Sprite)> m_Type   = new List<(string, UnityEngine.Sprite)>();
		public List<(string, UnityEngine.Sprite)> m_Limit  = new List<(string, UnityEngine.Sprite)>();
	}


	/// <summary>
	/// Returned by the enemy preview methods: a neutral icon file name and the type id of the enemy
	/// that produced it.
	/// </summary>
	public class CEnemyIconInfo
	{
		/// <summary>
		/// Also the grouping key in the preview list, so two enemies with the same value share one
		/// icon.
		/// </summary>
		public string m_FileName;
		public string m_TypeID;
	}
				


	/// <summary>
	/// Copies the five properties that place a RectTransform relative to its parent, so a
	/// replacement object under the same parent takes over the old one's rect. ChangeSkillIcon uses
	/// it when swapping prefabs.
	/// </summary>
	public class RectTransformBackup
	{
		public UnityEngine.Vector3 anchoredPosition3D;
		public UnityEngine.Vector2 anchorMax;
		public UnityEngine.Vector2 anchorMin;
		public UnityEngine.Vector2 pivot;
		public UnityEngine.Vector2 sizeDelta;

		/// <summary>
		/// rt must not be null; a plain Transform cast to RectTransform yields null and throws
		/// here.
		/// </summary>
		public static RectTransformBackup Get(UnityEngine.RectTransform rt)
		{
			var ret = new CIconUtility.RectTransformBackup();
			ret.anchoredPosition3D = rt.anchoredPosition3D;
			ret.anchorMin          = rt.anchorMin;
			ret.anchorMax          = rt.anchorMax;
			ret.pivot              = rt.pivot;
			ret.sizeDelta          = rt.sizeDelta;

			return ret;
		}

		/// <summary>
		/// Writes the saved values onto rt; anchoredPosition3D also restores z.
		/// </summary>
		public static void Set(UnityEngine.RectTransform rt, RectTransformBackup backup)
		{
			rt.sizeDelta		 = backup.sizeDelta;
			rt.pivot			 = backup.pivot;
			rt.anchorMax		 = backup.anchorMax;
			rt.anchorMin		 = backup.anchorMin;
			rt.anchoredPosition3D = backup.anchoredPosition3D;
		}

	}

}
}
