/*
 * Turns a file name into two MD5 digests salted with a constant key: a lowercase hex name under
 * which the file is stored, and a 16-byte key that Decrypt XORs over the data in place. Only the
 * name without directory or extension counts, so "a.webp" and "dir/a.png" give the same results.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Obdanor
{
	public static class EncryptWebp
	{
		//シークレットキー
		private const string SecretKey = "YOUR_SECRET_KEY";

		/// <summary>
		/// ファイルの暗号化されたファイル名を返す
		/// </summary>
		/// <param name="origin">元のファイル名</param>
		/// <returns></returns>
		public static string GetFileName(string origin)
		{
			// The key goes before the name here and after it in GetScrambleKey, so the stored name
			// and the XOR key differ for the same file.
			string source = SecretKey + Path.GetFileNameWithoutExtension(origin);
			string hash = "";
			using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
			{
				// Encoding.ASCII turns each non-ASCII character into '?', so names that differ
				// only in such characters hash the same.
				byte[] bs = md5.ComputeHash(Encoding.ASCII.GetBytes(source));
				StringBuilder stringbuilder = new StringBuilder();
				foreach (byte b in bs)
				{
					// "x2" writes each of the 16 bytes as two lowercase hex digits, so the result
					// is always 32 characters.
					stringbuilder.Append(b.ToString("x2"));
				}
				hash = stringbuilder.ToString();
			}
			return hash;
		}
		/// <summary>
		/// ファイルのデータの復号化に必要なScrambleKeyを返す
		/// </summary>
		/// <param name="origin">元のファイル名</param>
		/// <returns></returns>
		public static byte[] GetScrambleKey(string origin)
		{
			string source = Path.GetFileNameWithoutExtension(origin) + SecretKey;
			byte[] key = null;
			using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
			{
				key = md5.ComputeHash(Encoding.ASCII.GetBytes(source));
			}
			return key;
		}
		/// <summary>
		/// 復号化を行う
		/// </summary>
		/// <param name="data">ファイルの中身</param>
		/// <param name="origin">元のファイル名</param>
		public static void Decrypt(byte[] data, string origin)
		{
			// バイト配列を暗号化するのに使用するキーの取得
			byte[] scramble_key = GetScrambleKey(origin);
			int datalength = data.Length;
			int p = 0;
			while (datalength > 0)
			{
				// The data is walked in blocks of 16 bytes, with the key restarting at index 0 for
				// each block; 40 bytes give blocks of 16, 16 and 8, and the last block uses key
				// bytes 0 to 7.
				int num   = datalength > 16 ? 16 : datalength;
				int count = 0;
				while (count < num)
				{
					// XOR is its own inverse, so the same pass would also encrypt; an empty array
					// never enters the loop.
					data[p] ^= scramble_key[count];
					count++;
					p++;
				}
				datalength -= num;
			}
		}
	}
}
