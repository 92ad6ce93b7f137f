using System;
using System.Collections;
#if UNITY_EDITOR
using System.Collections.Generic;
#endif
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SelbeDex {

	/// <summary>
	/// システム系クラス
	/// </summary>
	internal class CSystem {

		/// <summary>
		/// ストップウオッチのメモリ確保サイズ
		/// </summary>
		private const int StopWatchMax = 3;

		/// <summary>
		/// ストップウオッチ保存用メモリ
		/// </summary>
		private static Stopwatch[] StopWatchWork = {
			new Stopwatch(), new Stopwatch(), new Stopwatch()
        };

		/// <summary>
		/// メインスレッドでなければ、エラーを出す
		/// </summary>
		private const bool m_CheckThreadID = false;

		/// <summary>
		/// ログのタグ
		/// </summary>
		private const string LogTagDefault = "[unity.galvarex] ";

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="i_Fps">FPS</param>
		public static void Initialize(int i_Fps, MonoBehaviour i_MonoBehaviour) {
			// FPS設定
			CSystem.SetFps((int)(i_Fps));
			m_MonoBehaviour = i_MonoBehaviour;
		}

		/// <summary>
		/// Returns true if it thinks the current thread is the main thread.
		/// Main thread is where all MonoBehaviors live
		/// </summary>
		/// <returns></returns>
		private static bool IsMainThread() {
			return true;
		}

		/// <summary>
		/// 指定オブジェクトをログ出力する
		/// </summary>
		/// <param name="i_Mes">表示オブジェクト</param>
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void Log(object i_Mes, string i_Tag = LogTagDefault, bool truncated = true) {
			if (IsMainThread() == false) {
				return;
			}

			SmartBeat.SmartBeat.log(string.Format("{0}{1}", i_Tag, i_Mes));
		}

		/// <summary>
		/// 指定オブジェクトをログ出力する
		/// </summary>
		/// <param name="i_Color">指定色</param>
		/// <param name="i_Mes">表示オブジェクト</param>
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void LogColor(object i_Color, object i_Mes, string i_Tag = LogTagDefault) {
			if (IsMainThread() == false) {
				return;
			}
			
			SmartBeat.SmartBeat.log(string.Format("{0}{1}", i_Tag, i_Mes));
		}

		/// <summary>
		/// 指定オブジェクトをエラー出力する
		/// </summary>
		/// <param name="i_Mes">表示オブジェクト</param>
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void LogError(object i_Mes, string i_Tag = LogTagDefault) {
			if (IsMainThread() == false) {
				return;
			}
			
			SmartBeat.SmartBeat.log(string.Format("{0}{1}", i_Tag, i_Mes));
		}

		/// <summary>
		/// 指定オブジェクトを警告出力する
		/// </summary>
		/// <param name="i_Mes">表示オブジェクト</param>
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void LogWarning(object i_Mes, string i_Tag = LogTagDefault) {
			if (IsMainThread() == false) {
				return;
			}
			
			SmartBeat.SmartBeat.log(string.Format("{0}{1}", i_Tag, i_Mes));
		}

		/// <summary>
		/// アサートを行う
		/// </summary>
		/// <param name="i_Condition">アサートを行う条件</param>
		/// <param name="i_Mes">アサート時のメッセージ</param>
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void Assert(bool i_Condition, object i_Mes, string i_Tag = LogTagDefault) {
			if (IsMainThread() == false) {
				return;
			}
			
			SmartBeat.SmartBeat.log(string.Format("{0}{1}", i_Tag, i_Mes));
		}

		/// <summary>
		/// ガベージ処理
		/// </summary>
		public static void GarbageCollection() {
			GC.Collect();
		}

		/// <summary>
		/// ガベージ処理に掛かる全メモリを取得
		/// </summary>
		public static Int64 GcUseTotalMemory() {
			return GC.GetTotalMemory(false);
		}

		/// <summary>
		/// アプリ自身のバージョン情報を取得する
		/// </summary>
		/// <returns>このアプリのバージョン</returns>
		public static string GetAppVersion() {
			return UnityEngine.Application.version;
		}

		/// <summary>
		/// フレームレートを指定する
		/// </summary>
		/// <param name="i_Fps">FPS</param>
		public static void SetFps(int i_Fps) {
			Application.targetFrameRate = i_Fps;
		}

		/// <summary>
		/// フレームレートを取得する
		/// </summary>
		public static int GetFps() {
			return Application.targetFrameRate;
		}

		/// <summary>
		/// 処理速度を参照する単位を１秒当たりから１フレーム当たりに換算する
		/// </summary>
		/// <returns>60FPSを基準とした１フレーム当たりの換算値</returns>
		public static float GetFrameSpeed() {
			float lRate = 60f / GetFps();
			return lRate;
		}

		/// <summary>
		/// 指定URLをブラウザで開く
		/// </summary>
		/// <param name="i_URL">URL</param>
		public static void OpenURL(string i_URL) {
			Application.OpenURL(i_URL);
		}

		/// <summary>
		/// ストップウオッチを開始する
		/// </summary>
		/// <param name="i_Index">ストップウオッチの番号</param>
		public static void StopWatchStart(int i_Index = 0) {

			// 配列サイズを超えたら何もしない
			if (i_Index < 0 || StopWatchMax <= i_Index) {
				return;
			}

			if (StopWatchWork[i_Index].ElapsedMilliseconds == 0) {
				// 初めてなら[Start]
				StopWatchWork[i_Index].Start();
			}
			else {
				// 二度目以降は[Restart]
				StopWatchWork[i_Index].Restart();
			}
		}

		/// <summary>
		/// ストップウオッチを完了してストップウオッチのカウント値を返す
		/// </summary>
		/// <param name="i_Index">ストップウオッチの番号</param>
		/// <returns>計測結果</returns>
		public static Int64 StopWatchStop(int i_Index = 0) {
			Int64 lMilliseconds = 0;

			// 配列サイズを超えたら何もしない
			if (i_Index < 0 || StopWatchMax <= i_Index) {
				return lMilliseconds;
			}

			if (StopWatchWork[i_Index].IsRunning) {
				StopWatchWork[i_Index].Stop();
				lMilliseconds = StopWatchWork[i_Index].ElapsedMilliseconds;
			}
			return lMilliseconds;
		}

		/// <summary>
		/// コルーチン実行
		/// </summary>
		/// <param name="i_Method">コルーチン関数</param>
		public static Coroutine CoroutineStart(IEnumerator i_Method) {
			return CoroutineStart(m_MonoBehaviour, i_Method);
		}

		/// <summary>
		/// コルーチン実行
		/// </summary>
		/// <param name="i_MonoCls">モノビヘイビア</param>
		/// <param name="i_Method">コルーチン関数</param>
		public static Coroutine CoroutineStart(MonoBehaviour i_MonoCls, IEnumerator i_Method) {
			return i_MonoCls.StartCoroutine(i_Method);
		}

		/// <summary>
		/// コルーチン停止
		/// </summary>
		/// <param name="i_Handle">コールチン処理</param>
		public static void CoroutineStop(Coroutine i_Handle) {
			CoroutineStop(m_MonoBehaviour, i_Handle);
		}

		/// <summary>
		/// コルーチン停止
		/// </summary>
		/// <param name="i_MonoCls">モノビヘイビア</param>
		/// <param name="i_Handle">コールチン処理</param>
		public static void CoroutineStop(MonoBehaviour i_MonoCls, Coroutine i_Handle) {
			i_MonoCls.StopCoroutine(i_Handle);
		}
		
		/// <summary>
		/// 指定の処理を遅延実行
		/// </summary>
		/// <param name="i_MonoCls">モノビヘイビア</param>
		/// <param name="i_MethodName">メソッド名前</param>
		/// <param name="i_DelayTime">遅延時間</param>
		public static void MethodDelayCall(MonoBehaviour i_MonoCls, String i_MethodName, float i_DelayTime) {
			i_MonoCls.Invoke(i_MethodName, i_DelayTime);
		}

		/// <summary>
		/// 指定の処理を定期実行
		/// </summary>
		/// <param name="i_MonoCls">モノビヘイビア</param>
		/// <param name="i_MethodName">メソッド名前</param>
		/// <param name="i_DelayTime">遅延時間</param>
		/// <param name="i_RepeatTime">繰り返し時間</param>
		public static void MethodDelayCallRepeat(MonoBehaviour i_MonoCls, String i_MethodName, float i_DelayTime, float i_RepeatTime) {
			i_MonoCls.InvokeRepeating(i_MethodName, i_DelayTime, i_RepeatTime);
		}

		/// <summary>
		/// 遅延実行停止
		/// </summary>
		/// <param name="i_MonoCls">モノビヘイビア</param>
		public static void MethodDelayCallCancel(MonoBehaviour i_MonoCls) {
			i_MonoCls.CancelInvoke();
		}
		
		/// <summary>
		/// 基本のMonoBehaviour
		/// </summary>
		public static MonoBehaviour m_MonoBehaviour = null;
	}
}
