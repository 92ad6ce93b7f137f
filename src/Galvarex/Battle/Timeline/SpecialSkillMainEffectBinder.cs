/*
 * Wires a special skill's main-effect timeline into the battle data found on a parent object, and
 * plays a linked named cut-in part-way through it. Awake caches and stops the PlayableDirector
 * under "timeline_root". Start hands the parent MainEffectTimelineData's hit callback to the
 * ViewDamage signal, points the NamedCutIn signal at StartNamedCutin, passes it the skill camera
 * and its flip flag, and records the hit count. When the cut-in signal fires, StartNamedCutin
 * freezes this timeline's Spine animations, plays the linked timeline and pauses the main one.
 * When the linked timeline stops, a handler unfreezes the Spines and resumes the main timeline.
 */
using Cinemachine;
using Galvarex.Unit;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Galvarex.Battle.Timeline
{
    // 必殺技のバインド周りの関連付けクラス
    public class SpecialSkillMainEffectBinder : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Start whether or not parent data was found, so other code can poll it
        /// to know wiring is finished.
        /// </summary>
        public bool m_bInitializeEnd { get; private set; } = false;
        private PlayableDirector m_PlayableDirector;
        private MainEffectTimelineData m_MainEffectTimelineData;

        private GameObject m_Spine;


        private void Awake()
        {
            // The child path "timeline_root" must exist, because the result is used without a null
            // check.
            m_PlayableDirector = transform.Find("timeline_root").GetComponent<PlayableDirector>();

            // Stopped at once so the timeline stays idle until something else starts it.
            m_PlayableDirector.Stop();
        }

        public void Start()
        {
            // 自身の親にあるかを探す
            m_MainEffectTimelineData = GetComponentInParent<MainEffectTimelineData>();
            // Without parent data nothing is wired and the hit count is left unchanged, but the
            // init flag is still set.
            if (m_MainEffectTimelineData != null)
            {
                // view damageのコールバック登録
                {
                    var action = gameObject.transform.Find("timeline_root/ViewDamage").GetComponent<Galvarex.Battle.Timeline.SignalDamage>();
                    if (action != null)
                    {
                        action.m_Action = m_MainEffectTimelineData.m_HitCallback;
                    }
                }

                // 名前付きカットインのコールバック登録
                {
                    var action = gameObject.transform.Find("timeline_root/NamedCutIn");
                    if (action != null)
                    {
                        var signalNamedCutIn = action.GetComponent<SignalNamedCutIn>();
                        if (signalNamedCutIn != null)
                        {
                            // Replaces any earlier delegate on the signal with this object's
                            // StartNamedCutin.
                            signalNamedCutIn.m_StartNamedCutIn = new UnityAction(StartNamedCutin);
                        }
                    }
                }

                // カメラのセット
                m_MainEffectTimelineData.SetCamera(transform.Find("timeline_root/camera_root/CameraSpkill").GetComponent<Camera>());

                var cameraFlip = transform.Find("timeline_root/camera_root/CameraSpkill").GetComponent<CCameraFlip>();
                if (cameraFlip != null)
                {
                    // Flipping is on only when the parent data's flag is set; otherwise the
                    // component is switched off.
                    cameraFlip.enabled = m_MainEffectTimelineData.m_bFlip;
                }

                // 最大ヒット数を求める
                foreach (var output in (m_PlayableDirector.playableAsset as TimelineAsset).outputs)
                {
                    // Only outputs with the stream name "ViewDamage" are considered.
                    if (output.streamName != "ViewDamage")
                    {
                        continue;
                    }

                    var track = output.sourceObject as ActivationTrack;
                    if (track != null)
                    {
                        if (m_MainEffectTimelineData.m_SpecialSkill != null)
                        {
                            // Each marker on the ViewDamage activation track counts as one hit, so
                            // a track with three markers gives a hit max of 3.
                            m_MainEffectTimelineData.m_SpecialSkill.m_ResourceHitMax = track.GetMarkerCount();
                        }
                        // The first matching ActivationTrack ends the search even when there is no
                        // skill object to store the count in.
                        break;
                    }
                }
            }

            m_bInitializeEnd = true;
        }

        // 名前付きカットインの再生開始
        private void StartNamedCutin()
        {
            var obj = m_MainEffectTimelineData.m_StartNamedCutIn;
            // With no linked cut-in object the signal does nothing and the main timeline keeps
            // playing.
            if (obj == null)
            {
                return;
            }

            foreach (var output in (m_PlayableDirector.playableAsset as TimelineAsset).outputs)
            {
                var bind = m_PlayableDirector.GetGenericBinding(output.sourceObject);
                if (bind == null)
                {
                    continue;
                }

                // Tracks are matched by the name of their bound object, not by the track's own
                // name.
                if (bind.name != "NamedCutIn")
                {
                    continue;
                }

                var track = output.sourceObject as SignalTrack;
                if (track != null)
                {
                    var marker = track.GetMarker(0);
                    var time = (float)marker.time;
                    // Seeks just past the first marker, e.g. a marker at 2.5 s gives 2.501 s, and
                    // Evaluate applies that frame before the director is paused below.
                    m_PlayableDirector.time = time + 0.001;
                    m_PlayableDirector.Evaluate();
                    break;
                }
            }

            var playableDirector = obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();
            {
                // Unlike spine_obj_root below, spine_root has no null check, so it must exist.
                var binderParent = transform.Find("timeline_root/spine_root");
                for (int i = 0; i < binderParent.childCount; i++)
                {
                    // 非Updateに
                    var skeletonAnim = binderParent.GetChild(i).GetComponent<SkeletonAnimation>();
                    if (skeletonAnim != null)
                    {
                        // A timeScale of 0 freezes this Spine animation while the cut-in plays.
                        skeletonAnim.timeScale = 0.0f;
                    }
                }
            }

            {
                var binderParent = transform.Find("timeline_root/spine_obj_root");
                if (binderParent != null)
                {
                    for (int i = 0; i < binderParent.childCount; i++)
                    {
                        var child = binderParent.GetChild(i);
                        var skeletonAnim = child.GetComponent<SkeletonAnimation>();
                        // A child of spine_obj_root may hold the SkeletonAnimation itself or, if
                        // it has none, on its direct children; deeper levels are not searched.
                        if (skeletonAnim == null)
                        {
                            for (int j = 0; j < child.childCount; j++)
                            {
                                // 非Updateに
                                skeletonAnim = child.GetChild(j).GetComponent<SkeletonAnimation>();
                                if (skeletonAnim != null)
                                {
                                    skeletonAnim.timeScale = 0.0f;
                                }
                            }
                        }
                        else
                        {
                            // 非Updateに
                            skeletonAnim.timeScale = 0.0f;
                        }
                    }
                }
            }

            obj.SetActive(true);
            // On stop, the handler repeats the freeze walk above with timeScale 1, hides the
            // linked object and resumes the main director. The handler is added on each call.
            playableDirector.stopped += (PlayableDirector pd) =>
            {
                {
                    var binderParent = transform.Find("timeline_root/spine_root");
                    for (int i = 0; i < binderParent.childCount; i++)
                    {
                        // Updateに
                        var skeletonAnim = binderParent.GetChild(i).GetComponent<SkeletonAnimation>();
                        if (skeletonAnim != null)
                        {
                            skeletonAnim.timeScale = 1.0f;
                        }
                    }
                }

                {
                    var binderParent = transform.Find("timeline_root/spine_obj_root");
                    if (binderParent != null)
                    {
                        for (int i = 0; i < binderParent.childCount; i++)
                        {
                            var child = binderParent.GetChild(i);
                            var skeletonAnim = child.GetComponent<SkeletonAnimation>();
                            if (skeletonAnim == null)
                            {
                                for (int j = 0; j < child.childCount; j++)
                                {
                                    // Updateに
                                    skeletonAnim = child.GetChild(j).GetComponent<SkeletonAnimation>();
                                    if (skeletonAnim != null)
                                    {
                                        skeletonAnim.timeScale = 1.0f;
                                    }
                                }
                            }
                            else
                            {
                                // Updateに
                                skeletonAnim.timeScale = 1.0f;
                            }
                        }
                    }
                }

                // 関連付きtimelineをきる
                pd.gameObject.SetActive(false);

                // メイン側を再開
                m_PlayableDirector.Resume();
            };
            // Restarts the linked timeline from zero and plays it at the current battle speed.
            playableDirector.time = 0.0f;
            playableDirector.Evaluate();
            playableDirector.Play();
            playableDirector.SetSpeed(CBattle.m_BtlSpeed);

            // メイン側を一時停止して、関連付けたtimelineの再生完了を待つ。
            m_PlayableDirector.Pause();
        }
    }
}
