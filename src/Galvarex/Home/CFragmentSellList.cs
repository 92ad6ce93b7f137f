/*
 * Drives the fragment-selling screen: it lists the player's fragments as icons, lets the player
 * pick some to sell, and lets them toggle protection flags. Update runs a state machine. Open sets
 * API_RES, which waits for the network to go idle, rebuilds, sorts and filters the list, and
 * starts the SetScrollItem coroutine. SELECT then handles button input, OK moves to SELL_SELECT,
 * and a long press moves through DETAIL_WAIT and DETAIL. Selected fragments are kept as unique-ID
 * strings, which also name the icon objects under Content and key the icon buttons. Init must run
 * before Open, because Open writes to text fields that Init looks up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Obdanor.Feature;
using TMPro;
using DG.Tweening;
using static SelbeDex.UtDefine;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Game;

namespace Galvarex.Home
{
	//======================================================
	//
	// "欠片売却"で出力されるIconリスト
	//
	//======================================================
	public class CFragmentSellList : MonoBehaviour
	{
		//=====-==============================================
		// Properties

		private static CFragmentSellList m_Instance = null;

		//=====-==============================================

		private void Awake()
		{
			// A static instance is kept so the static SetNetworkRequest can reach this screen. A
			// second copy destroys only its own component, not its GameObject, and m_Instance
			// keeps pointing at the first.
			if (m_Instance != null)
			{
				Destroy(this);
				return;
			}
			m_Instance = this;
		}

		/// <summary>
		/// IsEnd becomes true as soon as m_Result leaves NONE. In the code shown, only _BackKey
		/// sets it, to BACK.
		/// </summary>
		public bool IsEnd() { return m_Result != RESULT.NONE; }
		public bool IsBack() { return m_Result == RESULT.BACK; }
		public bool IsOk() { return m_Result == RESULT.OK; }

		/// <summary>
		/// Persists the current sort and filter settings on destroy, so the Load calls in Start
		/// restore them the next time the screen opens.
		/// </summary>
		private void OnDestroy()
		{
			// ソート
			CUserSortMode.Save(
				m_SortUsage,
				m_SortMode,
				m_Order);

			// フィルター
			CUserFilterMode.Save(
				CFilterDialog.TYPE.FRAGMENT_SELL,
				m_FilterRarity,
				m_FilterCharaType,
				m_FilterParam,
				m_FilterAtkCat,
				m_OpusCategory,
				m_FilterFragmRelease,
				m_FilterFragmType);
		}

		//-------------------------------

		public static IEnumerator SetNetworkRequest()
		{
			// With no instance, the null-conditional yields null, so the caller's coroutine just
			// waits one frame and nothing is sent.
			yield return m_Instance?._SetNetworkRequest();
		}

		/// <summary>
		/// Compares each fragment's live protection flag with the snapshot stored in
		/// CParameter.m_PrtcFlag, which is taken in Init and on entering lock mode. For example, a
		/// snapshot of 1 and a live flag of 0 puts the possession ID in the unlock list, and the
		/// reverse puts it in the lock list.
		/// </summary>
		private IEnumerator _SetNetworkRequest()
		{
			//保護フラグが変わっていればサーバーに送信
			List<string> lstLock = new List<string>();
			List<string> lstUnlock = new List<string>();
			foreach(CEnhancementFragments.CParameter param in CEnhancementFragments.GetList())
			{
				if(param.m_Fragment.m_PrtcFlag != param.m_PrtcFlag)
				{
					if(param.m_Fragment.m_PrtcFlag == 0)
					{
						lstUnlock.Add(param.m_Fragment.m_PossessionID);
					}
					else
					{
						lstLock.Add(param.m_Fragment.m_PossessionID);
					}
				}
			}
			string[] locks = lstLock.ToArray();
			string[] unlocks = lstUnlock.ToArray();
			// Sends a request only when at least one flag differs. It waits for any request
			// already in flight before sending, then waits again so the coroutine finishes only
			// after the reply.
			if (0 < locks.Length + unlocks.Length)
			{
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
				CNetworkRequest.ReqApiFragmentProtect(locks, unlocks);
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			}
		}

		/// <summary>
		/// Must be called before Open. It caches the asset bundle collector, builds the icon
		/// template, hides the counters, reads limits from DConstDef and snapshots the protection
		/// flags.
		/// </summary>
		public void Init(CAssetBundleCollectorMonoBehaviour collector, Transform canvas)
		{
			// 汎用キャラ入手リストを管理しているアセットバンドルマネージャーのGameObjectを取得
			m_AssetBundleManager = collector;

			var objContents = this.transform.Find("Contents/Top").gameObject;
			var canvasGroup = objContents.GetComponent<CanvasGroup>();
			canvasGroup.blocksRaycasts = true;

			// ScrollViewのContentのTransformを元にリストアイテムを作成する
			m_Content				= this.transform.Find("Contents/Top/Scroll View/Viewport/Content");
			// The loaded icon becomes a bare template. Its first child, Button and Animator are
			// removed, so the clones made in SetScrollItem are empty holders into which the full
			// icon prefab is later loaded as a child.
			m_ObjOrg				= SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", m_Content, EAssetBundleType.UI_Common);

			Object.Destroy(m_ObjOrg.transform.GetChild(0).gameObject);
			Object.Destroy(m_ObjOrg.GetComponent<UnityEngine.UI.Button>());
			Object.Destroy(m_ObjOrg.GetComponent<Animator>());
			m_ObjOrg.GetComponent<RectTransform>().pivot = new Vector2( 0f, 1f );
			// A second copy is loaded under Content and deactivated. SetScrollItem and
			// SelectNumberUpdate treat the first two children of Content as non-list entries and
			// start at index 2.
			var dumy = SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "icon", m_Content, EAssetBundleType.UI_Common);
			dumy.SetActive( false );

			m_ObjOrg.SetActive(false);

			// ボタンの初期化
			m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

			// アイコンボタンの初期化
			m_IconBtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

			// テキストの取得
			{
				var obj = this.transform.Find("Header_Title/Title/Img_Base_Pos/Txt_Pos").gameObject;
				obj.SetActive( false );
			}

			// 選択カウンターオブジェクトを非表示にしておく
			{
				var obj = this.transform.Find("Contents/Bottom/Number_Select").gameObject;
				obj.SetActive(false);
			}

			m_tmpSelectCount		= this.transform.Find("Contents/Bottom/Number_Select/Txt_Select_Num").gameObject.GetComponent<TextMeshProUGUI>();

			// The field's initial value of 100 is passed as the fallback in case the constant has
			// no integer.
			SELECT_MAX = (int)DConstDef.GetData( "player_fragment_sale_max" ).GetInteger( SELECT_MAX );

			m_tmpOP					= this.transform.Find("Contents/Bottom/Img_base_Use_Op/Num_Use_Op").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpOP.text			= "0";
			m_tmpCube				= this.transform.Find("Contents/Bottom/Img_base_Use_Cube/Num_Use_Cube").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpCube.text			= "0";

			DConstDefData data;
			data = DConstDef.GetData( "player_exchg_possession_max" );
			// These caps clamp the OP and cube totals shown by SelectNumberUpdate.
			m_CubeLimit = data.GetInteger( 999999 );
			data = DConstDef.GetData( "player_op_possession_max" );
			m_OpLimit = data.GetInteger( 999999999999 );

			// 同時生成できるTween数を設定する
			DOTween.SetTweensCapacity(1250, 50);

			m_EventAll = EVENT_ALL.ALL;

			// Takes the protection-flag snapshot that _SetNetworkRequest later compares against.
			foreach(CEnhancementFragments.CParameter param in CEnhancementFragments.GetList())
			{
				param.m_PrtcFlag = param.m_Fragment.m_PrtcFlag;
			}
		}

		//-------------------------------
		// 開く
		public void Open()
		{
			// The null checks cover the first Open: Start has not run yet at that point, so
			// m_btnOk and m_btnReset are still unset.
			this.gameObject.SetActive(true);
			foreach(Transform t in m_Content)
			{
				t.gameObject.SetActive( false );
			}

			if (m_btnOk != null)
			{
				m_btnOk.Interactable(false);
			}
			if (m_btnReset != null)
			{
				m_btnReset.Interactable(false);
			}

			m_GetOP = 0L;
			m_tmpOP.text = SelbeDex.CString.ChangeCommaNumberL( m_GetOP );
			m_GetCube = 0L;
			m_tmpCube.text = SelbeDex.CString.ChangeCommaNumberL( m_GetCube );

			m_bLockMode = false;

			// Emptying the list and switching to API_RES makes the next Update refetch and rebuild
			// all icons.
			CEnhancementFragments.m_lstParam.Clear();
			m_Mode = MODE.API_RES;
		}

		/// <summary>
		/// Registers the header and footer buttons with m_BtnCtr, keyed by the constant names that
		/// _PushButton switches on. It also loads the saved sort order and filter state.
		/// </summary>
		void Start()
		{
			// とりあえず、メニューは消しておく
			var objMenu = this.transform.Find("Header_Title/Btn_Menu").gameObject;
			objMenu.SetActive(false);

			// 戻るボタン
			var objBack = this.transform.Find("Header_Title/Btn_Back_Horizontal").gameObject;
			m_BtnCtr.AddButton(m_strBackBtn, objBack, _PushButton, null, null, null, null, null)
				    .SetAndroidBackKey(() => { _BackKey(); });

			// ガイドボタン
			var objGuide = this.transform.Find("Header_Title/Title/Btn_Guide").gameObject;
			objGuide.SetActive(true);
			m_BtnCtr.AddButton(m_strGuideBtn, objGuide, _PushButton, null, null, null, null, null);

			// 初回限定ガイド
			if (CGuideWindow.IsFirstBoot(GENERAL_GUIDE_ID))
			{
				CGuideWindow.Create(GENERAL_GUIDE_ID);
			}

			// OKボタン
			var objOk	= this.transform.Find("Contents/Bottom/Btn_Select_Ok").gameObject;
			m_btnOk		= m_BtnCtr.AddButton(m_strOkBtn, objOk, _PushButton, null, null, null, null, null);

			// Resetボタン
			var objReset = this.transform.Find("Contents/Bottom/Btn_Select_Reset").gameObject;
			m_btnReset = m_BtnCtr.AddButton(m_strResetBtn, objReset, _PushButton, null, null, null, null, null);

			// ボタンを製品版用に調整する
			m_btnOk.Interactable(false);
			m_btnReset.Interactable(false);

			Transform head = this.transform.Find("Header_Title/Content_Btn_Header");

			// ロックボタン
			var objLock = head.Find(m_strLockBtn).gameObject;
			m_BtnCtr.AddButton(m_strLockBtn, objLock, _PushButton, null, null, null, null, null);

			// 絞込ボタン
			var objEventAll = head.Find(m_strEventAllBtn).gameObject;
			m_BtnCtr.AddButton(m_strEventAllBtn, objEventAll, _PushButton, null, null, null, null, null);

			// ソートボタン
			var objSort = head.Find(m_strSortBtn).gameObject;
			m_SortBtn = m_BtnCtr.AddButton(m_strSortBtn, objSort, _PushButton, null, null, null, null, null);

			// フィルターボタン
			var objFilter = head.Find(m_strFillterBtn).gameObject;
			m_FilterBtn = m_BtnCtr.AddButton(m_strFillterBtn, objFilter, _PushButton, null, null, null, null, null);

			// ソート順ボタン
			var objSmall2Large = head.Find(m_strLargeSmallBtn).gameObject;
			m_LargeSmallBtn = objSmall2Large;
			m_BtnCtr.AddButton(m_strLargeSmallBtn, m_LargeSmallBtn, _PushButton, null, null, null, null, null);

			// ソート設定取得
			m_SortUsage = CSortDialog.Usage.SellFragment;
			m_SortMode = CSortDialog.GetDefault(m_SortUsage);
			CUserSortMode.Load(m_SortUsage, out m_SortMode, out m_Order);

			// ソートボタン文字更新
			m_SortDialog = CFragmentSell.GetSortDialog();
			CSortDialog.SetString(m_SortBtn, m_SortMode);

			// ソート順更新
			m_SortOrderButton = m_LargeSmallBtn.gameObject.AddComponent<CSortOrderButton>();
			m_SortOrderButton.Set(m_Order);

			m_OpusDialog = CFragmentSell.GetOpusDialog();

			// フィルター設定取得
			m_FilterDialog = CFragmentSell.GetFilterDialog();
			m_FilterDialog.Init(
				CFilterDialog.TYPE.FRAGMENT_SELL,
				m_OpusDialog);

			// Filter values come from saved user settings, not from the dialog. _OnEndFilterDialog
			// replaces some of them later.
			CUserFilterMode.Load(CFilterDialog.TYPE.FRAGMENT_SELL,
				out m_FilterRarity,
				out m_FilterCharaType,
				out m_FilterParam,
				out m_FilterAtkCat,
				out m_OpusCategory,
				out m_FilterFragmRelease,
				out m_FilterFragmType);

			// フィルターボタン文字更新
			CFilterDialog.SetButtonFace(
				m_FilterBtn,
				m_FilterRarity,
				m_FilterCharaType,
				m_FilterParam,
				m_FilterAtkCat,
				m_OpusCategory,
				m_FilterFragmRelease,
				m_FilterFragmType);
		}

		void Update()
		{
			switch (m_Mode)
			{
				case MODE.API_RES:
					// Waits until no request is in flight, for example after a sale or a protect
					// request, before rebuilding m_lstParam with Set, Sort and Filter.
					if (!CNetworkRequest.isStatusConnecting)
					{
						CEnhancementFragments.Set();
						CEnhancementFragments.Sort(m_SortMode, m_Order);
						CEnhancementFragments.Filter(
							m_FilterRarity, 
							m_OpusCategory,
							m_FilterFragmRelease,
							m_FilterFragmType ); 

						var items = CEnhancementFragments.m_lstParam;

						// アイコンのアセットバンドルを確保しておく
						for (int i = 0; i < items.Count; i++)
						{
							// Opens the image asset bundle for every listed fragment before any
							// icon is built from it.
							m_AssetBundleManager.OpenFragmentImageAssetBundle(items[i].m_Fragment.m_Data);
						}

						var event_list = CEvent.GetOpenEvent();
						m_lstEvent.Clear();
						foreach (CEvent.CInformation info in event_list)
						{
							m_lstEvent.Add(info.m_EventData);
						}

						// Marks fragments tied to currently open events. SetScrollItem reads this
						// flag when the EVENT toggle is active.
						CEnhancementFragments.SetEventFlag(m_lstEvent);

						StartSetScrollItem();

						var data = DConstDef.GetData("player_fragment_possession_max");
						if ((null != data))
						{
							// Shows the owned count from CFragments against the possession limit,
							// using 300 when the constant has no integer.
							long filter_cnt = data.GetInteger(300);
							var obj = this.transform.Find("Header_Title/Title/Img_Base_Pos/Txt_Pos").gameObject;
							obj.SetActive( true );
							obj.GetComponent<TextMeshProUGUI>().text = string.Format( "所持 {0}/{1}", CFragments.m_ListParam.Count, filter_cnt );
						}

						{
							var obj = this.transform.Find("Contents/Bottom/Number_Select").gameObject;
							obj.SetActive(true);
						}

						{
							var obj = this.transform.Find("Contents/Bottom/Number_Select/Txt_All_Num").gameObject;
							obj.GetComponent<TextMeshProUGUI>().text = string.Format("/{0}", SELECT_MAX);
						}

						m_tmpSelectCount.text = m_SelectCount.ToString();

						m_btnOk.Interactable(false);
						m_btnReset.Interactable(false);

						m_Mode = MODE.SELECT;
					}
					break;
				// Buttons are polled only in this mode, so taps do nothing during dialogs, detail
				// view or rebuilds.
				case MODE.SELECT:
					m_BtnCtr.Update();
					m_IconBtnCtr.Update();
					break;
				case MODE.SELL_SELECT:
					// On cancel, the selection is kept and input resumes. On a completed sale, the
					// sold icons and their buttons are removed, the selection is cleared, and
					// API_RES refetches the list.
					if(m_SellSelect.IsEnd())
					{
						if(m_SellSelect.IsCancel())
						{
							m_Mode = MODE.SELECT;
						}
						else
						{
							// 選択アイテムの削除
							for(int i = 0; i <  m_lstSelect.Count; i++)
							{
								var item_t = m_Content.Find(m_lstSelect[i]);
								m_IconBtnCtr.DelButton(item_t.name);
								if(item_t != null)
								{
									Destroy(item_t.gameObject);
								}
							}

							m_lstSelect.Clear();
							DispUpdate();

							// 再Item取得
							m_Mode = MODE.API_RES;
						}
					}
					break;

				case MODE.DETAIL_WAIT:
					// Waits for the detail scene to load before watching for it to unload.
					var scene = SceneManager.GetSceneByName( "FragmentDetail" );
					if( true == scene.IsValid() )
					{
						m_Mode = MODE.DETAIL;
					}
					break;
				case MODE.DETAIL:
					// Once the detail scene is gone, applies the protection flag the detail view
					// may have changed to the param and its icon, then returns to the mode saved
					// at the long press.
					if( false == SceneManager.GetSceneByName( "FragmentDetail" ).IsValid() )
					{
						var param = CEnhancementFragments.GetParam( m_strDetailKey );
						param.m_bLock = (param.m_Fragment.m_PrtcFlag == 1);
						SetIconLock( m_Content.Find( m_strDetailKey ), param.m_bLock );
						m_Mode = m_ModeOld;
					}
					break;
			}
		}

		//=============================================================================
		// アンドロイドの戻るボタンを押した場合のキー処理
		// 戻る基本は、ボタン↑を呼ぶ方がいい！

		private void _BackKey()
		{
			// The back key acts only in SELECT, so it is ignored during dialogs, detail view or
			// rebuilds.
			if (m_Mode == MODE.SELECT)
			{
				// 戻るＳＥ
				CSound.PlaySE(CSnddef.SE_CANCEL);
				m_Result = RESULT.BACK;
			}
		}

		//=====-==============================================
		// ボタンのコールバック関数

		// ボタンのコールバック
		private void _PushButton(CButton i_Btn)
		{
			// Named keys belong to the header and footer buttons. Any other key is an icon button
			// whose key is a fragment's unique ID.
			switch (i_Btn.m_Key)
			{
				case m_strBackBtn:
					this._BackKey();
					break;
				case m_strGuideBtn:
					CGuideWindow.Create(GENERAL_GUIDE_ID);
					CSound.PlaySE(CSnddef.SE_OK);
					break;
				case m_strOkBtn:
					// With nothing selected, OK does nothing. Otherwise the selection list is
					// handed to the sell dialog.
					if (0 < m_lstSelect.Count)
					{
						m_Mode = MODE.SELL_SELECT;
						m_SellSelect = CFragmentSell.GetSellSelect();
						m_SellSelect.Open( m_lstSelect );
						CSound.PlaySE(CSnddef.SE_OK);
					}
					break;
				case m_strResetBtn:
					// Reset is ignored while the sell dialog is open.
					if (m_Mode != MODE.SELL_SELECT)
					{
						CSound.PlaySE(CSnddef.SE_CANCEL);
						m_lstSelect.Clear();
						DispUpdate();
					}
					break;
				case m_strLockBtn:
					CSound.PlaySE(CSnddef.SE_OK);
					if (m_bLockMode)
					{
						// Leaving lock mode is blocked while a request is in flight. Otherwise the
						// changed flags are sent right away, without waiting for the reply, and
						// the gray tint is removed.
						if (CNetworkRequest.isStatusConnecting)
						{ break; }

						i_Btn.SetSwitch(false);
						m_bLockMode = false;
						List<string> lstLock = new List<string>();
						List<string> lstUnlock = new List<string>();
						foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.GetList())
						{
							if (param.m_Fragment.m_PrtcFlag != param.m_PrtcFlag)
							{
								if (param.m_Fragment.m_PrtcFlag == 0)
								{
									lstUnlock.Add(param.m_Fragment.m_PossessionID);
								}
								else
								{
									lstLock.Add(param.m_Fragment.m_PossessionID);
								}
							}
						}
						string[] locks = lstLock.ToArray();
						string[] unlocks = lstUnlock.ToArray();
						if (0 < locks.Length + unlocks.Length)
						{
							CNetworkRequest.ReqApiFragmentProtect(locks, unlocks);
						}
						SetLockIconAllDark(false);
						m_Mode = MODE.SELECT;
					}
					else
					{
						// Entering lock mode clears the selection, tints protected icons gray and
						// retakes the flag snapshot, so only toggles made from now on count as
						// changes.
						i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
						i_Btn.SetSwitch(true);
						SetLockIconAllDark(true);
						m_lstLock.Clear();
						m_lstUnlock.Clear();
						m_lstSelect.Clear();
						DispUpdate();
						m_bLockMode = true;
						foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.GetList())
						{
							param.m_PrtcFlag = param.m_Fragment.m_PrtcFlag;
						}
					}
					break;
				case m_strEventAllBtn:
					CSound.PlaySE(CSnddef.SE_OK);
					// Toggles between showing all fragments and only event fragments. The rebuild
					// applies the new visibility rule.
					if (m_EventAll == EVENT_ALL.ALL)
					{
						m_EventAll = EVENT_ALL.EVENT;
						i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
						i_Btn.SetSwitch(true);
					}
					else
					{
						m_EventAll = EVENT_ALL.ALL;
						i_Btn.SetSwitch(false);
					}
					StartSetScrollItem();

					break;
				case m_strSortBtn:
					CSound.PlaySE(CSnddef.SE_OPEN);
					m_SortDialog.Open(m_SortUsage, m_SortMode, m_SortBtn , _OnEndSortDialog);
					break;

				case m_strFillterBtn:
					CSound.PlaySE( CSnddef.SE_OPEN );
					m_FilterDialog.Open(
						i_Btn, 
						m_FilterRarity, 
						m_FilterCharaType, 
						m_FilterParam, 
						m_FilterAtkCat, 
						m_OpusCategory,
						m_FilterFragmRelease,
						m_FilterFragmType,
						_OnEndFilterDialog );
					break;

				case m_strLargeSmallBtn:
					CSound.PlaySE(CSnddef.SE_OK);
					// Flipping the order re-sorts without re-filtering, then rebuilds the icons
					// and refreshes the badges.
					m_Order = m_SortOrderButton.Toggle();
					CEnhancementFragments.Sort(m_SortMode, m_Order);
					StartSetScrollItem();
					DispUpdate();
					break;

				default:
					if (m_bLockMode)
					{
						if (CNetworkRequest.isStatusConnecting)
						{ break; }

						// In lock mode a tap flips the pending lock state, both on the param and
						// on the fragment's flag (1 locked, 0 unlocked). The server is updated
						// only when lock mode is left or SetNetworkRequest runs.
						var icon_t = m_Content.Find(i_Btn.m_Key);
						var param = CEnhancementFragments.GetParam(i_Btn.m_Key);
						if (param.m_bLock)
						{
							CSound.PlaySE(CSnddef.SE_CANCEL);
							param.m_bLock = false;
							SetIconLock(icon_t, param.m_bLock);
							param.m_Fragment.m_PrtcFlag = 0;
						}
						else
						{
							CSound.PlaySE( CSnddef.SE_ERROR );
							param.m_bLock = true;
							SetIconLock(icon_t, param.m_bLock);
							param.m_Fragment.m_PrtcFlag = 1;
						}
					}
					else
					{
						var param = CEnhancementFragments.GetParam(i_Btn.m_Key);
						var idx = m_lstSelect.IndexOf(i_Btn.m_Key);
						// A fragment can be added only if the selection is below SELECT_MAX, it is
						// unprotected, and it is not equipped in either slot. For example, with
						// 100 of 100 selected, taps on unselected icons do nothing. Tapping a
						// selected icon removes it.
						if (idx == -1)
						{
							if ((m_lstSelect.Count < SELECT_MAX) && 
								(param.m_Fragment.m_PrtcFlag == 0) &&
								 false == param.m_Fragment.m_FragmEquip &&
								 false == param.m_Fragment.m_SupportEquip )
							{
								m_lstSelect.Add(i_Btn.m_Key);
								CSound.PlaySE(CSnddef.SE_SELECT);
							}
						}
						else
						{
							m_lstSelect.RemoveAt(idx);
							CSound.PlaySE(CSnddef.SE_CANCEL);
						}
						// Pushes the new selection order into the params, so SetIcon can show the
						// right badge number.
						CEnhancementFragments.SetSelectNumber(m_lstSelect);
						DispUpdate();
					}
					break;
			}
		}

		/// <summary>
		/// A long press opens the detail view only for unselected icons. It records the icon's key
		/// and the current mode, so DETAIL can refresh that icon and return afterwards.
		/// </summary>
		private void _LongPushButton(CButton i_Btn)
		{
			if (m_lstSelect.IndexOf(i_Btn.m_Key) != -1 ) { return; }

			i_Btn.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
			var param = CEnhancementFragments.GetParam(i_Btn.m_Key);

			CHomeMode.AddSubMode( CHomeMode.EMode.FragmentDetail, 0 );
			CFragmentDetail.SetFragment( param.m_Fragment );
			m_strDetailKey = i_Btn.m_Key;
			m_ModeOld = m_Mode;
			m_Mode = MODE.DETAIL_WAIT;
			CSound.PlaySE( CSnddef.SE_OPEN );

			// Writes the pending lock state into the fragment before the detail view shows it.
			param.m_Fragment.m_PrtcFlag = param.m_bLock ? 1 : 0;
		}

		//=====-==============================================

		private void StartSetScrollItem()
		{
			// Only one rebuild coroutine runs at a time. A new request stops the old one and
			// starts over.
			if (null != m_HandleCoroutine)
			{
				StopCoroutine(m_HandleCoroutine);
				m_HandleCoroutine = null;
			}
			m_HandleCoroutine = SetScrollItem();
			StartCoroutine(m_HandleCoroutine);
		}

		/// <summary>
		/// Rebuilds in three phases, with a frame between each: create missing holders, reorder
		/// them to match list order, then set visibility and contents. For example, with 10 params
		/// and 2+6 children, a is 6 and four clones are added. Holders beyond the list count are
		/// left as they are.
		/// </summary>
		private IEnumerator SetScrollItem()
		{
			var lst_param = CEnhancementFragments.m_lstParam;
			int lst_count = lst_param.Count;

			// iTween対象ノードの構築
			{
				var a = m_Content.childCount - 2;
				int add_count = lst_count - a;
				for (int i = 0; i < add_count; ++i)
				{
					var obj = Object.Instantiate(m_ObjOrg, m_Content);
					obj.name = lst_param[i].m_strUniqueID;
					obj.SetActive( true );
				}
			}

			yield return null;

			// iTween対象の並び替え.
			{
				// Sibling indices start at 2, so the list order begins after the two leading
				// children.
				int i, j = 2;
				for (i = 0; i < lst_count; ++i)
				{
					m_Content.Find( lst_param[i].m_strUniqueID ).SetSiblingIndex( j++ );
				}
			}

			yield return null;

			// iTween対象へのパラメータ設定.
			{
				string obj = "Icon_Fragment_224x224.prefab";

				// 上の空白する箇所が入ったので、2からスタートする
				int idx = 2;
				for (int i = 0; i < lst_count; ++i)
				{
					CEnhancementFragments.CParameter param = lst_param[i];

					// 選択してるか、もしくはイベント設定で出力するか
					bool b_Visible = !param.m_bSelect && param.m_bDisp;
					// An icon is visible when it is unselected and passes the filter (m_bDisp). In
					// EVENT mode it must also be an event fragment.
					if(b_Visible && (m_EventAll == EVENT_ALL.EVENT))
					{
						b_Visible = param.m_bEvent;
					}

					var res_t = m_Content.GetChild( idx++ );
					res_t.gameObject.SetActive( b_Visible );

					// An empty holder gets its icon prefab only while it is active, and each load
					// yields a frame to spread the cost. Hidden empty holders stay empty until a
					// later rebuild shows them.
					if( res_t.childCount == 0 )
					{
						if( res_t.gameObject.activeSelf )
						{
							var item = SelbeDex.CResource.LoadPrefab( obj, res_t.name, res_t, EAssetBundleType.UI_Common );
							SetIcon(param, item);
							item = item.transform.parent.gameObject;	// アセットバンドルの生成したものは一階層余分に追加されてしまう
							yield return null;
						}
					}
					else
					{
						SetIcon( param, res_t.GetChild( 0 ).gameObject );
					}
				}
			}
		}

		// アイテムスクロールの中身のアイテム処理
		private void SetIcon(CEnhancementFragments.CParameter param, GameObject obj_icon)
		{
			// ここでオブジェクトにリストと対応させるためにstrUniqueIDを使う
			obj_icon.name = param.m_strUniqueID;

			// The icon is renamed to the unique ID so name lookups match the list. Its Animator is
			// turned off.
			Animator anim = obj_icon.GetComponent<Animator>();
			anim.enabled = false;
			Transform t = obj_icon.transform.Find("Object");

			// キャラクターアイコン
			CFragmentList.SetFragmentIcon(t, param, m_SortMode );

			CFragments.CParameter frag = param.m_Fragment;

			// 編成、サポート編成中
			t.Find("Text_Status_Set").gameObject.SetActive( frag.m_FragmEquip | frag.m_SupportEquip );

			// 選択された中に入っているか確認して選択ナンバーを払い出す
			if(-1 != param.m_SelectNumber)
			{
				t.Find("Badge_Select_Num").gameObject.SetActive(true);
				t.Find("Badge_Select_Num/Text_Num").gameObject.GetComponent<TextMeshProUGUI>().text = param.m_SelectNumber.ToString();
			}
			else
			{
				t.Find("Badge_Select_Num").gameObject.SetActive(false);
			}

			// In lock mode, every image except the lock icon is grayed when the fragment is
			// protected, and white otherwise.
			if( true == m_bLockMode )
			{
				string str_Lock = "Icon_Lock";
				//保護されているものはロック以外をグレー色に
				for( int i = 0; i < t.childCount; ++i )
				{
					var item = t.GetChild( i );
					if( item.name == str_Lock ) { continue; }
					var img = item.gameObject.GetComponent<UnityEngine.UI.Image>();
					if( null != img )
					{
						img.color = ( 0 == frag.m_PrtcFlag ? Color.white : Color.gray );
					}
				}
			}

			// Each name is registered with the icon controller only once, so refreshing an
			// existing icon does not add a duplicate button. The long-press handler is attached
			// here.
			if( null == m_IconBtnCtr.GetButton( obj_icon.name ) )
			{
				// アイコンボタン
				obj_icon.gameObject.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				m_IconBtnCtr.AddButton(obj_icon.name , obj_icon, _PushButton, null, null, null, _LongPushButton, null);
			}
		}

		/// <summary>
		/// Tints only protected fragments whose icon is loaded: gray when entering lock mode, white
		/// when leaving. Content children whose name has no param are skipped.
		/// </summary>
		private void SetLockIconAllDark( bool b_dark )
		{
			var func_col = b_dark ? Color.gray : Color.white;
			foreach( Transform item in m_Content )
			{
				var param = CEnhancementFragments.GetParam( item.name );
				if( null == param ) { continue; }
				if( 0 == param.m_Fragment.m_PrtcFlag ) { continue; }
				if( 0 == item.childCount ) { continue; }

				var t = item.GetChild( 0 ).Find( "Object" );
				UnityEngine.UI.Image img;
				foreach( Transform obj_t in t )
				{
					if( obj_t.name == "Icon_Lock" ){ continue; }
					img = obj_t.gameObject.GetComponent<UnityEngine.UI.Image>();
					if( null != img )
					{
						img.color = func_col;
					}
				}
			}
		}

		/// <summary>
		/// Shows the lock icon according to b_lock. The gray tint applies only in lock mode, so
		/// outside it the images always stay white.
		/// </summary>
		private void SetIconLock(Transform icon_t, bool b_lock)
		{
			var t = icon_t.GetChild( 0 ).Find( "Object" );
			var col = b_lock ? Color.gray : Color.white;
			col = m_bLockMode ? col : Color.white;
			UnityEngine.UI.Image img;
			var str_Lock = "Icon_Lock";
			foreach( Transform item in t )
			{
				if( item.name == str_Lock )
				{
					item.gameObject.SetActive( b_lock );
					continue;
				}
				img = item.gameObject.GetComponent<UnityEngine.UI.Image>();
				if( null != img )
				{
					img.color = col;
				}
			}
		}

		//----------------------
		//選択済みのアイテムに対して選択ナンバーを振る
		private void SelectNumberUpdate()
		{
			//ナンバー表示を全てオフに
			for(int i = 2; i < m_Content.childCount; ++i)
			{
				// First hides every badge, then redraws them from the selection, so removed
				// entries lose their number.
				var icon = m_Content.transform.GetChild(i);
				if(0 < icon.childCount)
				{
					icon.GetChild( 0 ).Find( "Object/Badge_Select_Num").gameObject.SetActive(false);
				}
			}

			long get_op = 0;
			long get_cube = 0;

			//ナンバー表示
			for(int i = 0; i < m_lstSelect.Count; ++i)
			{
				//対象アイコンの場所を特定してナンバーを表示
				for(int j = 2; j < m_Content.childCount; ++j)
				{
					var icon = m_Content.transform.GetChild(j);
					if(0 < icon.childCount && icon.name == m_lstSelect[i])
					{
						Transform t = icon.GetChild(0);
						t.Find("Object/Badge_Select_Num").gameObject.SetActive(true);
						var text_num = t.Find("Object/Badge_Select_Num/Text_Num").gameObject.GetComponent<TextMeshProUGUI>();
						text_num.text = (i + 1).ToString();
						break;
					}
				}

				//売却可能金額を演算する
				var param = CEnhancementFragments.GetParam( m_lstSelect[i] );
				// Each selected fragment adds the minimum amount of every entry in its rarity's
				// reward group. Entries whose category starts with "op" go to OP, all others to
				// cube. For example, two fragments whose group has OP min 100 and cube min 2 give
				// OP 200 and cube 4.
				var reward = DItemRewardGroup.GetData( param.m_RarityData.m_sRewardGroupID );
				if( null != reward )
				{
					for( int j = 0; j < reward.m_Reward.Length; ++j )
					{
						var reward_item = DItemSetting.GetData( reward.m_Reward[j].m_sID );
						if( null != reward_item )
						{
							if( true == reward_item.m_sCategorySelect.StartsWith( "op" ) )
							{
								get_op += reward.m_Reward[j].m_iMin;
							}
							else
							{
								get_cube += reward.m_Reward[j].m_iMin;
							}
						}
					}
				}
			}

			// The totals are clamped to the possession limits read in Init before display.
			if( m_OpLimit < get_op )
			{
				get_op = m_OpLimit;
			}
			m_tmpOP.text = SelbeDex.CString.ChangeCommaNumberL(get_op);

			if( m_CubeLimit < get_cube )
			{
				get_cube = m_CubeLimit;
			}
			m_tmpCube.text = SelbeDex.CString.ChangeCommaNumberL(get_cube);
		}

		private void DispUpdate()
		{
			// 各情報更新
			SelectNumberUpdate();

			// 選択キャラクターカウント更新
			m_tmpSelectCount.text = m_lstSelect.Count.ToString();

			// OK and Reset are enabled only while at least one fragment is selected.
			bool b_OkBtn = (0 < m_lstSelect.Count);
			m_btnOk.Interactable(b_OkBtn);
			m_btnReset.Interactable(b_OkBtn);
		}

		// アイコンを全て非表示
		private void IconAllOff()
		{
			foreach(Transform t in m_Content)
			{
				t.gameObject.SetActive( false );
			}
		}

		// ソートダイアログ終了時
		private void _OnEndSortDialog(CSortDialog.Method method)
		{
			// Does nothing if the method is unchanged. Otherwise it re-sorts, re-filters, saves
			// the setting immediately and rebuilds.
			if (m_SortMode != method)
			{
				m_SortMode = method;
				CEnhancementFragments.Sort(m_SortMode, m_Order);
				CEnhancementFragments.Filter(
					m_FilterRarity,
					m_OpusCategory,
					m_FilterFragmRelease,
					m_FilterFragmType );
				CUserSortMode.Save(m_SortUsage, m_SortMode, m_Order);
				StartSetScrollItem();
				DispUpdate();
			}
		}

		// フィルターダイアログ終了時
		private void _OnEndFilterDialog(
			CFilterDialog.RarityFlag rarity,
			CFriendFilter.FilterType characterType,
			CFilterDialog.ParameterFlag parameter,
			CFilterDialog.AttackCategoryFlag attack_category,
			HashSet<string> opus_category,
			CFilterDialog.FragmentReleaseFlag fragm_release,
			CFilterDialog.FragmentTypeFlag fragm_type)
		{
			// Only rarity, opus category, release and type are stored. The character-type,
			// parameter and attack-category arguments are not used, so those fields keep their
			// loaded values.
			m_FilterRarity = rarity;
			m_OpusCategory = opus_category;
			m_FilterFragmRelease = fragm_release;
			m_FilterFragmType = fragm_type;

			CEnhancementFragments.Sort(m_SortMode, m_Order);
			CEnhancementFragments.Filter(
				m_FilterRarity,
				m_OpusCategory,
				m_FilterFragmRelease,
				m_FilterFragmType );

			CUserFilterMode.Save(
				CFilterDialog.TYPE.FRAGMENT_SELL,
				m_FilterRarity,
				m_FilterCharaType,
				m_FilterParam,
				m_FilterAtkCat,
				m_OpusCategory,
				m_FilterFragmRelease,
				m_FilterFragmType);

			StartSetScrollItem();
			DispUpdate();
		}

		//=====-==============================================
		private enum EVENT_ALL
		{
			ALL   = 0,
			EVENT = 1
		}

		/// <summary>
		/// API_RES rebuilds the list once the network is idle, SELECT takes input, SELL_SELECT
		/// waits on the sale dialog, and DETAIL_WAIT and DETAIL track the detail scene.
		/// </summary>
		private enum MODE
		{
			API_RES,
			SELECT,
			SELL_SELECT,
			DETAIL_WAIT,
			DETAIL,
		}

		//=====-==============================================

		private enum RESULT
		{
			NONE, BACK, OK
		}
		private RESULT m_Result = RESULT.NONE;

		//=====-==============================================
		// 汎用ガイド
		private const string GENERAL_GUIDE_ID		= "guide_fragment_sell";
		//=====-==============================================

		const string m_strBackBtn = "Btn_Back_Horizontal";			// Back
		const string m_strGuideBtn = "Btn_Guide";                   //ガイド

		const string m_strOkBtn = "Btn_Select_Ok";
		CButton m_btnOk;
		const string m_strResetBtn = "Btn_Select_Reset";
		CButton m_btnReset;

		const string m_strLockBtn = "Btn_Lock";						//護衛対象用ボタン
        const string m_strEventAllBtn = "Btn_Event_or_All";

		const string m_strSortBtn = "Btn_Sort";
		const string m_strFillterBtn = "Btn_Filter";
		const string m_strLargeSmallBtn = "Btn_Large_to_Small";		// 「大>小」「小>大」
		/// <summary>
		/// m_BtnCtr holds the header and footer buttons, and m_IconBtnCtr holds one button per
		/// fragment icon keyed by unique ID. Both are polled only in SELECT.
		/// </summary>
		CButtonCtr m_BtnCtr = new CButtonCtr();
		CButtonCtr m_IconBtnCtr = new CButtonCtr();

		// アセットバンドルマネージャー
		CAssetBundleCollectorMonoBehaviour m_AssetBundleManager;

		EVENT_ALL m_EventAll;
		Transform m_Content;
		GameObject m_ObjOrg;

		List<DEventData> m_lstEvent = new List<DEventData>();

		TextMeshProUGUI m_tmpSelectCount;
		int m_SelectCount;
		int SELECT_MAX = 100;		//選択最大数

		/// <summary>
		/// Unique IDs in the order they were selected. This order sets the badge numbers and is
		/// handed to the sell dialog.
		/// </summary>
		List<string> m_lstSelect = new List<string>();

		TextMeshProUGUI m_tmpOP;
		long m_GetOP;
		TextMeshProUGUI m_tmpCube;
		long m_GetCube;

		long m_OpLimit;
		long m_CubeLimit;


		CFragmentSellSelect m_SellSelect;


		private MODE m_Mode;

		// ソート関連
		private CSortDialog.Usage m_SortUsage;	// ソート種別
		private CSortDialog.Method m_SortMode;	// ソート名
		CSortDialog m_SortDialog;				// ソートダイアログ
		CButton m_SortBtn;						// ソートボタン
		CSortOrderButton.Order m_Order = CSortOrderButton.Order.Descend;
		CSortOrderButton m_SortOrderButton;     // ソート順ボタンクラス.
		GameObject m_LargeSmallBtn;

		// フィルター関連
		CFilterDialog m_FilterDialog;						// フィルターダイアログコントローラー
		CFilterDialog.TYPE m_FilterType;					// フィルターダイアログ画面の種類
		CFilterDialog.RarityFlag m_FilterRarity;			// レア度による絞込.
		CFriendFilter.FilterType m_FilterCharaType;			// キャラならキャラタイプに使われます.
		CFilterDialog.ParameterFlag m_FilterParam;			// パラメータによる絞り込み.
		CFilterDialog.AttackCategoryFlag m_FilterAtkCat;	// 攻撃属性(キャラ専)
		CFilterDialog.FragmentReleaseFlag m_FilterFragmRelease;	// 解放状態
		CFilterDialog.FragmentTypeFlag m_FilterFragmType; // 欠片・秘奥具
		HashSet<string>	m_OpusCategory;						// 絞込用カテゴリーリスト

		COpusFilterDialog m_OpusDialog;                 // 作品絞り込みダイアログ
		CButton m_FilterBtn;                           // フィルターボタン

		//----------------------------
		// 護衛対象追加用の変数群
		private bool m_bLockMode;           //護衛対象用の専用モードに移行するフラグ
		private List<string> m_lstLock = new List<string>();
		private List<string> m_lstUnlock = new List<string>();

		//----------------------
		// 詳細用.
		private string m_strDetailKey;
		/// <summary>
		/// The mode to return to when the detail scene closes.
		/// </summary>
		private MODE m_ModeOld;

		// コルーチン
		private IEnumerator m_HandleCoroutine;
	}
}
