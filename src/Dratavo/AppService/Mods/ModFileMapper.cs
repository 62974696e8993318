/*
 * Converts a domain project file into the AddonFileModel contract, filling in version lists,
 * modules, dependencies, hashes and the client/server environment. Map is the only entry point.
 * The static helpers turn empty collections into null, and GetSortedGameVersions orders versions
 * through ParseGameVersion when parsing succeeds. A null file, or any exception while building the
 * model, yields null, with the exception logged.
 */
using System;
using System.Linq;
using global::FenlaLia.Contract.Mods.Files;
using global::FenlaLia.Contract.Project;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Model.Mapping;

namespace Dratavo.AppService.Mods;

internal class ModFileMapper : IModFileMapper
{
    private readonly ILogger _logger;
    private readonly IModelMapper _modelMapper;
    public ModFileMapper(ILogger logger, IModelMapper modelMapper)
    {
        _logger = logger;
        _modelMapper = modelMapper;
    }

    public AddonFileModel? Map(ProjectFile? modFile, int? gameVersionTypeId)
    {
        if (modFile == null)
        {
            return null;
        }

        try
        {
            // The type-id array is sent only when at least one sortable version has a non-zero
            // GameVersionTypeId. If every id is 0, or there are no sortable versions, it is null.
            // Dependencies and Hashes are set by the object initializer after the constructor
            // runs.
            return new AddonFileModel(modFile.Id, modFile.FileName, modFile.FileDate.ToUnixMs(), (global::FenlaLia.Contract.Modpacks.ProjectFileStatus)modFile.FileStatus, (global::FenlaLia.Contract.Project.ProjectFileReleaseType)modFile.ReleaseType,
                modFile.FileLength, GetSortedGameVersions(modFile, gameVersionTypeId), modFile.SortableGameVersion?.Any(x => x.GameVersionTypeId != 0) ?? false ? modFile.SortableGameVersion!.Select(x => x.GameVersionTypeId).ToArray() : null,
                modFile.Modules != null ? _modelMapper.Map<AddonFileModuleModel[]>(modFile.Modules) : null, modFile.IsEarlyAccessContent,
                modFile.IsAvailable, modFile.ServerPackFileId, GetFileEnvironmentType(modFile)) { Dependencies = MapDependencies(modFile.Dependencies), Hashes = MapHashes(modFile.Hashes) };
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return null;
        }
    }

    private static FileHashModel[]? MapHashes(FileHash[]? hashes)
    {
        // A null or empty hash array gives null rather than an empty array. The hash type is
        // passed as its integer value.
        return hashes == null || !hashes.Any() ? null : hashes.Select(h => new FileHashModel {Type = (int)h.Type, Value = h.Value}).ToArray();
    }

    private static AddonFileDependencyModel[]? MapDependencies(System.Collections.Generic.List<ModFileDependency>? dependencies)
    {
        // The condition is true for both a null list and a count of zero, so either gives null.
        return !(dependencies?.Count > 0) ? null : dependencies.Select(d => new AddonFileDependencyModel {AddonId = d.AddonId, Type = (int)d.Type}).ToArray();
    }

    private string[]? GetSortedGameVersions(ProjectFile file, int? gameVersionTypeId)
    {
        // With no gameVersionTypeId every sortable version is kept; otherwise only matching ones
        // are kept. Each entry prefers GameVersion and uses GameVersionName when GameVersion is
        // null or empty.
        string[]? versionsStr =
            file.SortableGameVersion?.Where(version => !gameVersionTypeId.HasValue || version.GameVersionTypeId == gameVersionTypeId)
                .Select(version => !string.IsNullOrEmpty(version.GameVersion) ? version.GameVersion : version.GameVersionName!).ToArray();

        string[]? gameVersions;

        try
        {
            // Versions are ordered by the parsed value, largest first. A null versionsStr (no
            // sortable versions) stays null.
            gameVersions = versionsStr?.OrderByDescending(v => v.ParseGameVersion()).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error parsing Game Versions");
            // If any version fails to parse, the result falls back to the file's raw GameVersion
            // list. That list is neither filtered by type id nor sorted.
            gameVersions = file.GameVersion.ToArray();
        }

        return gameVersions;
    }

    private static FileEnvironmentTypeModel? GetFileEnvironmentType(ProjectFile modFile)
    {
        var gameVersions = modFile.GameVersion;
        // A null or empty GameVersion list means no environment can be determined.
        if (!(gameVersions is { Count: > 0 }))
        {
            return null;
        }

        // The environment is read from "Server" and "Client" entries mixed into the game version
        // list. A list with neither entry returns null.
        var hasServer = gameVersions.Contains("Server");
        var hasClient = gameVersions.Contains("Client");

        if (hasServer && hasClient)
        {
            return FileEnvironmentTypeModel.ClientAndServer;
        }

        if (hasClient)
        {
            return FileEnvironmentTypeModel.Client;
        }

        if (hasServer)
        {
            return FileEnvironmentTypeModel.Server;
        }

        return null;
    }
}
