/*
 * Stores the result of a serial code submission in static fields and updates the failure record.
 * Set refills m_RewardList from the "reward" list, taking id and number from each entry, and sets
 * m_Status from "status". An "ERROR" status appends a failure through
 * CSerialCode.AddInputErrorTime, and any other status clears the record. The record is saved in
 * both cases.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Home
{
    // シリアルコードの報酬受け取り
    public class CSerialCodeReceive
    {
        // シリアルコードの報酬一覧
        public class CReward
        {
            public string m_ID;         // 種類ID
            public int m_Number;        // 報酬数
        }
        public static string m_Status;
        public static List<CReward> m_RewardList = new List<CReward>();

        public static void Set(JsonNode i_Json)
        {
            m_RewardList.Clear();
            JsonNode t_RewardList = i_Json["reward"];
            if (t_RewardList.IsList())
            {
                for (int i = 0; i < t_RewardList.Count; ++i)
                {
                    CReward t_Reward = new CReward();
                    t_Reward.m_ID = CJsonNodeCtr.GetString(t_RewardList[i], "id");
                    t_Reward.m_Number = CJsonNodeCtr.GetInt(t_RewardList[i], "number");

                    m_RewardList.Add(t_Reward);
                }
            }
            m_Status = CJsonNodeCtr.GetString(i_Json, "status");

            if(m_Status == "ERROR")
            {
                CSerialCode.AddInputErrorTime();
            }
            else
            {
                CSerialCode.InputErrorTimeClear();
            }

            CSerialCode.SaveData();
        }
    }
}
