/*
 * Builds a catalogue of four loader entries across two game versions, starts an AddonServiceStub
 * on a free loopback port to serve it, and points an AddonServiceClient and a ModLoaderRepository
 * at that port. Each assertion then turns a one-line manifest into a loader. The "-latest" and
 * "-recommended" aliases pick by the entry's flag among the entries for the manifest's game
 * version. A Fabric id gains the version suffix, an empty loader list gives null and an unknown id
 * throws. The static authentication provider is swapped for the test and put back in the finally
 * block, which also stops the stub and deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AutoMapper;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.Mappers.Profiles;
using Dratavo.Radium.Minecraft;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Networking;
using Dratavo.TechService;
using Newtonsoft.Json;
using Xunit;

namespace Dratavo.Tests.Minecraft
{
    /// <summary>
    /// The modloader a modpack manifest names, resolved by Dratavo.Games.Minecraft's ModLoaderRepository through the
    /// add-on service client against the service stand-in on 127.0.0.1 serving a catalogue the
    /// test writes.
    /// </summary>
    [Collection(nameof(MinecraftRulesTests))]
    public class ModLoaderResolutionTests
    {
        /// <summary>
        /// Network manager that always reports the machine online; Initialize ignores the hosts it
        /// is given.
        /// </summary>
        internal class Online : INetworkManager
        {
            public bool IsOffline => false;
            public bool IsOnline => true;
            public void Initialize(IEnumerable<string> hosts) { }
        }

        /// <summary>
        /// Supplies a fixed token so requests made while the test runs carry authentication data.
        /// </summary>
        internal class Auth : IServicesAuthenticationDataProvider
        {
            public ServiceAuthenticationData GetAuthenticationData() => new ServiceAuthenticationData { Token = "tok" };
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused loopback port; the listener
        /// is stopped before returning so the stub can bind the same number.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Booleans go through ToLower because bool.ToString yields "True" or "False", which JSON
        /// does not accept; the filename and download URL are both derived from the name.
        /// </summary>
        private static string Loader(string name, string gameVersion, bool latest, bool recommended) =>
            $"{{\"name\":\"{name}\",\"gameVersion\":\"{gameVersion}\",\"minecraftVersion\":\"{gameVersion}\",\"latest\":{latest.ToString().ToLower()},\"recommended\":{recommended.ToString().ToLower()},\"type\":1,\"installMethod\":3,\"filename\":\"{name}.jar\",\"downloadUrl\":\"http://127.0.0.1/{name}.jar\"}}";

        /// <summary>
        /// Each id becomes a modLoaders entry marked primary; with no ids the array is empty.
        /// </summary>
        private static MinecraftModpackManifest Manifest(string gameVersion, params string[] loaderIds)
        {
            var loaders = string.Join(",", Array.ConvertAll(loaderIds, id => $"{{\"id\":\"{id}\",\"primary\":true}}"));
            return JsonConvert.DeserializeObject<MinecraftModpackManifest>(
                $"{{\"minecraft\":{{\"version\":\"{gameVersion}\",\"modLoaders\":[{loaders}]}},\"manifestType\":\"minecraftModpack\",\"name\":\"Pack\"}}");
        }

        [Fact]
        public async Task ManifestLoader_ResolvesAliasesPerGameVersionAndFullNames()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mc-loaders-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var catalogue = Path.Combine(dir, "catalogue.json");
            File.WriteAllText(catalogue, "{\"modloaders\":[" + string.Join(",",
                Loader("forge-36.2.39", "1.16.5", true, true),
                Loader("forge-47.2.0", "1.20.1", true, false),
                Loader("forge-47.1.0", "1.20.1", false, true),
                Loader("fabric-0.15.0-1.20.1", "1.20.1", false, false)) + "]}");
            var port = FreePort();
            var stub = new AddonService.AddonServiceStub(port, catalogue);
            stub.Start();
            // The provider is process-wide static state; keeping the old value lets the finally
            // block restore it for other tests.
            var previousAuth = ServicesConfiguration.AuthenticationDataProvider;
            ServicesConfiguration.AuthenticationDataProvider = new Auth();
            try
            {
                var mapper = new ModelMapper(new MapperConfiguration(c => c.AddProfile(new MinecraftMappingProfile())).CreateMapper());
                var client = new AddonServiceClient(new LogCategory("test"), new Lazy<Dratavo.TechService.Mappers.IProjectMapper>(() => null),
                    new Lazy<Dratavo.TechService.Mappers.IFingerprintsMapper>(() => null), mapper, null, new Online());
                // The base address carries the port FreePort chose, which is the one the stub was
                // started on.
                client.Initialize("http://127.0.0.1:" + port, "key", "agent-test");
                var repository = new ModLoaderRepository(new LogCategory("test"), client, null, null, null, null, null);
                await repository.InitializeAsync(true, true);

                // Both 1.20.1 Forge entries match the version, but only forge-47.1.0 has
                // recommended set, while forge-47.2.0 on the next line is the one with latest set.
                Assert.Equal("forge-47.1.0", (await repository.ConvertFromManifestModLoaderAsync(Manifest("1.20.1", "forge-recommended"))).Name);
                Assert.Equal("forge-47.2.0", (await repository.ConvertFromManifestModLoaderAsync(Manifest("1.20.1", "forge-latest"))).Name);
                // The same alias under 1.16.5 gives forge-36.2.39, so the manifest's game version
                // narrows the candidates before the flag is looked at.
                Assert.Equal("forge-36.2.39", (await repository.ConvertFromManifestModLoaderAsync(Manifest("1.16.5", "forge-latest"))).Name);
                // A Fabric id is named with the game version added.
                var fabric = await repository.ConvertFromManifestModLoaderAsync(Manifest("1.20.1", "fabric-0.15.0"));
                // The filename comes from the matched catalogue entry, which Loader builds as the
                // name plus ".jar".
                Assert.Equal("fabric-0.15.0-1.20.1", fabric.Name);
                Assert.Equal("fabric-0.15.0-1.20.1.jar", fabric.Filename);

                // A manifest with an empty modLoaders array yields null rather than an exception.
                Assert.Null(await repository.ConvertFromManifestModLoaderAsync(Manifest("1.20.1")));
                // "forge-1.0" matches no catalogue name, so the conversion throws
                // InstanceImportException.
                await Assert.ThrowsAsync<InstanceImportException>(() => repository.ConvertFromManifestModLoaderAsync(Manifest("1.20.1", "forge-1.0")));
            }
            finally
            {
                ServicesConfiguration.AuthenticationDataProvider = previousAuth;
                stub.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
