/*
 * Builds a confirmation dialog that lists every item from a set of mission rewards, waits for OK,
 * and reports completion through IsEnd. Create and CreateExt flatten each reward's item list into
 * mItems and clone the first row template under the scroll content until there are enough rows.
 * Start hides the window until no network request is connecting, then wires the OK button, fills
 * the rows and sets the result text. OK starts the out animation, and Update moves to Idle once
 * that animation stops. Item details go to the mission's own detail window when a CMission was
 * given; otherwise a standalone window is loaded.
 */
using System.Collections.Generic;
using System.Collections;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	public class CMissionConfirmDialog : MonoBehaviour
	{
		enum State
		{
			In,
			Out,
			Idle
		}

		/// <summary>
		/// These are message keys. The take-all message is formatted with the reward count, and the
		/// single-reward message is used as it is.
		/// </summary>
		const string SysMesTakeUnit = "M0003_01";
		const string SysMesTakeAll = "M0003_02";

		State mState;

		SelbeDex.CAnimation mAnimation;
		Obdanor.Feature.CButtonCtr mButtonControl;

		List<CMission.Reward> mRewards;
		List<(DItemRewardData, long)> mItems;

		Transform mListParent;

		CMission mMission;
		CTutorialCursor mTutorialCursor;
		bool mEnableButtonController;

		CAssetBundleCollectorMonoBehaviour mCollector;

		/// <summary>
		/// The CMission argument is also the asset-bundle collector, and passing it enables
		/// tutorial handling and the mission's shared item detail window.
		/// </summary>
		public static CMissionConfirmDialog Create(System.Collections.Generic.List<CMission.Reward> rewards, Transform parent, CMission collector)
		{
			GameObject go = CResource.LoadPrefab("Window_Dialog_Mission_Confirm.prefab", "Window_Dialog_Mission_Confirm", parent, UtDefine.EAssetBundleType.UI_Mission);
			CMissionConfirmDialog window = go.AddComponent<CMissionConfirmDialog>();
			window._Init(rewards, collector);
			return window;
		}

		/// <summary>
		/// With this variant mMission stays null, so no tutorial cursor appears and item details
		/// open through ItemDetailWindow.
		/// </summary>
		public static CMissionConfirmDialog CreateExt(System.Collections.Generic.List<CMission.Reward> rewards, Transform parent, CAssetBundleCollectorMonoBehaviour collector)
		{
			GameObject go = CResource.LoadPrefab("Window_Dialog_Mission_Confirm.prefab", "Window_Dialog_Mission_Confirm", parent, UtDefine.EAssetBundleType.UI_Mission);
			CMissionConfirmDialog window = go.AddComponent<CMissionConfirmDialog>();
			window._InitExt(rewards, collector);
			return window;
		}

		public bool IsEnd()
		{
			return mState == State.Idle;
		}

		IEnumerator Start()
		{
			var animator = GetComponent<Animator>();
			mAnimation = new SelbeDex.CAnimation(animator, false);

			// The animator and both roots are disabled together so nothing shows while a request
			// is connecting. All three are re-enabled after the wait.
			animator.enabled = false;
			var window = transform.Find("window");
			var bg = transform.Find("Bg");
			window.gameObject.SetActive(false);
			bg.gameObject.SetActive(false);

			yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);

			animator.enabled = true;
			window.gameObject.SetActive(true);
			bg.gameObject.SetActive(true);

			mButtonControl = new Obdanor.Feature.CButtonCtr();
			mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
			var okButton = mButtonControl.AddButton("Ok", transform.Find("window/Btn/button_ok").gameObject, _OnOk);

			mState = State.In;
			_SetupList();
			// The text counts rewards, not items. For example, two rewards that each hold three
			// items still show the take-all message with 2.
			transform.Find("window/Text_Result").gameObject.GetComponent<TMPro.TMP_Text>().text = mRewards.Count > 1 ?
				DSystemMessage.Format(SysMesTakeAll, CString.ChangeCommaNumber(mRewards.Count)):
				DSystemMessage.GetMessage(SysMesTakeUnit)
			;

			// In the tutorial's Confirm step, input stays off for 0.5 seconds until
			// SetupTutorialCursor points at OK. In every other case input is live at once.
			if (mMission != null && mMission.mIsTutorial && mMission.mTutorlaiProgress == CMission.TutorialProgress.Confirm)
			{
				mEnableButtonController = false;
				StartCoroutine(SetupTutorialCursor(okButton));
			}
			else
			{
				mEnableButtonController = true;
			}
		}

		IEnumerator SetupTutorialCursor(Obdanor.Feature.CButton okButton)
		{
			yield return new WaitForSeconds(0.5f);

			mTutorialCursor = CTutorialCursor.Activate(okButton, CTutorialCursor.Position.Top, null, 0.5f);
			mEnableButtonController = true;
		}

		void Update()
		{
			// mButtonControl is created only after Start's wait, and the flag becomes true only
			// after that point, so Update never touches a null controller.
			if (mEnableButtonController)
			{
				mButtonControl.Update();
			}

			switch (mState)
			{
				case State.Out:
					// Only Out is polled here. The dialog stays in In until _OnOk starts the out
					// animation and sets Out.
					if (!mAnimation.IsPlaying())
					{
						mState = State.Idle;
					}


					break;

				default:
					break;

			}
		}

		public void _OnOk(Obdanor.Feature.CButton btn)
		{
			mAnimation.Play("com_window_dialog_act_out");
			mTutorialCursor?.Deactivate();
			mState = State.Out;
			CSound.PlaySE(CSnddef.SE_OK);
		}

		/// <summary>
		/// This runs from Create before Start, so the rows are cloned before _SetupList fills them.
		/// The rewards are copied into a new list, so later additions or removals on the caller's
		/// list do not reach this dialog.
		/// </summary>
		void _Init(List<CMission.Reward> rewards, CMission collector)
		{
			mMission = collector;
			mCollector = collector;
			mRewards = new List<CMission.Reward>(rewards);
			mItems = new List<(DItemRewardData, long)>();

			foreach (var reward in mRewards)
			{
				foreach ((DItemRewardData, long) item in reward.mRewards)
				{
					mItems.Add(item);
				}
			}

			mListParent = transform.Find("window/Scroll View/Viewport/Content");
			_PrepareList();
		}

		void _InitExt(List<CMission.Reward> rewards, CAssetBundleCollectorMonoBehaviour collector)
		{
			mMission = null;
			mCollector = collector;
			mRewards = new List<CMission.Reward>(rewards);
			mItems = new List<(DItemRewardData, long)>();

			foreach (var reward in mRewards)
			{
				foreach ((DItemRewardData, long) item in reward.mRewards)
				{
					mItems.Add(item);
				}
			}

			mListParent = transform.Find("window/Scroll View/Viewport/Content");
			_PrepareList();
		}

		void _PrepareList()
		{
			// Child 0 serves as the row template, so the content must start with at least one
			// child. For example, 5 items and 2 existing rows add 3 clones. Surplus rows are left
			// for _SetupList to hide.
			if (mItems.Count > mListParent.childCount)
			{
				int num = mItems.Count - mListParent.childCount;
				for (int i = 0; i < num; ++i)
				{
					UnityEngine.Object.Instantiate(mListParent.GetChild(0), mListParent);
				}
			}
		}

		void _SetupList()
		{
			// Row i shows mItems[i], and rows past the item count are deactivated.
			for (int i = 0; i < mListParent.childCount; ++i)
			{
				if (i < mItems.Count)
				{
					mListParent.GetChild(i).gameObject.SetActive(true);
					_SetupContents(mListParent.GetChild(i), mItems[i]);
				}
				else
				{
					mListParent.GetChild(i).gameObject.SetActive(false);
				}
			}
		}

		void _SetupContents(Transform node, (DItemRewardData, long) reward)
		{
			DItemRewardData data = reward.Item1;
			var icon = node.Find("Base/Icon_Item_160x160");
			// A new CRewardItemBox is added on every call, so each row is set up only once, from
			// Start.
			var box = icon.gameObject.AddComponent<Galvarex.Game.CRewardItemBox>();
			string category;

			switch (data.m_eRewardType)
			{
				// Only item rewards get a detail button. The item ID is carried as the button's
				// string parameter to _OnDetail.
				case DItemRewardData.RewardType.Item:
					box.InitItem(Galvarex.Game.CRewardItemBox.State.Opened, data.m_sItemID, -1, 0);
					{
						var buttonIcon = box.transform.Find("Image").GetComponent<UnityEngine.UI.Button>().gameObject;
						buttonIcon.SetActive(true);
						mButtonControl.AddButton("detail", buttonIcon, _OnDetail).SetParamString(data.m_sItemID);
					}
					break;

				// Character and fragment images are opened through the collector before the box is
				// initialised with them.
				case DItemRewardData.RewardType.Character:
					mCollector.OpenCharacterImageAssetBundle(DCharacter.GetData(data.m_sCharaID));
					box.InitCharacter(Galvarex.Game.CRewardItemBox.State.Opened, data.m_sCharaID, 0, 0, false, false);
					break;

				case DItemRewardData.RewardType.Fragment:
					mCollector.OpenFragmentImageAssetBundle(DFragment.GetData(data.m_sFragmentID));
					box.InitFragment(Galvarex.Game.CRewardItemBox.State.Opened, data.m_sFragmentID, false, false, false, -1, 0);
					box.SetLevel();
					break;

				case DItemRewardData.RewardType.IllusionStone:
					box.InitStone(Galvarex.Game.CRewardItemBox.State.Opened, data.m_sIllsStnID, -1, 0);
					break;

			}

			node.Find("Base/Text_Reward_Name").gameObject.GetComponent<TMPro.TMP_Text>().text = data.GetNameAndDetail(out category, false);
			node.Find("Base/Num_Get").gameObject.GetComponent<TMPro.TMP_Text>().text = "× " + CString.ChangeCommaNumberL( reward.Item2 );
		}

		void _OnDetail(Obdanor.Feature.CButton button)
		{
			string itemID = button.GetParamString();
			DItemSettingData data = DItemSetting.GetData(itemID);

			// An ID with no item-setting entry opens nothing and plays no sound.
			if( data == null)
			{
				return;
			}

			if(mMission != null)
			{
				CSound.PlaySE(CSnddef.SE_OK);
				mMission.mItemDetailWindow.Open(data);
			}
			else
			{
				CSound.PlaySE(CSnddef.SE_OK);
				StartCoroutine(ItemDetailWindow(transform.parent, itemID));
			}
		}

		/// <summary>
		/// Loads a detail window under node and opens it with illusion-stone data for the ID,
		/// falling back to item-setting data. The window is destroyed once it closes. The first
		/// yield gives the window one frame before IsOpen is polled.
		/// </summary>
		static public IEnumerator ItemDetailWindow(Transform node, string item_id)
		{
			GameObject go = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", node, UtDefine.EAssetBundleType.UI_ItemList);
			CItemDetailWindow window = go.AddComponent<CItemDetailWindow>();
			DItemIllusionStoneData data = DItemIllusionStone.GetData(item_id);

			if (data != null)
			{
				window.Open(data);
			}
			else
			{
				window.Open(DItemSetting.GetData(item_id));
			}

			yield return null;
			yield return new WaitWhile(() => { return window.IsOpen(); });

			GameObject.Destroy(go);
		}
    }
}
