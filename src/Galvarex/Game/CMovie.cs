namespace Galvarex.Game
{
	using System.Collections.Generic;
	using UnityEngine;
	using CriMana;
	using SelbeDex;

	/// <summary>
	/// ムービーの管理をするコンポーネント
	/// </summary>
	public class CMovie : MonoBehaviour
	{
		static private List<CMoviePlayer> m_MoviePlayer = new List<CMoviePlayer>(); // 再生中のムービープレーヤーのリスト

		private static CMovie m_Instance;      // インスタンス

		// Awake
		void Awake()
		{
			// Unlike CNowLoading, a later instance replaces the earlier one. The player list is
			// static, so it is shared across instances.
			m_Instance = this;
		}

		// 更新
		void Update()
		{
			// Restarts the scan after every removal, because RemoveAt shifts later indices and
			// would break the running loop. Each pass removes at most one finished player and
			// calls Update again on those before it.
			while (true)
			{
				int l_Count = 0;
				int l_Max = m_MoviePlayer.Count;
				bool l_RemoveOk = false;
				for (int i = l_Count; i < l_Max; i++) {
					if (m_MoviePlayer[i].Update()) {
						//ムービーの終了がある
						m_MoviePlayer.RemoveAt(i);
						l_RemoveOk = true;
						break;
					}
				}
				if (l_RemoveOk == false) {
					break;
				}
			}
		}

		/// <summary>
		/// 破壊時のコールバック
		/// </summary>
		/// <param name="i_Player">プレーヤー</param>
		private void DestroyCallBack(CMoviePlayer i_Player) {
			// Players already removed by Stop or by Update hit this check when their object is
			// destroyed, so the removal is skipped.
			if (m_MoviePlayer.Contains(i_Player)) {
				m_MoviePlayer.Remove(i_Player);
			}
		}

		/// <summary>
		/// 再生する
		/// </summary>
		/// <param name="i_FilePath"> 再生するファイルのパス</param>
		/// <param name="i_Parent"> ムービーの為にインスタンス化するゲームオブジェクトの親</param>
		/// <param name="i_OrthograhpicSize"> 正射影の時のサイズ</param>
		/// <param name="i_Volume"> 音量(0～1)</param>
		/// <param name="i_bLoop"> ループするか</param>
		/// <param name="i_PlayStartCallBack"> 再生開始時のコールバック</param>
		/// <param name="i_PlayEndCallBack"> 再生終了時のコールバック</param>
		/// <returns>プレイヤーに割り振られるハンドル: -1=エラー</returns>
		static public long Play(string i_FilePath, Transform i_Parent, float i_OrthograhpicSize, float i_Volume = 1.0f, bool i_bLoop = false, System.Action i_PlayStartCallBack = null, System.Action i_PlayEndCallBack = null) {
			if (m_Instance != null) {
				return m_Instance._Play(i_FilePath, i_Parent, i_OrthograhpicSize, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack);
			}
			return -1;
		}
		/// <summary>
		/// 再生する(内容)
		/// </summary>
		/// <param name="i_FilePath"> 再生するファイルのパス</param>
		/// <param name="i_Parent"> ムービーの為にインスタンス化するゲームオブジェクトの親</param>
		/// <param name="i_OrthograhpicSize"> 正射影の時のサイズ</param>
		/// <param name="i_Volume"> 音量(0～1)</param>
		/// <param name="i_bLoop"> ループするか</param>
		/// <param name="i_PlayStartCallBack"> 再生開始時のコールバック</param>
		/// <param name="i_PlayEndCallBack"> 再生終了時のコールバック</param>
		/// <returns>プレイヤーに割り振られるハンドル: -1=エラー</returns>
		public long _Play(string i_FilePath, Transform i_Parent, float i_OrthograhpicSize, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack) {
			CMoviePlayer l_Player = new CMoviePlayer();

			string l_Path;
			// Lookup order is persistent data, then cache, then StreamingAssets. A copy in
			// persistent data or the cache overrides the bundled file.
			if (CFile.IsExist(CFile.EAccessType.Persisten, i_FilePath)) {
				l_Path = CFile.GetFilePath(CFile.EAccessType.Persisten, i_FilePath);
			}
			else if (CFile.IsExist(CFile.EAccessType.Cache, i_FilePath)) {
				l_Path = CFile.GetFilePath(CFile.EAccessType.Cache, i_FilePath);
			}
			else if (CFile.IsExist(CFile.EAccessType.StreamingAssets, i_FilePath)) {
				// For a StreamingAssets hit, the relative path is passed on unresolved.
				l_Path = i_FilePath;
			} else {
				return -1;
			}

			long l_Handle = l_Player.Play(l_Path, i_Parent, i_OrthograhpicSize, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, DestroyCallBack);
			// Only players that returned a valid handle are tracked. On failure the new player is
			// dropped without being stored.
			if (l_Handle != -1) {
				m_MoviePlayer.Add(l_Player);
			}
			return l_Handle;
		}

		/// <summary>
		/// UI用ムービーを再生する
		/// </summary>
		/// <param name="i_FilePath"> 再生するファイルのパス</param>
		/// <param name="i_Parent"> ムービーの為にインスタンス化するゲームオブジェクトの親</param>
		/// <param name="i_Volume"> 音量(0～1)</param>
		/// <param name="i_bLoop"> ループするか</param>
		/// <param name="i_PlayStartCallBack"> 再生開始時のコールバック</param>
		/// <param name="i_PlayEndCallBack"> 再生終了時のコールバック</param>
		/// <returns>プレイヤーに割り振られるハンドル: -1=エラー</returns>
		static public long PlayUI(string i_FilePath, Transform i_Parent, float i_Volume = 1.0f, bool i_bLoop = false, System.Action i_PlayStartCallBack = null, System.Action i_PlayEndCallBack = null) {
			if (m_Instance != null) {
				return m_Instance._PlayUI(false, i_FilePath, i_Parent, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack);
			}
			return -1;
		}

		/// <summary>
		/// UI用ムービーを再生する
		/// </summary>
		/// <param name="memory">メモリ上に配置したファイルなら true</param>
		/// <param name="i_FilePath"> 再生するファイルのパス</param>
		/// <param name="i_Parent"> ムービーの為にインスタンス化するゲームオブジェクトの親</param>
		/// <param name="i_Volume"> 音量(0～1)</param>
		/// <param name="i_bLoop"> ループするか</param>
		/// <param name="i_PlayStartCallBack"> 再生開始時のコールバック</param>
		/// <param name="i_PlayEndCallBack"> 再生終了時のコールバック</param>
		/// <returns>プレイヤーに割り振られるハンドル: -1=エラー</returns>
		public long _PlayUI(bool memory, string i_FilePath, Transform i_Parent, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack) {
			CMoviePlayer l_Player = new CMoviePlayer();

			string l_Path = null;
			if (l_Path == null) {
				if (CFile.IsExist(CFile.EAccessType.Persisten, i_FilePath)) {
					l_Path = CFile.GetFilePath(CFile.EAccessType.Persisten, i_FilePath);
				}
				else if (CFile.IsExist(CFile.EAccessType.Cache, i_FilePath)) {
					l_Path = CFile.GetFilePath(CFile.EAccessType.Cache, i_FilePath);
				}
				else if (CFile.IsExist(CFile.EAccessType.StreamingAssets, i_FilePath)) {
					// Memory playback needs the resolved full path, while streamed playback takes
					// the relative one, as in _Play.
					l_Path = memory?CFile.GetFilePath(CFile.EAccessType.StreamingAssets, i_FilePath): i_FilePath;
				} else {
					return -1;
				}
			}

			long l_Handle = memory ? l_Player.PlayUIMemory(l_Path, i_Parent, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, DestroyCallBack)
								   : l_Player.PlayUI(l_Path, i_Parent, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, DestroyCallBack);
			if (l_Handle != -1) {
				m_MoviePlayer.Add(l_Player);
			}
			return l_Handle;
		}

		/// <summary>
		/// UI用ムービー(メモリ上の物)を再生する
		/// </summary>
		/// <param name="i_FilePath"> 再生するファイルのパス</param>
		/// <param name="i_Parent"> ムービーの為にインスタンス化するゲームオブジェクトの親</param>
		/// <param name="i_Volume"> 音量(0～1)</param>
		/// <param name="i_bLoop"> ループするか</param>
		/// <param name="i_PlayStartCallBack"> 再生開始時のコールバック</param>
		/// <param name="i_PlayEndCallBack"> 再生終了時のコールバック</param>
		/// <returns>プレイヤーに割り振られるハンドル: -1=エラー</returns>
		static public long PlayUIMemory(string i_FilePath, Transform i_Parent, float i_Volume = 1.0f, bool i_bLoop = false, System.Action i_PlayStartCallBack = null, System.Action i_PlayEndCallBack = null) {
			if (m_Instance != null) {
				return m_Instance._PlayUI(true, i_FilePath, i_Parent, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack);
			}
			return -1;
		}

		/// <summary>
		/// 再生停止
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public void Stop(long i_Handle) {
			m_Instance?._Stop(i_Handle);
		}

		/// <summary>
		/// 再生停止
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public void _Stop(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.Stop();
				// Removed right away so later handle lookups fail even before the destroy callback
				// fires.
				m_MoviePlayer.Remove(l_Player);
			}
		}

		/// <summary>
		/// 再生中か
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public bool IsPlaying(long i_Handle) {
			if (m_Instance == null) {
				return false;
			}
			return m_Instance._IsPlaying(i_Handle);
		}
		/// <summary>
		/// 再生中か
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public bool _IsPlaying(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.IsPlaying();
			}
			return false;
		}

		/// <summary>
		/// ステータスを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public Player.Status GetStatus(long i_Handle) {
			if (m_Instance == null) {
				// Unknown handles and a missing manager both report Stop, so callers cannot tell
				// them apart.
				return Player.Status.Stop;
			}
			return m_Instance._GetStatus(i_Handle);
		}
		/// <summary>
		/// ステータスを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public Player.Status _GetStatus(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.GetStatus();
			}
			return Player.Status.Stop;
		}

		/// <summary>
		/// ポーズ(停止・開始)する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Sw"> true = ポーズ せぬ = 開始</param>
		static public void Pause(long i_Handle, bool i_Sw) {
			m_Instance?._Pause(i_Handle, i_Sw);
		}
		/// <summary>
		/// ポーズ(停止・開始)する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Sw"> true = ポーズ せぬ = 開始</param>
		public void _Pause(long i_Handle, bool i_Sw) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.Pause(i_Sw);
			}
		}

		/// <summary>
		/// 音量を設定する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Volume">音量</param>
		static public void SetVolume(long i_Handle, float i_Volume) {
			m_Instance?._SetVolume(i_Handle, i_Volume);
		}
		/// <summary>
		/// 音量を設定する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Volume">音量</param>
		public void _SetVolume(long i_Handle, float i_Volume) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetVolume(i_Volume);
			}
		}

		/// <summary>
		/// スピードを設定する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Speed">再生スピード 1.0f = 通常</param>
		static public void SetSpeed(long i_Handle, float i_Speed) {
			m_Instance?._SetSpeed(i_Handle, i_Speed);
		}
		/// <summary>
		/// スピードを設定する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <param name="i_Speed">再生スピード 1.0f = 通常</param>
		public void _SetSpeed(long i_Handle, float i_Speed) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetSpeed(i_Speed);
			}
		}


		/// <summary>
		/// 総時間を取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public long GetTotalTime(long i_Handle) {
			if (m_Instance != null) {
				return m_Instance._GetTotalTime(i_Handle);
			}
			// 0 is returned both for no manager and for an unknown handle.
			return 0;
		}
		/// <summary>
		/// 総時間を取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public long _GetTotalTime(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.GetTotalTime();
			}
			return 0;
		}

		/// <summary>
		/// 再生時間を取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <returns>再生時間</returns>
		static public long GetPlayTime(long i_Handle) {
			if (m_Instance != null) {
				return m_Instance._GetPlayTime(i_Handle);
			}
			return 0;
		}
		/// <summary>
		/// 再生時間を取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <returns>再生時間</returns>
		public long _GetPlayTime(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.GetPlayTime();
			}
			return 0;
		}

		/// <summary>
		/// 通常サイズで表示にする
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public void SetNormalSizeDraw(long i_Handle) {
			m_Instance?._SetNormalSizeDraw(i_Handle);
		}

		/// <summary>
		/// 通常サイズで表示にする
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public void _SetNormalSizeDraw(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetNormalSizeDraw();
			}
		}

		/// <summary>
		/// 親のサイズで表示する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public void SetParentSizeDraw(long i_Handle) {
			m_Instance?._SetParentSizeDraw(i_Handle);
		}
		/// <summary>
		/// 親のサイズで表示する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public void _SetParentSizeDraw(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetParentSizeDraw();
			}
		}

		/// <summary>
		/// スクリーンのサイズで表示にする
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public void SetFullScreenSizeDraw(long i_Handle) {
			m_Instance?._SetFullScreenSizeDraw(i_Handle);
		}
		/// <summary>
		/// スクリーンのサイズで表示にする
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public void _SetFullScreenSizeDraw(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetFullScreenSizeDraw();
			}
		}

		/// <summary>
		/// スクリーンに収まるように表示する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public void SetMatchSizeDraw(long i_Handle) {
			m_Instance?._SetMatchSizeDraw(i_Handle);
		}
		/// <summary>
		/// スクリーンに収まるように表示する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public void _SetMatchSizeDraw(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				l_Player.SetMatchSizeDraw();
			}
		}

		/// <summary>
		/// 描画タイプを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public CMoviePlayer.DrawType GetDrawType(long i_Handle) {
			if (m_Instance != null) {
				return m_Instance._GetDrawType(i_Handle);
			}
			// None marks a missing manager or handle; real players return their current draw type.
			return CMoviePlayer.DrawType.None;
		}
		/// <summary>
		/// 描画タイプを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public CMoviePlayer.DrawType _GetDrawType(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.NowDrawType;
			}
			return CMoviePlayer.DrawType.None;
		}

		/// <summary>
		/// 本来表示されるサイズを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public Vector2 GetOriginalDispSize(long i_Handle) {
			if (m_Instance != null) {
				return m_Instance._GetOriginalDispSize(i_Handle);
			}
			return Vector2.zero;
		}
		/// <summary>
		/// 本来表示されるサイズを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public Vector2 _GetOriginalDispSize(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.GetOriginalDispSize();
			}
			return Vector2.zero;
		}

		/// <summary>
		/// プレイゲームオブジェクトを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		static public GameObject GetPlayGameObject(long i_Handle) {
			if (m_Instance == null) {
				return null;
			}
			return m_Instance._GetPlayGameObject(i_Handle);
		}
		/// <summary>
		/// プレイゲームオブジェクトを取得する
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		public GameObject _GetPlayGameObject(long i_Handle) {
			CMoviePlayer l_Player = _SearchPlayer(i_Handle);
			if (l_Player != null) {
				return l_Player.PlayGameObject;
			}
			return null;
		}

		/// <summary>
		/// ムービープレーヤーを探す
		/// </summary>
		/// <param name="i_Handle">プレイヤーに割り振られるハンドル</param>
		/// <returns>見つけたムービープレーヤー</returns>
		public CMoviePlayer _SearchPlayer(long i_Handle) {
			// Returns the first match by handle. If handles repeat, later players with the same
			// handle are unreachable.
			return m_MoviePlayer.Find((a) => {
				return a.m_Handle == i_Handle;
			});
		}
	}

	/// <summary>
	/// Attached alongside a player so that destroying its object reports back through the callback
	/// and the manager stops tracking it.
	/// </summary>
	public class CMovieDestroy : MonoBehaviour
	{
		private CMoviePlayer m_Player;
		private System.Action<CMoviePlayer> m_CallBack;

		public void Initialize(CMoviePlayer i_MoviePlayer) {
			m_Player = i_MoviePlayer;
		}

		public void SetCallBack(System.Action<CMoviePlayer> i_CallBack) {
			m_CallBack = i_CallBack;
		}

		void OnDestroy() {
			// Does nothing if SetCallBack was never called. m_Player may still be null if
			// Initialize was skipped.
			m_CallBack?.Invoke(m_Player);
		}
	}
}
