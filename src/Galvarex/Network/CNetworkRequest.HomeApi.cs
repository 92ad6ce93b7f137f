/*
 * Home-screen API calls on the shared network object, each built as a public static entry point
 * plus an instance method that does the work. The static method returns null when there is no live
 * instance. Otherwise the instance method builds a WebParam for one endpoint path, fills in its
 * fields and queues it with AddWebRequest, naming the handler that later receives the reply's
 * JsonNode. The handlers parse the reply into game-wide state such as CGameWork, CFragments,
 * CDownloadData and the quest and mission holders. Some requests save a callback or flag in an
 * instance field that their handler reads later, so a second request of the same kind sent before
 * the first reply replaces the first one's values.
 */
using Galvarex.DL;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using SelbeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;
using DateTime = System.DateTime;

namespace Galvarex.Network
{
    public partial class CNetworkRequest : MonoBehaviour
    {
        //==============================
        #region レスポンス

        void _ResponseSetHeroFragments(JsonNode i_Json)
        {
            // Rebuilds CGameWork.m_HeroFragments from the "hero_fragments" array, including each
            // fragment's nested "hfs" skill list.
            int i_Counter;
            int i_HFsCounter;
            int i_SCounter;
            JsonNode i_SCounterNode;
            CHeroFragment i_HF;
            DHeroFragmentData i_Data;
            string i_sStrID;

            //配列の長さ取得.
            i_Counter = CJsonNodeCtr.GetListCount(i_Json, "hero_fragments");
            // A new list replaces the previous one, so all earlier hero fragments are dropped. The
            // count is only a capacity hint, because skipped entries leave the list shorter.
            CGameWork.m_HeroFragments = new(i_Counter);

            //Data取得.
            JsonNode i_Node = i_Json["hero_fragments"];

            for (int i = 0; i < i_Counter; i++)
            {
                // Looks up the master data row for the fragment by its "fragm_id" string.
                i_Data = DHeroFragment.GetData(CJsonNodeCtr.GetString(i_Node[i], "fragm_id"));

                // An id with no master data drops the entry. For example, 5 entries with one
                // unknown id give a list of 4.
                if (i_Data == null)
                    continue;

                i_HF = new()
                {
                    m_Data = i_Data,

                    m_PossessionID = CJsonNodeCtr.GetString(i_Node[i], "possession_id"),
                    m_Exp = CJsonNodeCtr.GetLong(i_Node[i], "fragm_exp"),
                    m_Lv = CJsonNodeCtr.GetInt(i_Node[i], "fragm_lv"),
                    m_Enable = CJsonNodeCtr.GetInt(i_Node[i], "fragm_enable"),
                };

                // The per-fragment skill array is read from the "hfs" child of the same entry
                // node.
                i_sStrID = "hfs";
                i_HFsCounter = CJsonNodeCtr.GetListCount(i_Node[i], i_sStrID);
                // A zero count uses the shared empty array instead of allocating, so m_Skills is
                // never null for an added fragment.
                i_HF.m_Skills = i_HFsCounter == 0 ? Array.Empty<CHeroFragment.CSkill>() : new CHeroFragment.CSkill[i_HFsCounter];

                for (i_SCounter = 0; i_SCounter < i_HFsCounter; i_SCounter++)
                {
                    // Each slot needs its own CSkill before the fields below are written, because
                    // a new array holds only nulls.
                    i_HF.m_Skills[i_SCounter] = new();

                    // Indexes the skill node directly by entry, key and position, matching the
                    // count taken from the same path above.
                    i_SCounterNode = i_Node[i][i_sStrID][i_SCounter];

                    i_HF.m_Skills[i_SCounter].m_SkillGroupID = CJsonNodeCtr.GetString(i_SCounterNode, "skill_group_id");
                    i_HF.m_Skills[i_SCounter].m_Lv = CJsonNodeCtr.GetInt(i_SCounterNode, "lv");
                    i_HF.m_Skills[i_SCounter].m_Enh = CJsonNodeCtr.GetInt(i_SCounterNode, "enh");
                    // The candidate list and released flag are copied as given, with no check
                    // against master data.
                    i_HF.m_Skills[i_SCounter].m_Candidate = CJsonNodeCtr.GetStringList(i_SCounterNode, "skill_candidate");
                    i_HF.m_Skills[i_SCounter].m_Released = CJsonNodeCtr.GetBool(i_SCounterNode, "released");
                }

                CGameWork.m_HeroFragments.Add(i_HF);
            }
        }

        /// <summary>
        /// Passes each element of the "fragments" array to CFragments.Add one at a time. Unlike the
        /// hero fragment and item handlers, nothing is cleared here before adding.
        /// </summary>
        void _ResponseSetFragments(JsonNode i_Json)
        {
            int i_Counter;

            //配列の長さ取得.
            i_Counter = CJsonNodeCtr.GetListCount(i_Json, "fragments");

            JsonNode i_Node = i_Json["fragments"];

            for (int i = 0; i < i_Counter; i++)
            {
                CFragments.Add(i_Node[i]);
            }
        }

        /// <summary>
        /// Rebuilds CGameWork.m_PossessionItems from the "items" array, pairing each entry with its
        /// item master data.
        /// </summary>
        void _ResponseSetAllItems(JsonNode i_Json)
        {
            int i_Counter;
            string i_sItemID;
            DItemSettingData i_Data;

            //配列の長さ取得.
            i_Counter = CJsonNodeCtr.GetListCount(i_Json, "items");
            // A fresh list replaces the old one, so items missing from this reply are no longer
            // held.
            CGameWork.m_PossessionItems = new List<CPossessionItem>(i_Counter);

            //Data取得.
            JsonNode i_Node = i_Json["items"];

            for (int i = 0; i < i_Counter; i++)
            {
                i_sItemID = CJsonNodeCtr.GetString(i_Node[i], "item_id");
                // The quantity is read as a long, so large stacks are not cut to int range.
                long count = CJsonNodeCtr.GetLong(i_Node[i], "item_quantity");
                string expirationDate = CJsonNodeCtr.GetString(i_Node[i], "expiration_date");
                DateTime expirationDateTime = DateTime.MaxValue;
                // hasExpirationDate records whether the date string parsed. Readers should check
                // this flag before trusting m_ExpirationDate.
                bool hasExpirationDate = CTime.TryGetDate(expirationDate, out expirationDateTime);
                i_Data = DItemSetting.GetData(i_sItemID);

                // Items whose id has no master row are left out, so the list can be shorter than
                // the reply.
                if (i_Data != null)
                    CGameWork.m_PossessionItems.Add(new CPossessionItem
                    {
                        m_Data = i_Data,
                        m_Count = count,
                        m_HasExpirationDate = hasExpirationDate,
                        m_ExpirationDate = expirationDateTime,
                    });
            }
        }

        #endregion
        //==============================
        #region リクエスト

        /// <summary>
        /// プレイヤー情報をリストでもらうためのレスポンス.
        /// </summary>
        public static STACK_WEBREQ ReqApiPlayerGets(bool i_bDrawConnect = true)
        {
            // Unity's bool conversion of the instance is false when it is null or destroyed, so
            // the call yields null instead of throwing.
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiPlayerGets(i_bDrawConnect);
        }

        STACK_WEBREQ _ReqApiPlayerGets(bool i_bDrawConnect)
        {
            // Fetches player information as a list.
            WebParam i_Param = m_WebRequest.CreateParam("/api/player/gets");

            // The parameters are encrypted before the request is queued. Any field added after
            // this line would not pass through SetEncryptReqParam.
            SetEncryptReqParam(ref i_Param);

            // i_bDrawConnect is passed through, so callers can send this request without showing
            // the connecting indicator.
            return AddWebRequest(_ReqponsePlayerCommon, i_Param, ApiConnectComplete, i_bDrawConnect: i_bDrawConnect);
        }


        #region data

        /// <summary>
        /// 御前用データファイルを取得するためのレスポンス.
        /// </summary>
        public static STACK_WEBREQ ReqApiDataIndex()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiIndex();
        }

        STACK_WEBREQ _ReqApiIndex()
        {
            // Asks for the index of master data files. The reply is handled by _ResponseDataIndex.
            WebParam i_Param = m_WebRequest.CreateParam("/api/data/index");

            return AddWebRequest(_ResponseDataIndex, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseDataIndex(JsonNode i_Json)
        {
            // Works on the shared CDownloadData.m_MasterServerList in place, clearing it first so
            // entries from an earlier index do not remain.
            List<CDownloadData.CMasterInfo> i_List = CDownloadData.m_MasterServerList;
            i_List.Clear();

            // If "lists" is missing, the master list stays empty but CreateMasterUpdateList still
            // runs, now against an empty server list.
            if (i_Json.KeyIsValid("lists"))
            {
                JsonNode i_Node = i_Json["lists"];
                int i_Count = i_Node.GetListCount();

                for (int i = 0; i < i_Count; i++)
                {
                    CDownloadData.CMasterInfo i_Temp = new();

                    // Each entry keeps its file name, its "md5" hash string and two size values
                    // for later use by CDownloadData.
                    i_Temp.m_FileName = CJsonNodeCtr.GetString(i_Node[i], "file");
                    i_Temp.m_Hash     = CJsonNodeCtr.GetString(i_Node[i], "md5");

                    i_Temp.m_DataSize   = CJsonNodeCtr.GetInt(i_Node[i], "data_length");
                    i_Temp.m_FormatSize = CJsonNodeCtr.GetInt(i_Node[i], "format_length");
                    i_List.Add(i_Temp);
                }
            }

            // Runs only after the whole server list is filled, so the update list is built from
            // the complete index.
            CDownloadData.CreateMasterUpdateList();
        }

        #endregion

        #region data_gets

        /// <summary>
        /// 御前用データファイルを取得するためのレスポンス.
        /// </summary>
        public static STACK_WEBREQ ReqApiDataGets(List<(string, string)> i_DlFileParam, Action<string, string> i_LoadCallBack, bool i_bDrawConnect)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiDataGets(i_DlFileParam, i_LoadCallBack, i_bDrawConnect);
        }

        STACK_WEBREQ _ReqApiDataGets(List<(string, string)> i_DlFileParam, Action<string, string> i_LoadCallBack, bool i_bDrawConnect)
        {
            // These two fields carry the request's file list and callback to _ResponseGets. A
            // second call before the reply overwrites them for both replies.
            m_DataGetsParam = i_DlFileParam;
            m_DataGetsLoadCallBack = i_LoadCallBack;

            List<string> i_List = new();

            // Only the first item of each tuple, the file name, goes to the server. The second
            // item stays local and is handed to SaveMasterFile when the file comes back.
            foreach ((string, string) i_V in i_DlFileParam)
            {
                i_List.Add(i_V.Item1);
            }

            WebParam i_Param = m_WebRequest.CreateParam("/api/data/gets");
            // The file names are sent as a string array under "files".
            i_Param["files"] = i_List.ToArray();

            return AddWebRequest(_ResponseGets, i_Param, ApiConnectComplete, i_bDrawConnect: i_bDrawConnect);
        }

        void _ResponseGets(JsonNode i_Json)
        {
            JsonNode i_Data = i_Json["data"];
            // Replies are matched to requests by name, not by position, so the server may return
            // the files in any order.
            int i_Count = i_Data.GetListCount();

            for (int i = 0; i < i_Count; i++)
            {
                string fileName = i_Data[i]["name"].GetString();

                // If a returned name is not in the requested list, Find gives the default tuple,
                // so both values passed on below are null.
                var findData    = m_DataGetsParam.Find(a => a.Item1 == fileName);
                string sContents = i_Data[i]["contents"].GetString();

                // Each file is saved first, then the optional load callback receives the same name
                // and contents.
                CDownloadData.SaveMasterFile(findData.Item1, sContents, findData.Item2); // マスター保存
                m_DataGetsLoadCallBack?.Invoke(findData.Item1, sContents);
            }

            return;
        }

        #endregion

        #region mission


        /// <summary>
        ///  /api/mission/list
        /// </summary>
        public static STACK_WEBREQ ReqApiMissionList()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiMissionList();
        }

        STACK_WEBREQ _ReqApiMissionList()
        {
            // Mission list request. Its reply and the receive reply both go to
            // CMission.SetResponse.
            WebParam i_Param = m_WebRequest.CreateParam("/api/mission/list");

            return AddWebRequest(_ResponseMissionList, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseMissionList(JsonNode i_Json)
        {
            CMission.SetResponse(i_Json);
        }

        /// <summary>
        ///  /api/mission/receive
        /// </summary>
        public static STACK_WEBREQ ReqApiMissionReceive(string mission_group_possession_id, params string[] mission_possession_ids)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiMissionReceive(mission_group_possession_id, mission_possession_ids);
        }

        STACK_WEBREQ _ReqApiMissionReceive(string mission_group_possession_id, params string[] mission_possession_ids)
        {
            WebParam i_Param = m_WebRequest.CreateParam("/api/mission/receive");
            // The group id is a single string, while the mission ids go as an array. Calling with
            // no ids sends an empty array.
            i_Param["group_possession_id"] = mission_group_possession_id;
            i_Param["mission_possession_id"] = mission_possession_ids;

            return AddWebRequest(_ResponseMissionReceive, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseMissionReceive(JsonNode i_Json)
        {
            CMission.SetResponse(i_Json);
        }
        #endregion

        #region party


        /// <summary>
        ///  /api/party/gets  編成情報の取得.
        /// </summary>
        public static STACK_WEBREQ ReqApiPartyGets()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiPartyGets();
        }

        STACK_WEBREQ _ReqApiPartyGets()
        {
            // Fetches every party. The reply is parsed by _ResponsePartyGets, which the sets and
            // hero-fragment requests also use.
            WebParam i_Param = m_WebRequest.CreateParam("/api/party/gets");

            return AddWebRequest(_ResponsePartyGets, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponsePartyGets(JsonNode i_Json)
        {
            // The equipped-possession list is cleared before the parties are read again, then
            // rebuilt by UpdateEquip once all parties are set. Skipping either step would leave
            // stale equip marks.
            CFragments.ClearEquipPossIDList();

            // The selected party number is stored separately from the party array.
            CGameWork.m_PartyNo = CJsonNodeCtr.GetInt(i_Json, "party_no");
            JsonNode i_Node = i_Json["parties"];

            int i_Count = i_Node.GetListCount();

            for (int i = 0; i < i_Count; i++)
            {
                // Writes into existing m_PartyData slots by index. This needs at least as many
                // slots as the reply has parties.
                CGameWork.m_PartyData[i].Set(i_Node[i]);
            }

            CFragments.UpdateEquip();
        }

        /// <summary>
        ///  /api/party/sets 編成情報の登録.
        /// </summary>
        public static STACK_WEBREQ ReqApiPartySets(int i_SelectPartyNo, bool i_bGetResponse, params Party[] parties)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiPartySets(i_SelectPartyNo, i_bGetResponse, parties);
        }

        STACK_WEBREQ _ReqApiPartySets(int i_SelectPartyNo, bool i_bGetResponse, params Party[] parties)
        {
            // Sends one or more parties plus the number of the party to select.
            WebParam i_Param = m_WebRequest.CreateParam("/api/party/sets");

            // Each party becomes {"party_no", "party": {"name", "formation": [...]}}, one
            // dictionary per party.
            Dictionary<string, object>[] i_DicParty = new Dictionary<string, object>[parties.Length];
            for (int i = 0; i < parties.Length; i++)
            {
                i_DicParty[i] = new Dictionary<string, object>();

                i_DicParty[i]["party_no"] = parties[i].m_No;
                
                var i_DicData = new Dictionary<string, object>();
                
                // The name passes through CString.TagEscapeRemove before it is sent.
                string sName = CString.TagEscapeRemove(parties[i].m_Name);
                i_DicData.Add("name", sName);

                var count = parties[i].m_Formation.Length;
                var i_DicFormation = new Dictionary<string, object>[count];

                for (int f = 0; f < count; f++)
                {
                    i_DicFormation[f] = new();
                    // Every formation slot sends owner, character possession, fragment possession
                    // and support type, in the order of m_Formation.
                    i_DicFormation[f].Add("owner_id", parties[i].m_Formation[f].m_OwnerID);
                    i_DicFormation[f].Add("chr_poss_id", parties[i].m_Formation[f].m_ChrPossID);
                    i_DicFormation[f].Add("frg_poss_id", parties[i].m_Formation[f].m_FrgPossID);
                    i_DicFormation[f].Add("support_type", parties[i].m_Formation[f].m_SupportType);
                }

                i_DicData.Add("formation", i_DicFormation);
                i_DicParty[i]["party"] = i_DicData;
            }
            i_Param["parties"] = i_DicParty;
            // The selected party number is sent separately from the parties array, so it may name
            // a party not included in this call.
            i_Param["party_no"] = i_SelectPartyNo;

            // With i_bGetResponse the reply is parsed like a party fetch and refreshes local
            // parties. Otherwise a null handler is passed and the reply is not parsed here.
            return i_bGetResponse
                   ? AddWebRequest(_ResponsePartyGets, i_Param, ApiConnectComplete, i_bDrawConnect: true)
                   : AddWebRequest(null, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        /// <summary>
        ///  /api/party/sets_hero_fragm 編成情報の完全体ヒーロー更新.
        /// </summary>
        public static STACK_WEBREQ ReqApiPartySetHeroFragment(int party_number, string fragment_possession_id)
        {
            if (m_Instance == false)
                return null;

            return m_Instance?._ReqApiPartySetHeroFragment(party_number, fragment_possession_id);
        }

        STACK_WEBREQ _ReqApiPartySetHeroFragment(int party_number, string fragment_possession_id)
        {
            // Sets the hero fragment of one party, nested as {"party": {"hero_fragm": id}}. The
            // reply refreshes all parties through _ResponsePartyGets.
            WebParam i_Param = m_WebRequest.CreateParam("/api/party/sets_hero_fragm");
            i_Param["party_no"]    = party_number;
            var i_DicData = new Dictionary<string, object>();
            i_DicData["hero_fragm"] = fragment_possession_id;
            i_Param["party"]            = i_DicData;
            
            return AddWebRequest(_ResponsePartyGets, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        #endregion

        #region fragment

        /// <summary>
        ///  /api/fragment/reinforce
        /// </summary>
        public static STACK_WEBREQ ReqApiFragmentReinforce(string i_FragmentID, string[] i_MaterialFragmentID)
        {
            if (m_Instance == false)
                return null;

            return m_Instance?._ReqApiFragmentReinforce(i_FragmentID, i_MaterialFragmentID);
        }

        STACK_WEBREQ _ReqApiFragmentReinforce(string i_FragmentID, string[] i_MaterialFragmentID)
        {
            // Reinforces one fragment, consuming the listed material fragments, identified by
            // possession ids.
            WebParam i_Param = m_WebRequest.CreateParam("/api/fragment/reinforce");
            i_Param["fragment"] = i_FragmentID;
            i_Param["materials"] = i_MaterialFragmentID;

            return AddWebRequest(_ResponseFragmentReinforce, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseFragmentReinforce(JsonNode i_Json)
        {
            // Updates the existing CGameWork.m_FragmentReinforce object in place, so anything
            // holding that reference sees the new result.
            CFragmentReinforce prev = CGameWork.m_FragmentReinforce;

            // The success value is kept as a string, as it arrives.
            prev.m_Success = CJsonNodeCtr.GetString(i_Json, "success");

            JsonNode i_Node = i_Json["before"];
            // Stats before and after are each parsed into a CFragments.CParameter from the
            // "before" and "after" nodes.
            prev.m_Before = new CFragments.CParameter(i_Node);

            i_Node = i_Json["after"];
            prev.m_After = new CFragments.CParameter(i_Node);
        }

        /// <summary>
        ///  /api/fragment/sale
        /// 強化素材 売却.
        /// </summary>
        public static STACK_WEBREQ ReqApiFragmentSale(string[] fragments)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiFragmentSale(fragments);
        }

        STACK_WEBREQ _ReqApiFragmentSale(string[] fragments)
        {
            // Sells the given fragments. The reply goes to CFragmentSellSelect.
            WebParam i_Param = m_WebRequest.CreateParam("/api/fragment/sale");
            i_Param["fragments"] = fragments;

            return AddWebRequest(_ResponseFragmentSale, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseFragmentSale(JsonNode i_Json)
        {
            CFragmentSellSelect.SetFragmentSaleResponse(i_Json);
        }

        /// <summary>
        ///  /api/fragment/protect
        /// 強化素材の保護ステータス変更.
        /// </summary>
        public static STACK_WEBREQ ReqApiFragmentProtect(string[] locks, string[] unlocks)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiFragmentProtect(locks, unlocks);
        }

        STACK_WEBREQ _ReqApiFragmentProtect(string[] locks, string[] unlocks)
        {
            WebParam i_Param = m_WebRequest.CreateParam("/api/fragment/protect");

            // An array whose first element is null is treated as empty. Both arrays must be
            // non-null, because Length is read first.
            if (locks.Length > 0 && locks[0] == null)
                locks = new string[0];
            if (unlocks.Length > 0 && unlocks[0] == null)
                unlocks = new string[0];

            // For example, locks = {null} and unlocks = {} both end at length 0. No request is
            // queued, and a new STACK_WEBREQ goes back instead.
            if ((locks.Length + unlocks.Length) == 0)
                return new STACK_WEBREQ(); // 呼出元の処理に影響が出ない無難なもの

            // Both keys are always sent, even when one of the arrays is empty.
            i_Param["locks"] = locks;
            i_Param["unlocks"] = unlocks;

            return AddWebRequest(_ResponseFragmentProtect, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseFragmentProtect(JsonNode i_Json)
        {
            // The reply is applied through CFragments.SetProtect.
            CFragments.SetProtect(i_Json);
        }

        #endregion

        #region present

        /// <summary>
        ///  /api/present/list
        /// プレゼントボックス
        /// </summary>
        public static STACK_WEBREQ ReqApiPresentList()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiPresentList();
        }

        STACK_WEBREQ _ReqApiPresentList()
        {
            // The present box list goes to CPresentBox.SetNetworkResponse.
            WebParam i_Param = m_WebRequest.CreateParam("/api/present/list");

            return AddWebRequest(_ResponsePresentList, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponsePresentList(JsonNode i_Json)
        {
            CPresentBox.SetNetworkResponse(i_Json);
        }

        /// <summary>
        ///  /api/present/receive
        /// プレゼント受取
        /// </summary>
        public static STACK_WEBREQ ReqApiPresentReceive(params string[] presentIDs)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiPresentReceive(presentIDs);
        }

        STACK_WEBREQ _ReqApiPresentReceive(params string[] presentIDs)
        {
            WebParam i_Param = m_WebRequest.CreateParam("/api/present/receive");
            // The present ids are sent as an array under "possession_id". Calling with no ids
            // sends an empty array.
            i_Param["possession_id"] = presentIDs;

            // Receiving uses _ResponsePresentList as its handler, so the reply updates the present
            // box the same way the list reply does.
            return AddWebRequest(_ResponsePresentList, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponsePresentReceive(JsonNode i_Json)
        {
            CPresentBox.SetNetworkResponse(i_Json);
        }
        #endregion

        #region info

        /// <summary>
        /// /api/info/list
        /// お知らせ一覧.
        /// </summary>
        public static STACK_WEBREQ ReqApiInfoList()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiInfoList();
        }

        STACK_WEBREQ _ReqApiInfoList()
        {
            // The notice list goes to CInformation.
            WebParam i_Param = m_WebRequest.CreateParam("/api/info/list");

            return AddWebRequest(_ResponseInfoList, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseInfoList(JsonNode i_Json)
        {
            CInformation.SetInfoResponse(i_Json);
        }

        /// <summary>
        /// /api/info/list
        /// ポップアップ表示用お知らせ一覧.
        /// </summary>
        public static STACK_WEBREQ ReqApiInfoListForSinglePopup()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiInfoListForSinglePopup();
        }

        STACK_WEBREQ _ReqApiInfoListForSinglePopup()
        {
            // Uses the same endpoint as the notice list, but the reply goes to CWebViewPopup
            // instead of CInformation.
            WebParam i_Param = m_WebRequest.CreateParam("/api/info/list");

            // 正直コールバックが競合することがありうるが考慮しないことにした
            // 競合してしまう箇所は、すでにコールバックのあるお知らせ一覧ページのみ
            return AddWebRequest(_ResponseInfoListForSinglePopup, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseInfoListForSinglePopup(JsonNode i_Json)
        {
            CWebViewPopup.SetInfoResponse(i_Json);
        }

        /// <summary>
        /// /api/info/read
        /// お知らせ詳細.
        /// </summary>
        public static STACK_WEBREQ ReqApiInfoRead(string info_id)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiInfoRead(info_id);
        }

        STACK_WEBREQ _ReqApiInfoRead(string info_id)
        {
            // Fetches one notice by info_id. Its reply also goes to CInformation.SetInfoResponse.
            WebParam i_Param = m_WebRequest.CreateParam("/api/info/read");
            i_Param["info_id"] = info_id;

            return AddWebRequest(_ResponseInfoRead, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseInfoRead(JsonNode i_Json)
        {
            CInformation.SetInfoResponse(i_Json);
        }
        #endregion

        #region quest

        /// <summary>
        ///  /api/quest/drop
        /// クエストリザルトのドロップ内容.
        /// </summary>
        public static STACK_WEBREQ ReqApiQuestDrop()
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiQuestDrop();
        }

        STACK_WEBREQ _ReqApiQuestDrop()
        {
            // Quest result drops, handed to CQuestBattleDrop.
            WebParam i_Param = m_WebRequest.CreateParam("/api/quest/drop");

            return AddWebRequest(_ResponseQuestDrop, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseQuestDrop(JsonNode i_Json)
        {
            CQuestBattleDrop.SetResponse(i_Json);
        }


        /// <summary>
        ///  /api/quest/list
        /// 全クエスト情報
        /// </summary>
        public static STACK_WEBREQ ReqApiQuestList(bool i_bDrawUpdate, bool i_bDrawConnect = true)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiQuestList(i_bDrawUpdate, i_bDrawConnect);
        }

        STACK_WEBREQ _ReqApiQuestList(bool i_bDrawUpdate, bool i_bDrawConnect)
        {
            // This field carries the flag to _ResponseQuestList. An overlapping list request
            // replaces it.
            this.i_bQuestListDrarUpdate = i_bDrawUpdate;

            WebParam i_Param = m_WebRequest.CreateParam("/api/quest/list");

            return AddWebRequest(_ResponseQuestList, i_Param, ApiConnectComplete, i_bDrawConnect: i_bDrawConnect);
        }

        void _ResponseQuestList(JsonNode i_Json)
        {
            CQuestList.Set(i_Json);

            // After the quest data is stored, the home screen's badge refresh runs only if the
            // caller asked for it.
            if (i_bQuestListDrarUpdate)
                Galvarex.Home.CHome.UpdatePotch();
        }

        /// <summary>
        ///  /api/quest/inform
        /// wolrd,quest の内容を返す.
        /// </summary>
        public static STACK_WEBREQ ReqApiQuestInform((string, int)[] i_WorldID, (string, int)[] i_StageID)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiQuestInform(i_WorldID, i_StageID);
        }

        STACK_WEBREQ _ReqApiQuestInform((string, int)[] i_WorldID, (string, int)[] i_StageID)
        {
            // Asks for details of the given worlds and stages. The reply goes to the same
            // CQuestList.Set as the full list.
            WebParam i_Param = m_WebRequest.CreateParam("/api/quest/inform");

            // A null array sends an empty array instead of leaving the key out.
            if (i_WorldID == null)
            {
                i_Param["worlds"] = Array.Empty<string>();
            }
            else
            {
                var num = i_WorldID.Length;
                var i_DicWorldID = new Dictionary<string, object>[num];

                for (int a = 0; a < num; a++)
                {
                    i_DicWorldID[a] = new();
                    // Each tuple becomes {"id": Item1, "number": Item2}. For example, ("w1", 3)
                    // gives {"id":"w1","number":3}.
                    i_DicWorldID[a].Add("id", i_WorldID[a].Item1);
                    i_DicWorldID[a].Add("number", i_WorldID[a].Item2);
                }

                i_Param["worlds"] = i_DicWorldID;
            }

            if (i_StageID == null)
            {
                i_Param["stages"] = Array.Empty<string>();
            }
            else
            {
                var num = i_StageID.Length;
                var i_DicStageID = new Dictionary<string, object>[num];

                for (int a = 0; a < num; a++)
                {
                    i_DicStageID[a] = new();
                    i_DicStageID[a].Add("id", i_StageID[a].Item1);
                    i_DicStageID[a].Add("number", i_StageID[a].Item2);
                }

                i_Param["stages"] = i_DicStageID;
            }

            return AddWebRequest(_ResponseQuestInform, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseQuestInform(JsonNode i_Json)
        {
            CQuestList.Set(i_Json);
        }

        #endregion

        #region support

        /// <summary>
        ///  /api/support/list
        /// 助っ人リスト・お気に入り候補.
        /// </summary>
        public static STACK_WEBREQ ReqApiSupportList(string[] i_AdminChara, Action i_CallBack)
        {
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiSupportList(i_AdminChara, i_CallBack);
        }

        STACK_WEBREQ _ReqApiSupportList(string[] i_AdminChara, Action i_CallBack)
        {
            // The admin character ids go under "admin_support".
            WebParam i_Param = m_WebRequest.CreateParam("/api/support/list");
            i_Param["admin_support"] = i_AdminChara;
            // The callback is kept in a field shared by the instance and run after the support
            // list is stored. A later support request replaces it before it fires.
            this.m_CallBack = i_CallBack;

            return AddWebRequest(_ResponseSupportList, i_Param, ApiConnectComplete, i_bDrawConnect: true);
        }

        void _ResponseSupportList(JsonNode i_Json)
        {
            // Only the "support" child of the reply goes to CSupportGuestUsers.
            CSupportGuestUsers.Set(i_Json["support"]);
            m_CallBack?.Invoke();
        }

        /// <summary>
        ///  /api/support/sets
        /// 助っ人お気に入り選択.
        /// </summary>
        public static STACK_WEBREQ ReqApiSupportSets()
        {
            // The same null-or-destroyed guard as the other entry points.
            if (m_Instance == false)
                return null;

            return m_Instance._ReqApiSupportSets();
        }

        #endregion

        #endregion
    }
}
