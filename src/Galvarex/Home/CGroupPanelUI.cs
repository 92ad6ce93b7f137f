/*
 * Sets up one quest-group banner under a given root. It draws the group's clear badge and loads
 * the banner image once the download tutorial is done. It builds a CCampText that drives the
 * campaign and event-date labels. For a past event it shows the Close overlay with a
 * release-condition text. Initialize must run first: Update does nothing before it and
 * GetTermActiveCount returns 0, but CampaignTextDrawReset has no such guard.
 */
namespace Galvarex.Home
{
    using UnityEngine;
    using UnityEngine.UI;
    using SelbeDex;
    using Galvarex.Game;
    using Galvarex.MD;
    using TMPro;

    //================================================================================
    // クエスト一括
    //================================================================================
    public class CGroupPanelUI : CAssetBundleCollectorMonoBehaviour
    {
        private Transform               m_RootTransform;
        private DQuestGroupData         m_GroupData;

        // 期間表示
        private CCampText               m_Campaign;
        private GameObject              m_CampaignObj;
        private TextMeshProUGUI         m_CampaignText;

        /// <summary>
        /// Set true only when Initialize judges the group closed; callers read it through
        /// buttonDisable.
        /// </summary>
        private bool                    m_bButtonDisable;
        public bool buttonDisable
        {
            get { return (m_bButtonDisable); }
        }

        private bool                    m_bInitialize;

        // 初期化
        public void Initialize( Transform i_RootTransform, DQuestGroupData i_GroupData )
        {
            m_RootTransform = i_RootTransform;
            m_GroupData = i_GroupData;
            // Every later lookup is relative to this Release/Base node, so the prefab must keep
            // these child paths.
            Transform sTransform = i_RootTransform.Find( "Release/Base" );

            Transform sBadgeTransform = sTransform.Find( "Badge_Clear/Badge" );
            CQuestBadge.SetDrawGroup( i_GroupData.m_sID, sBadgeTransform );

            sBadgeTransform = sTransform.Find( "Limited" );
            sBadgeTransform.gameObject.SetActive( true );

            if (CGameWork.IsTutorialClear( "tutorial_dl_start" ) == true)
            {
                // The asset bundle and the sprite share the banner name, e.g. banner ev01 gives
                // ev01.arc and QuestImages/ev01.png.
                CheckOpenAssetBundle(i_GroupData.m_sBannerImg + ".arc");

                sTransform.GetComponent<Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("QuestImages/" + i_GroupData.m_sBannerImg + ".png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f);

            }
            m_CampaignObj = m_RootTransform.Find("Release/Base/Limited/Text_Campaign").gameObject;
            m_CampaignText = m_CampaignObj.GetComponent<TextMeshProUGUI>();
            // Both labels are cleared before CCampText receives them, so no leftover text shows
            // until it writes its own.
            m_CampaignText.text = "";
            var _eventDateObj = m_RootTransform.Find("Release/Base/Text_EventDates").gameObject;
            var _eventDateText = _eventDateObj.GetComponent<TextMeshProUGUI>();
            _eventDateText.text = "";
            m_Campaign = new CCampText(
                m_CampaignObj,
                m_CampaignText,
                _eventDateObj,
                _eventDateText,
                CQuestList.Category.Group,
                i_GroupData.m_sID
            );

            // From here sTransform points at Base/Limited/QuestLimit, not at Base.
            sTransform = sTransform.Find( "Limited/QuestLimit" );
            sTransform.gameObject.SetActive( false );

            // 閉じてるかどうかの判定
            bool sClose = false;

            // 判定 過去イベントか閉じているか
            if( i_GroupData.m_sDispSelect == DQuestDefine.GROUP_EVENT && CQuestList.GetType( CQuestList.Category.Group, i_GroupData.m_sID ) == CQuestList.Type.OutDate )
            {
                // Only an event-type group whose quest-list type is OutDate counts as closed;
                // every other group keeps its banner touchable.
                sClose = true;
            }

            // バナータッチ有効判定
            if( sClose == true )
            {
                // Two parent steps go from QuestLimit back up to Base, where the Close node lives.
                sTransform = sTransform.parent.parent;
                sTransform.Find( "Close" ).gameObject.SetActive( true );
                TextMeshProUGUI sText = sTransform.Find( "Close/Text_Release_Conditions" ).GetComponent<TextMeshProUGUI>();
                // Cleared first so the label stays empty when no event data is found.
                sText.text = "";

                DEventData sEventData = DEvent.GetData( i_GroupData.m_sEventID );
                
                if( sEventData != null )
                {
                    sText.text = sEventData.m_sRelCondTextQuestBanner;
                }

                sTransform.Find( "Close/Icon_NextQuest" ).gameObject.SetActive( false );
                m_bButtonDisable = true;
            }

            m_bInitialize = true;
        }

        private void Update()
        {
            // m_Campaign is null until Initialize has run.
            if (!m_bInitialize)
                return;
            m_Campaign.Update();
        }

        public int GetTermActiveCount()
        {
            return m_Campaign != null ? m_Campaign.GetTermActiveCount() : 0;
        }

        public void CampaignTextDrawReset()
        {
            m_Campaign.DrawReset();
        }
    }
}
