/*
 * Shows the hero rank and hero-fragment experience gained in a battle as two animated gauges. A
 * Parameter is filled from the battle result JSON by Init. SetGameObject then attaches a
 * HeroResult to the spawned prefab and passes the Parameter to Initialize, which turns the before
 * and after values into one LeveledProgress segment per level. Start wires those segments into
 * LevelUpProgressBar components. Update runs the hero gauge first, then the fragment gauge, then
 * waits for a tap, and IsEnd reports completion to BattleResult once the state reaches Idle.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
    public class HeroResult : MonoBehaviour
    {
        /// <summary>
        /// Holds the before and after values for one battle and acts as the hero step of
        /// BattleResult's sequence. Levels default to 1 and experience to 0 when the JSON lacks a
        /// key.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter
        {
            /// <summary>
            /// SetGameObject sets this and IsEnd reads it, so IsEnd must not be called before the
            /// game object has been supplied.
            /// </summary>
            public HeroResult mUpdateTask;
            public int mPreviousLevel = 1;
            public int mCurrentLevel = 1;
            public int mPreviousFragmentLevel = 1;
            public int mCurrentFragmentLevel = 1;
            public long mPreviousExp;
            public long mCurrentExp;
            public long mPreviousFragmentExp;
            public long mCurrentFragmentExp;
            public string mFragmentLevelUpType = "";
            public string mHeroFragment = "";
            public bool mIsEnable;

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
            {
                return BattleResult.Sequence.Hero;
            }

            string BattleResult.ISequenceParameter.GetPrefab()
            {
                return "HeroLv.prefab";
            }
            /// <summary>
            /// The component is added and initialized in one call, so its segment lists exist
            /// before Unity calls its Start.
            /// </summary>
            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
            {
                mUpdateTask = go.AddComponent<HeroResult>();
                mUpdateTask.Initialize(instance, this);
            }
            bool BattleResult.ISequenceParameter.IsEnd()
            {
                return mUpdateTask.IsEnd();
            }
            /// <summary>
            /// True if either level or either experience value changed; Start uses it to decide
            /// whether to play the gauge sound.
            /// </summary>
            public bool HasExp()
            {
                return (mPreviousExp != mCurrentExp ||
                    mPreviousLevel != mCurrentLevel ||
                    mPreviousFragmentExp != mCurrentFragmentExp ||
                    mPreviousFragmentLevel != mCurrentFragmentLevel);
            }

            public bool HasHeroLevelUp()
            {
                return mPreviousLevel != mCurrentLevel;
            }

            public bool HasHeroFragmentLevelUp()
            {
                return mPreviousFragmentLevel != mCurrentFragmentLevel;
            }

            /// <summary>
            /// Only "rank" enables this step; "rank_exp" and "hero_fragments" are optional.
            /// Fragment data is read only when the battle data holds a fragment possession id.
            /// </summary>
            public void Init(JsonNode json)
            {
                // ヒーロー経験値
                if (json.KeyIsValid("rank"))
                {
                    mIsEnable = true;
                    JsonNode rank = json["rank"];
                    mPreviousLevel = rank["before"].GetInt();
                    mCurrentLevel = rank["after"].GetInt();
                }
                if (json.KeyIsValid("rank_exp"))
                {
                    JsonNode exp = json["rank_exp"];
                    mPreviousExp = exp["before"].GetLong();
                    mCurrentExp = exp["after"].GetLong();
                }
                if (json.KeyIsValid("hero_fragments")&&
                    !string.IsNullOrEmpty(CGameWork.m_BattleData.m_HeroFragmentPossID))
                {
                    JsonNode frag = json["hero_fragments"];
                    // Stops at the first entry whose "before" possession id matches the battle's.
                    // If none matches, the fragment fields keep their defaults and mHeroFragment
                    // stays empty, which later hides the fragment gauge.
                    for (int i=0;i< frag.Count; ++i)
                    {
                        JsonNode fragBefore = frag[i]["before"];
                        if (fragBefore["possession_id"].GetString() != CGameWork.m_BattleData.m_HeroFragmentPossID)
                        {
                            continue;
                        }
                        JsonNode fragAfter = frag[i]["after"];
                        mHeroFragment = fragAfter["fragm_id"].GetString();
                        DHeroFragmentData fragPoss = DHeroFragment.GetData(mHeroFragment);

                        // The fragment's experience table id, which Initialize uses to look up the
                        // level thresholds.
                        mFragmentLevelUpType = fragPoss.m_sExpID;
                        mPreviousFragmentExp = fragBefore["fragm_exp"].GetLong();
                        mCurrentFragmentExp = fragAfter["fragm_exp"].GetLong();
                        mPreviousFragmentLevel = fragBefore["fragm_lv"].GetInt();
                        mCurrentFragmentLevel = fragAfter["fragm_lv"].GetInt();
                        break;
                    }
                }
            }

            /// <summary>
            /// Mirrors mIsEnable, which Init sets only when "rank" is present.
            /// </summary>
            public bool IsExist()
            {
                return mIsEnable;
            }
        }

        /// <summary>
        /// Playback order is Hero, then Fragment (skipped when there is no fragment), then Wait
        /// until a tap moves the state to Idle.
        /// </summary>
        enum Sequence
        {
            Hero,
            Fragment,
            Wait,
            Idle, // 終わりかつ終わりの演出開始中
        }

        private Sequence mSequence;
        private BattleResult mBattleResult;
        private List<LeveledProgress> mLevelupProgressList;
        private List<LeveledProgress> mFragmentLevelupProgressList;

        private LevelUpProgressBar mProgressHero;
        private LevelUpProgressBar mProgressFrgment;

        private TMP_Text mRemainHero;
        private TMP_Text mRemainFragment;

        private TMP_Text mHeroLevel;
        private TMP_Text mFragmentLevel;

        private Parameter mParam;
        /// <summary>
        /// Experience left to the next level, shown once a gauge reports its end; it is 0 at max
        /// level.
        /// </summary>
        private long mFinalHeroRemain;
        private long mFinalFragmentRemain;

        /// <summary>
        /// Handle of the gauge sound, or -1 while none is playing.
        /// </summary>
        private long mProgressbarSeHandle = -1;

        /// <summary>
        /// Builds one segment per level from mPreviousLevel through mCurrentLevel inclusive, with
        /// Begin and End as fill fractions within that level. Example: levels 3 to 5 with
        /// thresholds 100, 300, 600 and 1000 for levels 3 to 6, previous exp 150 and current exp
        /// 700 give segments 0.25–1, 0–1 and 0–0.25.
        /// </summary>
        public void Initialize(BattleResult parentInstance, Parameter param)
        {
            mBattleResult = parentInstance;
            mLevelupProgressList = new List<LeveledProgress>();
            for (int i = param.mPreviousLevel; i <= param.mCurrentLevel; ++i)
            {
                LeveledProgress progress = new LeveledProgress();
                progress.Level = i;
                // A max-level segment keeps End at 1 and gets Begin 1, so it shows a full bar and
                // adds no animation time.
                progress.IsMaxLevel = IsHeroMaxLevel(i);
                progress.Begin = 0f;
                progress.End = 1f;

                if (!progress.IsMaxLevel)
                {
                    // The rank table is keyed by the level number as a string; this level's
                    // threshold and the next level's threshold bound the segment.
                    DHeroRankData levelData1 = DHeroRank.GetData(string.Format("{0}", i));
                    DHeroRankData levelData2 = DHeroRank.GetData(string.Format("{0}", i + 1));

                    progress.BeginExperience = levelData1.m_lReqExp;
                    progress.EndExperience = levelData2.m_lReqExp;

                    if (i == param.mPreviousLevel)
                    {
                        progress.Begin = (float)(param.mPreviousExp - levelData1.m_lReqExp) / (levelData2.m_lReqExp - levelData1.m_lReqExp);
                    }
                    if (i == param.mCurrentLevel)
                    {
                        progress.End = (float)(param.mCurrentExp - levelData1.m_lReqExp) / (levelData2.m_lReqExp - levelData1.m_lReqExp);
                    }
                } else
                {
                    progress.Begin = 1f;
                }

                mLevelupProgressList.Add(progress);
            }

            mFragmentLevelupProgressList = new List<LeveledProgress>();
            // Looked up once here so that the remaining-experience step below can reuse it.
            DHeroFragmentExpData fragmentExpType = DHeroFragmentExp.GetData(param.mFragmentLevelUpType);
            if (!string.IsNullOrEmpty(param.mHeroFragment) && fragmentExpType != null)
            {
                for (int i = param.mPreviousFragmentLevel; i <= param.mCurrentFragmentLevel; ++i)
                {
                    LeveledProgress progress = new LeveledProgress();
                    progress.Level = i;
                    progress.IsMaxLevel = IsHeroFragmentMaxLevel(param.mFragmentLevelUpType, i);
                    progress.Begin = 0f;
                    progress.End = 1f;

                    if (!progress.IsMaxLevel)
                    {
                        // The fragment table holds the threshold of level i at index i - 1, so a
                        // non-max level i reads indexes i - 1 and i; IsHeroFragmentMaxLevel keeps
                        // i below the array length here.
                        long begin = fragmentExpType.m_lFragmExp[i - 1];
                        long end = fragmentExpType.m_lFragmExp[i];
                        progress.BeginExperience = begin;
                        progress.EndExperience = end;

                        if (i == param.mPreviousFragmentLevel)
                        {
                            progress.Begin = (float)(param.mPreviousFragmentExp - begin) / (end - begin);
                        }
                        if (i == param.mCurrentFragmentLevel)
                        {
                            progress.End = (float)(param.mCurrentFragmentExp - begin) / (end - begin);
                        }
                    }
                    else
                    {
                        progress.Begin = 1f;
                    }

                    mFragmentLevelupProgressList.Add(progress);
                }
            }

            mParam = param;

            // Read only when the current level is below the cap, where the next rank exists.
            // Example: a next threshold of 1000 and current exp of 700 leave 300.
            DHeroRankData data = DHeroRank.GetData(string.Format("{0}", param.mCurrentLevel + 1));
            if (IsHeroMaxLevel(param.mCurrentLevel))
            {
                mFinalHeroRemain = 0;
            } else
            {
                mFinalHeroRemain = data.m_lReqExp - param.mCurrentExp;
            }
            if (fragmentExpType != null)
            {
                if (IsHeroFragmentMaxLevel(param.mFragmentLevelUpType, param.mCurrentFragmentLevel))
                {
                    mFinalFragmentRemain = 0;
                } else
                {
                    // Threshold of the next fragment level minus the current fragment exp.
                    mFinalFragmentRemain = fragmentExpType.m_lFragmExp[param.mCurrentFragmentLevel] - param.mCurrentFragmentExp;
                }
            } else
            {
                mFinalFragmentRemain = 0;
            }
        }

        public bool IsEnd()
        {
            return mSequence == Sequence.Idle;
        }

        /// <summary>
        /// The gauges are added here, after Initialize, so their segment lists are ready; each bar
        /// gets 0.5 seconds per full level.
        /// </summary>
        private void Start()
        {
            Transform heroLvGauge = transform.Find("Information_Lv/HeroLv/Base_Gauge");
            mProgressHero = heroLvGauge.gameObject.AddComponent<LevelUpProgressBar>();
            mProgressHero.Init(
                mLevelupProgressList, 
                0.5f,
                _OnHeroLevelUp,
                _SetCurrentHeroExp);
            mProgressHero.SetMaxIcon(heroLvGauge.Find("Text_Max"));
            mProgressHero.SetSliderImage(heroLvGauge.Find("Gauge").gameObject.GetComponent<Image>());
            mRemainHero =
                transform.Find("Information_Lv/HeroLv/Text_Exp").
                gameObject.GetComponent<TMP_Text>();

            if (!string.IsNullOrEmpty(mParam.mHeroFragment))
            {
                Transform fragmentLvGauge = transform.Find("Information_Lv/Equipment_Lv/Base_Gauge");
                mProgressFrgment = fragmentLvGauge.gameObject.AddComponent<LevelUpProgressBar>();
                mProgressFrgment.Init(
                    mFragmentLevelupProgressList,
                    0.5f,
                    _OnFragmentLevelUp,
                    _SetCurrentFragmentExp);
                mProgressFrgment.SetMaxIcon(fragmentLvGauge.Find("Text_Max"));
                mProgressFrgment.SetSliderImage(fragmentLvGauge.Find("Gauge").gameObject.GetComponent<Image>());
                mRemainFragment =
                    transform.Find("Information_Lv/Equipment_Lv/Text_Exp").
                    gameObject.GetComponent<TMP_Text>();

                // The fragment gauge stays paused until Update restarts it after the hero gauge
                // stops.
                mProgressFrgment.mPause = true;
            } else
            {
                // Without a fragment, its panel is hidden and mProgressFrgment stays null, which
                // makes Update skip the Fragment state.
                transform.Find("Information_Lv/Equipment_Lv").gameObject.SetActive(false);
            }

            mHeroLevel =
                transform.Find("Information_Lv/HeroLv/Text_HeroLv").
                gameObject.GetComponent<TMP_Text>();
            // Shows the starting level before the gauge moves; afterwards the bar calls back with
            // the index of the segment it has reached.
            _OnHeroLevelUp(null, 0);

            mFragmentLevel =
                transform.Find("Information_Lv/Equipment_Lv/Text_Equipment_Lv").
                gameObject.GetComponent<TMP_Text>();
            // Runs even when the fragment panel is hidden, because Find still locates the text
            // under the inactive panel.
            _OnFragmentLevelUp(null, 0);

            mSequence = Sequence.Hero;

            if (mParam.HasExp())
            {
                // Plays only when something changed; the stored handle lets every exit path stop
                // it.
                mProgressbarSeHandle = CSound.PlaySE(10009);
            }
        }

        /// <summary>
        /// Advances the state when the active gauge stops moving. A tap reported by BattleResult in
        /// any state before Idle jumps both gauges to their final values, stops the sound and ends
        /// the step.
        /// </summary>
        private void Update()
        {
            switch(mSequence)
            {
            case Sequence.Hero:
                if (!mProgressHero.mIsMoving)
                {
                    if (mProgressFrgment!=null)
                    {
                        // Restart resets the fragment bar's start time, because the bar has been
                        // paused since Init.
                        mProgressFrgment.Restart();
                        mSequence = Sequence.Fragment;
                    } else
                    {
                        mSequence = Sequence.Wait;
                        if (mProgressbarSeHandle != -1)
                        {
                            CSound.StopSE_Handle(mProgressbarSeHandle);
                        }
                        mProgressbarSeHandle = -1;
                    }
                }
                break;
            case Sequence.Fragment:
                if (!mProgressFrgment.mIsMoving)
                {
                    mSequence = Sequence.Wait;
                    if (mProgressbarSeHandle != -1)
                    {
                        CSound.StopSE_Handle(mProgressbarSeHandle);
                    }
                    mProgressbarSeHandle = -1;
                }
                break;
            default:
                break;
            }
            if (mSequence != Sequence.Idle)
            {
                if (mBattleResult.IsTouchNext())
                {
                    mProgressHero.Finish();
                    if (mProgressFrgment != null)
                    {
                        mProgressFrgment.Finish();
                    }
                    mSequence = Sequence.Idle;
                    if (mProgressbarSeHandle != -1)
                    {
                        CSound.StopSE_Handle(mProgressbarSeHandle);
                    }
                    mProgressbarSeHandle = -1;
                }
            }
        }

        /// <summary>
        /// progress is the segment index, so the shown level is the previous level plus the index;
        /// for example, previous level 3 and index 2 show 5.
        /// </summary>
        void _OnHeroLevelUp(LevelUpProgressBar instance, int progress)
        {
            mHeroLevel.text = string.Format("{0}", mParam.mPreviousLevel + progress);
        }

        /// <summary>
        /// While the bar runs it reports its own computed value; at the end, the precomputed
        /// mFinalHeroRemain is shown instead.
        /// </summary>
        void _SetCurrentHeroExp(LevelUpProgressBar instance, long expRemain, bool isEnd)
        {
            if (isEnd)
            {
                expRemain = mFinalHeroRemain;
            }
            mRemainHero.text = CString.ChangeCommaNumberL(expRemain);
        }

        void _OnFragmentLevelUp(LevelUpProgressBar instance, int progress)
        {
            mFragmentLevel.text = string.Format("{0}", mParam.mPreviousFragmentLevel + progress);
        }

        /// <summary>
        /// Same as the hero version, with mFinalFragmentRemain used once the fragment bar ends.
        /// </summary>
        void _SetCurrentFragmentExp(LevelUpProgressBar instance, long expRemain, bool isEnd)
        {
            if (isEnd)
            {
                expRemain = mFinalFragmentRemain;
            }
            mRemainFragment.text = CString.ChangeCommaNumberL(expRemain);
        }

        bool _IsHeroFragmentMaxLevel(int lv)
        {
            return IsHeroFragmentMaxLevel(mParam.mFragmentLevelUpType, lv);
        }

        /// <summary>
        /// Hero levels at or above the player's rank cap count as max.
        /// </summary>
        public static bool IsHeroMaxLevel(int lv)
        {
            return lv >= CGameWork.m_PlayerData.m_RankMax;
        }

        /// <summary>
        /// A level counts as max once it reaches the length of the fragment table, so a table of 5
        /// entries makes level 5 max. An unknown type never counts as max.
        /// </summary>
        public static bool IsHeroFragmentMaxLevel(string type, int lv)
        {
            DHeroFragmentExpData fragmentExpType = DHeroFragmentExp.GetData(type);
            if (fragmentExpType == null)
            {
                return false;
            }
            return fragmentExpType.m_lFragmExp.Length <= lv;
        }
    }
}
