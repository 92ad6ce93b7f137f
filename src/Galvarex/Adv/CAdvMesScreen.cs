/*
 * Reveals adventure message text character by character in a full-screen message window loaded
 * from a prefab, and reports progress through static flags. Set splits a message into a list of
 * character and tag patterns; while the sequence is MesDrawing, Update calls _SetDrawString each
 * frame, which builds TextMeshPro text with an alpha-00 marker hiding everything past the reveal
 * point and moves that marker forward one character per char_draw_time. When every pattern is
 * shown, IsNextJudge turns true and the sequence becomes NextCom. SetEndWait then shows the cursor
 * and enters MesSendWait, where the send key in _PushButton or, in auto mode, a timer raises
 * IsEndJudge. Clear resets the state and empties the pattern list, which Set only appends to; the
 * static methods forward to the single instance kept in m_Instance.
 */
using DG.Tweening;
using Obdanor.Feature;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
namespace Galvarex.Adv
{
    public class CAdvMesScreen : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance in Awake and cleared in OnDestroy; the static methods that
        /// check it do nothing while it is null, while GetSeq, MesAllDraw and SetPanelFade use it
        /// without a check.
        /// </summary>
        private static CAdvMesScreen m_Instance = null;

        [SerializeField] private RectTransform m_CanvasRectTrans = null;
        [SerializeField] private Transform m_SafeArea = null;
        private Transform m_WindowTrans = null;
        private RectTransform m_WindowRectTrans = null;
        /// <summary>
        /// Tagged text rebuilt from the patterns: the revealed part, then ALPHA_HEX, then the
        /// hidden rest; it is rebuilt only at draw point 0 or while m_DoOriginal is set.
        /// </summary>
        private StringBuilder m_DrawString = new StringBuilder();
        /// <summary>
        /// Filled by _MesToCharaPattern with one entry per visible character or recognized tag;
        /// m_DrawPoint and m_PreDrawPoint index into it.
        /// </summary>
        private List<CAdvMes.CMojiPtn> m_MojiPtnList = new List<CAdvMes.CMojiPtn>();
        private SelbeDex.CPos1Move m_WindowsPosY = new SelbeDex.CPos1Move();

        private Transform m_CursorTrans = null;
        private Transform m_MojiSendBtnTrans = null;
        private GameObject m_AutoBtnObj = null;
        private string m_VoiceID;

        private CButtonCtr m_BtnCtr = new CButtonCtr();
        private TextMeshProUGUI m_MesTMP = null;
        private CTextMeshProExtension m_MesTMPEx = null;

        private const string AutoBtnKey = "AutoBtnKey";
        private const string SendBtnKey = "SendBtnKey";
        /// <summary>
        /// Index of the last revealed pattern; each reveal step moves it to the next Normal pattern
        /// or to the list's Count, which marks the end.
        /// </summary>
        private int m_DrawPoint = 0;
        private ESeq m_Seq = ESeq.None;
        private float m_FlowProgressTime = 0;
        /// <summary>
        /// Seconds gathered in MesSendWait while auto mode is on, compared with the option's auto
        /// wait time.
        /// </summary>
        private float m_AutoWaitTime = 0;
        private bool m_bMesAllDraw = false;
        private bool m_bNextJudge = false;
        private bool m_bEndJudge = false;
        private const int WINDOW_SLIDE_TIME = 8;
        private const float WINDOW_DEFAULT_POS = -400f;
        /// <summary>
        /// -1 uses the text or auto speed from the options; a whole number is looked up with
        /// GetTextSpeedTime; a fractional value is used directly as seconds per character, e.g.
        /// 0.05.
        /// </summary>
        private float m_MesSpeed = -1;
        public enum ESeq
        {
            None,
            MesDrawing,
            NextCom,
            MesSendWait,
        }
        public static ESeq GetSeq() { return m_Instance._GetSeq(); }
        private ESeq _GetSeq() { return m_Seq; }
        public static bool IsMesAllDraw()
        {
            if (m_Instance == null) return false;
            return m_Instance.m_bMesAllDraw;
        }
        public static bool IsNextJudge()
        {
            if (m_Instance == null) return false;
            return m_Instance.m_bNextJudge;
        }
        public static bool IsEndJudge() 
        {
            if (m_Instance == null) return false;
            return m_Instance.m_bEndJudge;
        }
        public enum mesAlign
        {
            Left,
            Right,
            Center,
        }
        /// <summary>
        /// Applies only to the next Set, which prefixes a right or center align tag and then puts
        /// it back to Left.
        /// </summary>
        private mesAlign line1Align;
        private mesAlign line2Align;
        private Image m_PanelImage = null;
        private TMP_Text m_Text_Name = null;
        private TextMeshProUGUI m_Text_Message = null;
        /// <summary>
        /// A second instance destroys only this component, not its GameObject, so the first
        /// instance keeps serving the static calls.
        /// </summary>
        private void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

        private void OnDestroy()
        {
            // The check keeps a rejected duplicate from clearing the live instance's reference.
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }
        void Start()
        {
            // In simple adv mode no window is created and every window reference stays null;
            // Update also returns early in that mode.
            if (CAdv.IsSimpleAdv()) return;

            // The window is parented under the safe area so it follows its layout.
            Transform _trans = SelbeDex.CResource.LoadPrefab("Window_Fullscreen_Message.prefab", "Window_Fullscreen_Message", m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Adv).transform;
            m_WindowTrans = _trans;

            m_PanelImage = _trans.Find("Panel").GetComponent<Image>();

            string _preStr = "Panel/";
            m_MesTMP = _trans.Find(_preStr + "Text_Message").GetComponent<TextMeshProUGUI>();
            // The TextMeshPro component and its extension sit on the same Text_Message object;
            // text is set through the extension and read back from it.
            m_MesTMPEx = _trans.Find(_preStr + "Text_Message").GetComponent<CTextMeshProExtension>();
            ///レイヤーの設定
            Galvarex.Game.CCanvasOrder.SetPriority(m_WindowTrans, (Galvarex.Game.CCanvasOrder.EPriority)(Galvarex.Game.CGameWork.m_AdvPriority + 20));

            m_CursorTrans = _trans.Find(_preStr + "cursor");
            // The cursor stays hidden until SetEndWait.
            m_CursorTrans.gameObject.SetActive(false);

            m_MojiSendBtnTrans = _trans.Find(_preStr + "MojiSendBtn");
            // Voice_Icon is optional; without it m_VoiceIcon stays null and _VoiceIconUpdate
            // returns at once.
            if (_trans.Find(_preStr + "Voice_Icon") != null)
            {
                m_VoiceIcon = _trans.Find(_preStr + "Voice_Icon").gameObject;
                m_VoiceIcon.SetActive(false);
            }
            ///文字置き換え機能
            m_MesTMPEx.AddFuncString("hono", CAdvMes.GetHonoFunc);
        }
        private GameObject m_VoiceIcon = null;
        // Update is called once per frame
        void Update()
        {
            if (CAdv.IsSimpleAdv()) return;
            // Button input is processed before the sequence step, so a press in this frame can
            // affect this frame's step.
            m_BtnCtr.Update();
            _VoiceIconUpdate();
            switch (m_Seq)
            {
                case ESeq.MesDrawing:
                    // _SetDrawString returns true once every pattern has been pushed to the text,
                    // after which the drawing step stops running.
                    if (_SetDrawString() == true)
                    {
                        m_AutoWaitTime = 0.0f;
                        m_bNextJudge = true;
                        m_Seq = ESeq.NextCom;
                    }
                    break;
                case ESeq.MesSendWait:
                    if (CAdvMenu.IsAutoMode())
                    {
                        // Time advances by 1/fps per frame; at 60 fps a wait of 2 seconds from
                        // GetAutoWaitTime takes about 120 frames.
                        float _progress = 1.0f / SelbeDex.CSystem.GetFps();
                        m_AutoWaitTime += _progress;
                        if (m_AutoWaitTime >= CGameOption.GetAutoWaitTime(CGameWork.m_OptionData.m_AutoWait))
                        {
                            // m_bEndJudge stays true after this; only Set or Clear lower it.
                            m_AutoWaitTime = 0.0f;
                            m_bEndJudge = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public static void Set(string i_Mes, string i_Voice)
        {
            if (m_Instance != null)
            {
                m_Instance._Set(i_Mes, i_Voice);
            }
        }
        /// <summary>
        /// Resets the reveal state but not m_MojiPtnList, so Clear has to be called first,
        /// otherwise the earlier message's patterns stay at the front of the list.
        /// </summary>
        private void _Set(string i_Mes, string i_Voice)
        {
            m_bNextJudge = false;
            m_bEndJudge = false;
            m_bMesAllDraw = false;
            m_DrawString.Clear();
            m_MesTMPEx.SetText("");
            m_DrawPoint = 0;
            m_PreDrawPoint = 0;
            m_FlowProgressTime = 0;
            // Every message starts in marker mode; _SetDrawString switches to rebuild mode when it
            // meets ruby or color tags.
            m_DoOriginal = false;

            // _MesToCharaPattern has no align case, so this prefix is split into one Normal
            // pattern per character and becomes a tag again when the patterns are joined.
            if (line1Align == mesAlign.Right)
            {
                i_Mes = i_Mes.Insert(0, "<align=\"right\">");
            }
            else if (line1Align == mesAlign.Center)
            {
                i_Mes = i_Mes.Insert(0, "<align=\"center\">");
            }
            switch (line1Align)
            {
                case mesAlign.Right:
                case mesAlign.Center:
                    line1Align = mesAlign.Left;
                    break;
            }

            // The send button is shown for the new message; Clear hides it again.
            m_MojiSendBtnTrans.gameObject.SetActive(true);
            _MesToCharaPattern(i_Mes);
            m_Seq = ESeq.MesDrawing;
        }
        public static void MesAllDraw()
        {
            m_Instance._MesAllDraw();
        }
        /// <summary>
        /// Removing the marker makes m_BuildedText fully visible; the flag makes the next reveal
        /// step jump to the last pattern and push that text.
        /// </summary>
        private void _MesAllDraw()
        {
            m_BuildedText = m_BuildedText.Replace(ALPHA_HEX, "");
            m_bMesAllDraw = true;
        }
        /// <summary>
        /// Reveal index last pushed to the text; 0 means nothing has been drawn yet, which makes
        /// _SetDrawString recompute char_draw_time and use a full SetText.
        /// </summary>
        private int m_PreDrawPoint = 0;
        private bool _SetDrawString()
        {
            frame_time = 1.0f / SelbeDex.CSystem.GetFps();
            #region DrawSpeed設定
            // The speed is taken only until the first push, so a change of options or auto mode
            // affects the next message, not the current one.
            if (m_PreDrawPoint == 0)
            {
                if (m_MesSpeed != -1)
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
            #endregion
            // m_FlowProgressTime is reset to 0 on each step, so the next pass normally breaks and
            // each call reveals at most one character.
            while (true)
            {
                // Fast, shift or zero-time drawing joins every pattern string, tags included, and
                // reports completion at once without updating m_PreDrawPoint.
                if (CAdvMenu.IsFastMode() || CAdv.IsShiftMode() || char_draw_time == 0.0f)
                {
                    ///早送り
                    string _text = "";
                    foreach(CAdvMes.CMojiPtn _moji in m_MojiPtnList)
                    {
                        _text += _moji.m_String;
                    }
                    m_MesTMPEx.SetText(_text);
                    return true;
                }

                if (m_FlowProgressTime >= char_draw_time)
                {
                    m_FlowProgressTime = 0;
                    ///文字列の切れ目まで来たら終わり
                    if (m_DrawPoint >= m_MojiPtnList.Count)
                    {
                        break;
                    }
                    ///1文字スキップ中だったら最終文字にポイントを移動
                    if (m_bMesAllDraw && m_DrawPoint != 0)
                    {
                        m_DrawPoint = m_MojiPtnList.Count - 1;
                    }

                    // In rebuild mode each step recreates the whole tagged string instead of
                    // moving the marker inside m_BuildedText.
                    if (m_DoOriginal)
                    {
                        m_DrawString.Clear();
                    }
                    if (m_DrawPoint == 0 || m_DoOriginal)
                    {
                        bool bHandleFlag = false;
                        //ルビは特殊取扱
                        bool bRubyFlag = false;
                        int _rubyMojiCount = 0;
                        int _rubyStrIndex = 0;
                        int _rubyStrLength = 0;
                        bool _bRubyString = false;
                        // Walks every pattern: those up to m_DrawPoint are appended as they are,
                        // ALPHA_HEX goes before the first hidden Normal pattern, and ruby readings
                        // are split at the reveal edge.
                        for (int i = 0; i < m_MojiPtnList.Count; i++)
                        {
                            if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagRuby)
                            {
                                bRubyFlag = true;
                                _rubyMojiCount = 0;
                                _rubyStrLength = m_MojiPtnList[i].m_RubyStr.Length;
                                // Points at the first reading character inside the ruby tag about
                                // to be appended; with 5 characters already built it is 5 + 6 =
                                // 11.
                                _rubyStrIndex = m_DrawString.Length;
                                _rubyStrIndex += "<ruby=".Length;
                            }
                            else if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagRubyEnd)
                            {
                                bRubyFlag = false;
                            }
                            else if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagDash)
                            {
                                m_DrawPoint++;
                            }
                            else if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagDashEnd)
                            {
                                m_DrawPoint--;
                            }
                            if (i < m_DrawPoint + 1)
                            {
                                //描画位置が過ぎた
                                m_DrawString.Append(m_MojiPtnList[i].m_String);
                                _rubyMojiCount++;
                                continue;
                            }

                            if (bHandleFlag == false)
                            {
                                // Only one marker is written; everything after it inherits its
                                // zero alpha.
                                if (i >= m_DrawPoint + 1 && (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.Normal))
                                {
                                    m_DrawString.Append(ALPHA_HEX);
                                    bHandleFlag = true;
                                }
                            }
                            if (i == m_DrawPoint + 1)
                            {
                                // Set when the next pattern to reveal is a base character inside a
                                // ruby span, so the reading must be partly shown.
                                if (bRubyFlag)
                                {
                                    if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.Normal)
                                    {
                                        _bRubyString = true;
                                    }
                                }
                            }

                            if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagRubyEnd)
                            {
                                if (_bRubyString && m_MojiPtnList[i].m_RubyBaseMojiCount > 0)
                                {
                                    // The share of the reading shown follows the share of base
                                    // characters shown: a 4-character reading with 3 counted over
                                    // a base count of 6 gives 4 * 3 / 6 = 2.
                                    int _index = (int)(((float)_rubyStrLength * (float)_rubyMojiCount) / (float)m_MojiPtnList[i].m_RubyBaseMojiCount);

                                    // The later offset is inserted first so the insertion at
                                    // _rubyStrIndex does not shift it.
                                    m_DrawString.Insert(_rubyStrIndex + _index, ALPHA_HEX_RE);
                                    m_DrawString.Insert(_rubyStrIndex, ALPHA_FF_HEX_RE);
                                }
                                m_DrawString.Append(m_MojiPtnList[i].m_String);
                            }
                            else if (m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagAlpha ||
                                m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagColor ||
                                m_MojiPtnList[i].m_MojiType == CAdvMes.EMojiType.TagColorEnd)
                            {
                            }
                            else
                            {
                                m_DrawString.Append(m_MojiPtnList[i].m_String);
                            }
                        }
                    }
                    // Tags and TagEscape patterns never take a step of their own; the point skips
                    // over them to the next Normal pattern or to Count.
                    do
                    {
                        m_DrawPoint++;

                        if (m_DrawPoint == m_MojiPtnList.Count)
                        {
                            break;
                        }
                    } while (m_MojiPtnList[m_DrawPoint].m_MojiType != CAdvMes.EMojiType.Normal);
                }
                else
                {
                    // Not enough time has passed for the next character.
                    break;
                }
            }
            if (m_PreDrawPoint == 0)
            {
                m_PreDrawPoint = m_DrawPoint;
                // The first push goes through SetText so the extension processes the whole string;
                // its resulting text is kept in m_BuildedText for later steps to edit and push
                // with SetTextOnly.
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
                // Rebuild mode: m_BuildedText is still advanced, but the text shown comes from the
                // freshly built m_DrawString.
                _MesNextAlpha();
                m_MesTMPEx.SetText(m_DrawString.ToString());
            }
            else
            {
                // No step this call: only time advances, and completion is judged from the last
                // pushed index.
                m_FlowProgressTime += frame_time;
                return m_PreDrawPoint >= m_MojiPtnList.Count;
            }

            // Looks at the pattern after the reveal point to switch between marker mode and
            // rebuild mode.
            if (m_DrawPoint + 1 < m_MojiPtnList.Count)
            {
                //ルビが来たら次はルビじゃない文字列になるまで何もしないようにする
                if (m_DoOriginal == false && m_DrawPoint == 0 && m_MojiPtnList[m_DrawPoint].m_MojiType == CAdvMes.EMojiType.TagRuby)
                {
                    m_DoOriginal = true;
                    m_DrawPoint++;

                }
                // Ruby readings must be rebuilt at each step to show them in proportion, so
                // rebuild mode starts before the ruby tag.
                if (m_DoOriginal == false && m_MojiPtnList[m_DrawPoint + 1].m_MojiType == CAdvMes.EMojiType.TagRuby)
                {
                    m_DoOriginal = true;
                }
                else if (m_DoOriginal == true && m_MojiPtnList[m_DrawPoint + 1].m_MojiType == CAdvMes.EMojiType.TagRubyEnd)
                {
                    m_DoOriginal = false;
                    // Leaving rebuild mode resyncs m_BuildedText with the text shown so marker
                    // moves continue from it.
                    m_BuildedText = m_MesTMPEx.GetTMPText();
                }
                else if (m_DoOriginal == false && m_MojiPtnList[m_DrawPoint + 1].m_MojiType == CAdvMes.EMojiType.TagColor)
                {
                    m_DoOriginal = true;
                }
                else if (m_DrawPoint > 1 && m_DoOriginal == true && m_MojiPtnList[m_DrawPoint-2].m_MojiType == CAdvMes.EMojiType.TagColorEnd)
                {
                    m_DoOriginal = false;
                    m_BuildedText = m_MesTMPEx.GetTMPText();
                }
                else if (m_MojiPtnList[m_DrawPoint + 1].m_MojiType == CAdvMes.EMojiType.TagDashEnd)
                {
                    // Skips the dash end tag and the pattern after it, in step with the shift made
                    // during the rebuild.
                    m_DrawPoint += 2;
                }
            }
            m_FlowProgressTime += frame_time;
            return m_PreDrawPoint >= m_MojiPtnList.Count;
        }
        /// <summary>
        /// widgetプロパティを使用すると1文字ずつずれてしまうので 透明文字を 点滅表示された文字ににおきかえる
        /// </summary>
        private const string ALPHA_HEX = "<alpha=#00>";
        /// <summary>
        /// Backslash-escaped forms of the alpha tags, used only when inserting into a ruby tag's
        /// reading.
        /// </summary>
        private const string ALPHA_HEX_RE = "\\<alpha=#00\\>";
        private const string ALPHA_FF_HEX_RE = "\\<alpha=#FF\\>";
        /// <summary>
        /// Text read back from the extension after processing; marker mode edits it in place and
        /// pushes it with SetTextOnly.
        /// </summary>
        private string m_BuildedText;
        /// <summary>
        /// True while the reveal is inside a ruby or color span and each step rebuilds
        /// m_DrawString.
        /// </summary>
        private bool m_DoOriginal = false;
        private float frame_time = 0;
        /// <summary>
        /// Seconds per character; 0 means the whole message is shown at once.
        /// </summary>
        private float char_draw_time = 0;
        /// <summary>
        /// Moves the marker past one hidden character and past any tags right after it, e.g.
        /// "AB&lt;alpha=#00&gt;CD" becomes "ABC&lt;alpha=#00&gt;D".
        /// </summary>
        private void _MesNextAlpha()
        {
            int foundIndex = m_BuildedText.IndexOf(ALPHA_HEX)+1;
            int cutIndex = foundIndex + 1;
            // A missing marker gives IndexOf -1 + 1 = 0 and returns with the text unchanged.
            if (foundIndex >= m_BuildedText.Length || foundIndex == 0) return;
            bool bTagFlag = false;
            bool _bHalfSizeTag = false;
            // The index was taken before removing the marker, so after removal it points just past
            // the newly revealed character.
            m_BuildedText = m_BuildedText.Replace(ALPHA_HEX, "");
            // Stops at the first character outside a tag; tags on the way are stepped over so the
            // marker lands before visible text.
            for (; foundIndex < m_BuildedText.Length; foundIndex++)
            {
                if (bTagFlag == false)
                {
                    if (m_BuildedText[foundIndex] == '<')
                    {
                        bTagFlag = true;
                        cutIndex = foundIndex + 1;
                    }
                    else
                    {
                        // Inside a size=50% span met during this scan, characters are passed over
                        // too, so that span is revealed in one step.
                        if (_bHalfSizeTag) continue;
                        break;
                    }
                }
                else if (m_BuildedText[foundIndex] == '>')
                {
                    bTagFlag = false;
                    if (m_BuildedText.Substring(cutIndex, foundIndex - cutIndex) == "size=50%")
                    {
                        _bHalfSizeTag = true;
                    }
                    if(m_BuildedText.Substring(cutIndex, foundIndex - cutIndex) == "/size")
                    {
                        _bHalfSizeTag = false;
                    }
                }
            }
            // No marker is written at the end of the text or once the last pattern has been
            // pushed.
            if (foundIndex != m_BuildedText.Length && m_PreDrawPoint < m_MojiPtnList.Count)
                m_BuildedText = m_BuildedText.Insert(foundIndex, ALPHA_HEX);
        }

        /// <summary>
        /// Splits the message into patterns: recognized tags become one pattern each and every
        /// other character becomes a Normal pattern.
        /// </summary>
        private void _MesToCharaPattern(string i_Mes)
        {
            int _rubyMojiCount = 0;
            //　文字解析
            int _length = i_Mes.Length;
            for (int i = 0; i < _length; i++)
            {
                string _str = i_Mes.Substring(i, 1);
                CAdvMes.CMojiPtn _mojiPtn = new CAdvMes.CMojiPtn();
                bool _bDisplayStr = false;

                //　TMPのタグを使えるように調整する
                if (_str == "<")
                {
                    // Only a '<' with a later '>' is treated as a tag; otherwise the '<' is shown
                    // as a character.
                    int _findIndex = i_Mes.IndexOf(">", i);
                    if (_findIndex != -1)
                    {
                        string _tagStr = i_Mes.Substring(i + 1, _findIndex - (i + 1));
                        if(_tagStr.StartsWith("color="))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagColor;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            m_MojiPtnList.Add(_mojiPtn);
                            // Jumps i onto the '>' so the loop's increment passes it: "<size=50%>"
                            // at 3 has 8 inner characters, so i becomes 12 and the next pass reads
                            // 13.
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("/color"))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagColorEnd;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("alpha="))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagAlpha;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("size="))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagSize;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("/size"))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagSizeEnd;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("ruby="))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagRuby;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            // The reading is everything after "ruby=" inside the tag, kept as
                            // written.
                            _mojiPtn.m_RubyStr = _tagStr.Substring("ruby=".Length);
                            _rubyMojiCount = 0;
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("/ruby"))
                        {
                            _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagRubyEnd;
                            _mojiPtn.m_String = "<" + _tagStr + ">";
                            // The base count is the number of Normal characters added through
                            // _bDisplayStr since the ruby tag; expanded name and hono characters
                            // are not counted.
                            _mojiPtn.m_RubyBaseMojiCount = _rubyMojiCount;
                            m_MojiPtnList.Add(_mojiPtn);
                            i += _tagStr.Length + 1;
                        }
                        else if (_tagStr.StartsWith("string="))
                        {
                            if (_tagStr == "string=name")
                            {
                                // The name is expanded into one Normal pattern per character, so
                                // it is revealed one character at a time; an empty name adds
                                // nothing.
                                string _name = m_MesTMPEx.GetInsertString("name");
                                for (int _nameIdx = 0; _nameIdx < _name.Length; _nameIdx++)
                                {
                                    if(_nameIdx != 0)
                                    {
                                        _mojiPtn = new CAdvMes.CMojiPtn();
                                    }
                                    _mojiPtn.m_String = _name.Substring(_nameIdx, 1);
                                    _mojiPtn.m_MojiType = CAdvMes.EMojiType.Normal;

                                    // A zero-width space becomes TagEscape, so it is never a
                                    // reveal step of its own.
                                    if (_mojiPtn.m_String == "\u200B")
                                    {
                                        _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagEscape;
                                    }
                                    m_MojiPtnList.Add(_mojiPtn);
                                }
                            }
                            else
                            {
                                // Other string tags stay whole, for the extension to handle when
                                // the text is set.
                                _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagString;
                                _mojiPtn.m_String = "<" + _tagStr + ">";
                                m_MojiPtnList.Add(_mojiPtn);
                            }
                            i += _tagStr.Length + 1;

                        }
                        else if (_tagStr.StartsWith("strfunc="))
                        {
                            int _index = "strfunc=".Length;
                            // The arguments after "strfunc=" are split by CTmpeString.GetParamArg;
                            // the first names the function and the second is passed to
                            // CAdvMes.GetHono.
                            var _param = CTmpeString.GetParamArg(_tagStr.Substring(_index, _tagStr.Length - _index));

                            if (_param[0] == "hono")
                            {
                                string _hono = CAdvMes.GetHono(_param[1]);
                                for (int _honoIdx = 0; _honoIdx < _hono.Length; _honoIdx++)
                                {
                                    if (_honoIdx != 0)
                                    {
                                        _mojiPtn = new CAdvMes.CMojiPtn();
                                    }
                                    _mojiPtn.m_String = _hono.Substring(_honoIdx, 1);
                                    _mojiPtn.m_MojiType = CAdvMes.EMojiType.Normal;
                                    m_MojiPtnList.Add(_mojiPtn);
                                }
                            }
                            else
                            {
                                _mojiPtn.m_MojiType = CAdvMes.EMojiType.TagString;
                                _mojiPtn.m_String = "<" + _tagStr + ">";
                                m_MojiPtnList.Add(_mojiPtn);
                            }
                            i += _tagStr.Length + 1;
                        }
                        else
                        {
                            // An unrecognized tag is not skipped: its '<' and every following
                            // character become Normal patterns.
                            _bDisplayStr = true;
                        }
                    }
                    else
                    {
                        _bDisplayStr = true;
                    }
                }
                else
                {
                    _bDisplayStr = true;
                }
                if (_bDisplayStr)
                {
                    _mojiPtn.m_MojiType = CAdvMes.EMojiType.Normal;
                    _mojiPtn.m_String = _str;
                    // Counts base characters for the current ruby span.
                    _rubyMojiCount++;
                    m_MojiPtnList.Add(_mojiPtn);
                }
            }
        }

        public static void SetEndWait()
        {
            if (m_Instance != null)
            {
                m_Instance._SetEndWait();
            }
        }
        /// <summary>
        /// Shows the cursor and waits for the send key or the auto timer to raise m_bEndJudge.
        /// </summary>
        private void _SetEndWait()
        {
            m_CursorTrans.gameObject.SetActive(true);
            m_Seq = ESeq.MesSendWait;
        }

        public static void Clear()
        {
            if (m_Instance != null)
            {
                m_Instance._Clear();
            }
        }

        /// <summary>
        /// Unlike Set, this empties m_MojiPtnList and returns the sequence to None, which also lets
        /// _VoiceIconUpdate hide the voice icon.
        /// </summary>
        private void _Clear()
        {
            m_bNextJudge = false;
            m_bEndJudge = false;
            m_DrawString.Clear();
            if (m_MesTMP != null)
            {
                m_MesTMP.text = "";
            }
            m_MojiPtnList.Clear();

            if (m_CursorTrans != null)
            {
                m_CursorTrans.gameObject.SetActive(false);
            }
            if (m_CursorTrans != null)
            {
                m_MojiSendBtnTrans.gameObject.SetActive(false);
            }
            m_Seq = ESeq.None;

        }

        /// <summary>
        /// The send key only acts outside auto mode: while drawing it requests the full text, and
        /// while waiting it raises m_bEndJudge; in other sequences it does nothing.
        /// </summary>
        private void _PushButton(CButton i_Btn)
        {
            if (i_Btn.m_Key == AutoBtnKey)
            {
                CAdvMenu.SetAutoModeEnd();
            }
            else if (i_Btn.m_Key == SendBtnKey)
            {
                if(CAdvMenu.IsAutoMode() == false)
                {
                    if (m_Seq != ESeq.MesSendWait)
                    {
                        if (m_Seq != ESeq.MesDrawing) return;
                        m_bMesAllDraw = true;
                    }
                    else
                    {
                        m_bEndJudge = true;
                    }
                }
            }
        }

        public static void SetPanelFade(int _r, int _g, int _b, int _a, int _time)
        {
            m_Instance._SetPanelFade(_r, _g, _b, _a, _time);
        }
        /// <summary>
        /// Colour parts run 0 to 255 and the time is in 60ths of a second, so (0, 0, 0, 128, 30)
        /// fades to black at about 50 percent alpha over 0.5 seconds; earlier tweens on the image
        /// are killed first.
        /// </summary>
        private void _SetPanelFade(int _r, int _g, int _b, int _a, int _time)
        {
            DOTween.Kill(m_PanelImage);
            m_PanelImage.DOColor(new Color(_r / 255.0f, _g / 255.0f, _b / 255.0f, _a / 255.0f), (float)_time / 60.0f);
        }
        /// <summary>
        /// Shows the voice icon while voice plays and a message is active; the activeInHierarchy
        /// checks skip SetActive calls when nothing changes.
        /// </summary>
        private void _VoiceIconUpdate()
        {
            // Unity's bool conversion of the object is false when it is null or destroyed.
            if (!m_VoiceIcon) return;
            if(CAdvVoice.IsPlaying() && m_Seq != ESeq.None)
            {
                if(m_VoiceIcon.activeInHierarchy == false)
                {
                    m_VoiceIcon.SetActive(true);
                }
            }
            else
            {
                if(m_VoiceIcon.activeInHierarchy == true)
                {
                    m_VoiceIcon.SetActive(false);
                }
            }
        }
    }

}
