using System;
using Dratavo.Domain.Modpacks;

namespace Dratavo.Domain.Events.Modpacks
{
    public class ModpackInstanceInstallCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Omitting code yields GeneralFailure, so a caller reporting success must pass it explicitly;
        /// failureMessage may stay null.
        /// </summary>
        public ModpackInstanceInstallCompletedEventArgs(ModpackInstance instance, ModpackInstallCode code = ModpackInstallCode.GeneralFailure, string failureMessage = null)
        {
            ModpackInstallCode = code;
            InstallFailureMessage = failureMessage;
            ModpackInstance = instance;
        }

        /// <summary>
        /// Private setter fixes the instance at construction; code and message stay settable by
        /// handlers.
        /// </summary>
        public ModpackInstance ModpackInstance { get; private set; }
        public ModpackInstallCode ModpackInstallCode { get; set; }
        public string InstallFailureMessage { get; set; }
    }
}
