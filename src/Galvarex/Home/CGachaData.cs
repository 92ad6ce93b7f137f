/*
 * Models a gacha screen's data: the prizes returned by a draw, the buttons used to pay for a draw,
 * and the content that groups those buttons for one gacha. CGachaPrize.CreatePrizes turns a draw
 * response into prizes, pairing each character with its possession ID and bonus items from the
 * response's character lists. Each prize then resolves its asset bundle, detail sprite and icon
 * from master data by its type. CGachaContent builds its CGachaButton array from master gacha data
 * and derives its ticket or item ID and pickup list from it. Each button picks its button and
 * confirm prefabs and checks whether the player can pay, and GetPrefab or GetConfirmPrefab can
 * switch IsEnough over to counting tickets.
 */
using System;
using System.Collections.Generic;
using Galvarex.Game;
using SelbeDex.Json;

namespace Galvarex.Home
{

/// <summary>
/// One drawn prize; its type comes from the first character of its rarity ID, and that type selects
/// the master data table every lookup below uses.
/// </summary>
public class CGachaPrize
{
	public enum Type
	{
		Chara,
		Fragment,
		Item,
		Unassign,
	}

	public Type mType;
	public string mID;
	public long mCount = 1;
	public long mOp = 0;
	public string mRarity  = "";
	public string mBonusID;
	public string mBonusCount;
	public string mPossessionID = "";
	public int mSpecialLevel = 0;
	public bool mIsNew = false;
	public (string, long)[] mItems = System.Array.Empty<(string, long)>();
	public UnityEngine.Sprite mDetailImage;

	/// <summary>
	/// Priority given to ranks with no table entry, to any rank outside the tables, and to any
	/// failed lookup.
	/// </summary>
	private const int OutOfOrder = 100;

	/// <summary>
	/// Indexed by fragment rarity rank, so only ranks 3 to 5 get real values.
	/// </summary>
	private static int[] fragmentPriorities = new int[]
	{
		OutOfOrder,
		OutOfOrder,
		OutOfOrder,
		6,
		4,
		3
	};
	/// <summary>
	/// Indexed by character rarity rank; together with the fragment table it gives character rank 5
	/// the value 1, character rank 4 the value 2, fragment rank 5 the value 3, fragment rank 4 the
	/// value 4, character rank 3 the value 5 and fragment rank 3 the value 6.
	/// </summary>
	private static int[] characterPriorities = new int[]
	{
		OutOfOrder,
		OutOfOrder,
		OutOfOrder,
		5,
		2,
		1
	};

	public int Priority
	{
		get
		{
			// A missing master record or a rank above 5 throws, and the catch turns that into
			// OutOfOrder, so the getter never throws for these types.
			switch (mType)
			{
			case Type.Chara:
				try
				{
					var rank = MD.DCharacterRarity.GetData(MD.DCharacter.GetData(mID).m_sRarityID).GetRank();
					return characterPriorities[rank];
				}
				catch (System.Exception e)
				{
					return OutOfOrder;
				}
			case Type.Fragment:
				try
				{
					var rank = MD.DFragmentRarity.GetData(MD.DFragment.GetData(mID).m_sRarity).GetRank();
					return fragmentPriorities[rank];
				}
				catch (System.Exception e)
				{
					return OutOfOrder;
				}
			default:
				return OutOfOrder;
			}
		}
	}

	public string Rarity
	{
		get { return mRarity; }
	}
	
	/// <summary>
	/// rarity_id must not be empty, because its first character is read at once: 'c' gives Chara,
	/// 'f' Fragment, 'i' Item, and any other letter leaves Unassign.
	/// </summary>
	public CGachaPrize( string rarity_id, string object_id )
	{
		mID     = object_id;
		mRarity = rarity_id;

		mType = Type.Unassign;
		if (mRarity[0] == 'c')
		{
			mType = Type.Chara;
		}
		else if (mRarity[0] == 'f')
		{
			mType = Type.Fragment;
		}
		else if (mRarity[0] == 'i')
		{
			mType = Type.Item;
		}
	}

	/// <summary>
	/// With no "lottery" key the result is empty; otherwise there is one prize per lottery entry,
	/// kept in response order.
	/// </summary>
	public static List<CGachaPrize> CreatePrizes(JsonNode json)
	{
		var result = new List<CGachaPrize>();

		if (json.KeyIsValid("lottery"))
		{
			var lottery = json["lottery"];

			for (int i = 0; i < lottery.Count; ++i)
			{
				var current = lottery[i];

				var prize = new CGachaPrize(current["category"].GetString(), current["id"].GetString());
				prize.mIsNew = current["is_new"].GetBool();

				// Character bonus items come from the response's new_characters lists rather than
				// from the entry itself, and are filtered by this entry's obtain value.
				if (prize.mType == Type.Chara)
				{
					var obtain = current["obtain"].GetInt();
					prize.mItems       = _GrabObtainItems(json, prize.mID, obtain);
					// The special level is capped at 5, so an obtain value of 7 gives level 5.
					prize.mSpecialLevel = Math.Min(5, obtain);
					prize.mPossessionID = GetCharacterPossessionID(prize.mID, json);
				}
				else
				{
					// Reset so a non-list or empty "item" node still leaves a zero-length array.
					prize.mItems = System.Array.Empty<(string, long)>();
				
					var itemsJson = current["item"];	
					if (itemsJson.IsList() && itemsJson.Count > 0)
					{
						prize.mItems = new (string, long)[itemsJson.Count];
						for (int item=0; item < itemsJson.Count; ++item)
						{
							prize.mItems[item].Item1 = itemsJson[item]["id"].GetString();
							prize.mItems[item].Item2 = itemsJson[item]["number"].GetLong();
						}
					}
					
					if (current.KeyIsValid("possession_id"))
					{
						prize.mPossessionID = current["possession_id"].GetString();
					}
				}

				result.Add(prize);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns the possession ID from the first "after" record whose character_id matches, checking
	/// "new" before "update", or an empty string when nothing matches.
	/// </summary>
	private static string GetCharacterPossessionID(string cid, JsonNode json)
	{
		if ( !json.KeyIsValid("new_characters") )
		{
			return "";
		}

		var characters = json["new_characters"];

		if ( characters.KeyIsValid("new") )
		{
			var n = characters["new"];
			for (int i=0; i<n.Count; ++i)
			{
				var after = n[i]["after"];
				if ( after != null && after["character_id"].GetString() == cid )
				{
					return after["possession_id"].GetString();
				}
			}
		}
		if ( characters.KeyIsValid("update") )
		{
			var n = characters["update"];
			for (int i=0; i<n.Count; ++i)
			{
				var after = n[i]["after"];
				if ( after != null && after["character_id"].GetString() == cid )
				{
					return after["possession_id"].GetString();
				}
			}
		}

		return "";
	}

	/// <summary>
	/// Gathers matching items from "new" and then from "update"; "update" is only read once "new"
	/// exists and is a list.
	/// </summary>
	private static (string, long)[] _GrabObtainItems(JsonNode json, string chrid, int obtain_count)
	{
		var result = new List<(string, long)>();

		var characters = json["new_characters"];
		if (characters == null) return result.ToArray();

		var n = characters["new"];
		if (n == null) return result.ToArray();

		if (!n.IsList()) return result.ToArray();

		_GetObtainItems(n, chrid, obtain_count, ref result);

		var u = characters["update"];
		if (u == null) return result.ToArray();
		if (!u.IsList()) return result.ToArray();
		
		_GetObtainItems(u, chrid, obtain_count, ref result);
		return result.ToArray();
	}
	/// <summary>
	/// Adds items from each entry whose "after" character matches chrid; an entry's "item" and
	/// "obtain" lists are paired by index, so obtain [1, 2, 2] with items [A, B, C] and
	/// obtain_count 2 adds B and C.
	/// </summary>
	private static void _GetObtainItems(JsonNode _json, string chrid, int obtain_count, ref List<(string, long)> result)
	{
		if (!_json.IsList()) return;
		for (int i = 0; i < _json.Count; ++i)
		{
			var json = _json[i];
			var after = json["after"];
			if (after == null) continue;
			if (after["character_id"].GetString() != chrid) continue;

			var items = json["item"];
			// When a matching entry has a missing or non-list node, or lists of different lengths,
			// the whole scan ends here and later entries are not read.
			if (items == null) return;
			if (!items.IsList()) return;
			var obtains = json["obtain"];
			if (obtains == null) return;
			if (!obtains.IsList()) return;

			if (obtains.Count != items.Count) return;

			for (int j = 0; j < json["item"].Count; ++j)
			{
				if (obtains[j].GetInt() == obtain_count)
				{
					(string, long) rr;
					rr.Item1 = items[j]["id"].GetString();
					rr.Item2 = items[j]["number"].GetLong();
					result.Add(rr);
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty string for Unassign; fragment and item names are the master image or icon
	/// name with ".arc" added.
	/// </summary>
	public string GetAssetBundleName()
	{
		switch ( mType )
		{
		case Type.Chara:
			{
				var common      = Galvarex.Game.CGameDefine.ECharaAssetBundle.Illust;
				return Galvarex.Game.CGameWork.GetCharaAssetBundleName( common, mID, 0 );
			}
		case Type.Fragment:
			{
				var data = MD.DFragment.GetData(mID);
				return data.m_sImage +".arc";
			}
		case Type.Item:
			{
				MD.DItemSettingData data = MD.DItemSetting.GetData(mID);
				return data.m_sIcon +".arc";
			}
		default:
			return "";
		}
	}
	/// <summary>
	/// An Unassign prize opens nothing.
	/// </summary>
	public void OpenAssetBundle( CAssetBundleCollectorMonoBehaviour collector )
	{
		switch ( mType )
		{
		case CGachaPrize.Type.Chara:
			collector.OpenCharacterImageAssetBundle( Galvarex.MD.DCharacter.GetData(mID), 0 );
			break;
		case CGachaPrize.Type.Fragment:
			collector.OpenFragmentImageAssetBundle( Galvarex.MD.DFragment.GetData(mID) );
			break;
		case CGachaPrize.Type.Item:
			collector.OpenItemIconAssetBundle( Galvarex.MD.DItemSetting.GetData(mID) );
			break;
		}
	}

	/// <summary>
	/// Caches the sprite, so repeated calls load once; a failed load is swallowed and leaves null,
	/// so the next call tries again.
	/// </summary>
	public UnityEngine.Sprite LoadDetailImage()
	{
		if ( mDetailImage != null )
		{
			return mDetailImage;
		}

		switch ( mType )
		{
			case CGachaPrize.Type.Chara:
				try
				{
					mDetailImage = BustupPositioning.LoadSpriteCreateForSpriteRenderer(mID, 0);
				}
				catch (System.Exception e)
				{
				}
				break;
			case CGachaPrize.Type.Fragment:
				try
				{
					var data         = MD.DFragment.GetData(mID);
					mDetailImage = SelbeDex.CResource.LoadSprite( data.m_sImage + "/" + data.m_sImage + "_detail.png", SelbeDex.UtDefine.EAssetBundleType.Fragment );
				}
				catch (System.Exception e)
				{
				}
				break;
			case CGachaPrize.Type.Item:
				try
				{
					MD.DItemSettingData data = MD.DItemSetting.GetData(mID);
					mDetailImage         = SelbeDex.CResource.LoadSprite( "Item/" + data.m_sIcon + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				}
				catch (System.Exception e)
				{				
				}
				break;
		}

		return mDetailImage;
	}
	public void UnloadDetailImage()
	{
		if ( mDetailImage == null )
		{
			return;
		}

		// Character sprites are destroyed while fragment and item sprites are unloaded as assets;
		// clearing the field lets LoadDetailImage load a fresh sprite next time.
		switch ( mType )
		{
		case CGachaPrize.Type.Chara:
			UnityEngine.GameObject.Destroy(mDetailImage);
			break;
		case CGachaPrize.Type.Fragment:
		case CGachaPrize.Type.Item:
			UnityEngine.Resources.UnloadAsset(mDetailImage);
			break;
		}
		mDetailImage = null;
	}

	/// <summary>
	/// Fills node with a 160x160 reward icon for the prize's type and does nothing for Unassign.
	/// </summary>
	public void SetupIcon( UnityEngine.Transform node )
	{
		switch ( mType )
		{
		case Type.Chara:
			{
				MD.DCharacterData data = MD.DCharacter.GetData(mID);
				CIconUtility.ChangeRewardToChara160x160(node, data, 0, 0, false, mIsNew);
			}
			break;
		case Type.Fragment:
			{
				MD.DFragmentData data  = MD.DFragment.GetData(mID);
				CIconUtility.ChangeRewardToFragment160x160(node, data, false, false, mIsNew);
			}
			break;
		case Type.Item:
			{
				MD.DItemSettingData data = MD.DItemSetting.GetData(mID);
				CIconUtility.ChangeRewardToItem160x160(node, data);
			}
			break;
		}
	}

	/// <summary>
	/// Any rarity ID not starting with 'i' must have at least three characters, since its third
	/// character is compared with '3'.
	/// </summary>
	public bool IsSkippable()
	{
		if ( mRarity[0] == 'i' )
		{
			return true;	// ガチャ素材は当然スキップできる。
		}

		if ( mRarity[2] <= '3' )
		{
			return true;
		}

		return false;
	}
}



/// <summary>
/// One draw option of a gacha, which pairs a gacha entry from master data with its parent record
/// and a currency type.
/// </summary>
public class CGachaButton
{
	public enum Currency
	{
		Unassign,
		None,
		IllusionStone,
		PaidStone,
		FreeStone,
		Fp,
		Op,
		Item,
	}

	public Currency mCurrencyType;
	public bool     mEnable;
	/// <summary>
	/// Set by GetPrefab or GetConfirmPrefab when a single illusion-stone draw can be paid with
	/// tickets; IsEnough then counts tickets instead of stones.
	/// </summary>
	public bool     mChangeTicket = false;
	/// <summary>
	/// Cleared by the CGachaContent constructor to hide a button.
	/// </summary>
	public bool     mDisp = true;

	public MD.DGachaCommonData.CGacha		mData;
	public MD.DGachaCommonData				mParentData;


	/// <summary>
	/// A single illusion-stone draw becomes a ticket button only when the player holds at least
	/// m_iTicketNum tickets; otherwise it falls through to the default image prefab.
	/// </summary>
	public string GetPrefab( out string itemid )
	{
		itemid = "";
		if ( mCurrencyType == Currency.IllusionStone && mData.m_iCount == 1 && !string.IsNullOrEmpty( mParentData.m_sTicket ) )
		{
			if ( CGameWork.GetItemCount( mParentData.m_sTicket ) >= mData.m_iTicketNum )
			{
				mChangeTicket = true;
				itemid        = mParentData.m_sTicket;
				return "Btn_Ticket_01.prefab";
			}
		}
		else if ( mCurrencyType == Currency.Item )
		{
			itemid = mData.m_sCCyID;
		}
		else if ( mCurrencyType == Currency.None && !string.IsNullOrEmpty( mParentData.m_sTicket ) )
		{
			itemid = mParentData.m_sTicket;
			return "Btn_Ticket_01.prefab";
		}

		// Falls back to the rare button prefab when no button image is set.
		if ( string.IsNullOrEmpty( mData.m_sBtnImg ) )
		{
			return "Btn_Rare_01.prefab";
		}
		return mData.m_sBtnImg +".prefab";
	}

	/// <summary>
	/// Checks ticket cases first, then the currency; Fp picks the free dialog only when the price
	/// is 0, and the last return covers Unassign.
	/// </summary>
	public string GetConfirmPrefab( out string itemid )
	{
		itemid = "";
		if ( mCurrencyType == Currency.IllusionStone && mData.m_iCount == 1 && !string.IsNullOrEmpty( mParentData.m_sTicket ) )
		{
			if ( CGameWork.GetItemCount( mParentData.m_sTicket ) >= mData.m_iTicketNum )
			{
				mChangeTicket = true;
				itemid        = mParentData.m_sTicket;
				return "Window_Dialog_Gacha_Ticket_Confirm.prefab";
			}
			return "Window_Dialog_Gacha_Rare_Confirm.prefab";
		}
		else if ( mCurrencyType == Currency.Item )
		{
			itemid = mData.m_sCCyID;
			return "Window_Dialog_Gacha_Ticket_Confirm.prefab";
		}
		else if ( mCurrencyType == Currency.None && !string.IsNullOrEmpty( mParentData.m_sTicket ) )
		{
			itemid = mParentData.m_sTicket;
			return "Window_Dialog_Gacha_Ticket_Confirm.prefab";
		}

		if ( mCurrencyType == Currency.Fp )
		{
			if ( mData.m_iPrice == 0 )
			{
				return "Window_Dialog_Gacha_Free_Confirm.prefab";
			}
			else
			{
				return "Window_Dialog_Gacha_Friend_Confirm.prefab";
			}
		}
		else if ( mCurrencyType == Currency.Op )
		{
			itemid = MD.DConstDef.GetString("op_id", "");
			return "Window_Dialog_Gacha_Ticket_Confirm.prefab";
		}
		else if ( mCurrencyType == Currency.PaidStone || mCurrencyType == Currency.FreeStone || mCurrencyType == Currency.IllusionStone )
		{
			return "Window_Dialog_Gacha_Rare_Confirm.prefab";
		}

		return "Window_Dialog_Gacha_Ticket_Confirm.prefab";
	}

	/// <summary>
	/// Unknown strings give Unassign, which IsEnough always treats as not enough.
	/// </summary>
	public static Currency CurrencyFromString( string str )
	{
		switch ( str )
		{
		case "ills":	return Currency.IllusionStone;
		case "pills":	return Currency.PaidStone;
		case "fills":	return Currency.FreeStone;
		case "fp":		return Currency.Fp;
		case "op":		return Currency.Op;
		case "item":	return Currency.Item;
		case "none":	return Currency.None;
		}
		return Currency.Unassign;
	}
	/// <summary>
	/// IllusionStone may spend all three stone balances while FreeStone excludes paid stones: with
	/// price 300, 100 paid, 50 extra and 200 game stones, IllusionStone passes on 350 but FreeStone
	/// fails on 250.
	/// </summary>
	public bool IsEnough()
	{
		switch ( mCurrencyType )
		{
		case Currency.None:
			// A None currency with no ticket set costs nothing.
			if ( !string.IsNullOrEmpty( mParentData.m_sTicket ) )	return mData.m_iTicketNum <= CGameWork.GetItemCount( mParentData.m_sTicket );
			return true;
		case Currency.IllusionStone:
			if ( mChangeTicket ) return mData.m_iTicketNum <= CGameWork.GetItemCount( mParentData.m_sTicket );
			return mData.m_iPrice <= CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
		case Currency.PaidStone:
			return mData.m_iPrice <= CGameWork.m_PlayerData.m_PaidStones;
		case Currency.FreeStone:
			return mData.m_iPrice <= CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
		case Currency.Fp:
			return mData.m_iPrice <= CGameWork.m_PlayerData.m_FriendPoints;
		case Currency.Op:
			return mData.m_iPrice <= CGameWork.m_PlayerData.m_Coins;
		case Currency.Item:
			return mData.m_iPrice <= CGameWork.GetItemCount( mData.m_sCCyID );
		}
		return false;
	}
	public bool IsNeedShop()
	{
		switch ( mCurrencyType )
		{
		case Currency.IllusionStone:	return true;
		case Currency.PaidStone:		return true;
		case Currency.FreeStone:		return true;
		}
		return false;
	}
}



// 内容

public class CGachaContent
{
	/// <summary>
	/// For a step-up gacha, this is the ID of the chosen step's common gacha rather than of the
	/// group.
	/// </summary>
	public string			mGachaID;
	public MD.DGachaGroupData	mGachaGroup;
	public MD.DGachaCommonData	mData;
	public CGachaButton[]		mButtons;
	/// <summary>
	/// Ticket or item ID taken from the parent ticket or, failing that, from the first button whose
	/// currency yields one.
	/// </summary>
	public string				mTicketOrItem = "";
	public string[]				mPickups;
	public bool					mIsStepupCommon;
	public MD.DGachaStepUpData	mGachaStepup;
	public int					mStepupIndex;

	/// <summary>
	/// Falls back to the gacha ID with "_top" added when no top image is set, and is empty without
	/// master data.
	/// </summary>
	public string mPrefabName
	{
		get
		{
			if ( mData == null )
			{
				return "";
			}
			if ( string.IsNullOrEmpty( mData.m_sTopImg ) )
			{
				return mGachaID + "_top";
			}
			return mData.m_sTopImg;
		}
	}
	/// <summary>
	/// Always false.
	/// </summary>
	public bool mNeedDisplayPeriod
	{
		get
		{
			return false;
		}
	}
	public string mPeriod
	{
		get
		{
			// Formats the group's end date as month/day, a weekday taken from the array by
			// DayOfWeek with Sunday at index 0, then a zero-padded time, so hour 9 and minute 5
			// print as 09:05.
			System.DateTime     end_date = SelbeDex.CTime.GetDate( mGachaGroup.m_sEndDate, System.DateTime.Now );
			string[] weeks = new string[]{ "日", "月", "火", "水", "木", "金", "土" };
			return string.Format("{0}/{1}（{2}）{3:00}:{4:00}", end_date.Month, end_date.Day, weeks[(int)end_date.DayOfWeek], end_date.Hour, end_date.Minute);
		}
	}

	/// <summary>
	/// Step-up form: stepup_index picks the step's common gacha, and only that gacha's first entry
	/// becomes a button, always enabled.
	/// </summary>
	public CGachaContent( string gr_id, string stepup_id, int stepup_index )
	{
		mIsStepupCommon = true;
		mStepupIndex    = stepup_index;
		mGachaGroup     = MD.DGachaGroup.GetData(gr_id);
		mGachaStepup    = MD.DGachaStepUp.GetData(stepup_id);
		mGachaID        = mGachaStepup.m_GachaCommon[mStepupIndex].m_sGachaID;
		mData           = MD.DGachaCommon.GetData(mGachaID);
		
		mButtons                 = new CGachaButton[1];
		mButtons[0]              = new CGachaButton();
		mButtons[0].mCurrencyType = CGachaButton.CurrencyFromString( mData.m_Gacha[0].m_sCCySet );
		mButtons[0].mData         = mData.m_Gacha[0];
		mButtons[0].mParentData   = mData;
		mButtons[0].mEnable      = true;

		// Must follow the button setup, since both helpers read mData and the ticket helper also
		// reads mButtons.
		_SetupTicketOrItem();
		_SetupPickup();
	}
	/// <summary>
	/// The parent's ticket wins; otherwise buttons are checked in order, and the first one giving a
	/// non-empty ID ends the loop.
	/// </summary>
	private void _SetupTicketOrItem()
	{
		mTicketOrItem = mData.m_sTicket;
		if ( string.IsNullOrEmpty( mTicketOrItem ) )
		{
			for (int i=0; i<mButtons.Length; ++i)
			{
				switch ( mButtons[i].mCurrencyType )
				{
				case CGachaButton.Currency.Item:
					mTicketOrItem = mButtons[i].mData.m_sCCyID;
					break;
				case CGachaButton.Currency.Fp:
					mTicketOrItem = Galvarex.MD.DConstDef.GetString("friendpoint_id", "");
					break;
				case CGachaButton.Currency.Op:
					mTicketOrItem = Galvarex.MD.DConstDef.GetString("op_id", "");
					break;
				}
				if ( !string.IsNullOrEmpty( mTicketOrItem ) )
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Drops null and empty slots, so mPickups may be shorter than the master array.
	/// </summary>
	private void _SetupPickup()
	{
		var plist = new List<string>();
		for (int i=0; i<mData.m_sPickupChara.Length; ++i)
		{
			if ( !string.IsNullOrEmpty( mData.m_sPickupChara[i] ) )
			{
				plist.Add( mData.m_sPickupChara[i] );
			}
		}

		mPickups = plist.ToArray();
	}

	/// <summary>
	/// index[i] picks the master gacha entry for button i and enable[i] its enabled state, so
	/// enable needs at least as many elements as index.
	/// </summary>
	public CGachaContent( string gr_id, string common_id, int[] index, bool[] enable, bool bDebug = false )
	{
		mIsStepupCommon = false;
		mGachaID 		= common_id;
		mGachaGroup     = MD.DGachaGroup.GetData(gr_id);
		mData           = MD.DGachaCommon.GetData(common_id);
		
		mButtons = new CGachaButton[index.Length];
		for ( int i=0; i<mButtons.Length; ++i )
		{
			mButtons[i]                  = new CGachaButton();
			mButtons[i].mCurrencyType    = CGachaButton.CurrencyFromString( mData.m_Gacha[index[i]].m_sCCySet );
			mButtons[i].mData            = mData.m_Gacha[index[i]];
			mButtons[i].mParentData      = mData;
			mButtons[i].mEnable          = enable[i];
		}

		// A friend gacha whose third of three buttons is enabled shows only that button.
		if ( mData.m_sType == "FRIEND" && mButtons.Length == 3 && mButtons[2].mEnable )
		{
			mButtons[0].mDisp = false;
			mButtons[1].mDisp = false;
		}

		_SetupTicketOrItem();
		_SetupPickup();
	}

	/// <summary>
	/// True when any button uses a stone currency.
	/// </summary>
	public bool IsStone()
	{
		foreach ( CGachaButton btn in mButtons )
		{
			if ( btn.mCurrencyType == CGachaButton.Currency.FreeStone 
			  || btn.mCurrencyType == CGachaButton.Currency.PaidStone 
			  || btn.mCurrencyType == CGachaButton.Currency.IllusionStone )
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// True only when every button uses paid stones; with no buttons the set is empty and the
	/// result is false.
	/// </summary>
	public bool IsOnlyPaidStone()
	{
		var hash = new HashSet<CGachaButton.Currency>();
		foreach ( CGachaButton btn in mButtons )
		{
			hash.Add( btn.mCurrencyType );
		}
		return hash.Count == 1 && hash.Contains( CGachaButton.Currency.PaidStone );
	}
	/// <summary>
	/// Same test as IsOnlyPaidStone, for free stones.
	/// </summary>
	public bool IsOnlFreeStone()
	{
		var hash = new HashSet<CGachaButton.Currency>();
		foreach ( CGachaButton btn in mButtons )
		{
			hash.Add( btn.mCurrencyType );
		}
		return hash.Count == 1 && hash.Contains( CGachaButton.Currency.FreeStone );
	}
}



}
