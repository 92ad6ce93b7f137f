/*
 * Works out the clear and challenge limits for one battle of a quest. GetClearAndChallengeCount
 * takes the maximum values from the battle data when either battle limit is nonzero, and from the
 * quest data otherwise. It then takes the current counts from CQuestList.GetLimit when a record
 * exists. IsClearAndChallenge and IsClearAndChallengeLimit interpret the resulting tuple, in which
 * all zeros means no limit applies.
 */
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Home {
    /// <summary>
    /// クエスト挑戦制限管理クラス
    /// </summary>
    public class CQuestLimit {
        /// <summary>
        /// The tuple holds, in order, the clear max, the clear count, the challenge max and the
        /// remaining challenges. For example, a record with challenge max 3 and challenge count 1
        /// gives Item4 = 2.
        /// </summary>
        public static (int, int, int, int) GetClearAndChallengeCount(DQuestData i_QuestData,DQuestBattleData i_BattleData) {
            (int iClearMax, int iClearCount, int iChallengeMax, int iChallengeCount) rst = (0, 0, 0, 0);

            int iClearCountMaster = 0;
            int iChallengeCountMaster = 0;

            if (i_QuestData == null || i_BattleData == null) {
                return rst;
            }

            // クリア回数・チャレンジ回数の制限が設定されているか？
            if (i_QuestData.m_iClearCount != 0 || i_QuestData.m_iChallengeCount != 0 || i_BattleData.m_iClrCntLim != 0 || i_BattleData.m_iChalCntLim != 0) {
                // Battle limits replace quest limits as a pair: if either battle value is nonzero,
                // both values come from the battle data, even when one of them is zero.
                if (i_BattleData.m_iClrCntLim != 0 || i_BattleData.m_iChalCntLim != 0) {
                    iClearCountMaster = i_BattleData.m_iClrCntLim;
                    iChallengeCountMaster = i_BattleData.m_iChalCntLim;
                } else {
                    iClearCountMaster = i_QuestData.m_iClearCount;
                    iChallengeCountMaster = i_QuestData.m_iChallengeCount;
                }

                // クリアチャレンジ情報を取得する
                CQuestList.CLimit Limit = CQuestList.GetLimit(i_QuestData.m_sID, i_BattleData.m_sID);
                // Without a stored record the clear count is 0 and the remaining challenges equal
                // the full maximum; for example, a master challenge limit of 5 gives (clearMax, 0,
                // 5, 5).
                if (Limit == null) {
                    // 回数が無い場合はクエストの初期値を取る
                    rst.Item2 = 0;
                    rst.Item1 = iClearCountMaster;
                    rst.Item4 = iChallengeCountMaster;
                    rst.Item3 = iChallengeCountMaster;
                } else {
                    rst.Item2 = Limit.m_ClearCount;
                    rst.Item1 = Limit.m_ClearMax;
                    rst.Item4 = Limit.m_ChallengeMax - Limit.m_ChallengeCount;
                    rst.Item3 = Limit.m_ChallengeMax;
                }
            }

            return rst;
        }
        public static bool IsClearAndChallenge(DQuestData i_QuestData,DQuestBattleData i_BattleData) {
            (int iClearMax, int iClearCount, int iChallengeMax, int iChallengeCount) = GetClearAndChallengeCount(i_QuestData, i_BattleData);
            // Returns true when either maximum is nonzero, whether or not that limit has been
            // reached.
            if(iChallengeMax != 0 || iClearMax!=0) {
                return true;
            } else {
                return false;
            }
        }
        public static bool IsClearAndChallengeLimit(DQuestData i_QuestData,DQuestBattleData i_BattleData) {
            (int iClearMax, int iClearCount, int iChallengeMax, int iChallengeCount) = GetClearAndChallengeCount(i_QuestData, i_BattleData);
            // The clear limit and the challenge limit are each checked when set.
            if (iClearMax != 0) {
                // For example, a clear max of 3 reached after 3 clears counts as limited.
                if (iClearCount >= iClearMax) {
                    return true;
                }
            }
            if(iChallengeMax!=0){
                // The fourth slot holds remaining challenges, so zero or fewer means the limit is
                // used up. With no stored record the remaining count equals the max, so this can
                // only trigger from a record.
                if (iChallengeCount <= 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
