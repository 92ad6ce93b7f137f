// Stand-in for Unity UI (VertexHelper, UIVertex: mesh building for graphics): not available here, so the game's scripts run on this plain version. Vertices are kept; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public struct UIVertex {
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;
		public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
	}
}

namespace UnityEngine.UI {
	public class VertexHelper {
		private readonly List<UIVertex> m_Verts = new List<UIVertex>();
		private readonly List<int> m_Indices = new List<int>();

		public int currentVertCount { get { return m_Verts.Count; } }
		public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
		public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 }); }
		public void AddVert(UIVertex v) { m_Verts.Add(v); }
		public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
	}
}
