/*
 * Checks InstallTaskManager's lifecycle: Enqueue throws InstallTaskManagerUnavailableException
 * before Start, and a started manager runs a DeleteFolderInstallTask to a successful completion
 * that removes the folder. InstallTaskManagerConfig rejects a queue or thread limit below one.
 * KeyedItemObservableCollection is read from eight threads at once with key-change checks on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Collections;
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
            // The unavailable exception comes before any use of the task, so passing null is
            // enough.
            Assert.Throws<InstallTaskManagerUnavailableException>(() => manager.Enqueue(null));
        }

        [Fact]
        public async Task QueuedTaskRunsAndCompletesSuccessfully()
        {
            var manager = new InstallTaskManager(new InstallTaskManagerConfig(), new OperationRepository(new RecordingLogger()));
            // Start has to come before Enqueue, as the first test shows.
            manager.Start();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(folder.FullName, "mod.lua"), "x");
            try
            {
                var task = DeleteFolderInstallTask.Create(null, folder, null, false);
                manager.Enqueue(task);

                var waiting = task.WaitForCompletionAsync();
                // The delay caps the wait at ten seconds, so a hung task fails the assertion
                // instead of blocking the run.
                Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(TimeSpan.FromSeconds(10))));
                var completed = await waiting;

                Assert.Equal(OperationCompletionReason.Successful, completed.Reason);
                Assert.False(Directory.Exists(folder.FullName));
            }
            finally
            {
                // Shutdown runs even when an assertion fails; the folder is removed here only if
                // the task left it behind.
                manager.Shutdown();
                if (Directory.Exists(folder.FullName)) folder.Delete(true);
            }
        }

        /// <summary>
        /// Each case sets exactly one limit to zero while the other stays valid.
        /// </summary>
        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void LimitsBelowOneAreRejected(int queueLimit, int threadLimit)
        {
            Assert.Throws<ArgumentException>(() => new InstallTaskManagerConfig(queueLimit, threadLimit));
        }

        private class Keyed
        {
            public int Id { get; set; }
        }

        [Fact]
        public void KeyLookupsFromManyThreadsWithKeyChecksOnFindEveryItem()
        {
            // Holds 2000 items with ids 0 to 1999, keyed by Id.
            var collection = new KeyedItemObservableCollection<int, Keyed>(k => k.Id, Enumerable.Range(0, 2000).Select(i => new Keyed { Id = i })) { CheckForKeyChanges = true };
            var failures = 0;

            // A missing key rebuilds the key index while the other threads read it.
            var run = Task.Run(() => Parallel.For(0, 8, t =>
            {
                // Eight threads each make 200 lookups; key n*7+t peaks at 199*7+7 = 1400, so every
                // key looked up exists.
                for (var n = 0; n < 200; n++)
                {
                    try
                    {
                        // Keys -1 to -200 are never present, so every call misses.
                        collection.TryGetValue(-1 - n, out _);
                        // A wrong item and a thrown exception both count as a failure.
                        if (collection[n * 7 + t].Id != n * 7 + t) Interlocked.Increment(ref failures);
                    }
                    catch (Exception)
                    {
                        Interlocked.Increment(ref failures);
                    }
                }
            }));

            // The run has sixty seconds to finish before the test fails.
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal(0, failures);
        }
    }
}
