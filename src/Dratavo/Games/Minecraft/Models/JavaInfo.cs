/*
 * Describes a Java installation by running its executable with "-version", then parsing the quoted
 * version text into numeric parts that give a sort order. BuildFromJavaPath checks the path first,
 * runs the executable with a timeout, and fills the fields from the output. It returns null if the
 * file is missing, the name is wrong, the output is empty, or any step throws. CompareTo ranks
 * Major, Minor, Revision and Build in that order, and IsJava8 and the display strings read those
 * same fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Dratavo.Extensions;
using Dratavo.Games.Minecraft.Utility;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class JavaInfo : IComparable<JavaInfo>
    {
        public static JavaInfo BuildFromJavaPath(string javaPath)
        {
            // Every "javaw" in the string becomes "java", so "bin\javaw.exe" is probed as
            // "bin\java.exe", while Path still keeps the caller's original string.
            var path = javaPath.Replace("javaw", "java");
            if (!File.Exists(path))
            {
                Logger.Warn("Invalid java detection path: " + javaPath);
                return null;
            }

            // The suffix test runs on the rewritten path and ignores case, so "JAVA.EXE" passes.
            if (!path.EndsWith("java.exe", StringComparison.OrdinalIgnoreCase) && !path.EndsWith("java", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Warn("Invalid java detection path: " + javaPath);
                return null;
            }

            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                var output = JavaFinder.ShellOutput(path, "-version", true, MCConstants.JavaDetectionTimeout);
                // The elapsed time is only written to the log below.
                long elapsedTime = sw.ElapsedMilliseconds;
                sw.Stop();
                if (output == null || output == string.Empty)
                {
                    return null;
                }

                var javaInfo = new JavaInfo();

                // The version is the text between the first pair of double quotes: output java
                // version "1.8.0_291" gives "1.8.0_291", and output with no quote gives
                // "0.0.0_00".
                var split = output.Split('"');

                javaInfo.Version = split.Length < 2 ? "0.0.0_00" : split[1];
                javaInfo.OrigVersion = javaInfo.Version;
                // Any "64-" anywhere in the output counts, such as in "64-Bit Server VM"; without
                // it the install is reported as 32 bit.
                javaInfo.Is64Bit = output.IndexOf("64-", StringComparison.OrdinalIgnoreCase) >= 0;
                javaInfo.Path = javaPath;
 
                // "1.8.0_291" splits into 1, 8, 0, 291, and "17.0.2" into 17, 0, 2 with Build 0. A
                // non-numeric part such as "ea" in "17-ea" makes int.Parse throw, and the catch
                // below returns null.
                var versionParts = javaInfo.Version.Split(new[] { ".", "_", "-" }, StringSplitOptions.RemoveEmptyEntries);
                javaInfo.Major = int.Parse(versionParts[0]);
                javaInfo.Minor = versionParts.Length > 1 ? int.Parse(versionParts[1]) : 0;
                javaInfo.Revision = versionParts.Length > 2 ? int.Parse(versionParts[2]) : 0;
                javaInfo.Build = versionParts.Length > 3 ? int.Parse(versionParts[3]) : 0;
                // This is the only place SupportedVersion becomes true, so objects from the
                // constructors keep it false.
                javaInfo.SupportedVersion = true;
 
                Logger.Info($"Java version {javaInfo.Major}.{javaInfo.Minor}.{javaInfo.Revision} found at {javaInfo.Path} taking {elapsedTime}ms");
                return javaInfo;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Java executable returned unexpected output. Skipping...");
                return null;
            }
        }

        [JsonConstructor]
        public JavaInfo()
        {
        }

        /// <summary>
        /// Carries only Major and Minor, with Revision and Build at zero, so comparing against it
        /// weighs just those two parts; Version and Is64Bit stay unset.
        /// </summary>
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
        public bool SupportedVersion { get; private set; }
        public bool HasJava8 { get; set; }
        public bool Is64Bit { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }

        public string DisplayString => $"Java Version: {VersionToString()}({(Is64Bit ? "64" : "32")} Bit) at {Path}";
        public string DisplayVersionString => $"Java: {VersionToString()} ({(Is64Bit ? "64" : "32")} Bit)";

        public int CompareTo(JavaInfo other)
        {
            if (other.Major > Major)
            {
                return -1;
            }
            if (other.Major < Major)
            {
                return 1;
            }
            if (other.Minor > Minor)
            {
                return -1;
            }
            if (other.Minor < Minor)
            {
                return 1;
            }
            if (other.Revision > Revision)
            {
                return -1;
            }
            if (other.Revision < Revision)
            {
                return 1;
            }
            if (other.Build > Build)
            {
                return -1;
            }
            if (other.Build < Build)
            {
                return 1;
            }

            return 0;
        }

        public bool IsJava8()
        {
            // Matches the "1.x" numbering only, so a version parsed as "8.0.292" gives Major 8 and
            // is not counted.
            return Major == 1 && Minor == 8;
        }

        public string VersionToString()
        {
            return $"{Major}.{Minor}.{Revision}.{Build}";
        }
    }
}
