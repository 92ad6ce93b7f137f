/*
 * Counts quests that still show on a badge, meaning those whose CQuestList type is neither None
 * nor Clear, and draws that count on a badge object. The count is taken either over a group's
 * active quest IDs or over a stage's quest ID array. Each SetDraw method calls the matching
 * GetCount method, hides the badge when the count is zero, and otherwise writes the number into a
 * child text found by name. Counts above BADGE_COUNT_MAX are shown as "99+".
 */
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.MD;
using TMPro;
using UnityEngine;

namespace Galvarex.Home {
    /// <summary>
    /// クエスト用バッジ画像照会クラス
    /// </summary>
    public class CQuestBadge {
        /// <summary>
        /// バッジの最大表示数
        /// </summary>
        public const int BADGE_COUNT_MAX = 99; // 最大表示数

        /// <summary>
        /// バッジの数の取得
        /// </summary>
        public static int GetCount_Group(string i_GroupID) {
            int iCnt = 0;

            List<string> lstQuest = CQuestList.GetActiveQuestIDList(i_GroupID);

            foreach (string sQuestID in lstQuest) {
                // カウントを行う
                CQuestList.Type eType = CQuestList.GetType(CQuestList.Category.Quest, sQuestID);

                // A quest counts only if its type is neither None nor Clear; for example, types
                // None, Clear and any third value give a count of 1.
                if (eType != CQuestList.Type.None && eType != CQuestList.Type.Clear) {
                    iCnt++;
                }
            }

            return iCnt;
        }

        /// <summary>
        /// 該当グループを表示するかのチェックと表示内容の反映
        /// </summary>
        public static void SetDrawGroup(string i_GroupID, Transform i_Transform) {
            int iCnt = GetCount_Group(i_GroupID);

            // A zero count hides the whole badge, so no "0" is ever drawn.
            if (iCnt == 0) {
                i_Transform.gameObject.SetActive(false);
            } else {
                i_Transform.gameObject.SetActive(true);
                // Group badges expect a child named "Text", while stage badges look for
                // "Text_Num".
                TextMeshProUGUI Text = i_Transform.Find("Text").GetComponent<TextMeshProUGUI>();

                // For example, a count of 99 shows "99", and a count of 150 shows "99+".
                if (iCnt <= BADGE_COUNT_MAX) {
                    Text.text = string.Format("{0}", iCnt);
                } else {
                    Text.text = string.Format("{0}+", BADGE_COUNT_MAX);
                }
            }
        }

        /// <summary>
        /// バッジの数の取得
        /// </summary>
        public static int GetCount_Stage(DQuestStageData i_StageData) {
            // Null stage data counts as zero, so SetDrawStage hides the badge for it.
            if (i_StageData == null) {
                return 0;
            }

            int iCnt = 0;

            // This loop applies the same None/Clear rule as GetCount_Group, but to the stage's own
            // quest ID array.
            foreach (string sQuestID in i_StageData.m_sQuestID) {
                // カウントを行う
                CQuestList.Type eType = CQuestList.GetType(CQuestList.Category.Quest, sQuestID);

                if (eType != CQuestList.Type.None && eType != CQuestList.Type.Clear) {
                    iCnt++;
                }
            }

            return iCnt;
        }

        /// <summary>
        /// ステージを表示するかのチェックと表示内容の反映
        /// </summary>
        public static void SetDrawStage(DQuestStageData i_StageData, Transform i_Transform) {
            int iCnt = GetCount_Stage(i_StageData);

            if (iCnt == 0) {
                i_Transform.gameObject.SetActive(false);
            }
            else {
                i_Transform.gameObject.SetActive(true);
                TextMeshProUGUI Text = i_Transform.Find("Text_Num").GetComponent<TextMeshProUGUI>();

                if (iCnt <= BADGE_COUNT_MAX) {
                    Text.text = string.Format("{0}", iCnt);
                } else {
                    Text.text = string.Format("{0}+", BADGE_COUNT_MAX);
                }
            }
        }
    }
}
