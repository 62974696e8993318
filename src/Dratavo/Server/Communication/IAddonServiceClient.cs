/*
 * Declares the contract of a client for a remote add-on service, plus two small provider
 * interfaces, one that hands out authentication data and one that records info, warnings and
 * errors. The client is set up through Initialize and then exposes lookups for games, mod loaders,
 * projects and their files, download details, game versions and fingerprint matches. It also
 * covers sync-group membership, snapshot, transaction and backup uploads, and crash-log
 * registration. Most members return tasks; GetProject and GetProjectFile are the synchronous
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Domain.Projects.Files.Fingerprint;
using Dratavo.Domain.ModSync;
using Dratavo.Server.Contract.Games;

namespace Dratavo.Server.Communication
{
	public interface IAddonServiceClient
	{
		bool HasAuthToken { get; }
		/// <summary>
		/// Takes the service base URL, its API key and the user agent string that requests should
		/// carry.
		/// </summary>
		void Initialize(string cfCoreUrl, string cfCoreApiKey, string userAgent);
		Task<IEnumerable<Game>> GetGamesAsync();
		/// <summary>
		/// Each of the three timestamp calls pairs with a list call, giving the time of the data
		/// set that list is drawn from.
		/// </summary>
		Task<DateTime> GetGameDatabaseTimestampAsync();
		Task<IEnumerable<MinecraftModLoaderIndex>> GetModloadersAsync();
		Task<MinecraftModLoaderVersion> GetModloaderAsync(string key);
		Task<DateTime> GetModloadersDatabaseTimestampAsync();
		/// <summary>
		/// The two overloads differ in selection: one takes a set of file keys, the other takes a
		/// single add-on id.
		/// </summary>
		Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(IEnumerable<int> keys);
		Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(int addonId);
		Project GetProject(int modId);
		Task<Project> GetProjectAsync(int modId);
		Task<IEnumerable<Project>> GetProjectsAsync(IEnumerable<int> modIds);
		ProjectFile GetProjectFile(int addonId, int fileId);
		/// <summary>
		/// The previous file id is nullable, so a download can be requested without naming an
		/// earlier file.
		/// </summary>
		Task<DownloadDetails[]> GetDownloadDetailsAsync(int modId, int fileId, int? oldFileId);
		Task<IEnumerable<MinecraftGameVersion>> GetMinecraftVersionsAsync();
		Task<DateTime> GetMinecraftVersionsDatabaseTimestampAsync();
		Task<FingerprintMatchResult> GetFingerprintMatchesAsync(int gameId, long[] fingerprints);
		Task<FuzzyMatch[]> GetFuzzyMatchesAsync(int gameId, IEnumerable<FolderFingerprint> fingerprints);
		Task<IEnumerable<SyncedGameInstance>> GetSyncProfileAsync();
		Task<CreateSyncGroupResult> CreateSyncGroupAsync(string instanceName, int gameId, string computerName, string instanceGuid, string instanceLabel);
		Task<JoinSyncGroupStatus> JoinSyncGroupAsync(int instanceId, string computerName, string instanceGuid, string instanceLabel);
		Task<LeaveSyncGroupStatus> LeaveSyncGroupAsync(int instanceId, int computerId, string instanceGuid);
		/// <summary>
		/// The three save calls wrap their status in ServiceResponse, while the sync-group calls
		/// return a bare status.
		/// </summary>
		Task<ServiceResponse<SaveSyncSnapshotStatus>> SaveSyncSnapshotAsync(int instanceId, List<SyncedAddon> addons);
		Task<ServiceResponse<SaveSyncTransactionsStatus>> SaveSyncTransactionsAsync(int instanceId, List<SyncTransaction> transactions);
		Task<ServiceResponse<SaveUserBackupStatus>> SaveUserBackupAsync(int instanceId, long fingerprint, int screenWidth, int screenHeight, byte[] data);
		/// <summary>
		/// Registers a crash log of a modpack's instance; the answer is the address its zip is uploaded to.
		/// </summary>
		Task<string> CreateCrashlogAsync(DateTime date, string reporter, int projectId, int fileId, string message, string filename);
	}

	public interface IServicesAuthenticationDataProvider
	{
		ServiceAuthenticationData GetAuthenticationData();
	}

	public interface IServicesLogProvider
	{
		void Info(string message);
		void Error(Exception ex, string message = null);
		void Warn(string message = null);
		void Warn(Exception ex, string message = null);
	}
}
