/*
 * Reports the tutorial as on, since IsTutorialOn returns true unconditionally.
 */
using UnityEngine;


namespace Galvarex.Home {
    public class CPersonalDebug {
        public static bool IsTutorialOn() {
            return true;
        }
    }
}
