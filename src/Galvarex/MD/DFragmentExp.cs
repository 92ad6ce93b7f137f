/*
 * Keeps fragment experience tables in an ID-keyed dictionary built from a JSON array, and returns
 * one table per lookup through the static m_Instance. Initialize clears the dictionary and
 * rebuilds it; each record holds one array of long values.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// かけら経験値マスタ:DFragmentExp
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// The values are long rather than int, so cumulative totals can grow past int range.
  /// </summary>
  public class DFragmentExpData : CMasterDataBase
  {
    /// <summary>かけらレベル1から+1ごとに必要な累計経験値</summary>
    public long[] m_lFragmExp;
  }

  //============================================================================================
  public class DFragmentExp : CMasterRoot
  {
    private Dictionary<string, DFragmentExpData> m_Data = new Dictionary<string, DFragmentExpData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DFragmentExpData d = DataInit( i_JsonNode[i] );
        // Add throws on a duplicate or null ID and stops the load at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DFragmentExpData DataInit( JsonNode i_JsonNode )
    {
      DFragmentExpData wk = new DFragmentExpData();
      JsonNode js = i_JsonNode;
      wk.LoadBase( js );
      // The array is stored as read, and nothing here checks that the totals are ascending.
      wk.m_lFragmExp = SelbeDex.CJsonNodeCtr.GetLongList( js , "fragm_exp_table" );
      return wk;
    }

    // インスタンス化
    public static DFragmentExpData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DFragmentExpData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // An unknown ID returns null.
      return wk;
    }

    // インスタンス
    public static DFragmentExp m_Instance = new DFragmentExp();

  }
}
