using Dratavo.Domain.Operation;

namespace Dratavo.Domain.Modpacks.Journal
{
    /// <summary>
    /// Record stored in an install path describing which operation produced the install, read back
    /// later through IInstallJournalService.
    /// </summary>
    public class InstallJournal
    {
        public OperationTaskType TaskType { get; set; }

        /// <summary>
        /// Install source is populated to a value when using OperationTaskType.ModpackImport.
        /// If set to null, this value is ignored / not applicable.
        /// </summary>
        public int? InstallSource { get; set; }

        public string GroupId { get; set; }
    }
}
