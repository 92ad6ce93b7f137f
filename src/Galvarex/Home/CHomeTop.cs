/*
 * Drives the home top screen. Static SceneSetting methods run before this component starts and
 * record in static flags how home was entered: a fresh start, a plain return, a home mode call, or
 * a return to battle. Start loads the illustration button and banner, registers the button and
 * checks tutorials. Update then steps through network requests, each waiting until no request is
 * connecting. It then reopens the sub-quest battle, switches to Information mode, or plays
 * character talk. In Main it keeps the canvas visible only while the home mode is Top.
 */
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.Network;
using Obdanor.Feature;
using SelbeDex;
using static SelbeDex.UtDefine;

namespace Galvarex.Home
{
	public class CHomeTop : MonoBehaviour
	{
		/// <summary>
		/// Update state machine; network steps advance only once CNetworkRequest.isStatusConnecting
		/// is false.
		/// </summary>
		enum Seq
		{
			Start,

			CampaignNetwork,
			QuestListNetwork,
			TalkCharaNetwork,
			GoSubQuestBattle,

			Main,
		}
		const string IllustBtnKey = "IllustBtnKey";
		[SerializeField] private Transform					m_Canvas;
		[SerializeField] private Transform					m_SafeArea;

		private GameObject									m_IllustBtnObj;
		private GameObject									m_BunnerObj;

		Seq													m_Seq = Seq.Start;

		/// <summary>
		/// Static so the SceneSetting methods can set them before this component exists; Start
		/// clears only m_bSceneSetting, and Update reads the rest.
		/// </summary>
		static bool											m_bSceneSetting = false;
		static bool											m_bBtlRetry = false;
		static bool											m_bGoBtl = false;
		static bool											m_bInitModeStart = false;

		/// <summary>
		/// Fresh entry initializes the mode instead of queuing a next mode and plays the home BGM;
		/// m_bInitModeStart makes Update skip the campaign and quest list requests.
		/// </summary>
		public static void SceneSettingInit(bool i_bBtlRetry)
		{
			m_bBtlRetry = i_bBtlRetry;

			int		flg	= 8;

			CHomeMode.Initialize(CHomeMode.EMode.Top, null, flg);
			CSound.PlayBGM(0, CSnddef.BGM_HOME, 0, true, false);
			m_bGoBtl = false;
			m_bInitModeStart = true;
			m_bSceneSetting	= true;
		}

		/// <summary>
		/// Flag 8 is always ORed into the caller's flags, so i_Flg 16 gives 24.
		/// </summary>
		public static void SceneSetting(int i_Flg = 0)
		{
			int		flg	= i_Flg | 8;

			CHomeMode.SetNextMode(CHomeMode.EMode.Top, (CHomeMode.ModeChangeCallBack_Coroutine)null, flg);
			m_bBtlRetry = false;
			m_bGoBtl = false;
			m_bInitModeStart = false;
			m_bSceneSetting	= true;
		}

		/// <summary>
		/// Resets the battle and init flags without changing the mode or the BGM.
		/// </summary>
		public static void SceneSettingCallHomeMode()
		{
			m_bBtlRetry = false;
			m_bGoBtl = false;
			m_bInitModeStart = false;
			m_bSceneSetting	= true;
		}

		/// <summary>
		/// Sets m_bGoBtl so Update reopens sub-quest selection and decides the last battle's quest.
		/// </summary>
		public static void SceneSettingGoBattle(int i_Flg = 0)
		{
			int		flg	= i_Flg | 8;

			CHomeMode.SetNextMode(CHomeMode.EMode.Top, (CHomeMode.ModeChangeCallBack_Coroutine)null, flg);
			m_bGoBtl = true;
			m_bBtlRetry = false;
			m_bInitModeStart = false;
			m_bSceneSetting	= true;
		}

		private CButtonCtr					m_BtnCtr = new CButtonCtr();

		void Start()
		{
			m_bSceneSetting	= false;
			CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.DL_UI);
			m_IllustBtnObj = SelbeDex.CResource.LoadPrefab(
													"Btn_illustrationchange.prefab"
												  , "Btn_illustrationchange"
												  , m_SafeArea
												  , UtDefine.EAssetBundleType.UI_Home);
			CGameObjCtr.SetRectTransformPosX(m_IllustBtnObj, -528);
			m_BunnerObj = SelbeDex.CResource.LoadPrefab(
													"AppealArea.prefab"
												  , "AppealArea"
												  , m_SafeArea
												  , UtDefine.EAssetBundleType.UI_Home);
			m_BunnerObj.AddComponent<CHomeBanner>();

			m_BtnCtr.Initialize(m_Canvas.GetComponent<RectTransform>());
			m_BtnCtr.AddButton(IllustBtnKey, m_IllustBtnObj, _PushButton);
			// Each tutorial check is called only if every earlier one returned false, so later
			// checks are skipped after the first true.
			if (CHome.m_Instance != null)
			{
				bool bTutorial = false;
				if (CHome.m_Instance.GachaTutorialPlay())
				{
					bTutorial = true;
				}

				if (bTutorial == false)
				{
					if (CHome.m_Instance.PartyTutorialPlay())
					{
						bTutorial = true;
					}
				}

				if (bTutorial == false)
				{
					if (CHome.m_Instance.CharaEnhancementTutorialPlay())
					{
						bTutorial = true;
					}
				}

				if (bTutorial == false)
				{
					if (CHome.m_Instance.FreedomTutorialPlay())
					{
						bTutorial = true;
					}
				}

				CHome.SetFooterAccIcon(CHome.EFooterType._Max);
			}

			CHome.SetRandomChara();

			m_Seq = Seq.Start;
		}

		void Update()
		{
			switch(m_Seq)
			{
			case Seq.Start:
				if(! CNetworkRequest.isStatusConnecting)
				{
					// An init-mode start goes straight to the talk request, skipping the campaign
					// and quest list steps.
					if (m_bInitModeStart == true)
					{
						CHome.RequestTalkChara(true);
						m_Seq = Seq.TalkCharaNetwork;
					}
					else
					{
						CNetworkRequest.ReqApiCampaign();
						m_Seq = Seq.CampaignNetwork;
					}
				}
				break;
			case Seq.CampaignNetwork:
				if (! CNetworkRequest.isStatusConnecting)
				{
					if (m_bInitModeStart == false)
					{
						CNetworkRequest.ReqApiQuestList(true, true);
					}

					m_Seq = Seq.QuestListNetwork;
				}
				break;
			case Seq.QuestListNetwork:
				if (! CNetworkRequest.isStatusConnecting)
				{
					CHome.RequestTalkChara(true);
					m_Seq = Seq.TalkCharaNetwork;
				}
				break;
			case Seq.TalkCharaNetwork:
				if (! CNetworkRequest.isStatusConnecting)
				{
					// A battle return or retry takes priority over the first-visit check; the
					// quest group and quest ID come from the last battle data.
					if(m_bGoBtl || m_bBtlRetry)
					{
						CHome.OpenQuestMenu();

						CHome.m_Instance.m_SubMenu.m_QuestSelect.Open();
						CHome.m_Instance.m_SubMenu.m_QuestSelect.SubQuestTabSelect();
						CHome.m_Instance.m_SubMenu.m_QuestSelect.SubQuestTopSheetSelect(CGameWork.m_BattleData.m_QuestGroupID, CGameWork.m_BattleData.m_QuestID);
						m_Seq = Seq.GoSubQuestBattle;
					}
					else if(CHome.m_FirstVisit && CGameWork.IsTutorialClear("tutorial_freedom"))
					{
						CHomeMode.SetNextMode(CHomeMode.EMode.Information, 4);
						m_Seq = Seq.Main;
					}
					else
					{
						CHome.CharaTalk();
						m_Seq = Seq.Main;

						CFade.FadeInFrame(Color.black, 10);
					}
				}
				break;
			case Seq.GoSubQuestBattle:
				// Waits for the mode change coroutine to finish before deciding the quest, passing
				// the retry flag through.
				if(CHomeMode.m_CorotineExe == false)
				{
					CHome.m_Instance.m_SubMenu.m_QuestSelect.m_QuestDetail.DecisionQuest(m_bBtlRetry, 16);
					m_Seq = Seq.Main;
				}
				break;
			case Seq.Main:
				// Canvas visibility follows the current home mode every frame; the activeSelf
				// checks avoid redundant SetActive calls. Buttons update only in Main, so presses
				// during the network steps are not processed.
				if (CHomeMode.GetNowMode() == CHomeMode.EMode.Top)
				{
					if (m_Canvas.gameObject.activeSelf == false)
					{
						m_Canvas.gameObject.SetActive(true);
					}
				}
				else
				{
					if (m_Canvas.gameObject.activeSelf == true)
					{
						m_Canvas.gameObject.SetActive(false);
					}
				}
				m_BtnCtr.Update();
				break;
			}
		}

		private void _PushButton(CButton i_Btn)
		{
			if(i_Btn.m_Key == IllustBtnKey)
			{
				// Opens the illustration scene for the character matching the home character's
				// possession ID.
				CHomeIllust.SceneSettingChara(CCharacters.Get_ByPossID(CHome.GetHomeCharacterPossID()));
				CSound.PlaySE(10000, false);
			}
		}
	}
}
