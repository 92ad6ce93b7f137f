/*
 * Builds and queues the server requests for support-party setup and for the quest lifecycle:
 * start, sure, continue with an item or stones, retire, and end. Each public static entry forwards
 * to a private builder on the shared m_Instance. Each builder creates a WebParam for an API path,
 * fills it from static game state (CHomeSupportSet, CGameWork, CFixedParty, CBattle,
 * CUnitManager), and passes it to AddWebRequest together with a response handler and a completion
 * callback. The handlers write the server's answer back into that same static state. Every quest
 * call after start sends m_BattleData.m_ExecID, so these calls act on whatever battle data is
 * current when each one is built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galvarex;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Battle;
using Galvarex.Battle.Result;
using Galvarex.Unit;
using Galvarex.Home;
using Galvarex.Game;
using SelbeDex.Json;

namespace Galvarex.Network
{ // Package : Galvarex Networkをrequestにして管理/////////////////

public partial class CNetworkRequest : MonoBehaviour
{ // Class : CNetworkRequest

// 支援設定を送る／////////////////
	private STACK_WEBREQ _ReqApiSupportSets()
	{ // Method : _ReqApiSupportSets
		// Serialises the three support parties in CHomeSupportSet.m_Party into
		// "/api/support/sets". It then rebuilds the local fragment equip list as soon as the
		// request is queued, without waiting for the server's answer.
		WebParam Param = m_WebRequest.CreateParam("/api/support/sets");

		// The index of the party the player currently has selected goes in "select", separate from
		// the per-party "index" values below.
		Param["select"] = CHomeSupportSet.m_PartyNo;
		// The array and the loop are fixed at three entries, so m_Party must hold at least three
		// parties. Each party's m_Formation must be indexable by every CFriendFilter index used
		// below.
		var PartyParam = new Dictionary<string, object>[3];
		for (int PartyCount = 0; PartyCount < 3; PartyCount++)
		{ // while
			PartyParam[PartyCount] = new Dictionary<string, object>();
			PartyParam[PartyCount].Add("index", PartyCount);
			PartyParam[PartyCount].Add("name", CHomeSupportSet.m_Party[PartyCount].m_Name);

			// DeckParam maps a class key such as "all" or "braver" to a {character, fragment}
			// pair. These keys must match the ones _ResponseSupportGets reads back, or the round
			// trip will lose that slot.
			var DeckParam = new Dictionary<string, object>();

			// 全職
			int Index = 0;
			// Person is dereferenced with no null check, so every formation slot must hold a
			// non-null m_Person. Only its m_Chara and m_Fragment may be null, and a null one is
			// sent as an empty string.
			CHomeSupportSet.CPerson Person = null;
			var TypeParam = new Dictionary<string, object>();
			// ToIndex turns a filter type into the formation slot that holds that class's support.
			// Each block below repeats this pattern with a different type and JSON key.
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.All);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("all", TypeParam);

			// ブレイバー
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Braver);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("braver", TypeParam);

			// シューター
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Shooter);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("shooter", TypeParam);

			// ペネトレイター
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Penetrator);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("penetrator", TypeParam);

			// ミスティック
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Mystic);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("mystic", TypeParam);

			// 逸脱者
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Strider);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("strider", TypeParam);

			// クラッシャー
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Crusher);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("crusher", TypeParam);

			// トリックスター
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Trickstar);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("trickstar", TypeParam);

			// イグナイト
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Ignite);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("ignite", TypeParam);

			// エクステンド
			TypeParam = new Dictionary<string, object>();
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Extend);
			Person = CHomeSupportSet.m_Party[PartyCount].m_Formation[Index].m_Person;
			TypeParam.Add("character", (Person.m_Chara != null) ? Person.m_Chara.m_PossessionID : "");
			TypeParam.Add("fragment", (Person.m_Fragment != null) ? Person.m_Fragment.m_PossessionID : "");
			DeckParam.Add("extend", TypeParam);

			// The resulting shape is deck_list[i] = { index, name, deck: { all: {character,
			// fragment}, braver: {...}, ... } }.
			PartyParam[PartyCount].Add("deck", DeckParam);
		} // while

		Param["deck_list"] = PartyParam;

		// Every fragment found in any slot of any party is marked as support-equipped, with no
		// m_SupportEquip check. The list is cleared first so that fragments removed from the
		// parties drop out. UpdateSupportEquip then applies the finished list.
		CFragments.ClearEquipPossIDList();
		foreach (var Party in CHomeSupportSet.m_Party)
		{
			foreach (var Formation in Party.m_Formation)
			{
				if (Formation.m_Person.m_Fragment != null)
				{
					CFragments.AddEquipPossID(Formation.m_Person.m_Fragment.m_PossessionID);
				}
			}
		}
		CFragments.UpdateSupportEquip();

		// No response handler is given, so nothing in this file processes the server's reply to
		// the sets call.
		return AddWebRequest(null, Param, ApiConnectComplete);
	} // Method : _ReqApiSupportSets

	/// <summary>
	/// Returns null when no CNetworkRequest instance exists, so callers must handle a null
	/// STACK_WEBREQ. The other public quest entries below follow the same rule.
	/// </summary>
	public static STACK_WEBREQ ReqApiSupportGets()
	{ // Method : ReqApiSupportGets
		if (m_Instance != null)
		{
			return m_Instance._ReqApiSupportGets();
		}
		return null;
	} // Method : ReqApiSupportGets


	private STACK_WEBREQ _ReqApiSupportGets()
	{ // Method : _ReqApiSupportGets
		WebParam Param = m_WebRequest.CreateParam("/api/support/gets");

		return AddWebRequest(_ResponseSupportGets, Param, ApiConnectComplete);
	} // Method : _ReqApiSupportGets

	/// <summary>
	/// Fills CHomeSupportSet.m_SendParty and m_SendPartyNo from the response, not the editable
	/// m_Party used by the sets request. It then rebuilds the equip list from the received
	/// fragments.
	/// </summary>
	private void _ResponseSupportGets(JsonNode i_Json)
	{ // Method : _ResponseSupportGets
		CHomeSupportSet.m_SendPartyNo = CJsonNodeCtr.GetInt(i_Json, "select");

		int List = CJsonNodeCtr.GetListCount(i_Json, "deck_list");
		var PList = i_Json["deck_list"];
		// Each entry's "index" is used directly as the m_SendParty slot, so the server's order
		// does not matter. A party absent from the response keeps whatever values it held before.
		foreach (var ListData in PList)
		{ // foreach
			int Num = CJsonNodeCtr.GetInt(ListData, "index");
			string Name = CJsonNodeCtr.GetString(ListData, "name");
			// A missing or empty name is replaced by GetDefaultPartyName for that slot, so the
			// stored name is never left empty.
			if (string.IsNullOrEmpty(Name))
			{
				CHomeSupportSet.m_SendParty[Num].m_Name = CHomeSupportSet.GetDefaultPartyName(Num);
			}
			else
			{
				CHomeSupportSet.m_SendParty[Num].m_Name = Name;
			}

			// 全職
			int Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.All);
			// The character and fragment lookups are assigned exactly as Get_ByPossID returns them
			// for the received possession IDs, including the empty IDs the sets request sends for
			// vacant slots.
			var PDeck = ListData["deck"]["all"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// ブレイバー
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Braver);
			PDeck = ListData["deck"]["braver"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// シューター
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Shooter);
			PDeck = ListData["deck"]["shooter"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// ペネトレイター
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Penetrator);
			PDeck = ListData["deck"]["penetrator"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// ミスティック
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Mystic);
			PDeck = ListData["deck"]["mystic"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// 逸脱者
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Strider);
			PDeck = ListData["deck"]["strider"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// クラッシャー
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Crusher);
			PDeck = ListData["deck"]["crusher"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// トリックスター
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Trickstar);
			PDeck = ListData["deck"]["trickstar"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// イグナイト
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Ignite);
			PDeck = ListData["deck"]["ignite"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));

			// エクステンド
			Index = CFriendFilter.ToIndex(CFriendFilter.FilterType.Extend);
			PDeck = ListData["deck"]["extend"];
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Chara = CCharacters.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "character"));
			CHomeSupportSet.m_SendParty[Num].m_Formation[Index].m_Person.m_Fragment = CFragments.Get_ByPossID(CJsonNodeCtr.GetString(PDeck, "fragment"));
		} // foreach

		// Unlike the sets path, only received fragments whose m_SupportEquip flag is already set
		// are added to the equip list.
		CFragments.ClearEquipPossIDList();
		foreach (var Party in CHomeSupportSet.m_SendParty)
		{
			foreach (var Formation in Party.m_Formation)
			{
				if ((Formation.m_Person.m_Fragment != null) && (Formation.m_Person.m_Fragment.m_SupportEquip))
				{
					CFragments.AddEquipPossID(Formation.m_Person.m_Fragment.m_PossessionID);
				}
			}
		}
		CFragments.UpdateSupportEquip();
	} // Method : _ResponseSupportGets

	/// <summary>
	/// i_PartyNo of -1 selects the fixed party from CFixedParty. An i_SupportIndex of -1, or a
	/// party of -1, sends no guest support details.
	/// </summary>
	public static STACK_WEBREQ ReqApiQuestStart(int i_PartyNo, int i_SupportIndex)
	{ // Method : ReqApiQuestStart
		if (m_Instance != null)
		{
			return m_Instance._ReqApiQuestStart(i_PartyNo, i_SupportIndex);
		}
		return null;
	} // Method : ReqApiQuestStart


	private STACK_WEBREQ _ReqApiQuestStart(int i_PartyNo, int i_SupportIndex)
	{ // Method : _ReqApiQuestStart
		// Quest, stage and battle IDs come from the current CGameWork.m_BattleData, so that data
		// must be set before this is called. "part_id" is always sent empty.
		WebParam Param = m_WebRequest.CreateParam("/api/quest/start");
		CBattleData Data = CGameWork.m_BattleData;

		Param["party"] = i_PartyNo;
		Param["part_id"] = "";
		Param["group_id"] = Data.m_QuestGroupID;
		Param["world_id"] = Data.m_WorldID;
		Param["stage_id"] = Data.m_StageID;
		Param["quest_id"] = Data.m_QuestID;
		Param["battle_id"] = Data.m_BtlID;

		var SupportParam = new Dictionary<string, object>();
		// When this check fails, "support" is still sent, but as an empty object.
		if ( i_SupportIndex != -1 && i_PartyNo != -1 )
		{ // if
			CSupportGuestUsers.CParameter Support = CSupportGuestUsers.Get(i_SupportIndex);

			SupportParam.Add("pickup", Support.m_Index);
			string Name = Support.m_Name;
			// Tag escapes are stripped from the guest's name before it is sent.
			Name = CString.TagEscapeRemove(Name);
			SupportParam.Add("name", Name);
			SupportParam.Add("herorank", Support.m_HeroRank);
			SupportParam.Add("login_dt", Support.m_LoginDateStr);
			SupportParam.Add("comment", Support.m_Comment);
			SupportParam.Add("kind", Support.m_Kind);

			CPartyData PartyData = CGameWork.m_PartyData[i_PartyNo];
			// The seven formation slots are scanned in order. The first slot whose IsGuestSupport
			// is true supplies the support IDs, and the break means only that one is reported. If
			// no slot is flagged, "support" carries only the guest's profile fields.
			for (int Formation = 0; Formation < 7; Formation++)
			{ // for
				string ChrPossID = PartyData.m_Formation[Formation].m_ChrPossID;
				string FrgPossID = PartyData.m_Formation[Formation].m_FrgPossID;

				if (CGameWork.m_PartyData[i_PartyNo].m_Formation[Formation].IsGuestSupport() == true)
				{ // if
					SupportParam.Add("chr_poss_id", ChrPossID);
					SupportParam.Add("frg_poss_id", FrgPossID);
					SupportParam.Add("support_type", CGameWork.m_PartyData[i_PartyNo].m_Formation[Formation].m_SupportType);

					CCharacters.CParameter Chr = null;
					// ボンタ君とUserCharacterのデータをのパターンを作る
					if( CGameWork.m_BontaKunParam.m_PossessionID == ChrPossID)
					{ // if
						Chr = CGameWork.m_BontaKunParam;
					}
					else
					{ // else
						Chr = CSupportGuestUsers.GetCharaParam_ByPossID(ChrPossID);
					} // else
					
					if (Chr != null)
					{ // if
						SupportParam.Add("character_id", Chr.m_strID);
					} // if

					CFragments.CParameter Frg = CSupportGuestUsers.GetFragParam_ByPossID(FrgPossID);
					// "fragm_id" is always present, and it is empty when the guest fragment lookup
					// returns null.
					if (Frg == null)
					{ // if
						SupportParam.Add("fragm_id", "");
					} // if
					else
					{ // else
						SupportParam.Add("fragm_id", Frg.m_ID);
					} // else

					break;
				} // if
			} // for
		} // if
		Param["support"] = SupportParam;

		var FixedParam = new Dictionary<string, object>();
		// A fixed party sends the hero fragment and all seven formation slots from
		// CFixedParty.m_Info. For a normal party, "fixed" stays an empty object.
		if (i_PartyNo == -1)
		{ // if
			FixedParam["hero_fragm"] = CFixedParty.m_Info.m_HeroFragmentID;
			var FormationParam = new Dictionary<string, object>[7];
			for (int Formation = 0; Formation < 7; Formation++)
			{ // for
				FormationParam[Formation] = new Dictionary<string, object>();
				string PlayerID = CGameWork.m_PlayerData.m_PlayerID;
				string FrameType = CFixedParty.m_Info.m_Formation[Formation].m_FrameType;
				// owner_id is the player's own ID except for the three listed frame types, and for
				// a CBS frame with no character. In those cases the slot is reported with an empty
				// owner.
				if ((FrameType == DQuestDefine.FIX_FRAME_ADD_CHARA) ||
					(FrameType == DQuestDefine.FIX_FRAME_BON_INSERT)||
					(FrameType == DQuestDefine.FIX_FRAME_CNBS_FRAME))
				{ // if
					PlayerID = "";
				} // if
				else if (FrameType == DQuestDefine.FIX_FRAME_CBS_FRAME &&
							 CFixedParty.m_Info.m_Formation[Formation].m_Parameter.m_Character == null)
				{ // if
					// キャラがいない（フレームも開いていない）: 空きフレーム
					PlayerID = "";
				}
				FormationParam[Formation].Add("owner_id", PlayerID);
				// Missing characters or fragments are sent as empty possession IDs. "support_type"
				// is always empty for fixed-party slots.
				FormationParam[Formation].Add("chr_poss_id", (CFixedParty.m_Info.m_Formation[Formation].m_Parameter.m_Character == null) ? "" : CFixedParty.m_Info.m_Formation[Formation].m_Parameter.m_Character.m_PossessionID);
				FormationParam[Formation].Add("frg_poss_id", (CFixedParty.m_Info.m_Formation[Formation].m_Parameter.m_Fragment == null) ? "" : CFixedParty.m_Info.m_Formation[Formation].m_Parameter.m_Fragment.m_PossessionID);
				FormationParam[Formation].Add("support_type", "");

			} // for
			FixedParam["formation"] = FormationParam;
		} // if
		Param["fixed"] = FixedParam;
		Param["ignore"] = 0;

		return AddWebRequest(_ResponseQuestStart, Param, ApiConnectComplete);
	} // Method : _ReqApiQuestStart
	private void _ResponseQuestStart(JsonNode i_Json)
	{ // Method : _ResponseQuestStart
		// The whole start response is handed to m_BattleData.SetStartResponse. Later quest calls
		// in this file read m_ExecID from that same object.
		CGameWork.m_BattleData.SetStartResponse(i_Json);
	} // Method : _ResponseQuestStart

	public static STACK_WEBREQ ReqApiQuestSure()
	{ // Method : ReqApiQuestSure
		if (m_Instance != null)
		{
			return m_Instance?._ReqApiQuestSure();
		}
		return null;
	} // Method : ReqApiQuestSure


	private STACK_WEBREQ _ReqApiQuestSure()
	{ // Method : _ReqApiQuestSure
		// The sure request identifies the battle only by exec_id.
		WebParam Param = m_WebRequest.CreateParam("/api/quest/sure");
		CBattleData Data = CGameWork.m_BattleData;

		Param["exec_id"] = Data.m_ExecID;

		List<object> CharacterList = new List<object>();
		List<object> FragmentList = new List<object>();
		foreach (var Unit in Data.m_Units)
		{ // foreach
			if (Unit.m_Character != null)
			{ // if
				CharacterList.Add(Unit.m_Character.Get());
			} // if
			if (Unit.m_Fragment != null)
			{ // if
				FragmentList.Add(Unit.m_Fragment.Get());
			} // if
		} // foreach

		Param["characters"] = new List<object>().ToArray();
		Param["fragments"] = new List<object>().ToArray();
		// Param is passed by ref so SetEncryptReqParam can rewrite it before queuing. In this file
		// it is the only request that does this and the only one that completes through
		// QuestSureConnectComplete.
		SetEncryptReqParam(ref Param);
		return AddWebRequest(_ResponseQuestSure, Param, QuestSureConnectComplete);
	} // Method : _ReqApiQuestSure

	private void _ResponseQuestSure(JsonNode i_Json)
	{ // Method : _ResponseQuestSure
		// なし
	} // Method : _ResponseQuestSure

	public static STACK_WEBREQ ReqApiQuestEnd()
	{ // Method : ReqApiQuestEnd
		if (m_Instance != null)
		{
			return m_Instance._ReqApiQuestEnd();
		}
		return null;
	} // Method : ReqApiQuestEnd


	private STACK_WEBREQ _ReqApiQuestEnd()
	{ // Method : _ReqApiQuestEnd
		// The end request reports waves, per-ally statistics, battle totals and continue counts
		// for the current exec_id.
		WebParam Param = m_WebRequest.CreateParam("/api/quest/end");
		CBattleData Data = CGameWork.m_BattleData;

		Param["exec_id"] = Data.m_ExecID;

		var WaveList = new List<object>();
		// Select pairs each wave with its list position, and Index + 1 gives a 1-based wave number
		// for GetReqQuestEndEnemyInfo. For example, the third entry in m_Waves is queried as wave
		// 3.
		foreach (var WaveData in Data.m_Waves.Select((Value, Index) => new { Value, Index }))
		{ // foreach
			var WaveParam = new Dictionary<string, object>();
			// ウェーブ
			WaveParam.Add("wave_id", WaveData.Value.m_ID);

			// グループ
			var GroupList = new List<object>();
			foreach (var Group in WaveData.Value.m_Groups)
			{ // foreach
				var GroupParam = new Dictionary<string, object>();
				GroupParam.Add("enemy_gr", Group.m_EnemyGroup);
				GroupParam.Add("enemy_infos", CUnitManager.m_Instance.GetReqQuestEndEnemyInfo(WaveData.Index + 1, Group.m_EnemyGroup));
				GroupList.Add(GroupParam);
			} // foreach
			WaveParam.Add("groups", GroupList);
			WaveList.Add(WaveParam);
		} // foreach
		Param["waves"] = WaveList;

		List<object> CharacterList = new List<object>();
		// m_AllyUnits is walked in order, and a null entry means that formation slot was empty.
		foreach (CAllyUnit Ally in CUnitManager.m_Instance.m_AllyUnits)
		{ // foreach
			if (Ally == null)
			{ // 該当フォーメーション番目にキャラがいない場合。
				var CharacterParam = new Dictionary<string, object>();
				CharacterParam.Add("ss_count", 0);
				CharacterParam.Add("rs_count", 0);
				CharacterParam.Add("as_count", 0);
				CharacterParam.Add("normal_count", 0);
				CharacterParam.Add("atack_max", 0);
				CharacterParam.Add("character_id", "");
				CharacterParam.Add("possession_id", "");
				CharacterList.Add(CharacterParam);
			} // if
			else
			{ // else
				// Every slot is added to CharacterList, with a zero-filled dictionary for a null
				// ally, so list positions map to formation slots.
				var CharacterParam = Ally.m_Achievement.GetData(); 
				// Dictionary.Add throws on a duplicate key, so the dictionary from
				// m_Achievement.GetData must not already contain "character_id" or
				// "possession_id". The same applies to "turn_count" for the battle achievement
				// data below.
				CharacterParam.Add("character_id", Ally.m_Unit.m_Character.m_strID); 
				CharacterParam.Add("possession_id", Ally.m_Unit.m_Character.m_PossessionID);
				CharacterList.Add(CharacterParam);
			} // else
		} // foreach
		Param["character_infos"] = CharacterList;

		// battle_infos is the battle-wide achievement dictionary with the total turn count added
		// to it.
		var BattleInfoParam = CBattle.m_Instance.m_Achievement.GetData();
		BattleInfoParam.Add("turn_count", CBattle.m_Instance.m_TurnTotal);
		Param["battle_infos"] = BattleInfoParam;
		// The stone and item continue counts are reported separately, taken from the CBattle
		// instance.
		Param["stone_continue"] = CBattle.m_Instance.m_StoneContinueNum;
		Param["item_continue"] = CBattle.m_Instance.m_ItemContinueNum;
		Param["ignore"] = 0;

		// This overload's response handler receives both the parsed JSON and the raw response
		// text, which _ResponseQuestEnd needs for saving.
		return AddWebRequest(null, _ResponseQuestEnd, null, Param, ApiConnectComplete);
	} // Method : _ReqApiQuestEnd


	/// <summary>
	/// The result is set up from the parsed JSON, and the raw text is saved through
	/// BattleResult.SaveFile. Only after that is the tracking event considered.
	/// </summary>
	private void _ResponseQuestEnd(JsonNode i_Json, string i_Text)
	{ // Method : _ResponseQuestEnd
		BattleResult.SetupResult(i_Json); 
		BattleResult.SaveFile(i_Text);

		SendAppsFlyerQuestClear();
	} // Method : _ResponseQuestEnd

	// 1-0-3クリア時のAppsFlyerMng.SendQuestClear_1_0_3()送信対応
	void SendAppsFlyerQuestClear()
	{ // Method : SendAppsFlyerQuestClear
		// Maps specific quest IDs to the AppsFlyerMng method to call for them. The table is
		// rebuilt on each call, and quests not in it send nothing.
		var SendMethodDict = new Dictionary<string, System.Action> 
		{
			{ "ma_010001_03001", AppsFlyerMng.SendQuestClear_1_0_3 },
			{ "ma_010002_01001", AppsFlyerMng.SendQuestClear_1_0_4 },
			{ "ma_010002_02001", AppsFlyerMng.SendQuestClear_1_0_5 },
			{ "ma_010002_10001", AppsFlyerMng.SendChapterClear_0 },
			{ "ma_010101_25001", AppsFlyerMng.SendChapterClear_1 },
		};
		if(SendMethodDict.Keys.Contains(CGameWork.m_BattleData.m_QuestID))
		{ // if
			// 最後のバトルが完了したか判断
			var QuestData = DQuest.GetData(CGameWork.m_BattleData.m_QuestID);
			// An event fires only when the quest's m_sBtlID list is non-empty and the finished
			// battle is its last entry. For example, with m_sBtlID {A, B, C}, ending battle B
			// sends nothing and ending battle C sends the event.
			if (QuestData.m_sBtlID.Length > 0 && QuestData.m_sBtlID.Last() == CGameWork.m_BattleData.m_BtlID )
			{
				SendMethodDict[CGameWork.m_BattleData.m_QuestID]();
			}
		} // if
	} // Method : SendAppsFlyerQuestClear

	public static STACK_WEBREQ ReqApiQuestContinueItem()
	{ // Method : ReqApiQuestContinueItem
		if (m_Instance != null)
		{
			return m_Instance._ReqApiQuestContinueItem();
		}
		return null;
	} // Method : ReqApiQuestContinueItem


	private STACK_WEBREQ _ReqApiQuestContinueItem()
	{ // Method : _ReqApiQuestContinueItem
		// The item continue request identifies the battle by exec_id alone.
		WebParam Param = m_WebRequest.CreateParam("/api/quest/itemcontinue");

		Param["exec_id"] = CGameWork.m_BattleData.m_ExecID;
		Param["ignore"] = 0;

		return AddWebRequest(null, _ResponseQuestContinueItem, null, Param, ApiConnectComplete);

	} // Method : _ReqApiQuestContinueItem

	private void _ResponseQuestContinueItem(JsonNode i_Json, string i_Text)
	{ // Method : _ResponseQuestContinueItem
		// The server's "result" string is stored in CBtlContinue.m_ResponseResult for the continue
		// flow to inspect. The stone variant below does the same.
		CBtlContinue.m_ResponseResult = i_Json["result"].GetString(); 
	} // Method : _ResponseQuestContinueItem


	public static STACK_WEBREQ ReqApiQuestContinueStone()
	{ // Method : ReqApiQuestContinueStone
		if (m_Instance != null)
		{
			return m_Instance._ReqApiQuestContinueStone();
		}
		return null;
	} // Method : ReqApiQuestContinueStone


	private STACK_WEBREQ _ReqApiQuestContinueStone()
	{ // Method : _ReqApiQuestContinueStone
		WebParam Param = m_WebRequest.CreateParam("/api/quest/stonecontinue");

		Param["exec_id"] = CGameWork.m_BattleData.m_ExecID;
		Param["ignore"] = 0;

		return AddWebRequest(null, _ResponseQuestContinueStone, null, Param, ApiConnectComplete);
	} // Method : _ReqApiQuestContinueStone


	private void _ResponseQuestContinueStone(JsonNode i_Json, string i_Text)
	{ // Method : _ResponseQuestContinueStone
		CBtlContinue.m_ResponseResult = i_Json["result"].GetString();
		// A stone continue also refreshes the three stone balances on m_PlayerData from the
		// response.
		CGameWork.m_PlayerData.m_PaidStones = CJsonNodeCtr.GetInt(i_Json, "paid_stones");
		CGameWork.m_PlayerData.m_ExtraStones = CJsonNodeCtr.GetInt(i_Json, "extra_stones");
		CGameWork.m_PlayerData.m_GameStones = CJsonNodeCtr.GetInt(i_Json, "game_stones");
	} // Method : _ResponseQuestContinueStone


	public static STACK_WEBREQ ReqApiQuestRetire()
	{ // Method : ReqApiQuestRetire
		if (m_Instance != null)
		{
			return m_Instance._ReqApiQuestRetire();
		}
		return null;
	} // Method : ReqApiQuestRetire

	private STACK_WEBREQ _ReqApiQuestRetire()
	{ // Method : _ReqApiQuestRetire
		// The retire request identifies the battle by exec_id alone.
		WebParam Param = m_WebRequest.CreateParam("/api/quest/retire");

		Param["exec_id"] = CGameWork.m_BattleData.m_ExecID;

		return AddWebRequest(null, _ResponseQuestRetire, null, Param, ApiConnectComplete);

	} // Method : _ReqApiQuestRetire

	private void _ResponseQuestRetire(JsonNode i_Json, string i_Text)
	{ // Method : _ResponseQuestRetire
		// m_Retire becomes true only when "result" is exactly "success". Any other string sets it
		// to false.
		CBattle.m_Instance.m_Retire = (i_Json["result"].GetString() == "success") ? true : false;
	} // Method : _ResponseQuestRetire


} // Class : CNetworkRequest

} // Package : Galvarex Networkをrequestにして管理
