/*
 * Abstract base that holds display metadata for a mod: name, thumbnail path, module paths, tag
 * groups, author, description and an enabled flag. All of these are set once through the
 * constructor and are read-only afterwards.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files
{
	public abstract class ModMetadata
   {
      #region Constructors

      /// <summary>
      /// Optional arguments default to null tags, an empty author, an empty description and
      /// enabled. Subclasses pass their own values through this constructor.
      /// </summary>
      public ModMetadata(string name, string thumbnailPath, IEnumerable<string> modulePaths, IEnumerable<ModTags> tags = null, string author = "", string description = "", bool isEnabled = true)
      {
         Name = name;
         ThumbnailPath = thumbnailPath;
         ModulePaths = modulePaths;
         Tags = tags;
         Author = author;
         Description = description;
         IsEnabled = isEnabled;
      }

      #endregion

      #region Properties

      public string Name { get; private set; }
         public string ThumbnailPath { get; private set; }
      public IEnumerable<ModTags> Tags { get; private set; }
      public string Author { get; private set; }
      public string Description { get; private set; }
      public IEnumerable<string> ModulePaths { get; private set; }
      public bool IsEnabled { get; private set; }

      #endregion

   }
}
