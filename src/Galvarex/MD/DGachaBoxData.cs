/*
 * Declares the data record for a box gacha: display and effect settings, currency and price, and
 * ID arrays for the main rewards and the other rewards. The class only holds fields on top of
 * CMasterDataBase and has no parsing or lookup of its own.
 */
using SelbeDex.Json;
//========================================
// 
// ガチャボックスマスタ:DGachaBox
// 
//========================================
namespace Galvarex.MD
{
  /// <summary>
  /// Several settings that read like switches, such as the event-end timing selection, are stored
  /// as strings rather than bools.
  /// </summary>
  public class DGachaBoxData : CMasterDataBase
  {
    /// <summary>ガチャ名</summary>
    public string m_sName;

    /// <summary>背景画像</summary>
    public string m_sBgImage;

    /// <summary>リセットフラグ</summary>
    public bool m_bResetFlag;

    /// <summary>演出設定グループ設定</summary>
    public string m_sEffectGroup;

    /// <summary>確認キャラ表示</summary>
    public string m_sDispCharacter;
    
    /// <summary>開封演出</summary>
    public string m_sOpenScreen;

    /// <summary>イベント終了タイミングを任意で選択させるかどうか</summary>
    public string m_sEventEndTimingSelection;

    /// <summary>イベント終了タイミングの結果演出</summary>
    public string m_sOpenScreenEventEnd;

    /// <summary>演出/ボックスガチャ</summary>
    public string m_sPlayGacha;

    public string m_sMainRewardGet;

    /// <summary>通貨セット設定</summary>
    public string m_sCCySet;

    /// <summary>通貨ID</summary>
    public string m_sCCyID;

    /// <summary>価格</summary>
    public int m_iPrice;

    /// <summary>メイン報酬データテーブル</summary>
    public string[] m_sMainRewardsSelect;

    /// <summary>報酬データテーブル</summary>
    public string[] m_sRewardsSelect;
  }
}
