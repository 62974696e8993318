using Autofac;

namespace Dratavo.Db.Migrations
{
    /// <summary>
    /// Autofac module for database migrations.
    /// </summary>
    public class MigrationsModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            // One shared instance serves the whole container; the service keeps no per-call state,
            // so concurrent callers share only the injected services.
            builder.RegisterType<MigrationService>().As<IMigrationService>().SingleInstance();
        }
    }
}
