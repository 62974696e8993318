// Stand-in for the CAS part resource reader of the Sims 4 package library (not here). Reading a
// CAS part needs the game's versioned part layout and its tag catalogue (tag numbers to names),
// which this stand-in does not hold: constructing one throws NotSupportedException, so the
// analyzer takes its "no tags" path. Only the members ModFileAnalyzer (Dratavo.Games.Sims4) uses.
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Games.Sims4.Files.Package.Resources.CatalogTags;

namespace Dratavo.Games.Sims4.Files.Package.Resources.CASPResource
{
    public class CASPResource
    {
        public CASPResource(int apiVersion, Stream s)
        {
            throw new NotSupportedException("CAS part resources are not read by this stand-in");
        }

        public List<Flag> CASFlagList { get; } = new List<Flag>();

        public uint BodyType { get; }
    }

    /// <summary>A CAS part flag: its category tag and value tag.</summary>
    public class Flag
    {
        public KeyValuePair<Tag, Tag> CompoundTag { get; set; }
    }
}

namespace Dratavo.Games.Sims4.Files.Package.Resources.CatalogTags
{
    /// <summary>A catalogue tag by name, "Category_Value".</summary>
    public class Tag
    {
        public string Value { get; set; }
    }
}
