/*
 * Runs a filter dialog where the user switches criteria on and off: rarity, character type,
 * enhancement parameter, attack category, fragment release step and fragment type, plus a set of
 * opus category keys picked in a second dialog. Init must run once first: it hides sections by
 * TYPE and registers the filter buttons, storing a flag bit in each one's int parameter. Open
 * copies the caller's values into the m_ fields and sets each button's switch from them, and each
 * push handler rebuilds its flag field from its group's switches. OK passes the values to the
 * callback, restyles the opening button and plays the out animation; Update then deactivates the
 * dialog once the animation stops. The static IsMatch helpers test one item against one criterion,
 * and most of them treat NONE or an empty set as matching everything.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Game;
using Obdanor;
using Obdanor.Feature;
using TMPro;
using UnityEngine.UI;
using Galvarex.MD;
using System;
using Galvarex;
using SelbeDex;

namespace Galvarex.Home {
/////////////////////////////////////
public class CFilterDialog : MonoBehaviour
{
	// -- define -----------------------------

	const string SysMesOpusFilterEmpty = "M0007_01";
	/// <summary>
	/// Message keys for the button title: an empty set, a partial set (formatted with the first
	/// category name and the number of others) and a set whose size equals the category table.
	/// </summary>
	const string SysMesOpusFilterPartial = "M0007_02";
	const string SysMesOpusFilterAll = "M0007_03";

	// -----------------------------------------------------------------------------
	// -- public member ----------------------

	[System.Flags] public enum RarityFlag
	{
		/// <summary>
		/// One bit per rarity rank, so ALL (0x1f) is R1 through R5 combined. IsMatchRarity maps a
		/// rank to these bits through an array whose index 0 is NONE.
		/// </summary>
		R1 = 0x0000_0001,
		R2 = 0x0000_0002,
		R3 = 0x0000_0004,
		R4 = 0x0000_0008,
		R5 = 0x0000_0010,
		NONE = 0x0000_0000,
		ALL  = 0x0000_001f,
	}
	[System.Flags] public enum ParameterFlag
	{
		/// <summary>
		/// ALL (0x1f) is all five stats combined. IsMatchParameter sets a stat's bit when its
		/// enhanced value is still below the cap.
		/// </summary>
		HP			= 0x0000_0001,
		PhyAtk		= 0x0000_0002,
		PhyDef		= 0x0000_0004,
		SpeAtk		= 0x0000_0008,
		SpeDef		= 0x0000_0010,
		NONE		= 0x0000_0000,
		ALL  		= 0x0000_001f,
	}
	/// <summary>
	/// IsMatchAttackCategory parses an upper-cased category id by member name, so these names must
	/// match the id text. PHY_SPE is part of ALL, but Init hides its button and never registers it.
	/// </summary>
	[System.Flags] public enum AttackCategoryFlag
	{
		PHY			= 0x0000_0001,
		SPE			= 0x0000_0002,
		PHYSPE		= 0x0000_0004,
		PHY_SPE		= 0x0000_0008,
		NONE		= 0x0000_0000,
		ALL  		= 0x0000_000f,
	}
	/// <summary>
	/// Bit n stands for release step n, because IsMatchFragmentRelease tests 1 &lt;&lt; step. For
	/// example, step 2 gives 0x4, which is F2.
	/// </summary>
	[System.Flags] public enum FragmentReleaseFlag
	{
		F0			= 0x0000_0001,
		F1			= 0x0000_0002,
		F2			= 0x0000_0004,
		F3			= 0x0000_0008,
		F4			= 0x0000_0010,
		NONE		= 0x0000_0000,
		ALL  		= 0x0000_001f,
	}
	[System.Flags] public enum FragmentTypeFlag
	{
		/// <summary>
		/// IsMatchFragmentType maps a true reinforce flag to 1 (NORMAL) and a false one to 2
		/// (OTHER).
		/// </summary>
		NORMAL		= 0x0000_0001,
		OTHER		= 0x0000_0002,
		NONE		= 0x0000_0000,
		ALL  		= 0x0000_0003,
	}

	/// <summary>
	/// These fields hold the working selection while the dialog is open. Open overwrites them, the
	/// push handlers rebuild them, reset clears them, and OK hands them to the callback.
	/// </summary>
	public RarityFlag m_RarityFlag = RarityFlag.NONE;
	public CFriendFilter.FilterType m_CharacterTypeFlag = CFriendFilter.FilterType.None;
	public ParameterFlag m_ParameterFlag = ParameterFlag.NONE;
	public AttackCategoryFlag m_AttackCategoryFlag = AttackCategoryFlag.NONE;
	public FragmentReleaseFlag m_FragmentReleaseFlag = FragmentReleaseFlag.NONE;
	public FragmentTypeFlag m_FragmentTypeFlag = FragmentTypeFlag.NONE;

	// -----------------------------------------------------------------------------
	// -- public enum ------------------------

	public enum TYPE
	{
		/// <summary>
		/// The TYPE value only chooses which array of hidden section names Init applies. Several
		/// types share one array.
		/// </summary>
		FRAGMENT_INVENTORY,
		FRAGMENT_PARTYSETTING,
		FRAGMENT_ENHANCEMENT,
		FRAGMENT_MATERIAL,
		FRAGMENT_SELL,
		FRAGMENT_LIBRARY,

		CHARACTER_INVENTORY,
		CHARACTER_PARTYSETTING,
		CHARACTER_ENHANCEMENT,
		CHARACTER_LIBRARY,
		CHARACTER_SEARCH,
		CHARACTER_SKILL_ENHANCEMENT,
		CHARACTER_REBUILD_ENHANCEMENT,
		CHARACTER_EXREBUILD_ENHANCEMENT,

	}

	/////////////////////////////////////
	// 初期設定
	public void	Init( TYPE type, COpusFilterDialog opusFilterDialog = null )
	{
		// This may be null. In that case the title button plays its sound but opens nothing.
		mOpusDialog = opusFilterDialog;
		// An empty set is created here so that _SetButtonTitleString, called further down, can
		// read Count before Open has supplied a set.
		mOpusFilter = new HashSet<string>();

		m_Type = type;

		// コンテント
		m_ContentFilter = this.transform.Find("window/Content_Filter");

		// The array starts empty, so a type without a case hides no section.
		string [] item_off = System.Array.Empty<string>();
		switch( m_Type )
		{
		case TYPE.FRAGMENT_INVENTORY:	item_off = m_listFragmntInventoryItemOff;		break;
		case TYPE.FRAGMENT_PARTYSETTING:item_off = m_listFragmntPartySettingItemOff;	break;
		case TYPE.FRAGMENT_ENHANCEMENT:	item_off = m_listFragmntEnhancementItemOff;		break;
		// FRAGMENT_MATERIAL reuses the fragment enhancement list. CHARACTER_SEARCH below reuses
		// the character inventory list, and both rebuild types reuse the character enhancement
		// list.
		case TYPE.FRAGMENT_MATERIAL:	item_off = m_listFragmntEnhancementItemOff;		break;
		case TYPE.FRAGMENT_SELL:		item_off = m_listFragmntSellItemOff;			break;
		case TYPE.FRAGMENT_LIBRARY:		item_off = m_listFragmntLibraryItemOff;			break;

		case TYPE.CHARACTER_INVENTORY:			item_off = m_listCharacterInventoryItemOff;		break;
		case TYPE.CHARACTER_PARTYSETTING:		item_off = m_listCharacterPartySettingItemOff;	break;
		case TYPE.CHARACTER_ENHANCEMENT:		item_off = m_listCharacterEnhancementItemOff;	break;
		case TYPE.CHARACTER_LIBRARY:			item_off = m_listCharacterLibraryItemOff;		break;
		case TYPE.CHARACTER_SEARCH:				item_off = m_listCharacterInventoryItemOff;		break;
		case TYPE.CHARACTER_SKILL_ENHANCEMENT:	item_off = m_listCharacterEnhancementItemOff;	break;
		case TYPE.CHARACTER_REBUILD_ENHANCEMENT:
		case TYPE.CHARACTER_EXREBUILD_ENHANCEMENT:	item_off = m_listCharacterEnhancementItemOff;	break;
		}
		foreach( Transform child in m_ContentFilter )
		{
			// A section stays active only if its name is absent from item_off, compared exactly.
			// For example, CHARACTER_LIBRARY hides Paramater, Fragment_Release and
			// Fragment_Category and leaves the rest visible.
			child.gameObject.SetActive( System.Array.IndexOf( item_off, child.name ) == -1 );
		}

		// -- button init ------------------------
		m_BtnCtr.Initialize( gameObject.GetComponentInParent<Canvas>().transform as RectTransform );

		// シリーズ選択ボタン
		m_BtnTitle = m_BtnCtr.AddButton( m_strTitleBtn, m_ContentFilter.Find("Appearance_Title/Btn_Appearance_Title").gameObject, _PushButton );
		// Called here so the title already shows the empty-selection text before the first Open.
		_SetButtonTitleString();

		// 決定ボタン
		m_BtnOk = m_BtnCtr.AddButton( m_strOkBtn, this.transform.Find("window/Btn_Decide/Btn_Ok").gameObject, _PushButton );

		// リセットボタン
		var cancel_btn = m_BtnCtr.AddButton( m_strAllCancelBtn, this.transform.Find("window/Btn_Decide/Btn_All_Cansel").gameObject, _PushButton );
			// The back-key action calls _PushButton with null, and _PushButton returns at its
			// first check when given null.
			cancel_btn.SetAndroidBackKey(()=>{_PushButton(null);});

		// ウィンドウアニメ
		m_WinAnm = new CAnimation( this.GetComponent<Animator>() );
		// Update polls IsPlaying on this animation to know when the out clip has ended and the
		// dialog can be deactivated.
		m_WinAnm.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );

		// -- レアリティボタン ----------------------------
		{
			Transform widget;
			CButton btn;

			// r1
			widget = m_ContentFilter.Find("Rality/Btn_Rality/Btn_Rare1");
			// Every filter button is a switch and carries its own flag bit as its int parameter.
			// Open reads that value back to set the switch, and _PushRarity reads it to rebuild
			// m_RarityFlag.
			btn = m_BtnCtr.AddButton( "Btn_Rare1", widget.gameObject, _PushRarity );
			btn.SetAnimeForm( CButton.EAnimeForm.Switch );
			btn.SetParamInt( (int)RarityFlag.R1 );
			m_ButtonRarityGroup.Add( btn );

			// r2
			widget = m_ContentFilter.Find("Rality/Btn_Rality/Btn_Rare2");
			btn = m_BtnCtr.AddButton( "Btn_Rare2", widget.gameObject, _PushRarity );
			btn.SetAnimeForm( CButton.EAnimeForm.Switch );
			btn.SetParamInt( (int)RarityFlag.R2 );
			m_ButtonRarityGroup.Add( btn );

			// r3
			widget = m_ContentFilter.Find("Rality/Btn_Rality/Btn_Rare3");
			btn = m_BtnCtr.AddButton( "Btn_Rare3", widget.gameObject, _PushRarity );
			btn.SetAnimeForm( CButton.EAnimeForm.Switch );
			btn.SetParamInt( (int)RarityFlag.R3 );
			m_ButtonRarityGroup.Add( btn );

			// r4
			widget = m_ContentFilter.Find("Rality/Btn_Rality/Btn_Rare4");
			btn = m_BtnCtr.AddButton( "Btn_Rare4", widget.gameObject, _PushRarity );
			btn.SetAnimeForm( CButton.EAnimeForm.Switch );
			btn.SetParamInt( (int)RarityFlag.R4 );
			m_ButtonRarityGroup.Add( btn );

			// r5
			widget = m_ContentFilter.Find("Rality/Btn_Rality/Btn_Rare5");
			btn = m_BtnCtr.AddButton( "Btn_Rare5", widget.gameObject, _PushRarity );
			btn.SetAnimeForm( CButton.EAnimeForm.Switch );
			btn.SetParamInt( (int)RarityFlag.R5 );
			m_ButtonRarityGroup.Add( btn );

			// -- Type
			{
				Transform widget2;
				CButton btn2;

				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_1");
				// Character type buttons store CFriendFilter.FilterType values cast to int. Open
				// tests them with a bitwise AND, so these values act as independent bits.
				btn2 = m_BtnCtr.AddButton( "Btn_Type_1", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Pure );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_2");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_2", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Mystic );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_3");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_3", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Inoccent );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_4");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_4", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Americana );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_5");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_5", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Fairytale );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_6");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_6", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Idol );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_7");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_7", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Variete );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_8");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_8", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Trickish );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_9");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_9", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Signer );
				m_ButtonCharacterTypeGroup.Add( btn2 );
				// The null-conditional call skips this placeholder when the scene has no such
				// child.
				m_ContentFilter.Find("Type/Btn_Type/Blank_After_Launch")?.gameObject.SetActive(false);
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_10");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_10", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.ZanShou );
				// Btn_Type_10 is forced visible whatever state it had in the scene.
				btn2.m_GameObj.SetActive(true);
				m_ButtonCharacterTypeGroup.Add( btn2 );

				// Activation flag
				bool parm__12 = false;
				// Both activation flags are false as written, so the buttons for types 11 to 13
				// below are added to the group but left inactive.
				bool parm__13 = false;

				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_11");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_11", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.LesBlancs );
				// Inactive buttons remain in m_ButtonCharacterTypeGroup. Open, reset and
				// _PushCharacterType still set or read their switches.
				btn2.m_GameObj.SetActive(parm__12);
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_12");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_12", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.TinyAndbig );
				btn2.m_GameObj.SetActive(parm__12);
				m_ButtonCharacterTypeGroup.Add( btn2 );
				widget2 = m_ContentFilter.Find("Type/Btn_Type/Btn_Type_13");
				btn2 = m_BtnCtr.AddButton( "Btn_Type_13", widget2.gameObject, _PushCharacterType );
				btn2.SetAnimeForm( CButton.EAnimeForm.Switch );
				btn2.SetParamInt( (int)CFriendFilter.FilterType.Bubble );
				btn2.m_GameObj.SetActive(parm__13);
				m_ButtonCharacterTypeGroup.Add( btn2 );

				// -- Paramater
				{
					Transform widget2_;
					CButton btn2_;

					// There are five parameter buttons, one per ParameterFlag bit, in the same
					// order as the enum.
					widget2_ = m_ContentFilter.Find("Paramater/Btn_Paramater/Btn_Paramater_1");
					btn2_ = m_BtnCtr.AddButton( "Btn_Paramater_1", widget2_.gameObject, _PushParameter );
					btn2_.SetAnimeForm( CButton.EAnimeForm.Switch );
					btn2_.SetParamInt( (int)ParameterFlag.HP );
					m_ButtonParameterGroup.Add( btn2_ );
					widget2_ = m_ContentFilter.Find("Paramater/Btn_Paramater/Btn_Paramater_2");
					btn2_ = m_BtnCtr.AddButton( "Btn_Paramater_2", widget2_.gameObject, _PushParameter );
					btn2_.SetAnimeForm( CButton.EAnimeForm.Switch );
					btn2_.SetParamInt( (int)ParameterFlag.PhyAtk );
					m_ButtonParameterGroup.Add( btn2_ );
					widget2_ = m_ContentFilter.Find("Paramater/Btn_Paramater/Btn_Paramater_3");
					btn2_ = m_BtnCtr.AddButton( "Btn_Paramater_3", widget2_.gameObject, _PushParameter );
					btn2_.SetAnimeForm( CButton.EAnimeForm.Switch );
					btn2_.SetParamInt( (int)ParameterFlag.PhyDef );
					m_ButtonParameterGroup.Add( btn2_ );
					widget2_ = m_ContentFilter.Find("Paramater/Btn_Paramater/Btn_Paramater_4");
					btn2_ = m_BtnCtr.AddButton( "Btn_Paramater_4", widget2_.gameObject, _PushParameter );
					btn2_.SetAnimeForm( CButton.EAnimeForm.Switch );
					btn2_.SetParamInt( (int)ParameterFlag.SpeAtk );
					m_ButtonParameterGroup.Add( btn2_ );
					widget2_ = m_ContentFilter.Find("Paramater/Btn_Paramater/Btn_Paramater_5");
					btn2_ = m_BtnCtr.AddButton( "Btn_Paramater_5", widget2_.gameObject, _PushParameter );
					btn2_.SetAnimeForm( CButton.EAnimeForm.Switch );
					btn2_.SetParamInt( (int)ParameterFlag.SpeDef );
					m_ButtonParameterGroup.Add( btn2_ );


					// -- 攻撃カテゴリ
					{
						Transform widget2__;
						CButton btn2__;

						// Only three attack category buttons are registered: PHY, SPE and PHYSPE.
						widget2__ = m_ContentFilter.Find("Atk_Category/Btn_Atk_Category/Btn_Atk_Category_1");
						btn2__ = m_BtnCtr.AddButton( "Btn_Atk_Category_1", widget2__.gameObject, _PushAttackCategory );
						btn2__.SetAnimeForm( CButton.EAnimeForm.Switch );
						btn2__.SetParamInt( (int)AttackCategoryFlag.PHY );
						m_ButtonAttackCategoryGroup.Add( btn2__ );
						widget2__ = m_ContentFilter.Find("Atk_Category/Btn_Atk_Category/Btn_Atk_Category_2");
						btn2__ = m_BtnCtr.AddButton( "Btn_Atk_Category_2", widget2__.gameObject, _PushAttackCategory );
						btn2__.SetAnimeForm( CButton.EAnimeForm.Switch );
						btn2__.SetParamInt( (int)AttackCategoryFlag.SPE );
						m_ButtonAttackCategoryGroup.Add( btn2__ );
						widget2__ = m_ContentFilter.Find("Atk_Category/Btn_Atk_Category/Btn_Atk_Category_3");
						btn2__ = m_BtnCtr.AddButton( "Btn_Atk_Category_3", widget2__.gameObject, _PushAttackCategory );
						btn2__.SetAnimeForm( CButton.EAnimeForm.Switch );
						btn2__.SetParamInt( (int)AttackCategoryFlag.PHYSPE );
						m_ButtonAttackCategoryGroup.Add( btn2__ );
						widget2__ = m_ContentFilter.Find("Atk_Category/Btn_Atk_Category/Btn_Atk_Category_4");
						// The fourth category widget is hidden and never registered. No button
						// therefore sets or clears PHY_SPE, and any PHY_SPE bit passed to Open
						// survives pushes on this group.
						widget2__.gameObject.SetActive(false);

						// -- Step
						{
							Transform widget2___;
							CButton btn2___;

							// There are five release-step buttons, F0 to F4, matching steps 0 to 4
							// in IsMatchFragmentRelease.
							widget2___ = m_ContentFilter.Find("Fragment_Release/Btn_Step/Btn_Step_0");
							btn2___ = m_BtnCtr.AddButton( "Btn_Step_0", widget2___.gameObject, _PushFragmentRelease );
							btn2___.SetAnimeForm( CButton.EAnimeForm.Switch );
							btn2___.SetParamInt( (int)FragmentReleaseFlag.F0 );
							m_ButtonFragmentReleaseGroup.Add( btn2___ );
							widget2___ = m_ContentFilter.Find("Fragment_Release/Btn_Step/Btn_Step_1");
							btn2___ = m_BtnCtr.AddButton( "Btn_Step_1", widget2___.gameObject, _PushFragmentRelease );
							btn2___.SetAnimeForm( CButton.EAnimeForm.Switch );
							btn2___.SetParamInt( (int)FragmentReleaseFlag.F1 );
							m_ButtonFragmentReleaseGroup.Add( btn2___ );
							widget2___ = m_ContentFilter.Find("Fragment_Release/Btn_Step/Btn_Step_2");
							btn2___ = m_BtnCtr.AddButton( "Btn_Step_2", widget2___.gameObject, _PushFragmentRelease );
							btn2___.SetAnimeForm( CButton.EAnimeForm.Switch );
							btn2___.SetParamInt( (int)FragmentReleaseFlag.F2 );
							m_ButtonFragmentReleaseGroup.Add( btn2___ );
							widget2___ = m_ContentFilter.Find("Fragment_Release/Btn_Step/Btn_Step_3");
							btn2___ = m_BtnCtr.AddButton( "Btn_Step_3", widget2___.gameObject, _PushFragmentRelease );
							btn2___.SetAnimeForm( CButton.EAnimeForm.Switch );
							btn2___.SetParamInt( (int)FragmentReleaseFlag.F3 );
							m_ButtonFragmentReleaseGroup.Add( btn2___ );
							widget2___ = m_ContentFilter.Find("Fragment_Release/Btn_Step/Btn_Step_4");
							btn2___ = m_BtnCtr.AddButton( "Btn_Step_4", widget2___.gameObject, _PushFragmentRelease );
							btn2___.SetAnimeForm( CButton.EAnimeForm.Switch );
							btn2___.SetParamInt( (int)FragmentReleaseFlag.F4 );
							m_ButtonFragmentReleaseGroup.Add( btn2___ );

							// -- Fragment Type
							{
								Transform widget2____;
								CButton btn2____;

								widget2____ = m_ContentFilter.Find("Fragment_Category/Btn_Fragment_Category/Btn_Normal");
								btn2____ = m_BtnCtr.AddButton( "Btn_Step_0", widget2____.gameObject, _PushFragmentType );
								btn2____.SetAnimeForm( CButton.EAnimeForm.Switch );
								// The two fragment type buttons carry NORMAL and OTHER, the only
								// two bits of FragmentTypeFlag.
								btn2____.SetParamInt( (int)FragmentTypeFlag.NORMAL );
								m_ButtonFragmentTypeGroup.Add( btn2____ );
								widget2____ = m_ContentFilter.Find("Fragment_Category/Btn_Fragment_Category/Btn_Etc");
								btn2____ = m_BtnCtr.AddButton( "Btn_Step_0", widget2____.gameObject, _PushFragmentType );
								btn2____.SetAnimeForm( CButton.EAnimeForm.Switch );
								btn2____.SetParamInt( (int)FragmentTypeFlag.OTHER );
								m_ButtonFragmentTypeGroup.Add( btn2____ );
							}

						}

					}
				}
			}
		}
	}

	/////////////////////////////////////
	// 開く
	public void	Open(
			CButton filter_btn,
			RarityFlag initRarity = RarityFlag.NONE,
			CFriendFilter.FilterType initCharacterType = CFriendFilter.FilterType.None,
			ParameterFlag initParameter = ParameterFlag.NONE,
			AttackCategoryFlag initAttackCategory = AttackCategoryFlag.NONE,
			HashSet<string> opusFilter = null,
			FragmentReleaseFlag fragmentReleaseFlag = FragmentReleaseFlag.NONE,
			FragmentTypeFlag fragmentTypeFlag = FragmentTypeFlag.NONE,
			System.Action<RarityFlag, CFriendFilter.FilterType, ParameterFlag, AttackCategoryFlag, HashSet<string>, FragmentReleaseFlag , FragmentTypeFlag> onEndCallback = null
	){
		// The callback may be null. OK invokes it with ?. so a null callback is skipped.
		m_OnEndCallback = onEndCallback;
		m_FilterBtn = filter_btn;
		// The opening button becomes a one-way switch and is turned on while the dialog is shown.
		// Update turns it off after the out animation. filter_btn must not be null, because it is
		// used directly here.
		m_FilterBtn.SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
		m_FilterBtn.SetSwitch(true);

		this.gameObject.SetActive( true );
		m_WinAnm.PlayIn(-1,float.NegativeInfinity);
		m_BtnOk.SetHighlighted(false);

		// Setting NONE also cancels a pending close. If Open runs while the out animation is still
		// playing, Update will no longer deactivate the dialog.
		m_Mode = MODE.NONE;

		m_RarityFlag = initRarity;
		m_CharacterTypeFlag = initCharacterType;
		m_ParameterFlag = initParameter;
		m_AttackCategoryFlag = initAttackCategory;

		m_FragmentReleaseFlag = fragmentReleaseFlag;
		m_FragmentTypeFlag = fragmentTypeFlag;

		// A copy is taken so that a later reset, which clears mOpusFilter in place, does not empty
		// the set the caller passed in.
		if (opusFilter != null) {
			mOpusFilter = new HashSet<string>(opusFilter);
		} else {
			// The existing set is cleared in place. This is the same object the previous OK passed
			// to the callback, unless the opus dialog has replaced it since, so a caller that kept
			// that reference sees it emptied.
			mOpusFilter.Clear();
		}

		// レアリティ設定
		foreach( CButton button in m_ButtonRarityGroup )
		{
			// A switch is turned on when its bit is present in the flag. For example, initRarity =
			// R2|R4 (0x0a) lights Btn_Rare2 and Btn_Rare4 and turns the others off.
			button.SetSwitch(((m_RarityFlag & (RarityFlag)button.GetParamInt()) != 0) );
		}
		// キャラ属性
		foreach( CButton button in m_ButtonCharacterTypeGroup )
		{
			button.SetSwitch(((m_CharacterTypeFlag & (CFriendFilter.FilterType)button.GetParamInt()) != 0) );
		}
		// パラメータ
		foreach( CButton button in m_ButtonParameterGroup )
		{
			button.SetSwitch(((m_ParameterFlag & (ParameterFlag)button.GetParamInt()) != 0) );
		}
		// 攻撃カテゴリ
		foreach( CButton button in m_ButtonAttackCategoryGroup )
		{
			button.SetSwitch(((m_AttackCategoryFlag & (AttackCategoryFlag)button.GetParamInt()) != 0) );
		}
		// FragmentStep
		foreach( CButton button in m_ButtonFragmentReleaseGroup )
		{
			button.SetSwitch(((m_FragmentReleaseFlag & (FragmentReleaseFlag)button.GetParamInt()) != 0) );
		}
		// FragmentType
		foreach( CButton button in m_ButtonFragmentTypeGroup )
		{
			button.SetSwitch(((m_FragmentTypeFlag & (FragmentTypeFlag)button.GetParamInt()) != 0) );
		}

		// Refreshes the title, because mOpusFilter was just replaced or cleared.
		_SetButtonTitleString();
	}

	/////////////////////////////////////
	private void	_SetButtonTitleString()
	{
		string title;

		var dataList = DOpusCategory.GetData();
		// Four cases are checked in turn: none selected, as many selected as the category table
		// holds, exactly one selected, and several selected.
		if (mOpusFilter.Count == 0) {
			title = DSystemMessage.GetMessage(SysMesOpusFilterEmpty);

		} else if (mOpusFilter.Count == dataList.Count) {
			title = DSystemMessage.GetMessage(SysMesOpusFilterAll);

		} else if (mOpusFilter.Count == 1) {
			string key = null;
			// With exactly one key, the loop takes that single element and stops.
			foreach (var i in mOpusFilter) { key = i; break; }
			title = DOpusCategory.GetData( key ).m_sOpusCategory;

		} else {
			// Each selected key is looked up, and the results are sorted by m_sSort using
			// string.Compare.
			List<DOpusCategoryData> lst = new List<DOpusCategoryData>();
			foreach( var i in mOpusFilter )
			{
				lst.Add( DOpusCategory.GetData( i ) );
			}
			lst.Sort(
				(DOpusCategoryData a, DOpusCategoryData b) => {
					return string.Compare( a.m_sSort, b.m_sSort );
				}
				);
			// The title shows the first category by sort key plus the number of others. For
			// example, three selected keys give the first name and 2.
			title = DSystemMessage.Format( SysMesOpusFilterPartial, lst[0].m_sOpusCategory, lst.Count - 1 );
		}

		// Every TMP_Text under the title button receives the same title.
		var txtList = m_BtnTitle.m_GameObj.GetComponentsInChildren<TMP_Text>();
		foreach( var txt in txtList )
		{
			txt.text = title;
		}
	}

	/////////////////////////////////////
	public static bool IsSetFilter(
			RarityFlag rarity,
			CFriendFilter.FilterType chara,
			ParameterFlag parameter,
			AttackCategoryFlag attack,
			HashSet<string> opus,
			FragmentReleaseFlag frgRel,
			FragmentTypeFlag frgType
	){
		// Returns true as soon as any criterion is non-empty, checked in order, and false only
		// when all are NONE or empty. opus must not be null, because Count is read.
		if( rarity != RarityFlag.NONE )
		{
			return true;
		}
		if( chara != CFriendFilter.FilterType.None )
		{
			return true;
		}
		if( parameter != ParameterFlag.NONE )
		{
			return true;
		}
		if( attack != AttackCategoryFlag.NONE )
		{
			return true;
		}
		if (opus.Count > 0)
		{
			return true;
		}
		if( frgRel != FragmentReleaseFlag.NONE )
		{
			return true;
		}
		if( frgType != FragmentTypeFlag.NONE )
		{
			return true;
		}
		return false;
	}
	public static void SetButtonFace(
			CButton btn,
			RarityFlag rarity,
			CFriendFilter.FilterType chara,
			ParameterFlag parameter,
			AttackCategoryFlag attack,
			HashSet<string> opus,
			FragmentReleaseFlag frgRel,
			FragmentTypeFlag frgType
	){
		// A null button is ignored.
		if( btn != null )
		{
			if( IsSetFilter( rarity, chara, parameter, attack, opus, frgRel, frgType ) )
			{
				// When a filter is active, the Normal, Highlighted and Pressed clips all switch to
				// Selected, so the button keeps a selected look. Otherwise each clip maps back to
				// its own state.
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Normal,
						CBtnAnimeData.EAnimeType.Selected
				);
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Highlighted,
						CBtnAnimeData.EAnimeType.Selected
				);
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Pressed,
						CBtnAnimeData.EAnimeType.Selected
				);
			}
			else
			{
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Normal,
						CBtnAnimeData.EAnimeType.Normal
				);
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Highlighted,
						CBtnAnimeData.EAnimeType.Normal
				);
				btn.ChangeAnimeClip(
						CBtnAnimeData.EAnimeType.Pressed,
						CBtnAnimeData.EAnimeType.Pressed
				);
			}
		}
	}

	//---------------------------------------------------------------
	// Unity function

	private void	Start()
	{
	}

	private void	Update()
	{
		// The button controller is updated every frame while the dialog is active. Once the dialog
		// is deactivated, Update stops running until Open activates it again.
		m_BtnCtr.Update();

		switch( m_Mode )
		{
			case MODE.OUT:
				// A close finishes only after the out clip stops playing. Then the opening button
				// is switched off, the dialog is deactivated and the mode returns to NONE.
				if( m_WinAnm.IsPlaying() == false )
				{
					m_FilterBtn.SetSwitch(false);
					this.gameObject.SetActive(false);
					m_Mode = MODE.NONE;
				}
				break;
		}
	}

	/////////////////////////////////////
	private void	_PushButton( CButton i_Btn )
	{
		// A null button, as sent by the back-key action, returns here before any key is checked.
		if (i_Btn == null) return;

		switch( i_Btn.m_Key)
		{
		case m_strTitleBtn:
			{
				// Each case ignores presses while the dialog is closing.
				if( m_Mode == MODE.OUT ){
					break;
				}

				CSound.PlaySE(10002);
				// The opus dialog receives the current set, and its result comes back through
				// _OnEndOpusFilter.
				mOpusDialog?.Open( mOpusFilter, (filter)=>{_OnEndOpusFilter(filter);});
				break;
			}
		case m_strOkBtn:
			{
				if ( m_Mode == MODE.OUT ){
					break;
				}

				CSound.PlaySE(10000);
				// The callback receives mOpusFilter itself, not a copy.
				m_OnEndCallback?.Invoke( m_RarityFlag, m_CharacterTypeFlag, m_ParameterFlag, m_AttackCategoryFlag , mOpusFilter, m_FragmentReleaseFlag, m_FragmentTypeFlag);
				// The opening button's look is restyled from the values just sent to the callback.
				SetButtonFace( m_FilterBtn, m_RarityFlag, m_CharacterTypeFlag, m_ParameterFlag, m_AttackCategoryFlag, mOpusFilter, m_FragmentReleaseFlag, m_FragmentTypeFlag );

				// The out animation plays and the mode becomes OUT. Update completes the close
				// when the clip ends.
				m_WinAnm.PlayOut(-1,float.NegativeInfinity);
				m_Mode = MODE.OUT;
				break;
			}
		case m_strAllCancelBtn:
			{
				if( m_Mode == MODE.OUT ){
					break;
				}

				CSound.PlaySE(10001);

				// Reset clears the working selection and every switch, but it neither calls the
				// callback nor closes. The caller sees the cleared values only after OK.
				m_RarityFlag = RarityFlag.NONE;
				m_CharacterTypeFlag = CFriendFilter.FilterType.None;
				m_ParameterFlag = ParameterFlag.NONE;
				m_AttackCategoryFlag = AttackCategoryFlag.NONE;
				m_FragmentTypeFlag = FragmentTypeFlag.NONE;
				m_FragmentReleaseFlag = FragmentReleaseFlag.NONE;

				// The set is cleared in place, so any holder of this same set object sees it
				// emptied.
				mOpusFilter.Clear();
				_SetButtonTitleString();

				// レアリティ設定
				foreach( CButton button in m_ButtonRarityGroup )
				{
					button.SetSwitch(false);
				}
				// キャラ属性
				foreach( CButton button in m_ButtonCharacterTypeGroup )
				{
					button.SetSwitch(false);
				}
				// パラメータ
				foreach( CButton button in m_ButtonParameterGroup )
				{
					button.SetSwitch(false);
				}
				// 攻撃カテゴリ
				foreach( CButton button in m_ButtonAttackCategoryGroup )
				{
					button.SetSwitch(false);
				}
				// FragmentStep
				foreach( CButton button in m_ButtonFragmentReleaseGroup )
				{
					button.SetSwitch(false);
				}
				// FragmentType
				foreach( CButton button in m_ButtonFragmentTypeGroup )
				{
					button.SetSwitch(false);
				}
			}
			break;
		}
	}

	/////////////////////////////////////
	private void	_PushRarity( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// The pressed button is not used. The flag is rebuilt from the current m_bButtonSwitch of
		// every button in the group. For example, with R1 and R3 on, the result is 0x05.
		foreach( CButton button in m_ButtonRarityGroup )
		{
			RarityFlag flag = (RarityFlag)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_RarityFlag |= flag;
			}
			else
			{
				m_RarityFlag &= ~flag;
			}
		}
	}

	/////////////////////////////////////
	private void	_PushCharacterType( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// Only the bits carried by this group's buttons are set or cleared. Any other FilterType
		// bit passed to Open stays as it was.
		foreach( CButton button in m_ButtonCharacterTypeGroup )
		{
			CFriendFilter.FilterType flag = (CFriendFilter.FilterType)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_CharacterTypeFlag |= flag;
			}
			else
			{
				m_CharacterTypeFlag &= ~flag;
			}
		}
	}

	/////////////////////////////////////
	private void	_PushParameter( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// Same rebuild as _PushRarity, applied to the five parameter bits.
		foreach( CButton button in m_ButtonParameterGroup )
		{
			ParameterFlag flag = (ParameterFlag)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_ParameterFlag |= flag;
			}
			else
			{
				m_ParameterFlag &= ~flag;
			}
		}
	}

	/////////////////////////////////////
	private void	_PushAttackCategory( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// PHY_SPE has no button in this group, so this loop never clears it.
		foreach( CButton button in m_ButtonAttackCategoryGroup )
		{
			AttackCategoryFlag flag = (AttackCategoryFlag)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_AttackCategoryFlag |= flag;
			}
			else
			{
				m_AttackCategoryFlag &= ~flag;
			}
		}
	}

	/////////////////////////////////////
	private void	_PushFragmentRelease( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// Same rebuild, applied to the F0 to F4 step bits.
		foreach( CButton button in m_ButtonFragmentReleaseGroup )
		{
			FragmentReleaseFlag flag = (FragmentReleaseFlag)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_FragmentReleaseFlag |= flag;
			}
			else
			{
				m_FragmentReleaseFlag &= ~flag;
			}
		}
	}

	/////////////////////////////////////
	private void	_PushFragmentType( CButton i_Btn )
	{
		CSound.PlaySE(10002);
		// Same rebuild, applied to the NORMAL and OTHER bits.
		foreach( CButton button in m_ButtonFragmentTypeGroup )
		{
			FragmentTypeFlag flag = (FragmentTypeFlag)button.GetParamInt();
			if( button.m_bButtonSwitch )
			{
				m_FragmentTypeFlag |= flag;
			}
			else
			{
				m_FragmentTypeFlag &= ~flag;
			}
		}
	}

	private void _OnEndOpusFilter( HashSet<string> opusFilter )
	{
		// The set from the opus dialog replaces mOpusFilter by reference. It must not be null,
		// because the title refresh reads its Count.
		mOpusFilter = opusFilter;
		_SetButtonTitleString();
	}

	public static bool	IsMatchRarity( RarityFlag flag, string rarity_id )
	{
		// NONE matches every rarity.
		if( flag == RarityFlag.NONE )
		{
			return true;
		}

		// The index is the rank. Rank 0 maps to NONE and never matches, and ranks 1 to 5 map to R1
		// to R5, so rank must lie between 0 and 5.
		RarityFlag [] check = {
			RarityFlag.NONE,
			RarityFlag.R1,
			RarityFlag.R2,
			RarityFlag.R3,
			RarityFlag.R4,
			RarityFlag.R5,
		};

		// キャラ
		{
			// The character rarity table is tried first, then the fragment table. An id found in
			// neither returns false. For example, rank 3 with flag R3|R5 gives 0x04 & 0x14, which
			// is non-zero, so it matches.
			DCharacterRarityData data_chara = DCharacterRarity.GetData( rarity_id );
			if( data_chara != null ){
				int r = data_chara.GetRank();
				return (flag & check[r]) != RarityFlag.NONE;
			}
		}
		// マテリアル
		{
			DFragmentRarityData data_frg = DFragmentRarity.GetData( rarity_id );
			if( data_frg != null ){
				int r = data_frg.GetRank();
				return (flag & check[r]) != RarityFlag.NONE;
			}
		}

		return false;
	}

	public static bool	IsMatchCharacterType( CFriendFilter.FilterType flag, string typeid )
	{
		// There is no NONE shortcut here. The result is whatever CFriendFilter.HasFlag returns for
		// the flag and the parsed type id.
		var cf = new CFriendFilter(){ Value = flag };
		return cf.HasFlag( CFriendFilter.FromString( typeid ));
	}

	public static bool	IsMatchAttackCategory( AttackCategoryFlag flag, string catid )
	{
		// NONE matches every category.
		if( flag == AttackCategoryFlag.NONE )
		{
			return true;
		}

		try
		{
			// The id is upper-cased and parsed by member name, so "phy" becomes PHY. A null id or
			// an unknown name throws, which the catch turns into false.
			AttackCategoryFlag attack = (AttackCategoryFlag)System.Enum.Parse( typeof(AttackCategoryFlag), catid.ToUpper() );
			return (flag & attack ) != 0;
		}
		catch( System.Exception )
		{
		}

		return false;
	}

	public static bool IsMatchOpusCategory( HashSet<string> opusFilter, string opusCategoryID ) 
	{
		// An empty set matches every category. opusFilter must not be null.
		if( opusFilter.Count == 0 ){
			return true;
		}
		return opusFilter.Contains( opusCategoryID );
	}

	public static bool	IsMatchParameter( ParameterFlag flag, CCharacters.CParameter chara )
	{
		if( flag == ParameterFlag.NONE )
		{
			return true;
		}

		// A stat counts as matching while its enhanced value is below the cap named
		// item_enhance_lim, which defaults to 0. For example, with a cap of 100, HP at 100 and
		// PhyAtk at 40, the flag HP|PhyAtk matches and the flag HP alone does not.
		ParameterFlag check = ParameterFlag.NONE;
		int max = (int)DConstDef.GetInteger("item_enhance_lim", 0);
		if( chara.m_EnhancedHp < max )
		{
			check |= ParameterFlag.HP;
		}
		if( chara.m_EnhancedPhyAtk < max )
		{
			check |= ParameterFlag.PhyAtk;
		}
		if( chara.m_EnhancedPhyDef < max )
		{
			check |= ParameterFlag.PhyDef;
		}
		if( chara.m_EnhancedSpeAtk < max )
		{
			check |= ParameterFlag.SpeAtk;
		}
		if( chara.m_EnhancedSpeDef < max )
		{
			check |= ParameterFlag.SpeDef;
		}

		// The character matches if any selected stat is still below the cap.
		return (check & flag) != 0;
	}

	public static bool	IsMatchFragmentRelease( FragmentReleaseFlag flag, int fragmentRebuild )
	{
		if( flag == FragmentReleaseFlag.NONE )
		{
			return true;
		}

		// Step n tests bit 1 << n. Steps 5 to 31 hit no defined bit and give false. C# masks an
		// int shift count to five bits, so step 32 tests bit 0 like step 0.
		return ((1 << (int)fragmentRebuild) & (int)flag ) != 0;
	}

	public static bool	IsMatchFragmentType( FragmentTypeFlag flag, bool fragmentReinforceFlag )
	{
		if( flag == FragmentTypeFlag.NONE )
		{
			return true;
		}

		// A true reinforce flag tests NORMAL (1) and a false one tests OTHER (2).
		return (((fragmentReinforceFlag) ? 1 : 2) & (int)flag ) != 0;
	}

	// -- define -----------------------------
	private enum	MODE
	{
		/// <summary>
		/// NONE means the dialog is open or idle. OUT means the out animation is playing and Update
		/// will close the dialog when it ends.
		/// </summary>
		NONE,
		OUT,
	}

	// -- private member ---------------------
	private TYPE	m_Type;
	private MODE	m_Mode;

	// -- const member -----------------------
	const string UICharacterType	= "Type";		// キャラ属性
	/// <summary>
	/// These strings must equal the child names under window/Content_Filter, because Init hides
	/// sections by exact name.
	/// </summary>
	const string UIEnhancement		= "Paramater";	// 強化系
	const string UIAttackCategory	= "Atk_Category";	// 攻撃タイプ
	const string UIFragmentRelease	= "Fragment_Release";	// 解放タイプ
	const string UIFragmentType		= "Fragment_Category";	// フラグメント種別

	private List<string>	m_lstFragmentItemOff = new List<string>()	// フラグメント用 ステップ無し
	{
		UICharacterType,
		UIEnhancement,
		UIAttackCategory,
	};
	private List<string>	m_lstCharaItemOff = new List<string>()	// キャラ用 不可画面
	{
		UIFragmentRelease,		// ステップ
		UIFragmentType,			// タイプ
	};

	/// <summary>
	/// Each array lists the sections hidden for one TYPE. Init picks the array by m_Type.
	/// </summary>
	private string[]		m_listFragmntInventoryItemOff =
							{
								UICharacterType,
								UIEnhancement,
								UIAttackCategory,
							};
	private string[]		m_listFragmntPartySettingItemOff =
							{
								UICharacterType,
								UIEnhancement,
								UIAttackCategory,
							};
	private string[]		m_listFragmntEnhancementItemOff =
							{
								UICharacterType,
								UIEnhancement,
								UIAttackCategory,
							};
	private string[]		m_listFragmntSellItemOff =
							{
								UICharacterType,
								UIEnhancement,
								UIAttackCategory,
							};
	/// <summary>
	/// The fragment library also hides the release-step section.
	/// </summary>
	private string[]		m_listFragmntLibraryItemOff =
							{
								UICharacterType,
								UIEnhancement,
								UIAttackCategory,
								UIFragmentRelease,
							};
	private string[]		m_listCharacterInventoryItemOff =
							{
								UIFragmentRelease,
								UIFragmentType,
							};
	private string[]		m_listCharacterPartySettingItemOff =
							{
								UIFragmentRelease,
								UIFragmentType,
							};
	private string[]		m_listCharacterEnhancementItemOff =
							{
								UIFragmentRelease,
								UIFragmentType,
							};
	/// <summary>
	/// The character library also hides the Paramater section.
	/// </summary>
	private string[]		m_listCharacterLibraryItemOff =
							{
								UIEnhancement,
								UIFragmentRelease,
								UIFragmentType,
							};

	private Transform	m_ContentFilter;
	private CAnimation	m_WinAnm;

	/// <summary>
	/// These keys are passed to AddButton and matched in the _PushButton switch, so both places
	/// must use the same strings.
	/// </summary>
	private const string m_strTitleBtn = ("Btn_Appearance_Title");
	private const string m_strOkBtn = ("Btn_Ok");
	private const string m_strAllCancelBtn = ("Btn_All_Cansel");
	private CButtonCtr	m_BtnCtr = new CButtonCtr();
	private CButton		m_BtnOk;
	private CButton		m_BtnTitle;				// シリーズ選択ボタン
	/// <summary>
	/// Set by Open. Update switches it off when a close finishes, so Open must run before any
	/// close.
	/// </summary>
	private CButton		m_FilterBtn;
	/// <summary>
	/// Each group lists the buttons in registration order. Open, reset and the push handlers walk
	/// every entry, hidden ones included.
	/// </summary>
	private List<CButton> m_ButtonRarityGroup		= new List<CButton>();
	private List<CButton> m_ButtonCharacterTypeGroup	= new List<CButton>();
	private List<CButton> m_ButtonParameterGroup	= new List<CButton>();
	private List<CButton> m_ButtonAttackCategoryGroup= new List<CButton>();
	private List<CButton> m_ButtonFragmentReleaseGroup= new List<CButton>();
	private List<CButton> m_ButtonFragmentTypeGroup= new List<CButton>();

	/// <summary>
	/// Called by OK with the final selection. It may be null.
	/// </summary>
	private System.Action<RarityFlag, CFriendFilter.FilterType, ParameterFlag, AttackCategoryFlag , HashSet<string>, FragmentReleaseFlag, FragmentTypeFlag> m_OnEndCallback;

	private COpusFilterDialog mOpusDialog;
	/// <summary>
	/// Replaced by Open when a set is given, by the opus dialog's result, and cleared in place by
	/// reset.
	/// </summary>
	private HashSet<string> mOpusFilter;
}

}
