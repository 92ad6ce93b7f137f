/*
 * Unity component whose DebugFont Settings are assigned through a serialized private field.
 */
namespace Galvarex.TestDebug
{
    using UnityEngine;

    public class CDebugScreenLog : MonoBehaviour
    {
        [SerializeField]
        private DebugFont Settings;

    }
}
