/*
 * Reads a pack file that bundles several files into one byte buffer, parses its headers, and lets
 * callers look up each entry's name, size, type, parameters and data region by index or by name.
 * The constructor loads the bytes through CResource.LoadBin and parses them in _Initialize. If
 * loading returns null, no headers are built and m_FileHeader stays null. Each entry's CBinaryData
 * is given the whole buffer together with its own offset and size. Name lookups scan linearly and
 * resolve to index 0 when no name matches.
 */
using System;
using UnityEngine;

namespace SelbeDex
{
	public class CPack
	{
		public enum EFileType
		{
			Bin = 0,
			Png,
			Bmp,
			Webp,
		}

		private class CMainHeader
		{
			public uint m_PackCount;
		}
		private class CFileHeader
		{
			public string m_FileName;
			public string m_BaseName;
			public EFileType m_FileType;
			public byte[] m_Prm = new byte[3];
			public CBinaryData m_Binary = new CBinaryData();
		};

		/// <summary>
		/// Each name field takes a fixed 48 bytes in a file header, however long the stored string
		/// is.
		/// </summary>
		public const int m_PackFileNameMax = 48;	// 拡張子抜きファイル名 + EOF 最大バイト数

		CMainHeader m_MainHeader = new CMainHeader();	// メインヘッダ
		CFileHeader[] m_FileHeader;						// ファイルヘッダ

		// 1byteを取得
		byte GetU8(byte[] i_buffer, int i_Offset)
		{
			return (byte)(i_buffer[i_Offset]);
		}

		// 2byteを取得
		ushort GetU16(byte[] i_buffer, int i_Offset)
		{
			// Little-endian, lowest byte first: the bytes 0x34, 0x12 give 0x1234.
			return (ushort)(i_buffer[i_Offset + 1] << 8 | i_buffer[i_Offset + 0]);
		}

		// 4byteを取得
		uint GetU32(byte[] i_buffer, int i_Offset)
		{
			// Little-endian 32-bit: four bytes with the lowest first.
			return (uint)(i_buffer[i_Offset + 3] << 24 | i_buffer[i_Offset + 2] << 16 | i_buffer[i_Offset + 1] << 8 | i_buffer[i_Offset + 0]);
		}

		public CPack(string i_FileName, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
		{
			// ファイルを読み込む
			byte[] Buffer = CResource.LoadBin(i_FileName, i_AbType);
			if (Buffer == null)
			{
				return;
			}
			_Initialize(Buffer);
		}

		private void _Initialize(byte[] i_Buffer)
		{
			// ロードアドレス取得
			int f_Address = 0;

			// メインヘッダ取得

			// ファイル数
			m_MainHeader.m_PackCount = GetU32(i_Buffer, f_Address);
			// The main header is 32 bytes: a 4-byte count followed by 28 reserved bytes. Each file
			// header is 48+48+4+4+1+3+28 = 136 bytes, so entry i starts at 32 + 136×i.
			f_Address += 4;

			// 予約領域
			f_Address += 28;

			// ファイルヘッダ取得
			m_FileHeader = new CFileHeader[m_MainHeader.m_PackCount];
			// ファイル数分取得
			for (uint i = 0; i < m_MainHeader.m_PackCount; i++)
			{
				m_FileHeader[i] = new CFileHeader();
				CFileHeader f_FileHeader = m_FileHeader[i];

				// Every entry is given the full pack buffer; its own region is described by
				// m_Offset and m_Size.
				f_FileHeader.m_Binary.m_Data = i_Buffer;

				// 拡張子が付いたファイル名
				f_FileHeader.m_FileName = CString.EncodeByteToUtf8(i_Buffer, f_Address);
				f_Address += m_PackFileNameMax;
				// 拡張子を除いたファイル名（ベースファイル名）
				f_FileHeader.m_BaseName = CString.EncodeByteToUtf8(i_Buffer, f_Address);
				f_Address += m_PackFileNameMax;
				// ファイルサイズ
				f_FileHeader.m_Binary.m_Size = GetU32(i_Buffer, f_Address);
				// The start position is stored as an unsigned 32-bit value and cast to int.
				f_Address += 4;
				// ファイル開始位置
				f_FileHeader.m_Binary.m_Offset = (int)GetU32(i_Buffer, f_Address);
				f_Address += 4;
				// ファイルタイプ
				f_FileHeader.m_FileType = (EFileType)GetU8(i_Buffer, f_Address);
				f_Address += 1;
				// ファイル取得パラメータ
				for (int j = 0; j < 3; j++)
				{
					f_FileHeader.m_Prm[j] = GetU8(i_Buffer, f_Address);
					f_Address += 1;
				}

				// 予約領域
				f_Address += 28;
			}
		}

		public CBinaryData GetFileBin(uint i_No)
		{
			return m_FileHeader[i_No].m_Binary;
		}
		public CBinaryData GetFileBin(string i_FileName)
		{
			// An unknown name resolves to entry 0, so call IsFileExist first to tell a miss apart
			// from the first entry.
			return GetFileBin(GetFileNo(i_FileName));
		}

		// ファイル存在確認
		public bool IsFileExist(string i_FileName)
		{
			uint FileNo = 0;
			return _GetFileNo(ref FileNo, i_FileName);
		}

		// 詰まっているファイルの数
		public uint GetFileNumber()
		{
			return m_MainHeader.m_PackCount;
		}

		// ファイル名取得
		public string GetFileName(uint i_No)
		{
			return m_FileHeader[i_No].m_FileName;
		}

		// 拡張子を除いたファイル名（ベースファイル名）取得
		public string GetBaseName(uint i_No)
		{
			return m_FileHeader[i_No].m_BaseName;
		}

		// ファイル名からファイル番号取得
		bool _GetFileNo(ref uint i_No, string i_FileName)
		{
			// Uses an exact, case-sensitive Equals match; with duplicate names, the first match
			// wins.
			for (uint i = 0; i < m_MainHeader.m_PackCount; i++)
			{
				if (i_FileName.Equals(GetFileName(i)))
				{
					i_No = i;
					return true;
				}
			}
			return false;
		}
		// 拡張子を除いたファイル名（ベースファイル名）からファイル番号取得
		bool _GetFileNoBase(ref uint i_No, string i_BaseName)
		{
			for (uint i = 0; i < m_MainHeader.m_PackCount; i++)
			{
				if (i_BaseName.Equals(GetBaseName(i)))
				{
					i_No = i;
					return true;
				}
			}
			return false;
		}


		// ファイル名からファイル番号取得
		public uint GetFileNo(string i_FileName)
		{
			// FileNo stays 0 when no entry matches.
			uint FileNo = 0;
			_GetFileNo(ref FileNo, i_FileName);
			return FileNo;
		}
		// 拡張子を除いたファイル名（ベースファイル名）からファイル番号取得
		public uint GetFileNoBase(string i_BaseName)
		{
			uint FileNo = 0;
			_GetFileNoBase(ref FileNo, i_BaseName);
			return FileNo;
		}


		// ファイルサイズ取得(ファイル番号)
		public uint GetFileSize(uint i_No)
		{
			return m_FileHeader[i_No].m_Binary.m_Size;
		}

		// ファイルサイズ取得
		public uint GetFileSize(string i_FileName)
		{
			return GetFileSize(GetFileNo(i_FileName));
		}

		// ファイルタイプ(ファイル番号)
		public EFileType GetFileType(uint i_No)
		{
			return m_FileHeader[i_No].m_FileType;
		}
		// ファイルタイプ
		public EFileType GetFileType(string i_FileName)
		{
			return GetFileType(GetFileNo(i_FileName));
		}

		// ファイル取得パラメータ(ファイル番号)
		public byte GetPrm(uint i_No, int i_Index)
		{
			return m_FileHeader[i_No].m_Prm[i_Index];
		}
		// ファイル取得パラメータ
		public byte GetPrm(string i_FileName, int i_Index)
		{
			return GetPrm(GetFileNo(i_FileName), i_Index);
		}
	}
}
