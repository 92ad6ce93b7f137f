/*
 * A home-screen list of the player's hero fragments, where one can be chosen as the party's
 * equipped fragment. Awake loads the list prefab and clones its first row until there is a row per
 * owned fragment. It builds one HeroFragmentData per fragment with its selected state, and moves
 * the two detail dialogs under the dialog canvas. Start shows every row blank at once, then fills
 * one row per frame, registering detail, equip and skill buttons with the shared controller.
 * Equipping writes straight to the fixed-party info when SceneSetting passed true; otherwise it
 * sends a request, and Update refreshes the switches once the request stops connecting.
 */
using System.Collections;
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex;
using Obdanor.Feature;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
    /// <summary>
    /// Per-row state: the fragment, its equip button (null until that row's _Setup runs), whether
    /// it is equipped, and the new flag passed to the item icon, which Awake always sets false.
    /// </summary>
    public class HeroFragmentData
    {
        public CHeroFragment mData;
        public CButton mButton;
        public bool mIsSelected;
        public bool mIsNew;
    }

    public class CHomeHeroFragment : CAssetBundleCollectorMonoBehaviour
    {
        [SerializeField] public Transform mCanvasBase;
        [SerializeField] public Transform mCanvasDialog;

        private const string GuideID = "guide_giftfragment";
        private Transform mContents;
        private List<HeroFragmentData> mHeroFragments;
        private CButtonCtr mButtonControl;
        private HeroFragmentSkillDetailWindow mSkillDetail;
        private HeroFragmentDetailWindow mFragmentDetail;
        private Sequence mSequence;

        /// <summary>
        /// Static so SceneSetting can set it before this component exists. It selects the
        /// fixed-party info or the current party data for every read and write of the equipped
        /// fragment.
        /// </summary>
        static bool mFixParty;
        public static void SceneSetting(bool fixParty)
        {
            mFixParty = fixParty;
            CHomeMode.AddSubMode(CHomeMode.EMode.HeroFragment);
        }

        void Awake()
        {
            CResource.LoadPrefab("Object_HeroEquipment_List.prefab", "Object_HeroEquipment_List", mCanvasBase.Find("SafeArea"),
                UtDefine.EAssetBundleType.UI_HeroEquipment);

            mHeroFragments = new List<HeroFragmentData>();
            mContents = mCanvasBase.Find("SafeArea/Object_HeroEquipment_List/HeroEquipment_List/Scroll View/Viewport/Content");
            {
                // Clones the template row only when there are more fragments than rows. With 5
                // fragments and 2 rows, 3 copies are added. Extra rows are hidden in Start. At
                // least one child must exist to serve as the template.
                int diff = CGameWork.m_HeroFragments.Count - mContents.childCount;
                for (int i = 0; i < diff; ++i)
                {
                    GameObject.Instantiate(mContents.GetChild(0).gameObject, mContents);
                }
            }
            // Only used when mFixParty is false, but read in both modes, so the party entry at
            // m_PartyNo must exist.
            CHeroFragment currentPartyHeroFragment = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_HeroFragment;
            foreach (CHeroFragment fragm in CGameWork.m_HeroFragments)
            {
                var data = new HeroFragmentData();
                data.mData = fragm;
                if (mFixParty)
                {
                    data.mIsSelected = fragm.m_PossessionID == CFixedParty.m_Info.m_HeroFragmentID;
                }
                else
                {
                    // A party with no fragment leaves every row unselected.
                    data.mIsSelected = currentPartyHeroFragment != null && fragm.m_PossessionID == currentPartyHeroFragment.m_PossessionID;
                }
                data.mIsNew = false;
                mHeroFragments.Add(data);
            }

            mSequence = Sequence.Idle;

            Transform skillDialog = mCanvasBase.Find("SafeArea/Object_HeroEquipment_List/Window_Dialg_HeroEquipment");
            skillDialog.gameObject.SetActive(false);
            skillDialog.SetParent(mCanvasDialog.Find("SafeArea"));
            // The object is inactive, so the added window's Awake, which creates its animation and
            // its button controller, waits until Open first activates it. By then the reparenting
            // makes GetComponentInParent find the dialog canvas.
            mSkillDetail = skillDialog.gameObject.AddComponent<HeroFragmentSkillDetailWindow>();

            Transform fragmentDialog = mCanvasBase.Find("SafeArea/Object_HeroEquipment_List/Window_Dialg_HeroEquipment_Detail");
            fragmentDialog.gameObject.SetActive(false);
            fragmentDialog.SetParent(mCanvasDialog.Find("SafeArea"));
            mFragmentDetail = fragmentDialog.gameObject.AddComponent<HeroFragmentDetailWindow>();
        }

        IEnumerator Start()
        {
            CCanvasOrder.SetPriority(mCanvasBase, CCanvasOrder.EPriority.Home_Hero_Fragment);
            CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.Dialog);

            if (CGuideWindow.IsFirstBoot(GuideID))
            {
                CGuideWindow.Create(GuideID);
            }

            mButtonControl = new CButtonCtr();
            mButtonControl.Initialize(mCanvasBase as RectTransform);

            // index carries on past the filled rows, so the second loop hides only the unused
            // rows. With 3 fragments and 5 rows, rows 3 and 4 are hidden.
            int index;
            for (index = 0; index < mHeroFragments.Count; ++index)
            {
                // Shows each row with all its children hidden and its Button disabled, so the rows
                // stay blank until _Setup fills them.
                _SetupFirst(mContents.GetChild(index), index, mHeroFragments[index]);
            }
            for (; index < mContents.childCount; ++index)
            {
                mContents.GetChild(index).gameObject.SetActive(false);
            }

            mButtonControl.AddButton("back", mCanvasBase.Find("SafeArea/Object_HeroEquipment_List/Btn_Back_Horizontal").gameObject, _OnBack);
            mButtonControl.AddButton("guide", mCanvasBase.Find("SafeArea/Object_HeroEquipment_List/Title_Hero_Equipment_List/Btn_Guide").gameObject, _OnGuide);

            // One row per frame spreads icon and asset work over frames. Later rows have no equip
            // button until their frame, which is why _UpdateSwitch checks mButton for null.
            for (index = 0; index < mHeroFragments.Count; ++index)
            {
                _Setup(mContents.GetChild(index), index, mHeroFragments[index]);
                yield return null;
            }
        }

        void Update()
        {
            switch (mSequence)
            {
                // Waits for the request sent by _OnEquip to stop connecting, then reads the party
                // data again so the switches match it.
                case Sequence.NetworkConnect:
                    if (CNetworkRequest.isStatusConnecting == false)
                    {
                        _UpdateSwitch();
                        mSequence = Sequence.Idle;
                    }
                    break;
            }
            mButtonControl.Update();
        }

        void _SetupFirst(Transform root, int index, HeroFragmentData fragm)
        {
            Transform content = root.GetChild(0);
            content.gameObject.SetActive(true);
            Button button = content.gameObject.GetComponent<Button>();
            if (button)
            {
                button.enabled = false;
            }
            for (int i = 0; i < content.childCount; ++i)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }

        void _Setup(Transform root, int index, HeroFragmentData fragm)
        {
            Transform content = root.GetChild(0);
            for (int i = 0; i < content.childCount; ++i)
            {
                content.GetChild(i).gameObject.SetActive(true);
            }
            content.Find("Text_Equipment_Name").gameObject.GetComponent<TMPro.TMP_Text>().text = fragm.mData.m_Data.m_sName;

            var expData = DHeroFragmentExp.GetData(fragm.mData.m_Data.m_sExpID);

            // The exp table's length is the max level, and level L's bar runs from entry L-1 to
            // entry L. With table {0,100,250}, level 2 and exp 160, the base is 100 and next is
            // 250. The fill is 60/150 = 0.4, and 90 shows as still needed.
            int fragmLvMax = expData.m_lFragmExp.Length;
            // Below max the "level/max" text goes in Text_Lv_Count; at max that text is hidden and
            // Text_Lv_Max shows it instead, e.g. "3/3".
            if (fragmLvMax != fragm.mData.m_Lv)
            {
                content.Find("Text_Lv/Text_Lv_Count").gameObject.GetComponent<TMPro.TMP_Text>().text =
                    string.Format("{0}/{1}", fragm.mData.m_Lv, fragmLvMax);
            }
            else
            {
                content.Find("Text_Lv/Text_Lv_Count").gameObject.SetActive(false);
                Transform max = content.Find("Text_Lv/Text_Lv_Max");
                max.gameObject.SetActive(true);
                max.gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("{0}/{1}", fragm.mData.m_Lv, fragmLvMax);
            }

            if (fragmLvMax != fragm.mData.m_Lv)
            {
                long baseExp = expData.m_lFragmExp[fragm.mData.m_Lv - 1];
                long nextExp = expData.m_lFragmExp[fragm.mData.m_Lv];
                long currentExp = fragm.mData.m_Exp - baseExp;
                long deltaExp = nextExp - fragm.mData.m_Exp;
                content.Find("Text_Lv/Exp_Info/Fill_Exp").gameObject.GetComponent<Image>().fillAmount = (float)currentExp / (nextExp - baseExp);
                content.Find("Text_Lv/Exp_Info/Next_Exp/Txt_Exp_Num").gameObject.GetComponent<TMPro.TMP_Text>().text = CString.ChangeCommaNumberL(deltaExp);
            }
            else
            {
                content.Find("Text_Lv/Exp_Info/Next_Exp").gameObject.SetActive(false);
                content.Find("Text_Lv/Exp_Info/Fill_Exp").gameObject.SetActive(false);
                content.Find("Text_Lv/Exp_Info/Fill_Max_Exp").gameObject.SetActive(true);
            }

            Transform icons = content.Find("Icon_List");
            // Icons fill in order and stop at the first skill that has no level group or is not
            // released, or when the icon slots run out. The loop after it hides every remaining
            // slot.
            int i_;
            for (i_ = 0; i_ < fragm.mData.m_Skills.Length; ++i_)
            {
                if (i_ >= icons.childCount)
                {
                    break;
                }
                var group = DSkillHeroLevelGroup.GetData(fragm.mData.m_Skills[i_].m_SkillGroupID);
                if (group == null || fragm.mData.m_Skills[i_].m_Released == false)
                {
                    break;
                }
                // Skill levels are 1-based, so level 1 reads entry 0 of the group.
                var skill = group.m_Lv[fragm.mData.m_Skills[i_].m_Lv - 1];
                var button = CIconUtility.ChangeSkillIcon(icons.GetChild(i_).Find("Icon_Ac_144x144"),
                    DLeveledRandomSkill.GetUIElement(skill),
                   false, size: 144);
                if (button != null)
                {
                    // The skill's UI element is stored on the button, so _OnSkill can open the
                    // detail window straight from it.
                    mButtonControl.AddButton("heroFramgment/Skill", button.gameObject, _OnSkill)
                        .SetParamObject(DLeveledRandomSkill.GetUIElement(skill));
                }
                icons.GetChild(i_).Find("Skill_base/Text_Skill").gameObject.GetComponent<TMPro.TMP_Text>().text = DLeveledRandomSkill.GetName(skill);
            }
            for (; i_ < icons.childCount; ++i_)
            {
                icons.GetChild(i_).gameObject.SetActive(false);
            }

            OpenHeroFragmentAssetBundle(fragm.mData.m_Data);
            CIconUtility.ChangeItemListIconToHeroFragment(content.Find("Equipment_Icon/Icon_Item_224x224"), fragm.mData.m_Data, fragm.mIsNew);
            // The row index is stored on both buttons, and the handlers use it to index
            // mHeroFragments. This relies on rows and list sharing the same order.
            mButtonControl.AddButton("fragmentDetail", content.Find("Equipment_Icon/Icon_Item_224x224").gameObject, _OnDetail)
                .SetParamInt(index);
            fragm.mButton = mButtonControl.AddButton("equipHeroFragment", content.Find("Equipment_Icon/Btn_Equip").gameObject, _OnEquip);
            fragm.mButton.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            fragm.mButton.SetParamInt(index);
            fragm.mButton.SetSwitch(fragm.mIsSelected);
        }

        /// <summary>
        /// Re-derives every row's selected flag from the current source, turning the previously
        /// equipped row off and the matching one on. A null id clears them all.
        /// </summary>
        void _UpdateSwitch()
        {
            string current = mFixParty ? CFixedParty.m_Info.m_HeroFragmentID : CGameWork.m_PartyData[CGameWork.m_PartyNo].m_HeroFragment.m_PossessionID;
            foreach (var fragm in mHeroFragments)
            {
                fragm.mIsSelected = current != null && fragm.mData.m_PossessionID == current;
                if (fragm.mButton != null)
                {
                    fragm.mButton.SetSwitch(fragm.mIsSelected);
                }
            }
        }

        void _OnGuide(CButton btn)
        {
            CGuideWindow.Create(GuideID);
            CSound.PlaySE(CSnddef.SE_OPEN);
        }

        void _OnSkill(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_OPEN);
            mSkillDetail.Open(btn.GetParamObject() as ISkillUISupport);
        }

        void _OnEquip(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_OPEN);
            string nextFragm = mHeroFragments[btn.GetParamInt()].mData.m_PossessionID;
            // In fixed-party mode the change is local and the switches update at once. Otherwise
            // they wait for Update to see the request finish.
            if (mFixParty)
            {
                CFixedParty.m_Info.m_HeroFragmentID = nextFragm;
                _UpdateSwitch();
            }
            else
            {
                mSequence = Sequence.NetworkConnect;
                CNetworkRequest.ReqApiPartySetHeroFragment(CGameWork.m_PartyNo, nextFragm);
            }
        }

        void _OnDetail(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_OPEN);
            mFragmentDetail.Open(mHeroFragments[btn.GetParamInt()].mData.m_Data);
        }

        void _OnBack(CButton btn)
        {
            CHomeMode.DelSubMode(0);
            CSound.PlaySE(CSnddef.SE_CLOSE);
        }

        /// <summary>
        /// Only NetworkConnect has handling in Update; any other value just runs the button
        /// controller.
        /// </summary>
        enum Sequence
        {
            Tutorial,
            Idle,
            NetworkConnect,
        }
    }
}
