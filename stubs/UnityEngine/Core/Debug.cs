// Stand-in for UnityEngine.Debug (and LogType): messages go to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context argument is ignored here, while Unity uses it to link the console message to
        /// that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception == null ? "null" : exception.GetType().FullName + ": " + exception.Message, Trim(exception?.StackTrace));
        }
        /// <summary>The stack trace without the engine's reflection frames.</summary>
        static string Trim(string stack)
        {
            if (stack == null) return null;
            var keep = new System.Text.StringBuilder();
            foreach (string line in stack.Split('\n'))
                if (!line.Contains(" System.Reflection.") && !line.Contains(" System.RuntimeMethodHandle.") && !line.Contains(" UnityEngine.Engine.")) keep.Append(line.TrimEnd('\r')).Append('\n');
            return keep.ToString().TrimEnd('\n');
        }
        /// <summary>
        /// The DrawLine and DrawRay calls have empty bodies here and draw nothing, while Unity
        /// draws these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static readonly object s_lock = new object();
        static void Write(LogType type, object message, string stackTrace = null)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_lock)
            {
                switch (type)
                {
                    case LogType.Log: Console.WriteLine(text); break;
                    case LogType.Warning: Console.WriteLine("Warning: " + text); break;
                    case LogType.Exception: Console.WriteLine(text + (stackTrace != null ? Environment.NewLine + stackTrace : "")); break;
                    default: Console.WriteLine("Error: " + text); break;
                }
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
