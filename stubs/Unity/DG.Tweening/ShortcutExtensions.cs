// Stand-in for DOTween (DG.Tweening, the DO* shortcuts on Unity objects): not available here, so the game's scripts run on this plain version.
// Each shortcut tweens one property of its target, and the target is the tween's target (for DOTween.Kill/IsTweening).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener On(Tweener t, object target)
        {
            t.target = target;
            return t;
        }

        // Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here and in every other shortcut that takes it. In
            // DOTween, passing true rounds the tweened values to whole numbers.
            return On(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.position.z, x => { Vector3 p = target.position; p.z = x; target.position = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.localPosition.y, x => { Vector3 p = target.localPosition; p.y = x; target.localPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.localPosition.z, x => { Vector3 p = target.localPosition; p.z = x; target.localPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return On(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns the euler angles to endValue from where they are when the tween starts; Fast mode takes
        /// the shorter way round on each axis, the other modes go the whole way.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = Vector3.zero;
            Vector3 change = Vector3.zero;
            float progress = 0f;
            Tweener t = DOTween.To(() => progress, x =>
            {
                progress = x;
                target.eulerAngles = new Vector3(start.x + change.x * x, start.y + change.y * x, start.z + change.z * x);
            }, 1f, duration);
            t.OnStart(() =>
            {
                start = target.eulerAngles;
                change = endValue - start;
                // Only Fast is handled specially. Here WorldAxisAdd and LocalAxisAdd treat
                // endValue as absolute euler angles, the same as FastBeyond360. In DOTween those
                // two modes add endValue to the current rotation around the world or local axes.
                if (mode == RotateMode.Fast)
                {
                    change = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
                }
            });
            return On(t, target);
        }

        private static float Shortest(float delta)
        {
            delta %= 360f;
            if (delta >= 180f) delta -= 360f;
            if (delta < -180f) delta += 360f;
            return delta;
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return On(DOTween.To(() => target.anchoredPosition.y, x => { Vector2 p = target.anchoredPosition; p.y = x; target.anchoredPosition = p; }, endValue, duration), target);
        }

        /// <summary>Kills the tweens of this component (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Colours and fades

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return On(DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return On(DOTween.To(() => target.color.a, x => { Color c = target.color; c.a = x; target.color = c; }, endValue, duration), target);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return On(DOTween.To(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration), target);
        }
    }
}
