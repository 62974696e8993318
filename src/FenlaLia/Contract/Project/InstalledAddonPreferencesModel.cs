/*
 * Holds per-addon preferences; AutoInstallUpdates is nullable, so it can be left unset while the
 * other values always carry one.
 */
using FenlaLia.Contract.Mods.Files;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
    public class InstalledAddonPreferencesModel
    {
        public ProjectFileReleaseType ReleaseType { get; set; }

        public bool? AutoInstallUpdates { get; set; }

        public bool IsIgnored { get; set; }

        public bool AlternateFile { get; set; }

        public string GroupId { get; set; }
    }
}
