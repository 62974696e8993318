using Autofac;

namespace Dratavo.Radium.Mods.FileScan
{
  /// <summary>
  /// Autofac module for FileScan project.
  /// </summary>
  public class FileScanModule : Module
  {
    /// <summary>
    /// Autofac calls this once when the module is registered with the container builder.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
      // One scanner instance is shared for the container's lifetime, so it must keep no per-scan
      // state in fields.
      builder.RegisterType<FileScanService>().As<IFileScanService>().SingleInstance();
    }
  }
}
