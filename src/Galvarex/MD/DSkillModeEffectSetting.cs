/*
 * Loads skill mode effect settings. Each record names a mode ID and a list of effects, each with
 * an effect ID, a data type and a long value. Initialize walks a JSON array and stores the records
 * from DataInit in a dictionary keyed by ID. DataInit calls LoadBase, reads mode_id, then fills
 * m_Effect from "effect_id_table" one entry per list element. GetData serves records through the
 * static m_Instance and returns null when the ID is missing.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルモード効果設定 Data
    /// </summary>
    public class DSkillModeEffectSettingData : CMasterDataBase
    {
        /// <summary>
        /// モードID
        /// </summary>
        public string							m_sModeID;
        /// <summary>
        /// 基本効果設定ID
        /// </summary>
        public CEffect[]						m_Effect;
        /// <summary>
        /// 基本効果設定ID
        /// </summary>
        public class CEffect
        {
            /// <summary>
            /// 効果ID
            /// </summary>
            public string 							m_sID;
            /// <summary>
            /// データ種別
            /// </summary>
            public string 							m_sDataType;
            /// <summary>
            /// 設定値
            /// </summary>
            public long								m_lValue;
        }
    }

    /// <summary>
    /// スキルモード効果設定 DataReader
    /// </summary>
    public class DSkillModeEffectSetting : CMasterRoot
    {
        /// <summary>
        /// Holds mode effect records keyed by m_sID, rebuilt by each Initialize call.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillModeEffectSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillModeEffectSettingData>();

        /// <summary>
        /// Records are added in array order. A duplicate or null ID throws from Add, so only the
        /// records before it stay loaded.
        /// </summary>
        public override void Initialize( JsonNode i_JsonNode )
        {
            // Initialize
            m_Data.Clear();
            // Count
            int	t_Count	= i_JsonNode.Count;
            // Data
            for( int t_Index = 0 ; t_Index < t_Count ; t_Index++ )
            {
                // Data
                DSkillModeEffectSettingData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillModeEffectSettingData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillModeEffectSettingData t_Node	= new DSkillModeEffectSettingData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            // The mode ID is stored as a plain string. This reader does not check it against any
            // other table.
            t_Node.m_sModeID			= _jsonNodeCtr.GetString( t_JsonNode, "mode_id" );
            string	t_Effect			= "effect_id_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Effect );
            // A zero count shares the empty array from Array.Empty. Otherwise exactly t_Qty slots
            // are created and each is filled below.
            t_Node.m_Effect				= t_Qty == 0 ? System.Array.Empty<DSkillModeEffectSettingData.CEffect>() : new DSkillModeEffectSettingData.CEffect[t_Qty];
            for( int indexEffect = 0 ; indexEffect < t_Qty ; indexEffect++ )
            {
                t_Node.m_Effect[indexEffect]	= new DSkillModeEffectSettingData.CEffect();
                // Each effect entry is fetched by its position in effect_id_table, so m_Effect
                // keeps the list's order.
                t_JBuff						= t_JsonNode[t_Effect][indexEffect];
                t_Node.m_Effect[indexEffect].m_sID			= _jsonNodeCtr.GetString( t_JBuff, "effect_id" );
                // The JSON key is spelled "deta_type", and it must stay that way to match the
                // data.
                t_Node.m_Effect[indexEffect].m_sDataType	= _jsonNodeCtr.GetString( t_JBuff, "deta_type" );
                // The value is read as a long, separate from the data type string stored beside
                // it.
                t_Node.m_Effect[indexEffect].m_lValue		= _jsonNodeCtr.GetLong( t_JBuff, "value" );
            }

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillModeEffectSettingData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillModeEffectSettingData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillModeEffectSetting m_Instance = new DSkillModeEffectSetting();

    }
}
