/*
 * Registers AutoMapper maps in both directions between MinecraftGameInstance and its local
 * database model, and between mod loader versions and their database model. Differently named
 * members are paired explicitly, and a set of instance members is skipped when a row is read. The
 * Java version override is stored as a short string through two private helpers that mirror each
 * other. The maps only apply once this profile is added to an AutoMapper configuration.
 */
using Dratavo.Domain.Games;
using AutoMapper;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Games.Minecraft.Mapping
{
    /// <summary>
    /// Defines how Minecraft game instance objects map from and to their related database entities
    /// </summary>
    public class MinecraftGameInstanceMappingProfile : Profile
    {
        /// <summary>
        /// Initializes a new mapping profile
        /// </summary>
        public MinecraftGameInstanceMappingProfile()
        {
            // Reading a row: ID and GameID fill Guid and GameTypeID, and other same-named members
            // copy by name. Each Ignore()d member keeps whatever value the destination already
            // holds. JavaVersionOverride goes through the parser, so an unknown or differently
            // cased string such as "Java17" becomes null. AllowNull keeps a null
            // EnvironmentVariablesOverride null instead of letting AutoMapper substitute a default
            // value.
            CreateMap<MinecraftGameInstanceLocalDatabaseModel, MinecraftGameInstance>()
                .ForMember(dest => dest.Guid, opt => opt.MapFrom(src => src.ID))
                .ForMember(dest => dest.GameTypeID, opt => opt.MapFrom(src => src.GameID))
                .ForMember(dest => dest.InstallToken, opt => opt.Ignore())
                .ForMember(dest => dest.InstallOperation, opt => opt.Ignore())
                .ForMember(dest => dest.InstallSource, opt => opt.Ignore())
                .ForMember(dest => dest.AdditionalModLoaders, opt => opt.Ignore())
                .ForMember(dest => dest.ReservedAddonIds, opt => opt.Ignore())
                .ForMember(dest => dest.Sections, opt => opt.Ignore())
                .ForMember(dest => dest.PendingProjectUpdates, opt => opt.Ignore())
                .ForMember(dest => dest.ScanStatus, opt => opt.Ignore())
                .ForMember(dest => dest.IsExternalInstallActive, opt => opt.Ignore())
                .ForMember(dest => dest.RaisesLagunaEvents, opt => opt.Ignore())
                .ForMember(dest => dest.InstalledModIDs, opt => opt.Ignore())
                .ForMember(dest => dest.CachedScanResults, opt => opt.Ignore())
                .ForMember(dest => dest.HasSufficientPermissions, opt => opt.Ignore())
                .ForMember(dest => dest.CheckedForUpdatesOnFirstLoad, opt => opt.Ignore())
                .ForMember(dest => dest.JavaVersionOverride,
                    opt => opt.MapFrom(src => ParseJavaVersionOverride(src.JavaVersionOverride)))
                 .ForMember(dest => dest.EnvironmentVariablesOverride,
                    opt => opt.AllowNull());

            // Writing a row reverses the two renames and serializes the Java override. Nothing is
            // ignored here, so every other member is copied by matching name. Round-trip example:
            // Java21 becomes "java21" and parses back to Java21, while null stays null in both
            // directions.
            CreateMap<MinecraftGameInstance, MinecraftGameInstanceLocalDatabaseModel>()
                .ForMember(dest => dest.ID, opt => opt.MapFrom(src => src.Guid))
                .ForMember(dest => dest.GameID, opt => opt.MapFrom(src => src.GameTypeID))
                .ForMember(dest => dest.JavaVersionOverride,
                    opt => opt.MapFrom(src => SerializeJavaVersionOverride(src.JavaVersionOverride)))
                .ForMember(dest => dest.EnvironmentVariablesOverride,
                    opt => opt.AllowNull());

            // Mod loader versions need one map per direction because CreateMap registers a single
            // direction only. Both maps rely purely on matching member names.
            CreateMap<MinecraftModLoaderVersion, MinecraftModLoaderVersionLocalDatabaseModel>();
            CreateMap<MinecraftModLoaderVersionLocalDatabaseModel, MinecraftModLoaderVersion>();
        }

        /// <summary>
        /// Parses the wire string persisted in the <c>JavaVersionOverride</c> column
        /// back into the <see cref="JavaVersionOverride"/> enum. Returns <c>null</c> on
        /// <c>NULL</c>/empty/unrecognized inputs.
        /// </summary>
        private static JavaVersionOverride? ParseJavaVersionOverride(string wire)
        {
            // Exact ordinal comparisons: a null, empty or padded string like " java8" matches no
            // branch and yields null.
            if (wire == "gameDefault") return JavaVersionOverride.GameDefault;
            if (wire == "java8") return JavaVersionOverride.Java8;
            if (wire == "java17") return JavaVersionOverride.Java17;
            if (wire == "java21") return JavaVersionOverride.Java21;
            if (wire == "java25") return JavaVersionOverride.Java25;
            return null;
        }

        /// <summary>
        /// Serializes a <see cref="JavaVersionOverride"/> into its persisted wire string. Returns
        /// <c>null</c> for a null input, which the database layer treats as <c>NULL</c>.
        /// </summary>
        private static string SerializeJavaVersionOverride(JavaVersionOverride? selection)
        {
            // These are lifted nullable comparisons. A null selection equals none of the values
            // and falls through to null, as would any enum value not listed here.
            if (selection == JavaVersionOverride.GameDefault) return "gameDefault";
            if (selection == JavaVersionOverride.Java8) return "java8";
            if (selection == JavaVersionOverride.Java17) return "java17";
            if (selection == JavaVersionOverride.Java21) return "java21";
            if (selection == JavaVersionOverride.Java25) return "java25";
            return null;
        }
    }
}
