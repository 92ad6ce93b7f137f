/*
 * Holds the game's option settings: sound volumes, graphics toggles, text and auto-advance speeds,
 * fragment lock rules, push notification flags and battle confirmations, most of them paired with
 * a default constant. Initialize copies the defaults into the live fields, and Default does that
 * and then passes the three volumes to CSound. CreateSystemParams and CreatePushParams turn the
 * lock and notification settings into string-keyed dictionaries. SetResponse reads those same keys
 * back from a JsonNode and then calls CGameWork.SaveOptionData(false).
 */
using System.Collections.Generic;
using SelbeDex.Json;

/// <summary>
/// ゲーム内オプション情報クラス
/// </summary>
namespace Galvarex.Game
{
	public class CGameOption
	{
		//以下定数定義
		//ボリューム関連
		public const float	m_DefaultBgmVolume			= 0.5f;		/**< BGMのデフォルトボリューム */
		/// <summary>
		/// Field initializers give zero volumes and false flags, which differ from the default
		/// constants, so a new instance holds the intended defaults only after Initialize or
		/// Default runs.
		/// </summary>
		public float		m_BgmVolume					= 0.0f;		/**< BGMのボリューム */
		public const float	m_DefaultSeVolume			= 0.5f;		/**< SEのデフォルトボリューム */
		public float		m_SeVolume					= 0.0f;		/**< SEのボリューム */
		public const float	m_DefaultVoiceVolume		= 0.5f;		/**< Voiceのデフォルトボリューム */
		public float		m_VoiceVolume				= 0.0f;		/**< Voiceのボリューム */

		//グラフィック設定
		public const bool   m_bDefaultGraphicRebuild	= true;		/**< リビルド設定のデフォルト */
		public bool         m_bGraphicRebuild           = false;	/**< リビルド設定 */
		public const bool   m_bDefaultGraphicBtlBgAnime	= true;		/**< 立ち絵表示のデフォルト(表示する) */
		public bool         m_bGraphicBtlBgAnime        = false;	/**< 立ち絵表示(表示しない) */
		public const bool   m_DefaultGraphicCharaRand	= true;		/**< 立ち絵选取のデフォルト(表示する) */
		public bool         m_bGraphicCharaRand         = false;	/**< 立ち絵选取(表示しない) */
		public const string m_DefaultGraphicCharacterPossID ="";	/**< 表示衣装of役柄IDのデフォルト */
		public string		m_GraphicCharacterPossID;			    /**< 表示衣装of役柄ID  */

		//テキスト送り速度
		public const int	m_DefaultTextSpeed			= 5;		/**< テキスト送りのデフォルト */
		public int			m_TextSpeed;								/**< テキスト送り速度 */

		//オート文字送り速度
		public const int	m_DefaultAutoSpeed			= 5;		/**< オート送りのデフォルト*/
		public int			m_AutoSpeed;								/**< オート送り速度*/

		//オート待ち時間速度
		public const int	m_DefaultAutoWait 			= 5;		/**< オート待ち時間のデフォルト */
		public int			m_AutoWait;									/**< オート待ち時間 */

		//覚醒許可機能
		public const EFragLock m_DefaultFragmentAutoLock		= EFragLock.Rarity5;	/**< デフォルトの自動ロック許可設定 */
		public EFragLock	m_FragmentAutoLock;											/**< 現在のロック許可設定 */
		public const bool	m_bDefaultFirstFragmentLock			= false;				/**< デフォルトの新規覚醒ロック設定 */
		public bool			m_bFirstFragmentLock				= false;				/**< 新規自動ロック設定(Default off 自動ロックしない) */

		//PUSH通知設定(有効・無効で設定しているものはDefault trueにしている（通知することがDefaultの挙動）)
		public const bool   m_bDefaultNotifApRecover	= true;		/**< ＡＰ回復通知のデフォルト(通知する) */
		public bool			m_bNotifApRecover;						/**< ＡＰ回復通知 */
		public const bool   m_bDefaultNotifExpendition	= true;		/**< 探索及び編成完了通知のデフォルト(通知する) */
		public bool			m_bNotifExpendition;					/**< 探索及び編成完了通知 */
		public const bool   m_bDefaultNotifAdmini		= true;		/**< 運営からのお知らせ通知のデフォルト(通知する) */
		public bool			m_bNotifAdmini;							/**< 運営からのお知らせ通知 */
		public const bool   m_bDefaultNotifLateNight	= true;		/**< の深夜受取のデフォルト(通知する) */
		public bool 		m_bNotifLateNight;						/**< の深夜受取 */

		//その他のオプション
		public bool	m_bSkillChoiceConfirm;		/**< スキル選択時の確認有効/無効 */
		public bool m_bBattleSpeedUp;			/**< バトル演出スキップ設定 */
		public bool m_bAllAttackConfirm;		/**< 全体攻撃時の確認有効/無効 */
		public bool	m_bSkillShortcut;			/**< スキルの複数選択モード */

		/// <summary>
		/// 覚醒解放設定
		/// </summary>
		public enum EFragLock
		{
			None,		/** ロックしない */
			Rarity5,	/** 星５までロックする */
			Rarity4_5,	/** ★４～５までロックする */
		}

		/// <summary>
		/// テキスト送り速度から発色間隔を秒数で取得
		/// <param name="i_SpeedLv"> テキスト送り速度[0〜10]（10で常に最大表示） </param>
		/// </summary>
		public static float GetTextSpeedTime( int i_SpeedLv )
		{
			// Level 10 returns 0 seconds, so no interval is applied at that level.
			if ( i_SpeedLv == 10 ) { return 0.0f; }
			// The interval shrinks by a tenth of the base per level around level 5. Level 5 gives
			// 1.0/30 ≈ 0.033 s, level 0 gives 1.5/30 = 0.05 s and level 9 gives 0.6/30 = 0.02 s.
			return ( 1.0f - 0.1f * ( (float)i_SpeedLv - 5.0f ) ) / 30.0f;
		}

		/// <summary>
		/// オート送り速度から自動クリック間隔を秒数で取得
		/// <param name="i_SpeedLv"> オート送り速度[0〜10] </param>
		/// </summary>
		public static float GetAutoWaitTime( int i_SpeedLv )	{ return ( 0.1f + ( 10 - i_SpeedLv ) * 2.0f ); }

		/// <summary>
		/// インスタンス化時にメンバ変数の初期化
		/// </summary>
		public void Initialize()
		{
			//ボリューム
			m_BgmVolume		= m_DefaultBgmVolume;
			m_SeVolume		= m_DefaultSeVolume;
			m_VoiceVolume	= m_DefaultVoiceVolume;
			
			//テキスト送り速度
			m_TextSpeed		= m_DefaultTextSpeed;
			
			//オート送り速度/オート待ち時間
			m_AutoSpeed		= m_DefaultAutoSpeed;
			m_AutoWait		= m_DefaultAutoWait;

			//グラフィック設定
			m_bGraphicRebuild			= m_bDefaultGraphicRebuild;
			m_bGraphicBtlBgAnime		= m_bDefaultGraphicBtlBgAnime;
			m_bGraphicCharaRand			= m_DefaultGraphicCharaRand;
			// The default costume ID is an empty string.
			m_GraphicCharacterPossID	= m_DefaultGraphicCharacterPossID;

			//覚醒解放
			m_FragmentAutoLock				= m_DefaultFragmentAutoLock;
			m_bFirstFragmentLock			= m_bDefaultFirstFragmentLock;

			//通知設定
			m_bNotifApRecover				= m_bDefaultNotifApRecover;
			m_bNotifExpendition				= m_bDefaultNotifExpendition;
			m_bNotifAdmini					= m_bDefaultNotifAdmini;
			m_bNotifLateNight				= m_bDefaultNotifLateNight;

			//その他
			m_bSkillChoiceConfirm = false;
			m_bBattleSpeedUp	  = false;
			m_bAllAttackConfirm	  = false;
			m_bSkillShortcut	  = false;
		}
		
		/// <summary>
		/// デフォルト設定の適用
		/// </summary>
		public void Default()
		{
			// Initialize runs first so that the volumes sent to CSound below are the defaults.
			// Every other setting is reset as well, not only the sound.
			Initialize();

			// Only the three volumes are pushed to CSound. The graphics, speed, lock and
			// notification settings are just stored in the fields.
			CSound.SetOptionVolumeBGM( m_BgmVolume );
			CSound.SetOptionVolumeSE( m_SeVolume );
			CSound.SetOptionVolumeVoice( m_VoiceVolume );
		}

		/*************************************************************************/
		// Access Api
		/*************************************************************************/
		/** サーバー送信用システム設定 */
		public Dictionary<string, object> CreateSystemParams()
		{
			Dictionary<string, object> _Params = new Dictionary<string, object>();
			// Each enum value maps to a string that SetResponse parses back, so a string changed
			// on one side must also change on the other. A value outside the three cases leaves
			// "frag_auto_lock" out of the dictionary.
			switch (m_FragmentAutoLock)
			{
				case EFragLock.None:	_Params["frag_auto_lock"] = "no_lock";	break;
				case EFragLock.Rarity5:	_Params["frag_auto_lock"] = "only_five";break;
				case EFragLock.Rarity4_5:_Params["frag_auto_lock"] = "four_five";break;
			}

			// The flag is stored as a boxed bool rather than a string.
			_Params["new_frag_lock"]	= m_bFirstFragmentLock;

			return _Params;
		}

		/** サーバー送信用PUSH設定 */
		public Dictionary<string, object> CreatePushParams()
		{
			// These four keys are the same ones SetResponse reads under "push", so the two methods
			// must stay in step.
			var Params = new Dictionary<string, object>()
			{
				{"ap_all_recover", m_bNotifApRecover},
				{"search_complete", m_bNotifExpendition},
				{"official_info", m_bNotifAdmini},
				{"midnight_receive", m_bNotifLateNight},
			};

			return Params;
		}

		/** サーバーよりの設定反映 */
		public void SetResponse(JsonNode json)
		{
			// Each key is applied only when KeyIsValid reports it, so a partial response updates
			// just the keys it carries and leaves the other fields as they were.
			if (json.KeyIsValid("favourite_charactor"))	{ m_GraphicCharacterPossID = json["favourite_charactor"].GetString(); }

			if (json.KeyIsValid("system"))
			{
				var Json = json["system"];
				if (Json.KeyIsValid("frag_auto_lock"))
				{
					// An unrecognised string matches no case and keeps the current lock setting.
					switch (Json["frag_auto_lock"].GetString())
					{
						case "no_lock":		m_FragmentAutoLock = EFragLock.None;break;
						case "only_five":	m_FragmentAutoLock = EFragLock.Rarity5;break;
						case "four_five":	m_FragmentAutoLock = EFragLock.Rarity4_5;break;
					}
				}

				if (Json.KeyIsValid("new_frag_lock"))	{ m_bFirstFragmentLock = Json["new_frag_lock"].GetBool(); }
			}
			if (json.KeyIsValid("push"))
			{
				var Json = json["push"];

				if (Json.KeyIsValid("ap_all_recover"))	{ m_bNotifApRecover= Json["ap_all_recover"].GetBool(); }
				if (Json.KeyIsValid("search_complete"))	{ m_bNotifExpendition = Json["search_complete"].GetBool(); }
				if (Json.KeyIsValid("official_info"))		{ m_bNotifAdmini = Json["official_info"].GetBool(); }
				if (Json.KeyIsValid("midnight_receive"))	{ m_bNotifLateNight = Json["midnight_receive"].GetBool(); }
			}

			// The save runs after parsing even when the response held none of the keys.
			CGameWork.SaveOptionData(false);
		}
	}
}
