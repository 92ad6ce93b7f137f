// Stand-in for SimpleAnimation (Unity's SimpleAnimationComponent, states played through the Animator): not available here, so the game's scripts run on this plain version.
// The states set up on a prefab can't be read, so each state is blank (0 long): a Play is playing until the next frame (Engine.Ticking), then ends.
using UnityEngine;

public class SimpleAnimation : MonoBehaviour
{
    private string m_State = "Default";
    private bool m_Playing;
    private bool m_Hooked;

    public bool isPlaying { get { return m_Playing; } }

    public void Play()
    {
        Play(m_State);
    }

    public bool Play(string stateName)
    {
        m_State = stateName;
        m_Playing = true;
        if (!m_Hooked)
        {
            m_Hooked = true;
            Engine.Ticking += Tick;
        }
        return true;
    }

    public bool IsPlaying(string stateName)
    {
        return m_Playing && m_State == stateName;
    }

    public void Rewind() { }

    public void Rewind(string stateName) { }

    public void Stop()
    {
        m_Playing = false;
    }

    private void Tick()
    {
        // the blank state has run its 0 length
        m_Playing = false;
        m_Hooked = false;
        Engine.Ticking -= Tick;
    }
}
