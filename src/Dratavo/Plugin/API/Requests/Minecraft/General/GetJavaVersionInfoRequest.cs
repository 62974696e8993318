/*
 * Holds the Java version string the caller selected, which is passed unchanged to the Java info
 * lookup.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.General;

internal class GetJavaVersionInfoRequest : ApiRequestBase
{
    internal GetJavaVersionInfoRequest(string selectedJavaVersion, Action<object> callback) : base(callback)
    {
        SelectedJavaVersion = selectedJavaVersion;
    }

    public string SelectedJavaVersion { get; }
}
