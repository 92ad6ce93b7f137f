/*
 * Keeps a sorted list of StreamingAssets file paths read from a Resources text asset and answers
 * lookups with a recursive binary search. Initialize must run before IsExist; until then the list
 * is empty and every lookup is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelbeDex {
	/// <summary>
	/// StramingAssetのファイルパス取得クラス
	/// </summary>
	public class CStreamingAsset {

		/// <summary>
		/// ファイルのパスが格納されている
		/// </summary>
		private static List<string> m_FileList = new List<string>();

		/// <summary>
		/// 初期化
		/// </summary>
		public static void Initialize() {
			_LoadFileList();
		}

		/// <summary>
		/// ファイルが存在するか確認
		/// </summary>
		/// <param name="i_Path">検索文字列</param>
		/// <returns></returns>
		public static bool IsExist(string i_Path) {
			return _Search(i_Path) != -1;
		}

		/// <summary>
		/// ファイルが存在するか確認
		/// </summary>
		/// <param name="i_Path">検索文字列</param>
		/// <returns>存在する場合：インデックス番号</returns>
		private static int _Search(string i_Path) {
			// On an empty list the right bound is -1, so the search ends at once with -1.
			return _Search(i_Path, 0, m_FileList.Count - 1);
		}

		/// <summary>
		/// ファイルが存在するか確認
		/// </summary>
		/// <param name="i_Path">検索文字列</param>
		/// <param name="i_Left">ソート最左値</param>
		/// <param name="i_Right">ソート最右値</param>
		/// <returns>存在する場合：インデックス番号</returns>
		private static int _Search(string i_Path, int i_Left, int i_Right) {

			// 検索範囲が逆転したら見つからなかったものと判断
			if (i_Left > i_Right) {
				return (-1);
			}

			// 中値を求める
			int lMid = (int)((i_Left + i_Right) / 2);
			// The search uses the same culture-aware string ordering as the Sort in _LoadFileList,
			// which binary search depends on. Example: with 5 entries it first checks index 2,
			// then 3..4 if the path sorts after it.
			int lResult = (int)(string.Compare(i_Path, m_FileList[lMid]));
			if (lResult == 0) {
				return lMid;

			} else if (lResult > 0) {
				return _Search(i_Path, lMid + 1, i_Right);

			} else {
				return _Search(i_Path, i_Left, lMid - 1);
			}
		}

		/// <summary>
		/// Streaming Assetに格納されているファイルリストをロードして、リストを生成する
		/// </summary>
		private static void _LoadFileList() {

			// リソースからアセットリストを取得してくる
			TextAsset lTextAsset = Resources.Load<TextAsset>("StreamingAssetFileList");

			// If the asset is missing, the list stays empty.
			if (lTextAsset) {

				// StringReaderで読む
				System.IO.StringReader lReader = new System.IO.StringReader(lTextAsset.text);
				while (lReader.Peek() > -1) {
					string lLine = lReader.ReadLine();
					// Only fully empty lines are skipped. Calling Initialize again appends the
					// lines a second time.
					if (lLine != "") {
						m_FileList.Add(lLine);
					}
				}

				// 二分探索アルゴリズムを使って見つけるのでソートしておく
				m_FileList.Sort();
			}
		}
	}
}
