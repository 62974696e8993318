/*
 * Builds AutoMapper maps that turn domain operation events into the event-argument contract
 * objects used to raise client events. Progress and completed events hand their whole operation
 * context to the request member. Completed events also place the project collection id in either
 * the parent or the own instance slot, depending on project type. Changed events lift each field
 * out of the nested Item, turning enums into their names. All maps are registered once, in the
 * constructor, and members without a ForMember entry fall back to AutoMapper's name matching.
 */
using AutoMapper;
using FenlaLia.Contract.Operation;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// object maps for converting application event domain objects into
    /// event client contract for triggering event calls.
    /// </summary>
    internal class EventMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public EventMappingProfile()
        {
            // The contract's lower-case request member takes the entire OperationContext object.
            // How it is converted depends on whatever map exists between those two types.
            CreateMap<ProjectOperationProgressEvent, ProjectOperationProgressEventArgs>()
                .ForMember(dest => dest.request, opt => opt.MapFrom(src => src.OperationContext));

            // Exactly one of the two instance members gets the collection id. For a Modpack with
            // collection id 7, parentInstanceId is 7 and instanceId is null. For any other project
            // type, instanceId is 7 and parentInstanceId is null.
            CreateMap<ProjectOperationCompletedEvent, ProjectOperationCompletedEventArgs>()
                .ForMember(dest => dest.request, opt => opt.MapFrom(src => src.OperationContext))
                .ForMember(dest => dest.parentInstanceId, opt => opt.MapFrom(src => src.OperationContext.ProjectType == Dratavo.Domain.Projects.ProjectType.Modpack ? src.OperationContext.ProjectCollection.Id : null))
                .ForMember(dest => dest.instanceId, opt => opt.MapFrom(src => src.OperationContext.ProjectType == Dratavo.Domain.Projects.ProjectType.Modpack ? null : src.OperationContext.ProjectCollection.Id))
                .ForMember(dest => dest.addonId, opt => opt.MapFrom(src => src.OperationContext.ProjectId))
                .ForMember(dest => dest.fileId, opt => opt.MapFrom(src => src.OperationContext.FileId));

            // With no ForMember entries, every destination member is filled by AutoMapper's
            // convention matching on names.
            CreateMap<OperationProgressEvent, OperationProgressEventArgs>();

            // Status and ProjectType go through ToString, so clients receive the enum member name
            // as text, not its numeric value.
            CreateMap<ProjectOperationChangedEvent, ProjectOperationChangedEventArgs>()
                .ForMember(dest => dest.operationId, opt => opt.MapFrom(src => src.Item.OperationId))
                .ForMember(dest => dest.gameId, opt => opt.MapFrom(src => src.Item.GameId))
                .ForMember(dest => dest.projectId, opt => opt.MapFrom(src => src.Item.ProjectId))
                .ForMember(dest => dest.fileId, opt => opt.MapFrom(src => src.Item.FileId))
                .ForMember(dest => dest.title, opt => opt.MapFrom(src => src.Item.Title))
                .ForMember(dest => dest.status, opt => opt.MapFrom(src => src.Item.Status.ToString()))
                .ForMember(dest => dest.author, opt => opt.MapFrom(src => src.Item.Author))
                .ForMember(dest => dest.thumbnailUrl, opt => opt.MapFrom(src => src.Item.ThumbnailUrl))
                .ForMember(dest => dest.instanceId, opt => opt.MapFrom(src => src.Item.InstanceId))
                .ForMember(dest => dest.fileName, opt => opt.MapFrom(src => src.Item.FileName))
                .ForMember(dest => dest.projectType, opt => opt.MapFrom(src => src.Item.ProjectType.ToString()));

            // Only the id list is mapped explicitly. The destination's lower-case name is bound
            // directly to OperationIds.
            CreateMap<ProjectOperationsDeletedEvent, ProjectOperationsDeletedEventArgs>()
                .ForMember(dest => dest.operationIds, opt => opt.MapFrom(src => src.OperationIds));
        }
    }
}
