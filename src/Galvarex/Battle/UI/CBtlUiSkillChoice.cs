/*
 * Builds and runs the battle skill-choice window for one ally unit: Start fills a character panel
 * (up to three own skills plus the special skill) and a combination panel (up to four combination
 * skills), and registers a keyed button for each with m_BtnCtr. Taps go to _OnClick and long
 * presses to _OnLongPress. Depending on the m_bSkillChoiceConfirm option, a tap either opens a
 * confirmation window through CreateConfirmation and the ConfirmWindowSubProcess coroutine, or
 * calls SkillPlayStart, which opens target selection and removes this window. m_Unit must be
 * assigned before Start runs. m_ActSptSkills and m_CanUseCombination are filled in Start and read
 * later by the click handlers. m_bOpenedCombinationWindow, set by the panel-switch buttons,
 * decides which out clip StartCloseAnime plays.
 */
using System.Collections.Generic;
using System.Linq;     // Contains().
using UnityEngine;

using SelbeDex;


using Galvarex.Unit;
using Galvarex.Game;
using Galvarex.Battle.Skill;


namespace Galvarex.Battle.UI {



// CBtlUiSkillChoice:
//      スキル選択ウインドウ.
public class CBtlUiSkillChoice : MonoBehaviour {



	/// <summary>
	/// Chooses the source that CreateConfirmation and SkillPlayStart read: Special means the unit's
	/// single special skill and ignores the index, Combination indexes param.m_CombinationSkill,
	/// and Active indexes m_ActSptSkills.
	/// </summary>
	enum ESkillType {
		Special,
		Combination,
		Active
	};

	/// <summary>
	/// Start initializes this controller against the canvas RectTransform. Every skill button is
	/// registered on it under a string key that _OnClick and _OnLongPress compare against, and
	/// Update drives it each frame.
	/// </summary>
	[SerializeField]
	Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

	// Set "Canvas" object of "SkillChoiceWindow" parent.
	GameObject m_UICanvasObj = null;




	/// <summary>
	/// Created in Start under the ally's rotation panel, outside this window's hierarchy, so
	/// StartCloseAnime has to destroy it itself; stays null when the unit is act-unselectable.
	/// </summary>
	GameObject m_InfoNormalAtkObj = null;
	/// <summary>
	/// Awake does not read this, but Start does, and Start, CreateConfirmation, SkillPlayStart and
	/// _OnClick all cast its m_Param to CAllyParam, so it must be set to an ally unit before the
	/// first frame.
	/// </summary>
	public AbstractUnit m_Unit { get; set; }

	/// <summary>
	/// Start walks slots Skill_01 to Skill_03 only; any skills past the third in m_ActSptSkills get
	/// no slot and no button.
	/// </summary>
	readonly int CHARACTER_SKILL_MAX = 3;

		// キャラクター固有のスキルの上限数.
	readonly int COMBINATION_SKILL_MAX = 4;

		// 必殺技の上限数.
	readonly int COMBINATION_UNIT_MAX = 3;

		// 必殺技を発動するキャラクターの上限数.

	GameObject m_CharacterSkillObjRoot = null;
	/// <summary>
	/// Start turns this panel's raycast blocking off so only the character panel takes touches at
	/// first; the two change buttons then flip both panels' flags in opposite directions.
	/// </summary>
	GameObject m_CombSkillObjRoot = null;

	/// <summary>
	/// Fetched in Start; _OnClick reads its layer-0 state to ignore taps while a panel switch
	/// plays, and StartCloseAnime plays the out clips on it.
	/// </summary>
	Animator m_Animator = null;
	/// <summary>
	/// Found in Awake on the parent canvas and used for target selection, creating the confirmation
	/// window and removing it when the window closes.
	/// </summary>
	CBattleUI m_BattleUI = null;

	/// <summary>
	/// The last chosen skill kind and slot, written by CreateConfirmation and by _OnClick's direct
	/// path just before SkillPlayStart.
	/// </summary>
	ESkillType m_ChoiceSkillType;
	int m_SkillIndex;

	/// <summary>
	/// Awake gives it an empty list so it is never null before Start, which replaces it with the
	/// unit's skills; UI slot i and button key ActiveSkillBtn{i+1} both map to index i.
	/// </summary>
	List<AbstractSkillParam> m_ActSptSkills { get;set; }
	/// <summary>
	/// Sized in Start; an entry is true only when that slot exists, CanUse and IsCombination both
	/// pass and no member ally is blocked, and slots without a combination stay false.
	/// </summary>
	bool[] m_CanUseCombination;    // 各必殺技が発動できるか.
	/// <summary>
	/// Set true by ChangeCombSkillBtn and false by ChangeCharaSkillBtn; StartCloseAnime picks its
	/// out clip from it.
	/// </summary>
	bool m_bOpenedCombinationWindow { get;set; }





//----------------------------------------------
// MonoBehaviour events.
//----------------------------------------------
void Awake() {
	// CBattleUI is taken from this parent canvas, so the window has to be created under the battle
	// UI canvas.
	m_UICanvasObj = CGameObjCtr.SearchParentCanvas( gameObject, true );
	m_BattleUI = m_UICanvasObj.GetComponent <CBattleUI> ();
	CBtlUiSpine.m_Instance.enabled = false;
	m_ActSptSkills = new List<AbstractSkillParam>();
}



//
void Start() {
	m_Animator = GetComponent<Animator>();

	// Start assumes an ally; the parameter block supplies every skill list shown below.
	var param = m_Unit.m_Param as CAllyParam;

	// Initialize and set touch control object.
	m_BtnCtr.Initialize( m_UICanvasObj.GetComponent<RectTransform>() );
	// Only _OnClick is passed for the buttons already in the prefab. The Android back key mirrors
	// a BackFilterBtn tap (remove window, disable touch, cancel sound) but returns at once while
	// the tutorial's m_bFreeSelect is false.
	m_BtnCtr.Start( _OnClick, null, null, null, null, null );
	m_BtnCtr.GetButton( "BackFilterBtn" ).SetAndroidBackKey( () => {
		if ( !CBattleTutorial.m_Instance.m_bFreeSelect && !CBattleTutorial.m_Instance.m_bFreeSelect ) {
			return;
		}
		CBattleUI.m_Instance.RemoveSkillChoiceWindow();
		m_BtnCtr.EnableTouch( false );

		// SE:cancel.
		CSound.PlaySE( CSnddef.SE_CANCEL );
	});

	// The combination panel starts without raycast blocking so it cannot catch taps until
	// ChangeCombSkillBtn switches to it.
	m_CombSkillObjRoot = transform.Find( "ComboSkill" ).gameObject;
	m_CombSkillObjRoot.GetComponent <CanvasGroup>().blocksRaycasts = false;
	m_CharacterSkillObjRoot = transform.Find( "CharaSkill" ).gameObject;

	// These three locals are reused by every section below; canUse is reassigned before each use.
	bool canUse = false;
	Transform childTransform = null;
	GameObject obj = null;


	// 技アイコン.
	m_ActSptSkills = param.GetActSptSkill();
	// Each slot shows Img_Off when the unit has no skill at that index, otherwise On with
	// cooldown, icon and button; for example with two skills, slots 1 and 2 get ActiveSkillBtn01
	// and 02 while slot 3 shows Img_Off.
	for ( int i = 0; i < CHARACTER_SKILL_MAX; i++ ) {
		// D2 pads to two digits, so i = 0 gives Window/Skill_01.
		var headStr = string.Format( "Window/Skill_{0:D2}", i + 1 );


		if ( m_ActSptSkills.Count <= i ) {
			// まだ技を覚えていない.

			// ベースディスプレイ.
			obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/Img_Off" ).gameObject;
			if ( !obj.activeSelf ) {
				obj.SetActive( true );
			}

			// 技アイコン.
			obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/On" ).gameObject;
			obj.SetActive( false );


		} else {
			// 技を覚えている.

			// ベースディスプレイ.
			obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/Img_Off" ).gameObject;
			obj.SetActive( false );
			obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/On" ).gameObject;
			if ( !obj.activeSelf ) {
				obj.SetActive( true );
			}

			// クールタイム.
			{
				obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/On/Txt_skill_Num" ).gameObject;
				// The cooldown is shown as the raw GetCoolTime value.
				obj.GetComponent <TMPro.TextMeshProUGUI>().text = m_ActSptSkills[ i ].GetCoolTime().ToString();
			}

			// 技アイコンのイメージ.
			{
				// The icon prefab is instantiated under SkillIcon and obj is reassigned to that
				// new instance, so the button registered below wraps the instance, not the
				// SkillIcon node.
				obj = m_CharacterSkillObjRoot.transform.Find( headStr+"/On/SkillIcon" ).gameObject;
				// 技タイプ.
				if ( m_ActSptSkills[ i ] is CActiveSkillParam ) {
					// アクティブスキル.
					obj = CResource.LoadPrefab("Icon_Ac_200x200.prefab", "Icon_Ac_200x200", obj.transform, UtDefine.EAssetBundleType.UI_Common );
					// CActiveSkillParam entries get the Ac frame and every other type gets the Su
					// frame; both load the sprite path built from the skill's m_Icon.
					obj.transform.Find( "Base/Image_Icon" ).GetComponent <UnityEngine.UI.Image>().sprite
					= CResource.LoadSpriteCreate( "Skill/"+m_ActSptSkills[ i ].m_Icon+".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon,
												0.5f, 0.5f, 1f);
				} else {
					// サポートスキル.
					obj = CResource.LoadPrefab("Icon_Su_200x200.prefab", "Icon_Su_200x200", obj.transform, UtDefine.EAssetBundleType.UI_Common );
					obj.transform.Find( "Base/Image_Icon" ).GetComponent <UnityEngine.UI.Image>().sprite
					= CResource.LoadSpriteCreate( "Skill/"+m_ActSptSkills[ i ].m_Icon+".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon,
												0.5f, 0.5f, 1f );
				}
			}

			// ボタン作成.
			var btn = m_BtnCtr.AddButton(
				string.Format( "ActiveSkillBtn{0:D2}", i+1 ),
				obj,
				_OnClick, null, null, null, _OnLongPress, null );

			// 発動できない.
			if ( !m_ActSptSkills[ i ].CanUse() ) {
				// The button stays registered, so taps and long presses still arrive; only its
				// Normal, Highlighted, Pressed and Selected clips are remapped to Disabled, and
				// the zero-time animator update plus btn.Update apply that look immediately.
				btn.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btn.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted,	Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btn.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btn.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btn.GetAnimatorComponent().Update(0f);
				btn.Update();
			}


			// 行動できない時.
			canUse = m_Unit.IsActImpossible()||( m_Unit.m_StatusEffectMgr.IsActInterceptState( "abnml_99" ) );
			// canUse here is true when the unit cannot act or the status manager reports the
			// intercept state named in the call; it only toggles the optional Img_Cancel overlay
			// and leaves the button as it is.
			childTransform = m_CharacterSkillObjRoot.transform.Find( headStr +"/On/Img_Cancel" );
			if ( childTransform != null ) {
				childTransform.gameObject.SetActive( canUse );
			}

		}
	}





	// 必殺技アイコン.
	obj = m_CharacterSkillObjRoot.transform.Find( "Window/SpIcon" ).gameObject;
	// Unlike the active slots, the special icon is always built, so param.m_SpecialSkill must be
	// set; SpSkillBtn wraps the instantiated prefab.
	obj = CResource.LoadPrefab("Icon_Sp_280x280.prefab", "Icon_Sp_280x280", obj.transform, UtDefine.EAssetBundleType.UI_Common );
	obj.transform.Find( "Base/Image_Icon" ).GetComponent <UnityEngine.UI.Image>().sprite
	= CResource.LoadSpriteCreate( "Skill/"+param.m_SpecialSkill.m_Icon+".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon,
								0.5f, 0.5f, 1f );
	// ボタン作成.
	var btnSp = m_BtnCtr.AddButton(
		"SpSkillBtn",
		obj,
		_OnClick, null, null, null, _OnLongPress, null );
	// 発動できない.
	if ( !param.m_SpecialSkill.CanUse() ) {
		// Same disabled remap as the active slots; the button still receives input.
		btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
		btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted,	Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
		btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
		btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
		btnSp.GetAnimatorComponent().Update(0f);
		btnSp.Update();
	}


	// 行動できない時.
	canUse = m_Unit.IsActImpossible()||( m_Unit.m_StatusEffectMgr.IsActInterceptState( "abnml_92" ) );
	// Same overlay rule as the active slots, with its own intercept state, shown on Img_SpCancel.
	childTransform = m_CharacterSkillObjRoot.transform.Find( "Window/Img_SpCancel" );
	if ( childTransform != null ) {
		childTransform.gameObject.SetActive( canUse );
	}

	// 必殺技名.
	var textobj = m_CharacterSkillObjRoot.transform.Find( "Window/Txt_Sp_Name" ).GetComponent <Obdanor.Feature.CTextMeshProExtension>();
	// A non-empty reading wraps the name in a ruby tag, so name A with reading b becomes
	// <ruby=b>A</ruby>; otherwise the plain name is set.
	if ( textobj ) {
		if ( string.IsNullOrEmpty( param.m_SpecialSkill.m_NameRuby ) ) {
			textobj.SetText( param.m_SpecialSkill.m_Name );
		} else {
			textobj.SetText( "<ruby=" + param.m_SpecialSkill.m_NameRuby
								+ ">"+param.m_SpecialSkill.m_Name+"</ruby>" );
		}
	}



	// コンビネーションの？
	if ( param.m_CombinationSkill.Count == 0 ) {
		// コンビネーションがない.
		obj = m_CharacterSkillObjRoot.transform.Find( "Window/Btn_Change" ).gameObject;
		// With no combination skills the change button is hidden and never registered, so the
		// combination panel cannot be reached; the loop below still marks all four slots off.
		obj.SetActive( false );

		// 新しい必殺技が発動できるアイコン.
		obj = m_CharacterSkillObjRoot.transform.Find( "Window/Img_New_Icon" ).gameObject;
		obj.SetActive( false );

	} else {
		// コンビネーションがある.
		obj = m_CharacterSkillObjRoot.transform.Find( "Window/Btn_Change" ).gameObject;
		if ( !obj.activeSelf ) {
			obj.SetActive( true );
		}
		// ChangeCombSkillBtn exists only in this branch; btnSp is just reused as a holder.
		btnSp = m_BtnCtr.AddButton(
			"ChangeCombSkillBtn",
			obj,
			_OnClick, null, null, null, _OnLongPress, null );
	}



	// コマンド名.
	obj = m_CharacterSkillObjRoot.transform.Find( "Window/Txt_Name" ).gameObject;
	// The same unit name is written again into the combination panel further down.
	obj.GetComponent <TMPro.TextMeshProUGUI>().text = param.GetName();




	// クリティカル.
	float dummyclitcalDuration, tmpCriticalDamageRate, dummyTmpCritcalCount;
	// Only the return value is shown, floored, so 37.9 displays as 37; the out values are
	// discarded.
	float criticalIncidence = m_Unit.GetCriticalInceidence( false,
							out dummyclitcalDuration, out tmpCriticalDamageRate, out dummyTmpCritcalCount );
	obj = m_CharacterSkillObjRoot.transform.Find( "Window/Txt_Crt_Num" ).gameObject;
	obj.GetComponent <TMPro.TextMeshProUGUI>().text = Mathf.FloorToInt( criticalIncidence ).ToString();





	// 各コンビネーションの発動できる.
	m_CanUseCombination = new bool[ COMBINATION_SKILL_MAX ];
	// Each of the four slots either gets cooldown, icon, button, member portraits and an average
	// critical value, or is shown as Img_Off with its portraits and critical number hidden.
	for ( int i = 0; i < COMBINATION_SKILL_MAX; i++ ) {
		var headStr = string.Format( "Window/Sp_{0:D2}", i + 1 );


		if ( i < param.m_CombinationSkill.Count ) {
			// その数のコンビネーションがある.

			// ベースディスプレイ.
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/Img_Off" ).gameObject;
			obj.SetActive( false );

			// 技アイコン.
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/On" ).gameObject;
			if ( !obj.activeSelf ) {
				obj.SetActive( true );
			}

			// クールタイム.
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/On/Txt_skill_Num" ).gameObject;
			obj.GetComponent <TMPro.TextMeshProUGUI>().text = param.m_CombinationSkill[ i ].GetCoolTime().ToString();

			// アイコンのイメージ.
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/On/SkillIcon" ).gameObject;
			obj = CResource.LoadPrefab("Icon_Co_200x200.prefab", "Icon_Co_200x200", obj.transform, UtDefine.EAssetBundleType.UI_Common );
			obj.transform.Find( "Base/Image_Icon" ).GetComponent <UnityEngine.UI.Image>().sprite
			= CResource.LoadSpriteCreate( "Skill/"+param.m_CombinationSkill[ i ].m_Icon+".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon,
										0.5f, 0.5f, 1f );

			// ボタン作成.
			var allyList = param.m_CombinationSkill[ i ].GetUnitList();

			canUse = false;
			// The loop stops at the first member whose IsActImpossibleCombinationSkill is true, so
			// canUse ends true if any member is blocked and false for an empty list.
			foreach ( var ally in allyList ) {
				canUse = ally.IsActImpossibleCombinationSkill();
				if ( canUse ) {
					// 行動できないキャラがいるのでstop.
					break;
				}
			}
			// The button is created before the usability check, so a combination that cannot be
			// used still gets a button.
			btnSp = m_BtnCtr.AddButton(
				string.Format( "CombSkillBtn{0:D2}", i+1 ),
				obj,
				_OnClick, null, null, null, _OnLongPress, null );

			var combYes = param.m_CombinationSkill[ i ].IsCombination();
			// Any failing condition disables it; for example CanUse and IsCombination both true
			// but one blocked member still gives Disabled clips and a false m_CanUseCombination
			// entry.
			if ( !param.m_CombinationSkill[ i ].CanUse() || !combYes || canUse ) {
				// 発動できない.
				btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Highlighted,	Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Pressed,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				btnSp.ChangeAnimeClip( Obdanor.Feature.CBtnAnimeData.EAnimeType.Selected,		Obdanor.Feature.CBtnAnimeData.EAnimeType.Disabled );
				m_CanUseCombination[ i ] = false;
			} else {
				// 発動できる.
				m_CanUseCombination[ i ] = true;
			}

			// 行動できない時.
			childTransform = m_CombSkillObjRoot.transform.Find( headStr +"/On/Img_Cancel" );
			if ( childTransform != null ) {
				// The overlay follows the blocked-member result, not CanUse.
				childTransform.gameObject.SetActive( canUse );
			}



			// ベースアイコン.
			headStr = string.Format( "Window/Img_Base_Icons_{0:D2}", i + 1 );
			// Up to three portraits Img_Icon_01 to 03 are filled from the member list; with two
			// members, icons 1 and 2 get portraits and icon 3 is hidden, and members past the
			// third are not shown.
			for ( int j = 0; j < COMBINATION_UNIT_MAX; j++ ) {
				obj = m_CombSkillObjRoot.transform.Find( headStr +string.Format( "/Img_Icon_{0:D2}", j + 1 ) ).gameObject;
				if ( j < allyList.Count ) {
					if ( !obj.activeSelf ) {
						obj.SetActive( true );
					}
					var sprite
					= CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Combination, allyList[j].m_Unit.m_Character, 0 ),
												UtDefine.EAssetBundleType.UI_Charcter_Icon,
												0.5f, 0.5f, 1f );
					var image = obj.GetComponent<UnityEngine.UI.Image>();
					image.sprite = sprite;
					// Blocked members are tinted half grey; the three-argument Color keeps alpha
					// at 1.
					if ( allyList[j].IsActImpossibleCombinationSkill() ) {
						image.color = new Color( 0.5f, 0.5f, 0.5f );
					}
					
				} else {
					obj.SetActive( false );
				}
			}

			// 各必殺技でのクリティカル.
			float avgCriticalIncidence = 0;
			// Members' return values are summed and divided by the member count, so values 20 and
			// 31 give 25.5, shown as 25.
			foreach ( var ally in allyList ) {
				dummyclitcalDuration = 0;
				dummyTmpCritcalCount = 0;
				tmpCriticalDamageRate = 0;
				avgCriticalIncidence += ally.GetCriticalInceidence( false, out dummyclitcalDuration, out dummyTmpCritcalCount, out tmpCriticalDamageRate );
			}
			avgCriticalIncidence /= allyList.Count();

			param.m_CombinationSkill[i].SetCriticalIncidence();

			obj = m_CombSkillObjRoot.transform.Find(
												string.Format( "Window/Critical_Nums/{0:D2}_num", i+1 ) ).gameObject;
			// The present-slot path activates this node; the empty-slot path below hides it only
			// if it exists.
			obj.SetActive( true );
			obj = m_CombSkillObjRoot.transform.Find( string.Format( "Window/Critical_Nums/{0:D2}_num/Txt_Crt_Num", i+1 ) ).gameObject;
			obj.GetComponent <TMPro.TextMeshProUGUI>().text = Mathf.FloorToInt( avgCriticalIncidence ).ToString();



		} else {
			// そのコンビネーションがない.

			// ベースディスプレイ.
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/Img_Off" ).gameObject;
			if ( !obj.activeSelf ) {
				obj.SetActive( true );
			}
			obj = m_CombSkillObjRoot.transform.Find( headStr+"/On" ).gameObject;
			obj.SetActive( false );

			// ベースアイコン.
			headStr = string.Format( "Window/Img_Base_Icons_{0:D2}", i + 1 );
			for ( int j = 0; j < COMBINATION_UNIT_MAX; j++ ) {
				obj = m_CombSkillObjRoot.transform.Find( headStr +string.Format( "/Img_Icon_{0:D2}", j + 1 ) ).gameObject;
				obj.SetActive( false );
			}

			// For an empty slot the critical-number node is looked up with a null check and hidden
			// when found.
			var comobj = m_CombSkillObjRoot.transform.Find( string.Format( "Window/Critical_Nums/{0:D2}_num", i+1 ) );
			if ( comobj != null ) {
				comobj.gameObject.SetActive( false );
			}
		}
	}





	// Change Btn.
	obj = m_CombSkillObjRoot.transform.Find( "Window/Btn_Change" ).gameObject;
	// This change button is registered without a long-press handler; it returns to the character
	// panel.
	if ( !obj.activeSelf ) {
		obj.SetActive( true );
	}
	btnSp = m_BtnCtr.AddButton(
		"ChangeCharaSkillBtn",
		obj,
		_OnClick, null, null, null, null, null );

	// コマンド名.
	obj = m_CombSkillObjRoot.transform.Find( "Window/Txt_Name" ).gameObject;
	obj.GetComponent <TMPro.TextMeshProUGUI>().text = param.GetName();



	// 必殺技発動可能
	obj = m_CharacterSkillObjRoot.transform.Find( "Window/Img_New_Icon" ).gameObject;
	// Shown when any combination slot is usable; with no combinations every entry is false, so it
	// stays hidden as set earlier.
	obj.SetActive( m_CanUseCombination.Contains( true ) );





	// リボルバーの中のキャラの上に矢印を表示.
	var frontUnitIndex = CUnitManager.m_Instance.m_TmpFrontTopIdx;
	// The unit's list index is compared with the front index and the next two, wrapped by the
	// modulus; with front index 6, index 6 shows arrow 1, index 0 arrow 2 and index 1 arrow 3. Any
	// other index, including -1 from IndexOf, leaves the arrows as the prefab has them.
	var myUnitIndex = CUnitManager.m_Instance.m_AllyUnits.IndexOf( m_Unit );

	if ( myUnitIndex == frontUnitIndex ) {
		transform.Find( "Arrows/Img_Arrow_01" ).gameObject.SetActive( true );
		transform.Find( "Arrows/Img_Arrow_02" ).gameObject.SetActive( false );
		transform.Find( "Arrows/Img_Arrow_03" ).gameObject.SetActive( false );
	}
	else if ( myUnitIndex == ( frontUnitIndex + 1 ) % 7 ) {
		transform.Find( "Arrows/Img_Arrow_01" ).gameObject.SetActive( false );
		transform.Find( "Arrows/Img_Arrow_02" ).gameObject.SetActive( true );
		transform.Find( "Arrows/Img_Arrow_03" ).gameObject.SetActive( false );
	}
	else if ( myUnitIndex == ( frontUnitIndex + 2 ) % 7 ) {
		transform.Find( "Arrows/Img_Arrow_01" ).gameObject.SetActive( false );
		transform.Find( "Arrows/Img_Arrow_02" ).gameObject.SetActive( false );
		transform.Find( "Arrows/Img_Arrow_03" ).gameObject.SetActive( true );
	}






	// 行動できないときは、行動できない表示をしない.
	if ( !m_Unit.IsActUnselectable() ) {
		// Casts to CAllyUnit to reach m_RotationPanel, under which the info prefab is placed.
		var ally = m_Unit as CAllyUnit;
		m_InfoNormalAtkObj
		= CResource.LoadPrefab("RotationPanel/RotationPanel_Info_Normal.prefab", "RotationPanel_Info_Normal", ally.m_RotationPanel.transform, UtDefine.EAssetBundleType.UI_Battle );
	}





	// BackObj is stretched to the parent canvas's width while its height is kept.
	var canvas = GetComponentInParent <Canvas>();
	var  rect = transform.Find( "BackObj" ).GetComponent <RectTransform>();
	var size = rect.sizeDelta;
	size.x = canvas.GetComponent <RectTransform>().sizeDelta.x;
	rect.sizeDelta = size;


	// ヒエラルキーの先頭に移動する.
	transform.SetAsFirstSibling();


	// Lifts the rotation panel group's camera one depth step above the battle canvas camera;
	// CreateConfirmation resets it and ConfirmWindowSubProcess sets it again after the
	// confirmation closes.
	var rpGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
	rpGroup.SetCameraDepth( CBattleUI.m_CanvasRectTransform.GetComponent <Canvas>().worldCamera.depth + 1.0f );
 }




//----------------------------------------------
// MonoBehaviour events.
//----------------------------------------------
void Update() {
	// Button hit tests and long-press timing run only through this per-frame call.
	m_BtnCtr.Update();
}



// コンファーム処理を作成する.
void CreateConfirmation( ESkillType i_SkillType, int i_SkillIndex ) {
	// The index is ignored for Special; for Active an index past the end of m_ActSptSkills makes
	// the List indexer throw.
	m_SkillIndex = i_SkillIndex;
	m_ChoiceSkillType = i_SkillType;

	AbstractSkillParam sParam = null;

	var param = m_Unit.m_Param as CAllyParam;
	// 必殺技.
	if ( m_ChoiceSkillType == ESkillType.Special ) {
		sParam = param.m_SpecialSkill;

	} else
	// コンビネーション.
	if ( m_ChoiceSkillType == ESkillType.Combination ) {
		sParam = param.m_CombinationSkill[ i_SkillIndex ];

	} else
	// アクティブスキル.
	if ( m_ChoiceSkillType == ESkillType.Active ) {
		sParam = m_ActSptSkills[ i_SkillIndex ];
	}


	// カメラのデプスを最新に.
	var rpGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
	// The depth is reset before the confirmation window exists; ConfirmWindowSubProcess chooses
	// the depth again once that window is gone.
	rpGroup.SetCameraDepthDefault();

	// コンファームスキル情報ウィンドウを作成する.
	CBattleUI.m_Instance.CreateSkillConfirmWindow( sParam );
}



// スキルプレイ開始.
void SkillPlayStart( ESkillType i_SkillType, int i_SkillIndex ) {

	// Each branch checks readiness itself: special needs enough SP, active and combination need
	// zero cooldown, and combination also needs IsCombination. A failed check returns before the
	// window is removed, so it stays open with touch enabled; on success the skill's
	// m_TmpSingleTarget is cleared, target selection opens, and this window is removed and made
	// untouchable.
	var allyUnit = m_Unit as CAllyUnit;

	// 必殺技.
	if ( i_SkillType == ESkillType.Special ) {
		var param = allyUnit.m_Param as CAllyParam;
		// For example m_Sp 9500 plus m_SpAdditionalTmp 400 gives 9900 and returns, while 9500 plus
		// 500 reaches 10000 and proceeds.
		if ( param.m_Sp + param.m_SpAdditionalTmp < 10000 ) {
			// SP足りない.
			return;
		}

		param.m_SpecialSkill.m_TmpSingleTarget.Clear();
		m_BattleUI.CreateTargetSelectWindow( param.m_SpecialSkill );
	}
	// アクティブスキル.
	else if ( i_SkillType == ESkillType.Active ) {
		var param = allyUnit.m_Param as CAllyParam;

		if ( m_ActSptSkills[ i_SkillIndex ].GetCoolTime() > 0 ) {
			return;
		}

		m_ActSptSkills[ i_SkillIndex ].m_TmpSingleTarget.Clear();
		m_BattleUI.CreateTargetSelectWindow( m_ActSptSkills[ i_SkillIndex ] );

	} else {
		// コンビネーション必殺技.
		var param = allyUnit.m_Param as CAllyParam;

		bool combYes = param.m_CombinationSkill[ i_SkillIndex ].IsCombination();

		if ( param.m_CombinationSkill[ i_SkillIndex ].GetCoolTime() > 0 || !combYes ) {
			// クールタイム残ってたり、コンビネーションできないなら.
			return;
		}

		param.m_CombinationSkill[ i_SkillIndex ].m_TmpSingleTarget.Clear();
		m_BattleUI.CreateTargetSelectWindow( param.m_CombinationSkill[ i_SkillIndex ] );
	}


	// スキル選択画面を破棄.
	CBattleUI.m_Instance.RemoveSkillChoiceWindow();
	m_BtnCtr.EnableTouch( false );
}
void _OnClick( Obdanor.Feature.CButton i_Btn ) {

	// Taps are dropped while either panel-switch clip is mid-play, so normalizedTime 0.4 is
	// ignored while exactly 0 or at least 1 is accepted.
	var aniInfo = m_Animator.GetCurrentAnimatorStateInfo( 0 );
	if ( aniInfo.IsName( "btl_skill_choice_change_combo" ) || aniInfo.IsName( "btl_skill_choice_change_chara" ) ) {
		if ( 0 < aniInfo.normalizedTime && aniInfo.normalizedTime < 1 ) {
			// 必殺技ウインドウを開閉中.
			return;
		}
	}


	var key = i_Btn.m_Key;
	var param = m_Unit.m_Param as CAllyParam;
	// Every key shares one pattern below: with the option set, the confirmation opens even for a
	// skill that cannot be used; with it unset, an unusable skill's tap does nothing, not even a
	// sound.
	if ( key == "BackFilterBtn" ) {
		CBattleUI.m_Instance.RemoveSkillChoiceWindow();
		m_BtnCtr.EnableTouch( false );

		// SE:cancel.
		CSound.PlaySE( CSnddef.SE_CANCEL );

	} else
	if ( key == "SpSkillBtn" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Special, 0 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( param.m_SpecialSkill.CanUse() ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Special;
			m_SkillIndex = 0;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "CombSkillBtn01" ) {
		// Combination keys 01 to 04 map to indexes 0 to 3; the direct path trusts the
		// m_CanUseCombination result from Start, and SkillPlayStart then rechecks cooldown and
		// IsCombination.
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Combination, 0 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_CanUseCombination[0] ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Combination;
			m_SkillIndex = 0;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "CombSkillBtn02" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Combination, 1 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_CanUseCombination[1] ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Combination;
			m_SkillIndex = 1;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "CombSkillBtn03" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Combination, 2 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_CanUseCombination[2] ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Combination;
			m_SkillIndex = 2;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "CombSkillBtn04" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Combination, 3 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_CanUseCombination[3] ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Combination;
			m_SkillIndex = 3;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "ActiveSkillBtn01" ) {
		// Active keys 01 to 03 map to indexes 0 to 2; a key only exists when Start registered that
		// slot, so the index is within m_ActSptSkills.
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Active, 0 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_ActSptSkills[0].CanUse() ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Active;
			m_SkillIndex = 0;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "ActiveSkillBtn02" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Active, 1 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_ActSptSkills[1].CanUse() ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Active;
			m_SkillIndex = 1;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "ActiveSkillBtn03" ) {
		if ( CGameWork.m_OptionData.m_bSkillChoiceConfirm ) {
			// すぐさま発動するオプションがOFFなら.
			CreateConfirmation( ESkillType.Active, 2 );
			StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

			// SE:Confirm.
			CSound.PlaySE( CSnddef.SE_OK );

		} else
		if ( m_ActSptSkills[2].CanUse() ) {
			// 発動できるなら.
			m_ChoiceSkillType = ESkillType.Active;
			m_SkillIndex = 2;
			SkillPlayStart( m_ChoiceSkillType, m_SkillIndex );

			// SE:OK.
			CSound.PlaySE( CSnddef.SE_OK );
		}

	} else
	if ( key == "ChangeCombSkillBtn" ) {
		// The switch clip restarts from time 0, the trigger selects the resting state, raycast
		// blocking flips so only the combination panel takes touches, and the flag tells
		// StartCloseAnime which out clip to use.
		m_Animator.Play( "btl_skill_choice_change_combo", 0, 0.0f );
		m_Animator.SetTrigger( "stay_combo" );
		m_CharacterSkillObjRoot.GetComponent <CanvasGroup>().blocksRaycasts = false;
		m_CombSkillObjRoot.GetComponent <CanvasGroup>().blocksRaycasts = true;
		m_bOpenedCombinationWindow = true;

		// SE:OK.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "ChangeCharaSkillBtn" ) {
		// Mirror of the combination switch, handing touches back to the character panel.
		m_Animator.Play( "btl_skill_choice_change_chara", 0, 0.0f );
		m_Animator.SetTrigger( "stay" );
		m_CharacterSkillObjRoot.GetComponent <CanvasGroup>().blocksRaycasts = true;
		m_CombSkillObjRoot.GetComponent <CanvasGroup>().blocksRaycasts = false;
		m_bOpenedCombinationWindow = false;

		// SE:OK.
		CSound.PlaySE( CSnddef.SE_OK );
	}
}

void _OnLongPress( Obdanor.Feature.CButton i_Btn ) {

	// Long presses are ignored while the tutorial's m_bFreeSelect is false; otherwise each key
	// always opens the confirmation, whatever the option or the skill's usability.
	if ( !CBattleTutorial.m_Instance.m_bFreeSelect && !CBattleTutorial.m_Instance.m_bFreeSelect ) {
		return;
	}

	var key = i_Btn.m_Key;
	if ( key == "SpSkillBtn" ) {
		CreateConfirmation( ESkillType.Special, 0 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "CombSkillBtn01" ) {
		CreateConfirmation( ESkillType.Combination, 0 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "CombSkillBtn02" ) {
		CreateConfirmation( ESkillType.Combination, 1 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "CombSkillBtn03" ) {
		CreateConfirmation( ESkillType.Combination, 2 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "CombSkillBtn04" ) {
		CreateConfirmation( ESkillType.Combination, 3 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "ActiveSkillBtn01" ) {
		CreateConfirmation( ESkillType.Active, 0 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "ActiveSkillBtn02" ) {
		CreateConfirmation( ESkillType.Active, 1 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );

	} else
	if ( key == "ActiveSkillBtn03" ) {
		CreateConfirmation( ESkillType.Active, 2 );
		StartCoroutine( ConfirmWindowSubProcess( i_Btn ) );

		// SE:Confirm.
		CSound.PlaySE( CSnddef.SE_OK );
	}
}




// StartCloseAnime:
//      閉じるアニメを開始する.
public System.Collections.IEnumerator StartCloseAnime() {

	// Touch is disabled first so no tap lands during the out animation; the caller must run this
	// as a coroutine.
	m_BtnCtr.EnableTouch( false );

	if ( m_bOpenedCombinationWindow ) {
		// Open combination skills.
		m_Animator.SetTrigger( "combo_out" );
		// Animator.Play takes effect on the next animator update, so the zero-time Update makes
		// the wait below see the new clip at once; the wait ends when the state leaves that clip
		// or normalizedTime reaches 1.
		m_Animator.Play( "btl_skill_choice_combo_out", 0, 0.0f );
		m_Animator.Update(0f);
		yield return new WaitWhile( () => {
			var aniInfo = m_Animator.GetCurrentAnimatorStateInfo( 0 );
			return aniInfo.IsName( "btl_skill_choice_combo_out" ) && aniInfo.normalizedTime < 1;
		});

	} else {
		// Open party skills.
		m_Animator.Play( "btl_skill_choice_out", 0, 0.0f );
		m_Animator.Update(0f);
		yield return new WaitWhile( () => {
			var aniInfo = m_Animator.GetCurrentAnimatorStateInfo( 0 );
			return aniInfo.IsName( "btl_skill_choice_out" ) && aniInfo.normalizedTime < 1;
		});
	}



	// 通常攻撃の情報表示を削除.
	if ( m_InfoNormalAtkObj != null ) {
		// The info panel lives under the rotation panel, not this window, so it is destroyed here.
		Destroy( m_InfoNormalAtkObj );
	}


	// スキル確認ウインドウを削除.
	m_BattleUI.RemoveSkillConfirmWindow();
}



/// <summary>
/// Freezes the pressed icon's animator until the finger lifts, restores its Normal animation, waits
/// for CBattleUI to drop the confirmation window, then sets the camera depth depending on whether
/// this choice window still exists.
/// </summary>
System.Collections.IEnumerator ConfirmWindowSubProcess( Obdanor.Feature.CButton i_Btn ) {
	// 一時的に技アイコンのアニメを止める.
	i_Btn.GetAnimatorComponent().enabled = false;

	// タッチが解除されるまで.
	yield return new WaitWhile( () => {
		// A new CInput is created each time the predicate runs, once per frame until the touch
		// ends.
		CInput input = new CInput();
		return !input.IsTouchEnd( true );
	});

	// 技アイコンのアニメを再開.
	i_Btn.GetAnimatorComponent().enabled = true;
	i_Btn.PlayAnime( Obdanor.Feature.CBtnAnimeData.EAnimeType.Normal, false );

	// 次のステートまで見る.
	yield return new WaitWhile( () => {
		return CBattleUI.m_Instance.m_SkillConfirmWindow != null;
	});


	// With the choice window gone the depth returns to default; otherwise it is raised one step
	// above the canvas camera again, matching Start.
	if ( CBattleUI.m_Instance.m_SkillChoiceWindow == null ) {
		// カメラのデプスをデフォルトの戻す.
		var rpGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
		rpGroup.SetCameraDepthDefault();

	} else {
		// カメラのデプスを最新に.
		var rpGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
		rpGroup.SetCameraDepth( CBattleUI.m_CanvasRectTransform.GetComponent <Canvas>().worldCamera.depth + 1.0f );
	}
}




/// <summary>
/// Zero-based: index 0 returns the Window/Skill_01 node, which is the slot, not the button instance
/// under it; valid only after Start has set the character panel root.
/// </summary>
public GameObject GetSkillIcon( int i_Index ) {
	var headStr = string.Format( "Window/Skill_{0:D2}", i_Index + 1 );
	return m_CharacterSkillObjRoot.transform.Find( headStr ).gameObject;
}



/// <summary>
/// Returns the SpIcon parent node; the instantiated icon that SpSkillBtn wraps is its child.
/// </summary>
public GameObject GetSpecialSkillIcon() {
	var headStr = "Window/SpIcon";
	return m_CharacterSkillObjRoot.transform.Find( headStr ).gameObject;
}




/// <summary>
/// Touch is switched for every button on the controller at once; the closing paths disable it, and
/// this turns it back on.
/// </summary>
public void EnableButton() {
	m_BtnCtr.EnableTouch( true );
}
public void DisableButton() {
	m_BtnCtr.EnableTouch( false );
}


}	// CBtlUiSkillChoice.
}	// namespace.
