/*
 * Loads network info messages from a JSON array into a dictionary keyed by row ID and serves
 * lookups through the static m_Instance. Each message has display count and level ints, a message,
 * a title and a debug message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
    //マスタ情報を保持するための構造体
	public class DNetworkInfoData : CMasterDataBase
	{
        //表示カウント
        public int m_iInfoDisp;

        //発行連携
        public int m_iInfoLevel;

        //本文
        public string m_sInfoMessage;

        //タイトル
        public string m_sInfoTitle;

        //デバッグメッセージ
        public string m_sDebugMessage;
    }

    //マスタ情報を保持する
    public class DNetworkInfo : CMasterRoot
    {
        /// <summary>
        /// Clears and then refills; Dictionary.Add throws on a repeated or null ID, leaving only
        /// the rows already added.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            // データを初期化.
            m_Data.Clear();

            for (int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index)
            {
                // パース.
                DNetworkInfoData l_pData = DataInit(i_JsonNode[i_index]);

                // 新規の場合はアドレスの file不要
                m_Data.Add(l_pData.m_sID, l_pData);
            }
        }

        //個別のInitをコールする。
        private DNetworkInfoData DataInit(JsonNode i_JsonNode)
        {
            DNetworkInfoData l_pData = new DNetworkInfoData();
            JsonNode l_jNode = i_JsonNode;

            // LoadBase fills the base fields first; the reads after it can come in any order,
            // since each sets a separate field.
            l_pData.LoadBase(l_jNode);

            //表示カウント
            l_pData.m_iInfoDisp = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "info_disp");

            //発行連携
            l_pData.m_iInfoLevel = SelbeDex.CJsonNodeCtr.GetInt(l_jNode, "info_level");

            //本文
            l_pData.m_sInfoMessage = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "info_message");

            //デバッグメッセージ
            l_pData.m_sDebugMessage = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "deb_message");

            //タイトル
            l_pData.m_sInfoTitle = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "info_title");

            return l_pData;

        }

        //マスタ情報取得
        public static DNetworkInfoData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }

            DNetworkInfoData l_data;
            // TryGetValue leaves l_data null on a miss, so an unknown ID and a null m_Instance
            // both return null; a null i_ID makes the dictionary throw.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);
            return l_data;
        }

        // メモリ確保
        public static DNetworkInfo m_Instance = new DNetworkInfo();
        // データ群
        private Dictionary<string, DNetworkInfoData> m_Data = new Dictionary<string, DNetworkInfoData>();
    };
}
