/*
 * Writes log messages through Unity's Debug log, dropping those below a minimum level and
 * splitting very long ones.
 */
using System;
using JALMELIO.Extension;
using UnityEngine;

namespace JALMELIO.Utility
{
    public class UnityDebugLogger : IAppLogger
    {
        private const int MAX_LOG_LENGTH = 15000;

        private LogLevel minLogLevel;

        public UnityDebugLogger(LogLevel minLogLevel)
        {
            this.minLogLevel = minLogLevel;
        }
        
        /// <summary>
        /// Indexed by (int)logLevel - 1, so level values 1, 2 and 3 map to Log, LogWarning and
        /// LogError.
        /// </summary>
        protected static Action<string>[] loggers = new Action<string>[]
        {
            Debug.Log,
            Debug.LogWarning,
            Debug.LogError,
        };

        public virtual void Log(LogLevel logLevel, string message)
        {
            if (logLevel < minLogLevel)
            {
                return;
            }
            // Messages over MAX_LOG_LENGTH characters are split with Chop, and each piece is
            // logged at the same level.
            if (message.Length > MAX_LOG_LENGTH)
            {
                var splitMessage = message.Chop(MAX_LOG_LENGTH);
                for (var i = 0; i < splitMessage.Length; ++i)
                {
                    loggers[(int)logLevel - 1](splitMessage[i]);
                }
            }
            else
            {
                loggers[(int)logLevel - 1](message);
            }
        }

        /// <summary>
        /// Logs at error level regardless of minLogLevel.
        /// </summary>
        public virtual void LogException(Exception e, string message)
        {
            Debug.LogError(message);
            Debug.LogException(e);
        }
    }
}
