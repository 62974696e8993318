/*
 * Groups the request types for Minecraft game instances: cancelling the current task, looking
 * instances up by GUID or modpack ID, listing and refreshing them, repairing one, and updating its
 * modloader version. Each class only stores its arguments in get-only properties and passes the
 * callback to ApiRequestBase. Requests about a specific instance identify it by a string ID, while
 * the modpack lookup takes an int.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
    internal class MinecraftCancelCurrentTaskRequest : ApiRequestBase
    {
        internal MinecraftCancelCurrentTaskRequest(string gameInstanceID, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }

        public string GameInstanceID { get; }
    }

    /// <summary>
    /// Inside this class the simple name Guid refers to the string property, so the System.Guid
    /// type would need its full name here.
    /// </summary>
    internal class MinecraftGetInstanceByGuidRequest : ApiRequestBase
    {
        internal MinecraftGetInstanceByGuidRequest(string guid, Action<object> callback) : base(callback)
        {
            Guid = guid;
        }

        public string Guid { get; }
    }

    /// <summary>
    /// ModpackID is an int here, whereas RemoveInstanceFromStoreRequest and
    /// TrimInstanceBackupsRequest take the modpack ID as a string.
    /// </summary>
    internal class MinecraftGetInstancesByModpackIDRequest : ApiRequestBase
    {
        internal MinecraftGetInstancesByModpackIDRequest(int modpackID, Action<object> callback) : base(callback)
        {
            ModpackID = modpackID;
        }

        public int ModpackID { get; }
    }

    internal class MinecraftGetInstancesRequest : ApiRequestBase
    {
        internal MinecraftGetInstancesRequest(Action<object> callback) : base(callback)
        {
        }
    }

    internal class MinecraftRefreshInstancesRequest : ApiRequestBase
    {
        internal MinecraftRefreshInstancesRequest(Action<object> callback) : base(callback)
        {
        }
    }

    internal class MinecraftTaskRepairInstanceRequest : ApiRequestBase
    {
        internal MinecraftTaskRepairInstanceRequest(string gameInstanceID, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }

        public string GameInstanceID { get; }
    }

    internal class MinecraftUpdateInstanceModloaderVersionRequest : ApiRequestBase
    {
        internal MinecraftUpdateInstanceModloaderVersionRequest(string gameInstanceID, string version, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
            Version = version;
        }

        public string GameInstanceID { get; }

        public string Version { get; }
    }
}
