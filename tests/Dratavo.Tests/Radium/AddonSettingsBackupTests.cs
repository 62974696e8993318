/*
 * Two tests drive Radium's add-on profiles through a BadServiceLocator holding mocked repositories
 * and service clients. They swap the static ElectronSettingsManager, BadServiceLocator and
 * SyncManager instances and restore them in finally blocks. The backup test lays out a
 * saved-variables tree under a temporary install path, captures the bytes handed to
 * SaveUserBackupAsync and opens them as a zip after the call returns Failure. The sync test has
 * JoinSyncGroupAsync answer GroupNotFound and then Success, and checks that the join ends in
 * Success with one snapshot saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.ModSync;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games.Instance;
using Dratavo.Server.Communication;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class AddonSettingsBackupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own uniquely named
        /// folder, which Dispose removes.
        /// </summary>
        private readonly DirectoryInfo _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N")));

        public void Dispose() => _root.Delete(true);

        [Fact]
        public async Task TheBackupZipHoldsEachSavedVariablesFileUnderItsRelativePath()
        {
            // The path matches the three game settings set below: starting folder WTF, folder
            // filter SavedVariables and file filter *.lua.
            var saved = Directory.CreateDirectory(Path.Combine(_root.FullName, "WTF", "Account", "ME", "SavedVariables"));
            File.WriteAllText(Path.Combine(saved.FullName, "ModA.lua"), "ModA_DB = {}");
            var game = new Game();
            // GetProperty returns null for a misspelt name, which would surface here as a
            // NullReferenceException.
            foreach (var (name, value) in new[] { ("AddonSettingsStartingFolder", "WTF"), ("AddonSettingsFolderFilter", "SavedVariables"), ("AddonSettingsFileFilter", "*.lua") })
                typeof(Game).GetProperty(name).SetValue(game, value);
            var instance = new Mock<IGameInstance>();
            instance.SetupGet(i => i.Game).Returns(game);
            instance.SetupGet(i => i.InstallPath).Returns(_root.FullName);
            var guid = Guid.NewGuid();
            var instances = new Mock<IGameInstanceRepository>();
            instances.Setup(r => r.Get(guid)).Returns(instance.Object);
            byte[] uploaded = null;
            var client = new Mock<IAddonServiceClient>();
            // Game id 5 matches the profile's second constructor argument; the callback keeps the
            // uploaded bytes and the reply carries a 500 status.
            client.Setup(c => c.SaveUserBackupAsync(5, It.IsAny<long>(), 0, 0, It.IsAny<byte[]>()))
                .Callback<int, long, int, int, byte[]>((_, _, _, _, data) => uploaded = data)
                .ReturnsAsync(new ServiceResponse<SaveUserBackupStatus>(HttpStatusCode.InternalServerError));
            var previousSettings = ElectronSettingsManager.Instance;
            var previousLocator = BadServiceLocator.Instance;
            try
            {
                new ZipUtils(new RecordingSentry());
                var settings = new ElectronSettingsManager();
                // The 1000-byte backup space is larger than the 12-byte file written above.
                settings.UpdateSettings(new ElectronSettings { AddonSettings = new Dratavo.Domain.Settings.ModSettings { BackupSpaceInBytes = 1000 } });
                ElectronSettingsManager.SetInstance(settings);
                BadServiceLocator.SetInstance(new BadServiceLocator(null, null, null, instances.Object, client.Object, null, null, null, null, null, null));

                // The 500 reply from the mocked upload comes back as Failure, but the archive has
                // already been captured by then.
                Assert.Equal(SaveUserBackupStatus.Failure, await new AddOnSettingsProfile(guid, 5).BackupAsync());
            }
            finally
            {
                ElectronSettingsManager.SetInstance(previousSettings);
                BadServiceLocator.SetInstance(previousLocator);
            }

            // The zip is read after the finally block, from the bytes the callback captured.
            using var zip = new ZipFile(new MemoryStream(uploaded));
            var entry = Assert.Single(zip.Cast<ZipEntry>());
            // Backslashes are replaced so the name compares the same whichever separator the
            // archive used; the WTF starting folder is not part of the entry name.
            Assert.Equal("Account/ME/SavedVariables/ModA.lua", entry.Name.Replace('\\', '/'));
            Assert.Equal("ModA_DB = {}", new StreamReader(zip.GetInputStream(entry)).ReadToEnd());
        }

        [Fact]
        public async Task JoiningWithPushKeepsPushingWhenTheFirstAttemptFindsNoGroup()
        {
            var guid = Guid.NewGuid();
            var instance = new Mock<IGameInstance>();
            instance.SetupGet(i => i.Guid).Returns(guid);
            instance.SetupGet(i => i.InstalledMods).Returns(new AddonInstance[0]);
            // Moq returns the value the out variable holds when Setup runs, so the instance is
            // assigned before the setup.
            IGameInstance found = instance.Object;
            var instances = new Mock<IGameInstanceRepository>();
            instances.Setup(r => r.TryGet(guid, out found)).Returns(true);
            var client = new Mock<IAddonServiceClient>();
            // The first join attempt answers GroupNotFound and the second Success; any further
            // call would get the default value.
            client.SetupSequence(c => c.JoinSyncGroupAsync(7, Environment.MachineName, guid.ToString(), It.IsAny<string>()))
                .ReturnsAsync(JoinSyncGroupStatus.GroupNotFound)
                .ReturnsAsync(JoinSyncGroupStatus.Success);
            client.Setup(c => c.SaveSyncSnapshotAsync(7, It.IsAny<List<SyncedAddon>>()))
                .ReturnsAsync(new ServiceResponse<SaveSyncSnapshotStatus>(HttpStatusCode.OK) { Response = SaveSyncSnapshotStatus.Success });
            var previousLocator = BadServiceLocator.Instance;
            var previousSync = SyncManager.Instance;
            try
            {
                BadServiceLocator.SetInstance(new BadServiceLocator(null, null, null, instances.Object, client.Object, null, null, null, null, null, null));
                SyncManager.SetInstance(new SyncManager(null));

                // Only the mock's second answer is Success, so this result means the profile
                // joined again after GroupNotFound.
                Assert.Equal(JoinSyncGroupStatus.Success, await new CSyncProfile(guid).JoinGroupAsync(7, false, false));
            }
            finally
            {
                BadServiceLocator.SetInstance(previousLocator);
                SyncManager.SetInstance(previousSync);
            }

            // The snapshot for group 7 is saved exactly once across both join attempts.
            client.Verify(c => c.SaveSyncSnapshotAsync(7, It.IsAny<List<SyncedAddon>>()), Times.Once);
        }
    }
}
