/*
 * Runs a Unity test panel for trying ADV presentation commands by hand. ModeChange slides the
 * command panels (background, bust, screen, voice, builder, still and deploy test) in and out with
 * DOTween. Each Set or Play method reads its panel's input fields and passes the parsed values to
 * the Adv managers. Update polls the dropdowns every frame and caches each selection in a mode
 * field, and the Set methods branch on those cached values. Start has to run first, because it
 * finds the builder content transform and fills the voice and still dropdowns.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Galvarex.Adv;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Home;
using System.Collections.Generic;

namespace Galvarex.AdvTester
{
    public class CAdvScriptTester : MonoBehaviour
    {
        //背景
        [SerializeField]
        private Transform m_BG_Panel;

        /// <summary>
        /// Background name. SetBG always drops its first character, and a leading "t" picks the
        /// CAdvBgMgr path.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_BG_Name;

        /// <summary>
        /// X, Y and Z are only read on the map path, where they are joined as raw text without
        /// being parsed.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_BG_X;

        [SerializeField]
        private TMP_InputField m_BG_Y;

        [SerializeField]
        private TMP_InputField m_BG_Z;


        //バスト
        [SerializeField]
        private Transform m_Bust_Panel;

        /// <summary>
        /// Dropdown polled by BustUpdate: index 0 shows the sprite and face fields, index 1 shows
        /// the move fields.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_BustMode;

        [SerializeField]
        private TMP_InputField m_Bust;

        [SerializeField]
        private TMP_InputField m_Face;

        [SerializeField]
        private TMP_InputField m_Bust_X;

        [SerializeField]
        private TMP_InputField m_Bust_Y;

        /// <summary>
        /// Move time, parsed as an integer and passed to CAdvBustMgr.Move unchanged, unlike the
        /// screen times, which are divided by 60.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_Bust_Time;

        [SerializeField]
        private TMP_Dropdown m_Bust_Ease; 


        //画面
        [SerializeField]
        private Transform m_Screen_Panel;

        /// <summary>
        /// Dropdown polled by ScreenUpdate: index 0 is a camera move and index 1 is a zoom.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_ScreenDrop;

        [SerializeField]
        private TMP_InputField m_Screen_X;

        [SerializeField]
        private TMP_InputField m_Screen_Y;

        [SerializeField]
        private TMP_Dropdown m_Screen_Ease;

        [SerializeField]
        private TMP_InputField m_Screen_Time;

        [SerializeField]
        private TMP_InputField m_Screen_Zoom;

        [SerializeField]
        private TMP_InputField m_Screen_ZoomTime;


        //ボイス
        [SerializeField]
        private Transform m_Voice_Panel;

        /// <summary>
        /// Dropdown polled by VoiceUpdate: index 0 plays the whole clip and index 1 plays the part
        /// between the start and stop times.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_VoiceDrop;

        [SerializeField]
        private TMP_Dropdown m_VoiceType;

        /// <summary>
        /// Start time in seconds. PlayVoice converts it to milliseconds for playback and also uses
        /// it as the first value shown by the on-screen timer.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_StartTime;

        [SerializeField]
        private TMP_InputField m_StopTime;

        /// <summary>
        /// Shows voiceTimer with two decimals while a voice is playing.
        /// </summary>
        [SerializeField]
        private TMP_Text m_VoiceTimer;


        //スクリプトビルダー
        [SerializeField]
        private Transform m_Builder_Panel;

        /// <summary>
        /// Prefab that AddBuilderCell clones into the builder's scroll content.
        /// </summary>
        [SerializeField]
        private GameObject m_BuilderCell;

        //スチル
        [SerializeField]
        private Transform m_Still_Panel;

        [SerializeField]
        private TMP_Dropdown m_StillDrop;

        [SerializeField]
        private TMP_Dropdown m_StillType;

        [SerializeField]
        private Transform m_Deploy_Panel;

        [SerializeField]
        private TMP_Dropdown m_DeployMode;

        /// <summary>
        /// Character ID passed to CGachaNewJoin.Create in deploy mode 0.
        /// </summary>
        [SerializeField]
        private TMP_InputField m_DeployCharaID;


        //現在のモード
        private int mode;
        /// <summary>
        /// Mode that was active before the last ModeChange call. A press that matches it is treated
        /// as a second press of the same button, which closes everything.
        /// </summary>
        private int premode;

        private int BustMode; //バストのモード
        private int ScreenMode; //画面演出のモード
        /// <summary>
        /// Cached voice dropdown index. PlayVoice handles only 0 and 1 and ignores other values.
        /// </summary>
        private int VoiceMode;

        private int StillMode; //スチルのモード

        private int DeployMode; //配置テストのモード

        private string voicePack; //ボイスパック
        private string voiceFile; //ボイスファイル

        /// <summary>
        /// Seconds shown on the voice timer. PlayVoice sets it to 0 or to the partial start time,
        /// and _VoiceIconUpdate advances it while a clip plays.
        /// </summary>
        private float voiceTimer;

        /// <summary>
        /// Found by path in Start, so AddBuilderCell depends on that hierarchy path staying valid.
        /// </summary>
        private Transform builderContent;

        private Transform builderAddButton;

        /// <summary>
        /// Added to this GameObject on the first deploy mode 2 call and reused afterwards, so
        /// repeated calls never stack components.
        /// </summary>
        private CEnhancementProduction m_Production;

        /// <summary>
        /// Optional. _VoiceIconUpdate does nothing when it is unassigned.
        /// </summary>
        [SerializeField]
        private GameObject voiceIcon;


        /// <summary>
        /// All cached modes start at 0, so the dropdown handlers in Update fire only after a
        /// dropdown is moved away from index 0.
        /// </summary>
        void Start()
        {
            mode = 0;
            premode = 0;
            BustMode = 0;
            ScreenMode = 0;
            VoiceMode = 0;
            StillMode = 0;

            DeployMode = 0;

            // UI関連
            builderContent = transform.Find("Canvas/MainPanel/Builder/Panel/Image/Scroll View/Viewport/Content");
            // AddBuilderCell moves this button to the end each time so it stays below every added
            // cell.
            builderAddButton = builderContent.Find("AddButton");

            // ボイスリスト変更
            VoiceTypeSet();
            // スチルリスト変更
            StillSet();
        }

        /// <summary>
        /// Polls the dropdowns and the voice state every frame, since these handlers are not hooked
        /// to dropdown events.
        /// </summary>
        void Update()
        {
            BustUpdate();
            ScreenUpdate();
            DeployUodate();
            VoiceUpdate();
            _VoiceIconUpdate();
        }

        /// <summary>
        /// コマンドの変更
        /// </summary>
        public void ModeChange (int _mode)
        {
            //現在のモードを保存しつつMODE変更
            premode = mode;
            // Example: opening bust gives premode 0 and mode 2, which slides the bust panel in.
            // Pressing bust again gives premode 2 and mode 2, which closes everything.
            mode = _mode;

            //選ばれたコマンドを表示
            //現在と一緒なら非表示
            if (premode == mode)
            {
                //全て非表示にする
                m_BG_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                m_Bust_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                m_Screen_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                m_Voice_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);

                // The builder opens with a horizontal slide followed by a vertical one. Closing
                // reverses this: it first drops to y = -240, then slides to x = 0 after a 0.26 s
                // delay.
                if (premode == 5)
                {
                    m_Builder_Panel.DOLocalMoveY(-240, 0.25f).SetEase(Ease.InSine);
                    m_Builder_Panel.DOLocalMoveX(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
                }
                else
                {
                    m_Builder_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                }

                // Same two-step close as the builder, dropping to y = -300 first.
                if(premode == 6)
                {
                    m_Still_Panel.DOLocalMoveY(-300, 0.25f).SetEase(Ease.InSine);
                    m_Still_Panel.DOLocalMoveX(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
                }
                else
                {
                    m_Still_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                }

                // Same two-step close, dropping to y = -500. The deploy panel belongs to mode 11.
                if (premode == 11)
                {
                    m_Deploy_Panel.DOLocalMoveY(-500, 0.25f).SetEase(Ease.InSine);
                    m_Deploy_Panel.DOLocalMoveX(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
                }
                else
                {
                    m_Deploy_Panel.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack);
                }

                // Resets to the closed state, so the next ModeChange sees premode 0 and can slide
                // a panel in.
                mode = 0;

                //SE
                CSound.PlaySE(CSnddef.SE_CLOSE);
                // Returns early so the opening moves and SE_OPEN below are skipped.
                return;
            }

            //コマンドパネルが無い時はそのままスライドイン
            //背景
            if (premode == 0 && mode == 1)
            {
                m_BG_Panel.DOLocalMoveX(350, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                m_BG_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }
            //バスト
            if (premode == 0 && mode == 2)
            {
                m_Bust_Panel.DOLocalMoveX(350, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                m_Bust_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //画面演出
            if (premode == 0 && mode == 3)
            {
                m_Screen_Panel.DOLocalMoveX(350, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                m_Screen_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //ボイス
            if (premode == 0 && mode == 4)
            {
                m_Voice_Panel.DOLocalMoveX(350, 0.5f).SetEase(Ease.OutBack);
            }
            else
            {
                m_Voice_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //スクリプトビルダー
            if (premode == 0 && mode == 5)
            {
                m_Builder_Panel.DOLocalMoveX(350, 0.25f).SetEase(Ease.OutSine);
                m_Builder_Panel.DOLocalMoveY(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
            }
            else
            {
                m_Builder_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //スチル
            if (premode == 0 && mode == 6)
            {
                m_Still_Panel.DOLocalMoveX(350, 0.25f).SetEase(Ease.OutSine);
                m_Still_Panel.DOLocalMoveY(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
            }
            else
            {
                m_Still_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //配置テスト
            if (premode == 0 && mode == 11)
            {
                m_Deploy_Panel.DOLocalMoveX(350, 0.25f).SetEase(Ease.OutSine);
                m_Deploy_Panel.DOLocalMoveY(0, 0.24f).SetEase(Ease.OutSine).SetDelay(0.26f);
            }
            else
            {
                m_Deploy_Panel.DOLocalMoveX(-300, 0.5f).SetEase(Ease.OutBack);
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OPEN);
        }

        /// <summary>
        /// 背景切替
        /// </summary>
        public void SetBG()
        {
            //既存の背景を削除
            CAdvBgMgr.Close(1);
            // Closes both background kinds in slot 1 before opening one, so a map and a still
            // background never stay up together.
            CAdvMapMgr.Close(1);
            //立ち絵を表示
            CAdvScreen.SpriteRendererEnable(true);
            //背景を表示
            if (m_BG_Name.text.StartsWith("t"))
            {
                // Example: "t05" opens background "05". Any other first character is also dropped:
                // "m12" with X, Y and Z set to 1, 2 and 3 sends "12,1,2,3" to CAdvMapMgr. An empty
                // name throws at Substring(1).
                CAdvBgMgr.Open(m_BG_Name.text.Substring(1), 1);
            }
            else
            {
                CAdvMapMgr.Open(m_BG_Name.text.Substring(1) + "," + m_BG_X.text + "," + m_BG_Y.text + "," + m_BG_Z.text, 1);
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OK);
        }

        /// <summary>
        /// バスト表示が選ばれたらUIを更新
        /// </summary>
        void BustUpdate()
        {
            // Acts only when the dropdown index changes. A change to any index other than 0 or 1
            // updates the cache but leaves the field visibility unchanged.
            if (m_BustMode.value != BustMode)
            {
                BustMode = m_BustMode.value;

                if (BustMode == 0)
                {
                    m_Bust.gameObject.SetActive(true);
                    m_Face.gameObject.SetActive(true);
                    m_Bust_X.gameObject.SetActive(false);
                    m_Bust_Y.gameObject.SetActive(false);
                    m_Bust_Time.gameObject.SetActive(false);
                    m_Bust_Ease.gameObject.SetActive(false);
                }
                else if (BustMode == 1)
                {
                    m_Bust.gameObject.SetActive(false);
                    m_Face.gameObject.SetActive(false);
                    m_Bust_X.gameObject.SetActive(true);
                    m_Bust_Y.gameObject.SetActive(true);
                    m_Bust_Time.gameObject.SetActive(true);
                    m_Bust_Ease.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// バストの設定
        /// </summary>
        public void SetBust()
        {
            // Mode 0 shows bust slot 0 with the typed sprite and face names. Mode 1 moves slot 0,
            // with ease index 1 mapped to InCubic, 2 to OutCubic and any other value to Linear. A
            // non-integer X, Y or time throws a FormatException from int.Parse.
            if (BustMode == 0)
            {
                //立ち絵を表示
                CAdvScreen.SpriteRendererEnable(true);
                //バストを表示
                CAdvBustMgr.Open(0, m_Bust.text, m_Face.text, 1, 1);
            }
            else if (BustMode == 1)
            {
                //イージング設定
                Ease ease = Ease.Linear;
                //選択次第で変更
                //inCubic
                if (m_Bust_Ease.value == 1)
                {
                    ease = Ease.InCubic;
                }
                //outCubic
                if (m_Bust_Ease.value == 2)
                {
                    ease = Ease.OutCubic;
                }


                //バストを移動
                CAdvBustMgr.Move(0, int.Parse(m_Bust_X.text), int.Parse(m_Bust_Y.text), int.Parse(m_Bust_Time.text), ease);
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OK);
        }

        /// <summary>
        /// 画面演出が選ばれたらUIを更新
        /// </summary>
        void ScreenUpdate()
        {
            // Same change check as BustUpdate. Index 0 shows the move fields and index 1 shows the
            // zoom fields.
            if (m_ScreenDrop.value != ScreenMode)
            {
                ScreenMode = m_ScreenDrop.value;

                if (ScreenMode == 0)
                {
                    m_Screen_X.gameObject.SetActive(true);
                    m_Screen_Y.gameObject.SetActive(true);
                    m_Screen_Ease.gameObject.SetActive(true);
                    m_Screen_Time.gameObject.SetActive(true);
                    m_Screen_Zoom.gameObject.SetActive(false);
                    m_Screen_ZoomTime.gameObject.SetActive(false);
                }
                else if (ScreenMode == 1)
                {
                    m_Screen_X.gameObject.SetActive(false);
                    m_Screen_Y.gameObject.SetActive(false);
                    m_Screen_Ease.gameObject.SetActive(false);
                    m_Screen_Time.gameObject.SetActive(false);
                    m_Screen_Zoom.gameObject.SetActive(true);
                    m_Screen_ZoomTime.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 画面演出の設定
        /// </summary>
        public void SetScreen()
        {
            //カメラ移動
            if (ScreenMode == 0)
            {
                //イージング設定
                Ease ease = Ease.Linear;
                //選択次第で変更
                //inCubic
                if (m_Screen_Ease.value == 1)
                {
                    // Uses the same ease mapping as SetBust. The move time and the zoom time are
                    // divided by 60 before the call, so 90 becomes 1.5.
                    ease = Ease.InCubic;
                }
                //outCubic
                if (m_Screen_Ease.value == 2)
                {
                    ease = Ease.OutCubic;
                }


                //画面を移動
                CAdvScreen.ScreenMove(int.Parse(m_Screen_X.text), int.Parse(m_Screen_Y.text), int.Parse(m_Screen_Time.text) / 60.0f, ease);
            }
            //画面ズーム
            else if (ScreenMode == 1)
            {
                //画面をズーミング
                CAdvScreen.ScreenZoom(int.Parse(m_Screen_Zoom.text), int.Parse(m_Screen_ZoomTime.text) / 60.0f);
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OK);
        }

        /// <summary>
        /// ボイス再生の設定
        /// </summary>
        void VoiceUpdate()
        {
            // Shows the start and stop fields only for partial playback (index 1).
            if (m_VoiceDrop.value != VoiceMode)
            {
                VoiceMode = m_VoiceDrop.value;

                if (VoiceMode == 0)
                {
                    m_StartTime.gameObject.SetActive(false);
                    m_StopTime.gameObject.SetActive(false);
                }
                else if (VoiceMode == 1)
                {
                    m_StartTime.gameObject.SetActive(true);
                    m_StopTime.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// ボイスリストを設定
        /// </summary>
        void VoiceTypeSet()
        {
            // Rebuilds the list from scratch. Each option text must match a caption string
            // compared in SetVoiceFile character for character, or no voice is found.
            m_VoiceType.options.Clear();
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "八舞耶倶矢 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "夜刀神十香 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "四糸乃 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "八舞耶弓弦 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "フェリス join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "ミラン join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "ライナ join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "シオン join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "星ノ守千秋 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "天道花憐 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "星ノ守心春 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "トール join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "姫島朱乃 join" });
            m_VoiceType.options.Add(new TMP_Dropdown.OptionData { text = "アーシア join" });
            // Updates the caption text that SetVoiceFile reads.
            m_VoiceType.RefreshShownValue();
        }

        /// <summary>
        /// ボイスファイルをセット
        /// </summary>
        void SetVoiceFile()
        {
            // Starts empty and stays empty when the caption matches none of the known texts, which
            // is the case PlayVoice checks for.
            string _voice = "";
            //八舞耶倶矢 join
            if (m_VoiceType.captionText.text == "八舞耶倶矢 join")
            {
                _voice = "dal_kagya_001_01";
            }
            //夜刀神十香 join
            else if(m_VoiceType.captionText.text == "夜刀神十香 join")
            {
                _voice = "dal_tohka_001_01";
            }
            //四糸乃 join
            else if (m_VoiceType.captionText.text == "四糸乃 join")
            {
                _voice = "dal_ysino_001_01";
            }
            //八舞耶弓弦 join
            else if (m_VoiceType.captionText.text == "八舞耶弓弦 join")
            {
                _voice = "dal_yuzru_001_01";
            }
            //フェリス join
            else if (m_VoiceType.captionText.text == "フェリス join")
            {
                _voice = "dyd_feris_001_01";
            }
            //ミラン join
            else if (m_VoiceType.captionText.text == "ミラン join")
            {
                _voice = "dyd_miran_001_01";
            }
            //ライナ join
            else if (m_VoiceType.captionText.text == "ライナ join")
            {
                _voice = "dyd_tyner_001_01";
            }
            //シオン join
            else if (m_VoiceType.captionText.text == "シオン join")
            {
                _voice = "dyd_siona_001_01";
            }
            //星ノ守千秋 join
            else if (m_VoiceType.captionText.text == "星ノ守千秋 join")
            {
                _voice = "gms_chaki_001_01";
            }
            //天道花憐 join
            else if (m_VoiceType.captionText.text == "天道花憐 join")
            {
                _voice = "gms_karen_001_01";
            }
            //星ノ守心春 join
            else if (m_VoiceType.captionText.text == "星ノ守心春 join")
            {
                _voice = "gms_konha_001_01";
            }
            //トール join
            else if (m_VoiceType.captionText.text == "トール join")
            {
                _voice = "hck_torua_001_01";
            }
            //姫島朱乃 join
            else if (m_VoiceType.captionText.text == "姫島朱乃 join")
            {
                _voice = "hdd_akeno_001_01";
            }
            //アーシア join
            else if (m_VoiceType.captionText.text == "アーシア join")
            {
                _voice = "hdd_asiaa_001_01";
            }


            // The file name is always the pack name plus "_sys01_001", so pack P plays file
            // P_sys01_001. With no match the file is just "_sys01_001".
            voicePack = _voice;
            voiceFile = _voice + "_sys01_001";
        }

        /// <summary>
        /// ボイスを再生
        /// </summary>
        public void PlayVoice()
        {
            //ボイスファイルをセット
            SetVoiceFile();
            // Stops here when the caption matched no known voice.
            if(voicePack == "")
            {
                return;
            }
            //全て再生
            if (VoiceMode == 0)
            {
                // Whole-clip playback, so the timer counts from zero.
                Galvarex.Adv.CAdvVoice.Play(voicePack, voiceFile);
                voiceTimer = 0;
            }
            //部分再生
            else if (VoiceMode == 1)
            {
                // The start time is sent in milliseconds (1.5 becomes 1500) and the stop time as
                // the parsed float, unchanged. Non-numeric text throws from float.Parse.
                Galvarex.Adv.CAdvVoice.Play(voicePack, voiceFile, (long)(float.Parse(m_StartTime.text) * 1000), float.Parse(m_StopTime.text));
                // Starts the timer at the start offset so the display shows the position within
                // the clip.
                voiceTimer = float.Parse(m_StartTime.text);
            }
        }

        /// <summary>
        /// Appends an empty builder cell. It needs the references that Start looks up.
        /// </summary>
        public void AddBuilderCell()
        {
            Instantiate(m_BuilderCell, builderContent);
            // Moves the add button back to the end of the content after the clone is added.
            builderAddButton.SetAsLastSibling();
        }

        /// <summary>
        /// スチルリストを設定
        /// </summary>
        void StillSet()
        {
            // Holds a single still option. Its text must match the string that GetStillFile
            // compares.
            m_StillType.options.Clear();
            m_StillType.options.Add(new TMP_Dropdown.OptionData { text = "スチル000_001_2" });
            m_StillType.RefreshShownValue();
        }

        /// <summary>
        /// スチルファイル名を送る
        /// </summary>
        string GetStillFile()
        {
            string _still = "";

            // Maps the shown caption to a still asset name. Any other caption returns an empty
            // string.
            if (m_StillType.captionText.text == "スチル000_001_2")
            {
                _still = "still_001";
            }

            return _still;
        }

        /// <summary>
        /// スチルを設定
        /// </summary>
        public void SetStill()
        {
            // Only mode 0 is handled. It hides the character sprites, replaces any open still and
            // starts playback after a delay.
            if (StillMode == 0)
            {
                //立ち絵を非表示
                CAdvScreen.SpriteRendererEnable(false);
                //スチルを表示
                CAdvStill.StillClose();
                CAdvStill.StillOpen(GetStillFile());
                // Started by method name, so renaming StillPlay would break this call without a
                // compile error.
                StartCoroutine("StillPlay");
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OK);
        }

        IEnumerator StillPlay()
        {
            // Waits one second between opening the still and playing it.
            yield return new WaitForSeconds(1);
            CAdvStill.StillPlay();
        }

        /// <summary>
        /// 配置テストが選ばれたらUIを更新
        /// </summary>
        void DeployUodate()
        {
            // Only caches the index. No fields change with the deploy mode.
            if(m_DeployMode.value != DeployMode)
            {
                DeployMode = m_DeployMode.value;
            }
        }

        /// <summary>
        /// 配置テスト
        /// </summary>
        public void SetDeployScene()
        {
            if(DeployMode == 0)
            {
                // Creates the new-join display under the deploy panel with the typed ID, then
                // reloads the script with an empty name.
                CGachaNewJoin.Create(m_Deploy_Panel, m_DeployCharaID.text, 100);

                //リスタート
                CAdv.ScriptReload("");
            }
            else if(DeployMode == 1)
            {
                // The list goes to the condition request and then to SceneSettingCharaPlay, and
                // stays empty if the request is skipped.
                List<(string name, string value, bool isMultiple)> cond_List = new List<(string name, string value, bool isMultiple)>();
                // Looks up the character from the graphic possession ID in the option data.
                CCharacters.CParameter ccp= CCharacters.Get_ByPossID(CGameWork.m_OptionData.m_GraphicCharacterPossID);
                // When no character matches, the request is skipped, but SceneSettingCharaPlay
                // still runs with a null parameter.
                if (ccp != null) 
                {
					CNetworkRequest.ReqApiConditionCharacter(CGameVoice.GetCondReqestList(ccp, CGameVoice.Category.home), cond_List, true);
				}

				//組み込み再生
				CAdv.SceneSettingCharaPlay(0, ccp, CGameVoice.Category.home, cond_List, null);

                //テストスタート
                CAdv.ScriptReload("");
            }
            else if(DeployMode == 2)
            {
                // Uses the parameters at index 0 and an empty deploy array. Unlike modes 0 and 1,
                // this mode does not reload the script.
                CEnhancementCharacters.CParameter _param = CEnhancementCharacters.GetParam(0);
                string[] _deploy = new string[0];

                if (m_Production == null)
                {
                    m_Production = gameObject.AddComponent<CEnhancementProduction>();
                }

                m_Production.InitCharacter(transform, _param, _deploy);
            }

            //SE
            CSound.PlaySE(CSnddef.SE_OK);
        }

        void _VoiceIconUpdate()
        {
            // Unity's null check covers an unassigned or destroyed icon.
            if (!voiceIcon) { return; }

            // While a clip plays, shows the icon and adds the frame time to the timer. Example:
            // 1.50 + 0.016 displays as "1.52". The timer keeps its last value after playback
            // stops.
            if (CAdvVoice.IsPlaying())
            {
                if (!voiceIcon.activeInHierarchy)
                {
                    voiceIcon.SetActive(true);

                }

                voiceTimer += Time.deltaTime;
                m_VoiceTimer.text = voiceTimer.ToString("f2");
            }
            else
            {
                if (voiceIcon.activeInHierarchy)
                {
                    voiceIcon.SetActive(false);
                }
            }
        }
    }
}
