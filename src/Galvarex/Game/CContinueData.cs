using System;
using System.Collections.Generic;
using SelbeDex.Json;

#region サーバーへデータ送信するための情報クラス
namespace Galvarex.Game
{
	/// <summary>
	/// 中断データ情報
	/// </summary>
	public class CContinueData
	{
		/// <summary>
		/// レスポンスで撮ってきたクエストのレスポンス
		/// </summary>
		public string m_ResponseQuestStart = "";

		/// <summary>
		/// 中断ヘッダー情報
		/// </summary>
		public class Header
		{
			/// <summary> バージョン </summary>
			public string	m_AppVersion;
			/// <summary> 中断地点 </summary>
			public ContinuePosition m_Position;
		}

		/// <summary>
		/// 中断地点
		/// </summary>
		public enum ContinuePosition
		{
			/// <summary>
			/// None means no resume data exists. It is 0, so it is also the enum's default value.
			/// </summary>
			None			= 0,	// 中断データなし
			BtlStartAdv		= 1,	// バトルスタート時のアドベンチャー
			BtlEndAdv       = 2,	// バトルリザルト時のアドベンチャー
			/// <summary>
			/// Explicit numbers keep each position's value fixed if entries are reordered or added.
			/// </summary>
			Battle			= 3,	// バトル画面
		}

		/// <summary>中断ヘッダー </summary>
		public Header	m_Header;		
		/// <summary>中断・バトルシステム情報 </summary>
		public System.Collections.Generic.Dictionary<string, System.Object> m_GameWorkBattleData;
		/// <summary>中断・アドベンチャー</summary>
		public System.Collections.Generic.Dictionary<string, System.Object> m_AdvData;
		/// <summary>中断・バトル</summary>
		public System.Collections.Generic.Dictionary<string, System.Object> m_BattleData;
		/// <summary>条件クリア時の専用文章表示に使用するフラグ </summary>
		public bool m_bConditionCharacter;
		/// <summary>クエスト開始時のサーバー通信が終了しているか </summary>
		public bool m_bQuestSure;
		/// <summary>中断保存情報 </summary>
		public JsonNode	m_ContinueData;
	}
}
#endregion
