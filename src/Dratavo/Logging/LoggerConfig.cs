namespace Dratavo.Logging
{
    /// <summary>
    /// Where Logger.Init writes: log files named "{Name}_{start time}.log" in LogDirectory, of
    /// which the newest LogRetainCount are kept.
    /// </summary>
    public class LoggerConfig
    {
        public LoggerConfig(string logDirectory, string name)
        {
            LogDirectory = logDirectory;
            Name = name;
        }

        public string LogDirectory { get; }

        public string Name { get; }

        public int LogRetainCount { get; set; } = 10;
    }
}
