/*
 * Builds and queues the game's server requests, then stores each reply in the game's static data
 * holders or passes it to a caller's callback. Almost every public static entry point forwards to
 * an instance method on the singleton `m_Instance` and returns null when that instance is absent.
 * The instance method creates a `WebParam` for an endpoint path, fills its fields and queues it
 * through `AddWebRequest` with a response handler and a completion coroutine. Most requests finish
 * through `ApiConnectComplete`, while the DASC requests use `DascConnectComplete` from this file.
 * That coroutine decides between error dialogs, silent errors and dispatch to the response
 * callbacks, and it sets the request status. The PAS fulfillment request forwards an arbitrary
 * JSON payload and converts the reply into a `FulfillResponse`.
 */
using Network.API.PAS;
using Galvarex.Game;
using Galvarex.Home;
using SelbeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Network
{
    public partial class CNetworkRequest : MonoBehaviour
    {
        // =============================
        /// <summary>
        /// 作品検索
        /// </summary>
        public static STACK_WEBREQ ReqApiSearchReceive(string search_group_id, string search_id)
        {
            // Unity's bool conversion of `m_Instance` is false when it is null or destroyed. In
            // that case no request is queued and the caller receives null instead of a handle, so
            // callers must handle a null return. Most static entry points below repeat this guard.
            if (m_Instance)
            {
                return m_Instance._ReqApiSearchReceive(search_group_id, search_id);
            }

            return null;
        }

        /// <summary>
        /// 作品検索
        /// </summary>
        STACK_WEBREQ _ReqApiSearchReceive(string search_group_id, string search_id)
        {
            // `CreateParam` takes the endpoint path. Each key set through the indexer afterwards
            // becomes a field of that request.
            WebParam param = m_WebRequest.CreateParam("/api/search/receive");
            param["search_group_id"] = search_group_id;
            param["search_id"] = search_id;

            // `AddWebRequest` takes the JSON handler, the parameters and the completion coroutine.
            // The returned `STACK_WEBREQ` is the handle handed back through the static wrapper.
            return AddWebRequest(_ResponseSearchReceive, param, ApiConnectComplete);
        }

        void _ResponseSearchReceive(JsonNode json)
        {
            // The whole reply JSON goes to `CSearch`; this class keeps nothing from it.
            CSearch.SetReceiveResponse(json);
        }

        // =============================
        /// <summary>
        /// 作品検索一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiSearchShorten(string search_group_id, string search_id, string type)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiSearchShorten(search_group_id, search_id, type);
            }

            return null;
        }

        /// <summary>
        /// 作品検索一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiSearchShorten(string search_group_id, string search_id, string type)
        {
            WebParam param = m_WebRequest.CreateParam("/api/search/shorten");
            param["search_group_id"] = search_group_id;
            param["search_id"] = search_id;
            // `type` is forwarded unchanged alongside the two search ids, which distinguishes this
            // request from the receive request above.
            param["type"] = type;

            return AddWebRequest(_ResponseSearchShorten, param, ApiConnectComplete);
        }

        void _ResponseSearchShorten(JsonNode json)
        {
            // The shorten reply goes to a different `CSearch` setter than the receive reply, so
            // the two results are stored separately.
            CSearch.SetShortenResponse(json);
        }

        // =============================
        /// <summary>
        /// 原作一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiBookStoryRegister(params string[] book_ids)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiBookStoryRegister(book_ids);
            }

            return null;
        }

        /// <summary>
        /// 原作一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiBookStoryRegister(params string[] book_ids)
        {
            STACK_WEBREQ _Request = new STACK_WEBREQ();
            return _Request;
        }

        // =============================
        /// <summary>
        /// 原作一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiBookStory()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiBookStory();
            }

            return null;
        }

        /// <summary>
        /// 原作一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiBookStory()
        {
            // No fields are added, so the request carries only what `CreateParam` supplies for the
            // path.
            WebParam param = m_WebRequest.CreateParam("/api/book/story");

            return AddWebRequest(_ResponseBookStory, param, ApiConnectComplete);
        }

        void _ResponseBookStory(JsonNode json)
        {
            // `CStoryLibrary` receives the raw reply and does its own parsing.
            CStoryLibrary.SetNetworkResponse(json);
        }

        // =============================
        /// <summary>
        /// 作品一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiBookOpus()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiBookOpus();
            }

            return null;
        }

        /// <summary>
        /// 作品一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiBookOpus()
        {
            // Like the story list, this request sends no extra fields.
            WebParam param = m_WebRequest.CreateParam("/api/book/opus");

            return AddWebRequest(_ResponseBookOpus, param, ApiConnectComplete);
        }

        void _ResponseBookOpus(JsonNode json)
        {
            // `CProductLibrary` receives the raw reply and does its own parsing.
            CProductLibrary.SetNetworkResponse(json);
        }

        // =============================
        /// <summary>
        /// 断章一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiBookFragment()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiBookFragment();
            }

            return null;
        }

        /// <summary>
        /// 断章一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiBookFragment()
        {
            WebParam param = m_WebRequest.CreateParam("/api/book/fragment");

            return AddWebRequest(_ResponseBookFragment, param, ApiConnectComplete);
        }

        void _ResponseBookFragment(JsonNode json)
        {
            // `CFragmentLibrary` receives the raw reply and does its own parsing.
            CFragmentLibrary.SetNetworkResponse(json);
        }

        // =============================
        /// <summary>
        /// トレーディングカード一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiBookCharacter()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiBookCharacter();
            }

            return null;
        }

        /// <summary>
        /// トレーディングカード一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiBookCharacter()
        {
            WebParam param = m_WebRequest.CreateParam("/api/book/character");

            return AddWebRequest(_ResponseBookCharacter, param, ApiConnectComplete);
        }

        void _ResponseBookCharacter(JsonNode json)
        {
            // `CCharacterLibrary` receives the raw reply and does its own parsing.
            CCharacterLibrary.SetNetworkResponse(json);
        }

        // =============================
        /// <summary>
        /// ボンタ君取得
        /// </summary>
        public static STACK_WEBREQ ReqApiGetBntry()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiGetBntry();
            }

            return null;
        }

        /// <summary>
        /// ボンタ君取得
        /// </summary>
        STACK_WEBREQ _ReqApiGetBntry()
        {
            WebParam param = m_WebRequest.CreateParam("/api/quest/fixed");
            // `fixed_party` is sent as a one-element string array, which is why the response
            // handler reads only index 0 of the returned list.
            param["fixed_party"] = new string[] { "gst_fmp_bntry_001_1" };

            return AddWebRequest(_ResponseGetBntry, param, ApiConnectComplete);
        }

        void _ResponseGetBntry(JsonNode json)
        {
            // The character node of the first `fixed_party` entry is turned into a new
            // `CCharacters.CParameter`. This replaces any earlier value in
            // `CGameWork.m_BontaKunParam`. The reply must contain at least one entry with a
            // `character` node.
            CGameWork.m_BontaKunParam = new CCharacters.CParameter(json["fixed_party"][0]["character"]);
        }


        // =============================
        /// <summary>
        /// チュートリアル進行登録
        /// </summary>
        public static STACK_WEBREQ ReqApiTutorialRegister(string i_TutorialProgressID)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiTutorialRegister(i_TutorialProgressID);
            }

            return null;
        }

        /// <summary>
        /// チュートリアル進行登録
        /// </summary>
        STACK_WEBREQ _ReqApiTutorialRegister(string i_TutorialProgressID)
        {
            // The id is kept in a field because neither completion handler receives it. They read
            // `m_TutorialProgressID` when the reply arrives, so they see whatever value the most
            // recent register call stored.
            m_TutorialProgressID = i_TutorialProgressID;

            WebParam param = m_WebRequest.CreateParam("/api/tutorial/register");
            param["tutorial_id"] = i_TutorialProgressID;

            // This overload gets both a JSON handler and an empty-body handler, with a null in
            // between. Both handlers end in `_ResponseTutorialRegisterEmpty`, so progress is
            // recorded whether or not the server sends a body.
            return AddWebRequest(_ResponseTutorialRegister, null, _ResponseTutorialRegisterEmpty, param, ApiConnectComplete);
        }

        void _ResponseTutorialRegister(JsonNode json)
        {
            // The reply content is ignored; a reply with a body is handled exactly like an empty
            // one.
            _ResponseTutorialRegisterEmpty();
        }

        void _ResponseTutorialRegisterEmpty()
        {
            // The `IsTutorialClear` check keeps `m_TutorialProgress` free of duplicates. A
            // repeated registration of the same id adds nothing to the list, but the analytics
            // calls below still fire again.
            if (!CGameWork.IsTutorialClear(m_TutorialProgressID))
            {
                CGameWork.m_TutorialProgress.Add(m_TutorialProgressID);
            }

            // `"tutorial_start"` sends only the start event. Every other id sends a per-step event
            // carrying the id.
            if (m_TutorialProgressID == "tutorial_start")
            {
                AppsFlyerMng.SendStartTutorial();
            }
            else
            {
                AppsFlyerMng.SendTutorial(m_TutorialProgressID);

                // `"tutorial_freedom"` sends both its per-step event and the completion event. For
                // example, registering it calls `SendTutorial("tutorial_freedom")` and then
                // `SendCompliteTutorial()`.
                if (m_TutorialProgressID == "tutorial_freedom")
                {
                    AppsFlyerMng.SendCompliteTutorial();
                }
            }
        }

        // =============================
        /// <summary>
        /// チュートリアル進行一覧取得
        /// </summary>
        public static STACK_WEBREQ ReqApiTutorialList()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiTutorialList();
            }

            return null;
        }

        /// <summary>
        /// チュートリアル進行一覧取得
        /// </summary>
        STACK_WEBREQ _ReqApiTutorialList()
        {
            WebParam param = m_WebRequest.CreateParam("/api/tutorial/list");

            return AddWebRequest(_ResponseTutorialList, param, ApiConnectComplete);
        }

        void _ResponseTutorialList(JsonNode json)
        {
            // The local list is cleared before the server list is appended, so the server's list
            // fully replaces local progress. For example, local `[a, b]` with server `[b, c]` ends
            // as `[b, c]`, not `[a, b, c]`.
            CGameWork.m_TutorialProgress.Clear();
            // `CJsonNodeCtr.GetStringList` pulls the `tutorial_list` strings out of the reply, and
            // they are appended as-is.
            var string_list = CJsonNodeCtr.GetStringList(json, "tutorial_list");
            CGameWork.m_TutorialProgress.AddRange(string_list);
        }

        // =============================
        /// <summary>
        /// お知らせ取得
        /// </summary>
        public static STACK_WEBREQ ReqApiTipsGet(string i_Timing)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiTipsGet(i_Timing);
            }

            return null;
        }

        /// <summary>
        /// お知らせ取得
        /// </summary>
        STACK_WEBREQ _ReqApiTipsGet(string i_Timing)
        {
            WebParam param = m_WebRequest.CreateParam("/api/tips/get");
            // The caller's timing string is sent unchanged as `timing`.
            param["timing"] = i_Timing;

            return AddWebRequest(_ResponseTipsGet, param, ApiConnectComplete);
        }

        void _ResponseTipsGet(JsonNode json)
        {
            // `CTips` receives the whole reply.
            CTips.SetNetworkData(json);
        }

        // =============================
        /// <summary>
        /// シリアルコードリスト取得
        /// </summary>
        public static STACK_WEBREQ ReqApiSerialCodeListGet()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiSerialCodeListGet();
            }

            return null;
        }

        /// <summary>
        /// シリアルコードリスト取得
        /// </summary>
        STACK_WEBREQ _ReqApiSerialCodeListGet()
        {
            WebParam param = m_WebRequest.CreateParam("/api/serial/list");

            return AddWebRequest(_ResponseSerialCodeListGet, param, ApiConnectComplete);
        }

        void _ResponseSerialCodeListGet(JsonNode json)
        {
            // `CSerialCodeList.Set` receives the whole reply.
            CSerialCodeList.Set(json);
        }

        // =============================
        /// <summary>
        /// シリアルコード回収
        /// </summary>
        public static STACK_WEBREQ ReqApiSerialCodeReceive(string i_Code)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiSerialCodeReceive(i_Code);
            }

            return null;
        }

        /// <summary>
        /// シリアルコード回収
        /// </summary>
        STACK_WEBREQ _ReqApiSerialCodeReceive(string i_Code)
        {
            WebParam param = m_WebRequest.CreateParam("/api/serial/receive");
            // The code the player typed is sent unchanged as `serial_code`.
            param["serial_code"] = i_Code;

            return AddWebRequest(_ResponseSerialCodeReceive, param, ApiConnectComplete);
        }

        void _ResponseSerialCodeReceive(JsonNode json)
        {
            // The redemption reply goes to `CSerialCodeReceive`, separate from the list holder.
            CSerialCodeReceive.Set(json);
        }

        // =============================
        /// <summary>
        /// オプションリクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiOptionSet()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiOptionSet();
            }

            return null;
        }

        /// <summary>
        /// オプションリクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiOptionSet()
        {
            WebParam param = m_WebRequest.CreateParam("/api/option/set");
            // The values are read from `CGameWork.m_OptionData` at call time, so option changes
            // must be made before this call to be sent.
            param["favourite_character"] = CGameWork.m_OptionData.m_GraphicCharacterPossID;
            // The `system` and `push` sub-objects are built by the option data itself through
            // `CreateSystemParams` and `CreatePushParams`.
            param["system"] = CGameWork.m_OptionData.CreateSystemParams();
            param["push"] = CGameWork.m_OptionData.CreatePushParams();

            // No response handler is passed, so nothing from the reply is stored here.
            return AddWebRequest(null, param, ApiConnectComplete);
        }

        // =============================
        /// <summary>
        /// オプションリクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiOptionGet()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiOptionGet();
            }

            return null;
        }

        /// <summary>
        /// オプションリクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiOptionGet()
        {
            WebParam param = m_WebRequest.CreateParam("/api/option/get");

            return AddWebRequest(_ResponseOptionGet, param, ApiConnectComplete);
        }

        void _ResponseOptionGet(JsonNode json)
        {
            // The server's option reply is written back into the same `CGameWork.m_OptionData`
            // object that `_ReqApiOptionSet` reads from.
            CGameWork.m_OptionData.SetResponse(json);
        }

        // =============================
        /// <summary>
        /// お知らせキャンペーン
        /// </summary>
        public static STACK_WEBREQ ReqApiCampaign()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiCampaign();
            }

            return null;
        }

        /// <summary>
        /// お知らせキャンペーン
        /// </summary>
        STACK_WEBREQ _ReqApiCampaign()
        {
            WebParam param = m_WebRequest.CreateParam("/api/campaign/list");

            return AddWebRequest(_ResponseCampaign, param, ApiConnectComplete);
        }

        void _ResponseCampaign(JsonNode json)
        {
            // `CCampaign.Set` receives the whole campaign list reply.
            CCampaign.Set(json);
        }

        // =============================
        /// <summary>
        /// NGワードチェックリクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiWordCheck(string i_Type, string i_Word)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiWordCheck(i_Type, i_Word);
            }

            return null;
        }

        /// <summary>
        /// NGワードチェックリクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiWordCheck(string i_Type, string i_Word)
        {
            WebParam param = m_WebRequest.CreateParam("/api/word/check");
            param["type"] = i_Type;
            // `type` and `word` are both sent unchanged.
            param["word"] = i_Word;

            return AddWebRequest(_ResponseWordCheck, param, ApiConnectComplete);
        }

        void _ResponseWordCheck(JsonNode json)
        {
        }
    

        // チュートリアルスキップ
        public static STACK_WEBREQ ReqApiTutorialSkip()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiTutorialSkip();
            }

            return null;
        }


        STACK_WEBREQ _ReqApiTutorialSkip()
        {
            WebParam param = m_WebRequest.CreateParam("/api/tutorial/skip");

            // `version` is always sent as the fixed string `"all"`.
            param["version"] = "all";

            return AddWebRequest(_ResponseTutorialSkip, param, ApiConnectComplete);
        }

        void _ResponseTutorialSkip(JsonNode json)
        {
            // The only local effect of a successful skip is this analytics call. Tutorial progress
            // in `CGameWork` is not touched here.
            AppsFlyerMng.SendQuestClear_1_0_3();
        }

        /********
         * プレイヤー連携
         */

        // 引き継ぎ連携情報送信
        public static STACK_WEBREQ ReqApiConditionConnect(string hash)
        {
            if(m_Instance)
            {
                return m_Instance._ReqApiConditionConnect(hash);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiConditionConnect(string hash)
        {
            WebParam param = m_WebRequest.CreateParam("/api/condition/connect");
            // The hash is sent unchanged. No handler is given, so nothing from the reply is stored
            // here.
            param["hash"] = hash;
            return AddWebRequest(null, param, ApiConnectComplete);
        }

        // プレイヤー照会
        public static STACK_WEBREQ ReqApiPlayerInquiry(long player_short_id)
        {
            if(m_Instance)
            {
                return m_Instance._ReqApiPlayerInquiry(player_short_id);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiPlayerInquiry(long player_short_id)
        {
            WebParam param = m_WebRequest.CreateParam("/api/player/inquiry");
            // The numeric short id is sent under the key `player_id`.
            param["player_id"] = player_short_id;

            // The reply goes straight to the static `CDeviceRecover.SetDetailResponse` without a
            // wrapper method.
            return AddWebRequest(CDeviceRecover.SetDetailResponse, param, ApiConnectComplete);
        }

        /// <summary>
        /// Returns `""` when the body is not valid JSON, when parsing yields null, or when there is
        /// no `error_code` key. Parse exceptions are swallowed here. `DascConnectComplete` relies
        /// on `""` meaning "no server error code" when it chooses between the retry dialog and a
        /// silent error.
        /// </summary>
        static string GetGhrErrorCode(string body)
        {
            string errorCode = "";

            try
            {
                var jsonNode = JsonNode.Parse(body);
                if (jsonNode != null && jsonNode.KeyIsValid("error_code"))
                {
                    errorCode = jsonNode["error_code"].GetString();
                }
            }
            catch (System.Exception)
            {}
                    
            return errorCode;
        }

        public static STACK_WEBREQ ReqApiMissionListForEvent(Action<JsonNode> onEnd)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiMissionListForEvent(onEnd);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiMissionListForEvent(Action<JsonNode> onEnd)
        {
            WebParam param = m_WebRequest.CreateParam("/api/mission/list");
            // The lambda wraps `onEnd`, so a null callback is accepted. The reply JSON is passed
            // through untouched for the caller to interpret.
            return AddWebRequest(_ => { onEnd?.Invoke(_); }, param, ApiConnectComplete);
        }
        
        public static STACK_WEBREQ ReqApiMissionReceiveForEvent(string group_possession_id, string[] mission_possession_id, Action<JsonNode> onEnd)
        {
            return m_Instance._ReqApiMissionReceiveForEvent(group_possession_id, mission_possession_id, onEnd);
        }

        STACK_WEBREQ _ReqApiMissionReceiveForEvent(string group_possession_id, string[] mission_possession_id, Action<JsonNode> onEnd)
        {
            WebParam param  = m_WebRequest.CreateParam("/api/mission/receive");

            param["group_possession_id"]   = group_possession_id;
            // The string array of mission ids is sent as-is under one key.
            param["mission_possession_id"] = mission_possession_id;
            
            // As with the list request, the caller's callback gets the raw reply and may be null.
            return AddWebRequest(json => onEnd?.Invoke(json), param, ApiConnectComplete);
        }

        /// <summary>
        /// イベントショップ一覧取得リクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiShopListForEvent(Action<JsonNode> onEnd)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiShopListForEvent(onEnd);
            }

            return null;
        }

        /// <summary>
        /// イベントショップ一覧取得リクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiShopListForEvent(Action<JsonNode> onEnd)
        {
            WebParam param = m_WebRequest.CreateParam("/api/event/shop/list");
            // The event shop list reply is handed to the caller unchanged, and a null `onEnd` is
            // skipped.
            return AddWebRequest(_ => { onEnd?.Invoke(_); }, param, ApiConnectComplete);
        }

        // イベントショップ商品購入         
        public static STACK_WEBREQ ReqApiShopExecForEvent(string shopid, string productid, long count)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiShopExecForEvent(shopid, productid, count);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiShopExecForEvent(string shopid, string productid, long count)
        {
            WebParam param = m_WebRequest.CreateParam("/api/shop/exec");

            param["shop_id"] = shopid;
            param["product_id"] = productid;
            // The purchase count is sent under the key `number`. The reply is handled by
            // `_ResponseShopExec`, not by a caller callback.
            param["number"] = count;

            return AddWebRequest(_ResponseShopExec, param, ApiConnectComplete);
        }

        /// <summary>
        /// イベントガチャ一覧取得リクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiGachaListForEvent(Action<JsonNode> onEnd)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiGachaListForEvent(onEnd);
            }

            return null;
        }

        /// <summary>
        /// イベントガチャ一覧取得リクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiGachaListForEvent(Action<JsonNode> onEnd)
        {
            WebParam param = m_WebRequest.CreateParam("/api/event/gacha/list");
            // The event gacha list reply is handed to the caller unchanged.
            return AddWebRequest(_ => { onEnd?.Invoke(_); }, param, ApiConnectComplete);
        }

        // ステップアップ回す
        public static STACK_WEBREQ ReqApiGachaStepupBox(string gacha_group_id, string gacha_stepup_id, int index, long count, Action<JsonNode> onEnd)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiGachaStepupBox(gacha_group_id, gacha_stepup_id, index, count, onEnd);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiGachaStepupBox(string gacha_group_id, string gacha_stepup_id, int index, long count, Action<JsonNode> onEnd)
        {
            WebParam param = m_WebRequest.CreateParam("/api/gacha/stepup/box");

            param["gacha_gr_id"] = gacha_group_id;
            param["gacha_step_up_id"] = gacha_stepup_id;
            // `index` is widened to `long` so that it is stored with the same numeric type as
            // `count`.
            param["index"] = (long)index;
            param["num"] = count;

            // The draw result reaches the caller only through `onEnd`; nothing is stored by this
            // class.
            return AddWebRequest(_ => { onEnd?.Invoke(_); }, param, ApiConnectComplete);
        }

        // ステップアップをリセットする
        public static STACK_WEBREQ ReqApiGachaStepupReset(string gacha_group_id, string gacha_stepup_id, int stepup_index)
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiGachaStepupReset(gacha_group_id, gacha_stepup_id, stepup_index);
            }

            return null;
        }

        STACK_WEBREQ _ReqApiGachaStepupReset(string gacha_group_id, string gacha_stepup_id, int stepup_index)
        {
            WebParam param = m_WebRequest.CreateParam("/api/gacha/stepup/reset");


            param["gacha_gr_id"] = gacha_group_id;
            param["gacha_step_up_id"] = gacha_stepup_id;
            // This sends the same three identifying fields as the step-up draw but no `num`.
            param["index"] = (long)stepup_index;

            // No handler is given, so the reset reply is not read here.
            return AddWebRequest(null, param, ApiConnectComplete);
        }

        // 期限切れ御礼カード取得
        public static STACK_WEBREQ ReqApiCharacterExpired()
        {
            if (m_Instance)
            {
                return m_Instance._ReqApiCharacterExpired();
            }

            return null;
        }

        STACK_WEBREQ _ReqApiCharacterExpired()
        {
            WebParam param = m_WebRequest.CreateParam("/api/character/expired");

            return AddWebRequest(_ResponseCharacterExpired, param, ApiConnectComplete);
        }

        void _ResponseCharacterExpired(JsonNode i_Json)
        {
            // `CEventRemoveNotification` receives the whole reply.
            CEventRemoveNotification.SetResponse(i_Json);
        }

        /********
         * PAS
         */
        public static STACK_WEBREQ ReqPasFulfillment(
            string api, string payload, System.Action<FulfillResponse> onSucceeded
        ) {
            return m_Instance._ReqPasFulfillment(api, payload, onSucceeded);
        }

        STACK_WEBREQ _ReqPasFulfillment(
            string api, string payload, System.Action<FulfillResponse> onSucceeded
        ) {
            // The endpoint path comes from the caller instead of a fixed string, so one method
            // serves any PAS fulfillment path.
            WebParam param = m_WebRequest.CreateParam(api);
            // `payload` must parse to a JSON object. Each top-level key becomes a request field
            // with its value unchanged. For example, `{"a":1,"b":"x"}` gives `param["a"]=1` and
            // `param["b"]="x"`.
            foreach (var kv in JsonNode.Parse(payload).Get<Dictionary<string, object>>()) {
                param[kv.Key] = kv.Value;
            }
            // The lambda captures `onSucceeded`, so the static handler can deliver a typed
            // `FulfillResponse` instead of raw JSON.
            return AddWebRequest(
                response => { _ResponsePasFulfillment(response, onSucceeded); },
                param, ApiConnectComplete
            );
        }
        
        static void _ResponsePasFulfillment(JsonNode json, System.Action<FulfillResponse> onSucceeded)
        {
            var response = new FulfillResponse();
            // The three coin balances are read unconditionally, so the reply must contain all of
            // them.
            response.current_common_coin = json["current_common_coin"].GetInt();
            response.current_free_coin =json["current_free_coin"].GetInt();
            response.current_paid_coin = json["current_paid_coin"].GetInt();

            // Each order array is filled only when its key exists and holds a list. Otherwise that
            // field keeps its default value, so consumers must handle it being unset.
            if (json.KeyIsValid("succeeded_orders") && json["succeeded_orders"].IsList())
            {
                var succeeded = new List<FulfillResponse.OrderInfo>();
                var array = json["succeeded_orders"];
                // Every entry is copied field by field into an `OrderInfo`, keeping the server's
                // order.
                for (int i = 0; i < array.Count; i++)
                {
                    JsonNode n = array[i];
                    FulfillResponse.OrderInfo orderInfo = new FulfillResponse.OrderInfo();
                    orderInfo.free_coin = n["free_coin"].GetInt();
                    orderInfo.order_id  = n["order_id"].GetString();
                    orderInfo.paid_coin = n["paid_coin"].GetInt();
                    orderInfo.product_id = n["product_id"].GetString();
                    succeeded.Add(orderInfo);
                }
                response.succeeded_orders = succeeded.ToArray();
            }
            // Duplicated orders are parsed the same way as succeeded ones but into their own
            // array.
            if (json.KeyIsValid("duplicated_orders") && json["duplicated_orders"].IsList())
            {
                var duplicated = new List<FulfillResponse.OrderInfo>();
                var array = json["duplicated_orders"];
                for (int i = 0; i < array.Count; i++)
                {
                    JsonNode n = array[i];
                    var orderInfo = new FulfillResponse.OrderInfo();
                    orderInfo.free_coin = n["free_coin"].GetInt();
                    orderInfo.order_id  = n["order_id"].GetString();
                    orderInfo.paid_coin = n["paid_coin"].GetInt();
                    orderInfo.product_id = n["product_id"].GetString();
                    duplicated.Add(orderInfo);
                }
                response.duplicated_orders = duplicated.ToArray();
            }
            // The callback is optional. The parse above still runs when it is null.
            if (onSucceeded != null) {
                onSucceeded(response);
            }
        }

        /// <summary>
        /// Completion coroutine for the DASC requests. It sets `sWebReq` status, `m_ErrorCode` and
        /// `m_NetStatus`, and dispatches the response callbacks. A network error, HTTP error or
        /// timeout takes the error branch; anything else is treated as a reply to parse. `sWebReq`
        /// may be null, so every access to it is guarded.
        /// </summary>
        IEnumerator DascConnectComplete(
            STACK_WEBREQ sWebReq,
            WebRequestHandler i_RequestHandler,
            WebRequest.CompleteParam i_CompParam)
        {
            // エラーあり
            if (i_RequestHandler.isNetworkError || i_RequestHandler.isHttpError || i_CompParam.mTimeOut)
            {
                // The error code is read from the body even for timeouts. An unreadable body gives
                // `""`.
                var errorCode = GetGhrErrorCode(i_RequestHandler.Request.downloadHandler.text);
                int kind = -1;
                string mess1 = "";
                string mess2 = "";
                string mess3 = Galvarex.MD.DSystemMessage.GetMessage("M0001_08");
                ENetworkErrorBahaviour behavior_cancel = ENetworkErrorBahaviour.None;
                ENetworkErrorBahaviour behavior_retry  = ENetworkErrorBahaviour.None;

                // The HTTP response code and the parsed error code are copied onto the handle so
                // the caller can inspect them.
                if (sWebReq != null)
                {
                    sWebReq.responseCode = i_RequestHandler.responseCode;
                    sWebReq.errorCode = errorCode;
                }
                // A timeout and a failure without a server error code lead to the same dialog:
                // retry the request, or cancel back to the title.
                if (i_CompParam.mTimeOut)
                {
                    mess1   = "ネットワーク接続に失敗しました。\n接続状態をご確認ください。";
                    kind    = 3; // OK_Cancel
                    behavior_retry  = ENetworkErrorBahaviour.Retry;
                    behavior_cancel = ENetworkErrorBahaviour.Title;
                }
                else if (string.IsNullOrEmpty(errorCode))
                {
                    mess1   = "ネットワーク接続に失敗しました。\n接続状態をご確認ください。";
                    kind    = 3; // OK_Cancel
                    behavior_retry  = ENetworkErrorBahaviour.Retry;
                    behavior_cancel = ENetworkErrorBahaviour.Title;
                }
                else
                {
                    // When the server supplied an error code, no dialog is shown. The handle and
                    // `m_NetStatus` are marked as errors and the coroutine ends, so the caller
                    // must read `errorCode` and react itself.
                    if (sWebReq != null)
                    {
                        sWebReq.SetStatus(ENetStatus.Error);
                    }
                    m_ErrorCode = errorCode;
                    m_NetStatus = ENetStatus.Error;

                    yield break;
                }

                // `m_ErrorCode` is recorded before the dialog is shown.
                m_ErrorCode = errorCode;
                // The coroutine waits for the `ErrorDialog` coroutine to finish before it marks
                // the handle as failed.
                yield return ErrorDialog(i_CompParam, mess1, mess3, kind, errorCode, behavior_retry, behavior_cancel, mess2);

                if (sWebReq != null)
                {
                    // エラー
                    sWebReq.SetStatus(ENetStatus.Error);
                }
            }
            else
            {
                // A body of `""` or `"{}"` counts as empty and goes to the empty-body callback
                // instead of JSON parsing.
                if (i_RequestHandler.Request.downloadHandler.text != "" && i_RequestHandler.Request.downloadHandler.text != "{}")
                {
                    string json_text = i_RequestHandler.Request.downloadHandler.text;
                    JsonNode _JsonNode = null;
                    try
                    {
                        // Parse exceptions are swallowed. The null check below treats them the
                        // same as a parse that returned null.
                        _JsonNode = JsonNode.Parse(json_text);
                    }
                    catch (Exception)
                    {
                    }
                    // An unparsable body marks both the handle and `m_NetStatus` as errors and
                    // returns early. In that case the `Done` status below is never set.
                    if (_JsonNode == null)
                    {
                        if (sWebReq != null)
                        {
                            sWebReq.SetStatus(ENetStatus.Error);
                        }
                        m_NetStatus = ENetStatus.Error;
                        yield break;
                    }
                    // The common header is processed before the request's own callbacks. Its
                    // result decides whether `DownloadCheck` runs afterwards.
                    bool bCommonHeaderResponse = _CommonHeaderResponse(_JsonNode);

                    if (sWebReq != null)
                    {
                        // Both the JSON callback and the JSON-plus-text callback are invoked when
                        // they are set, in that order.
                        sWebReq.m_ResponseFunc?.Invoke(_JsonNode);
                        sWebReq.m_ResponseFuncText?.Invoke(_JsonNode, json_text);
                    }

                    // 共通ヘッダはマスタデータサイクルに関与  dm61親致命(新規プレイヤーログイン時にマスタデータリロードされる問題)
                    if (bCommonHeaderResponse && !m_bDownloadCheck)
                    {
                        // `DownloadCheck` runs only when the header handler returned true and
                        // `m_bDownloadCheck` is false. The coroutine waits for it before marking
                        // the request done.
                        yield return DownloadCheck();
                    }
                }
                else
                {
                    if (sWebReq != null)
                    {
                        // Only the empty-body callback runs for an empty reply. The JSON callbacks
                        // are skipped.
                        sWebReq.m_ResponseFuncEmpty?.Invoke();
                    }
                }

                // Parsed and empty replies both reach this point, so the handle ends as `Done` in
                // either case.
                if (sWebReq != null)
                {
                    // 終了
                    sWebReq.SetStatus(ENetStatus.Done);
                }
                // `m_NetStatus` is reset to `None` only on this success path.
                m_NetStatus = ENetStatus.None;
            }
        }

        /***
         * DASC
         */
        // PlayerID/パスワード新規登録
        public static STACK_WEBREQ ReqDascIdPwRegister(
            long playerShortID,
            string password
        )
        {
            if(m_Instance)
            {
                return m_Instance._ReqDascIdPwRegister(playerShortID, password);
            }

            return null;
        }

        STACK_WEBREQ _ReqDascIdPwRegister( long playerShortID, string password)
        {
            WebParam param = m_WebRequest.CreateParam("/dasc/idpw/v1/register");

            // The numeric id is sent as a decimal string; for example, 12345 becomes `"12345"`.
            param["user_id"] = string.Format("{0}", playerShortID);
            param["user_secret"] = password;

            // DASC requests complete through `DascConnectComplete` instead of
            // `ApiConnectComplete`. No handler is given, so the caller learns the outcome from the
            // handle's status and `errorCode`.
            return AddWebRequest(null, param, DascConnectComplete);
        }

        // PlayerID/パスワードでの連携
        public static STACK_WEBREQ ReqDascIdPwConnect(
            long playerShortID,
            string password
        )
        {
            if(m_Instance)
            {
                return m_Instance._ReqDascIdPwConnect(playerShortID, password);
            }

            return null;
        }

        STACK_WEBREQ _ReqDascIdPwConnect( 
            long playerShortID,
            string password
        )
        {
            // Unlike registration, this request sends the credentials nested in `connect_info`
            // next to `provider_info` and the device id.
            WebParam param = m_WebRequest.CreateParam("/dasc/torvatra/v1/idpw/v1/connect");
            var connectInfo = new connect_info();
            var providerInfo = new provider_info();

            connectInfo.user_id = string.Format("{0}", playerShortID);
            connectInfo.user_secret = password;
            // The viewer id, one-time token and device id are static `WebRequest` values read at
            // call time, so they must already be set when this is called.
            providerInfo.torvatra_viewer_id = WebRequest.mViewerID;
            providerInfo.torvatra_one_time_token = WebRequest.mOnetimeToken;
                
            param["device_id"] = WebRequest.mDeviceId;
            param["provider_info"] = providerInfo;
            param["connect_info"] = connectInfo;

            // Like registration, this completes through `DascConnectComplete` with no handler.
            return AddWebRequest(null, param, DascConnectComplete);
        }
    }
}
