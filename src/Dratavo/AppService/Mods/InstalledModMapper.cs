/*
 * Turns installed add-on records (AddonInstance or ProjectInstance) into InstalledModModel view
 * objects. The AddonInstance path also adds file lists, install paths, preferences, tags and a
 * required flag from the game's specifications and mod loader. Both single-item Map overloads
 * share CheckIfCorrupted, which uses either on-disk path checks or module fingerprints depending
 * on the game. The collection overloads call the single-item overloads and drop items that fail to
 * map. A failed mapping is logged, passed to the sentry service and returned as null rather than
 * thrown.
 */
using Autofac.Features.AttributeFilters;
using Dratavo.Common.Sentry;
using Dratavo.Common.Extensions;
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Mods.Files;
using FenlaLia.Contract.Project;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.AppService.Mods
{
    /// <summary>
    /// Holds no mutable state besides the injected services, so each Map call depends only on its
    /// argument and what those services return.
    /// </summary>
    internal class InstalledModMapper : IInstalledModMapper
    {
        private readonly ILogger _logger;
        private readonly IModFileMapper _modFileMapper;
        private readonly IModelMapper _modelMapper;
        private readonly ISentryService _sentryService;
        private readonly IGameSpecificationsService _gameSpecificationsService;
        /// <summary>
        /// IsRequired compares these to ModID; only the constant that matches the instance's base
        /// mod loader type is checked.
        /// </summary>
        private readonly int kFabricAPIProjectId = 306612;
        private readonly int kQuiltAPIProjectId = 634179;

        public InstalledModMapper(ILogger logger, IModFileMapper modFileMapper, IModelMapper modelMapper, ISentryService sentryService, IGameSpecificationsService gameSpecificationsService)
        {
            _logger = logger;
            _modFileMapper = modFileMapper;
            _modelMapper = modelMapper;
            _sentryService = sentryService;
            _gameSpecificationsService = gameSpecificationsService;
        }

        /// <summary>
        /// Returns null when the addon or its GameInstance is missing, and also when any step below
        /// throws. With includeFileList false, moduleFolders and filePaths are null, so installPath
        /// is set only for resource and shader packs.
        /// </summary>
        public InstalledModModel Map(AddonInstance installedMod, bool includeFileList = true)
        {
            if (installedMod == null || installedMod.GameInstance == null)
                return null;

            try
            {
                // Both file mappings below use the game instance's version type.
                var gameVersionTypeId = installedMod.GameInstance.GameVersionTypeId;

                // latestFile holds the mapped installed file, and file (below) holds the mapped
                // latest available version; they fill installedFile and latestFile in the model.
                var latestFile = _modFileMapper.Map(installedMod.InstalledFile, gameVersionTypeId);
                // Either per-file entries or module folder entries, depending on whether the game
                // supports browsing by file; this array also decides installPath.
                var latestAvailableFile = includeFileList ? GetInstalledFilePaths(installedMod) : null;
                var file = _modFileMapper.Map(installedMod.GetLatestFileVersion(), gameVersionTypeId);
                var preferences = new InstalledAddonPreferencesModel()
                {
                    AlternateFile = installedMod.GetPreferredAlternateFile(),
                    AutoInstallUpdates = installedMod.PreferenceAutoInstallUpdates,
                    IsIgnored = installedMod.PreferenceIsIgnored,
                    ReleaseType = (global::FenlaLia.Contract.Project.ProjectFileReleaseType)installedMod.GetPreferredReleaseType(),
                    GroupId = installedMod.GroupId
                };
                // Evaluated before the constructor call, so a mapping failure here also ends in
                // the catch and a null result.
                var tags = _modelMapper.Map<ModTagsModel[]>(installedMod.Tags);

                // isModpackPackage is true only for the WorldRoot package type; authors stay null
                // instead of becoming an empty array.
                return new InstalledModModel
                    (
                        id: installedMod.ID.ToString(),
                        modId: installedMod.ModID,
                        name: installedMod.Name,
                        gameId: installedMod.GameInstance.GameTypeID,
                        modSource: (global::FenlaLia.Contract.Project.ModSourceType)installedMod.ModSource,
                        installedFile: latestFile,
                        fileNameOnDisk: installedMod.FileNameOnDisk,
                        gameInstanceGuid: ((IDomainGameInstance)installedMod.GameInstance).Guid.ToString(),
                        dateInstalled: installedMod.DateInstalled,
                        dateUpdated: installedMod.DateUpdated,
                        isModified: installedMod.IsModified,
                        isWorkingCopy: installedMod.IsWorkingCopy,
                        hasUpdate: installedMod.HasUpdate,
                        isEnabled: installedMod.GetIsEnabled(),
                        isLocked: installedMod.GetIsLocked(),
                        isCorrupted: CheckIfCorrupted(installedMod.GameInstance.GameTypeID, installedMod: installedMod),
                        status: (global::FenlaLia.Contract.Project.ModStatus)installedMod.Status,
                        statusText: installedMod.Status.ToString(),
                        isFuzzyMatch: installedMod.IsFuzzyMatch,
                        moduleFolders: latestAvailableFile,
                        latestFile: file,
                        supportsBrowseFolder: installedMod.SupportsBrowseFolder,
                        installPath: GetModInstallPath(installedMod, latestAvailableFile),
                        websiteUrl: installedMod.WebSiteURL,
                        issuesUrl: installedMod.IssuesURL,
                        wikiUrl: installedMod.WikiURL,
                        thumbnailUrl: installedMod.ThumbnailUrl,
                        primaryCategoryId: installedMod.PrimaryCategoryId,
                        authors: installedMod.Authors == null ? null : _modelMapper.Map<ModAuthorModel[]>(installedMod.Authors),
                        categoryClassId: installedMod.CategoryClassID,
                        preferences: preferences,
                        installSource: (global::FenlaLia.Contract.Project.InstallSource)installedMod.InstallSource,
                        tags: tags,
                        categoriesIds: installedMod.CategoryIds?.ToArray(),
                        isRequired: IsRequired(installedMod),
                        filePaths: includeFileList ? installedMod.FilePaths : null,
                        installedFilePath: installedMod.InstalledFilePath,
                        isModpackPackage: installedMod.PackageType == GameSectionPackageMapPackageType.WorldRoot,
                        allowModDistribution: installedMod.AllowModDistribution
                    );

            }
            catch (Exception ex)
            {
                // installedMod is known to be non-null here because of the guard above the try.
                _logger.Error(ex, $"Failed mapping installed mod {installedMod.Name}");
                _sentryService.CaptureException(ex);
                return null;
            }
        }

        /// <summary>
        /// Records without a game instance get fixed defaults: Local source, no instance guid,
        /// preferences or tags, Default install source, and never required or browsable.
        /// </summary>
        public InstalledModModel Map(ProjectInstance projectInstance)
        {
            // Unlike the AddonInstance overload, this version has no includeFileList switch and
            // always passes FilePaths through.
            if (projectInstance == null)
                return null;

            try
            {
                // No game version type is available here, so the mapper is called without one.
                var latestFile = _modFileMapper.Map(projectInstance.InstalledFile);
                var file = _modFileMapper.Map(projectInstance.LatestFile);

                // A Guid.Empty InstanceID becomes an empty string id instead of an all-zero guid
                // string.
                return new InstalledModModel
                    (
                        id: projectInstance.InstanceID != Guid.Empty ? projectInstance.InstanceID.ToString() : string.Empty,
                        modId: projectInstance.ModID,
                        name: projectInstance.Name,
                        gameId: projectInstance.GameId,
                        modSource: ModSourceType.Local,
                        installedFile: latestFile,
                        fileNameOnDisk: projectInstance.FileNameOnDisk,
                        gameInstanceGuid: null,
                        dateInstalled: projectInstance.DateInstalled,
                        dateUpdated: projectInstance.DateUpdated,
                        isModified: projectInstance.IsModified,
                        isWorkingCopy: projectInstance.IsWorkingCopy,
                        hasUpdate: projectInstance.HasUpdate,
                        isEnabled: projectInstance.IsEnabled,
                        isLocked: projectInstance.IsLocked,
                        isCorrupted: CheckIfCorrupted(projectInstance.GameId, installedMod: projectInstance),
                        status: (global::FenlaLia.Contract.Project.ModStatus)projectInstance.Status,
                        statusText: projectInstance.Status.ToString(),
                        isFuzzyMatch: projectInstance.IsFuzzyMatch,
                        moduleFolders: null,
                        latestFile: file,
                        supportsBrowseFolder: false,
                        installPath: projectInstance.InstallPath,
                        websiteUrl: projectInstance.WebsiteUrl,
                        issuesUrl: projectInstance.IssuesUrl,
                        wikiUrl: projectInstance.WikiUrl,
                        thumbnailUrl: projectInstance.ThumbnailUrl,
                        primaryCategoryId: projectInstance.PrimaryCategoryId,
                        authors: projectInstance.Authors == null ? null : _modelMapper.Map<ModAuthorModel[]>(projectInstance.Authors),
                        categoryClassId: projectInstance.CategoryClassID,
                        preferences: null,
                        installSource: global::FenlaLia.Contract.Project.InstallSource.Default,
                        tags: null,
                        categoriesIds: projectInstance.CategoriesIds.ToArray(),
                        isRequired: false,
                        filePaths: projectInstance.FilePaths,
                        installedFilePath: projectInstance.InstalledFilePath,
                        isModpackPackage: projectInstance.PackageType == GameSectionPackageMapPackageType.WorldRoot,
                        allowModDistribution: projectInstance.AllowModDistribution
                    );

            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed mapping installed mod {projectInstance.Name}");
                _sentryService.CaptureException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null sequence. The query is deferred, so items are mapped and
        /// failures logged each time the result is enumerated. Items that map to null are left out.
        /// </summary>
        public IEnumerable<InstalledModModel> Map(IEnumerable<AddonInstance> installedMods)
        {
            // The lambda is needed to use the default includeFileList of true, so full file lists
            // are always included.
            return installedMods?.Select(m => Map(m)).Where(o => o != null);
        }

        public IEnumerable<InstalledModModel> Map(IEnumerable<ProjectInstance> installedMods)
        {
            return installedMods?.Select(Map).Where(o => o != null);
        }

        /// <summary>
        /// Each module path becomes an entry of its last path segment and full path, e.g.
        /// "C:\game\mods\Foo" gives name "Foo".
        /// </summary>
        private InstalledModModuleModel[] GetModuleModels(AddonInstance addon)
        {
            if (addon == null || addon.InstalledFile == null || addon.InstalledModulePaths == null)
                return null;

            return  addon.InstalledModulePaths.Select(folder => new InstalledModModuleModel(Path.GetFileName(folder), folder)).ToArray();
        }

        /// <summary>
        /// Uses FilePaths only when the game's specifications say SupportsBrowseByFile is true;
        /// missing specifications or false fall back to module folders.
        /// </summary>
        private InstalledModModuleModel[] GetInstalledFilePaths(AddonInstance addon)
        {
            var specs = _gameSpecificationsService.GetGameSpecifications((GameId)addon.GameID);

            if (specs?.SupportsBrowseByFile != true)
                return GetModuleModels(addon);
            
            // An installed file with no file paths gives null, not an empty array.
            if (addon == null || addon.InstalledFile == null || addon.FilePaths.IsEmpty())
                return null;

            // Each entry is name plus full path, e.g. "C:\mods\a.jar" gives name "a.jar".
            return addon.FilePaths.Select(filePath => new InstalledModModuleModel(Path.GetFileName(filePath), filePath)).ToArray();
        }


        /// <summary>
        /// Resource and shader packs always use the installed file path. Other types get a path
        /// only when exactly one module or file entry exists; zero, several or null give null.
        /// </summary>
        private string GetModInstallPath(AddonInstance addon, InstalledModModuleModel[] installedAddonModuleModels)
        {
            if (addon.PackageType == GameSectionPackageMapPackageType.ResourcePack || addon.PackageType == GameSectionPackageMapPackageType.ShaderPack)
            {
                return addon.InstalledFilePath;
            }

            if (installedAddonModuleModels?.Length == 1)
                return installedAddonModuleModels[0].Path;

            return null;
        }

        private bool IsRequired(AddonInstance installedMod)
        {
            // A missing game instance or base mod loader makes both checks false, so the result is
            // false.
            if(installedMod.GameInstance?.BaseModLoader?.Type == ModLoaderType.Fabric)
            {
                return installedMod.ModID == kFabricAPIProjectId;
            }
            else if (installedMod.GameInstance?.BaseModLoader?.Type == ModLoaderType.Quilt)
            {
                return installedMod.ModID == kQuiltAPIProjectId;
            }
            else
                return false;
        }

        /// <summary>
        /// The game's CorruptionCheckMethod picks the test: FilePaths checks disk presence, and
        /// every other case, including missing specifications, checks module fingerprints.
        /// </summary>
        private bool CheckIfCorrupted(int gameId, IProjectInstance installedMod)
        {
            var specs = _gameSpecificationsService.GetGameSpecifications((GameId)gameId);
            var corruptionCheckType = specs?.CorruptionCheckMethod;

            if (corruptionCheckType.HasValue)
            {
                switch (corruptionCheckType.GetValueOrDefault())
                {
                    // Returns here, so fingerprints are not checked for such games. A path counts
                    // as present if it is a file or a directory, and null FilePaths gives false.
                    case CorruptionCheckMethod.FilePaths:
                        {
                            //if this is set we should skip the fingerprint check, since we don't know the original fingerprint
                            //but we've sent the launcher down a file at least
                            return installedMod.FilePaths?.Any(path => !File.Exists(path) && !Directory.Exists(path)) ?? false;
                        }
                }
            }

            // Corrupted when any module of the installed file is flagged InvalidFingerprint; a
            // missing file or module list counts as not corrupted.
            return installedMod.InstalledFile?.Modules?.Any(module => module.InvalidFingerprint) ?? false;
        }
    }
}
