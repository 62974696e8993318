/*
 * Sends an ExportModpackRequest built from JSON through the test ApiMediator. A mocked export
 * service captures the command it receives, and the test checks that the JSON fields and the
 * nested selection tree arrive in that ExportModpackCommand.
 */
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
        [Fact]
        public async Task AnExportRequestReachesTheExportServiceAsTheMappedCommandWithItsSelectionTree()
        {
            var names = new Mock<ICustomProfileNameValidator>();
            // The validator mock accepts only this name; for any other name Moq's loose default
            // gives false.
            names.Setup(n => n.IsValidate("My Pack")).Returns(true);
            var export = new Mock<IModpacksExportService>();
            ExportModpackCommand command = null;
            // Matches only gameId 7 from the JSON and keeps the received command for the asserts.
            export.Setup(e => e.ExportModpack(7, It.IsAny<ExportModpackCommand>(), It.IsAny<string>()))
                .Callback<int, ExportModpackCommand, string>((g, c, o) => command = c).Returns(Task.CompletedTask);


            // Top-level keys are camelCase while node keys are PascalCase; the root has one child,
            // config, marked selected.
            var json = "{\"gameId\":7,\"modpackId\":\"pack\",\"targetPath\":\"/out/pack.zip\",\"packageName\":\"My Pack\",\"packageVersion\":\"1.0\",\"rootNode\":" +
                       "{\"Name\":\"pack\",\"Path\":\"\",\"IsValid\":true,\"Children\":[{\"Name\":\"config\",\"Path\":\"config\",\"IsSelected\":true,\"IsValid\":true,\"Children\":[]}]}}";
            // The first lambda adds the two mocks to the mediator's container; the second builds
            // the request from the callback the mediator supplies.
            var result = await Dratavo.Tests.Api.ApiMediator.Send(b =>
            {
                b.RegisterInstance(names.Object).As<ICustomProfileNameValidator>();
                b.RegisterInstance(export.Object).As<IModpacksExportService>();
            }, cb => new ExportModpackRequest(json, Guid.NewGuid().ToString(), cb));

            // The mediator's error text is shown if the request reports failure.
            Assert.True(result.success, result.error);
            Assert.Equal("pack", command.ModpackId);
            Assert.Equal("/out/pack.zip", command.TargetPath);
            Assert.Equal("config", command.RootNode.Children[0].Path);
            Assert.True(command.RootNode.Children[0].IsSelected);
        }
    }
}
