/*
 * Reports whether the base layer's current Animator state is still before normalized time 1.0,
 * meaning its first pass has not finished.
 */
using UnityEngine;

public static class AnimatorExtension
{
    // ステートの再生が完了したか確認する(ループアニメーションは不可)
    public static bool IsPlaying(this Animator animator)
    {
        return (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) ? true : false;
    }
}
