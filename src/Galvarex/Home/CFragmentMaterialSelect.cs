/*
 * Shows a scrollable grid of owned fragments from which the player picks up to 30 materials to
 * feed into one target fragment, and reports the outcome as OK or BACK to a caller that polls
 * IsEnd, IsOk and IsBack. Init must run first to build the row template and button controllers,
 * then Open is called for each use; Start wires the header and footer buttons and the sort and
 * filter dialogs. Update runs a mode machine: START sorts, filters and rebuilds rows, TUTORIAL
 * places cursors, SELECT drives input, and DETAIL_WAIT and DETAIL follow the detail scene.
 * Selection state lives in lists: m_lstInfo mirrors CEnhancementFragments.m_lstParam, m_lstSelect
 * holds in-progress picks and m_lstSelected the confirmed ones. Protect toggles made in lock mode
 * are sent when lock mode is left, or by _SetNetworkRequest on exit and destroy.
 */
using DG.Tweening;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Obdanor.Feature;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Galvarex.Home
{
	public class CFragmentMaterialSelect : MonoBehaviour
	{
		/// <summary>
		/// Awake keeps the first instance and removes later components; the static
		/// SetNetworkRequest reaches the live screen through this field.
		/// </summary>
		private static CFragmentMaterialSelect m_Instance;

		/// <summary>
		/// Pairs a tutorial cursor with the name of the icon it points at; entries stay in
		/// m_lstTutorial until the required number of materials has been picked.
		/// </summary>
		public class CTutorial
		{
			public CTutorialCursor m_Cursor;
			public string m_strIconName;

			public CTutorial(CTutorialCursor cursor, string str_name)
			{
				m_Cursor = cursor;
				m_strIconName = str_name;
			}
		}

		/// <summary>
		/// For an icon that shows both the equipped label and the limit-break label, alternates
		/// which one is in front each time the equip label's tween starts rising again. A label is
		/// hidden by pushing it to z = -10000 rather than deactivating it, so both objects stay
		/// active.
		/// </summary>
		public class CEquipAndRelease
		{
			public string m_strObjName;
			private GameObject m_Equip;
			private GameObject m_Release;
			private RectTransform m_EquipRT;
			private RectTransform m_ReleaseRT;
			private DOTweenAnimation m_EquipDOTween;
			private DOTweenAnimation m_ReleaseDOTween;
			private bool m_bInOut;
			private float m_Percentage;
			private float per;
			private Vector3 pos;

			public CEquipAndRelease(string str_obj_name, GameObject eq, GameObject rel)
			{
				m_strObjName = str_obj_name;
				m_Equip = eq;
				m_Release = rel;
				m_Equip.SetActive(true);
				m_Release.SetActive(true);
				m_EquipRT = m_Equip.GetComponent<RectTransform>();
				m_ReleaseRT = m_Release.GetComponent<RectTransform>();
				pos = m_ReleaseRT.anchoredPosition3D;
				// Release starts hidden at z -10000 and Equip in front, so the first swap brings
				// Release forward.
				m_ReleaseRT.anchoredPosition3D = new Vector3(pos.x, pos.y, -10000f);
				m_EquipDOTween = m_Equip.GetComponent<DOTweenAnimation>();
				m_ReleaseDOTween = m_Equip.GetComponent<DOTweenAnimation>();
				m_bInOut = true;
				// The constructor reads the tween directly, so the equip label's DOTweenAnimation
				// must already have created its tween; this value is the baseline for the first
				// comparison in Update.
				m_Percentage = m_EquipDOTween.tween.ElapsedDirectionalPercentage();
			}

			/// <summary>
			/// Swaps only on a fall followed by a rise. Example with percentages 0.2, 0.6, 0.9,
			/// 0.1, 0.3: the drop to 0.1 sets m_bInOut false, and the rise to 0.3 takes the else
			/// branch with m_bInOut true, which swaps the labels.
			/// </summary>
			public void Update()
			{
				if (m_EquipDOTween.tween == null)
				{
					return;
				}
				per = m_EquipDOTween.tween.ElapsedDirectionalPercentage();
				if (m_bInOut)
				{
					m_bInOut = m_Percentage < per;
					m_Percentage = per;
				}
				else
				{
					m_bInOut = m_Percentage < per;
					m_Percentage = per;
					if (m_bInOut)
					{
						// The label currently at -10000 is the hidden one; it comes forward and
						// the other goes back.
						if (m_EquipRT.anchoredPosition3D.z == -10000f)
						{
							pos = m_EquipRT.anchoredPosition3D;
							m_EquipRT.anchoredPosition3D = new Vector3(pos.x, pos.y, 0f);
							pos = m_ReleaseRT.anchoredPosition3D;
							m_ReleaseRT.anchoredPosition3D = new Vector3(pos.x, pos.y, -10000f);
						}
						else
						{
							pos = m_EquipRT.anchoredPosition3D;
							m_EquipRT.anchoredPosition3D = new Vector3(pos.x, pos.y, -10000f);
							pos = m_ReleaseRT.anchoredPosition3D;
							m_ReleaseRT.anchoredPosition3D = new Vector3(pos.x, pos.y, 0f);
						}
					}
				}
			}

			/// <summary>
			/// Puts both labels back at z 0 and drops the tween references; Reset calls this for
			/// every entry before clearing the list.
			/// </summary>
			public void End()
			{
				m_EquipDOTween = null;
				m_ReleaseDOTween = null;
				pos = m_EquipRT.anchoredPosition3D;
				m_EquipRT.anchoredPosition3D = new Vector3(pos.x, pos.y, 0);
				pos = m_ReleaseRT.anchoredPosition3D;
				m_ReleaseRT.anchoredPosition3D = new Vector3(pos.x, pos.y, 0);
			}
		}

		/// <summary>
		/// Chooses whether the grid shows every displayable fragment or only the ones flagged as
		/// event fragments.
		/// </summary>
		private enum EVENT_ALL
		{
			ALL,
			EVENT
		}

		/// <summary>
		/// Per-fragment selection snapshot. Because it is a struct, changing an entry means reading
		/// it from the list, editing the copy and writing it back, as _PushButton and the DETAIL
		/// case do.
		/// </summary>
		public struct INFO
		{
			public string m_strID;

			public string m_strUniqueID;

			/// <summary>
			/// True when the fragment shares the target's master ID and the target can still be
			/// released (see SetInfoList).
			/// </summary>
			public bool m_bLimitBreak;

			public bool m_bSelect;

			public bool m_bLock;

			public bool m_bSelectable;
		}

		private enum MODE
		{
			NONE,
			START,
			SELECT,
			DETAIL_WAIT,
			DETAIL,
			END,
			TUTORIAL
		}

		private enum RESULT
		{
			NONE,
			BACK,
			OK
		}

		/// <summary>
		/// Rebuilt by SetInfoList in the same order as CEnhancementFragments.m_lstParam; every
		/// entry's m_bSelect starts false.
		/// </summary>
		private List<INFO> m_lstInfo = new List<INFO>();

		/// <summary>
		/// Working picks in tap order; an entry's position plus one is the number shown on its
		/// badge.
		/// </summary>
		private List<INFO> m_lstSelect = new List<INFO>();

		/// <summary>
		/// Confirmed picks: the OK button copies m_lstSelect into this list, and the back key
		/// copies this list back into m_lstSelect.
		/// </summary>
		private List<INFO> m_lstSelected = new List<INFO>();

		private MODE m_Mode = MODE.NONE;

		private MODE m_ModeOld = MODE.NONE;

		private RESULT m_Result = RESULT.NONE;

		private string m_strSelectUniqueID;

		/// <summary>
		/// Selection cap of 30; _PushButton refuses any add once m_lstSelect holds this many
		/// entries.
		/// </summary>
		private const int SELECT_MAX = 30;

		/// <summary>
		/// When true, tapping an unselected icon flips its m_bSelect flag but does not add it to
		/// m_lstSelect.
		/// </summary>
		private bool m_bNotAdd;

		/// <summary>
		/// Set in Open when the target's release count equals its maximum; it steers SetSelectable
		/// and whether the target's ID is passed to Sort.
		/// </summary>
		private bool m_bReleaseComplete;

		private const string m_strBackBtn = "Btn_Back_Horizontal";

		private const string m_strLockBtn = "Btn_Lock";

		private const string m_strEventAllBtn = "Btn_Event_or_All";

		private const string m_strSortBtn = "Btn_Sort";

		private const string m_strFillterBtn = "Btn_Filter";

		private const string m_strLargeSmallBtn = "Btn_Large_to_Small";

		private const string m_strSelectOkBtn = "Btn_Select_Ok";

		private const string m_strSelectResetBtn = "Btn_Select_Reset";

		private const string m_strGuideBtn = "Btn_Guide";

		/// <summary>
		/// When set, the next _PushButton call is swallowed and the flag is cleared.
		/// </summary>
		private bool m_bLongPush;

		/// <summary>
		/// Controller for the fixed header and footer buttons, keyed by the m_str*Btn names.
		/// </summary>
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// Every icon button that SetIcon registers; SelectReset walks it to clear switches and
		/// selection frames.
		/// </summary>
		private List<CButton> m_lstButton = new List<CButton>();

		/// <summary>
		/// Controller for the per-fragment icon buttons, keyed by fragment unique ID.
		/// </summary>
		private CButtonCtr m_IconBtnCtr = new CButtonCtr();

		private const string GENERAL_GUIDE_ID = "guide_fragment_reinforcement";

		private EVENT_ALL m_EventAll;

		private CSortDialog.Usage m_SortUsage;

		private CSortDialog.Method m_SortMode;

		private CSortDialog m_SortDialog;

		private CButton m_SortBtn;

		private CSortOrderButton.Order m_Order = CSortOrderButton.Order.Descend;

		private CSortOrderButton m_SortOrderButton;

		private GameObject m_LargeSmallBtn;

		private CFilterDialog m_FilterDialog;

		private CFilterDialog.RarityFlag m_FilterRarity;

		private CFriendFilter.FilterType m_FilterCharaType;

		private CFilterDialog.ParameterFlag m_FilterParam;

		private CFilterDialog.AttackCategoryFlag m_FilterAtkCat;

		private CFilterDialog.FragmentReleaseFlag m_FilterFragmentRelease;

		private CFilterDialog.FragmentTypeFlag m_FilterFragmentType;

		private HashSet<string> m_OpusCategory;

		private COpusFilterDialog m_OpusDialog;

		private CFilterDialog.TYPE m_FilterType = CFilterDialog.TYPE.FRAGMENT_MATERIAL;

		private CButton m_FilterBtn;

		private Transform m_Canvas;

		private Transform m_Content;

		private GameObject m_ObjOrg;

		private string m_strDetailID;

		private bool m_bEnd;

		private TextMeshProUGUI m_tmpCount;

		/// <summary>
		/// While true, icon taps toggle protection instead of selection.
		/// </summary>
		private bool m_bLockMode;

		/// <summary>
		/// Unique IDs locked or unlocked during lock mode. Toggling an ID again moves it from one
		/// list to the other, so each ID sits in at most one of them.
		/// </summary>
		private List<string> m_lstLock = new List<string>();

		private List<string> m_lstUnlock = new List<string>();

		private CTutorialCursor m_TutorialCursor;

		private List<CTutorial> m_lstTutorial = new List<CTutorial>();

		/// <summary>
		/// Tutorial material ID prefixes; the TUTORIAL mode matches icon names against the first
		/// entry. The list is cleared when the tutorial picks are done, which makes IsSelectFinish
		/// true.
		/// </summary>
		private List<string> m_lstTutorialMaterial;

		private List<CEquipAndRelease> m_lstEquipAndRelease = new List<CEquipAndRelease>();

		/// <summary>
		/// Half-brightness tint for icons that are locked or not selectable.
		/// </summary>
		private Color m_ColorDark = new Color(0.5f, 0.5f, 0.5f, 1f);

		public const string TutorialCheckID = "tutorial_fragment_enhancement";

		/// <summary>
		/// Handle to the running SetScrollItem, so a restart can stop the earlier run before
		/// starting another.
		/// </summary>
		private IEnumerator m_HandleCoroutine;

		private void Awake()
		{
			if (m_Instance != null)
			{
				Object.Destroy(this);
			}
			else
			{
				m_Instance = this;
			}
		}

		/// <summary>
		/// Non-NONE after OK or BACK; both Init and Open reset the result to NONE.
		/// </summary>
		public bool IsEnd()
		{
			return m_Result != RESULT.NONE;
		}

		public bool IsOk()
		{
			return m_Result == RESULT.OK;
		}

		public bool IsBack()
		{
			return m_Result == RESULT.BACK;
		}

		public void SetTutorialMaterial(List<string> lst_id)
		{
			m_lstTutorialMaterial = lst_id;
		}

		/// <summary>
		/// Requires SetTutorialMaterial to have been called; the list becomes empty when the
		/// tutorial picks are completed in _PushButton.
		/// </summary>
		public bool IsSelectFinish()
		{
			return m_lstTutorialMaterial.Count == 0;
		}

		/// <summary>
		/// Keeps one swapper per unique ID, so repeated SetIcon calls for the same icon do not
		/// stack swappers.
		/// </summary>
		private void SetEquipAndRelease(string str_obj_name, GameObject eq, GameObject rel)
		{
			if (m_lstEquipAndRelease.Find((CEquipAndRelease a) => a.m_strObjName == str_obj_name) == null)
			{
				m_lstEquipAndRelease.Add(new CEquipAndRelease(str_obj_name, eq, rel));
			}
		}

		/// <summary>
		/// Saves the sort and filter choices and flushes pending protect changes. The flush runs
		/// through CSystem.CoroutineStart, because a coroutine started on this component would stop
		/// when it is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			CUserSortMode.Save(m_SortUsage, m_SortMode, m_Order);
			CUserFilterMode.Save(m_FilterType, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
			CSystem.CoroutineStart(_SetNetworkRequest());
		}

		/// <summary>
		/// Lets other code wait for the pending protect flush; if no instance exists, it yields
		/// null, which only waits one frame.
		/// </summary>
		public static IEnumerator SetNetworkRequest()
		{
			yield return m_Instance?._SetNetworkRequest();
		}

		/// <summary>
		/// Sends an ID only if its local protect flag still differs from the wanted state, and
		/// updates that local flag first, so a repeated call does not resend. Example: m_lstLock =
		/// [A, B] with B already at flag 1 sends only A. The request waits for any request already
		/// in flight, then waits for its own to finish.
		/// </summary>
		private IEnumerator _SetNetworkRequest()
		{
			List<string> all_lock = new List<string>();
			List<string> all_unlock = new List<string>();
			for (int i = 0; i < m_lstLock.Count; i++)
			{
				CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_lstLock[i]);
				if (param.m_Fragment.m_PrtcFlag == 0)
				{
					param.m_Fragment.m_PrtcFlag = 1;
					all_lock.Add(param.m_Fragment.m_PossessionID);
				}
			}
			for (int i2 = 0; i2 < m_lstUnlock.Count; i2++)
			{
				CEnhancementFragments.CParameter param2 = CEnhancementFragments.GetParam(m_lstUnlock[i2]);
				if (param2.m_Fragment.m_PrtcFlag == 1)
				{
					param2.m_Fragment.m_PrtcFlag = 0;
					all_unlock.Add(param2.m_Fragment.m_PossessionID);
				}
			}
			string[] locks = all_lock.ToArray();
			string[] unlocks = all_unlock.ToArray();
			// No request is made when nothing changed.
			if (0 < locks.Length + unlocks.Length)
			{
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
				CNetworkRequest.ReqApiFragmentProtect(locks, unlocks);
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			}
			// Both lists are cleared whether or not a request went out.
			m_lstLock.Clear();
			m_lstUnlock.Clear();
		}

		/// <summary>
		/// Builds the row template m_ObjOrg by stripping its first child, Button and Animator and
		/// pinning its pivot to the top-left, and adds a second hidden instance named "icon". These
		/// two objects are why row indices in the content start at 2. It ends in START mode with
		/// the screen hidden until Open.
		/// </summary>
		public void Init(Transform canvas)
		{
			m_Canvas = canvas;
			m_Content = base.transform.Find("Contents/Top/Scroll View/Viewport/Content");
			m_ObjOrg = CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", m_Content);
			Destroy(m_ObjOrg.transform.GetChild(0).gameObject);
			Destroy(m_ObjOrg.GetComponent<Button>());
			Destroy(m_ObjOrg.GetComponent<Animator>());
			m_ObjOrg.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
			CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "icon", m_Content).SetActive(value: false);
			m_ObjOrg.SetActive(value: false);
			m_tmpCount = base.transform.Find("Header_Title/Title/Img_Base_Pos/Txt_Pos").gameObject.GetComponent<TextMeshProUGUI>();
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());
			m_IconBtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());
			// Raises DOTween's capacity to 3125 tweeners and 50 sequences.
			DOTween.SetTweensCapacity(3125, 50);
			m_EventAll = EVENT_ALL.ALL;
			m_lstSelect.Clear();
			m_lstSelected.Clear();
			m_Result = RESULT.NONE;
			m_Mode = MODE.START;
			base.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Prepares the screen for one target fragment. With b_reset, working picks are cleared,
		/// the confirmed picks' rows are destroyed and m_lstInfo is rebuilt. Without b_reset,
		/// leaving lock mode drops all icon buttons; SetIcon re-adds them on the next rebuild
		/// because it adds a button only when none exists for that ID.
		/// </summary>
		public void Open(string str_select_id, bool b_reset = false)
		{
			base.gameObject.SetActive(value: true);
			m_strSelectUniqueID = str_select_id;
			CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectUniqueID);
			m_bReleaseComplete = param.m_Fragment.m_Release == param.m_Fragment.m_ReleaseMax;
			// Runs before SetInfoList, because each INFO copies m_bSelectable from the parameters.
			SetSelectable();
			if (b_reset)
			{
				SelectReset();
				SelectedClear();
				SetInfoList();
				m_lstSelect.Clear();
				m_lstSelected.Clear();
			}
			else if (m_bLockMode)
			{
				m_IconBtnCtr.DelButtonAll();
			}
			m_bLockMode = false;
			// The cap comes from the constant table, with 300 as the default; the header shows the
			// owned count over this cap.
			long integer = DConstDef.GetData("player_fragment_possession_max").GetInteger(300L);
			m_tmpCount.text = string.Format("所持 {0}/{1}", CEnhancementFragments.m_lstParam.Count, integer);
			m_Result = RESULT.NONE;
			m_Mode = MODE.START;
		}

		public void Clean()
		{
			foreach (Transform transform in m_Content)
			{
				_ = transform;
			}
		}

		/// <summary>
		/// Hides the selection frame of every confirmed pick (row, then icon, then
		/// Object/Frame_Select), empties the confirmed list and restores every equip/release
		/// swapper before dropping them.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < m_lstSelected.Count; i++)
			{
				m_Content.Find(m_lstSelected[i].m_strUniqueID).GetChild(0).Find("Object/Frame_Select")
					.gameObject.SetActive(value: false);
			}
			m_lstSelected.Clear();
			for (int j = 0; j < m_lstEquipAndRelease.Count; j++)
			{
				m_lstEquipAndRelease[j].End();
			}
			m_lstEquipAndRelease.Clear();
		}

		/// <summary>
		/// Destroys the grid row and removes the icon button of every confirmed pick, then empties
		/// m_lstSelected.
		/// </summary>
		public void SelectedClear()
		{
			for (int i = 0; i < m_lstSelected.Count; i++)
			{
				Transform transform = m_Content.Find(m_lstSelected[i].m_strUniqueID);
				m_IconBtnCtr.DelButton(transform.name);
				if (transform != null)
				{
					Object.Destroy(transform.gameObject);
				}
			}
			m_lstSelected.Clear();
		}

		/// <summary>
		/// Unique IDs of the confirmed picks, in selection order.
		/// </summary>
		public List<string> GetSelectMaterial()
		{
			List<string> list = new List<string>();
			foreach (INFO item in m_lstSelected)
			{
				list.Add(item.m_strUniqueID);
			}
			return list;
		}

		/// <summary>
		/// Removes the first confirmed pick with this ID, and also the m_lstSelect entry at the
		/// same position.
		/// </summary>
		public void Deselect(string str_id)
		{
			for (int i = 0; i < m_lstSelected.Count; i++)
			{
				if (m_lstSelected[i].m_strUniqueID == str_id)
				{
					m_lstSelected.RemoveAt(i);
					m_lstSelect.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Restarting stops the earlier rebuild, so two runs never reorder the same rows at once.
		/// </summary>
		private void StartSetScrollItem()
		{
			if (m_HandleCoroutine != null)
			{
				StopCoroutine(m_HandleCoroutine);
				m_HandleCoroutine = null;
			}
			m_HandleCoroutine = SetScrollItem();
			StartCoroutine(m_HandleCoroutine);
		}

		/// <summary>
		/// Rebuilds the grid in three phases: it creates rows for entries that have none, reorders
		/// rows to m_lstParam order starting at index 2, then sets each row's visibility and loads
		/// or refreshes its icon. It waits one frame after each newly loaded icon, which spreads
		/// loading across frames.
		/// </summary>
		private IEnumerator SetScrollItem()
		{
			List<CEnhancementFragments.CParameter> lst_param = CEnhancementFragments.m_lstParam;
			int lst_count = lst_param.Count;
			// Subtracts the template and the hidden "icon" object that Init placed first.
			int cur_count = m_Content.childCount - 2;
			// Only entries without a row get one; rows are never destroyed here, so a shrinking
			// list leaves extra rows at the end untouched.
			int need_count = lst_count - cur_count;
			for (int i = 0; i < lst_count; i++)
			{
				if (m_Content.Find(lst_param[i].m_strUniqueID) != null)
				{
					continue;
				}
				GameObject gameObject = Instantiate(m_ObjOrg, m_Content);
				// New rows are named after entries that have no row yet; the sibling reordering
				// below then places every row whose name matches a current entry.
				gameObject.name = lst_param[i].m_strUniqueID;
				gameObject.SetActive(value: true);
			}
			// Waits a frame before reordering whenever rows were added.
			if (0 < need_count)
			{
				yield return null;
			}
			// Index 2 is the first row after the two template objects.
			int child_cnt = 2;
			for (int i3 = 0; i3 < lst_count; i3++)
			{
				Transform transform = m_Content.Find(lst_param[i3].m_strUniqueID);
				if (transform != null)
				{
					transform.SetSiblingIndex(child_cnt++);
				}
			}
			yield return null;
			m_lstEquipAndRelease.Clear();
			string str_prefab = "Icon_Fragment_224x224.prefab";
			int idx = 2;
			for (int i2 = 0; i2 < lst_count; i2++)
			{
				CEnhancementFragments.CParameter param = lst_param[i2];
				// A row is shown when it is displayed by the filter and not already marked
				// selected; event mode also requires m_bEvent. Example: m_bDisp true, m_bSelect
				// false, event mode, m_bEvent false gives a hidden row.
				bool bActive = !param.m_bSelect && param.m_bDisp;
				if (bActive && m_EventAll == EVENT_ALL.EVENT)
				{
					bActive = param.m_bEvent;
				}
				// Relies on the reorder phase having put entry i at child index i + 2.
				Transform transform2 = m_Content.GetChild(idx++);
				transform2.gameObject.SetActive(bActive);
				// An empty row gets its icon prefab only when visible; hidden rows stay empty
				// until a later rebuild shows them.
				if (transform2.childCount == 0)
				{
					if (transform2.gameObject.activeSelf)
					{
						GameObject gameObject = CResource.LoadPrefab(str_prefab, transform2.name, transform2);
						SetIcon(param, gameObject);
						_ = gameObject.transform.parent.gameObject;
						yield return null;
					}
				}
				else
				{
					SetIcon(param, transform2.GetChild(0).gameObject);
				}
			}
		}

		/// <summary>
		/// Names the icon after the unique ID, so a badge path is row/icon/Object. It sets the
		/// status labels, the badge number (position in m_lstSelect plus one), the tint and the
		/// button, which is registered once per ID.
		/// </summary>
		private void SetIcon(CEnhancementFragments.CParameter param, GameObject obj_icon)
		{
			obj_icon.name = param.m_strUniqueID;
			obj_icon.GetComponent<Animator>().enabled = false;
			Transform transform = obj_icon.transform.Find("Object");
			CFragmentList.SetFragmentIcon(transform, param, m_SortMode);
			Galvarex.Game.CFragments.CParameter fragment = param.m_Fragment;
			INFO info = GetInfo(param.m_strUniqueID);
			GameObject gameObject = transform.Find("Text_Status_Release").gameObject;
			gameObject.SetActive(info.m_bLimitBreak);
			GameObject gameObject2 = transform.Find("Text_Status_Set").gameObject;
			// The set label shows when the fragment is equipped either as a fragment or as a
			// support.
			gameObject2.SetActive(fragment.m_FragmEquip | fragment.m_SupportEquip);
			// Only icons showing both labels need the alternating swapper.
			if (gameObject.activeSelf && gameObject2.activeSelf)
			{
				SetEquipAndRelease(param.m_strUniqueID, gameObject2, gameObject);
			}
			Transform transform2 = transform.Find("Badge_Select_Num");
			bool flag = false;
			// Counts positions from 1: an ID that is third in m_lstSelect shows "3".
			int num = 1;
			for (int i = 0; i < m_lstSelect.Count; i++)
			{
				if (param.m_strUniqueID == m_lstSelect[i].m_strUniqueID)
				{
					transform2.gameObject.SetActive(value: true);
					transform2.Find("Text_Num").gameObject.GetComponent<TextMeshProUGUI>().text = num
						.ToString();
					flag = true;
					break;
				}
				num++;
			}
			if (!flag)
			{
				transform2.gameObject.SetActive(value: false);
			}
			SetIconColor(obj_icon.transform, info);
			if (m_IconBtnCtr.GetButton(obj_icon.name) == null)
			{
				// Uses animation transitions for icon buttons before registering them with the
				// icon controller.
				obj_icon.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
				m_lstButton.Add(m_IconBtnCtr.AddButton(obj_icon.name, obj_icon, _PushButton, null, null, null, _LongPushButton));
			}
		}

		/// <summary>
		/// Finds the SafeArea under the scene's Canvas_Dialog root and reuses the sort, title and
		/// filter dialogs found there, loading prefabs when they are missing. It wires the header
		/// and footer buttons and loads the saved sort order and filters. The Android back key is
		/// bound only once the tutorial is cleared.
		/// </summary>
		private void Start()
		{
			Scene sceneByName = SceneManager.GetSceneByName(base.gameObject.scene.name);
			GameObject[] rootGameObjects = sceneByName.GetRootGameObjects();
			Transform transform = null;
			for (int i = 0; i < rootGameObjects.Length; i++)
			{
				if (rootGameObjects[i].name == "Canvas_Dialog")
				{
					transform = rootGameObjects[i].transform.Find("SafeArea");
					break;
				}
			}
			Transform transform2 = base.transform.Find("Header_Title");
			m_BtnCtr.AddButton("Btn_Guide", transform2.Find("Title/Btn_Guide").gameObject, _PushButton);
			transform2.Find("Btn_Menu").gameObject.SetActive(value: false);
			if (CFragmentEnhancement.IsTutorialClear())
			{
				m_BtnCtr.AddButton("Btn_Back_Horizontal", transform2.Find("Btn_Back_Horizontal").gameObject, _PushButton).SetAndroidBackKey(delegate
				{
					_BackKey();
				});
			}
			else
			{
				m_BtnCtr.AddButton("Btn_Back_Horizontal", transform2.Find("Btn_Back_Horizontal").gameObject, _PushButton);
			}
			transform2 = transform2.Find("Content_Btn_Header");
			m_BtnCtr.AddButton("Btn_Lock", transform2.Find("Btn_Lock").gameObject, _PushButton);
			m_BtnCtr.AddButton("Btn_Event_or_All", transform2.Find("Btn_Event_or_All").gameObject, _PushButton);
			m_SortBtn = m_BtnCtr.AddButton("Btn_Sort", transform2.Find("Btn_Sort").gameObject, _PushButton);
			m_FilterBtn = m_BtnCtr.AddButton("Btn_Filter", transform2.Find("Btn_Filter").gameObject, _PushButton);
			m_LargeSmallBtn = transform2.Find("Btn_Large_to_Small").gameObject;
			m_BtnCtr.AddButton("Btn_Large_to_Small", m_LargeSmallBtn, _PushButton);
			transform2 = base.transform.Find("Contents/Bottom");
			m_BtnCtr.AddButton("Btn_Select_Ok", transform2.Find("Btn_Select_Ok").gameObject, _PushButton);
			m_BtnCtr.AddButton("Btn_Select_Reset", transform2.Find("Btn_Select_Reset").gameObject, _PushButton);
			// When not found, the sort dialog prefab is loaded under SafeArea and given a
			// CSortDialog component.
			Transform transform3 = transform.Find("SafeArea/Window_Dialog_Sort2");
			if (transform3 == null)
			{
				transform3 = CResource.LoadPrefab("Window_Dialog_Sort.prefab", "Window_Dialog_Sort2", transform).transform;
				m_SortDialog = transform3.gameObject.AddComponent<CSortDialog>();
			}
			else
			{
				m_SortDialog = transform3.gameObject.GetComponent<CSortDialog>();
			}
			transform3.gameObject.SetActive(value: false);
			m_SortUsage = CSortDialog.Usage.MaterialFragment;
			m_SortMode = CSortDialog.GetDefault(m_SortUsage);
			CUserSortMode.Load(m_SortUsage, out m_SortMode, out m_Order);
			CSortDialog.SetString(m_SortBtn, m_SortMode);
			m_SortOrderButton = m_LargeSmallBtn.gameObject.AddComponent<CSortOrderButton>();
			m_SortOrderButton.Set(m_Order);
			transform3 = transform.Find("Window_Dialog_Appearance_Title2");
			if (transform3 == null)
			{
				transform3 = CResource.LoadPrefab("Window_Dialog_Appearance_Title.prefab", "Window_Dialog_Appearance_Title2", transform).transform;
				m_OpusDialog = transform3.gameObject.AddComponent<COpusFilterDialog>();
			}
			else
			{
				m_OpusDialog = transform3.gameObject.GetComponent<COpusFilterDialog>();
			}
			transform3.gameObject.SetActive(value: false);
			transform3 = transform.Find("Window_Dialog_Filter2");
			if (transform3 == null)
			{
				transform3 = CResource.LoadPrefab("Window_Dialog_Filter.prefab", "Window_Dialog_Filter2", transform).transform;
				m_FilterDialog = transform3.gameObject.AddComponent<CFilterDialog>();
				// Placing the title dialog right after the filter dialog makes it draw on top,
				// because later UI siblings render above earlier ones.
				m_OpusDialog.transform.SetSiblingIndex(m_FilterDialog.transform.GetSiblingIndex() + 1);
			}
			else
			{
				m_FilterDialog = transform3.gameObject.GetComponent<CFilterDialog>();
			}
			transform3.gameObject.SetActive(value: false);
			m_FilterDialog.Init(CFilterDialog.TYPE.FRAGMENT_MATERIAL, m_OpusDialog);
			// Restores the saved filter flags and shows them on the filter button.
			CUserFilterMode.Load(CFilterDialog.TYPE.FRAGMENT_MATERIAL, out m_FilterRarity, out m_FilterCharaType, out m_FilterParam, out m_FilterAtkCat, out m_OpusCategory, out m_FilterFragmentRelease, out m_FilterFragmentType);
			CFilterDialog.SetButtonFace(m_FilterBtn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
			m_Mode = MODE.START;
		}

		/// <summary>
		/// The CEquipAndRelease swappers at the end run every frame in every mode.
		/// </summary>
		private void Update()
		{
			switch (m_Mode)
			{
			case MODE.START:
			{
				// While the target can still be released, its master ID goes to Sort along with
				// the confirmed picks; once release is complete, null is passed.
				string strSelectedID = (m_bReleaseComplete ? null : GetInfo(m_strSelectUniqueID).m_strID);
				CEnhancementFragments.Sort(m_SortMode, m_Order, strSelectedID, m_lstSelected);
				CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
				StartSetScrollItem();
				SetSelectCountUI();
				m_Mode = MODE.SELECT;
				// Before the tutorial is cleared, cursors must be placed before input is allowed.
				if (!CFragmentEnhancement.IsTutorialClear())
				{
					m_Mode = MODE.TUTORIAL;
				}
				break;
			}
			case MODE.TUTORIAL:
			{
				// Waits until the rows whose names start with the first tutorial material ID have
				// icon buttons, at least as many as there are tutorial materials. It then puts a
				// cursor on each one up to that count. Example: 2 materials and 3 matching rows
				// give 2 cursors. Buttons are not updated in this mode, so input stays blocked
				// until the cursors are placed.
				HashSet<string> hashSet = new HashSet<string>();
				foreach (Transform item in m_Content)
				{
					if (item.name.StartsWith(m_lstTutorialMaterial[0]) && m_IconBtnCtr.GetButton(item.name) != null)
					{
						hashSet.Add(item.name);
					}
				}
				if (m_lstTutorialMaterial.Count <= hashSet.Count)
				{
					m_lstTutorial.Clear();
					foreach (string item2 in hashSet)
					{
						CButton button = m_IconBtnCtr.GetButton(item2);
						CTutorialCursor.FrameDescription frame = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50f, 50f), Vector2.zero);
						CTutorialCursor cursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Bottom, null, (m_lstTutorial.Count == 0) ? 0.5f : 0f, frame);
						m_lstTutorial.Add(new CTutorial(cursor, item2));
						if (m_lstTutorialMaterial.Count == m_lstTutorial.Count)
						{
							break;
						}
					}
					m_Mode = MODE.SELECT;
				}
				break;
			}
			// This is the only mode that passes input to the button controllers.
			case MODE.SELECT:
				m_BtnCtr.Update();
				m_IconBtnCtr.Update();
				break;
			// Waits for the detail scene to load first; otherwise DETAIL would find it not yet
			// valid and return at once.
			case MODE.DETAIL_WAIT:
			{
				Scene sceneByName2 = SceneManager.GetSceneByName("FragmentDetail");
				if (sceneByName2.IsValid())
				{
					m_Mode = MODE.DETAIL;
				}
				break;
			}
			case MODE.DETAIL:
				if (!SceneManager.GetSceneByName("FragmentDetail").IsValid())
				{
					// After the detail scene closes, the lock state is reread from the protect
					// flag. A fragment that became locked there is dropped from the working picks
					// and loses its selection frame.
					CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strDetailID);
					param.m_bLock = param.m_Fragment.m_PrtcFlag == 1;
					int listIndex2 = GetListIndex(m_lstInfo, m_strDetailID);
					INFO value = m_lstInfo[listIndex2];
					if (!value.m_bLock && param.m_bLock)
					{
						int listIndex3 = GetListIndex(m_lstSelect, m_strDetailID);
						if (listIndex3 != -1)
						{
							m_lstSelect.RemoveAt(listIndex3);
						}
						CButton button3 = m_IconBtnCtr.GetButton(m_strDetailID);
						button3.SetSwitch(i_bOn: false);
						button3.m_GameObj.transform.Find("Object/Frame_Select").gameObject.SetActive(value: false);
					}
					m_IconBtnCtr.GetButton(m_strDetailID).SetSwitch(i_bOn: false);
					value.m_bLock = param.m_bLock;
					m_lstInfo[listIndex2] = value;
					SetIconColorAll();
					SetSelectCountUI();
					SetSelectNumber();
					// Returns to whatever mode was active when the long press opened the detail.
					m_Mode = m_ModeOld;
				}
				break;
			}
			foreach (CEquipAndRelease item3 in m_lstEquipAndRelease)
			{
				item3.Update();
			}
		}

		/// <summary>
		/// Ignored while tutorial cursors are active. Otherwise it discards working changes: picks
		/// that are not confirmed have their switches turned off, and m_lstSelect is restored from
		/// m_lstSelected before the result is set to BACK.
		/// </summary>
		private void _BackKey()
		{
			if (0 < m_lstTutorial.Count || m_TutorialCursor != null)
			{
				return;
			}
			for (int i = 0; i < m_lstSelect.Count; i++)
			{
				INFO info = m_lstSelect[i];
				bool flag = true;
				for (int j = 0; j < m_lstSelected.Count; j++)
				{
					if (m_lstSelected[j].m_strUniqueID == info.m_strUniqueID)
					{
						flag = false;
					}
				}
				if (flag)
				{
					m_IconBtnCtr.GetButton(info.m_strUniqueID).SetSwitch(i_bOn: false);
				}
			}
			m_lstSelect.Clear();
			foreach (INFO item in m_lstSelected)
			{
				m_lstSelect.Add(item);
			}
			m_bLockMode = false;
			m_BtnCtr.GetButton("Btn_Lock").SetSwitch(i_bOn: false);
			SetSelectCountUI();
			SetSelectNumber();
			CSound.PlaySE(10001, i_bLoop: false);
			m_Result = RESULT.BACK;
			m_Mode = MODE.END;
			// Flushes any protect changes still pending from lock mode.
			CSystem.CoroutineStart(_SetNetworkRequest());
		}

		/// <summary>
		/// Fixed buttons are matched by key first; any other key is an icon key, which is a
		/// fragment unique ID.
		/// </summary>
		private void _PushButton(CButton i_Btn)
		{
			if (m_bLongPush)
			{
				m_bLongPush = false;
				return;
			}
			string key = i_Btn.m_Key;
			switch (key)
			{
			case "Btn_Back_Horizontal":
				_BackKey();
				return;
			case "Btn_Guide":
				CGuideWindow.Create("guide_fragment_reinforcement");
				CSound.PlaySE(10000, i_bLoop: false);
				return;
			case "Btn_Lock":
				CSound.PlaySE(10000, i_bLoop: false);
				// Entering lock mode dims the protected icons and starts fresh lock and unlock
				// lists.
				if (!m_bLockMode)
				{
					i_Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
					i_Btn.SetSwitch(i_bOn: true);
					SetLockIconAllDark(b_dark: true);
					m_lstLock.Clear();
					m_lstUnlock.Clear();
					m_bLockMode = true;
				}
				else
				{
					// A tap is ignored while a request is in flight, so lock mode stays on until
					// it can be sent.
					if (CNetworkRequest.isStatusConnecting)
					{
						return;
					}
					i_Btn.SetSwitch(i_bOn: false);
					m_bLockMode = false;
					List<string> list = new List<string>();
					List<string> list2 = new List<string>();
					// Same filtering as _SetNetworkRequest, but the request is sent without
					// waiting.
					for (int i = 0; i < m_lstLock.Count; i++)
					{
						CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_lstLock[i]);
						if (param.m_Fragment.m_PrtcFlag == 0)
						{
							param.m_Fragment.m_PrtcFlag = 1;
							list.Add(param.m_Fragment.m_PossessionID);
						}
					}
					for (int j = 0; j < m_lstUnlock.Count; j++)
					{
						CEnhancementFragments.CParameter param2 = CEnhancementFragments.GetParam(m_lstUnlock[j]);
						if (param2.m_Fragment.m_PrtcFlag == 1)
						{
							param2.m_Fragment.m_PrtcFlag = 0;
							list2.Add(param2.m_Fragment.m_PossessionID);
						}
					}
					string[] array = list.ToArray();
					string[] array2 = list2.ToArray();
					if (0 < array.Length + array2.Length)
					{
						CNetworkRequest.ReqApiFragmentProtect(array, array2);
					}
					m_lstLock.Clear();
					m_lstUnlock.Clear();
					m_Mode = MODE.SELECT;
				}
				return;
			case "Btn_Sort":
				CSound.PlaySE(10004, i_bLoop: false);
				m_SortDialog.Open(m_SortUsage, m_SortMode, m_SortBtn, _OnEndSortDialog);
				return;
			case "Btn_Filter":
				CSound.PlaySE(10004, i_bLoop: false);
				m_FilterDialog.Open(i_Btn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType, _OnEndFilterDialog);
				return;
			case "Btn_Large_to_Small":
			{
				CSound.PlaySE(10000, i_bLoop: false);
				// Flips the order and re-sorts, but does not refilter.
				m_Order = m_SortOrderButton.Toggle();
				string b_exception = ((!m_bReleaseComplete) ? GetInfo(m_strSelectUniqueID).m_strID : null);
				CEnhancementFragments.Sort(m_SortMode, m_Order, b_exception, m_lstSelected);
				SetInfoList();
				StartSetScrollItem();
				return;
			}
			case "Btn_Event_or_All":
				CSound.PlaySE(10000, i_bLoop: false);
				if (m_EventAll == EVENT_ALL.ALL)
				{
					m_EventAll = EVENT_ALL.EVENT;
					i_Btn.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal_Event").gameObject.SetActive(value: true);
					i_Btn.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal_All").gameObject.SetActive(value: false);
				}
				else
				{
					m_EventAll = EVENT_ALL.ALL;
					i_Btn.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal_Event").gameObject.SetActive(value: false);
					i_Btn.m_GameObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal_All").gameObject.SetActive(value: true);
				}
				// Only row visibility changes, so no re-sort is needed.
				StartSetScrollItem();
				return;
			// Commits the working picks as confirmed, ends the screen with OK and removes the
			// tutorial's OK-button cursor.
			case "Btn_Select_Ok":
				m_bLockMode = false;
				m_BtnCtr.GetButton("Btn_Lock").SetSwitch(i_bOn: false);
				m_lstSelected.Clear();
				foreach (INFO item in m_lstSelect)
				{
					m_lstSelected.Add(item);
				}
				CSound.PlaySE(10000, i_bLoop: false);
				m_Result = RESULT.OK;
				m_Mode = MODE.END;
				if (m_TutorialCursor != null)
				{
					m_TutorialCursor.Deactivate();
					m_TutorialCursor = null;
				}
				CSystem.CoroutineStart(_SetNetworkRequest());
				return;
			case "Btn_Select_Reset":
				CSound.PlaySE(10001, i_bLoop: false);
				// With an empty selection, CheckAddExp recomputes the preview and selectability
				// from zero experience.
				SelectReset();
				CheckAddExp();
				SetIconColorAll();
				return;
			}
			// In lock mode a locked icon becomes unlocked. An unlocked icon becomes locked only if
			// it is not among the working picks, so selected fragments cannot be locked.
			if (m_bLockMode)
			{
				if (!CNetworkRequest.isStatusConnecting)
				{
					Transform transform = m_Content.Find(i_Btn.m_Key);
					CEnhancementFragments.CParameter param5 = CEnhancementFragments.GetParam(i_Btn.m_Key);
					if (param5.m_bLock)
					{
						CSound.PlaySE(10001, i_bLoop: false);
						param5.m_bLock = false;
						SetIconLock(transform, param5.m_bLock);
						// Moves the ID out of the opposite list, so only its final state is sent.
						int num = m_lstLock.IndexOf(i_Btn.m_Key);
						if (num != -1)
						{
							m_lstLock.RemoveAt(num);
						}
						m_lstUnlock.Add(i_Btn.m_Key);
						num = GetListIndex(m_lstInfo, i_Btn.m_Key);
						INFO value = m_lstInfo[num];
						value.m_bLock = false;
						m_lstInfo[num] = value;
					}
					else if (GetListIndex(m_lstSelect, i_Btn.m_Key) == -1)
					{
						CSound.PlaySE(10017, i_bLoop: false);
						param5.m_bLock = true;
						SetIconLock(transform, param5.m_bLock);
						int num2 = m_lstUnlock.IndexOf(i_Btn.m_Key);
						if (num2 != -1)
						{
							m_lstUnlock.RemoveAt(num2);
						}
						m_lstLock.Add(i_Btn.m_Key);
						num2 = GetListIndex(m_lstInfo, i_Btn.m_Key);
						INFO value2 = m_lstInfo[num2];
						value2.m_bLock = true;
						m_lstInfo[num2] = value2;
					}
				}
			}
			else
			{
				// In normal mode, taps on locked or unselectable fragments do nothing.
				int listIndex = GetListIndex(m_lstInfo, i_Btn.m_Key);
				if (listIndex != -1)
				{
					INFO value3 = m_lstInfo[listIndex];
					if (!value3.m_bLock && value3.m_bSelectable)
					{
						value3.m_bSelect = !value3.m_bSelect;
						m_lstInfo[listIndex] = value3;
						listIndex = GetListIndex(m_lstSelect, i_Btn.m_Key);
						if (listIndex == -1)
						{
							if (!m_bNotAdd)
							{
								// Full selection: no add once 30 picks are held.
								if (30 <= m_lstSelect.Count)
								{
									return;
								}
								m_lstSelect.Add(value3);
								i_Btn.m_GameObj.transform.Find("Object/Frame_Select").gameObject.SetActive(value: true);
								CSound.PlaySE(10002, i_bLoop: false);
								// The tutorial step is finished when the pick count matches the
								// cursor count. The cursors are removed, the material list is
								// emptied and a new cursor points at the OK button.
								if (0 < m_lstTutorial.Count && m_lstTutorial.Count == m_lstSelect.Count)
								{
									foreach (CTutorial item2 in m_lstTutorial)
									{
										item2.m_Cursor.Deactivate();
										item2.m_Cursor = null;
									}
									m_lstTutorial.Clear();
									m_lstTutorialMaterial.Clear();
									CButton button = m_BtnCtr.GetButton("Btn_Select_Ok");
									CTutorialCursor.FrameDescription frame = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50f, 50f), Vector2.zero);
									m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Top, null, 0.5f, frame);
								}
								// Each add recomputes the preview, since reaching the level limit
								// can change which fragments stay selectable.
								CheckAddExp();
								SetIconColorAll();
							}
						}
						else
						{
							// Deselecting is blocked while tutorial cursors are active.
							if (0 < m_lstTutorial.Count)
							{
								return;
							}
							m_lstSelect.RemoveAt(listIndex);
							i_Btn.m_GameObj.transform.Find("Object/Frame_Select").gameObject.SetActive(value: false);
							CSound.PlaySE(10001, i_bLoop: false);
							CheckAddExp();
							SetIconColorAll();
						}
						SetSelectCountUI();
						SetSelectNumber();
					}
				}
			}
		}

		/// <summary>
		/// A long press opens the detail scene for the pressed fragment, except during the
		/// tutorial. It resets the button's animation clip and records the current mode so DETAIL
		/// can return to it.
		/// </summary>
		private void _LongPushButton(CButton i_Btn)
		{
			if (0 < m_lstTutorial.Count)
			{
				return;
			}
			int listIndex = GetListIndex(m_lstInfo, i_Btn.m_Key);
			if (listIndex == -1)
			{
				return;
			}
			i_Btn.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
			INFO info = m_lstInfo[listIndex];
			CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(info.m_strUniqueID);
			CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
			CFragmentDetail.SetFragment(param.m_Fragment);
			m_strDetailID = info.m_strUniqueID;
			m_ModeOld = m_Mode;
			m_Mode = MODE.DETAIL_WAIT;
		}

		/// <summary>
		/// For every content child, hides the icon's selection frame, resets its image colours to
		/// white and deactivates the icon.
		/// </summary>
		private void IconAllOff()
		{
			for (int i = 0; i < m_Content.childCount; i++)
			{
				Transform transform = m_Content.GetChild(i).GetChild(0);
				transform.Find("Object/Frame_Select").gameObject.SetActive(value: false);
				for (int j = 0; j < transform.childCount; j++)
				{
					Image component = transform.GetChild(j).gameObject.GetComponent<Image>();
					if (component != null)
					{
						component.color = Color.white;
					}
				}
				transform.gameObject.SetActive(value: false);
			}
		}

		/// <summary>
		/// Clears the working picks, turns off every registered icon switch and hides every
		/// selection frame, then refreshes the count and badges.
		/// </summary>
		private void SelectReset()
		{
			m_lstSelect.Clear();
			foreach (CButton item in m_lstButton)
			{
				item.SetSwitch(i_bOn: false);
				if (item.m_GameObj != null)
				{
					Transform transform = item.m_GameObj.transform.Find("Object/Frame_Select");
					if (transform != null)
					{
						transform.gameObject.SetActive(value: false);
					}
				}
			}
			SetSelectCountUI();
			SetSelectNumber();
		}

		/// <summary>
		/// Only rows with exactly one child, meaning a loaded icon, and a protect flag set are
		/// tinted. Every image under the icon's first child is tinted except the lock icon.
		/// </summary>
		private void SetLockIconAllDark(bool b_dark)
		{
			Color color = (b_dark ? Color.gray : Color.white);
			int childCount = m_Content.childCount;
			string text = "Icon_Lock";
			for (int i = 0; i < childCount; i++)
			{
				Transform child = m_Content.GetChild(i);
				if (child.childCount != 1)
				{
					continue;
				}
				CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(child.name);
				if (param == null || param.m_Fragment.m_PrtcFlag == 0)
				{
					continue;
				}
				Transform child2 = child.GetChild(0).GetChild(0);
				for (int j = 0; j < child2.childCount; j++)
				{
					Transform child3 = child2.GetChild(j);
					if (child3.name == text)
					{
						continue;
					}
					Image component = child3.gameObject.GetComponent<Image>();
					if (component != null)
					{
						component.color = color;
					}
				}
			}
		}

		/// <summary>
		/// Shows the lock icon for the given state and tints the other images gray when locked or
		/// white when unlocked.
		/// </summary>
		private void SetIconLock(Transform icon_t, bool b_lock)
		{
			Color color = (b_lock ? Color.gray : Color.white);
			Transform child = icon_t.GetChild(0).GetChild(0);
			int childCount = child.childCount;
			string text = "Icon_Lock";
			for (int i = 0; i < childCount; i++)
			{
				Transform child2 = child.GetChild(i);
				if (child2.name == text)
				{
					child2.gameObject.SetActive(b_lock);
				}
				else
				{
					Image component = child2.gameObject.GetComponent<Image>();
					if (component != null)
					{
						component.color = color;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds m_lstInfo from the parameter list. Example: with the target not fully released,
		/// every fragment with the same master ID gets m_bLimitBreak true. Any nonzero protect flag
		/// counts as locked.
		/// </summary>
		private void SetInfoList()
		{
			CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectUniqueID);
			m_lstInfo.Clear();
			for (int i = 0; i < CEnhancementFragments.m_lstParam.Count; i++)
			{
				CEnhancementFragments.CParameter cParameter = CEnhancementFragments.m_lstParam[i];
                INFO item;
				item.m_strID = cParameter.m_Fragment.m_Data.m_sID;
				item.m_strUniqueID = cParameter.m_strUniqueID;
				item.m_bLimitBreak = !m_bReleaseComplete && cParameter.m_Fragment.m_Data.m_sID == param.m_Fragment.m_Data.m_sID;
				item.m_bSelect = false;
				item.m_bLock = cParameter.m_Fragment.m_PrtcFlag != 0;
				item.m_bSelectable = cParameter.m_bSelectable;
				m_lstInfo.Add(item);
			}
		}

		/// <summary>
		/// Linear search by unique ID; when the ID is absent, it returns the target fragment's
		/// entry instead.
		/// </summary>
		private INFO GetInfo(string str_unique_id)
		{
			foreach (INFO item in m_lstInfo)
			{
				if (item.m_strUniqueID == str_unique_id)
				{
					return item;
				}
			}
			CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectUniqueID);
			return GetInfo(param.m_strUniqueID);
		}

		private void SetSelectCountUI()
		{
			base.transform.Find("Contents/Bottom/Number_Select/Txt_Select_Num").gameObject.GetComponent<TextMeshProUGUI>().text = m_lstSelect.Count.ToString();
		}

		/// <summary>
		/// First hides every badge in the rows after the two templates, then shows a numbered badge
		/// for each working pick. Example: ID "x" resolves "x/x/Object/Badge_Select_Num", because
		/// both the row and its icon are named after the ID.
		/// </summary>
		private void SetSelectNumber()
		{
			for (int i = 2; i < m_Content.childCount; i++)
			{
				Transform child = m_Content.GetChild(i);
				if (child.childCount != 0)
				{
					child.GetChild(0).Find("Object/Badge_Select_Num").gameObject.SetActive(value: false);
				}
			}
			for (int j = 0; j < m_lstSelect.Count; j++)
			{
				string text = m_lstSelect[j].m_strUniqueID + "/" + m_lstSelect[j].m_strUniqueID + "/Object/Badge_Select_Num";
				Transform transform = m_Content.Find(text);
				transform.gameObject.SetActive(value: true);
				transform.Find("Text_Num").gameObject.GetComponent<TextMeshProUGUI>().text = (1 + j).ToString();
			}
		}

		/// <summary>
		/// Returns the index of the first match, or -1 when the ID is absent.
		/// </summary>
		private int GetListIndex(List<INFO> lst_info, string str_unique_id)
		{
			for (int i = 0; i < lst_info.Count; i++)
			{
				if (lst_info[i].m_strUniqueID == str_unique_id)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Sums each working pick's experience as basic rarity exp + (level × 10 − 10) + its own
		/// exp. Example: basic 100, level 3, exp 15 gives 100 + 20 + 15 = 135. It then builds the
		/// after-enhancement preview of the target and recomputes selectability against that
		/// preview.
		/// </summary>
		private void CheckAddExp()
		{
			_ = CEnhancementFragments.GetParam(m_strSelectUniqueID);
			List<string> list = new List<string>();
			foreach (INFO item in m_lstSelect)
			{
				list.Add(item.m_strUniqueID);
			}
			int fragments_count = 0;
			long num = 0L;
			for (int i = 0; i < list.Count; i++)
			{
				foreach (CEnhancementFragments.CParameter item2 in CEnhancementFragments.m_lstParam)
				{
					if (list[i] == item2.m_strUniqueID)
					{
						long num2 = item2.m_RarityData.m_lBasicExp + (item2.m_Fragment.m_Lv * 10 - 10);
						num += num2 + item2.m_Fragment.m_Exp;
						break;
					}
				}
			}
			CEnhancementFragments.MakeAfter(m_strSelectUniqueID, num, fragments_count);
            SetSelectable(CEnhancementFragments.m_AfterParam);
			SetInfoList();
		}

		/// <summary>
		/// The target itself is never changed. At the level limit with release complete, only
		/// existing picks stay selectable. At the level limit with release still possible,
		/// fragments with the target's master ID or already picked stay selectable. Below the
		/// limit, every other fragment is selectable. Example: the target is at its limit, its
		/// release is incomplete, and a picked fragment has a different ID, so only that fragment
		/// and the same-ID ones stay selectable.
		/// </summary>
		private void SetSelectable(CEnhancementFragments.CParameter base_param = null)
		{
			if (base_param == null)
			{
				base_param = CEnhancementFragments.GetParam(m_strSelectUniqueID);
			}
			if (base_param.IsLevelLimit() && m_bReleaseComplete)
			{
				foreach (CEnhancementFragments.CParameter m_lstParam in CEnhancementFragments.m_lstParam)
				{
					if (!(base_param.m_strUniqueID == m_lstParam.m_strUniqueID))
					{
						m_lstParam.m_bSelectable = false;
						foreach (INFO item in m_lstSelect)
						{
							if (item.m_strUniqueID == m_lstParam.m_strUniqueID)
							{
								m_lstParam.m_bSelectable = true;
							}
						}
					}
				}
			}
			else if (base_param.IsLevelLimit() && !m_bReleaseComplete)
			{
				foreach (CEnhancementFragments.CParameter m_lstParam2 in CEnhancementFragments.m_lstParam)
				{
					if (!(base_param.m_strUniqueID == m_lstParam2.m_strUniqueID))
					{
						m_lstParam2.m_bSelectable = base_param.m_Fragment.m_Data.m_sID == m_lstParam2.m_Fragment.m_Data.m_sID;
						foreach (INFO item2 in m_lstSelect)
						{
							if (item2.m_strUniqueID == m_lstParam2.m_strUniqueID)
							{
								m_lstParam2.m_bSelectable = true;
							}
						}
					}
				}
			}
			else
			{
				foreach (CEnhancementFragments.CParameter m_lstParam3 in CEnhancementFragments.m_lstParam)
				{
					if (!(base_param.m_strUniqueID == m_lstParam3.m_strUniqueID))
					{
						m_lstParam3.m_bSelectable = true;
					}
				}
			}
		}

		/// <summary>
		/// Skips the two template objects and rows whose icon has not loaded yet.
		/// </summary>
		private void SetIconColorAll()
		{
			for (int i = 2; i < m_Content.childCount; i++)
			{
				Transform child = m_Content.GetChild(i);
				if (child.childCount != 0)
				{
					INFO info = GetInfo(child.name);
					SetIconColor(child.GetChild(0), info);
				}
			}
		}

		/// <summary>
		/// Locked or unselectable icons are dimmed, while the badge keeps white and the lock icon's
		/// visibility follows the lock state.
		/// </summary>
		private void SetIconColor(Transform t, INFO info)
		{
			Color color = Color.white;
			if (info.m_bLock || !info.m_bSelectable)
			{
				color = m_ColorDark;
			}
			foreach (Transform item in t.Find("Object"))
			{
				if (item.name == "Badge_Select_Num")
				{
					item.gameObject.GetComponent<Image>().color = Color.white;
				}
				else if (item.name == "Icon_Lock")
				{
					item.gameObject.SetActive(info.m_bLock);
				}
				else
				{
					Image component = item.gameObject.GetComponent<Image>();
					if (component != null)
					{
						component.color = color;
					}
				}
			}
		}

		/// <summary>
		/// Tints every image under the Object node of each content child that is not marked
		/// selected, using half brightness when dark and white otherwise.
		/// </summary>
		private void SetNotSelectIconDark(bool b_dark)
		{
			Color color = (b_dark ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white);
			foreach (Transform item in m_Content)
			{
				if (GetInfo(item.name).m_bSelect)
				{
					continue;
				}
				foreach (Transform item2 in item.Find("Object"))
				{
					Image component = item2.gameObject.GetComponent<Image>();
					if (component != null)
					{
						component.color = color;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless the sort method changed; otherwise it re-sorts, refilters, saves the
		/// choice and rebuilds the rows.
		/// </summary>
		private void _OnEndSortDialog(CSortDialog.Method method)
		{
			if (m_SortMode != method)
			{
				m_SortMode = method;
				string b_exception = ((!m_bReleaseComplete) ? GetInfo(m_strSelectUniqueID).m_strID : null);
				CEnhancementFragments.Sort(m_SortMode, m_Order, b_exception, m_lstSelected);
				CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
				CUserSortMode.Save(m_SortUsage, m_SortMode, m_Order);
				SetInfoList();
				StartSetScrollItem();
			}
		}

		/// <summary>
		/// Always re-sorts, refilters, saves the new flags and rebuilds, even when the flags did
		/// not change.
		/// </summary>
		private void _OnEndFilterDialog(CFilterDialog.RarityFlag rarity, CFriendFilter.FilterType characterType, CFilterDialog.ParameterFlag parameter, CFilterDialog.AttackCategoryFlag attack_category, HashSet<string> opus_category, CFilterDialog.FragmentReleaseFlag fragm_release, CFilterDialog.FragmentTypeFlag fragm_type)
		{
			m_FilterRarity = rarity;
			m_FilterCharaType = characterType;
			m_FilterParam = parameter;
			m_FilterAtkCat = attack_category;
			m_OpusCategory = opus_category;
			m_FilterFragmentRelease = fragm_release;
			m_FilterFragmentType = fragm_type;
			string b_exception = ((!m_bReleaseComplete) ? GetInfo(m_strSelectUniqueID).m_strID : null);
			CEnhancementFragments.Sort(m_SortMode, m_Order, b_exception, m_lstSelected);
			CEnhancementFragments.Filter(m_FilterRarity, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
			CUserFilterMode.Save(CFilterDialog.TYPE.FRAGMENT_MATERIAL, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, m_FilterFragmentRelease, m_FilterFragmentType);
			SetInfoList();
			StartSetScrollItem();
		}
	}
}
