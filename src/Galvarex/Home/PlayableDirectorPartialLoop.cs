/*
 * Loops part of a PlayableDirector timeline: whenever playback time reaches the end mark it jumps
 * back to the start mark, and on the first jump it hides a child named "SE". Init reuses or adds
 * the component and converts frame numbers to seconds, and Start caches the director from the same
 * GameObject.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Galvarex.Home
{
    /// <summary>
    /// 部分的にループさせるスクリプト
    /// </summary>
    public class PlayableDirectorPartialLoop : MonoBehaviour
    {
        /// <summary>
        /// ループさせるPlayableDirector
        /// </summary>
        PlayableDirector mPlayableDirector;
        /// <summary>
        /// ループで戻る先の時間
        /// </summary>
        public double mTarget;
        /// <summary>
        /// ループ戻しを行う時間
        /// </summary>
        public double mBegin;
        /// <summary>
        /// 初回のループかどうか
        /// </summary>
        public bool m1stTime;

        public static PlayableDirectorPartialLoop Init(PlayableDirector pd, int start, int end)
        {
            PlayableDirectorPartialLoop c = pd.gameObject.GetComponent<PlayableDirectorPartialLoop>();
            if (c == null)
            {
                c = pd.gameObject.AddComponent<PlayableDirectorPartialLoop>();
            }

            // Frames are counted at 30 per second, so start 60 and end 150 give a loop from 2.0
            // back from 5.0 seconds.
            c.mTarget = start / 30.0;
            c.mBegin = end / 30.0;
            return c;
        }

        void Start()
        {
            m1stTime = true;
            mPlayableDirector = GetComponent<PlayableDirector>();
        }

        void Update()
        {
            if (mPlayableDirector.time >= mBegin)
            {
                mPlayableDirector.time = mTarget;
                if (m1stTime == true)
                {
                    transform.Find("SE")?.gameObject.SetActive(false);
                    m1stTime = false;
                }
            }
        }
    }
}
