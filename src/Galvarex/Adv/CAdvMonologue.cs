/*
 * Shows monologue text in a window that types it out one character at a time, and reports through
 * static flags when the text is complete and when a tap or auto mode asks to move on. Set parses
 * the message into a list of pattern entries, which are plain characters and rich-text tags, with
 * name and hono insertions expanded. Update then drives a short sequence: _SetDrawString rebuilds
 * the visible string each frame until every entry is revealed, waits one frame, then waits for a
 * tap or the auto timer. Clear empties the list and the gathered text, and the static wrappers
 * forward to the single instance taken in Awake.
 */
using DG.Tweening;
using Galvarex.Battle;
using Galvarex.Game;
using SelbeDex;
using Obdanor.Feature;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SelbeDex.UtDefine;

namespace Galvarex.Adv
{
    public class CAdvMonologue : MonoBehaviour
    {
        /// <summary>
        /// Single instance that the static methods forward to, taken by the first Awake.
        /// </summary>
        private static CAdvMonologue m_Instance;

        /// <summary>
        /// Keys under which buttons are registered with m_BtnCtr; _PushButton compares against
        /// SendBtnKey to tell the send button from the auto button.
        /// </summary>
        private const string AutoBtnKey = "AutoBtnKey";
        private const string SendBtnKey = "SendBtnKey";
        private const string FastBtnKey = "FastBtnKey";

        [SerializeField]
        private RectTransform m_CanvasRectTrans;
        [SerializeField]
        private Transform m_SafeArea;

        private CanvasGroup m_Monologue_Canvas;
        private Transform m_CursorTrans;
        private Transform m_MojiSendBtnTrans;
        private TextMeshProUGUI m_MesTMP;
        private CTextMeshProExtension m_MesTMPEx;
        CButtonCtr m_BtnCtr = new CButtonCtr();

        /// <summary>
        /// Rebuilt from scratch on every reveal step in _SetDrawString and then handed to
        /// m_MesTMPEx.
        /// </summary>
        private StringBuilder m_DrawString = new StringBuilder();
        /// <summary>
        /// The auto-wait increment per frame is this value divided by the fps, so at 60 fps each
        /// frame adds about 0.000667 to m_AutoWaitTime.
        /// </summary>
        readonly float m_AutoAdvSpeed = 0.04f;

        private GameObject m_AutoBtnObj;

        /// <summary>
        /// Parsed message with one entry per plain character or per tag. _MesToCharaPattern appends
        /// to it and only Clear empties it, so successive Set calls add to the same list.
        /// </summary>
        List<CMojiPtn> m_MojiPtnList = new List<CMojiPtn>();
        /// <summary>
        /// Index of the entry that the next reveal step makes visible; after each step it moves
        /// past any tag entries, so it rests on a Normal entry or on the list count.
        /// </summary>
        private int m_DrawPoint;

        /// <summary>
        /// Sequence runs MesDrawing, then NextCom once every character is shown, then MesSendWait
        /// on the following frame.
        /// </summary>
        private ESeq m_Seq;
        /// <summary>
        /// Seconds gathered toward the next reveal step; whatever exceeds the text-speed time
        /// carries over to the next frame.
        /// </summary>
        private float m_FlowProgressTime;
        private float m_AutoWaitTime;
        /// <summary>
        /// Set by a send-button press while drawing; makes the next reveal step jump to the last
        /// entry so the whole text appears at once.
        /// </summary>
        private bool m_bMesAllDraw;
        /// <summary>
        /// Read through IsNextJudge and IsEndJudge: m_bNextJudge turns true when all text is shown,
        /// and m_bEndJudge when a tap or the auto timer asks to move on; Set and Clear reset both.
        /// </summary>
        private bool m_bNextJudge;
        private bool m_bEndJudge;

        /// <summary>
        /// Plain characters from the message itself gathered by Set since the last Clear; its
        /// length is the starting draw point for the next Set.
        /// </summary>
        private string m_bodytext;

        /// <summary>
        /// One parsed unit: m_String is the text appended to the output, m_RubyStr is filled only
        /// for TagRuby entries, and m_RubyBaseMojiCount only for TagRubyEnd entries.
        /// </summary>
        private class CMojiPtn
        {
            public EMojiType m_MojiType;
            public string m_String;
            public string m_RubyStr;
            public int m_RubyBaseMojiCount;
        }

        /// <summary>
        /// Past the draw point, TagColor, TagColorEnd and TagAlpha entries are dropped from the
        /// output. TagRubyEnd drives partial ruby reveal, and TagEscape marks a zero-width space
        /// from an inserted name. Drawing pauses only on Normal entries.
        /// </summary>
        private enum EMojiType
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
            TagEscape,
        }

        private enum ESeq
        {
            None,
            MesDrawing,
            NextCom, // コマンドが分かれた場合、1フレ回して入力が入らないようにするために
            MesSendWait,
        }

        /// <summary>
        /// These static queries return false when no instance exists.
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
        /// Keeps the first instance; a later one removes only this component, not its GameObject.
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

        /// <summary>
        /// In simple mode nothing is loaded and Update also returns early. Otherwise the window
        /// prefab is created under the safe area. The auto button gets only a push callback, while
        /// the send button also gets _UpButton and _OnButton, which switch fast mode.
        /// </summary>
        private void Start()
        {
            if (CAdv.IsSimpleAdv())
            {
                return;
            }

            var monologue = CResource.LoadPrefab("Window_Monologue.prefab", "Window_Monologue", m_SafeArea, EAssetBundleType.UI_Adv);

            m_Monologue_Canvas = monologue.transform.GetComponent<CanvasGroup>();

            m_MesTMP = monologue.transform.Find("Text_Message").GetComponent<TextMeshProUGUI>();
            m_MesTMPEx = monologue.transform.Find("Text_Message").GetComponent<CTextMeshProExtension>();
            m_bodytext = "";

            m_MojiSendBtnTrans = monologue.transform.Find("MojiSendBtn");

            m_BtnCtr.Initialize(m_CanvasRectTrans);
            // オート
            m_AutoBtnObj = monologue.transform.Find("Btn_Auto").gameObject;
            m_BtnCtr.AddButton(AutoBtnKey, m_AutoBtnObj, _PushButton);
            // Hidden until Update sees auto mode on.
            m_AutoBtnObj.SetActive(false);
            // トークフリップ
            m_BtnCtr.AddButton(SendBtnKey, m_MojiSendBtnTrans.gameObject, _PushButton, null, _UpButton, null, _OnButton);

            m_DrawString.Clear();

            m_MesTMPEx.SetText("");
        }

        public static void Open()
        {
            m_Instance?._Open();
        }

        /// <summary>
        /// Fades the whole window in over 0.3 seconds; _Close fades it out the same way.
        /// </summary>
        private void _Open()
        {
            m_Monologue_Canvas.DOFade(1.0f, 0.3f);
        }

        public static void Close()
        {
            m_Instance?._Close();
        }

        private void _Close()
        {
            m_Monologue_Canvas.DOFade(0, 0.3f);
        }

        public static void Set(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
        {
            m_Instance?._Set(i_ChrIdx, i_Name, i_Mes, i_Voice);
        }


        /// <summary>
        /// The draw point starts at the length of m_bodytext, which is zero after Clear, while the
        /// pattern list still holds entries from earlier Set calls; drawing begins on the next
        /// Update.
        /// </summary>
        private void _Set(int[] i_ChrIdx, string i_Name, string i_Mes, string i_Voice)
        {
            m_bNextJudge = false;
            m_bEndJudge = false;
            m_bMesAllDraw = false;
            m_DrawPoint = m_bodytext.Length;
            m_FlowProgressTime = 0;
            m_MojiSendBtnTrans.gameObject.SetActive(true);

            // Parsing must come after the draw point is read, because it appends the new plain
            // characters to m_bodytext.
            _MesToCharaPattern(i_Mes);

            CAdvBustMgr.SetTalkChara(i_ChrIdx);


            m_Seq = ESeq.MesDrawing;
        }

        public static void Clear()
        {
            m_Instance?._Clear();
        }

        /// <summary>
        /// Leaves m_Seq, m_DrawPoint and m_bMesAllDraw as they are; the next Set resets them.
        /// </summary>
        private void _Clear()
        {
            m_bNextJudge = false;
            m_bEndJudge = false;
            m_DrawString.Clear();
            m_MesTMP.text = "";
            m_MojiPtnList.Clear();
            m_bodytext = "";
        }

        /// <summary>
        /// Keeps the auto button's visibility in step with auto mode, then advances the sequence;
        /// in None nothing happens.
        /// </summary>
        void Update()
        {
            if (CAdv.IsSimpleAdv())
            {
                return;
            }

            m_BtnCtr.Update();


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
                case ESeq.MesDrawing:
                    {
                        // Returns true once the draw point has passed the last entry, and
                        // m_bNextJudge then tells callers the text is complete.
                        if (_SetDrawString())
                        {
                            m_AutoWaitTime = 0;
                            m_bNextJudge = true;
                            m_Seq = ESeq.NextCom; // 1フレだけ入力無し
                        }
                    }
                    return;

                case ESeq.NextCom:
                    m_Seq = ESeq.MesSendWait;
                    return;

                case ESeq.MesSendWait:
                    {
                        // Only auto mode ends the wait by itself; otherwise m_bEndJudge waits for
                        // _PushButton. Fast mode ends the wait on the first frame.
                        if (CAdvMenu.IsAutoMode())
                        {
                            // Example at 60 fps: each frame adds 0.04 / 60, so 60 frames add 0.04
                            // toward the option's wait time.
                            float WAIT = m_AutoAdvSpeed / CSystem.GetFps();
                            m_AutoWaitTime += WAIT;
                            if (m_AutoWaitTime >= CGameOption.GetAutoWaitTime(CGameWork.m_OptionData.m_AutoWait)||CAdvMenu.IsFastMode())
                            {
                                m_AutoWaitTime = 0;
                                m_bEndJudge = true;
                            }
                        }
                    }
                    return;
                default://ワーニング回避
                    break;
            }
        }

        /// <summary>
        /// Reveals text at the option speed and returns true when the draw point reaches the end of
        /// the list. Each frame adds 1/fps seconds to the carried time. Each time that covers one
        /// speed interval, the whole string is rebuilt, with entries before the draw point shown
        /// and the rest laid out but hidden, and the draw point steps to the next Normal entry.
        /// Example: at 60 fps with a speed time of 0.05, a character appears about every three
        /// frames. With speed 0 in fast or shift mode, the loop runs until everything shows in one
        /// frame.
        /// </summary>
        private bool _SetDrawString()
        {
            float frameTime = 1.0f / CSystem.GetFps();

            m_FlowProgressTime += frameTime;
            while (true)
            {
                // Auto mode uses its own speed setting instead of the text-speed setting.
                var speed = CGameOption.GetTextSpeedTime(CAdvMenu.IsAutoMode() ? CGameWork.m_OptionData.m_AutoSpeed : CGameWork.m_OptionData.m_TextSpeed);
                if (CAdvMenu.IsFastMode() || CAdv.IsShiftMode())
                {
                    speed = 0;
                }
                if (m_FlowProgressTime < speed)
                {
                    break;
                }
                m_FlowProgressTime -= speed;
                // Nothing is left to reveal, so the method returns true.
                if (m_DrawPoint >= m_MojiPtnList.Count)
                {
                    break;
                }
                // After a tap during drawing this jumps to the last entry, so this step renders
                // everything and the draw point then reaches the end.
                if (m_bMesAllDraw)
                {
                    var lastPoint = m_MojiPtnList.Count - 1;
                    m_DrawPoint = lastPoint;
                }

                // 以降、1文字単位の処理
                var isAlphaString = false; // <alpha>で透明に表示回避
                var isRuby = false; // <ruby>のルビの文字数を数える（HACK:文字数分のみalpha0（透明）を加えている為、アニメーションしないルビ文字は打ち出しでアニメーションしない）
                // rubyPoint counts entries appended as visible since the last ruby tag, the tag
                // itself included. rubyBasePoint is where the ruby text begins in m_DrawString,
                // just after the opening of the ruby tag. rubyBaseMojiCount holds the ruby text's
                // length.
                var rubyPoint = 0;
                var rubyBasePoint = 0;
                var rubyBaseMojiCount = 0f;
                // Set when the entry after the draw point is a Normal character inside a ruby, so
                // the ruby text is shown only in part.
                var isRubySmallAlpha = false;
                m_DrawString.Clear();
                for (var i = 0; i < m_MojiPtnList.Count; i++)
                {
                    if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRuby)
                    {
                        isRuby = true;
                        rubyPoint = 0;
                        rubyBaseMojiCount = m_MojiPtnList[i].m_RubyStr.Length;
                        rubyBasePoint = m_DrawString.Length;
                        rubyBasePoint += "<ruby=".Length;
                    }
                    else if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRubyEnd)
                    {
                        isRuby = false;
                    }

                    // Entries before the draw point are appended as they are, tags included.
                    if (i < m_DrawPoint)
                    {
                        m_DrawString.Append(m_MojiPtnList[i].m_String);
                        rubyPoint++;
                    }
                    else
                    {
                        // 1度だけ<alpha>による透明タグの挿入   
                        if (!isAlphaString && i >= m_DrawPoint + 1 && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                        {
                            // A single transparent-alpha tag goes before the first Normal entry
                            // after the draw point. This keeps the unrevealed text in the layout
                            // but invisible, while the entry at the draw point itself stays
                            // visible.
                            m_DrawString.Append("<alpha=#00>");
                            isAlphaString = true;
                        }
                        if (i == m_DrawPoint + 1)
                        {
                            // ルビ、打ち出し開始位置
                            if (isRuby && m_MojiPtnList[i].m_MojiType == EMojiType.Normal)
                            {
                                isRubySmallAlpha = true;
                            }
                        }

                        if (m_MojiPtnList[i].m_MojiType == EMojiType.TagRubyEnd)
                        {
                            if (isRubySmallAlpha && m_MojiPtnList[i].m_RubyBaseMojiCount > 0)
                            {
                                // The share of ruby text shown follows rubyPoint over the base
                                // count. Example: a ruby text of length 3, m_RubyBaseMojiCount 2
                                // and rubyPoint 1 give (int)(3 * 1 / 2.0) = 1, so one ruby
                                // character stays opaque and the rest turn transparent.
                                var insertPoint = (int)((float)rubyBaseMojiCount * (float)rubyPoint / (float)m_MojiPtnList[i].m_RubyBaseMojiCount);
                                // The transparent marker goes in first, because inserting the
                                // opaque one at rubyBasePoint first would shift every later index.
                                // Both markers are in backslash-escaped form inside the ruby
                                // attribute.
                                m_DrawString.Insert(rubyBasePoint + insertPoint, "\\<alpha=#00\\>");
                                m_DrawString.Insert(rubyBasePoint, "\\<alpha=#FF\\>");
                            }
                            m_DrawString.Append(m_MojiPtnList[i].m_String);
                        }
                        else if (m_MojiPtnList[i].m_MojiType != EMojiType.TagAlpha &&
                            m_MojiPtnList[i].m_MojiType != EMojiType.TagColor &&
                            m_MojiPtnList[i].m_MojiType != EMojiType.TagColorEnd
                        )
                        {
                            // Reached only for entries other than color and alpha tags, so past
                            // the draw point no color tag follows the transparent-alpha tag; size,
                            // ruby and string tags stay.
                            m_DrawString.Append(m_MojiPtnList[i].m_String);
                        }
                    }
                }

                m_MesTMPEx.SetText(m_DrawString.ToString());

                // Advances at least one entry and then past any tag or escape entries, so each
                // step ends on a Normal entry or at the end.
                do
                {
                    m_DrawPoint++;
                    if (m_DrawPoint == m_MojiPtnList.Count)
                    {
                        break;
                    }
                } while (m_MojiPtnList[m_DrawPoint].m_MojiType != EMojiType.Normal);
            }
            return m_DrawPoint >= m_MojiPtnList.Count;
        }

        /// <summary>
        /// Splits i_Mes into entries. Each recognized tag becomes one entry and the index jumps
        /// past its closing '&gt;'. A '&lt;' with an unknown tag or no '&gt;' becomes a plain
        /// character, and name and hono insertions expand into one entry per character. Example:
        /// for "&lt;color=red&gt;" at index 0 the tag is "color=red" (9 characters), i becomes 10,
        /// the '&gt;' position, and the loop's i++ moves to 11.
        /// </summary>
        private void _MesToCharaPattern(string i_Mes)
        {
            // Counts plain characters since the last ruby tag and is saved on the closing ruby
            // entry as its base count; characters from name and hono insertions are not counted.
            var rubyBasePoint = 0;
            for (int i = 0, count = i_Mes.Length; i < count; i++)
            {
                var testMoji = i_Mes.Substring(i, 1);
                var mojiPat = new CMojiPtn();
                var isNormalMoji = false;
                if (testMoji == "<")
                {
                    var tagEnd = i_Mes.IndexOf(">", i);
                    if (tagEnd != -1)
                    {
                        var tag = i_Mes.Substring(i + 1, tagEnd - (i + 1));
                        if (tag.StartsWith("color="))
                        {
                            mojiPat.m_MojiType = EMojiType.TagColor;
                            mojiPat.m_String = "<" + tag + ">";
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("/color"))
                        {
                            mojiPat.m_MojiType = EMojiType.TagColorEnd;
                            mojiPat.m_String = "<" + tag + ">";
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("alpha="))
                        {
                            mojiPat.m_MojiType = EMojiType.TagAlpha;
                            mojiPat.m_String = "<" + tag + ">";
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("size="))
                        {
                            mojiPat.m_MojiType = EMojiType.TagSize;
                            mojiPat.m_String = "<" + tag + ">";
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("/size"))
                        {
                            mojiPat.m_MojiType = EMojiType.TagSizeEnd;
                            mojiPat.m_String = "<" + tag + ">";
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("ruby="))
                        {
                            mojiPat.m_MojiType = EMojiType.TagRuby;
                            mojiPat.m_String = "<" + tag + ">";
                            mojiPat.m_RubyStr = tag.Substring("ruby=".Length);
                            rubyBasePoint = 0;
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("/ruby"))
                        {
                            mojiPat.m_MojiType = EMojiType.TagRubyEnd;
                            mojiPat.m_String = "<" + tag + ">";
                            mojiPat.m_RubyBaseMojiCount = rubyBasePoint;
                            m_MojiPtnList.Add(mojiPat);
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("string="))
                        {
                            // Only string=name is expanded, into one entry per character of the
                            // inserted name; any other string tag stays a single TagString entry
                            // that is written out as a tag.
                            if (tag == "string=name")
                            {
                                var name = m_MesTMPEx.GetInsertString("name");
                                for (var j = 0; j < name.Length; j++)
                                {
                                    if (j != 0)
                                    {
                                        // The first character reuses the entry made for the tag
                                        // and each later one needs a new entry; an empty name adds
                                        // nothing.
                                        mojiPat = new CMojiPtn();
                                    }
                                    mojiPat.m_String = name.Substring(j, 1);
                                    if (mojiPat.m_String == "\u200b") // ゼロ幅スペース
                                    {
                                        mojiPat.m_MojiType = EMojiType.TagEscape;
                                    }
                                    else
                                    {
                                        mojiPat.m_MojiType = EMojiType.Normal;
                                    }
                                    m_MojiPtnList.Add(mojiPat);
                                }
                            }
                            else
                            {
                                mojiPat.m_MojiType = EMojiType.TagString;
                                mojiPat.m_String = "<" + tag + ">";
                                m_MojiPtnList.Add(mojiPat);
                            }
                            i += tag.Length + 1;
                        }
                        else if (tag.StartsWith("strfunc="))
                        {
                            // CTmpeString.GetParam参照
                            var key = "strfunc=";
                            var keyLength = key.Length;
                            var param = CTmpeString.GetParamArg(tag.Substring(keyLength, tag.Length - keyLength));
                            // Only the hono function is expanded, by passing param[1] to
                            // CAdvMes.GetHono and adding each returned character as a Normal
                            // entry.
                            if (param[0] == "hono")//key文字列は小文字で比較
                            {
                                var hono = CAdvMes.GetHono(param[1]);
                                for (var j = 0; j < hono.Length; j++)
                                {
                                    if (j != 0)
                                    {
                                        mojiPat = new CMojiPtn();
                                    }
                                    mojiPat.m_String = hono.Substring(j, 1);
                                    mojiPat.m_MojiType = EMojiType.Normal;
                                    m_MojiPtnList.Add(mojiPat);
                                }
                            }
                            else
                            {
                                // 未対応のstrfuncは、タグのまま表示させる
                                mojiPat.m_MojiType = EMojiType.TagString;
                                mojiPat.m_String = "<" + tag + ">";
                                m_MojiPtnList.Add(mojiPat);
                            }
                            i += tag.Length + 1;
                        }
                        else
                        {
                            isNormalMoji = true;
                        }
                    }
                    else
                    {
                        isNormalMoji = true;
                    }
                }
                else
                {
                    isNormalMoji = true;
                }
                // Only these characters count toward the ruby base and are added to m_bodytext.
                if (isNormalMoji)
                {
                    mojiPat.m_MojiType = EMojiType.Normal;
                    mojiPat.m_String = testMoji;
                    rubyBasePoint++;
                    m_bodytext += mojiPat.m_String;
                    m_MojiPtnList.Add(mojiPat);
                }
            }
        }
        /// <summary>
        /// Handles pushes of both buttons in priority order: leaving fast mode, which also ends
        /// auto, then leaving auto mode, then closing a slid-out menu. Only when none applies does
        /// the send button act, ending the wait if drawing is done or else asking the next reveal
        /// step to show everything.
        /// </summary>
        private void _PushButton(CButton i_Btn)
        {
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
            if (i_Btn.m_Key == SendBtnKey && !CAdvMenu.IsAutoMode())
            {
                if (m_Seq == ESeq.MesSendWait || m_Seq == ESeq.NextCom)
                {
                    m_bEndJudge = true;
                }
                else if (m_Seq == ESeq.MesDrawing)
                {
                    m_bMesAllDraw = true;
                }
            }
        }

        /// <summary>
        /// Fast mode is switched on from this send-button callback and off again from _UpButton.
        /// While it is on, reveal speed is zero and, in auto mode, the wait ends at once.
        /// </summary>
        private void _OnButton(CButton i_Btn)
        {
            if (!CAdvMenu.IsFastMode())
            {
                CAdvMenu.SetFastMode();
            }
        }

        private void _UpButton(CButton i_Btn, PointerEventData i_EventData)
        {
            if (CAdvMenu.IsFastMode())
            {
                CAdvMenu.SetFastModeEnd();
            }
        }
    }
}
