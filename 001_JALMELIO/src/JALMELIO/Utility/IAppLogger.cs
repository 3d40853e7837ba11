using System;

namespace JALMELIO.Utility
{
    /// <summary>
    /// A log output registered in Logging.loggers.
    /// </summary>
    public interface IAppLogger
    {
        void Log(LogLevel logLevel, string message);
        void LogException(Exception e, string message);
    }
}
