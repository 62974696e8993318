/*
 * Palworld's install hooks are the UE4SS base hooks, configured with the shared Palworld UE4SS
 * options.
 */
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;

namespace Dratavo.Games.Palworld
{
    internal sealed class ProjectInstallOperationHooks : Ue4ssInstallOperationHooks
    {
        public ProjectInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService) : base(logger, uE4SSManagementService, Constants.kUe4ssOptions)
        {
        }
    }
}
