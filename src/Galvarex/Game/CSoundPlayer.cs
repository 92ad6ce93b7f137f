/*
 * Wraps one cue sheet of the CRI Atom sound library. Load or LoadAsync registers the sheet and
 * keeps its ACB. Each PlayInit call builds a CSoundPlayerHandler with its own player and returns a
 * numeric handle, and PlayStart then begins playback. The stop, pause, volume, speed, fade and
 * query methods find handlers by handle or by cue name. Volume and speed changes are only flagged
 * or queued on the handler; Update applies them and drops handlers whose playback the library
 * reports as removed, so it must be called regularly. Destroy removes the sheet and finalizes
 * every handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Game
{
    public class CSoundPlayer
    {
        /// <summary> キュー名 </summary>
		public string				    m_CueSheetName { get; private set; }

        /// <summary> キュー名(拡張子なし) </summary>
		public string				    m_CueSheetBaseName { get; private set; }

        /// <summary>パラメータ　バンクを読み込んだ時の値</summary>
        public long                     m_Paramater { get; private set; }

		/// <summary>
		/// Shared by every instance, so handle numbers are unique across all players in the
		/// process; it starts at 0 and advances only when a PlayInit call succeeds, which leaves -1
		/// free as the failure value.
		/// </summary>
		private static long				m_HandleCounter		= 0;						///< ハンドリングカウント

		/// <summary>
		/// Reset to 1 by each load call.
		/// </summary>
		public int						m_LondCount;							// 同じものを読み込んだ回数
		private string					m_AcbFilePath;							// ハンドルを管理しているACBファイルのパス
		private CriAtomExAcb			m_Acb;									// ACB
		private CriAtomCueSheet			m_CueSheet;								// キューシート

		private float					m_MasterVol;							// マスターボリューム
		private float					m_OptionVol;							// オプションボリューム

		/// <summary>
		/// One entry per successful PlayInit; entries leave the list in Update once their playback
		/// status is Removed, or at once in StopMoment, but not on Stop.
		/// </summary>
		private List<CSoundPlayerHandler> m_Handler = new List<CSoundPlayerHandler>();	// 再生ハンドル管理

		/// <summary>
		/// Set by the load call and only reported through IsFixed.
		/// </summary>
		private bool					m_bFixed;								// 消していいフラグ

        /// <summary>
        /// Static, so load order is counted across all instances; each finished load takes the
        /// current value and then advances it.
        /// </summary>
        private static long			    m_CueSheetLoadCounter= 0;				// ロードインデックスカウント
		
		/// <summary>
		/// Assigned only when a load finishes, which for LoadAsync is after loading ends, so it
		/// follows completion order rather than call order.
		/// </summary>
		private long				    m_CueSheetLoadIndex;					// ロードした順番
		
		/// <summary>
		/// Stays false until a load finishes; PlayInit returns -1 while it is false.
		/// </summary>
		private	bool				    m_bLoadEnd;                             // ロードの終了確認

		/// <summary>
		/// ロードインデックスの取得
		/// </summary>
		/// <returns></returns>
		public long	GetCueSheetLoadIndex()
		{
			return m_CueSheetLoadIndex;
		}
		

		/// <summary>
		/// 破棄しても良いか
		/// </summary>
		/// <returns></returns>
		public bool IsFixed()
		{
			return m_bFixed;
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_MasterVol">マスターのボリューム</param>
		/// <param name="i_OptionVol">マスターを調整するボリューム</param>
		public CSoundPlayer(float i_MasterVol, float i_OptionVol)
        {
            // Only stores the two volume factors; nothing can be played until Load or LoadAsync
            // has run.
            m_MasterVol = i_MasterVol;
            m_OptionVol = i_OptionVol;
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="i_CueSheetName">キューシートの名前</param>
        /// <param name="i_AcbFilePath">ACBのパス</param>
        /// <param name="i_AwbFilePath">AWBのパス</param>
        /// <param name="i_bFixed">削除フラグ</param>
        /// <param name="i_Paramater">パラメータ　指定バンクをロードした時に使用した値</param>
        public void Load(string i_CueSheetName, string i_AcbFilePath, string i_AwbFilePath, long i_Paramater, bool i_bFixed)
        {
   			m_CueSheetName		= i_CueSheetName;
			// Only the extension is dropped, so "bgm.acb" would give "bgm".
			m_CueSheetBaseName	= System.IO.Path.GetFileNameWithoutExtension( i_CueSheetName );
			m_AcbFilePath		= i_AcbFilePath;
            m_Paramater         = i_Paramater;
			m_bFixed			= i_bFixed;
			m_LondCount			= 1;

			// ローカルファイルから読み込み
			m_CueSheet = CriAtom.AddCueSheet(i_CueSheetName, i_AcbFilePath, i_AwbFilePath, null);
			// The index is taken after the synchronous add returns, then the shared counter
			// advances; the third sheet loaded in the process gets index 2.
			m_CueSheetLoadIndex	= m_CueSheetLoadCounter;
			m_CueSheetLoadCounter++;
			// ローカルから読み込んでAcbファイルパスが返ってこないので入れ込み。
			m_Acb = m_CueSheet.acb;
			m_bLoadEnd			= true;
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="i_CueSheetName">キューシートの名前</param>
        /// <param name="i_AcbFilePath">ACBのパス</param>
        /// <param name="i_bFixed">削除フラグ</param>
        /// <returns></returns>
        public IEnumerator LoadAsync(string i_CueSheetName, string i_AcbFilePath, bool i_bFixed)
        {
            m_CueSheetName = i_CueSheetName;
			m_CueSheetBaseName = System.IO.Path.GetFileNameWithoutExtension(i_CueSheetName);
			m_AcbFilePath = i_AcbFilePath;
			m_bFixed = i_bFixed;
			m_LondCount = 1;

			// ストリーミング再生の場合(awbファイルパスを渡さない)
			m_CueSheet = CriAtom.AddCueSheetAsync(i_CueSheetName, i_AcbFilePath, "");
			// Polls once per frame until the library clears IsLoading, so the caller must run this
			// as a coroutine for the load to complete.
			while (m_CueSheet.IsLoading == true)
			{
				yield return null;
			}

			m_CueSheetLoadIndex = m_CueSheetLoadCounter;
			m_CueSheetLoadCounter++;

			// ストリーミング再生の場合はCue単位で登録するため、ACB情報を入力しておく
			// (登録時に取得したacbはnullで返ってくる)
			m_Acb = m_CueSheet.acb;
			m_bLoadEnd = true;
		}


		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{

            // First pass: flush the changes queued on each handler. The speed is written before
            // UpdateAll, so that one UpdateAll call pushes both the new stretch ratio and any new
            // volume.
            foreach(CSoundPlayerHandler handler in m_Handler)
			{
				// 対象サウンドのSpeedが以前と変わってる場合にはSpeedを更新する必要がある
				// ※nextSpeedを直接代入して設定(次のUpdate)のタイミングで更新が入る場合があるので、そうならないよう直接更新しない
				// 以下の通り、再生速度はSpeedをそのまま設定するのではなく、逆数を渡す必要がある
				if( handler.m_NextSpeed != 0 )
				{
					// The stretch ratio is the reciprocal of the speed: a stored speed of 2.0
					// gives a ratio of 0.5, and 0.5 gives 2.0. Zero marks "nothing pending", which
					// works because SetSpeed never stores less than 0.5.
					handler.m_AtomExPlayer.SetDspTimeStretchRatio(1/handler.m_NextSpeed);
					handler.m_NextSpeed = 0;
				}
				
				if( handler.m_bUpdate == true )
				{
                    handler.m_AtomExPlayer.UpdateAll();
					handler.m_bUpdate = false;
				}
			}
			// 破棄できる状態の物を対象とする。
			int unique_counter = 0;
			// Second pass: remove finished handlers. Each scan stops at the first Removed entry,
			// finalizes it and deletes it; the loop ends when a full scan finds nothing.
			while (true)
			{
				// Re-read on every scan, so the bound matches the list after the previous removal.
				int default_length = m_Handler.Count;
				bool break_flag = false;

                for (int n = unique_counter; n < default_length; n++)
                {
                    if (m_Handler[n].m_AtomExPlayback.status == CriAtomExPlayback.Status.Removed)
					{
						m_Handler[n].Final();
						m_Handler.RemoveAt(n);
						// The next scan resumes at this same index, because RemoveAt shifted the
						// following entry into it. With statuses [Playing, Removed, Removed,
						// Playing], scan 1 removes index 1, scan 2 starts at 1 and removes the
						// shifted entry, and scan 3 from 1 finds nothing.
						unique_counter = n;
						break_flag = true;
						break;
					}
                }

				if (break_flag == false)
				{
					break;
				}
			}

		}


		/// <summary>
		/// 再生
		/// 再生開始
		/// </summary>
		/// <param name="i_CueName">Cueシートに格納されている名前</param>
		/// <param name="i_bLoop">ループするかどうか</param>
		/// <returns>ハンドリングナンバー</returns>
		public long PlayInit(string i_CueName, bool i_bLoop)
		{

			// Returns -1 and creates nothing if no sheet has loaded, the cue name is not in the
			// ACB, or loading has not finished.
			if( m_Acb == null )
			{
				return (-1);
			}
			// 存在しないキューがリクエストされている場合は無視
			if( m_Acb.Exists(i_CueName) == false )
			{
				return(-1);
			}
			
			if( m_bLoadEnd == false )
			{
				return -1;
			}

			// Each playback gets a fresh handler with its own player and voice pool, numbered from
			// the shared counter.
			CSoundPlayerHandler handler = new CSoundPlayerHandler();
			handler.Initialize(m_HandleCounter, i_CueName);
            handler.m_AtomExPlayer.SetCue(m_Acb, i_CueName);
			// The effective volume is the handler volume (1 at creation) times the master and
			// option volumes, e.g. 1 × 0.8 × 0.5 = 0.4; SetVolume and _SetVolumeMain use the same
			// product.
			handler.m_AtomExPlayer.SetVolume(handler.m_Volume * m_MasterVol * m_OptionVol);
			handler.m_AtomExPlayer.Loop(i_bLoop);
			handler.m_bLoop = i_bLoop;


			// The handler is only prepared here; sound begins when PlayStart is called with the
			// returned handle.
			m_Handler.Add(handler);

			m_HandleCounter++;

			return handler.m_Number;
		}

		/// <summary>
		/// 再生
		/// 再生開始
		/// </summary>
		/// <param name="i_CueName">Cueシートに格納されている名前</param>
		/// <param name="i_bLoop">ループするかどうか</param>
		/// <param name="i_StartTime">ミリ秒で指定する再生開始位置</param>
		/// <returns>ハンドリングナンバー</returns>
		public long PlayInit(string i_CueName, bool i_bLoop, long i_StartTime)
		{

			// Same checks and setup as the two-argument overload; only the start offset is added.
			if( m_Acb == null )
			{
				return (-1);
			}
			// 存在しないキューがリクエストされている場合は無視
			if( m_Acb.Exists(i_CueName) == false )
			{
				return(-1);
			}
			
			if( m_bLoadEnd == false )
			{
				return -1;
			}

			CSoundPlayerHandler handler = new CSoundPlayerHandler();
			handler.Initialize(m_HandleCounter, i_CueName);
            handler.m_AtomExPlayer.SetCue(m_Acb, i_CueName);
			handler.m_AtomExPlayer.SetVolume(handler.m_Volume * m_MasterVol * m_OptionVol);
			handler.m_AtomExPlayer.Loop(i_bLoop);
			handler.m_bLoop = i_bLoop;

			//再生開始位置の設定はPlay実行前に行う必要がある
			if(i_StartTime > 0)
			{
				// Only a positive offset in milliseconds is applied; 0 or a negative value plays
				// from the beginning.
				handler.m_AtomExPlayer.SetStartTime(i_StartTime);
			}

			m_Handler.Add(handler);

			m_HandleCounter++;

			return handler.m_Number;
		}

		/// <summary>
		/// 再生
		/// 再生開始
		/// </summary>
		/// <param name="i_CueID">Cueシートに格納されているＩＤ</param>
		/// <param name="i_bLoop">ループするかどうか</param>
		/// <returns>ハンドリングナンバー</returns>
		public long PlayInit(int i_CueID, bool i_bLoop)
		{

			if( m_Acb == null )
			{
				return (-1);
			}
			// 存在しないキューがリクエストされている場合は無視
			if( m_Acb.Exists(i_CueID) == false )
			{
				return(-1);
			}
			
			if( m_bLoadEnd == false )
			{
				return -1;
			}

			CSoundPlayerHandler handler = new CSoundPlayerHandler();
			// Cues looked up by ID are named "CueID" plus the number, e.g. "CueID12", so the
			// name-based methods reach them only through that string.
			handler.Initialize(m_HandleCounter, "CueID" + i_CueID);
            handler.m_AtomExPlayer.SetCue(m_Acb, i_CueID);
			handler.m_AtomExPlayer.SetVolume(handler.m_Volume * m_MasterVol * m_OptionVol);
			handler.m_AtomExPlayer.Loop(i_bLoop);

			m_Handler.Add(handler);

			m_HandleCounter++;

			return handler.m_Number;
		}

        /// <summary>
        /// Unknown handles are ignored. Start stores the playback object that the status queries
        /// and Update read.
        /// </summary>
        public void PlayStart(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				handler.Start();
			}
		}

        /// <summary>
        /// 再生開始
        /// </summary>
        /// <param name="i_Handle">ハンドル</param>
        /// <param name="i_Start">再生開始位置(msec)</param>
        public void PlayStart(long i_Handle, long i_Start)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				//再生開始位置の設定はPlay実行前に行う必要がある
				if(i_Start > 0)
				{
					handler.m_AtomExPlayer.SetStartTime(i_Start);
				}

				handler.Start();
			}
		}

        /// <summary>
        /// 停止　全て
        /// </summary>
        public void Stop()
		{
            // Asks every handler to stop but keeps them all in the list; Update drops each one
            // once its playback reports Removed.
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                handler.m_AtomExPlayer.Stop(false);
            }
		}

		/// <summary>
		/// 停止
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		public void Stop(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				handler.m_AtomExPlayer.Stop(false);
			}
		}
		
		
		/// <summary>
		/// 停止
		/// </summary>
		/// <param name="i_CueName">名前</param>
		public void Stop_ByName(string i_CueName)
		{
            // Stops every handler whose name matches, not just the first.
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                if (handler.m_Name == i_CueName)
                {
                    handler.m_AtomExPlayer.Stop(false);
                }
            }
		}


		/// <summary>
		/// 停止(即無音にしたい場合)
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		public void StopMoment(long i_Handle)
		{
			// Unlike Stop, this finalizes the handler and removes it at once instead of waiting
			// for Update; it returns after the match because handle numbers are unique.
			for( int i = 0; i < m_Handler.Count; i++ )
			{
				if( m_Handler[i].m_Number == i_Handle )
				{
					m_Handler[i].m_AtomExPlayer.Stop(true);
					m_Handler[i].Final();
					m_Handler.RemoveAt( i );
					return;
				}
			}
		}
		


		/// <summary>
		/// 再生しているハンドルのリストを取得
		/// </summary>
		/// <returns>ハンドルリスト</returns>
		public List<long> GetPlayHandleList()
		{
            // A new list in creation order, which also holds handlers that have stopped but have
            // not yet been dropped by Update.
            List<long> ret = new List<long>();

			foreach(CSoundPlayerHandler handler in m_Handler)
			{
				ret.Add(handler.m_Number); 
			}

			return ret;
		}


		/// <summary>
		/// 再生中か
		/// </summary>
		/// <returns>true:再生中 false:非再生中</returns>
		public bool IsPlaying()
		{
            // Reads the player status rather than the playback status the other overloads use;
            // Prep counts as playing, and an empty list gives false.
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                CriAtomExPlayer.Status status = handler.m_AtomExPlayer.GetStatus();
                if (status == CriAtomExPlayer.Status.Playing || status == CriAtomExPlayer.Status.Prep)
                {
                    return true;
                }
            }

            return false;
		}
		
		/// <summary>
		/// 再生中か
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <returns>true:再生中 false:非再生中</returns>
		public bool IsPlaying(long i_Handle)
		{
			// An unknown handle gives false, the same as a finished sound.
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
                CriAtomExPlayback.Status status = handler.m_AtomExPlayback.status;
				if (status == CriAtomExPlayback.Status.Playing || status == CriAtomExPlayback.Status.Prep)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// 再生中か
		/// </summary>
		/// <param name="i_CueName">キュー名</param>
		/// <returns>true:再生中 false:非再生中</returns>
		public bool IsPlaying(string i_CueName)
		{
            // True if any handler with this cue name is preparing or playing.
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                if (handler.m_Name == i_CueName)
                {
                    CriAtomExPlayback.Status status = handler.m_AtomExPlayback.status;
                    if (status == CriAtomExPlayback.Status.Playing || status == CriAtomExPlayback.Status.Prep)
                    {
                        return true;
                    }
                }
            }

            return false;
		}
		
		
		/// <summary>
		/// 再生中のキュー名
		/// </summary>
		/// <returns>キュー名</returns>
		public string GetCueName(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				return handler.m_Name;
			}
			// An unknown handle yields an empty string, not null.
			return "";
		}


		/// <summary>
		/// 長さ
		/// </summary>
		/// <param name="i_CueName">キュー名</param>
		/// <returns>時間(msec)</returns>
		public long GetLength(string i_CueName)
		{
			// Requires a loaded sheet, because m_Acb is dereferenced here; returns the cue length
			// from the ACB, or -1 if the cue is not found.
			CriAtomEx.CueInfo cueinfo;
			bool result = m_Acb.GetCueInfo(i_CueName, out cueinfo);

			if( result == true )
			{
				return cueinfo.length;
			}
			return -1;
		}


		/// <summary>
		/// 再生中の時間
		/// </summary>
		/// <returns>時間(samples)</returns>
		public float GetPlayTime(long i_Handle)
		{
			// The result is in seconds: played samples divided by the sample rate, so 96000
			// samples at 48000 Hz gives 2.0.
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				Int64 numberPlayed;
				int playbackSampleRate;
				handler.m_AtomExPlayback.GetNumPlayedSamples(out numberPlayed, out playbackSampleRate);
				// When the library reports -1 for either value the method returns 0; an unknown
				// handle gives -1 instead.
				if( numberPlayed != -1 && playbackSampleRate != -1 )
				{
					return (float)numberPlayed / (float)playbackSampleRate;
				}
				return 0;
			}
			return -1;
		}


		/// <summary>
		/// 一時停止
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		public void Pause(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				handler.m_AtomExPlayer.Pause();
			}
		}


		/// <summary>
		/// 一時停止解除
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		public void Resume(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				handler.m_AtomExPlayer.Resume(CriAtomEx.ResumeMode.AllPlayback);
			}
		}
		

		/// <summary>
		/// 一時停止か
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		public bool IsPause(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				return handler.m_AtomExPlayer.IsPaused();
			}
			return false;
		}
		

		/// <summary>
		/// ボリューム変更
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <param name="i_Vol">ボリューム(0.0 ~ 1.0)</param>
		public void SetVolume(long i_Handle, float i_Vol)
		{
			// Stores the handler's own volume and applies the product with the master and option
			// volumes; m_bUpdate makes the next Update call UpdateAll, so a sound that is already
			// playing picks up the change.
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				handler.m_Volume = i_Vol;
				handler.m_AtomExPlayer.SetVolume(handler.m_Volume * m_MasterVol * m_OptionVol);
				handler.m_bUpdate = true;
			}
		}
		
		/// <summary>
		/// ボリューム取得
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <returns>ボリューム(0.0 ~ 1.0)</returns>
		public float GetVolume(long i_Handle)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			if( handler != null )
			{
				return handler.m_Volume;
			}
			// An unknown handle reads as 0.
			return 0;
		}


		/// <summary>
		/// マスターボリューム変更
		/// </summary>
		/// <param name="i_MasterVol">ボリューム(0.0 ~ 1.0)</param>
		public void SetMasterVolume(float i_MasterVol)
		{
			// Changing a global factor reapplies the volume product to every current handler.
			m_MasterVol = i_MasterVol;
			_SetVolumeMain();
		}


		/// <summary>
		/// オプションボリューム変更
		/// </summary>
		/// <param name="i_OptionVol">ボリューム(0.0 ~ 1.0)</param>
		public void SetOptionVolume(float i_OptionVol)
		{
			m_OptionVol = i_OptionVol;
			_SetVolumeMain();
		}


		/// <summary>
		/// ボリュームメイン処理
		/// </summary>
		private void _SetVolumeMain()
		{
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                handler.m_AtomExPlayer.SetVolume(handler.m_Volume * m_MasterVol * m_OptionVol);
                handler.m_bUpdate = true;
            }
		}
		
		
		/// <summary>
		/// 再生スピード
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <param name="i_Speed">スピード(0.5~2.0)</param>
		public void SetSpeed(long i_Handle, float i_Speed)
		{
			// Clamped to the range 0.5 to 2.0, so 3.0 becomes 2.0 and 0.2 becomes 0.5; the value
			// is only queued and takes effect in the next Update.
			if( i_Speed < 0.5f )
			{
				i_Speed = 0.5f;
			}

			if( i_Speed > 2.0f )
			{
				i_Speed = 2.0f;
			}

			CSoundPlayerHandler handler = SearchHandler(i_Handle);

			if( handler != null )
			{
				handler.m_NextSpeed = i_Speed;
				handler.m_bUpdate = true;
			}
		}
		
		/// <summary>
		/// 再生スピード
		/// </summary>
		/// <param name="i_CueName">キューシート名</param>
		/// <param name="i_Speed">スピード(0.5~2.0)</param>
		public void SetSpeed(string i_CueName, float i_Speed)
		{
			if( i_Speed < 0.5f )
			{
				i_Speed = 0.5f;
			}

			if( i_Speed > 2.0f )
			{
				i_Speed = 2.0f;
			}

            // Queues the speed on every handler with this cue name.
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                if (handler.m_Name == i_CueName)
                {
					handler.m_NextSpeed = i_Speed;
					handler.m_bUpdate = true;
				}
			}
		}


		/// <summary>
		/// ループしているか
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <returns>true:ループしている false:ループしていない</returns>
		public bool IsLoop(long i_Handle)
		{
			// Returns false for an unknown handle or an unreadable format. Otherwise it returns
			// true if looping was requested at PlayInit or the format has a loop region.
			CSoundPlayerHandler handler = SearchHandler(i_Handle);
			CriAtomEx.FormatInfo fmt;

			if( handler != null )
			{
                // パラメータにてLoopを指定している時IsLoopはfalseが返ってくるので独自で取るように対応
                if (handler.m_bLoop == true)
                {
                    return true;
                }
                else if (handler.m_AtomExPlayback.GetFormatInfo(out fmt) == false)
                {
                    return false;
                }
                else if (fmt.loopLength > 0)
                {
                    return true;
                }
			}
			return false;
		}


		/// <summary>
		/// フェードイン設定
		/// </summary>
		/// <param name="i_Handle">属性ハンドル</param>
		/// <param name="i_InTime">フェードイン時間(msec)</param>
		public void FadeInSetting(long i_Handle, int i_InTime)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);

			if( handler != null )
			{
				// フェードを使用するならこの呼び出しが必要
                handler.m_AtomExPlayer.AttachFader();
				// SetCueIndex使用時、CueのフェードパラメータよりもPlayer側のパラメータが優先されます。
				handler.m_AtomExPlayer.SetFadeInTime(i_InTime);
			}
		}


		/// <summary>
		/// フェードアウト設定
		/// </summary>
		/// <param name="i_Handle">属性ハンドル</param>
		/// <param name="i_OutTime">フェードアウト時間(msec)</param>
		public void FadeOutSetting(long i_Handle, int i_OutTime)
		{
			CSoundPlayerHandler handler = SearchHandler(i_Handle);

			if( handler != null )
			{
				// SetCueIndex使用時、CueのフェードパラメータよりもPlayer側のパラメータが優先されます。
				handler.m_AtomExPlayer.SetFadeOutTime(i_OutTime);
			}
		}


		/// <summary>
		/// 存在するか
		/// </summary>
		/// <param name="i_CueName">キューの名前</param>
		public bool Exists( string i_CueName )
		{
			// CueSheetが存在しない場合はfalse
			if( m_Acb == null )
			{
				return false;
			}
			
			return m_Acb.Exists( i_CueName );
		}
		

		
		/// <summary>
		/// Cue情報の一覧を取得します。
		/// </summary>
		/// <returns>Acbに格納されているCue情報の一覧</returns>
		public CriAtomEx.CueInfo[] GetCueList()
		{
			// CueSheetが存在しない場合はnullを返す
			if( m_Acb != null )
			{
				// Returns null, not an empty array, when no sheet is loaded.
				return m_Acb.GetCueInfoList();
			}

			return null;
		}

		
		/// <summary>
		/// 破棄
		/// </summary>
		public void Destroy()
		{
			//指定したキューシートのデータを破棄
            CriAtom.RemoveCueSheet(m_CueSheetName);

			// 再生しているファイルを停止する
            foreach (CSoundPlayerHandler handler in m_Handler)
            {
                // Each handler releases its player and then its voice pool; the list itself is
                // left as it is.
                handler.Final();

				// デストラクト時に Player.Dispose 呼ばないと、メモリリークするかも。
                handler.m_AtomExPlayer.Dispose();
			}
		}


		/// <summary>
		/// 存在しているか(ハンドルから)
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <returns>true:存在している false:存在していない</returns>
		public bool IsExist(long i_Handle)
		{
			if( SearchHandler(i_Handle) == null )
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// ハンドルを抜き出す
		/// </summary>
		/// <param name="i_Handle">ハンドル</param>
		/// <returns>見つかった ハンドラ 見つからなかったときには null</returns>
		public CSoundPlayerHandler SearchHandler(long i_Handle)
		{
			// Linear search; handle numbers are unique, so at most one handler matches.
			return m_Handler.Find(handler => handler.m_Number == i_Handle);
		}


		/// <summary>
		/// ハンドルを抜き出す
		/// </summary>
		/// <param name="i_Name">キュー名</param>
		/// <returns>ハンドラ</returns>
		public CSoundPlayerHandler SearchHandler(string i_Name)
		{
			// Several handlers can share a cue name; Find returns the earliest one still in the
			// list.
			return m_Handler.Find(handler => handler.m_Name == i_Name);
		}

    }
}
