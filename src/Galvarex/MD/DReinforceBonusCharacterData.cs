/*
 * Holds per-type magnification values for a reinforcement bonus and turns them into a lookup keyed
 * by type string. InitMagData must run after the float fields are set, because it copies their
 * current values into a new dictionary. Until then m_MagData is null.
 */
using System.Collections.Generic;
using SelbeDex;

namespace Galvarex.MD
{
public class DReinforceBonusCharacterData : CMasterDataBase
{
    public float m_pBraverMag = 0.0f;
    public float m_pShooterMag = 0.0f;
    public float m_pPenetratorMag = 0.0f;
    public float m_pMysticMag = 0.0f;
    public float m_pStriderMag = 0.0f;
    public float m_pCrusherMag = 0.0f;
    public float m_pTrickstarMag = 0.0f;
    public float m_pIgniteMag = 0.0f;
    public float m_pExtendMag = 0.0f;
    public float m_pVariableMag = 0.0f;
    public float m_pReaperMag = 0.0f;
    public float m_pTwinkleMag = 0.0f;
    public float m_pPhantomMag = 0.0f;
    public float m_pNeutralMag = 0.0f;
    public Dictionary<string, float> m_MagData { get; private set; }
    
    public void InitMagData()
    {
        Dictionary<string, float> l_Data = new Dictionary<string, float>();
        // An empty key maps to 0, so looking up no type gives zero instead of throwing
        // KeyNotFoundException. Each key is added once, so Add never throws here.
        l_Data.Add("", 0.0f);
        l_Data.Add("type_braver", m_pBraverMag);
        l_Data.Add("type_shooter", m_pShooterMag);
        l_Data.Add("type_penetrator", m_pPenetratorMag);
        l_Data.Add("type_mystic", m_pMysticMag);
        l_Data.Add("type_strider", m_pStriderMag);
        l_Data.Add("type_crusher", m_pCrusherMag);
        l_Data.Add("type_trickstar", m_pTrickstarMag);
        l_Data.Add("type_ignite", m_pIgniteMag);
        l_Data.Add("type_extend", m_pExtendMag);
        l_Data.Add("type_variable", m_pVariableMag);
        l_Data.Add("type_reaper", m_pReaperMag);
        l_Data.Add("type_twinkle", m_pTwinkleMag);
        l_Data.Add("type_phantom", m_pPhantomMag);
        l_Data.Add("type_neutral", m_pNeutralMag);
        // The dictionary is assigned only after it is full. Later changes to the float fields are
        // not reflected until InitMagData runs again and replaces it.
        m_MagData = l_Data;
    }
}
}
