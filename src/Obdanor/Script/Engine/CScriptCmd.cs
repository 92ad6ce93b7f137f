/*
 * Runs the commands of a compiled script binary. Each handler reads its operands at i_Ptr from the
 * byte array held by a CScriptSeq, acts on flags, variables, sound, messages, busts, screens or
 * effects, and returns the next read position. Handlers are found by command id in the _sTbl array
 * through GetCmd. Most operands are 4-byte offsets to expression trees that CScriptNode evaluates,
 * or 10-byte variable references decoded by GetNumberParam. A waiting command calls Quit, keeps
 * its progress in the sequence's wait mode and returns a position stepped back by m_CmdInfoSize;
 * the others call Cont. Init passes four of these readers to CScriptNode.SetDataFunc.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using Galvarex;
using Galvarex.Game;
using Galvarex.Adv;
using Galvarex.Network;
using static Galvarex.Adv.CAdv;

namespace Obdanor.Script.Engine
{
	class CScriptCmd
	{
		//=========================================================================
		/**	
		 *  xlsxデータの並び.
		 */
		//=========================================================================
		private const int XLSX_DATA_VOICE = 0;
		/// <summary>
		/// These indices give the order of the three consecutive strings that GetXlsxData walks:
		/// voice at 0, name at 1, message at 2. The handlers pass the same 0, 1 and 2 as literals.
		/// </summary>
		private const int XLSX_DATA_NAME = 1;
		private const int XLSX_DATA_MESSAGE = 2;

		//=========================================================================
		/**	
		 *  ボイス再生用ハンドル.
		 */
		//=========================================================================
		private static long m_CharaVoicePlayHandle = -1;

        //=========================================================================
        /**	
        *	byte列をU8：符号なし8ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static byte GetU8(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Reads one byte directly, so an index outside the array throws
            // IndexOutOfRangeException. Every reader here fetches the array again through
            // GetBinary on each call and keeps no reference between calls.
            byte[] binary = i_ScrSeq.GetBinary();
            return binary[i_Ptr];
        }

        //=========================================================================
        /**	
        *	byte列をS8：符号あり8ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static sbyte GetS8(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // The cast reinterprets the byte in an unchecked context, so 0xFF reads as -1 and 0x80
            // reads as -128.
            return (sbyte)binary[i_Ptr];
        }

        //=========================================================================
        /**	
        *	byte列をU16：符号なし16ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static ushort GetU16(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // BitConverter decodes in the platform's byte order (see BitConverter.IsLittleEndian)
            // and needs two bytes starting at i_Ptr; if fewer remain it throws ArgumentException.
            // No alignment is required, so odd offsets such as the case count in _JumpSwitch
            // decode normally.
            return BitConverter.ToUInt16(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をS16：符号あり16ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static short GetS16(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Signed counterpart of GetU16. GetNumberParam uses it for the 2-byte info field that
            // follows the 8-byte data.
            return BitConverter.ToInt16(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をU32：符号なし32ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static uint GetU32(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Reads four bytes as unsigned in platform byte order. An offset with fewer than four
            // bytes left throws ArgumentException.
            return BitConverter.ToUInt32(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をS32：符号あり32ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static int GetS32(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Reads the 4-byte signed values that most commands store: jump targets, sequence
            // addresses and the offsets of expression trees. These values are script offsets, and
            // callers turn them into array positions through CScriptSeq.GetAddress before reading
            // there.
            return BitConverter.ToInt32(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をU64：符号なし64ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static ulong GetU64(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Eight bytes in platform byte order, with the same bounds rule as the other
            // BitConverter readers.
            return BitConverter.ToUInt64(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をS64：符号あり64ビット数値で読み取り.
        */
        //=========================================================================
        unsafe private static long GetS64(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Supplies the 8-byte data part of a variable reference in GetNumberParam.
            return BitConverter.ToInt64(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列をF32：32ビット浮動小数点数値で読み取り.
        */
        //=========================================================================
        unsafe private static float GetF32(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            byte[] binary = i_ScrSeq.GetBinary();
            // Interprets four bytes as an IEEE 754 single-precision value. Every bit pattern is
            // accepted, including NaN.
            return BitConverter.ToSingle(binary, i_Ptr);
        }

        //=========================================================================
        /**	
        *	byte列を文字列で読み取り.
        */
        //=========================================================================
        unsafe private static string GetString(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Decodes the string stored at i_Ptr through CString.EncodeByteToUtf8. GetXlsxData
            // steps past each decoded string by its UTF-8 byte length plus one byte.
            return SelbeDex.CString.EncodeByteToUtf8(i_ScrSeq.GetBinary(), i_Ptr);
        }
        //=========================================================================
        /**	
         *	byte列をNumber64で読み取り.
         */
        //=========================================================================
        unsafe private static SNumberParam64Bit
            GetNumberParam(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Decodes a 10-byte variable reference. The first 8 bytes become m_Data and the next 2
            // go to SetInfo, which holds what handlers later query through IsNumber, IsParam,
            // GetMold, GetParamFormat and GetParamNo. This is why every command that takes a
            // target variable skips 8 + 2 bytes before its next operand.
            SNumberParam64Bit rInfo = new SNumberParam64Bit();

            rInfo.m_Data = GetS64(i_Ptr, i_ScrSeq);
            rInfo.SetInfo(GetS16(i_Ptr + 8, i_ScrSeq));

            return rInfo;
        }
        //=========================================================================
        /**	
         *	フラグの参照設定.
         */
        //=========================================================================
        unsafe private static void
            SetFlgParamProc(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Turns a flag on in one of two stores, chosen by the reference's format. Auto goes to
            // the flag set returned by GetAutoVar, and Local goes to this sequence's own m_Flg;
            // any other format changes nothing.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            int prmno = i_Info.GetParamNo();
            EScriptFpFormatType format = i_Info.GetParamFormat();

            // Only flag references are acted on. A literal number, or a reference to a numeric or
            // string variable, returns without touching any flag.
            if (i_Info.IsNumber() || i_Info.IsParamValue() || i_Info.IsParamString())
            {
                return;
            }
            if (format == EScriptFpFormatType.Auto)
            {
                scrseq.GetAutoVar().m_AutoFlg.On(prmno);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                scrseq.m_Flg.On(prmno);
            }
        }

        //=========================================================================
        /**	
         *	フラグの不参照設定.
         */
        //=========================================================================
        unsafe private static void
            DelFlgParamProc(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Mirror of SetFlgParamProc that clears the flag. It uses the same Auto or Local
            // choice and the same early return for references that are not flags.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            int prmno = i_Info.GetParamNo();
            EScriptFpFormatType format = i_Info.GetParamFormat();

            if (i_Info.IsNumber() || i_Info.IsParamValue() || i_Info.IsParamString())
            {
                return;
            }
            if (format == EScriptFpFormatType.Auto)
            {
                scrseq.GetAutoVar().m_AutoFlg.Off(prmno);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                scrseq.m_Flg.Off(prmno);
            }
        }

        //=========================================================================
        /**	
         *	フラグの状態取得.
         */
        //=========================================================================
        unsafe private static bool
            IsFlgParamProc(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Reports a flag's state. Every path that does not reach a flag store yields false,
            // including literals, numeric or string references and an unknown format.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;
            bool ison = false;
            int prmno = i_Info.GetParamNo();
            EScriptFpFormatType format = i_Info.GetParamFormat();

            if (i_Info.IsNumber() || i_Info.IsParamValue() || i_Info.IsParamString())
            {
                return ison;
            }
            if (format == EScriptFpFormatType.Auto)
            {
                ison = scrseq.GetAutoVar().m_AutoFlg.IsOn(prmno);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                ison = scrseq.m_Flg.IsOn(prmno);
            }
            return ison;
        }

        //=========================================================================
        /**	
         *	フラグ操作.
         */
        //=========================================================================
        unsafe private static void
            FlgParamProc(ref SNumberParam64Bit i_BaseInfo, ref SNumberParam64Bit i_SetInfo, object i_Seq)
        {
            // Works out on or off from i_SetInfo and writes it to the flag named by i_BaseInfo. A
            // flag source is read as a flag. Any other source is tested for nonzero in its own
            // mold: integer 3 and float 0.5 turn the flag on, while 0 and 0.0 turn it off.
            bool ison = false;

            if (i_SetInfo.IsParamBool())
            {
                ison = IsFlgParamProc(ref i_SetInfo, i_Seq);
            }
            else
            {
                if (i_SetInfo.GetMold() == ENumber64Mold.Int)
                {
                    if (GetDataInt64(ref i_SetInfo, i_Seq) != 0)
                    {
                        ison = true;
                    }
                }
                else
                {
                    if (GetDataFloat(ref i_SetInfo, i_Seq) != 0)
                    {
                        ison = true;
                    }
                }
            }

            // The target is always written, on or off, so FlgSet and flag arguments overwrite the
            // previous state rather than only setting it.
            if (ison)
            {
                SetFlgParamProc(ref i_BaseInfo, i_Seq);
            }
            else
            {
                DelFlgParamProc(ref i_BaseInfo, i_Seq);
            }
        }

        //=========================================================================
        /**	
         *	文字列設定値を取得.
         */
        //=========================================================================
        unsafe private static string
            GetStringProc(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Reads a string variable by parameter number, from the Auto store or from the
            // sequence's own m_Str. A reference that is not a string, or an unknown format,
            // returns the empty string.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            int prmno = i_Info.GetParamNo();
            EScriptFpFormatType format = i_Info.GetParamFormat();

            if (i_Info.IsNumber() || i_Info.IsParamValue() || i_Info.IsParamBool())
            {
                return "";
            }
            string ret_string = "";
            if (format == EScriptFpFormatType.Auto)
            {
                ret_string = scrseq.GetAutoVar().m_AutoStr.Get(prmno);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                ret_string = scrseq.m_Str.Get(prmno);
            }
            return ret_string;
        }

        //=========================================================================
        /**	
         *	文字列設定.
         */
        //=========================================================================
        unsafe private static void
            SetStringParamProc(ref SNumberParam64Bit i_BaseInfo, string i_SetString, EScriptStrSetType i_Type, object i_Seq)
        {
            // Writes to a string variable. EScriptStrSetType.Set replaces the text, and any other
            // type appends to the current text, so "ab" with "cd" becomes "abcd". Literals and
            // references that are not strings are ignored, and an unknown format writes nothing.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            int prmno = i_BaseInfo.GetParamNo();
            EScriptFpFormatType format = i_BaseInfo.GetParamFormat();

            if (i_BaseInfo.IsNumber() || i_BaseInfo.IsParamValue() || i_BaseInfo.IsParamBool())
            {
                return;
            }
            string new_string;
            if (format == EScriptFpFormatType.Auto)
            {
                if (i_Type == EScriptStrSetType.Set)
                {
                    new_string = i_SetString;
                }
                else
                {
                    new_string = scrseq.GetAutoVar().m_AutoStr.Get(prmno) + i_SetString;
                }
                scrseq.GetAutoVar().m_AutoStr.Set(prmno, new_string);

            }
            else if (format == EScriptFpFormatType.Local)
            {
                if (i_Type == EScriptStrSetType.Set)
                {
                    new_string = i_SetString;
                }
                else
                {
                    new_string = scrseq.m_Str.Get(prmno) + i_SetString;
                }
                scrseq.m_Str.Set(prmno, new_string);
            }
        }

        //=========================================================================
        /**	
         *	変数取得.
         */
        //=========================================================================
        unsafe private static CParamValue
            GetValParamProcMain(ref SNumberParam64Bit i_Info,
             long[] i_IntTopAddr, int i_IntDataMax, float[] i_FloatTopAddr, int i_FloatDataMax, object i_Seq)
        {
            // Picks one element by parameter number from either the integer array or the float
            // array; the reference's mold chooses the array. An index at or above that array's
            // size leaves the returned CParamValue as constructed, so the caller gets its initial
            // fields instead of an exception.
            int parm_no = i_Info.GetParamNo();
            CParamValue ret_val = new CParamValue();

            if (i_Info.GetMold() == ENumber64Mold.Int)       //数値の種類に応じて参照する値を変える
            {
                if (parm_no < i_IntDataMax)
                {
                    ret_val.m_Mold = ENumber64Mold.Int;
                    ret_val.m_Int = i_IntTopAddr[parm_no];
                }
            }
            else
            {
                if (parm_no < i_FloatDataMax)
                {
                    ret_val.m_Mold = ENumber64Mold.Float;
                    ret_val.m_Float = i_FloatTopAddr[parm_no];
                }
            }
            return ret_val;
        }

        //=========================================================================
        /**	
         *	変数取得.
         */
        //=========================================================================
        unsafe private static CParamValue
            GetValParamProc(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Routes a numeric variable reference to the Auto arrays or to the sequence's own
            // m_ValI and m_ValF. Each buffer is passed with its size so GetValParamProcMain can
            // bound the index. Literals, flag and string references, and unknown formats return
            // null.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            EScriptFpFormatType format = i_Info.GetParamFormat();

            if (i_Info.IsNumber() || i_Info.IsParamBool() || i_Info.IsParamString())
            {
                return null;
            }
            CParamValue ret_val = null;
            if (format == EScriptFpFormatType.Auto)
            {
                ret_val = GetValParamProcMain(ref i_Info,
                  scrseq.GetAutoVar().m_AutoValI.GetBuffer(), scrseq.GetAutoVar().m_AutoValI.GetSize(),
                  scrseq.GetAutoVar().m_AutoValF.GetBuffer(), scrseq.GetAutoVar().m_AutoValF.GetSize(), i_Seq);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                ret_val = GetValParamProcMain(ref i_Info,
                    scrseq.m_ValI.GetBuffer(), scrseq.m_ValI.GetSize(),
                    scrseq.m_ValF.GetBuffer(), scrseq.m_ValF.GetSize(), i_Seq);
            }
            return ret_val;
        }

        //=========================================================================
        /**	
         *	参照変数に変数を代入.
         */
        //=========================================================================
        unsafe private static void
            SetValParamProcMain(ref SNumberParam64Bit i_Info, ref SNumberParam64Bit i_Val,
                long[] i_IntTopAddr, int i_IntDataMax, float[] i_FloatTopAddr, int i_FloatDataMax,
                EScriptValSetType i_Type, object i_Seq)
        {
            // Applies one arithmetic update to a numeric variable. The right-hand value comes from
            // another variable or from the literal in i_Val. It is then converted to the target's
            // kind: a float going into an integer target is truncated by the cast (2.7 becomes 2,
            // -2.7 becomes -2), and an integer going into a float target is widened.
            int parm_no = i_Info.GetParamNo();
            long set_val_i = 0;
            float set_val_f = 0;
            // A variable source is read through GetValParamProc. Its result is read through the
            // field that matches the source's mold.
            if (i_Val.IsParam())
            {
                CParamValue pv = GetValParamProc(ref i_Val, i_Seq);
                if (i_Val.GetMold() == ENumber64Mold.Int)
                {
                    set_val_i = pv.m_Int;
                }
                else
                {
                    set_val_f = pv.m_Float;
                }
            }
            else
            {
                if (i_Val.GetMold() == ENumber64Mold.Int)
                {
                    set_val_i = i_Val.GetIntNumber();
                }
                else
                {
                    set_val_f = i_Val.GetFloatNumber();
                }
            }

            if (i_Info.GetMold() == ENumber64Mold.Int)
            {
                // An index beyond the integer array ends the update silently; nothing is written.
                if (parm_no >= i_IntDataMax)
                {
                    return;
                }

                long num = 0;
                if (i_Val.GetMold() == ENumber64Mold.Int)
                {
                    num = set_val_i;
                }
                else
                {
                    num = (long)set_val_f;
                }
                // The operation code is compared case by case, so a code other than Set, Add, Sub,
                // Mul, Dev or Mod leaves the target unchanged. In an unchecked context, integer
                // Add, Sub and Mul wrap on overflow instead of throwing.
                if (i_Type == EScriptValSetType.Set)
                {
                    i_IntTopAddr[parm_no] = num;
                }
                else if (i_Type == EScriptValSetType.Add)
                {
                    i_IntTopAddr[parm_no] += num;
                }
                else if (i_Type == EScriptValSetType.Sub)
                {
                    i_IntTopAddr[parm_no] -= num;
                }
                else if (i_Type == EScriptValSetType.Mul)
                {
                    i_IntTopAddr[parm_no] *= num;
                }
                else if (i_Type == EScriptValSetType.Dev)
                {
                    // Division and modulo by zero are skipped, so the target keeps its value
                    // instead of throwing DivideByZeroException.
                    if (num != 0)
                    {
                        i_IntTopAddr[parm_no] /= num;
                    }
                }
                else if (i_Type == EScriptValSetType.Mod)
                {
                    if (num != 0)
                    {
                        i_IntTopAddr[parm_no] %= num;
                    }
                }
            }
            else
            {
                // Float targets use the same bounds rule: an index past the float array writes
                // nothing.
                if (parm_no >= i_FloatDataMax)
                {
                    return;
                }

                float num = 0;
                if (i_Val.GetMold() == ENumber64Mold.Int)
                {
                    num = set_val_i;
                }
                else
                {
                    num = set_val_f;
                }
                if (i_Type == EScriptValSetType.Set)
                {
                    i_FloatTopAddr[parm_no] = num;
                }
                else if (i_Type == EScriptValSetType.Add)
                {
                    i_FloatTopAddr[parm_no] += num;
                }
                else if (i_Type == EScriptValSetType.Sub)
                {
                    i_FloatTopAddr[parm_no] -= num;
                }
                else if (i_Type == EScriptValSetType.Mul)
                {
                    i_FloatTopAddr[parm_no] *= num;
                }
                else if (i_Type == EScriptValSetType.Dev)
                {
                    if (num != 0)
                    {
                        i_FloatTopAddr[parm_no] /= num;
                    }
                }
                else if (i_Type == EScriptValSetType.Mod)
                {
                    // Float modulo truncates both sides to long first and stores a whole number,
                    // so 7.9 mod 2.5 becomes 7 % 2 = 1. A divisor between -1 and 1 truncates to 0,
                    // which skips the update.
                    long buf = (long)i_FloatTopAddr[parm_no];
                    long mod = (long)num;
                    if (mod != 0)
                    {
                        i_FloatTopAddr[parm_no] = buf % mod;
                    }
                }
            }
        }
        //=========================================================================
        /**	
         *	参照変数に変数を代入.
         */
        //=========================================================================
        unsafe private static void
            SetValParamProc(ref SNumberParam64Bit i_Info, ref SNumberParam64Bit i_Val, 
                EScriptValSetType i_Type, object i_Seq)
        {
            // Chooses the Auto or Local numeric arrays for the target and hands the update to
            // SetValParamProcMain. A literal, flag or string target, or an unknown format, does
            // nothing.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            EScriptFpFormatType format = i_Info.GetParamFormat();

            if (i_Info.IsNumber() || i_Info.IsParamBool() || i_Info.IsParamString())
            {
                return;
            }
            if (format == EScriptFpFormatType.Auto)
            {
                SetValParamProcMain(ref i_Info, ref i_Val,
                  scrseq.GetAutoVar().m_AutoValI.GetBuffer(), scrseq.GetAutoVar().m_AutoValI.GetSize(),
                  scrseq.GetAutoVar().m_AutoValF.GetBuffer(), scrseq.GetAutoVar().m_AutoValF.GetSize(), i_Type, i_Seq);
            }
            else if (format == EScriptFpFormatType.Local)
            {
                SetValParamProcMain(ref i_Info, ref i_Val,
                  scrseq.m_ValI.GetBuffer(), scrseq.m_ValI.GetSize(),
                  scrseq.m_ValF.GetBuffer(), scrseq.m_ValF.GetSize(), i_Type, i_Seq);
            }
        }
        //=========================================================================
        /**	
         *	参照変数に変数を代入.
         */
        //=========================================================================
        unsafe private static void
            SetValParamProc(ref SNumberParam64Bit i_Info, long i_Num,
                EScriptValSetType i_Type, object i_Seq)
        {
            // Wraps a long in a literal Number reference of integer mold so the general overload
            // can apply it. _ChoiceStart and _GetPlayerSex store plain integers this way.
            SNumberParam64Bit sc = new SNumberParam64Bit();
            sc.SetDiscrimination(ENumber64Disc.Number);
            sc.SetMold(ENumber64Mold.Int);
            sc.SetIntNumber(i_Num);
            SetValParamProc(ref i_Info, ref sc, i_Type, i_Seq);
        }
        //=========================================================================
        /**	
         *	参照変数に変数を代入.
         */
        //=========================================================================
        unsafe private static void
            SetValParamProcF(ref SNumberParam64Bit i_Info, float i_Num,
                EScriptValSetType i_Type, object i_Seq)
        {
            // Float counterpart of the wrapper above. It builds a literal of Float mold, so an
            // integer target receives the value truncated.
            SNumberParam64Bit sc = new SNumberParam64Bit();
            sc.SetDiscrimination(ENumber64Disc.Number);
            sc.SetMold(ENumber64Mold.Float);
            sc.SetFloatNumber(i_Num);
            SetValParamProc(ref i_Info, ref sc, i_Type, i_Seq);
        }
        //=========================================================================
        /**	
         *	int型で値取得.
         */
        //=========================================================================
        unsafe private static long
            GetDataInt64(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Resolves a reference to a long. A literal returns its value, with a float literal
            // truncated toward zero. A numeric variable returns its stored value under the same
            // rule. Every other reference, such as a flag or a string, yields 0.
            if (i_Info.IsNumber())
            {
                if (i_Info.GetMold() == ENumber64Mold.Float)
                {
                    return (long)(i_Info.GetFloatNumber());
                }
                else
                {
                    return (i_Info.GetIntNumber());
                }
            }
            else if (i_Info.IsParam() && i_Info.IsParamValue())
            {
                CParamValue pv = GetValParamProc(ref i_Info, i_Seq);
                if (pv.m_Mold == ENumber64Mold.Float)
                {
                    return (long)(pv.m_Float);
                }
                else
                {
                    return (pv.m_Int);
                }
            }
            return 0;
        }

        //=========================================================================
        /**	
         *	int型で値取得.
         */
        //=========================================================================
        unsafe private static int
            GetDataInt32(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Narrows the 64-bit result with an explicit cast, which in an unchecked context keeps
            // the low 32 bits, so 4294967301 becomes 5.
            long ret_val = GetDataInt64(ref i_Info, i_Seq);
            return (int)ret_val;
        }
        //=========================================================================
        /**	
         *	int型で値取得.
         */
        //=========================================================================
        unsafe private static short
            GetDataInt16(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Keeps the low 16 bits in an unchecked context, so 70000 becomes 4464.
            long ret_val = GetDataInt64(ref i_Info, i_Seq);
            return (short)ret_val;
        }

        //=========================================================================
        /**	
         *	float型で値取得.
         */
        //=========================================================================
        unsafe private static float
            GetDataFloat(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Float counterpart of GetDataInt64. Integer literals and integer variables are
            // converted to float, which can round large values: 16777217 becomes 16777216. Every
            // other reference yields 0.
            if (i_Info.IsNumber())
            {
                if (i_Info.GetMold() == ENumber64Mold.Int)
                {
                    return (i_Info.GetIntNumber());
                }
                else
                {
                    return (i_Info.GetFloatNumber());
                }
            }
            else if (i_Info.IsParam() && i_Info.IsParamValue())
            {
                CParamValue pv = GetValParamProc(ref i_Info, i_Seq);
                if (pv.m_Mold == ENumber64Mold.Int)
                {
                    return (pv.m_Int);
                }
                else
                {
                    return (pv.m_Float);
                }
            }
            return 0;
        }

        //=========================================================================
        /**	
         *	bool型で値取得.
         */
        //=========================================================================
        unsafe private static bool
            GetDataBool(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Resolves any reference to true or false. Numbers and numeric variables are true when
            // nonzero, flag references are read through IsFlgParamProc, and strings or other kinds
            // are false.
            if (i_Info.IsNumber())
            {
                if (i_Info.GetMold() == ENumber64Mold.Int)
                {
                    if (i_Info.GetIntNumber() != 0)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (i_Info.GetFloatNumber() != 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (i_Info.IsParam())
            {
                if (i_Info.IsParamValue())
                {
                    CParamValue pv = GetValParamProc(ref i_Info, i_Seq);
                    if (pv.m_Mold == ENumber64Mold.Int)
                    {
                        if (pv.m_Int != 0)
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        if (pv.m_Float != 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
                else if (i_Info.IsParamBool())
                {
                    return IsFlgParamProc(ref i_Info, i_Seq);
                }
            }
            return false;
        }

        //=========================================================================
        /**	
         *	文字列で値取得.
         */
        //=========================================================================
        unsafe private static CScriptString
            GetDataString(ref SNumberParam64Bit i_Info, object i_Seq)
        {
            // Builds a CScriptString from a string literal or a string variable. A literal's
            // stored address is a script offset, converted by GetAddress before its bytes are
            // decoded. A string variable is read through GetStringProc. Any other reference leaves
            // m_Str as constructed.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;

            CScriptString scriptstr = new CScriptString();
            if (i_Info.IsString())
            {
                int addr = scrseq.GetAddress(i_Info.GetStringAddr());
                scriptstr.m_Str = SelbeDex.CString.EncodeByteToUtf8(scrseq.GetBinary(), addr);
            }
            else if (i_Info.IsParam())
            {
                if (i_Info.IsParamString())
                {
                    scriptstr.m_Str = GetStringProc(ref i_Info, i_Seq);
                }
            }
            return scriptstr;
        }
        //=========================================================================
        /**	
         *	アドレスから計算情報を取得.
         */
        //=========================================================================
        unsafe private static SNumberParam64Bit
            GetDataNumberParam64_CallAddr(int i_Ptr, object i_Seq, CScriptString i_ScriptString = null)
        {
            // Most command operands are a 4-byte script offset to an expression tree rather than a
            // value. This reads that offset, turns it into an array position, and lets
            // CScriptNode.BinaryTreeFormula evaluate the tree into a fresh SNumberParam64Bit. When
            // i_ScriptString is supplied the evaluator receives it too, and callers that read
            // strings take their text from its m_Str afterward.
            CScriptSeq scrseq = (CScriptSeq)i_Seq;
            int instr_ptr = scrseq.GetAddress(GetS32(i_Ptr, scrseq));

            //バイナリツリー系計算情報を求める
            SNumberParam64Bit val_info = new SNumberParam64Bit();
            scrseq.m_ScrNode.BinaryTreeFormula(scrseq.GetBinary(), instr_ptr, ref val_info, i_ScriptString, scrseq);

            return val_info;
        }
        //=========================================================================
        /**	
         *	アドレスからint型で値取得.
         */
        //=========================================================================
        unsafe private static long
            GetDataInt64_CallAddr(int i_Ptr, object i_Seq)
        {
            // Evaluates the operand tree and resolves the result to a long, so the operand may be
            // a literal, a variable or a computed expression.
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr, i_Seq);

            return GetDataInt64(ref val_info, i_Seq);
        }
        //=========================================================================
        /**	
         *	アドレスからint型で値取得.
         */
        //=========================================================================

        unsafe private static int
            GetDataInt32_CallAddr(int i_Ptr, object i_Seq)
        {
            // Narrowing follows the same unchecked rule as GetDataInt32. Nearly every numeric
            // command operand in this class is read through this method.
            long ret_val = GetDataInt64_CallAddr(i_Ptr, i_Seq);
            return (int)ret_val;
        }
        //=========================================================================
        /**	
         *	アドレスからint型で値取得.
         */
        //=========================================================================
        unsafe private static short
            GetDataInt16_CallAddr(int i_Ptr, object i_Seq)
        {
            // Keeps the low 16 bits of the evaluated value.
            long ret_val = GetDataInt64_CallAddr(i_Ptr, i_Seq);
            return (short)ret_val;
        }
        //=========================================================================
        /**	
         *	アドレスからint型で値取得.
         */
        //=========================================================================
        unsafe private static sbyte
            GetDataInt8_CallAddr(int i_Ptr, object i_Seq)
        {
            // Keeps the low 8 bits as a signed byte, so 300 becomes 44 and 200 becomes -56.
            long ret_val = GetDataInt64_CallAddr(i_Ptr, i_Seq);
            return (sbyte)ret_val;
        }
        //=========================================================================
        /**	
         *	アドレスからfloat型で値取得.
         */
        //=========================================================================
        unsafe private static float
            GetDataFloat_CallAddr(int i_Ptr, object i_Seq)
        {
            // Evaluates the operand tree and resolves the result as a float; integer results are
            // converted.
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr, i_Seq);

            return GetDataFloat(ref val_info, i_Seq);
        }

        //=========================================================================
        /**	
         *	アドレスからbool型で値取得.
         */
        //=========================================================================
        unsafe private static bool
            GetDataBool_CallAddr(int i_Ptr, object i_Seq)
        {
            // Evaluates the operand tree and resolves it with GetDataBool, so a numeric expression
            // counts as true when nonzero and a flag expression reads the flag.
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr, i_Seq);

            return GetDataBool(ref val_info, i_Seq);
        }

        //=========================================================================
        /**	
         *	アドレスから文字列で値取得.
         */
        //=========================================================================
        unsafe private static void
            GetDataString_CallAddr(int i_Ptr, object i_Seq, CScriptString i_String)
        {
            // The evaluated reference itself is not returned. Callers read the text from
            // i_String.m_Str once this returns.
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr, i_Seq, i_String);
        }

        //=========================================================================
        /**	
         *	ポインタからアドレスを取得.
         */
        //=========================================================================
        unsafe private static int
            GetAddr(object i_Seq, int i_Offset)
        {
            // Adapts CScriptSeq.GetAddress to the object-typed signature that Init passes to
            // CScriptNode.
            return ((CScriptSeq)i_Seq).GetAddress(i_Offset);
        }

        //=========================================================================
        /**	
         *	スクリプト終了処理.
         */
        //=========================================================================
        unsafe private static void
        SetExit(CScriptSeq i_ScrSeq)
        {
            // Clears every sequence slot from Main up to, but not including, Max before calling
            // Exit, so no sub sequence is left registered when the script ends.
            for (CScriptSeq.ESeqType seq_no = CScriptSeq.ESeqType.Main; seq_no < CScriptSeq.ESeqType.Max; seq_no++)
            {
                i_ScrSeq.ClearSeq(seq_no);
            }
            i_ScrSeq.Exit();
        }

        //=========================================================================
        /**	
         *	スクリプト文字列からxlsx上での文字列を取得.
         */
        //=========================================================================
        unsafe private static string
            GetXlsxData(int i_Ptr, CScriptSeq i_ScrSeq, int i_DataIndex)
        {
            // The operand is a 4-byte script offset to a run of consecutive strings in the order
            // voice, name, message. Each pass of the loop decodes one string and advances by its
            // UTF-8 byte length plus one terminator byte; the method returns the string at
            // position i_DataIndex. For index 2 with voice "" and name "ab", the pointer moves 1
            // byte, then 3, and the third decode is the message.
            string text = null;
            int str_ptr;
            str_ptr = i_ScrSeq.GetAddress(GetS32(i_Ptr, i_ScrSeq));
            for (int i = 0; i < i_DataIndex + 1; i++)
            {
                text = GetString(str_ptr, i_ScrSeq);
                byte[] msg = System.Text.Encoding.UTF8.GetBytes(text);
                // The step counts bytes, not characters. A name of two Japanese characters is 6
                // UTF-8 bytes, so the pointer moves 7.
                str_ptr += msg.Length + 1;
            }
            return text;
        }
        //=========================================================================
        /**	
         *	D系コマンド：なにもしない.
         *  ・ダミーコマンドへと変換される.
         */
        //=========================================================================
        unsafe private static int _Dummy(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Placeholder for unused command ids. It consumes no operand bytes, returns i_Ptr
            // unchanged and continues execution.
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	N系コマンド：Nop.
         *  ・0x000000x0d, 0x000000x0a で生成することもある.
         */
        //=========================================================================
        unsafe private static int _Nop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Takes no operands, so the returned position is the same i_Ptr.
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	001	システム(Exit)：スクリプトを終了する.
         */
        //=========================================================================
        unsafe private static int _Exit(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Returns -1 after SetExit, the same value _Return uses when a sequence ends with no
            // return address.
            SetExit(i_ScrSeq);
            return -1;
        }
        //=========================================================================
        /**	
         *	002 システム(Cont)：続けて実行する.
         */
        //=========================================================================
        unsafe private static int _Cont(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Ignores the incoming pointer and resumes at the position GetTopSeq gives for the
            // current sequence.
            i_Ptr = i_ScrSeq.GetTopSeq();
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	003 システム(Printf)：引数の文字列を出力する（デバッグ用）.
         */
        //=========================================================================
        unsafe private static int _Printf(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Evaluates the single 4-byte string operand into scriptstr and then moves past it.
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	004 システム(VWait)：指定時間だけ待つ.
         */
        //=========================================================================
        unsafe private static int _VWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Waits a number of frames across repeated calls; the operand is one 4-byte expression
            // offset. In shift mode the handler returns past the operand at once, without calling
            // Cont.
            int add_ptr = i_Ptr + 4;

            if (CAdv.IsShiftMode())
            {
                return add_ptr;
            }

            // A nonzero recorded wait means a wait started on an earlier call. While UpdateVWait
            // reports it unfinished, the handler quits and returns the position stepped back by
            // m_CmdInfoSize, the value every waiting handler here returns together with Quit. Once
            // the wait is finished, the record is cleared and execution continues past the
            // operand.
            if (i_ScrSeq.GetRecVWait() != 0)
            {
                if (i_ScrSeq.UpdateVWait())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
                else
                {
                    i_ScrSeq.SetRecVWait(0);
                    i_ScrSeq.Cont();
                    return add_ptr;
                }
            }

            // A new wait starts here: the counter is reset before the frame count is evaluated.
            i_ScrSeq.SetVWaitCounter(0);

            int frame = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            // Fast mode halves waits longer than 2 frames by integer division: 5 becomes 2 and 3
            // becomes 1, while 1 and 2 stay as they are.
            if (CAdvMenu.IsFastMode())
            {
                if (frame > 2)
                {
                    frame /= 2;
                }
            }

            // Zero and negative counts are raised to 1 frame. This keeps the recorded wait
            // nonzero, so the branch above finds it on the next call.
            if (frame < 1)
            {
                frame = 1;
            }
            i_ScrSeq.SetRecVWait(frame);
            i_ScrSeq.Quit();
            // Only the Main sequence resets its wait mode when a wait starts; other sequence types
            // keep theirs.
            if (i_ScrSeq.GetSeqType() == CScriptSeq.ESeqType.Main)
            {
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);			// Mainの場合このタイミングで待ち設定を解除する
            }

            return i_Ptr - i_ScrSeq.m_CmdInfoSize;
        }
        //=========================================================================
        /**	
         *	005 システム(Goto)：スクリプト位置を飛ばす.
         */
        //=========================================================================
        unsafe private static int _Goto(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // The operand is an absolute script offset converted by GetAddress. Unlike most
            // handlers, this one calls neither Cont nor Quit.
            int jump_ptr = GetS32(i_Ptr, i_ScrSeq);

            return i_ScrSeq.GetAddress(jump_ptr);
        }
        //=========================================================================
        /**	
         *	006 システム(SubStart)：Sub実行を開始する.
         */
        //=========================================================================
        unsafe private static int _SubStart(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();

            // Operand layout: a 1-byte sequence type stored zero-based (hence the + 1), a 4-byte
            // call address at +1, a 1-byte argument count at +5, argument entries of 5 bytes each
            // from +17, and a 4-byte continue address after the last entry. With 2 arguments the
            // entries sit at +17 and +22 and the continue address at +27.
            CScriptSeq.ESeqType call_seq_type = (CScriptSeq.ESeqType)(GetU8(i_Ptr, i_ScrSeq) + 1);	//コールするシーケンスの種類を求める（１はじまり）
            int call_ptr = GetS32(i_Ptr + 1, i_ScrSeq);			//コールアドレスを求める（ポインタ）
            byte sub_prm_count = GetU8(i_Ptr + 1 + 4, i_ScrSeq);
            int jump_ptr = GetS32(i_Ptr + 1 + 16 + 5 * sub_prm_count, i_ScrSeq);		//ジャンプアドレスを求める（ポインタ）

            // The called sequence is registered first. The argument stores below switch to its
            // sequence type to write into it.
            i_ScrSeq.SetSeq(call_seq_type, i_ScrSeq.GetAddress(call_ptr));				//呼ぶシーケンスのアドレスを設定する

            CScriptSeq.ESeqType now_seq_type = i_ScrSeq.GetSeqType();

            // Each argument kind is numbered separately: flags use imember, integers hmember,
            // floats fmember and strings smember. Arguments typed Int, Float, Int, String land in
            // Auto integer slots 0 and 1, float slot 0 and string slot 0.
            int imember = 0, hmember = 0, fmember = 0, smember = 0;

            for (int i = 0; i < sub_prm_count; i++)
            {
                int pos = i * 5 + 17;
                // Each entry is one type byte followed by a 4-byte expression offset, which is why
                // entries are 5 bytes apart.
                ENumber64Mold type = (ENumber64Mold)GetU8(i_Ptr + pos, i_ScrSeq);
                // The argument expression is evaluated before the sequence type is switched, so it
                // is read in the caller's context. A string result arrives in scriptstr.
                SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr + pos + 1, i_ScrSeq, scriptstr);
                if (type == ENumber64Mold.String)
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetMold(ENumber64Mold.String);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    buf.SetParamNo(smember);
                    // SetSeqType switches to the called sequence only for the store, so the
                    // Auto-format write goes through GetAutoVar while that sequence type is
                    // current. It then switches back. The same bracketing wraps each argument
                    // kind.
                    i_ScrSeq.SetSeqType(call_seq_type);
                    SetStringParamProc(ref buf, scriptstr.m_Str, EScriptStrSetType.Set, i_ScrSeq);
                    i_ScrSeq.SetSeqType(now_seq_type);
                    smember++;
                }
                else if (type == ENumber64Mold.Bool)
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetMold(ENumber64Mold.Bool);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    buf.SetParamNo(imember);
                    i_ScrSeq.SetSeqType(call_seq_type);
                    FlgParamProc(ref buf, ref val_info, i_ScrSeq);
                    i_ScrSeq.SetSeqType(now_seq_type);
                    imember++;
                }
                else
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    if (type == ENumber64Mold.Int)
                    {
                        buf.SetMold(ENumber64Mold.Int);
                        buf.SetParamNo(hmember);
                        hmember++;
                    }
                    else if (type == ENumber64Mold.Float)
                    {
                        buf.SetMold(ENumber64Mold.Float);
                        buf.SetParamNo(fmember);
                        fmember++;
                    }
                    i_ScrSeq.SetSeqType(call_seq_type);
                    SetValParamProc(ref buf, ref val_info, EScriptValSetType.Set, i_ScrSeq);
                    i_ScrSeq.SetSeqType(now_seq_type);
                }
            }
            // The calling sequence continues at the address after the argument list; SetSeq has
            // registered the called sequence separately.
            i_ScrSeq.Cont();
            return i_ScrSeq.GetAddress(jump_ptr);
        }
        //=========================================================================
        /**	
         *	007	システム(SubEnd)：Subシーケンス終了.
         */
        //=========================================================================
        unsafe private static int _SubEnd(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Clears the sequence named by the 1-byte operand. If the running sequence is itself a
            // sub sequence (SubTop or later), it quits and returns 0. Otherwise it continues past
            // the operand byte.
            CScriptSeq.ESeqType call_seq_type = (CScriptSeq.ESeqType)(GetU8(i_Ptr, i_ScrSeq) + 1);	//コールされたシーケンスの種類を求める（１はじまり）

            i_ScrSeq.ClearSeq(call_seq_type);									//コールされたシーケンスをクリアする

            if (i_ScrSeq.GetSeqType() >= CScriptSeq.ESeqType.SubTop)
            {
                i_ScrSeq.Quit();
                return 0;
            }
            i_ScrSeq.Cont();
            return i_Ptr + 1;
        }
        //=========================================================================
        /**	
         *	008	システム(SubEndWait)：シーケンス終了待ち.
         */
        //=========================================================================
        unsafe private static int _SubEndWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {

            // Blocks while the named sequence is still registered, using the Quit and stepped-back
            // return of the other waiting handlers. Once IsSeq reports it gone, execution
            // continues past the 1-byte operand.
            CScriptSeq.ESeqType call_seq_type = (CScriptSeq.ESeqType)(GetU8(i_Ptr, i_ScrSeq) + 1);   //コールされたシーケンスの種類を求める（１はじまり）
            if ((i_ScrSeq.IsSeq(call_seq_type)))
            {
                i_ScrSeq.Quit();
                return i_Ptr - i_ScrSeq.m_CmdInfoSize;
            }
            i_ScrSeq.Cont();
            return i_Ptr + 1;
        }
        //=========================================================================
        /**	
         *	009 システム(FuncCall)：ユーザー定義関数呼び出し＆値取得.
         */
        //=========================================================================
        unsafe private static int _FuncCall(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            // Operand layout: a 4-byte jump address, a 1-byte argument count at +4, a result-type
            // byte at +5, a 10-byte result reference at +6, argument entries of 5 bytes from +16,
            // and a 4-byte value after them that is passed to AddFunction as call_addr. With 3
            // arguments the entries sit at +16, +21 and +26 and call_addr at +31.
            int jump_ptr = GetS32(i_Ptr, i_ScrSeq);						//ジャンプアドレスを求める（ポインタ）
            byte param_num = GetU8(i_Ptr + 4, i_ScrSeq);					//引数の数を求める
            ENumber64Mold mold = (ENumber64Mold)GetU8(i_Ptr + 5, i_ScrSeq);	//関数の型を求める
            SNumberParam64Bit return_val_info = GetNumberParam(i_Ptr + 6, i_ScrSeq);

            int call_addr = GetS32((i_Ptr + 16) + 5 * param_num, i_ScrSeq);
            // The function entry is added before any argument is stored, so the Auto-format
            // argument stores that follow run with that entry in place. The mold and the result
            // reference's data and info are recorded with it.
            i_ScrSeq.AddFunction(call_addr, (byte)(int)mold, return_val_info.m_Data, return_val_info.GetInfo());	//スクリプト制御情報に関数情報を追加する

            // Argument slots are numbered per kind exactly as in _SubStart, but no SetSeqType
            // switch surrounds the stores here.
            int imember = 0, hmember = 0, fmember = 0, smember = 0;
            for (int i = 0; i < param_num; i++)
            {
                int pos = i * 5 + 16;
                ENumber64Mold type = (ENumber64Mold)GetU8(i_Ptr + pos, i_ScrSeq);

                // PushFunction and PopFunction bracket only the evaluation of each argument
                // expression. The store that follows runs after PopFunction.
                i_ScrSeq.PushFunction((int)i_ScrSeq.GetSeqType());			//引数用数値計算のためにシーケンス番号を退避
                SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr + pos + 1, i_ScrSeq, scriptstr);
                i_ScrSeq.PopFunction((int)i_ScrSeq.GetSeqType());			//退避したシーケンス番号を戻す

                if (type == ENumber64Mold.String)
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetMold(ENumber64Mold.String);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    buf.SetParamNo(smember);
                    SetStringParamProc(ref buf, scriptstr.m_Str, EScriptStrSetType.Set, i_ScrSeq);
                    smember++;
                }
                else if (type == ENumber64Mold.Bool)
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetMold(ENumber64Mold.Bool);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    buf.SetParamNo(imember);
                    FlgParamProc(ref buf, ref val_info, i_ScrSeq);
                    imember++;
                }
                else
                {
                    SNumberParam64Bit buf = new SNumberParam64Bit();
                    buf.SetDiscrimination(ENumber64Disc.Param);
                    buf.SetParamFormat(EScriptFpFormatType.Auto);
                    if (type == ENumber64Mold.Int)
                    {
                        buf.SetMold(ENumber64Mold.Int);
                        buf.SetParamNo(hmember);
                        hmember++;
                    }
                    else if (type == ENumber64Mold.Float)
                    {
                        buf.SetMold(ENumber64Mold.Float);
                        buf.SetParamNo(fmember);
                        fmember++;
                    }
                    SetValParamProc(ref buf, ref val_info, EScriptValSetType.Set, i_ScrSeq);
                }
            }

            // Continues at the jump address read from the first operand.
            i_ScrSeq.Cont();
            return i_ScrSeq.GetAddress(jump_ptr);
        }
        //=========================================================================
        /**	
         *	010 システム(Return)：ユーザー定義関数の終了＆値セット.
         */
        //=========================================================================
        unsafe private static int _Return(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            // Operand layout: a 1-byte result type, then, for typed results, a 4-byte expression
            // offset at +1.
            ENumber64Mold mold = (ENumber64Mold)GetU8(i_Ptr, i_ScrSeq);		//戻り値の型を求める

            CScriptSeq.ESeqType seq_type;
            byte func_type_buf = 0;
            SNumberParam64Bit return_val_info = new SNumberParam64Bit();
            // GetFuncReturnInfo supplies the address to resume at, a type byte and the reference
            // that receives the result.
            int jump_ptr = i_ScrSeq.GetFuncReturnInfo(ref func_type_buf, ref return_val_info);		//戻り値設定先情報を取得

            // A type byte of 31 removes the function entry without storing any result.
            if (func_type_buf == 31)
            {
                i_ScrSeq.DelFunction();
            }
            else
            {
                // In every typed branch the result expression is evaluated before DelFunction and
                // stored after it. The expression is therefore read while the function entry is
                // present, and the store runs once the entry is gone.
                if (mold == ENumber64Mold.String)
                {
                    GetDataString_CallAddr(i_Ptr + 1, i_ScrSeq, scriptstr);
                    i_ScrSeq.DelFunction();
                    SetStringParamProc(ref return_val_info, scriptstr.m_Str, EScriptStrSetType.Set, i_ScrSeq);
                }
                else if (mold == ENumber64Mold.Int)
                {
                    SNumberParam64Bit num_info = GetDataNumberParam64_CallAddr(i_Ptr + 1, i_ScrSeq);
                    i_ScrSeq.DelFunction();
                    SetValParamProc(ref return_val_info, ref num_info, EScriptValSetType.Set, i_ScrSeq);
                }
                else if (mold == ENumber64Mold.Float)
                {
                    SNumberParam64Bit num_info = GetDataNumberParam64_CallAddr(i_Ptr + 1, i_ScrSeq);
                    i_ScrSeq.DelFunction();
                    SetValParamProc(ref return_val_info, ref num_info, EScriptValSetType.Set, i_ScrSeq);
                }
                else if (mold == ENumber64Mold.Bool)
                {
                    SNumberParam64Bit num_info = GetDataNumberParam64_CallAddr(i_Ptr + 1, i_ScrSeq);
                    i_ScrSeq.DelFunction();
                    FlgParamProc(ref return_val_info, ref num_info, i_ScrSeq);
                }
                else
                {
                    // An unrecognized result type only removes the function entry.
                    i_ScrSeq.DelFunction();
                }
            }
            //戻り先が有る場合は、そちらに移動する
            if (jump_ptr != 0)
            {
                i_ScrSeq.Cont();
                return i_ScrSeq.GetAddress(jump_ptr);
            }

            // With no resume address, the sequence itself ends. A sub sequence (anything after
            // Main) is cleared and quits, while Main shuts the whole script down through SetExit;
            // both paths return -1.
            seq_type = i_ScrSeq.GetSeqType();   //コールされたシーケンスの種類を求める（０オリジン）
            if(seq_type > CScriptSeq.ESeqType.Main)
            {
                i_ScrSeq.ClearSeq(seq_type);
                i_ScrSeq.Quit();                //当シーケンスを終了する
                return -1;
            }
            else
			{
                SetExit(i_ScrSeq);
                return -1;
            }
        }

        //=========================================================================
        /**	
         *	020 フラグ操作系(FlgSw)：数値引数がnon0でフラグをON、０ならフラグをOFF.
         */
        //=========================================================================
        unsafe private static int _FlgSw(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: a 10-byte flag reference, then one mode byte at +10. Any nonzero
            // byte sets the flag and 0 clears it; the handler advances 11 bytes.
            SNumberParam64Bit rdst0 = GetNumberParam(i_Ptr, i_ScrSeq);
            int mode = (GetU8(i_Ptr + 8 + 2, i_ScrSeq) == 0) ? 0 : 1;
            int add_ptr = i_Ptr + 8 + 2 + 1;

            if (mode != 0)
            {
                SetFlgParamProc(ref rdst0, i_ScrSeq);
            }
            else
            {
                DelFlgParamProc(ref rdst0, i_ScrSeq);
            }
            i_ScrSeq.Cont();

            return add_ptr;
        }
        //=========================================================================
        /**	
         *	021 フラグ操作系(FlgSet)：数値を引数のnon0で処理する.
         */
        //=========================================================================
        unsafe private static int _FlgSet(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: a 10-byte flag reference, then a 4-byte expression offset at +10, 14
            // bytes in all. FlgParamProc turns the flag on when the expression is a set flag or a
            // nonzero number.
            SNumberParam64Bit rdst0 = GetNumberParam(i_Ptr, i_ScrSeq);
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr + 8 + 2, i_ScrSeq);
            int add_ptr = i_Ptr + 8 + 2 + 4;

            FlgParamProc(ref rdst0, ref val_info, i_ScrSeq);

            i_ScrSeq.Cont();

            return add_ptr;
        }
        //=========================================================================
        /**	
         *	022 値操作系(ValSet)：数値同士の四則演算＆代入.
         */
        //=========================================================================
        unsafe private static int _ValSet(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: a 10-byte target reference, a 4-byte expression offset at +10 and a
            // 1-byte operation code at +14, 15 bytes in all. The code byte is cast straight to
            // EScriptValSetType, so script byte values follow that enum's numbering.
            SNumberParam64Bit rdst0 = GetNumberParam(i_Ptr, i_ScrSeq);
            SNumberParam64Bit val_info = GetDataNumberParam64_CallAddr(i_Ptr + 8 + 2, i_ScrSeq);
            byte calc_type = GetU8(i_Ptr + 8 + 2 + 4, i_ScrSeq);
            int add_ptr = i_Ptr + 8 + 2 + 4 + 1;

            SetValParamProc(ref rdst0, ref val_info, (EScriptValSetType)calc_type, i_ScrSeq);

            i_ScrSeq.Cont();

            return add_ptr;
        }
        //=========================================================================
        /**	
         *	024 値操作系(StrSet)：文字列の代入、加算（文字列の連結）.
         */
        //=========================================================================
        unsafe private static int _StrSet(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Same 15-byte layout as _ValSet. The expression is evaluated as a string into
            // scriptstr, and the last byte is cast to EScriptStrSetType, where Set replaces and
            // any other value appends.
            CScriptString scriptstr = new CScriptString();
            SNumberParam64Bit rdst0 = GetNumberParam(i_Ptr, i_ScrSeq);
            GetDataString_CallAddr(i_Ptr + 8 + 2, i_ScrSeq, scriptstr);
            byte calc_type = GetU8(i_Ptr + 8 + 2 + 4, i_ScrSeq);
            int add_ptr = i_Ptr + 8 + 2 + 4 + 1;

            SetStringParamProc(ref rdst0, scriptstr.m_Str, (EScriptStrSetType)calc_type, i_ScrSeq);

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	030 ラベル操作系(JumpIf)：スクリプト位置を飛ばす.
         */
        //=========================================================================
        unsafe private static int _JumpIf(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // CScriptNode.BinaryTreeJump evaluates the condition at i_Ptr and returns a jump word,
            // and bit 31 selects its form. When set, the low 31 bits are a script offset converted
            // by GetAddress; when clear, they are a byte distance added to i_Ptr. So 0x80000040
            // goes to GetAddress(0x40), and 0x00000020 goes to i_Ptr + 32.
            uint jump_info = i_ScrSeq.m_ScrNode.BinaryTreeJump(i_ScrSeq.GetBinary(), i_Ptr, i_ScrSeq);
            byte is_addr = (byte)((jump_info & 0x80000000) >> 31);
            jump_info &= 0x7fffffff;

            if (is_addr != 0)
            {
                i_ScrSeq.Cont();
                return i_ScrSeq.GetAddress((int)jump_info);
            }
            else
            {
                i_ScrSeq.Cont();
                return (int)(i_Ptr + jump_info);
            }
        }
        //=========================================================================
        /**	
         *	031 ラベル操作系(Switch)： CASE文 ・デフォルトケース文.
         */
        //=========================================================================
        unsafe private static int _JumpSwitch(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            //基準ポインタ（演算） buf0：演算用
            SNumberParam64Bit rdst0 = GetDataNumberParam64_CallAddr(i_Ptr + 0, i_ScrSeq);
            // Operand layout: a 4-byte offset of the switch expression, a 2-byte case count at +4,
            // then case entries of 14 bytes from +6. Each entry is a 10-byte value reference
            // followed by a 4-byte jump address. Bit 15 of the count marks the last entry as the
            // default case, and the mask then keeps only the low 11 bits, so 0x8003 means three
            // entries with the third as default.
            ushort args0 = GetU16(i_Ptr + 4, i_ScrSeq);                             //分岐数
            int call_offset = 2 + 4;
            bool default_flg = false;
            if (((args0 >> 15) & 0x1) != 0)
            {
                default_flg = true;
                args0 &= 0x7ff;
            }
            for (int i = 0; i < args0; i++)
            {
                SNumberParam64Bit rsrc0 = GetNumberParam(i_Ptr + call_offset, i_ScrSeq);
                int jump_ptr = GetS32(i_Ptr + call_offset + 10, i_ScrSeq);

                // The default entry is taken as soon as the loop reaches it, without comparing its
                // value.
                if (default_flg && (i == args0 - 1))
                {
                    i_ScrSeq.Cont();
                    return i_ScrSeq.GetAddress(jump_ptr);
                }
                // The switch expression's mold chooses the comparison: string equality for
                // strings, 64-bit integer equality for integers, and float equality otherwise.
                // Each case value is converted to that kind first, so a float case 2.9 matches
                // integer 2.
                if (rdst0.GetMold() == ENumber64Mold.String)
                {
                    CScriptString rsrc0_str = GetDataString(ref rsrc0, i_ScrSeq);
                    CScriptString rdst0_str = GetDataString(ref rdst0, i_ScrSeq);
                    if (rsrc0_str.m_Str == rdst0_str.m_Str)
                    {
                        i_ScrSeq.Cont();
                        return i_ScrSeq.GetAddress(jump_ptr);
                    }
                }
                else if (rdst0.GetMold() == ENumber64Mold.Int)
                {
                    if (GetDataInt64(ref rsrc0, i_ScrSeq) == GetDataInt64(ref rdst0, i_ScrSeq))
                    {
                        i_ScrSeq.Cont();
                        return i_ScrSeq.GetAddress(jump_ptr);
                    }
                }
                else
                {
                    if (GetDataFloat(ref rsrc0, i_ScrSeq) == GetDataFloat(ref rdst0, i_ScrSeq))
                    {
                        i_ScrSeq.Cont();
                        return i_ScrSeq.GetAddress(jump_ptr);
                    }
                }
                call_offset += 2 + 4 + 8;
            }
            // No case matched and there is no default, so execution continues after the last
            // entry. With two entries that is i_Ptr + 6 + 14 + 14 = i_Ptr + 34.
            i_ScrSeq.Cont();
            return i_Ptr + call_offset;
        }
		//=========================================================================
		/**	
		*	032 サウンド系(BgmPlay)：指定IDのBGMを再生する.
		*/
		//=========================================================================
		unsafe private static int _BgmPlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // One 4-byte expression gives the BGM number, which is handed to CAdvSound.PlayBgm.
            int bgm_num = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            CAdvSound.PlayBgm(bgm_num);

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	033	サウンド系(SePlay)：指定IDのSEを再生する.
         */
        //=========================================================================
        unsafe private static int _SePlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int se_num = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            // Operand layout: the SE number expression, then a raw type byte at +4, 5 bytes in
            // all. A byte of 0 passes false to PlaySe, and any other byte passes true.
            byte se_type = GetU8(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 5;

            if (se_type == 0){
                CAdvSound.PlaySe(se_num, false);
            }
            else
            {
                CAdvSound.PlaySe(se_num, true);
            }

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	034	サウンド系(SeStop)：SEを停止する.
         */
        //=========================================================================
        unsafe private static int _SeStop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Stops the SE whose number the 4-byte expression gives.
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            CSound.StopSE(no);

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	035	サウンド系(SeWait)：指定の指定のSEが再生中の場合にウェイトする.
         */
        //=========================================================================
        unsafe private static int _SeWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // In shift mode the handler moves past the operand at once, without Cont. Otherwise it
            // quits and steps back while the numbered SE is playing, and continues once it has
            // stopped.
            if (CAdv.IsShiftMode())
            {
                return add_ptr;
            }

            if (CSound.IsPlayingSE_ByNo(no))
            {
                i_ScrSeq.Quit();
                return i_Ptr - i_ScrSeq.m_CmdInfoSize;
            }

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	036	サウンド系(SeAllStop)：全てのSEを停止する.
         */
        //=========================================================================
        unsafe private static int _SeAllStop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // No operands, so the returned position equals i_Ptr.
            int add_ptr = i_Ptr;

            CSound.AllStopSE();

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	037	サウンド系(BgmFadeIn)：指定のBGMをフェードインで再生する.
         */
        //=========================================================================
        unsafe private static int _BgmFadeIn(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8;

            // A number of -1 calls StopBGM(0) instead of playing. Otherwise the fade value is
            // divided by 0.06 and truncated before it is passed, so 30 becomes 500 and 1 becomes
            // 16.
            if (no != -1)
            {
                CSound.PlayBGM(0, no, (int)(fade / 0.06f), true, false);
            }
            else
            {
                CSound.StopBGM(0);
            }

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	038	サウンド系(BgmFadeOut)：BGMをフェードアウトで終了する.
         */
        //=========================================================================
        unsafe private static int _BgmFadeOut(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int fade = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Divides the fade value by 0.06 and truncates it, as _BgmFadeIn does, so 60 becomes
            // 1000.
            CSound.StopBGM(0, (int)(fade / 0.06f));

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	039	サウンド系(BgmVolumeSet)：BGMの音量設定を行う.
         */
        //=========================================================================
        unsafe private static int _BgmVolumeSet(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int vol = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8;

            // Volume is read as a percentage and divided by 100, so 80 becomes 0.8. The fade value
            // is divided by 0.06 and truncated, as in the fade commands.
            CSound.SetVolumeBGM(0, (float)((float)vol / 100.0f), (int)(fade / 0.06f));

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	040	サウンド系(SeVolumeSet)：SEの音量設定を行う.
         */
        //=========================================================================
        unsafe private static int _SeVolumeSet(int i_Ptr, CScriptSeq i_ScrSeq)
        {
			int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
			int vol = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

			int add_ptr = i_Ptr + 8;

			// Two 4-byte expressions, SE number and volume, are passed to CAdvSound.SeVolume
			// without conversion.
			CAdvSound.SeVolume( no, vol );

			i_ScrSeq.Cont();
			return add_ptr;
		}
        //=========================================================================
        /**	
         *	041	サウンド系(BgmVolumeFadeIn)：指定のBGMを指定の音量(0～100)でフェードインで再生する.
         */
        //=========================================================================
        unsafe private static int _BgmVolumeFadeIn(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int vol = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 8, i_ScrSeq);

            int add_ptr = i_Ptr + 12;

            // Starts the BGM with 0 as its fade argument, then calls SetVolumeBGM with volume /
            // 100 and the fade divided by 0.06, so the volume change carries the timing. A number
            // of -1 stops the BGM instead.
            if (no != -1)
            {
                CSound.PlayBGM(0, no, 0, true, false);
                CSound.SetVolumeBGM(0, vol / 100.0f, (int)(int)(fade / 0.06f), 0.0f);
            }
            else
            {
                CSound.StopBGM(0);
            }

            i_ScrSeq.Cont();
            return add_ptr;
        }
        //=========================================================================
        /**	
         *	042	ボイス再生(VoicePlay)：指定IDのボイスを再生する.
         */
        //=========================================================================
        unsafe private static int _VoicePlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {

            CScriptString sheet_name = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, sheet_name);
            CScriptString id_name = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, id_name);

            int add_ptr = i_Ptr + 8;

            // Two string operands choose the overload. Both empty plays with no arguments, and an
            // empty id plays by sheet only. Any other case passes both strings, including an empty
            // sheet with a non-empty id.
            if (sheet_name.m_Str == "" && id_name.m_Str == "")
            {
                CAdvVoice.Play();
            }
            else if(id_name.m_Str == "")
            {
                CAdvVoice.Play(sheet_name.m_Str);
            }
            else
			{
                CAdvVoice.Play(sheet_name.m_Str, id_name.m_Str);
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	043	ボイス再生(VoiceStop)：ボイス再生を停止する.
         */
        //=========================================================================
        unsafe private static int _VoiceStop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            CAdvVoice.Stop();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	044	ボイス再生(VoiceForPlay)：指定IDのボイスを再生する（時間制限付き）.
         */
        //=========================================================================
       unsafe  private static int _VoiceForPlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString sheet_name = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, sheet_name);
            CScriptString id_name = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, id_name);

            float sec = GetDataFloat_CallAddr(i_Ptr + 8, i_ScrSeq);
            float volume = GetDataFloat_CallAddr(i_Ptr + 12, i_ScrSeq);

            int add_ptr = i_Ptr + 16;

            // Operand layout: sheet, id, seconds and volume, 16 bytes in all. Seconds are
            // multiplied by 1000 and truncated to long, so 1.5 becomes 1500 and 0.0004 becomes 0.
            sec *= 1000;
            CAdvVoice.Play(sheet_name.m_Str, id_name.m_Str, (long)sec, volume);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	045	ボイス再生(VoiceWait)：ボイス再生完了を待つ.
         */
        //=========================================================================
        unsafe private static int _VoiceWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // None is promoted to Wait so that the voice check runs. Leaving the wait resets the
            // mode to None.
            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (CAdvVoice.IsPlaying())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            // Reached once the voice is not playing. A wait mode other than None or Wait also
            // skips the check and lands here. The handler takes no operand, so it continues at
            // i_Ptr.
            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }


        //=========================================================================
        /**	
         *	046	ボイス再生(VoiceLoad)：指定IDのボイスを読み込む.
         */
        //=========================================================================
        unsafe private static int _VoiceLoad(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            // Passes the evaluated string to CAdvVoice.Load and continues at once, without
            // waiting.
            CAdvVoice.Load(scriptstr.m_Str);

            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	048	メッセージ(Mes)：メッセージを表示する.
         */
        //=========================================================================
        unsafe private static int _Mes(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: a 4-byte text id expression, then a 4-byte offset to the voice, name
            // and message strings read by GetXlsxData. The handler runs in two phases keyed on the
            // sequence's wait mode. The first call, in None, shows the message and switches to
            // Wait; later calls in Wait quit and step back until CAdvMes.IsNextJudge reports true.
            int add_ptr = i_Ptr + 8;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                int text_id = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

                string voice = GetXlsxData(i_Ptr + 4, i_ScrSeq, 0);
                string name = GetXlsxData(i_Ptr + 4, i_ScrSeq, 1);
                string message = GetXlsxData(i_Ptr + 4, i_ScrSeq, 2);

                CAdvMes.Set(new int[]{ text_id }, name, message, voice);

                // The voice is played only when its string is non-empty. CAdvMes.Set has already
                // received the same voice string.
                if (voice != "")
                {
                    CAdvVoice.Play(voice);
                }

                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (!CAdvMes.IsNextJudge())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);	// 待ち状態を解除する
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	049	メッセージ(MesWait)：メッセージ表示の終了を待つ.
         */
        //=========================================================================
        unsafe private static int _MesWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Takes no operand. The first call asks CAdvMes.SetEndWait and enters Wait. The wait
            // ends when either the message or the monologue reports its end; the message text and
            // message screen are then cleared with Clear(false) and CAdvMesScreen.Clear.
            int add_ptr = i_Ptr;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                CAdvMes.SetEndWait();
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (CAdvMes.IsEndJudge() || CAdvMonologue.IsEndJudge())
                {
                    CAdvMes.Clear(false);
                    CAdvMesScreen.Clear();
                }
                else
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**
         *	050	メッセージ(MesWinClose)：メッセージウィンドウを閉じる.
         */
        //=========================================================================
        unsafe private static int _MesWinClose(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; closes the message window and continues at i_Ptr.
            CAdvMes.MesWindowClose();

            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	051	メッセージ(Choice)：ChoiceStart文（選択肢を開く）で表示する選択肢を設定する.
         */
        //=========================================================================
        unsafe private static int _Choice(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr + 8;

            // Operand layout: a value expression, then a 4-byte offset to the string triple, of
            // which only the message at index 2 is used. Both are read before the shift-mode test.
            // In shift mode the handler returns past the operands without adding the choice and
            // without Cont.
            int value = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            string message = GetXlsxData(i_Ptr + 4, i_ScrSeq, 2);

            if (CAdv.IsShiftMode())
            {
                return add_ptr;
            }

            CAdvChoice.Add(value, message);

            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	052	メッセージ(ChoiceStart)：選択肢を開く.
         */
        //=========================================================================
        unsafe private static int _ChoiceStart(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // The operand is the 10-byte reference to the variable that receives the chosen index.
            // In shift mode, on the first call, the handler returns past it without opening the
            // choice, so the variable is left unchanged.
            SNumberParam64Bit val_info = GetNumberParam(i_Ptr, i_ScrSeq);
            int add_ptr = i_Ptr + 10;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                if (CAdv.IsShiftMode())
                {
                    return add_ptr;
                }

                CAdvChoice.Open();
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                // Once the choice ends, CAdvChoice.GetPushIndex is stored as an integer with Set
                // through the long overload of SetValParamProc. Until then the handler quits and
                // steps back.
                if (CAdvChoice.IsEndJudge())
                {
                    int value = CAdvChoice.GetPushIndex();
                    SetValParamProc(ref val_info, value, EScriptValSetType.Set, i_ScrSeq);
                }
                else
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);	// 待ち設定を解除する
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	053	メッセージ(MesMulti)：同時に複数人物の同時メッセージを表示する.
         */
        //=========================================================================
        unsafe private static int _MesMulti(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: five 4-byte text id expressions at +0 through +16, then the
            // string-triple offset at +20, 24 bytes in all. All five ids go to one CAdvMes.Set
            // call; the two phases otherwise match _Mes.
            int add_ptr = i_Ptr + 24;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                int text_id0 = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
                int text_id1 = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
                int text_id2 = GetDataInt32_CallAddr(i_Ptr + 8, i_ScrSeq);
                int text_id3 = GetDataInt32_CallAddr(i_Ptr + 12, i_ScrSeq);
                int text_id4 = GetDataInt32_CallAddr(i_Ptr + 16, i_ScrSeq);

                string voice = GetXlsxData(i_Ptr + 20, i_ScrSeq, 0);
                string name = GetXlsxData(i_Ptr + 20, i_ScrSeq, 1);
                string message = GetXlsxData(i_Ptr + 20, i_ScrSeq, 2);

                CAdvMes.Set(new int[]{ text_id0, text_id1, text_id2, text_id3, text_id4 }, name, message, voice);

                if (voice != "")
                {
                    CAdvVoice.Play(voice);
                }

                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (!CAdvMes.IsNextJudge())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	054	メッセージ(MesAlign)：メッセージの表示位置設定を行う.
         */
        //=========================================================================
        unsafe private static int _MesAlign(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            int textId = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            GetDataString_CallAddr(i_Ptr+4, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 8;

            CAdvMes.mesAlign mesAlignType;

            // The second operand is compared with two fixed strings that select Right and Center.
            // Any other text, including an empty one, selects Left.
            if(scriptstr.m_Str == "右")
            {
                mesAlignType = CAdvMes.mesAlign.Right;
			}
            else if(scriptstr.m_Str == "中")
            {
                mesAlignType = CAdvMes.mesAlign.Center;
			}
			else
			{
                mesAlignType = CAdvMes.mesAlign.Left;
            }

            CAdvMes.SetMesAlign(textId, mesAlignType);

            i_ScrSeq.Cont();
            return add_ptr;
        }

		//=========================================================================
		/**	
		*	055	メッセージ(MesFullScreen)：フルスクリーンモードでのメッセージを表示する.
		*/
		//=========================================================================
		unsafe private static int _MesFullScreen(int i_Ptr, CScriptSeq i_ScrSeq)
        {

            // Same 8-byte layout and two phases as _Mes, but the text goes to
            // CAdvMes.SetFullScreen and is also added to CAdvLog.
            int add_ptr = i_Ptr + 8;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                int text_id = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

                string voice = GetXlsxData(i_Ptr + 4, i_ScrSeq, 0);
                string name = GetXlsxData(i_Ptr + 4, i_ScrSeq, 1);
                string message = GetXlsxData(i_Ptr + 4, i_ScrSeq, 2);

                CAdvMes.SetFullScreen(new int[]{ text_id }, name, message, voice);
                CAdvLog.AddLog(name, message);

                if (voice != "")
                {
                    CAdvVoice.Play(voice);
                }

                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (!CAdvMes.IsNextJudge())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

		//=========================================================================
		/**
		 *	056 メッセージ(MesFullScreenWinFade)：指定のウインドウをフェードで切替える
		 */
		//=========================================================================
		unsafe private static int _MesFullScreenWinFade(int i_Ptr, CScriptSeq i_ScrSeq)
		{
			// Five 4-byte expressions, 20 bytes in all, passed unchanged to
			// CAdvMesScreen.SetPanelFade.
			int winNo1        = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
			int leftPosture = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
			int centerPosture = GetDataInt32_CallAddr(i_Ptr + 8, i_ScrSeq);
			int rightPosture = GetDataInt32_CallAddr(i_Ptr + 12, i_ScrSeq);
			int fade = GetDataInt32_CallAddr(i_Ptr + 16, i_ScrSeq);
			
			int add_ptr = i_Ptr + 20;

			CAdvMesScreen.SetPanelFade(winNo1, leftPosture, centerPosture, rightPosture, fade);

			i_ScrSeq.Cont();
			return add_ptr;
		}
		//=========================================================================
		/**	
         *	057	独白(MonologueOn)：独白開始処理.
         */
        //=========================================================================
        unsafe private static int _MonologueOn(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; opens the monologue display and continues at i_Ptr.
            CAdvMonologue.Open();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	058	独白(MonologueOff)：独白終了処理.
         */
        //=========================================================================
        unsafe private static int _MonologueOff(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; closes the monologue display.
            CAdvMonologue.Close();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	059	独白(MonologueMes)：独白メッセージを表示する.
         */
        //=========================================================================
        unsafe private static int _MonologueMes(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Same 8-byte layout and two phases as _Mes, but the text goes to CAdvMonologue and to
            // the log. The voice string is passed to Set but not played here, and the wait tests
            // CAdvMonologue.IsNextJudge.
            int add_ptr = i_Ptr + 8;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                int text_id = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

                string voice = GetXlsxData(i_Ptr + 4, i_ScrSeq, 0);
                string name = GetXlsxData(i_Ptr + 4, i_ScrSeq, 1);
                string message = GetXlsxData(i_Ptr + 4, i_ScrSeq, 2);

                CAdvMonologue.Set(new int[]{ text_id }, name, message, voice);
                CAdvLog.AddLog(name, message);

                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (!CAdvMonologue.IsNextJudge())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	060	独白(MonologueClear)：独白メッセージクリア.
         */
        //=========================================================================
        unsafe private static int _MonologueClear(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; clears the monologue text.
            CAdvMonologue.Clear();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	061	メッセージ(MesAdd)：メッセージ（追加）を表示する.
         */
        //=========================================================================
        unsafe private static int _MesAdd(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Same layout and phases as _Mes, but uses CAdvMes.Add and logs the line. This handler
            // plays no voice itself.
            int add_ptr = i_Ptr + 8;

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                int text_id = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

                string voice = GetXlsxData(i_Ptr + 4, i_ScrSeq, 0);
                string name = GetXlsxData(i_Ptr + 4, i_ScrSeq, 1);
                string message = GetXlsxData(i_Ptr + 4, i_ScrSeq, 2);

                CAdvMes.Add(new int[]{ text_id }, name, message, voice);
                CAdvLog.AddLog(name, message);

                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (!CAdvMes.IsNextJudge())
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	062	メッセージ(MesMoveLine)：メッセージの表示行を送る.
         */
        //=========================================================================
        unsafe private static int _MesMoveLine(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            CAdvMes.MesMoveLine();

            // Also resets the wait mode to None, so the next message command starts from its first
            // phase.
            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	063	メッセージ(MesClear)：メッセージのクリア（次のメッセージの為に、テキストを初期化する）.
         */
        //=========================================================================
        unsafe private static int _MesClear(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            CAdvMes.Clear(true);

            // Clears the text with Clear(true) and, like _MesMoveLine, resets the wait mode to
            // None.
            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	064	背景(BgOpen)：背景を開く.
         */
        //=========================================================================
        unsafe private static int _BgOpen(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);
            int costype = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8;

            // Closes whatever CAdvBgMgr and CAdvMapMgr show for this costype first, so only the
            // manager chosen below holds the new image.
            CAdvBgMgr.Close(costype);
            CAdvMapMgr.Close(costype);

            // The first character chooses the manager and is dropped from the name. "t01" opens
            // "01" through CAdvBgMgr, while "m01", or a name with any other first character, opens
            // "01" through CAdvMapMgr. An empty string makes Substring(1) throw
            // ArgumentOutOfRangeException.
            if(scriptstr.m_Str.StartsWith("t"))
            {
                CAdvBgMgr.Open(scriptstr.m_Str.Substring(1), costype);
            }
            else
            {
                CAdvMapMgr.Open(scriptstr.m_Str.Substring(1), costype);
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	065	背景(BgClose)：背景を閉じる.
         */
        //=========================================================================
        unsafe private static int _BgClose(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int costype = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Closes both the background and the map for the costype, the same pair that _BgOpen
            // clears.
            CAdvBgMgr.Close(costype);
            CAdvMapMgr.Close(costype);

			i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	066	静止画(StillOpen)：CG(背景固定)を開く.
         */
        //=========================================================================
        unsafe private static int _StillOpen(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            // One string operand names the still image opened by CAdvStill.StillOpen.
            CAdvStill.StillOpen(scriptstr.m_Str);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	067	静止画(StillClose)：CG(背景固定)を閉じる.
         */
        //=========================================================================
        unsafe private static int _StillClose(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; closes the still image.
            CAdvStill.StillClose();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	068	静止画(StillPlay)：CG再生を開始する.
         */
        //=========================================================================
        unsafe private static int _StillPlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; starts still playback.
            CAdvStill.StillPlay();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	070	静止画(StillColor)：画面カラーを操作する.
         *  color:カラーを指定する。STILL_COLOR_xx.
         *  transparency:透明度を指定する。STILL_COL_xx.
         *  fade:色々にかける時間を指定する.
         *  ・デフォルト引数:fade 15(D:0x0f)
         */
        //=========================================================================
        unsafe private static int _StillColor(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: a color-name string, a transparency string and a frame count, 12
            // bytes in all. The frame count is read as an integer and divided by 60 for
            // CAdvStill.StillColor, so 30 becomes 0.5.
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);
            CScriptString scriptstr1 = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, scriptstr1);
            float fade = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8 + 4;

            Color tgtcolor;
            string colorname = scriptstr.m_Str;
            int Transparency;
            // Three transparency words map to 0, 128 and 255; any other text maps to 0.
            switch (scriptstr1.m_Str)
            {
                case "透明": Transparency = 0; break;
                case "半透明": Transparency = 128; break;
                case "不透明": Transparency = 255; break;
                default: Transparency = 0; break;
            }
            // Nine color words map to fixed RGB triples, with the transparency as the fourth
            // value. An unknown name falls back to the white triple.
            switch (colorname)
            {
                case "赤": tgtcolor = new Color(255, 0, 0, Transparency); break;
                case "橙": tgtcolor = new Color(255, 128, 0, Transparency); break;
                case "黄": tgtcolor = new Color(255, 255, 0, Transparency); break;
                case "緑": tgtcolor = new Color(0, 255, 0, Transparency); break;
                case "青": tgtcolor = new Color(0, 128, 255, Transparency); break;
                case "藍": tgtcolor = new Color(0, 0, 255, Transparency); break;
                case "紫": tgtcolor = new Color(128, 0, 255, Transparency); break;
                case "白": tgtcolor = new Color(255, 255, 255, Transparency); break;
                case "黒": tgtcolor = new Color(0, 0, 0, Transparency); break;
                default: tgtcolor = new Color(255, 255, 255, Transparency); break;
            }

            CAdvStill.StillColor(tgtcolor, fade / 60.0f);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	071	静止画(StillShake)：指定フレーム数の間だけウィンドウをシェイクさせる.
         *  frame:指定フレームだけシェイクさせる.
         *  speed:単位時間あたりの設定変更頻度(?).
         *  max:最大移動量(?)
         *  ・デフォルト引数:frame 0(D:0x00), 60(D:0x3c), 5(D:0x05)
         */
        //=========================================================================
        unsafe private static int _StillShake(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int frame = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int speed = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int max = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8 + 4;

            // Converts the frame count with (int)(frame * 0.5) + 1, so 10 becomes 6, 3 becomes 2
            // and 0 becomes 1. A speed of -1 calls Shake(0, -1, 0) instead of shaking for that
            // time.
            int seconds = (int)((frame) * 0.5f) + 1;

            if (speed == -1)
            {
                CAdvStill.Shake(0, -1, 0);
            }
            else
            {
                CAdvStill.Shake(seconds, speed, max);
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	073	静止画(StillLocalMove)：ローカルの移動設定を行う.
         *  x:X座標を指定する.
         *  y:Y座標を指定する.
         *  fade:変更にかける時間を指定する.
         *  addx:
         *  ・デフォルト引数:x 0(D:0x00), y 0(D:0x00), fade 0(D:0x00), addx 1(D:0x01)
         */
        //=========================================================================
        unsafe private static int _StillLocalMove(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int x = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int y = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int ease = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            // An easing value of -1 selects Ease.Linear. Any other number is cast straight to
            // DOTween's Ease enum, so scripts have to use that enum's numbering.
            Ease fadeType = (Ease)((ease == -1) ? (int)Ease.Linear : ease);		//ease:easing type

            int add_ptr = i_Ptr + 8 + 4 + 4;

            CAdvStill.LocalMove(x,y,frame,fadeType);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	074	静止画(StillZoom)：ズーム設定.
         * zoom:ズームを指定する
         * fade:ズームにかけるフレーム数(秒間60?)で指定
         *  ・デフォルト引数:zoom 100(D:0x64), fade 10(D:0x0a)
         */
        //=========================================================================
        unsafe private static int _StillZoom(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Zoom and frame count pass through unchanged to CAdvStill.StillZoom.
            int zoom = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4;

            CAdvStill.StillZoom(zoom, fade);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	075	動画再生(MoviePlay)：動画を再生する.
         */
        //=========================================================================
        unsafe private static int _MoviePlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);
            // A movie name string and a return type, passed unchanged to CAdvMovie.Play.
            int return_Type = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int add_ptr = i_Ptr + 8;

            CAdvMovie.Play(scriptstr.m_Str, return_Type);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	076	動画再生(MovieStop)：動画を停止する.
         */
        //=========================================================================
        unsafe private static int _MovieStop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; stops the movie.
            CAdvMovie.Stop();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	077	動画再生(MovieWait)：動画再生が終了するまで待つ.
         */
        //=========================================================================
        unsafe private static int _MovieWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; quits and steps back while CAdvMovie.isPlaying reports true.
            if (CAdvMovie.isPlaying())
            {
                i_ScrSeq.Quit();
                return i_Ptr - i_ScrSeq.m_CmdInfoSize;
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	080	バスト(BustOpen)：指定Noのバストを開く.
         */
        //=========================================================================
        unsafe private static int _BustOpen(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Operand layout: slot number, character id string, bust id string, posture and frame
            // count; five 4-byte operands, 20 bytes in all.
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString character_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, character_id);
            CScriptString bust_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4 + 4, i_ScrSeq, bust_id);
            int posture = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4;

            CAdvBustMgr.Open(no, character_id.m_Str, bust_id.m_Str, posture, frame);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	081　バスト(BustClose)：指定Noのバストを閉じる.
         */
        //=========================================================================
        unsafe private static int _BustClose(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            // Slot number and a set index, both forwarded to CAdvBustMgr.Close.
            int setIndex = GetDataInt32_CallAddr(i_Ptr+4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4;

            CAdvBustMgr.Close(no, setIndex);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	082 バスト(BustTeleCom)：電話姿勢指定.
         */
        //=========================================================================
        unsafe private static int _BustTeleCom(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            // The second operand goes through GetDataBool_CallAddr, so any nonzero number or a set
            // flag enables it.
            bool bTeleComs = GetDataBool_CallAddr(i_Ptr + 4, i_ScrSeq);
            int add_ptr = i_Ptr + 4 + 4;

            CAdvBustMgr.SetTeleCom(no, bTeleComs);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	083	バスト(BustDissolveOpen)：ディゾルブ処理付きで指定Noのバストを開く.
         */
        //=========================================================================
        unsafe private static int _BustDissolveOpen(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString character_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, character_id);
            CScriptString bust_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4 + 4, i_ScrSeq, bust_id);
            int posture = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);
            // Same first five operands as _BustOpen plus a face-shadow value, 24 bytes in all.
            int face_shadow_open = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4 + 4;

            CAdvBustMgr.DissolveOpen(no, character_id.m_Str, bust_id.m_Str, posture, frame, face_shadow_open);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	084　バスト(BustOpenFreePos)：自由な座標に開く.
         */
        //=========================================================================
        unsafe private static int _BustOpenFreePos(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString character_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, character_id);
            CScriptString bust_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4 + 4, i_ScrSeq, bust_id);
            int posture = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);
            // Same operands as _BustOpen plus a sixth, pos, which is passed to the Open overload
            // that takes a position.
            int pos = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4 + 4;

            CAdvBustMgr.Open(no, character_id.m_Str, bust_id.m_Str, posture, frame, pos);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	085	バスト(BustMove)：移動関連の命令.
         */
        //=========================================================================
        unsafe private static int _BustMove(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int pos = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int ease = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            // Uses the same easing rule as _StillLocalMove: -1 gives Ease.Linear, and anything
            // else is cast to Ease.
            Ease fadeType = (Ease)((ease == -1) ? (int)Ease.Linear : ease); //ease:easing type

            int add_ptr = i_Ptr + 8 + 4 + 4;

            CAdvBustMgr.Move(no,  pos, frame, fadeType);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**
         *	 086 バスト(BustMoveFreePos)：自由な座標へ移動する
         */
        //=========================================================================
        unsafe private static int _BustMoveFreePos(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int x = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int y = GetDataInt32_CallAddr(i_Ptr + 8, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int ease = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);

            // x and y take the place of _BustMove's single position, giving 20 bytes of operands.
            Ease fadeType = (Ease)((ease == -1) ? (int)Ease.Linear : ease); //ease:easing type

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4;

            CAdvBustMgr.Move(no, x, y, frame, fadeType);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	087	バスト(BustShake)：指定フレーム数の間だけバストをシェイクさせる.
         */
        //=========================================================================
        unsafe private static int _BustShake(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int speed = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int max = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;
            // Same frame conversion as _StillShake, so 10 frames become 6. A speed of -1 stops the
            // slot's shake instead.
            int seconds = (int)((frame) * 0.5f) + 1;

            if (speed == -1)
            {
                CAdvBustMgr.StopShake(no);
            }
            else
            {
                CAdvBustMgr.StartShake(no, seconds, speed, max);
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	088	バスト(BustColor)：バスト表示時の画面カラー.
         */
        //=========================================================================
        unsafe private static int _BustColor(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, scriptstr);
            CScriptString scriptstr1 = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4 + 4, i_ScrSeq, scriptstr1);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;

            Color tgtcolor;
            string colorname = scriptstr.m_Str;
            int Transparency;
            // Uses the same transparency and color-name tables as _StillColor. The frame count is
            // divided by 60, so 15 becomes 0.25.
            switch (scriptstr1.m_Str)
            {
                case "透明": Transparency = 0; break;
                case "半透明": Transparency = 128; break;
                case "不透明": Transparency = 255; break;
                default: Transparency = 0; break;
            }
            switch (colorname)
            {
                case "赤": tgtcolor = new Color(255, 0, 0, Transparency); break;
                case "橙": tgtcolor = new Color(255, 128, 0, Transparency); break;
                case "黄": tgtcolor = new Color(255, 255, 0, Transparency); break;
                case "緑": tgtcolor = new Color(0, 255, 0, Transparency); break;
                case "青": tgtcolor = new Color(0, 128, 255, Transparency); break;
                case "藍": tgtcolor = new Color(0, 0, 255, Transparency); break;
                case "紫": tgtcolor = new Color(128, 0, 255, Transparency); break;
                case "白": tgtcolor = new Color(255, 255, 255, Transparency); break;
                case "黒": tgtcolor = new Color(0, 0, 0, Transparency); break;
                default: tgtcolor = new Color(255, 255, 255, Transparency); break;
            }

            CAdvBustMgr.SetColor(no, tgtcolor, frame / 60.0f);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	089	バスト(BustColorFree)：バスト表示時の加算合成・減算合成を理論値に直接指定で適用する.
         */
        //=========================================================================
        unsafe private static int _BustColorFree(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int red = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int green = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int blue = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int alfa = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4 + 4;

            // Red, green, blue and alpha are passed as given; only the frame count is divided by
            // 60.
            CAdvBustMgr.SetColor(no, red, green, blue, alfa, frame / 60.0f);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	090	バスト(BustFaceShadowOpen)：フェイスシャドウ顔差分を開く.
         */
        //=========================================================================
        unsafe private static int _BustFaceShadowOpen(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString character_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, character_id);
            CScriptString bust_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4 + 4, i_ScrSeq, bust_id);
            int posture = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);
            int alpha = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4 + 4;

            // Five operands, 20 bytes in all; alpha is passed as read.
            CAdvBustMgr.FaceShadowOpen(no, character_id.m_Str, bust_id.m_Str, posture, alpha);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	091	バスト(BustFaceShadowFade)：フェイスシャドウ立絵差分を透明の指定秒数でフェードを掛ける.
         */
        //=========================================================================
        unsafe private static int _BustFaceShadowFade(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int fadeOutTime = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int fadeInTime = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int no2 = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;

            // Both fade times are divided by 1000, so 500 becomes 0.5 and 1 becomes 0.001.
            CAdvBustMgr.FaceShadowFade(no, fadeOutTime / 1000.0f, fadeInTime / 1000.0f, no2);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	092	バスト(BustUpdate)：バスト更新処理.
         */
        //=========================================================================
        unsafe private static int _BustUpdate(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString bust_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, bust_id);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int posture = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;

            // Operand order in the script is slot, bust id, frame, posture, the same order as
            // BustUpdate's arguments.
            CAdvBustMgr.BustUpdate(no, bust_id.m_Str, frame, posture);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	093	バスト(FaceShadowOn)：指定バストのフェイスシャドウを有効(再表示)にする.
         */
        //=========================================================================
        unsafe private static int _FaceShadowOn(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // A single slot number operand.
            CAdvBustMgr.FaceShadowOn(no);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	094	バスト(BustScale)：Scale関連.
         *  no:
         * scale:比率
         * fade:速度
         * ・デフォルト引数:no 0(D:0x00), scale 100(D:0x64), fade 0(D:0x00)
         */
        //=========================================================================
        unsafe private static int _BustScale(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int scale = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4;

            // Scale is a percentage multiplied by 0.01, so 150 becomes 1.5. The fade count is
            // divided by 60, so 30 becomes 0.5.
            CAdvBustMgr.SetScale(no, (float)scale * 0.01f, (float)fade / 60);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	095　バスト(BustRotate)：Rotate関連.
         */
        //=========================================================================
        unsafe private static int _BustRotate(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int rotate = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int fade = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            // Advances past the three 4-byte operands read above.
            int add_ptr = i_Ptr + 4 + 4 + 4;

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	096	演出処理(Fade)：カラーフェード処理を行う.
         */
        //=========================================================================
        unsafe private static int _Fade(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int sr_fade = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int type = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4;

            // Three values passed unchanged to CAdvFade.Set.
            CAdvFade.Set(sr_fade, type, frame);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
		///*	097	演出処理系(Quake)：画面を揺らす.    */
        //
        /*	speed:揺らす速度
         *	periods:間隔請求(秒)
         *  不明な点が多く仕様変更000150
         */
		//=========================================================================
		unsafe private static int _Quake( int i_Ptr, CScriptSeq i_ScrSeq )
		{
            int speed = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int periods = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int max = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4;

            // The first operand is converted with (int)(speed * 0.5) + 1, the rule the shake
            // commands use for frames. A periods value of -1 stops the quake instead.
            int seconds = (int)((speed) * 0.5f) + 1;

			if ( periods == -1 ) {
                CAdvQuake.StopQuake();
			} else {
                CAdvQuake.StartQuake(seconds, periods, max);
			}

			i_Ptr = add_ptr;
			i_ScrSeq.Cont();
			return i_Ptr;
		}
		//=========================================================================
		/**	
         *	098	演出処理系(EffectPlay)：エフェクトを再生する.
         */
        //=========================================================================
        unsafe private static int _EffectPlay(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int char_type = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString effect_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, effect_id);
            int effect_no = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4;

            // Character type, effect id string and effect number, passed unchanged.
            CAdvEffectMgr.Play(char_type, effect_id.m_Str, effect_no);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	099	演出処理系(EffectStop)：エフェクトを停止する.
         */
        //=========================================================================
        unsafe private static int _EffectStop(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int effect_no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Stops the effect whose number the single operand gives.
            CAdvEffectMgr.Stop(effect_no);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	100	演出処理系(ScreenRotate)：画面を回転させる.
         */
        //=========================================================================
        unsafe private static int _ScreenRotate(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int screen_type = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int angle = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4;

            // The angle is divided by 60 in integer arithmetic before the call, so 90 becomes 1
            // and 59 becomes 0.
            CAdvScreen.ScreenRotate(screen_type, angle / 60);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**		 
         *	101	演出処理系(EffectPlayFreePos)：エフェクトを再生する(自由な場所へ).
         */
        //=========================================================================
        unsafe private static int _EffectPlayFreePos(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int char_type = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString effect_id = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, effect_id);
            int effect_no = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int effect_type = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;

            // Like _EffectPlay with an extra effect type, using the four-argument Play overload.
            CAdvEffectMgr.Play(char_type, effect_id.m_Str, effect_no, effect_type);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	102	演出処理系(ScreenMove)：画面座標を移動させる.
         */
        //=========================================================================
        unsafe private static int _ScreenMove(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int screen_type = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int distance = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);
            int ease = GetDataInt32_CallAddr(i_Ptr + 4 + 4 + 4, i_ScrSeq);

            Ease fadeType = (Ease)((ease == -1) ? (int)Ease.Linear : ease); //ease:easing type

            int add_ptr = i_Ptr + 4 + 4 + 4 + 4;

            // Frames are divided by 60 in float arithmetic, so 45 becomes 0.75. Easing uses the
            // rule that -1 means Linear.
            CAdvScreen.ScreenMove(screen_type, distance, frame / 60.0f, fadeType);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	103	演出処理系(ScreenZoom)：画面をズームさせる.
         */
        //=========================================================================
        unsafe private static int _ScreenZoom(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int zoom = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4;

            // The frame count is divided by 60 as a float, so 120 becomes 2.
            CAdvScreen.ScreenZoom(zoom, frame / 60.0f);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	104	演出処理系(MesPanelMove)：メッセージパネルを移動させる.
         */
        //=========================================================================
        unsafe private static int _MesPanelMove(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int distance = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
            int ease = GetDataInt32_CallAddr(i_Ptr + 4 + 4, i_ScrSeq);

            Ease fadeType = (Ease)((ease == -1) ? (int)Ease.Linear : ease); //ease:easing type

            int add_ptr = i_Ptr + 4 + 4 + 4;

            // Unlike the screen commands, the frame count is passed without conversion.
            CAdvScreen.MesPanelMove(distance, frame, fadeType);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
		///*	105	メッセージ(MesWinOpen)： */
        //
		/*	・メッセージウィンドウをオープンする
		 */
		//=========================================================================
		unsafe private static int _MesWinOpen(int i_Ptr, CScriptSeq i_ScrSeq)
		{
			int add_ptr = i_Ptr;

			// No operand; opens the message window.
			CAdvMes.MesWindowOpen();

			i_Ptr = add_ptr;
			i_ScrSeq.Cont();
			return i_Ptr;
		}
        //=========================================================================
        /**	
         *	107 バスト(BustAura)
         */
        //=========================================================================
        unsafe private static int _BustAura(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr + 4, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4 + 4;
            // Slot number and a material name string.
            CAdvBustMgr.SetMaterial(no, scriptstr.m_Str);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
		
		//=========================================================================
		/**	
		*	108	バスト(BustMonochrome)：バスト単体のモノクローム制御	
		*/
		//=========================================================================
		unsafe private static int _BustMonochrome( int i_Ptr, CScriptSeq i_ScrSeq )
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            bool bMono = GetDataBool_CallAddr(i_Ptr + 4, i_ScrSeq);


            int add_ptr = i_Ptr + 4 + 4;

            // The second operand is read as a boolean, so any nonzero number turns monochrome on.
            CAdvBustMgr.SetMonochrome(no, bMono);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
		//=========================================================================
		/**	
		*	110	演出処理(CelicaWorld)：世界観演出命令	
		*/
		//=========================================================================
		unsafe private static int _CelicaWorld( int i_Ptr, CScriptSeq i_ScrSeq )
        {
            int no = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);
            bool bMono = GetDataBool_CallAddr(i_Ptr + 4, i_ScrSeq);


            int add_ptr = i_Ptr + 4 + 4;

			// The boolean chooses one of two layer bit masks for CAdvEffectMgr.TargetLayer.
			// Monochrome is then applied with a second argument of 1, and to all busts through
			// AllMonochrome with the slot number.
			if(bMono){
				CAdvEffectMgr.TargetLayer(1 << 23);
			}else{
    			CAdvEffectMgr.TargetLayer(1 << 30);
			}
			CAdvEffectMgr.Mono(bMono, 1);

			CAdvBustMgr.AllMonochrome(no, bMono);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
		/**	
         *	111	(Nega)：ネガポジ処理箇所を操作する
         */
        //=========================================================================
        unsafe private static int _Nega(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            bool bNega = GetDataBool_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // One boolean operand, passed to CAdvEffectMgr.Nega.
            CAdvEffectMgr.Nega(bNega);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	112	mono(mono)：モノクローム処理箇所を操作する
         */
        //=========================================================================
        unsafe private static int _Mono(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            bool bMono = GetDataBool_CallAddr(i_Ptr, i_ScrSeq);
            int monoFade = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 4 + 4;

            // A boolean plus an integer passed unchanged as CAdvEffectMgr.Mono's second argument.
            CAdvEffectMgr.Mono(bMono, monoFade);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	113	sepia(sepia)：セピア調処理箇所を操作する
         */
        //=========================================================================
        unsafe private static int _Sepia(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            bool bsepia = GetDataBool_CallAddr(i_Ptr, i_ScrSeq);
            int monoFade = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);
     
            int add_ptr = i_Ptr + 4 + 4;

            // Same two-operand layout as _Mono, sent to CAdvEffectMgr.Sepia.
            CAdvEffectMgr.Sepia(bsepia, monoFade);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	115	演出処理系(SectionTitle)：章タイトルコール創出.
         */
        //=========================================================================
        unsafe private static int _SectionTitle(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // The single operand is a string-triple offset. Entries 1 and 2 become the title and
            // the number; the walk steps over entry 0.
            string section_title = GetXlsxData(i_Ptr, i_ScrSeq, 1);
            string section_no = GetXlsxData(i_Ptr, i_ScrSeq, 2);

            int add_ptr = i_Ptr + 4;

            CAdvSectionTitle.SectionSetup(section_title, section_no);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	116	UiEnable：Uiの不参照処理
         */
        //=========================================================================
        unsafe private static int _UiEnable(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int set = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Only 0 disables. Any other value enables the menu list, the camera handled by
            // CAdvMapMgr and the sprite renderers.
            if (set == 0)
            {
                CAdvMenu.AdvMenuListEnable(false);
                CAdvMapMgr.CameraEnable(false);	// UI用カメラの設定
                CAdvScreen.SpriteRendererEnable(false);
            }
            else
            {
                CAdvMenu.AdvMenuListEnable(true);
                CAdvMapMgr.CameraEnable(true); // UI用カメラの設定
                CAdvScreen.SpriteRendererEnable(true);
            }
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	117	SpriteEnable：背景系スプライトの不参照処理
         */
        //=========================================================================
        unsafe private static int _SpriteEnable(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int set = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Same rule as _UiEnable but leaves the menu list alone.
            if (set == 0)
            {
                CAdvMapMgr.CameraEnable(false);	// UI用カメラの設定
                CAdvScreen.SpriteRendererEnable(false);
            }
            else
            {
                CAdvMapMgr.CameraEnable(true); // UI用カメラの設定
                CAdvScreen.SpriteRendererEnable(true);
            }
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	118	高速既読機能：不参照処理
         */
        //=========================================================================
        unsafe private static int _FastModeEnable(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int set = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // When disabling, a running fast mode is first ended with SetFastModeEnd, so fast mode
            // is not left active while unavailable.
            if (set == 0)
            {
                if (CAdvMenu.IsFastMode())
                {
                    CAdvMenu.SetFastModeEnd();
                }
                CAdvMenu.FastModeEnable(false);
            }
            else
            {
                CAdvMenu.FastModeEnable(true);
            }
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	119	Adv終了処理：不参照処理
         */
        //=========================================================================
        unsafe private static int _EndProcessEnable(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int set = GetDataInt32_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Only the value 1 acts; every other value changes nothing, and this handler has no
            // path that undoes NoEndProcess.
            if (set == 1)
            {
                CAdv.NoEndProcess();
            }
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	120	演出処理(TimeScale)：ゲーム内時間の遅延処理
         */
        //=========================================================================
        unsafe private static int _TimeScale(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            float timeScale = GetDataFloat_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // The float operand is passed straight to CAdv.TimeScale.
            CAdv.TimeScale(timeScale);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	121	演出処理(Bloom)：Bloom演出
         */
        //=========================================================================
        unsafe private static int _Bloom(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            float fIntensity = GetDataFloat_CallAddr(i_Ptr, i_ScrSeq);
            int frame = GetDataInt32_CallAddr(i_Ptr + 4, i_ScrSeq);

            int add_ptr = i_Ptr + 8;

            // Intensity is a float, and the frame count is divided by 60, so 90 becomes 1.5.
            CAdvEffectMgr.Bloom(fIntensity, frame / 60.0f);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	122	演出処理(MesSpeed)：メッセージ文字送りスピード設定
         */
        //=========================================================================
        unsafe private static int _MesSpeed(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            float speed = GetDataFloat_CallAddr(i_Ptr, i_ScrSeq);

            int add_ptr = i_Ptr + 4;

            // Every negative speed is normalized to -1, so -0.5 and -10 both pass -1 to
            // SetMesSpeed.
            if(speed < 0)
            {
				speed = -1.0f;
			}
            CAdvMes.SetMesSpeed(speed);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	123	演出処理(ScriptTester)：スクリプトテスター有効化
         */
        //=========================================================================
        unsafe private static int _ScriptTester(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // No operand; enables the script tester.
            CAdv.EnableScriptTester();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

		//=========================================================================
		/**	
         *	124	演出処理(MesVoiceWait)：ボイス再生完了と同時にメッセージを消す処理
         */
        //=========================================================================
        unsafe private static int _MesVoiceWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // Two phases like _MesWait: SetEndWait is called once, then the handler waits until
            // the voice stops or the message reports its end, and clears with Clear(true) and
            // CAdvMesScreen.Clear.
            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                CAdvMes.SetEndWait();
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                if (CAdvVoice.IsPlaying()== false || CAdvMes.IsEndJudge())
                {
                    CAdvMes.Clear(true);
                    CAdvMesScreen.Clear();
                }
                else
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_ScrSeq.Cont();
            return add_ptr;
        }

        //=========================================================================
        /**	
         *	125	メッセージ(WorldEnd)：終幕タイトルを表示する.
         */
        //=========================================================================
        unsafe private static int _WorldEnd(int i_Ptr, CScriptSeq i_ScrSeq)
        {

            int add_ptr = i_Ptr + 4;

                // Reads entries 1 and 2 of the string triple as the end title and subtitle.
                string endTitle = GetXlsxData(i_Ptr, i_ScrSeq, 1);
                string endSubTitle = GetXlsxData(i_Ptr, i_ScrSeq, 2);

                CAdvSectionTitle.WorldEndSetup(endTitle, endSubTitle);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	126	メッセージ(MesButtonOn)：メッセージウィンドウのボタンをオンにする操作
         */
        //=========================================================================
        unsafe private static int _MesButtonOn(int i_Ptr, CScriptSeq i_ScrSeq)
        {
			int add_ptr = i_Ptr;

			// No operand; turns the message window buttons on.
			CAdvMes.MesButtonOn();

			i_Ptr = add_ptr;
			i_ScrSeq.Cont();
			return i_Ptr;
		}

		//=========================================================================
		/**	
         *	127	演出処理(JoiningAdv)：立ち絵に対するコメント
         */
        //=========================================================================
        unsafe private static int _JoiningAdv(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // Sets the shared CAdv.m_bCharaJoiningPlay flag; this handler never clears it.
            CAdv.m_bCharaJoiningPlay = true;

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	128	演出処理(PlayVoiceChara)：ID指定キャラボイス再生
         */
        //=========================================================================
        unsafe private static int _PlayVoiceChara(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            // The handle returned by PlayVoiceID_Direct is kept in the static
            // m_CharaVoicePlayHandle, which starts at -1 and which _CharaVoicePlayEndWait polls.
            // The field is shared by every sequence, so a later play replaces the handle being
            // waited on.
            m_CharaVoicePlayHandle = CGameVoice.PlayVoiceID_Direct(CAdv.m_bVoicePackID, scriptstr.m_Str);

			i_Ptr = add_ptr;
			i_ScrSeq.Cont();
			return i_Ptr;
		}
		//=========================================================================
		/**	
         *	129	演出処理(VoiceCharaFace)：セリフ内る表情変化処理
         */
        //=========================================================================
        unsafe private static int _VoiceCharaFace(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            // The string operand is parsed with int.Parse, so text that is not an integer,
            // including an empty string, throws FormatException.
            CGameVoice.SetCharaFace(CAdv.m_VoiceCategory, int.Parse(scriptstr.m_Str));

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	130	演出処理(_GetVoiceID)：ボイスIDを取得する
         */
        //=========================================================================
        unsafe private static int _GetVoiceID(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // The operand is the 10-byte reference to the string variable that receives the voice
            // id. m_ConditionData, m_VoiceCategory, m_bVoicePackID and m_bVoiceCharaID come
            // through the static import of CAdv.
            int add_ptr = i_Ptr + 8 + 2;
            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.None)
            {
                // The condition list is built only while m_ConditionData is null. The handler
                // first waits for any network request in progress, then builds the request list
                // and, only when it is non-empty, sends a request that fills the new list. This
                // handler never resets m_ConditionData, so later calls skip this step.
                if (m_ConditionData == null)
                {
                    if (CNetworkRequest.isStatusConnecting)
                    {
                        i_ScrSeq.Quit();
                        return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                    }

                    List<(string, string)> cond_chara = CGameVoice.GetCondReqestList(m_VoiceCategory, m_bVoicePackID, m_bVoiceCharaID);
                    m_ConditionData = new List<(string, string, bool)>();
                    if (cond_chara.Count > 0)
                    {
                        CNetworkRequest.ReqApiConditionCharacter(cond_chara, m_ConditionData, true);
                    }
                }
                i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.Wait);
            }

            if (i_ScrSeq.GetWaitMode() == CScriptSeq.EWaitMode.Wait)
            {
                // In the second phase the handler waits until no request is connecting, then asks
                // CGameVoice for voice data. The variable is written only when a result exists;
                // otherwise it keeps its previous string.
                if (CNetworkRequest.isStatusConnecting)
                {
                    i_ScrSeq.Quit();
                    return i_Ptr - i_ScrSeq.m_CmdInfoSize;
                }

                var voice_prm = CGameVoice.GetPlayVoiceData(m_VoiceCategory, m_bVoicePackID, m_ConditionData);
                if (voice_prm.Item1 != null)
                {
                    SNumberParam64Bit par = GetNumberParam(i_Ptr, i_ScrSeq);
                    SetStringParamProc(ref par, voice_prm.Item1.m_sID, EScriptStrSetType.Set, i_ScrSeq);
                }
            }

            i_ScrSeq.SetWaitMode(CScriptSeq.EWaitMode.None);
            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	131	演出処理(CharaVoicePlayEndWait)：セリフ再生中に限り待つ命令
         */
        //=========================================================================
        unsafe private static int _CharaVoicePlayEndWait(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;


            // Waits, with Quit and a stepped-back return, while the handle stored by
            // _PlayVoiceChara is playing. The command has no operand.
            if (CGameVoice.IsPlaying(m_CharaVoicePlayHandle))
            {
                i_ScrSeq.Quit();
                return i_Ptr - i_ScrSeq.m_CmdInfoSize;
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }

        //=========================================================================
        /**	
         *	132	演出処理(_GetEnhanceVoiceID)：ボイスIDを取得する(個別音声イベント取得）
         */
        //=========================================================================
        unsafe private static int _GetEnhanceVoiceID(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr + 8 + 2;

            // Copies CAdv.m_EnhanceVoiceID into the string variable named by the 10-byte
            // reference.
            SNumberParam64Bit par = GetNumberParam(i_Ptr, i_ScrSeq);
            SetStringParamProc(ref par, CAdv.m_EnhanceVoiceID, EScriptStrSetType.Set, i_ScrSeq);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	133	演出処理(SetEnhanceAdvEnd)：個別音声イベント時の会話を終了する
         */
        //=========================================================================
        unsafe private static int _SetEnhanceAdvEnd(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr;

            // Calls SetEnhanceAdvEnd, reached through the static import of CAdv. The command has
            // no operand.
            SetEnhanceAdvEnd();

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	134	演出処理(GetEnhanceBust)：個別音声イベント時のBUST対象キャラID取得
         */
        //=========================================================================
        unsafe private static int _GetEnhanceBust(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr + 8 + 2;

            SNumberParam64Bit par = GetNumberParam(i_Ptr, i_ScrSeq);
            // Stores the result of GetEnhanceBust, reached through the static import of CAdv, in
            // the referenced string variable.
            SetStringParamProc(ref par, GetEnhanceBust(), EScriptStrSetType.Set, i_ScrSeq);

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	135	演出処理(SetEnhanceBust)：個別音声イベント時のBUST対象キャラID設定
         */
        //=========================================================================
        unsafe private static int _SetEnhanceBust(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            CScriptString scriptstr = new CScriptString();
            GetDataString_CallAddr(i_Ptr, i_ScrSeq, scriptstr);

            int add_ptr = i_Ptr + 4;

            // Writes the evaluated string operand to CAdv.m_EnhanceCharaID.
            CAdv.m_EnhanceCharaID = scriptstr.m_Str;

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	
         *	136	演出処理(GetPlayerSex)：プレイヤー性別取得
         */
        //=========================================================================
        unsafe private static int _GetPlayerSex(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            int add_ptr = i_Ptr + 8 + 2;

            SNumberParam64Bit par = GetNumberParam(i_Ptr, i_ScrSeq);

            // Maps m_Sex 0 to 1 and any other value to 2 before storing it in the referenced
            // variable, so this handler never stores 0.
            if (CGameWork.m_PlayerData.m_Sex == 0)
            {
                SetValParamProc(ref par, 1, EScriptValSetType.Set, i_ScrSeq);
            }
            else
            {
                SetValParamProc(ref par, 2, EScriptValSetType.Set, i_ScrSeq);
            }

            i_Ptr = add_ptr;
            i_ScrSeq.Cont();
            return i_Ptr;
        }
        //=========================================================================
        /**	コマンドテーブル.	*/
        //=========================================================================
        public delegate int CmdFunc(int i_Ptr, CScriptSeq i_ScrSeq);
        /// <summary>
        /// Pairs a handler with its display name. Each handler receives the position where its
        /// operands start and returns the next position to read.
        /// </summary>
        public struct CmdTable_s
        {
            public CmdFunc cmd;
            public string name;
        };

        //=========================================================================
        /**	コマンドテーブル.	*/
        //=========================================================================
        static private readonly CmdTable_s[] _sTbl = new CmdTable_s[144]
        {

			new CmdTable_s {cmd = _Nop				, name = "Nop"},                       //00:Nop
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _Exit				, name = "Exit"},                      //01:Exit
            new CmdTable_s {cmd = _Cont				, name = "Cont"},                      //02:Cont
            new CmdTable_s {cmd = _Printf			, name = "Printf"},                    //03:Printf
            new CmdTable_s {cmd = _VWait			, name = "VWait"},                     //04:VWait
            new CmdTable_s {cmd = _Goto				, name = "Goto"},                      //05:Goto
            new CmdTable_s {cmd = _SubStart			, name = "SubStart"},                  //06:SubStart
            new CmdTable_s {cmd = _SubEnd			, name = "SubEnd"},                    //07:SubEnd
            new CmdTable_s {cmd = _SubEndWait		, name = "SubEndWait"},                //08:SubEndWait
            new CmdTable_s {cmd = _FuncCall			, name = "FuncCall"},                  //09:FuncCall
            new CmdTable_s {cmd = _Return			, name = "Return"},                    //10:Return
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //11:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //12:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //13:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //14:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //15:Dummy
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _FlgSw			, name = "FlgSw"},                     //16:FlgSw
            new CmdTable_s {cmd = _FlgSet			, name = "FlgSet"},                    //17:FlgSet
            new CmdTable_s {cmd = _ValSet			, name = "ValSet"},                    //18:ValSet
            new CmdTable_s {cmd = _StrSet			, name = "StrSet"},                    //19:StrSet
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _JumpIf			, name = "JumpIf"},                    //20:JumpIf
            new CmdTable_s {cmd = _JumpSwitch		, name = "JumpSwitch"},                //21:JumpSwitch
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //22:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //23:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //24:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //25:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //26:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //27:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //28:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //29:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //30:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //31:Dummy
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _BgmPlay			, name = "BgmPlay"},                   //32:BgmPlay
            new CmdTable_s {cmd = _SePlay			, name = "SePlay"},                    //33:SePlay
            new CmdTable_s {cmd = _SeStop			, name = "SeStop"},                    //34:SeStop
            new CmdTable_s {cmd = _SeWait			, name = "SeWait"},                    //35:SeWait
            new CmdTable_s {cmd = _SeAllStop		, name = "SeAllStop"},                 //36:SeAllStop
            new CmdTable_s {cmd = _BgmFadeIn		, name = "BgmFadeIn"},                 //37:BgmFadeIn
            new CmdTable_s {cmd = _BgmFadeOut		, name = "BgmFadeOut"},                //38:BgmFadeOut
            new CmdTable_s {cmd = _BgmVolumeSet		, name = "BgmVolumeSet"},              //39:BgmVolumeSet
            new CmdTable_s {cmd = _SeVolumeSet		, name = "SeVolumeSet"},               //40:SeVolumeSet
            new CmdTable_s {cmd = _BgmVolumeFadeIn	, name = "BgmVolumeFadeIn"},           //41:BgmVolumeFadeIn
            new CmdTable_s {cmd = _VoicePlay		, name = "VoicePlay"},                 //42:VoicePlay
            new CmdTable_s {cmd = _VoiceStop		, name = "VoiceStop"},                 //43:VoiceStop
            new CmdTable_s {cmd = _VoiceForPlay		, name = "VoiceForPlay"},              //44:VoiceForPlay
            new CmdTable_s {cmd = _VoiceWait		, name = "VoiceWait"},                 //45:VoiceWait
            new CmdTable_s {cmd = _VoiceLoad        , name = "VoiceLoad"},                 //46:VoiceLoad ウェイトを入れずに音声を先読みする
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //47:Dummy
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _Mes				, name = "Mes"},                       //48:Mes
            new CmdTable_s {cmd = _MesWait			, name = "MesWait"},                   //49:MesWait
            new CmdTable_s {cmd = _MesWinClose		, name = "MesWinClose"},               //50:MesWinClose
            new CmdTable_s {cmd = _Choice			, name = "Choice"},                    //51:Choice
            new CmdTable_s {cmd = _ChoiceStart		, name = "ChoiceStart"},               //52:ChoiceStart
            new CmdTable_s {cmd = _MesMulti			, name = "MesMulti"},                  //53:MesMulti
            new CmdTable_s {cmd = _MesAlign			, name = "MesAlign"},                  //54:MesAlign
            new CmdTable_s {cmd = _MesFullScreen	, name = "MesFullScreen"},             //55:MesFullScreen
            new CmdTable_s {cmd = _MesFullScreenWinFade,name = "MesFullScreenWinFade"},    //56:MesFullScreenWinFade
            new CmdTable_s {cmd = _MonologueOn		, name = "MonologueOn"},               //57:MonologueOn
            new CmdTable_s {cmd = _MonologueOff		, name = "MonologueOff"},              //58:MonologueOff
            new CmdTable_s {cmd = _MonologueMes		, name = "MonologueMes"},              //59:MonologueMes
            new CmdTable_s {cmd = _MonologueClear	, name = "MonologueClear"},            //60:MonologueClear
            new CmdTable_s {cmd = _MesAdd			, name = "MesAdd"},                    //61:MesAdd
            new CmdTable_s {cmd = _MesMoveLine		, name = "MesMoveLine"},               //62:MesMoveLine
            new CmdTable_s {cmd = _MesClear			, name = "MesClear"},                  //63:MesClear
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _BgOpen			, name = "BgOpen"},                    //64:BgOpen
            new CmdTable_s {cmd = _BgClose			, name = "BgClose"},                   //65:BgClose
            new CmdTable_s {cmd = _StillOpen		, name = "StillOpen"},                 //66:StillOpen
            new CmdTable_s {cmd = _StillClose		, name = "StillClose"},                //67:StillClose
            new CmdTable_s {cmd = _StillPlay		, name = "StillPlay"},                 //68:StillPlay
            new CmdTable_s {cmd = _StillShake		, name = "StillShake"},                //69:StillShake
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //70:Dummy
            new CmdTable_s {cmd = _StillLocalMove	, name = "StillLocalMove"},            //71:StillLocalMove
            new CmdTable_s {cmd = _StillZoom		, name = "StillZoom"},                 //72:StillZoom
            new CmdTable_s {cmd = _MoviePlay		, name = "MoviePlay"},                 //73:MoviePlay
            new CmdTable_s {cmd = _MovieStop		, name = "MovieStop"},                 //74:MovieStop
            new CmdTable_s {cmd = _MovieWait		, name = "MovieWait"},                 //75:MovieWait
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //76:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //77:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //78:Dummy
            new CmdTable_s {cmd = _Dummy            , name = "Dummy"},                    //79:Dummy
			//-----------------------------------------------------------------------------------
			new CmdTable_s {cmd = _BustOpen			, name = "BustOpen"},                  //80:BustOpen
            new CmdTable_s {cmd = _BustClose		, name = "BustClose"},                 //81:BustClose
            new CmdTable_s {cmd = _BustTeleCom		, name = "BustTeleCom"},               //82:BustTeleCom
            new CmdTable_s {cmd = _BustDissolveOpen	, name = "BustDissolveOpen"},          //83:BustDissolveOpen
            new CmdTable_s {cmd = _BustOpenFreePos	, name = "BustOpenFreePos"},           //84:BustOpenFreePos
            new CmdTable_s {cmd = _BustMove			, name = "BustMove"},                  //85:BustMove
            new CmdTable_s {cmd = _BustMoveFreePos	, name = "BustMoveFreePos"},           //86:BustMoveFreePos
            new CmdTable_s {cmd = _BustShake		, name = "BustShake"},                 //87:BustShake
            new CmdTable_s {cmd = _BustColor		, name = "BustColor"},                 //88:BustColor
            new CmdTable_s {cmd = _BustColorFree	, name = "BustColorFree"},             //89:BustColorFree
            new CmdTable_s {cmd = _BustFaceShadowOpen, name = "BustFaceShadowOpen"},       //90:BustFaceShadowOpen
            new CmdTable_s {cmd = _BustFaceShadowFade, name = "BustFaceShadowFade"},       //91:BustFaceShadowFade
            new CmdTable_s {cmd = _BustUpdate		, name = "BustUpdate"},                //92:BustUpdate
			new CmdTable_s {cmd = _FaceShadowOn		, name = "FaceShadowOn"},              //93:FaceShadowOn
			new CmdTable_s {cmd = _BustScale		, name = "BustScale"},                 //94:BustScale
			new CmdTable_s {cmd = _BustRotate		, name = "BustRotate"},                //95:BustRotate
			//-----------------------------------------------------------------------------------
			new CmdTable_s {cmd = _Fade				, name = "Fade"},                      //96:Fade
            new CmdTable_s {cmd = _Quake			, name = "Quake"},                     //97:Quake
            new CmdTable_s {cmd = _EffectPlay		, name = "EffectPlay"},                //98:EffectPlay
            new CmdTable_s {cmd = _EffectStop		, name = "EffectStop"},                //99:EffectStop
            //-----------------------------------------------------------------------------------
            new CmdTable_s {cmd = _ScreenRotate		, name = "ScreenRotate"},              //100:ScreenRotate
            new CmdTable_s {cmd = _EffectPlayFreePos, name = "EffectPlayFreePos"},         //101:EffectPlayFreePos
            new CmdTable_s {cmd = _ScreenMove		, name = "ScreenMove"},                //102:ScreenMove
            new CmdTable_s {cmd = _ScreenZoom		, name = "ScreenZoom"},                //103:ScreenZoom
            new CmdTable_s {cmd = _MesPanelMove		, name = "MesPanelMove"},              //104:MesPanelMove
            new CmdTable_s {cmd = _MesWinOpen		, name = "MesWinOpen"},                //105:MesWinOpen

            new CmdTable_s {cmd = _BustAura			, name = "BustAura"},                  //106:BustAura
            new CmdTable_s {cmd = _BustMonochrome	, name = "BustMonochrome"},            //107:BustMonochrome
            new CmdTable_s {cmd = _CelicaWorld		, name = "CelicaWorld"},               //108:CelicaWorld
            new CmdTable_s {cmd = _Dummy			, name = "Dummy"},                     //109:Dummy
            new CmdTable_s {cmd = _Dummy			, name = "Dummy"},                     //110:Dummy
            new CmdTable_s {cmd = _Dummy			, name = "Dummy"},                     //111:Dummy
            new CmdTable_s {cmd = _Nega				, name = "Nega"},                      //112:Nega
            new CmdTable_s {cmd = _Mono				, name = "Mono"},                      //113:Mono
            new CmdTable_s {cmd = _Sepia			, name = "Sepia"},			           //114:Sepia
            new CmdTable_s {cmd = _SectionTitle		, name = "SectionTitle"},              //115:SectionTitle
            new CmdTable_s {cmd = _UiEnable			, name = "UiEnable"},                  //116:UiEnable
            new CmdTable_s {cmd = _SpriteEnable		, name = "SpriteEnable"},              //117:SpriteEnable
            new CmdTable_s {cmd = _FastModeEnable	, name = "FastModeEnable"},            //118:FastModeEnable
            new CmdTable_s {cmd = _EndProcessEnable	, name = "EndProcessEnable"},          //119:EndProcessEnable
            new CmdTable_s {cmd = _TimeScale		, name = "TimeScale"},                 //120:TimeScale

            new CmdTable_s {cmd = _Bloom			, name = "Bloom"},                     //121:Bloom
            new CmdTable_s {cmd = _MesSpeed			, name = "MesSpeed"},                  //122:MesSpeed
            new CmdTable_s {cmd = _ScriptTester		, name = "ScriptTester"},              //123:ScriptTester
            new CmdTable_s {cmd = _MesVoiceWait		, name = "MesVoiceWait"},              //124:MesVoiceWait


            new CmdTable_s {cmd = _WorldEnd			, name = "WorldEnd"},                  //125:WorldEnd
            new CmdTable_s {cmd = _MesButtonOn		, name = "MesButtonOn"},               //126:MesButtonOn
            new CmdTable_s {cmd = _JoiningAdv		, name = "JoiningAdv"},                //127:JoiningAdv
            new CmdTable_s {cmd = _PlayVoiceChara	, name = "PlayVoiceChara"},              //128:PlayVoiceChara
            new CmdTable_s {cmd = _VoiceCharaFace	, name = "VoiceCharaFace"},                //129:VoiceCharaFace
            new CmdTable_s {cmd = _GetVoiceID       , name = "_GetVoiceID"},                    //130
            new CmdTable_s {cmd = _CharaVoicePlayEndWait, name="CharaVoicePlayEndWait"},        //131
            new CmdTable_s {cmd = _GetEnhanceVoiceID , name = "_GetEnhanceVoiceID"},                    //132
            new CmdTable_s {cmd = _SetEnhanceAdvEnd, name = "SetEnhanceAdvEnd"},                    //133
            new CmdTable_s {cmd = _GetEnhanceBust, name = "GetEnhanceBust"},                    //134
            new CmdTable_s {cmd = _SetEnhanceBust, name = "SetEnhanceBust"},                    //135
            new CmdTable_s {cmd = _GetPlayerSex		, name = "GetPlayerSex"}               //136
            
            // ADV不足分
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//137
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//138
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//139
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//140
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//141
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//142
            , new CmdTable_s { cmd = _Dummy, name = "Dummy" }									//143
        };
        //=========================================================================
        /**	
            *	スクリプトコマンド種類のアドレスを返す.
        */
        //=========================================================================
        public static CmdFunc GetCmd(int i_SeqID)
        {
            // Looks up a handler by command id in _sTbl, where the array position is the id. The
            // array is declared with size 144, and C# requires the initializer to list exactly
            // that many entries, so adding a command means changing the size too. Ids from 144 up
            // return null, and unused ids map to _Dummy.
            if (i_SeqID >= _sTbl.Length)
            {
                return null;
            }
            return _sTbl[i_SeqID].cmd;
        }
        //=========================================================================
        /**	
            *	スクリプトコマンド種類の名前アドレスを返す.
        */
        //=========================================================================
        public static string GetName(int i_SeqID)
        {
            // Same lookup for the display name. Names match the handler names, except that ids 130
            // and 132 keep a leading underscore.
            if (i_SeqID >= _sTbl.Length)
            {
                return null;
            }
            return _sTbl[i_SeqID].name;
        }
        //=========================================================================
        /**	
         *	ファイルの終端かどうかを判定する.
         */
        //=========================================================================
        unsafe public static bool IsEnd(int i_Ptr, CScriptSeq i_ScrSeq)
        {
            // Converts the pointer back to a script offset with GetOffset and compares it with
            // m_FileSize. At or past the end, it shuts the script down through SetExit and returns
            // true.
            if (i_ScrSeq.GetOffset(i_Ptr) >= i_ScrSeq.m_FileSize)
            {
                SetExit(i_ScrSeq);
                return true;
            }

            return false;
        }
        //=========================================================================
        /**	
         *	スクリプトデータ制御のシステム初期化処理.
         */
        //=========================================================================
        public static void Init(CScriptNode i_ScrNode)
        {
            //判別処理の決定
            i_ScrNode.SetDataFunc(IsFlgParamProc, GetValParamProc, GetDataString, GetAddr);
        }
    }
}  //namespace
