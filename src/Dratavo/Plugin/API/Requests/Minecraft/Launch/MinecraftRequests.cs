/*
 * Declares the request types for the Minecraft launch steps: layout lookup, version validation, a
 * Forge hotfix, version JSON field writes, jar injection, launcher start, step and progress
 * reporting, a command autorun check, and completion. All ten concrete types derive from
 * McLaunchSeamRequest, which holds a single untyped Args object and passes the callback to
 * ApiRequestBase, so they differ only by type. That type alone selects the handler when a request
 * is sent through MediatR.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.Launch
{
    #region Minecraft.Launch.Seam (McLaunch*) request types

    /// <summary>
    /// Request types for the Minecraft.Launch.Seam API handlers.
    /// </summary>
    internal abstract class McLaunchSeamRequest : ApiRequestBase
    {
        /// <summary>
        /// Protected, so only derived types call it. Args is stored as given, with no null or type
        /// check.
        /// </summary>
        protected McLaunchSeamRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }

    internal class McLaunchGetLayoutRequest : McLaunchSeamRequest
    {
        internal McLaunchGetLayoutRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McLaunchValidateVersionRequest : McLaunchSeamRequest
    {
        internal McLaunchValidateVersionRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McApplyForgeHotfixRequest : McLaunchSeamRequest
    {
        internal McApplyForgeHotfixRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McWriteVersionJsonFieldsRequest : McLaunchSeamRequest
    {
        internal McWriteVersionJsonFieldsRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McInjectJarArchiveRequest : McLaunchSeamRequest
    {
        internal McInjectJarArchiveRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McStartLauncherRequest : McLaunchSeamRequest
    {
        internal McStartLauncherRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McLaunchReportStepRequest : McLaunchSeamRequest
    {
        internal McLaunchReportStepRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McLaunchReportProgressRequest : McLaunchSeamRequest
    {
        internal McLaunchReportProgressRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McIsCmdAutorunSetRequest : McLaunchSeamRequest
    {
        internal McIsCmdAutorunSetRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    internal class McLaunchCompleteRequest : McLaunchSeamRequest
    {
        internal McLaunchCompleteRequest(object args, Action<object> callback) : base(args, callback)
        {
        }
    }

    #endregion
}
