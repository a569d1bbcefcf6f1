// Stand-in of the Unity engine: Resources.Load and TextAsset, reading the data files copied beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources
    {
        const int PlaceholderSize = 32;
        static readonly Dictionary<(Type, string), Object> _loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (!_loaded.TryGetValue((typeof(T), path), out var asset))
                _loaded[(typeof(T), path)] = asset = Create(typeof(T), path);
            return asset as T;
        }

        static Object Create(Type type, string path)
        {
            if (type == typeof(TextAsset))
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                foreach (var extension in new[] { ".json", ".txt" })
                    if (File.Exists(file + extension))
                        return new TextAsset(File.ReadAllText(file + extension)) { name = Path.GetFileName(path) };
                return null;
            }
            // Any Texture2D or Sprite path gives a blank 32 by 32 placeholder, even when no such
            // file exists, where Unity returns null for a missing asset.
            var texture = new Texture2D(PlaceholderSize, PlaceholderSize, TextureFormat.ARGB32, false) { name = path };
            if (type == typeof(Texture2D)) return texture;
            if (type == typeof(Sprite))
            {
                var sprite = Sprite.Create(texture, new Rect(0f, 0f, PlaceholderSize, PlaceholderSize), new Vector2(0.5f, 0.5f));
                sprite.name = path;
                return sprite;
            }
            return null;
        }

        internal static void Clear() => _loaded.Clear();
    }
}
