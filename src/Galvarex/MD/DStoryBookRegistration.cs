/*
 * Loads story registration rows from a JSON array into a dictionary keyed by id, exposed through
 * the static m_Instance. Initialize clears the store and builds each row with DataInit. DataInit
 * reads the title, display priority, display date, release condition and chapter id, and reads the
 * script file table as a string array through GetStringList. Callers read rows through two GetData
 * overloads, one by id and one for the whole store.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : 物語登録
    // @path     : Master/T_StoryBookRegistration.json
    // @class    : DStoryBookRegistrationData
    // @instance : DStoryBookRegistration.m_Instance
    /// <summary>物語登録</summary>
    public class DStoryBookRegistrationData : CMasterDataBase
    {
        /// <summary>物語タイトル</summary>
        public string m_sStoryTitle;
        /// <summary>表示優先度</summary>
        public int m_iDispPriority;
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象条件</summary>
        public string m_sBookRelCond;
        /// <summary>章ID</summary>
        public string m_sChapterID;
        /// <summary>スクリプトデータテーブル</summary>
        public string[] m_sScriptFile;
    }

    /// <summary>物語登録</summary>
    public class DStoryBookRegistration : CMasterRoot
    {
        /// <summary>物語登録</summary>
        public static DStoryBookRegistration m_Instance = new DStoryBookRegistration();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DStoryBookRegistrationData> m_Data = new Dictionary<string, DStoryBookRegistrationData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first makes a repeated Initialize replace the stored stories.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // 物語登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DStoryBookRegistrationData Data = DataInit(i_JsonNode[iI]);
                // Dictionary.Add throws on a duplicate id, leaving only the rows read before it.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DStoryBookRegistrationData DataInit(JsonNode i_JsonNode)
        {
            // script_file_table is the one list-valued key here and becomes m_sScriptFile through
            // GetStringList.
            DStoryBookRegistrationData Data = new DStoryBookRegistrationData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 物語タイトル
            Data.m_sStoryTitle = SelbeDex.CJsonNodeCtr.GetString(Node, "story_title");
            // 表示優先度
            Data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(Node, "disp_priority");
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象条件
            Data.m_sBookRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_cond");
            // 章ID
            Data.m_sChapterID = SelbeDex.CJsonNodeCtr.GetString(Node, "chapter_id");
            // スクリプトデータテーブル
            Data.m_sScriptFile = SelbeDex.CJsonNodeCtr.GetStringList(Node, "script_file_table");
            return Data;
        }

        /// <summary>
        /// 物語登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当する物語登録データが見つからない場合はnull</returns>
        public static DStoryBookRegistrationData GetData(string i_ID)
        {
            // A null m_Instance makes the lookup return null.
            if (m_Instance == null)
            {
                return null;
            }
            DStoryBookRegistrationData Data = null;
            // On a miss Data stays null; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by the caller affect later
        /// lookups.
        /// </summary>
        public static Dictionary<string, DStoryBookRegistrationData> GetData()
        {
            // The null-conditional operator returns null here instead of throwing when m_Instance
            // has been set to null.
            return m_Instance?.m_Data;
        }
        
    }
}
