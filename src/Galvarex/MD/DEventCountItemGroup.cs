/*
 * Loads the count-collection reward item groups from a JSON array into an ID-keyed dictionary and
 * answers lookups through the static m_Instance. Each call to Initialize clears all records and
 * rebuilds them. Each record holds only its base fields and an array of item IDs read from the
 * "ec_item_table" list.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// カウント回収報酬対象アイテムセットマスタ:DEventCountItemGroup
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// Each group lists every item ID that counts toward the count-collection reward.
  /// </summary>
  public class DEventCountItemGroupData : CMasterDataBase
  {
    /// <summary>カウント回収報酬対象アイテムID配列</summary>
    public string[] m_sItemID;
  }

    //============================================================================================
    public class DEventCountItemGroup : CMasterRoot
    {
    private Dictionary<string, DEventCountItemGroupData> m_Data =
        new Dictionary<string, DEventCountItemGroupData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DEventCountItemGroupData d = DataInit( i_JsonNode[i] );
        // A duplicate or null ID throws from Add and stops the load at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DEventCountItemGroupData DataInit( JsonNode i_JsonNode )
        {
            DEventCountItemGroupData wk = new DEventCountItemGroupData();
            JsonNode  js = i_JsonNode;
            wk.LoadBase( js );
            wk.m_sItemID = SelbeDex.CJsonNodeCtr.GetStringList( js , "ec_item_table" );
            return wk;
    }

    // インスタンス化
    public static DEventCountItemGroupData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DEventCountItemGroupData wk;
      // Returns null both for an unknown ID and when m_Instance has been set to null.
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      return wk;
    }

    // インスタンス
    public static DEventCountItemGroup m_Instance = new DEventCountItemGroup();

    }
}
