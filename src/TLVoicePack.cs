/*
 * Holds a voice pack ID set in the inspector for timelines; IsSame reports whether that ID equals
 * a given main ID or appears among the additional IDs.
 */
using UnityEngine;
using System.Linq;      

public class TLVoicePack : MonoBehaviour
{
    [SerializeField, Tooltip("ボイスパックID")] private string m_MainPackID = "";

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public string GetVoicePackID(){
        return m_MainPackID;
    }

    public bool IsSame(string i_MainPackID , string[] i_AddPackID){
        // Returns false only when both tests fail; i_AddPackID must not be null whenever the main
        // IDs differ.
        if ( m_MainPackID != i_MainPackID && !i_AddPackID.Contains(m_MainPackID)){
            return false;
        }

        return true;
    }
}
