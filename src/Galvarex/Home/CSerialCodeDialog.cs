/*
 * Hosts an item detail window for the serial code dialog. Start sets the canvas priority, loads
 * the detail prefab under the safe area, attaches a CItemDetailWindow and hides it. The two Open
 * methods forward item or stone data to that window, so they depend on Start having run.
 */
using UnityEngine;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;


namespace Galvarex.Home
{
    public class CSerialCodeDialog : CAssetBundleCollectorMonoBehaviour
    {
        [SerializeField]
        private Transform m_SafeAreaTrans;

        // アイテムの詳細画面. シリアルコードでのみ利用
        private GameObject m_ItemDetailObj;
        private CItemDetailWindow m_ItemDetailWindow;


        private void Start()
        {
            // 優先順位
            CCanvasOrder.SetPriority(this.transform, CCanvasOrder.EPriority.Home_SerialCode_Dialog);
            m_ItemDetailObj = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", m_SafeAreaTrans, UtDefine.EAssetBundleType.UI_ItemList);
            m_ItemDetailWindow = m_ItemDetailObj.AddComponent<CItemDetailWindow>();
            m_ItemDetailObj.SetActive(false);
        }
        public void OpenItemDetail(DItemSettingData i_Data)
        {
            m_ItemDetailWindow.Open(i_Data);
        }
        public void OpenStoneDetail(DItemIllusionStoneData i_Data)
        {
            m_ItemDetailWindow.Open(i_Data);
        }
    }
}
