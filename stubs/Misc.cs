// A plain stand-in for the Unity engine, written for this project: input fed by the host, the
// cursor, logging to standard output, the data folder, PlayerPrefs, JsonUtility and the inspector
// attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public enum KeyCode { E, Q, Space, LeftShift }

    /// <summary>The host sets what is held and pressed before a frame; a frame's presses and click end with it.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        /// <summary>Horizontal, Vertical, Mouse X and Mouse Y.</summary>
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool leftClick;
        public static string compositionString = "";

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        /// <summary>
        /// An axis the host has not set reads 0 here; Unity throws an ArgumentException for an axis
        /// name missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Only the left button can report a press here; Unity tracks every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && leftClick;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[log] {message}");
        public static void LogWarning(object message) => Console.WriteLine($"[warning] {message}");
        /// <summary>
        /// The context is ignored here, whereas Unity uses it to point at that object from the
        /// console.
        /// </summary>
        public static void LogError(object message, Object context = null) => Console.WriteLine($"[error] {message}");
    }

    public static class Application
    {
        /// <summary>The current directory unless the host sets another.</summary>
        public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
    }

    /// <summary>Kept in playerprefs.json in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, float> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, float> Values
        {
            get
            {
                if (loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                return values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, float>();
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out float v) ? v : defaultValue;
        /// <summary>
        /// A float saved under the key is read back truncated here; Unity keeps ints and floats
        /// apart and gives the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out float v) ? (int)v : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    /// <summary>Writes and reads public fields only, handed on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = Options(false), pretty = Options(true);

        static JsonSerializerOptions Options(bool indented) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = indented,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            foreach (JsonPropertyInfo p in info.Properties.Where(p => !(p.AttributeProvider is FieldInfo)).ToList()) info.Properties.Remove(p);
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "{}" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, compact);
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }
}
