/*
 * Shares pooled List<T> instances per element type through a static ObjectPool, with Clear passed
 * as the release action so a returned list is emptied before it can be handed out again. Every Get
 * should be matched by a Release.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace SelbeDex {

	/// <summary>
	/// Listのデータ構造で使うListをプールして再利用するクラス（各クラス毎にメモリ確保されてしまわないように）
	/// 利用「Get」後は、使用後「Release」する事
	/// </summary>
	internal static class ListPool<T> {

		/// <summary>
		/// Listのプール化を行うためのObjectPool
		/// 引数１：プールから新しくListの領域を取り出す時に利用するデリゲードプロパティ
		/// 引数２：プールにListの領域を返却する時に呼ぶデリゲードプロパティ
		/// </summary>
		private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, Clear);

		/// <summary>
		/// Listのメモリエリアを初期化する
		/// </summary>
		private static void Clear(List<T> l) {
			l.Clear();
		}

		/// <summary>
		/// Listのプールからメモリを取得する
		/// </summary>
		public static List<T> Get() {
			return s_ListPool.Get();
		}

		/// <summary>
		/// 指定のListメモリをプールに帰す
		/// </summary>
		public static void Release(List<T> toRelease) {
			// The list is cleared on release, so the caller must not keep using it afterwards.
			s_ListPool.Release(toRelease);
		}
	}
}
