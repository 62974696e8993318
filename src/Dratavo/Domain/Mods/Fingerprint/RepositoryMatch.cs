/*
 * A project id and its latest files, readable by anyone but settable only from within the class.
 */
using Dratavo.Domain.Mods.Files;
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Fingerprint
{
    public class RepositoryMatch
    {
        public int Id { get; private set; }

        public List<ModFile> LatestFiles { get; private set; }
    }
}
