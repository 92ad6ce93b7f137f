using UnityEngine;

namespace Galvarex.Adv
{
	/// <summary>
	/// Stretches a window that sits inside the safe area over the whole root canvas, so its
	/// background also covers the area outside the safe area.
	/// </summary>
	public class CCanvasFit : MonoBehaviour
	{
		void Start()
		{
			RectTransform rt = transform as RectTransform;
			Canvas canvas = GetComponentInParent<Canvas>();
			if (rt == null || canvas == null)
			{
				return;
			}
			RectTransform root = canvas.rootCanvas.transform as RectTransform;
			rt.anchorMin	= new Vector2(0.5f, 0.5f);
			rt.anchorMax	= new Vector2(0.5f, 0.5f);
			rt.sizeDelta	= root.rect.size;
			rt.position		= root.position;
		}
	}
}
