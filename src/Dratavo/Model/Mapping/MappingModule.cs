/*
 * Registers ModelMapper with Autofac as the one shared IModelMapper for the container.
 */
using Autofac;

namespace Dratavo.Model.Mapping
{
    public class MappingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ModelMapper>().As<IModelMapper>().SingleInstance();
        }
    }
}
