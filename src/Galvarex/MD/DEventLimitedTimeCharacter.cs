/*
 * Builds a table of limited-time character records from a JSON array, keyed by each record's ID,
 * and exposes it through the static m_Instance. Initialize must run before GetData can find
 * anything, and each call replaces the previous contents.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// 限定キャラIDマスタ:DEventLimitedTimeCharacter
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// Unlike the group masters, each record here holds a single character ID rather than an array.
  /// </summary>
  public class DEventLimitedTimeCharacterData : CMasterDataBase
  {
    /// <summary>限定キャラID</summary>
    public string m_sCharacterID;
  }

  //============================================================================================
  public class DEventLimitedTimeCharacter : CMasterRoot
  {
    private Dictionary<string, DEventLimitedTimeCharacterData> m_Data =
      new Dictionary<string, DEventLimitedTimeCharacterData>();

    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for ( int i = 0 ; i < len ; i++ )
      {
        DEventLimitedTimeCharacterData d = DataInit( i_JsonNode[i] );
        // A repeated or null ID makes Add throw, so the load stops there.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DEventLimitedTimeCharacterData DataInit( JsonNode i_JsonNode )
    {
      DEventLimitedTimeCharacterData wk = new DEventLimitedTimeCharacterData();
      JsonNode js = i_JsonNode;
      wk.LoadBase( js );
      // Read as a single string with GetString, so a record carries exactly one character.
      wk.m_sCharacterID = SelbeDex.CJsonNodeCtr.GetString( js , "elt_chara" );
      return wk;
    }

    // インスタンス化
    public static DEventLimitedTimeCharacterData GetData( string i_ID )
    {
      if ( m_Instance == null ) return null;

      DEventLimitedTimeCharacterData wk;
      // An ID with no match leaves wk null, and that null is what the caller receives.
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      return wk;
    }

    // インスタンス
    public static DEventLimitedTimeCharacter m_Instance = new DEventLimitedTimeCharacter();

  }
}
