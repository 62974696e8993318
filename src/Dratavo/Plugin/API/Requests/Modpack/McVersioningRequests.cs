/*
 * Defines ten request types for modpack versioning and instance management: refreshing installed
 * file availability, removing an instance from the store, resolving instance paths, modloader API
 * mods and modloader versions, running a modpack installer for import, setting an instance's
 * install-active state, trimming backups, and updating an installed project's locked state or
 * properties. Most carry a single untyped Args or DataObj object; only
 * RemoveInstanceFromStoreRequest and TrimInstanceBackupsRequest take typed parameters. Each passes
 * its callback to ApiRequestBase.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class RefreshInstalledFileAvailabilityRequest : ApiRequestBase
    {
        internal RefreshInstalledFileAvailabilityRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class RemoveInstanceFromStoreRequest : ApiRequestBase
    {
        /// <summary>
        /// ModpackId is a string here, while MinecraftGetInstancesByModpackIDRequest takes an int,
        /// so callers moving between them must convert.
        /// </summary>
        internal RemoveInstanceFromStoreRequest(string modpackId, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
        }

        public string ModpackId { get; }
    }

    internal class ResolveMcInstancePathsRequest : ApiRequestBase
    {
        internal ResolveMcInstancePathsRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class ResolveModloaderApiModRequest : ApiRequestBase
    {
        internal ResolveModloaderApiModRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class ResolveModLoaderVersionRequest : ApiRequestBase
    {
        internal ResolveModLoaderVersionRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class RunModpackInstallerForImportRequest : ApiRequestBase
    {
        internal RunModpackInstallerForImportRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class SetInstanceInstallActiveRequest : ApiRequestBase
    {
        internal SetInstanceInstallActiveRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class TrimInstanceBackupsRequest : ApiRequestBase
    {
        /// <summary>
        /// InstancesToKeep is stored without a range check, so zero or negative values reach the
        /// handler unchanged.
        /// </summary>
        internal TrimInstanceBackupsRequest(string modpackId, int instancesToKeep, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
            InstancesToKeep = instancesToKeep;
        }

        public string ModpackId { get; }

        public int InstancesToKeep { get; }
    }

    /// <summary>
    /// Both installed-project update requests share the DataObj shape rather than Args, and only
    /// their type tells the handlers apart.
    /// </summary>
    internal class UpdateInstalledProjectLockedStateRequest : ApiRequestBase
    {
        internal UpdateInstalledProjectLockedStateRequest(object dataObj, Action<object> callback) : base(callback)
        {
            DataObj = dataObj;
        }

        public object DataObj { get; }
    }

    internal class UpdateInstalledProjectPropertiesRequest : ApiRequestBase
    {
        internal UpdateInstalledProjectPropertiesRequest(object dataObj, Action<object> callback) : base(callback)
        {
            DataObj = dataObj;
        }

        public object DataObj { get; }
    }
}
