/*
 * Groups tag strings under one category; it has no equality of its own, so equal-looking instances
 * stay distinct in sets.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Files
{
    public class ModTags
    {
        public ModTags(string category, IEnumerable<string> tags)
        {
            Category = category;
            Tags = tags;
        }

        public string Category { get; private set; }

        public IEnumerable<string> Tags { get; private set; }

    }
}
