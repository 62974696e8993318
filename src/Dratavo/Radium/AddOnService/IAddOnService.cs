#pragma warning disable 1591

namespace Dratavo.Radium.AddOnService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://addonservice.example/", ConfigurationName="AddOnService.IAddOnService")]
    public interface IAddOnService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOn", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnResponse")]
        Dratavo.AddOns.AddOn GetAddOn(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetRepositoryMatchFromSlug", ReplyAction="http://addonservice.example/IAddOnService/GetRepositoryMatchFromSlugResponse")]
        Dratavo.AddOns.RepositoryMatch GetRepositoryMatchFromSlug(string gameSlug, string addonSlug);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetChangeLog", ReplyAction="http://addonservice.example/IAddOnService/GetChangeLogResponse")]
        string GetChangeLog(int addonID, int fileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/v2GetChangeLog", ReplyAction="http://addonservice.example/IAddOnService/v2GetChangeLogResponse")]
        string v2GetChangeLog(int addonID, int fileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOnDescription", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnDescriptionResponse")]
        string GetAddOnDescription(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/v2GetAddOnDescription", ReplyAction="http://addonservice.example/IAddOnService/v2GetAddOnDescriptionResponse")]
        string v2GetAddOnDescription(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOnFile", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnFileResponse")]
        Dratavo.AddOns.AddOnFile GetAddOnFile(int addonID, int fileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOns", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnsResponse")]
        Dratavo.AddOns.AddOn[] GetAddOns(int[] ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/v2GetAddOns", ReplyAction="http://addonservice.example/IAddOnService/v2GetAddOnsResponse")]
        Dratavo.AddOns.AddOn[] v2GetAddOns(int[] ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetFingerprintMatches", ReplyAction="http://addonservice.example/IAddOnService/GetFingerprintMatchesResponse")]
        Dratavo.AddOns.FingerprintMatchResult GetFingerprintMatches(long[] fingerprints);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/v2GetFingerprintMatches", ReplyAction="http://addonservice.example/IAddOnService/v2GetFingerprintMatchesResponse")]
        Dratavo.AddOns.FingerprintMatchResult v2GetFingerprintMatches(long[] fingerprints);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetFuzzyMatches", ReplyAction="http://addonservice.example/IAddOnService/GetFuzzyMatchesResponse")]
        Dratavo.AddOns.FuzzyMatch[] GetFuzzyMatches(int gameID, Dratavo.AddOns.FolderFingerprint[] folderFingerprints);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetDownloadToken", ReplyAction="http://addonservice.example/IAddOnService/GetDownloadTokenResponse")]
        Dratavo.AddOns.DownloadToken GetDownloadToken(int fileID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetSecureDownloadToken", ReplyAction="http://addonservice.example/IAddOnService/GetSecureDownloadTokenResponse")]
        Dratavo.AddOns.DownloadToken GetSecureDownloadToken(int fileID, int userID, bool hasPremium, int subscriptionToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetSyncProfile", ReplyAction="http://addonservice.example/IAddOnService/GetSyncProfileResponse")]
        Dratavo.ClientService.Models.ServiceResponse<Dratavo.ClientService.Models.SyncedGameInstance[]> GetSyncProfile();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/CreateSyncGroup", ReplyAction="http://addonservice.example/IAddOnService/CreateSyncGroupResponse")]
        Dratavo.ClientService.Models.ServiceResponse<Dratavo.ClientService.Models.SyncedGameInstance> CreateSyncGroup(string instanceName, int gameID, string computerName, string instanceGUID, string instanceLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/JoinSyncGroup", ReplyAction="http://addonservice.example/IAddOnService/JoinSyncGroupResponse")]
        Dratavo.ClientService.Models.ServiceResponse JoinSyncGroup(int instanceID, string computerName, string instanceGUID, string instanceLabel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/LeaveSyncGroup", ReplyAction="http://addonservice.example/IAddOnService/LeaveSyncGroupResponse")]
        Dratavo.ClientService.Models.ServiceResponse LeaveSyncGroup(int instanceID, int computerID, string instanceGUID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SaveSyncSnapshot", ReplyAction="http://addonservice.example/IAddOnService/SaveSyncSnapshotResponse")]
        Dratavo.ClientService.Models.ServiceResponse SaveSyncSnapshot(int instanceID, Dratavo.ClientService.Models.SyncedAddon[] syncedAddons);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SaveSyncTransactions", ReplyAction="http://addonservice.example/IAddOnService/SaveSyncTransactionsResponse")]
        Dratavo.ClientService.Models.ServiceResponse SaveSyncTransactions(int instanceID, Dratavo.ClientService.Models.SyncTransaction[] transactions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetSavedGames", ReplyAction="http://addonservice.example/IAddOnService/GetSavedGamesResponse")]
        Dratavo.ClientService.Models.ServiceResponse<Dratavo.ClientService.Models.SavedGame[]> GetSavedGames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/DeleteSavedGame", ReplyAction="http://addonservice.example/IAddOnService/DeleteSavedGameResponse")]
        Dratavo.ClientService.Models.ServiceResponse DeleteSavedGame(int savedGameId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/DeleteSavedGameRevision", ReplyAction="http://addonservice.example/IAddOnService/DeleteSavedGameRevisionResponse")]
        Dratavo.ClientService.Models.ServiceResponse DeleteSavedGameRevision(int savedGameId, int savedGameRevisionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameStatus", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameStatusResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameStatus(int savedGameId, Dratavo.ClientService.Models.ESavedGameStatus status);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameName", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameNameResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameName(int savedGameId, string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameDescription", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameDescriptionResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameDescription(int savedGameId, string description);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameDefaultRevision", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameDefaultRevisionResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameDefaultRevision(int savedGameId, int revisionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameFavoriteRevision", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameFavoriteRevisionResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameFavoriteRevision(int savedGameId, int revisionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetSavedGameConstraints", ReplyAction="http://addonservice.example/IAddOnService/GetSavedGameConstraintsResponse")]
        Dratavo.ClientService.Models.ServiceResponse<Dratavo.ClientService.Models.SavedGameConstraints> GetSavedGameConstraints();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetSavedGameRestrictionLevel", ReplyAction="http://addonservice.example/IAddOnService/GetSavedGameRestrictionLevelResponse")]
        Dratavo.ClientService.Models.ServiceResponse<Dratavo.ClientService.Models.ESavedGameRestrictionLevel> GetSavedGameRestrictionLevel();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/UploadAvailableForUser", ReplyAction="http://addonservice.example/IAddOnService/UploadAvailableForUserResponse")]
        Dratavo.ClientService.Models.ServiceResponse UploadAvailableForUser();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOnDump", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnDumpResponse")]
        System.IO.Stream GetAddOnDump(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/ResetAllAddonCache", ReplyAction="http://addonservice.example/IAddOnService/ResetAllAddonCacheResponse")]
        string ResetAllAddonCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/ResetSingleAddonCache", ReplyAction="http://addonservice.example/IAddOnService/ResetSingleAddonCacheResponse")]
        string ResetSingleAddonCache(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/SetSavedGameRestrictionLevel", ReplyAction="http://addonservice.example/IAddOnService/SetSavedGameRestrictionLevelResponse")]
        Dratavo.ClientService.Models.ServiceResponse SetSavedGameRestrictionLevel(Dratavo.ClientService.Models.ESavedGameRestrictionLevel restrictionLevel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/HealthCheck", ReplyAction="http://addonservice.example/IAddOnService/HealthCheckResponse")]
        string HealthCheck();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/CacheHealthCheck", ReplyAction="http://addonservice.example/IAddOnService/CacheHealthCheckResponse")]
        string CacheHealthCheck();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAllFilesForAddOn", ReplyAction="http://addonservice.example/IAddOnService/GetAllFilesForAddOnResponse")]
        Dratavo.AddOns.AddOnFile[] GetAllFilesForAddOn(int addOnID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://addonservice.example/IAddOnService/GetAddOnFiles", ReplyAction="http://addonservice.example/IAddOnService/GetAddOnFilesResponse")]
        System.Collections.Generic.Dictionary<int, Dratavo.AddOns.AddOnFile[]> GetAddOnFiles(AddOnFileKey[] addOnFileKeys);
    }
}


#pragma warning restore 1591
