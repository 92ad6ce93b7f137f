/*
 * Component that stores one group letter, A to G, set in the Inspector and read through GetGroup.
 */
using UnityEngine;
using SelbeDex;

public class VoiceRandomGroup : MonoBehaviour
{
    public enum Group
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
    }

    [SerializeField]
    private Group m_Group;


	void Start ()
    {
	}

	void Update ()
    {
	}

    public Group GetGroup()
    {
        return m_Group;
    }
}
