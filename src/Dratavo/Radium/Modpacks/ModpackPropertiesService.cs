/*
 * Applies a partial set of profile edits to one stored modpack instance, saves the repository to
 * disk and announces the change on the event bus. Each argument is optional: a null or empty
 * string, or a nullable left null, keeps that property as it is.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Modpacks;
using Dratavo.Logging;
using System;

namespace Dratavo.Radium.Modpacks
{
  public class ModpackPropertiesService : IModpackPropertiesService
  {
    #region Private Members

    private readonly ILogger _logger;
    private readonly IModpackInstanceRepository _modpackInstanceRepository;
    private readonly IEventBusService _eventBusService;

    #endregion

    public ModpackPropertiesService(ILogger logger, IModpackInstanceRepository modpackInstanceRepository, IEventBusService eventBusService)
    {
      this._logger = logger;
      this._modpackInstanceRepository = modpackInstanceRepository;
      this._eventBusService = eventBusService;
    }

    public void ChangeProfileOptions(string modpackId, String imagePath, String modpackName, String groupId, Int32? playedCount, DateTime? lastPlayed, Boolean? allowContentManagement)
    {
      try
      { 
          var modpackInstance = this._modpackInstanceRepository.GetModpack(modpackId);

          // Each setter runs only when the new value differs from the current one. The save and
          // the changed event below still happen even when nothing was changed.
          if (!String.IsNullOrEmpty(modpackName) && modpackName != modpackInstance.Name)
          {
            modpackInstance.SetModpackName(modpackName);
          }

          if (!String.IsNullOrEmpty(imagePath) && imagePath != modpackInstance.ProfileImagePath)
          {
            modpackInstance.SetModpackImage(imagePath);
          }

          if (allowContentManagement.HasValue && modpackInstance.AllowContentManagement != allowContentManagement.Value)
          {
            modpackInstance.SetAllowContentManagement(allowContentManagement.Value);
          }

          if (playedCount.HasValue && modpackInstance.PlayedCount != playedCount.Value)
          {
            modpackInstance.SetPlayedCount(playedCount.Value);
          }

          if (lastPlayed.HasValue && modpackInstance.LastPlayed != lastPlayed.Value)
          {
            modpackInstance.SetLastPlayed(lastPlayed.Value);
          }

          // Group id has no unchanged check. The literal root clears the id, so groupId root gives
          // SetGroupId(null), while groupId g1 gives SetGroupId(g1).
          if (!String.IsNullOrEmpty(groupId))
          {
            if (groupId == "root")
            {
              modpackInstance.SetGroupId(null);
            }
            else
            {
              modpackInstance.SetGroupId(groupId);
            }
          }

          this._modpackInstanceRepository.SaveToDisk();
          this._eventBusService.Publish(new ModpackChangedEvent(modpackId));
      }
      catch
      {
        // An exception from the lookup, the setters or the save is logged and rethrown unchanged,
        // so callers still see the original exception.
        this._logger.Error($"Couldn't change image '{imagePath}' for modpack {modpackId}");
        throw;
      }
    }
  }
}
