// Stand-in for the Unity engine (UnityEngine), not the engine: its static services (log, time,
// random, saved preferences, application, resources) and the audio, sprite and text assets.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        /// <summary>
        /// Seconds since the start, the sum of the frames' deltaTime.
        /// </summary>
        public static float time { get; internal set; }
    }

    public static class Random
    {
        public static float Range(float min, float max)
        {
            return min + (float)System.Random.Shared.NextDouble() * (max - min);
        }
    }

    /// <summary>
    /// Kept in memory for the run, where Unity keeps them on the device.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        public static string GetString(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is string ? (string)value : string.Empty;
        }

        public static int GetInt(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static float GetFloat(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is float ? (float)value : 0f;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian,
        Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// Every address OpenURL was asked to open, in order; no browser is started.
        /// </summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// Every script ExternalEval was asked to run on the web page, in order; no page runs them.
        /// </summary>
        public static readonly List<string> EvaluatedScripts = new List<string>();

        /// <summary>
        /// A player build, not the editor.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// The language that the process's UI culture belongs to, where Unity reads the device's
        /// language; Norwegian and the Serbo-Croatian languages are one language each, as in Unity.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (culture.Parent.Name != "")
                {
                    culture = culture.Parent;
                }
                switch (culture.Name)
                {
                    case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
                    case "hr": case "sr": case "bs": return SystemLanguage.SerboCroatian;
                }
                SystemLanguage language;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("OpenURL " + url);
        }

        public static void ExternalEval(string script)
        {
            EvaluatedScripts.Add(script);
            Debug.Log("ExternalEval " + script);
        }
    }

    /// <summary>
    /// Loads from the Resources folders that the build copies next to the program.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            T asset = Activator.CreateInstance<T>();
            asset.name = Path.GetFileName(path);
            if (asset is TextAsset)
            {
                (asset as TextAsset).text = File.ReadAllText(file);
            }
            return asset;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            this.isPlaying = this.clip != null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}
