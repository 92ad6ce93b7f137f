using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Lets plain classes run coroutines on a hidden object that survives scene loads.
/// </summary>
public class CoroutineHandler : MonoBehaviour
{
    private static CoroutineHandler m_Instance;

    // Instance attempt
    private static CoroutineHandler GetInstance()
    {
        if (m_Instance == null)
        {
            GameObject obj = new GameObject("CoroutineHandler");
            DontDestroyOnLoad(obj); // do not destroy it on scene change
            m_Instance = obj.AddComponent<CoroutineHandler>();
        }
        return m_Instance;
    }

    /// <summary>
    /// Disabling the host destroys it; the next call creates a fresh one.
    /// </summary>
    public void OnDisable()
    {
        if (m_Instance)
        {
            Destroy(m_Instance.gameObject);
        }
    }

    /// <summary>
    /// Coroutine execution
    /// </summary>
    /// <param name="coroutine"></param>
    /// <returns></returns>
    public static Coroutine StartStaticCoroutine(IEnumerator coroutine)
    {
        return GetInstance().StartCoroutine(coroutine);
    }

    /// <summary>
    /// Coroutine stop
    /// </summary>
    /// <param name="coroutine"></param>
    public static void StopStaticCoroutine(IEnumerator coroutine)
    {
        // Stops only coroutines started from this same enumerator instance.
        GetInstance().StopCoroutine(coroutine);
    }
}
