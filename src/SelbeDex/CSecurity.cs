/*
 * Turns data into a versioned text form and back. Encry compresses with CZlib, scrambles each byte
 * with two values from a CRandom seeded by the compressed length, Base64-encodes the result and
 * prefixes a three-digit version. DecryptBin reads that prefix and reverses the steps of that
 * version; the Decrypt and DecryptBin overloads all end in the string form and return null when
 * the input can't be read. MD5 hex hashing and letter rotation sit alongside.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SelbeDex {
	/// <summary>
	/// セキュリティ関連
	/// </summary>
	public class CSecurity {

		/// <summary>
		/// 暗号バージョン
		/// </summary>
		private const string ENCRYPTION_VERSION = "002";


		// 暗号化の鍵
		private const int ENCRYPTION_KEY_NUMBER = 9139450;

		/// <summary>
		/// ROT13変換テーブル
		/// </summary>
		private static char[] tbl = "NOPQRSTUVWXYZABCDEFGHIJKLM".ToCharArray();

		/// <summary>
		/// 文字列をMD5に変換
		/// </summary>
		/// <param name="i_StringData">文字列データ</param>
		/// <returns>暗号化した文字列</returns>
		public static string EncodeMD5(string i_StringData) {
			// The string is hashed as its UTF-8 bytes.
			return EncodeMD5(Encoding.UTF8.GetBytes(i_StringData));
		}

		/// <summary>
		/// バイナリをMD5に変換
		/// </summary>
		/// <param name="i_ByteData">バイナリデータ</param>
		/// <returns>暗号化した文字列</returns>
		public static string EncodeMD5(byte[] i_ByteData) {
			MD5CryptoServiceProvider lMd5 = new MD5CryptoServiceProvider();
			byte[] lByteData = lMd5.ComputeHash(i_ByteData);
			StringBuilder lSb = new StringBuilder();
			for (int n = 0; n < lByteData.Length; n++) {
				// "x2" writes each digest byte as two lowercase hex digits, for example 0x0A
				// becomes "0a", so a 16-byte MD5 digest gives 32 characters.
				lSb.Append(lByteData[n].ToString("x2"));
			}
			lMd5.Clear();

			return lSb.ToString();
		}

		/// <summary>
		/// 暗号ROT13を変換
		/// </summary>
		/// <param name="i_StringData">文字列データ</param>
		/// <returns>暗号化した文字列</returns>
		public static string ConvertRot13(string i_StringData) {
			// Characters other than ASCII letters pass through unchanged.
			char[] lCharaArray = i_StringData.ToCharArray();
			for (int i = 0; i < lCharaArray.Length; i++) {
				lCharaArray[i] = _ConvertRot13(lCharaArray[i]);
			}
			return new string(lCharaArray);
		}

		/// <summary>
		/// 暗号ROT13を変換（指定したキャラクターのみ変換)
		/// </summary>
		/// <param name="i_CharaData">キャラクターデータ</param>
		/// <returns>暗号化した文字列</returns>
		private static char _ConvertRot13(char i_CharaData) {
			char lChara = i_CharaData;
			if (lChara >= 'A' && lChara <= 'Z') {
				// An uppercase letter is replaced by the tbl entry at its offset from 'A'.
				lChara = tbl[lChara - 'A'];
			} else if (lChara >= 'a' && lChara <= 'z') {
				// A lowercase letter uses the same tbl slot and then adds ' ' (0x20), the gap
				// between ASCII upper and lower case, so it stays lowercase.
				lChara = (char)(tbl[lChara - 'a'] + ' ');
			}
			return lChara;
		}

		/// <summary>
		/// データを暗号化する
		/// </summary>
		/// <param name="i_StringData">文字列データ</param>
		/// <param name="i_Version">未使用</param>
		/// <returns>暗号化した文字列</returns>
		public static string Encry(string i_StringData, string i_Version = "") {
			// i_Version is ignored; output always carries ENCRYPTION_VERSION.
			return Encry(Encoding.UTF8.GetBytes(i_StringData));
		}

		/// <summary>
		/// データを暗号化する
		/// </summary>
		/// <param name="i_ByteData">バイナリデータ</param>
		/// <returns>暗号化した文字列</returns>
		public static string Encry(byte[] i_ByteData) {

			// zip圧縮
			byte[] lEncodeByteData = CZlib.Encode(i_ByteData);

			// 暗号キー作成
			int lEncryKey = lEncodeByteData.Length + (lEncodeByteData.Length & ENCRYPTION_KEY_NUMBER);

			// 乱数発生
			CRandom lRandom = new CRandom();
			// The seed depends only on the compressed length and the constant, so DecryptBin can
			// rebuild it from the length of the Base64-decoded bytes.
			lRandom.SetSeed((uint)lEncryKey);

			// byteを1バイトずつ操作
			for (int i = 0; i < lEncodeByteData.Length; ++i) {
				// Two draws per byte in a fixed order; the version 2 decoder must draw in the same
				// order to get the same keys.
				byte lKey = (byte)(lRandom.Rand() & 0xFF);
				byte lKey2 = (byte)(lRandom.Rand() & 0xFF);
				// This XORs, then adds, and the cast keeps the low 8 bits. Example: byte 0x10, key
				// 0x03, key2 0xFF gives 0x13 + 0xFF = 0x112, which is stored as 0x12.
				lEncodeByteData[i] = (byte)((lEncodeByteData[i] ^ lKey) + lKey2);
			}

			// Base64化
			string lEncodeData = CString.EncodeBase64(lEncodeByteData);

			// バージョンを文字列の先頭に追加
			return ENCRYPTION_VERSION + lEncodeData;
		}

		/// <summary>
		/// データを復号する（バージョンでお任せ）
		/// </summary>
		/// <param name="i_StringData">文字列データ</param>
		/// <returns>復号した文字列</returns>
		public static string Decrypt(string i_StringData) {
			// A null from DecryptBin is passed on instead of being turned into text.
			byte[] result = DecryptBin(i_StringData);
			if (result != null) {
				return Encoding.UTF8.GetString(result);
			} else {
				return null;
			}
		}

		/// <summary>
		/// データを復号する（バージョンでお任せ）
		/// </summary>
		/// <param name="i_ByteData">バイナリデータ</param>
		/// <returns>復号した文字列</returns>
		public static string Decrypt(byte[] i_ByteData) {
			// The bytes are taken as the UTF-8 text of the versioned string.
			byte[] result = DecryptBin(Encoding.UTF8.GetString(i_ByteData));
			if (result == null) {
				return null;
			}
			return Encoding.UTF8.GetString(result);
		}

		/// <summary>
		/// データを復号する（バージョンでお任せ）
		/// </summary>
		/// <param name="i_ByteData">バイナリデータ</param>
		/// <returns>復号したバイナリ</returns>
		public static byte[] DecryptBin(byte[] i_ByteData) {
			return DecryptBin(Encoding.UTF8.GetString(i_ByteData));
		}

		/// <summary>
		/// データを復号する（バージョンでお任せ）
		/// </summary>
		/// <param name="i_StringData">文字列データ</param>
		/// <returns>復号したバイナリ</returns>
		public static byte[] DecryptBin(string i_StringData) {
			// 最低文字数以下
			if (i_StringData.Length < 3) {
				// 空を返す
				return null;
			}

			// 先頭バージョンを分離
			string lVersionStr = i_StringData.Substring(0, 3);
			int lVersion = 0;
			// The first three characters must parse as an integer; for example "002" gives version
			// 2. Otherwise the method returns null.
			if (!int.TryParse(lVersionStr, out lVersion)) {
				// 空を返す
				return null;
			}
			string lStringData = i_StringData.Substring(3);

			byte[] lEncodeByteData = null;

			if (lVersion == 1) {
				// Base64を戻す
				byte[] lEncodeBase64ByteData = CString.DecodeBase64(lStringData);
				// DecodeBase64 returns null on malformed input, which ends the method here.
				if (lEncodeBase64ByteData == null) {
					return null;
				}

				// 暗号キー作成
				int lEncryKey = lEncodeBase64ByteData.Length + (lEncodeBase64ByteData.Length & ENCRYPTION_KEY_NUMBER);

				// 乱数発生
				CRandom lRandom = new CRandom();
				lRandom.SetSeed((uint)lEncryKey);

				// byteを1バイトずつ操作
				for (int i = 0; i < lEncodeBase64ByteData.Length; ++i) {
					byte lKey = (byte)(lRandom.Rand() & 0xFF);
					// Version 1 draws once per byte and stores the bitwise NOT of the XOR.
					lEncodeBase64ByteData[i] = (byte)~(lEncodeBase64ByteData[i] ^ lKey);
				}

				// zip戻し処理
				lEncodeByteData = CZlib.Decode(lEncodeBase64ByteData);

			} else if (lVersion == 2) {

				//	Base64を戻す（先頭バージョン抜いての処理）
				byte[] lEncodeBase64ByteData = CString.DecodeBase64(lStringData);
				if (lEncodeBase64ByteData == null) {
					return null;
				}

				// 乱数発生
				CRandom lRandom = new CRandom();
				// This uses the same seed formula as Encry, computed on the decoded length.
				lRandom.SetSeed((uint)(lEncodeBase64ByteData.Length + (lEncodeBase64ByteData.Length & ENCRYPTION_KEY_NUMBER)));
				
				// byteを1バイトずつ操作
				for (int i = 0; i < lEncodeBase64ByteData.Length; ++i) {
					var key = (byte)(lRandom.Rand() & 0xFF);
					var key2 = (byte)(lRandom.Rand() & 0xFF);
					// This undoes Encry's step in reverse. Example: 0x12 - 0xFF = -237, XOR 0x03
					// keeps the low byte 0x13 ^ 0x03, and the byte cast gives back 0x10.
					lEncodeBase64ByteData[i] = (byte)((lEncodeBase64ByteData[i] - key2) ^ key);
				}

				// zip戻し処理
				lEncodeByteData = CZlib.Decode(lEncodeBase64ByteData);
				
			}else if (lVersion == 3) {
				// ドロップアウトインシデント対応によって追加

				// すべて逆順解読化でRot13で解読
				byte[] lEncodeBase64ByteData = CString.DecodeBase64(ConvertRot13(string.Join("", lStringData.Reverse())));
				if (lEncodeBase64ByteData == null) {
					return null;
				}
				
				// zip戻し処理
				lEncodeByteData = CZlib.Decode(lEncodeBase64ByteData);
			}

			// A version other than 1, 2 or 3 leaves this null; for known versions it is whatever
			// CZlib.Decode returns.
			return lEncodeByteData;
		}
	}
}
