/*
 * Builds the home screen's banner area as three independent banner carousels. Start takes two
 * hidden template panels, one large and one small, that sit under the scroll view content. It
 * clones the large template once for display position 1 (Size.M) and the small template for
 * positions 2 and 3 (Size.S). Each clone gets a CHomeBannerPanel, which then selects and shows
 * only the banner records whose display position matches its own.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

using Obdanor.Feature;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

using SelbeDex;
using Cinemachine;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;


namespace Galvarex.Home
{
    //==============================================================
    /// <summary>
    /// ホーム画面のバナー一覧を管理する
    /// </summary>
    public class CHomeBanner : CAssetBundleCollectorMonoBehaviour
    {
        private const string BannerBtnKey = "BannerBtnKey";

        /// <summary>
        /// Number of carousels created. Index i becomes display position i + 1, so the positions
        /// are 1, 2 and 3.
        /// </summary>
        private const int PanelMax = 3;

        private GameObject m_OrignalPanelSmall; 
        private GameObject m_OrignalPanelLarge; 

        private CHomeBannerPanel[] m_BnrPanel;

        //--------------------------------------------------------------
        //処理
        private void Start()
        {
            m_BnrPanel = new CHomeBannerPanel[PanelMax];

            m_OrignalPanelSmall = this.transform.Find("Scroll View/Viewport/Content/Banner_Small").gameObject;
            // The templates are hidden so that only the clones made below are visible. The clones
            // are created next to the templates, under the same parent.
            m_OrignalPanelSmall.SetActive(false);

            m_OrignalPanelLarge = this.transform.Find("Scroll View/Viewport/Content/Banner_Large").gameObject;
            m_OrignalPanelLarge.SetActive(false);

            for(int i = 0; i < PanelMax; i++)
            {
                GameObject orgObj = null;
                CHomeBannerPanel.Size size = CHomeBannerPanel.Size.S;

                // Only the first carousel (display position 1) uses the large template and Size.M.
                // Every later one uses the small template and Size.S.
                if(i == 0)
                {
                    orgObj = m_OrignalPanelLarge;
                    size   = CHomeBannerPanel.Size.M;
                }
                else
                {
                    orgObj = m_OrignalPanelSmall;
                    size   = CHomeBannerPanel.Size.S;
                }

                m_BnrPanel[i] = CHomeBannerPanel.CallCreate(i + 1, orgObj, orgObj.transform.parent, size);
            }
        }

    }
}
