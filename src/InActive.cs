/*
 * Deactivates its own GameObject as soon as Start runs.
 */
using UnityEngine;

public class InActive : MonoBehaviour
{
    void Start()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
    }
}
