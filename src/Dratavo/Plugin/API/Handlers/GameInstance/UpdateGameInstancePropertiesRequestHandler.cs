/*
 * Applies a partial set of property changes, parsed from the request's JSON options, to a stored
 * game instance, saves it and answers through the callback. A parse failure is reported back with
 * the exception message and leaves the instance untouched. Errors while applying are logged and
 * rethrown, so this handler sends no callback for them. Each field is applied only when the change
 * carries it. Several fields are followed by an update check: version type, a changed release
 * type, and install-separately.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Games.Instance;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.GameInstance;

internal class UpdateGameInstancePropertiesRequestHandler(
    IExclusiveRequestExecutor requestExecutor,
    ILogger logger,
    IGameInstanceRepository gameInstanceRepository,
    IProjectUpdateService projectUpdateService,
    IGameInstanceService gameInstanceService,
    IGameInstanceScanService gameInstanceScanService,
    IInitializationService initializationService
) : AsyncApiRequestHandlerBase<UpdateGameInstancePropertiesRequest>(requestExecutor, initializationService, true)
{
    protected override async Task HandleRequest(UpdateGameInstancePropertiesRequest request, CancellationToken cancellationToken)
    {
        GameInstancePropertiesChange change;
        try
        {
            // The instance ID is passed next to the options so the parsed change carries which
            // instance it targets.
            change = GameInstancePropertiesChange.FromJson(request.Options, request.GameInstanceID);
        }
        catch (Exception exception)
        {
            request.Callback?.Invoke(new CallbackResult(false, exception.Message));
            return;
        }

        // The method returns true whenever it completes, because any failure inside it is rethrown
        // rather than turned into false.
        var success = await UpdateGameInstancePropertiesAsync(change);

        // The parsed change is echoed back as the callback's data so the caller sees what was
        // applied.
        request.Callback(new CallbackResult<object>(success) { data = change });
    }

    private async Task<bool> UpdateGameInstancePropertiesAsync(GameInstancePropertiesChange change)
    {
        var success = false;

        try
        {
            // A GameInstanceGuid that is not valid Guid text makes the Guid constructor throw, and
            // the catch below logs and rethrows that exception just like a missing instance.
            if (!gameInstanceRepository.TryGet(new Guid(change.GameInstanceGuid), out var gameInstance))
            {
                throw new Exception($"Game instance '{change.GameInstanceGuid}' not found in database.");
            }

            // A null or empty name keeps the current one. Any other value also sets the
            // manual-change flag, as the version type does below.
            if (!string.IsNullOrEmpty(change.Name))
            {
                gameInstance.Name = change.Name;
                gameInstance.WasNameManuallyChanged = true;
            }

            if (change.GameVersionTypeId.HasValue)
            {
                gameInstance.GameVersionTypeId = change.GameVersionTypeId;
                gameInstance.WasGameVersionTypeIdManuallyChanged = true;

                await projectUpdateService.CheckForUpdatesAsync(gameInstance, false);
            }

            if (!string.IsNullOrEmpty(change.Path))
            {
                gameInstanceService.SetInstallPath(gameInstance, change.Path);
            }

            if (change.IsEnabled is not null)
            {
                gameInstance.SetIsEnabled(change.IsEnabled.Value);
            }

            // The helper skips the update check when the requested release type equals the current
            // preference.
            await ApplyReleaseTypeChangeIfNeededAsync((ProjectFileReleaseType?)change.PreferredReleaseType, gameInstance);

            if (change.ShouldAutoInstallUpdates is not null)
            {
                gameInstance.PreferenceAutoInstallUpdates = change.ShouldAutoInstallUpdates.Value;
            }

            if (change.ShouldDeleteLibraries is not null)
            {
                gameInstance.PreferenceDeleteOrphanedDependencies = change.ShouldDeleteLibraries.Value;
            }

            if (change.ShouldDeleteSavedVariables is not null)
            {
                gameInstance.PreferenceDeleteSavedVariables = change.ShouldDeleteSavedVariables.Value;
            }

            if (change.ShouldInstallSeparately is not null)
            {
                gameInstance.PreferenceAlternateFile = change.ShouldInstallSeparately.Value;
                // The update check runs whenever the flag is present, even if the value equals the
                // current preference.
                await projectUpdateService.CheckForUpdatesAsync(gameInstance, false);
            }

            // A request without a modding folder keeps the current one, so this block does not run.
            if (change.ModdingFolderPath is not null && change.ModdingFolderPath != gameInstance.PreferenceModdingFolderPath)
            {
                // Addons are removed before the folder changes, and sections are initialized only
                // after the new path is set.
                gameInstance.RemoveAllAddons();
                gameInstance.PreferenceModdingFolderPath = change.ModdingFolderPath;
                gameInstance.InitializeSections();

                // Kick off a full scan to refresh all game instance data
                gameInstanceScanService.RunFullScanAsync(gameInstance.Guid, null);
            }

            // Save local changes made.
            gameInstance.SaveToDisk();

            success = true;
        }
        catch (Exception exception)
        {
            logger.Error(exception, "UpdateGameInstanceProperties error");
            // A bare throw keeps the original stack trace, and the caller's callback is skipped.
            throw;
        }

        return success;
    }

    /// <summary>
    /// For example, with the preference already Beta and Beta requested, the method returns with no
    /// update check. A null value also returns at once.
    /// </summary>
    private async Task ApplyReleaseTypeChangeIfNeededAsync(ProjectFileReleaseType? newReleaseType, IGameInstance gameInstance)
    {
        if (!newReleaseType.HasValue || newReleaseType == gameInstance.PreferenceReleaseType)
        {
            return;
        }

        gameInstance.SetPreferenceReleaseType(newReleaseType.Value);
        await projectUpdateService.CheckForUpdatesAsync(gameInstance, false);
    }
}
