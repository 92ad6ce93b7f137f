
namespace Galvarex.MD
{
    /// <summary>
    /// スキル発動対象条件 Data
    /// </summary>
    public class DSkillTgtConditionData : CMasterDataBase
    {
        /// <summary>
        /// 発動対象条件
        /// </summary>
        public CCond[]						m_Cond;
        /// <summary>
        /// 発動対象条件
        /// </summary>
        public class CCond
        {
            /// <summary>
            /// 対象
            /// </summary>
            public string 							m_sTarget;
            /// <summary>
            /// 条件
            /// </summary>
            public string 							m_sType;
            /// <summary>
            /// データ種別
            /// </summary>
            public string 							m_sDataType;
            /// <summary>
            /// 条件値
            /// </summary>
            public string 							m_sValue;
            /// <summary>
            /// 範囲
            /// </summary>
            public string 							m_sRange;
        }
    }
}
