/*
 * Loads a master table of error entries from a JSON array into a dictionary keyed by row ID, and
 * serves single-row lookups through the static m_Instance. Each entry holds an error number and a
 * display text.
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
	public class DGeneralSignalErrorData : CMasterDataBase
	{
        //エラー番号
        public string m_sErrorNum;

        //表示テキスト
        public string m_sDispText;
    }

    //マスタ情報を保持する
    public class DGeneralSignalError : CMasterRoot
    {
        /// <summary>
        /// Clears and then refills the table; a repeated or null ID makes Dictionary.Add throw and
        /// stops the load after the rows already added.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            // データを初期化.
            m_Data.Clear();

            for (int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index)
            {
                // パース.
                DGeneralSignalErrorData l_pData = DataInit(i_JsonNode[i_index]);

                // 新規の場合はアドレスの file不要
                m_Data.Add(l_pData.m_sID, l_pData);
            }
        }

        //個別のInitをコールする。
        private DGeneralSignalErrorData DataInit(JsonNode i_JsonNode)
        {
            DGeneralSignalErrorData l_pData = new DGeneralSignalErrorData();
            JsonNode l_jNode = i_JsonNode;

            // Base fields come from LoadBase before the two row-specific keys are read.
            l_pData.LoadBase(l_jNode);

            //エラー番号
            l_pData.m_sErrorNum = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "error_num");

            //表示テキスト
            l_pData.m_sDispText = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "disp_txt");

            return l_pData;

        }

        //マスタ情報取得
        public static DGeneralSignalErrorData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }

            // TryGetValue leaves l_data null on a miss, so callers get null for both an unknown ID
            // and an absent instance.
            DGeneralSignalErrorData l_data;
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);
            return l_data;
        }

        // メモリ確保
        public static DGeneralSignalError m_Instance = new DGeneralSignalError();
        // データ群
        private Dictionary<string, DGeneralSignalErrorData> m_Data = new Dictionary<string, DGeneralSignalErrorData>();
    };
}
