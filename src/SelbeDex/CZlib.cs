/*
 * Compresses and decompresses whole byte arrays in zlib format with Ionic.Zlib's ZlibStream. The
 * CBinaryData overload first copies m_Size bytes from m_Offset into a new array.
 */
using System;

namespace SelbeDex
{
    public class CZlib
    {
        // 圧縮
        public static byte[] Encode(byte[] i_Buffer)
        {
            return Ionic.Zlib.ZlibStream.CompressBuffer(i_Buffer);
        }

        // 解凍
        public static byte[] Decode(byte[] i_Buffer)
        {
            return Ionic.Zlib.ZlibStream.UncompressBuffer(i_Buffer);
        }

        public static byte[] Decode(CBinaryData i_Binary)
        {
            // CBinaryDataをbyte[]に変換
            byte[] buf = new byte[i_Binary.m_Size];
            Array.Copy(i_Binary.m_Data, i_Binary.m_Offset, buf, 0, i_Binary.m_Size);

            return Ionic.Zlib.ZlibStream.UncompressBuffer(buf);
        }
    }
}
