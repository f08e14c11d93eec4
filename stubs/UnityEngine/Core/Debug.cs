// Stand-in for the Unity engine: Debug (messages to the console).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert with the value 1, which this enum leaves out.
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_lock = new object();

        static void Write(LogType type, object message)
        {
            string text = message is Object o && !o ? "null" : message?.ToString() ?? "Null";
            lock (s_lock)
            {
                switch (type)
                {
                    case LogType.Log: Console.Out.WriteLine(text); break;
                    case LogType.Warning: Console.Error.WriteLine("Warning: " + text); break;
                    default: Console.Error.WriteLine((type == LogType.Exception ? "Exception: " : "Error: ") + text); break;
                }
            }
            Engine.Logged(type, text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }
}
