/*
 * Subnautica 2 install hooks that keep the generic UE4SS hook behaviour and only supply the game's
 * shared UE4SS options.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Dratavo.Games.Subnautica2.Install;

using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;

internal sealed class ProjectInstallOperationHooks : Ue4ssInstallOperationHooks
{
    public ProjectInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService)
        : base(logger, uE4SSManagementService, Constants.kUe4ssOptions)
    {
    }
}
