/*
 * Defines the reward record shared by the normal and total login bonus tables, along with the
 * static parser that builds one from a JSON object.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    // データ
    public class DLoginBonusRewardData : CMasterDataBase
    {
        public int m_iInterval;
        public string[] m_Rewards;

        public static DLoginBonusRewardData DataInit(JsonNode i_JsonNode )
        {
            DLoginBonusRewardData Data = new DLoginBonusRewardData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_iInterval    = SelbeDex.CJsonNodeCtr.GetInt( pJsonNode, "interval" );

            int cnt = SelbeDex.CJsonNodeCtr.GetListCount( pJsonNode, "rwd_gr_id_table" );
            // An empty table yields the shared zero-length array, so m_Rewards is not null after
            // parsing. For three entries it is a new array filled at indexes 0 to 2 in the JSON
            // list's order.
            Data.m_Rewards      = 0 == cnt ? System.Array.Empty<string>() : new string[cnt];
            for( int i = 0; i < cnt; i++ )
            {
                Data.m_Rewards[i] = pJsonNode["rwd_gr_id_table"][i].GetString();
            }

            return Data;
        }
    }
}
