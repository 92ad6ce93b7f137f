/*
 * Drives the evolution material panel of the character enhancement screen. It works out the one
 * material, the need count and the coin cost that apply to the selected character, and shows them
 * in icon slots. Init must run first: it binds the tap controller to the canvas and renames the
 * slots under Content_Need_Material/Object to material0, material1 and so on. It then calls Init2,
 * which rebuilds the material list and redraws. Short taps open the quest list for the material,
 * long taps open its item detail, and UseMaterial deducts the consumed count locally before
 * redrawing.
 */
namespace Galvarex.Home
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using DG.Tweening;

	using Obdanor.Feature;

	using Galvarex.Game;
	using Galvarex.MD;

	///////////////////////////////////////////////////////////////////////////
	// クラス定義.
	public class CExRebuild : CAssetBundleCollectorMonoBehaviour
	{
		// 進化素材の種類
		enum EX_MATERIAL_TYPE
		{
			BRONZE,		// 銅
			SILVER,		// 銀
			GOLD,		// 金
			OTHER,
		}

		// 進化時に消費する進化素材情報
		struct ExMaterial
		{
			public string m_strID;
			/// <summary>
			/// Looked up from m_strID; SetUI and the tap callbacks read its icon, rarity and ID.
			/// </summary>
			public DItemSettingData m_Data;		// 進化素材マスターデータ
			public int m_HaveCount;				// 所持数
			public int m_NeedCount;				// 必要数
			public long m_Cost;					// 進化費用
		}

		// 別間の親
		private Transform m_Canvas = null;
		/// <summary>
		/// Set only by Init; SetUI and MaterialIconOff dereference it, so they need Init to have
		/// run.
		/// </summary>
		private Transform m_MaterialRootUI = null;
		private CAvailableQuestList m_QuestList = null;

		// 進化候補キャラのリストの選択中のインデックス
		private int m_SelectIndex = 0;

		private CButtonCtr m_BtnCtr = new CButtonCtr();

		// 使用する進化素材のリスト
		private List<ExMaterial> m_lstExMaterial = new List<ExMaterial>();
		// 進化に使用できる素材
		public CEnhancementResult.RebuildParam m_ExRebuildParam = new CEnhancementResult.RebuildParam();
		/// <summary>
		/// 0 when the character level is below the rarity's rebuild base level, otherwise 1; copied
		/// into each material entry.
		/// </summary>
		private int m_NeedCount;        // 必要アイテム要求数

		// 進化素材の種類ごとに使用できるレアリティの組み合わせ
		public static Dictionary<string, int[]> m_dicExMaterial = new Dictionary<string, int[]>()
		{
			{	// N
				"R_1001",
				new int[] { 1, 1, 1, 1 }
			},
			{	// R
				"R_2001",
				new int[] { 1, 1, 1, 1 }
			},
			{	// SR
				"R_3001",
				new int[] { 0, 1, 1, 1 }
			},
			{	// UR
				"R_4001",
				new int[] { 0, 0, 1, 1 }
			},
			{	// LR
				"R_5001",
				new int[] { 0, 0, 0, 1 }
			},
		};

		// 進化素材が足りているか？
		private bool m_bEnough = false;

		// 足りている？
		public bool IsEnough()
		{
			// Only SetUI sets this, so it reflects the latest redraw and is false whenever the
			// list is empty.
			return m_bEnough;
		}

		// 初期化
		public void Init(Transform canvas, int index)
		{
			m_Canvas = canvas;

			//タップアクション.
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

			//別間Objのクローン数
			Transform mobj = this.transform.Find("Content_Need_Material/Object");

			// The new names become button keys, which the tap callbacks parse back into list
			// indices.
			for (int ii = 0; ii < mobj.childCount; ii++)
			{		//子の数だけ処理
				var obj = mobj.GetChild(ii).gameObject;
				obj.name = "material" + ii.ToString();
				obj.SetActive(false);

			}

			m_MaterialRootUI = mobj;

			Init2();
		}

		public void Init2()
		{
			CEnhancementCharacters.CParameter prm = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());

			// キャラのレベル
			int iLv = prm.m_Level;
			// Example: with a base of 80, level 79 needs 0 and level 80 needs 1.
			m_NeedCount = (iLv < prm.m_CParam.m_RarityData.m_iRebuildExMaterialBase) ? 0 : 1;

			// 使用する進化素材の情報をリストに追加していく
			m_lstExMaterial.Clear();

			// レアリティの進化素材を必要個数表示
			if (prm.m_CParam.m_Lv == prm.m_CParam.m_LvMax)
			{
				DCharacterRarityData rarityData = prm.m_RarityData;     // マスター
				// Counts the levels past the base; a negative value means no material applies yet.
				int index = iLv - rarityData.m_iRebuildExMaterialBase;
				if (index >= 0)
				{
					for (int ii = 0; ii < rarityData.m_sRebuildExMaterialLevel.Length; ii++)
					{
						if (rarityData.m_sRebuildExMaterialLevel[ii].StartsWith("mat"))
						{
							// Example: level 83 and base 80 give index 3. If the first "mat" entry
							// is at ii 1, this gives 1 + 3/2 = 2 by integer division, so the third
							// entry is used. The cost comes from m_lRebuildExCost at the same
							// position.
							index = ii + index / 2;		// 1初期 プラス１ごとに二つ上がる
							if (rarityData.m_sRebuildExMaterialLevel.Length <= index)
							{	// 存在してないやつは×
								break;
							}
							ExMaterial exMat = new ExMaterial();
							exMat.m_strID = rarityData.m_sRebuildExMaterialLevel[index];
							exMat.m_Data = DItemSetting.GetData(exMat.m_strID);
							CMaterials.CMaterial mteRarity = CMaterials.GetMaterial(exMat.m_strID);
							exMat.m_HaveCount = mteRarity == null ? 0 : mteRarity.m_HaveCount;
							exMat.m_NeedCount = m_NeedCount;
							exMat.m_Cost = rarityData.m_lRebuildExCost[index];
							m_lstExMaterial.Add(exMat);
							// Only the first entry that starts with "mat" is used, so the list
							// never holds more than one material.
							break;
						}
					}
				}
			}
			SetUI();

			// キャラの表示を戻す
			CEnhancementCharacters.ResetAfter();

			if (CEnhancementCharacterInfo.m_Instance != null)
			{
				// Zeroes the EXP and the five parameter previews because a rebuild shows no stat
				// gain.
				CEnhancementCharacterInfo.m_Instance.SetExpUI(0);
				CEnhancementCharacterInfo.m_Instance.SetParamaterUI(new int[5]);
			}

			// 表示変更
			long lRebuildCost
				= (m_lstExMaterial.Count == 0) ? 0 : m_lstExMaterial[0].m_Cost;
			// The coin display shows 0 when no material applies.
			CCharacterEnhancement.m_Instance.SetCoinUI(lRebuildCost);

			// キャラ情報
			m_ExRebuildParam.m_strID = prm.m_strID;
			m_ExRebuildParam.m_RebuildLevel = prm.m_RebuildLevel;
			// Index 0 holds the current level cap and index 1 the cap after the rebuild.
			m_ExRebuildParam.m_LimitLevel[0] = prm.GetLevelLimit();
			m_ExRebuildParam.m_LimitLevel[1] = prm.GetNextLevelLimit();
		}

		//　引数無し 既存キャラ強化
		public void Init3(int index)
		{
			Init2();
			CEnhancementCharacterInfo.m_Instance.SetExpUI(0);
			CEnhancementCharacterInfo.m_Instance.SetParamaterUI(new int[5]);
		}

		// 銅素材アイコンを表示しない
		public void MaterialIconOff()
		{
			m_MaterialRootUI.GetChild(0).gameObject.SetActive(false);
		}

		// リセット
		public void Reset()
		{

		}

		// 初期処理
		private void Start()
		{
			SetUI();
			// クエストリストがなければ作成する
			GameObject go = CCharacterEnhancement.m_Instance.GetQuestListUI().gameObject;
			this.m_QuestList = go.GetComponent<CAvailableQuestList>();
			if (m_QuestList == null)
			{
				// Init runs only on a newly added list, so an existing component keeps its setup.
				this.m_QuestList = go.AddComponent<CAvailableQuestList>();
				m_QuestList.Init(m_Canvas);
			}
		}

		private void Update()
		{
			m_BtnCtr.Update();
		}

		// ボタンが押された時のコールバック
		private void _PushButton(Obdanor.Feature.CButton i_Btn)
		{
			if (i_Btn.m_Key.StartsWith("material"))
			{
				// アイテム詳細が表示中なら何もしない
				if (CCharacterEnhancement.m_Instance.GetItemDetail().gameObject.activeSelf)
				{
					return;
				}

				// "material" has eight characters, so this reads exactly one digit, and slots past
				// material9 can't be addressed.
				string key = i_Btn.m_Key.Substring(8, 1);		// materialの後ろの文字がキー
				int index = int.Parse(key);
				// The slot number is used directly as a list index, so it relies on the
				// slot-to-list order.
				ExMaterial exMat = m_lstExMaterial[index];
				m_QuestList.Open(exMat.m_Data.m_sID);
				CSound.PlaySE(10004, false);
			}
		}

		private void _LongPushButton(Obdanor.Feature.CButton i_Btn)
		{
			string key = i_Btn.m_Key.Substring(8, 1);		// materialの後ろの文字がキー
			int index = int.Parse(key);
			// Looks the item data up again by ID and opens the detail view. Unlike a short tap, it
			// does not check whether the detail is already open.
			DItemSettingData d_item = DItemSetting.GetData(m_lstExMaterial[index].m_Data.m_sID);

			CCharacterEnhancement.m_Instance.GetItemDetail().Open(d_item);
			CSound.PlaySE(10004, false);
		}

		// UIの表示更新
		private void SetUI()
		{
			CEnhancementCharacters.CParameter prm = Galvarex.Home.CEnhancementCharacters.GetParam(Galvarex.Home.CCharacterEnhancement.m_Instance.GetSelectIndex());

			if (m_lstExMaterial.Count == 0)
			{
				// Only the first slot is hidden here; the others stay as Init left them.
				m_MaterialRootUI.GetChild(0).gameObject.SetActive(false);
				m_bEnough = false;

				return;
			}

			ExMaterial mat = m_lstExMaterial[0];
			// Only the first entry decides this flag and the counts drawn below.
			m_bEnough = mat.m_NeedCount <= mat.m_HaveCount;

			// 素材のアイコンを表示
			foreach (Transform mtrObj in m_MaterialRootUI)
			{
				// Slots show only while the character is at its level cap.
				mtrObj.gameObject.SetActive(prm.m_CParam.m_Lv == prm.m_CParam.m_LvMax);
				if (mtrObj.gameObject.activeSelf == false)
				{
					// This return leaves the whole method, so the slots after this one are not
					// updated.
					return;
				}

				// アイコン
				Transform icon = mtrObj.Find("Icon_Material_160x160_Var_Strengthen");
				// Each slot is registered once by name, so repeated redraws don't add duplicate
				// handlers.
				if (m_BtnCtr.GetButtonObj(mtrObj.name) == null)
				{
					//タップアクション.
					m_BtnCtr.AddButton(
						mtrObj.name,
						icon.gameObject,
						_PushButton
						, null
						, null
						, null
						, _LongPushButton
					);
				}

				Transform objRoot = icon.Find("Object");

				// Every active slot is filled from the same first list entry.
				CIconUtility.ERarityColor rarity = CIconUtility.GetRarityColor(mat.m_Data.m_sRarityID, 0);
				// レアリティ色
				objRoot.Find("Base").gameObject.GetComponent<Image>().sprite
					= CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconBase(rarity));

				// アイテム画像
				CheckOpenAssetBundle(mat.m_Data.m_sIcon + ".arc");
				Sprite img = SelbeDex.CResource.LoadSpriteCreate("Item/" + mat.m_Data.m_sIcon + ".png"
					, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
				// If the load fails, the thumbnail keeps its previous sprite.
				if (img != null) objRoot.Find("Icon_Thumbnail").gameObject.GetComponent<Image>().sprite = img;

				// レアリティ枠
				objRoot.Find("Frame").gameObject.GetComponent<Image>().sprite
					= CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconFrame(rarity));

				// 新規アイコン非表示
				objRoot.Find("Icon_New").gameObject.SetActive(false);

				// 所持数
				Transform count = mtrObj.Find("Count_Material");
				string haveCount = SelbeDex.CString.ChangeCommaNumber(mat.m_HaveCount);
				// The lack variant replaces the normal count text when the player holds fewer than
				// needed.
				if (m_bEnough)
				{
					count.Find("Num_Possess_Lack").gameObject.SetActive(false);
					GameObject goCountHave = count.Find("Num_Possess").gameObject;
					goCountHave.SetActive(true);
					goCountHave.GetComponent<TextMeshProUGUI>().text = haveCount;

				}
				else
				{
					GameObject goCountHave = count.Find("Num_Possess_Lack").gameObject;
					goCountHave.SetActive(true);
					goCountHave.GetComponent<TextMeshProUGUI>().text = haveCount;

					count.Find("Num_Possess").gameObject.SetActive(false);
				}

				// 必要数
				haveCount = SelbeDex.CString.ChangeCommaNumber(mat.m_NeedCount);
				count.Find("Num_Need").gameObject.GetComponent<TextMeshProUGUI>().text = haveCount;
			}
		}

		// 素材使用
		public void UseMaterial()
		{
			// 素材の使用数更新
			ExMaterial nextMat = m_lstExMaterial[0];
			// ExMaterial is a struct and the indexer returns a copy, so the changed copy is
			// written back on the next line. An empty list throws here.
			nextMat.m_HaveCount -= nextMat.m_NeedCount;
			m_lstExMaterial[0] = nextMat;

			SetUI();
		}

		// 使用した素材のID
		public string GetUseMaterial()
		{
			// Throws on an empty list, so callers should check IsEnough or the list first.
			return m_lstExMaterial[0].m_strID;
		}
	}
}
