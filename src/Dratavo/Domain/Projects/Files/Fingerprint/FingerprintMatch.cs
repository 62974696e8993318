/*
 * Records one fingerprint lookup hit: an id, the game id, the matched file and a list of latest
 * files. All are set through the public constructor, and only GameId stays writable afterwards.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Projects.Files.Fingerprint
{
    public class FingerprintMatch
    {
        #region Constructors

        private FingerprintMatch()
        { }

        public FingerprintMatch(int id, int gameId, ProjectFile file, List<ProjectFile> latestFiles)
        {
            Id = id;
            GameId = gameId;
            File = file;
            LatestFiles = latestFiles;
        }

        #endregion

        #region Properties

        public int Id { get; private set; }
        public int GameId { get; set; }
        public ProjectFile File { get; private set; }
        public List<ProjectFile> LatestFiles { get; private set; }

        #endregion
    }
}
