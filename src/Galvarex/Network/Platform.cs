namespace Galvarex.Network
{
  /// <summary>
  /// プラットフォーム関連のユーティリティメソッドをを提供します.
  /// </summary>
  public static class Platform
  {
    /// <summary>
    /// TORVATRA GAME PlayerにおけるDMMGames Storeかどうかを返します.
    /// </summary>
    public static bool IsTORVATRAGamePlayer() => true;
  }
}
