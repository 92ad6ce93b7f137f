/*
 * Builds and runs a battle-time detail screen for the units in the current fight, one unit per
 * page. Start fetches the unit list through the static m_SetUnitCallBack, loads the background,
 * detail, back-button and swipe-cursor prefabs under m_SafeAreaObj, registers their buttons with a
 * CButtonCtr, and fills the first page. Update only pumps that button controller, and each
 * registered button press arrives in _PushButtonBtlPlayerInfo, which closes the screen, toggles
 * the skill and status panels, or moves m_PageNow with wrap-around and refills the page. Ally
 * pages are filled by _SetCharacterDetail, which builds one window per skill through the
 * Create...Window helpers; enemy pages are filled by _SetEnemyDetail, which shows a Spine clone;
 * both end in SetStatusEffect.
 */
using Obdanor.Feature;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;


using SelbeDex;

using System.Collections.Generic;

using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Unit;
using Galvarex.Game;
using Galvarex.MD;

/** Map用プレイヤー情報 */
namespace Galvarex.Battle
{
	/// <summary>
	/// Start calls m_SetUnitCallBack and reads m_UnitList[0] without checks, so the callback must
	/// be assigned and must return at least one unit before this component starts. All fill methods
	/// share m_UnitList and m_PageNow, and Update relies on m_BtnCtr being created in Start.
	/// </summary>
	public class CBtlPlayerInfo : MonoBehaviour
	{
		/** 戦闘しているキャラ リストを取得するコールバック */
		public static SetUnit							m_SetUnitCallBack = null;        public delegate List<AbstractUnit> SetUnit();

		// ボタン管理クラス.
		private CButtonCtr								m_BtnCtr = null;

		// プロパティ.
		public GameObject								m_BackObj { get; private set; } = null;

		// SerializeField.
		[SerializeField]
		private GameObject								m_SafeAreaObj = null;
		[SerializeField]
		private Image									m_Bg = null;

		// private.
		private GameObject								m_BG { get; set; } = null;					// 背景.
		/// <summary>
		/// Root of the Character_Details prefab. Every panel lookup in this class is a
		/// Transform.Find path relative to it, so renaming a node in that prefab means changing the
		/// matching string here.
		/// </summary>
		private GameObject								m_CharacterDetailsObj = null;				// キャラ詳細.
		/// <summary>
		/// Swipe cursor. When there is only one unit it is hidden and its Left and Right buttons
		/// are never registered.
		/// </summary>
		private GameObject								m_CursorSwipe { get; set; } = null;			// スワイプカーソル.
		/// <summary>
		/// List returned by m_SetUnitCallBack in Start, with one entry per page. Entries that are
		/// CAllyUnit get the ally layout, and every other entry is handled as an enemy.
		/// </summary>
		private List<AbstractUnit>						m_UnitList { get; set; } = null;			// キャラのデータ.

		/// <summary>
		/// Current enemy Spine clone. It is kept so that the next enemy page can destroy it before
		/// cloning a new one.
		/// </summary>
		private GameObject                              m_SpineUI = null;

		// メンバ変数.
		private int										m_PageNow = 0;

		/** 開始処理 */
		private void Start()
		{
			// Canvasのレンダーが外になるのでここでやる
			if( CBattleUI.m_CanvasRectTransform == null ) {
				// With no battle UI canvas to borrow a camera from, this canvas is switched to
				// world-space rendering instead of getting its own camera.
				GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			} else {
				// お手製
				var camera = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera;
				// Clones the battle UI canvas camera as a child of this object, so this screen
				// gets its own camera with the same settings.
				var worldCameraObj = CGameObjCtr.Clone( camera.gameObject , transform );
				var worldCamera = worldCameraObj.GetComponent<Camera>();
				// Unity renders cameras in ascending depth order, so raising depth by 10 draws
				// this screen after the battle UI camera and on top of it.
				worldCamera.depth += 10;
				GetComponent<Canvas>().worldCamera = worldCamera;

			}

			// 戦闘に出ているキャラ一覧を作る.
			m_UnitList = m_SetUnitCallBack();

			// Pages start at the first unit. Every fill method reads m_UnitList[m_PageNow], so
			// this index has to stay within 0 to Count - 1.
			m_PageNow = 0;


			RectTransform rootRectTransform = transform.GetComponent<RectTransform>();

			// ボタン管理クラスの作成.
			m_BtnCtr = new CButtonCtr();
			// The controller is bound to the parent canvas RectTransform found from this object,
			// and it is initialized before any AddButton call below.
			m_BtnCtr.Initialize( CGameObjCtr.GetParentCanvasRectTransform( this.transform.gameObject , true ) );

			// 背景.
			int layer = LayerMask.NameToLayer( "UI" );
			// The background, detail and back-button prefabs are moved onto the UI layer after
			// loading; the swipe cursor is loaded without a SetLayer call.
			m_BG = CResource.LoadPrefab( "BG_Filter.prefab" , "BG" , m_SafeAreaObj.transform , UtDefine.EAssetBundleType.UI_Common );
			m_BG.SetLayer( layer , true );
			// The background filter is tinted white with partial alpha, so the scene behind it
			// stays faintly visible.
			m_BG.GetComponent<Image>().color = new Color( 1f , 1f , 1f , 0.8627451f );

			// キャラ詳細 prefab 生成.
			m_CharacterDetailsObj = CResource.LoadPrefab( "CharacterdetailsUI/Character_Details.prefab" , "Character_Details" , m_SafeAreaObj.transform , UtDefine.EAssetBundleType.UI_Battle );
			m_CharacterDetailsObj.SetLayer( layer , true );

			// 戻る ボタン.
			m_BackObj = CResource.LoadPrefab( "Btn_Back_Horizontal.prefab" , "Btn_Back_Horizontal" , m_SafeAreaObj.transform , UtDefine.EAssetBundleType.UI_Common );
			m_BackObj.SetLayer( layer , true );

			// スワイプカーソル prefab 生成.
			m_CursorSwipe = CResource.LoadPrefab( "Cursor_Swipe.prefab" , "CursorSwipe" , m_SafeAreaObj.transform , UtDefine.EAssetBundleType.UI_Common );



			// Only the first unit decides which layout Start sets up. Ally pages get the
			// skill/status toggle button and hide the enemy window. Enemy pages hide the toggle
			// and the character panel and show the enemy window together with the status list.
			if( m_UnitList[m_PageNow] is CAllyUnit ) {
				// ボタン登録　内容切り替え
				m_BtnCtr.AddButton( "InfoChange" , m_CharacterDetailsObj.transform.Find( "Btn_Information_Change" ).gameObject ,
						_PushButtonBtlPlayerInfo );

				// この処理は必ずしないといけないので、SetEnemyDetailからここに移動.
				m_CharacterDetailsObj.transform.Find( "Window_Enemy" ).gameObject.SetActive( false );

				// キャラ詳細 設定.
				_SetCharacterDetail();

				// 切り替えで非表示などはここに記述.
				m_CharacterDetailsObj.transform.Find( "Information_Skill" ).gameObject.SetActive( true );
				// The ally view opens on the skill list. The InfoChange button registered above
				// then swaps between this list and the status list.
				m_CharacterDetailsObj.transform.Find( "Information_Status" ).gameObject.SetActive( false );
			}
			// 敵の場合
			else {
				// キャラ詳細 非表示.
				m_CharacterDetailsObj.transform.Find( "Btn_Information_Change" ).gameObject.SetActive( false );
				// The enemy view has no toggle button, so the status list is the only information
				// panel shown for it.
				m_CharacterDetailsObj.transform.Find( "Character_Paramater" ).gameObject.SetActive( false );
				// スキル 非表示.
				m_CharacterDetailsObj.transform.Find( "Information_Skill" ).gameObject.SetActive( false );
				// ステータス異常 表示.
				m_CharacterDetailsObj.transform.Find( "Information_Status" ).gameObject.SetActive( true );
				// 敵 情報 表示.
				m_CharacterDetailsObj.transform.Find( "Window_Enemy" ).gameObject.SetActive( true );

				// 敵 情報設定.
				_SetEnemyDetail();
			}

			// The back button is registered for every screen, but it only works when the tutorial
			// allows free selection. Otherwise it is disabled and the Android back key is not
			// hooked until EnableBackButton runs.
			CButton btn = m_BtnCtr.AddButton("Back", m_BackObj, _PushButtonBtlPlayerInfo);
			if(CBattleTutorial.m_Instance.m_bFreeSelect == true) {
				btn.SetAndroidBackKey(() => { Back(); });
			}
			else {
				btn.Enable(false);
			}

            // With a single unit there is nothing to page through, so the cursor is hidden and the
            // swipe buttons are never added to the controller.
            if ( m_UnitList.Count == 1 ) {
				m_CursorSwipe.SetActive( false );
			}
			else {
				m_CursorSwipe.SetActive( true );
				// ボタン登録 右スワイプ
				m_BtnCtr.AddButton( "RightSwipe" , m_CursorSwipe.transform.Find( "Right" ).gameObject , _PushButtonBtlPlayerInfo );
				// ボタン登録左スワイプ
				m_BtnCtr.AddButton( "LeftSwipe" , m_CursorSwipe.transform.Find( "Left" ).gameObject , _PushButtonBtlPlayerInfo );
			}
		}

		/** 更新処理 */
		private void Update()
		{
			// Button presses are processed through this per-frame call to the controller created
			// in Start.
			m_BtnCtr.Update();

		}

		//-------------------------------------------------------------
		/** 戻る */
		private void Back()
		{
			// Outside free selection the tutorial highlight is cleared before the screen closes.
			// The argument is always true here, because this branch only runs when m_bFreeSelect
			// is false.
			if( CBattleTutorial.m_Instance.m_bFreeSelect == false ) {
				CBattleTutorial.m_Instance.DelEmphasisUI( !CBattleTutorial.m_Instance.m_bFreeSelect );
			}
			// The screen closes by deleting its scene task by name, not by destroying this object
			// directly.
			CScene.Del( "BtlPlayerInfoTask" );
			// SE : 閉じる.
			CSound.PlaySE( 10001 );
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** ボタンが押された */
		private void _PushButtonBtlPlayerInfo( CButton i_Btn )
		{
			// Dispatches on the key string given to AddButton, so each case label must match the
			// key used when the button was registered in Start.
			switch( i_Btn.m_Key ) {
				// 戻る.
				case "Back":
					Back();

					break;

				// 内容切り替え.
				case "InfoChange":
					// Flips between the skill and status lists by checking which one is active. If
					// neither is active nothing is toggled, but the sound still plays.
					if( m_CharacterDetailsObj.transform.Find( "Information_Skill" ).gameObject.activeSelf == true ) {
						m_CharacterDetailsObj.transform.Find( "Information_Skill" ).gameObject.SetActive( false );
						m_CharacterDetailsObj.transform.Find( "Information_Status" ).gameObject.SetActive( true );
					}
					else if( m_CharacterDetailsObj.transform.Find( "Information_Status" ).gameObject.activeSelf == true ) {
						m_CharacterDetailsObj.transform.Find( "Information_Status" ).gameObject.SetActive( false );
						m_CharacterDetailsObj.transform.Find( "Information_Skill" ).gameObject.SetActive( true );
					}
					// SE : 決定.
					CSound.PlaySE( 10002 );

					break;

				// 右スワイプされた.
				case "RightSwipe":
					// Moves to the next unit and wraps around. With 3 units, page 2 becomes 3,
					// which is not below Count, so it resets to 0.
					m_PageNow++;

					if( m_PageNow >= m_UnitList.Count ) {
						m_PageNow = 0;
					}

					// The new page's unit type decides which fill method runs, independent of the
					// layout chosen in Start.
					if( m_UnitList[m_PageNow] is CAllyUnit ) {
						_SetCharacterDetail();
					}
					else {
						_SetEnemyDetail();
					}

					// SE : カーソル移動.
					CSound.PlaySE( 10005 );

					break;

				// 左スワイプされた.
				case "LeftSwipe":
					// Moves back and wraps around. With 3 units, page 0 becomes -1 and is reset to
					// Count - 1 = 2.
					m_PageNow--;

					if( m_PageNow < 0 ) {
						m_PageNow = m_UnitList.Count - 1;
					}

					if( m_UnitList[m_PageNow] is CAllyUnit ) {
						_SetCharacterDetail();
					} else {
						_SetEnemyDetail();
					}

					// SE : カーソル移動.
					CSound.PlaySE( 10005 );

					break;
			}
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** キャラ詳細 設定 */
		private void _SetCharacterDetail()
		{
			// 現在表示ページのキャラデータ.
			var text = "";
			Transform parentObj = null;

			// Callers reach this method only for pages whose unit is a CAllyUnit, so this cast
			// matches the checks in Start and in the swipe handlers.
			var unit = m_UnitList[m_PageNow] as CAllyUnit;

			// param is null when the unit's m_Param is not a CAllyParam. The level text and the
			// whole block from the rotation skill down to the equipment are guarded on it.
			var param = unit.m_Param as CAllyParam;

			//--- キャラUI部分 ---
			text = "Character_Paramater/Window_Character/obj/";
			// 名前.
			m_CharacterDetailsObj.transform.Find( text + "Icon_CharaType/Text_CharacterName" ).GetComponent<TextMeshProUGUI>().text = m_UnitList[m_PageNow].m_Param.GetName();
			// キャラ種別.
			string name = ( m_UnitList[m_PageNow].m_Param.m_TypeID ).ToString().ToUpper();
			// The type enum is shown upper-cased with the TYPE_ prefix removed, so a value
			// printing as Type_Foo becomes FOO.
			m_CharacterDetailsObj.transform.Find( text + "Icon_CharaType/Text_JobName" ).GetComponent<TextMeshProUGUI>().text = name.Replace("TYPE_","");

			// アイコン
			string filename = "";
			// Units with m_Heroine equal to 1 take their type icon from heroine master data, using
			// rebuild and ExLv. All other units take it from character master data, using ExLv
			// only.
			if( param.m_Heroine == 1 ) {
				filename = CIconUtility.GetTypeIcon( DHeroine.GetData( unit.m_BaseID ) , param.m_Rebuild , param.m_ExLv );
			}
			else {
				filename = CIconUtility.GetTypeIcon( DCharacter.GetData( unit.m_BaseID ) , param.m_ExLv );
			}

			// The icon file name becomes a sprite path under Class/ with .png appended, loaded
			// with a centered pivot.
			Sprite icon = CResource.LoadSpriteCreate( "Class/" + filename + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );    // 生成.
			m_CharacterDetailsObj.transform.Find( text + "Icon_CharaType" ).GetComponent<Image>().sprite = icon;

			// キャライラスト.
			m_CharacterDetailsObj.transform.Find( text + "window_character/icon_character" ).GetComponent<Image>().sprite
					= CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Details , unit.m_Unit.m_Character , 0 ) ,
					UtDefine.EAssetBundleType.Character_Icon , 0.5f , 0.5f , 1f );    // 生成.

			// 攻撃カテゴリー.
			string atkCategory = "";
			// Maps the attack category to a system message. A category that matches none of the
			// four branches leaves the label empty.
			if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Physical ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_05" );  // 物理
			}
			else if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Special ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_06" );  // 特殊
			}
			else if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Multiple ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_07" );  // 双方
			}
			else if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Heresy ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_16" );  // 禁欲攻撃
			}
			m_CharacterDetailsObj.transform.Find( text + "window_character/text_type" ).GetComponent<TextMeshProUGUI>().text = atkCategory;

			//--- キャラステータス部分 ---
			text = "Character_Paramater/Window_Rotation_sub/Paramater/";
			// レベル.
			string level = "";
			if( param != null ) {
				// When param is null the level stays an empty string, so the Lv field is blanked
				// rather than left with the previous unit's value.
				level = CString.ChangeCommaNumberL(param.m_Lv);
			}
			m_CharacterDetailsObj.transform.Find( text + "Lv/Num" ).GetComponent<TextMeshProUGUI>().text = level;

			// HP.
			string num = CString.ChangeCommaNumberL( m_UnitList[m_PageNow].m_Param.GetBaseHpMax() + m_UnitList[m_PageNow].m_FragmentParam.m_HpMax );
			// Each stat is the unit's base value plus the equipped fragment's bonus. For example,
			// a base max HP of 1200 plus a fragment bonus of 300 displays 1500 after formatting by
			// ChangeCommaNumberL.
			m_CharacterDetailsObj.transform.Find( text + "Hp/Num" ).GetComponent<TextMeshProUGUI>().text = num;
			// 物攻.
			num = CString.ChangeCommaNumberL( m_UnitList[m_PageNow].m_Param.m_PhyAtk + m_UnitList[m_PageNow].m_FragmentParam.m_PhyAtk );
			m_CharacterDetailsObj.transform.Find( text + "PhysicalAtk/Num" ).GetComponent<TextMeshProUGUI>().text = num;
			// 特攻.
			num = CString.ChangeCommaNumberL( m_UnitList[m_PageNow].m_Param.m_SpeAtk + m_UnitList[m_PageNow].m_FragmentParam.m_SpeAtk );
			m_CharacterDetailsObj.transform.Find( text + "MajicAtk/Num" ).GetComponent<TextMeshProUGUI>().text = num;
			// 物防.
			num = CString.ChangeCommaNumberL( m_UnitList[m_PageNow].m_Param.m_PhyDef + m_UnitList[m_PageNow].m_FragmentParam.m_PhyDef );
			m_CharacterDetailsObj.transform.Find( text + "PhysicalDef/Num" ).GetComponent<TextMeshProUGUI>().text = num;
			// 特防.
			num = CString.ChangeCommaNumberL( m_UnitList[m_PageNow].m_Param.m_SpeDef + m_UnitList[m_PageNow].m_FragmentParam.m_SpeDef );
			m_CharacterDetailsObj.transform.Find( text + "MajicDef/Num" ).GetComponent<TextMeshProUGUI>().text = num;

			// Status effects are filled for allies as well, before the skill lists, so the status
			// panel is already current whenever InfoChange switches to it.
			SetStatusEffect();


			if( param != null ) {
				//--- オート部分 ---
				text = "Character_Paramater/Window_Rotation_main/obj/";
				// 交換スキル名.
				m_CharacterDetailsObj.transform.Find( text + "data/Icon_Ro_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite
						= CResource.LoadSpriteCreate( "Skill/" + param.m_RotationSkill.m_Icon + ".png" , UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );
				// 交換 NAME.
				m_CharacterDetailsObj.transform.Find( text + ("text_skillname") ).GetComponent<TextMeshProUGUI>().text = param.m_RotationSkill.m_Name;

				// When the name node also carries a CTextMeshProExtension, its SetText overwrites
				// the plain name set just above and adds a ruby reading when one exists.
				CTextMeshProExtension skillNameEx = m_CharacterDetailsObj.transform.Find( text + ("text_skillname") ).GetComponent<CTextMeshProExtension>();
				if (skillNameEx)
				{
					if (string.IsNullOrEmpty(param.m_RotationSkill.m_NameRuby))
                    {
						skillNameEx.SetText(param.m_RotationSkill.m_Name);
					}
					else
					{
						// The ruby reading is written as <ruby=reading>name</ruby> markup for the
						// extension to lay out. With no reading, the bare name is used.
						skillNameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", param.m_RotationSkill.m_NameRuby, param.m_RotationSkill.m_Name));
					}
				}

				// 交換 DETAILS.
				m_CharacterDetailsObj.transform.Find( text + "data/text_skilldetails" ).GetComponent<TextMeshProUGUI>().text = param.m_RotationSkill.m_Explain;
				// 交換 Lv.
				var lvText = m_CharacterDetailsObj.transform.Find( text + "data/text_skillLv" ).GetComponent<TextMeshProUGUI>();
				lvText.text = "Lv." + param.m_RotationSkill.m_Level;



                // Skills still at their initial parameters show their level text in gray.
                if ( param.m_RotationSkill.m_bInitialParam ) {
					lvText.color = new Color32( 160 , 160 , 160 , 255 );
				}

				// 交換スキル 行動クールタイム.
				m_CharacterDetailsObj.transform.Find( text + "count/num_chargetime" ).GetComponent<TextMeshProUGUI>().text
						= param.m_RotationSkill.m_ChargeTimeMax.ToString();

				// 交換スキル 継続クールタイム.
				m_CharacterDetailsObj.transform.Find( text + "count/num_cooltime" ).GetComponent<TextMeshProUGUI>().text
						= param.m_RotationSkill.m_CoolTimeMax.ToString();
				// 残り回数.
				if( param.m_RotationSkill.m_UsedLimit > 0 ) {
					// Remaining uses are the limit minus the uses so far; for example, a limit of
					// 5 with 2 used shows 3. A negative result, or a limit of 0 or less, hides
					// both the label and the number.
					int n = param.m_RotationSkill.m_UsedLimit - param.m_RotationSkill.m_UsedCount;
					if( 0 <= n ) {
						m_CharacterDetailsObj.transform.Find( text + "count/text_sub_remaining" ).gameObject.SetActive( true );
						m_CharacterDetailsObj.transform.Find( text + "count/num_remaining" ).gameObject.SetActive( true );
						m_CharacterDetailsObj.transform.Find( text + "count/num_remaining" ).GetComponent<TextMeshProUGUI>().text
								= n.ToString();
					}
					else {
						m_CharacterDetailsObj.transform.Find( text + "count/text_sub_remaining" ).gameObject.SetActive( false );
						m_CharacterDetailsObj.transform.Find( text + "count/num_remaining" ).gameObject.SetActive( false );
					}
				}
				else {
					m_CharacterDetailsObj.transform.Find( text + "count/text_sub_remaining" ).gameObject.SetActive( false );
					m_CharacterDetailsObj.transform.Find( text + "count/num_remaining" ).gameObject.SetActive( false );
				}


				// キャラの SKILL を選択.
				text = "Information_Skill/List_Skill/Scroll View/Viewport/Content";
				// Container for the generated skill windows. It is emptied and rebuilt on every
				// ally page.
				parentObj = m_CharacterDetailsObj.transform.Find( text );
				// 生成したスキルを一旦 全削除.
				for( int i = 0 ; i < parentObj.childCount ; i++ ) {
					// Unity defers Destroy to the end of the frame, so childCount does not shrink
					// during this loop and every previous window is reached.
					GameObject.Destroy( parentObj.GetChild( i ).gameObject );
				}
				// SP スキルウィンドウ 生成.
				CreateSpecialSkillWindow( parentObj , param.m_SpecialSkill );
				// 通常スキルウィンドウ 生成.
				var skillList = param.GetActSptSkill();
				// Active and support skills come from one mixed list and are dispatched by runtime
				// type. Entries of any other type produce no window.
				for( int i = 0 ; i < skillList.Count ; i++ ) {
					string name2 = string.Format( "Skill_{0:D4}" , i );
					var unitSkillList = skillList[i];

					// アクとサポなので、OnとOffの表現はない.
					if( unitSkillList is CActiveSkillParam ) {
						CreateActiveSkillWindow( parentObj , unitSkillList as CActiveSkillParam );
					}
					else if( unitSkillList is CSupportSkillParam ) {
						CreateSupportSkillWindow( parentObj , unitSkillList as CSupportSkillParam );
					}
				}
				// 応性スキルウィンドウ 生成.
				foreach( var param_Com in param.m_CombinationSkill ) {
					// Combination windows and then passive windows are appended after the special
					// and active/support windows. The list order is therefore special,
					// active/support, combination, passive.
					CreateCombinationSkillWindow( parentObj , param_Com );
				}
				// 受動スキルウィンドウ 生成.
				foreach( var param_Pas in param.m_PassiveSkill ) {
					CreatePassiveSkillWindow( parentObj , param_Pas );
				}


				//--- 装備UI部分 ---
				text = "Character_Paramater/Window_Rotation_sub/Equipment/";
				// 装備が存在しない場合
				if( m_UnitList[m_PageNow].m_FragmentParam.m_ID == "" ) {
					// An empty fragment ID means no equipment, so only the Text_No_Equipment child
					// stays visible.
					var equipObj = m_CharacterDetailsObj.transform.Find( text );

					for( int i = 0 ; i < equipObj.childCount ; i++ ) {
						var child = equipObj.GetChild( i );

						if( child.name == "Text_No_Equipment" ) {
							child.gameObject.SetActive( true );
						}
						else {
							child.gameObject.SetActive( false );
						}
					}
				}
				else {
					// With equipment the visibility is reversed: every child except
					// Text_No_Equipment is shown.
					var equipObj = m_CharacterDetailsObj.transform.Find( text );

					for( int i = 0 ; i < equipObj.childCount ; i++ ) {
						var child = equipObj.GetChild( i );

						if( child.name == "Text_No_Equipment" ) {
							child.gameObject.SetActive( false );
						}
						else {
							child.gameObject.SetActive( true );
						}
					}



					// 装備セット名.
					m_CharacterDetailsObj.transform.Find( text + "Text_equipment_name" ).GetComponent<TextMeshProUGUI>().text = m_UnitList[m_PageNow].m_FragmentParam.m_Name;
					// 装備パラメータ.
					string infoText = "";
					// Each passive of the fragment adds its text followed by a newline, so
					// passives A and B produce "A\nB\n".
					foreach( var param_Pas in m_UnitList[m_PageNow].m_FragmentParam.m_PassiveSkill ) {
						infoText += param_Pas.m_Explain;
						infoText += "\n";
					}
					m_CharacterDetailsObj.transform.Find( text + "Text_equipment_details" ).GetComponent<TextMeshProUGUI>().text = infoText;

					// 解放最大値に達していたら.
					if( m_UnitList[m_PageNow].m_FragmentParam.m_Release == m_UnitList[m_PageNow].m_FragmentParam.m_ReleaseMax ) {
                        // The breakthrough icon appears only when m_Release equals m_ReleaseMax.
                        m_CharacterDetailsObj.transform.Find( text + "Text_equipment_name/Icon_status_breakthrough" ).gameObject.SetActive( true );
					}
					else {
                        m_CharacterDetailsObj.transform.Find( text + "Text_equipment_name/Icon_status_breakthrough" ).gameObject.SetActive( false );
					}

				}
			}
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** 敵詳細 設定 */
		private void _SetEnemyDetail()
		{
			//--- 敵UI部分 ---
			string text = "Window_Enemy/obj/";
			// 名前.
			m_CharacterDetailsObj.transform.Find(text + "Icon_CharaType/Text_CharacterName").GetComponent<TextMeshProUGUI>().text = m_UnitList[m_PageNow].m_Param.GetName();
			// キャラ種別.
			string name = ( m_UnitList[m_PageNow].m_Param.m_TypeID ).ToString().ToUpper();
			// The enemy name and type label follow the same rule as allies: upper-cased, with the
			// TYPE_ prefix removed.
			m_CharacterDetailsObj.transform.Find( text + "Icon_CharaType/Text_JobName" ).GetComponent<TextMeshProUGUI>().text = name.Replace("TYPE_","");

			// アイコン
			var cParam = m_UnitList[m_PageNow].m_Param as CEnemyParam;
			// The enemy's type icon and detail scale come from quest battle enemy master data
			// keyed by the CEnemyParam's m_ParamID. enemyParam is reused below for the Spine
			// scale.
			var enemyParam = DQuestBattleEnemyParam.GetData( cParam.m_ParamID );
			string filename = CIconUtility.GetTypeIcon( enemyParam );

			Sprite icon = CResource.LoadSpriteCreate( "Class/" + filename + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );	// 生成.
			m_CharacterDetailsObj.transform.Find( text + "Icon_CharaType" ).GetComponent<Image>().sprite = icon;

			// 攻撃カテゴリー.
			string atkCategory = "";
			// Same category-to-message mapping as the ally panel. An unmatched category leaves the
			// label empty.
			if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Physical ) {
				atkCategory = DSystemMessage.GetMessage("M0008_05");		// 物理
			} else if ( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Special ) {
				atkCategory = DSystemMessage.GetMessage("M0008_06");		// 特殊
			} else if ( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Multiple ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_07" );     // 双方
			}
			else if( m_UnitList[m_PageNow].m_Param.m_AtkCategory == BattleDefine.AtkCategory.Heresy ) {
				atkCategory = DSystemMessage.GetMessage( "M0008_16" );      // 禁欲
			}
			m_CharacterDetailsObj.transform.Find( text + "window/text_type" ).GetComponent<TextMeshProUGUI>().text = atkCategory;

			// Spine 安全策.
			if( m_SpineUI != null ) {
				// Destroying the previous clone keeps only one Spine model in the enemy area when
				// paging from one enemy to another.
				Destroy( m_SpineUI );
			}
			// Spine.
			m_SpineUI = CGameObjCtr.Clone( m_UnitList[m_PageNow].m_Spine , m_CharacterDetailsObj.transform.Find( text + "window/enemy area" ) );
			// A SkeletonGraphic is added to the clone so the skeleton draws as a UI element inside
			// this canvas, using the skeleton data of the clone's own SkeletonAnimation.
			var spineGraphic = m_SpineUI.AddComponent<Spine.Unity.SkeletonGraphic>();
			var skeletonAnimation = m_SpineUI.GetComponent<Spine.Unity.SkeletonAnimation>();
			// Without skeleton data the graphic is left uninitialized and no animation is set.
			if( skeletonAnimation.skeletonDataAsset != null ) {
				spineGraphic.material = null;
				spineGraphic.skeletonDataAsset = skeletonAnimation.skeletonDataAsset;
				spineGraphic.initialFlipX = true;
				// Initializes the flipped graphic, loops idle_a on track 0, and runs one Update
				// right away.
				spineGraphic.Initialize( false );
				spineGraphic.AnimationState.SetAnimation( 0 , "idle_a" , true );
				spineGraphic.Update();
			}
			// The clone's MeshRenderer is switched off, so only the SkeletonGraphic draws the
			// model and the SkeletonAnimation mesh does not.
			m_SpineUI.GetComponent<MeshRenderer>().enabled = false;
			// The model is placed 200 units below the area's origin and scaled uniformly by the
			// enemy's detail scale; for example, 0.5 halves it.
			m_SpineUI.transform.localPosition = new Vector3( 0f , -200f , 0f );
			float scale = enemyParam.m_pAvatarScaleDetail;
			m_SpineUI.transform.localScale = new Vector3( scale , scale , scale );
			// The enemy area's own Image is hidden, so only the Spine model shows in that area.
			m_CharacterDetailsObj.transform.Find( text + "window/enemy area" ).GetComponent<Image>().enabled = false;

			// Enemy pages always refresh the status list, which is the enemy view's only
			// information panel.
			SetStatusEffect();
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** ステータス異常設定 */
		private void SetStatusEffect()
		{
			string text = "Information_Status/List_Status/Scroll View/Viewport/Content";
			// Container for the status effect windows. It also holds the No_Additional_Effect
			// placeholder.
			var parentObj = m_CharacterDetailsObj.transform.Find( text );

			// 生成したステータス異常を一旦 全削除.
			for( int i = 0 ; i < parentObj.childCount ; i++ ) {
				// The placeholder is kept and only toggled, while every generated window is
				// destroyed. Because Destroy is deferred, skipping the placeholder does not shift
				// the loop indices.
				if( parentObj.GetChild( i ).name == "No_Additional_Effect" )
					continue;
				GameObject.Destroy( parentObj.GetChild( i ).gameObject );
			}

			// A null list means the unit has no effects: the placeholder is shown and nothing is
			// built. A non-null empty array instead hides the placeholder and builds no windows.
			var statusEffects = m_UnitList[ m_PageNow ].m_StatusEffectMgr.GetUIList();
			if( statusEffects == null ) {
				parentObj.Find( "No_Additional_Effect" ).gameObject.SetActive( true );
				return;
			}
			else
			{
				parentObj.Find( "No_Additional_Effect" ).gameObject.SetActive( false );
			}

			// ステータス異常ウィンドウ 生成.
			for( int i = 0 ; i < statusEffects.Length ; i++ ) {
				var param = statusEffects[i];

				name = string.Format( "Condition_{0:D4}" , i );
				var statusEffectObj = CResource.LoadPrefab( "CharacterdetailsUI/Window_AbnormalCondition.prefab" , name , parentObj , UtDefine.EAssetBundleType.UI_Battle );

				// 名前
				string tempEffectName = param.GetName();
				// 説明
				string effectExplain = param.GetExplain();
				// For Attach effects, the name and the description are format strings whose {0} is
				// filled with the display text from the attached effect's detail data.
				if( param.m_SkillEffect.m_SkillEffectGenre == CSkillEffect.SkillEffectGenre.Attach )
				{
					DSkillEffectDetailListData data = DSkillEffectDetailList.GetData( param.m_SkillEffect.m_AttachSkillEffect.m_SkillEffectID );
					tempEffectName = string.Format( tempEffectName , data.m_sDispText );
					effectExplain = string.Format( effectExplain , data.m_sDispText );
				}
				statusEffectObj.transform.Find( "obj/text_condition_name" ).GetComponent<TextMeshProUGUI>().text = tempEffectName;
				// 状态说明
				statusEffectObj.transform.Find( "obj/data/text_skilldetails" ).GetComponent<TextMeshProUGUI>().text = effectExplain;
                // 状态Icon
                statusEffectObj.transform.Find( "obj/data/icon" ).GetComponent<Image>().sprite = param.m_IconSprite;

				// 冷却回合.
				if( param.GetTime() >= 0 ) {
					// A time of 0 or more shows the cooldown label and number. A negative time
					// hides both.
					statusEffectObj.transform.Find( "obj/count/text_sub_cooltime" ).gameObject.SetActive( true );
					statusEffectObj.transform.Find( "obj/count/text_num_cooltime" ).gameObject.SetActive( true );
					statusEffectObj.transform.Find( "obj/count/text_num_cooltime" ).GetComponent<TextMeshProUGUI>().text = param.GetTime().ToString();
				}
				else {
					statusEffectObj.transform.Find( "obj/count/text_sub_cooltime" ).gameObject.SetActive( false );
					statusEffectObj.transform.Find( "obj/count/text_num_cooltime" ).gameObject.SetActive( false );
				}

				// 剩余回合数.
				long num = param.GetRemainNum();
				// The remaining count follows the same rule: 0 or more is shown, and a negative
				// value hides the label and the number.
				if( num >= 0 ) {
					statusEffectObj.transform.Find( "obj/count/text_sub_remaining" ).gameObject.SetActive( true );
					statusEffectObj.transform.Find( "obj/count/text_num_remaining" ).gameObject.SetActive( true );
					statusEffectObj.transform.Find( "obj/count/text_num_remaining" ).GetComponent<TextMeshProUGUI>().text = num.ToString();
				}
				else {
					statusEffectObj.transform.Find( "obj/count/text_sub_remaining" ).gameObject.SetActive( false );
					statusEffectObj.transform.Find( "obj/count/text_num_remaining" ).gameObject.SetActive( false );
				}
            }
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** SP ウィンドウ生成 */
		private GameObject CreateSpecialSkillWindow( Transform i_Parent , CSpecialSkillParam i_Param )
		{
			// 生成.
			GameObject window = CResource.LoadPrefab( "CharacterdetailsUI/Window_SpecialAttack.prefab" , name , i_Parent , UtDefine.EAssetBundleType.UI_Battle );

			// 電球アイコン.
			Sprite sprite = CResource.LoadSpriteCreate( "Skill/" + i_Param.m_Icon + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );	// 生成.
			window.transform.Find( "obj/Icon_Sp_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite = sprite;

			// 名前.
			TextMeshProUGUI lvText;

			// The name is set only through the CTextMeshProExtension. Without that component, the
			// title keeps whatever text the prefab has.
			CTextMeshProExtension nameEx = window.transform.Find( "obj/Title/Text_Title" ).GetComponent<CTextMeshProExtension>();
			if (nameEx)
			{
				if (string.IsNullOrEmpty(i_Param.m_NameRuby))
				{
					nameEx.SetText(i_Param.m_Name);
				}
				else
				{
					nameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", i_Param.m_NameRuby, i_Param.m_Name));
				}
			}

			// 説明文章.
			lvText = window.transform.Find( "obj/Text_Skilldetails" ).GetComponent<TextMeshProUGUI>();
			lvText.text = i_Param.m_Explain;
			// LV.
			var lv1 = window.transform.Find( "obj/Text_Lv_White" );
			var lv2 = window.transform.Find( "obj/Text_Lv" );

			// The special skill level cap is read from the ss_lv_lim constant, with 0 passed as
			// the default for the lookup.
			int lv_Lim = (int)DConstDef.GetInteger( "ss_lv_lim" , 0 );		// レベルの限界値

			// Prefabs without Text_Lv_White always write the level to Text_Lv, whatever the cap
			// is.
			if( lv1 == null )
            {
				// 何処かの敵がlv1ツールを使っている
				// 確認したい場合は、DQuestBattleEnemyParamのSクラススキル欄にlvを入力
				lvText = lv2.GetComponent<TextMeshProUGUI>();
            }
			else
            {
				// 白文字と金文字のギミックで切り替わるので、Activeで切替できるようにする
				lv1.gameObject.SetActive( i_Param.m_Level != lv_Lim );
				// Exactly one level label is active: Text_Lv when the level equals the cap,
				// Text_Lv_White otherwise. lvText is then pointed at the active label.
				lv2.gameObject.SetActive( i_Param.m_Level == lv_Lim );
				// lvが限界の場合は金文字、それ以外は白文字に検索かけてテキスト変える
				if( i_Param.m_Level == lv_Lim )
				{
					lvText = lv2.GetComponent<TextMeshProUGUI>();
				}
				else
				{
					lvText = lv1.GetComponent<TextMeshProUGUI>();
				}
			}

			// lvが変化してもいいように

			lvText.text = string.Format( "Lv.{0}" , i_Param.m_Level );


			// Skills still at their initial parameters show their level in gray.
			if (i_Param.m_bInitialParam)
			{
				lvText.color = new Color32( 160 , 160 , 160 , 255 );
			}
			
			
			// The charge text is read from the owning unit's CAllyParam and shown as m_SpMax / 100
			// with a percent sign; for example, 10000 shows 100%.
			var param = i_Param.m_Unit.m_Param as CAllyParam;
			// チャージ時間.
			window.transform.Find( "obj/Text_Sp_Charge/number_remaining" ).GetComponent<TextMeshProUGUI>().text = string.Format( "{0}%" , ( param.m_SpMax / 100 ) );

			return window;
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** アクティブスキルウィンドウ生成 */
		private GameObject CreateActiveSkillWindow( Transform i_Parent , CActiveSkillParam i_Param )
		{
			// 生成.
			var window = CResource.LoadPrefab( "CharacterdetailsUI/Window_Active.prefab" , name , i_Parent , UtDefine.EAssetBundleType.UI_Battle );

			// 電球アイコン.
			var icon = CResource.LoadSpriteCreate( "Skill/" + i_Param.m_Icon + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );  // 生成.
			window.transform.Find( "obj/Icon_Ac_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite = icon;

			// 名前.
			TextMeshProUGUI text;
			CTextMeshProExtension nameEx = window.transform.Find( "obj/title/text" ).GetComponent<CTextMeshProExtension>();
			if (nameEx)
			{
				if (string.IsNullOrEmpty(i_Param.m_NameRuby))
				{
					nameEx.SetText(i_Param.m_Name);
				}
				else
				{
					nameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", i_Param.m_NameRuby, i_Param.m_Name));
				}
			}

			// The enhancement state comes from the first candidate only. Below 0 hides both
			// markers and sets white text; 0 shows the Unstrengthened marker with white text;
			// above 0 shows the Enhanced marker and leaves the text color as it was.
			text = window.transform.Find( "obj/title/text" ).GetComponent<TextMeshProUGUI>();
			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
			}

			// 説明文章.
			text = window.transform.Find( "obj/Icon_Enhanced/text_skilldetails" ).GetComponent<TextMeshProUGUI>();
			text.text = i_Param.m_Explain;

			// The description follows the same three-way rule using its own pair of markers.
			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
			}

			// 行動クールタイム.
			window.transform.Find( "obj/text_time/number_chargetime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_ChargeTimeMax.ToString();
			// 継続クールタイム.
			window.transform.Find( "obj/text_time/number_cooltime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_CoolTimeMax.ToString();
			// 残り回数.
			if( i_Param.m_UsedLimit > 0 ) {
				// Remaining uses are the limit minus the uses so far; for example, a limit of 3
				// with 1 used shows 2. A negative result, or a limit of 0 or less, hides both
				// fields.
				int n = i_Param.m_UsedLimit - i_Param.m_UsedCount;
				if( 0 <= n ) {
					window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/text_time/number_remaining" ).GetComponent<TextMeshProUGUI>().text = n.ToString();
				}
				else {
					window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( false );
					window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( false );
				}
			}
			else {
				window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( false );
				window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( false );
			}
			// LV.
			text = window.transform.Find( "obj/Text_Lv" ).GetComponent<TextMeshProUGUI>();
			text.text = string.Format( "Lv.{0}" , i_Param.m_Level );
			// Skills at their initial parameters get a gray level label.
			if( i_Param.m_bInitialParam ) {
				text.color = new Color32( 160 , 160 , 160 , 255 );
			}

			return window;
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** サポートスキルウィンドウ生成 */
		private GameObject CreateSupportSkillWindow( Transform i_Parent , CSupportSkillParam i_Param )
		{
			// 生成.
			var window = CResource.LoadPrefab( "CharacterdetailsUI/Window_Support.prefab" , name , i_Parent , UtDefine.EAssetBundleType.UI_Battle );

			// 電球アイコン.
			var icon = CResource.LoadSpriteCreate( "Skill/" + i_Param.m_Icon + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );  // 生成.
			window.transform.Find( "obj/Icon_Su_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite = icon;

			// 名前.
			TextMeshProUGUI text;
			CTextMeshProExtension nameEx = window.transform.Find( "obj/title/text" ).GetComponent<CTextMeshProExtension>();
			if (nameEx)
			{
				if (string.IsNullOrEmpty(i_Param.m_NameRuby))
				{
					nameEx.SetText(i_Param.m_Name);
				}
				else
				{
					nameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", i_Param.m_NameRuby, i_Param.m_Name));
				}
			}
			
			// Support windows apply the same enhancement, remaining-use and level rules as active
			// windows, on their own prefab.
			text = window.transform.Find( "obj/title/text" ).GetComponent<TextMeshProUGUI>();
			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
			}

			// 説明文章.
			text = window.transform.Find( "obj/Icon_Enhanced/text_skilldetails" ).GetComponent<TextMeshProUGUI>();
			text.text = i_Param.m_Explain;

			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
			}

			// 行動クールタイム.
			window.transform.Find( "obj/text_time/number_chargetime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_ChargeTimeMax.ToString();
			// 継続クールタイム.
			window.transform.Find( "obj/text_time/number_cooltime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_CoolTimeMax.ToString();
			// 残り回数.
			if( i_Param.m_UsedLimit > 0 ) {
				int n = i_Param.m_UsedLimit - i_Param.m_UsedCount;
				if( 0 <= n ) {
					window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/text_time/number_remaining" ).GetComponent<TextMeshProUGUI>().text = n.ToString();
				}
				else {
					window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( false );
					window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( false );
				}
			}
			else {
				window.transform.Find( "obj/text_time/text_remaining" ).gameObject.SetActive( false );
				window.transform.Find( "obj/text_time/number_remaining" ).gameObject.SetActive( false );
			}
			// LV.
			text = window.transform.Find( "obj/Text_Lv" ).GetComponent<TextMeshProUGUI>();
			text.text = string.Format( "Lv.{0}" , i_Param.m_Level );
			if( i_Param.m_bInitialParam ) {
				text.color = new Color32( 160 , 160 , 160 , 255 );
			}

			return window;
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** 応性ウィンドウ生成 */
		private GameObject CreateCombinationSkillWindow( Transform i_Parent , CCombinationSkillParam i_Param )
		{
			// 生成.
			GameObject window = CResource.LoadPrefab( "CharacterdetailsUI/Window_Combination.prefab" , name , i_Parent , UtDefine.EAssetBundleType.UI_Battle );

			// 電球アイコン.
			Sprite icon = CResource.LoadSpriteCreate( "Skill/" + i_Param.m_Icon + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );	// 生成.
			window.transform.Find( "obj/Icon_Co_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite = icon;

			// 名前.
			TextMeshProUGUI text;
			CTextMeshProExtension nameEx = window.transform.Find("obj/title/text").GetComponent<CTextMeshProExtension>();
			if (nameEx)
			{
				if (string.IsNullOrEmpty(i_Param.m_NameRuby))
				{
					nameEx.SetText(i_Param.m_Name);
				}
				else
				{
					nameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", i_Param.m_NameRuby, i_Param.m_Name));
				}
			}
			
			// 説明文章.
			text = window.transform.Find( "obj/Text_Skilldetails" ).GetComponent<TextMeshProUGUI>();
			// Combination windows have no enhancement markers, and their cooldown nodes sit under
			// Text_Time rather than text_time.
			text.text = i_Param.m_Explain;
			// 行動クールタイム.
			window.transform.Find( "obj/Text_Time/num_chargetime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_ChargeTimeMax.ToString();
			// 継続クールタイム.
			window.transform.Find( "obj/Text_Time/num_cooltime" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_CoolTimeMax.ToString();
			// 残り回数.
			if( i_Param.m_UsedLimit > 0 ) {
				int n = i_Param.m_UsedLimit - i_Param.m_UsedCount;
				if( 0 <= n ) {
					window.transform.Find( "obj/Text_Time/text_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/Text_Time/num_remaining" ).gameObject.SetActive( true );
					window.transform.Find( "obj/Text_Time/num_remaining" ).GetComponent<TextMeshProUGUI>().text = n.ToString();
				}
				else {
					window.transform.Find( "obj/Text_Time/text_remaining" ).gameObject.SetActive( false );
					window.transform.Find( "obj/Text_Time/num_remaining" ).gameObject.SetActive( false );
				}
			}
			else {
				window.transform.Find( "obj/Text_Time/text_remaining" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Text_Time/num_remaining" ).gameObject.SetActive( false );
			}
			// LV.
			text = window.transform.Find( "obj/Text_Lv" ).GetComponent<TextMeshProUGUI>();
			text.text = string.Format( "Lv.{0}" , i_Param.m_Level );
			if( i_Param.m_bInitialParam ) {
				text.color = new Color32( 160 , 160 , 160 , 255 );
			}

			// ユニットリスト.
			var unitList = i_Param.GetUnitList();
			// There are three fixed partner slots, icon_combination_01 to _03. Slots past the unit
			// list count are hidden, so a list of 2 hides slot 03, and units beyond the third are
			// not shown.
			for( int i = 0 ; i < 3 ; i++ ) {
				var unitIcon = window.transform.Find( string.Format( "obj/title/icon_combination/icon_combination_{0:D2}/combination" , ( i + 1 ) ) );
				if( i >= unitList.Count ) {
					unitIcon.gameObject.SetActive( false );
				}
				else {
					// Reactivates a slot that may have been hidden in the prefab before its sprite
					// is set.
					if( !unitIcon.gameObject.activeSelf ) {
						unitIcon.gameObject.SetActive( true );
					}
					// Each partner's icon is its combination illustration, loaded from the
					// character icon bundle.
					var sprite = CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Combination , unitList[i].m_Unit.m_Character , 0 ) ,
							UtDefine.EAssetBundleType.UI_Charcter_Icon , 0.5f , 0.5f , 1f );
					unitIcon.GetComponent<Image>().sprite = sprite;
				}
			}

			return window;
		}
		//-------------------------------------------------------------
		//-------------------------------------------------------------
		/** 受動ウィンドウ生成 */
		private GameObject CreatePassiveSkillWindow( Transform i_Parent , CPassiveSkillParam i_Param )
		{
			// 生成.
			var window = CResource.LoadPrefab( "CharacterdetailsUI/Window_Passive.prefab" , name , i_Parent , UtDefine.EAssetBundleType.UI_Battle );

			// 電球アイコン.
			var icon = CResource.LoadSpriteCreate( "Skill/" + i_Param.m_Icon + ".png" ,
					UtDefine.EAssetBundleType.UI_Data_Common_Icon , 0.5f , 0.5f , 1f );	// 生成.
			window.transform.Find( "obj/Icon_Pa_144x144/Base/Image_Icon" ).GetComponent<Image>().sprite = icon;

			// 名前.
			CTextMeshProExtension nameEx = window.transform.Find("obj/title/text").GetComponent<CTextMeshProExtension>();
			if (nameEx)
			{
				if (string.IsNullOrEmpty(i_Param.m_NameRuby))
				{
					nameEx.SetText(i_Param.m_Name);
				}
				else
				{
					nameEx.SetText(string.Format("<ruby={0}>{1}</ruby>", i_Param.m_NameRuby, i_Param.m_Name));
				}
			}

			var text = window.transform.Find( "obj/title/text" ).GetComponent<TextMeshProUGUI>();
			// Passive windows use the same enhancement rule as active windows, but they show no
			// cooldowns, remaining uses or level.
			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/title/Enhancedicon/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/title/Enhancedicon/Unstrengthened" ).gameObject.SetActive( false );
			}

			// 説明文章.
			window.transform.Find( "obj/Icon_Enhanced/text_skilldetails" ).GetComponent<TextMeshProUGUI>().text = i_Param.m_Explain;
			// The description text is fetched again after being set, so that the enhancement
			// branch below can recolor it.
			text = window.transform.Find( "obj/Icon_Enhanced/text_skilldetails" ).GetComponent<TextMeshProUGUI>();
			if( i_Param.m_Candidate[0].m_Enhanced < 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else if( i_Param.m_Candidate[0].m_Enhanced == 0 ) {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( false );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( true );
				text.color = new Color( 1f , 1f , 1f , 1f );
			}
			else {
				window.transform.Find( "obj/Icon_Enhanced/Enhanced" ).gameObject.SetActive( true );
				window.transform.Find( "obj/Icon_Enhanced/Unstrengthened" ).gameObject.SetActive( false );
			}

			return window;
		}
		//-------------------------------------------------------------
		/** 攻撃カテゴリのオブジェクトを返す */
		public GameObject GetCharacterAtkCategory()
		{
			// Returns the attack category label of the ally panel, using the same path that
			// _SetCharacterDetail writes to.
			return m_CharacterDetailsObj.transform.Find( "Character_Paramater/Window_Character/obj/window_character/text_type" ).gameObject;
		}

		/// <summary>
		/// Returns the attack category label of the enemy panel, using the same path that
		/// _SetEnemyDetail writes to.
		/// </summary>
		public GameObject GetEnemyAtkCategory()
		{
			return m_CharacterDetailsObj.transform.Find( "Window_Enemy/obj/window/text_type" ).gameObject;
		}


		/// <summary>
		/// Re-enables the back button disabled in Start, but only once the tutorial allows free
		/// selection.
		/// </summary>
		public void EnableBackButton()
		{
			// The button is looked up before the tutorial check. Outside free selection the method
			// returns early and the button stays disabled.
			CButton btn =  m_BtnCtr.GetButton("Back");

			if( !CBattleTutorial.m_Instance.m_bFreeSelect)
			{
				return;
			}

			// Hooks the Android back key and enables the button, matching what Start does when
			// free selection is already allowed.
			btn.SetAndroidBackKey(() => { Back(); });
			btn.Enable(true);
		}
	}
}
