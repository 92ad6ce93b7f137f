// Stand-in for Unity UI (Image, RawImage): not available here, so the game's scripts run on this plain version. Values are kept; nothing is drawn.
namespace UnityEngine.UI {
	public class Image : MaskableGraphic, ILayoutElement {
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] private Sprite m_Sprite;
		private Sprite m_OverrideSprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private bool m_PreserveAspect;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] private float m_FillAmount = 1.0f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

		// As Unity: the rect takes the sprite's size in pixels.
		public void SetNativeSize() {
			var s = overrideSprite;
			var rt = rectTransform;
			if (s == null || rt == null) return;
			rt.anchorMax = rt.anchorMin;
			// Unity divides by the image's pixelsPerUnit here; this stub uses the sprite's raw
			// pixel size.
			rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		}

		// As Unity: the preferred size is the sprite's size.
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0; } }
		/// <summary>
		/// Unity scales this by pixelsPerUnit and uses border size for Sliced and Tiled images;
		/// this stub uses the raw rect for every type.
		/// </summary>
		public virtual float preferredWidth { get { return overrideSprite == null ? 0 : overrideSprite.rect.width; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float preferredHeight { get { return overrideSprite == null ? 0 : overrideSprite.rect.height; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class RawImage : MaskableGraphic {
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public override Texture mainTexture { get { return m_Texture; } }
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}
}
