/*
 * Wraps the Canvas and CanvasGroup on the same object so callers can set draw order and fade. An
 * alpha at or below zero hides the children instead of setting the group alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
    public class CGachaContentController : MonoBehaviour
    {
        private Canvas mCanvas;
        private CanvasGroup mCanvasGroup;

        private void Awake()
        {
            mCanvas = GetComponent<Canvas>();
            mCanvasGroup = GetComponent<CanvasGroup>();
        }
        /// <summary>
        /// Sortingオーダー設定
        /// </summary>
        public void SetPriority(int prio)
        {
            mCanvas.sortingOrder = prio;
        }

        /// <summary>
        /// アルファ値設定
        /// </summary>
        public void SetAlpha(float alpha)
        {
            // At zero or below, the group alpha keeps its old value and only the children are
            // deactivated. For example, SetAlpha(0.5f) shows the children at half opacity.
            if (alpha > 0.0f)
            {
                SetActive(true);
                mCanvasGroup.alpha = alpha;
            }
            else
            {
                SetActive(false);
            }
        }
        /// <summary>
        /// Active切り替え
        /// </summary>
        public void SetActive(bool sw)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject obj = transform.GetChild(i).gameObject;
                // Only direct children are toggled, and the object itself stays active.
                if (obj.activeSelf != sw)
                {
                    obj.SetActive(sw);
                }
            }
        }
    }
}
