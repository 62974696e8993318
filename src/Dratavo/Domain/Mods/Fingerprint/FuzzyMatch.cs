/*
 * A looser match than FingerprintMatch: a project id, the matched file and the latest files, with
 * no game id. Every property is publicly settable.
 */
using Dratavo.Domain.Mods.Files;
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Fingerprint
{
    public class FuzzyMatch
    {
        private FuzzyMatch()
        {

        }

        public FuzzyMatch(int id, ModFile file, List<ModFile> latestFiles)
        {
            Id = id;
            File = file;
            LatestFiles = latestFiles;
        }

        public int Id { get; set; }

        public ModFile File { get; set; }

        public List<ModFile> LatestFiles { get; set; }
    }
}
