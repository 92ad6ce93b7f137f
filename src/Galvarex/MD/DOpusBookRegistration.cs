/*
 * Loads opus book registration rows from a JSON array into a dictionary keyed by id, exposed
 * through the static m_Instance. Initialize clears the store and hands each element to DataInit.
 * DataInit reads the category, introduction, purchase URL, display date and release condition as
 * strings, and reads the author and illustrator id tables through GetStringList as string arrays.
 * GetData looks a row up by id.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : 作品図書登録
    // @path     : Master/T_OpusBookRegistration.json
    // @class    : DOpusBookRegistrationData
    // @instance : DOpusBookRegistration.m_Instance
    /// <summary>作品図書登録</summary>
    public class DOpusBookRegistrationData : CMasterDataBase
    {
        /// <summary>カテゴリID</summary>
        public string m_sOpusCategoryID;
        /// <summary>著者ID(テーブル)</summary>
        public string[] m_sAuthorIDs;
        /// <summary>作画ID(テーブル)</summary>
        public string[] m_sIllustratorIDs;
        /// <summary>作品紹介文</summary>
        public string m_sOpusIntroduction;
        /// <summary>作品購入URL</summary>
        public string m_sOpusBuyURL;
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象条件</summary>
        public string m_sBookRelCond;
    }

    /// <summary>作品図書登録</summary>
    public class DOpusBookRegistration : CMasterRoot
    {
        /// <summary>作品図書登録</summary>
        public static DOpusBookRegistration m_Instance = new DOpusBookRegistration();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DOpusBookRegistrationData> m_Data = new Dictionary<string, DOpusBookRegistrationData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first makes each Initialize call a full replacement of the earlier table.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // 作品図書登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DOpusBookRegistrationData Data = DataInit(i_JsonNode[iI]);
                // Ids must be unique: Dictionary.Add throws on a repeat, keeping only the rows
                // read before it.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DOpusBookRegistrationData DataInit(JsonNode i_JsonNode)
        {
            // author_id_table and illustrator_id_table are the only list-valued keys, read with
            // GetStringList; the remaining keys are single strings.
            DOpusBookRegistrationData Data = new DOpusBookRegistrationData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // カテゴリID
            Data.m_sOpusCategoryID = SelbeDex.CJsonNodeCtr.GetString(Node, "opus_category_id");
            // 著者ID(テーブル)
            Data.m_sAuthorIDs = SelbeDex.CJsonNodeCtr.GetStringList(Node, "author_id_table");
            // 作画ID(テーブル)
            Data.m_sIllustratorIDs = SelbeDex.CJsonNodeCtr.GetStringList(Node, "illustrator_id_table");
            // 作品紹介文
            Data.m_sOpusIntroduction = SelbeDex.CJsonNodeCtr.GetString(Node, "opus_introduction");
            // 作品購入URL
            Data.m_sOpusBuyURL = SelbeDex.CJsonNodeCtr.GetString(Node, "opus_buy_url");
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象条件
            Data.m_sBookRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_cond");
            return Data;
        }

        /// <summary>
        /// 作品図書登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当する作品図書登録データが見つからない場合はnull</returns>
        public static DOpusBookRegistrationData GetData(string i_ID)
        {
            // m_Instance is a public static field; if it has been set to null the lookup returns
            // null.
            if (m_Instance == null)
            {
                return null;
            }
            DOpusBookRegistrationData Data = null;
            // On a miss Data stays null; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
    }
}
