/*
 * Runs the prerequisite install end to end. A local `HttpListener` serves an in-memory zip, the
 * real tech, domain, core, games and install-task modules are wired with mocked project
 * repository, event bus, settings and analytics, and a stub game service records what it was
 * handed. The test starts the install, waits for the completion event, then checks that the stub
 * read the unzipped file. The constructor must run before any request, and `_zip` must be set
 * before the download happens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.GamePrerequisites;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class GamePrerequisitesInstallTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance. It is also used as the app's data path and as the folder in
        /// the app properties.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-prereqs-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        /// <summary>
        /// Read by the server loop at request time, so the test sets it before starting the
        /// install.
        /// </summary>
        private byte[] _zip;

        public GamePrerequisitesInstallTests()
        {
            Directory.CreateDirectory(_dir);
            // Static, so it sets the data path for the whole process, not just this test.
            Dratavo.Radium.RadiumApp.DataPath = _dir;
            // The settings manager is a process-wide singleton. It is created only if nothing else
            // has set it already.
            if (ElectronSettingsManager.Instance == null)
            {
                ElectronSettingsManager.SetInstance(new ElectronSettingsManager());
                ElectronSettingsManager.Instance.UpdateSettings(new ElectronSettings());
            }
            new Dratavo.Compression.Zip.ZipUtils(new RecordingSentry());
            // Binding to port 0 lets the OS pick a free loopback port. The probe is stopped so the
            // `HttpListener` can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            _listener.Prefixes.Add(_baseUrl);
            probe.Stop();
            _listener.Start();
            // Answers every request with the current `_zip` bytes whatever the URL, until the
            // listener stops. After `Close`, `GetContextAsync` throws and the loop returns.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    context.Response.OutputStream.Write(_zip, 0, _zip.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Closing the listener first ends the server loop before the folder it served is
            // deleted.
            _listener.Close();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>A game's own prerequisites service, as a game module registers one.</summary>
        private class InstallerPrerequisites : IConcreteGamePrerequisitesService
        {
            /// <summary>
            /// Completes with the instance id and the text of install.txt found under the folder
            /// given for this game. A second call would throw, because `SetResult` can only succeed
            /// once.
            /// </summary>
            public readonly TaskCompletionSource<string> Installed = new TaskCompletionSource<string>();
            public GameId GameId => GameId.StardewValley;
            /// <summary>
            /// Matches the id of the project the mock repository returns below.
            /// </summary>
            public IEnumerable<int> GamePrerequisites { get; set; } = new[] { 2400 };
            public Task InstallPrerequisites(string guid, Dictionary<GameId, string> folders)
            {
                Installed.SetResult(guid + " " + File.ReadAllText(Path.Combine(folders[GameId], "SMAPI", "install.txt")));
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task TheGamesPrerequisiteIsDownloadedUnzippedAndHandedToTheGamesInstaller()
        {
            var zip = new MemoryStream();
            // Disposing the `ZipOutputStream` writes the central directory. It also closes the
            // `MemoryStream`, but `ToArray` still works on a closed `MemoryStream`.
            using (var stream = new ZipOutputStream(zip))
            {
                stream.PutNextEntry(new ZipEntry("SMAPI/install.txt"));
                stream.Write(new byte[] { (byte)'o', (byte)'k' }, 0, 2);
            }
            _zip = zip.ToArray();
            // Lowercase hex with the hyphens removed, for example "A1-B2" becomes "a1b2".
            var sha1 = BitConverter.ToString(SHA1.Create().ComputeHash(_zip)).Replace("-", "").ToLowerInvariant();
            // The file's download URL points at the local server, and it carries the SHA-1 of the
            // same bytes. Its id 3001 is the project's `DefaultFileId`.
            var file = ProjectFile.CreateModFile(3001, "smapi.zip", DateTime.UtcNow, _zip.Length, default, default, _baseUrl + "smapi.zip",
                false, 0, 0, null, null, 0, null, null, null, true, default, default, 2400, true, new[] { new FileHash(FileHashType.SHA1, sha1) });
            var project = new Project { Id = 2400, Name = "SMAPI", GameId = (int)GameId.StardewValley, DefaultFileId = 3001, LatestFiles = new List<ProjectFile> { file } };
            var projects = new Mock<IProjectRepository>();
            // Set up only for these exact arguments. Any other call gets null from the loose mock.
            projects.Setup(r => r.GetProjectByIdAsync(2400, true, false)).ReturnsAsync(project);
            var published = new TaskCompletionSource<GameId>();
            var events = new Mock<IEventBusService>();
            // Completes `published` with the event's game id, which the test awaits instead of the
            // install call.
            events.Setup(e => e.Publish(It.IsAny<GamePrerequisitesInstallCompletedEvent>(), It.IsAny<CancellationToken>()))
                .Callback<GamePrerequisitesInstallCompletedEvent, CancellationToken>((e, _) => published.SetResult(e.GameId)).Returns(Task.CompletedTask);
            var installer = new InstallerPrerequisites();

            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.TechServiceModule>();
            builder.RegisterModule<Dratavo.Plugin.App.DomainModule>();
            builder.RegisterModule<Dratavo.Games.Core.CoreModule>();
            builder.RegisterModule<Dratavo.Radium.Games.GamesModule>();
            builder.RegisterModule<Dratavo.Radium.InstallManagement.InstallTaskModule>();
            // Registered after the modules. For a single resolve, Autofac uses the last
            // registration, so these instances replace any the modules provide.
            builder.RegisterInstance(installer).As<IConcreteGamePrerequisitesService>();
            builder.RegisterInstance(projects.Object).As<IProjectRepository>();
            builder.RegisterInstance(events.Object).As<IEventBusService>();
            var settings = new Mock<ISettingsRepository>();
            settings.Setup(s => s.AppProperties).Returns(new AppProperties("1.0", "muid", "agent-test", "desktop", "user", "linux", _dir));
            builder.RegisterInstance(settings.Object).As<ISettingsRepository>();
            builder.RegisterInstance(new Mock<IAnalyticsService>().Object).As<IAnalyticsService>();
            builder.RegisterInstance(new RecordingLogger()).As<Dratavo.Logging.ILogger>();
            builder.RegisterInstance(new RecordingSentry()).As<Dratavo.Common.Sentry.ISentryService>();
            using var container = builder.Build();

            // The test does not wait on this call itself; completion is detected through the
            // published event below.
            container.Resolve<IGamePrerequisitesInstallService>().InstallGamePrerequisites("instance-1", GameId.StardewValley);

            // If the 20-second delay finishes first, `Assert.Same` fails instead of letting the
            // test hang.
            Assert.Same(published.Task, await Task.WhenAny(published.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal(GameId.StardewValley, await published.Task);
            // Shows that the installer got both the instance id and the two-byte "ok" entry from
            // the downloaded archive.
            Assert.Equal("instance-1 ok", await installer.Installed.Task);
        }
    }
}
