/*
 * Adds SetSpeed to PlayableDirector, which applies one speed to every root playable of the
 * director's graph. Nothing happens while the graph is invalid, for example before it is built.
 */
using UnityEngine;
using UnityEngine.Playables;

public static class PlayableDirectorExt
{
    public static void SetSpeed( this PlayableDirector i_PlayableDirector, float i_Speed )
    {
        var g = i_PlayableDirector.playableGraph;
        if (g.IsValid())
        {
            var count = g.GetRootPlayableCount();
            for (var i = 0; i < count; i++)
            {
                g.GetRootPlayable(i).SetSpeed(i_Speed);
            }
        }
    }
}
