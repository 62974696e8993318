using System.Collections.Generic;
using Dratavo.Games.Minecraft.DesktopService.Models;

namespace Dratavo.Games.Minecraft.InstallTasks
{
	/// <summary>
	/// Works out which installed mods a modpack update should remove or toggle, so that only copies
	/// still matching the pack are touched and user changes are kept.
	/// </summary>
	public static class ModpackUpdateModDiff
	{
		/// <summary>
		/// Returns the project ids to remove: mods the new pack dropped while the installed file is
		/// still the old pack's, plus every mod still on the old pack's file whose file differs from
		/// the new pack's file.
		/// </summary>
		public static IReadOnlyList<int> GetProjectIdsToRemove(
			IReadOnlyDictionary<int, PackModState> installedPackModByProjectId,
			IReadOnlyDictionary<int, PackModState> newPackModByProjectId,
			IEnumerable<InstalledModState> installedMods)
		{
			var removedProjectIds = new List<int>();

			if (installedMods == null)
			{
				return removedProjectIds;
			}

			foreach (var installedMod in installedMods)
			{
				if (!newPackModByProjectId.TryGetValue(installedMod.ProjectId, out var newPackMod))
				{
					// A mod missing from the new pack is removed only if it is still the old
					// pack's file; a mod the user added or swapped is left alone.
					if (IsStillThePacksCopy(installedPackModByProjectId, installedMod, out _))
					{
						removedProjectIds.Add(installedMod.ProjectId);
					}

					continue;
				}

				// A file mismatch with the new pack means removal, so the new file can replace
				// it, unless the user picked that file.
				if (installedMod.InstalledFileId != newPackMod.FileId
					&& IsStillThePacksCopy(installedPackModByProjectId, installedMod, out _))
				{
					removedProjectIds.Add(installedMod.ProjectId);
				}
			}

			return removedProjectIds;
		}

		/// <summary>
		/// Returns enable or disable changes only for mods the user has not touched and whose file
		/// stays the same in both pack versions.
		/// </summary>
		public static IReadOnlyList<ModStateChange> GetStateChanges(
			IReadOnlyDictionary<int, PackModState> installedPackModByProjectId,
			IReadOnlyDictionary<int, PackModState> newPackModByProjectId,
			IEnumerable<InstalledModState> installedMods)
		{
			var stateChanges = new List<ModStateChange>();

			if (installedMods == null)
			{
				return stateChanges;
			}

			foreach (var installedMod in installedMods)
			{
				if (!IsStillThePacksCopy(installedPackModByProjectId, installedMod, out var oldPackMod))
				{
					continue;
				}

				if (!newPackModByProjectId.TryGetValue(installedMod.ProjectId, out var newPackMod))
				{
					continue;
				}

				if (newPackMod.FileId != oldPackMod.FileId)
				{
					continue;
				}

				// The user changed this mod's enabled state from what the pack set, so the user's
				// choice wins over the new pack's.
				if (installedMod.IsEnabled != oldPackMod.IsEnabled)
				{
					continue;
				}

				if (newPackMod.IsEnabled != oldPackMod.IsEnabled)
				{
					stateChanges.Add(new ModStateChange(installedMod.ProjectId, newPackMod.IsEnabled));
				}
			}

			return stateChanges;
		}

		/// <summary>
		/// True only if the old pack listed this project and the installed file is the very file it
		/// shipped; false when the old pack lacks the project.
		/// </summary>
		private static bool IsStillThePacksCopy(
			IReadOnlyDictionary<int, PackModState> installedPackModByProjectId,
			InstalledModState installedMod,
			out PackModState oldPackMod)
		{
			if (installedPackModByProjectId.TryGetValue(installedMod.ProjectId, out oldPackMod))
			{
				return installedMod.InstalledFileId == oldPackMod.FileId;
			}

			return false;
		}
	}
}
