/*
 * Converts domain game instances into contract models, one at a time or as a batch. The batch
 * method reuses the single-instance mapper. Mod folder lists come from the instance's category
 * sections. A null input at any level yields null rather than an empty result.
 */
using FenlaLia.Contract.Games;
using FenlaLia.Contract.Games.Instance;
using FenlaLia.Contract.Games.Sync;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Launch;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.Games;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common.Extensions;

namespace Dratavo.Plugin.Mappers.Extensions
{
    public static class GameInstanceExtensions
    {
        /// <summary>
        /// Returns null only when the instance itself is null.
        /// </summary>
        public static GameInstanceModel? ToGameInstanceModel(this IGameInstance? instance)
        {
            if (instance is null)
            {
                return null;
            }

            // Reports whether the instance's flavor was converted, and from which flavor.
            InstanceMigrationInfoModel migrationInfo = new(instance.ConversionData.IsFlavorConverted, instance.ConversionData.OldFlavor);
            // Null when the instance has no Game. The null-forgiving operator below still passes
            // that null into the model.
            string? imageUrl = instance.Game?.AssetUrl("Tile");
            // The final argument flags Minecraft instances by their runtime type. The sync profile
            // may be null, and the folder list is null when Sections is null.
            GameInstanceModel model = new(
                instance.Guid.ToString(),
                instance.Name!,
                imageUrl!,
                instance.InstallPath,
                instance.GameTypeID,
                instance.IsEnabled,
                (ReleaseType)instance.PreferenceReleaseType,
                instance.PreferenceAlternateFile,
                instance.PreferenceDeleteOrphanedDependencies,
                instance.PreferenceDeleteSavedVariables,
                instance.PreferenceAutoInstallUpdates,
                instance.PreferenceModdingFolderPath,
                instance.GameVersion,
                instance.GameVersionTypeId,
                instance.SyncProfile?.ToAddonSyncProfileModel(),
                instance.InstalledModsCount,
                instance.LastRefreshAttempt,
                instance.ScanStatus,
                migrationInfo,
                instance.ProfileImagePath,
                instance.PendingProjectUpdates,
                instance.Sections.ToGameInstanceModFolders(),
                instance is MinecraftGameInstance);
            return model;
        }

        public static GameInstanceModel[]? ToGameInstanceModels(this IEnumerable<IGameInstance>? instances)
        {
            if (instances is null)
            {
                return null;
            }

            // Null elements in the sequence map to null and are filtered out. For example, three
            // entries of which one is null give an array of two models.
            return instances.Select(ToGameInstanceModel).Where(o => o != null).ToArray()!;
        }

        public static GameInstanceModFolderModel[]? ToGameInstanceModFolders(this IEnumerable<CategorySection>? categorySections)
        {
            if (categorySections == null)
            {
                return null;
            }

            // Sections without a Directory are skipped, and at most one folder is kept per full
            // path. For example, two sections sharing one directory produce a single folder entry.
            return categorySections.Where(section => section.Directory != null).Select(section => new GameInstanceModFolderModel(section.Directory.Name, section.Directory.FullName)).DistinctBy(modFolder => modFolder.path).ToArray();
        }
    }
}
