/*
 * Reads a JSON array of bonus skill group records into a dictionary keyed by each record's ID, and
 * serves lookups through the static m_Instance. Initialize clears the table and then fills it
 * through DataInit, so GetData finds only the records from the latest Initialize call.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// キャラ毎ボーナススキルセットマスタ:DEventBonusSkillGroup
// 
//========================================
namespace Galvarex.MD
{
  public class DEventBonusSkillGroup : CMasterRoot
  {
    private Dictionary<string, DEventBonusSkillGroupData> m_Data = new Dictionary<string, DEventBonusSkillGroupData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DEventBonusSkillGroupData d = DataInit( i_JsonNode[i] );
        // Dictionary.Add throws on a repeated or null ID, so the load stops at that record and
        // keeps only the records added before it.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DEventBonusSkillGroupData DataInit( JsonNode i_JsonNode )
    {
      DEventBonusSkillGroupData wk = new DEventBonusSkillGroupData();
      JsonNode js = i_JsonNode;
      wk.LoadBase( js );
      wk.m_sBonusSkillID = SelbeDex.CJsonNodeCtr.GetStringList( js , "bonus_id_table" );
      return wk;
    }

    // インスタンス化
    public static DEventBonusSkillGroupData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DEventBonusSkillGroupData wk;
      // If the ID is absent, TryGetValue leaves wk null, so an unknown ID returns null rather than
      // throwing.
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      return wk;
    }

    // インスタンス
    public static DEventBonusSkillGroup m_Instance = new DEventBonusSkillGroup();

  }
}
