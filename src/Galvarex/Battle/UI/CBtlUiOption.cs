/**
 * @file CBtlUiOption.cs
*/

using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Unit;
using Obdanor.Feature;
using System.Linq;

namespace Galvarex.Battle.UI
{
    /**
    * 戦闘中オプション
    */
    public class CBtlUiOption : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Button controller built in Awake against the parent canvas; Update ticks it every frame,
        /// and its touch is switched off while the retire dialog is open.
        /// </summary>
        private CButtonCtr  m_BtnCtr = null;
        private GameObject m_UICanvasObj = null;	// UICanvasオブジェクト
        private GameObject m_TitleObj = null;		// タイトルオブジェクト
        private GameObject m_BackObj = null;		// 背景オブジェクト
        private GameObject m_ItemIconSrc = null;
        /// <summary>
        /// The open retire confirmation dialog. It is non-null only from the Retire click until the
        /// frame in which Update reads a selection from it.
        /// </summary>
        private CDialog m_Dialog = null;

        private void Awake()
        {
            // Awake runs before Start, so the controller is initialized with the canvas
            // RectTransform before Start adds any buttons to it.
            m_UICanvasObj = CGameObjCtr.SearchParentCanvas(gameObject, true);
            m_BtnCtr = new CButtonCtr();
            m_BtnCtr.Initialize(m_UICanvasObj.GetComponent<RectTransform>());
        }

        private IEnumerator Start()
        {
            // Both buttons send clicks to _OnClick, which dispatches on the key string given here.
            var retire = m_BtnCtr.AddButton("Retire", transform.Find("Object/CorrelationDiagram/Diagram/Btn/Retire").gameObject, _OnClick);
            // In a tutorial battle the Retire button is disabled. The zero-time animator update
            // and the button Update show the disabled look at once rather than on a later frame.
            if(CBattleTutorial.IsTutorialBattle(CGameWork.m_BattleData.m_BtlID))
            {
                retire.Interactable(false);
                retire.GetAnimatorComponent().Update(0.0f);
                retire.Update();
            }
            m_BtnCtr.AddButton("Setting", transform.Find("Object/CorrelationDiagram/Diagram/Btn/Setting").gameObject, _OnClick);

            //クリア条件表示
            transform.Find("Object/ClearCondition/Text_Condition_Info").GetComponent<TMPro.TextMeshProUGUI>().text
                = CBattle.m_Instance.m_WinCondition.m_Message;

            //報酬アイコンプレハブ読み込み
            ResourceAsync res = CResource.LoadAsync("Icon_Item_160x160.prefab", UtDefine.EAssetBundleType.UI_Common, "");
            // Waits a frame at a time until the asynchronous load reports done, because every
            // reward icon is cloned from this prefab.
            yield return new WaitWhile(()=>{ return !res.IsDone(); });

            //報酬情報取得
            Transform iconRoot = transform.Find("Object/Titlebar/ItemList/Scroll View/Viewport/Content");
            // The loaded prefab is instantiated under the scroll content and kept as the template
            // that CreateRewardUI clones.
            m_ItemIconSrc = res.LoadPrefab("Icon_Item_160x160", iconRoot);
            // Once the template exists, the loader's references are released and the local is
            // dropped.
            res.ClearReferences();
            res = null;
            // Icons are built in their own coroutine, one per frame, so Start ends without waiting
            // for them.
            StartCoroutine(CreateRewardUI());
        }

        private void Update()
        {
            m_BtnCtr.Update();

            // A selection of 0 leads to retirement and 1 returns to the option screen. Any other
            // value leaves the dialog pending, to be checked again next frame.
            if (m_Dialog != null)
            {
                if (m_Dialog.m_SelectBtn == 0)
                {
                    // Gathers the temporary front units and the front enemy units so their Spine
                    // display can be disabled before retiring.
                    List<AbstractUnit> units = new List<AbstractUnit>();
                    units.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
                    units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                    CBtlUiSpine.m_Instance.Disable(units);
                    CGameWork.RemoveContinueData(false);
                    StartCoroutine(Retire());
                    // Cleared in the same frame so the retire branch runs only once.
                    m_Dialog = null;
                }
                else if (m_Dialog.m_SelectBtn == 1)
                {
                    m_Dialog = null;
                    // Touch was disabled when the dialog opened; cancelling turns it back on.
                    m_BtnCtr.EnableTouch(true);
                }
            }
        }

        private void _OnClick(CButton i_Btn)
        {
            string key = i_Btn.m_Key;
            switch (key)
            {
                case "Retire":
                    // Builds an OK/Cancel dialog from two system messages. Update polls it each
                    // frame for the chosen button.
                    m_Dialog = new CDialog(CDialog.EType.OkCancel,
						DSystemMessage.GetMessage("M0008_03"),
						DSystemMessage.GetMessage("M0008_04"));
                    // The buttons stay untouchable until Update sees a selection.
                    m_BtnCtr.EnableTouch(false);
                    CSound.PlaySE(10002);

                    break;

                case "Setting":
                    // Opens the settings window without changing touch state. Any key other than
                    // these two does nothing.
                    CBtlOption.m_Instance.CreateSettingWindow();
                    CSound.PlaySE(10002);

                    break;
            }
        }

        /// <summary>
        /// Adds icons under the scroll content and yields a frame after each one. A treasure-chest
        /// reward becomes one box icon. A unit reward becomes one icon for each object whose lose
        /// flag is clear.
        /// </summary>
        private IEnumerator CreateRewardUI()
        {
            GameObject obj = null;
            Transform parent = transform.Find("Object/Titlebar/ItemList/Scroll View/Viewport/Content");

            //UI作成
            int icon_num = 0;
            // The template itself is hidden so that only clones show; each clone is activated
            // explicitly.
            m_ItemIconSrc.gameObject.SetActive(false);
            foreach (CBattleData.CReward reward in CBattle.m_Instance.m_Reward.GetList())
            {
                if (reward.m_DispType == DItemDefine.REWARD_DISP_TC)
                {
                    // Counts the objects that have the lose flag set. A box icon appears only when
                    // some object is unflagged: with 3 objects, 3 flagged gives no icon and 2
                    // flagged gives one.
                    int loss_flag_cnt = 0;
                    foreach (var treasureObj in reward.m_Objects??Enumerable.Empty<CBattleData.CObject>())
                    {
                        if (DItemReward.GetData(treasureObj.m_ID).m_bLoseFlag)
                        {
                            loss_flag_cnt++;
                        }
                    }
                    //これを入れないと宝箱が出てくるので入れています
                    if (reward.m_Objects != null && reward.m_Objects.Length != loss_flag_cnt)
                    {
                        obj = CGameObjCtr.Clone(m_ItemIconSrc, parent);
                        obj.SetActive(true);
                        obj.name = string.Format("RewardIcon{0:D2}", icon_num);
						Animator animator = obj.GetComponent<Animator>();
						// Samples the reset animation at time 0 and then disables the animator,
						// which freezes the box icon in that pose.
						animator.Play("com_icon_item_reset", 0, 0);
                        animator.Update(0);
                        animator.enabled = false;

                        //アイテムBOXのアイコン画像取得
                        Sprite sprite = null;
                        // An explicit wrap image is used first. Its archive, named after the image
                        // plus ".arc", is opened if it is not already open.
                        if (reward.m_WrapImage !="")
                        {
                            string filename = "Item/"+reward.m_WrapImage + ".png";
                            if (!CAssetBundleMgr.IsOpen(reward.m_WrapImage + ".arc"))
                            {
                                CAssetBundleMgr.Open(reward.m_WrapImage + ".arc");
                            }
                            sprite = CResource.LoadSprite(filename, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
                        }
                        
                        // Fallback for when no wrap image is set or its sprite did not load.
                        if ( sprite == null )
                        {
                            //報酬にReward_Objectから画像が指定されていないかつ
                            //Reward_Objectで複数選択式の宝箱の場合は宝箱名が正しくないので、
                            //全報酬を走査するようにした
                            string filename = "Item/drop_03.png";
                            // Keeps the chest image with the highest priority across all objects.
                            // Ties keep the earlier object, and if no priority is above 0 the
                            // default drop_03 image stays. For example, priorities 2, 5 and 5 pick
                            // the first object with 5.
                            int imagePriority = 0;

                            foreach (var treasureObj in reward.m_Objects??Enumerable.Empty<CBattleData.CObject>())
                            {
                                DItemRewardData reward_data = DItemReward.GetData(treasureObj.m_ID);
                                int itemTreasureChestPriority = 0;
                                string itemTreasureChestImage = reward_data.GetTreasureChestFilename(out itemTreasureChestPriority);

                                if (imagePriority < itemTreasureChestPriority)
                                {
                                    imagePriority = itemTreasureChestPriority;
                                    filename = itemTreasureChestImage;
                                }
                            }

                            // The archive name comes from the image name, e.g. "Item/drop_03.png"
                            // gives "drop_03.arc".
                            string arc_filenmae = Path.GetFileNameWithoutExtension(filename) + ".arc";
                            if (!CAssetBundleMgr.IsOpen(arc_filenmae))
                            {
                                CAssetBundleMgr.Open(arc_filenmae);
                            }
                            sprite = CResource.LoadSprite(filename, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
                        }
                        obj.transform.Find("Image/ItemBox/Img_Box").GetComponent<Image>().sprite = sprite;
                        // icon_num gives each icon a two-digit name: RewardIcon00, RewardIcon01,
                        // and so on.
                        icon_num++;
                        yield return null;
                    }
                }
                else if (reward.m_DispType == DItemDefine.REWARD_DISP_UNIT)
                {
                    foreach (var rewardObj in reward.m_Objects??Enumerable.Empty<CBattleData.CObject>())
                    {
                        var itemReward = DItemReward.GetData(rewardObj.m_ID);
                        if (!itemReward.m_bLoseFlag)
                        {
                            obj = null;
                            // Additions of 0 or less are passed to the icon helpers as -1.
                            var addition = rewardObj.m_Addition > 0 ? rewardObj.m_Addition : -1;
                            // Only these four reward types create an icon. Any other type, or
                            // missing master data, leaves obj null.
                            switch (itemReward.m_eRewardType)
                            {
                                case DItemRewardData.RewardType.Item:
                                    var itemSetting = DItemSetting.GetData(itemReward.m_sItemID);
                                    if (itemSetting != null)
                                    {
                                        obj = CGameObjCtr.Clone(m_ItemIconSrc.gameObject, parent);
                                        obj.SetActive(true);
                                        obj.name = string.Format("RewardIcon{0:D2}", icon_num);
                                        OpenItemIconAssetBundle(itemSetting);
                                        CIconUtility.ChangeRewardToItem160x160(obj.transform, itemSetting, addition, rewardObj.m_Number);
                                    }
                                    break;
                                case DItemRewardData.RewardType.Character:
                                    var charaData = DCharacter.GetData(itemReward.m_sCharaID);
                                    if (charaData != null)
                                    {
                                        // A character icon also needs a setting entry for the
                                        // first id in m_sCharaSetID.
                                        if (DCharacterSetting.GetData(charaData.m_sCharaSetID[0]) != null)
                                        {
                                            obj = CGameObjCtr.Clone(m_ItemIconSrc.gameObject, parent);
                                            obj.SetActive(true);
                                            obj.name = string.Format("RewardIcon{0:D2}", icon_num);
                                            OpenCharacterImageAssetBundle(charaData, 0);
                                            CIconUtility.ChangeRewardToChara160x160(obj.transform, charaData, 0, 0, false, false, addition, rewardObj.m_Number);
                                        }
                                    }
                                    break;
                                case DItemRewardData.RewardType.Fragment:
                                    var fragmentData = DFragment.GetData(itemReward.m_sFragmentID);
                                    if (fragmentData != null)
                                    {
                                        obj = CGameObjCtr.Clone(m_ItemIconSrc.gameObject, parent);
                                        obj.SetActive(true);
                                        obj.name = string.Format("RewardIcon{0:D2}", icon_num);
                                        OpenFragmentImageAssetBundle(fragmentData);
                                        CIconUtility.ChangeRewardToFragment160x160(obj.transform, fragmentData, false, false, false, addition, rewardObj.m_Number);
                                    }
                                    break;
                                case DItemRewardData.RewardType.IllusionStone:
                                    var illsStnData = DItemIllusionStone.GetData(itemReward.m_sIllsStnID);
                                    if (illsStnData != null)
                                    {
                                        obj = CGameObjCtr.Clone(m_ItemIconSrc.gameObject, parent);
                                        obj.SetActive(true);
                                        obj.name = string.Format("RewardIcon{0:D2}", icon_num);
                                        OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(itemReward.m_sIllsStnID));
                                        CIconUtility.ChangeRewardToStone160x160(obj.transform, illsStnData, addition, rewardObj.m_Number);
                                    }
                                    break;
                            }
                            // Unit reward icons are frozen at the end of the open animation
                            // (normalized time 1), while box icons are frozen in the reset pose.
                            if (obj != null)
                            {
                                var animator = obj.GetComponent<Animator>();
                                animator.Play("com_icon_item_open", 0, 1.0f);
                                animator.Update(0);
                                animator.enabled = false;
                            }
                            // The counter advances and a frame is yielded even when no icon was
                            // made, so the name numbers can skip.
                            icon_num++;
                            yield return null;
                        }
                    }
                }
            }
        }

        private IEnumerator TransitionHome()
        {
            // Waits while the clear or failed task scene exists. Retire adds the failed task just
            // before starting this coroutine, so the end-mode setup and BGM stop run only after
            // that task is gone.
            var loopStopper = new WaitWhile(() => { return CScene.IsExist("BtlClearTask") || CScene.IsExist("BtlFailedTask"); });
            yield return loopStopper;
            CBattle.BtlEndNextModeSetting(false, false);
            CSound.StopBGM(0);
        }

        private IEnumerator Retire()
        {
            // Waits for any request already in flight, sends the retire request, and then waits
            // again for its response.
            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
            CNetworkRequest.ReqApiQuestRetire();

            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
            // The failed task and the move home start only when the battle's retire flag is set
            // after the response; otherwise the coroutine just ends.
            if (CBattle.m_Instance.m_Retire)
            {
                CScene.AddTask("BtlFailedTask");
                // Runs on the battle instance, so the coroutine does not depend on this component,
                // whose task is deleted on the next line.
                CBattle.m_Instance.StartCoroutine(TransitionHome());
                CScene.Del("BtlOptionTask");
            }
        }
    }
}
