/*
 * Passes a Timeline clip's play and pause callbacks to its PlayableAssetSpineAttach, which creates
 * and removes the displayed unit copy. The other overrides do nothing.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableBehaviourSpineAttach : PlayableBehaviour
{
    public GameObject m_GameObject { get; set; }

    public PlayableAssetSpineAttach m_PlayableAssetSpineAttach { get; set; }



    public override void OnGraphStart(Playable playable)
    {
    }

    public override void OnGraphStop(Playable playable)
    {
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        m_PlayableAssetSpineAttach.OnBehaviourPlay();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        // Pause is raised when the clip ends or playback pauses or stops, so the copy is removed
        // in each of those cases.
        m_PlayableAssetSpineAttach.OnBehaviour();
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
    }
}
