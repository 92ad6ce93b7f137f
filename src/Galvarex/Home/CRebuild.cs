/*
 * Shows the materials a non-heroine character needs for the next rebuild step, along with how many
 * the player owns and needs, and tracks whether every requirement is met. Init names and hides the
 * slot objects and then calls Init2. Init2 sets the coin cost, fills the slots through SetUI,
 * clears the preview values and fills m_RebuildParam. The selected character always comes from
 * CCharacterEnhancement's current index. SetUI reads the material table into m_RebuildMaterial,
 * and the tap handlers, long-press handlers and GetUseMaterial index that table by rebuild level
 * and slot number.
 */
namespace Galvarex.Home
{
	/// 再生
	public class CRebuild : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
	{
		/// キャンバス
		private UnityEngine.Transform m_Canvas;
		/// 必要素材
		private UnityEngine.Transform m_MaterialRootUI;
		private CAvailableQuestList m_QuestList;

		private int m_SelectIndex;
		/// 必要素材のデータ
		private Galvarex.MD.DCharacterRebuildMaterialData m_RebuildMaterial;
		/// 素材が足りているか
		private bool m_bEnough;
		/// <summary>
		/// Reflects the last SetUI pass that reached its end; a heroine or a missing material table
		/// returns early and leaves the previous value in place.
		/// </summary>
		public bool IsEnough() { return m_bEnough; }

		/// 装備中素材の管理用
		private System.Collections.Generic.List<Material> m_lstMaterial = new System.Collections.Generic.List<Material>();

		/// <summary>
		/// ボタンコントローラ
		/// </summary>
		private Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

		/// <summary>
		/// Filled by Init2 with the character ID, the current rebuild level and the current and
		/// next level limits (index 0 and 1).
		/// </summary>
		public CEnhancementResult.RebuildParam m_RebuildParam = new CEnhancementResult.RebuildParam();

		/// <summary>
		/// 初期設定
		/// </summary>
		public void Init(UnityEngine.Transform canvas, int index)
		{
			m_Canvas = canvas;
			// The controller is bound to the canvas RectTransform, and Update drives it every
			// frame so button taps and long presses reach the handlers.
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<UnityEngine.RectTransform>());

			// 素材枠のデフォルト非表示化
			UnityEngine.Transform l_Transform = transform.Find("Content_Need_Material/Object");
			for (int i = 0; i < l_Transform.childCount; i++)
			{
				UnityEngine.GameObject l_gameObjectUI = l_Transform.GetChild(i).gameObject;
				// The names material0, material1 and so on become button keys in SetUI, and the
				// handlers read the slot index back from the character after the eight-letter
				// "material" prefix.
				l_gameObjectUI.name = "material" + i.ToString();
				l_gameObjectUI.SetActive(false);
			}
			m_MaterialRootUI = l_Transform;

			// Init2 must run after m_MaterialRootUI is assigned, because SetUI walks its children.
			Init2();
		}

		/// <summary>
		/// 初期設定
		/// </summary>
		public void Init2()
		{
			CEnhancementCharacters.CParameter l_Param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());

			int l_RebuildLevel = l_Param.m_RebuildLevel;
			long l_Cost = 0;
			// The cost stays 0 for heroines and once the level passes the cost table, e.g. a
			// four-entry table at rebuild level 4 gives 0.
			if (!l_Param.m_bHeroine && l_RebuildLevel < l_Param.m_RarityData.m_lRebuildCost.Length)
			{
				l_Cost = l_Param.m_RarityData.m_lRebuildCost[l_RebuildLevel];
			}
			CCharacterEnhancement.m_Instance.SetCoinUI(l_Cost);

			SetUI();

			// Clears any after-enhancement preview, so the info panel shows zero experience and
			// five zero parameters while rebuilding.
			CEnhancementCharacters.ResetAfter();
			if (CEnhancementCharacterInfo.m_Instance != null)
			{
				CEnhancementCharacterInfo.m_Instance.SetExpUI(0);
				CEnhancementCharacterInfo.m_Instance.SetParamaterUI(new int[5]);
			}

			m_RebuildParam.m_strID = l_Param.m_strID;
			m_RebuildParam.m_RebuildLevel = l_RebuildLevel;
			m_RebuildParam.m_LimitLevel[0] = l_Param.GetLevelLimit();
			m_RebuildParam.m_LimitLevel[1] = l_Param.GetNextLevelLimit();
		}

		/// <summary>
		/// 初期設定
		/// </summary>
		public void Init3(int index)
		{
			// Recomputes the after parameters for the selected character with zero experience and
			// five zero stat gains, then refreshes the panel the same way Init does.
			CEnhancementCharacters.MakeAfterParam(CCharacterEnhancement.m_Instance.GetSelectIndex(), 0, new int[5]);
			Init2();
		}

		/// <summary>
		/// リセット.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Start.
		/// </summary>
		private void Start()
		{
			// Refreshes the slots, then reuses the quest list component on the shared quest list
			// UI. Only a newly added component is given the canvas that Init stored.
			SetUI();

			UnityEngine.GameObject l_gameObjectQuestListUI = CCharacterEnhancement.m_Instance.GetQuestListUI().gameObject;
			m_QuestList = l_gameObjectQuestListUI.GetComponent<CAvailableQuestList>();
			if (m_QuestList == null)
			{
				m_QuestList = l_gameObjectQuestListUI.AddComponent<CAvailableQuestList>();
				m_QuestList.Init(m_Canvas);
			}
		}

		/// <summary>
		/// 更新.
		/// </summary>
		private void Update()
		{
			m_BtnCtr.Update();
		}

		/// <summary>
		/// ボタンを押した時.
		/// </summary>
		private void _PushButton(Obdanor.Feature.CButton i_Btn)
		{
			if(i_Btn.m_Key.StartsWith("material")){
				// Taps on a material are ignored while the item detail window is open.
				if(CCharacterEnhancement.m_Instance.GetItemDetail().gameObject.activeSelf){
					return;
				}

				string i_sIndex = i_Btn.m_Key.Substring(8, 1);

				CEnhancementCharacters.CParameter l_Param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
				// The row is the character's current rebuild level and the column is the slot
				// parsed from the key, e.g. key material2 at level 1 reads m_Material[1, 2].
				Galvarex.MD.DCharacterRebuildMaterialData.CMaterial l_Material = m_RebuildMaterial.m_Material[l_Param.m_RebuildLevel, int.Parse(i_sIndex)];

				// Opens the list of quests for the tapped material's item ID.
				m_QuestList.Open(l_Material.m_sID);
				Galvarex.Game.CSound.PlaySE(10004);
			}
		}

		/// <summary>
		/// ボタンを押した時.
		/// </summary>
		private void _LongPushButton(Obdanor.Feature.CButton i_Btn)
		{
			// A long press opens the item detail for the same material cell a tap would use.
			// Unlike a tap, it does not check whether the detail window is already open.
			string i_sIndex = i_Btn.m_Key.Substring(8, 1);

			CEnhancementCharacters.CParameter l_Param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			Galvarex.MD.DItemSettingData l_Data = Galvarex.MD.DItemSetting.GetData(m_RebuildMaterial.m_Material[l_Param.m_RebuildLevel, int.Parse(i_sIndex)].m_sID);

			CCharacterEnhancement.m_Instance.GetItemDetail().Open(l_Data);
			Galvarex.Game.CSound.PlaySE(10004);
		}

		/// <summary>
		/// 必要素材の設定
		/// </summary>
		private void SetUI()
		{
			CEnhancementCharacters.CParameter l_Param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			if (l_Param.m_bHeroine)
				return;//ヒロインは出さない

			// Kept in the field so the button handlers can look up the material behind a slot.
			m_RebuildMaterial = Galvarex.MD.DCharacterRebuildMaterial.GetData(l_Param.m_Data.m_sRebuildMaterialID);
			int l_RebuildLevel = l_Param.m_RebuildLevel;

			if (m_RebuildMaterial == null) { return; }

			int l_EnoughCount = 0;	// 足りていない素材の数

			for (int i = 0; i < m_MaterialRootUI.childCount; i++)
			{
				UnityEngine.Transform l_Transform = m_MaterialRootUI.GetChild(i);
				// Every slot is hidden once the rebuild level reaches 4.
				l_Transform.gameObject.SetActive((l_RebuildLevel < 4) && (m_RebuildMaterial != null));

				if (l_Transform.gameObject.activeSelf)
				{
					// Slots past the table's column count are treated as empty and show the blank
					// frame.
					Galvarex.MD.DCharacterRebuildMaterialData.CMaterial l_Material = (i < m_RebuildMaterial.m_Material.GetLength(1)) ? m_RebuildMaterial.m_Material[l_RebuildLevel, i] : null;

					if (l_Material == null || l_Material.m_sID == "")
					{
						l_Transform.Find("Blank_Set").gameObject.SetActive(true);
						l_Transform.Find("Icon_Material_160x160_Var_Strengthen").gameObject.SetActive(false);
						l_Transform.Find("Count_Material").gameObject.SetActive(false);
					}
					else
					{
						l_Transform.Find("Blank_Set").gameObject.SetActive(false);
						CMaterials.CMaterial l_MetData = CMaterials.GetMaterial(l_Material.m_sID);

						// A material missing from the inventory counts as zero owned. For example,
						// needing 3 with 2 owned marks it short and adds one to the shortage
						// count.
						int l_HaveCount = (l_MetData == null) ? 0 : l_MetData.m_HaveCount;
						int l_NeedCount = l_Material.m_iNum;
						bool l_IsEnough = l_NeedCount <= l_HaveCount;
						if (!l_IsEnough)
						{
							l_EnoughCount++;
						}

						Galvarex.MD.DItemSettingData l_Data = Galvarex.MD.DItemSetting.GetData(l_Material.m_sID);
						UnityEngine.Transform l_TransformItem = l_Transform.Find("Icon_Material_160x160_Var_Strengthen");
						l_TransformItem.gameObject.SetActive(l_Data != null);
						if (l_TransformItem.gameObject.activeSelf)
						{
							// Each slot is registered only once, by its name, so repeated SetUI
							// calls do not add duplicate buttons.
							if (m_BtnCtr.GetButtonObj(l_Transform.name) == null)
							{
								m_BtnCtr.AddButton(l_Transform.name, l_TransformItem.gameObject, _PushButton, null, null, null, _LongPushButton);
							}

							UnityEngine.Transform l_TransformObject = l_TransformItem.Find("Object");

							// プレートの画像設定
							Galvarex.Game.CIconUtility.ERarityColor l_Color = Galvarex.Game.CIconUtility.GetRarityColor(l_Data.m_sRarityID, 0);
							l_TransformObject.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite =
									Galvarex.Game.CGameWork.GetSpriteAtlasParts(
										"CommonUI",
										Galvarex.Game.CIconUtility.GetIconBase(l_Color)
									);

							// アイコンの画像設定
							CheckOpenAssetBundle(l_Data.m_sIcon + ".arc");
							UnityEngine.Sprite l_Sprite = SelbeDex.CResource.LoadSpriteCreate(
										"Item/" + l_Data.m_sIcon + ".png",
										SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon,
										0.5f,
										0.5f
									);
							// If the load fails, the previous thumbnail sprite stays in place.
							if (l_Sprite != null)
							{
								l_TransformObject.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = l_Sprite;
							}
							// フレームの画像設定
							l_TransformObject.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite =
									Galvarex.Game.CGameWork.GetSpriteAtlasParts(
										"CommonUI",
										Galvarex.Game.CIconUtility.GetIconFrame(l_Color)
									);
							l_TransformObject.Find("Icon_New").gameObject.SetActive(false);

							l_TransformItem = l_Transform.Find("Count_Material");	// 足りているかどうかのヤツ
							l_TransformItem.gameObject.SetActive(true);

							string l_sNum = SelbeDex.CString.ChangeCommaNumber(l_HaveCount);	// 所持数

							// Only one of the two owned-count texts is shown, and the shortage
							// variant is used when the player owns less than needed.
							if (l_IsEnough)
							{
								l_TransformItem.Find("Num_Possess_Lack").gameObject.SetActive(false);
								UnityEngine.GameObject l_gameObjectUI = l_TransformItem.Find("Num_Possess").gameObject;
								l_gameObjectUI.SetActive(true);
								l_gameObjectUI.GetComponent<TMPro.TextMeshProUGUI>().text = l_sNum;
							}
							else
							{
								// 不足時の所持数表示
								UnityEngine.GameObject l_gameObjectUI = l_TransformItem.Find("Num_Possess_Lack").gameObject;
								l_gameObjectUI.SetActive(true);
								l_gameObjectUI.GetComponent<TMPro.TextMeshProUGUI>().text = l_sNum;
								l_TransformItem.Find("Num_Possess").gameObject.SetActive(false);
							}

							l_sNum = SelbeDex.CString.ChangeCommaNumber(l_NeedCount);	// 必要数
							l_TransformItem.Find("Num_Need").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = l_sNum;
						}
					}
				}
			}

			// True only when no visible material was short in this pass.
			m_bEnough = l_EnoughCount == 0;
		}

		/// <summary>
		/// 素材し使用したよ
		/// </summary>
		public void UseMaterial()
		{
			// Reruns SetUI so owned counts and the enough flag reflect the materials just
			// consumed.
			SetUI();
		}

		/// <summary>
		/// 使用した素材のリストを取得
		/// </summary>
		public System.Collections.Generic.List<string> GetUseMaterial()
		{
			CEnhancementCharacters.CParameter l_Param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			// Looks up the table by the character data's rebuild material ID, as SetUI does.
			m_RebuildMaterial = Galvarex.MD.DCharacterRebuildMaterial.GetData(l_Param.m_Data.m_sRebuildMaterialID);
			int l_RebuildLevel = l_Param.m_RebuildLevel;

			System.Collections.Generic.List<string> l_lstMaterial = new System.Collections.Generic.List<string>();
			// Levels past the table's rows give an empty list. Otherwise the list holds every
			// non-empty material ID in that row, in slot order.
			if (l_RebuildLevel < m_RebuildMaterial.m_Material.GetLength(0))
			{
				int l_Count = m_RebuildMaterial.m_Material.GetLength(1);
				for (int i = 0; i < l_Count; i++)
				{
					Galvarex.MD.DCharacterRebuildMaterialData.CMaterial l_Material = (i < l_Count) ? m_RebuildMaterial.m_Material[l_RebuildLevel, i] : null;

					if (l_Material != null && l_Material.m_sID != "")
					{
						l_lstMaterial.Add(l_Material.m_sID);
					}
				}
			}

			return l_lstMaterial;
		}

		private struct Material
		{
			public string m_strID;	// プレイヤーが持っているアイテムのデータ
			public Galvarex.MD.DItemSettingData m_Data;	// アイテム設定データ
		}
	}
}
