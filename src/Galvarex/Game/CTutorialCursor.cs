/*
 * Points a tutorial at one UI object. It gives the target its own sorting canvas so the target
 * draws above a darkening mask, optionally adds a circle or box highlight frame sized from the
 * target, and adds an animated cursor on the chosen side. The mask is a clone of the GameManager
 * scene's tutorial mask image; it starts transparent and fades in to the requested alpha. Fade
 * stores the current mask alpha in mAlpha, which SetFilterAlpha starts from and Deactivate hands
 * to FadeOut before the clone is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SelbeDex;
using System.Collections;
using Obdanor.Feature;
using System.Linq;

namespace Galvarex.Game {
	public class CTutorialCursor : MonoBehaviour {

		public enum FrameType {
			None,
			Circle,
			Box,
		}

		public enum Position {
			Top,
			Left,
			Bottom,
			Right,
		}

		/// <summary>
		/// Leaving mType at its default None loads no frame. mSizeOffset is added to the target's
		/// size, and mPositionOffset becomes the frame's anchored position.
		/// </summary>
		public class FrameDescription {
			public FrameType	mType;
			public Vector2		mSizeOffset			= Vector2.zero;
			public Vector2		mPositionOffset		= Vector2.zero;

			public static FrameDescription NewDescription(FrameType type, Vector2 size, Vector2 pos) {
				return new FrameDescription(){mType = type, mSizeOffset = size, mPositionOffset = pos };
			}
		}

		/// <summary>
		/// Record whether Activate added the Canvas and the raycaster, so Deactivate removes only
		/// components it created.
		/// </summary>
		private bool						mAddCanvas			= false;
		private bool						mAddGraphicRaycaster	= false;
		private GameObject					mCursor				= null;
		private GameObject					mFrame				= null;
		private Canvas						mCanvas				= null;
		private GraphicRaycaster			mGraphicRaycaster	= null;
		private SelbeDex.CAnimation		mAnimation			= null;
		private Vector2						mOffset				= Vector2.zero;
		private Image						mTutorialMask		= null;
		private Position					mPosition			= Position.Top;
		private FrameDescription			mAddittonalFrame	= null;

		/// <summary>
		/// Reuses a CTutorialCursor already on the target or adds one, then sets it up. A null
		/// target returns null and does nothing.
		/// </summary>
		public static CTutorialCursor Activate(GameObject target, Position pos = Position.Top, Vector2? additionalOffset = null, float alpha = 0.5f, FrameDescription frameDesc = null) {
			if(target == null) return null;

			var component = target.GetComponent<CTutorialCursor>();
			if(component == null) {
				component	= target.AddComponent<CTutorialCursor>();
			}

			component.Activate(pos, additionalOffset, alpha, frameDesc);

			return component;
		}

		public static CTutorialCursor Activate(CButton target, Position pos = Position.Top, Vector2? additionalOffset = null, float alpha = 0.5f, FrameDescription frameDesc = null) {
			if(target == null || target.m_GameObj == null) return null;

			return Activate(target.m_GameObj, pos, additionalOffset, alpha, frameDesc);
		}
	
		/// <summary>
		/// Lowers the mask alpha over eight frames, from 7/8 of a down to zero, then destroys the
		/// mask object. Example: a = 0.5 gives 0.4375, 0.375, ..., 0.0625, 0. A null image ends the
		/// coroutine at once.
		/// </summary>
		private static IEnumerator FadeOut(Image image, float a) {
			if(image == null) yield break;
			for(int i = 7; i >= 0; i--) {
				var alpha = a * (i / 8.0f);
				image.color = new Color(0, 0, 0, alpha);
				yield return null;
			}

			Destroy(image.gameObject);
		}

		private void Activate(Position pos, Vector2? additonalOffset, float alpha, FrameDescription frameDesc) {
			var rectTransform		= transform as RectTransform;

			mOffset = additonalOffset == null ? Vector2.zero : additonalOffset.GetValueOrDefault();
			mAlpha	= alpha;

			mAddittonalFrame	= frameDesc;
			if(mAddittonalFrame == null) {
				mAddittonalFrame = new FrameDescription();
			}

			// Canvasの取得
			mCanvas = GetComponent<Canvas>();
			if(mCanvas == null) {
				mCanvas		= gameObject.AddComponent<Canvas>();
				mAddCanvas	= true;
			}

			// Raycasterの取得
			mGraphicRaycaster = GetComponent<GraphicRaycaster>();
			if(mGraphicRaycaster == null) {
				mGraphicRaycaster = gameObject.AddComponent<GraphicRaycaster>();
				mAddGraphicRaycaster = true;
			}

			// overrideSorting lets this canvas use its own priority instead of its parent's, which
			// lifts the target above the mask.
			mCanvas.overrideSorting = true;
			CCanvasOrder.SetPriority(mCanvas, CCanvasOrder.EPriority.Home_Support_Diagram);

			// フレームをロード
			switch(mAddittonalFrame.mType) {
				case FrameType.Circle:
					mFrame = CResource.LoadPrefab("Tutorial_Frame_Circle.prefab", "TutorialFrame", transform, UtDefine.EAssetBundleType.UI_Common);
					break;
				case FrameType.Box:
					mFrame = CResource.LoadPrefab("Tutorial_Frame.prefab", "TutorialFrame", transform, UtDefine.EAssetBundleType.UI_Common);
					break;
			}

			// Example: a 200x80 target with a size offset of (20, 20) gets a 220x100 frame.
			if(mFrame != null) {
				// ロードしたフレームにサイズを適用
				var defaultSize = (transform as RectTransform).sizeDelta;
				((mFrame.transform as RectTransform)).sizeDelta = defaultSize + mAddittonalFrame.mSizeOffset;
				((mFrame.transform as RectTransform)).anchoredPosition3D = new Vector3(mAddittonalFrame.mPositionOffset.x, mAddittonalFrame.mPositionOffset.y, 0);
			}

			// カーソルをロード
			mCursor = CResource.LoadPrefab("Tutorial_Cursor.prefab", "TutorialCursor", transform, UtDefine.EAssetBundleType.UI_Common);

			mAnimation = new CAnimation(mCursor.gameObject.GetComponent<Animator>(), false);

			// Only Top and Bottom place the cursor, and only they use mOffset; Right and Left just
			// pick an animation. Example: a 200x80 target with offset (0, 10) puts the cursor at
			// (100, 10) for Top and (100, -70) for Bottom.
			switch(pos) {
				case Position.Top:
					mAnimation.Play("Tutorial_Cursor_1", -1, float.NegativeInfinity);
					var rect = mCursor.transform as RectTransform;
					rect.anchoredPosition3D	= new Vector3(rectTransform.sizeDelta.x * 0.5f + mOffset.x, mOffset.y, 0);

					break;
				case Position.Right:
					mAnimation.Play("Tutorial_Cursor_2", -1, float.NegativeInfinity);
					break;
				case Position.Bottom:
					mAnimation.Play("Tutorial_Cursor_3", -1, float.NegativeInfinity);
					((mCursor.transform as RectTransform)).anchoredPosition3D = new Vector3(rectTransform.sizeDelta.x * 0.5f + mOffset.x, (mOffset.y - rectTransform.sizeDelta.y), 0);
					break;
				case Position.Left:
					mAnimation.Play("Tutorial_Cursor_4", -1, float.NegativeInfinity);
					break;
			}
			// Stored so SetArrow can replay the same animation.
			mPosition = pos;

			var scene = SceneManager.GetSceneByName("GameManager");
			if(scene.IsValid()) {
				var core = scene.GetRootGameObjects().FirstOrDefault(g => g.name == "GameManager");
				var tutMask = core?.transform.Find("Canvas_TutorialMask")?.GetChild(0);

				if(tutMask != null) {
					// The clone is made beside the original, so the scene's own mask object is not
					// changed. It starts fully transparent and is faded in by the Fade call below.
					var clone = Instantiate(tutMask, tutMask.parent);
					mTutorialMask = clone?.GetComponent<Image>();
					if(mTutorialMask != null) {
						CCanvasOrder.SetPriority(mTutorialMask.gameObject.GetComponentInParent<Canvas>(), CCanvasOrder.EPriority.Home_SerialCode_Dialog);
						mTutorialMask.gameObject.SetActive(true);
						mTutorialMask.color = new Color(0, 0, 0, 0);
					}
				}
			}

			CoroutineHandler.StartStaticCoroutine(Fade(0.0f, alpha, 8));
		}

		public void Deactivate() {
			if(mAddGraphicRaycaster) { Destroy(mGraphicRaycaster); }
			if(mAddCanvas) { Destroy(mCanvas); }

			Destroy(mCursor);
			if(mFrame != null) { Destroy(mFrame); }

			// The current alpha is passed by value, so the fade-out starts from wherever the mask
			// is now.
			var tmp = mAlpha;
			CoroutineHandler.StartStaticCoroutine(FadeOut(mTutorialMask, tmp));
		}

		/// <summary>
		/// Showing the arrow restarts the animation for the side stored at activation. Hiding it
		/// only deactivates the cursor object.
		/// </summary>
		public void SetArrow(bool sw) {
			mCursor?.SetActive(sw);

			if(sw) {
				switch(mPosition) {
					case Position.Top:
						mAnimation.Play("Tutorial_Cursor_1", -1, float.NegativeInfinity);
						break;
					case Position.Right:
						mAnimation.Play("Tutorial_Cursor_2", -1, float.NegativeInfinity);
						break;
					case Position.Bottom:
						mAnimation.Play("Tutorial_Cursor_3", -1, float.NegativeInfinity);
						break;
					case Position.Left:
						mAnimation.Play("Tutorial_Cursor_4", -1, float.NegativeInfinity);
						break;
				}
			}
		}

		public void SetFrame(bool sw) {
			mFrame?.SetActive(sw);
		}

		/// <summary>
		/// With overrideSorting off, the canvas falls back to its parent's ordering, so the target
		/// no longer draws above the mask.
		/// </summary>
		public void SetInteractable(bool sw) {
			mCanvas.overrideSorting = sw;
		}

		/// <summary>
		/// Runs on this component's own StartCoroutine, which Unity stops if this object is
		/// destroyed or deactivated. The fade starts from the current mAlpha.
		/// </summary>
		public void SetFilterAlpha(float alpha, int frame = 8) {
			StartCoroutine(Fade(mAlpha, alpha, frame));
		}

		/// <summary>
		/// Sets an absolute anchored position, replacing the side placement and offset applied in
		/// Activate.
		/// </summary>
		public void SetCursorAnchoredPosition(Vector2 offset) {
			((mCursor.transform as RectTransform)).anchoredPosition3D = new Vector3(offset.x, offset.y, 0);
		}

		/// <summary>
		/// Current mask alpha, rewritten at every Fade step and read by SetFilterAlpha and
		/// Deactivate.
		/// </summary>
		private float		mAlpha = 0.5f;
		/// <summary>
		/// Moves the alpha linearly from start to end, one step per frame. The first step is
		/// already 1/frame of the way and the last equals end. A frame count of 0 becomes 1, a
		/// single jump to end. Example: 0 to 0.5 over 8 frames gives 0.0625, 0.125, ..., 0.5.
		/// </summary>
		private IEnumerator Fade(float start, float end, int frame) {
			if(frame == 0) frame = 1;
			for(int i = 1; i <= frame; i++) {
				float t = i / (float)frame;	
				mAlpha = (end - start) * t + start;
				mTutorialMask.color = new Color(0, 0, 0, mAlpha);
				yield return null;
			}
		}
	}
}
