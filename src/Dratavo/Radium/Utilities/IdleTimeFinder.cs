namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Idle Time Finder
    /// </summary>
    public class IdleTimeFinder
    {
    }
}
