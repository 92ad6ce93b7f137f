/*
 * Keeps a clock based on server time. Set records a server time together with the device time at
 * that moment, and Get adds the device time elapsed since then to that server time. Init seeds all
 * three fields with device time, so Get returns device time until Set is called.
 */
using SelbeDex;
using System;		// DateTime が使われる
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex
{
	namespace Home
	{
		public class CNowTime
		{
			// サーバー時刻
			private static DateTime m_ServerTime;
			// 端末時刻
			private static DateTime m_ClientTime;
			// 計算された現在時刻（サーバー時刻＋Clientの時間差）
			private static DateTime m_NowTime;

			// 時間の初期化
			public static void Init()
			{
				DateTime dt = System.DateTime.Now;

				m_NowTime = dt;
				m_ClientTime = dt;
				m_ServerTime = dt;
			}

			// サーバー時刻を設定
			public static void Set( DateTime time )
			{
				m_NowTime = m_ServerTime = time;
				m_ClientTime = DateTime.Now;
			}

			// 現在の時間を取得
			public static DateTime Get()
			{
				TimeSpan diff_time = DateTime.Now - m_ClientTime;
				m_NowTime = m_ServerTime.Add( diff_time );
				return m_NowTime;
			}

			// 文字列で来た日時を変換
			// 注意：サーバーの日時表記は環境によって異なるので、変更された場合は適宜整合性を取ること
			public static bool StringToDateTime( string str_date, out DateTime date_time )
			{
				// Slashes become hyphens and underscores become spaces before the string reaches
				// CTime.TryGetDate, whose success flag and out value are returned unchanged.
				str_date = str_date.Replace( "/", "-" );
				str_date = str_date.Replace( "_", " " );

				return CTime.TryGetDate( str_date, out date_time );
			}
		}
	}
}
