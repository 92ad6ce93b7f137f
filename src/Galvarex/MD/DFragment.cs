/*
 * Loads the fragment master from a JSON array. Each fragment record carries its display strings, a
 * rarity, ten stats given as starting and final values, and several IDs that refer to other
 * tables. Initialize clears the dictionary and adds one record per array element through DataInit.
 * The static m_Instance serves two kinds of read: a lookup by ID, or the whole dictionary at once.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// かけらマスタ:DFragment
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// The stats come in pairs: each Min field is the value at the start and its Max partner is the
  /// value at the end. Examples are m_iHpMin with m_iHpMax, and m_iPhyAtkMin with m_iPhyAtkMax.
  /// </summary>
  public class DFragmentData : CMasterDataBase
  {
    /// <summary>かけら名</summary>
    public string m_sName;

    /// <summary>ソート用名前</summary>
    public string m_sNameSort;

    /// <summary>かけら画像</summary>
    public string m_sImage;

    /// <summary>レアリティ</summary>
    public string m_sRarity;

    /// <summary>最初のHP</summary>
    public int m_iHpMin;

    /// <summary>最初の物理攻撃力</summary>
    public int m_iPhyAtkMin;

    /// <summary>最初の物理防御力</summary>
    public int m_iPhyDefMin;

    /// <summary>最初の特殊攻撃力</summary>
    public int m_iSpeAtkMin;

    /// <summary>最初の特殊防御力</summary>
    public int m_iSpeDefMin;

    /// <summary>最後のHP</summary>
    public int m_iHpMax;

    /// <summary>最後の物理攻撃力</summary>
    public int m_iPhyAtkMax;

    /// <summary>最後の物理防御力</summary>
    public int m_iPhyDefMax;

    /// <summary>最後の特殊攻撃力</summary>
    public int m_iSpeAtkMax;

    /// <summary>最後の特殊防御力</summary>
    public int m_iSpeDefMax;

    /// <summary>効果経験値セット設定ID</summary>
    public string m_sExpID;

    /// <summary>FSリスト</summary>
    public string[] m_sFsID;

    /// <summary>絵画カテゴリー</summary>
    public string m_sOpusCatID;

    /// <summary>イラストセット設定ID</summary>
    public string m_sIllID;

    /// <summary>書物ID</summary>
    public string m_sBookID;

    /// <summary>世界観情報</summary>
    public string m_sWldInfo;

    /// <summary>再転生フラグ</summary>
    public bool m_bRfmtFlag;
  }

  //============================================================================================
  public class DFragment : CMasterRoot
  {
    private Dictionary<string, DFragmentData> m_Data = new Dictionary<string, DFragmentData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DFragmentData d = DataInit( i_JsonNode[i] );
        // Add throws on a duplicate or null ID, so the load stops at that record and keeps the
        // earlier ones.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DFragmentData DataInit( JsonNode i_JsonNode )
    {
      DFragmentData wk = new DFragmentData();
      JsonNode js = i_JsonNode;
      // LoadBase fills the fields inherited from CMasterDataBase before the fragment-specific keys
      // are read below.
      wk.LoadBase( js );
      wk.m_sName = SelbeDex.CJsonNodeCtr.GetString( js , "fragm_name" );
      wk.m_sNameSort = SelbeDex.CJsonNodeCtr.GetString( js , "name_sort" );
      wk.m_sImage = SelbeDex.CJsonNodeCtr.GetString( js , "fragm_img" );
      wk.m_sRarity = SelbeDex.CJsonNodeCtr.GetString( js , "fragm_rarity" );
      // Each of the ten stats is read as an int from its own key, and no check is made that a Min
      // value is less than or equal to its Max.
      wk.m_iHpMin = SelbeDex.CJsonNodeCtr.GetInt( js , "hp_min" );
      wk.m_iPhyAtkMin = SelbeDex.CJsonNodeCtr.GetInt( js , "phy_atk_min" );
      wk.m_iPhyDefMin = SelbeDex.CJsonNodeCtr.GetInt( js , "phy_def_min" );
      wk.m_iSpeAtkMin = SelbeDex.CJsonNodeCtr.GetInt( js , "spe_atk_min" );
      wk.m_iSpeDefMin = SelbeDex.CJsonNodeCtr.GetInt( js , "spe_def_min" );
      wk.m_iHpMax = SelbeDex.CJsonNodeCtr.GetInt( js , "hp_max" );
      wk.m_iPhyAtkMax = SelbeDex.CJsonNodeCtr.GetInt( js , "phy_atk_max" );
      wk.m_iPhyDefMax = SelbeDex.CJsonNodeCtr.GetInt( js , "phy_def_max" );
      wk.m_iSpeAtkMax = SelbeDex.CJsonNodeCtr.GetInt( js , "spe_atk_max" );
      wk.m_iSpeDefMax = SelbeDex.CJsonNodeCtr.GetInt( js , "spe_def_max" );
      wk.m_sExpID = SelbeDex.CJsonNodeCtr.GetString( js , "exp_id" );
      // This is the only field in the record read as an array; the rest are single values.
      wk.m_sFsID = SelbeDex.CJsonNodeCtr.GetStringList( js , "fs_id_table" );
      wk.m_sOpusCatID = SelbeDex.CJsonNodeCtr.GetString( js , "opus_cat_id" );
      wk.m_sIllID = SelbeDex.CJsonNodeCtr.GetString( js , "ill_id" );
      wk.m_sBookID = SelbeDex.CJsonNodeCtr.GetString( js , "book_id" );
      wk.m_sWldInfo = SelbeDex.CJsonNodeCtr.GetString( js , "wld_info" );
      wk.m_bRfmtFlag = SelbeDex.CJsonNodeCtr.GetBool( js , "rfmt_flag" );
      return wk;
    }

    // インスタンス化
    public static DFragmentData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DFragmentData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // wk stays null when the ID is missing, so callers must check for null.
      return wk;
    }

    // インスタンス化(全データ取得)
    public static Dictionary<string , DFragmentData> GetData()
    {
      // m_Instance is a public, writable static field, so it is checked for null before use.
      if( m_Instance == null ) return null;
      return m_Instance.m_Data;
    }

    // インスタンス
    public static DFragment m_Instance = new DFragment();

  }
}
