using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Dratavo.Logging
{
    /// <summary>
    /// Writes each entry as one JSON line into a new file "{Name}_{start time}.log" and, when
    /// opened, removes the oldest of that name beyond LogRetainCount.
    /// </summary>
    internal sealed class LogFileWriter : ILogWriter, IDisposable
    {
        private readonly StreamWriter _writer;
        private JsonSerializer _serializer;

        public LogFileWriter(LoggerConfig config)
        {
            FilePath = Path.Combine(config.LogDirectory, $"{config.Name}_{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}.log");
            _writer = new StreamWriter(new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };

            var old = new DirectoryInfo(config.LogDirectory).GetFiles(config.Name + "_*.log")
                .OrderByDescending(f => f.Name)
                .Skip(Math.Max(config.LogRetainCount, 1));
            foreach (var file in old)
            {
                try
                {
                    file.Delete();
                }
                catch (IOException)
                {
                    // Still open elsewhere: it goes on a later start.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public string FilePath { get; }

        public void Initialize(JsonSerializer serializer)
        {
            _serializer = serializer;
        }

        public void Write(LogFileEntry entry)
        {
            _serializer.Serialize(_writer, entry);
            _writer.WriteLine();
        }

        public void Flush() => _writer.Flush();

        public void Dispose() => _writer.Dispose();
    }
}
