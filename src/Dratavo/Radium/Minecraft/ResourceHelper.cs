/*
 * Reads resources embedded in the executing assembly, either copying one to a file on disk or
 * listing all resource names; both methods log failures rather than throw.
 */
using System;
using System.IO;

using System.Reflection;
using Dratavo.Logging;

namespace Dratavo.Radium.Minecraft
{
    public static class ResourceHelper
    {
        public static void ExtractResourceFile(string source, string target)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using ( var resourceStream = assembly.GetManifestResourceStream( source ) )
                {
                    // An unknown resource name yields a null stream, so the method returns without
                    // writing or logging anything.
                    if ( resourceStream == null )
                    {
                        return;
                    }
                    // The whole resource is buffered in memory before writing; CreateDirectory
                    // makes any missing folders of target, and FileMode.Create overwrites an
                    // existing file.
                    var resourceData = new byte[resourceStream.Length];
                    resourceStream.Read( resourceData, 0, (int)resourceStream.Length );
                    Directory.CreateDirectory( Path.GetDirectoryName( target ) );
                    using ( var fileStream = new FileStream( target,FileMode.Create ) )
                    {
                        fileStream.Write( resourceData, 0, (int)resourceStream.Length );
                    }
                }
            }
            catch ( Exception e )
            {
                // Callers get no signal of failure; this log entry is the only trace.
                Logger.Error( e , @"Cannot extract resource from assembly" );
            }
        }

        public static string[] GetResourceNames()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                return assembly.GetManifestResourceNames();
            }
            catch ( Exception e )
            {
                Logger.Error( e , @"Cannot extract resource names from assembly" );
                // Null, not an empty array, signals failure, so callers must check for it.
                return null;
            }
        }
    }
}
