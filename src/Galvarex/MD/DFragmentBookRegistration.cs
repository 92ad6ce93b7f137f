/*
 * Loads the fragment book registration table from a JSON array into a dictionary keyed by id,
 * reachable through the static m_Instance. Initialize clears the store and builds each row with
 * DataInit. DataInit reads only the id, the display date and the release condition, all as
 * strings. GetData returns the row for an id, or null.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : ヒロインの断片図書登録
    // @path     : Master/T_FragmentBookRegistration.json
    // @class    : DFragmentBookRegistratonData
    // @instance : DFragmentBookRegistraton.m_Instance
    /// <summary>ヒロインの断片図書登録</summary>
    public class DFragmentBookRegistratonData : CMasterDataBase
    {
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象条件</summary>
        public string m_sBookRelCond;
    }

    /// <summary>ヒロインの断片図書登録</summary>
    public class DFragmentBookRegistraton : CMasterRoot
    {
        /// <summary>ヒロインの断片図書登録</summary>
        public static DFragmentBookRegistraton m_Instance = new DFragmentBookRegistraton();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DFragmentBookRegistratonData> m_Data = new Dictionary<string, DFragmentBookRegistratonData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first makes Initialize replace rather than extend what was loaded before.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // ヒロインの断片図書登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DFragmentBookRegistratonData Data = DataInit(i_JsonNode[iI]);
                // Dictionary.Add throws on a repeated id, so loading stops there with the earlier
                // rows kept.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DFragmentBookRegistratonData DataInit(JsonNode i_JsonNode)
        {
            // Only the three keys read here matter; any other JSON field in the row is ignored.
            DFragmentBookRegistratonData Data = new DFragmentBookRegistratonData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象条件
            Data.m_sBookRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_cond");
            return Data;
        }

        /// <summary>
        /// ヒロインの断片図書登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当するヒロインの断片図書登録データが見つからない場合はnull</returns>
        public static DFragmentBookRegistratonData GetData(string i_ID)
        {
            // Returns null when the public static m_Instance has been set to null.
            if (m_Instance == null)
            {
                return null;
            }
            DFragmentBookRegistratonData Data = null;
            // Data keeps its null value on a miss, and a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
    }
}
