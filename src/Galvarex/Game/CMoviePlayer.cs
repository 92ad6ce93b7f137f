/*
 * Plays one CriMana movie on a GameObject of its own, either as a sprite sized in world units for
 * an orthographic camera or as a RectTransform in the UI. A Play method creates the object and
 * attaches CMovieDestroy so the owner hears when the object goes away. It then starts playback and
 * hands out a handle from a static counter. The owner calls Update every frame: it fires the start
 * callback once, and at the end or on error it destroys the object and fires the end callback. The
 * size methods resize the object from the display size worked out at Play time.
 */
namespace Galvarex.Game
{
	using UnityEngine;
	using CriMana;

	/// <summary>
	/// ムービー1本分のプレーヤー
	/// CMovie が生成し、ハンドルで管理する
	/// </summary>
	public class CMoviePlayer
	{
		/// <summary>
		/// 描画タイプ
		/// </summary>
		public enum DrawType
		{
			None,           // 未設定
			Normal,         // 通常サイズ
			Parent,         // 親のサイズ
			FullScreen,     // スクリーンのサイズ
			Match,          // スクリーンに収まるサイズ
		}

		/// <summary>
		/// Shared by every player. The prefix increment in _Play makes the first handle 1, so -1
		/// never matches a real handle.
		/// </summary>
		static private long m_HandleCount = 0;     // 割り振ったハンドルの数

		/// <summary>
		/// Stays -1 until a Play method has run.
		/// </summary>
		public long m_Handle = -1;                  // プレイヤーに割り振られるハンドル

		private GameObject m_PlayObject = null;    // ムービーのゲームオブジェクト
		private CriManaMovieController m_Controller = null;
		private System.Action m_PlayStartCallBack = null;
		private System.Action m_PlayEndCallBack = null;
		/// <summary>
		/// Makes sure the start callback fires only once.
		/// </summary>
		private bool m_bStarted = false;            // 再生開始のコールバックを呼んだか
		/// <summary>
		/// True after PlayUI. It makes _GetScreenSize use pixels instead of orthographic units.
		/// </summary>
		private bool m_bUI = false;
		private float m_OrthograhpicSize = 0.0f;
		/// <summary>
		/// Size the movie is drawn at for Normal, and the base size for Match. It is set by the
		/// Play method.
		/// </summary>
		private Vector2 m_OriginalDispSize = Vector2.zero;

		/// <summary>描画タイプ</summary>
		public DrawType NowDrawType { get; private set; } = DrawType.None;

		/// <summary>ムービーのゲームオブジェクト</summary>
		public GameObject PlayGameObject { get { return m_PlayObject; } }

		/// <summary>
		/// 再生する(スプライト描画)
		/// </summary>
		/// <returns>ハンドル: -1=エラー</returns>
		public long Play(string i_Path, Transform i_Parent, float i_OrthograhpicSize, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack, System.Action<CMoviePlayer> i_DestroyCallBack)
		{
			m_bUI = false;
			m_OrthograhpicSize = i_OrthograhpicSize;
			GameObject l_Object = new GameObject("Movie");
			l_Object.transform.SetParent(i_Parent, false);
			// 正射影のカメラに画面いっぱいで映る大きさ
			m_OriginalDispSize = new Vector2(i_OrthograhpicSize * 2.0f * Screen.width / Mathf.Max(1, Screen.height), i_OrthograhpicSize * 2.0f);
			CriManaMovieController l_Controller = l_Object.AddComponent<CriManaMovieController>();
			return _Play(l_Object, l_Controller, i_Path, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, i_DestroyCallBack);
		}

		/// <summary>
		/// UI用に再生する
		/// </summary>
		/// <returns>ハンドル: -1=エラー</returns>
		public long PlayUI(string i_Path, Transform i_Parent, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack, System.Action<CMoviePlayer> i_DestroyCallBack)
		{
			m_bUI = true;
			GameObject l_Object = new GameObject("Movie", typeof(RectTransform));
			l_Object.transform.SetParent(i_Parent, false);
			RectTransform l_Parent = i_Parent as RectTransform;
			// When the parent is not a RectTransform, the UI movie takes the screen's pixel size.
			m_OriginalDispSize = l_Parent != null ? l_Parent.rect.size : new Vector2(Screen.width, Screen.height);
			// The UI controller is stored in the base-type field, so _Play and the other methods
			// serve both kinds.
			CriManaMovieController l_Controller = l_Object.AddComponent<CriManaMovieControllerForUI>();
			return _Play(l_Object, l_Controller, i_Path, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, i_DestroyCallBack);
		}

		/// <summary>
		/// UI用にメモリ上のファイルを再生する
		/// </summary>
		/// <returns>ハンドル: -1=エラー</returns>
		public long PlayUIMemory(string i_Path, Transform i_Parent, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack, System.Action<CMoviePlayer> i_DestroyCallBack)
		{
			// 読み込み済みのフルパスから再生する
			return PlayUI(i_Path, i_Parent, i_Volume, i_bLoop, i_PlayStartCallBack, i_PlayEndCallBack, i_DestroyCallBack);
		}

		private long _Play(GameObject i_Object, CriManaMovieController i_Controller, string i_Path, float i_Volume, bool i_bLoop, System.Action i_PlayStartCallBack, System.Action i_PlayEndCallBack, System.Action<CMoviePlayer> i_DestroyCallBack)
		{
			m_PlayObject = i_Object;
			m_Controller = i_Controller;
			m_PlayStartCallBack = i_PlayStartCallBack;
			m_PlayEndCallBack = i_PlayEndCallBack;

			// オブジェクトが破棄されたら CMovie に知らせる
			CMovieDestroy l_Destroy = i_Object.AddComponent<CMovieDestroy>();
			// The destroy hook gets this player and the owner's callback before playback starts.
			l_Destroy.Initialize(this);
			l_Destroy.SetCallBack(i_DestroyCallBack);

			m_Controller.moviePath = i_Path;
			m_Controller.loop = i_bLoop;
			m_Controller.player.SetVolume(i_Volume);
			// Play is requested before the size is set and the handle given. The start callback
			// fires later, from Update, once the status reaches Playing.
			m_Controller.Play();

			// Every new movie starts at Normal size.
			SetNormalSizeDraw();

			m_Handle = ++m_HandleCount;
			return m_Handle;
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <returns>true=再生が終わったので管理から外す</returns>
		public bool Update()
		{
			// 外から破棄された
			if (m_PlayObject == null)
			{
				// When the object was destroyed from outside, neither callback fires; the player
				// only asks to be removed.
				return true;
			}
			Player.Status l_Status = GetStatus();
			// The first Update that sees Playing fires the start callback, and m_bStarted stops it
			// from firing again.
			if (!m_bStarted && l_Status == Player.Status.Playing)
			{
				m_bStarted = true;
				m_PlayStartCallBack?.Invoke();
			}
			if (l_Status == Player.Status.PlayEnd || l_Status == Player.Status.Error)
			{
				// The end callback is taken and cleared before the object is destroyed and before
				// the callback runs, so it runs at most once, even if it calls back into this
				// player.
				System.Action l_EndCallBack = m_PlayEndCallBack;
				m_PlayEndCallBack = null;
				Object.Destroy(m_PlayObject);
				m_PlayObject = null;
				l_EndCallBack?.Invoke();
				return true;
			}
			return false;
		}

		/// <summary>
		/// 停止(終了のコールバックは呼ばない)
		/// </summary>
		public void Stop()
		{
			// Stop destroys the object without calling the end callback. After that, Update
			// reports the player as finished.
			if (m_PlayObject != null)
			{
				m_Controller.Stop();
				Object.Destroy(m_PlayObject);
				m_PlayObject = null;
			}
		}

		/// <summary>
		/// 再生中か(準備中も含む)
		/// </summary>
		public bool IsPlaying()
		{
			Player.Status l_Status = GetStatus();
			// Every status except Stop, PlayEnd and Error counts as playing, preparation included.
			// Once the object is gone, GetStatus reports Stop, so this returns false.
			return l_Status != Player.Status.Stop && l_Status != Player.Status.PlayEnd && l_Status != Player.Status.Error;
		}

		/// <summary>
		/// ステータス
		/// </summary>
		public Player.Status GetStatus()
		{
			if (m_PlayObject == null)
			{
				return Player.Status.Stop;
			}
			return m_Controller.player.status;
		}

		/// <summary>
		/// ポーズ
		/// </summary>
		public void Pause(bool i_Sw)
		{
			if (m_PlayObject != null)
			{
				m_Controller.Pause(i_Sw);
			}
		}

		/// <summary>
		/// 音量
		/// </summary>
		public void SetVolume(float i_Volume)
		{
			if (m_PlayObject != null)
			{
				m_Controller.player.SetVolume(i_Volume);
			}
		}

		/// <summary>
		/// 再生スピード 1.0f = 通常
		/// </summary>
		public void SetSpeed(float i_Speed)
		{
			if (m_PlayObject != null)
			{
				m_Controller.player.SetSpeed(i_Speed);
			}
		}

		/// <summary>
		/// 総時間(マイクロ秒)
		/// </summary>
		public long GetTotalTime()
		{
			if (m_PlayObject == null)
			{
				return 0;
			}
			// player.length is scaled by 1,000,000 to give the unit named in the summary.
			return (long)(m_Controller.player.length * 1000000.0);
		}

		/// <summary>
		/// 再生時間(マイクロ秒)
		/// </summary>
		public long GetPlayTime()
		{
			if (m_PlayObject == null)
			{
				return 0;
			}
			return m_Controller.player.GetTime();
		}

		/// <summary>
		/// 本来表示されるサイズ
		/// </summary>
		public Vector2 GetOriginalDispSize()
		{
			return m_OriginalDispSize;
		}

		/// <summary>
		/// 通常サイズで表示
		/// </summary>
		public void SetNormalSizeDraw()
		{
			_SetSize(DrawType.Normal, m_OriginalDispSize);
		}

		/// <summary>
		/// 親のサイズで表示
		/// </summary>
		public void SetParentSizeDraw()
		{
			if (m_PlayObject == null)
			{
				return;
			}
			NowDrawType = DrawType.Parent;
			// A UI movie is stretched to its parent with full anchors and zero offsets. A sprite
			// movie is reset to scale 1.
			RectTransform l_Rect = m_PlayObject.transform as RectTransform;
			if (l_Rect != null)
			{
				l_Rect.anchorMin = Vector2.zero;
				l_Rect.anchorMax = Vector2.one;
				l_Rect.sizeDelta = Vector2.zero;
				l_Rect.anchoredPosition = Vector2.zero;
			}
			else
			{
				m_PlayObject.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// スクリーンのサイズで表示
		/// </summary>
		public void SetFullScreenSizeDraw()
		{
			_SetSize(DrawType.FullScreen, _GetScreenSize());
		}

		/// <summary>
		/// スクリーンに収まるように表示(縦横比はそのまま)
		/// </summary>
		public void SetMatchSizeDraw()
		{
			Vector2 l_Screen = _GetScreenSize();
			Vector2 l_Size = m_OriginalDispSize;
			if (l_Size.x > 0.0f && l_Size.y > 0.0f)
			{
				// The smaller of the two ratios keeps the aspect ratio and fits both sides.
				// Example: 1920x1080 fitted into 1080x1920 gives a scale of 0.5625, or 1080x607.5.
				float l_Scale = Mathf.Min(l_Screen.x / l_Size.x, l_Screen.y / l_Size.y);
				l_Size *= l_Scale;
			}
			else
			{
				// A zero or negative size falls back to the full screen size.
				l_Size = l_Screen;
			}
			_SetSize(DrawType.Match, l_Size);
		}

		private Vector2 _GetScreenSize()
		{
			if (m_bUI)
			{
				return new Vector2(Screen.width, Screen.height);
			}
			// Same orthographic formula as Play, worked out from the current screen, so a change
			// of screen size since Play is picked up.
			return new Vector2(m_OrthograhpicSize * 2.0f * Screen.width / Mathf.Max(1, Screen.height), m_OrthograhpicSize * 2.0f);
		}

		private void _SetSize(DrawType i_Type, Vector2 i_Size)
		{
			if (m_PlayObject == null)
			{
				return;
			}
			NowDrawType = i_Type;
			RectTransform l_Rect = m_PlayObject.transform as RectTransform;
			if (l_Rect != null)
			{
				// A UI movie is centred with a fixed size in pixels, while a sprite movie uses the
				// size as its local scale.
				l_Rect.anchorMin = new Vector2(0.5f, 0.5f);
				l_Rect.anchorMax = new Vector2(0.5f, 0.5f);
				l_Rect.anchoredPosition = Vector2.zero;
				l_Rect.sizeDelta = i_Size;
			}
			else
			{
				m_PlayObject.transform.localScale = new Vector3(i_Size.x, i_Size.y, 1.0f);
			}
		}
	}
}
