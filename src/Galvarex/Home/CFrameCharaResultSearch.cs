/*
 * Animates a character result card whose level and intimacy gauges fill from the before values to
 * the after values. Init turns each pair of parameters into a list of GaugeData segments, one per
 * level the total passes through, and sets the initial text, gauges and sprites. Each Update then
 * advances both rows independently through ADD (fill the current segment), MAX (show a full gauge
 * for one frame and step to the next segment) and END. IsEnd is true once both rows reach END, and
 * Finish makes the rows jump to their final segment. If either parameter is null, only the blank
 * frame is shown and both rows start at END.
 */
using Galvarex.Game;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;

namespace Galvarex.Home
{
	public class CFrameCharaResultSearch : MonoBehaviour
	{
		/// <summary>
		/// Cached UI references for one gauge row. m_UI holds the level row and m_IntimacyUI holds
		/// the intimacy row.
		/// </summary>
		public class CUserInterface
		{
			public TMPro.TextMeshProUGUI m_tmpLv;
			public TMPro.TextMeshProUGUI m_tmpTotalExp;
			public TMPro.TextMeshProUGUI m_tmpGetExp;
			public GameObject m_gGaugeMax;
			public GameObject m_gGaugeBefore;
			public Image m_imgGauge;
			public GameObject m_gMax;
		}

		CUserInterface m_UI = new CUserInterface();
		CUserInterface m_IntimacyUI = new CUserInterface();

		/// <summary>
		/// NONE is the state before Init, and Update ignores it. ADD steps m_NowExp by the
		/// segment's AddExp. MAX lasts one frame before moving to the next segment. END stops the
		/// row.
		/// </summary>
		private enum MODE
		{
			NONE = 0,
			ADD,
			MAX,
			END,
		}
		private MODE m_Mode;
		private MODE m_IntimacyMode;

		/// <summary>
		/// m_Count indexes m_lstGauge. m_NowExp is the total currently displayed and m_AfterExp is
		/// the target it stops at. m_GetExp is the gain shown beside the total.
		/// </summary>
		private int m_Count;
		private float m_GetExp;
		private float m_NowExp;
		private float m_AfterExp;

		private int m_IntimacyCount;
		private float m_GetIntimacyExp;
		private float m_NowIntimacyExp;
		private float m_AfterIntimacyExp;

		/// <summary>
		/// One animation segment. NowLevelExp and NextLevelExp are the table thresholds that bound
		/// the level, StartExp is where the fill begins, and AddExp is the amount added per frame.
		/// </summary>
		private struct GaugeData
		{
			public float m_NowLevelExp;
			public float m_NextLevelExp;
			public float m_StartExp;
			public float m_AddExp;
			public bool m_bLevelUp;
			public int m_Level;
			public bool m_bLevelLimit;

			/// <summary>
			/// Returns the fraction of the level span already filled. Example: NowLevelExp 100,
			/// NextLevelExp 200, now 150 gives 0.5. A zero span, as on a capped level, returns 0
			/// instead of dividing by zero.
			/// </summary>
			public float CalcGauge(float now)
			{
				// A total that exactly reaches the next threshold reads as an empty gauge for the
				// new level.
				if (now == m_NextLevelExp)
					return 0.0f;

				float exp = now - m_NowLevelExp;
				float under = m_NextLevelExp - m_NowLevelExp;
				if (under != 0.0f)
					return exp / under;
				else
					return 0.0f;
			}
		}

		System.Collections.Generic.List<GaugeData> m_lstGauge = new System.Collections.Generic.List<GaugeData>();
		System.Collections.Generic.List<GaugeData> m_lstIntimacyGauge = new System.Collections.Generic.List<GaugeData>();
		public void Init(
			CCharacters.CParameter before_param = null,
			CCharacters.CParameter after_param = null)
		{

			//データ無かったら「-」で設定
			if (before_param == null || after_param == null)
			{
				// Only the child named Frame_Blank stays active, which hides every gauge and icon.
				foreach (Transform ch in transform)
				{
					ch.gameObject.SetActive(ch.name == "Frame_Blank");
				}
				m_Mode = MODE.END;
				m_IntimacyMode = MODE.END;
				return;
			}

			//ゲージのデータセット
			GaugeData data = new GaugeData();
			GaugeData intimacydata = new GaugeData();
			{
				int[] eyeIndex = new int[10];
				int[] colorIndex = new int[10];

				// FillSettingIndex fills the two ten-slot arrays. The color index picked by the
				// thumbnail setting becomes the variant number passed to the illustration file
				// name.
				CGameWork.FillSettingIndex(before_param, ref eyeIndex, ref colorIndex);

				int sort = colorIndex[before_param.m_CharacterThumbnail];
				//画像
				//立ち絵
				string illustPath = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Result, before_param.m_strID, sort, 0);
				transform.Find("Image").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(illustPath, SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);

				//フレーム
				string framePath = "BattlePreparation/" + CIconUtility.GetPreperationFrame(before_param) + ".png";
				// The path is built with an extension and then stripped, so only the bare name is
				// used as the atlas key.
				transform.Find("Frame").gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts("CommonUI", System.IO.Path.GetFileNameWithoutExtension(framePath));

				//レアリティの星
				string starPath = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar(before_param.m_strRarityID, 0 < before_param.m_ExLv) + ".png";
				transform.Find("Frame/Rare").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(starPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);

				//クラスのアイコン
				string classPath = "Class/" + CIconUtility.GetTypeIcon(before_param) + ".png";
				transform.Find("Icon_Class").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(classPath, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);

				// Each segment fills over this many Update calls, half the value GetFps returns.
				// At 60 that is 30 frames.
				float time = SelbeDex.CSystem.GetFps() / 2;
				long[] lvExp;
				// A nonzero m_Heroine selects the shared heroine table. Other characters use their
				// own table, looked up by m_sCharaExpID.
				if (before_param.m_Heroine != 0)
				{
					lvExp = Galvarex.MD.DHeroineLevel.GetExpTbl();
				}
				else
				{
					lvExp = Galvarex.MD.DCharacterExp.GetData(before_param.m_Data.m_sCharaExpID).m_lExp;
				}

				float afterExp = after_param.m_Exp;
				float exp = before_param.m_Exp;

				//リザルト後の経験値を保存
				float nowExp = exp;
				m_AfterExp = after_param.m_Exp;
				m_NowExp = nowExp;


				// Builds one segment per level from the before level up to and including the after
				// level. lvExp[i - 1] is treated as level i's threshold, so this loop needs a
				// before level of at least 1.
				for (int i = before_param.m_Lv; i < after_param.m_Lv + 1; ++i)
				{
					float nowLevelExp = lvExp[i - 1];
					// Past the end of the table the next threshold becomes 0.
					float nextLevelExp = lvExp.Length <= i ? 0 : lvExp[i];

					data.m_NowLevelExp = nowLevelExp;
					data.m_NextLevelExp = nextLevelExp;
					data.m_StartExp = nowExp;
					// A segment counts as a level-up when the target reaches the next threshold
					// and the fill actually has to move up to it. Example: table [0,100,250],
					// before Lv1 at 50 exp, after Lv2 at 180 exp. Segment 1 runs 50→100 and is a
					// level-up to 2. Segment 2 starts at 100 with next 250, which is not reached,
					// and Update stops it at 180.
					if (nextLevelExp <= m_AfterExp && 0 < (nextLevelExp - data.m_StartExp))
					{
						data.m_bLevelUp = true;
						data.m_Level = i + 1;
						data.m_bLevelLimit = false;

						m_bLevelUp = true;
					}
					else
					{
						data.m_bLevelUp = false;
						data.m_Level = i;
						// On a capped level the next threshold collapses onto the current one.
						// AddExp then normally comes out zero or negative, and Update jumps
						// straight to the max display.
						data.m_bLevelLimit = after_param.m_Lv == after_param.m_LvMax;
						if (data.m_bLevelLimit)
						{
							data.m_NextLevelExp = data.m_NowLevelExp;
						}
					}

					// The next segment starts where this segment's fill ends.
					nowExp = data.m_NextLevelExp;
					data.m_AddExp = (data.m_NextLevelExp - data.m_StartExp) / time;
					m_lstGauge.Add(data);
				}
				m_Count = 0;
				// The first segment supplies the starting level text and gauge fill.
				GaugeData d = m_lstGauge[m_Count];

				m_UI.m_tmpLv = transform.Find("Base_Exp/Text_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
				m_UI.m_tmpLv.text = d.m_Level.ToString();
				m_UI.m_tmpTotalExp = transform.Find("Base_Exp/Exp_Lv/Text_Exp_Total").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
				m_UI.m_tmpTotalExp.text = "+" + CString.ChangeCommaNumberL((long)d.m_StartExp);
				// The total is written here and then on every frame, but this text stays disabled.
				m_UI.m_tmpTotalExp.enabled = false;
				m_GetExp = after_param.m_Exp - before_param.m_Exp;
				m_UI.m_tmpGetExp = transform.Find("Base_Exp/Exp_Lv/Text_Exp_Get").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
				m_UI.m_tmpGetExp.text = "+" + CString.ChangeCommaNumberL((long)m_GetExp);

				m_UI.m_gGaugeMax = transform.Find("Base_Exp/Gauge_Lv/Gauge_Max").gameObject;
				// The max gauge depends on the before level. When it shows, the base and add
				// gauges are hidden.
				m_UI.m_gGaugeMax.SetActive(before_param.m_Lv == before_param.m_LvMax);
				m_UI.m_gGaugeBefore = transform.Find("Base_Exp/Gauge_Lv/Gauge_Base").gameObject;
				m_UI.m_gGaugeBefore.SetActive(!m_UI.m_gGaugeMax.activeSelf);
				if (m_UI.m_gGaugeBefore.activeSelf)
				{
					// The base gauge keeps the starting fill while the add gauge grows from the
					// same point, so only the newly gained part shows as added.
					m_UI.m_gGaugeBefore.GetComponent<Image>().fillAmount = d.CalcGauge(d.m_StartExp);
				}
				GameObject gaugeAdd = transform.Find("Base_Exp/Gauge_Lv/Gauge_Add").gameObject;
				gaugeAdd.SetActive(!m_UI.m_gGaugeMax.activeSelf);
				m_UI.m_imgGauge = gaugeAdd.GetComponent<Image>();
				m_UI.m_imgGauge.fillAmount = d.CalcGauge(d.m_StartExp);
				m_UI.m_gMax = transform.Find("Base_Exp/Gauge_Lv/Image_Max").gameObject;
				m_UI.m_gMax.SetActive(d.m_bLevelLimit);

				//レベルor経験値の表示が欠けないように変な順番を修正
				m_UI.m_imgGauge.transform.SetSiblingIndex(0);
				m_UI.m_gGaugeBefore.transform.SetSiblingIndex(1);
				m_UI.m_gGaugeMax.transform.SetSiblingIndex(2);

				// Only non-heroine characters get an animated intimacy row, built with the same
				// segment rules as the level row.
				if (before_param.m_Heroine == 0)
				{
					//親密度
					float intimacyTime = SelbeDex.CSystem.GetFps() / 2;
					long[] intimacyExp = Galvarex.MD.DCharacterIntimacyExp.GetData(before_param.m_Data.m_sIntExpID).m_lIntimacyExp;
					float afterIntimacyExp = after_param.m_IntExp;
					float intimacyEexp = before_param.m_IntExp;

					//リザルト後の経験値を保存
					float nowIntimacyExp = intimacyEexp;
					m_AfterIntimacyExp = after_param.m_IntExp;
					m_NowIntimacyExp = nowIntimacyExp;

					for (int i = before_param.m_Intimacy; i < after_param.m_Intimacy + 1; ++i)
					{
						// Intimacy levels start at 0, so level 0 uses a threshold of 0 instead of
						// reading index -1.
						float nowLevelExp = i == 0 ? 0 : intimacyExp[i - 1];
						float nextLevelExp = intimacyExp.Length <= i ? 0 : intimacyExp[i];

						intimacydata.m_NowLevelExp = nowLevelExp;
						intimacydata.m_NextLevelExp = nextLevelExp;
						intimacydata.m_StartExp = nowIntimacyExp;
						if (nextLevelExp <= m_AfterIntimacyExp && 0 < (nextLevelExp - intimacydata.m_StartExp))
						{
							intimacydata.m_bLevelUp = true;
							intimacydata.m_Level = i + 1;
							intimacydata.m_bLevelLimit = false;

							m_bIntimacyUp = true;
						}
						else
						{
							intimacydata.m_bLevelUp = false;
							intimacydata.m_Level = i;
							// For intimacy, the cap is the last index of its table rather than a
							// max field on the parameters.
							intimacydata.m_bLevelLimit = after_param.m_Intimacy == intimacyExp.Length - 1;
							if (intimacydata.m_bLevelLimit)
							{
								intimacydata.m_NextLevelExp = intimacydata.m_NowLevelExp;
							}
						}

						nowIntimacyExp = intimacydata.m_NextLevelExp;
						intimacydata.m_AddExp = (intimacydata.m_NextLevelExp - intimacydata.m_StartExp) / intimacyTime;
						m_lstIntimacyGauge.Add(intimacydata);
					}
					m_IntimacyCount = 0;

					GaugeData intimacyd = m_lstIntimacyGauge[m_IntimacyCount];

					m_IntimacyUI.m_tmpLv = transform.Find("Base_Exp/Num_Closeness").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
					m_IntimacyUI.m_tmpLv.text = intimacyd.m_Level.ToString();
					m_IntimacyUI.m_tmpTotalExp = transform.Find("Base_Exp/Exp_Closeness/Text_Exp_Total").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
					m_IntimacyUI.m_tmpTotalExp.text = "+" + CString.ChangeCommaNumberL((long)intimacyd.m_StartExp);
					m_IntimacyUI.m_tmpTotalExp.enabled = false;
					m_GetIntimacyExp = after_param.m_IntExp - before_param.m_IntExp;
					m_IntimacyUI.m_tmpGetExp = transform.Find("Base_Exp/Exp_Closeness/Text_Exp_Get").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
					m_IntimacyUI.m_tmpGetExp.text = "+" + CString.ChangeCommaNumberL((long)m_GetIntimacyExp);

					long[] intimacys = Galvarex.MD.DCharacterIntimacyExp.GetData(before_param.m_Data.m_sIntExpID).m_lIntimacyExp;

					m_IntimacyUI.m_gGaugeMax = transform.Find("Base_Exp/Gauge_Closeness/Gauge_Max").gameObject;
					// The intimacy row decides its max gauge from the after intimacy level,
					// whereas the level row uses the before level.
					m_IntimacyUI.m_gGaugeMax.SetActive(after_param.m_Intimacy == (intimacys.Length - 1));
					m_IntimacyUI.m_gGaugeBefore = transform.Find("Base_Exp/Gauge_Closeness/Gauge_Base").gameObject;
					m_IntimacyUI.m_gGaugeBefore.SetActive(!m_IntimacyUI.m_gGaugeMax.activeSelf);
					if (m_IntimacyUI.m_gGaugeBefore.activeSelf)
					{
						m_IntimacyUI.m_gGaugeBefore.GetComponent<Image>().fillAmount = intimacyd.CalcGauge(intimacyd.m_StartExp);
					}
					GameObject intimacygaugeAdd = transform.Find("Base_Exp/Gauge_Closeness/Gauge_Add").gameObject;
					intimacygaugeAdd.SetActive(!m_IntimacyUI.m_gGaugeMax.activeSelf);
					m_IntimacyUI.m_imgGauge = intimacygaugeAdd.GetComponent<Image>();
					m_IntimacyUI.m_imgGauge.fillAmount = intimacyd.CalcGauge(intimacyd.m_StartExp);
					m_IntimacyUI.m_gMax = transform.Find("Base_Exp/Gauge_Closeness/Image_Max").gameObject;
					m_IntimacyUI.m_gMax.SetActive(intimacyd.m_bLevelLimit);

					//レベルor経験値の表示が欠けないように変な順番を修正
					m_IntimacyUI.m_imgGauge.transform.SetSiblingIndex(0);
					m_IntimacyUI.m_gGaugeBefore.transform.SetSiblingIndex(1);
					m_IntimacyUI.m_gGaugeMax.transform.SetSiblingIndex(2);

					m_IntimacyMode = MODE.ADD;
				}
				else
				{
					//親密度
					transform.Find("Base_Exp/Exp_Closeness").gameObject.SetActive(false);
					transform.Find("Base_Exp/Gauge_Closeness").gameObject.SetActive(false);
					transform.Find("Base_Exp/Num_Closeness").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = after_param.m_Intimacy.ToString();
					m_IntimacyMode = MODE.END;
				}

				m_Mode = MODE.ADD;
				// Clears any earlier Finish request so the new animation plays from its first
				// segment.
				m_bFinish = false;
			}
		}

		public bool IsEnd()
		{
			return m_Mode == MODE.END && m_IntimacyMode == MODE.END;
		}

		/// <summary>
		/// Set in Init when any segment crosses a threshold, before the animation runs. Neither
		/// flag is ever set back to false.
		/// </summary>
		public bool IsLevelUp()
		{
			return m_bLevelUp;
		}

		public bool IsIntimacyUp()
		{
			return m_bIntimacyUp;
		}

		bool m_bLevelUp = false;
		bool m_bIntimacyUp = false;
		bool m_bFinish = false;

		/// <summary>
		/// Only raises a flag. The next ADD frame of each row moves to the last segment at the
		/// target value.
		/// </summary>
		public void Finish()
		{
			m_bFinish = true;
		}

		void Start()
		{
		}

		void Update()
		{
			switch (m_Mode)
			{
				case MODE.ADD:
					{
						// The flag stays raised, so every later ADD frame repeats this jump. The
						// steps below then run on the final segment only.
						if (m_bFinish)
						{
							m_Count = m_lstGauge.Count - 1;
							m_NowExp = m_AfterExp;
							m_UI.m_tmpLv.text = m_lstGauge[m_Count].m_Level.ToString();
							m_UI.m_gGaugeBefore.SetActive(false);
						}

						GaugeData data = m_lstGauge[m_Count];
						// A segment with nothing to fill, such as a capped level, snaps to the
						// target, shows the max images and ends the row.
						if (data.m_AddExp <= 0.0f)
						{
							m_NowExp = m_AfterExp;
							m_UI.m_gGaugeMax.SetActive(true);
							m_UI.m_gMax.SetActive(true);
							m_Mode = MODE.END;
							break;
						}

						m_NowExp += data.m_AddExp;
						//次のレベルまで到達
						if (data.m_NextLevelExp <= m_NowExp)
						{
							m_NowExp = data.m_NextLevelExp;
							//レベルが最大なので終了
							if (m_lstGauge.Count - 1 == m_Count)
							{
								if (data.m_bLevelLimit)
								{
									m_UI.m_gGaugeMax.SetActive(true);
									m_UI.m_gMax.SetActive(true);
								}
								else if (data.m_bLevelUp)
								{
									m_UI.m_gGaugeBefore.SetActive(false);
									m_UI.m_tmpLv.text = data.m_Level.ToString();
								}
								m_Mode = MODE.END;
							}
							else
							{
								//最大表示してカウント
								m_UI.m_gGaugeMax.SetActive(true);
								m_UI.m_gGaugeBefore.SetActive(false);
								m_UI.m_tmpLv.text = data.m_Level.ToString();
								m_Mode = MODE.MAX;
							}
							CSound.PlaySE(10024);
						}
						//リザルト前より少なくなる、逆転防止
						else if (m_AfterExp < m_NowExp)
						{
							m_NowExp = m_AfterExp;
							m_UI.m_gGaugeMax.SetActive(data.m_bLevelLimit);
							m_Mode = MODE.END;
						}

						m_UI.m_tmpTotalExp.text = "+" + CString.ChangeCommaNumberL((long)m_NowExp);
						m_UI.m_tmpGetExp.text = "+" + CString.ChangeCommaNumberL((long)m_GetExp);

						// The fill is measured against the current segment's span, so it restarts
						// from empty after each level.
						m_UI.m_imgGauge.fillAmount = data.CalcGauge(m_NowExp);
					}
					break;
				// Hides the full gauge and moves on to the next segment, or ends the row once no
				// segments remain.
				case MODE.MAX:
					{
						m_UI.m_gGaugeMax.SetActive(false);
						++m_Count;
						if (m_lstGauge.Count <= m_Count)
						{
							m_Mode = MODE.END;
							break;
						}

						m_Mode = MODE.ADD;
						break;
					}
				case MODE.NONE:
				case MODE.END:
				default:
					{ }
					break;
			}

			// The intimacy row repeats the level row's logic with its own list, counter and UI, in
			// the same frame.
			switch (m_IntimacyMode)
			{
				case MODE.ADD:
					{
						if (m_bFinish)
						{
							m_IntimacyCount = m_lstIntimacyGauge.Count - 1;
							m_NowIntimacyExp = m_AfterIntimacyExp;
							m_IntimacyUI.m_tmpLv.text = m_lstIntimacyGauge[m_IntimacyCount].m_Level.ToString();
							m_IntimacyUI.m_gGaugeBefore.SetActive(false);
						}

						GaugeData data = m_lstIntimacyGauge[m_IntimacyCount];
						if (data.m_AddExp <= 0.0f)
						{
							m_NowIntimacyExp = m_AfterIntimacyExp;
							m_IntimacyUI.m_gGaugeMax.SetActive(true);
							m_IntimacyUI.m_gMax.SetActive(true);
							m_IntimacyMode = MODE.END;
							break;
						}

						m_NowIntimacyExp += data.m_AddExp;
						//次のレベルまで到達
						if (data.m_NextLevelExp <= m_NowIntimacyExp)
						{
							m_NowIntimacyExp = data.m_NextLevelExp;
							//レベルが最大なので終了
							if (m_lstIntimacyGauge.Count - 1 == m_IntimacyCount)
							{
								if (data.m_bLevelLimit)
								{
									m_IntimacyUI.m_gGaugeMax.SetActive(true);
									m_IntimacyUI.m_gMax.SetActive(true);
								}
								else if (data.m_bLevelUp)
								{
									m_IntimacyUI.m_gGaugeBefore.SetActive(false);
									m_IntimacyUI.m_tmpLv.text = data.m_Level.ToString();
								}
								m_IntimacyMode = MODE.END;
							}
							else
							{
								//最大表示してカウント
								m_IntimacyUI.m_gGaugeMax.SetActive(true);
								m_IntimacyUI.m_gGaugeBefore.SetActive(false);
								m_IntimacyUI.m_tmpLv.text = data.m_Level.ToString();
								m_IntimacyMode = MODE.MAX;
							}
							CSound.PlaySE(10024);
						}
						//リザルト前より少なくなる、逆転防止
						else if (m_AfterIntimacyExp < m_NowIntimacyExp)
						{
							m_NowIntimacyExp = m_AfterIntimacyExp;
							m_IntimacyUI.m_gGaugeMax.SetActive(data.m_bLevelLimit);
							m_IntimacyMode = MODE.END;
						}

						m_IntimacyUI.m_tmpTotalExp.text = "+" + CString.ChangeCommaNumberL((long)m_NowIntimacyExp);
						m_IntimacyUI.m_tmpGetExp.text = "+" + CString.ChangeCommaNumberL((long)m_GetIntimacyExp);

						m_IntimacyUI.m_imgGauge.fillAmount = data.CalcGauge(m_NowIntimacyExp);
					}
					break;
				case MODE.MAX:
					{
						m_IntimacyUI.m_gGaugeMax.SetActive(false);
						++m_IntimacyCount;
						if (m_lstIntimacyGauge.Count <= m_IntimacyCount)
						{
							m_IntimacyMode = MODE.END;
							break;
						}

						m_IntimacyMode = MODE.ADD;
						break;
					}
				case MODE.NONE:
				case MODE.END:
				default:
					{ }
					break;
			}
		}
	}
}
