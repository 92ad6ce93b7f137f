/*
 * Builds the help screens. CHelp raises its canvas priority and creates the main help menu, while
 * CHelpGameSystem loads a dialog prefab and groups help-text master data by group ID into
 * CHelpContent entries. Groups and their entries are sorted by display order, then header and
 * entry templates are cloned for each. Only one large group is open at a time; small entries
 * toggle through animator triggers, and their button parameter packs the group and entry index. An
 * optional startup content opens one group and scrolls toward it. Buttons are ignored until the
 * open animation ends, and back plays the out-animation before destroying the window.
 */
using Obdanor.Feature;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Galvarex.MD;
using Galvarex.Home;
using UnityEngine.Events;

namespace Galvarex.Game
{
	//	------------------------------------------------------------------------------
	//	ヘルプメインスクリーン
	//	------------------------------------------------------------------------------
	public class CHelp : MonoBehaviour
	{
		[SerializeField]
		Transform mBaseNode;
		[SerializeField]
		Transform mDialogNode;
		CHelpMainMenu mHelpMainMenu;

		public static void SceneSetting()
		{
			// Only sets the next home mode to Help.
			CHomeMode.SetNextMode(CHomeMode.EMode.Help);
		}

		void Start()
		{
			// キャンバスの表示優先度を設定する
			CCanvasOrder.SetPriority(mDialogNode.gameObject.GetComponentInParent<Canvas>(), CCanvasOrder.EPriority.NetworkDebug); 
			mHelpMainMenu = CHelpMainMenu.Create(mBaseNode, mDialogNode, this);
		}
	}

	public class CHelpText
	{
		public DGeneralHelpTextData mHelpText;
		public Transform mNode;
		public bool mIsActive = false;
		public int mIndex;
		public Animator mAnimator;

        public void Toggle()
        {
			// Fires the stay and transition triggers for the opposite state, then flips the flag;
			// mAnimator is set in CHelpContent._Setup.
			if(mIsActive)
            {
				mAnimator.SetTrigger("Close_Stay_SmallGroup");
				mAnimator.SetTrigger("Close_SmallGroup");
			}
            else
			{
				mAnimator.SetTrigger("Open_Stay_SmallGroup");
				mAnimator.SetTrigger("Open_SmallGroup");
			}
			mIsActive = !mIsActive;
		}

		/// <summary>
		/// アクティブ状態なら閉じる
		/// </summary>
		public void Close()
        {
			// Pending triggers are cleared so a queued toggle cannot replay; an open entry then
			// jumps to the closed pose and the animator is advanced about one 30 fps frame so that
			// pose applies at once.
			mAnimator.ResetTrigger("Close_Stay_SmallGroup");
			mAnimator.ResetTrigger("Close_SmallGroup");
			mAnimator.ResetTrigger("Open_Stay_SmallGroup");
			mAnimator.ResetTrigger("Open_SmallGroup");

			if (mIsActive)
            {
				mIsActive = false;
				mAnimator.Play("Help_SmallGroup_close_stay");
				mAnimator.Update(0.03333f);
			}
		}
	}

	public class CHelpContent
	{
		public List<CHelpText> mHelpTexts = new();
		public DGeneralHelpGroupData mHelpGroup;
		public bool mIsBuilt;
		public Transform mIndexNode;
		public CButtonCtr mButtonControl;
		public int mIndex;
		public CHelpGameSystem mHelpMenu;
		public Animator mAnimator;

        public void ActivateChild(bool sw)
        {
			// 初回メニューオープン時
			if (sw && !mIsBuilt)
            {
				for (int i = 0; i < mHelpTexts.Count; i++)
                {
					_Setup(mHelpTexts[i], i);
				}
				mIsBuilt = true;
			}

			foreach(var child in mHelpTexts)
            {
				if(!sw)
                {
					child.Close();
				}
				child.mNode.gameObject.SetActive(sw);
			}

			// The header's Animator is looked up on first use; the null-conditional calls tolerate
			// a header without one.
			if(mAnimator == null)
            {
				mAnimator = mIndexNode.gameObject.GetComponent<Animator>();
			}
            if (sw)
			{
				mAnimator?.SetTrigger("Open_Stay_LargeGroup");
				mAnimator?.SetTrigger("Open_LargeGroup");
			}
			else
			{
				mAnimator?.SetTrigger("Close_Stay_LargeGroup");
				mAnimator?.SetTrigger("Close_LargeGroup");
			}
		}

		void _Setup(CHelpText helpText, int index)
        {
			foreach (var text in helpText.mNode.Find("Header_Help_Small_Group").gameObject.GetComponentsInChildren<TMPro.TMP_Text>(true))
			{
				text.text = helpText.mHelpText.m_sTitle;
			}
			helpText.mNode.Find("Text_details").gameObject.GetComponent<TMPro.TMP_Text>().text = helpText.mHelpText.m_sText;

			helpText.mIndex = index;
			helpText.mIsActive = false;

			// The parameter packs both indices, e.g. group 2, entry 5 gives 2*65536+5 = 131077,
			// which OnSmallMenu splits back.
			mButtonControl.AddButton("small", helpText.mNode.Find("Header_Help_Small_Group").gameObject, mHelpMenu.OnSmallMenu).SetParamInt(mIndex * 65536 + index);

			helpText.mAnimator = helpText.mNode.gameObject.GetComponent<Animator>();
		}
	}

	//	------------------------------------------------------------------------------
	//	ヘルプ内ゲームシステムスクリーン
	//	------------------------------------------------------------------------------
	public class CHelpGameSystem : MonoBehaviour
	{
		CButtonCtr mButtonControl;
		private SelbeDex.CAnimation mAnimation;
		State mState;
		List<CHelpContent> mHelp;
		/// <summary>
		/// -1 means no large group is open.
		/// </summary>
		int mCurrentActiveHelp = -1;
		Content mStartupContent = Content.None;

		public static CHelpGameSystem Open(Transform root, Content content = Content.None)
		{
			var comp = SelbeDex.CResource.LoadPrefab("Prefabs/OutGame/Help_Guide/Window_Dialg_GameSystem_Help.prefab", "Window_Dialg_GameSystem_Help", root, SelbeDex.UtDefine.EAssetBundleType.UI).AddComponent<CHelpGameSystem>();
			// Set before Start runs, so _SetupContent sees it.
			comp.mStartupContent = content;
			return comp;
		}

		void Init(CHelp help)
		{
		}

		void Start()
		{
			mState = State.Open;

			// ボタン制御初期化.
			mButtonControl = new CButtonCtr();
			mButtonControl.Initialize(this.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
			mAnimation = new SelbeDex.CAnimation(this.GetComponent<Animator>());
			mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
			mAnimation.PlayIn();

			_SetupContent();

			mButtonControl.AddButton("back", transform.Find("window/Btn_Close_Short").gameObject, _OnBack).SetAndroidBackKey(() => { _OnBack(null); });

			CBtnTapNg.Set(true);
			StartCoroutine(_OpenWindow());
		}

        void Update()
		{
			mButtonControl.Update();
		}

		IEnumerator _OpenWindow()
		{
			// Waits one frame before polling IsPlaying, then unlocks taps and allows input once
			// the in-animation ends.
			yield return null;

			yield return new WaitWhile(() => mAnimation.IsPlaying());

			CBtnTapNg.Set(false);
			mState = State.Idle;
		}

		IEnumerator _CloseWindow()
		{
			yield return null;
			
			yield return new WaitWhile(() => mAnimation.IsPlaying());
			
			Destroy(this.gameObject);
		}

		void _OnBack(CButton btn)
		{
			// Back is ignored while opening or closing, so one press starts a single close.
			if (mState != State.Idle)
			{
				return;
			}

			CSound.PlaySE(10001);

			mAnimation.PlayOut();
			mState = State.End;
			StartCoroutine(_CloseWindow());
		}

		public enum Content
		{
			Home,
			Menu,
			Character,
			Fragment,
			GiftFragment,
			Battle,
			Quest,
			Mission,
			Gacha,
			Shop,
			Search,
			Friend,
			None,
		}

		void _SetupContent()
		{
			Dictionary<string, CHelpContent> helps = new();

			// マスターデータ展開.
			foreach (var data in DGeneralHelpText.GetData().Values)
			{
				CHelpContent holder;
				// A group holder is created on the first text of its group; texts whose group has
				// no data are skipped.
				if (!helps.TryGetValue(data.m_sGroupID, out holder))
                {
					var group = DGeneralHelpGroup.GetData(data.m_sGroupID);
					if (group == null)
                    {
						continue;
					}
					holder = new ();
					holder.mHelpGroup = group;
					helps[data.m_sGroupID] = holder;
				}

				CHelpText helpText = new ();
				helpText.mHelpText = data;
				holder.mHelpTexts.Add(helpText);
			}

			// 大グループ
			mHelp = new List<CHelpContent>();

			foreach (var data in helps)
			{
				mHelp.Add(data.Value);
			}

			foreach(var value in mHelp)
            {
				// Subtracting display orders sorts each group's entries in ascending order.
				value.mHelpTexts.Sort((a, b) => a.mHelpText.m_iDispOrder - b.mHelpText.m_iDispOrder);
			}

			mHelp.Sort((a, b) => a.mHelpGroup.m_iDispOrder - b.mHelpGroup.m_iDispOrder);


			// Prefab展開.
			Transform content = transform.Find("window/Dialog_Help/Scroll View/Viewport/Content/List_Help_Group");
			for (int i = 0; i < mHelp.Count; i++)
			{
				CHelpContent createParams = mHelp[i];
				createParams.mIndex = i;
				createParams.mHelpMenu = this;
				createParams.mButtonControl = mButtonControl;
				// Child 0 is the header template and child 1 the entry template; clones are
				// appended after them, so the templates keep their indices.
				GameObject obj = GameObject.Instantiate(content.GetChild(0).gameObject, content);
				obj.SetActive(true);
				
				foreach (var text in obj.GetComponentsInChildren<TMPro.TMP_Text>(true))
				{
					text.text = createParams.mHelpGroup.m_sGroupName;
				}

				mButtonControl.AddButton("help", obj.transform.Find("Header_Help_LargeGroup").gameObject, _OnActivateHelp).SetParamInt(i);
				createParams.mIndexNode = obj.transform;

				for (int j = 0; j < createParams.mHelpTexts.Count; j++)
                {
					// Entries are appended right after their header, so the hierarchy lists each
					// header followed by its entries.
					var helpObj = GameObject.Instantiate(content.GetChild(1).gameObject, content);
					createParams.mHelpTexts[j].mNode = helpObj.transform;
					createParams.mHelpTexts[j].mIndex = j;
				}
			}

			if(mStartupContent != Content.None)
            {
				// The enum value is used as an index into the sorted groups, e.g. Battle (5) opens
				// the sixth group; out of range leaves none open.
				mCurrentActiveHelp = (int)mStartupContent;

				if(mHelp.Count > mCurrentActiveHelp && mCurrentActiveHelp >= 0)
                {
					StartCoroutine(_AdjustScrollPosition());
                }
				else
                {
					mCurrentActiveHelp = -1;
                }
			}
		}

		IEnumerator _AdjustScrollPosition()
		{
			ScrollRect scrollRect = transform.Find("window/Dialog_Help/Scroll View").GetComponent<ScrollRect>();

			yield return null;

			mHelp[mCurrentActiveHelp].ActivateChild(true);

			yield return null;

			// 大コンポーネント. 110 * 数
			float objSizeWhole = 110 * mHelp.Count;
			// 小コンポーネント 80 * 数
			float objSizeChild = 80 * mHelp[mCurrentActiveHelp].mHelpTexts.Count;

			float objSize = objSizeWhole + objSizeChild;
			float myRectSize = (scrollRect.transform as RectTransform).rect.height;

            float mypos = 110 * (int)mStartupContent;

            // If everything fits in the view, no scrolling is needed.
            if (objSize < myRectSize)
            {
                yield break;
            }

            float topBound = 0;
			float bottomBound = objSize - myRectSize;

			// Example: 12 groups (1320) plus 5 entries (400) is 1720; a view of 800 gives 920;
			// startup index 5 gives mypos 550, so the target is 1 - 550/920 ≈ 0.40, clamped at 0.
			float target = 1 - mypos / (bottomBound - topBound);

			if (target < 0)
            {
				target = 0;
            }

			scrollRect.verticalNormalizedPosition = target;
		}

		void _OnActivateHelp(CButton button)
		{
			if (mState != State.Idle)
			{
				return;
			}

			int index = button.GetParamInt();

			CSound.PlaySE(10002);

			// Tapping the open group closes it; any other tap closes the current group and opens
			// the tapped one.
			if (index == mCurrentActiveHelp)
            {
				mHelp[index].ActivateChild(false);
				mCurrentActiveHelp = -1;
				return;
            }

			if(mCurrentActiveHelp >= 0)
            {
				mHelp[mCurrentActiveHelp].ActivateChild(false);
			}
			mCurrentActiveHelp = index;
			mHelp[mCurrentActiveHelp].ActivateChild(true);
		}

        public void OnSmallMenu(CButton button)
        {
			CSound.PlaySE(10002);

			// 0~65535
			int par = button.GetParamInt();

			// Splits the packed value, e.g. 131077 gives group 2 and entry 5.
			int index = par / 65536;
			int index2 = par % 65536;

			mHelp[index].mHelpTexts[index2].Toggle();
		}

		enum State
		{
			Open,
			Idle,
			End,
		}
	}
}
