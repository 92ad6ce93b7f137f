/*
 * Mirrors this camera's image horizontally by negating the projection's x scale each frame.
 */
using UnityEngine;

public class CCameraFlip : MonoBehaviour
{
    Camera m_Camera;

    void Start()
    {
        m_Camera = GetComponent<Camera>();
    }

    void OnPreRender()
    {
        m_Camera.ResetWorldToCameraMatrix();
        m_Camera.ResetProjectionMatrix();
        m_Camera.projectionMatrix = m_Camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1, 1, 1));
        // Mirroring reverses triangle winding; culling is flipped only for this camera's render
        // and restored afterwards.
        GL.invertCulling          = true;
    }

    void OnPostRender()
    {
        GL.invertCulling = false;
    }
}
