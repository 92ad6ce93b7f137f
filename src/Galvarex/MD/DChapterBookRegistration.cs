/*
 * Loads chapter registration rows from a JSON array into a dictionary keyed by id, reachable
 * through the static m_Instance. Initialize clears the store and feeds each element to DataInit.
 * DataInit reads the id, then title, image, display priority, display date, release condition and
 * part id. GetData finds a chapter by id; this class has no accessor for the whole set.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : 章登録
    // @path     : Master/T_ChapterBookRegistration.json
    // @class    : DChapterBookRegistrationData
    // @instance : DChapterBookRegistration.m_Instance
    /// <summary>章登録</summary>
    public class DChapterBookRegistrationData : CMasterDataBase
    {
        /// <summary>章タイトル</summary>
        public string m_sChapterTitle;
        /// <summary>章画像</summary>
        public string m_sChapterImg;
        /// <summary>表示優先度</summary>
        public int m_iDispPriority;
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象条件</summary>
        public string m_sBookRelCond;
        /// <summary>編ID</summary>
        public string m_sPartID;
    }

    /// <summary>章登録</summary>
    public class DChapterBookRegistration : CMasterRoot
    {
        /// <summary>章登録</summary>
        public static DChapterBookRegistration m_Instance = new DChapterBookRegistration();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DChapterBookRegistrationData> m_Data = new Dictionary<string, DChapterBookRegistrationData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing before loading makes Initialize a full replace of the previous contents.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // 章登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DChapterBookRegistrationData Data = DataInit(i_JsonNode[iI]);
                // Ids must be unique, because Dictionary.Add throws on a repeat and leaves only
                // the rows read before it.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DChapterBookRegistrationData DataInit(JsonNode i_JsonNode)
        {
            // m_iDispPriority is the only field read as an integer; every other field keeps the
            // string from the row.
            DChapterBookRegistrationData Data = new DChapterBookRegistrationData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 章タイトル
            Data.m_sChapterTitle = SelbeDex.CJsonNodeCtr.GetString(Node, "chapter_title");
            // 章画像
            Data.m_sChapterImg = SelbeDex.CJsonNodeCtr.GetString(Node, "chapter_img");
            // 表示優先度
            Data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(Node, "disp_priority");
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象条件
            Data.m_sBookRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_cond");
            // 編ID
            Data.m_sPartID = SelbeDex.CJsonNodeCtr.GetString(Node, "part_id");
            return Data;
        }

        /// <summary>
        /// 章登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当する章登録データが見つからない場合はnull</returns>
        public static DChapterBookRegistrationData GetData(string i_ID)
        {
            // Returns null if the public static m_Instance has been reassigned to null.
            if (m_Instance == null)
            {
                return null;
            }
            DChapterBookRegistrationData Data = null;
            // A missing id leaves Data null; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
    }
}
