/*
 * Sends replaceFile through ApiMediator with a source that does not exist and checks that the call
 * reports failure while the destination keeps its content. The mediator is given a concurrent
 * request executor, a task scheduler and the real FileSystemService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Plugin.API.Requests.IO;
using Xunit;

namespace Dratavo.Tests.Api
{
    /// <summary>The replaceFile API method, through the mediator to the file system service.</summary>
    public class ReplaceFileCallTests
    {
        [Fact]
        public async Task AMissingSourceFailsTheCallAndLeavesTheDestination()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dratavo-replace-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var destination = Path.Combine(dir, "mod.jar");
            File.WriteAllText(destination, "kept");

            var result = await ApiMediator.Send(b =>
            {
                b.RegisterType<Dratavo.Plugin.Request.ConcurrentRequestExecutor>().As<Dratavo.Plugin.Request.IConcurrentRequestExecutor>();
                b.RegisterType<Dratavo.Common.Threading.ConcurrentTaskScheduler>().As<Dratavo.Common.Threading.IConcurrentTaskScheduler>();
                // AsImplementedInterfaces registers FileSystemService under every interface it
                // implements, so any file system interface the handler asks for resolves to it.
                b.RegisterType<Dratavo.TechService.IO.FileSystemService>().AsImplementedInterfaces();
            }, cb => new ReplaceFileRequest(Path.Combine(dir, "missing.jar"), destination, cb));

            // The failure must leave the existing destination untouched, with its original text
            // still in it.
            Assert.False(result.success);
            Assert.Equal("kept", File.ReadAllText(destination));
            Directory.Delete(dir, true);
        }
    }
}
