namespace SelbeDex
{
    /// <summary>
    /// バイナリデータ.
    /// </summary>
    public class CBinaryData
    {
        /// <summary>
        /// Raw buffer that may hold more than one block; the data of interest starts at m_Offset
        /// and is m_Size bytes long.
        /// </summary>
        public byte[] m_Data; // バイナリデータ
        public uint m_Size; // サイズ
        public int m_Offset; // オフセット
    };//class CBinaryData
}//namespace SelbeDex
