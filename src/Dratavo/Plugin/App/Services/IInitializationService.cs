/*
 * Contract for app-wide startup: it exposes whether setup has finished and offers steps to run
 * setup from settings, verify it, and migrate Twitch data.
 */
using Dratavo.Domain.Settings;
using System;
using System.Threading.Tasks;

namespace Dratavo.Plugin.App.Services;

internal interface IInitializationService : IDisposable
{
    bool IsInitialized { get; }

    Task Initialize(InitializationSettings settings);

    Task VerifyInitialization();

    Task MigrateTwitchAsync(bool overrideExisting);
}
