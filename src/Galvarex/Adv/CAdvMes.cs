/*
 * Runs the adventure message window: it loads the window prefab, takes dialogue lines through
 * static calls that forward to one instance, splits each line into single-character and whole-tag
 * patterns, and reveals them frame by frame. Set starts a new line, and when the same speaker
 * talks again it first slides the old text away through MesOut. Add appends to the current text,
 * and SetFullScreen hands the text to CAdvMesScreen. In MesDrawing, Update calls _SetDrawString
 * until every pattern is shown and then raises m_bNextJudge. After SetEndWait, the send button or
 * the auto-mode timer raises m_bEndJudge, which is read through IsEndJudge.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using DG.Tweening;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;
using UnityEngine;
using UnityEngine.UI;
 
namespace Galvarex.Adv
{
	public class CAdvMes : MonoBehaviour
	{
		/// <summary>
		/// One parsed unit of a message: either a single visible character (Normal) or a whole
		/// rich-text tag kept as one item, so the reveal index moves over characters while tags
		/// stay whole. m_RubyStr holds the text after "ruby=", and m_RubyBaseMojiCount, filled only
		/// on the closing ruby item, counts the Normal characters between the ruby tags.
		/// </summary>
		public class CMojiPtn
		{
			public EMojiType m_MojiType;
			public string m_String;
			public string m_RubyStr;
			public int m_RubyBaseMojiCount;
		}

		public class CChoice
		{
			public int m_Index;
			public string m_Message;
		}

		/// <summary>
		/// Kinds assigned by _MesToCharaPattern. TagDash and TagDashEnd come from "style=" tags,
		/// which _MesCorrect inserts around runs of dash characters. TagEscape marks a zero-width
		/// space inside the expanded player name.
		/// </summary>
		public enum EMojiType
		{
			Normal,
			TagColor,
			TagColorEnd,
			TagSize,
			TagSizeEnd,
			TagAlpha,
			TagRuby,
			TagRubyEnd,
			TagString,
			TagStrFunc,
			TagDash,
			TagDashEnd,
			TagAlign,
			TagAlignEnd,
			TagEscape
		}

		public enum mesAlign
		{
			Left,
			Right,
			Center
		}
		/// <summary>
		/// The single live instance. Awake drops any later component, and the static entry points
		/// forward to it; most of them do nothing while it is null.
		/// </summary>
		private static CAdvMes m_Instance;
		private const string AutoBtnKey = "AutoBtnKey";
		/// <summary>
		/// Key compared in _PushButton to tell the send button from the auto button.
		/// </summary>
		private const string SendBtnKey = "SendBtnKey";
		private const string FastBtnKey = "FastBtnKey";
		private const int WINDOW_SLIDE_TIME = 8;
		/// <summary>
		/// Y position of the closed window. Start places the window here, _MesWindowClose slides
		/// back to it, and opening slides to 0.
		/// </summary>
		private const float WINDOW_DEFAULT_POS = -400f;

		[SerializeField] private RectTransform m_CanvasRectTrans;
		[SerializeField] private Transform m_SafeArea;

		private Transform m_WindowTrans;
		private RectTransform m_WindowRectTrans;
		private Transform m_CursorTrans;
		private Transform m_MojiSendBtnTrans;
		private GameObject m_AutoBtnObj;
		private string m_VoiceID;

		private TMPro.TextMeshProUGUI m_NameTMP;
		private string m_NameString;

		private TMPro.TextMeshProUGUI m_MesTMP;
		private CTextMeshProExtension m_MesTMPEx;

		/// <summary>
		/// Rich text rebuilt from m_MojiPtnList whenever a full rebuild is needed (first frame of a
		/// line or m_DoOriginal).
		/// </summary>
		private StringBuilder m_DrawString = new StringBuilder();
		/// <summary>
		/// Patterns of the current text. Add appends to it, and only _Clear empties it.
		/// </summary>
		private List<CMojiPtn> m_MojiPtnList = new List<CMojiPtn>();
		/// <summary>
		/// Index in m_MojiPtnList of the last revealed item. Each reveal step moves it to the next
		/// Normal item or to Count.
		/// </summary>
		private int m_DrawPoint;

		private ESeq m_Seq;
		/// <summary>
		/// Frame time collected since the last reveal step; a step happens once it reaches
		/// char_draw_time.
		/// </summary>
		private float m_FlowProgressTime;
		/// <summary>
		/// Seconds spent in MesSendWait while auto mode is on.
		/// </summary>
		private float m_AutoWaitTime;
		/// <summary>
		/// Set by the send button during drawing so the rest of the line appears at once.
		/// </summary>
		private bool m_bMesAllDraw;
		private bool m_bNextJudge;
		private bool m_bEndJudge;
		/// <summary>
		/// Alignment applied to the next Set or SetFullScreen only, then reset to Left.
		/// </summary>
		private mesAlign line1Align;
		private mesAlign line2Align;

		private CPos1Move m_WindowsPosY = new CPos1Move();
		private CButtonCtr m_BtnCtr = new CButtonCtr();
		private readonly float m_MesDefaultPosY = -20f;
		private readonly float m_MesOutPosY = 250f;
		private readonly float m_PreDeleteTime = 0.3f;
		/// <summary>
		/// Scroll step added by _MesMoveLine. For example, two calls move the text to -20 + 2 ×
		/// 86.5 = 153.
		/// </summary>
		private readonly float m_MesMoveLineMovement = 86.5f;

		private Transform m_MesTrans;
		/// <summary>
		/// True once MesOut has slid the previous text away, so the _Set call that MesOut makes
		/// does not start another slide-out. _Set and _Add reset it.
		/// </summary>
		private bool m_IsMesOut;
		/// <summary>
		/// Bust index of the last speaker, or -1 when that speaker had no bust.
		/// </summary>
		private int m_PreIndex;
		private string m_PreName;
		private string m_PreMes;
		private float m_PreDeleteFrame;
		private float m_MesMoveLinePosY;
		/// <summary>
		/// Plain Normal characters added by _MesToCharaPattern. _Add uses its length as the
		/// starting reveal point.
		/// </summary>
		private string m_bodytext;
		/// <summary>
		/// True after Set or SetFullScreen, so the next Add starts empty. _Add sets it false, so
		/// later Adds build on the same text.
		/// </summary>
		private bool m_ClearFlag;
		private bool m_FirstDraw;
		private GameObject m_VoiceIcon;
		/// <summary>
		/// 0 marks the first frame of a line, when char_draw_time is chosen and the whole text is
		/// set.
		/// </summary>
		private int m_PreDrawPoint;
		/// <summary>
		/// Text read back from the TMP extension. _MesNextAlpha edits it to move the hidden-text
		/// tag forward by one character.
		/// </summary>
		private string m_BuildedText;
		/// <summary>
		/// When true, each step rebuilds m_DrawString from all patterns instead of moving the alpha
		/// tag inside m_BuildedText. It is switched on around ruby and color tags and after a
		/// non-empty Add.
		/// </summary>
		private bool m_DoOriginal;
		private float frame_time;
		private float char_draw_time;
		/// <summary>
		/// -1 means the option settings decide the speed. A whole number is a level passed to
		/// GetTextSpeedTime; any other value is used directly as seconds per character, so 5f means
		/// level 5 and 0.05f means 0.05 s.
		/// </summary>
		private float m_MesSpeed = -1f;

		/// <summary>
		/// None is idle, MesDrawing is revealing, NextCom means the reveal is finished, and
		/// MesSendWait waits for the send button or the auto timer.
		/// </summary>
		private enum ESeq
		{
			None,
			MesDrawing,
			NextCom,
			MesSendWait
		}

		/// <summary>
		/// Returns false when no instance exists; the two methods below do the same.
		/// </summary>
		public static bool IsMesAllDraw()
		{
			if (!m_Instance)
			{
				return false;
			}
			return m_Instance.m_bMesAllDraw;
		}

		public static bool IsNextJudge()
		{
			if (!m_Instance)
			{
				return false;
			}
			return m_Instance.m_bNextJudge;
		}

		public static bool IsEndJudge()
		{
			if (!m_Instance)
			{
				return false;
			}
			return m_Instance.m_bEndJudge;
		}

		/// <summary>
		/// Destroys only the duplicate component, not its GameObject.
		/// </summary>
		private void Awake()
		{
			if (m_Instance != null)
			{
				Object.Destroy(this);
				return;
			}
			m_Instance = this;
		}

		private void OnDestroy()
		{
			if (m_Instance == this)
			{
				m_Instance = null;
			}
		}

		/// <summary>
		/// Skips all setup in enhance or chara-voice play. Update checks the same flags, so the
		/// window fields stay unset in those modes.
		/// </summary>
		private void Start()
		{
			if (CAdv.m_IsEnhanceAdv || CAdv.m_bCharaVoicePlay)
			{
				return;
			}
			m_WindowTrans = CResource.LoadPrefabTrans("Window_Message.prefab", "Window_Message", m_SafeArea, UtDefine.EAssetBundleType.UI_Adv);
			m_WindowRectTrans = m_WindowTrans.GetComponent<RectTransform>();
			CCanvasOrder.SetPriority(this.m_WindowTrans, (CCanvasOrder.EPriority)(CGameWork.m_AdvPriority + 100));
			string parent = "Panel/Content_Message/";
			m_NameTMP = m_WindowTrans.Find(parent + "Text_Name").GetComponent<TMPro.TextMeshProUGUI>();
			GameObject maskObj = m_WindowTrans.Find(parent + "Text_Message_Mask").gameObject;
			// The Mask clips the text to the mask area while _MesMoveLine and MesOut move it
			// upward.
			if (!maskObj.GetComponent<Mask>())
			{
				maskObj.AddComponent<Mask>();
			}
			m_MesTrans = m_WindowTrans.Find(parent + "Text_Message_Mask/Text_Message");
			m_MesTMP = m_MesTrans.GetComponent<TMPro.TextMeshProUGUI>();
			m_MesTMPEx = m_MesTrans.GetComponent<CTextMeshProExtension>();
			m_CursorTrans = m_WindowTrans.Find(parent + "cursor");
			m_CursorTrans.gameObject.SetActive(false);
			m_MojiSendBtnTrans = m_WindowTrans.Find(parent + "MojiSendBtn");
			if (m_WindowTrans.Find(parent + "Voice_Icon") != null)
			{
				m_VoiceIcon = m_WindowTrans.Find(parent + "Voice_Icon").gameObject;
				m_VoiceIcon.SetActive(false);
			}
			m_MesTMPEx.SetText("");
			m_NameTMP.text = "";
			m_bodytext = "";
			m_ClearFlag = true;
			m_MesMoveLinePosY = 0f;
			string playerName = GetPlayerName();
			// The escaped name is stored as the "name" insert string, which _MesToCharaPattern
			// reads back when it expands "string=name".
			playerName = CString.TagEscape(playerName);
			m_MesTMPEx.AddInsertString("name", playerName);
			m_MesTMPEx.AddFuncString("hono", GetHonoFunc);
			// The move helper and the real rect both start at the closed position, so the first
			// Move slides from there.
			m_WindowsPosY.Init(-400f);
			CGameObjCtr.SetRectTransformPosY(m_WindowRectTrans, -400f);
			if (CAdv.m_bCharaJoiningPlay)
			{
				m_MesSpeed = 5f;
			}
			m_IsMesOut = false;
			m_BtnCtr.Initialize(this.m_CanvasRectTrans);
			m_AutoBtnObj = m_WindowTrans.Find(parent + "Btn_Auto").gameObject;
			m_BtnCtr.AddButton("AutoBtnKey", m_AutoBtnObj, _PushButton);
			m_AutoBtnObj.SetActive(false);
			// The send button also gets a release handler, _UpButton, which ends fast mode, and
			// _OnButton, which starts it.
			m_BtnCtr.AddButton("SendBtnKey", m_MojiSendBtnTrans.gameObject, _PushButton, null, _UpButton, null, _OnButton);
		}

		private void Update()
		{
			if (!CAdv.m_IsEnhanceAdv && !CAdv.m_bCharaVoicePlay)
			{
				m_BtnCtr.Update();
				_VoiceIconUpdate();
				if (m_WindowsPosY.Update())
				{
					CGameObjCtr.SetRectTransformPosY(m_WindowRectTrans, m_WindowsPosY.GetPos());
				}
				// Keeps the auto button's visibility in step with auto mode every frame.
				if (CAdvMenu.IsAutoMode() && !m_AutoBtnObj.activeInHierarchy)
				{
					m_AutoBtnObj.SetActive(true);
				}
				else if (!CAdvMenu.IsAutoMode() && m_AutoBtnObj.activeInHierarchy)
				{
					m_AutoBtnObj.SetActive(false);
				}
				switch (m_Seq)
				{
				default:
				case ESeq.None:
				case ESeq.NextCom:
					break;
				case ESeq.MesDrawing:
					// Holds the reveal while a slide-out or line-scroll tween is moving the text.
					if (DOTween.IsTweening(m_MesTrans))
					{
						break;
					}
					// A finished reveal counts only when no full-screen message is running or that
					// message has also finished.
					if (_SetDrawString() && (CAdvMesScreen.GetSeq() == CAdvMesScreen.ESeq.None || CAdvMesScreen.IsNextJudge()))
					{
						m_AutoWaitTime = 0f;
						m_bNextJudge = true;
						m_Seq = ESeq.NextCom;
					}
					break;
				case ESeq.MesSendWait:
					if (CAdvMenu.IsAutoMode())
					{
						// Adds 1/fps each frame, so at 60 fps every frame adds about 0.0167 s to
						// the wait.
						m_AutoWaitTime += 1f / CSystem.GetFps();
						// Fast or shift mode ends the wait on the first frame.
						if (m_AutoWaitTime >= CGameOption.GetAutoWaitTime(CGameWork.m_OptionData.m_AutoWait) || CAdvMenu.IsFastMode() || CAdv.IsShiftMode())
						{
							m_AutoWaitTime = 0f;
							m_bEndJudge = true;
						}
					}
					break;
				}
			}
		}

		public static void Set(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
        {
			m_Instance?._Set(i_ChrIdx, i_Name, i_Mes, i_Voice);
		}

		/// <summary>
		/// Starts a new line. If the speaker matches the previous one (by bust index, or by name
		/// when there is no bust) and no slide-out has run yet, it hands over to MesOut. MesOut
		/// slides the old text away and calls back here with m_IsMesOut true, so this second pass
		/// goes through. It then logs the line, resets the state, parses the text and starts
		/// drawing.
		/// </summary>
		private void _Set(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			// Set before the possible early return to MesOut, so the flag is already true while
			// the slide-out runs. It is cleared below and set again after parsing.
			if (CAdv.m_bCharaJoiningPlay && !m_bNextJudge)
			{
				m_bNextJudge = true;
			}
			CAdvBust bust = CAdvBustMgr.GetBust(i_ChrIdx[0]);
			if (bust != null && m_PreIndex == bust.m_Index && !m_IsMesOut)
			{
				StartCoroutine(MesOut(i_ChrIdx, i_Name, i_Mes, i_Voice));
				return;
			}
			if (m_PreIndex == -1 && m_PreName == i_Name && !m_IsMesOut) 
			{
				StartCoroutine(MesOut(i_ChrIdx, i_Name, i_Mes, i_Voice));
				return;
			}
			if (m_PreName != i_Name)
			{
				m_PreName = i_Name;
			}
			// The log gets the message before the alignment tag and dash styling are added.
			CAdvLog.AddLog(i_Name, i_Mes);
			if (bust != null)
			{
				m_PreIndex = bust.m_Index;
			}
			else
			{
				m_PreIndex = -1;
			}
			if (m_IsMesOut)
			{
				m_IsMesOut = false;
			}
			// Snaps the text back to its resting Y with a 0.01 s tween, undoing any line scroll.
			if (m_MesTrans.localPosition.y != m_MesDefaultPosY)
			{
				m_MesTrans.DOLocalMoveY(m_MesDefaultPosY, 0.01f);
			}
			m_MesMoveLinePosY = 0f;
			// After Add-built text, this sets the flag again so that Clear below also empties the
			// pattern list, because _Clear clears only while m_ClearFlag is true.
			if (!m_ClearFlag)
			{
				m_ClearFlag = true;
				m_bodytext = "";
			}
			Clear();
			m_bNextJudge = false;
			m_bEndJudge = false;
			m_bMesAllDraw = false;
			m_NameString = i_Name;
			m_NameTMP.text = i_Name;
			m_DrawString.Clear();
			m_MesTMPEx.SetText("");
			m_DrawPoint = 0;
			m_PreDrawPoint = 0;
			m_FlowProgressTime = 0f;
			m_DoOriginal = false;
			// The alignment is used once: a right or center tag is put in front of the message,
			// and the setting goes back to Left.
			if (line1Align == mesAlign.Right)
			{
				i_Mes = i_Mes.Insert(0, "<align=\"right\">");
			}
			else if (line1Align == mesAlign.Center)
			{
				i_Mes = i_Mes.Insert(0, "<align=\"center\">");
			}
			if (line1Align != mesAlign.Left)
			{
				line1Align = mesAlign.Left;
			}
			m_MojiSendBtnTrans.gameObject.SetActive(value: true);
			i_Mes = _MesCorrect(i_Mes);
			_MesToCharaPattern(i_Mes);
			// Slides the window open toward Y 0.
			m_WindowsPosY.Move(0f, 8, CCounter.EType.Decele);
			if (CAdv.m_bCharaJoiningPlay && !m_bNextJudge)
			{
				m_bNextJudge = true;
			}
			CAdvBustMgr.SetTalkChara(i_ChrIdx);
			m_Seq = ESeq.MesDrawing;
		}

		/// <summary>
		/// In shift mode it waits 0.1 s without any animation. Otherwise it puts back the name and
		/// text saved by the last _Clear, slides the text up over 0.3 s, snaps it back and clears
		/// it. Then it calls _Set again, which now skips the slide-out because m_IsMesOut is true.
		/// </summary>
		private System.Collections.IEnumerator MesOut(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			if (CAdv.IsShiftMode())
			{
				yield return new WaitForSeconds(0.1f);
				m_IsMesOut = true;
            }
			else
			{
				m_NameTMP.text = m_PreName;
				m_MesTMP.text = m_PreMes;
				m_MesTrans.DOLocalMoveY(m_MesOutPosY, 0.3f).SetEase(Ease.InCubic);
				yield return new WaitForSeconds(0.3f);
				m_MesTrans.DOLocalMoveY(m_MesDefaultPosY, 0f);
				Clear();
				m_IsMesOut = true;
			}
			m_PreIndex = i_ChrIdx[0];
			m_Instance?._Set(i_ChrIdx, i_Name, i_Mes, i_Voice);
		}

		public static void SetFullScreen(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			m_Instance?._SetFullScreen(i_ChrIdx, i_Name, i_Mes, i_Voice);
		}

		/// <summary>
		/// Resets the same flags as _Set but gives the text to CAdvMesScreen instead of parsing it
		/// here. Entering MesDrawing makes Update wait for CAdvMesScreen to finish too.
		/// </summary>
		private void _SetFullScreen(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			m_bNextJudge = false;
			m_bEndJudge = false;
			m_bMesAllDraw = false;
			m_ClearFlag = true;
			m_NameString = i_Name;
			m_NameTMP.text = i_Name;
			m_DrawString.Clear();
			m_MesTMPEx.SetText("");
			m_DrawPoint = 0;
			m_PreDrawPoint = 0;
			m_FlowProgressTime = 0f;
			m_DoOriginal = false;
			if (line1Align == mesAlign.Right)
			{
				i_Mes = i_Mes.Insert(0, "<align=\"right\">");
			}
			else if (line1Align == mesAlign.Center)
			{
				i_Mes = i_Mes.Insert(0, "<align=\"center\">");
			}
			if (line1Align != mesAlign.Left)
			{
				line1Align = mesAlign.Left;
			}
			m_MojiSendBtnTrans.gameObject.SetActive(value: true);
			CAdvMesScreen.Set(i_Mes, i_Voice);
			CAdvBustMgr.SetTalkChara(i_ChrIdx);
			m_Seq = ESeq.MesDrawing;
		}

		public static void Add(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			m_Instance?._Add(i_ChrIdx, i_Name, i_Mes, i_Voice);
		}

		/// <summary>
		/// Appends text to the current message. The first Add after a Set clears everything, and
		/// later Adds keep the earlier patterns. The reveal starts at the count of characters
		/// already in m_bodytext, and m_DoOriginal makes the first step rebuild the whole string.
		/// </summary>
		private void _Add(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
		{
			CAdvBust bust = CAdvBustMgr.GetBust(i_ChrIdx[0]);
			if (bust != null)
			{
				m_PreIndex = bust.m_Index;
			}
			if (m_IsMesOut)
			{
				m_IsMesOut = false;
			}
			if (m_ClearFlag)
			{
				m_bodytext = "";
				m_DrawPoint = 0;
				// m_ClearFlag is still true here, so this Clear also empties the pattern list.
				Clear();
				m_ClearFlag = false;
			}
			m_bNextJudge = false;
			m_bEndJudge = false;
			m_bMesAllDraw = false;
			m_NameString = i_Name;
			m_NameTMP.text = i_Name;
			m_DrawPoint = m_bodytext.Length;
			m_PreDrawPoint = 0;
			// A non-zero start point is rebuilt in full on the first frame, so the shown text
			// includes the appended characters.
			m_FlowProgressTime = (m_DrawPoint != 0) ? float.MaxValue : 0f;
			m_FirstDraw = true;
			m_DoOriginal = m_DrawPoint != 0;
			m_MojiSendBtnTrans.gameObject.SetActive(value: true);
			_MesToCharaPattern(i_Mes);
			m_WindowsPosY.Move(0f, 8, CCounter.EType.Decele);
			CAdvBustMgr.SetTalkChara(i_ChrIdx);
			m_Seq = ESeq.MesDrawing;
		}

		/// <summary>
		/// Kills any running tween, scrolls one line at once, then waits 1000 ms. The delay holds
		/// back only the returned Task, not the scroll.
		/// </summary>
		private async Task AutoMoveLine()
		{
			if (DOTween.IsTweening(m_MesTrans))
			{
				m_MesTrans.DOKill();
			}
			_MesMoveLine();
			await Task.Delay(1000);
		}

		public static void MesMoveLine()
		{
			m_Instance?._MesMoveLine();
		}

		/// <summary>
		/// Killing the running tween lets the new target start from the current position. The
		/// offset builds up: the first call goes to 66.5 and the second to 153, each over 0.2 s.
		/// _Set and _Clear reset the offset to 0.
		/// </summary>
		private void _MesMoveLine()
		{
			if (DOTween.IsTweening(m_MesTrans))
			{
				m_MesTrans.DOKill();
			}
			m_MesMoveLinePosY += m_MesMoveLineMovement;
			m_MesTrans.DOLocalMoveY(m_MesDefaultPosY + m_MesMoveLinePosY, 0.2f).SetEase(Ease.OutCirc);
		}

		public static void SetHidden(bool i_bSw)
		{
			m_Instance?._SetHidden(i_bSw);
		}

		/// <summary>
		/// true hides the whole window object, and false shows it.
		/// </summary>
		private void _SetHidden(bool i_bSw)
		{
			m_WindowTrans.gameObject.SetActive(!i_bSw);
		}

        /// <summary>
        /// Called every frame in MesDrawing; returns true once every pattern has been revealed. On
        /// the first frame of a line it picks char_draw_time. Fast mode, shift mode or a zero time
        /// show the whole text at once. Otherwise, once m_FlowProgressTime reaches char_draw_time,
        /// one step moves m_DrawPoint to the next Normal item and resets the timer, so with a
        /// positive time there is at most one step per frame.
        /// </summary>
        private bool _SetDrawString()
        {
            // Nominal frame length; at 60 fps it is about 0.0167 s.
            frame_time = 1f / CSystem.GetFps();
            if (m_PreDrawPoint == 0)
            {
                if (m_MesSpeed != -1f)
                {
                    if ((int)m_MesSpeed == m_MesSpeed)
                    {
                        char_draw_time = CGameOption.GetTextSpeedTime((int)m_MesSpeed);
                    }
                    else
                    {
                        char_draw_time = m_MesSpeed;
                    }
                }
                else
                {
                    char_draw_time = CGameOption.GetTextSpeedTime(CAdvMenu.IsAutoMode() ? CGameWork.m_OptionData.m_AutoSpeed : CGameWork.m_OptionData.m_TextSpeed);
                }
            }
            while (true)
            {
                // The shortcut joins every pattern string, tags included, and reports the line as
                // done right away.
                if (CAdvMenu.IsFastMode() || CAdv.IsShiftMode() || char_draw_time == 0f)
                {
                    string allText = "";
                    foreach (CMojiPtn mojiPtn in m_MojiPtnList)
                    {
                        allText += mojiPtn.m_String;
                    }
                    m_MesTMPEx.SetText(allText);
                    return true;
                }
                if (!(m_FlowProgressTime >= char_draw_time))
                {
                    break;
                }
                m_FlowProgressTime = 0f;
                if (m_DrawPoint >= m_MojiPtnList.Count)
                {
                    break;
                }
                // The send button was pressed mid-line. Jumping to the last item means the advance
                // below reaches Count, and the alpha tag is then stripped.
                if (m_bMesAllDraw && m_DrawPoint != 0)
                {
                    m_DrawPoint = m_MojiPtnList.Count - 1;
                }
                if (m_DoOriginal)
                {
                    m_DrawString.Clear();
                }
                // Full build. Items up to m_DrawPoint are added as they are, and "<alpha=#00>"
                // goes in front of the first hidden Normal character. The hidden rest stays
                // transparent but still takes its place in the TMP layout.
                if (m_DrawPoint == 0 || m_DoOriginal)
                {
                    bool alphaInserted = false;
                    bool inRuby = false;
                    int rubyBaseCount = 0;
                    int rubyInsertPos = 0;
                    int rubyLength = 0;
                    bool rubyPartial = false;
                    for (int i = 0; i < m_MojiPtnList.Count; i++)
                    {
                        if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRuby)
                        {
                            inRuby = true;
                            rubyBaseCount = 0;
                            rubyLength = m_MojiPtnList[i].m_RubyStr.Length;
                            rubyInsertPos = m_DrawString.Length;
                            rubyInsertPos += "<ruby=".Length;
                        }
                        else if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRubyEnd)
                        {
                            inRuby = false;
                        }
                        else if (m_MojiPtnList[i].m_MojiType == EMojiType.TagDash)
                        {
                            m_DrawPoint++;
                        }
                        else if (m_MojiPtnList[i].m_MojiType == EMojiType.TagDashEnd)
                        {
                            m_DrawPoint--;
                        }
                        if (i < m_DrawPoint + 1)
                        {
                            m_DrawString.Append(m_MojiPtnList[i].m_String);
                            // Counts the items added since the last ruby opening tag, including
                            // that tag, for the reading's share below.
                            rubyBaseCount++;
                        }
                        else
                        {
                            if (m_FirstDraw)
                            {
                                // The transparency tag is inserted once, before the first hidden
                                // character.
                                if (!alphaInserted && i >= m_DrawPoint + 1 && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                                {
                                    m_DrawString.Append("<alpha=#00>");
                                    alphaInserted = true;
                                }
                                // The first hidden character falls inside a ruby block, so the
                                // reading should be only partly visible.
                                if (i == m_DrawPoint + 1 && inRuby && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                                {
                                    rubyPartial = true;
                                }
                            }
                            else
                            {
                                if (!alphaInserted && i >= m_DrawPoint + 1 && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                                {
                                    m_DrawString.Append("<alpha=#00>");
                                    alphaInserted = true;
                                }
                                if (i == m_DrawPoint + 1 && inRuby && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                                {
                                    rubyPartial = true;
                                }
                            }
                            // Shows the same share of the ruby reading as of its base characters.
                            // For example, with a 6-character reading, 3 base characters and a
                            // count of 2 (the tag plus one character), the offset is 6 × 2 / 3 =
                            // 4. The later insert is made first so that rubyInsertPos, which sits
                            // just after "<ruby=", stays valid.
                            if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRubyEnd)
                            {
                                if (rubyPartial && m_MojiPtnList[i].m_RubyBaseMojiCount > 0)
                                {
                                    int rubyOffset = (int)((float)rubyLength * (float)rubyBaseCount / m_MojiPtnList[i].m_RubyBaseMojiCount);
                                    m_DrawString.Insert(rubyInsertPos + rubyOffset, "\\<alpha=#00\\>");
                                    m_DrawString.Insert(rubyInsertPos, "\\<alpha=#FF\\>");
                                }
                                m_DrawString.Append(m_MojiPtnList[i].m_String);
                            }
                            else if (m_MojiPtnList[i].m_MojiType != EMojiType.TagAlpha && m_MojiPtnList[i].m_MojiType != EMojiType.TagColor && m_MojiPtnList[i].m_MojiType != EMojiType.TagColorEnd)
                            {
                                m_DrawString.Append(m_MojiPtnList[i].m_String);
                            }
                        }
                    }
                }
                // Moves to the next Normal item, skipping tags, or stops at Count.
                while (true)
                {
                    m_DrawPoint++;
                    if (m_DrawPoint == m_MojiPtnList.Count)
                    {
                        break;
                    }
                    if (m_MojiPtnList[m_DrawPoint].m_MojiType == EMojiType.Normal)
                    {
                        break;
                    }
                }
            }
            // First frame: sets the rebuilt text and reads back what the extension holds as
            // m_BuildedText for later alpha moves.
            if (m_PreDrawPoint == 0)
            {
                m_PreDrawPoint = m_DrawPoint;
                m_MesTMPEx.SetText(m_DrawString.ToString());
                m_BuildedText = m_MesTMPEx.GetTMPText();
            }
            else if (m_bMesAllDraw)
            {
                m_PreDrawPoint = m_DrawPoint;
                _MesAllDraw();
                m_MesTMPEx.SetTextOnly(m_BuildedText);
                m_BuildedText = m_MesTMPEx.GetTMPText();
            }
            else if (m_PreDrawPoint != m_DrawPoint && !m_DoOriginal)
            {
                m_PreDrawPoint = m_DrawPoint;
                _MesNextAlpha();
                m_MesTMPEx.SetTextOnly(m_BuildedText);
                m_BuildedText = m_MesTMPEx.GetTMPText();
            }
            else if (m_PreDrawPoint != m_DrawPoint && m_DoOriginal)
            {
                m_PreDrawPoint = m_DrawPoint;
                _MesNextAlpha();
                m_MesTMPEx.SetText(m_DrawString.ToString());
            }
            else
            {
                m_FlowProgressTime += frame_time;
                return m_PreDrawPoint >= m_MojiPtnList.Count;
            }
            // Decides how the next step draws. A ruby or color tag just ahead switches to full
            // rebuilds. Passing the end of a ruby block, or two items past the end of a color
            // block, switches back to alpha moves and takes a fresh m_BuildedText. A dash end just
            // ahead skips two items.
            if (m_DrawPoint + 1 < m_MojiPtnList.Count)
            {
                if (!m_DoOriginal && m_DrawPoint == 0 && m_MojiPtnList[m_DrawPoint].m_MojiType == EMojiType.TagRuby)
                {
                    m_DoOriginal = true;
                    m_DrawPoint++;
                }
                if (!m_DoOriginal && m_MojiPtnList[m_DrawPoint + 1].m_MojiType == EMojiType.TagRuby)
                {
                    m_DoOriginal = true;
                }
                else if (m_DoOriginal && m_DrawPoint > 0 && m_MojiPtnList[m_DrawPoint - 1].m_MojiType == EMojiType.TagRubyEnd)
                {
                    m_DoOriginal = false;
                    m_BuildedText = m_MesTMPEx.GetTMPText();
                }
                else if ((!m_DoOriginal && m_MojiPtnList[m_DrawPoint + 1].m_MojiType == EMojiType.TagColor) || (m_DrawPoint == 0 && m_MojiPtnList[m_DrawPoint].m_MojiType == EMojiType.TagColor))
                {
                    m_DoOriginal = true;
                }
                else if (m_DrawPoint > 1 && m_DoOriginal && m_MojiPtnList[m_DrawPoint - 2].m_MojiType == EMojiType.TagColorEnd)
                {
                    m_DoOriginal = false;
                    m_BuildedText = m_MesTMPEx.GetTMPText();
                }
                else if (m_MojiPtnList[m_DrawPoint + 1].m_MojiType == EMojiType.TagDashEnd)
                {
                    m_DrawPoint += 2;
                }
            }
            m_FlowProgressTime += frame_time;
            return m_PreDrawPoint >= m_MojiPtnList.Count;
        }

        /// <summary>
        /// Finds the first "&lt;alpha=#00&gt;", removes every copy, and puts one back before the
        /// next visible character, skipping tags and any characters inside a "size=50%" block. For
        /// example, "ab&lt;alpha=#00&gt;cd" becomes "abc&lt;alpha=#00&gt;d". With
        /// "a&lt;alpha=#00&gt;b&lt;size=50%&gt;xy&lt;/size&gt;c", the text "bxy" is shown together.
        /// Nothing happens when the tag is absent.
        /// </summary>
        private void _MesNextAlpha()
		{
			int pos = m_BuildedText.IndexOf("<alpha=#00>") + 1;
			int tagStart = pos + 1;
			if (pos >= m_BuildedText.Length || pos == 0)
			{
				return;
			}
			bool inTag = false;
			bool inSmallSize = false;
			m_BuildedText = m_BuildedText.Replace("<alpha=#00>", "");
			for (; pos < m_BuildedText.Length; pos++)
			{
				if (!inTag)
				{
					if (m_BuildedText[pos] == '<')
					{
						inTag = true;
						tagStart = pos + 1;
						continue;
					}
					if (inSmallSize)
					{
						continue;
					}
					break;
				}
				if (m_BuildedText[pos] == '>')
				{
					inTag = false;
					if (m_BuildedText.Substring(tagStart, pos - tagStart) == "size=50%")
					{
						inSmallSize = true;
					}
					if (m_BuildedText.Substring(tagStart, pos - tagStart) == "/size")
					{
						inSmallSize = false;
					}
				}
			}
			// The tag is not put back at the end of the text or once every pattern has been drawn.
			if (pos != m_BuildedText.Length && m_PreDrawPoint < m_MojiPtnList.Count)
			{
				m_BuildedText = m_BuildedText.Insert(pos, "<alpha=#00>");
			}
		}

		/// <summary>
		/// Removes every transparency tag so that the whole text shows.
		/// </summary>
		private void _MesAllDraw()
		{
			m_BuildedText = m_BuildedText.Replace("<alpha=#00>", "");
		}

		/// <summary>
		/// Splits the message into patterns. Each known "&lt;...&gt;" tag becomes one item, and the
		/// index jumps past it: for "&lt;color=#f00&gt;a", i goes from 0 to 11 and the loop moves
		/// it onto 'a'. An unknown tag, or a '&lt;' with no '&gt;', becomes a Normal '&lt;' and the
		/// rest is read character by character. Characters expanded from names or functions are not
		/// added to m_bodytext or to the ruby base count.
		/// </summary>
		private void _MesToCharaPattern(string i_Mes)
		{
			int baseMojiCount = 0;
			int length = i_Mes.Length;
			for (int i = 0; i < length; i++)
			{
				string moji = i_Mes.Substring(i, 1);
				CMojiPtn cMojiPtn = new CMojiPtn();
				bool isNormal = false;
				if (moji == "<")
				{
					int tagEnd = i_Mes.IndexOf(">", i);
					if (tagEnd != -1)
					{
						string tag = i_Mes.Substring(i + 1, tagEnd - (i + 1));
						if (tag.StartsWith("color="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagColor;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("/color"))
						{
							cMojiPtn.m_MojiType = EMojiType.TagColorEnd;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("alpha="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagAlpha;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("size="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagSize;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("/size"))
						{
							cMojiPtn.m_MojiType = EMojiType.TagSizeEnd;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("ruby="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagRuby;
							cMojiPtn.m_String = "<" + tag + ">";
							cMojiPtn.m_RubyStr = tag.Substring("ruby=".Length);
							baseMojiCount = 0;
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("/ruby"))
						{
							cMojiPtn.m_MojiType = EMojiType.TagRubyEnd;
							cMojiPtn.m_String = "<" + tag + ">";
							// Stores how many Normal characters lay between the ruby tags, which
							// _SetDrawString uses to share out the reading.
							cMojiPtn.m_RubyBaseMojiCount = baseMojiCount;
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("style="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagDash;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("/style"))
						{
							cMojiPtn.m_MojiType = EMojiType.TagDashEnd;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("align="))
						{
							cMojiPtn.m_MojiType = EMojiType.TagAlign;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("/align"))
						{
							cMojiPtn.m_MojiType = EMojiType.TagAlignEnd;
							cMojiPtn.m_String = "<" + tag + ">";
							m_MojiPtnList.Add(cMojiPtn);
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("string="))
						{
							// Expands the stored player name into one item per character;
							// zero-width spaces become TagEscape items.
							if (tag == "string=name")
							{
								string insertString = m_MesTMPEx.GetInsertString("name");
								for (int j = 0; j < insertString.Length; j++)
								{
									if (j != 0)
									{
										cMojiPtn = new CMojiPtn();
									}
									cMojiPtn.m_String = insertString.Substring(j, 1);
									if (cMojiPtn.m_String == "\u200b")
									{
										cMojiPtn.m_MojiType = EMojiType.TagEscape;
									}
									else
									{
										cMojiPtn.m_MojiType = EMojiType.Normal;
									}
									m_MojiPtnList.Add(cMojiPtn);
								}
							}
							else
							{
								cMojiPtn.m_MojiType = EMojiType.TagString;
								cMojiPtn.m_String = "<" + tag + ">";
								m_MojiPtnList.Add(cMojiPtn);
							}
							i += tag.Length + 1;
						}
						else if (tag.StartsWith("strfunc="))
						{
							int prefixLength = "strfunc=".Length;
							List<string> paramArg = CTmpeString.GetParamArg(tag.Substring(prefixLength, tag.Length - prefixLength));
							// A "hono" function is resolved here into plain characters; other
							// functions stay as one TagString item.
							if (paramArg[0] == "hono")
							{
								string hono = GetHono(paramArg[1]);
								for (int k = 0; k < hono.Length; k++)
								{
									if (k != 0)
									{
										cMojiPtn = new CMojiPtn();
									}
									cMojiPtn.m_String = hono.Substring(k, 1);
									cMojiPtn.m_MojiType = EMojiType.Normal;
									m_MojiPtnList.Add(cMojiPtn);
								}
							}
							else
							{
								cMojiPtn.m_MojiType = EMojiType.TagString;
								cMojiPtn.m_String = "<" + tag + ">";
								m_MojiPtnList.Add(cMojiPtn);
							}
							i += tag.Length + 1;
						}
						else
						{
							isNormal = true;
						}
					}
					else
					{
						isNormal = true;
					}
				}
				else
				{
					isNormal = true;
				}
				if (isNormal)
				{
					cMojiPtn.m_MojiType = EMojiType.Normal;
					cMojiPtn.m_String = moji;
					baseMojiCount++;
					m_bodytext += cMojiPtn.m_String;
					m_MojiPtnList.Add(cMojiPtn);
				}
			}
		}
		/// <summary>
		/// Falls back to a fixed default name when the stored name is empty.
		/// </summary>
		public static string GetPlayerName()
		{
			string name = CGameWork.m_PlayerData.m_Name;
			if (name == "")
			{
				name = "連理";
			}
			return name;
		}

		public static void GetHonoFunc(string i_Value, CTextMeshProExtension i_Expans)
		{
			string hono = GetHono(i_Value);
			i_Expans.SetFuncStringReturn(hono);
		}

		/// <summary>
		/// Picks between two forms written as "first,second": the first when m_Sex is 0 and the
		/// second otherwise. Input without a comma is returned whole. Only the first comma splits,
		/// so "a,b,c" gives "a" or "b,c".
		/// </summary>
		public static string GetHono(string i_Value)
		{
			string value = "";
			int separator = i_Value.IndexOf(',');
			if (separator == -1)
			{
				value = i_Value;
			}
			else
			{
				string firstValue = i_Value.Substring(0, separator);
				string secondValue = i_Value.Substring(separator + 1);
				value = ((CGameWork.m_PlayerData.m_Sex != 0) ? secondValue : firstValue);
			}
			return value;
		}

		public static void SetEndWait()
		{
			m_Instance?._SetEndWait();
		}

		/// <summary>
		/// Shows the cursor and enters MesSendWait. There Update runs the auto timer, and the send
		/// button sets m_bEndJudge.
		/// </summary>
		private void _SetEndWait()
		{
			if ((bool)m_CursorTrans)
			{
				m_CursorTrans.gameObject.SetActive(value: true);
			}
			m_Seq = ESeq.MesSendWait;
		}

		public static void MesWindowOpen()
		{
			m_Instance?._MesWindowOpen();
		}

		private void _MesWindowOpen()
		{
			m_WindowsPosY.Move(0f, 8, CCounter.EType.Decele);
		}

		public static void MesWindowClose() 
		{
			m_Instance?._MesWindowClose(); 
		}

        private void _MesWindowClose()
        {
            m_WindowsPosY.Move(WINDOW_DEFAULT_POS, 8, CCounter.EType.Decele);
        }

        public static void Clear(bool ClearFlag = true) 
		{
			m_Instance?._Clear(ClearFlag); 
		}

        /// <summary>
        /// Always clears both judge flags, hides the cursor, sets the state to None, and saves the
        /// shown name and text for MesOut and MesRestore. The content is emptied only when both
        /// m_ClearFlag and the argument are true.
        /// </summary>
        private void _Clear(bool ClearFlag)
        {
            m_bNextJudge = false;
            m_bEndJudge = false;
            m_PreName = m_NameTMP.text;
            m_PreMes = m_MesTMP.text;
            if (m_ClearFlag && ClearFlag)
            {
                m_NameString = "";
                m_NameTMP.text = "";
                m_DrawString.Clear();
                m_MesTMP.text = "";
                m_MojiPtnList.Clear();
                m_MesMoveLinePosY = 0f;
            }
            m_CursorTrans.gameObject.SetActive(value: false);
            m_Seq = ESeq.None;
        }

		/// <summary>
		/// Handled in order: fast mode ends fast and auto mode; auto mode ends auto; an open menu
		/// slides out. Only then does the send button act, ending the wait in MesSendWait or asking
		/// for the full draw in MesDrawing. In chara-joining play, CAdv.SetEnd(60) is also called
		/// first.
		/// </summary>
		private void _PushButton(CButton i_Btn)
		{
			if (CAdv.m_bCharaJoiningPlay)
			{
				CAdv.SetEnd(60);
			}
			if (CAdvMenu.IsFastMode())
			{
				CAdvMenu.SetAutoModeEnd();
				CAdvMenu.SetFastModeEnd();
				return;
			}
			if (CAdvMenu.IsAutoMode())
			{
				CAdvMenu.SetAutoModeEnd();
				return;
			}
			if (CAdvMenu.GetMenuSlide())
			{
				CAdvMenu.SetMenuSlideOut();
				return;
			}
			if (i_Btn.m_Key == "SendBtnKey" && !CAdvMenu.IsAutoMode())
			{
				if (m_Seq == ESeq.MesSendWait)
				{
					m_bEndJudge = true;
				}
				else if (m_Seq == ESeq.MesDrawing)
				{
					m_bMesAllDraw = true;
				}
				if (CAdvMesScreen.GetSeq() == CAdvMesScreen.ESeq.MesDrawing)
				{
					CAdvMesScreen.MesAllDraw();
				}
			}
		}

		private void _OnButton(CButton i_Btn)
		{
			if (!CAdvMenu.IsFastMode())
			{
				CAdvMenu.SetFastMode();
			}
		}

		private void _UpButton(CButton i_Btn, UnityEngine.EventSystems.PointerEventData i_EventData)
		{
			if (CAdvMenu.IsFastMode())
			{
				CAdvMenu.SetFastModeEnd();
			}
		}

		public static void SetMesAlign(int _line = 1, mesAlign _align = mesAlign.Left) 
		{ 
			m_Instance._SetMesAlign(_line, _align); 
		}

		private void _SetMesAlign(int _line, mesAlign _align)
		{
			switch (_line)
			{
			case 1:
				line1Align = _align;
				break;
			case 2:
				line2Align = _align;
				break;
			}
		}

		/// <summary>
		/// Shows the icon only while a voice is playing and a message is active. Checking the
		/// current state first avoids calling SetActive every frame.
		/// </summary>
		private void _VoiceIconUpdate()
		{
			if ((bool)m_VoiceIcon)
			{
				if (CAdvVoice.IsPlaying() && m_Seq != ESeq.None)
				{
					if (!m_VoiceIcon.activeInHierarchy)
					{
						m_VoiceIcon.SetActive(value: true);
					}
				}
				else if (m_VoiceIcon.activeInHierarchy)
				{
					m_VoiceIcon.SetActive(value: false);
				}
			}
		}

		public static void SetMesSpeed(float _speed)
		{
			m_Instance?._SetMesSpeed(_speed);
		}

		private void _SetMesSpeed(float _speed)
		{
			m_MesSpeed = _speed;
		}

		/// <summary>
		/// Returns -1 while the option-based speed is in use.
		/// </summary>
		public static float GetMesSpeed()
		{
			return m_Instance.m_MesSpeed;
		}

		public static void MesRestore()
		{
			m_Instance?._MesRestore();
		}

		/// <summary>
		/// Puts back the name and text saved by the last _Clear unless the saved text is empty. The
		/// pattern list is not changed.
		/// </summary>
		private void _MesRestore()
		{
			if (!(m_PreMes == ""))
			{
				m_NameTMP.text = m_PreName;
				m_MesTMP.text = m_PreMes;
			}
		}

		/// <summary>
		/// Turns "&amp;amp;" into "&amp;", removes "0a" and "0d", and wraps each run of "―" in a
		/// dash style tag. For "a――b", the tags go in at 3 and 1, giving
		/// "a&lt;style=Dash&gt;――&lt;/style&gt;b". Then i moves from 3 to 23, just past the 20
		/// inserted tag characters, before the next search.
		/// </summary>
		private string _MesCorrect(string _mes) 
		{
			_mes = _mes.Replace("&amp;", "&");
			_mes = _mes.Replace("0a", "");
			_mes = _mes.Replace("0d", "");
			for (int i = 0; i != -1 || i > _mes.Length; i += 20)
			{
				int dashStart = _mes.IndexOf("―", i);
				if (dashStart == -1)
				{
					break;
				}
				i = dashStart + 1;
				for (; i < _mes.Length && _mes[i] == '―'; i++)
				{
				}
				if (i == -1)
				{
					_mes = _mes.Insert(dashStart, "<style=Dash>");
					break;
				}
				_mes = _mes.Insert(i, "</style>");
				_mes = _mes.Insert(dashStart, "<style=Dash>");
			}
			return _mes;
		}

		public static void MesButtonOn()
		{
			m_Instance._MesButtonOn();
		}

		/// <summary>
		/// Shows the send button again.
		/// </summary>
		private void _MesButtonOn()
		{
			m_MojiSendBtnTrans.gameObject.SetActive(value: true);
		}
	}
}
