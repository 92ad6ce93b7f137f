using UnityEngine;

/// <summary>
/// Empty test component for adventure scenes, with no behaviour in Start or Update.
/// </summary>
public class CAdvTester : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
 
    }
}
