/*
 * Shows the player's fragments as a scrolling grid of icons, used for browsing, for picking an
 * enhancement target or for picking a fragment during party setting. Init prepares the canvas and
 * a template cell, and Start registers the header buttons and restores the saved sort and filter
 * choices. Update then runs a mode machine: SETTING0 waits for the network to be idle, rebuilds,
 * sorts and filters the shared CEnhancementFragments list, and starts a coroutine that creates,
 * orders and draws the cells; SELECT polls both button controllers. Taps and long presses set
 * m_Result and MODE.END, which the caller reads through GetResult before calling Restart or
 * ReturnDetail. In lock mode, protect flags change locally, and the difference from each
 * parameter's m_PrtcFlag snapshot is sent to the server when lock mode ends or the object is
 * destroyed.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SelbeDex;
using Obdanor.Feature;

namespace Galvarex.Home
{
public class CFragmentList : MonoBehaviour
{
	/// <summary>
	/// The live instance that the static SetNetworkRequest forwards to. Awake keeps the first
	/// instance; a later one destroys only its own component, not its GameObject.
	/// </summary>
	static private CFragmentList m_Instance;

	void Awake()
	{
		if( m_Instance != null )
		{
			GameObject.Destroy( this );
		}
		else
		{
			m_Instance = this;
		}
	}

	private void OnDestroy()
	{
		// Persists the current sort and filter choices so that the Load calls in Start restore
		// them next time. The lock difference is sent through CSystem.CoroutineStart, not through
		// this component's StartCoroutine, whose coroutines stop when the component is destroyed.
		CUserSortMode.Save(m_SortUsage, m_SortMode, m_Order);
		CUserFilterMode.Save(m_FilterType, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);

		// サーバーとロック設定の差分があれば、サーバーに送る
		CSystem.CoroutineStart(_SetNetworkRequest());
	}

	/// <summary>
	/// With no live instance the expression is null, so the caller only waits one frame. Otherwise
	/// Unity runs the yielded enumerator as a nested coroutine and resumes the caller when it ends.
	/// </summary>
	static public IEnumerator SetNetworkRequest()
	{
		yield return m_Instance?._SetNetworkRequest();
	}

	/// <summary>
	/// Compares each parameter's snapshot m_PrtcFlag with the fragment's current m_PrtcFlag. The
	/// snapshot is taken in Init, Restart, ReturnDetail and on entering lock mode. Example: a
	/// snapshot of 1 and a current 0 put the possession ID into the unlock list, and the reverse
	/// puts it into the lock list. Unchanged fragments are left out.
	/// </summary>
	private IEnumerator _SetNetworkRequest()
	{
		List<string> lst_lock = new List<string>();
		List<string> lst_unlock = new List<string>();
		foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.GetList())
		{
			if ( param.m_Fragment.m_PrtcFlag != param.m_PrtcFlag )
			{
				if ( param.m_Fragment.m_PrtcFlag == 0 )
				{
					lst_unlock.Add(param.m_Fragment.m_PossessionID);
				}
				else
				{
					lst_lock.Add(param.m_Fragment.m_PossessionID);
				}
			}
		}
	
		string[] locks = lst_lock.ToArray();
		string[] unlocks = lst_unlock.ToArray();
		// A request goes out only when at least one flag changed. It first waits out any request
		// already in flight, then waits for this one, so a caller that yields on this coroutine
		// resumes only after the reply.
		if( 0 < locks.Length + unlocks.Length)
		{
			yield return new WaitWhile(() => 
			{
				return Galvarex.Network.CNetworkRequest.isStatusConnecting;
			});
			CNetworkRequest.ReqApiFragmentProtect(locks, unlocks);
			yield return new WaitWhile(() => 
			{
				return Galvarex.Network.CNetworkRequest.isStatusConnecting;
			});
		}
	}
	//抽象化(ビューリストと切り分ける)
	public void Init(CAssetBundleCollectorMonoBehaviour collector, TYPE type, Transform canvas)
	{
		// Start reads m_RootUI and the button controllers prepared here, so Init has to be called
		// before Unity runs Start. The canvas must contain SafeArea/Object_List.
		m_AssetBundleManager = collector;

		m_Type		= type;
		m_Canvas	= canvas;
		m_RootUI	= m_Canvas.Find("SafeArea/Object_List");

		// 所持数表示部非表示
		m_RootUI.Find("Title_List_Fragment/Base_possession/Text_possession").gameObject.SetActive(false);

		m_BtnCtr.Initialize( m_Canvas.gameObject.GetComponent<RectTransform>() );
		m_IconBtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

		// スクロール内のObject設定
		m_Content = m_RootUI.Find("Scroll View/Viewport/Content");
		// The content area begins with two template children. The character template is destroyed.
		// The fragment template becomes m_ObjOrg, an empty cell with no first child, Button or
		// Animator. A freshly loaded icon prefab is then added hidden. Destroy is deferred to the
		// end of the frame, so from then on sibling indices 0 and 1 hold m_ObjOrg and the hidden
		// prefab. That is why every cell loop starts at index 2.
		GameObject.Destroy(m_Content.Find("Icon_Chara_224x224").gameObject);
		m_ObjOrg = m_Content.Find("Icon_Fragment_224x224").gameObject;
		GameObject.Destroy(m_ObjOrg.transform.GetChild(0).gameObject);
		GameObject.Destroy(m_ObjOrg.GetComponent<Button>());
		GameObject.Destroy(m_ObjOrg.GetComponent<Animator>());
		// A top-left pivot makes every cell cloned from m_ObjOrg anchor from its top-left corner.
		m_ObjOrg.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
		CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "icon", m_Content, UtDefine.EAssetBundleType.UI_Common).SetActive(false);
		m_ObjOrg.SetActive(false);

		m_RootUI.Find("Title_List_Fragment").gameObject.SetActive(true);
		m_RootUI.Find("Title_List_Chara").gameObject.SetActive(false);

		// Only the enhancement variant retitles the header; browsing and party setting keep the
		// prefab's title.
		if (m_Type == TYPE.F_ENHANCE)
		{
			m_RootUI.Find("Title_List_Fragment/Text_Title_Fragment").gameObject.GetComponent<TextMeshProUGUI>().text = "フラグメント強化";
		}

		m_Evacuation = CGameObjCtr.Create(m_RootUI, "Evacuation", UtDefine.ELayer.Default);
		m_Evacuation.SetActive(false);
		
		m_EventAll = EVENT_ALL.ALL;
		// Takes the initial protect-flag snapshot, so a later difference reports only changes made
		// after Init.
		foreach( var fg in CEnhancementFragments.GetList() )
		{
			fg.m_PrtcFlag = fg.m_Fragment.m_PrtcFlag;
		}
	}

	/// <summary>
	/// Stays NONE while the list is in use. It becomes SELECTED, DETAIL or END together with
	/// MODE.END.
	/// </summary>
	public RESULT GetResult()
	{
		return m_Result;
	}

	/// <summary>
	/// Reopens the list after the caller's screen returns. lst_consumed holds the unique IDs of
	/// cells to remove, for example fragments used up as material. Cells are named by unique ID, so
	/// the first name match is removed from the icon controller and destroyed.
	/// </summary>
	public void Restart(List<string> lst_consumed = null)
	{
		m_Canvas.gameObject.SetActive(true);

		m_bLongPush = false;
		m_Result = RESULT.NONE;
		if( lst_consumed != null )
		{
			// Counted before any Destroy. Because destruction is deferred, indices up to all_count
			// stay valid for the rest of this frame.
			int all_count = m_Content.childCount;

			foreach( string id in lst_consumed )
			{
				for (int i = 2; i < all_count; i++)
				{
					Transform tf = m_Content.GetChild(i);
					if(tf.name == id)
					{
						m_IconBtnCtr.DelButton(tf.name);
						GameObject.Destroy(tf.gameObject);
						break;
					}
				}
			}

			// Redraws the currently selected fragment's cell from its current parameter, since
			// that fragment's data may have changed on the other screen.
			var param = CEnhancementFragments.GetParam(m_strSelectID);

			for (int i = 2; i < all_count; i++)
			{
				Transform tf = m_Content.GetChild(i);
				if (tf.name == m_strSelectID)
				{
					SetIcon(param, tf.GetChild(0).gameObject);
					break;
				}
			}
		}

		// This count still includes the cells destroyed above, because they disappear only at the
		// end of the frame.
		int count = m_Content.childCount;

		for ( int i = 2; i < count; i++)
		{
			Transform tf = m_Content.GetChild(i);
			var param = CEnhancementFragments.GetParam(tf.name);
			if (null != param)
			{
				param.m_PrtcFlag = param.m_Fragment.m_PrtcFlag;
				// Cells that were never shown have no icon child yet, because SetScrollItem loads
				// icons only for active cells, so they are skipped here.
				if (tf.childCount != 0)
				{
					tf.GetChild(0).Find("Object/Icon_Lock").gameObject.SetActive(param.m_PrtcFlag != 0);
				}
			}
		}
		
		// On the next Update, SETTING0 rebuilds, sorts and filters the list and refills the grid.
		m_Mode = MODE.SETTING0;
	}

	/// <summary>
	/// Runs after the detail screen closes. m_bLock is re-derived from the fragment's protect flag,
	/// where 1 means locked. If that flag did not change, nothing is redrawn. Example: m_bLock was
	/// false and m_PrtcFlag is now 1, so m_bLock becomes true and the cell is redrawn with its lock
	/// mark.
	/// </summary>
	public void ReturnDetail()
	{
		m_bLongPush = false;
		m_Result = RESULT.NONE;
		m_Mode = MODE.SELECT;

		int count		= m_Content.childCount;
		var parambak	= CEnhancementFragments.GetParam(m_strSelectID);
		bool b_lock_bak = parambak.m_bLock;
		parambak.m_bLock = parambak.m_Fragment.m_PrtcFlag == 1 ? true : false;

		if (b_lock_bak == parambak.m_bLock) return;

		for ( int i = 2; i < count; i++)
		{
			Transform tf = m_Content.GetChild(i);
			if ( tf.name == parambak.m_strUniqueID )
			{
				SetIcon(parambak, tf.GetChild(0).gameObject);
				// Re-snapshotting here keeps a lock change that the detail screen already applied
				// out of the next difference sent to the server.
				parambak.m_PrtcFlag = parambak.m_Fragment.m_PrtcFlag;

				// ロックモード時の見た目変更
				if (m_bLockMode)
				{
					// IsFragmentMax is passed as b_select_ng, so a maxed fragment stays grey even
					// after it is unlocked.
					SetIconLock(tf, parambak.m_bLock, parambak.IsFragmentMax());
				}
				break;
			}
		}
	}

	//
	//Coroutine Scroll
	//
	private void StartSetScrollItem()
	{
		// Stops any fill still in progress first, so two coroutines never interleave on the same
		// cells.
		StopSetScrollItem();
		m_HandleCoroutine = SetScrollItem();
		StartCoroutine(m_HandleCoroutine);
	}
	private void StopSetScrollItem()
	{
		if(m_HandleCoroutine != null)
		{
			StopCoroutine(m_HandleCoroutine);
			m_HandleCoroutine = null;
		}
	}

	/// <summary>
	/// Fills the grid in three steps with a frame between them: create missing cells, reorder cells
	/// to match list order, then draw or lazily load each icon.
	/// </summary>
	private IEnumerator SetScrollItem()
	{
		var lst_param = CEnhancementFragments.m_lstParam;

		int lst_count = lst_param.Count;


		int childs = m_Content.childCount - 2;

		{
			// Example: 10 parameters and 7 existing cells give 3 clones, named after parameters 0
			// to 2. A difference of zero or less creates nothing.
			int diff = lst_count - childs;
			for (int i = 0; i < diff; i++)
			{
				var obj = Instantiate(m_ObjOrg, m_Content);
				obj.name = lst_param[i].m_strUniqueID;
				obj.SetActive(true);
			}
		}

		// After this frame, the deferred Destroy calls from Init or Restart have taken effect, so
		// child indices count only the templates and real cells.
		yield return null;

		{
			int sibling_idx = 2;

			for (int i = 0; i < lst_count; i++)
			{
				// Moves each parameter's cell to sibling index 2 + i, so child order follows the
				// current sort. Find returns the first child with that name.
				m_Content.Find(lst_param[i].m_strUniqueID).SetSiblingIndex(sibling_idx++);
			}
		}
		yield return null;

		// タイミングによって操作対象を逆不参照する可能性が０ではない
		bool b_campaign_all = false;
		// The first reinforce campaign that is either all-fragment "ON" or names a target fragment
		// ID decides the marking. All-fragment marks every parameter; a target ID marks only the
		// fragments whose m_ID equals it.
		string str_campaign_flg = "";
		if(CCampaign.IsFragmentReinforceExist())
		{
			foreach(CCampaign.CInformation camp_info in CCampaign.GetReinforceInfoList())
			{
				if(camp_info.m_ReinforceCamp.m_Data.m_sAllFragment == "ON")
				{
					b_campaign_all = true;
					break;
				}
				else if(camp_info.m_ReinforceCamp.m_Data.m_sTgtFragmentID != "")
				{
					str_campaign_flg = camp_info.m_ReinforceCamp.m_Data.m_sTgtFragmentID;
					break;
				}
			}
		}

		// バンドルの.bundleは省略されていることに注意
		string str_prefab = "Icon_Fragment_224x224.prefab";

		// Starts at 2 to match the sibling order set above, so child idx belongs to parameter i.
		int idx = 2;

		// Elements removed from the inner node of each newly loaded icon, because this list does
		// not use them.
		string[] delete_objs = {
			"Bonus_character",
			"Icon_Limit_Step",
			"Text_Cost",
			"Badge_Select_Num",
			"Text_Status_Release",
			"Text_Status_Strengthen",

			"Bonus_character",
		};

		for (int i = 0; i < lst_count; i++)
		{
			var param = lst_param[i];

			// A parameter is visible when m_bDisp is set, and in event mode also only when
			// m_bEvent is set. Example: m_bDisp true, event mode and m_bEvent false hides the
			// cell.
			bool b_active = param.m_bDisp;
			if (b_active && m_EventAll == EVENT_ALL.EVENT)
			{
				b_active = param.m_bEvent;
			}
			// Reset on every pass, so a campaign that has ended clears the flag.
			param.m_bCampaign = b_campaign_all;
			if (str_campaign_flg != "" && str_campaign_flg == param.m_Fragment.m_ID)
			{
				param.m_bCampaign = true;
			}

			Transform tf		= m_Content.GetChild(idx++);
			tf.gameObject.SetActive(b_active);

			// An empty cell gets its icon only when it is active, so hidden cells stay empty until
			// a later pass shows them. A cell that already has an icon is only redrawn.
			if (tf.childCount == 0)
			{
				if (tf.gameObject.activeSelf)
				{
					var obj = CResource.LoadPrefab(str_prefab, tf.name, tf, UtDefine.EAssetBundleType.UI_Common);


					for (int j = 0; j < delete_objs.Length; j++)
					{
						GameObject.Destroy(obj.transform.GetChild(0).Find(delete_objs[j]).gameObject);
					}

					SetIcon(param, obj);

					// チップバグの回避　親を変える前と後とでサイズが違うと変な感じになることがある
					obj = obj.transform.parent.gameObject;
					// Yields one frame per newly loaded icon, so the loading is spread over
					// several frames.
					yield return null;
				}
			}
			else
			{
				SetIcon(param, tf.GetChild(0).gameObject);
			}
		}
	}

	/// <summary>
	/// Names the icon after the unique ID, which also becomes its button key, and stops its
	/// Animator. It then draws the icon with the current sort mode's text. It greys a maxed
	/// fragment in the enhancement list, and greys a locked fragment while lock mode is on. Colors
	/// are only ever set to grey here; turning them back to white is done by SetLockIconAllDark and
	/// SetIconLock.
	/// </summary>
	private void SetIcon(CEnhancementFragments.CParameter param, GameObject obj_icon)
	{
		obj_icon.name = param.m_strUniqueID;
		obj_icon.GetComponent<Animator>().enabled = false;

		// m_SetIcon is scratch storage that every call overwrites before reading.
		m_SetIcon.t = obj_icon.transform.Find("Object");

		if (!m_SetIcon.t.gameObject.activeSelf)
		{
			m_SetIcon.t.gameObject.SetActive(true);
		}

		SetFragmentIcon(m_SetIcon.t, param, m_SortMode);

		// 強化レベル上限に達している場合
		if( m_Type == TYPE.F_ENHANCE && param.IsFragmentMax())
		{
			for (int fi = 0; fi < m_SetIcon.t.childCount; fi++)
			{
				m_SetIcon.obj = m_SetIcon.t.GetChild(fi).gameObject;
				// ロックマークの時は、影響を受けたくない
				if (m_SetIcon.obj.name != "Icon_Lock")
				{
					m_SetIcon.img = m_SetIcon.t.GetChild(fi).gameObject.GetComponent<Image>();
					if (m_SetIcon.img != null)
					{
						m_SetIcon.img.color = Color.gray;
					}
				}
			}
		}

		m_SetIcon.fragment = param.m_Fragment;

		// Nonzero m_PrtcFlag means protected, so the lock mark is shown.
		m_SetIcon.obj_lock = m_SetIcon.t.Find("Icon_Lock").gameObject;
		m_SetIcon.obj_lock.SetActive(m_SetIcon.fragment.m_PrtcFlag != 0);
		if (m_SetIcon.obj_lock.activeSelf && m_bLockMode)
		{
			for (int fi = 0; fi < m_SetIcon.t.childCount; fi++)
			{
				m_SetIcon.obj = m_SetIcon.t.GetChild(fi).gameObject;
				// ロックマークの時は、影響を受けたくない
				if (m_SetIcon.obj.name != "Icon_Lock")
				{
					m_SetIcon.img = m_SetIcon.obj.GetComponent<Image>();
					if (m_SetIcon.img != null)
					{
						m_SetIcon.img.color = Color.gray;
					}
				}
			}
		}

		// "Set" is shown when the fragment is equipped either as a fragment or as support.
		m_SetIcon.t.Find("Text_Status_Set").gameObject.SetActive(m_SetIcon.fragment.m_FragmEquip || m_SetIcon.fragment.m_SupportEquip);

		// Registration is keyed by unique ID, so redrawing an existing cell reuses its button
		// instead of adding a second one. The tap handler is _PushButton and the long-press
		// handler is _LongPushButton.
		if (m_IconBtnCtr.GetButton(obj_icon.name) == null)
		{
			obj_icon.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
			m_IconBtnCtr.AddButton(obj_icon.name, obj_icon, _PushButton, null, null, null, _LongPushButton, null);
		}
	}

	public void SetSelectIndex(int index)
	{
		m_SelectIndex = index;
	}
	public int GetSelectedIndex()
	{
		return m_SelectIndex;
	}
	/// <summary>
	/// The unique ID of the fragment last chosen by a tap or a long press; the caller reads it
	/// after a SELECTED or DETAIL result.
	/// </summary>
	public string GetSelectID()
	{
		return m_strSelectID;
	}

	private void SetFragmentBrowsingList()
	{
	}

	/// <summary>
	/// A sprite cache with scratch fields, held in one static instance. GetSpr searches linearly by
	/// name alone. On a miss it loads the sprite from the CommonUI atlas or from an asset bundle
	/// and caches it, even when the result is null, so a missing image is looked up only once.
	/// Entries are only ever added.
	/// </summary>
	public class CSetFragmentIcon
	{
		public class CSpr
		{
			public string name;
			public Sprite spr;
		}
		private List<CSpr> m_lstSpr = new List<CSpr>();

		public Sprite GetSpr(string name, bool b_cmnui, UtDefine.EAssetBundleType uitype = UtDefine.EAssetBundleType.UI_Data_Common_Icon)
		{
			for (int i = 0; i < m_lstSpr.Count; i++)
			{
				CSpr spr = m_lstSpr[i];
				if (spr.name != name) continue;
				return spr.spr;
			}

			{
				CSpr obj = new CSpr();
				obj.name = name;


				if( b_cmnui )
				{
					obj.spr = CGameWork.GetSpriteAtlasParts("CommonUI", obj.name);
				}
				else
				{
					obj.spr = CResource.LoadSpriteCreate(obj.name, uitype);
				}
				
				m_lstSpr.Add(obj);
				return obj.spr;
			}
		}

		public Galvarex.Game.CIconUtility.ERarityColor rarity_color;

		public string   str_image;
		public Sprite   spr;

		public GameObject o;
		public Transform tt;

		/// <summary>
		/// The size given to the limited-release mark whenever its sprite is found.
		/// </summary>
		public Vector2 size = new Vector2(102.0f, 32.0f);
	}

	private static CSetFragmentIcon m_SFI = new CSetFragmentIcon();

	//アイコンを設定する
	//(アイコン画像が存在しない場合
	//　エラーを出さず透明なイメージを表示)
	public static void SetFragmentIcon(Transform t, CEnhancementFragments.CParameter param, CSortDialog.Method method  = CSortDialog.Method.Unassign)
	{
		// The rarity string picks a color, and that color picks both the base and the frame
		// sprites from CommonUI.
		m_SFI.rarity_color	= CIconUtility.GetRarityColor(param.m_Fragment.m_Data.m_sRarity, 0);
		t.Find("Base").gameObject.GetComponent<Image>().sprite = m_SFI.GetSpr(CIconUtility.GetIconBase(m_SFI.rarity_color), true);


		// アイコン画像(CHARACTER)
		m_SFI.str_image		= param.m_Fragment.m_Data.m_sID + "/" + param.m_Fragment.m_Data.m_sImage + "_icon.png";
		m_SFI.spr				= m_SFI.GetSpr(m_SFI.str_image, false, UtDefine.EAssetBundleType.Fragment);
		t.Find("Icon_Thumbnail").gameObject.SetActive(m_SFI.spr != null);
		if (m_SFI.spr != null)
		{
			t.Find("Icon_Thumbnail").gameObject.GetComponent<Image>().sprite = m_SFI.spr;
		}
		t.Find("Frame").gameObject.GetComponent<Image>().sprite = m_SFI.GetSpr(CIconUtility.GetIconFrame(m_SFI.rarity_color), true);

		// リリース限定
		m_SFI.str_image = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", param.m_Fragment.m_Release);
		// The release value selects the limited-release sprite. When no sprite exists for that
		// value, the mark is hidden instead.
		m_SFI.spr = m_SFI.GetSpr(m_SFI.str_image, false);
		if( m_SFI.spr == null )
		{
			m_SFI.o = t.Find("Icon_Limit").gameObject;
			if( m_SFI.o.activeSelf )
			{
				m_SFI.o.SetActive(false);
			}
		}
		else
		{
			m_SFI.o = t.Find("Icon_Limit").gameObject;
			if (!m_SFI.o.activeSelf)
			{
				m_SFI.o.SetActive(true);
			}
			m_SFI.o.GetComponent<Image>().sprite = m_SFI.spr;
			m_SFI.o.GetComponent<RectTransform>().sizeDelta = m_SFI.size;
		}

		// レアリティ
		m_SFI.str_image = string.Format("Rarity/com_ui_icon_rare_star_{0}.png", param.m_RarityData.GetRank());
		// The star sprite is chosen by rarity rank and is hidden when the rank has no image.
		m_SFI.spr = m_SFI.GetSpr(m_SFI.str_image, false);
		if( m_SFI.spr == null )
		{
			m_SFI.tt = t.Find("Icon_Rare");
			if (m_SFI.tt.gameObject.activeSelf)
			{
				m_SFI.tt.gameObject.SetActive(false);
			}
		}
		else
		{
			m_SFI.o = t.Find("Icon_Rare").gameObject;
			if (!m_SFI.o.activeSelf)
			{
				m_SFI.o.SetActive(true);
			}
			m_SFI.o.GetComponent<Image>().sprite = m_SFI.spr;
		}

		t.Find("Icon_Lock").gameObject.SetActive(param.m_Fragment.m_PrtcFlag != 0);

		m_SFI.o = t.Find("Text_Sort").gameObject;
		// Sort text appears only when a sort method is given; Unassign, the default, hides it.
		m_SFI.o.SetActive(method != CSortDialog.Method.Unassign);
		if(m_SFI.o.activeSelf)
		{
			m_SFI.o.GetComponent<TextMeshProUGUI>().text = CSortDialog.GetUIString(method, param.m_Fragment, param.m_Fragment.m_FragmDate);
		}

		t.Find("Icon_New").gameObject.SetActive(param.m_bNew);
	}


	/// <summary>
	/// Registers the tutorial as finished and raises m_bTutorialEnd for the TUTORIAL_END mode. Each
	/// connection check waits one frame at most, not until the connection finishes.
	/// </summary>
	IEnumerator TutorialEnd()
	{
		m_bTutorialEnd = false;

		// サーバー通信中は、何一つまともに動作しないから対応が面倒
		// タイミングによっては無限ループもあり得る
		if (CNetworkRequest.isStatusConnecting) yield return null;

		// 取得済みフラグの送信
		CNetworkRequest.ReqApiTutorialRegister(CFragmentEnhancement.TutorialCheckID);
		if (CNetworkRequest.isStatusConnecting) yield return null;

		m_bTutorialEnd = true;
	}

	void Start()
	{
		if (CFragmentEnhancement.IsTutorialClear())
		{
			// チュートリアルが終わっているなら、ハードウェアボタンも有効化
			m_BtnCtr.AddButton(m_strBackBtn, m_RootUI.Find(m_strBackBtn).gameObject, _PushButton, null, null).SetAndroidBackKey(()=> { _BackKey(); });
		}
		else
		{
			// チュートリアルが終わっていないなら、ハードウェアボタン無効化
			m_BtnCtr.AddButton(m_strBackBtn, m_RootUI.Find(m_strBackBtn).gameObject, _PushButton, null, null);
		}

		// The header holds the lock, event/all, sort, filter and order buttons. Their object names
		// double as the button keys checked in _PushButton.
		Transform tHeader = m_RootUI.Find("Content_Btn_Header");
		tHeader.Find(m_strLockBtn).gameObject.SetActive(true);

		m_BtnCtr.AddButton(m_strLockBtn, tHeader.Find(m_strLockBtn).gameObject, _PushButton, null, null);
		m_BtnCtr.AddButton(m_strEventAllBtn, tHeader.Find(m_strEventAllBtn).gameObject, _PushButton, null, null);
		m_SortBtn = m_BtnCtr.AddButton(m_strSortBtn, tHeader.Find(m_strSortBtn).gameObject, _PushButton, null, null);
		m_FilterBtn = m_BtnCtr.AddButton(m_strFillterBtn, tHeader.Find(m_strFillterBtn).gameObject, _PushButton, null, null);
		m_LargeSmallBtn = tHeader.Find(m_strLargeSmallBtn).gameObject;
		m_BtnCtr.AddButton(m_strLargeSmallBtn, m_LargeSmallBtn, _PushButton, null, null);

		m_RootUI.Find("Btn_Menu").gameObject.SetActive(false);

		// Looks for Canvas_Dialog among this scene's root objects. When it is found, its priority
		// is raised and the sort, filter and title dialogs are moved under its SafeArea. When it
		// is missing, the dialogs and the sort and filter state below are never set up.
		Scene scene = SceneManager.GetSceneByName(gameObject.scene.name);
		GameObject[] objs = scene.GetRootGameObjects();
		Transform sfTr = null;
		for (int i = 0; i < objs.Length; i++)
		{
			if (objs[i].name != "Canvas_Dialog") continue;
			Transform trCanvas = objs[i].transform;

			CCanvasOrder.SetPriority(trCanvas, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
			sfTr = trCanvas.Find("SafeArea");

			// ダイアログを再親子付け
			m_RootUI.Find("Window_Dialog_Sort").SetParent(sfTr);
			m_RootUI.Find("Window_Dialog_Filter").SetParent(sfTr);
			m_RootUI.Find("Window_Dialog_Appearance_Title").SetParent(sfTr);
			break;
		}
		if (sfTr != null)
		{
			// Browsing uses the inventory sort and filter settings. Enhancement, party setting and
			// any other type use the enhancement settings.
			if( TYPE.F_BROWSING == m_Type )
			{
				m_SortUsage = CSortDialog.Usage.InventoryFragment;
				m_FilterType = CFilterDialog.TYPE.FRAGMENT_INVENTORY;
			}
			else if(m_Type == TYPE.F_ENHANCE || m_Type == TYPE.F_PARTY_SETTING)
			{
				m_SortUsage = CSortDialog.Usage.StrengthenFragment;
				m_FilterType = CFilterDialog.TYPE.FRAGMENT_ENHANCEMENT;
			}
			else
			{
				m_SortUsage = CSortDialog.Usage.StrengthenFragment;
				m_FilterType = CFilterDialog.TYPE.FRAGMENT_ENHANCEMENT;
			}
			
			m_SortMode	= CSortDialog.GetDefault(m_SortUsage);
			// Restores the saved sort method and order through out parameters. OnDestroy and
			// _OnEndSortDialog save them again.
			CUserSortMode.Load(m_SortUsage, out m_SortMode, out m_Order);
			m_SortDialog = sfTr.Find("Window_Dialog_Sort").gameObject.AddComponent<CSortDialog>();
			CSortDialog.SetString(m_SortBtn, m_SortMode);

			m_SortOrderButton = m_LargeSmallBtn.gameObject.AddComponent<CSortOrderButton>();
			m_SortOrderButton.Set(m_Order);

			m_OpusDialog = sfTr.Find("Window_Dialog_Appearance_Title").gameObject.AddComponent<COpusFilterDialog>();

			m_FilterDialog = sfTr.Find("Window_Dialog_Filter").gameObject.AddComponent<CFilterDialog>();
			m_FilterDialog.Init(m_FilterType, m_OpusDialog);
			CUserFilterMode.Load(m_FilterType, out m_FilterRarity, out m_FilterCharaType, out m_FilterParam, out m_FilterAtkCat, out m_OpusCategory, out m_FilterFragmentRelease, out m_FilterFragmentType);
			CFilterDialog.SetButtonFace(m_FilterBtn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
		}

		// m_bTutorial becomes true only in SETTING0's tutorial branch, and m_bTutorial21 only when
		// the back-button cursor is shown.
		m_bTutorial = m_bTutorial21 = false;

		m_Mode = MODE.SETTING0;
	}

	/// <summary>
	/// Only SELECT passes input to the button controllers. Every other mode ignores taps, so after
	/// END the list stays frozen until Restart or ReturnDetail sets a new mode.
	/// </summary>
	void Update()
	{
		switch (m_Mode)
		{
		case MODE.SETTING0:
			// Retries on every frame until no request is in flight.
			if (CNetworkRequest.isStatusConnecting) break;

			// Rebuilds the list, sorts it and then filters it. The same sort-then-filter order is
			// used by the dialog callbacks.
			CEnhancementFragments.Set();
			CEnhancementFragments.Sort(m_SortMode, m_Order);
			CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);

			var lst_param = CEnhancementFragments.m_lstParam;
			int count = lst_param.Count;

			// Opens each fragment's image bundle before the fill coroutine loads the thumbnails.
			for (int i = 0; i < count; i++)
			{
				m_AssetBundleManager.OpenFragmentImageAssetBundle(lst_param[i].m_Fragment.m_Data);
            }

			List<CEvent.CInformation> lstEvent = CEvent.GetOpenEvent();
			m_lstEvent.Clear();
			foreach (CEvent.CInformation l in lstEvent)
			{
				m_lstEvent.Add(l.m_EventData);
			}
			CEnhancementFragments.SetEventFlag(m_lstEvent);

			StartSetScrollItem();
			// 上限表示
			{
				// The holding limit comes from a constant and falls back to 300. Example: 120
				// parameters show "所持 120/300".
				long n_fgmt_poss_max = DConstDef.GetData("player_fragment_possession_max")
										.GetInteger(300L);
				var obj = m_RootUI.Find("Title_List_Fragment/Base_possession/Text_possession").gameObject;
				obj.SetActive(true);
				obj.GetComponent<TextMeshProUGUI>().text = $"所持 {CEnhancementFragments.m_lstParam.Count}/{n_fgmt_poss_max}";
			}
			
			m_RootUI.Find("Scroll View").gameObject.SetActive(true);
			m_Mode = MODE.SELECT;

			m_TutorialType = 0;

			if( m_Type == TYPE.F_ENHANCE )
			{
				if( CFragmentEnhancement.IsTutorialClear() )
				{
					// A tutorial that was running earlier in this session leaves a cursor on the
					// back button. m_bTutorial21 lets the back key dismiss that cursor.
					if (m_bTutorial )
					{
						Obdanor.Feature.CButton button = m_BtnCtr.GetButton(m_strBackBtn);
						CTutorialCursor.FrameDescription frameDescription = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(258, 58), new Vector2(100, 0));
						m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Bottom, null, 0.5f, frameDescription);
						m_bTutorial21 = true;
					}
				}
				else
				{
					// The tutorial step is inferred from how many of the two tutorial fragments
					// the player owns. 5 and 1 gives type 1, 5 and 0 gives type 2, and 4 and 0
					// gives type 3. Any other count registers the tutorial as ended and waits in
					// TUTORIAL_END.
					int count10001 = 0;
					int count10002 = 0;
					foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.m_lstParam)
					{
						if (param.m_Fragment.m_Data.m_sID == "fra010001")
						{
							count10001++;
						}
						else if (param.m_Fragment.m_Data.m_sID == "fra010002")
						{
							count10002++;
						}
					}

					if (count10001 == 5 && count10002 == 1)
					{
						m_TutorialType = 1;
						m_bTutorial = true;
						m_Mode = MODE.TUTORIAL;
						// This break ends the SETTING0 case, so TUTORIAL runs on the next frame.
						break;
					}
					else if (count10001 == 5 && count10002 == 0)
					{
						m_TutorialType = 2;
						m_bTutorial = true;
						m_Mode = MODE.TUTORIAL;
						break;
					}
					else if (count10001 == 4 && count10002 == 0)
					{
						m_TutorialType = 3;
						m_bTutorial = true;
						m_Mode = MODE.TUTORIAL;
						break;
					}

					StartCoroutine(TutorialEnd());
					m_Mode = MODE.TUTORIAL_END;
				}
			}			

			break;
		case MODE.TUTORIAL:

			// Points the cursor at the first cell whose name starts with the tutorial fragment ID.
			// For types 2 and 3, cells at level 1 are skipped. If the matching icon has no button
			// yet, the mode stays TUTORIAL and the search repeats next frame.
			foreach (Transform tf in m_Content)
			{
				if (tf.name.StartsWith("fra010001"))
				{
					if( m_TutorialType == 2 || m_TutorialType == 3 )
					{
						// Lv1のとき以外
						var param = CEnhancementFragments.GetParam(tf.name);
						if( 1 == param.m_Fragment.m_Lv ) continue;
					}

					Obdanor.Feature.CButton button = m_IconBtnCtr.GetButton(tf.name);
					if (button == null) break;
					CTutorialCursor.FrameDescription frameDescription = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50, 50), new Vector2(0, 0));
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Top, null, 0.5f, frameDescription);
					m_Mode = MODE.SELECT;
					break;
				}
			}

			break;
		case MODE.TUTORIAL_END:
			// Waits for the TutorialEnd coroutine to raise its flag.
			if (!m_bTutorialEnd) break;
			m_Mode = MODE.SELECT;
			break;
		case MODE.SELECT:
			m_BtnCtr.Update();
			m_IconBtnCtr.Update();
			break;
		case MODE.SETTING1:
			break;
		case MODE.SORT:
			break;
		case MODE.FILLTER:
			break;
		case MODE.END:
			break;
		}
	}

	//
	//UI
	//
	void _BackKey()
	{
		if( m_TutorialCursor != null)
		{
			if(m_bTutorial21)
			{
				m_TutorialCursor.Deactivate();
				m_TutorialCursor = null;
			}
			else
			{
				return;
			}
		}

		if (m_Mode != MODE.SELECT) return;

		if (CHomeMode.m_CorotineExe)
		{
			return;
		}

		CSound.PlaySE(10001, false);

		m_Result	= RESULT.END;
		m_Mode		= MODE.END;
	}

	/// <summary>
	/// The release that ends a long press also arrives here; m_bLongPush swallows that one tap.
	/// </summary>
	void _PushButton(CButton i_Btn)
	{
		if( m_bLongPush )
		{
			m_bLongPush = false;
			return;
		}

		switch( i_Btn.m_Key )
		{
		case m_strBackBtn:
			_BackKey();
			break;		//戻る
		case m_strLockBtn:
			CSound.PlaySE(10000, false);
			// Leaving lock mode sends the lock difference without waiting for the reply. It is
			// skipped while a request is in flight, and the toggle then stays on.
			if (m_bLockMode) {

				if (CNetworkRequest.isStatusConnecting) break;
	
				i_Btn.SetSwitch(false);
				m_bLockMode = false;

				// ロック処理

				List<string> lst_lock = new List<string>();
				List<string> lst_unlock = new List<string>();
				foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.GetList()) {
					if (param.m_Fragment.m_PrtcFlag != param.m_PrtcFlag) {
						if (param.m_Fragment.m_PrtcFlag == 0) {
							lst_unlock.Add(param.m_Fragment.m_PossessionID);
						} else {
							lst_lock.Add(param.m_Fragment.m_PossessionID);
						}
					}
				}

				string[] locks		= lst_lock.ToArray();
				string[] unlocks	= lst_unlock.ToArray();
				if( 0 < locks.Length + unlocks.Length) {
					CNetworkRequest.ReqApiFragmentProtect(locks, unlocks);
				}

				// ロックコンストレイント解除
				SetLockIconAllDark(false);

				m_Mode = MODE.SELECT;
			} else {
				// ロックキー操作
				i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
				i_Btn.SetSwitch(true);

				SetLockIconAllDark(true);

				// Entering lock mode greys the locked icons and re-snapshots every flag, so the
				// later difference covers only the taps made in this session.
				m_lstLock.Clear();
				m_lstUnlock.Clear();
				m_bLockMode = true;

				foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.GetList()) {
					param.m_PrtcFlag = param.m_Fragment.m_PrtcFlag;
				}
			}
			break;
		case m_strEventAllBtn:
			CSound.PlaySE(10000, false);
			if( m_EventAll == EVENT_ALL.ALL )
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
			// Switching between all and event only changes which cells are visible, so only the
			// grid is refilled.
			StartSetScrollItem();
			break;
		case m_strSortBtn:
			CSound.PlaySE(10004, false);
			m_SortDialog.Open(m_SortUsage, m_SortMode, m_SortBtn, _OnEndSortDialog);
			break;
		case m_strFillterBtn:
			CSound.PlaySE(10004, false);
			m_FilterDialog.Open(i_Btn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType,_OnEndFilterDialog);
			break;
		case m_strLargeSmallBtn:
			CSound.PlaySE(10000, false);
			// Only the order flips, so the list is re-sorted without re-running the filter.
			m_Order = m_SortOrderButton.Toggle();
			CEnhancementFragments.Sort(m_SortMode, m_Order);
			StartSetScrollItem();
			break;
		default://アイコンをボタンで作っている場合はここから下に追加する
			{
				// Fragment cells use unique IDs as keys, and those all start with "fra"; any other
				// key is ignored.
				if (!i_Btn.m_Key.StartsWith("fra")) break;

				if (m_bLockMode) {
					if (CNetworkRequest.isStatusConnecting) break;

					Transform tParent = m_Content.Find(i_Btn.m_Key);
					var param = CEnhancementFragments.GetParam(i_Btn.m_Key);
					

					// A tap in lock mode writes the new protect flag, 0 or 1, straight to the
					// fragment. The server learns of it later through the difference. Unlocking
					// passes false for b_select_ng, so the icon turns white again.
					if (param.m_bLock)
					{
						CSound.PlaySE(10001, false);

						param.m_bLock = false;
						bool check = false;
						
						SetIconLock(tParent, param.m_bLock, check);
						param.m_Fragment.m_PrtcFlag = 0;
					}
					else
					{
						CSound.PlaySE(10017, false);

						param.m_bLock = true;
						SetIconLock(tParent, param.m_bLock);
						param.m_Fragment.m_PrtcFlag = 1;
					}
				}
				else
				{
					// ロックモード中じゃない
					if( TYPE.F_BROWSING == m_Type )
					{
						// Browsing looks the index up in m_lstParam and opens the detail screen.
						for (int i = 0; i < CEnhancementFragments.m_lstParam.Count; i++)
						{
							CEnhancementFragments.CParameter param = CEnhancementFragments.m_lstParam[i];
							if (i_Btn.m_Key == param.m_strUniqueID)
							{
								m_SelectIndex = i;
								m_strSelectID = param.m_strUniqueID;
								break;
							}
						}

						m_Result = RESULT.DETAIL;
						m_Mode = MODE.END;
					}
					else if( TYPE.F_PARTY_SETTING == m_Type )
					{
						// Party setting takes the index from GetList(), not from m_lstParam.
						var lst = CEnhancementFragments.GetList();
						for ( int i = 0; i < lst.Count; i++ )
						{
							if( i_Btn.m_Key == lst[i].m_strUniqueID )
							{
								m_SelectIndex = i;
								m_strSelectID = lst[i].m_strUniqueID;
								break;
							}
						}

						m_Result = RESULT.SELECTED;
						m_Mode = MODE.END;
					}
					else if( TYPE.F_ENHANCE == m_Type )
					{
						bool b_max = false;
						// Marks the tapped parameter as selected and clears its new flag;
						// parameters before it are unselected. A maxed fragment leaves the loop at
						// once, so it gets no index and no result.
						for (int i = 0; i < CEnhancementFragments.m_lstParam.Count; i++)
						{
							var param = CEnhancementFragments.m_lstParam[i];
							if ( i_Btn.m_Key == param.m_strUniqueID )
							{
								if( param.IsFragmentMax() )
								{
									b_max = true;
									break;
								}
								m_SelectIndex = i;
								m_strSelectID = param.m_strUniqueID;

								param.m_bNew = false;
								param.m_bSelect = true;
							}
							else
							{
								param.m_bSelect = false;
							}

							CEnhancementFragments.m_lstParam[i] = param;
						}

						if( b_max )
						{
							break;
						}

						// 決定アクションが終わる前にバックキー（？）を押して決定選択の中途を終えると、
						// 元の画面に戻った後強化用の画面に戻される可能性がある
						m_Canvas.gameObject.SetActive(false);

						// The fill is stopped so that it does not keep touching cells while the
						// canvas is hidden.
						StopSetScrollItem();

						m_Result = RESULT.SELECTED;
						m_Mode = MODE.END;

						if( m_TutorialCursor != null)
						{
							m_TutorialCursor.Deactivate();
							m_TutorialCursor = null;
						}
					}
					// A maxed fragment in the enhancement list has already left through the break
					// above, so it gets no sound.
					CSound.PlaySE(10000, false);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Ignored while a tutorial cursor is active. It copies m_bLock into the fragment's protect
	/// flag, true becoming 1 and false becoming 0, and then opens the detail screen for any list
	/// type.
	/// </summary>
	void _LongPushButton(CButton i_Btn)
	{
		if (m_TutorialCursor != null) return;

		m_bLongPush = true;

		i_Btn.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);

		for (int i = 0; i < CEnhancementFragments.m_lstParam.Count; i++)
		{
			CEnhancementFragments.CParameter param = CEnhancementFragments.m_lstParam[i];
			if (i_Btn.m_Key == param.m_strUniqueID)
			{
				m_SelectIndex = i;
				m_strSelectID = param.m_strUniqueID;

				param.m_Fragment.m_PrtcFlag = param.m_bLock ? 1 : 0;

				break;
			}
		}
		CSound.PlaySE(10004, false);
		m_Result = RESULT.DETAIL;
		m_Mode = MODE.END;
	}

	/// <summary>
	/// Recolors every loaded cell. When leaving dark mode, a maxed fragment in the enhancement list
	/// stays grey. In dark mode, a protected fragment is grey. Everything else turns white. The
	/// lock mark is never recolored. Cells without a parameter, such as the two templates, and
	/// cells without an icon are skipped.
	/// </summary>
	void SetLockIconAllDark(bool b_dark)
	{
		int count = m_Content.childCount;
		for (int ci = 0; ci < count; ci++)
		{
			var tContent = m_Content.GetChild(ci);
			var param = CEnhancementFragments.GetParam(tContent.name);
			if( param != null)
			{
				Transform tIcon = null;
				int icon_count = 0;

				const string icon_lock = "Icon_Lock";
				if (tContent.childCount == 0) {
					continue;
				}
				tIcon = tContent.GetChild(0).GetChild(0);
				if( tIcon == null ) continue;

				icon_count = tIcon.childCount;

				Transform tf;
				Image img;
				if (!b_dark && m_Type == TYPE.F_ENHANCE && param.IsFragmentMax())
				{
					//dark: false
					for (int icon_i = 0; icon_i < icon_count; icon_i++)
					{
						tf = tIcon.GetChild(icon_i);
						// ロックマークの時は、影響を受けたくない
						if (tf.name != icon_lock)
						{
							img = tf.gameObject.GetComponent<Image>();
							if (img != null)
							{
								img.color = Color.gray;
							}
						}
					}
				}
				else if (b_dark && param.m_Fragment.m_PrtcFlag != 0)
				{
					//dark: true
					for (int icon_i = 0; icon_i < icon_count; icon_i++)
					{
						tf = tIcon.GetChild(icon_i);
						// ロックマークの時は、影響を受けたくない
						if (tf.name != icon_lock)
						{
							img = tf.gameObject.GetComponent<Image>();
							if (img != null)
							{
								img.color = Color.gray;
							}
						}
					}
				}
				else
				{
					//dark: false
					for (int icon_i = 0; icon_i < icon_count; icon_i++)
					{
						tf = tIcon.GetChild(icon_i);
						// ロックマークの時は、影響を受けたくない
						if (tf.name != icon_lock)
						{
							img = tf.gameObject.GetComponent<Image>();
							if (img != null)
							{
								img.color = Color.white;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the lock mark when b_lock is true. Other images turn grey when b_lock or b_select_ng
	/// is set, and white otherwise. Example: b_lock false with b_select_ng true hides the mark but
	/// keeps the icon grey.
	/// </summary>
	private void SetIconLock(Transform icon_t, bool b_lock, bool b_select_ng = false)
	{
		Transform tIcon = icon_t.GetChild(0).GetChild(0);
		int icon_count = tIcon.childCount;
		Color set_col = b_lock ? Color.gray : Color.white;

		Transform tf;
		string lock_name = "Icon_Lock";
		Image img;
		for (int icon_i = 0; icon_i < icon_count; icon_i++)
		{
			tf = tIcon.GetChild(icon_i);

			// LOCKの場合は、自身の表示が反映される
			if (tf.name == lock_name)
			{
				tf.gameObject.SetActive(b_lock);
			}
			else
			{
				img = tf.gameObject.GetComponent<Image>();
				if (img != null)
				{
					img.color = b_select_ng ? Color.gray : set_col;
				}
			}
		}
	}

	private void _OnEndSortDialog( CSortDialog.Method method)
	{
		// Choosing the method already in use does nothing. Otherwise the list is re-sorted and
		// re-filtered in that order, saved and redrawn.
		if (m_SortMode != method )
		{
			m_SortMode = method;
			CEnhancementFragments.Sort(m_SortMode, m_Order);

			CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);

			CUserSortMode.Save(m_SortUsage, m_SortMode, m_Order);

			StartSetScrollItem();
		}
	}

	/// <summary>
	/// Filled from the open events in SETTING0 and used to set each parameter's event flag.
	/// </summary>
	private List<DEventData>			m_lstEvent		= new List<DEventData>();
	/// <summary>
	/// Replaced by the saved order in Start; the toggle button updates it later.
	/// </summary>
	private CSortOrderButton.Order		m_Order			= CSortOrderButton.Order.Descend;

	private List<string> m_lstLock = new List<string>();
	private List<string> m_lstUnlock = new List<string>();

	private void _OnEndFilterDialog(
		CFilterDialog.RarityFlag rarity,
		CFriendFilter.FilterType characterType,
		CFilterDialog.ParameterFlag parameter,
		CFilterDialog.AttackCategoryFlag attack_category,
		HashSet<string> opus_category,
		CFilterDialog.FragmentReleaseFlag fragm_release,
		CFilterDialog.FragmentTypeFlag fragm_type)
	{
		// All seven choices are stored and saved, but only rarity, opus category, release and
		// fragment type are passed to Filter.
		m_FilterRarity			= rarity;
		m_FilterCharaType		= characterType;
		m_FilterParam			= parameter;
		m_FilterAtkCat			= attack_category;
		m_OpusCategory			= opus_category;
		m_FilterFragmentRelease	= fragm_release;
		m_FilterFragmentType	= fragm_type;
		CEnhancementFragments.Sort(m_SortMode, m_Order);
		CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
		CUserFilterMode.Save(m_FilterType, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
		StartSetScrollItem();
	}

	/// <summary>
	/// SELECTED comes from a tap in the enhancement or party lists. DETAIL comes from a tap while
	/// browsing or from any long press. END comes from back.
	/// </summary>
	public enum RESULT
	{
		NONE,
		SELECTED,
		DETAIL,
		END,
	}

	/// <summary>
	/// Decides what a tap does and which sort and filter settings are used.
	/// </summary>
	public enum TYPE
	{
		F_BROWSING,
		F_ENHANCE,
		F_PARTY_SETTING
	}

	private enum EVENT_ALL
	{
		ALL, 
		EVENT,
	}
	/// <summary>
	/// NONE is the value before Start. Update acts only on SETTING0, TUTORIAL, TUTORIAL_END and
	/// SELECT; the other modes do nothing.
	/// </summary>
	enum MODE
	{
		NONE,
		API_RES,
		SETTING0,
		SETTING1,
		SELECT,
		SORT,
		FILLTER,
		END,
		TUTORIAL,
		TUTORIAL_END
	}

	/// <summary>
	/// One controller serves the header buttons. The other serves the fragment icons, keyed by
	/// unique ID.
	/// </summary>
	CButtonCtr		m_BtnCtr		= new CButtonCtr();
	CButtonCtr		m_IconBtnCtr	= new CButtonCtr();

	CFragmentList.TYPE	m_Type;

	CFragmentList.RESULT m_Result;

	CFragmentList.MODE m_Mode;
	
	/// <summary>
	/// These names are both the header objects' names and the button keys. They are const because
	/// _PushButton uses them as case labels.
	/// </summary>
	const string m_strBackBtn		= "Btn_Back_Horizontal";
	const string m_strLockBtn		= "Btn_Lock";
	const string m_strEventAllBtn	= "Btn_Event_or_All";
	const string m_strSortBtn		= "Btn_Sort";
	const string m_strFillterBtn	= "Btn_Filter";
	const string m_strLargeSmallBtn = "Btn_Large_to_Small";
	/// <summary>
	/// Raised by a long press and cleared by the next tap or by Restart and ReturnDetail.
	/// </summary>
	bool m_bLongPush				= false;
	EVENT_ALL m_EventAll			= EVENT_ALL.ALL;

	Transform					m_Canvas;
	Transform					m_RootUI;
    GameObject					m_ObjOrg;
	Transform					m_Content;
	GameObject					m_Evacuation;

	CSortDialog.Usage			m_SortUsage					= CSortDialog.Usage.StrengthenFragment;
	CSortDialog.Method			m_SortMode					= CSortDialog.Method.Unassign;
	CSortDialog					m_SortDialog				= null;
	CButton						m_SortBtn						= null;
	CSortOrderButton			m_SortOrderButton				= null;
	GameObject					m_LargeSmallBtn;

	CAssetBundleCollectorMonoBehaviour	m_AssetBundleManager	= null;

	/// <summary>
	/// The index at which the last chosen fragment was found in the list that its branch searched.
	/// </summary>
	public int					m_SelectIndex		= 0;
	string						m_strSelectID       = "";

	CFilterDialog				m_FilterDialog				= null;
	CFilterDialog.TYPE			m_FilterType				= CFilterDialog.TYPE.FRAGMENT_ENHANCEMENT;
	CFilterDialog.RarityFlag	m_FilterRarity				= CFilterDialog.RarityFlag.NONE;
	CFriendFilter.FilterType	m_FilterCharaType			= CFriendFilter.FilterType.None;
	CFilterDialog.ParameterFlag	m_FilterParam				= CFilterDialog.ParameterFlag.NONE;
	CFilterDialog.AttackCategoryFlag	m_FilterAtkCat		= CFilterDialog.AttackCategoryFlag.NONE;
	CFilterDialog.FragmentReleaseFlag	m_FilterFragmentRelease	= CFilterDialog.FragmentReleaseFlag.NONE;
	CFilterDialog.FragmentTypeFlag		m_FilterFragmentType	= CFilterDialog.FragmentTypeFlag.NONE;
	HashSet<string>				m_OpusCategory				= null;
	COpusFilterDialog			m_OpusDialog				= null;
	CButton						m_FilterBtn						= null;

	bool						m_bLockMode				= false;

	CTutorialCursor				m_TutorialCursor		= null;
	bool						m_bTutorial;
	bool						m_bTutorial21;
	public const string TutorialCheckID= "tutorial_fragment_enhancement"; // チュートリアル判定
	/// <summary>
	/// 0 means no tutorial, and 1 to 3 come from the tutorial fragment counts in SETTING0. Only
	/// types 2 and 3 skip level-1 cells when placing the cursor.
	/// </summary>
	public int					m_TutorialType			= 0;

	/// <summary>
	/// The running fill coroutine, kept so that a new fill can stop it first.
	/// </summary>
	IEnumerator					m_HandleCoroutine = null;

	private	SSetIcon			m_SetIcon;
	public struct SSetIcon
	{
		public Transform t;
		public UnityEngine.UI.Image img;
		public GameObject obj;
		public CFragments.CParameter fragment;
		public GameObject obj_lock;
	}

	/// <summary>
	/// False while TutorialEnd is running; TUTORIAL_END waits for it to become true.
	/// </summary>
	bool						m_bTutorialEnd			= false;
}
}
