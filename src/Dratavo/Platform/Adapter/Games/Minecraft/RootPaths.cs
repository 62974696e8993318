namespace Dratavo.Platform.Adapter.Games.Minecraft
{
    internal class RootPaths
    {
        /// <summary>
        /// The root path installed to default windows instance - %appdata%\.minecraft
        /// </summary>
        internal string DefaultRootPath { get; set; }

        /// <summary>
        /// The root path as defined by the install config
        /// </summary>
        internal string FallbackRootPath { get; set; }

        /// <summary>
        /// The second argument becomes FallbackRootPath, not a second default; both values are
        /// stored as given with no null check.
        /// </summary>
        internal RootPaths(string defaultRootPath, string rootPath)
        {
            DefaultRootPath = defaultRootPath;
            FallbackRootPath = rootPath;
        }
    }
}
