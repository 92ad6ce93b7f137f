using UnityEngine;

namespace Galvarex.Game
{
    /// <summary>
    /// Wraps one playing cue: its own player, its own voice pool with a time-stretch DSP, and the
    /// handle number callers use to find it.
    /// </summary>
    public class CSoundPlayerHandler
    {
        /// <summary>
        /// Shared by all handlers; each Initialize takes the next value as its voice pool
        /// identifier, so two live pools never share an ID.
        /// </summary>
        static uint m_VoicePoolCounter = 0;  // ボイスプールの連番カウンタ

        public long					            m_Number;						// ハンドリングナンバー
        public string				            m_Name;							// キュー名
        public CriAtomExPlayer		    m_AtomExPlayer;			// プレイヤー
        public CriAtomExPlayback m_AtomExPlayback;		// プレイバック
        public CriAtomExVoicePool m_AtomExVoicePool; // 独立したボイスプール
        public bool					            m_bUpdate;						// 更新フラグ
        public float				            m_Volume;						// 設定音量(再生用に使用する音量)
        public float				            m_NextSpeed;					// 各デバイスの設定Speed。サウンドボリューム毎のSpeedを設定(更新時に反映)
        public bool					            m_bLoop;						// ループするかどうか

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="i_Number">ハンドル番号</param>
        /// <param name="i_Name">名前</param>
        public void Initialize(long i_Number, string i_Name)
        {
            m_AtomExPlayer = new CriAtomExPlayer();
            m_Number = i_Number;
            m_Name = i_Name;
            m_Volume = 1;
            m_NextSpeed = 0;

            // 重複を避けるため連番カウンタをインクリメント
            m_VoicePoolCounter++;

            // 音声の一つ一つに用途により時間ストレッチを付けれるよう、独立したボイスプールを作る
            m_AtomExVoicePool = new CriAtomExStandardVoicePool(3, 6, 96000, true, m_VoicePoolCounter);
            // 各Handlerが持つVoicePoolにDSPを付けます。
            m_AtomExVoicePool.AttachDspTimeStretch();

            // 作ったボイスプールを使うように登録
            m_AtomExPlayer.SetVoicePoolIdentifier(m_VoicePoolCounter);
        }

        /// <summary>
        /// 最終化
        /// </summary>
        public void Final()
        {
            // Final may run more than once; the player stays set, as CSoundPlayer.Destroy disposes
            // it again after Final, and the voice pool's null assignment skips it on a second call.
            if (m_AtomExPlayer != null)
            {
                m_AtomExPlayer.Stop();
                m_AtomExPlayer.Dispose();
            }
            if (m_AtomExVoicePool != null)
            {
                m_AtomExVoicePool.DetachDsp();
                m_AtomExVoicePool.Dispose();
            }
            m_AtomExVoicePool = null;
        }

        /// <summary>
        /// 再生開始
        /// </summary>
        public void Start( )
        {
            // Only the playback from the latest Start is kept, so status checks follow the most
            // recent play of this player.
            m_AtomExPlayback = m_AtomExPlayer.Start();
        }
    }
}
