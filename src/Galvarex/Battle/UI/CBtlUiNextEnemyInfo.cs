/*
 * Shows how many reinforcement enemies are still to come, using an Animator wrapped in
 * SelbeDex.CAnimation. When the panel is hidden, SetReinforcementEnemy shows it with a nonzero
 * number at once; when it is already shown, it stores the new value in m_Renew_NextEnemy instead.
 * Animation callbacks then raise Switch after the idle clip and write the stored number when the
 * count clip starts. The GameObject's own active flag is the visible state.
 */
using DG.Tweening;
using System.Diagnostics;
using UnityEngine;

namespace Galvarex.Battle.UI
{
    public class CBtlUiNextEnemyInfo : MonoBehaviour
    {
        private SelbeDex.CAnimation m_Animation;
        private Transform m_NumberTrans;
        private Transform m_NumberEffectTrans;

        /// <summary>
        /// m_Now_NextEnemy is the number on screen and m_Renew_NextEnemy the number waiting to be
        /// shown; a difference between them is what triggers the Switch transition.
        /// </summary>
        private int             m_Now_NextEnemy;
        private int             m_Renew_NextEnemy;

        private const string    AnimeNameCount = "NextEnemyInfo_in_count";

        private void Start()
        {
            //ポジション調整
            GetComponent<RectTransform>().anchoredPosition3D = new Vector3(24f, -290f, 0f);
            Transform lrTrans = transform.Find("objct");
            m_Animation = new SelbeDex.CAnimation(lrTrans.GetComponent<Animator>());
            m_NumberTrans = transform.Find("objct/NextEnemyWindow/NextEnemyNumber");
            m_NumberEffectTrans = transform.Find("objct/NextEnemyWindow/NextEnemyNumbe_bra Group/NextEnemyNumbe_bra");

            // The idle clip's End event raises Switch only when a newer count is pending.
            m_Animation.SetCallBacFunction("NextEnemyInfo_idle", "End", null, (obj) =>
            {

                //待機アニメが終わったら追加予定の敵情報があるか確認
                if (m_Now_NextEnemy != m_Renew_NextEnemy)
                {
                    //あればSwitchフラグを立てる
                    m_Animation.SetParamBool("Switch", true);
                }
            });

            // At the start of the count clip the pending number is written and Switch is cleared,
            // so the transition fires once per change.
            m_Animation.SetCallBacFunction(AnimeNameCount, "Start", null, (obj) =>
            {

                //数の増加アニメが始まったら現在表示されている数値より増えている場合は数値を増やす
                SetReinforcementEnemyNumber(m_Renew_NextEnemy);




                m_Animation.SetParamBool("Switch", false);
            });

            // The panel starts hidden; a nonzero count passed to SetReinforcementEnemy is what
            // first shows it.
            Hidden();
        }

        private void Update()
        {
        }

        /// <summary>
        /// 次の増援敵数の情報をセットする
        /// </summary>
        public void SetReinforcementEnemy(int enemyNum)
        {
            // バトル情報パネルの増援数が前表示物
            if (IsReinforcementEnemyDraw())
            {
                //表示すべき情報が 0ならOutのアニメーションに移行
                if (enemyNum == 0)
                {
                    // A zero while shown records 0 and hides the panel at once, leaving
                    // m_Now_NextEnemy at its old value.
                    m_Renew_NextEnemy = enemyNum;
                    SetReinforcementEnemyDraw(false);
                    return;
                }

                //待機中のアニメーション後に切り替える
                m_Renew_NextEnemy = enemyNum;
            }
            else
            {
                //表示物が0で新規ウエーブに移行する際
                //0でないなら表示開始ONにして表示開始
                if (enemyNum != 0)
                {
                    // While hidden there is no idle clip to wait for, so the number is written
                    // directly and both fields end up equal, e.g. 4 shows 4 with no Switch
                    // pending. A zero here does nothing.
                    SetReinforcementEnemyDraw(true);
                    SetReinforcementEnemyNumber(enemyNum);
                    m_Renew_NextEnemy = enemyNum;
                }
            }

        }

        /// <summary>
        /// 増援敵数をセットする
        /// </summary>
        private void SetReinforcementEnemyNumber(int enemyNum)
        {
            // バトル残り出現数.
            TMPro.TextMeshProUGUI numberTMPro = m_NumberTrans.GetComponent<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI numberEffectTMPro = m_NumberEffectTrans.GetComponent<TMPro.TextMeshProUGUI>();

            // Counts above 99 show as 99+, but m_Now_NextEnemy still keeps the real value, e.g.
            // 120.
            if (enemyNum > 99)
            {
                numberTMPro.text = "99+";
                numberEffectTMPro.text = "99+";
            }
            else
            {
                numberTMPro.text = enemyNum.ToString();
                numberEffectTMPro.text = enemyNum.ToString();
            }

            m_Now_NextEnemy = enemyNum;
        }

        /// <summary>
        /// 増援敵情報の表示状態か確認する
        /// </summary>
        private bool IsReinforcementEnemyDraw()
        {
            // Uses activeSelf, so a panel hidden only by an inactive parent still counts as shown.
            return this.gameObject.activeSelf;
        }

        /// <summary>
        /// 増援敵情報の表示状態をセットする
        /// </summary>
        private void SetReinforcementEnemyDraw(bool sw)
        {
            this.gameObject.SetActive(sw);
        }

        //アニメーション用
        //表示アニメーションから開始

        public void Show()
        {
            // Replays the last requested count: it shows a hidden panel again when the count is
            // nonzero, and hides a shown one when it is 0.
            SetReinforcementEnemy(m_Renew_NextEnemy);
        }
        public void Hidden()
        {
            this.gameObject.SetActive(false);
        }
    }
}
