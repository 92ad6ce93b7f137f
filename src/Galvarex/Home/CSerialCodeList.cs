/*
 * Holds the serial code groups from the server's list response in the static m_GroupList. Set
 * clears the list and, if "serial_group" is a list, builds one CGroup per entry with its id. Each
 * group gets one CDetail per "serial_detail" entry, carrying that entry's id and received flag. If
 * "serial_group" is not a list, the list stays empty. CSerialCode reads m_GroupList when it builds
 * its table.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Home
{
    // シリアルコードのリスト
    public class CSerialCodeList
    {
        public class CGroup {
            public string m_ID;                             // シリアルコードグループid(DB参照用)
            public System.Collections.Generic.List<CDetail> m_Detail;

            /// <summary>
            /// シリアルコードグループ(詳細)
            /// </summary>
            public class CDetail
            {
                public string m_ID;                         // シリアルコードid(DB参照用)
                public bool m_bReceiveFlag;                 // 報酬受け取り済みフラグ(true->受け取り済、false->受け取り前)
            }
        }

        /// <summary>
        /// Replaced wholesale on every Set, so readers see only the latest response.
        /// </summary>
        public static List<CGroup> m_GroupList = new List<CGroup>();

        public static void Set(JsonNode i_Json)
        {
            m_GroupList.Clear();
            JsonNode t_GroupList = i_Json["serial_group"];
            if (t_GroupList.IsList())
            {
                // グループ分回す
                for (int i = 0; i < t_GroupList.Count; ++i)
                {
                    CGroup t_Group = new CGroup();
                    t_Group.m_ID = CJsonNodeCtr.GetString(t_GroupList[i], "id");
                    t_Group.m_Detail = new List<CGroup.CDetail>();

                    // シリアルコード分回す
                    JsonNode t_SerialList = t_GroupList[i]["serial_detail"];
                    for (int j = 0; j < t_SerialList.Count; ++j)
                    {
                        CGroup.CDetail t_Detail = new CGroup.CDetail();
                        t_Detail.m_ID = CJsonNodeCtr.GetString(t_SerialList[j], "id");
                        t_Detail.m_bReceiveFlag = CJsonNodeCtr.GetBool(t_SerialList[j], "received_flag");

                        t_Group.m_Detail.Add(t_Detail);
                    }
                    m_GroupList.Add(t_Group);
                }
            }
        }
    }
}
