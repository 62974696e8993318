using AutoMapper;
using Dratavo.Domain.Games;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// object maps for converting server contract models back into
    /// <see cref="Game"/> objects.
    /// </summary>
    internal class GameMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public GameMappingProfile()
        {
            // Game files are built by the platform resolver from the whole contract game rather
            // than copied member by member, so the resolved list can differ from the contract's
            // own file list.
            CreateMap<Dratavo.Server.Contract.Games.Game, Dratavo.Domain.Games.Game>()
                .ForMember(dest => dest.GameFiles, opt => opt.MapFrom(src => Dratavo.Platform.Adapter.Games.PlatformGameFilesResolver.Resolve(src)));

            // game detection hints
            CreateMap<Dratavo.Server.Contract.Games.GameDetectionHint, Dratavo.Domain.Games.GameDetectionHint>();
            // Enum maps such as this convert between the two enum types, so both must keep members
            // the conversion can match.
            CreateMap<Dratavo.Domain.Games.GameDetectionHintOption, Dratavo.Domain.Games.GameDetectionHintOption>();
            CreateMap<Dratavo.Domain.Games.GameDetectionHintType, Dratavo.Domain.Games.GameDetectionHintType>();

            // Game files
            CreateMap<Dratavo.Domain.Games.GameFile, Dratavo.Domain.Games.GameFile>();
            // The nested rule and type maps must exist for AutoMapper to convert game files that
            // contain them.
            CreateMap<Dratavo.Domain.Games.GameFileParsingRule, Dratavo.Domain.Games.GameFileParsingRule>();
            CreateMap<Dratavo.Domain.Games.GameFileType, Dratavo.Domain.Games.GameFileType>();

            // Platform types
            CreateMap<Dratavo.Domain.Games.GamePlatformType, Dratavo.Domain.Games.GamePlatformType>();

            // Section Packages

            CreateMap<Dratavo.Domain.Games.GameSectionPackageMapPackageType, Dratavo.Domain.Games.GameSectionPackageMapPackageType>();
            // Mapped both ways so domain values can be sent back in server requests.
            CreateMap<Dratavo.Domain.Games.GameSectionPackageMapPackageType, Dratavo.Domain.Games.GameSectionPackageMapPackageType>();

            // Category Sections
            CreateMap<Dratavo.Domain.Games.CategorySection, Dratavo.Domain.Games.CategorySection>();
            // The reverse map lets category sections be written back to the contract form.
            CreateMap<Dratavo.Domain.Games.CategorySection, Dratavo.Domain.Games.CategorySection>();
        }
    }
}
