/*
 * Matches the fingerprints of locally scanned add-on folders against a remote add-on service and
 * brings the game instance's list of installed add-ons in line with the answer. For each category
 * section, it first collects the fingerprints of successful scans and prunes installs whose files
 * are gone or rejected. It then asks the service for exact and partial matches, with retries, and
 * filters those by game, file hash and module presence. Scans still unmatched go out for fuzzy
 * matching, the project repository is refreshed for every matched id, and each match is then
 * registered through ProcessMatchAsync, which flags the matching scan results. All mutable state
 * lives on the IGameInstance passed in: its cached scan results, its installed add-ons and its
 * LastPreviousMatchUpdate timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Fingerprint;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Games.AddonScan;
using Dratavo.Server.Communication;
using Dratavo.Radium.Addons;
using Dratavo.Domain.ModSync;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication.Exceptions;
using Newtonsoft.Json;

namespace Dratavo.Radium.Mods.Fingerprinting
{
    /// <summary>
    /// Keeps only injected collaborators in fields and no state of its own between calls, so every
    /// result depends on the IGameInstance and the service answers of that call.
    /// </summary>
    internal class FingerprintService : IFingerprintService
    {
        private const bool kForceAddonsUpdateForScanning = false;

        private readonly ILogger _logger;
        /// <summary>
        /// Used for both the exact fingerprint request and the fuzzy folder request.
        /// </summary>
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IProjectRepository _projectRepository;
        private readonly IAddonsScanService _addonsScanService;
        private readonly IProjectUpdateService _projectUpdateService;
        private readonly IModelMapper _modelMapper;
        /// <summary>
        /// Consulted only by DoesMatchedFileHashMatch, and only for the package types that
        /// ShouldValidateMatchedFileHash selects.
        /// </summary>
        private readonly IModFileVerificationService _modFileVerificationService;

        public FingerprintService(ILogger logger, IAddonServiceClient addonServiceClient, 
        	IProjectRepository projectRepository, IAddonsScanService addonsScanService, IProjectUpdateService projectUpdateService, 
        	IModelMapper modelMapper, IModFileVerificationService modFileVerificationService)
        {
            _logger = logger;
            _addonServiceClient = addonServiceClient;
            _projectRepository = projectRepository;
            _addonsScanService = addonsScanService;
            _projectUpdateService = projectUpdateService;
            _modelMapper = modelMapper;
            _modFileVerificationService = modFileVerificationService;
        }

        /// <summary>
        /// Runs the section pipeline once per section, in order, and ORs the DidUpdate flags
        /// together. A section that fails does not stop later sections, and whatever it updated
        /// before failing still counts, so the result is true if any section installed or
        /// re-processed an add-on.
        /// </summary>
        public async Task<bool> ProcessMatchesAsync(IGameInstance gameInstance)
        {
            var sections = gameInstance.Sections;
            bool hasUpdates = false;
            foreach (var section in sections)
            {
                var processMatchesResult = await ProcessMatchesAsync(gameInstance, section);
                
                if (!processMatchesResult.IsSuccessful)
                {
                    hasUpdates |= processMatchesResult.DidUpdate;
                }
                else
                {
                    hasUpdates |= processMatchesResult.DidUpdate;
                }
            }
            
            return hasUpdates;
        }

        /// <summary>
        /// Steps run in a fixed order: collect, prune, request, filter, fuzzy match, sync projects,
        /// register matches, refresh unmatched installs. An exception not caught by an inner block
        /// is logged and turned into an unsuccessful result carrying the didUpdate gathered so far,
        /// and any installs already changed stay changed.
        /// </summary>
        protected async Task<ProcessMatchesResult> ProcessMatchesAsync(IGameInstance gameInstance, CategorySection categorySection)
        {
            bool didUpdate = false;
            try
            {
                // Returns before pruning, so missing or rejected installs are only removed while
                // processing a section that has at least one successful scan.
                List<long> fingerprints = GetSuccessfullyScannedFingerprints(gameInstance, categorySection);
                if (fingerprints.Count == 0)
                {
                    return new ProcessMatchesResult(true, didUpdate);
                }

                // Each pruning pass has its own try block, so a failure there is logged at Info
                // level and matching still goes ahead.
                try
                {
                    ProcessMissingInstalls(gameInstance);
                }
                catch (Exception ex)
                {
                    _logger.Info("Failure to process missing install matches!", new { ex });
                }

                try
                {
                    ProcessRejectedInstalls(gameInstance);
                }
                catch (Exception ex)
                {
                    _logger.Info("Failure to process rejected installs!", new { ex });
                }
                
                if (fingerprints.Count == 0)
                {
                    return new ProcessMatchesResult(true, didUpdate);
                }

                // A null answer or a cache the service reports as not built ends the section as
                // unsuccessful; the pruning above has already been applied by then.
                var result = await SendFingerprintsMatchRequestWithRetriesAsync(gameInstance.GameTypeID, fingerprints);
                
                if (result == null || !result.IsCacheBuilt)
                {
                    _logger.Error($"Addon Caches not built. Cannot process matches.");
                    return new ProcessMatchesResult(false, didUpdate);
                }
                
                // Both calls remove entries from the result's own lists in place, so
                // GetUnmatchedScans and every step after it see only the filtered exact and
                // partial matches.
                RemoveIncorrectMatches(result.ExactMatches, gameInstance, categorySection);
                RemoveIncorrectMatches(result.PartialMatches, gameInstance, categorySection);

                // Only scans that the filtered exact and partial results did not claim are offered
                // to fuzzy matching.
                List<ScanResult> unmatchedScans = _addonsScanService.GetUnmatchedScans(gameInstance.CachedScanResults, result);
                FuzzyMatch[] fuzzyMatches = await ProcessFuzzyMatchesAsync(gameInstance, unmatchedScans, categorySection);

                // Drops fuzzy ids that the exact or partial lists already hold, along with fuzzy
                // matches that fail the game, hash or module-folder checks.
                fuzzyMatches = ProcessIncorrectMatches(fuzzyMatches, result, gameInstance, categorySection);
            
                // Ids are concatenated without deduplication, so one id can appear more than once
                // in the list sent to the repository.
                List<int> addonIDSToSync = result.ExactMatches.Select(n => n.Id).ToList();
                addonIDSToSync.AddRange(result.PartialMatches.Select(n => n.Id));
                addonIDSToSync.AddRange(fuzzyMatches.Select(n => n.Id));

                // The repository is refreshed for every matched id before the loops below, where
                // ProcessMatchAsync looks each project up again by id.
                await _projectRepository.UpdateProjectsAsync(addonIDSToSync, false);

                foreach (var fingerprintMatch in result.ExactMatches)
                {
                    // Exact matches pass their own File, so ProcessMatchAsync falls back to
                    // GetLatestFile only if that File is null.
                    var processMatchTask = await ProcessMatchAsync(gameInstance, fingerprintMatch.Id, fingerprintMatch.File, false, false);
                    didUpdate = didUpdate || processMatchTask;
                }
                
                foreach (var fingerprintMatch in result.PartialMatches)
                {
                    // Partial matches additionally need both File and LatestFiles to be present
                    // and a file that is not legacy-deleted; exact matches pass no such check
                    // here.
                    if (!IsMatchIntegrityValid(fingerprintMatch) || fingerprintMatch.File.IsLegacyDeleted())
                    {
                        continue;
                    }

                    var processMatchTask = await ProcessMatchAsync(gameInstance, fingerprintMatch.Id, fingerprintMatch.File, false, false);
                    didUpdate = didUpdate || processMatchTask;
                }
            
                foreach (var fuzzyMatch in fuzzyMatches)
                {
                    // The fuzzy flag is stored on a newly created instance, and it stops
                    // ProcessMatchAsync from replacing the file of an add-on that is already
                    // installed.
                    var processMatchTask = await ProcessMatchAsync(gameInstance, fuzzyMatch.Id, fuzzyMatch.File, false, true);
                    didUpdate = didUpdate || processMatchTask;
                }

                // Throttled inside to run at most once every 30 minutes per game instance.
                await UpdatePreviouslyMatchedAsync(gameInstance, result.ExactMatches, result.PartialMatches, fuzzyMatches);

                try
                {
                    // Assigns a mapped copy of the section only where none is set yet, so an
                    // add-on keeps the first section that reaches this step. Each section's pass
                    // walks every installed add-on, not only the ones matched in that section.
                    foreach (var addonInstance in gameInstance.InstalledAddonsByModID)
                    {
                        if (addonInstance.Mod.CategorySection == null)
                        {
                            addonInstance.Mod.CategorySection = _modelMapper.Map<CategorySection>(categorySection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"CGameInstance - Error pairing category section and addon!");
                }

                return new ProcessMatchesResult(true, didUpdate);
            }
            catch (Exception ex)
            {
                _logger.Error("Failure to process matches!", new { ex });
                return new ProcessMatchesResult(false, didUpdate);
            }
        }

        /// <summary>
        /// The two package types in the first branch take every successful scan whatever its
        /// SectionID; all other types keep only scans whose SectionID equals the section's Id. For
        /// example, a successful scan with SectionID 7 is collected for section 7 but not for
        /// section 8, unless section 8 has one of the first two types.
        /// </summary>
        private List<Int64> GetSuccessfullyScannedFingerprints(IGameInstance gameInstance, CategorySection filterCategorySection)
        {
            List<Int64> fingerprints = new List<long>();            
            if (filterCategorySection.PackageType == (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_Overwolf || 
                filterCategorySection.PackageType == (GameSectionPackageMapPackageType)GameSectionPackageType.Repos_Texture)
            {
                foreach (var kvp in gameInstance.CachedScanResults.Values)
                {
                    if (kvp.Status == ScanResultStatus.Success)
                    {
                        fingerprints.Add(kvp.Fingerprint);
                    }
                }
            }
            else
            {
                fingerprints = gameInstance.CachedScanResults.Values
                    .Where(n => n.Status == ScanResultStatus.Success && n.SectionID == filterCategorySection.Id)
                    .Select(n => n.Fingerprint)
                    .ToList();
            }

            return fingerprints;
        }

        /// <summary>
        /// Collects first and removes afterwards, so InstalledAddonsByModID is not changed while it
        /// is being enumerated.
        /// </summary>
        protected void ProcessRejectedInstalls(IGameInstance gameInstance)
        {
            List<AddonInstance> addonsToRemove = new List<AddonInstance>();
            
            foreach (var installedAddon in gameInstance.InstalledAddonsByModID)
            {
                // This is the same null test that ProcessMissingInstalls applies, and that method
                // runs first in the pipeline.
                if (installedAddon.InstalledFile == null || installedAddon.ModFolderDir == null)
                {
                    addonsToRemove.Add(installedAddon);
                }
                else if (installedAddon.InstalledFile.IsProjectStatusRejected())
                {
                    string rejectMessage = $"Detected a rejected install: {installedAddon.Name} ({installedAddon.ModID})";
                    
                    _logger.Info(rejectMessage);
                    addonsToRemove.Add(installedAddon);
                }
            }

            foreach (var addonInstance in addonsToRemove)
            {
                gameInstance.RemoveInstalledMod(addonInstance);
                
                // Each removed add-on also records a Delete sync transaction for its ModID when
                // the instance supports add-on sync.
                if (gameInstance.SupportsAddonSync)
                {
                    gameInstance.SyncProfile.SaveTransaction(SyncTransactionType.Delete, addonInstance.ModID, 0);
                }
            }
        }
        
        /// <summary>
        /// Returns true only when an add-on instance is newly created or re-processed with the
        /// matched file. A missing project, a missing file, a refused match or an unchanged
        /// existing install all return false, though an unchanged install still has its scans
        /// marked as matched.
        /// </summary>
        protected async Task<bool> ProcessMatchAsync(IGameInstance gameInstance, int addonID, ProjectFile? installedFile, bool isWorkingCopy, bool isFuzzyMatch)
        {
            var addon = await _projectRepository.GetProjectByIdAsync(addonID);
            if(addon == null)
            {
                this._logger.Error("CGameInstance: Unable to find addon in local cache", new { AddonID = addonID });
                return false;
            }

            // With no file supplied by the match, the latest file the game instance picks for the
            // project is used instead.
            if (installedFile == null)
            {
                installedFile = gameInstance.GetLatestFile(addon);
            }
            
            if(installedFile == null)
            {
                this._logger.Error("CGameInstance: Unable to install addon. No file exists.", new { AddonID = addonID });
                return false;
            }

            // The match is refused when the file does not list this instance's game version type and some
            // installed add-on already has a module whose fingerprint equals this file's package
            // fingerprint.
            if(!installedFile.SortableGameVersion.Any((version) => version?.GameVersionTypeId == gameInstance.GameVersionTypeId)
                && gameInstance.InstalledAddonsByModID.Any((installed) => installed.InstalledFile.Modules.Any((module) => module.Fingerprint == installedFile.PackageFingerprint)))
            {
                this._logger.Error($"CGameInstance: addon file {installedFile.Id} does not match game instance version type id '{gameInstance.GameVersionTypeId}'");
                return false;
            }

            // A project without an installed instance takes the creation branch below; one that
            // already has an instance goes to the update checks after it.
            var installedAddon = gameInstance.GetInstalledModByModID(addonID);

            if(installedAddon == null)
            {
                installedAddon = gameInstance.ProcessInstalledAddon(addonID, installedFile);

                if(installedAddon == null)
                {
                    this._logger.Error("CGameInstance: Unable to install addon. InstallAddon failed to return an instance.", new { AddonID = addonID });
                    return false;
                }

                // The working-copy flag is applied only to newly created instances; every caller
                // here passes false.
                if (isWorkingCopy && !installedAddon.IsWorkingCopy)
                {
                    installedAddon.SetIsWorkingCopy(true);
                }

                installedAddon.SetIsFuzzyMatch(isFuzzyMatch);
                MarkScanAsMatched(installedAddon, gameInstance);
                return true;
            }

            // An existing install is re-processed only if it is not ignored, not a working copy
            // and the match is not fuzzy, and only if the mod is no longer reported as installed
            // or IsFileDifferent says the matched file differs from the installed one.
            if (!installedAddon.Ignored && !installedAddon.IsWorkingCopy && !isFuzzyMatch && (!gameInstance.IsModInstalled(installedAddon.ModID) || installedAddon.IsFileDifferent(installedFile)))
            {
                installedAddon = gameInstance.ProcessInstalledAddon(addonID, installedFile);
                if (installedAddon != null)
                {
                    MarkScanAsMatched(installedAddon, gameInstance);
                }
                return installedAddon != null;
            }
            
            // When nothing is re-processed, an installed mod still has its scans flagged, so they
            // are not treated as unmatched later; the result stays false because no install
            // changed.
            if (gameInstance.IsModInstalled(installedAddon.ModID))
            {
                MarkScanAsMatched(installedAddon, gameInstance);
            }

            return false;
        }

        /// <summary>
        /// Removes installs whose content can no longer be found on disk. The two module-based
        /// types and the texture-repo type need at least one module folder with a successful scan,
        /// single mods need the file or a ".disabled" twin, and every other type needs the plain
        /// file.
        /// </summary>
        protected void ProcessMissingInstalls(IGameInstance gameInstance)
        {
            List<AddonInstance> addonsToRemove = new List<AddonInstance>();
            foreach (var installedAddon in gameInstance.InstalledAddonsByModID)
            {
                if(installedAddon.InstalledFile == null || installedAddon.ModFolderDir == null)
                {
                    addonsToRemove.Add(installedAddon);
                }
                else
                {
                    switch (installedAddon.PackageType)
                    {
                        case (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_ModPack_Local:
                        case (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_Overwolf:
                            if (installedAddon.InstalledFile.Modules.Any((p) =>
                            {
                                // Scan results are looked up by the module's folder name, so a
                                // module counts only if a scan under that same key succeeded.
                                var scanResult = gameInstance.GetScanResult(p.Foldername);
                                return scanResult != null && scanResult.Status == ScanResultStatus.Success;
                            }))
                            {
                                continue;
                            }
                            
                            addonsToRemove.Add(installedAddon);
                            break;
                        case (GameSectionPackageMapPackageType)GameSectionPackageType.Repos_Texture:
                            if (installedAddon.InstalledFile.Modules.Any((p) =>
                            {
                                // Texture-repo module folder names carry a "DratavoMod/" prefix that
                                // the scan keys lack. Stripping it turns "DratavoMod/abc" into "abc"
                                // before the lookup.
                                var folderName = p.Foldername.Replace(@"DratavoMod/", "");
                                var scanResult = gameInstance.GetScanResult(folderName);
                                return scanResult != null && scanResult.Status == ScanResultStatus.Success;
                            }))
                            {
                                continue;
                            }
                            
                            addonsToRemove.Add(installedAddon);
                            break;
                        case (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_Singles:
                            // Only the file-name part of FileNameOnDisk is kept and joined onto
                            // ModFolderDir. For example, "sub/foo.jar" with a folder of
                            // "/game/mods" gives "/game/mods/foo.jar", and
                            // "/game/mods/foo.jar.disabled" also counts as present.
                            var modDirectory = Path.GetFileName(installedAddon.FileNameOnDisk);
                            modDirectory = Path.Combine(installedAddon.ModFolderDir.FullName, modDirectory);
                            if (File.Exists(modDirectory) || File.Exists(modDirectory + ".disabled"))
                            {
                                continue;
                            }
                            
                            addonsToRemove.Add(installedAddon);
                            break;
                        default:
                            // Unlike the single-mod case, a ".disabled" twin does not keep these
                            // installs.
                            string legacyModDirectory = Path.GetFileName(installedAddon.FileNameOnDisk);

                            legacyModDirectory = Path.Combine(installedAddon.ModFolderDir.FullName, legacyModDirectory);

                            if (!File.Exists(legacyModDirectory))
                            {
                                addonsToRemove.Add(installedAddon);
                            }

                            break;
                    }

                }
            }

            foreach (var addonInstance in addonsToRemove)
            {
                gameInstance.RemoveInstalledMod(addonInstance);
                
                if (gameInstance.SupportsAddonSync)
                {
                    gameInstance.SyncProfile.SaveTransaction(SyncTransactionType.Delete, addonInstance.ModID, 0);
                }
            }
        }

        /// <summary>
        /// Checks run in order (game, file hash, then module threshold for local modpack sections
        /// only), and the first failure skips the rest for that match. Removal is by id, so every
        /// entry sharing a rejected id is dropped from the list.
        /// </summary>
        private void RemoveIncorrectMatches(List<FingerprintMatch> matches, IGameInstance gameInstance, CategorySection categorySection)
        {
            List<int> incorrectMatchIds = new List<int>();

            foreach (FingerprintMatch match in matches)
            {                
                if (!DoesMatchedFileBelongToGame(match, gameInstance))
                {
                    _logger.Warn($"Fingerprint match {match.Id} belong to game {match.GameId} while we are processing game {gameInstance.GameTypeID}. Will not process this match");
                    incorrectMatchIds.Add(match.Id);
                    continue;
                }

                if (!DoesMatchedFileHashMatch(match.Id, match.File, gameInstance, categorySection))
                {
                    incorrectMatchIds.Add(match.Id);
                    continue;
                }
                
                if (categorySection.PackageType == (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_ModPack_Local && !DoesMatchedFileHaveMinimalValidModules(match, categorySection))
                {
                    _logger.Warn($"Fingerprint match {match.Id} does not have the minimum required number of valid modules. Will not process this match");
                    incorrectMatchIds.Add(match.Id);
                    continue;
                }
            }

            matches.RemoveAll(p => incorrectMatchIds.Contains(p.Id));
        }

        private bool DoesMatchedFileBelongToGame(FingerprintMatch match, IGameInstance gameInstance)
        {
            return match.GameId == gameInstance.GameTypeID;
        }
        
        private bool DoesMatchedFileBelongToGame(FuzzyMatch match, IGameInstance gameInstance)
        {
            return match.GameId == gameInstance.GameTypeID;
        }
        
        /// <summary>
        /// Fails at once when the match lacks File or LatestFiles; otherwise it counts the modules
        /// present on disk, either as a directory or as a file with or without ".disabled", and
        /// compares that count with the threshold.
        /// </summary>
        private bool DoesMatchedFileHaveMinimalValidModules(FingerprintMatch match, CategorySection categorySection)
        {
            if (!IsMatchIntegrityValid(match))
            {
                return false;
            }

            // The null-forgiving operator assumes the section always has a Directory; a null would
            // throw here and be caught by the pipeline's outer handler.
            string rootPath = categorySection.Directory!.FullName;
            int existCount = 0;

            // Is this match's package modules count below threshold
            // if there are 3 or more modules we'll allow a mod to be matched if it is missing up to a quarter of the modules
            // (rounded), if there are fewer than 3 modules then all of them must exist
            double thresholdValue = match.File.Modules.Count;
            double modulesCount = match.File.Modules.Count;
            if (match.File.Modules.Count >= 3)
            {
                // For example, 5 modules give 3.75, which rounds to 4, so 4 must exist; 6 modules
                // give 4.5, which rounds away from zero to 5.
                thresholdValue = Math.Round(modulesCount * 0.75, MidpointRounding.AwayFromZero);;
            }

            // Grab all the modules that are certain metrics for fingerprint validation (folders)
            try
            {
                // GetFullPath normalises the joined path, and any exception it throws sends the
                // count to the raw-path fallback below.
                existCount = match.File.Modules.Count(p => Directory.Exists(Path.GetFullPath(Path.Combine(rootPath, p.Foldername))));
            }
            catch
            {
                // Fall through to backup attempt for old legacy local files whose PFN may contain invalid path chars (":" for instance)
                try
                {
                    _logger.Warn($"Could not get modules directory full path, fileId = {match.File.Id}.");
                    existCount = match.File.Modules.Count(p => Directory.Exists(Path.Combine(rootPath, p.Foldername)));
                }
                catch {}
            }

            // Add the modules that exist as files (including disabled ones)
            try
            {
                existCount += match.File.Modules.Count(p => File.Exists(Path.GetFullPath(Path.Combine(rootPath, p.Foldername))) 
                                                            || File.Exists(Path.GetFullPath(Path.Combine(rootPath, p.Foldername + ".disabled"))));
            }
            catch 
            {
                // Fall through to backup attempt for old legacy local files whose PFN may contain invalid path chars (":" for instance)
                try
                {
                    _logger.Warn($"Could not add valid modules directories count by full path, fileId = {match.File.Id}.");
                    existCount = match.File.Modules.Count(p => Directory.Exists(Path.Combine(rootPath, p.Foldername)));
                }
                catch {}
            }

            // Check if this mod package is validated based on there modules
            if (existCount < thresholdValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds two lists: the surviving matches, which exclude ids already in the exact or
        /// partial results, and the ids that fail a check, gathered from every incoming match. The
        /// output is the first list without the second. Every module folder must exist as a
        /// directory, which is stricter than the 75% rule used for exact and partial local modpack
        /// matches.
        /// </summary>
        private FuzzyMatch[] ProcessIncorrectMatches(FuzzyMatch[] matches, FingerprintMatchResult result, IGameInstance gameInstance, CategorySection categorySection)
        {
            List<FuzzyMatch> filteredMatches = new List<FuzzyMatch>(matches);
            filteredMatches.RemoveAll((p) => result.ExactMatches.Exists(q => q.Id == p.Id) || result.PartialMatches.Exists(q => q.Id == p.Id));
            
            List<int> incorrectMatchIds = new List<int>();
            foreach (FuzzyMatch match in matches)
            {
                if (!DoesMatchedFileBelongToGame(match, gameInstance))
                {
                    _logger.Warn($"Fuzzy fingerprint match {match.Id} belong to game {match.GameId} while we are processing game {gameInstance.GameTypeID}. Will not process this match");
                    incorrectMatchIds.Add(match.Id);
                    continue;
                }

                if (!DoesMatchedFileHashMatch(match.Id, match.File, gameInstance, categorySection))
                {
                    incorrectMatchIds.Add(match.Id);
                    continue;
                }

                foreach (ModFileModule module in match.File.Modules)
                {
                    try
                    {
                        // A single missing module folder rejects the whole match, and the break
                        // stops checking that match's other modules.
                        if (!Directory.Exists(Path.GetFullPath(Path.Combine(categorySection.Directory!.FullName, module.Foldername))))
                        {
                            incorrectMatchIds.Add(match.Id);
                            break;
                        }
                    }
                    catch
                    {
                        // Fall through to backup attempt for old legacy local files whose PFN may contain invalid path chars (":" for instance)
                        _logger.Warn($"Could not validate modules directories by full path, fileId = {match.File.Id}.");
                        if (!Directory.Exists(Path.Combine(categorySection.Directory!.FullName, module.Foldername)))
                        {
                            incorrectMatchIds.Add(match.Id);
                            break;
                        }
                    }
                }
            }
            filteredMatches.RemoveAll((p) => incorrectMatchIds.Contains(p.Id));
            return filteredMatches.ToArray();
        }

        /// <summary>
        /// Treats a match as correct unless a real verification fails. It returns true when the
        /// section's type is not hash-checked, when the file carries no valid hash, or when no
        /// local path can be found, and false only when VerifyFile returns a status other than
        /// Verified.
        /// </summary>
        private bool DoesMatchedFileHashMatch(int matchId, ProjectFile file, IGameInstance gameInstance, CategorySection categorySection)
        {
            if (!ShouldValidateMatchedFileHash(file, categorySection))
            {
                return true;
            }

            FileHashes expectedHashes = new FileHashes(file.Hashes);
            if (!expectedHashes.HasValidHash)
            {
                return true;
            }

            string localFullPath = GetMatchedFilePath(file, gameInstance);
            if (string.IsNullOrWhiteSpace(localFullPath))
            {
                _logger.Warn($"Fingerprint match {matchId} has an MD5 hash but local file path could not be resolved. Skipping MD5 validation");
                return true;
            }

            VerificationStatus verificationStatus = _modFileVerificationService.VerifyFile(localFullPath, expectedHashes);
            if (verificationStatus == VerificationStatus.Verified)
            {
                return true;
            }

            _logger.Warn($"Fingerprint match {matchId} failed MD5 validation with status {verificationStatus}. Will not process this match");
            return false;
        }

        /// <summary>
        /// Only LandeZo modpacks and single-file mods are hash-checked.
        /// </summary>
        private static bool ShouldValidateMatchedFileHash(ProjectFile file, CategorySection categorySection)
        {
            // A null file or section turns hash checking off, so DoesMatchedFileHashMatch accepts
            // the match.
            if (file == null || categorySection == null)
            {
                return false;
            }

            return categorySection.PackageType == (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_ModPack_LandeZo ||
                   categorySection.PackageType == (GameSectionPackageMapPackageType)GameSectionPackageType.Mods_Singles;
        }

        /// <summary>
        /// Prefers the full folder path of the scan result that has the file's package fingerprint,
        /// and otherwise takes the installed path of the add-on with the file's ProjectId; returns
        /// null when neither exists.
        /// </summary>
        private string? GetMatchedFilePath(ProjectFile file, IGameInstance gameInstance)
        {
            var scanResult = gameInstance.GetScanResultByFingerprint(file.PackageFingerprint);
            if (!string.IsNullOrWhiteSpace(scanResult?.FoldernameFull))
            {
                return scanResult.FoldernameFull;
            }

            return gameInstance.GetInstalledModByModID(file.ProjectId)?.InstalledFilePath;
        }

        /// <summary>
        /// Sets HasMatch on each scan result whose fingerprint and resolved folder path both equal
        /// a module of the installed file. A module whose path cannot be resolved is logged and
        /// skipped, and the remaining modules are still processed.
        /// </summary>
        private void MarkScanAsMatched(AddonInstance installedModInstance, IGameInstance gameInstance)
        {
            var rootPath = installedModInstance.ModFolderDir?.FullName;
            if (rootPath == null)
            {
                _logger.Error($"Installed Mod {installedModInstance.ModID} has no full path.");
                return;
            }

            foreach (var module in installedModInstance.InstalledFile.Modules)
            {
                try
                {
                    string resolvedModuleFolderPath = Path.GetFullPath(Path.Combine(rootPath, module.Foldername));
                    var scanResult = gameInstance.GetScanResultByFingerprintAndPath(module.Fingerprint, resolvedModuleFolderPath);
                    if (scanResult != null)
                    {
                        scanResult.HasMatch = true;
                    }
                }
                // This is a old local file weird edge-case where the PFN is a abs path with ":" and is invalid
                catch
                {
                    _logger.Error("Could not mark scan as matched by modules directories full path.");
                }
            }
        }

        /// <summary>
        /// Both File and LatestFiles must be present; partial-match processing and the
        /// minimal-module check rely on this.
        /// </summary>
        private static bool IsMatchIntegrityValid(FingerprintMatch match)
        {
            if (match.File == null || match.LatestFiles == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Offers a scan for fuzzy matching only if no installed add-on has a module with the same
        /// folder name (ignoring case), it is not inside the section's repo folder, and
        /// IsQueryExpired is true. For example, an unmatched scan "MyMod" is skipped while any
        /// installed add-on lists a module "mymod".
        /// </summary>
        protected async Task<FuzzyMatch[]> ProcessFuzzyMatchesAsync(IGameInstance gameInstance,
            List<ScanResult> unmatchedScans, CategorySection categorySection)
        {
            var scanResults = unmatchedScans
                .Where(n =>
                    gameInstance.InstalledAddonsByModID.Count(p => p.InstalledFile.Modules.Exists(q => q.Foldername.ToLowerInvariant() == n.Foldername.ToLowerInvariant())) == 0 &&
                    !n.ContainsRepoFolder(categorySection.Directory) &&
                    n.IsQueryExpired)
                .Select(n => new FolderFingerprint(n.Foldername.ToLowerInvariant(), n.IndividualFingerprints))
                .ToList();

            // Makes no service call when no scan qualifies.
            if (!scanResults.Any())
            {
                return new FuzzyMatch[0];
            }

            try
            {
                // Any exception gives an empty array, so a fuzzy-match failure never fails the
                // section.
                return await _addonServiceClient.GetFuzzyMatchesAsync(gameInstance.GameTypeID, scanResults);
            }
            catch
            {
                return new FuzzyMatch[0];
            }
        }
        
        /// <summary>
        /// This method checks for and updates any Locally Installed Mods that have been newly added to the service
        /// and may be missing from our Scan Results in the response. Updating those addons,
        /// means the next GameInstance refresh will be able fingerprint match those addons correctly.
        /// </summary>
        protected async Task UpdatePreviouslyMatchedAsync(
            IGameInstance gameInstance,
            IEnumerable<FingerprintMatch> exactFingerprintMatches,
            IEnumerable<FingerprintMatch> partialFingerprintMatches,
            IEnumerable<FuzzyMatch> fuzzyMatches)
        {
            // For example, a last update 20 minutes ago returns at once, while one 45 minutes ago
            // continues; the timestamp is only set again when the method reaches one of the
            // assignments below.
            if (DateTime.UtcNow.Subtract(gameInstance.LastPreviousMatchUpdate).TotalMinutes < 30)
            {
                return;
            }

            // Union removes duplicate ids across the three match lists before they are compared
            // with the installed add-ons.
            var matchedAddOns = exactFingerprintMatches.Select(n => n.Id).Union(partialFingerprintMatches.Select(n => n.Id))
                .Union(fuzzyMatches.Select(n => n.Id))
                .ToList();
            // Installed add-ons whose ModID is missing from all three match lists are the ones
            // refreshed below.
            var unmatchedAddons = gameInstance.InstalledAddonsByModID.Where(n => !matchedAddOns.Exists(q => q == n.ModID)).ToList();

            if (unmatchedAddons.Count == 0)
            {
                gameInstance.LastPreviousMatchUpdate = DateTime.UtcNow;
                return;
            }
            
            await _projectRepository.UpdateProjectsAsync(unmatchedAddons.Select(n => n.ModID).ToList(), true);
            foreach (var unmatchedAddon in unmatchedAddons)
            {
                var addon = await _projectRepository.GetProjectByIdAsync(unmatchedAddon.ModID);
                // Compares object references, not values: CheckForUpdates runs only when the
                // repository now returns a different instance from the one the add-on holds.
                if (addon != null && !ReferenceEquals(unmatchedAddon.Mod, addon))
                {
                    _projectUpdateService.CheckForUpdates(unmatchedAddon, false);
                }
            }

            gameInstance.LastPreviousMatchUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Wraps a single exact-match request in Retry.DoAsync, sending the fingerprints as an
        /// array together with a label for the operation and a predicate that picks out
        /// OfflineNetworkException.
        /// </summary>
        private async Task<FingerprintMatchResult> SendFingerprintsMatchRequestWithRetriesAsync(int gameID, List<Int64> fingerprints)
        {
            return await Retry.DoAsync<FingerprintMatchResult>(async () =>
            {
                return await _addonServiceClient.GetFingerprintMatchesAsync(gameID, fingerprints.ToArray());
            }, new Dratavo.Common.Retry.Strategy.SequentialStrategy(3, 2), "GameInst.ProcMatches -> GetFingerprints", (ex) =>
            {
                // Don't Sweat No Internet as this can happen, just post back to us when it's back up
                return ex is OfflineNetworkException;
            });
        }
    }
}
