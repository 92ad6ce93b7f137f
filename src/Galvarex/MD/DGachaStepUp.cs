/*
 * Loads step-up gacha records from a JSON array into an ID-keyed dictionary and looks them up
 * through the static m_Instance. Each record holds a caution text and two step lists, one of box
 * gacha steps and one of common gacha steps. Both lists use the same CGacha class, whose ID is
 * read from a different key in each list. The looping behaviour of a step is not stored;
 * m_WrapMode computes it from the step's select flag string every time it is read.
 */
using System.Collections.Generic;
using System;
using SelbeDex.Json;
//========================================
// 
// ステップアップガチャマスタ:DGachaStepUp
// 
//========================================
namespace Galvarex.MD
{
  public class DGachaStepUpData : CMasterDataBase
  {
    /// <summary>注意書きテキスト</summary>
    public string m_sCautionText;
    /// <summary>ボックスガチャのステップ情報</summary>
    public CGacha[] m_GachaBox;
    /// <summary>通常ガチャのステップ情報</summary>
    public CGacha[] m_GachaCommon;

    /// <summary>
    /// These are the three looping behaviours a step can report through m_WrapMode.
    /// </summary>
    public enum WrapMode : int
    {
      /// <summary>ループなし</summary>
      None = 0,

      /// <summary>停止</summary>
      Clamp = 1,

      /// <summary>グループをループ</summary>
      Repeat = 2,
    }

    /// <summary>ステップ情報</summary>
    public class CGacha
    {
      /// <summary>ガチャID</summary>
      public string m_sGachaID;

      /// <summary>
      /// ループフラグ
      /// 現在は m_WrapMode を使用
      /// </summary>
      [Obsolete] public bool m_bLoopFlag;

      /// <summary>終了フラグ</summary>
      [Obsolete] public bool m_bEndFlag;

      /// <summary>選択フラグ</summary>
      public string m_sSelectFlag;

      /// <summary>
      /// The mode is computed on each read from m_sSelectFlag and does not depend on the obsolete
      /// bool flags.
      /// </summary>
      public WrapMode m_WrapMode
      {
        get
        {
          // The match is exact and case-sensitive. "loop_flag" gives Repeat and "self_loop_flag"
          // gives Clamp. Any other value, including null or an empty string, falls to None.
          switch ( m_sSelectFlag )
          {
          case "loop_flag":
            return WrapMode.Repeat;
          case "self_loop_flag":
            return WrapMode.Clamp;
          default:
            return WrapMode.None;
          }
        }
      }
    }
  }

  //============================================================================================
  public class DGachaStepUp : CMasterRoot
  {
    private Dictionary<string, DGachaStepUpData> m_Data = new Dictionary<string, DGachaStepUpData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DGachaStepUpData d = DataInit( i_JsonNode[i] );
        // A duplicate or null ID makes Add throw and stops the load at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DGachaStepUpData DataInit(JsonNode i_JsonNode)
    {
        DGachaStepUpData wk = new DGachaStepUpData();
        JsonNode js = i_JsonNode;
        JsonNode    js2 = null;
        // len and tmp are assigned before each use further down, so they need no initial values.
        int len;
        string      tmp;
        
        wk.LoadBase( js );
        wk.m_sCautionText = SelbeDex.CJsonNodeCtr.GetString( js , "caution_text" );

        tmp = "gacha_box_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount( js , tmp );
        // Box steps are read first. An empty list gives the shared zero-length array, never null.
        wk.m_GachaBox = (len == 0) ? Array.Empty<DGachaStepUpData.CGacha>() : new DGachaStepUpData.CGacha[len];
        for( int i = 0 ; i < len ; i++ )
        {
            wk.m_GachaBox[i] = new DGachaStepUpData.CGacha();
            js2 = js[tmp][i];
            // Box steps take their gacha ID from "gacha_box"; common steps use "gacha_common"
            // instead.
            wk.m_GachaBox[i].m_sGachaID = SelbeDex.CJsonNodeCtr.GetString(js2, "gacha_box");
            // The obsolete loop and end flags are still filled in from JSON, so code that reads
            // them gets real values, though m_WrapMode ignores them.
            wk.m_GachaBox[i].m_bLoopFlag = SelbeDex.CJsonNodeCtr.GetBool(js2, "loop_flag");
            wk.m_GachaBox[i].m_bEndFlag = SelbeDex.CJsonNodeCtr.GetBool(js2, "end_flag");
            // This string is the only input that decides a step's looping mode.
            wk.m_GachaBox[i].m_sSelectFlag = SelbeDex.CJsonNodeCtr.GetString(js2, "select_flag");
        }

        tmp = "gacha_common_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount(js, tmp);
        // Common steps follow the same pattern as box steps and also get an empty array rather
        // than null.
        wk.m_GachaCommon = (len == 0) ? Array.Empty<DGachaStepUpData.CGacha>() : new DGachaStepUpData.CGacha[len];
        for (int i = 0; i < len; i++)
        {
            wk.m_GachaCommon[i] = new DGachaStepUpData.CGacha();
            js2 = js[tmp][i];
            wk.m_GachaCommon[i].m_sGachaID = SelbeDex.CJsonNodeCtr.GetString(js2, "gacha_common");
            wk.m_GachaCommon[i].m_bLoopFlag = SelbeDex.CJsonNodeCtr.GetBool(js2, "loop_flag");
            wk.m_GachaCommon[i].m_bEndFlag = SelbeDex.CJsonNodeCtr.GetBool(js2, "end_flag");
            wk.m_GachaCommon[i].m_sSelectFlag = SelbeDex.CJsonNodeCtr.GetString(js2, "select_flag");
        }

        return wk;
    }

    // インスタンス化
    public static DGachaStepUpData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DGachaStepUpData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // An unknown ID leaves wk null, and null is returned.
      return wk;
    }
    // インスタンス
    public static DGachaStepUp m_Instance = new DGachaStepUp();
  }
}
