/*
 * Checks each Minecraft instance task call end to end through ApiMediator.Send. A test builds the
 * request with the callback it answers through, and the mediator runs the handler against a mocked
 * IMinecraftAppService. The test then reads the CallbackResult and checks which service call the
 * handler made. xUnit makes a new class instance for each test, so the mock's setups and recorded
 * calls belong to one test only.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.AppService.Minecraft;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Modpack;
using Moq;
using Xunit;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// The Minecraft instance task calls (minecraftTask*) as the API adapter sends them: through the
    /// mediator to their handler, which reads the call's JSON and hands it to the Minecraft app service.
    /// </summary>
    public class MinecraftInstanceTaskCallsTests
    {
        private const string Guid1 = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
        private readonly Mock<IMinecraftAppService> _minecraft = new Mock<IMinecraftAppService>();

        /// <summary>
        /// Registers the mock as IMinecraftAppService, so the handler's calls through that
        /// interface land on it and can be verified.
        /// </summary>
        private Task<CallbackResult> Send(Func<Action<object>, ApiRequestBase> request)
            => ApiMediator.Send(b => b.RegisterInstance(_minecraft.Object).As<IMinecraftAppService>(), request);

        [Fact]
        public async Task DeleteModpackDeletesTheInstanceWithItsBackups()
        {
            var result = await Send(cb => new MinecraftTaskDeleteModpackRequest(Guid1, true, cb));

            Assert.True(result.success, result.error);
            // Verify fails the test if the handler passed false or another instance id.
            _minecraft.Verify(m => m.DeleteModpack(Guid1, true));
        }

        [Fact]
        public async Task UpdateModpackAnswersAfterTheUpdateAndAFailedUpdateAnswersItsError()
        {
            // The two setups differ only in their arguments, so each request below meets exactly
            // one of them: 5 with true completes, and 6 with false throws.
            _minecraft.Setup(m => m.UpdateModpackAsync(Guid1, 5, true)).Returns(Task.CompletedTask);
            _minecraft.Setup(m => m.UpdateModpackAsync(Guid1, 6, false)).ThrowsAsync(new Exception("no modpack"));

            Assert.True((await Send(cb => new MinecraftTaskUpdateModpackRequest(Guid1, 5, true, cb))).success);
            var failed = await Send(cb => new MinecraftTaskUpdateModpackRequest(Guid1, 6, false, cb));
            Assert.False(failed.success);
            // The exception's message becomes the callback's error text as it stands.
            Assert.Equal("no modpack", failed.error);
        }

        [Fact]
        public async Task LaunchInstanceLaunchesWithTheOptionsOfTheCall()
        {
            LaunchMinecraftInstanceRequest launched = null;
            // Captures the request object the handler builds from the JSON, so its fields can be
            // checked after the call.
            _minecraft.Setup(m => m.LaunchInstanceAsync(It.IsAny<LaunchMinecraftInstanceRequest>()))
                .Callback<LaunchMinecraftInstanceRequest>(r => launched = r).Returns(Task.CompletedTask);

            // Only three camel-cased keys are given, and the test checks that those three reach
            // the matching properties.
            var result = await Send(cb => new MinecraftTaskLaunchInstanceRequest(
                "{\"minecraftInstanceGuid\":\"" + Guid1 + "\",\"terminateRunningProcesses\":true,\"resolutionWidth\":800}", cb));

            Assert.True(result.success, result.error);
            Assert.Equal(Guid1, launched.MinecraftInstanceGuid);
            Assert.True(launched.TerminateRunningProcesses);
            Assert.Equal(800, launched.ResolutionWidth);
        }

        [Fact]
        public async Task ImportInstanceImportsTheZipOfTheCall()
        {
            // This JSON uses Pascal-cased keys, and the path and delete flag must arrive as
            // ImportInstance's two arguments.
            var result = await Send(cb => new MinecraftTaskImportInstanceRequest("{\"SourceZipPath\":\"/tmp/pack.zip\",\"DeleteSource\":true}", cb));

            Assert.True(result.success, result.error);
            _minecraft.Verify(m => m.ImportInstance("/tmp/pack.zip", true));
        }

        [Fact]
        public async Task CreateCustomInstanceAnswersTheNewInstanceId()
        {
            var id = Guid.NewGuid();
            // It.Is matches only on name and game version, so the service returns the new Guid
            // only when both came through from the JSON.
            _minecraft.Setup(m => m.CreateCustomInstanceAsync(It.Is<CreateModpackRequestModel>(r => r.Name == "My Pack" && r.GameVersion == "1.20.1")))
                .ReturnsAsync(id);

            var result = await Send(cb => new MinecraftTaskCreateCustomInstanceRequest("{\"name\":\"My Pack\",\"gameVersion\":\"1.20.1\"}", cb));

            Assert.True(result.success, result.error);
            // The answer is the Guid as text in ToString's default hyphenated form, carried in a
            // CallbackResult<string>.
            Assert.Equal(id.ToString(), ((CallbackResult<string>)result).data);
        }

        [Fact]
        public async Task ExportInstanceStartsTheExportAndMalformedOptionsAnswerTheParseError()
        {
            var result = await Send(cb => new MinecraftTaskExportInstanceRequest(Guid1, "{\"targetPath\":\"/out/pack.zip\",\"packageName\":\"Pack\"}", cb));
            // Truncated JSON must make the handler answer a failure rather than throw out of the
            // awaited Send.
            var malformed = await Send(cb => new MinecraftTaskExportInstanceRequest(Guid1, "{not json", cb));

            Assert.True(result.success, result.error);
            // Times.Once holds because only the well-formed call carries this target path and
            // package name.
            _minecraft.Verify(m => m.ExportInstance(Guid1, It.Is<ExportModpackRequestModel>(r => r.TargetPath == "/out/pack.zip" && r.PackageName == "Pack")), Times.Once);
            Assert.False(malformed.success);
        }
    }
}
