/*
 * Switches the child "img_on" against its sibling "img_off"; a missing child is skipped.
 */
using UnityEngine;

namespace Galvarex.Home
{
	public class CIndicator : MonoBehaviour
	{
		private GameObject mOnNode;
		private GameObject mOffNode;

		private void Awake()
		{
			mOnNode = transform.Find("img_on")?.gameObject;
			mOffNode = transform.Find("img_off")?.gameObject;
		}

		public void Check(bool sw)
		{
			mOnNode?.SetActive(sw);
			mOffNode?.SetActive(!sw);
		}
	}
}
