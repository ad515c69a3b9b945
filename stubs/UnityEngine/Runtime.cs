// Stand-in for the Unity engine (not available here): time, logging, application paths, screen, input,
// PlayerPrefs, Resources, JsonUtility, assets (textures, sprites, audio) and the small components that draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height = 8)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines = 3, int maxLines = 3)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double last;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => Engine.FrameCount;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            clock.Restart();
            last = 0;
            time = unscaledTime = deltaTime = unscaledDeltaTime = 0;
        }

        internal static void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            unscaledDeltaTime = (float)(now - last);
            deltaTime = unscaledDeltaTime * timeScale;
            last = now;
            unscaledTime = (float)now;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string level, object message)
        {
            lock (gate) Console.Out.WriteLine(level + message);
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("[Warning] ", string.Format(format, args));
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogError(object message, Object context) => Write("[Error] ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("[Error] ", string.Format(format, args));
        public static void LogException(Exception exception) => Write("[Exception] ", exception);
        public static void LogException(Exception exception, Object context) => Write("[Exception] ", exception);
        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write("[Assert] ", message);
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        Android = 11,
        IPhonePlayer = 8
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        // The setting: CALLEMEX_DATA names the folder of this run (persistent data, cache, data); default ./.run
        private static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("CALLEMEX_DATA") ?? ".run");

        private static string Dir(string name)
        {
            var p = Path.Combine(Root, name);
            Directory.CreateDirectory(p);
            return p;
        }

        public static string persistentDataPath => Dir("persistent");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Dir("data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string version { get; set; } = "3.0.0";
        public static string identifier { get; set; } = "com.fentador.callemex";
        public static string productName { get; set; } = "CALLEMEX";
        public static string companyName { get; set; } = "FentaDor";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static NetworkReachability internetReachability
        {
            get
            {
                if (Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT") != null) return NetworkReachability.ReachableViaLocalAreaNetwork;
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        public static void Quit() => Engine.QuitRequested = true;

        public static void Quit(int exitCode) => Engine.QuitRequested = true;

        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Queue<Action> steps = new Queue<Action>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static bool mouseDown, mouseHeld, mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";
        public static int touchCount => 0;
        public static bool anyKey => held.Count > 0 || mouseHeld;
        public static bool anyKeyDown => down.Count > 0 || mouseDown || inputString.Length > 0;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static float GetAxis(string axisName) => 0f;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        // Stand-in only: the player queues input; each queued step is one frame.
        public static void QueueKey(KeyCode key)
        {
            lock (steps)
            {
                steps.Enqueue(() => { down.Add(key); held.Add(key); });
                steps.Enqueue(() => up.Add(key));
            }
        }

        public static void QueueClick(Vector2 position)
        {
            lock (steps)
            {
                steps.Enqueue(() => { mousePosition = position; mouseDown = mouseHeld = true; });
                steps.Enqueue(() => { mousePosition = position; mouseUp = true; });
            }
        }

        public static void QueueText(string text)
        {
            lock (steps) steps.Enqueue(() => inputString = text);
        }

        public static bool Pending
        {
            get
            {
                lock (steps) return steps.Count > 0;
            }
        }

        internal static void NextFrame()
        {
            down.Clear();
            held.Clear();
            up.Clear();
            mouseDown = mouseHeld = mouseUp = false;
            inputString = "";
            lock (steps)
            {
                if (steps.Count > 0) steps.Dequeue()();
            }
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs))
            {
                Values.Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (typeof(PlayerPrefs))
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs)) File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        // Stand-in only: forget what was read, so the next call reads the file again (a new run of the player).
        public static void Reload() => values = null;
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes, string name)
        {
            data = bytes;
            this.name = name;
        }

        public byte[] bytes => data;
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Resources are the files of src/Assets/Resources, copied beside the program under Resources/.
        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        private static IEnumerable<string> Files(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return Array.Empty<string>();
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                || Path.GetFileName(f) == name + ".prefab.json");
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            lock (cache)
            {
                if (cache.TryGetValue(key, out var hit)) return hit;
                Object result = null;
                foreach (var file in Files(path))
                {
                    result = FromFile(file, type);
                    if (result != null) break;
                }
                cache[key] = result;
                return result;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            return Directory.GetFiles(dir).Select(f => FromFile(f, typeof(T))).OfType<T>().ToArray();
        }

        private static Object FromFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (file.EndsWith(".prefab.json")) name = Path.GetFileName(file).Replace(".prefab.json", "");
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg";
            if (type == typeof(TextAsset) || (type == typeof(Object) && !image && !file.EndsWith(".prefab.json")))
            {
                return new TextAsset(File.ReadAllBytes(file), name);
            }
            if (type == typeof(GameObject) && file.EndsWith(".prefab.json"))
            {
                return Prefab(JsonDocument.Parse(File.ReadAllText(file)).RootElement);
            }
            if (image && (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture)))
            {
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                if (type != typeof(Sprite)) return tex;
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(AudioClip) && (ext == ".wav" || ext == ".ogg" || ext == ".mp3"))
            {
                return new AudioClip { name = name };
            }
            return null;
        }

        // A prefab file: {"name": "...", "components": ["UnityEngine.UI.Image", ...], "active": true, "children": [ ... ]}
        private static GameObject Prefab(JsonElement e)
        {
            var go = new GameObject(e.GetProperty("name").GetString(), true);
            if (e.TryGetProperty("active", out var active)) go.activeSelfField = active.GetBoolean();
            if (e.TryGetProperty("components", out var comps))
            {
                foreach (var c in comps.EnumerateArray())
                {
                    var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(c.GetString())).FirstOrDefault(x => x != null);
                    if (t != null) go.AddComponent(t);
                    else Debug.LogError("[Resources] unknown component " + c.GetString());
                }
            }
            if (e.TryGetProperty("children", out var children))
            {
                foreach (var c in children.EnumerateArray())
                {
                    var child = Prefab(c);
                    child.transform.parentField = go.transform;
                    go.transform.children.Add(child.transform);
                }
            }
            return go;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return Read(doc.RootElement, type, null);
        }

        public static void FromJsonOverwrite(string json, object target)
        {
            using var doc = JsonDocument.Parse(json);
            Read(doc.RootElement, target.GetType(), target);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(Tree(obj), new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        private static IEnumerable<System.Reflection.FieldInfo> Fields(Type t) =>
            t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));

        private static object Tree(object v)
        {
            switch (v)
            {
                case null:
                    return null;
                case string _:
                case bool _:
                case int _:
                case long _:
                case float _:
                case double _:
                    return v;
                case Enum e:
                    return Convert.ToInt32(e);
                case IList list:
                    return list.Cast<object>().Select(Tree).ToList();
                default:
                    var d = new Dictionary<string, object>();
                    foreach (var f in Fields(v.GetType())) d[f.Name] = Tree(f.GetValue(v));
                    return d;
            }
        }

        private static object Read(JsonElement e, Type t, object target)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0);
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(double.Parse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture), t);
                return Convert.ChangeType(e.GetDouble(), t);
            }
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var items = e.EnumerateArray().Select(x => Read(x, et, null)).ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Read(x, t.GetGenericArguments()[0], null));
                return list;
            }
            if (e.ValueKind != JsonValueKind.Object) return null;
            var obj = target ?? Activator.CreateInstance(t, true);
            foreach (var f in Fields(t))
            {
                if (e.TryGetProperty(f.Name, out var fe)) f.SetValue(obj, Read(fe, f.FieldType, null));
            }
            return obj;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;
        private byte[] encoded;

        private Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[Math.Max(0, width * height)];
        }

        public bool isReadable { get; private set; } = true;
        public TextureFormat format => TextureFormat.RGBA32;

        // Reads the size from a PNG or JPEG header; pixels are not decoded (nothing is drawn).
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            int w = 0, h = 0;
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            if (w <= 0 || h <= 0) return false;
            width = w;
            height = h;
            pixels = new Color32[w * h];
            encoded = data;
            isReadable = !markNonReadable;
            return true;
        }

        public void SetPixels(Color[] colors)
        {
            pixels = colors.Select(c => (Color32)c).ToArray();
            encoded = null;
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
            encoded = null;
        }

        public void SetPixel(int x, int y, Color c)
        {
            pixels[y * width + x] = c;
            encoded = null;
        }

        public Color[] GetPixels() => pixels.Select(c => (Color)c).ToArray();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            }
            return block;
        }
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        public bool Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
            encoded = null;
            return true;
        }

        public byte[] EncodeToPNG() => encoded ?? Png.Encode(width, height, pixels);
    }

    // A small PNG writer (RGBA, no filtering) so that EncodeToPNG gives a real image file.
    internal static class Png
    {
        public static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    var c = px[y * w + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BE(ihdr, 0, w);
            BE(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void BE(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            BE(len, 0, data.Length);
            s.Write(len);
            var td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(td);
            var crc = new byte[4];
            BE(crc, 0, (int)Crc(td));
            s.Write(crc);
        }

        private static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture() : this(256, 256, 0)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void Release()
        {
        }

        public bool Create() => true;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Bounds bounds => new Bounds();

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public struct Bounds
    {
        public Vector3 size { get; set; }
        public Vector3 center { get; set; }
    }

    public class AudioClip : Object
    {
        public float length => 1f;
    }

    public class Material : Object
    {
    }

    public class Font : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;

        public void PlayOneShot(AudioClip c)
        {
        }

        public void PlayOneShot(AudioClip c, float volumeScale)
        {
        }
    }

    public class Animator : Behaviour
    {
        public string CurrentState { get; private set; }
        public float speed { get; set; } = 1f;
        public void Play(string stateName) => CurrentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime = 0) => CurrentState = stateName;
        public void SetTrigger(string name) => CurrentState = name;
        public void SetBool(string name, bool value)
        {
        }
    }

    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                if (mainCamera == null)
                {
                    var go = new GameObject("Main Camera");
                    Object.DontDestroyOnLoad(go);
                    mainCamera = go.AddComponent<Camera>();
                }
                return mainCamera;
            }
        }

        // Screen and world coordinates are the same here: nothing is rendered.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(UI.GraphicRaycaster))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas => this;

        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Collider2D : Behaviour
    {
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // No colliders are used by the launcher's UI: nothing is hit.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity) => new RaycastHit2D();
    }

    public class AndroidJavaObject : IDisposable
    {
        // Android plug-ins do not exist on this machine: calls do nothing and return defaults, and the log says so once.
        private static bool told;

        public AndroidJavaObject(string className, params object[] args)
        {
            if (!told)
            {
                told = true;
                Debug.Log("[AndroidJavaObject] no Android runtime here: Java calls do nothing");
            }
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args) => default;

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args) => default;

        public T Get<T>(string fieldName) => default;

        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
