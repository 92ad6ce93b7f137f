/*
 * Sends the game's server API calls for quests, character growth, gacha, shops, condition checks,
 * birthdate, friends, login bonus and search, and routes each reply to the class that stores it.
 * Each public static entry point forwards to a same-named instance method on m_Instance and
 * returns null when there is no instance. The instance method gets a WebParam for an endpoint path
 * from m_WebRequest.CreateParam, fills named fields, and passes it to AddWebRequest with a
 * response handler and ApiConnectComplete. Handlers mostly pass the JSON reply to another class's
 * setter. The two condition-check requests also share m_CharaCondResponsData between the request
 * and its response.
 */
using System.Collections.Generic;
using SelbeDex.Json;
using UnityEngine;
using Galvarex.Battle.Result;
using Galvarex.Home;
using Galvarex.Title;
using SelbeDex;
using Galvarex.Game;

namespace Galvarex.Network
{
	public partial class CNetworkRequest : MonoBehaviour
	{
        // ====================================================================
        // API_FIXED
        static public STACK_WEBREQ ReqApiQuestFixed(string[]	i_FixedParty)
		{
			// The ternary returns null when m_Instance converts to false, so callers must handle a
			// null STACK_WEBREQ rather than assume a request was queued.
			return m_Instance ? m_Instance._ReqApiQuestFixed(i_FixedParty) : null;
		}

		STACK_WEBREQ _ReqApiQuestFixed(string[]	i_FixedParty)
		{
			// The endpoint path passed to CreateParam selects the server API; the keys set on
			// param afterwards become that call's fields.
			WebParam	param		= m_WebRequest.CreateParam("/api/quest/fixed");

			// The party ID array is sent as given; no count or content check is made here.
			param["fixed_party"]	= i_FixedParty;

			return	AddWebRequest(_ResponseQuestFixed, param, ApiConnectComplete);
		}

		void	_ResponseQuestFixed(JsonNode i_Json)
		{
			// The reply's "fixed_party" node is passed straight to CFixedParty.Set, so the stored
			// fixed party follows the server's answer, not the array that was sent.
			CFixedParty.Set(i_Json["fixed_party"]);
		}
		
        // ====================================================================
        // API_CLEAR
        static public STACK_WEBREQ ReqApiQuestClear()
		{
			// Takes no arguments; every quest ID comes from the current battle data instead.
			return m_Instance ? m_Instance._ReqApiQuestClear() : null;
		}
		
		// テキスト
		STACK_WEBREQ _ReqApiQuestClear()
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/quest/clear");
			// The IDs are read from CGameWork.m_BattleData when the request is built, so that
			// battle data must already be set for the finished quest before this call.
			CBattleData	BattleData				= CGameWork.m_BattleData;

			// 引数を入れる
			param["part_id"]					= "";
			// Each ID is copied from the matching battle-data field. A wrong or stale battle
			// record reports a different quest as cleared.
			param["group_id"]					= BattleData.m_QuestGroupID;
			param["world_id"]					= BattleData.m_WorldID;
			param["stage_id"]					= BattleData.m_StageID;
			param["quest_id"]					= BattleData.m_QuestID;
			param["battle_id"]					= BattleData.m_BtlID;

			param["ignore"]						= 0;

			// Uses the longer AddWebRequest form, as the login bonus request does, with the
			// handler in the second argument and null in the first and third.
			return	AddWebRequest(null, _ResponseQuestEnd, null, param, ApiConnectComplete);
		}
		
        // ====================================================================
        // API_SKIP
        static public STACK_WEBREQ ReqApiQuestSkip(int	i_UseTicketNum,
													string	i_GroupID,
													string	i_WorldID,
													string	i_StageID,
													string	i_QuestID,
													string	i_BattleID)
		{
			// The skip entry point takes its IDs as arguments, unlike the clear request, which
			// reads them from battle data.
			return m_Instance ? m_Instance._ReqApiQuestSkip
				(i_UseTicketNum,
				 i_GroupID,
				 i_WorldID,
				 i_StageID,
				 i_QuestID,
				 i_BattleID) : null;
		}

		STACK_WEBREQ _ReqApiQuestSkip(int		i_UseTicketNum,
										string	i_GroupID,
										string	i_WorldID,
										string	i_StageID,
										string	i_QuestID,
										string	i_BattleID)
		{
			CBattleData	BattleData				= CGameWork.m_BattleData;
			// The fields are built only from the arguments; the BattleData local above is not
			// read.
			WebParam	param					= m_WebRequest.CreateParam("/api/quest/skip");

			// 引数を入れる
			param["number"]						= i_UseTicketNum;
			// The same field set as the clear request, plus "number", which carries
			// i_UseTicketNum.
			param["part_id"]					= "";
			param["group_id"]					= i_GroupID;
			param["world_id"]					= i_WorldID;
			param["stage_id"]					= i_StageID;
			param["quest_id"]					= i_QuestID;
			param["battle_id"]					= i_BattleID;
			param["ignore"]						= 0;

			// The reply goes to _ResponseQuestSkip, which hands the whole node to
			// BattleResult.SetupSkipResult for the skip result.
			return	AddWebRequest(_ResponseQuestSkip, param, ApiConnectComplete);
		}

		//// スキップ応答
		void _ResponseQuestSkip(JsonNode i_Json)
		{
			BattleResult.SetupSkipResult(i_Json);
		}


        // ====================================================================
        // API_REINFORCE
        static public STACK_WEBREQ ReqApiCharacterReinforce(string possession_id, string[] materials)
		{
			// Same forwarding rule as the other entry points: null when there is no instance.
			return m_Instance != null ? m_Instance._ReqApiCharacterReinforce(possession_id, materials) : null;
		}

		STACK_WEBREQ _ReqApiCharacterReinforce(string possession_id, string[] materials)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/reinforce");

			// 引数を入れる
			param["possession_id"]				= possession_id;
			// materials is the array of material IDs consumed to reinforce the character named by
			// possession_id.
			param["materials"]					= materials;

			return	AddWebRequest(_ResponseCharacterReinforce, param, ApiConnectComplete);
		}

		void _ResponseCharacterReinforce(JsonNode i_Json)
		{
			// The whole reply node goes to CCharacterEnhancement, which owns the result of this
			// growth operation.
			CCharacterEnhancement.SetCharacterReinforceResponse(i_Json);
		}

        // ====================================================================
        // API_SKILLUP
        static public STACK_WEBREQ ReqApiCharacterSkillup(string possession_id, string skill_group_id)
		{
			return m_Instance != null ? m_Instance._ReqApiCharacterSkillup(possession_id, skill_group_id) : null;
		}

		STACK_WEBREQ _ReqApiCharacterSkillup(string possession_id, string skill_group_id)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/skillup");

			// 引数を入れる
			param["possession_id"]				= possession_id;
			// Only the owned character and the skill group are sent; the server decides the
			// resulting level.
			param["skill_group_id"]				= skill_group_id;

			return	AddWebRequest(_ResponseCharacterSkillup, param, ApiConnectComplete);
		}

		void _ResponseCharacterSkillup(JsonNode i_Json)
		{
			CCharacterEnhancement.SetCharacterSkillupResponse(i_Json);
		}

        // ====================================================================
        // API_REBUILD
        static public STACK_WEBREQ ReqApiCharacterRebuild(string possession_id)
		{
			// Same forwarding rule: the request is only created when an instance exists.
			return m_Instance != null ? m_Instance._ReqApiCharacterRebuild(possession_id) : null;
		}

		STACK_WEBREQ _ReqApiCharacterRebuild(string possession_id)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/rebuild");

			// 引数を入れる
			param["possession_id"]				= possession_id;

			// The rebuild reply is stored through SetCharacterRebuildResponse.
			return	AddWebRequest(_ResponseCharacterRebuild, param, ApiConnectComplete);
		}

		void _ResponseCharacterRebuild(JsonNode i_Json)
		{
			CCharacterEnhancement.SetCharacterRebuildResponse(i_Json);
		}

        // ====================================================================
        // API_REBUILD(新)
        static public STACK_WEBREQ ReqApiCharacterExRebuild(string possession_id)
		{
			// Entry point for the exrebuild endpoint, which otherwise matches the rebuild call.
			return m_Instance != null ? m_Instance._ReqApiCharacterExRebuild(possession_id) : null;
		}

		STACK_WEBREQ _ReqApiCharacterExRebuild(string possession_id)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/exrebuild");

			// 引数を入れる
			param["possession_id"]				= possession_id;

			// Reuses _ResponseCharacterRebuild, so both rebuild endpoints must return a reply that
			// SetCharacterRebuildResponse can read; changing that handler changes both.
			return	AddWebRequest(_ResponseCharacterRebuild, param, ApiConnectComplete);
		}

        // ====================================================================
        // API_VOICE_RELEASE
        static public STACK_WEBREQ ReqApiCharacterVoiceRelease(string character_id)
		{
			// Keyed by character_id rather than possession_id, unlike the other character calls in
			// this file.
			return m_Instance != null ? m_Instance._ReqApiCharacterVoiceRelease(character_id) : null;
		}

		STACK_WEBREQ _ReqApiCharacterVoiceRelease(string character_id)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/voice_release");

			// 引数を入れる
			param["character_id"]				= character_id;

			return	AddWebRequest(_ResponseCharacterVoiceRelease, param, ApiConnectComplete);
		}

		void _ResponseCharacterVoiceRelease(JsonNode i_Json)
		{
			// The reply is stored through CCharacterDetail.SetResponse.
			CCharacterDetail.SetResponse(i_Json);
		}


        // ====================================================================
        // API_IMAGE_CHANGE
        static public STACK_WEBREQ ReqApiCharacterImage(string possession_id, int battle, int panel, int thumbnail)
		{
			// The three ints set the battle, panel and thumbnail image values for one owned
			// character.
			return m_Instance != null ? m_Instance._ReqApiCharacterImage(possession_id, battle, panel, thumbnail) : null;
		}

		STACK_WEBREQ _ReqApiCharacterImage(string possession_id, int battle, int panel, int thumbnail)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/character/image");

			// 引数を入れる
			param["possession_id"]				= possession_id;
			// The ints are sent unchanged; no range check is made here.
			param["battle"]						= battle;
			param["panel"]						= panel;
			param["thumbnail"]					= thumbnail;

			return	AddWebRequest(_ResponseCharacterImage, param, ApiConnectComplete);
		}

		void _ResponseCharacterImage(JsonNode i_Json)
		{
			// Reads the updated character from the reply's "after" then "character" node, builds a
			// CCharacters.CParameter from it and updates the stored character parameters.
			CCharacters.UpdateParameter(new CCharacters.CParameter(i_Json["after"]["character"]));
		}

        // ====================================================================
        // API_GACHA_LIST
        static public STACK_WEBREQ ReqApiGachaList()
		{
			return m_Instance != null ? m_Instance._ReqApiGachaList() : null;
		}

		STACK_WEBREQ _ReqApiGachaList()
		{
			// The list request sends no fields beyond what CreateParam supplies.
			WebParam	param					= m_WebRequest.CreateParam("/api/gacha/list");

			return	AddWebRequest(_ResponseGachaList, param, ApiConnectComplete);
		}

		void _ResponseGachaList(JsonNode json)
		{
			// The whole reply goes to CGachaMenu.SetGachaListResponse.
			CGachaMenu.SetGachaListResponse(json);
		}

        // ====================================================================
        // API_GACHA_EXEC
        static public STACK_WEBREQ ReqApiGachaExec(string gacha_group_id, string gacha_common_id, int button_index, List<Dictionary<string, object>> autoSell)
		{
			// button_index picks which draw option of the gacha is run. autoSell is a list of
			// key-value maps sent as the automatic sell settings.
			return m_Instance != null ? m_Instance._ReqApiGachaExec(gacha_group_id, gacha_common_id, button_index, autoSell) : null;
		}

		STACK_WEBREQ _ReqApiGachaExec(string gacha_group_id, string gacha_common_id, int button_index, List<Dictionary<string, object>> autoSell)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/gacha/exec");

			// 引数を入れる
			param["gacha_gr_id"]				= gacha_group_id;
			param["gacha_common_id"]			= gacha_common_id;
			param["index"]						= button_index;
			// The list of dictionaries is set directly as one field value.
			param["auto_sell_setting"]			= autoSell;

			return	AddWebRequest(_ResponseGachaExec, param, ApiConnectComplete);
		}

		// 応答
		void _ResponseGachaExec(JsonNode json)
		{
			// The draw result is passed to CGachaSequence.SetGachaExecResult.
			CGachaSequence.SetGachaExecResult(json);
		}


        // ====================================================================
        // API_GACHA_STEPUP_COMMON
        static public STACK_WEBREQ ReqApiGachaStepupCommon(string gacha_group_id, string gacha_stepup_id, int index)
		{
			// The argument order is group ID, stepup ID, then index.
			return m_Instance != null ? m_Instance._ReqApiGachaStepupCommon(gacha_group_id, gacha_stepup_id, index) : null;
		}

		STACK_WEBREQ _ReqApiGachaStepupCommon(string gacha_group_id, string gacha_stepup_id, int index)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/gacha/stepup/common");

			// 引数を入れる
			param["gacha_gr_id"]				= gacha_group_id;
			// The stepup ID is sent as "gacha_step_up_id"; there is no gacha_common_id field in
			// this request.
			param["gacha_step_up_id"]			= gacha_stepup_id;
			param["index"]						= index;

			// Reuses _ResponseGachaExec, so a stepup draw reply reaches
			// CGachaSequence.SetGachaExecResult the same way a normal draw reply does.
			return	AddWebRequest(_ResponseGachaExec, param, ApiConnectComplete);
		}


        // ====================================================================
        // API_GACHA_ODD
        static public STACK_WEBREQ ReqApiGachaOdd(string gacha_common_id, string gacha_group_id)
		{
			// The common ID comes before the group ID here, the reverse of ReqApiGachaExec, so
			// callers must keep the order.
			return m_Instance != null ? m_Instance._ReqApiGachaOdd(gacha_common_id, gacha_group_id) : null;
		}

		STACK_WEBREQ _ReqApiGachaOdd(string gacha_common_id, string gacha_group_id)
		{
			WebParam	param					= m_WebRequest.CreateParam("/api/gacha/odd");

			// 引数を入れる
			param["gacha_common_id"]			= gacha_common_id;
			// Both IDs go out under the same keys the draw request uses.
			param["gacha_gr_id"]				= gacha_group_id;

			return	AddWebRequest(_ResponseGachaOdd, param, ApiConnectComplete);
		}

		// 応答
		void _ResponseGachaOdd(JsonNode json)
		{
			// The reply is stored through CGachaProbability.SetGachaOddResult.
			CGachaProbability.SetGachaOddResult(json);
		}


        // ====================================================================
        // API_CURE
        static public STACK_WEBREQ ReqApiItemCure(int stones, List<CNetworkRequest.CItemCureParam> items)
		{
			// stones is an int count; items is a list of CItemCureParam values sent as is.
			return m_Instance != null ? m_Instance._ReqApiItemCure(stones, items) : null;
		}
		
		STACK_WEBREQ _ReqApiItemCure(int stones, List<CNetworkRequest.CItemCureParam> items)
		{
			WebParam					param	= m_WebRequest.CreateParam("/api/item/cure");

			param["stones"]						= stones;
			// The list object is set as the "items" value; nothing here checks that it is empty or
			// non-null.
			param["items"]						= items;

			
			return	AddWebRequest(_ResponseItemCure, param, ApiConnectComplete);
		}
		
		void _ResponseItemCure(JsonNode i_Json)
		{
			// The handler writes straight into the shared CGameWork.m_PlayerData, so anything that
			// reads player AP sees the new values as soon as the reply is handled.
			CPlayerData		pl			= CGameWork.m_PlayerData;

			// The player IDs are also overwritten from the reply, not only the AP fields.
			pl.m_PlayerID				= CJsonNodeCtr.GetString	(i_Json, "player_id");
			pl.m_PlayerShortID			= CJsonNodeCtr.GetLong		(i_Json, "player_short_id");
			pl.m_Ap						= CJsonNodeCtr.GetInt		(i_Json, "ap");
			pl.m_ApMax					= CJsonNodeCtr.GetInt		(i_Json, "ap_max");
			// Both times are parsed with CJsonNodeCtr.GetDateTime from the reply's fields.
			pl.m_ApUseDateTime			= CJsonNodeCtr.GetDateTime	(i_Json, "ap_use_datetime");
			pl.m_ApRecoverTime			= CJsonNodeCtr.GetDateTime	(i_Json, "ap_recover_time");
		}


        // ====================================================================
        // API_COND_SPREL
        static public STACK_WEBREQ ReqApiConditionSprel(string[] i_CondID)
		{
			return m_Instance != null ? m_Instance._ReqApiConditionSprel(i_CondID) : null;
		}

		STACK_WEBREQ _ReqApiConditionSprel(string[] i_CondID)
		{
			WebParam		param			= m_WebRequest.CreateParam("/api/condition/sprel");

			// The condition ID array is sent as is under "conditions".
			param["conditions"]				= i_CondID;

			return	AddWebRequest(_ResponseConditionSprel, param, ApiConnectComplete);
		}

		void _ResponseConditionSprel(JsonNode i_Json)
		{
			// Clears the shared list first, so it holds only the latest reply's entries and not a
			// mix with older ones.
			CGameWork.m_CondSpRel.Clear();

			// The count comes from CJsonNodeCtr.GetListCount and bounds the loop that indexes the
			// "conditions" node.
			int		cnt = CJsonNodeCtr.GetListCount(i_Json, "conditions");

			JsonNode	node = i_Json["conditions"];

			for(int i = 0; i < cnt; i++)
			{
				JsonNode	nd = node[i];

				(string, bool)		wk;

				// Each entry becomes a tuple of (id, condition); for example
				// {"id":"a","condition":true} becomes ("a", true).
				wk.Item1	= CJsonNodeCtr.GetString	(nd, "id");
				wk.Item2	= CJsonNodeCtr.GetBool		(nd, "condition");

				// Entries are added in reply order.
				CGameWork.m_CondSpRel.Add(wk);
			}
		}


        // ====================================================================
        // API_COND_CHARACTER
        static public STACK_WEBREQ ReqApiConditionCharacter(List<(string,string)> i_CondID, List<(string,string,bool)> i_ResponsData, bool i_bDrawConnect = true)
		{
			// i_ResponsData is the list that the reply will be written into; i_bDrawConnect
			// defaults to true.
			return m_Instance != null ? m_Instance._ReqApiConditionCharacter(i_CondID, i_ResponsData, i_bDrawConnect) : null;
		}

		STACK_WEBREQ _ReqApiConditionCharacter(List<(string,string)> i_CondID, List<(string,string,bool)> i_ResponsData, bool i_bDrawConnect)
		{
			WebParam		param			= m_WebRequest.CreateParam("/api/condition/character");

			// The array has one slot per requested pair, so an empty i_CondID list sends an empty
			// "conditions" array.
			Dictionary<string, object>[]	conds		= new Dictionary<string, object>[i_CondID.Count];

			for(int i = 0; i < i_CondID.Count; i++)
			{
				conds[i]	= new Dictionary<string, object>();

				// Each tuple is split into a map: ("c1","k1") becomes
				// {"character_id":"c1","condition_id":"k1"}.
				conds[i].Add("character_id", i_CondID[i].Item1);
				conds[i].Add("condition_id", i_CondID[i].Item2);
			}
			param["conditions"]				= conds;

			// Keeps a reference to the caller's list. The response handler clears and refills that
			// same list, so the caller reads results from the list it passed in.
			m_CharaCondResponsData			= i_ResponsData;

			// Uses the AddWebRequest form that also takes i_bDrawConnect, with null in the slot
			// before it.
			return	AddWebRequest(_ResponseConditionCharacter, param, ApiConnectComplete, null, i_bDrawConnect);
		}

		void _ResponseConditionCharacter(JsonNode i_Json)
		{
			// Clears the list stored at request time. The heroine request also sets this field, so
			// the results go to whichever list was stored last.
			m_CharaCondResponsData.Clear();

			// The reply count bounds the loop. The result list can differ in length and order from
			// the request list.
			int			seEndCnt = CJsonNodeCtr.GetListCount(i_Json, "conditions");

			JsonNode	nodeList = i_Json["conditions"];

			for(int i = 0; i < seEndCnt; i++)
			{
				JsonNode	node = nodeList[i];

				(string, string, bool)		wk;

				// Each reply entry becomes (character_id, condition_id, condition), for example
				// ("c1","k1",false).
				wk.Item1	= CJsonNodeCtr.GetString	(node, "character_id");
				wk.Item2	= CJsonNodeCtr.GetString	(node, "condition_id");
				wk.Item3	= CJsonNodeCtr.GetBool		(node, "condition");

				m_CharaCondResponsData.Add(wk);
			}
		}


        // ====================================================================
        // API_COND_HEROINE
        static public STACK_WEBREQ ReqApiConditionHeroine(List<(string,string)> i_CondID, List<(string,string,bool)> i_ResponsData)
		{
			// Same contract as the character check: results are written into i_ResponsData.
			return m_Instance != null ? m_Instance._ReqApiConditionHeroine(i_CondID, i_ResponsData) : null;
		}

		STACK_WEBREQ _ReqApiConditionHeroine(List<(string,string)> i_CondID, List<(string,string,bool)> i_ResponsData)
		{
			WebParam		param			= m_WebRequest.CreateParam("/api/condition/heroine");

			// Builds the same character_id and condition_id maps as the character check.
			Dictionary<string, object>[]	conds		= new Dictionary<string, object>[i_CondID.Count];

			for(int i = 0; i < i_CondID.Count; i++)
			{
				conds[i]	= new Dictionary<string, object>();

				conds[i].Add("character_id", i_CondID[i].Item1);
				conds[i].Add("condition_id", i_CondID[i].Item2);
			}
			param["conditions"]				= conds;

			// Overwrites the same shared field the character check uses.
			m_CharaCondResponsData			= i_ResponsData;

			// Unlike the character check, this call takes no draw-connect flag.
			return	AddWebRequest(_ResponseConditionHeroine, param, ApiConnectComplete);
		}

		void _ResponseConditionHeroine(JsonNode i_Json)
		{
			// Refills the caller's list the same way as _ResponseConditionCharacter.
			m_CharaCondResponsData.Clear();

			int			seEndCnt = CJsonNodeCtr.GetListCount(i_Json, "conditions");

			JsonNode	nodeList = i_Json["conditions"];

			for(int i = 0; i < seEndCnt; i++)
			{
				JsonNode	node = nodeList[i];

				(string, string, bool)		wk;

				wk.Item1	= CJsonNodeCtr.GetString	(node, "character_id");
				wk.Item2	= CJsonNodeCtr.GetString	(node, "condition_id");
				wk.Item3	= CJsonNodeCtr.GetBool		(node, "condition");

				m_CharaCondResponsData.Add(wk);
			}
		}


		
		// ====================================================================
		// API_BIRTHDATE_REGISTER
		static public STACK_WEBREQ ReqApiBirthdateRegister(int year, int month, int day)
		{
			// year, month and day are sent as separate ints with no date check here.
			return m_Instance != null ? m_Instance._ReqApiBirthdateRegister(year, month, day) : null;
		}

		STACK_WEBREQ _ReqApiBirthdateRegister(int year, int month, int day)
		{
			WebParam	param		= m_WebRequest.CreateParam("/api/birthdate/register");

			// 引数を入れる
			param["year"]			= year;
			param["month"]			= month;
			param["day"]			= day;

			return AddWebRequest(_ResponseBirthdateRegister, param, ApiConnectComplete);
		}

		void _ResponseBirthdateRegister(JsonNode i_Json)
		{
			// Only the server-computed "age" is kept, in the static CShops.m_Age; the sent date is
			// not stored.
			CShops.m_Age = CJsonNodeCtr.GetInt(i_Json, "age");
		}
		
        // ====================================================================
        // API_SHOP_LIST
        static public STACK_WEBREQ ReqApiShopList()
		{
			return m_Instance != null ? m_Instance._ReqApiShopList() : null;
		}

		STACK_WEBREQ _ReqApiShopList()
		{
			// No fields are added; the list endpoint needs only the base parameters.
			WebParam	param = m_WebRequest.CreateParam("/api/shop/list");

		return	AddWebRequest(_ResponseShopList, param, ApiConnectComplete);

		}

		void _ResponseShopList(JsonNode i_Json)
		{
			// The whole reply goes to CShops.Set.
			CShops.Set(i_Json);
		}


        // ====================================================================
        // API_SHOP_EXEC
        static public STACK_WEBREQ ReqApiShopExec(string shop_id, string product_id, int number)
		{
			// number is the quantity of the product to buy.
			return m_Instance != null ? m_Instance._ReqApiShopExec(shop_id, product_id, number) : null;
		}

		STACK_WEBREQ _ReqApiShopExec(string shop_id, string product_id, int number)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/shop/exec");

			// 引数を入れる
			param["shop_id"]		= shop_id;
			param["product_id"]		= product_id;
			// The quantity is sent without a range check here.
			param["number"]			= number;

			return AddWebRequest(_ResponseShopExec, param, ApiConnectComplete);
		}

		void _ResponseShopExec(JsonNode i_Json)
		{
			// The reply goes to CShops.ShopExecResponse.
			CShops.ShopExecResponse(i_Json);

		}


        // ====================================================================
        // API_SHOP_VIEW
        static public STACK_WEBREQ ReqApiShopView(string shop_id, string product_id)
		{
			// Takes the same shop and product pair as the check and exec requests.
			return m_Instance != null ? m_Instance._ReqApiShopView(shop_id, product_id) : null;
		}

		STACK_WEBREQ _ReqApiShopView(string shop_id, string product_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/shop/view");

			// 引数を入れる
			param["shop_id"]		= shop_id;
			param["product_id"]		= product_id;

		// Reuses _ResponseShopList, so the view reply is stored through CShops.Set in the same way
		// as a full shop list.
		return	AddWebRequest(_ResponseShopList, param, ApiConnectComplete);

		}
		
        // ====================================================================
        // API_SHOP_CHECK
        static public STACK_WEBREQ ReqApiShopCheck(string shop_id, string product_id)
		{
			// Uses the null-conditional operator, which gives the same null result as the other
			// entry points when there is no instance.
			return m_Instance?._ReqApiShopCheck(shop_id, product_id);
		}

		STACK_WEBREQ _ReqApiShopCheck(string shop_id, string product_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/shop/check");

			// 引数を入れる
			param["shop_id"]		= shop_id;
			param["product_id"]		= product_id;

		// The check reply is routed to its own handler rather than the list handler.
		return	AddWebRequest(_ResponseShopCheck, param, ApiConnectComplete);

		}

		void _ResponseShopCheck(JsonNode i_Json)
		{
			// The reply goes to CShops.ShopCheckResponse.
			CShops.ShopCheckResponse(i_Json);
		}


        // ====================================================================
        // API_FRIEND_SEARCH
        static public STACK_WEBREQ ReqApiFriendSearch(long player_short_id)
		{
			// Searches by the player's short numeric ID.
			return m_Instance != null ? m_Instance._ReqApiFriendSearch(player_short_id) : null;
		}

		STACK_WEBREQ _ReqApiFriendSearch(long player_short_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/search");

			// 引数を入れる
			param["player_id"]		= player_short_id;

			return AddWebRequest(_ResponseFriendSearch, param, ApiConnectComplete);
		}

		void _ResponseFriendSearch(JsonNode json)
		{
			// The search result is stored through CFriendList.SetSearchResponse.
			CFriendList.SetSearchResponse(json);

		}


        // ====================================================================
        // API_FRIEND_REQUEST
        static public STACK_WEBREQ ReqApiFriendRequest(long player_short_id)
		{
			return m_Instance != null ? m_Instance._ReqApiFriendRequest(player_short_id) : null;
		}

		STACK_WEBREQ _ReqApiFriendRequest(long player_short_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/request");

			// 引数を入れる
			param["player_id"]		= player_short_id;

			// The send-request call has its own handler rather than the list handler.
			return AddWebRequest(_ResponseFriendRequest, param, ApiConnectComplete);
		}

		void _ResponseFriendRequest(JsonNode json)
		{
			// The reply is stored through CFriendList.SetRequestResponse.
			CFriendList.SetRequestResponse(json);

		}

		
        // ====================================================================
        // API_FRIEND_REJECT
        static public STACK_WEBREQ ReqApiFriendReject(long player_short_id)
		{
			return m_Instance != null ? m_Instance._ReqApiFriendReject(player_short_id) : null;
		}

		STACK_WEBREQ _ReqApiFriendReject(long player_short_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/reject");

			// 引数を入れる
			param["player_id"]		= player_short_id;

			// Reuses _ResponseFriendList, so the reject reply is read as a friend list and
			// replaces what CFriendList holds.
			return AddWebRequest(_ResponseFriendList, param, ApiConnectComplete);
		}

		
        // ====================================================================
        // API_FRIEND_ACCEPT
        static public STACK_WEBREQ ReqApiFriendAccept(long player_short_id)
		{
			return m_Instance != null ? m_Instance._ReqApiFriendAccept(player_short_id) : null;
		}

		STACK_WEBREQ _ReqApiFriendAccept(long player_short_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/accept");

			// 引数を入れる
			param["player_id"]		= player_short_id;

			// The accept reply is also read as a friend list.
			return AddWebRequest(_ResponseFriendList, param, ApiConnectComplete);
		}


        // ====================================================================
        // API_FRIEND_RELEASE
        static public STACK_WEBREQ ReqApiFriendRelease(long player_short_id)
		{
			return m_Instance != null ? m_Instance._ReqApiFriendRelease(player_short_id) : null;
		}

		STACK_WEBREQ _ReqApiFriendRelease(long player_short_id)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/release");

			// 引数を入れる
			param["player_id"]		= player_short_id;

			// The release reply is also handled as a friend list.
			return AddWebRequest(_ResponseFriendList, param, ApiConnectComplete);
		}
		
        // ====================================================================
        // API_FRIEND_LIST
        static public STACK_WEBREQ ReqApiFriendList()
		{
			return m_Instance != null ? m_Instance._ReqApiFriendList() : null;
		}

		STACK_WEBREQ _ReqApiFriendList()
		{
			WebParam	param = m_WebRequest.CreateParam("/api/friend/list");

			// This is the fourth request that ends in _ResponseFriendList.
			return AddWebRequest(_ResponseFriendList, param, ApiConnectComplete);
		}

		void _ResponseFriendList(JsonNode json)
		{
			// The list reply is stored through CFriendList.SetListResponse.
			CFriendList.SetListResponse(json);

		}


        // ====================================================================
        // API_LOGINBONUS_GET

        static public STACK_WEBREQ ReqApiLoginbonusGet(bool i_bDrawConnect = true)
		{
			// i_bDrawConnect defaults to true and is passed on to AddWebRequest.
			return m_Instance != null ? m_Instance._ReqApiLoginbonusGet(i_bDrawConnect) : null;
		}

		STACK_WEBREQ _ReqApiLoginbonusGet(bool i_bDrawConnect)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/loginbonus/get");

		// Uses the longer AddWebRequest form so the handler also gets the reply body as a string.
		return AddWebRequest(null, _ResponseLoginbonusGet, null, param, ApiConnectComplete, null, i_bDrawConnect);

		}

		void _ResponseLoginbonusGet(JsonNode json, string text)
		{
			// Only the raw text is passed to CLoginBonus.SetNetworkResponse; the parsed json
			// argument is not used.
			CLoginBonus.SetNetworkResponse(text);

		}


        // ====================================================================
        // API_SERACH_LIST
        static public STACK_WEBREQ ReqApiSearchList()
		{
			return m_Instance != null ? m_Instance._ReqApiSearchList() : null;
		}

		STACK_WEBREQ _ReqApiSearchList()
		{
			WebParam	param = m_WebRequest.CreateParam("/api/search/list");

		// The search list request sends no extra fields.
		return AddWebRequest(_ResponseSearchList, param, ApiConnectComplete);

		}

		void _ResponseSearchList(JsonNode json)
		{
			// The reply goes to CSearch.SetListResponse.
			CSearch.SetListResponse(json);

		}


        // ====================================================================
        // API_SERACH_START
        static public STACK_WEBREQ ReqApiSearchStart(string search_group_id, string search_id, string[] possession_ids)
		{
			return m_Instance != null ? m_Instance._ReqApiSearchStart(search_group_id, search_id, possession_ids) : null;
		}

		STACK_WEBREQ _ReqApiSearchStart(string search_group_id, string search_id, string[] possession_ids)
		{
			WebParam	param = m_WebRequest.CreateParam("/api/search/start");

			// 引数を入れる
			param["search_group_id"]			= search_group_id;
			param["search_id"]					= search_id;
			// possession_ids is the array of owned character IDs assigned to this search.
			param["possession_ids"]				= possession_ids;

		return AddWebRequest(_ResponseSearchStart, param, ApiConnectComplete);
		}

		void _ResponseSearchStart(JsonNode json)
		{
			// The start reply is stored through CSearch.SetStartResponse.
			CSearch.SetStartResponse(json);
		}
	}
}
