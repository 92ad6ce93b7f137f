/*
 * Loads reinforcement bonus records into a static table keyed by ID. Each record is a set of
 * per-type magnification values. Initialize clears the table and runs DataInit on each JSON
 * element. DataInit reads the base fields, then fourteen type_ keys through GetPercent into the
 * matching Mag fields, and finally calls InitMagData on the record. GetData returns the record, or
 * null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DReinforceBonusCharacter : CMasterRoot
    {
        public static DReinforceBonusCharacter m_Instance = new DReinforceBonusCharacter();
        /// <summary>
        /// データ
        /// </summary>
        private Dictionary<string, DReinforceBonusCharacterData> m_Data = new Dictionary<string, DReinforceBonusCharacterData>();

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();

            // データの登録
            int iCnt = i_JsonNode.Count;
            for( int i=0; i<iCnt; i++ )
            {
                DReinforceBonusCharacterData Data = DataInit( i_JsonNode[i] );
				// A repeated or null ID makes Add throw, leaving the cleared table only partly
				// refilled.
				m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DReinforceBonusCharacterData DataInit( JsonNode i_JsonNode )
        {
            DReinforceBonusCharacterData Data = new DReinforceBonusCharacterData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

			// Each type_ key feeds exactly one field. Supporting another type means adding both
			// its field and its line here.
			Data.m_pBraverMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_braver" );
			Data.m_pShooterMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_shooter" );
			Data.m_pPenetratorMag	= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_penetrator" );
			Data.m_pMysticMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_mystic" );
			Data.m_pStriderMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_strider" );
			Data.m_pCrusherMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_crusher" );
			Data.m_pTrickstarMag	= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_trickstar" );
			Data.m_pIgniteMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_ignite" );
			Data.m_pExtendMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_extend" );
			Data.m_pVariableMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_variable" );
			Data.m_pReaperMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_reaper" );
			Data.m_pTwinkleMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_twinkle" );
			Data.m_pPhantomMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_phantom" );
			Data.m_pNeutralMag		= SelbeDex.CJsonNodeCtr.GetPercent( pJsonNode, "type_neutral" );

			// Runs only after all fourteen values are assigned, so anything it works from sees the
			// loaded values rather than defaults. Moving it above the reads would break that.
			Data.InitMagData();

			return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DReinforceBonusCharacterData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }
            DReinforceBonusCharacterData data;
            // TryGetValue leaves data null for an unknown ID, and that null is returned.
            m_Instance.m_Data.TryGetValue(i_ID, out data);
            return data;
        }
    }
}
