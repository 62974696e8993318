/*
 * Finds the game instance whose Guid is built from the collection's Id, requires it to be a
 * Minecraft instance, and applies only the change fields that hold values.
 */
using Dratavo.Games.Minecraft;
using Dratavo.Domain.Collection;
using FenlaLia.Contract.Games.Instance;
using Dratavo.Radium.Games.Instance;
using System;

namespace Dratavo.AppService.Instance
{
	internal class InstanceAppService : IInstanceAppService
	{
		private readonly IGameInstanceRepository _gameInstanceRepository;

		public InstanceAppService(IGameInstanceRepository gameInstanceRepository)
		{
			_gameInstanceRepository = gameInstanceRepository;
		}

		public void ChangeInstanceProperties(IProjectCollection projectCollection, InstancePropertiesChange props)
		{
			// A missing instance is not an error; the call returns with nothing changed.
			if (!_gameInstanceRepository.TryGet(new Guid(projectCollection.Id), out var instance))
			{
				return;
			}
			if (!(instance is MinecraftGameInstance minecraftGameInstance))
			{
				throw new Exception("Game instance is not a Minecraft instance.");
			}
			// A null field means no change, so either property can be updated alone.
			if (props.PlayedCount.HasValue)
			{
				minecraftGameInstance.ChangePlayedCount(props.PlayedCount.Value);
			}
			if (props.LastPlayed.HasValue)
			{
				minecraftGameInstance.ChangeLastPlayed(props.LastPlayed.Value);
			}
		}
	}
}
