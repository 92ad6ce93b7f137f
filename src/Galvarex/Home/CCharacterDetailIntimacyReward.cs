/*
 * Shows a character's intimacy reward window. Init binds the button controller to the canvas,
 * stores the parameter and builds the whole list once through SetUI. Open shows the window and
 * registers the OK button and Android back key on the controller Init prepared, and either one
 * hides the window again. SetUI walks the rows already present under the scroll content and
 * matches each row with the reward-group ID at the same index. It unlocks rows by intimacy, fills
 * reused or cloned icon nodes for item, character, fragment and stone rewards, and collects stat
 * bonuses into one single panel and up to two double panels.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

using Galvarex.MD;
using Galvarex.Game;
using Obdanor.Feature;

namespace Galvarex.Home
{
	/// <summary>
	/// キャラクター詳細ページ：親愛度報酬
	/// </summary>
	public class CCharacterDetailIntimacyReward : CAssetBundleCollectorMonoBehaviour
	{
		// Constant.
		//==========================================================================
		  const string m_strOkBtn = "Btn_Ok";
        //==========================================================================

        private CButtonCtr m_BtnCtr = new CButtonCtr();

        /// <summary>
        /// 初期化処理.
        /// </summary>
        public void Init(Transform canvas, CCharacters.CParameter param)
		{
			// Open later registers its buttons on this controller, so it relies on this binding.
			m_BtnCtr.Initialize(canvas.GetComponent<RectTransform>());

            m_Param = param;

			// The UI is built only here, not in Open, so a changed parameter needs another Init
			// call before its rewards appear.
			SetUI(param);
		}

		/// <summary>
		/// 開く.
		/// </summary>
		public void Open()
		{
			gameObject.SetActive(true);

			// The null check limits registration to the first Open; later opens reuse the same
			// button and back-key handler.
			if(m_BtnCtr.GetButton(m_strOkBtn) == null)
			{
				// The OK button and the Android back key both go to _PushButton, and the back key
				// passes null.
				m_BtnCtr.AddButton(m_strOkBtn, transform.Find("window/"+(m_strOkBtn)).gameObject, _PushButton).
								   SetAndroidBackKey(()=> _PushButton(null));
			}
		}

		void Start()
		{
			
		}

        void Update()
        {
        }

		/// <summary>
		/// Closes the window without reading the button argument, so the back-key path can pass
		/// null.
		/// </summary>
		void _PushButton(CButton i_Btn)
		{
			CSound.PlaySE(CSnddef.SE_CANCEL);
            // This only deactivates the window and keeps the built rows, so the next Open shows
            // them without rebuilding.
            gameObject.SetActive(false);
        }

		CCharacters.CParameter m_Param;

		/// <summary>
		/// UIをセットする
		/// </summary>
		void SetUI(CCharacters.CParameter param)
		{
            // set.
            Transform reward = transform.Find("window/Scroll View/Viewport/Content");

            // A nonzero m_Heroine selects the heroine data's reward-group IDs, and zero selects
            // the regular character data.
            string[] arr_ir_name = param.m_Heroine != 0 ? param.m_HeroineData.m_sIntReward : param.m_Data.m_sIntReward;

            // There is one pass per prefab row, and the child index is also the index into the
            // reward-group ID array.
            for (int i = 0; i < reward.childCount; i++)
            {
                Transform node = reward.GetChild(i);

                DItemRewardGroupData ir_name = DItemRewardGroup.GetData(arr_ir_name[i]);

                // A row whose ID finds no reward group is hidden, so the prefab can hold more rows
                // than a character has rewards.
                node.gameObject.SetActive(ir_name != null);
                if(node.gameObject.activeSelf == true)
				{
                    // Rows unlock by 1-based position. With m_Intimacy 3, rows 0, 1 and 2 are open
                    // and row 3 onward show the off icon.
                    bool is_open = i + 1 <= param.m_Intimacy;

                    node.Find("List_Object/Title/Icon_Achievement_off").gameObject.SetActive(!is_open);
                    node.Find("List_Object/Title/Icon_Achievement_on").gameObject.SetActive(is_open);
                    
                    // add.
                    List<Galvarex.MD.DItemCharaAddParamData> ls_param_add = new List<Galvarex.MD.DItemCharaAddParamData>();

                    Transform reward_list = node.Find("List_Object/Reward_Item");

                    // clone
                    int temp_reward_list_node_count = reward_list.childCount;
                    // The node count above is taken once. With 2 prefab nodes and 3 icon rewards,
                    // nodes 0 and 1 are reused and a third is cloned from child 0.
                    int temp_reward_list_node_index = 0;
                    {
                        // Rewards are read in table order, and an ID that DItemReward cannot
                        // resolve is skipped without using a node.
                        for (int reward_index = 0; reward_index < ir_name.m_Reward.Length; reward_index++)
					    {
                           
                            // get.
                            Galvarex.MD.DItemRewardData ir = Galvarex.MD.DItemReward.GetData(ir_name.m_Reward[reward_index].m_sID);

                            if (ir != null)
                            {
                                // A node is picked for every reward except a stat bonus past the
                                // existing nodes, and only icon rewards advance the index. A stat
                                // bonus therefore leaves its node free for the next icon reward.
                                Transform reward_list_node = temp_reward_list_node_index < temp_reward_list_node_count ?
                                    reward_list.GetChild(temp_reward_list_node_index) :
                                    (ir.m_sItemID == "" && ir.m_sParmBonus != "") ? null :
                                    Object.Instantiate(reward_list.GetChild(0).gameObject, reward_list).transform;

                                // アイテム
                                if (ir.m_sItemID != "")
                                {
                                    Galvarex.MD.DItemSettingData its = Galvarex.MD.DItemSetting.GetData(ir.m_sItemID);

                                    // The icon's bundle is requested through the collector base
                                    // class before the icon is applied.
                                    CheckOpenAssetBundle(its.m_sIcon + ".arc");

                                    Transform icon = reward_list_node.Find("Icon_Item_160x160");
                                    // Each icon kind disables the Animator and hides the Get
                                    // marker, so a reused or cloned node shows a plain icon.
                                    icon.gameObject.GetComponent<Animator>().enabled = false;
                                    CIconUtility.ChangeRewardToItem160x160(icon, its, -1, -1);
                                    icon.Find("Get").gameObject.SetActive(false);

                                    reward_list_node.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = its.m_sName;

                                    // The index moves only after an icon node is filled, so the
                                    // next icon reward takes the following node.
                                    temp_reward_list_node_index++;
                                }
                                //----------------------------------------------------------------------
                                // キャラステータスアップ
                                else if (ir.m_sParmBonus != "")
                                {
                                    Galvarex.MD.DItemCharaAddParamData icap = Galvarex.MD.DItemCharaAddParam.GetData(ir.m_sParmBonus);

                                    // A locked row stores null instead of the bonus, and the
                                    // panels show null as "？". The entry is still added, so locked
                                    // and unlocked rows use the same layout.
                                    if (is_open == false)
                                        icap = null;

                                    // Each stat bonus adds one entry in table order, and its
                                    // position decides which bonus panel slot shows it.
                                    ls_param_add.Add(icap);
                                }
                                //----------------------------------------------------------------------
                                // キャラクター
                                else if (ir.m_sCharaID != "")
                                {
                                    Galvarex.MD.DCharacterData cd = Galvarex.MD.DCharacter.GetData(ir.m_sCharaID);

                                    // set.
                                    Transform icon = reward_list_node.Find("Icon_Item_160x160");
                                    icon.gameObject.GetComponent<Animator>().enabled = false;
                                    CIconUtility.ChangeRewardToChara160x160(icon, cd, 0, 0, false, false, -1, -1);
                                    icon.Find("Get").gameObject.SetActive(false);

                                    // The name shown for a character reward comes from the
                                    // character's first setting ID.
                                    Galvarex.MD.DCharacterSettingData css = Galvarex.MD.DCharacterSetting.GetData(cd.m_sCharaSetID[0]);
                                    reward_list_node.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = css.m_sName;

                                    temp_reward_list_node_index++;
                                }
                                //----------------------------------------------------------------------
                                // フラグメント
                                else if (ir.m_sFragmentID != "")
                                {
                                    Galvarex.MD.DFragmentData frag_d = Galvarex.MD.DFragment.GetData(ir.m_sFragmentID);
                                    // Fragment images are opened by their own helper rather than
                                    // by CheckOpenAssetBundle.
                                    OpenFragmentImageAssetBundle(frag_d);

                                    // set.
                                    Transform icon = reward_list_node.Find("Icon_Item_160x160");
                                    icon.gameObject.GetComponent<Animator>().enabled = false;
                                    icon.Find("Get").gameObject.SetActive(false);
                                    CIconUtility.ChangeRewardToFragment160x160(icon, frag_d, false, false, false, -1, -1);

                                    reward_list_node.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = frag_d.m_sName;

                                    temp_reward_list_node_index++;
                                }
                                //----------------------------------------------------------------------
                                // イリュージョンストーン
                                else if (ir.m_sIllsStnID != "")
                                {
                                    Galvarex.MD.DItemIllusionStoneData itct_name = Galvarex.MD.DItemIllusionStone.GetData(ir.m_sIllsStnID);

                                    // The stone's icon bundle is requested before the icon is set,
                                    // as in the item branch.
                                    CheckOpenAssetBundle(itct_name.m_sIconImg + ".arc");

                                    // set.
                                    Transform icon = reward_list_node.Find("Icon_Item_160x160");
                                    icon.gameObject.GetComponent<Animator>().enabled = false;
                                    CIconUtility.ChangeRewardToStone160x160(icon, itct_name, -1, -1);
                                    icon.Find("Get").gameObject.SetActive(false);

                                    reward_list_node.Find("Text_Item_Name").gameObject.GetComponent<TextMeshProUGUI>().text = itct_name.m_sName;

                                    temp_reward_list_node_index++;
                                }
                                //----------------------------------------------------------------------
                            }

                        }
                    }

                    Transform reward_param = node.Find("List_Object/Closeness_Bonus_List");

					// The bonus list is hidden when the row collected no stat bonuses.
					reward_param.gameObject.SetActive(0 < ls_param_add.Count);
                    if(reward_param.gameObject.activeSelf == true)
					{
                        Transform reward_param_single = reward_param.Find("Content_Reward_Bonus_Single (1)");
                        // The single panel appears only for an odd count and always takes entry 0,
                        // while the double panels take the remaining entries in pairs.
                        reward_param_single.gameObject.SetActive(ls_param_add.Count % 2 == 1);
                        if(reward_param_single.gameObject.activeSelf == true)
						{
                            SetParamSingle(reward_param_single, ls_param_add[0]);
                        }

                        Transform reward_param_double0 = reward_param.Find("Content_Reward_Bonus_Double (1)");
                        Transform reward_param_double1 = reward_param.Find("Content_Reward_Bonus_Double (2)");

                        // With count 3, entry 0 goes to the single panel, entries 1 and 2 go to
                        // double (1), and double (2) is hidden. With count 5, both double panels
                        // are filled.
                        if(ls_param_add.Count == 1)
						{
                            reward_param_double0.gameObject.SetActive(false);
                            reward_param_double1.gameObject.SetActive(false);
						}
                        else if (ls_param_add.Count == 3)
                        {
                            SetParamDouble(reward_param_double0, ls_param_add[1], ls_param_add[2]);
                            reward_param_double1.gameObject.SetActive(false);
                        }
                        else if (ls_param_add.Count == 5)
						{
                            SetParamDouble(reward_param_double0, ls_param_add[1], ls_param_add[2]);
                            SetParamDouble(reward_param_double1, ls_param_add[3], ls_param_add[4]);
						}
                    }
				}
			}
		}

        //----------------------------------------------------------------------

        void SetParamSingle(Transform single_t, DItemCharaAddParamData data)
        {
            // ？
            if(data == null)
			{
                // Null data means a locked bonus, so the passive icon is hidden and both name and
                // number show "？".
                single_t.Find("Text_Bonus_Name/Icon_Passive").gameObject.SetActive(false);
                single_t.Find("Text_Bonus_Name").gameObject.GetComponent<TextMeshProUGUI>().text = "？";
                single_t.Find("Text_Bonus_Num").gameObject.GetComponent<TextMeshProUGUI>().text = "？";

                return;
			}

            // A bonus is a base stat when its selector starts with one of these prefixes. For
            // example, one starting "phy_atk" hides the passive icon, while any other selector
            // shows it.
            bool is_param_check = false;
            string[] arr_param_check = { "hp", "phy_atk", "phy_def", "spe_atk", "spe_def" };
            for (int i = 0; i < arr_param_check.Length; i++)
			{
                is_param_check |= data.m_sApplyParamSlect.StartsWith(arr_param_check[i]);
			}

            single_t.Find("Text_Bonus_Name/Icon_Passive").gameObject.SetActive(!is_param_check);

            single_t.Find("Text_Bonus_Name").gameObject.GetComponent<TextMeshProUGUI>().text = data.m_sInfo;
            // The quantity gets a leading plus, so 50 is shown as "+50".
            single_t.Find("Text_Bonus_Num").gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("+{0}", data.m_iQty);
        }

        /// <summary>
        /// Fills a two-slot panel: child 0 gets data0 and child 1 gets data1, and a null slot shows
        /// "？" for both name and number. Unlike the single panel, there is no passive icon.
        /// </summary>
        void SetParamDouble(Transform double_t, DItemCharaAddParamData data0, DItemCharaAddParamData data1)
        {
            // The panel is activated here because SetUI only ever hides the double panels itself.
            double_t.gameObject.SetActive(true);

            List<Galvarex.MD.DItemCharaAddParamData> ls_data = new List<Galvarex.MD.DItemCharaAddParamData>();
                ls_data.Add(data0);
                ls_data.Add(data1);

            for (int i = 0; i < ls_data.Count; i++)
            {
                var data = ls_data[i];
                Transform node = double_t.GetChild(i);

                node.Find("Bonus_Name").gameObject.GetComponent<TextMeshProUGUI>().text = data == null ? "？" : data.m_sInfo;
                node.Find("Bonus_Num").gameObject.GetComponent<TextMeshProUGUI>().text = data == null ? "？" : string.Format("+{0}", data.m_iQty);
            }
        }
    }
}
