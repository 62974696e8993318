/*
 * Declares three asynchronous setup contracts: one for game instances driven by priority settings,
 * a disposable one for the database, and one for modpack instances.
 */
using Dratavo.Domain.Settings.Global;
using System;
using System.Threading.Tasks;

namespace Dratavo.Plugin.App.Services;

public interface IGameInstanceInitializationService
{
    Task InitializeAsync(PrioritySettings prioritySettings);
}

public interface IDatabaseInitializationService : IDisposable
{
    Task InitializeAsync();
}

public interface IModpackInstanceInitializationService
{
    Task Initialize();
}
