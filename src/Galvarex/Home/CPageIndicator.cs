/*
 * Keeps max page dots by cloning the first child, gives each dot a CIndicator and marks one.
 * SetIndicator clamps the index, so with max 5 an index of 7 marks dot 4.
 */
using System;
using UnityEngine;

namespace Galvarex.Home
{
	public class CPageIndicator : MonoBehaviour
	{
		private int mMax;

		public void Init(int current, int max)
		{
			mMax = max;

			// Negative when enough children already exist, so nothing is cloned.
			int create = mMax - transform.childCount;
			for (int i = 0; i < create; i++)
			{
				Instantiate(transform.GetChild(0).gameObject, transform);
			}
			for (int i = 0; i < transform.childCount; i++)
			{
				if (transform.GetChild(i).gameObject.GetComponent<CIndicator>() == false)
				{
					transform.GetChild(i).gameObject.AddComponent<CIndicator>();
				}
				transform.GetChild(i).gameObject.SetActive(i < mMax);
			}

			SetIndicator(current);
		}

		public void SetIndicator(int index)
		{
			index = Math.Max(0, Math.Min(mMax - 1, index));
			for (int i = 0; i < mMax; i++)
			{
				var com = transform.GetChild(i).gameObject.GetComponent<Galvarex.Home.CIndicator>();
				if (com != null)
				{
					com.Check(i == index);
				}
			}
		}
	}
}
