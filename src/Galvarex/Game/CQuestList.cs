/*
 * Holds the player's quest progress in static state, rebuilt by Set from a JSON node. Each level
 * of the hierarchy (group, world, stage, quest) gets a CIdPack. A pack holds ID arrays for each
 * state, per-ID inform numbers, and, for groups and worlds, event-period lists. Set also refills
 * the quest limit list and the last-executed list. Queries choose a pack by Category, with any
 * value other than Group, World or Stage meaning the quest pack, and scan its arrays linearly. Set
 * must run before any query, because the packs start as null. World and stage inform numbers also
 * serve as bit flags.
 */
using Galvarex.MD;
using System;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;
using static SelbeDex.CJsonNodeCtr;

namespace Galvarex.Game
{
	// --------------------------------------------------------------------------------------------------
	public class CQuestList
	{
		// 0:Main 1:Sub 2:Event
		public enum GroupType
		{
			Main = 0,
			Sub,
			Event
		}

		// 0:Group 1:World 2:Stage 3:Quest
		public enum Category
		{
			Group = 0,
			World,
			Stage,
			Quest
		}

		// 0:Disp 1:Open 2:Play 3:Clear 4:OutDate
		public enum Type
		{
			Disp = 0,
			Open,
			Play,
			Clear,
			OutDate,
			/// <summary>
			/// Not a state received from JSON. GetType and GetTypeEventOutDate return it when the
			/// ID is null, empty or in no list.
			/// </summary>
			None
		}

		// Worldフラグ
		[Flags]
		public enum WorldFlag
		{
			/// <summary>
			/// Stored as bits of the world's inform number. For example, FirstTrans1 |
			/// FirstTransADV is 1 + 8 = 9.
			/// </summary>
			FirstTrans1 = 1 << 0,
			FirstTrans2 = 1 << 1,
			FirstTrans3 = 1 << 2,
			FirstTransADV = 1 << 3,
			None = 0,
		}

		// Stageフラグ
		[Flags]
		public enum StageFlag
		{
			FirstTransADV = 1 << 0,
			Appear = 1 << 1,
			None = 0,
		}

		// ----------------------------------------------------------------------------------------------
		public class CProgress
		{
			/// <summary>
			/// The quest ID for which m_ClearBattleID lists the battles already cleared.
			/// CheckProgressClear reads it.
			/// </summary>
			public string m_QuestID;
			public string[] m_ClearBattleID;
		}

		// ----------------------------------------------------------------------------------------------
		public class CIdPack
		{
			/// <summary>
			/// One array per progress state, each filled from the matching JSON list.
			/// </summary>
			public string[] m_Disp, m_Open, m_Play, m_Clear;
			public CProgress[] m_Progress;
			/// <summary>
			/// Pairs of an ID and its "number" value. For worlds and stages the number is also used
			/// as a WorldFlag or StageFlag bit set.
			/// </summary>
			public ValueTuple<string, int>[] m_Inform;
			public string[] m_OutDate;
			/// <summary>
			/// Filled only for the Group and World packs. The Stage and Quest packs get empty
			/// arrays.
			/// </summary>
			public string[] m_EvodDisp, m_EvodOpen, m_EvodPlay, m_EvodClear;
			public ValueTuple<string, int>[] m_EvodInform;
		}

		public class CLimit
		{
			/// <summary>
			/// The limit applies to one quest and battle pair. JSON "play" and "played" fill the
			/// challenge fields, and "clear" and "cleared" fill the clear fields.
			/// </summary>
			public string m_QuestID;
			public string m_BattleID;
			public int m_ChallengeMax;
			public int m_ChallengeCount;
			public int m_ClearMax;
			public int m_ClearCount;
		}

		/// <summary>
		/// Replaces all four packs. Any reference to an older CIdPack held elsewhere keeps showing
		/// the old data.
		/// </summary>
		public static void Set(JsonNode i_Json)
		{
			// SetPack appends to these lists rather than replacing them, so without clearing them
			// first a second Set would duplicate every limit and exec entry.
			m_Limit.Clear();
			m_LastExecID.Clear();

			m_Groups	= SetPack(i_Json, "groups", Category.Group);
			m_Worlds	= SetPack(i_Json, "worlds", Category.World);
			m_Stages	= SetPack(i_Json, "stages", Category.Stage);
			m_Quests	= SetPack(i_Json, "quests", Category.Quest);
		}

		/// <summary>
		/// Builds one pack from i_Json[i_Key]. If that key is absent, every array in the returned
		/// pack stays null.
		/// </summary>
		public static CIdPack SetPack(JsonNode i_Json, string i_Key, Category i_Category)
		{
			CIdPack idp = new CIdPack();
			
			if(i_Json.KeyIsValid(i_Key) == true)
			{
				string key;
				JsonNode target = i_Json[i_Key];

				idp.m_Disp		= GetStringList(target, "disp");
				idp.m_Open		= GetStringList(target, "open");
				idp.m_Play		= GetStringList(target, "play");
				idp.m_Clear		= GetStringList(target, "clear");


				key = "inform";
				JsonNode node_in	= null;
				int num_in			= GetListCount(target, key);
				// A zero count gets the shared empty array, so foreach over m_Inform in
				// GetInformNumber never meets null.
				idp.m_Inform		= (num_in == 0) ? Array.Empty<(string, int)>() : new ValueTuple<string, int>[num_in];

				for(int i = 0;i < num_in;++i)
				{
					// Each element is an object whose "id" goes into Item1 and whose "number" goes
					// into Item2.
					node_in				= target[key][i];
					idp.m_Inform[i].Item1	= GetString(node_in, "id");
					idp.m_Inform[i].Item2	= GetInt(node_in, "number");
				}

				idp.m_OutDate	= GetStringList(target, "outdate");

				// Event lists exist only at group and world level.
				if(i_Category == Category.Group || i_Category == Category.World)
				{
					// Event用データ
					idp.m_EvodDisp	= GetStringList(target, "evod_disp");
					idp.m_EvodOpen	= GetStringList(target, "evod_open");
					idp.m_EvodPlay	= GetStringList(target, "evod_play");
					idp.m_EvodClear	= GetStringList(target, "evod_clear");
					key = "evod_inform";
					node_in = null;
					num_in = GetListCount(target, key);
					idp.m_EvodInform = (num_in == 0) ? Array.Empty<(string, int)>() : new ValueTuple<string, int>[num_in];

					for (int i = 0; i < num_in; ++i)
					{
						node_in = target[key][i];
						idp.m_EvodInform[i].Item1 = GetString(node_in, "id");
						idp.m_EvodInform[i].Item2 = GetInt(node_in, "number");
					}
				}
				else
				{
					// Empty arrays, not null, so that the foreach loops in GetTypeEventOutDate run
					// for every category.
					idp.m_EvodDisp		= Array.Empty<string>();
					idp.m_EvodOpen		= Array.Empty<string>();
					idp.m_EvodPlay		= Array.Empty<string>();
					idp.m_EvodClear		= Array.Empty<string>();
					idp.m_EvodInform	= Array.Empty<(string, int)>();
				}

				key							= "progress";
				// Stays null when "progress" is missing. CheckProgressClear tests for this.
				idp.m_Progress				= null;

				if(target.KeyIsValid(key) == true)
				{
					JsonNode node_bs	= null;
					int num_pgs			= GetListCount(target, key);
					idp.m_Progress		= (num_pgs == 0) ? Array.Empty<CProgress>() : new CProgress[num_pgs];

					for(int i = 0;i < num_pgs;++i)
					{
						idp.m_Progress[i]		= new CProgress();
						node_bs					= target[key][i];
						idp.m_Progress[i].m_QuestID			= GetString(node_bs, "quest_id");
						idp.m_Progress[i].m_ClearBattleID	= GetStringList(node_bs, "clear");
					}
				}

				// Only the "groups" pack contributes entries for IsLastExec.
				if(i_Category == Category.Group)
				{
					key								= "exec";
					int num_exe				= GetListCount(target, key);

					if(target.KeyIsValid(key) == true)
					{
						for(int i = 0;i < num_exe;++i)
						{
							JsonNode node_ex	= target[key][i];
							string grp_id		= GetString(node_ex, "group_id");
							string qst_id		= GetString(node_ex, "quest_id");

							m_LastExecID.Add((grp_id, qst_id));
						}
					}
				}

				// Only the "quests" pack contributes limits for GetLimit.
				if(i_Category == Category.Quest)
				{
					key							= "limit";
					int num					= GetListCount(target, key);

					if(target.KeyIsValid(key) == true)
					{
						for(int i = 0;i < num;++i)
						{
							JsonNode node		= target[key][i];
							CLimit lim			= new CLimit();

							lim.m_QuestID		= GetString(node, "quest_id");
							lim.m_BattleID		= GetString(node, "battle_id");
							lim.m_ChallengeMax	= GetInt(node, "play");
							lim.m_ChallengeCount= GetInt(node, "played");
							lim.m_ClearMax		= GetInt(node, "clear");
							lim.m_ClearCount	= GetInt(node, "cleared");

							m_Limit.Add(lim);
						}
					}
				}
			}

			return idp;
		}

		/// <summary>
		/// Returns true only when some progress entry for i_QuestID lists i_BattleID as cleared.
		/// For example, with progress {quest_id "q1", clear ["b1","b2"]}, the pair (q1, b2) gives
		/// true and (q1, b3) gives false.
		/// </summary>
		public static bool CheckProgressClear(string i_QuestID, string i_BattleID)
		{
			if(m_Quests.m_Progress == null)
			{
				return false;
			}

			for(int i = 0;i < m_Quests.m_Progress.Length;++i)
			{
				// The scan does not stop at the first matching quest entry, so a battle listed
				// under a later entry with the same quest ID is still found.
				if(i_QuestID == m_Quests.m_Progress[i].m_QuestID)
				{
					for(int j = 0;j < m_Quests.m_Progress[i].m_ClearBattleID.Length;++j)
					{
						string cbs			= m_Quests.m_Progress[i].m_ClearBattleID[j];

						if(i_BattleID == cbs)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Collects the quest IDs belonging to i_GroupID from the Disp, Open, Play and Clear lists,
		/// in that order. An ID present in more than one list is added more than once.
		/// </summary>
		public static List<string> GetActiveQuestIDList(string i_GroupID)
		{
			List<string> quest_idlist = new List<string>();

			foreach (string i_quest_id in m_Quests.m_Disp)
			{
				string i_GW_id = CQuestSearch.GetQuestIdToGWSId(i_quest_id).Item1;
				// 指定されたgroup_idに属するquestのみを対象にする
				if (i_GW_id == i_GroupID)
				{
					quest_idlist.Add(i_quest_id);
				}
			}
			foreach (string i_quest_id in m_Quests.m_Open)
			{
				string i_GW_id = CQuestSearch.GetQuestIdToGWSId(i_quest_id).Item1;
				if (i_GW_id == i_GroupID)
				{
					quest_idlist.Add(i_quest_id);
				}
			}
			foreach (string i_quest_id in m_Quests.m_Play)
			{
				string i_GW_id = CQuestSearch.GetQuestIdToGWSId(i_quest_id).Item1;
				if (i_GW_id == i_GroupID)
				{
					quest_idlist.Add(i_quest_id);
				}
			}
			// A cleared quest is kept only if its master data exists and it is not marked "delete"
			// after clear.
			foreach (string i_quest_id in m_Quests.m_Clear)
			{
				DQuestData i_QuestData = DQuest.GetData(i_quest_id);
				if (i_QuestData != null && i_QuestData.m_sAfterClearCondition != "delete")
				{
					string i_GW_id = CQuestSearch.GetQuestIdToGWSId(i_quest_id).Item1;
					if (i_GW_id == i_GroupID)
					{
						quest_idlist.Add(i_quest_id);
					}
				}

			}
			return quest_idlist;
		}

		public static bool IsDeleteQuestAlready(string i_QuestID)
		{
			return IsDeleteQuestAlready(DQuest.GetData(i_QuestID));
		}

		/// <summary>
		/// True only when the quest is in the clear list and its after-clear condition is "delete".
		/// A null data object gives false.
		/// </summary>
		public static bool IsDeleteQuestAlready(DQuestData i_QuestData)
		{
			if (i_QuestData == null)
			{
				return false;
			}
			bool existData = false;
			if (GetType(Category.Quest, i_QuestData.m_sID) == Type.Clear && i_QuestData.m_sAfterClearCondition == "delete")
			{
				existData = true;
			}

			return existData;
		}

		/// <summary>
		/// Counts the leading cleared battles of the quest. With battles ["b1","b2","b3"] and b1
		/// and b2 cleared, the result is 2. If only b2 is cleared, the result is 0, because
		/// counting stops at the first uncleared battle or empty ID.
		/// </summary>
		public static int GetProgress(string i_QuestID)
		{
			int count = 0;
			DQuestData quest_data = DQuest.GetData(i_QuestID);

			// 2種式・3種式に突撃判定
			if (quest_data != null)
			{
				for (int i = 0; i < quest_data.m_sBtlID.Length; i++)
				{
					if (quest_data.m_sBtlID[i] == "" || !CheckProgressClear(i_QuestID, quest_data.m_sBtlID[i]))
					{
						break;
					}
					count++;
				}
			}
			return count;
		}

		// クリアしていないBattleIDを取得
		public static string GetNextBtlID(string i_QuestID)
		{
			// Stays "" when the quest is unknown or its first battle ID is empty.
			string next_btl_id = "";
			DQuestData quest_data = DQuest.GetData(i_QuestID);

			// 2種式・3種式に突撃判定
			if (quest_data != null)
			{
				for (int i = 0; i < quest_data.m_sBtlID.Length; i++)
				{
					if (quest_data.m_sBtlID[i] == "")
					{
						break;
					}
					// The candidate is kept before the clear test. When every battle is cleared,
					// the last non-empty ID is returned. For example, ["b1","b2",""] with both
					// cleared gives "b2", and with only b1 cleared also gives "b2".
					next_btl_id = quest_data.m_sBtlID[i];
					if (!CheckProgressClear(i_QuestID, quest_data.m_sBtlID[i]))
					{
						break;
					}
				}
			}
			return next_btl_id;
		}

		/// <summary>
		/// Returns the pack's own array, not a copy, so any change a caller makes to its elements
		/// alters the stored state.
		/// </summary>
		public static string[] GetIdList(
			Category			i_Category,
			Type				i_Type
		)
		{
			CIdPack pck;

			if(i_Category == Category.Group)
			{
				pck			= m_Groups;
			}
			else if(i_Category == Category.World)
			{
				pck			= m_Worlds;
			}
			else if(i_Category == Category.Stage)
			{
				pck			= m_Stages;
			}
			else
			{
				pck			= m_Quests;
			}

			string[] lst = null;

			if(i_Type == Type.Disp)
			{
				lst			= pck.m_Disp;
			}
			else if(i_Type == Type.Open)
			{
				lst			= pck.m_Open;
			}
			else if(i_Type == Type.Play)
			{
				lst			= pck.m_Play;
			}
			else if(i_Type == Type.Clear)
			{
				lst			= pck.m_Clear;
			}
			else
			{
				// Both OutDate and None return the out-of-date list.
				lst			= pck.m_OutDate;
			}

			return lst;
		}

		/// <summary>
		/// Returns true when i_ID is in the list for i_Type, using the same pack selection as
		/// GetIdList.
		/// </summary>
		public static bool ExistId(
			Category			i_Category,
			Type				i_Type,
			string				i_ID
		)
		{
			CIdPack pck;

			if(i_Category == Category.Group)
			{
				pck			= m_Groups;
			}
			else if(i_Category == Category.World)
			{
				pck			= m_Worlds;
			}
			else if(i_Category == Category.Stage)
			{
				pck			= m_Stages;
			}
			else
			{
				pck			= m_Quests;
			}

			string[] lst = null;

			if(i_Type == Type.Disp)
			{
				lst			= pck.m_Disp;
			}
			else if(i_Type == Type.Open)
			{
				lst			= pck.m_Open;
			}
			else if(i_Type == Type.Play)
			{
				lst			= pck.m_Play;
			}
			else
			{
				// Any type other than Disp, Open or Play searches the clear list, so OutDate and
				// None behave like Clear here.
				lst			= pck.m_Clear;
			}

			foreach(string id in lst)
			{
				if(id == i_ID)
				{
					return true;
				}
			}

			return false;
		}

		public static Type GetType(
			Category			i_Category,
			string				i_ID
		)
		{
			// An empty or null ID returns before any pack is touched.
			if(i_ID == null || i_ID == "")
			{
				return Type.None;
			}

			CIdPack pck;

			if(i_Category == Category.Group)
			{
				pck			= m_Groups;
			}
			else if(i_Category == Category.World)
			{
				pck			= m_Worlds;
			}
			else if(i_Category == Category.Stage)
			{
				pck			= m_Stages;
			}
			else
			{
				pck			= m_Quests;
			}

			// The lists are checked in the order Disp, Open, Play, Clear, and the first hit wins.
			// OutDate is never returned.
			foreach(string id in pck.m_Disp)
			{
				if(id == i_ID)
				{
					return Type.Disp;
				}
			}

			foreach(string id in pck.m_Open)
			{
				if(id == i_ID)
				{
					return Type.Open;
				}
			}

			foreach(string id in pck.m_Play)
			{
				if(id == i_ID)
				{
					return Type.Play;
				}
			}

			foreach(string id in pck.m_Clear)
			{
				if(id == i_ID)
				{
					return Type.Clear;
				}
			}

			return Type.None;
		}

		// リストに存在するかどうか(Event用)
		public static Type GetTypeEventOutDate(
			Category i_Category,
			string i_ID
		)
		{
			// Mirrors GetType over the event lists. For Stage and Quest those lists are empty, so
			// the result is always None.
			if (i_ID == null || i_ID == "")
			{
				return Type.None;
			}

			CIdPack pck;

			if (i_Category == Category.Group)
			{
				pck = m_Groups;
			}
			else if (i_Category == Category.World)
			{
				pck = m_Worlds;
			}
			else if (i_Category == Category.Stage)
			{
				pck = m_Stages;
			}
			else
			{
				pck = m_Quests;
			}

			foreach (string id in pck.m_EvodDisp)
			{
				if (id == i_ID)
				{
					return Type.Disp;
				}
			}

			foreach (string id in pck.m_EvodOpen)
			{
				if (id == i_ID)
				{
					return Type.Open;
				}
			}

			foreach (string id in pck.m_EvodPlay)
			{
				if (id == i_ID)
				{
					return Type.Play;
				}
			}

			foreach (string id in pck.m_EvodClear)
			{
				if (id == i_ID)
				{
					return Type.Clear;
				}
			}
			return Type.None;
		}

		// グループリストを取得する
		public static List<string> GetGroupList(
			Type i_Type,
			GroupType i_GroupType
		)
		{
			// グループリスト取得
			string[] group_list = GetIdList(Category.Group, i_Type);

			// Keeps only the groups of the requested state whose master data shows the requested
			// kind. Group IDs with no master data are dropped.
			List<string> use_group_list = new List<string>();

			// グループのデータを調べて
			foreach (string group_id in group_list)
			{
				var group_data = DQuestGroup.GetData(group_id);
				if (group_data != null)
				{
					if (i_GroupType == GroupType.Main && group_data.m_sDispSelect == DQuestDefine.GROUP_MAIN)
					{
						use_group_list.Add(group_id);
					}
					else if (i_GroupType == GroupType.Sub && group_data.m_sDispSelect == DQuestDefine.GROUP_SUB)
					{
						use_group_list.Add(group_id);
					}
					else if (i_GroupType == GroupType.Event && group_data.m_sDispSelect == DQuestDefine.GROUP_EVENT)
					{
						use_group_list.Add(group_id);
					}
				}
			}
			return use_group_list;
		}
		/// <summary>
		/// Concatenates the Disp, Open, Play and Clear results in that order. Out-of-date groups
		/// are not included. The Count checks do not change the result.
		/// </summary>
		public static List<string> GetGroupList(GroupType i_GroupType)
		{
			List<string> total_groupid_list = new List<string>();

			List<string> tmp_group_list = GetGroupList(Type.Disp, i_GroupType);
			if (tmp_group_list.Count != 0)
			{
				total_groupid_list.AddRange(tmp_group_list);
			}
			tmp_group_list = GetGroupList(Type.Open, i_GroupType);
			if (tmp_group_list.Count != 0)
			{
				total_groupid_list.AddRange(tmp_group_list);
			}
			tmp_group_list = GetGroupList(Type.Play, i_GroupType);
			if (tmp_group_list.Count != 0)
			{
				total_groupid_list.AddRange(tmp_group_list);
			}
			tmp_group_list = GetGroupList(Type.Clear, i_GroupType);
			if (tmp_group_list.Count != 0)
			{
				total_groupid_list.AddRange(tmp_group_list);
			}

			return total_groupid_list;
		}

		// Quest一覧で最後に開催されていたQuestを保持してるかどうか
		public static bool IsLastExec(string i_GroupID, string i_QuestID)
		{
			// Both the group ID and the quest ID must match the same entry.
			foreach (var i in m_LastExecID)
			{
				if (i.Item1 == i_GroupID && i.Item2 == i_QuestID)
				{
					return true;
				}
			}
			return false;
		}

		// 通知数
		public static int GetInformNumber(
			Category			i_Category,
			string				i_ID
		)
		{
			// Returns the number of the first inform entry whose ID matches i_ID.
			CIdPack pck;

			if(i_Category == Category.Group)
			{
				pck				= m_Groups;
			}
			else if(i_Category == Category.World)
			{
				pck				= m_Worlds;
			}
			else if(i_Category == Category.Stage)
			{
				pck				= m_Stages;
			}
			else
			{
				pck				= m_Quests;
			}

			foreach(var one in pck.m_Inform)
			{
				if(i_ID == one.Item1)
				{
					return one.Item2;
				}
			}

			// A missing ID gives 0, which looks the same as an entry whose number is 0, so an
			// absent world or stage has no flags set.
			return 0;
		}

		// WorldFlag取得
		public static int GetWorldFlagValue(string i_WorldID)
		{
			return GetInformNumber(Category.World, i_WorldID);
		}
		// WorldFlagが立っているかを確認
		public static bool IsWorldFlag(string i_WorldID, WorldFlag i_Flag)
		{
			// Any shared bit gives true. For example, inform 9 with FirstTransADV (8) gives 9 & 8
			// = 8, so true. A combined flag argument is true if any one of its bits is set.
			return (GetInformNumber(Category.World, i_WorldID) & (int)i_Flag) != 0;
		}
		// WorldFlag設定
		// 返却値 : 設定後のフラグの値
		// 注意   : m_Worldsに該当データが存在する前提で動作。データがない場合は設定したい値をそのまま返却
		public static int SetWorldFlag(string i_WorldID, WorldFlag i_Flag)
		{
			CIdPack pck = m_Worlds;
			// Indexing the array writes into the stored tuple in place. A foreach copy would lose
			// the change. The change exists only in memory until the next Set replaces the pack.
			// For example, 1 | FirstTrans2 (2) stores and returns 3.
			for (int i = 0; i < pck.m_Inform.Length; i++)
			{
				if (i_WorldID == pck.m_Inform[i].Item1)
				{
					pck.m_Inform[i].Item2 |= (int)i_Flag;
					return pck.m_Inform[i].Item2;
				}
			}
			// 該当データがない場合はflagそのものを返却
			return (int)i_Flag;
		}
		// StageFlag取得
		public static int GetStageFlagValue(string i_StageID)
		{
			return GetInformNumber(Category.Stage, i_StageID);
		}
		// StageFlagが立っているかを確認
		public static bool IsStageFlag(string i_StageID, StageFlag i_Flag)
		{
			return (GetInformNumber(Category.Stage, i_StageID) & (int)i_Flag) != 0;
		}
		// StageFlag設定
		// 返却値 : 設定後のフラグの値
		// 注意   : m_Stageに該当データが存在する前提で動作。データがない場合は設定したい値をそのまま返却
		public static int SetStageFlag(string i_StageID, StageFlag i_Flag)
		{
			// Works the same way as SetWorldFlag, but on the stage pack's inform entries.
			CIdPack pck = m_Stages;
			for (int i = 0; i < pck.m_Inform.Length; i++)
			{
				if (i_StageID == pck.m_Inform[i].Item1)
				{
					pck.m_Inform[i].Item2 |= (int)i_Flag;
					return pck.m_Inform[i].Item2;
				}
			}
			// 該当データがない場合はflagそのものを返却
			return (int)i_Flag;
		}

		// 制限の取得
		public static CLimit GetLimit(string i_QuestID, string i_BattleID)
		{
			// List.Find returns null when no limit exists for that quest and battle pair.
			return m_Limit.Find(n => (i_QuestID == n.m_QuestID && i_BattleID == n.m_BattleID));
		}

		// ----------------------------------------------------------------------------------------------

		private static CIdPack									m_Groups;
		/// <summary>
		/// All four packs are null until the first Set, and each is replaced as a whole on every
		/// Set.
		/// </summary>
		private static CIdPack									m_Worlds;
		private static CIdPack									m_Stages;
		private static CIdPack									m_Quests;
		/// <summary>
		/// Cleared and refilled by each Set. The lists are never replaced, so they are never null.
		/// </summary>
		private static List<CLimit>								m_Limit = new List<CLimit>();
		private static List<(string groupid,string questid)>					m_LastExecID = new List<(string, string)>();
	}

	// --------------------------------------------------------------------------------------------------
}
