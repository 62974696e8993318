using AutoMapper;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Radium.Games;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// model maps for converting <see cref="GamePrerequisite"/> to and from
    /// database model.
    /// </summary>
    internal class GamePrerequisiteMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public GamePrerequisiteMappingProfile()
        {
            // Maps both ways so prerequisites round-trip through the local database; a member
            // present on only one side is lost on the trip.
            CreateMap<GamePrerequisite, GamePrerequisiteLocalDatabaseModel>();
            CreateMap<GamePrerequisiteLocalDatabaseModel, GamePrerequisite>();
        }
    }
}
