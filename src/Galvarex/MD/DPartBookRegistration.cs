/*
 * Loads part registration rows from a JSON array into a dictionary keyed by id, reachable through
 * the static m_Instance. Initialize clears the store and passes each element to DataInit. DataInit
 * reads the title, image, display priority, display date, release condition and story type.
 * GetData returns the row for one id; there is no whole-table accessor here.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : 編登録
    // @path     : Master/T_PartBookRegistration.json
    // @class    : DPartBookRegistrationData
    // @instance : DPartBookRegistration.m_Instance
    /// <summary>編登録</summary>
    public class DPartBookRegistrationData : CMasterDataBase
    {
        /// <summary>編タイトル</summary>
        public string m_sPartTitle;
        /// <summary>編画像</summary>
        public string m_sPartImg;
        /// <summary>表示優先度</summary>
        public int m_iDispPriority;
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象条件</summary>
        public string m_sBookRelCond;
        /// <summary>物語種別</summary>
        public string m_sStoryType;
    }

    /// <summary>編登録</summary>
    public class DPartBookRegistration : CMasterRoot
    {
        /// <summary>編登録</summary>
        public static DPartBookRegistration m_Instance = new DPartBookRegistration();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DPartBookRegistrationData> m_Data = new Dictionary<string, DPartBookRegistrationData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize be called again to replace the table instead of
            // merging into it.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // 編登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DPartBookRegistrationData Data = DataInit(i_JsonNode[iI]);
                // A repeated id makes Dictionary.Add throw, so only the rows before it end up
                // stored.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DPartBookRegistrationData DataInit(JsonNode i_JsonNode)
        {
            // m_iDispPriority is read with GetInt; all other fields keep the string value of their
            // key.
            DPartBookRegistrationData Data = new DPartBookRegistrationData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 編タイトル
            Data.m_sPartTitle = SelbeDex.CJsonNodeCtr.GetString(Node, "part_title");
            // 編画像
            Data.m_sPartImg = SelbeDex.CJsonNodeCtr.GetString(Node, "part_img");
            // 表示優先度
            Data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(Node, "disp_priority");
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象条件
            Data.m_sBookRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_cond");
            // 物語種別
            Data.m_sStoryType = SelbeDex.CJsonNodeCtr.GetString(Node, "story_type");
            return Data;
        }

        /// <summary>
        /// 編登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当する編登録データが見つからない場合はnull</returns>
        public static DPartBookRegistrationData GetData(string i_ID)
        {
            // Returns null if the public static m_Instance has been reassigned to null.
            if (m_Instance == null)
            {
                return null;
            }
            DPartBookRegistrationData Data = null;
            // TryGetValue leaves Data null for an unknown id and throws ArgumentNullException for
            // a null one.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
    }
}
