/*
 * Tests the version.json model and field patcher, Maven coordinate paths and mirrors, the shell
 * output reader, launch profile resolution parsing, and backup folder timestamps, on files in a
 * fresh temporary folder per test. MinecraftRulesCollection disables parallel running for the
 * collection, and the Forge and instance test classes join it as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Games.Minecraft.Launcher.Profiles.Version1;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Games.Minecraft.Modpack.Backup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Minecraft
{
    /// <summary>Run apart from the other classes: the code under test writes to the static Logger
    /// that the logging tests read back.</summary>
    [CollectionDefinition(nameof(MinecraftRulesTests), DisableParallelization = true)]
    public class MinecraftRulesCollection { }

    /// <summary>
    /// Dratavo.Games.Minecraft's version.json model and patcher, launch profile values, library layout and backup
    /// folder naming, on files the tests write.
    /// </summary>
    [Collection(nameof(MinecraftRulesTests))]
    public class MinecraftRulesTests : IDisposable
    {
        /// <summary>
        /// Unique per test, since xUnit creates a new instance for each.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mc-tests-" + Guid.NewGuid().ToString("N"));

        public MinecraftRulesTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Game arguments mix plain strings with a rule object; the one library carries a linux
        /// rule and a natives classifier.
        /// </summary>
        private const string VersionJson = @"{
  ""id"": ""1.20.1-forge-47.2.0"", ""inheritsFrom"": ""1.20.1"", ""type"": ""release"",
  ""mainClass"": ""cpw.mods.bootstraplauncher.BootstrapLauncher"",
  ""releaseTime"": ""2023-06-12T13:25:51+00:00"",
  ""arguments"": {
    ""game"": [""--launchTarget"", ""forgeclient"", {""rules"": [{""action"": ""allow""}], ""value"": ""--demo""}],
    ""jvm"": [""-Djava.net.preferIPv6Addresses=system""]
  },
  ""libraries"": [
    {""name"": ""org.lwjgl:lwjgl:3.3.1"", ""url"": ""http://127.0.0.1/maven/"",
     ""rules"": [{""action"": ""allow"", ""os"": {""name"": ""linux""}}],
     ""natives"": {""linux"": ""natives-linux""},
     ""downloads"": {""artifact"": {""path"": ""org/lwjgl/lwjgl/3.3.1/lwjgl-3.3.1.jar"", ""size"": 724243},
                     ""classifiers"": {""natives-linux"": {""path"": ""org/lwjgl/lwjgl/3.3.1/lwjgl-3.3.1-natives-linux.jar""}}}}
  ]
}";

        [Fact]
        public void VersionJson_ParsesLaunchArgumentsLibrariesAndIsPatchedInPlace()
        {
            var path = Path.Combine(_dir, "version.json");
            File.WriteAllText(path, VersionJson);

            var json = MinecraftVersionJson.Load(path);
            Assert.Equal("1.20.1", json.InheritsFrom);
            // The plain strings come back as strings and the rule object as a JObject.
            Assert.Equal(new object[] { "--launchTarget", "forgeclient" }, json.Arguments.Game.GetRange(0, 2));
            Assert.IsType<JObject>(json.Arguments.Game[2]);
            Assert.Equal("-Djava.net.preferIPv6Addresses=system", json.Arguments.Jvm[0]);
            var lib = json.Libraries[0];
            Assert.Equal("linux", lib.Rules[0].Os.Name);
            Assert.Equal("natives-linux", lib.Natives.Linux);
            Assert.Equal("org/lwjgl/lwjgl/3.3.1/lwjgl-3.3.1-natives-linux.jar", lib.Downloads.Classifiers.NativesLinux.Path);
            // Classifiers absent from the json, such as windows natives, are null.
            Assert.Null(lib.Downloads.Classifiers.NativesWindows);

            // Writes only the jar and inheritsFrom fields; the rest of the file stays, as the game
            // argument check shows.
            MinecraftVersionJsonPatcher.WriteFields(path, new[]
            {
                new KeyValuePair<string, string>(MinecraftVersionJsonPatcher.kJar, "1.20.1"),
                new KeyValuePair<string, string>(MinecraftVersionJsonPatcher.kInheritsFrom, "1.20.2"),
            });
            var patched = MinecraftVersionJson.Load(path);
            Assert.Equal("1.20.1", patched.Jar);
            Assert.Equal("1.20.2", patched.InheritsFrom);
            Assert.Equal("forgeclient", patched.Arguments.Game[1]);

            // An unknown key throws before anything is written.
            var before = File.ReadAllText(path);
            // "mainClass" is not one of the patcher's keys.
            Assert.Throws<ArgumentException>(() => MinecraftVersionJsonPatcher.WriteFields(path,
                new[] { new KeyValuePair<string, string>("mainClass", "x") }));
            Assert.Equal(before, File.ReadAllText(path));
            // Loading a missing file throws.
            Assert.ThrowsAny<Exception>(() => MinecraftVersionJson.Load(Path.Combine(_dir, "missing.json")));
            // A write that fails (the file is open for reading only) throws too.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.ThrowsAny<IOException>(() => MinecraftVersionJsonPatcher.WriteFields(path,
                    new[] { new KeyValuePair<string, string>(MinecraftVersionJsonPatcher.kJar, "1.20.2") }));
        }

        /// <summary>
        /// Minimal subclass; only LibPath is abstract enough to need supplying here.
        /// </summary>
        private class Package : MavenPackageStringBase
        {
            public Package(string name, Uri url = null) : base(name, url) { }
            public override string LibPath => "libraries";
        }

        [Fact]
        public void ModloaderLibrary_MavenNameResolvesToRelativePathAndMirrors()
        {
            // The classifier becomes a suffix: group dots turn into folders, then
            // artifact/version/artifact-version-classifier.jar.
            var forge = new Package("net.minecraftforge:forge:1.20.1-47.2.0:client", new Uri("http://127.0.0.1:5080/maven/"));
            Assert.Equal("net/minecraftforge/forge/1.20.1-47.2.0/forge-1.20.1-47.2.0-client.jar", forge.RelativeUrlString);
            Assert.Equal(new Uri("http://127.0.0.1:5080/maven/net/minecraftforge/forge/1.20.1-47.2.0/forge-1.20.1-47.2.0-client.jar"),
                forge.GetAbsoluteUrl(forge.PrimaryBaseUrl));
            Assert.Equal(forge.PrimaryBaseUrl, forge.AllBaseUrls[0]);
            // The primary URL followed by each mirror, so one more than the mirror count.
            Assert.Equal(MavenPackageStringBase.LibraryMirrors.Length + 1, forge.AllBaseUrls.Length);

            // An "@ext" suffix sets the extension and is cut off the version.
            var data = new Package("de.oceanlabs.mcp:mcp_config:1.20.1@zip");
            Assert.Equal("zip", data.Extension);
            Assert.Equal("1.20.1", data.Version);
            Assert.Equal("mcp_config-1.20.1.zip", data.FileName);
            Assert.Equal("de.oceanlabs.mcp:mcp_config:1.20.1@zip", data.ToString());
            // "@jar" picks the jar extension explicitly.
            Assert.Equal("net/minecraft/client/1.20.1/client-1.20.1.jar", new Package("net.minecraft:client:1.20.1@jar").RelativeUrlString);
            // A package built without a URL has no base URLs at all.
            Assert.Null(data.AllBaseUrls);
            // A coordinate without colons cannot be split into its parts.
            Assert.ThrowsAny<IndexOutOfRangeException>(() => new Package("no-colons"));
        }

        [Fact]
        public void ShellOutput_ReadsAnOutputLargerThanThePipeHolds()
        {
            // The command emits 100000 "y" and newline pairs, 200000 bytes. The result has 100000
            // y's, so line breaks are not kept.
            var output = Dratavo.Games.Minecraft.Utility.JavaFinder.ShellOutput("sh", "-c \"yes | head -c 200000\"", false, 20000);
            Assert.Equal(new string('y', 100000), output);
        }

        [Fact]
        public void LaunchProfileResolution_IsClampedAndDefaultedWhenReadFromLauncherProfiles()
        {
            // Width "12000" is capped to "9999" and the non-numeric height falls back to "768".
            var profile = JsonConvert.DeserializeObject<LauncherProfileVersion1>(
                @"{""name"":""pack"",""gameDir"":""/inst/pack"",""resolution"":{""width"":""12000"",""height"":""abc""}}");
            Assert.Equal("9999", profile.Resolution.Width);
            Assert.Equal("768", profile.Resolution.Height);
            Assert.Equal("/inst/pack", profile.GameDir);
        }

        [Fact]
        public void InstanceBackupFolders_AreDatedByTheirUnixSuffixElseCreationTime()
        {
            var parser = new BackupFolderNameParser();
            var named = Directory.CreateDirectory(Path.Combine(_dir, "My_Pack_1700000000"));
            var plain = Directory.CreateDirectory(Path.Combine(_dir, "My_Pack_latest"));

            // The suffix 1700000000 is Unix seconds, which is 2023-11-14 22:13:20 UTC.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), parser.GetBackupTimestamp(named));
            // "latest" is not a number, so the folder's creation time is used.
            Assert.Equal(plain.CreationTimeUtc, parser.GetBackupTimestamp(plain));
            // A name with no underscore yields no timestamp.
            Assert.Null(parser.TryGetUnixTimestampFromFolderName("nounderscore"));
        }
    }
}
