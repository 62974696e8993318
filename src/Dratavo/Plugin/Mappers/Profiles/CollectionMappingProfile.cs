using AutoMapper;
using FenlaLia.Contract.Instance;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Projects;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// Profile that maps collection related objects
    /// </summary>
    internal class CollectionMappingProfile : Profile
    {
        /// <summary>
        /// The profile constructor
        /// </summary>
        public CollectionMappingProfile()
        {
            // ProjectCollection is built through its constructor, and the numeric type value is
            // cast to InstanceType. A number with no matching enum member is still accepted.
            CreateMap<ProjectCollectionModel, ProjectCollection>()
                .ConstructUsing(src => new ProjectCollection(src.id, (InstanceType)src.type));

            CreateMap<ProjectCollection, ProjectCollectionModel>();
        }
    }
}
