namespace Dratavo.Plugin
{
    /// <summary>
    /// The operating systems the agent runs on.
    /// </summary>
    internal enum NativePlatform
    {
        Windows,
        Osx,
        Linux
    }
}
