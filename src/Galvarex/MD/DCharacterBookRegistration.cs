/*
 * Loads character book registration rows from a JSON array into a dictionary keyed by id, exposed
 * through the static m_Instance. Initialize clears the store and turns each element into a
 * DCharacterBookRegistratonData through DataInit. DataInit stores the id, display date, battle id
 * and character id as strings. GetData returns one row by id.
 */
using System.Collections.Generic;
using SelbeDex.Json;
namespace Galvarex.MD
{
    // @table    : キャラ図鑑登録
    // @path     : Master/T_CharacterBookRegistration.json
    // @class    : DCharacterBookRegistratonData
    // @instance : DCharacterBookRegistraton.m_Instance
    /// <summary>キャラ図鑑登録</summary>
    public class DCharacterBookRegistratonData : CMasterDataBase
    {
        /// <summary>図書表示日</summary>
        public string m_sBookDispDate;
        /// <summary>図書対象戦闘ID</summary>
        public string m_sBookRelBattleID;
        /// <summary>図書対象キャラID</summary>
        public string m_sBookRelCharaID;
    }

    /// <summary>キャラ図鑑登録</summary>
    public class DCharacterBookRegistraton : CMasterRoot
    {
        /// <summary>キャラ図鑑登録</summary>
        public static DCharacterBookRegistraton m_Instance = new DCharacterBookRegistraton();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DCharacterBookRegistratonData> m_Data = new Dictionary<string, DCharacterBookRegistratonData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first means each Initialize call replaces the earlier rows.
            m_Data.Clear();

            int iNum = i_JsonNode.Count;
            // キャラ図鑑登録データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DCharacterBookRegistratonData Data = DataInit(i_JsonNode[iI]);
                // A duplicate id makes Dictionary.Add throw partway through, leaving only the rows
                // read before it.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DCharacterBookRegistratonData DataInit(JsonNode i_JsonNode)
        {
            // All three fields are plain strings, and the JSON key for m_sBookRelCharaID is
            // book_rel_character_id.
            DCharacterBookRegistratonData Data = new DCharacterBookRegistratonData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 図書表示日
            Data.m_sBookDispDate = SelbeDex.CJsonNodeCtr.GetString(Node, "book_disp_date");
            // 図書対象戦闘ID
            Data.m_sBookRelBattleID = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_battle_id");
            // 図書対象キャラID
            Data.m_sBookRelCharaID = SelbeDex.CJsonNodeCtr.GetString(Node, "book_rel_character_id");
            return Data;
        }


        /// <summary>
        /// キャラ図鑑登録データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当するキャラ図鑑登録データが見つからない場合はnull</returns>
        public static DCharacterBookRegistratonData GetData(string i_ID)
        {
            // A null m_Instance makes the lookup return null rather than throw.
            if (m_Instance == null)
            {
                return null;
            }
            DCharacterBookRegistratonData Data = null;
            // Data stays null when the id is not stored; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }

    }
}
