/*
 * Declares a condition record whose fields match DQuestAfterConditionData one for one: a check
 * timing, a check counter, a target point total and an array of rows, each with a point, a type, a
 * validate target and four string arguments.
 */
namespace Galvarex.MD
{
    public class DQuestSpRelConditionData : CMasterDataBase
    {
        public class CCond
        {
            public int m_iPoint;        // ポイント：point
            public string m_sType;      // 種類：type
            public string m_sValidate;  // 検証対象：validate
            public string m_sArg1;      // 引数1：arg1
            public string m_sArg2;      // 引数2：arg2
            public string m_sArg3;      // 引数3：arg3
            public string m_sArg4;      // 引数4：arg4
        }

        public string m_sCheckTiming;   // チェックタイミング：check_timing
        public int m_iCheckCounter;     // チェックカウンタ：check_counter
        public int m_iTotalPoint;       // 目標ポイント：total_point
        public CCond[] m_Cond;          // 検証条件表
    }
}
