/*
 * Loads the quest master tables (quest groups, quests, stages and worlds) from JSON arrays into
 * dictionaries keyed by each record's m_sID, and defines the battle record type. Each table class
 * keeps one static m_Instance. Its Initialize clears and refills that instance's dictionary, and
 * the static GetData lookups read from it, so a lookup finds nothing until Initialize has run.
 * Each record is parsed by a private DataInit, which calls LoadBase and then reads the table's own
 * keys. DQuestBattleData reads no JSON here; it follows its wave IDs through the wave, enemy group
 * set, enemy group, enemy, enemy parameter and item reward group lookups to build enemy and drop
 * lists.
 */
using Galvarex;
using System;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{

    // ==============
    // マスターデータ
    // ==============

    //------------
    // 極秘クエストグループ
    //------------
    public class DQuestGroupData : CMasterDataBase
    {
        public string m_sName;
        /// <summary>
        /// Filter key for DQuestGroup.GetDataList, which keeps only the groups whose value equals
        /// the requested quest type by ordinal, case-sensitive string equality.
        /// </summary>
        public string m_sDispSelect;
        /// <summary>
        /// Sort key for DQuestGroup.GetDataList: groups with smaller weights come first in the
        /// returned ID list.
        /// </summary>
        public int m_iDispWt;
        public string m_sBannerImg;
        public bool m_bBadge;
        /// <summary>
        /// Open and close dates, time zone and weekly values are kept as the raw strings from the
        /// JSON; nothing in this table parses or checks them.
        /// </summary>
        public string m_sOpenDate;
        public string m_sCloseDate;
        public string m_sTimeZone;
        public string m_sWeekly;
        public int m_iClearCount;
        public int m_iChallengeCount;
        public int m_iCountResetDays;
        public string m_sClearReward;
        public string m_sEventID;
        public string m_sDispCondID;
        public string m_sSimpleRelCondID;
        public string m_sReleaseCondID;
        public string m_sSimpleClearCondID;
        public string m_sClearCondID;
        public string[] m_sWorldID;
        public string[] m_sQuestID;
    }


    /// <summary>
    /// Quest group table. The static m_Instance owns the dictionary, Initialize fills it, and the
    /// static methods query it. GetDataList adds a view of the IDs, filtered by display selection
    /// and sorted by weight.
    /// </summary>
    public class DQuestGroup : CMasterRoot
    {
        /// <summary>
        /// Rebuilds the table from a JSON array, one record per element in array order. Clearing
        /// first makes a second call replace the contents instead of merging with them.
        /// Dictionary.Add throws on a repeated or null m_sID, so a duplicate ID in the data stops
        /// loading partway and keeps the records added before it.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            m_Data.Clear();

            int iSize = i_JsonNode.Count;

            for (int i = 0; i < iSize; i++)
            {
                DQuestGroupData data = DataInit(i_JsonNode[i]);

                // m_sID must be set by the time DataInit returns, because it becomes the
                // dictionary key that every GetData lookup and every ID list depends on.
                m_Data.Add(data.m_sID, data);
            }
        }

        /// <summary>
        /// LoadBase runs before the group-specific keys are read. The quoted JSON key names are
        /// what tie each field to the data file, so renaming a field here does not change which key
        /// it reads.
        /// </summary>
        private DQuestGroupData DataInit(JsonNode i_JsonNode)
        {
            DQuestGroupData data = new DQuestGroupData();

            JsonNode param = i_JsonNode;

            data.LoadBase(param);
            // @ Start
            // 極秘クエストグループ.json マスターデータ情報参照
            {
                data.m_sName = SelbeDex.CJsonNodeCtr.GetString(param, "gr_name");
                data.m_sDispSelect = SelbeDex.CJsonNodeCtr.GetString(param, "disp_slct");
                data.m_iDispWt = SelbeDex.CJsonNodeCtr.GetInt(param, "disp_wt");
                data.m_sBannerImg = SelbeDex.CJsonNodeCtr.GetString(param, "bnr_img");
                data.m_bBadge = SelbeDex.CJsonNodeCtr.GetBool(param, "bge");
                data.m_sOpenDate = SelbeDex.CJsonNodeCtr.GetString(param, "opn_date");
                data.m_sCloseDate = SelbeDex.CJsonNodeCtr.GetString(param, "cld_date");
                data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(param, "tz");
                data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(param, "wky");
                data.m_iClearCount = SelbeDex.CJsonNodeCtr.GetInt(param, "clr_cnt_lim");
                data.m_iChallengeCount = SelbeDex.CJsonNodeCtr.GetInt(param, "chal_cnt_lim");
                data.m_iCountResetDays = SelbeDex.CJsonNodeCtr.GetInt(param, "cnt_rst_days");
                data.m_sClearReward = SelbeDex.CJsonNodeCtr.GetString(param, "gr_clr_rwd");
                data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(param, "event_id");
                data.m_sDispCondID = SelbeDex.CJsonNodeCtr.GetString(param, "disp_cond_id");
                data.m_sSimpleRelCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_rel_cond_id");
                data.m_sReleaseCondID = SelbeDex.CJsonNodeCtr.GetString(param, "rel_cond_id");
                data.m_sSimpleClearCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_clr_cond_id");
                data.m_sClearCondID = SelbeDex.CJsonNodeCtr.GetString(param, "clr_cond_id");
                data.m_sWorldID = SelbeDex.CJsonNodeCtr.GetStringList(param, "quest_world_id_table");
                data.m_sQuestID = SelbeDex.CJsonNodeCtr.GetStringList(param, "quest_id_table");
            }
            // @ End		

            return data;
        }

        /// <summary>
        /// Returns the group for i_ID, or null when that ID was not loaded; TryGetValue leaves data
        /// at its default of null on a miss. A null i_ID makes the dictionary throw
        /// ArgumentNullException instead of returning null.
        /// </summary>
        public static DQuestGroupData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }

            DQuestGroupData data;
            m_Instance.m_Data.TryGetValue(i_ID, out data);

            return data;
        }
        
        //全体のデータを返す
        public static Dictionary<string, DQuestGroupData> GetData()
        {
            // Returns the live dictionary, not a copy. A caller that adds or removes entries
            // changes what every later lookup sees, and the next Initialize clears the dictionary
            // the caller is holding.
            return m_Instance.m_Data;
        }

        /// <summary>
        /// Comparison for List.Sort that orders group IDs by ascending m_iDispWt. For example,
        /// weights 10 and 30 give 10 - 30 = -20, so the first ID sorts ahead. If either ID is not
        /// in the table, the pair is reported as equal. GetDataList only passes keys taken from the
        /// same dictionary, so that branch does not occur there.
        /// </summary>
        private static int CompareSort(string i_Data1, string i_Data2)
        {
            DQuestGroupData Data1 = GetData(i_Data1);
            DQuestGroupData Data2 = GetData(i_Data2);

            if (Data1 == null || Data2 == null)
            {
                return 0;
            }

            return Data1.m_iDispWt - Data2.m_iDispWt;
        }
        
        //ソートしたデータを返す
        public static List<string> GetDataList(string i_QuestType)
        {
            if (m_Instance == null)
            {
                return null;
            }

            // Collects the keys whose m_sDispSelect exactly equals i_QuestType. If nothing
            // matches, the caller gets an empty list, not null; null is returned only when there
            // is no instance.
            List<string> List = new List<string>();
            foreach (var data in m_Instance.m_Data)
            {
                if (data.Value.m_sDispSelect == i_QuestType)
                {
                    List.Add(data.Key);
                }
            }
            // List.Sort is not stable, so IDs with equal weight may come out in any order relative
            // to each other. For example, A (weight 20), B (weight 5) and C (weight 20) sort to B
            // first, followed by A and C in either order.
            Comparison<string> comp = CompareSort;
            List.Sort(comp);
            return List;
        }

        /// <summary>
        /// Owned by the instance but reached only through the static members via m_Instance.
        /// </summary>
        private Dictionary<string, DQuestGroupData> m_Data = new Dictionary<string, DQuestGroupData>();

        /// <summary>
        /// Public and assignable. This is the single shared table the static methods read, so
        /// assigning another instance switches every lookup to that instance's data.
        /// </summary>
        public static DQuestGroup m_Instance = new DQuestGroup();
    }


    //------------
    // クエスト
    //------------

    public class DQuestData : CMasterDataBase
    {
        /// <summary>
        /// Not read from JSON: DQuest.Initialize sets it to the record's position in the source
        /// array, so the third element gets 2.
        /// </summary>
        public int m_iIndex;
        public string m_sQuestTitle;
        public int m_iDispWt;
        public string m_sBannerImg1;
        public string m_sBannerImg2;
        public string m_sBannerBase;
        public bool m_bBadge;
        /// <summary>
        /// Schedule values are stored as raw strings, as in the group table; DataInit does not
        /// interpret them.
        /// </summary>
        public string m_sOpenDate;
        public string m_sCloseDate;
        public string m_sTimeZone;
        public string m_sWeekly;
        public int m_iLimitTime;
        public int m_iBattleCount;
        public string[] m_sBtlID;
        public int m_iClearCount;
        public int m_iChallengeCount;
        public int m_iCountResetDays;
        public string m_sAfterClearCondition;
        public string m_sAfterClearReleaseChange;
        public string m_sSkipTicket;
        public string m_sFirstClearReward;
        public string m_sDispCondID;
        public string m_sSimpleRelCondID;
        public string m_sReleaseCondID;
        public string m_sReleaseCondText;
        public string m_sQuestType;
        public string m_sReleaseFocus;
        /// <summary>
        /// Start/end pairs read from release_sp_table. After DataInit this is never null; a list
        /// count of zero gives an empty array.
        /// </summary>
        public CRouteRelease[] m_RouteRelease;
        public string m_sDeleteFocus;
        /// <summary>
        /// Filled from delete_sp_table in the same way as m_RouteRelease, and also never null after
        /// DataInit.
        /// </summary>
        public CRouteDelete[] m_RouteDelete;

        /// <summary>
        /// One start/end pair from a route table entry. CRouteDelete has the same shape but is
        /// filled from the delete keys.
        /// </summary>
        public class CRouteRelease
        {
            public string m_sStart;
            public string m_sEnd;
        }
        public class CRouteDelete
        {
            public string m_sStart;
            public string m_sEnd;
        }
    }

    /// <summary>
    /// Quest table. It works like the group table, adds each record's array position, and expands
    /// the two nested route lists into typed arrays.
    /// </summary>
    public class DQuest : CMasterRoot
    {
        /// <summary>
        /// Same clear-then-add rebuild as the group table. A duplicate or null m_sID throws from
        /// Dictionary.Add and stops the load partway.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            m_Data.Clear();

            int iSize = i_JsonNode.Count;

            for (int i = 0; i < iSize; i++)
            {
                DQuestData data = DataInit(i_JsonNode[i]);
                // Assigned after DataInit, so the array position always overwrites whatever the
                // field held. It keeps the source order, which the dictionary itself does not
                // promise to preserve.
                data.m_iIndex = i;
                m_Data.Add(data.m_sID, data);
            }
        }

        private DQuestData DataInit(JsonNode i_JsonNode)
        {
            DQuestData data = new DQuestData();

            JsonNode param = i_JsonNode;
            // param2 and iSize are shared by both route tables below. Each block sets them again
            // before using them.
            JsonNode param2 = null;
            int iSize = 0;

            data.LoadBase(param);
            // @ Start
            // クエスト.json マスターデータ情報参照
            {
                data.m_sQuestTitle = SelbeDex.CJsonNodeCtr.GetString(param, "qst_ttl");
                data.m_iDispWt = SelbeDex.CJsonNodeCtr.GetInt(param, "disp_wt");
                data.m_sBannerImg1 = SelbeDex.CJsonNodeCtr.GetString(param, "bnr_img_1");
                data.m_sBannerImg2 = SelbeDex.CJsonNodeCtr.GetString(param, "bnr_img_2");
                data.m_sBannerBase = SelbeDex.CJsonNodeCtr.GetString(param, "bnr_base");
                data.m_bBadge = SelbeDex.CJsonNodeCtr.GetBool(param, "bge");
                data.m_sOpenDate = SelbeDex.CJsonNodeCtr.GetString(param, "opn_date");
                data.m_sCloseDate = SelbeDex.CJsonNodeCtr.GetString(param, "cld_date");
                data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(param, "tz");
                data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(param, "wky");
                data.m_iLimitTime = SelbeDex.CJsonNodeCtr.GetInt(param, "lim_time");
                data.m_iBattleCount = SelbeDex.CJsonNodeCtr.GetInt(param, "btl_cnt");
                data.m_sBtlID = SelbeDex.CJsonNodeCtr.GetStringList(param, "btl_id_table");
                data.m_iClearCount = SelbeDex.CJsonNodeCtr.GetInt(param, "clr_cnt_lim");
                data.m_iChallengeCount = SelbeDex.CJsonNodeCtr.GetInt(param, "chal_cnt_lim");
                data.m_iCountResetDays = SelbeDex.CJsonNodeCtr.GetInt(param, "cnt_rst_days");
                data.m_sAfterClearCondition = SelbeDex.CJsonNodeCtr.GetString(param, "aft_clr_cond");
                data.m_sAfterClearReleaseChange = SelbeDex.CJsonNodeCtr.GetString(param, "aft_clr_rel_chg");
                data.m_sSkipTicket = SelbeDex.CJsonNodeCtr.GetString(param, "skip_tix");
                data.m_sFirstClearReward = SelbeDex.CJsonNodeCtr.GetString(param, "first_clr_rwd");
                data.m_sDispCondID = SelbeDex.CJsonNodeCtr.GetString(param, "disp_cond_id");
                data.m_sSimpleRelCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_rel_cond_id");
                data.m_sReleaseCondID = SelbeDex.CJsonNodeCtr.GetString(param, "rel_cond_id");
                data.m_sReleaseCondText = SelbeDex.CJsonNodeCtr.GetString(param, "rel_cond_text");
                data.m_sQuestType = SelbeDex.CJsonNodeCtr.GetString(param, "qst_type");
                data.m_sReleaseFocus = SelbeDex.CJsonNodeCtr.GetString(param, "release_focus");
                {
                    // The key is held in a variable because it is used twice, once for the count
                    // and once to index each entry, and the two must match.
                    string sKey = "release_sp_table";
                    iSize = SelbeDex.CJsonNodeCtr.GetListCount(param, sKey);
                    // A zero count uses the shared Array.Empty instance instead of allocating, so
                    // callers can loop over m_RouteRelease without a null check.
                    data.m_RouteRelease = iSize == 0 ? Array.Empty<DQuestData.CRouteRelease>() : new DQuestData.CRouteRelease[iSize];
                    for (int i = 0; i < iSize; i++)
                    {
                        data.m_RouteRelease[i] = new DQuestData.CRouteRelease();
                        // Indexes param directly by key and position. This relies on GetListCount
                        // having reported a count no larger than the actual list.
                        param2 = param[sKey][i];
                        data.m_RouteRelease[i].m_sStart = SelbeDex.CJsonNodeCtr.GetString(param2, "release_sp");
                        data.m_RouteRelease[i].m_sEnd = SelbeDex.CJsonNodeCtr.GetString(param2, "release_ep");
                    }
                }
                data.m_sDeleteFocus = SelbeDex.CJsonNodeCtr.GetString(param, "delete_focus");
                {
                    string sKey = "delete_sp_table";
                    // Same pattern as the release table, with delete_sp and delete_ep mapped to
                    // m_sStart and m_sEnd of each CRouteDelete.
                    iSize = SelbeDex.CJsonNodeCtr.GetListCount(param, sKey);
                    data.m_RouteDelete = iSize == 0 ? Array.Empty<DQuestData.CRouteDelete>() : new DQuestData.CRouteDelete[iSize];
                    for (int i = 0; i < iSize; i++)
                    {
                        data.m_RouteDelete[i] = new DQuestData.CRouteDelete();
                        param2 = param[sKey][i];
                        data.m_RouteDelete[i].m_sStart = SelbeDex.CJsonNodeCtr.GetString(param2, "delete_sp");
                        data.m_RouteDelete[i].m_sEnd = SelbeDex.CJsonNodeCtr.GetString(param2, "delete_ep");
                    }
                }
            }
            // @ End		

            return data;
        }

        /// <summary>
        /// Returns the quest for i_ID, or null when the ID is absent; a null i_ID throws from
        /// TryGetValue.
        /// </summary>
        public static DQuestData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }

            DQuestData data;
            m_Instance.m_Data.TryGetValue(i_ID, out data);

            return data;
        }

        /// <summary>
        /// This table has no whole-dictionary or ID-list accessor; quests are reached only one ID
        /// at a time through GetData.
        /// </summary>
        private Dictionary<string, DQuestData> m_Data = new Dictionary<string, DQuestData>();

        public static DQuest m_Instance = new DQuest();
 
    }


    //------------
    // クエストステージ
    //------------
    public class DQuestStageData : CMasterDataBase
    {
        public string m_sStageName;
        /// <summary>
        /// Schedule fields are stored as raw strings; nothing in this table checks or converts
        /// them.
        /// </summary>
        public string m_sOpenDate;
        public string m_sCloseDate;
        public string m_sTimeZone;
        public string m_sWeekly;
        public string m_sFirstAdvPart;
        public string m_sBaseImg;
        public string m_sBaseImgSize;
        public string m_sBaseChageCondID;
        public string m_sBaseChangeImg;
        public string m_sBaseChangeImgSize;
        public string m_sBaseChangeEff;
        public string m_sBaseDeleteEff;
        public string m_sBaseExSet;
        public string m_sDisp;
        public int m_iLimitTime;
        public string m_sStageClearReward;
        public string m_sDispCondID;
        public string m_sSimpleRelCondID;
        public string m_sReleaseCondID;
        public string m_sSimpleClearCondID;
        public string m_sClearCondID;
        /// <summary>グループマップ上ステージ表示位置X座標</summary>
        public int m_iPosX;
        /// <summary>グループマップ上ステージ表示位置Y座標</summary>
        public int m_iPosY;
        public string[] m_sQuestID;
    }


    /// <summary>
    /// Stage table. It uses the same load and lookup pattern as the group table, plus an unsorted
    /// list of all stage IDs.
    /// </summary>
    public class DQuestStage : CMasterRoot
    {
        /// <summary>
        /// Clear-then-add rebuild. Records keep no array index here, and a repeated m_sID throws
        /// from Dictionary.Add.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            m_Data.Clear();

            int iSize = i_JsonNode.Count;

            for(int i = 0; i < iSize; i++)
            {
                DQuestStageData data = DataInit(i_JsonNode[i]);

                m_Data.Add(data.m_sID, data);
            }
        }

        private DQuestStageData DataInit(JsonNode i_JsonNode)
        {
            DQuestStageData data = new DQuestStageData();

            JsonNode param = i_JsonNode;

            data.LoadBase(param);
            // @ Start
            // クエストステージ.json マスターデータ情報参照
            {
                data.m_sStageName = SelbeDex.CJsonNodeCtr.GetString(param, "stg_name");
                data.m_sOpenDate = SelbeDex.CJsonNodeCtr.GetString(param, "opn_date");
                data.m_sCloseDate = SelbeDex.CJsonNodeCtr.GetString(param, "cld_date");
                data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(param, "tz");
                data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(param, "wky");
                data.m_sFirstAdvPart = SelbeDex.CJsonNodeCtr.GetString(param, "first_ts_adv_1");
                data.m_sBaseImg = SelbeDex.CJsonNodeCtr.GetString(param, "base_img");
                data.m_sBaseImgSize = SelbeDex.CJsonNodeCtr.GetString(param, "base_img_size");
                data.m_sBaseChageCondID = SelbeDex.CJsonNodeCtr.GetString(param, "base_chg_cond_id");
                data.m_sBaseChangeImg = SelbeDex.CJsonNodeCtr.GetString(param, "base_chg_img");
                data.m_sBaseChangeImgSize = SelbeDex.CJsonNodeCtr.GetString(param, "base_chg_img_size");
                data.m_sBaseChangeEff = SelbeDex.CJsonNodeCtr.GetString(param, "base_chg_eff");
                data.m_sBaseDeleteEff = SelbeDex.CJsonNodeCtr.GetString(param, "base_del_eff");
                data.m_sBaseExSet = SelbeDex.CJsonNodeCtr.GetString(param, "base_ex_set");
                data.m_sDisp = SelbeDex.CJsonNodeCtr.GetString(param, "disp");
                data.m_iLimitTime = SelbeDex.CJsonNodeCtr.GetInt(param, "lim_time");
                data.m_sStageClearReward = SelbeDex.CJsonNodeCtr.GetString(param, "stg_clr_rwd");
                data.m_sDispCondID = SelbeDex.CJsonNodeCtr.GetString(param, "disp_cond_id");
                data.m_sSimpleRelCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_rel_cond_id");
                data.m_sReleaseCondID = SelbeDex.CJsonNodeCtr.GetString(param, "rel_cond_id");
                data.m_sSimpleClearCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_clr_cond_id");
                data.m_sClearCondID = SelbeDex.CJsonNodeCtr.GetString(param, "clr_cond_id");
                data.m_iPosX = SelbeDex.CJsonNodeCtr.GetInt(param, "gpos_x");
                data.m_iPosY = SelbeDex.CJsonNodeCtr.GetInt(param, "gpos_y");
                data.m_sQuestID = SelbeDex.CJsonNodeCtr.GetStringList(param, "quest_id_table");
            }
            // @ End		

            return data;
        }

        /// <summary>
        /// Returns the stage for i_ID, or null on a miss; TryGetValue leaves data at its default of
        /// null.
        /// </summary>
        public static DQuestStageData GetData(string i_ID)
        {
            if(m_Instance == null)
            {
                return null;
            }

            DQuestStageData data;
            m_Instance.m_Data.TryGetValue(i_ID, out data);

            return data;
        }

        //全体のデータを返す
        public static Dictionary<string, DQuestStageData> GetData()
        {
            // Returns the live dictionary, so changes a caller makes to it show up in every stage
            // lookup until the next Initialize.
            return m_Instance.m_Data;
        }

        //--IDのみ必要な時用--//
        public static List<string> GetDataList()
        {
            if(m_Instance == null)
            {
                return null;
            }

            // Copies the keys into a new list in the dictionary's enumeration order, which is not
            // a defined sort; callers that need an order must sort the list. The caller can change
            // the copy freely without affecting the table.
            List<string> List = new List<string>();
            foreach (var data in m_Instance.m_Data)
            {
                List.Add(data.Key);
            }
            return List;
        }

        private Dictionary<string, DQuestStageData> m_Data = new Dictionary<string, DQuestStageData>();

        public static DQuestStage m_Instance = new DQuestStage();
 
    }


    //------------
    // クエストワールド
    //------------
    public class DQuestWorldData : CMasterDataBase
    {
        public string m_sName;
        public string m_sNumber;
        public string m_sFirstTransEff;
        public string m_sFirstTransAdv1;
        public string m_sFirstTransBtl;
        public string m_sWorldMap1;
        public string m_sWorldMap1Eff;
        public string m_sWorldMapBgm1;
        public string m_sWorldMap2ChangeCondID;
        public string m_sWorldMap2ChangeEff;
        public string m_sWorldMap2;
        public string m_sWorldMap2Eff;
        public string m_sWorldMapBgm2;
        public string m_sWorldMap3ChangeCondID;
        public string m_sWorldMap3ChangeEff;
        public string m_sWorldMap3;
        public string m_sWorldMap3Eff;
        public string m_sWorldMapBgm3;
        public int m_iMapH;
        public int m_iMapW;
        public string m_sOpenDate;
        public string m_sCloseDate;
        public string m_sDisp;
        public string m_sTimeZone;
        public string m_sWeekly;
        public string m_sClearReward;
        public string m_sEventID;
        public string m_sDispCondID;
        public string m_sSimpleRelCondID;
        public string m_sReleaseCondID;
        public string[] m_sStageID;
    }


    /// <summary>
    /// World table. It uses the same load and lookup pattern as the stage table; each world lists
    /// its stage IDs in m_sStageID.
    /// </summary>
    public class DQuestWorld : CMasterRoot
    {
        override public void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets a reload replace every world. A duplicate m_sID in the array
            // throws from Dictionary.Add after the earlier records have been added.
            m_Data.Clear();

            int iSize = i_JsonNode.Count;

            for(int i = 0; i < iSize; i++)
            {
                DQuestWorldData data = DataInit(i_JsonNode[i]);

                m_Data.Add(data.m_sID, data);
            }
        }

        private DQuestWorldData DataInit(JsonNode i_JsonNode)
        {
            DQuestWorldData data = new DQuestWorldData();

            JsonNode param = i_JsonNode;

            data.LoadBase(param);
            // @ Start
            // クエストワールド.json マスターデータ情報参照
            {
                data.m_sName = SelbeDex.CJsonNodeCtr.GetString(param, "wld_name");
                data.m_sNumber = SelbeDex.CJsonNodeCtr.GetString(param, "wld_number");
                data.m_sFirstTransEff = SelbeDex.CJsonNodeCtr.GetString(param, "first_ts_eff");
                data.m_sFirstTransAdv1 = SelbeDex.CJsonNodeCtr.GetString(param, "first_ts_adv_1");
                data.m_sFirstTransBtl = SelbeDex.CJsonNodeCtr.GetString(param, "first_ts_btl");
                data.m_sWorldMap1 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_1");
                data.m_sWorldMap1Eff = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_1_eff");
                data.m_sWorldMapBgm1 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_1_bgm");
                data.m_sWorldMap2ChangeCondID = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_2_chg_cond_id");
                data.m_sWorldMap2ChangeEff = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_2_chg_eff");
                data.m_sWorldMap2 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_2");
                data.m_sWorldMap2Eff = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_2_eff");
                data.m_sWorldMapBgm2 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_2_bgm");
                data.m_sWorldMap3ChangeCondID = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_3_chg_cond_id");
                data.m_sWorldMap3ChangeEff = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_3_chg_eff");
                data.m_sWorldMap3 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_3");
                data.m_sWorldMap3Eff = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_3_eff");
                data.m_sWorldMapBgm3 = SelbeDex.CJsonNodeCtr.GetString(param, "wld_map_3_bgm");
                data.m_iMapH = SelbeDex.CJsonNodeCtr.GetInt(param, "wld_map_h");
                data.m_iMapW = SelbeDex.CJsonNodeCtr.GetInt(param, "wld_map_w");
                data.m_sOpenDate = SelbeDex.CJsonNodeCtr.GetString(param, "opn_date");
                data.m_sCloseDate = SelbeDex.CJsonNodeCtr.GetString(param, "cld_date");
                data.m_sDisp = SelbeDex.CJsonNodeCtr.GetString(param, "disp");
                data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(param, "tz");
                data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(param, "wky");
                data.m_sClearReward = SelbeDex.CJsonNodeCtr.GetString(param, "wld_clr_rwd");
                data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(param, "event_id");
                data.m_sDispCondID = SelbeDex.CJsonNodeCtr.GetString(param, "disp_cond_id");
                data.m_sSimpleRelCondID = SelbeDex.CJsonNodeCtr.GetString(param, "simple_rel_cond_id");
                data.m_sReleaseCondID = SelbeDex.CJsonNodeCtr.GetString(param, "rel_cond_id");
                data.m_sStageID = SelbeDex.CJsonNodeCtr.GetStringList(param, "stage_id_table");
            }
            // @ End		

            return data;
        }

        /// <summary>
        /// Returns the world for i_ID, or null when it was not loaded; a null i_ID throws instead.
        /// </summary>
        public static DQuestWorldData GetData(string i_ID)
        {
            if(m_Instance == null)
            {
                return null;
            }

            DQuestWorldData data;
            m_Instance.m_Data.TryGetValue(i_ID, out data);

            return data;
        }
        
        //全体のデータを返す
        public static Dictionary<string, DQuestWorldData> GetData()
        {
            return m_Instance.m_Data;
        }

        //--IDのみ必要な時用--//
        public static List<string> GetDataList()
        {
            if(m_Instance == null)
            {
                return null;
            }

            // Builds a fresh list of world IDs in the dictionary's enumeration order, not in array
            // order or any sort order.
            List<string> List = new List<string>();
            foreach (var data in m_Instance.m_Data)
            {
                List.Add(data.Key);
            }
            return List;
        }

        private Dictionary<string, DQuestWorldData> m_Data = new Dictionary<string, DQuestWorldData>();

        public static DQuestWorld m_Instance = new DQuestWorld();
 
    }


    //------------
    // クエストバトル
    //------------

    public class DQuestBattleData : CMasterDataBase
    {
        /// <summary>
        /// Read by GetWaveCount, GetEnemyParamList and GetDropRewardGroupList. All three stop at
        /// the first null or empty entry, so any IDs after a gap are ignored.
        /// </summary>
        public string[]     m_sWaveID;                  // ウェーブIDテーブル
        public int          m_iCsmAP;                   // クエストバトル開始時消費AP量(課金AP含む)
        public string       m_sHeroSkillOff;            // ヒーロー固有 SPスキルを適用するか("1":する, "0":しない)
        public string       m_sContinue;                // バトル開始前にコンティニューが押せるかどうか
        public Int64        m_lClrRwdHeroExp;           // クエストクリア報酬ヒーロー経験値
        public Int64        m_lClrRwdHeroFragExp;       // クエストクリア報酬ヒーロー欠片経験値
        public Int64        m_lClrRwdIntExp;            // クエストクリア報酬知力経験値
        public Int64        m_lClrRwdEp;                // クエストクリア報酬洞察力
        public string       m_sBtlStartAdv;             // クエスト挿入アドベンチャーシーン(開始時)
        public string       m_sBtlEndAdv;               // クエスト挿入アドベンチャーシーン(終了時)
        public string       m_sFieldBgID;               // バトル背景画像ID
        public string       m_sRecdLv;                  // 推奨キャラクターレベル ※表示用
        public string       m_sArrEnemyTypeDisp;        // 敵配置タイプ表示 「完全(陣気)」「不完全(陣気)」を表示するか
        public string       m_sForcedDispEnemyType;     // 問答無用で上記の敵配置タイプ表示を出す

        //※ 敵配置の最大表示数はアプリ側固定で3種類
        //1つでも表示数を上限を超えている場合はヘルプパネルが開けない
        //・LanguageSettingData.json クエストにより挿入のテキスト(挿入タイプ)
        public CLimitBtl[] m_LimitBtl;                // 制限のタイプ
        public string m_sLimBtlFmtNop;                // 人数制限か 
        public string[] m_sLimInfo;                   // 制限情報

        public bool m_bAdmCreQstDispOnly;       // (PUは固定)管理者作成クエストのパーティ表示のみ行う
        public CAdmCreGst[] m_AdmCreGst;        // 管理者作成クエストでのゲスト
        public string m_sAdmCrePartyID;         // 管理者作成クエストの配置するパーティID
        public int m_iClrCntLim;               // クリア回数制限
        public int m_iChalCntLim;              // 挑戦回数制限
        public int m_iCntRstDays;              // 回数カウントリセット経過日数
        // Option----------------
        public int m_iLimBtlFmtNopUl;                 // 参加人数制限のキャラ数 上限
        public int m_iLimBtlFmtNopLl;                 // 参加人数制限のキャラ数 下限
        public string m_sLimBtlFmtSex;                // 参加人数制限の性別
        public string[] m_sLimBtlFmtSexID;            // 参加人数制限の内訳 //UI用
        public int m_iLimBtlFmtSexUl;                 // 参加人数制限の性別_上限 
        public int m_iLimBtlFmtSexLl;                 // 参加人数制限の性別_下限
        public string m_sLimBtlFmtOpus;               // 参加人数制限の作品
        public string m_sLimBtlFmtOpusID;             // 参加人数制限の作品ID //UI用
        public int m_iLimBtlFmtOpusUl;                // 参加人数制限の作品_上限
        public int m_iLimBtlFmtOpusLl;                // 参加人数制限の作品_下限

        public class CLimitBtl
        {
            public string m_sUnqChara;                // キャラクター固有か 
            public string m_sUnqCharaID;              // キャラクターID
            public string m_sUnqHeroineID;            // キャラID_ヒロイン
        }
        public class CAdmCreGst
        {
            public string m_sCharaID;                   // キャラID
            public string m_sUnkDisp;
        }

        //======================================================================>
        /// <summary>
        /// バトルウェーブ最大数を取得
        /// </summary>
        public int GetWaveCount()
        {
            // Counts the leading non-empty IDs rather than all entries, because the loop stops at
            // the first null or empty string. For example, {"W1", "W2", "", "W4"} gives 2.
            int com_iResult = 0;

            foreach (var ID in m_sWaveID)
            {
                if (ID == null || ID == "")
                {
                    break;
                }
                com_iResult += 1;
            }

            return com_iResult;
        }

        /// <summary>
        /// バトルの定義がされているか
        /// </summary>
        public bool IsBattleExist()
        {
            // True exactly when the first wave ID is non-null and non-empty, since GetWaveCount
            // counts only up to the first gap.
            return GetWaveCount() > 0;
        }

        /// <summary>
        /// Bundles the three records for one enemy placement: the group entry that placed it, the
        /// enemy record, and the enemy's first parameter record.
        /// </summary>
        public class CEnemyPackData
        {
            public DQuestBattleEnemyGroupData m_GroupData;
            public DQuestBattleEnemyData m_Data;
            public DQuestBattleEnemyParamData m_Param;
        }
        /// <summary>
        /// 敵パラメーターのリスト化
        /// </summary>
        public List<CEnemyPackData> GetEnemyParamList()
        {
            // Walks each wave up to the first empty ID, then each enemy group set ID in that wave,
            // each entry of the matching enemy group, that entry's enemy, and the enemy's first
            // parameter ID. A lookup that returns null skips only that branch. Results follow
            // wave, set and entry order, and an enemy placed by two entries appears twice.
            List<CEnemyPackData> com_lResult = new List<CEnemyPackData>();

            foreach (var ID in m_sWaveID)
            {
                if (string.IsNullOrEmpty(ID))
                {
                    break;
                }

                {
                    DQuestBattleWaveData tmp_WaveData = DQuestBattleWave.GetData(ID);

                    if (tmp_WaveData != null)
                    {
                        foreach (var enemy_group_set in tmp_WaveData.m_sEnemyGroup)
                        {
                            {
                                DQuestBattleEnemyGroupSetData tmp_EnemyGroupData = DQuestBattleEnemyGroupSet.GetData(enemy_group_set);

                                if (tmp_EnemyGroupData != null)
                                {
                                    // The enemy group is queried with the set record's m_sID, not
                                    // with the string taken from the wave's list.
                                    foreach (var data in DQuestBattleEnemyGroup.GetEnemyGroupData(tmp_EnemyGroupData.m_sID))
                                    {
                                        if (data != null)
                                        {
                                            DQuestBattleEnemyData enemy_data = DQuestBattleEnemy.GetData(data.m_sEnemyID);

                                            // The enemy needs at least one parameter ID. An enemy
                                            // with a null or empty m_sEnemyParamID array is left
                                            // out of the result.
                                            if (enemy_data != null && enemy_data.m_sEnemyParamID != null && enemy_data.m_sEnemyParamID.Length >= 1)
                                            {
                                                //現状は敵の複数形態は考えていないので0番目のみ扱う
                                                DQuestBattleEnemyParamData enemy_param_data = DQuestBattleEnemyParam.GetData(enemy_data.m_sEnemyParamID[0]);

                                                if (enemy_param_data != null)
                                                {
                                                    // Reached only when the group entry, the enemy and
                                                    // the parameter record all resolved, so none of the
                                                    // three pack fields is null.
                                                    CEnemyPackData pPackData = new CEnemyPackData();
                                                    pPackData.m_GroupData = data;
                                                    pPackData.m_Data = enemy_data;
                                                    pPackData.m_Param = enemy_param_data;

                                                    com_lResult.Add(pPackData);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return com_lResult;
        }

        /// <summary>
        /// このバトルで落とすアイテムのリストを返す
        /// </summary>
        public List<DItemRewardGroupData> GetDropRewardGroupList()
        {
            // Uses the same wave-to-group walk as GetEnemyParamList, but collects every drop table
            // the group entries reference. Duplicates are kept: two entries pointing at the same
            // table add it twice, so a caller that wants a distinct list must filter it.
            List<DItemRewardGroupData> com_lResult = new List<DItemRewardGroupData>();

            foreach (var ID in m_sWaveID)
            {
                if (string.IsNullOrEmpty(ID))
                {
                    break;
                }

                {
                    DQuestBattleWaveData tmp_WaveData = DQuestBattleWave.GetData(ID);

                    if (tmp_WaveData != null)
                    {
                        foreach (var enemy_group_set in tmp_WaveData.m_sEnemyGroup)
                        {
                            {
                                DQuestBattleEnemyGroupSetData tmp_EnemyGroupData = DQuestBattleEnemyGroupSet.GetData(enemy_group_set);

                                if (tmp_EnemyGroupData != null)
                                {
                                    foreach (var data in DQuestBattleEnemyGroup.GetEnemyGroupData(tmp_EnemyGroupData.m_sID))
                                    {
                                        if (data != null)
                                        {
                                            // Every ID in m_sDropTableID is looked up. Unlike the
                                            // wave list, an empty ID here does not end the loop; a
                                            // table is added only when the lookup returns a
                                            // record.
                                            foreach (var table_ID in data.m_sDropTableID)
                                            {
                                                var droptable = DItemRewardGroup.GetData(table_ID);

                                                if (droptable != null)
                                                {
                                                    com_lResult.Add(droptable);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return com_lResult;
        }

        //<======================================================================
    }
}
