/*
 * Declares a parameterless delegate type that returns bool, and a three-value enum of startup task
 * run modes.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Core
{
    public delegate bool StartupTaskProcessDelegate();

    public enum StartupTaskRunMode
    {
        Normal,
        OnlyOnce,
        SkipAfterSuccess
    }
}
