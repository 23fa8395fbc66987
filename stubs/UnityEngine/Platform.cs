// Stand-in for the engine's platform services: Application, Debug (console lines), PlayerPrefs (a
// file in the user's config folder), SystemInfo (read from the real machine), SceneManager (records
// and logs), Resources (blank placeholders), Screen and Input (static state a test or host sets),
// GUIUtility's copy buffer (in-process).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum KeyCode { Mouse0 = 323 }

    public static class Application
    {
        static string appVersion;

        // The entry assembly's informational (or assembly) version as "x.y.z"; settable by a host or test.
        public static string version
        {
            get => appVersion ?? (appVersion = EntryVersion());
            // Unity's Application.version has no setter; this one lets a host or test replace the
            // value read from the assembly.
            set => appVersion = value;
        }

        /// <summary>
        /// Never gives an editor value: Unity reports WindowsEditor or OSXEditor inside the editor,
        /// but this always returns a player platform, and an operating system family of Other also
        /// maps to LinuxPlayer.
        /// </summary>
        public static RuntimePlatform platform =>
            SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows ? RuntimePlatform.WindowsPlayer :
            SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        // The last URL given to OpenURL (nothing is opened).
        public static string LastOpenedURL { get; internal set; }

        /// <summary>
        /// Unity hands the URL to the system's browser or handler; this stub only stores it and
        /// logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode) => EngineLoop.RequestQuit(exitCode);

        static string EntryVersion()
        {
            var asm = Assembly.GetEntryAssembly();
            if (asm == null) return "0.0.0";
            var info = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                .Cast<AssemblyInformationalVersionAttribute>().FirstOrDefault()?.InformationalVersion ?? "";
            var match = Regex.Match(info, @"^\d+(\.\d+){0,3}");
            var v = match.Success ? Version.Parse(match.Value.Contains(".") ? match.Value : match.Value + ".0") : asm.GetName().Version;
            return $"{v.Major}.{v.Minor}.{Math.Max(v.Build, 0)}";
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity also sends each message to the player log with a stack trace; here every call is
        /// one standard-output line with a level prefix, and an exception prints through its
        /// ToString.
        /// </summary>
        static void Write(string prefix, object message) => Console.WriteLine(prefix + message);
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    // Stored as lines "s|i <tab> key <tab> value" in <config>/unity-standin/playerprefs.txt, where
    // <config> is $XDG_CONFIG_HOME, else $HOME/.config (Unix), else the ApplicationData folder. The
    // folder is resolved each time the store is loaded; it is loaded on first use and after
    // EngineLoop.Reset(), and written on every set or delete.
    public static class PlayerPrefs
    {
        static readonly object sync = new object();
        static Dictionary<string, object> store;
        static string file;

        static string FolderPath()
        {
            var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var home = Environment.GetEnvironmentVariable("HOME");
            var root = !string.IsNullOrEmpty(xdg) ? xdg
                : Environment.OSVersion.Platform == PlatformID.Unix && !string.IsNullOrEmpty(home) ? Path.Combine(home, ".config")
                : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(root, "unity-standin");
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s) => Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value);

        static Dictionary<string, object> Store()
        {
            if (store != null) return store;
            file = Path.Combine(FolderPath(), "playerprefs.txt");
            store = new Dictionary<string, object>();
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    var key = Unescape(parts[1]);
                    if (parts[0] == "i") store[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                    else store[key] = Unescape(parts[2]);
                }
            return store;
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, store.Select(p => p.Value is int i
                ? "i\t" + Escape(p.Key) + "\t" + i.ToString(CultureInfo.InvariantCulture)
                : "s\t" + Escape(p.Key) + "\t" + Escape((string)p.Value)));
        }

        /// <summary>
        /// Unity writes changed prefs to disk only on PlayerPrefs.Save or on quitting; this stub
        /// rewrites the whole file, under the lock, on each set.
        /// </summary>
        static void Set(string key, object value) { lock (sync) { Store()[key] = value; Write(); } }
        static T Get<T>(string key, T defaultValue) { lock (sync) return Store().TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetInt(string key, int value) => Set(key, value);
        public static bool HasKey(string key) { lock (sync) return Store().ContainsKey(key); }
        public static void DeleteKey(string key) { lock (sync) if (Store().Remove(key)) Write(); }
        internal static void Unload() { lock (sync) store = null; }
    }

    public static class SystemInfo
    {
        static string Read(string path) { try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; } }

        static string CpuInfo(string field) =>
            (Read("/proc/cpuinfo") ?? "").Split('\n').Where(l => l.StartsWith(field)).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();

        public static OperatingSystemFamily operatingSystemFamily =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? OperatingSystemFamily.Windows
            : File.Exists("/System/Library/CoreServices/SystemVersion.plist") ? OperatingSystemFamily.MacOSX
            : Environment.OSVersion.Platform == PlatformID.Unix ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;

        public static string operatingSystem
        {
            get
            {
                var v = Environment.OSVersion.Version;
                var bits = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                switch (operatingSystemFamily)
                {
                    case OperatingSystemFamily.Windows: return $"Windows ({v}) {bits}";
                    case OperatingSystemFamily.MacOSX: return $"Mac OS X {v} {bits}";
                    default:
                        var distro = (Read("/etc/os-release") ?? "").Split('\n').Where(l => l.StartsWith("PRETTY_NAME=")).Select(l => l.Substring(12).Trim('"')).FirstOrDefault();
                        return $"Linux {v.Major}.{v.Minor} {distro ?? "Linux"} {bits}";
                }
            }
        }

        public static string deviceModel
        {
            get
            {
                var product = Read("/sys/devices/virtual/dmi/id/product_name");
                var vendor = Read("/sys/devices/virtual/dmi/id/sys_vendor");
                return string.IsNullOrEmpty(product) ? "PC" : string.IsNullOrEmpty(vendor) ? product : $"{product} ({vendor})";
            }
        }

        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceName => Environment.MachineName;
        public static string processorType => CpuInfo("model name") ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "Unknown";

        public static int processorFrequency
        {
            get
            {
                if (double.TryParse(CpuInfo("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz)) return (int)mhz;
                return int.TryParse(Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq"), out var khz) ? khz / 1000 : 0;
            }
        }

        public static int processorCount => Environment.ProcessorCount;

        // In MB, from /proc/meminfo (0 where it cannot be read).
        public static int systemMemorySize
        {
            get
            {
                var line = (Read("/proc/meminfo") ?? "").Split('\n').FirstOrDefault(l => l.StartsWith("MemTotal:"));
                var kb = line == null ? 0 : long.Parse(Regex.Match(line, @"\d+").Value, CultureInfo.InvariantCulture);
                return (int)(kb / 1024);
            }
        }

        // No GPU is used.
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;

        // SHA-1 of the machine id (/etc/machine-id), or of the machine name when there is none.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Read("/etc/machine-id") ?? Read("/var/lib/dbus/machine-id");
                using (var sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(id) ? Environment.MachineName : id)).Select(b => b.ToString("x2")));
            }
        }
    }

    public static class Resources
    {
        // A blank object of the asked type, named after the path's last part.
        public static Object Load(string path, Type systemTypeInstance)
        {
            // Unity returns null when no asset exists at the path; here every path succeeds and
            // yields a new instance, created even through a non-public constructor.
            var obj = (Object)Activator.CreateInstance(systemTypeInstance, true);
            obj.name = Path.GetFileName(path);
            return obj;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and follow the real window; here they are
        /// plain values a host may set, starting at 1920 by 1080.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // mousePosition is plain state. A scroll set through mouseScrollDelta, and a key given to
    // PressKey, are seen by the scripts during the next frame only (as one wheel notch / key press).
    public static class Input
    {
        static readonly object sync = new object();
        static Vector2 scroll, pendingScroll;
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>();

        /// <summary>
        /// Unity's Input.mousePosition has no setter and follows the real pointer; here it changes
        /// only when a host or test assigns it.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get => scroll; set { lock (sync) pendingScroll = value; } }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static void PressKey(KeyCode key) { lock (sync) pendingDown.Add(key); }

        internal static void BeginFrame()
        {
            lock (sync)
            {
                scroll = pendingScroll;
                pendingScroll = Vector2.zero;
                down = pendingDown;
                pendingDown = new HashSet<KeyCode>();
            }
        }

        internal static void Reset()
        {
            lock (sync) { scroll = pendingScroll = Vector2.zero; down = new HashSet<KeyCode>(); pendingDown = new HashSet<KeyCode>(); }
            mousePosition = Vector3.zero;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Unity reads and writes the operating system clipboard; this string is seen only inside
        /// this process.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The name given to the last LoadScene call (scenes themselves are not written).
        public static string LastLoadedScene { get; internal set; }

        public static void LoadScene(string sceneName)
        {
            LastLoadedScene = sceneName;
            Debug.Log("Loading scene: " + sceneName);
        }
    }
}
