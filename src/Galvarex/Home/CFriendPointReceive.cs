/*
 * Turns the friend-point reward in a server JSON response into a SupportDescription, keeps it in a
 * static slot, and later shows it in a support bonus dialog. SetNetworkResponse has to run before
 * Open. It replaces the slot only when points were earned, so a response with zero points leaves
 * an earlier pending reward in place. Open parents the dialog under Canvas_Dialog of the
 * GameManager scene, hands the data to a CSupportInformationWindow and then clears the slot.
 * IsExist lets callers check for a pending reward first.
 */
using System;
using System.Collections.Generic;
using SelbeDex;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Home
{
	public class SupportDescription
	{
		/// <summary>
		/// Keys are the type ids written by SetNetworkResponse: type_all, the eight base types and
		/// type_extend.
		/// </summary>
		public Dictionary<string, long> mEachTypePoints = new Dictionary<string, long>();

		public long mSupportCount;
		public long mTakenFriendPoint;
		public long mCurrentFriendPoint;
		public bool mIsClipped;

		/// <summary>
		/// Zero points earned counts as empty, the same as null.
		/// </summary>
		public static bool IsNullOrEmpty(SupportDescription desc) {
			if (desc == null) {
				return true;
			}

			return desc.mTakenFriendPoint == 0;
		}
	}

	public class CFriendPointReceive
	{
		/// <summary>
		/// Holds one pending reward. Open shows it and clears it.
		/// </summary>
		public static SupportDescription mSupportData;

		public static bool IsExist()
		{
			return !SupportDescription.IsNullOrEmpty(CFriendPointReceive.mSupportData);
		}

		/// <summary>
		/// A null json, or one without a "friend_points" key, leaves mSupportData unchanged.
		/// </summary>
		public static void SetNetworkResponse(JsonNode json)
		{
			if (json != null && json.KeyIsValid("friend_points"))
			{
				var friendPointsNode = json["friend_points"];
				var desc = new SupportDescription();

				desc.mEachTypePoints["type_all"] = friendPointsNode["type_all"].GetLong();
				desc.mEachTypePoints["type_braver"] = friendPointsNode["type_braver"].GetLong();
				desc.mEachTypePoints["type_shooter"] = friendPointsNode["type_shooter"].GetLong();
				desc.mEachTypePoints["type_penetrator"] = friendPointsNode["type_penetrator"].GetLong();
				desc.mEachTypePoints["type_mystic"] = friendPointsNode["type_mystic"].GetLong();
				desc.mEachTypePoints["type_strider"] = friendPointsNode["type_strider"].GetLong();
				desc.mEachTypePoints["type_crusher"] = friendPointsNode["type_crusher"].GetLong();
				desc.mEachTypePoints["type_trickstar"] = friendPointsNode["type_trickstar"].GetLong();
				desc.mEachTypePoints["type_ignite"] = friendPointsNode["type_ignite"].GetLong();
				// Stored under "type_extend" but read from the JSON key "type_extra".
				desc.mEachTypePoints["type_extend"] = friendPointsNode["type_extra"].GetLong();
				// These two values are copied from the response as they are; nothing here reads
				// them.
				desc.mIsClipped = friendPointsNode["is_clipped"].GetBool();
				desc.mSupportCount = friendPointsNode["support_count"].GetLong();

				var friendPointNode = friendPointsNode["friend_point"];

				// The after value is the player's new total, kept for display.
				desc.mCurrentFriendPoint = friendPointNode["after"].GetLong();
				// Points earned is after minus before, for example 1200 minus 1000 gives 200.
				desc.mTakenFriendPoint = desc.mCurrentFriendPoint - friendPointNode["before"].GetLong();

				// 獲得したフレンドポイントが0なら報酬はないので
				if (SupportDescription.IsNullOrEmpty(desc) == false) {
					CFriendPointReceive.mSupportData = desc;
				}
			}
		}

		public static void Open()
		{
			// With nothing to show, the character-removal notice may be shown instead. Both are
			// never opened from the same call.
			if (SupportDescription.IsNullOrEmpty(CFriendPointReceive.mSupportData) == true) {
				if (CEventRemoveNotification.HasRemoveCharacter() == true)
				{
					CEventRemoveNotification.Open();
				}
				return;
			}

			var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameManager");
			var canvas = Array.Find<GameObject>(scene.GetRootGameObjects(), delegate (GameObject g)
				{
					return g.name == "GameManager";
				}).transform.Find("Canvas_Dialog");

			var objectName = "Window_Dialog_Support_Bonus";
			// The dialog prefab is loaded from the UI_LoginBonus asset bundle type and placed
			// under the dialog canvas.
			var popup = CResource.LoadPrefab("Window_Dialog_Support_Bonus.prefab", objectName, canvas,
				UtDefine.EAssetBundleType.UI_LoginBonus);
			var w = popup.AddComponent<CSupportInformationWindow>();
			// The data is passed before the slot is cleared, so the window gets the reward even
			// though the static reference becomes null.
			w.Open(CFriendPointReceive.mSupportData);

			//サポートデータクリア
			 CFriendPointReceive.mSupportData = null;
		}
	}
}
