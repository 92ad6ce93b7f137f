/*
 * Loads a script binary, removes its header, undoes the optional byte encoding and zlib
 * compression, and then runs the result as byte-code. CScriptSeq owns one CScriptTerritory per
 * sequence type. Each territory has its own current address, wait counter and stack of call
 * frames, and each frame (CScriptFunc) carries its own local variables (CScriptVar). Tick turns
 * the fractional speed into whole steps. For each step it runs TickSub on every territory whose
 * address is not -1, and it sets m_SeqType first so that command handlers reach that territory
 * through the wrapper methods. The flag, integer, float and string arrays on CScriptSeq are shared
 * by all sequences. Slot 0 of the integer array holds the script ID that Trig records.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Obdanor.Script.Engine
{
    /// <summary>
    /// Local storage for one call frame: 128 flags, 64 integers, 32 floats and 16 strings, all
    /// sized by the constants below.
    /// </summary>
    internal class CScriptVar
    {
        private const int VAL_I_AUTO_MAX = 64;
        private const int VAL_F_AUTO_MAX = 32;
        private const int FLG_AUTO_MAX = 128;
        private const int STR_AUTO_MAX = 16;

        public SelbeDex.CPrmBit m_AutoFlg = new SelbeDex.CPrmBit(FLG_AUTO_MAX);
        public SelbeDex.CPrmValS64 m_AutoValI = new SelbeDex.CPrmValS64(VAL_I_AUTO_MAX);
        public SelbeDex.CPrmValF32 m_AutoValF = new SelbeDex.CPrmValF32(VAL_F_AUTO_MAX);
        public SelbeDex.CPrmStr m_AutoStr = new SelbeDex.CPrmStr(STR_AUTO_MAX);

        public void Clear()
        {
            m_AutoFlg.Clear();
            m_AutoValI.Clear();
            m_AutoValF.Clear();
            m_AutoStr.Clear();
        }
    };

    /// <summary>
    /// One call frame on a territory's stack: the address to return to, the return mold and
    /// parameter handed back through GetFuncReturnInfo, and the frame's own local variables.
    /// </summary>
    internal class CScriptFunc
    {
        public byte m_Use = 0;
        public byte m_Index = 0;
        /// <summary>
        /// Position of the frame in its territory's list when it was added; the base frame that
        /// Create adds is level 0.
        /// </summary>
        public short m_Level = 0;
        public CScriptVar m_AutoVar = new CScriptVar();
        public int m_RetFileAddr = 0;

        public long m_RetParamData = 0;
        public short m_RetParamInfo = 0;
        public byte m_RetMold = 0;

        public void Clear()
        {
            m_Use = 0;
            m_Index = 0;
            m_Level = 0;
            m_RetFileAddr = 0;
            m_RetParamData = 0;
            m_RetParamInfo = 0;
            m_RetMold = 0;
            m_AutoVar.Clear();
        }
    }

    /// <summary>
    /// Execution context of one sequence. An address of -1 means the sequence is idle, and _Tick
    /// skips it. Frames form a stack of at most 64, and m_PushCount moves the frame that
    /// GetFuncData reports down from the top.
    /// </summary>
    internal class CScriptTerritory
    {
        private const int FUNCTION_LEVEL = 64;

        /// <summary>
        /// Clear only resets the other fields while this is true, or when it is forced on first
        /// construction.
        /// </summary>
        public bool m_IsCreate { get; set; }            // 生成したかどうか

        private int m_TopSeq;                           // スクリプトの先頭アドレス
        private int m_CurSeq;                           // 現在のアドレス
        private float m_VWaitCounter;                   // VWaitのカウンター
        private int m_RecVWait;                         // VWaitの値を控えておく
        private short m_PushCount;                      // 関数のプッシュ数

        private List<CScriptFunc> m_FuncList = new List<CScriptFunc>();  // 関数リスト

        public CScriptTerritory()
        {
            // Forced reset, because m_IsCreate starts false and a plain Clear would leave the list
            // and counters untouched.
            Clear(true);
        }

        public void Initialize(int i_TopSeq)
        {
            // m_TopSeq is set after Clear because Clear does not touch it.
            Clear();
            m_TopSeq = i_TopSeq;
        }

        /// <summary>
        /// For a territory that was never created, only the flag is dropped, and the address keeps
        /// whatever value it had, which is -1 after construction. For a created one, the address
        /// goes back to -1, so _Tick stops running it.
        /// </summary>
        public void Clear(bool i_First = false)
        {
            if (m_IsCreate || i_First)
            {
                m_CurSeq = -1;
                m_VWaitCounter = 0.0f;
                m_RecVWait = 0;
                m_PushCount = 0;
				m_FuncList.Clear();
            }
            m_IsCreate = false;
        }

        public void Create(byte i_Index, int i_CurSeq)
        {
            Clear();
            m_IsCreate = true;
            m_CurSeq = i_CurSeq;
            // Base frame with return address 0 and mold 31, so GetAutoVar and GetFuncData return a
            // frame even at top level.
            AddFunction(i_Index, 0, 31, 0, 0);
        }

        public void CreateOffset(byte i_Index, int i_Offset)
        {
            Clear();
            m_IsCreate = true;
            // The offset is relative to the top; with a top of 0 and an offset of 120, execution
            // starts at 120.
            m_CurSeq = GetAddress(i_Offset);
            AddFunction(i_Index, 0, 31, 0, 0);
        }

        public int GetCurSeq()
        {
            return m_CurSeq;
        }

        public void SetCurSeq(int i_Point)
        {
            m_CurSeq = i_Point;
        }

        public int GetAddress(int i_Offset)
        {
            return m_TopSeq + i_Offset;
        }

        public int GetOffset(int i_Addr)
        {
            return i_Addr - m_TopSeq;
        }

        public CScriptVar GetAutoVar()
        {
            CScriptFunc l_FuncNode = GetFuncData();
            if (null != l_FuncNode)
            {
                return l_FuncNode.m_AutoVar;
            }
            return null;
        }

        public bool UpdateVWait()
        {
            // The counter grows by elapsed time times the value GetFps returns; at 60 and a 1/30 s
            // frame it grows by 2. It returns true, meaning keep waiting, while the counter is
            // still below the recorded wait.
            m_VWaitCounter += (Time.deltaTime * SelbeDex.CSystem.GetFps());
            if (m_VWaitCounter < m_RecVWait)
            {
                return true;
            }
            return false;
        }

        // VWaitの値を設定
        public void SetVWaitCounter(int i_Counter)
        {
            m_VWaitCounter = i_Counter;
        }

        // VWaitのカウントを取得
        public int GetVWaitCounter()
        {
            // The fractional part is truncated, so 2.9 reads as 2.
            return (int)m_VWaitCounter;
        }

        // VWaitの値設定
        public void SetRecVWait(int i_Wait)
        {
            m_RecVWait = i_Wait;
        }

        // VWaitのカウントを取得
        public int GetRecVWait()
        {
            return m_RecVWait;
        }

        // 関数ノード登録
        public void AddFunction(byte i_Index, int i_RetFileAddr, byte i_RetMold, long i_RetParamData, short i_RetParamInfo)
        {
            // Level is the count before the add, so the first frame is 0. Once 64 frames exist,
            // further calls are ignored without notice.
            int l_Level = m_FuncList.Count;
            if (l_Level >= FUNCTION_LEVEL)
            {
                return;
            }

            CScriptFunc l_FuncNode = new CScriptFunc();
            l_FuncNode.m_Use = 1;
            l_FuncNode.m_Index = i_Index;
            l_FuncNode.m_Level = (short)l_Level;
            l_FuncNode.m_RetFileAddr = i_RetFileAddr;
            l_FuncNode.m_RetMold = i_RetMold;
            l_FuncNode.m_RetParamData = i_RetParamData;
            l_FuncNode.m_RetParamInfo = i_RetParamInfo;
            l_FuncNode.m_AutoVar.Clear();
            m_FuncList.Add(l_FuncNode);
        }

        // 関数ノード削除
        public void DelFunction()
        {
            // Always removes the top frame, whatever m_PushCount currently selects.
            int l_Level = m_FuncList.Count;
            if (l_Level == 0 || l_Level > FUNCTION_LEVEL)
            {
                return;
            }
            int l_Index = (l_Level - 1);
            m_FuncList.RemoveAt(l_Index);
        }

        public void PushFunction()
        {
            m_PushCount++;
        }

        public void PopFunction()
        {
            // Clamped so extra pops cannot make GetFuncData look above the top frame.
            m_PushCount--;
            if (m_PushCount < 0) m_PushCount = 0;
        }

        // 関数ノード取得
        public CScriptFunc GetFuncData()
        {
            int l_Level = m_FuncList.Count;
            // The top frame counts down by the push count: with 3 frames and 1 push, index 1 is
            // returned. A push count equal to or above the frame count gives null.
            int l_CurLevel = (l_Level - 1) - m_PushCount;
            if (l_CurLevel >= 0 && l_CurLevel < l_Level)
            {
                return m_FuncList[l_CurLevel];
            }
            return null;
        }

    }

    /// <summary>
    /// Interpreter for one script binary bound to a GameObject. It owns the decoded byte-code, the
    /// territories, the shared variables and the tick pacing.
    /// </summary>
    internal class CScriptSeq
    {
        public const int FILE_ADDR_SIZE = 4;
        private const int NODE_DEFAULT_MAX = 256;           // ノードの最大個数初期値

        /// <summary>
        /// Same value a territory uses for an idle address, so IsSeq and _Tick treat a finished
        /// sequence and an unstarted one alike.
        /// </summary>
        public const int EXIT_SEQ_POINTER = -1;             // Quit + GoNext ファンクション用のPointerが入った場合、スクリプトの終了

        private const int SUBSEQ_MAX = 32;                  // メインを除いた、スクリプトシーケンス最大数
        private const int VAL_I_MAX = 32;                   // 変数数
        private const int VAL_F_MAX = 32;                   // 変数数
        private const int FLG_MAX = 32;                     // FLG数
        private const int STR_MAX = 16;                     // 文字列の最大個数

        public CScriptNode m_ScrNode = null;                // スクリプトノード
        private CScriptHeader m_FileHeader = new CScriptHeader();    // スクリプトファイルのヘッダー
        private byte[] m_ScriptBin = null;                  // スクリプトのバイナリアドレス
        public int m_FileSize = 0;                          // スクリプトのファイルサイズ

        private int m_TopSeq;                               // スクリプトシーケンスの先頭アドレス
        /// <summary>
        /// Sized by ESeqType.Max, which is 33: Main at 0 and sub sequences 1 through 32. Entries
        /// stay null until Init fills them.
        /// </summary>
        public CScriptTerritory[] m_Territory = new CScriptTerritory[(int)ESeqType.Max]; // 領地

        /// <summary>
        /// Shared by every sequence, unlike the per-frame local variables. Slot 0 of m_ValI holds
        /// the script ID.
        /// </summary>
        public SelbeDex.CPrmBit m_Flg = new SelbeDex.CPrmBit(FLG_MAX);
        public SelbeDex.CPrmValS64 m_ValI = new SelbeDex.CPrmValS64(VAL_I_MAX);
        public SelbeDex.CPrmValF32 m_ValF = new SelbeDex.CPrmValF32(VAL_F_MAX);
        public SelbeDex.CPrmStr m_Str = new SelbeDex.CPrmStr(STR_MAX);

        public GameObject m_GameObj = null;                 // 紐付けするゲームオブジェクト

        private ESeqState m_State;                          // シーケンスの状態

        private ESeqType m_SeqType;                         // 現在実行しているシーケンスタイプ

        /// <summary>
        /// With a size of 1, TickSub reads each command ID as a single byte.
        /// </summary>
        public static readonly int COMMAND_SIZE = 1;        // 命令は1バイト

        private EWaitMode m_WaitMode;                       // 命令WAITが入るとWAITモード

        /*
         * コマンド管理
         */
        private int m_TickCount;                            // TickCountの値
        /// <summary>
        /// Fraction of a step carried to the next Tick call, always below 1 after Tick runs.
        /// </summary>
        private float m_TickFrm;                            // TickFrameの残りの数値 
        private float m_TickSpd;                            // Tickスピード
        /// <summary>
        /// Bytes read for the current command before its handler runs: 7 with line info (4 + 2 +
        /// 1), 1 without.
        /// </summary>
        public int m_CmdInfoSize;                           // コマンドを読み込んだ時の、その付加情報のサイズ

        public int m_LastCmdLineNum;                        // 最後に読み込んだコマンドの行番号
        public string m_LastCmdLineFn;                      // 最後に読み込んだコマンドの行番号のファイル名（_scriptのパスは含まない）

        public CScriptSeq(
            GameObject i_GameObject,
            byte[] i_Addr,
            ushort i_NodeMax = NODE_DEFAULT_MAX
        )
        {
            m_GameObj = i_GameObject;
            // Uses the whole array, starting at offset 0.
            Setting(i_Addr, i_Addr.Length, 0, i_NodeMax);
        }

        public CScriptSeq(
            GameObject i_GameObject,
            string i_FilePath,
            ushort i_NodeMax = NODE_DEFAULT_MAX
        )
        {
            m_GameObj = i_GameObject;
            byte[] l_FileBin = SelbeDex.CResource.LoadBin(i_FilePath);
            Setting(l_FileBin, l_FileBin.Length, 0, i_NodeMax);
            l_FileBin = null;
        }

        public CScriptSeq(
            GameObject i_GameObject,
            SelbeDex.CPack i_Pack,
            string i_FileName,
            ushort i_NodeMax = NODE_DEFAULT_MAX
        )
        {
            m_GameObj = i_GameObject;
            SelbeDex.CBinaryData l_Bin = i_Pack.GetFileBin(i_FileName);
            // Pack entries supply their own size and start offset inside the shared data array.
            Setting(l_Bin.m_Data, (int)l_Bin.m_Size, (int)l_Bin.m_Offset, i_NodeMax);
            l_Bin = null;
        }

        // ゲームオブジェクトを探す
        public GameObject SearchGameObject(string i_ObjectName)
        {
            return m_GameObj.transform.Find(i_ObjectName).gameObject;
        }

        //--------------------------------------------------------------------
        // シーケンス全体の関数
        //--------------------------------------------------------------------

        // Setting
        private void Setting(byte[] i_Addr, int i_Size, int i_Offsets, ushort i_NodeMax)
        {
            // Init must run first, because it allocates the territories that Clear walks.
            Init(i_NodeMax);                        // 初期化

            // Load returns the position where the script body starts, and the decode step copies
            // from there.
            int l_Addr = m_FileHeader.Load(i_Addr, i_Offsets);       // ヘッダー情報取得

            // セキュリティ解除
            byte[] l_Buffer = SecurityDecode(i_Addr, i_Size, l_Addr);

            // ファイル圧縮しているか判定
            l_Buffer = CompressDecode(l_Buffer);

            // From here on, addresses index the decoded buffer, which is why the top is 0.
            m_FileSize = l_Buffer.Length;
            m_ScriptBin = l_Buffer;

            m_TopSeq = 0;

            // 全シーケンスの初期化
            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                // Territories get the top address but stay idle (-1); only Main is started below.
                m_Territory[i].Initialize(m_TopSeq);
            }

            // メイン動かす。
            SetSeq(ESeqType.Main, m_TopSeq);
        }

  
        // スクリプトのセキュリティを解除
        private byte[] SecurityDecode(byte[] i_Buffer, int i_FileSize, int i_FileOffset)
        {
            // The header chooses the decoding. The keyed levels take their length from
            // m_OriginSize. The default case copies the body as is, with a length of total size
            // minus header size; for 1000 bytes and a 32-byte header, that is 968 bytes.
            uint l_Offset = (uint)i_FileOffset;
            byte[] l_Buffer = null;

            var Type = (EScriptSecurity)m_FileHeader.m_Security.m_Type;
            switch (Type)
            {
                case EScriptSecurity.OriginalKeyLv1:
                    l_Buffer = SecurityDecodeOriginalKey(i_Buffer, l_Offset, m_FileHeader.m_Security.m_OriginSize, 1);
                    break;
                case EScriptSecurity.OriginalKeyLv2:
                    l_Buffer = SecurityDecodeOriginalKey(i_Buffer, l_Offset, m_FileHeader.m_Security.m_OriginSize, 2);
                    break;
                case EScriptSecurity.Original:
                default:
                    int l_Length = (int)(i_FileSize - m_FileHeader.m_Size);
                    l_Buffer = new byte[l_Length];
                    System.Array.Copy(i_Buffer, l_Offset, l_Buffer, 0, l_Length);
                    break;
            }

            return l_Buffer;
        }

        private byte[] SecurityDecodeOriginalKey(byte[] i_Buffer, uint i_TopOffset, uint i_BufSize, int i_Lv)
        {
            // The length comes from the header, not from the file size, so the key sequence
            // depends on it.
            int l_Length = (int)i_BufSize;

            byte[] l_Buffer = new byte[l_Length];
            System.Array.Copy(i_Buffer, i_TopOffset, l_Buffer, 0, l_Length);

            // Lv1は、文字ごとのXor
            if (i_Lv >= 2)
            {
                // Lv2は、バイトオーダー変更
                int l_Harf = l_Length / 2;
                // Level 2 first reverses the buffer in place. For length 5 it swaps 0↔4 and 1↔3,
                // and the middle byte stays.
                for (int i = 0; i < l_Harf; ++i)
                {
                    byte l_ByteTemp = l_Buffer[i];
                    l_Buffer[i] = l_Buffer[l_Length - (i + 1)];
                    l_Buffer[l_Length - (i + 1)] = l_ByteTemp;
                }
            }

            // Xorキー作成
            {
                // The key index starts at the buffer length and rises by one per byte, wrapping at
                // 256 through the mask. The same bytes therefore decode differently in buffers of
                // different lengths.
                int l_KeyOffset = l_Length;
                for (int i = 0; i < l_Length; ++i)
                {
                    byte l_Key = CScriptConst.SecurityShuffleKey[(byte)(l_KeyOffset & 0xff)];
                    // Subtracts the table entry at the key's own position, then XORs with the key.
                    // The subtraction happens in int, and the cast keeps only the low 8 bits, so
                    // results wrap modulo 256.
                    l_Buffer[i] = (byte)((l_Buffer[i] - CScriptConst.SecurityShuffleKey[l_Key]) ^ l_Key);

                    l_KeyOffset++;
                }
            }

            return l_Buffer;
        }

        // 圧縮ファイルを解凍
        private byte[] CompressDecode(byte[] i_Buffer)
        {
            var Type = (EScriptCompress)m_FileHeader.m_Compress.m_Type;
            // Only zlib is handled; any other type passes the buffer through unchanged.
            if (Type == EScriptCompress.Zlib)
            {
                return SelbeDex.CZlib.Decode(i_Buffer);
            }

            return i_Buffer;
        }

        // 初期化
        private void Init(ushort i_NodeMax)
        {
            m_ScriptBin = null;
            // A speed of 1 gives exactly one step per Tick call.
            m_TickSpd = 1.0f;
            m_FileSize = 0;

            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                // Fresh territories replace any earlier ones before Clear touches them.
                m_Territory[i] = new CScriptTerritory();
            }

            Clear();

            m_ScrNode = new CScriptNode(i_NodeMax);          // ノード生成

            // The command table is initialised with this instance's node.
            CScriptCmd.Init(m_ScrNode);               // スクリプトのコマンド初期化
        }

        // 解放
        private void Free()
        {
            // Drops the binary, node and territories; afterwards m_Territory is null, so no method
            // that indexes it may run.
            m_ScriptBin = null;
            m_ScrNode = null;
            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                m_Territory[i] = null;
            }
            m_Territory = null;
        }

        // クリア
        private void Clear()
        {
            // The top stays -1 until Setting or Trig sets it to 0.
            m_TopSeq = -1;
            m_SeqType = ESeqType.Main;
            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                m_Territory[i].Clear();
            }
            m_TickFrm = 0.0f;
            m_TickCount = 0;
            m_WaitMode = EWaitMode.None;

            // Clears the shared variables as well, including the script ID in slot 0.
            FlgClear();
            ValIClear();
            ValFClear();
            StrClear();
        }

        // シーケンス番号を判定
        public bool IsScript(int i_ScrID)
        {
            // Compares against the ID Trig stored in slot 0; after a Clear that slot holds
            // whatever CPrmValS64.Clear leaves there.
            if (m_ValI.Get(0) == i_ScrID)
            {
                return true;
            }
            return false;
        }

        // スクリプトの始動
        public void Trig(int i_ScrID, bool i_Check)
        {
            // Does nothing until a binary has been loaded.
            if (m_ScriptBin == null) return;

            // With i_Check set, a script already running under the same ID is not restarted.
            if (i_Check && IsScript(i_ScrID)) return;

            Clear();

            m_TopSeq = 0;
            // 全シーケンスの初期化
            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                m_Territory[i].Initialize(m_TopSeq);
            }
            SetSeq(ESeqType.Main, m_TopSeq);

            // Written after Clear and the restart, because Clear wipes m_ValI.
            m_ValI.Set(0, i_ScrID);     // スクリプトIDを登録
        }

        // スクリプトループカウント
        public int Tick()
        {
            // 足りていないTickをここで消化させる。1.0fを超えたら、余りをストックさせておく
            m_TickFrm += m_TickSpd;

            int l_Loop = (int)m_TickFrm;
            m_TickFrm -= l_Loop;

            // スクリプトを進めるためのループ構造
            for (int i = 0; i < l_Loop; ++i)
            {
                _Tick();
            }

            // The main address is -1 once Main has ended.
            return m_Territory[(int)ESeqType.Main].GetCurSeq();
        }

        private int _Tick()
        {
            // スクリプトが正常に実装されていないと進まない
            if (m_ScriptBin == null) return 0;

            // Territories run in index order, Main first. m_SeqType is set before each TickSub so
            // that handlers calling AddFunction, GetAutoVar or the wait methods act on that
            // territory, and it keeps the last running type afterwards.
            for (int i = 0; i < (int)ESeqType.Max; ++i)
            {
                if (m_Territory[i].GetCurSeq() != -1)
                {
                    m_SeqType = (ESeqType)i;
                    // TickSub returns the address to resume from next step, or -1 to end the
                    // sequence.
                    m_Territory[i].SetCurSeq(TickSub(m_Territory[i].GetCurSeq()));
                }
            }

            m_TickCount++;

            return m_Territory[(int)ESeqType.Main].GetCurSeq();
        }

        /// <summary>
        /// Runs commands from i_Ptr until a handler calls Exit or Quit; both stop the loop, because
        /// only IsCont is checked. Reaching the end of the script or an unknown command ID returns
        /// -1 instead.
        /// </summary>
        private int TickSub(int i_Ptr) 
        {
			int l_ScrIndex = i_Ptr;

			// Reset to Cont, since the previous step left the state at Exit or Quit.
			Cont ();
			while (this.IsCont()) {
                // シーケンスの末端である場合
                if (CScriptCmd.IsEnd(l_ScrIndex, this))
                {
                    return -1;
                }

                // Command命令行数とコード情報
                m_LastCmdLineNum = 0;
                // Reset for every command, so without line info the line number stays 0.
                m_CmdInfoSize = 0;
                if (m_FileHeader.m_IsCmdLineInfo)
                {
                    // 4-byte little-endian line number: bytes 2A 00 00 00 give 42. A 2-byte
                    // little-endian signed file index follows, and -1 keeps the previous file
                    // name.
                    m_LastCmdLineNum = m_ScriptBin[l_ScrIndex + 3] << 24 | m_ScriptBin[l_ScrIndex + 2] << 16 | m_ScriptBin[l_ScrIndex + 1] << 8 | m_ScriptBin[l_ScrIndex + 0];
                    l_ScrIndex += 4;
                    m_CmdInfoSize += 4;

                    short l_FileIndex = (short)(m_ScriptBin[l_ScrIndex + 1] << 8 | m_ScriptBin[l_ScrIndex + 0]);
                    if (l_FileIndex != -1)
                    {
                        m_LastCmdLineFn = m_FileHeader.m_UseFileName[l_FileIndex];
                    }
                    l_ScrIndex += 2;
                    m_CmdInfoSize += 2;
                }

                // 命令ID計算
                int l_Command;
                // Only the single-byte branch matches the current size; the others would read
                // little-endian 2- or 4-byte IDs.
                if (COMMAND_SIZE == 4)
                {
                    l_Command = m_ScriptBin[l_ScrIndex + 3] << 24 | m_ScriptBin[l_ScrIndex + 2] << 16 | m_ScriptBin[l_ScrIndex + 1] << 8 | m_ScriptBin[l_ScrIndex + 0];
                }
                else if (COMMAND_SIZE == 2)
                {
                    l_Command = m_ScriptBin[l_ScrIndex + 1] << 8 | m_ScriptBin[l_ScrIndex + 0];
                }
                else
                {
                    l_Command = m_ScriptBin[l_ScrIndex + 0];
                }

                l_ScrIndex += COMMAND_SIZE;
                m_CmdInfoSize += COMMAND_SIZE;

                // The handler receives the address just after the command ID and returns the
                // address of the next command.
                CScriptCmd.CmdFunc l_ScrCmd = CScriptCmd.GetCmd(l_Command);
                if (null == l_ScrCmd)
                {
                    return -1;
                }

                // 命令開始
                l_ScrIndex = l_ScrCmd(l_ScrIndex, this);
            }

            return l_ScrIndex;
        }

        //--------------------------------------------------------------------
        // Get・Set関数
        //--------------------------------------------------------------------

        public int GetTopSeq()
        {
            return m_TopSeq;
        }

        // シーケンスの判定
        public bool IsSeq(ESeqType seqNo = ESeqType.Main)
        {
            // True while the sequence's address is not -1, whether it has not started or has
            // ended.
            if (GetCurSeq(seqNo) != EXIT_SEQ_POINTER)
            {
                return true;
            }
            return false;
        }

        // メインシーケンス取得
        public int GetCurSeq(ESeqType seqNo = ESeqType.Main)
        {
            return m_Territory[(int)seqNo].GetCurSeq();
        }

        // メインシーケンスの登録
        public void SetSeq(ESeqType i_SeqNo, int i_CurSeq)
        {
            byte i_Index = (byte)i_SeqNo;
            // The enum value becomes the base frame's m_Index; Create resets the territory before
            // starting it.
            m_Territory[(int)i_Index].Create(i_Index, i_CurSeq);
        }

        // メインシーケンスの登録
        private void SetSeqOffset(ESeqType i_SeqNo, int i_Offset)
        {
            byte i_Index = (byte)i_SeqNo;
            m_Territory[(int)i_Index].CreateOffset(i_Index, i_Offset);
        }

        // シーケンスの終了
        public void ClearSeq(ESeqType i_SeqNo = ESeqType.Main)
        {
            // On a running sequence this sets the address to -1, so _Tick no longer runs it.
            m_Territory[(int)i_SeqNo].Clear();
        }

        // 関数ノード登録
        public void AddFunction(int i_ReturnOffset, byte i_RetMold, long i_RetParamData, short i_RetParamInfo)
        {
            // Pushes onto the territory that is executing right now, chosen by m_SeqType.
            m_Territory[(int)m_SeqType].AddFunction((byte)m_SeqType, i_ReturnOffset, i_RetMold, i_RetParamData, i_RetParamInfo);
        }

        // 関数ノード削除
        public void DelFunction()
        {
            // Checks GetFuncData first, so nothing is removed when the push count hides every
            // frame; when something is removed, it is the top frame.
            if (null != m_Territory[(int)m_SeqType].GetFuncData())
            {
                m_Territory[(int)m_SeqType].DelFunction();
            }
        }

        // 関数が返ってくる場所（アドレス）を返す
        public int GetFuncReturnInfo(ref byte i_RetMold, ref SNumberParam64Bit i_RetParam)
        {
            // Uses the frame GetFuncData selects, which respects the push count. The mold and
            // parameter are filled only when a frame exists; otherwise the result is 0 and the
            // refs are untouched.
            CScriptFunc l_FuncNode = m_Territory[(int)m_SeqType].GetFuncData();
            if (null != l_FuncNode)
            {
                int l_RetInfoAddr = l_FuncNode.m_RetFileAddr;
                i_RetMold = l_FuncNode.m_RetMold;
                i_RetParam.m_Data = l_FuncNode.m_RetParamData;
                i_RetParam.SetInfo(l_FuncNode.m_RetParamInfo);
                return l_RetInfoAddr;
            }
            return 0;
        }

        public void PushFunction(int i_SeqNo)
        {
            // Takes an explicit sequence number instead of the executing one, so one sequence can
            // shift another's frame view.
            m_Territory[i_SeqNo].PushFunction();
        }

        public void PopFunction(int i_SeqNo)
        {
            m_Territory[i_SeqNo].PopFunction();
        }

        // スクリプトの実態を参照する
        public byte[] GetBinary()
        {
            return m_ScriptBin;
        }

        // ゲームオブジェクトを取得する
        public GameObject GetGameObject()
        {
            return m_GameObj;
        }

        // ファイル先頭とスクリプトの先頭の差を求める
        public int GetAddress(int i_Offset)
        {
            // After Setting or Trig the top is 0, so offset and address are equal.
            return m_TopSeq + i_Offset;
        }

        // スクリプトのアドレスとスクリプトファイルの差
        public int GetOffset(int i_Addr)
        {
            return i_Addr - m_TopSeq;
        }

        // VWaitの値を設定
        public void SetVWaitCounter(int i_Counter)
        {
            // The wait wrappers below act on the executing territory only.
            m_Territory[(int)m_SeqType].SetVWaitCounter(i_Counter);
        }

        // VWaitのカウントを取得
        public int GetVWaitCounter()
        {
            return m_Territory[(int)m_SeqType].GetVWaitCounter();
        }

        // VWaitの値を設定
        public void SetRecVWait(int i_Wait)
        {
            m_Territory[(int)m_SeqType].SetRecVWait(i_Wait);
        }

        // VWaitのカウントを取得
        public int GetRecVWait()
        {
            return m_Territory[(int)m_SeqType].GetRecVWait();
        }

        // VWaitは継続しているか
        public bool UpdateVWait()
        {
            return m_Territory[(int)m_SeqType].UpdateVWait();
        }

        // スクリプトファイルデータ取得 スクリプトのバイナリデータは含まず
        // スクリプトヘッダーを返す
        private CScriptHeader GetFileHeader()
        {
            return m_FileHeader;
        }

        // スクリプトファイルID取得
        // スクリプトのファイルIDを返す
        private ushort GetFileNo()
        {
            return m_FileHeader.m_FileNo;
        }

        // ファイルサイズ取得
        // ヘッダー含めずに、ファイルのバイナリサイズを返す
        private int GetFileSize()
        {
            return m_FileSize;
        }

        // シーケンスタイプの取得
        public ESeqType GetSeqType()
        {
            return m_SeqType;
        }

        // シーケンスタイプの設定
        public void SetSeqType(ESeqType i_SeqType)
        {
            m_SeqType = i_SeqType;
        }

        // 待機モード取得
        public EWaitMode GetWaitMode()
        {
            return m_WaitMode;
        }

        // 待機モードセット
        public void SetWaitMode(EWaitMode i_Mode)
        {
            m_WaitMode = i_Mode;
        }

        // Tickのカウント数を取得
        // スクリプトのループカウントを返す
        private int GetTickCount()
        {
            return m_TickCount;
        }

        // Tickのカウント数を設定
        // スクリプトのループカウントを設定する
        private void SetTickCount(int i_Tickcount)
        {
            m_TickCount = i_Tickcount;
        }

        // スクリプトループスピード設定
        // 1.0fで1フレームにつき1回、0.2fなら5フレームにつき1回進む
        private void SetTickSpd(float i_Spd)
        {
            m_TickSpd = i_Spd;
        }

        // スクリプトループスピード取得
        private float GetTickSpd()
        {
            return m_TickSpd;
        }

        //--------------------------------------------------------------------
        // 変数・フラグ・文字列
        //--------------------------------------------------------------------

        // フラグ情報などのクリア
        public void FlgClear()
        {
            m_Flg.Clear();
        }

        public void ValIClear()
        {
            m_ValI.Clear();
        }

        public void ValFClear()
        {
            m_ValF.Clear();
        }

        public void StrClear()
        {
            m_Str.Clear();
        }

        //--------------------------------------------------------------------
        // Auto変数取得関数
        //--------------------------------------------------------------------
        public CScriptVar GetAutoVar()
        {
            // Returns the locals of the frame GetFuncData selects, or null when none is visible.
            return m_Territory[(int)m_SeqType].GetAutoVar();
        }

        //--------------------------------------------------------------------
        // スクリプトの実行処理状態
        //--------------------------------------------------------------------
        enum ESeqState
        {
            /// <summary>
            /// Exit and Quit differ only by value; TickSub stops on either one.
            /// </summary>
            Exit,
            Quit,
            Cont,
        }

        public void Exit()
        {
            m_State = ESeqState.Exit;
        }

        public bool IsExit()
        {
            return m_State == ESeqState.Exit;
        }

        public void Quit()
        {
            m_State = ESeqState.Quit;
        }

        public bool IsQuit()
        {
            return m_State == ESeqState.Quit;
        }

        public void Cont()
        {
            m_State = ESeqState.Cont;
        }

        public bool IsCont()
        {
            return m_State == ESeqState.Cont;
        }

        public enum ESeqType
        {
            /// <summary>
            /// Main is 0. SubTop through SubBtm (1 to 32) are 32 sub sequences, and Max (33) sizes
            /// the territory array.
            /// </summary>
            Main,                   // メインのスクリプトシーケンス
            SubTop,                 // サブスクリプトの最初のシーケンス
            SubBtm = 32,            // サブスクリプトの最後のシーケンス
            Max,
        }

        public enum EWaitMode
        {
            None,                   // ウェイト状態ではない
            Wait,                   // ウェイト状態
        }
    }

}
