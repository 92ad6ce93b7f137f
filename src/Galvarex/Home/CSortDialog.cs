/*
 * Lets the player pick one sort key for a list screen, and supplies the helpers that go with it:
 * the default key for each screen, the label for a key, the value text shown on each character or
 * fragment entry, and the second and third tiebreak keys. Open shows only the key buttons listed
 * for the given Usage, marks the current key and plays the in-animation. Each press then changes
 * mResult, until OK plays the out-animation. Update waits for that animation to finish, hides the
 * dialog, writes the chosen label onto the caller's button and passes the result to the callback.
 * The button order, the button-name table and the label table all follow the numeric values of the
 * Method enum.
 */
using UnityEngine;
using TMPro;
using SelbeDex;
using Obdanor.Feature;
using Galvarex.MD;
using Galvarex.Game;
using System;

namespace Galvarex.Home
{
	public class CSortDialog : MonoBehaviour
	{
		/// <summary>
		/// The numeric values index mButtonNames, mButtonFaceStrings and the button params, so the
		/// members must stay in this order; Experience and Unassign sit last and have no button.
		/// </summary>
		public enum Method
		{
			Level,
			Rarity,
			Get,
			Intimacy,
			SpecialSkillLevel,
			Hp,
			PhysicalAttack,
			PhysicalDefence,
			SpecialAttack,
			SpecialDefence,

			HpStrengthen,
			PhysicalAttackStrengthen,
			PhysicalDefenceStrengthen,
			SpecialAttackStrendthen,
			SpecialDefenceStrengthen,

			Alphabetical,
			ID,

			Login,
			HeroRank,
			Experience,
			Unassign,
		}

		/// <summary>
		/// Each value is a row index into mMethods, so the rows there must stay in the same order
		/// as these members.
		/// </summary>
		public enum Usage
		{
			InventoryCharacter,			//インベントリのキャラクター一覧
			InventoryFragment,          //インベントリの欠片一覧
			StrengthenCharacter,	//キャラクター強化画面の素材一覧
			StrengthenSkill,		//スキル強化画面の素材一覧
			Rebuild,				//錬金の素材一覧画面
			Extension,				//拡張で素材にするキャラクター選択画面
			StrengthenFragment,			//欠片強化画面の素材一覧
			MaterialFragment,           //欠片強化素材の素材一覧
			SellFragment,           //欠片売却素材一覧
			PartySetting,           //パーティ変更画面
			FragmentSetting,        //欠片付け替え選択画面
			Guest,					// ゲスト選択画面
			FriendList,   //　フレンド一覧
			CharacterCollection, // キャラクターコレクション
			FragmentCollection, // 欠片コレクション
			Search, //　フレンド検索結果
		}

		/// <summary>
		/// Every usage not listed here falls back to Level.
		/// </summary>
		static public Method GetDefault( Usage usage )
		{
			switch ( usage ) {
				case Usage.FriendList:
					return Method.Login;
				case Usage.CharacterCollection:
				case Usage.FragmentCollection:
					return Method.Alphabetical;
				case Usage.Search:
					return Method.Intimacy;
				default:
					return Method.Level;
			}
		}

		/// <summary>
		/// Reads the shared label table, which Awake refills from the scene's button text; only the
		/// 19 keys that have buttons have entries, so Experience and Unassign fall outside the
		/// table.
		/// </summary>
		static public string GetString( Method method )
		{
			return mButtonFaceStrings[(int)method];
		}

		static public void SetString( CButton button, Method method )
		{
			// Passing true includes inactive children, so every text object under the button gets
			// the label, whether it is shown or not.
			var buttonTexts = button.m_GameObj.GetComponentsInChildren<TMP_Text>( true );
			var str = GetString( method );

			foreach ( var text in buttonTexts ) {
				text.text = str;
			}
		}

		/// <summary>
		/// Builds the value text shown on a character entry for the active sort key; when
		/// fragmentParam is given, the fragment's stats are added to the five stat totals. Returns
		/// empty for a null character and for keys that have no text.
		/// </summary>
		static public string GetUIString( Method method, CCharacters.CParameter characterParam,CFragments.CParameter fragmentParam = null )
		{
			if ( characterParam == null ) {
				return "";
			}

			switch ( method )
			{
				// Rarity, Login and HeroRank show the same level text as Level.
				case Method.Level:
				case Method.Rarity:
				case Method.Login:

				case Method.HeroRank:
					return string.Format( "Lv.{0}/{1}", characterParam.m_Lv, characterParam.m_LvMax );

				case Method.Get:
					// MinValue marks a date that is not set, and shows nothing.
					if( characterParam.m_strBookDatetime == DateTime.MinValue ) {
						return "";
					}
					return characterParam.m_strBookDatetime.ToString("yyyy/MM/dd");

				case Method.Intimacy:
					return string.Format( "親密度 {0}", characterParam.m_Intimacy );

				case Method.SpecialSkillLevel:
					return string.Format( "必殺技 Lv.{0}", characterParam.m_SSkill.m_Lv );

				case Method.Hp:
				{ 
					// The total is base max plus enhancement plus intimacy bonus; for example 1000
					// + 200 + 50, with a fragment of 300, gives 1550 before
					// CString.ChangeCommaNumberL formats it.
					var val = characterParam.m_CurrentHpMax + characterParam.m_EnhancedHp + characterParam.m_IntimacyHp;

					if( fragmentParam != null ) {
						val += fragmentParam.m_Hp;
                    }
					return "HP " + CString.ChangeCommaNumberL( val );
				}

				case Method.PhysicalAttack:
				{ 
					var val = characterParam.m_CurrentPhyAtkMax + characterParam.m_EnhancedPhyAtk + characterParam.m_IntimacyPhyAtk;

					if( fragmentParam != null ) {
                        val += fragmentParam.m_PhyAtk;
                    }
					return "物攻 " + CString.ChangeCommaNumberL( val );
                }

				case Method.PhysicalDefence:
				{
					var val = characterParam.m_CurrentPhyDefMax + characterParam.m_EnhancedPhyDef + characterParam.m_IntimacyPhyDef;

					if( fragmentParam != null ) {
						val += fragmentParam.m_PhyDef;
					}

					return "物防 " + CString.ChangeCommaNumberL( val );
				}

				case Method.SpecialAttack:
				{
					var val = characterParam.m_CurrentSpeAtkMax + characterParam.m_EnhancedSpeAtk + characterParam.m_IntimacySpeAtk;
					if( fragmentParam != null ) {
						val += fragmentParam.m_SpeAtk;
					}

					return "特攻 " + CString.ChangeCommaNumberL( val );
				}

				case Method.SpecialDefence:
				{ 
					var val = characterParam.m_CurrentSpeDefMax + characterParam.m_EnhancedSpeDef + characterParam.m_IntimacySpeDef;

					if( fragmentParam != null ) {
						val += fragmentParam.m_SpeDef;
					}

					return "特防 " + CString.ChangeCommaNumberL( val );
				}

				case Method.HpStrengthen:
					// Shows the enhancement amount against the item_enhance_lim constant from
					// DConstDef; all five strengthen keys use the same limit.
					return string.Format( "HP {0}/{1}", SelbeDex.CString.ChangeCommaNumberL( characterParam.m_EnhancedHp ), DConstDef.GetInteger("item_enhance_lim") );

				case Method.PhysicalAttackStrengthen:
					return string.Format( "物攻 {0}/{1}", SelbeDex.CString.ChangeCommaNumberL( characterParam.m_EnhancedPhyAtk ), DConstDef.GetInteger("item_enhance_lim") );

				case Method.PhysicalDefenceStrengthen:
					return string.Format( "物防 {0}/{1}", SelbeDex.CString.ChangeCommaNumberL( characterParam.m_EnhancedPhyDef ), DConstDef.GetInteger("item_enhance_lim") );

				case Method.SpecialAttackStrendthen:
					return string.Format( "特攻 {0}/{1}", SelbeDex.CString.ChangeCommaNumberL( characterParam.m_EnhancedSpeAtk ), DConstDef.GetInteger("item_enhance_lim") );

				case Method.SpecialDefenceStrengthen:
					return string.Format( "特防 {0}/{1}", SelbeDex.CString.ChangeCommaNumberL( characterParam.m_EnhancedSpeDef ), DConstDef.GetInteger("item_enhance_lim") );

				case Method.Alphabetical:
				case Method.ID:
					// Drops the first three characters of the book ID and parses the rest; if
					// parsing fails, TryParse leaves ID at 0 and the text reads "ID 0".
					int ID = 0;
					// A nonzero m_Heroine selects the heroine's book data instead of the
					// character's own.
					if( characterParam.m_Heroine != 0 ) { 
						int.TryParse( characterParam.m_HeroineData.m_sBookID.Substring( 3 ), out ID );
					}
					else {
						int.TryParse( characterParam.m_Data.m_sBookID.Substring( 3 ), out ID );
					}
					return string.Format( "ID {0}", ID );

				default:
					return "";
			}
		}

		/// <summary>
		/// Fragment counterpart: shows only the fragment's own level and stats, and takes the
		/// acquisition date as a separate argument. Keys with no fragment text, such as Intimacy,
		/// SpecialSkillLevel or the strengthen keys, give an empty string.
		/// </summary>
		static public string GetUIString(Method method, CFragments.CParameter fragmentParam, DateTime? got = null)
		{
			if(fragmentParam == null)
			{
				return "";
			}

			switch(method)
			{
				case Method.Level:
				case Method.Rarity:
				case Method.Login:
				case Method.HeroRank:
					return string.Format("Lv.{0}/{1}", fragmentParam.m_Lv, fragmentParam.m_LvMax);

				case Method.Get:
					// A null date is treated like MinValue and shows nothing.
					var tempGot = got ?? DateTime.MinValue;
					if(tempGot == DateTime.MinValue)
					{
						return "";
					}
					return tempGot.ToString("yyyy/MM/dd");

				case Method.Hp:
					{
						var val = fragmentParam.m_Hp;
						return "HP " + CString.ChangeCommaNumberL(val);
					}

				case Method.PhysicalAttack:
					{
						var val = fragmentParam.m_PhyAtk;
						return "物攻 " + CString.ChangeCommaNumberL(val);
					}

				case Method.PhysicalDefence:
					{
						var val = fragmentParam.m_PhyDef;
						return "物防 " + CString.ChangeCommaNumberL(val);
					}

				case Method.SpecialAttack:
					{
						var val = fragmentParam.m_SpeAtk;
						return "特攻 " + CString.ChangeCommaNumberL(val);
					}

				case Method.SpecialDefence:
					{
						var val = fragmentParam.m_SpeDef;
						return "特防 " + CString.ChangeCommaNumberL(val);
					}

				case Method.Alphabetical:
				case Method.ID:
					int ID = 0;
					// Same rule as the character overload: the first three characters are skipped,
					// and a failed parse gives 0.
					int.TryParse(fragmentParam.m_Data.m_sBookID.Substring(3), out ID);
					return string.Format("ID {0}", ID);

				default:
					return "";
			}
		}

		/// <summary>
		/// Picks the second sort key that goes with a main key. isIgnoreOrder starts true and is
		/// cleared only for Level, HeroRank and Login; every other key falls back to ID with the
		/// flag left true.
		/// </summary>
		static public Method Get2ndCondition( Method method,out bool isIgnoreOrder )
		{
			isIgnoreOrder = true;

			switch ( method )
			{
				case Method.Level:
					isIgnoreOrder = false;
					return Method.Experience;

				case Method.HeroRank:
				case Method.Login:
					isIgnoreOrder = false;
					return Method.Level;

				default:
					return Method.ID;
			}
		}

		/// <summary>
		/// Picks the third key. Rarity, Get and the five stat keys fall to Experience with
		/// isIgnoreOrder true, Login falls to SpecialSkillLevel with it false, and every other key,
		/// Level included, falls to ID.
		/// </summary>
		static public Method Get3rdCondition( Method method,out bool isIgnoreOrder )
		{
			isIgnoreOrder = true;

			switch ( method )
			{
				case Method.Rarity:
				case Method.Get:
				case Method.Hp:
				case Method.PhysicalAttack:
				case Method.PhysicalDefence:
				case Method.SpecialAttack:
				case Method.SpecialDefence:
					return Method.Experience;

				case Method.Login:
					isIgnoreOrder = false;
					return Method.SpecialSkillLevel;

				default:
					return Method.ID;
			}
		}

		/// <summary>
		/// Awake must have run first, because this uses mButtons, mAnimation and mOkButton.
		/// </summary>
		public void Open(Usage usage, Method currentValue, CButton button, Action<Method> onEndCallback )
		{
			// Hides every sort button first and then turns on only the ones listed for this usage,
			// so buttons shown by an earlier Open don't stay visible.
			var content = transform.Find( "window/Content_Sort" );
			for( var i = 0; i < content.childCount; ++i ) {
				content.GetChild( i ).gameObject.SetActive( false );
            }

			var methods = mMethods[(int)usage];
			foreach( var m in methods ) {
				// mButtonNames is indexed by Method value; for example Method.Get, value 2, turns
				// on Btn_Get.
				content.Find( mButtonNames[(int)m] ).gameObject.SetActive( true );
			}

			gameObject.SetActive( true );
			mAnimation.PlayIn();
			// Idle keeps IsOpen true until the closing animation has finished.
			mSequence = Sequence.Idle;

			mResult = currentValue;
			// Kept so that Update can relabel this button with the final key; it may be null.
			mButtonComponent = button;

			mOnEndCallback = onEndCallback;

			// Has to come after the buttons are turned on, because _UpdateButtons skips inactive
			// ones.
			_UpdateButtons();
			mOkButton.SetHighlighted( false );
		}


		public bool IsOpen()
		{
			// True through both Idle and the closing Out phase.
			return mSequence != Sequence.Off;
		}


		public Method GetResult()
		{
			return mResult;
		}

		private void Awake()
		{
			mButtonControl = new Obdanor.Feature.CButtonCtr();
			mButtonControl.Initialize( gameObject.GetComponentInParent<Canvas>().transform as RectTransform );

			// 21 Method members minus Experience and Unassign gives 19 buttons, which matches the
			// 19 names and the 19 labels.
			mButtons = new CButton[System.Enum.GetNames( typeof(Method) ).Length -2]; // ExperienceとUnassignは選ぶボタンにない

			for ( var i = 0; i < mButtons.Length; ++i )
			{
				var buttonTf = transform.Find( "window/Content_Sort/"+mButtonNames[i] );
				mButtons[i] = mButtonControl.AddButton( mButtonNames[i], buttonTf.gameObject, _OnButton );

				mButtons[i].SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
				// Param i equals the Method value, and _OnButton casts it back to a Method.
				mButtons[i].SetParamInt( i );
				// Overwrites the static label table with the prefab's text, which GetString and
				// SetString then return.
				mButtonFaceStrings[i] = buttonTf.gameObject.GetComponentInChildren<TMP_Text>().text;
			}

			var okButtonObj = transform.Find( "window/Btn_Ok").gameObject;
			mOkButton = mButtonControl.AddButton( "Btn_Ok", okButtonObj, _OnButton );
			// -1 sets OK apart from every sort key, whose params run from 0 up.
			mOkButton.SetParamInt( -1 );
			// The back key passes null, and _OnButton returns at once on null, so the back key
			// neither closes the dialog nor changes the key.
			mOkButton.SetAndroidBackKey( () => _OnButton( null ) );

			mAnimation = new CAnimation( GetComponent<Animator>() );
			mAnimation.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );
		}

		/// <summary>
		/// Only Out needs work each frame: once the out-animation stops, the dialog is hidden and
		/// closed, and the caller is told the result.
		/// </summary>
		private void Update()
		{
			switch ( mSequence )
			{
				case Sequence.Out:
					if (mAnimation.IsPlaying() == false)
					{
						gameObject.SetActive(false);
						// Set to Off before the callback runs, so a callback that calls Open again
						// sets Idle and nothing here overwrites it.
						mSequence = Sequence.Off;

						if (mButtonComponent != null)
						{
							SetString(mButtonComponent, mResult);
						}

						if (mOnEndCallback != null)
						{
							mOnEndCallback(mResult);
						}
					}
					break;
			}

			// Runs every frame, so the button controller keeps handling input whether or not a
			// close is pending.
			mButtonControl.Update();
		}

		private void _OnButton( CButton btn )
		{
			if( btn == null ) {
				return;
			}

			// Presses during the closing animation are ignored, so the result can't change after
			// OK.
			if ( mSequence == Sequence.Out )
			{
				return;
			}

			var val = btn.GetParamInt();
			if( val == -1 ) {
				mAnimation.PlayOut();

				mSequence = Sequence.Out;
				CSound.PlaySE(10000);
				return;
			}

			// A key press only records the key and refreshes the highlights; the dialog stays open
			// until OK.
			mResult = (Method)val;
			_UpdateButtons();

			CSound.PlaySE(10002);
		}

		private void _UpdateButtons()
		{
			for( var i = 0; i < mButtons.Length; ++i ) {
				// Buttons hidden for this usage keep whatever switch state they had.
				if( mButtons[i].m_GameObj.activeSelf == false ) {
					continue;
                }
				var val = mButtons[i].GetParamInt();
				// Only the visible button whose param equals mResult is switched on; if that
				// button is hidden for this usage, none is on.
				mButtons[i].SetSwitch( val == (int)mResult );
			}
		}


		/// <summary>
		/// Off means hidden; Idle means open and taking presses; Out means the out-animation is
		/// playing while Update waits for it to end.
		/// </summary>
		enum Sequence
		{
			Idle,
			Out,
			Off,
		}


		/// <summary>
		/// One row per Usage, in enum order, listing the sort keys shown on that screen. Shared
		/// rows are the same array objects, so changing one changes every usage that points to it.
		/// </summary>
		Method[][]			mMethods = new Method[][] {
			new Method[] {
				// CharacterInventory
				Method.Level,
				Method.Rarity,
				Method.Get,
				Method.Intimacy,
				Method.SpecialSkillLevel,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
				Method.HpStrengthen,
				Method.PhysicalAttackStrengthen,
				Method.PhysicalDefenceStrengthen,
				Method.SpecialAttackStrendthen,
				Method.SpecialDefenceStrengthen,
			},
			_FragmentCommon, // FragmentInventory
			new Method[] {  // StrengthenCharacter
				Method.Level,
				Method.Rarity,
				Method.Get,
				Method.Intimacy,
				Method.SpecialSkillLevel,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
				Method.HpStrengthen,
				Method.PhysicalAttackStrengthen,
				Method.PhysicalDefenceStrengthen,
				Method.SpecialAttackStrendthen,
				Method.SpecialDefenceStrengthen,
			},
			_CharacterCommon, // StrengthenSkill
			_CharacterCommon, // Rebuild
			_CharacterCommon, // Extension
			_FragmentCommon, // StrengthenFragment
			_FragmentCommon, // MaterialFragment
			_FragmentCommon, // SellFragment
			new Method[] { // Party
				Method.Level,
				Method.Rarity,
				Method.Get,
				Method.Intimacy,
				Method.SpecialSkillLevel,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
				Method.HpStrengthen,
				Method.PhysicalAttackStrengthen,
				Method.PhysicalDefenceStrengthen,
				Method.SpecialAttackStrendthen,
				Method.SpecialDefenceStrengthen,
			},
			_FragmentCommon, // FragmentSetting
			new Method[] { // Guest
				Method.Level,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
				Method.Login,
			},
			new Method[] { // FriendList
				Method.Level,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
				Method.Login,
				Method.HeroRank,
			},
			new Method[] { // CharacterCollection
				Method.Rarity,
				Method.Alphabetical,
				Method.ID,
			},
			new Method[] { // FragmentCollection
				Method.Rarity,
				Method.Alphabetical,
				Method.ID,
			},
			new Method[] { // Search
				Method.Level,
				Method.Rarity,
				Method.Get,
				Method.Intimacy,
				Method.Hp,
				Method.PhysicalAttack,
				Method.PhysicalDefence,
				Method.SpecialAttack,
				Method.SpecialDefence,
			}
		};

		static Method[] _CharacterCommon = { // StrengthenSkill, Rebuild, Extension
			Method.Level,
			Method.Rarity,
			Method.Get,
			Method.Intimacy,
			Method.SpecialSkillLevel,
			Method.Hp,
			Method.PhysicalAttack,
			Method.PhysicalDefence,
			Method.SpecialAttack,
			Method.SpecialDefence,
		};

		static Method[] _FragmentCommon = { // FragmentInventory
			Method.Level,
			Method.Rarity,
			Method.Get,
			Method.Hp,
			Method.PhysicalAttack,
			Method.PhysicalDefence,
			Method.SpecialAttack,
			Method.SpecialDefence,
		};

		CButton[]			mButtons;
		Method				mResult;
		Obdanor.Feature.CButtonCtr			mButtonControl;

		/// <summary>
		/// Child names under window/Content_Sort that Awake and Open look up by Method value.
		/// </summary>
		string[]			mButtonNames = new string[] {
			"Btn_Lv",
			"Btn_Rarity",
			"Btn_Get",
			"Btn_Intimacy",
			"Btn_SpLv",
			"Btn_Hp",
			"Btn_Physical_Atk",
			"Btn_Physical_Def",
			"Btn_Special_Atk",
			"Btn_Special_Def",
			"Btn_Hp_Strengthen",
			"Btn_Physical_Atk_Strengthen",
			"Btn_Physical_Def_Strengthen",
			"Btn_Special_Atk_Strengthen",
			"Btn_Special_Def_Strengthen",
			"Btn_Alphabetical_Order",
			"Btn_ID",
			"Btn_Login",
			"Btn_Hero_Rank",
		}; // ※順番は列挙子に依存

		/// <summary>
		/// These are the labels until a dialog's Awake replaces them; the table is static, so the
		/// text from the last dialog to wake is shared by all.
		/// </summary>
		static string[] mButtonFaceStrings = new string[] { // ※順番は列挙子に依存
			"Lv順",
			"レアリティ順",
			"入手順",
			"親密度順",
			"必殺技Lv順",
			"HP順",
			"物攻順",
			"物防順",
			"特攻順",
			"特防順",
			"HP強化順",
			"物攻強化順",
			"物防強化順",
			"特攻強化順",
			"特防強化順",
			"50音順",
			"ID順",
			"ログイン順",
			"プレイヤーLV順",
		};

		CButton			mOkButton;
		/// <summary>
		/// Starts as Off, so IsOpen is false before the first Open.
		/// </summary>
		Sequence			mSequence = Sequence.Off;

		CAnimation		mAnimation;
		/// <summary>
		/// The caller's sort button, whose label is updated when the dialog closes.
		/// </summary>
		CButton			mButtonComponent;

		System.Action<Method>			mOnEndCallback;
	}

}
