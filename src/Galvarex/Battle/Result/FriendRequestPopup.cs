//============================================================================
/*! @file
	フレンド申請ダイアログ
*/
//============================================================================
namespace Galvarex.Battle.Result
{
	using UnityEngine;
	using System;
	using TMPro;
	using SelbeDex = global::SelbeDex;

	using Galvarex.Game;
	using Galvarex.Home;
	using Galvarex.Network;
	using Galvarex.Unit;
using SelbeDex.Json;

	/// <summary>
	/// Shows one player's data with a Cancel button and, when the user ID is not "-1", an
	/// application button. Sending a request waits for the network, shows a confirmation dialog,
	/// and then closes through the same path as Cancel. IsEnd turns true once the close animation
	/// has finished.
	/// </summary>
	public class FriendRequestPopup : MonoBehaviour
	{
		/// <summary>
		/// In is the interactive state that Start sets. NetworkConnect and CommonDialog block input
		/// while the request or its dialog is up. Out plays the close animation, and Idle is the
		/// end state that IsEnd reports.
		/// </summary>
		private enum	Sequence
		{
			NetworkConnect,
			CommonDialog,
			In,
			Out,
			Idle,
		};

		private const	string	CancelKey = "ResultFriendRequest/Cancel";
		private const	string	SubmitKey = "ResultFriendRequest/Submit";

		private Sequence					mSequence;
		private SelbeDex.CAnimation		mAnimation;
		private Home.CFriendData			mSupportData;
		private CAllyUnit					mSupportUnit;
		private Obdanor.Feature.CButtonCtr	mButtonController;
		private Action						mOnNetworkDone;
		private Reward						mReward;
		

		public static FriendRequestPopup	Create(string json, string type
										  , Transform parent
										  , Obdanor.Feature.CButtonCtr buttonController
										  , BattleResult btlResult
										  , Reward reward)
		{
			// Loads the dialog prefab under parent and runs Init at once, so the buttons exist
			// before Start sets the In state.
			var prefab = SelbeDex.CResource.LoadPrefab("Window_Dialog_Friend_Application.prefab", "Window_Dialog_Friend_Application", parent, SelbeDex.UtDefine.EAssetBundleType.UI_Battle_Result);
			FriendRequestPopup o = prefab.AddComponent<FriendRequestPopup>();
			o.Init(json, type, buttonController, btlResult, reward);

			return o;
		}

		public bool			IsEnd()
		{
			return mSequence == Sequence.Idle;
		}

		private void		Init(string json, string type, Obdanor.Feature.CButtonCtr buttonController, BattleResult btlResult, Reward reward)
		{
			var supportList = transform.Find("window/List_Support_Friend").gameObject.AddComponent<Galvarex.Home.CFriendUI>();
			mSupportData = CFriendData.Create(JsonNode.Parse(json));
			// Resets the shared static support type to 0 before the list is initialized.
			CFriendData.mCurrentSupportType	= 0;
			supportList.Initialize(btlResult, true, 0, mSupportData, Home.CSortDialog.Method.Level, CFriendUI.UIType.Find, false);
			supportList.mForceSingletapMode = true;
			supportList.SetupButtonCallback(buttonController, null, _OnSupportSettings, _OnCharacterDetail, _OnFragmentDetail, null, null, null, null);

			mButtonController = buttonController;

			int currentFriend = reward.mParam.mCurrentFriendNum;
			// Shows the current friend count over the player's friend limit; HeroRankUp updates
			// that limit when the rank rises.
			transform.Find("window/Friend_count/Num_Friend").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}/{1}", currentFriend, Galvarex.Game.CGameWork.m_PlayerData.m_FriendMax);

			mButtonController.AddButton(CancelKey, transform.Find("window/Btn/Button_Cancel").gameObject, _OnCancel);
			// There is no application button when the user ID is "-1"; _OnSubmit parses this ID as
			// a long.
			if (mSupportData.mUserID != "-1")
			{
				mButtonController.AddButton(SubmitKey, transform.Find("window/Btn/Button_Application").gameObject, _OnSubmit);
			}

			mReward = reward;
		}

		private void Start()
		{
			mSequence = Sequence.In;
			mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);
		}

		private void Update()
		{
			switch (mSequence)
			{
				case Sequence.NetworkConnect:
					// Polls until the request is no longer connecting. The callback then moves the
					// sequence to CommonDialog or In, so it runs only once.
					if (!CNetworkRequest.isStatusConnecting && mOnNetworkDone != null)
					{
						mOnNetworkDone();
					}
					break;
				case Sequence.In:
					break;
				case Sequence.Out:
					if (!mAnimation.IsPlaying())
					{
						// Both buttons are removed only after the close animation ends, just
						// before the sequence reports Idle.
						mButtonController.DelButton(CancelKey);
						mButtonController.DelButton(SubmitKey);
						mSequence = Sequence.Idle;
					}
					break;
				case Sequence.CommonDialog:
					break;
			}
		}
		
		private void _OnSupportSettings(int index)
		{
			if (mSequence != Sequence.In)
				return;
				
			if (CNetworkRequest.isStatusConnecting)
				return;

			CSound.PlaySE(10000);
			Home.CHomeSupportSet.SceneSettingConfirmationBattleResultPopup(10001, mSupportData.mSupportSettings, false);
		}

		private void _OnCancel(Obdanor.Feature.CButton param)
		{
			// A null param marks the call from the confirmation dialog. That call bypasses the In
			// check, because the sequence is CommonDialog at that point.
			if(mSequence != Sequence.In && param != null)
				return;

			if (CNetworkRequest.isStatusConnecting)
				return;

			CSound.PlaySE(10001);
			mAnimation.Play("com_window_dialog_act_out");
			mSequence = Sequence.Out;
		}

		private void _OnSubmit(Obdanor.Feature.CButton param)
		{
			if(mSequence != Sequence.In)
				return;

			if (CNetworkRequest.isStatusConnecting)
				return;

			CSound.PlaySE(10000);
			mSequence = Sequence.NetworkConnect;

			// The request is sent before mOnNetworkDone is assigned; Update reads the callback on
			// a later frame.
			CNetworkRequest.ReqApiFriendRequest(long.Parse(mSupportData.mUserID));

			mOnNetworkDone = delegate ()
			{
				if (!CNetworkRequest.isStatusError)
				{
					mSequence = Sequence.CommonDialog;
					new Galvarex.Game.CDialog(Galvarex.Game.CDialog.EType.OK, Galvarex.Game.CDialog.ETitle.Confirmation, MD.DSystemMessage.Format("M0002_16", mSupportData.mUserName), delegate (Galvarex.Game.CDialog dlg) {
					// Any selection other than -1 closes the popup through _OnCancel(null).
					if (dlg.m_SelectBtn != -1)
						{
							_OnCancel(null);
						}
					});
				}
				else
				{
					// On error the sequence returns to In, so the user can try again.
					mSequence = Sequence.In;
				}
			};
		}

		private void _OnCharacterDetail(int index)
		{
			if (mSequence != Sequence.In)
				return;

			if (CNetworkRequest.isStatusConnecting)
				return;

			CSound.PlaySE(10004);

			// Puts the detail view one sorting order above the canvas that holds this dialog.
			Home.CCharacterDetail.SetPriority(this.gameObject.GetComponentInParent<Canvas>().sortingOrder + 1);

			Home.CCharacterDetail.SetCharacter(mSupportData.mCharacterParam);

			// Passes callbacks that switch the reward menu off and on for the detail view.
			Home.CCharacterDetail.SceneSettingFromBattle(
					delegate { mReward.SwitchMenu(false); },
					delegate { mReward.SwitchMenu(true ); });
		}

		void _OnFragmentDetail(int index)
		{
			if (mSequence != Sequence.In)
				return;
				
			if (CNetworkRequest.isStatusConnecting)
				return;

			CSound.PlaySE(10004);

			Home.CFragmentDetail.SetPriority(this.gameObject.GetComponentInParent<Canvas>().sortingOrder + 1);
			Home.CFragmentDetail.SetFragment(mSupportData.mFragmentParam);
			Home.CFragmentDetail.SceneSettingFromBattle(
					delegate { mReward.SwitchMenu(false); },
					delegate { mReward.SwitchMenu(true ); });
		}
	}
}
