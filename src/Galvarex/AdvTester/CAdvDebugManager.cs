/*
 * Keeps one component instance as a static singleton so that static calls can read and change its
 * serialized m_MPP string. Awake registers the first instance and destroys any later one, so
 * GetMPP and SetMPP always act on the first instance to wake.
 */
using UnityEngine;

namespace Galvarex.AdvTester
{
  public class CAdvDebugManager : MonoBehaviour
  {
    //================================================================
    // instance
    //================================================================
    #region public methods

    #endregion

    #region private methods
    private void Awake()
    {
      if (m_Instance != null)
      {
        // Destroys only this component and leaves its GameObject in place.
        Destroy( this );
        return;
      }
      m_Instance = this;
    }
    #endregion

    //================================================================
    // static
    //================================================================
    #region public static methods
    public static string GetMPP()
    {
      return m_Instance.m_MPP;
    }

    public static void SetMPP(string _id)
    {
      m_Instance.m_MPP = _id;
    }
    #endregion

    //================================================================
    // data members
    //================================================================
    #region public serialize fields

    #endregion

    #region public non-serialize fields

    #endregion

    #region protected

    #endregion

    #region private

    [SerializeField]
    private string m_MPP = "_rfc01_001"; //. 指定MPP
    #endregion

    #region private static

    /// <summary>
    /// Set in Awake by the first instance and null until then, so GetMPP or SetMPP called earlier
    /// throws a NullReferenceException.
    /// </summary>
    private static CAdvDebugManager m_Instance = null;
    #endregion

  };
}
