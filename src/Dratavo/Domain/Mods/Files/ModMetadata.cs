/*
 * Base for metadata read from a mod's contents: name, thumbnail path, module paths and optional
 * tags, author and description. Every value is set once in the constructor. Tags default to null
 * and author and description to empty strings, so consumers such as ExtractModTags must check Tags
 * for null.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Files
{
    public abstract class ModMetadata
    {
        public ModMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, IEnumerable<ModTags> tags = null, string author = "", string description = "")
        {
            Name = name;
            ThumbnailPath = thumbnailPath;
            ModulePaths = modulePaths;
            Tags = tags;
            Author = author;
            Description = description;
        }

        public string Name { get; private set; }

        public string ThumbnailPath { get; private set; }

        public IEnumerable<ModTags> Tags { get; private set; }

        public string Author { get; private set; }

        public string Description { get; private set; }

        public IEnumerable<string> ModulePaths { get; private set; }
    }
}
