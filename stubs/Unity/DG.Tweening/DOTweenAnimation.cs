// Stand-in for DOTween Pro (DOTweenAnimation, a tween set up on a prefab): not available here, so the game's scripts run on this plain version.
// The prefab's set-up can't be read, so the component's tween animates nothing: it lasts `duration` (0 on a blank one)
// on game time and raises its callbacks like any tween.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public float duration;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isRelative;
        public bool autoPlay = true;
        public bool autoKill = true;
        public bool isIndependentUpdate;

        public Tween tween;

        private float m_Value;

        protected virtual void Awake()
        {
            CreateTween();
        }

        public void CreateTween()
        {
            if (tween != null && tween.IsActive())
            {
                tween.Kill();
            }
            tween = DOTween.To(() => m_Value, x => m_Value = x, 1f, duration)
                .SetDelay(delay)
                .SetEase(easeType)
                .SetLoops(loops, loopType)
                .SetRelative(isRelative)
                .SetAutoKill(autoKill)
                .SetUpdate(isIndependentUpdate)
                .SetTarget(this);
            if (!autoPlay)
            {
                tween.Pause();
            }
        }

        public void DOPlay()
        {
            if (tween != null) tween.Play();
        }

        public void DOPause()
        {
            if (tween != null) tween.Pause();
        }

        public void DORestart()
        {
            if (tween != null) tween.Restart();
        }

        public void DOComplete()
        {
            if (tween != null) tween.Complete();
        }

        public void DOKill()
        {
            if (tween != null) tween.Kill();
            tween = null;
        }

        protected virtual void OnDestroy()
        {
            if (tween != null && tween.IsActive()) tween.Kill();
        }
    }
}
