/*
 * Mod metadata with no thumbnail and no tags and with an empty author and description, plus a file
 * name kept alongside.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files
{
   public class LocalModMetadata : ModMetadata
   {
      public LocalModMetadata(string name, string fileName, IEnumerable<string> modulePaths, bool isEnabled) : base(name, null, modulePaths, null, "", "", isEnabled)
      {
         FileName = fileName;
      }

      public string FileName { get; }
   }
}
