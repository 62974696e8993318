/*
 * Turns stored Minecraft game instances into the MinecraftInstanceModel records this service
 * returns, either one at a time or as a sequence. For each instance it looks up the linked modpack
 * project to pick a logo and maps any installed modpack through the installed-mod mapper. It also
 * works out the memory allocation type, recommended RAM and Java version before filling the
 * model's long constructor. If mapping an instance throws, the exception is logged, sent to Sentry
 * and turned into null. The sequence overload then drops those nulls, so one bad instance does not
 * empty the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.AppService.Mods;
using global::FenlaLia.Contract.IO;
using global::FenlaLia.Contract.Mods;
using global::FenlaLia.Contract.Modpack;
using global::FenlaLia.Contract.Project;
using Dratavo.Common.Sentry;
using Dratavo.Domain.Minecraft;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;

namespace Dratavo.AppService.Minecraft;

internal class MinecraftInstanceMapper : IMinecraftInstanceMapper
{
    private readonly ILogger _logger;
    private readonly ISentryService _sentryService;
    private readonly IInstalledModMapper _installedModMapper;
    /// <summary>
    /// Used only to look up the instance's modpack project, whose attachments or category supply
    /// the logo.
    /// </summary>
    private readonly IProjectRepository _projectRepository;

    public MinecraftInstanceMapper(ILogger logger, ISentryService sentryService, IInstalledModMapper installedModMapper, IProjectRepository projectRepository)
    {
        _logger = logger;
        _sentryService = sentryService;
        _installedModMapper = installedModMapper;
        _projectRepository = projectRepository;
    }

    public IEnumerable<MinecraftInstanceModel> Map(IEnumerable<MinecraftGameInstance> minecraftGameInstances)
    {
        // Select is deferred, so each instance is mapped when the result is enumerated.
        // Enumerating the result twice repeats every mapping and project lookup.
        return minecraftGameInstances.Select(Map).Where(o => o != null)!;
    }

    public MinecraftInstanceModel? Map(MinecraftGameInstance minecraftGameInstance)
    {
        try
        {
            // A null instance returns here before anything can throw, so the catch block's log
            // line only ever reads Guid from a non-null instance.
            if (minecraftGameInstance == null)
            {
                return null;
            }

            var guid = minecraftGameInstance.Guid;
            var guidString = guid.ToString();

            var installToken = minecraftGameInstance.InstallToken;
            // GetDefaultImageAttachmentInfo accepts a null project and returns null, so an
            // instance with no matching project gets a null logo and still maps.
            var modpack = _projectRepository.GetProjectById(minecraftGameInstance.ModpackProjectID)!;

            // The logo is the thumbnail of the project's default attachment, or the primary
            // category's avatar when the project has no default attachment.
            var logoImage = GetDefaultImageAttachmentInfo(modpack)?.ThumbnailUrl;

            var installedModpack = minecraftGameInstance.InstalledModpack;
            InstalledModModel? linkedModpack = null;
            // linkedModpack stays null when the instance carries no installed modpack.
            if (installedModpack != null)
            {
                linkedModpack = _installedModMapper.Map(installedModpack, false);
            }

            var flavorMigration = new global::FenlaLia.Contract.Games.Instance.InstanceMigrationInfoModel(minecraftGameInstance.ConversionData.IsFlavorConverted, minecraftGameInstance.ConversionData.OldFlavor);
            // The recommended RAM is computed once and used twice: to choose the memory type and
            // as its own field in the model, so both values always agree.
            var recommendedAllocatedMemory = minecraftGameInstance.GetRecommendedRam();
            MinecraftMemoryAllocatedType memoryAllocatedType = GetMinecraftMemoryAllocatedType(minecraftGameInstance.IsMemoryOverride, minecraftGameInstance.MemoryAllocatedType, recommendedAllocatedMemory);
            var recommendedJavaVersion = minecraftGameInstance.GetRecommendedJavaVersion();

            // Enums are cast from domain types to contract types by their numeric value, so each
            // pair of enums must keep matching underlying values. The modpack version is an empty
            // string when the instance has no manifest.
            return new MinecraftInstanceModel(guidString, minecraftGameInstance.Name, logoImage, minecraftGameInstance.InstallPath, minecraftGameInstance.GameTypeID, minecraftGameInstance.IsEnabled,
                (global::FenlaLia.Contract.Project.ProjectFileReleaseType)minecraftGameInstance.PreferenceReleaseType, minecraftGameInstance.PreferenceAlternateFile, minecraftGameInstance.PreferenceDeleteOrphanedDependencies,
                minecraftGameInstance.PreferenceDeleteSavedVariables, minecraftGameInstance.PreferenceAutoInstallUpdates, minecraftGameInstance.PreferenceModdingFolderPath,
                minecraftGameInstance.GameVersion, minecraftGameInstance.SyncProfile?.ToAddonSyncProfileModel(), minecraftGameInstance.InstalledModsCount,
                minecraftGameInstance.LastRefreshAttempt, minecraftGameInstance.ScanStatus, flavorMigration, minecraftGameInstance.ProfileImagePath,
                minecraftGameInstance.GroupId, minecraftGameInstance.PendingProjectUpdates, minecraftGameInstance.IsVanilla,
                (global::FenlaLia.Contract.Project.InstallSource)minecraftGameInstance.InstallSource, minecraftGameInstance.IsUnlocked,
                new MinecraftInstanceStatsModel(minecraftGameInstance.LastPlayed, minecraftGameInstance.PlayedCount, minecraftGameInstance.TimePlayed), minecraftGameInstance.Author, 
                minecraftGameInstance.IsMemoryOverride, minecraftGameInstance.AllocatedMemory, recommendedAllocatedMemory, 
                memoryAllocatedType, minecraftGameInstance.UpdateAvailable, minecraftGameInstance.ModpackProjectID, 
                minecraftGameInstance.ModpackFileID, GetModpackVersion(minecraftGameInstance), minecraftGameInstance.InstallDate, minecraftGameInstance.IsUserCreated,
                minecraftGameInstance.BaseModLoader?.ToMinecraftModloaderVersionModel(), linkedModpack,
                minecraftGameInstance.JavaArgsOverride, SerializeJavaVersionOverride(minecraftGameInstance.JavaVersionOverride), recommendedJavaVersion, minecraftGameInstance.EnvironmentVariablesOverride, minecraftGameInstance.GetPatches()?.ToArray(), minecraftGameInstance.GetDefaultAttachmentUrl());
        }
        catch (Exception ex)
        {
            // The failure is both logged with the instance Guid and reported to Sentry, and the
            // null return lets the sequence overload skip this instance.
            _logger.Error(ex, $"Failed mapping Minecraft Game Instance {minecraftGameInstance.Guid}");
            _sentryService.CaptureException(ex);
            return null;
        }
    }

    /// <summary>
    /// Turns the Java override into a lowercase name for the model. Null, or any value other than
    /// the five listed, gives null, so a new enum member is passed on as null until it is added
    /// here.
    /// </summary>
    private static string? SerializeJavaVersionOverride(JavaVersionOverride? selection)
    {
        if (selection == JavaVersionOverride.GameDefault) return "gameDefault";
        else if (selection == JavaVersionOverride.Java8) return "java8";
        else if (selection == JavaVersionOverride.Java17) return "java17";
        else if (selection == JavaVersionOverride.Java21) return "java21";
        else if (selection == JavaVersionOverride.Java25) return "java25";
        else return null;
    }

    private static string GetModpackVersion(MinecraftGameInstance instance)
    {
        // An instance without a manifest gets "" rather than null, so the model's version is never
        // null.
        return instance.Manifest != null ? instance.Manifest.Version : string.Empty;
    }

    private AddonAttachmentModel? ToAddonAttachmentModel(ProjectAttachment? attachment)
    {
        return attachment != null ? new AddonAttachmentModel(attachment.Url, attachment.ThumbnailUrl, attachment.Title, attachment.Description, attachment.IsDefault) : null;
    }

    /// <summary>
    /// Both the URL and the thumbnail fall back to the primary category's avatar. The fallback's
    /// title and description are null and IsDefault is false, and the avatar itself is null when
    /// the project has no primary category.
    /// </summary>
    private AddonAttachmentModel? GetDefaultImageAttachmentInfo(Project? addon)
    {
        if (addon == null)
        {
            return null;
        }

        var definedDefaultAttachment = ToAddonAttachmentModel(addon.DefaultAttachment);
        if (definedDefaultAttachment == null)
        {
            definedDefaultAttachment = new AddonAttachmentModel(addon.PrimaryCategory?.AvatarUrl, addon.PrimaryCategory?.AvatarUrl, null, null, false);
        }

        return definedDefaultAttachment;
    }

    /// <summary>
    /// The rules are checked in order: a saved type wins, then an override means Custom, then the
    /// global setting decides. For example, with no saved type, no override, the setting on and
    /// 4096 recommended, the result is Recommend. With the same inputs but no recommended RAM, the
    /// result is Default.
    /// </summary>
    private MinecraftMemoryAllocatedType GetMinecraftMemoryAllocatedType(bool isOverride, Dratavo.Domain.Minecraft.Launcher.MinecraftMemoryAllocatedType? type, int? recommendedRam)
    {
        if (type != null)
        {
            // The cast converts the domain launcher enum to the contract enum by numeric value.
            return (MinecraftMemoryAllocatedType)type.Value;
        }

        //If this instance has an ram override, it will be custom if it doesn't have a saved type.
        if (isOverride)
        {
            return MinecraftMemoryAllocatedType.Custom;
        }

        // This reads the app-wide setting through the singleton, so every instance without a saved
        // type or override follows the same global choice.
        var settingsManager = ElectronSettingsManager.Instance;
        var useRecommendedAllocation = settingsManager.GetSetting(s => s.MinecraftSettings?.UseRecommendedMemoryAllocation);

        if (useRecommendedAllocation == true && recommendedRam != null)
        {
            return MinecraftMemoryAllocatedType.Recommend;
        }

        return MinecraftMemoryAllocatedType.Default;
    }
}
