using SelbeDex.Json;
namespace Galvarex.MD
{
    /// <summary>
    /// マスターデータ基底クラス
    /// </summary>
    public class CMasterDataBase
    {
        /// <summary>id</summary>
        public string m_sID;

        /// <summary>
        /// 基底情報をセット
        /// </summary>
        /// <param name="i_Node"></param>
        public void LoadBase(JsonNode i_Node)
        {
            // The id is read with the multi-type getter, so a numeric id in the JSON still becomes
            // the string key used by every table below.
            m_sID = SelbeDex.CJsonNodeCtr.GetStringMultiType(i_Node, "id");
        }
    }
}
