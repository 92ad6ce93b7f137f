/*
 * Static string helpers: Base64 wrappers that swallow exceptions, UTF-8 conversion that can read a
 * zero-terminated string at an offset, number formatting with group separators, and clean-ups for
 * line breaks, spaces, tag escaping with zero-width spaces and half- to full-width conversion.
 */
using System;
using System.Text;

namespace SelbeDex {
	/// <summary>
	/// 文字列に関するあれこれ操作するクラス
	/// </summary>
	internal class CString {

		/// <summary>
		/// バイナリーデータをBase64に変換して返す
		/// </summary>
		/// <param name="i_ByteData">バイナリデータ</param>
		/// <returns>文字列</returns>
		public static string EncodeBase64(byte[] i_ByteData) {

			// 文字列を取得
			string lStr = "";
			try {
				// Any exception leaves the result as "", so a null array gives an empty string
				// instead of an error.
				lStr = Convert.ToBase64String(i_ByteData);
			}
			catch (Exception) {
			}
			return lStr;
		}

		/// <summary>
		/// 特定の文字列をバイナリーデータに戻す
		/// </summary>
		/// <param name="i_Text">復号する文字列</param>
		/// <returns>復号したバイナリ</returns>
		public static byte[] DecodeBase64(string i_Text) {
			// 文字列をバイナリに戻す
			byte[] lByte = null;
			try {
				// Malformed text gives null instead of an exception; CSecurity.DecryptBin checks
				// for that null.
				lByte = Convert.FromBase64String(i_Text);
			}
			catch (Exception) {
			}
			return lByte;
		}

		/// <summary>
		/// 指定バイナリーをUTF8文字列に変換
		/// </summary>
		/// <param name="i_Buffer">バイナリデータ</param>
		/// <returns>文字列</returns>
		public static string EncodeByteToUtf8(byte[] i_Buffer) {
			return Encoding.UTF8.GetString(i_Buffer);
		}

		/// <summary>
		/// 指定文字列をbyte配列に変換
		/// </summary>
		/// <param name="i_String">文字列</param>
		/// <returns>バイナリ</returns>
		public static byte[] EncodeUtf8ToByte(String i_String) {
			return Encoding.UTF8.GetBytes(i_String);
		}

		/// <summary>
		/// 指定バイナリーをUTF8文字列に変換
		/// </summary>
		/// <param name="i_Buffer">バイナリデータ</param>
		/// <param name="i_Offset">開始場所</param>
		/// <returns>変換した文字列</returns>
		public static string EncodeByteToUtf8(byte[] i_Buffer, int i_Offset) {
			int lSize = 0;
			// The size is thrown away.
			return EncodeByteToUtf8(i_Buffer, i_Offset, ref lSize);
		}

		/// <summary>
		/// 指定バイナリーをUTF8文字列に変換
		/// </summary>
		/// <param name="i_Buffer">バイナリデータ</param>
		/// <param name="i_Offset">開始場所</param>
		/// <param name="i_Size">\0のひとまで</param>
		/// <returns>変換した文字列</returns>
		public static string EncodeByteToUtf8(byte[] i_Buffer, int i_Offset, ref int i_Size) {

			// ‘\0’のところで終端
			int lEndIndex = System.Array.IndexOf(i_Buffer, (byte)0, i_Offset);

			int lCount = 0;

			// Without a zero byte, the rest of the buffer from i_Offset is used.
			if (lEndIndex == -1) {
				i_Size = i_Buffer.Length - i_Offset;
				lCount = i_Size;
			} else {
				// i_Size also counts the terminator, so a caller can step past it. Example:
				// "AB\0C" at offset 0 returns "AB" with i_Size 3.
				i_Size = lEndIndex - i_Offset;
				lCount = i_Size;
				i_Size++;
			}

			// ‘\0’が0バイト目だった場合は無し
			if (lCount <= 0) {
				return "";
			}

			// バイト配列作成
			byte[] lBuffer = new byte[lCount];
			System.Array.Copy(i_Buffer, i_Offset, lBuffer, 0, lCount);

			return Encoding.UTF8.GetString(lBuffer);
		}

		/// <summary>
		/// 指定数字をカンマつきの数字に変換
		/// </summary>
		/// <param name="i_Number">数字</param>
		/// <returns>カンマつきの数字</returns>
		public static string ChangeCommaNumber(int i_Number) {
			// "#,0" inserts the current culture's group separators and prints 0 as "0"; for
			// example 1234567 becomes "1,234,567" with a comma separator.
			return string.Format("{0:#,0}", i_Number);
		}

		/// <summary>
		/// 指定数字をカンマつきの数字に変換
		/// </summary>
		/// <param name="i_Number">Long数字</param>
		/// <returns>カンマつきの数字</returns>
		public static string ChangeCommaNumberL(Int64 i_Number) {
			return string.Format("{0:#,0}", i_Number);
		}

		/// <summary>
		/// 指定文字列の改行を削除
		/// </summary>
		/// <param name="i_Str">除去する文字列</param>
		/// <returns>除去した文字列</returns>
		public static string RemoveCRLF(string i_Str) {
			return i_Str.Replace("\r", "").Replace("\n", "");
		}

		/// <summary>
		/// 指定文字列が空白のみかどうかチェック
		/// </summary>
		/// <param name="i_Str">チェックする文字列</param>
		/// <returns>空白のみならtrue</returns>
		public static bool CheckAllSpace(string i_Str) {
			// An empty string returns true.
			bool lFlg = true;
			int n = 0;

			// 空白以外の文字があるかどうか調査
			int i_maxlen = i_Str.Length;
			for (n = 0; n < i_maxlen; n++) {
				String lStrChek = i_Str.Substring(n, 1);
				// Only ASCII space and U+3000 count as blank; tabs and line breaks make the result
				// false.
				if (lStrChek != " " && lStrChek != "\u3000") {
					lFlg = false;
				}
			}
			return lFlg;
		}

		/// <summary>
		/// タグエスケープの事前処理
		/// </summary>
		/// <param name="i_Str">処理文字列</param>
		/// <returns>事前処理した文字列</returns>
		public static string TagEscapeRemove(string i_Str) {
			// This undoes TagEscape.
			return i_Str.Replace("<\u200B", "<").Replace("\u200B>", ">");
		}

		/// <summary>
		/// 指定文字列にタグエスケープを行う
		/// </summary>
		/// <param name="i_Str">ターゲット文字列</param>
		/// <returns>処理した文字列</returns>
		public static string TagEscape(string i_Str) {
			i_Str = TagEscapeRemove(i_Str);
			return i_Str.Replace("<", "<\u200B").Replace(">", "\u200B>");
		}

		/// <summary>
		/// 指定文字列の半角英文記号を全角英文記号に変換する
		/// </summary>
		/// <param name="i_Str">変換対象の文字列</param>
		/// <returns>変換した文字列</returns>
		public static string Han2Zen(string i_Str) {
			char[] array = i_Str.ToCharArray();

			for (int loop = 0; loop < array.Length; loop++) {
				if ((char)0x0021 <= array[loop] && array[loop] <= (char)0x007E) {
					// This maps printable ASCII 0x21–0x7E onto the fullwidth block from 0xFF01;
					// for example 'A' (0x41) becomes 0xFF21.
					array[loop] = (char)(array[loop] - (char)0x0021 + (char)0xFF01);
				}
				else if (array[loop] == (char)0x0020) {
					// An ASCII space becomes the ideographic space U+3000.
					array[loop] = (char)0x3000;
				}
			}
			return new string(array);
		}
	}
}
