/*
 * Extension methods that choose which file of an add-on to use and resolve the files recorded for
 * one game version. GetLatestFile takes its candidates from the add-on's LatestFiles or, when a
 * game version is given, from LatestFilesByGameVersion. It keeps the newest acceptable file, can
 * fall back to a default, and can swap in an alternate file. Both methods change the add-on passed
 * in: GetLatestFile may replace LatestFiles, and LatestFilesByGameVersion may create Files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.AddOns;
using Dratavo.Extensions;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;
using Dratavo.Logging;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Extensions
{
    public static class AddOnExtension
    {
        /// <summary>
        /// Same selection with no game version, so the candidates always come from the add-on's
        /// LatestFiles.
        /// </summary>
        public static AddOnFile GetLatestFile(this AddOn addon, FileType releasePreference, Boolean alternatePreference, Boolean acceptAny)
        {
            return addon.GetLatestFile(releasePreference, null, alternatePreference, acceptAny);
        }

        public static AddOnFile GetLatestFile(this AddOn addon, FileType releasePreference, String gameVersion, Boolean alternatePreference, Boolean acceptAny)
        {
            AddOnFile latestFile = null;

            // An add-on whose game is not in the game database yields null before any file is
            // examined.
            var game = GameDatabase.Instance.GetByKey(addon.GameId);
            if (game == null)
            {
                return null;
            }

            List<AddOnFile> latestFiles = null;
            // An empty version string is turned into null, so it uses LatestFiles rather than a
            // version lookup that would return null.
            if (String.IsNullOrEmpty(gameVersion))
            {
                gameVersion = null;
            }

            latestFiles = gameVersion == null ? addon.LatestFiles : addon.LatestFilesByGameVersion(gameVersion);
            
            if (latestFiles == null)
            {
                return null;
            }
 
            // Keeps the available, acceptable file with the latest FileDate. On equal dates the
            // earlier file in the list stays, because the test is strictly greater.
            foreach (var file in latestFiles)
            {
                if(addon.PackageType == PackageTypes.Folder) // mods are never alternate, may change later
                {
                    if (file == null || !file.IsAvailable || file.IsAlternate || !file.IsAcceptable(releasePreference))
                        continue;
                }
                else
                {
                    if (file == null || !file.IsAvailable || !file.IsAcceptable(releasePreference))
                        continue;
                }

                if (latestFile == null || file.FileDate > latestFile.FileDate )
                {
                    latestFile = file;
                }
            }

            // If we didn't find an acceptable file, but should accept anything, grab it.
            if (acceptAny && latestFile == null)
            {
                latestFile = addon.DefaultFile;
                // With a game version, the default file is kept only if that version's list holds
                // it. For example, candidates with SortIndex 1 (newest), 2 (older) and 2 (newer)
                // give the newer SortIndex 2 file.
                if (gameVersion != null && !latestFiles.Contains(latestFile))
                {
                    // Falls back to the highest release SortIndex, newest date first among equal
                    // ranks.
                    latestFile = latestFiles.OrderByDescending(f => f.ReleaseType.SortIndex()).ThenByDescending(f => f.FileDate).FirstOrDefault();
                }
            }

            if (latestFile != null)
            {
                // An AlternateFileId of 0 skips the swap. The alternate is searched for only in
                // LatestFiles, and if it is not found the chosen file stays.
                if (alternatePreference && latestFile.AlternateFileId != 0)
                {
                    AddOnFile alternateFile = addon.LatestFiles == null ? null : addon.LatestFiles.FirstOrDefault(p => p.Id == latestFile.AlternateFileId);
                    if (alternateFile != null)
                        latestFile = alternateFile;
                }

                // The result is appended to a new copy of LatestFiles that replaces the old list,
                // so later Id lookups here and in LatestFilesByGameVersion find it.
                if (addon.LatestFiles == null || !addon.LatestFiles.Contains(latestFile))
                {
                    var list = addon.LatestFiles == null ? new List<AddOnFile>() : addon.LatestFiles.ToList();
                    list.Add(latestFile);
                    addon.LatestFiles = list;
                }

                return latestFile;
            }

            // We're not necessarily a horrible error case, just a case we couldn't find a compatible file
            return null;
        }

        /// <summary>
        /// Returns the entries recorded for exactly this game version, highest ProjectFileID first.
        /// It returns null when the arguments or GameVersionLatestFiles are missing, when nothing
        /// matches, or when an exception is thrown and logged.
        /// </summary>
        public static List<AddOnFile> LatestFilesByGameVersion(this AddOn addon, String gameVersion)
        {
            try
            {
                if (String.IsNullOrEmpty(gameVersion) || addon == null || addon.GameVersionLatestFiles == null)
                {
                    return null;
                }
                var gameVersions = addon.GameVersionLatestFiles.Where(gv => gv.GameVesion == gameVersion).OrderByDescending(gv => gv.ProjectFileID).ToArray();
                if (gameVersions.IsEmpty())
                {
                    return null;
                }
                
                List<AddOnFile> output = new List<AddOnFile>();

                // Files is created if missing, so the dictionary lookups below need no null check.
                if (addon.Files == null)
                {
                    addon.Files = new Dictionary<int, AddOnFile>();
                }

                foreach (var latest in gameVersions)
                {
                    // Each id is resolved from LatestFiles first, then from the Files dictionary,
                    // and only otherwise fetched from the game's add-on database, blocking on the
                    // task's Result.
                    var file = addon.LatestFiles == null ? null : addon.LatestFiles.FirstOrDefault(p => p.Id == latest.ProjectFileID);
                    if (file != null)
                    {
                        output.Add(file);
                    }
                    else
                    {
                        if (!addon.Files.ContainsKey(latest.ProjectFileID))
                        {
                            file = TaskEx.TryRun(() => AddonDatabaseManager.Instance.GetByGameID(addon.GameId).GetAddOnFileById(addon.Id, latest.ProjectFileID)).Result;
                        }
                        else
                        {
                            file = addon.Files[latest.ProjectFileID];
                        }
                        output.Add(file);
                    }
                }

                return output.IsEmpty() ? null : output;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting latest files by game version");
            }
            return null;
        }
    }
}
