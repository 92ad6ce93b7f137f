/*
 * Fills the character detail panel of an enhancement screen for the character currently selected
 * in CCharacterEnhancement, showing current values beside the values predicted after enhancement.
 * Init caches the panel's child transforms in m_dicUI by fixed hierarchy paths and must run before
 * any other method, since every setter reads that dictionary. ChangeMode shows or hides sections
 * for the list mode and then redraws every section. Each setter skips its section when that
 * section is inactive, so the mode must be set before the setters are called with real values.
 * Current data comes from CEnhancementCharacters.GetParam with the selection index, predicted data
 * from GetAfterParam, and skill previews from m_SkillParam.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;

namespace Galvarex.Home {
	public class CEnhancementCharacterInfo : MonoBehaviour
	{
		/// <summary>
		/// Static handle assigned in Start, so it stays null until this component's first Start has
		/// run; with several instances the last one to start is kept.
		/// </summary>
		public		static		CEnhancementCharacterInfo			m_Instance = null;

		/// <summary>
		/// Keys for the cached section transforms; each one maps to a single Find path in Init.
		/// </summary>
		private		enum		UI
		{
			Basic_Info,
			Exp,
			Paramater,
			Content_Paramater,
			Select_Skill_Info
		}

		/// <summary>
		/// Filled only in Init; the indexer is used for reads, so reading a key before Init throws
		/// KeyNotFoundException.
		/// </summary>
		private		Dictionary< UI, Transform >		m_dicUI = new Dictionary< UI, Transform >();

		/// <summary>
		/// Decides which sections ChangeMode shows and, in SetParamaterUI, which level cap and
		/// which placeholder children are displayed.
		/// </summary>
		private		CCharacterEnhancement.LIST_MODE		m_Mode = CCharacterEnhancement.LIST_MODE.CHARA;
		private		int									m_SelectIndex = 0;

		/// <summary>
		/// Only m_strID is written here, in SetBasicInfoUI, from the current character.
		/// </summary>
		public		CEnhancementResult.CharaParam		m_CharaParam = new CEnhancementResult.CharaParam();
		/// <summary>
		/// Source of the skill preview; while it is null SetSelectSkillInfoUI hides the skill
		/// detail panel.
		/// </summary>
		public		CEnhancementResult.SkillParam		m_SkillParam = null;

		/// <summary>
		/// Copied from CCharacterEnhancement.PARAMETER_MAX in Init and used as the right-hand
		/// number of each bonus text.
		/// </summary>
		private		int		PARAMETER_MAX = 0;

		public void Init( CCharacterEnhancement.LIST_MODE mode, int index )
		{
			// Set before ChangeMode runs, because the parameter rows drawn from ChangeMode format
			// this value.
			PARAMETER_MAX = CCharacterEnhancement.PARAMETER_MAX;

			// ----

			Transform ui = transform.Find( "Content_Chara_Information" );

			// Paths follow the prefab hierarchy; if a child is renamed, Find returns null and the
			// later SetActive calls throw NullReferenceException.
			m_dicUI[UI.Basic_Info]				= ui.Find( "Basic_Info/Base/Object" );
			m_dicUI[UI.Exp]						= ui.Find( "Exp" );
			m_dicUI[UI.Paramater]				= ui.Find( "Paramater" );
			m_dicUI[UI.Content_Paramater]		= ui.Find( "Paramater/Content_Paramater" );
			m_dicUI[UI.Select_Skill_Info]		= ui.Find( "Select_Skill_Info" );

			// ----

			ChangeMode( mode );
		}

		/// <summary>
		/// Stores the mode, sets section visibility, then redraws all sections with zero gains, so
		/// right after a mode switch the panel shows current values with no predicted increase
		/// until callers pass real values.
		/// </summary>
		public void ChangeMode( CCharacterEnhancement.LIST_MODE mode, int index = -1 )
		{
			m_Mode = mode;

			switch( mode )
			{
				case CCharacterEnhancement.LIST_MODE.CHARA:
				{
					m_dicUI[UI.Exp].gameObject.SetActive( true );
					m_dicUI[UI.Paramater].gameObject.SetActive( true );
					// The Rebuild sub-panel is hidden for CHARA and shown for REBUILD and
					// EX_REBUILD; SKILL leaves it as it was but hides the whole parameter block.
					m_dicUI[UI.Content_Paramater].Find("Rebuild").gameObject.SetActive( false );
					m_dicUI[UI.Select_Skill_Info].gameObject.SetActive( false );
					break;
				}
				case CCharacterEnhancement.LIST_MODE.SKILL:
				{
					m_dicUI[UI.Exp].gameObject.SetActive( false );
					m_dicUI[UI.Paramater].gameObject.SetActive( false );
					m_dicUI[UI.Select_Skill_Info].gameObject.SetActive( true );
					break;
				}
				case CCharacterEnhancement.LIST_MODE.REBUILD:
				case CCharacterEnhancement.LIST_MODE.EX_REBUILD:
				{
					m_dicUI[UI.Exp].gameObject.SetActive( false );
					m_dicUI[UI.Paramater].gameObject.SetActive( true );
					m_dicUI[UI.Content_Paramater].Find("Rebuild").gameObject.SetActive( true );
					m_dicUI[UI.Select_Skill_Info].gameObject.SetActive( false );
					break;
				}
			}

			// ----

			SetBasicInfoUI();
			// Redraw happens after visibility changes because each setter checks its own section's
			// activeSelf and skips hidden ones.
			SetExpUI( 0 );
			int[] param_temp = new int[5]{0,0,0,0,0};
			SetParamaterUI( param_temp );
			SetSelectSkillInfoUI();
		}

		// Start is called before the first frame update
		void Start()
		{
			m_Instance = this;
		}

		// Update is called once per frame
		void Update()
		{

		}

	// ----

		private void SetBasicInfoUI()
		{
			Transform ui = m_dicUI[UI.Basic_Info];

			// Character data comes from the selection held by CCharacterEnhancement.m_Instance,
			// which must already exist when this runs.
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			int rebuild_level = param.m_RebuildLevel;
			int level = param.m_Level;

			// キャラ情報

			m_CharaParam.m_strID = param.m_strID;

			// アイコン

			int[] enable = new int[10];
			int[] index = new int[10];
			CGameWork.FillSettingIndex(param.m_CParam, ref enable, ref index);

			// The thumbnail setting is used as an index into the table filled above, and the entry
			// found is the illustration number.
			int no = index[param.m_CParam.m_CharacterThumbnail];

			var spr = CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Details, param.m_strID, no ), UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1f );
	        // If the chosen illustration cannot be loaded, one retry uses the previous table
	        // entry, e.g. thumbnail 3 falls back to index[2]; with thumbnail 0 there is no retry
	        // and the icon gets a null sprite.
	        if( spr == null )
	        {
				if( 0 < param.m_CParam.m_CharacterThumbnail )
				{
					no = index[param.m_CParam.m_CharacterThumbnail - 1];
					spr = CResource.LoadSpriteCreate( CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Details, param.m_strID, no ), UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1f );
				}
	        }

			ui.Find("Icon_Chara").gameObject.GetComponent<Image>().sprite = spr;

			// 属性

			string type = "";
			// Heroines keep their attack category in separate data from other characters.
			string atk_cat = param.m_bHeroine ? param.m_HeroineData.m_sAtkCat : param.m_Data.m_sAtkCat;
			// The first matching prefix wins, so the order of these checks matters; with no match
			// the type text is left empty.
			if( atk_cat.StartsWith( DCharacterDefine.DMG_CATEGORY_HERESY   ) ){ type = DSystemMessage.GetMessage( "M0008_16" ); }
			else if( atk_cat.StartsWith( DCharacterDefine.DMG_CATEGORY_MULTIPLE ) ){ type = DSystemMessage.GetMessage( "M0008_07" ); }
			else if( atk_cat.StartsWith( DCharacterDefine.DMG_CATEGORY_PHYSICAL ) ){ type = DSystemMessage.GetMessage( "M0008_05" ); }
			else if( atk_cat.StartsWith( DCharacterDefine.DMG_CATEGORY_SPECIAL  ) ){ type = DSystemMessage.GetMessage( "M0008_06" ); }
			ui.Find("Atk_Category/base_class/Text_Type").gameObject.GetComponent<TextMeshProUGUI>().text = type;

			// レベル

			string file = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", rebuild_level);
			// The rebuild level picks the icon file, e.g. level 2 loads
			// Limit/com_ui_icon_rare_limit_2.png.
			GameObject go = ui.Find("Rebuild/Icon_Limit").gameObject;
			go.SetActive( true );
			go.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( file, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
			ui.Find("Text_Lv/Num_Lv").gameObject.GetComponent<TextMeshProUGUI>().text = level.ToString();

			// タイプ

			string imgfilename = "Class/" + CIconUtility.GetTypeIcon(param.m_CParam) + ".png";
			ui.Find("Type").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( imgfilename, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );

			// The type spelling is shown in upper case.
			string chara_type = DCharacterType.GetData(param.m_CParam.m_strTypeID).m_sTypeSpell.ToUpper();
			ui.Find("Type/Text_Name_Type").gameObject.GetComponent<TextMeshProUGUI>().text = chara_type;

			//　☆

			string star = "Rarity/com_ui_icon_rare_star" + CIconUtility.GetRarityStar( param.m_CParam.m_strRarityID, (0 < param.m_CParam.m_ExLv) ) + ".png";

			GameObject new_go = ui.Find("Type/Text_Name_Type/Icon_Rarity").gameObject;
			// The ContentSizeFitter is disabled so it does not drive the size and override the
			// fixed 200 by 48 sizeDelta set below.
			new_go.GetComponent<ContentSizeFitter>().enabled = false;
			Sprite spr2 = CResource.LoadSpriteCreate( star, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );
			// The star icon is hidden when its sprite fails to load, and activeSelf then gates the
			// sprite and size assignment.
			new_go.SetActive( spr2 != null );
			if( new_go.activeSelf )
			{
				new_go.GetComponent<Image>().sprite = spr2;
				new_go.GetComponent<RectTransform>().sizeDelta = new Vector2( 200, 48 );
			}

			string chara_name = "";
			if( param.m_bHeroine )
			{
				chara_name = param.m_HeroineSettingData.m_sName;
			}
			else
			{
				// Non-heroine names are looked up per rebuild level, so m_sCharaSetID needs an
				// entry for every rebuild level a character can reach.
				chara_name = DCharacterSetting.GetData( param.m_Data.m_sCharaSetID[rebuild_level] ).m_sName;
			}

			ui.Find("Type/Text_Name_Chara").gameObject.GetComponent<TextMeshProUGUI>().text = chara_name;
		}

		/// <summary>
		/// Draws the level gauge and the "next" and "get" numbers. add_exp is the predicted gain;
		/// zero means no preview, so the current data is reused as the after data.
		/// </summary>
		public void SetExpUI( long add_exp )
		{
			if( !m_dicUI[UI.Exp].gameObject.activeSelf )
			{
				return;
			}

			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			// With add_exp 0 both parameters are the same object, so the same-level branch is
			// taken and both bars show the same fill.
			CEnhancementCharacters.CParameter param_after = add_exp == 0 ? param : CEnhancementCharacters.GetAfterParam();

			long now_exp = param.GetNowLevelExp();
			long next_exp = param.GetNextLevelExp();

			float exp;
			float need_exp;

			// At the level cap next_exp is zeroed, so the "next" text shows 0 and the top overlay
			// bar is drawn full.
			if( param.IsLevelLimit() )
			{
				next_exp = 0;
				m_dicUI[UI.Exp].Find("Gauge_Lv_Exp/Img_Exp_Bar_Strengthen_02").gameObject.GetComponent<Image>().fillAmount = 1f;
			}
			else if( param.m_Level == param_after.m_Level )
			{
				// Worked example: now_exp 1000, next_exp 1500, m_Exp 1200 and after exp 1400 give
				// a base fill of 200/500 = 0.4 and an overlay fill of 400/500 = 0.8. A zero
				// need_exp yields fill 0 instead of dividing by zero.
				exp = param.m_Exp - now_exp;
				need_exp = next_exp - now_exp;

				Transform trsNumState = m_dicUI[UI.Exp].Find( "Gauge_Lv_Exp" );

				trsNumState.Find( "Img_Exp_Bar_Base" ).gameObject.GetComponent<Image>().fillAmount = need_exp == 0 ? 0 : exp / need_exp;

				exp = param_after.m_Exp - now_exp;

				trsNumState.Find( "Img_Exp_Bar_Strengthen_01" ).gameObject.GetComponent<Image>().fillAmount = need_exp == 0 ? 0 : exp / need_exp;
				trsNumState.Find( "Img_Exp_Bar_Strengthen_02" ).gameObject.GetComponent<Image>().fillAmount = 0;
			}
			else
			{
				// When the gain crosses into another level, the second overlay is drawn full
				// instead of a partial bar; the base and first overlay bars keep their earlier
				// fill.
				m_dicUI[UI.Exp].Find( "Gauge_Lv_Exp/Img_Exp_Bar_Strengthen_02" ).gameObject.GetComponent<Image>().fillAmount = 1f;
			}

			// Exp still needed for the next level, e.g. 1500 - 1200 = 300; this is 0 when next_exp
			// is 0.
			long next_level_value = 0 < next_exp ? next_exp - param.m_Exp : 0;
			m_dicUI[UI.Exp].Find("Exp/Next/Base/Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( next_level_value );

			string str = CString.ChangeCommaNumberL( add_exp );

			// A non-zero gain is wrapped in a TextMeshPro color tag as a highlight; zero is shown
			// plain.
			m_dicUI[UI.Exp].Find("Exp/Get/Base/Num_Base_Status").gameObject.GetComponent<TextMeshProUGUI>().text =  add_exp == 0 ? str : "<color=#FDE247>" + str + "</color>";
		}

		/// <summary>
		/// Draws the rebuild icons, the level row and five stat rows, comparing current values with
		/// GetAfterParam. activeSelf is the object's own flag, so this check does not see the
		/// parent Paramater being hidden in SKILL mode.
		/// </summary>
		public void SetParamaterUI( int[] add_param )
		{
			Transform ui = m_dicUI[UI.Content_Paramater];
			if( ui.gameObject.activeSelf == false )
			{
				return;
			}

			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(CCharacterEnhancement.m_Instance.GetSelectIndex());
			CEnhancementCharacters.CParameter param_after = CEnhancementCharacters.GetAfterParam();

			int rebuild_level = param.m_RebuildLevel;
			bool is_max = false;
			bool is_limit_noset = false;
			bool param_noset = false;

			// In REBUILD, is_limit_noset is true when coins are short, the level is below its
			// limit, or the rebuild level is 4, and param_noset hides every stat's After column.
			// CHARA leaves all three flags false.
			if( m_Mode == CCharacterEnhancement.LIST_MODE.REBUILD )
			{
				is_max = rebuild_level == 4;
				is_limit_noset = CGameWork.m_PlayerData.m_Coins < CCharacterEnhancement.m_Instance.m_UseCoin || param.m_Level < param.m_LevelLimit || rebuild_level == 4;
				param_noset = true;
			}
			else if( m_Mode == CCharacterEnhancement.LIST_MODE.EX_REBUILD )
			{
				// EX_REBUILD always treats the rebuild as maxed, which hides the after icon; the
				// level "after" text is hidden when the rebuild level is below 4 or the level is
				// already at max.
				is_max = true;
				is_limit_noset = rebuild_level < 4 || param.IsLevelMax();
				param_noset = true;
			}

			// 限界突破

			GameObject go = ui.Find( "Rebuild" ).gameObject;
			// This block is active only in REBUILD and EX_REBUILD, as set by ChangeMode.
			if( go.activeSelf )
			{
				Transform trsRebuild = go.transform.Find( "Base/Content_Status" );

				// Every child is turned on first and one named child is turned off at the end, so
				// repeated redraws always start from the same state.
				foreach( Transform child in trsRebuild ){ child.gameObject.SetActive( true ); }

				go = trsRebuild.Find( "Limit_Before/Icon_Limit_Before" ).gameObject;
				go.SetActive( true );
				string file = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", rebuild_level);
				go.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( file, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );

				// The after icon is one level higher but capped at 4: level 2 shows 3, and level 4
				// stays 4.
				int rebuild_level2 = rebuild_level + 1;
				if( 4 < rebuild_level2 ) { rebuild_level2 = 4; }

				file = string.Format("Limit/com_ui_icon_rare_limit_{0}.png", rebuild_level2);
				trsRebuild.Find( "Limit_After/Icon_Limit_After" ).gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( file, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );

				// When maxed, the Limit_After child is hidden; otherwise the Noset placeholder is
				// hidden, leaving both icons visible.
				string noset_name = is_max ? "Limit_After" : "Noset";

				foreach( Transform child in trsRebuild ){ if( child.name == noset_name ){ child.gameObject.SetActive( false ); } }
			}

			// レベル

			int level				= param.m_Level;
			int level_after			= param_after.m_Level;
			int level_limit			= param.GetLevelLimit();		// 突破前
			int level_limit_next	= 0;							// 突破後
			if( m_Mode == CCharacterEnhancement.LIST_MODE.REBUILD )
			{
				// The cap after the action: REBUILD uses the next limit unless the rebuild level
				// is already 4, EX_REBUILD uses GetNextLevelLimitEx, and other modes keep the
				// current cap.
				level_limit_next = param.m_RebuildLevel < 4 ? param.GetNextLevelLimit() : param.GetLevelLimit();
			}
			else if( m_Mode == CCharacterEnhancement.LIST_MODE.EX_REBUILD )
			{
				level_limit_next = param.GetNextLevelLimitEx();
			}
			else
			{
				level_limit_next = param.GetLevelLimit();
			}

			Transform trsLevel = ui.Find( "Lv/Base/Content_Status" );

			foreach( Transform child in trsLevel ) { child.gameObject.SetActive( true ); }

			trsLevel.Find( "Num_Total_Before" ).gameObject.GetComponent<TextMeshProUGUI>().text = string.Format( "{0}/{1}", level, level_limit );

			// Only increases are highlighted, e.g. a level going from 30 to 35 shows a colored 35,
			// while an unchanged cap is shown plain.
			string level_str		= level       < level_after       ? string.Format( "<color=#FDE247>{0}</color>", level_after       ) : string.Format( "{0}", level_after       );
			string level_limit_str	= level_limit < level_limit_next  ? string.Format( "<color=#FDE247>{0}</color>", level_limit_next  ) : string.Format( "{0}", level_limit_next  );

			trsLevel.Find( "Num_Total_After" ).gameObject.GetComponent<TextMeshProUGUI>().text = level_str + "/" + level_limit_str;

			// Exactly one of the after text and the NoSet placeholder is hidden.
			string after_name = is_limit_noset ? "Num_Total_After" : "NoSet";

			foreach( Transform child in trsLevel ){ if( child.name == after_name ){ child.gameObject.SetActive( false ); } }

			// HP

			Transform trsContent = ui.Find( "HP/Base/Content_Status" );
			// Each total adds the base, Enh and Int parts for both current and predicted data; the
			// Enh part is also passed on its own as the bonus.
			int base_param		= param.m_Hp    + param.m_HpEnh    + param.m_HpInt;
			int after_param		= param_after.m_Hp    + param_after.m_HpEnh    + param_after.m_HpInt;
			SetParameterUI_sub( trsContent, base_param, param.m_HpEnh, after_param, param_after.m_HpEnh, param_noset );

			// 物理攻撃

			trsContent = ui.Find( "Physical_Atk/Base/Content_Status" );
			base_param  = param.m_PhyAtk   + param.m_PhyAtkEnh   + param.m_PhyAtkInt;
			after_param = param_after.m_PhyAtk   + param_after.m_PhyAtkEnh   + param_after.m_PhyAtkInt;
			SetParameterUI_sub( trsContent, base_param, param.m_PhyAtkEnh, after_param, param_after.m_PhyAtkEnh, param_noset );

			// 物理防御

			trsContent = ui.Find( "Physical_Def/Base/Content_Status" );
			base_param  = param.m_PhyDef   + param.m_PhyDefEnh   + param.m_PhyDefInt;
			after_param = param_after.m_PhyDef   + param_after.m_PhyDefEnh   + param_after.m_PhyDefInt;
			SetParameterUI_sub( trsContent, base_param, param.m_PhyDefEnh, after_param, param_after.m_PhyDefEnh, param_noset );

			// 特殊攻撃

			trsContent = ui.Find( "Special_Atk/Base/Content_Status" );
			base_param  = param.m_SpeAtk   + param.m_SpeAtkEnh   + param.m_SpeAtkInt;
			after_param = param_after.m_SpeAtk   + param_after.m_SpeAtkEnh   + param_after.m_SpeAtkInt;
			SetParameterUI_sub( trsContent, base_param, param.m_SpeAtkEnh, after_param, param_after.m_SpeAtkEnh, param_noset );

			// 特殊防御

			trsContent = ui.Find( "Special_Def/Base/Content_Status" );
			base_param  = param.m_SpeDef   + param.m_SpeDefEnh   + param.m_SpeDefInt;
			after_param = param_after.m_SpeDef   + param_after.m_SpeDefEnh   + param_after.m_SpeDefInt;
			SetParameterUI_sub( trsContent, base_param, param.m_SpeDefEnh, after_param, param_after.m_SpeDefEnh, param_noset );
		}

		/// <summary>
		/// Fills one stat row: totals and bonus for Before and After. Num_Plus_Status is hidden on
		/// every call, and the other children are re-enabled before one of them is hidden at the
		/// end.
		/// </summary>
		private void SetParameterUI_sub( Transform t, int before_param, int before_enh, int after_param, int after_enh, bool b_param_noset )
		{
			foreach( Transform child in t ){ child.gameObject.SetActive( child.name != "Num_Plus_Status" ); }

			string plus_str		= CString.ChangeCommaNumber( PARAMETER_MAX );

			string base_str		= CString.ChangeCommaNumber( before_param );
			t.Find("Before/Num_Total_Before").gameObject.GetComponent<TextMeshProUGUI>().text = base_str;

			base_str			= CString.ChangeCommaNumber( before_enh );
			// The bonus is shown as "(enh/max)", so an Enh of 120 with a maximum of 300 reads
			// "(120/300)".
			t.Find("Before/Num_Bonus_Before").gameObject.GetComponent<TextMeshProUGUI>().text = "(" + base_str + "/" + plus_str + ")";

			string after_str	= CString.ChangeCommaNumber( after_param );
			t.Find("After/Num_Total_After").gameObject.GetComponent<TextMeshProUGUI>().text = before_param < after_param ? "<color=#FDE247>" + after_str + "</color>" : after_str;

			after_str			= CString.ChangeCommaNumber( after_enh );
			TextMeshProUGUI tmp = t.Find("After/Num_Bonus_After").gameObject.GetComponent<TextMeshProUGUI>();
			// The base color is reset to white; the highlight comes only from the rich text tags
			// below.
			tmp.color = Color.white;
			// Only the after bonus number is highlighted when it grows, and the "/max)" part is
			// explicitly tagged white.
			tmp.text			= before_enh < after_enh ? "(<color=#FDE247>" + after_str + "</color><color=#ffffff>/" + plus_str + ")</color>" : "(" + after_str + "/" + plus_str + ")";

			// When b_param_noset is true the whole After column is hidden; otherwise only the
			// NoSet placeholder is.
			string noset_name = b_param_noset ? "After" : "NoSet";

			foreach( Transform child in t ){ if( child.name == noset_name ){ child.gameObject.SetActive( false ); } }
		}

		/// <summary>
		/// Draws the before and after preview of the skill in m_SkillParam. If the before ID has no
		/// setting data, the method returns without changing the panel's visibility.
		/// </summary>
		public void SetSelectSkillInfoUI()
		{
			if( !m_dicUI[UI.Select_Skill_Info].gameObject.activeSelf || m_SkillParam == null )
			{
				m_dicUI[UI.Select_Skill_Info].Find("Base").gameObject.SetActive( false );

				return;
			}

			Transform ui = m_dicUI[UI.Select_Skill_Info].Find("Base");

			DSkillSettingData data_before = DSkillSetting.GetData( m_SkillParam.m_strBeforeID );

			if(data_before == null)
			{
				return;
			}

			ui.gameObject.SetActive( true );

			// スキル名

			ui.Find( "Skill_Name/Text_Skill_Name" ).gameObject.GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>" + data_before.m_sName + "</color>";

			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
			// Finds the character's skill row matching the before skill in order to set the awaken
			// icons; if no row matches, those icons keep their previous state.
			foreach( CEnhancementCharacters.CSkill row in param.m_lstSkill )
			{
				string skill_id = "";
				// IDs starting with "rot" are built as the ID plus a two-digit level, e.g. level 3
				// adds "_lv03". Other IDs are looked up by level in their group (m_Level must be
				// at least 1), and the random ID is preferred when it is non-empty.
				if( row.m_strID.StartsWith( "rot" ) )
				{
					skill_id = string.Format( "{0}_lv{1:00}", row.m_strID, row.m_Level );
				}
				else
				{
					DSkillActiveLevelGroupData data = DSkillActiveLevelGroup.GetData( row.m_strID );
					string id1 = data.m_Lv[row.m_Level - 1].m_sRandomID;
					string id2 = data.m_Lv[row.m_Level - 1].m_sID;
					skill_id = id1 == "" ? id2 : id1;
				}
				
				if( skill_id == data_before.m_sID )
				{
					// Without an overwrite both awaken icons are hidden; with one, Before shows
					// while m_OverWrite is 0 and After shows otherwise.
					if( row.m_bOverWrite == false )
					{
						ui.Find("Skill_Name/Icon_Awaken_Skill_Before").gameObject.SetActive( false );
						ui.Find("Skill_Name/Icon_Awaken_Skill_After").gameObject.SetActive( false );
					}
					else
					{
						ui.Find("Skill_Name/Icon_Awaken_Skill_Before").gameObject.SetActive( row.m_OverWrite == 0 );
						ui.Find("Skill_Name/Icon_Awaken_Skill_After").gameObject.SetActive( row.m_OverWrite != 0 );
					}
					break;
				}
			}

			// スキルタイプ
			{
				string skill_type = "";

				// The genre prefix selects the label; an unmatched genre leaves the text empty.
				if( data_before.m_sGenre.StartsWith( "rs" ) )
				{
					skill_type = "ROTATION SKILL";
				}
				else if( data_before.m_sGenre.StartsWith( "sus" ) )
				{
					skill_type = "SUPPORT SKILL";
				}
				else if( data_before.m_sGenre.StartsWith( "as" ) )
				{
					skill_type = "ACTIVE SKILL";
				}

				ui.Find("Text_Skill_Type").gameObject.GetComponent<TextMeshProUGUI>().text = skill_type;

				// The level is read from the last two characters of each ID, e.g. an ID ending in
				// "05" gives 5; an ID shorter than two characters makes Substring throw, and a
				// non-numeric ending makes int.Parse throw.
				string after = m_SkillParam.m_strBeforeID.Substring( m_SkillParam.m_strBeforeID.Length - 2 );

				SetSkillDetailUI( ui.Find("Content_Strengthen_Skill_Prediction_Before"), data_before, int.Parse( after ) );

				// data_after may be null, and SetSkillDetailUI then shows the Lv_Max panel instead
				// of details.
				DSkillSettingData data_after = DSkillSetting.GetData( m_SkillParam.m_strAfterID );

				after = m_SkillParam.m_strAfterID.Substring( m_SkillParam.m_strAfterID.Length - 2 );

				SetSkillDetailUI( ui.Find("Content_Strengthen_Skill_Prediction_After"), data_after, int.Parse( after ), data_before );
			}
		}

		/// <summary>
		/// A null before_data means the before column is drawn with plain values and Num_Lv.
		/// Otherwise cool and charge times are highlighted when lower than before, and the level
		/// goes in Num_Lv_Max with a highlight.
		/// </summary>
		private void SetSkillDetailUI( Transform t, DSkillSettingData data, int level, DSkillSettingData before_data = null )
		{
			if( data == null )
			{
				t.Find("Lv_Max").gameObject.SetActive( true );
				t.Find("Until_Lv9").gameObject.SetActive( false );

				return;
			}

			bool is_before_data = before_data == null;

			t.Find("Lv_Max").gameObject.SetActive( false );
			// t now points at the detail sub-panel, and later Find calls are relative to it; it is
			// moved again to Object_top below.
			t = t.Find("Until_Lv9");
			t.gameObject.SetActive( true );

			// 効果

			t.Find( "Scroll View_Info_Skill/Viewport/Content/Text_Skill_Information" ).gameObject.GetComponent<TextMeshProUGUI>().text = data.m_sInfo;

			// --
			t = t.Find( "Object_top" );

			// クールタイム

			t.Find( "Time/CoolTime/Title" ).gameObject.GetComponent<TextMeshProUGUI>().text = "クールタイム";

			string cool_time = "";
			// A lower value counts as an improvement, e.g. a cool time going from 20 to 18
			// highlights 18.
			if( is_before_data ) { cool_time = string.Format( "{0}", data.m_iCoolTime ); }
			else                 { cool_time = data.m_iCoolTime < before_data.m_iCoolTime ? string.Format( "<color=#FDE247>{0}</color>", data.m_iCoolTime ) : string.Format( "{0}", data.m_iCoolTime ); }
			t.Find( "Time/CoolTime/Title/Num_Titme" ).gameObject.GetComponent<TextMeshProUGUI>().text = cool_time;

			// チャージタイム

			string charge_time = "";
			if( is_before_data ) { charge_time = string.Format( "{0}", data.m_iChargeTime ); }
			else                 { charge_time = data.m_iChargeTime < before_data.m_iChargeTime ? string.Format( "<color=#FDE247>{0}</color>", data.m_iChargeTime ) : string.Format( "{0}", data.m_iChargeTime ); }
			t.Find( "Time/CharageTime/Title/Num_Titme" ).gameObject.GetComponent<TextMeshProUGUI>().text = charge_time;

			string skill_icon = "";

			if( data.m_sGenre.StartsWith( "rs" ) )
			{
				skill_icon = "com_icon_ps_skill_base";
			}
			else if( data.m_sGenre.StartsWith( "sus" ) )
			{
				skill_icon = "com_icon_ps_skill_base_su";
			}
			else if( data.m_sGenre.StartsWith( "as" ) )
			{
				skill_icon = "com_icon_ps_skill_base_ac";
			}

			// The frame sprite comes from the CommonUI atlas by genre; an unmatched genre passes
			// an empty part name.
			t.Find( "Icon_Ro_144x144/Base" ).gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts( "CommonUI", skill_icon );

			Sprite sprIcon;
			sprIcon = CResource.LoadSpriteCreate( "Skill/" + data.m_sIcon + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );
			// If the skill icon fails to load, the previous sprite stays in place.
			if( sprIcon != null )
			{
				t.Find( "Icon_Ro_144x144/Base/Image_Icon" ).gameObject.GetComponent<Image>().sprite = sprIcon;
			}

			if( is_before_data )
			{
				GameObject go = t.Find("Text_Lv/Num_Lv").gameObject;
				go.SetActive( true );
				go.GetComponent<TextMeshProUGUI>().text = level.ToString();

				t.Find("Text_Lv/Num_Lv_Max").gameObject.SetActive( false );
			}
			else
			{
				t.Find("Text_Lv/Num_Lv").gameObject.SetActive( false );

				GameObject go = t.Find("Text_Lv/Num_Lv_Max").gameObject;
				go.SetActive( true );
				go.GetComponent<TextMeshProUGUI>().text = string.Format( "<color=#FDE247>{0}</color>", level );
			}
		}
	}
}
