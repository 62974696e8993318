/*
 * Tests the two BaseWebServiceClient families against a local HttpListener server and against
 * AddonServiceStub. Client and LegacyClient are thin subclasses that expose the protected request
 * methods. Network and Auth supply the offline flag and the token. Server answers every request
 * with one fixed status and body, and records method, path, headers and body for the assertions.
 * The constructor installs a token provider in the static ServicesConfiguration, so tests that
 * replace it change shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Exceptions;
using Dratavo.Server.Communication.Networking;
using Dratavo.Server.Contract.Mods;
using Dratavo.Server.Contract.Mods.Files;
using Dratavo.Server.Contract.Mods.Fingerprint;
using Xunit;

namespace Dratavo.Tests.Server
{
    /// <summary>
    /// The web service clients (Dratavo.Server.Communication, Dratavo.ServiceClients) against an HttpListener on 127.0.0.1 or the addon service
    /// stand-in.
    /// </summary>
    public class WebServiceClientTests
    {
        /// <summary>
        /// The offline flag is set by each test. IsOnline is always its negation, and Initialize
        /// ignores the host list.
        /// </summary>
        private class Network : INetworkManager
        {
            public bool IsOffline { get; set; }
            public bool IsOnline => !IsOffline;
            public void Initialize(IEnumerable<string> hosts) { }
        }

        /// <summary>
        /// Returns whatever Data holds at the moment of the call, so a test can change or clear it
        /// after installing the provider.
        /// </summary>
        private class Auth : IServicesAuthenticationDataProvider
        {
            public ServiceAuthenticationData Data;
            public ServiceAuthenticationData GetAuthenticationData() => Data;
        }

        /// <summary>
        /// Fills the protected URL, API key and user agent fields before calling CreateHttpClient.
        /// The GET test checks that the key and agent arrive as x-api-key and User-Agent headers.
        /// </summary>
        private class Client : BaseWebServiceClient
        {
            public Client(string url, bool offline = false) : base(new Network { IsOffline = offline })
            {
                _cfCoreUrl = url;
                _cfCoreApiKey = "key-1";
                _userAgent = "agent-test";
                CreateHttpClient();
            }
            /// <summary>
            /// These wrappers only widen access to the protected GetAsync, PostAsync and
            /// MakeRequest methods.
            /// </summary>
            public Task<ServiceResponse<T>> GetAsyncOf<T>(string action) => GetAsync<T>(action);
            public Task<ServiceResponse<T>> PostAsyncOf<T>(string action, object body) => PostAsync<T>(action, body);
            public ServiceResponse<T> Send<T>(string method, string action, object body = null) => MakeRequest<T>(method, action, body);
        }

        /// <summary>
        /// This client's base constructor takes the URL directly and reads its token from the
        /// ServiceClients configuration, not the Communication one.
        /// </summary>
        private class LegacyClient : Dratavo.ServiceClients.BaseWebServiceClient
        {
            public LegacyClient(string url) : base(url) { }
            public Dratavo.ServiceClients.ServiceResponse<T> GetOf<T>(string action) => Get<T>(action);
        }

        /// <summary>Answers every request with the given status and body and keeps what it received.</summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Filled from the background loop under a lock. Tests read it only after the client
            /// call has returned.
            /// </summary>
            public readonly List<(string Method, string Path, WebHeaderCollection Headers, string Body)> Requests = new List<(string, string, WebHeaderCollection, string)>();
            public string Url { get; }

            public Server(int status, string body)
            {
                Url = "http://127.0.0.1:" + FreePort();
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                // Serves requests one at a time on a pool thread until the listener stops
                // listening.
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext c;
                        // GetContext throws once Dispose closes the listener, and returning here
                        // ends the loop.
                        try { c = _listener.GetContext(); } catch { return; }
                        using (var r = new StreamReader(c.Request.InputStream))
                            lock (Requests) Requests.Add((c.Request.HttpMethod, c.Request.Url.PathAndQuery, (WebHeaderCollection)c.Request.Headers, r.ReadToEnd()));
                        var bytes = Encoding.UTF8.GetBytes(body);
                        // Every request gets the same status and body. Closing the response sends
                        // it.
                        c.Response.StatusCode = status;
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// Binds port 0, reads the assigned port and releases it. TcpRoundTripServiceTests also
        /// calls this to get a port with no listener.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public WebServiceClientTests()
        {
            // ServicesConfiguration is static. Setting the provider in the constructor gives each
            // test the token "tok" unless the test installs its own.
            ServicesConfiguration.AuthenticationDataProvider = new Auth { Data = new ServiceAuthenticationData { Token = "tok" } };
        }

        [Fact]
        public async Task GetAsyncSendsKeyAgentAndBearerTokenAndReadsTheBody()
        {
            using (var server = new Server(200, "{\"data\":{\"id\":7,\"name\":\"Seven\"}}"))
            {
                var response = await new Client(server.Url).GetAsyncOf<ModResponse>("v2/mods/7");

                Assert.True(response.Success);
                Assert.Equal("Seven", response.Response.Data.Name);
                // Assert.Single both checks that exactly one request reached the server and
                // returns it.
                var request = Assert.Single(server.Requests);
                Assert.Equal("/v2/mods/7", request.Path);
                Assert.Equal("key-1", request.Headers["x-api-key"]);
                Assert.Equal("agent-test", request.Headers["User-Agent"]);
                // The token from the provider is sent with the Bearer scheme.
                Assert.Equal("Bearer tok", request.Headers["Authorization"]);
            }
        }

        [Fact]
        public async Task AGamesFilesAndParsingRulesArriveWithTheirValues()
        {
            // A single game with one game file and one parsing rule. The file type and platform
            // type are sent as 2 and 1 and must come back as those enum values.
            const string games = "[{\"id\":669,\"gameFiles\":[{\"id\":1,\"gameId\":669,\"isRequired\":true,\"fileName\":\"StardewValley\",\"fileType\":2,\"platformType\":1}]," +
                "\"fileParsingRules\":[{\"id\":2,\"gameId\":669,\"fileExtension\":\".toc\",\"commentStripPattern\":\"#.*\",\"inclusionPattern\":\"(.+)\"}]}]";
            using (var server = new Server(200, games))
            {
                var game = Assert.Single((await new Client(server.Url).GetAsyncOf<List<Dratavo.Server.Contract.Games.Game>>("legacy/game")).Response);

                var file = Assert.Single(game.GameFiles);
                Assert.Equal((1, 669, true, "StardewValley"), (file.Id, file.GameId, file.IsRequired, file.FileName));
                Assert.Equal(((Dratavo.Domain.Games.GameFileType)2, (Dratavo.Domain.Games.GamePlatformType)1), (file.FileType, file.PlatformType));
                var rule = Assert.Single(game.FileParsingRules);
                Assert.Equal((2, 669, ".toc", "#.*", "(.+)"), (rule.Id, rule.GameId, rule.FileExtension, rule.CommentStripPattern, rule.InclusionPattern));
            }
        }

        [Fact]
        public async Task AnErrorStatusIsReturnedWithoutABody()
        {
            // The server sends a body with the 404, yet the response must carry no deserialized
            // data.
            using (var server = new Server(404, "{\"data\":{\"id\":7}}"))
            {
                var asyncResponse = await new Client(server.Url).GetAsyncOf<ModResponse>("v2/mods/7");
                // The synchronous MakeRequest path is checked alongside GetAsync for the same
                // status handling.
                var syncResponse = new Client(server.Url).Send<ModResponse>("GET", "v2/mods/7");

                Assert.Equal(HttpStatusCode.NotFound, asyncResponse.StatusCode);
                Assert.Null(asyncResponse.Response);
                Assert.Equal(HttpStatusCode.NotFound, syncResponse.StatusCode);
                Assert.False(syncResponse.Success);
            }
        }

        [Fact]
        public async Task AFailedConnectionIsA500ForGetsAndThrowsForPostAsync()
        {
            // Nothing listens on this port. Both GET paths report InternalServerError, while
            // PostAsync lets an HttpRequestException or a derived exception escape.
            var client = new Client("http://127.0.0.1:" + FreePort());

            Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsyncOf<ModResponse>("v2/mods/7")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, client.Send<ModResponse>("GET", "v2/mods/7").StatusCode);
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.PostAsyncOf<ModsResponse>("v2/mods/get-mods-by-ids", new GetModsRequest(new[] { 7 })));
        }

        [Fact]
        public async Task OfflineRequestsThrowBeforeSending()
        {
            using (var server = new Server(200, "{}"))
            {
                // With the offline flag set, both calls must throw OfflineNetworkException, and
                // the server must record no request at all.
                var client = new Client(server.Url, offline: true);

                await Assert.ThrowsAsync<OfflineNetworkException>(() => client.GetAsyncOf<ModResponse>("v2/mods/7"));
                await Assert.ThrowsAsync<OfflineNetworkException>(() => client.PostAsyncOf<ModResponse>("v2/mods/7", null));
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void MakeRequestPostsTheBodyAsJson()
        {
            using (var server = new Server(200, "{\"data\":[]}"))
            {
                // The request object must serialize to the compact JSON {"fileIds":[1,2]} with an
                // application/json content type.
                var response = new Client(server.Url).Send<ModFilesByIdsResponse>("POST", "v1/mods/files", new GetModFilesRequest(new[] { 1, 2 }));

                Assert.True(response.Success);
                var request = Assert.Single(server.Requests);
                Assert.Equal("POST", request.Method);
                Assert.Equal("application/json", request.Headers["Content-Type"]);
                Assert.Equal("{\"fileIds\":[1,2]}", request.Body);
            }
        }

        [Fact]
        public void RefreshSessionKeepsTheTokenWhenTheProviderHasNone()
        {
            var auth = new Auth { Data = new ServiceAuthenticationData { Token = "first" } };
            ServicesConfiguration.AuthenticationDataProvider = auth;
            // The first read of the token takes "first" from the provider.
            Assert.Equal("first", Dratavo.Server.Communication.ServiceAuthentication.Token);

            // With the provider now returning null, the previously read token is kept instead of
            // being cleared.
            auth.Data = null;

            Assert.Equal("first", Dratavo.Server.Communication.ServiceAuthentication.Token);
        }

        [Fact]
        public void TheLegacyClientSendsTheOAuthTokenAndUserId()
        {
            // The legacy client reads this separate static provider, which supplies both a token
            // and a user id.
            Dratavo.ServiceClients.ServicesConfiguration.AuthenticationDataProvider = new LegacyAuth();
            using (var server = new Server(200, "{\"id\":3}"))
            {
                var response = new LegacyClient(server.Url).GetOf<Dictionary<string, int>>("x");

                Assert.Equal(3, response.Response["id"]);
                var request = Assert.Single(server.Requests);
                // The legacy client sends the token with the OAuth scheme and the user id in its
                // own header.
                Assert.Equal("OAuth legacy-tok", request.Headers["Authorization"]);
                Assert.Equal("42", request.Headers["X-Twitch-Id"]);
            }
        }

        private class LegacyAuth : Dratavo.ServiceClients.IServicesAuthenticationDataProvider
        {
            public Dratavo.ServiceClients.ServiceAuthenticationData GetAuthenticationData() =>
                new Dratavo.ServiceClients.ServiceAuthenticationData { Token = "legacy-tok", UserId = "42" };
        }

        [Fact]
        public async Task ModsFilesAndFingerprintsComeBackFromTheStandIn()
        {
            // Each run gets a fresh folder for the catalogue, and the finally block deletes it.
            var dir = Path.Combine(Path.GetTempPath(), "addonservice-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            var catalogue = Path.Combine(dir, "catalogue.json");
            // Mod 5 of game 9 has two files: 50 with fingerprint 77 and release type 2, and 51
            // with fingerprint 78 and release type 1.
            File.WriteAllText(catalogue, "{\"mods\":[{\"id\":5,\"gameId\":9,\"name\":\"Five\"}],\"files\":[" +
                "{\"id\":50,\"modId\":5,\"fileName\":\"a.jar\",\"releaseType\":2,\"fileFingerprint\":77}," +
                "{\"id\":51,\"modId\":5,\"fileName\":\"b.jar\",\"releaseType\":1,\"fileFingerprint\":78}]}");
            var port = FreePort();
            // The stub serves the catalogue on a free port, and the client is pointed there.
            var stub = new AddonService.AddonServiceStub(port, catalogue);
            stub.Start();
            // The finally block stops the stub and deletes the folder even when an assertion
            // fails.
            try
            {
                var client = new Client("http://127.0.0.1:" + port);

                var files = await client.GetAsyncOf<ModFilesResponse>("v1/mods/5/files");
                // Fingerprint 77 belongs to file 50, and 1 belongs to no file. The exact matches
                // must therefore hold file 50 alone.
                var matches = await client.PostAsyncOf<FingerprintsResponse>("v1/fingerprints/9", new GetFingerprintsRequest(new long[] { 77, 1 }));

                Assert.Equal(new[] { "a.jar", "b.jar" }, files.Response.Data.ConvertAll(f => f.FileName));
                Assert.Equal(Dratavo.Domain.Projects.Files.ProjectFileReleaseType.Beta, files.Response.Data[0].ReleaseType);
                var match = Assert.Single(matches.Response.Data.ExactMatches);
                Assert.Equal(50, match.File.Id);
                // LatestFiles lists both files of the matched mod.
                Assert.Equal(2, match.LatestFiles.Count);
                // Mod 6 is not in the catalogue, so the stub answers 404.
                Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsyncOf<ModResponse>("v2/mods/6")).StatusCode);
            }
            finally
            {
                stub.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
