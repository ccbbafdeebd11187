// Stand-in for the master-server framework's logging: named loggers with a level filter, printed through the engine's Debug.
using UnityEngine;

namespace Barebones.Logging
{
    public enum LogLevel { All = 0, Trace = 1, Debug = 2, Info = 3, Warn = 4, Error = 5, Fatal = 6, Off = 7 }

    public class BmLogger
    {
        /// <summary>Messages below this level are dropped by every logger.</summary>
        public static LogLevel GlobalLogLevel = LogLevel.All;

        public string Name { get; }
        public LogLevel LogLevel { get; set; } = LogLevel.Info;

        public BmLogger(string name) { Name = name; }

        public bool IsLogging(LogLevel level) { return level != LogLevel.Off && level >= LogLevel && level >= GlobalLogLevel; }

        public void Log(LogLevel level, object message)
        {
            if (!IsLogging(level)) return;
            var line = "[" + level + " | " + Name + "] " + message;
            if (level >= LogLevel.Error) UnityEngine.Debug.LogError(line);
            else if (level == LogLevel.Warn) UnityEngine.Debug.LogWarning(line);
            else UnityEngine.Debug.Log(line);
        }

        public void Trace(object message) { Log(LogLevel.Trace, message); }
        public void Debug(object message) { Log(LogLevel.Debug, message); }
        public void Info(object message) { Log(LogLevel.Info, message); }
        public void Warn(object message) { Log(LogLevel.Warn, message); }
        public void Error(object message) { Log(LogLevel.Error, message); }
        public void Fatal(object message) { Log(LogLevel.Fatal, message); }
    }

}
