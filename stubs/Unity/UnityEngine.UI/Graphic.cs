// Stand-in for Unity UI (Graphic, MaskableGraphic, CanvasRenderer): not available here, so the game's scripts run on this plain version. Values are kept; nothing is drawn, so meshes are never built.
using UnityEngine.EventSystems;

namespace UnityEngine {
	public sealed class CanvasRenderer : Component {
		private Color m_Color = Color.white;
		private Material m_Material;
		private Texture m_Texture;
		public Color GetColor() { return m_Color; }
		public void SetColor(Color color) { m_Color = color; }
		public float GetAlpha() { return m_Color.a; }
		public void SetAlpha(float alpha) { m_Color.a = alpha; }
		public Material GetMaterial() { return m_Material; }
		public void SetMaterial(Material material, int index) { m_Material = material; }
		public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
	}
}

namespace UnityEngine.UI {
	public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

	// Stand-in helpers shared by the UI and TMP stand-ins.
	internal static class UIUtil {
		// Component lookup that never makes a blank (the stand-in's own lookups must not add any).
		public static T Find<T>(GameObject go) where T : class {
			T c;
			return go != null && go.TryGetComponent(out c) ? c : null;
		}

		// On scene content, the child at path (made blank when missing, as the stand-in does for a scene) with a T on
		// it, where Unity's default hierarchy for the control has it; elsewhere null.
		public static T BlankChild<T>(Component owner, string path) where T : Component {
			if (owner == null || !owner.gameObject.m_sceneContent) return null;
			var t = Engine.BlankPath(owner.transform, path);
			if (typeof(Transform).IsAssignableFrom(typeof(T))) return t as T;
			T c;
			if (!t.gameObject.TryGetComponent(out c)) c = t.gameObject.AddComponent<T>();
			return c;
		}

		// Character validation shared by InputField and TMP_InputField (by the validation's name), as Unity's Validate:
		// returns 0 when ch is refused.
		public static char Validate(string validation, string text, int pos, char ch) {
			switch (validation) {
				case "Digit": return ch >= '0' && ch <= '9' ? ch : (char)0;
				case "Integer":
					if (ch >= '0' && ch <= '9') return ch;
					return ch == '-' && pos == 0 && text.IndexOf('-') < 0 ? ch : (char)0;
				case "Decimal":
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
					return (ch == '.' || ch == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0 ? ch : (char)0;
				case "Alphanumeric":
					return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : (char)0;
				case "Name":
					return char.IsLetter(ch) || ch == ' ' || ch == '\'' ? ch : (char)0;
				case "EmailAddress":
					if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
					if (ch == '@' && text.IndexOf('@') == -1) return ch;
					return "!#$%&'*+-/=?^_`{|}~.".IndexOf(ch) != -1 ? ch : (char)0;
				default: return ch;
			}
		}

		// The text filter of InputField's and TMP_InputField's SetText, as Unity's: with a validator (onValidateInput, else
		// the named validation unless "None") each character goes through it (and the limit cuts the input first);
		// without one the limit cuts the text. text is written as it goes, as the field's own text is in Unity.
		public static void FilterText(ref string text, string value, int characterLimit, System.Func<string, int, char, char> onValidateInput, string validation) {
			if (value == null) value = "";
			value = value.Replace("\0", string.Empty);
			if (onValidateInput != null || validation != "None") {
				text = "";
				System.Func<string, int, char, char> validatorMethod = onValidateInput ?? ((t, i, c) => Validate(validation, t, i, c));
				int charactersToCheck = characterLimit > 0 ? Mathf.Min(characterLimit, value.Length) : value.Length;
				for (int i = 0; i < charactersToCheck; ++i) {
					char c = validatorMethod(text, text.Length, value[i]);
					if (c != 0) text += c;
				}
			}
			else {
				text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
			}
		}
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour {
		private static Material s_DefaultUI;
		public static Material defaultGraphicMaterial {
			get { if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")); return s_DefaultUI; }
		}

		protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		private CanvasRenderer m_CanvasRenderer;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer {
			get {
				if (m_CanvasRenderer == null && !gameObject.TryGetComponent(out m_CanvasRenderer)) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
				return m_CanvasRenderer;
			}
		}
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material material {
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
		}
		public virtual Material materialForRendering {
			get {
				var mat = material;
				foreach (var m in GetComponents<IMaterialModifier>()) mat = m.GetModifiedMaterial(mat);
				return mat;
			}
		}
		public virtual Texture mainTexture { get { return null; } }

		public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		protected virtual void UpdateMaterial() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

		// Cross fades act on the CanvasRenderer colour, as in Unity; with nothing drawn they finish at once.
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
			var c = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, canvasRenderer.GetAlpha());
			canvasRenderer.SetColor(c);
		}
	}

	public abstract class MaskableGraphic : Graphic, IMaterialModifier {
		[SerializeField] private bool m_Maskable = true;
		public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
		public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
		public virtual void RecalculateMasking() { SetMaterialDirty(); }
	}
}
