// Stand-in of the Unity engine's logging (UnityEngine.Debug, Application, LogType) for this
// project: only what the game's scripts call. Lines go to the console, as the player's log does.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        LinuxEditor
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// Raised for each line that Debug writes.
        /// </summary>
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The stand-in plays scripts as the editor's play mode does; a test may set another.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxEditor;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        /// <summary>
        /// Raises the exception as "type name: message" with its stack trace.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            Console.WriteLine(exception);
            string condition = string.Format("{0}: {1}", exception.GetType().Name, exception.Message);
            Application.RaiseLogMessage(condition, exception.StackTrace, LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            string condition = (message == null) ? "Null" : message.ToString();
            Console.WriteLine(condition);
            Application.RaiseLogMessage(condition, string.Empty, type);
        }
    }
}
