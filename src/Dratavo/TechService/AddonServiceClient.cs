/*
 * Wraps the add-on web service behind typed calls for projects, project files, download details,
 * sync groups and backups, crash logs, fingerprint matching, Minecraft mod loaders and versions,
 * and games. Each call builds a relative URL or a request contract, sends it through the base
 * client's GetAsync, Get or PostAsync, checks the returned ServiceResponse, and maps the contract
 * payload to domain types through one of three mappers. Initialize must run before any request,
 * because it stores the service URL, key and user agent, resolves the lazily supplied mappers and
 * creates the HTTP client. Failures are handled in one of two ways: HandleResponse turns NotFound
 * into null and other failures into ServerRequestException, while the remaining methods throw on
 * any unsuccessful response.
 */
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.InstallManagement;
using Dratavo.Server.Communication;
using Dratavo.Server.Communication.Exceptions;
using Dratavo.Server.Communication.Networking;
using Dratavo.Server.Contract;
using Dratavo.Server.Contract.Games;
using Dratavo.Server.Contract.Minecraft;
using Dratavo.Server.Contract.Mods;
using Dratavo.Server.Contract.Mods.Fingerprint;
using Dratavo.Server.Contract.Mods.Files;
using Dratavo.TechService.Mappers;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Domain.ModSync;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Domain.Projects.Files.Fingerprint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DownloadDetails = Dratavo.Domain.Projects.Files.Download.DownloadDetails;
using FingerprintMatchResult = Dratavo.Domain.Projects.Files.Fingerprint.FingerprintMatchResult;
using FolderFingerprint = Dratavo.Domain.Projects.Files.Fingerprint.FolderFingerprint;
using MinecraftModLoaderIndex = Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderIndex;
using MinecraftModLoaderVersion = Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderVersion;

namespace Dratavo.TechService
{
    /// <summary>
    /// Client for the service's v1, v2 and legacy routes; it holds no per-request state beyond what
    /// Initialize sets up.
    /// </summary>
    public class AddonServiceClient : BaseWebServiceClient, IAddonServiceClient
    {
        /// <summary>
        /// Created and started by Initialize; it stays null until then.
        /// </summary>
        private InstallTaskManager _installTaskManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Resolved only when Initialize runs, so building this client does not build the project
        /// mapper.
        /// </summary>
        private readonly Lazy<IProjectMapper> _modMapperFactory;
        /// <summary>
        /// Null until Initialize copies it out of the factory; the project methods dereference it
        /// without a check.
        /// </summary>
        private IProjectMapper _modMapper;
        private readonly Lazy<IFingerprintsMapper> _fingerprintsMapperFactory;
        private readonly IModelMapper _modelMapper;
        private readonly IOperationRepository _operationRepository;
        /// <summary>
        /// Null until Initialize; the fingerprint and fuzzy match methods dereference it without a
        /// check.
        /// </summary>
        private IFingerprintsMapper _fingerprintsMapper;

        /// <summary>
        /// The constructor only stores its dependencies; no network setup happens until Initialize
        /// is called.
        /// </summary>
        public AddonServiceClient(ILogger logger, Lazy<IProjectMapper> modMapperFactory,
                                  Lazy<IFingerprintsMapper> fingerprintsMapperFactory, IModelMapper modelMapper,
                                  IOperationRepository operationRepository, INetworkManager networkManager)
            : base(networkManager)
        {
            _logger = logger;
            _modMapperFactory = modMapperFactory;
            _fingerprintsMapperFactory = fingerprintsMapperFactory;
            _modelMapper = modelMapper;
            _operationRepository = operationRepository;
        }

        /// <summary>
        /// Must be called once before any request method. An empty or null URL is rejected before
        /// any state changes, so a failed call leaves the client uninitialized.
        /// </summary>
        public void Initialize(string cfCoreUrl, string cfCoreApiKey, string userAgent)
        {
            if (string.IsNullOrEmpty(cfCoreUrl))
            {
                throw new ArgumentNullException(nameof(cfCoreUrl), "CfCore Url can not be null or empty");
            }

            // The URL, key and user agent are assigned before CreateHttpClient runs further down,
            // so they are already set when the client is built.
            _cfCoreUrl = cfCoreUrl;
            _cfCoreApiKey = cfCoreApiKey;
            _userAgent = userAgent;
            // Touching Value here is what actually constructs the lazily supplied mappers.
            _modMapper = _modMapperFactory.Value;
            _fingerprintsMapper = _fingerprintsMapperFactory.Value;
            // The task manager is configured with a thread limit of one and is started right after
            // it is created.
            InstallTaskManagerConfig c = new InstallTaskManagerConfig(2, 1) { ThreadLimit = 1 };
            _installTaskManager = new InstallTaskManager(c, _operationRepository);
            _installTaskManager.Start();
            CreateHttpClient();

            _logger.Info("AddonServiceClient - CfCore Url: " + _cfCoreUrl);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's token check, so
        /// callers holding IAddonServiceClient can query it.
        /// </summary>
        bool IAddonServiceClient.HasAuthToken => base.HasAuthToken;

        #region Project

        /// <summary>
        /// Synchronous counterpart of GetProjectAsync on the same v2 route. A NotFound response
        /// yields null instead of an exception.
        /// </summary>
        public Project GetProject(int projectId)
        {
            var response = Get<ModResponse>($"v2/mods/{projectId}");
            var mod = HandleResponse(response, () => $"getting project {projectId}");
            return mod != null ? _modMapper.MapToMod(mod.Data) : null;
        }

        /// <summary>
        /// A NotFound response makes HandleResponse return null, and the mapper is skipped; other
        /// failures throw ServerRequestException.
        /// </summary>
        public async Task<Project> GetProjectAsync(int modId)
        {
            var modResponse = await GetAsync<ModResponse>($"v2/mods/{modId}");
            var result = HandleResponse(modResponse, () => $"getting project {modId}");
            return result != null ? _modMapper.MapToMod(result.Data) : null;
        }

        /// <summary>
        /// Posts all ids in a single request body rather than issuing one GET per id. The result is
        /// null when the response is NotFound or carries no Data list.
        /// </summary>
        public async Task<IEnumerable<Project>> GetProjectsAsync(IEnumerable<int> modIds)
        {
            var modsResponse = await PostAsync<ModsResponse>("v2/mods/get-mods-by-ids", new GetModsRequest(modIds));
            var result = HandleResponse(modsResponse, () => "getting projects");
            return result?.Data != null ? _modMapper.MapToModList(result.Data) : null;
        }

        #endregion Project

        #region Project Files

        /// <summary>
        /// Uses the v1 file route and the general model mapper rather than the project mapper;
        /// yields null on NotFound.
        /// </summary>
        public ProjectFile GetProjectFile(int projectId, int fileId)
        {
            var response = Get<ModFileResponse>($"v1/mods/{projectId}/files/{fileId}");
            var serviceResponse = HandleResponse(response, () => $"getting project file {projectId}/{fileId}");
            return serviceResponse != null ? _modelMapper.Map<ProjectFile>(serviceResponse.Data) : null;
        }

        /// <summary>
        /// Returns every file of one project; NotFound gives null rather than an empty list.
        /// </summary>
        public async Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(int modId)
        {
            _logger.Info($"Getting project {modId} files from server");

            var response = await GetAsync<ModFilesResponse>($"v1/mods/{modId}/files");
            var result = HandleResponse(response, () => $"getting project {modId} files");
            return result != null ? _modelMapper.Map<List<ProjectFile>>(result.Data) : null;
        }

        /// <summary>
        /// Batch lookup by file ids in one POST; NotFound gives null.
        /// </summary>
        public async Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(IEnumerable<int> keys)
        {
            var modResponse = await PostAsync<ModFilesByIdsResponse>("v1/mods/files", new GetModFilesRequest(keys));
            var result = HandleResponse(modResponse, () => "getting project files");
            return result != null ? _modelMapper.Map<List<ProjectFile>>(result.Data) : null;
        }

        /// <summary>
        /// The updateFrom query is added only when an old file id is given. For example, modId 5,
        /// fileId 7 and oldFileId 3 produce v1/mods/5/files/7/download-info?updateFrom=3, while a
        /// null oldFileId leaves the query off.
        /// </summary>
        public async Task<DownloadDetails[]> GetDownloadDetailsAsync(int modId, int fileId, int? oldFileId)
        {
            var url = $"v1/mods/{modId}/files/{fileId}/download-info";
            if (oldFileId.HasValue)
            {
                url += $"?updateFrom={oldFileId.Value}";
            }

            var response = await GetAsync<DownloadDetailsResponse>(url);
            var result = HandleResponse(response, () => "getting project download details");
            return result != null ? _modelMapper.Map<DownloadDetails[]>(result.Data) : null;
        }

        /// <summary>
        /// Requires an auth token and throws a plain Exception before any request when one is
        /// missing. A NotFound response gives an empty sequence, not null.
        /// </summary>
        public async Task<IEnumerable<SyncedGameInstance>> GetSyncProfileAsync()
        {
            if (!HasAuthToken)
            {
                throw new Exception("No auth token");
            }

            var response =
                await GetAsync<List<Server.Contract.ModSync.SyncedGameInstance>>("legacy/addonsync");
            var result = HandleResponse(response, () => "getting sync profile");
            return result != null ? _modelMapper.Map<IEnumerable<SyncedGameInstance>>(result) : Enumerable.Empty<SyncedGameInstance>();
        }

        /// <summary>
        /// Does not go through HandleResponse, so any unsuccessful status, NotFound included, is
        /// logged and thrown as ServerRequestException.
        /// </summary>
        public async Task<JoinSyncGroupStatus> JoinSyncGroupAsync(int instanceId, string computerName, string instanceGuid, string instanceLabel)
        {
            var contract =
                new JoinSyncGroupContract
                {
                    InstanceId = instanceId,
                    ComputerName = computerName,
                    InstanceGuid = instanceGuid,
                    InstanceLabel = instanceLabel
                };

            // The response type is used directly as the return value without mapping.
            var response = await PostAsync<JoinSyncGroupStatus>("legacy/addonsync/group/join", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed joining sync group. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed joining sync group");
            }

            return response.Response;
        }

        /// <summary>
        /// Same failure handling as joining: any unsuccessful response throws, and a successful
        /// payload is returned unmapped.
        /// </summary>
        public async Task<LeaveSyncGroupStatus> LeaveSyncGroupAsync(int instanceId, int computerId,
            string instanceGuid)
        {
            var contract =
                new LeaveSyncGroupContract
                {
                    InstanceId = instanceId,
                    ComputerId = computerId,
                    InstanceGuid = instanceGuid
                };

            var response = await PostAsync<LeaveSyncGroupStatus>("legacy/addonsync/group/leave", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed leaving sync group. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed leaving sync group");
            }

            return response.Response;
        }

        /// <summary>
        /// Unlike join and leave, the server result is a contract type and is mapped to the domain
        /// CreateSyncGroupResult; a successful response with no body gives null.
        /// </summary>
        public async Task<CreateSyncGroupResult> CreateSyncGroupAsync(string instanceName, int gameId,
            string computerName, string instanceGuid, string instanceLabel)
        {
            var contract =
                new CreateSyncGroupContract
                {
                    InstanceName = instanceName,
                    GameId = gameId,
                    ComputerName = computerName,
                    InstanceGuid = instanceGuid,
                    InstanceLabel = instanceLabel
                };

            // The fully qualified contract type avoids confusion with the domain
            // CreateSyncGroupResult returned by this method.
            var response = await PostAsync<Server.Contract.ModSync.CreateSyncGroupResult>("legacy/addonsync/group/create", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed creating sync group. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed creating sync group");
            }

            return response.Response != null ? _modelMapper.Map<CreateSyncGroupResult>(response.Response) : null;
        }

        /// <summary>
        /// Returns the whole ServiceResponse rather than only its payload, so callers can inspect
        /// the status. A null addon list is rejected before anything is mapped or sent.
        /// </summary>
        public async Task<ServiceResponse<SaveSyncSnapshotStatus>> SaveSyncSnapshotAsync(int instanceId,
            List<SyncedAddon> addons)
        {
            if (addons == null)
            {
                throw new ArgumentNullException(nameof(addons));
            }

            var contract =
                new SaveSyncSnapshotContract
                {
                    InstanceId = instanceId,
                    Addons = _modelMapper.Map<List<Server.Contract.ModSync.SyncedAddon>>(addons)
                };

            var response = await PostAsync<SaveSyncSnapshotStatus>("legacy/addonsync/snapshot", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed saving sync snapshot. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed saving sync snapshot");
            }

            return response;
        }

        /// <summary>
        /// Mirrors SaveSyncSnapshotAsync: transactions are mapped to contract types, any failure
        /// throws, and the full response is returned.
        /// </summary>
        public async Task<ServiceResponse<SaveSyncTransactionsStatus>> SaveSyncTransactionsAsync(int instanceId,
            List<SyncTransaction> transactions)
        {
            var contract =
                new SaveSyncTransactionsContract
                {
                    InstanceId = instanceId,
                    Transactions = _modelMapper.Map<List<Server.Contract.ModSync.SyncTransaction>>(transactions)
                };

            var response = await PostAsync<SaveSyncTransactionsStatus>("legacy/addonsync/transactions", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed saving sync transactions. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed saving sync transactions");
            }

            return response;
        }

        /// <summary>
        /// Sends the backup bytes inline in the request contract together with the fingerprint and
        /// screen dimensions.
        /// </summary>
        public async Task<ServiceResponse<SaveUserBackupStatus>> SaveUserBackupAsync(int instanceId,
            long fingerprint, int screenWidth, int screenHeight, byte[] data)
        {
            var contract =
                new SaveUserBackupContract
                {
                    InstanceId = instanceId,
                    Fingerprint = fingerprint,
                    ScreenWidth = screenWidth,
                    ScreenHeight = screenHeight,
                    FileBytes = data
                };

            var response = await PostAsync<SaveUserBackupStatus>("legacy/addonsync/backup", contract);
            if (!response.Success)
            {
                _logger.Error($"Failed saving user backup. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed saving user backup");
            }

            return response;
        }

        /// <summary>
        /// The anonymous object's property names become the posted field names. A NotFound response
        /// returns null instead of the created log's text.
        /// </summary>
        public async Task<string> CreateCrashlogAsync(DateTime date, string reporter, int projectId, int fileId, string message, string filename)
        {
            var response = await PostAsync<string>("legacy/crashlog", new { date, reporter, projectId, fileId, message, filename });
            return HandleResponse(response, () => "creating crash log");
        }

        /// <summary>
        /// Any unsuccessful response is logged with its status code and thrown, so a returned
        /// result always comes from a successful response's Data.
        /// </summary>
        public async Task<FingerprintMatchResult> GetFingerprintMatchesAsync(int gameId, long[] fingerprints)
        {
            var response =
                await PostAsync<FingerprintsResponse>($"v1/fingerprints/{gameId}",
                    new GetFingerprintsRequest(fingerprints));
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting fingerprint matches for game {gameId} from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException($"Failed getting fingerprint matches for game {gameId} from server");
            }

            return _fingerprintsMapper.MapToFingerprintMatchResult(response.Response.Data);
        }

        /// <summary>
        /// The folder fingerprints are converted to contract models before posting, and the game id
        /// is sent both in the route and in the request body.
        /// </summary>
        public async Task<FuzzyMatch[]> GetFuzzyMatchesAsync(int gameId, IEnumerable<FolderFingerprint> fingerprints)
        {
            var response =
                await PostAsync<FuzzyMatchesResponse>($"v1/fingerprints/fuzzy/{gameId}",
                    new GetFuzzyMatchesRequest(gameId, _fingerprintsMapper.ToServerContractModel(fingerprints)));
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting fuzzy matches for game {gameId} from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException($"Failed getting fuzzy matches for game {gameId} from server");
            }

            return response.Success ? _fingerprintsMapper.MapToFingerprintFuzzyMatchesList(response.Response.Data).ToArray() : new FuzzyMatch[0];
        }

        /// <summary>
        /// The key is appended to the route as given, without escaping. A successful response with
        /// no Data gives null.
        /// </summary>
        public async Task<MinecraftModLoaderVersion> GetModloaderAsync(string key)
        {
            var response = await GetAsync<MinecraftModloaderResponse>("v1/minecraft/modloader/" + key);
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting Minecraft Modloader {key} from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException($"Failed to get Minecraft Modloader {key} from server");
            }

            return response.Response?.Data != null ? _modelMapper.Map<MinecraftModLoaderVersion>(response.Response?.Data) : null;
        }

        /// <summary>
        /// The includeAll=true query asks the server for the full mod loader list; null Data gives
        /// null rather than an empty sequence.
        /// </summary>
        public async Task<IEnumerable<MinecraftModLoaderIndex>> GetModloadersAsync()
        {
            var response = await GetAsync<MinecraftModloadersResponse>("v1/minecraft/modloader?includeAll=true");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting Minecraft Modloaders from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get Minecraft Modloaders from server");
            }

            return response.Response?.Data != null ? _modelMapper.Map<IEnumerable<MinecraftModLoaderIndex>>(response.Response?.Data) : null;
        }

        /// <summary>
        /// DateTime is a value type, so these timestamp calls cannot use HandleResponse, which is
        /// limited to classes; they check Success themselves and return the value directly.
        /// </summary>
        public async Task<DateTime> GetModloadersDatabaseTimestampAsync()
        {
            var response = await GetAsync<DateTime>("v1/minecraft/modloader/timestamp");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting modloaders database timestamp from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get modloaders timestamp from server");
            }

            return response.Response;
        }

        /// <summary>
        /// A successful response without Data yields null; any failure throws after logging the
        /// status code.
        /// </summary>
        public async Task<IEnumerable<MinecraftGameVersion>> GetMinecraftVersionsAsync()
        {
            var response = await GetAsync<MinecraftVersionsResponse>("v1/minecraft/version");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting Minecraft Versions from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get Minecraft Version from server");
            }

            return response.Response?.Data != null ? _modelMapper.Map<IEnumerable<MinecraftGameVersion>>(response.Response?.Data) : null;
        }

        /// <summary>
        /// Same pattern as the mod loader timestamp, but for the Minecraft versions route.
        /// </summary>
        public async Task<DateTime> GetMinecraftVersionsDatabaseTimestampAsync()
        {
            var response = await GetAsync<DateTime>("v1/minecraft/version/timestamp");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting Minecraft Versions database timestamp from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get Minecraft Versions timestamp from server");
            }

            return response.Response;
        }

        /// <summary>
        /// The supportsAddons=true query filters the game list on the server side. The contract
        /// Game list is returned as an array without mapping, or null when the body is empty.
        /// </summary>
        public async Task<IEnumerable<Game>> GetGamesAsync()
        {
            _logger.Info("Getting Games from server");
            var response = await GetAsync<List<Game>>("legacy/game?supportsAddons=true");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting games from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get games from server");
            }

            return response.Response?.ToArray();
        }

        /// <summary>
        /// Same pattern as the other timestamp calls, but on the legacy game route.
        /// </summary>
        public async Task<DateTime> GetGameDatabaseTimestampAsync()
        {
            var response = await GetAsync<DateTime>("legacy/game/timestamp");
            if (!response.Success)
            {
                _logger.Error(
                    $"Failed getting games database timestamp from server. Request failed with status code {response.StatusCode}");
                throw new ServerRequestException("Failed to get games timestamp from server");
            }

            return response.Response;
        }

        /// <summary>
        /// Shared status check for the methods that treat a missing resource as absent. Failure
        /// with NotFound logs and returns null; any other failure throws ServerRequestException
        /// with the status and the response exception; success returns the payload. The operation
        /// text is built only on the failure paths, so successful calls never invoke the factory.
        /// </summary>
        private T HandleResponse<T>(ServiceResponse<T> serviceResponse, Func<string> operationFactory)
            where T : class
        {
            // Comparing the nullable result with false means this branch runs only when the
            // response exists and reports failure.
            if (serviceResponse?.Success == false)
            {
                if (serviceResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.Error($"Failed {operationFactory.Invoke()} from server. Received a NotFound response. Error: {serviceResponse.ResponseException()}");
                    // For a class-constrained T, default(T) is null, which every caller checks
                    // before mapping.
                    return default(T);
                }

                throw new ServerRequestException($"Failed {operationFactory.Invoke()}. Status Code: {serviceResponse.StatusCode}. Exception: {serviceResponse.ResponseException()}");
            }

            return serviceResponse.Response;
        }

        #endregion Project Files
    }
}
