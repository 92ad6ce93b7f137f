/*
 * Loads the book release condition table from a JSON array into a dictionary keyed by each row's
 * id, and serves lookups through the static m_Instance. Initialize walks the array and hands each
 * element to DataInit. DataInit fills the id through LoadBase, then the point total, then one
 * CCond for each entry of the row's point_table list. GetData reads only what the latest
 * Initialize stored, so it finds nothing until Initialize has run on m_Instance.
 */
using System;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    #region 図書情報解放条件情報
    /// <summary>
    /// One row holds a point total plus a variable-length list of staged conditions; after DataInit
    /// m_Cond is never null, only empty when point_table has no entries.
    /// </summary>
    public class DBookReleaseConditionData : CMasterDataBase
    {
        /// <summary>必要ポイント</summary>
        public int m_iTotalPoint;
        /// <summary>獲得条件</summary>
        public CCond[] m_Cond;

        /// <summary>
        /// Holds one point_table entry; every argument is kept as the raw string read from JSON and
        /// is not parsed here.
        /// </summary>
        public class CCond
        {
            /// <summary>段階ポイント</summary>
            public int m_iPoint;
            /// <summary>種類</summary>
            public string m_sType;
            /// <summary>詳細条件</summary>
            public string m_sValidate;
            /// <summary>対象ID</summary>
            public string m_sArg1;		
            /// <summary>実数値</summary>
            public string m_sArg2;		
            /// <summary>範囲</summary>
            public string m_sArg3;  
            /// <summary>ログ出力要否</summary>
            public string m_sArg4;		
        }
    }


    public class DBookReleaseCondition : CMasterRoot
    {
        /// <summary>
        /// Rebuilt by each Initialize call; no other shown code writes to it.
        /// </summary>
        private Dictionary<string, DBookReleaseConditionData> m_Data = new Dictionary<string, DBookReleaseConditionData>();

        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first makes a second Initialize replace the previous rows rather than merge
            // with them.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // 図書情報解放条件データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DBookReleaseConditionData Data = DataInit(i_JsonNode[iI]);
                // Dictionary.Add throws on a repeated id, which leaves the rows read so far in
                // place and the rest unread.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DBookReleaseConditionData DataInit(JsonNode i_JsonNode)
        {
            DBookReleaseConditionData Data      = new DBookReleaseConditionData();
            JsonNode                  Node      = i_JsonNode;
            JsonNode                  CondNode  = null;
            int                       iCondNum  = 0;

            // 基底情報をセット
            Data.LoadBase(Node);
            // 必要ポイント
            Data.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(Node, "total_point");

            // 獲得条件(可変長)
            var condNodeKey = ("point_table");
            // GetListCount gives the number of elements in point_table, and the next line sizes
            // m_Cond from it. With zero, the shared array from Array.Empty is used instead of a
            // new allocation. For example, a row whose point_table has 3 entries gets a 3-slot
            // array, and the loop below fills it.
            iCondNum = SelbeDex.CJsonNodeCtr.GetListCount(Node, condNodeKey);
            Data.m_Cond = iCondNum == 0 ? Array.Empty<DBookReleaseConditionData.CCond>() : new DBookReleaseConditionData.CCond[iCondNum];
            for (int iI = 0; iI < iCondNum; ++iI)
            {
                Data.m_Cond[iI]             = new DBookReleaseConditionData.CCond();
                CondNode                    = Node[condNodeKey][iI];
                // 段階ポイント
                Data.m_Cond[iI].m_iPoint    = SelbeDex.CJsonNodeCtr.GetInt(CondNode, "point");
                // 種類
                Data.m_Cond[iI].m_sType     = SelbeDex.CJsonNodeCtr.GetString(CondNode, "type");
                // 詳細条件
                Data.m_Cond[iI].m_sValidate = SelbeDex.CJsonNodeCtr.GetString(CondNode, "validate");
                // 対象ID
                Data.m_Cond[iI].m_sArg1     = SelbeDex.CJsonNodeCtr.GetString(CondNode, "arg1");
                // 実数値
                Data.m_Cond[iI].m_sArg2     = SelbeDex.CJsonNodeCtr.GetString(CondNode, "arg2");
                // 範囲
                Data.m_Cond[iI].m_sArg3     = SelbeDex.CJsonNodeCtr.GetString(CondNode, "arg3");
                // ログ出力要否
                Data.m_Cond[iI].m_sArg4     = SelbeDex.CJsonNodeCtr.GetString(CondNode, "arg4");

            }

            return Data;
        }

        /// <summary>
        /// 図書情報解放条件データ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull, 該当する図書情報解放条件データが見つからない場合はnull</returns>
        public static DBookReleaseConditionData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DBookReleaseConditionData Data = null;
            // On a miss TryGetValue leaves Data null; a null i_ID makes it throw
            // ArgumentNullException instead.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
        
        /// <summary>図書情報解放条件</summary>
        public static DBookReleaseCondition m_Instance = new DBookReleaseCondition();
    }
    #endregion
}
