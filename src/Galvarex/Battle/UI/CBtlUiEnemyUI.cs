/*
 * Drives the floating info panel for one front-line enemy in battle: the HP number and bars, the
 * break-gauge segments and icons, status effect icons shown six per page, and the special skill
 * countdown. Start binds the panel to an enemy by parsing the index out of the GameObject name,
 * counts the break icons in the hierarchy and draws the initial state. Update then keeps
 * visibility in step with the enemy's Spine object, steps the animated HP number, can re-project
 * the panel every frame, and slides the damage bar toward the current HP ratio. SetEnemyHpBar
 * picks which Image is that sliding bar and whether it snaps or animates. Break effects are
 * started by LostBreakIcon, polled with IsPlayBreakEffect and cleared with HiddenBreakEffect.
 */
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galvarex.Unit;
using Galvarex;
using Galvarex.MD;
using Galvarex.Game;
using DG.Tweening;

namespace Galvarex.Battle.UI
{
    public class CBtlUiEnemyUI : MonoBehaviour
    {
        /// <summary>
        /// Set by Start or SetEnemyUnit. Every method except SetAdjustPos reads it without a null
        /// check, so they rely on one of those having run.
        /// </summary>
        private CEnemyUnit m_EnemyUnit { get; set; } = null;
        /// <summary>
        /// The "Enemy" child that Update shows or hides to follow the enemy Spine's visibility.
        /// </summary>
        private Transform m_Child = null;

        /// <summary>
        /// Number of Buff01..Buff06 slots, and also the page size when status effects are paged.
        /// </summary>
        private readonly int STATUS_EFF_ICON_MAX = 6;
        /// <summary>
        /// Current status icon page: page p shows list entries 6p through 6p+5.
        /// </summary>
        private int m_StatusEffectIconOffest { get; set; } = 0;

        /// <summary>
        /// Number of BreakNN icons found by Start. It bounds the ring loops and the hiding of
        /// unused icons.
        /// </summary>
        private int m_BreakIconCount = 0;

		/// <summary>
		/// When true, Update re-projects the panel every frame. HiddenEnemyInfo clears it.
		/// </summary>
		public bool m_bUpdateInfoPos { get; set; } = false;
        /// <summary>
        /// Animated HP number. Awake calls Init so it is ready before Start or SetHp use it.
        /// </summary>
        public CPos1Move m_HpValueMove { get; private set; } = new CPos1Move();

        /// <summary>
        /// Set by SetEnemyHpBar when animating. Update clears it once m_MoveHpBar reaches the HP
        /// ratio.
        /// </summary>
        private bool m_IsMoveHpBar { get; set; } = false;
        /// <summary>
        /// The Image that Update slides. Which one this is depends on the break state chosen in
        /// SetEnemyHpBar.
        /// </summary>
        private UnityEngine.UI.Image m_MoveHpBar { get; set; } = null;

        // Use this for initialization
        void Awake()
        {
            m_HpValueMove.Init( 0 );
        }

        // Use this for initialization
        void Start ()
        {
            m_Child = transform.Find( "Enemy" );
            m_StatusEffectIconOffest = 0;

            // 敵ユニットを覚えておく
            List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
            // The name must be "enemy_" plus an integer; for example, "enemy_2" gives index 2.
            // int.Parse throws on any other name, and the list lookup throws if the index is out
            // of range.
            int index = int.Parse( gameObject.name.Replace( "enemy_", "" ) );
            m_EnemyUnit = list[index];
            CEnemyParam enemy_param = ( CEnemyParam )m_EnemyUnit.m_Param;

            string node;
            // Probes Break01, Break02, … until the first one that is missing, so the icon count
            // comes from the hierarchy. Each found icon needs an EffectsParticleRingN (not
            // zero-padded), because that Find result is used without a check. The rings start
            // inactive.
            for( int i = 0; true; i++ )
            {
                node = string.Format( "Enemy/BreakGauge/Break{0:D2}", i + 1 );
                if( transform.Find( node ) == null )
                {
                    break;
                }

                node = string.Format( "Enemy/BreakGauge/EffectsParticleRing{0}", i + 1 );
                transform.Find( node ).gameObject.SetActive( false );
                m_BreakIconCount++;
            }
            // 敵のタイプ
            string enemy_type = CIconUtility.GetTypeIcon( DQuestBattleEnemyParam.GetData( enemy_param.m_ParamID ));
            // Builds the path "Class/<type>.png" and loads the sprite from the common UI icon
            // bundle.
            node = "Class/" + enemy_type+".png";
            Sprite tempSprite = CResource.LoadSpriteCreate(node, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            transform.Find( "Enemy/HPGuge/Class" ).GetComponent<Image>().sprite = tempSprite;
            // HP
            transform.Find( "Enemy/HPGuge/Txt_Hp_Num" ).GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( m_EnemyUnit.m_Param.m_HpUI );
            // The first draw always shows page 0, the same as ApplyStatusEffectIcon with offset 0.
            for( int i = 0; i < STATUS_EFF_ICON_MAX; i++ )
            {
                node = string.Format( "Enemy/StatusEffectIcons/Buff{0:D2}", i + 1 );
                CStatusEffect[] list_se = m_EnemyUnit.m_StatusEffectMgr.GetUIList();
                if( list_se != null && i < list_se.Length )
                {
                    transform.Find( node ).gameObject.SetActive( true );
                    transform.Find( node ).GetComponent<Image>().sprite = list_se[i].m_IconSprite;
                }
                else
                {
                    transform.Find( node ).gameObject.SetActive( false );
                }
            }

            // Positions the panel first, then snaps the bars without animation, then sets the
            // countdown. ApplySpSkillCount compares against whatever text ChargeCount_def already
            // holds.
            SetAdjustPos();
            SetEnemyHpBar( false );
            ApplySpSkillCount();
        }

        // Update is called once per frame
        void Update()
        {
            // The activeSelf checks mean SetActive is only called when the state actually has to
            // change, not every frame.
            if (!m_EnemyUnit.m_Spine.activeInHierarchy && m_Child.gameObject.activeSelf)
            {
                m_Child.gameObject.SetActive(false);
            }
            else if (m_EnemyUnit.m_Spine.activeInHierarchy && !m_Child.gameObject.activeSelf)
            {
                m_Child.gameObject.SetActive(true);
            }

            // HP値移動
            if( m_HpValueMove.IsMove() )
            {
                m_HpValueMove.Update();
                // The text is rewritten only while the number is moving. The position is truncated
                // to int for display.
                transform.Find( "Enemy/HPGuge/Txt_Hp_Num" ).GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( ( int )m_HpValueMove.GetPos() );
            }

            // フレーム毎に位置更新
            if( m_bUpdateInfoPos )
            {
                SetAdjustPos();
            }

            // Moves the bar 0.02 of fill per frame, so going from full to empty takes 50 frames.
            // The target is recomputed each frame. Example: fill 0.80 and target 0.75 gives 0.78,
            // then 0.76, then 0.74, which is clamped to 0.75 and stops. If the fill already equals
            // the target, neither branch runs and the flag stays set.
            if(m_IsMoveHpBar)
            {
                float end = ((float)m_EnemyUnit.m_Param.m_HpUI / (float)m_EnemyUnit.m_Param.m_HpMaxUI);
                if(m_MoveHpBar.fillAmount > end)
                {
                    m_MoveHpBar.fillAmount -= 0.02f;
                    if(m_MoveHpBar.fillAmount < end)
                    {
                        m_MoveHpBar.fillAmount = end;
                        m_IsMoveHpBar = false;
                    }
                }
                else if(m_MoveHpBar.fillAmount < end)
                {
                    m_MoveHpBar.fillAmount += 0.02f;
                    if(m_MoveHpBar.fillAmount > end)
                    {
                        m_MoveHpBar.fillAmount = end;
                        m_IsMoveHpBar = false;
                    }
                }
            }
        }

        // フレーム毎の位置調整
        public void SetAdjustPos()
        {
            if( m_EnemyUnit != null )
            {
                Camera camera = null;
                // During a special skill action, that skill's camera is used if it has one.
                // Otherwise the battle map camera is used.
                CSpecialSkill action = CBattle.m_Instance.m_Action.GetNowAction() as CSpecialSkill;
                if( action == null )
                {
                    camera = CBattle.m_Instance.m_BtlMap.GetCamera();
                }
                else
                {
                    camera = action.GetCamera() ?? CBattle.m_Instance.m_BtlMap.GetCamera();
                }

                RectTransform rt = CGameObjCtr.GetParentCanvasRectTransform( gameObject );

                Vector2 localPos;
                Vector3 spinePos = m_EnemyUnit.m_Spine.transform.position;
                // Projects the Spine's world position to screen space with the battle camera, then
                // into the parent canvas rect through the canvas's own worldCamera. The result is
                // written straight into this transform's localPosition.
                Vector3 screenPos = RectTransformUtility.WorldToScreenPoint( camera, spinePos );
                RectTransformUtility.ScreenPointToLocalPointInRectangle( rt, screenPos, rt.GetComponent<Canvas>().worldCamera, out localPos );

                transform.localPosition = localPos;
            }
        }

        /// <summary>
        /// With i_Anime true, the chosen damage bar keeps its current fill and Update slides it.
        /// With false, it snaps to the HP ratio. Repositions the panel first.
        /// </summary>
        public void SetEnemyHpBar(bool i_Anime)
        {
            SetAdjustPos();

            // Example: HpUI 750 and HpMaxUI 1000 give a fill rate of 0.75.
            double fillRate = ( double )m_EnemyUnit.m_Param.m_HpUI / ( double )m_EnemyUnit.m_Param.m_HpMaxUI;
            CEnemyParam enemy_param = ( CEnemyParam )m_EnemyUnit.m_Param;
            transform.Find( "Enemy/HPGuge/Txt_Hp_Num" ).GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(( int )m_EnemyUnit.m_Param.m_HpUI );

            // Enemies with no break gauge use one bar. Fill snaps to the rate, Fill_Dmg is the
            // sliding bar, every BreakGauge child is hidden, and the method returns before the
            // segment loop.
            if( enemy_param.m_BreakGaugeMax == 0 )
            {
                // ブレイクゲージが無い敵はHPバー表示
                transform.Find( "Enemy/HPGuge/Fill" ).GetComponent<Image>().fillAmount = ( float )fillRate;
                m_MoveHpBar = transform.Find("Enemy/HPGuge/Fill_Dmg").GetComponent<UnityEngine.UI.Image>();
                if(i_Anime)
                {
                    m_IsMoveHpBar = true;
                }
                else
                {
                    m_MoveHpBar.fillAmount = ( float )fillRate;
                }
                Transform break_obj = transform.Find( "Enemy/BreakGauge" );
                for( int i = 0; i < break_obj.childCount;i++ )
                {
                    break_obj.GetChild( i ).gameObject.SetActive( false );
                }
                return;
            }
            else if( enemy_param.m_BreakGauge == 0 )
            {
                // ブレイク状態は満タンになる。
                m_MoveHpBar = transform.Find("Enemy/HPGuge/Fill").GetComponent<UnityEngine.UI.Image>();                
                // When the gauge is broken, Fill itself slides. The segment loop below still runs,
                // and with m_BreakGauge 0 every segment has i > 0, so every FillNN is emptied and
                // every icon turns black.
                if(i_Anime)
                {
                    m_IsMoveHpBar = true;
                }
                else
                {
                    m_MoveHpBar.fillAmount = ( float )fillRate;
                }                
            }
            else
            {
                // While the gauge still has segments, the main bars stay full and HP is shown on
                // the current segment instead.
                transform.Find( "Enemy/HPGuge/Fill" ).GetComponent<Image>().fillAmount = 1.0f;
                transform.Find( "Enemy/HPGuge/Fill_Dmg" ).GetComponent<Image>().fillAmount = 1.0f;
            }

            // Segments below m_BreakGauge are full with white icons, segments above it are empty
            // with black icons, and the current one shows the HP ratio on a sliding Fill_DmgNN.
            // Example: max 3, gauge 2, rate 0.4 gives Fill01 full, Fill02 at 0.4 and Fill03 empty.
            // FillNN, Fill_DmgNN and BreakNN must exist for 1 through max.
            for( int i = 1; i <= enemy_param.m_BreakGaugeMax; i++ )
            {
                string gauge_node = string.Format( "Enemy/HPGuge/Fill{0:D2}", i );
                string damage_node = string.Format( "Enemy/HPGuge/Fill_Dmg{0:D2}", i );
                string icon_node = string.Format( "Enemy/BreakGauge/Break{0:D2}", i );

                Image break_icon = transform.Find( icon_node ).GetComponent<Image>();
                if( !break_icon.gameObject.activeSelf )
                {
                    break_icon.gameObject.SetActive( true );
                }

                Color color;
                if( i < enemy_param.m_BreakGauge )
                {
                    transform.Find( gauge_node ).GetComponent<Image>().fillAmount = 1.0f;
                    transform.Find( damage_node ).GetComponent<Image>().fillAmount = 1.0f;

                    color = break_icon.color;
                    color.r = color.g = color.b = 1.0f;
                    break_icon.color = color;
                }
                else if( i > enemy_param.m_BreakGauge )
                {
                    transform.Find( gauge_node ).GetComponent<Image>().fillAmount = 0.0f;
                    transform.Find( damage_node ).GetComponent<Image>().fillAmount = 0.0f;

                    color = break_icon.color;
                    color.r = color.g = color.b = 0.0f;
                    break_icon.color = color;
                }
                else
                {
                    transform.Find(gauge_node).GetComponent<Image>().fillAmount = ( float )fillRate;
                    m_MoveHpBar = transform.Find(damage_node).GetComponent<Image>();
                    if(i_Anime)
                    {
                        m_IsMoveHpBar = true;
                    }
                    else
                    {
                        m_MoveHpBar.fillAmount = ( float )fillRate;
                    }

                    color = break_icon.color;
                    color.r = color.g = color.b = 1.0f;
                    break_icon.color = color;
                }
            }
            // Hides the icons found in Start that lie beyond this enemy's gauge maximum.
            for( int i = enemy_param.m_BreakGaugeMax+1; i <= m_BreakIconCount; i++ )
            {
                string break_node = string.Format( "Enemy/BreakGauge/Break{0:D2}", i );
                transform.Find( break_node ).gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Restarts the number at i_Start and passes Move a step count equal to the absolute
        /// difference, capped at 60 and divided by CBattle.m_BtlSpeed. Examples: 1000 to 400 gives
        /// 60, or 30 at speed 2. 100 to 95 gives 5. Equal values give 0.
        /// </summary>
        public void SetHp( long i_Start, long i_End )
        {
            m_HpValueMove.Set( i_Start );
            long value = System.Math.Abs( i_End - i_Start );
            value = ( value > 60 ) ? 60 : value;
            value = ( long )( value / CBattle.m_BtlSpeed );
            m_HpValueMove.Move( i_End, ( int )value );
        }

        /// <summary>
        /// ブレイク概念のすり抜け時の削れガード数表示を減らす
        /// </summary>
        public void LostBreakIcon()
        {
            // Plays the ring matching the current m_BreakGauge. Gauge 0, or a missing ring, skips
            // the effect. The HP number then counts up from 0 to m_Hp, not m_HpUI.
            CEnemyParam param = ( CEnemyParam )m_EnemyUnit.m_Param;

            // ブレイクエフェクト実行
            Transform break_effect = transform.Find( string.Format( "Enemy/BreakGauge/EffectsParticleRing{0}", param.m_BreakGauge ) );
            if( break_effect != null )
            {
                break_effect.gameObject.SetActive( true );
                ParticleSystem particle = break_effect.GetComponent<ParticleSystem>();
                if( particle != null )
                {
                    // The particle system is given the battle speed before it plays.
                    CEffect.SetParticleSystemInfo( particle, 0, CBattle.m_BtlSpeed );
                    particle.Play();
                }
            }
            SetHp( 0, param.m_Hp );
        }

        /// <summary>
        /// ブレイクエフェクト再生中かどうか
        /// </summary>
        public bool IsPlayBreakEffect()
        {
            // ORs IsAlive over every active ring. Rings without a ParticleSystem are skipped, but
            // every ring 1 through m_BreakIconCount must exist.
            bool is_play = false;

            for( int i = 0; i < m_BreakIconCount; i++ )
            {
                Transform break_effect = transform.Find( string.Format( "Enemy/BreakGauge/EffectsParticleRing{0}", i+1 ) );
                if( break_effect.gameObject.activeSelf )
                {
                    ParticleSystem particle = break_effect.GetComponent<ParticleSystem>();
                    if( particle == null )
                    {
                        continue;
                    }
                    is_play |= particle.IsAlive();
                }
            }
            return is_play;
        }

        /// <summary>
        /// ブレイクゲージ削れエフェクトを非表示にする。
        /// </summary>
        public void HiddenBreakEffect()
        {
            // Only deactivates rings that are active. This ends any break effect still playing.
            for( int i = 0; i < m_BreakIconCount; i++ )
            {
                Transform break_effect = transform.Find( string.Format( "Enemy/BreakGauge/EffectsParticleRing{0}", i + 1 ) );
                if( break_effect.gameObject.activeSelf )
                {
                    break_effect.gameObject.SetActive( false );
                }
            }
        }

        // 敵UI表示
        public void ShowEnemyInfo()
        {
            // Repositions at once, because Update only repositions when m_bUpdateInfoPos is set.
            if( !transform.gameObject.activeSelf )
            {
                transform.gameObject.SetActive( true );
            }
            SetAdjustPos();
        }

        // 敵UI非表示
        public void HiddenEnemyInfo()
        {
            // An already hidden panel is left unchanged. Otherwise it stops per-frame positioning
            // and snaps the bars, so they are settled when shown again.
            if( !transform.gameObject.activeSelf )
            {
                return;
            }

            transform.gameObject.SetActive( false );
            m_bUpdateInfoPos = false;

            SetEnemyHpBar( false );
        }

        // ステータスエフェクトアイコン表示
        public void UpdateStatusEffectIcon( bool i_Switch )
        {
            CStatusEffect[] list_se = m_EnemyUnit.m_StatusEffectMgr.GetUIList();
            int list_count = ( list_se != null ) ? list_se.Length : 0;

            // Pages only advance when there are more than six entries and i_Switch is true,
            // wrapping to 0 at the end. Example: 14 entries give 14/6 = 2 plus a remainder, so 3
            // pages. Offset 2 then advances to 3 and resets to 0.
            if( list_count > STATUS_EFF_ICON_MAX )
            {
                if( i_Switch )
                {
                    m_StatusEffectIconOffest++;

                    int max = list_count / STATUS_EFF_ICON_MAX;
                    if( list_count % STATUS_EFF_ICON_MAX > 0 )
                    {
                        max++;
                    }
                    if( m_StatusEffectIconOffest >= max )
                    {
                        m_StatusEffectIconOffest = 0;
                    }
                }
            }

            // Redraws even when the page did not change, so icons follow list changes.
            ApplyStatusEffectIcon();
        }

        // ステータスエフェクトアイコン再表示
        public void ApplyStatusEffectIcon()
        {
            CStatusEffect[] list_se = m_EnemyUnit.m_StatusEffectMgr.GetUIList();

            if( m_StatusEffectIconOffest > 0 )
            {
                // If the list has shrunk so this page's first index is past its end, resets to
                // page 0 and redraws. Example: offset 2 with 12 entries gives 11 < 12, so it
                // resets. The recursion ends because offset 0 skips this check.
                if( list_se == null || ( list_se.Length - 1 ) < ( STATUS_EFF_ICON_MAX * m_StatusEffectIconOffest ) )
                {
                    m_StatusEffectIconOffest = 0;
                    ApplyStatusEffectIcon();
                    return;
                }
            }

            for( int i = 0; i < STATUS_EFF_ICON_MAX; i++ )
            {
                // Maps slot i on page p to list index i + 6p. Slots with no entry are hidden.
                int index = i + ( STATUS_EFF_ICON_MAX * m_StatusEffectIconOffest );
                string node = string.Format( "Enemy/StatusEffectIcons/Buff{0:D2}", i + 1 );
                if( list_se != null && index < list_se.Length )
                {
                    transform.Find( node ).gameObject.SetActive( true );
                    transform.Find( node ).GetComponent<Image>().sprite = list_se[index].m_IconSprite;
                }
                else
                {
                    transform.Find( node ).gameObject.SetActive( false );
                }
            }
        }

        // 敵ユニット取得
        public void SetEnemyUnit()
        {
            // 敵ユニットを覚えておく
            List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
            // Same lookup as Start, but without redrawing anything.
            int index = int.Parse(gameObject.name.Replace("enemy_", ""));
            m_EnemyUnit = list[index];
        }

        /// <summary>
        /// 必殺技のカウントダウン更新
        /// </summary>
        public void ApplySpSkillCount( int i_Time = -1 )
        {
            string target = "Enemy/ChargeCountr/obj/ChargeCount_def";  // ゲージ減っている
            CEnemyParam param = ( CEnemyParam )m_EnemyUnit.m_Param;
            TextMeshProUGUI tesxt = gameObject.transform.Find( target ).GetComponent<TextMeshProUGUI>();
            // A negative i_Time means the special skill's cool time is used. ChargeCount_def's
            // current text must parse as an integer.
            int time = ( i_Time < 0 ) ? param.m_SpecialSkill.GetCoolTime() : i_Time;
            // If the shown count already equals time, only the idle state is played and the text
            // is left unchanged: last_idle at 0, def_idle otherwise.
            if( int.Parse(tesxt.text) == time )
            {
                target = "Enemy/ChargeCountr/obj";
                Animator anim = gameObject.transform.Find( target ).GetComponent<Animator>();
                // Keeps the animator state when the panel is disabled, so the counter look
                // survives hiding.
                anim.keepAnimatorControllerStateOnDisable = true;
                if ( time == 0 )
                {
                    // ゲージが殻になる
                    anim.Play( "ChangeCounter_last_idle", 0 );
                }
                else
                {
                    anim.Play( "ChangeCounter_def_idle", 0 );
                }
                return;
            }
            // Writes the new count to both text objects, then restarts the _bra animation at
            // normalized time 0: last_bra at 0, def_bra otherwise.
            tesxt.text = time.ToString();
            target = "Enemy/ChargeCountr/obj/ChargeCount_def_bra";
            gameObject.transform.Find( target ).GetComponent<TextMeshProUGUI>().text = time.ToString();

            target = "Enemy/ChargeCountr/obj";
            Animator anime = gameObject.transform.Find( target ).GetComponent<Animator>();
            anime.keepAnimatorControllerStateOnDisable = true;
            if (time == 0)
            {
                anime.Play("ChangeCounter_last_bra", 0, 0.0f);
            }
            else
            {
                anime.Play("ChangeCounter_def_bra", 0, 0.0f);
            }
        }

        public GameObject GetSpSkillCount()
        {
            // Returns the ChargeCountr root that holds the countdown text and animator.
            return gameObject.transform.Find("Enemy/ChargeCountr").gameObject;
        }
    }
}
