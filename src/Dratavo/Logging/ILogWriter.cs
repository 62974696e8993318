/*
 * Contract for a sink that receives log entries and a JSON serializer.
 */
using Newtonsoft.Json;

namespace Dratavo.Logging
{
    public interface ILogWriter
    {
        void Write(LogFileEntry entry);
        void Initialize(JsonSerializer serializer);
    }
}
