/*
 * Builds and plays the timeline presentation shown after an enhancement. One of the Init methods
 * picks a prefab by how many materials were used, finds it under the safe area or loads it, and
 * hides it. It then fills in the character or fragment art and up to nine material icons. Open
 * must follow an Init because it reads m_UI: it hides the home menu buttons, takes the
 * PlayableDirector, resets the timers and shows the prefab. Update decides when playback is over,
 * the caller polls IsEnd, and DispOff hides the result; m_bSkipNg, m_TextTouch and the tracked
 * result objects gate when a touch may end it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Playables;


using Galvarex.Game;

// エンハンスの演出表示
namespace Galvarex.Home
{
	public class CEnhancementProduction : MonoBehaviour
	{
		// 制御
		private CAssetBundleCollectorMonoBehaviour m_AssetBundleManager = null;

		// 表示系
		private Transform m_UI = null;						// 本体
		/// <summary>
		/// Created in Start; until then Update ignores touches through its null check.
		/// </summary>
		private SelbeDex.CInput m_Input = null;			// タッチチェック

		// 演出
		private PlayableDirector m_PD = null;
		/// <summary>
		/// Application time at which the timeline was first seen not playing; 0 means no time has
		/// been recorded yet, and Open resets it.
		/// </summary>
		private float m_WaitStartTime = 0.0f;

		// 合成進化演出
		private GameObject m_ResultSpIllust = null;
		/// <summary>
		/// Set only by the final-step branch of InitRebuild, together with m_ResultSpIllust; Update
		/// dereferences it whenever m_ResultSpIllust is non-null.
		/// </summary>
		private GameObject m_RebuildComplete = null;
		private GameObject m_VoiceIcon = null;

		// 最適化
		private uint m_Time = 0;							// 開始時間
		/// <summary>
		/// Assigned only by the picture-change branch of InitRebuild, which is also the only place
		/// that sets m_bSkipNg to true, so Update reads it only after it has been set.
		/// </summary>
		private GameObject m_TextTouch = null;				// タッチテキスト
		private bool m_bSkipNg = false;						// スキップ禁止
		/// <summary>
		/// Raised by Update on a touch or after the timeline stops, and cleared only by Open.
		/// </summary>
		private bool m_bEnd = false;						// 終了

		public bool IsEnd()
		{
			return m_bEnd;
		}

		/// <summary>
		/// Does nothing if the prefab is already hidden. Otherwise it hides the prefab and drops
		/// the tracked result objects so that Update no longer waits on them. m_bEnd keeps its
		/// value until the next Open.
		/// </summary>
		public void DispOff()
		{
			// 表示を切る
			if(m_UI.gameObject.activeSelf == true)
			{
				m_UI.gameObject.SetActive(false);

				m_ResultSpIllust = null;
				m_RebuildComplete = null;
			}
		}

		public void InitCharacter(Transform safe_area, CEnhancementCharacters.CParameter param, string[] ids)
		{
			//-------------------------------------------
			// ファイル名

			// ストーリーに依存する初期化
			string[] file_name =
			{
				"enhancement_character_01",
				"enhancement_character_02",
				"enhancement_character_03",
			};
			// One, two or three and more materials choose _01, _02 or _03; for example, 5 ids take
			// file_name[2]. An empty ids gives index -1 and the access throws.
			string name = (3 <= ids.Length) ? file_name[2] : file_name[ids.Length - 1];

			//-------------------------------------------
			// プレファブ作成

			// ロード
			m_UI = safe_area.Find(name);
			// The prefab is reused if an earlier run left it under the safe area, so its slots may
			// still hold icons from that run.
			if(m_UI == null)
			{
				m_UI = SelbeDex.CResource.LoadPrefab(name + ".prefab", name, safe_area, SelbeDex.UtDefine.EAssetBundleType.UI_Enhancement).transform;
			}
			// 表示を切る
			m_UI.gameObject.SetActive(false);

			//-------------------------------------------
			Transform root = m_UI.Find("TimeLine_Root/Objects");

			// 通常
			int[] local_index = new int[10];
			int[] global_index = new int[10];
			CGameWork.FillSettingIndex(param.m_CParam, ref local_index, ref global_index);
			// The thumbnail setting is an index into global_index, and the value found there is
			// the illustration number passed to GetCharaIllustFileName.
			int idx = global_index[param.m_CParam.m_CharacterThumbnail];

			// 立ち絵
			Sprite sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, param.m_strID, idx, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
			// The image and its effect child show the same sprite and share the pivot from
			// BustupPositioning.
			UICommonImage main = root.Find("Main_Image/img_chara").gameObject.GetComponent<UICommonImage>();
			UICommonImage local = root.Find("Main_Image/img_chara/eff_chara").gameObject.GetComponent<UICommonImage>();
			main.sprite = sp;
			local.sprite = sp;
			Vector2 offset = BustupPositioning.GetOffset(param.m_CParam);
			(main.transform as RectTransform).pivot = offset;
			(local.transform as RectTransform).pivot = offset;

			// 素材（初期はすべて無効）
			foreach(Transform line in root.Find("1st_Line"))
			{
				// Every thumb is hidden first so that slots left over from a reused prefab do not
				// stay visible.
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("2nd_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("3rd_Line"))
			{
				line.gameObject.SetActive(false);
			}

			// ゴールに素材をいれる
			string[] root_str =
			{
				"1st_Line/Thumb_01",
				"2nd_Line/Thumb_02",
				"3rd_Line/Thumb_03",
				"1st_Line/Thumb_04",
				"2nd_Line/Thumb_05",
				"3rd_Line/Thumb_06",
				"1st_Line/Thumb_07",
				"2nd_Line/Thumb_08",
				"3rd_Line/Thumb_09",
			};
			// The paths cycle through the 1st, 2nd and 3rd lines, so material i goes to line i mod
			// 3. With 4 ids, Thumb_01 to Thumb_04 show: two on the first line and one on each of
			// the others. Ids past the ninth are never shown.
			for(int i = 0; i < root_str.Length; ++i)
			{
				Transform trans = root.Find(root_str[i]);
				// In a prefab with fewer thumbs, the loop stops at the first missing path.
				if(trans == null){ break; }
				GameObject obj = trans.gameObject;
				obj.SetActive(i < ids.Length);

				// 描画する
				if(obj.activeSelf == true)
				{
					string search_icon = root_str[i] + "/Circle_anim/Rotate_anim/Move_anim/Icon";
					Transform slot = root.Find(search_icon);
					// The icon prefab is created only once per slot; on a reused prefab the
					// existing child is refilled instead of a second one being added.
					if(slot.childCount == 0)
					{
						SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", slot, SelbeDex.UtDefine.EAssetBundleType.UI_Common);
					}
					SetItemIcon(slot.GetChild(0).Find("Object"), ids[i]);
				}
			}
			// スキップ可能にする
			m_bSkipNg = false;
		}

		// 進化演出の初期化
		public void InitRebuild(CAssetBundleCollectorMonoBehaviour collector, Transform safe_area, CEnhancementCharacters.CParameter param, List<string> lst_id)
		{
			// ひとつ先の絵
			int next = param.m_RebuildLevel + 1;

			// 演出を切り替えるタイミングであるか=立ち絵が変わる
			int[] local_index = new int[10];
			int[] global_index = new int[10];
			CGameWork.FillSettingIndex(param.m_CParam, ref local_index, ref global_index);
			int base_level = 0;
			// base_level becomes the position just before the first global_index entry that
			// exceeds the current rebuild level. It stays 0 if the skin base index is met first or
			// no entry is larger. For example, with entries 0, 3, 6 and level 2, the entry 3 at
			// position 1 gives base_level 0.
			for(int i = 0; i < global_index.Length; ++i)
			{
				if(param.m_CParam.m_SkinBaseIndex == global_index[i]){ break; }
				if(param.m_RebuildLevel < global_index[i])
				{
					base_level = i - 1;
					break;
				}
			}
			int next_level = 0;
			// The same search runs for the next level: with those entries and next 3, the entry 6
			// at position 2 gives next_level 1, so the picture changes.
			for(int i = 0; i < global_index.Length; ++i)
			{
				if(param.m_CParam.m_SkinBaseIndex == global_index[i]){ break; }
				if(next < global_index[i])
				{
					next_level = i - 1;
					break;
				}
			}

			// 単に立ち絵が変わるだけの場合は、専用の演出とする
			if((next < param.m_CParam.m_RebuildMax) && (base_level < next_level))
			{
				// 立ち絵切り替え演出-----------------------
				//-------------------------------------------
				// ファイル名

				// ストーリーに依存する初期化
				string[] file_name =
				{
					"rebuild_change_sequence_01",
					"rebuild_change_sequence_02",
					"rebuild_change_sequence_03",
				};
				// This branch runs only when the next step is below the maximum and falls in a
				// later band than the current one. As in InitCharacter, lst_id needs at least one
				// entry.
				string name = (3 <= lst_id.Count) ? file_name[2] : file_name[lst_id.Count - 1];

				//-------------------------------------------
				// プレファブ作成

				// ロード
				m_UI = safe_area.Find(name);
				if(m_UI == null)
				{
					m_UI = SelbeDex.CResource.LoadPrefab(name + ".prefab", name, safe_area, SelbeDex.UtDefine.EAssetBundleType.UI_Enhancement).transform;
				}
				// 非表示
				m_UI.gameObject.SetActive(false);

				//-------------------------------------------
				// 画像を開く
				m_AssetBundleManager = collector;
				// The bundle for the next step's image is opened before that sprite is loaded
				// below.
				m_AssetBundleManager.OpenCharacterImageAssetBundle(param.m_Data, next);

				//-------------------------------------------
				// 立ち絵更新
				Transform root = m_UI.Find("TimeLine_Root/Objects");

				// 古い立ち絵
				Sprite base_sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, param.m_strID, param.m_RebuildLevel, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
				UICommonImage base_ill = root.Find("Main_Image/img_chara").gameObject.GetComponent<UICommonImage>();
				base_ill.sprite = base_sp;
				Vector2 base_offset = BustupPositioning.GetOffset(param.m_CParam);
				(base_ill.transform as RectTransform).pivot = base_offset;

				// 新しい立ち絵
				Sprite next_sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, param.m_strID, next, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
				// The old picture goes in img_chara and the new one in img_chara_step2. Both get
				// the same pivot because it comes from the character settings alone.
				UICommonImage next_ill = root.Find("Main_Image/img_chara_step2").gameObject.GetComponent<UICommonImage>();
				next_ill.sprite = next_sp;
				Vector2 next_offset = BustupPositioning.GetOffset(param.m_CParam);
				(next_ill.transform as RectTransform).pivot = next_offset;

				// Text_Touch starts hidden, and Update allows a skip only once the timeline shows
				// it.
				m_TextTouch = root.Find("Text_Touch").gameObject;
				m_TextTouch.SetActive(false);
				// スキップ不可能にする
				m_bSkipNg = true;
			}
			else
			{
				//-------------------------------------------
				// ファイル名

				// ストーリーに依存する初期化
				string[] file_name =
				{
					"rebuild_sequence_01",
					"rebuild_sequence_02",
					"rebuild_sequence_03",
				};
				// This is the normal path, and the final step when next reaches the maximum; the
				// final step opens the current level's bundle and switches to the _top variant.
				string name = (3 <= lst_id.Count) ? file_name[2] : file_name[lst_id.Count - 1];

				// 進化最終演出
				if(param.m_CParam.m_RebuildMax <= next)
				{
					// 画像を開く
					m_AssetBundleManager = collector;
					m_AssetBundleManager.OpenCharacterImageAssetBundle(param.m_Data, param.m_RebuildLevel);

					name += "_top";
				}

				//-------------------------------------------
				// プレファブ作成

				// ロード
				m_UI = safe_area.Find(name);
				if(m_UI == null)
				{
					m_UI = SelbeDex.CResource.LoadPrefab(name + ".prefab", name, safe_area, SelbeDex.UtDefine.EAssetBundleType.UI_Enhancement).transform;
				}
				// 表示を切る
				m_UI.gameObject.SetActive(false);

				//-------------------------------------------
				Transform root = m_UI.Find("TimeLine_Root/Objects");

				// 立ち絵更新
				Sprite bg_sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, param.m_strID, param.m_RebuildLevel, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
				UICommonImage main = root.Find("Main_Image/img_chara").gameObject.GetComponent<UICommonImage>();
				UICommonImage local = root.Find("Main_Image/img_chara/eff_chara").gameObject.GetComponent<UICommonImage>();
				main.sprite = bg_sp;
				local.sprite = bg_sp;
				Vector2 pivot = BustupPositioning.GetOffset(param.m_CParam);
				(main.transform as RectTransform).pivot = pivot;
				(local.transform as RectTransform).pivot = pivot;


				// 最終事前調達画像
				if((0 <= name.IndexOf("_bottom")) || (0 <= name.IndexOf("_top")))
				{
					// Only a suffixed prefab holds the result illustration. It receives the next
					// step's scene illustration in two places.
					Sprite illust_sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.SceneIllust, param.m_strID, next, 1), SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);

					string ppp = (0 <= name.IndexOf("_bottom")) ? "TimeLine_Root/result_sp_illust_bottom/" : "TimeLine_Root/result_sp_illust_top";
					m_UI.Find(ppp + "/TimeLine_Root/Objects/Move_Image/img_illust").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = illust_sp;
					m_UI.Find(ppp + "/TimeLine_Root/Objects/Rebuild_complete/img_main").gameObject.GetComponent<UICommonImage>().sprite = illust_sp;

					// Keeping these objects makes Update wait until the result is actually on
					// screen.
					m_ResultSpIllust = m_UI.Find(ppp).gameObject;
					m_RebuildComplete = m_UI.Find(ppp + "/TimeLine_Root/Objects/Rebuild_complete").gameObject;
					m_VoiceIcon = m_RebuildComplete.transform.Find("img_main/Voice_Icon").gameObject;
				}
				// スキップ可能にする
				m_bSkipNg = false;
			}


			//-------------------------------------------
			Transform base_root = m_UI.Find("TimeLine_Root/Objects");

			// 素材（初期はすべて無効）
			foreach(Transform line in base_root.Find("1st_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in base_root.Find("2nd_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in base_root.Find("3rd_Line"))
			{
				line.gameObject.SetActive(false);
			}

			// ゴールに素材をいれる
			string[] root_str =
			{
				"1st_Line/Thumb_01",
				"2nd_Line/Thumb_02",
				"3rd_Line/Thumb_03",
				"1st_Line/Thumb_04",
				"2nd_Line/Thumb_05",
				"3rd_Line/Thumb_06",
				"1st_Line/Thumb_07",
				"2nd_Line/Thumb_08",
				"3rd_Line/Thumb_09",
			};
			// Filling works as in InitCharacter, with lst_id in place of ids.
			for(int i = 0; i < root_str.Length; ++i)
			{
				Transform trans = base_root.Find(root_str[i]);
				if(trans == null){ break; }
				GameObject obj = trans.gameObject;
				obj.SetActive(i < lst_id.Count);

				// 描画する
				if(obj.activeSelf == true)
				{
					string search_icon = root_str[i] + "/Circle_anim/Rotate_anim/Move_anim/Icon";
					Transform slot = base_root.Find(search_icon);
					if(slot.childCount == 0)
					{
						SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", slot, SelbeDex.UtDefine.EAssetBundleType.UI_Common);
					}
					SetItemIcon(slot.GetChild(0).Find("Object"), lst_id[i]);
				}
			}
		}



		// 本当の進化演出の初期化
		public void InitExRebuild(Transform safe_area, CEnhancementCharacters.CParameter param, string str_id)
		{
			//-------------------------------------------
			// ファイル名

			// ストーリーに依存する初期化
			string name = "ex_rebuild_sequence_01";

			//-------------------------------------------
			// プレファブ作成

			// ロード
			m_UI = safe_area.Find(name);
			if(m_UI == null)
			{
				m_UI = SelbeDex.CResource.LoadPrefab(name + ".prefab", name, safe_area, SelbeDex.UtDefine.EAssetBundleType.UI_Enhancement).transform;
			}
			// 表示を切る
			m_UI.gameObject.SetActive(false);

			//-------------------------------------------
			Transform root = m_UI.Find("TimeLine_Root/Objects");

			// 通常
			int[] local_index = new int[10];
			int[] global_index = new int[10];
			CGameWork.FillSettingIndex(param.m_CParam, ref local_index, ref global_index);
			int idx = global_index[param.m_CParam.m_CharacterThumbnail];

			// 立ち絵
			Sprite sp = SelbeDex.CResource.LoadSpriteCreate(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, param.m_strID, idx, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
			UICommonImage main = root.Find("Main_Image/img_chara").gameObject.GetComponent<UICommonImage>();
			UICommonImage local = root.Find("Main_Image/img_chara/eff_chara").gameObject.GetComponent<UICommonImage>();
			main.sprite = sp;
			local.sprite = sp;
			Vector2 offset = BustupPositioning.GetOffset(param.m_CParam);
			(main.transform as RectTransform).pivot = offset;
			(local.transform as RectTransform).pivot = offset;

			// 素材（初期はすべて無効）
			foreach(Transform line in root.Find("1st_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("2nd_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("3rd_Line"))
			{
				line.gameObject.SetActive(false);
			}

			// ゴールに素材をいれる
			root.Find("1st_Line/Thumb_01").gameObject.SetActive(true);
			// Only the first thumb is used here, for the single str_id; the others stay hidden.
			Transform img = root.Find("1st_Line/Thumb_01/Circle_anim/Rotate_anim/Move_anim/Icon");
			
			// The icon is created only once, so replaying on a reused prefab refills it.
			if(img.childCount == 0)
			{
				SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", img, SelbeDex.UtDefine.EAssetBundleType.UI_Common);
			}
			SetItemIcon(img.GetChild(0).Find("Object"), str_id);

			// スキップ可能にする
			m_bSkipNg = false;
		}



		/// <summary>
		/// Follows the same flow as InitCharacter, but the prefab family and background depend on
		/// the fragment's rarity rank, and the slots show fragment icons.
		/// </summary>
		public void InitFragment(CAssetBundleCollectorMonoBehaviour collector, Transform safe_area, CEnhancementFragments.CParameter param, string[] ids)
		{
			//-------------------------------------------
			// ファイル名

			// ストーリーに依存する初期化
			string[] file_name =
			{
				// ３
				"enhancement_fragment3_01",
				"enhancement_fragment3_02",
				"enhancement_fragment3_03",
				// ５
				"enhancement_fragment5_01",
				"enhancement_fragment5_02",
				"enhancement_fragment5_03",
			};
			string name = "";
			int rank = param.m_RarityData.GetRank();
			if(rank <= 3)
			{
				name = (3 <= ids.Length) ? file_name[2] : file_name[ids.Length - 1];
			}
			else
			{
				// Ranks above 3 use the second half of the table: rank 5 with 2 ids takes
				// file_name[3 + 1], enhancement_fragment5_02.
				name = (3 <= ids.Length) ? file_name[5] : file_name[3 + ids.Length - 1];
			}

			//-------------------------------------------
			// プレファブ作成

			// ロード
			m_UI = safe_area.Find(name);
			if(m_UI == null)
			{
				m_UI = SelbeDex.CResource.LoadPrefab(name + ".prefab", name, safe_area, SelbeDex.UtDefine.EAssetBundleType.UI_Enhancement).transform;
			}
			// 表示を切る
			m_UI.gameObject.SetActive(false);

			//-------------------------------------------
			// 背景（文字は一旦なし）
			Transform root = m_UI.Find("TimeLine_Root/Objects");

			// 背景（共通の文字やマスク付き）
			if(rank <= 3)
			{
				m_AssetBundleManager = collector;
				// The background bundle is opened before its sprite is loaded. Rank 3 takes
				// fra_bg02 and lower ranks take fra_bg01, while higher ranks keep the prefab's own
				// background.
				m_AssetBundleManager.CheckOpenAssetBundle("frabg.arc");
				string fra_bg = (rank == 3) ? "fra_bg02.png" : "fra_bg01.png";
				root.Find("Main_Image/img_fragment_bg").gameObject.GetComponent<UICommonImage>().sprite = SelbeDex.CResource.LoadSpriteCreate("frabg/" + fra_bg, SelbeDex.UtDefine.EAssetBundleType.Fragment, 0.5f, 0.5f, 1.0f);
			}

			// 立ち絵
			Sprite sp = SelbeDex.CResource.LoadSpriteCreate(param.m_Fragment.m_Data.m_sID + "/" + param.m_Fragment.m_Data.m_sImage + "_detail.png", SelbeDex.UtDefine.EAssetBundleType.Fragment, 0.5f, 0.5f, 1.0f);
			Transform img = root.Find("Main_Image");
			// Relies on child order: the second child of Main_Image and that child's first child
			// receive the fragment art.
			img.GetChild(1).gameObject.GetComponent<UICommonImage>().sprite = sp;
			img.GetChild(1).GetChild(0).gameObject.GetComponent<UICommonImage>().sprite = sp;

			// 素材（初期はすべて無効）
			foreach(Transform line in root.Find("1st_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("2nd_Line"))
			{
				line.gameObject.SetActive(false);
			}
			foreach(Transform line in root.Find("3rd_Line"))
			{
				line.gameObject.SetActive(false);
			}

			// ゴールに素材をいれる
			string[] root_str =
			{
				"1st_Line/Thumb_01",
				"2nd_Line/Thumb_02",
				"3rd_Line/Thumb_03",
				"1st_Line/Thumb_04",
				"2nd_Line/Thumb_05",
				"3rd_Line/Thumb_06",
				"1st_Line/Thumb_07",
				"2nd_Line/Thumb_08",
				"3rd_Line/Thumb_09",
			};
			for(int i = 0; i < root_str.Length; ++i)
			{
				Transform trans = root.Find(root_str[i]);
				if(trans == null){ break; }
				GameObject obj = trans.gameObject;
				obj.SetActive(i < ids.Length);

				// 描画する
				if(obj.activeSelf == true)
				{
					string search_icon = root_str[i] + "/Circle_anim/Rotate_anim/Move_anim/Icon";
					Transform slot = root.Find(search_icon);
					if(slot.childCount == 0)
					{
						SelbeDex.CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", slot, SelbeDex.UtDefine.EAssetBundleType.UI_Common);
					}

					// フラグメントなので追加
					CFragmentList.SetFragmentIcon(slot.GetChild(0).Find("Object"), CEnhancementFragments.GetParam(ids[i]), CSortDialog.Method.Unassign);
				}
			}

			// スキップ可能にする
			m_bSkipNg = false;
		}

		// アイテムのアイコンを取得
		void SetItemIcon(Transform t, string str_id)
		{
			// 基本的にアイテムでつくる
			MD.DItemSettingData data = MD.DItemSetting.GetData(str_id);
			// The rarity colour picks both the base and the frame sprite from the CommonUI atlas.
			CIconUtility.ERarityColor color = CIconUtility.GetRarityColor(data.m_sRarityID, 0);

			// Base, Icon_Thumbnail and Frame are filled by name, and any other child of the icon
			// is hidden.
			foreach(Transform parts in t)
			{
				if(parts.name == "Base")
				{
					parts.gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconBase(color));
					continue;
				}
				if(parts.name == "Icon_Thumbnail")
				{
					string file = "Item/" + data.m_sIcon + ".png";
					parts.gameObject.GetComponent<Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(file, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
					continue;
				}
				if(parts.name == "Frame")
				{
					parts.gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconFrame(color));
					continue;
				}
				parts.gameObject.SetActive(false);
			}
		}

		//-------------------------------------------------------

		// 再生開始
		public void Open()
		{
			// Only the first root named Canvas_MenuBtn in the Home scene is hidden, and nothing
			// here shows it again.
			Scene scene = SceneManager.GetSceneByName("Home");
			GameObject[] roots = scene.GetRootGameObjects();
			for(int i = 0; i < roots.Length; ++i)
			{
				if(roots[i].name == "Canvas_MenuBtn")
				{
					roots[i].SetActive(false);
					break;
				}
			}

			// 演出開始
			m_PD = m_UI.Find("TimeLine_Root").gameObject.GetComponent<PlayableDirector>();

			// 0.5秒止める
			m_Time = SelbeDex.CTime.GetTimeMillis();
			// Resetting these lets the same component replay. Update waits 500 ms from m_Time and
			// treats 0 as meaning no stop time has been recorded.
			m_WaitStartTime = 0.0f;
			m_bEnd = false;

			// 最後に表示する
			m_UI.gameObject.SetActive(true);
		}

		void Start()
		{
			// エラー防止用
			m_Input = new SelbeDex.CInput();
		}

		/// <summary>
		/// Runs every frame and only sets m_bEnd. The 500 ms delay and the wait for the result
		/// illustration come first, so they hold back both a touch and the timeline end.
		/// </summary>
		void Update()
		{
			// 終わってたら抜ける
			if(m_bEnd == true){ return; }

			// 開始したてなら抜ける
			if(SelbeDex.CTime.GetTimeMillis() - m_Time < 500){ return; }

			// 絵が見えて、演出情報が分かりやすく見えている
			if(m_ResultSpIllust != null)
			{
				// While the tracked result is not yet visible, nothing can end the presentation.
				// Once both objects are active the reference is cleared, so this wait happens only
				// once.
				if(m_ResultSpIllust.activeSelf == false){ return; }
				if(m_RebuildComplete.activeSelf == false){ return; }

				m_ResultSpIllust = null;
			}

			// スキップ禁止判定
			if(m_bSkipNg)
			{
				// A skip stays forbidden until the timeline activates Text_Touch.
				if(m_TextTouch.activeSelf == true)
				{
					m_bSkipNg = false;
				}
			}

			// タッチで終了
			if(m_bSkipNg == false)
			{
				// A touch ends the presentation at once, even while the timeline is still playing.
				if(m_Input != null &&
					m_Input.IsTouchStart() == true)
				{
					m_bEnd = true;
				}
			}

			// 演出が終わっても終了
			if(m_PD != null && m_PD.state != PlayState.Playing)
			{
				// 演出終了
				if(m_WaitStartTime == 0.0f)
				{
					// The first frame with the director not playing records the time, and the 0
					// marker keeps it from being recorded again before the next Open.
					m_WaitStartTime = SelbeDex.CTime.GetTimeApp();
				}

				// 一度止めても終了
				if(1.0f <= SelbeDex.CTime.GetTimeApp() - m_WaitStartTime)
				{
					// Playback ends one second of application time after the stop; for example, a
					// stop seen at 12.3 ends at 13.3 or later.
					m_bEnd = true;
				}
			}
		}
	}
}
