namespace Dratavo.Logging
{
    /// <summary>
    /// Severity of a log entry, lowest first. An entry is written when its level is at or above
    /// Logger.LogLevel. The numbers match the LogLevel number in the advanced settings.
    /// Warning, Critical, Log and DEBUG are other names for Warn, Fatal, Info and Debug.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        DEBUG = Debug,
        Info = 2,
        Log = Info,
        Warn = 3,
        Warning = Warn,
        Error = 4,
        Fatal = 5,
        Critical = Fatal,
        AssertionFailed = 6,
    }
}
