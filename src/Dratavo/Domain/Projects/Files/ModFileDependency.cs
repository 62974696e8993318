/*
 * Links an addon id to a relation type. Both are fixed at construction, and the parameterless
 * constructor leaves them at their defaults.
 */
using System;

namespace Dratavo.Domain.Projects.Files
{
   public class ModFileDependency
   { 
      #region Constructors

      private ModFileDependency()
      { }

      public ModFileDependency(int modID, ProjectFileRelationType type)
      {
         AddonId = modID;
         Type = type;
      }      

      #endregion

      #region Properties
      public int AddonId { get; private set; }
      public ProjectFileRelationType Type { get; private set; }

      #endregion
   }
}
