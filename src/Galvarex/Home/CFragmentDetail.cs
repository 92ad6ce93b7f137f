/*
 * Shows the detail screen for one fragment, from either an owned-fragment parameter or plain
 * master data placed in the static fields before the scene starts. Start finds the scene's Canvas
 * and applies the pending priority. It loads the info prefab, shows or wires the buttons according
 * to where the screen was opened from and whether the fragment is owned, fills the status and
 * profile panels, and opens on the status tab. Update pumps the button controller and swaps panels
 * whenever a tab tap changes m_Mode. The lock toggle only changes local state; the protect request
 * goes out later through _SetNetworkRequest.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.MD;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.Network;
using SelbeDex;
using static SelbeDex.UtDefine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;

namespace Galvarex.Home
{
	/// <summary>
	/// The static fields carry the input across the scene load, so SetFragment and SetPriority must
	/// run before the scene task is added and Start reads them.
	/// </summary>
	public class CFragmentDetail : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Set by the first Awake only; SetNetworkRequest reaches the live screen through it.
		/// </summary>
		public static CFragmentDetail m_Instance = null;
		/// <summary>
		/// m_Param and m_FragmentData are exclusive: each SetFragment overload clears the other.
		/// Every branch below tests m_FragmentData first and falls back to m_Param.
		/// </summary>
		public static Game.CFragments.CParameter m_Param = null;
		public static DFragmentData m_FragmentData = null;
		/// <summary>
		/// One-shot value: Start copies it into m_LocalPriority and resets it to 0, so a later open
		/// without SetPriority gets priority 0.
		/// </summary>
		public static int m_Priority = 0;

		/// <summary>
		/// Set in Start when no loaded scene is named Home; it hides strengthen and lock and makes
		/// Back unload this scene itself.
		/// </summary>
		public bool m_bNoHome = false;
		public bool m_bEventMain = false;
		/// <summary>
		/// Only evaluated when m_Param is set; true when either the ID lookup or the possession-ID
		/// lookup finds nothing.
		/// </summary>
		public bool m_bNotPossession = false;//所持していない

		//--------------------------------------------
		private enum MODE
		{
			NONE,
			STATUS,
			INFO,
		}
		/// <summary>
		/// Tab buttons write only m_Mode; Update sees it differ from m_OldMode, rebuilds the panels
		/// through ChangeUI, then syncs the two.
		/// </summary>
		private MODE m_Mode = MODE.NONE;
		private MODE m_OldMode = MODE.NONE;
		private CButtonCtr m_BtnCtr = new CButtonCtr();
		/// <summary>
		/// These keys are what _PushButton switches on; the back and menu keys double as child
		/// names looked up directly under the prefab root.
		/// </summary>
		private const string m_strBackBtn = "Btn_Back_Horizontal";
		private const string m_strMenuBtn = "Btn_Menu";
		private const string m_strIllustBtn = "Btn_illustrationchange";
		private const string m_strStrengthBtn = "Btn_Fragment_Strengthen";
		private const string m_strLockBtn = "Btn_Lock";
		private const string m_strStatusBtn = "Status";
		private const string m_strInformationBtn = "Information";

		// 画面遷移時に使用
		private int m_LocalPriority = 0;
		private Transform m_RootUI = null;
		private Transform m_BasicInfoUI = null;
		private GameObject m_StatusUI = null;
		private GameObject m_InfoUI = null;

		/// <summary>
		/// Stays empty unless the lock button was wired in Start, which keeps _SetNetworkRequest
		/// from sending anything for unowned or master-data fragments.
		/// </summary>
		private string m_PossessionID = "";
		/// <summary>
		/// Before is fixed at Start and After follows each toggle; toggling twice makes them equal
		/// again, so no request is sent.
		/// </summary>
		private int m_PrtcFlagBefore = 0;
		private int m_PrtcFlagAfter = 0;

		//--------------------------------------------
		// Awakeメソッド
		//--------------------------------------------
		private void Awake()
		{
			// Destroy(this) removes only this component, not its GameObject, and leaves m_Instance
			// pointing at the first instance.
			if (m_Instance != null)
			{
				// 他にクラスのインスタンスが既に存在する場合
				Destroy(this);
				return;
			}
			m_Instance = this;
		}

		//--------------------------------------------
		public static void SetFragment(Game.CFragments.CParameter param)
		{
			m_Param = param;
			m_FragmentData = null;
		}

		public static void SetFragment(DFragmentData data)
		{
			m_FragmentData = data;
			m_Param = null;
		}

		public static void SetPriority(int pri)
		{
			m_Priority = pri;
		}

		//------------------------------------
		public static void SceneSettingFromBattle(System.Action onFadeEnd = null, CScene.DeleteCallBack onDelete = null)
		{
			// Fade length is half the frame rate in frames by integer division, e.g. 60 fps gives
			// 30 frames and 30 fps gives 15.
			CFade.FadeOutFrame(Color.black, CSystem.GetFps() / 2);
			CSystem.CoroutineStart(SceneFade(true, onFadeEnd, onDelete));
		}
		/// <summary>
		/// Waits for the running fade-out, then either adds or deletes the FragmentDetail scene
		/// task while the screen is black, then fades back in; _BackKey uses the delete path.
		/// </summary>
		static IEnumerator SceneFade(bool i_Start, System.Action onFadeEnd = null, CScene.DeleteCallBack onDelete = null)
		{
			yield return new WaitWhile(() =>
			{
				return (CFade.IsEnd() == false);
			});
			// The callback runs after the fade-out completes but before the scene task changes.
			onFadeEnd?.Invoke();

			if (i_Start == true)
			{
				CScene.AddTask("FragmentDetail", onDelete);
			}
			else
			{
				// Noneに戻す
				CScene.Del("FragmentDetail");
			}

			// フェードインの開始
			CFade.FadeInFrame(Color.black, CSystem.GetFps() / 2);
		}

		//------------------------------------
		protected override void OnDestroy()
		{
			// Coroutines owned by a MonoBehaviour stop when it is destroyed, so the pending
			// protect request is started through CSystem.CoroutineStart instead.
			CSystem.CoroutineStart(_SetNetworkRequest());
		}

		//------------------------------------
		public static IEnumerator SetNetworkRequest()
		{
			// Lets a caller wait for the pending protect change; when no instance exists it yields
			// null and sends nothing.
			yield return m_Instance?._SetNetworkRequest();
		}

		//------------------------------------
		private IEnumerator _SetNetworkRequest()
		{
			// A request is needed only when a lock button was wired and the final lock state
			// differs from the one at open.
			if (m_PossessionID != "" &&
			    m_PrtcFlagBefore != m_PrtcFlagAfter)
			{
				// ネットが接続中
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

				// ReqApiFragmentProtect receives two ID arrays: the possession ID goes in the
				// second one when the final flag is 0 and in the first one when it is 1.
				if (m_PrtcFlagAfter == 0)
				{
					// プロテクト解除
					CNetworkRequest.ReqApiFragmentProtect(new string[] { }, new string[] { m_PossessionID });
				}
				else
				{
					// プロテクトON
					CNetworkRequest.ReqApiFragmentProtect(new string[] { m_PossessionID }, new string[] { });
				}

				// ネットが接続中
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			}
		}

		//------------------------------------
		private void Start()
		{
			// 以前がホームシーンかどうか
			m_bNoHome = !SceneManager.GetSceneByName("Home").IsValid();

			// 以前がイベントシーンかどうか
			m_bEventMain = SceneManager.GetSceneByName("EventMain").IsValid();

			// Both lookups must succeed for the fragment to count as owned.
			if (m_Param != null)
			{
				var param = Game.CFragments.Get(m_Param.m_ID);
				var possession_param = Game.CFragments.Get_ByPossID(m_Param.m_PossessionID);
				m_bNotPossession = param == null || possession_param == null;
			}

			//------------------------------------
			Transform trans_Canvas = null;
			{
				// Searches only this component's own scene and takes the first root object named
				// Canvas.
				Scene scene = SceneManager.GetSceneByName(gameObject.scene.name);
				GameObject[] rootObjs = scene.GetRootGameObjects();
				for (int i = 0; i < rootObjs.Length; i++)
				{
					if (rootObjs[i].name == "Canvas")
					{
						trans_Canvas = rootObjs[i].transform;
						break;
					}
				}
				// The canvas gets the pending priority, which is remembered locally and then
				// cleared.
				CCanvasOrder.SetPriority(trans_Canvas, m_Priority);
				m_LocalPriority = m_Priority;
				m_Priority = 0;
			}

			//------------------------------------
			if (m_FragmentData != null)
			{
				OpenFragmentImageAssetBundle(m_FragmentData);
			}
			else
			{
				OpenFragmentImageAssetBundle(m_Param.m_Data);
			}

			//------------------------------------
			// ベースUI

			var trans_SafeArea = trans_Canvas.Find("SafeArea");

			// ベースUIのロード
			m_RootUI = CResource.LoadPrefab(
				   "Object_Fragment_Info.prefab",
				   "Object_Fragment_Info",
				   trans_SafeArea,
				   EAssetBundleType.UI_Fragment_Info
				).transform;
			// The prefab's swipe cursor is removed from this screen.
			Destroy(m_RootUI.Find("Cursor_Swipe").gameObject);

			// この画面が断片強化からの遷移なら
			if (SceneManager.GetSceneByName("FragmentEnhancement").IsValid()
				|| SceneManager.GetSceneByName("FragmentSell").IsValid()
				|| m_bNoHome == true)
			{
				// 強化ボタン非アクティブ
				m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_Fragment_Strengthen").gameObject.SetActive(false);
			}

			//------------------------------------
			// ボタンの関連付け
			{
				m_BtnCtr.Initialize(trans_Canvas.GetComponent<RectTransform>());
				// The on-screen Back and the Android back key both end in _BackKey.
				m_BtnCtr.AddButton(m_strBackBtn, m_RootUI.Find(m_strBackBtn).gameObject, _PushButton).SetAndroidBackKey(() => { _BackKey(); });
				m_RootUI.Find(m_strMenuBtn).gameObject.SetActive(false);
				m_BtnCtr.AddButton(m_strIllustBtn, m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_illustrationchange").gameObject, _PushButton);
				if (m_FragmentData != null || m_bNotPossession == true)
				{
					m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_Fragment_Strengthen").gameObject.SetActive(false);
				}
				else
				{
					m_BtnCtr.AddButton(m_strStrengthBtn, m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_Fragment_Strengthen").gameObject, _PushButton);
				}
				// The lock is offered only for an owned parameter opened from Home; this is the
				// one place the possession ID and both protect flags are captured.
				if (m_FragmentData != null || m_bNoHome == true || m_bNotPossession == true)
				{
					m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_Lock").gameObject.SetActive(false);
				}
				else
				{
					CButton btn = m_BtnCtr.AddButton(m_strLockBtn, m_RootUI.Find("Btn_Menu_Category/IllustChange/Btn_Lock").gameObject, _PushButton);
					// A flag of 1 means protected, so the button starts switched on.
					if (m_Param.m_PrtcFlag == 1)
					{
						btn.SetAnimeForm(CButton.EAnimeForm.Switch);
						btn.SetSwitch(true);
					}
					m_PossessionID		= m_Param.m_PossessionID;
					m_PrtcFlagBefore	= m_Param.m_PrtcFlag;
					m_PrtcFlagAfter		= m_Param.m_PrtcFlag;
				}
				m_BtnCtr.AddButton(m_strStatusBtn,m_RootUI.Find("Btn_Menu_Category/Status").gameObject, _PushButton);
				CButton btnCtr = m_BtnCtr.AddButton(m_strInformationBtn, m_RootUI.Find("Btn_Menu_Category/Information").gameObject, _PushButton);
				// Information stays visible but not interactable when opened from the friend list,
				// for unowned fragments, or over EventMain.
				if(SceneManager.GetSceneByName("FriendList").IsValid()		//フレンドリストから遷移した場合は無効
				|| m_bNotPossession == true									//所持していない場合は無効
				|| m_bEventMain)											//イベント選択でも無効
				{
					btnCtr.Interactable(false);
				}
			}

			//------------------------------------
			// 情報のセッティング
			{

				var mst = m_FragmentData != null ? m_FragmentData : m_Param.m_Data;

				//------------------------------------
				// 断片画像の表示
				OpenFragmentImageAssetBundle(mst);
				{
					// The detail image sits in a folder named after the image key, e.g. key abc
					// gives abc/abc_detail.png.
					string path = mst.m_sImage + "/" + mst.m_sImage + "_detail.png";

					var go = m_RootUI.Find("Fragment_All/Image_Fragment").gameObject;
					go.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(path, EAssetBundleType.Fragment);
				}

				//------------------------------------
				// レアリティによって表示エフェクトを変更する
				int rare = (m_FragmentData == null ? m_Param.m_RarityData : MD.DFragmentRarity.GetData(m_FragmentData.m_sRarity)).GetRank();
				{
					string rarity_effect_name = "";
					// Ranks at or below 2 share the rarity02 effect, 3 and 4 have their own, and
					// anything above 4 uses rarity05; rank 6 gives vfx_bg_rarity05.
					if (rare <= 2)
					{
						rarity_effect_name = "vfx_bg_rarity02";
					}
					else if (rare == 3)
					{
						rarity_effect_name = "vfx_bg_rarity03";
					}
					else if (rare == 4)
					{
						rarity_effect_name = "vfx_bg_rarity04";
					}
					else
					{
						rarity_effect_name = "vfx_bg_rarity05";
					}
					m_RootUI.Find("Fragment_All/rarity_effects_front/" + rarity_effect_name).gameObject.SetActive(true);
				}

				//------------------------------------
				// 基本情報

				// 基本情報UI表示
				m_BasicInfoUI = m_RootUI.Find("Fragment_Basic_Information");

				// アイコン
				{
					string name;
					if (m_FragmentData != null)
					{
						DFragmentRarityData data = Galvarex.MD.DFragmentRarity.GetData(m_FragmentData.m_sRarity);
						// The rank is inserted into the icon path, e.g. rank 4 gives
						// Rarity/com_ui_icon_rare_star_4_info.png.
						name = string.Format("Rarity/com_ui_icon_rare_star_{0}_info.png", data.GetRank());
					}
					else
					{
						name = string.Format("Rarity/com_ui_icon_rare_star_{0}_info.png", m_Param.m_RarityData.GetRank());
					}
					var go = m_BasicInfoUI.Find("Type_Rarity/Icon_Rarity").gameObject;
					go.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(name, EAssetBundleType.UI_Data_Common_Icon);
				}

				// 名前
				{
					var go = m_BasicInfoUI.Find("Text_Chara_Name").gameObject;
					go.GetComponent<TextMeshProUGUI>().text = m_FragmentData == null ? m_Param.m_Data.m_sName : m_FragmentData.m_sName;
				}

				//------------------------------------
				// ステータスUI
				m_StatusUI = m_RootUI.Find("ScrollView_Status").gameObject;
				// Both panels are filled once here; ChangeUI later only shows or hides them.
				SetStatusUI();

				//------------------------------------
				// プロフィールUI
				m_InfoUI = m_RootUI.Find("ScrollView_Profile").gameObject;
				SetInfoUI();

				// m_OldMode is forced to NONE so the first ChangeUI shows the status panel and
				// highlights its tab; syncing afterwards stops Update from repeating it.
				m_Mode = MODE.STATUS;
				m_OldMode = MODE.NONE;
				ChangeUI();
				m_OldMode = m_Mode;
			}
		}

		//--------------------------------------------
		private void Update()
		{
			m_BtnCtr.Update();

			// モードの切替
			if (m_Mode != m_OldMode)
			{
				ChangeUI();
				m_OldMode = m_Mode;
			}
		}

		//---------------------------------------------
		private void _BackKey()
		{
			// Clearing the statics keeps the next open from reusing this fragment.
			m_Param = null;
			m_FragmentData = null;

			CSound.PlaySE(CSnddef.SE_CANCEL);

			// この画面がホーム画面からの遷移でない場合
			if (m_bNoHome == true)
			{
				CFade.FadeOutFrame(Color.black, CSystem.GetFps() / 2);
				CSystem.CoroutineStart(SceneFade(false));
			}
			else
			{
				// When opened from Home, this screen is removed as a home sub-mode instead of
				// unloading a scene.
				CHomeMode.DelSubMode();
			}
		}
		//------------------------------------
		private void _PushButton(CButton i_Btn)
		{
			switch (i_Btn.m_Key)
			{
				// 戻る
				case m_strBackBtn:
					_BackKey();
					break;
				case m_strMenuBtn:
					break;
				case m_strIllustBtn:
					// The illustration screen gets the master ID from whichever source is set.
					CHomeIllust.SceneSettingFragment(m_FragmentData == null ? m_Param.m_Data.m_sID : m_FragmentData.m_sID);
					CSound.PlaySE(CSnddef.SE_OPEN);
					break;
				case m_strStrengthBtn:
					CSound.PlaySE(CSnddef.SE_OPEN);
					// The enhancement screen stacks 10 above this one, e.g. local priority 5 gives
					// 15.
					CFragmentEnhancement.SceneSetting(m_LocalPriority + 10, CFragmentEnhancement.CallType.Normal, null);
					break;
				case m_strLockBtn:
					// ロック
					if (CNetworkRequest.isStatusConnecting == false)
					{
						// Flipping writes both the shared parameter object and m_PrtcFlagAfter.
						// The request itself waits for _SetNetworkRequest, and the lock icon in
						// the status panel is switched to match.
						if (m_Param.m_PrtcFlag == 1)
						{
							m_PrtcFlagAfter = m_Param.m_PrtcFlag = 0;
							i_Btn.SetSwitch(false);
							m_StatusUI.transform.Find("Viewport/Content/Content_Status_Fragment/base_category/Icon_Fragment_280x280_Var_Info/Object/Icon_Lock").gameObject.SetActive(false);
							CSound.PlaySE(CSnddef.SE_CANCEL);
						}
						else
						{
							m_PrtcFlagAfter = m_Param.m_PrtcFlag = 1;
							i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
							i_Btn.SetSwitch(true);
							m_StatusUI.transform.Find("Viewport/Content/Content_Status_Fragment/base_category/Icon_Fragment_280x280_Var_Info/Object/Icon_Lock").gameObject.SetActive(true);
							CSound.PlaySE(CSnddef.SE_LOCK);
						}
					}
					break;
				// Tab buttons only set m_Mode; Update applies the change on the next pass.
				case m_strStatusBtn:
					CSound.PlaySE(CSnddef.SE_OPEN);
					m_Mode = MODE.STATUS;
					break;
				case m_strInformationBtn:
					CSound.PlaySE(CSnddef.SE_OPEN);
					m_Mode = MODE.INFO;
					break;
			}
		}

		//------------------------------------
		private void ChangeUI()
		{
			// Exactly one panel is shown for STATUS or INFO, and none for NONE. The tab highlights
			// then follow the panels' activeSelf.
			m_StatusUI.SetActive(m_Mode == MODE.STATUS);
			m_InfoUI.SetActive(m_Mode == MODE.INFO);

			if (m_StatusUI.activeSelf)
			{
				ButtonActive(m_strStatusBtn);
			}
			else
			{
				ButtonNormal(m_strStatusBtn);
			}
			if (m_InfoUI.activeSelf)
			{
				ButtonActive(m_strInformationBtn);
			}
			else
			{
				ButtonNormal(m_strInformationBtn);
			}
		}
		//------------------------------------
		private void ButtonActive(string str_key)
		{
			CButton btn = m_BtnCtr.GetButton(str_key);
			// The selected tab uses the one-way switch form; ButtonNormal only switches off and
			// leaves the form as it was.
			btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
			btn.SetSwitch(true);
		}
		private void ButtonNormal(string str_key)
		{
			CButton btn = m_BtnCtr.GetButton(str_key);
			btn.SetSwitch(false);
		}

		//------------------------------------
		private void SetStatusUI()
		{
			// Rarity data is fetched only for master data; every later use of it is inside a
			// master-data branch.
			DFragmentRarityData rarityData = m_FragmentData != null ? Galvarex.MD.DFragmentRarity.GetData(m_FragmentData.m_sRarity) : null;

			//------------------------
			// 断片のメインステータス
			var status_trans = m_StatusUI.transform.Find("Viewport/Content/Content_Status_Fragment/base_category");

			//------------------------
			// アイコンの表示
			var trans = status_trans.Find("Icon_Fragment_280x280_Var_Info");
			if (m_FragmentData != null)
			{
				CIconUtility.ChangeFragmentIcon(trans, m_FragmentData, false, false, false);
			}
			else
			{
				// For an owned fragment the icon's limit badge is hidden, since the release icon
				// is shown separately below.
				CIconUtility.ChangeFragmentIcon(trans, m_Param, false, false);
				trans.Find("Object/Icon_Limit").gameObject.SetActive(false);
			}
			// Disabling the Button component keeps the icon from reacting to taps here.
			trans.gameObject.GetComponent<Button>().enabled = false;

			//------------------------
			// 強化情報

			// Lv
			if (m_FragmentData != null)
			{
				// Master data is shown at level 1 against the first entry of its max-level table.
				status_trans.Find("Category_Title/Num_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("1/{0}", rarityData.m_iMaxLevel[0]);
			}
			else
			{
				status_trans.Find("Category_Title/Num_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0}/{1}", m_Param.m_Lv, m_Param.m_LvMax);
			}


			//-----------
			// ゲージ
			if (m_FragmentData != null)
			{
				// 断片画面からの遷移の場合
				status_trans.Find("Gauge_Lv_Exp/Fill").gameObject.GetComponent<Image>().fillAmount = 0f;
				status_trans.Find("Category_Title/Num_Next_Exp_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = "0";
			}
			else if (m_Param.m_Lv == m_Param.m_LvMax)
			{
				// 最大レベル時
				status_trans.Find("Gauge_Lv_Exp/Fill_Lv_Max").gameObject.SetActive(true);
				status_trans.Find("Gauge_Lv_Exp/Image_Lv_Max").gameObject.SetActive(true);
				status_trans.Find("Category_Title/Num_Next_Exp_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = "0";
			}
			else
			{
				DFragmentExpData expMst = Galvarex.MD.DFragmentExp.GetData(m_Param.m_Data.m_sExpID);
				// The exp table holds cumulative totals by level: entry Lv is the total for the
				// next level and entry Lv-1 the total for the current one. With totals 100 and
				// 250, level 2 and exp 160, the fill is 60/150 = 0.4 and 90 remains.
				long nextTotalExp = expMst.m_lFragmExp[m_Param.m_Lv];
				long oldTotalExp = expMst.m_lFragmExp[m_Param.m_Lv - 1];
				float exp = m_Param.m_Exp - oldTotalExp;
				float expLv = nextTotalExp - oldTotalExp;
				// A zero-width level span gives an empty gauge instead of dividing by zero.
				float par = expLv == 0 ? 0f : exp / expLv;
				status_trans.Find("Gauge_Lv_Exp/Fill").gameObject.GetComponent<Image>().fillAmount = par;

				status_trans.Find("Category_Title/Num_Next_Exp_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(nextTotalExp - m_Param.m_Exp);
			}
			//------------------------
			// 覚醒

			string releaseText = "断片解放";
			// The second title is used only for an owned fragment whose release count has reached
			// its maximum.
			if (m_FragmentData == null && m_Param.m_Release == m_Param.m_ReleaseMax)
			{
				releaseText = "完全解放";
			}
			status_trans.Find("Category_Title/Title_Rebuild").gameObject.GetComponent<TextMeshProUGUI>().text = releaseText;

			// Icon_Limit
			int iRelease = m_FragmentData == null ? m_Param.m_Release : 0;
			string path = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", iRelease);
			status_trans.Find("base_01/Icon_Limit").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(path, EAssetBundleType.UI_Data_Common_Icon);

			//------------------------
			// コスト
			int iCost = 0;
			if (m_FragmentData != null)
			{
				iCost = rarityData.m_iCost;
			}
			else
			{
				iCost = m_Param.m_RarityData.m_iCost;
			}
			status_trans.Find("Category_Title/Num_Cost").gameObject.GetComponent<TextMeshProUGUI>().text = iCost.ToString();

			//------------------------
			if (m_FragmentData != null)
			{
				// HP
				status_trans.Find("Category_Title/Num_Hp").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_FragmentData.m_iHpMin);

				// 物理攻撃
				status_trans.Find("Category_Title/Num_Phiysical_Atk").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_FragmentData.m_iPhyAtkMin);

				// 物理防御
				status_trans.Find("Category_Title/Num_Phiysical_Def").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_FragmentData.m_iPhyDefMin);

				// 特殊攻撃
				status_trans.Find("Category_Title/Num_Special_Atk").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_FragmentData.m_iSpeAtkMin);

				// 特殊防御
				status_trans.Find("Category_Title/Num_Special_Def").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_FragmentData.m_iSpeDefMin);
			}
			else
			{
				// HP
				status_trans.Find("Category_Title/Num_Hp").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_Param.m_Hp);

				// 物理攻撃
				status_trans.Find("Category_Title/Num_Phiysical_Atk").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_Param.m_PhyAtk);

				// 物理防御
				status_trans.Find("Category_Title/Num_Phiysical_Def").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_Param.m_PhyDef);

				// 特殊攻撃
				status_trans.Find("Category_Title/Num_Special_Atk").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_Param.m_SpeAtk);

				// 特殊防御
				status_trans.Find("Category_Title/Num_Special_Def").gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(m_Param.m_SpeDef);
			}

			//------------------------------------
			// パッシブスキルの表示
			List<DSkillSettingData> setting_Skills = new List<DSkillSettingData>();
			// For master data, each group's first-level skill is taken; groups or settings that
			// are not found are skipped.
			if (m_FragmentData != null)
			{
				// MDから取得
				foreach (var id in m_FragmentData.m_sFsID)
				{
					var groupData = DSkillFragmentLevelGroup.GetData(id);
					if (groupData != null)
					{
						var settingData = DSkillSetting.GetData(groupData.m_Lv[0].SkillID);
						if (settingData != null)
						{
							setting_Skills.Add(settingData);
						}
					}
				}
			}
			else
			{
				// パラメータから取得
				bool is_released = (m_Param.m_Release == m_Param.m_ReleaseMax);
				foreach (var skill in m_Param.m_Skills)
				{
					// 解放済みならMD経由のスキルを、さもなくば初期スキルを参照
					if (is_released)
					{
						if (skill.m_Lv != 2) continue;
					}
					else
					{
						if (skill.m_Lv != 1) continue;
					}
					if (0 < skill.m_Candidate.Length)
					{
						var settingData = DSkillSetting.GetData(skill.m_Candidate[0]);
						if (settingData != null)
						{
							setting_Skills.Add(settingData);
						}
					}
				}
			}

			if (0 < setting_Skills.Count)
			{
				// The panel icon comes from the first skill only.
				var content_skill = m_StatusUI.transform.Find("Viewport/Content/Content_Skill_Fragment_List/Content_Skill_Pa_Var_Fragment");

				// スキル名
				content_skill.Find("Skill_Name/Icon_Pa_200x200/Base").gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", "com_icon_ps_skill_base_pa");
				content_skill.Find("Skill_Name/Icon_Pa_200x200/Base/Image_Icon").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(string.Format("Skill/" + setting_Skills[0].m_sIcon + ".png"), EAssetBundleType.UI_Data_Common_Icon);

				GameObject obj_line = null;
				GameObject obj_info = null;
				// Of the children other than Skill_Name, the info and line templates are renamed
				// info_0 and line_0 and all others are destroyed.
				foreach (Transform tr in content_skill)
				{
					if (tr.name != "Skill_Name")
					{
						if (tr.name == "Skill_Information")
						{
							tr.name = "info_0";
							obj_info = tr.gameObject;
						}
						else if (tr.name == "Break_Line")
						{
							tr.name = "line_0";
							obj_line = tr.gameObject;
						}
						else
						{
							UnityEngine.GameObject.Destroy(tr.gameObject);
						}
					}
				}
				for (int i = 0; i < setting_Skills.Count; i++)
				{
					DSkillSettingData mst = setting_Skills[i];

					// Entry i reuses info_i or clones the info template. Three skills reuse info_0
					// and clone info_1 and info_2, with line_0 and line_1 between them and no line
					// after the last.
					Transform info = content_skill.Find(string.Format("info_{0}", i));
					if (info == null)
					{
						info = Instantiate(obj_info, content_skill).transform;
						info.name = string.Format("info_{0}", i);
					}
					info.gameObject.SetActive(true);

					// スキル説明
					info.Find("Text_Skill_Info").gameObject.GetComponent<TextMeshProUGUI>().text = mst.m_sInfo;

					// 線の表示
					if (i + 1 < setting_Skills.Count)
					{
						Transform line = content_skill.Find(string.Format("line_{0}", i));
						if (line == null)
						{
							line = Instantiate(obj_line, content_skill).transform;
							line.name = string.Format("line_{0}", i);
						}
						line.gameObject.SetActive(true);
					}
				}
			}
			else
			{
				// パッシブスキルを所持していない
				m_StatusUI.transform.Find("Viewport/Content/Content_Skill_Fragment_List/Content_Skill_Pa_Var_Fragment").gameObject.SetActive(false);
			}
		}

		//------------------------------------
		private void SetInfoUI()
		{
			//---------------
			// イラストレーター

			// 情報タブ
			var info_trans = m_InfoUI.transform.Find("Viewport/Content/Content_Profile_List_Fragment");

			// 名前
			var mst_illu = m_FragmentData == null ? DIllustrator.GetData(m_Param.m_Data.m_sIllID) : DIllustrator.GetData(m_FragmentData.m_sIllID);
			info_trans.Find("Content_Illustrator/Name_Illustlator/Text_Name_Illustrator").gameObject.GetComponent<TextMeshProUGUI>().text = mst_illu.m_sIllName;

			//---------------
			// 出典

			var mst_opus = m_FragmentData == null ? DOpusCategory.GetData(m_Param.m_Data.m_sOpusCatID) : DOpusCategory.GetData(m_FragmentData.m_sOpusCatID);
			// When no source category is found, the title text keeps whatever the prefab holds.
			if (mst_opus != null)
			{
				info_trans.Find("Content_Source/Name_Title/Text_Name_Title").gameObject.GetComponent<TextMeshProUGUI>().text = mst_opus.m_sOpusCategory;
			}

			//---------------
			// 解説

			// 情報
			info_trans.Find("Content_Fragment_Information/Fragment_Information/Text_Information").gameObject.GetComponent<TextMeshProUGUI>().text = m_FragmentData == null ? m_Param.m_Data.m_sWldInfo : m_FragmentData.m_sWldInfo;
		}
	}
}
