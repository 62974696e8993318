/*
 * Defines four requests for custom Minecraft skins: delete, list, rename and save. Each stores its
 * constructor arguments in get-only properties and hands the callback to ApiRequestBase. Delete
 * and rename take a Uuid and an Id, while listing takes only the Uuid.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.CustomSkin
{
    internal class MinecraftDeleteCustomSkinRequest : ApiRequestBase
    {
        internal MinecraftDeleteCustomSkinRequest(string uuid, string id, Action<object> callback) : base(callback)
        {
            Uuid = uuid;
            Id = id;
        }

        public string Uuid { get; }

        public string Id { get; }
    }

    internal class MinecraftGetCustomSkinsRequest : ApiRequestBase
    {
        internal MinecraftGetCustomSkinsRequest(string uuid, Action<object> callback) : base(callback)
        {
            Uuid = uuid;
        }

        public string Uuid { get; }
    }

    /// <summary>
    /// Name is the new name for the skin picked out by Uuid and Id.
    /// </summary>
    internal class MinecraftRenameCustomSkinRequest : ApiRequestBase
    {
        internal MinecraftRenameCustomSkinRequest(string uuid, string id, string name, Action<object> callback) : base(callback)
        {
            Uuid = uuid;
            Id = id;
            Name = name;
        }

        public string Uuid { get; }

        public string Id { get; }

        public string Name { get; }
    }

    internal class MinecraftSaveCustomSkinRequest : ApiRequestBase
    {
        /// <summary>
        /// The parameter order is id then uuid, the reverse of the delete and rename constructors,
        /// so positional callers must match this order or the two strings swap silently.
        /// </summary>
        internal MinecraftSaveCustomSkinRequest(string id, string uuid, string data, string name, string url, long addedAt, string variant, Action<object> callback) : base(callback)
        {
            Id = id;
            Uuid = uuid;
            Data = data;
            Name = name;
            Url = url;
            AddedAt = addedAt;
            Variant = variant;
        }

        public string Id { get; }

        public string Uuid { get; }

        public string Data { get; }

        public string Name { get; }

        public string Url { get; }

        public long AddedAt { get; }

        public string Variant { get; }
    }
}
