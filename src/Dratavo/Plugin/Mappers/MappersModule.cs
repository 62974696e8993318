using Autofac;
using Dratavo.Model.Mapping;

namespace Dratavo.Plugin.Mappers
{
    /// <summary>
    /// Module for registering all mappers and auto mapper related objects
    /// </summary>
    internal class MappersModule : Module
    {
        #region Module Implementation

        /// <inheritdoc/>
        protected override void Load(ContainerBuilder builder)
        {
            // Built once while the module loads, and one mapper instance is then shared through
            // the container.
            var mapperConfiguration = MapperConfigurationFactory.Create();

            builder
                .RegisterInstance(mapperConfiguration.CreateMapper())
                .As<AutoMapper.IMapper>();

            // MappingModule is loaded after the IMapper registration, so its services can resolve
            // this mapper.
            builder
                .RegisterModule<MappingModule>();
        }

        #endregion
    }
}
