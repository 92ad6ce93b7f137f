/*
 * Plays a special skill as a sequence of timelines in one coroutine. If a cut-in director is set,
 * it plays from zero at battle speed (with an optional voice director), fires the cut-in's played
 * event, and waits a real-time delay. Then the optional main-effect event is awaited, the cut-in
 * is stopped and hidden, and the main-effect timeline plays until its data reports it has ended.
 * After clearing the camera and running the optional stop coroutine, m_bEnd becomes true. The
 * class also keeps voice handles for fading out and maps each unit to its voice pack object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Galvarex.Battle.Timeline
{
    public class SpecialSkillTimeline : MonoBehaviour
    {
        [SerializeField] private CutInTimelineData m_CutInTimelineData;
        [SerializeField] private MainEffectTimelineData m_MainEffectTimelineData;

        /// <summary>
        /// Filled by AddVoiceHnadle; StopVoice fades every handle and empties the list.
        /// </summary>
        private List<long> m_VoiceHnadle = new List<long>();
        private Dictionary<Galvarex.Unit.AbstractUnit, GameObject> m_PlayingVoicePackObj = new Dictionary<Galvarex.Unit.AbstractUnit, GameObject>();

        public CutInTimelineData CutInTimelineData { get { return m_CutInTimelineData; } }
        public MainEffectTimelineData MainEffectTimelineData { get { return m_MainEffectTimelineData; } }
        /// <summary>
        /// Can be set from outside but is read only by the playback coroutine.
        /// </summary>
        public IEnumerator m_StopCB { private get; set; } = null;

        public bool m_bEnd { get; private set; } = false;

        private void Awake()
        {
        }

        /// <summary>
        /// Only makes sure the object is active; playback itself starts in Play.
        /// </summary>
        public void PlayTimeline(Action<PlayableDirector> i_InitCB)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void Play()
        {
            // Reset so callers polling m_bEnd see false until this run finishes.
            m_bEnd = false;

            StartCoroutine(_Play());
        }

        private IEnumerator _Play()
        {
            // With no cut-in director the cut-in and its delay are skipped, and the coroutine goes
            // straight to the main effect.
            if (CutInTimelineData.m_PlayableDirector != null)
            {
                // カットインを有効化
                CutInTimelineData.m_PlayableDirector.enabled = true;
                // The director's parent is activated too, so a director under an inactive root can
                // still play.
                CutInTimelineData.m_PlayableDirector.transform.parent.gameObject.SetActive(true);
                // カットインのタイムラインを再生
                CutInTimelineData.m_PlayableDirector.time = 0.0f;
                CutInTimelineData.m_PlayableDirector.Evaluate();
                CutInTimelineData.m_PlayableDirector.Play();
                CutInTimelineData.m_PlayableDirector.SetSpeed(Galvarex.Battle.CBattle.m_BtlSpeed);

                // ボイスのタイムラインを再生
                if (CutInTimelineData.m_VoicePlayableDirector != null)
                {
                    // カットインを有効化
                    CutInTimelineData.m_VoicePlayableDirector.enabled = true;
                    CutInTimelineData.m_VoicePlayableDirector.transform.parent.gameObject.SetActive(true);
                    CutInTimelineData.m_VoicePlayableDirector.time = 0.0f;
                    CutInTimelineData.m_VoicePlayableDirector.Evaluate();
                    CutInTimelineData.m_VoicePlayableDirector.Play();
                    CutInTimelineData.m_VoicePlayableDirector.SetSpeed(Galvarex.Battle.CBattle.m_BtlSpeed);
                }

                // カットイン再生開始のタイミングでコールバックを呼んで、
                // エフェクトの再生を開始させる
                CutInTimelineData.m_PlayedEvent?.Invoke();

                // 45 frames converted to seconds and scaled by battle speed: at 30 fps, 45/30 =
                // 1.5 s, and at speed 2 that gives 0.75 s. Real time is used, so the wait does not
                // depend on Time.timeScale.
                float time = 45f / SelbeDex.CSystem.GetFps();
                time = time / Galvarex.Battle.CBattle.m_BtlSpeed;
                yield return new WaitForSecondsRealtime(time);
            }

#pragma warning disable IDE0059
            int nSpecialSkillLayerIndex = LayerMask.NameToLayer("SpecialSkill");
#pragma warning restore

            //最後にhit演出のタイムラインを再生
            if (MainEffectTimelineData.m_PlayedEvent != null)
            {
                // The coroutine waits on this value before the main effect starts.
                yield return MainEffectTimelineData.m_PlayedEvent;
            }

            if (CutInTimelineData.m_PlayableDirector != null)
            {
                // カットインを再生していたら止める
                CutInTimelineData.m_PlayableDirector.Stop();
                // Only the director's own object is hidden here, not the parent that was activated
                // above.
                CutInTimelineData.m_PlayableDirector.gameObject.SetActive(false);
            }

            MainEffectTimelineData.m_PlayableDirector.enabled = true;
            MainEffectTimelineData.m_PlayableDirector.transform.parent.gameObject.SetActive(true);
            MainEffectTimelineData.m_PlayableDirector.time = 0.0f;
            MainEffectTimelineData.m_PlayableDirector.Evaluate();
            MainEffectTimelineData.m_PlayableDirector.Play();
            MainEffectTimelineData.m_PlayableDirector.SetSpeed(Galvarex.Battle.CBattle.m_BtlSpeed);

            // Dummy Spines are hidden only after the main timeline has started.
            MainEffectTimelineData.HiddenDummySpines();
            // 終了待ちで制御が返ってこないようなのでコルーチンで再開させる
            var TimelineEndWait = new WaitWhile(() => !MainEffectTimelineData.IsEnd());
            yield return TimelineEndWait;

            MainEffectTimelineData.SetCamera(null);

            // バトル制御の終了コールバック
            if (m_StopCB != null)
            {
                // The stop callback runs as a nested coroutine, so m_bEnd turns true only after it
                // finishes.
                yield return m_StopCB;
            }

            m_bEnd = true;
        }

        public void Initialize()
        {
        }

        public void AddVoiceHnadle(long i_Handle)
        {
            m_VoiceHnadle.Add(i_Handle);
        }

        public void StopVoice()
        {
            foreach (var Handle in m_VoiceHnadle)
            {
                // Each handle fades over 0.3 s.
                Galvarex.Game.CGameVoice.FadeOut(Handle, 0.3f);
            }
            m_VoiceHnadle.Clear();
        }

        public GameObject GetPlayingPackObj(Galvarex.Unit.AbstractUnit i_Unit)
        {
            if (!m_PlayingVoicePackObj.ContainsKey(i_Unit))
            {
                // Units with no recorded voice pack give null.
                return null;
            }
            return m_PlayingVoicePackObj[i_Unit];
        }

        public void SetPlayingPackObj(Galvarex.Unit.AbstractUnit i_Unit, TLVoicePack i_VoicePack)
        {
            // Each unit keeps only one pack object; a later call replaces the earlier one.
            if (m_PlayingVoicePackObj.ContainsKey(i_Unit))
            {
                m_PlayingVoicePackObj[i_Unit] = i_VoicePack.gameObject;
            }
            else
            {
                m_PlayingVoicePackObj.Add(i_Unit, i_VoicePack.gameObject);
            }
        }
    }
}
