/*
 * Groups inspector-assigned scene references for a viewer component: a UI camera, menu, check and
 * back-button transforms, two root transforms, and a TextMeshPro time label. No code here reads or
 * writes them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Spine.Unity;
using TMPro;


public class CSpecialSkillViewer : MonoBehaviour
{
    /// <summary>
    /// SerializeField lets the inspector assign these private fields, and each stays null until
    /// assigned.
    /// </summary>
    [SerializeField]
    private Camera m_UICamera            = null ; 
    [SerializeField]                     
    private Transform m_TopMenu          = null ; 
    [SerializeField]                     
    private Transform m_ModelListMenu    = null ; 
    [SerializeField]                     
    private Transform m_MapListMenu      = null ; 
 
    [SerializeField]
    private Transform m_CheckSpSkill     = null ;
 
    [SerializeField]
    private Transform m_CheckEffect      = null ;
  
    [SerializeField]
    private Transform m_BackButton       = null ;
    
    [SerializeField]
    private Transform m_SpineRoot        = null ;  
    [SerializeField]
    private Transform m_MapRoot          = null ;
      
    [SerializeField]
    private TextMeshProUGUI m_Time       = null ;   
}
