/*
 * Loads a master table of menu-button image settings from a JSON array into a dictionary keyed by
 * each row's m_sID, shared through the static m_Instance. Initialize empties the dictionary and
 * then hands each array element to DataInit. DataInit calls LoadBase and reads image names, a
 * gacha text, a default flag and display start and end strings from fixed keys. The static GetData
 * overloads only read that dictionary, so they see data once Initialize has run on m_Instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
    //マスタ情報：＜メニューボタン、画像切替＞を保持する
    public class DGeneralMenuButtonImage : CMasterRoot
    {
        /// <summary>
        /// Rebuilds the table from scratch on every call. Dictionary.Add throws on a repeated or
        /// null ID, which ends the load with only the earlier rows in place.
        /// </summary>
        override public void Initialize(JsonNode i_JsonNode)
        {
            // データを初期化.
            m_Data.Clear();

            // The element count is read once into i, and indices run from 0 to Count-1, so an
            // empty array leaves the table empty.
            for (int i = i_JsonNode.Count, i_index = 0; i_index < i; ++i_index)
            {
                // パース.
                DGeneralMenuButtonImageData l_pData = DataInit(i_JsonNode[i_index]);

                // 新規の場合はアドレスの file不要
                m_Data.Add(l_pData.m_sID, l_pData);
            }
        }

        //個別のInitをコールする。
        private DGeneralMenuButtonImageData DataInit(JsonNode i_JsonNode)
        {
            // Fields are filled only from this row's node; keys missing from the row take whatever
            // the SelbeDex getters return for an absent key.
            DGeneralMenuButtonImageData l_pData = new DGeneralMenuButtonImageData();
            JsonNode l_jNode = i_JsonNode;

            // LoadBase runs before the field reads; this method never assigns the m_sID key that
            // Initialize uses.
            l_pData.LoadBase(l_jNode);
            l_pData.m_sMenuImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "menu_img");
            l_pData.m_sInfoImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "info_img");
            l_pData.m_sPresentImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "pres_img");
            l_pData.m_sMissionImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "mis_img");
            l_pData.m_sFriendImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "frnd_img");
            l_pData.m_sHomeImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "home_img");
            l_pData.m_sPartyImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "party_img");
            l_pData.m_sStrengthenImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "enh_img");
            l_pData.m_sQuestImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "qst_img");
            l_pData.m_sGachaImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "gcha_img");
            l_pData.m_sGachaText = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "gcha_text");
            l_pData.m_sShopImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "shop_img");
            l_pData.m_sSearchImg = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "search_img");
            l_pData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(l_jNode, "defa_flag");
            // Display start and end are kept as raw strings; nothing here parses or compares them.
            l_pData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "disp_sd");
            l_pData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(l_jNode, "disp_ed");

            return l_pData;

        }

        //マスタ情報取得
        public static DGeneralMenuButtonImageData GetData(string i_ID)
        {
            // m_Instance is a public writable static field; if it is null, null is returned
            // instead of throwing.
            if (m_Instance == null)
            {
                return null;
            }

            DGeneralMenuButtonImageData l_data;
            // TryGetValue leaves l_data null when the ID is absent, so a miss also returns null; a
            // null i_ID makes the dictionary throw.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);
            return l_data;
        }

        //マスタ情報一覧取得
        public static Dictionary<string, DGeneralMenuButtonImageData> GetData()
        {
            // Returns the dictionary itself, not a copy, so edits through it change the table and
            // a later Initialize clears what the caller holds.
            return m_Instance.m_Data;
        }

        // メモリ確保
        public static DGeneralMenuButtonImage m_Instance = new DGeneralMenuButtonImage();
        // データ群
        private Dictionary<string, DGeneralMenuButtonImageData> m_Data = new Dictionary<string, DGeneralMenuButtonImageData>();
    }
}
