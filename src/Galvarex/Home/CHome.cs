/*
 * Runs the home screen as a single live MonoBehaviour. It loads the home UI, runs a chain of
 * server requests before the first home mode is shown, and then keeps the player info, footer,
 * side menu and home character in step with game data every frame. Start loads the prefabs,
 * registers the buttons with one CButtonCtr and sends the first request. Update does nothing until
 * m_bStartCoroutineEnd is set, then moves m_Seq forward one step each time the network goes idle,
 * ending in Main, where the buttons and menus are updated. Static wrappers reach the live instance
 * through m_Instance. The class also builds battle data before a quest and runs the guided
 * tutorial coroutines.
 */
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Home
{
	public class CHome : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Steps of the loading chain that Update walks through after Start. Each request step
		/// advances only when CNetworkRequest is no longer connecting, so the requests run one at a
		/// time in the order listed, from LoginBonus (or PlayerGet) down to Main.
		/// </summary>
		private enum ESeq
		{
			None,
			LoginBonus,
			CheckEventRemove,
			PlayerGet,
			PartyGet,
			CampaignGet,
			SearchListGet,
			QuestListGet,
			QuestDropInfo,
			NotifyEventRemove,
			WorldEndDialog,
			Main
		}

		/// <summary>
		/// How the home scene was entered, stored by SceneSetting before the scene loads. Start
		/// uses it to pick the loading tips, and the QuestDropInfo step uses it to pick the first
		/// home mode (top, world, or present box).
		/// </summary>
		public enum TransType
		{
			Title,
			Title_World,
			Battle,
			BattleLose,
			BattleRetry,
			NetworkErroToPresent
		}

		/// <summary>
		/// Footer button kinds. The order matches the indexes of FooterBtnKey and the FOOTER_ bits
		/// (bit = 1 &lt;&lt; index). _Max is not a button; _SetFooterAccIcon treats it as "refresh
		/// every group".
		/// </summary>
		public enum EFooterType
		{
			Home,
			Party,
			Strengthen,
			Quest,
			Gacha,
			Shop,
			Search,
			_Max
		}

		/// <summary>
		/// The live instance. Awake sets it and OnDestroy clears it, and the static wrappers below
		/// use it.
		/// </summary>
		public static CHome m_Instance = null;

		/// <summary>
		/// Counts shown on the side menu badges by SetSideMenuAccIcon. Zero hides the badge, and a
		/// value over 99 is shown as "99+". Call UpdateSideMenuBadge after changing them so the
		/// icons follow.
		/// </summary>
		public static int m_BadgeNotify = 0;

		public static int m_BadgeMission = 0;

		public static int m_BadgePresent = 0;

		public static int m_BadgeFriend = 0;

		/// <summary>
		/// Bit flags for SetCanvasActive. CANVAS_ALL is 63 = 1|2|4|8|16|32, every flag at once. The
		/// sub menu and menu back button canvases have no flag and are never toggled by it.
		/// </summary>
		public const int CANVAS_NONE = 0;

		public const int CANVAS_BG = 1;

		public const int CANVAS_PLAYER = 2;

		public const int CANVAS_FOOTER = 4;

		public const int CANVAS_MENU = 8;

		public const int CANVAS_MENU_BTN = 16;

		public const int CANVAS_NOTICE_BTN = 32;

		public const int CANVAS_ALL = 63;

		private const string AllBackBtnKey = "AllBackBtnKey";

		private const string MenuBtnKey = "MenuBtnKey";

		private const string BackPanelBtnKey = "BackPanelBtnKey";

		/// <summary>
		/// The one button controller for the player info, footer, side menu, menu, back panel and
		/// home character buttons. The button keys below are the lookup keys in it.
		/// </summary>
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		[SerializeField]
		private Transform m_BgCanvasTrans;

		[SerializeField]
		private Transform m_MenuCanvasTrans;

		[SerializeField]
		private Transform m_MenuSafeArea;

		[SerializeField]
		private Transform m_PlayerCanvasTrans;

		[SerializeField]
		private Transform m_PlayerSafeArea;

		[SerializeField]
		private Transform m_MenuBtnCanvasTrans;

		[SerializeField]
		private Transform m_MenuBtnSafeArea;

		[SerializeField]
		private Canvas m_MenuBtnCanvas;

		[SerializeField]
		private Transform m_NoticeBtnCanvasTrans;

		[SerializeField]
		private Transform m_NoticeBtnSafeArea;

		[SerializeField]
		private Transform m_SubMenuCanvasTrans;

		[SerializeField]
		private Transform m_SubMenuSafeArea;

		[SerializeField]
		private Transform m_FooterCanvasTrans;

		[SerializeField]
		private Transform m_FooterSafeArea;

		[SerializeField]
		private Transform m_MenuBackBtnCanvasTrans;

		[SerializeField]
		private Transform m_MenuBackBtnSafeArea;

		[SerializeField]
		private GameObject m_BgBackFilterBtn;

		private CHomeMenu m_Menu = null;

		public CHomeSubMenu m_SubMenu = null;

		private GameObject m_BgObj;

		[HideInInspector]
		public Transform m_MenuBtnTrans;

		private Transform m_NotifIconTrans;

		private CHierarchyPositionMemorizer m_MenuBtnHierarchyMemorizer;

		private Transform m_GlobalTrans;

		/// <summary>
		/// Possession ID and thumbnail number of the character sprite now drawn. UpdateCharaImage
		/// compares them with the resolved character each frame to know when to reload.
		/// </summary>
		private int m_DrawCharacterThumbnail;

		private string m_DrawCharacterPossID = "";

		/// <summary>
		/// Handle of the home character voice. Update blocks taps for a frame while that voice is
		/// in Preparation.
		/// </summary>
		private long m_CharaVoiceHandle = -1L;

		/// <summary>
		/// Voice condition results for the home character, replaced by _RequestTalkChara and passed
		/// to the talk played by _CharaTalk.
		/// </summary>
		private List<(string, string, bool)> m_CharaTalkCond;

		/// <summary>
		/// Set only at the end of Start. Until then Update returns at once, because the fields it
		/// touches are assigned during Start.
		/// </summary>
		private bool m_bStartCoroutineEnd = false;

		/// <summary>
		/// Possession ID picked by _SetRandomChara. It is used instead of the option's favourite
		/// only while m_bGraphicCharaRand is on and this is not empty.
		/// </summary>
		private string m_RandomCharaPossID = "";

		/// <summary>
		/// Set to 5 when a login bonus is pending. The NotifyEventRemove step only tests it for
		/// being above zero and resets it to 0 once the LoginBonus scene is gone and no mission
		/// notification is active, which holds the sequence back from Main until then.
		/// </summary>
		private int m_iHasLoginBonus = 0;

		/// <summary>
		/// Dialog shown when the world a battle came from is no longer listed; the WorldEndDialog
		/// step waits on it.
		/// </summary>
		private CDialog m_Dialog = null;

		private ESeq m_Seq
		{
			get;
			set;
		}

		private static TransType m_TransType;

		/// <summary>
		/// Reading this has a side effect. On the first read of a new day it saves that day and
		/// returns true, and later reads on the same day return false. The day is taken from server
		/// time minus four hours, so 03:00 counts as the previous day and the day turns over at
		/// 04:00. With no save file, a fixed default date is used, so the first read ever returns
		/// true.
		/// </summary>
		public static bool m_FirstVisit
		{
			get
			{
				System.DateTime oldDt = new System.DateTime(2000, 1, 1);
				string oldDtFile = CGameDefine.SAVE_DATA_DIRECTORY + "/FirstVisit.savedata";
				if (CFile.IsExist(CFile.EAccessType.Persisten, oldDtFile))
				{
					oldDt = CTime.GetDate(CFile.Load(CFile.EAccessType.Persisten, oldDtFile, false), oldDt);
				}
				System.DateTime now = Galvarex.Network.CNetworkRequest.serverTime;
				now -= new System.TimeSpan(4, 0, 0);
				if (now.Date != oldDt.Date)
				{
					CFile.Save(CFile.EAccessType.Persisten, oldDtFile, CTime.GetDateString(now.Date), false, true);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Most static wrappers forward to m_Instance and do nothing when no home instance exists.
		/// The menu opens over the player canvas.
		/// </summary>
		public static void MenuOpen()
		{
			m_Instance?.m_Menu.Open(m_Instance.m_PlayerCanvasTrans.gameObject);
		}

		public static void MenuClose(bool i_bInstantly)
		{
			m_Instance?.m_Menu.Close(i_bInstantly);
		}

		/// <summary>
		/// Returns false when no home instance exists, so callers outside the home scene get a safe
		/// answer.
		/// </summary>
		public static bool IsMenuOpen()
		{
			if (!m_Instance)
			{
				return false;
			}
			return m_Instance.m_Menu.IsOpen();
		}

		public static void SubMenuClose(bool i_bInstantly)
		{
			m_Instance?.m_SubMenu?.Close(i_bInstantly);
		}

		public static bool IsSubMenuOpen()
		{
			if (!m_Instance)
			{
				return false;
			}
			return m_Instance.m_SubMenu.IsOpen();
		}

		/// <summary>
		/// Opens the quest sub menu as if the quest footer button had been pressed, passing that
		/// button so it can be switched.
		/// </summary>
		public static void OpenQuestMenu()
		{
			m_Instance?.m_SubMenu.Open(CHomeSubMenu.EType.Quest, m_Instance.m_BtnCtr.GetButton("FooterQuestBtnKey"));
		}

		/// <summary>
		/// Returns null before the sub menu exists, which is the case until the QuestDropInfo step
		/// of Update builds it.
		/// </summary>
		public static CHomeQuestSelect GetQuestSelect()
		{
			if (m_Instance && m_Instance.m_SubMenu != null)
			{
				return m_Instance.m_SubMenu.m_QuestSelect;
			}
			return null;
		}

		public static Transform GetMenuBtnTrans()
		{
			if (!m_Instance)
			{
				return null;
			}
			return m_Instance.m_MenuBtnTrans;
		}

		/// <summary>
		/// Switches to the Home scene mode and records how it was entered for the new scene's
		/// Start. The black fade with zero duration covers the screen at once while the scene
		/// loads.
		/// </summary>
		public static void SceneSetting(TransType i_TransType)
		{
			CScene.SetMode("Home");
			m_TransType = i_TransType;
			CFade.FadeOut(Color.black, 0f);
		}

		/// <summary>
		/// Prepares and confirms a battle. Taps are blocked first. It sends the quest start and
		/// player requests, builds the seven battle units from the current or fixed party, merges
		/// combination skills from the "cs" part of the quest start response, saves continue data,
		/// resolves voice conditions, sends the quest confirm and then starts the battle. After
		/// each network step an error or mode change clears the status, unblocks taps and ends the
		/// coroutine. Nothing rolls back what was already written.
		/// </summary>
		public static IEnumerator SetBattleSceneData(int i_SupportIndex, bool i_bFixedParty, bool i_bSupportSkillLv1, bool i_bTutorial = false, bool i_bNotAdv = false)
		{
			CBtnTapNg.Set(true);
			CPartyData cPartyData = null;
			int partyNo;
			// With a fixed party the party number is sent as -1, and the units come from
			// CFixedParty instead of the player's party.
			if (!i_bFixedParty)
			{
				partyNo = CGameWork.m_PartyNo;
				cPartyData = CGameWork.m_PartyData[partyNo];
			}
			else
			{
				partyNo = -1;
			}
			// Every request is bracketed by waits: first for any earlier request to finish, then
			// for this one, before its status is read.
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiQuestStart(partyNo, i_SupportIndex);
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			if (Galvarex.Network.CNetworkRequest.isStatusError || Galvarex.Network.CNetworkRequest.isModeChange)
			{
				Galvarex.Network.CNetworkRequest.StatusClear();
				CBtnTapNg.Set(i_On: false);
				yield break;
			}
			// Once the quest has started, party changes in an open preparation screen are locked.
			if (CScene.IsExist("HomePreparation") && CHomePartySetting.m_Instance != null)
			{
				CHomePartySetting.m_Instance.m_bReferenceChangeNg = true;
			}
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiPlayerGets(i_bDrawConnect: true);
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			if (Galvarex.Network.CNetworkRequest.isStatusError || Galvarex.Network.CNetworkRequest.isModeChange)
			{
				Galvarex.Network.CNetworkRequest.StatusClear();
				CBtnTapNg.Set(i_On: false);
				yield break;
			}
			// Combination skill IDs per unit slot from the quest start response, indexed by the
			// same slot number as the units.
			JsonNode jsonNode = CGameWork.m_BattleData.m_ResQuestStart["cs"];
			// Default support index 6, the last slot. It is kept when no guest support slot is
			// found in the loop.
			CGameWork.m_BattleData.m_SupportIndex = 6;
			// Builds seven units in slot order. A guest slot takes its character and fragment from
			// the support guest lists, or the dedicated BontaKun parameter when its ID matches.
			// That slot also becomes m_SupportIndex, so if several slots are guests the last one
			// wins.
			for (int i = 0; i < 7; i++)
			{
				CGameWork.m_BattleData.m_Units[i] = new CBattleData.CUnit();
				if (!i_bFixedParty)
				{
					string chrPossID = cPartyData.m_Formation[i].m_ChrPossID;
					string frgPossID = cPartyData.m_Formation[i].m_FrgPossID;
					if (CGameWork.m_PartyData[partyNo].m_Formation[i].IsGuestSupport())
					{
						CGameWork.m_BattleData.m_Units[i].m_bGuest = true;
						CGameWork.m_BattleData.m_Units[i].m_bSkillLv1 = i_bSupportSkillLv1;
						if (chrPossID == CGameWork.m_BontaKunParam.m_PossessionID)
						{
							CGameWork.m_BattleData.m_Units[i].m_Character = CGameWork.m_BontaKunParam;
						}
						else
						{
							CGameWork.m_BattleData.m_Units[i].m_Character = CSupportGuestUsers.GetCharaParam_ByPossID(chrPossID);
						}
						CGameWork.m_BattleData.m_Units[i].m_Fragment = CSupportGuestUsers.GetFragParam_ByPossID(frgPossID);
						CGameWork.m_BattleData.m_SupportIndex = i;
					}
					else
					{
						CGameWork.m_BattleData.m_Units[i].m_bGuest = false;
						CGameWork.m_BattleData.m_Units[i].m_bSkillLv1 = false;
						CGameWork.m_BattleData.m_Units[i].m_Character = CCharacters.Get_ByPossID(chrPossID);
						CGameWork.m_BattleData.m_Units[i].m_Fragment = CFragments.Get_ByPossID(frgPossID);
						// An own slot whose character can't be found falls back to the battle's
						// Bonta character, without a fragment, when one is set.
						if (CGameWork.m_BattleData.m_Units[i].m_Character == null && CGameWork.m_BattleData.m_Bonta != null)
						{
							CGameWork.m_BattleData.m_Units[i].m_Character = CGameWork.m_BattleData.m_Bonta;
							CGameWork.m_BattleData.m_Units[i].m_Fragment = null;
						}
					}
					CGameWork.m_BattleData.m_Units[i].m_FixBattleFrameType = "";
				}
				else
				{
					CGameWork.m_BattleData.m_Units[i].m_bGuest = false;
					CGameWork.m_BattleData.m_Units[i].m_bSkillLv1 = false;
					CGameWork.m_BattleData.m_Units[i].m_Character = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Character;
					CGameWork.m_BattleData.m_Units[i].m_Fragment = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Fragment;
					CGameWork.m_BattleData.m_Units[i].m_FixBattleFrameType = CFixedParty.m_Info.m_Formation[i].m_FrameType;
					// A fixed slot with the CNBS frame type is left empty on purpose, character
					// and fragment both null, while keeping its frame type.
					if (CFixedParty.m_Info.m_Formation[i].m_FrameType == DQuestDefine.FIX_FRAME_CNBS_FRAME)
					{
						CGameWork.m_BattleData.m_Units[i].m_Character = null;
						CGameWork.m_BattleData.m_Units[i].m_Fragment = null;
					}
					else if (CGameWork.m_BattleData.m_Units[i].m_Character == null && CGameWork.m_BattleData.m_Bonta != null)
					{
						CGameWork.m_BattleData.m_Units[i].m_Character = CGameWork.m_BattleData.m_Bonta;
						CGameWork.m_BattleData.m_Units[i].m_Fragment = null;
					}
				}
				// Merges server skill IDs into the character's combination skill. With no skill
				// object yet, one is built from the node. Otherwise existing IDs are kept in order
				// and new ones are added, skipping empty and duplicate values. Example: existing
				// [a, b] and server [b, "", c] give [a, b, c].
				if (jsonNode != null && jsonNode.Count > 0 && jsonNode[i].Count > 0)
				{
					if (CGameWork.m_BattleData.m_Units[i].m_Character.m_CSkill == null)
					{
						CGameWork.m_BattleData.m_Units[i].m_Character.m_CSkill = new CCharacters.CParameter.CCombinationSkill(jsonNode[i]);
					}
					else
					{
						List<string> list = new List<string>();
						if (CGameWork.m_BattleData.m_Units[i].m_Character.m_CSkill.m_strSkillID != null)
						{
							list.AddRange(CGameWork.m_BattleData.m_Units[i].m_Character.m_CSkill.m_strSkillID);
						}
						foreach (var item in jsonNode[i].Select((Value, Index) => new
						{
							Value,
							Index
						}))
						{
							string @string = item.Value.GetString();
							if (!string.IsNullOrEmpty(@string) && !list.Contains(@string))
							{
								list.Add(@string);
							}
						}
						CGameWork.m_BattleData.m_Units[i].m_Character.m_CSkill.m_strSkillID = list.ToArray();
					}
				}
			}
			// The hero fragment comes from the same source as the units, the player's party or the
			// fixed party.
			if (!i_bFixedParty)
			{
				CGameWork.m_BattleData.m_HeroFragmentPossID = cPartyData.m_HeroFragmentID;
			}
			else
			{
				CGameWork.m_BattleData.m_HeroFragmentPossID = CFixedParty.m_Info.m_HeroFragmentID;
			}
			// Continue data is saved with the quest start response before the condition requests,
			// so an interrupted session can resume the battle.
			GoBattleContinueData(i_bJson: true);
			yield return GetCondiitonCharacter4Battle();
			if (Galvarex.Network.CNetworkRequest.isStatusError || Galvarex.Network.CNetworkRequest.isModeChange)
			{
				Galvarex.Network.CNetworkRequest.StatusClear();
				CBtnTapNg.Set(i_On: false);
				yield break;
			}
			// Progress flags are saved after each step succeeds: first the voice conditions, then
			// the quest confirm.
			CGameWork.m_SaveData.m_bConditionCharacter = true;
			CGameWork.SaveContinueData();
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiQuestSure();
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			if (Galvarex.Network.CNetworkRequest.isStatusError || Galvarex.Network.CNetworkRequest.isModeChange)
			{
				Galvarex.Network.CNetworkRequest.StatusClear();
				CBtnTapNg.Set(i_On: false);
				yield break;
			}
			CGameWork.m_SaveData.m_bQuestSure = true;
			CGameWork.SaveContinueData();
			// The tutorial path enters the battle scene directly, and the normal path hands over
			// to home mode BattleStart.
			if (i_bTutorial)
			{
				GoBattleSceneSetting(i_bNotAdv);
			}
			else
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.BattleStart);
			}
		}

		/// <summary>
		/// Fills each unit's battle start and end voice lists with (id, condition, unlocked)
		/// entries. It first tries to evaluate every condition locally. Only when that isn't
		/// possible does it send one request for all pairs, then look each pair up in the result
		/// list passed to that request. A pair with no match gets the default tuple, null IDs and
		/// false. On a network error it unblocks taps and returns without clearing the status,
		/// which the caller checks and clears.
		/// </summary>
		public static IEnumerator GetCondiitonCharacter4Battle()
		{
			if (GetCondiitonCharacterSimple4Battle())
			{
				yield break;
			}
			List<(string, string, bool)> list = new List<(string, string, bool)>();
			List<(string, string)> list2 = new List<(string, string)>();
			List<(string, string)>[] array = new List<(string, string)>[7];
			List<(string, string)>[] array2 = new List<(string, string)>[7];
			for (int i = 0; i < 7; i++)
			{
				if (CGameWork.m_BattleData.m_Units[i].m_Character != null)
				{
					// The lists are rebuilt here because the local attempt may have left partial
					// entries in them before it returned false.
					CGameWork.m_BattleData.m_Units[i].m_BattleStartVoice = new List<(string, string, bool)>();
					CGameWork.m_BattleData.m_Units[i].m_BattleEndVoice = new List<(string, string, bool)>();
					array[i] = CGameVoice.GetCondReqestList(CGameWork.m_BattleData.m_Units[i].m_Character, CGameVoice.Category.battle_start);
					array2[i] = CGameVoice.GetCondReqestList(CGameWork.m_BattleData.m_Units[i].m_Character, CGameVoice.Category.battle_end);
					list2.AddRange(array[i]);
					list2.AddRange(array2[i]);
				}
			}
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiConditionCharacter(list2, list, i_bDrawConnect: true);
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			if (Galvarex.Network.CNetworkRequest.isStatusError || Galvarex.Network.CNetworkRequest.isModeChange)
			{
				CBtnTapNg.Set(i_On: false);
				yield break;
			}
			for (int j = 0; j < 7; j++)
			{
				if (CGameWork.m_BattleData.m_Units[j].m_Character == null)
				{
					continue;
				}
				foreach (var data in array[j])
				{
					CGameWork.m_BattleData.m_Units[j].m_BattleStartVoice.Add(list.Find((((string, string, bool) x) => x.Item1 == data.Item1 && x.Item2 == data.Item2)));
				}
				foreach (var data2 in array2[j])
				{
					CGameWork.m_BattleData.m_Units[j].m_BattleEndVoice.Add(list.Find((((string, string, bool) x) => x.Item1 == data2.Item1 && x.Item2 == data2.Item2)));
				}
			}
		}

		/// <summary>
		/// Local version of the voice condition check. It returns false, leaving the lists
		/// part-filled, as soon as a condition needs more than one check or holds any clause other
		/// than "Schema.Character EXISTS character_id". Otherwise it adds a clause's points when
		/// the player owns that character, and marks the voice unlocked when the points reach the
		/// total. Example: two clauses worth 1 point each, total 2, one character owned gives 1
		/// &lt; 2, so the voice stays locked.
		/// </summary>
		private static bool GetCondiitonCharacterSimple4Battle()
		{
			List<(string, string, bool)> list = new List<(string, string, bool)>();
			List<(string, string)> list2 = new List<(string, string)>();
			List<(string, string)>[] array = new List<(string, string)>[7];
			List<(string, string)>[] array2 = new List<(string, string)>[7];
			for (int i = 0; i < 7; i++)
			{
				if (CGameWork.m_BattleData.m_Units[i].m_Character != null)
				{
					CGameWork.m_BattleData.m_Units[i].m_BattleStartVoice = new List<(string, string, bool)>();
					CGameWork.m_BattleData.m_Units[i].m_BattleEndVoice = new List<(string, string, bool)>();
					array[i] = CGameVoice.GetCondReqestList(CGameWork.m_BattleData.m_Units[i].m_Character, CGameVoice.Category.battle_start);
					array2[i] = CGameVoice.GetCondReqestList(CGameWork.m_BattleData.m_Units[i].m_Character, CGameVoice.Category.battle_end);
					list2.AddRange(array[i]);
					list2.AddRange(array2[i]);
				}
			}
			for (int j = 0; j < 7; j++)
			{
				if (CGameWork.m_BattleData.m_Units[j].m_Character == null)
				{
					continue;
				}
				foreach (var data in array[j])
				{
					DCharacterReleaseConditionData data2 = DCharacterReleaseCondition.GetData(data.Item2);
					if (data2.m_CheckCounter > 1)
					{
						return false;
					}
					int num = 0;
					DCharacterReleaseConditionData.CCond[] cond = data2.m_Cond;
					for (int k = 0; k < cond.Length; k++)
					{
						DCharacterReleaseConditionData.CCond cond_single = cond[k];
						if (cond_single.m_sType == "Schema.Character" && cond_single.m_sValidate == "EXISTS" && cond_single.m_sArg2 == "character_id")
						{
							if (CCharacters.m_lstParam.Exists((CCharacters.CParameter x) => x.m_strID == cond_single.m_sArg1))
							{
								num += cond_single.m_iPoint;
							}
							continue;
						}
						return false;
					}
					CGameWork.m_BattleData.m_Units[j].m_BattleStartVoice.Add((data.Item1, data.Item2, data2.m_iTotalPoint <= num));
				}
				foreach (var data3 in array2[j])
				{
					DCharacterReleaseConditionData data4 = DCharacterReleaseCondition.GetData(data3.Item2);
					if (data4.m_CheckCounter > 1)
					{
						return false;
					}
					int num2 = 0;
					DCharacterReleaseConditionData.CCond[] cond = data4.m_Cond;
					for (int k = 0; k < cond.Length; k++)
					{
						DCharacterReleaseConditionData.CCond cond_single = cond[k];
						if (cond_single.m_sType == "Schema.Character" && cond_single.m_sValidate == "EXISTS" && cond_single.m_sArg2 == "character_id")
						{
							if (CCharacters.m_lstParam.Exists((CCharacters.CParameter x) => x.m_strID == cond_single.m_sArg1))
							{
								num2 += cond_single.m_iPoint;
							}
							continue;
						}
						return false;
					}
					CGameWork.m_BattleData.m_Units[j].m_BattleEndVoice.Add((data3.Item1, data3.Item2, data4.m_iTotalPoint <= num2));
				}
			}
			return true;
		}

		/// <summary>
		/// Creates continue data positioned at the battle and saves it. With i_bJson set, the quest
		/// start response is stored serialized so it can be restored later.
		/// </summary>
		public static void GoBattleContinueData(bool i_bJson)
		{
			CGameWork.CreateContinueData();
			if (i_bJson)
			{
				CGameWork.m_SaveData.m_ResponseQuestStart = CGameWork.m_BattleData.m_ResQuestStart.Serialize();
			}
			CGameWork.SetHeaderType(CContinueData.ContinuePosition.Battle);
			CGameWork.SaveContinueData();
		}

		/// <summary>
		/// Skipping the adventure goes straight to the Battle scene. Otherwise the battle start
		/// adventure is tried, and Battle is set directly when it reports that it didn't start.
		/// Either way taps are unblocked.
		/// </summary>
		public static void GoBattleSceneSetting(bool i_bNotAdv)
		{
			if (i_bNotAdv)
			{
				CScene.SetMode("Battle");
			}
			else
			{
				if (!Galvarex.Adv.CPlayCallAdv.BattleStart(CGameWork.m_BattleData.m_BtlID))
				{
					CScene.SetMode("Battle");
				}
			}
			CBtnTapNg.Set(i_On: false);
		}

		public static void UpdateSideMenuBadge()
		{
			m_Instance?.SetSideMenuAccIcon();
		}

		/// <summary>
		/// Keeps one instance. A second one destroys only this component, not its game object, and
		/// leaves m_Instance alone.
		/// </summary>
		private void Awake()
		{
			if (m_Instance != null)
			{
				Destroy(this);
			}
			else
			{
				m_Instance = this;
			}
		}

		/// <summary>
		/// Clears m_Instance only when this is the live instance, so destroying a duplicate doesn't
		/// disconnect the real one.
		/// </summary>
		private new void OnDestroy()
		{
			base.OnDestroy();
			if (m_Instance == this)
			{
				m_Instance = null;
			}
		}

		/// <summary>
		/// Loads the home UI and starts the request chain. Order matters. Prefabs are loaded before
		/// the button setup methods look up their children, StartPlayerData runs before
		/// SetPlayerBtn, the controller is initialized before buttons are added, and the menu is
		/// built after its canvases exist. The first request depends on the tutorial state. After
		/// the character enhancement tutorial, the login bonus is requested and mission
		/// notifications are paused. Before it, the chain starts at the player request.
		/// </summary>
		private IEnumerator Start()
		{
			m_iHasLoginBonus = 0;
			m_bStartCoroutineEnd = false;
			CCanvasOrder.SetPriority(m_BgCanvasTrans, CCanvasOrder.EPriority.Title_Main);
			_ResetDrawPriority();
			// An already open loading screen only has its text reset. Otherwise the tips follow
			// the transition: quest clear after a battle win, quest fail after a loss, and login
			// for every other case.
			if (!CNowLoading.IsOpen())
			{
				if (m_TransType == TransType.Battle)
				{
					CNowLoading.OpenNormal(DGeneralTips.Timing.qst_clear);
				}
				else if (m_TransType == TransType.BattleLose)
				{
					CNowLoading.OpenNormal(DGeneralTips.Timing.qst_fail);
				}
				else
				{
					CNowLoading.OpenNormal(DGeneralTips.Timing.login);
				}
			}
			else
			{
				CNowLoading.SetTextLoading();
			}
			Transform trans_form = m_BgCanvasTrans.Find("Illust");
			// After the download tutorial is cleared, the adventure bundles are opened and the
			// background map is shown.
			if (CGameWork.IsTutorialClear("tutorial_dl_start"))
			{
				CheckOpenAssetBundle("adv_script.arc");
				CheckOpenAssetBundle("adv_tutorial.arc");
				CheckOpenAssetBundle("adv_chara.arc");
				CHomeBgMap.Open("mbg_015_03", new Vector3(5f, 0f, 0f));
			}
			yield return CNowLoading.SetProgressCoroutine(0.1f);
			CharaInitialize(trans_form);
			yield return CNowLoading.SetProgressCoroutine(0.2f);
			m_MenuBtnTrans = CResource.LoadPrefabTrans("Btn_Menu.prefab", "Btn_Menu", m_MenuBtnSafeArea, UtDefine.EAssetBundleType.UI_Common);
			m_GlobalTrans = CResource.LoadPrefabTrans("GlobalMenu_new.prefab", "GlobalMenu_new", m_FooterSafeArea, UtDefine.EAssetBundleType.UI_Home);
			m_NotifIconTrans = CResource.LoadPrefabTrans("Icon_Notification.prefab", "Icon_Notification", m_NoticeBtnSafeArea, UtDefine.EAssetBundleType.UI_Home);
			yield return CNowLoading.SetProgressCoroutine(0.1f);
			StartPlayerData();
			m_BtnCtr.Initialize(m_FooterCanvasTrans.GetComponent<RectTransform>());
			SetFooterBtn();
			SetSideMenuBtn();
			SetPlayerBtn();
			m_BtnCtr.AddButton("MenuBtnKey", m_MenuBtnTrans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);
			m_BtnCtr.AddButton("BackPanelBtnKey", m_BgBackFilterBtn, _PushButton);
			SetCharacterBtn();
			m_Menu = new CHomeMenu(this, m_MenuCanvasTrans, m_MenuSafeArea, m_PlayerCanvasTrans, m_FooterCanvasTrans, m_MenuBtnCanvasTrans, m_SubMenuCanvasTrans, m_NoticeBtnCanvasTrans, m_MenuBackBtnCanvasTrans, m_MenuBackBtnSafeArea);
			yield return CNowLoading.SetProgressCoroutine(0.2f);
			SetFooterAccIcon(EFooterType._Max);
			SetSideMenuAccIcon();
			CQuestForcus.Load();
			yield return CNowLoading.SetProgressCoroutine(0.3f);
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			if (CGameWork.IsTutorialClear("tutorial_character_enhancement"))
			{
				Galvarex.Network.CNetworkRequest.ReqApiLoginbonusGet(i_bDrawConnect: false);
				m_Seq = ESeq.LoginBonus;
				CMissionNotifyManager.Inactive();
			}
			else
			{
				Galvarex.Network.CNetworkRequest.ReqApiPlayerGets(i_bDrawConnect: false);
				m_Seq = ESeq.PlayerGet;
			}
			yield return CNowLoading.SetProgressCoroutine(0.4f);
			// Update only starts processing from here on.
			m_bStartCoroutineEnd = true;
		}

		private void Update()
		{
			if (!m_bStartCoroutineEnd)
			{
				return;
			}
			// While the home character voice is being prepared, taps are blocked one frame at a
			// time.
			if (CGameVoice.GetStatus(m_CharaVoiceHandle) == CGameVoicePlayer.Status.Preparation)
			{
				CBtnTapNg.SetOneFrame();
			}
			PlayerDataDraw();
			UpdateCharaImage();
			UpdateFooterIcon();
			CheckMultiTouch();
			// The background filter button stays active exactly while the sub menu is open, so a
			// tap outside the sub menu reaches BackPanelBtnKey and closes it.
			if (m_SubMenu != null)
			{
				if (m_SubMenu.IsOpen())
				{
					if (!m_BgBackFilterBtn.activeSelf)
					{
						m_BgBackFilterBtn.SetActive(value: true);
					}
				}
				else if (m_BgBackFilterBtn.activeSelf)
				{
					m_BgBackFilterBtn.SetActive(value: false);
				}
			}
			switch (m_Seq)
			{
			// LoginBonus sends no request of its own. It waits for the login bonus request, and
			// CheckEventRemove then sends the player request once the network is idle.
			case ESeq.LoginBonus:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					m_Seq = ESeq.CheckEventRemove;
					CNowLoading.SetProgress(0.45f);
				}
				break;
			case ESeq.CheckEventRemove:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiPlayerGets(i_bDrawConnect: false);
					m_Seq = ESeq.PlayerGet;
					CNowLoading.SetProgress(0.5f);
				}
				break;
			case ESeq.PlayerGet:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiPartyGets();
					m_Seq = ESeq.PartyGet;
					CNowLoading.SetProgress(0.6f);
				}
				break;
			case ESeq.PartyGet:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiCampaign();
					m_Seq = ESeq.CampaignGet;
					CNowLoading.SetProgress(0.7f);
				}
				break;
			case ESeq.CampaignGet:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiSearchList();
					m_Seq = ESeq.SearchListGet;
					CNowLoading.SetProgress(0.8f);
				}
				break;
			case ESeq.SearchListGet:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiQuestList(true, false);
					m_Seq = ESeq.QuestListGet;
					CNowLoading.SetProgress(0.85f);
				}
				break;
			case ESeq.QuestListGet:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					Galvarex.Network.CNetworkRequest.ReqApiQuestDrop();
					m_Seq = ESeq.QuestDropInfo;
					CNowLoading.SetProgress(0.9f);
				}
				break;
			// Last request finished. The sub menu is built here, so anything that needs m_SubMenu
			// works only from this point. A pending login bonus takes priority over every
			// transition type. A network-error return opens the present box. Returning from a
			// battle goes to the top when there is no world ID, the ignore flag is set or the
			// gacha tutorial is pending. It goes to the world when that world is still listed, and
			// otherwise shows the world end dialog.
			case ESeq.QuestDropInfo:
				if (!Galvarex.Network.CNetworkRequest.isStatusConnecting)
				{
					bool flag = false;
					m_SubMenu = new CHomeSubMenu(this, m_BtnCtr, m_SubMenuSafeArea);
					if (Galvarex.Title.CLoginBonus.HasLoginBonus())
					{
						CHomeMode.Initialize(CHomeMode.EMode.LoginBonus, null);
						CSound.StopBGM(0);
						m_iHasLoginBonus = 5;
					}
					else if (m_TransType == TransType.NetworkErroToPresent)
					{
						CHomeMode.Initialize(CHomeMode.EMode.PresentBox, CPresentBox.WaitNetworkRequest);
						CSound.PlayBGM(0, 3);
					}
					else
					{
						CMissionNotifyManager.Active();
						if (m_TransType == TransType.Battle || m_TransType == TransType.BattleLose || m_TransType == TransType.BattleRetry)
						{
							if (string.IsNullOrEmpty(CGameWork.m_BattleData.m_WorldID) || CGameWork.m_BattleData.m_Ignore != 0 || CheckGachaTutorial())
							{
								CHomeTop.SceneSettingInit(m_TransType == TransType.BattleRetry);
							}
							else if (CQuestList.GetType(CQuestList.Category.World, CGameWork.m_BattleData.m_WorldID) != CQuestList.Type.None)
							{
								CHomeWorld.SceneSettingInit(m_TransType == TransType.BattleRetry, false);
							}
							else
							{
								flag = true;
							}
						}
						else if (m_TransType == TransType.Title_World)
						{
							CHomeWorld.SceneSettingInit(false, true);
						}
						else
						{
							CHomeTop.SceneSettingInit(m_TransType == TransType.BattleRetry);
						}
					}
					CNowLoading.SetProgress(1f);
					if (flag)
					{
						m_Dialog = new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0027_01"), DSystemMessage.GetMessage("M0027_02"));
						m_Seq = ESeq.WorldEndDialog;
					}
					else
					{
						m_Seq = ESeq.NotifyEventRemove;
					}
				}
				break;
			// Waits until the dialog is gone or a button was chosen (m_SelectBtn no longer -1),
			// then falls back to the top screen.
			case ESeq.WorldEndDialog:
				CNowLoading.Close();
				if (m_Dialog == null || m_Dialog.m_SelectBtn != -1)
				{
					CHomeTop.SceneSettingInit(false);
					m_Seq = ESeq.NotifyEventRemove;
				}
				break;
			// Buttons and menus already run here. The step stays put while a login bonus is
			// pending; otherwise it moves to Main and opens the event removal notice when a
			// character is to be removed.
			case ESeq.NotifyEventRemove:
				{
					CNowLoading.Close();
					m_BtnCtr.Update();
					m_Menu.Update();
					m_SubMenu?.Update();
					if (m_iHasLoginBonus > 0)
					{
						if (!CScene.IsExist("LoginBonus") && !CMissionNotifyManager.IsActive())
						{
							m_iHasLoginBonus = 0;
						}
					}
					else
					{
						m_Seq = ESeq.Main;
						if (CEventRemoveNotification.HasRemoveCharacter())
						{
							CEventRemoveNotification.Open();
						}
					}
					break;
				}
			// Steady state: buttons, menu, background map and sub menu are updated every frame.
			case ESeq.Main:
				{
					CNowLoading.Close();
					m_BtnCtr.Update();
					m_Menu.Update();
					CHomeBgMap.Updatet();
					m_SubMenu?.Update();
					break;
				}
			}
		}

		/// <summary>
		/// Re-applies the instant black fade over three frames, then sets the Information mode with
		/// argument 4.
		/// </summary>
		private IEnumerator OpenInformation()
		{
			for (int i = 0; i < 3; i++)
			{
				CFade.FadeOut(Color.black, 0f);
				yield return null;
			}
			CHomeMode.SetNextMode(CHomeMode.EMode.Information, 4);
		}

		private void Final(string i_NextSecne)
		{
			CHomeMode.Final();
			CScene.SetMode(i_NextSecne);
		}

		/// <summary>
		/// Multi-touch is on while the illustration task scene is present or the world map camera
		/// can be handled. It is switched only when the wanted state differs from the current one.
		/// </summary>
		private void CheckMultiTouch()
		{
			bool num = CScene.IsExist("HomeIllustTask");
			bool flag = false;
			if (CHomeMode.GetNowMode() == CHomeMode.EMode.WorldMap && CHomeWorld.CameraProcessOK())
			{
				flag = true;
			}
			if ((num || flag) && !CInput.IsMultiTouchEnable())
			{
				CInput.SetMultiTouch(i_bSw: true);
			}
			if (!num && !flag && CInput.IsMultiTouchEnable())
			{
				CInput.SetMultiTouch(i_bSw: false);
			}
		}

		public static void BgmPlay(CHomeMode.EMode i_Mode, CHomeMode.ModeTransType i_TransType)
		{
			m_Instance?._BgmPlay(i_Mode, i_TransType);
		}

		/// <summary>
		/// The login bonus mode silences BGM. The world map plays its own BGM. Everything else
		/// plays the same BGM the QuestDropInfo step starts for the present box.
		/// </summary>
		private void _BgmPlay(CHomeMode.EMode i_Mode, CHomeMode.ModeTransType i_TransType)
		{
			if (i_Mode == CHomeMode.EMode.LoginBonus)
			{
				CSound.StopBGM(0);
			}
			else if (CScene.IsExist("HomeWorldMap"))
			{
				CHomeWorld.PlayBgm();
			}
			else
			{
				CSound.PlayBGM(0, 3);
			}
		}

		public static IEnumerator ReLoadSubMenu()
		{
			yield return m_Instance?._ReLoadSubMenu();
		}

		/// <summary>
		/// Rebuilds the sub menu. Its buttons are removed first and a frame passes before its
		/// windows are destroyed, then another frame passes before a new sub menu is built on the
		/// same controller. Callers get a fresh sub menu once the coroutine ends.
		/// </summary>
		private IEnumerator _ReLoadSubMenu()
		{
			if (m_SubMenu != null)
			{
				m_SubMenu.m_BtnCtr.DelButtonAll();
				yield return null;
				CGameObjCtr.Destory(m_SubMenu.m_SubMenuWindowTrans.gameObject);
				CGameObjCtr.Destory(m_SubMenu.m_WindowQuestTrans.gameObject);
				m_SubMenu = null;
				yield return null;
			}
			m_SubMenu = new CHomeSubMenu(this, m_BtnCtr, m_SubMenuSafeArea);
		}

		public static void SetCanvasActive(int i_ActiveFlg)
		{
			m_Instance?._SetCanvasActive(i_ActiveFlg);
		}

		/// <summary>
		/// Each bit of i_ActiveFlg shows its canvas and a clear bit hides it, so every call sets
		/// all six canvases. Example: CANVAS_BG | CANVAS_FOOTER = 5 shows the background and footer
		/// and hides the player, menu, menu button and notice button canvases.
		/// </summary>
		private void _SetCanvasActive(int i_ActiveFlg)
		{
			if ((i_ActiveFlg & 1) != 0)
			{
				m_BgCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_BgCanvasTrans.gameObject.SetActive(value: false);
			}
			if ((i_ActiveFlg & 2) != 0)
			{
				m_PlayerCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_PlayerCanvasTrans.gameObject.SetActive(value: false);
			}
			if ((i_ActiveFlg & 4) != 0)
			{
				m_FooterCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_FooterCanvasTrans.gameObject.SetActive(value: false);
			}
			if ((i_ActiveFlg & 8) != 0)
			{
				m_MenuCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_MenuCanvasTrans.gameObject.SetActive(value: false);
			}
			if ((i_ActiveFlg & 0x10) != 0)
			{
				m_MenuBtnCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_MenuBtnCanvasTrans.gameObject.SetActive(value: false);
			}
			if ((i_ActiveFlg & 0x20) != 0)
			{
				m_NoticeBtnCanvasTrans.gameObject.SetActive(value: true);
			}
			else
			{
				m_NoticeBtnCanvasTrans.gameObject.SetActive(value: false);
			}
		}

		public static void ResetDrawPriority()
		{
			m_Instance?._ResetDrawPriority();
		}

		/// <summary>
		/// Restores the default sort priority of each home canvas. The notice button canvas shares
		/// the menu button priority.
		/// </summary>
		private void _ResetDrawPriority()
		{
			CCanvasOrder.SetPriority(m_PlayerCanvasTrans, CCanvasOrder.EPriority.Home_Player);
			CCanvasOrder.SetPriority(m_FooterCanvasTrans, CCanvasOrder.EPriority.Home_Footer);
			CCanvasOrder.SetPriority(m_MenuCanvasTrans, CCanvasOrder.EPriority.Home_Menu_Base);
			CCanvasOrder.SetPriority(m_MenuBtnCanvasTrans, CCanvasOrder.EPriority.Home_MenuBtn);
			CCanvasOrder.SetPriority(m_SubMenuCanvasTrans, CCanvasOrder.EPriority.Home_SubMenu);
			CCanvasOrder.SetPriority(m_NoticeBtnCanvasTrans, CCanvasOrder.EPriority.Home_MenuBtn);
			CCanvasOrder.SetPriority(m_MenuBackBtnCanvasTrans, CCanvasOrder.EPriority.Home_Menu_BackBtn);
		}

		public static void SetMenuBtnPosition(Vector2 i_Position)
		{
			m_Instance?._SetMenuBtnPosition(i_Position);
		}

		private void _SetMenuBtnPosition(Vector2 i_Position)
		{
			m_MenuBtnTrans.GetComponent<RectTransform>().anchoredPosition = i_Position;
		}

		public static void ResetMenuBtnPosition()
		{
			m_Instance?._ResetMenuBtnPosition();
		}

		/// <summary>
		/// Vector2.zero puts the menu button back on its anchor.
		/// </summary>
		private void _ResetMenuBtnPosition()
		{
			_SetMenuBtnPosition(Vector2.zero);
		}

		public static void MenuBtnSwitchOff()
		{
			m_Instance?._MenuBtnSwitchOff();
		}

		private void _MenuBtnSwitchOff()
		{
			m_BtnCtr.GetButton("MenuBtnKey").SetSwitch(i_bOn: false);
		}

		/// <summary>
		/// Handles the menu and back panel buttons. A tap on the back panel closes the sub menu. A
		/// tap on the menu button closes an open menu. Otherwise, when a party, preparation or
		/// support set scene is open, that scene's ErrorDialog decides. OK opens the menu, Error
		/// switches the button off again with an error sound, and any other result leaves both
		/// unchanged. With none of those scenes open the menu opens at once.
		/// </summary>
		private void _PushButton(CButton i_Btn)
		{
			string key = i_Btn.m_Key;
			if (!(key == "MenuBtnKey"))
			{
				if (key == "BackPanelBtnKey")
				{
					m_SubMenu?.Close(false);
					CSound.PlaySE(10001);
				}
				return;
			}
			if (m_Menu.IsOpen())
			{
				m_Menu.Close(false);
				CSound.PlaySE(10001);
				return;
			}
			bool isTrue = false;
			bool isTrue2 = false;
			if (CScene.IsExist("HomeParty"))
			{
				switch (CHomeParty.ErrorDialog(true))
				{
				case CHomeParty.ErrorResult.Error:
					isTrue2 = true;
					break;
				case CHomeParty.ErrorResult.OK:
					isTrue = true;
					break;
				}
			}
			else if (CScene.IsExist("HomePreparation"))
			{
				switch (CHomePreparation.ErrorDialog(true))
				{
				case CHomePreparation.ErrorResult.Error:
					isTrue2 = true;
					break;
				case CHomePreparation.ErrorResult.OK:
					isTrue = true;
					break;
				}
			}
			else if (CScene.IsExist("HomeSupportSet"))
			{
				switch (CHomeSupportSet.ErrorDialog(true))
				{
				case CHomeSupportSet.ErrorResult.Error:
					isTrue2 = true;
					break;
				case CHomeSupportSet.ErrorResult.OK:
					isTrue = true;
					break;
				}
			}
			else
			{
				isTrue = true;
			}
			if (isTrue)
			{
				m_Menu.Open(m_PlayerCanvasTrans.gameObject);
				CSound.PlaySE(10004);
			}
			else if (isTrue2)
			{
				i_Btn.SetSwitch(i_bOn: false);
				CSound.PlaySE(10003);
			}
		}

		private const string CharacterBtnKey = "CharacterBtnKey";

		private Transform m_CharaTrans;

		private Image m_CharaImg;

		private bool m_canPlay = true;

		/// <summary>
		/// Loads the bust-up prefab under the illustration node. When the screen needs a vertical
		/// mask, the character is moved up by the mask height in canvas units, rounded down: 37.6
		/// becomes 37.
		/// </summary>
		private void CharaInitialize(Transform i_IllustTransform)
		{
			InitFavoriteCharacter();
			m_CharaTrans = CResource.LoadPrefabTrans("Character_bustup.prefab", "Character_bustup", i_IllustTransform, UtDefine.EAssetBundleType.UI_Home);
			m_CharaImg = m_CharaTrans.Find("Character_image").GetComponent<Image>();
			if (CSafeArea.IsNeedMaskVartical(out var _, out var outer))
			{
				float f = CSafeArea.ScreenSpaceToCanvasSpaceV(outer.height);
				RectTransform rectTransform = m_CharaTrans as RectTransform;
				Vector3 anchoredPosition3D = rectTransform.anchoredPosition3D;
				anchoredPosition3D.y += Mathf.Floor(f);
				rectTransform.anchoredPosition3D = anchoredPosition3D;
			}
			_SetCharaImage();
		}

		/// <summary>
		/// The image gets a Button with no transition so it can receive taps without a visual
		/// change, then is registered under CharacterBtnKey.
		/// </summary>
		private void SetCharacterBtn()
		{
			Button button = m_CharaImg.gameObject.AddComponent<Button>();
			button.transition = Selectable.Transition.None;
			m_BtnCtr.AddButton("CharacterBtnKey", m_CharaImg.gameObject, _PushButtonChara);
		}

		private void InitFavoriteCharacter()
		{
			InitFavoriteCharacter(CGameWork.m_OptionData.m_GraphicCharacterPossID);
		}

		/// <summary>
		/// Resolves the favourite character with fallbacks: the given possession ID, then the
		/// character "frb_ende_001", then the first owned character. When a fallback is used, its
		/// ID is written back to the options. With no characters at all it returns null and leaves
		/// the option unchanged.
		/// </summary>
		private CCharacters.CParameter InitFavoriteCharacter(string i_PossID)
		{
			CCharacters.CParameter cParameter = CCharacters.Get_ByPossID(i_PossID);
			if (cParameter == null)
			{
				cParameter = CCharacters.Get("frb_ende_001");
				if (cParameter == null && CCharacters.m_lstParam.Count > 0)
				{
					cParameter = CCharacters.m_lstParam[0];
				}
				if (cParameter != null)
				{
					CGameWork.m_OptionData.m_GraphicCharacterPossID = cParameter.m_PossessionID;
				}
			}
			return cParameter;
		}

		public static string GetHomeCharacterPossID()
		{
			if (!(m_Instance == null))
			{
				return m_Instance._GetHomeCharacterPossID();
			}
			return "";
		}

		/// <summary>
		/// The random pick wins only while random mode is on and a pick exists; otherwise the
		/// favourite from the options is used. The image, talk and request methods below resolve
		/// the character the same way.
		/// </summary>
		private string _GetHomeCharacterPossID()
		{
			string result = "";
			if (CGameWork.m_OptionData.m_bGraphicCharaRand && !string.IsNullOrEmpty(m_RandomCharaPossID))
			{
				result = m_RandomCharaPossID;
			}
			else
			{
				result = CGameWork.m_OptionData.m_GraphicCharacterPossID;
			}
			return result;
		}

		public static void SetRandomChara()
		{
			m_Instance?._SetRandomChara();
		}

		/// <summary>
		/// Picks one character at random from the current party's seven slots. Empty and unknown
		/// slots are skipped and duplicate possession IDs count once. Example: three distinct
		/// characters give count 3, so Rand() % 3 selects index 0, 1 or 2. An empty party leaves
		/// the previous pick.
		/// </summary>
		private void _SetRandomChara()
		{
			if (!CGameWork.m_OptionData.m_bGraphicCharaRand)
			{
				return;
			}
			List<CCharacters.CParameter> list = new List<CCharacters.CParameter>();
			CPartyData cPartyData = CGameWork.m_PartyData[CGameWork.m_PartyNo];
			for (int i = 0; i < 7; i++)
			{
				CPartyData.CFormation cFormation = cPartyData.m_Formation[i];
				CCharacters.CParameter cParameter = CCharacters.Get_ByPossID(cFormation.m_ChrPossID);
				if (cParameter != null && list.Find((CCharacters.CParameter a) => a.m_PossessionID == cParameter.m_PossessionID) == null)
				{
					list.Add(cParameter);
				}
			}
			int count = list.Count;
			if (count != 0)
			{
				int index = (int)(CGameManager.m_SysRand.Rand() % count);
				m_RandomCharaPossID = list[index].m_PossessionID;
			}
		}

		public static void SetCharaImage(int i_BustNo = 1)
		{
			m_Instance?._SetCharaImage(i_BustNo);
		}

		/// <summary>
		/// Loads the bust thumbnail of the resolved character and records its ID and thumbnail
		/// number for UpdateCharaImage. Only the favourite path repairs a missing character through
		/// InitFavoriteCharacter; a random pick that can't be found draws nothing.
		/// </summary>
		private void _SetCharaImage(int i_BustNo = 1)
		{
			string text;
			CCharacters.CParameter cParameter;
			if (CGameWork.m_OptionData.m_bGraphicCharaRand && !string.IsNullOrEmpty(m_RandomCharaPossID))
			{
				text = m_RandomCharaPossID;
				cParameter = CCharacters.Get_ByPossID(text);
			}
			else
			{
				text = CGameWork.m_OptionData.m_GraphicCharacterPossID;
				cParameter = CCharacters.Get_ByPossID(text);
				if (cParameter == null)
				{
					cParameter = InitFavoriteCharacter(text);
				}
			}
			if (cParameter != null)
			{
				OpenCharacterImageAssetBundle_NgGift(cParameter);
				string charaIllustFileName = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bust_Thumbnail, cParameter, i_BustNo);
				m_CharaImg.sprite = CResource.LoadSpriteCreate(charaIllustFileName, UtDefine.EAssetBundleType.UI_Charcter_Icon);
				m_DrawCharacterPossID = text;
				m_DrawCharacterThumbnail = cParameter.m_CharacterThumbnail;
			}
		}

		/// <summary>
		/// Runs every frame and reloads the image only when the character to show or its thumbnail
		/// number has changed. The reload uses bust number 1, so a different bust set through
		/// SetCharaImage is replaced on the next change.
		/// </summary>
		private void UpdateCharaImage()
		{
			CCharacters.CParameter cParameter = null;
			if (CGameWork.m_OptionData.m_bGraphicCharaRand && !string.IsNullOrEmpty(m_RandomCharaPossID))
			{
				cParameter = CCharacters.Get_ByPossID(m_RandomCharaPossID);
			}
			else
			{
				string graphicCharacterPossID = CGameWork.m_OptionData.m_GraphicCharacterPossID;
				cParameter = CCharacters.Get_ByPossID(graphicCharacterPossID);
				if (cParameter == null)
				{
					cParameter = InitFavoriteCharacter(graphicCharacterPossID);
				}
			}
			if (cParameter != null && (m_DrawCharacterPossID != cParameter.m_PossessionID || m_DrawCharacterThumbnail != cParameter.m_CharacterThumbnail))
			{
				_SetCharaImage();
			}
		}

		public static void RequestTalkChara(bool i_bDrawConnect = true)
		{
			m_Instance?._RequestTalkChara(i_bDrawConnect);
		}

		/// <summary>
		/// Builds the home voice condition list for the current character and sends it to the
		/// server, giving it a new list for the results that _CharaTalk later passes on.
		/// </summary>
		private void _RequestTalkChara(bool i_bDrawConnect)
		{
			CCharacters.CParameter cParameter;
			if (CGameWork.m_OptionData.m_bGraphicCharaRand && !string.IsNullOrEmpty(m_RandomCharaPossID))
			{
				cParameter = CCharacters.Get_ByPossID(m_RandomCharaPossID);
			}
			else
			{
				cParameter = CCharacters.Get_ByPossID(CGameWork.m_OptionData.m_GraphicCharacterPossID);
			}
			if (cParameter != null)
			{
				List<(string, string)> condReqestList = CGameVoice.GetCondReqestList(cParameter, CGameVoice.Category.home);
				m_CharaTalkCond = new List<(string, string, bool)>();
				Galvarex.Network.CNetworkRequest.ReqApiConditionCharacter(condReqestList, m_CharaTalkCond, true);
			}
		}

		private void _PushButtonChara(CButton i_Btn)
		{
			if (m_canPlay && i_Btn.m_Key == "CharacterBtnKey")
			{
				CharaTalk();
			}
		}

		/// <summary>
		/// One second cooldown between taps on the character. It is started by name in _CharaTalk.
		/// </summary>
		private IEnumerator _PushCoroutine()
		{
			m_canPlay = false;
			yield return new WaitForSeconds(1f);
			m_canPlay = true;
		}

		public static void CharaTalk()
		{
			m_Instance?._CharaTalk();
		}

		/// <summary>
		/// Nothing plays while any tutorial checked by TutorialPlay is pending or during the
		/// cooldown. Otherwise the cooldown starts and the home talk of the resolved character
		/// plays with the stored conditions.
		/// </summary>
		private void _CharaTalk()
		{
			if (!TutorialPlay() && m_canPlay)
			{
				StartCoroutine("_PushCoroutine");
				CCharacters.CParameter cParameter;
				if (CGameWork.m_OptionData.m_bGraphicCharaRand && !string.IsNullOrEmpty(m_RandomCharaPossID))
				{
					cParameter = CCharacters.Get_ByPossID(m_RandomCharaPossID);
				}
				else
				{
					cParameter = CCharacters.Get_ByPossID(CGameWork.m_OptionData.m_GraphicCharacterPossID);
				}
				if (cParameter != null)
				{
					Galvarex.Adv.CAdv.SceneSettingCharaPlay(0, cParameter, CGameVoice.Category.home, m_CharaTalkCond);
				}
			}
		}

		/// <summary>
		/// Bits for SetFooterBtnActive, one per footer button in FooterBtnKey order: bit 1 &lt;&lt;
		/// index.
		/// </summary>
		public const int FOOTER_HOME = 1;

		public const int FOOTER_PARTY = 2;

		public const int FOOTER_STRENGTHEN = 4;

		public const int FOOTER_QUEST = 8;

		public const int FOOTER_GACHA = 16;

		public const int FOOTER_SHOP = 32;

		public const int FOOTER_SEARCH = 64;

		/// <summary>
		/// Button keys in EFooterType order; index 4 is the gacha button and index 3 the quest
		/// button.
		/// </summary>
		private readonly string[] FooterBtnKey = new string[7]
		{
			"FooterHomeBtnKey",
			"FooterPartyBtnKey",
			"FooterStrengthenBtnKey",
			"FooterQuestBtnKey",
			"FooterGachaBtnKey",
			"FooterShopBtnKey",
			"FooterSearchBtnKey"
		};

		private GameObject m_StrengthenCampaign;

		private GameObject m_QuestCampaign;

		private GameObject m_GachaPickUp;

		private TextMeshProUGUI m_GachaPickUpText;

		/// <summary>
		/// Menu image entry whose sprites are on the gacha button now. UpdateFooterBtnImage reloads
		/// only when the chosen entry differs.
		/// </summary>
		private Galvarex.MD.DGeneralMenuButtonImageData m_GachaBtnData = null;

		private Image m_GachaBtnNormalImage;

		private Image m_GachaBtnActiveImage;

		/// <summary>
		/// Set at the end of SetFooterBtn; _UpdatePotch does nothing before it.
		/// </summary>
		private bool m_bFooterInitialize = false;

		/// <summary>
		/// Registers the seven footer buttons from the global menu prefab. Party, Strengthen, Quest
		/// and Shop use the Switch form because they toggle a sub menu. Home, Gacha and Search
		/// change scene or mode instead. The campaign icons and gacha button parts are cached for
		/// the per-frame updates.
		/// </summary>
		private void SetFooterBtn()
		{
			Transform transform = null;
			transform = m_GlobalTrans.Find("Btn/Home");
			m_BtnCtr.AddButton(FooterBtnKey[0], transform.gameObject, _PushButtonFooter);
			transform = m_GlobalTrans.Find("Btn/Party");
			m_BtnCtr.AddButton(FooterBtnKey[1], transform.gameObject, _PushButtonFooter).SetAnimeForm(CButton.EAnimeForm.Switch);
			transform = m_GlobalTrans.Find("Btn/Strengthen");
			m_BtnCtr.AddButton(FooterBtnKey[2], transform.gameObject, _PushButtonFooter).SetAnimeForm(CButton.EAnimeForm.Switch);
			m_StrengthenCampaign = transform.Find("Icon_Campaign").gameObject;
			transform = m_GlobalTrans.Find("Btn/Quest");
			m_BtnCtr.AddButton(FooterBtnKey[3], transform.gameObject, _PushButtonFooter).SetAnimeForm(CButton.EAnimeForm.Switch);
			m_QuestCampaign = transform.Find("Icon_Campaign").gameObject;
			transform = m_GlobalTrans.Find("Btn/Gacya");
			m_BtnCtr.AddButton(FooterBtnKey[4], transform.gameObject, _PushButtonFooter);
			m_GachaPickUp = transform.Find("PickUp").gameObject;
			m_GachaPickUpText = transform.Find("PickUp/Text_Info").GetComponent<TextMeshProUGUI>();
			m_GachaBtnNormalImage = transform.Find("Btn_Normal/Icon_Normal").GetComponent<Image>();
			m_GachaBtnActiveImage = transform.Find("Btn_Active/Icon_Active").GetComponent<Image>();
			m_GachaPickUp.SetActive(value: false);
			m_GachaBtnData = null;
			transform = m_GlobalTrans.Find("Btn/Shop");
			m_BtnCtr.AddButton(FooterBtnKey[5], transform.gameObject, _PushButtonFooter).SetAnimeForm(CButton.EAnimeForm.Switch);
			transform = m_GlobalTrans.Find("Btn/Search");
			m_BtnCtr.AddButton(FooterBtnKey[6], transform.gameObject, _PushButtonFooter);
			UpdateFooterIcon();
			UpdateFooterBtnImage();
			m_bFooterInitialize = true;
		}

		public static void SetFooterBtnActive(int i_NgFlg)
		{
			m_Instance?._SetFooterBtnActive(i_NgFlg);
		}

		/// <summary>
		/// A set bit disables its footer button and a clear bit enables it. Example: FOOTER_QUEST |
		/// FOOTER_GACHA = 24 disables Quest and Gacha and enables the other five. Buttons not found
		/// in the controller are skipped.
		/// </summary>
		private void _SetFooterBtnActive(int i_NgFlg)
		{
			CButton button = null;
			button = m_BtnCtr.GetButton(FooterBtnKey[0]);
			if (button != null)
			{
				if ((i_NgFlg & 1) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[1]);
			if (button != null)
			{
				if ((i_NgFlg & 2) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[2]);
			if (button != null)
			{
				if ((i_NgFlg & 4) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[3]);
			if (button != null)
			{
				if ((i_NgFlg & 8) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[4]);
			if (button != null)
			{
				if ((i_NgFlg & 0x10) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[5]);
			if (button != null)
			{
				if ((i_NgFlg & 0x20) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
			button = m_BtnCtr.GetButton(FooterBtnKey[6]);
			if (button != null)
			{
				if ((i_NgFlg & 0x40) != 0)
				{
					button.Interactable(i_On: false);
				}
				else
				{
					button.Interactable(i_On: true);
				}
			}
		}

		public static void FooterBtnOff(EFooterType i_Type)
		{
			m_Instance?._FooterBtnOff(i_Type);
		}

		/// <summary>
		/// Switches the given footer button off, taking its key from FooterBtnKey at the
		/// EFooterType index.
		/// </summary>
		private void _FooterBtnOff(EFooterType i_Type)
		{
			CButton cButton = null;
			switch (i_Type)
			{
			case EFooterType.Home:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[0]);
				break;
			case EFooterType.Party:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[1]);
				break;
			case EFooterType.Strengthen:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[2]);
				break;
			case EFooterType.Quest:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[3]);
				break;
			case EFooterType.Gacha:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[4]);
				break;
			case EFooterType.Shop:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[5]);
				break;
			case EFooterType.Search:
				cButton = m_BtnCtr.GetButton(FooterBtnKey[6]);
				break;
			}
			cButton.SetSwitch(i_bOn: false);
		}

		public static void SetFooterAccIcon(EFooterType type = EFooterType._Max)
		{
			m_Instance?._SetFooterAccIcon(type);
		}

		/// <summary>
		/// Refreshes the marks on one footer button, or on all of them for _Max. Quest campaign and
		/// new marks are hidden. Shop shows new while the paid and common shop new counts add up to
		/// non-zero. Search shows its notification while the search is complete and only writes
		/// when the state changes. Strengthen shows a notification when any of the four enhancement
		/// checks is true.
		/// </summary>
		private void _SetFooterAccIcon(EFooterType type)
		{
			Transform transform;
			if (type == EFooterType._Max || type == EFooterType.Quest)
			{
				Transform transform2 = m_GlobalTrans.Find("Btn/Quest");
				transform = transform2.Find("Icon_Campaign");
				transform.gameObject.SetActive(value: false);
				transform = transform2.Find("Icon_New");
				transform.gameObject.SetActive(value: false);
			}
			if (type == EFooterType._Max || type == EFooterType.Gacha)
			{
				Transform transform3 = m_GlobalTrans.Find("Btn/Gacya");
			}
			if (type == EFooterType._Max || type == EFooterType.Shop)
			{
				Transform transform4 = m_GlobalTrans.Find("Btn/Shop");
				transform4.Find("Btn_Normal/Notification").gameObject.SetActive(value: false);
				transform4.Find("Btn_Active/Notification").gameObject.SetActive(value: false);
				transform = transform4.Find("Icon_Campaign");
				transform.gameObject.SetActive(value: false);
				transform = transform4.Find("Icon_New");
				transform.gameObject.SetActive(CShops.m_PaidShopNewCount + CShops.m_CommonShopNewCount != 0);
			}
			if (type == EFooterType._Max || type == EFooterType.Search)
			{
				Transform transform5 = m_GlobalTrans.Find("Btn/Search");
				transform = transform5.Find("Icon_Campaign");
				if (transform.gameObject.activeSelf)
				{
					transform.gameObject.SetActive(value: false);
				}
				transform = transform5.Find("Icon_New");
				if (transform.gameObject.activeSelf)
				{
					transform.gameObject.SetActive(value: false);
				}
				bool flag = CSearch.IsComplete();
				GameObject gameObject = transform5.Find("Btn_Active/Notification").gameObject;
				if (gameObject.activeSelf != flag)
				{
					gameObject.SetActive(flag);
					transform5.Find("Btn_Normal/Notification").gameObject.SetActive(flag);
				}
			}
			if (type == EFooterType._Max || type == EFooterType.Strengthen)
			{
				Transform transform6 = m_GlobalTrans.Find("Btn/Strengthen");
				CCharacterEnhancement.CheckEnhancement(out bool flag1, out bool flag2, out bool flag3, out bool flag4);
				transform6.Find("Btn_Active/Notification").gameObject.SetActive(flag1 || flag2 || flag3 || flag4);
				transform6.Find("Btn_Normal/Notification").gameObject.SetActive(flag1 || flag2 || flag3 || flag4);
			}
		}

		/// <summary>
		/// Skipped while the footer canvas is hidden. The strengthen and quest campaign icons
		/// follow the campaign state, written only on change. The quest icon is left alone until
		/// the sub menu exists.
		/// </summary>
		private void UpdateFooterIcon()
		{
			if (!m_FooterCanvasTrans.gameObject.activeSelf)
			{
				return;
			}
			if (CCampaign.IsReinforceExist())
			{
				if (!m_StrengthenCampaign.activeSelf)
				{
					m_StrengthenCampaign.SetActive(value: true);
				}
			}
			else if (m_StrengthenCampaign.activeSelf)
			{
				m_StrengthenCampaign.SetActive(value: false);
			}
			CHomeQuestSelect questSelect = GetQuestSelect();
			if (questSelect != null)
			{
				if (questSelect.IsQuestCampaignExist())
				{
					if (!m_QuestCampaign.activeSelf)
					{
						m_QuestCampaign.SetActive(value: true);
					}
				}
				else if (m_QuestCampaign.activeSelf)
				{
					m_QuestCampaign.SetActive(value: false);
				}
			}
			UpdateFooterBtnImage();
		}

		/// <summary>
		/// Picks the gacha button image from the menu image table. An entry counts when it has an
		/// image name and the server time is within its start and end, both inclusive; among those,
		/// the latest start wins, and a tie goes to the entry met later. A date that can't be
		/// parsed becomes MinValue, so an unparseable end date keeps the entry from ever showing.
		/// With no match the current images stay.
		/// </summary>
		private void UpdateFooterBtnImage()
		{
			Dictionary<string, Galvarex.MD.DGeneralMenuButtonImageData> data = Galvarex.MD.DGeneralMenuButtonImage.GetData();
			Galvarex.MD.DGeneralMenuButtonImageData dGeneralMenuButtonImageData = null;
			System.DateTime dt = System.DateTime.MinValue;
			foreach (KeyValuePair<string, Galvarex.MD.DGeneralMenuButtonImageData> item in data)
			{
				Galvarex.MD.DGeneralMenuButtonImageData value = item.Value;
				System.DateTime date = CTime.GetDate(value.m_sDispStartDate, System.DateTime.MinValue);
				System.DateTime date2 = CTime.GetDate(value.m_sDispEndDate, System.DateTime.MinValue);
				if (!string.IsNullOrEmpty(value.m_sGachaImg) && Galvarex.Network.CNetworkRequest.serverTime >= date && Galvarex.Network.CNetworkRequest.serverTime <= date2 && (dGeneralMenuButtonImageData == null || date >= dt))
				{
					dGeneralMenuButtonImageData = value;
					dt = date;
				}
			}
			if (dGeneralMenuButtonImageData == null)
			{
				return;
			}
			// Sprites come from "<name>/<name>_active.png" and "_normal.png" after opening the
			// "<name>.arc" bundle. The pick-up label shows only when the entry has text.
			if (m_GachaBtnData == null || m_GachaBtnData != dGeneralMenuButtonImageData)
			{
				m_GachaBtnData = dGeneralMenuButtonImageData;
				CheckOpenAssetBundle(dGeneralMenuButtonImageData.m_sGachaImg + ".arc");
				Sprite sprite = CResource.LoadSpriteCreate(dGeneralMenuButtonImageData.m_sGachaImg + "/" + dGeneralMenuButtonImageData.m_sGachaImg + "_active.png", UtDefine.EAssetBundleType.Home_Gacha_Button);
				m_GachaBtnActiveImage.sprite = sprite;
				sprite = CResource.LoadSpriteCreate(dGeneralMenuButtonImageData.m_sGachaImg + "/" + dGeneralMenuButtonImageData.m_sGachaImg + "_normal.png", UtDefine.EAssetBundleType.Home_Gacha_Button);
				m_GachaBtnNormalImage.sprite = sprite;
				if (!string.IsNullOrEmpty(m_GachaBtnData.m_sGachaText))
				{
					if (!m_GachaPickUp.activeSelf)
					{
						m_GachaPickUp.SetActive(value: true);
					}
					m_GachaPickUpText.text = m_GachaBtnData.m_sGachaText;
				}
				else
				{
					if (m_GachaPickUp.activeSelf)
					{
						m_GachaPickUp.SetActive(value: false);
					}
				}
			}
		}

		public static void UpdatePotch()
		{
			m_Instance?._UpdatePotch();
		}

		/// <summary>
		/// Hides the notification marks on the Party and Quest buttons, normal and active states,
		/// writing only those that are active.
		/// </summary>
		private void _UpdatePotch()
		{
			if (!m_bFooterInitialize)
			{
				return;
			}
			GameObject gameObject = m_GlobalTrans.Find("Btn/Party/Btn_Normal/Notification").gameObject;
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(value: false);
			}
			GameObject gameObject2 = m_GlobalTrans.Find("Btn/Party/Btn_Active/Notification").gameObject;
			if (gameObject2.activeSelf)
			{
				gameObject2.SetActive(value: false);
			}
			gameObject = m_GlobalTrans.Find("Btn/Quest/Btn_Normal/Notification").gameObject;
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(value: false);
			}
			gameObject2 = m_GlobalTrans.Find("Btn/Quest/Btn_Active/Notification").gameObject;
			if (gameObject2.activeSelf)
			{
				gameObject2.SetActive(value: false);
			}
		}

		/// <summary>
		/// Toggles the quest sub menu: closes it when it is the open one, otherwise opens quest in
		/// its place.
		/// </summary>
		private void PushQuestButton(CButton i_Btn)
		{
			if (m_SubMenu.OpenType == CHomeSubMenu.EType.Quest)
			{
				m_SubMenu.Close(false);
				CSound.PlaySE(10001);
			}
			else
			{
				m_SubMenu.Open(CHomeSubMenu.EType.Quest, i_Btn);
				CSound.PlaySE(10004);
			}
		}

		/// <summary>
		/// Home, Gacha and Search leave for another scene or mode. Party, Strengthen and Shop
		/// toggle their sub menu the same way as quest. Quest goes through PushQuestButton, which
		/// PushQuestButton also handles for OpenQuestMenu's case.
		/// </summary>
		private void _PushButtonFooter(CButton i_Btn)
		{
			string key = i_Btn.m_Key;
			if (key == FooterBtnKey[0])
			{
				CHomeTop.SceneSetting();
				CSound.PlaySE(10000);
				return;
			}
			if (key == FooterBtnKey[1])
			{
				if (m_SubMenu.OpenType == CHomeSubMenu.EType.Party)
				{
					m_SubMenu.Close(false);
					CSound.PlaySE(10001);
				}
				else
				{
					m_SubMenu.Open(CHomeSubMenu.EType.Party, m_BtnCtr.GetButton(key));
					CSound.PlaySE(10004);
				}
				return;
			}
			if (key == FooterBtnKey[2])
			{
				if (m_SubMenu.OpenType == CHomeSubMenu.EType.Strengthen)
				{
					m_SubMenu.Close(false);
					CSound.PlaySE(10001);
				}
				else
				{
					m_SubMenu.Open(CHomeSubMenu.EType.Strengthen, m_BtnCtr.GetButton(key));
					CSound.PlaySE(10004);
				}
				return;
			}
			if (key == FooterBtnKey[3])
			{
				PushQuestButton(m_BtnCtr.GetButton(key));
				return;
			}
			if (key == FooterBtnKey[4])
			{
				CGachaMenu.SceneSetting();
				CSound.PlaySE(10000);
				return;
			}
			if (key == FooterBtnKey[5])
			{
				if (m_SubMenu.OpenType == CHomeSubMenu.EType.Shop)
				{
					m_SubMenu.Close(false);
					CSound.PlaySE(10001);
				}
				else
				{
					m_SubMenu.Open(CHomeSubMenu.EType.Shop, m_BtnCtr.GetButton(key));
					CSound.PlaySE(10004);
				}
				return;
			}
			if (key == FooterBtnKey[6])
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.Search);
				CSound.PlaySE(10000);
			}
		}

		private Transform m_PlayerInfoTrans;

		private CApInfo m_ApInfo;

		private RectTransform m_ApGauge;

		private TextMeshProUGUI m_RankText;

		private int m_RankNum;

		private TextMeshProUGUI m_ExpText;

		private RectTransform m_ExpGage;

		private long m_ExpNum;

		private TextMeshProUGUI m_ApText;

		private int m_ApNum;

		private TextMeshProUGUI m_ApMaxText;

		private int m_ApMaxNum;

		private TextMeshProUGUI m_StoneText;

		private int m_StoneNum;

		private const string AddStoneBtnKey = "AddStoneBtnKey";

		private const string AddApBtnKey = "AddApBtnKey";

		private const string AddApPanelBtnKey = "AddApPanelBtnKey";

		/// <summary>
		/// Loads the player info window and caches its text and gauge parts. Each cached number
		/// starts at -1, a value the data never equals, so the first PlayerDataDraw writes every
		/// text.
		/// </summary>
		private void StartPlayerData()
		{
			Transform transform = null;
			m_PlayerInfoTrans = CResource.LoadPrefabTrans("Window_MyData.prefab", "Window_MyData", m_PlayerSafeArea, UtDefine.EAssetBundleType.UI_Home);
			_SetPlayerImage();
			transform = m_PlayerInfoTrans.Find("Ap");
			transform.gameObject.AddComponent<Button>();
			m_ApInfo = m_PlayerInfoTrans.Find("ApInfo").gameObject.AddComponent<CApInfo>();
			m_ApInfo.Init();
			m_ApGauge = m_PlayerInfoTrans.Find("Ap/gauge_ap/gauge").gameObject.GetComponent<RectTransform>();
			transform = m_PlayerInfoTrans.Find("Lv/Text_Lv (TMP)");
			m_RankText = transform.GetComponent<TextMeshProUGUI>();
			m_RankNum = -1;
			transform = m_PlayerInfoTrans.Find("Exp/Text_Exp");
			m_ExpText = transform.GetComponent<TextMeshProUGUI>();
			m_ExpNum = -1L;
			transform = m_PlayerInfoTrans.Find("Exp/Gauge_exp/Exp_Gage");
			m_ExpGage = transform.GetComponent<RectTransform>();
			transform = m_PlayerInfoTrans.Find("Ap/Text_Ap_Now");
			m_ApText = transform.GetComponent<TextMeshProUGUI>();
			m_ApNum = -1;
			transform = m_PlayerInfoTrans.Find("Ap/Text_Ap_Max");
			m_ApMaxText = transform.GetComponent<TextMeshProUGUI>();
			m_ApMaxNum = -1;
			transform = m_PlayerInfoTrans.Find("BillingStone/Text_BillingStone");
			m_StoneText = transform.GetComponent<TextMeshProUGUI>();
			m_StoneNum = -1;
		}

		/// <summary>
		/// The AP panel uses release and long press callbacks instead of a push. A long press opens
		/// the AP info and releasing closes it.
		/// </summary>
		private void SetPlayerBtn()
		{
			Transform transform = null;
			transform = m_PlayerInfoTrans.Find("BillingStone/btn_add_stone");
			m_BtnCtr.AddButton("AddStoneBtnKey", transform.gameObject, _PushButtonPlayer);
			transform = m_PlayerInfoTrans.Find("Ap/btn_add_ap");
			m_BtnCtr.AddButton("AddApBtnKey", transform.gameObject, _PushButtonPlayer);
			transform = m_PlayerInfoTrans.Find("Ap");
			m_BtnCtr.AddButton("AddApPanelBtnKey", transform.gameObject, null, null, _UpButton, null, _LongButton);
		}

		/// <summary>
		/// AP recovery is added as a task only when it isn't already loaded. The flag is set before
		/// the task is added so a second tap can't add it twice.
		/// </summary>
		private void _PushButtonPlayer(CButton i_Btn)
		{
			string key = i_Btn.m_Key;
			if (key == "AddStoneBtnKey")
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.ShopBilling);
				CSound.PlaySE(10000);
			}
			else if (key == "AddApBtnKey" && !CAPRecovery.m_bSceneLoaded)
			{
				CAPRecovery.m_bSceneLoaded = true;
				CScene.AddTask("APRecovery");
				CSound.PlaySE(10000);
			}
		}

		private void _UpButton(CButton i_Btn, PointerEventData i_EventData)
		{
			if (i_Btn.m_Key == "AddApPanelBtnKey" && m_ApInfo.IsOpen())
			{
				m_ApInfo.Close();
			}
		}

		private void _LongButton(CButton i_Btn)
		{
			if (i_Btn.m_Key == "AddApPanelBtnKey")
			{
				m_ApInfo.Open();
			}
		}

		public static void SetPlayerImage()
		{
			m_Instance?._SetPlayerImage();
		}

		/// <summary>
		/// A sex value of 0 picks the male hero sprite; any other value picks the female one.
		/// </summary>
		private void _SetPlayerImage()
		{
			CGameWork.GetSpriteAtlas("HomeUI");
			Sprite spriteAtlasParts = CGameWork.GetSpriteAtlasParts("HomeUI", (CGameWork.m_PlayerData.m_Sex == 0) ? "com_ui_hero_male_001_info" : "com_ui_hero_female_001_info");
			m_PlayerInfoTrans.Find("Cyara").GetComponent<Image>().sprite = spriteAtlasParts;
		}

		/// <summary>
		/// Runs every frame and writes a text only when its number changed. The exp text shows what
		/// is still needed for the next rank, and the gauge shows progress within the current rank.
		/// Example: rank needs 100, next needs 250, current exp 175 gives 75 to go and a gauge of
		/// 75 / 150 = 0.5. At the maximum rank the text is 0 and the gauge is full.
		/// </summary>
		private void PlayerDataDraw()
		{
			CPlayerData playerData = CGameWork.m_PlayerData;
			if (m_RankNum != playerData.m_Rank)
			{
				m_RankNum = playerData.m_Rank;
				m_RankText.text = $"{m_RankNum}";
			}
			if (playerData.m_Rank < playerData.m_RankMax)
			{
				DHeroRankData data = DHeroRank.GetData(playerData.m_Rank.ToString());
				DHeroRankData data2 = DHeroRank.GetData((playerData.m_Rank + 1).ToString());
				if (m_ExpNum != data2.m_lReqExp - playerData.m_RankExp)
				{
					m_ExpNum = data2.m_lReqExp - playerData.m_RankExp;
					m_ExpText.text = CString.ChangeCommaNumberL(m_ExpNum);
					float num = playerData.m_RankExp - data.m_lReqExp;
					float num2 = data2.m_lReqExp - data.m_lReqExp;
					CGameObjCtr.SetRectTransformScale(m_ExpGage, new Vector3((num2 == 0f) ? 0f : (num / num2), 1f, 1f));
				}
			}
			else if (m_ExpNum != 0L)
			{
				m_ExpNum = 0L;
				m_ExpText.text = CString.ChangeCommaNumberL(m_ExpNum);
				CGameObjCtr.SetRectTransformScale(m_ExpGage, new Vector3(1f, 1f, 1f));
			}
			// Natural AP recovery is applied before AP is read, so the shown value includes it.
			CApInfo.NaturalRecovery();
			if (m_ApNum != playerData.m_Ap)
			{
				m_ApNum = playerData.m_Ap;
				m_ApText.text = CString.ChangeCommaNumber(m_ApNum);
				// The gauge is clamped to full when AP is above the maximum: AP 130 with a maximum
				// of 100 gives 1, and AP 40 gives 0.4.
				float x = (float)((playerData.m_ApMax < m_ApNum) ? playerData.m_ApMax : m_ApNum) / (float)playerData.m_ApMax;
				Vector3 localScale = m_ApGauge.localScale;
				m_ApGauge.localScale = new Vector3(x, localScale.y, localScale.z);
			}
			if (m_ApMaxNum != playerData.m_ApMax)
			{
				m_ApMaxNum = playerData.m_ApMax;
				m_ApMaxText.text = CString.ChangeCommaNumber(m_ApMaxNum);
			}
			// The three stone kinds are added together and capped at 999999 for display, so 800000
			// + 300000 shows as 999999.
			int num3 = playerData.m_PaidStones + playerData.m_ExtraStones + playerData.m_GameStones;
			if (num3 > 999999)
			{
				num3 = 999999;
			}
			if (m_StoneNum != num3)
			{
				m_StoneNum = num3;
				m_StoneText.text = CString.ChangeCommaNumber(m_StoneNum);
			}
			CSearch.CheckComplete();
		}

		private const string NoticeBtnKey = "NoticeBtnKey";

		private const string PresentBtnKey = "PresentBtnKey";

		private const string MissionBtnKey = "MissionBtnKey";

		private const string FriendBtnKey = "FriendBtnKey";

		private void SetSideMenuBtn()
		{
			Transform transform = null;
			transform = m_NotifIconTrans.Find("Notice");
			m_BtnCtr.AddButton("NoticeBtnKey", transform.gameObject, _PushButtonSideMenu);
			transform = m_NotifIconTrans.Find("Present");
			m_BtnCtr.AddButton("PresentBtnKey", transform.gameObject, _PushButtonSideMenu);
			transform = m_NotifIconTrans.Find("Mission");
			m_BtnCtr.AddButton("MissionBtnKey", transform.gameObject, _PushButtonSideMenu);
			transform = m_NotifIconTrans.Find("Friend");
			m_BtnCtr.AddButton("FriendBtnKey", transform.gameObject, _PushButtonSideMenu);
		}

		/// <summary>
		/// Shows each side menu badge from its static count and hides it at zero. The "new" icons
		/// are always hidden.
		/// </summary>
		private void SetSideMenuAccIcon()
		{
			Transform obj;
			Transform transform = m_NotifIconTrans.Find("Notice");
			Transform transform2 = transform.Find("Badge");
			transform2.gameObject.SetActive(m_BadgeNotify != 0);
			if (m_BadgeNotify != 0)
			{
				_SetBadge(transform2, m_BadgeNotify);
			}
			obj = transform.Find("Icon_New");
			obj.gameObject.SetActive(value: false);
			Transform transform3 = m_NotifIconTrans.Find("Present");
			transform2 = transform3.Find("Badge");
			transform2.gameObject.SetActive(m_BadgePresent != 0);
			if (m_BadgePresent != 0)
			{
				_SetBadge(transform2, m_BadgePresent);
			}
			obj = transform3.Find("Icon_New");
			obj.gameObject.SetActive(value: false);
			Transform transform4 = m_NotifIconTrans.Find("Mission");
			transform2 = transform4.Find("Badge");
			transform2.gameObject.SetActive(m_BadgeMission != 0);
			if (m_BadgeMission != 0)
			{
				_SetBadge(transform2, m_BadgeMission);
			}
			obj = transform4.Find("Icon_New");
			obj.gameObject.SetActive(value: false);
			Transform transform5 = m_NotifIconTrans.Find("Friend");
			transform2 = transform5.Find("Badge");
			transform2.gameObject.SetActive(m_BadgeFriend != 0);
			if (m_BadgeFriend != 0)
			{
				_SetBadge(transform2, m_BadgeFriend);
			}
			obj = transform5.Find("Icon_New");
			obj.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Notice, Present and Friend change the home mode; Present and Friend pass their
		/// wait-for-network callbacks. Mission opens its own scene.
		/// </summary>
		private void _PushButtonSideMenu(CButton i_Btn)
		{
			string key = i_Btn.m_Key;
			if (key == "NoticeBtnKey")
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.Information);
				CSound.PlaySE(10000);
			}
			else if (key == "PresentBtnKey")
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.PresentBox, CPresentBox.WaitNetworkRequest);
				CSound.PlaySE(10000);
			}
			else if (key == "MissionBtnKey")
			{
				CMission.SceneSetting();
				CSound.PlaySE(10000);
			}
			else if (key == "FriendBtnKey")
			{
				CHomeMode.SetNextMode(CHomeMode.EMode.FriendList, CFriendList.WaitNetworkRequest);
				CSound.PlaySE(10000);
			}
		}

		/// <summary>
		/// Counts above 99 show as "99+", so 120 becomes "99+" and 7 stays "7".
		/// </summary>
		private void _SetBadge(Transform node, int number)
		{
			node.Find("Text").gameObject.GetComponent<TMP_Text>().text = ((number > 99) ? "99+" : $"{number}");
		}

		public static void SetTutorialLock()
		{
			bool isClear = CGameWork.IsTutorialClear("tutorial_battle04");
			bool isClear2 = CGameWork.IsTutorialClear("tutorial_prologue_clear");
			bool isClear3 = CGameWork.IsTutorialClear("tutorial_chapter1_clear");
			bool isClear4 = CGameWork.IsTutorialClear("tutorial_skill_enh_release");
			bool isClear5 = CGameWork.IsTutorialClear("tutorial_rebuld_release");
			bool isClear6 = CGameWork.IsTutorialClear("tutorial_fragment_sell_release");
		}

		/// <summary>
		/// The tutorial checks form a chain, each pending when the step before it is cleared and
		/// its own flag is not: gacha after the battle adventure, party after gacha, character
		/// enhancement after party, and both fragment enhancement and freedom after character
		/// enhancement.
		/// </summary>
		public static bool CheckGachaTutorial()
		{
			if (CGameWork.IsTutorialClear("tutorial_battle02_adv_after") && !CGameWork.IsTutorialClear("tutorial_gacha"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts the tutorial coroutine and returns true only when it is pending. The party,
		/// enhancement and freedom versions below work the same way.
		/// </summary>
		public bool GachaTutorialPlay()
		{
			if (CheckGachaTutorial())
			{
				StartCoroutine(GachaTutorialCoroutine());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the Tutorial task and lets two frames pass before the adventure starts. After the
		/// adventure scene closes, it points the cursor at the gacha footer button. An extra push
		/// callback hides the cursor and sets the flag the coroutine waits on. The callback is
		/// removed afterwards and the task is deleted once the fade ends.
		/// </summary>
		private IEnumerator GachaTutorialCoroutine()
		{
			CScene.AddTask("Tutorial");
			yield return null;
			yield return null;
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0401");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			Transform transform = m_FooterSafeArea.Find("GlobalMenu_new/Btn/Gacya");
			bool isPushBtn = false;
			CButton btn = m_BtnCtr.GetButton(FooterBtnKey[4]);
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CFade.IsEnd());
			CScene.Del("Tutorial");
		}

		public static bool CheckPartyTutorial()
		{
			bool isClear = CGameWork.IsTutorialClear("tutorial_gacha");
			bool isClear2 = CGameWork.IsTutorialClear("tutorial_party");
			if (isClear && !isClear2)
			{
				return true;
			}
			return false;
		}

		public bool PartyTutorialPlay()
		{
			if (CheckPartyTutorial())
			{
				StartCoroutine(PartyTutorialCoroutine());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Guides party building across several scenes. Each step points a cursor at a button,
		/// hooks an extra push callback that hides the cursor and sets isPushBtn, waits for it,
		/// then removes the hook. Scene changes are awaited until the scene exists, its fade has
		/// ended and its instance is ready. Each error exit shows a dialog, registers
		/// tutorial_party as done so it doesn't start again, and deletes the Tutorial task.
		/// </summary>
		private IEnumerator PartyTutorialCoroutine()
		{
			uint n_time = 0u;
			Transform transform = null;
			CScene.AddTask("Tutorial");
			yield return null;
			yield return null;
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0501");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			transform = m_FooterSafeArea.Find("GlobalMenu_new/Btn/Party");
			bool isPushBtn = false;
			CButton btn = m_BtnCtr.GetButton(FooterBtnKey[1]);
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			transform = m_SubMenu.m_SubMenuWindowTrans.Find("Party/Object/Base/Frame/Btn/PartyOrganization");
			isPushBtn = false;
			btn = m_SubMenu.m_BtnCtr.GetButton("PartyOrganizationBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(200f, 20f), new Vector2(400f, 160f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CScene.IsExist("HomeParty") || !CFade.IsEnd());
			yield return new WaitWhile(() => CHomeParty.m_Instance == null);
			CHomeParty.SetTutorial();
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0502");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			// The tutorial places a character in the third slot (index 2), so it stops when that
			// slot is already filled.
			if (!string.IsNullOrEmpty(CGameWork.m_PartyData[0].m_Formation[2].m_ChrPossID))
			{
				isPushBtn = false;
				new CDialog(CDialog.EType.OK, "エラー", "3番目のパネルにキャラクターが設定されています。\nチュートリアルの続行ができませんので終了します。", delegate(CDialog dlg)
				{
					if (dlg.m_SelectBtn == 0)
					{
						isPushBtn = true;
					}
				});
				yield return new WaitWhile(() => !isPushBtn);
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				Galvarex.Network.CNetworkRequest.ReqApiTutorialRegister("tutorial_party");
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				CScene.Del("Tutorial");
				yield break;
			}
			CHomePartySetting.SetTutorial();
			transform = CHomePartySetting.m_Instance.m_SafeArea.Find("PartyPanel/Party_Arrangement00/Organization/Character03/Together/Frame_Empty");
			CTutorial.SetCursorBox(0, transform.gameObject, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			isPushBtn = false;
			btn = CHomePartySetting.m_Instance.m_BtnCtr.GetButton(transform.gameObject);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CScene.IsExist("HomeCharacterSelect") || !CFade.IsEnd());
			yield return new WaitWhile(() => CHomeCharacterSelect.m_Instance == null);
			yield return new WaitWhile(() => !CHomeCharacterSelect.m_Instance.m_bInitEnd);
			CHomeCharacterSelect.SetTutorial();
			// Picks the newest character that can be chosen, leaving the heroine out, and stops
			// when there is none.
			CHomeCharacterSelect.CCharacterInfo chr_info = CHomeCharacterSelect.m_Instance.GetLatestCharaInfo(i_HeroineNg: true);
			if (chr_info == null)
			{
				isPushBtn = false;
				new CDialog(CDialog.EType.OK, "エラー", "[選択可能キャラが存在しません。\nチュートリアルの続行ができませんので終了します。", delegate(CDialog dlg)
				{
					if (dlg.m_SelectBtn == 0)
					{
						isPushBtn = true;
					}
				});
				yield return new WaitWhile(() => !isPushBtn);
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				Galvarex.Network.CNetworkRequest.ReqApiTutorialRegister("tutorial_party");
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				CScene.Del("Tutorial");
				yield break;
			}
			yield return new WaitWhile(() => chr_info.m_IconButton == null);
			isPushBtn = false;
			btn = chr_info.m_IconButton;
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 0f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Left);
			CTutorial.SetCursorPosition(0, new Vector2(-30f, -120f));
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			// Long press is cleared so the guided tap can't open details instead.
			btn.SetLongPressCallBack(null);
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			transform = CHomeCharacterSelect.m_Instance.m_CharaSelectListTrans.Find("Contents/Right/Btn/Btn_Set_Ok");
			isPushBtn = false;
			btn = CHomeCharacterSelect.m_Instance.m_BtnCtr.GetButton("OkBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(60f, 60f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => (CHomeMode.m_CorotineExe || !CFade.IsEnd()) ? true : false);
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0503");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			CTutorial.SetTapNg(i_Sw: true);
			// Empty, non-guest slots are raised above the tutorial layer by a child canvas for one
			// second and then removed. The path is built from the slot number, so index 2 gives
			// "Character03".
			for (int i = 0; i < 7; i++)
			{
				if (!CGameWork.m_PartyData[0].m_Formation[i].IsGuestSupport() && string.IsNullOrEmpty(CGameWork.m_PartyData[0].m_Formation[i].m_ChrPossID))
				{
					string path = $"PartyPanel/Party_Arrangement00/Organization/Character{i + 1:00}";
					transform = CHomePartySetting.m_Instance.m_SafeArea.Find(path);
					CGameObjCtr.AddChildCanvas(transform.gameObject, 2103);
				}
			}
			n_time = CTime.GetTimeMillis();
			yield return new WaitWhile(() => CTime.GetTimeMillis() - n_time < 1000);
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0504");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			CTutorial.SetTapNg(i_Sw: false);
			for (int i = 0; i < 7; i++)
			{
				if (!CGameWork.m_PartyData[0].m_Formation[i].IsGuestSupport() && string.IsNullOrEmpty(CGameWork.m_PartyData[0].m_Formation[i].m_ChrPossID))
				{
					string path = $"PartyPanel/Party_Arrangement00/Organization/Character{i + 1:00}";
					transform = CHomePartySetting.m_Instance.m_SafeArea.Find(path);
					Canvas component = transform.gameObject.GetComponent<Canvas>();
					if (component != null)
					{
						CGameObjCtr.Destory(component.GetComponent<GraphicRaycaster>());
						CGameObjCtr.Destory(component);
					}
				}
			}
			CBtnTapNg.Set(i_On: true);
			transform = CHomePartySetting.m_Instance.m_SafeArea.Find("PartyPanel/Party_Arrangement00/Organization/Character03/Together/Frame_Chara/Frame_Equip");
			Canvas component2 = CGameObjCtr.AddChildCanvas(transform.gameObject, 2103);
			n_time = CTime.GetTimeMillis();
			yield return new WaitWhile(() => CTime.GetTimeMillis() - n_time < 1000);
			CGameObjCtr.Destory(component2.GetComponent<GraphicRaycaster>());
			CGameObjCtr.Destory(component2);
			CBtnTapNg.Set(i_On: false);
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0505");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			transform = CHomePartySetting.m_Instance.m_SafeArea.Find("PartyPanel/Party_Arrangement00/Organization/Character03/Together/Frame_Chara/Frame_Equip");
			Transform transform2 = (transform = transform.Find("Image_Equip_Off"));
			isPushBtn = false;
			btn = CHomePartySetting.m_Instance.m_BtnCtr.GetButton(transform2.gameObject);
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CScene.IsExist("HomeFragmentSelect") || !CFade.IsEnd());
			yield return new WaitWhile(() => CHomeFragmentSelect.m_Instance == null);
			yield return new WaitWhile(() => !CHomeFragmentSelect.m_Instance.m_bInitEnd);
			CHomeFragmentSelect.SetTutorial();
			// The fragment equipped in this step is looked up by its ID "fra030007"; when it is
			// missing, the tutorial stops the same way as the other errors.
			CHomeFragmentSelect.CFragmentInfo frg_info = CHomeFragmentSelect.m_Instance.GetFragmentInfo("fra030007");
			if (frg_info == null)
			{
				isPushBtn = false;
				new CDialog(CDialog.EType.OK, "エラー", "[fra030007]のフラグメントが存在しません。\nチュートリアルの続行ができませんので終了します。", delegate(CDialog dlg)
				{
					if (dlg.m_SelectBtn == 0)
					{
						isPushBtn = true;
					}
				});
				yield return new WaitWhile(() => !isPushBtn);
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				Galvarex.Network.CNetworkRequest.ReqApiTutorialRegister("tutorial_party");
				yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
				CScene.Del("Tutorial");
				yield break;
			}
			yield return new WaitWhile(() => frg_info.m_IconButton == null);
			isPushBtn = false;
			btn = frg_info.m_IconButton;
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 0f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Left);
			CTutorial.SetCursorPosition(0, new Vector2(-30f, -120f));
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			btn.SetLongPressCallBack(null);
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			transform = CHomeFragmentSelect.m_Instance.m_FragmentSelectListTrans.Find("Contents/Right/Btn/Btn_Set_Ok");
			isPushBtn = false;
			btn = CHomeFragmentSelect.m_Instance.m_BtnCtr.GetButton("OkBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 30f), new Vector2(60f, 60f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => (CHomeMode.m_CorotineExe || !CFade.IsEnd()) ? true : false);
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0506");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			CBtnTapNg.Set(i_On: true);
			// For filled slots at indexes 2 to 4, the cost display of slot 3 gets cursor box 0 and
			// slots 4 and 5 get raised canvases, while box 1 marks the total cost. After three
			// seconds the highlights are removed again.
			for (int i = 2; i <= 4; i++)
			{
				if (!CGameWork.m_PartyData[0].m_Formation[i].IsGuestSupport() && !string.IsNullOrEmpty(CGameWork.m_PartyData[0].m_Formation[i].m_ChrPossID))
				{
					string path = $"PartyPanel/Party_Arrangement00/Organization/Character{i + 1:00}/Together/Frame_Chara/Frame_Equip/Cost";
					transform = CHomePartySetting.m_Instance.m_SafeArea.Find(path);
					if (i == 2)
					{
						CTutorial.SetCursorBox(0, transform.gameObject, new Vector2(120f, 30f), new Vector2(320f, 70f), new Vector2(120f, 0f), CTutorialCursor.Position.Top);
					}
					else
					{
						CGameObjCtr.AddChildCanvas(transform.gameObject, 2103);
					}
				}
			}
			transform = CHomeParty.m_Instance.m_OrganizationTrans.Find("TotalCost");
			CTutorial.SetCursorBox(1, transform.gameObject, new Vector2(10f, 30f), new Vector2(100f, 80f), new Vector2(10f, 0f), CTutorialCursor.Position.Top);
			n_time = CTime.GetTimeMillis();
			yield return new WaitWhile(() => CTime.GetTimeMillis() - n_time < 3000);
			for (int i = 2; i <= 4; i++)
			{
				if (!CGameWork.m_PartyData[0].m_Formation[i].IsGuestSupport() && !string.IsNullOrEmpty(CGameWork.m_PartyData[0].m_Formation[i].m_ChrPossID))
				{
					string path = $"PartyPanel/Party_Arrangement00/Organization/Character{i + 1:00}/Together/Frame_Chara/Frame_Equip/Cost";
					transform = CHomePartySetting.m_Instance.m_SafeArea.Find(path);
					Canvas component3 = transform.gameObject.GetComponent<Canvas>();
					if (component3 != null)
					{
						if (i == 2)
						{
							CTutorial.CursorBoxDeactivate(0);
						}
						else
						{
							CGameObjCtr.Destory(component3.GetComponent<GraphicRaycaster>());
							CGameObjCtr.Destory(component3);
						}
					}
				}
			}
			CTutorial.CursorBoxDeactivate(1);
			CBtnTapNg.Set(i_On: false);
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0507");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			// The tutorial is registered as done before the guided return, so leaving now doesn't
			// repeat it.
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiTutorialRegister("tutorial_party");
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			transform = CHomeParty.m_Instance.m_BackBtnObj.transform;
			isPushBtn = false;
			btn = CHomeParty.m_Instance.m_BtnCtr.GetButton("BackBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, -30f), new Vector2(258f, 60f), new Vector2(100f, 0f), CTutorialCursor.Position.Bottom);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			// The back action is called directly once the guided tap is seen.
			CHomeParty.PushBackBtn();
			yield return null;
			yield return new WaitWhile(() => !CFade.IsEnd());
			CScene.Del("Tutorial");
		}

		public static bool CheckCharaEnhancementTutorial()
		{
			bool isClear = CGameWork.IsTutorialClear("tutorial_party");
			bool isClear2 = CGameWork.IsTutorialClear("tutorial_character_enhancement");
			if (isClear && !isClear2)
			{
				return true;
			}
			return false;
		}

		public bool CharaEnhancementTutorialPlay()
		{
			if (CheckCharaEnhancementTutorial())
			{
				StartCoroutine(CharaEnhancementTutorialCoroutine());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Points at the strengthen footer button, then at the character enhancement button in the
		/// sub menu. After the fade ends it rebuilds the sub menu before deleting the Tutorial
		/// task.
		/// </summary>
		private IEnumerator CharaEnhancementTutorialCoroutine()
		{
			CScene.AddTask("Tutorial");
			yield return null;
			yield return null;
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0800");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			Transform transform = m_FooterSafeArea.Find("GlobalMenu_new/Btn/Strengthen");
			bool isPushBtn = false;
			CButton btn = m_BtnCtr.GetButton(FooterBtnKey[2]);
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			Transform transform2 = m_SubMenu.m_SubMenuWindowTrans.Find("Party/Object/Base/Frame/Btn/CharacterEnhancement");
			isPushBtn = false;
			btn = m_SubMenu.m_BtnCtr.GetButton("CharacterEnhancementBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(200f, 20f), new Vector2(400f, 160f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CFade.IsEnd());
			yield return ReLoadSubMenu();
			CScene.Del("Tutorial");
		}

		public static bool CheckFragmentEnhancementTutorial()
		{
			bool isClear = CGameWork.IsTutorialClear("tutorial_character_enhancement");
			bool isClear2 = CGameWork.IsTutorialClear("tutorial_fragment_enhancement");
			if (isClear && !isClear2)
			{
				return true;
			}
			return false;
		}

		public bool FragmentEnhancementTutorialPlay()
		{
			if (CheckFragmentEnhancementTutorial())
			{
				StartCoroutine(FragmentEnhancementTutorialCoroutine());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same guided steps as the character enhancement tutorial, ending on the fragment
		/// enhancement button, without rebuilding the sub menu.
		/// </summary>
		private IEnumerator FragmentEnhancementTutorialCoroutine()
		{
			CScene.AddTask("Tutorial");
			yield return null;
			yield return null;
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_1200");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			Transform transform = m_FooterSafeArea.Find("GlobalMenu_new/Btn/Strengthen");
			bool isPushBtn = false;
			CButton btn = m_BtnCtr.GetButton(FooterBtnKey[2]);
			CTutorial.SetCursorBox(0, btn, new Vector2(0f, 20f), new Vector2(50f, 50f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			Transform transform2 = m_SubMenu.m_SubMenuWindowTrans.Find("Party/Object/Base/Frame/Btn/FragmentEnhancement");
			isPushBtn = false;
			btn = m_SubMenu.m_BtnCtr.GetButton("FragmentEnhancementBtnKey");
			CTutorial.SetCursorBox(0, btn, new Vector2(200f, 20f), new Vector2(400f, 160f), default(Vector2), CTutorialCursor.Position.Top);
			btn.SetPushCallBackAnoter(delegate
			{
				CTutorial.CursorBoxDeactivate(0);
				isPushBtn = true;
			});
			yield return new WaitWhile(() => !isPushBtn);
			btn.SetPushCallBackAnoter(null);
			yield return new WaitWhile(() => !CFade.IsEnd());
			CScene.Del("Tutorial");
		}

		public static bool CheckFreedomTutorial()
		{
			bool isClear = CGameWork.IsTutorialClear("tutorial_character_enhancement");
			bool isClear2 = CGameWork.IsTutorialClear("tutorial_freedom");
			if (isClear && !isClear2)
			{
				return true;
			}
			return false;
		}

		public bool FreedomTutorialPlay()
		{
			if (CheckFreedomTutorial())
			{
				StartCoroutine(FreedomTutorialCoroutine());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Plays the adventure, registers tutorial_freedom, and fades to black over 15 frames. It
		/// then deletes the Tutorial task and reloads the home scene as if coming from the title.
		/// </summary>
		private IEnumerator FreedomTutorialCoroutine()
		{
			CScene.AddTask("Tutorial");
			yield return null;
			yield return null;
			Galvarex.Adv.CAdv.SceneSettingTutorial(2105, "tutorial_0701");
			yield return new WaitWhile(() => CScene.IsExist("Adv"));
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			Galvarex.Network.CNetworkRequest.ReqApiTutorialRegister("tutorial_freedom");
			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);
			CFade.FadeOutFrame(Color.black, 15);
			yield return new WaitWhile(() => !CFade.IsEnd());
			CScene.Del("Tutorial");
			SceneSetting(TransType.Title);
		}

		/// <summary>
		/// True while any of the gacha, party, character enhancement or freedom tutorials is
		/// pending; the fragment enhancement tutorial is not part of the check. _CharaTalk uses
		/// this to block the home talk.
		/// </summary>
		private bool TutorialPlay()
		{
			if (CheckGachaTutorial() || CheckPartyTutorial() || CheckCharaEnhancementTutorial() || CheckFreedomTutorial())
			{
				return true;
			}
			return false;
		}
	}
}
