/*
 * Gives an add-on install task a local source path chosen by the caller; the constructor keeps the
 * path and the overridden GetLocalSourcePath returns it to the base AddOnInstallTask.
 */
using Dratavo.Domain.Games.Detection.GamePrerequisite;
using Dratavo.Domain.Mods.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using System;
using System.IO;
using System.Net;

namespace Dratavo.Radium.InstallManagement
{
    public class LocalModInstallTask : AddOnInstallTask
    {
        /// <summary>
        /// Set once in the constructor; null or empty values are stored as given, unchecked.
        /// </summary>
        private readonly String _localSourcePath;

        /// <summary>
        /// Passes every argument except localSourcePath to the base constructor in order, and adds
        /// a fixed true between installPath and additionalHeaders, so callers cannot choose that
        /// base argument.
        /// </summary>
        public LocalModInstallTask(
            ILogger logger,
            IGamePrerequisiteDetectorFactory gamePrerequisiteDetectorFactory,
            IGameInstanceRepository gameInstanceRepository,
            IHttpRefererHeaderResolver refererResolver,
            IInstallTask parentInstallTask,
            Guid gameInstanceID,
            BaseAddon addon,
            ModFile modFile,
            String localSourcePath,
            DirectoryInfo installPath = null,
            WebHeaderCollection additionalHeaders = null,
            Boolean installDependencies = true,
            InstallTaskReportsStatusType? reportsStatus = null,
            Boolean installDisabled = false
        ) : base(logger, gamePrerequisiteDetectorFactory, gameInstanceRepository, refererResolver, parentInstallTask, gameInstanceID, addon, modFile, installPath, true, additionalHeaders, installDependencies, reportsStatus, installDisabled)
        {
            this._localSourcePath = localSourcePath;
        }


        /// <summary>
        /// Gets the local source path.
        /// </summary>
        /// <returns></returns>
        protected override String GetLocalSourcePath()
        {
            // Returns the stored path unchanged, without checking that it exists.
            return this._localSourcePath;
        }

        /// <summary>
        /// Matches the constructor's parameters after its four service parameters, with the same
        /// order and defaults.
        /// </summary>
        public delegate LocalModInstallTask Factory(
            IInstallTask parentInstallTask, 
            Guid gameInstanceID,
            BaseAddon addon,
            ModFile modFile,
            String localSourcePath,
            DirectoryInfo installPath = null,
            WebHeaderCollection additionalHeaders = null,
            Boolean installDependencies = true,
            InstallTaskReportsStatusType? reportsStatus = null,
            Boolean installDisabled = false
        );
    }
}
