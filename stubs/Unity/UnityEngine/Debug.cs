// Stand-in for Unity (Debug, Logger, LogType): Unity can't run here, so the game's scripts run on this plain version.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    // The engine's own sink: every message goes to Engine.Logged (host prints it) and Application.logMessageReceived.
    class EngineLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            Application.CallLogCallback(args == null || args.Length == 0 ? format : string.Format(format, args), "", logType);
        }
        public void LogException(Exception exception, Object context)
        {
            Application.CallLogCallback(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType != LogType.Exception) return logType <= filterLogType;
            return false;
        }
        internal static string S(object m) { return m == null ? "Null" : m is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : m.ToString(); }
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", S(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, S(message)); }
        public void Log(LogType logType, string tag, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}: {1}", tag, S(message)); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void Log(string tag, object message) { Log(LogType.Log, tag, message); }
        public void Log(string tag, object message, Object context) { Log(LogType.Log, tag, message, context); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag, message); }
        public void LogWarning(string tag, object message, Object context) { Log(LogType.Warning, tag, message, context); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag, message); }
        public void LogError(string tag, object message, Object context) { Log(LogType.Error, tag, message, context); }
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) { if (logEnabled) logHandler.LogException(exception, null); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug
    {
        internal static readonly EngineLogHandler s_engineHandler = new EngineLogHandler();
        static ILogger s_logger = new Logger(s_engineHandler);
        public static ILogger unityLogger { get { return s_logger; } set { s_logger = value; } }
        /// <summary>
        /// Always true here; Unity gives true only in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        // Engine.Logged sees every message, whatever unityLogger is set to; then the logger has it.
        static void E(LogType t, object message) { Engine.RaiseLogged(t, Logger.S(message)); }
        static void F(LogType t, string format, object[] args) { Engine.RaiseLogged(t, args == null || args.Length == 0 ? format : string.Format(format, args)); }
        public static void Log(object message) { E(LogType.Log, message); s_logger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { E(LogType.Log, message); s_logger.Log(LogType.Log, message, context); }
        public static void LogFormat(string format, params object[] args) { F(LogType.Log, format, args); s_logger.LogFormat(LogType.Log, format, args); }
        /// <summary>
        /// This overload and the context overloads of LogWarningFormat, LogErrorFormat,
        /// LogException and Assert drop context before calling unityLogger, while Unity passes it
        /// on to the log handler.
        /// </summary>
        public static void LogFormat(Object context, string format, params object[] args) { F(LogType.Log, format, args); s_logger.LogFormat(LogType.Log, format, args); }
        public static void LogWarning(object message) { E(LogType.Warning, message); s_logger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { E(LogType.Warning, message); s_logger.Log(LogType.Warning, message, context); }
        public static void LogWarningFormat(string format, params object[] args) { F(LogType.Warning, format, args); s_logger.LogFormat(LogType.Warning, format, args); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { F(LogType.Warning, format, args); s_logger.LogFormat(LogType.Warning, format, args); }
        public static void LogError(object message) { E(LogType.Error, message); s_logger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { E(LogType.Error, message); s_logger.Log(LogType.Error, message, context); }
        public static void LogErrorFormat(string format, params object[] args) { F(LogType.Error, format, args); s_logger.LogFormat(LogType.Error, format, args); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { F(LogType.Error, format, args); s_logger.LogFormat(LogType.Error, format, args); }
        public static void LogException(Exception exception) { Engine.RaiseLogged(LogType.Exception, exception.ToString()); s_logger.LogException(exception); }
        public static void LogException(Exception exception, Object context) { Engine.RaiseLogged(LogType.Exception, exception.ToString()); s_logger.LogException(exception); }
        public static void LogAssertion(object message) { E(LogType.Assert, message); s_logger.Log(LogType.Assert, message); }
        public static void LogAssertionFormat(string format, params object[] args) { F(LogType.Assert, format, args); s_logger.LogFormat(LogType.Assert, format, args); }
        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        public static void Assert(bool condition, string message) { if (!condition) LogAssertion(message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) LogAssertion(message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) LogAssertionFormat(format, args); }
        /// <summary>
        /// Break, ClearDeveloperConsole and the draw methods below do nothing here; in Unity, Break
        /// pauses the Editor, ClearDeveloperConsole clears the development console, and DrawLine
        /// and DrawRay draw in the Scene view.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
