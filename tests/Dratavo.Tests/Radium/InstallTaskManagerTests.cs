using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.InstallManagement;
using Dratavo.TechService.Operation;
using Dratavo.Tests.Services;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class InstallTaskManagerTests
    {
        [Fact]
        public void EnqueueBeforeStartIsRefused()
        {
            var manager = new InstallTaskManager(new InstallTaskManagerConfig(), null);

            Assert.False(manager.IsRunning);
            Assert.Throws<InstallTaskManagerUnavailableException>(() => manager.Enqueue(null));
        }

        [Fact]
        public async Task QueuedTaskRunsAndCompletesSuccessfully()
        {
            var manager = new InstallTaskManager(new InstallTaskManagerConfig(), new OperationRepository(new RecordingLogger()));
            manager.Start();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(folder.FullName, "mod.lua"), "x");
            try
            {
                var task = DeleteFolderInstallTask.Create(null, folder, null, false);
                manager.Enqueue(task);

                var waiting = task.WaitForCompletionAsync();
                Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(TimeSpan.FromSeconds(10))));
                var completed = await waiting;

                Assert.Equal(OperationCompletionReason.Successful, completed.Reason);
                Assert.False(Directory.Exists(folder.FullName));
            }
            finally
            {
                manager.Shutdown();
                if (Directory.Exists(folder.FullName)) folder.Delete(true);
            }
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void LimitsBelowOneAreRejected(int queueLimit, int threadLimit)
        {
            Assert.Throws<ArgumentException>(() => new InstallTaskManagerConfig(queueLimit, threadLimit));
        }
    }
}
