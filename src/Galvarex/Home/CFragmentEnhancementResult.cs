/*
 * Shows the result screen after a fragment enhancement. Open takes a CParameter, fills the panel
 * through SetUI and builds a list of per-level gauge segments in SetExpGaugeUI from
 * CEnhancementFragments.m_lstResultParam. Update then runs a mode machine, OPEN to STAY,
 * optionally DIALOG, then OUT_ANM and OUT. While in STAY it calls UpdateGauge each frame to
 * animate the experience bar segment by segment, with a touch to skip to the end. The caller must
 * call Open before Update does anything, and polls IsEnd to learn when the screen has closed and
 * hidden itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace Galvarex.Home
{
	/// <summary>
	/// フラグメント強化結果
	/// </summary>
	public class CFragmentEnhancementResult : MonoBehaviour
	{
		/// <summary>
		/// Input for Open. The constructor only sizes the arrays, so the caller must fill
		/// m_BeforeSkill, m_ExpData and m_RarityData before Open, because SetUI and SetExpGaugeUI
		/// read them directly.
		/// </summary>
		public class CParameter
		{
			/// <summary>
			/// フラグメントID
			/// </summary>
			public string			m_strID;
			/// <summary>
			/// 0:現在、1:以前の経験値、2:獲得した経験値、3:全体の経験値
			/// </summary>
			public long[]			m_Exp;
			/// <summary>
			/// 0:現在、1:以前、2:レベル上限
			/// </summary>
			public int[]			m_Level;
			/// <summary>
			/// 解放エフェクト用
			/// 0:以前、1:現在
			/// </summary>
			public int[]			m_LimitBreak;
			/// <summary>
			/// レベルが上った場合の以前の値
			/// </summary>
			public int[]			m_BeforeParam;
			/// <summary>
			/// レベルが上った場合の効果後
			/// </summary>
			public int[]			m_AfterParam;
			/// <summary>
			/// レベルが上った場合の以前の値
			/// </summary>
			public CFragments.CParameter.CSkill[]	m_BeforeSkill;
			/// <summary>
			/// レベルが上った場合の効果後
			/// </summary>
			public CFragments.CParameter.CSkill[]	m_AfterSkill;
			/// <summary>
			/// SetExpGaugeUI reads m_lFragmExp[i - 1] and m_lFragmExp[i] as the lower and upper
			/// experience bounds of the gauge segment for level i.
			/// </summary>
			public DFragmentExpData	m_ExpData;
			/// <summary>
			/// m_iMaxLevel is indexed by the limit-break count in m_LimitBreak[1] to get the level
			/// cap that limits the gauge segments.
			/// </summary>
			public DFragmentRarityData m_RarityData;
			public CParameter()
			{
				// The array sizes match the index meanings in the field comments; the two param
				// arrays hold five entries, one per stat row that SetUI wires up.
				m_Exp			= new long[4];
				m_Level			= new int[3];
				m_LimitBreak	= new int[2];
				m_BeforeParam	= new int[5];
				m_AfterParam	= new int[5];
			}
		}
		/// <summary>
		/// Update walks OPEN, STAY, then DIALOG or straight to OUT_ANM, then OUT. NONE does
		/// nothing, both before Open and after the screen has ended.
		/// </summary>
		private enum MODE
		{
			NONE = 0,
			OPEN,
			STAY,
			DIALOG_LVMAX,
			COMPLETE,
			DIALOG,
			OUT_ANM,
			OUT,
		};
		/// <summary>
		/// START primes the first segment, ADD advances the fill each frame, MAX steps to the next
		/// segment, and NONE means the gauge is finished.
		/// </summary>
		private enum GAUGE_MODE
		{
			NONE = 0,
			START,
			ADD,
			MAX,
		};
		/// <summary>
		/// 経験値ゲージ演出用データ
		/// </summary>
		private struct GaugeData
		{
			/// <summary>
			/// The fill ratio is (current exp - m_NowLevelExp) / (m_NextLevelExp - m_NowLevelExp),
			/// measured inside one level's span.
			/// </summary>
			public float	m_NowLevelExp;
			public float	m_NextLevelExp;
			public float	m_StartExp;
			public float	m_EndExp;
			/// <summary>
			/// Per-frame increment, chosen so one segment fills in m_GaugeAddFrame frames.
			/// </summary>
			public float	m_AddExp;
			public bool		m_bLevelUp;
			public int		m_Level;
			/// <summary>
			/// Stat totals shown once this segment completes, and the gain for each stat; the list
			/// index matches m_lstParamText and m_lstAddText.
			/// </summary>
			public int[]	m_Params;
			public int[]	m_Adds;
		}
		private CParameter			m_Param		= null;
		private MODE				m_Mode		= MODE.NONE;
		/// <summary>
		/// スキル詳細
		/// </summary>
		private GameObject			m_SkillEnhance	= null;
		private GameObject			m_TouchText		= null;
		/// <summary>
		/// Reset to START in MODE.OPEN, so the gauge always restarts from the first segment.
		/// </summary>
		private GAUGE_MODE			m_GaugeMode	= GAUGE_MODE.START;
		/// <summary>
		/// 現在エフェクト中のデータ位置
		/// </summary>
		private int					m_GaugeCount		= 0;
		/// <summary>
		/// エフェクト用ゲージ位置
		/// </summary>
		private float				m_NowExp	= 0;
		/// <summary>
		/// 加算後のゲージの値
		/// </summary>
		private float				m_AfterExp	= 0;
		/// <summary>
		/// 加算中のフレーム数
		/// </summary>
		private int					m_GaugeAddFrame	= 0;
		/// <summary>
		/// 最大レベル
		/// </summary>
		private int					m_LevelLimit	= 0;
		/// <summary>
		/// ゲージUI
		/// </summary>
		private Image				m_imgGauge			= null;
		/// <summary>
		/// レベルUI
		/// </summary>
		private TextMeshProUGUI		m_txtAfterLevel		= null;
		private GameObject			m_LevelUpEffect		= null;
		/// <summary>
		/// スキル説明文UI
		/// </summary>
		private GameObject			m_SkillInfoObj0		= null;
		private GameObject			m_SkillInfoObj1		= null;
		private GameObject			m_MenuBtn			= null;
		private CInput				m_Input			= null;
		private CAnimation			m_WinAnm		= null;
		private CAnimation			m_ReleaseAnm	= null;
		private CAnimation			m_CompleteAnm	= null;
		private CDialog				m_Dialog		= null;
		/// <summary>
		/// One entry per level segment, built in SetExpGaugeUI; SetUI reads entry 0, so at least
		/// one segment must exist.
		/// </summary>
		private List<GaugeData>		m_lstGauge		= new List<GaugeData>();
		/// <summary>
		/// ステータスのUIリスト
		/// </summary>
		private List<TextMeshProUGUI>	m_lstParamText	= new List<TextMeshProUGUI>();
		/// <summary>
		/// ステータスの加算部分
		/// </summary>
		private List<TextMeshProUGUI>	m_lstAddText	= new List<TextMeshProUGUI>();
		/// <summary>
		/// 時間計測
		/// ほんのちょっとの時間停止する
		/// 終了時に操作を受け付けるまで経験値を入れて良いか確認するため
		/// </summary>
		private uint					m_Time			= 0;
		/// <summary>
		/// Becomes true only after the out animation has finished and the object is deactivated.
		/// </summary>
		private bool					m_bEnd			= false;
		/// <summary>
		/// 開幕
		/// </summary>
		/// <param name="param"></param>
		public void Open( CParameter param )
		{
			// Stored before SetUI, which reads it throughout.
			m_Param = param;

			// UI調整
			SetUI();

			// The Home scene needs a root object with this exact name, because MODE.OPEN and
			// MODE.OUT call SetActive on m_MenuBtn.
			Scene		scene	= SceneManager.GetSceneByName( "Home" );
			GameObject[]	objs	= scene.GetRootGameObjects();
			for( int i = 0;i < objs.Length;i++ )
			{
				if( objs[i].name == "Canvas_MenuBtn" )
				{
					m_MenuBtn = objs[i];
					break;
				}
			}

			gameObject.SetActive( true );

			//---------------------------------------------------------
			// タッチ開始の感覚を少し伸ばして誤タッチを防ぐ
			// めっちゃ連打してる人もいるから
			//---------------------------------------------------------

			// アニメーション
			string	strIn	= "";
			// Chooses the intro clip from the success string: two special values get their own
			// clips, and anything else uses the default clip.
			if( CGameWork.m_FragmentReinforce.m_Success == "l_success" ){
				strIn	=  "frg_result_sp_02_in";
			}else if( CGameWork.m_FragmentReinforce.m_Success == "m_success" ){
				strIn	= "frg_result_sp_01_in";
			}else{
				strIn	= "frg_result_in";
			}

			m_WinAnm = new CAnimation( GetComponent<Animator>(), false );
			m_WinAnm.SetInOut( strIn, "frg_result_out" );

			// 解放
			if( m_Param.m_LimitBreak[0] < m_Param.m_LimitBreak[1] )
			{
				// The release animation is built only when the limit-break count rose. A count
				// that reaches 4 uses the "on" clip. The clip does not play here; STAY starts it
				// once the gauge finishes.
				m_ReleaseAnm = new CAnimation( transform.Find( "Contents_R/Base/Results/Contents_02" ).gameObject.GetComponent<Animator>(), false );
				if( m_Param.m_LimitBreak[1] == 4 ){
					m_ReleaseAnm.SetIndex( 0, "frg_result_limit_break_on" );
				}else{
					m_ReleaseAnm.SetIndex( 0, "frg_result_limit_break_off" );
				}
			}
			// コンプリート
			else if( m_Param.m_LimitBreak[1] == 4 )
			{
				// The count did not rise but is already 4. This completion clip plays right away
				// in MODE.OPEN instead of waiting for the gauge.
				m_CompleteAnm = new CAnimation( transform.Find( "Contents_R/Base/Results/Contents_02" ).gameObject.GetComponent<Animator>(), false );
				m_CompleteAnm.SetIndex( 0, "frg_result_limit_break_complete" );
			}

			m_Input = new CInput();

			// Until this point m_Mode is NONE, so Update has been idle.
			m_Mode	= MODE.OPEN;

		}
		/// <summary>
		/// 終了確認
		/// </summary>
		/// <returns></returns>
		public bool IsEnd(){ return m_bEnd;}
		private void Start()
		{
		}
		private void Update()
		{
			switch( m_Mode )
			{
			case MODE.OPEN:
				{
					// OPEN lasts one frame: it starts the clips, blocks the menu, starts the timer
					// and moves to STAY.
					m_WinAnm.PlayIn();
					if( m_CompleteAnm != null ){
						m_CompleteAnm.PlayIndex( 0 );
					}
					// STAY ignores input and does not advance the gauge for the first 1000 ms
					// after this timestamp.
					m_Time = CTime.GetTimeMillis();
					// 操作停止
					m_MenuBtn.SetActive( false );
					m_GaugeMode	= GAUGE_MODE.START;
					m_Mode		= MODE.STAY;
				}break;
			case MODE.STAY:
				{
					// A touch is handled only once m_TouchText is visible, which UpdateGauge turns
					// on when the gauge finishes. Otherwise the gauge advances; after it finishes,
					// UpdateGauge is in NONE and just returns false.
					if( CTime.GetTimeMillis() - m_Time >= 1000 ){
						if( m_TouchText.activeSelf == true && m_Input.IsTouchStart() == true )
						{
							// When m_Level[1] equals the cap m_Level[2], a dialog explains the cap
							// before closing. A limit-break count of 4 means enhancement is fully
							// maxed; otherwise a further limit break is required.
							if( m_Param.m_Level[1] == m_Param.m_Level[2] )
							{
								if( m_Param.m_LimitBreak[1] == 4 )
								{
									m_Dialog = new CDialog( CDialog.EType.OK, "フラグメント強化上限に到達しました", "フラグメント強化上限に到達したため、\nこれ以上レベルを強化できません", null );
								}
								else
								{
									m_Dialog = new CDialog( CDialog.EType.OK, "レベルが上限に達しました", "現在の断片解放状態でのレベルが上限に達しました\n更にレベルを強化するには断片解放を行う必要があります", null );
								}
								m_Mode	= MODE.DIALOG;
							}
							else
							{
								m_Mode = MODE.OUT_ANM;
							}
						}
						else if( UpdateGauge() == true && m_ReleaseAnm != null )
						{
							m_ReleaseAnm.PlayIndex( 0 );
						}
					}
				}break;
			case MODE.DIALOG:
				{
					// Waits until the dialog reports m_SelectBtn as 0, then starts closing.
					if( m_Dialog.m_SelectBtn == 0 ){
						m_Mode = MODE.OUT_ANM;
					}
				}break;
			case MODE.OUT_ANM:
				{
					// Restores the enhancement screen's bottom area before the result plays its
					// out clip.
					CFragmentEnhancement.m_Instance.SetBottomActive( true );
					m_WinAnm.PlayOut();
					m_Mode = MODE.OUT;
				}break;
			case MODE.OUT:
				{
					// Polled every frame until the out clip stops. Then the menu is restored, this
					// object is hidden and the end flag is raised.
					if( m_WinAnm.IsPlaying() == false )
					{
						m_MenuBtn.SetActive( true );
						gameObject.SetActive( false );
						// 終了を通知
						m_bEnd	= true;
						m_Mode	= MODE.NONE;
					}
				}break;
			}
		}
		/// <summary>
		/// 経験値ゲージと解放調整
		/// </summary>
		/// <returns>結果に遷移</returns>
		private bool UpdateGauge()
		{
			// Set only when the gauge reaches its final value. The caller uses it to trigger the
			// release clip, and it stops the gauge sound below.
			bool	bRet = false;
			// ゲージエフェクト調整
			switch( m_GaugeMode )
			{
			// エフェクト用ゲージ初期値設定
			case GAUGE_MODE.START:
				{
					// Starts at the first segment's start value. The sound started here is stopped
					// by StopSE(10009) on the finishing frame.
					m_GaugeCount = 0;
					m_NowExp = m_lstGauge[m_GaugeCount].m_StartExp;

					CSound.PlaySE( 10009, false );

					// 次
					m_GaugeMode = GAUGE_MODE.ADD;
				}break;
			// 経験値加算中
			case GAUGE_MODE.ADD:
				{
					// A touch skips ahead. It jumps to the last segment, sets the bar to that
					// segment's end (clamped to the total experience) and writes the final level
					// and stats. The level-up sound and effect depend on the segment that was
					// active when the touch happened.
					if( m_Input.IsTouchStart() == true )
					{
						// レベルアップしてるのか？
						bool	bLevelUp = m_lstGauge[m_GaugeCount].m_bLevelUp;
						if( bLevelUp == true )
						{
							CSound.PlaySE( 10024, false );
							m_LevelUpEffect.SetActive( false );
							m_LevelUpEffect.SetActive( true );
						}
						m_GaugeCount = m_lstGauge.Count - 1;
						GaugeData	lastData = m_lstGauge[m_GaugeCount];

						m_NowExp = lastData.m_EndExp;
						// ゲージ加算が間に合ってない場合
						if( m_AfterExp < m_NowExp )
						{
							m_NowExp =  m_AfterExp;
						}
						// タッチしたら全部足した状態で表示する
						m_txtAfterLevel.text = bLevelUp ? string.Format( "<color=#FDE247>{0}</color>", lastData.m_Level ) : string.Format( "<color=#ffffff>{0}</color>", lastData.m_Level );

						for( int i = 0;i < m_lstParamText.Count;i++ )
						{
							if (lastData.m_Adds[i] == 0){
								m_lstParamText[i].text = string.Format( "<color=#ffffff>{0}</color>", lastData.m_Params[i] );
								m_lstAddText[i].text = "";
							}else{
								m_lstParamText[i].text = string.Format( "<color=#FDE247>{0}</color>", lastData.m_Params[i] );
								m_lstAddText[i].text = string.Format( "+{0}", lastData.m_Adds[i] );
							}
						}
					}
					// 今回の場所
					GaugeData data = m_lstGauge[m_GaugeCount];
					m_NowExp += data.m_AddExp;
					// Clamping to m_EndExp keeps the fill ratio from overshooting 1 for a level-up
					// segment.
					if( data.m_EndExp <= m_NowExp )
					{
						m_NowExp = data.m_EndExp;	// 確実に1になるように調整したい
						// 最後の要素ならterminate
						if( ( m_lstGauge.Count - 1 ) == m_GaugeCount )
						{
							if( data.m_bLevelUp == true )
							{
								CSound.PlaySE( 10024, false );
								m_LevelUpEffect.SetActive( false );
								m_LevelUpEffect.SetActive( true );
								m_txtAfterLevel.text = string.Format( "<color=#FDE247>{0}</color>", data.m_Level );

								for( int i = 0;i < m_lstParamText.Count;i++ )
								{
									if (data.m_Adds[i] == 0){
										m_lstParamText[i].text = string.Format( "<color=#ffffff>{0}</color>", data.m_Params[i] );
										m_lstAddText[i].text = "";
									}else{
										m_lstParamText[i].text = string.Format( "<color=#FDE247>{0}</color>", data.m_Params[i] );
										m_lstAddText[i].text = string.Format( "+{0}", data.m_Adds[i] );
									}
								}
							}
							m_GaugeMode = GAUGE_MODE.NONE;
							m_TouchText.SetActive( true );
							bRet = true;
						}
						else
						{
							// Reaching the end of a segment that is not the last one is always
							// shown as a level-up, with the new level and that step's stat gains.
							CSound.PlaySE( 10024, false );
							m_LevelUpEffect.SetActive( false );
							m_LevelUpEffect.SetActive( true );
							m_txtAfterLevel.text = string.Format( "<color=#FDE247>{0}</color>", data.m_Level );

							for( int i = 0;i < m_lstParamText.Count;i++ )
							{
								if (data.m_Adds[i] == 0){
									m_lstParamText[i].text = string.Format( "<color=#ffffff>{0}</color>", data.m_Params[i] );
									m_lstAddText[i].text = "";
								}else{
									m_lstParamText[i].text = string.Format( "<color=#FDE247>{0}</color>", data.m_Params[i] );
									m_lstAddText[i].text = string.Format( "+{0}", data.m_Adds[i] );
								}
							}

							// MAX waits one frame, then moves to the next segment. m_NowExp is not
							// reset, but each segment's m_StartExp equals the previous m_EndExp,
							// so the bar stays continuous.
							m_GaugeMode = GAUGE_MODE.MAX;
						}
					}
					else if( m_AfterExp < m_NowExp )
					{
						m_NowExp = m_AfterExp;
						m_GaugeMode = GAUGE_MODE.NONE;
						m_TouchText.SetActive( true );
						bRet = true;
					}

					// ゲージUI調整
					float	fNow	= ( m_NowExp - data.m_NowLevelExp );
					float	fMax	= ( data.m_NextLevelExp - data.m_NowLevelExp );
					m_imgGauge.fillAmount	= fMax == 0.0f ? 0.0f : fNow / fMax;
				}break;
			// エフェクト用ゲージが最大になったならば
			case GAUGE_MODE.MAX:
				{
					++m_GaugeCount;
					// Past the last segment the gauge ends without returning true, so the release
					// clip and the sound stop are not triggered on this path.
					if( m_lstGauge.Count <= m_GaugeCount )
					{
						m_GaugeMode = GAUGE_MODE.NONE;
						m_TouchText.SetActive( true );
					}
					else
					{
						m_GaugeMode = GAUGE_MODE.ADD;
					}
				}break;
			}

			if( bRet == true ){
				CSound.StopSE( 10009 );
			}
			return	bRet;
		}
		/// <summary>
		/// UI設定
		/// </summary>
		private void SetUI()
		{
			// フラグメントデータ取得
			DFragmentData	Data		= DFragment.GetData( m_Param.m_strID );

			Color			VisibleColor	= new Color( 1.0f, 1.0f, 1.0f, 1.0f );
			// Yellow used for the level-cap number when the limit-break count changed.
			Color			LimitColor		= new Color( 253.0f/255.0f, 227.0f/255.0f, 72.0f/255.0f, 1.0f );

			// BG
			Dictionary<string ,string>	adicBGDrawSetting = new Dictionary<string, string>()
			{
				{"r_1001", "BG/Rare_1"},
				{"r_2001", "BG/Rare_1"},
				{"r_3001", "BG/Rare_3"},
				{"r_4001", "BG/Rare_4"},
				{"r_5001", "BG/Rare_4"},
				{"r_0001", "BG/Rare_4"},
			};
			// Rarity keys missing from the table fall back to the BG/G background.
			if( adicBGDrawSetting.ContainsKey( Data.m_sRarity ) == true ){
				transform.Find( adicBGDrawSetting[Data.m_sRarity] ).gameObject.SetActive( true );
			}else{
				transform.Find( "BG/G" ).gameObject.SetActive( true );
			}
			transform.Find( "BG/Vfx_Rad_Light_01" ).gameObject.SetActive( true );


			// フラグメントイメージ
			Sprite	spr	= CResource.LoadSpriteCreate( m_Param.m_strID + "/" + Data.m_sImage + "_detail.png", UtDefine.EAssetBundleType.Fragment, 0.5f, 0.5f, 1.0f );
			if( spr != null ){
				transform.Find( "Contents_L/Image" ).gameObject.GetComponent<Image>().sprite = spr;
			}

			//---------------------------------
			// 経験値ゲージ
			//---------------------------------
			Transform		transUI = transform.Find( "Contents_R/Base/Results/Contents_01" );
			// 獲得した経験値
			transUI.Find( "Img_Txt_Get_Exp/Num_Get_Exp_Num" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( m_Param.m_Exp[2] );

			// 次のレベルに必要な経験値
			long		NextLevelExp = m_Param.m_Level[1] == m_Param.m_Level[2] ? 0 : m_Param.m_Exp[3] - ( m_Param.m_Exp[1] + m_Param.m_Exp[2] );
			transUI.Find( "Img_Txt_Next_Exp/Num_Next_Exp_Num" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( NextLevelExp );

			// 計算する
			CEnhancementFragments.MakeResultParam();
			SetExpGaugeUI();
			// The bar opens at the first segment's start value, so the gauge animation begins from
			// there without a jump.
			GaugeData	GaugeData	= m_lstGauge[0];
			float		fNow		= ( GaugeData.m_StartExp - GaugeData.m_NowLevelExp );
			float		fMax		= ( GaugeData.m_NextLevelExp - GaugeData.m_NowLevelExp );
			m_imgGauge = transUI.Find( "Img_Base_Exp_Bar/Img_Exp_Bar_01" ).gameObject.GetComponent<Image>();
			m_imgGauge.fillAmount	= fMax == 0.0f ? 0.0f : fNow / fMax;
			// 暫定レベルアップ演出
			m_LevelUpEffect = transUI.Find( "Img_Base_Exp_Bar/LevelUpEffects_On" ).gameObject;
			// Starts hidden. UpdateGauge switches it off and on again to restart the effect on
			// each level-up.
			m_LevelUpEffect.SetActive( false );

			//---------------------------------
			// レベル
			//---------------------------------
			transUI		= transform.Find( "Contents_R/Base/Results/Contents_02" );
			// Lv
			m_txtAfterLevel = transUI.Find( "Txt_Lv_Now_Num" ).gameObject.GetComponent<TextMeshProUGUI>();
			// Rich text is enabled because UpdateGauge writes colour tags into this label.
			m_txtAfterLevel.richText	= true;
			m_txtAfterLevel.text	= m_Param.m_Level[0].ToString();
			m_txtAfterLevel.color	= VisibleColor;

			TextMeshProUGUI	LevelLimit = transUI.Find( "Txt_Lv_Limit_Num" ).gameObject.GetComponent<TextMeshProUGUI>();
			LevelLimit.text		= m_Param.m_Level[2].ToString();
			// The cap number turns yellow only when the limit-break count changed.
			LevelLimit.color	= m_Param.m_LimitBreak[0] == m_Param.m_LimitBreak[1] ? VisibleColor : LimitColor;
			m_LevelLimit		= m_Param.m_Level[2];

			// 解放
			Transform	tranLimitBreak	= transUI.Find( "LimitBreak" );
			int	i = 0;

			// Children 4 to 7 mark limit breaks already held and children 8 to 11 highlight new
			// ones. Example: counts 1 then 3 turn on child 4, plus children 5, 6, 9 and 10.
			for( i = 0;i < 4;i++ ){ tranLimitBreak.GetChild( 4 + i ).gameObject.SetActive( false ); }
			for( i = 0;i < 4;i++ ){ tranLimitBreak.GetChild( 8 + i ).gameObject.SetActive( false ); }
			for( i = 0;i < m_Param.m_LimitBreak[0];i++ ){ tranLimitBreak.GetChild( 4 + i ).gameObject.SetActive( true ); }
			for( i = m_Param.m_LimitBreak[0];i < m_Param.m_LimitBreak[1];i++ )
			{
				tranLimitBreak.GetChild( 4 + i ).gameObject.SetActive( true );
				tranLimitBreak.GetChild( 8 + i ).gameObject.SetActive( true );
			}

			//-----------------------------------------------
			// パラメータ
			//-----------------------------------------------
			{
				// Both arrays follow the stat order of m_BeforeParam, and the list position ties
				// each gain label to its value label for UpdateGauge.
				string[]	strSetting0 = { "Txt_Hp_Num_Up", "Txt_Atk_Num_Up", "Txt_Df_Num_Up", "Txt_Sp_Num_Up", "Txt_Sp_Df_Num_Up", };
				string[]	strSetting1 = { "Txt_Hp_Num",    "Txt_Atk_Num",    "Txt_Df_Num",    "Txt_Sp_Num",    "Txt_Sp_Df_Num",    };
				for( i = 0;i < strSetting0.Length;i++ )
				{
					GameObject	obj = transUI.Find( strSetting0[i] ).gameObject;
					obj.SetActive( true );

					TextMeshProUGUI	txt = obj.GetComponent<TextMeshProUGUI>();
					txt.text = "";
					m_lstAddText.Add( txt );


					// setting
					txt = transUI.Find( strSetting1[i] ).gameObject.GetComponent<TextMeshProUGUI>();
					txt.richText	= true;
					txt.text		= CString.ChangeCommaNumberL( m_Param.m_BeforeParam[i] );
					txt.color		= VisibleColor;
					m_lstParamText.Add( txt );
				}
			}

			//-----------------------------------------------
			// スキル
			//-----------------------------------------------
			string	strSkillTarOnInfo = "";
			string	strSkillTarOffInfo = "";
			// Only each skill's first candidate is looked up. Level 1 text goes to the "off"
			// description and level 2 text to the "on" description; other levels and unknown
			// skills are skipped.
			foreach( CFragments.CParameter.CSkill data in m_Param.m_BeforeSkill )
			{
				DSkillSettingData	Data2	= DSkillSetting.GetData( data.m_Candidate[0] );
				if( Data2 != null )
				{
					if( data.m_Lv == 1 ){
						strSkillTarOffInfo	+= Data2.m_sInfo + "\n";
					}else if( data.m_Lv == 2 ){
						strSkillTarOnInfo	+= Data2.m_sInfo + "\n";
					}
				}
			}
			transUI.Find( "Description/Scroll View/Viewport/Content/Txt_Description_off" ).gameObject.GetComponent<TextMeshProUGUI>().text = strSkillTarOffInfo;
			transUI.Find( "Description/Scroll View/Viewport/Content/Txt_Description_on" ).gameObject.GetComponent<TextMeshProUGUI>().text = strSkillTarOnInfo;
			transUI.Find( "Img_Skill_Text_Cover" ).gameObject.GetComponent<CanvasGroup>().alpha = 0;
			// Hidden until UpdateGauge finishes; STAY accepts the closing touch only while it is
			// visible.
			m_TouchText = transUI.Find( "Img_Txt_Next" ).gameObject;
			m_TouchText.SetActive( false );
		}
		/// <summary>
		/// 経験値ゲージに表示するリストを作る
		/// </summary>
		private void SetExpGaugeUI()
		{
			// パラメータの変化を計算
			// 複雑な可能性を見て最初からパラメータのリストを準備する
			List<int[]>	lstParam = CEnhancementFragments.m_lstResultParam;

			// 加算部分を作る
			List<int[]>	lstAdd = new List<int[]>();
			// Each gain is the next entry minus this one, and the last entry is compared with
			// itself, giving all zeros. Example: [100, 50] then [120, 55] gives [20, 5].
			for( int i = 0;i < lstParam.Count;i++ )
			{
				int[]	setting0 = lstParam[i];
				int[]	setting1 = ( ( i + 1 ) < lstParam.Count ) ? lstParam[i + 1] : setting0;

				int[]	add = new int[setting0.Length];
				for( int j = 0;j < setting0.Length;j++ )
				{
					add[j] = setting1[j] - setting0[j];
				}

				lstAdd.Add( add );
			}

			// ゲージの最大の表示
			int		iNowLevel	= m_Param.m_Level[0];
			int		iPreLevel	= m_Param.m_Level[1];
			float	fPreExp		= m_Param.m_Exp[1];
			float	fAfterExp	= m_Param.m_Exp[2];
			int		LimitBreak2	= m_Param.m_LimitBreak[1];
			// Level cap for the limit-break count after enhancement.
			int		iMaxLevel	= m_Param.m_RarityData.m_iMaxLevel[LimitBreak2];
			// ゲージ計算
			m_AfterExp		= fPreExp + fAfterExp;
			// Halved below, so each segment fills in half a second's worth of frames; at 60 fps
			// that is 30 frames.
			m_GaugeAddFrame	= CSystem.GetFps();
			// エフェクトちょっとあったほうがかっこいいかという感じで
			if( iPreLevel < iMaxLevel )
			{
				++iPreLevel;
			}
			m_GaugeAddFrame	= m_GaugeAddFrame / 2;

			// 経験値ゲージ用のデータを作る
			for( int i = iNowLevel;i < iPreLevel;i++ )
			{
				GaugeData	data = new GaugeData();
				data.m_NowLevelExp	= m_Param.m_ExpData.m_lFragmExp[i - 1];
				data.m_NextLevelExp	= m_Param.m_ExpData.m_lFragmExp[i];
				data.m_StartExp		= fPreExp;
				//----------------------------
				// レベルが上がった場合
				//----------------------------
				if( data.m_NextLevelExp <= m_AfterExp )
				{
					data.m_bLevelUp		= true;
					data.m_EndExp		= data.m_NextLevelExp;
					fPreExp				= data.m_EndExp;
					// Example: start 120, end 300 and 30 frames give 6 experience per frame.
					data.m_AddExp		= ( data.m_EndExp - data.m_StartExp ) / m_GaugeAddFrame;
					data.m_Level		= i + 1;
					// Index m_lstGauge.Count + 1 is the stat set after this segment's level-up,
					// and lstAdd at m_lstGauge.Count is the gain that level-up brought.
					data.m_Params		= lstParam[m_lstGauge.Count + 1];
					data.m_Adds			= lstAdd[m_lstGauge.Count];
				}
				//----------------------------
				// レベルが上がらない
				//----------------------------
				else
				{
					data.m_bLevelUp		= false;
					// A segment that does not level up ends at the total experience. It takes the
					// last stat set and the last gain entry, which is all zeros, so its stats are
					// drawn in white with no gain text.
					data.m_EndExp		= m_AfterExp;
					fPreExp				= m_AfterExp;
					data.m_AddExp		= ( data.m_EndExp - data.m_StartExp ) / m_GaugeAddFrame;
					data.m_Level		= i;
					data.m_Params		= lstParam[lstParam.Count - 1];
					data.m_Adds			= lstAdd[lstAdd.Count - 1];
				}
				m_lstGauge.Add( data );
			}
		}
	}
}
