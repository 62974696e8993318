namespace Dratavo.Domain.Modpacks.Journal
{
    /// <summary>
    /// Each install path holds at most one journal, addressed by the path alone.
    /// </summary>
    public interface IInstallJournalService
    {
        /// <summary>
        /// Writes an <see cref="InstallJournal"/> record to an installation path.
        /// </summary>
        /// <param name="installPath">The installation path.</param>
        /// <param name="journal"><see cref="InstallJournal"/>.</param>
        void WriteJournal(string installPath, InstallJournal journal);

        /// <summary>
        /// Finds an <see cref="InstallJournal"/> record inside an installation path.
        /// </summary>
        /// <param name="installPath">The installation path.</param>
        /// <returns><see cref="InstallJournal"/> if found, null otherwise.</returns>
        InstallJournal ReadJournal(string installPath);

        /// <summary>
        /// Deletes the <see cref="InstallJournal"/> file inside an installation path.
        /// </summary>
        /// <param name="installPath">The installation path to delete the journal from.</param>
        void DeleteJournal(string installPath);
    }
}
