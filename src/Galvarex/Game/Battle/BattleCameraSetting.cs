/*
 * Fixed reference values for the battle camera: two orthographic sizes, a far clip distance, a
 * 16:9 aspect, an empty layer-mask name list and three background camera identifiers.
 */
namespace Galvarex.Game.Battle
{
    public static class BattleCameraSetting
    {
        public const float REF_ORTHOSIZE = 14.5f;
        public const float REF_LL_SIZE_ORTHOSIZE = 25.7f;
        public const float REF_CLIPFAR = 100f;
        /// <summary>
        /// 16f / 9f evaluates to about 1.778.
        /// </summary>
        public const float REF_ASPECT = 16f / 9f;

        public static readonly string[] LAYER_MASKS = new string[0];


        public enum BackgroundCamera
        {
            cam01,
            cam02,
            cam03,
        }
    }
}
