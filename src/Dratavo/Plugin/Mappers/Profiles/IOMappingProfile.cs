using AutoMapper;
using Dratavo.Domain.IO;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// object maps for IO operations.
    /// </summary>
    internal class IOMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public IOMappingProfile()
        {
            // The domain and client result types share a name and differ only by namespace, hence
            // the fully qualified destination.
            CreateMap<RunProcessResult, global::FenlaLia.Contract.IO.RunProcessResult>();
        }
    }
}
