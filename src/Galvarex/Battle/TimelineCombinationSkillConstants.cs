/*
 * String constants naming the custom timeline tracks and clips for the combination-skill
 * presentation: two Spine animation state tracks, two transform tween tracks, one Cinemachine
 * track and two transform tween clips.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Galvarex.Battle
{
    public static class TimelineCombinationSkillConstants
    {
        // コンビスキル演出用オリジナルトラック
        public const string SPINE_ANIMATION_STATE_TRACK1 = "Spine Animation State Track1";
        public const string SPINE_ANIMATION_STATE_TRACK2 = "Spine Animation State Track2";
        public const string TRANSFORM_TWEEN_TRACK1 = "Transform Tween Track1";
        public const string TRANSFORM_TWEEN_TRACK2 = "Transform Tween Track2";
        public const string CINEMACHINE_TRACK = "Cinemachine Track";

        public const string TRANSFORM_TWEEN_CLIP1 = "TransformTweenClip1";
        public const string TRANSFORM_TWEEN_CLIP2 = "TransformTweenClip2";
    }
}
