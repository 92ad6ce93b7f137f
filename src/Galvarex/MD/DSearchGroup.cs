/*
 * Loads search group master rows. Each row names a group type, its schedule strings, ticket keys,
 * a character and the list of search IDs the group contains. Initialize copies every element of
 * the JSON array through DataInit into a dictionary keyed by row ID, and GetData answers lookups
 * from the static m_Instance. Dates, time zone and weekday stay as raw strings and are not parsed
 * here.
 */
using SelbeDex.Json;
using System.Collections.Generic;

namespace Galvarex.MD
{
    //----------------------------------
    // 探索：グループ	// search_group
    //----------------------------------
    public class DSearchGroupData : CMasterDataBase
    {
        public string m_sGroupType;     //グループタイプ // gr_type
        public string m_sStartDate;     //開始日時 // search_sd
        public string m_sEndDate;       //終了日時 // search_ed
        public string m_sTimeZone;      //時限 // tz
        public string m_sWeekly;        //曜日 // wky
        public string m_sRewardDate;    //交換期限 // reward_ed
        public string m_sScPermit;      //SC許可 // sc_permit
        public string m_sLimitedTicket; //期間限定のために使用するチケット // limited_ticket
        public string m_sEventTicket;   //イベント探索のために使用するチケット // event_ticket
        public string[] m_sSearchID;    //探索一覧().探索ID // search_id_table/search_id
        public string m_sEventID;       //イベント探索を選択するためのキー値, *現在は未使用 // event_id
        public string m_sCharaID;       //イベント探索対象キャラ // chara_id
    }
    public class DSearchGroup : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Clearing first makes Initialize a full reload. IDs must be unique within the array,
            // or Add throws part-way through the load.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DSearchGroupData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        private DSearchGroupData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSearchGroupData();
            var node = i_JsonNode;

            data.LoadBase(node);
            data.m_sGroupType = SelbeDex.CJsonNodeCtr.GetString(node, "gr_type");
            data.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "search_sd");
            data.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "search_ed");
            data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(node, "tz");
            data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(node, "wky");
            data.m_sRewardDate = SelbeDex.CJsonNodeCtr.GetString(node, "reward_ed");
            data.m_sScPermit = SelbeDex.CJsonNodeCtr.GetString(node, "sc_permit");
            data.m_sLimitedTicket = SelbeDex.CJsonNodeCtr.GetString(node, "limited_ticket");
            data.m_sEventTicket = SelbeDex.CJsonNodeCtr.GetString(node, "event_ticket");
            // This is the only list field. search_id_table is read whole with GetStringList,
            // unlike the point_table lists in the condition classes, which are walked element by
            // element into objects.
            data.m_sSearchID = SelbeDex.CJsonNodeCtr.GetStringList(node, "search_id_table");
            data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(node, "event_id");
            data.m_sCharaID = SelbeDex.CJsonNodeCtr.GetString(node, "chara_id");

            return data;
        }

        public static DSearchGroupData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSearchGroupData ret = null;
            // A miss leaves ret at null, and that null is what callers receive; there is no
            // fallback row.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }

        /// <summary>
        /// Only Initialize fills this dictionary. GetData reads it on m_Instance, so rows loaded
        /// into any other DSearchGroup instance are not visible through GetData.
        /// </summary>
        private Dictionary<string, DSearchGroupData> m_Data = new Dictionary<string, DSearchGroupData>();
        public static DSearchGroup m_Instance = new DSearchGroup();
    }
}
