/*
 * Runs real downloads through the services the program registers. An HttpListener on a free
 * loopback port serves zipped files from an in-memory table and records each request. Mocked
 * settings and analytics let the tests read the headers sent and the events raised. The tests
 * cover a download unzipped with the expected headers, a hash mismatch that is refused, an update
 * with no diff package that falls back to the full file and replaces the cache entry, and which
 * platforms report the delta-diff capability.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.TechService.Platform;
using Dratavo.TechService.Projects;
using Dratavo.TechService.Projects.Files;
using Dratavo.TechService.Projects.Files.DeltaDiff;
using Dratavo.TechService.Projects.Integrity;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using Moq;
using Xunit;

namespace Dratavo.Tests.Downloads
{
    /// <summary>
    /// Project file downloads through the program's ProjectFileService, from a file server on
    /// 127.0.0.1 that this test runs.
    /// </summary>
    public class ProjectFileDownloadTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, set as the app data path and the settings' folder, and
        /// deleted in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-downloads-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Filled by the server loop on another thread, hence the lock when adding.
        /// </summary>
        private readonly List<HttpListenerRequest> _requests = new List<HttpListenerRequest>();
        /// <summary>
        /// Each analytics event's name with its data as a dictionary, captured by the mock's
        /// callback.
        /// </summary>
        private readonly List<(string Name, Dictionary<string, object> Data)> _analytics = new List<(string, Dictionary<string, object>)>();

        public ProjectFileDownloadTests()
        {
            Directory.CreateDirectory(_dir);
            // DataPath is static, so each test instance points it at its own folder before the
            // services are built.
            Dratavo.Radium.RadiumApp.DataPath = _dir;
            // The settings manager is a process-wide singleton: it is created with default
            // settings on first use and reused by later test instances.
            if (ElectronSettingsManager.Instance == null)
            {
                ElectronSettingsManager.SetInstance(new ElectronSettingsManager());
                ElectronSettingsManager.Instance.UpdateSettings(new ElectronSettings());
            }
            // Not kept; constructed only for what its constructor does with the sentry.
            new Dratavo.Compression.Zip.ZipUtils(new RecordingSentry());

            // Port 0 lets the OS choose a free port; the probe stops at once so HttpListener can
            // take that port for the base URL.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            // The server loop runs in the background until Dispose closes the listener.
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Any failure to get a request, such as after the listener is closed, ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                lock (_requests) _requests.Add(context.Request);
                // The key is the path without its leading slash; for example, /files/2002.zip
                // looks up files/2002.zip.
                var name = context.Request.Url.AbsolutePath.TrimStart('/');
                // An unknown name gets 404 and body stays null, so nothing is written.
                context.Response.StatusCode = _files.TryGetValue(name, out var body) ? 200 : 404;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The container as the program joins the services a download takes: the domain module
        /// (ProjectFileService), the games' specifications and TechServiceModule's registrations.
        /// </summary>
        private IContainer Build(IPlatformResolver platformResolver = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Plugin.App.DomainModule>();
            builder.RegisterModule<Dratavo.Games.Core.CoreModule>();
            builder.RegisterModule<Dratavo.Games.Wow.WowModule>();
            builder.RegisterModule<Dratavo.TechService.TechServiceModule>();
            // A test may supply its own platform resolver; registered after the modules, it is the
            // one Autofac returns for IPlatformResolver.
            if (platformResolver != null)
            {
                builder.RegisterInstance(platformResolver).As<IPlatformResolver>();
            }

            // What the UI hands in: the settings, and the analytics server (recorded here).
            var settings = new Mock<ISettingsRepository>();
            settings.Setup(s => s.AppProperties).Returns(new AppProperties("1.0", "muid", "agent-test", "desktop", "user", "linux", _dir));
            builder.RegisterInstance(settings.Object).As<ISettingsRepository>();
            var analytics = new Mock<IAnalyticsService>();
            // Every event sent is recorded and reported as delivered.
            analytics.Setup(a => a.TrySendEventAsync(It.IsAny<string>(), It.IsAny<AnalyticsEvent>()))
                .Callback<string, AnalyticsEvent>((name, e) => _analytics.Add((name, e.ToDictionary())))
                .ReturnsAsync(true);
            builder.RegisterInstance(analytics.Object).As<IAnalyticsService>();
            builder.RegisterInstance(new RecordingLogger()).As<Dratavo.Logging.ILogger>();
            return builder.Build();
        }

        /// <summary>
        /// Zips the content into mod/readme.txt, serves the archive as files/&lt;id&gt;.zip and
        /// returns a ProjectFile that points there with its SHA1. A given sha1 replaces the
        /// computed one, so a test can force a mismatch.
        /// </summary>
        private ProjectFile Serve(int fileId, string content, string sha1 = null)
        {
            var zip = new MemoryStream();
            // Disposing the ZipOutputStream finishes the archive before the bytes are taken; it
            // also closes the MemoryStream, but ToArray still works on a closed MemoryStream.
            using (var stream = new ZipOutputStream(zip))
            {
                stream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("mod/readme.txt"));
                var text = System.Text.Encoding.UTF8.GetBytes(content);
                stream.Write(text, 0, text.Length);
            }
            var bytes = zip.ToArray();
            _files[$"files/{fileId}.zip"] = bytes;
            // Lower-case hex without dashes, 40 characters for a SHA1 digest.
            sha1 = sha1 ?? BitConverter.ToString(SHA1.Create().ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            return ProjectFile.CreateModFile(fileId, $"{fileId}.zip", DateTime.UtcNow, bytes.Length, default, default, $"{_baseUrl}files/{fileId}.zip",
                false, 0, 0, null, null, 0, null, null, null, true, default, default, 1001, true, new[] { new FileHash(FileHashType.SHA1, sha1) });
        }

        [Fact]
        public async Task AProjectFileIsDownloadedWithTheServiceHeadersAndUnzipped()
        {
            var service = Build().Resolve<IProjectFileService>();
            var project = new Project { Id = 1001, Name = "Sample Mod", GameId = (int)GameId.Unknown };

            // The 77 passed last is expected back in a request header below.
            var contentPath = await service.GetAsync(new FileQueryArgs(project, null, Serve(2002, "hello"), OperationContext.CreateNullContext(), 77));

            Assert.Equal("hello", File.ReadAllText(Path.Combine(contentPath, "mod", "readme.txt")));
            // Single also proves that exactly one request was made for the file.
            var request = _requests.Single();
            Assert.Equal("desktop", request.Headers["Referer"]);
            Assert.Equal("77", request.Headers["x-elerium-packfileid"]);
            // The same key is expected both as a header and as the api-key query parameter.
            Assert.Equal(Dratavo.Radium.Settings.System.CfCore.Ak, request.Headers["x-api-key"]);
            Assert.Equal(Dratavo.Radium.Settings.System.CfCore.Ak, request.QueryString["api-key"]);
        }

        [Fact]
        public async Task AFileWhoseHashDoesNotMatchIsRefused()
        {
            var service = Build().Resolve<IProjectFileService>();
            var project = new Project { Id = 1001, Name = "Sample Mod", GameId = (int)GameId.Unknown };

            // The expected hash is overridden so it differs from the served archive's, and
            // GetAsync must throw the integrity exception rather than return a path.
            await Assert.ThrowsAsync<ModFileIntegrityCheckFailedException>(() =>
                service.GetAsync(new FileQueryArgs(project, null, Serve(2002, "hello", sha1: new string('0', 40)), OperationContext.CreateNullContext())));
        }

        [Fact]
        public async Task AnUpdateWithoutADiffPackageFallsBackToTheFullFileAndCachesIt()
        {
            // Only IsWindows is set up; other platform checks return Moq's default of false.
            var windows = new Mock<IPlatformResolver>();
            windows.Setup(p => p.IsWindows()).Returns(true);
            var container = Build(windows.Object);
            var cache = container.Resolve<IFileCacheRepository>();
            var cached = Path.Combine(_dir, "current.zip");
            File.WriteAllText(cached, "old");
            // The cache says file 2001 of project 1001 is on disk at current.zip, making this an
            // update from 2001 to 2002.
            cache.Add(1001, 2001, cached);
            var project = new Project { Id = 1001, Name = "Sample Mod", GameId = (int)GameId.WorldOfWarcraft };

            // Only the two full archives are served, so any request for a diff package gets 404.
            var contentPath = await container.Resolve<IProjectFileService>()
                .GetAsync(new FileQueryArgs(project, Serve(2001, "old"), Serve(2002, "new"), OperationContext.CreateNullContext()));

            Assert.Equal("new", File.ReadAllText(Path.Combine(contentPath, "mod", "readme.txt")));
            // The fallback shows only in analytics: a single failure event whose reason is
            // DiffFileNotFound.
            var failure = _analytics.Single(a => a.Name == "cf_app_file_apply_diff_patch_failed").Data;
            Assert.Equal("DiffFileNotFound", failure["reason"]);
            // After the update the cache holds the new file and no longer the old one.
            Assert.True(cache.Exists(1001, 2002));
            Assert.False(cache.Exists(1001, 2001));
        }

        [Fact]
        public void DeltaDiffsAreACapabilityOfWindowsOnly()
        {
            var windows = new Mock<IPlatformResolver>();
            windows.Setup(p => p.IsWindows()).Returns(true);
            var mac = new Mock<IPlatformResolver>();
            mac.Setup(p => p.IsMacOS()).Returns(true);

            // True when IsWindows is true, false when only IsMacOS is.
            Assert.True(new PlatformCapabilitiesService(windows.Object).HasCapability(PlatformCapability.FileDeltaDiff));
            Assert.False(new PlatformCapabilitiesService(mac.Object).HasCapability(PlatformCapability.FileDeltaDiff));
        }
    }
}
