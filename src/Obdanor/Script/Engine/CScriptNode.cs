/*
 * Evaluates expression trees stored in a script byte buffer, either as a condition that decides a
 * jump or as a formula that yields a number or text. Each public entry point resets a shared,
 * preallocated node pool. Parse then rebuilds the tree from fixed 15-byte records by following
 * 1-based child indexes, and a recursive evaluator walks it bottom-up. Leaf parameters that are
 * not literal numbers are resolved through callbacks installed by SetDataFunc, and both entry
 * points skip evaluation unless the flag, value and string callbacks are all set. Because the pool
 * is reused, a parsed tree is valid only until the next call resets it.
 */
using System;

namespace Obdanor.Script.Engine
{
    /// <summary>
    /// Holds only the node pool and the callbacks; no evaluation result is kept between calls,
    /// since each entry point returns or writes its result directly.
    /// </summary>
    internal class CScriptNode
    {
        /// <summary>
        /// One node rebuilt from a 15-byte record. After Parse, m_Type holds only bit 7 of the
        /// record's first byte (0 operator, 1 data, as in EType) and m_Ope holds the low seven
        /// bits. m_Left and m_Right are pool nodes, or null when the record's child index is 0.
        /// </summary>
        private class CNodeInfo
        {
            /// <summary>
            /// Raw 64-bit payload from record bytes 1-8, plus the 16-bit info word from bytes 9-10
            /// set through SetInfo; the evaluators assign it into results or pass it by ref to the
            /// callbacks.
            /// </summary>
            public SNumberParam64Bit m_Prm;
            public byte m_Type;
            /// <summary>
            /// Operator code; the evaluators act on it only for the root and for operator-typed
            /// children, because data-typed children are never recursed into.
            /// </summary>
            public byte m_Ope;
            /// <summary>
            /// Both evaluators visit the left child before the right one, so callbacks for the left
            /// side run first.
            /// </summary>
            public CScriptNode.CNodeInfo m_Left;
            public CScriptNode.CNodeInfo m_Right;
        }

        /// <summary>
        /// Operand resolved to a concrete value before an operator is applied; which of m_Int,
        /// m_Float or m_String is meaningful depends on m_Mold.
        /// </summary>
        private class CNodeData
        {
            public long m_Int;
            public float m_Float;
            public string m_String;
            public ENumber64Mold m_Mold;

            public CNodeData()
            {
                this.m_String = "";
            }
        }

        /// <summary>
        /// Value produced by evaluating one subtree. m_NumPrm carries the number, the parameter
        /// reference or a StringBuffer marker, and m_String carries the text when a Plus produced a
        /// string. Results are passed up to the parent and, at the top, tested by BinaryTreeJump or
        /// copied out by BinaryTreeFormula.
        /// </summary>
        private class CTreeNodeData
        {
            public SNumberParam64Bit m_NumPrm;
            /// <summary>
            /// Allocated per instance, so text built in one result never shares a buffer with
            /// another result.
            /// </summary>
            public CScriptString m_String = new CScriptString();

            public CTreeNodeData()
            {
            }

            /// <summary>
            /// Sets only the payload; used to build the 1 and 0 results that every comparison and
            /// logical operator returns.
            /// </summary>
            public CTreeNodeData(long i_Data)
            {
                this.m_NumPrm.m_Data = i_Data;
            }
        }

        /// <summary>
        /// Asked for a boolean parameter's state; the evaluators turn true into 1 and false into 0.
        /// </summary>
        public delegate bool IsFlgFunc(ref SNumberParam64Bit i_Info, object i_Seq);

        /// <summary>
        /// Resolves a numeric parameter to a CParamValue whose m_Mold selects m_Int or m_Float.
        /// </summary>
        public delegate CParamValue GetValFunc(ref SNumberParam64Bit i_Info, object i_Seq);

        /// <summary>
        /// Resolves a string parameter or string literal reference to its text; only the returned
        /// m_Str is read.
        /// </summary>
        public delegate CScriptString GetStrFunc(ref SNumberParam64Bit i_Info, object i_Seq);

        /// <summary>
        /// Maps a script-relative offset to the index in the byte buffer where a jump condition's
        /// tree begins.
        /// </summary>
        public delegate int GetScrAddrFunc(object i_Seq, int i_Offset);

        /// <summary>
        /// Values of bit 7 of a record's first byte; both evaluators test the raw byte against 0
        /// rather than using these names.
        /// </summary>
        private enum EType
        {
            Operator = 0,
            Data = 1,
        }

        /// <summary>
        /// Values of the low seven bits of a record's first byte. BinaryTreeJumpJudge handles all
        /// seventeen. BinaryTreeFormulaCalc handles only Plus through BitOr, so a comparison or
        /// logical operator inside a formula yields a result with default fields.
        /// </summary>
        private enum EOperatorType
        {
            DoubleEquip = 0,
            NotEquip = 1,
            L_Arrow = 2,
            L_EquipArrow = 3,
            R_Arrow = 4,
            R_EquipArrow = 5,
            And = 6,
            Or = 7,
            Plus = 8,
            Minus = 9,
            Mul = 10,
            Dev = 11,
            Mod = 12,
            L_BitShift = 13,
            R_BitShift = 14,
            BitAnd = 15,
            BitOr = 16,
        }

        /// <summary>
        /// Byte width of one tree record: one type/operator byte, eight payload bytes, a two-byte
        /// info word and two two-byte child indexes (1+8+2+2+2). Parse and BinaryTreeFormula spell
        /// the same width as a literal 15, so the two must stay in step.
        /// </summary>
        private const int _NODE_SIZE = 15;
        /// <summary>
        /// Number of pool nodes handed out since the last CountClear, which is also the index of
        /// the next node Create returns.
        /// </summary>
        private ushort m_Count;
        /// <summary>
        /// Pool capacity, fixed at construction and never below 1; a tree needs one pool node per
        /// record reference, root included.
        /// </summary>
        private ushort m_NodeMax;
        /// <summary>
        /// Preallocated node pool reused by every evaluation; nodes are recycled rather than
        /// allocated per call.
        /// </summary>
        private CScriptNode.CNodeInfo[] m_Info;
        /// <summary>
        /// Set together by SetDataFunc. The three data callbacks gate evaluation in both entry
        /// points; m_GetAddrFunc is used only by BinaryTreeJump.
        /// </summary>
        private CScriptNode.IsFlgFunc m_FlgPrmFunc;
        private CScriptNode.GetValFunc m_ValPrmFunc;
        private CScriptNode.GetStrFunc m_StrPrmFunc;
        private CScriptNode.GetScrAddrFunc m_GetAddrFunc;

        private byte GetU8(byte[] i_Buffer, int i_Ptr)
        {
            byte num = i_Buffer[i_Ptr];
            return num;
        }

        private sbyte GetS8(byte[] i_Buffer, int i_Ptr)
        {
            // The cast reinterprets the byte, so 0xFF reads as -1.
            sbyte num = (sbyte)i_Buffer[i_Ptr];
            return num;
        }

        /// <summary>
        /// These readers use BitConverter, so multi-byte fields are read in the platform's byte
        /// order, and a read running past the end of the buffer throws rather than returning a
        /// partial value.
        /// </summary>
        private ushort GetU16(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToUInt16(i_Buffer, i_Ptr);
        }

        private short GetS16(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToInt16(i_Buffer, i_Ptr);
        }

        private uint GetU32(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToUInt32(i_Buffer, i_Ptr);
        }

        private int GetS32(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToInt32(i_Buffer, i_Ptr);
        }

        private ulong GetU64(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToUInt64(i_Buffer, i_Ptr);
        }

        private long GetS64(byte[] i_Buffer, int i_Ptr)
        {
            return BitConverter.ToInt64(i_Buffer, i_Ptr);
        }

        /// <summary>
        /// Builds the whole pool up front so parsing never allocates nodes.
        /// </summary>
        public CScriptNode(ushort i_NodeMax)
        {
            // A capacity of 0 is raised to 1, so the pool always holds the root node that each
            // entry point takes before parsing.
            if (i_NodeMax == 0)
                i_NodeMax = 1;
            this.m_Count = (ushort)0;
            this.m_NodeMax = i_NodeMax;
            this.m_Info = new CScriptNode.CNodeInfo[(int)this.m_NodeMax];
            for (int index = 0; index < (int)this.m_NodeMax; ++index)
                this.m_Info[index] = new CScriptNode.CNodeInfo();
            // Callbacks start null; until SetDataFunc installs the flag, value and string
            // callbacks, both entry points skip evaluation.
            this.m_FlgPrmFunc = (CScriptNode.IsFlgFunc)null;
            this.m_ValPrmFunc = (CScriptNode.GetValFunc)null;
            this.m_StrPrmFunc = (CScriptNode.GetStrFunc)null;
            this.m_GetAddrFunc = (CScriptNode.GetScrAddrFunc)null;
        }

        /// <summary>
        /// Returns every pool node to the free state. It is called at the start of each entry point
        /// before the root is taken, which invalidates any tree parsed earlier.
        /// </summary>
        private void CountClear()
        {
            this.m_Count = (ushort)0;
        }

        private ushort GetCount()
        {
            return this.m_Count;
        }

        private ushort GetNodeMax()
        {
            return this.m_NodeMax;
        }

        /// <summary>
        /// Hands out pool nodes in array order and returns null once m_Count reaches m_NodeMax.
        /// </summary>
        private CScriptNode.CNodeInfo Create()
        {
            if ((int)this.m_Count >= (int)this.m_NodeMax)
                return (CScriptNode.CNodeInfo)null;
            // The node comes from the preallocated array, so it is the same object that an earlier
            // tree used at this position.
            CScriptNode.CNodeInfo mInfo = this.m_Info[(int)this.m_Count];
            ++this.m_Count;
            // Only the links and the type are reset here; m_Prm and m_Ope keep values from an
            // earlier tree until Parse overwrites them, which it does for every node it fills.
            mInfo.m_Left = (CScriptNode.CNodeInfo)null;
            mInfo.m_Right = (CScriptNode.CNodeInfo)null;
            mInfo.m_Type = (byte)0;
            return mInfo;
        }

        /// <summary>
        /// Installs the resolvers for parameter leaves and the address mapper. It must be called
        /// before evaluating; a null for any of the first three makes both entry points return
        /// without evaluating.
        /// </summary>
        public void SetDataFunc(
          CScriptNode.IsFlgFunc i_FlgFunc,
          CScriptNode.GetValFunc i_ValFunc,
          CScriptNode.GetStrFunc i_StrFunc,
          CScriptNode.GetScrAddrFunc i_GetAddrFunc)
        {
            this.m_FlgPrmFunc = i_FlgFunc;
            this.m_ValPrmFunc = i_ValFunc;
            this.m_StrPrmFunc = i_StrFunc;
            this.m_GetAddrFunc = i_GetAddrFunc;
        }

        /// <summary>
        /// Fills i_Node from the record at i_Ptr and recursively builds its children. i_TopPtr is
        /// the start of the record table, and child index n (1-based) lives at i_TopPtr + (n - 1) *
        /// 15, so index 1 is the root record and index 3 starts 30 bytes in. A record referenced by
        /// two parents is parsed twice into two pool nodes.
        /// </summary>
        private void Parse(
          CScriptNode.CNodeInfo i_Node,
          byte[] i_Buffer,
          int i_TopPtr,
          int i_Ptr)
        {
            // The first byte holds both the type and the operator; it is split below, after the
            // payload and the info word are read.
            i_Node.m_Type = this.GetU8(i_Buffer, i_Ptr);
            i_Node.m_Prm.m_Data = this.GetS64(i_Buffer, i_Ptr + 1);
            i_Node.m_Prm.SetInfo(this.GetS16(i_Buffer, i_Ptr + 9));
            // Example: a first byte of 0x08 gives m_Ope 8 (Plus) and m_Type 0, while 0x80 gives
            // m_Ope 0 and m_Type 1 (data).
            i_Node.m_Ope = (byte)((uint)i_Node.m_Type & (uint)sbyte.MaxValue);
            i_Node.m_Type = (byte)((int)i_Node.m_Type >> 7 & 1);
            // A child index of 0 means the node has no child on that side.
            short leftIndex = this.GetS16(i_Buffer, i_Ptr + 11);
            short rightIndex = this.GetS16(i_Buffer, i_Ptr + 13);
            if ((int)leftIndex != 0)
            {
                i_Node.m_Left = this.Create();
                // The left subtree is fully built before the right child is created, so pool nodes
                // are taken in depth-first, left-first order.
                this.Parse(i_Node.m_Left, i_Buffer, i_TopPtr, i_TopPtr + ((int)leftIndex - 1) * 15);
            }
            if ((int)rightIndex == 0)
                return;
            i_Node.m_Right = this.Create();
            this.Parse(i_Node.m_Right, i_Buffer, i_TopPtr, i_TopPtr + ((int)rightIndex - 1) * 15);
        }

        /// <summary>
        /// Evaluates a conditional jump operand. It reads a 4-byte jump value and a 4-byte tree
        /// offset at i_Ptr, maps the offset to a buffer address and evaluates the tree found there.
        /// It returns 8, the byte width of the two fields read, when the condition is non-zero;
        /// otherwise it returns the jump value with bit 31 set, so the two outcomes are told apart
        /// by that bit.
        /// </summary>
        public uint BinaryTreeJump(byte[] i_Buffer, int i_Ptr, object i_Seq)
        {
            uint jumpValue = this.GetU32(i_Buffer, i_Ptr);
            int offset = this.GetS32(i_Buffer, i_Ptr + 4);
            // The address comes from the callback rather than from i_Ptr, so the tree may sit
            // anywhere in the buffer.
            int treeAddr = this.m_GetAddrFunc(i_Seq, offset);
            // Without the three data callbacks the tree is not parsed, and the jump value is
            // returned as if the condition were false.
            if (this.m_FlgPrmFunc != null && this.m_ValPrmFunc != null && this.m_StrPrmFunc != null)
            {
                this.CountClear();
                CScriptNode.CNodeInfo i_Node = this.Create();
                // The two bytes at treeAddr are skipped, matching BinaryTreeFormula, which reads
                // the two bytes before its records as a record count; the root is the first record
                // after them.
                this.Parse(i_Node, i_Buffer, treeAddr + 2, treeAddr + 2);
                // Comparison and logical operators return a payload of 1 or 0, so this test reads
                // their truth directly. Any operator and operand combination the evaluator does
                // not handle returns a fresh result whose payload is 0, which counts as false.
                if (this.BinaryTreeJumpJudge(i_Node, i_Seq).m_NumPrm.m_Data != 0L)
                    return (uint)8;
            }
            // Example: a jump value of 0x40 comes back as 0x80000040.
            return jumpValue | 0x80000000u;
        }

        /// <summary>
        /// Recursive condition evaluator. Children are evaluated first: an operator child returns
        /// its computed CTreeNodeData, and a data child contributes only its raw parameter. A node
        /// with no children is judged by its own parameter: true for a non-zero number, a true flag
        /// or non-empty text. Otherwise both sides are resolved to CNodeData and m_Ope selects the
        /// operation. Comparisons and logical operators return 1 or 0, and arithmetic returns a
        /// computed value.
        /// </summary>
        private CScriptNode.CTreeNodeData BinaryTreeJumpJudge(
          CScriptNode.CNodeInfo i_Node,
          object i_Seq)
        {
            // These defaults stand in for a missing side, so a node with only one child still
            // reaches the operator switch with the other operand unresolved.
            CScriptNode.CTreeNodeData leftTree = new CScriptNode.CTreeNodeData();
            CScriptNode.CTreeNodeData rightTree = new CScriptNode.CTreeNodeData();
            bool hasLeft = false;
            bool hasRight = false;
            if (i_Node.m_Left != null)
            {
                if ((int)i_Node.m_Left.m_Type == 0)
                    leftTree = this.BinaryTreeJumpJudge(i_Node.m_Left, i_Seq);
                else
                    leftTree.m_NumPrm = i_Node.m_Left.m_Prm;
                hasLeft = true;
            }
            if (i_Node.m_Right != null)
            {
                if ((int)i_Node.m_Right.m_Type == 0)
                    rightTree = this.BinaryTreeJumpJudge(i_Node.m_Right, i_Seq);
                else
                    rightTree.m_NumPrm = i_Node.m_Right.m_Prm;
                hasRight = true;
            }
            // trueData and falseData are new instances on every call, so a returned result is
            // never an object shared with another evaluation.
            CScriptNode.CNodeData leftValue = new CScriptNode.CNodeData();
            CScriptNode.CNodeData rightValue = new CScriptNode.CNodeData();
            CScriptNode.CTreeNodeData trueData = new CScriptNode.CTreeNodeData(1L);
            CScriptNode.CTreeNodeData falseData = new CScriptNode.CTreeNodeData(0L);
            CScriptNode.CTreeNodeData result = new CScriptNode.CTreeNodeData();
            // Leaf case: reached for the root when it has no children, or for an operator-typed
            // child with none, since data-typed children never recurse. If the parameter matches
            // none of the kinds below, control falls through to the operator switch with default
            // operands.
            if (!hasLeft && !hasRight)
            {
                SNumberParam64Bit numPrm = i_Node.m_Prm;
                // Literal number: the mold recorded in the parameter picks the integer or float
                // view of the payload.
                if (numPrm.IsNumber())
                {
                    if (numPrm.GetMold() == ENumber64Mold.Int)
                    {
                        if (numPrm.GetIntNumber() != 0L)
                            return trueData;
                        return falseData;
                    }
                    // Float truth is tested in double, so 0.0f and -0.0f both count as false while
                    // NaN counts as true.
                    if ((double)numPrm.GetFloatNumber() != 0.0)
                        return trueData;
                    return falseData;
                }
                if (numPrm.IsParamValue())
                {
                    // The mold returned by the callback, not the stored one, decides whether m_Int
                    // or m_Float is tested.
                    CParamValue paramValue = this.m_ValPrmFunc(ref numPrm, i_Seq);
                    if (paramValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (paramValue.m_Int != 0L)
                            return trueData;
                        return falseData;
                    }
                    if ((double)paramValue.m_Float != 0.0)
                        return trueData;
                    return falseData;
                }
                // Flag parameter: the callback's answer is the truth value.
                if (numPrm.IsParamBool())
                {
                    if (this.m_FlgPrmFunc(ref numPrm, i_Seq))
                        return trueData;
                    return falseData;
                }
                if (numPrm.IsParamString() || numPrm.IsString())
                {
                    // Empty text is false and any other text is true.
                    if (this.m_StrPrmFunc(ref numPrm, i_Seq).m_Str.Length != 0)
                        return trueData;
                    return falseData;
                }
            }
            else
            {
                // Operands are resolved in a fixed order: literal number, numeric parameter, flag,
                // string parameter or literal, and then text carried up from a child Plus. A flag
                // becomes Int 1 or 0 so that it can be compared with numbers. A side matching
                // nothing keeps the CNodeData defaults.
                if (leftTree.m_NumPrm.IsNumber())
                {
                    SNumberParam64Bit numPrm = leftTree.m_NumPrm;
                    leftValue.m_Mold = numPrm.GetMold();
                    if (leftValue.m_Mold == ENumber64Mold.Int)
                        leftValue.m_Int = numPrm.GetIntNumber();
                    else
                        leftValue.m_Float = numPrm.GetFloatNumber();
                }
                else if (leftTree.m_NumPrm.IsParamValue())
                {
                    CParamValue paramValue = this.m_ValPrmFunc(ref leftTree.m_NumPrm, i_Seq);
                    leftValue.m_Mold = paramValue.m_Mold;
                    leftValue.m_Int = paramValue.m_Int;
                    leftValue.m_Float = paramValue.m_Float;
                }
                else if (leftTree.m_NumPrm.IsParamBool())
                {
                    leftValue.m_Mold = ENumber64Mold.Int;
                    leftValue.m_Int = !this.m_FlgPrmFunc(ref leftTree.m_NumPrm, i_Seq) ? 0L : 1L;
                }
                else if (leftTree.m_NumPrm.IsParamString() || leftTree.m_NumPrm.IsString())
                {
                    leftValue.m_Mold = ENumber64Mold.StringBuffer;
                    leftValue.m_String = this.m_StrPrmFunc(ref leftTree.m_NumPrm, i_Seq).m_Str;
                }
                else if (leftTree.m_NumPrm.GetDiscrimination() == ENumber64Disc.StringBuffer)
                {
                    leftValue.m_Mold = ENumber64Mold.StringBuffer;
                    leftValue.m_String = leftTree.m_String.m_Str;
                }
                // The right side is resolved the same way, after the left, so left-side callbacks
                // always fire first.
                if (rightTree.m_NumPrm.IsNumber())
                {
                    SNumberParam64Bit numPrm = rightTree.m_NumPrm;
                    rightValue.m_Mold = numPrm.GetMold();
                    if (rightValue.m_Mold == ENumber64Mold.Int)
                        rightValue.m_Int = numPrm.GetIntNumber();
                    else
                        rightValue.m_Float = numPrm.GetFloatNumber();
                }
                else if (rightTree.m_NumPrm.IsParamValue())
                {
                    CParamValue paramValue = this.m_ValPrmFunc(ref rightTree.m_NumPrm, i_Seq);
                    rightValue.m_Mold = paramValue.m_Mold;
                    rightValue.m_Int = paramValue.m_Int;
                    rightValue.m_Float = paramValue.m_Float;
                }
                else if (rightTree.m_NumPrm.IsParamBool())
                {
                    rightValue.m_Mold = ENumber64Mold.Int;
                    rightValue.m_Int = !this.m_FlgPrmFunc(ref rightTree.m_NumPrm, i_Seq) ? 0L : 1L;
                }
                else if (rightTree.m_NumPrm.IsParamString() || rightTree.m_NumPrm.IsString())
                {
                    rightValue.m_Mold = ENumber64Mold.StringBuffer;
                    rightValue.m_String = this.m_StrPrmFunc(ref rightTree.m_NumPrm, i_Seq).m_Str;
                }
                else if (rightTree.m_NumPrm.GetDiscrimination() == ENumber64Disc.StringBuffer)
                {
                    rightValue.m_Mold = ENumber64Mold.StringBuffer;
                    rightValue.m_String = rightTree.m_String.m_Str;
                }
            }
            // Each case tests mold pairs in turn and returns on the first match. A pair that no
            // branch covers, such as a string against a number, breaks out and returns the
            // untouched result, as does an opcode above 16.
            switch ((CScriptNode.EOperatorType)i_Node.m_Ope)
            {
                case CScriptNode.EOperatorType.DoubleEquip:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        // String equality uses the ordinal String.Equals, so case and culture are
                        // not folded: "A" differs from "a".
                        if (leftValue.m_String.Equals(rightValue.m_String))
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int == rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        // Floats are widened to double for the test, which does not change the
                        // outcome of the comparison.
                        if ((double)leftValue.m_Float == (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        // Mixed Int and Float compare after converting the long to float, so large
                        // integers round: 16777217 becomes 16777216f and compares equal to it.
                        if ((float)leftValue.m_Int == rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float == (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.NotEquip:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (!leftValue.m_String.Equals(rightValue.m_String))
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int != rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float != (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((float)leftValue.m_Int != rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float != (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.L_Arrow:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        // Ordering of strings uses string.Compare without options, which compares
                        // by the current culture rather than ordinally, unlike the equality cases
                        // above.
                        if (string.Compare(leftValue.m_String, rightValue.m_String) < 0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int < rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float < (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((float)leftValue.m_Int < rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float < (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.L_EquipArrow:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (string.Compare(leftValue.m_String, rightValue.m_String) <= 0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int <= rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float <= (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((float)leftValue.m_Int <= rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float <= (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.R_Arrow:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (string.Compare(leftValue.m_String, rightValue.m_String) > 0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int > rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float > (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((float)leftValue.m_Int > rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float > (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.R_EquipArrow:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer && rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (string.Compare(leftValue.m_String, rightValue.m_String) >= 0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int >= rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float >= (double)rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((float)leftValue.m_Int >= rightValue.m_Float)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Float >= (float)rightValue.m_Int)
                            return trueData;
                        return falseData;
                    }
                    break;
                // Logical operators accept only numeric pairs, and a flag operand arrives here as
                // Int 1 or 0. String operands hit no branch and yield the default result, which
                // BinaryTreeJump reads as false. Both sides were already evaluated, so there is no
                // short-circuit and both sides' callbacks have run.
                case CScriptNode.EOperatorType.And:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int != 0L && rightValue.m_Int != 0L)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float != 0.0 && (double)rightValue.m_Float != 0.0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Int != 0.0 && (double)rightValue.m_Float != 0.0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if ((double)leftValue.m_Float != 0.0 && (double)rightValue.m_Int != 0.0)
                            return trueData;
                        return falseData;
                    }
                    break;
                case CScriptNode.EOperatorType.Or:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (leftValue.m_Int != 0L || rightValue.m_Int != 0L)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Float != 0.0 || (double)rightValue.m_Float != 0.0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)leftValue.m_Int != 0.0 || (double)rightValue.m_Float != 0.0)
                            return trueData;
                        return falseData;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if ((double)leftValue.m_Float != 0.0 || (double)rightValue.m_Int != 0.0)
                            return trueData;
                        return falseData;
                    }
                    break;
                // Arithmetic in a condition produces a value instead of 1 or 0; BinaryTreeJump
                // then tests its payload, and a parent operator resolves it through the resolution
                // steps above.
                case CScriptNode.EOperatorType.Plus:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        // If the left side is text, the result is text: the right side is appended
                        // in its ToString form, so "HP" + 5 gives "HP5", and a right side of any
                        // other mold adds nothing.
                        result.m_String.m_Str = result.m_String.m_Str + leftValue.m_String;
                        if (rightValue.m_Mold == ENumber64Mold.Int)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_Int.ToString();
                        else if (rightValue.m_Mold == ENumber64Mold.Float)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_Float.ToString();
                        else if (rightValue.m_Mold == ENumber64Mold.StringBuffer)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_String;
                        // Marks the result as carrying text, so a parent picks it up through the
                        // StringBuffer branch of operand resolution.
                        result.m_NumPrm.SetDiscrimination(ENumber64Disc.StringBuffer);
                        result.m_NumPrm.SetMold(ENumber64Mold.StringBuffer);
                        break;
                    }
                    // Text on the right only: the left number is formatted first, so 5 + "HP"
                    // gives "5HP".
                    if (rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (leftValue.m_Mold == ENumber64Mold.Int)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_Int.ToString();
                        else if (leftValue.m_Mold == ENumber64Mold.Float)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_Float.ToString();
                        else if (leftValue.m_Mold == ENumber64Mold.StringBuffer)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_String;
                        result.m_String.m_Str = result.m_String.m_Str + rightValue.m_String;
                        result.m_NumPrm.SetDiscrimination(ENumber64Disc.StringBuffer);
                        result.m_NumPrm.SetMold(ENumber64Mold.StringBuffer);
                        break;
                    }
                    // Int pairs stay Int, and any pair with a Float is computed in float; for
                    // example, 3 + 0.5f gives Float 3.5.
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int + rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float + rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int + rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float + (float)rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.Minus:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int - rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float - rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int - rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float - (float)rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.Mul:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int * rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float * rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int * rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float * (float)rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    break;
                // Division by zero is skipped: the case breaks with the default result instead of
                // throwing for Int or producing infinity for Float.
                case CScriptNode.EOperatorType.Dev:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (rightValue.m_Int != 0L)
                        {
                            // Integer division truncates toward zero: -7 / 2 gives -3.
                            result.m_NumPrm.SetIntNumber(leftValue.m_Int / rightValue.m_Int);
                            result.m_NumPrm.SetMold(ENumber64Mold.Int);
                            break;
                        }
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)rightValue.m_Float != 0.0)
                        {
                            result.m_NumPrm.SetFloatNumber(leftValue.m_Float / rightValue.m_Float);
                            result.m_NumPrm.SetMold(ENumber64Mold.Float);
                            break;
                        }
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)rightValue.m_Float != 0.0)
                        {
                            result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int / rightValue.m_Float);
                            result.m_NumPrm.SetMold(ENumber64Mold.Float);
                            break;
                        }
                        break;
                    }
                    // For this pair the zero check is part of the condition itself; a zero divisor
                    // falls through to break like the other pairs.
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Int && rightValue.m_Int != 0L)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float / (float)rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    break;
                // Modulo applies only to two Ints with a non-zero divisor, and the sign follows
                // the dividend: -7 % 3 gives -1.
                case CScriptNode.EOperatorType.Mod:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int && rightValue.m_Int != 0L)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int % rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.L_BitShift:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        // The long is narrowed to int, and C# then masks a long shift count to its
                        // low six bits, so a count of 65 shifts by 1 and a count of 64 shifts by
                        // 0.
                        int shift = (int)rightValue.m_Int;
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int << shift);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.R_BitShift:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        int shift = (int)rightValue.m_Int;
                        // Right shift of a long is arithmetic and keeps the sign: -8 >> 1 gives
                        // -4.
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int >> shift);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                // Bitwise operators, like the shifts, accept only Int pairs; Float or text
                // operands give the default result.
                case CScriptNode.EOperatorType.BitAnd:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int & rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.BitOr:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int | rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
            }
            // Reached after any case that built a value or found no matching pair; in the latter
            // case the fields hold their defaults.
            return result;
        }

        /// <summary>
        /// Evaluates a formula stored at ptr as a two-byte record count followed by that many
        /// 15-byte records, writing the value to data and any text to strBuff. It returns the
        /// offset just past the records whether or not evaluation ran, so the caller can go on
        /// reading after the formula.
        /// </summary>
        public int BinaryTreeFormula(
          byte[] buffer,
          int ptr,
          ref SNumberParam64Bit data,
          CScriptString strBuff,
          object seq)
        {
            short nodeCount = this.GetS16(buffer, ptr);
            // Example: a count of 3 at ptr gives ptr + 2 + 45 = ptr + 47. The count only sets this
            // skip; Parse reaches records through child indexes.
            int nextPtr = ptr + (2 + (int)nodeCount * 15);
            // strBuff is cleared first, so without the data callbacks it comes back empty and data
            // is left as the caller passed it.
            if (strBuff != null)
                strBuff.m_Str = "";
            if (this.m_FlgPrmFunc != null && this.m_ValPrmFunc != null && this.m_StrPrmFunc != null)
            {
                this.CountClear();
                CScriptNode.CNodeInfo i_Node = this.Create();
                // The records start right after the count, and the first record is the root.
                this.Parse(i_Node, buffer, ptr + 2, ptr + 2);
                CScriptNode.CTreeNodeData formulaCalc = this.BinaryTreeFormulaCalc(i_Node, seq);
                // The whole parameter is copied out, so for a childless root data receives the
                // original reference or literal rather than a resolved value; its text form is in
                // strBuff.
                data = formulaCalc.m_NumPrm;
                if (strBuff != null)
                    strBuff.m_Str = formulaCalc.m_String.m_Str;
            }
            return nextPtr;
        }

        /// <summary>
        /// Formula evaluator with the same child recursion and operand resolution as
        /// BinaryTreeJumpJudge. A leaf, however, returns its own parameter together with a text
        /// rendering, and the operator switch covers only arithmetic, modulo, shifts and bitwise
        /// operators. Comparison or logical opcodes, and anything else unmatched, return a result
        /// with default fields.
        /// </summary>
        private CScriptNode.CTreeNodeData BinaryTreeFormulaCalc(
          CScriptNode.CNodeInfo node,
          object seq)
        {
            CScriptNode.CTreeNodeData leftTree = new CScriptNode.CTreeNodeData();
            CScriptNode.CTreeNodeData rightTree = new CScriptNode.CTreeNodeData();
            bool hasLeft = false;
            bool hasRight = false;
            if (node.m_Left != null)
            {
                if ((int)node.m_Left.m_Type == 0)
                    leftTree = this.BinaryTreeFormulaCalc(node.m_Left, seq);
                else
                    leftTree.m_NumPrm = node.m_Left.m_Prm;
                hasLeft = true;
            }
            if (node.m_Right != null)
            {
                if ((int)node.m_Right.m_Type == 0)
                    rightTree = this.BinaryTreeFormulaCalc(node.m_Right, seq);
                else
                    rightTree.m_NumPrm = node.m_Right.m_Prm;
                hasRight = true;
            }
            CScriptNode.CNodeData leftValue = new CScriptNode.CNodeData();
            CScriptNode.CNodeData rightValue = new CScriptNode.CNodeData();
            CScriptNode.CTreeNodeData result = new CScriptNode.CTreeNodeData();
            // A childless node yields its parameter unchanged, plus its value as text through
            // SetStringBuffer, so a formula that is a single literal or parameter still fills the
            // string output.
            if (!hasLeft && !hasRight)
            {
                result.m_NumPrm = node.m_Prm;
                this.SetStringBuffer(ref result.m_NumPrm, result.m_String, seq);
                return result;
            }
            // A childless operator child returns its raw parameter, so that parameter is resolved
            // again here through the callbacks.
            if (leftTree.m_NumPrm.IsNumber())
            {
                SNumberParam64Bit numPrm = leftTree.m_NumPrm;
                leftValue.m_Mold = numPrm.GetMold();
                if (leftValue.m_Mold == ENumber64Mold.Int)
                    leftValue.m_Int = numPrm.GetIntNumber();
                else
                    leftValue.m_Float = numPrm.GetFloatNumber();
            }
            else if (leftTree.m_NumPrm.IsParamValue())
            {
                CParamValue paramValue = this.m_ValPrmFunc(ref leftTree.m_NumPrm, seq);
                leftValue.m_Mold = paramValue.m_Mold;
                leftValue.m_Int = paramValue.m_Int;
                leftValue.m_Float = paramValue.m_Float;
            }
            else if (leftTree.m_NumPrm.IsParamBool())
            {
                leftValue.m_Mold = ENumber64Mold.Int;
                leftValue.m_Int = !this.m_FlgPrmFunc(ref leftTree.m_NumPrm, seq) ? 0L : 1L;
            }
            else if (leftTree.m_NumPrm.IsParamString() || leftTree.m_NumPrm.IsString())
            {
                leftValue.m_Mold = ENumber64Mold.StringBuffer;
                leftValue.m_String = this.m_StrPrmFunc(ref leftTree.m_NumPrm, seq).m_Str;
            }
            else if (leftTree.m_NumPrm.GetDiscrimination() == ENumber64Disc.StringBuffer)
            {
                leftValue.m_Mold = ENumber64Mold.StringBuffer;
                leftValue.m_String = leftTree.m_String.m_Str;
            }
            if (rightTree.m_NumPrm.IsNumber())
            {
                SNumberParam64Bit numPrm = rightTree.m_NumPrm;
                rightValue.m_Mold = numPrm.GetMold();
                if (rightValue.m_Mold == ENumber64Mold.Int)
                    rightValue.m_Int = numPrm.GetIntNumber();
                else
                    rightValue.m_Float = numPrm.GetFloatNumber();
            }
            else if (rightTree.m_NumPrm.IsParamValue())
            {
                CParamValue paramValue = this.m_ValPrmFunc(ref rightTree.m_NumPrm, seq);
                rightValue.m_Mold = paramValue.m_Mold;
                rightValue.m_Int = paramValue.m_Int;
                rightValue.m_Float = paramValue.m_Float;
            }
            else if (rightTree.m_NumPrm.IsParamBool())
            {
                rightValue.m_Mold = ENumber64Mold.Int;
                rightValue.m_Int = !this.m_FlgPrmFunc(ref rightTree.m_NumPrm, seq) ? 0L : 1L;
            }
            else if (rightTree.m_NumPrm.IsParamString() || rightTree.m_NumPrm.IsString())
            {
                rightValue.m_Mold = ENumber64Mold.StringBuffer;
                rightValue.m_String = this.m_StrPrmFunc(ref rightTree.m_NumPrm, seq).m_Str;
            }
            else if (rightTree.m_NumPrm.GetDiscrimination() == ENumber64Disc.StringBuffer)
            {
                rightValue.m_Mold = ENumber64Mold.StringBuffer;
                rightValue.m_String = rightTree.m_String.m_Str;
            }
            switch ((CScriptNode.EOperatorType)node.m_Ope)
            {
                case CScriptNode.EOperatorType.Plus:
                    if (leftValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        // Unlike the condition evaluator, the text starts as the left string by
                        // assignment rather than by appending to the result's initial buffer.
                        result.m_String.m_Str = leftValue.m_String;
                        if (rightValue.m_Mold == ENumber64Mold.Int)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_Int.ToString();
                        else if (rightValue.m_Mold == ENumber64Mold.Float)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_Float.ToString();
                        else if (rightValue.m_Mold == ENumber64Mold.StringBuffer)
                            result.m_String.m_Str = result.m_String.m_Str + rightValue.m_String;
                        result.m_NumPrm.SetDiscrimination(ENumber64Disc.StringBuffer);
                        result.m_NumPrm.SetMold(ENumber64Mold.StringBuffer);
                        break;
                    }
                    if (rightValue.m_Mold == ENumber64Mold.StringBuffer)
                    {
                        if (leftValue.m_Mold == ENumber64Mold.Int)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_Int.ToString();
                        else if (leftValue.m_Mold == ENumber64Mold.Float)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_Float.ToString();
                        else if (leftValue.m_Mold == ENumber64Mold.StringBuffer)
                            result.m_String.m_Str = result.m_String.m_Str + leftValue.m_String;
                        result.m_String.m_Str = result.m_String.m_Str + rightValue.m_String;
                        result.m_NumPrm.SetDiscrimination(ENumber64Disc.StringBuffer);
                        result.m_NumPrm.SetMold(ENumber64Mold.StringBuffer);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int + rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float + rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int + rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    // Reached for every pairing not matched above, not only Float with Int: it
                    // reads the left m_Float and the right m_Int whatever their molds, and always
                    // yields a Float.
                    result.m_NumPrm.SetFloatNumber(leftValue.m_Float + (float)rightValue.m_Int);
                    result.m_NumPrm.SetMold(ENumber64Mold.Float);
                    break;
                case CScriptNode.EOperatorType.Minus:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int - rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float - rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int - rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    // Same catch-all as in Plus: any remaining pairing is computed as the left
                    // m_Float minus the right m_Int.
                    result.m_NumPrm.SetFloatNumber(leftValue.m_Float - (float)rightValue.m_Int);
                    result.m_NumPrm.SetMold(ENumber64Mold.Float);
                    break;
                case CScriptNode.EOperatorType.Mul:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int * rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float * rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int * rightValue.m_Float);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    // Catch-all as in Plus and Minus: any remaining pairing multiplies the left
                    // m_Float by the right m_Int as float.
                    result.m_NumPrm.SetFloatNumber(leftValue.m_Float * (float)rightValue.m_Int);
                    result.m_NumPrm.SetMold(ENumber64Mold.Float);
                    break;
                case CScriptNode.EOperatorType.Dev:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        if (rightValue.m_Int != 0L)
                        {
                            result.m_NumPrm.SetIntNumber(leftValue.m_Int / rightValue.m_Int);
                            result.m_NumPrm.SetMold(ENumber64Mold.Int);
                            break;
                        }
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Float && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)rightValue.m_Float != 0.0)
                        {
                            result.m_NumPrm.SetFloatNumber(leftValue.m_Float / rightValue.m_Float);
                            result.m_NumPrm.SetMold(ENumber64Mold.Float);
                            break;
                        }
                        break;
                    }
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Float)
                    {
                        if ((double)rightValue.m_Float != 0.0)
                        {
                            result.m_NumPrm.SetFloatNumber((float)leftValue.m_Int / rightValue.m_Float);
                            result.m_NumPrm.SetMold(ENumber64Mold.Float);
                            break;
                        }
                        break;
                    }
                    // Catch-all for any pairing not matched above: only the right m_Int is checked
                    // for zero before the left m_Float is divided by it.
                    if (rightValue.m_Int != 0L)
                    {
                        result.m_NumPrm.SetFloatNumber(leftValue.m_Float / (float)rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Float);
                        break;
                    }
                    break;
                // Modulo, shifts and bitwise operators behave as in BinaryTreeJumpJudge: Int pairs
                // only, with a zero divisor skipped.
                case CScriptNode.EOperatorType.Mod:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int && rightValue.m_Int != 0L)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int % rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.L_BitShift:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        int shift = (int)rightValue.m_Int;
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int << shift);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.R_BitShift:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        int shift = (int)rightValue.m_Int;
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int >> shift);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.BitAnd:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int & rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
                case CScriptNode.EOperatorType.BitOr:
                    if (leftValue.m_Mold == ENumber64Mold.Int && rightValue.m_Mold == ENumber64Mold.Int)
                    {
                        result.m_NumPrm.SetIntNumber(leftValue.m_Int | rightValue.m_Int);
                        result.m_NumPrm.SetMold(ENumber64Mold.Int);
                        break;
                    }
                    break;
            }
            // For Plus, Minus and Mul the result always holds a value; the other operators may
            // return it with default fields.
            return result;
        }

        /// <summary>
        /// Writes the text form of a leaf parameter into i_StrBuff. String kinds go through the
        /// string callback, literal numbers use ToString, numeric parameters go through the value
        /// callback, and flags become 0 or 1. Any other kind leaves the buffer untouched.
        /// </summary>
        private void SetStringBuffer(
          ref SNumberParam64Bit i_psCopyData,
          CScriptString i_StrBuff,
          object seq)
        {
            if (i_psCopyData.IsParamString() || i_psCopyData.IsString())
            {
                i_StrBuff.m_Str = this.m_StrPrmFunc(ref i_psCopyData, seq).m_Str;
            }
            else
            {
                // A literal number replaces the buffer text: Int 42 gives "42", and a Float uses
                // float.ToString in the current culture.
                if (i_psCopyData.IsNumber())
                {
                    i_StrBuff.m_Str = "";
                    if (i_psCopyData.GetMold() == ENumber64Mold.Int)
                        i_StrBuff.m_Str = i_StrBuff.m_Str + i_psCopyData.GetIntNumber().ToString();
                    else if (i_psCopyData.GetMold() == ENumber64Mold.Float)
                        i_StrBuff.m_Str = i_StrBuff.m_Str + i_psCopyData.GetFloatNumber().ToString();
                }
                else if (i_psCopyData.IsParamValue())
                {
                    i_StrBuff.m_Str = "";
                    // The stored mold picks which field of the callback result is printed, and the
                    // callback runs once for that field; a mold other than Int or Float leaves the
                    // buffer empty.
                    if (i_psCopyData.GetMold() == ENumber64Mold.Int)
                        i_StrBuff.m_Str = i_StrBuff.m_Str + this.m_ValPrmFunc(ref i_psCopyData, seq).m_Int.ToString();
                    else if (i_psCopyData.GetMold() == ENumber64Mold.Float)
                        i_StrBuff.m_Str = i_StrBuff.m_Str + this.m_ValPrmFunc(ref i_psCopyData, seq).m_Float.ToString();
                }
                else
                {
                    if (!i_psCopyData.IsParamBool())
                        return;
                    // The flag case appends "1" or "0" to the existing text instead of replacing
                    // it; concatenating a string with the boxed int formats the number.
                    i_StrBuff.m_Str = i_StrBuff.m_Str + (!this.m_FlgPrmFunc(ref i_psCopyData, seq) ? (object)0 : (object)1);
                }
            }
        }
    }
}
