/*
 * Lists installed project ids plus per-file entries; InstalledPackFiles starts as an empty array,
 * while InstalledProjectIds stays null until assigned.
 */
namespace Dratavo.Domain.Modpacks
{
    using System;

    public class McUpdateInstalledPackProjects
    {
        public int[] InstalledProjectIds { get; set; }

        public PackFile[] InstalledPackFiles { get; set; } = Array.Empty<PackFile>();

        /// <summary>
        /// Each entry pairs a project id and file id with an enabled flag.
        /// </summary>
        public class PackFile
        {
            public int ProjectId { get; set; }
            public int FileId { get; set; }
            public bool IsEnabled { get; set; }
        }
    }
}
