using Dratavo.Radium.Adapters;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Settings;
using System;
using Newtonsoft.Json;
using Dratavo.ClientService.Models;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    /// <summary>
    /// Event args object used for the AddonInstallTaskUserMessage that is thrown by the Addon Manager.
    /// </summary>
    public class AddonInstallTaskUserMessageEventArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Gets the GameID associated with the addon.
        /// </summary>
        public Int32 GameID { get; set; }

        /// <summary>
        /// Gets the AddonID associated with the addon.
        /// </summary>
        public Int32 AddonID { get; set; }

        /// <summary>
        /// Gets the message associated with the addon.
        /// </summary>
        public String Message { get; set; }

        /// <summary>
        /// Constructs a new AddonInstallTaskUserMessageEventArgs object.
        /// </summary>
        public AddonInstallTaskUserMessageEventArgs(Int32 gameID, Int32 addonID, String msg)
        {
            // The values are stored as given; the message may be null or empty.
            this.GameID = gameID;
            this.AddonID = addonID;
            this.Message = msg;
        }
    }
    /// <summary>
    /// Container for addon instance dependency information.
    /// </summary>
    public class AddonInstanceDependencyInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets the ID of the addon.
        /// </summary>
        public Int32 AddonID { get; private set; }

        /// <summary>
        /// Gets an array containing the parent dependencies for this addon instance.
        /// </summary>
        public String[] ParentDependencies { get; private set; }

        /// <summary>
        /// Gets an array containing the child dependencies for this addon instance.
        /// </summary>
        public String[] ChildDependencies { get; private set; }

        /// <summary>
        /// Creates a new AddonInstanceDependencyInfo object.
        /// </summary>
        public AddonInstanceDependencyInfo(Int32 addonID, String[] parentDependencies, String[] childDependencies)
        {
            // Both dependency arrays are kept as passed, with no copy, and may be null or empty.
            this.AddonID = addonID;
            this.ParentDependencies = parentDependencies;
            this.ChildDependencies = childDependencies;
        }
    }
    /// <summary>
    /// Holds the name and path of one addon instance module, with both values exposed to JSON.
    /// </summary>
    public class AddonInstanceModuleInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json write this value even though the setter is private.
        /// </summary>
        [JsonProperty]
        public String Name { get; private set; }

        /// <summary>
        /// The path is stored as given, with no check that it is set or points anywhere.
        /// </summary>
        [JsonProperty]
        public String Path { get; private set; }

        /// <summary>
        /// Module information for an addon instance, a name and a path kept as a pair.
        /// </summary>
        public AddonInstanceModuleInfo(String name, String path)
        {
            this.Name = name;
            this.Path = path;
        }
    }
    /// <summary>
    /// Container for the migration complete event arguments.
    /// </summary>
    public class AddonMigrationCompleteEventArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Overall migration result; the per game install details are in GameInstances.
        /// </summary>
        public AddonMigrationCompleteStatus Status { get; private set; }

        public AddonMigrationGameInstanceInfo[] GameInstances { get; private set; }

        /// <summary>
        /// The array is kept as passed, with no copy and no null check, so a caller that changes it
        /// later changes what this object shows.
        /// </summary>
        public AddonMigrationCompleteEventArgs(AddonMigrationCompleteStatus status, AddonMigrationGameInstanceInfo[] gameInstances)
        {
            this.Status = status;
            this.GameInstances = gameInstances;
        }
    }
    /// <summary>
    /// Container for migration game instance information.
    /// </summary>
    public class AddonMigrationGameInstanceInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Migration details for one game install, taken from an AddonGameInstance.
        /// </summary>
        public Guid GameInstanceId { get; private set; }

        public String GameInstanceName { get; private set; }

        public String GameInstanceInstallPath { get; private set; }

        public Boolean IsMigrated { get; private set; }

        public AddonMigrationGameInstanceInfo(AddonGameInstance gameInstance)
        {
            // Every value is copied when the object is built, so later changes on the game
            // instance do not show here, and a null gameInstance throws NullReferenceException.
            this.GameInstanceId = gameInstance.Guid;
            this.GameInstanceName = gameInstance.Name;
            this.GameInstanceInstallPath = gameInstance.InstallPath;
            this.IsMigrated = gameInstance.IsMigrated;
        }
    }
    /// <summary>
    /// Addon sync group computer information.
    /// </summary>
    public class AddonSyncComputerInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets the ID of this group computer.
        /// </summary>
        [JsonProperty]
        public Int32 ComputerID { get; private set; }

        /// <summary>
        /// Gets the name of this group computer.
        /// </summary>
        [JsonProperty]
        public String ComputerName { get; private set; }

        /// <summary>
        /// Gets the instance guid of this group computer.
        /// </summary>
        [JsonProperty]
        public Guid InstanceGuid { get; private set; }

        /// <summary>
        /// Gets the instance label of this group computer.
        /// </summary>
        [JsonProperty]
        public String InstanceLabel { get; private set; }

        /// <summary>
        /// Gets the display label of this group computer.
        /// </summary>
        [JsonProperty]
        public String DisplayLabel { get; private set; }

        /// <summary>
        /// Gets whether or not this group computer is the current one.
        /// </summary>
        public Boolean IsCurrent { get; private set; }

        /// <summary>
        /// Constructs a new AddonSyncComputerInfo object.
        /// </summary>
        public AddonSyncComputerInfo(SyncedComputer computer)
        {
            this.ComputerID = computer.ComputerID;
            this.ComputerName = computer.ComputerName;
            // Parses the instance guid text, so a null value throws ArgumentNullException and a
            // value not in a guid format throws FormatException, and the object is never built.
            this.InstanceGuid = new Guid(computer.InstanceGuid);
            this.InstanceLabel = computer.InstanceLabel;
            // The current computer is the one named like this machine, as the sync manager finds it.
            this.IsCurrent = computer.ComputerName == Environment.MachineName;
            this.DisplayLabel = computer.DisplayLabel;
        }
    }
    /// <summary>
    /// Pairs the outcome of a sync group join with the profile it returned.
    /// </summary>
    public class AddonSyncJoinGroupResult : IDesktopAdapterModel
    {
        /// <summary>
        /// Unlike most of these types, the setters here are public, so the result can be changed
        /// after it is built.
        /// </summary>
        public AddonSyncMethodResult Result { get; set; }

        /// <summary>
        /// The profile returned by the join, stored as passed; it is not checked against Result.
        /// </summary>
        public AddonSyncProfileInfo Value { get; set; }

        public AddonSyncJoinGroupResult(AddonSyncMethodResult result, AddonSyncProfileInfo value)
        {
            this.Result = result;
            this.Value = value;
        }
    }
    /// <summary>
    /// Event args object used for the AddonSyncManagerIsBusyChanged event.
    /// </summary>
    public class AddonSyncManagerIsBusyChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Gets whether or not the sync manager is busy.
        /// </summary>
        public Boolean IsBusy { get; private set; }

        /// <summary>
        /// Constructs a new AddonSyncManagerIsBusyChangedEventArgs object.
        /// </summary>
        public AddonSyncManagerIsBusyChangedEventArgs(Boolean isBusy)
        {
            // Carries the new busy state of the sync manager, set once when the object is built.
            this.IsBusy = isBusy;
        }
    }
}
