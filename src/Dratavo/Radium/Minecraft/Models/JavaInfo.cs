/*
 * Describes one Java installation on disk. BuildFromJavaPath runs the executable with -version,
 * parses the quoted version into Major, Minor, Revision and Build, and records bitness and path.
 * Instances compare by those four numbers in order, so a sorted list runs from oldest to newest.
 */
using System;
using System.IO;
using System.Reflection;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.Utility;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class JavaInfo : IComparable<JavaInfo>
    {
        public bool SupportedVersion { get; private set; }

        public static JavaInfo BuildFromJavaPath( string javaPath )
        {
            // Every "javaw" in the path becomes "java", so ".../bin/javaw.exe" is probed as
            // ".../bin/java.exe"; the original path is still what gets stored in Path.
            var javaPathCounterPart = javaPath.Replace( "javaw", "java" );
            if ( !File.Exists( javaPathCounterPart ) )
            {
                Logger.Warn( $"Invalid java detection path: {javaPath}" );
                return null;
            }
            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                var execOutput = JavaFinder.ShellOutput( javaPathCounterPart, @"-version", true, 2500 );
                // Elapsed time is read before Stop and is used only in the log line.
                var execRuntime = stopWatch.ElapsedMilliseconds;
                stopWatch.Stop();
                if ( execOutput == null || execOutput == string.Empty )
                {
                    return null;
                }
                var javaInfo = new JavaInfo();

                // parse info from string
                var stringV = execOutput.Split('\"');
                // Output such as `java version "1.8.0_281"` splits on quotes so that piece 1 is
                // the version; output with no quote falls back to "0.0.0_00".
                javaInfo.Version = stringV.Length < 2 ? "0.0.0_00" : stringV[1];
                javaInfo.OrigVersion = javaInfo.Version;
                // Any "64-" in the upper-cased output, as in "64-Bit Server VM", marks it 64-bit;
                // otherwise Is64Bit stays false.
                javaInfo.Is64Bit = execOutput.ToUpper().Contains("64-");
                javaInfo.Path = javaPath;

                // parse individual version attributes
                var stringVersion = javaInfo.Version.Split(new[] { ".", "_", "-" } , StringSplitOptions.RemoveEmptyEntries);
                // Splitting on '.', '_' and '-' turns "1.8.0_281" into 1, 8, 0, 281 and "17.0.2"
                // into 17, 0, 2 with Build 0; a non-numeric piece such as "ea" makes int.Parse
                // throw, and the catch returns null.
                javaInfo.Major = int.Parse( stringVersion[0] );
                javaInfo.Minor = stringVersion.Length > 1 ? int.Parse( stringVersion[1] ) : 0;
                javaInfo.Revision = stringVersion.Length > 2 ? int.Parse( stringVersion[2] ) : 0;
                javaInfo.Build = stringVersion.Length > 3 ?int.Parse( stringVersion[3] ) : 0;
                // Set for every successful parse; HasJava8 is not set on this path.
                javaInfo.SupportedVersion = true;
                Logger.Info( $"Java version {javaInfo.Major}.{javaInfo.Minor}.{javaInfo.Revision} found at {javaInfo.Path} taking {execRuntime}ms");
                return javaInfo;
            }
            catch ( Exception e )
            {
                Logger.Warn( e , @"Java executable returned unexpected output. Skipping..." );
                return null;
            }
        }

        [JsonConstructor]
        public JavaInfo() { }

        public JavaInfo(int major, int minor)
        {
            Path = null;
            Major = major;
            Minor = minor;
            Revision = 0;
            Build = 0;
        }

        public string Path { get; set; }

        public string Version { get; set; }

        public string OrigVersion { get; set; }

        public bool HasJava8 { get; set; }

        public bool Is64Bit { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Revision { get; set; }

        public int Build { get; set; }

        public string DisplayString => $"Java Version: {VersionToString()}({(Is64Bit ? "64" : "32")} Bit) at {Path}";
        public string DisplayVersionString => $"Java: {VersionToString()} ({(Is64Bit ? "64" : "32")} Bit)";

        public int CompareTo( JavaInfo other )
        {
            if ( other.Major > Major ) return -1;
            if ( other.Major < Major ) return 1;
            if ( other.Minor > Minor ) return -1;
            if ( other.Minor < Minor ) return 1;
            if ( other.Revision > Revision ) return -1;
            if ( other.Revision < Revision ) return 1;
            if ( other.Build > Build ) return -1;
            if ( other.Build < Build ) return 1;
            return 0;
        }

        /// <summary>
        /// Matches the 1.x numbering, where "1.8.0_281" parses to Major 1, Minor 8; a version such
        /// as "8.0.1" gives Major 8 and returns false.
        /// </summary>
        public bool IsJava8()
        {
            return Major == 1 && Minor == 8;
        }

        public string VersionToString()
        {
            return $"{Major}.{Minor}.{Revision}.{Build}";
        }
    }
}
