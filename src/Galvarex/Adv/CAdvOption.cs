/*
 * Holds one static, writable speed value that starts at 1.0.
 */
using UnityEngine;

namespace Galvarex.Adv
{
    public class CAdvOption
    {
        public static float m_Speed = 1.0f;
    }
}
