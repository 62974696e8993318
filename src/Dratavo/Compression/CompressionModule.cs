/*
 * Registers two IZipExtractor implementations, resolved as a collection in this order, and
 * ZipUtils, all as single instances; ZipUtils is created when the container is built.
 */
using Autofac;

namespace Dratavo.Compression
{
    public class CompressionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Zip.Extract.SharpZipLibExtractor>()
                .As<Zip.Extract.IZipExtractor>()
                .SingleInstance();

            builder.RegisterType<Zip.Extract.NativeExtractor>()
                .As<Zip.Extract.IZipExtractor>()
                .SingleInstance();

            builder.RegisterType<Zip.ZipUtils>()
                .SingleInstance()
                .AutoActivate();
        }
    }
}
