/*
 * Drives a Cinemachine setup. It scales the virtual camera's orthographic size to the screen
 * aspect, and it fills or empties a target group that a camera can follow. AddCameraTargets and
 * RemoveCameraTargets share the targets list and replace the group's whole target array each time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;
using SelbeDex;

public class CinemachineWrapper : MonoBehaviour
{
    [SerializeField]
    private CinemachineBrain    cinemachineBrain;
    [SerializeField]
    private CinemachineVirtualCamera cinemachineVirtualCamera;
    [SerializeField]
    private CinemachineTargetGroup cinemachineTargetGroup;

    private List<CinemachineTargetGroup.Target> targets = new List<CinemachineTargetGroup.Target>();

    /// <summary>
    /// This single struct is reused on every loop pass. Adding it to the list stores a copy, so
    /// later changes do not affect entries already added.
    /// </summary>
    private CinemachineTargetGroup.Target target = new CinemachineTargetGroup.Target();

    /// <summary>
    /// カメラサイズを設定.
    /// </summary>
    public void SetCameraSize()
    {
        // Keeps the size at 14.5 on a 16:9 screen and scales it inversely with the aspect. For
        // example, 4:3 gives 1.333 / 1.778 = 0.75, so 14.5 / 0.75 ≈ 19.33.
        cinemachineVirtualCamera.m_Lens.OrthographicSize = 14.5f / (Camera.main.aspect / (16f / 9f));
    }

    /// <summary>
    /// LLカメラサイズを設定.
    /// </summary>
    public void SetCameraLLSize()
    {
        cinemachineVirtualCamera.m_Lens.OrthographicSize = 25.7F / (Camera.main.aspect / (16f / 9f));
    }

    /// <summary>
    /// ターゲット群を登録 / 返却.
    /// </summary>
    public void AddCameraTargets( List<Transform> cameraTargets )
    {
        // This replaces the group's contents rather than appending to them. Every transform gets
        // weight 1 and radius 2.
        targets.Clear();
        foreach( var t in cameraTargets )
        {
            target.target = t;
            target.weight = 1;
            target.radius = 2.0f;
            targets.Add( target );
        }
        cinemachineTargetGroup.m_Targets = targets.ToArray();
    }

    /// <summary>
    /// ターゲット群を削除.
    /// </summary>
    public void RemoveCameraTargets()
    {
        targets.Clear();
        System.Array.Clear( cinemachineTargetGroup.m_Targets, 0, cinemachineTargetGroup.m_Targets.Length );
        cinemachineTargetGroup.m_Targets = new CinemachineTargetGroup.Target[0];
    }

    /// <summary>
    /// 指定した仮想カメラにCinemachineTargetGroupを
    /// フォローターゲットとして設定する.
    /// </summary>
    public void SetTargetFollow( CinemachineVirtualCamera virtualCamera )
    {
        virtualCamera.Follow = cinemachineTargetGroup.transform;
    }
}
