/*
 * Holds the 64-bit tagged value that the script engine uses, and reads a script file header out of
 * a byte buffer. SNumberParam64Bit keeps an 8-byte payload beside three tag bytes. The tags say
 * whether the payload is a parameter index, a number or a string address, and which kind of value
 * it carries. CScriptHeader.Load walks the buffer from a given offset and reads little-endian
 * fields in a fixed order. The flag word it reads early decides which optional sections follow,
 * and it returns the offset just past the header.
 */
using System;
using System.Collections.Generic;

namespace Obdanor.Script.Engine
{
	// スクリプトで使用する64bitデータ.
	public struct SNumberParam64Bit
	{
		// 8バイトデータ.
		public Int64 m_Data;

		// 単体型（EScriptPrmType）.
		private byte m_Format;

		// 式型（EScriptCalcMold）.
		private byte m_Mold;

		// 判別型（EScriptUnitMold）.
		private byte m_Discrimination;

		// パラメータかどうか.
		public bool IsParam() {
			// These checks compare only the discrimination tag; the payload and the other tag
			// bytes are ignored.
			if(this.GetDiscrimination()!=ENumber64Disc.Param) {
				// パラメータではない.
				return(false);
			}
			return(true);
		}

		// 数値データかどうか.
		public bool IsNumber() {
			if(this.GetDiscrimination()!=ENumber64Disc.Number) {
				// 数値ではない.
				return(false);
			}
			return(true);
		}

		// 文字列かどうか.
		public bool IsString() {
			if(this.GetDiscrimination()!=ENumber64Disc.StringAddr) {
				// 文字列ではない.
				return(false);
			}
			return(true);
		}

		// パラメータ（int配列）の式型が同じかチェック.
		public bool CheckParamMold(ENumber64Mold i_Mold) {
			// Both the tag and the mold must match, so a Number whose mold equals i_Mold still
			// returns false.
			if(
				(this.GetDiscrimination()==ENumber64Disc.Param) &&	// パラメータ.
				(this.GetMold()==i_Mold) // 式が一致.
			) {
				// 同一の式型.
				return(true);
			}
			return(false);
		}

		// パラメータの値（Int or Float）チェック.
		public bool IsParamValue() {
			// True only for Int or Float parameters; Bool and String parameters give false.
			if(!this.IsParamInt() && !this.IsParamFloat()) {
				// 該当なし.
				return(false);
			}
			return(true);
		}

		// パラメータ（Int）かどうか.
		public bool IsParamInt() {
			return(CheckParamMold(ENumber64Mold.Int));
		}

		// パラメータ（Float）かどうか.
		public bool IsParamFloat() {
			return(this.CheckParamMold(ENumber64Mold.Float));
		}

		// パラメータ（Bool）かどうか.
		public bool IsParamBool() {
			return(this.CheckParamMold(ENumber64Mold.Bool));
		}

		// パラメータ（String）かどうか.
		public bool IsParamString() {
			return(CheckParamMold(ENumber64Mold.String));
		}

		// Intデータの取得.
		public Int64 GetIntNumber() {
			// Returns the whole 8-byte payload as is, whatever the tags say.
			return(m_Data);
		}

		// Intデータの設定.
		public void SetIntNumber(Int64 i_Num) {
			m_Data = i_Num;
		}

		// Floatデータの取得.
		public float GetFloatNumber() {
			// The float sits in the first four bytes of the payload in machine byte order, the
			// same place SetFloatNumber writes it.
			Byte[] l_Buf = BitConverter.GetBytes(m_Data);
			return(BitConverter.ToSingle(l_Buf,0));
		}

		// Floatデータの設定.
		public void SetFloatNumber(float i_Num) {
			// Only the first four bytes are replaced, so the other four bytes of the old payload
			// survive; GetFloatNumber then reads back i_Num on the same machine.
			Byte[] l_Data = BitConverter.GetBytes(m_Data);
			Byte[] l_Num = BitConverter.GetBytes(i_Num);
			l_Data[0] = l_Num[0];
			l_Data[1] = l_Num[1];
			l_Data[2] = l_Num[2];
			l_Data[3] = l_Num[3];
			m_Data = BitConverter.ToInt64(l_Data,0);
		}

		// 文字列のアドレスを取得.
		public int GetStringAddr() {
			// The cast keeps only the low 32 bits of the payload.
			return((int)m_Data);
		}

		
		// パラメータの配列ナンバーを取得.
		public int GetParamNo()
		{
			return( (int)m_Data );
		}

		// パラメータの配列ナンバーを設定する.
		public void SetParamNo( int i_No )
		{
			// Widening from int sign-extends, so a negative number fills the upper 32 bits with
			// ones.
			m_Data = i_No;
		}


		// 判別情報を設定.
		public void SetInfo(short i_Info) {
			// Packing from low to high bits is 8 bits format, 5 bits mold and 3 bits
			// discrimination; for example 0x2305 gives format 0x05, mold 0x03 and discrimination
			// 1.
			m_Format = (byte)(i_Info&0xff); // 単体型（EScriptPrmType）.
			m_Mold = (byte)((i_Info>>8)&0x1f); // 式型（EScriptCalcMold）.
			m_Discrimination = (byte)((i_Info>>13)&0x7); // 判別型（EScriptUnitMold）.
		}

		// 判別情報を取得.
		public Int16 GetInfo() {
			// Rebuilds the packing that SetInfo splits, so 0x2305 comes back unchanged; a
			// discrimination of 4 or more lands in the Int16 sign bit.
			return((Int16)((m_Discrimination<<13) + (m_Mold<<8) + m_Format));
		}

		// 単体型（EScriptPrmType）.
		public EScriptFpFormatType GetParamFormat() {
			return((EScriptFpFormatType)m_Format);
		}

		// 単体型（EScriptPrmType）.
		public void SetParamFormat(EScriptFpFormatType i_Format) {
			m_Format = (byte)i_Format;
		}

		// 式型（EScriptCalcMold）.
		public ENumber64Mold GetMold() {
			return((ENumber64Mold)m_Mold);
		}

		// 式型（EScriptCalcMold）.
		public void SetMold(ENumber64Mold i_Mold) {
			m_Mold = (byte)i_Mold;
		}

		// 判別型（EScriptUnitMold）.
		public ENumber64Disc GetDiscrimination() {
			return((ENumber64Disc)m_Discrimination);
		}

		// 判別型（EScriptUnitMold）.
		public void SetDiscrimination(ENumber64Disc i_Disc) {
			m_Discrimination = (byte)i_Disc;
		}
	}

	// スクリプトのパラメータオブジェクト.
	internal class CParamValue
	{
		// データ.
		public long m_Int;
		public float m_Float;

		// データの型.
		public ENumber64Mold m_Mold;

		// コンストラクタ.
		public CParamValue() {
			// A new object starts as an Int with both stored values zero.
			m_Mold = ENumber64Mold.Int;
			m_Int = 0;
			m_Float = 0.0f;
		}
	}

	// スクリプトの文字列.
	internal class CScriptString
	{
		// 文字列.
		public string m_Str;

		// コンストラクタ.
		public CScriptString() {
			// Starts empty rather than null.
			m_Str = "";
		}
	}

	// スクリプトシステム内部で使う定数クラス.
	public class CScriptConst
	{
		// ファイルフォーマットのバージョンサイズ.
		public const int ToolVersionSize = 12;

		// ファイル名のサイズ.
		public const int FileNameSize = 32;

		// 使用する関数のレベル最大数（スタックの階層数）.
		public const int FunctionLevel = 64;

		// セキュリティのキーデータ.
		public static readonly byte[] SecurityShuffleKey = new byte[256];
	}

	// スクリプトシステムのファイルヘッダデータ.
	public class CScriptHeaderData
	{
		// チャンク編集.
		public uint m_Chunk;

		// ツールバージョン.
		public string m_ToolVer;

		// ファイルサイズ.
		public uint m_Size;

		// フラグ.
		public uint m_Flag;

		// フラグチェック.
		public bool IsFlag(int i_Type) {
			// i_Type is a bit index; for example, 3 tests the mask 8.
			if( (m_Flag&(1<<i_Type))!=0 ) {
				return(true);
			}
			return(false);
		}
	}

	// スクリプトシステムのファイルヘッダ.
	public class CScriptHeader : CScriptHeaderData
	{
		// 圧縮.
		public struct SCompress {
			public int m_Type;
			public uint m_OriginSize;
			public uint m_EncodeSize;
		}

		// セキュリティ.
		public struct SSecurity {
			public int m_Type;
			public uint m_OriginSize;
			public uint m_EncodeSize;
			public uint m_Verify;
		}

		// ファイル名.
		public string m_FileName;

		// 作成日時年.
		public ushort m_TimeYear;

		// 作成日時月.
		public ushort m_TimeMonth;

		// 作成日時日.
		public ushort m_TimeDay;

		// 作成日時時.
		public ushort m_TimeHour;

		// 作成日時分.
		public ushort m_TimeMinute;

		// 作成日時秒.
		public ushort m_TimeSecond;

		// 作成日時ミリ秒.
		public ushort m_TimeMilliSecond;

		// ファイル番号.
		public ushort m_FileNo;

		// 圧縮.
		public SCompress m_Compress;

		// セキュリティ.
		public SSecurity m_Security;

		// 使用しているファイル名の保存リスト.
		public List<string> m_UseFileName = new List<string>();

		// コマンドラインからのセットアップかどうか.
		public bool m_IsCmdLineInfo { get; set; } = false;

		// 8ビットデータ取得.
		private byte GetU8(byte[] i_Buffer,int i_Offset)
		{
			return(i_Buffer[i_Offset]);
		}

		// 16ビットデータ取得.
		private UInt16 GetU16(byte[] i_Buffer,int i_Offset)
		{
			// Little-endian read: the low byte is at i_Offset, so bytes 0x34 0x12 give 0x1234.
			return((UInt16)((i_Buffer[i_Offset+1]<<8) | i_Buffer[i_Offset]));
		}

		// 32ビットデータ取得.
		private UInt32 GetU32(byte[] i_Buffer,int i_Offset)
		{
			// Little-endian 32-bit read that needs four bytes starting at i_Offset.
			return(((UInt32)i_Buffer[i_Offset+3]<<24) | ((UInt32)i_Buffer[i_Offset+2]<<16) | ((UInt32)i_Buffer[i_Offset+1]<<8) | i_Buffer[i_Offset]);
		}

		// ロード.
		public int Load(byte[] i_Buffer,int i_Offset) {
			// l_CurPos moves forward after each field, and the step order below is the file
			// layout, so reordering steps breaks every later read.
			int l_CurPos = i_Offset;

			// チャンク編集.
			m_Chunk = this.GetU32(i_Buffer,l_CurPos);
			l_CurPos += 4;

			// ツールバージョン.
			m_ToolVer = SelbeDex.CString.EncodeByteToUtf8(i_Buffer,l_CurPos);
			// The version takes a fixed 12 bytes, whatever the length of the decoded string.
			l_CurPos += CScriptConst.ToolVersionSize;

			// ファイルサイズ.
			m_Size = this.GetU32(i_Buffer,l_CurPos);
			l_CurPos += 4;

			// フラグ.
			m_Flag = this.GetU32(i_Buffer,l_CurPos);
			l_CurPos += 4;

			// ファイル名.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.FILENAME)) {
				// An optional section is present only when its flag bit is set; a cleared bit
				// means the section has no bytes, so the position stays put.
				m_FileName = SelbeDex.CString.EncodeByteToUtf8(i_Buffer,l_CurPos);
				l_CurPos += CScriptConst.FileNameSize;
			}

			// 作成日時.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.TIME)) {
				// Seven 16-bit values, 14 bytes in all.
				m_TimeYear = this.GetU16(i_Buffer,l_CurPos); // 作成日時年.
				l_CurPos += 2;
				m_TimeMonth = this.GetU16(i_Buffer,l_CurPos); // 作成日時月.
				l_CurPos += 2;
				m_TimeDay = this.GetU16(i_Buffer,l_CurPos); // 作成日時日.
				l_CurPos += 2;
				m_TimeHour = this.GetU16(i_Buffer,l_CurPos); // 作成日時時.
				l_CurPos += 2;
				m_TimeMinute = this.GetU16(i_Buffer,l_CurPos); // 作成日時分.
				l_CurPos += 2;
				m_TimeSecond = this.GetU16(i_Buffer,l_CurPos); // 作成日時秒.
				l_CurPos += 2;
				m_TimeMilliSecond = this.GetU16(i_Buffer,l_CurPos); // 作成日時ミリ秒.
				l_CurPos += 2;
			}

			// ファイル番号.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.FILE_NO)) {
				m_FileNo = this.GetU16(i_Buffer,l_CurPos); // ファイル番号.
				l_CurPos += 2;
			}

			// 圧縮.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.COMPRESS)) {
				m_Compress.m_Type = (int)this.GetU32(i_Buffer,l_CurPos); // タイプ.
				l_CurPos += 4;
				m_Compress.m_OriginSize = this.GetU32(i_Buffer,l_CurPos); // 圧縮前のサイズ.
				l_CurPos += 4;
				m_Compress.m_EncodeSize = this.GetU32(i_Buffer,l_CurPos); // 圧縮後のサイズ.
				l_CurPos += 4;
				// Moves past 52 more bytes of the compress block without keeping them.
				l_CurPos += 32;
				l_CurPos += 20;
			}

			// セキュリティ.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.SECURITY)) {
				m_Security.m_Type = (int)this.GetU32(i_Buffer,l_CurPos); // タイプ.
				l_CurPos += 4;
				m_Security.m_OriginSize = this.GetU32(i_Buffer,l_CurPos); // 圧縮前のサイズ.
				l_CurPos += 4;
				m_Security.m_EncodeSize = this.GetU32(i_Buffer,l_CurPos); // 圧縮後のサイズ.
				l_CurPos += 4;
				m_Security.m_Verify = this.GetU32(i_Buffer,l_CurPos); // ベリファイ.
				l_CurPos += 4;
				// Moves past 48 more bytes of the security block without keeping them.
				l_CurPos += 48;
			}

			// 使用しているファイル名.
			if(this.IsFlag((int)CScriptCmdDef.E_FLAG.USE_FILE_NAME)) {
				// A 16-bit count is followed by that many strings of varying length.
				UInt16 l_FileCount = this.GetU16(i_Buffer,l_CurPos);
				l_CurPos += 2;
				for(UInt16 J=0;J < l_FileCount;J++) {
					int l_Bytes = 0;
					// Names are appended and the list is not cleared first, so calling Load twice
					// on one object keeps the names from both calls.
					m_UseFileName.Add(SelbeDex.CString.EncodeByteToUtf8(i_Buffer,l_CurPos,ref l_Bytes));
					// Advances by the byte count the decode reports through l_Bytes, since each
					// name has its own length.
					l_CurPos += l_Bytes;
				}
			}

			// コマンドラインからのセットアップかどうか.
			m_IsCmdLineInfo = false;
			// Reset first so the value reflects only this header's flag.
			if(IsFlag((int)CScriptCmdDef.E_FLAG.COMMAND_LINE_INFO)) {
				m_IsCmdLineInfo = true;
			}

			// Offset just past the last section read, where the caller's next read starts.
			return(l_CurPos);
		}
	}
}
