/*
 * Declares AutoMapper conversions for project operations, both to install requests and to and from
 * their database form.
 */
using AutoMapper;
using Dratavo.Db.Models;
using Dratavo.Domain.Projects.Operation;
using FenlaLia.Contract.Project.Operation;

namespace Dratavo.Plugin.Mappers.Profiles
{
    internal class ProjectOperationMappingProfile : Profile
    {
        public ProjectOperationMappingProfile() : base()
        {
            // The request's addonId comes from ProjectId. The remaining members are matched by
            // name.
            CreateMap<ProjectOperationContext, InstallProjectRequest>().ForMember(dest => dest.addonId, opt => opt.MapFrom(src => src.ProjectId));

            CreateMap<ProjectOperationItem, ProjectOperationDatabaseModel>();
            CreateMap<ProjectOperationDatabaseModel, ProjectOperationItem>();
        }
    }
}
