/*
 * Loads the gacha item settings from a JSON array into an ID-keyed dictionary and looks them up
 * through the static m_Instance. Each record holds a relation string, a category string and a list
 * of item IDs, each with an integer weight. The list is built in DataInit from the nested
 * item_id_table list.
 */
using System.Collections.Generic;
using System;
using SelbeDex.Json;
//========================================
// 
// ガチャ排出アイテム設定マスタ:DGachaCommonItem
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// One record pairs a relation and a category with a list of item IDs, each carrying a weight.
  /// </summary>
  public class DGachaCommonItemData : CMasterDataBase
  {
    /// <summary>relation</summary>
    public string m_sRelation;

    /// <summary>category</summary>
    public string m_sCategory;

    /// <summary>アイテムIdに対する重みリスト</summary>
    public CItem[] m_Item;

    /// <summary>アイテムIdに対する重みリスト</summary>
    public class CItem
    {
      /// <summary>id</summary>
      public string m_sID;

      /// <summary>重み</summary>
      public int m_iWeight;
    }
  }

  //============================================================================================
  public class DGachaCommonItem : CMasterRoot
  {
    private Dictionary<string, DGachaCommonItemData> m_Data = new Dictionary<string, DGachaCommonItemData>();
    
    public override void Initialize( JsonNode i_JsonNode )
    {
      m_Data.Clear();
      int len = i_JsonNode.Count;
      for( int i = 0 ; i < len ; i++ )
      {
        DGachaCommonItemData d = DataInit( i_JsonNode[i] );
        // A repeated or null ID makes Add throw and stops the load at that record.
        m_Data.Add( d.m_sID , d );
      }
    }

    // Init
    private DGachaCommonItemData DataInit(JsonNode i_JsonNode)
    {
        DGachaCommonItemData wk = new DGachaCommonItemData();
        JsonNode js = i_JsonNode;
        JsonNode js2 = null;
        int len = 0;
        string tmp = "";

        wk.LoadBase(js);
        wk.m_sRelation = SelbeDex.CJsonNodeCtr.GetString(js, "relation");
        wk.m_sCategory = SelbeDex.CJsonNodeCtr.GetString(js, "category");

        tmp = "item_id_table";
        len = SelbeDex.CJsonNodeCtr.GetListCount(js , tmp);
        // The item list is never null: an empty list gives the shared zero-length array.
        wk.m_Item = len == 0 ? Array.Empty<DGachaCommonItemData.CItem>() : new DGachaCommonItemData.CItem[len];
        for (int i = 0; i < len; i++ )
        {
            wk.m_Item[i] = new DGachaCommonItemData.CItem();
            // Each list element supplies one item ID and its weight from keys inside that element.
            js2 = js[tmp][i];
            wk.m_Item[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(js2, "item_id");
            // Weights are stored exactly as read, and nothing here normalizes them or checks their
            // sign.
            wk.m_Item[i].m_iWeight = SelbeDex.CJsonNodeCtr.GetInt(js2, "weight");
        }
        return wk;
    }

    // インスタンス化
    public static DGachaCommonItemData GetData( string i_ID )
    {
      if( m_Instance == null ) return null;

      DGachaCommonItemData wk;
      m_Instance.m_Data.TryGetValue( i_ID , out wk );
      // Returns null for an ID that is not in the table.
      return wk;
    }

    // インスタンス
    public static DGachaCommonItem m_Instance = new DGachaCommonItem();
  }
}
