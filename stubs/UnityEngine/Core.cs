// Stand-in of the Unity engine: Debug, Time, PlayerPrefs, Input, Cursor, settings and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Event { }

    public static class Debug
    {
        public static readonly List<string> Errors = new List<string>();

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogError(object message)
        {
            lock (Errors) Errors.Add(Convert.ToString(message));
            Write("Error", message);
        }

        public static void LogException(Exception exception)
        {
            lock (Errors) Errors.Add(exception.ToString());
            Write("Exception", exception);
        }

        static void Write(string level, object message) => Console.WriteLine(level + ": " + message);

        internal static void Clear()
        {
            lock (Errors) Errors.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => _values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => _values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => _values[key] = value;
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteKey(string key) => _values.Remove(key);
        /// <summary>
        /// Values live only in memory, so Save does nothing, whereas Unity writes them to
        /// persistent storage.
        /// </summary>
        public static void Save() { }

        internal static void Clear() => _values.Clear();
    }

    public static class Input
    {
        static readonly HashSet<int> _upNext = new HashSet<int>(), _up = new HashSet<int>();

        public static Vector2 mousePosition { get; set; }
        public static bool GetMouseButtonUp(int button) => _up.Contains(button);
        public static void SetMouseButtonUp(int button) => _upNext.Add(button);

        internal static void BeginFrame()
        {
            _up.Clear();
            _up.UnionWith(_upNext);
            _upNext.Clear();
        }

        internal static void Clear()
        {
            _up.Clear();
            _upNext.Clear();
            mousePosition = Vector2.zero;
        }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static CursorMode mode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
            mode = cursorMode;
        }

        internal static void Clear()
        {
            visible = true;
            SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    public static class QualitySettings
    {
        static int _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;
        public static int GetQualityLevel() => _level;

        internal static void Clear() => _level = 0;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always Null, whatever the device, as Unity reports only when it runs without graphics.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }

    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, _settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, _settings);
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Metal = 16 }
}
