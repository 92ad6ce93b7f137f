/*
 * A MonoBehaviour that fills one quest candidate panel under a given root transform. Initialize
 * counts the quest's battles and cleared battles, loads banner sprites through asset bundles, and
 * toggles child objects by path for cost, recommended level, progress pips, clear stamp, locked
 * cover and limit marker. It also builds the campaign text helper. Update does nothing until
 * Initialize has finished, and after that refreshes the campaign text and AP cost every frame. The
 * static Sort method orders quest IDs by a packed long key.
 */
using System.Collections.Generic;
using TMPro;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using System;
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Home {
    /// <summary>
    /// クエスト候補パネルUIクラス
    /// </summary>
    public class CQuestPanelUI : CAssetBundleCollectorMonoBehaviour {
        /// <summary>
        /// バトルデータ取り出し
        /// </summary>
        public DQuestBattleData QuestBattleData {
            // Returns the battle data passed to Initialize, or null before Initialize has run.
            get { return m_BattleData; }
        }

        private Transform m_RootTransform; // 自身のトランスフォーム
        private DQuestData m_QuestData; // クエストデータ
        private int m_BattleMax; // 戦闘数
        private int m_BattleProgress; // 戦闘クリア中の進行度
        private DQuestBattleData m_BattleData; // 戦闘設定
        private TextMeshProUGUI m_CostText;
        private CCampText m_Campaign;
        private GameObject m_CampaignObj;
        private TextMeshProUGUI m_CampaignText;
        /// <summary>
        /// Keeps Update from using m_Campaign before Initialize has created it.
        /// </summary>
        private bool m_bInitialize;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(Transform i_RootTransform, DQuestData i_QuestData, DQuestBattleData i_BattleData,
            bool i_NextDraw) {
            m_RootTransform = i_RootTransform;
            m_QuestData = i_QuestData;
            m_BattleData = i_BattleData;

            m_BattleMax = 0;
            m_BattleProgress = 0;
            // Battle IDs are counted up to the first null or empty slot, so any slots after a gap
            // are ignored; for example, ["b1","b2","","b4"] gives m_BattleMax 2. m_BattleProgress
            // counts the battles among them that CheckProgressClear reports as cleared.
            for (int i = 0; i < m_QuestData.m_sBtlID.Length; i++) {
                string sBattleID = m_QuestData.m_sBtlID[i];

                if (sBattleID == null || sBattleID == "") {
                    break;
                }

                m_BattleMax++;
                
                if (CQuestList.CheckProgressClear(i_QuestData.m_sID, sBattleID)) {
                    m_BattleProgress++;
                }
            }

            Image Image = m_RootTransform.transform.Find("Release/Base").GetComponent<Image>();
            // CheckOpenAssetBundle is called with the ".arc" name before each sprite is loaded
            // from "QuestImages/" with ".png"; both icon images below follow the same pattern.
            CheckOpenAssetBundle(i_QuestData.m_sBannerBase + ".arc");
            Image.sprite =
                CResource.LoadSpriteCreate("QuestImages/" + i_QuestData.m_sBannerBase + ".png",
                    UtDefine.EAssetBundleType.Banner);

            Image = m_RootTransform.transform.Find("Release/Base/Icon_QuestType/Image_Section")
                .GetComponent<Image>();
            // An empty image name hides the icon and leaves its sprite untouched. The activeSelf
            // checks skip SetActive calls that would change nothing.
            if (string.IsNullOrEmpty(i_QuestData.m_sBannerImg1)) {
                if (Image.gameObject.activeSelf) {
                    Image.gameObject.SetActive(false);
                }
            } else {
                if (Image.gameObject.activeSelf == false) {
                    Image.gameObject.SetActive(true);
                }

                CheckOpenAssetBundle(i_QuestData.m_sBannerImg1 + ".arc");
                Image.sprite = CResource.LoadSpriteCreate("QuestImages/" + i_QuestData.m_sBannerImg1 + ".png",
                    UtDefine.EAssetBundleType.Banner);
            }

            Image = m_RootTransform.transform.Find("Release/Base/Icon_QuestType")
                .GetComponent<Image>();
            if (string.IsNullOrEmpty(i_QuestData.m_sBannerImg2)) {
                if (Image.gameObject.activeSelf) {
                    Image.gameObject.SetActive(false);
                }
            } else {
                if (Image.gameObject.activeSelf == false) {
                    Image.gameObject.SetActive(true);
                }

                CheckOpenAssetBundle(i_QuestData.m_sBannerImg2 + ".arc");
                Image.sprite = CResource.LoadSpriteCreate("QuestImages/" + i_QuestData.m_sBannerImg2 + ".png",
                    UtDefine.EAssetBundleType.Banner);
            }

            TextMeshProUGUI Text = m_RootTransform.Find("Release/Base/Text_QuestName").GetComponent<TextMeshProUGUI>();
            Text.text = i_QuestData.m_sQuestTitle;

            GameObject NoBattle = m_RootTransform.Find("Release/Base/QuestProgress/No_Battle").gameObject;

            GameObject CampUI = m_RootTransform.Find("Release/Base/QuestProgress/Ap_Cost").gameObject;
            GameObject RecomUI = m_RootTransform.Find("Release/Base/Text_Recommend").gameObject;
            GameObject LvUI = m_RootTransform.Find("Release/Base/Lv_Num").gameObject;
            GameObject ProressUI = m_RootTransform.Find("Release/Base/QuestProgress").gameObject;

            // m_CostText is only looked up when the battle exists; otherwise it stays null and
            // UpdateDrawCostText returns early.
            bool IsBattle = m_BattleData.IsBattleExist();
            if (IsBattle) {
                // バトルありの時はスタミナUI表示
                if (NoBattle.activeSelf) {
                    NoBattle.SetActive(false);
                }

                if (CampUI.activeSelf == false) {
                    CampUI.SetActive(true);
                }

                m_CostText = m_RootTransform.Find("Release/Base/QuestProgress/Ap_Cost/Ap_Num")
                    .GetComponent<TextMeshProUGUI>();

                UpdateDrawCostText();
            } else {
                // バトルなしの時はバトルなし表示
                if (NoBattle.activeSelf == false) {
                    NoBattle.SetActive(true);
                }

                if (CampUI.activeSelf) {
                    CampUI.SetActive(false);
                }
            }

            // The recommended level shows only when a battle exists and m_sRecdLv is not empty; a
            // null value still reaches the else branch, where ?? turns it into empty text.
            if (m_BattleData.m_sRecdLv == "" || IsBattle == false) {
                // 推奨レベルがない場合
                if (RecomUI.activeSelf) {
                    RecomUI.SetActive(false);
                }

                if (LvUI.activeSelf) {
                    LvUI.SetActive(false);
                }
            } else {
                if (RecomUI.activeSelf == false) {
                    RecomUI.SetActive(true);
                }

                if (LvUI.activeSelf == false) {
                    LvUI.SetActive(true);
                }

                // 推奨レベルとして表示設定に変更する
                TextMeshProUGUI txt = LvUI.GetComponent<TextMeshProUGUI>();
                txt.text = m_BattleData.m_sRecdLv ?? "";
            }

            // There are five connector pips, and pip i shows only when i < m_BattleMax - 1, so N
            // battles show N-1 pips before the end marker. A pip's Active child lights up when i <
            // m_BattleProgress. For example, 3 battles with 1 cleared show Progress_01 and
            // Progress_02, light only Progress_01, and hide Progress_03 to Progress_05.
            for (int i = 0; i < 5; i++) {
                Transform ProgDraw = m_RootTransform.Find(string.Format("Release/Base/QuestProgress/Progress/Progress_{0:00}",
                    i + 1));
                    
                if (i < m_BattleMax - 1) {
                    if (ProgDraw.gameObject.activeSelf == false) {
                            ProgDraw.gameObject.SetActive(true);
                        }

                    ProgDraw = ProgDraw.Find(string.Format("Active_{0:00}", i + 1));

                    if (i < m_BattleProgress) {
                        if (ProgDraw.gameObject.activeSelf == false) {
                            ProgDraw.gameObject.SetActive(true);
                        }
                    } else {
                        if (ProgDraw.gameObject.activeSelf) {
                            ProgDraw.gameObject.SetActive(false);
                        }
                    }
                } else {
                    if (ProgDraw.gameObject.activeSelf) {
                        ProgDraw.gameObject.SetActive(false);
                    }
                }
            }

            // The end marker is always shown; its Active_End child and the clear stamp light up
            // only when the quest type is Clear.
            Transform EndDraw = m_RootTransform.Find("Release/Base/QuestProgress/Progress/Progress_End");
            if (EndDraw.gameObject.activeSelf == false) {
                EndDraw.gameObject.SetActive(true);
            }

            Transform Stamp = m_RootTransform.Find("Release/Base/ClearStamp");
            EndDraw = EndDraw.Find("Active_End");
            CQuestList.Type eQuestType = CQuestList.GetType(CQuestList.Category.Quest, i_QuestData.m_sID);
            if (eQuestType == CQuestList.Type.Clear) { 
                // 素材全クリアでProgressの終端部の表示を変更する
                if (EndDraw.gameObject.activeSelf == false) {
                    EndDraw.gameObject.SetActive(true);
                }

                // ここに素材クリア情報を表示する
                if (Stamp.gameObject.activeSelf == false) {
                    Stamp.gameObject.SetActive(true);
                }
            } else {
                if (EndDraw.gameObject.activeSelf) {
                    EndDraw.gameObject.SetActive(false);
                }

                if (Stamp.gameObject.activeSelf) {
                    Stamp.gameObject.SetActive(false);
                }

                // 次のクエスト解放を行うか
                if (eQuestType == CQuestList.Type.None) {
                    m_RootTransform.Find("Release/Base/Close").gameObject.SetActive(true);
                    GameObject UI = m_RootTransform.Find("Release/Base/Close/Icon_NextQuest").gameObject;
                    if (i_NextDraw) {
                        UI.SetActive(true);
                    }

                    m_RootTransform.Find("Release/Base/Close/Text_Release_Conditions").GetComponent<TextMeshProUGUI>().text =
                        i_QuestData.m_sReleaseCondText;

                    Text.text = "？？？？";
                } else {
                    // For other types that are not Clear, i_NextDraw shows the cover with its
                    // Image disabled, so only the next-quest icon is visible.
                    if (i_NextDraw) {
                        m_RootTransform.Find("Release/Base/Close").gameObject.SetActive(true);
                        m_RootTransform.Find("Release/Base/Close").GetComponent<Image>().enabled = false;
                        GameObject UI = m_RootTransform.Find("Release/Base/Close/Icon_NextQuest").gameObject;
                        UI.SetActive(true);

                        m_RootTransform.Find("Release/Base/Close/Text_Release_Conditions").gameObject.SetActive(false);
                    }
                }
            }

            // This check runs after the type branches, so a reached clear or challenge limit
            // overrides them, cleared quests included. It shows the cover with its Image enabled
            // and hides both the conditions text and the next icon.
            if (CQuestLimit.IsClearAndChallengeLimit(m_QuestData,m_BattleData)) {
                m_RootTransform.Find("Release/Base/Close").gameObject.SetActive(true);
                m_RootTransform.Find("Release/Base/Close/Text_Release_Conditions").gameObject.SetActive(false);
                m_RootTransform.Find("Release/Base/Close/Icon_NextQuest").gameObject.SetActive(false);
                m_RootTransform.Find("Release/Base/Close").GetComponent<Image>().enabled = true;
            }

            m_CampaignObj = m_RootTransform.Find("Release/Base/Limited/Text_Campaign").gameObject;
            m_CampaignText = m_CampaignObj.GetComponent<TextMeshProUGUI>();

            // Both campaign texts are blanked before they are handed to CCampText.
            m_CampaignText.text = "";
            
            GameObject timeObj = m_RootTransform.Find("Release/Base/Text_EventDates").gameObject;
            TextMeshProUGUI timeTxt = timeObj.GetComponent<TextMeshProUGUI>();
            timeTxt.text = "";
            
            m_Campaign = new CCampText(m_CampaignObj, m_CampaignText, timeObj, timeTxt, CQuestList.Category.Quest, i_QuestData.m_sID);

            Transform LimitUI = m_RootTransform.transform.Find("Release/Base/Limited/QuestLimit");
            string[] info = m_BattleData.m_sLimInfo;
            int num = 0;
            // The limit marker shows when any m_sLimInfo entry is non-empty; the count is only
            // tested against zero.
            for (int i = 0; i < info.Length; i++) {
                if (string.IsNullOrEmpty(info[i]) == false) {
                    num++;
                }
            }

            if (num == 0) {
                if (LimitUI.gameObject.activeSelf) {
                    LimitUI.gameObject.SetActive(false);
                }
            } else {
                if (LimitUI.gameObject.activeSelf == false) {
                    LimitUI.gameObject.SetActive(true);
                }
            }

            // This flag is set last, so Update only starts working once every field above has been
            // assigned.
            m_bInitialize = true;
        }

        private void Update() {
            if (m_bInitialize == false) {
                return;
            }

            m_Campaign.Update();

            UpdateDrawCostText();
        }

        private void UpdateDrawCostText() {
            if (m_CostText == null) {
                return;
            }

            // Because Update calls this every frame, the AP cost from CGameWork.GetBattleUseAp
            // stays current without calling Initialize again.
            m_CostText.text = string.Format("{0}", CGameWork.GetBattleUseAp(m_QuestData, m_BattleData));
        }
        
        /// <summary>
        /// クエストをソートする
        /// </summary>
        public static List<string> Sort(List<string> i_QuestList) {
            // Sorts the list in place and returns the same list. Each comparison builds a long key
            // per quest from four fields, and the smaller key sorts first: limit rank shifted 50
            // bits, type rank shifted 32, display weight shifted 16, and a one-point index
            // tiebreak. For example, an event quest with weight 2 gets (1<<32)+(2<<16) =
            // 4295098368, which sorts before a free quest with weight 0 at 3<<32 = 12884901888.
            i_QuestList.Sort(((a, b) => {
                long ia = 0;
                long ib = 0;

                DQuestData aData = DQuest.GetData(a);
                DQuestData bData = DQuest.GetData(b);

                string aNext = CQuestList.GetNextBtlID(aData.m_sID);
                string bNext = CQuestList.GetNextBtlID(bData.m_sID);

                CQuestList.CLimit aLimit = CQuestList.GetLimit(aData.m_sID, aNext);
                CQuestList.CLimit bLimit = CQuestList.GetLimit(bData.m_sID, bNext);

                // 1:未解放のクエスト、チャレンジ回数かクリア回数がMAXのクエスト
                int aLimitMax = 0;

                // Type None scores 10. A quest scores 5 when its next battle's record shows the
                // challenge count equal to a nonzero max, or the clear count equal to a nonzero
                // max; only equality is tested. Both push the quest after ones scoring 0.
                if (CQuestList.GetType(CQuestList.Category.Quest, aData.m_sID) == CQuestList.Type.None) {
                    aLimitMax = 10;
                } else if (aLimit != null &&
                           ((aLimit.m_ChallengeMax !=0 && aLimit.m_ChallengeCount == aLimit.m_ChallengeMax)
                            || (aLimit.m_ClearMax != 0 && aLimit.m_ClearCount == aLimit.m_ClearMax))) {
                    aLimitMax = 5;
                }

                int bLimitMax = 0;

                if (CQuestList.GetType(CQuestList.Category.Quest, bData.m_sID) == CQuestList.Type.None) {
                    bLimitMax = 10;
                }
                else if (bLimit != null &&
                         ((bLimit.m_ChallengeMax !=0 && bLimit.m_ChallengeCount == bLimit.m_ChallengeMax)
                          || (bLimit.m_ClearMax != 0 && bLimit.m_ClearCount == bLimit.m_ClearMax))) {
                    bLimitMax = 5;
                }

                ia += (long)aLimitMax << 50;
                ib += (long)bLimitMax << 50;

                // 2:クエストタイプ
                int aQuest = 0;

                // Main scores 0, event 1, an open quest or friend campaign 2, free 3, weekly 4,
                // enhance 5 and sub 6; any other type scores 0. Because the campaign check comes
                // after main and event, those quests keep ranks 0 and 1 even during a campaign.
                if(aData.m_sQuestType == DQuestDefine.TYPE_MAIN) {
                    aQuest = 0;
                } else if(aData.m_sQuestType == DQuestDefine.TYPE_EVENT) {
                    aQuest = 1;
                } else if(CCampaign.IsQuestCampaignOpen(aData.m_sID) || CCampaign.IsFriendCampaignOpen(aData.m_sID)) {
                    aQuest = 2;
                } else if(aData.m_sQuestType == DQuestDefine.TYPE_FREE) {
                    aQuest = 3;
                }else if(aData.m_sQuestType == DQuestDefine.TYPE_WEEKLY) {
                    aQuest = 4;
                } else if(aData.m_sQuestType == DQuestDefine.TYPE_ENHANCE) {
                    aQuest = 5;
                }else if(aData.m_sQuestType == DQuestDefine.TYPE_SUB) {
                    aQuest = 6;
                }

                int bQuest = 0;

                if(bData.m_sQuestType == DQuestDefine.TYPE_MAIN) {
                    bQuest = 0;
                } else if(bData.m_sQuestType == DQuestDefine.TYPE_EVENT) {
                    bQuest = 1;
                } else if(CCampaign.IsQuestCampaignOpen(bData.m_sID) || CCampaign.IsFriendCampaignOpen(bData.m_sID)) {
                    bQuest = 2;
                } else if(bData.m_sQuestType == DQuestDefine.TYPE_FREE) {
                    bQuest = 3;
                }else if(bData.m_sQuestType == DQuestDefine.TYPE_WEEKLY) {
                    bQuest = 4;
                }else if(bData.m_sQuestType == DQuestDefine.TYPE_ENHANCE) {
                    bQuest = 5;
                }else if(bData.m_sQuestType == DQuestDefine.TYPE_SUB) {
                    bQuest = 6;
                }

                ia += (long)aQuest << 32;
                ib += (long)bQuest << 32;

                // 3:表示ウエイト
                ia += (long)aData.m_iDispWt << 16;
                ib += (long)bData.m_iDispWt << 16;

                // 4:クエスト作成時のIndex値
                if (aData.m_iIndex > bData.m_iIndex) {
                    ia += 0;
                    ib += 1;
                }

                if (bData.m_iIndex > aData.m_iIndex) {
                    ia += 1;
                    ib += 0;
                }

                // 比較実行
                int iResult = 0;

                // Only the sign of the key comparison is returned, so the long keys are never
                // subtracted or narrowed to int.
                if (ia > ib) {
                    iResult = 1;
                }

                if (ia < ib) {
                    iResult = -1;
                }

                return iResult;
            }));

            return i_QuestList;
        }
    }
}
