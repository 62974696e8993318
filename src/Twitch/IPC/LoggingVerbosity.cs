/*
 * Levels of logging detail, from none through minimal to verbose.
 */
namespace Twitch.IPC
{
    public enum LoggingVerbosity
    {
        None,
        Minimal,
        Verbose
    }
}
