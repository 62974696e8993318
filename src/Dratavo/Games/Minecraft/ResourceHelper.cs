namespace Dratavo.Games.Minecraft
{
    using System;
    using System.IO;
    using System.Reflection;

    using Dratavo.Logging;

    /// <summary>
    /// Helper functions relating to resources within an executable.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Extract the embedded resource into a file.
        /// </summary>
        /// <param name="source">The embedded resource path.</param>
        /// <param name="target">The file path to write the data to.</param>
        public static void ExtractResourceFile(string source, string target)
        {
            try
            {
                // A missing resource name gives a null stream and returns without creating the
                // target file.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    if (stream == null)
                    {
                        return;
                    }

                    // Reads the whole resource in one call, so it is limited to lengths that fit
                    // in an int.
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);

                    // Creates the target folder first, because FileMode.Create does not create
                    // missing directories.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var fs = new FileStream(target, FileMode.Create))
                    {
                        fs.Write(bytes, 0, (int)stream.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot extract resource from assembly");
            }
        }

        /// <summary>
        /// List the resource names in the current assembly.
        /// </summary>
        /// <returns>A list of resources.</returns>
        public static string[] GetResourceNames()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetManifestResourceNames();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot extract resource names from assembly");
                return null;
            }
        }
    }
}
