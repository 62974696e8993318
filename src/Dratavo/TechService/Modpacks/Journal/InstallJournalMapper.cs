/*
 * Copies the three journal fields one to one between the domain object and its JSON model, in
 * either direction, and passes null through as null.
 */
using Dratavo.Domain.Modpacks.Journal;

namespace Dratavo.TechService.Modpacks.Journal
{
    public class InstallJournalMapper : IInstallJournalMapper
    {
        public InstallJournalJsonModel Map(InstallJournal journal)
        {
            // A null journal gives a null model, so a missing journal stays missing after mapping.
            if (journal is null)
            {
                return null;
            }

            return new InstallJournalJsonModel
            {
                TaskType = journal.TaskType,
                InstallSource = journal.InstallSource,
                GroupId = journal.GroupId,
            };
        }

        public InstallJournal Map(InstallJournalJsonModel journalModel)
        {
            if (journalModel is null)
            {
                return null;
            }

            return new InstallJournal
            {
                TaskType = journalModel.TaskType,
                InstallSource = journalModel.InstallSource,
                GroupId = journalModel.GroupId,
            };
        }
    }
}
