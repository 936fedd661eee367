// Stand-in for UnityEngine.Debug: log lines to the console; drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is a writable field that defaults to true here; Unity's isDebugBuild is a read-only
        /// property set by the build.
        /// </summary>
        public static bool isDebugBuild = true;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            if (message is Exception e)
                Application.RaiseLog(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", type);
            else
                Application.RaiseLog(text, "", type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }
    }
}
