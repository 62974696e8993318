/*
 * Two unsigned 16-bit advanced options, the file scan job count and the log level, fixed at
 * construction; each ranges from 0 to 65535.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class AdvancedSettings
    {
        public AdvancedSettings(ushort fileScanJobsCount, ushort logLevel)
        {
            FileScanJobsCount = fileScanJobsCount;
            LogLevel = logLevel;
        }

        public ushort FileScanJobsCount { get; private set; }

        public ushort LogLevel { get; private set; }
    }
}
