// Stand-in for UnityEngine.Application, Screen and SystemInfo: the running player's facts.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13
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
        French = 14,
        German = 15,
        Italian = 21,
        Korean = 23,
        Russian = 30,
        Spanish = 34
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string dataPath;

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// These are fixed values a test may assign, where Unity's read-only properties report the
        /// device's actual network state and language.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("FLATARMY_DATA");
                    dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "FlatArmyData") : env;
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Settable here, unlike Unity's read-only property.
            set { dataPath = value; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// Only prints the address and opens nothing, unlike Unity.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers != null)
                handlers(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size and dpi, not read from any display.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 160f;
    }

    public static class SystemInfo
    {
        static string deviceId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, "device_id");
                    if (File.Exists(file))
                        deviceId = File.ReadAllText(file).Trim();
                    else
                    {
                        deviceId = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, deviceId);
                    }
                }
                return deviceId;
            }
            // Settable here, unlike Unity's read-only property.
            set { deviceId = value; }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }
}
