/*
 * One fingerprint lookup hit: a project id, its game, the matched file and the project's latest
 * files. Only GameId can change after construction, and the list is stored as passed.
 */
using Dratavo.Domain.Mods.Files;
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Fingerprint
{
    public class FingerprintMatch
    {
        private FingerprintMatch()
        {

        }

        public FingerprintMatch(int id, int gameId, ModFile file, List<ModFile> latestFiles)
        {
            Id = id;
            GameId = gameId;
            File = file;
            LatestFiles = latestFiles;
        }

        public int Id { get; private set; }

        public int GameId { get; set; }

        public ModFile File { get; private set; }

        public List<ModFile> LatestFiles { get; private set; }
    }
}
