/*
 * Loads the standard gacha master from a JSON array into an ID-keyed dictionary and looks records
 * up through the static m_Instance. DataInit reads the flat fields of each record first. It then
 * reads three nested JSON lists: ways to draw, category draw rates, and the confirm category
 * table. Each list becomes an array of a small nested class. Every array is either a zero-length
 * array or fully filled with new objects, so code reading a record can loop over it without a null
 * check. Initialize clears the dictionary before rebuilding it, so records from an earlier load do
 * not survive a reload.
 */
using System.Collections.Generic;
using System;
using SelbeDex.Json;
//========================================
// 
// ガチャ種別マスタ:DGachaCommon
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// Besides flat settings, each record owns three arrays of nested classes: CGacha for each way of
  /// drawing, CCategory for the category draw table, and CConfirm for the confirm category table.
  /// </summary>
  public class DGachaCommonData : CMasterDataBase
  {
    /// <summary>ガチャ名</summary>
    public string m_sName;

    /// <summary>ガチャ種別</summary>
    public string m_sType;

    /// <summary>トップ画像</summary>
    public string m_sTopImg;

    /// <summary>banner</summary>
    public string m_sBanner;

    /// <summary>グループ演出set設定のひきいれ/前</summary>
    public string m_sEffGroupBefore;
    
    /// <summary>グループ演出set設定のひきいれ/後</summary>
    public string m_sEffGroupAfter;

    /// <summary>表示優先度</summary>
    public int m_iGroupDispPriority;

    /// <summary>close_flag</summary>
    public bool m_bCloseFlag;

    /// <summary>割合であらわしているかどうかのフラグ</summary>
    public bool m_bProportion;

    /// <summary>タブテキストID</summary>
    public string[] m_sTabText;

    /// <summary>注意書きテキストID</summary>
    public string m_sCautionText;

    /// <summary>ピックアップ対象キャラ</summary>
    public string[] m_sPickupChara;

    /// <summary>ピックアップ対象かけら</summary>
    public string[] m_sPickupFragment;

    /// <summary>ボーナスメダル</summary>
    public string m_sBonusMedal;

    /// <summary>ガチャチケット</summary>
    public string m_sTicket;
    
    /// <summary>ショップ</summary>
    public string m_sShop;

    /// <summary>情報画面</summary>
    public string m_sInfo;

    /// <summary>回し方情報のデータテーブル</summary>
    public CGacha[] m_Gacha;

    /// <summary>カテゴリ抽選テーブルデータテーブル</summary>
    public CCategory[] m_Category;

    /// <summary>confirm機能の総回数</summary>
    public int m_iConfirmCount;

    /// <summary>confirm機能の数</summary>
    public int m_iConfirmNum;

    /// <summary>confirm機能のカテゴリ抽選テーブル</summary>
    public CConfirm[] m_Confirm;

    /// <summary>回し方情報のデータテーブル</summary>
    public class CGacha
    {
      /// <summary>ガチャ回数</summary>
      public int m_iCount;

      /// <summary>通貨セット設定</summary>
      public string m_sCCySet;

      /// <summary>通貨ID</summary>
      public string m_sCCyID;

      /// <summary>価格</summary>
      public int m_iPrice;

      /// <summary>チケット数</summary>
      public int m_iTicketNum;

      /// <summary>制限回数</summary>
      public int m_iLimitCount;

      /// <summary>獲得メダル数</summary>
      public int m_iGetMedalNum;

      /// <summary>ボーナスセットID</summary>
      public string m_sBonusSet;

      /// <summary>Resetフラグ</summary>
      public bool m_bResetFlag;

      /// <summary>Resetタイム</summary>
      public string m_sResetTime;

      /// <summary>ポップアップメッセージ</summary>
      public string m_sPopMessage;

      /// <summary>ボタン画像</summary>
      public string m_sBtnImg;
      /// <summary>ボタン画像(後)</summary>
      public string m_sBtnImgAfter;
    }

    /// <summary>カテゴリ抽選テーブルのデータテーブル</summary>
    public class CCategory
    {
      /// <summary>選択項目</summary>
      public string m_sSelect;

      /// <summary>確率</summary>
      public float m_pProbability;
    }

    /// <summary>confirm機能のカテゴリ抽選テーブル</summary>
    public class CConfirm
    {
      /// <summary>選択項目</summary>
      public string m_sSelect;

      /// <summary>確率</summary>
      public float m_pProbability;
    }
  }

  //============================================================================================
  public class DGachaCommon : CMasterRoot
  {
    private Dictionary<string, DGachaCommonData> m_Data = new Dictionary<string, DGachaCommonData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DGachaCommonData d = DataInit( i_JsonNode[i] );
        // Add throws on a repeated or null ID, and the load stops at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DGachaCommonData DataInit(JsonNode i_JsonNode)
    {
        DGachaCommonData wk = new DGachaCommonData();
        JsonNode js = i_JsonNode;
        // js2, len and tmp are reused for each of the three nested lists below, and each one is
        // reset before its list is read.
        JsonNode js2 = null;
        int len = 0;
        string tmp = "";
        
        // LoadBase fills the inherited base fields first, and the gacha-specific keys follow.
        wk.LoadBase(js);
        wk.m_sName = SelbeDex.CJsonNodeCtr.GetString(js, "gacha_name");
        wk.m_sType = SelbeDex.CJsonNodeCtr.GetString(js, "gacha_type");
        wk.m_sTopImg = SelbeDex.CJsonNodeCtr.GetString(js, "top_img");
        wk.m_sBanner = SelbeDex.CJsonNodeCtr.GetString(js, "banner");
        wk.m_sEffGroupBefore = SelbeDex.CJsonNodeCtr.GetString(js, "eff_gr_bf");
        wk.m_sEffGroupAfter = SelbeDex.CJsonNodeCtr.GetString(js, "eff_gr_af");
        wk.m_iGroupDispPriority = SelbeDex.CJsonNodeCtr.GetInt(js, "gr_disp_priority");
        wk.m_bCloseFlag = SelbeDex.CJsonNodeCtr.GetBool(js, "cl_flag");
        wk.m_bProportion = SelbeDex.CJsonNodeCtr.GetBool(js, "gacha_proportion");
        wk.m_sTabText = SelbeDex.CJsonNodeCtr.GetStringList(js, "tab_text_table");
        wk.m_sCautionText = SelbeDex.CJsonNodeCtr.GetString(js, "caution_text");
        wk.m_sPickupChara = SelbeDex.CJsonNodeCtr.GetStringList(js, "pickup_chara_table");
        wk.m_sPickupFragment = SelbeDex.CJsonNodeCtr.GetStringList(js, "pickup_fragment_table");
        wk.m_sBonusMedal = SelbeDex.CJsonNodeCtr.GetString(js, "bonus_medal");
        wk.m_sTicket = SelbeDex.CJsonNodeCtr.GetString(js, "gacha_tix");
        wk.m_sShop = SelbeDex.CJsonNodeCtr.GetString(js, "shop");
        wk.m_sInfo = SelbeDex.CJsonNodeCtr.GetString(js, "info");

        // tmp is used both to count the list and to index js[tmp][i], so the two always refer to
        // the same key.
        tmp = "gacha_cnt_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount(js, tmp);
        // With zero entries the field gets the shared Array.Empty instance instead of null, so the
        // array is never null.
        wk.m_Gacha = (len == 0) ? Array.Empty<DGachaCommonData.CGacha>() : new DGachaCommonData.CGacha[len];
        for (int i = 0; i < len; i++ )
        {
            wk.m_Gacha[i] = new DGachaCommonData.CGacha();
            // Each element of the JSON list is read as its own node, and the CGacha fields come
            // from keys inside that element.
            js2 = js[tmp][i];
            wk.m_Gacha[i].m_iCount = SelbeDex.CJsonNodeCtr.GetInt(js2, "gacha_cnt");
            wk.m_Gacha[i].m_sCCySet = SelbeDex.CJsonNodeCtr.GetString(js2, "ccy_set");
            wk.m_Gacha[i].m_sCCyID = SelbeDex.CJsonNodeCtr.GetString(js2, "ccy_id");
            wk.m_Gacha[i].m_iPrice = SelbeDex.CJsonNodeCtr.GetInt(js2, "price");
            wk.m_Gacha[i].m_iTicketNum = SelbeDex.CJsonNodeCtr.GetInt(js2, "tix_num");
            wk.m_Gacha[i].m_iLimitCount = SelbeDex.CJsonNodeCtr.GetInt(js2, "lim_cnt");
            wk.m_Gacha[i].m_iGetMedalNum = SelbeDex.CJsonNodeCtr.GetInt(js2, "get_medal_num");
            wk.m_Gacha[i].m_sBonusSet = SelbeDex.CJsonNodeCtr.GetString(js2, "bonus_set");
            // Each way of drawing has its own reset flag and reset time, separate from the gacha
            // as a whole.
            wk.m_Gacha[i].m_bResetFlag = SelbeDex.CJsonNodeCtr.GetBool(js2, "rst_flag");
            wk.m_Gacha[i].m_sResetTime = SelbeDex.CJsonNodeCtr.GetString(js2, "rst_time");
            wk.m_Gacha[i].m_sPopMessage = SelbeDex.CJsonNodeCtr.GetString(js2, "pop_message");
            wk.m_Gacha[i].m_sBtnImg = SelbeDex.CJsonNodeCtr.GetString(js2, "btn_img");
            wk.m_Gacha[i].m_sBtnImgAfter = SelbeDex.CJsonNodeCtr.GetString(js2, "btn_img_after");
        }

        tmp = "cat_slct_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount(js , tmp);
        // The category table follows the same count, allocate and fill pattern, again using an
        // empty array when the list has no entries.
        wk.m_Category = len == 0 ? Array.Empty<DGachaCommonData.CCategory>() : new DGachaCommonData.CCategory[len];
        for (int i = 0; i < len; i++)
        {
            wk.m_Category[i] = new DGachaCommonData.CCategory();
            js2 = js[tmp][i];
            wk.m_Category[i].m_sSelect = SelbeDex.CJsonNodeCtr.GetString(js2, "cat_slct");
            // The draw rates are read with GetPercent into a float, not with GetInt.
            wk.m_Category[i].m_pProbability = SelbeDex.CJsonNodeCtr.GetPercent(js2, "cat_prob");
        }

        // These two confirm values are plain top-level ints and sit outside the confirm category
        // list that follows.
        wk.m_iConfirmCount = SelbeDex.CJsonNodeCtr.GetInt(js, "cf_cnt");
        wk.m_iConfirmNum = SelbeDex.CJsonNodeCtr.GetInt(js, "cf_num");

        tmp = "cf_cat_slct_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount(js, tmp);
        // When the confirm table is absent or empty, the field still gets a zero-length array.
        wk.m_Confirm = (len == 0) ? Array.Empty<DGachaCommonData.CConfirm>() : new DGachaCommonData.CConfirm[len];
        for (int i = 0; i < len; i++ )
        {
            wk.m_Confirm[i] = new DGachaCommonData.CConfirm();
            js2 = js[tmp][i];
            wk.m_Confirm[i].m_sSelect = SelbeDex.CJsonNodeCtr.GetString(js2, "cf_cat_slct");
            // Confirm rates use the same GetPercent read as the category rates, but from the cf_
            // prefixed keys.
            wk.m_Confirm[i].m_pProbability = SelbeDex.CJsonNodeCtr.GetPercent(js2, "cf_cat_prob");
        }
        return wk;
    }

    // インスタンス化
    public static DGachaCommonData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DGachaCommonData wk;
      // An unknown ID leaves wk null, and that null is returned.
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      return wk;
    }

    // インスタンス
    public static DGachaCommon m_Instance = new DGachaCommon();
  }
}
