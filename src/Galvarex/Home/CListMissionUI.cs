/*
 * Fills one Unity list row for a single mission reward: the progress gauge and count, mission
 * text, NEW icon, remaining time, reward icons and its buttons. Init stores the parent mission,
 * the reward and its index, then runs the Set methods and InitButton in turn. OnEnable and Start
 * also call InitButton, but it returns early until Init has set the parent. Buttons are registered
 * once per row instance through the parent's button controller. Their parameters, animation clips
 * and enabled state are applied again on every call, so reactivating the row refreshes them.
 */
using System;
using Obdanor.Feature;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
    public class CListMissionUI : MonoBehaviour
    {
        #region Function
        /// <summary>
        /// Sets the panel flag to false before InitButton reads it. Nothing in this class sets it
        /// to true, so any Enable(mIsPanelMission) call made after this Init passes false.
        /// </summary>
        public virtual void Init(CMission parent, CMission.Reward reward, int rewardIndex)
        {
            mParentInstance = parent;
            mReward = reward;
            mRewardIndex = rewardIndex;
            mIsPanelMission = false;

            // 進捗
            SetProgress();

            // 情報
            SetInformation();

            // NEWアイコン 情報横に配置します
            SetNew();

            // 残り時間
            SetRemain();

            // 報酬獲得アイコン
            SetIcon();

            // ボタン登録する・イベント設定する
            InitButton();
        }
        #endregion

        #region Private
        /// <summary>
        /// OnEnable runs before Start and can run before Init on a freshly created object. In that
        /// case the parent null check in InitButton makes the call do nothing. After Init,
        /// re-enabling the row re-applies the button state for the current reward.
        /// </summary>
        private void OnEnable()
        {
            // ボタンを登録する・イベントを設定する
            InitButton();
        }

        private void Start()
        {
            // ボタンを登録する・イベントを設定する
            InitButton();
        }

        /// <summary>
        /// ボタンを登録するイベントを設定する
        /// </summary>
        protected void InitButton()
        {
            // Init sets the parent, and every later step needs its button controller and
            // callbacks.
            if (mParentInstance == null)
            {
                return;
            }

            if (mButtonController == null)
            {
                mButtonController = mParentInstance.mButtonController;
            }

            var obtain = transform.Find("Object/Base/Information/Btn_Get");
            if(obtain && mObtainButton == null)
            {
                // The registration name is built from the index and the parent's mode. For
                // example, index 2 gives a name starting with "Obtain2" followed by the mode. The
                // null check keeps repeated InitButton calls from registering it again.
                mObtainButton = mButtonController.AddButton(string.Format("Obtain{0}{1}", mRewardIndex, mParentInstance.mMissionMode), obtain.gameObject, mParentInstance.OnObtainReward, null, null, null, null, null);
            }

            // 獲得ボタンではない方も設定しておく 演出再生に利用する
            if (mBaseButton == null)
            {
                mBaseButton = mButtonController.AddButton(string.Format("Base{0}{1}", mRewardIndex, mParentInstance.mMissionMode), this.gameObject, mParentInstance.OnObtainReward, null, null, null, null, null);
            }
            // The base button gets the index on every path, whichever branch follows.
            mBaseButton.SetParamInt(mRewardIndex);

            // Obtainable reward: the obtain button is made interactable and the base button gets
            // the Selected clip for its Normal and Selected states.
            if (mReward.CanObtain())
            {
                if (mObtainButton != null)
                {
                    mObtainButton.SetParamInt(mRewardIndex);
                    mObtainButton.Interactable(true);
                }

                mBaseButton.SetParamInt(mRewardIndex);
                mBaseButton.Enable(mIsPanelMission);
                // 全てNormalアニメを再生する
                mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,
                    CBtnAnimeData.EAnimeType.Selected);
                mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected,
                    CBtnAnimeData.EAnimeType.Selected);
                mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed,
                    CBtnAnimeData.EAnimeType.Pressed);
                mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted,
                    CBtnAnimeData.EAnimeType.Highlighted);
                mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled,
                    CBtnAnimeData.EAnimeType.Disabled);
            }
            else
            {
                if(mObtainButton != null)
                {
                    mObtainButton.Interactable(false);
                }

                // 受取済み
                if (mReward.mObtained || !mReward.mReleased)
                {
                    // 押せない でRewardDetailButtonは押せるようにする
                    // 全てDisabledアニメを再生する
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,
                        CBtnAnimeData.EAnimeType.Disabled);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected,
                        CBtnAnimeData.EAnimeType.Disabled);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed,
                        CBtnAnimeData.EAnimeType.Disabled);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted,
                        CBtnAnimeData.EAnimeType.Disabled);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled,
                        CBtnAnimeData.EAnimeType.Disabled);
                    mBaseButton.Enable(false);
                }
                else
                {
                    // 押せない でRewardDetailButtonは押せるようにする
                    // 全てNormalアニメを再生する
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,
                        CBtnAnimeData.EAnimeType.Normal);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected,
                        CBtnAnimeData.EAnimeType.Normal);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed,
                        CBtnAnimeData.EAnimeType.Normal);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted,
                        CBtnAnimeData.EAnimeType.Normal);
                    mBaseButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled,
                        CBtnAnimeData.EAnimeType.Normal);
                    mBaseButton.Enable(mIsPanelMission);
                }
            }

            if (obtain)
            {
                // Every TMP_Text under the obtain button gets the same label, chosen by whether
                // the reward was already received.
                var texts = obtain.gameObject.GetComponentsInChildren<TMP_Text>();
                foreach (var tex in texts)
                {
                    tex.text = mReward.mObtained ? "受け取り済" : "受け取る";
                }
            }

            var detailIcon1 = transform.Find("Object/Base/Reward/Icon1");
            var detailIcon2 = transform.Find("Object/Base/Reward/Icon2");

            // Reward Button
            if (mRewardDetailButton[0] == null && detailIcon1)
            {
                // The callback reads the index from the button parameter instead of from the name,
                // so it reports the value set below even after a later Init. The second argument
                // tells the parent which icon slot, 0 or 1, was pressed.
                mRewardDetailButton[0] = mButtonController.AddButton(string.Format("Reward{0}_0", mRewardIndex), detailIcon1.gameObject, (b) =>
                {
                    mParentInstance.OnDetailReward(b.GetParamInt(), 0);
                });
            }
            if (mRewardDetailButton[1] == null && detailIcon2)
            {
                mRewardDetailButton[1] = mButtonController.AddButton(string.Format("Reward{0}_1", mRewardIndex), detailIcon2.gameObject, (b) =>
                {
                    mParentInstance.OnDetailReward(b.GetParamInt(), 1);
                });
            }
            // The detail buttons are enabled whatever the reward state, so details stay viewable
            // for obtained or locked rewards.
            if (mRewardDetailButton[0] != null) {
                mRewardDetailButton[0].Enable(true);
                mRewardDetailButton[0].SetParamInt(mRewardIndex);
            }
            if (mRewardDetailButton[1] != null)
            { 
                mRewardDetailButton[1].Enable(true);
                mRewardDetailButton[1].SetParamInt(mRewardIndex);
            }
        }

        /// <summary>
        /// 進捗に関して
        /// </summary>
        protected virtual void SetProgress()
        {
            // The gauge has three states. It is shown full with the obtain icon when the reward
            // can be obtained. It is shown full with the complete mark when the reward was
            // obtained. Otherwise it is filled partially.
            var gauge = transform.Find("Object/Base/Information/Gauge_Achievement");
            // 獲得可能状態なら進捗ゲージは非表示にし、進捗ゲージがMAXの時に表示しているアイコンを表示する
            if (mReward.CanObtain())
            {
                gauge.Find("Gauge_Achievement_Base").gameObject.SetActive(false);
                var max = gauge.Find("Gauge_Achievement_Max").gameObject;
                max.SetActive(true);
                max.GetComponent<Image>().fillAmount = 1;
                gauge.Find("Icon_Get_Possible").gameObject.SetActive(true);
                transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(false);
            }
            else
            {
                gauge.Find("Icon_Get_Possible").gameObject.SetActive(false);
                // 獲得済みなら進捗ゲージがMAXの時に表示しているアイコンを表示する
                if (mReward.mObtained)
                {
                    gauge.Find("Gauge_Achievement_Base").gameObject.SetActive(false);
                    var max = gauge.Find("Gauge_Achievement_Max").gameObject;
                    max.SetActive(true);
                    max.GetComponent<Image>().fillAmount = 1;

                    transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(true);
                }
                else
                {
                    var baseBar = gauge.Find("Gauge_Achievement_Base").gameObject;
                    baseBar.SetActive(true);
                    // The double casts give a fractional ratio, so a progress of 3 of 10 gives a
                    // fill of 0.3.
                    baseBar.GetComponent<Image>().fillAmount = (float)((double)mReward.mProgress / (double)mReward.mWhole);

                    // 進捗ゲージがMAXの時に出るアイコンとクリアで表示する、小さい三角のアイコンは非表示にしておく
                    gauge.Find("Gauge_Achievement_Max").gameObject.SetActive(false);
                    transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(false);
                }
            }
            // 現在の所持数等に関してのテキスト
            // 報酬受け取り可能になったら黄色くする
            if(mReward.mProgress == mReward.mWhole)
            {
                // When progress equals the whole, the count is wrapped in a yellow colour tag, for
                // example "10/10". Any other value is written plain.
                gauge.Find("Txt_Possess").gameObject.GetComponent<TMP_Text>().text = string.Format("<color=#FDE247>{0}/{1}</color>", mReward.mProgress, mReward.mWhole);
            }
            else
            {
                gauge.Find("Txt_Possess").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}/{1}", mReward.mProgress, mReward.mWhole);
            }
        }

        /// <summary>
        /// 情報に関して
        /// </summary>
        protected void SetInformation()
        {
            // The mission's text is shown as the row title.
            transform.Find("Object/Base/Text_Mission").gameObject.GetComponent<TMP_Text>().text = mReward.mMission.m_sMisTxt;
        }

        /// <summary>
        /// NEWアイコンに関して 情報横に配置します
        /// </summary>
        protected virtual void SetNew()
        {
            transform.Find("Object/Base/Icon_New").gameObject.SetActive(mReward.mIsNew);
        }

        /// <summary>
        /// リミットに関して
        /// </summary>
        protected void SetRemain()
        {
            // The remaining time text comes from the parent type's static formatter applied to the
            // reward's end value. The label is switched on each time.
            var remainText = CMission.RemainToString(mReward.mEnd);
            var obj = transform.Find("Object/Base/Txt_Limit").gameObject;
            obj.GetComponent<TMP_Text>().text = remainText;
            obj.SetActive(true);
        }

        /// <summary>
        ///  報酬獲得アイコンのセット用
        /// </summary>
        protected virtual void SetIcon()
        {
            var list = transform.Find("Object/Base/Reward");
            // Every child is hidden first and then turned on again by the loop for each reward.
            // With no rewards, every child stays hidden.
            for (int c = 0; c < list.childCount; c++)
            {
                list.GetChild(c).gameObject.SetActive(false);
            }

            // Child i of Reward holds the i-th reward. GetChild needs at least as many children as
            // there are rewards.
            for (int i = 0; i < mReward.mRewards.Length; i++)
            {
                var rewardParent = list.GetChild(i);
                rewardParent.gameObject.SetActive(true);
                var rewardView = rewardParent.GetChild(0).gameObject;

                var iconList = rewardView.GetComponent<Galvarex.Game.CRewardItemBox>();
                // The item box component is added on first use, so the prefab child does not need
                // to carry it.
                if (iconList == null) { iconList = rewardView.AddComponent<Galvarex.Game.CRewardItemBox>(); }
                var state = mReward.mObtained ? Galvarex.Game.CRewardItemBox.State.Got : Galvarex.Game.CRewardItemBox.State.Opened;

                // The parent opens the icon's asset bundle for this item before the box is
                // initialised with it.
                mParentInstance.OpenRewardIconAssetBundle(mReward.mRewards[i].Item1);

                iconList.InitReward(state, mReward.mRewards[i].Item1, mReward.mRewards[i].Item2, 0);
                iconList.SetLevel();
                if (state == Galvarex.Game.CRewardItemBox.State.Got)
                {
                    iconList.SetGet(true);
                }
                else
                {
                    if (iconList.gameObject.activeSelf)
                    {
                        // Active boxes that are not obtained have their animator advanced by five
                        // seconds in one step. They therefore show the state reached after that
                        // time instead of playing from the start. The null-conditional skips boxes
                        // without an animator.
                        iconList.mAnimator?.Update(5.0f);
                    }
                }
            }
        }
        #endregion

        #region Variable

        /// <summary>
        /// 各ボタンクラス ここから各ボタンのイベントを登録してやる
        /// </summary>
        protected CButtonCtr mButtonController;

        /// <summary>
        /// 報酬ボタンリンク 以下順番で報酬画面のボタン
        /// Obtain 獲得ボタン
        /// Base ベースのボタン
        /// </summary>
        public Obdanor.Feature.CButton mObtainButton;
        /// <summary>
        /// The row's own GameObject is registered as this button, and it is the one the effect
        /// playback uses.
        /// </summary>
        public Obdanor.Feature.CButton mBaseButton;
        /// <summary>
        /// The two slots match the Icon1 and Icon2 children under Reward. A slot stays null when
        /// its child is missing.
        /// </summary>
        protected CButton[] mRewardDetailButton = new CButton[] { null, null };

        /// <summary>
        /// 表示する報酬
        /// </summary>
        protected CMission.Reward mReward;

        /// <summary>
        /// 自分が所属しているインスタンスを控えますわ
        /// </summary>
        protected CMission mParentInstance;

        /// <summary>
        /// 何番目のやつか 親のみ
        /// </summary>
        protected int mRewardIndex;

        /// <summary>
        /// パネルミッション用フラグ
        /// </summary>
        protected bool mIsPanelMission;
        #endregion
    }
}
