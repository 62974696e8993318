using System;
using Dratavo.Radium.InstallManagement;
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

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void LimitsBelowOneAreRejected(int queueLimit, int threadLimit)
        {
            Assert.Throws<ArgumentException>(() => new InstallTaskManagerConfig(queueLimit, threadLimit));
        }
    }
}
