/*
 * Request body pairing a game id with folder fingerprints. The constructor keeps the caller's
 * sequence itself, so a lazy one is enumerated each time it is read.
 */
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
  public class GetFuzzyMatchesRequest
  {
    public int gameId;
    public IEnumerable<FolderFingerprint> fingerprints;

    public GetFuzzyMatchesRequest(int gameId, IEnumerable<FolderFingerprint> fingerprints)
    {
      this.gameId = gameId;
      this.fingerprints = fingerprints;
    }
  }
}
