using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium.Modpacks
{
    public class ExportModpackRequestTests
    {
        private class Initialized : IInitializationService
        {
            public bool IsInitialized => true;
            public Task Initialize(Dratavo.Domain.Settings.InitializationSettings settings) => Task.CompletedTask;
            public Task VerifyInitialization() => Task.CompletedTask;
            public Task MigrateTwitchAsync(bool overrideExisting) => Task.CompletedTask;
            public void Dispose() { }
        }

        [Fact]
        public async Task AnExportRequestReachesTheExportServiceAsTheMappedCommandWithItsSelectionTree()
        {
            var names = new Mock<ICustomProfileNameValidator>();
            names.Setup(n => n.IsValidate("My Pack")).Returns(true);
            var export = new Mock<IModpacksExportService>();
            ExportModpackCommand command = null;
            export.Setup(e => e.ExportModpack(7, It.IsAny<ExportModpackCommand>(), It.IsAny<string>()))
                .Callback<int, ExportModpackCommand, string>((g, c, o) => command = c).Returns(Task.CompletedTask);

            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.Events.EventsModule>();
            builder.RegisterModule<Dratavo.Plugin.App.MediatorModule>();
            builder.RegisterModule<Dratavo.Plugin.Mappers.MappersModule>();
            builder.RegisterType<Dratavo.Plugin.SafeMediator>().As<ISafeMediator>();
            builder.RegisterType<ExclusiveRequestExecutor>().As<IExclusiveRequestExecutor>().As<Dratavo.Plugin.IRequestExecutor>().SingleInstance();
            builder.RegisterType<ExclusiveTaskScheduler>().As<IExclusiveTaskScheduler>().SingleInstance();
            builder.RegisterInstance(new Dratavo.TechService.Sentry.SentryService(false)).As<ISentryService>();
            builder.RegisterInstance(new Dratavo.Tests.Services.RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(new Initialized()).As<IInitializationService>();
            builder.RegisterInstance(names.Object).As<ICustomProfileNameValidator>();
            builder.RegisterInstance(export.Object).As<IModpacksExportService>();
            using var container = builder.Build();

            var json = "{\"gameId\":7,\"modpackId\":\"pack\",\"targetPath\":\"/out/pack.zip\",\"packageName\":\"My Pack\",\"packageVersion\":\"1.0\",\"rootNode\":" +
                       "{\"Name\":\"pack\",\"Path\":\"\",\"IsValid\":true,\"Children\":[{\"Name\":\"config\",\"Path\":\"config\",\"IsSelected\":true,\"IsValid\":true,\"Children\":[]}]}}";
            var answer = new TaskCompletionSource<CallbackResult>();
            await container.Resolve<ISafeMediator>().SafeSend(new ExportModpackRequest(json, Guid.NewGuid().ToString(), r => answer.TrySetResult((CallbackResult)r)));
            var result = await answer.Task;

            Assert.True(result.success, result.error);
            Assert.Equal("pack", command.ModpackId);
            Assert.Equal("/out/pack.zip", command.TargetPath);
            Assert.Equal("config", command.RootNode.Children[0].Path);
            Assert.True(command.RootNode.Children[0].IsSelected);
        }
    }
}
