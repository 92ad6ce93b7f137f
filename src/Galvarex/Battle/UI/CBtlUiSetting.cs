/*
 * Runs the in-battle settings screen, which keeps three volume sliders with plus/minus buttons and
 * five ON/OFF option pairs in step with CGameWork.m_OptionData. Awake builds the button controller
 * on the parent canvas's RectTransform. Start then fills every control from the option data and
 * registers each button under a string key, and _OnClick dispatches on that key. Volume changes
 * are pushed to CSound at once, and some toggles also reach into CBattle and CUnitManager so they
 * take effect mid-battle. The option data is saved only in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Obdanor.Feature;
using Galvarex.Unit;
using TMPro;

namespace Galvarex.Battle.UI
{
    // バトル時の設定画面
    public class CBtlUiSetting : MonoBehaviour
    {
        /// <summary>
        /// Holds every button registered in Start and InitSwitchButton under a string key; _OnClick
        /// switches on those keys and GetButton finds partners by them, so a key spelled
        /// differently in one place breaks the link.
        /// </summary>
        private CButtonCtr	    m_BtnCtr		= null;
        /// <summary>
        /// Canvas object returned by SelbeDex.CGameObjCtr.SearchParentCanvas for this object; Awake
        /// passes its RectTransform to the button controller.
        /// </summary>
        private GameObject      m_UICanvasObj   = null;
        private GameObject      m_TitleObj      = null;
        private GameObject      m_BackObj       = null;

        /// <summary>
        /// Becomes true only at the end of Start. Assigning slider values inside Start can fire the
        /// onValueChanged handlers, and this flag keeps them from playing the test sound during
        /// that setup.
        /// </summary>
        private bool            m_InitEnd       = false;


        /// <summary>
        /// Awake runs before Start, so m_BtnCtr already exists when Start registers buttons on it.
        /// </summary>
        void Awake()
        {
            m_UICanvasObj = SelbeDex.CGameObjCtr.SearchParentCanvas( gameObject, true );

            // ボタンコントローラ生成
            m_BtnCtr = new CButtonCtr();
            m_BtnCtr.Initialize( m_UICanvasObj.GetComponent<RectTransform>() );
        }


        private void Start()
        {
            // Read once; every control below takes its starting state from these fields.
            CGameOption  opD = CGameWork.m_OptionData;

            //----------------------------------------------
            // BGM
            //----------------------------------------------
            Slider      slD = transform.Find("Object/Bgm/Slider").GetComponent<Slider>();
            // The listener is attached before the value is set, so the next line fires
            // _OnChangeVolumeBgm whenever the value actually changes. That handler writes the
            // volume back from the slider and updates the label without a sound, because m_InitEnd
            // is still false.
            slD.onValueChanged.AddListener( _OnChangeVolumeBgm );
            // Stored volume is a 0 to 1 ratio scaled to the slider's range, for example 0.5 with
            // maxValue 10 gives 5.
            slD.value   = opD.m_BgmVolume * slD.maxValue;

            // Set explicitly as well, because the callback does not run if the slider already held
            // this value.
            transform.Find("Object/Bgm/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;

            // ボタン
            m_BtnCtr.AddButton( "BgmPlus",  transform.Find("Object/Bgm/Btn_tuning_plus").gameObject,   _OnClick, null, null, null, null, null );
            // Keys "BgmPlus" and "BgmMinus" must match the case labels in _OnClick.
            m_BtnCtr.AddButton( "BgmMinus", transform.Find("Object/Bgm/Btn_tuning_minus").gameObject,  _OnClick, null, null, null, null, null );


            //----------------------------------------------
            // SE
            //----------------------------------------------
            slD         = transform.Find("Object/Se/Slider").GetComponent<Slider>();
            // Same listener-then-value order as BGM, so the initial assignment can call
            // _OnChangeVolumeSe silently.
            slD.onValueChanged.AddListener( _OnChangeVolumeSe );
            slD.value   = opD.m_SeVolume * slD.maxValue;

            transform.Find("Object/Se/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
        
            // ボタン
            m_BtnCtr.AddButton( "SePlus",   transform.Find("Object/Se/Btn_tuning_plus").gameObject,      _OnClick, null, null, null, null, null );
            m_BtnCtr.AddButton( "SeMinus",  transform.Find("Object/Se/Btn_tuning_minus").gameObject,     _OnClick, null, null, null, null, null );
        

            //----------------------------------------------
            // Voice
            //----------------------------------------------
            slD         = transform.Find("Object/Voice/Slider").GetComponent<Slider>();
            // Same pattern for voice volume, handled by _OnChangeVolumeVoice.
            slD.onValueChanged.AddListener( _OnChangeVolumeVoice );
            slD.value   = opD.m_VoiceVolume * slD.maxValue;

            transform.Find("Object/Voice/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
        
            // ボタン
            m_BtnCtr.AddButton( "VoicePlus",    transform.Find("Object/Voice/Btn_tuning_plus").gameObject,    _OnClick, null, null, null, null, null );
            m_BtnCtr.AddButton( "VoiceMinus",   transform.Find("Object/Voice/Btn_tuning_minus").gameObject,   _OnClick, null, null, null, null, null );


            // Each call registers a pair keyed name+"On" and name+"Off", and those keys must match
            // the cases in _OnClick.
            InitSwitchButton( "BattleEffect",   transform.Find("Object/AttackProduction"),      opD.m_bGraphicBtlBgAnime );      // バトルエフェクト切り替え
            InitSwitchButton( "SkillConfirm",   transform.Find("Object/SkillConfirmation"),     opD.m_bSkillChoiceConfirm );      // スキル選択時の確認
            InitSwitchButton( "BattleSpeedUp",  transform.Find("Object/BattleDoubleSpeed"),     opD.m_bBattleSpeedUp );      // バトル加速
            InitSwitchButton( "AllAttack",      transform.Find("Object/AllButton"),             opD.m_bAllAttackConfirm );      // 全体攻撃タイミング
            InitSwitchButton( "SkillShortcut",  transform.Find("Object/SkillShortcut"),         opD.m_bSkillShortcut );         // スキルショートカット

            // From here on, any slider change plays the test sound.
            m_InitEnd   = true;
        }


        /// <summary>
        /// Settings are applied live while the screen is open but written out only here, when the
        /// object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            // ゲームデータ保存
            CGameWork.SaveOptionData();
        }


        /// <summary>
        /// Finds both buttons under "Menu_Bgm/ON" and "Menu_Bgm/OFF" of the given parent, whatever
        /// the option. The button matching the current state gets switch true, and if it then
        /// reports m_bButtonSwitch true it is disabled. For example, with i_On true the ON button
        /// is switched and disabled and OFF stays pressable.
        /// </summary>
        void InitSwitchButton( string i_Name, Transform i_Parent, bool i_On )
        {
            CButton button = m_BtnCtr.AddButton( i_Name + "On", i_Parent.Find( "Menu_Bgm/ON" ).gameObject, _OnClick, null, null, null, null, null );
            button.SetAnimeForm( CButton.EAnimeForm.Switch );
            button.SetSwitch( i_On );
            if( button.m_bButtonSwitch == true ) button.Enable( false );

            button = m_BtnCtr.AddButton( i_Name + "Off", i_Parent.Find( "Menu_Bgm/OFF" ).gameObject, _OnClick, null, null, null, null, null );
            button.SetAnimeForm( CButton.EAnimeForm.Switch );
            button.SetSwitch( !i_On );
            if( button.m_bButtonSwitch == true ) button.Enable( false );
        }

        /// <summary>
        /// Ticks the button controller each frame; the sliders do not depend on this and report
        /// through their own listeners.
        /// </summary>
        void Update()
        {
            m_BtnCtr.Update();
        }

        // ボタンが押された
        void _OnClick( CButton i_Btn )
        {
            // Dispatches on the key the button was registered with; a key that matches no case
            // does nothing.
            CGameOption  opD = CGameWork.m_OptionData;

            switch( i_Btn.m_Key )
            {
                //----------------------------------------------
                // BGM調整
                //----------------------------------------------
                case "BgmPlus":
                {
                    // Steps by 0.1 and caps at 1.0; for example 0.95 becomes 1.05 and is clamped
                    // to 1.0.
                    opD.m_BgmVolume += 0.1f;

                    if( opD.m_BgmVolume > 1.0f ) opD.m_BgmVolume = 1.0f;

                    // Applied to the sound system immediately, before the slider is moved.
                    CSound.SetOptionVolumeBGM( opD.m_BgmVolume );

                    Slider      slD = transform.Find("Object/Bgm/Slider").GetComponent<Slider>();
                    // Setting the value fires _OnChangeVolumeBgm when it changes, which recomputes
                    // m_BgmVolume from the slider position and plays the test sound because
                    // m_InitEnd is now true. At the 1.0 cap the value does not change, so no
                    // callback runs.
                    slD.value   = opD.m_BgmVolume * slD.maxValue;

                    transform.Find("Object/Bgm/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;
            case "BgmMinus":
                {
                    // Steps down by 0.1 with a floor of 0; for example 0.05 becomes -0.05 and is
                    // clamped to 0.
                    opD.m_BgmVolume -= 0.1f;

                    if( opD.m_BgmVolume < 0f ) opD.m_BgmVolume = 0f;

                    CSound.SetOptionVolumeBGM( opD.m_BgmVolume );

                    Slider      slD = transform.Find("Object/Bgm/Slider").GetComponent<Slider>();
                    slD.value   = opD.m_BgmVolume * slD.maxValue;

                    transform.Find("Object/Bgm/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;


                //----------------------------------------------
                // SE調整
                //----------------------------------------------
                case "SePlus":
                {
                    // Same 0.1 step and 1.0 cap as BGM, applied to SE volume and its slider.
                    opD.m_SeVolume += 0.1f;

                    if( opD.m_SeVolume > 1.0f ) opD.m_SeVolume = 1.0f;

                    CSound.SetOptionVolumeSE( opD.m_SeVolume );

                    Slider      slD = transform.Find("Object/Se/Slider").GetComponent<Slider>();
                    slD.value   = opD.m_SeVolume * slD.maxValue;

                    transform.Find("Object/Se/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;
                case "SeMinus":
                {
                    // Same 0.1 step and floor of 0 as BGM minus.
                    opD.m_SeVolume -= 0.1f;

                    if( opD.m_SeVolume < 0f ) opD.m_SeVolume = 0f;

                    CSound.SetOptionVolumeSE( opD.m_SeVolume );

                    Slider      slD = transform.Find("Object/Se/Slider").GetComponent<Slider>();
                    slD.value   = opD.m_SeVolume * slD.maxValue;

                    transform.Find("Object/Se/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;


                //----------------------------------------------
                // Voice調整
                //----------------------------------------------
                case "VoicePlus":
                {
                    // Same 0.1 step and 1.0 cap, for voice volume.
                    opD.m_VoiceVolume += 0.1f;

                    if( opD.m_VoiceVolume > 1.0f ) opD.m_VoiceVolume = 1.0f;

                    CSound.SetOptionVolumeVoice( opD.m_VoiceVolume );

                    Slider      slD = transform.Find("Object/Voice/Slider").GetComponent<Slider>();
                    slD.value   = opD.m_VoiceVolume * slD.maxValue;

                    transform.Find("Object/Voice/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;

                case "VoiceMinus":
                {
                    // Same 0.1 step and floor of 0, for voice volume.
                    opD.m_VoiceVolume -= 0.1f;

                    if( opD.m_VoiceVolume < 0f ) opD.m_VoiceVolume = 0f;

                    CSound.SetOptionVolumeVoice( opD.m_VoiceVolume );

                    Slider      slD = transform.Find("Object/Voice/Slider").GetComponent<Slider>();
                    slD.value   = opD.m_VoiceVolume * slD.maxValue;

                    transform.Find("Object/Voice/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + slD.value;
                }
                break;


                //----------------------------------------------
                // バトルエフェクト切り替え
                //----------------------------------------------
                case "BattleEffectOn":
                {
                    // Disables the pressed button and re-enables its partner below, so only the
                    // opposite choice can be pressed next.
                    i_Btn.Enable( false );

                    CButton btOff   = m_BtnCtr.GetButton( "BattleEffectOff" );

                    opD.m_bGraphicBtlBgAnime = true;
                    btOff.SetSwitch( false );
                    btOff.Enable( true );

                    // Battle map animation is switched on live through CBattle.m_Instance, so this
                    // case needs a battle instance in place.
                    CBattle.m_Instance.m_BtlMap.EnableAnimation();

                    CSound.PlaySE( 10002 ); // Seテスト
                }
                break;
                case "BattleEffectOff":
                {
                    i_Btn.Enable( false );

                    CButton btOn    = m_BtnCtr.GetButton( "BattleEffectOn" );

                    opD.m_bGraphicBtlBgAnime = false;
                    btOn.SetSwitch( false );
                    btOn.Enable( true );

                    // Turns the battle map animation off at once to match the stored flag.
                    CBattle.m_Instance.m_BtlMap.DisableAnimation();

                    CSound.PlaySE( 10002 ); // Seテスト
                }
                break;


                //----------------------------------------------
                // スキル選択時の確認
                //----------------------------------------------
                case "SkillConfirmOn":
                    {
                        i_Btn.Enable( false );

                        CButton btOff   = m_BtnCtr.GetButton( "SkillConfirmOff" );

                        // Only the option flag changes here; nothing else in the battle is
                        // notified from this screen.
                        opD.m_bSkillChoiceConfirm   = true;
                        btOff.SetSwitch( false );
                        btOff.Enable( true );

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;
                case "SkillConfirmOff":
                    {
                        i_Btn.Enable( false );

                        CButton btOn    = m_BtnCtr.GetButton( "SkillConfirmOn" );

                        // Clears the flag and re-enables the ON partner.
                        opD.m_bSkillChoiceConfirm   = false;
                        btOn.SetSwitch( false );
                        btOn.Enable( true );

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;

                //----------------------------------------------
                // バトル加速
                //----------------------------------------------
                case "BattleSpeedUpOn":
                    {
                        i_Btn.Enable( false );

                        CButton btOff   = m_BtnCtr.GetButton( "BattleSpeedUpOff" );

                        opD.m_bBattleSpeedUp   = true;
                        btOff.SetSwitch( false );
                        btOff.Enable( true );

                        // Battle speed is applied immediately from the flag just stored.
                        CBattle.m_Instance.SetBattleSpeed( opD.m_bBattleSpeedUp );

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;
                case "BattleSpeedUpOff":
                    {
                        i_Btn.Enable( false );

                        CButton btOn    = m_BtnCtr.GetButton( "BattleSpeedUpOn" );

                        opD.m_bBattleSpeedUp    = false;
                        btOn.SetSwitch( false );
                        btOn.Enable( true );

                        // Same call with the flag now false.
                        CBattle.m_Instance.SetBattleSpeed( opD.m_bBattleSpeedUp );

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;

                //----------------------------------------------
                // 全体攻撃確認
                //----------------------------------------------
                case "AllAttackOn":
                    {
                        i_Btn.Enable( false );

                        CButton btOff   = m_BtnCtr.GetButton( "AllAttackOff" );
                        btOff.SetSwitch( false );
                        btOff.Enable( true );

                        // Flag is set after the partner is re-enabled; the order has no effect
                        // within this case.
                        opD.m_bAllAttackConfirm = true;

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;
                case "AllAttackOff":
                    {
                        i_Btn.Enable( false );

                        CButton btOn    = m_BtnCtr.GetButton( "AllAttackOn" );
                        btOn.SetSwitch( false );
                        btOn.Enable( true );

                        // Clears the flag after restoring the ON partner.
                        opD.m_bAllAttackConfirm = false;

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;


                //----------------------------------------------
                // スキルショートカット
                //----------------------------------------------
                case "SkillShortcutOn":
                    {
                        i_Btn.Enable( false );

                        CButton btOff   = m_BtnCtr.GetButton( "SkillShortcutOff" );
                        btOff.SetSwitch( false );
                        btOff.Enable( true );

                        opD.m_bSkillShortcut    = true;

                        // Every non-null ally unit's rotation panel is told to show the shortcut,
                        // so the display matches the new flag at once; null slots in m_AllyUnits
                        // are skipped.
                        foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits )
                        {
                            if( unit == null ) continue;
                            unit.m_RotationPanel.ShowSkillShortcut();
                        }

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;
                case "SkillShortcutOff":
                    {
                        i_Btn.Enable( false );

                        CButton btOn    = m_BtnCtr.GetButton( "SkillShortcutOn" );
                        btOn.SetSwitch( false );
                        btOn.Enable( true );

                        opD.m_bSkillShortcut = false;

                        // Mirrors the ON case and hides the shortcut on each non-null ally's
                        // panel.
                        foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits )
                        {
                            if( unit == null ) continue;
                            unit.m_RotationPanel.HiddenSkillShortcut();
                        }

                        CSound.PlaySE( 10002 ); // Seテスト
                    }
                    break;

            }
        }

        //----------------------------------------------------
        // BGM用スライダーが変更された
        //----------------------------------------------------
        void _OnChangeVolumeBgm( float i_Vol )
        {
            Slider      slD                 = transform.Find("Object/Bgm/Slider").GetComponent<Slider>();
            // Converts the slider position back to a 0 to 1 ratio, for example 7 with maxValue 10
            // gives 0.7, then caps it at 1.0.
            CGameWork.m_OptionData.m_BgmVolume   = i_Vol / slD.maxValue;

            if( CGameWork.m_OptionData.m_BgmVolume > 1.0f ) CGameWork.m_OptionData.m_BgmVolume = 1.0f;

            CSound.SetOptionVolumeBGM( CGameWork.m_OptionData.m_BgmVolume );

            // The label shows the raw slider value, not the stored ratio.
            transform.Find("Object/Bgm/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + i_Vol;

            // Silent during Start's initial assignments; afterwards every change, including those
            // made by the plus and minus buttons, plays the test sound.
            if( m_InitEnd == true )
            {
                CSound.PlaySE( 10002 ); // Seテスト
            }
        }


        //----------------------------------------------------
        // SE用スライダーが変更された
        //----------------------------------------------------
        void _OnChangeVolumeSe( float i_Vol )
        {
            Slider      slD                 = transform.Find("Object/Se/Slider").GetComponent<Slider>();
            // Same conversion and 1.0 cap as BGM, for SE volume.
            CGameWork.m_OptionData.m_SeVolume    = i_Vol / slD.maxValue;

            if( CGameWork.m_OptionData.m_SeVolume > 1.0f ) CGameWork.m_OptionData.m_SeVolume = 1.0f;

            CSound.SetOptionVolumeSE( CGameWork.m_OptionData.m_SeVolume );

            // Raw slider value shown, as for BGM.
            transform.Find("Object/Se/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + i_Vol;

            if( m_InitEnd == true )
            {
                CSound.PlaySE( 10002 ); // Seテスト
            }
        }


        //----------------------------------------------------
        // Voice用スライダーが変更された
        //----------------------------------------------------
        void _OnChangeVolumeVoice( float i_Vol )
        {
            Slider      slD                     = transform.Find("Object/Voice/Slider").GetComponent<Slider>();
            // Same conversion and 1.0 cap, for voice volume.
            CGameWork.m_OptionData.m_VoiceVolume     = i_Vol / slD.maxValue;

            if( CGameWork.m_OptionData.m_VoiceVolume > 1.0f ) CGameWork.m_OptionData.m_VoiceVolume = 1.0f;

            CSound.SetOptionVolumeVoice( CGameWork.m_OptionData.m_VoiceVolume );

            transform.Find("Object/Voice/Slider/Handle Slide Area/Handle/Text_Value").GetComponent<TextMeshProUGUI>().text = "" + i_Vol;


            // Same m_InitEnd gate as the other sliders.
            if( m_InitEnd == true )
            {
                CSound.PlaySE( 10002 ); // Seテスト
            }
        }

    }
}
