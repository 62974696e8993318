using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    /// <summary>
    /// Base class for requests related to the Minecraft modpack seam.
    /// </summary>
    internal abstract class ModpackSeamRequest : ApiRequestBase
    {
        /// <summary>
        /// Protected, so only the seam request types below can construct it; each of them shares
        /// this single untyped Args slot.
        /// </summary>
        protected ModpackSeamRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    /// <summary>
    /// Request for modpack install preparation.
    /// </summary>
    internal class ModpackInstallPrepareRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Adds no fields of its own; the concrete type alone tells the mediator which handler
        /// runs.
        /// </summary>
        internal ModpackInstallPrepareRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to create a custom instance.
    /// </summary>
    internal class CreateCustomInstanceRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Like its siblings, this type exists so routing can pick a handler; all input travels in
        /// Args.
        /// </summary>
        internal CreateCustomInstanceRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request for modpack update preparation.
    /// </summary>
    internal class ModpackUpdatePrepareRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Separate from ModpackInstallPrepareRequest only by type, so the two are dispatched to
        /// different handlers.
        /// </summary>
        internal ModpackUpdatePrepareRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to get a modpack file.
    /// </summary>
    internal class GetModpackFileRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Its only payload is Args, so any file selector must be packed into that object.
        /// </summary>
        internal GetModpackFileRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to back up the modpack instance.
    /// </summary>
    internal class BackupModpackInstanceRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Adds nothing beyond the seam base; the backup details live in Args.
        /// </summary>
        internal BackupModpackInstanceRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to set the installed file for a modpack.
    /// </summary>
    internal class SetModpackInstalledFileRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Which file to record as installed is carried inside Args, not as a typed field.
        /// </summary>
        internal SetModpackInstalledFileRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to restore the modpack instance.
    /// </summary>
    internal class RestoreModpackInstanceRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Args must identify the backup to restore; this type does no checking.
        /// </summary>
        internal RestoreModpackInstanceRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    /// <summary>
    /// Request to delete a modpack backup.
    /// </summary>
    internal class DeleteModpackBackupRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Type-only marker for dispatch; deletion targets come through Args.
        /// </summary>
        internal DeleteModpackBackupRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }
}
