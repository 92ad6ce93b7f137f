/*
 * Manages all game audio through one scene MonoBehaviour, whose static wrappers forward to the
 * instance stored in Awake. It keeps four lists of CSoundPlayer objects: music, streamed effects,
 * memory-loaded effects and voice, each player wrapping one loaded cue sheet. Loaders look for the
 * .acb/.awb pair under "Sound/" in the locations that CFile's load priority selects. Before adding
 * a player they evict the oldest non-fixed sheet once the combined music, streamed effect and
 * voice players reach 24. Playback calls find the owning player by cue name, by playback handle,
 * by music channel slot or by voice sheet handle. Master and option volumes are static, clamped to
 * 0..1 and pushed to every player of their kind, and channel-based music calls do nothing until
 * Inialize sets the channel count.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using SelbeDex;

namespace Galvarex.Game
{
    public class CSound : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake. Static wrappers written with ?. do nothing while it is null, and an Awake
        /// on a second instance replaces it, so every wrapper then talks to the newer component.
        /// </summary>
        static CSound m_Instance = null;

        /// <summary>
        /// Threshold used by _CheckSePlayLimit. When the streamed SE players together report 3 or
        /// more play handles, one of those handles is stopped before a new streamed SE starts.
        /// Memory SE players are not counted.
        /// </summary>
        const int StreamSePlayLimit = 3;

        /// <summary>
        /// Cap on the combined number of music, streamed SE and voice players, checked by
        /// _CheckAwbBind before each streamed load. Memory SE players are not counted. Example:
        /// with 24 such players loaded, the next LoadBgm first evicts the non-fixed player with the
        /// smallest load index, so the count goes 24, 23, then 24 again.
        /// </summary>
        const int AwbFileBindMax = 24;

        //============================================================
        // 音量関係
        //============================================================
        static float m_MasterVolumeBgm;
        /// <summary>
        /// Master volumes are static, so they outlive any one component. _Initialize overwrites
        /// them with its arguments, and the setters clamp them to 0..1 before pushing them to the
        /// matching players.
        /// </summary>
        static float m_MasterVolumeSe;
        static float m_MasterVolumeVoice;

        static float m_OptionVolumeBgm;   // プレイヤーの設定で変える
        /// <summary>
        /// Option volumes are reset to 1 by _Initialize. Like the master values, they are passed to
        /// each new CSoundPlayer constructor, so sheets loaded later start with the current setting
        /// rather than a default.
        /// </summary>
        static float m_OptionVolumeSe;
        static float m_OptionVolumeVoice;
        //============================================================
        // 制御用変数
        //============================================================
        int m_BgmChMax;
        /// <summary>
        /// One slot per music channel, holding the playback handle last started on that channel.
        /// Channel methods find the owning music player through this handle. It is null before
        /// _Initialize, but m_BgmChMax is then 0, so the i_Ch &gt;= m_BgmChMax check returns early
        /// for any non-negative channel.
        /// </summary>
        long[] m_BgmHandle;
        /// <summary>
        /// Next voice cue sheet handle. _Initialize sets it to 1, and each new voice load takes the
        /// current value and then increments it. Distinct sheets therefore get 1, 2, 3 and so on,
        /// while reloading an already loaded sheet keeps its first handle.
        /// </summary>
        int m_VoicePackHandelCounter = 0;
        //============================================================
        // プレイヤー
        //============================================================
        List<CSoundPlayer> m_BgmPlayer = new List<CSoundPlayer>();
        /// <summary>
        /// m_SePlayer holds streamed sheets that need both .acb and .awb; it is counted by
        /// _CheckAwbBind and by the SE play limit. m_SeMemPlayer holds .acb-only sheets from
        /// LoadSeMemory, and cue-name and handle lookups search it before the streamed list.
        /// </summary>
        List<CSoundPlayer> m_SePlayer = new List<CSoundPlayer>();
        List<CSoundPlayer> m_SeMemPlayer = new List<CSoundPlayer>();
        /// <summary>
        /// Voice players are matched by m_Paramater, the sheet handle given at load. Each carries a
        /// load count, so repeated LoadVoice calls for one path share a single player.
        /// </summary>
        List<CSoundPlayer> m_VoicePlayer = new List<CSoundPlayer>();

        /// <summary>
        /// Only one music fade runs at a time. Starting a new fade stops the coroutine stored here,
        /// even when that coroutine was fading a different channel.
        /// </summary>
        System.Collections.IEnumerator BGMcoroutine = null;
        /// <summary>
        /// Holds only the most recently started SE fade coroutine; the SE path overwrites it
        /// without stopping the earlier one.
        /// </summary>
        System.Collections.IEnumerator SEcoroutine = null;

        //============================================================
        // 共通
        //============================================================
        void Awake()
        {
            // Registers this component as the target of every static wrapper. It does not set up
            // channels, handles or volumes; those wait for Inialize.
            m_Instance = this;
        }

        //------------------------------------------------------------
        /*
         更新
		*/
        void Update()
        {
            //---------------------------------------
            // 全体更新
            //---------------------------------------
            if ( m_BgmPlayer != null )
            {
                // Ticks every player once per frame: music first, then streamed SE, memory SE and
                // voice. Only the music list is checked for null entries.
                foreach ( var player in m_BgmPlayer )
                {
                    if ( player != null )
                    {
                        player.Update();
                    }
                }
            }
            foreach ( var player in m_SePlayer )
            {
                player.Update();
            }
            foreach ( var player in m_SeMemPlayer )
            {
                player.Update();
            }
            foreach ( var player in m_VoicePlayer )
            {
                player.Update();
            }
        }

        //============================================================
        // 全体
        //============================================================
        //------------------------------------------------------------
        /*
		 初期化
		*/
        public static void Inialize( int i_BgmCh, float i_MasterVolBgm = 1.0f, float i_MasterVolSe = 1.0f, float i_MasterVolVoice = 1.0f )
        {
            // Forwards to _Initialize. With no instance yet the call is dropped, and the static
            // volumes keep whatever values they had before.
            m_Instance?._Initialize( i_BgmCh, i_MasterVolBgm, i_MasterVolSe, i_MasterVolVoice );
        }
        void _Initialize( int i_BgmCh, float i_MasterVolBgm, float i_MasterVolSe, float i_MasterVolVoice )
        {
            m_BgmChMax = i_BgmCh;
            // Replaces the channel slots with a fresh zero-filled array, so handles from an
            // earlier initialisation are discarded. Players already loaded stay in their lists,
            // and channels numbered i_BgmCh or higher are rejected by every channel method.
            m_BgmHandle = new long[i_BgmCh];
            m_MasterVolumeBgm = i_MasterVolBgm;
            m_MasterVolumeSe = i_MasterVolSe;
            m_MasterVolumeVoice = i_MasterVolVoice;
            m_OptionVolumeBgm = 1;
            m_OptionVolumeSe = 1;
            m_OptionVolumeVoice = 1;

            // Restarts voice sheet numbering at 1 without unloading existing voice players, whose
            // stored handles stay as they were.
            m_VoicePackHandelCounter = 1;
            // Drops the references to running fade coroutines without stopping them.
            BGMcoroutine = null;
            SEcoroutine = null;
        }

        //------------------------------------------------------------
        /*
         プレイヤー破棄
		*/
        void _PlayerDestroy( ref CSoundPlayer i_Player )
        {
            // Destroys the player and then nulls only the caller's local variable passed by ref.
            // The list entry itself is removed separately by the caller with RemoveAt.
            if ( i_Player != null )
            {
                i_Player.Destroy();
                i_Player = null;
            }
        }

        //------------------------------------------------------------
        /*
		 全ソース停止
		*/
        public static void AllStop()
        {
            m_Instance?._AllStop();
        }
        /// <summary>
        /// Stops music on every configured channel with no fade, then every SE in both SE lists,
        /// then every voice player.
        /// </summary>
        public void _AllStop()
        {
            AllStopBGM();
            AllStopSE();
            AllStopVoice();
        }
        //------------------------------------------------------------
        /*
		 全音源のアンロード
		*/
        public static void AllUnload( bool i_bFixedClose )
        {
            m_Instance?._AllUnload( i_bFixedClose );
        }
        /// <summary>
        /// With i_bFixedClose true, sheets loaded with i_bFixed are unloaded as well; with false
        /// they stay loaded. Categories are processed in order: music, SE (streamed then memory),
        /// then voice.
        /// </summary>
        public void _AllUnload( bool i_bFixedClose )
        {
            _BgmUnloadAll( i_bFixedClose );
            _SeUnloadAll( i_bFixedClose );
            _VoiceUnloadAll( i_bFixedClose );
        }

        //------------------------------------------------------------
        /*
		 awb上限チェック
		*/
        public static void CheckAwbBind()
        {
            m_Instance?._CheckAwbBind();
        }
        public void _CheckAwbBind()
        {
            // Runs before each streamed load. Once the three counted lists hold 24 or more
            // players, it picks the non-fixed player with the smallest GetCueSheetLoadIndex across
            // music, SE and voice. The comparison is strict, so on a tie the first one found in
            // that list order wins. If every player is fixed, nothing is evicted and the load
            // still adds a player past the cap.
            if ( m_BgmPlayer.Count + m_SePlayer.Count + m_VoicePlayer.Count >= AwbFileBindMax )
            {
                CSoundPlayer target = null;
                // Any non-fixed player whose index is below this starting value becomes the first
                // candidate, and later players replace it only with a strictly smaller index.
                long min = 99999999999;

                foreach ( var player in m_BgmPlayer )
                {
                    if ( !player.IsFixed() && player.GetCueSheetLoadIndex() < min )
                    {
                        min = player.GetCueSheetLoadIndex();
                        target = player;
                    }
                }
                foreach ( var player in m_SePlayer )
                {
                    if ( !player.IsFixed() && player.GetCueSheetLoadIndex() < min )
                    {
                        min = player.GetCueSheetLoadIndex();
                        target = player;
                    }
                }
                foreach ( var player in m_VoicePlayer )
                {
                    if ( !player.IsFixed() && player.GetCueSheetLoadIndex() < min )
                    {
                        min = player.GetCueSheetLoadIndex();
                        target = player;
                    }
                }

                if ( target != null )
                {
                    string cueName = target.m_CueSheetBaseName; // 基本名で登録してあるものを削除する
                    // The base name goes through all three public unload calls. Each one prefixes
                    // "Sound/" and matches against m_CueSheetName, so every list holding a sheet
                    // of that path loses its first match and the others find nothing. A voice
                    // sheet is only decremented here and stays loaded while its load count is
                    // still above zero.
                    BgmUnload( cueName );
                    SeUnload( cueName );
                    VoiceUnload( cueName );
                }
            }
        }

        //============================================================
        // BGM
        //============================================================

        //------------------------------------------------------------
        /*
         BGMのキューシートを読みこむ
		*/
        public static string GetBgmPath( string i_CueSheetName )
        {
            // Example: "abc" becomes "Sound/abc". The .acb and .awb extensions are added by the
            // loaders and existence checks, not here.
            return "Sound/" + i_CueSheetName;    // 相対パス
        }
        public static bool LoadBgm( string i_CueSheetName, bool i_bFixed = false )
        {
            // Returns false with no instance. Otherwise it returns true only when both files were
            // found in one location and a player was added to the music list.
            if ( m_Instance == null ) return false;
            return m_Instance._LoadBgm( GetBgmPath( i_CueSheetName ), i_bFixed );
        }
        /// <summary>
        /// i_CueSheetName already carries the "Sound/" prefix here. Location order depends on
        /// priority: Build checks StreamingAssets only, Download tries Persisten and then
        /// StreamingAssets, and any other priority tries StreamingAssets and then Persisten. Both
        /// files must be found in the same location for a hit.
        /// </summary>
        bool _LoadBgm( string i_CueSheetName, bool i_bFixed )
        {
            string acbFile = i_CueSheetName + ".acb";
            string awbFile = i_CueSheetName + ".awb";
            bool isExist = false;

            CFile.LoadPriority priority = CFile.GetLoadPriority();

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                              && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
            }
            else if ( priority == CFile.LoadPriority.Download )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                              && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                {
                    // Only Persisten hits are turned into full paths through GetFilePath.
                    // StreamingAssets hits keep their relative names, so CSoundPlayer.Load
                    // receives either form depending on where the files were found.
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                                   && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
            }
            else
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                              && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                                   && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                {
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                    isExist = true;
                }
            }
            if ( isExist == true )
            {
                // Eviction happens before the new player is added, so the new sheet can never be
                // the one chosen. The path is not checked for an existing player, so a second call
                // for the same path adds a second player.
                _CheckAwbBind();
                CSoundPlayer p = new CSoundPlayer( m_MasterVolumeBgm, m_OptionVolumeBgm );
                // The relative prefixed path is stored as the sheet name that _BgmUnload and
                // _IsBgmLoad match, while the acb and awb arguments may be full persistent paths.
                // The parameter is 0 because music sheets are looked up by name, not by sheet
                // handle.
                p.Load( i_CueSheetName, acbFile, awbFile, 0, i_bFixed );
                m_BgmPlayer.Add( p );
            }
            else
            {
                return false;
            }

            return true;
        }

        //------------------------------------------------------------
        /*
		 BGM情報のアンロード
		*/
        public static void BgmUnload( string i_CueSheetName )
        {
            m_Instance?._BgmUnload( GetBgmPath( i_CueSheetName ) );
        }
        /// <summary>
        /// Removes only the first player whose sheet name matches, so a path loaded twice needs two
        /// calls. When no player matches, idx stays -1 and nothing changes.
        /// </summary>
        void _BgmUnload( string i_CueSheetName )
        {
            int idx = -1;
            for ( int i = 0; i < m_BgmPlayer.Count; i++ )
            {
                if ( m_BgmPlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    CSoundPlayer p = m_BgmPlayer[i];
                    _PlayerDestroy( ref p );
                    idx = i;
                    break;
                }
            }
            if ( idx != -1 )
            {
                m_BgmPlayer.RemoveAt( idx );
            }
        }

        //------------------------------------------------------------
        /*
		 BGM情報のすべてアンロード
		*/
        public static void BgmUnloadAll( bool i_bFixedClose )
        {
            m_Instance?._BgmUnloadAll( i_bFixedClose );
        }
        void _BgmUnloadAll( bool i_bFixedClose )
        {
            // Restarts the scan from index 0 after every removal, because RemoveAt shifts later
            // entries. The loop ends on a pass that finds nothing to remove. Example with [fixed
            // A, B, C] and false: pass 1 removes B, pass 2 removes C, and pass 3 sees only A and
            // stops.
            bool bFin;
            do
            {
                bFin = false;
                for ( int i = 0; i < m_BgmPlayer.Count; i++ )
                {
                    CSoundPlayer p = m_BgmPlayer[i];
                    if ( i_bFixedClose || !p.IsFixed() )
                    {
                        _BgmUnload( p.m_CueSheetName );
                        bFin = true;
                        break;
                    }
                }
            } while ( bFin == true );
        }

        //------------------------------------------------------------
        /*
		 BGM情報ロード中チェック
		*/
        public static bool IsBgmLoad( string i_CueSheetName )
        {
            // Matches the prefixed path against each music player's sheet name; the files on disk
            // are not consulted.
            return m_Instance._IsBgmLoad( GetBgmPath( i_CueSheetName ) );
        }
        bool _IsBgmLoad( string i_CueSheetName )
        {
            for ( int i = 0; i < m_BgmPlayer.Count; i++ )
            {
                if ( m_BgmPlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    return true;
                }
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		BGM 音源ファイルが存在するかチェック
		*/
        public static bool IsFileExistBGM( string i_CueSheetName )
        {
            return m_Instance._IsFileExistBGM( GetBgmPath( i_CueSheetName ) );
        }
        /// <summary>
        /// Build priority needs both files in StreamingAssets. Other priorities accept each file
        /// from either location, checked independently of each other. Nothing is loaded or evicted,
        /// so this can be called freely before LoadBgm.
        /// </summary>
        bool _IsFileExistBGM( string i_CueSheetName ) {
            CFile.LoadPriority priority = CFile.GetLoadPriority();
            string acbFile = i_CueSheetName + ".acb";
            string awbFile = i_CueSheetName + ".awb";

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                      && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    return true;
                }
            }
            else
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                      || CFile.IsExist( CFile.EAccessType.Persisten, acbFile ) )
                {
                    if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile )
                          || CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //------------------------------------------------------------
        /*
         BGMが存在するかどうかチェック
		*/
        public static bool ExistBGM( int i_BgmNo )
        {
            // Numbered cues use at least six zero-padded digits: 12 becomes "BGM_000012", while
            // 1234567 stays "BGM_1234567".
            return m_Instance._ExistBGM( string.Format( "BGM_{0:000000}", i_BgmNo ) );
        }
        public static bool ExistBGM( string i_CueName )
        {
            return m_Instance._ExistBGM( i_CueName );
        }
        /// <summary>
        /// True when any loaded music player contains the cue, regardless of channel and of whether
        /// it is playing.
        /// </summary>
        bool _ExistBGM( string i_CueName )
        {
            foreach ( var player in m_BgmPlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return true;
                }
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		 BGM再生
		*/
        public static void PlayBGM( int i_Ch, int i_BgmNo, int i_FadeInTime = 0, bool i_bLoop = true, bool i_bOverWrite = false )
        {
            m_Instance?._PlayBGM( i_Ch, string.Format( "BGM_{0:000000}", i_BgmNo ), i_FadeInTime, i_bLoop, i_bOverWrite );
        }
        public static void PlayBGM( int i_Ch, string i_CueName, int i_FadeInTime = 0, bool i_bLoop = true, bool i_bOverWrite = false )
        {
            m_Instance?._PlayBGM( i_Ch, i_CueName, i_FadeInTime, i_bLoop, i_bOverWrite );
        }
        void _PlayBGM( int i_Ch, string i_CueName, int i_FadeInTime, bool i_bLoop, bool i_bOverWrite )
        {
            // Channels at or beyond the count given to Inialize are ignored, so PlayBGM(2, ...)
            // after Inialize(2) does nothing.
            if ( i_Ch >= m_BgmChMax ) return;
            // The owner is found with the cue name as passed, before the download-path rewrite
            // below. The first music player in load order that contains the cue wins; if none
            // does, the channel is left untouched and keeps playing.
            var player = _SearchPlayerBGM( i_CueName );
            if ( player is null ) return;

            // A restart is skipped only when IsPlaying reports the channel's current handle and
            // that handle's cue equals the requested name with overwrite off. Otherwise the
            // channel is stopped and the cue starts again, even when the cue is the same.
            if ( player.IsPlaying( m_BgmHandle[i_Ch] ) && player.GetCueName( m_BgmHandle[i_Ch] ) == i_CueName && !i_bOverWrite )
            {
                return; // 同じ曲が再生中で、上書きオプションがオフの場合は処理しない
            }

            // Stops the music on the requested channel before the new track starts on it.
            StopBGM( i_Ch ); // 指定Chを停止する

            // PlayInit receives whatever CAssetDownloader.GetDownloadSoundPath returns, so the
            // lookup above and the play call may use different strings.
            i_CueName = Galvarex.DL.CAssetDownloader.GetDownloadSoundPath( i_CueName );

            // PlayInit returns -1 on failure. In that case the channel slot keeps the old handle,
            // which has already been stopped above.
            long handle = player.PlayInit( i_CueName, i_bLoop );
            if ( handle != -1 )
            {
                // The fade-in is configured between PlayInit and PlayStart so it is in place
                // before playback begins. A fade time of 0 is passed through unchanged.
                player.FadeInSetting( handle, i_FadeInTime );
                player.PlayStart( handle );
                // Only a started handle is recorded, so later pause, volume and stop calls on this
                // channel reach the new track.
                m_BgmHandle[i_Ch] = handle;
            }
        }

        //------------------------------------------------------------
        /*
		 BGM停止
		*/
        public static void StopBGM( int i_Ch )
        {
            m_Instance?._StopBGM( i_Ch );
        }
        public static void StopBGM( int i_Ch, int i_FadeOutTime )
        {
            m_Instance?._StopBGM( i_Ch, i_FadeOutTime );
        }
        void _StopBGM( int i_Ch, int i_FadeOutTime = 0 )
        {
            if ( i_Ch >= m_BgmChMax ) return;
            // The player is resolved through the channel's stored handle. If no music player
            // reports that handle, for example because its sheet was unloaded, the call does
            // nothing.
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            // The fade-out is set before Stop so the stop uses it. The one-argument StopBGM
            // overload passes 0.
            player.FadeOutSetting( m_BgmHandle[i_Ch], i_FadeOutTime );
            player.Stop( m_BgmHandle[i_Ch] );
        }

        //------------------------------------------------------------
        /*
		 BGM全停止
		*/
        public static void AllStopBGM()
        {
            m_Instance?._AllStopBGM();
        }
        void _AllStopBGM()
        {
            // Walks every configured channel from 0 to m_BgmChMax - 1 with fade 0. Channels whose
            // owner cannot be found are skipped by _StopBGM itself.
            for ( int i = 0; i < m_BgmChMax; i++ )
            {
                _StopBGM( i, 0 );
            }
        }

        //------------------------------------------------------------
        /*
		 再生中かどうか
		*/
        public static bool IsPlayingBGM( int i_Ch )
        {
            return m_Instance._IsPlayingBGM( i_Ch );
        }
        bool _IsPlayingBGM( int i_Ch )
        {
            // False for an out-of-range channel or when no music player owns the channel's stored
            // handle.
            if ( i_Ch >= m_BgmChMax ) return false;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return false;

            return player.IsPlaying( m_BgmHandle[i_Ch] );
        }

        //------------------------------------------------------------
        /*
		 ポーズ
		*/
        public static void PauseBGM( int i_Ch )
        {
            m_Instance?._PauseBGM( i_Ch );
        }
        void _PauseBGM( int i_Ch )
        {
            if ( i_Ch >= m_BgmChMax ) return;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            // Pauses through the channel's stored handle; an unowned handle is a silent no-op, as
            // with the other channel calls.
            player.Pause( m_BgmHandle[i_Ch] );
        }

        //------------------------------------------------------------
        /*
		 再開
		*/
        public static void ResumeBGM( int i_Ch )
        {
            m_Instance?._ResumeBGM( i_Ch );
        }
        void _ResumeBGM( int i_Ch )
        {
            if ( i_Ch >= m_BgmChMax ) return;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            player.Resume( m_BgmHandle[i_Ch] );
        }

        //------------------------------------------------------------
        /*
		 停止中かどうか
		*/
        public static bool IsPauseBGM( int i_Ch )
        {
            return m_Instance._IsPauseBGM( i_Ch );
        }
        bool _IsPauseBGM( int i_Ch )
        {
            if ( i_Ch >= m_BgmChMax ) return false;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return false;

            return player.IsPause( m_BgmHandle[i_Ch] );
        }

        //------------------------------------------------------------
        /*
		 音量設定
		*/
        public static void SetMasterVolumeBGM( float i_Vol )
        {
            m_Instance?._SetMasterVolumeBGM( i_Vol );
        }
        void _SetMasterVolumeBGM( float i_Vol )
        {
            // Clamping examples: 1.5 becomes 1 and -0.2 becomes 0. The value is stored statically
            // so later loads get it through the constructor, and it is pushed to every current
            // music player.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_MasterVolumeBgm = i_Vol;

            foreach ( var player in m_BgmPlayer )
            {
                if ( player != null ) { player.SetMasterVolume( i_Vol ); }
            }
        }

        //---------------------------------------
        // マスター音量
        public static float GetMasterVolumeBGM()
        {
            return ( m_MasterVolumeBgm );
        }

        //---------------------------------------
        // オプション音量
        public static void SetOptionVolumeBGM( float i_Vol )
        {
            m_Instance?._SetOptionVolumeBGM( i_Vol );
        }
        void _SetOptionVolumeBGM( float i_Vol )
        {
            // Uses the same clamp as the master setter. The option value goes to SetOptionVolume
            // separately, so each player receives the master and option factors independently of
            // each other.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_OptionVolumeBgm = i_Vol;

            foreach ( var player in m_BgmPlayer )
            {
                if ( player != null ) { player.SetOptionVolume( i_Vol ); }
            }
        }
        public static float GetOptionVolumeBGM()
        {
            return ( m_OptionVolumeBgm );
        }

        //---------------------------------------
        // 個別音量
        public static void SetVolumeBGM( int i_Ch, float i_Vol )
        {
            m_Instance?._SetVolumeBGM( i_Ch, i_Vol );
        }
        void _SetVolumeBGM( int i_Ch, float i_Vol )
        {
            // The per-channel volume is applied directly to the channel's handle with no clamping,
            // and it does not stop a running fade coroutine.
            if ( i_Ch >= m_BgmChMax ) return;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            player.SetVolume( m_BgmHandle[i_Ch], i_Vol );
        }

        /// <summary>
        /// A call SetVolumeBGM(ch, vol) binds to the two-parameter overload above, because C#
        /// prefers a candidate that needs no default argument. This overload is reached only with
        /// an explicit fade time.
        /// </summary>
        public static void SetVolumeBGM( int i_Ch, float i_Vol, int i_FadeTime = 0 )
        {
            m_Instance?._SetVolumeBGM( i_Ch, i_Vol, i_FadeTime );
        }
        public static void SetVolumeBGM( int i_Ch, float i_Vol, int i_FadeTime, float? i_IniVol )
        {
            m_Instance?._SetVolumeBGM( i_Ch, i_Vol, i_FadeTime, i_IniVol );
        }
        void _SetVolumeBGM( int i_Ch, float i_Vol, int i_FadeTime, float? i_IniVol = null )
        {
            if ( i_Ch >= m_BgmChMax ) return;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            // With fade 0 the volume is set at once, unclamped, and any running fade coroutine
            // keeps writing its own values afterward. Any other fade time clamps to 0..1 and
            // replaces the current music fade.
            if ( i_FadeTime == 0 )
            {
                player.SetVolume( m_BgmHandle[i_Ch], i_Vol );
            }
            else
            {
                if ( i_Vol < 0 ) { i_Vol = 0; }
                if ( i_Vol > 1 ) { i_Vol = 1; }

                if ( BGMcoroutine != null )
                {
                    // Stopping the previous coroutine ends its loop before the final line, so the
                    // target volume it had not yet reached is never applied.
                    StopCoroutine( BGMcoroutine );
                    BGMcoroutine = null;
                }

                BGMcoroutine = _SetVolumeBGMCoroutine( i_Ch, i_Vol, i_FadeTime, i_IniVol );

                StartCoroutine( BGMcoroutine );
            }
        }

        private System.Collections.IEnumerator _SetVolumeBGMCoroutine( int i_Ch, float i_Vol, int i_FadeTime, float? i_initVol )
        {
            // The coroutine body first runs inside StartCoroutine. From then on it reads
            // m_BgmHandle[i_Ch] again at each step, rather than caching the handle.
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            // An explicit start volume is applied first, so the GetVolume below reads it and the
            // tween starts from that value.
            if ( i_initVol != null ) { player.SetVolume( m_BgmHandle[i_Ch], (float)i_initVol ); }

            if ( player != null )
            {
                float vol = player.GetVolume( m_BgmHandle[i_Ch] );
                float frame = 0;
                // The fade time arrives in milliseconds: 1500 gives 1.5 seconds.
                float time = (float)i_FadeTime / 1000;

                // DOTween moves the local vol from the current value to the target over that time.
                // The loop copies vol to the player once per frame, counting elapsed time with
                // Time.deltaTime, and the line after the loop sets the exact target. Example: 0.2
                // to 0.8 over 1 s at 60 fps gives about 60 intermediate writes, then exactly 0.8.
                DOTween.To( () => vol, x => vol = x, i_Vol, time );

                while ( frame < time )
                {
                    player.SetVolume( m_BgmHandle[i_Ch], vol );
                    frame += Time.deltaTime;
                    yield return null;
                }
                player.SetVolume( m_BgmHandle[i_Ch], i_Vol );
            }
        }

        //---------------------------------------
        // 速さ
        public static void SetSpeedBGM( int i_Ch, float i_Speed )
        {
            m_Instance?._SetSpeedBGM( i_Ch, i_Speed );
        }
        void _SetSpeedBGM( int i_Ch, float i_Speed )
        {
            if ( i_Ch >= m_BgmChMax ) return;
            var player = _SearchPlayerBGM_Handle( m_BgmHandle[i_Ch] );
            if ( player is null ) return;

            // Speed is passed through unvalidated to the channel's current handle.
            player.SetSpeed( m_BgmHandle[i_Ch], i_Speed );
        }

        //---------------------------------------
        // CueNameリスト
        public static List<string> GetListBGM()
        {
            return m_Instance._GetListBGM();
        }
        /// <summary>
        /// Concatenates the cue names of every music player in load order. A sheet loaded twice
        /// contributes its names twice, and the list is empty when nothing is loaded.
        /// </summary>
        List<string> _GetListBGM()
        {
            List<string> list = new List<string>();

            foreach ( var player in m_BgmPlayer )
            {
                if ( player != null )
                {
                    foreach ( var info in player.GetCueList() )
                    {
                        list.Add( info.name );
                    }
                }
            }
            return ( list );
        }

        //------------------------------------------------------------
        /*
		 所属プレイヤー特定
		*/
        CSoundPlayer _SearchPlayerBGM( string i_CueName )
        {
            // When several sheets share a cue name, the first match in load order wins.
            foreach ( var player in m_BgmPlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return ( player );
                }
            }
            return ( null );
        }
        /// <summary>
        /// Finds the first music player whose SearchHandler reports the handle; null when none
        /// does.
        /// </summary>
        CSoundPlayer _SearchPlayerBGM_Handle( long i_Handle )
        {
            foreach ( var player in m_BgmPlayer )
            {
                if ( player.SearchHandler( i_Handle ) != null )
                {
                    return ( player );
                }
            }
            return ( null );
        }

        //============================================================
        // SE
        //============================================================

        //------------------------------------------------------------
        /*
        SEのキューシートを読みこむ
        */
        public static string GetSePath( string i_CueSheetName )
        {
            return "Sound/" + i_CueSheetName; // 相対パス
        }
        public static bool LoadSe( string i_CueSheetName, bool i_bFixed = false )
        {
            if ( m_Instance == null ) return false;
            return m_Instance._LoadSe( GetSePath( i_CueSheetName ), i_bFixed );
        }
        /// <summary>
        /// Uses the same location rules, same-location requirement and eviction as _LoadBgm, but
        /// the player goes to m_SePlayer with the SE volumes and parameter 0.
        /// </summary>
        bool _LoadSe( string i_CueSheetName, bool i_bFixed )
        {
            string acbFile = i_CueSheetName + ".acb";
            string awbFile = i_CueSheetName + ".awb";
            bool isExist = false;

            CFile.LoadPriority priority = CFile.GetLoadPriority();

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                              && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
            }
            else if ( priority == CFile.LoadPriority.Download )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                              && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                {
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                                   && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
            }
            else
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                              && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                                   && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                {
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                    isExist = true;
                }
            }
            if ( isExist == true )
            {
                _CheckAwbBind();
                CSoundPlayer p = new CSoundPlayer( m_MasterVolumeSe, m_OptionVolumeSe );
                p.Load( i_CueSheetName, acbFile, awbFile, 0, i_bFixed );
                m_SePlayer.Add( p );
            }
            else
            {
                return false;
            }

            return true;
        }

        //------------------------------------------------------------
        /*
		 SE(メモリ再生)のキューシートを読みこむ
		*/
        public static bool LoadSeMemory( string i_CueMemSheetName, bool i_bFixed = false )
        {
            if ( m_Instance == null ) return false;
            return m_Instance._LoadSeMemory( GetSePath( i_CueMemSheetName ), i_bFixed );
        }
        /// <summary>
        /// Looks only for the .acb; no .awb is needed or checked, and Load receives an empty awb
        /// name. _CheckAwbBind is not called, so memory sheets neither count toward the 24-sheet
        /// cap nor get evicted by it.
        /// </summary>
        bool _LoadSeMemory( string i_CueMemSheetName, bool i_bFixed )
        {
            string acbFile = i_CueMemSheetName + ".acb";
            bool isExist = false;

            CFile.LoadPriority priority = CFile.GetLoadPriority();

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile ) )
                {
                    isExist = true;
                }
            }
            else if ( priority == CFile.LoadPriority.Download )
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile ) )
                {
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile ) )
                {
                    isExist = true;
                }
            }
            else
            {
                if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile ) )
                {
                    isExist = true;
                }
                else if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile ) )
                {
                    acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                    isExist = true;
                }
            }
            if ( isExist == true )
            {
                CSoundPlayer p = new CSoundPlayer( m_MasterVolumeSe, m_OptionVolumeSe );
                p.Load( i_CueMemSheetName, acbFile, "", 0, i_bFixed );
                m_SeMemPlayer.Add( p );
            }
            else
            {
                return false;
            }

            return true;
        }

        //------------------------------------------------------------
        /*
		 SE情報のアンロード
		*/
        public static void SeUnload( string i_CueSheetName )
        {
            m_Instance?._SeUnload( GetSePath( i_CueSheetName ) );
        }
        /// <summary>
        /// Streamed players are searched first, and the method returns once one is removed. Memory
        /// players are searched only when no streamed player matched, so a path present in both
        /// lists loses its streamed player first.
        /// </summary>
        void _SeUnload( string i_CueSheetName )
        {
            int idx = -1;
            for ( int i = 0; i < m_SePlayer.Count; i++ )
            {
                if ( m_SePlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    CSoundPlayer p = m_SePlayer[i];
                    _PlayerDestroy( ref p );
                    idx = i;
                    break;
                }
            }
            if ( idx != -1 )
            {
                m_SePlayer.RemoveAt( idx );
                return;
            }
            // idx is still -1 when this loop starts, because the streamed search found nothing.
            for ( int i = 0; i < m_SeMemPlayer.Count; i++ )
            {
                if ( m_SeMemPlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    CSoundPlayer p = m_SeMemPlayer[i];
                    _PlayerDestroy( ref p );
                    idx = i;
                    break;
                }
            }
            if ( idx != -1 )
            {
                m_SeMemPlayer.RemoveAt( idx );
            }
        }

        //------------------------------------------------------------
        /*
		 SE情報の全アンロード
		*/
        public static void SeUnloadAll( bool i_bFixedClose )
        {
            m_Instance?._SeUnloadAll( i_bFixedClose );
        }
        void _SeUnloadAll( bool i_bFixedClose )
        {
            // Two separate drain loops run, streamed and then memory. Each restarts after every
            // removal, as in _BgmUnloadAll, and stops on a pass with nothing left to remove.
            bool bFin = false;
            do
            {
                bFin = false;
                for ( int i = 0; i < m_SePlayer.Count; i++ )
                {
                    CSoundPlayer p = m_SePlayer[i];
                    if ( i_bFixedClose || !p.IsFixed() )
                    {
                        _SeUnload( p.m_CueSheetName );
                        bFin = true;
                        break;
                    }
                }
            } while ( bFin == true );

            do
            {
                bFin = false;
                for ( int i = 0; i < m_SeMemPlayer.Count; i++ )
                {
                    CSoundPlayer p = m_SeMemPlayer[i];
                    if ( i_bFixedClose || !p.IsFixed() )
                    {
                        _SeUnload( p.m_CueSheetName );
                        bFin = true;
                        break;
                    }
                }
            } while ( bFin == true );
        }

        //------------------------------------------------------------
        /*
		 SE情報ロード中チェック
		*/
        public static bool IsSeLoad( string i_CueSheetName )
        {
            return m_Instance._IsSeLoad( GetSePath( i_CueSheetName ) );
        }
        bool _IsSeLoad( string i_CueSheetName )
        {
            // True when the prefixed path is registered in either SE list, streamed or memory.
            for ( int i = 0; i < m_SePlayer.Count; i++ )
            {
                if ( m_SePlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    return true;
                }
            }
            for ( int i = 0; i < m_SeMemPlayer.Count; i++ )
            {
                if ( m_SeMemPlayer[i].m_CueSheetName == i_CueSheetName )
                {
                    return true;
                }
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		SE 音源ファイルが存在するかチェック
		*/
        public static bool IsFileExistSe( string i_CueSheetName )
        {
            if ( m_Instance == null ) return false;
            return m_Instance._IsFileExistSe( GetSePath( i_CueSheetName ) );
        }
        /// <summary>
        /// Same rules as _IsFileExistBGM: Build needs both files in StreamingAssets, and other
        /// priorities accept each file from either location.
        /// </summary>
        bool _IsFileExistSe( string i_CueSheetName )
        {
            CFile.LoadPriority priority = CFile.GetLoadPriority();
            string acbFile = i_CueSheetName + ".acb";
            string awbFile = i_CueSheetName + ".awb";

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                      && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                {
                    return true;
                }
            }
            else
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                      || CFile.IsExist( CFile.EAccessType.Persisten, acbFile ) )
                {
                    if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile )
                          || CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		SE 音源ファイルが存在するかチェック ( Memory )
		*/
        public static bool IsFileExistSeMemory( string i_CueMemSheetName )
        {
            if ( m_Instance == null ) return false;
            return m_Instance._IsFileExistSeMemory( GetSePath( i_CueMemSheetName ) );
        }
        /// <summary>
        /// Only the .acb is checked, matching what _LoadSeMemory requires.
        /// </summary>
        bool _IsFileExistSeMemory( string i_CueMemSheetName )
        {
            CFile.LoadPriority priority = CFile.GetLoadPriority();
            string acbFile = i_CueMemSheetName + ".acb";

            if ( priority == CFile.LoadPriority.Build )
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile ) )
                {
                    return true;
                }
            }
            else
            {
                if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                      || CFile.IsExist( CFile.EAccessType.Persisten, acbFile ) )
                {
                    return true;
                }
            }
            return false;
        }

        //------------------------------------------------------------
        // 指定したキューシートにあるSEの長さを返す
        public static long GetLengthSE( int i_SeNo )
        {
            // SE numbers are formatted like music numbers: 7 becomes "SE_000007".
            return m_Instance._GetLengthSE( string.Format( "SE_{0:000000}", i_SeNo ) );
        }
        public static long GetLengthSE( string i_CueName )
        {
            return m_Instance._GetLengthSE( i_CueName );
        }
        /// <summary>
        /// Memory players are searched before streamed ones. -1 means no loaded sheet holds the
        /// cue.
        /// </summary>
        long _GetLengthSE( string i_CueName )
        {
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return player.GetLength( i_CueName );
                }
            }
            foreach ( var player in m_SePlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return player.GetLength( i_CueName );
                }
            }
            return -1;
        }

        //------------------------------------------------------------
        // SE再生(Cue名で指定)
        public static long PlaySE( int i_SeNo, bool i_bLoop = false )
        {
            return m_Instance._PlaySE( string.Format( "SE_{0:000000}", i_SeNo ), i_bLoop );
        }
        public static long PlaySE( string i_CueName, bool i_bLoop = false )
        {
            return m_Instance._PlaySE( i_CueName, i_bLoop );
        }
        long _PlaySE( string i_CueName, bool i_bLoop )
        {
            // The cue is looked up in memory players first, so a cue present in both lists plays
            // from memory and bypasses the stream limit.
            CSoundPlayer player = _SearchPlayerSE( i_CueName );
            if ( player != null )
            {
                // 同時発声数制限
                foreach ( var sePlayer in m_SePlayer )
                {
                    // The limit check runs only when the owner is one of the streamed SE players.
                    // It runs before PlayInit, so the handle about to start is never among those
                    // considered for stopping.
                    if ( player.Equals( sePlayer ) )
                    {
                        _CheckSePlayLimit();
                    }
                }

                // Returns -1 when the cue is unknown or PlayInit fails. Otherwise it returns the
                // started playback handle, which the handle-based SE calls take.
                long handle = player.PlayInit( i_CueName, i_bLoop );
                if ( handle != -1 )
                {
                    player.PlayStart( handle );
                    return ( handle );
                }
            }
            return -1;
        }

        /// <summary>
        /// Gathers the play handles of every streamed SE player and sorts them ascending, treating
        /// smaller handles as older, as the inline comment below says. Example with handles [5, 8,
        /// 12] where 5 loops and 8 does not: 8 is stopped. If all three loop, the loop ends with i
        /// == 3 and handle 5 is stopped. The return value is always true and _PlaySE ignores it.
        /// </summary>
        bool _CheckSePlayLimit()
        {
            List<long> handles = new List<long>();
            foreach ( var sePlayer in m_SePlayer )
            {
                handles.AddRange( sePlayer.GetPlayHandleList() );
            }
            handles.Sort();

            if ( handles.Count >= StreamSePlayLimit )
            {
                int i;
                int hCount = handles.Count;
                for ( i = 0; i < hCount; i++ )
                {
                    CSoundPlayer target = null;
                    foreach ( var player in m_SePlayer )
                    {
                        // A handle's owner is the first streamed player that reports it through
                        // IsExist. A handle with no owner is passed over.
                        if ( player.IsExist( handles[i] ) )
                        {
                            target = player;
                            break;
                        }
                    }
                    if ( target != null && target.IsLoop( handles[i] ) == false ) // 古いハンドルから順にチェックしてループしないものなら殺す
                    {
                        target.StopMoment( handles[i] );
                        break;
                    }
                }
                // i equals hCount only when the loop ended without a break, meaning every handle
                // either had no owner or was looping.
                if ( i == hCount )
                {
                    // もう無理なので一番古いハンドルを止める
                    foreach ( var player in m_SePlayer )
                    {
                        // The stop for handles[0] goes to every streamed player rather than to a
                        // looked-up owner.
                        player.StopMoment( handles[0] );
                    }
                }
            }
            return true;
        }

        //------------------------------------------------------------
        /*
		 SE停止(Cue名で指定)
		*/
        public static void StopSE( int i_SeNo )
        {
            m_Instance._StopSE( string.Format( "SE_{0:000000}", i_SeNo ) );
        }
        public static void StopSE( string i_CueName )
        {
            m_Instance._StopSE( i_CueName );
        }
        /// <summary>
        /// Stops the cue by name in every SE player of both lists, not only in the first player
        /// that holds it.
        /// </summary>
        void _StopSE( string i_CueName )
        {
            foreach ( var player in m_SeMemPlayer )
            {
                player.Stop_ByName( i_CueName );
            }
            foreach ( var player in m_SePlayer )
            {
                player.Stop_ByName( i_CueName );
            }
        }

        //------------------------------------------------------------
        /*
		 SE停止(ハンドルで指定)
		*/
        public static void StopSE_Handle( long i_Handle )
        {
            m_Instance?._StopSE_Handle( i_Handle );
        }
        void _StopSE_Handle( long i_Handle )
        {
            // The owner is found memory players first, then streamed players; an unknown handle is
            // ignored.
            CSoundPlayer player = _SearchPlayerSE_Handle( i_Handle );
            if ( player != null )
            {
                player.Stop( i_Handle );
            }
        }

        //------------------------------------------------------------
        /*
		 SE全停止
		*/
        public static void AllStopSE()
        {
            m_Instance._AllStopSE();
        }
        /// <summary>
        /// Stops everything in both SE lists, memory players first; music and voice are untouched.
        /// </summary>
        void _AllStopSE()
        {
            foreach ( var player in m_SeMemPlayer )
            {
                player.Stop();
            }
            foreach ( var player in m_SePlayer )
            {
                player.Stop();
            }
        }

        //------------------------------------------------------------
        /*
		 SE再生中かどうか(Handle)
		*/
        public static bool IsPlayingSE( long i_Handle )
        {
            return m_Instance._IsPlayingSE( i_Handle );
        }
        bool _IsPlayingSE( long i_Handle )
        {
            // False when no SE player owns the handle, for example after its sheet was unloaded.
            CSoundPlayer player = _SearchPlayerSE_Handle( i_Handle );
            if ( player != null )
            {
                return ( player.IsPlaying( i_Handle ) );
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		 SE再生中かどうか(キュー名)
		*/
        public static bool IsPlayingSE_ByNo( int i_SeNo )
        {
            // The number is formatted and sent to the cue-name overload, not the handle overload,
            // because the argument is a string.
            return m_Instance._IsPlayingSE( string.Format( "SE_{0:000000}", i_SeNo ) );
        }
        public static bool IsPlayingSE( string i_CueName )
        {
            return m_Instance._IsPlayingSE( i_CueName );
        }
        bool _IsPlayingSE( string i_CueName )
        {
            // Asks only the first player containing the cue, searching memory players first.
            CSoundPlayer player = _SearchPlayerSE( i_CueName );
            if ( player != null )
            {
                return ( player.IsPlaying( i_CueName ) );
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		 SE再生時間(Handle)
		*/
        public static float GetPlayTimeSE( long i_Handle )
        {
            return m_Instance._GetPlayTimeSE( i_Handle );
        }
        float _GetPlayTimeSE( long i_Handle )
        {
            // -1 when no SE player owns the handle.
            CSoundPlayer player = _SearchPlayerSE_Handle( i_Handle );
            if ( player != null )
            {
                return ( player.GetPlayTime( i_Handle ) );
            }
            return ( -1 );
        }

        //------------------------------------------------------------
        /*
		 SE速度(Handle)
		*/
        public static void SetSpeedSE( long i_Handle, float i_Speed )
        {
            m_Instance?._SetSpeedSE( i_Handle, i_Speed );
        }
        void _SetSpeedSE( long i_Handle, float i_Speed )
        {
            CSoundPlayer player = _SearchPlayerSE_Handle( i_Handle );
            if ( player != null )
            {
                player.SetSpeed( i_Handle, i_Speed );
            }
        }

        //------------------------------------------------------------
        /*
		 SE速度(キュー名)
		*/
        public static void SetSpeedSE_ByNo( int i_SeNo, float i_Speed )
        {
            m_Instance?._SetSpeedSE( string.Format( "SE_{0:000000}", i_SeNo ), i_Speed );
        }
        public static void SetSpeedSE( string i_CueName, float i_Speed )
        {
            m_Instance?._SetSpeedSE( i_CueName, i_Speed );
        }
        void _SetSpeedSE( string i_CueName, float i_Speed )
        {
            // Applies the speed through the first player containing the cue, searching memory
            // players first.
            CSoundPlayer player = _SearchPlayerSE( i_CueName );
            if ( player != null )
            {
                player.SetSpeed( i_CueName, i_Speed );
            }
        }

        //------------------------------------------------------------
        /*
		 音量設定
		*/
        public static void SetMasterVolumeSE( float i_Vol )
        {
            m_Instance?._SetMasterVolumeSE( i_Vol );
        }
        void _SetMasterVolumeSE( float i_Vol )
        {
            // Clamped to 0..1, stored statically and pushed to both SE lists, since memory and
            // streamed effects share one master value.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_MasterVolumeSe = i_Vol;

            foreach ( var player in m_SePlayer )
            {
                if ( player != null ) { player.SetMasterVolume( i_Vol ); }
            }
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player != null ) { player.SetMasterVolume( i_Vol ); }
            }
        }

        //---------------------------------------
        // マスター音量
        public static float GetMasterVolumeSE()
        {
            return ( m_MasterVolumeSe );
        }

        //---------------------------------------
        // オプション音量
        public static void SetOptionVolumeSE( float i_Vol )
        {
            m_Instance?._SetOptionVolumeSE( i_Vol );
        }
        void _SetOptionVolumeSE( float i_Vol )
        {
            // Same clamp and push as the SE master setter, but through SetOptionVolume.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_OptionVolumeSe = i_Vol;

            foreach ( var player in m_SePlayer )
            {
                if ( player != null ) { player.SetOptionVolume( i_Vol ); }
            }
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player != null ) { player.SetOptionVolume( i_Vol ); }
            }
        }
        public static float GetOptionVolumeSE()
        {
            return ( m_OptionVolumeSe );
        }

        //---------------------------------------
        // 個別音量
        public static void SetVolumeSE( long i_Handle, float i_Vol )
        {
            m_Instance?._SetVolumeSE( i_Handle, i_Vol );
        }
        void _SetVolumeSE( long i_Handle, float i_Vol )
        {
            // Clamps, then sends the handle to every SE player in both lists instead of finding
            // its owner first.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }

            foreach ( var player in m_SePlayer )
            {
                if ( player != null )
                {
                    player.SetVolume( i_Handle, i_Vol );
                }
            }
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player != null )
                {
                    player.SetVolume( i_Handle, i_Vol );
                }
            }
        }

        /// <summary>
        /// A call SetVolumeSE(h, vol) binds to the two-parameter overload above, because C# prefers
        /// the candidate that needs no default argument, so this overload is reached only with an
        /// explicit fade time.
        /// </summary>
        public static void SetVolumeSE( long i_Handle, float i_Vol, int i_FadeTime = 0 )
        {
            m_Instance?._SetVolumeSE( i_Handle, i_Vol, i_FadeTime );
        }
        void _SetVolumeSE( long i_Handle, float i_Vol, int i_FadeTime = 0 )
        {
            // Every call goes through a coroutine, even with fade 0. Unity runs the body up to its
            // first yield inside StartCoroutine, so a 0 fade sets the volume before this method
            // returns.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }

            SEcoroutine = _SetVolumeSECoroutine( i_Handle, i_Vol, i_FadeTime );

            StartCoroutine( SEcoroutine );
        }

        private System.Collections.IEnumerator _SetVolumeSECoroutine( long i_Handle, float i_Vol, int i_FadeTime )
        {
            // The owner is searched in streamed players first, then memory players, which is the
            // reverse of _SearchPlayerSE_Handle.
            CSoundPlayer target_player = null;
            foreach ( var player in m_SePlayer )
            {
                if ( player != null && player.IsExist( i_Handle ) )
                {
                    target_player = player;
                    break;
                }
            }
            if ( target_player == null )
            {
                foreach ( var player in m_SeMemPlayer )
                {
                    if ( player != null && player.IsExist( i_Handle ) )
                    {
                        target_player = player;
                        break;
                    }
                }
            }
            if ( target_player == null )
            {
                yield break;    // target_playerがnullでForeach抜けてきた場合 null参照エラーになる可能性を考慮
            }
            float vol = target_player.GetVolume( i_Handle );
            float frame = 0;

            // Uses the same tween-and-copy scheme as the music fade. The millisecond-to-second
            // conversion is repeated in the loop condition, so 250 ms gives 0.25 s in both places.
            DOTween.To( () => vol, x => vol = x, i_Vol, (float)i_FadeTime / 1000 );

            // i_FadeTime is in milliseconds; with 0 the loop never runs and only the final set
            // below applies the volume.
            while ( frame < (float)i_FadeTime / 1000 )
            {
                target_player.SetVolume( i_Handle, vol );
                frame += Time.deltaTime;
                yield return null;
            }
            target_player.SetVolume( i_Handle, i_Vol );
        }


        //---------------------------------------
        // CueNameリスト
        public static List<string> GetListSE()
        {
            return m_Instance._GetListSE();
        }
        List<string> _GetListSE()
        {
            // Streamed cue names come first, then memory cue names; duplicates are kept.
            List<string> list = new List<string>();

            foreach ( var player in m_SePlayer )
            {
                if ( player != null )
                {
                    foreach ( var info in player.GetCueList() )
                    {
                        list.Add( info.name );
                    }
                }
            }
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player != null )
                {
                    foreach ( var info in player.GetCueList() )
                    {
                        list.Add( info.name );
                    }
                }
            }

            return ( list );
        }

        //------------------------------------------------------------
        /*
		 所属プレイヤー特定
		*/
        CSoundPlayer _SearchPlayerSE( string i_CueName )
        {
            // Memory players win over streamed players that hold the same cue name.
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return ( player );
                }
            }
            foreach ( var player in m_SePlayer )
            {
                if ( player.Exists( i_CueName ) )
                {
                    return ( player );
                }
            }
            return ( null );
        }
        CSoundPlayer _SearchPlayerSE_Handle( long i_Handle )
        {
            // Finds a playback handle in memory players first, then streamed players; null when
            // neither list reports it.
            foreach ( var player in m_SeMemPlayer )
            {
                if ( player.SearchHandler( i_Handle ) != null )
                {
                    return ( player );
                }
            }
            foreach ( var player in m_SePlayer )
            {
                if ( player.SearchHandler( i_Handle ) != null )
                {
                    return ( player );
                }
            }
            return ( null );
        }

        //============================================================
        // 音声
        //============================================================
        //------------------------------------------------------------
        /*
        Voiceのキューシートを読みこむ。読み込み済みならそのハンドルを返す
        */
        public static string GetVoicePath( string i_CueSheetName )
        {
            return "Sound/" + i_CueSheetName;  // 相対パス
        }
        public static long LoadVoice( string i_CueSheetName, bool i_bFixed = false )
        {
            if ( m_Instance == null ) return -1;
            // Returns the voice sheet handle, which is not a playback handle. -1 means no
            // instance, or files not found for a sheet that was not already loaded.
            return m_Instance._VoiceOpen( GetVoicePath( i_CueSheetName ), i_bFixed );
        }
        long _VoiceOpen( string i_CueSheetPath, bool i_bFixed )
        {
            // A path already loaded returns its existing handle and raises its load count by one,
            // without checking files or evicting. Each such load needs a matching VoiceUnload
            // before the player is destroyed.
            long handle = _GetVoiceCueSheetHandle( i_CueSheetPath );
            if ( handle == -1 )
            {
                string acbFile = i_CueSheetPath + ".acb";
                string awbFile = i_CueSheetPath + ".awb";
                bool isExist = false;

                CFile.LoadPriority priority = CFile.GetLoadPriority();

                if ( priority == CFile.LoadPriority.Build )
                {
                    if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                                  && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                    {
                        isExist = true;
                    }
                }
                else if ( priority == CFile.LoadPriority.Download )
                {
                    if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                                  && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                    {
                        acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                        awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                        isExist = true;
                    }
                    else if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                                       && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                    {
                        isExist = true;
                    }
                }
                else
                {
                    if ( !isExist && CFile.IsExist( CFile.EAccessType.StreamingAssets, acbFile )
                                  && CFile.IsExist( CFile.EAccessType.StreamingAssets, awbFile ) )
                    {
                        isExist = true;
                    }
                    else if ( !isExist && CFile.IsExist( CFile.EAccessType.Persisten, acbFile )
                                       && CFile.IsExist( CFile.EAccessType.Persisten, awbFile ) )
                    {
                        acbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, acbFile );
                        awbFile = CFile.GetFilePath( CFile.EAccessType.Persisten, awbFile );
                        isExist = true;
                    }
                }
                if ( isExist == true )
                {
                    // Eviction runs first and may unload a different voice sheet; that sheet's
                    // handle then resolves to no player, so calls using it return -1 or false.
                    _CheckAwbBind();
                    CSoundPlayer p = new CSoundPlayer( m_MasterVolumeVoice, m_OptionVolumeVoice );

                    // The handle comes from the counter and is stored in the player as
                    // m_Paramater. Example: after Inialize, the first three distinct sheets get 1,
                    // 2 and 3.
                    handle = m_VoicePackHandelCounter;
                    p.Load( i_CueSheetPath, acbFile, awbFile, handle, i_bFixed );
                    m_VoicePlayer.Add( p );

                    m_VoicePackHandelCounter++;
                }
            }
            else
            {
                _GetPlayerVoice_CueSheetHandle( handle ).m_LondCount++;
            }

            // -1 when the sheet was not loaded before and its files were not found in any allowed
            // location.
            return handle;
        }

        //------------------------------------------------------------
        /*
		 Voice情報のアンロード
		*/
        public static void VoiceUnload( string i_CueSheetName )
        {
            // The name is converted to a sheet handle first; an unloaded name gives -1, which
            // _VoiceUnload ignores.
            m_Instance?._VoiceUnload( GetVoiceCueSheetHandle( i_CueSheetName ) );
        }
        public static void VoiceUnload( long i_CueSheetHandle )
        {
            m_Instance?._VoiceUnload( i_CueSheetHandle );
        }
        void _VoiceUnload( long i_CueSheetHandle )
        {
            // Negative handles, including the -1 returned for unknown names, are ignored.
            if ( i_CueSheetHandle >= 0 )
            {
                int idx = -1;
                for ( int i = 0; i < m_VoicePlayer.Count; i++ )
                {
                    if ( m_VoicePlayer[i].m_Paramater == i_CueSheetHandle )
                    {
                        CSoundPlayer p = m_VoicePlayer[i];

                        // ロード数を減らし、0になった場合のみ破棄する
                        p.m_LondCount--;
                        // While other loads still hold the sheet, the loop breaks with idx still
                        // -1, so the player stays listed. Example: a sheet loaded twice goes from
                        // 2 to 1 on the first unload and returns, then to 0 on the second and is
                        // removed.
                        if ( 0 < p.m_LondCount ) { break; }

                        _PlayerDestroy( ref p );
                        idx = i;
                        break;
                    }
                }
                if ( idx != -1 )
                {
                    m_VoicePlayer.RemoveAt( idx );
                }
            }
        }

        //------------------------------------------------------------
        /*
		 Voice情報のすべてアンロード
		*/
        public static void VoiceUnloadAll( bool i_bFixedClose )
        {
            m_Instance?._VoiceUnloadAll( i_bFixedClose );
        }
        void _VoiceUnloadAll( bool i_bFixedClose )
        {
            // Each pass drops one reference of one non-fixed player, and the loop repeats while
            // any pass succeeded. A player loaded three times is therefore decremented on three
            // passes before removal, so this drains every load count.
            bool bFin;
            do
            {
                bFin = false;
                for ( int i = 0; i < m_VoicePlayer.Count; i++ )
                {
                    CSoundPlayer p = m_VoicePlayer[i];
                    if ( i_bFixedClose || !p.IsFixed() )
                    {
                        _VoiceUnload( p.m_Paramater );
                        bFin = true;
                        break;
                    }
                }
            } while ( bFin == true );
        }

        //------------------------------------------------------------
        /*
		 Voice読み込み中か
		*/
        public static bool IsVoiceLoad( string i_CueSheetName )
        {
            return m_Instance._IsVoiceLoad( GetVoiceCueSheetHandle( i_CueSheetName ) );
        }
        public static bool IsVoiceLoad( long i_CueSheetHandle )
        {
            return m_Instance._IsVoiceLoad( i_CueSheetHandle );
        }
        bool _IsVoiceLoad( long i_CueSheetHandle )
        {
            // Checks presence by sheet handle only; negative handles, including -1 for unknown
            // names, give false.
            if ( i_CueSheetHandle >= 0 )
            {
                for ( int i = 0; i < m_VoicePlayer.Count; i++ )
                {
                    if ( m_VoicePlayer[i].m_Paramater == i_CueSheetHandle )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        //------------------------------------------------------------
        /*
		 キューシートからハンドル取得
		*/
        public static long GetVoiceCueSheetHandle( string i_CueSheetName )
        {
            return m_Instance._GetVoiceCueSheetHandle( GetVoicePath( i_CueSheetName ) );
        }
        /// <summary>
        /// Compares the prefixed path with each voice player's sheet name and returns the first
        /// match's sheet handle, or -1.
        /// </summary>
        long _GetVoiceCueSheetHandle( string i_CueSheetPath )
        {
            for ( int i = 0; i < m_VoicePlayer.Count; i++ )
            {
                if ( m_VoicePlayer[i].m_CueSheetName == i_CueSheetPath )
                {
                    return m_VoicePlayer[i].m_Paramater;
                }
            }
            return -1;
        }

        //------------------------------------------------------------
        /*
		 Voice存在チェック
		*/
        public static bool ExistVoice( long i_CueSheetHandle, string i_CueName )
        {
            return m_Instance._ExistVoice( i_CueSheetHandle, i_CueName );
        }
        bool _ExistVoice( long i_CueSheetHandle, string i_CueName )
        {
            // False when the sheet handle matches no voice player or the sheet lacks the cue.
            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null )
            {
                if ( p.Exists( i_CueName ) )
                {
                    if ( p.Exists( i_CueName ) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //------------------------------------------------------------
        public static long GetLengthVoice( long i_CueSheetHandle, string i_CueName )
        {
            return m_Instance._GetLengthVoice( i_CueSheetHandle, i_CueName );
        }
        long _GetLengthVoice( long i_CueSheetHandle, string i_CueName )
        {
            // Checks the cue exists before asking for its length; -1 for an unknown sheet or cue.
            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null && p.Exists( i_CueName ) )
            {
                return p.GetLength( i_CueName );
            }
            return -1;
        }
        //------------------------------------------------------------
        /*
		 Voice再生
		*/
        public static long PlayVoice( string i_CueSheetName, string i_CueName )
        {
            return m_Instance._PlayVoice( GetVoiceCueSheetHandle( i_CueSheetName ), i_CueName );
        }
        public static long PlayVoice( long i_CueSheetHandle, string i_CueName )
        {
            return m_Instance._PlayVoice( i_CueSheetHandle, i_CueName );
        }
        public static long PlayVoice( string i_CueSheetName, string i_CueName, long i_StartTime )
        {
            return m_Instance._PlayVoice( GetVoiceCueSheetHandle( i_CueSheetName ), i_CueName, i_StartTime );
        }
        /// <summary>
        /// Plays through the sheet handle. The name-based overloads resolve that handle first, so
        /// an unloaded name gives -1 and no playback. Voice cues never loop. The result is a
        /// playback handle, distinct from the sheet handle, and it is what StopVoice and
        /// IsPlayingVoice take.
        /// </summary>
        long _PlayVoice( long i_CueSheetHandle, string i_CueName )
        {
            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null )
            {
                if ( p.Exists( i_CueName ) )
                {
                    long handle = p.PlayInit( i_CueName, false );
                    p.PlayStart( handle );
                    return ( handle );
                }
            }
            return -1;
        }
        /// <summary>
        /// Same as the two-argument form, except that i_StartTime is passed on to PlayStart.
        /// </summary>
        long _PlayVoice( long i_CueSheetHandle, string i_CueName, long i_StartTime )
        {
            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null )
            {
                if ( p.Exists( i_CueName ) )
                {
                    long handle = p.PlayInit( i_CueName, false );
                    p.PlayStart( handle, i_StartTime );
                    return ( handle );
                }
            }
            return -1;
        }

        //------------------------------------------------------------
        /*
		 音声停止
		*/
        public static long StopVoice( long i_Handle )
        {
            return m_Instance._StopVoice( i_Handle );
        }
        /// <summary>
        /// Stops through the owning voice player and returns -1 whether or not an owner was found.
        /// </summary>
        long _StopVoice( long i_Handle )
        {
            CSoundPlayer player = _SearchPlayerVoice_Handle( i_Handle );
            if ( player != null )
            {
                player.Stop( i_Handle );
            }
            return -1;
        }

        //------------------------------------------------------------
        /*
		 Voice全停止
		*/
        public static void AllStopVoice()
        {
            m_Instance?._AllStopVoice();
        }
        void _AllStopVoice()
        {
            // Stops every voice player without unloading any of them.
            foreach ( var player in m_VoicePlayer )
            {
                player.Stop();
            }
        }

        //------------------------------------------------------------
        /*
		 Voice再生中かどうか
		*/
        public static bool IsPlayingVoice( long i_Handle )
        {
            return m_Instance._IsPlayingVoice( i_Handle );
        }
        bool _IsPlayingVoice( long i_Handle )
        {
            // False when no voice player owns the playback handle.
            CSoundPlayer player = _SearchPlayerVoice_Handle( i_Handle );
            if ( player != null )
            {
                return ( player.IsPlaying( i_Handle ) );
            }
            return false;
        }

        //------------------------------------------------------------
        /*
		 Voiceの長さ
		*/
        public static long GetVoiceLength( long i_CueSheetHandle, string i_CueName )
        {
            return m_Instance._GetVoiceLength( i_CueSheetHandle, i_CueName );
        }
        long _GetVoiceLength( long i_CueSheetHandle, string i_CueName )
        {
            // Unlike _GetLengthVoice, this calls GetLength without checking Exists first; -1 only
            // when the sheet handle matches no player.
            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null )
            {
                return ( p.GetLength( i_CueName ) );
            }
            return -1;
        }
        //------------------------------------------------------------
        /*
		 Voice再生時間
		*/
        public static float GetPlayTimeVoice( long i_Handle )
        {
            return m_Instance._GetPlayTimeVoice( i_Handle );
        }
        float _GetPlayTimeVoice( long i_Handle )
        {
            // -1 when no voice player owns the playback handle.
            CSoundPlayer player = _SearchPlayerVoice_Handle( i_Handle );
            if ( player != null )
            {
                return ( player.GetPlayTime( i_Handle ) );
            }
            return ( -1 );
        }

        //------------------------------------------------------------
        /*
		 Voice速度
		*/
        public static void SetSpeedVoice( long i_Handle, float i_Speed )
        {
            m_Instance?._SetSpeedVoice( i_Handle, i_Speed );
        }
        void _SetSpeedVoice( long i_Handle, float i_Speed )
        {
            CSoundPlayer player = _SearchPlayerVoice_Handle( i_Handle );
            if ( player != null )
            {
                player.SetSpeed( i_Handle, i_Speed );
            }
        }

        //------------------------------------------------------------
        /*
		 音量設定
		*/
        public static void SetMasterVolumeVoice( float i_Vol )
        {
            m_Instance?._SetMasterVolumeVoice( i_Vol );
        }
        void _SetMasterVolumeVoice( float i_Vol )
        {
            // Clamped to 0..1, stored statically and pushed to every voice player.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_MasterVolumeVoice = i_Vol;

            foreach ( var player in m_VoicePlayer )
            {
                if ( player != null ) { player.SetMasterVolume( i_Vol ); }
            }
        }

        //---------------------------------------
        // マスター音量
        public static float GetMasterVolumeVoice()
        {
            return ( m_MasterVolumeVoice );
        }

        //---------------------------------------
        // オプション音量
        public static void SetOptionVolumeVoice( float i_Vol )
        {
            m_Instance?._SetOptionVolumeVoice( i_Vol );
        }
        void _SetOptionVolumeVoice( float i_Vol )
        {
            // Same clamp and push as the voice master setter, but through SetOptionVolume.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }
            m_OptionVolumeVoice = i_Vol;

            foreach ( var player in m_VoicePlayer )
            {
                if ( player != null ) { player.SetOptionVolume( i_Vol ); }
            }
        }
        public static float GetOptionVolumeVoice()
        {
            return ( m_OptionVolumeVoice );
        }

        //---------------------------------------
        // 個別音量
        public static void SetVolumeVoice( long i_Handle, float i_Vol )
        {
            m_Instance?._SetVolumeVoice( i_Handle, i_Vol );
        }
        void _SetVolumeVoice( long i_Handle, float i_Vol )
        {
            // Clamps, then sends the playback handle to every voice player instead of finding its
            // owner first.
            if ( i_Vol < 0 ) { i_Vol = 0; }
            if ( i_Vol > 1 ) { i_Vol = 1; }

            foreach ( var player in m_VoicePlayer )
            {
                if ( player != null )
                {
                    player.SetVolume( i_Handle, i_Vol );
                }
            }
        }

        //------------------------------------------------------------
        // CueNameリスト
        public static List<string> GetListVoice()
        {
            return m_Instance._GetListVoice();
        }
        List<string> _GetListVoice()
        {
            // Collects the cue names of all voice sheets in load order.
            List<string> list = new List<string>();

            foreach ( var player in m_VoicePlayer )
            {
                if ( player != null )
                {
                    foreach ( var info in player.GetCueList() )
                    {
                        list.Add( info.name );
                    }
                }
            }

            return ( list );
        }
        // CueNameリスト
        public static List<string> GetListVoice( string i_CueSheetName )
        {
            return m_Instance._GetListVoice( GetVoiceCueSheetHandle( i_CueSheetName ) );
        }
        public static List<string> GetListVoice( long i_CueSheetHandle )
        {
            return m_Instance._GetListVoice( i_CueSheetHandle );
        }
        List<string> _GetListVoice( long i_CueSheetHandle )
        {
            // Returns an empty list when the sheet handle matches no voice player.
            List<string> list = new List<string>();

            CSoundPlayer p = _GetPlayerVoice_CueSheetHandle( i_CueSheetHandle );
            if ( p != null )
            {
                foreach ( var info in p.GetCueList() )
                {
                    list.Add( info.name );
                }
            }

            return ( list );
        }

        //------------------------------------------------------------
        /*
		 キューシートハンドルからプレイヤー特定
		*/
        CSoundPlayer _GetPlayerVoice_CueSheetHandle( long i_CueSheetHandle )
        {
            // Matches the sheet handle stored at load, not a playback handle.
            for ( int i = 0; i < m_VoicePlayer.Count; i++ )
            {
                if ( m_VoicePlayer[i].m_Paramater == i_CueSheetHandle )
                {
                    return m_VoicePlayer[i];
                }
            }
            return null;
        }
        CSoundPlayer _SearchPlayerVoice_Handle( long i_Handle )
        {
            // Matches a playback handle through SearchHandler; null when no voice player reports
            // it.
            foreach ( var player in m_VoicePlayer )
            {
                if ( player.SearchHandler( i_Handle ) != null )
                {
                    return ( player );
                }
            }
            return ( null );
        }
    }
}
