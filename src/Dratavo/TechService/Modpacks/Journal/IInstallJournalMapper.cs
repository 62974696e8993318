/*
 * Declares two-way conversion between the domain install journal and its JSON model.
 */
using Dratavo.Domain.Modpacks.Journal;

namespace Dratavo.TechService.Modpacks.Journal
{
    public interface IInstallJournalMapper
    {
        InstallJournalJsonModel Map(InstallJournal journal);
        InstallJournal Map(InstallJournalJsonModel journalModel);
    }
}
