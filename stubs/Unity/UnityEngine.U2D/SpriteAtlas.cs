// Stand-in for Unity (UnityEngine.U2D: SpriteAtlas, SpriteAtlasManager): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    // A blank atlas hands out a blank sprite for each name asked, the same one each time.
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();
        public SpriteAtlas() { }
        public bool isVariant => false;
        public string tag => name;
        public int spriteCount => m_sprites.Count;
        public bool CanBindTo(Sprite sprite) { return true; }
        public Sprite GetSprite(string name)
        {
            if (name == null) return null;
            if (!m_sprites.TryGetValue(name, out var s) || s == null)
            {
                var tex = new Texture2D(0, 0) { name = name };
                s = Sprite.Create(tex, new Rect(0, 0, 0, 0), new Vector2(0.5f, 0.5f));
                s.name = name;
                m_sprites[name] = s;
            }
            return s;
        }
        public int GetSprites(Sprite[] sprites) { int i = 0; foreach (var s in m_sprites.Values) { if (i >= sprites.Length) break; sprites[i++] = s; } return i; }
        public int GetSprites(Sprite[] sprites, string name) { if (sprites.Length == 0) return 0; sprites[0] = GetSprite(name); return 1; }
    }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
        public static event Action<SpriteAtlas> atlasRegistered;
        internal static void Request(string tag, Action<SpriteAtlas> callback) { atlasRequested?.Invoke(tag, callback); }
    }
}
