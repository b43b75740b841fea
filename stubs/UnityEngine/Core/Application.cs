// Stand-in for the Unity engine (Application, Debug, Screen, SystemInfo): an Android phone player; paths from environment settings; the log goes to the console.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11
    }
    public enum SystemLanguage
    {
        Afrikaans = 0, English = 10
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, High = 4 }
    public enum DeviceType { Unknown = 0, Handheld = 1 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        internal static bool s_QuitRequested;
        static bool s_CancelQuit, s_SendingQuit;
        internal static readonly int s_MainThread = Thread.CurrentThread.ManagedThreadId;

        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return s_Reachability; } }
        public static string identifier { get { return Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER") ?? "com.example.game"; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                try { Directory.CreateDirectory(p); } catch (Exception) { }
                return p;
            }
        }
        public static string dataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (!string.IsNullOrEmpty(p)) return p;
                return FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory) ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            }
        }
        static string FindAssets(string start)
        {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string a = Path.Combine(d.FullName, "Assets");
                if (Directory.Exists(Path.Combine(a, "Resources"))) return a;
            }
            return null;
        }

        /// <summary>
        /// Any non-empty name counts as loadable here, while Unity checks the scenes in the build
        /// settings.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) { return !string.IsNullOrEmpty(levelName); }

        /// <summary>
        /// The URL is only logged; Unity would open it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>
        /// Quit never ends the process here: it only sets s_QuitRequested after the quit
        /// notification, and a CancelQuit during that notification leaves it false, as does a
        /// nested Quit call.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            if (s_SendingQuit) { s_CancelQuit = false; return; }
            s_SendingQuit = true;
            s_CancelQuit = false;
            try { PlayerLoop.SendApplicationQuit(); }
            finally { s_SendingQuit = false; }
            s_QuitRequested = !s_CancelQuit;
        }
        public static void CancelQuit() { s_CancelQuit = true; s_QuitRequested = false; }

        internal static void Reset()
        {
            s_QuitRequested = false;
            s_CancelQuit = false;
            s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            logMessageReceived = null;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback main = logMessageReceived;
            if (main != null && Thread.CurrentThread.ManagedThreadId == s_MainThread) main(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        [ThreadStatic] static bool s_InLog;

        static void Write(LogType type, object message, string stack)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : type == LogType.Assert ? "[Assert] " : "[Error] ";
            Console.Out.WriteLine(prefix + text + (string.IsNullOrEmpty(stack) ? "" : Environment.NewLine + stack));
            if (s_InLog) return;
            s_InLog = true;
            try { Application.RaiseLog(text, stack ?? "", type); }
            catch (Exception) { }
            finally { s_InLog = false; }
        }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        /// <summary>
        /// The context is ignored, and reflection frames are cut from the printed stack trace,
        /// unlike Unity.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            string stack = exception.StackTrace;
            if (stack != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (string line in stack.Split('\n'))
                    if (line.IndexOf("System.Reflection.", StringComparison.Ordinal) < 0 && line.IndexOf("InvokeStub_", StringComparison.Ordinal) < 0)
                        sb.Append(sb.Length > 0 ? "\n" : "").Append(line.TrimEnd('\r'));
                stack = sb.ToString();
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static int s_Width = 1080, s_Height = 1920;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        /// <summary>
        /// Size and dpi are fixed values, not read from a device.
        /// </summary>
        public static float dpi { get { return 480f; } }
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        internal static void Reset()
        {
            s_Width = 1080; s_Height = 1920; sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The identifier is a hash of persistentDataPath, so changing UNITY_PERSISTENT_DATA_PATH
        /// changes it, unlike Unity's per-device value.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes("device:" + Application.persistentDataPath));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in h) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static bool supportsGyroscope { get { return false; } }
    }
}
