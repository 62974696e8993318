/*
 * Stores one install journal per install directory as indented JSON under a fixed file name, and
 * reads or deletes it again. Writing maps the domain journal to its JSON model before serializing,
 * and reading deserializes and then maps back through the same mapper. Every operation catches all
 * exceptions and only logs them, so callers never see a failure. A failed read and an absent file
 * both come back as null, and a failed write or delete shows up only in the log.
 */
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Logging;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Dratavo.TechService.Modpacks.Journal
{
    public class InstallJournalService : IInstallJournalService
    {
        private const string JournalFileName = "install-journal.json";

        private readonly ILogger _logger;
        private readonly IInstallJournalMapper _installJournalMapper;

        public InstallJournalService(
            ILogger logger,
            IInstallJournalMapper installJournalMapper)
        {
            _logger = logger;
            _installJournalMapper = installJournalMapper;
        }

        public void WriteJournal(string installPath, InstallJournal journal)
        {
            try
            {
                var journalPath = GetJournalPath(installPath);
                // The directory part of the journal path is the install path itself, and it is
                // created when absent so that the write does not fail on a missing folder.
                var directory = Path.GetDirectoryName(journalPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var journalModel = _installJournalMapper.Map(journal);
                var json = JsonConvert.SerializeObject(journalModel, Formatting.Indented);
                File.WriteAllText(journalPath, json);
                _logger.Info($"Install journal written to {journalPath}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to write install journal to {installPath}");
            }
        }

        public InstallJournal ReadJournal(string installPath)
        {
            try
            {
                var journalPath = GetJournalPath(installPath);
                // A missing journal file is not an error, and null tells the caller there is
                // nothing to resume from.
                if (!File.Exists(journalPath))
                {
                    return null;
                }

                var json = File.ReadAllText(journalPath);
                var journalModel = InstallJournalJsonModel.FromJson(json);
                return _installJournalMapper.Map(journalModel);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to read install journal from {installPath}");
                return null;
            }
        }

        public void DeleteJournal(string installPath)
        {
            try
            {
                var journalPath = GetJournalPath(installPath);
                // Deleting when no file exists does nothing and logs nothing.
                if (File.Exists(journalPath))
                {
                    File.Delete(journalPath);
                    _logger.Info($"Install journal deleted from {journalPath}");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to delete install journal from {installPath}");
            }
        }

        /// <summary>
        /// Joins the install path with the fixed file name, so /games/pack becomes
        /// /games/pack/install-journal.json.
        /// </summary>
        private string GetJournalPath(string installPath)
        {
            return Path.Combine(installPath, JournalFileName);
        }
    }
}
