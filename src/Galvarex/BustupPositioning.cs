/*
 * Turns per-character offset settings into normalized pivots and uses them to place bust-up
 * illustrations. The offsets come from the character setting row chosen by setting_index and are
 * scaled by 1/3200 around the centre value 0.5, with the X sign flipped. The SpriteRenderer path
 * builds the pivot into the created sprite. The UGUI paths create a centred sprite and set the
 * pivot on the image's RectTransform instead. Heroine offsets always resolve to the centre.
 */
using Galvarex.Game;
using static Galvarex.Game.CCharacters;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex;
using static SelbeDex.UtDefine;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex {
  public class BustupPositioning
  {
	// 値の調整のための固定値
	private const float _InvertOffsetX = (-1) * ( 0.5f / 1600.0f );
	/// <summary>
	/// Both constants scale by 1/3200, and X is negated, so a positive m_OffsetX moves the pivot
	/// left of centre.
	/// </summary>
	private const float _InvertOffsetY = ( 0.5f / 1600.0f );

	/// <summary>
	/// オフセット値を返却
	/// </summary>
	public static UnityEngine.Vector2 GetOffset( Galvarex.Game.CCharacters.CParameter character )
	{
	  // A zero m_Heroine selects the character tables and any other value selects the heroine
	  // tables; setting index 0 is always used.
	  if( character.m_Heroine == 0 )
	  {
		return GetOffsetCharacter( character.m_strID, 0 );
	  }
	  else
	  {
		return GetOffsetHeroine( character.m_strID, 0 );
	  }
	}

	/// <summary>
	/// オフセット値を返却
	/// キャラ
	/// </summary>
	public static UnityEngine.Vector2 GetOffsetCharacter( string character_id, int setting_index )
	{
	  // キャラクター設定データ取得
	  DCharacterSettingData character_setting_data = DCharacterSetting.GetData( DCharacter.GetData( character_id ).m_sCharaSetID[setting_index] );

	  float offset_x = character_setting_data.m_OffsetX;
	  float offset_y = character_setting_data.m_OffsetY;

	  // For example, m_OffsetX 320 and m_OffsetY 160 give (0.5 - 0.1, 0.5 + 0.05) = (0.4, 0.55),
	  // and zero offsets give the centre.
	  return new Vector2( ( offset_x * _InvertOffsetX ) + 0.5f, ( offset_y * _InvertOffsetY ) + 0.5f );
	}

	/// <summary>
	/// オフセット値を返却
	/// ヒロイン
	/// </summary>
	public static UnityEngine.Vector2 GetOffsetHeroine( string heroine_id, int setting_index )
	{
	  // ヒロイン設定データ取得
	  DHeroineSettingData heroine_setting_data = DHeroineSetting.GetData( DHeroine.GetData( heroine_id ).m_sHeroineSetID[setting_index] );

	  float offset_x = 0;
	  float offset_y = 0;

	  // Both offsets are fixed at 0, so this always returns (0.5, 0.5) whatever heroine_id and
	  // setting_index are, although the lookup above still runs.
	  return new Vector2( ( offset_x * _InvertOffsetX ) + 0.5f, ( offset_y * _InvertOffsetY ) + 0.5f );
	}

	/// <summary>
	/// 画像を取得して返却する
	/// SpriteRendererへ画像を適用する場合に使用する。
	/// </summary>
	public static UnityEngine.Sprite LoadSpriteCreateForSpriteRenderer( string character_id, int setting_index )
	{
	  // オフセット値を取得
	  var offset = GetOffsetCharacter( character_id, setting_index );

	  // キャラクター設定データ取得
	  DCharacterSettingData character_setting_data = DCharacterSetting.GetData( DCharacter.GetData( character_id ).m_sCharaSetID[setting_index] );

	  // The illustration file is chosen with fixed arguments, so setting_index changes only the
	  // pivot and not which image loads.
	  return CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.All, character_id, 0, 0 ), EAssetBundleType.Character_Icon, offset.x, offset.y, 100 );
	}

	/// <summary>
	/// 画像を設定して表示する
	/// UGUIで使用するImageに表示する場合に使用する。
	/// </summary>
	public static void LoadSpriteCreateForUGUI( ref Image image, string character_id, int setting_index )
	{
	  // オフセット値を取得
	  var offset = GetOffsetCharacter( character_id, setting_index );

	  // キャラクター設定データ取得
	  DCharacterSettingData character_setting_data = DCharacterSetting.GetData( DCharacter.GetData( character_id ).m_sCharaSetID[setting_index] );

	  // The sprite itself stays centred; the next line applies the offset by moving the
	  // RectTransform pivot.
	  image.sprite = CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.All, character_id, 0, 0 ), EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1 );
	  ( image.transform as RectTransform ).pivot = offset;
	}

	/// <summary>
	/// 画像を設定して表示する
	/// UGUIで使用するUICommonImageに表示する場合に使用する。
	/// </summary>
	public static void LoadSpriteCreateForUGUI( ref UICommonImage image, string character_id, int setting_index )
	{
	  // オフセット値を取得
	  var offset = GetOffsetCharacter( character_id, setting_index );

	  // キャラクター設定データ取得
	  DCharacterSettingData character_setting_data = DCharacterSetting.GetData( DCharacter.GetData( character_id ).m_sCharaSetID[setting_index] );

	  image.sprite = CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.All, character_id, 0, 0 ), EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1 );
	  ( image.transform as RectTransform ).pivot = offset;
	}
  }
} // end of namespace
