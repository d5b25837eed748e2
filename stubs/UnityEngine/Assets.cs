// Stand-in for Unity's asset and platform services: Resources (the game's Resources folder copied
// beside it), TextAsset, Application, PlayerPrefs (a file in persistentDataPath), Screen, Debug,
// WWW (file paths and http URLs), Texture2D (decoded and encoded through StbImageSharp and
// StbImageWriteSharp), Sprite, Material, Renderer, ParticleSystem and Animator (no drawing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly string[] s_textExtensions = { ".csv", ".txt", ".json", ".bytes" };

        /// <summary>path + ".wav" loads an AudioClip, a text file a TextAsset; anything else is null.</summary>
        public static Object Load(string path)
        {
            string file = Path.Combine(EngineHost.resourcesPath, path);
            if (File.Exists(file + ".wav")) return AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(file + ".wav"));
            foreach (string extension in s_textExtensions)
            {
                if (File.Exists(file + extension))
                {
                    byte[] bytes = File.ReadAllBytes(file + extension);
                    return new TextAsset { name = Path.GetFileName(path), text = Encoding.UTF8.GetString(bytes) };
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing here; in Unity it frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.persistentDataPath);
                return EngineHost.persistentDataPath;
            }
        }

        public static string streamingAssetsPath { get { return EngineHost.streamingAssetsPath; } }

        /// <summary>
        /// A settable field that stays at the local network unless the host changes it; Unity's is
        /// a read-only property that reports the device's current connection.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class Debug
    {
        /// <summary>Off by default, so the host's output stays its own; set to see the engine's logs.</summary>
        public static bool enabled;

        public static void LogError(object message) { Write("error", message); }
        /// <summary>
        /// Draws nothing here; in Unity it draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        private static void Write(string kind, object message)
        {
            if (enabled) Console.Error.WriteLine(kind + ": " + message);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        internal static void Reload() { s_values = null; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            return Values.TryGetValue(key, out v) ? int.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v;
            return Values.TryGetValue(key, out v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }

        public static void SetString(string key, string value) { Set(key, value); }

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Each set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save or application quit.
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    /// <summary>
    /// Downloads a file path or an http(s) URL. The download completes within the frame that
    /// starts it, so frames run as fast as the machine goes stay repeatable; error holds the
    /// reason a download failed.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly byte[] m_bytes = new byte[0];

        public string url { get; private set; }

        public string error { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            try
            {
                m_bytes = Fetch(url);
            }
            catch (Exception e)
            {
                Exception cause = e.GetBaseException();
                error = cause is FileNotFoundException || cause is DirectoryNotFoundException ? "Couldn't open file " + url : cause.Message;
            }
        }

        private static byte[] Fetch(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (HttpResponseMessage response = s_client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode) throw new IOException((int)response.StatusCode + " " + response.ReasonPhrase);
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
            return File.ReadAllBytes(path);
        }

        public bool isDone { get { return true; } }

        /// <summary>The stand-in holds no native buffers, so there is nothing to release.</summary>
        public void Dispose() { }

        public byte[] bytes { get { return m_bytes; } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public AudioClip audioClip { get { return AudioClip.FromWav(Path.GetFileNameWithoutExtension(url), bytes); } }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private byte[] m_rgba;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_rgba = new byte[width * height * 4];
        }

        /// <summary>Decodes PNG or JPEG bytes; the texture takes the image's size. False when they are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                m_rgba = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(m_rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored here; Unity uses them for the sprite's area of the
            // texture and its pivot point.
            return new Sprite { texture = texture };
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Emits nothing here; in Unity this starts the particle system.
        /// </summary>
        public void Play() { }
    }

    public class Animator : Behaviour
    {
        /// <summary>The last trigger set; no animation runs.</summary>
        public string lastTrigger { get; private set; }

        public void SetTrigger(string name) { lastTrigger = name; }
    }
}
