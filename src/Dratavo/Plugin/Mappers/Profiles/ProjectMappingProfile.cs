/*
 * Declares AutoMapper conversions for project authors and project versions. These go between
 * contract, domain and local database forms. Most maps match members by name.
 */
using AutoMapper;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;
using Dratavo.Server.Contract.Mods;
using Client = FenlaLia.Contract;
using Radium = Dratavo.Radium;
using DB = Dratavo.Db.Models;
using Dratavo.Radium.Games;

namespace Dratavo.Plugin.Mappers.Profiles
{
    internal class ProjectMappingProfile : Profile
    {
        public ProjectMappingProfile() : base()
        {
            //model to domain
            CreateMap<ModAuthor, ProjectAuthor>();

            //domain to model
            CreateMap<ProjectAuthor, Client.Mods.ModAuthorModel>();

            // Maps both ways, so versions can be saved to the local database and read back.
            CreateMap<ProjectVersion, ProjectVersionLocalDatabaseModel>();
            CreateMap<ProjectVersionLocalDatabaseModel, ProjectVersion>();
            // The domain version is built through its constructor from AddonId and FileId.
            // ProjectId is also set explicitly from AddonId, because the names differ.
            CreateMap<Client.Project.ProjectVersion, ProjectVersion>()
                .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(src => src.AddonId))
                .ConstructUsing(src => new ProjectVersion(src.AddonId, src.FileId));
        }
    }
}
