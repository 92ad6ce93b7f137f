namespace Galvarex.Battle.Result
{
	using UnityEngine;
	using UnityEngine.UI;
	using SelbeDex = global::SelbeDex;

    /// <summary>
    /// Copies the alpha of the sibling Icon_Item image onto this CanvasGroup every frame. It needs
    /// a CanvasGroup on the same object.
    /// </summary>
    public class FragmentIconAlphaModifier : MonoBehaviour
    {
		CanvasGroup _mCanvasGroup;
		Image		_mSampleImage;

        // Start is called before the first frame update
        void	Start()
        {
			_mCanvasGroup			= GetComponent<CanvasGroup>();
			// Starts hidden, so the icon does not flash before the first sample.
			_mCanvasGroup.alpha		= 0;
			
			_mSampleImage			= transform.parent.Find("Icon_Item").GetComponent<Image>();
        }

        // Update is called once per frame
        void	Update()
        {
			if (_mSampleImage)
			{
				float sampleAlpha = _mSampleImage.color.a;
				if (_mCanvasGroup.alpha != sampleAlpha)
				{
					_mCanvasGroup.alpha = sampleAlpha;
				}
			}
        }
    }
}
