/*
 * Loads the fragment rarity master from a JSON array into an ID-keyed dictionary and looks records
 * up through the static m_Instance. Each record holds a display name, costs and experience values,
 * reward and image references, and a table of maximum levels. It also computes a rank from the
 * length of its name, which satisfies IRarityData.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// かけらレアリティマスタ:DFragmentRarity
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// Implements IRarityData, so code written against that interface can read a fragment rarity
  /// through GetRank.
  /// </summary>
  public class DFragmentRarityData : CMasterDataBase, IRarityData
  {
    /// <summary>レアリティ名</summary>
    public string m_sRarityName;

    /// <summary>かけら変換ポイント</summary>
    public int m_iCost;

    /// <summary>TC画像</summary>
    public string m_sTcImg;

    /// <summary>報酬グループID</summary>
    public string m_sRewardGroupID;
    
    /// <summary>再転生前のかけら自身に対して付与される経験値</summary>
    public long m_lBasicExp;

    /// <summary>初回再転生時に必要なアイテムコスト</summary>
    public long m_lReinBasicCost;

    /// <summary>再転生前1レベルにつき再転生時に必要なアイテムコスト。</summary>
    public long m_lReinCostLvCom;

    /// <summary>+値ごとの最大レベル</summary>
    public int[] m_iMaxLevel;

    /// <summary>プロテクトフラグ</summary>
    public bool m_bPrtcFlag;
    
    /// <summary>
    /// The rank is the character count of the rarity name, with a minimum of 1. For example, "SSR"
    /// gives 3, "R" gives 1, and an empty name also gives 1.
    /// </summary>
    public int GetRank() => m_sRarityName.Length > 0 ? m_sRarityName.Length : 1;
  }

  //============================================================================================
  public class DFragmentRarity : CMasterRoot
  {
    private Dictionary<string, DFragmentRarityData> m_Data = new Dictionary<string, DFragmentRarityData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DFragmentRarityData d = DataInit( i_JsonNode[i] );
        // A repeated or null ID makes Add throw, so the load stops at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DFragmentRarityData DataInit( JsonNode i_JsonNode )
    {
      DFragmentRarityData wk = new DFragmentRarityData();
      JsonNode js = i_JsonNode;
      wk.LoadBase( js );
      wk.m_sRarityName = SelbeDex.CJsonNodeCtr.GetString( js , "rarity_name" );
      wk.m_iCost = SelbeDex.CJsonNodeCtr.GetInt( js , "fragm_cost" );
      wk.m_sTcImg = SelbeDex.CJsonNodeCtr.GetString( js , "tc_img" );
      wk.m_sRewardGroupID = SelbeDex.CJsonNodeCtr.GetString( js , "reward_group_id" );
      // The experience value and both rebirth costs are read as long, not int, matching their
      // field types.
      wk.m_lBasicExp = SelbeDex.CJsonNodeCtr.GetLong( js , "basic_exp" );
      wk.m_lReinBasicCost = SelbeDex.CJsonNodeCtr.GetLong( js , "rein_basic_cost" );
      wk.m_lReinCostLvCom = SelbeDex.CJsonNodeCtr.GetLong( js , "rein_cost_lv_com" );
      // This field holds one maximum level per plus value, as the field's summary describes; the
      // array length comes from the JSON list.
      wk.m_iMaxLevel = SelbeDex.CJsonNodeCtr.GetIntList( js , "fr_max_level_table" );
      wk.m_bPrtcFlag = SelbeDex.CJsonNodeCtr.GetBool( js , "prtc_flag" );
      return wk;
    }

    // インスタンス化
    public static DFragmentRarityData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DFragmentRarityData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // Returns null when the ID is not present.
      return wk;
    }

    // インスタンス
    public static DFragmentRarity m_Instance = new DFragmentRarity();

  }
}
