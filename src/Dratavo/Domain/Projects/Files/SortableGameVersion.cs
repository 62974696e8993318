/*
 * Holds a game version string, a display name and a numeric type id, all fixed by the constructor.
 * The parameterless constructor leaves both strings null and the id at 0.
 */
namespace Dratavo.Domain.Projects.Files
{
   public class SortableGameVersion
   {
      #region Constructors

      private SortableGameVersion()
      { }

      public SortableGameVersion(string gameVersion, string gameVersionName, int gameVersionTypeId)
      {
         GameVersion = gameVersion;
         GameVersionName = gameVersionName;
         GameVersionTypeId = gameVersionTypeId;
      }

      #endregion

      #region Properties

      public string GameVersion { get; private set; }
      public string GameVersionName { get; private set; }
      public int GameVersionTypeId { get; private set; }

      #endregion
   }
}
