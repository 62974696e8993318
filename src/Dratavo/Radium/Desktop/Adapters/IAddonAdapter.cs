using System;
using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Common interfaces/events for interacting with game addons and addon packs.
    /// </summary>
    public interface IAddonAdapter : IDesktopAdapter
    {
        #region events

        /// <summary>
        /// Notifies when a custom CCIP install was cancelled.
        /// </summary>
        event EventHandler<CCIPInstallCancelledEventArgs> CcipInstallCancelled;

        /// <summary>
        /// Notifies when the games have changed.
        /// </summary>
        event EventHandler<GamesChangedEventArgs> GamesChanged;

        /// <summary>
        /// Notifies when the game instances have changed.
        /// </summary>
        event EventHandler<GameInstancesChangedEventArgs> GameInstancesChanged;

         /// <summary>
        /// Notifies when the IsInstallQueueAvailable has changed.
        /// </summary>
        event EventHandler<InstallQueueIsAvailableChangedEventArgs> InstallQueueIsAvailableChanged;

        /// <summary>
        /// Notifies when a game instance's scan has started or stopped.
        /// </summary>
        event EventHandler<GameInstanceIsScanningChangedEventArgs> GameInstanceIsScanningChanged;

        /// <summary>
        /// Notifies when a game instance was scanned and no new settings were detected.
        /// </summary>
        event EventHandler<GameInstanceScanCompletedEventArgs> GameInstanceScanCompleted;

        /// <summary>
        /// Notifies when the addons of a game or game instance have changed.
        /// </summary>
        event EventHandler<AddonInstancesChangedEventArgs> AddonInstancesChanged;

        /// <summary>
        /// Notifies of progress during the load of the addon database.
        /// </summary>
        event EventHandler<AddonDatabaseProgressChangedEventArgs> AddonDatabaseProgressChanged;

        /// <summary>
        /// Notifies when the loading of the addon database has completed.
        /// </summary>
        event EventHandler<AddonDatabaseLoadCompletedEventArgs> AddonDatabaseLoadCompleted;

        /// <summary>
        /// Notifies of progress during an addon install task.
        /// </summary>
        event EventHandler<AddonInstallTaskProgressChangedEventArgs> AddonInstallTaskProgressChanged;

        /// <summary>
        /// Notifies of progress during game detection.
        /// </summary>
        event EventHandler<GameDetectionProgressChangedEventArgs> GameDetectionProgressChanged;

        /// <summary>
        /// Notifies when a folder repair is completed and returns the results.
        /// </summary>
        event EventHandler<FolderRepairCompletedEventArgs> FolderRepairCompleted;

        /// <summary>
        /// Notifies when query IPC to see if the addon plugin is enabled returns the result
        /// </summary>
        event EventHandler<HasAddonPluginEnabledEventArgs> HasAddonPluginEnabled;

        /// <summary>
        /// Notifies when the AddonSyncManager changes to or from not being busy.
        /// </summary>
        event EventHandler<AddonSyncManagerIsBusyChangedEventArgs> AddonSyncManagerIsBusyChanged;

        /// <summary>
        /// Notifies when a remote addon install should happen
        /// </summary>
        event EventHandler<RemoteAddonInstallEventArgs> RemoteAddonInstall; 

        /// <summary>
        /// Notifies when the game detection has completed.
        /// </summary>
        event EventHandler GameDetectionCompleted;

        /// <summary>
        /// Migrate Addons Settings as requested
        /// </summary>
        event EventHandler<MigrateAddonSettingsEventArgs> MigrateAddonSettings;

        /// <summary>
        /// Notifies that the V5->V6 migration is complete
        /// </summary>                
        event EventHandler<AddonMigrationCompleteEventArgs> AddonMigrationComplete;

        /// <summary>
        /// When an error occurs during scanning for addons in some directory/drive.
        /// </summary>
        event EventHandler<ErrorScanningDriveEventArgs> ErrorScanningDrive;

        /// <summary>
        /// Reports if the Migration succeeded
        /// </summary>        
        event EventHandler<ReportMigrationStatusEventArgs> ReportMigrationStatus;

        /// <summary>
        /// A proxied event to expose the ability to prompt with a license agreement
        /// </summary>
        event EventHandler<AddonInstallTaskLicenseAgreementEventArgs> AddonInstallTaskLicenseAgreement;

        /// <summary>
        /// A proxied event to expose the ability to prompt the user for a choice
        /// </summary>
        event EventHandler<AddonInstallTaskPromptChoiceEventArgs> AddonInstallTaskPromptChoice;

        /// <summary>
        /// A proxied event to experse the ability to prompt the user with a message
        /// </summary>
        event EventHandler<AddonInstallTaskUserMessageEventArgs> AddonInstallTaskUserMessage;
        #endregion

        /// <summary>
        /// Opens a folder in Explorer.
        /// </summary>
        /// <param name="path">The path of the folder to open.</param>
        void OpenFolder(string path);

        /// <summary>
        /// Shows a folder browsing dialog where the user can select a folder and returns the selected folder.
        /// </summary>
        /// <param name="initialPath">The initial path from which to browse.</param>
        /// <returns>The selected folder.</returns>
        string BrowseForFolder(string initialPath);

        /// <summary>
        /// Shows a file browsing dialog where the user can select a file and returns the selected file.
        /// </summary>
        /// <param name="initialPath">The initial path from which to browse.</param>
        /// <param name="filename">The suggested base name for the save file.</param>
        /// <param name="defaultExtension">The extension for the save file (if not known, will choose from extension filters).</param>
        /// <param name="extensionPipeDescriptionPairs">Represents pairs of filter patterns and descriptions.  In the odd indexes are descriptions like "image" and in the even indexes are filters like "*.jpg"</param>
        /// <param name="title">The title of the browse dialog.</param>
        /// <returns>The selected file.</returns>
        string BrowseForFile(string initialPath, string filename, string defaultExtension, string[] extensionPipeDescriptionPairs, string title);

        /// <summary>
        /// Gets the addons section of the 'old' Dratavo client, containing paths for each game and popout settings
        /// </summary>
        /// <returns>The addon settings from Laguna</returns>
        AddonSettings GetMigrationSettings();

        /// <summary>
        /// Gets a value indicating whether the addons plugin is enabled.
        /// </summary>
        /// <returns>If the addons plugin is enabled.</returns>
        bool IsAddonsPluginEnabled();

        #region game detection and management

        /// <summary>
        /// Gets a game from its ID.
        /// </summary>
        /// <param name="id">The ID of the game.</param>
        /// <returns>The held system for the game.</returns>
        GameInfo GetGame(int id);

        /// <summary>
        /// Gets every game.
        /// </summary>
        /// <returns>Every game.</returns>
        GameInfo[] GetGames();

        /// <summary>
        /// Gets every game that has a game instance.
        /// </summary>
        /// <returns>Every game that has a game instance.</returns>
        GameInfo[] GetGamesWithAGameInstance();

        /// <summary>
        /// Starts detecting games across a set of volumes.
        /// </summary>
        /// <param name="volumes">The roots of the volumes to search.  C:\, E:\, F:\, etc.</param>
        void DetectGames(string[] volumes);

        /// <summary>
        /// Attempts to stop game detection.
        /// </summary>
        void StopGameDetection();

        /// <summary>
        /// Adds a game from a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>If a game could be detected and added from a path.</returns>
        AddGameFromPathResult AddGameFromPath(string path);
        
        /// <summary>
        /// Gets the categories of a game.
        /// </summary>
        /// <param name="gameID">The ID of the game.</param>
        /// <returns>The categories of the game.</returns>
        AddonCategoryInfo[] GetCategories(int gameID);

        /// <summary>
        /// Repairs the file type associations and thereby the installations of all games.
        /// </summary>
        /// <returns>If changing the file type association was successful.</returns>
        bool RepairFileAssociations();

        /// <summary>
        /// Repairs the permissions on the folder of a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void RepairFolderPermissions(Guid gameInstanceID);
        #endregion

        #region GameInstances
        /// <summary>
        /// Gets the detected game instances.
        /// </summary>
        /// <param name="gameID">The ID of the game, optional.</param>
        /// <returns>The game instances.</returns>
        GameInstanceInfo[] GetGameInstances(int gameID = -1);

        /// <summary>
        /// Gets the details for a specific game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance whose detail is requested.</param>
        /// <returns>The game instance details of a game instance.</returns>
        GameInstanceDetailInfo GetGameInstanceDetail(Guid gameInstanceID);

        /// <summary>
        /// Attempts to launch a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>True if successful.</returns>
        bool LaunchGameInstance(Guid gameInstanceID);

        /// <summary>
        /// Gets the ID of the game that a game instance relates to.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The ID of the game.</returns>
        int GetGameID(Guid gameInstanceID);

        /// <summary>
        /// Gets if a game instance is currently scanning or not.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>If the game instance is currently scanning or not.</returns>
        bool GetGameInstanceIsScanning(Guid gameInstanceID);

        /// <summary>
        /// Gets which settings inside of a game instance do not match the default settings.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>Which settings inside of a game instance do not match the default settings.</returns>
        DefaultSettingDifferences GetAddonSettingDifferences(Guid gameInstanceID);

        /// <summary>
        /// Updates the name of a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="name">The new name of the game instance.</param>
        void UpdateGameInstanceName(Guid gameInstanceID, string name);

        /// <summary>
        /// Updates the install path of a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="folderPath">The new install path to the game instance.</param>
        void UpdateGameInstanceInstallPath(Guid gameInstanceID, string folderPath);

        /// <summary>
        /// Updates if a game instance is enabled or not.
        /// </summary>
        /// <param name="gameInstance">The ID of the game instance.</param>
        /// <param name="isEnabled">If the game instance is enabled or not.</param>
        void UpdateGameInstanceIsEnabled(Guid gameInstance, bool isEnabled);

        /// <summary>
        /// Updates the preferred release type for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="preferredReleaseType">The preferred release type for na auto-update.</param>
        void UpdateGameInstancePreferredReleaseType(Guid gameInstanceID, FileType preferredReleaseType);

        /// <summary>
        /// Updates if addons on a game instance should be installed in a separate directory or zip.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldInstallSeparately">If addons on the game instance should be installed in a separate directory or zip.</param>
        void UpdateGameInstancePreferenceAlternateFile(Guid gameInstanceID, bool shouldInstallSeparately);

        /// <summary>
        /// Updates if libraries should be deleted for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldDeleteLibraries">If libraries should be deleted for a game instance.</param>
        void UpdateGameInstancePreferenceQuickDeleteLibraries(Guid gameInstanceID, bool shouldDeleteLibraries);

        /// <summary>
        /// Updates if saved variables should be deleted for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldDeleteSavedVariables">If saved variables should be deleted for a game instance.</param>
        void UpdateGameInstancePreferenceDeleteSavedVariables(Guid gameInstanceID, bool shouldDeleteSavedVariables);

        /// <summary>
        /// Updates if file commands should be processed for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldProcessFileCommands">If file commands should be processed for a game instance.</param>
        void UpdateGameInstancePreferenceProcessFileCommands(Guid gameInstanceID, bool shouldProcessFileCommands);

        /// <summary>
        /// Updates if updates should automatically be installed for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldAutoInstallUpdates">If updates should automatically be installed for a game instance.</param>       
        void UpdateGameInstancePreferenceAutoInstallUpdates(Guid gameInstanceID, bool shouldAutoInstallUpdates);
        
        /// <summary>
        /// Resets the child setting preferred release type.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void ResetChildSettingsPreferredReleaseType(Guid gameInstanceID);
        
        /// <summary>
        /// Resets the child setting alternate file.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void ResetChildSettingsPreferenceAlternateFile(Guid gameInstanceID);

        /// <summary>
        /// Resets the child setting of auto-install updates.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void ResetChildSettingsPreferenceAutoInstallUpdates(Guid gameInstanceID);
        
        #endregion

        #region Addons

        /// <summary>
        /// Ensures that the Addons exist in the cache for the given game instance
        /// </summary>
        /// <param name="gameID">The ID of the game from which to get addons.</param>
        /// <returns>True if successful</returns>
        bool EnsureAddons(int gameID);

        /// <summary>
        /// Ensures that the Addons exist in the cache for the given game instance
        /// </summary>
        /// <param name="gameID">The ID of the game from which to get addons</param>
        /// <param name="force"> forcibly refreshes the giving games addons </param>
        void RefreshAddons(int gameID, bool force);

        /// <summary>
        /// Gets the addons from a game.
        /// </summary>
        /// <param name="gameID">The ID of the game from which to get addons.</param>
        /// <param name="sectionID">If applicable, the section within the game.</param>
        /// <param name="gameVersion">Should be either a complete game version string or NULL.</param>
        /// <returns>The addons of the game</returns>
        AddonInfo[] GetAddons(int gameID, int sectionID = -1, string gameVersion = null);
        
        /// <summary>
        /// Gets the featured addons of a game instance
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="excludeInstalled">Excludes results that are already installed</param>
        /// <param name="sectionID">If applicable, the section within the game.</param>
        /// <param name="numFeatured"># OF Featured addons to return</param>
        /// <param name="numPopular"># of Popular addons to return</param>
        /// <param name="numRecentlyUpdated"># of recently updated addons to return</param>
        /// <returns>The featured addons.</returns>
        FeaturedAddonInfo GetFeaturedAddons(Guid gameInstanceID, bool excludeInstalled, int sectionID = -1, int numFeatured = 6, int numPopular = 6, int numRecentlyUpdated = 12);
        
        /// <summary>
        /// Gets an addon.
        /// </summary>
        /// <param name="gameID">The ID of the game that the addon is from.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <returns>An addon.</returns>
        AddonInfo GetAddon(int gameID, int addonID);

        /// <summary>
        /// Gets the description of an addon.
        /// </summary>
        /// <param name="addonID">The ID of the addon.</param>
        /// <returns>The description of an addon.</returns>
        string GetAddonDescription(int addonID);

        /// <summary>
        /// Gets the changelog of an addon.
        /// </summary>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="fileID">The ID of the addon file.</param>
        /// <returns>The changelog of an addon.</returns>
        string GetAddonChangelog(int addonID, int fileID);

        /// <summary>
        /// Gets the files of an addon.
        /// </summary>
        /// <param name="gameID">The ID of the game that the addon is from.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="gameVersion">Should be either a complete game version string or NULL.</param>
        /// <param name="shouldDisplayAlternateFiles">
        /// Determines if all files should be returned, or if only the most recent file of each file type
        /// (release, beta, or alpha) should be returned.
        /// </param>
        /// <returns>The files of an addon.</returns>
        AddonFileInfo[] GetAddonFiles(int gameID, int addonID, string gameVersion = null, bool shouldDisplayAlternateFiles = false);

        /// <summary>
        /// Opens an addon's website in the default web browser to the Files and Downloads page.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        void OpenAddonWebsite(Guid gameInstanceID, int addonID);

        /// <summary>
        /// Gets an addon's attachments (images).
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <returns>The addon's attachments (images).</returns>
        AddonAttachmentInfo[] GetAddonAttachments(Guid gameInstanceID, int addonID);

        /// <summary>
        /// Attempts to cancel the install of an addon.
        /// </summary>
        /// <param name="gameID">The ID of the game of the addon.</param>
        /// <param name="addonID">The ID of the addon.</param>
        void CancelAddonInstallTask(int gameID, int addonID);

        /// <summary>
        /// Attempts to cancel the install of an addon.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        void CancelAddonInstanceInstallTask(Guid gameInstanceID, int addonID);

        /// <summary>
        /// Captures input from a user in regards to install tasks.
        /// </summary>
        /// <param name="gameID">The ID of the game instance the install task is for.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="inputType">Which type of input this is.</param>
        /// <param name="value">The value of the input.</param>
        void CaptureAddonInstallTaskUserInput(int gameID, int addonID, InstallTokenUserInputType inputType, string value = null);

        /// <summary>
        /// Asks the addon service to produce an installable zip of the most recent files for a list of addons.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="name">The name of the addon pack.</param>
        /// <param name="useLatestFile">Whether to use the latest version.  False to use the favorite version.</param>
        /// <param name="addonIDs">The addon IDs.</param>
        /// <returns>A zip with the most recent copies of an addon on a specific game instance.</returns>
        SaveAddonPackInfo SaveAddonPack(Guid gameInstanceID, string name, bool useLatestFile, int[] addonIDs);

        #endregion

        #region AddonInstances

        /// <summary>
        /// Gets an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <returns>An addon instance.</returns>
        AddonInstanceInfo GetAddonInstance(Guid gameInstanceID, int addonID);

        /// <summary>
        /// Gets an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="sectionID">If applicable, the section within the game.</param>
        /// <returns>An addon instance.</returns>
        AddonInstanceInfo[] GetAddonInstances(Guid gameInstanceID, int sectionID = -1);
       
        /// <summary>
        /// Gets an addon instance's dependencies.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon instance.</param>
        /// <returns>An addon instance's dependencies.</returns>
        AddonInstanceDependencyInfo GetAddonInstanceDependencies(Guid gameInstanceID, int addonID);

        /// <summary>
        /// Refreshes the addon instances of a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void RefreshAddonInstances(Guid gameInstanceID);

        /// <summary>
        /// Attempts to install an addon on a game instance.  If the addon is not cached, it will be downloaded first.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="fileID">The ID of the addon's file.</param>
        void InstallAddon(Guid gameInstanceID, int addonID, int fileID = -1);

        /// <summary>
        /// Attempts to install a group of addons on a game instance.  If the addon is not cached, it will be downloaded first.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonIDs">The IDs of the addons.</param>
        void InstallAddons(Guid gameInstanceID, int[] addonIDs);

        /// <summary>
        /// Attempts to uninstall an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon to uninstall.</param>
        /// <param name="uninstallRequiredDependencies">If required dependencies should also be uninstalled.</param>
        /// <param name="deleteSavedVariables">If saved variables for the addon should also be uninstalled.</param>
        void UninstallAddonInstance(Guid gameInstanceID, int addonID, bool uninstallRequiredDependencies = true, bool deleteSavedVariables = true);

        /// <summary>
        /// Attempts to uninstall one or many addon instances.
        /// </summary>
        /// <param name="gameInstance">The ID of the game instance.</param>
        /// <param name="addonIDs">The IDs of the addons to uninstall.</param>
        /// <param name="uninstallRequiredDependencies">If required dependencies should also be uninstalled.</param>
        /// <param name="deleteSavedVariables">If saved variables for the addon should also be uninstalled.</param>
        void UninstallAddonInstances(Guid gameInstance, int[] addonIDs, bool uninstallRequiredDependencies = true, bool deleteSavedVariables = true);

      
        /// <summary>
        /// Attempts to update an addon instance.  If the addon is not cached, it will be downloaded first.
        /// <para />
        /// If the fileID param is not passed, it will get the preferred version of the addon.
        /// <para />
        /// If there are updated dependencies, it will not update until confirmed.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon to update.</param>
        /// <param name="fileID">The ID of the file to update to.</param>
        void UpdateAddonInstance(Guid gameInstanceID, int addonID, int fileID = -1);

        /// <summary>
        /// Attempts to update an addon instance.  If the addon is not cached, it will be downloaded first.
        /// <para />
        /// If the fileID param is not passed, it will get the preferred version of the addon.
        /// <para />
        /// If there are updated dependencies, it will not update until confirmed.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonIDs">The IDs of the addons to update.</param>
        void UpdateAddonInstances(Guid gameInstanceID, int[] addonIDs);

        /// <summary>
        /// Attempts to update all addon instances.  If the addon is not cached, it will be downloaded first.  
        /// <para />
        /// If there are updated dependencies, it will not update until confirmed.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        void UpdateAllAddonInstances(Guid gameInstanceID);

        /// <summary>
        /// Confirms all the dependencies of an addon that the user wants to have updated/installed.  If all are being declined,
        /// it's preferred that the wrapper is just called and marked IsIgnored.
        /// </summary>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldUpdate">If the update state should continue or not.</param>
        void ConfirmFuzzyMatch(int addonID, Guid gameInstanceID, bool shouldUpdate);

        /// <summary>
        /// Updates the preferred release type of an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="preferredReleaseType">The preferred release type for an auto-update.</param>
        void UpdateAddonInstancePreferredReleaseType(Guid gameInstanceID, int addonID, FileType preferredReleaseType);

        /// <summary>
        /// Updates the ignored status of an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="shouldBeIgnored">If the addon should be ignored.</param>
        void UpdateAddonInstancePreferenceIsIgnored(Guid gameInstanceID, int addonID, bool shouldBeIgnored);

        /// <summary>
        /// Updates if an addon instance should be installed in a separate directory or zip.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="shouldInstallSeparately">If the addon should be installed in a separate directory or zip.</param>
        void UpdateAddonInstanceAlternateFile(Guid gameInstanceID, int addonID, bool shouldInstallSeparately);

        /// <summary>
        /// Updates if updates should automatically be installed for an addon instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonID">The ID of the addon.</param>
        /// <param name="shouldAutoInstallUpdates">If updates should automatically be installed for an addon instance.</param>        
        void UpdateAddonInstancePreferenceAutoInstallUpdates(Guid gameInstanceID, int addonID, bool shouldAutoInstallUpdates);

        /// <summary>
        /// Deletes the saved variables of an addon's instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="addonInstanceID">The ID of the addon.</param>
        void DeleteSavedVariables(Guid gameInstanceID, int addonInstanceID);

        /// <summary>
        /// Get's all saved variable files.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The saved variables files.</returns>
        AddonSavedVariableFileInfo[] GetSavedVariablesFiles(Guid gameInstanceID);

        /// <summary>
        /// Deletes saved variable files by their file names.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="fileNames">The names of the saved variable files to delete.</param>
        void DeleteSavedVariablesByFilenames(Guid gameInstanceID, string[] fileNames);
        #endregion

        #region AddonSync

        /// <summary>
        /// Attempts to create a new AddonSync group.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="profileName">The name of the profile.</param>
        /// <returns>The result of creating a new AddonSync group.</returns>
        AddonSyncJoinGroupResult AddonSyncCreateGroup(Guid gameInstanceID, string profileName);

        /// <summary>
        /// Attempts to join an existing AddonSync group.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="groupID">The ID of the group.</param>
        /// <param name="applySnapshot">If the snapshot should automatically be applied to the game instance or not.</param>
        /// <returns>The result of joining an AddonSync group.</returns>
        AddonSyncJoinGroupResult AddonSyncJoinGroup(Guid gameInstanceID, int groupID, bool applySnapshot = true);

        /// <summary>
        /// Attempts to leave an AddonSync group.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The result of leaving an AddonSync group.</returns>
        AddonSyncMethodResult AddonSyncLeaveGroup(Guid gameInstanceID);

        /// <summary>
        /// Gets the AddonSync groups that a game instance is a part of.
        /// </summary>
        /// <param name="gameID">The ID of the game.</param>
        /// <returns>The AddonSync groups that a game instance is a part of.</returns>
        AddonSyncGroupInfo[] AddonSyncGetGroupsByGame(int gameID);
        
        /// <summary>
        /// Attempts to remove a computer from the AddonSync group.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="syncedComputerInstanceGuid">The ID of the synced computer instance.</param>
        /// <returns>The result of removing a computer from a game instance's AddonSync group.</returns>
        AddonSyncMethodResult AddonSyncRemoveComputer(Guid gameInstanceID, string syncedComputerInstanceGuid);

        /// <summary>
        /// Attempts to save a game instance's AddonSync backup.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The result of saving a game instance's AddonSync backup.</returns>
        AddonSyncMethodResult AddonSyncSaveBackup(Guid gameInstanceID);

        /// <summary>
        /// Attempts to restore the saved AddonSync backup for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The result of restoring the a game instance's AddonSync backup.</returns>
        AddonSyncMethodResult AddonSyncRestoreBackup(Guid gameInstanceID);

        /// <summary>
        /// Attempts to apply the AddonSync snapshot for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <returns>The result of applying the AddonSync snapshot for a game instance.</returns>
        AddonSyncMethodResult AddonSyncApplySnapshot(Guid gameInstanceID);

        /// <summary>
        /// Updates if saved variables should be backed up during AddonSync for a game instance.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldBackupSavedVariables">If saved variables should be backed up during AddonSync for a game instance.</param>
        void UpdateAddonSyncPreferenceBackupSavedVariables(Guid gameInstanceID, bool shouldBackupSavedVariables);

        /// <summary>
        /// Updates if AddonSync should automatically perform syncs
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldAutoSync">If AddonSync should automatically perform syncs.</param>
        void UpdateAddonSyncPreferenceAutoSync(Guid gameInstanceID, bool shouldAutoSync);

        /// <summary>
        /// Updates if AddonSync should automatically delete addons that have been deleted.
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="shouldAutoDelete">If AddonSync should automatically delete addons that have been deleted.</param>
        void UpdateAddonSyncPreferenceAutoDelete(Guid gameInstanceID, bool shouldAutoDelete);

        /// <summary>
        /// Updates if Addonsync is enabled for the game instance
        /// </summary>
        /// <param name="gameInstanceID">The ID of the game instance.</param>
        /// <param name="isEnabled">If AddonSync is enabled for the game instance</param>
        void UpdateAddonSyncPreferenceEnabled(Guid gameInstanceID, bool isEnabled);
        #endregion

        #region Misc

        /// <summary>
        /// Gets the name of the computer on which the client is running.
        /// </summary>
        /// <returns>The name of the computer on which the client is running.</returns>
        string GetComputerName();

        /// <summary>
        /// Updates whether the WoWDB watching is enabled.
        /// </summary>
        /// <param name="isEnabled">Whether the WoWDB watching is enabled</param>
        void UpdateWowDBEnabled(bool isEnabled);
       
        /// <summary>
        /// Gets a page of the addons of a game, sorted as requested.
        /// </summary>
        /// <param name="gameID">The ID of the game from which to get addons.</param>
        /// <param name="search">The string to query the name of addons by.</param>
        /// <param name="categoryID">The ID of the category for which to search (or if 0 or lower, ignore).</param>
        /// <param name="sort">The type of sort desired.</param>
        /// <param name="index">The index of the page.  Counting starts at 1.</param>
        /// <param name="count">The number of addons to retrieve.</param>
        /// <param name="isSortDescending">If the sort is descending instead of ascending.</param>
        /// <param name="sectionID">The section within the game to cross-filter by.</param>
        /// <param name="gameVersion"> Should be either a complete game version string or NULL. </param>
        /// <returns>The sorted addons.</returns>
        AddonInfo[] GetAddonsByPage(int gameID, string search, int categoryID, BrowsableAddonSort sort, int index, int count, bool isSortDescending, int sectionID = -1, string gameVersion = null);

        /// <summary>
        /// Gets the category IDs of a section within a game.
        /// </summary>
        /// <param name="gameID">The ID of the game.</param>
        /// <param name="sectionID">The category ID of the game that represents the section.</param>
        /// <returns>The category IDs of a section within a game.</returns>
        int[] GetCategoryIDsBySection(int gameID, int sectionID);
        #endregion

        /// <summary>
        /// Gets if and items about the V5->V6 migration
        /// </summary>
        /// <returns>Returns a structure to inform the user of migration about success and a result match from addon migrations</returns>
        V5MigrationLaunchEventArgs GetIsV5MigrationLaunch();
    }
}
