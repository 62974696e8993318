/*
 * Builds the games module in an Autofac container with a recording logger and asks its
 * IAddonsScanService which scan results no fingerprint match accounts for. Five scans are checked
 * against a match on "exact", a match whose last argument is null, and a match covering "Other"
 * and "PARTIAL".
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Fingerprint;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Games.AddonScan;
using Dratavo.Tests.Services;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class AddonsScanTests
    {
        private static ScanResult Scan(string folder, ScanResultStatus status) => new ScanResult { Foldername = folder, Status = status };

        /// <summary>
        /// Each folder becomes one module of a local mod file, so the match covers exactly those
        /// folder names.
        /// </summary>
        private static FingerprintMatch Match(int id, params string[] folders) =>
            new FingerprintMatch(id, 1, ProjectFile.CreateLocalModFile("f.zip", 1, folders.Select(f => new ModFileModule(f, 1, false)).ToList(), 1), new List<ProjectFile>());

        [Fact]
        public void OnlySuccessfulScansThatNoUsableMatchCoversAreUnmatched()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Radium.Games.GamesModule>();
            var logger = new RecordingLogger();
            builder.RegisterInstance(logger).As<Dratavo.Logging.ILogger>();
            using var container = builder.Build();
            var scans = new ConcurrentDictionary<string, ScanResult>();
            foreach (var scan in new[] { Scan("Exact", ScanResultStatus.Success), Scan("partial", ScanResultStatus.Success),
                Scan("Broken", ScanResultStatus.Success), Scan("Loose", ScanResultStatus.Success), Scan("Empty", ScanResultStatus.EmptyDirectory) })
            {
                scans[scan.Foldername] = scan;
            }
            // Unlike Match, the last constructor argument is null, and this match's folder is not
            // counted as covered.
            var broken = new FingerprintMatch(9, 1, ProjectFile.CreateLocalModFile("b.zip", 1, new List<ModFileModule> { new ModFileModule("Broken", 1, false) }, 1), null);
            // "exact" and "PARTIAL" differ in case from the scans "Exact" and "partial", which
            // still count as covered.
            var result = new FingerprintMatchResult(true, new List<FingerprintMatch> { Match(1, "exact"), broken }, new List<FingerprintMatch> { Match(2, "Other", "PARTIAL") });

            var unmatched = container.Resolve<IAddonsScanService>().GetUnmatchedScans(scans, result);

            // The names are sorted because dictionary order is not defined; "Empty" is left out
            // because its status is not Success.
            Assert.Equal(new[] { "Broken", "Loose" }, unmatched.Select(s => s.Foldername).OrderBy(f => f));
            // The match with the null list is reported through the logger by its id.
            Assert.Contains(logger.Errors, e => e.Contains("Addon: 9"));
        }
    }
}
