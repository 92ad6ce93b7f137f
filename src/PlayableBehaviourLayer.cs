/*
 * Forwards a Timeline clip's play and pause callbacks to its owning PlayableAssetLayer, which does
 * the sorting-order work. The remaining overrides are empty.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableBehaviourLayer : PlayableBehaviour
{
    public GameObject m_GameObject { get; set; }

    public PlayableAssetLayer m_PlayableAssetLayer { get; set; }



    public override void OnGraphStart(Playable playable)
    {
    }

    public override void OnGraphStop(Playable playable)
    {
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        m_PlayableAssetLayer.OnBehaviourPlay();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        // Pause is raised when the clip ends or playback pauses or stops, which is when the added
        // order is taken off.
        m_PlayableAssetLayer.OnBehaviour();
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
    }
}
