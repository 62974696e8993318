/*
 * Holds an instance guid and untyped export options. The handler parses those options with
 * ExportModpackRequestModel.FromJson before it exports.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance;

internal class MinecraftTaskExportInstanceRequest : ApiRequestBase
{
    internal MinecraftTaskExportInstanceRequest(string guid, object exportData, Action<object> callback) : base(callback)
    {
        Guid = guid;
        ExportData = exportData;
    }
    public string Guid { get; }
    public object ExportData { get; }
}
