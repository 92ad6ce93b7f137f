/*
 * Shows load progress as a gauge fill and a percentage text, both set from a fraction that the
 * two-argument overloads compute as now divided by max; Start shows 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galvarex.Game
{
    //--------------------------------------------------------------
    // ロード画面のバー
    public class CLoadingBar : MonoBehaviour
    {
        //--------------------------------------------------------------
        TextMeshProUGUI m_TmpText;
        Image m_GageImage;

        //--------------------------------------------------------------
        void Awake()
        {
            // The child paths must match the prefab; they are looked up in Awake, so SetProgress
            // can be used from Start onward.
            m_TmpText = this.transform.Find("Text_Percentage/Text_PercentageNumber").GetComponent<TextMeshProUGUI>();
            m_GageImage = this.transform.Find("Base_Gauge/Gauge").GetComponent<Image>();
        }

        //--------------------------------------------------------------
        void Start()
        {
            SetProgress(0, 100);

        }

        //--------------------------------------------------------------
        // バーの後進状態に変更
        public void SetProgress(long i_NowValue, long i_MaxValue)
        {
            // Both values are cast to float before dividing, so the fraction survives: as longs,
            // 37 / 200 would give 0, as floats it gives 0.185.
            float progress = (float)i_NowValue / (float)i_MaxValue;

            // The one-argument overload prints the fraction times 100 with two decimals and uses
            // the fraction as fillAmount, so 0.185 shows "18.50".
            this.SetProgress(progress);
        }

        //--------------------------------------------------------------
        // バーの後進状態に変更
        public void SetProgress(float i_NowValue, float i_MaxValue)
        {
            float progress = i_NowValue/ i_MaxValue;

            this.SetProgress(progress);
        }

        //--------------------------------------------------------------
        // バーの後進状態に変更
        public void SetProgress(float i_Progress)
        {
            // 文字の変更
            m_TmpText.text = (i_Progress * 100.0f).ToString("0.00");

            // ゲージの更新
            m_GageImage.fillAmount = i_Progress;
        }


    }
}
