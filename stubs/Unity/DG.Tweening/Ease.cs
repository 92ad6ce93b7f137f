// Stand-in for DOTween (DG.Tweening, ease types and curves): not available here, so the game's scripts run on this plain version.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash,
        INTERNAL_Zero,
        INTERNAL_Custom,
    }

    /// <summary>The standard ease equations: progress p (0..1) to eased progress.</summary>
    internal static class EaseCurve
    {
        private const float PiOver2 = (float)(Math.PI / 2);
        private const float TwoPi = (float)(Math.PI * 2);
        /// <summary>
        /// The Back eases always use this overshoot, and the Elastic eases always use a fixed
        /// period of 0.3. In DOTween the overshoot, amplitude and period can be set per tween
        /// through SetEase's extra arguments, but this stub has no such overload.
        /// </summary>
        private const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Unset:
                    return Evaluate(DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType, p);
                case Ease.InSine: return 1f - (float)Math.Cos(p * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(p * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * p) - 1f);
                case Ease.InQuad: return p * p;
                case Ease.OutQuad: return -p * (p - 2f);
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : -2f * p * p + 4f * p - 1f;
                case Ease.InCubic: return p * p * p;
                case Ease.OutCubic: { float q = p - 1f; return q * q * q + 1f; }
                case Ease.InOutCubic: return p < 0.5f ? 4f * p * p * p : 1f + 4f * (p - 1f) * (p - 1f) * (p - 1f);
                case Ease.InQuart: return p * p * p * p;
                case Ease.OutQuart: { float q = p - 1f; return 1f - q * q * q * q; }
                case Ease.InOutQuart: return p < 0.5f ? 8f * p * p * p * p : 1f - 8f * (p - 1f) * (p - 1f) * (p - 1f) * (p - 1f);
                case Ease.InQuint: return p * p * p * p * p;
                case Ease.OutQuint: { float q = p - 1f; return q * q * q * q * q + 1f; }
                case Ease.InOutQuint: return p < 0.5f ? 16f * p * p * p * p * p : 1f + 16f * (p - 1f) * (p - 1f) * (p - 1f) * (p - 1f) * (p - 1f);
                case Ease.InExpo: return p <= 0f ? 0f : (float)Math.Pow(2, 10 * (p - 1f));
                case Ease.OutExpo: return p >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * p);
                case Ease.InOutExpo:
                    if (p <= 0f) return 0f;
                    if (p >= 1f) return 1f;
                    return p < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * p - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * p + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - p * p);
                case Ease.OutCirc: return (float)Math.Sqrt((2f - p) * p);
                case Ease.InOutCirc:
                    return p < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * p * p)) : 0.5f * ((float)Math.Sqrt(-(2f * p - 3f) * (2f * p - 1f)) + 1f);
                case Ease.InElastic:
                    if (p <= 0f || p >= 1f) return p;
                    return -(float)(Math.Pow(2, 10 * (p - 1f)) * Math.Sin((p - 1.075f) * TwoPi / 0.3f));
                case Ease.OutElastic:
                    if (p <= 0f || p >= 1f) return p;
                    return (float)(Math.Pow(2, -10 * p) * Math.Sin((p - 0.075f) * TwoPi / 0.3f)) + 1f;
                case Ease.InOutElastic:
                    if (p <= 0f || p >= 1f) return p;
                    return p < 0.5f
                        ? -0.5f * (float)(Math.Pow(2, 20 * p - 10) * Math.Sin((20 * p - 11.125f) * TwoPi / 4.5f))
                        : (float)(Math.Pow(2, -20 * p + 10) * Math.Sin((20 * p - 11.125f) * TwoPi / 4.5f)) * 0.5f + 1f;
                case Ease.InBack: return p * p * ((Overshoot + 1f) * p - Overshoot);
                case Ease.OutBack: { float q = p - 1f; return q * q * ((Overshoot + 1f) * q + Overshoot) + 1f; }
                case Ease.InOutBack:
                    {
                        float s = Overshoot * 1.525f;
                        float q = p * 2f;
                        if (q < 1f) return 0.5f * (q * q * ((s + 1f) * q - s));
                        q -= 2f;
                        return 0.5f * (q * q * ((s + 1f) * q + s) + 2f);
                    }
                case Ease.InBounce: return 1f - OutBounce(1f - p);
                case Ease.OutBounce: return OutBounce(p);
                case Ease.InOutBounce: return p < 0.5f ? (1f - OutBounce(1f - 2f * p)) * 0.5f : OutBounce(2f * p - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                default:
                    // Linear, the Flash eases (no flash period is set) and INTERNAL_Custom (no custom curve is set)
                    return p;
            }
        }

        private static float OutBounce(float p)
        {
            if (p < 1f / 2.75f) return 7.5625f * p * p;
            if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
            if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
            p -= 2.625f / 2.75f;
            return 7.5625f * p * p + 0.984375f;
        }
    }
}
