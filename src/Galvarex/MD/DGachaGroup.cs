/*
 * Loads gacha groups from a JSON array into an ID-keyed dictionary and looks them up through the
 * static m_Instance. A group record holds display order, a play limit, open and close settings,
 * start and end dates, reset settings and an event ID. It also holds three ID lists, one for each
 * gacha kind: common, step-up and box. Initialize clears the dictionary and adds one record per
 * element.
 */
using System.Collections.Generic;
using SelbeDex.Json;
//========================================
// 
// ガチャグループマスタ:DGachaGroup
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// A group gathers gachas of three kinds by ID and holds the schedule and limits for them.
  /// </summary>
  public class DGachaGroupData : CMasterDataBase
  {
    /// <summary>一覧表示の表示順</summary>
    public int m_iDispPriority;

    /// <summary>プレイ可能回数上限</summary>
    public int m_iGroupLimitCount;

    /// <summary>すべてcloseフラグ</summary>
    public bool m_bAllCloseFlag;

    /// <summary>開始日時</summary>
    public string m_sStartDate;

    /// <summary>終了日時</summary>
    public string m_sEndDate;

    /// <summary>リセットフラグ</summary>
    public bool m_sResetFlag;

    /// <summary>リセット時間</summary>
    public string m_sResetTime;

    /// <summary>イベント</summary>
    public string m_sEventID;

    /// <summary>開放条件</summary>
    public string m_sOpenCond;

    /// <summary>閉じる条件</summary>
    public string m_sCloseCond;

    /// <summary>通常ガチャ</summary>
    public string[] m_sGachaCommon;

    /// <summary>ステップガチャ</summary>
    public string[] m_sGachaStepUp;

    /// <summary>ボックスガチャ</summary>
    public string[] m_sGachaBox;
  }

  //============================================================================================
  public class DGachaGroup : CMasterRoot
  {
    private Dictionary<string, DGachaGroupData> m_Data = new Dictionary<string, DGachaGroupData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DGachaGroupData d = DataInit( i_JsonNode[i] );
        // Add throws on a repeated or null ID, so the load stops at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DGachaGroupData DataInit( JsonNode i_JsonNode )
    {
      DGachaGroupData wk = new DGachaGroupData();
      JsonNode js = i_JsonNode;
      wk.LoadBase( js );
      wk.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt( js , "disp_priority" );
      wk.m_iGroupLimitCount = SelbeDex.CJsonNodeCtr.GetInt( js , "gr_lim_cnt" );
      wk.m_bAllCloseFlag = SelbeDex.CJsonNodeCtr.GetBool( js , "all_cl_flag" );
      // The start and end dates are kept as the raw strings from JSON, and nothing here parses or
      // checks them.
      wk.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString( js , "gacha_sd" );
      wk.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString( js , "gacha_ed" );
      // The reset flag is read with GetBool into a bool field, even though its name uses the m_s
      // prefix.
      wk.m_sResetFlag = SelbeDex.CJsonNodeCtr.GetBool( js , "rst_flag" );
      wk.m_sResetTime = SelbeDex.CJsonNodeCtr.GetString( js , "rst_time" );
      wk.m_sEventID = SelbeDex.CJsonNodeCtr.GetString( js , "event_id" );
      // The open and close conditions are single strings, stored without interpretation.
      wk.m_sOpenCond = SelbeDex.CJsonNodeCtr.GetString( js , "op_cond" );
      wk.m_sCloseCond = SelbeDex.CJsonNodeCtr.GetString( js , "cl_cond" );
      // The three gacha kinds are kept in separate string arrays, each read from its own table
      // key.
      wk.m_sGachaCommon = SelbeDex.CJsonNodeCtr.GetStringList( js , "gacha_common_table" );
      wk.m_sGachaStepUp = SelbeDex.CJsonNodeCtr.GetStringList( js , "gacha_step_up_table" );
      wk.m_sGachaBox = SelbeDex.CJsonNodeCtr.GetStringList( js , "gacha_box_table" );
      return wk;
    }

    // インスタンス化
    public static DGachaGroupData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DGachaGroupData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // An unknown ID returns null.
      return wk;
    }

    // インスタンス
    public static DGachaGroup m_Instance = new DGachaGroup();
  }
}
