/*
 * Holds the character IDs from a server response and, when opened, shows one OK dialog per
 * character telling that the character has left the party, one dialog after another. SetResponse
 * stores the IDs, and Open consumes them once and runs _Open as a coroutine.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Home
{
	using SelbeDex;
using SelbeDex.Json;

	/// <summary>
	/// 開催終了に伴うキャラクター離脱通知
	/// </summary>
	public class CEventRemoveNotification
	{
		private static string[] mCharacterIDs = null;

		public static void SetResponse(JsonNode json)
		{
			if(json != null && json.KeyIsValid("character_id"))
			{
				mCharacterIDs = CJsonNodeCtr.GetStringList(json, "character_id");
			}
			else
			{
				// A missing key or a null response leaves an empty array, so HasRemoveCharacter
				// reports false.
				mCharacterIDs = System.Array.Empty<string>();
			}
		}

		public static bool HasRemoveCharacter() => mCharacterIDs != null && mCharacterIDs.Length > 0;

		public static void Open()
		{
			if(!HasRemoveCharacter()) { return; }

			var ids = new List<string>(mCharacterIDs);
			// Clearing the IDs before the coroutine starts means a second Open does nothing until
			// SetResponse runs again.
			mCharacterIDs = null;

			CSystem.CoroutineStart(_Open(ids));
		}

		private static IEnumerator _Open(List<string> ids)
		{
			// メッセージデータ取得
			string title = "仮加入キャラが離脱しました";
			string body = "仮加入状態であった\n{0}は\nイベント期間内に正式加入条件を\n満たすことができなかったたため、\nパーティから離脱しました。\n\n※該当キャラが装備していたフラグメントは\n自動的に外れています。";
			DNetworkInfoData dNetworkInfoData = DNetworkInfo.GetData("SYS_401");
			// Master data under this key replaces the built-in title and body, and the body's {0}
			// receives the character name.
			if (dNetworkInfoData != null)
			{
				title = dNetworkInfoData.m_sInfoTitle;
				body = dNetworkInfoData.m_sInfoMessage;
			}

			// ダイアログとスクロールビューのサイズ調整
			var dlgRoot = CDialogMgr.GetDialogRoot();
			var window = dlgRoot.Find("window") as RectTransform;
			var view = dlgRoot.Find("window/Scroll View") as RectTransform;
			float baseWindowH = window.sizeDelta.y;
			float baseViewportH = view.sizeDelta.y;
			// The shared dialog window and its scroll view are both made 100 taller for every
			// dialog in the loop, and restored once the loop ends.
			window.sizeDelta = new Vector2(window.sizeDelta.x, baseWindowH + 100f);
			view.sizeDelta = new Vector2(view.sizeDelta.x, baseViewportH + 100f);

			foreach (var id in ids)
			{
				bool dialog = true;
				var data = DCharacter.GetData(id);
				if(data != null)
				{
					var chara = DCharacterSetting.GetData(data.m_sCharaSetID[0]);
					if(chara != null)
					{
						var text = string.Format(body, chara.m_sName);
						new CDialog(CDialog.EType.OK, title, text, (CDialog d) => { dialog = false; });
						// Waiting for the OK callback before moving on keeps only one dialog open
						// at a time. IDs with no character or setting data are skipped without a
						// dialog.
						yield return new WaitWhile(() => dialog);
					}
				}
			}

			window.sizeDelta = new Vector2(window.sizeDelta.x, baseWindowH);
			view.sizeDelta = new Vector2(view.sizeDelta.x, baseViewportH);
		}
	}
}
