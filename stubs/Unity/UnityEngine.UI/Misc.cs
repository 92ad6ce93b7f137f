// Stand-in for Unity UI (Mask, RectMask2D, GraphicRaycaster, CanvasScaler): not available here, so the game's scripts run on this plain version. Values are kept; nothing is drawn or masked.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class Mask : UIBehaviour {
		[SerializeField] private bool m_ShowMaskGraphic = true;
		public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class RectMask2D : UIBehaviour {
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	// Hits come only from host/ (HostInput), so the raycaster finds nothing itself.
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster {
		public override Camera eventCamera { get { return null; } }
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}

	/// <summary>
	/// Unlike Unity, where the scaler writes a scale factor to the Canvas on each update, this stub
	/// only stores these settings and never applies them.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	[DisallowMultipleComponent]
	public class CanvasScaler : UIBehaviour {
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		[SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ScaleFactor = 1;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField] protected float m_MatchWidthOrHeight;

		public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}
}
