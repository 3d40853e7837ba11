using System;
using System.Collections.Generic;

namespace JALMELIO.Utility
{
    /// <summary>
    /// Formats messages once and hands them to every registered logger. By default warnings and
    /// errors go to the Unity console; the application may replace or add loggers.
    /// </summary>
    public static class Logging
    {
        public static readonly List<IAppLogger> loggers = new List<IAppLogger>
        {
            new UnityDebugLogger(LogLevel.WARNING)
        };

        /// <summary>
        /// "TypeName" of the object, used to prefix log lines; a null object gives "null". Also
        /// callable on the object itself (this.GetLogPrefix()).
        /// </summary>
        public static string GetLogPrefix(this object obj)
        {
            if (obj == null)
            {
                return "null";
            }
            return obj.GetType().Name;
        }

        public static void Log(string format, params object[] args)
        {
            Write(LogLevel.INFO, format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            Write(LogLevel.WARNING, format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            Write(LogLevel.ERROR, format, args);
        }

        public static void LogException(Exception e, string format, params object[] args)
        {
            string message = Format(format, args);
            foreach (var logger in loggers.ToArray())
            {
                try
                {
                    logger.LogException(e, message);
                }
                catch (Exception)
                {
                    // A failing logger must not break the caller or the other loggers.
                }
            }
        }

        static void Write(LogLevel level, string format, object[] args)
        {
            string message = Format(format, args);
            foreach (var logger in loggers.ToArray())
            {
                try
                {
                    logger.Log(level, message);
                }
                catch (Exception)
                {
                    // A failing logger must not break the caller or the other loggers.
                }
            }
        }

        /// <summary>
        /// Messages without arguments are taken as they are, so text holding braces is not
        /// mistaken for a format; a bad format falls back to the raw text and its arguments.
        /// </summary>
        static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return "null";
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
