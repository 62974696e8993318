/*
 * Maps modpack domain instances to contract models for the client, either one at a time or as a
 * collection, copying fields positionally and converting the authors into author models.
 */
using FenlaLia.Contract.Modpacks;
using FenlaLia.Contract.Mods;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Plugin.Mappers.Extensions
{
	public static class ModpackInstanceExtensions
	{
		public static ModpackInstanceModel ToModpackInstanceModel(this ModpackInstance instance)
		{
			// A null instance maps to null, which the collection mapper then filters out.
			if (instance == null)
				return null;

			// Arguments are positional and must follow the model constructor's order;
			// Convert.ToInt32 narrows GameId and throws OverflowException when the value is
			// outside the Int32 range.
			return new ModpackInstanceModel(
				instance.Id,
				instance.Name,
				ToModAuthorsModels(instance.Authors),
				instance.InstallPath,
				Convert.ToInt32(instance.GameId),
				instance.InstalledAddonCount,
				instance.ProfileImagePath,
				instance.AllowContentManagement,
				instance.HasUpdate,
				instance.ProjectId,
				instance.FileId,
				null,
				instance.IsUserCreated,
				instance.GameVersion,
				instance.CreationDate,
				instance.LastPlayed,
				instance.PlayedCount,
				instance.GameVersionTypeId
			);
		}

		public static ModpackInstanceModel[] ToModpackInstanceModels(this IEnumerable<ModpackInstance> instances)
		{
			if (instances == null) return null;

			// For example, three instances where one is null yield a two-element array, and
			// ToArray materializes the result immediately.
			return instances.Select(ToModpackInstanceModel)
							  .Where(o => o != null)
							  .ToArray();
		}

		private static IEnumerable<ModAuthorModel> ToModAuthorsModels(IEnumerable<ProjectAuthor> modAuthors)
		{
			List<ModAuthorModel> models = new List<ModAuthorModel>();
			foreach (var author in modAuthors)
			{
				var model = new ModAuthorModel(author.Id, author.Name);
				models.Add(model);
			}

			return models.ToArray();
		}
	}
}
