/*
 * Clears the Discord presence through ApiMediator against a real, initialized DiscordRPCService
 * and checks that an answer arrives and reports success.
 */
using System.Threading.Tasks;
using Autofac;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Discord;
using Dratavo.TechService.Discord;
using Dratavo.Tests.Services;
using Xunit;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// updateDiscordRichPresence through the mediator to the Discord service, as the API adapter sends it.
    /// </summary>
    public class DiscordPresenceCallTests
    {
        [Fact]
        public async Task ClearingThePresenceIsAnswered()
        {
            var discord = new DiscordRPCService(new RecordingLogger());
            discord.Initialize();
            var send = ApiMediator.Send(b => b.RegisterInstance(discord).As<IDiscordRPCService>(),
                cb => new UpdateDiscordRichPresenceRequest(null, cb));

            // WhenAny returns whichever task finishes first, so a missing callback fails the test
            // after 10 seconds instead of hanging it.
            Assert.Same(send, await Task.WhenAny(send, Task.Delay(10000)));
            Assert.True((await send).success);
            discord.ShutDown();
        }
    }
}
