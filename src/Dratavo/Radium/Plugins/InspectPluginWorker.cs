using System;
using System.IO;
using Dratavo.Common.Extensions;
using System.Reflection;
using System.Runtime.InteropServices;
using Dratavo.Radium.Games;
using Newtonsoft.Json;
using Dratavo.Common.Base;
using Game = Dratavo.AddonService.DataModels.Client.Game;

namespace Dratavo.Radium.Plugins {
    /// <summary>
    /// The serializable/marshallable worker class used to inspect a plugin
    /// in a separate appdomain.
    /// </summary>
    [Serializable]
    public class InspectPluginWorker : MarshalByRefObject {
        /// <summary>
        /// Inspects the specified plugin and returns a result containing
        /// the results of the inspection.
        /// </summary>
        /// <param name="pluginFile">The path of the plugin to inspect.</param>
        /// <returns>An InspectPluginResult containing the results of the inspection.</returns>
        public InspectPluginResult Inspect(FileInfo pluginFile) {
            try {
                // Assembly.LoadFrom locks the file and keeps it loaded for the life of the calling
                // appdomain, so this is meant to run inside a separate appdomain that can be
                // unloaded afterward.
                var asm = Assembly.LoadFrom(pluginFile.FullName);
                var result = new InspectPluginResult {
                    Name = asm.ManifestModule.Name,
                    FullName = asm.FullName,
                    Path = asm.Location,
                    LastUpdated = pluginFile.LastWriteTime,
                    IsErrored = false
                };

                var versionAttr = asm.GetAttribute<AssemblyFileVersionAttribute>();
                if (versionAttr != null) {
                    // Throws FormatException or ArgumentException if the attribute string is not a
                    // dotted numeric version, which the catch below reports as an errored result.
                    result.Version = new Version(versionAttr.Version);
                }

                var guidAttr = asm.GetAttribute<GuidAttribute>();
                if (guidAttr != null) {
                    // A GUID string in an unrecognized format throws here and the whole inspection
                    // is reported as errored.
                    result.Guid = new Guid(guidAttr.Value);
                }

                // Without this attribute, IsRequired stays true and GameID stays 0, so plugins
                // lacking it count as required.
                var radiumAttr = asm.GetAttribute<RadiumPluginAttribute>();
                if (radiumAttr != null) {
                    result.FriendlyName = radiumAttr.FriendlyName;
                    result.IsRequired = radiumAttr.IsRequired;
                    result.GameID = radiumAttr.GameID;
                }

                return result;
            }
            catch (Exception ex) {
                // Any failure, including a malformed version or GUID string, yields a result with
                // only IsErrored and Exception set; IsRequired stays true from the constructor and
                // Name, Path and GameID stay empty or zero.
                return new InspectPluginResult {
                    IsErrored = true,
                    Exception = ex
                };
            }
        }
    }
}
