namespace JALMELIO.Utility
{
    /// <summary>
    /// Severity of a log message. INFO, WARNING and ERROR start at 1 because UnityDebugLogger maps
    /// them in order onto Debug.Log, LogWarning and LogError; VERBOSE only serves as a minimum level
    /// that lets everything through.
    /// </summary>
    public enum LogLevel
    {
        VERBOSE = 0,
        INFO = 1,
        WARNING = 2,
        ERROR = 3,
    }
}
