namespace Dratavo.Db.Migrations
{
    /// <summary>
    /// Service used to run database migrations.
    /// </summary>
    public interface IMigrationService
    {
        /// <summary>
        /// Runs database migrations.
        /// </summary>
        /// <param name="databasePath">The path to the database file.</param>
        void RunMigrations(string databasePath);
    }
}
