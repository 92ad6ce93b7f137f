// Stand-in for Cinemachine (virtual cameras): not available here, so the game's scripts run on this plain version.
// Settings are kept and nothing is drawn; a brain's live camera is the enabled virtual camera of highest priority
// (the one enabled last wins a tie), and impulses shake nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public static LensSettings Default
        {
            get { return new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f }; }
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_Enabled = new List<CinemachineVirtualCameraBase>();

        public int m_Priority = 10;

        public string Name { get { return name; } }
        public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }
        public GameObject VirtualCameraGameObject { get { return this == null ? null : gameObject; } }
        public bool IsValid { get { return this != null; } }

        protected virtual void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        protected virtual void OnDestroy()
        {
            s_Enabled.Remove(this);
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        public Transform m_Follow;
        public Transform m_LookAt;

        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The enabled virtual camera of highest priority; the one enabled last wins a tie.</summary>
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (CinemachineVirtualCameraBase cam in CinemachineVirtualCameraBase.s_Enabled)
                {
                    if (cam == null || !cam.isActiveAndEnabled) continue;
                    // In Cinemachine a brain only counts a virtual camera whose layer is in its
                    // output camera's culling mask. This stub ignores layers, so every brain
                    // reports the same camera.
                    if (best == null || cam.Priority >= best.Priority) best = cam;
                }
                return best;
            }
        }

        public Camera OutputCamera { get { Camera c; return TryGetComponent(out c) ? c : null; } }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public bool IsEmpty
        {
            get
            {
                foreach (Target t in m_Targets)
                {
                    if (t.target != null && t.weight > 0f) return false;
                }
                return true;
            }
        }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera { get { CinemachineVirtualCameraBase c; return TryGetComponent(out c) ? c : null; } }
    }

    public class CinemachineCameraOffset : CinemachineExtension
    {
        public Vector3 m_Offset = Vector3.zero;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulse() { }

        public void GenerateImpulse(float force) { }

        public void GenerateImpulse(Vector3 velocity) { }
    }
}
