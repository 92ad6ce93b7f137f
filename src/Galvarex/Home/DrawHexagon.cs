/*
 * Draws a six-point radar chart as a UI mesh. Init copies a center, three rings of six points each
 * and their colors into fixed arrays, and OnPopulateMesh rebuilds the mesh from them. Vertex 0 is
 * the center, 1–6 are the fill points with their own colors, 7–12 are the outline in the line
 * color, and 13–18 are the outer ring in the anti color. The triangles form a fan from the center
 * to the outer ring, a fan from the center to the fill points, and a band of quads between the
 * fill points and the outline.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	/// <summary>
	/// 六角グラフの描画.
	/// </summary>
	public class DrawHexagon : MaskableGraphic
	{
		// Variables.
		//=========================================================================
		  private Vector2[]	m_Points	= new Vector2[6];

		  /// <summary>
		  /// These are paired by index with m_Points, and the border band runs between each pair.
		  /// </summary>
		  private Vector2[]	m_Outlines	= new Vector2[6];

		  private Vector2[]	m_Antis		= new Vector2[6];

		  private Vector2	m_CenterPoint	= new Vector2();

		  private Color		m_CenterColor	= Color.clear;

		  /// <summary>
		  /// There is one color per fill point, and the colors blend across each fill triangle.
		  /// </summary>
		  private Color[]	m_FillColor	= new Color[6];

		  private Color		m_LineColor		= Color.clear;

		  private Color		m_AntiColor		= Color.clear;
		//=========================================================================

		/// <summary>
		/// 初期化処理.
		/// 座標情報を指定する
		/// </summary>
		/// <param name="center"></param>
		/// <param name="points"></param>
		/// <param name="outlines"></param>
		/// <param name="antis"></param>
		public void Init(Vector2 center, Vector2[] points, Vector2[] outlines, Vector2[] antis, Color center_color, Color[] fill_color, Color line_color, Color anti_color)
		{
            m_CenterPoint = center;
            m_CenterColor = center_color;

            // Exactly six entries are copied, so every input array needs at least six elements.
            // Later changes to the caller's arrays do not reach the mesh.
            for (int i = 0; i < m_Points.Length; i++)
			{
                m_Points[i] = points[i];
                m_Outlines[i] = outlines[i];
                m_Antis[i] = antis[i];
                m_FillColor[i] = fill_color[i];

            }
            m_LineColor		= line_color;
            m_AntiColor		= anti_color;
		}

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Cleared on every rebuild, because the triangle indices below depend on this exact
            // vertex insertion order.
            vh.Clear();

            UIVertex v = UIVertex.simpleVert;
            
            //Center
            v.color		= m_CenterColor;
            v.position	= m_CenterPoint;
            vh.AddVert(v);

            //外周
            for (var i = 0; i < m_Points.Length; i++)
            {
                v.color = m_FillColor[i];
                v.position = m_Points[i];
                vh.AddVert(v);
            }
            v.color = m_LineColor;

            //フチ
            for (var i = 0; i < m_Outlines.Length; ++i)
            {
                v.position = m_Outlines[i];
                vh.AddVert(v);
            }
            v.color = m_AntiColor;
            
            //エイリアス
            for (var i = 0; i < m_Antis.Length; ++i)
            {
                v.position = m_Antis[i];
                vh.AddVert(v);
            }
            
            for (int i = 0; i < m_Antis.Length; ++i)
            {
                // The outer-ring vertices start at 13, and index1 wraps from 19 back to 13, so i =
                // 5 gives triangle (0, 18, 13).
                int index0 = i + 13;
                int index1 = index0 + 1;

                if (13 + m_Antis.Length <= index1)
                {
                    index1 = 13;
                }

                vh.AddTriangle(0, index0, index1);
            }

            for (var i = 0; i < m_Points.Length; i++)
            {
                int index0 = i + 1;
                int index1 = index0 + 1;

                // When index1 reaches 7 it wraps to 1, so i = 5 gives triangle (0, 6, 1).
                if (m_Points.Length < index1)
                {
                    index1 = 1;
                }

                vh.AddTriangle(0, index0, index1);
            }

            // 三角形の頂点描写.
            //Side1
            vh.AddTriangle(1, 7, 8);
            // Each side is a quad made of fill points i and i+1 and outline points i+6 and i+7,
            // split into two triangles.
            vh.AddTriangle(1, 8, 2);

            //Side2
            vh.AddTriangle(2, 8, 9);
            vh.AddTriangle(2, 9, 3);

            //Side3
            vh.AddTriangle(3, 9, 10);
            vh.AddTriangle(3, 10, 4);

            //Side4
            vh.AddTriangle(4, 10, 11);
            vh.AddTriangle(4, 11, 5);

            //Side5
            vh.AddTriangle(5, 11, 12);
            vh.AddTriangle(5, 12, 6);

            //Side6
            vh.AddTriangle(6, 12, 7);
            // Side 6 closes the band by joining point 6 and outline 12 back to point 1 and outline
            // 7.
            vh.AddTriangle(6, 7, 1);
        }
    }
}
