/*
 * Wraps an AutoMapper IMapper behind IModelMapper, forwarding each call to it unchanged.
 */
using AutoMapper;

namespace Dratavo.Model.Mapping
{
    internal class ModelMapper : IModelMapper
    {
        private readonly IMapper _mapper;

        /// <summary>
        /// Autofac must be able to resolve this IMapper.
        /// </summary>
        public ModelMapper(IMapper mapper)
        {
            this._mapper = mapper;
        }

        /// <summary>
        /// The untyped source is mapped using its runtime type.
        /// </summary>
        public TDestinationModel Map<TDestinationModel>(object source)
        {
            return _mapper.Map<TDestinationModel>(source);
        }

        public TDestinationModel Map<TSourceModel, TDestinationModel>(TSourceModel source)
        {
            return _mapper.Map<TSourceModel, TDestinationModel>(source);
        }

        /// <summary>
        /// Maps onto the existing destination instance and returns it.
        /// </summary>
        public TDestinationModel Map<TSourceModel, TDestinationModel>(TSourceModel source, TDestinationModel destination)
        {
            return _mapper.Map<TSourceModel, TDestinationModel>(source, destination);
        }
    }
}
