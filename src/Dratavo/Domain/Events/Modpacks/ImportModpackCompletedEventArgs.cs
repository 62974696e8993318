/*
 * Standard EventArgs payload for a modpack import, pairing the resulting ModpackInstance with an
 * outcome code and an optional failure message.
 */
using Dratavo.Domain.Modpacks;
using System;

namespace Dratavo.Domain.Events.Modpacks
{
    public class ImportModpackCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Omitting the code records GeneralFailure, so a caller reporting success must pass
        /// ModpackImportCode.Success explicitly.
        /// </summary>
        public ImportModpackCompletedEventArgs(ModpackInstance instance,
            ModpackImportCode code = Dratavo.Domain.Events.Modpacks.ModpackImportCode.GeneralFailure, string failureMessage = null)
        {
            ModpackImportCode = code;
            ImportFailureMessage = failureMessage;
            ModpackInstance = instance;
        }

        public ModpackInstance ModpackInstance { get; private set; }
        /// <summary>
        /// Nullable, yet the constructor always sets a value; it becomes null only through the
        /// setter.
        /// </summary>
        public ModpackImportCode? ModpackImportCode { get; set; }
        public string ImportFailureMessage { get; set; }
    }
}
