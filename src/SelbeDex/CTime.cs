/*
 * Time helpers: device-clock milliseconds since midnight, Unity time since start, parsing and
 * formatting of "yyyy-MM-dd HH:mm:ss" strings, and conversion to file-time values.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace SelbeDex {

	/// <summary>
	/// 時間管理クラス
	/// </summary>
	public static class CTime {

		/// <summary>
		/// タイム取得（現在の時分秒とミリ秒を１フレームでアップした時間）ー端末の時間です
		/// </summary>
		/// <returns>タイム</returns>
		public static UInt32 GetTimeMillis() {
			// The value is milliseconds since local midnight, from 0 to 86,399,999. Example:
			// 01:02:03.004 gives 3,600,000 + 120,000 + 3,000 + 4 = 3,723,004.
			return (UInt32)((System.DateTime.Now.Hour * 60 * 60 * 1000) + (System.DateTime.Now.Minute * 60 * 1000) + (System.DateTime.Now.Second * 1000) + (System.DateTime.Now.Millisecond * 1));
		}

		/// <summary>
		/// 起動してから何秒経過したかを取得する
		/// </summary>
		/// <returns>現在のタイム</returns>
		public static float GetTimeApp() {
			return Time.time;
		}

		/// <summary>
		/// 指定された文字列から日時を取り出す
		/// </summary>
		/// <param name="i_Str">指定文字列</param>
		/// <param name="i_DefaultValue">指定された文字列が日時でない場合に返す日時</param>
		/// <returns>文字列から取り出した日時</returns>
		public static DateTime GetDate(this string i_Str, DateTime i_DefaultValue = default(DateTime)) {
			DateTime o_DateTime;
			// Only the exact pattern with invariant culture is accepted; anything else returns
			// i_DefaultValue, which is DateTime.MinValue unless given.
			if (DateTime.TryParseExact(i_Str, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out o_DateTime)) {
				return o_DateTime;
			} else {
				return i_DefaultValue;
			}
		}

		/// <summary>
		/// 指定された文字列から日時を取り出す
		/// </summary>
		/// <param name="i_Str">指定文字列</param>
		/// <param name="o_DateTime">文字列から取り出した日時</param>
		/// <returns>文字列から取り出した日時</returns>
		public static bool TryGetDate(string i_Str, out DateTime o_DateTime) {
			return DateTime.TryParseExact(i_Str, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out o_DateTime);
		}

		/// <summary>
		/// 指定された日時を"yyyy-MM-dd HH:mm:ss"の形式で文字列化したものを返します
		/// </summary>
		/// <param name="i_DataTime">指定日時</param>
		/// <returns>日時を文字列化したもの</returns>
		public static string GetDateString(DateTime i_DataTime) {
			return i_DataTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// DateTimeをUTCの計算値に変換する
		/// </summary>
		/// <param name="i_DataTime">時間</param>
		/// <returns>UTC形式</returns>
		public static long GetUtc(DateTime i_DataTime) {
			// The result counts 100-nanosecond intervals in the file-time scale; a Local or
			// Unspecified value is converted to UTC first.
			return i_DataTime.ToFileTimeUtc();
		}

		/// <summary>
		/// DateTimeをUTCの計算値に変換する
		/// </summary>
		/// <param name="i_Str">時間文字列</param>
		/// <returns>時間文字列をDateTimeにして、UTC計算値に変換する</returns>
		public static long GetUtc(string i_Str) {
			// An unparseable string falls back to file time 0, so the result is 0.
			return GetDate(i_Str, DateTime.FromFileTimeUtc(0)).ToFileTimeUtc();
		}
	}
}
