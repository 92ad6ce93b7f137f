/*
 * Moves the parent by offset while the CinemachineBrain on this object has target as its live
 * virtual camera, and restores the parent's starting local position otherwise and on disable.
 */
using Cinemachine;
using UnityEngine;

public class CinemachineTransformOffset : MonoBehaviour {

    public GameObject target;

    public Vector3 offset = Vector3.zero;

    CinemachineBrain brain;

    Vector3 storedPosision;

    void Start()
    {
        brain = GetComponent<CinemachineBrain>();
        storedPosision = transform.parent.localPosition;
    }

    void Update()
    {
        // Resetting every frame first keeps the offset from adding up.
        transform.parent.localPosition = storedPosision;
        if (brain != null && brain.ActiveVirtualCamera != null && brain.ActiveVirtualCamera.VirtualCameraGameObject == target)
        {
            transform.parent.localPosition = storedPosision + offset;
        }
    }

    void OnDisable()
    {
        transform.parent.localPosition = storedPosision;
    }
}
