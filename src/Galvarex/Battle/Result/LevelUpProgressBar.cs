/*
 * Animates an Image fill through a list of per-level segments and reports level changes and a
 * derived experience value through callbacks. Init converts the segments into cumulative end
 * times. Start or Restart sets the starting fill, and Update maps eased elapsed time to a segment
 * and a fill, while Finish jumps straight to the final state. Owners read mIsMoving to learn when
 * playback is done, and can hold playback with mPause.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Galvarex.Game;

namespace Galvarex.Battle.Result
{
    public class LevelUpProgressBar : MonoBehaviour
    {
        private LeveledProgress[] mProgress;   // 進捗状態
        /// <summary>
        /// Cumulative end time of each segment, in seconds from the start.
        /// </summary>
        private float[] mTimes; // 進捗状態ごとの私かかる時間
        private Image mSliderImage; // レベルなどmaxのものはnull
        private Transform mMaxImage;
        private const float _MoveEnd = -1f;
        
        private float mEachTime; // 1レベルを上るのにかかる時間
        private float mStartTime; // この進捗が動き始めた時間
        private float mWholeTime; // 全体の動きにかかる時間

        public bool mIsMoving;
        public bool mPause;

        private Action<LevelUpProgressBar, int> mLevelUpCallback;
        private Action<LevelUpProgressBar, long, bool> mCurrentStateCallback;

        private int mCurrentProc;
        public long mCookie;
        /// <summary>
        /// Each segment lasts (End - Begin) × eachTime. Example with eachTime 0.5 and segments
        /// 0.25–1, 0–1 and 0–0.5: the durations are 0.375, 0.5 and 0.25, the end times are 0.375,
        /// 0.875 and 1.125, and the whole time is 1.125.
        /// </summary>
        public void Init(List<LeveledProgress> progress, float eachTime, 
            Action<LevelUpProgressBar, int> levelupCallback, 
            Action<LevelUpProgressBar, long, bool> currentStateCallback = null)
        {
            mProgress = progress.ToArray();
            mEachTime = eachTime;

            mTimes = new float[mProgress.Length];
            float totalTime = 0f;
            for (int i = 0; i < mProgress.Length; ++i)
            {
                float averageTime = (mProgress[i].End - mProgress[i].Begin) * mEachTime;
                mTimes[i] = averageTime + totalTime;
                totalTime += averageTime;
            }

            mWholeTime = totalTime;

            mStartTime = Time.time;
            mIsMoving = true;
            mLevelUpCallback = levelupCallback;
            mCurrentStateCallback = currentStateCallback;
            mCurrentProc = 0;

            mPause = false;
        }

        public void SetSliderImage(Image slider)
        {
            mSliderImage = slider;
        }

        public void SetMaxIcon(Transform maxImage)
        {
            mMaxImage = maxImage;
        }

        /// <summary>
        /// Sets the last segment's end fill and max icon and reports the last index, so callers see
        /// the final level.
        /// </summary>
        public void Finish()
        {
            if (mProgress == null)
            {
                return;
            }
            if (mProgress.Length == 0)
            {
                return;
            }
            if (mSliderImage)
            {
                mSliderImage.fillAmount = mProgress[mProgress.Length - 1].End;
            }
            mMaxImage.gameObject.SetActive(mProgress[mProgress.Length - 1].IsMaxLevel);
            if (mLevelUpCallback != null)
            {
                mLevelUpCallback(this, mProgress.Length - 1);
            }
            mIsMoving = false;
        }

        void SetBegin()
        {
            if (mProgress == null)
            {
                return;
            }
            if (mProgress.Length == 0)
            {
                return;
            }
            // A single segment whose Begin equals its End does not move, so it finishes at once.
            if (mProgress.Length == 1 && mProgress[0].Begin == mProgress[0].End)
            {
                Finish();
                return;
            }
            if (mSliderImage)
            {
                mSliderImage.fillAmount = mProgress[0].Begin;
            }
            // SetMaxIcon must be called before Start, since mMaxImage is used here without a
            // check.
            mMaxImage.gameObject.SetActive(mProgress[0].IsMaxLevel);
        }
        private void Start()
        {
            SetBegin();
        }

        /// <summary>
        /// Resets the clock so that time spent paused is not counted.
        /// </summary>
        public void Restart()
        {
            mCurrentProc = 0;
            mPause = false;
            mStartTime = Time.time;
            mIsMoving = true;
            SetBegin();
        }

        private void Update()
        {
            float currentExpValue = 0f;
            if (mIsMoving && !mPause)
            {
                float currentTime = Time.time - mStartTime;
                currentTime = _ConvertTimeAccel(currentTime);
                // On finishing, the level-up sound plays when a level was crossed (more than one
                // segment and the last starts at 0) or when the last segment fills up at max
                // level.
                if (mTimes.Length == 0 || currentTime >= mTimes[mTimes.Length - 1])
                {
                    if (mProgress.Length > 0 &&
                        ((mProgress[mProgress.Length - 1].Begin == 0 && mProgress.Length > 1) ||
                        (mProgress[mProgress.Length - 1].End == 1f && mProgress[mProgress.Length - 1].IsMaxLevel)))
                    {
                        CSound.PlaySE(10024);
                    }
                    Finish();
                    mIsMoving = false;
                }
                else
                {
                    float beginProcTime = 0f;
                    // Finds the segment whose time window contains the eased time; entering a new
                    // segment plays the level-up sound and reports its index.
                    for (int i = 0; i < mTimes.Length; ++i)
                    {
                        if (currentTime < mTimes[i] && currentTime > beginProcTime)
                        {
                            if (mCurrentProc != i)
                            {
                                CSound.PlaySE(10024);
                                mCurrentProc = i;
                                if (mLevelUpCallback != null)
                                {
                                    mLevelUpCallback(this, mCurrentProc);
                                }
                            }
                            float currentRatio = (mTimes[i] - beginProcTime) > 0f ? (currentTime - beginProcTime) / (mTimes[i] - beginProcTime) : 1f;
                            currentExpValue = mProgress[i].Begin + currentRatio * (mProgress[i].End - mProgress[i].Begin);
                            if (!mSliderImage)
                            {
                                break;
                            }
                            mSliderImage.fillAmount = currentExpValue;
                            break;
                        }
                        beginProcTime = mTimes[i];
                    }
                }
            }
            // Reports a value from the current segment's experience bounds each frame. For
            // example, bounds 100 and 300 at fill 0.25 give 200 × 0.75 + 100 = 250, and a frame
            // with no computed fill yields the segment's EndExperience. The last argument is true
            // once movement has stopped.
            if (mCurrentStateCallback != null && mProgress.Length != 0)
            {
                long experience = 0;
                if (currentExpValue < 1f && currentExpValue >= 0f)
                {
                    experience = (long)(((mProgress[mCurrentProc].EndExperience - mProgress[mCurrentProc].BeginExperience) * (double)(1f - currentExpValue)) + mProgress[mCurrentProc].BeginExperience);
                }
                mCurrentStateCallback(this, experience, !mIsMoving);
            }
        }

        // 先に最後には上がっていかない感じ
        private float _ConvertTimeAccel(float current)
        {
            // Eases time with a fourth root, so the bar moves fast at first and slows near the
            // end; for example, a sixteenth of the whole time maps to half of it.
            return Mathf.Pow(current / mWholeTime, 0.25f) * mWholeTime;
        }
    }
}
