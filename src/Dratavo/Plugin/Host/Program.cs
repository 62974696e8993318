namespace Dratavo.Plugin.Host
{
    /// <summary>
    /// The agent's entry point: runs the host and returns 0 when it started and exited cleanly.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return new ApiPluginHost().Start(args).GetAwaiter().GetResult() ? 0 : 1;
        }
    }
}
