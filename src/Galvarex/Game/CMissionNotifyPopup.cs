/*
 * Plays one mission notification. Create loads a format-specific prefab under the given parent,
 * and Init fills in text and gauge images from the Notify data before Unity calls Start. Update
 * then steps through In (entry animation), WaitProgress (base bar eased from the old ratio to the
 * new one), WaitTime (a hold) and Out (exit animation, then self-destruction). The manager stops
 * waiting when Out is entered, not when the object is destroyed.
 */
using System.Collections;
using UnityEngine;
using SelbeDex;
using UnityEngine.UI;
using System;
using TMPro;

namespace Galvarex.Game
{
    public class CMissionNotifyPopup : MonoBehaviour
    {
        private enum Sequence
        {
            In,
            WaitProgress,
            WaitTime,
            Out,
        }
        /// <summary>
        /// Used in seconds both as the gauge fill duration and as the hold time before the out
        /// animation.
        /// </summary>
        private const float WaitTime = 0.7f;

        private Sequence mSequence;
        private CAnimation mAnimation;
        private Image mBaseBar;
        private Animator mClearAnimation;
        private float mTime;
        private long mProgress;
        private long mProgressPrev;
        private long mWhole;
        private float mProgressMin;
        /// <summary>
        /// Min and max stay at 0 and 1 when Init takes its completed branch, since only the other
        /// branch assigns them.
        /// </summary>
        private float mProgressMax = 1;
        public static CMissionNotifyPopup Create(CMissionNotifyManager.Notify notify, Transform parent)
        {
            GameObject obj = null;
            switch (notify.missionGroup.m_sFormat)
            {
                case "regular":
                // Unknown formats fall back to the normal prefab, though the manager only forwards
                // four formats.
                default:
                    obj = CResource.LoadPrefab("Object_Mission_Notification_Normal.prefab", "Object_Mission_Notification_Normal", parent, UtDefine.EAssetBundleType.UI_Mission);
                    break;
                case "panel":
                    obj = CResource.LoadPrefab("Object_Mission_Notification_Special.prefab", "Object_Mission_Notification_Special", parent, UtDefine.EAssetBundleType.UI_Mission);
                    break;
                case "event_regular":
                case "event_point":
                    obj = CResource.LoadPrefab("Object_Mission_Notification_Event.prefab", "Object_Mission_Notification_Event", parent, UtDefine.EAssetBundleType.UI_Mission);
                    break;
            }
            // The null-conditional calls return null if the prefab failed to load, and the manager
            // skips waiting on a null popup.
            var pop = obj?.AddComponent<CMissionNotifyPopup>();
            pop?.Init(notify);
            return pop;
        }

        public IEnumerator WaitEnd()
        {
            return new WaitUntil(() => mSequence == Sequence.Out);
        }

        public void Init(CMissionNotifyManager.Notify notify)
        {
            mClearAnimation = transform.Find("base/Information/Gauge_Achievement").gameObject.GetComponent<Animator>();
            mClearAnimation.enabled = false;
            mProgress = notify.progress;
            mProgressPrev = notify.progress_prev;
            mWhole = notify.whole;
            transform.Find("base/Information/Text_Mission_Info").gameObject.GetComponent<TMP_Text>().text = notify.mission.m_sMisTxt;
            // A finished mission has its count wrapped in a color tag to set it apart.
            if (notify.progress == notify.whole)
            {
                transform.Find("base/Information/Gauge_Achievement/Num_Progress").gameObject.GetComponent<TMP_Text>().text = string.Format("<color=#FDE247>{0}/{1}</color>", notify.progress, notify.whole);
            }
            else
            {
                transform.Find("base/Information/Gauge_Achievement/Num_Progress").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}/{1}", notify.progress, notify.whole);
            }
            mBaseBar = transform.Find("base/Information/Gauge_Achievement/Gauge_Achievement_Base").gameObject.GetComponent<Image>();
            // A mission completed by this update skips the fill bars and shows the max gauge at
            // once. Otherwise the add bar shows the new ratio and the base bar starts at the old
            // one: 3 to 5 of 10 gives base 0.3 and add 0.5.
            if ((notify.progress_prev != notify.progress) && (notify.progress == notify.whole))
            {
                SetFinish();
            }
            else
            {
                mProgressMin = (float)notify.progress_prev / notify.whole;
                mProgressMax = (float)notify.progress / notify.whole;
                transform.Find("base/Information/Gauge_Achievement/Gauge_Achievement_Add").gameObject.GetComponent<Image>().fillAmount = mProgressMax;
                mBaseBar.fillAmount = mProgressMin;
                transform.Find("base/Information/Gauge_Achievement/Gauge_Achievement_Max").gameObject.SetActive(false);
            }
        }

        void SetFinish()
        {
            mClearAnimation.enabled = true;
            transform.Find("base/Information/Gauge_Achievement/Gauge_Achievement_Add").gameObject.SetActive(false);
            mBaseBar.gameObject.SetActive(false);
            transform.Find("base/Information/Gauge_Achievement/Gauge_Achievement_Max").gameObject.SetActive(true);
        }

        void Start()
        {
            mSequence = Sequence.In;
            mAnimation = new CAnimation(GetComponent<Animator>());
            mAnimation.Play("mis_notification_in");
            CSound.PlaySE(CSnddef.SE_REWARD);
        }

        void Update()
        {
            switch (mSequence)
            {
                case Sequence.In:
                    {
                        if (!mAnimation.IsPlaying())
                        {
                            // Equal old and new progress leaves nothing to animate, so the popup
                            // goes straight to the hold.
                            if (mProgress == mProgressPrev)
                            {
                                mSequence = Sequence.WaitTime;
                                mTime = Time.time;
                                if (mProgress == mWhole)
                                {
                                    SetFinish();
                                }
                            }
                            else
                            {
                                mSequence = Sequence.WaitProgress;
                                mTime = Time.time;
                            }
                        }
                    }
                    break;
                case Sequence.WaitProgress:
                    {
                        // Elapsed time is normalised to 0..1 over WaitTime, then raised to the
                        // 0.25 power to ease out. Halfway, at 0.35 s, t=0.5 becomes about 0.84, so
                        // 3 to 5 of 10 puts the base bar near 0.47.
                        float t = (Time.time - mTime) / WaitTime;
                        t = Math.Min(1, Math.Max(0, t));
                        t = Mathf.Pow(t, 0.25f);
                        float backValue = mProgressMin + t * (mProgressMax - mProgressMin);
                        mBaseBar.fillAmount = backValue;
                        // In the newly completed case this still runs the full 0 to 1 fill on the
                        // hidden base bar before the hold, and SetFinish is applied a second time.
                        if (t >= 1)
                        {
                            mSequence = Sequence.WaitTime;
                            mTime = Time.time;
                            if (mProgress == mWhole)
                            {
                                SetFinish();
                            }
                        }
                    }
                    break;
                case Sequence.WaitTime:
                    {
                        if ((Time.time - mTime) >= WaitTime)
                        {
                            mAnimation.Play("mis_notification_out");
                            // Entering Out releases the manager's WaitEnd, so the next queued
                            // popup can start during this out animation.
                            mSequence = Sequence.Out;
                        }
                    }
                    break;
                case Sequence.Out:
                    {
                        if (!mAnimation.IsPlaying())
                        {
                            // The object is destroyed only after the out animation has finished.
                            Destroy(this.gameObject);
                        }
                    }
                    break;
            }
        }
    }
}
