/*
 * Fills one reward panel from a DItemRewardData and a count. The reward's type string selects one
 * of five kinds, and the kind decides which ID and master data supply the name, which possession
 * count is shown and how the icon is set up. Setup runs SetType, SetNameAndID, SetPossessionCount,
 * the icon switch and SetButton in that order, and each later step reads m_Type and the IDs set
 * earlier. Pressing the panel opens the shared detail window for item and stone rewards only.
 */
using UnityEngine;
using UnityEngine.UI;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using TMPro;
using System;
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Home
{
    public class CSerialCodeItemPanel : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// The kinds of reward; SetType maps the server's type string to one of these.
        /// </summary>
        public enum Type
        {
            Item,              // アイテム
            Character,         // キャラ
            Fragment,          // ピース
            Stone,             // 宝石珠
            Parameter          // ランクボーナスパラメータ 
        }
        public Type m_Type;
        public DItemRewardData m_RewardItem;
        public long m_RewardCount;
        public CItemDetailWindow m_ItemDetailWindow;
        public string m_RewardItemName;
        public string m_ItemID;
        public string m_CharacterID;
        public string m_FragmentID;
        public string m_StoneID;
        public string m_ParamBonusID;
        private CButtonCtr m_BtnCtr = new CButtonCtr();

        public void Setup(DItemRewardData i_Item, long i_Count, CItemDetailWindow i_ItemDetailWindow)
        {
            // データ設定
            m_RewardItem = i_Item;
            m_RewardCount = i_Count;
            m_ItemDetailWindow = i_ItemDetailWindow;

            // タイプ設定
            SetType();

            // 名前とID設定
            SetNameAndID();

            // The reward block is activated before the switch because the Parameter case hides it
            // again; every other kind keeps it visible.
            Transform t_Trans = this.transform.Find("Object/Base/Reward");
            t_Trans.gameObject.SetActive(true);
            // アイテム所持数を設定する
            SetPossessionCount();

            // 画像と枠(レアリティ)を設定する. 非表示なら表示する
            var t_Icon160 = t_Trans.Find("Icon_Item_160x160");
            // Reuses the reward box component if the prefab already has one and adds one
            // otherwise, so repeated Setup calls do not stack components.
            CRewardItemBox t_ButtonIcon = t_Icon160.gameObject.GetComponent<CRewardItemBox>();
            if (!t_ButtonIcon)
            {
                t_ButtonIcon = t_Icon160.gameObject.AddComponent<CRewardItemBox>();
            }

            switch (m_Type)
            {
                case Type.Item:
                    {
                        OpenItemIconAssetBundle(DItemSetting.GetData(m_ItemID));
                        // Each kind initialises the box in the Opened state with its own ID; the
                        // remaining arguments are fixed literals.
                        t_ButtonIcon.InitItem(CRewardItemBox.State.Opened, m_ItemID, -1, 0);
                        break;
                    }
                case Type.Character:
                    {
                        OpenCharacterImageAssetBundle(DCharacter.GetData(m_CharacterID), 0);
                        t_ButtonIcon.InitCharacter(CRewardItemBox.State.Opened, m_CharacterID, 0, 0, false, false);
                        break;
                    }
                case Type.Fragment:
                    {
                        OpenFragmentImageAssetBundle(DFragment.GetData(m_FragmentID));
                        t_ButtonIcon.InitFragment(CRewardItemBox.State.Opened, m_FragmentID, false, false, false, -1, 0);
                        break;
                    }
                case Type.Stone:
                    {
                        OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(m_StoneID));
                        t_ButtonIcon.InitStone(CRewardItemBox.State.Opened, m_StoneID, -1, -1);
                        break;
                    }
                case Type.Parameter:
                    {
                        t_Trans.gameObject.SetActive(false);
                        break;
                    }
            }

            SetButton();
        }

        //---------------------------------
        //　報酬タイプ設定
        //---------------------------------
        private void SetType()
        {
            // "character", "fragment", "stone" and "param" select their kinds. Any other string,
            // including null, falls back to Item.
            string t_Type = m_RewardItem.m_sType;

            if (t_Type == "character")
            {
                m_Type = Type.Character;
            }
            else if (t_Type == "fragment")
            {
                m_Type = Type.Fragment;
            }
            else if (t_Type == "stone")
            {
                m_Type = Type.Stone;
            }
            else if (t_Type == "param")
            {
                m_Type = Type.Parameter;
            }
            else
            {
                m_Type = Type.Item;
            }
        }
        //---------------------------------
        //　名前とID設定
        //---------------------------------
        private void SetNameAndID()
        {
            switch (m_Type)
            {
                case Type.Item:
                    {
                        m_ItemID = m_RewardItem.m_sItemID;
                        DItemSettingData t_DItemSettingData = DItemSetting.GetData(m_ItemID);
                        m_RewardItemName = t_DItemSettingData.m_sName;
                        break;
                    }
                case Type.Character:
                    {
                        m_CharacterID = m_RewardItem.m_sCharaID;
                        DCharacterData t_DItemCharacterData = DCharacter.GetData(m_CharacterID);
                        // The display name comes from the character setting for the first entry of
                        // m_sCharaSetID.
                        m_RewardItemName = DCharacterSetting.GetData(t_DItemCharacterData.m_sCharaSetID[0]).m_sName;
                        break;
                    }
                case Type.Fragment:
                    {
                        m_FragmentID = m_RewardItem.m_sFragmentID;
                        DFragmentData t_DFragmentData = DFragment.GetData(m_FragmentID);
                        m_RewardItemName = t_DFragmentData.m_sName;
                        break;
                    }
                case Type.Stone:
                    {
                        m_StoneID = m_RewardItem.m_sIllsStnID;
                        DItemIllusionStoneData t_DItemIllusionStoneData = DItemIllusionStone.GetData(m_StoneID);
                        m_RewardItemName = t_DItemIllusionStoneData.m_sName;
                        break;
                    }
                case Type.Parameter:
                    {
                        m_ParamBonusID = m_RewardItem.m_sParmBonus;
                        DItemCharaAddParamData t_DItemCharaAddParamData = DItemCharaAddParam.GetData(m_ParamBonusID);
                        DCharacterData t_DCharacterData = DCharacter.GetData(t_DItemCharaAddParamData.m_sSelectCharacterID);
                        // The name joins the target character's name and the bonus info string,
                        // separated by a space.
                        m_RewardItemName = DCharacterSetting.GetData(t_DCharacterData.m_sCharaSetID[0]).m_sName + " " + t_DItemCharaAddParamData.m_sInfo;
                        break;
                    }
            }

            // アイテム名
            var t_InformationObj = this.transform.Find("Object/Base/Information");
            // Activates the information block in case the prefab had it hidden.
            if (!t_InformationObj.gameObject.activeSelf)
            {
                t_InformationObj.gameObject.SetActive(true);
            }
            var t_Label = t_InformationObj.Find("Item_Name/Text_Present_Name").gameObject.GetComponent<TMP_Text>();
            t_Label.text = m_RewardItemName;
            var t_RewardNumObj = t_InformationObj.Find("Item_Name/Num_Get");
            // The count label appears only for more than one unit, as "×" followed by the
            // formatted count. A count of 1 or less hides it.
            if (m_RewardCount > 1)
            {
                t_RewardNumObj.gameObject.SetActive(true);
                t_RewardNumObj.gameObject.GetComponent<TMP_Text>().text = "×" + CString.ChangeCommaNumberL(m_RewardCount);
            }
            else
            {
                t_RewardNumObj.gameObject.SetActive(false);
            }

        }

        //---------------------------------
        //　所持数管理
        //---------------------------------
        // 宝石
        private const long PAID_COIN_MAXIMUM = 999999L; // 有償宝石の最大
        /// <summary>
        /// Writes how many of this reward the player already owns into Num_Possess. Character and
        /// parameter rewards hide both the caption and the number instead.
        /// </summary>
        private void SetPossessionCount()
        {
            //---------------------------------
            // アイテムの所持数
            //---------------------------------
            Transform t_PossessionBgTrans = this.transform.Find("Object/Base/Information/Text_Present_Info");
            Transform t_PossessionNumTrans = this.transform.Find("Object/Base/Information/Num_Possess");
            TextMeshProUGUI t_PossessionNum = t_PossessionNumTrans.GetComponent<TextMeshProUGUI>();

            var t_PlayerData = CGameWork.m_PlayerData;
            switch (m_Type)
            {
                case Type.Item:
                    {
                        long t_Count = CGameWork.GetItemCount(m_ItemID);
                        t_PossessionNum.text = CString.ChangeCommaNumberL(t_Count) ?? "";
                        break;
                    }
                case Type.Character:
                case Type.Parameter:
                    {
                        t_PossessionBgTrans.gameObject.SetActive(false);
                        t_PossessionNumTrans.gameObject.SetActive(false);
                        break;
                    }
                case Type.Fragment:
                    {
                        var t_PossessionCount = CFragments.GetPossessionCount(m_FragmentID);
                        t_PossessionNum.text = CString.ChangeCommaNumber(t_PossessionCount) ?? "";
                        break;
                    }
                case Type.Stone:
                    {
                        // 所持石数を求める
                        long t_Count = t_PlayerData.m_PaidStones + t_PlayerData.m_ExtraStones + t_PlayerData.m_GameStones;
                        // The total of paid, extra and game stones is capped at PAID_COIN_MAXIMUM,
                        // so 900000 + 50000 + 80000 = 1030000 is shown as 999999.
                        if (t_Count > PAID_COIN_MAXIMUM)
                        {
                            t_Count = PAID_COIN_MAXIMUM;
                        }
                        t_PossessionNum.text = CString.ChangeCommaNumberL(t_Count) ?? "";
                        break;
                    }
            }
        }
        
        //---------------------------------
        //　ボタン設定処理
        //---------------------------------
        private void SetButton()
        {
            // ボタンの有効化
            GetComponent<Button>().enabled = true;

            // ボタン情報の作成
            m_BtnCtr.Initialize(CGameObjCtr.GetParentCanvasRectTransform(this.gameObject));
            // The Button component is enabled first. The controller is then initialised against
            // the enclosing canvas, with the panel itself registered as its only button.
            m_BtnCtr.AddButton("btn", this.gameObject, _PushButton);
        }

        private void _PushButton(CButton i_Btn)
        {
            // Only Item and Stone rewards open the detail window; presses on other kinds do
            // nothing. The window object is activated first in case it was hidden.
            if(m_Type == Type.Item)
            {
                // 非表示状態であれば表示する
                m_ItemDetailWindow.gameObject.SetActive(true);
                m_ItemDetailWindow.Open(DItemSetting.GetData(m_ItemID));
            }
            else if(m_Type == Type.Stone)
            {
                // 非表示状態であれば表示する
                m_ItemDetailWindow.gameObject.SetActive(true);
                m_ItemDetailWindow.Open(DItemIllusionStone.GetData(m_StoneID));
            }
        }
        
    }
}
