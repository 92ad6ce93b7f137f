/*
 * A Unity component holding a serialized DebugFont setting and drawing entry points. Draw without
 * a colour forwards to the coloured overload with white, keeping bgDark.
 */
using UnityEngine;

namespace SelbeDex
{
    public class CDebugFont : MonoBehaviour
    {
        [SerializeField]
        DebugFont Settings;

        void Start()
        {

        }

        void OnDestroy()
        {

        }

        public void Draw(Vector2 pos, string str, bool bgDark = true)
        {
            Draw(pos, str, Color.white, bgDark);
        }

        public void Draw(Vector2 pos, string str, Color color, bool bgDark = true)
        {

        }

        public void DrawRect(Rect rect, Color color)
        {

        }
    }
}
