using Autofac;

namespace Dratavo.Radium.Settings
{
    /// <summary>
    /// A module for loading settings services.
    /// </summary>
    internal class SettingsModule : Module
    {
        /// <summary>
        /// Loads the module into the specified builder.
        /// </summary>
        /// <param name="builder">The builder to extend</param>
        protected override void Load(ContainerBuilder builder)
        {
            // AutoActivate builds the singleton when the container is built, so the static
            // instance is set before anything resolves it.
            builder.RegisterType<ElectronSettingsManager>().As<IElectronSettingsManager>().SingleInstance().AutoActivate().OnActivated(e =>
            {
                ElectronSettingsManager.SetInstance(e.Instance);
            });
        }
    }
}
