/*
 * Scene component for the collection screen. SceneSetting records which of the four sub-libraries
 * to open and queues the Library home mode with WaitNetworkRequest, which fetches that
 * sub-library's book data first. Start creates the chosen sub-library under the SafeArea of the
 * base canvas, waits until it reports IsEnd, then clears the boot mode and parameter. Update ticks
 * the shared button controller every frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Numerics;
using Cinemachine;
using SelbeDex;
using Obdanor.Feature;
using Galvarex.Home;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using JsonNode = SelbeDex.Json.JsonNode;

namespace Galvarex.Home
{
	/// 図鑑
	public class CLibrary : CAssetBundleCollectorMonoBehaviour
	{
		public enum Mode {
			Character,
			Fragment,
			Product,
			Story,
			Unassign
		};
		/// <summary>
		/// Static so it lasts from SceneSetting until Start reads it; it stays set while a
		/// sub-library is open, which OnReturn relies on.
		/// </summary>
		public static Mode mBootMode = Mode.Unassign;
		public static string mBootParam = "";
		private static CLibrary mInstance;

		[HideInInspector] public CButtonCtr mButtonControl;
		[SerializeField] public Transform mCanvasBase;		// ベースキャンバス
		[SerializeField] public Transform mCanvasDialog;	// ダイアログキャンバス
		private CStoryLibrary mStoryLibrary;

		public static void SceneSetting(Mode mode, bool debugAllOn = false)
		{
			mBootMode = mode;
			CHomeMode.SetNextMode(CHomeMode.EMode.Library, WaitNetworkRequest);
		}

		public static IEnumerator WaitNetworkRequest(CHomeMode.CParamater p)
		{
			// Waits for any request in flight before sending the one for the mode, then waits
			// again until it completes; Unassign sends nothing.
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			switch(mBootMode) {
				case Mode.Character:
				CNetworkRequest.ReqApiBookCharacter();
				break;

				case Mode.Fragment:
				CNetworkRequest.ReqApiBookFragment();
				break;

				case Mode.Product:
				CNetworkRequest.ReqApiBookOpus();
				break;

				case Mode.Story:
				CNetworkRequest.ReqApiBookStory();
				break;
			}
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
		}

		private IEnumerator Start()
		{
			// The static OnReturn reaches this instance through mInstance.
			mInstance = this;
			CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.Dialog);
			var footer = mCanvasBase.Find("SafeArea");

			mButtonControl = new CButtonCtr();
			mButtonControl.Initialize(mCanvasBase as RectTransform);
			switch(mBootMode) {
				case Mode.Character: {
					CCharacterLibrary characterLibrary = CCharacterLibrary.Create(this, footer);
					// Returning early here also skips the reset of mBootMode and mBootParam below.
					if(characterLibrary == null) yield break;
					yield return new WaitUntil(() => characterLibrary.IsEnd());
				}
				break;

				case Mode.Fragment: {
					CFragmentLibrary fragmentLibrary = CFragmentLibrary.Create(this, footer);
					if(fragmentLibrary == null) yield break;
					yield return new WaitUntil(() => fragmentLibrary.IsEnd());
				}
				break;

				case Mode.Product: {
					CProductLibrary productLibrary = CProductLibrary.Create(this, footer, mBootParam);
					if(productLibrary == null) yield break;
					yield return new WaitUntil(() => productLibrary.IsEnd());
				}
				break;

				case Mode.Story: {
					CStoryLibrary storyLibrary = CStoryLibrary.Create(this, footer);
					if(storyLibrary == null) yield break;
					yield return new WaitUntil(() => storyLibrary.IsEnd());
				}
				break;

				default: {
					yield return null;
				}
				break;
			}

			// Reset only after the sub-library ends, so the next visit must call SceneSetting
			// again.
			mBootMode = Mode.Unassign;
			mBootParam = "";
		}

		private void Update()
		{
			mButtonControl.Update();
		}

		public static void OnReturn()
		{
			// Only Story mode is handled: it re-shows the base canvas, fades back in if the screen
			// is not clear, restores the footer canvas and signals StorySelect that a script has
			// returned.
			if(mBootMode == Mode.Story) {
				mInstance.mCanvasBase.gameObject.SetActive(true);	// storyはHomeモードのままで移行しているため戻るときにアクティブにしておく
				if(CFade.GetAlpha() != 0.0f) {
					CFade.FadeIn(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.5f);
				}
				CHome.SetCanvasActive(CHome.CANVAS_FOOTER);
				StorySelect.OnReturn();
			}
		}
	}// class CLibrary
}
