/*
 * Shows a paged guide dialog built from master-data image names and remembers which guides have
 * already been shown. Create looks up the guide, drops empty image names, loads the dialog prefab
 * under the GameManager scene's SafeArea and calls Init, which sizes the scroll content, clones
 * one page per image and marks the guide visited. A coroutine downloads the guide's asset bundle,
 * fills the first page and plays the in-animation. Update then fills one page per frame while
 * opening, drives scrolling and buttons when idle, and on close waits for the out-animation before
 * cleanup. Visited IDs live in a static set loaded lazily from a JSON save file.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Galvarex.Game
{
	public class CGuideWindow : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Visited guide IDs shared by every window and the static helpers; null until LoadVisit
		/// first runs.
		/// </summary>
		public static HashSet<string> mVisitedGuides;
		SelbeDex.CAnimation mAnimation;
		Obdanor.Feature.CButtonCtr mButtonControl;
		string[] mImages;
		/// <summary>
		/// Sprites loaded by _Setup, kept so ReleaseTextures can unload them once the window
		/// closes.
		/// </summary>
		List<Sprite> mTextures = new();
		string mGuideID;
		/// <summary>
		/// Index of the next page _Setup fills; once it reaches mImages.Length every page has its
		/// sprite.
		/// </summary>
		int mCurrentProcIndex;
		Sequence mSequence;
		System.Action mOnEnd;
		CPageScrollController mPageScroll;

		static string SaveFileName => CGameDefine.SAVE_DATA_DIRECTORY + "/Guide.savedata";

		public static CGuideWindow Create(string guide_id, System.Action onEnd = null)
		{
			Galvarex.MD.DGeneralGuideData md_data = Galvarex.MD.DGeneralGuide.GetData(guide_id);
			// Returns null, and creates no window, when the guide ID has no master data or when
			// every image entry is empty.
			if (md_data == null)
			{
				return null;
			}

			List<string> images = new();
			foreach (string s in md_data.m_sGuideImg)
			{
				if (!string.IsNullOrEmpty(s))
				{
					images.Add(s);
				}
			}
			if (images.Count == 0)
			{
				return null;
			}

			var gameManager = System.Array.Find(UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameManager").GetRootGameObjects(), g => g.name == "GameManager");
			// The dialog is parented under the SafeArea of the GameManager scene's root object
			// named GameManager.
			Transform parent = gameManager.transform.Find("Canvas_MissionNotify/SafeArea");

			var this_obj = SelbeDex.CResource.LoadPrefab(
				"Prefabs/OutGame/Help_Guide/Window_Dialg_Guide.prefab", 
				"Window_Dialog_Guide", 
				parent, 
				SelbeDex.UtDefine.EAssetBundleType.UI).AddComponent<CGuideWindow>();
			
			this_obj.Init(guide_id, images.ToArray(), onEnd);
			return this_obj;
		}

		/// <summary>
		/// True only when the guide exists, its first-display flag is set and its ID is not yet in
		/// the visited set.
		/// </summary>
		public static bool IsFirstBoot(string guide_id)
		{
			Galvarex.MD.DGeneralGuideData md_data = Galvarex.MD.DGeneralGuide.GetData(guide_id);
			if (md_data == null)
			{
				return false;
			}

			if (!md_data.m_b1stTransDispFlag)
			{
				// No check
				return false;
			}

			if (mVisitedGuides == null)
			{
				LoadVisit();
			}
			return !mVisitedGuides.Contains(guide_id);
		}

		static void LoadVisit()
		{
			string saveData = SelbeDex.CFile.Load(SelbeDex.CFile.EAccessType.Persisten, SaveFileName, true);
			mVisitedGuides = new();

			// A missing or empty save leaves the set empty, so every flagged guide counts as
			// unvisited.
			if (!string.IsNullOrEmpty(saveData))
			{
				CVisitedGuide ids = JsonUtility.FromJson<CVisitedGuide>(saveData);
				foreach (string id in ids.visitedIds)
				{
					mVisitedGuides.Add(id);
				}
			}
		}

		static void SaveVisit(string guide_id)
		{
			if (mVisitedGuides == null)
			{
				LoadVisit();
			}

			// An already visited ID returns early without writing; otherwise the whole set is
			// rewritten.
			if (mVisitedGuides.Contains(guide_id))
			{
				return;
			}
			mVisitedGuides.Add(guide_id);
			CVisitedGuide ids = new();
			// JsonUtility does not serialize a HashSet, so the IDs are copied into an array,
			// giving JSON such as {"visitedIds":["a","b"]}.
			ids.visitedIds = new string[mVisitedGuides.Count];
			int curIndex = 0;
			foreach(string id in mVisitedGuides)
			{
				ids.visitedIds[curIndex++] = id;
			}

			string saveData = JsonUtility.ToJson(ids);
			SelbeDex.CFile.Save(SelbeDex.CFile.EAccessType.Persisten, SaveFileName, saveData, true, true);
		}

		public static void ClearVisit()
		{
			// Only the file is removed; a set already loaded into mVisitedGuides stays in memory.
			if (SelbeDex.CFile.IsExist(SelbeDex.CFile.EAccessType.Persisten, SaveFileName))
			{
				SelbeDex.CFile.Remove(SelbeDex.CFile.EAccessType.Persisten, SaveFileName);
			}
		}

		void Init(string guide_id, string[] images, System.Action onEnd)
		{
			mGuideID = guide_id;
			mOnEnd = onEnd;

			// ボタン制御初期化.
			mImages = images;
			mAnimation = new SelbeDex.CAnimation(this.GetComponent<Animator>());
			mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
			mButtonControl = new Obdanor.Feature.CButtonCtr();
			mButtonControl.Initialize(this.gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

			// ヘルプの拡張.
			RectTransform content = transform.Find("Scroll View/Viewport/Content") as RectTransform;
			var scrollviewTransform = (transform.Find("Scroll View") as RectTransform);
			float width = scrollviewTransform.sizeDelta.x;
			Vector2 size = content.sizeDelta;
			// Content width is the viewport width times the page count, e.g. 3 images in a
			// 600-wide view gives 1800.
			size.x = width * images.Length;
			content.sizeDelta = size;

			// The template at child 0 counts as a page: with one existing child and 3 images, 2
			// clones are made.
			int createCount = images.Length - content.childCount;
			mButtonControl.AddButton("close", content.GetChild(0).Find("Btn_Close_Short").gameObject, _OnClose).SetAndroidBackKey(() => { _OnClose(null); });
			for (int i = 0; i < createCount; i++)
			{
				Transform child = Instantiate(content.GetChild(0).gameObject, content).transform as RectTransform;

				mButtonControl.AddButton("close", child.Find("Btn_Close_Short").gameObject, _OnClose).SetAndroidBackKey(() => { _OnClose(null); });
			}

			// The guide is marked visited when the window is built, before it is shown or closed.
			SaveVisit(guide_id);

			// Init.
			mSequence = Sequence.Wait;
			// The window stays hidden, with its animator off and alpha 0, until _SetupAssetBundles
			// finishes; CBtnTapNg is set back to false there.
			mAnimation.m_Animator.enabled = false;
			GetComponent<CanvasGroup>().alpha = 0;
			StartCoroutine(_SetupAssetBundles());

			CBtnTapNg.Set(true);
		}

		System.Collections.IEnumerator _SetupAssetBundles()
		{
			List<string> assetBundles = new List<string>();
			assetBundles.Add(mGuideID + ".arc");
			// The bundle named after the guide ID plus ".arc" is downloaded before it is opened.
			yield return Galvarex.DL.CAssetDownloader.SceneDownload(assetBundles);
			foreach (string name in assetBundles)
			{
				CheckOpenAssetBundle(name);
			}

			RectTransform content = transform.Find("Scroll View/Viewport/Content") as RectTransform;

			// スクロールの初期化
			mCurrentProcIndex = 0;
			// Page 0 is filled before the page scroller is built; the rest are filled one per
			// frame in Update.
			_Setup();
			mPageScroll = new CPageScrollController(mButtonControl, content, transform.Find("PageIndicator"), transform.Find("Cursor_Swipe"), mImages.Length);
			mPageScroll.SetTouchableArea(transform.Find("Scroll View") as RectTransform);

			// 初期設定が終わったので見えるようにする
			mAnimation.m_Animator.enabled = true;
			mAnimation.PlayIn();

			CBtnTapNg.Set(false);
			mSequence = Sequence.Open;
		}

		void Update()
		{
			switch (mSequence)
			{
				case Sequence.Open:
				{
					// ページをセットアップする
					_Setup();

					// ページ全部の用意が出来てアニメーション終わったらアイドルへ.
					if (mAnimation.IsPlaying() == false && mCurrentProcIndex >= mImages.Length)
					{
						mSequence = Sequence.Idle;
						mPageScroll.EnableScroll(true);
					}
				}
				break;

				case Sequence.Idle:
				{
					// スクロールとボタンの状態を更新する
					mPageScroll.UpdateScrollPosition();
					mButtonControl.Update();
				}
				break;

				case Sequence.Close:
				{
					// UIをアニメーションが終わるまで消さない.
					if (mAnimation.IsPlaying() == false)
					{
						// The callback runs first, then the sprites are unloaded and the object
						// destroyed.
						mOnEnd?.Invoke();
						ReleaseTextures();
						Destroy(gameObject);
					}
				}
				break;
			}
		}

		void _Setup()
		{
			if (mCurrentProcIndex >= mImages.Length)
			{
				return;
			}

			Transform content = transform.Find("Scroll View/Viewport/Content").GetChild(mCurrentProcIndex);

			var tex = SelbeDex.CResource.LoadSprite("Assets/Galvarex/GALVAREX-Banner/GuideImages/" + mImages[mCurrentProcIndex] + ".png");
			if(tex != null)
			{
				mTextures.Add(tex);
			}
			// The sprite is assigned even when loading returned null.
			content.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = tex;

			// Only the last page shows its close button, e.g. with 3 images only page index 2.
			content.Find("Btn_Close_Short")?.gameObject.SetActive(mCurrentProcIndex == mImages.Length - 1);

			++mCurrentProcIndex;
		}

		void _OnClose(Obdanor.Feature.CButton btn)
		{
			if (mSequence != Sequence.Idle)
			{
				return;
			}

			// Closing is ignored unless the window is idle and the scroller is on the last page.
			if (mPageScroll.mContentsCount - 1 != mPageScroll.mCurrentIndex)
			{
				return;
			}

			CSound.PlaySE(10001);

			mSequence = Sequence.Close;

			// OutWindow.
			mAnimation.PlayOut();
		}

		void ReleaseTextures()
		{
			foreach (var tex in mTextures)
			{
				if (tex.texture != null)
                {
					Resources.UnloadAsset(tex.texture);
				}
				Resources.UnloadAsset(tex);
			}
			mTextures.Clear();
		}


		// ---------------------------------------------------------------
		// Internal.
		// ---------------------------------------------------------------

		enum Sequence
		{
			Wait,
			Open,
			Idle,
			Close,
		};

		[System.Serializable]
		public class CVisitedGuide
		{
			public string[] visitedIds = new string[0];
		}
	}
}
