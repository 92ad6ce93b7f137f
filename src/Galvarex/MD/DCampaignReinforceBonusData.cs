namespace Galvarex.MD
{
    // @table    : キャンペーン強化ボーナス
    // @path     : Master/T_CampaignReinforceBonus.json
    // @class    : DCampaignReinforceBonusData
    // @instance : DCampaignReinforceBonus.m_Instance
    /// <summary>キャンペーン強化ボーナス</summary>
    public class DCampaignReinforceBonusData : CMasterDataBase
    {
        /// <summary>キャラID</summary>
        public string m_sTgtCharaID;
        /// <summary>キャラ全対象</summary>
        public string m_sAllChara;
        /// <summary>断片ID</summary>
        public string m_sTgtFragmentID;
        /// <summary>断片全対象</summary>
        public string m_sAllFragment;
        /// <summary>強化成功率倍化</summary>
        public float m_pSuccessProb;
        /// <summary>大成功率倍化</summary>
        public float m_pGreatSuccessProb;
        /// <summary>特大成功率倍化</summary>
        public float m_pSuperSuccessProb;
        /// <summary>開始</summary>
        public string m_sStartDate;
        /// <summary>終了</summary>
        public string m_sEndDate;
        /// <summary>表示条件</summary>
        public string m_sRelCond;
        /// <summary>テキスト</summary>
        public string m_sText;
        /// <summary>イベントID</summary>
        public string m_sEventID;
    }
}
